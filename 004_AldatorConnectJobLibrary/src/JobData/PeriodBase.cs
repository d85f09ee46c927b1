using System;

namespace Aldator.Connect.JobLibrary.JobData
{
    /// <summary>
    /// A scheduled visit: when it starts and how many minutes it lasts. JobPeriod (job XML) and
    /// JobDetailPeriod (jobperiods table) build on it.
    /// </summary>
    public abstract class PeriodBase
    {
        public DateTime ScheduledDT { get; set; }

        /// <summary>
        /// Minutes.
        /// </summary>
        public int Duration { get; set; }

        protected PeriodBase()
        {
            ScheduledDT = new DateTime();
            Duration = 0;
        }
    }
}
