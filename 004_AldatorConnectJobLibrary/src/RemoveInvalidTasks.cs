/*
 * Deletes rows from the local SQLite tasks table whose validity window does not include the
 * current time, then logs how many rows went. The job does nothing, not even the log entry, when
 * the server lacks valid-from and valid-to columns. Any exception becomes alert 6223 instead of
 * reaching the caller, and the count is then not logged.
 */
using System;
using System.Text;
using Aldator.Common;
using Aldator.Connect.Common;

namespace Aldator.Connect.JobLibrary
{
    public class RemoveInvalidTasks
    {
        public void Go()
        {
            try
            {
                if(!Task.DoesServerSupportValidFromToColumns()) {
                    return;
                }

                int lStartCount = DatabaseSQLite.ExecuteScalarInt(TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT COUNT(*) FROM tasks");

                string currentDT = DatabaseSQLite.Sanitize(TConverting.GetCurrentDT());

                StringBuilder sb = new StringBuilder();                

                // Removes tasks that start at or after now. A NULL validfrom, or one not later
                // than 1900-01-01 00:00:00, counts as having no start limit and is kept.
                sb.Append("DELETE FROM tasks WHERE validfrom > '1900-01-01 00:00:00' AND validfrom IS NOT NULL AND validfrom >= '" + currentDT + "';");
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sb.ToString());

                sb = new StringBuilder();
                // Removes expired tasks, meaning those ending at or before now. NULL or
                // placeholder end dates are kept by the same rule.
                sb.Append("DELETE FROM tasks WHERE validto > '1900-01-01 00:00:00' AND validto IS NOT NULL AND validto <= '" + currentDT + "';");
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sb.ToString());

               
                int lEndCount = DatabaseSQLite.ExecuteScalarInt(TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT COUNT(*) FROM tasks");

                // The removed count is the difference of the two totals, e.g. 120 rows before and
                // 113 after logs 7.
                int lNoOfTasksRemoved = lStartCount - lEndCount;
                Log.WriteLog("Removing invalid tasks deleted [" + lNoOfTasksRemoved.ToString() + "] tasks", ELogType.cCONNECT_ENGINE);

            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(6223, "A problem occurred removing invalid tasks", e);
            }
        }
    }
}
