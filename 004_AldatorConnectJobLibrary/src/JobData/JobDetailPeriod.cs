/*
 * Holds one scheduled slot of a job and the list type that gathers a job's slots. Slots are read
 * from jobperiods rows through OpenFields and written back one row each by SaveJobDetailPeriod,
 * after ClearJobDetailPeriods has emptied the job's rows. CompareTo orders slots by start, and
 * JobDetailPeriodList.GetEarliestJobPeriod picks the first one, which JobDetails uses to order
 * whole jobs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Aldator.Common;
using Aldator.Connect.Common;

namespace Aldator.Connect.JobLibrary.JobData
{
    /// <summary>
    /// One row of the jobperiods table (jobid, scheduleddt, duration, finished), tied to the
    /// JobDetails of its job once the job list is loaded.
    /// </summary>
    public class JobDetailPeriod : PeriodBase, IComparable
    {
        public int JobID { get; set; }

        public JobDetails JobDetails { get; set; }

        public bool Finished { get; set; }

        public DateTime ScheduledEnd
        {
            // Duration counts minutes: a start of 09:30 with Duration 45 ends at 10:15.
            get { return ScheduledDT.AddMinutes(Duration); }
        }

        public JobDetailPeriod()
        {
            JobID = 0;
            Finished = false;
        }

        public void OpenFields(DataRow aRow)
        {
            JobID = DatabaseSQLite.LoadIntegerFromField(aRow, "jobid", 0);
            ScheduledDT = DatabaseSQLite.LoadDateTimeFromField(aRow, "scheduleddt");
            Duration = DatabaseSQLite.LoadIntegerFromField(aRow, "duration", 0);
            // The column holds "Y" or "N", as SaveJobDetailPeriod writes it; a missing value reads
            // as false.
            Finished = DatabaseSQLite.LoadBoolFromField(aRow, "finished", false);
        }

        public void SaveJobDetailPeriod()
        {
            try
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("@jobid", JobID);
                // Stored as text with seconds and no fractions, which OpenFields reads back
                // through LoadDateTimeFromField.
                parameters.Add("@scheduleddt", ScheduledDT.ToString("yyyy-MM-dd HH:mm:ss"));
                parameters.Add("@duration", Duration);
                parameters.Add("@finished", Finished ? "Y" : "N");
                // Always an insert, never an update, so saving the same period twice without
                // ClearJobDetailPeriods in between leaves two rows; JobDetails.SaveToDatabase
                // clears first.
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
                    "INSERT INTO jobperiods (jobid, scheduleddt, duration, finished) VALUES (@jobid, @scheduleddt, @duration, @finished)",
                    parameters);
            }
            catch (Exception ex)
            {
                // The failure stops here: the caller carries on, and the alert is sent at most 3
                // times.
                AlertHandler.SendAlert(7101, "A problem occurred saving a period of job [" + JobID + "]", ex, 3);
            }
        }

        public static void ClearJobDetailPeriods(int aJobID)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@jobid", aJobID);
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
                "DELETE FROM jobperiods WHERE jobid = @jobid", parameters);
        }

        /// <summary>
        /// Periods sort by their start.
        /// </summary>
        public int CompareTo(object obj)
        {
            JobDetailPeriod other = obj as JobDetailPeriod;
            if (other == null)
            {
                // A null or non-period argument counts as earlier, so this period sorts after it.
                return 1;
            }
            return ScheduledDT.CompareTo(other.ScheduledDT);
        }
    }

    public class JobDetailPeriodList : List<JobDetailPeriod>
    {
        /// <summary>
        /// Null when the job has no period.
        /// </summary>
        public JobDetailPeriod GetEarliestJobPeriod()
        {
            JobDetailPeriod earliest = null;
            foreach (JobDetailPeriod period in this)
            {
                // The strict comparison keeps the first of several periods that start at the same
                // time.
                if (earliest == null || period.ScheduledDT < earliest.ScheduledDT)
                {
                    earliest = period;
                }
            }
            return earliest;
        }
    }
}
