using System;
using Android.Widget;

namespace Aldator.ConnectMobile4.Diary
{
    /// <summary>
    /// One day row of the week view: its date, the row layout the events are drawn in and the
    /// text view naming the day.
    /// </summary>
    public class DiaryWeekData
    {
        public DateTime Date { get; set; }
        public RelativeLayout RelativeLayout { get; set; }
        public TextView DayTextView { get; set; }
    }
}
