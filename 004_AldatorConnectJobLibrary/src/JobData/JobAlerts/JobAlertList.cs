using Aldator.Common;
using Aldator.Connect.Common;

namespace Aldator.Connect.JobLibrary.JobData.JobAlerts
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// List to hold our JobAlert objects
    /// </summary>
    public class JobAlertList : List<JobAlert>
    {
        /// <summary>
        /// The default constructor.
        /// </summary>
        public JobAlertList()
        {
        }

        /// <summary>
        /// Constructor taking a seed of objects.
        /// </summary>
        /// <param name="seed">Collection of objects to add.</param>
        public JobAlertList(IEnumerable<JobAlert> seed)
            : base(seed)
        {
        }

        /// <summary>
        /// Overrides the ToString method to output all our items.
        /// </summary>
        /// <returns>String containing all our items.</returns>
        public override string ToString()
        {
            // Items are joined with Environment.NewLine and no separator follows the last one, so
            // an empty list gives an empty string and a one-item list gives just that item's text.
            StringBuilder s = new StringBuilder();
            for (int i = 0; i < this.Count; i++)
            {
                s.Append(this[i]);

                if (i != this.Count - 1)
                {
                    s.Append(Environment.NewLine);
                }
            }

            return s.ToString();
        }

        /// <summary>
        /// Deletes every row in the jobalerts table, but this in-memory list is left as it is.
        /// </summary>
        public void ClearDatabase()
        {
            string sql = string.Format("delete from jobalerts");
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql, true, ELogLevel.Error);
        }

        /// <summary>
        /// Goes through the job alerts, verifying it exists the jobs list
        /// </summary>
        public void VerifyExistence()
        {
            if (this.Count > 0)
            {
                int a = 0;
                // The index moves forward only when an item is kept. After RemoveAt the next item
                // shifts into slot a and has to be checked there, so a for loop with a++ would
                // skip it.
                while (a <= this.Count - 1)
                {
                    if (JobList.JobExists(this[a].JobID) == false)
                    {
                        // Alerts whose job is no longer in the job list are taken out of this list
                        // in place.
                        this.RemoveAt(a);
                    }
                    else
                    {
                        a++;
                    }
                }
            }
        }
    }
}
