/*
 * Holds one job's stock order line as it passes from a local order request, through server sync,
 * to pick-up and use, and stores it in the stockorderlines table of the local SQLite system
 * database. A part is built from a StockOrderRequest, from a stockorderlines DataRow, or from a
 * server sync XML item. The last two then call CheckJobData, which fills a missing job number,
 * scheduled date and title from the jobs and jobperiods tables. A row is found by its cached P_Id,
 * then by LineID, then by order number plus line number; SaveToDatabase uses this to choose insert
 * or update, and IsPartTheSame uses LineID or order and line number to pair a local part with the
 * server copy that UpdateWithServerPart merges in. The quantity fields, approval status and
 * order-message flag drive the status, display and permission methods.
 */
using System;
using System.Text;
using Aldator.Connect.JobLibrary.Stock.StockNotUsed;
using Aldator.Connect.JobLibrary.Stock.Products;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common;
using System.Data;
using Aldator.Connect.JobLibrary.JobData;
using System.Xml.Serialization;

namespace Aldator.Connect.JobLibrary.Stock.OrderRequest
{
    //summary of a part i.e. merged instead of same directdebit with multiple part entries
    public class PartInProgress
    {
        /// <summary>
        /// Each data group starts as a fresh instance, so the loaders and setters can write into it
        /// without a null check. Any of them can still be replaced through its property setter.
        /// </summary>
        PartIdentityData m_identityData = new PartIdentityData();
        PartItemData m_itemData = new PartItemData();
        PartJobData m_jobData = new PartJobData();
        PartQuantities m_quantities = new PartQuantities();
        PartMiscellaneous m_otherData = new PartMiscellaneous();
        /// <summary>
        /// Not derived here on demand. UpdateWithServerPart sets it to the new GetRefreshStatus
        /// value when a server merge changes the status, and to NoChange otherwise.
        /// </summary>
        StockRefreshStatus m_refreshStatus;

        public StockRefreshStatus RefreshStatus
        {
            get { return m_refreshStatus; }
            set { m_refreshStatus = value; }
        }
        public PartIdentityData IdentityData
        {
            get { return m_identityData; }
            set { m_identityData = value; }
        }
        public PartItemData ItemData
        {
            get { return m_itemData; }
            set { m_itemData = value; }
        }
        public PartJobData JobData
        {
            get { return m_jobData; }
            set { m_jobData = value; }
        }
        public PartQuantities Quantities
        {
            get { return m_quantities; }
            set { m_quantities = value; }
        }
        public PartMiscellaneous OtherData
        {
            get { return m_otherData; }
            set { m_otherData = value; }
        }
        /// <summary>
        /// Builds a part from a stockorderlines row, then looks up any job details the row lacks.
        /// LoadFromDataRow reads every listed column by name, so the row's table must contain all
        /// of them.
        /// </summary>
        public PartInProgress(DataRow row)
        {
            LoadFromDataRow(row);
            CheckJobData();
        }


        /// <summary>
        /// Builds a new part from a local order request. It has no order number or database id yet,
        /// so GetRowIdInDB can only find it by the LineID generated below.
        /// </summary>
        public PartInProgress(StockOrderRequest stockOrderRequest)
        {
            SetItemData(stockOrderRequest);

            // JobNo is copied straight from the request. The scheduled date is read from
            // jobperiods, and if that lookup fails the date keeps its default value.
            JobData.JobID = stockOrderRequest.JobID;
            JobData.JobNo = stockOrderRequest.JobNumber;
            LoadScheduledDT();

            // A new 32-character hex GUID with no dashes. GetRowIdInDB and IsPartTheSame
            // match on it before the server assigns an order number and line number.
            IdentityData.LineID = Guid.NewGuid().ToString("N");

            // A used part records its quantity as already used and needs no order; otherwise the
            // same quantity becomes the amount to order. The double quantity is narrowed to float
            // in both branches.
            if (stockOrderRequest.IsUsedPart)
            {
                Quantities.QtyUsed = (float)stockOrderRequest.Quantity;
            }
            else
            {
                Quantities.QtyToOrder = (float)stockOrderRequest.Quantity;
            }
        }



        /// <summary>
        /// Copies the same six item fields, in the same way, as SetItemData.
        /// </summary>
        public void SetCodeData(StockOrderRequest stockOrderRequest)
        {
            ItemData.Code = stockOrderRequest.Code;
            ItemData.Description = stockOrderRequest.Description;
            ItemData.UnitCost = (float)stockOrderRequest.Cost;
            ItemData.Supplier = stockOrderRequest.Supplier;
            ItemData.SupplierRef = stockOrderRequest.SupplierRef;
            ItemData.UnitCode = stockOrderRequest.UnitCode;
        }


        /// <summary>
        /// Builds a part from one server sync item node. Fields whose nodes are absent keep their
        /// default values before CheckJobData fills in job details.
        /// </summary>
        public PartInProgress(XmlNode itemNode)
        {
            LoadFromServerSyncXml(itemNode);
            CheckJobData();
        }

        /// <summary>
        /// Builds one item element for the post-back document. The document is used only to create
        /// nodes, and the caller must append the returned element itself.
        /// </summary>
        public XmlElement CreateServerXml(ref XmlDocument parentDoc)
        {
            XmlElement item = parentDoc.CreateElement("item");

            //always send orderno and lineid in post back xml
            if (IdentityData.OrderNo != "" && IdentityData.OrderNo != "0")
            {
                XmlElement orderNo = parentDoc.CreateElement("orderno");
                orderNo.InnerText = IdentityData.OrderNo;
                item.AppendChild(orderNo);

                //always send lineID as orders may have duplicate line numbers
                if (IdentityData.LineID != "")
                {
                    XmlElement lineID = parentDoc.CreateElement("lineid");
                    lineID.InnerText = IdentityData.LineID;
                    item.AppendChild(lineID);
                }

                // -1 means no line number has been assigned, so the element is left out.
                if (IdentityData.LineNo != -1)
                {
                    XmlElement lineNo = parentDoc.CreateElement("lineno");
                    lineNo.InnerText = IdentityData.LineNo.ToString();
                    item.AppendChild(lineNo);
                }
            }

            XmlElement code = parentDoc.CreateElement("code");
            code.InnerText = ItemData.Code;
            item.AppendChild(code);
            
            // Only the used quantity is posted back. Ordered, picked-up and cancelled quantities
            // come from the server and are not sent.
            XmlElement used = parentDoc.CreateElement("usedqty");
            used.InnerText = this.Quantities.QtyUsed.ToString();
            item.AppendChild(used);

            return item;
        }
        
