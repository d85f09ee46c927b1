/*
 * Runs the fixed sequence of steps that follows a log-in: validating the user, preparing
 * directories, verifying or downloading the system database and its tables, checking company
 * databases and files, then loading caches, settings and timesheets, doing housekeeping on a first
 * run, and starting sync. Go drives the steps in order, and RunLogInChecks gates the rest: a false
 * result ends Go early with ErrorMsg holding the failed check. Progress text goes through the
 * static ProcessingUpdate to at most one static handler, which is run on the current Activity's
 * thread. Go blocks on sleeps and server calls and hands all UI work to the activity thread.
 * Whatever the outcome, PostLogInFinished reports m_wasSuccessful to the caller. The doLogIn flag,
 * read once from shared preferences, switches the server-facing steps on or off.
 */
using System;
using System.Collections.Generic;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.Common.GPS;
using Aldator.Connect.Common.ServerCommunication;
using static Aldator.Connect.Common.TDatabasesBase;
using static Aldator.Connect.Common.TSetupBase;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.EventsArchive;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.JobData.Assets;
using Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Admin;
using Aldator.Connect.JobLibrary.Stock;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.Connect.JobLibrary.Timesheets;
using Aldator.ConnectMobile4.JobActivities;
using Aldator.ConnectMobile4.Support;
using System.IO;
using Android.App;
using System.Data;
using Aldator.Common.Exceptions;
using Aldator.Connect.JobLibrary.Notes;
using Aldator.Connect.JobLibrary.OneOfficeStock;
using Activity = Android.App.Activity;

namespace Aldator.ConnectMobile4.StartUpCloseRoutines
{
    /// <summary>
    /// Each instance runs one log-in pass. The IPostLogInCaller passed to the constructor is
    /// notified when the pass ends, whether it succeeded or not.
    /// </summary>
    class PostLogIn
    {
        

        /// <summary>
        /// When false, RunLogInChecks skips the user check completely, even when doLogIn is true,
        /// because the &amp;&amp; short-circuits before CheckUser(doLogIn) runs.
        /// </summary>
        public bool DoesUserNeedToBeChecked { get; set; } = true;

        /// <summary>
        /// Receives PostLogIn_PostLogInFinish with the final outcome, called on the activity
        /// thread.
        /// </summary>
        IPostLogInCaller m_caller;

        public PostLogIn(IPostLogInCaller caller)
        {
            m_caller = caller;
        }

        #region Overrides


        /// <summary>
        /// One static lock shared by all instances. It serialises attaching, clearing and raising
        /// the static progress event across threads.
        /// </summary>
        static object m_processingThreadLock = new object();
        public delegate void ProcessingOverrideDel(ProcessingArgs args);
        /// <summary>
        /// Holds at most one handler in practice, because AssignOverrideEvent only adds a handler
        /// while the event is empty.
        /// </summary>
        public static event ProcessingOverrideDel ProcessingOverrideEvent;
        /// <summary>
        /// First come, first kept: if a handler is already attached, del is ignored without any
        /// error. A caller that wants to replace the handler must call UnAssignOverrideEvent first.
        /// </summary>
        public static void AssignOverrideEvent(ProcessingOverrideDel del)
        {
            // Makes sure a lock object exists before the lock statement, since locking on null
            // throws.
            if (m_processingThreadLock == null) { m_processingThreadLock = new object(); }

            lock (m_processingThreadLock)
            {
                if (ProcessingOverrideEvent == null)
                {
                    ProcessingOverrideEvent += del;
                }
            }
        }
        /// <summary>
        /// Removes every attached handler at once by setting the event to null. Only code inside
        /// this class can do that.
        /// </summary>
        public static void UnAssignOverrideEvent()
        {
            if (m_processingThreadLock == null) { m_processingThreadLock = new object(); }

            lock (m_processingThreadLock)
            {
                if (ProcessingOverrideEvent != null)
                {
                    ProcessingOverrideEvent = null;
                }
            }
        }

        /// <summary>
        /// Static, so the static check methods below can report progress too. The handler is
        /// scheduled on the current Activity's thread while the lock is held. Handler exceptions
        /// are logged rather than rethrown, so a UI failure never aborts a log-in step.
        /// </summary>
        public static void ProcessingUpdate(string message)
        {
            if (m_processingThreadLock == null) { m_processingThreadLock = new object(); }

            try
            {
                lock (m_processingThreadLock)
                {

                    if (ProcessingOverrideEvent != null)
                    {
                        ActivitySupport.RunOnActivityThread(AppStorage.GetAppStorageInstance().ContextManager.CurrentContext as Activity, delegate
                        {
                            try
                            {
                                ProcessingOverrideEvent(new ProcessingArgs() { Message = message });
                            }
                            catch (Exception ex)
                            {
                                Log.WriteLog("A problem occurred running ProcessingUpdate delegate", ELogType.ERROR);
                                Log.WriteErrorLog(ex);
                            }
                        });
                    }
                }
            }
            catch (Exception ex2)
            {
                Log.WriteLog("A problem occurred running ProcessingUpdate2", ELogType.ERROR);
                Log.WriteErrorLog(ex2);
            }
        }
        #endregion

