/*
 * Lists the past days that still have timesheet events not yet sent, and opens the chosen day in
 * DailyRecordEventsListView. The list is rebuilt in OnResume, so a day sent from that screen drops
 * out when the user comes back. When no day is left, a toast is shown and the activity closes.
 * m_days holds the dates in the same order as the list rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.Timesheets;
using Aldator.ConnectMobile4.Daily_Records.Events;
using Aldator.ConnectMobile4.Support;

namespace Aldator.ConnectMobile4.Daily_Records.ChooseDay
{
    /// <summary>
    /// Lists the past days whose daily records (timesheets) have not been sent yet; choosing one
    /// opens that day's records.
    /// </summary>
    [Activity(Label = "Daily Records")]
    public class ChooseDailyRecordDay : BaseListActivity
    {
        /// <summary>
        /// This has the same order as the adapter's rows, so a click position indexes straight into
        /// it.
        /// </summary>
        private List<DateTime> m_days = new List<DateTime>();

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.List_View);
            // The click handler is hooked once here; OnResume only replaces the adapter.
            ListView.ItemClick += ListView_ItemClick;
        }

        protected override void OnResume()
        {
            base.OnResume();

            try
            {
                // This is re-read on every resume, so a day just added to ts_processed is left
                // out.
                m_days = GetDaysToProcess();

                // Nothing is left once the last day has been sent.
                if (m_days.Count == 0)
                {
                    Toast.MakeText(this, "There are no Daily Records to process at the moment.", ToastLength.Long).Show();
                    Finish();
                    return;
                }

                ListAdapter = new ChooseLogDateListViewAdapter(this, m_days);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(7234, "A problem occurred listing the days of the daily records", ex, 3);
            }
        }

        /// <summary>
        /// Days before today with timesheet events that are not in ts_processed, oldest first.
        /// </summary>
        private static List<DateTime> GetDaysToProcess()
        {
            TimesheetEventList events = new TimesheetEventList();
            events.LoadFromDB(false, null, new DateTime());

            List<DateTime> processedDays = TimesheetEventList.GetProcessedDays();
            DateTime today = TConverting.GetCurrentDT().Date;

            // Today's events are excluded by d < today. Example: events on the 3rd, 3rd and 5th
            // plus today, with the 5th processed, give just the 3rd.
            return events.Select(e => e.Time_Day).Distinct().Where(d => d < today && !processedDays.Contains(d)).OrderBy(d => d).ToList();
        }

        private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // This ignores positions outside m_days, such as a click that arrives after the list
            // has changed.
            if (e.Position < 0 || e.Position >= m_days.Count)
            {
                return;
            }

            Intent intent = new Intent();
            intent.SetClass(this, typeof(DailyRecordEventsListView));

            Bundle bundle = new Bundle();
            // The date is passed as yyyy-MM-dd text. DailyRecordEventsListView parses it back with
            // ParseExact in the same format, so both must change together.
            bundle.PutString("day", m_days[e.Position].ToString("yyyy-MM-dd"));
            intent.PutExtras(bundle);

            StartActivity(intent);
        }
    }
}
