/*
 * Runs the home screen shown after log-in. It builds a set of tappable panels: jobs, messages, log
 * out, and optional areas chosen by settings and feature flags. It also holds an options menu of
 * support, reset and test actions, and the multi-step log-out sequence. Panels are rebuilt by
 * AddButtons, which is reached from OnResume, settings updates and the static job-list and message
 * refresh events, so the counts on the Jobs and Messages panels follow the data while the screen
 * is active. Log-out walks a chain of dialogs and child activities (travel home, daily records,
 * protection, forced log-out) whose Ok results come back through OnActivityResult, before
 * RunLogOutCode logs out on a BackgroundWorker and restarts LogInActivity. Admin-protected resets
 * store the chosen option in a field, open the AdminCode screen and act on that field only when it
 * returns Ok.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Preferences;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Common.Permissions;

using Aldator.Connect.Common;
using Aldator.Connect.Common.DocumentPortal;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.Common.Support;
using Aldator.Connect.Common.UserProtection;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.EventsArchive;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.JobData.Assets;
using Aldator.Connect.JobLibrary.OneOfficeStock;
using Aldator.Connect.JobLibrary.ServerCommunication;
using Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests;
using Aldator.Connect.JobLibrary.Stock;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.Connect.JobLibrary.Timesheets;

using Aldator.ConnectMobile4.Activities;
using Aldator.ConnectMobile4.Camera;
using Aldator.ConnectMobile4.Diary;
using Aldator.ConnectMobile4.Daily_Records.ChooseDay;
using Aldator.ConnectMobile4.Daily_Records.TravelHome;
using Aldator.ConnectMobile4.DocumentPortal;
using Aldator.ConnectMobile4.JobActivities;
using Aldator.ConnectMobile4.JobActivities.Customer;
using Aldator.ConnectMobile4.JobActivities.JobScheduling;
using Aldator.ConnectMobile4.Multimedia;
using Aldator.ConnectMobile4.OneOfficeStock;
using Aldator.ConnectMobile4.Panic;
using Aldator.ConnectMobile4.Signature;
using Aldator.ConnectMobile4.Stock;
using Aldator.ConnectMobile4.Support;
using Aldator.ConnectMobile4.Templates.TemplateForms;
using Aldator.ConnectMobile4.UserMessages;
using Aldator.ConnectMobile4.UserProtection;
using Aldator.ConnectMobile4.UserProtection.LoggingInOut;
using Environment = System.Environment;
using Activity = Android.App.Activity;


namespace Aldator.ConnectMobile4.StartUpCloseRoutines
{
    /// <summary>
    /// SingleTop makes Android hand a new launch intent to an instance already at the top of the
    /// task instead of stacking a second start screen on it.
    /// </summary>
    [Activity(Label = "Connect Mobile", LaunchMode = LaunchMode.SingleTop)]
    public class StartScreen : BaseActivity,
        IProcessingOverride,
        IRespondToSettingsUpdate,
        IRunAfterPanelsSetUp
    {
        /// <summary>
        /// Created lazily by DisplayMessage and null until the first message arrives; creating it
        /// clears the panel area so the message can be shown there instead.
        /// </summary>
        private TextView m_feedbackTextView;

        /// <summary>
        /// Root layout of the screen; the beta label and the hidden measuring spinner are added to
        /// it directly, and PanelLayout receives it alongside m_buttonsRelativeLayout.
        /// </summary>
        private RelativeLayout m_relativeLayout;
        /// <summary>
        /// Only created when the beta label is shown, so it stays null in normal builds;
        /// UserChoseToHideBetaLabel checks for that before removing it.
        /// </summary>
        private TextView m_betaLabelTextView;

        // DISPLAY
        private bool m_isActive = false;

        /// <summary>
        /// Set true only by AfterPanelsSetUp; RunWhenSettingsUpdated does not rebuild the panels
        /// until it is true.
        /// </summary>
        private bool m_onCreateFinished = false;
        /// <summary>
        /// Set on the log-out worker thread and not cleared anywhere in this class; once true,
        /// OnMenuItemSelected refuses every menu action with a toast.
        /// </summary>
        private bool m_logOutInProgress = false;

        /// <summary>
        /// Its Height is read in AddButtons to size the panel layout, and a view reports a height
        /// of zero until it has been laid out; OnResume reaches AddButtons only through a delayed
        /// Pause call, not directly.
        /// </summary>
        private ImageView m_logoView;

        /// <summary>
        /// Container the panels are drawn into; AddFeedbackTextView empties it so that log-out
        /// progress can be shown there instead.
        /// </summary>
        private RelativeLayout m_buttonsRelativeLayout;
        /// <summary>
        /// Current panel set; AddButtons replaces it on every rebuild, and both AddButtons and
        /// OnDestroy dispose it before dropping the reference.
        /// </summary>
        private PanelLayout m_pLayout;

        /// <summary>
        /// Kept from OnCreateOptionsMenu so OnMenuOpened can refresh its title each time the menu
        /// opens; it is null until the menu has been created.
        /// </summary>
        private IMenuItem m_recorderMenuItem;

        /// <summary>
        /// Request code of the last permission-guarded test action, read by RationaleOKClick to
        /// retry that action; TestAudioRecorder assigns it before its permission check.
        /// </summary>
        private int m_lastClickedPermission;
        /// <summary>
        /// Request codes passed to PermissionManager.CheckPermission and dispatched on by
        /// RetryAction, each mapping to one test action.
        /// </summary>
        private const int CAMERA_PERM_REQUEST = 101;
        private const int AUDIO_PERM_REQUEST = 102;
        private const int VIDEO_PERM_REQUEST = 103;

        /// <summary>
        /// Held for the whole of AddButtons, which is reached both from Pause callbacks and from
        /// code running on the UI thread, so that two rebuilds never dispose and recreate m_pLayout
        /// at the same time.
        /// </summary>
        private object m_syncObject = new Object();

        /// <summary>
        /// Temporary spinner used only to measure a spinner's rendered height; it is non-null only
        /// between GetSpinnerHeight and ReadSpinnerHeight.
        /// </summary>
        private Spinner m_testSpinner = null;
        /// <summary>
        /// Pop-up shown by PopupTest, kept in this field so that PopUpClick can dismiss it.
        /// </summary>
        private PopupWindow m_popUp;

        /// <summary>
        /// Reset chosen from the menu while the AdminCode screen is open; OnActivityResult acts on
        /// it after an Ok result and then sets it back to NotSet.
        /// </summary>
        private ResetMenuOptions m_resetOption = ResetMenuOptions.NotSet;

        /// <summary>
        /// System database file path captured in ResetSystemDB before the log-out worker runs;
        /// bw_doSystemDBReset deletes this file once log-out completes.
        /// </summary>
        private string m_sysDbPath;

        /// <summary>
        /// Reset actions gated by the AdminCode screen; NotSet means no reset is pending, and no
        /// case in OnActivityResult's switch matches it.
        /// </summary>
        public enum ResetMenuOptions { Complete, SysDB, CompanyDB, Jobs, Templates, Settings, NotSet, CheckOldAttachments }

        // NUM JOBS
        private int m_noUnreadMessages = -1;
        /// <summary>
        /// Together with m_noUnreadMessages, holds the last counts shown on the Jobs and Messages
        /// panels, starting at -1. The update methods compare fresh counts against these so that
        /// the panels are only rebuilt when a number changes.
        /// </summary>
        private int m_noJobs = -1;

        /// <summary>
        /// Partial wake lock stored in the app-wide ActivityCache rather than in this instance, so
        /// a recreated StartScreen finds the existing lock and does not acquire a second one.
        /// </summary>
        public static PowerManager.WakeLock WakeLock
        {
            get { return AppStorage.GetAppStorageInstance().ActivityCache.WakeLock; }
            set { AppStorage.GetAppStorageInstance().ActivityCache.WakeLock = value; }
        }

        /// <summary>
        /// Sets up the screen once per instance. Any exception is reported through AlertHandler and
        /// shown as a toast, which can leave the screen only partly built.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);

                // A partial wake lock keeps the CPU running while the screen is off; this one is
                // created and acquired only when no lock is held yet.
                if (WakeLock == null)
                {
                    WakeLock = ((PowerManager)GetSystemService(PowerService)).NewWakeLock(WakeLockFlags.Partial, "ConnectWakeLock");
                    WakeLock.Acquire();
                }

                AppStatusManager.SaveLogOutReason(LogOutReason.UserChoice);

                SetContentView(Resource.Layout.StartScreen);

                // get the ui
                m_logoView = FindViewById<ImageView>(Resource.Id.companyLogoImage);

                // AddButtons later sizes the panel layout from this view's height, so the logo has
                // to be in place before any panels are built.
                DisplayCompanyLogo();

                m_relativeLayout = FindViewById<RelativeLayout>(Resource.Id.startScreenRelativeLayout);
                m_buttonsRelativeLayout = FindViewById<RelativeLayout>(Resource.Id.startScreenButtonsRelativeLayout);

                // The beta label appears only in beta builds, and only until the user hides it
                // with a long press, which sets HideBetaLabel in the shared ActivityCache.
                if (TSetupBase.GeneralInfo.IsBetaVersion && !AppStorage.GetAppStorageInstance().ActivityCache.HideBetaLabel)
                {
                    m_betaLabelTextView = new TextView(this);
                    m_betaLabelTextView.SetText("BETA Version", TextView.BufferType.Normal);
                    m_betaLabelTextView.SetTextSize(Android.Util.ComplexUnitType.Sp, 30);
                    m_betaLabelTextView.SetTextColor(Color.Red);
                    m_betaLabelTextView.Gravity = GravityFlags.Center;
                    m_betaLabelTextView.LongClick += textView_LongClick;
                    m_relativeLayout.AddView(m_betaLabelTextView);
                }

                // Demo users see the help page automatically only the first time; the flag is set
                // straight after so later creations skip it, while the Demo panel still opens the
                // page on demand.
                if (TSetupBase.User.IsDemo && !AppStorage.GetAppStorageInstance().HasHelpActivityBeenDisplayed)
                {
                    ShowDemoHelp();
                    AppStorage.GetAppStorageInstance().HasHelpActivityBeenDisplayed = true;
                }
                // If crash dumps are waiting, AddCrashDumpDetails is started on top of this
                // screen.
                ProcessCrashDumps();

                // Subscribes to static refresh events. OnDestroy must unsubscribe them, because a
                // static event keeps a reference to this activity for as long as the handler stays
                // attached.
                AssignIconNoEventHandlers();
                UpgradeRequestManager.DisplayUpgradeWarningIfRequired(this);

                // Only warns with a toast; access to jobs is not blocked when company databases
                // are missing.
                CheckCompanyDBStatus();
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(6338, "A problem occurred in OnCreate in the StartScreen.", e, Aldator.Connect.Common.TRedistributableAlertType.EAlertSeverity.MEDIUM);
                
                Toast.MakeText(this, "A problem occurred setting the screen up. Please contact support", ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Back sends the whole task to the background instead of finishing this screen.
        /// </summary>
        public override void OnBackPressed()
        {
            Log.WriteLog("OnBackPressed from StartScreen", ELogType.VERBOSE);
            MoveTaskToBack(true);
        }

        private void upgradeClicked(object sender, EventArgs e)
        {
            ShowGooglePlayListing();
        }

        private void QueryPragmas()
        {
            string query = "PRAGMA journal_mode";

            string system = (string)DatabaseSQLite.ExecuteScalar(TSetupBase.Database.SystemDatabase.ConnectionString, query);
            string company = (string)DatabaseSQLite.ExecuteScalar(TSetupBase.Database.CompanyDatabases.CompanyDBConnectionString(TSetupBase.User.CompanyID), query);

            string feedBack = "Pragmas: " + system + " " + company;

            Log.WriteLog(feedBack, ELogType.INFO);

            Toast.MakeText(this, feedBack, ToastLength.Long).Show();
        }

        /// <summary>
        /// Runs two independent checks. If the company databases were never downloaded since the
        /// last sysdir reset, it shows a toast and stops. Otherwise it counts databases still
        /// listed as not downloaded and shows a toast when there is at least one; a null list is
        /// treated like an empty one.
        /// </summary>
        private void CheckCompanyDBStatus()
        {
            if (!TDatabasesBase.TCompanyDatabases.HaveCompanyDBsBeenDownloadedAfterSysdirReset())
            {
                Log.WriteLog("Company db file ids not present", ELogType.INFO);

                Toast.MakeText(this, "The company databases have not been downloaded, you may not be able to complete some jobs. Please contact support if this problem persists", ToastLength.Long).Show();
                return;
            }

            TDatabasesBase.TCompanyDatabases.TCompanyDatatableDescriptionList descriptionList = TDatabasesBase.TCompanyDatabases.GetNotDownloadedCompanyDatabases();

            if (descriptionList != null && descriptionList.Count > 0)
            {
                Log.WriteLog(descriptionList.Count.ToString() + " company databases are missing", ELogType.INFO);

                Toast.MakeText(this, "Some company databases are missing, you may not be able to complete some jobs. Please contact support if this problem persists", ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Rebuilds the panels from scratch. The old PanelLayout is disposed and a full garbage
        /// collection with pending finalizers is forced before the new layout is created. The new
        /// layout is given the logo height minus 50, so a 300-pixel logo gives 250. Exceptions are
        /// reported and swallowed, which leaves whatever is already on screen.
        /// </summary>
        private void AddButtons()
        {
            lock (m_syncObject)
            {
                try
                {
                    if (m_pLayout != null)
                    {
                        m_pLayout.Dispose();
                        m_pLayout = null;

                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }

                    m_pLayout = new PanelLayout(this, m_relativeLayout, m_buttonsRelativeLayout, m_logoView.Height - 50, true, this, "start");
                    m_pLayout.Panels = GetPanels();
                    m_pLayout.Go();
                }
                catch (Exception e)
                {
                    AlertHandler.SendAlert(6402, "A problem occurred adding the buttons to the start screen.", e, Aldator.Connect.Common.TRedistributableAlertType.EAlertSeverity.MEDIUM);
                }
            }
        }

        /// <summary>
        /// Builds the panel list in display order. The doze prompt and update prompt come first,
        /// then Jobs and Messages. After those come the optional Daily Records, Stock, One Office
        /// Stock, Protection and Document Library panels, then Log out, and Demo last for demo
        /// users. Jobs, Messages and Log out are always present. As a side effect it refreshes
        /// m_noJobs and m_noUnreadMessages.
        /// </summary>
        private List<StartPanel> GetPanels()
        {
            List<StartPanel> panels = new List<StartPanel>();

            // The doze panel appears only when the app is reported as not on the whitelist; every
            // other status adds nothing.
            if (DozeSupport.GetWhiteListStatus() == DozeWhitelistStatus.notonwhitelist)
            {
                panels.Add(new StartPanel("System setting change required", Resource.Drawable.greenappiconround, doze_Click, "doze"));
            }

            // The update panel needs both the newer-version flag and Google Play services, since
            // tapping it opens the Play listing.
            if (LatestVersionChecker.ShowUpdatePrompt() && IsGooglePlayPresent())
            {
                panels.Add(new StartPanel("New version available", Resource.Drawable.greenappiconround, upgrade_Click, "upgrade"));
            }

            string jobsTitle = JobNameManager.PluralName;

            // A count of 0 or -1 (counts switched off) leaves the plain title; with a plural name
            // of "Jobs", a count of 3 gives "Jobs (3)".
            m_noJobs = GetNoOfJobsToPutOnDisplay();
            
            if (m_noJobs > 0)
            {
                jobsTitle += " (" + m_noJobs.ToString() + ")";
            }

            panels.Add(new StartPanel(jobsTitle, Resource.Drawable.greenappicon, jobs_Click, "jobs"));

            // The same rule applies to messages: only a positive unread count is appended, so 2
            // unread messages give "Messages (2)".
            m_noUnreadMessages = GetNoUnreadMessages();

            string messagesTitle = "Messages";

            if (m_noUnreadMessages > 0)
            {
                messagesTitle += " (" + m_noUnreadMessages.ToString() + ")";
            }

            panels.Add(new StartPanel(messagesTitle, Resource.Drawable.messagesicon, messages_Click, "messages"));

            if (TimesheetSettings.UseTimesheets)
            {
                panels.Add(new StartPanel("Daily Records", Resource.Drawable.dailyrecordsicon, dailyRecord_Click, "drecords"));
            }

            if (TStockManager.IsStockAvailable)
            {
                panels.Add(new StartPanel("Stock", Resource.Drawable.stockicon, stock_Click, "stock"));
            }

            if (OOStockHelpers.IsOOStockEnabled())
            {
                panels.Add(new StartPanel("One Office Stock", Resource.Drawable.oneofficestockicon, oneOfficeStock_Click, "oostock"));
            }

            if (TUserProtectionManager.TSettings.IsEnabled)
            {
                panels.Add(new StartPanel("Protection", Resource.Drawable.protectionicon, protection_Click, "protection"));
            }

            if (PortalComms.IsPortalSupported())
            {
                panels.Add(new StartPanel("Document Library", Resource.Drawable.documentlibraryicon, docPortal_click, "documentportal"));
            }

            panels.Add(new StartPanel("Log out", Resource.Drawable.minimalappiconround, logOut_Click, "logout"));

            if (TSetupBase.User.IsDemo)
            {
                panels.Add (new StartPanel("Demo", Resource.Drawable.demoicon, demoHelp_Click, "demo"));
            }

            return panels;
        }

        /// <summary>
        /// Skipped when the activity is finishing. LogoSupport is given the current orientation,
        /// the default display and a bundled drawable, and puts the logo into m_logoView.
        /// </summary>
        private void DisplayCompanyLogo()
        {
            if (!IsFinishing)
            {
                LogoSupport logoSupport = new LogoSupport(ViewSupport.GetOrientation(this), WindowManager.DefaultDisplay, this, Resource.Drawable.telelogowhitebkg);

                logoSupport.ShowLogo(m_logoView);
            }
        }


        /// <summary>
        /// Detaches the static refresh handlers and disposes the panels after base.OnDestroy; any
        /// failure is only logged.
        /// </summary>
        protected override void OnDestroy()
        {
            try
            {
                base.OnDestroy();

                UnassignMessageEventHandlers();

                if (m_pLayout != null)
                {
                    m_pLayout.Dispose();
                    m_pLayout = null;

                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }

            }
            catch (Exception e)
            {
                Log.WriteLog("An error occurred in OnDestroy in the StartScreen.", ELogType.ERROR);
                Log.WriteErrorLog(e);
            }
        }

        /// <summary>
        /// Handlers are attached once per instance in OnCreate and detached in OnDestroy. The two
        /// methods must stay paired, or a destroyed screen would keep receiving events and stay
        /// referenced.
        /// </summary>
        private void AssignIconNoEventHandlers()
        {
            JobListEventHandlers.RefreshJobList += new EventHandler(JobListEventHandlers_RefreshDiary);
            Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Admin.RefreshMessagesList += new EventHandler(Admin_RefreshMessagesList);
        }

        private void UnassignMessageEventHandlers()
        {
            JobListEventHandlers.RefreshJobList -= JobListEventHandlers_RefreshDiary;
            Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Admin.RefreshMessagesList -= Admin_RefreshMessagesList;
        }

        /// <summary>
        /// Events can arrive on any thread. The m_isActive check drops them while the screen is
        /// paused or before the panels are set up, and OnResume normally rebuilds the panels
        /// anyway.
        /// </summary>
        private void Admin_RefreshMessagesList(object sender, EventArgs e)
        {
            if (m_isActive)
            {
                UpdateNumberOfUnreadMessages();
            }
        }

        private void JobListEventHandlers_RefreshDiary(object sender, EventArgs e)
        {
            if (m_isActive)
            {
                UpdateNumberOfJobs();
            }
        }

        /// <summary>
        /// Runs on the UI thread. It reads the count and rebuilds only when the count is not -1 and
        /// differs from the last value shown: going from 4 to 5 triggers AddButtons, while 5 then 5
        /// does nothing. Because the rebuild goes through AddButtons and GetPanels, both counts are
        /// read again.
        /// </summary>
        private void UpdateNumberOfJobs()
        {
            ActivitySupport.RunOnActivityThread(this, () =>
                {
                    try
                    {
                        if (IsFinishing)
                        {
                            return;
                        }

                        int newNumberOfJobs = GetNoOfJobsToPutOnDisplay();

                        //If it's -1, there is no point redrawing all panels
                        if (newNumberOfJobs == -1)
                        {
                            return;
                        }

                        if (m_noJobs == -1 || m_noJobs != newNumberOfJobs)
                        {
                            if (newNumberOfJobs != -1)
                            {
                                m_noJobs = newNumberOfJobs;
                                AddButtons();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        AlertHandler.SendAlert(6032, "An error occurred updating the number of jobs on the start screen.", e, Aldator.Connect.Common.TRedistributableAlertType.EAlertSeverity.MEDIUM);
                    }
                });
        }

        /// <summary>
        /// Returns -1 if we are not supposed to be displaying number of Jobs to do
        /// </summary>
        internal static int GetNoOfJobsToPutOnDisplay()
        {
            // Internal and static so that other screens can share the count. With both settings at
            // their default of true, the mode is TodaysJobs and the count is the number of jobs on
            // the current date; AllJobs counts every job, and NoNumber returns -1.
            EJobIconNumberDisplayMode mode = GetJobNumberDisplayMode();

            if (mode == EJobIconNumberDisplayMode.NoNumber)
            {
                return -1;
            }

            int noOfJobs;

            if (mode == EJobIconNumberDisplayMode.AllJobs)
            {
                noOfJobs = JobList.GetNumberOfJobs();
            }
            else
            {
                noOfJobs = JobList.GetNumberOfJobsOnDate(TConverting.GetCurrentDT());
            }

            return noOfJobs;
        }

        /// <summary>
        /// Maps two boolean settings to a display mode. If DisplayNoJobsIconOnStartScreen is false,
        /// the result is NoNumber whatever the second setting says. Otherwise
        /// OnlyDisplayNoOfJobsTodayOnIconOnStartScreen chooses TodaysJobs when true or AllJobs when
        /// false. Both settings default to true, and if reading them throws, the mode stays
        /// TodaysJobs.
        /// </summary>
        private static EJobIconNumberDisplayMode GetJobNumberDisplayMode()
        {
            EJobIconNumberDisplayMode mode = EJobIconNumberDisplayMode.TodaysJobs;

            try
            {
                Settings settings = Settings.GetSettings("GetJobNumberDisplayMode");

                bool displayJobNumberSetting = settings.GetSettingValueBoolean("DisplayNoJobsIconOnStartScreen", true);

                if (!displayJobNumberSetting)
                {
                    mode = EJobIconNumberDisplayMode.NoNumber;
                }
                else
                {
                    bool displayOnlyTodaysJobsSetting = settings.GetSettingValueBoolean("OnlyDisplayNoOfJobsTodayOnIconOnStartScreen", true);

                    if (displayOnlyTodaysJobsSetting)
                    {
                        mode = EJobIconNumberDisplayMode.TodaysJobs;
                    }
                    else
                    {
                        mode = EJobIconNumberDisplayMode.AllJobs;
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("A problem occurred in GetJobNumberDisplayMode", ELogType.ERROR);
                Log.WriteErrorLog(e);
            }

            return mode;
        }

        /// <summary>
        /// Works like UpdateNumberOfJobs but has no -1 guard, since the count comes from a COUNT
        /// query; any change from the stored value rebuilds the panels.
        /// </summary>
        private void UpdateNumberOfUnreadMessages()
        {
            ActivitySupport.RunOnActivityThread(this, () =>
                {
                    try
                    {
                        if (IsFinishing)
                        {
                            return;
                        }

                        int newNumberOfUnreadMessages = GetNoUnreadMessages();

                        if (m_noUnreadMessages == -1 || m_noUnreadMessages != newNumberOfUnreadMessages)
                        {
                            m_noUnreadMessages = newNumberOfUnreadMessages;
                            AddButtons();
                        }
                    }
                    catch (Exception e)
                    {
                        AlertHandler.SendAlert(6033, "An error occurred updating the number of unread messages on the start screen.", e, Aldator.Connect.Common.TRedistributableAlertType.EAlertSeverity.MEDIUM);
                    }
                });
        }

        /// <summary>
        /// Counts rows in the system database's messages table whose messagetype equals the enum
        /// name of ReceivedNew, and returns the count as an int.
        /// </summary>
        private int GetNoUnreadMessages()
        {
            string query = "SELECT COUNT(*) FROM messages WHERE messagetype = '" + Aldator.Connect.Common.UserMessages.EMessageType.ReceivedNew.ToString() + "'";
            return DatabaseSQLite.ExecuteScalarInt(TSetupBase.Database.SystemDatabase.ConnectionString, query);
        }

        /// <summary>
        /// Clearing m_isActive makes the refresh handlers ignore events until AfterPanelsSetUp sets
        /// it again.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();

            m_isActive = false;
        }

        /// <summary>
        /// On resume, either a pending forced log-off is carried out or the panels are rebuilt.
        /// When no spinner height is stored yet, a spinner is measured first, which delays the
        /// rebuild until ReadSpinnerHeight runs. Otherwise AddButtons is queued through Pause with
        /// a delay of 100.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            if (AppStorage.GetAppStorageInstance().ForceLogOffCalled)
            {
                // RunLogOutCode sees ForceLogOffCalled and goes straight to RestartLogInActivity
                // instead of starting a log-out worker.
                new Aldator.Common.Pause(500, RunLogOutCode, this).PauseOnAnotherThread();
            }
            else
            {
                long spinnerHeight = BaseTemplateForm.GetStoredSpinnerHeight(this);
                // A value of -1 means no height has been stored yet.
                if (spinnerHeight == -1)
                {
                    GetSpinnerHeight();
                }
                else
                {
                    new Aldator.Common.Pause(100, AddButtons, this).PauseOnAnotherThread();
                }
            }
        }

        private void JobColourTest()
        {
            try
            {
                string ids = "";

                if (JobList.JobDetails != null)
                {
                    foreach (JobDetails job in JobList.JobDetails)
                    {
                        ids += job.JobID.ToString() + "," + job.BackColourHex + Environment.NewLine;
                    }
                }
            }
            catch (Exception)
            {
                    
            }
        }

        /// <summary>
        /// Adds an invisible two-item spinner, bordered like the form spinners, below portalLayout
        /// so that Android lays it out and gives it a real height. Invisible, unlike Gone, still
        /// takes part in layout. ReadSpinnerHeight runs after a Pause of 500 to read the measured
        /// value.
        /// </summary>
        private void GetSpinnerHeight()
        {
            try
            {
                m_testSpinner = new Spinner(this);
                RelativeLayout.LayoutParams relativeParams = new RelativeLayout.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                relativeParams.AddRule(LayoutRules.Below, Resource.Id.portalLayout);

                m_testSpinner.LayoutParameters = relativeParams;

                List<string> items = new List<string> ();
                items.Add("Test");
                items.Add("Test Again");

                ConnectArrayAdapter adapter = new ConnectArrayAdapter(this, m_testSpinner, items);
                m_testSpinner.Adapter = adapter;

                ViewSupport.AddBorderToView(m_testSpinner, this);

                m_testSpinner.Visibility = ViewStates.Invisible;

                m_relativeLayout.AddView(m_testSpinner);

                new Aldator.Common.Pause(500, ReadSpinnerHeight, this).PauseOnAnotherThread();
            }
            catch (Exception e)
            {
                Aldator.Connect.Common.AlertHandler.SendAlert(6888, "A problem occurred in StartScreen.GetSpinnerHeight", e, Aldator.Connect.Common.TRedistributableAlertType.EAlertSeverity.MEDIUM);
            }
        }

        /// <summary>
        /// Stores 90% of the measured spinner height under EditText.Height in the default shared
        /// preferences. For example, 60 pixels gives 54, and 61 also gives 54 because the cast
        /// truncates 54.9. The measuring spinner is then removed and AddButtons is queued; that
        /// last step also happens when no spinner exists.
        /// </summary>
        private void ReadSpinnerHeight()
        {
            try
            {
                if (m_testSpinner != null)
                {
                    int spinnerHeight = (int)(m_testSpinner.Height * 0.9);
                    ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(ApplicationContext);
                    ISharedPreferencesEditor editor = prefs.Edit();
                    editor.PutInt("EditText.Height", spinnerHeight);
                    editor.Commit();

                    m_relativeLayout.RemoveView(m_testSpinner);
                    m_testSpinner = null;
                }

                new Aldator.Common.Pause(100, AddButtons, this).PauseOnAnotherThread();
            }
            catch (Exception e)
            {
                Aldator.Connect.Common.AlertHandler.SendAlert(6889, "A problem occurred in ReadSpinnerHeight", e, Aldator.Connect.Common.TRedistributableAlertType.EAlertSeverity.MEDIUM);
            }
        }

        /// <summary>
        /// Override of the base forced log-off hook; it goes straight back to the log-in screen.
        /// </summary>
        protected override void ProcessForceLogOffFinished()
        {
            RestartLogInActivity(this);
        }

        /// <summary>
        /// Starts AddCrashDumpDetails only when SendAndroidLog reports dumps to process; this
        /// screen stays beneath it.
        /// </summary>
        private void ProcessCrashDumps()
        {
            if (SendAndroidLog.AreThereCrashDumpsToProcess())
            {
                Intent writeDetailsIntent = new Intent();

                writeDetailsIntent.SetClass(this, typeof(AddCrashDumpDetails));

                this.StartActivity(writeDetailsIntent);
            }
        }

        /// <summary>
        /// A long press on the beta label asks for confirmation, and only the Yes answer hides it.
        /// </summary>
        private void textView_LongClick(object sender, View.LongClickEventArgs e)
        {
            AndroidDialogBox.ShowDialogBox(this, "Remove Beta Label", "Do you wish to hide the beta label?", "Yes", "No", UserChoseToHideBetaLabel);
        }

        /// <summary>
        /// Removes the label from the root layout and records the choice in ActivityCache, so
        /// OnCreate does not add it again. Nothing happens if no label was created or the root
        /// layout is not found.
        /// </summary>
        private void UserChoseToHideBetaLabel(object sender, Android.Content.DialogClickEventArgs e)
        {
            if (m_betaLabelTextView != null)
            {
                RelativeLayout parent = (RelativeLayout)this.FindViewById<RelativeLayout>(Resource.Id.startScreenRelativeLayout);

                if (parent != null)
                {
                    parent.RemoveView(m_betaLabelTextView);
                    AppStorage.GetAppStorageInstance().ActivityCache.HideBetaLabel = true;
                }
            }
        }

        /// <summary>
        /// True only when GoogleApiAvailability reports Success; any other ConnectionResult counts
        /// as Play services being absent.
        /// </summary>
        private bool IsGooglePlayPresent()
        {
            return Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this) == Android.Gms.Common.ConnectionResult.Success;
        }

        /// <summary>
        /// The break recorder title depends on the current state, so it is refreshed every time the
        /// menu opens rather than only when the menu is created. Exceptions are reported, and the
        /// method then returns false.
        /// </summary>
        public override bool OnMenuOpened(int featureId, IMenu menu)
        {
            try
            {
                if (m_recorderMenuItem != null && ExtraTravelEventsManager.RecordBreaks)
                {
                    SetRecorderMenuItemText();
                }

                return base.OnMenuOpened(featureId, menu);
            }
            catch (Exception e)
            {
                Aldator.Connect.Common.AlertHandler.SendAlert(6900, "A problem occurred in StartScreen.OnMenuOpened", e, Aldator.Connect.Common.TRedistributableAlertType.EAlertSeverity.MEDIUM);
                return false;
            }
        }

        private void SetRecorderMenuItemText()
        {
            m_recorderMenuItem.SetTitle(ExtraTravelEventsManager.GetBreakMenuText());
        }   

        /// <summary>
        /// Inflates the menu and hides items whose features are unavailable. These are Arrive Home,
        /// the Google Play item and the break recorder. Shake calibration is also hidden unless
        /// both panic and acceleration are on. Beta builds add a Test submenu. Failures are
        /// reported, and the base result is still returned, so the menu can appear partly set up.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                MenuInflater.Inflate(Resource.Menu.Main, menu);

                if (!TravelHomeManager.IsAvailable())
                {
                    menu.FindItem(Resource.Id.itMnuArriveHome).SetVisible(false);
                }

                if (!IsGooglePlayPresent())
                {
                    menu.FindItem(Resource.Id.startScreenMenuItemGooglePlay).SetVisible(false);
                }

                m_recorderMenuItem = menu.FindItem(Resource.Id.itMnuRecorder);

                if (!ExtraTravelEventsManager.RecordBreaks)
                {
                    m_recorderMenuItem.SetVisible(false);
                }

                if (!PanicManager.IsPanicEnabled() ||  !PanicService.IsAccelerationTurnedOn())
                {
                    menu.FindItem(Resource.Id.itMnuCalibrateShaking).SetVisible(false);
                }

                if (TSetupBase.GeneralInfo.IsBetaVersion)
                {
                    AddTestMenuItems(menu);    
                }

                //Hide Activities Menu Option if not using them
                //Hide menu if no activities

                ManageNewJobActivitiesMenus(menu);

                // Job menu titles use the configurable job name, for example "Verify Jobs".
                menu.FindItem(Resource.Id.itMnuResetJobs).SetTitle(JobNameManager.PluralName);
                menu.FindItem(Resource.Id.itMnuCheckJobs).SetTitle("Verify " + JobNameManager.PluralName);
            }
            catch (Exception e)
            {
                Aldator.Connect.Common.AlertHandler.SendAlert(6552, "A problem occurred in StartScreen.OnCreateOptionsMenu", e, Aldator.Connect.Common.TRedistributableAlertType.EAlertSeverity.MEDIUM);
            }

            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// These items are added by title only, without resource ids, so selecting one reaches the
        /// default branch of OnMenuItemSelected, where TestMenuItemClicked matches it by its title.
        /// </summary>
        private void AddTestMenuItems(IMenu menu)
        {
            ISubMenu testMenu = menu.AddSubMenu("Test");

            testMenu.Add("Display");
            testMenu.Add("Query Pragmas");
        }

        /// <summary>
        /// The parent Jobs menu is hidden only when both of its entries are hidden. Activities is
        /// hidden when activities are not used, and New Job is hidden when no handheld-created job
        /// templates exist. When New Job stays visible, its title uses the singular job name.
        /// </summary>
        private void ManageNewJobActivitiesMenus(IMenu menu)
        {
            bool hideActivitiesMenu = false;
            bool hideNewJobMenu = false;

            /*
             * We need to determine at run time whether to display "New Job" or if to display "Activities"
             * */

            if (!ActivitiesManager.UseActivities())
            {
                menu.FindItem(Resource.Id.itMnuActivities).SetVisible(false);
                hideActivitiesMenu = true;
            }

            if (!TemplateList.AreThereHHCreatedJobCertTemplates())
            {
                menu.FindItem(Resource.Id.itMnuNewJob).SetVisible(false);
                hideNewJobMenu = true;
            }
            else
            {
                menu.FindItem(Resource.Id.itMnuNewJob).SetTitle("New " + JobNameManager.SingularName);
            }

            if (hideActivitiesMenu && hideNewJobMenu)
            {
                menu.FindItem(Resource.Id.itMnuJobs).SetVisible(false);
            }
        }

        /// <summary>
        /// While log-out runs, every selection is refused with a toast. Submenu parents fall
        /// through to the base class so Android can open the submenu. Any item not matched by
        /// resource id is passed to TestMenuItemClicked by its title.
        /// </summary>
        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            if (m_logOutInProgress)
            {
                Toast.MakeText(this, "Connect is logging out - cannot use the menu", ToastLength.Long).Show();

                return base.OnMenuItemSelected(featureId, item);
            }

            if (item.HasSubMenu)
            {
                return base.OnMenuItemSelected(featureId, item);
            }

            switch (item.ItemId)
            {
                case Resource.Id.itMnuRecorder:
                    ExtraTravelEventsManager.ToggleBreakClicked(this, null);
                    break;

                case Resource.Id.itMnuConRef:
					GetServerStatus();
                    break;

                case Resource.Id.itMnuHelp:
                    ShowAboutActivity();
                    break;

                case Resource.Id.itMnuReset:
                    Reset();
                    break;

                case Resource.Id.itMnuQueries:
                    new Connect.Common.Support.SendDatabaseToServer().SendDBToServer(false, true, true, true);
                    break;

                case Resource.Id.subMnuViewStatus:
                    ViewSystemStatus();
                    break;

                case Resource.Id.subMnuEventsLog:
                    ViewEventsLog();
                    break;

                case Resource.Id.itMnuLog:
                    new SendLogManager().SendLog(true);
                    break;

                case Resource.Id.subMnuAndroidLog:
                    CrashDumpManager.ReadAndSendAndroidLog(AndroidLogReason.UserChoseToSendLog, true);
                    break;

                case Resource.Id.startScreenMenuItemGooglePlay:
                    ShowGooglePlayListing();
                    break;

                // Resetting jobs is refused while the sync thread is running, and in that case the
                // admin-code step is not started.
                case Resource.Id.itMnuResetJobs:
                    if (BaseHttpFuncs.IsSyncThreadRunning())
                    {
                        MessageBox.Show("Cannot reset jobs now, Connect is Synchronising.", "Cannot reset now");
                    }
                    else
                    {
                        ResetJobs();
                    }
                    break;

                case Resource.Id.subMnuReset:
                    ResetSettings();
                    break;

                case Resource.Id.mniAllDBs:
                    ResetSystemDB();
                    break;

                case Resource.Id.mniCompanyDBs:
                    ResetCompanyDBs();
                    break;

                case Resource.Id.subMnuResetTemplates:
                    ResetTemplates();
                    break;

                case Resource.Id.itMnuCheckJobs:
                    VerifyJobs();
                    break;

                case Resource.Id.itMnuArriveHome:
                    ShowTravelHomeActivity();
                    break;

                case Resource.Id.itMnuCheckOldAttachments:
                    CheckForAttachments();
                    break;

                case Resource.Id.itmnSync:
                    this.Sync();
                    break;
                
                //For new jobs/activities processing on the same screen
                case Resource.Id.itMnuNewJob:
                    NewJob();
                    break;

                case Resource.Id.itMnuActivities:
                    ShowActivities();
                    break;

                case Resource.Id.itMnuAdminDelete:
                    ResetData();
                    break;

                case Resource.Id.itMnuLockScreen:
                    LockScreen();
                    break;

                case Resource.Id.itMnuCalibrateShaking:
                    CalibrateShaking();
                    break;

                default:
                    TestMenuItemClicked(item.TitleFormatted.ToString());
                    break;
            }

            return base.OnMenuItemSelected(featureId, item);
        }

        /// <summary>
        /// Opens the app's store listing with a view intent, and only when Google Play services are
        /// present; a failure to start it is only logged.
        /// </summary>
        private void ShowGooglePlayListing()
        {
            try
            {
                if (IsGooglePlayPresent())
                {
                    Intent playIntent = new Intent(Intent.ActionView);
                    playIntent.SetData(Android.Net.Uri.Parse("market://details?id=com.aldator.connectmobile"));
                    StartActivity(playIntent);
                }
            }
            catch (Exception e)
            {
                Log.WriteErrorLog(e);
            }
        }

        /// <summary>
        /// Dispatches test actions on the exact title text; titles not listed here are ignored.
        /// </summary>
        private void TestMenuItemClicked(string menuText)
        {
            switch (menuText)
            {
                case "One Office Stock Notification":
                    TestOOStockNotification();
                break;

                case "Toggle Message Encoding Check":
                    ToggleEncodingCheck();
                break;

                case "Test Asset Mandatory Fields":
                    // Runs on its own thread so that SetupMandatoryFields does not block the UI
                    // thread.
                    Thread tsfHelperThread = new Thread(AssetDataManager.SetupMandatoryFields);
                    tsfHelperThread.Start();
                break;

                case "Test Barcode Scanner":
                    TestBarcode();
                break;

                case "Test Sketch":
                    TestSketch();
                break;

                case "Test Job Scheduling":
                    TestJobScheduling();
                break;

                case "Test Customer Look Up":
                    TestCustomerLookUp();
                break;

                case "Test Create Daily Check":
                    CheckJobManager.AddDailyCheckToDatabase();
                break;

                case "Test Audio Recorder":
                    TestAudioRecorder();
                break;

                case "Test Video Recorder":
                    TestVideoRecorder();
                break;

                case "Test Force Log Off":
                    TestForceLogOff();
                break;

                case "Test Update Tasks":
                    TestUpdateTasks();
                break;

                case "Test Map Search":
                    TestMapSearch();
                break;

                case "Test Grid Layout":
                    TestGridLayout();
                break;

                case "Panic":
                    TestPanic();
                break;

                case "Test Job Costing":
                    TestJobCosting();
                break;

                case "Log Open Files":
                    LogOpenFiles();
                break;

                case "Test Log Browser":
                    TestLogBrowser();
                break;

                case "Is Check Idle State On":
                    IsCheckIdleStateOn();
                break;

                case "Reload Entire Cache":
                    ReloadEntireCache();
                break;

                case "Pop up":
                    PopupTest();
                break;

                case "Force Crash":
                    ForceCrash();
                break;

                case "Query Pragmas":
                    QueryPragmas();
                break;

                case "Display":
                    Intent intent = new Intent(this, typeof(DisplayActivity));
                    this.StartActivity(intent);
                break;

                case "Download One Office DB":
                    OOStockHelpers.SetUpData(true);
                break;
            }
        }

        private void TestOOStockNotification()
        {
            OOStockHelpers.ShowStockNotification();
        }

        private void ReloadEntireCache()
        {
            Log.WriteLog("ReloadEntireCache called from StartScreen", ELogType.INFO);

            DataCacheManager.ReloadEntireCache(this);
        }

        /// <summary>
        /// Flips the static IgnoreEncodingCheck flag and reports the new state in a toast.
        /// </summary>
        private void ToggleEncodingCheck()
        {
            BaseHttpFuncs.IgnoreEncodingCheck = !BaseHttpFuncs.IgnoreEncodingCheck;

            string message;

            if (BaseHttpFuncs.IgnoreEncodingCheck)
            {
                message = "Encoding check is off. The check will turn on again after a device restart.";
            }
            else
            {
                message = "Encoding check is on";
            }

            Toast.MakeText(this, message, ToastLength.Long).Show();
        }

        /// <summary>
        /// Shows the checkidlestate value twice so the two sources can be compared: once from the
        /// settings store and once from shared preferences under setting.checkidlestate. The second
        /// toast shows "not found" when that preference is missing.
        /// </summary>
        private void IsCheckIdleStateOn()
        {
            Settings setting = Settings.GetSettings("IsCheckIdleStateOn");
            Toast.MakeText(this, "Setting: " + setting.GetSetting("checkidlestate").SettingValue, ToastLength.Short).Show();

            string value = AppStorage.GetAppStorageInstance().SharedPreferencesManager.GetString("setting.checkidlestate", "not found");
            Toast.MakeText(this, "Registry: " + value, ToastLength.Short).Show();
        }

        private void TestLogBrowser()
        {
            try
            {
                string[] projection = new string[] { "title", "url" };
                string selection = "bookmark = 0";

                ICursor cur = ContentResolver.Query(Android.Provider.Browser.BookmarksUri, projection, selection, null, null);

                cur.MoveToFirst();
                if (cur.MoveToFirst() && cur.Count > 0)
                {
                    bool processing = true;

                    while (cur.IsAfterLast == false && processing)
                    {
                        string title = cur.GetString(cur.GetColumnIndex("title"));
                        string webUrl = cur.GetString(cur.GetColumnIndex("url"));
                        cur.MoveToNext();
                    }
                }
            }
            catch (Exception e)
            {
                Aldator.Connect.Common.AlertHandler.SendAlert(6604, "A problem occurred logging the web pages", e, Aldator.Connect.Common.TRedistributableAlertType.EAlertSeverity.MEDIUM);
            }
        }

        /// <summary>
        /// Throws from the menu handler; neither TestMenuItemClicked nor OnMenuItemSelected catches
        /// the exception, so it propagates out of the Android callback.
        /// </summary>
        private void ForceCrash()
        {
            throw new Exception("Force Crash");
        }

        /// <summary>
        /// Builds a vertical layout with a greeting and an OK button and shows it in a PopupWindow.
        /// The window's top-left corner is placed at the logo's on-screen position taken from
        /// GetLocationOnScreen.
        /// </summary>
        private void PopupTest()
        {
            ImageView logo = FindViewById<ImageView>(Resource.Id.companyLogoImage);

            LinearLayout popUpLayout = new LinearLayout(this);
            popUpLayout.SetBackgroundColor(Android.Graphics.Color.White);
            popUpLayout.Orientation = Orientation.Vertical;
            popUpLayout.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

            TextView helloText = new TextView(this);
            helloText.SetTextSize(Android.Util.ComplexUnitType.Sp, 20);
            helloText.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            helloText.SetText("Hello!", TextView.BufferType.Normal);

            Button okButton = new Button(this);
            okButton.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            okButton.SetText("OK", TextView.BufferType.Normal);
            okButton.Click += PopUpClick;

            popUpLayout.AddView(helloText);
            popUpLayout.AddView(okButton);

            ViewSupport.AddBorderToView(popUpLayout, this);

            int[] locationArray = new int[2];
            logo.GetLocationOnScreen(locationArray);

            m_popUp = new PopupWindow(popUpLayout, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

            // Present it
            m_popUp.ContentView = popUpLayout;
            m_popUp.ShowAtLocation(logo, GravityFlags.NoGravity, locationArray[0], locationArray[1]);
        }

        private void PopUpClick(object sender, EventArgs e)
        {
            m_popUp.Dismiss();
        }

        private void TestMapSearch()
        {
            Intent mapSearchIntent = new Intent();

            mapSearchIntent.SetClass(this, typeof(MapCustomerSearch));
            this.StartActivity(mapSearchIntent);
        }

        private void TestJobCosting()
        {
            Aldator.ConnectMobile4.Support.TestJobCosting.RunTest();
        }

        private void TestPanic()
        {
            Intent panicIntent = new Intent();

            panicIntent.SetClass(this, typeof(PanicActivity));
            this.StartActivity(panicIntent);
        }

        private void TestGridLayout()
        {
            Intent createDiaryJobIntent = new Intent();

            createDiaryJobIntent.SetClass(this, typeof(TestGridLayout));
            this.StartActivity(createDiaryJobIntent);
        }

        private void LogOpenFiles()
        {
            Aldator.ConnectMobile4.Support.LogOpenFiles.Run(this);
        }

        /// <summary>
        /// Deletes every file in FilesFolder whose name ends in .adb, ignoring case, since the last
        /// four characters are lowered first; for example "/files/result.ADB" matches. The length
        /// check keeps Substring from failing on names too short to hold the extension.
        /// </summary>
        public static void ClearExistingResults()
        {
            String[] filenames = Directory.GetFiles(TSetupBase.Dirs.FilesFolder);

            foreach (string filename in filenames)
            {
                if (filename.Length > 4 && filename.Substring(filename.Length - 4).ToLower() == ".adb")
                {
                    File.Delete(filename);
                }
            }
        }

        /// <summary>
        /// Requests a force log-off through AppStorage with the Test reason.
        /// </summary>
        private void TestForceLogOff()
        {
            AppStorage.GetAppStorageInstance().CallForceLogOff(AppStorage.ForceLogOffReason.Test, "Test force log off");
        }

        /// <summary>
        /// Runs UpdateTasks on a new thread with the progress display switched off.
        /// </summary>
        private void TestUpdateTasks()
        {
            DataRefreshingRoutines dataRefresher = new DataRefreshingRoutines();
            dataRefresher.DisplayUpdating = false;
            new Thread(dataRefresher.UpdateTasks).Start();
        }

        /// <summary>
        /// Records its request code first so that a rationale retry comes back here; RecordAudio
        /// opens only when CheckPermission returns true.
        /// </summary>
        private void TestAudioRecorder()
        {
            this.m_lastClickedPermission = AUDIO_PERM_REQUEST;
            if (PermissionManager.CheckPermission(this, Android.Manifest.Permission.RecordAudio, AUDIO_PERM_REQUEST))
            {
                Intent intent = new Intent();
                intent.SetClass(this, typeof(RecordAudio));
                this.StartActivity(intent);
            }
        }

        /// <summary>
        /// Only shows a toast, although RetryAction still routes VIDEO_PERM_REQUEST here.
        /// </summary>
        private void TestVideoRecorder()
        {
            Toast.MakeText(this, "No longer available from this menu", ToastLength.Long).Show();
        }

        /// <summary>
        /// Stops the panic service before calibration and passes startserviceatend=true in the
        /// extras for CalibrateShaking.
        /// </summary>
        private void CalibrateShaking()
        {
            PanicManager.StopPanicService();

            Bundle extras = new Bundle();
            extras.PutBoolean("startserviceatend", true);

            Intent intent = new Intent();

            intent.PutExtras(extras);

            intent.SetClass(this, typeof(CalibrateShaking));
            this.StartActivity(intent);
        }

        private void LockScreen()
        {
            Intent lockScreenIntent = new Intent();
            lockScreenIntent.SetClass(this, typeof(LockScreen));
            this.StartActivity(lockScreenIntent);
        }

        /// <summary>
        /// Refuses to start when a data refresh thread already exists. Otherwise it starts a
        /// manual, visible data refresh with IgnoreFirstRun set. Its Sync flag follows whether new
        /// stock and data transfer is enabled.
        /// </summary>
        private void ResetData()
        {
            try
            {
                if (DataRefreshingRoutines.DataRefreshingThread != null)
                {
                    Toast.MakeText(this, "Connect Mobile is already resetting the data", ToastLength.Long).Show();
                    return;
                }

                DataRefreshingRoutines dataRefresher = new DataRefreshingRoutines();
                dataRefresher.DisplayUpdating = true;
                dataRefresher.UserManuallyResetData = true;

                dataRefresher.Sync = TSetupBase.IsNewStockAndDataTransferEnabled();
                dataRefresher.IgnoreFirstRun = true;

                dataRefresher.Go();
            }
            catch (Exception e)
            {
                Aldator.Connect.Common.AlertHandler.SendAlert(6215, "A problem occurred sending the data op queries from the start screen", e, Aldator.Connect.Common.TRedistributableAlertType.EAlertSeverity.MEDIUM);
            }
        }

        private void TestCustomerLookUp()
        {
            Intent customerLookUpIntent = new Intent();

            customerLookUpIntent.SetClass(this, typeof(CustomerLookUpActivity));
            this.StartActivity(customerLookUpIntent);
        }

        /// <summary>
        /// Opens the scheduler with a duration of 60 and a fixed job title as test input.
        /// </summary>
        private void TestJobScheduling()
        {
            Intent jobPickerIntent = new Intent();

            Bundle bundle = new Bundle();

            bundle.PutInt("duration", 60);
            bundle.PutString("jobtitle", "Made up job");

            jobPickerIntent.PutExtras(bundle);

            jobPickerIntent.SetClass(this, typeof(JobSchedulingActivity));
            this.StartActivity(jobPickerIntent);
        }

        private void GetServerStatus()
        {
            DebugMethods.ViewSystemStatusInBrowser(this);
        }

        private void TestSketch()
        {
            Intent testSketchIntent = new Intent();

            testSketchIntent.SetClass(this, typeof(SketchActivity));
            this.StartActivity(testSketchIntent);
        }

        /// <summary>
        /// Starts the barcode activity for a result only when camera permission is granted;
        /// otherwise nothing starts here.
        /// </summary>
        private void TestBarcode()
        {
            if (PermissionManager.CheckPermission((this), Android.Manifest.Permission.Camera, CAMERA_PERM_REQUEST))
            {
                Intent intent = new Intent();
                intent.SetClass(this, typeof(CameraBarcodeActivity));
                StartActivityForResult(intent, IntConstants.TEST_BARCODE_CODE);
            }
        }

        /// <summary>
        /// After OK is pressed on the rationale dialog, repeats the last recorded action so that
        /// its permission check runs again.
        /// </summary>
        public override void RationaleOKClick(object sender, EventArgs e)
        {
            base.RationaleOKClick(sender, e);

            RetryAction(this.m_lastClickedPermission);
        }

        /// <summary>
        /// Maps a permission request code back to the test action that asked for it; unknown codes
        /// do nothing.
        /// </summary>
        public override void RetryAction(int requestCode)
        {
            switch (requestCode)
            {
                case CAMERA_PERM_REQUEST:
                    this.TestBarcode();
                    break;

                case AUDIO_PERM_REQUEST:
                    this.TestAudioRecorder();
                    break;

                case VIDEO_PERM_REQUEST:
                    this.TestVideoRecorder();
                    break;
            }
        }

        private void ProcessBarcodeResult(Intent data)
        {
        }

        private void ShowTravelHomeActivity()
        {
            TravelHomeActivity.ShowTravelHomeActivity(this);
        }

        private void ViewSystemStatus()
        {
            Intent systemStatusIntent = new Intent();

            systemStatusIntent.SetClass(this, typeof(SystemStatus));
            this.StartActivity(systemStatusIntent);
        }

        private void ViewEventsLog()
        {
            Intent eventsLogIntent = new Intent();

            eventsLogIntent.SetClass(this, typeof(EventsLog));
            this.StartActivity(eventsLogIntent);
        }

        /// <summary>
        /// Sends a JobList admin request, then triggers a sync with the server; the toast does not
        /// wait for any reply.
        /// </summary>
        private void VerifyJobs()
        {
            try
            {
                ServerCommunicationRequest verificationReq = new Admin.JobList();
                verificationReq.SendMessage("Verifying jobs", false);

                BaseHttpFuncs.SynchronizeWithServer();

                Toast.MakeText(this, JobNameManager.SingularName + " verification message has been sent to the server.", ToastLength.Long).Show();
            }
            catch (Exception e)
            {
                Aldator.Connect.Common.AlertHandler.SendAlert(5803, "Error during verifying job list", e, Aldator.Connect.Common.TRedistributableAlertType.EAlertSeverity.MEDIUM);
            }
        }

        /// <summary>
        /// Closes the Processing display opened in ResetCompanyDBsProcess.
        /// </summary>
        private void bwResetCompanyDB_WorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Processing.Complete();
        }

        /// <summary>
        /// Runs on the worker thread. Extra travel events are reset only when the company database
        /// reset reports success, but the feedback text is shown either way. The toast goes to the
        /// UI thread of whichever activity is current, not necessarily this one.
        /// </summary>
        private void bwResetCompanyDB_DoWork(object sender, DoWorkEventArgs e)
        {
            string feedBack;

            if (Connect.Common.Support.ResetCompanyDBs.ResetCompanyDatabases(out feedBack))
            {
                ExtraTravelEventsManager.Reset();
            }

            Activity activity = (Activity)AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;

            ActivitySupport.RunOnActivityThread(activity, () =>
                {
                    Toast.MakeText(activity, feedBack, ToastLength.Long).Show();
                }
            );
        }

        private void docPortal_click (object sender, EventArgs e)
        {
            ShowDocumentPortal();
        }

        private void ShowDocumentPortal()
        {
            Intent portalIntent = new Intent();
            portalIntent.SetClass(this, typeof(PortalData));
            this.StartActivity(portalIntent);
        }

        private void protection_Click (object sender, EventArgs e)
        {
            ShowProtectionOptions();
        }

        private void ShowProtectionOptions()
        {
            Intent intent = new Intent();
            intent.SetClass(this, typeof(ProtectionOptions));
            this.StartActivity(intent);
        }

        private void demoHelp_Click (object sender, EventArgs e)
        {
            ShowDemoHelp ();
        }

        private void ShowActivities()
        {
            Intent intent = new Intent();

            intent.SetClass(this, typeof(ActivitiesList));

            this.StartActivity(intent);
        }

        /// <summary>
        /// Reads DemoHelp.html from the app assets through the current context and hands the whole
        /// text to SimpleHTMLViewer in the html extra, with the title "Introduction"; failures are
        /// reported.
        /// </summary>
        private void ShowDemoHelp()
        {
            try
            {
                string html;

                using (System.IO.Stream stream = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext.Assets.Open ("DemoHelp.html"))
                {
                    using (StreamReader reader = new StreamReader (stream)) 
                    {
                        html = reader.ReadToEnd ();
                    }
                }

                Intent intent = new Intent ();

                intent.SetClass (this, typeof(SimpleHTMLViewer));

                Bundle bundle = new Bundle ();

                bundle.PutString ("html", html);
                bundle.PutString ("title", "Introduction");

                intent.PutExtras (bundle);

                this.StartActivity (intent);
            }
            catch (Exception e)
            {
                Aldator.Connect.Common.AlertHandler.SendAlert(5849, "A problem occurred displaying the demo help", e, Aldator.Connect.Common.TRedistributableAlertType.EAlertSeverity.MEDIUM);
            }
        }


        private void dailyRecord_Click(object sender, EventArgs e)
        {
            ShowDailyRecords();
        }

        private void oneOfficeStock_Click (object sender, EventArgs e)
        {
            ShowOneOfficeStock();
        }

        private void stock_Click (object sender, EventArgs e)
        {
            ShowStock ();
        }

        private void messages_Click(object sender, EventArgs e)
        {
            ShowMessages();
        }

        private void history_Click(object sender, EventArgs e)
        {
            ShowMyJobHistory();
        }

        private void doze_Click(object sender, EventArgs e)
        {
            ShowDozeScreen();
        }

        private void ShowDozeScreen()
        {
            Intent intent = new Intent();

            intent.SetClass(this, typeof(DozeActivity));

            this.StartActivity(intent);
        }

        private void upgrade_Click(object sender, EventArgs e)
        {
            ShowGooglePlayListing();
        }

        private void jobs_Click(object sender, EventArgs e)
        {
            ShowJobs(this, true);
        }

        private void activities_Click(object sender, EventArgs e)
        {
            ShowActivities();
        }

        private void logOut_Click(object sender, EventArgs e)
        {
            LogOut();
        }

        private void ShowOneOfficeStock()
        {
            Intent intent = new Intent();

            intent.SetClass(this, typeof(Options));

            this.StartActivity(intent);
        }

        private void ShowStock()
        {
            Intent stockIntent = new Intent();

            stockIntent.SetClass(this, typeof(StockOptions));
            this.StartActivity(stockIntent);
        }

        /// <summary>
        /// Static and internal so other activities can open the job view with the same routing. The
        /// handheld jobs screen wins when checkHHJobSetting is true, UseHandheldJobsScreen is on
        /// and handheld-created job templates exist. Otherwise InitialJobListView picks the screen:
        /// 5 gives the week diary, 2 the escalation list, and anything else the day diary. That
        /// includes the default of 0 used when the settings are null.
        /// </summary>
        internal static void ShowJobs(Activity activity, bool checkHHJobSetting)
        {
            try
            {
                int initialJobListView = 0;

                //This is stored server-side now. If it cannot be found, the default will be arr_day
                Settings showJobSetting;
                showJobSetting = Settings.GetSettings("ShowJobs");

                if (showJobSetting != null)
                {
                    //If the handheld job screen override is on and there are some jobs
                    //created on a HHSS
                    if (checkHHJobSetting)
                    {
                        if (showJobSetting.GetSettingValueBoolean("UseHandheldJobsScreen", false) &&
                        TemplateList.AreThereHHCreatedJobCertTemplates())
                        {
                            ShowHandheldJobsActivity(activity);
                            return;
                        }
                    }

                    initialJobListView = Settings.GetSettings("ShowJobs").GetSettingValueInt("InitialJobListView", 0);
                }
                    
                switch (initialJobListView)
                {
                    case 5:
                        ShowJobWeekDiary(activity);
                        break;

                    case 2:
                        ShowJobEscalation(activity);
                        break;

                    case 0:
                    case 1:
                    case 3:
                    case 4:
                    default:
                        ShowJobDayDiary(activity);
                        break;
                }
            }
            catch (Exception e)
            {
                Aldator.Connect.Common.AlertHandler.SendAlert(6071, "A problem occurred deciding how to show the jobs.", e, Aldator.Connect.Common.TRedistributableAlertType.EAlertSeverity.MEDIUM);
            }
        }

        private static void ShowHandheldJobsActivity(Activity activity)
        {
            Intent intent = new Intent();

            intent.SetClass(activity, typeof(HandHeldJobsScreen));

            activity.StartActivity(intent);
        }

        /// <summary>
        /// ClearTop means that if a day diary is already in the task, the activities above it are
        /// removed; the date extra is passed as an empty string.
        /// </summary>
        private static void ShowJobDayDiary(Activity activity)
        {
            Intent intent = new Intent();
            Bundle bundle = new Bundle();

            bundle.PutString("date", "");
            intent.PutExtras(bundle);

            intent.SetClass(activity, typeof(DiaryDayActivity));

            intent.SetFlags(ActivityFlags.ClearTop);

            activity.StartActivity(intent);
        }

        /// <summary>
        /// Follows the same pattern as ShowJobDayDiary, for the week view.
        /// </summary>
        private static void ShowJobWeekDiary(Activity activity)
        {
            Intent intent = new Intent();
            Bundle bundle = new Bundle();

            bundle.PutString("date", "");
            intent.PutExtras(bundle);

            intent.SetFlags(ActivityFlags.ClearTop);
            intent.SetClass(activity, typeof(DiaryWeekActivity));
            activity.StartActivity(intent);
        }

        /// <summary>
        /// Unlike the diaries, no ClearTop flag or date extra is set here.
        /// </summary>
        private static void ShowJobEscalation(Activity activity)
        {
            Intent escalationIntent = new Intent();

            escalationIntent.SetClass(activity, typeof(JobsEscalation));
            activity.StartActivity(escalationIntent);
        }


        private void ShowMessages()
        {
            Intent intent = new Intent();

            intent.SetClass(this, typeof(MessagesList));

            this.StartActivity(intent);
        }

        private void ShowMyJobHistory()
        {
        }
            
        private void Sync()
        {
            ViewSupport.UserInitiatedSync();
        }

        private void NewJob()
        {
            Intent intent = new Intent();

            intent.SetClass(this, typeof(SelectNewJob));
            this.StartActivity(intent);
        }

        /// <summary>
        /// First step of the log-out chain; UserChoseToLogOut runs only on Yes.
        /// </summary>
        private void LogOut()
        {
            AndroidDialogBox.ShowDialogBox(this, "Log Out?", "Are you sure you want to log out?", "Yes", "No", UserChoseToLogOut);
        }

        /// <summary>
        /// When Travel Home is available and the user is travelling but has not arrived, offers to
        /// record the arrival first. Otherwise, or when the user answers No, the chain continues to
        /// the daily records check.
        /// </summary>
        private void UserChoseToLogOut(object sender, Android.Content.DialogClickEventArgs e)
        {
            Log.WriteLog("Checking Travel Home status before logging out", ELogType.DEBUG);

            if (TravelHomeManager.IsAvailable() && TravelHomeManager.HasUserStartedTravellingAndNotArrivedHome())
            {
                AndroidDialogBox.ShowDialogBox(this, "Arrive Home", "You have started travelling home but have not said you have arrived home. Do you wish to say you have arrived home now?",
                    "Yes", "No", UserChoseToArriveHome, UserChoseNotToArriveHome);
            }
            else
            {
                CheckDailyRecordStatus();
            }
        }

        /// <summary>
        /// Opens MileageActivity with the reason fixed to Arrived. On an Ok result,
        /// OnActivityResult records the arrival under TravelHomeArrived and resumes the chain at
        /// CheckDailyRecordStatus; any other result stops the chain here.
        /// </summary>
        private void UserChoseToArriveHome(object sender, Android.Content.DialogClickEventArgs e)
        {
            Intent mileageIntent = new Intent();
            mileageIntent.SetClass(this, typeof(MileageActivity));

            Bundle bundle = new Bundle();
            bundle.PutBoolean("showReason", false);
            bundle.PutString("initialReason", "Arrived");
            mileageIntent.PutExtras(bundle);

            StartActivityForResult(mileageIntent, (int)ActivityAction.TravelHomeArrived);
        }

        private void UserChoseNotToArriveHome(object sender, Android.Content.DialogClickEventArgs e)
        {
            CheckDailyRecordStatus();
        }

        /// <summary>
        /// If daily records are waiting, asks whether to process them. Yes opens the records
        /// screen, and the log-out chain does not continue from there; No moves on to
        /// CheckProtection. When no records are waiting, it goes straight to CheckProtection.
        /// </summary>
        private void CheckDailyRecordStatus()
        {
            Log.WriteLog("Processing timesheets during LOGGING OFF", ELogType.DEBUG);

            if (TimesheetsManager.AreThereTimesheetsToDisplay())
            {
                AndroidDialogBox.ShowDialogBox(this, "Process Daily Records", "There are Daily Records to process. Do you wish to process them now?", "Yes", "No", UserChoseToProcessDailyRecords, UserChoseNotToProcessDailyRecords);
            }
            else
            {
                CheckProtection();
            }
        }

        /// <summary>
        /// When protection is enabled and its mode is not Off, ProtectionStopOnClose is shown, and
        /// its Ok result resumes at LogOutIfRequired through OnActivityResult. Otherwise
        /// LogOutIfRequired runs directly.
        /// </summary>
        private void CheckProtection()
        {
            if (TUserProtectionManager.TSettings.IsEnabled && TUserProtectionManager.Mode != EProtectionMode.Off)
            {
                Intent protectionStopOnCloseIntent = new Intent();
                protectionStopOnCloseIntent.SetClass(this, typeof(ProtectionStopOnClose));
                StartActivityForResult(protectionStopOnCloseIntent, (int)ActivityAction.ProtectionOptions);
            }
            else
            {
                LogOutIfRequired();
            }
        }

        private void UserChoseToProcessDailyRecords(object sender, Android.Content.DialogClickEventArgs e)
        {
            DisplayDailyRecordsActivity();
        }

        /// <summary>
        /// Declining the daily records carries on with the protection check and the forced log-out
        /// screen before the log-out.
        /// </summary>
        private void UserChoseNotToProcessDailyRecords(object sender, Android.Content.DialogClickEventArgs e)
        {
            Log.WriteLog("CheckProtection called by UserChoseNotToProcessDailyRecords", ELogType.VERBOSE);

            CheckProtection();
        }

        /// <summary>
        /// When a forced log-out is configured and a user is logged in, the LoggingOut screen is
        /// shown and its Ok result leads to RunLogOutCode; otherwise RunLogOutCode runs
        /// immediately.
        /// </summary>
        private void LogOutIfRequired()
        {
            if (TUserSessionSettings.LogOutForced && UserSessionManager.GetLoggedInUser() != "")
            {
                Intent logOutIntent = new Intent();

                logOutIntent.SetClass(this, typeof(LoggingOut));

                StartActivityForResult(logOutIntent, (int)ActivityAction.ForceLogOut);
            }
            else
            {
                Log.WriteLog("RunLogOutCode called by LogOutIfRequired", ELogType.VERBOSE);

                RunLogOutCode();
            }
        }

        /// <summary>
        /// Handler for the Daily Records panel; unlike the log-out path, it shows a message box
        /// when there is nothing to process.
        /// </summary>
        private void ShowDailyRecords()
        {
            if (TimesheetsManager.AreThereTimesheetsToDisplay())
            {
                DisplayDailyRecordsActivity();
            }
            else
            {
                MessageBox.Show("There are no Daily Records to process at the moment.", "No Daily Records", this);
            }
        }

        private void DisplayDailyRecordsActivity()
        {
            Intent intent = new Intent();

            intent.SetClass(this, typeof(ChooseDailyRecordDay));
            this.StartActivity(intent);
        }

        /// <summary>
        /// Final log-out step. Normally it pins the screen to its current orientation, so a
        /// rotation does not recreate the activity while the worker runs. It then logs out on a
        /// BackgroundWorker and restarts the log-in screen when the worker completes. If a forced
        /// log-off is already under way, it skips the worker and goes straight to the log-in
        /// screen.
        /// </summary>
        public void RunLogOutCode()
        {
            try
            {
                if (!AppStorage.GetAppStorageInstance().ForceLogOffCalled)
                {
                    this.RequestedOrientation = ViewSupport.GetOrientation(this);

                    BackgroundWorker bw = new BackgroundWorker();
                    bw.DoWork += new DoWorkEventHandler(bw_LogOutDoWork);
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_LogOutCompleted);

                    bw.RunWorkerAsync();
                }
                else
                {
                    RestartLogInActivity(this);
                }
            }
            catch (Exception e)
            {
                Aldator.Connect.Common.AlertHandler.SendAlert(6563, "A problem occurred in RunLogOutCode", e, Aldator.Connect.Common.TRedistributableAlertType.EAlertSeverity.MEDIUM);
            }
        }

        /// <summary>
        /// Shared DoWork handler for plain log-out and for the complete and system database resets.
        /// It sets m_logOutInProgress first so the menu is blocked, then passes this screen as
        /// ProcessingOverride to OnLogOut.
        /// </summary>
        private void bw_LogOutDoWork(object sender, DoWorkEventArgs e)
        {            
            m_logOutInProgress = true;
            new OnLogOut("StartScreen") { ProcessingOverride = this }.LogOut();
        }

        private void bw_LogOutCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            RestartLogInActivity(this);
        }

        /// <summary>
        /// Finishes the given activity and starts LogInActivity with ClearTop, so that if a log-in
        /// screen is already in the task, the activities above it are cleared. Being static, it can
        /// be used with any activity.
        /// </summary>
        private static void RestartLogInActivity(Activity activity)
        {
            try
            {
                activity.Finish();

                Log.WriteLog("LogInActivity started by RestartLogInActivity", ELogType.VERBOSE);

                Intent intent = new Intent();
                intent.SetFlags(ActivityFlags.ClearTop);

                intent.SetClass(activity, typeof(LogInActivity));

                activity.StartActivity(intent);
            }
            catch (Exception e)
            {
                Aldator.Connect.Common.AlertHandler.SendAlert(6555, "A problem occurred restarting the log in activity", e, Aldator.Connect.Common.TRedistributableAlertType.EAlertSeverity.MEDIUM);
            }
        }

        /// <summary>
        /// Each reset entry point only records its option and opens the AdminCode screen; nothing
        /// is reset until that screen returns Ok.
        /// </summary>
        private void Reset()
        {
            CallAdminCodeActivity(ResetMenuOptions.Complete, "Reset All Data?");
        }

        /// <summary>
        /// The path is captured now and used only after the log-out worker has completed.
        /// </summary>
        private void ResetSystemDB()
        {
            m_sysDbPath = TSetupBase.Database.SystemDatabase.SystemDatabaseFile;
            CallAdminCodeActivity(ResetMenuOptions.SysDB, "Reset System DB?");
        }

        private void ResetTemplates()
        {
            CallAdminCodeActivity(ResetMenuOptions.Templates, "Reset Templates?");
        }

        private void ResetJobs()
        {
            CallAdminCodeActivity(ResetMenuOptions.Jobs, "Reset " + JobNameManager.PluralName + "?");
        }

        private void CheckForAttachments()
        {
            CallAdminCodeActivity(ResetMenuOptions.CheckOldAttachments, "Check for old attachments?");
        }

        /// <summary>
        /// Stores the option in m_resetOption before starting AdminCode with request code 0 and the
        /// prompt text. OnActivityResult later reads the field, because the request code alone does
        /// not say which reset was chosen.
        /// </summary>
        private void CallAdminCodeActivity(ResetMenuOptions resetOption, string prompt)
        {
            m_resetOption = resetOption;

            Intent adminIntent = new Intent();
            Bundle bundle = new Bundle();
            bundle.PutString("prompt", prompt);
            adminIntent.PutExtras(bundle);

            adminIntent.SetClass(this, typeof(AdminCode));
            StartActivityForResult(adminIntent, 0);
        }

        private void ResetCompanyDBs()
        {
            CallAdminCodeActivity(ResetMenuOptions.CompanyDB, "Reset Company Databases?");
        }

        private void ResetSettings()
        {
            CallAdminCodeActivity(ResetMenuOptions.Settings, "Reset Settings");
        }

        /// <summary>
        /// Handles every child-activity result, first making this screen the current context again.
        /// Only Ok results act on anything. The four ActivityAction codes continue the log-out
        /// chain or the barcode handling, and any other code runs the pending reset from
        /// m_resetOption, which is then cleared. A cancelled result leaves m_resetOption as it was
        /// until the next reset choice overwrites it.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            AppStorage.GetAppStorageInstance().ContextManager.CurrentContext = this;

            if (resultCode == Result.Ok)
            {
                if (requestCode == (int)ActivityAction.TravelHomeArrived)
                {
                    // The mileage defaults to 0 when the extra is missing.
                    int mileage = data.GetIntExtra("mileage", 0);
                    string vehicle = data.GetStringExtra("vehicle");
                    // The arrival is recorded as a timesheet event, sent through a travel-event
                    // args object, saved as the Home state and added to the events archive. The
                    // log-out chain resumes with CheckDailyRecordStatus between saving the state
                    // and writing the archive entry.
                    TimesheetsManager.AppendNew(new TimesheetEvent(ETimesheetEvent.TravelHomeArrived, TConverting.GetCurrentDT(), "Travel Home Arrived"), 5922);

                    TravelHomeActivity.TravelEventThreadArgs args = new TravelHomeActivity.TravelEventThreadArgs();
                    args.EventType = TravelEventThreadType.Arrived;
                    args.Mileage = mileage;
                    args.Vehicle = vehicle;
                    args.Go();

                    TravelHomeManager.SaveStateToSysDir(TravelHomeManager.TravelHomeState.Home);

                    CheckDailyRecordStatus();

                    EventsArchiveManager.AddItem(Connect.JobLibrary.EventsArchive.EventsArchiveEventType.ArrivedAtHome, "Arrive at home", "");
                }
                else if (requestCode == (int)ActivityAction.ProtectionOptions)
                {
                    LogOutIfRequired();
                }
                else if (requestCode == (int)ActivityAction.ForceLogOut)
                {
                    Log.WriteLog("RunLogOutCode called by OnActivityResult", ELogType.VERBOSE);

                    RunLogOutCode();
                }
                else if (requestCode == (int)ActivityAction.Barcode)
                {
                    ProcessBarcodeResult(data);
                }
                else
                {
                    switch (m_resetOption)
                    {
                        case ResetMenuOptions.Complete:
                            Log.WriteLog("User chose complete reset", ELogType.INFO);

                            this.RequestedOrientation = ViewSupport.GetOrientation(this);
                            RunCompleteReset();
                            break;

                        case ResetMenuOptions.SysDB:
                            Log.WriteLog("User chose to reset system database", ELogType.INFO);

                            this.RequestedOrientation = ViewSupport.GetOrientation(this);

                            // Logs out on a worker first; bw_doSystemDBReset then deletes the file
                            // captured in m_sysDbPath and returns to the log-in screen.
                            BackgroundWorker bgLogOut = new BackgroundWorker();
                            bgLogOut.DoWork += new DoWorkEventHandler(bw_LogOutDoWork);
                            bgLogOut.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_doSystemDBReset);

                            bgLogOut.RunWorkerAsync();
                            break;

                        case ResetMenuOptions.CompanyDB:
                            ResetCompanyDBsProcess();
                            break;

                        case ResetMenuOptions.Jobs:
                            ResetJobs reset = new ResetJobs(this);
                            reset.Go();
                            break;

                        case ResetMenuOptions.Settings:
                            // The Processing display opened here is closed in
                            // bwResetSettings_WorkCompleted.
                            Processing.Setup(3);
                            Processing.Update("Resetting settings");

                            BackgroundWorker bwResetSettings = new BackgroundWorker();
                            bwResetSettings.DoWork += new DoWorkEventHandler(bwResetSettings_DoWork); 
                            bwResetSettings.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bwResetSettings_WorkCompleted);

                            bwResetSettings.RunWorkerAsync();
                            break;

                        case ResetMenuOptions.Templates:
                            ResetTemplates reSet = new ResetTemplates(this);
                            reSet.Go();
                            break;

                        case ResetMenuOptions.CheckOldAttachments:
                            AttachmentTidyer.CheckAttachmentsAsync(this);
                            break;
                    }

                    m_resetOption = ResetMenuOptions.NotSet;
                }
            }
        }

        /// <summary>
        /// Log-out runs first on the worker, and CompleteResetManager processes the reset when the
        /// worker completes.
        /// </summary>
        private void RunCompleteReset()
        {
            BackgroundWorker bwCompleteReset = new BackgroundWorker();
            bwCompleteReset.DoWork += new DoWorkEventHandler(bw_LogOutDoWork);
            bwCompleteReset.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_doCompleteReset);

            bwCompleteReset.RunWorkerAsync();
        }

        /// <summary>
        /// Opens the Processing display before the worker starts; bwResetCompanyDB_WorkCompleted
        /// closes it.
        /// </summary>
        private void ResetCompanyDBsProcess()
        {
            Processing.Setup(3);
            Processing.Update("Resetting company databases");

            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(bwResetCompanyDB_DoWork);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bwResetCompanyDB_WorkCompleted);

            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Runs after Settings.UpdateSettingClearBefore has finished on the worker. It closes the
        /// Processing display and triggers a sync with the server before showing the confirmation
        /// toast.
        /// </summary>
        private void bwResetSettings_WorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Processing.Complete();

            BaseHttpFuncs.SynchronizeWithServer();

            Toast.MakeText(this, "Finished resetting settings", ToastLength.Long).Show();
        }

        private void bwResetSettings_DoWork(object sender, DoWorkEventArgs e)
        {
            Settings.UpdateSettingClearBefore();
        }

        private void bw_doCompleteReset(object sender, RunWorkerCompletedEventArgs e)
        {
            CompleteResetManager.ProcessCompleteReset(this);
        }

        /// <summary>
        /// Runs when the log-out worker completes. It deletes the system database file only when a
        /// non-empty path was captured and the file exists. A deletion failure is logged and shown
        /// in a toast, and the log-in screen is restarted in every case.
        /// </summary>
        private void bw_doSystemDBReset(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (m_sysDbPath != "" && File.Exists(m_sysDbPath))
                {
                    File.Delete(m_sysDbPath);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("A problem occurred deleting the system database: " + ex.Message, ELogType.ERROR);

                ActivitySupport.RunOnActivityThread(this, () =>
                {
                    Toast.MakeText(this, "A problem occurred deleting the System Database", ToastLength.Long).Show();
                });
            }

            RestartLogInActivity(this);
        }

        private void ShowAboutActivity()
        {
            Intent aboutIntent = new Intent();

            aboutIntent.SetClass(this, typeof(AboutActivity));

            this.StartActivity(aboutIntent);
        }

        /// <summary>
        /// On the first call, the panel area is cleared and replaced by a title and a feedback
        /// line; later calls only replace the text.
        /// </summary>
        public void DisplayMessage(string message)
        {
            if (m_feedbackTextView == null)
            {
                AddFeedbackTextView();    
            }

            m_feedbackTextView.Text = message;
        }

        /// <summary>
        /// Removes every view from the panel container, so the panels disappear while messages are
        /// shown. The title gets id 5 so that the feedback line can be placed below it with a
        /// relative layout rule.
        /// </summary>
        private void AddFeedbackTextView()
        {
            m_buttonsRelativeLayout.RemoveAllViews();

            TextView loadingTitle = new TextView(this);
            RelativeLayout.LayoutParams textParams;

            textParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            textParams.AddRule(LayoutRules.AlignParentTop);
            textParams.AddRule(LayoutRules.CenterHorizontal);

            loadingTitle.LayoutParameters = textParams;
            loadingTitle.SetTextColor(Android.Graphics.Color.Black);
            loadingTitle.SetTextSize(Android.Util.ComplexUnitType.Sp, 30);
            loadingTitle.Text = "Logging Out:";
            loadingTitle.Id = 5;
            loadingTitle.Gravity = GravityFlags.Center;

            m_buttonsRelativeLayout.AddView(loadingTitle);

            m_feedbackTextView = new TextView(this);
            textParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

            textParams.AddRule(LayoutRules.CenterHorizontal);
            textParams.AddRule(LayoutRules.Below, 5);

            m_feedbackTextView.LayoutParameters = textParams;

            m_feedbackTextView.SetTextColor(Color.Black);
            m_feedbackTextView.SetTextSize(Android.Util.ComplexUnitType.Sp, 20);
            m_feedbackTextView.Gravity = GravityFlags.Center;

            m_buttonsRelativeLayout.AddView(m_feedbackTextView);
        }

        /// <summary>
        /// When settings change, rebuilds the panels after a Pause of 1000, but only while the
        /// screen is not finishing and not paused, and AfterPanelsSetUp has run. The check itself
        /// runs on the UI thread.
        /// </summary>
        public void RunWhenSettingsUpdated()
        {
            ActivitySupport.RunOnActivityThread(this, () =>
            {
                try
                {
                    if (!IsFinishing && m_onCreateFinished && !IsPaused)
                    {
                        new Aldator.Common.Pause(1000, AddButtons, this).PauseOnAnotherThread();
                    }
                }
                catch (Exception e)
                {
                    Aldator.Connect.Common.AlertHandler.SendAlert(6134, "A problem occurred in RunWhenSettingsUpdated", e, Aldator.Connect.Common.TRedistributableAlertType.EAlertSeverity.MEDIUM);
                }
            });
        }

        /// <summary>
        /// Once this has been called, the screen accepts settings-driven rebuilds and the job and
        /// message refresh events.
        /// </summary>
        public void AfterPanelsSetUp ()
        {
            m_onCreateFinished = true;
            m_isActive = true;
        }
    }
}
