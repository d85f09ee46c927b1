/*
 * Looks up a job's jobtype in the jobs table and resolves it to a Template through TemplateList;
 * when no job row has that id, it logs an error and returns null.
 */
using System.Data;
using Aldator.Common;
using Aldator.Connect.Common;

namespace Aldator.Connect.JobLibrary.JobData
{
    public static class CommonJobFuncs
    {       
        #region GetTemplate

        public static Template GetTemplate(int jobId)
        {
            string query = "SELECT jobtype FROM jobs WHERE id = " + DatabaseSQLite.Sanitize(jobId);
            DataTable tableResult = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query);

            if (tableResult.Rows.Count == 0)
            {
                Log.WriteLog("Could not find template name for jobid [" + jobId.ToString() + "]", ELogType.Error);
                return null;
            }

            return TemplateList.GetTemplate(tableResult.Rows[0][0].ToString());
        }

        #endregion
    }
}
