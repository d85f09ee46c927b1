/*
 * Stock take items as a list that can be filled from a server XML reply or from the stocktakeitems
 * table, and saved back item by item. Loading from server XML first reads the shared mode, stock
 * take id and location. If any of the three is missing, nothing is loaded; otherwise each item
 * node becomes a StockTakeItem carrying those three values. Loading from the database clears the
 * list and runs SELECT_STATEMENT, with optional extra SQL appended.
 */
using System;
using System.Xml;

using Aldator.Common;
using Aldator.Connect.Common;
using System.Collections.Generic;
using System.Xml;
namespace Aldator.Connect.JobLibrary.Stock.StockTake
{
    public class StockTakeItemList : List<StockTakeItem>
    {
        public const string TABLE_NAME = "stocktakeitems";

        public const string SELECT_STATEMENT = "SELECT P_Id, Code, description, supplier, SystemQty, CountedQty, CheckedQty, addedonhh, checkedbyuser, mode, location, ServerID from stocktakeitems";
        public const string ROWS =
            "P_Id, " +
            "Code, " +
            "description, " +
            "supplier, " +
            "SystemQty, " +
            "CountedQty, " +
            "CheckedQty, " +
            "addedonhh, " +
            "checkedbyuser, " +
            "mode, " +
            "location, " +
            "ServerID"
            ;

        /// <summary>
        /// Holds the same columns as ROWS, in the same order, minus P_Id.
        /// </summary>
        public const string ROWS_NO_PID =
            "Code, " +
            "description, " +
            "supplier, " +
            "SystemQty, " +
            "CountedQty, " +
            "CheckedQty, " +
            "addedonhh, " +
            "checkedbyuser, " +
            "mode, " +
            "location, " +
            "ServerID"
            ;

        public StockTakeItemList()
        {
        }

        /// <summary>
        /// Errors during loading become alerts rather than exceptions, so the list may be empty or
        /// only partly filled after construction.
        /// </summary>
        public StockTakeItemList(XmlElement serverXml)
        {
            LoadFromServerXML(serverXml);
        }

        /// <summary>
        /// Removes every row of stocktakeitems. Unlike StockTakeLocations.ClearDB there is no
        /// try/catch here, so any exception from ExecuteNonQuery reaches the caller.
        /// </summary>
        public static void ClearDB()
        {
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "DELETE FROM " + TABLE_NAME, false, ELogLevel.LOG_LEVEL_ERROR_ONLY);
        }

        private void LoadFromServerXML(XmlElement serverXml)
        {
            try
            {
                bool wasFound;
                // Mode, id and location are read in that order. The first one that is missing
                // stops the load with its own alert (5696, 5697, 5698) before any item is added.
                StockTakeMode stockTakeMode = this.GetStockTakeMode(serverXml, out wasFound);
                if (!wasFound)
                {
                    AlertHandler.SendAlert(5696, "Could not load StockTakeMode from stocktakeitem server xml. Not loading any more data.", 2);
                    return;
                }

                string stockTakeID = this.GetStockTakeId(serverXml, out wasFound);
                if (!wasFound)
                {
                    AlertHandler.SendAlert(5697, "Could not load StockTakeId from stocktakeitem server xml. Not loading any more data.", 2);
                    return;
                }

                string stockTakeLocation = this.GetStockTakeLocation(serverXml, out wasFound);
                if (!wasFound)
                {
                    AlertHandler.SendAlert(5698, "Could not load location from stocktakeitem server xml. Not loading any more data.", 2);
                    return;
                }

                // Every item node that FindNodes returns is given the same mode, location and id
                // read above.
                foreach (XmlNode itemNode in XMLFuncs.FindNodes("item", serverXml))
                {
                    this.Add(new StockTakeItem(itemNode, stockTakeMode, stockTakeLocation, stockTakeID));
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5700, "A problem occurred loading stocktakeitemlist from the server xml", ex, 2);
            }
        }


        /// <summary>
        /// An element that is present but empty still counts as found and yields an empty id.
        /// </summary>
        private string GetStockTakeId(XmlElement serverXml, out bool wasFound)
        {
            wasFound = false;
            string result = "";
            XmlNode structTakeIdNode = XMLFuncs.FindNodeNonRecursive("stocktakeid", serverXml);
            if (structTakeIdNode != null)
            {
                result = structTakeIdNode.InnerText;
                wasFound = true;
            }
            return result;
        }

        /// <summary>
        /// Works like GetStockTakeId: the location element only has to be present, even if its text
        /// is empty.
        /// </summary>
        private string GetStockTakeLocation(XmlElement serverXml, out bool wasFound)
        {
            wasFound = false;
            string result = "";
            XmlNode stockTakeLocationNode = XMLFuncs.FindNodeNonRecursive("location", serverXml);
            if (stockTakeLocationNode != null)
            {
                result = stockTakeLocationNode.InnerText;
                wasFound = true;
            }
            return result;
        }

        /// <summary>
        /// Only "count" or "check" are accepted, after trimming and lower-casing. " Check " gives
        /// Check, while "recount" or a missing element leaves wasFound false, and the caller then
        /// discards the Count default.
        /// </summary>
        private StockTakeMode GetStockTakeMode(XmlElement serverXml, out bool wasFound)
        {
            wasFound = false;
            StockTakeMode result = StockTakeMode.Count;
            XmlNode stockTakeModeNode = XMLFuncs.FindNodeNonRecursive("mode", serverXml);
            if (stockTakeModeNode != null)
            {
                if (stockTakeModeNode.InnerText.Trim().ToLower() == "count")
                {
                    result = StockTakeMode.Count;
                    wasFound = true;
                }
                else if (stockTakeModeNode.InnerText.Trim().ToLower() == "check")
                {
                    result = StockTakeMode.Check;
                    wasFound = true;
                }
            }
            return result;
        }


        public void LoadFromDB()
        {
            this.LoadFromDB("");
        }

        /// <summary>
        /// The list is cleared first, so after a query failure it is empty or holds only the rows
        /// read before the error. A leading space is added to extraCommand when it lacks one; for
        /// example, "WHERE mode = 1" produces "... from stocktakeitems WHERE mode = 1". An empty
        /// string runs the plain select.
        /// </summary>
        public void LoadFromDB(string extraCommand)
        {
            try
            {
                base.Clear();

                string query = StockTakeItemList.SELECT_STATEMENT;

                if (extraCommand != "")
                {
                    if (extraCommand.Substring(0, 1) != " ")
                        extraCommand = " " + extraCommand;
                    query += extraCommand;
                }
                System.Data.DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query, false, ELogLevel.LOG_LEVEL_ERROR_ONLY);

                foreach (System.Data.DataRow dr in dt.Rows)
                {
                    base.Add(new StockTakeItem(dr));
                }
            }
            catch(Exception ex)
            {
                AlertHandler.SendAlert(5691, "A problem occurred loading the stocktakeitems from the db", ex, 2);
            }
        }

        /// <summary>
        /// No transaction is opened here; each item is written through its own SaveToDB, in list
        /// order.
        /// </summary>
        public void SaveToDB()
        {
            foreach (StockTakeItem sti in this)
                sti.SaveToDB();
        }
    }
}
