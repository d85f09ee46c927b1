/*
 * Sends a list of files to the server, either straight away with retries or by handing each file
 * to the attachment queue and then starting a sync. Callers pass the paths and a send-now flag,
 * may set FileType and DisplayUserMessages, and then call Go, which picks one of the two paths.
 * When messages are enabled, both paths end with a message box. The current context is cast to an
 * Activity so the box can be shown on its UI thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common.ServerCommunication;
using static Aldator.Connect.Common.TSetupBase;

namespace Aldator.Connect.Common.Support
{
	public class AsynchSendFile	
	{
        #region Properties
        /// <summary>
        /// SendNow also uses the count of this list as the total in its summary message.
        /// </summary>
        private List<string> m_filePaths;

        /// <summary>
        /// Label used in alerts, in the message text and in the message box title. It defaults to
        /// "log".
        /// </summary>
        private string m_fileType = "log";
		public string FileType
		{
		    get 
            {
                return m_fileType;
            }
		    set 
            {
                m_fileType = value;
            }
		}

        /// <summary>
        /// When false, no message box is shown, and SendNow also skips the extra sync it starts
        /// after a partial failure.
        /// </summary>
        private bool m_displayUserMessages = true;
        public bool DisplayUserMessages
        {
            get
            {
                return m_displayUserMessages;
            }
            set
            {
                m_displayUserMessages = value;
            }
        }

        #endregion Properties

        
        private bool m_sendFileNow = true;

        /// <summary>
        /// Keeps the caller's list itself rather than a copy, so changes made to it before Go is
        /// called are seen.
        /// </summary>
        public AsynchSendFile(List<string> filePaths, bool sendFileNow)
        {
            m_filePaths = filePaths;
            m_sendFileNow = sendFileNow;
        }

        public AsynchSendFile(string[] filePaths, bool sendFileNow)
        {
            m_filePaths = new List<string>(filePaths);
            m_sendFileNow = sendFileNow;
        }

        public void Go()
        {
            if (m_sendFileNow)
            {
                SendNow();
            }
            else
            {
                SendInQueue();
            }
        }

        private void SendNow()
        {
            int successCount = 0;
            foreach (string path in m_filePaths)
            {
                try
                {
                    // The loop stops at the first non-empty result. Because tries is raised before
                    // each call and tested against 5 first, it makes up to six attempts (tries 1
                    // to 6).
                    int maximumTries = 5;
                    int tries = 0;
                    string result = "";
                    while (result == "" && tries <= maximumTries)
                    {
                        tries++;
						result = BaseHttpFuncs.SendFileToTheServerNow(path, true);
                    }
                    // Counting a success, queuing a failure and deleting a sent file all happen
                    // only when the system database file exists. Otherwise the file stays where it
                    // is, is not queued and is not counted as sent, even if the server returned an
                    // id.
                    if (File.Exists(Database.SystemDatabase.SystemDatabaseFile))
                    {
                        // IsSetup is forced to true only around the calls below and is put back in
                        // finally, so a database that was not set up stays marked that way
                        // afterwards.
                        bool wasSystemDBSetup = Database.SystemDatabase.IsSetup;
                        try
                        {
                            if (!wasSystemDBSetup)
                            {
                                Database.SystemDatabase.IsSetup = true;
                            }
                            if (result == "")
                            {
                                // Failed files go to the attachment queue under the "Log" kind,
                                // whatever FileType is.
                                AttachmentsFuncs.SendAttachmentToServerFullPath(path, 0, true, "Log");
                                AlertHandler.SendAlert(5324, "Unable to send " + FileType + " file now, sending it in filequeue.");
                            }
                            else
                            {
                                successCount++;
                                AlertHandler.SendAlert(5321, FileType + " " + path + " has been sent to the server. Server returned id " + result);
                                // The local file is removed only after the server has returned an
                                // id for it.
                                IOFuncs.DeleteFileSafe(path);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.WriteLog("A problem occurred sending logs in the queue", ELogType.Error);
                            Log.WriteErrorLog(ex);
                        }
                        finally
                        {
                            if (!wasSystemDBSetup)
                            {
                                Database.SystemDatabase.IsSetup = false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure for one file is alerted, and the loop moves on to the next path.
                    AlertHandler.SendAlert(5439, "A problem occurred sending file [" + path + "] to the server", ex, 5);
                }
            }
            if (DisplayUserMessages)
            {
                string message;
                // An empty list counts as all sent (0 of 0). With three files of which two were
                // sent, the text reads "2 out of 3 ... files", and a sync is started to push the
                // rest.
                if (successCount == m_filePaths.Count)
                {
                    message = "All " + FileType + " files were sent to the server";
                }
                else
                {
                    message = successCount.ToString() + " out of " + m_filePaths.Count.ToString() + " " + FileType + " files were sent to the server. The remainder will be sent at the next sync";
                    BaseHttpFuncs.SynchronizeWithServer();
                }
                ActivitySupport.RunOnActivityThread((Activity)AppStorage.GetAppStorageInstance().ContextManager.CurrentContext, () =>
                {
                    MessageBox.Show(message, FileType + " Status");
                });
            }
        }


        /// <summary>
        /// Queues every path without trying a direct send, then always starts a sync, whether or
        /// not a message is shown.
        /// </summary>
        private void SendInQueue()
        {
            foreach (string path in m_filePaths)
            {
                AttachmentsFuncs.SendAttachmentToServerFullPath(path, 0, true, "Log");
            }
            if (DisplayUserMessages)
            {
                ActivitySupport.RunOnActivityThread((Activity)AppStorage.GetAppStorageInstance().ContextManager.CurrentContext, () =>
                {
                    MessageBox.Show(FileType + " Files will be sent at the next sync", "Log Status");
                });
            }
            BaseHttpFuncs.SynchronizeWithServer();
        }

	}
}
