/*
 * Collects Level objects loaded either from a supplied stock table, whose quantity column is
 * ooqty, or from the oostock_levels table. It writes them back with one multi-row insert and can
 * look up a single level by code. Both table loaders fetch every pending change once and hand that
 * list to each level, which keeps only the entries matching its own code.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Aldator.Connect.Common;

namespace Aldator.Connect.JobLibrary.OneOfficeStock
{
    public class LevelList : List<Level>
    {
        public LevelList()
        {
        }

        public LevelList(IEnumerable<Level> seed) : base(seed)
        {
        }

        public static LevelList LoadFromOOStockTable(DataTable dt)
        {
            return LoadFromDB(dt, "code", "ooqty");
        }

        /// <summary>
        /// Builds one statement of the form INSERT ... VALUES ('A',qty),('B',qty); and does nothing
        /// for an empty list, so an empty VALUES clause is never sent.
        /// </summary>
        public void BulkInsert()
        {
            if (Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("INSERT into oostock_levels (code, qty) VALUES ");
                for (int i = 0; i < Count; i++)
                {
                    Level level = this[i];
                    sb.Append("(");
                    sb.Append("'" + DatabaseSQLite.Sanitize(level.Code) + "',");
                    sb.Append(DatabaseSQLite.Sanitize(level.Qty));
                    sb.Append(")");
                    // Commas go only between tuples, so two levels give two tuples joined by a
                    // single comma and no trailing comma.
                    if (i != Count - 1)
                    {
                        sb.Append(",");
                    }
                }
                sb.Append(";");

                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sb.ToString());
            }
        }

        public static LevelList LoadFromSystemDB()
        {
            return LoadFromDB(DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT code, qty FROM oostock_levels"), "code", "qty");
        }

        static LevelList LoadFromDB(DataTable dt, string codeColName, string qtyColName)
        {
            LevelList levels = new LevelList();

            // Loading the pending changes once here avoids a separate query for every row.
            PendingChangeList pendingChanges = PendingChangeList.Load();

            foreach (DataRow row in dt.Rows)
            {
                levels.Add(Level.LoadFromDB(row, codeColName, qtyColName, pendingChanges));
            }

            return levels;
        }

        /// <summary>
        /// Uses only the first matching row and returns null when there is none; this path makes
        /// the level load its pending changes with its own per-code query.
        /// </summary>
        public static Level GetLevel(string code)
        {
            DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT * FROM oostock_levels WHERE code = '" + DatabaseSQLite.Sanitize(code) + "';");
            if (dt.Rows.Count > 0)
            {
                return Level.LoadFromDB(dt.Rows[0], "code", "qty");
            }
            return null;
        }

        public void LoadDescriptions()
        {
            // Each level does its own product lookup, so this makes one lookup per level.
            foreach (Level level in this)
            {
                level.LoadDescription();
            }
        }
    }
}
