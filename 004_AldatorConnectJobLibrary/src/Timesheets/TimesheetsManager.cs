using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.LabourRates;

namespace Aldator.Connect.JobLibrary.Timesheets
{
    /// <summary>
    /// Records the timesheet events (ts_events) the daily records are built from, and tells
    /// whether any past day still waits to be processed (not in ts_processed).
    /// </summary>
    public static class TimesheetsManager
    {
        /// <summary>
        /// Sysdir key of the last day whose daily records were processed; days up to it are not
        /// offered again.
        /// </summary>
        private const string SYSDIR_DTLASTPROCESSED_NAME = "timesheets.dtlastprocessed";

        /// <summary>
        /// Brings the labour rates the timesheet periods are costed with from the server into the
        /// labourrates table, then loads them.
        /// </summary>
        public static void Initialize(bool aDoLogIn)
        {
            try
            {
                if (!TimesheetSettings.UseTimesheets)
                    return;

                DataTable serverRates = DBQuery.GetTableFromTheServer("SELECT id, analysisa, analysisb, analysisc, description, standardtype, mode, updateddt FROM labourrates", "connect", "Labour rates");
                if (serverRates != null && serverRates.Rows.Count > 0)
                {
                    LabourRateList.LoadLabourRatesFromDataTable(serverRates).SaveToSystemDatabase();
                }

                LabourRateList rates = LabourRateList.LabourRates;
                Log.WriteLog("Timesheets initialised (" + (aDoLogIn ? "log in" : "restart") + "), [" + rates.Count + "] labour rates", ELogType.Info);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(7111, "A problem occurred initialising the timesheets", ex, 3);
            }
        }

        /// <summary>
        /// Saves a new event, when timesheets are in use. A failure raises the caller's alert code.
        /// </summary>
        public static void AppendNew(TimesheetEvent aEvent, int aAlertCode)
        {
            try
            {
                if (!TimesheetSettings.UseTimesheets)
                    return;

                aEvent.SaveToDB();
                Log.WriteLog("Timesheet event added: " + aEvent.ToString(), ELogType.Info);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(aAlertCode, "A problem occurred adding the timesheet event [" + aEvent.ToString() + "]", ex, 3);
            }
        }

        /// <summary>
        /// True when an event lies on a day before today that is after the last processed day and
        /// is not yet in ts_processed.
        /// </summary>
        public static bool AreThereTimesheetsToDisplay()
        {
            try
            {
                if (!TimesheetSettings.UseTimesheets)
                    return false;

                TimesheetEventList events = new TimesheetEventList();
                events.LoadFromDB(false, null, new DateTime());
                events.ClearDataBeforeGivenDay(DTLastProcessed.Date.AddDays(1));

                List<DateTime> processedDays = TimesheetEventList.GetProcessedDays();
                DateTime today = TConverting.GetCurrentDT().Date;
                return events.Any(e => e.Time_Day < today && !processedDays.Contains(e.Time_Day));
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(7112, "A problem occurred checking for daily records to process", ex, 3);
            }
            return false;
        }

        private static DateTime DTLastProcessed
        {
            get { return TConverting.ToDateTime(SysDirManager.GetSysDirValue(SYSDIR_DTLASTPROCESSED_NAME, ""), default(DateTime)); }
            set { SysDirManager.SaveSysdirValue(SYSDIR_DTLASTPROCESSED_NAME, value.ToString("yyyy-MM-ddTHH:mm:ss")); }
        }

        /// <summary>
        /// Forgets the last processed day, so every unprocessed day is offered again.
        /// </summary>
        public static void ResetDTLastProcessed()
        {
            DTLastProcessed = default(DateTime);
        }
    }
}
