// Stand-in for Android: Android.Widget.TabHost and TabWidget. Each tab has an indicator (a title
// with @android:id/title) in the tab widget and a content: a view of the tab content frame or an
// activity run inside the tab's activity (Android.Host.Embedded). Only the current tab's content shows.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class TabHost : FrameLayout
    {
        private readonly List<TabSpec> m_tabs = new List<TabSpec>();
        private TabWidget m_tabWidget;
        private FrameLayout m_tabContent;
        private int m_current = -1;

        public TabHost(Context context) : base(context)
        {
        }

        public TabHost(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<TabChangeEventArgs> TabChanged;

        public TabWidget TabWidget
        {
            get { return m_tabWidget; }
        }

        public FrameLayout TabContentView
        {
            get { return m_tabContent; }
        }

        /// <summary>Finds the tab widget and content frame (@android:id/tabs and @android:id/tabcontent).</summary>
        public void Setup()
        {
            m_tabWidget = FindViewById(Android.Resource.Id.Tabs) as TabWidget;
            m_tabContent = FindViewById(Android.Resource.Id.Tabcontent) as FrameLayout;
            if (m_tabWidget == null)
            {
                throw new Java.Lang.RuntimeException("Your TabHost must have a TabWidget whose id attribute is 'android.R.id.tabs'");
            }
            if (m_tabContent == null)
            {
                throw new Java.Lang.RuntimeException("Your TabHost must have a FrameLayout whose id attribute is 'android.R.id.tabcontent'");
            }
        }

        internal void FinishInflate()
        {
            m_tabWidget = FindViewById(Android.Resource.Id.Tabs) as TabWidget;
            m_tabContent = FindViewById(Android.Resource.Id.Tabcontent) as FrameLayout;
        }

        public TabSpec NewTabSpec(string tag)
        {
            return new TabSpec(this, tag);
        }

        public void AddTab(TabSpec tabSpec)
        {
            if (m_tabWidget == null)
            {
                // Setup runs here when it has not been called; on Android, addTab fails with a
                // NullPointerException unless setup() ran first.
                Setup();
            }
            if (tabSpec.Indicator == null)
            {
                throw new Java.Lang.IllegalArgumentException("you must specify a way to create the tab indicator.");
            }
            if (tabSpec.ContentId == 0 && tabSpec.ContentIntent == null)
            {
                throw new Java.Lang.IllegalArgumentException("you must specify a way to create the tab content");
            }
            m_tabWidget.AddView(tabSpec.Indicator);
            m_tabs.Add(tabSpec);
            int index = m_tabs.Count - 1;
            tabSpec.Indicator.Click += (sender, e) => CurrentTab = index;
            // The content view is looked up and hidden only when the tab is added. Android does
            // both in setContent(int), so there a missing id already throws from setContent.
            if (tabSpec.ContentId != 0)
            {
                View content = m_tabContent.FindViewById(tabSpec.ContentId);
                if (content == null)
                {
                    throw new Java.Lang.RuntimeException("Could not create tab content because could not find view with id " + tabSpec.ContentId);
                }
                content.Visibility = ViewStates.Gone;
            }
            if (m_current == -1)
            {
                CurrentTab = 0;
            }
        }

        public int CurrentTab
        {
            get { return m_current; }
            set
            {
                if (value < 0 || value >= m_tabs.Count || value == m_current)
                {
                    return;
                }
                if (m_current >= 0)
                {
                    Hide(m_tabs[m_current]);
                }
                m_current = value;
                Show(m_tabs[m_current]);
                EventHandler<TabChangeEventArgs> changed = TabChanged;
                if (changed != null)
                {
                    changed(this, new TabChangeEventArgs(m_tabs[m_current].Tag));
                }
            }
        }

        internal string CurrentTabTag
        {
            get { return m_current < 0 ? null : m_tabs[m_current].Tag; }
        }

        public void SetCurrentTabByTag(string tag)
        {
            int index = m_tabs.FindIndex(t => t.Tag == tag);
            if (index >= 0)
            {
                CurrentTab = index;
            }
        }

        private void Hide(TabSpec tab)
        {
            if (tab.ContentId != 0)
            {
                View content = m_tabContent.FindViewById(tab.ContentId);
                if (content != null)
                {
                    content.Visibility = ViewStates.Gone;
                }
            }
            else if (tab.Content != null)
            {
                // Intent content is taken out of the frame here, while Android only sets the
                // launched view to Gone.
                m_tabContent.RemoveView(tab.Content);
            }
        }

        private void Show(TabSpec tab)
        {
            if (tab.ContentId != 0)
            {
                View content = m_tabContent.FindViewById(tab.ContentId);
                if (content != null)
                {
                    content.Visibility = ViewStates.Visible;
                }
                return;
            }
            var host = Context as Activity;
            // Intent tabs run through Android.Host.Embedded with the host's context. Android
            // instead needs setup(LocalActivityManager) and throws IllegalStateException when an
            // intent tab is added without it.
            tab.Content = Android.Host.Embedded.ShowTab(host, tab.Tag, tab.ContentIntent);
            if (tab.Content.ParentGroup != null)
            {
                tab.Content.ParentGroup.RemoveView(tab.Content);
            }
            m_tabContent.AddView(tab.Content, new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent));
        }

        public class TabSpec : Java.Lang.Object
        {
            private readonly TabHost m_host;

            internal TabSpec(TabHost host, string tag)
            {
                m_host = host;
                Tag = tag;
            }

            internal string Tag { get; private set; }

            internal View Indicator { get; private set; }

            internal int ContentId { get; private set; }

            internal Intent ContentIntent { get; private set; }

            internal View Content;

            /// <summary>The indicator: an icon (@android:id/icon) above a title (@android:id/title).</summary>
            public TabSpec SetIndicator(string label)
            {
                var indicator = new LinearLayout(m_host.Context) { Orientation = Orientation.Vertical };
                indicator.AddView(new ImageView(m_host.Context) { Id = Android.Resource.Id.Icon });
                indicator.AddView(new TextView(m_host.Context) { Id = Android.Resource.Id.Title, Text = label });
                Indicator = indicator;
                return this;
            }

            public TabSpec SetContent(int viewId)
            {
                ContentId = viewId;
                return this;
            }

            public TabSpec SetContent(Intent intent)
            {
                ContentIntent = intent;
                return this;
            }
        }

        public class TabChangeEventArgs : EventArgs
        {
            public TabChangeEventArgs(string tabId)
            {
                TabId = tabId;
            }

            public string TabId { get; private set; }
        }
    }

    public class TabWidget : LinearLayout
    {
        public TabWidget(Context context) : base(context)
        {
        }

        public TabWidget(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int TabCount
        {
            get { return ChildCount; }
        }

        public View GetChildTabViewAt(int index)
        {
            return GetChildAt(index);
        }
    }
}
