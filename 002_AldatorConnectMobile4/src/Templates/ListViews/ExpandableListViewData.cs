/*
 * Builds a two-level Android list of row views from a flat TemplateControlDataList.
 * ExpandableListViewItemList splits the records by their "rectype" detail into parents and
 * children, then groups children under each parent by matching each child's "parentid" to the
 * parent's "id". Each parent record becomes an ExpandableListViewItem, which first builds one
 * ExpandableListViewChildItem per matched child and then fills its own row through
 * CommonListViewRoutines.SetRowContent. Both row types take an LVID from the record's "id" and set
 * a tag_level tag of "P" or "C". Child rows open a note popup on tap and ask the hosting
 * ConnectAdvancedListView for a context menu on long tap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;
using Android.Views;
using Aldator.Common;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.TemplateProcessing;

namespace Aldator.ConnectMobile4.Templates.ListViews
{
    #region ExpandableListViewItemList
    //the list of parent items
    public class ExpandableListViewItemList : List<ExpandableListViewItem>
    {
        #region ExpandableListViewItemList (constructor)
        /// <summary>
        /// Produces one parent row per parent record, in the order the parents appear in data.
        /// Empty data gives an empty list.
        /// </summary>
        public ExpandableListViewItemList(Context context, 
                                          AndroidDisplayFieldList parentDisplayFieldList, List<CColumnHeaderDisplayField> displayFields, 
                                          TemplateControlDataList data, 
                                          AndroidDisplayFieldList childDisplayFieldList, 
                                          AndroidDisplayFieldList childExtraDisplayFieldList,
                                          StatusDisplayOptions statusOptions,
                                          IPopUpUser popUpUser
                                          )
        {
            // The two lists split the flat data. Single throws if a record has no "rectype" detail
            // or has more than one. The name is matched without regard to case. Only a value of
            // "p" (or "P") marks a parent, so any other value, such as "c", makes the record a
            // child.
            List<TemplateControlDataListItem> parents = new List<TemplateControlDataListItem>();
            List<TemplateControlDataListItem> children = new List<TemplateControlDataListItem>();
            //separate parents and children
            foreach(TemplateControlDataListItem item in data)
            {
                //if this is a parent
                if (item.Detail.Single(d => d.Name.ToLower() == "rectype").Value.ToLower() == "p")
                    parents.Add(item);
                else
                    children.Add(item);
            }

            // Each parent rescans the whole child list, so the work grows with parents × children.
            // A child whose parentid matches no parent id is never turned into a view.
            for (int i = 0; i < parents.Count; i++)
            {
                TemplateControlDataListItem parentItem = parents[i];

                //add child items
                List<TemplateControlDataListItem> childItems = GetChildItems(parentItem, children);

                //add item
                ExpandableListViewItem item = new ExpandableListViewItem(context, 
                                                                         parentDisplayFieldList, displayFields,
                                                                         parentItem, childItems,
                                                                         childDisplayFieldList, childExtraDisplayFieldList,
                                                                         statusOptions, popUpUser
                                                                         );
                // Rows are appended in parent order, so list position follows the order of the
                // parent records in the source data.
                Add(item);
            }
        }
        #endregion

        #region GetChildItems
        /// <summary>
        /// Returns the children whose "parentid" converts to the same integer as the parent's "id",
        /// keeping their source order. For example, a parent with id "12" collects children with
        /// parentid "12" and skips one with parentid "7". Single throws if the parent lacks an "id"
        /// detail or any child lacks a "parentid" detail, matched without regard to case.
        /// </summary>
        private List<TemplateControlDataListItem> GetChildItems(TemplateControlDataListItem parentItem, List<TemplateControlDataListItem> childItems)
        {
            List<TemplateControlDataListItem> currentChildItems = new List<TemplateControlDataListItem>();
            int parentId = TConverting.ToInt(parentItem.Detail.Single(d => d.Name.ToLower() == "id").Value);

            //locate matching child items
            foreach (TemplateControlDataListItem childItem in childItems)
            {
                if (TConverting.ToInt(childItem.Detail.Single(d => d.Name.ToLower() == "parentid").Value) == parentId)
                    currentChildItems.Add(childItem);
            }

            return currentChildItems;
        }
        #endregion
    }
    #endregion

    #region ExpandableListViewItem
    /// <summary>
    /// Row view for one parent record. It keeps the records and field lists it was built from, and
    /// holds the child row views built for its matched children.
    /// </summary>
    public class ExpandableListViewItem : LinearLayout
    {
        #region Properties
        #region LVID
        private int m_lvid;
        public int LVID
        {
            get { return m_lvid; }
            set { m_lvid = value; }
        }
        #endregion

        #region Children
        /// <summary>
        /// Starts as an empty list so the constructor can add child views straight away. Assigning
        /// the setter replaces the whole list.
        /// </summary>
        private List<ExpandableListViewChildItem> m_children = new List<ExpandableListViewChildItem>();
        public List<ExpandableListViewChildItem> Children
        {
            get { return m_children; }
            set { m_children = value; }
        }
        #endregion

        #region DisplayFields
        private List<CColumnHeaderDisplayField> m_displayFields;
        public List<CColumnHeaderDisplayField> DisplayFields
        {
            get { return m_displayFields; }
            set { m_displayFields = value; }
        }
        #endregion

        #region DataItem
        private TemplateControlDataListItem m_dataItem;
        public TemplateControlDataListItem DataItem
        {
            get { return m_dataItem; }
            set { m_dataItem = value; }
        }
        #endregion

        #region ChildItems
        private List<TemplateControlDataListItem> m_childItems;
        public List<TemplateControlDataListItem> ChildItems
        {
            get { return m_childItems; }
            set { m_childItems = value; }
        }
        #endregion

        #region ParentDisplayFieldList
        private AndroidDisplayFieldList m_parentDisplayFieldList;
        public AndroidDisplayFieldList ParentDisplayFieldList
        {
            get { return m_parentDisplayFieldList; }
            set { m_parentDisplayFieldList = value; }
        }
        #endregion

        #region ChildDisplayFieldList
        private AndroidDisplayFieldList m_childDisplayFieldList;
        public AndroidDisplayFieldList ChildDisplayFieldList
        {
            get { return m_childDisplayFieldList; }
            set { m_childDisplayFieldList = value; }
        }
        #endregion

        #region ChildExtraDisplayFieldList
        private AndroidDisplayFieldList m_childExtraDisplayFieldList;
        public AndroidDisplayFieldList ChildExtraDisplayFieldList
        {
            get { return m_childExtraDisplayFieldList; }
            set { m_childExtraDisplayFieldList = value; }
        }
        #endregion

        #region ExtraFieldList
        private AndroidDisplayFieldList m_extraFieldList;
        public AndroidDisplayFieldList ExtraFieldList
        {
            get { return m_extraFieldList; }
            set { m_extraFieldList = value; }
        }
        #endregion

        #region PopUpUser
        private IPopUpUser m_popUpUser;
        public IPopUpUser PopUpUser
        {
            get { return m_popUpUser; }
            set { m_popUpUser = value; }
        }
        #endregion
        #endregion

        #region ExpandableListViewItem (constructor)
        public ExpandableListViewItem(Context context, 
                                      AndroidDisplayFieldList parentDisplayFieldList, List<CColumnHeaderDisplayField> displayFields, 
                                      TemplateControlDataListItem dataItem, List<TemplateControlDataListItem> childItems, 
                                      AndroidDisplayFieldList childDisplayFieldList, AndroidDisplayFieldList childExtraDisplayFieldList,
                                      StatusDisplayOptions statusOptions, IPopUpUser popUpUser)
                                      : base(context)
        {
            // These assignments must run before SetRowContent below, which reads
            // ParentDisplayFieldList, DataItem and DisplayFields.
            ParentDisplayFieldList = parentDisplayFieldList;
            DisplayFields = displayFields;
            DataItem = dataItem;
            ChildItems = childItems;
            ChildDisplayFieldList = childDisplayFieldList;
            ChildExtraDisplayFieldList = childExtraDisplayFieldList;
            PopUpUser = popUpUser;

            // Unlike the lookups in ExpandableListViewItemList, this match is case-sensitive: the
            // name must be exactly "id". Single throws if there is no such detail or more than
            // one.
            var idField = dataItem.Detail.Single(i => i.Name == "id");
            LVID = TConverting.ToInt(idField.Value);

            // Child views are built before the parent row content is filled. Each child uses the
            // same displayFields list as the parent, together with the child-specific field lists.
            foreach (TemplateControlDataListItem childItem in childItems)
            {
                Children.Add(new ExpandableListViewChildItem(context, childItem, 
                                                             displayFields, 
                                                             childDisplayFieldList, childExtraDisplayFieldList,
                                                             popUpUser, statusOptions));
            }

            // The parent row passes null as the third argument, where child rows pass themselves.
            // It also passes 80 as the last argument, where child rows pass 0.
            CommonListViewRoutines.SetRowContent(context, this, null,
                                                 statusOptions,
                                                 ParentDisplayFieldList,
                                                 DataItem, null,
                                                 DisplayFields, null,
                                                 80);

            // The "P" tag lets code holding only a View tell parent rows from child rows, which
            // are tagged "C".
            SetTag(Resource.Id.tag_level, "P");
        }
        #endregion
    }
    #endregion

    #region ExpandableListViewChildItem
    /// <summary>
    /// Row view for one child record. As an IPopUpClicker, it opens a note popup on tap and a
    /// context menu on long tap.
    /// </summary>
    public class ExpandableListViewChildItem : LinearLayout, IPopUpClicker
    {
        #region Properties
        #region LVID
        private int m_lvid;
        public int LVID
        {
            get { return m_lvid; }
            set { m_lvid = value; }
        }
        #endregion

        #region ChildItem
        private TemplateControlDataListItem m_childItem;
        public TemplateControlDataListItem ChildItem
        {
            get { return m_childItem; }
            set { m_childItem = value; }
        }
        #endregion

        #region DisplayFields
        private List<CColumnHeaderDisplayField> m_displayFields;
        public List<CColumnHeaderDisplayField> DisplayFields
        {
            get { return m_displayFields; }
            set { m_displayFields = value; }
        }
        #endregion

        #region ChildDisplayFieldList
        private AndroidDisplayFieldList m_childDisplayFieldList;
        public AndroidDisplayFieldList ChildDisplayFieldList
        {
            get { return m_childDisplayFieldList; }
            set { m_childDisplayFieldList = value; }
        }
        #endregion

        #region ChildExtraDisplayFieldList
        private AndroidDisplayFieldList m_childExtraDisplayFieldList;
        public AndroidDisplayFieldList ChildExtraDisplayFieldList
        {
            get { return m_childExtraDisplayFieldList; }
            set { m_childExtraDisplayFieldList = value; }
        }
        #endregion

        #region PopUpUser
        private IPopUpUser m_popUpUser;
        public IPopUpUser PopUpUser
        {
            get { return m_popUpUser; }
            set { m_popUpUser = value; }
        }
        #endregion
        #endregion

        #region Member Variables
        /// <summary>
        /// m_context is kept for DisplayContextMenu, which casts it to ConnectAdvancedListView.
        /// m_popUp holds the open note popup, and is null when none is shown.
        /// </summary>
        Context m_context;
        private PopupWindow m_popUp = null;
        #endregion

        #region ExpandableListViewChildItem (constructor)
        public ExpandableListViewChildItem(Context context, TemplateControlDataListItem childItem,
                                           List<CColumnHeaderDisplayField> displayFields,
                                           AndroidDisplayFieldList childDisplayFieldList,
                                           AndroidDisplayFieldList childExtraDisplayFieldList,
                                           IPopUpUser popUpUser, StatusDisplayOptions statusOptions)
                                           : base(context)
        {
            m_context = context;

            ChildItem = childItem;
            DisplayFields = displayFields;
            ChildDisplayFieldList = childDisplayFieldList;
            ChildExtraDisplayFieldList = childExtraDisplayFieldList;
            PopUpUser = popUpUser;

            // The row passes itself as the third argument, where the parent row passes null.
            // SetRowContent runs before LVID is assigned below, so LVID is still 0 during this
            // call.
            CommonListViewRoutines.SetRowContent(context, this, this,
                                                 statusOptions,
                                                 childDisplayFieldList,
                                                 childItem, null,
                                                 displayFields, null, 0);

            // The "C" tag marks this view as a child row, as opposed to the "P" tag on parent
            // rows.
            SetTag(Resource.Id.tag_level, "C");

            // This is an exact, case-sensitive match on "id". Single throws if there is no such
            // detail or more than one.
            var idField = childItem.Detail.Single(i => i.Name == "id");
            LVID = TConverting.ToInt(idField.Value);
        }
        #endregion

        #region TextView_Click
        /// <summary>
        /// Tap handler: every tap opens the note popup for this child record.
        /// </summary>
        public void tView_Click(object sender, EventArgs e)
        {
            DisplayNote();
        }
        #endregion

        #region DisplayNote
        private void DisplayNote()
        {
            // Casts the view's Context to Activity, so this throws InvalidCastException if the row
            // was built with any other kind of context. The returned popup is stored so
            // PopUpClick, passed here as the callback, can dismiss it later.
            m_popUp = CommonListViewRoutines.DisplayNote((Android.App.Activity)Context, PopUpUser, this, this, PopUpClick,
                                                         ChildExtraDisplayFieldList, ChildItem);
        }
        #endregion

        #region PopUpClick
        /// <summary>
        /// Callback for the note popup. It clears the shared IsPopUpDisplayed flag and dismisses
        /// the stored popup. Any exception is reported through AlertHandler as a PopUpError at
        /// ProcessingError level and is not rethrown.
        /// </summary>
        private void PopUpClick(object sender, EventArgs e)
        {
            try
            {
                // PopUpUser may be null, since it comes from the caller unchecked, so the flag is
                // only reset when a user exists.
                if (PopUpUser != null)
                {
                    PopUpUser.IsPopUpDisplayed = false;
                }

                if (m_popUp != null)
                {
                    m_popUp.Dismiss();
                    // Clearing the reference means a repeated click cannot call Dismiss again on
                    // the same window. After that, a further call only resets the flag.
                    m_popUp = null;
                }
            }
            catch (Exception ex)
            {
                Aldator.Connect.Common.AlertHandler.SendAlert((int)Aldator.Connect.Common.AlertCategory.PopUpError,
                                                   "A problem occurred runnning PopUpClick in ExpandableListViewChildItem.",
                                                   ex,
                                                   (int)Aldator.Connect.Common.AlertLevel.ProcessingError);
            }
        }
        #endregion

        #region TextView_LongClick
        /// <summary>
        /// This is an explicit interface implementation, so it can only be called through an
        /// IPopUpClicker reference, not through the class itself.
        /// </summary>
        void IPopUpClicker.tView_LongClick(object sender, View.LongClickEventArgs e)
        {
            DisplayContextMenu();
        }
        #endregion

        #region DisplayContextMenu
        private void DisplayContextMenu()
        {
            // The context given to the constructor must be a ConnectAdvancedListView, or this cast
            // throws InvalidCastException. The view then receives this row, so the menu can act on
            // this row's record and LVID.
            ConnectAdvancedListView view = ((ConnectAdvancedListView)m_context);
            view.DisplayContextMenu(this);
        }
        #endregion
    }
    #endregion
}
