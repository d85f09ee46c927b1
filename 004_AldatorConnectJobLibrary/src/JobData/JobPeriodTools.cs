using System;
using Aldator.Common;
using Aldator.Connect.Common;

namespace Aldator.Connect.JobLibrary.JobData
{
    /// <summary>
    /// Allows us to flag up when the user was actually connect - designed for summary reporting purposes
    /// E.g. The user used the device between 05-03-2018 07:00:00 to /-/-/-/ 12:00:00
    ///      When the user is away from the device, the DateTime and JobID values of these objects are added and we have a way to tell when the user was away.
    /// </summary>
    public static class CurrentJobPeriodDTManager
    {
        /// <summary>
        /// The id and time are stored under separate sysdir keys and read back as one pair by
        /// GetValue.
        /// </summary>
        private const string SYSDIR_JOBPERIOD_ID_NAME = "job.jobperiod.id";
        private const string SYSDIR_JOBPERIOD_DT_NAME = "job.jobperiod.dt";
        public const int SYSDIR_CURRENTJOB_ID_DEFAULT = -1;

        /// <summary>
        /// Resets only the id; the stored time stays, but GetValue ignores it while the id is -1.
        /// </summary>
        public static void SetDefault()
        {
            SysDirManager.SaveSysdirValue(SYSDIR_JOBPERIOD_ID_NAME, ((int)SYSDIR_CURRENTJOB_ID_DEFAULT).ToString());
        }

        public static void SetValue(DateTime dateTime, int jobID)
        {
            SysDirManager.SaveSysdirValue(SYSDIR_JOBPERIOD_ID_NAME, jobID.ToString());
            // Stored with culture-dependent DateTime.ToString, so it has to be read back in a
            // compatible culture.
            SysDirManager.SaveSysdirValue(SYSDIR_JOBPERIOD_DT_NAME, dateTime.ToString());
        }

        public static CurrentJobPeriodContainer GetValue()
        {
            CurrentJobPeriodContainer temp = new CurrentJobPeriodContainer();

            int num = TConverting.ToInt(SysDirManager.GetSysDirValue(SYSDIR_JOBPERIOD_ID_NAME, ((int)SYSDIR_CURRENTJOB_ID_DEFAULT).ToString()));
            temp.JobID = num;

            // DT is read only for a non-default id; otherwise it stays at default(DateTime).
            if (num != SYSDIR_CURRENTJOB_ID_DEFAULT)
            {
                string sDate = SysDirManager.GetSysDirValue(SYSDIR_JOBPERIOD_DT_NAME, default(DateTime).ToString());
                temp.DT = TConverting.ToDateTime(sDate);
            }


            return temp;
        }

    }

    /// <summary>
    /// IsDefault is true only for JobID -1, meaning no job period is recorded.
    /// </summary>
    public class CurrentJobPeriodContainer
    {
        public int JobID { get; set; }
        public DateTime DT { get; set; }
        public bool IsDefault
        {
            get
            {
                return JobID == -1;
            }
        }
    }
}
