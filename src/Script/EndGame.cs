/*
 * Runs the results screen shown after a song ends. Init reads the finished run from GameController
 * and InfiniteRun, saves the best progress, stars and score per song path, and fills in labels,
 * the star background, the try-play texts and one affordable locked song to offer next. Init then
 * runs ShowUI and either the mystery-box reward or CheckAchievement. CheckAchievement updates
 * achievement counters and starts RunAnimation and the button slide-in. RunAnimation counts up the
 * score and reveals stars one by one, and the last star credits the run's gold plus its star
 * bonus. Button handlers then replay, go home, share, buy or unlock and start another song.
 */
using System.Collections;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

/// <summary>
/// Results panel built on SettingUI, which supplies window, aniFade, moveTime, SettingWindow,
/// ShowUI and Close. Several handlers here are public so that ad, purchase and mystery-box flows
/// can call back into it once they finish.
/// </summary>
public class EndGame : SettingUI
{
    /// <summary>
    /// Set by the first instance to run Awake; later instances leave it unchanged.
    /// </summary>
    public static EndGame Instance;

    public Text lbSongName;
    public Text lbTotalScore;
    public Text lbBestScore;
    
    public Text lbGold;
    
    public Text lbNote;
    
    public GameObject objNewRecord;
    public GameObject objGold;

    public GameObject objNote;

    /// <summary>
    /// Indexed 0 to 2 throughout, so it must hold at least three images.
    /// </summary>
    public Image[] stars;

    public Button btnHome;
    public Button btnReplay;
    public Button btnReplayAds;
    public Button btnShare;
    
    public Text lbCongratulation;
    public Text lbDescription;

    public GameObject objNewSong;
    /// <summary>
    /// First locked song in GSetting.ListSong that the player can pay for, picked in Init; the
    /// unlock and play handlers read it.
    /// </summary>
    private Song newSong;
    /// <summary>
    /// Set and cleared inside BtnNewSongPlay_Click to stop that handler from running again while it
    /// is still executing.
    /// </summary>
    private bool isPlayClick = false;
    public Button btnNewSongPlay;
    public Button btnNewSongUnlock;
    public Text lbNewSongName;

    /// <summary>
    /// True when the song had no stored best score (-1) before this run; counts toward
    /// PLAY_SONG_COUNT.
    /// </summary>
    private bool isNewSong = false;
    
    public Transform tranButtons;
    /// <summary>
    /// Hidden and shown local positions of the button row; _ShowButton slides the row between them.
    /// </summary>
    private Vector3 startButtonPos;
    private Vector3 endButtonPos;

    /// <summary>
    /// True only when the score is strictly above the stored best; a tie does not count.
    /// </summary>
    private bool isNewRecord = false;

    /// <summary>
    /// Reset in Awake and read by CheckShowAds; other code changes it through SetAdsCount.
    /// </summary>
    private int showAdsCount = 0;

    /// <summary>
    /// Set to true by Init and cleared by _CheckAchievement, so achievements are processed at most
    /// once per Init even though several paths call CheckAchievement.
    /// </summary>
    private bool isCheckAchievement = true;

    private int misteryCount = 0;
    
    private int starCount = 0;
    /// <summary>
    /// Gold picked up during the run, before any star bonus; _ShowStar adds bonuses on top of it.
    /// </summary>
    private int goldCount = 0;

    public Text lbTryPlayTitle;
    public Text lbTryPlayDescription;

    public Sprite bgEndGameWin;
    public Sprite bgEndGameLose;

