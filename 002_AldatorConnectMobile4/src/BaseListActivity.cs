/*
 * Base Android list screen that keeps the app's shared state in step with its lifecycle and reacts
 * to app-wide events such as forced log-off, job unassignment, upgrade notices and permission
 * results. Each lifecycle hook stamps AppStorage.LastGUIActivityDT, and OnCreate and OnResume
 * register this activity as the ContextManager's current context. OnCreate reloads an invalid
 * cache and runs the shared periodic checks. OnResume reads flags that other screens or services
 * set in AppStorage (complete reset, JobDataReset, ForceLogOffCalled, JobUnassignedClosingID,
 * pending server resets) and closes this screen or runs the pending reset. IsJobDataLoaded decides
 * whether the screen acts as a job screen, which closes on those flags, or a non-job screen, which
 * clears JobDataReset and runs the resets.
 */
using System;
using System.ComponentModel;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Content.PM;
using Aldator.Common.Permissions;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.ConnectMobile4.StartUpCloseRoutines;
using Aldator.ConnectMobile4.Support;
using Aldator.ConnectMobile4.JobActivities;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.ConnectMobile4.Panic;

namespace Aldator.ConnectMobile4
{
    [Activity(Label = "My Activity")]			
    public class BaseListActivity : ListActivity, IForceLogOff, ICloseAllJobActivities, IJobUnassigned, IDisplayUpgradeWarning, IPermissionControl
    {
        private Handler Handler = new Handler();

        /// <summary>
        /// WasRotated is true when OnCreate received a saved-state bundle. WasCacheReloaded is true
        /// when OnCreate found the cache invalid and reloaded it. Subclasses can read both after
        /// base.OnCreate returns.
        /// </summary>
        protected bool WasRotated, WasCacheReloaded;

        /// <summary>
        /// Marks a screen that shows loaded job data. It picks the branch taken in OnCreate,
        /// OnResume, CloseJobActivity and OnJobUnassigned, and stays false unless a subclass sets
        /// it.
        /// </summary>
        protected bool IsJobDataLoaded;

        #region property - IsPaused

        private bool m_isPaused;
        /// <summary>
        /// True from OnPause until the next OnResume. It can only be changed inside this class.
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

        #endregion

        /// <summary>
        /// Saving and restoring state stamp LastGUIActivityDT like every other lifecycle hook here,
        /// so the stored time tracks the most recent GUI lifecycle event of any screen.
        /// </summary>
        protected override void OnSaveInstanceState (Bundle outState)
        {
            base.OnSaveInstanceState (outState);

            Log.WriteLog("ListActivity [" + this.Title + "] OnSaveInstanceState", ELogType.DEBUG);
            AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();
        }

        protected override void OnRestoreInstanceState (Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState (savedInstanceState);

            Log.WriteLog("ListActivity [" + this.Title + "] OnRestoreInstanceState", ELogType.DEBUG);
            AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();
        }

        #region method - CusomiseActionBar

        /// <summary>
        /// Static so any Activity can apply the same look: a black action bar and a white title. It
        /// does nothing when the activity has no action bar.
        /// </summary>
        public static void CustomiseActionBar(Activity activity)
        {
            // we need to make sure that he have an action bar
            if (activity.ActionBar != null)
            {
                // due to an unknown bug we have to recreate the drawable
                // otherwise sometimes we get a screen that makes us think
                // the action bar has disappeared
                activity.ActionBar.SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.Black));

