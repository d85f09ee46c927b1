/*
 * Rebuilds the process-wide state the app needs, either at start-up or when an entry point has to
 * rebuild its cache. InitialCacheSetUp prepares storage, the setup object, the log, the crash
 * handlers and the user. SecondaryCacheSetUp then resets the main timer, loads settings, HTTP
 * functions and templates, adds the GPS and optional stock timer procedures, and restarts the
 * TMainTimer service. It finishes by opening the panic, availability, diary, job, notification and
 * receiver subsystems. The timer helpers start and stop that Android service through the context
 * saved in AppStorage, so InitialCacheSetUp must run before SecondaryCacheSetUp.
 */
using Android.Content;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.Common.GPS;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.EventsArchive;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.OneOfficeStock;
using Aldator.Connect.JobLibrary.ServerCommunication;
using Aldator.Connect.JobLibrary.Timesheets;
using Aldator.ConnectMobile4.Notifications;
using Aldator.ConnectMobile4.Panic;
using Aldator.ConnectMobile4.Support;

namespace Aldator.ConnectMobile4.StartUpCloseRoutines
{
    public static class DataCacheManager
    {
        /// <summary>
        /// When set, ReloadEntireCache skips both set-up stages but still checks the database
        /// connection.
        /// </summary>
        private static bool m_preventCacheBeingReloaded = false;
        public static bool PreventCacheBeingReloaded { get => m_preventCacheBeingReloaded; set => m_preventCacheBeingReloaded = value; }
      

        public static void ReloadEntireCache(Context currentContext)
        {
            AppStatus appStatus = AppStatusManager.GetStatusFromPreferences();
            Log.WriteLog("ReloadEntireCache, AppStatus: " + appStatus.ToString(), ELogType.DosProcessing);

            // OnLogOut writes LoggingOut first and LoggedOut in its finally block, so both states
            // end a reload here.
            if ( appStatus == AppStatus.LoggingOut || appStatus == AppStatus.LoggedOut )
                return; //When system shutting down, don't try to re-create cache; some points of system may have finished executing

            if ( ! PreventCacheBeingReloaded )
            {
                InitialCacheSetUp(currentContext, false);
                SecondaryCacheSetUp();
                // Login success is inferred from whether the "startscreen" activity is currently
                // running.
                AppStorage.GetAppStorageInstance().WasLogInSuccesful = IsAppLoggedIn();
            }
            // This runs even when the reload was skipped because PreventCacheBeingReloaded is set.
            DatabaseSQLite.CheckConnection(TSetupBase.Database.SystemDatabase.ConnectionString);
        }

        private static bool IsAppLoggedIn()
        {
            return Processing.IsActivityRunning("startscreen");
        }

        public static void InitialCacheSetUp(Context currentContext, bool isStartUp)
        {
            try
            {
                CultureInfo.CurrentCulture.ClearCachedData();  //This solves a problem with german language switch.
                DateTime dt = TConverting.GetCurrentDT();

                AppStorage appStorage = AppStorage.GetAppStorageInstance();
                appStorage.Init();
                // The context stored here is the one that StartTimerIfNotRunning and
                // StopTimerIfNotRunning later use to start and stop the service.
                appStorage.ContextManager.CurrentContext = currentContext;

                //Start DLL object
                TSetupBase.GeneralInfo = new TGeneralInfoBase();
                TSetupBase.GeneralInfo.InitMainAppInfo(EProduct.ConnectForAndroid, "Connect For Android", "Connect For Android", Assembly.GetExecutingAssembly());
                // InitLog below reads TSetupBase.Dirs and GeneralInfo's product name and version,
                // so this initialisation has to come first.
                TSetupBase.Init();

                appStorage.IsBetaVersion = TSetupBase.GeneralInfo.IsBetaVersion;
                InitLog(isStartUp, "InitialCacheSetUp");

                // The folder path ends with a separator, giving AppDataFolder, a separator,
                // "Crash_Dump" and a trailing separator, so file names can be appended directly.
                appStorage.CrashDumpFolder = TSetupBase.Dirs.AppDataFolder + TDirectoriesBase.FileSep + "Crash_Dump" + TDirectoriesBase.FileSep;
                Common.WriteAndroidLog.SetCrashLogFolder(AppStorage.GetAppStorageInstance().CrashDumpFolder);

                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
                Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += new EventHandler<Android.Runtime.RaiseThrowableEventArgs>(AndroidEnvironment_UnhandledExceptionRaiser);
                Log.WriteLog("InitialCacheSetUp (isStartUp=" + isStartUp.ToString() + ")", ELogType.DosProcessing);

                // The user is loaded last, so any exception in an earlier step leaves
                // TSetupBase.User unset.
                TSetupBase.User = TSharedPrefSetupBase.GetUserFromRegistry();
            }
            catch (Exception ex)
            {
                // Exceptions are reported and swallowed, so the caller carries on to
                // SecondaryCacheSetUp regardless.
                AlertHandler.SendAlert(5926, "A problem occurred running the initial cache set up", ex, AlertHandler.EAlertPriority.Medium);
            }
        }