    public Button btnBuySong;
    /// <summary>
    /// Store product id for the event song, looked up in Init; stays empty if no entry matches, and
    /// BtnBuySong_Click then does nothing.
    /// </summary>
    private string iap = string.Empty;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }

        // Window setup has to run before the aniFade list below is trimmed.
        SettingWindow();
        
        btnHome.onClick.AddListener(BtnHome_Click);
        btnReplay.onClick.AddListener(BtnReplay_Click);
        btnShare.onClick.AddListener(BtnShare_Click);
        
        btnNewSongPlay.onClick.AddListener(BtnNewSongPlay_Click);
        btnNewSongUnlock.onClick.AddListener(BtnNewSongUnlock_Click);
        btnReplayAds.onClick.AddListener(BtnReplayAds_Click);

        btnBuySong.onClick.AddListener(BtnBuySong_Click);
        btnBuySong.gameObject.SetActive(false);

        //Remove AniFade
        try
        {
            int index = 0;
            for (var i = 0; i < 3; i++)
            {
                index = aniFade.listImage.IndexOf(stars[i]);
                aniFade.listImage.RemoveAt(index);
            }

            index = aniFade.listImage.IndexOf(btnHome.transform.Find("Icon").gameObject.GetComponent<Image>());
            aniFade.listImage.RemoveAt(index);
            
            index = aniFade.listImage.IndexOf(btnShare.transform.Find("Icon").gameObject.GetComponent<Image>());
            aniFade.listImage.RemoveAt(index);
            
            index = aniFade.listImage.IndexOf(window.Find("SongUnlock").Find("BG").gameObject.GetComponent<Image>());
            aniFade.listImage.RemoveAt(index);
            
            index = aniFade.listImage.IndexOf(window.Find("SongUnlock").Find("Line").Find("0").gameObject.GetComponent<Image>());
            aniFade.listImage.RemoveAt(index);
            
            index = aniFade.listImage.IndexOf(window.Find("SongUnlock").Find("Line").Find("1").gameObject.GetComponent<Image>());
            aniFade.listImage.RemoveAt(index);
        }
        catch (System.Exception e)
        {
            Debug.Log(e.Message);
        }
        
        // The row starts 485 units below its resting y and slides up to -715.
        startButtonPos = new Vector3(0f, -1200, 0f);
        endButtonPos = new Vector3(0f, -715, 0f);

        showAdsCount = 0;
    }

    public void Init()
    {
        misteryCount = GameController.Instance.GetMistery();

        // Starts the delayed interstitial request right away, so it runs alongside the rest of
        // Init.
        StartCoroutine(CheckShowAds(0.1f));
        
        window.gameObject.SetActive(true);

        btnNewSongPlay.gameObject.SetActive(false);
        btnNewSongUnlock.gameObject.SetActive(true);
        
        UISupport.Instance.header.gameObject.SetActive(true);
        
        // Moves the buttons off-screen so the slide in _ShowButton starts from a hidden state,
        // even when the panel is reused.
        tranButtons.SetLocalPosition(startButtonPos);

        // Keeps achievement popups from appearing during the result animation; _CheckAchievement
        // turns them back on.
        AchievementData.Instance.SetCanShow(false);
        
        var score = GameController.Instance.GetScore();
        
        starCount = GameController.Instance.GetStar();

        var progress = InfiniteRun.Instance.GetProgress();
        
        var note = GameController.Instance.GetNote();

        // The note counter appears only while the note event is on and NOTE_EVENT_EARN is under 3.
        // It then sits 150 units right of centre and gold sits 150 left; otherwise gold is centred
        // alone.
        if (GSetting.isEventNote && AchievementData.GetInt(AchievementType.NOTE_EVENT_EARN) < 3)
        {
            objNote.SetActive(true);

            objGold.GetComponent<RectTransform>().SetAnchor(AnchorPresets.TopCenter, -150, -1030);
            objNote.GetComponent<RectTransform>().SetAnchor(AnchorPresets.TopCenter, 150, -1030);
            
            lbNote.text = note.ToString();
        }
        else
        {
            objNote.SetActive(false);
            
            objGold.GetComponent<RectTransform>().SetAnchor(AnchorPresets.TopCenter, 0, -1030);
        }

        // Normal runs log the result and count a 3-star finish toward SONG_END. A try-play run
        // with 3 stars unlocks the song for good instead.
        if (!GSetting.IsTryPlay)
        {
            AnalyticHelper.Song_Result(GSetting.ListSong[GSetting.SelectedId], GameController.Instance.GetComboMax(), misteryCount, progress, score, starCount, GameController.Instance.GetGold());

            if (starCount == 3)
            {
                AchievementData.SetInt(AchievementType.SONG_END, AchievementData.GetInt(AchievementType.SONG_END) + 1);
            }
        }
        else
        {
            if (starCount == 3)
            {
                PlayerData.Instance.UnlockLevel(GSetting.ListSong[GSetting.SelectedId].Path);
            }
        }

        if (starCount == 3)
        {
            window.Find("Background").gameObject.GetComponent<Image>().sprite = bgEndGameWin;
            
            stars[0].sprite = UISupport.Instance.uiAtlas.GetSprite("star_end_win");
            stars[1].sprite = UISupport.Instance.uiAtlas.GetSprite("star_end_win");
            stars[2].sprite = UISupport.Instance.uiAtlas.GetSprite("star_end_win");
        }
        else
        {
            window.Find("Background").gameObject.GetComponent<Image>().sprite = bgEndGameLose;
            
            stars[0].sprite = UISupport.Instance.uiAtlas.GetSprite("star_end_lose");
            stars[1].sprite = UISupport.Instance.uiAtlas.GetSprite("star_end_lose");
            stars[2].sprite = UISupport.Instance.uiAtlas.GetSprite("star_end_lose");
        }

        lbSongName.text = GSetting.ListSong[GSetting.SelectedId].Name;
        
        var bestScore = PlayerData.Instance.GetSongBestScore(GSetting.ListSong[GSetting.SelectedId].Path);
        var bestStar = PlayerData.Instance.GetSongStar(GSetting.ListSong[GSetting.SelectedId].Path);
        var bestProgress = PlayerData.Instance.GetSongPercent(GSetting.ListSong[GSetting.SelectedId].Path);

        Debug.Log("BestScore: " + bestScore);

        // GetSongBestScore returns -1 for a song that has never been scored; that marks the run as
        // the song's first play.
        if (bestScore == -1)
        {
            isNewSong = true;
        }
        else
        {
            isNewSong = false;
        }


        // Example: stored best 1200 and score 1500 gives a new record, shows the record badge and
        // hides the best label. A score of 1200 or lower shows "BestScore: 1200".
        if (bestScore >= score)
        {
            isNewRecord = false;
            
            objNewRecord.SetActive(false);
            
            lbBestScore.gameObject.SetActive(true);
            
            lbBestScore.text = LocalizationManager.instance.GetString("BestScore") + ": " + bestScore.ToString();
        }
        else
        {
            isNewRecord = true;
            
            objNewRecord.SetActive(true);
            
            lbBestScore.gameObject.SetActive(false);
        }
        
        goldCount = GameController.Instance.GetGold();

        lbGold.text = goldCount.ToString();
        
        // Each of progress, stars and score is kept as the larger of stored and current value
        // before saving. A run with more stars but a lower score therefore raises only the star
        // count.
        if (progress > bestProgress)
        {
            bestProgress = progress;
        }

        if (starCount > bestStar)
        {
            bestStar = starCount;
        }

        if (score > bestScore)
        {
            bestScore = score;
        }
        
        PlayerData.Instance.SetSongScore(GSetting.ListSong[GSetting.SelectedId].Path, bestProgress, bestStar, bestScore);

        // When logged in to Facebook, it sends the song key (the path with ".mp3" removed, e.g.
        // "Song.mp3" becomes "Song") with the song's best score and a total equal to the sum of
        // BestScore over every stored song score.
        if (FB.IsLoggedIn)
        {
            int topScore = 0;
            for (var i = 0; i < PlayerData.Instance.ListSongScore.Count; i++)
            {
                topScore += PlayerData.Instance.ListSongScore[i].BestScore;
            }

            if (CoreUser.instance.user != null)
            {
                CoreUser.instance.user.SaveScores(GSetting.ListSong[GSetting.SelectedId].Path.Replace(".mp3", string.Empty),
                    bestScore,
                    topScore);            
            }

        }

        // Picks the first song in list order that is not unlocked and passes isCanPay. If none
        // qualifies, the unlock section is hidden.
        for (int i = 0; i < GSetting.ListSong.Count; i++)
        {
            if (!PlayerData.Instance.UnlockedLevel.Contains(GSetting.ListSong[i].Path) && isCanPay(GSetting.ListSong[i]))
            {
                newSong = GSetting.ListSong[i];
                break;
            }
        }

        if (newSong != null)
        {
            lbDescription.gameObject.SetActive(true);
            lbDescription.text = LocalizationManager.instance.GetString("EndGameUnlockNewSong");

            objNewSong.SetActive(true);
            
            btnNewSongUnlock.gameObject.SetActive(true);

            var newSongName = newSong.Name;

            // Shows only the text before the first hyphen, so "A-B" is shown as "A".
            if (newSongName.Contains("-"))
            {
                newSongName = newSongName.Split('-')[0];
            }

            lbNewSongName.text = newSongName;

            // Icon and price label follow the currency; ADS songs show "Free" because they are
            // unlocked by watching a rewarded video.
            if (newSong.PriceType == Currency.GOLD)
            {
                btnNewSongUnlock.transform.Find("Icon").gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("icon_gold");
                btnNewSongUnlock.transform.Find("Value").gameObject.GetComponent<Text>().text = newSong.Price.ToString();
            }
            else if(newSong.PriceType == Currency.DIAMOND)
            {
                btnNewSongUnlock.transform.Find("Icon").gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("icon_diamond");
                btnNewSongUnlock.transform.Find("Value").gameObject.GetComponent<Text>().text = newSong.Price.ToString();
            }
            else if(newSong.PriceType == Currency.LIVE)
            {
                btnNewSongUnlock.transform.Find("Icon").gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("icon_live");
                btnNewSongUnlock.transform.Find("Value").gameObject.GetComponent<Text>().text = newSong.Price.ToString();
            }
            else if (newSong.PriceType == Currency.ADS)
            {
                btnNewSongUnlock.transform.Find("Icon").gameObject.GetComponent<Image>().sprite = UISupport.Instance.uiAtlas.GetSprite("icon_video");
                btnNewSongUnlock.transform.Find("Value").gameObject.GetComponent<Text>().text = "Free";
            }
        }
        else
        {
            lbDescription.gameObject.SetActive(false);
            objNewSong.SetActive(false);
        }

        // Try-play replay choice: while TryPlayCount is above 0, the plain replay is offered. At
        // 0, it is still offered if the run earned 3 stars or the song is already unlocked;
        // otherwise only the replay that needs an ad is shown. Try-play also hides the new-song
        // offer.
        if (GSetting.IsTryPlay)
        {
            if (GSetting.TryPlayCount > 0)
            {
                btnReplay.gameObject.SetActive(true);
                btnReplayAds.gameObject.SetActive(false);
            }
            else
            {
                if (starCount == 3 || PlayerData.Instance.UnlockedLevel.Contains(GSetting.ListSong[GSetting.SelectedId].Path))
                {
                    btnReplay.gameObject.SetActive(true);
                    btnReplayAds.gameObject.SetActive(false);
                }
                else
                {
                    btnReplay.gameObject.SetActive(false);
                    btnReplayAds.gameObject.SetActive(true);
                }
            }

            lbTryPlayTitle.gameObject.SetActive(true);
            lbTryPlayDescription.gameObject.SetActive(true);
            
            lbDescription.gameObject.SetActive(false);
            objNewSong.SetActive(false);

            // For the event song being unlocked during the note event, a buy button is offered.
            // Its product id comes from the remote SongEvent JSON array: the first entry whose
            // "path" matches the current song supplies "iap".
            if (GSetting.isEventNote && AchievementData.GetInt(AchievementType.NOTE_EVENT_EARN) < 3 && GSetting.ListSong[GSetting.SelectedId].Path == GSetting.EventSongUnlocking.Path)
            {
                var jsonSongEvents = new JSONObject(RemoteCfg.GetString(RemoteKey.SongEvent), -2, false, false);

                for (var i = 0; i < jsonSongEvents.Count; i++)
                {
                    if (jsonSongEvents[i].GetField("path").str == GSetting.ListSong[GSetting.SelectedId].Path)
                    {
                        iap = jsonSongEvents[i].GetField("iap").str;
                        break;
                    }
                }
                lbTryPlayTitle.text = LocalizationManager.instance.GetString("TryPlay_1");
                lbTryPlayDescription.text = LocalizationManager.instance.GetString("TryPlay_5");

                btnBuySong.gameObject.SetActive(true);

                // The button keeps its existing label if the store has no product for that id.
                var product = InAppPurchaser.instance.GetProduct(iap);

                if (product != null)
                {
                    btnBuySong.transform.Find("Lb").gameObject.GetComponent<Text>().text = product.metadata.localizedPriceString;
                }

            }
            else
            {
                if (starCount != 3)
                {
                    lbTryPlayTitle.text = LocalizationManager.instance.GetString("TryPlay_1");
                    lbTryPlayDescription.text = LocalizationManager.instance.GetString("TryPlay_2");
                }
                else
                {
                    lbTryPlayTitle.text = LocalizationManager.instance.GetString("TryPlay_3");
                    lbTryPlayDescription.text = LocalizationManager.instance.GetString("TryPlay_4");
                }
            }
        }
        else
        {
            btnReplay.gameObject.SetActive(true);
            btnReplayAds.gameObject.SetActive(false);

            lbTryPlayTitle.gameObject.SetActive(false);
            lbTryPlayDescription.gameObject.SetActive(false);
        }

        // A 3-star try-play ends try-play mode. This happens after the labels above, so this
        // screen still shows try-play texts, while later replays count as normal runs.
        if (GSetting.IsTryPlay && starCount == 3)
        {
            GSetting.IsTryPlay = false;
        }
        
        ShowUI();

        isCheckAchievement = true;

        // If mystery boxes were earned, the mystery reward flow runs first and achievement
        // processing waits for it; GameController is expected to call CheckAchievement afterwards.
        if (misteryCount > 0)
        {
            GameController.Instance.CheckMisteryReward();
        }
        else
        {
            CheckAchievement();
        }

        // Challenge errors are only logged, so they cannot stop the results screen.
        try
        {
            ChallengeUI.Instance.CheckChallenge(score, true);
        }
        catch (System.Exception e)
        {
            Debug.Log(e.Message);
        }
    }

    /// <summary>
    /// Waits 0.1 s, then asks for an interstitial ad unless remote config turns ads off for runs
    /// with mystery boxes or runs where showAdsCount is above 0.
    /// </summary>
    IEnumerator CheckShowAds(float delay)
    {
        yield return new WaitForSeconds(delay);
        
        if (RemoteCfg.GetBool(RemoteKey.NoAdsWhenEarnMisteryBox) && misteryCount > 0)
        {
            Debug.Log("NoAdsWhenEarnMisteryBox");
            yield break;
        }

        if (RemoteCfg.GetBool(RemoteKey.NoAdsWhenReviveAds) && showAdsCount > 0)
        {
            Debug.Log("NoAdsWhenReviveAds");
            yield break;
        }
        
        AdsManager.instance.RequestInterstitialVideo();
    }

    /// <summary>
    /// Waits until the panel has finished moving in, plus 0.2 s. It then hides all three stars,
    /// starts the 0.75 s score count-up and shows only the earned stars.
    /// </summary>
    IEnumerator RunAnimation()
    {
        yield return new WaitForSeconds(moveTime + 0.2f);

        Color color = Color.white;
        color.a = 0f;

        stars[0].color = color;
        stars[1].color = color;
        stars[2].color = color;
        
        StartCoroutine(_ShowScore(GameController.Instance.GetScore(), 0.75f));
        
        Debug.Log("Star = " + starCount);

        // With no stars, no _ShowStar runs, so this branch does the challenge check itself.
        // RunAnimation is started only from _CheckAchievement, which has already cleared
        // isCheckAchievement, so the CheckAchievement call here returns at once.
        if (starCount == 0)
        {
            if (misteryCount > 0)
            {
                GameController.Instance.CheckMisteryReward();                
            }
            else
            {
                CheckAchievement();
            }
            CheckShowChallege();
        }
        else
        {
            for (var i = 0; i < starCount; i++)
            {
                // Stars start 0.6 s apart: star 0 at 0.6 s, star 1 at 1.2 s and star 2 at 1.8 s,
                // each fading in over 0.5 s.
                StartCoroutine(_ShowStar(i, 0.5f, (i + 1) * 0.6f));
            }
        }
    }

    /// <summary>
    /// Returns the song's bonus field for the star count earned: StarBonus1, 2 or 3 for 1, 2 or 3
    /// stars, and 0 otherwise.
    /// </summary>
    private int GetGoldBonus()
    {
        int _goldBonus = 0;
        switch (starCount)
        {
            case 1:
                _goldBonus = GSetting.ListSong[GSetting.SelectedId].StarBonus1;
                break;

            case 2:
                _goldBonus = GSetting.ListSong[GSetting.SelectedId].StarBonus2;
                break;

            case 3:
                _goldBonus = GSetting.ListSong[GSetting.SelectedId].StarBonus3;
                break;

            default:
                break;
        }

        return _goldBonus;
    }

    private void ShowButton()
    {
        StartCoroutine(_ShowButton(0.25f));
    }

    /// <summary>
    /// Slides the button row from startButtonPos to endButtonPos over timer seconds. The final
    /// assignment lands it exactly on the end position, and also covers a timer of zero or less,
    /// when the loop is skipped.
    /// </summary>
    IEnumerator _ShowButton(float timer)
    {
        tranButtons.SetLocalPosition(startButtonPos);

        if (timer > 0)
        {
            var t = 0f;

            while (t < 1)
            {
                // t grows by frame time over duration; at 60 fps with 0.25 s, each frame adds
                // about 0.067, so the slide takes about 15 frames.
                t += Time.deltaTime / timer;

                tranButtons.SetLocalPosition(Vector3.Lerp(startButtonPos, endButtonPos, t));

                yield return null;
            }
        }
        
        tranButtons.SetLocalPosition(endButtonPos);
    }

    /// <summary>
    /// Entry point for achievement processing. It returns without doing anything once
    /// _CheckAchievement has already started during this Init.
    /// </summary>
    public void CheckAchievement()
    {
        if (!isCheckAchievement)
        {
            return;
        }
        
        StartCoroutine(_CheckAchievement());
    }

    IEnumerator _CheckAchievement()
    {
        // Cleared before the first yield, so another call arriving during the wait below cannot
        // start a second run.
        isCheckAchievement = false;

        // If CheckShowAds held back the interstitial because mystery boxes were earned, it is
        // requested here instead, 0.25 s after the reward step. This is skipped when the
        // mystery-box reward was already taken with an ad.
        if (RemoteCfg.GetBool(RemoteKey.NoAdsWhenEarnMisteryBox) && misteryCount > 0 && !MisteryBoxReward.Instance.isRewardMisteryBoxAds)
        {
            Debug.Log("Show Ads");
            yield return new WaitForSeconds(0.25f);
            AdsManager.instance.RequestInterstitialVideo();
        }

        var score = GameController.Instance.GetScore();
        
        var progress = InfiniteRun.Instance.GetProgress();
        
        var gold = GameController.Instance.GetGold();
        
        // The snow effect plays for a 3-star run or a new record; the home, replay and
        // play-new-song paths switch it off.
        if (starCount == 3 || isNewRecord)
        {
            FlatEffect.Instance.snowDrop.SetActive(true);
        }
        
        

        // GET_SCORE and COLLECT_GOLD keep the highest single-run value; TOTAL_STAR and THREE_STAR
        // are recounted from scratch over unlocked songs each time.
        if (score > AchievementData.GetInt(AchievementType.GET_SCORE))
        {
            AchievementData.SetInt(AchievementType.GET_SCORE, score);
        }
        
        // Example: unlocked songs with 3, 2 and 0 stored stars give TOTAL_STAR 5 and THREE_STAR 1.
        // Stored stars already include this run, because Init saved them.
        var totalStar = 0;
        for (var i = 0; i < PlayerData.Instance.UnlockedLevel.Count; i++)
        {
            totalStar += PlayerData.Instance.GetSongStar(PlayerData.Instance.UnlockedLevel[i]);
        }
        AchievementData.SetInt(AchievementType.TOTAL_STAR, totalStar);
            
        var totalThreeStar = 0;
        for (var i = 0; i < PlayerData.Instance.UnlockedLevel.Count; i++)
        {
            if(PlayerData.Instance.GetSongStar(PlayerData.Instance.UnlockedLevel[i]) == 3)
            {
                totalThreeStar++;
            }
        }
        AchievementData.SetInt(AchievementType.THREE_STAR, totalThreeStar);

        if (gold > AchievementData.GetInt(AchievementType.COLLECT_GOLD))
        {
            AchievementData.SetInt(AchievementType.COLLECT_GOLD, gold);
        }

        if (isNewSong)
        {
            AchievementData.SetInt(AchievementType.PLAY_SONG_COUNT, AchievementData.GetInt(AchievementType.PLAY_SONG_COUNT) + 1);
        }

        // Both flags are tied to one specific song path: the 2-star flag needs exactly two stars
        // and the 3-star flag exactly three.
        if (starCount == 2 && GSetting.ListSong[GSetting.SelectedId].Path == "JingleBells_JAMStudio.mp3")
        {
            AchievementData.SetInt(AchievementType.TWO_STAR_JINGLE_BELL, 1);
        }
        
        if (starCount == 3 && GSetting.ListSong[GSetting.SelectedId].Path == "JingleBells_JAMStudio.mp3")
        {
            AchievementData.SetInt(AchievementType.THREE_STAR_JINGLE_BELL, 1);
        }

        // Popups are allowed again only after every counter above has been written.
        AchievementData.Instance.SetCanShow(true);
        
        StartCoroutine(RunAnimation());
        
        ShowButton();
    }

    /// <summary>
    /// Opens the challenge panel only when the current challenge is for the song just played and
    /// its Earn is still below its Cap.
    /// </summary>
    private void CheckShowChallege()
    {
        if (GSetting.CurrentChallenge != null && GSetting.CurrentChallenge.Path == GSetting.ListSong[GSetting.SelectedId].Path && GSetting.CurrentChallenge.Cap > GSetting.CurrentChallenge.Earn)
        {
            ChallengeUI.Instance.Init();
        }
    }

    /// <summary>
    /// Decides whether a song can be offered for unlock: gold, diamond and life prices need a
    /// balance at least equal to the price. ADS and USD songs always pass, and any other currency
    /// fails.
    /// </summary>
    private bool isCanPay(Song song)
    {
        bool isCan = false;

        switch (song.PriceType)
        {
            case Currency.GOLD:
                if (PlayerData.Instance.Gold >= song.Price)
                {
                    isCan = true;
                }

                break;

            case Currency.DIAMOND:
                if (PlayerData.Instance.Diamond >= song.Price)
                {
                    isCan = true;
                }

                break;

            case Currency.LIVE:
                if (PlayerData.Instance.Live >= song.Price)
                {
                    isCan = true;
                }

                break;

            case Currency.ADS:
                isCan = true;
                break;

            case Currency.USD:
                isCan = true;
                break;

            default:
                break;
        }

        return isCan;
    }

    /// <summary>
    /// Leaves try-play mode and clears the running level before loading the home scene, so nothing
    /// from this run carries over.
    /// </summary>
    private void BtnHome_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        AnalyticHelper.Button_Click("game_end_home");
        
        FlatEffect.Instance.snowDrop.SetActive(false);
        
        UISupport.Instance.header.gameObject.SetActive(false);
        
        if (GSetting.IsTryPlay)
        {
            GSetting.IsTryPlay = false;
        }

        GSetting.IsFirstPlay = false;
        
        InfiniteRun.Instance.Clear(true);
        
        UISupport.Instance.LoadLevel("1.Home");
    }

    /// <summary>
    /// A replay costs one life. With no lives left, the life shop opens and the panel stays. In
    /// try-play mode, one try is used from TryPlayCount before the life check.
    /// </summary>
    private void BtnReplay_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        AnalyticHelper.Button_Click("game_end_replay");
        
        if (GSetting.IsTryPlay)
        {
            GSetting.TryPlayCount--;
            AnalyticHelper.Song_Try_Replay(GSetting.ListSong[GSetting.SelectedId]);
        }

        if (PlayerData.Instance.Live > 0)
        {
            UISupport.Instance.header.gameObject.SetActive(false);
            
            PlayerData.Instance.SetIntValue("PlayerLive", PlayerData.Instance.Live - 1);
            
            AchievementData.SetInt(AchievementType.SONG_START, AchievementData.GetInt(AchievementType.SONG_START) + 1);

            GameController.Instance.Replay();
            
            FlatEffect.Instance.snowDrop.SetActive(false);
            
            Close();
        }
        else
        {
            PremiumShop.Instance.Init(ShopType.NONE, Currency.LIVE);
        }
    }

    private void BtnReplayAds_Click()
    {
        SoundManager.instance.Play(SoundKey.BUY);
        AnalyticHelper.Song_Try_Replay(GSetting.ListSong[GSetting.SelectedId]);
        AnalyticHelper.Button_Click("song_try_replay");
        // The replay itself happens in OnTryPlayReplayAdsDone, after the rewarded video.
        AdsManager.instance.ShowRewardAds(VIDEOREWARD.TRYPLAY_REPLAY);
    }

    /// <summary>
    /// Called once the try-play replay ad finishes, and replays without spending a life.
    /// TryPlayCount is set to TryPlayPerAds minus 1 because this replay counts as one try. With 3,
    /// two plain replays follow, and then the ad button appears again unless the song was unlocked
    /// or earned 3 stars.
    /// </summary>
    public void OnTryPlayReplayAdsDone()
    {
        UISupport.Instance.header.gameObject.SetActive(false);
        
        GSetting.IsTryPlay = true;
        GSetting.TryPlayCount = RemoteCfg.GetInt(RemoteKey.TryPlayPerAds) - 1;

        GameController.Instance.Replay();
            
        FlatEffect.Instance.snowDrop.SetActive(false);
            
        Close();
    }

    private void BtnShare_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        AnalyticHelper.Button_Click("game_end_share");
        ScreenShot.Instance.ShareScreenshot(LocalizationManager.instance.GetString("ScreenShotSubject"), LocalizationManager.instance.GetString("ScreenShotText"));
    }

    /// <summary>
    /// ADS songs unlock after the rewarded video, through OnNewSongUnlockAdsDone. Gold, diamond and
    /// life prices are taken from the balance, the song is unlocked and it starts at once. A short
    /// balance opens the shop for that currency.
    /// </summary>
    private void BtnNewSongUnlock_Click()
    {
        SoundManager.instance.Play(SoundKey.BUY);
        AnalyticHelper.Button_Click("game_end_unlock_new_song");
        if (newSong.PriceType == Currency.ADS)
        {
            AdsManager.instance.ShowRewardAds(VIDEOREWARD.NEW_SONG_UNLOCK);
        }
        else if (newSong.PriceType == Currency.GOLD)
        {
            if (PlayerData.Instance.Gold >= newSong.Price)
            {
                PlayerData.Instance.SetIntValue("PlayerGold", PlayerData.Instance.Gold - newSong.Price);
                PlayerData.Instance.UnlockLevel(newSong.Path);
                btnNewSongPlay.gameObject.SetActive(true);
                btnNewSongUnlock.gameObject.SetActive(false);
                BtnNewSongPlay_Click();
            }
            else
            {
                PremiumShop.Instance.Init(ShopType.NONE, Currency.GOLD);
            }
        }
        else if (newSong.PriceType == Currency.DIAMOND)
        {
            if (PlayerData.Instance.Diamond >= newSong.Price)
            {
                PlayerData.Instance.SetIntValue("PlayerDiamond", PlayerData.Instance.Diamond - newSong.Price);
                PlayerData.Instance.UnlockLevel(newSong.Path);
                btnNewSongPlay.gameObject.SetActive(true);
                btnNewSongUnlock.gameObject.SetActive(false);
                BtnNewSongPlay_Click();
            }
            else
            {
                PremiumShop.Instance.Init(ShopType.NONE, Currency.DIAMOND);
            }
        }
        else if (newSong.PriceType == Currency.LIVE)
        {
            if (PlayerData.Instance.Live >= newSong.Price)
            {
                PlayerData.Instance.SetIntValue("PlayerLive", PlayerData.Instance.Live - newSong.Price);
                PlayerData.Instance.UnlockLevel(newSong.Path);
                btnNewSongPlay.gameObject.SetActive(true);
                btnNewSongUnlock.gameObject.SetActive(false);
                BtnNewSongPlay_Click();
            }
            else
            {
                PremiumShop.Instance.Init(ShopType.NONE, Currency.LIVE);
            }
        }
    }

    /// <summary>
    /// Rewarded-video callback for the new-song offer; it relies on newSong still being the song
    /// picked in Init.
    /// </summary>
    public void OnNewSongUnlockAdsDone()
    {
        PlayerData.Instance.UnlockLevel(newSong.Path);
                
        btnNewSongPlay.gameObject.SetActive(true);
        btnNewSongUnlock.gameObject.SetActive(false);
                
        BtnNewSongPlay_Click();
    }

    /// <summary>
    /// Starts the offered song only if it is unlocked. It uses one life, points SelectedId and the
    /// last-played song at the offered song, and loads the game scene. With no life left, the life
    /// shop opens instead.
    /// </summary>
    private void BtnNewSongPlay_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        
        GSetting.IsFirstPlay = false;
        
        AnalyticHelper.Button_Click("game_end_play_new_song");
        // Returns before isPlayClick is set, so a locked song leaves the guard untouched.
        if (!PlayerData.Instance.UnlockedLevel.Contains(newSong.Path))
            return;

        if (isPlayClick)
            return;

        isPlayClick = true;

        if (PlayerData.Instance.Live >= 1)
        {
            PlayerData.Instance.SetIntValue("PlayerLive", PlayerData.Instance.Live - 1);
            
            UISupport.Instance.header.gameObject.SetActive(false);
            
            InfiniteRun.Instance.Clear(true);

            GSetting.SelectedId = SongItemData.Instance.GetIndexByPath(newSong.Path);
        
            PlayerData.Instance.SetLastSongId(newSong.Path);
        
            AchievementData.Instance.SetCanShow(false);
            
            AchievementData.SetInt(AchievementType.SONG_START, AchievementData.GetInt(AchievementType.SONG_START) + 1);
        
            FlatEffect.Instance.snowDrop.SetActive(false);
            
            UISupport.Instance.LoadLevel("2.Game");
        }
        else
        {
            PremiumShop.Instance.Init(ShopType.NONE, Currency.LIVE);
        }

        isPlayClick = false;
    }

    /// <summary>
    /// Finishes the event-song purchase: hides the buy button, spends one life, selects
    /// GSetting.EventSongUnlocking and loads the game scene, following the same steps as
    /// BtnNewSongPlay_Click.
    /// </summary>
    public void OnBuySongEventDone()
    {
        btnBuySong.gameObject.SetActive(false);
        
        GSetting.IsFirstPlay = false;
        
        PlayerData.Instance.SetIntValue("PlayerLive", PlayerData.Instance.Live - 1);
            
        UISupport.Instance.header.gameObject.SetActive(false);
            
        InfiniteRun.Instance.Clear(true);

        GSetting.SelectedId = SongItemData.Instance.GetIndexByPath(GSetting.EventSongUnlocking.Path);
        
        PlayerData.Instance.SetLastSongId(GSetting.EventSongUnlocking.Path);
        
        AchievementData.Instance.SetCanShow(false);
            
        AchievementData.SetInt(AchievementType.SONG_START, AchievementData.GetInt(AchievementType.SONG_START) + 1);
        
        FlatEffect.Instance.snowDrop.SetActive(false);
            
        UISupport.Instance.LoadLevel("2.Game");
    }

    /// <summary>
    /// Starts the store purchase for the event product. The result arrives through the purchaser,
    /// not through a return value here.
    /// </summary>
    private void BtnBuySong_Click()
    {
        SoundManager.instance.Play(SoundKey.CLICK);
        Debug.Log(iap);
        if (iap != string.Empty)
        {
            InAppPurchaser.instance.BuyPackage(iap);
        }
    }
    
    /// <summary>
    /// Counts the score label up from 0 over timer seconds, truncating each value to an int. The
    /// final assignment shows the exact score, even when the last frame's value fell short or the
    /// timer was zero.
    /// </summary>
    IEnumerator _ShowScore(int score, float timer)
    {
        lbTotalScore.text = "0";
        
        if (timer > 0)
        {
            var t = 0f;
        
            while (t < 1)
            {
                t += Time.deltaTime / timer;
            
                lbTotalScore.text = ((int)Mathf.Lerp(0, score, t)).ToString();
            
                yield return null;
            }
        }
        
        lbTotalScore.text = score.ToString();
    }

    /// <summary>
    /// Reveals one star: it waits delay seconds, then scales it from 3 to 1 while fading it in over
    /// timer seconds. It plays the collect sound and starts the gold counter for that star.
    /// </summary>
    IEnumerator _ShowStar(int id, float timer, float delay)
    {
        Image star = stars[id];
        
        yield return new WaitForSeconds(delay);
        
        Color color = Color.white;
        color.a = 0f;

        star.transform.SetScale(3);
        star.color = color;

        // The gold label for each star counts from goldCount plus the previous star's bonus field
        // to goldCount plus this star's field. Example: goldCount 40, StarBonus1 10 and StarBonus2
        // 25 make star 1 count 40 to 50 and star 2 count 50 to 65.
        int startGold = goldCount;
        int endGold = goldCount;
        switch(id)
        {
            case 0:
                startGold = goldCount;
                endGold = goldCount + GSetting.ListSong[GSetting.SelectedId].StarBonus1;
                break;

            case 1:
                startGold = goldCount + GSetting.ListSong[GSetting.SelectedId].StarBonus1;
                endGold = goldCount + GSetting.ListSong[GSetting.SelectedId].StarBonus2;
                break;

            case 2:
                startGold = goldCount + GSetting.ListSong[GSetting.SelectedId].StarBonus2;
                endGold = goldCount + GSetting.ListSong[GSetting.SelectedId].StarBonus3;
                break;
        }

        StartCoroutine(_ShowGold(startGold,endGold));

        if (timer > 0)
        {
            var t = 0f;
            while (t < 1)
            {
                t += Time.deltaTime / timer;
                
                star.transform.SetScale(Mathf.Lerp(3, 1, t));
                color.a = Mathf.Lerp(0, 1, t);
                star.color = color;
                yield return null;
            }
        }
        SoundManager.instance.Play(SoundKey.STAR_COLLECT);
        star.transform.SetScale(1);
        star.color = Color.white;

        // Only the last earned star credits the run's gold plus GetGoldBonus to the balance, and
        // only a positive amount is logged as income. With starCount 0, no _ShowStar runs, so this
        // step never happens.
        if(id == starCount - 1)
        {
            int _goldBonus = GetGoldBonus();
            PlayerData.Instance.SetIntValue("PlayerGold", PlayerData.Instance.Gold + goldCount + _goldBonus);
            
            if (goldCount + _goldBonus > 0)
            {
                AnalyticHelper.Currency_Income(Currency.GOLD, "ingame", goldCount + _goldBonus);
            }
        
            CheckShowChallege();
        }
    }

    /// <summary>
    /// After 0.1 s, it counts the gold label between the two values while growing it to 1.3 times
    /// its size over 0.2 s, then shrinks it back to normal over another 0.2 s.
    /// </summary>
    IEnumerator _ShowGold(int startGold, int endGold)
    {
        yield return new WaitForSeconds(0.1f);

        float timer = 0.2f;
        float t = 0;

        while (t < 1f)
        {
            t += Time.deltaTime / timer;
            lbGold.text = ((int)Mathf.Lerp(startGold, endGold, t)).ToString();
            lbGold.transform.SetScale(Mathf.Lerp(1, 1.3f, t));
            yield return null;
        }

        t = 0;
        while (t < 1f)
        {
            t += Time.deltaTime / timer;
            lbGold.transform.SetScale(Mathf.Lerp(1.3f,1f,t));
            yield return null;
        }
    }

    /// <summary>
    /// Lets other code record how many ads have already been shown; CheckShowAds skips the
    /// interstitial when this is above 0 and the matching remote flag is on.
    /// </summary>
    public void SetAdsCount(int value)
    {
        showAdsCount = value;
    }

    public int GetAdsCount()
    {
        return showAdsCount;
    }
}
