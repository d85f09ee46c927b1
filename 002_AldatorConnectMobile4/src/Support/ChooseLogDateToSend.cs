using System;
using Android.App;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using Aldator.Connect.Common.Support;
using Android.Content;
using Aldator.Common;

namespace Aldator.ConnectMobile4.Support
{
    /// <summary>
    /// With the debug button pressed, this activity allows user to choose which log to send
    /// </summary>
    [Activity(Label = "Please choose day:")]
    public class ChooseLogDateToSend : BaseListActivity
    {
        private List<DateTime> m_dates;
        private DateTime m_chosenDate;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            this.SetContentView(Resource.Layout.List_View);

            m_dates                     = SendLogManagerBase.GetDatesForWhichLogExists();

            ListAdapter                 = new ChooseLogDateListViewAdapter(this, m_dates);
            ListView.ItemClick          += ListView_ItemClick;
        }

        // User has picked a date from the list
        private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Guards against a position outside the date list before indexing it.
            if (e.Position < 0 || e.Position > (m_dates.Count - 1))
            {
                return;
            }
            // Kept in a field because the dialog callback has no other way to get the chosen date.
            m_chosenDate                = m_dates[e.Position];
            AndroidDialogBox.ShowDialogBox(this, "Send Log?", "Send the log for " + m_chosenDate.ToString("dd/MM/yyyy") + "?", "Yes", "No", UserChoseToSendLog);
        }

        // User has chosen a date to send the log for 
        private void UserChoseToSendLog(object sender, DialogClickEventArgs e)
        {
            var sendLogManager          = new SendLogManager();
            sendLogManager.SendLog(m_chosenDate);
        }
    } 
}
