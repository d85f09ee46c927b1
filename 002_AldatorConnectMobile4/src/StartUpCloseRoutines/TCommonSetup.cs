/*
 * Registers the device against a server and wipes local data when the registering user or company
 * changes. ValidateOnServer writes the typed values into the start-up interface and asks the
 * server through AdminValidate. It then either saves the new values or puts the old ones back.
 * ResetAllData deletes the app data folders and clears shared preferences, settings and job state,
 * while the EULA helpers keep the show-EULA flag in shared preferences.
 */
using Android.Content;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.Timesheets;

namespace Aldator.ConnectMobile4.StartUpCloseRoutines
{
    public class TCommonSetup
    {
        private static void ValidateOnServer_ShowMessageBox(BaseHttpFuncs.EAdminValidateResult aAdminResult, string aUserID, string aCompanyID)
        {
            string lResult = "Unable to register. " + BaseHttpFuncs.EAdminValidateResult2String(aAdminResult, aUserID, aCompanyID);

            MessageBox.Show(lResult, "Communication");
        }

        public static bool ValidateOnServer(IStartUpInterface aStartUpInterface, string aTxtCompanyID, string aTxtUserID, string aTxtServerAddress, string aTxtServerPort)
        {
            ServerResponseData.ClearDisplayedMessages();

            // Cleared only on the accepted path after Save, so every other return and any
            // exception restores the previous values in the finally block.
            bool lUndoChanges = true;

            string lUserID_Stored = aStartUpInterface.UserID;
            string lCompanyID_Stored = aStartUpInterface.CompanyID;
            string lServerAddress_Stored = aStartUpInterface.ServerAddress;
            string lServerPort_Stored = aStartUpInterface.ServerPort;

            try
            {
                // AdminValidate takes no arguments and is called after the candidate values are
                // written into the interface; they are kept only if the result is accepted.
                aStartUpInterface.UserID = aTxtUserID;
                aStartUpInterface.CompanyID = aTxtCompanyID;
                aStartUpInterface.ServerAddress = aTxtServerAddress;
                aStartUpInterface.ServerPort = aTxtServerPort;

                BaseHttpFuncs.EAdminValidateResult lAdminResult = BaseHttpFuncs.AdminValidate();

                switch (lAdminResult)
                {
                    // A communication failure returns false without a message box; the rejection
                    // results listed below show one.
                    case BaseHttpFuncs.EAdminValidateResult.eSERVER_COMMS_FAILED:
                        return false;
                    case BaseHttpFuncs.EAdminValidateResult.Password:
                    case BaseHttpFuncs.EAdminValidateResult.BasicInfoMissing:
                    case BaseHttpFuncs.EAdminValidateResult.UserNotPermitted_RegisterForApp:
                    case BaseHttpFuncs.EAdminValidateResult.Syntax:
                    case BaseHttpFuncs.EAdminValidateResult.UserNotFound:
                    case BaseHttpFuncs.EAdminValidateResult.CompanyNotFound:
                    case BaseHttpFuncs.EAdminValidateResult.InvalidArgument:
                    case BaseHttpFuncs.EAdminValidateResult.PrimitivesMissing:
                    case BaseHttpFuncs.EAdminValidateResult.CommandTooLong:
                    case BaseHttpFuncs.EAdminValidateResult.XMLOperationFailed:
                    case BaseHttpFuncs.EAdminValidateResult.eQUERY:
                    case BaseHttpFuncs.EAdminValidateResult.QueryNotFound:
                    case BaseHttpFuncs.EAdminValidateResult.AccountIsUnlicensed:
                    case BaseHttpFuncs.EAdminValidateResult.AccountIsMissing:
                        ValidateOnServer_ShowMessageBox(lAdminResult, aTxtUserID, aTxtCompanyID);
                        return false;
                    case BaseHttpFuncs.EAdminValidateResult.UserPermitted_RegisterForApp:
                        // A change of user or company, not of server address or port, shows the
                        // EULA again and wipes local data; e.g. the same user with a new company
                        // sets the EULA flag, resets data and marks the company changed. If the
                        // wipe fails, false is returned and the old values are restored.
                        if (lUserID_Stored != aTxtUserID || lCompanyID_Stored != aTxtCompanyID)
                        {
                            TCommonSetup.SetShowEULA(true);

                            if (ResetAllData() == false)
                                return false;
                        }
                        if (lCompanyID_Stored != aTxtCompanyID)
                        {
                            TSharedPrefSetupBase.HasCompanyChanged = true;
                        }

                        // Saving after ResetAllData writes the new details after the shared
                        // preferences were cleared.
                        aStartUpInterface.Save();
                        lUndoChanges = false;

                        return true;
                    default:
                        // Covers any result not listed above.
                        MessageBox.Show("Unable to Register. Please contact support.");
                        Log.WriteLog("Unknown admin result description: " + lAdminResult.ToString(), ELogType.ERROR);
                        return false;
                }
            }
            finally
            {
                if (lUndoChanges)
                {
                    aStartUpInterface.UserID = lUserID_Stored;
                    aStartUpInterface.CompanyID = lCompanyID_Stored;
                    aStartUpInterface.ServerAddress = lServerAddress_Stored;
                    aStartUpInterface.ServerPort = lServerPort_Stored;
                }
            }
        }

        public static void SetShowEULA(bool showEula)
        {
            AppStorage.GetAppStorageInstance().SharedPreferencesManager.PutBool("Show.EULA", showEula);
        }

        public static bool GetShowEULA()
        {
            // Defaults to true, so the EULA is shown when the flag has never been stored.
            return AppStorage.GetAppStorageInstance().SharedPreferencesManager.GetBool("Show.EULA", true);
        }

        /// <summary>
        /// Returns false, leaving preferences and settings untouched, when any app data directory
        /// other than the log one is not empty after the delete.
        /// </summary>
        public static bool ResetAllData()
        {
            TSetupBase.Dirs.AppDataFolderDelete();

            if (!TSetupBase.Dirs.AreAllAppDataDirectoriesExceptLogEmpty())
            {
                AlertHandler.SendAlert(AlertLevel.CRITICAL, 5180, "Not all the application data folders were deleted");
                MessageBox.Show("A problem occurred when deleting some data folders. Please restart your handset and try again", "Folder deletion problem.");
                return false;
            }

            TSharedPrefSetupBase.Server.ResetAll();
            TSharedPrefSetupBase.Local.ResetAll();

            Settings.ClearAllSettingsInRegistry();
            TimesheetsManager.ResetDTLastProcessed();

            // Makes the next SyncOnStart synchronise even when the SyncOnStart setting is off.
            BaseHttpFuncs.OverrideSyncOnStart = true;
            CheckJobManager.ClearAllFields();
            return true;
        }
    }
}
