/*
 * Models one product line in a stock take as three parts. Identity holds the database key, code,
 * description, supplier and stock take ID; quantities hold the system, counted and checked
 * amounts; misc data holds mode, location and two flags. An item is built either from a server XML
 * item node, whose caller also supplies the stock take ID, mode and location, or from a
 * stocktakeitems row. SaveToDB inserts or updates that local table, keyed on P_Id. CreateServerXml
 * writes the quantity that matches the current mode into an XML item node.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common;

namespace Aldator.Connect.JobLibrary.Stock.StockTake
{
    public class StockTakeItem
    {
        /// <summary>
        /// The three parts start as new objects, so a fresh item already has Pid -1 and zero
        /// quantities before anything is loaded.
        /// </summary>
        private StockTakeItemIdentity m_identityData = new StockTakeItemIdentity();
        private StockTakeItemQtys m_qtyData = new StockTakeItemQtys();
        private StockTakeItemMiscData m_miscData = new StockTakeItemMiscData();

        #region Properties

        public StockTakeItemIdentity IdentityData
        {
            get { return m_identityData; }
            set { m_identityData = value; }
        }

        public StockTakeItemQtys QtyData
        {
            get { return m_qtyData; }
            set { m_qtyData = value; }
        }

        public StockTakeItemMiscData MiscData
        {
            get { return m_miscData; }
            set { m_miscData = value; }
        }

        #endregion

        #region constructors...

        public StockTakeItem() { }

        public StockTakeItem(DataRow row)
        {
            this.LoadFromDataRow(row);
        }

        /// <summary>
        /// Stock take ID, mode and location come from the caller because the node parser reads only
        /// the quantities, code, description and supplier.
        /// </summary>
        public StockTakeItem(XmlNode itemNode, StockTakeMode mode, string location, string stockTakeID)
        {
            this.IdentityData.StockTakeID = stockTakeID;
            this.MiscData.Mode =  mode;
            this.MiscData.Location = location;

            this.LoadFromServerXMLNode(itemNode);
        }

        #endregion

        /// <summary>
        /// Chooses the quantity for the mode: CheckedQty in Check mode, CountedQty in Count mode
        /// and 0 in any other mode. Otherwise it appends an "item" with code, qty and addedonhh (as
        /// "Y" or "N") and returns that node.
        /// </summary>
        public System.Xml.XmlNode CreateServerXml(System.Xml.XmlDocument aXMLDoc,
                                                  System.Xml.XmlNode parentNode)
        {
            System.Xml.XmlNode toRet = null;

            float countedQty = 0;

            if ((int)MiscData.Mode ==  (int)StockTakeMode.Check) //prob dont need to cast but whatever safe
            {
                countedQty = this.QtyData.CheckedQty;
            }
            else if ((int)MiscData.Mode == (int)StockTakeMode.Count) //prob dont need to cast but whatever safe
            {
                countedQty = this.QtyData.CountedQty;
            }

            // In Count mode, a zero count writes nothing and returns null, so uncounted lines are
            // left out. In Check mode, a zero is still written.
            if ((int)MiscData.Mode == (int)StockTakeMode.Count && countedQty == 0)
            {
                return toRet;

            }

            toRet = XMLFuncs.WriteNode(aXMLDoc, parentNode, "item", "");

            XMLFuncs.WriteNode(aXMLDoc, toRet, "code", this.IdentityData.Code);
            // The quantity is formatted with float.ToString(), which uses the current culture.
            XMLFuncs.WriteNode(aXMLDoc, toRet, "qty", countedQty.ToString());
            XMLFuncs.WriteNode(aXMLDoc, toRet, "addedonhh", this.MiscData.AddedOnHH ? "Y" : "N");

            return toRet;
        }

        /// <summary>
        /// Quantity elements that are missing or empty leave the value as it was, which is 0 for a
        /// new item. A text element that is present but empty sets "". Any failure is reported
        /// through AlertHandler, and fields read before it keep their values.
        /// </summary>
        private void LoadFromServerXMLNode(XmlNode itemNode)
        {
            try
            {
                XmlNode node = XMLFuncs.FindNodeNonRecursive("systemqty", itemNode);
                if (node != null && node.InnerText != "")
                {
                    this.QtyData.SystemQty = TConverting.ToFloat(node.InnerText);
                }

                node = XMLFuncs.FindNodeNonRecursive("countedqty", itemNode);
                if (node != null && node.InnerText != "")
                {
                    this.QtyData.CountedQty = TConverting.ToFloat(node.InnerText);
                }

                node = XMLFuncs.FindNodeNonRecursive("checkedqty", itemNode);
                if (node != null && node.InnerText != "")
                {
                    this.QtyData.CheckedQty = TConverting.ToFloat(node.InnerText);
                }

                node = XMLFuncs.FindNodeNonRecursive("code", itemNode);
                if (node != null)
                {
                    this.IdentityData.Code = node.InnerText;
                }

                node = XMLFuncs.FindNodeNonRecursive("description", itemNode);
                if (node != null)
                {
                    this.IdentityData.Description = node.InnerText;
                }

                node = XMLFuncs.FindNodeNonRecursive("supplier", itemNode);
                if (node != null)
                {
                    this.IdentityData.Supplier = node.InnerText;
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5699, "A problem occurred creating a StockTakeItem from the server xml", ex, AlertHandler.ALERT_LEVEL.ALERT_ERROR);
            }
        }

        /// <summary>
        /// Every column named here must exist in the row, or the DataRow indexer throws. A null or
        /// DBNull value leaves the field unchanged. There is no try/catch, so errors reach whoever
        /// called the constructor.
        /// </summary>
        private void LoadFromDataRow(DataRow row)
        {
            object tempObj = row["P_Id"];

            if (tempObj != null && !(tempObj is DBNull))
            {
                this.IdentityData.Pid = TConverting.ToInt(tempObj.ToString());
            }

            tempObj = row["Code"];

            if (tempObj != null && !(tempObj is DBNull))
            {
                this.IdentityData.Code = tempObj.ToString();
            }

            tempObj = row["description"];

            if (tempObj != null && !(tempObj is DBNull))
            {
                this.IdentityData.Description = tempObj.ToString();
            }

            tempObj = row["supplier"];

            if (tempObj != null && !(tempObj is DBNull))
            {
                this.IdentityData.Supplier = tempObj.ToString();
            }

            tempObj = row["SystemQty"];

            if (tempObj != null && !(tempObj is DBNull))
            {
                this.QtyData.SystemQty = TConverting.ToFloat(tempObj.ToString());
            }

            tempObj = row["SystemQty"];

            if (tempObj != null && !(tempObj is DBNull))
            {
                this.QtyData.SystemQty = TConverting.ToFloat(tempObj.ToString());
            }

            tempObj = row["CountedQty"];

            if (tempObj != null && !(tempObj is DBNull))
            {
                this.QtyData.CountedQty = TConverting.ToFloat(tempObj.ToString());
            }

            tempObj = row["CheckedQty"];

            if (tempObj != null && !(tempObj is DBNull))
            {
                this.QtyData.CheckedQty = TConverting.ToFloat(tempObj.ToString());
            }

            tempObj = row["ServerID"];

            if (tempObj != null && !(tempObj is DBNull))
            {
                this.IdentityData.StockTakeID = tempObj.ToString();
            }

            tempObj = row["mode"];

            if (tempObj != null && !(tempObj is DBNull))
            {
                this.MiscData.Mode = (StockTakeMode) TConverting.EnumParse(tempObj.ToString(), StockTakeMode.Count, 5692);
            }

            tempObj = row["location"];

            if (tempObj != null && !(tempObj is DBNull))
            {
                this.MiscData.Location = tempObj.ToString();
            }

            tempObj = row["addedonhh"];

            if (tempObj != null && !(tempObj is DBNull))
            {
                this.MiscData.AddedOnHH = TConverting.ToBoolean(tempObj.ToString());
            }

            tempObj = row["checkedbyuser"];

            if (tempObj != null && !(tempObj is DBNull))
            {
                this.MiscData.CheckedByUser = TConverting.ToBoolean(tempObj.ToString());
            }
        }

        /// <summary>
        /// A Pid of -1 means not yet stored, so the item is inserted; otherwise the row with that
        /// P_Id is updated. The insert sets Pid to the new row's P_Id, so saving again updates it.
        /// </summary>
        public void SaveToDB()
        {
            // Errors are reported through AlertHandler and not thrown, so the caller cannot tell
            // whether the save succeeded. If the insert itself fails, Pid stays -1 and the next
            // save tries to insert again.
            try
            {
                if (this.IdentityData.Pid == -1)
                {
                    this.InsertIntoDB();
                }
                else
                {
                    this.UpdateIntoDB();
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5693, "A problem occurred saving a StockTakeItem to the db", ex, AlertHandler.ALERT_LEVEL.ALERT_ERROR);
            }
        }

        private void InsertIntoDB()
        {
            StringBuilder command = new StringBuilder();

            // Every value is written as quoted, sanitised text, including quantities and flags.
            // Mode is stored as its enum name, such as "Count", which LoadFromDataRow parses back.
            command.Append("INSERT INTO stocktakeitems(Code, description, supplier, SystemQty, CountedQty, CheckedQty, addedonhh, checkedbyuser, mode, location, ServerID) VALUES (");
            command.Append("'" + DatabaseSQLite.Sanitize(this.IdentityData.Code) + "',");
            command.Append("'" + DatabaseSQLite.Sanitize(this.IdentityData.Description) + "',");
            command.Append("'" + DatabaseSQLite.Sanitize(this.IdentityData.Supplier) + "',");
            command.Append("'" + DatabaseSQLite.Sanitize(this.QtyData.SystemQty) + "',");
            command.Append("'" + DatabaseSQLite.Sanitize(this.QtyData.CountedQty) + "',");
            command.Append("'" + DatabaseSQLite.Sanitize(this.QtyData.CheckedQty) + "',");
            command.Append("'" + DatabaseSQLite.Sanitize(this.MiscData.AddedOnHH) + "',");
            command.Append("'" + DatabaseSQLite.Sanitize(this.MiscData.CheckedByUser) + "',");
            command.Append("'" + DatabaseSQLite.Sanitize(this.MiscData.Mode.ToString()) + "',");
            command.Append("'" + DatabaseSQLite.Sanitize(this.MiscData.Location) + "',");
            command.Append("'" + DatabaseSQLite.Sanitize(this.IdentityData.StockTakeID) + "')");

            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, command.ToString(), false);
            // The new key is read as the highest P_Id in the table immediately after the insert
            // and becomes this item's Pid.
            this.IdentityData.Pid = DatabaseSQLite.ExecuteScalarInt(TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT MAX(P_Id) FROM stocktakeitems", false);
        }

        private void UpdateIntoDB()
        {
            StringBuilder command = new StringBuilder();

            command.Append("UPDATE stocktakeitems SET ");
            command.Append("Code = '" + DatabaseSQLite.Sanitize(this.IdentityData.Code) + "',");
            command.Append("description = '" + DatabaseSQLite.Sanitize(this.IdentityData.Description) + "',");
            command.Append("supplier = '" + DatabaseSQLite.Sanitize(this.IdentityData.Supplier) + "',");
            command.Append("SystemQty = '" + DatabaseSQLite.Sanitize(this.QtyData.SystemQty) + "',");
            command.Append("CountedQty = '" + DatabaseSQLite.Sanitize(this.QtyData.CountedQty) + "',");
            command.Append("CheckedQty = '" + DatabaseSQLite.Sanitize(this.QtyData.CheckedQty) + "',");
            command.Append("addedonhh = '" + DatabaseSQLite.Sanitize(this.MiscData.AddedOnHH) + "',");
            command.Append("checkedbyuser = '" + DatabaseSQLite.Sanitize(this.MiscData.CheckedByUser) + "',");
            command.Append("mode = '" + DatabaseSQLite.Sanitize(this.MiscData.Mode.ToString()) + "',");
            command.Append("location = '" + DatabaseSQLite.Sanitize(this.MiscData.Location) + "',");
            command.Append("ServerID = '" + DatabaseSQLite.Sanitize(this.IdentityData.StockTakeID) + "'");
            // Pid is an int, so it is added without quotes, and only the row with that key is
            // changed.
            command.Append(" WHERE P_Id = " + this.IdentityData.Pid.ToString());

            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, command.ToString(), false);
        }
    }

    public class StockTakeItemQtys
    {
        private float m_systemQty;
        private float m_countedQty;
        private float m_checkedQty;

        public float SystemQty
        {
            get { return m_systemQty; }
            set { m_systemQty = value; }
        }

        public float CountedQty
        {
            get { return m_countedQty; }
            set { m_countedQty = value; }
        }

        public float CheckedQty
        {
            get { return m_checkedQty; }
            set { m_checkedQty = value; }
        }
    }

    public class StockTakeItemIdentity
    {
        /// <summary>
        /// -1 means the item is not yet stored; SaveToDB inserts while Pid is -1 and updates
        /// otherwise.
        /// </summary>
        private int m_pid = -1; //pk
        private string m_code;
        private string m_description;
        private string m_supplier;
        private string m_stockTakeID;

        public int Pid
        {
            get { return m_pid; }
            set { m_pid = value; }
        }

        public string Code
        {
            get { return m_code; }
            set { m_code = value; }
        }

        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }

        public string Supplier
        {
            get { return m_supplier; }
            set { m_supplier = value; }
        }

        public string StockTakeID
        {
            get { return m_stockTakeID; }
            set { m_stockTakeID = value; }
        }
    }

    public class StockTakeItemMiscData
    {
        private StockTakeMode m_mode;
        private string m_location;
        private bool m_addedOnHH;
        private bool m_checkedByUser;

        public StockTakeMode Mode
        {
            get { return m_mode; }
            set { m_mode = value; }
        }

        public string Location
        {
            get { return m_location; }
            set { m_location = value; }
        }

        public bool AddedOnHH
        {
            get { return m_addedOnHH; }
            set { m_addedOnHH = value; }
        }

        public bool CheckedByUser
        {
            get { return m_checkedByUser; }
            set { m_checkedByUser = value; }
        }
    }
}
