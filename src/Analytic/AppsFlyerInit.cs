/*
 * Sends AppsFlyer events through a single persistent instance and mirrors each one into
 * AnalyticHelper, so Unity Analytics and Firebase see the same event name. Ad, level and session
 * events are split into count- or value-bucketed names, with ad counts persisted in PlayerPrefs.
 * In test mode, events go only to the console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AppsFlyerInit : MonoBehaviour
{
    public static AppsFlyerInit instance;
    public enum KEY
    {
        new_lvup,
        video_ads,
        interstitial_ads,
        video_ads_click,
        interstitial_ads_click,
        banner_ad_click,
        new_firstopen,
        new_session,
    };

    public string appsFlyerKey;
    /// <summary>
    /// Never filled, so every AppsFlyer event is sent with an empty value dictionary.
    /// </summary>
    static Dictionary<string, string> param = new Dictionary<string, string>();

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != null)
            Destroy(gameObject);
    }

    private void Start()
    {
        AppsFlyer.setAppsFlyerKey(appsFlyerKey);
        AppsFlyer.setIsDebug(true);
        AppsFlyer.setAppID(Application.identifier);
        AppsFlyer.init(appsFlyerKey, "AppsFlyerTrackerCallbacks");
    }

    public static void TrackEvent(KEY k)
    {
        LogEvent(k.ToString());
    }

    public static void TrackLvl()
    {
        // Example: 4 unlocked levels give lvl 3 and "new_lvup_3". Above 10, only lvl equal to the
        // song count minus 2, or to the song count, is reported.
        int lvl = PlayerData.Instance.UnlockedLevel.Count - 1;
        if (lvl <= 10)
            LogEvent(KEY.new_lvup.ToString() + "_" + lvl.ToString());
        else if (lvl == GSetting.ListSong.Count - 2)
            LogEvent(KEY.new_lvup.ToString() + "_maxminus2");
        else if (lvl == GSetting.ListSong.Count)
            LogEvent(KEY.new_lvup.ToString() + "_max");
    }

    public static void TrackAd(KEY k)
    {
        LogEvent(k.ToString());
        LogEvent(k.ToString() + "_" + GetCountNumber(k.ToString()));
    }

    public static void TrackAdBanner(KEY k)
    {
        LogEvent(k.ToString());
        LogEvent(k.ToString() + "_" + GetCountNumber(k.ToString(), 5, 5));
    }

    public static void TrackSession(int session)
    {
        if (session <= 10)
            LogEvent(KEY.new_session.ToString() + "_" + session.ToString());
        else
            LogEvent(KEY.new_session.ToString() + "_N");

    }
    /// <summary>
    /// Counts each key across launches. The first call returns "1", and later calls round up to the
    /// next multiple of N above the count: with the defaults, 2 to 4 give "5", 5 gives "10", 15
    /// gives "20", and anything above max gives "N".
    /// </summary>
    static string GetCountNumber(string k, int N = 5, int max = 15)
    {
        int count = PlayerPrefs.GetInt("COUNT_" + k, 0);
        count += 1;

        PlayerPrefs.SetInt("COUNT_" + k, count);

        if (count > 1)
        {
            if (k == KEY.new_session.ToString())
            {
                if (count > max)
                    return "N";
            }
            else
            {
                if (count > max)
                    return "N";
                else
                    count = (count / N) * N + N;
            }
        }
        return count.ToString();
    }

    private static void LogEvent(string eventName)
    {
        // Returning early in test mode skips both AnalyticHelper and AppsFlyer.
        if (GSetting.IsTest)
        {
            Debug.Log("AppflyerEvent: " + eventName);
            return;
        }
        AnalyticHelper.FireString(eventName);
        AppsFlyer.trackRichEvent(eventName, param);
    }
}
