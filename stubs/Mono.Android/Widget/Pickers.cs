// Stand-in for Android: Android.Widget.ProgressBar, SeekBar, DatePicker and TimePicker; each keeps
// its value.
using System;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
            Max = 100;
        }

        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Max = 100;
        }

        public int Max { get; set; }

        /// <summary>
        /// Progress is not clamped here. Android's ProgressBar keeps it between 0 and Max.
        /// </summary>
        public int Progress { get; set; }
    }

    public abstract class AbsSeekBar : ProgressBar
    {
        protected AbsSeekBar(Context context) : base(context)
        {
        }

        protected AbsSeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class SeekBar : AbsSeekBar
    {
        public SeekBar(Context context) : base(context)
        {
        }

        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context)
        {
        }

        public DatePicker(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal DateTime Date { get; private set; } = DateTime.Today;

        /// <summary>monthOfYear counts from 0, as on Android.</summary>
        public void Init(int year, int monthOfYear, int dayOfMonth, IOnDateChangedListener onDateChangedListener)
        {
            // The listener is dropped here, so no change is ever reported to it as it would be on
            // Android.
            Date = new DateTime(year, monthOfYear + 1, dayOfMonth);
        }

        public interface IOnDateChangedListener : Android.Runtime.IJavaObject
        {
        }
    }

    public class TimePicker : FrameLayout
    {
        public TimePicker(Context context) : base(context)
        {
        }

        public TimePicker(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int Hour { get; set; }

        public int Minute { get; set; }
    }
}
