/*
 * A base tab activity that logs and time-stamps most of its lifecycle callbacks into the shared
 * AppStorage, and decides on creation and resume whether it may stay open. OnCreate makes it the
 * current context, reloads the cache when storage is invalid and runs startup checks. OnResume
 * then finishes it when shared flags report a complete reset, a job data reset, a forced log off
 * or an unassigned job; otherwise it runs any pending job or template reset. ForceLogOff,
 * CloseJobActivity, OnJobUnassigned and NewUpgradeMessageReceived are entry points called from
 * elsewhere. The protected IsJobDataLoaded flag, never set in this class, chooses between the
 * job-activity and plain-activity paths.
 */
using System;
using System.ComponentModel;
using System.IO;
using Android.App;
using Android.OS;
using Android.Widget;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.ConnectMobile4.Panic;
using Aldator.ConnectMobile4.Support;
using Aldator.ConnectMobile4.JobActivities;
using Aldator.ConnectMobile4.StartUpCloseRoutines;

using Android.Views;

namespace Aldator.ConnectMobile4
{
    /// <summary>
    /// Tab activity class that is parent for the tab activities in Connect Mobile
    /// </summary>
    [Activity(Label="My Activity")]
    public class BaseTabActivity : TabActivity, IForceLogOff, ICloseAllJobActivities, IJobUnassigned,
                                           IDisplayUpgradeWarning
    {
        /// <summary>
        /// Whether the activity was rotated or recreated etc
        /// </summary>
        protected bool WasRotated;

        /// <summary>
        /// Whether the activity was loading an open job or not
        /// </summary>
        protected bool IsJobDataLoaded;

        /// <summary>
        /// Whether the cache was reloaded when the activity was created
        /// </summary>
        protected bool WasCacheReloaded;

        /// <summary>
        /// The handler
        /// </summary>
        private Handler Handler = new Handler();

        /// <summary>
        /// On save instance state method
        /// </summary>
        /// <param name="outState"></param>
        protected override void OnSaveInstanceState(Android.OS.Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            Common.Log.WriteLog("Tab Activity [" + Title + "] OnSaveInstanceState", Common.ELogType.DEBUG);

            // Records the time of this GUI event in shared storage; nearly every lifecycle
            // override below writes the same stamp.
            AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();
        }

         

        /// <summary>
        /// Whether the activity is paused
        /// </summary>
        private bool m_isPaused = false;

        /// <summary>
        /// Whether the activity is paused
        /// </summary>
        public bool IsPaused
        {
            get
            {
                return m_isPaused;
            }
            private set
            {
                m_isPaused = value;
            }
        }


        /// <summary>
        /// Override to on restore instance
        /// </summary>
        /// <param name="savedInstanceState"></param>
        protected override void OnRestoreInstanceState(Android.OS.Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);

            Common.Log.WriteLog("Tab Activity [" + Title + "] OnRestoreInstanceState", Common.ELogType.DEBUG);

            AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();
        }

        /// <summary>
        /// Whether the Cache needs checking
        /// </summary>
        public bool CheckCache = true;