        /// <summary>
        /// Repairs logging state without clearing anything else. It creates a LogCache if there is
        /// none, and it reinitialises the log without the start-up banner if Log.LogObj is null.
        /// </summary>
        public static void CheckLogIsInit(string calledby)
        {
            Log.WriteLog("CheckLogIsInit called by " + calledby, ELogType.DosProcessing);

            if ( AppStorage.GetAppStorageInstance().LogCache == null )
            {
                Log.WriteLog("AppStorage.GetAppStorageInstance().LogCache == null", ELogType.DosProcessing);
                AppStorage.GetAppStorageInstance().LogCache = new LogCache();
            }
            else
                Log.WriteLog("AppStorage.GetAppStorageInstance().LogCache != null", ELogType.DosProcessing);

            if ( Log.LogObj == null )
            {
                Log.WriteLog("Log.LogObj == null", ELogType.DosProcessing);
                InitLog(false, "CheckLogIsInit");
                Log.WriteLog("Log reinitialised", ELogType.DosProcessing);
            }
            else
                Log.WriteLog("Log.LogObj != null", ELogType.DosProcessing);
        }

        public static void InitLog(bool isStartUp, String calledby)
        {
            try
            {
                if (!System.IO.Directory.Exists(TSetupBase.Dirs.LogFolder))
                {
                    System.IO.Directory.CreateDirectory(TSetupBase.Dirs.LogFolder);
                }

                // Every call replaces the log object and clears the existing logs, so calling it
                // again also discards whatever was logged before.
                Log.Init(new TConnectLog(1000, 400));
                Log.LogLevelInt = 1;
                Log.LogInterface.ClearLogs();

                // The start-up banner is written only when isStartUp is true: four separator
                // lines, then the product name and version, then the current time formatted as
                // day, month, hours, minutes and seconds.
                if (isStartUp)
                {
                    Log.WriteLog("-", ELogType.EntryPoint);
                    Log.WriteLog("-", ELogType.EntryPoint);
                    Log.WriteLog("-", ELogType.EntryPoint);
                    Log.WriteLog("-", ELogType.EntryPoint);
                    Log.WriteLog("########################### Starting up application " + TSetupBase.GeneralInfo.ProductNameDisplay + " v" + TSetupBase.GeneralInfo.ProductVersion, ELogType.EntryPoint);
                    Log.WriteLog("Date: [" + TConverting.GetCurrentDT().ToString("dd MMM HH:mm:ss") + "]", ELogType.EntryPoint);
                }

                Log.WriteLog("InitLog called by " + calledby, ELogType.DosProcessing);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6202, "A problem occurred initialising the log", ex, AlertHandler.EAlertPriority.Medium);
            }
        }

