// Stand-in for Android: Android.App.ActionBar, the bar at the top of an activity's window.
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.App
{
    public class ActionBar : Java.Lang.Object
    {
        private readonly View m_bar;

        internal ActionBar(View bar)
        {
            m_bar = bar;
        }

        internal bool HomeButtonEnabled { get; private set; }

        public void SetHomeButtonEnabled(bool enabled)
        {
            HomeButtonEnabled = enabled;
        }

        public void SetBackgroundDrawable(Drawable d)
        {
            m_bar.Background = d;
        }
    }
}
