/*
 * Shows the current song challenge. It has three score thresholds, a fill bar with three points,
 * and buttons to start the song, claim rewards or watch an ad for double rewards. Progress lives
 * in GSetting.CurrentChallenge: Cap is the highest threshold reached (0 to 3), and Earn is how
 * many of those rewards were claimed. CheckChallenge raises Cap from a score; claiming grants the
 * rewards for Earn+1..Cap, sets Earn to Cap, saves through PlayerData and reloads the view.
 * Rewards for caps 1 and 2 are remote-config gold amounts, and cap 3 uses a remote JSON array of
 * one or two EarnType/Earn entries. Ad-driven steps finish in OnUnlockLevelDone and
 * OnDoubleRewardsAdsDone.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChallengeUI : SettingUI
{
    public static ChallengeUI Instance;
    [SerializeField]
    public Text lbDescription, lbSongName;
    [SerializeField]
    public Text[] lbScores, lbEarnValues;
    [SerializeField]
    public Image[] sprPoints, sprEarnStatus;
    [SerializeField]
    public Animator[] aniEarnStatus;
    [SerializeField]
    public GameObject[] objEarn, objDone;

    [SerializeField]
    public Image sprFill;
    [SerializeField]
    public Button btnStartNow;
    [SerializeField]
    public Button btnClaim, btnDoubleRewards;

    private Song currSong;
    /// <summary>
    /// Score thresholds, all derived from one maximum. The first two use integer division before
    /// multiplying, so cap2 can be one or two below two thirds.
    /// </summary>
    private int cap1, cap2, cap3;
    public GameObject objNoAds, objAds;

    /// <summary>
    /// True from the moment an unlock ad is requested in BtnStartNow_Click until OnUnlockLevelDone
    /// runs.
    /// </summary>
    public bool isWaitAdsUnlock;

    public Button btnCloseSub;

    private void Awake()
    {
        if (Instance == null) Instance = this;
        SettingWindow();

        btnStartNow.onClick.AddListener(BtnStartNow_Click);
        btnClaim.onClick.AddListener(BtnClaim_Click);
        btnDoubleRewards.onClick.AddListener(BtnDoubleRewards_Click);

        int index = aniFade.listImage.IndexOf(window.gameObject.GetComponent<Image>());
        aniFade.listImage.RemoveAt(index);

        btnCloseSub.onClick.AddListener(BtnCloseSub_Click);
    }

    private bool isNeedActiveEffectWhenClose;

    public void Init()
    {
        if (FlatEffect.Instance.snowDrop.gameObject.activeSelf)
        {
            isNeedActiveEffectWhenClose = true;
            FlatEffect.Instance.snowDrop.gameObject.SetActive(false);
        }
        else isNeedActiveEffectWhenClose = false;

        // EarnRewardsDouble adds into these with +=, so they must be cleared on every opening.
        earnType1 = Currency.NONE;
        earnValue1 = 0;
        earnType2 = Currency.NONE;
        earnValue2 = 0;

        if (GSetting.IsShowChallengeFirstLoginDay)
            GSetting.IsShowChallengeFirstLoginDay = false;

        currSong = null;
        // Finds the song by Path with a linear search. If none matches, Init returns before ShowUI
        // and the window stays hidden.
        foreach (Song song in GSetting.ListSong)
        {
            if (song.Path == GSetting.CurrentChallenge.Path)
            {
                currSong = song;
                break;
            }
        }

        if (currSong == null) return;

        // Example: MinChallenge 3000, ScoreStep 2 and ChallengeStep 500 give 4000. That makes cap1
        // 1333, cap2 1333 * 2 = 2666 and cap3 4000.
        int maxScore = currSong.MinChallenge + GSetting.CurrentChallenge.ScoreStep * currSong.ChallengeStep;
        cap1 = maxScore / 3;
        cap2 = maxScore / 3 * 2;
        cap3 = maxScore;

        lbScores[0].text = cap1.ToString();
        lbScores[1].text = cap2.ToString();
        lbScores[2].text = cap3.ToString();

        lbSongName.text = currSong.Name;
        lbEarnValues[0].text = RemoteCfg.GetInt(RemoteKey.ChallengeReward1).ToString();
        lbEarnValues[1].text = RemoteCfg.GetInt(RemoteKey.ChallengeReward2).ToString();

        LoadData();

        // Read after LoadData has set the start button. A locked song gets the ad variant, because
        // starting it requests a reward ad instead of playing.
        if (btnStartNow.gameObject.activeSelf)
        {
            if (PlayerData.Instance.UnlockedLevel.Contains(currSong.Path))
            {
                objAds.SetActive(false);
                objNoAds.SetActive(true);
            }
            else
            {
                objAds.SetActive(true);
                objNoAds.SetActive(false);
            }
        }

        ShowUI();
    }

    private void BtnCloseSub_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        if (isNeedActiveEffectWhenClose) FlatEffect.Instance.snowDrop.gameObject.SetActive(true);
        Close();
    }

    /// <summary>
    /// Hides every point, marker and animator first. The branches below then turn on only what the
    /// current Cap and Earn call for.
    /// </summary>
    private void LoadData()
    {
        sprFill.fillAmount = 0;
        for (int i = 0; i < 3; i++)
        {
            sprPoints[i].gameObject.SetActive(false);
            sprEarnStatus[i].gameObject.SetActive(false);
            aniEarnStatus[i].gameObject.SetActive(false);
            aniEarnStatus[i].Rebind();
            objEarn[i].SetActive(false);
            objDone[i].SetActive(false);
        }

        // This is the fresh-challenge state, shown only on the home screen; outside it, Cap 0 goes
        // to the else branch.
        if (GSetting.CurrentChallenge.Cap == 0 && HomeController.Instance)
        {
            lbDescription.text = LocalizationManager.instance.GetString("ChallengeStart");
            btnStartNow.gameObject.SetActive(true);
            btnClaim.gameObject.SetActive(false);
            btnDoubleRewards.gameObject.SetActive(false);

            for (int i = 0; i < 3; i++)
                objEarn[i].SetActive(true);
        }
        else
        {
            lbDescription.text = LocalizationManager.instance.GetString("ChallengeWin");
            // Every threshold has been reached and claimed, so no action button is offered.
            if (GSetting.CurrentChallenge.Cap == 3 && GSetting.CurrentChallenge.Earn == 3)
            {
                btnStartNow.gameObject.SetActive(false);
                btnClaim.gameObject.SetActive(false);
                btnDoubleRewards.gameObject.SetActive(false);

                for (int i = 0; i < 3; i++)
                {
                    objDone[i].SetActive(true);
                    sprEarnStatus[i].gameObject.SetActive(true);
                    sprPoints[i].gameObject.SetActive(true);
                }
            }
            else
            {
                // Nothing is waiting to be claimed but thresholds remain. A retry is offered only
                // on the home screen.
                if (GSetting.CurrentChallenge.Cap < 3 && GSetting.CurrentChallenge.Earn == GSetting.CurrentChallenge.Cap)
                {
                    if (HomeController.Instance)
                        btnStartNow.gameObject.SetActive(true);
                    else btnStartNow.gameObject.SetActive(false);
                    btnClaim.gameObject.SetActive(false);
                    btnDoubleRewards.gameObject.SetActive(false);
                }
                else
                {
                    // Earn < Cap here, so some reached rewards are still unclaimed.
                    btnStartNow.gameObject.SetActive(false);
                    btnClaim.gameObject.SetActive(true);
                    btnDoubleRewards.gameObject.SetActive(true);
                }

                for (int i = 0; i < GSetting.CurrentChallenge.Earn; i++)
                {
                    objDone[i].SetActive(true);
                    sprEarnStatus[i].gameObject.SetActive(true);
                    sprPoints[i].gameObject.SetActive(true);
                }
                for (int i = GSetting.CurrentChallenge.Earn; i < 3; i++)
                {
                    objDone[i].SetActive(false);
                    objEarn[i].SetActive(true);
                }
            }

            // The bar starts at the last claimed point, with point i at i * 0.5. Earn 0 or 1 gives
            // 0, Earn 2 gives 0.5 and Earn 3 gives 1.
            int statusEarn = GSetting.CurrentChallenge.Earn - 1;
            if (statusEarn < 0)
                statusEarn = 0;
            sprFill.fillAmount = statusEarn * 0.5f;

            float delay = 0.5f;
            // Each reached but unclaimed cap animates in turn. With Earn 0 and Cap 3, ids 0, 1 and
            // 2 start at 0.5, 1.2 and 1.9 seconds.
            for (int i = GSetting.CurrentChallenge.Earn; i < GSetting.CurrentChallenge.Cap; i++)
            {
                StartCoroutine(AnimationCap(delay, i));
                delay += 0.7f;
            }
        }

        if (HomeController.Instance)
            btnCloseSub.gameObject.SetActive(true);
        else if (GameController.Instance)
            btnCloseSub.gameObject.SetActive(false);
    }

    private const float moveTime = 0.5f;

    /// <summary>
    /// Id 0 only reveals its point, since that point sits at fill 0. Other ids tween the fill to Id
    /// * 0.5 over moveTime; Mathf.Lerp clamps t, so the bar ends exactly on the target.
    /// </summary>
    private IEnumerator AnimationCap(float delay, int Id)
    {
        yield return new WaitForSeconds(delay);

        if (Id == 0) //cap1
        {
            sprPoints[0].gameObject.SetActive(true);
            StartCoroutine(AnimationCanEarn(Id));
        }
        else
        {
            float start = sprFill.fillAmount;
            float end = Id * 0.5f;

            float t = 0f;
            while (t < 1f)
            {
                t = t + Time.deltaTime / moveTime;
                sprFill.fillAmount = Mathf.Lerp(start, end, t);
                yield return null;
            }

            sprPoints[Id].gameObject.SetActive(true);
            StartCoroutine(AnimationCanEarn(Id));
        }
    }

    private IEnumerator AnimationCanEarn(int Id)
    {
        // The completion sound plays only in the game scene and only for the third cap.
        if (GameController.Instance && Id == 2)
            SoundManager.instance.Play(SoundKey.CHALLENGE_COMPLETE);

        aniEarnStatus[Id].gameObject.SetActive(true);
        aniEarnStatus[Id].Play("ChallengeCap");
        // The earn marker and status icon appear once the cap animation has run for moveTime.
        yield return new WaitForSeconds(moveTime);

        objEarn[Id].SetActive(true);
        sprEarnStatus[Id].gameObject.SetActive(true);
    }

    private void BtnStartNow_Click()
    {
        AnalyticHelper.ChallengePlayClick();
        AnalyticHelper.Button_Click("challenge_start");
        SoundManager.instance.Play(SoundKey.CLICK);
        // An unlocked song plays at once, while a locked song requests a reward ad and records the
        // wait. The window closes either way.
        if (PlayerData.Instance.UnlockedLevel.Contains(currSong.Path))
        {
            HomeController.Instance.PlaySong(currSong.Path, true);
        }
        else
        {
            isWaitAdsUnlock = true;
            AdsManager.instance.ShowRewardAds(VIDEOREWARD.UNLOCK_SONG);
        }
        Close();
    }

    /// <summary>
    /// Runs after the unlock ad finishes. It relies on currSong still holding the song from the
    /// last Init.
    /// </summary>
    public void OnUnlockLevelDone()
    {
        isWaitAdsUnlock = false;
        PlayerData.Instance.UnlockLevel(currSong.Path);
        AchievementData.SetInt(AchievementType.UNLOCK_SONG_BY_ADS, AchievementData.GetInt(AchievementType.UNLOCK_SONG_BY_ADS) + 1);
        AnalyticHelper.Item_Buy(currSong.Name, Currency.SONG.ToString(), 0, Currency.ADS);
        HomeController.Instance.PlaySong(currSong.Path, true);
    }

    private void BtnClaim_Click()
    {
        AnalyticHelper.Button_Click("challenge_claim");
        // Rewards must be granted before Earn is raised, because EarnRewards picks caps
        // Earn+1..Cap.
        EarnRewards();
        GSetting.CurrentChallenge.Earn = GSetting.CurrentChallenge.Cap;
        PlayerData.Instance.SaveChallenged();
        LoadData();
    }

    private void BtnDoubleRewards_Click()
    {
        AnalyticHelper.Button_Click("challenge_double");
        AdsManager.instance.ShowRewardAds(VIDEOREWARD.X2_CHALLENGE);
    }

    public void OnDoubleRewardsAdsDone()
    {
        AnalyticHelper.ChallengeDoubleClick();
        // Same order as BtnClaim_Click: grant, mark claimed, save, then redraw.
        EarnRewardsDouble(2);
        GSetting.CurrentChallenge.Earn = GSetting.CurrentChallenge.Cap;
        PlayerData.Instance.SaveChallenged();
        LoadData();
    }

    /// <summary>
    /// Two reward slots filled by EarnRewardsDouble and shown together in one popup. Init resets
    /// them.
    /// </summary>
    private Currency earnType1;
    private int earnValue1;
    private Currency earnType2;
    private int earnValue2;

    /// <summary>
    /// Merges all unclaimed rewards into at most two currency slots, then grants and shows them.
    /// Example: Earn 0, Cap 3, multi 2, rewards 100 and 200, and cap 3 JSON [{DIAMOND,5}]. Gold
    /// becomes 200 + 400 = 600, DIAMOND goes to slot 2 as 10, and both are granted.
    /// </summary>
    private void EarnRewardsDouble(int multi = 1)
    {
        float delayFloat = 0;
        for (int i = GSetting.CurrentChallenge.Earn + 1; i <= GSetting.CurrentChallenge.Cap; i++)
        {
            if (i == 1)
            {
                earnType1 = Currency.GOLD;
                earnValue1 += RemoteCfg.GetInt(RemoteKey.ChallengeReward1) * multi;
            }
            else if (i == 2)
            {
                earnType1 = Currency.GOLD;
                earnValue1 += RemoteCfg.GetInt(RemoteKey.ChallengeReward2) * multi;
            }
            else if (i == 3)
            {
                JSONObject json = new JSONObject(RemoteCfg.GetString(RemoteKey.ChallengeReward3));
                var type1 = (Currency)System.Enum.Parse(typeof(Currency), json[0].GetField("EarnType").str);
                var earn1 = (int)json[0].GetField("Earn").f * multi;

                Currency type2 = Currency.NONE;
                int earn2 = 0;
                if (json.Count > 1)
                {
                    type2 = (Currency)System.Enum.Parse(typeof(Currency), json[1].GetField("EarnType").str);
                    earn2 = (int)json[1].GetField("Earn").f * multi;
                }

                // Reached only when caps 1 and 2 were already claimed, so the cap-3 entries fill
                // both slots.
                if (earnType1 == Currency.NONE)
                {
                    earnType1 = type1;
                    earnValue1 = earn1;
                    earnType2 = type2;
                    earnValue2 = earn2;
                }
                else
                {
                    // A single cap-3 entry either merges with slot 1 or takes slot 2.
                    if (type2 == Currency.NONE)
                    {
                        if (type1 == earnType1)
                        {
                            earnValue1 += earn1;
                        }
                        else
                        {
                            earnType2 = type1;
                            earnValue2 = earn1;
                        }
                    }
                    else
                    {
                        // One cap-3 entry merges into slot 1, and the other replaces slot 2.
                        if (type1 == earnType1 || type2 == earnType1)
                        {
                            if (type1 == earnType1)
                            {
                                earnValue1 += earn1;
                                earnType2 = type2;
                                earnValue2 = earn2;
                            }
                            else if (type2 == earnType1)
                            {
                                earnValue1 += earn2;
                                earnType2 = type1;
                                earnValue2 = earn1;
                            }
                        }
                        else
                        {
                            // Neither entry matches slot 1, so both are granted right away and
                            // left out of the slots and the popup.
                            SetEarn(type1, earn1);
                            SetEarn(type2, earn2);
                        }
                    }
                }

            }

        }
        UISupport.Instance.isPassShowCurrency = true;
        SetEarn(earnType1, earnValue1);
        UISupport.Instance.isPassShowCurrency = true;
        // If slot 2 is still NONE, SetEarn falls to its default case and grants nothing.
        SetEarn(earnType2, earnValue2);

        UISupport.Instance.ShowReceiveCurrency(earnType1, earnValue1, 2, earnType2, earnValue2, 2);
    }

    /// <summary>
    /// Starts one reward coroutine per unclaimed cap, 0.75 seconds apart. With Earn 0 and Cap 2,
    /// rewards fire at 0 and 0.75, and the window closes at 1.5 + 0.75 = 2.25; at Cap 3 it stays
    /// open.
    /// </summary>
    private void EarnRewards()
    {
        int multi = 1;

        float delayFloat = 0;
        for (int i = GSetting.CurrentChallenge.Earn + 1; i <= GSetting.CurrentChallenge.Cap; i++)
        {
            StartCoroutine(_EarnRewards(i, multi, delayFloat));
            delayFloat += 0.75f;
        }

        if (GSetting.CurrentChallenge.Cap < 3)
            StartCoroutine(DelayClose(delayFloat + 0.75f));
    }

    /// <summary>
    /// earnId is 1-based, hence earnId - 1 for the status icon. The effect flies from that icon to
    /// the gold bar icon, with both positions taken through the UI camera.
    /// </summary>
    private IEnumerator _EarnRewards(int earnId, int multi, float delay)
    {
        yield return new WaitForSeconds(delay);
        SoundManager.instance.Play(SoundKey.BUY);
        Vector3 sourcePos = FlatEffect.WorldToAnimationPos(UISupport.Instance.uiCamera.WorldToScreenPoint(sprEarnStatus[earnId - 1].transform.position));
        Vector3 targetPos = FlatEffect.WorldToAnimationPos(UISupport.Instance.uiCamera.WorldToScreenPoint(UISupport.Instance.goldBar.Find("Icon").position));
        if (earnId == 1)
        {
            int value = RemoteCfg.GetInt(RemoteKey.ChallengeReward1) * multi;
            UISupport.Instance.isPassShowCurrency = true;
            SetEarn(Currency.GOLD, value);
            FlatEffect.Instance.ReceiveCurrency(targetPos, sourcePos, UISupport.Instance.goldBar, Currency.GOLD);

        }
        else if (earnId == 2)
        {
            int value = RemoteCfg.GetInt(RemoteKey.ChallengeReward2) * multi;
            UISupport.Instance.isPassShowCurrency = true;
            SetEarn(Currency.GOLD, value);

            FlatEffect.Instance.ReceiveCurrency(targetPos, sourcePos, UISupport.Instance.goldBar, Currency.GOLD);

        }
        else if (earnId == 3)
        {
            UISupport.Instance.isPassShowCurrency = true;
            // Cap 3 reads a JSON array whose first entry must exist. System.Enum.Parse throws if
            // EarnType is not a Currency name.
            JSONObject json = new JSONObject(RemoteCfg.GetString(RemoteKey.ChallengeReward3));
            var type1 = (Currency)System.Enum.Parse(typeof(Currency), json[0].GetField("EarnType").str);
            var earn1 = (int)json[0].GetField("Earn").f * multi;
            SetEarn(type1, earn1);
            Currency type2 = Currency.NONE;
            int earn2 = 0;
            if (json.Count > 1)
            {
                type2 = (Currency)System.Enum.Parse(typeof(Currency), json[1].GetField("EarnType").str);
                earn2 = (int)json[1].GetField("Earn").f * multi;
                SetEarn(type2, earn2);
            }
            // Only cap 3 opens the receive popup; caps 1 and 2 use just the flying gold effect.
            UISupport.Instance.ShowReceiveCurrency(type1, earn1, 3, type2, earn2, 2);
        }
    }

    /// <summary>
    /// Adds value to the stored GOLD, DIAMOND or LIVE balance and logs the income. Other
    /// currencies, including NONE, change nothing.
    /// </summary>
    private void SetEarn(Currency currency, int value)
    {
        switch (currency)
        {
            case Currency.GOLD:
                PlayerData.Instance.SetIntValue("PlayerGold", PlayerData.Instance.Gold + value);
                AnalyticHelper.Currency_Income(Currency.GOLD, "challenge", value);
                break;
            case Currency.DIAMOND:
                PlayerData.Instance.SetIntValue("PlayerDiamond", PlayerData.Instance.Diamond + value);
                AnalyticHelper.Currency_Income(Currency.DIAMOND, "challenge", value);
                break;
            case Currency.LIVE:
                PlayerData.Instance.SetIntValue("PlayerLive", PlayerData.Instance.Live + value);
                AnalyticHelper.Currency_Income(Currency.LIVE, "challenge", value);
                break;
            default: break;
        }
    }

    /// <summary>
    /// Acts only when the challenge song is the selected song, and recomputes the thresholds the
    /// same way Init does. With caps 1333/2666/4000, a score of 3000 gives 2, and a score below
    /// 1333 gives 0 with no change.
    /// </summary>
    public void CheckChallenge(int score, bool isResult = false)
    {
        if (GSetting.CurrentChallenge != null && GSetting.CurrentChallenge.Path == GSetting.ListSong[GSetting.SelectedId].Path)
        {
            currSong = GSetting.ListSong[GSetting.SelectedId];
            int newCap = 0;
            int maxScore = currSong.MinChallenge + GSetting.CurrentChallenge.ScoreStep * currSong.ChallengeStep;
            int cap1 = maxScore / 3;
            int cap2 = maxScore / 3 * 2;
            int cap3 = maxScore;

            if (score >= cap1 && score < cap2)
                newCap = 1;
            else if (score >= cap2 && score < cap3)
                newCap = 2;
            else if (score >= cap3)
                newCap = 3;

            // Cap only ever rises, so a weaker replay never lowers progress.
            if (newCap > GSetting.CurrentChallenge.Cap)
                GSetting.CurrentChallenge.Cap = newCap;
            if (GSetting.CurrentChallenge.Cap == 3)
                GSetting.CurrentChallenge.IsDone = true;

            PlayerData.Instance.SaveChallenged();

            // The result is logged only when called with isResult and some reached reward is still
            // unclaimed.
            if (isResult && GSetting.CurrentChallenge.Cap != GSetting.CurrentChallenge.Earn)
            {
                AnalyticHelper.ChallengeResult(GSetting.ListSong[GSetting.SelectedId].Name, GSetting.CurrentChallenge.Cap);
            }
        }
    }

    private IEnumerator DelayClose(float delay)
    {
        yield return new WaitForSeconds(delay);
        // Closes after the staggered rewards and puts the snow effect back if Init had hidden it.
        if (isNeedActiveEffectWhenClose) FlatEffect.Instance.snowDrop.gameObject.SetActive(true);
        Close();
    }
}
