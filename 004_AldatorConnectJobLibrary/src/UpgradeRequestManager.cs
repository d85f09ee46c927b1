/*
 * Tracks a server-issued demand for a minimum app version in shared preferences. The first request
 * stores the version, the time received and a deadline a configured number of days ahead, then
 * passes a notice to AppStorage. Later requests can only raise the version and leave the deadline
 * alone. CheckVersion erases the whole request once the running version meets it, IsLogInAllowed
 * refuses login after the deadline's day, and DisplayUpgradeWarningIfRequired shows a dialog at
 * most once per calendar day. A request counts as present exactly when the minimum-version key
 * exists.
 */
using System;
using Android.App;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Android.Content;
using Android.Widget;

namespace Aldator.Connect.JobLibrary
{
    public static class UpgradeRequestManager
    {
        #region Private

        private const string DT_UPGRADE_REQUEST_RECEIVED_KEY = "upgrade.request.msgreceiveddt";
        private const string DT_UPGRADE_REQUEST_TIME_USER_MUST_HAVE_UPGRADED_BY_KEY = "upgrade.request.endofperiodofgracedt";
        private const string UPGRADE_REQUEST_MIN_VERSION_KEY = "upgrade.request.minversion";
        private const string DT_UPGRADE_REQUEST_LAST_WARNING_SHOWN_KEY = "upgrade.request.dtlastwarningshown";

        /// <summary>
        /// Each of these properties reads or writes one preference key. A missing date key reads as
        /// new DateTime(), the earliest possible value.
        /// </summary>
        static DateTime UpgradeRequestReceivedDT
        {
            get
            {
                return AppStorage.GetAppStorageInstance().SharedPreferencesManager.GetDateTime(DT_UPGRADE_REQUEST_RECEIVED_KEY, new DateTime());
            }
            set
            {
                AppStorage.GetAppStorageInstance().SharedPreferencesManager.PutDateTime(DT_UPGRADE_REQUEST_RECEIVED_KEY, value);
            }
        }

        static DateTime TimeByWhichUserMustHaveUpgraded
        {
            get
            {
                return AppStorage.GetAppStorageInstance().SharedPreferencesManager.GetDateTime(DT_UPGRADE_REQUEST_TIME_USER_MUST_HAVE_UPGRADED_BY_KEY, new DateTime());
            }
            set
            {
                AppStorage.GetAppStorageInstance().SharedPreferencesManager.PutDateTime(DT_UPGRADE_REQUEST_TIME_USER_MUST_HAVE_UPGRADED_BY_KEY, value);
            }
        }


        static DateTime DTLastWarningShown
        {
            get
            {
                return AppStorage.GetAppStorageInstance().SharedPreferencesManager.GetDateTime(DT_UPGRADE_REQUEST_LAST_WARNING_SHOWN_KEY, new DateTime());
            }
            set
            {
                AppStorage.GetAppStorageInstance().SharedPreferencesManager.PutDateTime(DT_UPGRADE_REQUEST_LAST_WARNING_SHOWN_KEY, value);
            }
        }

        static string RequiredVersionString
        {
            get
            {
                return AppStorage.GetAppStorageInstance().SharedPreferencesManager.GetString(UPGRADE_REQUEST_MIN_VERSION_KEY, "");
            }
            set
            {
                AppStorage.GetAppStorageInstance().SharedPreferencesManager.PutString(UPGRADE_REQUEST_MIN_VERSION_KEY, value);
            }
        }

        /// <summary>
        /// An empty stored string reads as null. Any other text goes through Version.Parse, which
        /// throws if it is not a valid version.
        /// </summary>
        static Version RequiredVersion
        {
            get
            {
                string lVersionString = RequiredVersionString;
                if (lVersionString == "")
                    return null;
                return Version.Parse(lVersionString);
            }
            set
            {
                RequiredVersionString = value.ToString();
            }
        }

        #endregion

        #region Static

        /// <summary>
        /// Presence depends on the minimum-version key alone; the date keys are not checked.
        /// </summary>
        private static bool IsUpgradeRequestPresent()
        {
            return AppStorage.GetAppStorageInstance().SharedPreferencesManager.DoesKeyExist(UPGRADE_REQUEST_MIN_VERSION_KEY);
        }