        /// <summary>
        /// Set to true only on the last line of Go's try block. An early return from the checks or
        /// any exception leaves it false, and PostLogInFinished passes that value to the caller.
        /// </summary>
        internal bool m_wasSuccessful = false;
        /// <summary>
        /// Empty until a check in RunLogInChecks fails or Go's catch runs. Each failing check
        /// writes its own message, and the catch writes one that includes the exception message.
        /// </summary>
        internal string m_errorMsg = "";
        internal string ErrorMsg { get => m_errorMsg; private set => m_errorMsg = value; }
        /// <summary>
        /// The steps depend on their order. Checks must pass before caches, settings, timesheets
        /// and sync run, and SaveTimeLastRun plus the resets at the end run only when nothing
        /// earlier threw.
        /// </summary>
        internal void Go()
        {
            try
            {
                System.Threading.Thread.Sleep(500); //need to allow the activity/fragment to set itself up and go through the onresume

                JobSheetWrapper.ClearCache();

                // Read once and passed to every step, so all steps agree on whether this is a full
                // log-in even if the preference changes during the run.
                bool doLogIn = GetDoLogIn();
                DataCacheManager.AssignServerEventHandlers();


                // The early return still goes through the finally block, so the caller is notified
                // with m_wasSuccessful false and ErrorMsg set.
                if (!RunLogInChecks(doLogIn))
                    return;

                ProcessingUpdate("Loading cache");
                DataCacheManager.SecondaryCacheSetUp();

                CheckFilePort(doLogIn);

                // Settings are refreshed before the later steps that read them, such as
                // DeleteOldMessages and the SyncOnStart check in RunSyncAndDataRefreshingRoutines.
                UpdateSettings(doLogIn);

                RunFirstTimeRoutines();


                SetUpTimesheets(doLogIn);

                // Writes the logged-in status before job verification, pending messages and sync
                // run. If one of those later steps throws, that status stays written while
                // m_wasSuccessful ends false.
                StoreLoggedInOKStatus(doLogIn);


                SendJobVerificationMessageIfRequired();

                // Failures in here are alerted and swallowed, so resending pending job messages
                // cannot fail the log-in.
                CheckPendingJobMessages();

                // A reset database was already flagged through UpdateTimestamps during the table
                // check, and the diary notes flag is set again here before sync runs.
                if (TSetupBase.Database.SystemDatabase.HasSystemDBBeenReset)
                {
                    DiaryNotesManager.SetUpdateddtFlag();
                }

                RunSyncAndDataRefreshingRoutines(doLogIn);


                // Only reached when every earlier step returned normally.
                SaveTimeLastRun();

                // GPS readings are turned back on and the per-session managers are reset only
                // after a full, successful pass.
                GPSReader.StopGPSReadings = false;
                ExtraTravelEventsManager.Reset();
                JobNameManager.Reset();

                m_wasSuccessful = true;
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5411, "A problem occurred when running Post Log In methods", ex, AlertHandler.EAlertCategory.HIGH);
                ErrorMsg = "A problem occurred when logging in to Connect Mobile: [" + ex.Message + "]";
                m_wasSuccessful = false;
            }
            finally
            {
                PostLogInFinished();
            }
        }

        /// <summary>
        /// Sync is true when the SyncOnStart setting is true (true when the setting is missing) or
        /// when BaseHttpFuncs.OverrideSyncOnStart is set. For example, SyncOnStart false with the
        /// override true still syncs.
        /// </summary>
        private void RunSyncAndDataRefreshingRoutines(bool doLogIn)
        {
            DataRefreshingRoutines dataRefreshingRoutines = new DataRefreshingRoutines()
            {
                Sync = Settings.GetSettings("RunSyncAndDataRefreshingRoutines").GetSettingValueBoolean("SyncOnStart", true) || BaseHttpFuncs.OverrideSyncOnStart,
                IsFirstRun = TFirstTimer.IsFirstRun,
                DoLogIn = doLogIn
            };

            dataRefreshingRoutines.Go();
        }

        /// <summary>
        /// Skipped entirely when not doing a full log-in.
        /// </summary>
        private void CheckFilePort(bool doLogIn)
        {
            if (doLogIn)
            {
                Log.WriteLog("CHECKING FILE SERVER PORT", ELogType.INFO);
                ProcessingUpdate("Checking file server port");
                FileServerPortManager.DetectFilePort(out bool didGoToMain);
            }
        }

        /// <summary>
        /// Failures are downgraded to a medium alert so that Go carries on.
        /// </summary>
        private void CheckPendingJobMessages()
        {
            try
            {
                JobMessageManager.ResendPendingMessages();
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(6066, "A problem occurred checking the pending job messages", e, AlertHandler.EAlertCategory.MEDIUm);
            }
        }

        /// <summary>
        /// Sends the job list request at most once per calendar day, as tracked in shared
        /// preferences. The timestamp is stored only after SendMessage returns, so a throw leaves
        /// it unchanged (the next log-in tries again) and the exception propagates to Go's catch.
        /// </summary>
        private static void SendJobVerificationMessageIfRequired()
        {
            if (DoesJobVerificationMessageNeedToBeSent())
            {
                ServerCommunicationRequest request = new Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Admin.JobList();
                request.SendMessage("Verifying jobs", false);

                var currentDT = TConverting.GetCurrentDT();
                SetLastTimeJobVerificationMessageSent(currentDT);
            }
        }

        /// <summary>
        /// Without a shared preferences manager nothing is recorded, and
        /// DoesJobVerificationMessageNeedToBeSent then returns true on every run.
        /// </summary>
        private static void SetLastTimeJobVerificationMessageSent(DateTime dt)
        {
            var appstorage = AppStorage.GetAppStorageInstance();
            if (appstorage.SharedPreferencesManager == null)
                return;

            appstorage.SharedPreferencesManager.PutDateTime("Job.Verification.DTLastSent", dt);
        }

        /// <summary>
        /// Only the date parts are compared. A message last sent late yesterday and a check just
        /// after midnight fall on different dates, so it sends again. A missing key returns
        /// default(DateTime), whose date never equals today's, so the first run always sends.
        /// </summary>
        static bool DoesJobVerificationMessageNeedToBeSent()
        {
            var appstorage = AppStorage.GetAppStorageInstance();
            if (appstorage.SharedPreferencesManager == null)
                return true;

            DateTime lastTimeSent = appstorage.SharedPreferencesManager.GetDateTime("Job.Verification.DTLastSent", default(DateTime));
            return lastTimeSent.Date != TConverting.GetCurrentDT().Date;
        }

