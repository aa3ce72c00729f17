/*
 * Offers the player a continue, paid with a rewarded ad or with diamonds, against a countdown that
 * ends in the end-game screen. Init reads remote config to choose the background style, the
 * diamond price for this continue and which buttons appear. FixedUpdate then runs the countdown.
 * isContinueClick and isShowNotice pause it while an ad plays or the diamond shop is open.
 * OnAdsDone and the diamond path both resume play through _ContinuePlay after the popup's
 * moveTime.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ContinuePlay : PopupUI
{
    public static ContinuePlay instance;

    private Text lbCountDown;
    private Button btnAds;
    private Button btnDiamond;
    private Button btnNothanks;
    private float timer = 0f;
    private float totalTimer = 0f;
    /// <summary>
    /// While true the countdown is paused. It is set when the diamond shop opens because the player
    /// lacks diamonds.
    /// </summary>
    public bool isShowNotice = false;
    private GameObject objStar;
    private GameObject objMistery;
    private Text lbDescription;
    private GameObject[] stars;
    private Text lbDiamon;
    private Text lbGold;
    private int countTime = 5;
    private Image circle;
    private int continuePrice = 0;
    /// <summary>
    /// Freezes the countdown once the player has chosen an action, so the timer cannot reach zero
    /// and open the end-game screen in the meantime.
    /// </summary>
    public bool isContinueClick = false;
    public Sprite bgContinue;

    public void Init()
    {
        if (instance == null)
        {
            instance = this;
        }

        SettingWindow();

        GameObject bg = window.Find("Background").gameObject;
        Image image = window.gameObject.GetComponent<Image>();

        // Full-screen mode swaps the window image for bgContinue, hides the framed background and
        // fades in. Otherwise a sliced black overlay at 90 percent opacity shows with the framed
        // panel and slides down.
        if (RemoteCfg.GetBool(RemoteKey.FullScreenContinueBG))
        {
            image.sprite = bgContinue;
            image.type = Image.Type.Simple;
            image.color = Color.white;
            bg.SetActive(false);
            animate = PopUpAnimate.FADEIN;
        }
        else
        {
            image.sprite = UISupport.Instance.uiAtlas.GetSprite("white");
            image.type = Image.Type.Sliced;
            image.color = new Color(0, 0, 0, 0.9f);
            bg.SetActive(true);
            animate = PopUpAnimate.SLIDEDOWN;
        }

        stars = new GameObject[3];
        objStar = window.Find("Stars").gameObject;
        objMistery = window.Find("Mistery").gameObject;
        lbDescription = window.Find("Description").gameObject.GetComponent<Text>();
        stars[0] = objStar.transform.Find("ShineStars").GetChild(0).gameObject;
        stars[1] = objStar.transform.Find("ShineStars").GetChild(1).gameObject;
        stars[2] = objStar.transform.Find("ShineStars").GetChild(2).gameObject;

        lbDiamon = window.Find("Currency").Find("Diamon").Find("Value").gameObject.GetComponent<Text>();
        lbGold = window.Find("Currency").Find("Gold").Find("Value").gameObject.GetComponent<Text>();

        lbCountDown = window.Find("CountDown").gameObject.GetComponent<Text>();
        btnAds = window.Find("BtnAds").gameObject.GetComponent<Button>();
        btnDiamond = window.Find("BtnDiamond").gameObject.GetComponent<Button>();
        btnNothanks = window.Find("BtnNoThanks").gameObject.GetComponent<Button>();

        btnAds.onClick.AddListener(BtnAds_Click);
        btnDiamond.onClick.AddListener(BtnDiamon_Click);
        btnNothanks.onClick.AddListener(BtnNoThanks_Click);

        // The no-thanks button stays hidden until the remote delay has passed.
        btnNothanks.gameObject.SetActive(false);
        StartCoroutine(AutoShowNoThanks());

        // Prices are a '|'-separated list indexed by the number of continues already used. With
        // "0|10|20" and a count of 1 the price is 10. A count past the end of the list throws.
        string[] continueArray = RemoteCfg.GetString(RemoteKey.Continues).Split('|');
        continuePrice = int.Parse(continueArray[GameController.Instance.GetContinueCount()]);
        btnDiamond.transform.Find("value").gameObject.GetComponent<Text>().text = "x" + continuePrice.ToString();

        circle = window.Find("Circle1").gameObject.GetComponent<Image>();

        countTime = RemoteCfg.GetInt(RemoteKey.ContinueWaitTime);
        timer = 0f;
        totalTimer = 0f;
        lbCountDown.text = countTime.ToString();

        // The remote switch on its own gives ads only. Otherwise, continues before
        // StartShowContinueOnlyDiamond - 1 offer ads: alone when ads-only mode is on or the price
        // is 0, else stacked with diamonds. Later continues offer diamonds only. With a setting of
        // 3, counts 0 and 1 still offer ads and count 2 onward offers diamonds only.
        if (!RemoteCfg.GetBool(RemoteKey.ShowContinueWithoutDiamond))
        {
            if (GameController.Instance.GetContinueCount() < RemoteCfg.GetInt(RemoteKey.StartShowContinueOnlyDiamond) - 1)
            {
                if (RemoteCfg.GetBool(RemoteKey.ActiveShowContinueOnlyAdsBeforeShowContinueOnlyDiamond) || (continuePrice == 0))
                {
                    btnAds.gameObject.SetActive(true);
                    btnDiamond.gameObject.SetActive(false);
                    btnAds.transform.SetLocalPosition(new Vector3(0f, -395f, 0f));
                }
                else
                {
                    btnAds.gameObject.SetActive(true);
                    btnDiamond.gameObject.SetActive(true);
                    btnAds.transform.SetLocalPosition(new Vector3(0f, -195f, 0f));
                    btnDiamond.transform.SetLocalPosition(new Vector3(0f, -395f, 0f));
                }
            }
            else
            {
                btnAds.gameObject.SetActive(false);
                btnDiamond.gameObject.SetActive(true);
                btnDiamond.transform.SetLocalPosition(new Vector3(0f, -395f, 0f));
            }
        }
        else
        {
            btnAds.gameObject.SetActive(true);
            btnDiamond.gameObject.SetActive(false);
            btnAds.transform.SetLocalPosition(new Vector3(0f, -395f, 0f));
        }

        isContinueClick = false;
        ShowPopup();
    }

    IEnumerator AutoShowNoThanks()
    {
        yield return new WaitForSeconds(RemoteCfg.GetFloat(RemoteKey.DelayShowNothanks));
        btnNothanks.gameObject.SetActive(true);
    }

    void FixedUpdate()
    {
        // Counts only while seconds remain and nothing has paused it.
        if (countTime > 0 && !isShowNotice && !isContinueClick)
        {
            timer += Time.fixedDeltaTime;
            totalTimer += Time.fixedDeltaTime;
            // The circle fills smoothly with total elapsed time. With a wait of 5, after 2.5 s it
            // is half full while the label shows 3.
            circle.fillAmount = totalTimer / RemoteCfg.GetInt(RemoteKey.ContinueWaitTime);
            // The label drops one whole second each time the accumulator passes 1. Resetting the
            // accumulator to 0 discards the leftover fraction.
            if (timer >= 1f)
            {
                timer = 0f;
                countTime -= 1;
                lbCountDown.text = countTime.ToString();

                if (countTime == 0)
                {
                    // The end-game screen opens only when both controllers exist. Otherwise the
                    // countdown stops at zero with the popup still open.
                    if (GameController.Instance && EndGame.Instance)
                    {
                        Close();
                        GameController.Instance.isShowEndGame = true;
                        EndGame.Instance.Init();
                    }
                }
            }
        }
    }

    void BtnAds_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        AnalyticHelper.Button_Click("game_continue_ads");

        // Clicks are ignored once the countdown has run out or the end-game screen is already up.
        if (countTime == 0)
        {
            return;
        }

        if (GameController.Instance && GameController.Instance.isShowEndGame)
        {
            return;
        }

        isContinueClick = true;

        // The counter and the fill are reset to the full wait while the ad plays.
        countTime = RemoteCfg.GetInt(RemoteKey.ContinueWaitTime);
        timer = 0f;
        totalTimer = 0f;
        lbCountDown.text = countTime.ToString();

        AdsManager.instance.ShowRewardAds(VIDEOREWARD.CONTINUE, null, true, null);
    }

    public void OnAdsDone()
    {
        // Counts the watched ad and reports the revive with the continue number it will become
        // (count + 1). It then resumes play after moveTime and closes the popup.
        EndGame.Instance.SetAdsCount(EndGame.Instance.GetAdsCount() + 1);
        AnalyticHelper.Song_Revive(GSetting.ListSong[GSetting.SelectedId], InfiniteRun.Instance.GetProgress(), GameController.Instance.GetScore(), GameController.Instance.GetContinueCount() + 1);
        StartCoroutine(_ContinuePlay());
        Close();
    }

    void BtnDiamon_Click()
    {
        SoundManager.instance.Play(SoundKey.BUY);
        AnalyticHelper.Button_Click("game_continue_diamond");

        if (countTime == 0)
        {
            return;
        }

        if (GameController.Instance && GameController.Instance.isShowEndGame)
        {
            return;
        }

        if (GameController.Instance)
        {
            // Without enough diamonds, the countdown pauses, the diamond shop opens and the window
            // hides with its timer reset. ShowWindow can bring the window back after a delay.
            if (PlayerData.Instance.Diamond < continuePrice)
            {
                isShowNotice = true;
                PremiumShop.Instance.Init(ShopType.NONE, Currency.DIAMOND);
                HideWindow();
            }
            else
            {
                isContinueClick = true;
                // Diamonds are taken before play resumes. The continue itself happens after
                // moveTime, in _ContinuePlay.
                PlayerData.Instance.SetIntValue("PlayerDiamond", PlayerData.Instance.Diamond - continuePrice);
                Close();
                StartCoroutine(_ContinuePlay());
            }
        }
        else
        {
            // Without a GameController there is no run to continue, so the popup closes and the
            // home scene loads.
            Close();
            UISupport.Instance.LoadLevel("1.Home");
        }
    }

    void BtnNoThanks_Click()
    {
        // Setting isContinueClick stops the countdown so it cannot also open the end-game screen.
        isContinueClick = true;
        Close();
        GameController.Instance.isShowEndGame = true;
        EndGame.Instance.Init();
    }

    IEnumerator _ContinuePlay()
    {
        // Waits the base popup's moveTime before counting the revive achievement and resuming the
        // run.
        yield return new WaitForSeconds(moveTime);
        AchievementData.SetInt(AchievementType.REVIVE, AchievementData.GetInt(AchievementType.REVIVE) + 1);
        GameController.Instance.ContinuePlay();
    }

    public void HideWindow()
    {
        // The countdown is reset so the full wait is available again when the window reappears.
        countTime = RemoteCfg.GetInt(RemoteKey.ContinueWaitTime);
        timer = 0f;
        totalTimer = 0f;
        lbCountDown.text = countTime.ToString();
        window.gameObject.SetActive(false);
    }

    public void ShowWindow(float sec)
    {
        StartCoroutine(_ShowWindow(sec));
    }

    IEnumerator _ShowWindow(float sec)
    {
        yield return new WaitForSeconds(sec);
        window.gameObject.SetActive(true);
    }

    /// <summary>
    /// Clears the static reference so the next popup can register itself in Init.
    /// </summary>
    void OnDestroy()
    {
        instance = null;
    }
}
