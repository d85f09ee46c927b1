/*
 * Adapter that exposes the item list to the ExpandableListView. Each list entry is a group, and
 * that entry's Children are its child rows. The items themselves are the row views, so
 * GetGroupView and GetChildView return the stored object and ignore convertView.
 */
using System;
using Android.Content;
using Aldator.ConnectMobile4.Templates.ListViews;
using Android.Views;
using Android.Widget;

namespace Aldator.ConnectMobile4.Templates.ListViews
{
    public class ConnectAdvancedListViewAdapter : BaseExpandableListAdapter
    {
        private readonly Context m_context;
        private ExpandableListViewItemList m_data;

        public ExpandableListViewItemList Data
        {
            get { return m_data; }
        }

        public ConnectAdvancedListViewAdapter(Context context, ExpandableListViewItemList data)
            : base()
        {
            m_context = context;
            m_data = data;
        }

        public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
        {
            return m_data[groupPosition].Children[childPosition];
        }

        /// <summary>
        /// The id is just the position; group ids work the same way.
        /// </summary>
        public override long GetChildId(int groupPosition, int childPosition)
        {
            return childPosition;
        }

        public override int GetChildrenCount(int groupPosition)
        {
            return m_data[groupPosition].Children.Count;
        }

        /// <summary>
        /// The same stored view instance is returned every time this row is drawn, and convertView
        /// is never reused.
        /// </summary>
        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            return m_data[groupPosition].Children[childPosition];
        }

        public override Java.Lang.Object GetGroup(int groupPosition)
        {
            return m_data[groupPosition];
        }

        public override long GetGroupId(int groupPosition)
        {
            return groupPosition;
        }

        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            return m_data[groupPosition];
        }

        public override bool IsChildSelectable(int groupPosition, int childPosition)
        {
            return true;
        }

        public override int GroupCount
        {
            get { return m_data.Count; }
        }

        /// <summary>
        /// Reports stable ids even though ids are positions, so an id follows the position rather
        /// than the item.
        /// </summary>
        public override bool HasStableIds
        {
            get { return true; }
        }
    }
}
