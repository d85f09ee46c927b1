/*
 * Shuts the app down in a fixed sequence. It records the log-out reason, marks the status as
 * LoggingOut, and shows progress through Processing. It stops notifications, panic, GPS, the timer
 * and receivers, and waits for the data refresh thread before clearing job state. It sends a
 * stopped travel event, a timesheet entry and an archive entry, waits for any server sync, flushes
 * the send queue, checkpoints the SQLite WAL and closes the databases. The finally block stores
 * LoggedOut and completes processing even when a step throws. ProcessingOverride must be assigned
 * before LogOut is called to replace the default progress display.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.Common.GPS;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.EventsArchive;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.Timesheets;
using Aldator.ConnectMobile4.Notifications;
using Aldator.ConnectMobile4.Panic;
using Aldator.ConnectMobile4.Support;

namespace Aldator.ConnectMobile4.StartUpCloseRoutines
{
    public class OnLogOut
    {
        //Private members
        private IProcessingOverride m_processingOverride;
        /// <summary>
        /// The caller name is used only in the log-out log line.
        /// </summary>
        private string m_caller;

        
        //Constructor
        public OnLogOut(String caller)
        {
            m_caller = caller;
        }

        //Public properties
        public IProcessingOverride ProcessingOverride
        {
            get { return m_processingOverride; }
            set { m_processingOverride = value; }
        }

        //Public methods
        public void LogOut()
        {
            try
            {
                LogOutReason logOutReason = GetLogOutReason();
                // The reason and the current time are saved so the next session can read them with
                // AppStatusManager.GetLogOutReason and GetLogOutDT.
                AppStatusManager.SaveLogOutReason(logOutReason);

                Log.WriteLog("LogOut called by " + m_caller + " reason: " + logOutReason.ToString(), ELogType.Critical);

                // Setting LoggingOut makes DataCacheManager.ReloadEntireCache return early, so
                // nothing rebuilds the cache while shutdown is in progress.
                AppStatusManager.WriteStatusToPreferences(AppStatus.LoggingOut);
                System.Threading.Thread.Sleep(500); //This is to protect against a race condition of a service set to re-run the application. 
                                                    //This still happens after closing the app down through connect mobile itself, so we wait half a second.

                if (ProcessingOverride == null)
                    Processing.Setup(Processing.EProcess.LogOut);
                else
                    Processing.Setup(ProcessingOverride);

                Processing.Update("Clearing notifications");
                NotificationManagerCM.ClearNotifications();

                PanicManager.StopPanicService();

                Processing.Update("Getting GPS reading");
                // The reading is taken before StopTimerIfNotRunning stops continuous GPS, and it
                // is later attached to the stopped travel event.
                TGPSReading gpsReading = GPSManager.GetCurrentGPSLocation(300, true);

                DataCacheManager.StopTimerIfNotRunning();
                AppStorage.GetAppStorageInstance().UnregisterBatteryReceiver();
                AppStorage.GetAppStorageInstance().UnregisterSignalReceiver();

                AppStorage.GetAppStorageInstance().SharedPreferencesManager.PutString("Activity.LastViewed", ""); //Forget last activity
                
                Processing.Update("Waiting for data refreshing thread to finish");
                if (DataRefreshingRoutines.DataRefreshingThread != null)
                    DataRefreshingRoutines.DataRefreshingThread.Join(40000); //Give 40seconds for thread to complete... otherwise, let destruction of the thread kill it

                //Clean up the cache
                Connect.JobLibrary.TemplateProcessing.ExtraTravelEventsManager.ClearBreakIfPresent(); //force an 'end break' when we log off, if one is still pending.
                // The current job is cleared only after any pending break has been ended.
                CurrentJobManager.ClearCurrentJobComplete();

                Processing.Update("Sending connect stopped travel event");
                AppStorage.GetAppStorageInstance().JobCache.HasCurrentJobBeenLoaded = false;

                JobList.DoClearJobDetailsLists();
                // The log-out reason text travels with the stopped event, the timesheet entry and
                // the saved reason, so all three agree.
                BaseHttpFuncs.SendConnectDocument(TravelEvent.ConnectStopped.CreateMessage(TConverting.GetCurrentDT(), gpsReading, logOutReason.ToString()), "Connect application stopped", SendPortMode.DetectAndSearch);
                TimesheetsManager.AppendNew(new TimesheetEvent(Connect.JobLibrary.Timesheets.ETimesheetEvent.LogOut, TConverting.GetCurrentDT(), logOutReason.ToString()), 6404);
                EventsArchiveManager.AddItem(Connect.JobLibrary.EventsArchive.EventsArchiveEventType.ConnectLoginLogout, "Logout");

                Processing.Update("Stopping services");
                // This second call repeats the running-service check and the GPS stop.
                DataCacheManager.StopTimerIfNotRunning();

                // The method blocks until any server sync finishes or a minute passes, so the send
                // queue below is not processed during a sync.
                WaitFinishSyncing();

                Processing.Update("Sending messages");
                BaseHttpFuncs.ProcessSendQueue();

                Settings settings = Settings.GetSettings("LogOut");
                // Queued files are sent only when SendFilesOnClose is true; it defaults to false.
                if (settings.GetSettingValueBoolean("SendFilesOnClose", false))
                {
                    Processing.Update("Sending files");
                    BaseHttpFuncs.ProcessSendFileQueue();
                }

                // These undo DataCacheManager.AssignServerEventHandlers, after the queues have
                // been processed.
                BaseHttpFuncs.UnAssignServerSynchroniseEvent();
                BaseHttpFuncs.UnAssignProcessServerResponseEvent();

                TMainTimer.ResetTimerProcedures();
                if (StartScreen.WakeLock != null)
                {
                    StartScreen.WakeLock.Release();
                    // The lock is cleared after release so that a later log-out does not release
                    // it again.
                    StartScreen.WakeLock = null;
                }



                DatabaseSQLite.LogDatabaseFiles("LogOut (pre)", "*");

                //Flush the data to the file system
                //This also prevents corruption next time Connect is opened - the version of SQLite on Android cannot resume WAL journal mode 
                //after a flush is performed in the common data/file management plan.                  
                if (DatabaseSQLite.journalmode == "WAL")
                {
                    const string strQuery = "PRAGMA wal_checkpoint";
                    DataTable dti = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, strQuery);
                    if (dti != null && dti.Rows.Count > 0)
                    {
                        string col1 = dti.Rows[0][0].ToString();
                        string col2 = dti.Rows[0][1].ToString();
                        string col3 = dti.Rows[0][2].ToString();
                        string sInfoMsg = "col1: " + col1 + ", col2: " + col2 + ", col3: " + col3;
                        Log.WriteLog("SQLite LogOut PRAGMA wal_checkpoint info: " + sInfoMsg, ELogType.DosProcessing);
                    }
                }

                Processing.Update("Closing database(s)");
                DatabaseSQLite.CloseDatabases();
                DatabaseSQLite.LogDatabaseFiles("LogOut (post)", "*");

            }
            catch (Exception ex)
            {
                // The alert is raised at high priority, and the finally block below still marks
                // the app as logged out.
                AlertHandler.SendAlert(5577, "A problem occurred closing Connect Mobile down.", ex, AlertHandler.EAlertPriority.High);
            }
            finally
            {
                // Because LoggedOut is written here even after a failure, the next
                // GetStatusFromPreferences reads LoggedOut rather than NotSet.
                AppStatusManager.WriteStatusToPreferences(AppStatus.LoggedOut);
                Common.Processing.Complete();
            }

        }

        /// <summary>
        /// Maps the forced log-off reason onto LogOutReason. If no forced log-off was requested,
        /// the result is UserChoice; an unmapped reason is logged and also becomes UserChoice.
        /// </summary>
        private LogOutReason GetLogOutReason()
        {
            //Check for idle calling
            if (! AppStorage.GetAppStorageInstance().ForceLogOffCalled)
                return LogOutReason.UserChoice;

            AppStorage.ForceLogOffReason reason = AppStorage.GetAppStorageInstance().ForceLogOffStoredReason;
            switch (reason)
            {
                case AppStorage.ForceLogOffReason.Idle:
                    return LogOutReason.Idle;
                case AppStorage.ForceLogOffReason.LowBattery:
                    return LogOutReason.LowBattery;
                case AppStorage.ForceLogOffReason.ResetSystemDatabase:
                    return LogOutReason.ResetSystemDatabase;
                default:
                    Log.WriteLog("Could not convert ForceLogOfReason enum of [" + reason.ToString() + "] to LogOutReason enum", ELogType.Error);
                    return LogOutReason.UserChoice;
            }
        }

        /// <summary>
        /// Polls ServerSynchroniseInProgress continuously until it turns false or more than one
        /// minute has passed since entry. On timeout it aborts SyncThread if one exists; otherwise
        /// it simply returns.
        /// </summary>
        public static void WaitFinishSyncing()
        {
            Processing.Update("Waiting to finish synchronising");

            DateTime dt1 = TConverting.GetCurrentDT();
            bool abortSynchroniseThread = false;

            while (BaseHttpFuncs.ServerSynchroniseInProgress) //while synchroisation taking place, wait till finished
            {
                TimeSpan ts = TConverting.GetCurrentDT() - dt1;
                if (ts > new TimeSpan(0, 1, 0)) //Stop sync thread after 1 minute.
                {
                    abortSynchroniseThread = true;
                    break;
                }
            }

            if (abortSynchroniseThread && BaseHttpFuncs.SyncThread != null)
                BaseHttpFuncs.SyncThread.Abort();

        }
    }
}
