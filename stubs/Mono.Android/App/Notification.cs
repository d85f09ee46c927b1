// Stand-in for Android: Android.App.Notification, NotificationManager and NotificationChannel. The
// phone keeps the notifications posted (Android.Host.Notifications) and shows each as it comes.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Host;

namespace Android.App
{
    public class Notification : Java.Lang.Object
    {
        internal string Title;
        internal string Text;
        internal bool AutoCancel;
        internal bool Ongoing;
        internal PendingIntent ContentIntent;
        internal PendingIntent DeleteIntent;
        internal string ChannelId;
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal NotificationManager()
        {
        }

        /// <summary>
        /// Nothing here checks the notification's channel: Android 8 and later does not show a
        /// notification whose channel id names no created channel, while this stub posts and
        /// announces it whatever its channel.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            Notifications.Post(id, notification);
        }

        public void Cancel(int id)
        {
            Notifications.Cancel(id);
        }

        public void CancelAll()
        {
            Notifications.CancelAll();
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            // A channel created again under an existing id replaces the stored one whole here,
            // whereas Android keeps an existing channel's importance and only updates its name and
            // description.
            Notifications.Channels[channel.Id] = channel;
        }

        public void DeleteNotificationChannel(string channelId)
        {
            Notifications.Channels.Remove(channelId);
        }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        internal string Id { get; private set; }

        internal string Name { get; private set; }

        internal NotificationImportance Importance { get; private set; }
    }

    public enum NotificationImportance
    {
        Low = 2,
        Default = 3,
    }

    public enum NotificationPriority
    {
        Max = 2,
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2,
    }
}

namespace Android.Host
{
    public static class Notifications
    {
        private static readonly SortedDictionary<int, Android.App.Notification> s_shown = new SortedDictionary<int, Android.App.Notification>();
        internal static readonly Dictionary<string, Android.App.NotificationChannel> Channels = new Dictionary<string, Android.App.NotificationChannel>();

        internal static void Post(int id, Android.App.Notification notification)
        {
            lock (s_shown)
            {
                s_shown[id] = notification;
            }
            Phone.Say("notification " + id + ": " + Describe(notification));
        }

        internal static void Cancel(int id)
        {
            lock (s_shown)
            {
                s_shown.Remove(id);
            }
        }

        internal static void CancelAll()
        {
            lock (s_shown)
            {
                s_shown.Clear();
            }
        }

        private static string Describe(Android.App.Notification notification)
        {
            return (notification.Title ?? "") + (notification.Text == null ? "" : " - " + notification.Text);
        }

        /// <summary>The notifications shown now, as "id: title - text".</summary>
        public static List<string> Shown()
        {
            lock (s_shown)
            {
                return s_shown.Select(p => p.Key + ": " + Describe(p.Value)).ToList();
            }
        }

        /// <summary>A tap on a notification: its content intent is sent; an auto-cancel one goes away.</summary>
        public static string Tap(int id)
        {
            Android.App.Notification notification;
            lock (s_shown)
            {
                if (!s_shown.TryGetValue(id, out notification))
                {
                    return "no notification " + id;
                }
                if (notification.AutoCancel)
                {
                    s_shown.Remove(id);
                }
            }
            if (notification.ContentIntent != null)
            {
                notification.ContentIntent.Send();
            }
            return null;
        }

        /// <summary>A swipe that dismisses a notification: it goes away and its delete intent is sent.</summary>
        public static string Dismiss(int id)
        {
            Android.App.Notification notification;
            lock (s_shown)
            {
                if (!s_shown.TryGetValue(id, out notification))
                {
                    return "no notification " + id;
                }
                s_shown.Remove(id);
            }
            if (notification.DeleteIntent != null)
            {
                notification.DeleteIntent.Send();
            }
            return null;
        }
    }
}
