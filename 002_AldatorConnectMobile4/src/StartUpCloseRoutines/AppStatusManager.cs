/*
 * Stores the app's lifecycle status as a string in shared preferences and reads it back as an
 * AppStatus. It also saves the log-out reason and log-out time through SysDirManager and reads
 * them back. OnLogOut writes the status and reason during shutdown, and DataCacheManager reads the
 * status to decide whether to rebuild its cache.
 */
using System;
using System.Text;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;

namespace Aldator.ConnectMobile4.StartUpCloseRoutines
{
    public static class AppStatusManager
    {
        private const String LOG_OUT_REASON_KEY = "log.out.reason";
        private const String LOG_OUT_TIME_KEY = "log.out.time";

        public static void WriteStatusToPreferences(AppStatus status)
        {
            Log.WriteLog("AppStatus of [" + status.ToString() + "] recorded", ELogType.DosProcessing);
            AppStorage.GetAppStorageInstance().SharedPreferencesManager.PutString("App.Status", status.ToString());
        }

        public static AppStatus GetStatusFromPreferences()
        {
            // A missing key yields NotSet's name, so a fresh install or cleared preferences reads
            // as NotSet.
            String status = AppStorage.GetAppStorageInstance().SharedPreferencesManager.GetString("App.Status", AppStatus.NotSet.ToString());
            Log.WriteLog("AppStatus of [" + status + "] returned", ELogType.DosProcessing);

            // The cases must match the enum names that WriteStatusToPreferences stores. A status
            // that is added to the enum but not listed here falls through and reads back as
            // NotSet.
            switch (status)
            {
                case "NotSet":
                    return AppStatus.NotSet;
                case "LoggedIn":
                    return AppStatus.LoggedIn;
                case "LoggedOut":
                    return AppStatus.LoggedOut;
                case "SettingUp":
                    return AppStatus.SettingUp;
                case "LoggingOut":
                    return AppStatus.LoggingOut;
            }

            return AppStatus.NotSet;
        }

        public static void CheckStatusOnLogIn()
        {
            AppStatus appStatus = GetStatusFromPreferences();
            // Because unknown strings also map to NotSet, an unrecognised stored value also
            // triggers the Android log upload.
            if (appStatus == AppStatus.NotSet) //didn't log off properly
                Support.CrashDumpManager.ReadAndSendAndroidLog(Support.AndroidLogReason.DidNotLogOutProperly);
        }

        public static void SaveLogOutReason(LogOutReason reason)
        {
            DateTime dt = TConverting.GetCurrentDT();
            SysDirManager.SaveSysdirValue(LOG_OUT_REASON_KEY, reason.ToString());
            // The time is written with DateTime's default ToString format, and GetLogOutDT parses
            // it with TConverting.ToDateTime, so these two must agree on the format.
            SysDirManager.SaveSysdirValue(LOG_OUT_TIME_KEY, dt.ToString());
        }

        public static LogOutReason GetLogOutReason()
        {
            String reasonString = SysDirManager.GetSysDirValue(LOG_OUT_REASON_KEY, "");
            // An empty or missing value counts as a user-chosen log-out rather than an error.
            if (reasonString == "")
                return LogOutReason.UserChoice;

            // UserChoice is passed to EnumParse as the default value.
            return (LogOutReason)TConverting.EnumParse(reasonString, LogOutReason.UserChoice, 6659);
        }

        public static DateTime? GetLogOutDT()
        {
            String dateTimeString = SysDirManager.GetSysDirValue(LOG_OUT_TIME_KEY, "");
            // Null means no log-out time has been stored yet.
            if (dateTimeString == "")
                return null;

            return TConverting.ToDateTime(dateTimeString);
        }
    }
}
