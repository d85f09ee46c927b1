using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.Common.Support;
using Aldator.ConnectMobile4.Support;

namespace Aldator.ConnectMobile4.Support
{
    public class CrashDumpManager
    {
        #region Member
        // At this time, I was not sure if I would like the unhanded Android crash exception handling
        // to pop up a toast to the user to say that there is an unprocessed crash dump. Hence the 
        // m_displayUserMessages
        private static bool m_displayUserMessages;
        // The reason the logs are being sent
        private static AndroidLogReason m_reason;
        #endregion

        #region Constructor
        static CrashDumpManager()
        {
        }
        #endregion

        #region Public Methods
        public static string[] GetAllCrashDumpsToProcess()
        {
            string crashDumpFolder;
            if (!SendAndroidLog.GetCrashDumpFolder(out crashDumpFolder))
            {
                return null;
            }

            // Returns every file in the folder, not only crash dumps; the Processed folder is a
            // subfolder so its files are not listed.
            return Directory.GetFiles(crashDumpFolder);
        }

        // Sends all unprocessed crashes
        public static void SendAllUnprocessedCrashes()
        {
            string crashDumpFolder;
            if (!SendAndroidLog.GetCrashDumpFolder(out crashDumpFolder))
            {
                return;
            }
            var crashFileNames                      = Directory.GetFiles(crashDumpFolder);
            // Copy all the files to the attachments folder
            var attachments                         = Connect.Common.Support.SendLogManagerBase.MoveFilesToAttachmentsFolder(new List<string>(crashFileNames));
            var fileNames                           = SendAndroidLog.GetAllLogsToSend(crashFileNames);
            fileNames.AddRange(attachments);

            // Create the object to send the file asynchronously
            var asynchSendFile                      = new AsynchSendFile(fileNames, true);
            asynchSendFile.DisplayUserMessages      = m_displayUserMessages;            //True if a toast should be displayed
            asynchSendFile.FileType                 = "Crash Dump";
            asynchSendFile.Go();
            // Moved straight after Go returns, so an upload that later fails does not leave them
            // for another attempt.
            SendAndroidLog.MoveCrashDumpsToProcessedFolder(crashFileNames);
        }

        // Sends the Android and Connect logs to the server. Can either send them as a result of a crash or when Connect Mobile did not close properly
        public static void ReadAndSendAndroidLog(AndroidLogReason reason)
        {
            ReadAndSendAndroidLog(reason, false);
        }

        // Sends the Android and Connect logs to the server. Can either send them as a result of a crash or when Connect Mobile did not close properly
        public static void ReadAndSendAndroidLog(AndroidLogReason reason, bool displayUserMessages)
        {
            m_displayUserMessages       = displayUserMessages;
            // Stored in statics for the thread method to read; two quick calls can overwrite the
            // values before the first thread reads them.
            m_reason                    = reason;

            // Run on a separate thread
            var t                       = new Thread(DoReadAndSendAndroidLog);
            t.Start();
        }

        // Performs work to send logs
        public static void DoReadAndSendAndroidLog()
        {
            bool isCrashDump;

            // A crash and a bad logout are both sent as crash dumps; any other reason is sent as
            // an ordinary log.
            if (m_reason == AndroidLogReason.Crash || m_reason == AndroidLogReason.DidNotLogOutProperly)
            {
                isCrashDump             = true;
            }
            else
            {
                isCrashDump             = false;
            }

            var sentAndroidLog          = new SendAndroidLog(m_displayUserMessages);
            var reason                  = sentAndroidLog.ReadAndSendAndroidLog(isCrashDump);
            // An empty result from the send skips the bad-logout alert.
            if (reason != "" && m_reason == AndroidLogReason.DidNotLogOutProperly)
            {
                SendDidNotLogOutAlerts();
            }
        }

        // Sends an alert that Connect Mobile did not log out properly
        private static void SendDidNotLogOutAlerts()
        {
            // Alerts cannot be sent if user is not registered on the designated phone
            if (System.IO.File.Exists(Aldator.Connect.Common.TSetupBase.Database.SystemDatabase.SystemDatabaseFile))
            {
                bool isSetup                = false;
                try
                {
                    isSetup                 = Aldator.Connect.Common.TSetupBase.Database.SystemDatabase.IsSetup;
                    // IsSetup is forced on so the alert can be sent, and the old value is restored
                    // in finally even when sending throws.
                    Aldator.Connect.Common.TSetupBase.Database.SystemDatabase.IsSetup     = true;
                    var alertID             = 5923;
                    var logType             = ELogType.Error;
                    AlertHandler.SendAlert(alertID, "Connect Mobile did not log out properly. Android and Connect logs sent to the server");
                    Aldator.Common.Log.WriteLog("Connect Mobile did not log out properly. Android and Connect logs sent to the server", logType);
                }
                catch (Exception e)
                {
                    Aldator.Common.Log.WriteLog("Could not send alert when recovering from a crash: " + e.Message, ELogType.Error);
                }
                finally
                {
                    Aldator.Connect.Common.TSetupBase.Database.SystemDatabase.IsSetup        = isSetup;
                }
            } 
        }

        // Removes old processed crash dumps
        public static void RemoveOldProcessedCrashDumps(int noDaysCutOff)
        {
            try
            {
                string crashDumpFolder;
                if (!SendAndroidLog.GetCrashDumpFolder(out crashDumpFolder))
                {
                    return;
                }
                if (!Directory.Exists(crashDumpFolder))
                {
                    return;
                }
                // Change the folder to the processed folder
                crashDumpFolder             += "Processed/";
                if (!Directory.Exists(crashDumpFolder))
                {
                    return;
                }
                // Abs makes a negative count act like a positive one, e.g. 7 or -7 both give a
                // cut-off seven days ago.
                DateTime dtCutOff           = Aldator.Common.TConverting.GetCurrentDT().AddDays(Math.Abs(noDaysCutOff) * -1);
                var fileNames               = Directory.GetFiles(crashDumpFolder);
                foreach (var fileName in fileNames)
                {
                    DateTime dtOfFile;
                    try
                    {
                       dtOfFile            = SendAndroidLog.GetDTFromCrashDumpFileName(fileName);
                    }
                    catch (FormatException)        // User may have reset their mobile, the dump file is encrypted so cannot be decrypted.
                    {
                        // Just delete the file then
                        File.Delete(fileName);
                        continue;
                    }
                    catch (Exception)
                    {
                        Aldator.Common.Log.WriteLog("A problem occurred deleting crash dump [" + fileName + "]", ELogType.Info);
                        // Any other error stops the whole loop and reaches the outer catch, which
                        // sends an alert.
                        throw;
                    }

                    if (dtOfFile < dtCutOff)        // then delete the file
                    {
                        File.Delete(fileName);
                    }
                }
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(5794, "A problem occurred removing old processed crash dumps",
                    e, 2);
            }
        }
        #endregion
    }
}
