/*
 * Reads and writes the sharedsysdir key/value table in the system SQLite database through static
 * methods that all use TSetupBase.Database.SystemDatabase.ConnectionString. Keys and values go
 * through DatabaseSQLite.Sanitize and are concatenated into quoted SQL literals. Almost every
 * method catches its own exceptions and reports them through AlertHandler.SendAlert with a
 * distinct code, so callers get null, a default, an empty list or false instead of an exception.
 * SaveSysdirValue chains DoesNameExist with UpdateSysDirValue or InsertSysDirValue.
 * UpdateFromServer empties the table and refills it from XML rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aldator.Common;
using System.Data;

namespace Aldator.Connect.Common
{
    public class SharedSysDirManager
    {

        /// <summary>
        /// Returns null when no row matches or the query fails. Only the first row is used if
        /// several share the key.
        /// </summary>
        public static SharedSysDirItem GetSharedSysDirItem(string name)
        {
            SharedSysDirItem TS = null;
            try
            {
                String SQL = "SELECT syskey, sysval, sysdescr FROM sharedsysdir WHERE syskey = '" + DatabaseSQLite.Sanitize(name) + "'";

                DataTable DT = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, SQL);

                if (DT.Rows.Count > 0)
                {
                    // there should only be one row

                    TS = SharedSysDirItem.LoadFromDBRow(DT.Rows[0], name);
                }
            }
            catch (Exception E) { AlertHandler.SendAlert(6458, "A problem occurred getting a shared sysdir item with name [" + name + "]", E, AlertLevel.Major); }
            return TS;
        }

        /// <summary>
        /// Falls back to aDefault both when the key is absent and when the query throws. A DBNull
        /// sysval comes back as an empty string, because DBNull.ToString() is empty.
        /// </summary>
        public static String GetSysDirValue(string name, String aDefault)
        {
            try
            {
                String SQL = "SELECT sysval FROM sharedsysdir WHERE syskey = '" + DatabaseSQLite.Sanitize(name) + "'";

                DataTable DT = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, SQL);

                if (DT.Rows.Count > 0)
                {
                    // there should only be one row

                    return DT.Rows[0][0].ToString();
                }
            }
            catch (Exception E) { AlertHandler.SendAlert(6459, "A problem occurred retrieving sharedsysdir value for name [" + name + "]", E, AlertLevel.Major); }
            return aDefault;
        }

        /// <summary>
        /// Matches keys starting with the prefix through LIKE with a trailing %. For example,
        /// prefix "Job" matches "Job1" and "JobName". The result order is whatever SQLite returns,
        /// and a failure yields the rows added so far, normally an empty list.
        /// </summary>
        public static List<String> GetSysDirValueFromPrefix(string prefix)
        {
            List<String> Results = new List<String>();

            try
            {
                String SQL = "SELECT sysval FROM sharedsysdir WHERE syskey like '" + DatabaseSQLite.Sanitize(prefix) + "%'";

                DataTable dataTable = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, SQL);

                foreach (DataRow dataRow in dataTable.Rows)
                {
                    Results.Add(dataRow[0].ToString());
                }
            }
            catch (Exception e) { AlertHandler.SendAlert(6460, "A problem occurred in SharedSysDirManager.GetSysDirValueFromPrefix with the prefix [" + prefix + "]", e, AlertLevel.Major); }
            return Results;
        }


        /// <summary>
        /// Count(*) always returns one row, so Rows[0] is safe when the query succeeds. Any failure
        /// reports false, which makes SaveSysdirValue take the insert branch.
        /// </summary>
        public static Boolean DoesNameExist(string name)
        {
            Boolean Result = false;

            try
            {
                String SQL = "SELECT Count(*) from sharedsysdir where syskey = '" + DatabaseSQLite.Sanitize(name) + "'";
                Result = TConverting.ToInt(DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, SQL).Rows[0][0].ToString()) > 0;
            }
            catch (Exception E) { AlertHandler.SendAlert(6461, "A problem occurred finding whether name [" + name + "] exists in sharedsysdir.", E, AlertLevel.Normal); }
            return Result;
        }

        /// <summary>
        /// A key that is not present matches no row, so nothing changes and no alert is sent.
        /// </summary>
        public static void UpdateSysDirValue(string name, string value, string descr)
        {
            try
            {
                String SQL = "UPDATE sharedsysdir SET sysval = '" + DatabaseSQLite.Sanitize(value) + "', sysdescr = '" + DatabaseSQLite.Sanitize(descr) + "' WHERE syskey = '" + DatabaseSQLite.Sanitize(name) + "'";
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, SQL);
            }
            catch (Exception E) { AlertHandler.SendAlert(6462, "A problem occurred updating name [" + name + "] with value [" + value + "] in sharedsysdir", E, AlertLevel.Normal); }
        }

        /// <summary>
        /// Inserting a key that already exists is not checked here. SaveSysdirValue does that check
        /// before calling this.
        /// </summary>
        public static void InsertSysDirValue(string name, string value, string descr)
        {
            try
            {
                String SQL = "INSERT INTO sharedsysdir (syskey,sysval,sysdescr) VALUES ('" + DatabaseSQLite.Sanitize(name) + "','" + DatabaseSQLite.Sanitize(value) + "','" + DatabaseSQLite.Sanitize(descr) + "')";
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, SQL);
            }
            catch (Exception E) { AlertHandler.SendAlert(6463, "A problem occurred inserting name [" + name + "] and value [" + value + "] in sharedsysdir", E, AlertLevel.Normal); }
        }

        /// <summary>
        /// Returns silently when the database file does not exist, so no update or insert is tried
        /// and no alert is raised. Otherwise it decides between update and insert with a separate
        /// existence query before the write.
        /// </summary>
        public static void SaveSysdirValue(String name, String value, String descr)
        {
            if (System.IO.File.Exists(TSetupBase.Database.SystemDatabase.SystemDatabaseFile) == false)
            {
                return;
            }

            if (DoesNameExist(name))
            {
                UpdateSysDirValue(name, value, descr);
            }
            else
            {
                InsertSysDirValue(name, value, descr);
            }
        }

        /// <summary>
        /// Removes every row whose key equals sysDirKey. A key that does not exist is not an error.
        /// </summary>
        public static void DeleteSysDirName(string sysDirKey)
        {
            try
            {
                String SQL = "DELETE FROM sharedsysdir WHERE syskey = '" + DatabaseSQLite.Sanitize(sysDirKey) + "'";
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, SQL);
            }
            catch (Exception E) { AlertHandler.SendAlert(6464, "A problem occurred deleting name [" + sysDirKey + "] from sharedsysdir", E, AlertLevel.Normal); }

        }

        /// <summary>
        /// Uses the same trailing-% LIKE match as GetSysDirValueFromPrefix, so both methods select
        /// the same set of keys for a given prefix.
        /// </summary>
        public static void DeleteSysDirKeyPrefix(string prefix)
        {
            try
            {
                String SQL = "DELETE FROM sharedsysdir WHERE syskey LIKE '" + DatabaseSQLite.Sanitize(prefix) + "%'";
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, SQL);
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(6465, "A problem occurred deleting sharedsysdir prefix [" + prefix + "]", e, AlertLevel.Normal); 
            }
        }

        /// <summary>
        /// Unlike most methods here, this failure is alerted as Major, matching the read methods.
        /// </summary>
        public static void DeleteAllItems()
        {
            string SQL = "DELETE FROM sharedsysdir";
            try
            {
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, SQL);
            }
            catch (Exception E) 
            { 
                AlertHandler.SendAlert(6466, "A problem occurred deleting everything from sharedsysdir", E, AlertLevel.Major); 
            }
        }

        /// <summary>
        /// Runs one INSERT per item. Each failure is alerted inside InsertSysDirValue and the loop
        /// carries on with the next item.
        /// </summary>
        public static void InsertMultipleItems(List<SharedSysDirItem> items)
        {
            foreach (SharedSysDirItem item in items)
            {
                InsertSysDirValue(item.SysKey, item.SysVal, item.SysDescr);
            }
        }

        /// <summary>
        /// The rows are collected before the table is emptied, and the table is emptied before any
        /// items are parsed or inserted. If data holds no row elements, the table is left empty and
        /// JobNameManager.Reset is not called. Reset runs only after at least one insert has been
        /// attempted.
        /// </summary>
        public static void UpdateFromServer(XmlNode data)
        {
            List<XmlNode> rows = XMLFuncs.FindNodes("row", data);
            
            DeleteAllItems();

            List<SharedSysDirItem> newItems = new List<SharedSysDirItem>();

            foreach (XmlNode node in rows)
            {
                newItems.Add(SharedSysDirItem.LoadFromXML(node));
            }

            if (newItems.Count > 0)
            {
                InsertMultipleItems(newItems);
                JobNameManager.Reset();
            }
        }

    }
}