        /// <summary>
        /// The caller is notified on the activity thread. If that callback throws,
        /// LogInActivity.m_logInInProgress is cleared first, then an alert is sent and the
        /// exception is rethrown from inside the delegate.
        /// </summary>
        private void PostLogInFinished()
        {
            try
            {
                ActivitySupport.RunOnActivityThread(AppStorage.GetAppStorageInstance().ContextManager.CurrentContext as Activity, delegate
                {
                    try
                    {
                        m_caller.PostLogIn_PostLogInFinish(m_wasSuccessful);
                    }
                    catch (Exception ex)
                    {
                        LogInActivity.m_logInInProgress = false;
                        AlertHandler.SendAlert(5961, "A problem occurred calling PostLogInFinish", ex, AlertHandler.EAlertCategory.MEDIUm);
                        throw new Exception("A problem occurred calling PostLogInFinish", ex);
                    }
                });


                // The stock fetch is triggered only after a successful pass and only when stock is
                // available. It runs after the caller notification has been handed to the activity
                // thread.
                if (m_wasSuccessful && TStockManager.IsStockAvailable)
                {
                    Aldator.Connect.JobLibrary.NotificationReceiver.DoProcessNotification(Aldator.Connect.JobLibrary.NotificationType.FetchStock, null);
                }
            }
            catch (Exception ex1)
            {
                AlertHandler.SendAlert(5948, "A problem occurred finishing the post log in", ex1, AlertHandler.EAlertCategory.MEDIUm);
            }
        }

