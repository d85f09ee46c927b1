/*
 * Keeps the stock take location names as a list of strings mirrored in the stocktakelocations
 * table. SaveToDB replaces the table's contents with the list, and LoadFromDB replaces the list
 * with the table's contents. Every database error in these methods and in ClearDB becomes an alert
 * instead of being thrown.
 */
using System;

using Aldator.Common;
using Aldator.Connect.Common;
using System.Text;
using System.Collections.Generic;
using System.Data;
namespace Aldator.Connect.JobLibrary.Stock.StockTake
{
    public class StockTakeLocations : List<string>
    {
        public const string TABLE_NAME = "stocktakelocations";


        public static void ClearDB()
        {
            try
            {
                string query = "DELETE from " + TABLE_NAME;
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query);
            }
            catch(Exception ex)
            {
                AlertHandler.SendAlert(5704, "A problem occurred clearing the " + TABLE_NAME + " table", ex, 2);
            }
            
        }

        public StockTakeLocations()
        {
        }


        public void LoadFromDB()
        {
            try
            {
                // Cleared first so that repeated loads do not append; after an error the list
                // stays empty or holds only part of the table.
                base.Clear();
                string query = "SELECT location FROM " + TABLE_NAME;
                System.Data.DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query, false, ELogLevel.LOG_LEVEL_ERROR_ONLY);

                foreach (System.Data.DataRow dr in dt.Rows)
                {
                    base.Add(dr["location"].ToString());
                }
            }
            catch(Exception ex)
            {
                AlertHandler.SendAlert(5687, "A problem occurred loading the " + TABLE_NAME, ex, 2);
            }
        }

        public void SaveToDB()
        {
            try
            {
                // The table is emptied first, so saving an empty list leaves it empty. Otherwise
                // all the INSERTs go in one BEGIN TRANSACTION…COMMIT batch, one per location with
                // duplicates included, and each value is passed through DatabaseSQLite.Sanitize.
                ClearDB();
                if (base.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("BEGIN TRANSACTION;");

                    foreach (string location in this)
                    {
                        sb.Append("INSERT INTO " + TABLE_NAME + " (location) VALUES ('" + DatabaseSQLite.Sanitize(location) + "');");
                    }

                    sb.Append("COMMIT;");

                    DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sb.ToString(), false, ELogLevel.LOG_LEVEL_ERROR_ONLY);
                }
            }
            catch(Exception ex)
            {
                AlertHandler.SendAlert(5688, "A problem occurred saving the " + TABLE_NAME + " to the db", ex, 2);
            }
        }
    }
}
