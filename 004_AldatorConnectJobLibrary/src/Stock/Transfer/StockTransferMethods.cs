/*
 * Handles leftover job stock that can move to a depot: it flags unused parts for transfer when a
 * job is unassigned, reports whether flagged or transferred stock is waiting, and records drop-off
 * and pick-up. Each state change is written to the local stocknotused data first, then reported to
 * the server through a DropOff or PickUp message followed by a server sync.
 */
using System;
using System.Linq;


using Aldator.Connect.Common;
using Aldator.Common;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.JobLibrary.Stock.Products;
using System.Data;
using Aldator.Connect.JobLibrary.Stock.StockNotUsed;
using Aldator.Connect.JobLibrary.ServerCommunication;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Stock.Transfer;

namespace Aldator.Connect.JobLibrary.Stock.Transfer
{
    public static class StockTransferMethods
    {
        #region Queries
        public static bool IsThereStockToTransfer()
        {
            // Only rows flagged for transfer are read, and the three quantity columns are summed
            // per row.
            string sqlQuery = "SELECT QtyKept, QtyScrapped, QtyToReturn from stocknotused WHERE tobetransferred = 'Y'";

            DataTable t = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sqlQuery);

            if (t.Rows.Count == 0) { return false; }

            int noStock;

            foreach (DataRow drow in t.Rows)
            {
                noStock = 0;

                foreach (object obj in drow.ItemArray)
                {
                    noStock = noStock + TConverting.ToInt(obj.ToString());
                }

                // Returns true at the first flagged row whose kept, scrapped and to-return
                // quantities add to 0, such as (0, 0, 0); a row like (2, 0, 1) sums to 3 and is
                // passed over. If there are no flagged rows, or none sums to 0, the result is
                // false.
                if (noStock == 0)
                {
                    return true;
                }
            }

            return false;
        }

        public static bool IsThereTransferredStockToPickUp()
        {
            string sqlQuery = "SELECT COUNT(*) FROM stocknotused WHERE topickupaftertransfer = 'Y'";
            // True while any row still waits for pick-up after transfer; ProcessCollectForJob
            // clears this flag for a job.
            return DatabaseSQLite.ExecuteScalarInt(TSetupBase.Database.SystemDatabase.ConnectionString, sqlQuery) > 0;
        }       

        #endregion

        #region PARTS MANAGEMENT
                
        public static void ProcessWhenJobUnassignedConfirmed(int oldJobId)
        {
            try
            {
                PartNotUsedList partsNotUsedList = new PartNotUsedList();

                partsNotUsedList.PopulateFromDB(oldJobId);

                //bool is required as _list.contains doesnt work as list is class with special interface for sqlitemanager
                bool repCodeFound = false;

                foreach (PartNotUsed storedPart in partsNotUsedList)
                {
                    // Transfer support is rechecked for every part, re-reading the stored
                    // locations each time; a part is flagged only when depots exist, the setting
                    // is on and its quantities suit transfer.
                    if (IsStockTransferSupported()
                        && storedPart.QuantityData.IsPartSuitableForTransfer())
                    {
                        repCodeFound = true;

                        storedPart.OtherData.ToBeTransfered = true;
                        storedPart.SaveToDatabase();
                    }
                }

                // The notification is shown once, however many parts were flagged.
                if (repCodeFound)
                    ShowStockToTransferNotification();
            }
            catch (Exception Ex)
            {
                // Errors are alerted and not rethrown, and parts saved before the error stay
                // flagged.
                AlertHandler.SendAlert(5978, "A problem occurred setting stocknotused to be transfered", Ex, AlertFlags.Stock);
            }
        }

        /// <summary>
        /// Checks if stock transfer is supported.
        /// </summary>
        /// <returns>True if transfer is supported, false otherwise.</returns>
        public static bool IsStockTransferSupported()
        {
            // Requires both at least one "stores" location and the new stock and data transfer
            // setting.
            if (TStockProductsManager.AreDepotLocationsPresent() && TSetupBase.IsNewStockAndDataTransferEnabled())
            {
                return true;
            }

            return false;
        }

        private static void ShowStockToTransferNotification()
        {
            NotificationReceiver.DoProcessNotification(NotificationType.StockNeedsTransferring, null);
        }


        #endregion

        public static void ProcessDropOffForJob(PartNotUsedList partsDroppedOff)
        {
            //remove all the dropped off parts from the database
            foreach (PartNotUsed part in partsDroppedOff)
            {
                // Local rows are removed first, before the server is told of the drop-off.
                part.DeleteFromDatabase();
            }

            //Send the drop off message to the server.            
            DropOff communication = new DropOff(partsDroppedOff[0].JobData.JobID);
            // Reported under the first part's job ID, which needs a non-empty list and treats
            // every part as belonging to that job; a server sync follows.
            communication.SendMessage("Dropping stock off", false);
            BaseHttpFuncs.SynchronizeWithServer();
        }

        public static void ProcessCollectForJob(int jobId)
        {
            // Clears the pick-up flag on every stocknotused row of the job before telling the
            // server, so IsThereTransferredStockToPickUp stops counting them.
            string sqlQuery = "UPDATE stocknotused SET topickupaftertransfer = 'N' WHERE jobid = " + DatabaseSQLite.Sanitize(jobId);

            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sqlQuery);

            //mark the transferred parts as picked up and tell the server
            PickUp communication = new PickUp(jobId);
            communication.SendMessage("Picking transferred stock up", false);
            BaseHttpFuncs.SynchronizeWithServer();
        }
    }
}
