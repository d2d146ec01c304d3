// Stand-in for Simple Android Notifications: the scheduled notifications, kept in a list.
using System;
using System.Collections.Generic;

namespace Assets.SimpleAndroidNotifications
{
    public enum NotificationIcon { Event }

    public class NotificationParams
    {
        public int Id;
        public TimeSpan Delay;
        public string Title, Message, Ticker, LargeIcon;
        public bool Sound, Vibrate, Light;
        public NotificationIcon SmallIcon;
        public UnityEngine.Color SmallIconColor;
    }

    public static class NotificationManager
    {
        static readonly List<NotificationParams> scheduled = new List<NotificationParams>();

        public static IReadOnlyList<NotificationParams> Scheduled { get { return scheduled; } }

        /// <summary>
        /// Only records the notification, where the plugin would schedule an Android notification.
        /// </summary>
        public static void SendCustom(NotificationParams notification) { scheduled.Add(notification); }

        public static void CancelAll() { scheduled.Clear(); }

        internal static void Reset() { scheduled.Clear(); }
    }
}
