/*
 * Keeps the device's copy of the document portal in step with the server and downloads its files.
 * QueryPortal posts a request carrying the stored server update time and parses the XML reply
 * through PortalServerResult. It then upserts the returned files and directories into the local
 * SQLite tables and stamps the last-checked time, which DoesDataNeedRefreshing reads so callers
 * can query about once per calendar day. The two time stamps and the SD-card flag are kept in
 * SysDirManager under the keys below, while the portal host and the enabled flag come from
 * Settings. DownloadFile builds a per-file URL, stores the file under GetPortalFilesDirectory and
 * marks it downloaded in the database.
 */
using System;
using System.Text;
using Android.App;
using Android.Widget;
using Aldator.Connect.Common.ServerCommunication;

using Aldator.Common;
using Aldator.Common.DataStorage;

namespace Aldator.Connect.Common.DocumentPortal
{
    public static class PortalComms
    {
        /// <summary>
        /// The last-checked stamp is written after each successful query and drives
        /// DoesDataNeedRefreshing. The updated stamp holds the server's own last-change time and is
        /// sent back in the next query. Both are stored in the "yyyy-MM-ddTHH:mm:ss" form.
        /// </summary>
        private const string DT_DATA_LAST_CHECKED_KEY = "document.portal.dtdatalastchecked";
        private const string DT_DATA_UPDATEDDT_KEY = "document.portal.dtdataupdated";
        public const string STORE_DATA_SDCARD_KEY = "document.portal.putfilesonsdcard";

        #region Properties

        /// <summary>
        /// With both keys gone, DoesDataNeedRefreshing returns true and the next query sends the
        /// value of TConverting.GetInvalidDateTime instead of a stored server time.
        /// </summary>
        public static void ResetSystemKeys()
        {
            SysDirManager.DeleteSysDirName(DT_DATA_LAST_CHECKED_KEY);
            SysDirManager.DeleteSysDirName(DT_DATA_UPDATEDDT_KEY);
        }

        public static bool GetUseSDCard()
        {
            // The default is "N", so files go to the internal folder until SetUseSDCard stores
            // "Y".
            return TConverting.ToBoolean(SysDirManager.GetSysDirValue(STORE_DATA_SDCARD_KEY, "N"));
        }

        public static void SetUseSDCard(bool useSDCard)
        {
            SysDirManager.SaveSysdirValue(STORE_DATA_SDCARD_KEY, (useSDCard ? "Y" : "N"));
        }

        public static string GetPortalFilesDirectory()
        {
            // The flag is read on every call. Nothing here moves files that were saved before the
            // flag changed.
            if (PortalComms.GetUseSDCard())
            {
                return ExternalSDSupport.SDCardPath + @"Aldator/Connect For Android/Files/DocPortal/";
            }
            else
            {
                return TSetupBase.Dirs.DocPortalFolder_;
            }

        }

        public static bool DoesDataNeedRefreshing()
        {
            string temp;
            temp = SysDirManager.GetSysDirValue(DT_DATA_LAST_CHECKED_KEY, "");
            // A missing or empty stamp means no query has succeeded yet, so a refresh is due.
            if (temp == null || temp == "")
            {
                return true;
            }
            DateTime lastCheckDate = TConverting.ToDateTime(temp);
            DateTime now = TConverting.GetCurrentDT();
            // Only the calendar date counts, not the elapsed hours. A check at 23:59 followed by a
            // call at 00:01 gives different dates and returns true. A check at 00:01 followed by a
            // call at 23:59 on the same day returns false.
            return (lastCheckDate.Date != now.Date);
        }

        public static void SetDTLastChecked(DateTime dt)
        {
            SysDirManager.SaveSysdirValue(DT_DATA_LAST_CHECKED_KEY, dt.ToString("yyyy-MM-ddTHH:mm:ss"));
        }

        public static void SetDTLastUpdated(DateTime dt)
        {
            SysDirManager.SaveSysdirValue(DT_DATA_UPDATEDDT_KEY, dt.ToString("yyyy-MM-ddTHH:mm:ss"));
        }

        public static DateTime GetDTLastUpdated()
        {
            string temp = SysDirManager.GetSysDirValue(DT_DATA_UPDATEDDT_KEY, "");
            if (temp == null || temp == "")
            {
                return TConverting.GetInvalidDateTime();
            }
            else
            {
                return TConverting.ToDateTime(temp);
            }

        }


        #endregion

        #region Actions

