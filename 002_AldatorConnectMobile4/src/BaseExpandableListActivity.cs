/*
 * Base activity for the app's expandable-list screens that keeps the shared AppStorage singleton
 * in step with the activity lifecycle. Every lifecycle callback logs and stamps LastGUIActivityDT,
 * OnCreate also registers the activity as the current context and reloads the cache when storage
 * is invalid. Other code signals closure through shared flags (CompleteResetInitiated,
 * JobDataReset, ForceLogOffCalled, JobUnassignedClosingID), which OnResume reads to decide whether
 * to finish or to run a pending jobs or templates reset. A forced log-off runs the logout on a
 * BackgroundWorker and finishes when it completes, deleting the system database file first when
 * the reason is an invalid system database.
 */
using System;
using System.ComponentModel;
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Common.Permissions;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.ConnectMobile4.JobActivities;
using Aldator.ConnectMobile4.Panic;
using Aldator.ConnectMobile4.StartUpCloseRoutines;
using Aldator.ConnectMobile4.Support;

namespace Aldator.ConnectMobile4 {

    public class BaseExpandableListActivity : ExpandableListActivity, IForceLogOff, ICloseAllJobActivities, IJobUnassigned, IDisplayUpgradeWarning {

        /// <summary>
        /// True when OnCreate received a non-null bundle, meaning the activity was recreated from
        /// saved state.
        /// </summary>
        protected bool WasRotated;
        /// <summary>
        /// Set when OnCreate found AppStorage invalid and reloaded the cache; nothing in this class
        /// clears it.
        /// </summary>
        protected bool WasCacheReloaded;
        /// <summary>
        /// Only read in this class: when true, JobDataReset or a JobUnassignedClosingID other than
        /// -1 makes the activity finish; when false, OnResume and CloseJobActivity run pending
        /// server resets instead.
        /// </summary>
        protected bool IsJobDataLoaded;
        private bool m_isPaused;
        private Handler Handler = new Handler();
        /// <summary>
        /// Captured before the logout starts so the completion handler deletes the database path in
        /// use at that moment; an empty string means nothing to delete.
        /// </summary>
        private string m_sysDbPath = "";

        protected override void OnSaveInstanceState(Bundle outState) {
            base.OnSaveInstanceState(outState);
            Log.WriteLog("ExpandableListActivity [" + Title + "] OnSaveInstanceState");
            AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();
        }

        protected override void OnRestoreInstanceState(Bundle savedInstanceState) {
            base.OnRestoreInstanceState(savedInstanceState);
            Log.WriteLog("ExpandableListActivity [" + Title + "] OnRestoreInstanceState");
            AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();
        }

        /// <summary>
        /// Set false in OnResume just after base.OnResume and true in OnPause before base.OnPause.
        /// </summary>
        public bool IsPaused {
            get { return m_isPaused; }
            private set { m_isPaused = value; }
        }

        /// <summary>
        /// Static so any activity can use it. GetIdentifier returns 0 when the platform has no
        /// "action_bar_title" id, so the lookup and recolouring are skipped in that case.
        /// </summary>
        public static void CustomiseActionBar(Activity activity) {
            if (activity.ActionBar != null) {
                activity.ActionBar.SetBackgroundDrawable(new ColorDrawable(Color.Black));
                int titleId = activity.Resources.GetIdentifier("action_bar_title", "id", "android");
                if (titleId > 0) {
                    TextView titleText = (TextView)activity.FindViewById(titleId);
                    if (titleText != null) {
                        titleText.SetTextColor(Color.White);
                    }
                }
            }
        }