        /// <summary>
        /// Runs the checks in order: user, directories, system database, system tables, reset
        /// handling, company databases, files. The first failing check sets ErrorMsg and returns
        /// false, so later checks do not run.
        /// </summary>
        private bool RunLogInChecks(bool doLogIn)
        {

            if (DoesUserNeedToBeChecked && CheckUser(doLogIn) == false)
            {
                ErrorMsg = "A problem occurred checking the user during logging in";
                return false;
            }

            if (CheckFileSystem() == false)
            {
                ErrorMsg = "A problem occurred checking the file system during logging in";
                return false;
            }

            if (CheckSystemDatabase() == false)
            {
                ErrorMsg = "A problem occurred checking the system database during logging in";
                return false;
            }

            if (CheckSystemDataTABLES() == false)
            {
                ErrorMsg = "A problem occurred checking the system data tables during logging in";
                return false;
            }

            // Placed after the table check because ResetTemplateFieldsForAllJobs queries the jobs
            // table, which must exist by then.
            if (TSetupBase.Database.SystemDatabase.HasSystemDBBeenReset)
            {
                TCompanyDatabases.SetHaveCompanyDBsBeenDownloadedAfterSysdirReset(false);
                ResetTemplateFieldsForAllJobs();
            }

            // Its return value does not gate the remaining checks. When doLogIn is false it
            // returns immediately.
            CheckCompanyDatabases(doLogIn);

            if (CheckFiles() == false)
            {
                ErrorMsg = "A problem occurred checking the files during logging in";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds one input per row of the jobs table, each holding the id converted to int and the
        /// jobtype as the template. It passes ProcessingUpdate so the reset can report progress. An
        /// empty table gives an empty list, and any failure is alerted without stopping the log-in.
        /// </summary>
        private void ResetTemplateFieldsForAllJobs()
        {
            try
            {
                DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT id,jobtype FROM jobs");

                List<ClearDefaultTemplateFieldsInput> jobs = new List<ClearDefaultTemplateFieldsInput>();
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    jobs.Add(new ClearDefaultTemplateFieldsInput()
                    {
                        JobID = dt.Rows[i]["id"].ToString().ToInt(),
                        Template = dt.Rows[i]["jobtype"].ToString()
                    });
                }

                ClearDefaultTemplateFields.ResetTemplateFieldsForJobs(jobs, ProcessingUpdate);
            }
            catch(Exception ex)
            {
                AlertHandler.SendAlert(6299, "A problem occurred resetting the template fields for jobs", ex, AlertHandler.EAlertCategory.MEDIUm);
            }
        }

        /// <summary>
        /// The ConnectStarted message goes to the server only on a full log-in. The success flag
        /// and the LoggedIn preference are written either way.
        /// </summary>
        private void StoreLoggedInOKStatus(bool doLogIn)
        {
            if (doLogIn)
            {
                SendConnectStarted();
            }

            AppStorage.GetAppStorageInstance().WasLogInSuccesful = true;
            AppStatusManager.WriteStatusToPreferences(AppStatus.LoggedIn);
        }

        /// <summary>
        /// Stores the current time as the last run, read through the same converter used elsewhere
        /// for the current time.
        /// </summary>
        private void SaveTimeLastRun()
        {
            DateTime dtNow = TConverting.GetCurrentDT();
            Log.WriteLog("SAVING LAST TIME RUN: " + dtNow, ELogType.INFO);
            TSharedPrefSetupBase.Local.LastRun = dtNow;
        }

        /// <summary>
        /// Initialize always runs with the doLogIn flag. Only a full log-in clears the break system
        /// key, appends an OPEN timesheet event stamped with the current time, and archives a Login
        /// event.
        /// </summary>
        void SetUpTimesheets(bool doLogIn)
        {
            ProcessingUpdate("Updating labour rates");
            TimesheetsManager.Initialize(doLogIn);
            ProcessingUpdate("Updating daily records");
            if (doLogIn)
            {
                ExtraTravelEventsManager.ClearBreakSystemKey();
                TimesheetsManager.AppendNew(new TimesheetEvent(ETimesheetEvent.OPEN, TConverting.GetCurrentDT(), "Open Program"), 5770);
                EventsArchiveManager.AddItem(EventsArchiveEventType.misc, "Login", "");
            }
        }

        /// <summary>
        /// Housekeeping runs only on a first run. On other runs, only a reset system database
        /// triggers OOStockHelpers.SetUpData. Most helpers catch their own errors, but CleanAll,
        /// the cache reload and the other direct calls are not wrapped here, so their exceptions
        /// reach Go's catch and fail the log-in.
        /// </summary>
        private void RunFirstTimeRoutines()
        {
            if (TFirstTimer.IsFirstRun == true)
            {
                Log.WriteLog("CLEARING DATABASE", ELogType.INFO);

                CleanDatabase.CleanAll();

                // Zipping runs before DeleteOldLogs, so folders older than 31 days are zipped
                // first and then deleted along with their zips.
                ZipLogs();

                DeleteOldLogs();

                SqlQueryLogger.ZipOldLogs();
                SqlQueryLogger.DeleteOldLogs();

                DeleteOldMessages();

                RemoveOldAttachments();

                // Uses a 7-day cutoff for crash dumps that have already been processed.
                CrashDumpManager.RemoveOldProcessedCrashDumps(noDaysCutOff: 7);

                ReloadAvailabilityAndDiaryNoteCache();

                DeleteHHCreatedJobs();

                GISFileManager.RemoveOldFolders();

                NotesManager.RemoveOrphanedNotes();

                AssetDataManager.RemoveInactiveAssetTypes();

                OOStockHelpers.SetUpData(false);

                OOStockHelpers.RemoveOrphanedPendingChanges();

                EventsArchiveManager.RemoveOldEvents();
            }
            else
            {
                if (TSetupBase.Database.SystemDatabase.HasSystemDBBeenReset)
                {
                    OOStockHelpers.SetUpData(false);
                }
            }
        }

        /// <summary>
        /// Failures send an alert only when GeneralInfo exists and marks a beta version. Otherwise
        /// they are only written to the error log.
        /// </summary>
        void DeleteHHCreatedJobs()
        {
            try
            {
                Log.WriteLog("Checking for hh created jobs to delete", ELogType.WARNING);
                Aldator.Connect.JobLibrary.JobData.JobList.DeleteHHCreatedJobsFromDatabase();
            }
            catch (Exception ex)
            {
                if (TSetupBase.GeneralInfo != null && TSetupBase.GeneralInfo.IsBetaVersion == true)
                {
                    AlertHandler.SendAlert(6188, "A problem occurred deleting HH created jobs", ex, AlertHandler.EAlertCategory.MEDIUm);
                }
                else
                {
                    Log.WriteErrorLog(ex);
                }
            }
        }

        /// <summary>
        /// Age is measured from each file's last access time, truncated to whole days, and only
        /// files directly in the attachments folder are considered. With maxDays 60, a file last
        /// accessed 60.9 days ago gives 60 and is kept, while 61.2 days gives 61 and is deleted.
        /// Any exception stops the loop and also skips CleanAttachmentsTable.
        /// </summary>
        void RemoveOldAttachments()
        {
            try
            {
                ProcessingUpdate("Removing old attachments");
                Log.WriteLog("Checking for old attachments", ELogType.INFO);
                var attFolderContents = Directory.GetFiles(TSetupBase.Dirs.AttachmentsFolder);

                var curDir = TConverting.GetCurrentDT();
                var maxDays = 60;
                foreach (var path in attFolderContents)
                {
                    var fi = new FileInfo(path);
                    var daysSinceLastAccessTime = (int)(curDir - fi.LastAccessTime).TotalDays;

                    if (daysSinceLastAccessTime > maxDays) //its old, delete it
                    {
                        Log.WriteLog("Removing attachment [" + path + "] as it is [" + daysSinceLastAccessTime + "] days since it was used", ELogType.INFO);
                        File.Delete(path);
                    }
                }

                CleanAttachmentsTable();


            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6031, "A problem occurred deleting the old attachments", ex, AlertHandler.EAlertCategory.MEDIUm);
            }
        }

        /// <summary>
        /// With no jobs at all, the whole attachments table is cleared. Otherwise every job id is
        /// passed so that RemoveOrphanedRows can keep the rows tied to existing jobs.
        /// </summary>
        private void CleanAttachmentsTable()
        {
            var dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT id FROM jobs");
            if (dt.Rows.Count == 0)
            {
                AttachmentsDBManager.ClearTable();
                return;
            }

            var jobIDs = new List<int>();
            foreach (DataRow dr in dt.Rows)
            {
                jobIDs.Add(dr[0].ToString().ToInt());
            }

            AttachmentsDBManager.RemoveOrphanedRows(jobIDs);
        }

        void ReloadAvailabilityAndDiaryNoteCache()
        {
            AvailabilityManager.OpenAvailability();
            DiaryNotesManager.OpenDiaryNotes();
        }

        /// <summary>
        /// Only a full log-in refreshes settings.
        /// </summary>
        private void UpdateSettings(bool doLogIn)
        {
            if (doLogIn)
            {
                Log.WriteLog("LOADING SETTINGS", ELogType.INFO);
                ProcessingUpdate("Updating settings");
                Settings.UpdateSettings();
            }
        }

