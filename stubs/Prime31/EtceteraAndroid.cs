// Stand-in for Prime31's Etcetera Android local notifications: nothing is shown; scheduled
// notifications are kept in a public list (copies, as they were when scheduled) for the host.
using System.Collections.Generic;

namespace Prime31
{
    public class AndroidNotificationConfiguration
    {
        public long secondsFromNow;
        public string subtitle;
        public string extraData;
        public string smallIcon;
        public string largeIcon;
        public int requestCode = -1;
        public bool sound = true;
        public bool vibrate = true;

        public AndroidNotificationConfiguration(long secondsFromNow, string title, string subtitle, string tickerText)
        {
            this.secondsFromNow = secondsFromNow;
            this.subtitle = subtitle;
        }

        internal AndroidNotificationConfiguration Copy()
        {
            return (AndroidNotificationConfiguration)MemberwiseClone();
        }
    }

    public static class EtceteraAndroid
    {
        /// <summary>Pending notifications; requestCode holds the id scheduleNotification returned.</summary>
        public static readonly List<AndroidNotificationConfiguration> scheduledNotifications = new List<AndroidNotificationConfiguration>();
        static int lastId;

        /// <summary>Returns the config's requestCode, or a new id when it is -1.</summary>
        public static int scheduleNotification(AndroidNotificationConfiguration config)
        {
            AndroidNotificationConfiguration copy = config.Copy();
            if (copy.requestCode == -1)
                copy.requestCode = ++lastId;
            scheduledNotifications.RemoveAll(n => n.requestCode == copy.requestCode);
            scheduledNotifications.Add(copy);
            return copy.requestCode;
        }

        public static void cancelNotification(int notificationId)
        {
            scheduledNotifications.RemoveAll(n => n.requestCode == notificationId);
        }

        public static void cancelAllNotifications()
        {
            scheduledNotifications.Clear();
        }
    }
}
