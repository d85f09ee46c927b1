/*
 * An abstract Android activity base that ties lifecycle events to the shared AppStorage singleton:
 * most callbacks log the event and stamp the time of the last GUI activity. OnCreate sets the
 * culture, theme, crash handler and current context, then, when CheckCache is set, reloads an
 * invalid cache and runs the background checks. OnResume reads flags that other activities set
 * (complete reset, job data reset, force log off, unassigned job) and either finishes this
 * activity or runs pending job or template resets. ForceLogOff runs the log-out on a
 * BackgroundWorker and ends in ProcessForceLogOffFinished. That method and the permission
 * rationale handlers are virtual hooks for subclasses.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.ConnectMobile4.Support;

using Aldator.ConnectMobile4.StartUpCloseRoutines;
using Aldator.ConnectMobile4.Panic;
using Aldator.Common.Permissions;
using Aldator.ConnectMobile4.JobActivities;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;

namespace Aldator.ConnectMobile4
{
	public abstract class BaseActivity : Activity, 
		Aldator.Common.DataStorage.IForceLogOff, Aldator.Common.DataStorage.ICloseAllJobActivities, Aldator.Common.DataStorage.IJobUnassigned, Aldator.Common.DataStorage.IDisplayUpgradeWarning, IPermissionControl
	{
		/// <summary>
		/// Read only in OnCreate, so a subclass must set it to false before base.OnCreate runs to
		/// skip the cache check and the background managers.
		/// </summary>
		public bool CheckCache = true;
		/// <summary>
		/// When false, an invalid cache is still recorded in WasCacheReloaded, but
		/// ResetCacheManager.ReloadCache is not called.
		/// </summary>
		public bool ReloadCache = true;
		/// <summary>
		/// Never set in this class. When true, OnResume and CloseJobActivity finish this activity
		/// instead of running server resets.
		/// </summary>
		protected bool IsJobDataLoaded;
		protected bool WasCacheReloaded;
		/// <summary>
		/// True when OnCreate received a saved-state bundle, meaning the activity is being
		/// recreated rather than started fresh.
		/// </summary>
		protected bool WasRotated;
		/// <summary>
		/// Bound to the looper of the thread that constructs the activity.
		/// </summary>
		protected Handler Handler = new Handler(Looper.MyLooper());
		private bool m_isPaused;
		/// <summary>
		/// When true, force log offs do not finish this activity, and a complete reset runs here
		/// just as it does in StartScreen.
		/// </summary>
		protected bool IgnoreForceLogOff;
		/// <summary>
		/// Starts empty and is filled only on the SYS_DB_INVALID log-off path.
		/// bw_LogOutCompletedResetSystemDB reads it there.
		/// </summary>
		private string m_sysDbPath = "";

		public bool IsPaused
		{
			get { return this.m_isPaused; }
			private set
			{
				this.m_isPaused = value;
			}
		}

		protected override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);

			Log.WriteLog("Activity [" + Title + "] OnSaveInstanceState", ELogType.DEBUG_CYCLE);

			// Most lifecycle callbacks below refresh this timestamp, so AppStorage keeps the last
			// time any screen was active.
			AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();
		}

		protected override void OnRestoreInstanceState(Bundle savedInstanceState)
		{
			base.OnRestoreInstanceState(savedInstanceState);

			Log.WriteLog("Activity [" + Title + "] OnRestoreInstanceState", ELogType.DEBUG_CYCLE);

			AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();
		}

		/// <summary>
		/// Copies layout and view resource IDs into AppStorage, so code that reads them from there
		/// can inflate spinners, edit texts and buttons. OnCreate calls it first, so the IDs are
		/// set again after a process restart.
		/// </summary>
		public static void RefreshIDs()
		{
			AppStorage.GetAppStorageInstance().SpinnerDrawableID = Resource.Drawable.SpinnerBackground;
			AppStorage.GetAppStorageInstance().SpinnerID = Resource.Layout.control_combobox;
			AppStorage.GetAppStorageInstance().TemplateEditTextLayoutID = Resource.Layout.template_edit_text;
			AppStorage.GetAppStorageInstance().TemplateEditTextID = Resource.Id.template_edit_text;
			AppStorage.GetAppStorageInstance().TemplateButtonLayoutID = Resource.Layout.template_button;
			AppStorage.GetAppStorageInstance().TemplateButtonID = Resource.Id.template_button_text;
		}

		protected override void OnCreate(Bundle bundle)
		{
			Xamarin.Essentials.Platform.Init(this, bundle);

			RefreshIDs();

			// Only the current thread gets en-GB formatting, which affects dates and numbers such
			// as the dd/MMM/yyyy string logged below.
			System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.GetCultureInfo("en-GB");
			System.Threading.Thread.CurrentThread.CurrentCulture = culture;

			// The theme must be set before base.OnCreate for it to apply to this activity's views.
			SetTheme(Resource.Style.StartScreenStyle);

			base.OnCreate(bundle);

			WasRotated = bundle != null;

			// Each activity creation replaces the process-wide Java uncaught exception handler
			// with one bound to the newest activity.
			Java.Lang.Thread.DefaultUncaughtExceptionHandler = new Aldator.Common.UncaughtExceptionHandler(this);

			Log.WriteLog("Activity [" + Title + "] created", ELogType.DEBUG_CYCLE);

			AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();
			
			// The ContextManager is created lazily once. CurrentContext then points at the most
			// recently created or resumed activity.
			if (AppStorage.GetAppStorageInstance().ContextManager == null)
			{
				AppStorage.GetAppStorageInstance().ContextManager = new ContextManager();
			}
			AppStorage.GetAppStorageInstance().ContextManager.CurrentContext = this;

			if (CheckCache)
			{
				if (!AppStorage.GetAppStorageInstance().IsValid())
				{
					if (ReloadCache)
					{
						Android.Util.Log.Info("Connect Mobile", "Reloading Cache [" + LocalClassName + "] at [" + TConverting.GetCurrentDT().ToString("dd/MMM/yyyy HH:mm") + "]");
						Aldator.Common.Log.WriteLog("Reloading Cache [" + LocalClassName + "]", Aldator.Common.ELogType.DEBUG_CACHE);
						ResetCacheManager.ReloadCache();
					}
					// Set even when ReloadCache is false, so subclasses can tell that the cache
					// was invalid at creation.
					WasCacheReloaded = true;

					// Example: with an invalid cache and IsJobDataLoaded already true,
					// JobDataReset becomes true, and OnResume then finishes this activity.
					if (IsJobDataLoaded)
					{
						AppStorage.GetAppStorageInstance().JobDataReset = true;
					}

				}
				else
				{
					Log.WriteLog("AppStorage.GetAppStorageInstance().IsValid = true", ELogType.DEBUG_CACHE);
				}

				Log.WriteLog("CheckLogIsInit from BaseActivity [" + Title + "]", ELogType.DEBUG_CACHE);
				DataCacheManager.CheckLogIsInit(Title);
				DataCacheManager.StartTimerIfNotRunning();

				bool isWebView = false;
				if (this is WebViewer)
				{
					isWebView = true;
				}

				CheckJobManager.CheckCheckJobs(isWebView);
				PanicManager.CheckPanic();
			}

			// On beta builds the home button is enabled. OnMenuItemSelected uses it to toggle the
			// debug menu.
			if (TSetupBase.GeneralInfo != null && TSetupBase.GeneralInfo.IsBetaVersion && (ActionBar != null))
			{
				ActionBar.SetHomeButtonEnabled(true);
			}

			// Counts live instances per concrete type. OnDestroy balances this with
			// DecrementCount.
			NoInstancesManager.IncrementCount(GetType().FullName);
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			var appStorage = AppStorage.GetAppStorageInstance();

			bool debugIsOn = false;
			// Without a SharedPreferencesManager the debug submenu stays hidden.
			if (appStorage.SharedPreferencesManager != null)
			{
				debugIsOn = appStorage.SharedPreferencesManager.GetBool("Extra.Debugging.Menu.On", false);
			}

			if (debugIsOn)
			{
				ISubMenu menuItem = menu.AddSubMenu("Debug");
				menuItem.Add("Reset Cache");
				menuItem.Add("Get GPS Reading");
			}

			return base.OnCreateOptionsMenu(menu);
		}

		public override bool OnMenuItemSelected(int featureId, IMenuItem item)
		{
			// Tapping home flips the stored debug preference. The submenu itself appears only when
			// OnCreateOptionsMenu next builds the menu.
			if (item.ItemId == Android.Resource.Id.Home)
			{
				var appStorage = AppStorage.GetAppStorageInstance();

				bool debugIsOn = !appStorage.SharedPreferencesManager.GetBool("Extra.Debugging.Menu.On", false);
				appStorage.SharedPreferencesManager.PutBool("Extra.Debugging.Menu.On", debugIsOn);

				string s = "Debugging menu items are " + (debugIsOn ? "enabled" : "disabled");
				Toast.MakeText(this, s, ToastLength.Long).Show();
			}
			else if (item.TitleFormatted.ToString() == "Reset Cache")
			{
				DebugMethods.ResetCache(this);
			}
			else if (item.TitleFormatted.ToString() == "Get GPS Reading")
			{
				DebugMethods.GetGPSReading(this);
			}
			// The base handler runs for every item, including those handled above.
			return base.OnMenuItemSelected(featureId, item);
		}

		public override void OnLowMemory()
		{
			base.OnLowMemory();

			Log.WriteLog("Activity [" + Title + "] OnLowMemory", ELogType.DEBUG_CYCLE);
		}

		protected override void OnResume()
		{
		
			base.OnResume();

			IsPaused = false;

			try
			{
                
				Log.WriteLog("Activity [" + Title + "] resumed", ELogType.DEBUG_CYCLE);
				AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();
				AppStorage.GetAppStorageInstance().ContextManager.CurrentContext = this;

				// A pending complete reset is carried out only by StartScreen or an activity
				// ignoring force log off. Other activities finish, so the stack unwinds until one
				// of them resumes. The return skips all later checks.
				if (CompleteResetManager.CompleteResetInitiated)
				{
					if (IgnoreForceLogOff || (this is StartScreen))
					{
						CompleteResetManager.DoCompleteReset(this);
					}
					else
					{
						Finish();
					}
					return;
				}

				bool launchStartScreen = false;
				// For an activity without job data, this clears JobDataReset and runs at most one
				// pending reset, jobs taking precedence over templates. The flag is cleared only
				// after Go returns.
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
				else
				{
					// launchStartScreen only serves to skip the force-log-off Finish below, since
					// this activity is already finishing.
					if (AppStorage.GetAppStorageInstance().JobDataReset)
					{
						Finish();
						launchStartScreen = true;
					}
				}

				if (AppStorage.GetAppStorageInstance().ForceLogOffCalled && !launchStartScreen && !IgnoreForceLogOff)
				{
					Finish();
				}

				if (IsJobDataLoaded)
				{
				    // -1 means no job is closing. Any other ID makes each job-data activity finish
				    // as it resumes.
				    if (AppStorage.GetAppStorageInstance().JobUnassignedClosingID != -1)
				    {
				        Finish();
				    }
				}

				AppStorage appStorage = AppStorage.GetAppStorageInstance();
				appStorage.SharedPreferencesManager.PutString("Activity.LastViewed", ComponentName.ClassName);
				appStorage.SharedPreferencesManager.PutString("Activity.LastViewed.DT", TConverting.GetCurrentDT().ToString());
			}
			catch (Exception ex)
			{
				// Failures are reported as an alert and not rethrown, so the resume still
				// completes.
				AlertHandler.SendAlert(5930, "A problem occurred processing onResume for activity [" + ComponentName.ClassName + "]", ex, 2);

			}


		}

		protected override void OnPause()
		{
            // Pending processing is completed before IsPaused is set and before base.OnPause runs.
            Aldator.Common.Processing.CompleteOnActivityPause();
			IsPaused = true;
			base.OnPause();
			
			Log.WriteLog("Activity [" + Title + "] paused", ELogType.DEBUG_CYCLE);
			AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();
		}

		public override void OnBackPressed()
		{
			base.OnBackPressed();

			Log.WriteLog("Activity [" + Title + "] on back pressed", ELogType.DEBUG_CYCLE);
			AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			Log.WriteLog("Activity [" + Title + "] on destroyed", ELogType.DEBUG_CYCLE);
			AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();

			NoInstancesManager.DecrementCount(GetType().FullName);
		}

		protected override void OnRestart()
		{
			try
			{
				base.OnRestart();

				Log.WriteLog("Activity [" + Title + "] restarted", ELogType.DEBUG_CYCLE);
				AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();

			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6597, "A problem occurred in BaseActivity.OnRestart", ex, 2);

			}

		}

		protected override void OnStop()
		{
			base.OnStop();

			Log.WriteLog("Activity [" + Title + "] stopped", ELogType.DEBUG_CYCLE);
			AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();
		}

        
		/// <summary>
		/// Shows the reason, then runs OnLogOut on a background worker. The completion handler is
		/// chosen by reason, and only SYS_DB_INVALID also deletes the system database file.
		/// </summary>
		protected virtual void ProcessForceLogOff(AppStorage.ForceLogOffReason reason)
		{
			Toast.MakeText(this, "Force log off called due to " + reason.ToString(), ToastLength.Long).Show();

			var bw = new System.ComponentModel.BackgroundWorker();
			bw.DoWork += new System.ComponentModel.DoWorkEventHandler(bw_LogOutDoWork);

			if (reason == AppStorage.ForceLogOffReason.SYS_DB_INVALID)
			{
				bw.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bw_LogOutCompletedResetSystemDB);
				m_sysDbPath = TSetupBase.Database.SystemDatabase.SystemDatabaseFile; //Get the path as it will be null once the db has been reset
			}
			else
			{
				bw.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bw_LogOutCompleted);

			}


			bw.RunWorkerAsync();
		}

		void bw_LogOutDoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
		{
			OnLogOut logOut = new OnLogOut("BaseActivity");
			logOut.LogOut();
		}

		/// <summary>
		/// The file is deleted only when a path was captured and the file still exists. Finishing
		/// then goes through ProcessForceLogOffFinished.
		/// </summary>
		void bw_LogOutCompletedResetSystemDB(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			//Reset the system DB so that we can recreate it later
			if (m_sysDbPath != "")
			{
				if (System.IO.File.Exists(m_sysDbPath))
				{
					System.IO.File.Delete(m_sysDbPath);
				}
			}

			ProcessForceLogOffFinished();
		}

		void bw_LogOutCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
		{
			try
			{
				ProcessForceLogOffFinished();
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6560, "A problem occurred in BaseActivity log out bw completed", ex, 2);

			}

		}

		/// <summary>
		/// By default this only finishes the activity. Overrides can replace that behaviour.
		/// </summary>
		protected virtual void ProcessForceLogOffFinished()
		{
			//Override this to do something
			Finish();
		}

		/// <summary>
		/// For COMPLETE_CACHE_RESET, an activity that cannot perform the reset sets
		/// CompleteResetInitiated and finishes. Each activity resumed afterwards sees that flag in
		/// OnResume. Other reasons are ignored when IgnoreForceLogOff is set, and log out only when
		/// ViewSupport.ForceLogOff reports success.
		/// </summary>
		public void ForceLogOff(AppStorage.ForceLogOffReason reason)
		{
			if (reason == AppStorage.ForceLogOffReason.COMPLETE_CACHE_RESET)
			{
				if (IgnoreForceLogOff || (this is StartScreen))
				{
					CompleteResetManager.DoCompleteReset(this);
				}
				else
				{
					CompleteResetManager.CompleteResetInitiated = true;
					Finish();
				}
			}
			else
			{
				if (!IgnoreForceLogOff)
				{
					bool success = ViewSupport.ForceLogOff(reason);

					if (success)
					{
						Log.WriteLog("Force log off called in [" + ComponentName.ClassName + "]: " + reason.ToString(), ELogType.URGENT_DEBUG_CYCLE);
						ProcessForceLogOff(reason);
					}
				}
			}
		}


		/// <summary>
		/// A job-data activity shows the optional message, sets JobDataReset so other job
		/// activities finish on resume, and finishes itself. Any other activity runs a pending
		/// reset, as OnResume does.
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
			}
			else
			{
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

		}

		public void OnJobUnassigned(int jobID)
		{
			try
			{
				// Acts only when the unassigned ID is the job loaded in WebViewer and this
				// activity shows job data. The stored ID makes the other job activities finish in
				// OnResume.
				if (WebViewer.LoadedJobID == jobID)
				{
					if (IsJobDataLoaded)
					{
						AppStorage.GetAppStorageInstance().JobUnassignedClosingID = jobID;

						Log.WriteLog("Closing [" + ComponentName.ClassName + "] as job id [" + jobID + "] has been unassigned but it is loaded in Connect Mobile", ELogType.CONTROLLED_INFO);
						Toast.MakeText(this, "This job is closing as it has been unassigned from you", ToastLength.Long).Show();
						Finish();
					}
				}
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6224, "A problem occurred running OnJobUnassigned with jobID of [" + jobID + "]", ex, 2);
			}
		}

		public void NewUpgradeMessageReceived(string message)
		{
			AndroidDialogBox.ShowMessageBox(this, "Upgrade required", message, "OK");
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
		{
            // Xamarin.Essentials is given the result first, so its own permission requests can
            // complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			// Android delivers empty arrays when the request is interrupted. Otherwise only the
			// first permission and its result are passed on.
			if ((permissions.Length == 0) || (grantResults.Length == 0))
			{
				Toast.MakeText(this, "Something went wrong requesting permissions", ToastLength.Long).Show();
				return;
			}

			PermissionManager.ProcessOnResult(this, requestCode, permissions[0], grantResults[0]);

		}

		/// <summary>
		/// Each rationale handler expects sender to be the AlertDialog that raised it.
		/// </summary>
		public virtual void RationaleOKClick(object sender, EventArgs e)
		{
			((AlertDialog)sender).Cancel();
		}

		public virtual void RationaleSettingsClick(object sender, EventArgs e)
		{
			((AlertDialog)sender).Cancel();

			// Opens the system details page for this app, where the user can grant permissions by
			// hand.
			StartActivity(new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + global::Android.App.Application.Context.PackageName)));

		}

		public virtual void RationaleDismissClick(object sender, EventArgs e)
		{
			((AlertDialog)sender).Cancel();
		}

		/// <summary>
		/// An empty hook for subclasses. Nothing in this class calls it.
		/// </summary>
		public virtual void RetryAction(int requestCode)
		{

		}

		public virtual void RationaleRetryClick(object sender, EventArgs e)
		{
			((AlertDialog)sender).Cancel();


		}

		public virtual void RationaleAbortClick(object sender, EventArgs e)
		{
			// Finishes this activity and the activities below it in the task that share its
			// affinity.
			FinishAffinity();
		}
	}
}
