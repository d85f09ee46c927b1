/*
 * Tracks the latest synchronisation time for a data set, read either as the maximum of a column in
 * the system database or as a text row in the sysdir table. A stored time is only ever moved
 * forward, except by a reset that writes TConverting's invalid DateTime. The methods that write
 * check first that sysdir exists, and alert on failure instead of throwing.
 */
using System;
using Aldator.Common;

namespace Aldator.Connect.Common
{
	public static class UpdatedDTManager
	{
		/// <summary>
		/// The sysdir row names used as keys for the stored times.
		/// </summary>
		public const string STOCK_SYSKEY = "stock.serversync.dt";
		public const string DIARYNOTE_SYSKEY = "diarynotes.serversync.dt";
    public const string TASKS_SYSKEY = "tasks.updateddt";

		public static DateTime GetUpdatedDT(string tableName, string column)
		{
			// The column and table names are quote-escaped only, not quoted, so they must be plain
			// identifiers.
			string sql = "SELECT MAX(" + DatabaseSQLite.Sanitize(column) + ") FROM " + DatabaseSQLite.Sanitize(tableName) + ";";
			return DatabaseSQLite.ExecuteScalarDateTime(TSetupBase.Database.SystemDatabase.ConnectionString, sql, true, ELogLevel.EDtl);
		}

		public static DateTime GetUpdatedDTFromSysDir(string sysKey)
		{
			string sql = "SELECT value FROM sysdir WHERE name='" + DatabaseSQLite.Sanitize(sysKey) + "'";
			return DatabaseSQLite.ExecuteScalarDateTime(TSetupBase.Database.SystemDatabase.ConnectionString, sql, true, ELogLevel.EDtl);
		}

		public static void SetUpdatedDTInSysDir(string sysKey, DateTime dt)
		{
      if (!DatabaseSQLite.CheckTableExists(TSetupBase.Database.SystemDatabase.ConnectionString, "sysdir"))
      {
        return;
      }
			try
			{
				DateTime sysDirValDT = UpdatedDTManager.GetUpdatedDTFromSysDir(sysKey);
				// A stored time is replaced only by a strictly later one; an earlier or equal dt
				// leaves it unchanged.
				if (dt.CompareTo(sysDirValDT) > 0)
				{    // replace it
					SysDirManager.SaveSysdirValue(sysKey, DatabaseSQLite.Sanitize(dt));
				}
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6700, "A problem occurred saving DateTime of " + dt.ToString() + " to sysdir row " + sysKey, ex, 3);
			}
		}

		public static void CheckSysDirRowExists(string sysKey)
		{
      if (!DatabaseSQLite.CheckTableExists(TSetupBase.Database.SystemDatabase.ConnectionString, "sysdir"))
      {
        return;
      }
			try
			{
				if (!SysDirManager.DoesNameExist(sysKey))
				{ // create it
					// A new row starts at the invalid DateTime, so the first real time written is
					// later than it.
					SysDirManager.InsertSysDirValue(sysKey, DatabaseSQLite.Sanitize(TConverting.GetInvalidDateTime()));
				}
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6701, "A problem occurred checking sysdir for the name " + sysKey, ex, 3);
			}
		}

    public static void ResetSysDirRow(string sysKey)
    {
      if (!DatabaseSQLite.CheckTableExists(TSetupBase.Database.SystemDatabase.ConnectionString, "sysdir"))
      {
        return;
      }
      try
      {
        CheckSysDirRowExists(sysKey);
        // CheckSysDirRowExists runs first so the update has a row to change; the row is then
        // overwritten with the invalid DateTime.
        SysDirManager.UpdateSysDirValue(sysKey, DatabaseSQLite.Sanitize(TConverting.GetInvalidDateTime()));
      }
      catch (Exception ex)
      {
        AlertHandler.SendAlert(6702, "A problem occurred resetting the data table sys dir flag for [" + sysKey + "]", ex, 3);
      }
    }
	}
}