        public static void SecondaryCacheSetUp()
        {
            try
            {
                // The timer service and GPS are stopped and the timer procedures reset before new
                // procedures are added, and the timer is only restarted near the end of this
                // method.
                StopTimerIfNotRunning();
                TMainTimer.ResetTimerProcedures();

                AssignServerEventHandlers();

                // The system database is flagged as set up before the settings are loaded from it.
                TSetupBase.Database.SystemDatabase.IsSetup = true;
                Settings.LoadSettings();

                BaseHttpFuncs.SetupHttpFuncs();
                TemplateList.SetupTemplates();

                // 3600 × 1000 = 3,600,000 ms, so GPS runs once an hour.
                int gpsFrequencyInMs = 3600 * 1000;
                AppStorage.GetAppStorageInstance().TimerProcedures.Add(new GPSTimerProcedure(gpsFrequencyInMs));

                if (OOStockHelpers.IsOOStockEnabled())
                {
                    // The sync interval is configured in minutes and converted to milliseconds;
                    // for example, 15 minutes gives 15 × 60 × 1000 = 900,000 ms.
                    int oneOfficeFrequencyInMs = OOStockHelpers.GetOneOfficeServerSyncFrequencyMins() * 60 * 1000;
                    AppStorage.GetAppStorageInstance().TimerProcedures.Add(new OOStockTimerProcedure(oneOfficeFrequencyInMs));
                }

                LoadVolumeCache();

                Processing.Update("Starting timer");
                // The timer starts only after every timer procedure has been added.
                StartTimerIfNotRunning();
                                
                PanicManager.CheckPanic();
                AvailabilityManager.OpenAvailability();

                DiaryNotesManager.OpenDiaryNotes();
                JobList.InitialiseVariables();
                JobList.DoUpdateJobDetailsList();
                NotificationManagerCM.SetUpNotifications();
                AppStorage.GetAppStorageInstance().RegisterBatteryReceiver();
                AppStorage.GetAppStorageInstance().RegisterSignalReceiver();
                DozeSupport.SetupDozeStateReceiver();
            }
            catch (Exception ex)
            {
                // An exception at any step skips all the later steps, including receiver
                // registration, and is reported without being rethrown.
                AlertHandler.SendAlert(5927, "A problem occurred running the Secondary Cache Set Up", ex, AlertHandler.EAlertPriority.Medium);
            }
        }

        public static void AssignServerEventHandlers()
        {
            BaseHttpFuncs.AssignServerSynchroniseEvent(Connect.JobLibrary.ServerCommunication.HttpFuncs.DoServerSynchronize);
            BaseHttpFuncs.AssignProcessServerResponseEvent(Connect.JobLibrary.ServerCommunication.HttpFuncs.ProcessServerResponseEx);
        }

        private static void LoadVolumeCache()
        {
            try
            {
                AppStorage appStorage = AppStorage.GetAppStorageInstance();
                Settings settings = Settings.GetSettings("LoadVolumeCache");

                // Settings that are absent default to 100%, 100% and 33% respectively.
                appStorage.VolumeSettingsCache.BarcodeBeepVolumePercentage = settings.GetSettingValueInt("BarcodeBeepVolumePercentage", 100);
                appStorage.VolumeSettingsCache.ProtectionAlertVolumePercentage = settings.GetSettingValueInt("ProtectionAlertVolumePercentage", 100);
                appStorage.VolumeSettingsCache.ProtectionAlertMinVolumePercentage = settings.GetSettingValueInt("ProtectionAlertMinVolumePercentage", 33);

                appStorage.VolumeSettingsCache.GetMaxStreamVolume();
            }
            catch (Exception ex)
            {
                // Failures are logged and alerted but not rethrown, so SecondaryCacheSetUp goes on
                // to start the timer.
                Log.WriteLog("An error occurred loading the volume cache.", ELogType.Error);
                Log.WriteErrorLog(ex);

                AlertHandler.SendAlert(6157, "An error occurred loading the volume cache.", ex, AlertHandler.EAlertPriority.Medium);
            }
        }

