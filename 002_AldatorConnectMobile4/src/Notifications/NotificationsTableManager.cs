/*
 * Reads and writes the notifications table of the system SQLite database and maps its rows to
 * NotificationTableRow objects. Each method builds its SQL by joining values passed through
 * DatabaseSQLite.Sanitize, stores and matches the type as its enum name, and runs the SQL on the
 * system database connection string. Rows are added one at a time, read by type or by type and
 * job, and deleted by type, by type and a job list, or by age. Only the two DeleteNotifications
 * overloads catch and log exceptions; the other methods let them reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary;

namespace Aldator.ConnectMobile4.Notifications
{
    /// <summary>
    /// Handles data access functionality for the 'notifications' table.
    /// </summary>
	public static class NotificationsTableManager
	{
        /// <summary>
        /// Storing message notification
        /// </summary>
        /// <param name="notification">notification to be stored</param>
        public static void StoreNotification(NotificationTableRow notification)
        {
            // P_Id is left out of the insert, so any value the object holds there is not written;
            // Message must not be null because ToString is called on it.
            string sql = "INSERT INTO notifications (type, jobid, message, entereddt) VALUES (";
            sql += "'" + DatabaseSQLite.Sanitize(notification.Type.ToString()) + "',";
            sql += "'" + DatabaseSQLite.Sanitize(notification.JobId.ToString()) + "',";
            sql += "'" + DatabaseSQLite.Sanitize(notification.Message.ToString()) + "',";
            // Entereddt goes to Sanitize as a DateTime, so its stored text takes whatever form
            // Sanitize gives, which is the same form CleanNotifications compares against.
            sql += "'" + DatabaseSQLite.Sanitize(notification.Entereddt) + "')";

            DatabaseSQLite.ExecuteNonQuery(Connect.Common.TSetupBase.Database.SystemDatabase.ConnectionString, sql);
        }

        /// <summary>
        /// Gets all notifications of the specified type
        /// </summary>
        /// <returns></returns>
        public static List<NotificationTableRow> GetNotifications(NotificationType type)
        {
            string sql = "SELECT P_Id, type, jobid, message, entereddt FROM notifications WHERE type = '" + DatabaseSQLite.Sanitize(type.ToString()) + "'";
            DataTable rows = DatabaseSQLite.ExecuteQuery(Connect.Common.TSetupBase.Database.SystemDatabase.ConnectionString, sql);
            List<NotificationTableRow> messages = new List<NotificationTableRow>();

            foreach (DataRow row in rows.Rows)
            {
                messages.Add(new NotificationTableRow(row));
            }

            return messages;
        }

        /// <summary>
        /// Gets all notifications of the specified type and associated with the specified jobId
        /// </summary>
        /// <param name="type"></param>
        /// <param name="jobId"></param>
        /// <returns></returns>
        public static List<NotificationTableRow> GetNotifications(NotificationType type, int jobId)
        {
            // Works like the type-only overload with an added jobid filter; an empty list means no
            // row matched.
            string sql = "SELECT P_Id, type, jobid, message, entereddt FROM notifications WHERE type = '" + DatabaseSQLite.Sanitize(type.ToString()) + "' AND jobid = " + DatabaseSQLite.Sanitize(jobId);
            DataTable rows = DatabaseSQLite.ExecuteQuery(Connect.Common.TSetupBase.Database.SystemDatabase.ConnectionString, sql);
            List<NotificationTableRow> messages = new List<NotificationTableRow>();

            foreach (DataRow row in rows.Rows)
            {
                messages.Add(new NotificationTableRow(row));
            }

            return messages;
        }

        /// <summary>
        /// Deletes all message of a given type.
        /// </summary>
        public static void DeleteNotifications(NotificationType type)
        {
            // A failure is logged and swallowed, so the caller cannot tell whether any rows were
            // removed.
            try
            {
                string sql = "DELETE FROM notifications WHERE type = '" + DatabaseSQLite.Sanitize(type.ToString()) + "'";
                DatabaseSQLite.ExecuteNonQuery(Connect.Common.TSetupBase.Database.SystemDatabase.ConnectionString, sql);
            }
            catch (Exception e)
            {
                Log.WriteLog("Deleting notifications crashed", ELogType.Error);
                Log.WriteErrorLog(e);
            }
        }

        /// <summary>
        /// Removes rows of the given type whose jobid is in jobIDs, e.g. {12, 40} gives "... AND
        /// jobid IN (12,40)". An empty set returns before any SQL is built; a null set makes Count
        /// throw, which is caught and logged.
        /// </summary>
        public static void DeleteNotifications(NotificationType type, IEnumerable<int> jobIDs)
        {
            try
            {
                if (jobIDs.Count() == 0)
                {
                    return;
                }

                string sql = "DELETE FROM notifications WHERE type = '" + DatabaseSQLite.Sanitize(type.ToString()) + "' AND jobid IN (";

                for (int i = 0; i < jobIDs.Count(); i++)
                {
                    sql += DatabaseSQLite.Sanitize(jobIDs.ElementAt(i));

                    // A comma goes after every id but the last, so a single id gives "IN (12)"
                    // with no trailing comma.
                    if (i < jobIDs.Count() - 1)
                    {
                        sql += ",";
                    }
                }

                sql += ")";

                DatabaseSQLite.ExecuteNonQuery(Connect.Common.TSetupBase.Database.SystemDatabase.ConnectionString, sql);
            }
            catch (Exception e)
            {
                Log.WriteLog("Deleting notifications with jobids crashed", ELogType.Error);
                Log.WriteErrorLog(e);
            }
        }

        /// <summary>
        /// Delete all messages older than the given number of days
        /// </summary>
        public static void CleanNotifications(int noDaysOld)
        {
            // The cutoff is TConverting.GetCurrentDT minus noDaysOld days: with 7 at noon on day
            // 10, rows entered before noon on day 3 are deleted. Zero removes rows older than that
            // current value; failures are not caught here.
            var sql = "DELETE FROM notifications WHERE entereddt < '" + DatabaseSQLite.Sanitize(TConverting.GetCurrentDT().AddDays(-noDaysOld)) + "'";
            DatabaseSQLite.ExecuteNonQuery(Connect.Common.TSetupBase.Database.SystemDatabase.ConnectionString, sql);
        }

        /// <summary>
        /// Checks to see if a notification of the specified type and jobId already exists in the database.
        /// </summary>
        /// <param name="notificationType"></param>
        /// <param name="jobId"></param>
        /// <returns></returns>
        public static bool DoesNotificationAlreadyExist(NotificationType notificationType, int jobId)
        {
            var sql = "SELECT COUNT(*) FROM notifications WHERE type = '" + DatabaseSQLite.Sanitize(notificationType.ToString()) + "' AND jobid = " + DatabaseSQLite.Sanitize(jobId);
            int count = DatabaseSQLite.ExecuteScalarInt(Connect.Common.TSetupBase.Database.SystemDatabase.ConnectionString, sql);

            // Any positive count gives true, so one matching row and several matching rows give
            // the same result.
            return count > 0;
        }
    }

    /// <summary>
    /// Class represents a single notifiction in the notifications DB table.
    /// </summary>
    public class NotificationTableRow
    {
        /// <summary>
        /// -1 stays when the object came from the default constructor or the column was null; JobId
        /// defaults the same way.
        /// </summary>
        public int P_Id = -1;
        public NotificationType Type;
        public int JobId = -1;
        public string Message;
        public DateTime Entereddt;

        /// <summary>
        /// Default contructor
        /// </summary>
        public NotificationTableRow()
        {
        }

        /// <summary>
        /// Construct an instance of this class from a single row of a data table
        /// </summary>
        /// <param name="row"></param>
        public NotificationTableRow(DataRow row)
        {
            // Columns are read by name, so the row must include all five columns that
            // GetNotifications selects; a null or DBNull value leaves the field at its default.
            var val = row["P_Id"]; 
            if (val != null && !(val is DBNull)) { P_Id = TConverting.ToInt(val.ToString()); }

            val = row["type"]; 
            // NotificationType.None is passed to EnumParse as the fallback value.
            if (val != null && !(val is DBNull)) { Type = (NotificationType)TConverting.EnumParse(val.ToString(), NotificationType.None, 5987); }

            val = row["jobid"]; 
            if (val != null && !(val is DBNull)) { JobId = TConverting.ToInt(val.ToString()); }

            val = row["message"]; 
            if (val != null && !(val is DBNull)) { Message = val.ToString(); }

            val = row["entereddt"];
            // A null entereddt leaves Entereddt at DateTime.MinValue.
            if (val != null && !(val is DBNull)) { Entereddt = TConverting.ToDateTime(val.ToString()); }
        }
    }
}
