// Stand-in for Android.Support.V4 (Xamarin.Android.Support.v4): NotificationCompat builds the
// platform Notification.
using Android.App;
using Android.Content;
using Android.Graphics;

namespace Android.Support.V4.App
{
    /// <summary>
    /// Builds a Notification that keeps only the channel, title, text, auto-cancel and ongoing
    /// flags and the two intents; icons, ticker, priority, lights and defaults are ignored. Big
    /// text replaces the content text, and each Build returns the same object, where Android builds
    /// a new one.
    /// </summary>
    public class NotificationCompat : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            private readonly Notification m_notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder(Context context, string channelId)
            {
                m_notification.ChannelId = channelId;
            }

            public Builder SetContentTitle(string title)
            {
                m_notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                m_notification.Text = text;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                return this;
            }

            public Builder SetLargeIcon(Bitmap icon)
            {
                return this;
            }

            public Builder SetStyle(Style style)
            {
                var bigText = style as BigTextStyle;
                if (bigText != null && bigText.Text != null)
                {
                    m_notification.Text = bigText.Text;
                }
                return this;
            }

            public Builder SetTicker(string tickerText)
            {
                return this;
            }

            public Builder SetPriority(int priority)
            {
                return this;
            }

            public Builder SetLights(int argb, int onMs, int offMs)
            {
                return this;
            }

            public Builder SetDefaults(int defaults)
            {
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                m_notification.AutoCancel = autoCancel;
                return this;
            }

            public Builder SetOngoing(bool ongoing)
            {
                m_notification.Ongoing = ongoing;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                m_notification.ContentIntent = intent;
                return this;
            }

            public Builder SetDeleteIntent(PendingIntent intent)
            {
                m_notification.DeleteIntent = intent;
                return this;
            }

            public Notification Build()
            {
                return m_notification;
            }
        }

        public abstract class Style : Java.Lang.Object
        {
        }

        public class BigTextStyle : Style
        {
            internal string Text;

            public BigTextStyle()
            {
            }

            public BigTextStyle BigText(string cs)
            {
                Text = cs;
                return this;
            }
        }
    }
}
