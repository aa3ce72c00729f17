/*
 * Keeps one persistent instance that sets up local notifications at start. When the game finishes
 * loading, it records whether this is the first launch and passes that to analytics before
 * preparing ad timing. ScheduleNotification replaces pending notifications with a fixed set of
 * reminders built from localized texts.
 */
using System.Text;
using UnityEngine;
using UTNotifications;

public class Configuration : MonoBehaviour
{
    public static Configuration instance = null;
    [HideInInspector]
    public bool gameloaded;
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != null)
            Destroy(gameObject);
    }
    public void InitSettings()
    {
    }

    void Start()
    {
        UTNotifications.Manager.Instance.OnNotificationClicked += (notification) =>
        {
          
        };
        UTNotifications.Manager.Instance.Initialize(false, 0, false);

    }
    public void GameLoaded()
    {
        // Read before the flag is written, so only the first launch passes true to
        // AnalyticHelper.GameLoaded.
        int firstGame = PlayerPrefs.GetInt("IsFirstGame",0);
        gameloaded = true;
        InitSettings();
        if(firstGame==0)
            PlayerPrefs.SetInt("IsFirstGame",1);

        AnalyticHelper.instance.GameLoaded(firstGame==0);
        AdsManager.instance.SetNextAdsTime();
    }
    public static void ScheduleNotification()
    {
        string title = Application.productName;
        string push1Text = LocalizationManager.instance.GetString("PUSH_1");
        string push2Text = LocalizationManager.instance.GetString("PUSH_2");
        string push3Text = LocalizationManager.instance.GetString("PUSH_3");
        // Clears previously scheduled reminders before the set is scheduled again.
        UTNotifications.Manager.Instance.CancelAllNotifications();
        // The first reminder fires once after one day. Ids 2, 3 and 4 start at days 3, 6 and 9 and
        // each repeats every 9 days, giving one reminder roughly every three days.
        UTNotifications.Manager.Instance.ScheduleNotification(UTNotifications.TimeUtils.DaysToSeconds(1), title, push1Text, 1);
        UTNotifications.Manager.Instance.ScheduleNotificationRepeating(UTNotifications.TimeUtils.DaysToSeconds(3),UTNotifications.TimeUtils.DaysToSeconds(9), title, push2Text, 2);
        UTNotifications.Manager.Instance.ScheduleNotificationRepeating(UTNotifications.TimeUtils.DaysToSeconds(6), UTNotifications.TimeUtils.DaysToSeconds(9), title, push3Text, 3);
        UTNotifications.Manager.Instance.ScheduleNotificationRepeating(UTNotifications.TimeUtils.DaysToSeconds(9), UTNotifications.TimeUtils.DaysToSeconds(9), title, push1Text, 4);
    }
}