        /// <summary>
        /// Stops the TMainTimer service only when IsTimerServiceRunning reports that it is running.
        /// It then stops continuous GPS readings whenever a location manager exists, independently
        /// of the timer check.
        /// </summary>
        public static void StopTimerIfNotRunning()
        {
            try
            {
                if (IsTimerServiceRunning())
                {
                    Intent intent = new Intent(AppStorage.GetAppStorageInstance().ContextManager.CurrentContext, typeof(TMainTimer));
                    AppStorage.GetAppStorageInstance().ContextManager.CurrentContext.StopService(intent);
                    Log.WriteLog("Timer Stopped", ELogType.DosProcessing);
                }

                if (GPSManager.GetLocationManager() != null)
                {
                    GPSManager.StopContinuousReadings();
                    Log.WriteLog("GPS Stopped", ELogType.GPS);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6425, "A problem occurred stopping the timer.", ex, AlertHandler.EAlertPriority.Medium);
            }
        }

        public static void StartTimerIfNotRunning()
        {
            try
            {
                // When the service already runs, the method does nothing, so repeated calls do not
                // start a second instance.
                if (!IsTimerServiceRunning())
                {
                    Context currentContext = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;

                    //If the context is a disposed activity, the timer could run into unhandled paths; don't start it
                    if (currentContext is Android.App.Activity && AndroidSystemFuncs.IsActivityDisposed((Android.App.Activity)currentContext))
                        return;

                    Intent intent = new Intent(AppStorage.GetAppStorageInstance().ContextManager.CurrentContext, typeof(TMainTimer));
                    currentContext.StartService(intent);
                    Log.WriteLog("Timer Started", ELogType.DosProcessing);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6424, "A problem occurred starting the timer.", ex, AlertHandler.EAlertPriority.Medium);
            }
        }

        /// <summary>
        /// Queries every running service, with int.MaxValue as the limit, and matches those whose
        /// class name contains "TMainTimer" and whose process equals the fixed process name. A null
        /// list counts as not running.
        /// </summary>
        public static bool IsTimerServiceRunning()
        {
            var manager = (global::Android.App.ActivityManager)global::Android.App.Application.Context.GetSystemService(Context.ActivityService);
            var runningServices = manager.GetRunningServices(int.MaxValue);
            if (runningServices == null)
                return false;

            return runningServices.Where(s => s.Service.ClassName.Contains("TMainTimer")).ToList().Where(t => t.Process == "com.aldator.connectmobile").ToList().Count > 0;
        }

        #region " Crash & Exception handling "

        /// <summary>
        /// Both crash handlers first copy the system log into the crash dump folder set by
        /// InitialCacheSetUp, then write whatever exception details are available to the app log.
        /// </summary>
        private static void AndroidEnvironment_UnhandledExceptionRaiser(object sender, Android.Runtime.RaiseThrowableEventArgs e)
        {
            Common.WriteAndroidLog.ReadSystemLog(AppStorage.GetAppStorageInstance().CrashDumpFolder, true);
            if (e.Exception != null)
            {
                String message = e.Exception.Message;
                String stackTrace = e.Exception.StackTrace;
                Log.WriteLog("Android Environment Exception Message: " + message, ELogType.Error);
                Log.WriteLog("Android Environment Exception Stack Trace: " + stackTrace, ELogType.Error);
            }
            else
                Log.WriteLog("Android Environment Exception null argument.", ELogType.Error);
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Common.WriteAndroidLog.ReadSystemLog(AppStorage.GetAppStorageInstance().CrashDumpFolder, true);
            if (e.ExceptionObject != null)
                Log.WriteLog("CurrentDomain_UnhandledException: " + e.ExceptionObject.ToString(), ELogType.Error);
            else
                Log.WriteLog("CurrentDomain_UnhandledException: null object passed", ELogType.Error);
        }
        #endregion
    }
}
