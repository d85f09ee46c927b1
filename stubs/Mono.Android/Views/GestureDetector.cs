// Stand-in for Android: Android.Views.GestureDetector, which turns touches into gestures: a tap
// (confirmed when no second tap follows within 300 ms), a long press (held 500 ms), a scroll and a
// fling.
using System;
using Android.OS;

namespace Android.Views
{
    /// <summary>
    /// The down event is kept as passed in, not copied, unlike Android's detector, which keeps its
    /// own obtained copy of it.
    /// </summary>
    public class GestureDetector : Java.Lang.Object
    {
        private const int LongPressMillis = 500;
        private const int DoubleTapMillis = 300;
        /// <summary>
        /// The slop is a fixed 16 pixels here; Android scales its touch slop with the screen
        /// density.
        /// </summary>
        private const float TouchSlop = 16;

        private readonly IOnGestureListener m_listener;
        private readonly Handler m_handler = new Handler(Looper.MainLooper);
        private MotionEvent m_down;
        private long m_downTime;
        private float m_lastX;
        private float m_lastY;
        private bool m_moved;
        private bool m_longPressed;
        private Action m_pendingLongPress;

        public GestureDetector(IOnGestureListener listener)
        {
            m_listener = listener;
        }

        public bool OnTouchEvent(MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    m_down = e;
                    m_downTime = SystemClock.ElapsedRealtime();
                    m_lastX = e.GetX();
                    m_lastY = e.GetY();
                    m_moved = false;
                    m_longPressed = false;
                    MotionEvent down = e;
                    m_pendingLongPress = () =>
                    {
                        m_longPressed = true;
                        m_listener.OnLongPress(down);
                    };
                    m_handler.PostDelayed(m_pendingLongPress, LongPressMillis);
                    return m_listener.OnDown(e);
                case MotionEventActions.Move:
                    if (m_down == null)
                    {
                        return false;
                    }
                    if (!m_moved && (Math.Abs(e.GetX() - m_down.GetX()) > TouchSlop || Math.Abs(e.GetY() - m_down.GetY()) > TouchSlop))
                    {
                        m_moved = true;
                        CancelLongPress();
                    }
                    bool scrolled = m_moved && m_listener.OnScroll(m_down, e, m_lastX - e.GetX(), m_lastY - e.GetY());
                    m_lastX = e.GetX();
                    m_lastY = e.GetY();
                    return scrolled;
                case MotionEventActions.Up:
                    CancelLongPress();
                    if (m_down == null || m_longPressed)
                    {
                        return false;
                    }
                    if (!m_moved)
                    {
                        bool handled = m_listener.OnSingleTapUp(e);
                        var doubleTap = m_listener as IOnDoubleTapListener;
                        if (doubleTap != null)
                        {
                            MotionEvent tap = m_down;
                            m_handler.PostDelayed(() => doubleTap.OnSingleTapConfirmed(tap), DoubleTapMillis);
                        }
                        return handled;
                    }
                    // Here the velocity is the average over the whole gesture, and any release
                    // after moving past the slop counts as a fling. Android measures velocity with
                    // a velocity tracker and reports a fling only above a minimum speed.
                    float seconds = Math.Max(0.001f, (SystemClock.ElapsedRealtime() - m_downTime) / 1000f);
                    return m_listener.OnFling(m_down, e, (e.GetX() - m_down.GetX()) / seconds, (e.GetY() - m_down.GetY()) / seconds);
                default:
                    CancelLongPress();
                    return false;
            }
        }

        private void CancelLongPress()
        {
            if (m_pendingLongPress != null)
            {
                Looper.MainLooper.RemoveAll(m_handler, m_pendingLongPress);
                m_pendingLongPress = null;
            }
        }

        public interface IOnGestureListener : Android.Runtime.IJavaObject
        {
            bool OnDown(MotionEvent e);

            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);

            void OnLongPress(MotionEvent e);

            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);

            bool OnSingleTapUp(MotionEvent e);
        }

        public interface IOnDoubleTapListener : Android.Runtime.IJavaObject
        {
            bool OnSingleTapConfirmed(MotionEvent e);
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener, IOnDoubleTapListener
        {
            public virtual bool OnDown(MotionEvent e)
            {
                return false;
            }

            public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
            {
                return false;
            }

            public virtual void OnLongPress(MotionEvent e)
            {
            }

            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
            {
                return false;
            }

            public virtual bool OnSingleTapUp(MotionEvent e)
            {
                return false;
            }

            public virtual bool OnSingleTapConfirmed(MotionEvent e)
            {
                return false;
            }
        }
    }
}