        /// <summary>
        /// Fills this part from a server item. A field is overwritten only when its node exists,
        /// and some fields also require non-empty text. If any conversion throws, an alert is
        /// raised and the part is left holding whatever was read before the failure, without
        /// rethrowing.
        /// </summary>
        public void LoadFromServerSyncXml(XmlNode itemNode)
        {
            try
            {
                // The updated time comes from an attribute on the item node itself; every other
                // field comes from a child node found by name.
                string updatedDT = XMLFuncs.FindAttributeValue("updateddt", itemNode, "");
                if(updatedDT != "")
                {
                    OtherData.UpdatedDT = TConverting.ToDateTime(updatedDT);
                }

                XmlNode nodeToFind = null;

                nodeToFind = XMLFuncs.FindNode("orderno", itemNode);
                if (nodeToFind != null)
                {
                    IdentityData.OrderNo = nodeToFind.InnerText;
                }

                nodeToFind = XMLFuncs.FindNode("jobid", itemNode);
                if (nodeToFind != null)
                {
                    JobData.JobID = TConverting.ToInt(nodeToFind.InnerText);
                }

                nodeToFind = XMLFuncs.FindNode("lineno", itemNode);
                if (nodeToFind != null)
                {
                    IdentityData.LineNo = TConverting.ToInt(nodeToFind.InnerText);
                }

                // The server's product node supplies the local Code.
                nodeToFind = XMLFuncs.FindNode("product", itemNode);
                if (nodeToFind != null)
                {
                    ItemData.Code = nodeToFind.InnerText;
                }

                nodeToFind = XMLFuncs.FindNode("description", itemNode);
                if (nodeToFind != null)
                {
                    ItemData.Description = nodeToFind.InnerText;
                }

                nodeToFind = XMLFuncs.FindNode("unitcode", itemNode);
                if (nodeToFind != null)
                {
                    ItemData.UnitCode = nodeToFind.InnerText;
                }

                nodeToFind = XMLFuncs.FindNode("supplier", itemNode);
                if (nodeToFind != null)
                {
                    ItemData.Supplier = nodeToFind.InnerText;
                }

                nodeToFind = XMLFuncs.FindNode("supplierref", itemNode);
                if (nodeToFind != null)
                {
                    ItemData.SupplierRef = nodeToFind.InnerText;
                }

                nodeToFind = XMLFuncs.FindNode("orderedqty", itemNode);
                if (nodeToFind != null)
                {
                    Quantities.QtyOrdered = TConverting.ToFloat(nodeToFind.InnerText);
                }

                nodeToFind = XMLFuncs.FindNode("cancelledqty", itemNode);
                if (nodeToFind != null)
                {
                    Quantities.QtyCancelled = TConverting.ToFloat(nodeToFind.InnerText);
                }

                nodeToFind = XMLFuncs.FindNode("collectedqty", itemNode);
                if (nodeToFind != null)
                {
                    //note when getting other data from server (combining of same parts(this looks for collectedqty) from different orders)
                    //this function getting that info is handled externally in the syncmanager!   
                    Quantities.QtyPickedUp = TConverting.ToFloat(nodeToFind.InnerText);
                }

                nodeToFind = XMLFuncs.FindNode("usedqty", itemNode);
                if (nodeToFind != null)
                {
                    Quantities.QtyUsed = TConverting.ToFloat(nodeToFind.InnerText);
                }

                nodeToFind = XMLFuncs.FindNode("unitcost", itemNode);
                if (nodeToFind != null)
                {
                    ItemData.UnitCost = TConverting.ToFloat(nodeToFind.InnerText);
                }

                nodeToFind = XMLFuncs.FindNode("linecost", itemNode);
                if (nodeToFind != null)
                {
                    ItemData.LineCost = TConverting.ToFloat(nodeToFind.InnerText);
                }

                nodeToFind = XMLFuncs.FindNode("completeddt", itemNode);
                if (nodeToFind != null)
                {
                    OtherData.CompletedDT = TConverting.ToDateTime(nodeToFind.InnerText);
                }

                nodeToFind = XMLFuncs.FindNode("collectionref", itemNode);
                if (nodeToFind != null && nodeToFind.InnerText != "")
                {
                    OtherData.CollectionRef = nodeToFind.InnerText;
                }

                // The flag set here tells UpdateWithServerPart that the server actually sent an
                // approval value, so a missing node cannot reset a local status. Any non-true text
                // maps to NotYetSent.
                nodeToFind = XMLFuncs.FindNode("awaitingapproval", itemNode);
                if (nodeToFind != null && nodeToFind.InnerText != "")
                {
                    OtherData.ApprovalStatus = TConverting.ToBoolean(nodeToFind.InnerText) ? ApprovalStatus.AwaitingApproval : ApprovalStatus.NotYetSent;
                    OtherData.HasAwaitingApprovalBeenUpdatedFromServer = true;
                }

                // The server echoes the LineID the app generated, which lets IsPartTheSame match
                // this item to the local part by id.
                nodeToFind = XMLFuncs.FindNode("clientlineid", itemNode);
                if (nodeToFind != null && nodeToFind.InnerText != "")
                {
                    IdentityData.LineID = nodeToFind.InnerText;
                }

                // Runs after awaitingapproval, so an ordernotsent purchase order status (compared
                // in lower case) overrides the approval status set above.
                nodeToFind = XMLFuncs.FindNode("postatus", itemNode);
                if (nodeToFind != null && nodeToFind.InnerText != "")
                {
                    const string NOT_SENT_STRING="ordernotsent";
                    if(nodeToFind.InnerText.ToLower() == NOT_SENT_STRING)
                    {
                        OtherData.ApprovalStatus = ApprovalStatus.AwaitingSendingToSupplier;
                    }
                }

                // Skipped if an earlier step throws, because the catch jumps past it.
                OtherData.HasNewOrderMsgBeenGenerated = true; //if you have the part it must be being ordered         
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5641, "A problem occurred loading a PartInProgress from xml [" + itemNode.InnerXml + "]", ex, SystemAlert.AlertType.Communication);
            }
        }

