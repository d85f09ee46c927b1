using System;
using Aldator.Common;
using Aldator.Connect.Common;

namespace Aldator.Connect.JobLibrary.JobData
{
    /// <summary>
    /// Ids of jobs created on the handheld. They are below -1, so they never meet a server job id
    /// (see Job.IsHandHeldCreated) nor -1, CurrentJobManager's no-current-job value, and the server
    /// knows such a job as "TMP" and the number.
    /// </summary>
    public static class IDManager
    {
        private const string SYSDIR_TEMPJOBID_NAME = "job.tempjobid.last";
        private const string TEMP_JOBID_PREFIX = "TMP";

        /// <summary>
        /// A new id below -1 and below every temporary id handed out before and every one still in
        /// the jobs table.
        /// </summary>
        public static int CreateTempJobID()
        {
            int lastIssued = TConverting.ToInt(SysDirManager.GetSysDirValue(SYSDIR_TEMPJOBID_NAME, "0"), 0);
            int lowestInDatabase = DatabaseSQLite.ExecuteScalarInt(TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT MIN(id) FROM jobs WHERE id < 0");
            int newID = Math.Min(Math.Min(lastIssued, lowestInDatabase), -1) - 1;
            SysDirManager.SaveSysdirValue(SYSDIR_TEMPJOBID_NAME, newID.ToString());
            Log.WriteLog("Created temporary job id [" + newID + "]", ELogType.Info);
            return newID;
        }

        /// <summary>
        /// The id the server knows the job by: the number itself, or "TMP" and the number for a
        /// job created on the handheld (-3 gives "TMP3").
        /// </summary>
        public static string GetJobIDForServer(int aJobID)
        {
            if (aJobID < 0)
            {
                return TEMP_JOBID_PREFIX + (-aJobID).ToString();
            }
            return aJobID.ToString();
        }
    }
}
