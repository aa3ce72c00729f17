/*
 * Collects gameplay, ad, purchase and screen events and sends them to Unity Analytics and Firebase
 * Analytics, while a single persistent instance tracks the session count, the current screen or
 * popup and foreground time. Almost every event method builds a string-keyed parameter dictionary,
 * usually starting from GetDefaultParam, and funnels it through LogEvent. LogEvent either prints
 * the event in test mode or forwards it and queues a Firebase copy until the Firebase SDK reports
 * ready. Ad and session events are also mirrored to AppsFlyerInit, and ad and purchase counters
 * accumulate on the shared userProperties object, which is loaded in Awake and saved when the app
 * pauses.
 */
using Facebook.Unity;
using System;
using System.Collections.Generic;
using Firebase.Analytics;
using Firebase.Database;

using UnityEngine;
using UnityEngine.Analytics;

public class AnalyticHelper : MonoBehaviour
{
    /// <summary>
    /// The single surviving instance. Static methods such as GetDefaultParam and Start_Session read
    /// it, so Awake must have run before they are called.
    /// </summary>
    public static AnalyticHelper instance;
    /// <summary>
    /// Ad and purchase counters, loaded once in Awake and saved on pause. The ad and IAP methods
    /// increment it directly, so Awake must have loaded it before they run.
    /// </summary>
    public static UserProperties userProperties;
    /// <summary>
    /// Screen and popup are kept in separate slots, so setting the popup back to NONE makes the
    /// underlying screen the reported location again.
    /// </summary>
    LOCATION_NAME current_location, current_popup;
    /// <summary>
    /// Running session number, persisted under "Session_ID". It changes only through
    /// IncreaseSession.
    /// </summary>
    public int sessionID { get; private set; }
    /// <summary>
    /// Both counters are reset at each new session. sessionDuration grows by the foreground seconds
    /// measured at every pause.
    /// </summary>
    [HideInInspector] public int sessionDuration, playDuration;

    /// <summary>
    /// startActiveTime marks the latest resume and lastActiveTime the latest pause. The gap between
    /// them decides whether a resume starts a new session.
    /// </summary>
    public DateTime startActiveTime, lastActiveTime;
    /// <summary>
    /// Minutes the app may stay in the background before a resume counts as a new session.
    /// </summary>
    public float sessionTimeMinutes = 30;
    /// <summary>
    /// Keeps the first instance across scene loads and destroys any later copy, so only one set of
    /// session state exists.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            // Seeding the pause time means a resume soon after launch is measured against the
            // launch time, not against DateTime's default value.
            lastActiveTime = DateTime.Now;
            userProperties = UserProperties.Load();