        /// <summary>
        /// Creates and saves a PartNotUsed record carrying this part's item and job data, order
        /// number and line number. The record gets a new LineID of its own. This part's own
        /// stockorderlines row is not touched here.
        /// </summary>
        public PartNotUsed MoveToStockNotUsedTable(string jobDescription)
        {
            //note does it matter if we lose lineid,orderno with this deprecated table  depends if you can find same part twice in returned parts!!!!
            

            PartNotUsed part = new PartNotUsed();
            part.IdentityData = new PartIdentityData();
            part.IdentityData.LineNo = IdentityData.LineNo;
            part.IdentityData.OrderNo = IdentityData.OrderNo;
            part.IdentityData.LineID = Guid.NewGuid().ToString("N");
            part.ItemData = ItemData;
            part.JobData = JobData;
            // Passing null triggers a title lookup in the jobs table. An empty string is kept as
            // the title without a lookup. A failed lookup is logged and leaves the title empty.
            if (jobDescription == null)
            {
                jobDescription = "";
                try
                {
                    string query = "SELECT title from jobs WHERE id = " + DatabaseSQLite.Sanitize(JobData.JobID);
                    DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query);
                    if (dt.Rows.Count > 0)
                    {
                        jobDescription = dt.Rows[0][0].ToString();
                    }
                }
                catch (Exception)
                {
                    Log.WriteLog("Could not get job description", ELogType.Error);
                }
            }
            part.JobData.JobTitle = jobDescription;
            part.OtherData.CollectionRef = OtherData.CollectionRef;
            // The returned part is located at the current user's stock location, not at any
            // location stored on this part.
            part.OtherData.Location = TStockProductsManager.GetUsersStockLocation();

            //note used is left at 0 as this is being returned
            part.QuantityData.QtyPickedUp = Quantities.QtyPickedUpTemp;


            //must save so get the db id
            part.SaveToDatabase();

