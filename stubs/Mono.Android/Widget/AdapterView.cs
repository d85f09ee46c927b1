// Stand-in for Android: Android.Widget.AdapterView and its list views (ListView, Spinner,
// ExpandableListView). On each layout (queued on the UI thread after the adapter is set or its
// data changes) the view asks its adapter for its rows and shows them as its children; a spinner
// shows its selected row and reports a new selection through ItemSelected, as Android does.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public abstract class AdapterView : ViewGroup, IDataSetObserver
    {
        internal const int InvalidPosition = -1;
        private bool m_layoutRequested;
        private View m_emptyView;
        internal int SelectedPosition = InvalidPosition;
        private int m_reportedPosition = InvalidPosition;

        protected AdapterView(Context context) : base(context)
        {
        }

        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        /// <summary>The list activity's own handler, used when the code sets no ItemClick.</summary>
        internal Action<View, int, long> DefaultItemClick;

        internal abstract IAdapter RawAdapter { get; }

        public View EmptyView
        {
            get { return m_emptyView; }
            set
            {
                m_emptyView = value;
                UpdateEmptyStatus();
            }
        }

        public int SelectedItemPosition
        {
            get { return SelectedPosition; }
        }

        public Java.Lang.Object SelectedItem
        {
            get
            {
                IAdapter adapter = RawAdapter;
                return adapter == null || SelectedPosition < 0 || SelectedPosition >= adapter.Count ? null : adapter.GetItem(SelectedPosition);
            }
        }

        public Java.Lang.Object GetItemAtPosition(int position)
        {
            IAdapter adapter = RawAdapter;
            return adapter == null || position < 0 ? null : adapter.GetItem(position);
        }

        /// <summary>The position of the row that holds the view, or -1 when the view is not in a row.</summary>
        public int GetPositionForView(View view)
        {
            View row = view;
            while (row != null && row.ParentGroup != this)
            {
                row = row.ParentGroup;
            }
            return row == null ? InvalidPosition : IndexOfChild(row);
        }

        void IDataSetObserver.OnChanged()
        {
            RequestLayout();
        }

        internal void RequestLayout()
        {
            if (!m_layoutRequested)
            {
                m_layoutRequested = true;
                Android.Host.Phone.Post(Layout);
            }
        }

        /// <summary>Asks the adapter for the rows now (the phone does this before it prints the screen).</summary>
        internal void Layout()
        {
            m_layoutRequested = false;
            RemoveAllViews();
            LayoutRows();
            UpdateEmptyStatus();
            if (SelectedPosition != m_reportedPosition)
            {
                m_reportedPosition = SelectedPosition;
                EventHandler<ItemSelectedEventArgs> selected = ItemSelected;
                // Android calls onNothingSelected when the selection becomes invalid; this stub
                // raises nothing when the position drops to -1.
                if (selected != null && SelectedPosition >= 0)
                {
                    selected(this, new ItemSelectedEventArgs(this, CurrentSelectedView, SelectedPosition, RawAdapter.GetItemId(SelectedPosition)));
                }
            }
        }

        internal bool LayoutPending
        {
            get { return m_layoutRequested; }
        }

        internal abstract void LayoutRows();

        internal virtual View CurrentSelectedView
        {
            get { return null; }
        }

        private void UpdateEmptyStatus()
        {
            if (m_emptyView != null)
            {
                IAdapter adapter = RawAdapter;
                bool empty = adapter == null || adapter.Count == 0;
                // Android's updateEmptyStatus also hides the adapter view itself while empty and
                // shows it again otherwise; this stub changes only the empty view.
                m_emptyView.Visibility = empty ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        /// <summary>A tap on a row: ItemClick (or the list activity's handler).</summary>
        internal bool PerformItemClick(View view, int position, long id)
        {
            EventHandler<ItemClickEventArgs> click = ItemClick;
            if (click != null)
            {
                click(this, new ItemClickEventArgs(this, view, position, id));
                return true;
            }
            if (DefaultItemClick != null)
            {
                DefaultItemClick(view, position, id);
                return true;
            }
            return false;
        }

        /// <summary>A long press on a row: ItemLongClick, else the context menu registered for the list.</summary>
        internal bool PerformItemLongClick(View view, int position, long id)
        {
            EventHandler<ItemLongClickEventArgs> longClick = ItemLongClick;
            if (longClick != null)
            {
                var args = new ItemLongClickEventArgs(true, this, view, position, id);
                longClick(this, args);
                if (args.Handled)
                {
                    return true;
                }
            }
            return ShowContextMenuForChild(view);
        }

        /// <summary>The context menu registered for the list, with the info of the row that holds the child.</summary>
        internal override bool ShowContextMenuForChild(View child)
        {
            int position = IndexOfChild(child);
            if (ContextMenuActivity == null || position < 0)
            {
                return base.ShowContextMenuForChild(child);
            }
            return Android.Host.Menus.OpenContextMenu(ContextMenuActivity, this, ContextMenuInfo(child, position));
        }

        internal virtual IContextMenuContextMenuInfo ContextMenuInfo(View view, int position)
        {
            return new AdapterContextMenuInfo(view, position, RawAdapter.GetItemId(position));
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; private set; }

            public View View { get; private set; }

            public int Position { get; private set; }

            public long Id { get; private set; }
        }

        public class ItemLongClickEventArgs : EventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id)
            {
                Handled = handled;
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public bool Handled { get; set; }

            public AdapterView Parent { get; private set; }

            public View View { get; private set; }

            public int Position { get; private set; }

            public long Id { get; private set; }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; private set; }

            public View View { get; private set; }

            public int Position { get; private set; }

            public long Id { get; private set; }
        }

        public class AdapterContextMenuInfo : Java.Lang.Object, IContextMenuContextMenuInfo
        {
            public AdapterContextMenuInfo(View targetView, int position, long id)
            {
                TargetView = targetView;
                Position = position;
                Id = id;
            }

            public View TargetView { get; private set; }

            public int Position { get; private set; }

            public long Id { get; private set; }
        }
    }

    public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
    {
        protected AdapterView(Context context) : base(context)
        {
        }

        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public abstract T Adapter { get; set; }

        internal override IAdapter RawAdapter
        {
            get { return Adapter; }
        }
    }

    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        private IListAdapter m_adapter;

        protected AbsListView(Context context) : base(context)
        {
        }

        protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public override IListAdapter Adapter
        {
            get { return m_adapter; }
            set
            {
                var old = m_adapter as BaseAdapter;
                if (old != null)
                {
                    old.UnregisterObserver(this);
                }
                m_adapter = value;
                // Android registers its data set observer with any adapter; this stub registers
                // only with a BaseAdapter, so changes in other adapters bring no relayout (the
                // spinner setter does the same).
                var adapter = value as BaseAdapter;
                if (adapter != null)
                {
                    adapter.RegisterObserver(this);
                }
                RequestLayout();
            }
        }

        public bool FastScrollEnabled { get; set; }

        public bool FastScrollAlwaysVisible { get; set; }

        public void InvalidateViews()
        {
            RequestLayout();
        }

        public void SmoothScrollToPosition(int position)
        {
            // Android scrolls there with an animation; this stub jumps at once by setting the
            // first visible position.
            FirstVisiblePosition = position;
        }

        internal int FirstVisiblePosition { get; set; }

        internal override void LayoutRows()
        {
            IListAdapter adapter = m_adapter;
            if (adapter == null)
            {
                return;
            }
            int count = adapter.Count;
            // Android creates views only for the rows that fit on screen; this stub builds one
            // child per adapter row.
            for (int position = 0; position < count; position++)
            {
                // Android passes a recycled row as convertView when it has one; here it is always
                // null, so every layout makes new row views.
                View row = adapter.GetView(position, null, this);
                AddView(row, new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent));
            }
        }

        internal override int ChildTop(View child)
        {
            return PaddingTop + Children.TakeWhile(c => c != child).Sum(c => c.Height);
        }

        internal override int ContentHeight()
        {
            return Children.Sum(c => c.MeasureForParent(false));
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context)
        {
        }

        public ListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ChoiceMode ChoiceMode { get; set; }

        public void SetSelection(int position)
        {
            FirstVisiblePosition = position;
        }
    }

    /// <summary>
    /// Android also has Multiple (2) and MultipleModal (3); this stub defines only these two.
    /// </summary>
    public enum ChoiceMode
    {
        None = 0,
        Single = 1,
    }

    public abstract class AbsSpinner : AdapterView<ISpinnerAdapter>
    {
        private ISpinnerAdapter m_adapter;
        private View m_selectedView;

        protected AbsSpinner(Context context) : base(context)
        {
        }

        protected AbsSpinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public override ISpinnerAdapter Adapter
        {
            get { return m_adapter; }
            set
            {
                var old = m_adapter as BaseAdapter;
                if (old != null)
                {
                    old.UnregisterObserver(this);
                }
                m_adapter = value;
                var adapter = value as BaseAdapter;
                if (adapter != null)
                {
                    adapter.RegisterObserver(this);
                }
                SelectedPosition = value != null && value.Count > 0 ? 0 : InvalidPosition;
                RequestLayout();
            }
        }

        public View SelectedView
        {
            get { return m_selectedView; }
        }

        internal override View CurrentSelectedView
        {
            get { return m_selectedView; }
        }

        public void SetSelection(int position)
        {
            SelectedPosition = position;
            RequestLayout();
        }

        public void SetSelection(int position, bool animate)
        {
            // The animate flag is ignored here, while Android may animate the change.
            SetSelection(position);
        }

        internal override void LayoutRows()
        {
            m_selectedView = null;
            if (m_adapter == null)
            {
                return;
            }
            if (SelectedPosition >= m_adapter.Count)
            {
                SelectedPosition = m_adapter.Count > 0 ? m_adapter.Count - 1 : InvalidPosition;
            }
            if (SelectedPosition >= 0)
            {
                m_selectedView = m_adapter.GetView(SelectedPosition, null, this);
                AddView(m_selectedView, new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent));
            }
        }
    }

    public class Spinner : AbsSpinner
    {
        public Spinner(Context context) : base(context)
        {
            Clickable = true;
        }

        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Clickable = true;
        }

        /// <summary>A tap opens the drop-down list of rows; the device picks one with `dialog ROW`.</summary>
        public override bool PerformClick()
        {
            if (!base.PerformClick() && Adapter != null)
            {
                Android.Host.Windows.ShowDropDown(this);
            }
            return true;
        }
    }

    public class ExpandableListView : ListView
    {
        private IExpandableListAdapter m_expandableAdapter;
        private readonly HashSet<int> m_expanded = new HashSet<int>();
        internal readonly List<long> RowPositions = new List<long>();

        public ExpandableListView(Context context) : base(context)
        {
        }

        public ExpandableListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void SetAdapter(IExpandableListAdapter adapter)
        {
            m_expandableAdapter = adapter;
            // Only a BaseExpandableListAdapter is observed here, while Android observes any
            // expandable adapter through its connector.
            var observed = adapter as BaseExpandableListAdapter;
            if (observed != null)
            {
                observed.RegisterObserver(this);
            }
            RequestLayout();
        }

        internal IExpandableListAdapter ExpandableListAdapter
        {
            get { return m_expandableAdapter; }
        }

        public bool ExpandGroup(int groupPos)
        {
            bool added = m_expanded.Add(groupPos);
            RequestLayout();
            return added;
        }

        public bool CollapseGroup(int groupPos)
        {
            bool removed = m_expanded.Remove(groupPos);
            RequestLayout();
            return removed;
        }

        internal bool IsGroupExpanded(int groupPosition)
        {
            return m_expanded.Contains(groupPosition);
        }

        public static int GetPackedPositionGroup(long packedPosition)
        {
            // Android returns -1 for PackedPositionValueNull (0x00000000FFFFFFFF); this stub has
            // no such check and gives group 0 for it.
            return (int)((packedPosition & 0x7FFFFFFF00000000L) >> 32);
        }

        public static int GetPackedPositionChild(long packedPosition)
        {
            return packedPosition < 0 ? (int)(packedPosition & 0xFFFFFFFFL) : -1;
        }

        internal static long PackedPosition(int group, int child)
        {
            return child < 0 ? ((long)group << 32) : (long)(0x8000000000000000UL | ((ulong)(uint)group << 32) | (uint)child);
        }

        internal override void LayoutRows()
        {
            RowPositions.Clear();
            if (m_expandableAdapter == null)
            {
                return;
            }
            int groups = m_expandableAdapter.GroupCount;
            for (int group = 0; group < groups; group++)
            {
                bool expanded = m_expanded.Contains(group);
                AddView(m_expandableAdapter.GetGroupView(group, expanded, null, this), new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent));
                RowPositions.Add(PackedPosition(group, -1));
                if (!expanded)
                {
                    continue;
                }
                int children = m_expandableAdapter.GetChildrenCount(group);
                for (int child = 0; child < children; child++)
                {
                    AddView(m_expandableAdapter.GetChildView(group, child, child == children - 1, null, this), new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent));
                    RowPositions.Add(PackedPosition(group, child));
                }
            }
        }

        /// <summary>A tap on a row: a group opens or closes; a child has nothing listening.</summary>
        internal void ClickRow(int row)
        {
            long packed = RowPositions[row];
            int group = GetPackedPositionGroup(packed);
            int child = GetPackedPositionChild(packed);
            if (child < 0)
            {
                if (m_expanded.Contains(group))
                {
                    CollapseGroup(group);
                }
                else
                {
                    ExpandGroup(group);
                }
                return;
            }
        }

        internal override IContextMenuContextMenuInfo ContextMenuInfo(View view, int position)
        {
            // The id is fixed at 0 here; Android fills it with the adapter's group or child id.
            return new ExpandableListContextMenuInfo(view, RowPositions[position], 0);
        }

        public class ExpandableListContextMenuInfo : Java.Lang.Object, IContextMenuContextMenuInfo
        {
            public ExpandableListContextMenuInfo(View targetView, long packedPosition, long id)
            {
                TargetView = targetView;
                PackedPosition = packedPosition;
                Id = id;
            }

            public View TargetView { get; private set; }

            public long PackedPosition { get; private set; }

            public long Id { get; private set; }
        }
    }
}
