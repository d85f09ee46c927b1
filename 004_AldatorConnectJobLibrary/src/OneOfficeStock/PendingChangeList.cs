/*
 * Loads, creates and settles pending stock changes kept in oostock_pendingchanges. Server replies
 * arrive as XML. Receipt and return requests become ReceiptRequest or ServerReturn rows, skipping
 * any already stored with the same type and extrainfo. Handheld write-off returns become
 * AwaitingWOReturn rows that replace the user's earlier request rows, and transfers lower local
 * stock levels at once. When changes are confirmed, SendPickUpMessages or SendReturnMessages
 * queues a confirm message and then AdjustLevelsAndRemove deletes each change and applies its
 * quantity to the code's Level. Every loader runs its query through the private Load, which builds
 * rows with PendingChange.FromDBRow.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common;
using System.Data;
using Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests;
using Aldator.Connect.Common.ServerCommunication;
using System.Linq;
using Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.OOStock.WriteOff;

namespace Aldator.Connect.JobLibrary.OneOfficeStock
{
   

    public class PendingChangeList : List<PendingChange>
    {
       
        /// <summary>
        /// An empty id list returns an empty list without a query; otherwise ids [4, 9] give "...
        /// WHERE P_Id in (4,9);". The ids are ints, so they are appended unquoted.
        /// </summary>
        public static PendingChangeList Load(List<int> pIDs)
        {
            PendingChangeList returnList = new PendingChangeList();

            if (pIDs.Count > 0)
            {
                StringBuilder sql = new StringBuilder();

                sql.Append("SELECT * FROM oostock_pendingchanges WHERE P_Id in (");

                for (int i = 0; i < pIDs.Count; i++)
                {
                    sql.Append(pIDs[i]);

                    if (i != pIDs.Count - 1) { sql.Append(","); }
                }
                sql.Append(");");
                Load(sql.ToString(), returnList);
            }
            return returnList;
        }

        /// <summary>
        /// Matches type and extrainfo exactly, so it finds, for example, all rows of one receipt
        /// line by its "id_lineno_ooref" string.
        /// </summary>
        public static PendingChangeList Load(PendingChangeType type, string extraInfo)
        {
            PendingChangeList returnList = new PendingChangeList();

            Load("SELECT * FROM oostock_pendingchanges WHERE type = '" + DatabaseSQLite.Sanitize(type.ToString()) + "' AND extrainfo = '" + DatabaseSQLite.Sanitize(extraInfo) + "';", returnList);

            return returnList;
        }
        

        public static PendingChangeList Load()
        {
            PendingChangeList returnList = new PendingChangeList();

            Load("SELECT * FROM oostock_pendingchanges;", returnList);

            return returnList;
        }

        /// <summary>
        /// Appends to the list it is given; an exception from FromDBRow stops the loop, and the
        /// rows added before it stay in the list.
        /// </summary>
        private static void Load(string sql, PendingChangeList list)
        {
            PendingChange pIDChange;

            DataTable pendingChanges = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);

            foreach (DataRow row in pendingChanges.Rows)
            {
                pIDChange = PendingChange.FromDBRow(row);
                list.Add(pIDChange);
            }
        }

        /// <summary>
        /// Deletes each change's row first, then applies its quantity: ReceiptRequest adds stock,
        /// and every other type subtracts. With a level of 5, a ServerReturn of 2 saves 3 and a
        /// ServerReturn of 5 deletes the level. A non-receipt change for a code with no level only
        /// deletes its row.
        /// </summary>
        public static void AdjustLevelsAndRemove(List<PendingChange> data)
        {
            foreach (PendingChange change in data)
            {
                change.Delete();   

                Level lastLevel = LevelList.GetLevel(change.Code);
                if (lastLevel != null)
                {
                    if (change.ChangeType == PendingChangeType.ReceiptRequest)
                    {
                        lastLevel.Qty += change.Qty;
                    }
                    else
                    {
                        lastLevel.Qty -= change.Qty;
                    }

                    // Only a level of exactly zero is deleted; a negative result is saved as it
                    // stands, unlike DecreaseLevel, which deletes at zero or below.
                    if (lastLevel.Qty == 0)
                    {
                        lastLevel.Delete();
                    }
                    else
                    {
                        lastLevel.Save();
                    }
                }
                else
                {
                    if (change.ChangeType == PendingChangeType.ReceiptRequest)
                    {
                        Level newLevel = new Level() { Code = change.Code, Qty = change.Qty };
                        newLevel.Save();
                    }
                }
            }
        }
        /// <summary>
        /// Each &lt;return&gt; must hold code, qty, lineno and id, or the lookup throws. Returns
        /// handled before the failure stay saved, since nothing here catches. The qty is read with
        /// the invariant culture.
        /// </summary>
        public static void ProcessHHReturnsInitRequest(XmlNode hhReturnsNode)
        {
            //Create the stock change, which the client will be awaiting...
            foreach (XmlNode node in XMLFuncs.FindNodesNonRecursive("return", hhReturnsNode))
            {
                PendingChange newChange = new PendingChange()
                {
                    Code = XMLFuncs.FindNodeNonRecursive("code", node).InnerText,
                    Qty = float.Parse(XMLFuncs.FindNodeNonRecursive("qty", node).InnerText, System.Globalization.CultureInfo.InvariantCulture),
                    ChangeType = PendingChangeType.AwaitingWOReturn
                };

                // Arguments go in the constructor's order (lineNo, id), so lineno 3 and id 12 give
                // ExtraInfo "3_12".
                WriteOffExtraInfo info = new WriteOffExtraInfo(int.Parse(XMLFuncs.FindNodeNonRecursive("lineno", node).InnerText), int.Parse(XMLFuncs.FindNodeNonRecursive("id", node).InnerText));

                newChange.ExtraInfo = info.ToString();

                // The line stands for stock of the user's write-off request, whose rows of the code
                // (extrainfo '') go: WriteOffRequest rows, or the Order rows of a request whose reply
                // is read while it is sent, before StockUsed retypes them.
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
                    "DELETE FROM oostock_pendingchanges WHERE code = @code AND extrainfo = '' AND type = (CASE WHEN EXISTS " +
                    "(SELECT 1 FROM oostock_pendingchanges WHERE code = @code AND extrainfo = '' AND type = @request) THEN @request ELSE @order END)",
                    new Dictionary<string, object> { { "@code", newChange.Code }, { "@request", PendingChangeType.WriteOffRequest.ToString() }, { "@order", PendingChangeType.Order.ToString() } });

                // The delete above removes every matching row of the chosen type for the code,
                // whatever its quantity. The new row's extrainfo is not empty, so it is never
                // caught by that delete; its P_Id is -1, so it is inserted.
                newChange.SaveToDB();
            }
        }

        /// <summary>
        /// Every stored ReceiptRequest row, whatever its reference.
        /// </summary>
        public static PendingChangeList GetItemsAwaitingPickUp()
        {
            PendingChangeList list = new PendingChangeList();
            Load("SELECT * FROM oostock_pendingchanges WHERE type = '" + DatabaseSQLite.Sanitize(PendingChangeType.ReceiptRequest.ToString()) + "';", list);
            return list;
        }

        public static PendingChangeList GetItemsAwaitingReturn()
        {
            PendingChangeList list = new PendingChangeList();
            // In SQL LIKE, "_" matches any single character, so "%_%" matches any extrainfo of at
            // least one character. AwaitingWOReturn rows with empty extrainfo are left out, the
            // same rows for which FromDBRow builds no ServerReturnExtraInfo.
            Load("SELECT * FROM oostock_pendingchanges WHERE type = '" + DatabaseSQLite.Sanitize(PendingChangeType.ServerReturn.ToString()) + "' OR (type = '" + DatabaseSQLite.Sanitize(PendingChangeType.AwaitingWOReturn.ToString()) + "' AND extrainfo LIKE '%_%');", list);
            return list;
        }

        /// <summary>
        /// Saves in list order; changes never stored are inserted and loaded ones are updated.
        /// </summary>
        public void Save()
        {
            foreach (PendingChange currentChange in this)
            {
                currentChange.SaveToDB();
            }
        }
        /// <summary>
        /// Receipts are handled first, then the optional transfers and transferdata nodes. Any
        /// exception raises an alert and skips the remaining steps, while rows and levels already
        /// written stay.
        /// </summary>
        public static void ProcessReceiptRequest(XmlElement xMLData)
        {
            try
            {
                //Receipts...
                XmlNode receiptsNode = XMLFuncs.FindNodeNonRecursive("receipts", xMLData);
                ProcessReceiptNode(receiptsNode);

                //Transfers...
                XmlNode transfersNode = XMLFuncs.FindNodeNonRecursive("transfers", xMLData);
                if (transfersNode != null)
                {
                    ProcessTransfersNode(transfersNode);
                }
                XmlNode transferDataNode = XMLFuncs.FindNodeNonRecursive("transferdata", xMLData);
                if (transferDataNode != null)
                {
                    OOStockHelpers.ProcessTransferData(transferDataNode);
                }
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(6833,"A problem occurred processing a reply to a OOSTOCK, RECEIPT, REQUEST", e, AlertHandler.ESeverity.Normal);
            }
        }

        /// <summary>
        /// Each &lt;transfer&gt; needs code and qty, and lowers the local level by that quantity
        /// with no pending row kept.
        /// </summary>
        private static void ProcessTransfersNode(XmlNode transfersNode)
        {
            foreach (XmlNode res in XMLFuncs.FindNodesNonRecursive("transfer", transfersNode))
            {
                string code = XMLFuncs.FindNodeNonRecursive("code", res).InnerText;
                float qty = float.Parse(XMLFuncs.FindNodeNonRecursive("qty", res).InnerText, System.Globalization.CultureInfo.InvariantCulture);
                
                DecreaseLevel(code, qty);
            }
        }

        /// <summary>
        /// With a level of 2 and a qty of 3, the level becomes -1, an alert is raised and the level
        /// is deleted. With no level for the code, only an alert is raised and nothing is stored.
        /// </summary>
        private static void DecreaseLevel(string code, float qty)
        {
            Level level = LevelList.GetLevel(code);

            if (level != null)
            {
                level.Qty -= qty;

                if (level.Qty < 0)
                {
                    AlertHandler.SendAlert(6837, "Error decreasing level for [" + code + "], the level would become [" + level.Qty.ToString() + "]");
                }

                if (level.Qty <= 0)
                {
                    level.Delete();
                }
                else
                {
                    level.Save();
                }
            }
            else
            {
                AlertHandler.SendAlert(6836, "Error decreasing level for [" + code + "], the level is already 0");
            }
        }

        /// <summary>
        /// Every change in the list must carry ServerReturnExtraInfo, which is set when loading
        /// ServerReturn, ReceiptRequest and non-empty AwaitingWOReturn rows. A change without it
        /// throws inside the filter.
        /// </summary>
        public PendingChangeList GetChangesForOOref(string m_orderNumber)
        {
            PendingChangeList result = new PendingChangeList();
            result.AddRange(this.Where(d => d.ServerReturnExtraInfo.OORef == m_orderNumber));
            return result;
        }

        /// <summary>
        /// Turns each receipt product into a ReceiptRequest whose ExtraInfo joins receipt id, line
        /// and reference. For example, id 12, lineno 3 and ooref "AB100" give "12_3_AB100".
        /// </summary>
        public static void ProcessReceiptNode(XmlNode receiptsNode)
        {
            List<XmlNode> receiptNodes = XMLFuncs.FindNodesNonRecursive("receipt", receiptsNode);
            PendingChangeList newList = new PendingChangeList();

            foreach (XmlNode receiptNode in receiptNodes)
            {
                string ID = XMLFuncs.FindNodeNonRecursive("id", receiptNode).InnerText;
                string ooRef = XMLFuncs.FindNodeNonRecursive("ooref", receiptNode).InnerText;

                //Process the Products
                XmlNode productsNode = XMLFuncs.FindNodeNonRecursive("products", receiptNode);
                foreach (XmlNode prodNode in XMLFuncs.FindNodesNonRecursive("product", productsNode))
                {
                    string lineNo = XMLFuncs.FindNodeNonRecursive("lineno", prodNode).InnerText;
                    string code = XMLFuncs.FindNodeNonRecursive("code", prodNode).InnerText;
                    float qty = float.Parse(XMLFuncs.FindNodeNonRecursive("qty", prodNode).InnerText, System.Globalization.CultureInfo.InvariantCulture);

                    ServerReturnExtraInfo info = new ServerReturnExtraInfo(ooRef, int.Parse(lineNo), int.Parse(ID));

                    newList.Add(new PendingChange() { ChangeType = PendingChangeType.ReceiptRequest, Code = code, Qty = qty, ExtraInfo = info.ToString()});
                }
            }


            foreach (PendingChange ch in newList)
            {
                // The check on type and extrainfo keeps a re-sent reply from adding the same
                // receipt line twice.
                string sql = "SELECT COUNT(*) FROM oostock_pendingchanges WHERE type = '" + ch.ChangeType.ToString() + "' AND extrainfo = '" + DatabaseSQLite.Sanitize(ch.ExtraInfo) + "';";

                if (DatabaseSQLite.ExecuteScalarInt(TSetupBase.Database.SystemDatabase.ConnectionString, sql) == 0)
                {
                    ch.SaveToDB();
                }
            }

            // The notification is shown whenever the reply listed products, even if every one was
            // already stored.
            if (newList.Count > 0)
            {
                OOStockHelpers.ShowStockNotification();
            }
        }

        /// <summary>
        /// Same as ProcessReceiptNode but builds ServerReturn rows. Nothing here catches, so a
        /// missing node or bad number reaches the caller after earlier rows are saved.
        /// </summary>
        public static void ProcessReturnRequest(XmlNode returnsNode)
        {
            List<XmlNode> returnNodes = XMLFuncs.FindNodesNonRecursive("return", returnsNode);
            PendingChangeList newList = new PendingChangeList();

            foreach (XmlNode returnNode in returnNodes)
            {
                string ID = XMLFuncs.FindNodeNonRecursive("id", returnNode).InnerText;
                string ooRef = XMLFuncs.FindNodeNonRecursive("ooref", returnNode).InnerText;

                //Process the Products
                XmlNode productsNode = XMLFuncs.FindNodeNonRecursive("products", returnNode);
                foreach (XmlNode prodNode in XMLFuncs.FindNodesNonRecursive("product", productsNode))
                {
                    string lineNo = XMLFuncs.FindNodeNonRecursive("lineno", prodNode).InnerText;
                    string code = XMLFuncs.FindNodeNonRecursive("code", prodNode).InnerText;
                    float qty = float.Parse(XMLFuncs.FindNodeNonRecursive("qty", prodNode).InnerText, System.Globalization.CultureInfo.InvariantCulture);

                    ServerReturnExtraInfo info = new ServerReturnExtraInfo(ooRef, int.Parse(lineNo), int.Parse(ID));

                    newList.Add(new PendingChange() { ChangeType = PendingChangeType.ServerReturn, Code = code, Qty = qty, ExtraInfo = info.ToString() });
                }
            }

            foreach (PendingChange ch in newList)
            {
                string sql = "SELECT COUNT(*) FROM oostock_pendingchanges WHERE type = '" + ch.ChangeType.ToString() + "' AND extrainfo = '" + DatabaseSQLite.Sanitize(ch.ExtraInfo) + "';";

                if (DatabaseSQLite.ExecuteScalarInt(TSetupBase.Database.SystemDatabase.ConnectionString, sql) == 0)
                {
                    ch.SaveToDB();
                }
            }

            if (newList.Count > 0)
            {
                OOStockHelpers.ShowStockNotification();
            }
        }

        /// <summary>
        /// Finds the &lt;returns&gt; child and turns any exception into an alert, so callers of
        /// this overload never see one.
        /// </summary>
        public static void ProcessReturnRequest(XmlElement xMLData)
        {
            try
            {
                ProcessReturnRequest(XMLFuncs.FindNodeNonRecursive("returns", xMLData));
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(6831, "A problem occurred processing a reply to a OOSTOCK, RETURN, REQUEST", e, AlertHandler.ESeverity.Normal);
            }
        }

        /// <summary>
        /// Does nothing when the list is empty. The confirm is queued with ESendingMode.Later and
        /// levels are adjusted straight after, so local stock and pending rows change before the
        /// message goes out.
        /// </summary>
        public void SendPickUpMessages()
        {
            if (this.Count > 0)
            {
                Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.OOStock.Receipt.Confirm confirmMessage = new Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.OOStock.Receipt.Confirm(this);
                confirmMessage.SendMessage("Picking up stock", ESendingMode.Later, SendPortMode.ClearServer);
                AdjustLevelsAndRemove(this);
            }
        }

        /// <summary>
        /// Only AwaitingWOReturn and ServerReturn changes are confirmed; changes of any other type
        /// in the list stay untouched in memory and in the table. User-led returns go first.
        /// </summary>
        public void SendReturnMessages()
        {
            List<PendingChange> userLedData = this.Where(u => u.ChangeType == PendingChangeType.AwaitingWOReturn).ToList();
            List<PendingChange> serverLedData = this.Where(u => u.ChangeType == PendingChangeType.ServerReturn).ToList();

            SendUserLedData(userLedData);

            SendServerLedData(serverLedData);
        }

        /// <summary>
        /// Sends one Return.Confirm for all server-led changes, then removes them and lowers the
        /// levels by their quantities.
        /// </summary>
        private void SendServerLedData(List<PendingChange> serverLedData)
        {
            if (serverLedData.Count > 0)
            {
                Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.OOStock.Return.Confirm confirmMessage = new Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.OOStock.Return.Confirm(serverLedData);
                confirmMessage.SendMessage("Returning stock", ESendingMode.Later, SendPortMode.ClearServer);
                AdjustLevelsAndRemove(serverLedData);
            }
        }

        /// <summary>
        /// Uses the unqualified Confirm, unlike the fully qualified Receipt and Return confirms. It
        /// queues the write-off returns, then removes them and lowers levels the same way.
        /// </summary>
        private void SendUserLedData(List<PendingChange> userLedData)
        {
            if (userLedData.Count > 0)
            {
                Confirm confirmMessage = new Confirm(userLedData);
                confirmMessage.SendMessage("Returning stock", ESendingMode.Later, SendPortMode.ClearServer);
                AdjustLevelsAndRemove(userLedData);
            }
        }
    }
}