        /// <summary>
        /// On create of the tab activity
        /// </summary>
        /// <param name="bundle">The Bundle</param>
        protected override void OnCreate(Bundle bundle)
        {
            BaseActivity.RefreshIDs();

            // The theme is set before base.OnCreate so Android applies it when the window is
            // created.
            SetTheme(Resource.Style.Theme_Custom);

            base.OnCreate(bundle);

            // A non-null bundle means Android is recreating the activity from saved state, so this
            // covers process restores as well as rotation.
            WasRotated = bundle != null;

            // Replaces the process-wide default handler each time any tab activity is created, so
            // the most recently created activity's handler is the one in effect.
            Java.Lang.Thread.DefaultUncaughtExceptionHandler = new UncaughtExceptionHandler(this);

            Common.Log.WriteLog("Tab Activity [" + Title + "] created", Common.ELogType.DEBUG);

            // ContextManager is created lazily so that the CurrentContext assignment below, and
            // the one in OnResume, cannot dereference null.
            if (AppStorage.GetAppStorageInstance().ContextManager == null) AppStorage.GetAppStorageInstance().ContextManager = new ContextManager();

            AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();

            AppStorage.GetAppStorageInstance().ContextManager.CurrentContext = this;

            // CheckCache defaults to true; a subclass that clears it before this method runs skips
            // both the cache reload and the startup checks below.
            if (CheckCache) //by default
            {
                // When shared storage is no longer valid, the cache is rebuilt before any of the
                // checks below read from it.
                if (!AppStorage.GetAppStorageInstance().IsValid())
                {

                    Android.Util.Log.WriteLine(Android.Util.LogPriority.Info, "Connect Mobile", "Reloading Cache [" + LocalClassName + "] at [" + TConverting.GetCurrentDT().ToString("dd/MMM/yyyy HH:mm") + "]");

                    Common.Log.WriteLog("Reloading Cache [" + LocalClassName + "]", Common.ELogType.INFO);

                    ResetCacheManager.ReloadCache();

                    WasCacheReloaded = true;


                    // If this activity already holds an open job, the reload replaced the data it
                    // relied on, so JobDataReset makes OnResume close it.
                    if (IsJobDataLoaded)
                    {
                        AppStorage.GetAppStorageInstance().JobDataReset = true;
                    }
                }

                // These checks run on every creation while CheckCache is set, whether or not the
                // cache was just reloaded.
                StartUpCloseRoutines.DataCacheManager.CheckLogIsInit(Title);

                StartUpCloseRoutines.DataCacheManager.StartTimerIfNotRunning();

                Connect.JobLibrary.JobData.CheckJobManager.CheckCheckJobs();

                PanicManager.CheckPanic();
            }


            // Beta builds get a clickable home button, which OnMenuItemSelected uses to toggle the
            // debug menu.
            if (TSetupBase.GeneralInfo != null && TSetupBase.GeneralInfo.IsBetaVersion && ActionBar != null)
            {
                ActionBar.SetHomeButtonEnabled(true);
            }

            // Keyed by the concrete subclass's full type name and paired with DecrementCount in
            // OnDestroy, so each subclass is counted on its own.
            Connect.Common.NoInstancesManager.IncrementCount(this.GetType().FullName);
        }

        public override void OnLowMemory()
        {
            base.OnLowMemory();

            Common.Log.WriteLog("TabActivity [" + Title + "] OnLowMemory", Common.ELogType.DEBUG);


        }

        public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
        {
            // The Debug submenu is only added while the preference toggled by the home button is
            // on.
            if (AppStorage.GetAppStorageInstance().SharedPreferencesManager.GetBool("Extra.Debugging.Menu.On", false))
            {
                var debugMenu = menu.AddSubMenu("Debug");

                debugMenu.Add("Reset Cache");

                debugMenu.Add("Get GPS Reading");
            }

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            // The home button flips the stored debug preference and reports the new state in a
            // toast.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                AppStorage App = AppStorage.GetAppStorageInstance();

                bool isOn = !App.SharedPreferencesManager.GetBool("Extra.Debugging.Menu.On", false);

                App.SharedPreferencesManager.PutBool("Extra.Debugging.Menu.On", isOn);

                string status = "Debugging menu items are " + (isOn ? "enabled" : "disabled");
                
                Toast.MakeText(this, status, ToastLength.Long).Show();

            }
            else if(item.TitleFormatted.ToString() == "Reset Cache")
            {
                // Items are matched by title text, so these strings must stay identical to the
                // ones added in OnCreateOptionsMenu.
                DebugMethods.ResetCache(this);

            }
            else if(item.TitleFormatted.ToString() == "Get GPS Reading")
            {
                DebugMethods.GetGPSReading(this);
            }

