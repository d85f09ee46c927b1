/*
 * Turns one day's stored timesheet events into costed periods, shows them with a total, lets the
 * user add periods, and sends the day. OnCreate reads the day from the "day" extra and builds
 * m_periods through GetPeriodsForDay. OnActivityResult inserts the periods the user adds into
 * m_periods. UserChoseToSend hands m_periods to SendingTimesheetDone and records the day in
 * ts_processed, which ChooseDailyRecordDay checks. ShowPeriods redraws the list from m_periods
 * after each change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.LabourRates;
using Aldator.Connect.JobLibrary.Timesheets;

namespace Aldator.ConnectMobile4.Daily_Records.Events
{
    /// <summary>
    /// One day's daily record: the day's timesheet events turned into periods (each running from
    /// one event to the next, costed at the travel, work or other labour rate), and "Send", which
    /// sends them to the server and marks the day as processed.
    /// </summary>
    [Activity(Label = "Daily Record")]
    public class DailyRecordEventsListView : BaseListActivity
    {
        /// <summary>
        /// This request code ties the AddPeriod result to this screen in OnActivityResult.
        /// </summary>
        private const int ADD_PERIOD_REQUEST = 1;

        private DateTime m_day;
        private TimesheetPeriodList m_periods;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            try
            {
                SetContentView(Resource.Layout.List_View);

                // The extra must be yyyy-MM-dd as ChooseDailyRecordDay writes it. A missing or
                // malformed value throws, and the catch alerts and closes the screen.
                m_day = DateTime.ParseExact(Intent.GetStringExtra("day"), "yyyy-MM-dd", CultureInfo.InvariantCulture);
                // Day 5 of month 3 gives "Daily Record 5 Mar" followed by the year.
                Title = "Daily Record " + m_day.Day.ToString() + " " + GetShortenedMonth(m_day.Month) + " " + m_day.Year.ToString();

                m_periods = GetPeriodsForDay(m_day);
                ShowPeriods();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(7235, "A problem occurred showing the daily record", ex, 3);
                Toast.MakeText(this, "A problem occurred showing the daily record. Please contact support.", ToastLength.Long).Show();
                Finish();
            }
        }

        private void ShowPeriods()
        {
            List<string> lines = new List<string>();
            foreach (TimesheetPeriod period in m_periods)
            {
                // Each row shows the start and end in HH:mm, the rate description (blank when
                // there is no rate), the reference and the entered time.
                lines.Add(period.DtStart.ToString("HH:mm") + " - " + period.DtEnd.ToString("HH:mm") + "  " +
                    (period.Labour == null ? "" : period.Labour.Description) + "  " + period.Reference + "  " + FormatTimeSpan(period.Entered));
            }
            // The total is an extra last row, so the adapter has one more row than m_periods.
            lines.Add("Total " + FormatTimeSpan(m_periods.GetTotalEntered()));

            ListAdapter = new ArrayAdapter<string>(this, Resource.Layout.support_spinner_item, lines);
        }

        /// <summary>
        /// Three-letter month name, e.g. 12 gives "Dec".
        /// </summary>
        public static string GetShortenedMonth(int month)
        {
            // The culture is fixed to en-GB, so the month name does not follow the device
            // language.
            return CultureInfo.GetCultureInfo("en-GB").DateTimeFormat.GetAbbreviatedMonthName(month);
        }

        private static string FormatTimeSpan(TimeSpan timeSpan)
        {
            // Whole TotalHours keeps lengths past a day from wrapping. 90 minutes gives "1:30",
            // and 26 h 5 min gives "26:05".
            return ((int)timeSpan.TotalHours).ToString() + ":" + timeSpan.Minutes.ToString("00");
        }

        /// <summary>
        /// A period runs from each event to the next. Travelling to a job or home is travel time,
        /// time after arriving at a job is work, and a period ending in a job close takes the rate
        /// the job library gives it; any other time is at the other rate. Time after logging out
        /// or arriving home is not worked time.
        /// </summary>
        private static TimesheetPeriodList GetPeriodsForDay(DateTime day)
        {
            TimesheetEventList events = new TimesheetEventList();
            events.LoadFromDB(true, null, day);

            TimesheetPeriodList periods = new TimesheetPeriodList();
            periods.DayOfTimesheet = day;

            LabourRateList rates = LabourRateList.LabourRates;

            // Each event is paired with the one before it, in the order LoadFromDB returns them;
            // fewer than two events give no periods. Example: 08:00 JobStartTraveling, 08:30
            // JobArrived, 10:00 HomeStartTravelling and 10:40 HomeArrived give 08:00–08:30 travel,
            // 08:30–10:00 work and 10:00–10:40 travel.
            for (int i = 1; i < events.Count; i++)
            {
                TimesheetEvent start = events[i - 1];
                TimesheetEvent end = events[i];

                // No period starts at ApplicationClosed or HomeArrived, so the gap up to the next
                // event is not listed.
                if (start.EventType == ETimesheetEvent.ApplicationClosed || start.EventType == ETimesheetEvent.HomeArrived)
                {
                    continue;
                }

                TimesheetPeriod period;
                if (end.EventType == ETimesheetEvent.JobClosed)
                {
                    // The job library builds this period from the whole event list and the index.
                    // Only the source event, start, end and entered value are set for it below.
                    period = TimesheetPeriod.CreateTimesheetPeriodForJobClosedEvent(events, i);
                }
                else
                {
                    period = new TimesheetPeriod();
                    period.Reference = start.Reference;
                    period.JobID = start.JobID;
                    period.ForeignRef = start.ForeignRef;

                    switch (start.EventType)
                    {
                        case ETimesheetEvent.JobStartTraveling:
                        case ETimesheetEvent.HomeStartTravelling:
                            period.Labour = rates.StandardTravel;
                            break;
                        case ETimesheetEvent.JobArrived:
                            period.Labour = rates.StandardWork;
                            break;
                        case ETimesheetEvent.AvailabilityStart:
                            period.IsAvailability = true;
                            period.AvailabilityId = start.AvailabilityId;
                            period.Labour = LabourRate.GetOtherLabourRate();
                            break;
                        default:
                            period.Labour = LabourRate.GetOtherLabourRate();
                            break;
                    }
                }

                // These apply to both branches, so the times always come from the paired events.
                period.SourceEvent = start;
                period.DtStart = start.Time;
                period.DtEnd = end.Time;
                period.CalculateEnteredValue();
                periods.Add(period);
            }

            return periods;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            menu.Add("Add Period");
            // OnMenuItemSelected matches the items by title, so these texts must stay the same in
            // both places.
            menu.Add("Send").SetShowAsAction(ShowAsAction.Always);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            if (item.TitleFormatted.ToString() == "Add Period")
            {
                Intent intent = new Intent();
                intent.SetClass(this, typeof(AddPeriod.AddPeriod));
                StartActivityForResult(intent, ADD_PERIOD_REQUEST);
                return true;
            }

            if (item.TitleFormatted.ToString() == "Send")
            {
                string error;
                // The check runs before the confirm dialog; when it fails, the error is shown and
                // nothing is sent.
                if (!TimesheetPeriod.AreLabourratesValid(out error))
                {
                    MessageBox.Show(error, "Cannot send", this);
                }
                else
                {
                    // Sending happens only in UserChoseToSend, the callback given to this dialog.
                    AndroidDialogBox.ShowDialogBox(this, "Send Daily Record", "Send the daily record for " + m_day.ToString("dd/MM/yyyy") + "?", "Yes", "No", UserChoseToSend);
                }
                return true;
            }

            return base.OnMenuItemSelected(featureId, item);
        }

        /// <summary>
        /// AddPeriod returns the rate id, the description, the start (HH:mm on this day) and the
        /// length (H:MM) of a period the user worked but no event recorded.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Other requests, a cancelled AddPeriod and a missing result are ignored.
            if (requestCode != ADD_PERIOD_REQUEST || resultCode != Result.Ok || data == null)
            {
                return;
            }

            try
            {
                // A length of "1:45" splits into 1 and 45; a value without ':' throws and is
                // alerted by the catch below.
                string[] length = data.GetStringExtra("length").Split(':');

                TimesheetPeriod period = new TimesheetPeriod();
                period.IsUserAdded = true;
                // The rate id is -1 when the extra is absent.
                period.Labour = LabourRate.LoadFromDatabase(data.GetIntExtra("rateid", -1));
                period.Reference = data.GetStringExtra("description");
                // The start is the day's midnight plus the hh:mm value: "09:15" with length "1:45"
                // gives 09:15–11:00.
                period.DtStart = m_day.Date + TimeSpan.ParseExact(data.GetStringExtra("periodStart"), "hh\\:mm", CultureInfo.InvariantCulture);
                period.DtEnd = period.DtStart + new TimeSpan(TConverting.ToInt(length[0]), TConverting.ToInt(length[1]), 0);
                period.CalculateEnteredValue();

                // The period is put at the position GetInsertionPoint gives rather than appended,
                // then the list is redrawn.
                m_periods.Insert(m_periods.GetInsertionPoint(period), period);
                ShowPeriods();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(7300, "A problem occurred adding a period to the daily record", ex, 3);
            }
        }

        private void UserChoseToSend(object sender, DialogClickEventArgs e)
        {
            try
            {
                // Sending comes first, so if it throws, the day is not written to ts_processed and
                // stays offered.
                new SendingTimesheetDone(m_periods).SendToServer();

                // The day is not offered again once it has been sent.
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("@day", m_day.Date);
                // Once this row exists, GetDaysToProcess in ChooseDailyRecordDay leaves the day
                // out.
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "INSERT INTO ts_processed (day) VALUES (@day)", parameters);

                Log.WriteLog("Daily record for [" + m_day.ToString("yyyy-MM-dd") + "] sent", ELogType.Info);
                Toast.MakeText(this, "Daily record sent", ToastLength.Long).Show();
                // This returns to the day list, whose OnResume rebuilds it without this day.
                Finish();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(7236, "A problem occurred sending the daily record", ex, 3);
                Toast.MakeText(this, "A problem occurred sending the daily record. Please contact support.", ToastLength.Long).Show();
            }
        }
    }
}
