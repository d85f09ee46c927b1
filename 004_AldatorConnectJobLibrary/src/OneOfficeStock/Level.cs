/*
 * Keeps one stock code's quantity and works out how much of it is available by subtracting that
 * code's pending changes, ignoring receipt requests. It also saves or deletes the quantity in the
 * oostock_levels table of the system SQLite database. LoadFromDB builds a level from a data row
 * and attaches its pending changes before computing AvailableQty, because that sum reads
 * PendingChanges. Save chooses insert or update by whether a row with the same code already
 * exists.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.Stock.Products;

namespace Aldator.Connect.JobLibrary.OneOfficeStock
{
    public class Level
    {
        public string Code { get; set; }
        public float Qty { get; set; }
        public float AvailableQty { get; set; }
        public string Description { get; set; }

        public List<PendingChange> PendingChanges { get; set; }

        public Level()
        {
            // Starting with an empty list lets SetAvailableQty run on a level built directly, and
            // then AvailableQty equals Qty.
            PendingChanges = new List<PendingChange>();
        }

        internal static Level LoadFromDB(DataRow row, string codeColName, string qtyColName, PendingChangeList pendingChanges = null)
        {
            var code = row[codeColName].ToString();
            // The cell is parsed from its string form, so a DBNull cell (an empty string) or
            // non-numeric text throws a FormatException.
            var qty = float.Parse(row[qtyColName].ToString());

            var level = new Level()
            {
                Code = code,
                Qty = qty
            };
            level.LoadPendingChanges(pendingChanges);
            level.SetAvailableQty();
            return level;
        }

        public void SetAvailableQty()
        {
            // Receipt requests are left out of the sum: Qty 10 with one other change of 3 and a
            // receipt request of 2 gives AvailableQty 10 - 3 = 7. Call this again after Qty or
            // PendingChanges change.
            AvailableQty = Qty - PendingChanges.Where(p => p.ChangeType != PendingChangeType.ReceiptRequest)
                                                .Select(q => q.Qty)
                                                .Sum();
        }

        void LoadPendingChanges(PendingChangeList pendingChanges = null)
        {
            // With no shared list, the changes are queried for this code alone, which costs one
            // query per level; LevelList passes a preloaded list instead.
            if (pendingChanges == null)
            {
                PendingChanges = new List<PendingChange>();

                string sqlStatement = "SELECT * FROM oostock_pendingchanges WHERE code = '" + DatabaseSQLite.Sanitize(Code) + "'";
                DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sqlStatement);
                foreach (DataRow row in dt.Rows)
                {
                    PendingChanges.Add(PendingChange.FromDBRow(row));
                }
            }
            else
            {
                // Keeps only entries whose Code is exactly equal to this level's code.
                PendingChanges = pendingChanges.Where(p => p.Code == Code).ToList();
            }
        }

        public void Save()
        {
            // Only qty is written, so Description, AvailableQty and pending changes are not stored
            // by Save.
            if (DatabaseSQLite.ExecuteScalarInt(TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT COUNT(*) FROM oostock_levels WHERE code = '" + DatabaseSQLite.Sanitize(Code) + "';") == 0)
            {
                Insert();
            }
            else
            {
                Update();
            }
        }

        void Update()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("UPDATE oostock_levels SET ");
            sb.Append("qty = " + DatabaseSQLite.Sanitize(Qty));
            sb.Append(" WHERE code = '" + DatabaseSQLite.Sanitize(Code) + "';");

            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sb.ToString());
        }

        void Insert()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("INSERT INTO oostock_levels (code,qty) VALUES (");
            sb.Append("'" + DatabaseSQLite.Sanitize(Code) + "',");
            sb.Append(DatabaseSQLite.Sanitize(Qty));
            sb.Append(");");

            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sb.ToString());
        }

        /// <summary>
        /// Removes only the levels row and leaves the code's rows in oostock_pendingchanges as they
        /// are.
        /// </summary>
        public void Delete()
        {
            string sqlStatement = "DELETE FROM oostock_levels WHERE code = '" + DatabaseSQLite.Sanitize(Code) + "';";
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sqlStatement);
        }

        public void LoadDescription()
        {
            TStockProduct product = OOStockHelpers.LoadStockProduct(Code);
            if (product != null)
            {
                // If no product is found, the existing Description is kept.
                Description = product.Description;
            }
        }
    }
}
