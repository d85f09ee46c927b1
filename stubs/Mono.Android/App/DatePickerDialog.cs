// Stand-in for Android: Android.App.DatePickerDialog. It shows the date it holds; the device
// answers it with a date (yyyy-MM-dd) or "set" to choose the date shown, or "cancel".
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.Content;

namespace Android.App
{
    public class DatePickerDialog : AlertDialog
    {
        private readonly EventHandler<DateSetEventArgs> m_callback;
        private DateTime m_date;

        /// <summary>monthOfYear counts from 0, as on Android.</summary>
        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth)
            : base(context)
        {
            m_callback = callBack;
            m_date = new DateTime(year, monthOfYear + 1, dayOfMonth);
        }

        internal override IEnumerable<string> Describe()
        {
            yield return "date: " + m_date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + " (answer a date yyyy-MM-dd, set or cancel)";
        }

        internal override string Answer(string answer)
        {
            if (string.Equals(answer, "cancel", StringComparison.OrdinalIgnoreCase))
            {
                Cancel();
                return null;
            }
            DateTime chosen;
            if (!string.Equals(answer, "set", StringComparison.OrdinalIgnoreCase))
            {
                if (!DateTime.TryParseExact(answer, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out chosen))
                {
                    return "not a date (yyyy-MM-dd): " + answer;
                }
                m_date = chosen;
            }
            // The dialog is dismissed before the callback runs. Android calls the date-set
            // listener from the button click and dismisses afterwards.
            Dismiss();
            if (m_callback != null)
            {
                m_callback(this, new DateSetEventArgs(m_date));
            }
            return null;
        }

        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(DateTime date)
            {
                Date = date;
            }

            public DateTime Date { get; private set; }
        }
    }
}