        public static CommunicationStatus QueryPortal(Activity activity)
        {
            PortalServerResult serverResult;
            MobileCommunicationStatusData ret = BaseHttpFuncs.SendHTTPPOST(GetQueryString(), "", true);
            // A transport failure is returned unchanged. Only a successful HTTP exchange goes on
            // to parsing.
            if (ret.ResponseStatus == CommunicationStatus.Successful)
            {
                serverResult = PortalServerResult.ParseServerReply(ret.ServerDataAsString);
                if (!serverResult.Status.Succeeded)
                {
                    // A reply whose status did not report success is rewritten to BadRequest400 so
                    // callers see a failure. The toast is posted through RunOnUiThread because
                    // Android toasts must be shown from the UI thread. A null server message is
                    // shown as an empty string.
                    ret.ResponseStatus = CommunicationStatus.BadRequest400;
                    activity.RunOnUiThread(() =>
                    {
                        Toast.MakeText(activity, "A problem occurred querying the portal: " + ((serverResult.Status.Message == null) ? "" : serverResult.Status.Message), ToastLength.Long).Show();
                    });
                }
                else
                {
                    // Process the results.
                    ProcessPortalResult(serverResult);
                    // Update dt in the storage
                    SetDTLastChecked(TConverting.GetCurrentDT());
                }
            }
            // Returns the transport status, or BadRequest400 when the server itself reported
            // failure.
            return ret.ResponseStatus;
        }

        private static void ProcessPortalResult(PortalServerResult serverResult)
        {
            // Files are saved with deleteIfUpdated set, so any file the server sends again loses
            // its downloaded flag and its local copy. The stored server time is replaced only when
            // the reply carried one; otherwise the previous value is sent again next time.
            PortalFile.SaveListToDB(serverResult.Files);
            PortalDirectory.SaveListToDB(serverResult.Directories);
            if (serverResult.Status.ServerLastUpdatedDT.HasValue)
            {
                SetDTLastUpdated(serverResult.Status.ServerLastUpdatedDT.Value);
            }
        }

        public static bool DownloadFile(PortalFile file)
        {
            string urlString;
            string localFilePath;
            string errMessage = "";

            urlString = GetGetFileQueryString(file.ID);
            // The target path is the current storage folder plus the ID-prefixed name, for example
            // ".../42_report.pdf".
            localFilePath = PortalComms.GetPortalFilesDirectory() + file.GetLocalFilename();
            MobileCommunicationStatusData ret = BaseHttpFuncs.DownloadFile(urlString, file.ID, localFilePath, false, false, ref errMessage, true);
            if (ret.ResponseStatus == CommunicationStatus.Successful)
            {
                // The file is saved with deleteIfUpdated false, so the update keeps Downloaded
                // true and does not delete the file just written.
                file.Downloaded = true;
                PortalFile.SaveFileToDB(file, false);
            }
            // Returns true only for Successful. On failure the database row is left as it was.
            return (ret.ResponseStatus == CommunicationStatus.Successful);
        }

        #endregion

        #region Helper Methods

        private static string GetQueryString()
        {
            StringBuilder qString = new StringBuilder();
            qString.Append(GetPortalURL());
            qString.Append("/DocumentLibraryHandler.ashx?");
            qString.Append("lastupdateddt=");
            // Sends the server time stored from the last reply, in the same format as the stored
            // stamps.
            qString.Append(GetDTLastUpdated().ToString("yyyy-MM-ddTHH:mm:ss"));
            return qString.ToString();
        }

        private static string GetGetFileQueryString(int fileID)
        {
            StringBuilder qString = new StringBuilder();
            qString.Append(GetPortalURL());
            qString.Append("/Handlers/Public/FileRequestHandler.ashx?");
            qString.Append("fileid=");
            qString.Append(fileID.ToString());
            return qString.ToString();
        }

        public static string GetPortalURL()
        {
            var settings = Settings.GetSettings("GetPortalURL");
            string portalURL = settings.GetSettingValue("PortalURL", "");
            return "https://" + portalURL;
        }

        private static bool IsPortalEnabled
        {
            get
            {
                var settings = Settings.GetSettings("IsPortalEnabled");
                return settings.GetSettingValueBoolean("PortalEnabled", false);

            }
        }

        public static bool IsPortalSupported()
        {
            return (PortalComms.IsPortalEnabled && (PortalComms.GetPortalURL().Length > 8));
        }
        #endregion


    }
}