        protected override void OnCreate(Bundle bundle) {
            // The theme is applied before base.OnCreate so the window is created with it.
            BaseActivity.RefreshIDs();
            SetTheme(Resource.Style.AppTheme);
            base.OnCreate(bundle);
            WasRotated = bundle != null;
            // Replaces the process-wide default handler every time one of these activities is
            // created.
            Java.Lang.Thread.DefaultUncaughtExceptionHandler = new UncaughtExceptionHandler(this);
            Log.WriteLog("ExpandableListActivity [" + Title + "] created");
            // ContextManager is created lazily so the assignment of CurrentContext below never
            // meets null.
            if (AppStorage.GetAppStorageInstance().ContextManager == null) {
                AppStorage.GetAppStorageInstance().ContextManager = new ContextManager();
            }
            AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();
            AppStorage.GetAppStorageInstance().ContextManager.CurrentContext = this;
            // When storage is invalid the cache is reloaded; if this activity holds job data,
            // JobDataReset is raised so the OnResume that follows finishes it rather than showing
            // stale data.
            if (!AppStorage.GetAppStorageInstance().IsValid()) {
                Android.Util.Log.WriteLine(Android.Util.LogPriority.Info, "Connect Mobile", "Reloading Cache [" + LocalClassName + "] at [" + TConverting.GetCurrentDT().ToString("dd/MMM/yyyy HH:mm") + "]");
                Log.WriteLog("Reloading Cache [" + LocalClassName + "]", ELogType.Important);
                ResetCacheManager.ReloadCache();
                WasCacheReloaded = true;
                if (IsJobDataLoaded) {
                    AppStorage.GetAppStorageInstance().JobDataReset = true;
                }
            }
            DataCacheManager.CheckLogIsInit(Title);
            DataCacheManager.StartTimerIfNotRunning();
            CheckJobManager.CheckCheckJobs();
            PanicManager.CheckPanic();
            if (TSetupBase.GeneralInfo != null && TSetupBase.GeneralInfo.IsBetaVersion && ActionBar != null) {
                ActionBar.SetHomeButtonEnabled(true);
            }
            // Counted per full type name; balanced by DecrementCount in OnDestroy.
            NoInstancesManager.IncrementCount(GetType().FullName);
        }

        public override void OnLowMemory() {
            base.OnLowMemory();
            Log.WriteLog("ListActivity [" + Title + "] OnLowMemory");
        }

