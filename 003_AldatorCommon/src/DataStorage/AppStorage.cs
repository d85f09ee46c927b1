/*
 * Holds the process-wide state of the Android app in one Application subclass, which any code
 * reaches through GetAppStorageInstance. Init fills the public cache fields with fresh objects.
 * Clear sets most of them back to null. IsValid walks them in a fixed order and reports the first
 * one that is missing or fails its own check. Calls that must reach the screen (force log off, job
 * unassigned, upgrade message) look up the current context through ContextManager and hand work to
 * that activity only when it implements the matching interface. The battery and connectivity
 * receivers are registered here, and the battery path writes BatteryLevelData back into this
 * object.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Aldator.Common;

namespace Aldator.Common.DataStorage
{
    /// <summary>
    /// The attribute registers this class as the app's Application, so the cast in
    /// GetAppStorageInstance depends on this class being the one Android instantiates.
    /// </summary>
    [Application]
    public class AppStorage : Application
    {
        /// <summary>
        /// Key under which LastGUIActivityDT is read and written in the SharedPreferencesManager
        /// store; the getter and setter must use the same key.
        /// </summary>
        private const string LAST_GUI_ACTIVITY_DT = "Last.GUI.Activity.DT";

        /// <summary>
        /// Created in Init and again on demand by the SharedPreferencesManager property. Clear sets
        /// it to null, and IsValid tests this field directly, so after Clear the state counts as
        /// invalid until the property is read once.
        /// </summary>
        private SharedPreferencesManager m_sharedPreferencesManager;
        /// <summary>
        /// Set by RegisterBatteryReceiver and cleared by UnregisterBatteryReceiver, even when
        /// unregistering throws; the null test keeps registration to one receiver.
        /// </summary>
        private BatteryReceiver m_batteryReceiver;
        /// <summary>
        /// Set by RegisterSignalReceiver; UnregisterSignalReceiver clears it only after
        /// UnregisterReceiver returns without throwing.
        /// </summary>
        private SignalReceiver m_signalReceiver;
        private bool m_jobDataReset;
        private bool m_resetJobsFromServerRequired;
        private bool m_resetTemplatesFromServerRequired;
        /// <summary>
        /// Init and Clear both set this to null through the property; the getter then builds an
        /// empty list on the next read.
        /// </summary>
        private TimerProcedureList m_timerProcedures;
        private EventHandler m_notificationEventHandler;
        private EventHandler m_notificationJobRemovedEventHandler;
        /// <summary>
        /// Guards IsValid; recreated there if it is ever null, because lock on a null reference
        /// throws.
        /// </summary>
        private object m_appStorageLockObject = new object();
        /// <summary>
        /// Holds -1 until some caller assigns a job ID through JobUnassignedClosingID.
        /// </summary>
        private int m_jobUnassignedClosingID = -1;

        /// <summary>
        /// Written by the battery receiver's background thread while it holds
        /// BatteryLevelLockObject.
        /// </summary>
        public BatteryLevelData BatteryLevelData;
        public object BatteryLevelLockObject;
        /// <summary>
        /// Guards LastGUIActivityDT; Clear sets it to null and the property recreates it before
        /// locking.
        /// </summary>
        public object LastGUIActivityDTLockObject;
        /// <summary>
        /// Latch set by the first accepted CallForceLogOff; nothing in this class resets it, so
        /// while it stays true later calls do nothing.
        /// </summary>
        public bool ForceLogOffCalled;
        /// <summary>
        /// Reason given to the call that set ForceLogOffCalled.
        /// </summary>
        public ForceLogOffReason ForceLogOffStoredReason;
        public JobDataCache JobCache;
        public SetupCache SetUpCache;
        public SettingsCache SettingsCache;
        public VolumeSettingsCache VolumeSettingsCache;
        public TemplatesCache Templates;
        public GPSSetUpCache GPSSettingsCache;
        public ContextManager ContextManager;
        public ServerCache ServerCache;
        public JobSheetDownloaderCache JobSheetCache;
        public ActivityCache ActivityCache;
        public LogCache LogCache;
        public UserCache UserCache;
        public AvailabilityCache Availability;
        public DiaryNotesCache DiaryCache;
        public TimesheetsCache TimesheetsData;
        public string CrashDumpFolder;
        public bool HasHelpActivityBeenDisplayed;
        public RescheduleCache RescheduleCache;
        public int SpinnerID;
        public int SpinnerDrawableID;
        public int TemplateEditTextLayoutID;
        public int TemplateEditTextID;
        public int TemplateButtonLayoutID;
        public int TemplateButtonID;
        /// <summary>
        /// General key/value store; Init replaces it with an empty dictionary and Clear sets it to
        /// null.
        /// </summary>
        public Dictionary<string, object> DataStore;
        public bool WasLogInSuccesful;
        public bool IsBetaVersion;

        /// <summary>
        /// The seven base names take the values 0 to 6 in order, and every later name is an alias
        /// of one of them: for example USER_CLEARED_DATA equals CM2ServerReset (3) and
        /// RESUBMISSION_REQUIRED equals ResetSystemDB (2). Because names share values, a switch
        /// cannot list an alias beside its base, and the name written to the log for such a value
        /// may be any one of its names.
        /// </summary>
        public enum ForceLogOffReason
        {
            LowBattery,
            Idle,
            ResetSystemDB,
            CM2ServerReset,
            Test,
            SESSION_MANAGEMENT,
            MANUAL,
            ResetSystemDatabase = ResetSystemDB,
            SystemDBCleared = ResetSystemDB,
            SYS_DB_INVALID = ResetSystemDB,
            InvalidSystemDatabase = ResetSystemDB,
            InvalidAccountCodeAtConnectMobile = ResetSystemDB,
            RESUBMISSION_REQUIRED = ResetSystemDB,
            COMPLETE_CACHE_RESET = CM2ServerReset,
            CompleteReset = CM2ServerReset,
            LogOutMenuItemClicked = CM2ServerReset,
            USER_CLEARED_DATA = CM2ServerReset
        }

        /// <summary>
        /// Both constructors run Init, so every cache exists as soon as the object is built, before
        /// OnCreate.
        /// </summary>
        public AppStorage()
        {
            this.Init();
        }

        /// <summary>
        /// Constructor the Xamarin runtime uses when it wraps an existing Java object; it also runs
        /// Init.
        /// </summary>
        public AppStorage(IntPtr javaRef, JniHandleOwnership ownership) : base(javaRef, ownership)
        {
            this.Init();
        }

        /// <summary>
        /// Builds the manager on first read if the field is null, so this property never returns
        /// null.
        /// </summary>
        public SharedPreferencesManager SharedPreferencesManager
        {
            get
            {
                if (this.m_sharedPreferencesManager == null)
                {
                    this.m_sharedPreferencesManager = new SharedPreferencesManager(this);
                }

                return this.m_sharedPreferencesManager;
            }
        }

        public DateTime LastGUIActivityDT
        {
            get
            {
                // Clear sets the lock object to null, so it is recreated here; locking on null
                // would throw ArgumentNullException.
                if (this.LastGUIActivityDTLockObject == null)
                {
                    this.LastGUIActivityDTLockObject = new object();
                }

                lock (this.LastGUIActivityDTLockObject)
                {
                    // Reads the stored value by key, passing default(DateTime) with it.
                    return this.SharedPreferencesManager.GetDateTime(LAST_GUI_ACTIVITY_DT, default(DateTime));
                }
            }
            set
            {
                if (this.LastGUIActivityDTLockObject == null)
                {
                    this.LastGUIActivityDTLockObject = new object();
                }

                lock (this.LastGUIActivityDTLockObject)
                {
                    if (this.SharedPreferencesManager != null)
                    {
                        this.SharedPreferencesManager.PutDateTime(LAST_GUI_ACTIVITY_DT, value);
                    }
                }
            }
        }

        public bool JobDataReset
        {
            get { return this.m_jobDataReset; }
            set { this.m_jobDataReset = value; }
        }

        public bool ResetJobsFromServerRequired
        {
            get { return this.m_resetJobsFromServerRequired; }
            set { this.m_resetJobsFromServerRequired = value; }
        }

        public bool ResetTemplatesFromServerRequired
        {
            get { return this.m_resetTemplatesFromServerRequired; }
            set { this.m_resetTemplatesFromServerRequired = value; }
        }

        public int JobUnassignedClosingID
        {
            get { return this.m_jobUnassignedClosingID; }
            set { this.m_jobUnassignedClosingID = value; }
        }

        /// <summary>
        /// Init and Clear set the field to null; the getter replaces null with a new empty
        /// TimerProcedureList.
        /// </summary>
        public TimerProcedureList TimerProcedures
        {
            get
            {
                if (this.m_timerProcedures == null)
                {
                    this.m_timerProcedures = new TimerProcedureList();
                }

                return this.m_timerProcedures;
            }
            set
            {
                this.m_timerProcedures = value;
            }
        }

        public EventHandler NotificationEventHandler
        {
            get { return this.m_notificationEventHandler; }
            set { this.m_notificationEventHandler = value; }
        }

        public EventHandler NotificationJobRemovedEventHandler
        {
            get { return this.m_notificationJobRemovedEventHandler; }
            set { this.m_notificationJobRemovedEventHandler = value; }
        }

        /// <summary>
        /// Casts the process's Application context; if the running Application is not an
        /// AppStorage, the cast throws InvalidCastException.
        /// </summary>
        public static AppStorage GetAppStorageInstance()
        {
            return (AppStorage)Application.Context;
        }

        /// <summary>
        /// Logs the reason and any details, then passes the reason to the current activity. It does
        /// so only if that activity implements IForceLogOff, is not disposed, and no earlier call
        /// has already set ForceLogOffCalled. The battery store thread is one caller, so this can
        /// run off the UI thread.
        /// </summary>
        public void CallForceLogOff(ForceLogOffReason reason, string details)
        {
            Log.WriteLog("Call force log off due to [" + reason + "]", ELogType.DATA);

            if (!string.IsNullOrEmpty(details))
            {
                Log.WriteLog("Force log off details [" + details + "]", ELogType.DATA);
            }

            var context = this.ContextManager.CurrentContext;

            // Any current context that is not an Activity implementing IForceLogOff leads only to
            // an error log line.
            if (context != null && context is IForceLogOff && context is Activity)
            {
                var activity = (Activity)context;

                if (!AndroidSystemFuncs.IsActivityDisposed(activity))
                {
                    // Only the first accepted call gets past this test; while ForceLogOffCalled is
                    // true, further calls are dropped without a log line.
                    if (!this.ForceLogOffCalled)
                    {
                        this.ForceLogOffCalled = true;
                        // The flag and stored reason are set before the work is handed off, so a
                        // second call arriving meanwhile is already blocked.
                        this.ForceLogOffStoredReason = reason;

                        // The interface call is handed to ActivitySupport.RunOnActivityThread
                        // together with the activity rather than run directly on the calling
                        // thread.
                        ActivitySupport.RunOnActivityThread(activity, new Action(() =>
                        {
                            ((IForceLogOff)context).ForceLogOff(reason);
                        }));
                    }
                }
                else
                {
                    Log.WriteLog("Could not process force log off - it has already been called", ELogType.ERROR);
                }
            }
            else
            {
                Log.WriteLog("Could not process force log off - there was a problem with the context", ELogType.ERROR);
            }
        }

        /// <summary>
        /// Forwards the job ID to the current activity if it implements IJobUnassigned and is not
        /// disposed; in any other case the notice is dropped with no log line.
        /// </summary>
        public void OnJobUnassigned(int jobID)
        {
            var context = this.ContextManager.CurrentContext;

            if (context != null && context is IJobUnassigned && context is Activity && !AndroidSystemFuncs.IsActivityDisposed((Activity)context))
            {
                var jobUnassigned = (IJobUnassigned)context;

                ActivitySupport.RunOnActivityThread((Activity)context, new Action(() =>
                {
                    jobUnassigned.OnJobUnassigned(jobID);
                }));
            }
        }

        /// <summary>
        /// Passes an upgrade message to the current activity if it implements
        /// IDisplayUpgradeWarning and is not disposed; otherwise the message is dropped silently.
        /// </summary>
        public void NewUpgradeMessageReceived(string message)
        {
            var context = this.ContextManager.CurrentContext;

            if (context != null && context is IDisplayUpgradeWarning && context is Activity && !AndroidSystemFuncs.IsActivityDisposed((Activity)context))
            {
                var upgradeDisplayer = (IDisplayUpgradeWarning)context;

                ActivitySupport.RunOnActivityThread((Activity)context, new Action(() =>
                {
                    // Exceptions from the display code are caught inside the handed-off action and
                    // logged, so they do not escape from that action.
                    try
                    {
                        upgradeDisplayer.NewUpgradeMessageReceived(message);
                    }
                    catch (Exception e)
                    {
                        Log.WriteLog("An error occurred running NewUpgradeMessageReceived in the UI thread", ELogType.ERROR);
                        Log.WriteErrorLog(e);
                    }
                }));
            }
        }

        public override void OnLowMemory()
        {
            Log.WriteLog("Application OnLowMemory called", ELogType.SETUP);
            base.OnLowMemory();
        }

        /// <summary>
        /// Only logs after the base call; the caches were already built by Init when the
        /// constructor ran.
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate();
            Log.WriteLog("Application OnCreate called", ELogType.SETUP);
        }

        public override void OnTerminate()
        {
            Log.WriteLog("On terminate called", ELogType.SETUP);
            base.OnTerminate();
        }

        public void UnregisterBatteryReceiver()
        {
            if (this.m_batteryReceiver != null)
            {
                try
                {
                    // Android throws if the receiver is not registered; the error is logged and
                    // the field is still cleared, so a later RegisterBatteryReceiver creates a
                    // fresh receiver.
                    this.UnregisterReceiver(this.m_batteryReceiver);
                }
                catch (Exception e)
                {
                    Log.WriteErrorLog(e);
                }

                this.m_batteryReceiver = null;
            }
        }

        /// <summary>
        /// Does nothing if a receiver already exists. BATTERY_CHANGED is a sticky broadcast, so the
        /// receiver gets the current battery state soon after registering, not only at the next
        /// change.
        /// </summary>
        public void RegisterBatteryReceiver()
        {
            if (this.m_batteryReceiver == null)
            {
                this.m_batteryReceiver = new BatteryReceiver();
                this.RegisterReceiver(this.m_batteryReceiver, new IntentFilter("android.intent.action.BATTERY_CHANGED"));
            }
        }

        /// <summary>
        /// Unlike the battery version, an exception from UnregisterReceiver propagates here and
        /// leaves m_signalReceiver set.
        /// </summary>
        public void UnregisterSignalReceiver()
        {
            if (this.m_signalReceiver != null)
            {
                this.UnregisterReceiver(this.m_signalReceiver);
                this.m_signalReceiver = null;
            }
        }

        /// <summary>
        /// Does nothing if a receiver already exists; otherwise it listens for the
        /// CONNECTIVITY_CHANGE broadcast.
        /// </summary>
        public void RegisterSignalReceiver()
        {
            if (this.m_signalReceiver == null)
            {
                this.m_signalReceiver = new SignalReceiver();
                this.RegisterReceiver(this.m_signalReceiver, new IntentFilter("android.net.conn.CONNECTIVITY_CHANGE"));
            }
        }

        /// <summary>
        /// Replaces each cache with a new instance, dropping whatever the old ones held. Most
        /// fields inside the new caches start null, so right after Init IsValid returns false at
        /// the SetUpCache check until other code fills them. The two notification handlers are not
        /// set here.
        /// </summary>
        public void Init()
        {
            this.m_sharedPreferencesManager = new SharedPreferencesManager(this);
            this.JobCache = new JobDataCache();
            this.SetUpCache = new SetupCache();
            this.SettingsCache = new SettingsCache();
            this.VolumeSettingsCache = new VolumeSettingsCache();
            this.Templates = new TemplatesCache();
            this.ContextManager = new ContextManager();
            this.GPSSettingsCache = new GPSSetUpCache();
            this.ServerCache = new ServerCache();
            this.JobSheetCache = new JobSheetDownloaderCache();
            this.ActivityCache = new ActivityCache();
            this.DataStore = new Dictionary<string, object>();
            this.LogCache = new LogCache();
            this.UserCache = new UserCache();
            this.Availability = new AvailabilityCache();
            this.DiaryCache = new DiaryNotesCache();
            this.TimesheetsData = new TimesheetsCache();
            // Goes through the property setter; the getter builds an empty list on the next read.
            this.TimerProcedures = null;
            this.WasLogInSuccesful = false;
            this.BatteryLevelLockObject = new object();
            this.LastGUIActivityDTLockObject = new object();
            // Starts with RescheduleType.NotSet and an empty period list.
            this.RescheduleCache = new RescheduleCache(RescheduleType.NotSet);
        }

        /// <summary>
        /// Sets the caches and lock objects to null and resets WasLogInSuccesful. It leaves
        /// VolumeSettingsCache, RescheduleCache, BatteryLevelData, the notification handlers and
        /// the force-log-off fields untouched. After it runs, IsValid fails at its first check, and
        /// Init rebuilds the cleared members.
        /// </summary>
        public void Clear()
        {
            this.m_sharedPreferencesManager = null;
            this.JobCache = null;
            this.SetUpCache = null;
            this.SettingsCache = null;
            this.Templates = null;
            this.ContextManager = null;
            this.GPSSettingsCache = null;
            this.ServerCache = null;
            this.JobSheetCache = null;
            this.ActivityCache = null;
            this.DataStore = null;
            this.LogCache = null;
            this.UserCache = null;
            this.Availability = null;
            this.DiaryCache = null;
            this.TimesheetsData = null;
            this.TimerProcedures = null;
            this.WasLogInSuccesful = false;
            this.BatteryLevelLockObject = null;
            this.LastGUIActivityDTLockObject = null;
        }

        /// <summary>
        /// Tests each member in a fixed order and stops at the first failure, so only that one is
        /// reported through ReportInvalidState. For example, if SetUpCache is complete but
        /// JobCache.JobDetails is still null, it logs "JobCache invalid" and returns false without
        /// looking at any later member. The whole check runs under m_appStorageLockObject.
        /// </summary>
        public bool IsValid()
        {
            if (this.m_appStorageLockObject == null)
            {
                this.m_appStorageLockObject = new object();
            }

            lock (this.m_appStorageLockObject)
            {
                var valid = true;

                if (this.SetUpCache == null)
                {
                    valid = this.ReportInvalidState("SetUpCache null");
                }
                else if (!this.SetUpCache.IsValid())
                {
                    valid = this.ReportInvalidState("SetUpCache invalid");
                }
                else if (this.m_sharedPreferencesManager == null)
                {
                    valid = this.ReportInvalidState("m_sharedPreferencesManager invalid");
                }
                else if (this.JobCache == null)
                {
                    valid = this.ReportInvalidState("JobCache null");
                }
                else if (!this.JobCache.IsValid())
                {
                    valid = this.ReportInvalidState("JobCache invalid");
                }
                else if (this.SettingsCache == null)
                {
                    valid = this.ReportInvalidState("SettingsCache null");
                }
                else if (this.VolumeSettingsCache == null)
                {
                    valid = this.ReportInvalidState("VolumeSettingsCache null");
                }
                else if (!this.SettingsCache.IsValid())
                {
                    valid = this.ReportInvalidState("SettingsCache invalid");
                }
                else if (this.Templates == null)
                {
                    valid = this.ReportInvalidState("Templates null");
                }
                else if (!this.Templates.IsValid())
                {
                    valid = this.ReportInvalidState("Templates invalid");
                }
                else if (this.ContextManager == null)
                {
                    valid = this.ReportInvalidState("ContextManager null");
                }
                else if (!this.ContextManager.IsValid())
                {
                    valid = this.ReportInvalidState("ContextManager invalid");
                }
                else if (this.GPSSettingsCache == null)
                {
                    valid = this.ReportInvalidState("GPSSettingsCache null");
                }
                else if (this.ServerCache == null)
                {
                    valid = this.ReportInvalidState("ServerCache null");
                }
                else if (!this.ServerCache.IsValid())
                {
                    valid = this.ReportInvalidState("ServerCache invalid");
                }
                else if (this.JobSheetCache == null)
                {
                    valid = this.ReportInvalidState("JobSheetCache null");
                }
                else if (!this.JobSheetCache.IsValid())
                {
                    valid = this.ReportInvalidState("JobSheetCache invalid");
                }
                else if (this.ActivityCache == null)
                {
                    valid = this.ReportInvalidState("ActivityCache null");
                }
                else if (this.DataStore == null)
                {
                    valid = this.ReportInvalidState("DataStore null");
                }
                else if (this.LogCache == null)
                {
                    valid = this.ReportInvalidState("LogCache null");
                }
                else if (this.UserCache == null)
                {
                    valid = this.ReportInvalidState("UserCache null");
                }
                else if (this.Availability == null)
                {
                    valid = this.ReportInvalidState("Availability null");
                }
                else if (!this.Availability.IsValid())
                {
                    valid = this.ReportInvalidState("Availability invalid");
                }
                else if (this.DiaryCache == null)
                {
                    valid = this.ReportInvalidState("DiaryCache null");
                }
                else if (!this.DiaryCache.IsValid())
                {
                    valid = this.ReportInvalidState("DiaryCache invalid");
                }
                else if (this.TimesheetsData == null)
                {
                    valid = this.ReportInvalidState("TimesheetsData null");
                }
                else if (this.TimerProcedures == null)
                {
                    valid = this.ReportInvalidState("TimerProcedures null");
                }
                else if (this.NotificationEventHandler == null)
                {
                    valid = this.ReportInvalidState("NotificationEventHandler null");
                }
                else if (this.NotificationJobRemovedEventHandler == null)
                {
                    valid = this.ReportInvalidState("NotificationJobRemovedEventHandler null");
                }

                // One summary line follows the specific message whenever any check failed.
                if (!valid)
                {
                    Log.WriteLog("AppStorage IsValid null", ELogType.DATA);
                }

                return valid;
            }
        }

        /// <summary>
        /// Writes the message both to the app log and to the Android log under its own tag, then
        /// returns false so each caller can assign the result directly to valid.
        /// </summary>
        private bool ReportInvalidState(string message)
        {
            Log.WriteLog(message, ELogType.SETUP);
            Android.Util.Log.WriteLine(Android.Util.LogPriority.Info, "Connect Mobile", message);
            return false;
        }
    }

    /// <summary>
    /// Holds per-sound volume percentages and the device's maximum music-stream volume.
    /// </summary>
    public class VolumeSettingsCache
    {
        public int BarcodeBeepVolumePercentage { get; set; }

        public int ProtectionAlertVolumePercentage { get; set; }

        public int ProtectionAlertMinVolumePercentage { get; set; }

        public int MaxVolume { get; private set; }

        /// <summary>
        /// MaxVolume stays 0 until this runs; it asks the AudioManager for the maximum volume index
        /// of the music stream.
        /// </summary>
        public void GetMaxStreamVolume()
        {
            var audioService = (AudioManager)AppStorage.GetAppStorageInstance().GetSystemService(Context.AudioService);
            this.MaxVolume = audioService.GetStreamMaxVolume(Android.Media.Stream.Music);
        }

        /// <summary>
        /// Maps a sound type to its stored percentage. Protection and Barcode return their own
        /// settings, and any other type returns 100.
        /// </summary>
        public int GetSettingVolume(SoundFileType fileType)
        {
            switch (fileType)
            {
                case SoundFileType.Protection:
                    return this.ProtectionAlertVolumePercentage;

                case SoundFileType.Barcode:
                    return this.BarcodeBeepVolumePercentage;

                default:
                    return 100;
            }
        }
    }

    /// <summary>
    /// Per-job working data kept between screens; most members are untyped objects filled by other
    /// code.
    /// </summary>
    public class JobDataCache
	{
        /// <summary>
        /// Holds -1 until a job is set.
        /// </summary>
        public int CurrentJobID = -1;
        public object JobDetails;
        public object JobDetailPeriods;
        public object JobAlerts;
        public bool HasCurrentJobBeenLoaded;
        public object UpdatedDataFlag;
        public object StockOrderItemsUpdateFlag;
        public bool IsStockAvailable;
        public bool HasStockAvailableBeenChecked;
        public List<int> UnassignedJobs = new List<int>();
        public object TemplateListViewCollectionData;
        public object TemplateBarcodeViewCollectionData;
        /// <summary>
        /// Starts true, so the job list is marked for update on first use.
        /// </summary>
        public bool UpdateJobList = true;
        public string AttachmentsGuid;
        public object JobListRefreshLock = new object();
        public object JobTemplateFormDataContainerList;
        public object StockThreadLock = new object();
        public object JobCloseThreadMonitor = new object();

        /// <summary>
        /// Unlike AppStorage.IsValid, this tests every member before returning and writes a single
        /// log line for any number of failures. JobDetails, JobDetailPeriods and JobAlerts start
        /// null, so a new cache is invalid until they are assigned.
        /// </summary>
        public bool IsValid()
        {
            var valid = true;

            if (this.JobDetails == null)
            {
                valid = false;
            }

            if (this.JobDetailPeriods == null)
            {
                valid = false;
            }

            if (this.JobAlerts == null)
            {
                valid = false;
            }

            if (this.UnassignedJobs == null)
            {
                valid = false;
            }

            if (this.JobListRefreshLock == null)
            {
                valid = false;
            }

            if (this.StockThreadLock == null)
            {
                valid = false;
            }

            if (this.JobCloseThreadMonitor == null)
            {
                valid = false;
            }

            if(!valid)
            {
                Log.WriteLog("JobDataCache IsValid null", ELogType.DATA);
            }

            return valid;
        }
	}

    public class SetupCache
    {
        public object UserInfo;
        public object Directories;
        public object GeneralInfo;
        public object Format;
        public object Files;
        public object Databases;
        public object ApplicationStatus;

        /// <summary>
        /// All seven members must be non-null. They all start null, so a new SetupCache is invalid
        /// until every one is filled, and one log line marks any failure.
        /// </summary>
        public bool IsValid()
        {
            var valid = true;

            if (this.UserInfo == null)
            {
                valid = false;
            }

            if (this.Directories == null)
            {
                valid = false;
            }

            if (this.GeneralInfo == null)
            {
                valid = false;
            }

            if (this.Format == null)
            {
                valid = false;
            }

            if (this.Files == null)
            {
                valid = false;
            }

            if (this.Databases == null)
            {
                valid = false;
            }

            if (this.ApplicationStatus == null)
            {
                valid = false;
            }

            if(!valid)
            {
                Log.WriteLog("SetupCache IsValid null", ELogType.DATA);
            }

            return valid;
        }
    }

    /// <summary>
    /// Only Settings decides validity; both refresh flags start true.
    /// </summary>
    public class SettingsCache
    {
        public object UpdatedDataFlag;
        public bool UpdateUpdatedDTFromServer = true;
        public object Settings;
        public bool RefreshSettings = true;

        public bool IsValid()
        {
            if (this.Settings == null)
            {
                return false;
            }

            return true;
        }
    }

    public class TemplatesCache
    {
        public object Templates;

        /// <summary>
        /// Valid only once Templates has been assigned.
        /// </summary>
        public bool IsValid()
        {
            return (this.Templates != null);
        }
    }

    /// <summary>
    /// Both flags start true; this cache has no validity check, and AppStorage only tests it for
    /// null.
    /// </summary>
    public class GPSSetUpCache
    {
        public bool IsFirstRun = true;
        public bool IsGPSEnabled = true;
        public object TGPSReadingsStorageInstance;
        public object GPSReader;
    }

    public class ServerCache
    {
        public bool ServerConnected;
        public object ServerSyncLocker = new object();
        public Thread SyncThread;
        public List<int> JobIdsToDownloadHtml;
        public object SyncForcedRoot;
        public bool ServerSyncForced;
        public object PostMan;

        public bool SendingInProgress;
        public object MessageIDSyncRoot;
        public long MessageIDValue;
        public Thread MainThread;
        public bool ServerSynchroniseInProgress;
        public bool SendAlertForUnknownServerError;

        /// <summary>
        /// Only the sync lock has to exist, and it is created with the object, so a new ServerCache
        /// passes this check.
        /// </summary>
        public bool IsValid()
        {
            return (this.ServerSyncLocker != null);
        }
    }

    public class JobSheetDownloaderCache
    {
        public object LockObject = new object();

        /// <summary>
        /// LockObject is created with the object, so a new instance passes.
        /// </summary>
        public bool IsValid()
        {
            return (this.LockObject != null);
        }
    }

    public class ActivityCache
    {
        public PowerManager.WakeLock WakeLock;
        public bool HideBetaLabel;
    }

    /// <summary>
    /// LogLevel starts at Standard; IsValid needs LogObj to be assigned.
    /// </summary>
    public class LogCache
    {
        public TBaseLog LogObj;
        public ELogLevel LogLevel = ELogLevel.Standard;

        public bool IsValid()
        {
            return (this.LogObj != null);
        }
    }

    public class UserCache
    {
        public object UpdatedDataFlag;
        public object ConnectUsers;

        /// <summary>
        /// Both members must be non-null; AppStorage.IsValid only tests that this cache exists and
        /// does not call this method.
        /// </summary>
        public bool IsValid()
        {
            if (this.UpdatedDataFlag == null)
            {
                return false;
            }

            if (this.ConnectUsers == null)
            {
                return false;
            }


            return true;
        }
    }

    public class AvailabilityCache
    {
        public object Availability;
        public object AvailabilityType;
        public object UpdatedFlag;

        /// <summary>
        /// Needs Availability and AvailabilityType; UpdatedFlag is not tested.
        /// </summary>
        public bool IsValid()
        {
            if(this.Availability == null)
            {
                return false;
            }

            if(this.AvailabilityType == null)
            {
                return false;
            }

            return true;
        }
    }

    public class RescheduleCache
    {
        public bool HasJobBeenNavigatedTo { get; set; }
        public bool IsInRescheduleMode { get; set; }
        public RescheduleType Type { get; set; }
        public DateTime? RescheduleTimeOut { get; set; }
        public int JobID { get; set; }
        public List<ReschedulePeriod> Periods { get; set; }
        public bool HasTimeOutExpired { get; set; }
        public bool IsDialogDisplayed { get; set; }

        /// <summary>
        /// Periods starts as an empty list, so callers can add to it without a null check unless it
        /// is replaced.
        /// </summary>
        public RescheduleCache(RescheduleType type)
        {
            this.Type = type;
            this.Periods = new List<ReschedulePeriod>();
        }
    }

    public class ReschedulePeriod
    {
        public DateTime OriginalScheduledDT { get; set; }
        public int Duration { get; set; }
    }

    public class DiaryNotesCache
    {
        public object DataUpdateFlag;
        public object DiaryNotes;
        public object SyncObject = new object();

        /// <summary>
        /// Only SyncObject is tested; it is created with the object, so DiaryNotes may still be
        /// null when this returns true.
        /// </summary>
        public bool IsValid()
        {
            if(this.SyncObject == null)
            {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Has no validity check; AppStorage only tests that the instance exists.
    /// </summary>
    public class TimesheetsCache
    {
        public List<DateTime> AvailableDays;
        public object TimesheetEventList;
    }
}
