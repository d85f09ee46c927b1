// Stand-in for Android: Android.Views.Window, an activity's window: the action bar (title) above
// the content the activity sets.
using System;
using Android.App;
using Android.OS;
using Android.Widget;

namespace Android.Views
{
    /// <summary>
    /// Android's Window is abstract and built by the platform; this stub is concrete and builds its
    /// own decor: a title bar over a content frame with Android's content id.
    /// </summary>
    public class Window : Java.Lang.Object
    {
        /// <summary>The id Android gives the action bar's title (Resources.GetIdentifier("action_bar_title", "id", "android")).</summary>
        internal const int ActionBarTitleId = 0x0102039b;

        private readonly LinearLayout m_decor;
        private readonly FrameLayout m_content;
        private readonly TextView m_title;
        private readonly ActionBar m_actionBar;

        internal Window(Android.Content.Context context)
        {
            m_decor = new LinearLayout(context) { Orientation = Orientation.Vertical };
            m_decor.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            m_decor.AttachedWindow = this;
            var bar = new LinearLayout(context) { Orientation = Orientation.Horizontal };
            m_title = new TextView(context) { Id = ActionBarTitleId };
            bar.AddView(m_title);
            m_decor.AddView(bar, new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));
            m_content = new FrameLayout(context) { Id = Android.Resource.Id.Content };
            m_decor.AddView(m_content, new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
            m_actionBar = new ActionBar(bar);
            Token = new WindowToken();
        }

        internal ViewGroup DecorView
        {
            get { return m_decor; }
        }

        internal FrameLayout ContentParent
        {
            get { return m_content; }
        }

        internal ActionBar ActionBar
        {
            get { return m_actionBar; }
        }

        internal IBinder Token { get; private set; }

        /// <summary>The view that has the focus (the one last typed into).</summary>
        internal View Focus { get; set; }

        internal SoftInput SoftInputMode { get; private set; }

        internal WindowManagerFlags Flags { get; private set; }

        /// <summary>Takes the content out of the window, to show it inside a tab of another activity.</summary>
        internal View DetachContent()
        {
            if (m_content.ParentGroup == m_decor)
            {
                m_decor.RemoveView(m_content);
            }
            return m_content;
        }

        internal View FindViewById(int id)
        {
            return m_decor.FindViewById(id) ?? (m_content.ParentGroup != m_decor ? m_content.FindViewById(id) : null);
        }

        internal void SetTitle(string title)
        {
            m_title.Text = title;
        }

        public void SetSoftInputMode(SoftInput mode)
        {
            SoftInputMode = mode;
        }

        public void AddFlags(WindowManagerFlags flags)
        {
            Flags |= flags;
        }

        public void ClearFlags(WindowManagerFlags flags)
        {
            Flags &= ~flags;
        }

        private sealed class WindowToken : Java.Lang.Object, IBinder
        {
        }
    }

    [Flags]
    public enum SoftInput
    {
        StateHidden = 2,
        StateAlwaysHidden = 3,
        StateVisible = 4,
        StateAlwaysVisible = 5,
        AdjustResize = 16,
        AdjustPan = 32,
        AdjustNothing = 48,
    }

    [Flags]
    public enum WindowManagerFlags
    {
        ShowWhenLocked = 0x80000,
        DismissKeyguard = 0x400000,
    }
}