        /// <summary>
        /// Returns true without contacting the server when not doing a full log-in. Otherwise both
        /// Cancel and NotOK from the validation loop count as failure.
        /// </summary>
        private bool CheckUser(bool doLogIn)
        {
            if (doLogIn)
            {
                Log.WriteLog("CHECKING USER", ELogType.INFO);
                ProcessingUpdate("Checking user");
                ESetupPartState userCheck = CheckUser();
                if (userCheck == ESetupPartState.Cancel || userCheck == ESetupPartState.NotOK)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Defaults to true when the key is missing, so a fresh install does a full log-in.
        /// </summary>
        private bool GetDoLogIn()
        {
            return AppStorage.GetAppStorageInstance().SharedPreferencesManager.GetBool("LogIn.DoLogIn", true);
        }

        /// <summary>
        /// Zipping is attempted only while the current hour is 0 to 22. A failed cast of Log.LogObj
        /// or a zipping error is alerted, not thrown.
        /// </summary>
        void ZipOldLogFolders()
        {
            try
            {
                if (TConverting.GetCurrentDT().Hour < 23)
                {
                    ((TConnectLog)Log.LogObj).ZipOldFolders();
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(4824, "General error during zipping logs", ex);
            }
        }

        /// <summary>
        /// Builds the ConnectStarted document from OnStartUp.TimeConnectStarted and the current GPS
        /// location, then sends it through BaseHttpFuncs.
        /// </summary>
        private static void SendConnectStarted()
        {
            var document = Aldator.Connect.JobLibrary.JobData.TravelEvent.ConnectStarted.CreateMessage(OnStartUp.TimeConnectStarted, GPSManager.GetCurrentGPSLocation(300, false));
            BaseHttpFuncs.SendConnectDocument(document, "Connect application started");
        }

        /// <summary>
        /// The loop body runs at most once, because every branch either breaks with OK or sets
        /// Cancel. On a failed verify it fetches the logo file and verifies again. A second failure
        /// shows the returned logo file name, or a generic message, and cancels. Exceptions are
        /// logged and also cancel.
        /// </summary>
        private static bool CheckFiles()
        {
            Log.WriteLog("CHECKING FILES", ELogType.INFO);
            ProcessingUpdate("Checking files");

            ESetupPartState stateOfCheckFiles = ESetupPartState.NotOK;

            string LogoFileName = null;

            try
            {
                while (stateOfCheckFiles == ESetupPartState.NotOK)
                {
                    //Verify the company logo
                    if (!TSetupBase.Files.Verify())
                    {
                        TSetupBase.Files.GetLogoFile(out LogoFileName);

                        if (TSetupBase.Files.Verify())
                        {
                            stateOfCheckFiles = ESetupPartState.OK;
                            break;
                        }

                        if (LogoFileName != "")
                        {
                            MessageBox.Show(LogoFileName, "Error during verifying files");
                        }
                        else
                        {
                            MessageBox.Show("Error during verifying files");
                        }

                        stateOfCheckFiles = ESetupPartState.Cancel;
                    }
                    else
                    {
                        stateOfCheckFiles = ESetupPartState.OK;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("Failed during checking files during setup", ELogType.INFO);
                Log.WriteErrorLog(ex);

                stateOfCheckFiles = ESetupPartState.Cancel;
            }

            return stateOfCheckFiles != ESetupPartState.Cancel;
        }

        /// <summary>
        /// Returns true straight away when not doing a full log-in. It returns false when the file
        /// ids cannot be fetched or the download of missing databases reports failure. Connection
        /// failures and server-busy responses are only logged, while other exceptions are alerted;
        /// all of them return false.
        /// </summary>
        public static bool CheckCompanyDatabases(bool doLogIn)
        {
            if (doLogIn == false)
                return true;

            Log.WriteLog("CHECKING COMPANY DATABASES", ELogType.INFO);
            ProcessingUpdate("Checking company databases");

            bool wasSuccesful = true;

            try
            {
                if (!TSetupBase.Database.CompanyDatabases.GetCompanyDatabaseFileIDs())
                    return false;

                wasSuccesful = TSetupBase.Database.CompanyDatabases.DownloadMissingCompanyDBs();
            }
            catch (UnableServerConnect e)
            {
                Log.WriteLog("Unable to connect to the server :[" + e.Message + "]", ELogType.INFO);
                wasSuccesful = false;
            }
            catch (TServerBusy503 e)
            {
                Log.WriteLog("Unable to connect to the server :[" + e.Message + "]", ELogType.INFO);
                wasSuccesful = false;
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(4864, "Error during checking company databases", ex);
                wasSuccesful = false;
            }
            return wasSuccesful;
        }

        /// <summary>
        /// If tables dont exist, create as appropriate
        /// </summary>
        /// <returns></returns>
        static bool CheckSystemDataTABLES()
        {
            // The loop makes at most one create pass: verify, and if that fails create the tables
            // and verify again. Success gives OK, and a second failure shows an error and cancels.
            Log.WriteLog("CHECKING SYSTEM DATA TABLES", ELogType.INFO);
            ProcessingUpdate("Checking system data tables");

            ESetupPartState stateOfCheckFiles = ESetupPartState.NotOK;
            while (stateOfCheckFiles == ESetupPartState.NotOK)
            {
                //Verify the TABLES
                if (!TSetupBase.Database.SystemDatabase.VerifySystemDataTABLES())
                {
                    TSetupBase.Database.SystemDatabase.CreateSystemDataTABLES();
                }
                else
                {
                    stateOfCheckFiles = ESetupPartState.OK;
                    break;
                }

                if (TSetupBase.Database.SystemDatabase.VerifySystemDataTABLES())
                {
                    stateOfCheckFiles = ESetupPartState.OK;
                }
                else
                {
                    MessageBox.Show("Error during verifying system data TABLES", "Error");
                    stateOfCheckFiles = ESetupPartState.Cancel;
                }
            }

            var wasSuccessful = stateOfCheckFiles != ESetupPartState.Cancel;
            if(wasSuccessful && TSetupBase.Database.SystemDatabase.HasSystemDBBeenReset)
            {
                //as system db was reset, move the update dts to the present date and time
                //if the next check (server call) is done before the task was updated, it once again wont download it and the schedule gets out of sync :-(
                UpdateTimestamps();
            }

            return wasSuccessful;
        }

        /// <summary>
        /// Stores the value from Task.GetTasksUpdateDT under tasks.updateddt in the system
        /// directory and sets the diary notes flag.
        /// </summary>
        private static void UpdateTimestamps()
        {
            UpdatedDTManager.SetUpdatedDTInSysDir("tasks.updateddt", Task.GetTasksUpdateDT());
            DiaryNotesManager.SetUpdateddtFlag();
        }

        /// <summary>
        /// The loop ends on OK, a failed validation, or user details that are not set; the last
        /// two show the dialog once and return NotOK.
        /// </summary>
        private static ESetupPartState CheckUser()
        {
            // ret becomes OK only on the accepted validation results. Every other path shows a
            // message and breaks with ret still NotOK, which CheckUser(bool) treats as failure.
            ESetupPartState ret = ESetupPartState.NotOK;

            while (ret == ESetupPartState.NotOK)
            {
                //if details are set
                if (TSetupBase.User.IsCorrect())
                {
                    // Validated, NotUsingInsightCorrectly, ValidatedWithDays and
                    // ValidatedWithPageLocation all count as success.
                    var validateResult = BaseHttpFuncs.AdminValidate();

                    //if server validation is OK
                    if (validateResult == BaseHttpFuncs.EAdminValidateResult.Validated
                        || validateResult == BaseHttpFuncs.EAdminValidateResult.NotUsingInsightCorrectly
                        || validateResult == BaseHttpFuncs.EAdminValidateResult.ValidatedWithDays
                        || validateResult == BaseHttpFuncs.EAdminValidateResult.ValidatedWithPageLocation)
                    {
                        ret = ESetupPartState.OK;
                        continue;
                    }
                    else
                    {
                        // Picks the message for each failure result. A value not listed is shown
                        // raw, and in beta builds it is also alerted.
                        switch (validateResult)
                        {
                            case BaseHttpFuncs.EAdminValidateResult.Validated:
                            case BaseHttpFuncs.EAdminValidateResult.NotUsingInsightCorrectly:
                            case BaseHttpFuncs.EAdminValidateResult.ValidatedWithDays:
                            case BaseHttpFuncs.EAdminValidateResult.ValidatedWithPageLocation:
                                break;
                            case BaseHttpFuncs.EAdminValidateResult.NotValidated:
                            case BaseHttpFuncs.EAdminValidateResult.UnknownCaller:
                            case BaseHttpFuncs.EAdminValidateResult.NotAnAdministrator:
                            case BaseHttpFuncs.EAdminValidateResult.NoPageLocationSupplied:
                            case BaseHttpFuncs.EAdminValidateResult.NoAdministrator:
                            case BaseHttpFuncs.EAdminValidateResult.NoCaller:
                            case BaseHttpFuncs.EAdminValidateResult.NoRequestSupplied:
                            case BaseHttpFuncs.EAdminValidateResult.ValidationMethodDeprecated:
                                MessageBox.Show("There was a problem validating the user", "Validation Problem");
                                break;
                            case BaseHttpFuncs.EAdminValidateResult.DatabaseOutOfDate:
                                MessageBox.Show("Unable to validate the user. Database is out of date. Please contact support.", "Database out of date");
                                break;
                            case BaseHttpFuncs.EAdminValidateResult.ConnectionError:
                                MessageBox.Show("Unable to validate user. Server is busy. Try again later.", "Server Busy");
                                break;
                            default:
                                MessageBox.Show("Unable to validate user: " + validateResult, "Error");
                                if (TSetupBase.GeneralInfo.IsBetaVersion == true)
                                {
                                    AlertHandler.SendAlert(3626, "Unknown user validate result for showing to the user: " + validateResult);
                                }
                                break;
                        }
                        break;
                    }
                }
                else
                {
                    //if details are not set
                    MessageBox.Show("Please fill in the user's details", "Error");
                    break;
                }
            }

            return ret;
        }



        /// <summary>
        /// Same single create-then-reverify pass as the table check, applied to the directory
        /// structure through TSetupBase.Dirs.
        /// </summary>
        static bool CheckFileSystem()
        {
            Log.WriteLog("CHECKING FILE SYSTEM", ELogType.INFO);
            ProcessingUpdate("Checking file system");
            ESetupPartState stateOfDirSystem = ESetupPartState.NotOK;

            while (stateOfDirSystem == ESetupPartState.NotOK)
            {
                //Verify the directory
                if (!TSetupBase.Dirs.Verify())
                {
                    TSetupBase.Dirs.CreateDirectories();
                }
                else
                {
                    stateOfDirSystem = ESetupPartState.OK;
                    break;
                }

                if (TSetupBase.Dirs.Verify())
                {
                    stateOfDirSystem = ESetupPartState.OK;
                }
                else
                {
                    MessageBox.Show("Error during verifying directories", "Error");
                    stateOfDirSystem = ESetupPartState.Cancel;
                }
            }


            return stateOfDirSystem != ESetupPartState.Cancel;
        }

        /// <summary>
        /// Check the system database
        /// </summary>
        /// <returns></returns>
        static bool CheckSystemDatabase()
        {
            // attempts counts passes through the loop. Download failures on attempts 1 to 3 retry
            // via continue, and a failure on attempt 4 shows the last failure's details and breaks
            // with the state still NotOK. Any non-OK end deletes the database file, and
            // SystemDatabase.IsSetup records the outcome.
            bool reset = false;
            ServerResponseData responseDataFromKeyFieldRequest = null;
            MobileCommunicationStatusData responseDataFromDownload = null;
            Exception downloadEx = null;

            Log.WriteLog("CHECKING SYSTEM DATABASE", ELogType.INFO);
            ProcessingUpdate("Checking system database");

            int attempts = 0;
            ESetupPartState stateOfDatabaseSystem = ESetupPartState.NotOK;

            while (stateOfDatabaseSystem == ESetupPartState.NotOK)
            {
                attempts++;
                //Verify the database    
                if (!TSetupBase.Database.VerifySystemDatabase())
                {
                    //try to download database
                    bool serverConnected = BaseHttpFuncs_Core.ServerConnected;
                    // When the server is not flagged as connected, an AdminValidate call is used
                    // as a probe, and only ValidatedWithDays counts as connected. Otherwise no
                    // download happens, the re-verify below fails, and the check cancels.
                    if (!serverConnected)
                    {
                        if (BaseHttpFuncs.AdminValidate() == BaseHttpFuncs.EAdminValidateResult.ValidatedWithDays)
                        {
                            serverConnected = true;
                        }
                        else
                        {
                            Log.WriteLog("Could not download the system database as a connection to the server can not be established.", ELogType.INFO);
                            serverConnected = false;
                        }
                    }

                    if (serverConnected)
                    {
                        ProcessingUpdate("Downloading system database");
                        if (!TSetupBase.Database.SystemDatabase.CreateSystemDatabase(out reset, out responseDataFromKeyFieldRequest, out responseDataFromDownload, out downloadEx))
                        {
                            if (attempts <= 3)
                            {
                                continue;
                            }

                            string errorDetails = GetSystemDatabaseErrorMessage(reset, responseDataFromKeyFieldRequest, responseDataFromDownload, downloadEx);
                            MessageBox.Show("Unable to download system database after 3 attempts. The details of the failure reason on the last attempt are: " + Environment.NewLine + errorDetails, "Could not download System Db");
                            break;
                        }
                    }
                }
                else
                {
                    stateOfDatabaseSystem = ESetupPartState.OK;
                    break;
                }

                // Reached after a successful download, or when no download was possible. The
                // freshly written database must verify here, or the check cancels.
                if (TSetupBase.Database.VerifySystemDatabase())
                {
                    stateOfDatabaseSystem = ESetupPartState.OK;
                }
                else
                {
                    MessageBox.Show("Error during verifying system database", "Error");
                    stateOfDatabaseSystem = ESetupPartState.Cancel;
                }
            }


            if (stateOfDatabaseSystem != ESetupPartState.OK)
            {
                DeleteSystemmDBFile();
            }

            bool wasSuccess = stateOfDatabaseSystem == ESetupPartState.OK;
            TSetupBase.Database.SystemDatabase.IsSetup = wasSuccess;

            return wasSuccess;
        }

        /// <summary>
        /// The first matching condition wins, in order: key request failed, no key returned
        /// (wasKeyFieldEmpty), no download data, download status not OK, download exception,
        /// unknown. The text is cut to its first 200 characters.
        /// </summary>
        private static string GetSystemDatabaseErrorMessage(bool wasKeyFieldEmpty, ServerResponseData keyRequestResponseData, MobileCommunicationStatusData downloadResponseData, Exception downloadEx)
        {
            string errorDetailsToUser;
            if (!keyRequestResponseData.DidServerReturnAnything() || keyRequestResponseData.ResponseData.ResponseStatus != CommunicationStatus.StatusOK)
            {
                errorDetailsToUser = "Could not connect to the server to get identifier. Status [" + keyRequestResponseData.ResponseData.ResponseStatus + "]";
            }
            else if (!keyRequestResponseData.WasMessageSentSuccessfully() || wasKeyFieldEmpty)
            {
                errorDetailsToUser = "The server did not return an identifier for the database";
            }
            else if (downloadResponseData == null)
            {
                errorDetailsToUser = "The server encountered a problem getting an identifier for the database";
            }
            else if (downloadResponseData.ResponseStatus != CommunicationStatus.StatusOK)
            {
                errorDetailsToUser = "An identifier was returned but a [" + downloadResponseData.ResponseStatus + "] problem occurred when downloading the database";
            }
            else if (downloadEx != null)
            {
                errorDetailsToUser = "The following problem occurred: " + downloadEx.Message;
            }
            else
            {
                errorDetailsToUser = "An unidentified problem occurred";
            }

            if (errorDetailsToUser.Length > 200)
            {
                errorDetailsToUser = errorDetailsToUser.Substring(0, 200);
            }

            return errorDetailsToUser;
        }

        /// <summary>
        /// A failed delete is logged only and does not affect the check's result.
        /// </summary>
        private static void DeleteSystemmDBFile()
        {
            try
            {
                if (File.Exists(TSetupBase.Database.SystemDatabase.SystemDatabaseFile))
                {
                    File.Delete(TSetupBase.Database.SystemDatabase.SystemDatabaseFile);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("A problem occurred deleting the system database. Details:" + ex.Message, ELogType.INFO);
            }
        }

        /// <summary>
        /// Parses a log folder's name as a date. The part after the last '/' must be exactly 8
        /// characters: the first four are the year, the next two the month and the last two the
        /// day. Any other length leaves WasParseSuccessful false without an alert, while an
        /// impossible date such as month 13 throws in the DateTime constructor, so the catch sets
        /// false and sends an alert.
        /// </summary>
        class LogMetadata
        {
            string m_path;
            public string Path { get => m_path; private set => m_path = value; }
            int m_year, m_month, m_day;
            public int Year { get => m_year; private set => m_year = value; }
            public int Month { get => m_month; private set => m_month = value; }
            public int Day { get => m_day; private set => m_day = value; }
            DateTime m_folderDate;
            public DateTime FolderDate { get => m_folderDate; private set => m_folderDate = value; }
            bool m_wasParseSuccessful;
            public bool WasParseSuccessful { get => m_wasParseSuccessful; private set => m_wasParseSuccessful = value; }

            public LogMetadata(string path)
            {
                try
                {
                    Path = path;
                    // Only '/' is treated as a separator.
                    string justFolderName = Path.Substring(Path.LastIndexOf("/") + 1);
                    if (justFolderName.Length == 8)
                    {
                        Year = justFolderName.Substring(0, 4).ToInt();
                        Month = justFolderName.Substring(4, 2).ToInt();
                        Day = justFolderName.Substring(6, 2).ToInt();

                        FolderDate = new DateTime(Year, Month, Day);
                        WasParseSuccessful = true;
                    }
                }
                catch (Exception e)
                {
                    WasParseSuccessful = false;
                    AlertHandler.SendAlert(6254, "Could not extract the date from log path [" + Path + "]", e, AlertHandler.EAlertCategory.MEDIUm);
                }
            }
        }
        /// <summary>
        /// Deletes the old logs
        /// </summary>
        static void DeleteOldLogs()
        {
            // Looks only at subfolders of the log folder, never at loose files. A dated folder is
            // deleted once the current time is more than 31 days after midnight of its date, and
            // any folder whose name does not parse is deleted as unrecognised.
            try
            {
                Log.WriteLog("Deleting old logs", ELogType.DEBUG);
                ProcessingUpdate("Deleting old logs");

                foreach (string logFolder in Directory.GetDirectories(TSetupBase.Dirs.LogFolder))
                {
                    LogMetadata lm = new LogMetadata(logFolder);

                    string folder = logFolder.Substring(logFolder.LastIndexOf("/") + 1);

                    if (lm.WasParseSuccessful)                        
                    {
                        //larger than 31days!
                        if ((TConverting.GetCurrentDT() - lm.FolderDate).TotalDays > 31)
                        {
                            Log.WriteLog("Deleting log folder [" + logFolder + "]", ELogType.DEBUG);
                            IOFuncs.DeleteDirectory(logFolder);
                            continue;
                        }
                    }

                    if (!lm.WasParseSuccessful)
                    {
                        Log.WriteLog("Deleting unrecognised item [" + logFolder + "] in logs folder.", ELogType.DEBUG);
                        IOFuncs.DeleteDirectory(logFolder);
                    }

                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5735, "A problem occurred deleting the old logs", ex, AlertHandler.EAlertCategory.MEDIUm);
            }
        }

        /// <summary>
        /// Zips the files in every 8-character folder whose year, month and day are not all
        /// today's, so today's folder keeps its plain files. An error on one folder is swallowed
        /// and the loop moves on.
        /// </summary>
        static void ZipLogs()
        {
            try
            {
                Log.WriteLog("Zipping the logs", ELogType.DEBUG);
                ProcessingUpdate("Zipping logs");
                foreach (string logFolder in Directory.GetDirectories(TSetupBase.Dirs.LogFolder))
                {
                    try
                    {
                        //8 chars? is likely to be a log folder
                        string folder = logFolder.Substring(logFolder.LastIndexOf("/") + 1);
                        if (folder.Length == 8)
                        {
                            //structure is YEAR,MONTH,DAY = YYYYMMDD
                            var year = folder.Substring(0, 4).ToInt();
                            var month = folder.Substring(4, 2).ToInt();
                            var day = folder.Substring(6, 2).ToInt();
                            if (day != TConverting.GetCurrentDT().Day || month != TConverting.GetCurrentDT().Month || year != TConverting.GetCurrentDT().Year)
                            {
                                ZipLogFolder(logFolder);
                            }
                        }
                    }
                    catch
                    {
                        //failing is okay here, not every item in the logs folder is a log folder
                    }

                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5734, "A problem occurred zipping the logs", ex, AlertHandler.EAlertCategory.MEDIUm);
            }
        }

        /// <summary>
        /// Each file that does not end in .zip, in any letter case, is compressed to the same name
        /// plus .zip, for example app.log to app.log.zip. The original is deleted only if the zip
        /// file exists afterwards. Existing zips are skipped, so running it again does not zip them
        /// twice.
        /// </summary>
        static void ZipLogFolder(string path)
        {
            foreach (var path2 in Directory.GetFiles(path))
            {
                if (path2.Substring(path2.Length - 4).ToLower() != ".zip")
                {
                    Log.WriteLog("Zipping file " + path2, ELogType.DEBUG);
                    var destpath = path2 + ".zip";
                    TCompressing.Zip(path2, destpath);

                    if (File.Exists(destpath))
                    {
                        File.Delete(path2);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps messages for NoDaysToKeepMessages days, 360 when unset. The cutoff is the current
        /// time minus that many days, and rows whose entereddt sorts before the sanitised cutoff
        /// are deleted.
        /// </summary>
        static void DeleteOldMessages()
        {
            try
            {
                ProcessingUpdate("Deleting old messages");
                var days = Settings.GetSettings("DeleteOldMessages").GetSettingValueInt("NoDaysToKeepMessages", 360);
                Log.WriteLog("Deleting messages over [" + days + "] days old", ELogType.DEBUG);
                var oldest = TConverting.GetCurrentDT().AddDays(-days);
                string query = "DELETE FROM messages WHERE entereddt < '" + DatabaseSQLite.Sanitize(oldest) + "'";
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5736, "A problem occurred deleting the old messages", ex, AlertHandler.EAlertCategory.MEDIUm);
            }
        }



    }
}
