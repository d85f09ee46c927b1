/*
 * Keeps the local SQLite copies of stock locations and stock products in step with the server.
 * Stock locations are either replaced wholesale from a sync XML result or fetched for the current
 * user with retries. They are then read back to find the user's van location and any depot
 * ("stores") locations. Products arrive in two ways. One is an incremental pull of server rows
 * newer than the latest local updateddt, written as per-row insert, update or delete statements
 * grouped by timestamp. The other is an admin sync XML batch that first deletes every listed code
 * in chunks of 100, then bulk-inserts the rows not marked -REMOVE-.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Data;
using Aldator.Connect.Common;
using System.Linq;
using System.Text;
using System.Threading;
using Aldator.Common;
using Aldator.Connect.JobLibrary.Stock.StockNotUsed;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Stock.Transfer;

namespace Aldator.Connect.JobLibrary.Stock.Products
{
    public static class TStockProductsManager
    {
        //adding new table, please update DeleteAllStockProductsFromDatabase() accordingly
        private const string STOCK_PRODUCTS_TABLE_NAME = "stockproducts";

        #region Stock Locations

        /// <summary>
        /// Update the stocklocations from the result node in the xml
        /// Used with UpdateOther Sync
        /// </summary>
        public static  void UpdateStockLocation(System.Xml.XmlNode node)
        {
            // Only the direct <results> child is looked at; if it is missing the method returns
            // without touching the table, so the existing locations are kept.
            System.Xml.XmlNode results = XMLFuncs.FindNodeNonRecursive("results", node);
            List<string> TypeRows = new List<string> { };

            // Once a results node exists the table is emptied first, so a results node with no
            // rows leaves no stock locations at all.
            if (results != null)
            {
                //clear out table not need to keep records in case user name changed etc
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "DELETE FROM stocklocations");

                // Each row is loaded into its own StockLocation and saved on its own, so an
                // exception partway leaves only the rows saved before it.
                foreach (XmlNode node1 in XMLFuncs.FindNodes("row", results)) //each row       
                {
                    StockLocation tempLocation = new StockLocation();
                    tempLocation.LoadFromXML(node1);
                    tempLocation.SaveToDB();
                }
            }
        }

        /// <summary>
        /// Update the stocklocation for the user from the server and save it to the database
        /// Tries to get the users stock location, 5 attempts 10 seconds appart
        /// </summary>
        public static void UpdateStockLocation()
        {
            try
            {
                if (TStockManager.IsStockAvailable)
                {
                    Boolean stockLocationFound = false;
                    int attemptsMade = 0;
                    int attemptsMax = 5;
                    // Set by the server call; true means the server answered, which lets an empty
                    // answer end the loop instead of retrying.
                    bool serverReturnedResults = false;
                    // The query runs on the server, not locally, and only the first returned row
                    // is used; the user ID goes through Sanitize before being concatenated in.
                    String sql = "select id,locationtype,description from stocklocations WHERE assigneduser = '" + DatabaseSQLite.Sanitize(TSetupBase.User.UserID) + "'";

                    // The loop ends on a found row, on an empty but answered reply, or after the
                    // fifth failed attempt; with a 10-second wait between attempts the worst case
                    // sleeps four times, about 40 seconds, before giving up.
                    while (!stockLocationFound)
                    {
                        attemptsMade++;

                        Log.WriteLog("Attempt [" + attemptsMade.ToString() + "] of max [" + attemptsMax.ToString() + "] to get stock location", Aldator.Common.ELogType.Stock);

                        DataTable dt = DBQuery.GetTableFromTheServer(sql, "connect", "Update Stock Location", out serverReturnedResults);

                        if (dt.Rows.Count > 0)
                        {
                            //Found a stock Location
                            string id = dt.Rows[0]["id"].ToString();
                            string locationType = dt.Rows[0]["locationtype"].ToString();
                            string description = dt.Rows[0]["description"].ToString();

                            StockLocation location = new StockLocation { ID = id, LocationType = locationType, Description = description };

                            // Only this one location is saved, and the stocklocations table is not
                            // cleared first here, unlike the XML overload.
                            location.SaveToDB();

                            stockLocationFound = true;
                            Log.WriteLog("Stock location obtained successfully", Aldator.Common.ELogType.Stock);
                            
                        }
                        else if (serverReturnedResults)
                        {
                            // server didnt send any results, but got a reply
                            Log.WriteLog("Server returned no results for the stock location", Aldator.Common.ELogType.Stock);
                            stockLocationFound = true;
                        }
                        
                        // Checked after the result handling, so the fifth attempt can still save a
                        // row before the limit applies; breaking here also skips a final sleep.
                        if (!stockLocationFound && attemptsMade == attemptsMax)
                        {
                            //no stock location found max attempts reached
                            Log.WriteLog("Obtaining the stock location failed", Aldator.Common.ELogType.Stock);
                            break;
                        }

                        //not found so wait 10 seconds before next attempt
                        if (!stockLocationFound)
                        {
                            Thread.Sleep(10000);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // Any exception is reported as a stock alert and not rethrown, so callers carry on
                // without a location.
                AlertHandler.SendAlert(5676, "A problem occurred updating the stock location", Ex, AlertFlags.Stock);
            }
        }
        
        
        #endregion
       

        /// <summary>
        /// Gets the stock location used by the current user from the database
        /// </summary>
        /// <returns>The stock location id used by the user, or null if the user has no stock location</returns>
        public static string GetUsersStockLocation()
        {
            // Reads all stored locations and picks the one whose type is "van" in any letter case;
            // SingleOrDefault throws if more than one van location is stored.
            StockLocationList locations = StockLocationList.LoadFromDB();

            StockLocation firstVanLocation = locations.SingleOrDefault(i => i.LocationType.ToLower() == "van");

            if (firstVanLocation == null)
            {
                return null;            
            }

            // An ID made only of spaces comes back as an empty string after trimming.
            return firstVanLocation.ID.Trim();
        }

        public static List<StockLocation> GetAllDepotLocations()
        {
            // Depot locations are those whose type is "stores", compared case-insensitively
            // through ToLower.
            List<StockLocation> locations = StockLocationList.LoadFromDB().Where(l => l.LocationType.ToLower() == "stores").ToList();

            return locations;
        }

        public static StockLocation GetStockLocation(string id)
        {
            return StockLocationList.LoadLocationFromDB(id);
        }

        public static bool AreDepotLocationsPresent()
        {
            // Uses the same "stores" test as GetAllDepotLocations and is true when at least one
            // exists; StockTransferMethods.IsStockTransferSupported depends on it.
            return StockLocationList.LoadFromDB().Count(l => l.LocationType.ToLower() == "stores") > 0;
        }

        public static bool IsCurrentUsersStockLocationPopulated()
        {
            bool returnResult = false;

            // Exceptions from GetUsersStockLocation, such as several stored van locations, are
            // alerted and the result stays false.
            try
            {
                string id = GetUsersStockLocation();

                // Both null (no van location) and empty (a van location whose ID is blank after
                // trimming) count as not populated.
                returnResult = (id != null && id != "");
            }
            catch (Exception Ex)
            {
                AlertHandler.SendAlert(5738, "A problem occurred reading the Stock Location from system.db", Ex, AlertFlags.Stock);
            }

            return returnResult;
        }


        /// <summary>
        /// Update the stock products table with the information from the server using _updateddt to know which rows to grab
        /// This function contacts the server for the new information, so only call this when you want to checkfor new information
        /// </summary>
        public static void UpdateStockProductsTableFromDatabase()
        {
            try
            {
                // Returns silently when stock is unavailable, before any progress message or
                // server call.
                if (!TStockManager.IsStockAvailable) { return; }

                Processing.Update("Updating stock products");

                Log.WriteLog("About to download stock products table from the server", Aldator.Common.ELogType.Stock);

                // The newest local updateddt acts as the watermark: only server rows with a
                // strictly later updateddt are requested.
                DateTime lastUpdateDateTime = GetLastestUpdatedDT();

                // Rows are ordered by updateddt because GetQueries(DataTable) starts a new group
                // wherever the timestamp changes; the watermark is formatted as yyyy-MM-dd
                // HH:mm:ss, without fractions of a second.
                DataTable rawTable = DBQuery.GetTableFromTheServer(string.Format("select * from products WHERE updateddt > '{0}' ORDER BY updateddt", lastUpdateDateTime.ToString("yyyy-MM-dd HH:mm:ss")), "connect", "Products table");

                // GetQueries(DataTable) reads Rows[0] without a check, so only a non-empty table
                // may reach ProcessServerReply.
                if (rawTable != null && rawTable.Rows.Count > 0)
                {
                    ProcessServerReply(rawTable);
                }
                               
                Log.WriteLog("Downloading stock products data from the server finished", Aldator.Common.ELogType.Stock);

            }
            catch (Exception Ex)
            {
                AlertHandler.SendAlert(5189, "A problem occurred updating the stock product table", Ex, 3);
            }
        }

        /// <summary>
        /// To be called when we get value back from the server via the AdminInit or AdminSync.
        /// reads all the products from the xml and imports/updates the database
        /// </summary>
        /// <param name="itemNode">The node within a DBResult that directly contains a &lt;results&gt; node</param>
        public static void ProcessAdminSyncUpdate(System.Xml.XmlNode itemNode)
        {
            // With no <results> child there is nothing to import and nothing is deleted.
            XmlNode results = XMLFuncs.FindNodeNonRecursive("results", itemNode);

            if (results != null)
            {
                Processing.Update("Saving data - this may take a few minutes");                        

                List<TStockProduct> products = LoadProducts(results);

                // Deletes every listed code first, including those marked -REMOVE-; the insert
                // that follows re-adds the rest, so an existing product is replaced rather than
                // duplicated and a removed one stays gone.
                DeleteUpdateRows(products);

                // The -REMOVE- marker is compared exactly and only unmarked products are inserted;
                // if DeleteUpdateRows threw, it has already alerted and this insert still runs.
                GetQueries(products.Where(p => p.AlternativeProduct != "-REMOVE-").ToList());
            }
        }

        private static void DeleteUpdateRows(List<TStockProduct> products)
        {
            try
            {
                // Null or empty input deletes nothing.
                if (products == null || products.Count == 0) { return; }

                List<TStockProduct> productsToDelete = new List<TStockProduct>(products);

                List<TStockProduct> tempProduct;
                int countToDelete;
                int tempCount = 0;
                int countToDeleteTotal = products.Count;

                StringBuilder sb;

                while (productsToDelete.Count > 0)
                {
                    // Works through a copy in chunks of at most 100 codes, so the caller's list is
                    // left intact; for example, 250 products give deletes of 100, 100 and 50
                    // codes.
                    countToDelete = Math.Min(100, productsToDelete.Count);
                    tempProduct = productsToDelete.GetRange(0, countToDelete);
                    productsToDelete.RemoveRange(0, countToDelete);

                    sb = new StringBuilder();
                    
                    // Each chunk becomes one transaction holding a single DELETE whose WHERE joins
                    // the codes with OR, with ';' after the last code.
                    sb.Append("BEGIN TRANSACTION;");
                    sb.Append("DELETE FROM " + STOCK_PRODUCTS_TABLE_NAME + " WHERE ");
                    for (int i = 0; i < tempProduct.Count; i++)
                    {
                        TStockProduct t = tempProduct[i];

                        // A chunk never holds more than 100 codes, so this fires only at i = 0 and
                        // reports progress once per chunk, with tempCount at 0, 100, 200 and so
                        // on.
                        if (i % 100 == 0)
                        {
                            Processing.Update("Building Delete Queries: " + tempCount.ToString() + " of " + countToDeleteTotal.ToString());
                        }

                        sb.Append("code = '");
                        sb.Append(DatabaseSQLite.Sanitize(t.Code));
                        sb.Append("' ");

                        if (i != tempProduct.Count - 1)
                        {
                            sb.Append(" OR ");
                        }
                        else
                        {
                            sb.Append(";");
                        }
                    }

                    sb.Append("COMMIT TRANSACTION;");

                    DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sb.ToString(), false, ELogLevel.Warning);

                    // Adds a full 100 even after the last, shorter chunk; the value only feeds the
                    // progress text.
                    tempCount = tempCount + 100;
                }
            }
            catch (Exception Ex)
            {
                // Failures are alerted and swallowed; chunks already committed stay deleted.
                AlertHandler.SendAlert(6431, "A problem occurred in DeleteUpdateRows", Ex, AlertFlags.Stock);
            }
        }

        private static List<TStockProduct> LoadProducts(XmlNode resultsNode)
        {
            // Only direct <row> children of the results node are read, each becoming one product
            // in document order.
            List<XmlNode> nodes = XMLFuncs.FindNodesNonRecursive("row", resultsNode);

            TStockProduct tempProduct;
            List<TStockProduct> products = new List<TStockProduct>();

            foreach (XmlNode node in nodes)
            {
                tempProduct = new TStockProduct();
                tempProduct.LoadFromXML(node);
                products.Add(tempProduct);
            }

            return products;
        }

        private static void ProcessServerReply(DataTable productsTable)
        {
            // Start time for the duration logged at the end.
            DateTime st = TConverting.GetCurrentDT();

            Processing.Update("Saving data - this may take a few minutes");

            List<List<TSQLStatement>> queries = GetQueries(productsTable);

            Processing.Update(".", Aldator.Common.ELogType.CPUUsage);

            // Each timestamp group runs as one ExecuteBulk call in the server's updateddt order,
            // so the groups reach the database oldest first.
            foreach (List<TSQLStatement> q in queries)
            {
                DatabaseSQLite.ExecuteBulk(TSetupBase.Database.SystemDatabase.ConnectionString, q, false, ELogLevel.Full);
            }

            TimeSpan duration = TConverting.GetCurrentDT() - st;
            Log.WriteLog(duration.TotalSeconds.ToString() + " seconds to do all of bulk insert", Aldator.Common.ELogType.Stock);
        }

        /// <summary>
        /// Builds the bulk insert queries for the products and runs them against the database
        /// </summary>
        /// <param name="newProducts">list with all the new products</param>
        private static void GetQueries(List<TStockProduct> newProducts)
        {            
            if (newProducts != null && newProducts.Count > 0)
            {                
                //Order by updated date
                newProducts = newProducts.OrderBy(p => p.UpdatedDT).ToList();

                List<string> colNames = GetColumnNames();
                // Row values come out in the same order as GetColumnNames, and the bulk inserter
                // pairs values with columns by position.
                List<List<string>> data = GetBulkInsertData(newProducts);

                SqlLiteBulkInserter bulk = new SqlLiteBulkInserter(colNames, data, STOCK_PRODUCTS_TABLE_NAME);
                // The inserter is given a 500-row limit before it generates its queries, and each
                // generated query is then run in turn on the system database.
                bulk.MaxNoRowsInOneInsert = 500;

                bulk.GenerateQueries();

                string connectionString = TSetupBase.Database.SystemDatabase.ConnectionString;

                for (int i =0; i < bulk.Queries.Count; i++)
                {
                    DatabaseSQLite.ExecuteNonQuery(connectionString, bulk.Queries[i], false, ELogLevel.Extended);
                }
            }
        }

        private static List<List<string>> GetBulkInsertData(List<TStockProduct> newProducts)
        {
            List<List<string>> data = new List<List<string>>();

            for (int i = 0; i < newProducts.Count; i++)
            {
                data.Add(GetBulkDataRow(newProducts[i]));
            }

            return data;
        }

        private static List<string> GetBulkDataRow(TStockProduct t)
        {
            // Fourteen values, each passed through Sanitize, in exactly the order of
            // GetColumnNames; adding a column means changing both lists in step.
            List<string> dataRow = new List<string>
                { 
                    DatabaseSQLite.Sanitize(t.Code),
                    DatabaseSQLite.Sanitize(t.Description),
                    DatabaseSQLite.Sanitize(t.UnitCode),
                    DatabaseSQLite.Sanitize(t.Supplier),
                    DatabaseSQLite.Sanitize(t.SupplierRef),
                    DatabaseSQLite.Sanitize(t.Cost),
                    DatabaseSQLite.Sanitize(t.VatCode),
                    DatabaseSQLite.Sanitize(t.Price),
                    DatabaseSQLite.Sanitize(t.ReplenType),
                    DatabaseSQLite.Sanitize(t.UpdatedDT),
                    DatabaseSQLite.Sanitize(t.StockTemplates),
                    DatabaseSQLite.Sanitize(t.ValidFrom),
                    DatabaseSQLite.Sanitize(t.ValidTo),
                    DatabaseSQLite.Sanitize(t.AlternativeProduct)
                };

            return dataRow;
        }

        private static List<string> GetColumnNames()
        {
            return new List<string>
            {
                "code",
                "description",
                "unitcode",
                "supplier",
                "supplierref",
                "cost",
                "vatcode",
                "price",
                "replentype",
                "updateddt",
                "stocktemplates",
                "validfrom",
                "validto",
                "alternativeproduct"
            };
        }



        /// <summary>
        /// Gets the queries to update the database, grouped by updated date
        /// </summary>
        /// <param name="productsTable">datatable with all the new data</param>
        /// <returns>A list of query lists, one per updated date</returns>
        private static List<List<TSQLStatement>> GetQueries(DataTable productsTable)
        {
            List<List<TSQLStatement>> queries = new List<List<TSQLStatement>>();

            List<TSQLStatement> queriesByDates = new List<TSQLStatement>();

            // Rows[0] is read without a check, so callers must pass a non-empty table; its
            // updateddt seeds the grouping.
            DateTime firstDate = TConverting.ToDateTime(productsTable.Rows[0]["updateddt"].ToString());
            

            int counter = 0;

            TSQLStatement singleQuery;

            foreach (DataRow drow in productsTable.Rows)
            {                
                if ((counter % 100) == 0) { Processing.Update(".", Aldator.Common.ELogType.CPUUsage); } 

                TStockProduct newProductProperties = new TStockProduct();
                
                newProductProperties.LoadFromDataRow(drow);

                // A new group starts whenever the timestamp differs from the previous row's, so
                // the grouping relies on sorted input; for example, dates A, A, B, A yield groups
                // [A, A], [B], [A].
                if (newProductProperties.UpdatedDT != firstDate)
                {
                    queries.Add(queriesByDates);
                    queriesByDates = new List<TSQLStatement>();
                }

                firstDate = newProductProperties.UpdatedDT;

                singleQuery = GetQuery(newProductProperties);

                // GetQuery returns null for a -REMOVE- product that is not stored locally, so such
                // rows add nothing to their group.
                if (singleQuery != null)
                {
                    queriesByDates.Add(singleQuery);
                }

                counter++;
            }    

            // Adds the last open group, which no later timestamp change would flush.
            queries.Add(queriesByDates);

            return queries;
        }

        /// <summary>
        /// Gets the sql query to insert, update or delete the product in the database
        /// </summary>
        /// <param name="newProduct">the product to store</param>
        /// <returns>The query, or null if there is nothing to do</returns>
        private static TSQLStatement GetQuery(TStockProduct newProduct)
        {
            TSQLStatement returnValue = null;

            // Existence is checked by code with one database lookup per product, and it decides
            // between update and insert.
            bool exists = TStockProduct.ExistsInDatabase(newProduct.Code, STOCK_PRODUCTS_TABLE_NAME);

            //Check if the product is a discontinued product that has been superceded.
            //If it is try to remove it from the stock products table.
            if (newProduct.AlternativeProduct == "-REMOVE-")
            {
                // A remove marker for a product that is not stored locally yields null, meaning
                // there is nothing to do.
                if (exists)
                {
                    returnValue = newProduct.GetDeleteSQL(STOCK_PRODUCTS_TABLE_NAME);
                }
            }
            else
            {
                if (exists)
                {
                    returnValue = newProduct.GetUpdateSQL(STOCK_PRODUCTS_TABLE_NAME);
                }
                else
                {
                    returnValue = newProduct.GetInsertSQL(STOCK_PRODUCTS_TABLE_NAME);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Gets the lastest date that is in the stock products table
        /// </summary>
        /// <returns>DateTime</returns>
        public static DateTime GetLastestUpdatedDT()
        {
            // Used as the watermark for the incremental download in
            // UpdateStockProductsTableFromDatabase.
            string sqlQuery = "SELECT MAX(updateddt) FROM stockproducts";

            return DatabaseSQLite.ExecuteScalarDateTime(TSetupBase.Database.SystemDatabase.ConnectionString, sqlQuery);
        }

        private static void DeleteAllStockProductsFromDatabase()
        {
            // Empties the whole stock products table with no condition.
            string sqlQuery = "DELETE FROM stockproducts";

            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sqlQuery);
        }
    }
}
