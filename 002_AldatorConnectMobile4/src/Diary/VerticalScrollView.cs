using System;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Aldator.ConnectMobile4.Diary
{
    /// <summary>
    /// A scroll view that only takes vertical drags for itself: a mostly sideways move is left to
    /// the views inside it, so the diary's left/right swipe between days still reaches them.
    /// </summary>
    public class VerticalScrollView : ScrollView
    {
        private float m_xDistance;
        private float m_yDistance;
        private float m_lastX;
        private float m_lastY;

        public VerticalScrollView(Context context)
            : base(context)
        {
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            switch (ev.Action)
            {
                case MotionEventActions.Down:
                    m_xDistance = 0f;
                    m_yDistance = 0f;
                    m_lastX = ev.GetX();
                    m_lastY = ev.GetY();
                    break;

                case MotionEventActions.Move:
                    float currentX = ev.GetX();
                    float currentY = ev.GetY();
                    m_xDistance += Math.Abs(currentX - m_lastX);
                    m_yDistance += Math.Abs(currentY - m_lastY);
                    m_lastX = currentX;
                    m_lastY = currentY;

                    if (m_xDistance > m_yDistance)
                    {
                        return false;
                    }
                    break;
            }

            return base.OnInterceptTouchEvent(ev);
        }
    }
}
