// Stand-in for Android: Android.App.PendingIntent (an intent the phone sends later for the app)
// and AlarmManager (sends one at a time on the phone's clock).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Host;
using Android.OS;

namespace Android.App
{
    public sealed class PendingIntent : Java.Lang.Object
    {
        private readonly Context m_context;
        private readonly Intent m_intent;
        private readonly bool m_broadcast;

        private PendingIntent(Context context, Intent intent, bool broadcast)
        {
            m_context = context;
            m_intent = new Intent(intent);
            m_broadcast = broadcast;
        }

        /// <summary>
        /// requestCode and flags are ignored, as in GetBroadcast, and each call builds a new object
        /// over a copy of the intent; on Android the request code tells apart otherwise equal
        /// pending intents, and CancelCurrent cancels an existing match.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(context, intent, false);
        }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(context, intent, true);
        }

        internal void Send()
        {
            if (m_broadcast)
            {
                if (m_intent.Component != null && typeof(BroadcastReceiver).IsAssignableFrom(m_intent.Component))
                {
                    var receiver = (BroadcastReceiver)Activator.CreateInstance(m_intent.Component, true);
                    Phone.Post(() => receiver.OnReceive(Phone.Application, new Intent(m_intent)));
                }
                else
                {
                    m_context.SendBroadcast(m_intent);
                }
            }
            else
            {
                Phone.Application.StartActivity(m_intent);
            }
        }

        /// <summary>
        /// This matches on kind, component and action only, whereas Android also compares data,
        /// type, categories and request code.
        /// </summary>
        internal bool SameAs(PendingIntent other)
        {
            return other != null && other.m_broadcast == m_broadcast && other.m_intent.Component == m_intent.Component
                && other.m_intent.Action == m_intent.Action;
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        CancelCurrent = 0x10000000,
    }

    public class AlarmManager : Java.Lang.Object
    {
        private readonly List<PendingIntent> m_set = new List<PendingIntent>();

        internal AlarmManager()
        {
        }

        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            Cancel(operation);
            lock (m_set)
            {
                m_set.Add(operation);
            }
            long delay = Math.Max(0, triggerAtMillis - SystemClock.ElapsedRealtime());
            Looper.MainLooper.Enqueue(() =>
            {
                bool due;
                lock (m_set)
                {
                    due = m_set.Remove(operation);
                }
                if (due)
                {
                    operation.Send();
                }
            }, delay, this);
        }

        public void Cancel(PendingIntent operation)
        {
            lock (m_set)
            {
                m_set.RemoveAll(p => p == operation || p.SameAs(operation));
            }
        }
    }

    public enum AlarmType
    {
        ElapsedRealtimeWakeup = 2,
    }
}
