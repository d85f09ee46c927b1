/*
 * Refreshes local job, stock and reference data on a background thread at start-up or after a data
 * reset. Go starts GoThreaded, which can first send the All admin request. If the system database
 * was reset, it then rebuilds stock, moves notes into the database, optionally fetches attachments
 * and clears the reset flags. Next it runs the per-table update queries when the new stock and
 * data transfer is off, and tidies tasks on a first run. It can end by synchronising with the
 * server. Static fields let other code see the running thread and whether notes are still being
 * moved.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Android.App;
using Android.OS;
using Android.Widget;
using Android.Content;

using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.ServerCommunication;
using Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests;
using Aldator.Connect.JobLibrary.Stock;
using Aldator.Connect.JobLibrary.Stock.Products;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.JobData.Assets;
using Aldator.Connect.JobLibrary.Notes;
using Aldator.Connect.JobLibrary.TemplateComponents;

using System.Threading;
using Activity = Android.App.Activity;

namespace Aldator.ConnectMobile4.StartUpCloseRoutines
{
    #region DataRefreshingRoutines
    public class DataRefreshingRoutines
    {
        /// <summary>
        /// Set by Go and set back to null in GoThreaded's finally block, so it is non-null only
        /// between a thread's start and its end; a second Go overwrites it.
        /// </summary>
        public static Thread DataRefreshingThread;
        private static bool m_areNotesBeingMovedFromJobXML = false;
        /// <summary>
        /// Read and cleared by DisplayJobDataLoadedToast; while it is false, no toast is shown
        /// after a reset.
        /// </summary>
        public static bool ThreadHasBeenProbed;

        /// <summary>
        /// True for the reset phase of GoThreaded; other code reads it through this property.
        /// </summary>
        public static bool AreNotesBeingMovedFromJobXML
        {
            get { return m_areNotesBeingMovedFromJobXML; }
            set { m_areNotesBeingMovedFromJobXML = value; }
        }

        /// <summary>
        /// GoThreaded sets this to true whenever it sends the All request, so that request is
        /// always followed by SyncWithServer.
        /// </summary>
        public bool Sync { get; set; }
        public bool UserManuallyResetData { get; set; }
        public bool DisplayUpdating { get; set; }
        /// <summary>
        /// Makes SendDataOperationQueries return true even when it is neither a first run nor a
        /// reset, unless the new stock and data transfer is enabled.
        /// </summary>
        public bool IgnoreFirstRun { get; set; }
        public bool IsFirstRun { get; set; }
        public bool DoLogIn { get; set; }

        /// <summary>
        /// Returns at once; the work runs on the new thread, so no data is updated yet when Go
        /// returns.
        /// </summary>
        public void Go()
        {
            DataRefreshingRoutines.DataRefreshingThread = new Thread(new ThreadStart(GoThreaded));
            DataRefreshingRoutines.DataRefreshingThread.Start();
        }

        public void GoThreaded()
        {
            try
            {
                // Set before any step so readers see it for the whole reset phase; the finally
                // block clears it again even if a step throws.
                AreNotesBeingMovedFromJobXML = true;

                // We need to at present check this is set before sending the log in
                bool hasSystemDBBeenReset = TSetupBase.Database.SystemDatabase.HasSystemDBBeenReset;

                //Setup a progress bar
                if (this.DisplayUpdating)
                    Processing.Setup(3, true, true, null);

                //Send the NTSD log in
                if (TSetupBase.IsNewStockAndDataTransferEnabled() && (DoLogIn || UserManuallyResetData))
                {
                    // Sent only when the new transfer is enabled and either a log-in was asked for
                    // or the user reset data; setting Sync makes this run end with a server
                    // synchronisation.
                    ServerCommunicationRequest serverComsObject = new Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Admin.NTSDData.All();
                    serverComsObject.SendMessage("Resetting data", false);
                    Sync = true;
                }

                Log.WriteLog("Starting data refreshing routines", ELogType.IMPORTANT);
                Log.WriteLog("DataRefreshingRoutines - hasSystemDBBeenReset = [" + hasSystemDBBeenReset.ToString() + "]", ELogType.DEBUG);

                // The reset flags are cleared only after stock set-up and the attachment download
                // return, so if InitialStockSetUp throws they stay set and the next run repeats
                // these steps; TransferNotesFromJobXML catches its own errors and does not stop
                // them.
                if (hasSystemDBBeenReset)
                {
                    InitialStockSetUp();
                    TransferNotesFromJobXML();

                    if (Settings.GetSettings().GetSettingValueBoolean("AutoGetAttachmentsOnReceiptOfNewJob", false))
                        DownloadAttachmentsFromJobs();

                    //Set static fields
                    TSetupBase.Database.SystemDatabase.HasSystemDBBeenReset = false;
                    TSharedPrefSetupBase.HasCompanyChanged = false;

                    DisplayJobDataLoadedToast();
                }

                //This is so the SendPendingJobsAndUpdateNotes in BaseHttpfuncs uses the actual Job XML and not the database notes (if they exist)
                AreNotesBeingMovedFromJobXML = false;

                // An exception from the update queries is caught below and skips both the
                // first-run task clean-up and the sync.
                if (SendDataOperationQueries(IsFirstRun, hasSystemDBBeenReset))
                    RunDataOperationQueries();

                if (IsFirstRun)
                {
                    UpdatedDTManager.SetUpdatedDTInSysDir("tasks.updateddt", Task.GetTasksUpdateDT()); //tasks aren't synced so we need to set this
                    RemoveInvalidTasks invalidTaskManager = new RemoveInvalidTasks();
                    invalidTaskManager.Go();
                }

                if (Sync)
                    SyncWithServer();
            }
            catch (Exception ex)
            {
                // Errors are reported and swallowed, so the thread ends normally and the finally
                // block still runs.
                AlertHandler.SendAlert(6167, "A problem occurred running the data refreshing routines", ex, AlertLevel.CRITICAL);
            }
            finally
            {
                //Close the progress bar
                if (this.DisplayUpdating)
                    Processing.Complete();

                AreNotesBeingMovedFromJobXML = false;
                // Cleared last so the static reference shows that no refresh thread is running.
                DataRefreshingRoutines.DataRefreshingThread = null;
            }
        }

        /// <summary>
        /// Gives every job ID in the jobs table to the shared DelayedJobAttachmentDownloader; with
        /// no jobs the downloader is not touched.
        /// </summary>
        private void DownloadAttachmentsFromJobs()
        {
            //Therefore just get new attacments for all the jobs in DB
            DataTable jobTable = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT id FROM jobs");
            List<int> needDT = new List<int>();
            foreach (DataRow row in jobTable.Rows)
            {
                // Column 0 is the id, converted from its string form by TConverting.ToInt.
                needDT.Add(TConverting.ToInt(row[0].ToString()));
            }

            if (needDT.Count > 0)
            {
                Aldator.Connect.JobLibrary.JobData.DelayedJobAttachmentDownloader jobAttachmentDownloader = DelayedJobAttachmentDownloader.Instance;
                jobAttachmentDownloader.AddJobIDsToList(needDT);
                jobAttachmentDownloader.DownloadAttachments();
            }
        }

        private void SyncWithServer()
        {
            // cycles is raised before each check and the loop runs while it is at most 60, so
            // sending is checked up to 61 times with a 500 ms sleep after each busy check, about
            // 30 seconds in all; if sending never stops, no sync is started here.
            int cycles = 0;

            // allow each job to finish sending to server
            do
            {
                cycles++;

                if (!BaseHttpFuncs_Core.SendingInProcess)
                {
                    Aldator.Connect.Common.ServerCommunication.BaseHttpFuncs.SynchronizeWithServer();
                    break;
                }

                Thread.Sleep(500);
            } while (cycles <= 60);

            Thread.Sleep(100);

            // The join happens whether or not a sync was started above, waiting up to 120000 ms
            // (two minutes) for any existing sync thread.
            if (BaseHttpFuncs.SyncThread != null)
                BaseHttpFuncs.SyncThread.Join(120000);
        }

        /// <summary>
        /// Returns false whenever the new stock and data transfer is enabled, otherwise true for a
        /// first run, a reset database or IgnoreFirstRun. Example: transfer off, not first run, no
        /// reset and IgnoreFirstRun false gives false.
        /// </summary>
        private bool SendDataOperationQueries(bool isFirstRun, bool hasSystemDBBeenReset)
        {
            if (TSetupBase.IsNewStockAndDataTransferEnabled())
                return false;

            if (isFirstRun || hasSystemDBBeenReset || IgnoreFirstRun)
                return true;

            return false;
        }

        /// <summary>
        /// Shows nothing unless ThreadHasBeenProbed is set and the current context is an Activity;
        /// the flag is cleared inside the posted action, so it stays set when no Activity is
        /// available.
        /// </summary>
        private void DisplayJobDataLoadedToast()
        {
            if (DataRefreshingRoutines.ThreadHasBeenProbed)
            {
                Context context = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;

                if (context is Activity)
                {
                    Activity activity = (Activity)context;

                    // The toast must be made on the UI thread, and this method runs on the refresh
                    // thread.
                    ActivitySupport.RunOnActivityThread(activity, () =>
                    {
                        try
                        {
                            DataRefreshingRoutines.ThreadHasBeenProbed = false;
                            Toast.MakeText(activity, "The job data has finished loading - you can open a job now", ToastLength.Short).Show();
                        }
                        catch (Exception ex)
                        {
                            AlertHandler.SendAlert(6211, "A problem occurred showing the job data finished loading toast", ex, AlertLevel.CRITICAL);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Moves notes only when the server supports the new notes; errors are reported here and
        /// not rethrown, so GoThreaded carries on.
        /// </summary>
        private void TransferNotesFromJobXML()
        {
            try
            {
                Log.WriteLog("Transferring notes from job xml to database", ELogType.DEBUG);

                if (NotesManager.DoesServerSupportNewNotes())
                {
                    NotesManager.TransferNotesFromAllJobs();
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6197, "A problem occurred running TransferNotesFromJobXML", ex, AlertLevel.CRITICAL);
            }
        }

        private void InitialStockSetUp()
        {
            if (this.DisplayUpdating)
                Processing.Update("Setting up stock", Aldator.Common.ELogType.IMPORTANT, true);

            // Nothing is caught here, so a failure leaves GoThreaded's try block before notes are
            // moved.
            Aldator.Connect.JobLibrary.Stock.StockNotUsed.PartNotUsedList.ResetDBFromServer(false);
        }

        /// <summary>
        /// Runs the updates in a fixed order: address, tasks, assets, stock, contracts. None of
        /// them catches errors, so a failure stops the rest.
        /// </summary>
        private void RunDataOperationQueries()
        {
            // Does nothing when the new transfer is enabled, the same condition that makes
            // SendDataOperationQueries return false.
            if (TSetupBase.IsNewStockAndDataTransferEnabled())
                return;

            UpdatePostalAddress();
            UpdateTasks();
            UpdateAssets();
            UpdateStock();
            UpdateContractsTable();
        }

        /// <summary>
        /// Each update step changes the progress message only when DisplayUpdating set up the bar.
        /// </summary>
        private void UpdatePostalAddress()
        {
            if (this.DisplayUpdating)
                Processing.Update("Checking company address", Aldator.Common.ELogType.IMPORTANT, true);

            CompanyAddressManager.UpdateCompanyAddress();
        }

        public void UpdateTasks()
        {
            if (this.DisplayUpdating)
                Processing.Update("Updating tasks", Aldator.Common.ELogType.IMPORTANT, true);

            Log.WriteLog("UPDATING TASKS", ELogType.INFO);
            Task.UpdateTasks();
        }

        private void UpdateAssets()
        {
            if (this.DisplayUpdating)
                Processing.Update("Updating assets", Aldator.Common.ELogType.IMPORTANT, true);

            Log.WriteLog("Updating Assets", ELogType.INFO);
            AssetDataManager.UpdateAssetTypesTable();
        }

        private void UpdateStock()
        {
            if (this.DisplayUpdating)
                Processing.Update("Updating stock", Aldator.Common.ELogType.IMPORTANT, true);

            // Products table is refreshed before the stock location.
            TStockProductsManager.UpdateStockProductsTableFromDatabase();
            TStockProductsManager.UpdateStockLocation();
        }

        private void UpdateContractsTable()
        {
            if (this.DisplayUpdating)
                Processing.Update("Updating task contracts", Aldator.Common.ELogType.IMPORTANT, true);

            Log.WriteLog("UPDATING TASK CONTRACTS", ELogType.INFO);
            TasksSupport.UpdateContracts();
        }

        /// <summary>
        /// Synchronises when the SyncOnStart setting is true, its default when unset, or when
        /// BaseHttpFuncs.OverrideSyncOnStart is set, which TCommonSetup.ResetAllData does; errors
        /// are reported and swallowed.
        /// </summary>
        private void SyncOnStart()
        {
            try
            {
                if (Settings.GetSettings().GetSettingValueBoolean("SyncOnStart", true) || BaseHttpFuncs.OverrideSyncOnStart)
                    BaseHttpFuncs.SynchronizeWithServer();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5054, "Error on sync on start", ex);
            }
        }

    }
    #endregion
}
