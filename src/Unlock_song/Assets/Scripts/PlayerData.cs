/*
 * Keeps the player's saved progress, currencies, lives, settings, unlocks, song scores and
 * challenge state in memory on one MonoBehaviour reached through Instance, and copies changes into
 * PlayerPrefs under fixed string keys. LoadAllValue is the entry point. It tries NormalLoad and
 * falls back to FirstLoad, which wipes and seeds the prefs. It then loads localization,
 * achievements, the optional note event, challenges, sound, shop data and remote sale lists, and
 * finally starts the once-per-second live countdown that Update drives. Lists are stored as
 * strings with '|' between entries and ',' between fields, so each Save or Write method has a
 * matching Load or Get parser. Times are held as double seconds since 1970, converted by
 * DTimeToUTime and UTimeToDTime.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Holds the live player state and its PlayerPrefs mirror. Most setters update the public field and
/// the pref together, so code that writes a field directly must also save it or the value is lost
/// on the next load.
/// </summary>
public class PlayerData : MonoBehaviour
{
    /// <summary>
    /// Set in Awake by the first instance only; other classes call through it, so it must be set
    /// before LoadAllValue or any setter runs.
    /// </summary>
    public static PlayerData Instance;

    /// <summary>
    /// PlayerPrefs key whose stored value must parse as an int; NormalLoad parses it first, and
    /// FirstLoad writes "0" under it, so it marks that saved data has been initialised.
    /// </summary>
    public const string INIT = "OKIE";

    public int Gold;
    public int Diamond;
    /// <summary>
    /// Current life count; regenerated by AddLiveByTime up to the remote MaxLive value, and
    /// decreases are ignored while VIP or the 24h infinite-life window is active.
    /// </summary>
    public int Live;
    /// <summary>
    /// Seconds since 1970 when lives were last credited or checked at the cap; the regen clock in
    /// AddLiveByTime and GetAddLiveByTimeString counts from here.
    /// </summary>
    public double LastTimeAddLive;
    /// <summary>
    /// Index of the last daily gift taken; -1 is the value written whenever the streak is reset,
    /// and CheckDailyGift treats 4 or more as a finished cycle.
    /// </summary>
    public int DailyGiftReceived = -1;
    /// <summary>
    /// Count of daily gifts made available; CheckDailyGift raises it by one per new calendar day
    /// and resets it to 0 with the streak.
    /// </summary>
    public int DailyGiftUnlocked;
    /// <summary>
    /// Midnight of the last day CheckDailyGift counted, as seconds since 1970; gaps are measured
    /// from this value.
    /// </summary>
    public double CheckDailyGiftTime;

    /// <summary>
    /// Song paths, not level numbers, after UpdateVersion case 1; persisted as one '|'-joined
    /// string under "UnlockedLevel".
    /// </summary>
    public List<string> UnlockedLevel;
    /// <summary>
    /// Event songs kept as Name,Path,Version entries; only the path and version are read back, and
    /// the name is re-read from remote config.
    /// </summary>
    public List<Song> UnlockedEventSong;

    public List<int> UnlockedBall;
    public List<int> UnlockedRoad;
    public List<int> UnlockedAchievement;
    public List<int> ReceivedAchievement;

    /// <summary>
    /// Per-song records keyed by Path; lookups are linear, and the getters return 0 when no entry
    /// matches.
    /// </summary>
    public List<SongScore> ListSongScore;
    public bool IsSoundOn = true;
    public bool IsMusicOn = true;
    public bool IsAdsOn;
    public string LastSongId = string.Empty;

    public string CurrentFolderPath = string.Empty;
    
    public Language Language;

    /// <summary>
    /// Seconds since 1970 until which lives are unlimited; 0 or any past value means the window is
    /// off.
    /// </summary>
    public double Infinite24hLive;

    public bool IsAutoPlayOn;

    public bool IsABTest;

    /// <summary>
    /// Reset time for the free diamond reward, as seconds since 1970; SetTimeResetFreeDiamon fills
    /// it and NormalLoad reads it back.
    /// </summary>
    public double TimeResetFreeDiamon;
    public double TimeResetFreeGold;

    public int CurrBall;
    public int CurrRoad;

    public bool                        IsVIP;
    public double                    FirstLoginTimeInDay;
    /// <summary>
    /// Challenge records persisted by SaveChallenged; CalculateChallenge and HandleChallenge update
    /// entries in place through this list.
    /// </summary>
    public List<Challenge>             ListChallenged;
    /// <summary>
    /// Round number shared by all challenges; a song counts as done for the round when its entry's
    /// Round equals this value.
    /// </summary>
    public int                         ChallengeRound;
    /// <summary>
    /// Path of the song currently offered as the challenge; GetCurrChallenge finds its entry by
    /// this path.
    /// </summary>
    public string                      CurrChallenge;
    #region Live countdown
     /// <summary>
     /// Set at the end of LoadAllValue so Update only ticks once lives and times are loaded.
     /// </summary>
     bool isStartCountDown;
     /// <summary>
     /// Time accumulated since the last countdown refresh; Update acts when it reaches one second
     /// and then resets it to 0.
     /// </summary>
     float liveTimer;
     /// <summary>
     /// Last mm:ss text for the next life, kept for readers outside the UI call in Update.
     /// </summary>
     public string liveCountDownStr = "00:00";
    #endregion
    #region load player data process
    /// <summary>
    /// Turned on near the end of LoadAllValue, after shop and sale data, but before the ads
    /// coroutine runs.
    /// </summary>
    public bool isLoadPlayerDataDone;
    #endregion
    #region UPDATE PLAYERDATA
    /// <summary>
    /// Written by FirstLoad under "PlayerDataVersion"; GetVersion reads it back, defaulting to 0
    /// when absent.
    /// </summary>
    public const int                   PlayerDataVersion = 3;
    public bool                        loaded;
    #endregion
    void Awake()
    {
        // Only the first instance becomes Instance; later instances keep running but are not
        // reachable through it.
        if(Instance == null)
        {
            Instance = this;
        }
    }

    void Start ()
    {
        // In test builds all saved prefs are erased on start, so the next LoadAllValue follows the
        // FirstLoad path.
        if(GSetting.IsTest)
        {
            PlayerPrefs.DeleteAll();
        }
    }

    void Update()
    {
        // Stays idle until LoadAllValue has credited lives once and set this flag.
        if(isStartCountDown)
        {
            liveTimer += Time.deltaTime;
            // Work happens about once per second rather than every frame; the remainder past one
            // second is dropped when the timer resets to 0.
            if (liveTimer >= 1)
            {
                liveTimer = 0;
                // VIP players have unlimited lives, so an empty countdown is shown in the infinite
                // style.
                if (IsVIP)
                {
                    UISupport.Instance.ShowLiveCountDown(string.Empty, true);
                }
                else
                {
                    double currTime = DTimeToUTime(DateTime.Now);
                    double liveTime = GetInfinite24hLive();
                    // While the 24h window is open the remaining time shows as HH:MM:SS, and
                    // returning here skips regen for this tick.
                    if(liveTime > currTime)
                    {
                        // Example: window ends 3725 seconds from now, so TimeToString gives
                        // "01:02:05".
                        int deltaTime = (int)(liveTime - currTime);
                        UISupport.Instance.ShowLiveCountDown(TimeToString(deltaTime), true);
                        return;
                    }
                    
                    // Outside the window, lives due since LastTimeAddLive are credited first, so
                    // the mm:ss text counts toward the next life rather than an already-earned
                    // one.
                    AddLiveByTime();
                    liveCountDownStr = GetAddLiveByTimeString();
                    UISupport.Instance.ShowLiveCountDown(GetAddLiveByTimeString(), false);
                }
            }
        }
    }
        
    /// <summary>
    /// set int value
    /// </summary>
    /// <param name="key">key</param>
    /// <param name="value">value</param>
    /// 
    public void SetIntValue(string key, int value)
    {
        // Each key updates its field and the same-named pref; unknown keys change nothing, though
        // the currency UI still refreshes for the three currency keys.
        Debug.Log("SetIntValue " + key + " " + value);
        switch (key)
        {
            case "PlayerGold":
                Gold = value;
                PlayerPrefs.SetInt("PlayerGold", value);
                break;
            case "PlayerDiamond":
                Diamond = value;
                PlayerPrefs.SetInt("PlayerDiamond", value);
                break;
            case "PlayerLive":
                // A lower value is a spend; a higher or equal value is always stored.
                if(value < Live )
                {
                    // Spends count only when not VIP and the infinite-life window has passed.
                    // Otherwise the decrease is dropped and Live stays unchanged.
                    if (IsVIP == false && DTimeToUTime(DateTime.Now) > Infinite24hLive)
                    {
                        // Example: Live 5 set to 3 adds 2 to the SPEND_LIVE achievement counter
                        // before storing 3.
                        int spendLive = Live - value;
                        AchievementData.SetInt(AchievementType.SPEND_LIVE, AchievementData.GetInt(AchievementType.SPEND_LIVE) + spendLive);
                        Live = value;
                        PlayerPrefs.SetInt("PlayerLive", value);
                    }
                    else
                    {
                        if(IsVIP)
                        {
                            Debug.Log("VIP");
                        }
                        if(DTimeToUTime(DateTime.Now) < Infinite24hLive)
                        {
                            Debug.Log("Infinite 24h live");
                        }
                    }
                }
                else
                {
                    Live = value;
                    PlayerPrefs.SetInt("PlayerLive", value);
                }
                break;
            case "DailyGiftReceived":
                DailyGiftReceived = value;
                PlayerPrefs.SetInt("DailyGiftReceived", value);
                break;
            case "DailyGiftUnlocked":
                DailyGiftUnlocked = value;
                PlayerPrefs.SetInt("DailyGiftUnlocked", value);
                break;
        }
        // Only the three currency keys trigger a currency redraw; daily gift keys do not.
        if (key == "PlayerDiamond" || key == "PlayerGold" || key == "PlayerLive")
        {
            UISupport.Instance.ShowCurrency();
        }
    }

    /// <summary>
    /// set string value
    /// </summary>
    /// <param name="key">key</param>
    /// <param name="value">value</param>
    /// 
    public void SetStringValue(string key, string value)
    {
        // The value must parse as a double, or double.Parse throws before anything is stored; the
        // original string is saved, not a reformatted one.
        switch (key)
        {
            case "PlayerLastTimeAddLive":
                LastTimeAddLive = double.Parse(value);
                PlayerPrefs.SetString("PlayerLastTimeAddLive", value);
                break;
            case "CheckDailyGiftTime":
                CheckDailyGiftTime = double.Parse(value);
                PlayerPrefs.SetString("CheckDailyGiftTime", value);
                break;
        }
    }
    
    /// <summary>
    /// get value and save if it null
    /// </summary>
    public void LoadAllValue()
    {
        // Order matters: the load or first-time seed must run first, because the later steps read
        // UnlockedLevel, IsMusicOn, Live and LastTimeAddLive from memory.
        Debug.Log("LoadAllValue");
        
        try
        {
            // On a fresh install the INIT value cannot be parsed as an int and NormalLoad throws.
            // Any other exception inside NormalLoad, such as a malformed saved list, also lands in
            // FirstLoad, which deletes all prefs.
            NormalLoad();
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
            FirstLoad();
        }
        
        // Localization is loaded from downloaded language data with "English" as the name passed
        // alongside it.
        LocalizationManager.instance.GetDictionary(FileDownloader.LoadLanguageData(), "English");
        Configuration.ScheduleNotification();
        // load achievement data
        Debug.Log("Load AchievementData");
        AchievementData.Instance.LoadData();
        
        // The note event is loaded only when enabled globally; LoadNoteEvent adds its own
        // unlocked-level threshold check.
        if(GSetting.IsActiveNoteEvent)
        {
            LoadNoteEvent();
        }
        
        // Load Challenge
        LoadChallenge();

        Debug.Log("isABTest: " + IsABTest);
           
        LoadSoundConfig();

        // add live if online
        Debug.Log("AddLiveByTime");
        // Credits lives earned while the app was closed before the per-second countdown starts.
        AddLiveByTime();
        isStartCountDown = true;

        // Load All Song
        if(!GSetting.IsUseContentTool)
        {
            Debug.Log("SongItemData LoadData");
            SongItemData.Instance.LoadData();
        }
        else
        {
            Debug.Log("UnlockLevel");

            if(InitController.Instance)
            {
                InitController.Instance.loadedSongData = true;
            }
        }

        // Load ShopData
        Debug.Log("Load ShopDatae");
        ShopData.Instance.LoadData();
        
        // Sale and offer lists are appended to the global lists; a parse failure is logged and
        // leaves whatever items were added before it.
        try
        {
            Debug.Log("Load Sale");
            JSONObject jsonObjectGlobalSales = new JSONObject(RemoteCfg.GetString(RemoteKey.GlobalSales));

            JSONObject jsonObjectSpecialOffers = new JSONObject(RemoteCfg.GetString(RemoteKey.SpecialOffers));

            // Each element of the remote array becomes one item; the loops add items and never
            // clear the global lists.
            for (int i = 0; i < jsonObjectGlobalSales.Count; i++)
            {
                GlobalSaleItem item = new GlobalSaleItem(jsonObjectGlobalSales[i]);
                GSetting.ListGlobalSale.Add(item);
                
            }

            for(int i = 0; i < jsonObjectSpecialOffers.Count; i++)
            {
                SpecialOfferItem item = new SpecialOfferItem(jsonObjectSpecialOffers[i]);
                GSetting.ListSpecialOffer.Add(item);
            }
        }
        catch(Exception e)
        {
            Debug.Log(e.Message);
        }
        
        // Marked done before the social login and ads start, since those do not change player
        // data.
        isLoadPlayerDataDone = true;

        // initialize facebook
        CoreUser.instance.InitializeFacebook();
        LoadAds();
    }

    public void LoadAds()
    {
        // Ads start through a coroutine so initialisation is delayed rather than done inside
        // LoadAllValue.
        StartCoroutine(_LoadAds());
    }

    IEnumerator _LoadAds()
    {
        // Waits one second before initialising ads, and only when ads are enabled globally.
        yield return new WaitForSeconds(1f);
        if(GSetting.IsActiveAds)
        {
            AdsManager.instance.Init();
        }
    }

    /// <summary>
    /// Seeds a clean profile; it runs after a NormalLoad failure and is the only code here that
    /// writes INIT.
    /// </summary>
    private void FirstLoad()
    {
        // Erases every pref first, including keys owned by other systems, so nothing from a
        // partial save survives.
        PlayerPrefs.DeleteAll();
        // Init Value
        PlayerPrefs.SetString(INIT, "0");
        // Release builds take starting currencies and lives from remote config; other builds use
        // large fixed amounts.
        if (GSetting.IsRelease)
        {
            SetIntValue("PlayerGold", RemoteCfg.GetInt(RemoteKey.InitGold));
        }
        else
        {
            SetIntValue("PlayerGold", 8999);
        }
        
        if (GSetting.IsRelease)
        {
            
            SetIntValue("PlayerDiamond", RemoteCfg.GetInt(RemoteKey.InitDiamond));
        }
        else
        {
            
            SetIntValue("PlayerDiamond", 8999);
        }
        
        if(GSetting.IsRelease)
            SetIntValue("PlayerLive", RemoteCfg.GetInt(RemoteKey.InitLive));
        else
            SetIntValue("PlayerLive", 899);
        
        // Regen starts counting from now, so no lives are credited for time before install.
        double currentTime = DTimeToUTime(DateTime.Now);
        SetStringValue("PlayerLastTimeAddLive", currentTime.ToString());
        
        // Daily gift state starts as a reset streak, with today's midnight as the reference day.
        SetIntValue("DailyGiftReceived", -1);
        SetIntValue("DailyGiftUnlocked", 0);
        SetStringValue("CheckDailyGiftTime", DTimeToUTime(DateTime.Today).ToString());

        ListSongScore = new List<SongScore>();
        UnlockedLevel = new List<string>();

        UnlockedEventSong = new List<Song>();

        Debug.Log("Release: " + GSetting.IsRelease);
        // The player is put into one of two AB groups with equal odds: Random.Range(0, 100) gives
        // 0..99, and 0..49 maps to false.
        if (GSetting.IsRelease)
        {
            int abTest = UnityEngine.Random.Range(0, 100);
            if (abTest >= 0 && abTest < 50)
            {
                SetABTest(false);
            }
            else
            {
                SetABTest(true);
            }
        }
        else
        {
            // Non-release builds also run UnlockForTest, which only logs.
            UnlockForTest();
            int abTest = UnityEngine.Random.Range(0, 100);
            if (abTest >= 0 && abTest < 50)
            {
                SetABTest(false);
            }
            else
            {
                SetABTest(true);
            }
        }

        ListChallenged = new List<Challenge>();
        
        UnlockedBall = new List<int>();
        UnlockedRoad = new List<int>();
        UnlockedAchievement = new List<int>();
        ReceivedAchievement = new List<int>();
        // Ball and road id 1 are unlocked and selected so a new player always has a usable pair;
        // SetCurrBall also loads its textures.
        UnlockBall(1);
        UnlockRoad(1);
        SetCurrBall(1);
        SetCurrRoad(1);
        
        SetSoundOn(true);
        SetMusicOn(true);
        SetADSOn(true);
        
        SetLastSongId(string.Empty);
        SetCurrentFolderPath(null);
        
        // Language
        SetLanguage(Language.English);
        
       // VIP
        SetVIP(false);
        
        // Infinite Live 24h
        PlayerPrefs.SetString("Infinite24hLive","0");
        PlayerPrefs.SetString("TimeResetFreeDiamon","0");
        PlayerPrefs.SetString("TimeResetFreeGold","0");
        
        // Auto play
        SetAutoPlayOn(false);
        
        // first achievement
        AchievementData.Instance.InitSave();
        
        
        Debug.Log("First Load Player Data");
        // Marks the session as a first play; NormalLoad sets this back to false.
        GSetting.IsFirstPlay = true;
        // A fresh profile is stamped with the current data version, so GetVersion returns 3 for
        // it.
        PlayerPrefs.SetInt("PlayerDataVersion", PlayerDataVersion);
    }
    
    
    public void NormalLoad()
    {
        // Parsing INIT first makes a missing or non-numeric value throw before any field is
        // touched, which sends LoadAllValue to FirstLoad.
        int haveLoaded = int.Parse(PlayerPrefs.GetString(INIT));
       
        Gold = PlayerPrefs.GetInt("PlayerGold", 0);
        Diamond = PlayerPrefs.GetInt("PlayerDiamond", 0);
        Live = PlayerPrefs.GetInt("PlayerLive", 0);

        // Negative saved Live or Diamond is clamped to 0 through SetIntValue, which also saves the
        // clamp; Gold is read without a clamp.
        if(Live < 0)
        { 
            SetIntValue("PlayerLive", 0);
        }

        if(Diamond < 0)
        {
            SetIntValue("PlayerDiamond", 0);
        }

        LastTimeAddLive = double.Parse(PlayerPrefs.GetString("PlayerLastTimeAddLive", "0"));

        DailyGiftReceived = PlayerPrefs.GetInt("DailyGiftReceived");
        DailyGiftUnlocked = PlayerPrefs.GetInt("DailyGiftUnlocked");
        CheckDailyGiftTime = double.Parse(PlayerPrefs.GetString("CheckDailyGiftTime", "0"));

        // Runs after the daily gift fields are read, since it compares CheckDailyGiftTime with
        // today and may reset or advance them.
        CheckDailyGift();

        // Each list loader rebuilds its list from prefs; an unparsable entry throws here and,
        // through LoadAllValue, triggers FirstLoad.
        LoadChallenged();
        LoadUnlockedLevel();

        LoadUnlockEventSong();
        
        LoadUnlockedBall();
        LoadUnlockedRoad();
        LoadUnlockedAchievement();
        LoadReceivedAchievement();

        // Reloading the current ball also reloads its four textures into PrefabSupport.
        CurrBall = GetCurrBall();
        SetBallTexture(CurrBall);

        CurrRoad = GetCurrRoad();
        
        IsABTest = GetABTest();

        IsSoundOn = GetSoundOn();
        IsMusicOn = GetMusicOn();
        IsAdsOn = GetADSOn();
        LastSongId = GetLastSongId();
        
        CurrentFolderPath = GetCurrentFolderPath();

        Language = GetLanguage();

        ListSongScore = GetSongScore();

        Infinite24hLive = GetInfinite24hLive();

        TimeResetFreeDiamon = GetTimeResetFreeDiamon();
        TimeResetFreeGold = GetTimeResetFreeGold();

        IsAutoPlayOn = GetAutoPlayOn();

        IsVIP = GetVIP();

        // Achievements are loaded after player fields; FirstLoad instead calls InitSave.
        AchievementData.Instance.Load();

        GSetting.IsFirstPlay = false;
        
        Debug.Log("Normal Load Player Data");
    }

    public int GetVersion()
    {
        // Returns 0 when no version was ever written.
        return PlayerPrefs.GetInt("PlayerDataVersion", 0);
    }

    public void UpdateVersion(int version)
    {
        try
        {
            // Applies only the single migration step for the given version; exceptions are logged
            // and swallowed, so a failing step leaves whatever changes it made so far.
            switch (version)
            {
                case 1:
                {
                    // Converts numeric level ids to song paths through the level index lookup,
                    // skipping duplicates. Example: levels "3" and "3" both become one path.
                    List<string> convert = new List<string>();
                    for (int i = 0; i < UnlockedLevel.Count; i++)
                    {
                        int index = SongItemData.Instance.GetIndexByLevel(int.Parse(UnlockedLevel[i]));
                        if (!convert.Contains(GSetting.ListSong[index].Path))
                        {
                            convert.Add(GSetting.ListSong[index].Path);
                        }
                    }
                    UnlockedLevel.Clear();
                    for (int i = 0; i < convert.Count; i++)
                    {
                        UnlockedLevel.Add(convert[i]);
                    }
                    SaveLevel();

                    // Scores are re-read from the named key, then each record's Path is converted
                    // from a level number to a song path and the list is rewritten.
                    ListSongScore = GetSongScoreByStringName("Language");

                    List<SongScore> listConvert = new List<SongScore>();
                    for (int i = 0; i < ListSongScore.Count; i++)
                    {
                        SongScore songscore = new SongScore();
                        {
                            songscore.Path = GSetting.ListSong[SongItemData.Instance.GetIndexByLevel(int.Parse(ListSongScore[i].Path))].Path;
                            songscore.Percent = ListSongScore[i].Percent;
                            songscore.BestScore = ListSongScore[i].BestScore;
                            songscore.Star = ListSongScore[i].Star;
                            listConvert.Add(songscore);
                        }
                    }
                    ListSongScore.Clear();
                    for (int i = 0; i < listConvert.Count; i++)
                    {
                        ListSongScore.Add(listConvert[i]);
                    }
                    WriteSongScore();

                    SetLanguage(Language.English);
                    break;
                }
                case 2:
                {
                    // Finds the song whose Level equals the stored number and replaces the
                    // LastSongId pref with that song's path; no match leaves the pref unchanged.
                    int lastSongLevel = PlayerPrefs.GetInt("LastSongId", 0);
                    foreach (var item in GSetting.ListSong)
                    {
                        if (item.Level == lastSongLevel)
                        {
                            PlayerPrefs.SetString("LastSongId", item.Path);
                            break;
                        }
                    }
                    LastSongId = GetLastSongId();

                    break;
                }
                case 3:
                {
                    // Reloads challenges from prefs and sets every ScoreStep to 0 before saving
                    // them back.
                    LoadChallenged();
                    for (int i = 0; i < ListChallenged.Count; i++)
                    {
                        ListChallenged[i].ScoreStep = 0;
                    }
                    SaveChallenged();
                    break;
                }
                default:
                    break;
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
        }


    }

    public void LoadNoteEvent()
    {
        // The event is considered only once the player has unlocked at least the remote-configured
        // number of levels.
        if(PlayerData.Instance.UnlockedLevel.Count < RemoteCfg.GetInt(RemoteKey.MusicEventAfterUnlockedLevelCount))
        {
            return;
        }
        
        try
        {
            // Start and end come from remote config date strings parsed with DateTimeOffset; its
            // DateTime part is converted to seconds since 1970 for comparison with the current
            // local time.
            GSetting.NoteEventStartTime = PlayerData.DTimeToUTime(DateTimeOffset.Parse(RemoteCfg.GetString(RemoteKey.NoteEventStartTime)).DateTime);

            GSetting.NoteEventEndTime = PlayerData.DTimeToUTime(DateTimeOffset.Parse(RemoteCfg.GetString(RemoteKey.NoteEventEndTime)).DateTime);
        
        double currntTime = PlayerData.DTimeToUTime(System.DateTime.Now);

        // Inside the window the event is active unless NOTE_EVENT_EARN has reached 3. Outside it,
        // both note counters are reset to 0 so the next event starts clean.
        if(currntTime >= GSetting.NoteEventStartTime && currntTime <= GSetting.NoteEventEndTime)
        {
            GSetting.isEventNote = true;
            if(AchievementData.GetInt(AchievementType.NOTE_EVENT_EARN) == 3)
            {
                GSetting.isEventNote = false;
            }
        }
        else
        {
            GSetting.isEventNote = false;
            AchievementData.SetInt(AchievementType.NOTE_EVENT, 0);
            

            AchievementData.SetInt(AchievementType.NOTE_EVENT_EARN, 0);
            
        }

        if(GSetting.isEventNote)
        {
        ///// load EventSong Unlocking
        GSetting.EventSongUnlocking = new Song();
        ///get path event locked
        JSONObject noteAchievementJson = new JSONObject(RemoteCfg.GetString(RemoteKey.NoteEvent)); // data note event and achiement

        // The third entry of the note event array holds the reward list; the first reward whose
        // earnType is "SONG" supplies the path of the locked event song.
        JSONObject noteAchievement3 = noteAchievementJson[2].GetField("earn");

        string lockedPath = string.Empty;

        for(int i = 0; i < noteAchievement3.Count; i++)
        {
            if(noteAchievement3[i].GetField("earnType").str == "SONG")
            {
                lockedPath = noteAchievement3[i].GetField("earn").str;
                break;
            }
        }

        //get all event song need upload
        JSONObject eventSongs = new JSONObject(RemoteCfg.GetString(RemoteKey.SongEvent));

        // Fills EventSongUnlocking from the song event config entry with that path, as a
        // NOTE-priced song with price 0 and version 0; later matches overwrite earlier ones.
        for(int i = 0; i < eventSongs.Count; i++)
        {
            if(eventSongs[i].GetField("path").str == lockedPath)
            {
                GSetting.EventSongUnlocking.Name = eventSongs[i].GetField("name").str;
                GSetting.EventSongUnlocking.Path = eventSongs[i].GetField("path").str;
                GSetting.EventSongUnlocking.PriceType = Currency.NOTE;
                GSetting.EventSongUnlocking.Price = 0;
                GSetting.EventSongUnlocking.Version = 0;
            }
        }
        }
        }
        catch(Exception e)
        {
            Debug.Log(e.Message);
        }
    }

    public void LoadSoundConfig()
    {
        // Music volume is set to 1 or 0 on the audio SDK; effects are set to 0.3 or 0 through
        // SoundManager.
        if (IsMusicOn)
        {
            SuperpoweredSDK.Instance.SetVolume(1);
        }
        else
        {
            SuperpoweredSDK.Instance.SetVolume(0);
            
        }

        if (IsSoundOn)
        {
            SoundManager.instance.soundVolume = 0.3f;
        }
        else
        {
            SoundManager.instance.soundVolume = 0f;
        }
    }
    
    private void UnlockForTest()
    {
        // Only logs; no unlocks are applied.
        Debug.Log("UnlockForTest");
    }

    public void SaveAllValue()
    {
        // Writes only diamonds, lives and the last regen time; other fields rely on their own
        // setters.
        PlayerPrefs.SetInt("PlayerDiamond", Diamond);
        PlayerPrefs.SetInt("PlayerLive", Live);
        PlayerPrefs.SetString("PlayerLastTimeAddLive", LastTimeAddLive.ToString());
    }
    
    #region Custom Functions
    
    #region Category
    #endregion

    #region GetDataVersion
    public static string GetLevelDataVersion(string prefix)
    {
        // Version key is "DataVersion" plus the prefix, so each data set has its own version,
        // defaulting to the locally bundled value.
        return PlayerPrefs.GetString("DataVersion" + prefix, RemoteCfg.DataVersion_Local);
    }
    #endregion

    #region GetLanguageVersion
    public static string GetLanguageVersion()
    {
        // Defaults to the locally bundled language version when none was saved.
        return PlayerPrefs.GetString("LanguageVersion", RemoteCfg.LanguageVersion_Local);
    }
    #endregion

    #region Set Version

    public static void SetLevelDataVersion(string prefix, string version)
    {
        PlayerPrefs.SetString("DataVersion" + prefix, version);
    }

    public static void SetLanguageVersion(string version)
    {
        PlayerPrefs.SetString("LanguageVersion", version);
    }
    #endregion

    #region Live

    private void AddLiveByTime()
    {
        // Lives regenerate in whole steps of LiveRecoveryMinutes, capped at MaxLive.
        bool isReceived = false;
        // At or above the cap the clock is moved to now, so time spent full does not count toward
        // later regen.
        if (Live >= RemoteCfg.GetInt(RemoteKey.MaxLive))
        {
            double currentTime = DTimeToUTime(DateTime.Now);
            SetStringValue("PlayerLastTimeAddLive", currentTime.ToString());
            return;
        }

        double currentTime2 = DTimeToUTime(DateTime.Now);
        // Example: LiveRecoveryMinutes 10 gives 600 seconds; 1500 seconds elapsed gives liveCount
        // 2.
        int liveCount = (int)((currentTime2 - LastTimeAddLive) / (RemoteCfg.GetInt(RemoteKey.LiveRecoveryMinutes) * 60f));
        if (liveCount >= 1)
        {
            isReceived = true;
            // The total is capped: with MaxLive 5, Live 4 and liveCount 2, Live becomes 5.
            if (Live + liveCount >= RemoteCfg.GetInt(RemoteKey.MaxLive))
            {
                SetIntValue("PlayerLive", RemoteCfg.GetInt(RemoteKey.MaxLive));
            }
            else
            {
                Live += liveCount;
                SetIntValue("PlayerLive", Live);
            }
            // The clock moves to now after crediting, so the leftover part of a step (300 seconds
            // in the example) is not carried over.
            SetStringValue("PlayerLastTimeAddLive", currentTime2.ToString());
        }

        if (isReceived)
        {
            UISupport.Instance.ShowCurrency();
        }
    }

    #endregion
    
    #region Daily Gift

    public void CheckDailyGift()
    {
        bool isCheck = false;
        // Both values go through the same conversion, so d2 - d1 is the number of seconds between
        // the saved midnight and today's midnight.
        DateTime timesave = UTimeToDTime(CheckDailyGiftTime);
        DateTime timeCheck = DateTime.Today;
        double d1 = DTimeToUTime(timesave);
        double d2 = DTimeToUTime(timeCheck);
        double d3 = d2 - d1;
        
        // A gap of two days or more breaks the streak: the received index goes back to -1,
        // unlocked to 0, and the reference day to today.
        if((d2 - d1) >= 2*24*3600)
        {
            SetIntValue("DailyGiftReceived",-1);
            SetIntValue("DailyGiftUnlocked",0);
            SetStringValue("CheckDailyGiftTime", DTimeToUTime(timeCheck).ToString());
        }
        else if((d2 - d1) >= 1*24*3600 && DailyGiftReceived >= 4 )
        {
            SetIntValue("DailyGiftReceived",-1);
            SetIntValue("DailyGiftUnlocked",0);
            SetStringValue("CheckDailyGiftTime", DTimeToUTime(timeCheck).ToString());
        }
        else
        {
            // Otherwise a later calendar date unlocks one more gift. Example: saved Monday, today
            // Tuesday, received 2 gives DailyGiftUnlocked + 1 and Tuesday as the new reference.
            if (timesave.Year != timeCheck.Year)
            {
                isCheck = true;
            }
            else if (timesave.Month != timeCheck.Month)
            {
                isCheck = true;
            }
            else if (timesave.Day < timeCheck.Day)
            {
                isCheck = true;
            }
            
            if (isCheck)
            {
                SetIntValue("DailyGiftUnlocked", DailyGiftUnlocked + 1);
                SetStringValue("CheckDailyGiftTime", DTimeToUTime(timeCheck).ToString());
            }
        }
        
    }
    #endregion
    
    #region Challenge
    private void LoadChallenged()
    {
        // Format per entry: Path,ScoreStep,Round,IsDone,Cap,Earn, entries joined by '|', as
        // written by SaveChallenged.
        ListChallenged = new List<Challenge>();
        string result = PlayerPrefs.GetString("Chanllenged", string.Empty);
        if (result.Length >= 1)
        {
            string[] loadString = result.Split('|');
            if (loadString.Length >= 1)
            {
                for (int i = 0; i < loadString.Length; i++)
                {
                    string[] element = loadString[i].Split(',');
                    // Entries without exactly six fields are skipped; a numeric or bool field that
                    // fails to parse throws to the caller.
                    if (element.Length == 6)
                    {
                        Challenge challenge = new Challenge();
                        challenge.Path = element[0];
                        challenge.ScoreStep = int.Parse(element[1]);
                        challenge.Round = int.Parse(element[2]);
                        challenge.IsDone = bool.Parse(element[3]);
                        challenge.Cap = int.Parse(element[4]);
                        challenge.Earn = int.Parse(element[5]);
                        ListChallenged.Add(challenge);
                    }
                }
            }
        }
    }
    
    public Challenge ChallengedFinish(string level)
    {
        Debug.Log("Add Challenged = " + level);
        bool isNew = true;
        Challenge result = null;
        // Finishing a known challenge raises its Round by one; an unknown path gets a new record
        // whose Round is one more than a new Challenge's starting Round.
        foreach (var item in ListChallenged)
        {
            if (item.Path == level)
            {
                isNew = false;
                result = item;
                result.Round++;
                break;
            }
        }

        if (isNew)
        {
            Challenge item = new Challenge();
            item.Path = level;
            item.Round++;
            ListChallenged.Add(item);
            result = item;
        }
        // Every finish is saved at once, so the round count survives a restart.
        SaveChallenged();
        return result;
    }
    
    public void SaveChallenged()
    {
        // An empty list is stored as an empty string, which LoadChallenged reads back as no
        // challenges.
        if (ListChallenged.Count == 0)
        {
            PlayerPrefs.SetString("Chanllenged", string.Empty);
        }
        else
        {
            string result = string.Empty;
            for (int i = 0; i < ListChallenged.Count; i++)
            {
                if(i != ListChallenged.Count -1)
                {
                    // Field order must match LoadChallenged's indices; IsDone is written as "True"
                    // or "False", which bool.Parse accepts.
                    result += ListChallenged[i].Path + ",";
                    result += ListChallenged[i].ScoreStep.ToString() + ",";
                    result += ListChallenged[i].Round.ToString() + ",";
                    result += ListChallenged[i].IsDone.ToString() + ",";
                    result += ListChallenged[i].Cap.ToString() + ",";
                    result += ListChallenged[i].Earn.ToString();
                    result += "|";
                }
                else
                {
                    result += ListChallenged[i].Path + ",";
                    result += ListChallenged[i].ScoreStep.ToString() + ",";
                    result += ListChallenged[i].Round.ToString() + ",";
                    result += ListChallenged[i].IsDone.ToString() + ",";
                    result += ListChallenged[i].Cap.ToString() + ",";
                    result += ListChallenged[i].Earn.ToString();
                }
            }
            PlayerPrefs.SetString("Chanllenged", result);
        }
        
    }
    #endregion
    #region Unlocked Event Music Song
    private void LoadUnlockEventSong()
    {
        // Format per entry: Name,Path,Version joined by '|'. Field 1 is the path and field 2 the
        // version; an entry with fewer than three fields throws.
        UnlockedEventSong = new List<Song>();
        string result = PlayerPrefs.GetString("UnlockedEventSong", string.Empty);
        Debug.Log("UnlockedEventSong = " + result);
        if (result.Length >= 1)
        {
            string[] eventSongArray = result.Split('|');
            if (eventSongArray.Length >= 1)
            {
                for (int i = 0; i < eventSongArray.Length; i++)
                {
                    string[] element = eventSongArray[i].Split(',');
                    // The name and price are taken from the current remote song event config, not
                    // from the saved Name field.
                    Song song = GetEventSong(element[1]);
                    song.Version = int.Parse(element[2]);
                    UnlockedEventSong.Add(song);
                }
            }
        }
    }
    private Song GetEventSong(string path)
    {
        //get all event song need upload
        JSONObject eventSongs = new JSONObject(RemoteCfg.GetString(RemoteKey.SongEvent));

        Song eventSong = new Song();
        for(int i = 0; i < eventSongs.Count; i++)
        {
            if(eventSongs[i].GetField("path").str == path)
            {
                eventSong.Name = eventSongs[i].GetField("name").str;
                eventSong.Path = path;
                eventSong.PriceType = Currency.NOTE;
                eventSong.Price = 0;
            }
        }

        return eventSong;
    }

    public void UnlockEventSong(string name, string path)
    {
        Debug.Log("Unlock Event Song Id: " + name + " - " + path);
        
        // Duplicates are detected by path; an already unlocked event song changes nothing.
        bool isNew = true;
        foreach (var item in UnlockedEventSong)
        {
                if(item.Path == path)
                {
                    isNew = false;
                    break;
                }
            
        }

        if (isNew)
        {
            Song newSong = new Song();
            newSong.Name = name;
            newSong.Path = path;
            newSong.PriceType = Currency.NOTE;
            newSong.Price = 0;
            newSong.Version = 0;
            UnlockedEventSong.Add(newSong);
            // A new event song gets a score record with bestScore -1, the same marker UnlockLevel
            // uses for a newly unlocked song.
            SetSongScore(path, 0f, 0, -1);
            
            AnalyticHelper.MusicEventUnlockEventSong(newSong.Name);
 
           WriteEventSong(); 
           
        }
    }

    public void WriteEventSong()
    {
        // The one-entry branch writes the same text the loop would; with an empty list the loop
        // writes an empty string.
        if (UnlockedEventSong.Count == 1)
        {
            string write = string.Empty;
            write += UnlockedEventSong[0].Name + ",";
            write += UnlockedEventSong[0].Path + ",";
            write += UnlockedEventSong[0].Version;
            PlayerPrefs.SetString("UnlockedEventSong", write);
        }
        else
        {
            string write = string.Empty;
            for (int i = 0; i < UnlockedEventSong.Count; i++)
            {
                if (i != UnlockedEventSong.Count - 1)
                {
                    write += UnlockedEventSong[i].Name + ",";
                    write += UnlockedEventSong[i].Path + ",";
                    write += UnlockedEventSong[i].Version;
                    write += "|";
                }
                else
                {
                    write += UnlockedEventSong[i].Name + ",";
                    write += UnlockedEventSong[i].Path + ",";
                    write += UnlockedEventSong[i].Version;
                }
            }
            PlayerPrefs.SetString("UnlockedEventSong", write);
            
          
        }
    }
    
    #endregion    
    #region Unlocked Song
    private void LoadUnlockedLevel()
    {
        // Splits the saved '|'-joined string into paths; an empty pref gives an empty list.
        UnlockedLevel = new List<string>();
        string result = PlayerPrefs.GetString("UnlockedLevel", string.Empty);
        Debug.Log("UnlockedLevel = " + result);
        if (result.Length >= 1)
        {
            string[] levelsArray = result.Split('|');
            if (levelsArray.Length >= 1)
            {
                for (int i = 0; i < levelsArray.Length; i++)
                {
                    UnlockedLevel.Add(levelsArray[i]);
                }
            }
        }
    }

    public void UnlockLevel(string level)
    {
        Debug.Log("Unlock Level = " + level);
        // Repeated unlocks are ignored. A new level gets a score record, is saved, and is reported
        // to the install-tracking library.
        if(!UnlockedLevel.Contains(level))
        {
            UnlockedLevel.Add(level);
            SetSongScore(level, 0f, 0, -1);
            SaveLevel();
            AppsFlyerInit.TrackLvl();
            // The third unlocked level turns challenges on once, through the ACTIVE_CHALLENGE
            // achievement flag, and refreshes the challenge view when the home screen exists.
            if(UnlockedLevel.Count >= 3 && AchievementData.GetInt(AchievementType.ACTIVE_CHALLENGE) == 0)
            {
                AchievementData.SetInt(AchievementType.ACTIVE_CHALLENGE, 1);
                if (HomeController.Instance) // Trong home
                {
                    HomeController.Instance.LoadChallenge();
                }
            }
        }
    }

    private void SaveLevel()
    {
        // Stores the list joined by '|'. Example: ["a","b"] is written as "a|b", and an empty list
        // writes an empty string.
        if (UnlockedLevel.Count == 1)
        {
            PlayerPrefs.SetString("UnlockedLevel",UnlockedLevel[0].ToString());
        }
        else
        {
            string write = string.Empty;
            
            for (int i = 0; i < UnlockedLevel.Count; i++)
            {
                if (i != UnlockedLevel.Count - 1)
                {
                    write += UnlockedLevel[i].ToString();
                    write += "|";
                }
                else
                {
                    write += UnlockedLevel[i].ToString();
                }
            }
            PlayerPrefs.SetString("UnlockedLevel", write);
        }
    }
    #endregion
    
    #region Unlocked Ball

    private void LoadUnlockedBall()
    {
        // Saved ids are parsed as ints; any non-numeric piece throws, which during NormalLoad
        // leads to FirstLoad.
        UnlockedBall = new List<int>();
        string result = PlayerPrefs.GetString("UnlockedBall",string.Empty);
        Debug.Log("UnlockedBall = " + result);
        if (result.Length >= 1)
        {
            string[] ballArray = result.Split('|');
            if (ballArray.Length >= 1)
            {
                for (int i = 0; i < ballArray.Length; i++)
                {
                    UnlockedBall.Add(int.Parse(ballArray[i]));
                }
            }
        }
    }

    public void UnlockBall(int id)
    {
        Debug.Log("Unlock Ball Id: " + id);
        // Unlocking a known id does nothing. A new id is appended, the whole list is rewritten as
        // a '|'-joined string, and a reward popup is shown when the home screen exists.
        if(!UnlockedBall.Contains(id))
        {
            UnlockedBall.Add(id);
            if (UnlockedBall.Count == 1)
            {
                PlayerPrefs.SetString("UnlockedBall", UnlockedBall[0].ToString());
            }
            else
            {
                string write = string.Empty;
            
                for (int i = 0; i < UnlockedBall.Count; i++)
                {
                    if (i != UnlockedBall.Count - 1)
                    {
                        write += UnlockedBall[i].ToString();
                        write += "|";
                    }
                    else
                    {
                        write += UnlockedBall[i].ToString();
                    }
                }
                PlayerPrefs.SetString("UnlockedBall", write);
            }

            if (HomeController.Instance)
            {
                UISupport.Instance.ShowReceiveSpecial(Currency.BALL, id);
            }
            

        }
    }

    //Road
    private void LoadUnlockedRoad()
    {
        // Same '|'-joined int format as balls, under its own key.
        UnlockedRoad = new List<int>();
        string result = PlayerPrefs.GetString("UnlockedRoad",string.Empty);
        Debug.Log("UnlockedRoad = " + result);
        if (result.Length >= 1)
        {
            string[] roadArray = result.Split('|');
            if (roadArray.Length >= 1)
            {
                for (int i = 0; i < roadArray.Length; i++)
                {
                    UnlockedRoad.Add(int.Parse(roadArray[i]));
                }
            }
        }
    }

    public void UnlockRoad(int id)
    {
        Debug.Log("Unlock Road Id: " + id);
        // Mirrors UnlockBall: duplicates are ignored, the full list is rewritten, and the popup
        // shows only on the home screen.
        if(!UnlockedRoad.Contains(id))
        {
            UnlockedRoad.Add(id);
            if (UnlockedRoad.Count == 1)
            {
                PlayerPrefs.SetString("UnlockedRoad", UnlockedRoad[0].ToString());
            }
            else
            {
                string write = string.Empty;
            
                for (int i = 0; i < UnlockedRoad.Count; i++)
                {
                    if (i != UnlockedRoad.Count - 1)
                    {
                        write += UnlockedRoad[i].ToString();
                        write += "|";
                    }
                    else
                    {
                        write += UnlockedRoad[i].ToString();
                    }
                }
                PlayerPrefs.SetString("UnlockedRoad", write);
            }
            
            if (HomeController.Instance)
            {
                UISupport.Instance.ShowReceiveSpecial(Currency.ROAD, id);
            }
              
        }
    }
    #endregion
    
    #region Unlocked Achievement
     private void LoadUnlockedAchievement()
    {
        // Reads the '|'-joined ids of achievements that have been unlocked.
        UnlockedAchievement = new List<int>();
        string result = PlayerPrefs.GetString("UnlockedAchievement",string.Empty);
        Debug.Log("UnlockedRAchievement = " + result);
        if (result.Length >= 1)
        {
            string[] achievementArray = result.Split('|');
            if (achievementArray.Length >= 1)
            {
                for (int i = 0; i < achievementArray.Length; i++)
                {
                    UnlockedAchievement.Add(int.Parse(achievementArray[i]));
                }
            }
        }
    }

    public void UnlockAchievement(int id)
    {
        Debug.Log("Unlock Achievement Id: " + id);
        // Unlocked and received achievements are kept in separate lists, so an id can be unlocked
        // without its reward being received.
        if (!UnlockedAchievement.Contains(id))
        {
            UnlockedAchievement.Add(id);
            if (UnlockedAchievement.Count == 1)
            {
                PlayerPrefs.SetString("UnlockedAchievement", UnlockedAchievement[0].ToString());
            }
            else
            {
                string write = string.Empty;
            
                for (int i = 0; i < UnlockedAchievement.Count; i++)
                {
                    if (i != UnlockedAchievement.Count - 1)
                    {
                        write += UnlockedAchievement[i].ToString();
                        write += "|";
                    }
                    else
                    {
                        write += UnlockedAchievement[i].ToString();
                    }
                }
                PlayerPrefs.SetString("UnlockedAchievement", write);
            }
        }
    }
    
    //Received Achievement
    private void LoadReceivedAchievement()
    {
        // Reads the '|'-joined ids of achievements whose reward was received.
        ReceivedAchievement = new List<int>();
        string result = PlayerPrefs.GetString("ReceivedAchievement",string.Empty);
        Debug.Log("ReceivedRAchievement = " + result);
        if (result.Length >= 1)
        {
            string[] achievementArray = result.Split('|');
            if (achievementArray.Length >= 1)
            {
                for (int i = 0; i < achievementArray.Length; i++)
                {
                    ReceivedAchievement.Add(int.Parse(achievementArray[i]));
                }
            }
        }
    }

    public void ReceiveAchievement(int id)
    {
        Debug.Log("Receive Achievement Id: " + id);
        // Ignores an id already received; otherwise appends it and rewrites the full list.
        if (!ReceivedAchievement.Contains(id))
        {
            ReceivedAchievement.Add(id);
            if (ReceivedAchievement.Count == 1)
            {
                PlayerPrefs.SetString("ReceivedAchievement", ReceivedAchievement[0].ToString());
            }
            else
            {
                string write = string.Empty;
            
                for (int i = 0; i < ReceivedAchievement.Count; i++)
                {
                    if (i != ReceivedAchievement.Count - 1)
                    {
                        write += ReceivedAchievement[i].ToString();
                        write += "|";
                    }
                    else
                    {
                        write += ReceivedAchievement[i].ToString();
                    }
                }
                PlayerPrefs.SetString("ReceivedAchievement", write);
            }
        }
    }
    #endregion

    #region Settings
    /// <summary>
    /// Set sound
    /// </summary>
    public void SetSoundOn(bool soundOn)
    {
        // Booleans are stored as 1 or 0; the field and the pref change together.
        IsSoundOn = soundOn;
        int value = 0;
        if (soundOn)
        {
            value = 1;
        }
        PlayerPrefs.SetInt("SoundOn", value);
    }

    /// <summary>
    /// get sound on or off
    /// </summary>
    public bool GetSoundOn()
    {
        // A missing key reads as 1, so sound is on by default; only a stored 0 means off.
        int value = PlayerPrefs.GetInt("SoundOn", 1);
        if (value == 0)
        {
            return false;
        }

        return true;
    }
        
    /// <summary>
    /// Set music
    /// </summary>
    public void SetMusicOn(bool musicOn)
    {
        IsMusicOn = musicOn;
        int value = 0;
        if (musicOn)
        {
            value = 1;
        }
        PlayerPrefs.SetInt("MusicOn", value);
    }
    /// <summary>
    /// get music on or off
    /// </summary>
    public bool GetMusicOn()
    {
        // Defaults to on when never saved.
        int value = PlayerPrefs.GetInt("MusicOn", 1);
        if (value == 0)
        {
            return false;
        }

        return true;
    }
        
    /// <summary>
    /// Set ADS
    /// </summary>
    public void SetADSOn(bool adsOn)
    {
        // Also turned off by SetVIP(true); defaults to on when never saved.
        IsAdsOn = adsOn;
        int value = 0;
        if (adsOn)
        {
            value = 1;
        }
        PlayerPrefs.SetInt("ADSOn", value);
    }

    /// <summary>
    /// get ADS on or off
    /// </summary>
    public bool GetADSOn()
    {
        int value = PlayerPrefs.GetInt("ADSOn", 1);
        if (value == 0)
        {
            return false;
        }

        return true;
    }
    #endregion

    #region Language
    public void SetLanguage(Language lang)
    {
        Language = lang;
        // Stored as the enum's int value.
        int value = (int) lang;
        PlayerPrefs.SetInt("Language", value);
    }

    public Language GetLanguage()
    {
        // Defaults to 0 when unset; Enum.ToObject converts the stored int to Language without
        // checking that it names a defined value.
        int value = PlayerPrefs.GetInt("Language", 0);
        return (Language) Enum.ToObject(typeof(Language), value);
    }
    #endregion

    #region Song Score
    
    public int GetSongStar(string level)
    {
        // Returns the star count for the matching path, or 0 when the song has no record.
        for (int i = 0; i < ListSongScore.Count; i++)
        {
            if (ListSongScore[i].Path == level)
            {
                return ListSongScore[i].Star;
            }
        }

        return 0;
    }

    public int GetSongBestScore(string level)
    {
        for (int i = 0; i < ListSongScore.Count; i++)
        {
            if (ListSongScore[i].Path == level)
            {
                return ListSongScore[i].BestScore;
            }
        }

        return 0;

    }

    public float GetSongPercent(string level)
    {
        for (int i = 0; i < ListSongScore.Count; i++)
        {
            if (ListSongScore[i].Path == level)
            {
                return ListSongScore[i].Percent;
            }
        }

        return 0;

    }

    /// <summary>
    /// Set Quick Score
    /// </summary>
    /// <param name="level">Song name</param>
    /// <param name="percent">Song percent</param>
    /// <param name="star">Song star</param>
    /// <param name="bestScore">Song best score</param>
    public int SetSongScore(string level, float percent, int star, int bestScore)
    {
        
        // Finds the record by path and overwrites its star, best score and percent, or appends a
        // new record. Returns the record's index, and every call rewrites the whole score string.
        bool isNew = true;
        int result = 0;
        for (int i = 0; i < ListSongScore.Count; i++)
        {
            if (ListSongScore[i].Path == level)
            {
                result = i;
                isNew = false;
                break;
            }
        }

        if (isNew)
        {
            SongScore item = new SongScore(level, percent, star, bestScore);
            ListSongScore.Add(item);
            // The new item is always the last element, so its index equals Count - 1.
            result = ListSongScore.IndexOf(item);
        }
        else
        {
            ListSongScore[result].Star = star;
            ListSongScore[result].BestScore = bestScore;
            ListSongScore[result].Percent = percent;
        }
        
        WriteSongScore();
        return result;
    }
    
    
    
    private void WriteSongScore()
    {
        // Each record is Path,Percent,Star,BestScore, joined by '|'. Percent uses the invariant
        // culture so a decimal comma cannot add a field: 0.5 is written "0.5", not "0,5".
        string write = string.Empty;
        if (ListSongScore.Count == 1)
        {
            write += ListSongScore[0].Path + ",";
            write += ListSongScore[0].Percent.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";
            write += ListSongScore[0].Star + ",";
            write += ListSongScore[0].BestScore;
        }
        else if (ListSongScore.Count > 1)
        {
            for (int i = 0; i < ListSongScore.Count; i++)
            {
                if (i != ListSongScore.Count - 1)
                {
                    write += ListSongScore[i].Path + ",";
                    write += ListSongScore[i].Percent.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";
                    write += ListSongScore[i].Star + ",";
                    write += ListSongScore[i].BestScore + "|";
                }
                else
                {
                    write += ListSongScore[i].Path + ",";
                    write += ListSongScore[i].Percent.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",";
                    write += ListSongScore[i].Star + ",";
                    write += ListSongScore[i].BestScore;
                }
            }
        }
        // An empty list writes an empty string, which GetSongScore reads back as an empty list.
        PlayerPrefs.SetString("SongScore", write);
    }

    public List<SongScore> GetSongScore()
    {
        List<SongScore> result = new List<SongScore>();
        // Reads the format WriteSongScore produces; a record with fewer than four fields or a bad
        // number throws to the caller.
        string savedScores = PlayerPrefs.GetString("SongScore");
        if (savedScores == string.Empty || savedScores == null)
        {
            return result;
        }
        string[] scoreArray = savedScores.Split('|');
        if (scoreArray.Length >= 1)
        {
            for (int i = 0; i < scoreArray.Length; i++)
            {
                string[] element = scoreArray[i].Split(',');
                SongScore item = new SongScore();
                item.Path = element[0];
                // Parsed with the invariant culture to match how Percent was written.
                item.Percent = float.Parse(element[1], System.Globalization.CultureInfo.InvariantCulture);
                item.Star = int.Parse(element[2]);
                item.BestScore = int.Parse(element[3]);
                result.Add(item);
            }
        }
        return result;

    }

    public List<SongScore> GetSongScoreByStringName(string name)
    {
        List<SongScore> result = new List<SongScore>();
        // Same parser as GetSongScore, but reads from any named key, so UpdateVersion can read
        // scores stored under another key.
        string savedScores = PlayerPrefs.GetString(name, String.Empty);
        if (savedScores == string.Empty || savedScores == null)
        {
            return result;
        }
        string[] scoreArray = savedScores.Split('|');
        if (scoreArray.Length >= 1)
        {
            for (int i = 0; i < scoreArray.Length; i++)
            {
                string[] element = scoreArray[i].Split(',');
                SongScore item = new SongScore();
                item.Path = element[0];
                item.Percent = float.Parse(element[1], System.Globalization.CultureInfo.InvariantCulture);
                item.Star = int.Parse(element[2]);
                item.BestScore = int.Parse(element[3]);
                result.Add(item);
            }
        }
        return result;
    }
    #endregion
    #region VIP
    bool GetVIP()
    {
        bool result = false;
        // Any stored value other than 0 counts as VIP.
        int vip = PlayerPrefs.GetInt("VIP", 0);
        if (vip != 0)
        {
            result = true;
        }

        return result;
    }

    public void SetVIP(bool value)
    {
        // Becoming VIP also switches ads off; leaving VIP does not switch them back on.
        if (value)
        {
            PlayerPrefs.SetInt("VIP", 1);
            SetADSOn(false);
            
        }
        else
        {
            PlayerPrefs.SetInt("VIP", 0);
        }


        IsVIP = value;
    }
    #endregion
    
    #region Auto Play
    
    /// <summary>
    /// Set Auto Play
    /// </summary>
    public void SetAutoPlayOn(bool autoPlayOn)
    {
        IsAutoPlayOn = autoPlayOn;
        int value = 0;
        if (autoPlayOn)
        {
            value = 1;
        }
        PlayerPrefs.SetInt("AutoPlayOn", value);
    }
    
    /// <summary>
    /// get auto play on or off
    /// </summary>
    public bool GetAutoPlayOn()
    {
        // Defaults to off when never saved.
        int value = PlayerPrefs.GetInt("AutoPlayOn", 0);
        if (value == 0)
        {
            return false;
        }

        return true;
    }
    #endregion
    
    #region ABTest
    
    /// <summary>
    /// Set AB Test
    /// </summary>
    public void SetABTest(bool abTest)
    {
        // The AB group is chosen once in FirstLoad and read back by NormalLoad.
        IsABTest = abTest;
        int value = 0;
        if (abTest)
        {
            value = 1;
        }
        PlayerPrefs.SetInt("ABTest", value);
    }
    
    /// <summary>
    /// get AB test on or off
    /// </summary>
    public bool GetABTest()
    {
        int value = PlayerPrefs.GetInt("ABTest", 0);
        if (value == 0)
        {
            return false;
        }

        return true;
    }
    #endregion

    #region Last Song Id
    
        
    /// <summary>
    /// Set Last Song Id
    /// </summary>
    public void SetLastSongId(string Id)
    {
        LastSongId = Id;
        PlayerPrefs.SetString("LastSongId", Id);
    }
    
    /// <summary>
    /// get last song id
    /// </summary>
    public string GetLastSongId()
    {
        // Returns a song path after UpdateVersion case 2, or an empty string when unset.
        return PlayerPrefs.GetString("LastSongId", string.Empty);
    }

    #endregion
    
    #region Current External Folder Path
    
    /// <summary>
    /// Set Current External Folder Path
    /// </summary>
    public void SetCurrentFolderPath(string path)
    {
        // "%20" sequences in the path are turned back into spaces before storing. Example:
        // "My%20Songs" becomes "My Songs".
        if (!string.IsNullOrEmpty(path) && path.Contains("%20"))
        {
            path = path.Replace("%20", " ");
        }

        CurrentFolderPath = path;
        PlayerPrefs.SetString("CurrentFolderPath", path);
    }
    
    /// <summary>
    /// get current external folder path
    /// </summary>
    public string GetCurrentFolderPath()
    {
        // When no folder was saved, defaults to the persistent data path from UISupport.
        return PlayerPrefs.GetString("CurrentFolderPath", UISupport.GetPersistentPath());
    }

    #endregion

    #region Set Infinity 24H Live

    public void SetInfinite24hLive()
    {
        // The window lasts 24 hours from now, and later calls move the end time rather than add to
        // it.
        DateTime time = DateTime.Now.AddDays(1);
        Debug.Log("Set Infinite 24h Live: " + time);
        Infinite24hLive = DTimeToUTime(time);
        PlayerPrefs.SetString("Infinite24hLive", Infinite24hLive.ToString());
    }

    
    /// <summary>
    /// Get Infinite 24h live 
    /// </summary>
    /// <returns></returns>
    public double GetInfinite24hLive()
    {
        // Stored as text; double.Parse throws if the stored string is not a number.
        double value = double.Parse(PlayerPrefs.GetString("Infinite24hLive", "0"));
        return value;
    }

    public void SetTimeResetFreeDiamon()
    {
        // The reset falls on today's midnight plus the remote-configured number of days.
        DateTime time = DateTime.Today.AddDays(RemoteCfg.GetInt(RemoteKey.DayResetFreeDiamond));
        Debug.Log("Set Time Reset Free Diamon: " + time);
        TimeResetFreeDiamon = DTimeToUTime(time);
        PlayerPrefs.SetString("TimeResetFreeDiamon", TimeResetFreeDiamon.ToString());
    }

    public double GetTimeResetFreeDiamon()
    {
        // Defaults to 0, which is always in the past, when unset.
        double value = double.Parse(PlayerPrefs.GetString("TimeResetFreeDiamon", "0"));
        return value;
    }
    
    public void SetTimeResetFreeGold()
    {
        // Same as the diamond reset, using the gold day count from remote config.
        DateTime time = DateTime.Today.AddDays(RemoteCfg.GetInt(RemoteKey.DayResetFreeGold));
        Debug.Log("Set Time Reset Free Gold: " + time);
        TimeResetFreeGold = DTimeToUTime(time);
        PlayerPrefs.SetString("TimeResetFreeGold", TimeResetFreeGold.ToString());
    }

    public double GetTimeResetFreeGold()
    {
        double value = double.Parse(PlayerPrefs.GetString("TimeResetFreeGold", "0"));
        return value;
    }

    #endregion

    public static DateTime UTimeToDTime(double unixTime)
    {
        // Adds unixTime as ticks, 10,000,000 per second, to the 1970 epoch; fractions below 100
        // nanoseconds are truncated.
        var dt = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
        long ticks = (long) (unixTime * 10000000);
        return new DateTime(dt.Ticks + ticks, DateTimeKind.Utc);
    }
    
    public static double DTimeToUTime(DateTime dateTime)
    {
        // DateTime subtraction ignores Kind, so a local time gives local clock seconds since 1970.
        // Example: 2 January 1970 00:00 gives 86400.
        var dt = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
        TimeSpan timeSpan = dateTime - dt;
        double result = timeSpan.TotalSeconds;
        return result;
    }

    private string GetAddLiveByTimeString()
    {
        string result = string.Empty;
        // At or above MaxLive nothing is regenerating, so the text is "00:00".
        if (Live >= RemoteCfg.GetInt(RemoteKey.MaxLive))
        {
            result = "00:00";
            return result;
        }

        double currentTime = DTimeToUTime(DateTime.Now);
        // Time left in the current step: step length minus elapsed time modulo the step. Example:
        // step 600, elapsed 1500, 1500 % 600 = 300, 600 - 300 = 300 seconds, shown as "05:00".
        double delatTime = RemoteCfg.GetInt(RemoteKey.LiveRecoveryMinutes) * 60f -
                           ((currentTime - LastTimeAddLive) %
                            (RemoteCfg.GetInt(RemoteKey.LiveRecoveryMinutes) * 60f));
        int minute = (int)(delatTime / 60);
        int second = (int)(delatTime - (minute * 60));

        if (minute < 10)
        {
            result += "0" + minute;
        }
        else
        {
            result += minute;
        }

        result += ":";
        if (second < 10)
        {
            result += "0" + second;
        }
        else
        {
            result += second;
        }

        return result;
    }

    public bool isInfiniteLive()
    {
        // Same test Update uses: VIP, or an infinite-life end time later than now.
        if (IsVIP)
        {
            return true;
        }
        
        double currTime = DTimeToUTime(DateTime.Now);
        double liveTime = GetInfinite24hLive();
        if (liveTime > currTime)
        {
            return true; 
        }
        
        return false;
    }

    string TimeToString(int delta)
    {
        string deltaTime = string.Empty;
        
        // Splits seconds into zero-padded HH:MM:SS. Example: 3725 gives 1 h, 2 min, 5 s, shown as
        // "01:02:05"; hours past 99 print with more digits.
        int hour = delta / 3600;
        int minute = (delta - hour * 3600) / 60;
        int second = delta - hour*3600 - minute * 60;
        if (hour >= 10)
        {
            deltaTime += hour.ToString();
        }
        else
        {
            deltaTime += "0" + hour;
        }
            
        deltaTime += ":";
        if (minute >= 10)
        {
            deltaTime += minute.ToString();
        }
        else
        {
            deltaTime += "0" + minute;
        }
            
        deltaTime += ":";
        if (second >= 10)
        {
            deltaTime += second.ToString();
        }
        else
        {
            deltaTime += "0" + second;
        }

        return deltaTime;

    }
    
    public static bool isAdmin()
    {
        // True only when the stored flag is exactly 1.
        return PlayerPrefs.GetInt("IsAdmin", 0) == 1;
    }

    public void SetCurrBall(int value)
    {
        CurrBall = value;
        PlayerPrefs.SetInt("CurrBall", value);
        SetBallTexture(value);
    }

    public void SetBallTexture(int value)
    {
        // Ball ids start at 1 but texture names start at 0, so id 1 loads ball_0_0 through
        // ball_0_3; a missing texture leaves a null entry.
        PrefabSupport.Instance.ballTextures = new Texture2D[4];
        PrefabSupport.Instance.ballTextures[0] =
            Resources.Load("Textures/Ball/ball_" + (value - 1) + "_0", typeof(Texture2D)) as Texture2D;
        PrefabSupport.Instance.ballTextures[1] =
            Resources.Load("Textures/Ball/ball_" + (value - 1) + "_1", typeof(Texture2D)) as Texture2D;
        PrefabSupport.Instance.ballTextures[2] =
            Resources.Load("Textures/Ball/ball_" + (value - 1) + "_2", typeof(Texture2D)) as Texture2D;
        PrefabSupport.Instance.ballTextures[3] =
            Resources.Load("Textures/Ball/ball_" + (value - 1) + "_3", typeof(Texture2D)) as Texture2D;

    }
    
    public int GetCurrBall()
    {
        // Defaults to ball 1, the ball FirstLoad unlocks.
        return PlayerPrefs.GetInt("CurrBall", 1);
    }
    
    public void SetCurrRoad(int value)
    {
        CurrRoad = value;
        PlayerPrefs.SetInt("CurrRoad", value);
    }
    
    public int GetCurrRoad()
    {
        return PlayerPrefs.GetInt("CurrRoad", 1);
    }

    public void SetLastLoginDay()
    {
        // Stores today's midnight as seconds since 1970, so every call on the same day stores the
        // same value.
        double lastLogin = DTimeToUTime(DateTime.Today);
      
        PlayerPrefs.SetString("LastLoginDay", lastLogin.ToString());
    }
    
    public double GetLastLoginDay()
    {
        return double.Parse(PlayerPrefs.GetString("LastLoginDay", "0"));
    }

    public void SetFirstLoginTimeInDay()
    {
        // Stores the exact current time under "FirstTimeLoginDay"; no check here prevents a later
        // call on the same day from replacing it.
        FirstLoginTimeInDay = DTimeToUTime(DateTime.Now);
        Debug.Log("Now " + DateTime.Now);
        PlayerPrefs.SetString("FirstTimeLoginDay", FirstLoginTimeInDay.ToString());
    }
    
    public double GetFirstLoginTimeInDay()
    {
        return double.Parse(PlayerPrefs.GetString("FirstTimeLoginDay", "0"));
    }

    public string                     GetSaleTimeString(bool isSalePopup)
    {
        // Counts down to the sale's EndCheck time; once passed, the text is "00 : 00 : 00".
        double currTime = DTimeToUTime(DateTime.Now);
        int deltaCheck = (int) (GSetting.saleItem.EndCheck - currTime);
        if (deltaCheck < 0)
        {
            return "00 : 00 : 00";
            
        }
        
        // Example: 90061 seconds gives 1 day, 1 hour, 1 minute and 1 second.
        int day = deltaCheck/(3600*24);
        int hour = (deltaCheck - day * 24 * 3600) / 3600;
        int minute = (deltaCheck - day * 24 * 3600 - hour * 3600) / 60;
        int second = deltaCheck - day * 24 * 3600 - hour*3600 - minute * 60;
        string result = string.Empty;
        // The sale popup shows DD : HH : MM when days remain, else HH : MM : SS. Example: 90061
        // gives "01 : 01 : 01".
        if (isSalePopup)
        {
            if (day > 0)
            {
                if (day < 10)
                {
                    result += "0" + day;
                }
                else
                {
                    result += day;
                }
                    
                if (hour < 10)
                {
                    result += " : 0" + hour;
                }
                else
                {
                    result += " : " + hour;
                }
                if (minute < 10)
                {
                    result += " : 0" + minute;
                }
                else
                {
                    result += " : " + minute;
                }
            }
            else
            {
                if (hour < 10)
                {
                    result += "0" + hour;
                }
                else
                {
                    result += hour;
                }
                if (minute < 10)
                {
                    result += " : 0" + minute;
                }
                else
                {
                    result += " : " + minute;
                }

                if (second < 10)
                {
                    result += " : 0" + second;
                }
                else
                {
                    result += " : " + second;
                }
            } 
        }
        else
        {
            // Other callers get HH : MM under a day with hours left, MM : SS under an hour, or a
            // localized day count. Example: 90061 gives "1 " plus the "Day" string.
            if (day == 0)
            {
                if (hour > 0)
                {
                    if (hour < 10)
                    {
                        result += "0" + hour;
                    }
                    else
                    {
                        result += hour;
                    }

                    if (minute < 10)
                    {
                        result += " : 0" + minute;
                    }
                    else
                    {
                        result += " : " + minute;
                    }
                }
                else
                {
                    if (minute < 10)
                    {
                        result += "0" + minute;
                    }
                    else
                    {
                        result += minute;
                    }

                    if (second < 10)
                    {
                        result += " : 0" + second;
                    }
                    else
                    {
                        result += " : " + second;
                    }
                }
            }
            else if(day == 1)
            {
                result = day + " " + LocalizationManager.instance.GetString("Day");
            }
            else
            {
                result = day + " " + LocalizationManager.instance.GetString("Days");
            }
        }

        return result;
    }

    #region challenge
    /// <summary>
    /// Calculate the current song is challenging
    /// </summary>
    public void CalculateChallenge()
    {
        // Candidates are songs with nonzero MaxChallenge and ChallengeStep that are unlocked or
        // priced in ADS.
        List<Song> listSongUnlocked = new List<Song>();
        for(int i = 0; i < GSetting.ListSong.Count; i++)
        {
            if(GSetting.ListSong[i].MaxChallenge != 0 && GSetting.ListSong[i].ChallengeStep != 0)
            {
                if (UnlockedLevel.Contains(GSetting.ListSong[i].Path)|| GSetting.ListSong[i].PriceType == Currency.ADS)
                {
                    listSongUnlocked.Add(GSetting.ListSong[i]);
                }
            }
        }

        // With no candidate songs the current challenge and saved data are left as they are.
        if(listSongUnlocked.Count == 0)
        {
            return;
        }
        //check for first time install app
        if(ListChallenged.Count == 0)
        {
            // With no challenge history yet, a fixed song path becomes the first challenge at the
            // current round, even if it is not among the candidates.
            string challengeName = "CantSlowDown_ReaktorProductions.mp3";
            CurrChallenge = challengeName;
            Challenge challenge = new Challenge();
            challenge.Path = challengeName;
            challenge.ScoreStep = 0;
            challenge.Round = ChallengeRound;
            ListChallenged.Add(challenge);
        }
        else // normal case
        {
            // Candidates with no challenge record yet are offered first.
            List<Song> listNewSong = new List<Song>();
            for(int i = 0; i < listSongUnlocked.Count; i ++) // get list song that new
            {
                bool added = false;
                foreach(var item in ListChallenged)
                {
                    if(item.Path == listSongUnlocked[i].Path)
                    {
                        added = true;
                        break;
                    }
                }
                if(!added)
                {
                    listNewSong.Add(listSongUnlocked[i]);
                }
            }
             
            if(listNewSong.Count > 0) // new
            {
                // Picks a random index from 0 to Count - 1. Example: 3 songs give Random.Range(0,
                // 299) / 100, a value from 0 to 2.99 that casts to 0, 1 or 2.
                int selectedId = (int) ((UnityEngine.Random.Range(0f, listNewSong.Count * 100 - 1)) / 100);
                CurrChallenge = listNewSong[selectedId].Path;
                Challenge challenge = new Challenge();
                challenge.Path = listNewSong[selectedId].Path;
                challenge.ScoreStep = 0;
                challenge.Round = ChallengeRound;
                ListChallenged.Add(challenge);
                
            }
            else // not new
            {
                // With no new songs, picks among candidates not yet played in this round. When
                // every candidate has this round, the round number rises and all candidates become
                // available again.
                List<Song> listAvaiable = GetListAvaiable(listSongUnlocked); // get list song not done round
            
                if(listAvaiable.Count > 0)
                {
                    HandleChallenge(listAvaiable);
                }
                else
                {
                    ChallengeRound+=1;
                    listAvaiable = GetListAvaiable(listSongUnlocked);// Get list song not done round after increase round 
                    HandleChallenge(listAvaiable);
                }
            }
        }
        
        
        // The list, round and current challenge are saved together, so LoadChallenge can restore
        // the same pick.
        SaveChallenged(); // save to prefs
        //save round of challeged
        PlayerPrefs.SetInt("ChallegeRound", ChallengeRound);
        PlayerPrefs.SetString("CurrChallenge", CurrChallenge);
        
        // for debug
        Debug.Log("CurrChallenge: " + CurrChallenge);
    }

    /// <summary>
    /// Load info challenge in home
    /// </summary>
    public void LoadChallenge()
    {
        /// event note achievement case
    if(GSetting.isEventNote && AchievementData.GetInt(AchievementType.NOTE_EVENT_EARN) < 3)// cancel event note
    {
        // While the note event is running and fewer than 3 note rewards have been earned, the
        // saved challenge is not loaded and both challenge fields keep their current values.
        return;
    }

        // Restores the round and current path saved by CalculateChallenge.
        ChallengeRound = PlayerPrefs.GetInt("ChallegeRound", 0);
        CurrChallenge = PlayerPrefs.GetString("CurrChallenge", string.Empty);

        // for debug
        Debug.Log("CurrChallenge: " + CurrChallenge);
    }
    
    /// <summary>
    /// Get list can be challenged
    /// </summary>
    /// <param name="listSong">List song all can be challenged</param>
    /// <returns></returns>
    private List<Song> GetListAvaiable(List<Song> listSong)
    {
        // Returns the songs with no record whose Round equals ChallengeRound, keeping the input
        // order.
        List<Song> listAvaiable = new List<Song>();
        for (int i = 0; i < listSong.Count;i++)
        {
            bool added = false;
            foreach (var item in ListChallenged)
            {
                if (item.Path == listSong[i].Path && item.Round == ChallengeRound)
                {
                    added = true;
                    break;
                }
            }
            if (!added)
            {
                listAvaiable.Add(listSong[i]);
            }
        }

        return listAvaiable;
    }

    /// <summary>
    /// Handling the current challenge
    /// </summary>
    private void HandleChallenge(List<Song> listAvaiable)
    {
        Debug.Log(listAvaiable.Count);
        // Chooses one of the available songs the same way as CalculateChallenge; that song's path
        // becomes CurrChallenge and its record is updated.
        int selectedId = (int) ((UnityEngine.Random.Range(0f, listAvaiable.Count * 100 - 1)) / 100);
        this.CurrChallenge = listAvaiable[selectedId].Path;
        foreach (var item in ListChallenged)
        {
            if (item.Path == CurrChallenge)
            {
                // An unfinished challenge is only moved to the current round; a finished one also
                // gets a harder target when that stays within the song's maximum.
                if (!item.IsDone)
                {
                    item.Round = ChallengeRound;
                }
                else
                {
                    // Raises ScoreStep only while MinChallenge + (ScoreStep + 1) * ChallengeStep
                    // stays at or below MaxChallenge. Example: min 100, step 50, max 250:
                    // ScoreStep 2 becomes 3 (250), then stays 3 because 300 > 250.
                    if (listAvaiable[selectedId].MinChallenge + (item.ScoreStep + 1) * listAvaiable[selectedId].ChallengeStep > listAvaiable[selectedId].MaxChallenge)
                    {
                       
                    }
                    else
                    {
                        item.ScoreStep++;
                    }

                    item.Round = ChallengeRound;
                }

                // Each re-offered challenge starts unfinished, with Cap and Earn cleared.
                item.IsDone = false;
                item.Cap = 0;
                item.Earn = 0;
            }
        }
    }

    public Challenge GetCurrChallenge()
    {
        // Returns the record whose path equals CurrChallenge, or null when none matches, for
        // example before CalculateChallenge has run.
        Challenge result = null;
        foreach (var item in ListChallenged)
        {
            if (item.Path == CurrChallenge)
            {
                result = item;
                break;
            }
        }

        return result;
    }
    #endregion

    #endregion
}
