/*
 * Holds one picked-up stock line whose quantity is split into kept, scrapped, returned and used
 * amounts, and moves it between the stocknotused table, job XML and memory. An instance is built
 * blank with a fresh LineID, from a table row, or from an XML item node. SaveToDatabase inserts
 * when P_IdStockTable is -1 and updates otherwise; an insert reads the generated P_Id back so that
 * the next save updates that row. LineID is stored as ClientID and is the key that LoadFromDB and
 * the insert read-back look up. SetAsToBeReturned chains these calls to copy a saved row into a
 * separate return line.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Data;
using Aldator.Connect.JobLibrary.Stock.OrderRequest;
using Aldator.Connect.Common;
using Aldator.Common;

namespace Aldator.Connect.JobLibrary.Stock.StockNotUsed
{
	/// <summary>
	/// Part stock not used. Includes storage and DB management as 
	/// it is kept in a different section to the original requests due to additional meta data.
	/// </summary>
	public class PartNotUsed
	{
		/// <summary>
		/// Each group of fields is created up front, so the loaders and SQL builders can assign
		/// into them without null checks unless a caller replaces a group through its setter.
		/// </summary>
		private PartJobData m_jobData
			= new PartJobData();
		private PartIdentityData m_identityData
			= new PartIdentityData();
		private PartItemData m_itemData
			= new PartItemData();
		private PartNotUsedQuantities m_quantities
			= new PartNotUsedQuantities();
		private PartNotUsedOtherData m_other
			= new PartNotUsedOtherData();

		#region Properties

		public PartJobData JobData
		{
			get { return m_jobData; }
			set { m_jobData = value; }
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

		public PartNotUsedQuantities QuantityData
		{
			get { return m_quantities; }
			set { m_quantities = value; }
		}

		public PartNotUsedOtherData OtherData
		{
			get { return m_other; }
			set { m_other = value; }
		}

		#endregion
		
		// !!! When adding new field, it must always be added to create job ticket.

	
		/// <summary>
		/// Instantiate a new instance with a new line ID.
		/// </summary>
		public PartNotUsed()
		{
			// Format "N" gives 32 hex digits with no hyphens. This value becomes the ClientID
			// column, so each new instance gets a distinct lookup key before it is first saved.
			this.IdentityData.LineID = System.Guid.NewGuid().ToString("N");
		}

		/// <summary>
		/// Instantiate a new instance with a dataset initializer.
		/// </summary>
		public PartNotUsed(DataRow row)
		{
			// No LineID is generated here; the value comes from the row's ClientID column. It
			// stays at PartIdentityData's default if that column is null.
			this.LoadFromDataRow(row);
		}

		/// <summary>
		/// Only fields whose elements are present are set, so any missing element leaves the value
		/// of a newly constructed group.
		/// </summary>
		public PartNotUsed(XmlNode itemNode)
		{
			this.LoadFromXML(itemNode);
		}
		/// <summary>
		/// Deletes by the table key when the row has been saved, and otherwise falls back to the
		/// ClientID. This lets a line be removed even when it was never read back with a P_Id.
		/// </summary>
		public void RemoveFromDatabase()
		{
			string query;

			if (IdentityData.P_IdStockTable != -1)
			{
				query = "DELETE from stocknotused " +
					"WHERE P_Id = " + DatabaseSQLite.Sanitize(IdentityData.P_IdStockTable);
			}
			else if (IdentityData.LineID != "")
			{
				query = "DELETE from stocknotused " +
					"WHERE ClientID = '" + DatabaseSQLite.Sanitize(IdentityData.LineID) + "'";
			}
			else
			{
				// Neither key is usable, so no query is run and the call returns normally after
				// logging.
				Log.WriteLog("Cannot remove partnotused from db - pid and lineid are not set",
					ELogType.Error);
				return;
			}

			DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query);
		}

		/// <summary>
		/// Load by the specified Line ID.
		/// </summary>
		public static PartNotUsed LoadFromDB(string lineId)
		{
			// Stays null when the query throws, so callers see a failed read and a missing row the
			// same way.
			PartNotUsed part = null;
			try
			{
				string query;

				// Every column that LoadFromDataRow indexes must appear in this list, because
				// DataRow throws on an unknown column name.
				query = "SELECT P_Id, JobID,JobNo,JobDescription,OrderNo,LineNo ,CollectionRef,ProductCode,ProductDescription,supplier,supplierref,QtyNotUsed,QtyKept,QtyScrapped, QtyToReturn,QtyPickedUp,QtyUsed,QtyUsedTemp, ClientID, outcome, confirmed, tobetransferred, topickupaftertransfer, location " +
					" from stocknotused WHERE ClientID = '" + DatabaseSQLite.Sanitize(lineId) + "'";

				DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query);

				if (dt.Rows.Count == 0)
				{
					return null;
				}
				// When several rows share a ClientID, only the first is used.
				part = new PartNotUsed(dt.Rows[0]);
			}
			catch (Exception ex)
			{
				// The exception is reported but not rethrown, unlike SaveToDatabase.
				AlertHandler.SendAlert(5661, "A problem occurred loading the PartNotUsed with ClientID [" + lineId + "] from the db", ex, 2);
			}

			return part;

		}

        /// <summary>
        /// Load the data from the DataReader.
        /// </summary>			
        public void LoadFromDataRow(DataRow row)
        {
            // Each column is copied only when it holds a value; a null or DBNull leaves the
            // property unchanged. QtyNotUsed is selected by LoadFromDB but is not read into any
            // property here.
            object value;
            value = row["P_Id"];
            if (value != null && !(value is DBNull))
            {
                // P_Id sets P_IdStockTable, which decides whether a later SaveToDatabase updates
                // or inserts.
                this.IdentityData.P_IdStockTable = value.ToString().ToInt();
            }

            value = row["location"];
            if (value != null && !(value is DBNull))
            {
                this.OtherData.Location = value.ToString();
            }

            value = row["JobID"];
            if (value != null && !(value is DBNull))
            {
                this.JobData.JobID = value.ToString().ToInt();
            }

            value = row["JobNo"];
            if (value != null && !(value is DBNull))
            {
                this.JobData.JobNo = value.ToString();
            }

            value = row["JobDescription"];
            if (value != null && !(value is DBNull))
            {
                this.JobData.JobTitle = value.ToString();
            }

            value = row["OrderNo"];
            if (value != null && !(value is DBNull))
            {
                this.IdentityData.OrderNo = value.ToString();
            }

            value = row["LineNo"];
            if (value != null && !(value is DBNull))
            {
                this.IdentityData.LineNo = value.ToString().ToInt();
            }

            value = row["CollectionRef"];
            if (value != null && !(value is DBNull))
            {
                this.OtherData.CollectionRef = value.ToString();
            }

            value = row["ProductCode"];
            if (value != null && !(value is DBNull))
            {
                this.ItemData.Code = value.ToString();
            }

            value = row["ProductDescription"];
            if (value != null && !(value is DBNull))
            {
                this.ItemData.Description = value.ToString();
            }

            value = row["supplier"];
            if (value != null && !(value is DBNull))
            {
                this.ItemData.Supplier = value.ToString();
            }

            value = row["supplierref"];
            if (value != null && !(value is DBNull))
            {
                this.ItemData.SupplierRef = value.ToString();
            }

            value = row["QtyKept"];
            if (value != null && !(value is DBNull))
            {
                this.QuantityData.QtyKept = value.ToString().ToFloat();
            }

            value = row["QtyScrapped"];
            if (value != null && !(value is DBNull))
            {
                this.QuantityData.QtyScrapped = value.ToString().ToFloat();
            }

            value = row["QtyToReturn"];
            if (value != null && !(value is DBNull))
            {
                this.QuantityData.QtyToReturn = value.ToString().ToFloat();
            }

            value = row["ClientID"];
            if (value != null && !(value is DBNull))
            {
                // ClientID restores LineID, the key used by LoadFromDB and RemoveFromDatabase.
                this.IdentityData.LineID = value.ToString();
            }

            value = row["outcome"];
            if (value != null && !(value is DBNull))
            {
                this.OtherData.Outcome = value.ToString();
            }

            value = row["QtyPickedUp"];
            if (value != null && !(value is DBNull))
            {
                this.QuantityData.QtyPickedUp = value.ToString().ToFloat();
            }

            value = row["QtyUsed"];
            if (value != null && !(value is DBNull))
            {
                this.QuantityData.QtyUsed = value.ToString().ToFloat();
            }

            value = row["QtyUsedTemp"];
            if (value != null && !(value is DBNull))
            {
                this.QuantityData.TempQtyUsed = value.ToString().ToFloat();
            }

            value = row["confirmed"];
            if (value != null && !(value is DBNull))
            {
                this.OtherData.Confirmed = value.ToString().ToBoolean();
            }

            value = row["tobetransferred"];
            if (value != null && !(value is DBNull))
            {
                this.OtherData.ToBeTransfered = value.ToString().ToBoolean();
            }

            value = row["topickupaftertransfer"];
            if (value != null && !(value is DBNull))
            {
                this.OtherData.ToPickUpAfterTransfer = value.ToString().ToBoolean();
            }
        }


        #region database functions


        /// <summary>
        /// Save the details to the database.
        /// </summary>
        public void SaveToDatabase()
        {
            try
            {
                // -1 marks an instance that has no row yet. Any other value is treated as an
                // existing P_Id and updated in place.
                if (this.IdentityData.P_IdStockTable == -1)
                {
                    InsertIntoTable();
                }
                else
                {
                    UpdateIntoTable();
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5654, "An error occured saving partsnotused to the local database.", ex);
                // Rethrown after alerting, so callers such as SetAsToBeReturned stop instead of
                // working from unsaved values.
                throw;
            }
        }

        /// <summary>
        /// Delete the stock from the database.
        /// </summary>
        public void DeleteFromDatabase()
        {

            // Matches only on P_Id, so an instance that never got a P_Id back from an insert is
            // not matched through its ClientID here, unlike RemoveFromDatabase.
            string query = "DELETE from stocknotused " + "WHERE P_Id = " + DatabaseSQLite.Sanitize(this.IdentityData.P_IdStockTable) + "";


            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query);
        }

        /// <summary>
        /// The column list and the VALUES list must stay in the same order. Both have 23 entries,
        /// and adding a field means adding it to both and to UpdateIntoTable and LoadFromDB.
        /// </summary>
        private void InsertIntoTable()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // Create the database entry
            sb.Append("INSERT into stocknotused (JobID,JobNo,JobDescription,OrderNo,LineNo ,CollectionRef,ProductCode,ProductDescription,");
            sb.Append("supplier,supplierref,QtyNotUsed,QtyKept,QtyScrapped, QtyToReturn,ClientID,outcome,QtyPickedUp,QtyUsed,QtyUsedTemp");
            sb.Append(",confirmed,tobetransferred,topickupaftertransfer,location) VALUES (");

            sb.Append("'" + DatabaseSQLite.Sanitize(this.JobData.JobID) + "',");
            sb.Append("'" + DatabaseSQLite.Sanitize(this.JobData.JobNo) + "',");
            sb.Append("'" + DatabaseSQLite.Sanitize(this.JobData.JobTitle) + "',");
            sb.Append("'" + DatabaseSQLite.Sanitize(this.IdentityData.OrderNo) + "',");
            sb.Append("'" + DatabaseSQLite.Sanitize(this.IdentityData.LineNo) + "',");
            sb.Append("'" + DatabaseSQLite.Sanitize(this.OtherData.CollectionRef) + "',");
            sb.Append("'" + DatabaseSQLite.Sanitize(this.ItemData.Code) + "',");
            sb.Append("'" + DatabaseSQLite.Sanitize(this.ItemData.Description) + "',");
            sb.Append("'" + DatabaseSQLite.Sanitize(this.ItemData.Supplier) + "',");
            sb.Append("'" + DatabaseSQLite.Sanitize(this.ItemData.SupplierRef) + "',");
            // QtyNotUsed is always inserted as 0; no property supplies it.
            sb.Append("'0',");
            sb.Append("'" + DatabaseSQLite.Sanitize(QuantityData.QtyKept) + "',");
            sb.Append("'" + DatabaseSQLite.Sanitize(QuantityData.QtyScrapped) + "',");
            sb.Append("'" + DatabaseSQLite.Sanitize(QuantityData.QtyToReturn) + "',");
            sb.Append("'" + DatabaseSQLite.Sanitize(this.IdentityData.LineID) + "',");
            sb.Append("'" + DatabaseSQLite.Sanitize(this.OtherData.Outcome) + "',");
            sb.Append("'" + DatabaseSQLite.Sanitize(QuantityData.QtyPickedUp) + "',");
            sb.Append("'" + DatabaseSQLite.Sanitize(QuantityData.QtyUsed) + "',");
            sb.Append("'" + DatabaseSQLite.Sanitize(QuantityData.TempQtyUsed) + "',");
            sb.Append("'" + DatabaseSQLite.Sanitize(this.OtherData.Confirmed) + "',");
            sb.Append("'" + DatabaseSQLite.Sanitize(this.OtherData.ToBeTransfered) + "',");
            sb.Append("'" + DatabaseSQLite.Sanitize(this.OtherData.ToPickUpAfterTransfer) + "',");
            sb.Append("'" + DatabaseSQLite.Sanitize(this.OtherData.Location) + "')");


            // The next query finds the new row's P_Id by ClientID, so LineID must be set and
            // should be unique before inserting.
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sb.ToString());

            string query = "Select P_Id from stocknotused where ClientID = '"
                + DatabaseSQLite.Sanitize(this.IdentityData.LineID) + "'";

            DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query);

            if (dt.Rows.Count > 0)
            {
                // If no row is found, P_IdStockTable keeps its value, and a later save tries to
                // insert again.
                this.IdentityData.P_IdStockTable = dt.Rows[0][0].ToString().ToInt();
            }
        }


        /// <summary>
        /// Update the stock in the database.
        /// </summary>
        private void UpdateIntoTable()
        {
            // Rewrites every column except P_Id and QtyNotUsed. ClientID is included, so a changed
            // LineID replaces the row's lookup key.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // Update the entry
            sb.Append("UPDATE stocknotused SET ");
            sb.Append("JobID = '" + DatabaseSQLite.Sanitize(this.JobData.JobID) + "',");
            sb.Append("JobNo = '" + DatabaseSQLite.Sanitize(this.JobData.JobNo) + "',");
            sb.Append("JobDescription = '" + DatabaseSQLite.Sanitize(this.JobData.JobTitle) + "',");
            sb.Append("OrderNo = '" + DatabaseSQLite.Sanitize(this.IdentityData.OrderNo) + "',");
            sb.Append("LineNo = '" + DatabaseSQLite.Sanitize(this.IdentityData.LineNo) + "',");
            sb.Append("CollectionRef = '" + DatabaseSQLite.Sanitize(this.OtherData.CollectionRef) + "',");
            sb.Append("ProductCode = '" + DatabaseSQLite.Sanitize(this.ItemData.Code) + "',");
            sb.Append("ProductDescription = '" + DatabaseSQLite.Sanitize(this.ItemData.Description) + "',");
            sb.Append("supplier = '" + DatabaseSQLite.Sanitize(this.ItemData.Supplier) + "',");
            sb.Append("supplierref = '" + DatabaseSQLite.Sanitize(this.ItemData.SupplierRef) + "',");
            sb.Append("QtyKept = '" + DatabaseSQLite.Sanitize(QuantityData.QtyKept) + "',");
            sb.Append("QtyScrapped = '" + DatabaseSQLite.Sanitize(QuantityData.QtyScrapped) + "',");
            sb.Append("QtyToReturn = '" + DatabaseSQLite.Sanitize(QuantityData.QtyToReturn) + "',");
            sb.Append("ClientID = '" + DatabaseSQLite.Sanitize(this.IdentityData.LineID) + "',");
            sb.Append("outcome = '" + DatabaseSQLite.Sanitize(this.OtherData.Outcome) + "',");
            sb.Append("QtyPickedUp = '" + DatabaseSQLite.Sanitize(QuantityData.QtyPickedUp) + "',");
            sb.Append("QtyUsedTemp = '" + DatabaseSQLite.Sanitize(QuantityData.TempQtyUsed) + "',");
            sb.Append("QtyUsed = '" + DatabaseSQLite.Sanitize(QuantityData.QtyUsed) + "',");
            sb.Append("confirmed = '" + DatabaseSQLite.Sanitize(this.OtherData.Confirmed) + "',");
            sb.Append("tobetransferred = '" + DatabaseSQLite.Sanitize(this.OtherData.ToBeTransfered) + "',");
            sb.Append("topickupaftertransfer = '" + DatabaseSQLite.Sanitize(this.OtherData.ToPickUpAfterTransfer) + "',");
            sb.Append("location = '" + DatabaseSQLite.Sanitize(this.OtherData.Location) + "' ");
            // A P_Id with no matching row updates nothing, and no error is raised.
            sb.Append("WHERE P_Id = " + DatabaseSQLite.Sanitize(this.IdentityData.P_IdStockTable));


            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sb.ToString());
        }

        #endregion

        #region functions

        /// <summary>
        /// Converts the instance to a StockOrderRequest.
        /// </summary>
        /// <returns></returns>
        public StockOrderRequest ConvertToStockOrderRequest()
        {
            // Quantity is taken from TempQtyUsed, the amount not yet processed, not from QtyUsed.
            // UnitCode is neither loaded nor saved by this class, so it holds whatever the caller
            // or PartItemData set.
            StockOrderRequest stockorderRequest = new StockOrderRequest
            {
                Code = this.ItemData.Code,
                Quantity = this.QuantityData.TempQtyUsed,
                Description = this.ItemData.Description,
                Cost = GetUnitCost(),
                Supplier = this.ItemData.Supplier,
                UnitCode = this.ItemData.UnitCode
            };
            return stockorderRequest;
        }

        /// <summary>
        /// Attempts to get this cost from the stockproducts table.
        /// </summary>
        /// <returns></returns>
        private double GetUnitCost()
        {
            // Stays 0 when no stockproducts row matches the code or the lookup throws, so an order
            // request can carry a zero cost.
            double cost = 0;

            try
            {

                string query = "SELECT cost from stockproducts WHERE code = '" + DatabaseSQLite.Sanitize(this.ItemData.Code) + "'";

                DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query);

                if (dt.Rows.Count > 0)
                {
                    // With duplicate product codes, the first row's cost is used.
                    cost = dt.Rows[0][0].ToString().ToDouble();
                }

            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5725, "A problem occurred getting the cost from the db for PartNotUsed [" + this.ItemData.Code + "]", ex, 2);
            }

            return cost;
        }

        /// <summary>
        /// Gets the C Parts string for displaying the quantities.
        /// </summary>
        public string GetCPartsString()
        {
            float qtyPickedUp = this.QuantityData.QtyPickedUp;
            float qtyUsedTemp = this.QuantityData.TempQtyUsed;
            // Only committed quantities count as assigned here; temporary kept, scrapped and
            // returned amounts are ignored. Example: picked up 10, returned 2, scrapped 1, kept 0,
            // used 3 gives assigned 6 and remaining 4.
            float qtyAssigned = QuantityData.QtyToReturn + QuantityData.QtyScrapped + QuantityData.QtyKept + QuantityData.QtyUsed;
            float qtyRemainingtoAssign = qtyPickedUp - qtyAssigned;

            if (!this.OtherData.Confirmed)
            {
                // Continuing the example, an unconfirmed part shows "Available: 4.0". The "0.0"
                // format rounds to one decimal place and uses the current culture's decimal
                // separator.
                return "Available: " + qtyRemainingtoAssign.ToString("0.0");
            }

            // For a confirmed part with TempQtyUsed 1.5, this gives "Used: 1.5 (of 4.0)".
            return "Used: " + qtyUsedTemp.ToString("0.0") + " (of " + qtyRemainingtoAssign.ToString("0.0") + ")";

        }

        /// <summary>
        /// Sets the item as to be returned which is represented by a new line item. 
        ///  TempReturnedItemLineID is the clientID of the newly created item, so that the original can be cancelled.
        /// Saves to the DB.
        /// </summary>
        public void SetAsToBeReturned()
        {
            // A zero TempQtyToReturn means nothing was marked for return, so nothing is saved.
            // OtherData.TempReturnedItemLineID must already hold the new line's key before this is
            // called.
            if (this.QuantityData.TempQtyToReturn == 0)
            {
                return;
            }

            // Save the original to the database so that the values are stored.
            this.SaveToDatabase();

            // Now create an item that represents the item to be returned and iniatilizes it from the original and add it to the list.
            PartNotUsed newItem = PartNotUsed.LoadFromDB(this.IdentityData.LineID);
            // The copy keeps the original's job, item and other quantity values and changes only
            // these four fields. The original's own QtyToReturn is left as it was.
            newItem.IdentityData.LineID = this.OtherData.TempReturnedItemLineID;
            newItem.QuantityData.QtyToReturn = this.QuantityData.TempQtyToReturn;
            // This must be reset before saving. Otherwise SaveToDatabase would update the original
            // row instead of inserting the return line.
            newItem.IdentityData.P_IdStockTable = -1;
            newItem.OtherData.Outcome = PartNotUsedOtherData.RETURN_OUTCOME;
            newItem.SaveToDatabase();

        }


        /// <summary>
        /// Sees if this is a valid usable part given the quantity picked up and the assigned quantities.
        /// </summary>
        /// <returns></returns>
        public bool IsPartValid()
        {
            // Subtracts every committed and temporary assignment from the picked-up quantity,
            // matching GetQuantityStillToAssignWithTempValues. Example: picked up 5, used 2, temp
            // used 1, kept 1 and temp returned 2 gives -1, which is invalid. Exactly 0 left is
            // still valid.
            if (this.QuantityData.QtyPickedUp - this.QuantityData.QtyUsed - this.QuantityData.TempQtyUsed -
                     this.QuantityData.QtyKept - this.QuantityData.QtyScrapped - this.QuantityData.QtyToReturn - this.QuantityData.TempQtyKept - this.QuantityData.TempQtyScrapped - this.QuantityData.TempQtyToReturn < 0)
            {
                return false;
            }
            return true;
        }


        #endregion

        public void LoadFromXML(XmlNode itemNode)
        {
            XmlNode node;
            // Elements are looked up only among direct children of itemNode. "qty" fills
            // QtyPickedUp, "collectedref" fills CollectionRef and "product" fills the item code.
            node = XMLFuncs.FindNodeNonRecursive("clientitemid", itemNode);
            if (node != null)
                this.IdentityData.LineID = node.InnerText;

            node = XMLFuncs.FindNodeNonRecursive("jobid", itemNode);
            if (node != null)
                this.JobData.JobID = node.InnerText.ToInt();

            node = XMLFuncs.FindNodeNonRecursive("jobno", itemNode);
            if (node != null)
                this.JobData.JobNo = node.InnerText;

            node = XMLFuncs.FindNodeNonRecursive("jobtitle", itemNode);
            if (node != null)
                this.JobData.JobTitle = node.InnerText;

            node = XMLFuncs.FindNodeNonRecursive("orderno", itemNode);
            if (node != null)
                this.IdentityData.OrderNo = node.InnerText;

            node = XMLFuncs.FindNodeNonRecursive("lineno", itemNode);
            if (node != null)
                this.IdentityData.LineNo = node.InnerText.ToInt();

            node = XMLFuncs.FindNodeNonRecursive("collectedref", itemNode);
            if (node != null)
                this.OtherData.CollectionRef = node.InnerText;

            node = XMLFuncs.FindNodeNonRecursive("product", itemNode);
            if (node != null)
                this.ItemData.Code = node.InnerText;

            node = XMLFuncs.FindNodeNonRecursive("description", itemNode);
            if (node != null)
                this.ItemData.Description = node.InnerText;

            node = XMLFuncs.FindNodeNonRecursive("qty", itemNode);
            if (node != null)
                this.QuantityData.QtyPickedUp = node.InnerText.ToFloat();

            node = XMLFuncs.FindNodeNonRecursive("supplier", itemNode);
            if (node != null)
                this.ItemData.Supplier = node.InnerText;

            node = XMLFuncs.FindNodeNonRecursive("supplierref", itemNode);
            if (node != null)
                this.ItemData.SupplierRef = node.InnerText;

            node = XMLFuncs.FindNodeNonRecursive("location", itemNode);
            if (node != null)
                this.OtherData.Location = node.InnerText;

            node = XMLFuncs.FindNodeNonRecursive("outcome", itemNode);

            if (node != null)
            {
                this.OtherData.Outcome = node.InnerText;

                // Backwards compatibility, earlier versions did pickuptoreturn items not as qtytoreturn, but as qty, with outcome as returnscreenitem.
                if (this.OtherData.Outcome.ToLower() == PartNotUsedOtherData.RETURN_OUTCOME.ToLower())
                {
                    // This relies on "qty" having been read above. An item stored with the return
                    // outcome moves its whole quantity into QtyToReturn; for example, qty 3
                    // becomes QtyToReturn 3 and QtyPickedUp 0. The comparison ignores case.
                    this.QuantityData.QtyToReturn = this.QuantityData.QtyPickedUp;
                    this.QuantityData.QtyPickedUp = 0;
                }
            }
        }

        /// <summary>
        /// Builds a standalone "item" element owned by parentDoc but does not attach it; the caller
        /// must append it. Only identity, item and picked-up quantity values are written, and job
        /// fields, other quantities, outcome and flags are left out.
        /// </summary>
        public XmlElement CreateJobXML(ref XmlDocument parentDoc)
        {
            XmlElement itemNode = parentDoc.CreateElement("item");
            XmlElement elem;

            elem = parentDoc.CreateElement("orderno");
            elem.InnerText = this.IdentityData.OrderNo;
            itemNode.AppendChild(elem);
            elem = parentDoc.CreateElement("clientitemid");
            elem.InnerText = this.IdentityData.LineID;
            itemNode.AppendChild(elem);
            elem = parentDoc.CreateElement("lineno");
            elem.InnerText = this.IdentityData.LineNo.ToString();
            itemNode.AppendChild(elem);
            elem = parentDoc.CreateElement("collectedref");
            elem.InnerText = this.OtherData.CollectionRef;
            itemNode.AppendChild(elem);
            elem = parentDoc.CreateElement("code");
            elem.InnerText = this.ItemData.Code;
            itemNode.AppendChild(elem);
            elem = parentDoc.CreateElement("description");
            elem.InnerText = this.ItemData.Description;
            itemNode.AppendChild(elem);
            elem = parentDoc.CreateElement("qty");
            // Written with the current culture's number format through float.ToString().
            elem.InnerText = this.QuantityData.QtyPickedUp.ToString();
            itemNode.AppendChild(elem);
            elem = parentDoc.CreateElement("supplier");
            elem.InnerText = this.ItemData.Supplier;
            itemNode.AppendChild(elem);
            elem = parentDoc.CreateElement("supplierref");
            elem.InnerText = this.ItemData.SupplierRef;
            itemNode.AppendChild(elem);


            return itemNode;
        }

    }
}
