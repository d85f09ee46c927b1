// Stand-in for Android: Android.App.ListActivity, ExpandableListActivity, ActivityGroup and
// TabActivity: activities built around a list (@android:id/list) or tabs (@android:id/tabhost).
// Without content of their own they show Android's plain list or tab layout.
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class ListActivity : Activity
    {
        private ListView m_list;

        public ListView ListView
        {
            get
            {
                EnsureList();
                return m_list;
            }
        }

        public IListAdapter ListAdapter
        {
            get { return ListView.Adapter; }
            set { ListView.Adapter = value; }
        }

        protected virtual void OnListItemClick(ListView l, View v, int position, long id)
        {
        }

        public override void OnContentChanged()
        {
            base.OnContentChanged();
            m_list = FindViewById(Android.Resource.Id.List) as ListView;
            if (m_list == null)
            {
                throw new Java.Lang.RuntimeException("Your content must have a ListView whose id attribute is 'android.R.id.list'");
            }
            View empty = FindViewById(Android.Resource.Id.Empty);
            if (empty != null)
            {
                m_list.EmptyView = empty;
            }
            ListView list = m_list;
            list.DefaultItemClick = (v, position, id) => OnListItemClick(list, v, position, id);
        }

        private void EnsureList()
        {
            if (m_list == null)
            {
                SetContentView(new ListView(this) { Id = Android.Resource.Id.List });
            }
        }
    }

    public class ExpandableListActivity : Activity
    {
        private ExpandableListView m_list;

        public ExpandableListView ExpandableListView
        {
            get
            {
                EnsureList();
                return m_list;
            }
        }

        public IExpandableListAdapter ExpandableListAdapter
        {
            get { return ExpandableListView.ExpandableListAdapter; }
        }

        public void SetListAdapter(IExpandableListAdapter adapter)
        {
            ExpandableListView.SetAdapter(adapter);
        }

        public override void OnContentChanged()
        {
            base.OnContentChanged();
            // Unlike Android, no empty view is attached here, and no child-click or group expand
            // and collapse listeners are hooked up.
            m_list = FindViewById(Android.Resource.Id.List) as ExpandableListView;
            if (m_list == null)
            {
                throw new Java.Lang.RuntimeException("Your content must have a ExpandableListView whose id attribute is 'android.R.id.list'");
            }
        }

        private void EnsureList()
        {
            if (m_list == null)
            {
                SetContentView(new ExpandableListView(this) { Id = Android.Resource.Id.List });
            }
        }
    }

    /// <summary>
    /// This is empty in the stub. Android's ActivityGroup runs embedded activities through a
    /// LocalActivityManager.
    /// </summary>
    public class ActivityGroup : Activity
    {
    }

    public class TabActivity : ActivityGroup
    {
        private TabHost m_tabHost;

        public TabHost TabHost
        {
            get
            {
                EnsureTabHost();
                return m_tabHost;
            }
        }

        public TabWidget TabWidget
        {
            get { return TabHost.TabWidget; }
        }

        public override void OnContentChanged()
        {
            base.OnContentChanged();
            m_tabHost = FindViewById(Android.Resource.Id.Tabhost) as TabHost;
            if (m_tabHost == null)
            {
                throw new Java.Lang.RuntimeException("Your content must have a TabHost whose id attribute is 'android.R.id.tabhost'");
            }
            m_tabHost.Setup();
        }

        private void EnsureTabHost()
        {
            if (m_tabHost == null)
            {
                var host = new TabHost(this) { Id = Android.Resource.Id.Tabhost };
                var column = new LinearLayout(this) { Orientation = Orientation.Vertical };
                column.AddView(new TabWidget(this) { Id = Android.Resource.Id.Tabs });
                column.AddView(new FrameLayout(this) { Id = Android.Resource.Id.Tabcontent });
                host.AddView(column);
                SetContentView(host);
            }
        }
    }
}
