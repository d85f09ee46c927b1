// Stand-in for Android: Android.App.TimePickerDialog. It shows the time it holds; the device
// answers it with a time (HH:mm) or "set" to choose the time shown, or "cancel".
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.Content;

namespace Android.App
{
    public class TimePickerDialog : AlertDialog
    {
        private readonly EventHandler<TimeSetEventArgs> m_callback;
        private int m_hourOfDay;
        private int m_minute;

        /// <summary>
        /// is24HourView is ignored, so the time always shows as 24-hour HH:mm, where Android shows
        /// a 12-hour clock with AM/PM when it is false.
        /// </summary>
        public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView)
            : base(context)
        {
            m_callback = callBack;
            m_hourOfDay = hourOfDay;
            m_minute = minute;
        }

        internal override IEnumerable<string> Describe()
        {
            yield return "time: " + m_hourOfDay.ToString("00") + ":" + m_minute.ToString("00") + " (answer a time HH:mm, set or cancel)";
        }

        internal override string Answer(string answer)
        {
            if (string.Equals(answer, "cancel", StringComparison.OrdinalIgnoreCase))
            {
                Cancel();
                return null;
            }
            if (!string.Equals(answer, "set", StringComparison.OrdinalIgnoreCase))
            {
                DateTime chosen;
                if (!DateTime.TryParseExact(answer, "H:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out chosen))
                {
                    return "not a time (HH:mm): " + answer;
                }
                m_hourOfDay = chosen.Hour;
                m_minute = chosen.Minute;
            }
            Dismiss();
            if (m_callback != null)
            {
                m_callback(this, new TimeSetEventArgs(m_hourOfDay, m_minute));
            }
            return null;
        }

        public class TimeSetEventArgs : EventArgs
        {
            public TimeSetEventArgs(int hourOfDay, int minute)
            {
                HourOfDay = hourOfDay;
                Minute = minute;
            }

            public int HourOfDay { get; private set; }

            public int Minute { get; private set; }
        }
    }
}
