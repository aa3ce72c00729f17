// Stands in for UTNotifications (local notifications plugin): Manager.Instance keeps the notifications the game
// schedules in Scheduled, so a run or a test can read them back; nothing is ever shown or clicked here.
// JSONNode is the plugin's JSON reader that src's UTNotifications.JSON (Utility/JSON.cs) forwards to.
using System;
using System.Collections.Generic;
using Facebook.MiniJSON;
using UnityEngine;

namespace UTNotifications
{
    public class ReceivedNotification
    {
        internal ReceivedNotification() { }
    }

    public class ScheduledNotification
    {
        public int Id;
        public string Title;
        public string Text;
        public int TriggerInSeconds;
        // 0 when the notification does not repeat.
        public int IntervalSeconds;
        public DateTime ScheduledAt;
    }

    public class Manager
    {
        public delegate void OnNotificationClickHandler(ReceivedNotification notification);

        public static Manager Instance { get; } = new Manager();

        public readonly List<ScheduledNotification> Scheduled = new List<ScheduledNotification>();

        public event OnNotificationClickHandler OnNotificationClicked;

        internal void Restart() => OnNotificationClicked = null;

        /// <summary>
        /// Ignores its arguments and always returns true, while the plugin returns whether
        /// initialization succeeded.
        /// </summary>
        public bool Initialize(bool willHandleReceivedNotifications, int startId = 0, bool incrementalId = false)
        {
            Debug.Log("UTNotifications initialized");
            return true;
        }

        public void CancelAllNotifications()
        {
            Scheduled.Clear();
            Debug.Log("UTNotifications: all notifications cancelled");
        }

        public void ScheduleNotification(int triggerInSeconds, string title, string text, int id)
        {
            Add(triggerInSeconds, 0, title, text, id);
        }

        public void ScheduleNotificationRepeating(int firstTriggerInSeconds, int intervalSeconds, string title, string text, int id)
        {
            Add(firstTriggerInSeconds, intervalSeconds, title, text, id);
        }

        void Add(int triggerInSeconds, int intervalSeconds, string title, string text, int id)
        {
            Scheduled.RemoveAll(n => n.Id == id);
            Scheduled.Add(new ScheduledNotification
            {
                Id = id, Title = title, Text = text,
                TriggerInSeconds = triggerInSeconds, IntervalSeconds = intervalSeconds, ScheduledAt = DateTime.Now,
            });
            Debug.Log("UTNotifications: scheduled " + id + " in " + triggerInSeconds + " s" +
                      (intervalSeconds > 0 ? ", every " + intervalSeconds + " s" : "") + ": " + title + " / " + text);
        }
    }

    public static class TimeUtils
    {
        public static int DaysToSeconds(int days) => days * 24 * 60 * 60;
    }

    public class JSONNode
    {
        readonly object value;

        JSONNode(object value) { this.value = value; }

        // Null when the text is not valid JSON.
        public static JSONNode Parse(string aJSON)
        {
            object value = Json.Deserialize(aJSON);
            return value == null ? null : new JSONNode(value);
        }

        public override string ToString() => Json.Serialize(value);
    }
}
