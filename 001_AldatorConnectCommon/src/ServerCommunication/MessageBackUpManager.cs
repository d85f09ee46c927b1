/*
 * Keeps raw server messages and reply strings as text files in a BackUp folder under the log
 * folder, so that data from a failed or partial receive is kept on disk. SaveMessage writes
 * <GUID>.txt when a response status is not Successful, and deletes that same file once a response
 * with that GUID succeeds. DeleteMessage removes the file by GUID directly. SaveReply and
 * DeleteReply do the same for reply strings, whose file names are built from the message GUID, the
 * reply Id and the BackupGUID. Write failures are reported through AlertHandler codes instead of
 * being thrown, while the two delete methods let File.Delete errors reach the caller.
 */
using System;
using System.IO;
using System.Security;
using System.Text;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Common.Exceptions;

namespace Aldator.Connect.Common.ServerCommunication
{
    public static class MessageBackUpManager
    {
        public static void SaveMessage(MobileCommunicationStatusData responseData)
        {
            // The exclusion is created before the save and disposed in finally, so it is released
            // even when SaveMessageUnsafe throws, for example from CreateDirectory, which runs
            // outside its try.
            var storageExclusion = new AppStorageExclusion("MessageSaving");
            try
            {
                SaveMessageUnsafe(responseData);
            }
            finally
            {
                storageExclusion.Dispose();
            }
        }

        /// <summary>
        /// Branches on ResponseStatus. Any status other than Successful records why the data looks
        /// incomplete and writes the data to disk, while Successful removes any earlier backup with
        /// the same GUID.
        /// </summary>
        static void SaveMessageUnsafe(MobileCommunicationStatusData responseData)
        {
            // A null response is only logged; no file is created or deleted.
            if (responseData == null)
            {
                Log.WriteLog("responseData is null", ELogType.Default);
                return;
            }
            var backUpDir = TSetupBase.Dirs.LogFolder + "/BackUp/";
            string logStr;
            if (responseData.ResponseStatus != CommunicationStatus.Successful)
            {
                // Details are cleared first, so CurrentCommStatusDetails ends up holding the last
                // problem found below, or stays cleared when there is none.
                OnDemandProcessing.ClearCommStatusDetails();
                // Both data and a positive header length are present, so they are compared.
                // Example: 40 bytes received gives an upper bound of 39, which is below a header
                // length of 100, so alert 5533 is raised.
                if (responseData.ServerData != null && responseData.ContentLengthFromHeader > 0)
                {
                    if (responseData.ServerData.GetUpperBound(0) < responseData.ContentLengthFromHeader)
                    {
                        logStr = "Server length:[" + responseData.ServerData.GetUpperBound(0) +
                                 "] is not equal Message length from auth header:[" +
                                 responseData.ContentLengthFromHeader + "]";
                        OnDemandProcessing.CurrentCommStatusDetails = logStr;
                        AlertHandler.SendAlert(5533, logStr, null, 4);
                    }
                }
                else
                {
                    // Reached when the data is null or the header length is zero or less. The two
                    // checks are independent, so both alerts can fire, and the second message then
                    // overwrites the first in CurrentCommStatusDetails.
                    if (responseData.ServerData == null || responseData.ServerData.GetUpperBound(0) == 0)
                    {
                        logStr = "Server data null or empty";
                        OnDemandProcessing.CurrentCommStatusDetails = logStr;
                        AlertHandler.SendAlert(5534, logStr, null, 4);
                    }
                    if (responseData.ContentLengthFromHeader == 0)
                    {
                        logStr = "Message length from auth header 0";
                        OnDemandProcessing.CurrentCommStatusDetails = logStr;
                        AlertHandler.SendAlert(5829, logStr, null, 4);
                    }
                }
                if (!Directory.Exists(backUpDir))
                {
                    Directory.CreateDirectory(backUpDir);
                }
                // Checked again after creating, so a folder that still does not exist raises alert
                // 5535 and stops the save before the StreamWriter is opened.
                if (!Directory.Exists(backUpDir))
                {
                    AlertHandler.SendAlert(5535, "Could not create backup directory [" + backUpDir + "]", null, 3);
                    return;
                }
                // There is one file per message GUID: a later failure for the same GUID overwrites
                // it, and a later success deletes it.
                var backUpFilePath = backUpDir + responseData.GUID + ".txt";
                try
                {
                    if (responseData.ServerData != null)
                    {
                        var tw = new StreamWriter(backUpFilePath);
                        // The bytes are decoded as UTF-8 text before writing, so the file holds
                        // that decoded string rather than the raw bytes.
                        tw.Write(Encoding.UTF8.GetString(responseData.ServerData));
                        tw.Close();
                        Log.WriteLog("Saving message incomplete receiving failure backup file to:" + backUpFilePath,
                            ELogType.SyncLog);
                    }
                    else
                    {
                        Log.WriteLog("Not saving data to backup file as ResponseData.ServerData is null",
                            ELogType.SyncLog);
                    }
                }
                catch (SecurityException ex)
                {
                    var strError = "Unable to save message receiving failure backup file - SecurityException";
                    OnDemandProcessing.CurrentCommStatusDetails = strError;
                    AlertHandler.SendAlert(5536, strError, ex, 1);
                }
                catch (Exception ex)
                {
                    String strError;
                    // Building the message is guarded on its own, so a failure while reading
                    // ex.Message still leaves a fixed text for the log and the alert.
                    try
                    {
                        strError = "Unable to save message receiving failure backup file [" + ex.Message + "]";
                    }
                    catch (Exception)
                    {
                        strError = "An error has occurred trying to backup the message when receiving failure occurred";
                    }
                    Log.WriteLog(strError, ELogType.Debug_New);
                    OnDemandProcessing.CurrentCommStatusDetails = strError;
                    AlertHandler.SendAlert(5537, strError, ex, 3);
                }
            }
            else
            {
                // This is the same path as in the failure branch, so a successful reply for a GUID
                // cleans up the backup left by an earlier failed attempt.
                var backUpFilePath = backUpDir + responseData.GUID + ".txt";
                if (File.Exists(backUpFilePath))
                {
                    Log.WriteLog("No longer neeed to backup message file [" + backUpFilePath + "]",
                        ELogType.SyncLog);
                    try
                    {
                        File.Delete(backUpFilePath);
                    }
                    catch (Exception ex)
                    {
                        AlertHandler.SendAlert(5538,
                            "An error occurred trying to delete a backup message file [" + ex.Message + "]", ex, 4);
                    }
                }
            }
        }

