/*
 * Runs a five-slot daily diamond reward panel whose state lives in the PlayerData counters
 * DailyGiftUnlocked and DailyGiftReceived. Awake registers the singleton, wires both buttons and
 * takes the slot images out of aniFade's list. Init opens the window and calls LoadData, which
 * either resets a finished cycle and closes, or tints each slot, toggles the claim buttons and
 * starts a countdown to local midnight. Claim pays out every slot that is unlocked but not yet
 * received. The doubled payout runs only when OnRewardAdsDone is called, not in the click handler.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DailyReward : SettingUI
{
    /// <summary>
    /// Set only by the first Awake; later instances leave it pointing at the first one.
    /// </summary>
    public static DailyReward Instance;
    public Text lbCountDown;
    public Transform giftParent;
    private bool isShowClock;
    /// <summary>
    /// Next local midnight, in the units returned by PlayerData.DTimeToUTime.
    /// </summary>
    private double targetClock;
    /// <summary>
    /// Whole seconds left until targetClock, counted down once per second by Update.
    /// </summary>
    private int countDown;
    private float timer;
    public Button btnClaim;
    public Button btnDoubleReward;
    /// <summary>
    /// Records which button started the claim, so that Claim can decide whether to double the
    /// payout.
    /// </summary>
    private bool isDoubleReward;
    /// <summary>
    /// Indexed by slot number in Claim as the start point of the fly effect, so it needs one entry
    /// per slot.
    /// </summary>
    public Transform[] iconTrans;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        base.SettingWindow();

        this.btnClaim.onClick.AddListener(this.BtnReward_Click);
        this.btnDoubleReward.onClick.AddListener(this.BtnDoubleReward_Click);

        // Each slot's image must already be in aniFade.listImage, because the index found by
        // IndexOf is passed straight to RemoveAt. The fifth slot (index 4) keeps its Image on a
        // child named "image" rather than on the slot itself.
        for (int i = 0; i < this.giftParent.childCount; i++)
        {
            if (i != 4)
            {
                int indexImage = aniFade.listImage.IndexOf(this.giftParent.GetChild(i).gameObject.GetComponent<Image>());
                aniFade.listImage.RemoveAt(indexImage);
            }
            else
            {
                int indexImage = aniFade.listImage.IndexOf(this.giftParent.GetChild(i).Find("image").gameObject.GetComponent<Image>());
                aniFade.listImage.RemoveAt(indexImage);
            }
        }
    }

    private void Update()
    {
        if (isShowClock)
        {
            timer += Time.deltaTime;
            if (timer >= 1f)
            {
                // The timer is reset to zero rather than reduced by one second, so any fraction
                // over a second is dropped.
                timer = 0f;
                if (countDown > 0)
                {
                    countDown--;
                    ShowCountDown();
                }
                else
                {
                    // When the countdown reaches zero, LoadData recomputes the countdown for the
                    // next midnight or resets the cycle.
                    LoadData();
                }
            }
        }
    }

    public void Init()
    {
        this.window.gameObject.SetActive(true);
        isDoubleReward = false;
        LoadData();
        ShowUI();
    }

    private void LoadData()
    {
        // This reads PlayerPrefs directly. A value of 4 means the last slot (index 4) has been
        // received, so the cycle restarts: -1 means nothing is received, 0 unlocks the first slot,
        // and the next check time is set to tomorrow's midnight.
        if (PlayerPrefs.GetInt("DailyGiftReceived") >= 4)
        {
            DateTime nextDay = DateTime.Today.AddDays(1);
            PlayerData.Instance.SetIntValue("DailyGiftReceived", -1);
            PlayerData.Instance.SetIntValue("DailyGiftUnlocked", 0);
            PlayerData.Instance.SetStringValue("CheckDailyGiftTime", PlayerData.DTimeToUTime(nextDay).ToString());
            Close();
            return;
        }

        for (int i = 0; i < this.giftParent.childCount; i++)
        {
            GameObject flare = this.giftParent.GetChild(i).Find("check").gameObject;

            Text day = this.giftParent.GetChild(i).Find("day").gameObject.GetComponent<Text>();
            day.text = LocalizationManager.instance.GetString("Day" + (i + 1));

            // Every slot except the last shows start + i × step. For example, with start 10 and
            // step 5, slot 2 shows +20.
            if (i < this.giftParent.childCount - 1)
            {
                Text value = this.giftParent.GetChild(i).Find("value").gameObject.GetComponent<Text>();
                value.text = "+" + (RemoteCfg.GetInt(RemoteKey.DiamondDailyStart) + i * RemoteCfg.GetInt(RemoteKey.DiamondDailyStep));
                Image gift = this.giftParent.GetChild(i).gameObject.GetComponent<Image>();

                Color colorGift = Color.white;
                // A slot has one of three looks: locked (index above unlocked) is faded with no
                // check, received (index at or below received) is full with a check, and anything
                // else is claimable, full with no check.
                if (i > PlayerData.Instance.DailyGiftUnlocked)
                {
                    colorGift.a = 0.3f;
                    gift.color = colorGift;
                    flare.SetActive(false);
                }
                else if (i <= PlayerData.Instance.DailyGiftReceived)
                {
                    colorGift.a = 1;
                    gift.color = colorGift;
                    flare.SetActive(true);
                }
                else
                {
                    colorGift.a = 1;
                    gift.color = colorGift;
                    flare.SetActive(false);
                }
            }
            else
            {
                // The last slot has no value text because its amount is random in Claim. Once it
                // is received it fades back to 0.3 alpha, unlike the other slots.
                Image gift = this.giftParent.GetChild(i).Find("image").gameObject.GetComponent<Image>();
                Color colorGift = Color.white;
                if (i > PlayerData.Instance.DailyGiftUnlocked)
                {
                    colorGift.a = 0.3f;
                    gift.color = colorGift;
                    flare.SetActive(false);
                }
                else if (i <= PlayerData.Instance.DailyGiftReceived)
                {
                    colorGift.a = 0.3f;
                    gift.color = colorGift;
                    flare.SetActive(true);
                }
                else
                {
                    colorGift.a = 1;
                    gift.color = colorGift;
                    flare.SetActive(false);
                }
            }
        }

        // The buttons are shown only while some unlocked slot is still unreceived.
        if(PlayerData.Instance.DailyGiftReceived == PlayerData.Instance.DailyGiftUnlocked)
        {
            this.btnClaim.gameObject.SetActive(false);
            this.btnDoubleReward.gameObject.SetActive(false);
        }
        else
        {
            this.btnClaim.gameObject.SetActive(true);
            this.btnDoubleReward.gameObject.SetActive(true);
        }

        // The clock runs only while received is between 0 and 3. At 22:30:00, for example, it
        // gives 5400 seconds.
        if (PlayerData.Instance.DailyGiftReceived >= 0 && PlayerData.Instance.DailyGiftReceived < 4)
        {
            DateTime nextDay = DateTime.Today.AddDays(1);
            targetClock = PlayerData.DTimeToUTime(nextDay);
            countDown = (int)(targetClock - PlayerData.DTimeToUTime(DateTime.Now));
            isShowClock = true;
        }
        else
        {
            isShowClock = false;
        }
    }

    private void BtnReward_Click()
    {
        isDoubleReward = false;
        Claim();
    }

    private void BtnDoubleReward_Click()
    {
        isDoubleReward = true;
        // This only sets the flag and shows the ad. The diamonds are paid when OnRewardAdsDone
        // calls Claim.
        AdsManager.instance.ShowRewardAds(VIDEOREWARD.X2_DIAMOND, null, true, null);
    }

    public void OnRewardAdsDone()
    {
        Claim();
    }

    private void Claim()
    {
        SoundManager.instance.Play(SoundKey.BUY);

        try
        {
            if (PlayerData.Instance.DailyGiftReceived < PlayerData.Instance.DailyGiftUnlocked)
            {
                // Pays every pending slot in one pass. For example, with received 0 and unlocked
                // 2, slots 1 and 2 are paid.
                for (int i = PlayerData.Instance.DailyGiftReceived + 1; i <= PlayerData.Instance.DailyGiftUnlocked; i++)
                {
                    // Only indexes 0 to 4 pay diamonds, but the received counter below still
                    // advances for indexes outside that range.
                    if (i >= 0 && i < 5)
                    {
                        int diamond = 0;
                        if (!isDoubleReward)
                        {
                            if (i != 4)
                            {
                                diamond = RemoteCfg.GetInt(RemoteKey.DiamondDailyStart) + i * RemoteCfg.GetInt(RemoteKey.DiamondDailyStep);
                                PlayerData.Instance.SetIntValue("PlayerDiamond", PlayerData.Instance.Diamond + diamond);
                            }
                            else
                            {
                                // The integer overload used here excludes the end value from the
                                // random range.
                                diamond = UnityEngine.Random.RandomRange(RemoteCfg.GetInt(RemoteKey.DiamondDailyFiveStart), RemoteCfg.GetInt(RemoteKey.DiamondDailyFiveEnd));
                                PlayerData.Instance.SetIntValue("PlayerDiamond", PlayerData.Instance.Diamond + diamond);
                            }

                            AnalyticHelper.Currency_Income(Currency.DIAMOND, "daily_reward", diamond);

                            // The plain claim flies diamonds from this slot's icon to the diamond
                            // bar's icon, using i + 1 pieces.
                            UISupport.Instance.sourcePos = FlatEffect.WorldToAnimationPos(HomeController.Instance.uiCamera.WorldToScreenPoint(iconTrans[i].position));
                            UISupport.Instance.targetPos = FlatEffect.WorldToAnimationPos(UISupport.Instance.uiCamera.WorldToScreenPoint(UISupport.Instance.diamondBar.Find("Icon").position));
                            UISupport.Instance.flatEffectCount = i + 1;
                            UISupport.Instance.DailyShowReceiveCurrency();
                        }
                        else
                        {
                            // The doubled claim uses the ShowReceiveCurrency popup instead of the
                            // fly effect, and sets isPassShowCurrency first.
                            UISupport.Instance.isPassShowCurrency = true;
                            if (i != 4)
                            {
                                // For example, with start 10 and step 5, slot 1 pays (10 + 5) × 2
                                // = 30.
                                diamond = (RemoteCfg.GetInt(RemoteKey.DiamondDailyStart) + i * RemoteCfg.GetInt(RemoteKey.DiamondDailyStep)) * 2;
                                PlayerData.Instance.SetIntValue("PlayerDiamond", PlayerData.Instance.Diamond + diamond);
                            }
                            else
                            {
                                diamond = UnityEngine.Random.RandomRange(RemoteCfg.GetInt(RemoteKey.DiamondDailyFiveStart), RemoteCfg.GetInt(RemoteKey.DiamondDailyFiveEnd)) * 2;
                                PlayerData.Instance.SetIntValue("PlayerDiamond", PlayerData.Instance.Diamond + diamond);
                            }

                            AnalyticHelper.Currency_Income(Currency.DIAMOND, "daily_reward", diamond);

                            UISupport.Instance.ShowReceiveCurrency(Currency.DIAMOND, diamond, i + 1, Currency.NONE, 0, 0);
                        }
                    }

                    // The counter goes up by one for each slot, so after the loop it equals
                    // DailyGiftUnlocked.
                    PlayerData.Instance.SetIntValue("DailyGiftReceived", PlayerData.Instance.DailyGiftReceived + 1);
                }

                // After a doubled claim the panel reloads and stays open. A plain claim reloads
                // and then closes after one second.
                if (isDoubleReward)
                {
                    isDoubleReward = false;
                    LoadData();
                }
                else
                {
                    LoadData();

                    StartCoroutine(AutoClose());
                }
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
        }
    }
    private IEnumerator AutoClose()
    {
        yield return new WaitForSeconds(1);

        try
        {
            Close();
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
        }
    }

    private void ShowCountDown()
    {
        string strHours = string.Empty;
        string strMins = string.Empty;
        string strSec = string.Empty;

        // For example, 3725 seconds gives 1 hour, 2 minutes and 5 seconds, shown as "01 : 02 :
        // 05". Each part gets a leading zero only when it is below 10.
        int hours = countDown / 3600;
        int mins = (countDown - hours * 3600) / 60;
        int sec = countDown - hours * 3600 - mins * 60;

        if (hours < 10)
        {
            strHours = "0" + hours;
        }
        else
        {
            strHours = hours.ToString();
        }

        if (mins < 10)
        {
            strMins = "0" + mins;
        }
        else
        {
            strMins = mins.ToString();
        }

        if (sec < 10)
        {
            strSec = "0" + sec;
        }
        else
        {
            strSec = sec.ToString();
        }

        lbCountDown.text = strHours + " : " + strMins + " : " + strSec;
    }
}
