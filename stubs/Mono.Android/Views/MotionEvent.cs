// Stand-in for Android: Android.Views.MotionEvent, a touch on the screen (the device's draw and
// swipe gestures), with the points a move passed through.
using System;
using System.Collections.Generic;

namespace Android.Views
{
    public sealed class MotionEvent : Java.Lang.Object
    {
        private readonly float m_x;
        private readonly float m_y;
        private readonly List<Tuple<float, float>> m_history;

        internal MotionEvent(MotionEventActions action, float x, float y, float rawX, float rawY, List<Tuple<float, float>> history)
        {
            Action = action;
            m_x = x;
            m_y = y;
            RawX = rawX;
            RawY = rawY;
            m_history = history ?? new List<Tuple<float, float>>();
        }

        /// <summary>A copy of the event, which the caller may keep after the event is handled.</summary>
        public static MotionEvent Obtain(MotionEvent other)
        {
            return new MotionEvent(other.Action, other.m_x, other.m_y, other.RawX, other.RawY, new List<Tuple<float, float>>(other.m_history));
        }

        public MotionEventActions Action { get; set; }

        public float RawX { get; private set; }

        public float RawY { get; private set; }

        public int HistorySize
        {
            get { return m_history.Count; }
        }

        public float GetX()
        {
            return m_x;
        }

        public float GetY()
        {
            return m_y;
        }

        public float GetHistoricalX(int pos)
        {
            return m_history[pos].Item1;
        }

        public float GetHistoricalY(int pos)
        {
            return m_history[pos].Item2;
        }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
    }
}
