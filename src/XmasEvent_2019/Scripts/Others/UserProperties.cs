/*
 * Keeps a set of player counters and snapshot values, persists them as JSON in PlayerPrefs under
 * "user_properties", and forwards each one to AnalyticHelper as a string user property. Load
 * rebuilds the object from the stored JSON, or returns a fresh instance if there is none.
 * OnStartSession records currency and star totals at the start of a session. Save refreshes most
 * fields from PlayerData, AchievementData, AnalyticHelper and GameTime, then stores and reports
 * them. The ad, purchase and ab fields are only carried through Load and Save here.
 */
using UnityEngine;

[System.Serializable]
public class UserProperties
{
    public string ab;
    public int bannerads_click;
    public int bannerads_show;
    public int ccol_gold;
    public int ccol_diamond;
    public int cown_gold;
    public int cown_diamond;
    public int fullads_click;
    public int fullads_finish;
    public int fullads_show;
    public int iapltv;
    public int lvl;
    public int play_time;
    public int scol;
    public string screen;
    public int session;
    public int session_duration;
    public int song_buy;
    public int song_end;
    public int song_start;
    public int sown;
    public int total_time;
    public string uid;
    public int videoads_click;
    public int videoads_finish;
    public int videoads_show;

    public UserProperties()
    {
        // The identifier arrives in a callback, so uid may still be unset right after
        // construction.
        Application.RequestAdvertisingIdentifierAsync((advertisingId, trackingEnabled, error) =>
        {
            uid = advertisingId;

            // add custom process for user with IDFA is empty.
            // use unity device id instead
            if (string.IsNullOrEmpty(uid))
            {
                uid = SystemInfo.deviceUniqueIdentifier;
            }
        });
    }

    /// <summary>
    /// These start-of-session totals pair with cown_gold, cown_diamond and sown, which Save fills
    /// with the current totals. Comparing the two sets shows the change over a session.
    /// </summary>
    public void OnStartSession()
    {
        ccol_gold = PlayerData.Instance.Gold;
        ccol_diamond = PlayerData.Instance.Diamond;
        scol = AchievementData.GetInt(AchievementType.TOTAL_STAR);
    }

    public static UserProperties Load()
    {
        UserProperties userProperties = new UserProperties();
        // The null default plus the IsNullOrEmpty check sends a missing key and an empty value
        // down the same path, which keeps the fresh instance.
        string userPropertiesJson = PlayerPrefs.GetString("user_properties", null);
        if (!string.IsNullOrEmpty(userPropertiesJson))
        {
            try
            {
                // Any parse failure is swallowed, and the fresh instance built above is returned
                // instead.
                userProperties = JsonUtility.FromJson<UserProperties>(userPropertiesJson);
            }
            catch
            {
            }
        }
        return userProperties;
    }

    public void Save()
    {
        // Fields are refreshed first, so the stored JSON and the reported properties carry the
        // same values.
        session = AnalyticHelper.instance.sessionID;
        session_duration = AnalyticHelper.instance.sessionDuration;
        screen = AnalyticHelper.instance.GetCurrentLocation();
        cown_gold = PlayerData.Instance.Gold;
        cown_diamond = PlayerData.Instance.Diamond;
        // lvl and song_buy both take the count of unlocked levels, so they always match after a
        // Save.
        lvl = PlayerData.Instance.UnlockedLevel.Count;
        sown = AchievementData.GetInt(AchievementType.TOTAL_STAR);
        song_buy = PlayerData.Instance.UnlockedLevel.Count;
        song_end = AchievementData.GetInt(AchievementType.SONG_END);
        song_start = AchievementData.GetInt(AchievementType.SONG_START);
        // Without a game controller, play_time keeps its previous value. For example, a GetTime of
        // 500 with a StartPlayTime of 320 gives 180.
        if (GameController.Instance)
        {
            play_time = GameTime.GetTime() - GSetting.StartPlayTime;
        }
        total_time = GameTime.GetTime();
        PlayerPrefs.SetString("user_properties", JsonUtility.ToJson(this));

        // Every property is sent as a string. Integers go through ToString, while ab, screen and
        // uid are passed as they are and may be null.
        AnalyticHelper.SetUserProperty("ab", this.ab);
        AnalyticHelper.SetUserProperty("bannerads_click", this.bannerads_click.ToString());
        AnalyticHelper.SetUserProperty("bannerads_show", this.bannerads_show.ToString());
        AnalyticHelper.SetUserProperty("ccol_gold", this.ccol_gold.ToString());
        AnalyticHelper.SetUserProperty("ccol_diamond", this.ccol_diamond.ToString());
        AnalyticHelper.SetUserProperty("cown_gold", this.cown_gold.ToString());
        AnalyticHelper.SetUserProperty("cown_diamond", this.cown_diamond.ToString());
        AnalyticHelper.SetUserProperty("fullads_click", this.fullads_click.ToString());
        AnalyticHelper.SetUserProperty("fullads_finish", this.fullads_finish.ToString());
        AnalyticHelper.SetUserProperty("fullads_show", this.fullads_show.ToString());
        AnalyticHelper.SetUserProperty("iapltv", this.iapltv.ToString());
        AnalyticHelper.SetUserProperty("lvl", this.lvl.ToString());
        AnalyticHelper.SetUserProperty("play_time", this.play_time.ToString());
        AnalyticHelper.SetUserProperty("scol", this.scol.ToString());
        AnalyticHelper.SetUserProperty("screen", this.screen);
        AnalyticHelper.SetUserProperty("session", this.session.ToString());
        AnalyticHelper.SetUserProperty("session_duration", this.session_duration.ToString());
        AnalyticHelper.SetUserProperty("song_buy", this.song_buy.ToString());
        AnalyticHelper.SetUserProperty("song_end", this.song_end.ToString());
        AnalyticHelper.SetUserProperty("song_start", this.song_start.ToString());
        AnalyticHelper.SetUserProperty("scol", this.scol.ToString());
        AnalyticHelper.SetUserProperty("sown", this.sown.ToString());
        AnalyticHelper.SetUserProperty("total_time", this.total_time.ToString());
        AnalyticHelper.SetUserProperty("uid", this.uid);
        AnalyticHelper.SetUserProperty("videoads_click", this.videoads_click.ToString());
        AnalyticHelper.SetUserProperty("videoads_finish", this.videoads_finish.ToString());
        AnalyticHelper.SetUserProperty("videoads_show", this.videoads_show.ToString());
    }
}