        public override bool OnCreateOptionsMenu(IMenu menu) {
            // The debug submenu appears only while the preference is on; its items carry no ids
            // and are recognised later by title text.
            if (AppStorage.GetAppStorageInstance().SharedPreferencesManager.GetBool("Extra.Debugging.Menu.On", false)) {
                var commandsMenu = menu.AddSubMenu("Debug");
                commandsMenu.Add("Reset Cache");
                commandsMenu.Add("Get GPS Reading");
            }
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnMenuItemSelected(int featureId, IMenuItem item) {
            // The first case inverts the stored preference and reports the new state in a toast;
            // every other item is matched by title, so these strings must equal the ones added in
            // OnCreateOptionsMenu. Both paths still call the base method.
            switch (item.ItemId) {
                case 16908332:
                    AppStorage storage = AppStorage.GetAppStorageInstance();
                    bool toggleStatus = !storage.SharedPreferencesManager.GetBool("Extra.Debugging.Menu.On", false);
                    storage.SharedPreferencesManager.PutBool("Extra.Debugging.Menu.On", toggleStatus);
                    string message = "Debugging menu items are " + (toggleStatus ? "enabled" : "disabled");
                    Toast.MakeText(this, message, ToastLength.Long).Show();
                    break;
                default:
                    switch (item.TitleFormatted.ToString()) {
                        case "Reset Cache":
                            DebugMethods.ResetCache(this);
                            break;
                        case "Get GPS Reading":
                            DebugMethods.GetGPSReading(this);
                            break;
                    }
                    break;
            }
            return base.OnMenuItemSelected(featureId, item);
        }

        protected override void OnResume() {
            try {
                base.OnResume();
                IsPaused = false;
                Log.WriteLog("ExpandableListActivity [" + Title + "] resumed");
                AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();
                AppStorage.GetAppStorageInstance().ContextManager.CurrentContext = this;
                // A complete reset outranks every other check: the activity finishes before any
                // flag is read or preference written.
                if (CompleteResetManager.CompleteResetInitiated) {
                    Finish();
                    return;
                }
                bool exitNow = false;
                // Without job data the stale JobDataReset flag is cleared and at most one pending
                // reset runs, jobs before templates; each flag is cleared only after Go returns.
                if (!IsJobDataLoaded) {
                    AppStorage.GetAppStorageInstance().JobDataReset = false;
                    if (AppStorage.GetAppStorageInstance().ResetJobsFromServerRequired) {
                        var resetJobs = new ResetJobs(this);
                        resetJobs.Go();
                        AppStorage.GetAppStorageInstance().ResetJobsFromServerRequired = false;
                    }
                    else if (AppStorage.GetAppStorageInstance().ResetTemplatesFromServerRequired) {
                        var resetTemplates = new ResetTemplates(this);
                        resetTemplates.Go();
                        AppStorage.GetAppStorageInstance().ResetTemplatesFromServerRequired = false;
                    }
                }
                else if (AppStorage.GetAppStorageInstance().JobDataReset) {
                    Finish();
                    exitNow = true;
                }
                if (AppStorage.GetAppStorageInstance().ForceLogOffCalled && !exitNow) {
                    Finish();
                }
                if (IsJobDataLoaded) {
                    // -1 means no job is being closed; any other value finishes every job-data
                    // activity as it resumes, and this method never clears it.
                    if (AppStorage.GetAppStorageInstance().JobUnassignedClosingID != -1) {
                        Finish();
                    }
                }
                var storage = AppStorage.GetAppStorageInstance();
                // Records which activity class was last shown and when, in preferences.
                storage.SharedPreferencesManager.PutString("Activity.LastViewed", ComponentName.ClassName);
                storage.SharedPreferencesManager.PutString("Activity.LastViewed.DT", TConverting.GetCurrentDT().ToString());
            }
            catch (System.Exception generalException) {
                AlertHandler.SendAlert(5931, "A problem occurred processing onResume for expandable list activity [" + ComponentName.ClassName + "]", generalException);
            }
        }

        protected override void OnPause() {
            // Pending processing is completed before the activity is marked paused and the base
            // pause runs.
            Processing.CompleteOnActivityPause();
            IsPaused = true;
            base.OnPause();
            Log.WriteLog("ExpandableListActivity [" + Title + "] paused");
            AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();
        }

        public override void OnBackPressed() {
            base.OnBackPressed();
            Log.WriteLog("ExpandableListActivity [" + Title + "] on back pressed");
            AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();
        }

        protected override void OnDestroy() {
            base.OnDestroy();
            Log.WriteLog("ExpandableListActivity [" + Title + "] on destroyed");
            AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();
            // Balances the IncrementCount made in OnCreate.
            NoInstancesManager.DecrementCount(GetType().FullName);
        }

        protected override void OnRestart() {
            base.OnRestart();
            Log.WriteLog("ExpandableListActivity [" + Title + "] restarted");
            AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();
        }

        protected override void OnStop() {
            base.OnStop();
            Log.WriteLog("ExpandableListActivity [" + Title + "] stopped");
            AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();
        }

        #region IForceLogOff

        /// <summary>
        /// The logout runs off the UI thread; the completion handler is chosen by reason, and only
        /// InvalidSystemDatabase also removes the database file.
        /// </summary>
        protected virtual void ProcessForceLogOff(AppStorage.ForceLogOffReason reason) {
            Toast.MakeText(this, "Logging off due to " + reason, ToastLength.Long).Show();
            var bw = new BackgroundWorker();
            bw.DoWork += bw_LogOutDoWork;
            if (reason == AppStorage.ForceLogOffReason.InvalidSystemDatabase) {
                bw.RunWorkerCompleted += bw_LogOutCompletedResetSystemDB;
                // Read now, before the logout runs, so the later delete targets the same file.
                m_sysDbPath = TSetupBase.Database.SystemDatabase.SystemDatabaseFile;
            }
            else {
                bw.RunWorkerCompleted += bw_LogOutCompleted;
            }
            bw.RunWorkerAsync();
        }

        private void bw_LogOutDoWork(object sender, DoWorkEventArgs e) {
            var logOut = new OnLogOut("BaseExpandableListActivity");
            logOut.LogOut();
        }

        private void bw_LogOutCompletedResetSystemDB(object sender, RunWorkerCompletedEventArgs e) {
            // Deletes only when a path was captured and the file exists, then finishes either way.
            if (m_sysDbPath != "" && File.Exists(m_sysDbPath)) {
                File.Delete(m_sysDbPath);
            }
            Finish();
        }

        private void bw_LogOutCompleted(object sender, RunWorkerCompletedEventArgs e) {
            try {
                Finish();
            }
            catch (System.Exception reloadException) {
                AlertHandler.SendAlert(6558, "A problem occurred in BaseExpandableListActivity log out bw completed", reloadException);
            }
        }

        public void ForceLogOff(AppStorage.ForceLogOffReason reason) {
            // CompleteReset skips both the ViewSupport check and the logout: it sets the static
            // flag that makes every other activity finish in OnResume and finishes this one. Other
            // reasons go ahead only when ViewSupport.ForceLogOff returns true.
            if (reason == AppStorage.ForceLogOffReason.CompleteReset) {
                CompleteResetManager.CompleteResetInitiated = true;
                Finish();
            }
            else {
                if (ViewSupport.ForceLogOff(reason)) {
                    Log.WriteLog("Force log off called in [" + ComponentName.ClassName + "]: " + reason, ELogType.Debug);
                    ProcessForceLogOff(reason);
                }
            }
        }
        #endregion
        #region ICloseAllJobActivities

        /// <summary>
        /// With job data, an optional toast is shown, JobDataReset is raised so other job
        /// activities close when they resume, and this one finishes. Without job data the message
        /// is ignored and at most one pending reset runs, in the same order as OnResume.
        /// </summary>
        public void CloseJobActivity(string message) {
            if (IsJobDataLoaded) {
                if (message != null) {
                    Toast.MakeText(this, message, ToastLength.Long).Show();
                }
                AppStorage.GetAppStorageInstance().JobDataReset = true;
                Finish();
            }
            else if (AppStorage.GetAppStorageInstance().ResetJobsFromServerRequired) {
                var resetJobs = new ResetJobs(this);
                resetJobs.Go();
                AppStorage.GetAppStorageInstance().ResetJobsFromServerRequired = false;
            }
            else if (AppStorage.GetAppStorageInstance().ResetTemplatesFromServerRequired) {
                var resetTemplates = new ResetTemplates(this);
                resetTemplates.Go();
                AppStorage.GetAppStorageInstance().ResetTemplatesFromServerRequired = false;
            }
        }

        #endregion
        #region IJobUnassigned

        /// <summary>
        /// Closes only when the unassigned job is the one loaded in WebViewer and this activity
        /// holds job data. The recorded id makes other job activities finish in OnResume.
        /// Exceptions are reported rather than rethrown.
        /// </summary>
        public void OnJobUnassigned(int jobID) {
            try {
                if (WebViewer.LoadedJobID == jobID) {
                    if (IsJobDataLoaded) {
                        AppStorage.GetAppStorageInstance().JobUnassignedClosingID = jobID;
                        Log.WriteLog("Closing [" + ComponentName.ClassName + "] as job id [" + jobID.ToString() + "] has been unassigned but it is loaded in Connect Mobile", ELogType.Debug);
                        Toast.MakeText(this, "This job is closing as it has been unassigned from you", ToastLength.Long).Show();
                        Finish();
                    }
                }
            }
            catch (System.Exception generalException) {
                AlertHandler.SendAlert(6226, "A problem occurred running OnJobUnassigned with jobID of [" + jobID.ToString() + "]", generalException);
            }
        }

        #endregion
        #region IDisplayUpgradeWarning

        /// <summary>
        /// Shows the received text in a single-button dialog on this activity.
        /// </summary>
        public void NewUpgradeMessageReceived(string message) {
            AndroidDialogBox.ShowMessageBox(this, "Upgrade required", message, "OK");
        }

        #endregion
        #region IRequestPermissionResult

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // Results with no permission or no grant entry are ignored; otherwise only the first
            // permission and its result reach PermissionManager.
            if (permissions == null || permissions.Length == 0 || grantResults == null || grantResults.Length == 0) {
                return;
            }
            PermissionManager.ProcessOnResult(this, requestCode, permissions[0], grantResults[0]);
        }

        /// <summary>
        /// The sender is cast to AlertDialog, so these handlers expect to be wired to such a
        /// dialog.
        /// </summary>
        public virtual void RationaleOKClick(object sender, System.EventArgs e) {
            ((AlertDialog)sender).Cancel();
        }

        public virtual void RationaleSettingsClick(object sender, System.EventArgs e) {
            ((AlertDialog)sender).Cancel();
            // Opens the system details screen for this app's own package so the user can change
            // permissions there.
            StartActivity(new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + Application.Context.PackageName)));
        }

        public virtual void RationaleDismissClick(object sender, System.EventArgs e) {
            ((AlertDialog)sender).Cancel();
        }
        /// <summary>
        /// Empty by default; subclasses override it to repeat the action tied to the request code.
        /// </summary>
        public virtual void RetryAction(int requestCode) {
        }
        #endregion
    }
}