            // Every branch still passes the item to the base implementation.
            return base.OnMenuItemSelected(featureId, item);
        }

        /// <summary>
        /// On resume of the activity
        /// </summary>
        protected override void OnResume()
        {
            // Any exception in the resume logic is reported as alert 5932 instead of propagating
            // out of the callback.
            try
            {
                base.OnResume();

                IsPaused = false;

                Log.WriteLog("Tab Activity [" + Title + "] resumed", ELogType.DEBUG);

                AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();

                // Re-registering on resume keeps the shared context pointing at whichever activity
                // is in front, since another activity's OnCreate may have replaced it.
                AppStorage.GetAppStorageInstance().ContextManager.CurrentContext = this;

                // Once a complete reset has started (ForceLogOff with USER_CLEARED_DATA), every
                // tab activity that resumes finishes at once and skips all later checks.
                if (CompleteResetManager.CompleteResetInitiated)
                {
                    Finish();

                    return;
                }

                // closing stops the forced log-off check from calling Finish a second time after a
                // job data reset has already finished the activity.
                bool closing = false;

                // A non-job activity clears JobDataReset and runs at most one pending server reset
                // per resume: if both flags are set, jobs reset now and templates on a later
                // resume or CloseJobActivity call.
                if (!IsJobDataLoaded)
                {
                    AppStorage.GetAppStorageInstance().JobDataReset = false;

                    if (AppStorage.GetAppStorageInstance().ResetJobsFromServerRequired)
                    {
                        ResetJobs rj = new ResetJobs(this);
                        rj.Go();

                        AppStorage.GetAppStorageInstance().ResetJobsFromServerRequired = false;
                    }
                    else if (AppStorage.GetAppStorageInstance().ResetTemplatesFromServerRequired)
                    {
                        ResetTemplates rt = new ResetTemplates(this);
                        rt.Go();

                        AppStorage.GetAppStorageInstance().ResetTemplatesFromServerRequired = false;
                    }
                }
                else if (AppStorage.GetAppStorageInstance().JobDataReset)
                {
                    // A job activity whose data was reset closes itself; the flag stays set,
                    // closing every job activity that resumes, until a non-job activity resumes
                    // and clears it.
                    Finish();
                    closing = true;
                }


                // Finishes on a forced log off requested elsewhere, unless the job data reset
                // above already finished it.
                if (AppStorage.GetAppStorageInstance().ForceLogOffCalled && !closing)
                {
                    Finish();
                }

                if (IsJobDataLoaded)
                {

                    // -1 means no unassigned job is pending; any other value, set by
                    // OnJobUnassigned, closes each job activity that resumes, and nothing here
                    // resets it.
                    if (AppStorage.GetAppStorageInstance().JobUnassignedClosingID != -1)
                    {
                        Finish();
                    }
                }
                
                AppStorage storage = AppStorage.GetAppStorageInstance();

                // Stores the last viewed activity class and its time; the time uses the default
                // ToString, so its format follows the current culture.
                storage.SharedPreferencesManager.PutString("Activity.LastViewed", ComponentName.ClassName);

                storage.SharedPreferencesManager.PutString("Activity.LastViewed.DT", TConverting.GetCurrentDT().ToString());

            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5932, "A problem occurred processing onResume for tab activity [" + ComponentName.ClassName + "]", ex, AlertHandler.AlertSeverity.Sev2);
            }
        }

        /// <summary>
        /// Override on pause
        /// </summary>
        protected override void OnPause()
        {
            Processing.CompleteOnActivityPause();

            // IsPaused has a private setter, so only OnPause and OnResume change it.
            IsPaused = true;

            base.OnPause();

            Log.WriteLog("Tab Activity [" + Title +"] paused", ELogType.DEBUG);

            AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();
        }


        /// <summary>
        /// On back pressed
        /// </summary>
        public override void OnBackPressed()
        {
            base.OnBackPressed();

            Common.Log.WriteLog("Tab Activity [" + Title + "] on back pressed", Common.ELogType.DEBUG);

            AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();
        }

        /// <summary>
        /// Override on destroy
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            Common.Log.WriteLog("Tab Activity [" + Title + "] on destroyed", Common.ELogType.DEBUG);

            AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();

            // Balances the IncrementCount made in OnCreate for the same type name.
            Connect.Common.NoInstancesManager.DecrementCount(this.GetType().FullName);
        }

        /// <summary>
        /// On restart activity
        /// </summary>
        protected override void OnRestart()
        {
            base.OnRestart();

            Common.Log.WriteLog("Tab Activity [" + Title + "] restarted", Common.ELogType.DEBUG);

            AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();
        }


        /// <summary>
        /// Override on stop
        /// </summary>
        protected override void OnStop()
        {
            base.OnStop();

            Common.Log.WriteLog("Tab Activity [" + Title + "] stopped", Common.ELogType.DEBUG);

            AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();
        }



        /// <summary>
        /// Processes a force log off
        /// </summary>
        /// <param name="reason"></param>
        protected virtual void ProcessForceLogOff(AppStorage.ForceLogOffReason reason)
        {
            // The toast is shown on the calling thread before the log-out starts in the
            // background.
            Toast.MakeText(this, "Logging off due to " + reason.ToString(), ToastLength.Long).Show();

            var bw = new BackgroundWorker();

            bw.DoWork += new DoWorkEventHandler(bw_LogOutDoWork);

            // Only RESUBMISSION_REQUIRED also removes the system database file; its path is read
            // here, before the log-out runs, and kept in m_sysDbPath for the completion handler.
            if (reason == AppStorage.ForceLogOffReason.RESUBMISSION_REQUIRED)
            {
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_LogOutCompletedResetSystemDB);
                m_sysDbPath = TSetupBase.Database.SystemDatabase.SystemDatabaseFile;
            }
            else
            {
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_LogOutCompleted);
            }
             
            bw.RunWorkerAsync();
        }
        
        /// <summary>
        /// Stays empty unless a RESUBMISSION_REQUIRED log off has run; a later call overwrites it.
        /// </summary>
        private string m_sysDbPath = "";
        
        private void bw_LogOutDoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the BackgroundWorker thread; the string passed identifies the caller.
            var logOut = new OnLogOut("BaseTabActivity");

            logOut.LogOut(); 
        }

        private void bw_LogOutCompletedResetSystemDB(object sender, RunWorkerCompletedEventArgs e)
        {
            // The file is deleted only if a path was captured and the file still exists, so a
            // repeat call finding it already gone does nothing.
            if (m_sysDbPath != "" && File.Exists(m_sysDbPath))
            {
                File.Delete(m_sysDbPath);
            }

            // Finish runs whether or not the log-out threw, since e.Error is not examined.
            Finish();
        }

        private void bw_LogOutCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Exceptions from Finish are reported as alert 6557.
                Finish();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6557, "A problem occurred in BaseTabActivity log out bw completed", ex, AlertHandler.AlertSeverity.Sev2);
            }

        }



        public void ForceLogOff(AppStorage.ForceLogOffReason reason)
        {
            // Clearing user data skips the log-out entirely: the flag makes OnResume finish every
            // other tab activity, and this one finishes now.
            if (reason == AppStorage.ForceLogOffReason.USER_CLEARED_DATA)
            {
                CompleteResetManager.CompleteResetInitiated = true;

                Finish();
            }
            else
            {
                // ViewSupport.ForceLogOff decides whether this activity should handle the reason;
                // only when it returns true is the log off logged and processed.
                if (ViewSupport.ForceLogOff(reason))
                {
                    Common.Log.WriteLog("Force log off called in [" + this.ComponentName.ClassName + "]: " + reason.ToString(), Common.ELogType.IMPORTANT);

                    ProcessForceLogOff(reason);
                }

            }

        }

        public void CloseJobActivity(string message)
        {
            // A job activity shows the optional message, sets JobDataReset so other job activities
            // close when they resume, and finishes itself.
            if (IsJobDataLoaded)
            {
                if(message != null) Toast.MakeText(this, message, ToastLength.Long).Show();

                AppStorage.GetAppStorageInstance().JobDataReset = true;

                Finish();

                return;
            }

            // A non-job activity instead runs at most one pending reset, jobs before templates,
            // matching the order in OnResume.
            if(AppStorage.GetAppStorageInstance().ResetJobsFromServerRequired)
            {
                ResetJobs rj = new ResetJobs(this);
                rj.Go();

                AppStorage.GetAppStorageInstance().ResetJobsFromServerRequired = false;
            }
            else if (AppStorage.GetAppStorageInstance().ResetTemplatesFromServerRequired)
            {
                ResetTemplates rt = new ResetTemplates(this);
                rt.Go();

                AppStorage.GetAppStorageInstance().ResetTemplatesFromServerRequired = false;
            }
        }

        public void OnJobUnassigned(int jobID)
        {
            try
            {
                // Closes only when the unassigned job is the one loaded in WebViewer and this
                // activity shows job data; the stored ID makes other job activities close on
                // resume.
                if (WebViewer.LoadedJobID == jobID && IsJobDataLoaded)
                {
                    AppStorage.GetAppStorageInstance().JobUnassignedClosingID = jobID;

                    Common.Log.WriteLog("Closing [" + ComponentName.ClassName + "] as job id [" + jobID.ToString() + "] has been unassigned but it is loaded in Connect Mobile", ELogType.SYNC_RELATED);
                    
                    Toast.MakeText(this, "This job is closing as it has been unassigned from you", ToastLength.Long).Show();

                    Finish();
                }
            }
            catch(Exception ex)
            {
                // Failures are reported as alert 6225 with the job ID.
                AlertHandler.SendAlert(6225, "A problem occurred running OnJobUnassigned with jobID of [" + jobID.ToString() + "]", ex, AlertHandler.AlertSeverity.Sev2);
            }
        }

        public void NewUpgradeMessageReceived(string message)
        {
            // Shows the upgrade message in a dialog with a single OK button.
            AndroidDialogBox.ShowMessageBox(this, "Upgrade required", message, "OK"); 
        }
    }
}