                // for the text color we need to use the resource identifiers
                int titleTextResource = activity.Resources.GetIdentifier("action_bar_title", "id", "android");
                // ReSharper disable once UseNullPropagation
                if (titleTextResource > 0)
                {
                    // GetIdentifier returns 0 when the platform has no resource of that name,
                    // hence the > 0 guard above. FindViewById can still return null if that view
                    // is not in this layout.
                    TextView titleTextView = (TextView)activity.FindViewById(titleTextResource);
                    if (titleTextView != null)
                    {
                        titleTextView.SetTextColor(Android.Graphics.Color.White);
                    }
                }
            }
        }

        #endregion
        
        #region method/override - OnCreate
        /// <summary>
        /// Essentials init and SetTheme run before base.OnCreate because Android needs the theme
        /// set before the activity's views are created.
        /// </summary>
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            Xamarin.Essentials.Platform.Init(this, bundle);
            BaseActivity.RefreshIDs();
            
            SetTheme(Resource.Style.AppBaseTheme);

            base.OnCreate(bundle);
            // A non-null bundle means Android is recreating the activity from saved state, for
            // example after a rotation.
            WasRotated = bundle != null;

            // Replaces the process-wide uncaught exception handler every time a list activity is
            // created, bound to this activity.
            Java.Lang.Thread.DefaultUncaughtExceptionHandler = new UncaughtExceptionHandler(this);
            Log.WriteLog("ListActivity [" + this.Title + "] created", ELogType.DEBUG);
            // ContextManager is created on first use so that CurrentContext can always be set on
            // the next lines.
            if (AppStorage.GetAppStorageInstance().ContextManager == null)
            {
                AppStorage.GetAppStorageInstance().ContextManager = new ContextManager();
            }
            AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();
            AppStorage.GetAppStorageInstance().ContextManager.CurrentContext = this;

            // check the cache is still valid and reload if not
            if (!AppStorage.GetAppStorageInstance().IsValid())
            {
                // When the cache is invalid it is reloaded, and a job screen also sets
                // JobDataReset. Trace: with IsJobDataLoaded true, OnResume then sees JobDataReset
                // and finishes this screen.
                Android.Util.Log.WriteLine(Android.Util.LogPriority.Info, "Connect Mobile", "Reloading Cache [" + this.LocalClassName + "] at [" + TConverting.GetCurrentDT().ToString("dd/MMM/yyyy HH:mm") + "]");
                Log.WriteLog("Reloading Cache [" + this.LocalClassName + "]", ELogType.DEV_DEBUGGING);
                ResetCacheManager.ReloadCache();
                WasCacheReloaded = true;
                if (IsJobDataLoaded)
                {
                    AppStorage.GetAppStorageInstance().JobDataReset = true;
                }
            }
            // Runs the shared checks on every list-activity creation: log init, the cache timer if
            // it is stopped, check jobs and panic state.
            DataCacheManager.CheckLogIsInit(this.Title);
            DataCacheManager.StartTimerIfNotRunning();
            CheckJobManager.CheckCheckJobs();
            PanicManager.CheckPanic();

            //Only show home button for BETA releaseS!
            if (TSetupBase.GeneralInfo != null)
            {
                // The home button is enabled only in beta builds. OnMenuItemSelected uses that
                // button to toggle the debug menu.
                if (TSetupBase.GeneralInfo.IsBetaVersion == true)
                {
                    if (this.ActionBar != null)
                    {
                        this.ActionBar.SetHomeButtonEnabled(true);
                    }
                }
            }
            // Instance count kept per concrete type name. It is balanced by DecrementCount in
            // OnDestroy.
            NoInstancesManager.IncrementCount(GetType ().FullName);
        }
        #endregion

        public override void OnLowMemory()
        {
            base.OnLowMemory();

            Log.WriteLog("ListActivity [" + this.Title + "] OnLowMemory", ELogType.DEBUG);
        }

        #region method/override - OnCreateOptionsMenu
        /// <summary>
        /// The debug items are matched later by title text in OnMenuItemSelected, so these strings
        /// must stay identical there.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            if (AppStorage.GetAppStorageInstance().SharedPreferencesManager.GetBool("Extra.Debugging.Menu.On", false))
            {
                var submenu = menu.AddSubMenu("Debug");
                submenu.Add("Reset Cache");
                submenu.Add("Get GPS Reading");
            }
            return base.OnCreateOptionsMenu(menu);
        }
        #endregion

        #region method/override - OnMenuItemSelected
        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                // debug menu switch
                var appStorage = AppStorage.GetAppStorageInstance();
                // Flips the stored flag. The submenu appears or disappears the next time the
                // options menu is built.
                var debuggingMenuOn = !appStorage.SharedPreferencesManager.GetBool("Extra.Debugging.Menu.On", false);
                appStorage.SharedPreferencesManager.PutBool("Extra.Debugging.Menu.On", debuggingMenuOn);
                var msg = "Debugging menu items are " + (debuggingMenuOn ? "enabled" : "disabled");
                Toast.MakeText(this, msg, ToastLength.Long).Show();
            }
            else if (item.TitleFormatted.ToString() == "Reset Cache")
            {
                DebugMethods.ResetCache(this);
            }
            else if (item.TitleFormatted.ToString() == "Get GPS Reading")
            {
                DebugMethods.GetGPSReading(this);
            }

            // The base handler runs for every item, including the ones handled above.
            return base.OnMenuItemSelected(featureId, item);
        }
        #endregion

        #region method/override - OnResume
        /// <summary>
        /// The whole body sits in one try, so a failure at any step sends a minor alert and skips
        /// the remaining steps instead of crashing.
        /// </summary>
        protected override void OnResume()
        {
            try
            {
                base.OnResume();
                IsPaused = false;
                Log.WriteLog("ListActivity [" + this.Title + "] resumed", ELogType.DEBUG);
                AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();
                AppStorage.GetAppStorageInstance().ContextManager.CurrentContext = this;

                // if the complete reset process has been initiated then we need this activity to close itself
                if (CompleteResetManager.CompleteResetInitiated)
                {
                    Finish();
                    return;
                }

                //if we are called at the start-up of a job then don't test for the JobDataReset variable, everything will be reset
                //also don't check for closing an unassigned job
                bool closing = false;
                // A non-job screen clears JobDataReset, so a reset raised by job screens ends once
                // a non-job screen resumes. Job resets take precedence: if both flags are set,
                // templates reset on a later resume or CloseJobActivity call. Each flag is cleared
                // after its Go() call.
                if (!IsJobDataLoaded)
                {
                    AppStorage.GetAppStorageInstance().JobDataReset = false;

                    //need to reset the jobs at this point?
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
                    // closing stops the force-log-off check below from calling Finish a second
                    // time.
                    Finish();
                    closing = true;
                }

                // based on the view that has just been resumed do we need to do a force log off?
                if (AppStorage.GetAppStorageInstance().ForceLogOffCalled && !closing)
                {
                    Finish();
                }

                //do we need to close a job activity?
                if (IsJobDataLoaded && AppStorage.GetAppStorageInstance().JobUnassignedClosingID != -1)
                {
                    Finish();
                }

                AppStorage appStorage = AppStorage.GetAppStorageInstance();
                // Records which activity class was last resumed and when.
                appStorage.SharedPreferencesManager.PutString("Activity.LastViewed", ComponentName.ClassName);
                appStorage.SharedPreferencesManager.PutString("Activity.LastViewed.DT", TConverting.GetCurrentDT().ToString());
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5931, "A problem occurred processing onResume for list activity [" + ComponentName.ClassName + "]", ex, TAlertType.Minor);
            }
        }
        #endregion

        #region method/override - OnPause
        protected override void OnPause()
        {
            // Processing.CompleteOnActivityPause runs before IsPaused is set and before the base
            // pause.
            Processing.CompleteOnActivityPause();

            IsPaused = true;
            base.OnPause();
            Log.WriteLog("ListActivity [" + this.Title + "] paused", ELogType.DEBUG);
            AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();

        }
        #endregion

        public override void OnBackPressed()
        {
            base.OnBackPressed();
            Log.WriteLog("ListActivity [" + this.Title + "] on back pressed", ELogType.DEBUG);
            AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Log.WriteLog("ListActivity [" + this.Title + "] on destroyed", ELogType.DEBUG);
            AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();


            // Matches IncrementCount in OnCreate so the per-type count falls back when this
            // instance is destroyed.
            NoInstancesManager.DecrementCount(GetType ().FullName);


        }

        protected override void OnRestart()
        {
            base.OnRestart();
            Log.WriteLog("ListActivity [" + this.Title + "] restarted", ELogType.DEBUG);
            AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();

        }

        protected override void OnStop()
        {
            base.OnStop();

            Log.WriteLog("ListActivity [" + this.Title + "] stopped", ELogType.DEBUG);
            AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();

        }

        #region methods - log off

        /// <summary>
        /// Shows a toast on the calling thread and runs the log-out on a BackgroundWorker. The
        /// completion handler is chosen by reason: an invalid account code also deletes the system
        /// database file, and every other reason just finishes the screen.
        /// </summary>
        protected void ProcessForceLogOff(AppStorage.ForceLogOffReason reason)
        {
            //show a message that there is a user issue -> this is the start of a logout process
            Toast.MakeText(this, "Logging off due to " + reason.ToString(), ToastLength.Long).Show();

            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(bw_LogOutDoWork);

            if (reason == AppStorage.ForceLogOffReason.InvalidAccountCodeAtConnectMobile)
            {
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_LogOutCompletedResetSystemDB);
                // The database path is read before the worker starts. The completion handler
                // deletes the file at this captured path.
                m_sysDbPath = TSetupBase.Database.SystemDatabase.SystemDatabaseFile;
            }
            else
            {
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_LogOutCompleted);
            }

            bw.RunWorkerAsync();
        }
        /// <summary>
        /// Empty means no system database is to be deleted. It is set only for the
        /// invalid-account-code reason.
        /// </summary>
        private string m_sysDbPath = "";

        void bw_LogOutDoWork(object sender, DoWorkEventArgs e)
        {
            OnLogOut logOut = new OnLogOut("BaseListActivity");
            logOut.LogOut();
        }

        /// <summary>
        /// Deletes the captured system database file if it exists, then closes this screen.
        /// </summary>
        void bw_LogOutCompletedResetSystemDB(object sender, RunWorkerCompletedEventArgs e)
        {
            //the system needs to return to the log in page after the system database has been deleted
            //the loss of connection can have this problem when tyring to get a new connection code, this will
            //be the way to correct it
            //let's also remove the connection code as it won't be valid
            if (m_sysDbPath != "")
            {
                if (System.IO.File.Exists(m_sysDbPath))
                {
                    System.IO.File.Delete(m_sysDbPath);
                }
            }
            Finish();
        }

        /// <summary>
        /// Finish is wrapped so that a failure is reported as a minor alert rather than thrown from
        /// the completion callback.
        /// </summary>
        void bw_LogOutCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                this.Finish();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6559, "A problem occurred in BaseListActivity log out bw completed", ex, TAlertType.Minor);
            }
        }
        #endregion

        #region method - ForceLogOff
        /// <summary>
        /// The log-out menu item skips ViewSupport and sets CompleteResetInitiated instead. Every
        /// screen that resumes afterwards then finishes itself in OnResume. For other reasons,
        /// ViewSupport.ForceLogOff decides whether the log-off runs.
        /// </summary>
        public void ForceLogOff(AppStorage.ForceLogOffReason reason)
        {
            if (reason == AppStorage.ForceLogOffReason.LogOutMenuItemClicked)
            {
                CompleteResetManager.CompleteResetInitiated = true;
                Finish();
                return;
            }

            if (ViewSupport.ForceLogOff(reason))
            {
                Log.WriteLog("Force log off called in [" + this.ComponentName.ClassName + "]: " + reason.ToString(), ELogType.INFO);
                ProcessForceLogOff(reason);
            }
        }
        #endregion

        #region interface - ICloseAllJobActivities

        /// <summary>
        /// On a job screen it shows the optional message, sets JobDataReset so other job screens
        /// close when they resume, and finishes. A non-job screen instead runs any pending job or
        /// template reset, in the same order as OnResume.
        /// </summary>
        public void CloseJobActivity(string message)
        {
            if (IsJobDataLoaded)
            {
                if (message != null)
                {
                    Toast.MakeText(this, message, ToastLength.Long).Show();
                }

                AppStorage.GetAppStorageInstance().JobDataReset = true;
                Finish();
                return;
            }

            //check if we need to reset the jobs in this case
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
        #endregion

        #region interface - IJobUnassigned

        /// <summary>
        /// Only a job screen whose WebViewer.LoadedJobID matches jobID closes. Setting
        /// JobUnassignedClosingID makes the other job screens close when they resume.
        /// </summary>
        public void OnJobUnassigned(int jobID)
        {
            try
            {
                //are we viewing this job?
                if (WebViewer.LoadedJobID == jobID && IsJobDataLoaded)
                {
                    //reset the job data
                    AppStorage.GetAppStorageInstance().JobUnassignedClosingID = jobID;

                    Log.WriteLog("Closing [" + this.ComponentName.ClassName + "] as job id [" + jobID.ToString() + "] has been unassigned but it is loaded in Connect Mobile", ELogType.WARNING);
                    Toast.MakeText(this, "This job is closing as it has been unassigned from you", ToastLength.Long).Show();
                    Finish();
                }
            }
            catch(Exception ex)
            {
                AlertHandler.SendAlert(6226, "A problem occurred running OnJobUnassigned with jobID of [" + jobID.ToString() + "]", ex, TAlertType.Minor);
            }
        }

        #endregion

        #region interface - IDisplayUpgradeWarning

        /// <summary>
        /// Shows the upgrade text in a dialog with a single OK button.
        /// </summary>
        public void NewUpgradeMessageReceived(string message)
        {
            Android.Content.Context context = this;
            AndroidDialogBox.ShowMessageBox(context, "Upgrade required", message, "OK");
        }

        #endregion

        /// <summary>
        /// Only the first permission and its result are passed on, and any others are ignored.
        /// Empty arrays, which Android delivers for an interrupted request, are skipped.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            if (permissions != null && permissions.Length > 0 && grantResults != null && grantResults.Length > 0)
            {
                PermissionManager.ProcessOnResult(this, requestCode, permissions[0], grantResults[0]);
            }
        }

        #region interface - IPermissionControl

        /// <summary>
        /// The rationale handlers expect the AlertDialog as sender; any other sender fails the
        /// cast.
        /// </summary>
        public virtual void RationaleOKClick(object sender, EventArgs e)
        {
            ((AlertDialog)sender).Cancel();
        }

        public virtual void RationaleSettingsClick(object sender, EventArgs e)
        {
            ((AlertDialog)sender).Cancel();

            // Opens the system's app-details settings page for this package, where the user can
            // grant the permission by hand.
            StartActivity(new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + Application.Context.PackageName)));
        }

        public virtual void RationaleDismissClick(object sender, EventArgs e)
        {
            ((AlertDialog)sender).Cancel();
        }

        /// <summary>
        /// Default does nothing. Subclasses override it to retry the action that needed the
        /// permission identified by requestCode.
        /// </summary>
        public virtual void RetryAction(int requestCode)
        { }

        #endregion
    }
}