            DontDestroyOnLoad(gameObject);
        }
        else if (instance != null)
            Destroy(gameObject);
    }

    /// <summary>
    /// Called from Configuration.GameLoaded once loading finishes. It picks up the stored session
    /// number and starts the next session.
    /// </summary>
    public void GameLoaded(bool isFirstGame = false)
    {
        sessionID = PlayerPrefs.GetInt("Session_ID", 0);
        // Example: a stored value of 4 becomes session 5 and fires Start_Session. On a first
        // launch, 0 becomes 1 and no session event is sent.
        IncreaseSession();
        if (isFirstGame)
        {
            AppsFlyerInit.TrackEvent(AppsFlyerInit.KEY.new_firstopen);
        }

        // Goes through the user-property queue, so it is delivered even if Firebase is not ready
        // yet.
        SetUserProperty("appsflyer_id", AppsFlyer.getAppsFlyerId());
    }

    /// <summary>
    /// Resets both duration counters, then bumps and persists the session number. Session 1 is not
    /// reported through Start_Session.
    /// </summary>
    void IncreaseSession()
    {
        sessionDuration = 0;
        playDuration = 0;
        sessionID++;
        PlayerPrefs.SetInt("Session_ID", sessionID);
        if (sessionID > 1)
            Start_Session();
    }

    /// <summary>
    /// A popup, when one is set, takes priority over the underlying screen.
    /// </summary>
    public string GetCurrentLocation()
    {
        if (current_popup == LOCATION_NAME.NONE)
        {
            return current_location.ToString();
        }

        return current_popup.ToString();
    }

    /// <summary>
    /// Stores the value in either the popup or the screen slot, then logs a screen event for any
    /// value other than NONE. Clearing a popup with NONE logs nothing.
    /// </summary>
    public void SetCurrentLocation(LOCATION_NAME location, bool isPopup = false)
    {
        if (isPopup)
        {
            current_popup = location;
        }
        else
        {
            current_location = location;
        }

        if (location != LOCATION_NAME.NONE)
        {
            Screen(location);
        }
    }

    /// <summary>
    /// Unity calls this with true when the app goes to the background and with false when it
    /// returns.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            lastActiveTime = DateTime.Now;

            // Adds the foreground time since the last resume in whole seconds. For example,
            // resumed at 10:00:00 and paused at 10:02:30 adds 150.
            sessionDuration += (int)(DateTime.Now - startActiveTime).TotalSeconds;
            // The totals are written with SetFloat, so anything reading these keys must use
            // GetFloat.
            PlayerPrefs.SetFloat("Session_Duration", sessionDuration);
            PlayerPrefs.SetFloat("Session_Play", playDuration);

            // Saves the ad and purchase counters while the app is in the background.
            if (userProperties != null)
                userProperties.Save();
        }
        else
        {
            // Example: paused at 10:00 and resumed at 10:45 gives 45, which exceeds the default 30
            // and starts a new session. A 20-minute break continues the current one.
            double lastActiveMinutes = (float)(DateTime.Now - lastActiveTime).TotalMinutes;

            if (lastActiveMinutes > sessionTimeMinutes)
            {
                IncreaseSession();
                lastActiveTime = DateTime.Now;
            }
            // Reset on every resume so the next pause counts only this stretch of foreground time.
            startActiveTime = DateTime.Now;
        }
    }

    /// <summary>
    /// Reports the URL, error text and retry count. The false argument leaves out the location
    /// parameter.
    /// </summary>
    public static void DownloadFailed(string downloadUrl, string error, int count)
    {
        var param = GetDefaultParam(false);
        param.Add("url", downloadUrl);
        param.Add("error", error);
        param.Add("retry_times", count);
        LogEvent("download_failed_new", param);
    }

    public static void NeedMore(string type)
    {
        var param = GetDefaultParam(false);
        param.Add("name", type);
        LogEvent("needmore", param);
    }

    #region Logevent
    public static void ScreenResult(string type)
    {
        var param = GetDefaultParam(false);
        param.Add("name", type);
        LogEvent("screen_result", param);
    }

    /// <summary>
    /// Sends a parameterless event under the given name. AppsFlyerInit also uses it to mirror its
    /// own events into Unity Analytics and Firebase.
    /// </summary>
    public static void FireString(string data)
    {
        LogEvent(data);
    }

    /// <summary>
    /// The event name comes from the enum name, so Click_Show.show gives "videoads_show". The
    /// reward type goes in as a parameter.
    /// </summary>
    public static void VideoAds(Click_Show ci, VIDEOREWARD type)
    {
        var param = GetDefaultParam();
        param.Add("reward", type.ToString());
        LogEvent("videoads_" + ci.ToString(), param);

        // Click, show and finish each bump their own counter on userProperties.
        switch (ci)
        {
            case Click_Show.click:
                userProperties.videoads_click++;
                break;
            case Click_Show.show:
                userProperties.videoads_show++;
                break;
            case Click_Show.finish:
                userProperties.videoads_finish++;
                break;
        }

        // Only show and click reach AppsFlyer, which logs a plain event plus a count-bucketed one.
        if (ci == Click_Show.show)
        {
            AppsFlyerInit.TrackAd(AppsFlyerInit.KEY.video_ads);
        }
        else if (ci == Click_Show.click)
        {
            AppsFlyerInit.TrackAd(AppsFlyerInit.KEY.video_ads_click);
        }

    }

    /// <summary>
    /// Follows the same pattern as VideoAds but without a reward parameter, mapping to the
    /// interstitial AppsFlyer keys.
    /// </summary>
    public static void FullAds(Click_Show ci)
    {
        var param = GetDefaultParam();
        LogEvent("fullads_" + ci.ToString(), param);

        switch (ci)
        {
            case Click_Show.click:
                userProperties.fullads_click++;
                break;
            case Click_Show.show:
                userProperties.fullads_show++;
                break;
            case Click_Show.finish:
                userProperties.fullads_finish++;
                break;
        }
        if (ci == Click_Show.show)
        {
            AppsFlyerInit.TrackAd(AppsFlyerInit.KEY.interstitial_ads);
        }
        else if (ci == Click_Show.click)
        {
            AppsFlyerInit.TrackAd(AppsFlyerInit.KEY.interstitial_ads_click);
        }
    }

    /// <summary>
    /// Banner finish is neither counted nor forwarded. Only clicks go to AppsFlyer, through banner
    /// bucketing that reports 1, then 5, then 10, then N.
    /// </summary>
    public static void BannerAds(Click_Show ci)
    {
        Dictionary<string, object> param = GetDefaultParam();
        LogEvent("bannerads_" + ci.ToString(), param);

        switch (ci)
        {
            case Click_Show.show:
                userProperties.bannerads_show++;
                break;
            case Click_Show.click:
                userProperties.bannerads_click++;
                break;
        }

        if (ci == Click_Show.click)
        {
            AppsFlyerInit.TrackAdBanner(AppsFlyerInit.KEY.banner_ad_click);
        }
    }

    public static void IAP_Impression()
    {
        var param = GetDefaultParam(false);
        LogEvent("iap_" + Click_Show.show.ToString(), param);

    }

    /// <summary>
    /// Each call adds one to userProperties.iapltv, alongside the click event.
    /// </summary>
    public static void IAP_Click(string pack_id, string pack_name, string price)
    {
        var param = GetDefaultParam(false);
        param.Add("item_id", pack_id);
        param.Add("item_name", pack_name);
        param.Add("item_price", price);
        LogEvent("iap_" + Click_Show.click.ToString(), param);

        userProperties.iapltv++;
    }

    /// <summary>
    /// The status enum name becomes the event name. Retry or revival details are added only for the
    /// matching status, and song_time only when positive, so the zero default leaves it out.
    /// </summary>
    public static void Song(SONG_STATUS st, Item song, float song_time = 0, int count = 0, SONG_PLAY_COST cost = SONG_PLAY_COST.None)
    {
        var param = GetDefaultParam(false);
        param.Add("song_id", song.path);
        param.Add("item_name", song.name);
        param.Add("unlock", song.type);
        if (song_time > 0)
        {
            param.Add("song_time", song_time);
        }

        if (st == SONG_STATUS.song_retry)
        {
            param.Add("retry_times", count.ToString());
            param.Add("retry_cost", cost.ToString());
        }
        if (st == SONG_STATUS.song_revival)
        {
            param.Add("revival_times", count.ToString());
            param.Add("revival_cost", cost.ToString());
        }

        LogEvent(st.ToString(), param);
    }

    /// <summary>
    /// Only the name "tutorial_finish" carries the run statistics. Other names are logged with an
    /// empty dictionary and no location.
    /// </summary>
    public static void Tutorial(string name, float total_time = 0, int score = 0, int stars = 0, int revival_times = 0, int retry_times = 0)
    {
        var param = new Dictionary<string, object>();
        if (name == "tutorial_finish")
        {
            param.Add("total_time", total_time);
            param.Add("score", score);
            param.Add("stars", stars);
            param.Add("revival_times", revival_times);
            param.Add("retry_times", retry_times);
        }
        LogEvent(name, param);
    }

    /// <summary>
    /// The enum value itself is stored. LogEvent turns it into its name when it builds the Firebase
    /// parameters.
    /// </summary>
    public static void Screen(LOCATION_NAME name)
    {
        var param = new Dictionary<string, object>();
        param.Add("item_name", name);
        LogEvent("screen", param);
    }

    /// <summary>
    /// Uses the item's path as song_id, unlike Share(Song), which reports the song name and the app
    /// identifier.
    /// </summary>
    public static void Share(Item song)
    {
        var param = GetDefaultParam();
        param.Add("song_id", song.path);
        param.Add("item_name", song.name);
        param.Add("unlock", song.type);


        LogEvent("share", param);
    }

    /// <summary>
    /// The unlock label checks Level 0 first, so a level-0 song is "Default" whatever its price
    /// type. A price type other than the four listed adds no unlock parameter. The same mapping is
    /// used by Song_End, Song_Revive, Song_Result, Song_Fail and Share(Song).
    /// </summary>
    public static void Song_Start(Song song)
    {
        var param = GetDefaultParam();
        param.Add("name", song.Path);
        param.Add("level", song.Level);
        if (song.Level == 0)
        {
            param.Add("unlock", "Default");
        }
        else if (song.PriceType == Currency.ADS)
        {

            param.Add("unlock", "Ad");
        }
        else if (song.PriceType == Currency.AV)
        {
            param.Add("unlock", "Progression");
        }
        else if (song.PriceType == Currency.GOLD)
        {
            param.Add("unlock", "Currency - Soft");
        }
        else if (song.PriceType == Currency.DIAMOND)
        {
            param.Add("unlock", "Currency - Hard");
        }



        LogEvent("song_start", param);
    }

    public static void Song_End(Song song)
    {
        var param = GetDefaultParam();
        param.Add("name", song.Path);
        param.Add("level", song.Level);
        if (song.Level == 0)
        {
            param.Add("unlock", "Default");
        }
        else if (song.PriceType == Currency.ADS)
        {

            param.Add("unlock", "Ad");
        }
        else if (song.PriceType == Currency.AV)
        {
            param.Add("unlock", "Progression");
        }
        else if (song.PriceType == Currency.GOLD)
        {
            param.Add("unlock", "Currency - Soft");
        }
        else if (song.PriceType == Currency.DIAMOND)
        {
            param.Add("unlock", "Currency - Hard");


        }
        LogEvent("song_end", param);
    }


    public static void Song_Revive(Song song, float progress, int score, int reviveTime)
    {
        var param = GetDefaultParam();
        param.Add("name", song.Path);
        param.Add("level", song.Level);
        if (song.Level == 0)
        {
            param.Add("unlock", "Default");
        }
        else if (song.PriceType == Currency.ADS)
        {

            param.Add("unlock", "Ad");
        }
        else if (song.PriceType == Currency.AV)
        {
            param.Add("unlock", "Progression");
        }
        else if (song.PriceType == Currency.GOLD)
        {
            param.Add("unlock", "Currency - Soft");
        }
        else if (song.PriceType == Currency.DIAMOND)
        {
            param.Add("unlock", "Currency - Hard");
        }

        // Multiplied by 100 and truncated by the int cast, so 0.756 becomes 75.
        param.Add("progress", (int)(progress * 100));
        param.Add("score", score);
        param.Add("revive_time", reviveTime);

        LogEvent("song_revive", param);
    }

    public static void Song_Result(Song song, int comboMax, int mistery, float progress, int score, int star, int gold)
    {
        var param = GetDefaultParam();
        param.Add("name", song.Path);
        param.Add("level", song.Level);
        if (song.Level == 0)
        {
            param.Add("unlock", "Default");
        }
        else if (song.PriceType == Currency.ADS)
        {

            param.Add("unlock", "Ad");
        }
        else if (song.PriceType == Currency.AV)
        {
            param.Add("unlock", "Progression");
        }
        else if (song.PriceType == Currency.GOLD)
        {
            param.Add("unlock", "Currency - Soft");
        }
        else if (song.PriceType == Currency.DIAMOND)
        {
            param.Add("unlock", "Currency - Hard");
        }

        param.Add("combo_max", comboMax);
        param.Add("mistery_box", mistery);
        param.Add("progress", (int)(progress * 100));
        param.Add("score", score);
        param.Add("star", star);
        // Play time is the current GameTime minus GSetting.StartPlayTime, in whatever unit
        // GameTime.GetTime returns.
        param.Add("playtime", GameTime.GetTime() - GSetting.StartPlayTime);
        param.Add("currency", gold);

        LogEvent("song_result", param);
    }

    public static void Song_Fail(Song song, int comboMax, int mistery, float progress, int score, int star, int gold, string obstacle)
    {
        var param = GetDefaultParam();
        param.Add("name", song.Path);
        param.Add("level", song.Level);
        if (song.Level == 0)
        {
            param.Add("unlock", "Default");
        }
        else if (song.PriceType == Currency.ADS)
        {

            param.Add("unlock", "Ad");
        }
        else if (song.PriceType == Currency.AV)
        {
            param.Add("unlock", "Progression");
        }
        else if (song.PriceType == Currency.GOLD)
        {
            param.Add("unlock", "Currency - Soft");
        }
        else if (song.PriceType == Currency.DIAMOND)
        {
            param.Add("unlock", "Currency - Hard");
        }

        param.Add("combo_max", comboMax);
        param.Add("mistery_box", mistery);
        param.Add("progress", (int)(progress * 100));
        param.Add("score", score);
        param.Add("star", star);
        param.Add("playtime", GameTime.GetTime() - GSetting.StartPlayTime);
        param.Add("currency", gold);
        // The challenge parameter is always sent as an empty string.
        param.Add("challenge", string.Empty);
        param.Add("obstacle", obstacle);

        LogEvent("song_fail", param);
    }

    public static void Song_Try(Song song)
    {
        var param = GetDefaultParam();
        param.Add("name", song.Path);

        LogEvent("song_try", param);
    }

    public static void Song_Try_Replay(Song song)
    {
        var param = GetDefaultParam();
        param.Add("name", song.Path);

        LogEvent("song_try_replay", param);
    }

    /// <summary>
    /// These wrappers send fixed event names with no parameters through FireString.
    /// </summary>
    public static void DownloadFail()
    {
        FireString("download_fail");
    }

    public static void Tutorial()
    {
        FireString("tutorial");
    }

    public static void Tutorial_Start()
    {
        FireString("tutorial_start");
    }

    public static void Tutorial_Finish()
    {
        FireString("tutorial_finish");
    }

    public static void Share(Song song)
    {
        var param = GetDefaultParam();
        param.Add("name", song.Name);
        param.Add("level", song.Level);
        if (song.Level == 0)
        {
            param.Add("unlock", "Default");
        }
        else if (song.PriceType == Currency.ADS)
        {

            param.Add("unlock", "Ad");
        }
        else if (song.PriceType == Currency.AV)
        {
            param.Add("unlock", "Progression");
        }
        else if (song.PriceType == Currency.GOLD)
        {
            param.Add("unlock", "Currency - Soft");
        }
        else if (song.PriceType == Currency.DIAMOND)
        {
            param.Add("unlock", "Currency - Hard");


        }
        param.Add("app", Application.identifier);
        LogEvent("share", param);
    }

    /// <summary>
    /// Spending is reported as a negative value and ad unlocks as zero. For example, 200 gold
    /// becomes -200, while an ADS purchase of any price becomes 0.
    /// </summary>
    public static void Item_Buy(string name, string type, float value, Currency getType)//type : song, emoji
    {
        var param = GetDefaultParam();
        if (getType == Currency.ADS)
            value = 0;
        else
            value = -value;
        param.Add("name", name);
        param.Add("type", type);
        param.Add("value", value);
        param.Add("get_type", getType.ToString());
        Debug.Log(value + " " + getType.ToString());


        LogEvent("item_buy", param);
    }

    /// <summary>
    /// The currency enum name is lowercased, so GOLD is sent as "gold".
    /// </summary>
    public static void Currency_Income(Currency currency, string source, int value)//AV, Gold, Diamond
    {
        var param = GetDefaultParam();
        param.Add("type", currency.ToString().ToLower());
        param.Add("source", source);
        param.Add("value", value);

        LogEvent("currency_income", param);
    }

    public static void Item_Usage(string name, string type)//type : maincharacter, skin, wings, effect
    {
        var param = GetDefaultParam();
        param.Add("name", name);
        param.Add("type", type);

        LogEvent("item_usage", param);
    }

    public static void Level_Up(string value)
    {
        var param = GetDefaultParam();
        param.Add("value", value);

        LogEvent("level_up", param);
    }

    public static void Button_Click(string name)
    {
        var param = GetDefaultParam();
        param.Add("name", name);

        LogEvent("button_click", param);
    }

    /// <summary>
    /// The mistery box events share name, level and truncated progress. Open, double and preview
    /// also add two gift names with their quantities.
    /// </summary>
    public static void MisteryBoxPrompt(Song song, float progress)
    {
        var param = GetDefaultParam();
        param.Add("name", song.Name);
        param.Add("level", song.Level);
        param.Add("progress", (int)(progress * 100));

        LogEvent("mistery_box_prompt", param);
    }

    public static void MisteryBoxOpen(Song song, float progress, string gift1, int quant1, string gift2, int quant2)
    {
        var param = GetDefaultParam();
        param.Add("name", song.Name);
        param.Add("level", song.Level);
        param.Add("progress", (int)(progress * 100));
        param.Add("gift_1", gift1);
        param.Add("quant_1", quant1);
        param.Add("gift_2", gift2);
        param.Add("quant_2", quant2);

        LogEvent("mistery_box_open", param);
    }

    public static void MisteryBoxDouble(Song song, float progress, string gift1, int quant1, string gift2, int quant2)
    {
        var param = GetDefaultParam();
        param.Add("name", song.Name);
        param.Add("level", song.Level);
        param.Add("progress", (int)(progress * 100));
        param.Add("gift_1", gift1);
        param.Add("quant_1", quant1);
        param.Add("gift_2", gift2);
        param.Add("quant_2", quant2);

        LogEvent("mistery_box_double", param);
    }

    public static void MisteryBoxPreview(Song song, float progress, string gift1, int quant1, string gift2, int quant2)
    {
        var param = GetDefaultParam();
        param.Add("name", song.Name);
        param.Add("level", song.Level);
        param.Add("progress", (int)(progress * 100));
        param.Add("gift_1", gift1);
        param.Add("quant_1", quant1);
        param.Add("gift_2", gift2);
        param.Add("quant_2", quant2);

        LogEvent("mistery_box_preview", param);
    }

    public static void BtnGlobalSale()
    {
        FireString("btn_global_sale");
    }

    public static void BuyGlobalSale(string package)
    {
        var param = GetDefaultParam();
        param.Add("name", package);

        LogEvent("buy_global_sale", param);
    }

    public static void BtnSpecialOffer()
    {
        FireString("btn_special_offer");
    }

    public static void BuySpecialOffer(string package)
    {
        var param = GetDefaultParam();
        param.Add("name", package);

        LogEvent("buy_special_offer", param);
    }

    public static void PurchasePackage(string name, string package)
    {
        var param = GetDefaultParam();
        param.Add("name", name);
        param.Add("package", package);

        LogEvent("purchase_package", param);
    }

    public static void PurchaseSale(string name, string package)
    {
        var param = GetDefaultParam();
        param.Add("name", name);
        param.Add("package", package);

        LogEvent("purchase_sale", param);
    }

    public static void PurchaseOffer(string name, string package)
    {
        var param = GetDefaultParam();
        param.Add("name", name);
        param.Add("package", package);

        LogEvent("purchase_offer", param);
    }

    public static void ClaimMusicEvent(int step)
    {
        var param = GetDefaultParam();
        param.Add("step", step);

        LogEvent("claim_music_event", param);
    }

    public static void MusicEventClickBanner()
    {
        FireString("music_event_click_banner");
    }

    public static void MusicEventClickSong()
    {
        FireString("music_event_click_song");
    }

    public static void MusicEventClickTry()
    {
        FireString("music_event_click_try");
    }

    public static void MusicEventShowBanner()
    {
        FireString("music_event_show_banner");
    }

    public static void MusicEventUnlockEventSong(string songName)
    {
        var param = GetDefaultParam();
        param.Add("name", songName);

        LogEvent("music_event_unlock_song", param);
    }

    public static void IAPClick(string name, float value)
    {
        var param = GetDefaultParam();
        param.Add("name", name);
        param.Add("value", value);

        LogEvent("iap_click", param);
    }

    public static void ChallengeClick()
    {
        FireString("challenge_click");
    }

    public static void ChallengePlayClick()
    {
        FireString("challenge_play_click");
    }

    public static void ChallengeDoubleClick()
    {
        FireString("challenge_double_click");
    }

    public static void WrongTouchPlay()
    {
        FireString("wrong_touch_play");
    }

    public static void ChallengeResult(string name, int stage)
    {
        var param = GetDefaultParam();
        param.Add("name", name);
        param.Add("stage", stage);
        LogEvent("challenge_result", param);
    }

    /// <summary>
    /// Runs the per-session hook on userProperties, then reports the session number to AppsFlyer,
    /// which sends numbers above 10 as N.
    /// </summary>
    public static void Start_Session()
    {
        userProperties.OnStartSession();

        // Tracking
        AppsFlyerInit.TrackSession(instance.sessionID);
    }

    public static void End_Session()
    {
        if (PlayerPrefs.HasKey("Session_Duration"))
        {
        }
    }
    #endregion

    //Parameters
    public static Dictionary<string, object> GetDefaultParam(bool includeScreen = true)
    {
        // With includeScreen left at true, the current screen or popup is added as location, which
        // needs instance to exist.
        Dictionary<string, object> dictionaryParam = new Dictionary<string, object>();
        if (includeScreen)
        {
            dictionaryParam.Add("location", instance.GetCurrentLocation());
        }

        return dictionaryParam;
    }

    /// <summary>
    /// Firebase events waiting for the SDK to report ready. LogEvent appends to this list and
    /// empties it in one flush.
    /// </summary>
    public static List<KeyValuePair<string, Parameter[]>> queueAnaData = new List<KeyValuePair<string, Parameter[]>>();

    /// <summary>
    /// User properties waiting the same way, filled and flushed by SetUserProperty.
    /// </summary>
    public static List<KeyValuePair<string, string>> queueUserData = new List<KeyValuePair<string, string>>();

    /// <summary>
    /// In test mode, events only go to the console and never enter the Firebase queue. Otherwise,
    /// Unity Analytics gets the raw dictionary and Firebase gets a string-valued copy.
    /// </summary>
    static void LogEvent(string name, Dictionary<string, object> param = null)
    {
        try
        {
            if (GSetting.IsTest)
            {
                string logString = "FirebaseEvent: " + name;
                if (param != null && param.Count > 0)
                {
                    logString += "{ ";
                    foreach (var item in param)
                    {
                        logString += (" " + item.Key + " : \"" + item.Value.ToString() + "\";");
                    }
                    logString += " }";
                }
                Debug.Log(logString);
            }
            else
            {
                Analytics.CustomEvent(name, param);

                // Every value is converted with ToString, so numbers reach Firebase as strings. A
                // null value throws inside the try, and the catch only writes the message to the
                // console.
                Parameter[] parameters = new Parameter[param != null ? param.Count : 0];
                if (param != null && param.Count > 0)
                {
                    int no = 0;
                    foreach (var item in param)
                    {
                        parameters[no] = new Parameter(item.Key, item.Value.ToString());
                        no++;
                    }
                }
                // Queuing before the readiness check keeps the order: events logged before
                // Firebase is ready are sent oldest first, together with the first event logged
                // after it becomes ready.
                queueAnaData.Add(new KeyValuePair<string, Parameter[]>(name, parameters));
                if (FirebaseSDK.firebaseStatus == FirebaseSDK.FirebaseStatus.READY)
                {
                    foreach (var item in queueAnaData)
                    {
                        FirebaseAnalytics.LogEvent(item.Key, item.Value);
                    }
                    queueAnaData.Clear();
                }
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
        }
    }

    /// <summary>
    /// Unlike LogEvent, there is no test-mode branch. Properties are queued and flushed in order
    /// once Firebase is ready.
    /// </summary>
    public static void SetUserProperty(string name, string value)
    {
        queueUserData.Add(new KeyValuePair<string, string>(name, value));
        if (FirebaseSDK.firebaseStatus == FirebaseSDK.FirebaseStatus.READY)
        {
            foreach (var item in queueUserData)
            {
                FirebaseAnalytics.SetUserProperty(item.Key, item.Value);
            }
            queueUserData.Clear();
        }
    }
}