        public static bool UpgradeMessageReceived(string upgradeVersionString)
        {
            bool result = false;

            try
            {
                Version currentVersion = TSetupBase.GeneralInfo.ProductVersion;
                Version minimumuVersion = Version.Parse(upgradeVersionString);

                // A repeat request only raises the stored minimum: with 2.1 stored, a received 2.3
                // is stored, while a received 2.0 is ignored. The deadline stays as first set and
                // the result stays false.
                if (IsUpgradeRequestPresent())
                {
                    if (minimumuVersion > RequiredVersion)
                        RequiredVersion = minimumuVersion;
                }
                else
                {
                    // The request is stored even if the running version already satisfies it;
                    // CheckVersion removes it later.
                    RequiredVersion = minimumuVersion;
                    UpgradeRequestReceivedDT = TConverting.GetCurrentDT();
                    // The deadline is now plus the NoDaysUserHasToUpgrade setting, or 10 days when
                    // that setting is absent.
                    TimeByWhichUserMustHaveUpgraded = TConverting.GetCurrentDT().AddDays(GetNoOfDaysUserHasToUpgrade(10));
                    AppStorage.GetAppStorageInstance().NewUpgradeMessageReceived(GetInitialUpgradeMessage(TimeByWhichUserMustHaveUpgraded));
                    result = true;
                }
            }
            catch (Exception ex)
            {
                // A parse or storage failure is alerted and the method returns false.
                AlertHandler.SendAlert(6227, "A problem occurred running UpgradeMessageReceived", ex);
            }

            return result;
        }

        private static string GetInitialUpgradeMessage(DateTime timeByWhichUserMustHaveUpgraded)
        {
            // Counts whole days left, truncated, plus one: 9 days 23 hours left gives 10, and 5
            // hours left gives 1.
            int days = (timeByWhichUserMustHaveUpgraded - TConverting.GetCurrentDT()).Days + 1;

            // The count is zero or less only when the deadline passed a full day or more ago,
            // since TimeSpan.Days truncates toward zero.
            if (days <= 0)
            {
                return "This version of Connect Mobile is out of date. You must upgrade today via Google Play, after this Connect Mobile will be unusable.";
            }

            return "This version of Connect Mobile is out of date. You have " + days + " day" + (days == 1 ? "" : "s") + " to upgrade via Google Play, after this Connect Mobile will be unusable.";
        }

        private static int GetNoOfDaysUserHasToUpgrade(int aDefault)
        {
            Settings lSettings = Settings.GetSettings("GetNoOfDaysUserHasToUpgrade");
            return lSettings.GetSettingValueInt("NoDaysUserHasToUpgrade", aDefault);
        }

        public static void CheckVersion()
        {
            // Once the running version is equal to or above the stored minimum, all four request
            // keys are removed, which ends both the warnings and the login block.
            if (IsUpgradeRequestPresent())
            {
                Version currentVersion = TSetupBase.GeneralInfo.ProductVersion;
                Version requiredVersion =RequiredVersion;
                if(currentVersion >= requiredVersion) {
                    ClearRegistryData();
                }                
            }
        }

        private static void ClearRegistryData()
        {
            AppStorage lDataStorage = AppStorage.GetAppStorageInstance();
            lDataStorage.SharedPreferencesManager.RemoveKey(DT_UPGRADE_REQUEST_RECEIVED_KEY);
            lDataStorage.SharedPreferencesManager.RemoveKey(DT_UPGRADE_REQUEST_TIME_USER_MUST_HAVE_UPGRADED_BY_KEY);            
            lDataStorage.SharedPreferencesManager.RemoveKey(UPGRADE_REQUEST_MIN_VERSION_KEY);
            lDataStorage.SharedPreferencesManager.RemoveKey(DT_UPGRADE_REQUEST_LAST_WARNING_SHOWN_KEY);
        }

        public static bool IsLogInAllowed()
        {
            bool Result = true;
            if(IsUpgradeRequestPresent()) {
                DateTime timeByWhichUserMustHaveUpgraded = TimeByWhichUserMustHaveUpgraded;
                DateTime today = TConverting.GetCurrentDT();
                // Compares dates only, so login stays allowed for the whole deadline day, even
                // after its time, and is refused from the next day on.
                if(today.Date > timeByWhichUserMustHaveUpgraded.Date) {
                    Result = false;
                }
            }
            return Result;
        }

        public static void DisplayUpgradeWarningIfRequired(Android.App.Activity activity)
        {
            if (IsUpgradeRequestPresent())
            {
                DateTime dtLastWarning = DTLastWarningShown;
                // Shows the dialog at most once per calendar day. The unset default date means the
                // first check always shows it.
                if (dtLastWarning.Date != TConverting.GetCurrentDT().Date) {
                    int days = (TimeByWhichUserMustHaveUpgraded - TConverting.GetCurrentDT()).Days + 1;
                    string warningMsg = "This version of Connect Mobile is out of date. You must upgrade ";
                    // Uses the same days-plus-one count, so the final day and any day past the
                    // deadline both read "today". With 1.5 days left, Days is 1, plus one gives
                    // "within 2 days".
                    if(days <= 1) {
                        warningMsg += "today";
                    } else {
                        warningMsg += "within " + days + " days";
                    }
                    warningMsg += ". After this Connect Mobile will stop working.";
                    AndroidDialogBox.ShowMessageBox(activity, "Upgrade required", warningMsg, "OK");
                    // The time is recorded after the dialog call, so further checks today skip the
                    // dialog.
                    DTLastWarningShown = TConverting.GetCurrentDT();
                } 
             
            }
        }

        #endregion
    }
}
