/*
 * Shows one list row as a LinearLayout, keeps that row's data item and field lists in properties,
 * and hands content building to CommonListViewRoutines.SetRowContent. Click handling opens a note
 * popup through CommonListViewRoutines.DisplayNote and keeps the returned window in m_popUp.
 * PopUpClick later dismisses it and clears the IPopUpUser's IsPopUpDisplayed flag. Long clicks are
 * forwarded to the same IPopUpUser.
 */
using System.Collections.Generic;
using Android.Views;
using Android.Content;
using Android.Widget;
using Android.Graphics;
using Aldator.Connect.Common;
using Aldator.Common;

using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.Connect.JobLibrary.JobData;
using Android.Support.V4.Content;

namespace Aldator.ConnectMobile4.Templates.ListViews
{
    public class ListViewItem : LinearLayout, IPopUpClicker
    {
        private List<CColumnHeaderDisplayField> m_displayFields;
        private List<TemplateListView.CPopupField> m_popUpFields;
        private TemplateControlDataListItem m_dataItem;
        private AndroidDisplayFieldList m_displayFieldList;
        private AndroidDisplayFieldList m_extraFieldList;

        private IPopUpUser m_popUpUser;

        /// <summary>
        /// Holds the open note popup between DisplayNote and PopUpClick, and is null when none is
        /// open.
        /// </summary>
        private PopupWindow m_popUp;

        public ListViewItem(Context context, AndroidDisplayFieldList displayFieldList, AndroidDisplayFieldList extraFieldList, List<CColumnHeaderDisplayField> displayFields, List<TemplateListView.CPopupField> popUpFields, TemplateControlDataListItem dataItem, StatusDisplayOptions statusOptions, IPopUpUser popUpUser) : base(context)
        {                    
            DataItem = dataItem;
            DisplayFieldList = displayFieldList;
            ExtraFieldList = extraFieldList;
            PopUpUser = popUpUser;
            DisplayFields = displayFields;
            PopUpFields = popUpFields;
            // SetRowContent receives the same values as arguments, and the row itself is passed in
            // two argument positions.
            CommonListViewRoutines.SetRowContent(context, this, this, statusOptions, displayFieldList, dataItem, popUpFields, displayFields, extraFieldList);
        }

        #region Properties       
        private List<CColumnHeaderDisplayField> DisplayFields
        {
            get
            {
                return m_displayFields;
            }
            set
            {
                m_displayFields = value;
            }
        }

        public List<TemplateListView.CPopupField> PopUpFields
        {
            get
            {
                return m_popUpFields;
            }
            set
            {
                m_popUpFields = value;
            }
        }

        public TemplateControlDataListItem DataItem
        {
            get
            {
                return m_dataItem;
            }
            set
            {
                m_dataItem = value;
            }
        }

        public AndroidDisplayFieldList DisplayFieldList
        {
            get
            {
                return m_displayFieldList;
            }
            set
            {
                m_displayFieldList = value;
            }
        }

        public AndroidDisplayFieldList ExtraFieldList
        {
            get
            {
                return m_extraFieldList;
            }
            set
            {
                m_extraFieldList = value;
            }
        }

        public IPopUpUser PopUpUser
        {
            get
            {
                return m_popUpUser;
            }
            set
            {
                m_popUpUser = value;
            }
        }
        #endregion

        #region event handlers
        /// <summary>
        /// Any exception from opening the note is reported as an error alert instead of escaping
        /// the click handler.
        /// </summary>
        public void tView_Click(object sender, System.EventArgs e)
        {
            try
            {
                DisplayNote();
            }
            catch (System.Exception ex)
            {
                Connect.Common.AlertHandler.SendAlert(6631, "A problem occurred in ListViewItem.tView_Click", ex, (int)EAlertType.Error);
            }
        }


        private void DisplayNote()
        {
            // Context is cast to Activity, so a row created with a non-Activity context throws
            // here. tView_Click catches that exception.
            m_popUp = CommonListViewRoutines.DisplayNote((Android.App.Activity)Context, PopUpUser, this, this, PopUpClick, ExtraFieldList, DataItem);
        }

        /// <summary>
        /// Clears the user's popup flag first, then dismisses the popup. Setting m_popUp to null
        /// stops a repeated click from dismissing the same window twice.
        /// </summary>
        private void PopUpClick(object sender, System.EventArgs e)
        {
            if (PopUpUser != null)
            {
                PopUpUser.IsPopUpDisplayed = false;
            }
            if (m_popUp != null)
            {
                m_popUp.Dismiss();
                m_popUp = null;
            }
        }

        public void tView_LongClick(object sender, View.LongClickEventArgs e)
        {
            // Only a View sender is forwarded; the long click is ignored for any other sender.
            if (sender is View)
            {
                PopUpUser.LongClickDetected((View)sender);
            }

        }


        #endregion
    }
}
