/*
 * Drives the stock take flow on the device: asking the server for locations, sending the chosen
 * location back, and working out which stage the process is at. The stage comes from a sysdir flag
 * plus whether the stocktakelocations and stocktakeitems tables hold rows. PollServerForLocations
 * judges its Check request by whether the locations table has rows afterwards. A failed Accept
 * sets the sysdir flag, so the stage reads as ITEMS while the flag holds.
 */
using System;
using System.Data;
using System.Threading;

using Aldator.Common;
using Aldator.Connect.Common;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Stock.StockTake;

namespace Aldator.Connect.JobLibrary.Stock.StockTake
{
    public class StockTakeManager
    {
        public const string STOCKTAKE_ACCEPT_MESSAGE_IN_PROGRESS_SYSDIR_ROW = "Stock.StockTake.AcceptMsgInProgress";

        public const string LOCATIONS_TABLE_NAME = "stocktakelocations";
        public const string ITEMS_TABLE_NAME = "stocktakeitems";


        /// <summary>
        /// Checks in priority order. The accept-in-progress flag (read with default "n") comes
        /// first and gives ITEMS. Next, item rows give ITEMS, with alert 6143 if location rows also
        /// exist. Then location rows alone give LOCATIONS, and two empty tables give NODATA.
        /// </summary>
        public static StockTakeProcessSteps GetStageInProcess()
        {

            if (TConverting.ToBoolean(SysDirManager.GetSysDirValue(STOCKTAKE_ACCEPT_MESSAGE_IN_PROGRESS_SYSDIR_ROW, "n"), false))
                return StockTakeProcessSteps.ITEMS;

            bool locations = StockTakeManager.IsThereDataInLocationsTable();
            bool items = StockTakeManager.IsThereDataInItemsTable();

            if (items && locations)
            {
                AlertHandler.SendAlert(6143, "There is data in both the stocktakelocations and stocktakeitems table", 2);
                return StockTakeProcessSteps.ITEMS;
            }

            if (items)
            {
                return StockTakeProcessSteps.ITEMS;
            }

            if (locations)
            {
                return StockTakeProcessSteps.LOCATIONS;
            }
            return StockTakeProcessSteps.NODATA;
        }

        /// <summary>
        /// Runs COUNT(*) on the table and returns true only when the single result row holds a
        /// number above zero. There is no try/catch here, so any exception from the query reaches
        /// the caller.
        /// </summary>
        public static bool IsThereDataInLocationsTable()
        {
            DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT COUNT(*) FROM " + LOCATIONS_TABLE_NAME);

            if (dt.Rows.Count > 0)
            {
                return Aldator.Common.TConverting.ToInt(dt.Rows[0][0].ToString()) > 0;
            }

            return false;
        }

        /// <summary>
        /// Applies the same count test as IsThereDataInLocationsTable, to stocktakeitems.
        /// </summary>
        public static bool IsThereDataInItemsTable()
        {
            DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT COUNT(*) FROM " + ITEMS_TABLE_NAME);

            if (dt.Rows.Count > 0)
            {
                return Aldator.Common.TConverting.ToInt(dt.Rows[0][0].ToString()) > 0;
            }

            return false;
        }

        /// <summary>
        /// Reports through callback(wasSuccessful, messageIfError). Success needs the Check message
        /// to report a successful send and the locations table to hold rows afterwards.
        /// messageIfError is null on success and holds a user-facing text otherwise. The callback
        /// runs after Processing.Complete and outside the try, so a non-null callback is called
        /// once even after an exception.
        /// </summary>
        public static void PollServerForLocations(Action<bool, string> callback)
        {
            bool wasSuccessful = false;
            string messageIfError = null;

            try
            {
                Processing.Setup(3);
                Processing.Update("Getting Stock Take Locations from the Server");


                bool messageSent = false;
                Check stock = new Check();
                messageSent = stock.SendMessage("Requesting Stock Take Locations", true).WasMessageSentSuccessfully();


                if (!messageSent)
                {
                    messageIfError = "Could not check the stock take data now. Please try again later";
                }
                else if (StockTakeManager.IsThereDataInLocationsTable())
                {
                    wasSuccessful = true;
                }
                else
                {
                    messageIfError = "There are no stock takes to do at the moment.";
                }
                    
                
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6144, "A problem occurred getting the stock take locations from the server.", ex, 2);
                wasSuccessful = false;
                messageIfError = "There was an unexpected problem getting the stock take locations. Please contact support";
            }
            finally
            {
                Processing.Complete();
            }

            if (callback != null)
            {
                callback(wasSuccessful, messageIfError);
            }

        }

    }


    /// <summary>
    /// Holds the chosen location and the completion callback for SendChosenLocationToTheServer,
    /// which takes no arguments.
    /// </summary>
    public class SendChosenLocationToServer
    {
        string m_location;
        Action m_callback;

        public SendChosenLocationToServer(string location, Action callback)
        {
            this.m_location = location;
            this.m_callback = callback;
        }



        public void SendChosenLocationToTheServer()
        {
            try
            {
                Thread.Sleep(1000);

                Processing.Setup(3);
                Processing.Update("Getting stock take data for " + this.m_location);

                // The locations table is emptied before the request, so once ClearDB succeeds,
                // GetStageInProcess no longer reports LOCATIONS, whether or not the send works.
                StockTakeLocations.ClearDB();

                Accept stockTakeAccept = new Accept(this.m_location);
                bool messageSent = stockTakeAccept.SendMessage("Requesting Stock Take Items", true).WasMessageSentSuccessfully();

                // On a failed send the sysdir flag is set to "y" first, so that GetStageInProcess
                // reports ITEMS. The Accept message is then sent again with false, and the user is
                // told the data will come at the next synchronisation.
                if (!messageSent)
                {
                    SysDirManager.SaveSysdirValue(StockTakeManager.STOCKTAKE_ACCEPT_MESSAGE_IN_PROGRESS_SYSDIR_ROW, "y");
                    stockTakeAccept.SendMessage("Requesting Stock Take Items", false);
                    Processing.Complete();
                    Aldator.Common.MessageBox.Show("The items for " + this.m_location + " could not be obtained now. The data will be sent at the next synchronisation", "Could not update now");
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6146, "A problem occurred running SendChosenLocationToTheServer", ex, 2);
            }
            finally
            {
                // The progress display is closed and the callback runs whatever happened,
                // including after an exception reported as alert 6146.
                Processing.Complete();
                this.m_callback();
            }
        }
    }
}
