/*
 * Runs the mystery-box reward popup. Init resets the state. A coroutine then rolls two rewards of
 * different currencies, scaled by the number of held boxes, and picks which buttons to show from a
 * remote preview flag. Opening the box, either directly or after a rewarded ad that ends in
 * OnMisteryOpenAdsDone, adds both rewards to player data. Step 2 then either offers an ad that
 * doubles them or flies currency icons to the HUD and closes. The step field (0, 1, 2) is read by
 * SetEarn and ShowButtonByStep, and isClaimFinish decides whether closing animates the rewards or
 * throws the boxes away.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Events;

public class MisteryBoxReward : SettingUI
{
    /// <summary>
    /// Set by the first instance to wake; a later instance does not replace it.
    /// </summary>
    public static MisteryBoxReward Instance;
    public Text lbDescription1;
    public Text lbDescription2;
    public Transform tranBoxNumber;
    /// <summary>
    /// Looked up in Init from the child named "Value" under tranBoxNumber.
    /// </summary>
    private Text lbBoxNumber;
    public Animator boxAnimator;
    public Button btnOpenNow;
    public Button btnOpenNowAds;
    public Button btnDoubleReward;
    public Transform objEarn;
    /// <summary>
    /// Filled by CalculateReward. The second type is drawn from GOLD, DIAMOND and LIVE with the
    /// first type removed, so it never equals the first.
    /// </summary>
    private Currency earnType1;
    private int earnValue1;
    private Currency earnType2;
    private int earnValue2;
    public Button btnCloseSub;
    /// <summary>
    /// 0 after Init, 1 once rewards are rolled and the box waits to be opened, 2 once rewards are
    /// credited.
    /// </summary>
    private int step;
    /// <summary>
    /// Cleared in Init and not read anywhere in this class.
    /// </summary>
    public bool isRewardMisteryBoxAds;
    /// <summary>
    /// Becomes true when step 2 starts, and switches BtnCloseSub_Click from discarding the boxes to
    /// animating the claimed rewards.
    /// </summary>
    private bool isClaimFinish;

    /// <summary>
    /// Reused by ShowEarn(Currency) for each icon flight, so each call overwrites the previous
    /// endpoints.
    /// </summary>
    private Vector3 sourcePos = Vector3.zero;
    private Vector3 targetPos = Vector3.zero;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        SettingWindow();

        btnOpenNow.onClick.AddListener(BtnOpenNow_Click);
        btnOpenNowAds.onClick.AddListener(BtnOpenNowAds_Click);
        btnDoubleReward.onClick.AddListener(BtnDoubleReward_Click);
        btnCloseSub.onClick.AddListener(BtnCloseSub_Click);

        // The window's Image must be in aniFade.listImage. If it is not, IndexOf returns -1 and
        // RemoveAt throws ArgumentOutOfRangeException.
        int index = aniFade.listImage.IndexOf(window.gameObject.GetComponent<Image>());
        aniFade.listImage.RemoveAt(index);
    }

    /// <summary>
    /// Must be called each time the popup is reused, because it resets the flags, the step and the
    /// close button left over from an earlier run.
    /// </summary>
    public void Init()
    {
        isClaimFinish = false;
        isRewardMisteryBoxAds = false;
        btnCloseSub.gameObject.SetActive(true);

        step = 0;
        lbBoxNumber = tranBoxNumber.Find("Value").gameObject.GetComponent<Text>();

        // The coroutine stops at its first yield, so the rewards are rolled on the next frame,
        // after the EndGame check below has already run.
        StartCoroutine(_ShowFirstStep());

        // When the end-game window is not at its local origin, the held boxes are zeroed without
        // showing the popup. The rewards rolled next frame then use a count of zero.
        if (EndGame.Instance.window.transform.localPosition != Vector3.zero)
        {
            GameController.Instance.AddMistery(-GameController.Instance.GetMistery());
        }
        else
        {
            AnalyticHelper.MisteryBoxPrompt(GSetting.ListSong[GSetting.SelectedId], InfiniteRun.Instance.GetProgress());
            ShowUI();
        }
    }

    private IEnumerator _ShowFirstStep()
    {
        // Waits one frame before rolling rewards and setting up the buttons.
        yield return true;

        CalculateReward();
        step = 1;
        int mistery = GameController.Instance.GetMistery();
        // The count label appears only for two or more boxes; with 3 boxes it reads "3", and with
        // one it is hidden.
        if (mistery > 1)
        {
            tranBoxNumber.gameObject.SetActive(true);
            lbBoxNumber.text = mistery.ToString();
        }
        else
        {
            tranBoxNumber.gameObject.SetActive(false);
        }

        Debug.Log("PreviewMisteryBox: " + RemoteCfg.GetBool(RemoteKey.PreviewMisteryBox));
        // Disabling and rebinding the animator returns the box to its default, unopened pose
        // before anything is shown.
        boxAnimator.enabled = false;
        boxAnimator.Rebind();
        objEarn.gameObject.SetActive(false);
        // In preview mode a free Open Now reveals the contents first, and the ads button later
        // becomes CLAIM. Otherwise the ads button, labelled OpenNow, opens and claims in a single
        // press.
        if (RemoteCfg.GetBool(RemoteKey.PreviewMisteryBox))
        {
            btnOpenNow.gameObject.SetActive(true);
            btnOpenNowAds.gameObject.SetActive(false);
            btnDoubleReward.gameObject.SetActive(false);
        }
        else
        {
            btnOpenNowAds.transform.Find("Label").gameObject.GetComponent<Text>().text = LocalizationManager.instance.GetString("OpenNow");
            btnOpenNow.gameObject.SetActive(false);
            btnOpenNowAds.gameObject.SetActive(true);
            btnDoubleReward.gameObject.SetActive(false);
            lbDescription1.gameObject.SetActive(true);
            lbDescription2.gameObject.SetActive(false);
            lbDescription1.text = string.Empty;
        }
    }

    /// <summary>
    /// Shakes the box twice, levels it and then plays the opening. The waits add up to 2.1 seconds,
    /// which matches the 2.1-second waits in _OpenNow and _ShowSecondStep before their next buttons
    /// appear.
    /// </summary>
    private IEnumerator ShowEarn()
    {
        boxAnimator.enabled = false;
        boxAnimator.Rebind();
        UISupport.Instance.Shake(boxAnimator.transform, 0.5f);
        yield return new WaitForSeconds(1f);
        UISupport.Instance.Shake(boxAnimator.transform, 0.5f);
        yield return new WaitForSeconds(0.6f);
        // Resets the rotation the shakes may have left, so box_open starts from a level box.
        boxAnimator.transform.SetRotation(Vector3.zero, Space.Self);
        yield return new WaitForSeconds(0.5f);

        tranBoxNumber.gameObject.SetActive(false);
        boxAnimator.enabled = true;
        boxAnimator.Play("box_open");
        SoundManager.instance.Play(SoundKey.MISTERY_OPEN);
        objEarn.gameObject.SetActive(true);
        lbDescription1.gameObject.SetActive(false);
        lbDescription2.gameObject.SetActive(true);
        lbDescription2.text = string.Empty;
    }

    private void ShowSecondStep()
    {
        // The step is set before the coroutine starts, so ShowButtonByStep shows the double button
        // from this point on.
        step = 2;
        StartCoroutine(_ShowSecondStep(0.5f));
    }

    private IEnumerator _ShowSecondStep(float timer)
    {
        // Set at the very start, so a close press during the waits below already takes the
        // animated-claim path.
        isClaimFinish = true;
        AnalyticHelper.MisteryBoxOpen(GSetting.ListSong[GSetting.SelectedId], InfiniteRun.Instance.GetProgress(), earnType1.ToString(), earnValue1, earnType2.ToString(), earnValue2);

        // Rewards were credited just before this in OnMisteryOpenAdsDone, so the held boxes are
        // cleared here.
        GameController.Instance.AddMistery(-GameController.Instance.GetMistery());
        // With doubling in preview mode, the box was already opened by _OpenNow, so only the
        // button is shown. With doubling in non-preview mode, the box plays its opening first.
        // Without doubling, the icons fly and the popup closes about 1.5 seconds later.
        if (RemoteCfg.GetBool(RemoteKey.DoubleMisteryBox))
        {
            if (RemoteCfg.GetBool(RemoteKey.PreviewMisteryBox))
            {
                btnDoubleReward.gameObject.SetActive(true);
            }
            else
            {
                StartCoroutine(ShowEarn());
                yield return new WaitForSeconds(2.1f);
                btnDoubleReward.gameObject.SetActive(true);
            }
        }
        else
        {
            objEarn.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.5f);
            // Only animates icons toward the HUD, because the currency was already added by
            // SetEarn.
            ShowEarn(earnType1);
            ShowEarn(earnType2);

            GameController.Instance.AddMistery(-GameController.Instance.GetMistery());
            EndGame.Instance.CheckAchievement();
            yield return new WaitForSeconds(1f);
            Close();
        }
    }

    /// <summary>
    /// Rolls the first reward as a cascade of independent 0–99 draws, each compared with a remote
    /// rate. With rates Gold 50, Diamond 30 and Live 20, a first draw of 72 fails gold, a new draw
    /// of 12 passes diamond, and if every draw fails, gold is used. Note comes first only while the
    /// note event is on and fewer than 3 notes have been earned.
    /// </summary>
    private void CalculateReward()
    {
        List<Currency> listType = new List<Currency>();
        listType.Add(Currency.GOLD);
        listType.Add(Currency.DIAMOND);
        listType.Add(Currency.LIVE);
        earnType1 = Currency.NONE;
        earnType2 = Currency.NONE;

        int rand = Random.RandomRange(0, 100);
        if (GSetting.isEventNote && AchievementData.GetInt(AchievementType.NOTE_EVENT_EARN) < 3)
        {
            if (rand < RemoteCfg.GetInt(RemoteKey.MisteryRateNote))
            {
                earnType1 = Currency.NOTE;
            }
            else
            {
                rand = Random.RandomRange(0, 100);
                if (rand < RemoteCfg.GetInt(RemoteKey.MisteryRateGold))
                {
                    earnType1 = Currency.GOLD;
                }
                else
                {
                    rand = Random.RandomRange(0, 100);
                    if (rand < RemoteCfg.GetInt(RemoteKey.MisteryRateDiamond))
                    {
                        earnType1 = Currency.DIAMOND;
                    }
                    else
                    {
                        rand = Random.RandomRange(0, 100);
                        if (rand < RemoteCfg.GetInt(RemoteKey.MisteryRateLive))
                        {
                            earnType1 = Currency.LIVE;
                        }
                    }
                    if (earnType1 == Currency.NONE)
                    {
                        earnType1 = Currency.GOLD;
                    }
                }
            }
        }
        else
        {
            if (rand < RemoteCfg.GetInt(RemoteKey.MisteryRateGold))
            {
                earnType1 = Currency.GOLD;
            }
            else
            {
                rand = Random.RandomRange(0, 100);
                if (rand < RemoteCfg.GetInt(RemoteKey.MisteryRateDiamond))
                {
                    earnType1 = Currency.DIAMOND;
                }
                else
                {
                    rand = Random.RandomRange(0, 100);
                    if (rand < RemoteCfg.GetInt(RemoteKey.MisteryRateLive))
                    {
                        earnType1 = Currency.LIVE;
                    }
                }
                if (earnType1 == Currency.NONE)
                {
                    earnType1 = Currency.GOLD;
                }
            }
        }

        // The drawn amount is multiplied by the box count; a gold draw of 40 with 3 boxes gives
        // 120.
        earnValue1 = GetValueByCurrency(earnType1) * GameController.Instance.GetMistery();
        SetIcon(objEarn.GetChild(0).Find("Icon").gameObject.GetComponent<Image>(), earnType1);
        objEarn.GetChild(0).Find("Value").gameObject.GetComponent<Text>().text = "+" + earnValue1.ToString();

        listType.Remove(earnType1);
        // Weighted choice between the two remaining currencies. If the first reward is GOLD and
        // the rates are Diamond 30 and Live 20, then 30/50*100 gives 60, so a draw below 60 picks
        // DIAMOND. If the first reward is NOTE, Remove finds nothing and GOLD is weighed against
        // DIAMOND. The int cast truncates, so 66.6 becomes 66.
        int rateCurrency = (int)((float)GetRateByCurrency(listType[0]) / (float)(GetRateByCurrency(listType[0]) + GetRateByCurrency(listType[1])) * 100);
        rand = Random.RandomRange(0, 100);
        if (rand < rateCurrency)
        {
            earnType2 = listType[0];
        }
        else
        {
            earnType2 = listType[1];
        }

        earnValue2 = GetValueByCurrency(earnType2) * GameController.Instance.GetMistery();
        SetIcon(objEarn.GetChild(1).Find("Icon").gameObject.GetComponent<Image>(), earnType2);
        objEarn.GetChild(1).Find("Value").gameObject.GetComponent<Text>().text = "+" + earnValue2.ToString();
    }

    /// <summary>
    /// The flight starts at slot "0" when the currency matches earnType1 and at slot "1" otherwise.
    /// It ends at the matching HUD bar icon, with both points converted through screen space. NOTE
    /// and NONE reach the default branch and fly nothing.
    /// </summary>
    private void ShowEarn(Currency currency)
    {
        if (currency == earnType1)
        {
            sourcePos = FlatEffect.WorldToAnimationPos(GameController.Instance.uiCamera.WorldToScreenPoint(objEarn.Find("0").Find("Icon").position));
        }
        else
        {
            sourcePos = FlatEffect.WorldToAnimationPos(GameController.Instance.uiCamera.WorldToScreenPoint(objEarn.Find("1").Find("Icon").position));
        }
        switch (currency)
        {
            case Currency.GOLD:
                targetPos = FlatEffect.WorldToAnimationPos(UISupport.Instance.uiCamera.WorldToScreenPoint(UISupport.Instance.goldBar.Find("Icon").position));
                FlatEffect.Instance.ReceiveCurrency(targetPos, sourcePos, UISupport.Instance.goldBar, currency);
                break;
            case Currency.DIAMOND:
                targetPos = FlatEffect.WorldToAnimationPos(UISupport.Instance.uiCamera.WorldToScreenPoint(UISupport.Instance.diamondBar.Find("Icon").position));
                FlatEffect.Instance.ReceiveCurrency(targetPos, sourcePos, UISupport.Instance.diamondBar, currency);
                break;
            case Currency.LIVE:
                targetPos = FlatEffect.WorldToAnimationPos(UISupport.Instance.uiCamera.WorldToScreenPoint(UISupport.Instance.liveBar.Find("Icon").position));
                FlatEffect.Instance.ReceiveCurrency(targetPos, sourcePos, UISupport.Instance.liveBar, currency);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Adds the value to the stored total and logs it as "mistery" income. During step 1, GOLD,
    /// DIAMOND and LIVE also set isPassShowCurrency first, while NOTE adds to the NOTE_EVENT
    /// achievement counter instead. Values are added without any bounds check.
    /// </summary>
    private void SetEarn(Currency currency, int value)
    {
        switch (currency)
        {
            case Currency.GOLD:
                if (step == 1)
                {
                    UISupport.Instance.isPassShowCurrency = true;
                    PlayerData.Instance.SetIntValue("PlayerGold", PlayerData.Instance.Gold + value);
                }
                else
                {
                    PlayerData.Instance.SetIntValue("PlayerGold", PlayerData.Instance.Gold + value);
                }
                AnalyticHelper.Currency_Income(Currency.GOLD, "mistery", value);
                break;
            case Currency.DIAMOND:
                if (step == 1)
                {
                    UISupport.Instance.isPassShowCurrency = true;
                    PlayerData.Instance.SetIntValue("PlayerDiamond", PlayerData.Instance.Diamond + value);
                }
                else
                {
                    PlayerData.Instance.SetIntValue("PlayerDiamond", PlayerData.Instance.Diamond + value);
                }
                AnalyticHelper.Currency_Income(Currency.DIAMOND, "mistery", value);
                break;
            case Currency.LIVE:
                if (step == 1)
                {
                    UISupport.Instance.isPassShowCurrency = true;
                    PlayerData.Instance.SetIntValue("PlayerLive", PlayerData.Instance.Live + value);
                }
                else
                {
                    PlayerData.Instance.SetIntValue("PlayerLive", PlayerData.Instance.Live + value);
                }
                AnalyticHelper.Currency_Income(Currency.LIVE, "mistery", value);
                break;
            case Currency.NOTE:
                if (step == 1)
                {
                    AchievementData.SetInt(AchievementType.NOTE_EVENT, AchievementData.GetInt(AchievementType.NOTE_EVENT) + value);
                }
                else
                {
                    AchievementData.SetInt(AchievementType.NOTE_EVENT, AchievementData.GetInt(AchievementType.NOTE_EVENT) + value);
                }
                AnalyticHelper.Currency_Income(Currency.NOTE, "mistery", value);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Sets the sprite and a square size for the currency (gold 90, diamond and live 100, note 150)
    /// and moves the icon to y 0. For NONE the icon is left as it is.
    /// </summary>
    private void SetIcon(Image icon, Currency currency)
    {
        Vector3 pos = icon.transform.localPosition;
        switch (currency)
        {
            case Currency.GOLD:
                icon.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_gold");
                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 90);
                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 90);
                pos.y = 0;
                icon.transform.SetLocalPosition(pos);
                break;
            case Currency.DIAMOND:
                icon.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_diamond");
                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 100);
                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 100);
                pos.y = 0;
                icon.transform.SetLocalPosition(pos);
                break;
            case Currency.LIVE:
                icon.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_live");
                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 100);
                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 100);
                pos.y = -0;
                icon.transform.SetLocalPosition(pos);
                break;
            case Currency.NOTE:
                icon.sprite = UISupport.Instance.uiAtlas.GetSprite("icon_note");
                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 150);
                icon.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 150);
                pos.y = -0;
                icon.transform.SetLocalPosition(pos);
                break;
        }
    }

    /// <summary>
    /// Integer RandomRange excludes its upper bound, so a min of 10 and a max of 50 gives 10 to 49.
    /// Any currency not listed yields 1.
    /// </summary>
    private int GetValueByCurrency(Currency currency)
    {
        int value = 1;

        switch (currency)
        {
            case Currency.GOLD:
                value = Random.RandomRange(RemoteCfg.GetInt(RemoteKey.MisteryMinGold), RemoteCfg.GetInt(RemoteKey.MisteryMaxGold));
                break;
            case Currency.DIAMOND:
                value = Random.RandomRange(RemoteCfg.GetInt(RemoteKey.MisteryMinDiamond), RemoteCfg.GetInt(RemoteKey.MisteryMaxDiamond));
                break;
            case Currency.LIVE:
                value = Random.RandomRange(RemoteCfg.GetInt(RemoteKey.MisteryMinLive), RemoteCfg.GetInt(RemoteKey.MisteryMaxLive));
                break;
            case Currency.NOTE:
                value = Random.RandomRange(RemoteCfg.GetInt(RemoteKey.MisteryMinNote), RemoteCfg.GetInt(RemoteKey.MisteryMaxNote));
                break;
            default:
                break;
        }

        return value;
    }

    /// <summary>
    /// Any currency not listed yields 100.
    /// </summary>
    private int GetRateByCurrency(Currency currency)
    {
        int rate = 100;

        switch (currency)
        {
            case Currency.GOLD:
                rate = RemoteCfg.GetInt(RemoteKey.MisteryRateGold);
                break;
            case Currency.DIAMOND:
                rate = RemoteCfg.GetInt(RemoteKey.MisteryRateDiamond);
                break;
            case Currency.LIVE:
                rate = RemoteCfg.GetInt(RemoteKey.MisteryRateLive);
                break;
            case Currency.NOTE:
                rate = RemoteCfg.GetInt(RemoteKey.MisteryRateNote);
                break;
            default:
                break;
        }

        return rate;
    }

    /// <summary>
    /// After the claim, the close button hides, the icons fly and the popup closes after 1 second.
    /// Before the claim, the boxes are cleared without any reward being credited, and the popup
    /// closes at once.
    /// </summary>
    private void BtnCloseSub_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        if (isClaimFinish)
        {
            btnCloseSub.gameObject.SetActive(false);
            ShowEarn(earnType1);
            ShowEarn(earnType2);
            StartCoroutine(DelayClose());
        }
        else
        {
            GameController.Instance.AddMistery(-GameController.Instance.GetMistery());
            EndGame.Instance.CheckAchievement();
            Close();
        }
    }

    private IEnumerator DelayClose()
    {
        // The one-second wait gives the icon flights started just before time to play before the
        // window closes.
        yield return new WaitForSeconds(1);
        GameController.Instance.AddMistery(-GameController.Instance.GetMistery());
        EndGame.Instance.CheckAchievement();
        Close();
    }

    private void BtnOpenNow_Click()
    {
        AnalyticHelper.MisteryBoxPreview(GSetting.ListSong[GSetting.SelectedId], InfiniteRun.Instance.GetProgress(), earnType1.ToString(), earnValue1, earnType2.ToString(), earnValue2);
        btnOpenNow.gameObject.SetActive(false);
        StartCoroutine(_OpenNow());
    }

    /// <summary>
    /// Reveals the box without crediting anything; the ads button, relabelled CLAIM, then performs
    /// the credit.
    /// </summary>
    private IEnumerator _OpenNow()
    {
        StartCoroutine(ShowEarn());
        yield return new WaitForSeconds(2.1f);
        btnOpenNowAds.transform.Find("Label").gameObject.GetComponent<Text>().text = LocalizationManager.instance.GetString("CLAIM");
        btnOpenNowAds.gameObject.SetActive(true);
    }

    private void BtnOpenNowAds_Click()
    {
        // When no ad is required, the completion handler runs at once, so both paths credit the
        // rewards in the same way.
        if (RemoteCfg.GetBool(RemoteKey.AdsOpenMisteryBox))
        {
            AdsManager.instance.ShowRewardAds(VIDEOREWARD.MISTERY_OPEN, null, true, null);
        }
        else
        {
            OnMisteryOpenAdsDone();
        }
    }

    /// <summary>
    /// SetEarn runs while the step is still 1, so it sets isPassShowCurrency; ShowSecondStep must
    /// come after it, because it moves the step to 2.
    /// </summary>
    public void OnMisteryOpenAdsDone()
    {
        SetEarn(earnType1, earnValue1);
        SetEarn(earnType2, earnValue2);
        AchievementData.SetInt(AchievementType.OPEN_MYSTERY, AchievementData.GetInt(AchievementType.OPEN_MYSTERY) + 1);
        btnOpenNowAds.gameObject.SetActive(false);
        ShowSecondStep();
    }

    private void BtnDoubleReward_Click()
    {
        AdsManager.instance.ShowRewardAds(VIDEOREWARD.MISTERY_X2, null, true, null);
    }

    /// <summary>
    /// Credits each reward a second time on top of the credit made at opening, so the player ends
    /// with double. For example, 120 gold at opening plus 120 here is shown as 240. The flag is set
    /// by hand because the step is 2 here.
    /// </summary>
    public void OnMisteryX2AdsDone()
    {
        AnalyticHelper.MisteryBoxDouble(GSetting.ListSong[GSetting.SelectedId], InfiniteRun.Instance.GetProgress(), earnType1.ToString(), earnValue1, earnType2.ToString(), earnValue2);
        UISupport.Instance.isPassShowCurrency = true;
        SetEarn(earnType1, earnValue1);
        UISupport.Instance.isPassShowCurrency = true;
        SetEarn(earnType2, earnValue2);

        UISupport.Instance.ShowReceiveCurrency(earnType1, earnValue1 * 2, 3, earnType2, earnValue2 * 2, 3);
    }

    /// <summary>
    /// Does not clear the boxes again, because _ShowSecondStep already zeroed them before the
    /// double button appeared.
    /// </summary>
    public void FinishDoubleReward()
    {
        EndGame.Instance.CheckAchievement();
        Close();
    }

    /// <summary>
    /// Shows the button for the current step again; at step 0 nothing is shown.
    /// </summary>
    public void ShowButtonByStep()
    {
        if (step == 1)
        {
            btnOpenNowAds.gameObject.SetActive(true);
        }
        else if (step == 2)
        {
            btnDoubleReward.gameObject.SetActive(true);
        }
    }
}