        /// <summary>
        /// An empty GUID or a missing file means there is nothing to do. A failing File.Delete is
        /// not caught and reaches the caller.
        /// </summary>
        public static void DeleteMessage(string guid)
        {
            var backUpFilePath = TSetupBase.Dirs.LogFolder + "/BackUp/" + guid + ".txt";
            if (guid == "" || !File.Exists(backUpFilePath))
            {
                return;
            }
            File.Delete(backUpFilePath);
        }

        public static void SaveReply(ServerResponseData.ServerResponseItem reply, ICommunicationStatusData responseData,
            string replyString)
        {
            // Replies without a BackupGUID are never saved, so DeleteReply finds no file for them.
            if (reply.BackupGUID == null)
            {
                return;
            }

            var backUpDir = TSetupBase.Dirs.LogFolder + "/BackUp/";
            if (!Directory.Exists(backUpDir))
            {
                Directory.CreateDirectory(backUpDir);
            }
            if (!Directory.Exists(backUpDir))
            {
                AlertHandler.SendAlert(5581, "Could not create backup directory [" + backUpDir + "]", null, 2);
                return;
            }
            // The name is Reply_<message Guid>_<Id>_<BackupGUID>.txt; DeleteReply matches
            // on the first two parts with a wildcard.
            var backUpFilePath = backUpDir + "Reply_" + responseData.GUID + "_" + reply.Id.ToString() + "_" +
                                 reply.BackupGUID + ".txt";
            try
            {
                Log.WriteLog("Saving reply backup file to:" + backUpFilePath, ELogType.SyncLog);
                var tw = new StreamWriter(backUpFilePath);
                tw.Write(replyString);
                tw.Close();
            }
            catch (SecurityException ex)
            {
                var strError = "Unable to save reply failure to backup file - SecurityException";
                AlertHandler.SendAlert(5582, strError, ex, 0);
            }
            catch (Exception ex)
            {
                var strError =
                    "Unable to save reply failure to backup file - [" + ex.Message +
                    "] [" + ex.GetType().Name + "] [" + ex.StackTrace + "]";
                AlertHandler.SendAlert(5583, strError, ex, 2);
            }
        }

        /// <summary>
        /// Deletes only when exactly one file matches. Several matches raise alert 5584 and none of
        /// them is deleted, and no match does nothing. The BackUp folder must already exist,
        /// because Directory.GetFiles throws when it does not.
        /// </summary>
        public static void DeleteReply(int id, string guid)
        {
            var backupDir = TSetupBase.Dirs.LogFolder + "/BackUp/";
            // The pattern "Reply_<guid>_<id>_*" ends the id at the separator, so id 1 does not
            // match files for 12 and 13.
            var backupFiles = Directory.GetFiles(backupDir, "Reply_" + guid + "_" + id + "_*.txt", SearchOption.TopDirectoryOnly);
            if (backupFiles.Length == 1)
            {
                File.Delete(backupFiles[0]);
                Log.WriteLog("Deleted [" + backupFiles[0] + "]", ELogType.Undetermined);
            }
            if (backupFiles.Length > 1)
            {
                AlertHandler.SendAlert(5584, "Multiple backedup replies found for Guid [" + guid + "].", 5);
            }
        }
    }
}
