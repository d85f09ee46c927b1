/*
 * Writes and reads the events archive kept in the system SQLite database. AddItem fills an
 * EventsArchiveItem and saves it, GetAllItems reads every row back through FromRow, and
 * RemoveOldEvents deletes rows older than a configured number of days. The two GetJobDescription
 * overloads build the short text a job event carries, one from a Job and one from TravelEventArgs.
 */
using System;
using System.Data;
using System.Text;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;

namespace Aldator.Connect.JobLibrary.EventsArchive
{
	public static class EventsArchiveManager
	{
		public static EventsArchiveItem AddItem(EventsArchiveEventType eventType, string aEvent, string description = "", string extraData = "", DateTime? dt = null)
		{
			
			DateTime dt2 = (dt.HasValue == true) ? dt.Value : TConverting.GetCurrentDT();

			EventsArchiveItem ts = new EventsArchiveItem();
			ts.Description = description;
			ts.Event = aEvent;
			ts.EventType = eventType;
			ts.ExtraData = extraData;
            ts.DT = dt2;
			// The item is returned even if saving failed, because SaveToDB reports errors through
			// AlertHandler and does not throw.
			ts.SaveToDB();

            return ts;
		}

        public static EventsArchiveItemList GetAllItems()
        {
            EventsArchiveItemList list = new EventsArchiveItemList();

            // There is no ORDER BY, so row order is whatever SQLite returns. A row that FromRow
            // cannot parse throws out of GetAllItems.
            DataTable tb = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT * FROM events_archive");
            foreach (DataRow row in tb.Rows)
            {
                list.Add(EventsArchiveItem.FromRow(row));
            }

            return list;
        }

        /// <summary>
        /// Example: an empty DisplayJobType, Template "Service", JobNumber "42" and JobTitle
        /// "Boiler" give "Service 42, Boiler". A null or empty number or title is skipped along
        /// with its separator.
        /// </summary>
        public static string GetJobDescription(Job job)
        {
            StringBuilder sb = new StringBuilder();

            if ((job.DisplayJobType != null) && (job.DisplayJobType != ""))
                sb.Append(job.DisplayJobType);
            else
                sb.Append(job.Template);

            if ((job.JobNumber != null) && (job.JobNumber != ""))
                sb.Append(" " + job.JobNumber);

            if ((job.JobTitle != null) && (job.JobTitle != ""))
                sb.Append(", " + job.JobTitle);

            return sb.ToString();
        }

        public static string GetJobDescription(TravelEventArgs args)
        {
            StringBuilder sb = new StringBuilder();

            if ((args.DisplayJobType != null) && (args.DisplayJobType != ""))
                sb.Append(args.DisplayJobType);
            else
                sb.Append(args.Template);

            // ForeignRef takes the place that JobNumber has in the Job overload.
            if ((args.ForeignRef != null) && (args.ForeignRef != ""))
                sb.Append(" " + args.ForeignRef);

            if ((args.JobTitle != null) && (args.JobTitle != ""))
                sb.Append(", " + args.JobTitle);

            return sb.ToString();
        }

        public static void RemoveOldEvents()
        {
            try
            {
                int noDaysToKeepData = Settings.GetSettings("RemoveOldEvents").GetSettingValueInt("NoDaysToKeepEventsLogData", 28);

                DateTime date;

                date = TConverting.GetCurrentDT();
                date = date.AddDays(-noDaysToKeepData);
                // With the default of 28 days, the cutoff is midnight 28 days before today, so
                // events from that whole day onward are kept.
                date = date.Date;

                string sql = @"DELETE FROM events_archive WHERE dt < '" + DatabaseSQLite.Sanitize(date) + "';";
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6782, "A problem occurred removing the old events archive data", ex, 2);
            }
        }
    }
}
