/*
 * Holds one row of the jobalerts table in the SQLite system database. OpenFields fills it from a
 * DataRow, and SaveToDatabase writes it back, inserting a new row or updating the one named by
 * AlertID. Alerts sort by AlertDT, with a default date placed last, and both equality and hashing
 * use JobID plus AlertDT. ShowAlert throws NotImplementedException.
 */
using System;
using System.Linq;
using System.Data;
using Aldator.Common;
using Aldator.Common.Exceptions;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.ObjectModel;


namespace Aldator.Connect.JobLibrary.JobData.JobAlerts
{
    public class JobAlert : TConnectAlert, IComparable, IDisposable
    {
        /// <summary>
        /// The finalizer calls Dispose, which has an empty body, so finalization releases nothing.
        /// </summary>
        ~JobAlert()
        {
            Dispose();
        }

        public override void ShowAlert()
        {
            throw new NotImplementedException(@"Showing job alerts is not implemented on Android");
        }

        public JobDetails JobDetails { get; set; }

        public int AlertID { get; set; }
        public int JobID { get; set; }

        public DateTime AlertDT { get; set; }
        public bool IsOverdue
        {
            get
            {
                // Overdue means strictly earlier than the current time from TConverting; an
                // AlertDT equal to that time is not overdue.
                return AlertDT < TConverting.GetCurrentDT();
            }
        }
        private string m_AlertName = "";
        public string AlertName
        {
            get { return m_AlertName; }
            set { m_AlertName = value; }
        }

        public bool AlertSent { get; set; }

        public override string ToString()
        {
            return @"Job Alert - " + JobID.ToString() + @", " + AlertName;
        }

        public void OpenFields(DataRow dRow, JobDetails aJobDetails)
        {
            JobDetails = aJobDetails;

            // Each column is checked for DBNull first, so a null column leaves its property
            // unchanged; on a new object AlertName then stays an empty string.
            if (!(dRow[@"recid"] is DBNull))
            {
                // recid must arrive boxed as a 64-bit integer, because unboxing straight to Int32
                // would throw InvalidCastException; it is then narrowed to Int32.
                AlertID = (Int32)((Int64)dRow[@"recid"]);
            }
            if (!(dRow[@"jobid"] is DBNull))
            {
                JobID = (Int32)dRow[@"jobid"];
            }
            if (!(dRow[@"alertname"] is DBNull))
            {
                AlertName = (String)dRow[@"alertname"];
            }
            if (!(dRow[@"alertdt"] is DBNull))
            {
                AlertDT = (DateTime)dRow[@"alertdt"];
            }

        }
        public void SaveToDatabase()
        {
            // Counting rows with this AlertID decides between the insert branch and the update
            // branch.
            int nExists = DatabaseSQLite.ExecuteScalarInt(TSetupBase.Database.SystemDatabase.ConnectionString,
                                                          @"select count(*) from jobalerts where recid = " + AlertID,
                                                            true,
                                                            ELogLevel.ELLSoftwareError);

            if (nExists == 0)
            {
                string sql;
                // AlertDT is written as text at whole-second precision, so any fractional seconds
                // are lost on save.
                sql = string.Format(@"insert into jobalerts (jobid, alertname, alertdt) values ({0}, '{1}', '{2}')",
                                                                                                        DatabaseSQLite.Sanitize(JobID.ToString()),
                                                                                                        DatabaseSQLite.Sanitize(AlertName),
                                                                                                        AlertDT.ToString("yyyy-MM-dd HH:mm:ss"));

                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql, true, ELogLevel.ELLSoftwareError);
                // The new key is read back as the largest recid in jobalerts, so a later save of
                // this object takes the update branch.
                AlertID = DatabaseSQLite.ExecuteScalarInt(TSetupBase.Database.SystemDatabase.ConnectionString,
                                                          @"select max(recid) from jobalerts",
                                                            true,
                                                            ELogLevel.ELLSoftwareError);
            } else
            {
                string sql;
                sql = string.Format(@"update jobalerts set jobid = {0}, alertname = '{1}', alertdt = '{2}' where recid = {3}",
                                                                                                        DatabaseSQLite.Sanitize(JobID.ToString()),
                                                                                                        DatabaseSQLite.Sanitize(AlertName),
                                                                                                        AlertDT.ToString("yyyy-MM-dd HH:mm:ss"),
                                                                                                        DatabaseSQLite.Sanitize(AlertID.ToString()));
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql, true, ELogLevel.ELLSoftwareError);
            }


        }

        #region "IComparable"
        public int CompareTo(object obj)
        {
            if (obj is JobAlert)
            {
                // A default AlertDT sorts after any set date. For example, default against a set
                // date returns 1, a set date against default returns -1, and two defaults return
                // 0.
                if (AlertDT == default(DateTime))
                {
                    return ((JobAlert)obj).AlertDT == default(DateTime) ? 0 : 1;
                }
                if (((JobAlert)obj).AlertDT == default(DateTime))
                {
                    return -1;
                }
                return AlertDT.CompareTo(((JobAlert)obj).AlertDT);
            }
            else
            {
                // Any argument that is not a JobAlert, null included, throws instead of returning
                // a comparison.
                throw new AldatorBaseException((Int32)ECommonConnectErrors.iCEInvalidCast, @"ICompareable JobAlert invalid object.");
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is JobAlert)
            {
                JobAlert Elem = (JobAlert)obj;

                // AlertID and AlertName are ignored, so two alerts for the same job at the same
                // time are equal. A non-JobAlert argument throws rather than returning false.
                return this.JobID == Elem.JobID && this.AlertDT == Elem.AlertDT;
            }
            else
            {
                throw new TConnectException((int)ECommonConnectErrors.iCEObjectTypeCheckViolation,
                                            @"Equals compared object is not JobAlert.");
            }
        }

        public override int GetHashCode()
        {
            // The hash uses the same two fields as Equals, with the date formatted to whole
            // seconds, so alerts that are equal always share a hash code.
            return (JobID.ToString() + AlertDT.ToString("yyyy-MM-dd HH:mm:ss")).GetHashCode();
        }
        #endregion "IComparable"

        #region "IDisposable"
        public void Dispose()
        {
        }
        #endregion "IDisposable"
    }
}
