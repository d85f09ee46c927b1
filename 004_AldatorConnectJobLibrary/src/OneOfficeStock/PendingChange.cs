/*
 * Maps rows of the oostock_pendingchanges SQLite table to PendingChange objects and writes them
 * back. FromDBRow parses a row and looks up its stock product. SaveToDB inserts while P_Id is
 * still -1 and otherwise updates the row with that P_Id. The extrainfo column is an
 * underscore-joined string whose layout depends on the change type: ServerReturnExtraInfo reads
 * "id_lineno_ooref" for server returns and receipt requests, and WriteOffExtraInfo reads
 * "lineno_id" for write-off returns. PendingChangeGroup bundles changes under one ID.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.Stock.Products;
using System.Linq;
using Aldator.Connect.JobLibrary.OneOfficeStock;

namespace Aldator.Connect.JobLibrary.OneOfficeStock
{
    public class PendingChange
    {
        /// <summary>
        /// -1 marks a change with no stored row, and SaveToDB uses it to choose INSERT over UPDATE;
        /// InsertIntoDB does not write the new id back to this property.
        /// </summary>
        public int P_Id { get; set; } = -1;
        public string Code { get; set; }
        
        public PendingChangeType ChangeType { get; set; }
        public float Qty { get; set; }
        public string ExtraInfo { get; set; }
        public bool UseAndMisuse { get; set; }
        public string UsedForResource { get; set; }

        /// <summary>
        /// FromDBRow fills this for ServerReturn and ReceiptRequest rows and for AwaitingWOReturn
        /// rows with non-empty extrainfo, and leaves it null otherwise; objects built with an
        /// initializer keep it null until reloaded.
        /// </summary>
        public ServerReturnExtraInfo ServerReturnExtraInfo { get; set; }

        /// <summary>
        /// Expects the columns code, P_Id, qty, extrainfo, type, misuse and usedforresource;
        /// int.Parse and float.Parse throw on a malformed value, and float.Parse here uses the
        /// current culture.
        /// </summary>
        public static PendingChange FromDBRow(DataRow row)
        {
            PendingChange newChange = new PendingChange();
            
                newChange.Code = row["code"].ToString();
                newChange.P_Id = int.Parse(row["P_Id"].ToString());
                newChange.Qty = float.Parse(row["qty"].ToString());
                newChange.ExtraInfo = row["extrainfo"].ToString();
                newChange.ChangeType = (PendingChangeType)TConverting.EnumParse(row["type"].ToString(), PendingChangeType.UsedOnJob, 6826);
                newChange.ServerReturnExtraInfo = newChange.ChangeType == PendingChangeType.ServerReturn || newChange.ChangeType == PendingChangeType.ReceiptRequest ? new ServerReturnExtraInfo(newChange.ExtraInfo) : null;
                // A write-off return ("lineno_id") is listed with the server's returns, which are
                // grouped by their reference: its reference is its write-off id.
                if (newChange.ChangeType == PendingChangeType.AwaitingWOReturn && newChange.ExtraInfo != "")
                {
                    WriteOffExtraInfo writeOff = new WriteOffExtraInfo(newChange.ExtraInfo);
                    newChange.ServerReturnExtraInfo = new ServerReturnExtraInfo(writeOff.ID.ToString(), writeOff.LineNo, writeOff.ID);
                }
                newChange.UseAndMisuse = TConverting.ToBoolean(row["misuse"].ToString(), false);
                newChange.UsedForResource = row["usedforresource"].ToString();
            
                // Runs one product lookup for every row loaded, so large lists cost one lookup per
                // change.
                newChange.LoadStockProduct();
                
                return newChange;
        }

        public void SaveToDB()
        {
            if (P_Id == -1)
            {
                InsertIntoDB();
            }
            else
            {
                UpdateIntoDB();
            }
        }

        /// <summary>
        /// Rewrites every column except P_Id. ExtraInfo.ToString() throws when ExtraInfo is null,
        /// so callers must set it, even to "", before saving; text values are quoted, while qty and
        /// P_Id go in unquoted.
        /// </summary>
        private void UpdateIntoDB()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("UPDATE oostock_pendingchanges SET ");

            sb.Append("code = ");
            sb.Append("'" + DatabaseSQLite.Sanitize(Code) + "',");

            sb.Append("type = ");
            sb.Append("'" + DatabaseSQLite.Sanitize(ChangeType.ToString()) + "',");

            sb.Append("qty = ");
            sb.Append(DatabaseSQLite.Sanitize(Qty) + ",");

            sb.Append("extrainfo = ");
            sb.Append("'" + DatabaseSQLite.Sanitize(ExtraInfo.ToString()) + "',");

            sb.Append("misuse = ");
            sb.Append("'" + DatabaseSQLite.Sanitize(UseAndMisuse) + "',");

            sb.Append("usedforresource = ");
            sb.Append("'" + DatabaseSQLite.Sanitize(UsedForResource) + "'");
            

            sb.Append(" WHERE P_Id = ");
            sb.Append(DatabaseSQLite.Sanitize(P_Id) + ";");

            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sb.ToString());
        }

        /// <summary>
        /// P_Id is left out so the database assigns it.
        /// </summary>
        private void InsertIntoDB()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("INSERT into oostock_pendingchanges (code,type,qty,extrainfo,misuse,usedforresource) VALUES (");
            
            sb.Append("'" + DatabaseSQLite.Sanitize(Code) + "',");
                        
            sb.Append("'" + DatabaseSQLite.Sanitize(ChangeType.ToString()) + "',");

            sb.Append(DatabaseSQLite.Sanitize(Qty) + ",");

            sb.Append("'" + DatabaseSQLite.Sanitize(ExtraInfo.ToString()) + "',");

            sb.Append("'" + DatabaseSQLite.Sanitize(UseAndMisuse) + "',");

            sb.Append("'" + DatabaseSQLite.Sanitize(UsedForResource) + "'");
            
            sb.Append(");");

            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sb.ToString());
        }

        public void LoadStockProduct()
        {
            Product = OOStockHelpers.LoadStockProduct(Code);
        }

        public TStockProduct Product { get; set; }

        /// <summary>
        /// Removes only the row with this object's P_Id; AdjustLevelsAndRemove calls it before
        /// changing the stock level.
        /// </summary>
        public void Delete()
        {
            string sql = "DELETE FROM oostock_pendingchanges WHERE P_Id = '" + DatabaseSQLite.Sanitize(P_Id) + "';";
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
        }
    }

    /// <summary>
    /// Reference data for a server-led line: the server's reference, the request id and the line
    /// number within it.
    /// </summary>
    public class ServerReturnExtraInfo
    {
        public string OORef { get; set; }
        public int ID { get; set; }
        public int LineNo { get; set; }

        public ServerReturnExtraInfo(string ooRef, int lineNo, int id)
        {
            OORef = ooRef;
            ID = id;
            LineNo = lineNo;
        }
        /// <summary>
        /// Parses "id_lineno_ooref": "12_3_AB100" gives ID 12, LineNo 3 and OORef "AB100". Fewer
        /// than three parts or a non-numeric id or line throws, and only the third part is kept as
        /// OORef.
        /// </summary>
        public ServerReturnExtraInfo(string dbString)
        {
            List<string> parts = dbString.Split(new char[] { '_' }).ToList();
            ID = int.Parse(parts[0]);
            LineNo = int.Parse(parts[1]);
            OORef = parts[2];
        }

        /// <summary>
        /// Writes the same "id_lineno_ooref" order the string constructor reads, although the other
        /// constructor takes ooRef, lineNo, id.
        /// </summary>
        public override string ToString()
        {
            return ID.ToString() + "_" + LineNo.ToString() + "_" + OORef;
        }
    }
    
    /// <summary>
    /// Reference data for a handheld write-off return, stored as "lineno_id", with the line first,
    /// unlike ServerReturnExtraInfo.
    /// </summary>
    public class WriteOffExtraInfo
    {
        public int ID { get; set; }
        public int LineNo { get; set; }

        public WriteOffExtraInfo(int lineNo, int id)
        {
            ID = id;
            LineNo = lineNo;
        }
        /// <summary>
        /// "3_12" gives LineNo 3 and ID 12; a string without an underscore throws on parts[1].
        /// </summary>
        public WriteOffExtraInfo(string dbString)
        {
            List<string> parts = dbString.Split(new char[] { '_' }).ToList();
            LineNo = int.Parse(parts[0]);
            ID = int.Parse(parts[1]);
        }

        public override string ToString()
        {
            return LineNo.ToString() + "_" + ID.ToString();
        }
    }


    public class PendingChangeGroup
    {
        public string ID { get; set; }
        public List<PendingChange> PendingChanges { get; set; }

        public PendingChangeGroup(string id, List<PendingChange> pendingChangeList)
        {
            ID = id;
            PendingChanges = pendingChangeList;
        }

        /// <summary>
        /// The group ID is the first change's ExtraInfo; an empty list leaves ID null.
        /// </summary>
        public PendingChangeGroup(List<Aldator.Connect.JobLibrary.OneOfficeStock.PendingChange> pendingChangeList)
        {
            PendingChanges = pendingChangeList;

            if (pendingChangeList.Count > 0)
            {
                ID = pendingChangeList[0].ExtraInfo;
            }
        }
    }
}
