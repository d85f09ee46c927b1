/*
 * Keeps name/value settings in the sysdir table of the SQLite system database. Each method splices
 * values passed through DatabaseSQLite.Sanitize into quoted SQL and runs it on the system database
 * connection string. Errors are turned into alerts plus a default result rather than exceptions.
 * Writes go through SaveSysdirValue, which uses an upsert once sysdir has an index and otherwise
 * checks, updates or inserts, then sets up a unique index on name. ProcessNTSDData feeds XML rows
 * into SaveSysdirValue and then resets JobNameManager.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;
using Aldator.Connect.Common;
using TSetupBase = Aldator.Connect.Common.TSetupBase;

namespace Aldator.Connect.Common
{
	#region SysDirManager

    public static class SysDirManager
    {
        #region GetSysDirValue

        /// <summary>
        /// Returns aDefault when the database file or the sysdir table is missing, when no row
        /// matches, or when the query fails; a failure also raises a level 2 alert. If several rows
        /// match, which can happen before the unique index exists, the first row returned is used.
        /// </summary>
        public static string GetSysDirValue(string name, string aDefault = "")
        {
            if (!File.Exists(TSetupBase.Database.SystemDatabase.SystemDatabaseFile))
            {
                Aldator.Common.Log.WriteLog("GetSysDirValue: not checking " + name + ", database does not exist",
                    Aldator.Common.ELogType.DebugLog);
                return aDefault;
            }


            if (!DatabaseSQLite.CheckTableExists(TSetupBase.Database.SystemDatabase.ConnectionString, "sysdir"))
            {
                Aldator.Common.Log.WriteLog("GetSysDirValue: not checking " + name + ", sysdir table does not exist",
                    Aldator.Common.ELogType.DebugLog);
                return aDefault;
            }

            try
            {
                string strSql = "SELECT value FROM sysdir WHERE name = '" + DatabaseSQLite.Sanitize(name) + "'";

                var dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, strSql);

                if (dt.Rows.Count > 0)
                {
                    return dt.Rows[0][0].ToString();
                }
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(eAlerts.SYS_DIR_VALUE_PROBLEM,
                    "A problem occurred retrieving sysdir value for name [" + name + "]", e,
                    AlertLevel.Lev2);
            }

            return aDefault;
        }

        #endregion

        #region GetSysDirValue

        /// <summary>
        /// Returns the value of every row whose name starts with prefix, so 'connect.' matches
        /// 'connect.server.version'; SQLite LIKE ignores case for ASCII letters by default. No
        /// existence check is made first, so a missing database or table ends in the catch, with an
        /// alert and an empty list.
        /// </summary>
        public static List<string> GetSysDirValueFromPrefix(string prefix)
        {
            List<string> s = new List<string>();

            try
            {
                string strSql = "SELECT value FROM sysdir WHERE name like '" + DatabaseSQLite.Sanitize(prefix) + "%'";

                var dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, strSql);

                foreach (DataRow r in dt.Rows)
                {
                    s.Add(r[0].ToString());
                }
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(eAlerts.SYS_DIR_VALUE_PROBLEM_PREFIX,
                    "A problem occurred in GetSysDirValueFromPrefix with the prefix [" + prefix + "]", e,
                    AlertLevel.Lev2);
            }

            return s;
        }

        /// <summary>
        /// Uses the same prefix match as GetSysDirValueFromPrefix but keeps each name with its
        /// value, reading the columns by name.
        /// </summary>
        public static List<SysDirItem> GetSysDirItemsFromPrefix(string prefix)
        {
            List<SysDirItem> s = new List<SysDirItem>();

            try
            {
                string strSql = "SELECT value,name FROM sysdir WHERE name like '" + DatabaseSQLite.Sanitize(prefix) +
                                "%'";

                var dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, strSql);

                foreach (DataRow r in dt.Rows)
                {
                    s.Add(new SysDirItem(){Key = r["name"].ToString(),Value=r["value"].ToString()});
                }
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(eAlerts.SYS_DIR_VALUE_ITEMS_PREFIX,
                    "A problem occurred in GetSysDirItemsFromPrefix with the prefix [" + prefix + "]", e,
                    AlertLevel.Lev2);
            }

            return s;
        }

        #endregion

        #region DoesNameExist

        /// <summary>
        /// Counts rows with this exact name. On any error it alerts and returns false, which makes
        /// SaveSysdirValue fall back to an insert.
        /// </summary>
        public static bool DoesNameExist(string name)
        {
            bool retVal = false;

            try
            {
                string strSql = "SELECT count(*) ct from sysdir where name='" + DatabaseSQLite.Sanitize(name) + "'";

                retVal = Aldator.Common.TConverting.ToInt((DatabaseSQLite.ExecuteQuery(
                    TSetupBase.Database.SystemDatabase.ConnectionString, strSql).Rows[0][0]).ToString()) > 0;
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(eAlerts.SYSDIR_DOES_NAME_EXIST, "A problem occurred finding whether name [" + name + "] exists in sysdir.",
                    e, AlertLevel.Lev3);
            }

            return retVal;
        }

        #endregion

        #region UpdateSysDirValue

        /// <summary>
        /// Changes every row with this name. When none exists nothing happens and no error is
        /// raised, so new names need InsertSysDirValue.
        /// </summary>
        public static void UpdateSysDirValue(string name, string value)
        {
            try
            {
                string strSql = "UPDATE sysdir SET value = '" + DatabaseSQLite.Sanitize(value) + "' WHERE name = '" +
                                DatabaseSQLite.Sanitize(name) + "'";

                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, strSql);
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(eAlerts.SYSDIR_UPDATE_VALUE,
                    "A problem occurred updating name [" + name + "] with value [" + value + "] in sysdir", e,
                    AlertLevel.Lev3);
            }
        }

        #endregion


        #region InsertSysDirValue

        /// <summary>
        /// Adds a row without checking the name. Duplicates are accepted until the unique index
        /// exists; after that, a duplicate insert fails and is alerted.
        /// </summary>
        public static void InsertSysDirValue(string name, string value)
        {
            try
            {
                string strSql = "INSERT INTO sysdir (name,value) VALUES ('" + DatabaseSQLite.Sanitize(name) + "','" +
                                DatabaseSQLite.Sanitize(value) + "')";

                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, strSql);
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(eAlerts.SYSDIR_INSERT_VALUE,
                    "A problem occurred inserting name [" + name + "] and value [" + value + "] in sysdir", e,
                    AlertLevel.Lev3);
            }
        }

        #endregion

        #region SaveSysdirValue

		/// <summary>
		/// Writes a value, returning without effect when the database file or table is missing.
		/// CanUseUpsert picks the path and is turned on once sysdir has an index, so the switch
		/// takes several calls. Trace on a table with no index: call one checks, writes and creates
		/// the index. Call two takes the same manual path, finds the index and sets the flag. Later
		/// calls use the single upsert.
		/// </summary>
		public static void SaveSysdirValue(string name, string value)
		{
			//If the database doesn't exist then don't save
			if (!File.Exists(TSetupBase.Database.SystemDatabase.SystemDatabaseFile))
			{
				return;
			}


			if (!DatabaseSQLite.CheckTableExists(TSetupBase.Database.SystemDatabase.ConnectionString, "sysdir"))
			{
				Aldator.Common.Log.WriteLog("SaveSysdirValue: not saving " + name + ", sysdir table does not exist",
					Aldator.Common.ELogType.DebugLog);
				return;
			}


			//If support for upsert isn't disabled then no need to waste time checking whether name exists already

			if (TSetupBase.GeneralInfo.CanUseUpsert)
			{
				try
				{
					// on conflict(name) needs a unique index on name; excluded.value is the value
					// this insert tried to add.
					string strSql = "INSERT INTO sysdir (name,value) VALUES ('" + DatabaseSQLite.Sanitize(name) + "','" +
					                DatabaseSQLite.Sanitize(value) +
					                "') on conflict(name) do update set value=excluded.value";

					DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, strSql);
				}
				catch (Exception e)
				{
					AlertHandler.SendAlert(eAlerts.SYSDIR_INSERT_VALUE,
						"A problem occurred inserting name [" + name + "] and value [" + value + "] in sysdir", e,
						AlertLevel.Lev3);
				}
			}
			else
			{
				if (TSetupBase.GeneralInfo.IsBetaVersion)
				{
					Aldator.Common.Log.WriteLog( "SaveSysdirValue SqliteIsLatest = FALSE", Aldator.Common.ELogType.DebugLog);
				}

				// Chooses update or insert by whether the name is present; a failed existence
				// check counts as absent.
				if (DoesNameExist(name))
				{
					UpdateSysDirValue(name, value);
				}
				else
				{
					InsertSysDirValue(name, value);
				}

				//See whether the createIndex file has been loaded.if it has then we can use an upsert
				var dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
					"pragma index_list(sysdir)");

				if (dt != null && dt.Rows.Count > 0)
				{
					TSetupBase.GeneralInfo.CanUseUpsert = true;
					Aldator.Common.Log.WriteLog( "SaveSysdirValue CanUseUpsert is true", Aldator.Common.ELogType.DebugLog);
				}
				else
				{
					//Create the index if it doesn't already exist
					try
					{
						DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "create unique index isys1 on sysdir (name)");
						Aldator.Common.Log.WriteLog( "SaveSysdirValue Create index for CanUseUpsert", Aldator.Common.ELogType.DebugLog);
					}
					catch (Exception e)
					{
						AlertHandler.SendAlert(eAlerts.SYSDIR_INSERT_VALUE,
							"A problem occurred creating the unique index on name in sysdir", e,
							AlertLevel.Lev3);
					}
				}
			}
		}

        #endregion

        #region DeleteSysDirName

        public static void DeleteSysDirName(string sysDirKey)
        {
            try
            {
                string strSql = "DELETE FROM sysdir WHERE name = '" + DatabaseSQLite.Sanitize(sysDirKey) + "'";

                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, strSql);
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(eAlerts.SYS_DIR_DELETE_NAME,
                    "A problem occurred deleting name [" + sysDirKey + "] from sysdir", e,
                    AlertLevel.Lev3);
            }
        }

        #endregion

        #region DeleteSysDirKeyPrefix

        /// <summary>
        /// Deletes every row whose name starts with prefix, using the same LIKE match as the prefix
        /// reads.
        /// </summary>
        public static void DeleteSysDirKeyPrefix(string prefix)
        {
            try
            {
                string strSql = "DELETE FROM sysdir WHERE name LIKE '" + DatabaseSQLite.Sanitize(prefix) + "%'";

                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, strSql);
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(eAlerts.SYS_DIR_DELETE_PREFIX,
                    "A problem occurred deleting sysdir prefix [" + prefix + "]", e,
                    AlertLevel.Lev3);
            }
        }

        #endregion

        #region ProcessNTSDData

        /// <summary>
        /// Each row node supplies syskey and sysval children, read non-recursively, and rows are
        /// saved in document order, so a later duplicate key overwrites an earlier one.
        /// JobNameManager.Reset runs once, after all rows.
        /// </summary>
        public static void ProcessNTSDData(XmlNode itemNode)
        {
            foreach (XmlNode rowNode in Aldator.Common.XMLFuncs.FindNodes("row", itemNode))
            {
                string syskey = Aldator.Common.XMLFuncs.FindNodeNonRecursive("syskey", rowNode).InnerText;
                string sysval = Aldator.Common.XMLFuncs.FindNodeNonRecursive("sysval", rowNode).InnerText;

                SaveSysdirValue(syskey, sysval);
            }

			JobNameManager.Reset();
        }

        #endregion
    }

    /// <summary>
    /// One sysdir row: Key holds the name column and Value holds the value column.
    /// </summary>
    public class SysDirItem
    {
	    public string Key { get; set; }
	    public string Value { get; set; }
    }

	#endregion
}