            return part;
        }

        /// <summary>
        /// Deletes this part's row by its cached id. -1 means the part was never saved or looked
        /// up, so nothing is deleted. P_IdStockTable keeps its value after the delete.
        /// </summary>
        public void RemoveFromDatabase()
        {
            if (IdentityData.P_IdStockTable == -1)
            {
                return;
            }

            string query = "DELETE FROM stockorderlines WHERE P_Id = " + IdentityData.P_IdStockTable.ToString();
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query);
            return;
        }

        /// <summary>
        /// Reads the job's scheduled date from the first matching jobperiods row. It returns true
        /// only when a row was found. A JobID of 0 returns false without querying, and a query
        /// failure raises an alert and returns false.
        /// </summary>
        public bool LoadScheduledDT()
        {
            bool success = false;
            try
            {
                if (JobData.JobID == 0)
                {
                    return false;
                }

                string query = "SELECT scheduleddt FROM jobperiods WHERE jobid = " + DatabaseSQLite.Sanitize(JobData.JobID) + "";
                DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query);
                if (dt.Rows.Count > 0)
                {
                    JobData.ScheduledDate = TConverting.ToDateTime(dt.Rows[0][0].ToString());
                    success = true;
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5635, "A problem occurred getting the scheduled dt for part [" + ItemData.Code + "] in job [" + JobData.JobID.ToString() + "]", ex, SystemAlert.AlertType.Communication);
            }
            return success;
        }

        /// <summary>
        /// Same pattern as LoadScheduledDT, but it reads the display id from the jobs table into
        /// JobNo. It returns false for JobID 0, for no row, or when the query fails.
        /// </summary>
        public bool LoadJobNo()
        {
            bool success = false;
            try
            {
                if (JobData.JobID == 0)
                {
                    return false;
                }

                string query = "SELECT displayid FROM jobs WHERE id = '" + DatabaseSQLite.Sanitize(JobData.JobID) + "'";
                DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query);
                if (dt.Rows.Count > 0)
                {
                    JobData.JobNo = dt.Rows[0][0].ToString();
                    success = true;
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5659, "A problem occurred looking up the jobno for jobid [" + JobData.JobID.ToString() + "]", ex, SystemAlert.AlertType.Sys);
            }
            return success;
        }

        /// <summary>
        /// Inserts when no matching row exists and updates otherwise. GetRowIdInDB also caches
        /// the row id used by the update's WHERE clause.
        /// </summary>
        public void SaveToDatabase()
        {
            try
            {
                if (GetRowIdInDB() == -1)
                {
                    //insert
                    InsertIntoTable();
                }
                else
                {
                    //update
                    UpdateIntoTable();
                }
            }
            catch (Exception ex)
            {
                // The exception is rethrown after the alert, so callers such as
                // MoveToStockNotUsedTable's PartNotUsed counterpart must handle failures
                // themselves.
                AlertHandler.SendAlert(5634, "An error occured saving parts to the local database.", ex);
                throw;
            }
        }

        /// <summary>
        /// Appends one new stockorderlines row. The column list and the values must stay in the
        /// same order: 27 columns, each value single-quoted after Sanitize. QtyCancelledTemp goes
        /// to QtyCancelledPending, and the approval status is stored as the character
        /// ConvertApprovalStatusToDBChar returns.
        /// </summary>
        private void InsertIntoTable()
        {
            StringBuilder insertQuery = new StringBuilder();

            insertQuery.Append("INSERT into stockorderlines (JobID,JobNo,JobTitle,ScheduledDate,Code,description,unitcode,supplier,supplierref,unitcost,linecost,OrderNo");
            insertQuery.Append(",LineID,LineNo,QtyToOrder,QtyOrdered,QtyPickedUp,QtyUsed,QtyCancelled,CompletedDT,hasnewordermsgbeengenerated,");
            insertQuery.Append("confirmed,updateddt,isspecialorder,CollectionRef, QtyCancelledPending, awaitingapproval) VALUES (");

            insertQuery.Append("'" + DatabaseSQLite.Sanitize(JobData.JobID) + "',");
            insertQuery.Append("'" + DatabaseSQLite.Sanitize(JobData.JobNo) + "',");
            insertQuery.Append("'" + DatabaseSQLite.Sanitize(JobData.JobTitle) + "',");
            insertQuery.Append("'" + DatabaseSQLite.Sanitize(JobData.ScheduledDate) + "',");
            insertQuery.Append("'" + DatabaseSQLite.Sanitize(ItemData.Code) + "',");
            insertQuery.Append("'" + DatabaseSQLite.Sanitize(ItemData.Description) + "',");
            insertQuery.Append("'" + DatabaseSQLite.Sanitize(ItemData.UnitCode) + "',");
            insertQuery.Append("'" + DatabaseSQLite.Sanitize(ItemData.Supplier) + "',");
            insertQuery.Append("'" + DatabaseSQLite.Sanitize(ItemData.SupplierRef) + "',");
            insertQuery.Append("'" + DatabaseSQLite.Sanitize(ItemData.UnitCost) + "',");
            insertQuery.Append("'" + DatabaseSQLite.Sanitize(ItemData.LineCost) + "',");
            insertQuery.Append("'" + DatabaseSQLite.Sanitize(IdentityData.OrderNo) + "',");
            insertQuery.Append("'" + DatabaseSQLite.Sanitize(IdentityData.LineID) + "',");
            insertQuery.Append("'" + DatabaseSQLite.Sanitize(IdentityData.LineNo) + "',");
            insertQuery.Append("'" + DatabaseSQLite.Sanitize(Quantities.QtyToOrder) + "',");
            insertQuery.Append("'" + DatabaseSQLite.Sanitize(Quantities.QtyOrdered) + "',");
            insertQuery.Append("'" + DatabaseSQLite.Sanitize(Quantities.QtyPickedUp) + "',");
            insertQuery.Append("'" + DatabaseSQLite.Sanitize(Quantities.QtyUsed) + "',");
            insertQuery.Append("'" + DatabaseSQLite.Sanitize(Quantities.QtyCancelled) + "',");
            insertQuery.Append("'" + DatabaseSQLite.Sanitize(OtherData.CompletedDT) + "',");
            insertQuery.Append("'" + DatabaseSQLite.Sanitize(OtherData.HasNewOrderMsgBeenGenerated) + "',");
            insertQuery.Append("'" + DatabaseSQLite.Sanitize(OtherData.Confirmed) + "',");
            insertQuery.Append("'" + DatabaseSQLite.Sanitize(OtherData.UpdatedDT) + "',");
            insertQuery.Append("'" + DatabaseSQLite.Sanitize(OtherData.IsSpecialOrder) + "',");
            insertQuery.Append("'" + DatabaseSQLite.Sanitize(OtherData.CollectionRef) + "',");
            insertQuery.Append("'" + DatabaseSQLite.Sanitize(Quantities.QtyCancelledTemp) + "',");
            insertQuery.Append("'" + DatabaseSQLite.Sanitize(PartMiscellaneous.ConvertApprovalStatusToDBChar(OtherData.ApprovalStatus)) + "')");

            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, insertQuery.ToString());

            // The new row id is read back by LineID, taking the newest matching row,
            // and P_IdStockTable stays unchanged if no row is found.
            string query = "Select P_Id from stockorderlines where LineID = '" + DatabaseSQLite.Sanitize(IdentityData.LineID) + "' ORDER BY P_Id DESC";
            DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query);
            // Caching the id here means the next SaveToDatabase goes straight to UpdateIntoTable
            // instead of searching again.
            if (dt.Rows.Count > 0)
            {
                IdentityData.P_IdStockTable = TConverting.ToInt(dt.Rows[0][0].ToString());
            }
        }

        /// <summary>
        /// Rewrites every column of the row whose id GetRowIdInDB cached. UpdatedDT is
        /// written, although the insert column order differs.
        /// </summary>
        private void UpdateIntoTable()
        {
            // Column names match InsertIntoTable and LoadFromDataRow. A column added to one of the
            // three must be added to the other two to survive a save and reload.
            StringBuilder updateQuery = new StringBuilder();

            updateQuery.Append("UPDATE stockorderlines SET ");
            updateQuery.Append("JobID = '" + DatabaseSQLite.Sanitize(JobData.JobID) + "',");
            updateQuery.Append("JobNo = '" + DatabaseSQLite.Sanitize(JobData.JobNo) + "',");
            updateQuery.Append("JobTitle = '" + DatabaseSQLite.Sanitize(JobData.JobTitle) + "',");
            updateQuery.Append("ScheduledDate = '" + DatabaseSQLite.Sanitize(JobData.ScheduledDate) + "',");
            updateQuery.Append("Code = '" + DatabaseSQLite.Sanitize(ItemData.Code) + "',");
            updateQuery.Append("description = '" + DatabaseSQLite.Sanitize(ItemData.Description) + "',");
            updateQuery.Append("unitcode = '" + DatabaseSQLite.Sanitize(ItemData.UnitCode) + "',");
            updateQuery.Append("supplier = '" + DatabaseSQLite.Sanitize(ItemData.Supplier) + "',");
            updateQuery.Append("supplierref = '" + DatabaseSQLite.Sanitize(ItemData.SupplierRef) + "',");
            updateQuery.Append("unitcost = '" + DatabaseSQLite.Sanitize(ItemData.UnitCost) + "',");
            updateQuery.Append("linecost = '" + DatabaseSQLite.Sanitize(ItemData.LineCost) + "',");
            updateQuery.Append("OrderNo = '" + DatabaseSQLite.Sanitize(IdentityData.OrderNo) + "',");
            updateQuery.Append("LineID = '" + DatabaseSQLite.Sanitize(IdentityData.LineID) + "',");
            updateQuery.Append("LineNo = '" + DatabaseSQLite.Sanitize(IdentityData.LineNo) + "',");
            updateQuery.Append("QtyToOrder = '" + DatabaseSQLite.Sanitize(Quantities.QtyToOrder) + "',");
            updateQuery.Append("QtyOrdered = '" + DatabaseSQLite.Sanitize(Quantities.QtyOrdered) + "',");
            updateQuery.Append("QtyPickedUp = '" + DatabaseSQLite.Sanitize(Quantities.QtyPickedUp) + "',");
            updateQuery.Append("QtyUsed = '" + DatabaseSQLite.Sanitize(Quantities.QtyUsed) + "',");
            updateQuery.Append("QtyCancelled = '" + DatabaseSQLite.Sanitize(Quantities.QtyCancelled) + "',");
            updateQuery.Append("CompletedDT = '" + DatabaseSQLite.Sanitize(OtherData.CompletedDT) + "',");
            updateQuery.Append("hasnewordermsgbeengenerated = '" + DatabaseSQLite.Sanitize(OtherData.HasNewOrderMsgBeenGenerated) + "',");
            updateQuery.Append("confirmed = '" + DatabaseSQLite.Sanitize(OtherData.Confirmed) + "',");
            updateQuery.Append("isspecialorder = '" + DatabaseSQLite.Sanitize(OtherData.IsSpecialOrder) + "',");
            updateQuery.Append("updateddt = '" + DatabaseSQLite.Sanitize(OtherData.UpdatedDT) + "',");
            updateQuery.Append("CollectionRef = '" + DatabaseSQLite.Sanitize(OtherData.CollectionRef) + "',");
            updateQuery.Append("QtyCancelledPending = '" + DatabaseSQLite.Sanitize(Quantities.QtyCancelledTemp) + "',");
            updateQuery.Append("awaitingapproval = '" + DatabaseSQLite.Sanitize(PartMiscellaneous.ConvertApprovalStatusToDBChar(OtherData.ApprovalStatus)) + "' ");
            // P_IdStockTable must already be set, which SaveToDatabase ensures by calling
            // GetRowIdInDB first.
            updateQuery.Append("WHERE P_Id = " + DatabaseSQLite.Sanitize(IdentityData.P_IdStockTable) + "");

            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, updateQuery.ToString());
        }

        /// <summary>
        /// Returns the stockorderlines P_Id for this part, or -1 when no row matches, and caches
        /// any id it finds. When several rows match, the first returned row wins.
        /// </summary>
        public int GetRowIdInDB()
        {
            //if we know the id no search
            if (IdentityData.P_IdStockTable != -1)
            {
                return IdentityData.P_IdStockTable;
            }

            string query;
            //firstly search by line id it may have been generated by us
            if (IdentityData.LineID != "")
            {
                query = "SELECT P_Id FROM stockorderlines WHERE LineID = '" + DatabaseSQLite.Sanitize(IdentityData.LineID) + "'";
                DataTable lineIDDT = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query);
                if (lineIDDT.Rows.Count == 0)
                {
                    return -1;
                }
                else
                {
                    IdentityData.P_IdStockTable = TConverting.ToInt(lineIDDT.Rows[0].ItemArray[0].ToString());
                    return IdentityData.P_IdStockTable;
                }
            }
            //then search order no and line no in case it was generated by external system
            else if (IdentityData.OrderNo != "")
            {

                // The order number is quoted but the line number is written as a bare integer.
                // With an unassigned line number of -1, only rows also stored with -1 match.
                query = "SELECT P_Id FROM stockorderlines WHERE OrderNo = '" + DatabaseSQLite.Sanitize(IdentityData.OrderNo) + "' AND LineNo = " + IdentityData.LineNo.ToString();
                DataTable orderLineNoDT = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query);
                if (orderLineNoDT.Rows.Count == 0)
                {
                    return -1;
                }
                else
                {
                    IdentityData.P_IdStockTable = TConverting.ToInt(orderLineNoDT.Rows[0].ItemArray[0].ToString());
                    return IdentityData.P_IdStockTable;
                }
            }
            else //brand new item ordered on phone
            {
                return -1;
            }
        }

        /// <summary>
        /// Copies each stockorderlines column into this part. Null or DBNull values leave the field
        /// at its current value. The DataRow indexer throws if a named column is missing from the
        /// row's table.
        /// </summary>
        public void LoadFromDataRow(DataRow row)
        {
            object temp;

            temp = row["P_Id"];
            if (temp != null && !(temp is DBNull))
            {
                IdentityData.P_IdStockTable = TConverting.ToInt(temp.ToString());
            }

            temp = row["JobID"];
            if (temp != null && !(temp is DBNull))
            {
                JobData.JobID = TConverting.ToInt(temp.ToString());
            }

            temp = row["JobNo"];
            if (temp != null && !(temp is DBNull))
            {
                JobData.JobNo = temp.ToString();
            }

            temp = row["ScheduledDate"];
            if (temp != null && !(temp is DBNull))
            {
                JobData.ScheduledDate = TConverting.ToDateTime(temp.ToString());
            }

            temp = row["Code"];
            if (temp != null && !(temp is DBNull))
            {
                ItemData.Code = temp.ToString();
            }


            temp = row["description"];
            if (temp != null && !(temp is DBNull))
            {
                ItemData.Description = temp.ToString();
            }

            temp = row["unitcode"];
            if (temp != null && !(temp is DBNull))
            {
                ItemData.UnitCode = temp.ToString();
            }

            temp = row["supplier"];
            if (temp != null && !(temp is DBNull))
            {
                ItemData.Supplier = temp.ToString();
            }

            temp = row["supplierref"];
            if (temp != null && !(temp is DBNull))
            {
                ItemData.SupplierRef = temp.ToString();
            }

            temp = row["unitcost"];
            if (temp != null && !(temp is DBNull))
            {
                ItemData.UnitCost = TConverting.ToFloat(temp.ToString());
            }

            temp = row["linecost"];
            if (temp != null && !(temp is DBNull))
            {
                ItemData.LineCost = TConverting.ToFloat(temp.ToString());
            }

            temp = row["OrderNo"];
            if (temp != null && !(temp is DBNull))
            {
                IdentityData.OrderNo = temp.ToString();
            }

            temp = row["LineID"];
            if (temp != null && !(temp is DBNull))
            {
                IdentityData.LineID = temp.ToString();
            }

            temp = row["LineNo"];
            if (temp != null && !(temp is DBNull))
            {
                IdentityData.LineNo = TConverting.ToInt(temp.ToString());
            }

            temp = row["QtyToOrder"];
            if (temp != null && !(temp is DBNull))
            {
                Quantities.QtyToOrder = TConverting.ToFloat(temp.ToString());
            }

            temp = row["QtyOrdered"];
            if (temp != null && !(temp is DBNull))
            {
                Quantities.QtyOrdered = TConverting.ToFloat(temp.ToString());
            }

            temp = row["QtyPickedUp"];
            if (temp != null && !(temp is DBNull))
            {
                Quantities.QtyPickedUp = TConverting.ToFloat(temp.ToString());
            }

            temp = row["QtyUsed"];
            if (temp != null && !(temp is DBNull))
            {
                Quantities.QtyUsed = TConverting.ToFloat(temp.ToString());
            }

            temp = row["QtyCancelled"];
            if (temp != null && !(temp is DBNull))
            {
                Quantities.QtyCancelled = TConverting.ToFloat(temp.ToString());
            }

            temp = row["CompletedDT"];
            if (temp != null && !(temp is DBNull))
            {
                OtherData.CompletedDT = TConverting.ToDateTime(temp.ToString());
            }

            temp = row["updateddt"];
            if (temp != null && !(temp is DBNull))
            {
                OtherData.UpdatedDT = TConverting.ToDateTime(temp.ToString());
            }

            temp = row["confirmed"];
            if (temp != null && !(temp is DBNull))
            {
                OtherData.Confirmed = TConverting.ToBoolean(temp.ToString());
            }

            temp = row["hasnewordermsgbeengenerated"];
            if (temp != null && !(temp is DBNull))
            {
                OtherData.HasNewOrderMsgBeenGenerated = TConverting.ToBoolean(temp.ToString());
            }

            temp = row["isspecialorder"];
            if (temp != null && !(temp is DBNull))
            {
                OtherData.IsSpecialOrder = TConverting.ToBoolean(temp.ToString());
            }

            temp = row["CollectionRef"];
            if (temp != null && !(temp is DBNull))
            {
                OtherData.CollectionRef = temp.ToString();
            }

            // The stored pending cancelled quantity reloads into QtyCancelledTemp, mirroring the
            // insert and update mapping.
            temp = row["QtyCancelledPending"];
            if (temp != null && !(temp is DBNull))
            {
                Quantities.QtyCancelledTemp = TConverting.ToFloat(temp.ToString());
            }

            temp = row["awaitingapproval"];
            if (temp != null && !(temp is DBNull))
            {
                OtherData.ApprovalStatus = PartMiscellaneous.ConvertDBCharToApprovalStatus(temp.ToString());
            }

            temp = row["JobTitle"];
            if (temp != null && !(temp is DBNull))
            {
                JobData.JobTitle = temp.ToString();
            }

        }

        /// <summary>
        /// The text is the product code, followed by whatever PartQuantities.ToString produces.
        /// </summary>
        public override string ToString()
        {
            return ItemData.Code + ", " + Quantities.ToString();
        }

        /// <summary>
        /// Plain equality of the two statuses.
        /// </summary>
        public static bool MatchingStockOrderRefreshStatus(StockRefreshStatus status1, StockRefreshStatus status2)
        {
            if (status1 == status2)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns a display label, checked in this order. Confirmed with none used is "None used";
        /// any used quantity is "Used"; any picked-up quantity is "Available"; otherwise "Ordered".
        /// For example, QtyUsed 0, QtyPickedUp 2 and not confirmed gives "Available".
        /// </summary>
        public string GetStatus()
        {
            if (OtherData.Confirmed && Quantities.QtyUsed == 0)
            {
                return "None used";
            }
            else if (Quantities.QtyUsed > 0)
            {
                return "Used";
            }
            else if (Quantities.QtyPickedUp > 0)
            {
                return "Available";
            }
            else
            {
                return "Ordered";
            }
        }

        /// <summary>
        /// Classifies the part by its most advanced stage; the first matching test wins. For
        /// example, QtyOrdered 3 and QtyToOrder 3 with status AwaitingApproval skips ToCollect,
        /// which needs NotYetSent, and returns ToOrder. Cancel is returned only when nothing was
        /// used, picked up, collectable or to be ordered. With no test matching, the result is
        /// NoChange.
        /// </summary>
        public StockRefreshStatus GetRefreshStatus()
        {
            StockRefreshStatus refreshStatus = StockRefreshStatus.NoChange;


            //sea of ifs really needed with all these situations

            //check have we used this part not dependent on order confirmation
            if (OtherData.Confirmed || Quantities.QtyUsed > 0)
            {
                refreshStatus = StockRefreshStatus.Used;
            }
            //check have we picked it up and should have used it
            else if (Quantities.QtyPickedUp > 0)
            {
                refreshStatus = StockRefreshStatus.ToUse;
            }
            //check if the part has been ordered and has been confirmed by us that the order message has been sent
            else if (Quantities.QtyOrdered > 0 && OtherData.ApprovalStatus == ApprovalStatus.NotYetSent)
            {
                refreshStatus = StockRefreshStatus.ToCollect;
            }
            //check for new parts being ordered but which haven't made it to the head office yet
            else if (Quantities.QtyToOrder > 0)
            {
                refreshStatus = StockRefreshStatus.ToOrder;
            }
            else if (Quantities.QtyCancelled > 0)
            {
                refreshStatus = StockRefreshStatus.Cancel;
            }

            return refreshStatus;
        }

        /// <summary>
        /// Builds the parts summary text, with quantities to one decimal place. A part that is not
        /// a special order shows only its used quantity. A special order shows its order stage, or
        /// its remaining and cancelled amounts once processed.
        /// </summary>
        public string GetCPartsString()
        {
            if (!OtherData.IsSpecialOrder)
            {
                return "Used: " + Quantities.QtyUsed.ToString("0.0");
            }
            else
            {
                string returnString = "";

                if (!OtherData.HasNewOrderMsgBeenGenerated)
                {
                    return "Not yet ordered: " + Quantities.QtyToOrder.ToString("0.0");
                }

                if (OtherData.ApprovalStatus == ApprovalStatus.AwaitingApproval)
                {
                    return "Awaiting approval: " + Quantities.QtyToOrder.ToString("0.0");
                }

                if (
                    OtherData.ApprovalStatus == ApprovalStatus.NotYetSent ||
                    OtherData.ApprovalStatus == ApprovalStatus.SentButNotAcknowledged
                    )
                {
                    return "Awaiting processing: " + Quantities.QtyToOrder.ToString("0.0");
                }

                // Both cancelled figures count here. For example, ordered 5, picked up 2,
                // cancelled 1 and pending cancel 1 gives "To pick up: 1.0; Cancelled: 2.0". If
                // both amounts are zero or less, the result is an empty string.
                float cancelled = Quantities.QtyCancelled + Quantities.QtyCancelledTemp;
                float toPickedUp = (Quantities.QtyOrdered - (Quantities.QtyPickedUp + Quantities.QtyCancelled + Quantities.QtyCancelledTemp));

                if (toPickedUp > 0)
                {
                    returnString += "To pick up: " + toPickedUp.ToString("0.0");
                }
                if (cancelled > 0)
                {
                    if (returnString.Length > 0)
                    {
                        returnString += "; ";
                    }
                    returnString += "Cancelled: " + cancelled.ToString("0.0");
                }

                return returnString;
            }

        }

        /// <summary>
        /// Chooses the single quantity shown for the part. Before an order message exists it is the
        /// used quantity when nothing is to be ordered, and the amount to order otherwise. After
        /// that it is the used quantity, else what is still outstanding, else the picked-up
        /// quantity.
        /// </summary>
        public double GetDisplayQuantity()
        {
            //parts being sent to stock 
            if (!OtherData.HasNewOrderMsgBeenGenerated && Quantities.QtyToOrder == 0)
            {
                return Quantities.QtyUsed;
            }
            else if (!OtherData.HasNewOrderMsgBeenGenerated)
            {
                return Quantities.QtyToOrder;
            }
            else
            {
                //if we use cancel qty on server then - qtycancelled as well
                //other order stock is returned and has been cancelled also
               
                if (Quantities.QtyOrdered > 0)
                {
                    if (Quantities.QtyUsed > 0)
                    {
                        return Quantities.QtyUsed;
                    }
                    else if ((Quantities.QtyOrdered - Quantities.QtyCancelled-Quantities.QtyCancelledTemp - Quantities.QtyPickedUp) != 0)
                    {
                        return Quantities.QtyOrdered - Quantities.QtyCancelled-Quantities.QtyCancelledTemp - Quantities.QtyPickedUp;
                    }
                    else
                    {
                        return Quantities.QtyPickedUp;
                    }
                }
                else
                {
                    return Quantities.QtyToOrder;
                }
            }
        }


        /// <summary>
        /// Only item fields and the display quantity carry over to the request; job data, identity
        /// data and supplier reference do not.
        /// </summary>
        public StockOrderRequest ConvertToStockOrderRequest()
        {
            StockOrderRequest stockOrderRequest = new StockOrderRequest();
            stockOrderRequest.Code = ItemData.Code;
            stockOrderRequest.Quantity = GetDisplayQuantity();
            stockOrderRequest.Description = ItemData.Description;
            stockOrderRequest.Cost = ItemData.UnitCost;
            stockOrderRequest.Supplier = ItemData.Supplier;
            stockOrderRequest.UnitCode = ItemData.UnitCode;
            return stockOrderRequest;
        }



        /// <summary>
        /// Copies item fields from the request, narrowing its double cost to float. The constructor
        /// calls this, and SetCodeData repeats the same copies.
        /// </summary>
        public void SetItemData(StockOrderRequest stockOrderRequest)
        {
            ItemData.Code = stockOrderRequest.Code;
            ItemData.Description = stockOrderRequest.Description;
            ItemData.UnitCost = (float)stockOrderRequest.Cost;
            ItemData.Supplier = stockOrderRequest.Supplier;
            ItemData.SupplierRef = stockOrderRequest.SupplierRef;
            ItemData.UnitCode = stockOrderRequest.UnitCode;
        }

        /// <summary>
        /// A part with no order message generated yet can always be cancelled. After that it needs
        /// a nonzero remainder of ordered minus picked up minus cancelled; the Temp quantities are
        /// not counted. For example, ordered 4, picked up 4 and cancelled 0 gives false.
        /// </summary>
        public bool CanPartBeCancelled()
        {
            if (!OtherData.HasNewOrderMsgBeenGenerated)
            {
                return true;
            }
            else
            {
                if ((Quantities.QtyOrdered - Quantities.QtyPickedUp - Quantities.QtyCancelled) != 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Fills job details only when the job number is empty or the scheduled date is before a
        /// fixed cutoff. A default DateTime is below the cutoff, so an unloaded date triggers the
        /// lookups.
        /// </summary>
        private void CheckJobData()
        {
            if (JobData.JobID == 0)
            {
                //no job id cant look up jobno or scheddt
                return;
            }

            if ((JobData.JobNo == "") || (JobData.ScheduledDate < new DateTime(2010, 1, 1)))
            {
                bool updated = false;
                updated = LoadJobNo();
                // LoadScheduledDT is placed first in the expression so it always runs, even when
                // LoadJobNo has already succeeded.
                updated = LoadScheduledDT() || updated;

                string jobTitle;
                // An empty title from the lookup leaves any existing JobTitle unchanged.
                jobTitle = Job.GetJobTitle(JobData.JobID);
                if (jobTitle != "")
                {
                    JobData.JobTitle = jobTitle;
                    updated = true;
                }
            }
        }



        /// <summary>
        /// Two parts are the same when both have LineIDs and the ids are equal. If either LineID is
        /// empty, they match on order number plus line number. For example, a local part with a
        /// generated LineID but no order number cannot match a server part that lacks clientlineid.
        /// </summary>
        public bool IsPartTheSame(PartInProgress partFromServer)
        {
            // in case the app generates this id
            if ((partFromServer.IdentityData.LineID != "") && (IdentityData.LineID != ""))
            {
                return partFromServer.IdentityData.LineID == IdentityData.LineID;
            }

            // otherwise use the orderno and line
            return ((partFromServer.IdentityData.OrderNo == IdentityData.OrderNo) &&
                    (partFromServer.IdentityData.LineNo == IdentityData.LineNo));
        }



        /// <summary>
        /// Merges a matched server copy into this part. Server values replace the ordered,
        /// cancelled and picked-up quantities, line cost, supplier reference, completed time and
        /// updated time. The local QtyToOrder, QtyUsed and Confirmed keep their values.
        /// RefreshStatus records whether the merge moved the part to a new stage.
        /// </summary>
        public void UpdateWithServerPart(PartInProgress serverPart)
        {
            // if it was added from the app then it may not have the order no so update it
            if (IdentityData.OrderNo == "")
            {
                IdentityData.OrderNo = serverPart.IdentityData.OrderNo;
            }

            //in case of orders with two parts with same code - line number are zero untill synced

            if (IdentityData.LineNo == -1)
            {
                IdentityData.LineNo = serverPart.IdentityData.LineNo;
            }

            // Taken before any server values are applied, so the comparison below reflects only
            // this merge.
            StockRefreshStatus originalStockRefreshStatus = GetRefreshStatus();

            // check the refresh date
            OtherData.UpdatedDT = serverPart.OtherData.UpdatedDT;
            Quantities.QtyOrdered = serverPart.Quantities.QtyOrdered;
            Quantities.QtyCancelled = serverPart.Quantities.QtyCancelled;
            Quantities.QtyPickedUp = serverPart.Quantities.QtyPickedUp;
            ItemData.LineCost = serverPart.ItemData.LineCost;
            ItemData.SupplierRef = serverPart.ItemData.SupplierRef;
            OtherData.CompletedDT = serverPart.OtherData.CompletedDT;

            //note we must check the date on awaitingapprovial if it is sent from server
            if(serverPart.OtherData.HasAwaitingApprovalBeenUpdatedFromServer)
            {
                OtherData.ApprovalStatus = serverPart.OtherData.ApprovalStatus;
            }

            StockRefreshStatus newStockRefreshStatus = GetRefreshStatus();

            //check if the part status has changed
            if (originalStockRefreshStatus != newStockRefreshStatus)
            {
                // For example, a part with QtyToOrder 2, QtyOrdered 0 and status NotYetSent starts
                // as ToOrder. Once the server sends QtyOrdered 2 it becomes ToCollect, and
                // RefreshStatus is set to ToCollect.
                RefreshStatus = newStockRefreshStatus;
            }
            else
            {
                RefreshStatus = StockRefreshStatus.NoChange;
            }
        }



        /// <summary>
        /// True once a completed time after a fixed cutoff has been set. A default or unset time
        /// counts as not completed. IsPartCompleted applies the same test.
        /// </summary>
        public bool IsPartToBeDeleted()
        {
            return (OtherData.CompletedDT > new DateTime(2000, 1, 1));
        }


        /// <summary>
        /// A part can be picked up either when the order message exists but the server has not yet
        /// confirmed an ordered amount, or when the ordered amount exceeds everything already
        /// cancelled or picked up, including the Temp quantities.
        /// </summary>
        public bool CanPartBePickedUp()
        {
            // last part is just for testing
            if ((Quantities.QtyOrdered == 0) && 
                (Quantities.QtyToOrder > 0) &&
                (OtherData.HasNewOrderMsgBeenGenerated == true))
            {
                return true;
            }

            // For example, ordered 4, cancelled 1 and picked up 2, with both Temp quantities 0,
            // gives 4 > 3, so the part can still be picked up.
            if (Quantities.QtyOrdered > 0 &&
                Quantities.QtyOrdered > (Quantities.QtyCancelled + Quantities.QtyCancelledTemp + Quantities.QtyPickedUp + Quantities.QtyPickedUpTemp))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the same completed-time cutoff as IsPartToBeDeleted.
        /// </summary>
        public bool IsPartCompleted()
        {
            return (OtherData.CompletedDT > new DateTime(2000, 1, 1));
        }
    }
}
