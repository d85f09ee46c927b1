/*
 * Loads stock products from the system SQLite database as StockOrderRequest objects, each filled
 * with only the light column set. Both LoadFromDB overloads query stockproducts and can optionally
 * keep only products whose validfrom/validto window contains the current date. They can also drop
 * any product whose code is listed in stocktakeitems. LoadFromDBOneOffice keeps only products
 * whose code is in the one-office level list and attaches the matching Level to each result. Text
 * filters are sanitised and wrapped in LIKE '%...%', and an ORDER BY is added only when it passes
 * a character whitelist.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.OneOfficeStock;

namespace Aldator.Connect.JobLibrary.Stock.OrderRequest
{
    public class ListStockOrderRequest : List<StockOrderRequest>
    {
        public ListStockOrderRequest() { }

        /// <summary>
        /// RemoveStockTakeItems uses this constructor to wrap its filtered List back into this
        /// type.
        /// </summary>
        public ListStockOrderRequest(IEnumerable<StockOrderRequest> seed) : base(seed) { }

        /// <summary>
        /// A failure in the query or in filtering is reported through AlertHandler and not thrown.
        /// The caller then gets whatever rows were added before the failure, possibly none.
        /// </summary>
        public static ListStockOrderRequest LoadFromDB(bool checkValidDates, bool filterStockTakeItems)
        {
            ListStockOrderRequest retList = new ListStockOrderRequest();

            try
            {
                StringBuilder cmdText = new StringBuilder();

                cmdText.Append("SELECT code, description, unitcode, supplier, cost, supplierref, stocktemplates from stockproducts");

                // A null bound counts as open. A product is kept when both bounds are null, when
                // only one bound is set and the current time is on the right side of it, or when
                // the current time lies between both bounds inclusive.
                if (checkValidDates)
                {
                    string currentDate = DatabaseSQLite.Sanitize(TConverting.GetCurrentDT());

                    cmdText.Append(" WHERE ");
                    cmdText.Append("(validfrom is null AND validto is null) or ");
                    cmdText.Append("(validfrom is null and validto >= '" + currentDate + "') or ");
                    cmdText.Append("(validto is null and validfrom <=  '" + currentDate + "') or ");
                    cmdText.Append("(validfrom <=  '" + currentDate + "' and validto >= '" + currentDate + "'); ");
                }

                DataTable tbl = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, cmdText.ToString());

                foreach (DataRow row in tbl.Rows)
                {
                    StockOrderRequest SOR = new StockOrderRequest(false);

                    SOR.LoadFromDataRowLight(row);

                    retList.Add(SOR);
                }

                // Filtering runs only after every product row has been loaded, and it replaces
                // retList with a new list.
                if (filterStockTakeItems)
                {
                    retList = RemoveStockTakeItems(retList);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5744, "A problem occurred loading the stock products", ex, AlertHandler.ALERT_LEVEL.ALERT_ERROR);
            }

            return retList;
        }

        /// <summary>
        /// Removes every product whose code matches a code in stocktakeitems, ignoring case; for
        /// example, "ABC1" is dropped when stocktakeitems holds "abc1". If the lookup fails, the
        /// alert is sent and the input items come back unfiltered in a new list.
        /// </summary>
        private static ListStockOrderRequest RemoveStockTakeItems(ListStockOrderRequest list)
        {
            List<StockOrderRequest> retList = list;

            try
            {
                DataTable tbl = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT code FROM stocktakeitems");

                List<string> stockTakeItems = new List<string>();

                foreach (DataRow row in tbl.Rows)
                {
                    stockTakeItems.Add(row["code"].ToString().ToLower());
                }

                retList = retList.Where(t => !stockTakeItems.Contains(t.Code.ToLower())).ToList();

            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6999, "A problem occurred in ListStockOrderRequest.RemoveStockTakeItems", ex, AlertHandler.ALERT_LEVEL.ALERT_ERROR);
            }

            return new ListStockOrderRequest(retList);
        }

        /// <summary>
        /// Only letters, digits, underscore, dot, comma and space are allowed. So "code DESC,
        /// description" passes, while null or any text with quotes, brackets or semicolons is
        /// rejected.
        /// </summary>
        private static bool IsSafeOrderBy(string orderBy)
        {
            return orderBy != null && Regex.IsMatch(orderBy, @"^[A-Za-z0-9_., ]+$");
        }

        /// <summary>
        /// Unlike the LoadFromDB overloads, this method has no try/catch, so database and lookup
        /// errors reach the caller.
        /// </summary>
        public static ListStockOrderRequest LoadFromDBOneOffice(string code, string description, string orderBy)
        {
            LevelList levelList = LevelList.LoadFromSystemDB();

            StringBuilder strSQL = new StringBuilder();

            strSQL.Append("SELECT code, description, unitcode, supplier, cost, supplierref, stocktemplates from stockproducts where ");

            List<string> filterList = new List<string>();

            // A null or empty code or description adds no filter for that column.
            if (code != null && code != "")
            {
                StringBuilder codeFilter = new StringBuilder();
                codeFilter.Append("code LIKE '%");
                codeFilter.Append(DatabaseSQLite.Sanitize(code));
                codeFilter.Append("%'");

                filterList.Add(codeFilter.ToString());
            }

            if (description != null && description != "")
            {
                StringBuilder descFilter = new StringBuilder();
                descFilter.Append("description LIKE '%");
                descFilter.Append(DatabaseSQLite.Sanitize(description));
                descFilter.Append("%'");

                filterList.Add(descFilter.ToString());
            }

            // The level codes are always the last filter, so the WHERE clause is never empty. With
            // no levels, the clause reads "code IN ()".
            StringBuilder sb = new StringBuilder();
            sb.Append("code IN (");

            for (int i = 0; i < levelList.Count; i++)
            {
                sb.Append("'");
                sb.Append(DatabaseSQLite.Sanitize(levelList[i].Code));
                sb.Append("'");

                if (i != levelList.Count - 1)
                {
                    sb.Append(",");
                }
            }

            sb.Append(")");
            filterList.Add(sb.ToString());

            // Filters are joined with AND. For example, code "ab" and levels L1 and L2 give "code
            // LIKE '%ab%' AND code IN ('L1','L2')".
            for (int i = 0; i < filterList.Count; i++)
            {
                strSQL.Append(filterList[i]);

                if (i < filterList.Count - 1)
                {
                    strSQL.Append(" AND ");
                }
            }

            // An empty orderBy, or one that fails IsSafeOrderBy, leaves the rows in the database's
            // default order.
            if (orderBy != "" && IsSafeOrderBy(orderBy))
            {
                strSQL.Append(" ORDER BY " + orderBy);
            }

            DataTable tbl = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, strSQL.ToString());

            ListStockOrderRequest retList = new ListStockOrderRequest();

            StockOrderRequest tempSO;
            foreach (DataRow row in tbl.Rows)
            {
                tempSO = new StockOrderRequest(false);
                tempSO.LoadFromDataRowLight(row);
                // Single matches the product code to a level case-insensitively. It throws unless
                // exactly one level has that code.
                tempSO.OneOfficeLevel = levelList.Single(l => l.Code.ToLower() == tempSO.Code.ToLower());
                retList.Add(tempSO);
            }

            return retList;
        }

        /// <summary>
        /// Unlike the first overload, code and description are always filtered here. An empty
        /// string gives LIKE '%%', which matches every non-null value.
        /// </summary>
        public static ListStockOrderRequest LoadFromDB(bool checkValidDates, string code, string description, string orderBy, bool filterStockTakeItems)
        {
            ListStockOrderRequest retList = new ListStockOrderRequest();

            try
            {
                StringBuilder cmdText = new StringBuilder();

                cmdText.Append("SELECT code, description, unitcode, supplier, cost, supplierref, stocktemplates from stockproducts where code LIKE '%"
                    + DatabaseSQLite.Sanitize(code) + "%' AND description LIKE '%" + DatabaseSQLite.Sanitize(description) + "%'");

                // The date window is bracketed as a single group here, so it is ANDed after the
                // text filters as a whole.
                if (checkValidDates)
                {
                    string currentDate = DatabaseSQLite.Sanitize(TConverting.GetCurrentDT());

                    cmdText.Append(" AND ");
                    cmdText.Append("((validfrom is null AND validto is null) or ");
                    cmdText.Append("(validfrom is null and validto >= '" + currentDate + "') or ");
                    cmdText.Append("(validto is null and validfrom <=  '" + currentDate + "') or ");
                    cmdText.Append("(validfrom <=  '" + currentDate + "' and validto >= '" + currentDate + "')) ");

                }
                // ORDER BY is added after the date condition, which is where SQL requires it.
                if (orderBy != "" && IsSafeOrderBy(orderBy))
                {
                    cmdText.Append(" ORDER BY " + orderBy);
                }

                DataTable tbl = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, cmdText.ToString());

                foreach (DataRow row in tbl.Rows)
                {
                    StockOrderRequest SOR = new StockOrderRequest(false);

                    SOR.LoadFromDataRowLight(row);

                    retList.Add(SOR);
                }

                if (filterStockTakeItems)
                {
                    retList = RemoveStockTakeItems(retList);
                }
            }
            catch (Exception ex)
            {
                // The alert text includes both filter values, so the failing search can be seen in
                // the alert.
                AlertHandler.SendAlert(5745, "A problem occurred loading the stock products when filtered by code [" + code + "] and description [" + description + "]", ex, AlertHandler.ALERT_LEVEL.ALERT_ERROR);
            }

            return retList;
        }
    }

}
