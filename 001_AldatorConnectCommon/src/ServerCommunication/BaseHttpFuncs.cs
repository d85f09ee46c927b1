/*
 * Builds request messages and either posts them to the server over HTTP straight away or stores
 * them in SQLite queue tables, with a second queue and helpers for uploading and downloading
 * files. Immediate sends go through SendConnectDocumentToServer to SendItem and the shared
 * TPostMan. Queued sends go through AddConnectDocumentToQueue to AddMessageToDBQueue. A sync
 * thread started by PrepareForSync runs DoServerSynchronise, which validates with the server if
 * needed, raises ServerSynchroniseEvent, drains the message queue and, only if that fully
 * succeeded, the file queue. Much of the shared state lives in AppStorage's ServerCache rather
 * than in static fields: the post man, the sync and main threads, several flags and their lock
 * objects. The server port is swapped for a file port for some sends and put back in finally
 * blocks, so the URL properties must be read while the swap is in effect.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Common.Exceptions;
using Exception = System.Exception;
using eAlertLevel = Aldator.Connect.Common.AlertLevel;

namespace Aldator.Connect.Common.ServerCommunication
{
    /// <summary>
    /// Inherits ServerConnected, SendingInProcess and the MessageProcessingInProcess counter calls
    /// from BaseHttpFuncs_Core; the methods here read and set those members directly.
    /// </summary>
    public class BaseHttpFuncs : BaseHttpFuncs_Core
    {
        #region Fields

        /// <summary>
        /// Backing field for OverrideSyncOnStart; it is public, so code can set it directly as well
        /// as through the property.
        /// </summary>
        public static bool m_overrideSyncOnStart = false;
        /// <summary>
        /// Next request id handed out by RID; zero means not yet seeded, and RID seeds it from the
        /// clock on the next read.
        /// </summary>
        private static long m_RID;
        /// <summary>
        /// Set true while ServerSynchronise holds the sync lock and reset in its finally, so it
        /// reads false again even after an exception or a thread abort.
        /// </summary>
        public static bool ThreadRunning;
        /// <summary>
        /// Stamped with the current time at the start of each run of DoRunSeparateThread.
        /// </summary>
        public static DateTime TimeSyncThreadStarted;
        public static TimeSpan ActiveTimeSpanSyncThreadStart;

        #endregion

        #region TAdminSynchroniseParams

        /// <summary>
        /// Immutable set of switches for one sync run. DoServerSynchronise reads SyncMessageQueue
        /// and SyncFileQueue itself and passes the whole object to ServerSynchroniseEvent handlers,
        /// which are the only code here that can read SendGPSReadings.
        /// </summary>
        public class TAdminSynchroniseParams
        {
            #region Fields

            private readonly bool m_SendGPSReadings = true;
            private readonly bool m_SyncMessageQueue = true;
            private readonly bool m_SyncFileQueue = true;

            #endregion

            /// <summary>
            /// The parameter order is GPS, message queue, file queue; the assignments below are in
            /// a different order, but each parameter lands in its matching field.
            /// </summary>
            public TAdminSynchroniseParams(
                bool aSendGPSReadings, bool aSyncMessageQueue, bool aSyncFileQueue)
            {
                m_SendGPSReadings = aSendGPSReadings;
                m_SyncFileQueue = aSyncFileQueue;
                m_SyncMessageQueue = aSyncMessageQueue;
            }

            public bool SendGPSReadings => m_SendGPSReadings;
            public bool SyncMessageQueue => m_SyncMessageQueue;
            public bool SyncFileQueue => m_SyncFileQueue;
        }

        #endregion

        /// <summary>
        /// Signature of the single handler that DoProcessServerResponse forwards replies to: the
        /// reply message, its command list, and the request it answers.
        /// </summary>
        public delegate void ProcessServerResponseDel(
            ConnectMessage cmResponse,
            ConnectCommandList cclResponse,
            ConnectMessage sentMessage);

        #region MessageIDGenerator

		/// <summary>
		/// Hands out increasing message ids seeded from the clock. The counter is a static field,
		/// but its lock object is kept in ServerCache, so every caller in the process serialises on
		/// that one object.
		/// </summary>
		private static class MessageIDGenerator
		{
			#region Fields

			private static long m_Value = 0L;

			#endregion Fields

			#region Properties

			/// <summary>
			/// Creates the lock object in ServerCache on first use. Monitor.Enter and Monitor.Exit
			/// each read this property, so the stored object must not change between them, or Exit
			/// would target an object whose lock is not held.
			/// </summary>
			private static object m_SyncRoot
			{
				get
				{
					object result = AppStorage.GetAppStorageInstance().ServerCache.MessageIDSyncRoot;
					if (result == null)
					{
						result = new object();
						AppStorage.GetAppStorageInstance().ServerCache.MessageIDSyncRoot = result;
					}
					return result;
				}
			}

			/// <summary>
			/// Returns the current counter and then increments it, all under the lock, so two
			/// callers never get the same id from one seed. The first read, or any read while the
			/// counter is below 1, seeds it from the clock first.
			/// </summary>
			public static long Value
			{
				get
				{
					bool lockTaken = false;
					try
					{
						Monitor.Enter(m_SyncRoot, ref lockTaken);
						// The counter is zero only before the first seed; a seeded value is a
						// 17-digit positive number, so after seeding this test stays false.
						if (m_Value < 1)
						{
							GenerateInitValue();
						}
						// Post-increment: a seeded value S is returned as S, and the next call
						// returns S+1.
						return m_Value++;
					}
					finally
					{
						if (lockTaken)
						{
							Monitor.Exit(m_SyncRoot);
						}
					}
				}
			}

			#endregion Properties

			#region Methods

			/// <summary>
			/// Re-seeds the counter from the clock without handing out an id.
			/// </summary>
			public static void ResetValue()
			{
				bool lockTaken = false;
				try
				{
					Monitor.Enter(m_SyncRoot, ref lockTaken);
					GenerateInitValue();
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(m_SyncRoot);
					}
				}
			}

			/// <summary>
			/// Re-seeds the counter and at once gives the message a fresh id. Value takes the same
			/// lock again inside this one; Monitor locks are re-entrant on the same thread, so this
			/// does not deadlock.
			/// </summary>
			public static void ResetValue(ConnectMessage message)
			{
				bool lockTaken = false;
				try
				{
					Monitor.Enter(m_SyncRoot, ref lockTaken);
					GenerateInitValue();
					message.MessageID = Value.ToString();
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(m_SyncRoot);
					}
				}
			}

			private static void GenerateInitValue()
			{
				// Formats the current time as yyyyMMddHHmmssfff, year through milliseconds, and
				// parses those 17 digits as the new counter. Ids issued afterwards count up from
				// it, and two seeds within the same millisecond start from the same value.
				m_Value = long.Parse(TConverting.GetCurrentDT().ToString("yyyyMMddHHmmssfff"));
			}

			#endregion Methods
		}

		#endregion

        /// <summary>
        /// Counts the rows in the queue table. It returns true only when the query succeeds and the
        /// count is 0; a query failure is alerted and reported as not empty.
        /// </summary>
        public static bool IsMessageQueueEmpty()
        {
			bool queueIsEmpty = false;
	        try
	        {
		        DataTable dt = DatabaseSQLite.ExecuteQuery(
					TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT count(*) FROM queue");
		        // A result set with no rows leaves the answer false.
		        if (dt.Rows.Count > 0)
		        {
			        queueIsEmpty = dt.Rows[0][0].ToString().ToInt() == 0;
		        }
	        }
	        catch (Exception ex)
	        {
		        AlertHandler.SendAlert(
					5675,
					"A problem occurred checking if the message queue was empty",
			        ex,
			        eAlertLevel.alSMSENGINEERS);
	        }
	        return queueIsEmpty;
        }

        #region Properties

        /// <summary>
        /// Job sheet URL template; callers fill {0} with the job and {1} with the
        /// showdespatchervisibleonly value through string.Format. Server address, port, company and
        /// user are read again at each access.
        /// </summary>
        public static string JobSheetHttpUrl => TSetupBase.User.ServerURL + ":" +
            TSetupBase.User.ServerPort + "/jobsheet?company=" +
            TSetupBase.User.CompanyID +
            "&user=" +
            TSetupBase.User.UserID + "&job={0}&showdespatchervisibleonly={1}";

        #endregion Properties

        #region Methods

        /// <summary>
        /// Has the DoWork handler signature, so it can run as a BackgroundWorker step. It blocks
        /// the caller until a running sync thread ends, and first raises that thread to highest
        /// priority. With no sync thread, or no sync in progress, it returns at once.
        /// </summary>
        public static void WaitForPrecedingCommunication(object o, DoWorkEventArgs args)
        {
            if (SyncThread != null)
            {
                if (ServerSynchroniseInProgress)
                {
                    SyncThread.Priority = ThreadPriority.Highest;
                    SyncThread.Join();
                }
            }
        }

        #region ProcessServerResponse event handling

        /// <summary>
        /// Holds at most one handler when set through AssignProcessServerResponseEvent;
        /// DoProcessServerResponse raises it.
        /// </summary>
        public static event ProcessServerResponseDel ProcessServerResponseEvent;

        /// <summary>
        /// Adds the handler only when none is set. A later call with another handler is logged and
        /// ignored, so the first registration wins until UnAssignProcessServerResponseEvent clears
        /// it.
        /// </summary>
        public static void AssignProcessServerResponseEvent(ProcessServerResponseDel del)
        {
            if (ProcessServerResponseEvent == null)
            {
                Log.WriteLog("Server response event assigned", ELogType.lotData);
                ProcessServerResponseEvent += del;
            }
            else
            {
                Log.WriteLog("Not assigning server response event as it is already assigned", ELogType.lotData);
            }
        }

        /// <summary>
        /// Removes every handler at once by assigning null, which a class may do to its own event.
        /// </summary>
        public static void UnAssignProcessServerResponseEvent()
        {
            if (ProcessServerResponseEvent != null)
            {
                Log.WriteLog("Server response event unassigned", ELogType.lotData);
                ProcessServerResponseEvent = null;
            }
            else
            {
                Log.WriteLog(
                    "Not unassigning server response event as it is already unassigned",
                    ELogType.lotData);
            }
        }

        #endregion ProcessServerResponse event handling

        /// <summary>
        /// Property over the public m_overrideSyncOnStart field; the field and the property reach
        /// the same value.
        /// </summary>
        public static bool OverrideSyncOnStart
		{
            get => m_overrideSyncOnStart;
		    set => m_overrideSyncOnStart = value;
		}
		
        #region PostMan

        /// <summary>
        /// Guards reads of the shared TPostMan. This lock object is a static field, while the
        /// TPostMan instance itself lives in ServerCache.
        /// </summary>
        static object m_PostManSyncRoot = new object();

        /// <summary>
        /// Returns the TPostMan stored in ServerCache. It creates and stores a new one when the
        /// slot is empty or holds an object of another type, and any settings held on the replaced
        /// object are lost.
        /// </summary>
        static TPostMan m_PostMan
        {
            get
            {
                object result = AppStorage.GetAppStorageInstance().ServerCache.PostMan;
                if (result == null || !(result is TPostMan))
                {
                    result = new TPostMan();
                    AppStorage.GetAppStorageInstance().ServerCache.PostMan = result;
                }
                return (TPostMan) result;
            }
        }

        /// <summary>
        /// Public access to the shared TPostMan. The lock covers only fetching or creating the
        /// instance; calls made on the returned object run outside it.
        /// </summary>
        public static TPostMan PostMan
        {
            get
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(m_PostManSyncRoot, ref lockTaken);
                    return m_PostMan;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(m_PostManSyncRoot);
                    }
                }
            }
        }

        /// <summary>
        /// Thin pass-through to the shared TPostMan; this overload passes an explicit authorisation
        /// level.
        /// </summary>
        public static MobileCommunicationStatusData SendHTTPGet(string aURL, EAuthLevel eAuthLevel)
        {
            return PostMan.SendHTTPGet(aURL, eAuthLevel);
        }

        /// <summary>
        /// Same GET through TPostMan's overload that takes no level argument.
        /// </summary>
        public static MobileCommunicationStatusData SendHTTPGet(string aURL)
        {
            return PostMan.SendHTTPGet(aURL);
        }

        /// <summary>
        /// Queues rather than sends: the message is written to the queue table and goes out during
        /// a later sync.
        /// </summary>
        public static void SendConnectDocument(ConnectMessage cmRequest, string aDescription, SendPortMode filePortMode = SendPortMode.Normal)
        {
            AddConnectDocumentToQueue.SendConnectDocument(cmRequest, aDescription, filePortMode);
        }

        /// <summary>
        /// Builds a message from the command parts and queues it through AddConnectDocumentToQueue.
        /// </summary>
        public static void SendConnectDocument(
            string aModule,
            string aCommand1,
            string aCommand2,
            string aCommand3,
            string aReference,
            string aJobID,
            string aDescription,
            SendPortMode filePortMode)
        {
            AddConnectDocumentToQueue.SendConnectDocument(
                aModule, aCommand1, aCommand2, aCommand3, aReference, aJobID, aDescription, filePortMode);
        }

        /// <summary>
        /// Immediate send used by the admin validation methods. The post-count argument is passed
        /// along, and backUpReplies is always false here.
        /// </summary>
        private static ServerResponseData SendConnectDocumentNowEx(XmlDocument xDoc, int aMaxHTTPPosts)
        {
            return SendConnectDocumentToServer.SendConnectDocumentNowEx(xDoc, aMaxHTTPPosts, false);
        }

        /// <summary>
        /// Posts raw bytes without the portal header; SendFile uses it for uploads.
        /// </summary>
        private static MobileCommunicationStatusData SendHTTPPOSTBytes(
            string aURL, byte[] aPostData)
        {
            return PostMan.SendHTTPPOSTBytes(aURL, aPostData, false);
        }

        #region Sender and Receiver classes

        /// <summary>
        /// Immediate-send path. Every overload funnels into SendConnectDocumentNowEx(xDoc, count,
        /// backUpReplies), which posts through SendItem while the base class's in-process counter
        /// is raised.
        /// </summary>
        public static class SendConnectDocumentToServer
        {
            /// <summary>
            /// Converts the message to XML and carries its BackUpReplies setting into the send.
            /// </summary>
            public static ServerResponseData SendConnectDocumentNow(ConnectMessage cmRequest)
            {
                return SendConnectDocumentNow(ConnectMessageToXmlDocument(cmRequest), cmRequest.BackUpReplies);
            }

            /// <summary>
            /// Builds a request from the command parts; replies to these are never backed up.
            /// </summary>
            public static ServerResponseData SendConnectDocumentNow(
                string aModule,
                string aCommand1,
                string aCommand2,
                string aCommand3,
                string aReference,
                string aJobID)
            {
                return SendConnectDocumentNow(
                    CreateConnectDocument(aModule, aCommand1, aCommand2, aCommand3, aReference, aJobID), false);
            }

            private static ServerResponseData SendConnectDocumentNow(XmlDocument xDoc, bool backUpReplies)
            {
                return SendConnectDocumentNowEx(xDoc, backUpReplies);
            }

            /// <summary>
            /// Passes 3 as the post-count argument.
            /// </summary>
            public static ServerResponseData SendConnectDocumentNowEx(XmlDocument xDoc, bool backUpReplies)
            {
                return SendConnectDocumentNowEx(xDoc, 3, backUpReplies);
            }

            /// <summary>
            /// Returns null without sending once application closing has started, so callers must
            /// handle a null result. The closing check comes before the counter is raised, so a
            /// skipped send leaves the counter unchanged.
            /// </summary>
            public static ServerResponseData SendConnectDocumentNowEx(
                XmlDocument xDoc, int aMaxHTTPPosts, bool backUpReplies)
            {
                if (TSetupBase.ApplicationStatus.ClosingInProgress)
                {
                    Log.WriteLog(ELogLevel.logSpecial, "Canceling sending document because application is being closed",
                        ELogType.lotData);
                    return null;
                }

                // Raised before the try and lowered in its finally, so the in-process count stays
                // balanced even when sending throws.
                MessageProcessingInProcessInc();
                Log.WriteLog(ELogLevel.logSpecial,
                    "Entering {MessageProcessingInProcess} section, aMaxHTTPPosts=" + aMaxHTTPPosts.ToString() +
                    ", Document = " + xDoc.Name,
                    ELogType.lotData);
                try
                {
                    // Queue id -1 marks a message that is not in the queue table, so a message-id
                    // reset during retries is not written back anywhere. The normal port is used.
                    ServerResponseData responseData = SendItem(xDoc, "", -1, backUpReplies, false);
                    // ProcessErrors runs before the result is returned; any exception it throws
                    // reaches the caller after the finally has run.
                    responseData.ProcessErrors();
                    return responseData;
                }
                finally
                {
                    MessageProcessingInProcessDec();
                    // A pending main-thread abort is carried out only here, after a send finishes,
                    // so it happens between sends rather than during one. The flag is cleared
                    // before the loop starts, and the loop then aborts MainThread once a second
                    // until IsAppClosing is set elsewhere.
                    if (AbortMainThread)
                    {
                        WasMainThreadAborted = true;
                        Log.WriteLog("Aborting main thread - due to settings change", ELogType.lotWarning);
                        Processing.Setup(20);
                        Processing.Update("Closing Application");
                        AbortMainThread = false;
                        Processing.Setup(20);
                        Processing.Update("Restarting..");
                        // For reasons, the issuing of an Abort() to the main thread doesn't always take.
                        // So think about this carefully before trying to remove the "while" loop
                        while (!IsAppClosing)
                        {
                            MainThread.Abort();
                            Thread.Sleep(1000);
                        }
                    }

                    // Logged on every exit from the send, including exits by exception.
                    Log.WriteLog(ELogLevel.logSpecial,
                        "Exit {MessageProcessingInProcess} section for document " + xDoc.Name,
                        ELogType.lotData);
                }
            }
        }

        /// <summary>
        /// Deferred-send path. Messages are turned into XML, given an XML declaration, checked for
        /// encoding and inserted into the queue table for the sync thread to post later.
        /// </summary>
        public static class AddConnectDocumentToQueue
        {
            /// <summary>
            /// Makes the missing-user-id alert fire once per process; the log line is still written
            /// on every refusal.
            /// </summary>
            static bool m_noUserIdAlertSent = false;

            /// <summary>
            /// Overloads without aSaveLog set it to true.
            /// </summary>
            public static void SendConnectDocument(
                ConnectMessage cmRequest, string aDescription, SendPortMode filePortMode)
            {
                SendConnectDocument(cmRequest, aDescription, true, filePortMode);
            }

            public static void SendConnectDocument(
                string aModule,
                string aCommand1,
                string aCommand2,
                string aCommand3,
                string aReference,
                string aJobID,
                string aDescription,
                SendPortMode filePortMode)
            {
                SendConnectDocument(
                    aModule, aCommand1, aCommand2, aCommand3, aReference, aJobID, aDescription, true, filePortMode);
            }

            /// <summary>
            /// Messages built from command parts are never marked as admin sync; isAdminSync is
            /// passed as false.
            /// </summary>
            public static void SendConnectDocument(
                string aModule,
                string aCommand1,
                string aCommand2,
                string aCommand3,
                string aReference,
                string aJobID,
                string aDescription,
                bool aSaveLog,
                SendPortMode filePortMode)
            {
                SendConnectDocument(
                    CreateConnectDocument(aModule, aCommand1, aCommand2, aCommand3, aReference, aJobID),
                    aDescription,
                    aSaveLog,
                    false,
                    filePortMode);
            }

            /// <summary>
            /// Adds the XML declaration before serialising, so the stored text begins with it.
            /// </summary>
            private static void SendConnectDocument(
                XmlDocument xDoc, string aDescription, bool aSaveLog, bool isAdminSync, SendPortMode filePortMode)
            {
                xDoc.AddXMLDeclaration();
                AddMessageToDBQueue(xDoc.OuterXml, aDescription, aSaveLog, isAdminSync, filePortMode);
            }

            /// <summary>
            /// A message without a sender user id is logged with its data and dropped instead of
            /// being queued. Otherwise the message's own IsAdminSync value is stored with it.
            /// </summary>
            public static void SendConnectDocument(
                ConnectMessage cmRequest, string aDescription, bool aSaveLog, SendPortMode filePortMode)
            {
                if (cmRequest.CHeader.CSender.UserID == null || cmRequest.CHeader.CSender.UserID == "")
                {
                    if (!m_noUserIdAlertSent)
                    {
                        AlertHandler.SendAlert(5949, "Cannot save a message " +
                                                     cmRequest.CHeader.CCommandList.GetDisplayCommand() +
                                                     " to the database - the userid field is not populated",
                            eAlertLevel.alSMSENGINEERS);
                        m_noUserIdAlertSent = true;
                    }

                    Log.WriteLog(
                        "Could not send message, user id missing. Data: " +
                        cmRequest.CData.SaveToXML(new XmlDocument()).InnerXml,
                        ELogType.lotError);
                    // do not send this message!
                    // only send the messages with the user ids populated and that do not evaluate to "".
                    return;
                }
                SendConnectDocument(ConnectMessageToXmlDocument(cmRequest), aDescription, aSaveLog, 
                    cmRequest.IsAdminSync, filePortMode);
            }
        }

        #endregion Sender and Receiver classes

        #endregion PostMan

        #region SendConnectDocument

        /// <summary>
        /// Public queue entry point that lets the caller choose whether the insert is logged.
        /// </summary>
        public static void SendConnectDocument(
            ConnectMessage cmRequest, string aDescription, bool aSaveLog, SendPortMode filePortMode)
        {
            AddConnectDocumentToQueue.SendConnectDocument(cmRequest, aDescription, aSaveLog, filePortMode);
        }

        /// <summary>
        /// Sends at once and returns the processed reply, or null while the application is closing.
        /// </summary>
        public static ServerResponseData SendConnectDocumentNow(ConnectMessage cmRequest)
        {
            return SendConnectDocumentToServer.SendConnectDocumentNow(cmRequest);
        }

        /// <summary>
        /// Replaces the shared PostMan timeout for this one send and puts the earlier value back in
        /// finally, even when the send throws.
        /// </summary>
        public static ServerResponseData SendConnectDocumentNow(ConnectMessage cmRequest, int aTimeOut)
        {
            int originalTimeOut = PostMan.TimeOut;
            try
            {
                PostMan.TimeOut = aTimeOut;
                return SendConnectDocumentToServer.SendConnectDocumentNow(cmRequest);
            }
            finally
            {
                PostMan.TimeOut = originalTimeOut;
            }
        }

        /// <summary>
        /// Builds a message from the command parts and sends it at once.
        /// </summary>
        public static ServerResponseData SendConnectDocumentNow(
            string aModule, string aCommand1, string aCommand2, string aCommand3, string aReference,
            string aJobID)
        {
            return SendConnectDocumentToServer.SendConnectDocumentNow(
                aModule, aCommand1, aCommand2, aCommand3, aReference, aJobID);
        }

        #endregion SendConnectDocument

        #region SendHTTPPOST

        /// <summary>
        /// Plain POST of a string body, without the portal header.
        /// </summary>
        public static MobileCommunicationStatusData SendHTTPPOST(string aURL, string aPostData)
        {
            return PostMan.SendHTTPPOSTBytes(aURL, aPostData, false);
        }

        /// <summary>
        /// Request endpoint built from User.ServerURL and User.ServerPort at each read.
        /// SendItemWithFilePort relies on this: it swaps ServerPort, reads this property, then puts
        /// the port back.
        /// </summary>
        public static string HttpUrlRequest
        {
            get { return TSetupBase.User.ServerURL + ":" + TSetupBase.User.ServerPort + "" + "/request"; }
        }

        /// <summary>
        /// Same POST, with the caller choosing whether TPostMan adds the portal header.
        /// </summary>
        public static MobileCommunicationStatusData SendHTTPPOST(string aURL, string aPostData, bool addPortalHeader)
        {
            return PostMan.SendHTTPPOSTBytes(aURL, aPostData, addPortalHeader);
        }

        #endregion SendHTTPPOST

        #region SendFile

        /// <summary>
        /// Upload URL template; GetDataFromFile fills {0} with the file name and {1} with y or n
        /// for compression. Address and port come from settings, with fallbacks to the user's
        /// server values.
        /// </summary>
        private static string HttpUrlFileSend
        {
            get
            {
                return GetFileServerAddress() + ":" + GetFileServerPort() + "" + "/sendfile?filename={0}&compress={1}";
            }
        }

        /// <summary>
        /// Reads the FileServerAddresss setting only when the system database is set up. A blank
        /// value, a database that is not set up or a read error all fall back to User.ServerURL; a
        /// read error also raises a silent alert.
        /// </summary>
        private static string GetFileServerAddress()
        {
            string fileAddress = "";
            try
            {
                if (TSetupBase.Database.SystemDatabase.IsSetup)
                {
                    fileAddress = Settings.GetSettings("GetFileServerAddress").GetSettingValue("FileServerAddresss", "").Trim();
                }
            }
            catch (Exception exc)
            {
                AlertHandler.SendAlert(4904, "Error getting alternate file server address", exc, eAlertLevel.alSILENT);
                fileAddress = "";
            }
            if (fileAddress == "")
            {
                fileAddress = TSetupBase.User.ServerURL;
            }

            return fileAddress;
        }

        /// <summary>
        /// Same pattern for the port. The setting is used only when it is non-blank and its
        /// ToInt(-1) value is zero or more, so a setting of "-5" falls back to User.ServerPort
        /// while "8081" is kept.
        /// </summary>
        private static string GetFileServerPort()
        {
            string userServerPort = "";
            try
            {
                if (TSetupBase.Database.SystemDatabase.IsSetup)
                {
                    userServerPort = Settings.GetSettings("GetFileServerPort").GetSettingValue("FileServerPort", "").Trim();
                }
            }
            catch (Exception exc)
            {
                AlertHandler.SendAlert(4905, "Error getting alternate file server port", exc, eAlertLevel.alSILENT);
                userServerPort = "";
            }

            if (userServerPort == "" || userServerPort.ToInt(-1) < 0)
            {
                userServerPort = TSetupBase.User.ServerPort;
            }

            return userServerPort;
        }

        /// <summary>
        /// Builds the download URL for a file id, with y/n flags for compression and encryption,
        /// then appends authorisation. Level1 adds company, user and handheld id; Level2 adds a
        /// password hash with a fresh request id; any other level throws TConnectException.
        /// </summary>
        private static string HttpUrlFileGetRequest(
            int aFileID, bool aCompressed, bool aEncrypted, AuthorisationLevel aLevel)
        {
            string url = GetFileServerAddress() + ":" + GetFileServerPort() + "" + "/file?id=" +
                         aFileID.ToString() +
                         "&compress=" + (aCompressed ? "y" : "n") +
                         "&encrypt=" + (aEncrypted ? "y" : "n");

            if (aLevel == AuthorisationLevel.Level1)
            {
                url += GetAuthorisationLevel1();
            }
            else if (aLevel == AuthorisationLevel.Level2)
            {
                url += GetAuthorisationLevel2();
            }
            else
            {
                throw new TConnectException(
                    2736,
                    "Unknown Authorisation Level: " + aLevel.ToString());
            }
            return url;
        }

        #region Get an admin code

        /// <summary>
        /// These overloads default the company to the user's lower-cased CompanyID and the time to
        /// TConverting.GetCurrentDT.
        /// </summary>
        public static string GetAdminCode(DateTime dt)
        {
            return GetAdminCode(TSetupBase.User.CompanyID.ToLower(), dt);
        }

        public static string GetAdminCode()
        {
            return GetAdminCode(TSetupBase.User.CompanyID.ToLower(), TConverting.GetCurrentDT());
        }

        public static string GetAdminCode(string aCompanyID)
        {
            return GetAdminCode(aCompanyID, TConverting.GetCurrentDT());
        }

        /// <summary>
        /// Derives a four-digit code from a date and a company id. Year×month×day is divided by the
        /// sum of the lower-cased id's character codes. The digits after the decimal point of the
        /// invariant-culture result become the code, cut or right-padded with zeros to four. For id
        /// "abc" the sum is 97+98+99=294, and a product of 6000 gives 20.408163..., so the code is
        /// 4081.
        /// </summary>
        public static string GetAdminCode(string aCompanyID, DateTime dt)
        {
            // Only the empty string is rejected here; a null id fails at the ToLower call below
            // instead.
            if (aCompanyID == "")
            {
                throw new AldatorBaseException(
                    4337,
                    "Bad admin code request, company id is blank [" + aCompanyID + "]");
            }

            String adminCode = "";
            aCompanyID = aCompanyID.ToLower();
            int compCodeId = 0;
            // Character codes are summed as ints after ToLower, so "ABC" and "abc" give the same
            // code.
            foreach (char c in aCompanyID)
            {
                compCodeId += (int) c;
            }

            adminCode = ((((double) (dt.Year*dt.Month*dt.Day)/
                          (double) compCodeId)).ToString(CultureInfo.InvariantCulture));
            string[] decPlaces = adminCode.Split('.');
            // A whole-number quotient prints without a decimal point: 5880 over 294 is exactly 20,
            // so the code is 0000.
            if (decPlaces.Length <= 1)
            {
                adminCode = "0000";
            }
            else
            {
                adminCode = decPlaces[1];
                // Short fractions are padded on the right: 147 over 294 prints as 0.5, which gives
                // 5000.
                if (adminCode.Length < 4)
                {
                    do
                    {
                        adminCode = adminCode + "0";
                    } while (adminCode.Length < 4);
                }
                else if (adminCode.Length > 4)
                {
                    // Longer fractions keep only their first four digits.
                    adminCode = adminCode.Substring(0, 4);
                }
            }
            return adminCode;
        }

        #endregion Get an admin code

        /// <summary>
        /// Level-1 authorisation appends company, user and handheld id as query parameters,
        /// inserted exactly as they are stored.
        /// </summary>
        public static string GetAuthorisationLevel1()
        {
            return string.Format("&company={0}&user={1}&hhid={2}",TSetupBase.User.CompanyID, 
                TSetupBase.User.UserID, TSetupBase.User.HandheldID);
        }

        /// <summary>
        /// Uses the stored user's id and password value.
        /// </summary>
        public static string GetAuthorisationLevel2()
        {
            return GetAuthorisationLevel2(TSetupBase.User.UserID, TSetupBase.User.Password.Value);
        }

        /// <summary>
        /// Reads RID once into a local so that the hash and the rid parameter use the same number.
        /// Reading the property twice would advance it, and the two values would differ by one.
        /// </summary>
        public static string GetAuthorisationLevel2(string aUserID, string aPassword)
        {
            long rid = RID;
            return "&authhash=" + GetAuthHash(aUserID, aPassword, rid) + "&rid=" + rid;
        }

        /// <summary>
        /// Hashes the request id's digits, then the user id, then the password, joined with no
        /// separators. The long request id arrives as a decimal with no fractional part, so its
        /// text is the same digits.
        /// </summary>
        private static string GetAuthHash(string aUserID, string aPass, decimal aCurrentRID)
        {
            return BaseFormats.GenerateHash(aCurrentRID.ToString() + aUserID + aPass);
        }

        /// <summary>
        /// Request-id counter for level-2 hashes. On first read it is seeded from the clock one day
        /// back, as a yyyyMMddHHmmssfff number. Each read returns the current value and adds one.
        /// The setter lets other code re-seed it, and setting 0 makes the next read seed again from
        /// the clock.
        /// </summary>
        public static long RID
        {
            get
            {
                if (m_RID == 0)
                {
                    DateTime dt = TConverting.GetCurrentDT();
                    dt = dt.AddDays(-1);
                    m_RID = Int64.Parse(dt.ToString("yyyyMMddHHmmssfff"));
                }

              return  m_RID++;
            }
            set { m_RID = value; }
        }

        #endregion SendFile

        #region UpdateAldatorServerDateTime

        /// <summary>
        /// Asks the server for its time with an empty POST to "/datetime" and compares the answer
        /// with the device clock. A gap of more than 10 minutes either way shows a message box and
        /// throws TServerTimeDiscrepancy, the only exception that leaves this method. Every other
        /// failure ends in a silent alert or a log line.
        /// </summary>
        public static void UpdateAldatorServerDateTime(string aAldatorServer)
        {
            try
            {
                string url = aAldatorServer + "/datetime";
                MobileCommunicationStatusData responseServerDateTime = null;

                try
                {
                    // Connection failures are swallowed here, and other errors are reported only
                    // on beta builds. In both cases the response stays null and is handled below
                    // as a missing time.
                    responseServerDateTime = SendHTTPPOST(url, "");
                }
                catch (UnableServerConnect)
                {
                }
                catch (Exception exc)
                {
                    if (TSetupBase.GeneralInfo.IsBetaVersion)
                    {
                        Exceptions.HandleException(exc, "Error during getting data/time from aldator's server [" + url + "]", "", 3464);
                    }
                }

                if (responseServerDateTime != null && !string.IsNullOrEmpty(responseServerDateTime.ServerDataAsString))
                {
                    Log.WriteLog(
                        "Server response: [" + responseServerDateTime + "]",
                        ELogType.lotWarning);
                    if (TConverting.IsDateTime(responseServerDateTime.ServerDataAsString))
                    {
                        DateTime dtServer = TConverting.ToDateTime(
                            responseServerDateTime.ServerDataAsString);
                        DateTime dtHH = TConverting.GetCurrentDT();
                        // The absolute difference means a fast clock and a slow clock both count.
                        // A server 12 minutes ahead gives 12 > 10 and throws; 9 minutes in either
                        // direction passes without any message.
                        if (Math.Abs((dtServer - TConverting.GetCurrentDT()).TotalMinutes) > 10)
                        {
                            // Inform the user.
                            MessageBox.Show(
                                TSetupBase.GeneralInfo.ProductNameDisplay +
                                " was unable to change the date and time on this handheld. " +
                                "Please check that your date and time are set correctly before continuing. " +
                                "Application will be closed.",
                                "Update Clock");
                            throw new TServerTimeDiscrepancy(
                                3816, dtServer, dtHH);
                        }
                    }
                    else
                    {
                        // A reply that does not parse as a date warns the user only when
                        // NotifyUserIfServerTimeNotFound is set, which defaults to false; the
                        // clock is left as it is.
                        if (
                            Settings.GetSettings("UpdateAldatorServerDateTime").GetSettingValueBoolean(
                                "NotifyUserIfServerTimeNotFound", false))
                        {
                            MessageBox.Show(
                                TSetupBase.GeneralInfo.ProductNameDisplay +
                                " was unable to retrieve the date and time from the Aldator Server. " +
                                "Please check that your date and time are set correctly before continuing.",
                                "Update Clock");
                        }
                        Log.WriteLog(
                            "Server respond [" + responseServerDateTime + "] is not proper DateTime value, " +
                            "clock updating aborted",
                            ELogType.lotWarning);
                    }
                }
                else
                {
                    // Same handling when no usable reply came back at all.
                    if (
                        Settings.GetSettings("UpdateAldatorServerDateTime").GetSettingValueBoolean(
                            "NotifyUserIfServerTimeNotFound", false))
                    {
                        MessageBox.Show(
                            TSetupBase.GeneralInfo.ProductNameDisplay +
                            " was unable to retrieve the date and time from the Aldator Server. " +
                            "Please check that your date and time are set correctly before continuing.",
                            "Update Clock");
                    }
                    Log.WriteLog(
                        "Server respond [" + responseServerDateTime +
                        "] is not proper DateTime value, clock updating aborted",
                        ELogType.lotWarning);
                }
            }
            catch (TServerTimeDiscrepancy)
            {
                // Rethrown so the caller sees the discrepancy; the general catch below would
                // otherwise turn it into a silent alert.
                throw;
            }
            catch (Exception exc)
            {
                AlertHandler.SendAlert(
                    3815,
                    "There was an error retrieving the date and time from the Aldator Server",
                    exc,
                    eAlertLevel.alSILENT);
            }
        }

        #endregion UpdateAldatorServerDateTime

        #region Internal methods

        #region Admin Validation

        /// <summary>
        /// Result of an admin validation. Members after NoMessageReturned take consecutive values
        /// in declaration order, so inserting one shifts every later value. The alias members at
        /// the end share values with earlier members, so they compare equal to them and match
        /// switch cases written with the earlier names.
        /// </summary>
        public enum EAdminValidateResult
        {
            NoMessageReturned = 0,
            Unknown,
            UnableToConnectServer,
            UserDoesntExist,
            NoAvailableLicenses,
            CompanyNotSupported,
            UserNotLicensedToThisDevice,
            UserNotExternal,
            UserAbort,
            UserValidated,
            ServerVersionNotSupported,
            DatabaseOutOfDate,
            ServerBusy,
            ServerNotOKResponse,
            URIError,
            RemoteNameNotResolved,
            NullResponse,
            ConnectMobileNotSupported,
            IncorrectTrialPassword,
            TrialCompanyNotSetUp,
            TrialCompanyNoPasswordSetUp,
            // Results the callers tell apart that this client never gets.
            ValidatedWithDays,
            ValidatedWithPageLocation,
            NotUsingInsightCorrectly,
            NotValidated,
            UnknownCaller,
            NotAnAdministrator,
            NoPageLocationSupplied,
            NoAdministrator,
            NoCaller,
            NoRequestSupplied,
            ValidationMethodDeprecated,
            Password,
            BasicInfoMissing,
            Syntax,
            InvalidArgument,
            PrimitivesMissing,
            CommandTooLong,
            XMLOperationFailed,
            eQUERY,
            QueryNotFound,
            AccountIsMissing,
            // Other names the callers give these results.
            Validated = UserValidated,
            EOK = UserValidated,
            UserPermitted_RegisterForApp = UserValidated,
            eSERVER_COMMS_FAILED = UnableToConnectServer,
            ConnectionError = ServerBusy,
            UserNotFound = UserDoesntExist,
            CompanyNotFound = CompanyNotSupported,
            AccountIsUnlicensed = NoAvailableLicenses,
            UserNotPermitted_RegisterForApp = UserNotLicensedToThisDevice
        }

        /// <summary>
        /// Demo validation against the request URL. On success it returns UserValidated with the
        /// user id chosen by the server; on every other outcome userId stays empty.
        /// </summary>
        public static EAdminValidateResult AdminValidateDemo(out string userId)
        {
            return AdminValidateDemo(HttpUrlRequest, out userId);
        }

        /// <summary>
        /// Sends ADMIN DEMO with a post count of 1, then maps the transport status and, after that,
        /// the reply header to a result.
        /// </summary>
        private static EAdminValidateResult AdminValidateDemo(string aURL, out string userId)
        {
            userId = "";

            try
            {
                Processing.Update("Validating user.", ELogType.lotData);
                ServerResponseData responseData = SendConnectDocumentNowEx(
                    CreateConnectDocument("ADMIN", "DEMO", "", "", "", ""), 1);
                // Null comes back only when the send was skipped because the application is
                // closing, and it is reported as NullResponse.
                if (responseData == null)
                {
                    return EAdminValidateResult.NullResponse; // Unable to connect
                }

                if (responseData.ResponseData.ResponseStatus == CommunicationStatus.Successful)
                {
                    ServerConnected = true;
                }
                else
                {
                    ServerConnected = false;
                    // A 503 still counts as reaching the server, so ServerConnected is set back to
                    // true before ServerBusy is returned.
                    if (responseData.ResponseData.ResponseStatus == CommunicationStatus.ServerBusy503)
                    {
                        ServerConnected = true;
                        return EAdminValidateResult.ServerBusy;
                    }

                    if (responseData.ResponseData.ResponseStatus == CommunicationStatus.URIError)
                    {
                        return EAdminValidateResult.URIError;
                    }

                    if (responseData.ResponseData.ResponseStatus == CommunicationStatus.RemoteNameNotResolved)
                    {
                        return EAdminValidateResult.RemoteNameNotResolved;
                    }

                    return EAdminValidateResult.UnableToConnectServer;
                }

                // Picks the reply whose command list matches the request; with no match the result
                // is NoMessageReturned.
                ConnectMessage cmResponse = responseData.GetConnectReplyMatchingSentCommandList();
                if (cmResponse == null)
                {
                    return EAdminValidateResult.NoMessageReturned;
                }

                if (cmResponse.CHeader.ResultType == ConnectMessageHeader.EResultType.ok)
                {
                    Processing.Update("User validated.", ELogType.lotData);
                    // An ok reply without a userid element is treated as UserDoesntExist.
                    XmlNode xml = XMLFuncs.FindNode("userid", cmResponse.CData.XMLData);
                    if (xml == null)
                    {
                        return EAdminValidateResult.UserDoesntExist;
                    }
                    userId = xml.InnerText;
                    return EAdminValidateResult.UserValidated;
                }
                // Non-ok replies go through the shared respond-code mapping.
                return MapResultCodeToAdminValidateResult(cmResponse.CHeader.GetRespondCode());
            }
            catch (Exception exc)
            {
                // Any exception is logged as a warning and falls through to Unknown.
                Log.WriteLog(
                    "Unknown exception during sending ADMIN DEMO message [" + exc.Message + "]",
                    ELogType.lotWarning);
            }
            return EAdminValidateResult.Unknown;
        }

        /// <summary>
        /// Validates the configured user with ADMIN VALIDATE; DoServerSynchronise calls it when the
        /// server is not yet connected.
        /// </summary>
        public static EAdminValidateResult AdminValidate()
        {
            return AdminValidate(HttpUrlRequest);
        }

        /// <summary>
        /// Turns a result into text for the user, inserting the given user or company id where
        /// relevant. Aliases such as EOK reach the UserValidated case because they share its value.
        /// </summary>
        public static string EAdminValidateResult2String(
            EAdminValidateResult aAdminResult, string aUserID, string aCompanyID)
        {
            switch (aAdminResult)
            {
                case BaseHttpFuncs.EAdminValidateResult.ServerBusy:
                    return "server busy (503). Please try again in a bit";
                case BaseHttpFuncs.EAdminValidateResult.Unknown:
                    return "Unable to connect to the server (unknown reason).";
                case BaseHttpFuncs.EAdminValidateResult.UnableToConnectServer:
                    return "Unable to connect to the server.";
                case BaseHttpFuncs.EAdminValidateResult.UserDoesntExist:
                    return "User " + aUserID + " doesn't exist.";
                case BaseHttpFuncs.EAdminValidateResult.IncorrectTrialPassword:
                    return "Incorrect password.";
                case BaseHttpFuncs.EAdminValidateResult.TrialCompanyNotSetUp:
                    return "Trial company not set up. Please contact support.";
                case BaseHttpFuncs.EAdminValidateResult.TrialCompanyNoPasswordSetUp:
                    return "Trial company password not set up. Please contact support.";
                case BaseHttpFuncs.EAdminValidateResult.NoAvailableLicenses:
                    return "No licenses available for user " + aUserID + ".";
                case BaseHttpFuncs.EAdminValidateResult.CompanyNotSupported:
                    return "Company " + aCompanyID + " is not supported by the server.";
                case BaseHttpFuncs.EAdminValidateResult.UserNotLicensedToThisDevice:
                    return "User " + aUserID + " is not licensed to this device.";
                case BaseHttpFuncs.EAdminValidateResult.UserNotExternal:
                    return "User " + aUserID + " is not an external one.";
                case BaseHttpFuncs.EAdminValidateResult.UserAbort:
                    return "User abort.";
                case BaseHttpFuncs.EAdminValidateResult.UserValidated:
                    return "User validated.";
                case BaseHttpFuncs.EAdminValidateResult.DatabaseOutOfDate:
                    return "Database is out of date.";
                case BaseHttpFuncs.EAdminValidateResult.ServerVersionNotSupported:
                    return "Server version: " + TSetupBase.ConnectServerVersionStr +
                        " is not supported. Minimum version: " + TSetupBase.MinServerVersion;
                case BaseHttpFuncs.EAdminValidateResult.URIError:
                    return "Invalid port.";
                case BaseHttpFuncs.EAdminValidateResult.RemoteNameNotResolved:
                    return "There is no connection or the server address is invalid.";
                // Results with no text of their own, such as NullResponse or NoMessageReturned,
                // fall here; beta builds also raise an alert naming the result.
                default:
                    if (TSetupBase.GeneralInfo.IsBetaVersion)
                    {
                        AlertHandler.SendAlert(3627, "Unknown user description for admin validate result: " + aAdminResult.ToString());
                    }

                    return "Unable to connect to the server [" + aAdminResult.ToString() + "]";
            }
        }

        /// <summary>
        /// Every exception becomes Unknown. A thread abort is only logged, and the runtime raises
        /// it again at the end of that catch block, so in that case the caller never sees the
        /// returned value.
        /// </summary>
        private static EAdminValidateResult AdminValidate(string aURL)
        {
            try
            {
                Processing.Update("Validating user.", ELogType.lotData);
                // Makes a single post, then passes the reply to ProcessServerAdminValidateResult,
                // which also picks up the server's time zone.
                ServerResponseData responseData = SendConnectDocumentNowEx(
                    CreateConnectDocument("ADMIN", "VALIDATE", "", "", "", ""), 1);
                return ProcessServerAdminValidateResult(responseData);
            }
            catch (ThreadAbortException exc)
            {
                Log.WriteErrorLog(exc);
                return EAdminValidateResult.Unknown;
            }
            catch (Exception exc)
            {
                AlertHandler.SendAlert(3146, "Unknown exception during sending ADMIN VALIDATE message", exc);
                return EAdminValidateResult.Unknown;
            }
        }

        /// <summary>
        /// Uses the same status mapping as AdminValidateDemo: a 503 keeps ServerConnected true, URI
        /// and name-resolution errors get their own results, and other transport failures give
        /// UnableToConnectServer.
        /// </summary>
        private static EAdminValidateResult ProcessServerAdminValidateResult(ServerResponseData responseData)
        {
            // Runs before the null check. CheckTimeZone catches its own failures, including one
            // caused by a null response, so the null check below still decides the result.
            CheckTimeZone(responseData);
            if (responseData == null)
            {
                return EAdminValidateResult.NullResponse; // Unable to connect
            }

            if (responseData.ResponseData.ResponseStatus == CommunicationStatus.Successful)
            {
                ServerConnected = true;
            }
            else
            {
                ServerConnected = false;
                if (responseData.ResponseData.ResponseStatus == CommunicationStatus.ServerBusy503)
                {
                    ServerConnected = true;
                    return EAdminValidateResult.ServerBusy;
                }

                if (responseData.ResponseData.ResponseStatus == CommunicationStatus.URIError)
                {
                    return EAdminValidateResult.URIError;
                }

                if (responseData.ResponseData.ResponseStatus == CommunicationStatus.RemoteNameNotResolved)
                {
                    return EAdminValidateResult.RemoteNameNotResolved;
                }

                return EAdminValidateResult.UnableToConnectServer;
            }

            ConnectMessage cmResponse = responseData.GetConnectReplyMatchingSentCommandList();
            if (cmResponse == null)
            {
                return EAdminValidateResult.NoMessageReturned;
            }

            if (cmResponse.CHeader.ResultType == ConnectMessageHeader.EResultType.ok)
            {
                Processing.Update("User validated.", ELogType.lotData);
                return EAdminValidateResult.UserValidated;
            }

            return MapResultCodeToAdminValidateResult(
                cmResponse.CHeader.GetRespondCode());
        }

        /// <summary>
        /// Copies a non-empty timezone element from the matching reply into TConverting.TimeZone.
        /// An absent or empty element leaves the current zone unchanged, and any failure is alerted
        /// instead of thrown.
        /// </summary>
        private static void CheckTimeZone(ServerResponseData responseData)
        {
            try
            {
                ConnectMessage cmResponse = responseData.GetConnectReplyMatchingSentCommandList();
                if(cmResponse != null)
                {
                    XmlElement xml = cmResponse.CData.XMLData;
                    if (xml != null)
                    {
                        XmlNode timezoneNode = XMLFuncs.FindNode("timezone", xml);
                        if (timezoneNode != null)
                        {
                            string timeZone = timezoneNode.InnerText;
                            if (timeZone != "")
                            {
                                TConverting.TimeZone = timeZone;
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                AlertHandler.SendAlert(6350, "A problem occurred extracting the time zone from Admin Validate", exc,
                    eAlertLevel.alSMSENGINEERS);
            }
        }

        /// <summary>
        /// Collapses server respond codes into validation results. Listed codes without a result of
        /// their own map to Unknown silently; codes not listed at all also map to Unknown but raise
        /// a silent alert showing the code.
        /// </summary>
        public static EAdminValidateResult MapResultCodeToAdminValidateResult(EServerRespondCode code)
        {
            switch (code)
            {
                case EServerRespondCode.THERE_IS_NO_USER:
                    return EAdminValidateResult.UserDoesntExist;
                case EServerRespondCode.INCORRECT_TRIAL_PASSWORD:
                    return EAdminValidateResult.IncorrectTrialPassword;
                case EServerRespondCode.NO_TRIAL_COMPANY_INFO:
                    return EAdminValidateResult.TrialCompanyNotSetUp;
                case EServerRespondCode.NO_TRIAL_PASSWORD_SETUP:
                    return EAdminValidateResult.TrialCompanyNoPasswordSetUp;
                case EServerRespondCode.NO_AVAILABLE_LICENSES:
                    return EAdminValidateResult.NoAvailableLicenses;
                case EServerRespondCode.USER_NOT_LICENSED_TO_THIS_DEVICE:
                case EServerRespondCode.USER_NOT_HANDHELD_ENABLED:
                    return EAdminValidateResult.UserNotLicensedToThisDevice;
                case EServerRespondCode.NOT_EXTERNAL_USER:
                    return EAdminValidateResult.UserNotExternal;
                // Database and company lookup failures on the server all reach the user as the
                // company not being supported.
                case EServerRespondCode.COULD_NOT_CONNECT_TO_DATABASE_SERVER:
                case EServerRespondCode.NO_DATABASE_DSN:
                case EServerRespondCode.COMPANY_NOT_FOUND:
                case EServerRespondCode.UNABLE_TO_CREATE_DSN:
                case EServerRespondCode.UNABLE_TO_LOG_TO_CONNECT_DATABASE:
                    return EAdminValidateResult.CompanyNotSupported;
                case EServerRespondCode.DATABASE_SCHEMA_TO_OLD:
                    return EAdminValidateResult.DatabaseOutOfDate;
                case EServerRespondCode.UNKNOWN:
                case EServerRespondCode.NO_SUCH_COMPANY_DATABASE:
                case EServerRespondCode.UNABLE_TO_LOG_TO_OTHER_DATABASE:
                case EServerRespondCode.JOB_IS_LOCKED:
                case EServerRespondCode.NO_M_RECORD_FOR_JOB:
                case EServerRespondCode.THERE_IS_NO_TEMPLATE:
                case EServerRespondCode.MESSAGE_DOES_NOT_EXIST:
                case EServerRespondCode.JOBS_MISMATCH:
                case EServerRespondCode.SERVER_LICENCE_INVALID:
                case EServerRespondCode.NO_USERS_ALLOWED:
                case EServerRespondCode.JOB_DOES_NOT_EXIST:
                case EServerRespondCode.JOB_HAS_BEEN_CANCELLED:
                case EServerRespondCode.JOB_IS_NOT_ASSIGNED_TO:
                case EServerRespondCode.JOB_HAS_ALREADY_BEEN_PROCESSED:
                case EServerRespondCode.COULD_NOT_RECORD_DATA:
                case EServerRespondCode.UNKNOWN_COMMAND_LIST:
                case EServerRespondCode.UNKNOWN_TEMPORARY_ID:
                case EServerRespondCode.INVALID_PERIOD_TIMES:
                case EServerRespondCode.NO_SUCH_JOB:
                case EServerRespondCode.NO_SUCH_NODE:
                case EServerRespondCode.NO_SUCH_JOB_2:
                case EServerRespondCode.IO_ERROR:
                case EServerRespondCode.NO_M_RECORD_FOR_JOB_2:
                case EServerRespondCode.PREVIOUS_MESSAGE_NOT_PROCESSED:
                case EServerRespondCode.SOCKET_ERROR_10060:
                case EServerRespondCode.RECEIVED_STOCK_ORDER_LINE_WITH_ZERO_QUANTITY:
                case EServerRespondCode.NO_GIS_LAYERS_WITH_PROJECTID:
                case EServerRespondCode.INVALID_VIEW_ID_SPECIFIED:

                    return EAdminValidateResult.Unknown;
                // A message-id clash is reported as a connection failure.
                case EServerRespondCode.DIFFERENT_MESSAGE_HAS_BEEN_RECEIVED_ALREADY_WITH_THIS_MESSAGE_ID:
                    return EAdminValidateResult.UnableToConnectServer;
                case EServerRespondCode.CONNECT_MOBILE_NOT_SUPPORTED:
					return EAdminValidateResult.ConnectMobileNotSupported;
                default:
                    AlertHandler.SendAlert(3914, "Unknown server respond: [" + code + "]", eAlertLevel.alSILENT);
                    return EAdminValidateResult.Unknown;
            }
        }

        #endregion Admin Validation

        /// <summary>
        /// Forwards a reply to the registered handler. With none registered, non-demo users get one
        /// attempt to register it through reflection, and a log line if that fails. For demo users
        /// the reply is dropped without a log entry.
        /// </summary>
        public static void DoProcessServerResponse(
            ConnectMessage cmResponse, ConnectCommandList cclResponse, ConnectMessage sentMessage)
        {
            if (ProcessServerResponseEvent != null)
            {
                ProcessServerResponseEvent(cmResponse, cclResponse, sentMessage);
                return;
            }

            if (!TSetupBase.User.IsDemo)
            {
                Log.WriteLog("ProcessServerResponseEvent is unassigned - finding it via reflection", ELogType.lotData);
                AssignMissingEventHandler();
                if (ProcessServerResponseEvent != null)
                {
                    ProcessServerResponseEvent(cmResponse, cclResponse, sentMessage);
                    return;
                }

                Log.WriteLog("ProcessServerResponseEvent is still unassigned after trying to find it via reflection", ELogType.lotData);
            }
        }

        /// <summary>
        /// Gets an assembly and a type from ResetCacheManager and invokes a public static
        /// AssignServerEventHandlers method on that type. A missing assembly, type or method leaves
        /// things as they were, and DoProcessServerResponse then finds the event still empty;
        /// exceptions from the call are alerted.
        /// </summary>
        private static void AssignMissingEventHandler()
        {
            try
            {
                Assembly assem = ResetCacheManager.GetCMForAndroidAssembly();
                if (assem != null)
                {
                    Type type = ResetCacheManager.GetDataCacheManagerType(assem);
                    if (type != null)
                    {
                        MethodInfo mInfo = type.GetMethod("AssignServerEventHandlers");
                        if (mInfo != null)
                        {
                            // Static invocation: the target is null and the argument array is
                            // empty.
                            mInfo.Invoke(null, new object[0]);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                AlertHandler.SendAlert(
                    6258,
                    "A problem occurred finding AssignServerEventHandlers via reflection",
                    exc,
                    eAlertLevel.alSMSENGINEERS);
            }
        }

        /// <summary>
        /// Builds a message with CreateConnectMessage and serialises it into a new document.
        /// </summary>
        private static XmlDocument CreateConnectDocument(
            string aModule, string aCommand1, string aCommand2, string aCommand3, string aReference,
            string aJobID)
        {
            ConnectMessage cmRequest = CreateConnectMessage(aModule, aCommand1, aCommand2,
                aCommand3,
                aReference,
                aJobID);
            XmlDocument doc = new XmlDocument();
            cmRequest.SaveToXML(doc);
            return doc;
        }

        /// <summary>
        /// The shorter overloads fill the missing parts with empty strings.
        /// </summary>
        public static ConnectMessage CreateConnectMessage(
            string aModule, string aCommand1)
        {
            return CreateConnectMessage(aModule, aCommand1, "", "", "", "");
        }

        public static ConnectMessage CreateConnectMessage(
            string aModule, string aCommand1, string aCommand2)
        {
            return CreateConnectMessage(aModule, aCommand1, aCommand2, "", "", "");
        }

        public static ConnectMessage CreateConnectMessage(
            string aModule,
            string aCommand1,
            string aCommand2,
            string aCommand3)
        {
            return CreateConnectMessage(aModule, aCommand1, aCommand2, aCommand3, "", "");
        }

        public static ConnectMessage CreateConnectMessage(
            string aModule,
            string aCommand1,
            string aCommand2,
            string aCommand3,
            string aReference)
        {
            return CreateConnectMessage(aModule, aCommand1, aCommand2, aCommand3, aReference, "");
        }

        /// <summary>
        /// Fills a request header: a fresh id from MessageIDGenerator, type Request, the current
        /// time, product info, user and device details, battery state and the command list.
        /// </summary>
        public static ConnectMessage CreateConnectMessage(
            string aModule,
            string aCommand1,
            string aCommand2,
            string aCommand3,
            string aReference,
            string aJobID)
        {
            #region Create request

            ConnectMessage cmRequest = new ConnectMessage();
            cmRequest.MessageID = MessageIDGenerator.Value.ToString();
            cmRequest.MessageType = EConnectMessageType.Request.ToString();
            cmRequest.CHeader.MessageDT = TConverting.GetCurrentDT();
            cmRequest.CHeader.CSender.Version = TSetupBase.GeneralInfo.ProductVersion.ToString();
            cmRequest.CHeader.CSender.Application = TSetupBase.GeneralInfo.ProductName;
            // If no user is loaded, the stored user is reloaded first so the sender fields can be
            // filled; AddConnectDocumentToQueue drops messages whose user id is still empty.
            if (TSetupBase.User == null || TSetupBase.User.UserID == null || TSetupBase.User.UserID == "")
            {
                TSetupBase.User = TSharedPrefSetupBase.GetUserFromRegistry();
            }

            cmRequest.CHeader.CSender.UserID = TSetupBase.User.UserID;
            cmRequest.CHeader.CSender.Company = TSetupBase.User.CompanyID;
            cmRequest.CHeader.CSender.HHID = TSetupBase.User.HandheldID;
            cmRequest.CHeader.CSender.HHModel = AndroidSystemFuncs.GetPhoneManufacturerAndModel();
            cmRequest.CHeader.CSender.AndroidOS = AndroidSystemFuncs.GetAndroidOSVersion();
            cmRequest.CHeader.CSender.DozeWhiteListStatus = DozeSupport.GetWhiteListStatus();
            AppStorage appStorage = AppStorage.GetAppStorageInstance();
            // The battery lock object is created on first use and kept in AppStorage, so other
            // code that reads the battery data can share it.
            if (appStorage.BatteryLevelLockObject == null)
            {
                appStorage.BatteryLevelLockObject = new object();
            }

            try
            {
                // Level, time and plug status are copied under one lock, so the three values come
                // from the same reading.
                Monitor.Enter(appStorage.BatteryLevelLockObject);
                cmRequest.CHeader.CSender.BatteryLevel = appStorage.BatteryLevelData.Level;
                cmRequest.CHeader.CSender.BatteryLevelDT = appStorage.BatteryLevelData.TimeTaken;
                cmRequest.CHeader.CSender.BatteryPlugStatus = appStorage.BatteryLevelData.PlugStatus;
            }
            finally
            {
                Monitor.Exit(appStorage.BatteryLevelLockObject);
            }

            cmRequest.CHeader.CCommandList.Module = aModule;
            cmRequest.CHeader.CCommandList.Command1 = aCommand1;
            cmRequest.CHeader.CCommandList.Command2 = aCommand2;
            cmRequest.CHeader.CCommandList.Command3 = aCommand3;
            cmRequest.CHeader.CCommandList.Reference = aReference;
            cmRequest.CHeader.CCommandList.JobID = aJobID;
            #endregion Create request
            return cmRequest;
        }

        /// <summary>
        /// Finds a WebException anywhere in the exception chain and returns its response body as
        /// text. It expects the chain to hold a WebException that has a response.
        /// </summary>
        public static string GetWebExceptionResponse(Exception aWebEx)
        {
            using (Stream stream = ((WebException)Exceptions.GetExceptionOfType(aWebEx, typeof(WebException))).Response.GetResponseStream())
            {
                StreamReader reader = new System.IO.StreamReader(stream);
                return reader.ReadToEnd();
            }
        }

        #endregion Internal methods

        /// <summary>
        /// A null message gives an empty document; otherwise the saved element becomes the document
        /// root.
        /// </summary>
        private static XmlDocument ConnectMessageToXmlDocument(ConnectMessage cm)
		{
			if (cm == null)
			{
				return new XmlDocument();
			}

		    XmlDocument xDocOut = new XmlDocument();
		    xDocOut.AppendChild(cm.SaveToXML(xDocOut));
		    return xDocOut;
		}

        #region Sending message from the message queue

        /// <summary>
        /// Timer procedure created on first use that tracks sync state; SetupHttpFuncs registers it
        /// in AppStorage's timer list.
        /// </summary>
        public static TServerSynchronise ServerSynchronize
        {
            get { return m_ServerSynchronize ?? (m_ServerSynchronize = new TServerSynchronise(0, "serversynchronize")); }
        }

        private static TServerSynchronise m_ServerSynchronize;

        /// <summary>
        /// Lock object for ServerSyncForced, created in ServerCache on first use.
        /// </summary>
        private static object m_SyncForcedRoot => AppStorage.GetAppStorageInstance().ServerCache.SyncForcedRoot ?? 
            (AppStorage.GetAppStorageInstance().ServerCache.SyncForcedRoot = new object()); 


        /// <summary>
        /// Raw flag in ServerCache; ServerSyncForced wraps access to it in the lock.
        /// </summary>
        private static bool m_serverSyncForced
        {
            get => AppStorage.GetAppStorageInstance().ServerCache.ServerSyncForced;
        set => AppStorage.GetAppStorageInstance().ServerCache.ServerSyncForced = value; }

        /// <summary>
        /// Marks the sync as forced, starts a sync thread if none is running, and resets the sync
        /// timer counter to the SendDelay setting multiplied by 1000, so the default 600 becomes
        /// 600000.
        /// </summary>
        public static void SynchronizeWithServer()
        {
            ServerSyncForced = true;
            PrepareForSync();
            int delay = Settings.GetSettings("SynchronizeWithServer").GetSettingValueInt("SendDelay", 600) * 1000;
            ServerSynchronize.SetCounter(delay);
        }

        /// <summary>
        /// Forces a sync only when the last successful communication is at least SendDelay seconds
        /// old. With the default 600, a last contact 11 minutes ago gives 660 seconds and triggers
        /// a sync, while 5 minutes gives 300 and does not. With no recorded time, nothing happens.
        /// </summary>
        public static void SynchronizeWithServerIfRequired()
        {
            string sValue = SysDirManager.GetSysDirValue("Comm.DateTimeLastSuccesfulComm", "");
            if (sValue == "")
            {
                return;
            }

            DateTime dt = TConverting.ToDateTime(sValue);
            double diffTime = (TConverting.GetCurrentDT() - dt).TotalSeconds;
            int sendDelay = Settings.GetSettings("SynchronizeWithServerIfRequired").GetSettingValueInt("SendDelay", 600);
            if (diffTime >= sendDelay)
            {
                SynchronizeWithServer();
            }
        }

        /// <summary>
        /// Locked read and write of the forced-sync flag stored in ServerCache.
        /// </summary>
        public static bool ServerSyncForced
        {
            get
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(m_SyncForcedRoot, ref lockTaken);
                    return m_serverSyncForced;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(m_SyncForcedRoot);
                    }
                }
            }
            set
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(m_SyncForcedRoot, ref lockTaken);
                    m_serverSyncForced = value;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(m_SyncForcedRoot);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the timer procedure list with a new one that holds only ServerSynchronize.
        /// Anything registered in the old list is discarded, so other procedures must be added
        /// after this call.
        /// </summary>
        public static void SetupHttpFuncs()
        {
            AppStorage.GetAppStorageInstance().TimerProcedures = new TimerProcedureList();
            AppStorage.GetAppStorageInstance().TimerProcedures.Add(ServerSynchronize);
        }

        /// <summary>
        /// True when the server sync procedure has started, but is not finished yet
        /// </summary>
        public static bool ServerSynchroniseInProgress
        {
            get => AppStorage.GetAppStorageInstance().ServerCache.ServerSynchroniseInProgress;
            private set => AppStorage.GetAppStorageInstance().ServerCache.ServerSynchroniseInProgress = value;
        }

        /// <summary>
        /// Argument object for GetConnectMessage: a handler sets ConnectMessage. Module and the
        /// three commands are constants, so they always return empty strings.
        /// </summary>
        public class TGetConnectMessageArgs
	    {
            public TGetConnectMessageArgs()
            {
                ConnectMessage = null;
            }

            public ConnectMessage ConnectMessage { get; set; }

            private const string m_Module = "";
            private const string m_Command1 = "";
            private const string m_Command2 = "";
            private const string m_Command3 = "";
            public string Module => m_Module;

            public string Command1 => m_Command1;

            public string Command2 => m_Command2;

            public string Command3 => m_Command3;
	    }

        public static event Action<TGetConnectMessageArgs> GetConnectMessage;

        /// <summary>
        /// Copies the event to a local before testing and raising it, so a handler removed between
        /// the test and the call cannot lead to a null call. With no handler, an alert is raised
        /// instead.
        /// </summary>
        public static void OnGetConnectMessage(TGetConnectMessageArgs args)
        {
            Action<TGetConnectMessageArgs> evt = GetConnectMessage;
            if (evt != null)
            {
                evt(args);
            }
            else
            {
                AlertHandler.SendAlert(
                    5802,
                    "The GetConnectMessage event handler was null",
                    eAlertLevel.alSMSENGINEERS);
            }
        }

        /// <summary>
        /// Thread that PrepareForSync records as the one that started the sync;
        /// SendConnectDocumentNowEx aborts it when AbortMainThread is set.
        /// </summary>
        public static Thread MainThread
        {
            get => AppStorage.GetAppStorageInstance().ServerCache.MainThread;
            set => AppStorage.GetAppStorageInstance().ServerCache.MainThread = value;
        }

        static bool m_abortMainThread = false;
        /// <summary>
        /// Set elsewhere to request a main-thread abort; the next immediate send carries it out and
        /// clears it.
        /// </summary>
        public static bool AbortMainThread
        {
            get { return m_abortMainThread; }
            set { m_abortMainThread = value; }
        }

        static bool m_wasMainThreadAborted = false;
        /// <summary>
        /// Becomes true once that abort has been issued; only this class can set it.
        /// </summary>
        public static bool WasMainThreadAborted
        {
            get { return m_wasMainThreadAborted; }
            private set { m_wasMainThreadAborted = value; }
        }

        static bool m_isAppClosing = false;
        /// <summary>
        /// The abort loop in SendConnectDocumentNowEx keeps aborting until this is set.
        /// </summary>
        public static bool IsAppClosing
        {
            get { return m_isAppClosing; }
            set { m_isAppClosing = value; }
        }

        #region Event handling

        /// <summary>
        /// Join(0) returns at once, and returns true when the thread has finished, so the negation
        /// means the thread is still alive.
        /// </summary>
        public static bool IsSyncThreadRunning()
        {
            if (SyncThread == null)
            {
                return false;
            }

            return !SyncThread.Join(0);
        }

        /// <summary>
        /// Starts a below-normal-priority sync thread unless one is alive or another send is in
        /// progress; a refused start is logged as an error. Before starting, it refreshes the
        /// server port and records the calling thread as MainThread.
        /// </summary>
        public static void PrepareForSync()
        {
            if (IsSyncThreadRunning())
            {
                Log.WriteLog("Sync thread still running!", ELogType.lotError);
            }
            if (!SendingInProcess && !IsSyncThreadRunning())
            {
                try
                {
                    Log.WriteLog("Starting Sync thread", ELogType.lotInformation);
                    TSetupBase.User.RefreshServerPort();
                    MainThread = Thread.CurrentThread;
                    SyncThread = new Thread(
                        DoRunSeparateThread);
                    SyncThread.Priority = ThreadPriority.BelowNormal;
                    SyncThread.Start();
                }
                catch (ThreadStateException exc)
                {
	                Log.WriteErrorLog(exc);
                }
            }
            else
            {
                Log.WriteLog("Could not synchronise as another thread was sending some data.", ELogType.lotError);
            }
        }

	    /// <summary>
	    /// Issues up to ten aborts two seconds apart, about 20 seconds at most, and stops early
	    /// once the thread has ended. SyncThread is cleared in finally whatever happens, and the
	    /// run alert is raised after the loop even if the thread is still alive.
	    /// </summary>
	    private static void AbortSyncThread()
	    {
            try
            {
                if (SyncThread == null)
                {
                    return;
                }

                int i = 0;
                Thread tt = SyncThread;
                while (!tt.Join(0))
                {
                    // i counts the aborts already issued, so this test first passes on the
                    // eleventh pass, after ten aborts.
                    if (i > 9)
                    {
                        Log.WriteLog(
                            "Could not abort sync thread after 10 attempts.", ELogType.lotError);
                        AlertHandler.SendAlert(
                            5436,
                            "Could not abort sync thread after 10 attempts",
                            eAlertLevel.alINFORMATION);
                        break;
                    }
                    i++;
                    tt.Abort();
                    Thread.Sleep(2000); // Give 2 secs between tries
                }

                AlertHandler.SendAlert(6058, "AbortSyncThread has been run",
                    eAlertLevel.alINFORMATION);
            }
            catch (Exception exAbortT)
            {
                Log.WriteLog(
                    "Something went wrong when attempting to abort the synchronisation thread",
                    ELogType.lotError);
                AlertHandler.SendAlert(
                    5437,
                    "Something went wrong when attempting to abort the synchronisation thread",
                    exAbortT,
                    eAlertLevel.alINFORMATION);
            }
            finally
            {
                SyncThread = null;
            }
        }

        /// <summary>
        /// Body of the sync thread: runs a full sync with all three switches on. Looper.Prepare
        /// gives this worker thread the Android message loop that Handler-based calls need.
        /// </summary>
        public static void DoRunSeparateThread()
        {
            try
            {
                TimeSyncThreadStarted = TConverting.GetCurrentDT();
                Android.OS.Looper.Prepare();
                ServerSynchronise(new TAdminSynchroniseParams(true, true, true));
            }
            finally
            {
                // SyncThread must be null before PrepareForSync runs. Otherwise
                // IsSyncThreadRunning, called from this still-alive thread, would see itself as
                // running and refuse to start. A re-run started here records this sync thread as
                // MainThread.
                MainThread = null;
                SyncThread = null;
                if (SyncAgainWhenCurrentSyncFinished)
                {
                    SyncAgainWhenCurrentSyncFinished = false;
                    PrepareForSync();
                }
            }
        }

        #endregion

        #region Synchronising with the server

        public delegate void ServerSynchroniseDel(TAdminSynchroniseParams aAdminSynchroniseParams);

        /// <summary>
        /// Raised once per connected sync with the run's switches; AssignServerSynchroniseEvent
        /// keeps only the first handler given to it.
        /// </summary>
        public static event ServerSynchroniseDel ServerSynchroniseEvent;

        /// <summary>
        /// Adds the handler only when none is set; later calls are ignored without a log line.
        /// </summary>
        public static void AssignServerSynchroniseEvent(ServerSynchroniseDel del)
        {
            if (ServerSynchroniseEvent == null)
            {
                ServerSynchroniseEvent += del;
            }
        }

        public static void UnAssignServerSynchroniseEvent()
        {
            if (ServerSynchroniseEvent != null)
            {
                ServerSynchroniseEvent = null;
            }
        }

        /// <summary>
        /// Set elsewhere to ask for another sync; DoRunSeparateThread clears it and starts the new
        /// run when the current run ends.
        /// </summary>
        public static bool SyncAgainWhenCurrentSyncFinished = false;

        /// <summary>
        /// Runs syncs one at a time under ServerCache.ServerSyncLocker and turns expected failures
        /// into log lines. A server reply that is not OK is shown to the user only when its header
        /// asks for display. A caught thread abort is raised again by the runtime after its
        /// handler, and the outer finally still clears ThreadRunning.
        /// </summary>
        public static void ServerSynchronise(TAdminSynchroniseParams aAdminSynchroniseParams)
        {
            try
            {
                lock (AppStorage.GetAppStorageInstance().ServerCache.ServerSyncLocker)
                {
                    ThreadRunning = true;
                    try
                    {
                        DoServerSynchronise(aAdminSynchroniseParams);
                    }
                    catch (TNoNetwork)
                    {
                        // This is OK as the device has no network connection
                    }
                    catch (UnableServerConnect exc)
                    {
                        Log.WriteLog("Unable to connect to the server: " + exc.Message, ELogType.lotData);
                    }
                    catch (TServerNotOKResponse exc)
                    {
                        if (exc.ServerResponse.CHeader.Display)
                        {
                            MessageBox.Show(
                                exc.ServerResponse.CHeader.Result, "Reply");
                            Log.WriteErrorLog(exc);
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        Log.WriteLog(
                            "Server Sync thread was stopped with a ThreadAbortException.", ELogType.lotError);
                    }
                    catch (Exception exc)
                    {
                        // Exceptions whose message mentions failing to establish a network
                        // connection are only logged; anything else raises an engineers alert.
                        if (!exc.Message.ToLower().Contains("could not establish connection to network"))
                        {
                            AlertHandler.SendAlert(5057, "Error during server synchronize", exc, eAlertLevel.alENGINEERS);
                        }
                        else
                        {
                            Log.WriteLog("Unable to connect to the server: " + exc.Message, ELogType.lotError);
                        }
                    }
                }
            }
            finally
            {
                ThreadRunning = false;
            }
        }

	    /// <summary>
	    /// Current sync thread, stored in ServerCache; null when no sync is running.
	    /// </summary>
	    public static Thread SyncThread
	    {
            get => AppStorage.GetAppStorageInstance().ServerCache.SyncThread;
            set => AppStorage.GetAppStorageInstance().ServerCache.SyncThread = value;
	    }

	    /// <summary>
	    /// One sync run. An Android notification is shown for its duration. The run validates with
	    /// the server if not yet connected; when connected it raises ServerSynchroniseEvent, drains
	    /// the message queue and, only if that fully succeeded, the file queue, then sets the sync
	    /// state from the combined result. An exception leaves the state NOTSynchronized, and the
	    /// notification is still cancelled.
	    /// </summary>
	    public static void DoServerSynchronise(TAdminSynchroniseParams aAdminSynchroniseParams)
        {
            ServerSynchroniseInProgress = true;
            bool dataSent = false;

            Android.Content.Context context =
                Android.App.Application.Context;
            // The same id is used to publish and to cancel, so the finally removes exactly this
            // notification.
            const int notificationId = 1234;

            try
            {
                #region Sending notification

                // Instantiate the builder and set notification elements:
                Android.App.PendingIntent pandIntent = Android.App.PendingIntent.GetActivity(
                    context, 0, 
                    new Android.Content.Intent(), (Android.App.PendingIntentFlags) 0);

                Android.Support.V4.App.NotificationCompat.Builder builder;
                // From API level 26 a notification needs a channel, so on those levels the channel
                // is deleted and created again on each run before the builder is bound to it.
                if ((int) Android.OS.Build.VERSION.SdkInt >= 26)
                {
                    string channelId = "info";
                    Android.App.NotificationManager notificationManager =
                        (Android.App.NotificationManager) context.GetSystemService(Android.Content.Context.NotificationService);
                    notificationManager.DeleteNotificationChannel(channelId);
                    Android.App.NotificationChannel channel = new Android.App.NotificationChannel(
                        channelId, "Synchroniser", Android.App.NotificationImportance.Low);
                    notificationManager.CreateNotificationChannel(channel);
                    builder = new Android.Support.V4.App.NotificationCompat.Builder(context, channelId);
                }
                else
                {
                    builder = new Android.Support.V4.App.NotificationCompat.Builder(context);
                }

                // Sync icon and texts shown while the run lasts; the content intent wraps an empty
                // Intent.
                builder
                    .SetContentTitle("Connect Synchroniser")
                    .SetContentText("Connect Mobile is Synchronising")
                    .SetContentIntent(pandIntent)
                    .SetSmallIcon(Android.Resource.Drawable.IcPopupSync)
                    .SetTicker("Connect is Synchronising");


                // Build the notification:
                Android.App.Notification notification = builder.Build();

                // Get the notification manager:
                Android.App.NotificationManager notificationManager2 =
                    (Android.App.NotificationManager) context.GetSystemService(
                        Android.Content.Context.NotificationService);

                // Publish the notification:
                notificationManager2.Notify(notificationId, notification);

                #endregion Sending notification

                Processing.Update("Begin synchronising.", ELogType.lotData);

                // Validation runs only when the server is not connected. AdminValidate updates
                // ServerConnected, which the next test reads.
                if (!BaseHttpFuncs_Core.ServerConnected)
                {
                    AdminValidate(); // Check admin server presence at the start of each sync operation
                }

                Processing.Update("Synchronise data", ELogType.lotData);

                if (ServerConnected)
                {
                    if (ServerSynchroniseEvent != null)
                    {
                        Log.WriteLog("Triggering 'ServerSynchroniseEvent'", ELogType.lotData);
                        ServerSynchroniseEvent(aAdminSynchroniseParams);
                    }
                    else
                    {
                        AlertHandler.SendAlert(5799, "Server Sync event is null! Admin sync will not be created",
                            eAlertLevel.alSMSENGINEERS);
                    }
                    bool allProcessedSuccess = true;
                    // With SyncMessageQueue off, the message queue counts as processed, so the
                    // file queue can still run.
                    if (aAdminSynchroniseParams.SyncMessageQueue)
                    {
                        allProcessedSuccess = ProcessSendQueue();
                    }
                    bool allFileQueueSendSuccess = true;
                    // Files wait while any queued message failed, so messages always go before
                    // files.
                    if (aAdminSynchroniseParams.SyncFileQueue && allProcessedSuccess)
                    {
                        allFileQueueSendSuccess = ProcessSendFileQueue();
                    }

                    // A failure in either queue leaves the state Synchronizing rather than
                    // Synchronized.
                    allProcessedSuccess &= allFileQueueSendSuccess;

                    ServerSynchronize.ServerSynchronizeState = allProcessedSuccess
                        ? TServerSynchronise.ESynchronizingState.Synchronized
                        : TServerSynchronise.ESynchronizingState.Synchronizing;
                    
                    // Company database checks run only after a connected sync.
                    CheckCompanyDBs();
                }
                else
                {
                    ServerSynchronize.ServerSynchronizeState = TServerSynchronise.ESynchronizingState.NOTSynchronized;
                }

                Processing.Update("Synchronising complete.", ELogType.lotData);

                // Reached only when nothing above threw; the finally reads it to mark an
                // interrupted run as NOTSynchronized.
                dataSent = true;
            }
            finally
            {
                ServerSynchroniseInProgress = false;

                if (!dataSent)
                {
                    ServerSynchronize.ServerSynchronizeState = TServerSynchronise.ESynchronizingState.NOTSynchronized;
                }
                #region Cancelling notification

                ((Android.App.NotificationManager) context.GetSystemService(
                    Android.Content.Context.NotificationService)).Cancel(notificationId);

                #endregion Cancelling notification
            }
        }

        /// <summary>
        /// Downloads missing company databases when either check returns true; any exception is
        /// alerted, not thrown.
        /// </summary>
        private static void CheckCompanyDBs()
        {
            try
            {
                if (TDatabasesBase.TCompanyDatabases.HaveCompanyDBsBeenDownloadedAfterSysdirReset() ||
                    TSetupBase.Database.CompanyDatabases.GetCompanyDatabaseFileIDs())
                {
                    TSetupBase.Database.CompanyDatabases.DownloadMissingCompanyDBs();
                }
            }
            catch (Exception exc)
            {
                AlertHandler.SendAlert(6421, "A problem occurred in CheckCompanyDBs", exc, eAlertLevel.alSMSENGINEERS);
            }
        }

        #endregion Synchronising with the server

        #region Messages queue

        /// <summary>
        /// A database that is not available gives a count of -1, so this returns false in that case
        /// too.
        /// </summary>
        public static bool IsSendQueueEmpty()
        {
            return SendQueueCount() == 0;
        }

        /// <summary>
        /// Returns -1 when the system database is not available, rather than a count.
        /// </summary>
        public static int SendQueueCount()
        {
            if (TSetupBase.Database != null && TSetupBase.Database.SystemDatabase != null && TSetupBase.Database.SystemDatabase.IsSetup)
            {
                return DatabaseSQLite.ExecuteScalarInt(
                    TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT COUNT(*) FROM queue");
            }

            return -1;
        }

        /// <summary>
        /// File queue count, or -1 when the system database is not set up.
        /// </summary>
        public static int SendFileQueueCount()
        {
            if (TSetupBase.Database.SystemDatabase.IsSetup)
            {
                return DatabaseSQLite.ExecuteScalarInt(
                    TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT COUNT(*) FROM filequeue");
            }

            return -1;
        }

        /// <summary>
        /// Posts queued messages one at a time, in the order the query returns them, and stops at
        /// the first item that is not removed; that row and all later rows wait for the next sync.
        /// Returns false when the database is not set up or an item failed. Exceptions are logged
        /// or alerted, and the flag as it stands is returned.
        /// </summary>
        public static bool ProcessSendQueue()
        {
            bool allProcessedSuccess = true;
            try
            {
                ServerResponseData.ClearDisplayedMessages();
                if (!TSetupBase.Database.SystemDatabase.IsSetup)
                {
                    return false;
                }
                Log.WriteLog("Processing 'send queue'", ELogType.lotData);
                Processing.Update("Processing send queue.", ELogType.lotData);

                #region Send normal queue

                DataTable dtQueueProcessing =
                    DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
                        "select * from queue");

                // An empty table at the start also clears the urgent flag.
                if (dtQueueProcessing.Rows.Count == 0)
                { 
                    // no urgent messages, i.e. admin syncs
                    ServerSynchronize.UrgentMessages = false; 
                }

                int i = -1;
                foreach (DataRow dRow in dtQueueProcessing.Rows)
                {
                    i++;
                    allProcessedSuccess = ProcessSendQueueItem(dRow);
                    if (!allProcessedSuccess)
                    {
                        // break the queue processing to preserve chronological message order
                        if (i < dtQueueProcessing.Rows.Count - 1)
                        {
                            Log.WriteLog(
                                "Breaking the send queue at index [" + i.ToString() +
                                "] to preserve chronological order of messages",
                                ELogType.lotData);
                        }
                        break;
                    }
                }

                // if urgent messages processed, flag server sync that we don't urgently need resyncing
                if (ServerSynchronize.UrgentMessages && SendQueueCount() < 1)
                {
                    ServerSynchronize.UrgentMessages = false;
                }

                #endregion Send normal queue
            }
            catch (ThreadAbortException exc)
            {
                Log.WriteErrorLog(exc);
            }
            catch (Exception exc)
            {
                AlertHandler.SendAlert(4698, "Error during processing 'send queue'", exc, eAlertLevel.alENGINEERS);
            }
            return allProcessedSuccess;
        }

        /// <summary>
        /// Sends one queue row and deletes it when the reply says so; it returns true only when the
        /// row was deleted. It returns false without sending when another send is in progress or
        /// the post data is empty, and ProcessSendQueue then stops.
        /// </summary>
        private static bool ProcessSendQueueItem(DataRow dRow)
        {
            bool dRowProcessed = false;
            int queueID = 0;
            string postData = "";
            string description = "";
            bool sendWithFilePort = false;
            if (!(dRow["queueid"] is DBNull))
            {
                // SQLite integer columns come back as long, so the value is unboxed as long before
                // narrowing to int.
                queueID = (int) (long) (dRow["queueid"]);
            }

            if (!(dRow["postdata"] is DBNull))
            {
                postData = (string) dRow["postdata"];
            }

            if (!(dRow["description"] is DBNull))
            {
                description = (string) dRow["description"];
            }

            if (!(dRow["sendWithFilePort"] is DBNull))
            {
                // AddMessageToDBQueue stores this as Y or N, and ToBoolean reads it back.
                sendWithFilePort = dRow["sendWithFilePort"].ToString().ToBoolean();
            }

            Log.WriteLog("Sending queue item " + description, ELogType.lotData);
            if (postData == null)
            {
                Log.WriteLog("Queue item details [queueid=" + queueID.ToString() + "]," +
                             "[description=" + description + "]," +
                             "[postdata is null]", ELogType.lotData);
            }
            else
            {
                Log.WriteLog("Queue item details [queueid=" + queueID.ToString() + "],"+
                             "[description=" + description + "]," +
                             "[postdata.length=" + postData.Length.ToString() + "]", ELogType.lotData);
            }

            if (!SendingInProcess)
            {
                if (postData != "")
                {
                    ServerResponseData serverResponse = null;
                    try
                    {
                        serverResponse = SendQueueItem(postData, description, queueID, sendWithFilePort);
                        serverResponse.ProcessErrors();
                        if (serverResponse.ResponseData != null)
                        {
                            ICommunicationStatusData responseData = serverResponse.ResponseData;
                            // A client-side XML or encoding error means the text can never be
                            // parsed. It is saved to a file and queued on the file queue, and the
                            // row is deleted so it no longer blocks the queue.
                            if (responseData.ResponseStatus == CommunicationStatus.ClientEncodingError ||
                                responseData.ResponseStatus == CommunicationStatus.ClientXMLError)
                            {
                                // invalid Xml!
                                ProcessInvalidFormatMessage(postData);
                                serverResponse.DeleteMessage = true;
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        // On an exception the row stays in the queue, and the caller stops
                        // processing.
                        SendSendQueueErrorAlert(exc, queueID, postData, description);
                        return false;
                    }

                    Processing.Update("Sending: " + description + " Completed.", ELogType.lotData);
                    // Delete any succesfully sent messages from the queue
                    if (serverResponse.DeleteMessage)
                    {
                        string sSQL = string.Format(
                            "delete from queue where queueid = {0}",
                            DatabaseSQLite.Sanitize(queueID.ToString()));
                        DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
                            sSQL, true, ELogLevel.logInformation);
                        Log.WriteLog(
                            "Message (queue id=" + queueID.ToString() + ") removed from the queue", ELogType.lotIO);
                        dRowProcessed = true;
                    }
                }
            }
            return dRowProcessed;
        }

        /// <summary>
        /// Writes the raw post data to a unique file in FileToSendFolder, queues that file
        /// uncompressed with no query string, then raises an alert.
        /// </summary>
        private static void ProcessInvalidFormatMessage(string aPostData)
        {
            string corruptFile = GetUniqueFilePath();
            using (StreamWriter outfile = new StreamWriter(corruptFile))
            {
                outfile.Write(aPostData);
                outfile.Close();
            }

            AddMessageToDBFileQueue(corruptFile, "corrupt message", false, "", "Sending corrupt message.");
            AlertHandler.SendAlert(
                6683,
                "A corrupt message has been sent to the server");
        }

        /// <summary>
        /// Tries corruptMsg.xml first, then GUID-prefixed names until one is free; after about a
        /// thousand taken GUID names it throws.
        /// </summary>
        private static string GetUniqueFilePath()
        {
            string corruptFile = TSetupBase.Dirs.FileToSendFolder + "/corruptMsg.xml";
            int iMaxInfiniteLoopSafety = 0;
            while (File.Exists(corruptFile))
            {
                Guid newGdd = Guid.NewGuid();
                corruptFile = TSetupBase.Dirs.FileToSendFolder + "/" + newGdd.ToString() + "_corruptMsg.xml";
                if (iMaxInfiniteLoopSafety++ > 1000)
                {
                    throw new Exception("Infinite loop (while) in GetUniqueFilePath, guid=[" + newGdd.ToString() + "]");
                }
            }

            return corruptFile;
        }

        /// <summary>
        /// Logs the error and, except for thread aborts, sends an alert with the queue id, URL,
        /// post data and description.
        /// </summary>
        private static void SendSendQueueErrorAlert(
            Exception ex, int aQueueID, string aPostData, string aDescription)
        {
            Log.LogObj.WriteErrorLog(ex);
            StringBuilder sbAlertMessage = new StringBuilder();
            sbAlertMessage.AppendLine("Error during sending message");
            sbAlertMessage.AppendLine("aQueueID: [" + aQueueID.ToString() + "]");
            sbAlertMessage.AppendLine("aURL: [" + HttpUrlRequest + "]");
            sbAlertMessage.AppendLine("aPostData: [" + aPostData + "]");
            sbAlertMessage.AppendLine("aDescription: [" + aDescription + "]");

            if (!(ex is ThreadAbortException))
            {
                AlertHandler.SendAlert(4817, sbAlertMessage.ToString(), ex, eAlertLevel.alSMSENGINEERS);
            }
        }

        /// <summary>
        /// Parses the stored text. A parse failure returns a ClientXMLError response instead of
        /// throwing, and ProcessSendQueueItem routes that response to the corrupt-message path.
        /// </summary>
        private static ServerResponseData SendQueueItem(
            string aPostData, string aDescription, int aQueueID, bool useFilePort)
        {
            #region Send the request

            XmlDocument xDoc = new XmlDocument();
            try
            {
                xDoc.LoadXml(aPostData);
            }
            catch (Exception)
            {
                Log.WriteLog("A problem occurred parsing the XML for a send queue item", ELogType.lotData);
                return new ServerResponseData(
                    new MobileCommunicationStatusData(){ResponseStatus = CommunicationStatus.ClientXMLError}, false);
            }

            return SendItem(xDoc, aDescription, aQueueID, false, useFilePort);

            #endregion Send the request
        }

        /// <summary>
        /// Posts a message and keeps retrying while the reply says it must be resent. The waits are
        /// 1, 2 and 3 seconds, so there are at most four posts, and a retry after which the server
        /// returned nothing ends the loop at once. DeleteMessage on the returned response tells
        /// queue callers whether to drop the row.
        /// </summary>
        private static ServerResponseData SendItem(
            XmlDocument xDoc, string aDescription, int aQueueID, bool backUpReplies, bool useFilePort)
        {
            ServerResponseData serverResponse = null;
            ConnectMessage cmRequest = new ConnectMessage();
            // The message is loaded once; only its id can change between posts.
            cmRequest.LoadFromXML(xDoc.DocumentElement);
            bool bSendingCycle = true;
            bool filePortFound;
            int iCountSendings = 0;
            while (bSendingCycle)
            {
                #region Post the send queue item

                string messageValue = cmRequest.SaveToXMLString();
                if (messageValue == null)
                {
                    Log.WriteLog("MessageValue length is null]", ELogType.lotData);
                }
                else
                {
                    Log.WriteLog("MessageValue length: [" + messageValue.Length.ToString() + "]", ELogType.lotData);
                }

                MobileCommunicationStatusData responseData = null;
                try
                {
                    // File-port sends use a temporary port. When no file port is known, nothing is
                    // sent and a FilePortError response is built instead.
                    if (useFilePort)
                    {
                        responseData = SendItemWithFilePort(messageValue, out filePortFound);
                        if (!filePortFound)
                        {
                            responseData = new MobileCommunicationStatusData
                            {
                                ResponseStatus = CommunicationStatus.FilePortError
                            };
                        }
                    }
                    else
                    {
                        responseData = SendItemNormalPort(messageValue);
                    }
                }
                finally
                {
                    // backup the reply to the db file if such was required,
                    // but only if it hasn't got a big data or chunkreq which can be overly big
                    if (backUpReplies && responseData != null &&
                        (responseData.ResponseStatus == CommunicationStatus.Successful)
                        &&
                        responseData.ServerDataAsString.Length >= 32)
                    {
                        responseData.GUID = Guid.NewGuid().ToString();
                        responseData.DTReceived = TConverting.GetCurrentDT();
                        MessageBackUpManager.SaveMessage(responseData);
                    }
                }
                // The reply is wrapped together with the request's command list and the request
                // itself, so it can be matched and processed.
                serverResponse = new ServerResponseData(
                    responseData, cmRequest.CHeader.CCommandList, cmRequest, backUpReplies);
                serverResponse.ProcessReplies(backUpReplies);

                #endregion Post the send queue item

                if (serverResponse.DoesMessageNeedToBeResent())
                {
                    // When the server asks for a new id, the message is re-stamped, and for a
                    // queue item the stored copy is rewritten so later retries and syncs send the
                    // new id.
                    if (serverResponse.DoesMessageIDNeedToBeReset())
                    {
                        BaseHttpFuncs.MessageIDGenerator.ResetValue(cmRequest);
                        if (aQueueID != -1)
                        {
                            // only update the queue if it's an extant queue value
                            UpdateMessageInDBQueue(
                                aQueueID, cmRequest.SaveToXMLString(), aDescription);
                        }
                    }

                    // Pre-increment: the count becomes 1, 2 and 3 on the first three resends, each
                    // followed by a sleep of that many seconds. The fourth makes it 4 and ends the
                    // loop without deleting.
                    if (++iCountSendings > 3 || !serverResponse.DidServerReturnAnything())
                    {
                        serverResponse.DeleteMessage = false;
                        bSendingCycle = false;
                    }
                    else
                    {
                        Thread.Sleep(iCountSendings*1000);
                    }
                }
                else
                {
                    // No resend needed means the reply was accepted, so the queue row can go.
                    serverResponse.DeleteMessage = true;
                    bSendingCycle = false;
                }
            }

            return serverResponse;
        }

        /// <summary>
        /// Switches User.ServerPort to the file port so that HttpUrlRequest points there, posts,
        /// then puts back the port and ServerConnected in finally. A port number of -1 means none
        /// is available: nothing is sent, null is returned and the out flag is false.
        /// </summary>
        private static MobileCommunicationStatusData SendItemWithFilePort(
            string messageValue, out bool fileServerPortFound)
        {
            MobileCommunicationStatusData responseData = null;
            string filePortNumber;
            string oldPort = "";
            fileServerPortFound = false;
            bool originalServerPortConnected = ServerConnected;
            bool sendItem = true;
            try
            {
                filePortNumber = FileServerPortManager.GetFilePortNumber().ToString();
                fileServerPortFound = (filePortNumber != "-1");
                oldPort = "";
                if (fileServerPortFound)
                {
                    oldPort = TSetupBase.User.ServerPort;
                    TSetupBase.User.ServerPort = filePortNumber;
                }
                else
                {
                    ServerConnected = originalServerPortConnected;
                    sendItem = false;
                }
                if (sendItem)
                {
                    responseData = SendHTTPPOST(HttpUrlRequest, messageValue);
                }
            }
            finally
            {
                if (fileServerPortFound)
                {
                    TSetupBase.User.ServerPort = oldPort;
                    ServerConnected = originalServerPortConnected;
                }
            }
            return responseData;
        }

        /// <summary>
        /// Posts to the request URL on the configured port.
        /// </summary>
        private static MobileCommunicationStatusData SendItemNormalPort(string messageValue)
        {
            return SendHTTPPOST(HttpUrlRequest, messageValue);
        }

        #endregion Messages queue

        #endregion Sending message from the message queue

        #region Sending files from the file queue

        /// <summary>
        /// Sends each row of the file queue and deletes the row when the upload produced a reply or
        /// the file no longer exists. Unlike the message queue it carries on past failures, and the
        /// result is true only if no processed row failed. While another send is in progress, rows
        /// are skipped without counting as failures.
        /// </summary>
        public static bool ProcessSendFileQueue()
        {
            bool allProcessedSuccess = true;

            Log.WriteLog("Processing 'send file queue'", ELogType.lotData);
            Processing.Update("Processing send file queue.", ELogType.lotData);

            int iID = 0;
            string sFileLocation = "";
            string sQueryString = "";
            string sDescription = "";
            bool isFileCompressed = false;
            // compress holds the bool's text ("True"/"False", as AddMessageToDBFileQueue writes it)
            // in a CHAR(1) column, so the declared sizes are not applied.
            DataTable dtQueueProcessing =
                DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
                    "select * from filequeue", true, aKeepDeclaredSizes: false);
            Log.WriteLog("File(s) on the queue: [" + dtQueueProcessing.Rows.Count.ToString() + "]", ELogType.lotData);

            #region Send file queue

            int i = 0;
            foreach (DataRow dRow in dtQueueProcessing.Rows)
            {
                i++;
                if (!(dRow["queueid"] is DBNull))
                {
                    iID = (int) (long) (dRow["queueid"]);
                }

                if (!(dRow["filelocation"] is DBNull))
                {
                    sFileLocation = (string) dRow["filelocation"];
                }

                if (!(dRow["querystring"] is DBNull))
                {
                    sQueryString = (string) dRow["querystring"];
                }

                if (!(dRow["compress"] is DBNull))
                {
                    isFileCompressed = ((string) dRow["compress"]).ToBoolean();
                }

                if (!(dRow["description"] is DBNull))
                {
                    sDescription = (string) dRow["description"];
                }

                try
                {
                    if (!SendingInProcess)
                    {
                        Log.WriteLog(
                            "Starting to send file " + sFileLocation + " to the server", ELogType.lotHTTP);
                        Processing.Update(
                            "Sending " + (IOFuncs.IsFileJpg(sFileLocation) ? "photo" : "file") + " " + i.ToString() +
                            " (out of " +
                            dtQueueProcessing.Rows.Count.ToString() + " files to send)");
                        bool bFileSentSuccesfully = false;
                        bool sentStatsToLog = false;

                        if (sFileLocation != "")
                        {
                            if (File.Exists(sFileLocation))
                            {
                                // The upload counts as sent when SendFile returns any non-empty
                                // reply text.
                                bFileSentSuccesfully = BaseHttpFuncs.SendFile(sFileLocation, isFileCompressed,
                                                           sQueryString) !=
                                                       "";
                                sentStatsToLog = bFileSentSuccesfully;
                                if (bFileSentSuccesfully)
                                {
                                    // delete the file; if it still exists, add it to the list to be deleted
                                    IOFuncs.DeleteFileSafe(sFileLocation);
                                    if (File.Exists(sFileLocation))
                                    {
                                        TSetupBase.Files.FilesToDelete.Add(new TFilesBase.TFileToDelete(sFileLocation));
                                    }
                                }
                            }
                            else
                            {
                                AlertHandler.SendAlert(5156,
                                    "Attempted to send file " + sFileLocation +
                                    " to the server, but the file does not exist at the given location.",
                                    eAlertLevel.alENGINEERS);
                                Log.WriteLog(
                                    "Could not send file " + sFileLocation +
                                    " to the server because it does not exist",
                                    ELogType.lotHTTP);
                                // A missing file is treated as done, so its row is removed and
                                // does not fail every later sync.
                                bFileSentSuccesfully = true;
                            }
                        }

                        if (bFileSentSuccesfully)
                        {
                            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
                                string.Format(
                                    "delete from filequeue where queueid = {0}",
                                    DatabaseSQLite.Sanitize(iID.ToString())));
                            // Success is logged only for files actually uploaded, not for rows
                            // removed because the file was missing.
                            if (sentStatsToLog)
                            {
                                Log.WriteLog(
                                    "File " + sFileLocation + " was succesfully sent to the server.", ELogType.lotHTTP);
                            }
                        }
                        else
                        {
                            Log.WriteLog("Sending file " + sFileLocation + " to the server failed", ELogType.lotHTTP);
                        }

                        allProcessedSuccess &= bFileSentSuccesfully;
                    }
                }
                catch (ThreadAbortException e)
                {
                    // Each of these failure types only marks the run as failed and moves on to the
                    // next row; network, connection and busy errors are kept out of alerts.
                    allProcessedSuccess = false;
                    Log.WriteLog("Thread Abort Exception when sending a file to the server", ELogType.lotData);
                    Log.WriteErrorLog(e);
                }
                // Do not display these errors
                catch (TNoNetwork)
                {
                    allProcessedSuccess = false;
                }
                catch (UnableServerConnect exc)
                {
                    Log.WriteErrorLog(exc);
                    allProcessedSuccess = false;
                }
                catch (TServerBusy503)
                {
                    allProcessedSuccess = false;
                }
                catch (Exception exc)
                {
                    allProcessedSuccess = false;
                    AlertHandler.SendAlert(
                        4788,
                        "Error during sending file to the server: Queueid - " + iID.ToString() + "\r\n" +
                        "File Location - " + sFileLocation + "\r\n" +
                        "Compress - " + isFileCompressed.ToString() + "\r\n" +
                        "Query String - " + sQueryString + "\r\n" +
                        "Description - " + sDescription,
                        exc,
                        eAlertLevel.alANOMALY,
                        100); // So not to over-alert, but to catch anomalies
                }
            }

            #endregion Send file queue

            return allProcessedSuccess;
        }

        #endregion Sending files from the file queue

        #region Save messages to the message queue

        /// <summary>
        /// Rewrites the post data and description of an existing row. The empty string passed first
        /// fills {0}, which the SQL text does not contain, so the three sanitised values go to {1},
        /// {2} and {3}. Without a system database the data is only logged.
        /// </summary>
        private static void UpdateMessageInDBQueue(
            int aMessageQueueId, string aPostData, string aDescription)
        {
            if (TSetupBase.Database.SystemDatabase.IsSetup)
            {
                string sSQL = "UPDATE queue SET postdata='{1}', description='{2}' WHERE queueid='{3}'";

                sSQL = string.Format(
                    sSQL,
                    "",
                    DatabaseSQLite.Sanitize(aPostData),
                    DatabaseSQLite.Sanitize(aDescription),
                    DatabaseSQLite.Sanitize(aMessageQueueId));
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sSQL);
            }
            else
            {
                Log.WriteLog("Unable to update message to the queue, system database is not setup", ELogType.lotInformation);
                Log.WriteLog("POSTDATA: [" + aPostData + "]", ELogType.lotInformation);
                Log.WriteLog("DESCRIPTION: [" + aDescription + "]", ELogType.lotInformation);
            }
        }

        /// <summary>
        /// Sets isAdminSync to false.
        /// </summary>
        private static void AddMessageToDBQueue(string aPostData, string aDescription,
                                                bool aSaveLog, SendPortMode filePortMode)
        {
            AddMessageToDBQueue(aPostData, aDescription, aSaveLog, false, filePortMode);
        }

        /// <summary>
        /// When true, queued messages skip the encoding check and are stored exactly as given.
        /// </summary>
        public static bool IgnoreEncodingCheck
        {
            get => m_ignoreEncodingCheck;

            set => m_ignoreEncodingCheck = value;
        }

        private static bool m_ignoreEncodingCheck = false;

        /// <summary>
        /// Runs the encoding checker with TPostMan's encoding, which may return changed post data.
        /// It then inserts a row with the admin-sync flag and Y or N for the file port. Without a
        /// system database the message is logged and not stored.
        /// </summary>
        private static void AddMessageToDBQueue(string aPostData, string aDescription,
                                                bool aSaveLog, bool isAdminSync,
                                                SendPortMode filePortMode)
        {
            if (!IgnoreEncodingCheck)
            {
                EncodingChecker ec = new EncodingChecker(TPostMan.GetEncoding());
                aPostData = ec.CheckMessageIsValid(aPostData);
            }

            if (TSetupBase.Database.SystemDatabase.IsSetup)
            {
                string sSQL = "";
                sSQL = string.Format(
                         "insert into queue (postdata, description, isAdminSync, sendWithFilePort) " +
                         "values ('{0}', '{1}','{2}','{3}')",
                         DatabaseSQLite.Sanitize(aPostData),
                         DatabaseSQLite.Sanitize(aDescription),
                         DatabaseSQLite.Sanitize(isAdminSync),
                         filePortMode == SendPortMode.FilePort ? "Y" : "N"
                         );

                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
                    sSQL, aSaveLog, ELogLevel.logInformation);
            }
            else
            {
                Log.WriteLog("Unable to save message to the queue, system database is not setup", ELogType.lotInformation);
                Log.WriteLog("POSTDATA: [" + aPostData + "]", ELogType.lotInformation);
                Log.WriteLog("DESCRIPTION: [" + aDescription + "]", ELogType.lotInformation);
            }
        }

        /// <summary>
        /// Queues a file for upload, and a zero-length file is logged and skipped. FileInfo.Length
        /// throws FileNotFoundException for a missing file, so the caller must pass an existing
        /// path.
        /// </summary>
        public static void AddMessageToDBFileQueue(
            string aFileLocation,
            string aFileType,
            bool isFileCompressed,
            string aQueryString,
            string aDescription)
        {
            FileInfo fi = new FileInfo(aFileLocation);
            long fileLength = fi.Length;
            if (fileLength == 0)
            {
                Log.WriteLog("File [" + aFileLocation + "] was not put in the queue - it has a length of 0", ELogType.lotData);
                return;
            }
            string sSQL = string.Format(
                 "insert into filequeue (filelocation, filetype, compress, querystring, description) " +
                 "values ('{0}', '{1}', '{2}', '{3}', '{4}')",
                 DatabaseSQLite.Sanitize(aFileLocation),
                 DatabaseSQLite.Sanitize(aFileType),
                 isFileCompressed,
                 DatabaseSQLite.Sanitize(aQueryString),
                 DatabaseSQLite.Sanitize(aDescription));
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sSQL);
        }

        #endregion Save messages to the message queue

        #region Send files (sending only)

        /// <summary>
        /// Tries the file-server port first.
        /// </summary>
        public static string SendFile(
            string aFileLocation,
            bool isFileCompressed,
            string aQueryString)
        {
            return SendFile(aFileLocation, isFileCompressed, aQueryString, true);
        }

        #region Send file (and the low level stuff)

        /// <summary>
        /// Uploads a file and returns the server's reply as text, or an empty string when the file
        /// is missing, the Wi-Fi check fails, or the file port gave no data. When the file port was
        /// switched on but has never worked, the upload is repeated once on the normal port with
        /// tryNewPort false, so the recursion goes one level deep. Port settings are put back in
        /// finally.
        /// </summary>
        public static string SendFile(
            string aFileLocation,
            bool isFileCompressed,
            string aQueryString,
            bool tryNewPort)
        {
            if (!File.Exists(aFileLocation))
            {
                return "";
            }
            
            if (!InitialSetUp.CheckWifiStatus())
            {
                return "";
            }

            bool filePortTurnedOn = false;
            string originalPort = "";
            bool originalServerConnected = ServerConnected;
            if (tryNewPort)
            {
                // Fills originalPort and filePortTurnedOn by reference. Without a switch,
                // filePortTurnedOn stays false and RevertFilePortSettings then does nothing.
                FileServerPortManager.SendViaFileServerPort(ref originalPort, ref filePortTurnedOn);
            }
            try
            {
                byte[] fileBytes;
                string url;
                GetDataFromFile(aFileLocation, isFileCompressed, aQueryString, out fileBytes, out url);
                MobileCommunicationStatusData responseData = SendHTTPPOSTBytes(url, fileBytes);
                bool tryWithNormalPort;
                bool returnNothing;
                ProcessFilePortReply(filePortTurnedOn, responseData, originalPort, out tryWithNormalPort, out returnNothing);
                if (returnNothing)
                {
                    return "";
                }

                if (tryWithNormalPort)
                {
                    return SendFile(aFileLocation, isFileCompressed, aQueryString, false);
                }

                return ConvertServerReply(responseData);
            }
            finally
            {
                // In the retry case the inner call restores the port first, and this outer restore
                // writes the same original values again.
                RevertFilePortSettings(filePortTurnedOn, originalPort, originalServerConnected);
            }
        }

        /// <summary>
        /// Decides what SendFile does after a file-port attempt. If no data came back and the port
        /// has never worked, it restores the port and asks for a retry on the normal one. If no
        /// data came back from a port that has worked before, it gives up with an empty result. If
        /// data came back, it records that the file port works. Sends on the normal port leave both
        /// outputs false.
        /// </summary>
        private static void ProcessFilePortReply(
            bool filePortTurnedOn, MobileCommunicationStatusData responseData, string oldPort, out bool tryWithNormalPort, out bool returnNothing)
        {
            tryWithNormalPort = false;
            returnNothing = false;
            if (filePortTurnedOn)
            {
                if (!WasDataReturned(responseData))
                {
                    if (filePortTurnedOn && !FileServerPortManager.GetWasFilePortUsedSuccessfully())
                    {
                        TSetupBase.User.ServerPort = oldPort;
                        tryWithNormalPort = true;
                    }
                    else
                    {
                        returnNothing = true;
                    }
                    return;
                }

                FileServerPortManager.SetFilePortUsedSuccessfully();
            }
        }

        /// <summary>
        /// Null or zero-length server data counts as nothing returned; GetUpperBound(0) is -1 for
        /// an empty array.
        /// </summary>
        private static bool WasDataReturned(MobileCommunicationStatusData responseData)
        {
            if (responseData.ServerData == null || responseData.ServerData.GetUpperBound(0) == -1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Decodes the reply bytes with TPostMan's encoding. Empty or null data gives an empty
        /// string, which callers read as failure.
        /// </summary>
        private static string ConvertServerReply(MobileCommunicationStatusData responseData)
        {
            if (responseData.ServerData == null ||
                responseData.ServerData.GetUpperBound(0) == -1)
            {
                return "";
            }
            return TPostMan.GetEncoding().GetString(
                responseData.ServerData, 0, responseData.ServerData.Length);
        }

        /// <summary>
        /// Restores the port and the connection flag only if the file port was switched on.
        /// </summary>
        private static void RevertFilePortSettings(
            bool filePortTurnedOn, string oldPort, bool originalPortConnected)
        {
            if (filePortTurnedOn)
            {
                TSetupBase.User.ServerPort = oldPort;
                ServerConnected = originalPortConnected;
            }
        }

        /// <summary>
        /// Builds the upload URL from the file name, y/n compression, level-1 authorisation and
        /// then the caller's query string appended verbatim. It reads the whole file into a byte
        /// array sized from the file's length. The log text is XML-escaped with
        /// SecurityElement.Escape.
        /// </summary>
        private static void GetDataFromFile(string aFileLocation, bool isFileCompressed, string aQueryString, out byte[] fileBytes, out string aUrl)
        {
            FileInfo fi = new FileInfo(aFileLocation);
            aUrl = string.Format(HttpUrlFileSend, fi.Name, isFileCompressed ? "y" : "n") +
                GetAuthorisationLevel1() + aQueryString;
            Log.WriteLog(SecurityElement.Escape("Sending file[" + aFileLocation + "] by url: [" + aUrl + "]"),
                ELogType.lotHTTP);
            fileBytes = new byte[fi.Length];
            using (FileStream fr = fi.OpenRead())
            {
                fr.Read(fileBytes, 0, fileBytes.Length);
            }
        }

        /// <summary>
        /// Immediate upload with no query string; any exception is alerted and reported as an empty
        /// string.
        /// </summary>
        public static string SendFileToTheServerNow(string aFileLocation, bool isFileCompressed)
        {
            try
            {
                return SendFile(aFileLocation, isFileCompressed, "");
            }
            catch (Exception exc)
            {
                AlertHandler.SendAlert(5295, "An error occurred sending file " + aFileLocation + " to the server", exc, eAlertLevel.alENGINEERS);
                return "";
            }
        }

        #endregion Send file (and the low level stuff)

        #endregion Send files (sending only)

        #region Download files (Request and receive)

        /// <summary>
        /// Downloads by file id, unencrypted, and discards the original file name.
        /// </summary>
        public static MobileCommunicationStatusData DownloadFile(
            int aFileID, string aFileLocation, bool aCompressed, bool aDecompress)
        {
            string ignore = "";
            return DownloadFile(aFileID, aFileLocation, aCompressed, aDecompress, false, ref ignore);
        }

        /// <summary>
        /// Builds a level-1 download URL for the id and calls the general overload without the
        /// portal header.
        /// </summary>
        public static MobileCommunicationStatusData DownloadFile(
            int aFileID, string aFileNameAndLocation, bool aCompressed, bool aDecompress,
            bool aEncrypted, ref string aFileNameOriginal)
        {
            return DownloadFile(HttpUrlFileGetRequest(aFileID, aCompressed, aEncrypted, AuthorisationLevel.Level1), 
                aFileID, aFileNameAndLocation, aCompressed, aDecompress, ref aFileNameOriginal, false);
        }

        /// <summary>
        /// Posts the request; a successful response of at least two bytes is written to the target
        /// path, and the original file name is taken from the x-connect-file-name header.
        /// GetUpperBound(0) &gt; 0 means length 2 or more, so a one-byte body is not written. The
        /// status is returned either way, so callers must check it.
        /// </summary>
        public static MobileCommunicationStatusData DownloadFile(
            string fileRequestString,
            int aFileID, string aFileNameAndLocation, bool aCompressed, bool aDecompress,
            ref string aFileNameOriginal, bool addPortalHeader)
        {
            Log.WriteLog("About to download file [" + fileRequestString + "]", ELogType.lotHTTP);
            MobileCommunicationStatusData validateStatus = PostMan.SendHTTPPOSTBytes(fileRequestString, "",
                addPortalHeader);
            // Beta builds log the downloaded length, or the status when no data came back.
            if (TSetupBase.GeneralInfo.IsBetaVersion)
            {
                if (validateStatus.ServerData != null)
                {
                    Log.WriteLog(
                        "Length of downloaded byte array: [" + (validateStatus.ServerData.GetUpperBound(0) + 1).ToString() +
                        "]",
                        ELogType.lotHTTP);
                }
                else
                {
                    string vs = SecurityElement.Escape(validateStatus.ResponseStatus.ToString());
                    Log.WriteLog("Server Returned: [" + vs + "]", ELogType.lotHTTP);
                }
            }
            if (validateStatus.ResponseStatus == CommunicationStatus.Successful
                && validateStatus.ServerData != null
                && validateStatus.ServerData.GetUpperBound(0) > 0)
            {
                ExtractDataToFile(aCompressed, aDecompress, validateStatus.ServerData, aFileNameAndLocation, aFileID);
                if (validateStatus.RespondDetails != null)
                {
                    aFileNameOriginal = validateStatus.RespondDetails.WebHeaderCollection.Get("x-connect-file-name");
                }
                Log.WriteLog(
                    "File [" + aFileNameAndLocation + "] downloaded, original file name [" + aFileNameOriginal + "]",
                    ELogType.lotHTTP);
            }

            // The test reads aFileNameOriginal as it stands after the download, so a value the
            // caller passed in also triggers it.
            if (aFileNameOriginal == "system.db")
            {
                // Special case, need to close the system database
				// otherwise the downloaded system.db is not available 

                Log.WriteLog("Sqlite ForceCloseDatabases following download of new system.db", ELogType.lotInformation);

                DatabaseSQLite.CloseDatabases();
            }
            return validateStatus;
        }

        /// <summary>
        /// Unzips into the target path when the data is compressed and decompression is wanted;
        /// otherwise it writes the bytes as they are, creating or truncating the file. Unzip
        /// failures raise an alert and are not thrown, while write failures in the plain branch
        /// reach the caller.
        /// </summary>
        private static void ExtractDataToFile(bool aCompressed, bool aDecompress, byte[] serverData, string aFileNameAndLocation, int aFileID)
        {
            // Non-short-circuit &: both flags are evaluated, with the same result && would give.
            if (aCompressed & aDecompress)
            {
                try
                {
                    Log.WriteLog(
                        "About to decompress file [" + aFileNameAndLocation + "], length " + serverData.Length.ToString(),
                        ELogType.lotHTTP);
                    TCompressing.UnZip(aFileNameAndLocation, serverData);
                    long expandedFileLength = new FileInfo(aFileNameAndLocation).Length;
                    Log.WriteLog(
                        "File [" + aFileNameAndLocation + "] decompressed, length " + expandedFileLength.ToString(), ELogType.lotHTTP);
                }
                catch (Exception exc)
                {
                    AlertHandler.SendAlert(AlertLevel.SmsEngineers, 2732,
                        "Error during decompressing file ID: [" + aFileID.ToString(),
                        exc + "]");
                }
            }
            else
            {
                Log.WriteLog(
                    "About to extract file [" + aFileNameAndLocation + "], length " + serverData.Length.ToString(),
                    ELogType.lotHTTP);
                using (FileStream stream = new FileStream(
                                                aFileNameAndLocation,
                                                FileMode.Create, FileAccess.ReadWrite))
                {
                    stream.Write(serverData, 0, serverData.Length);
                }
                long expandedFileLength = new FileInfo(aFileNameAndLocation).Length;
                Log.WriteLog(
                    "File [" + aFileNameAndLocation + "] extracted, length " + expandedFileLength.ToString(),
                    ELogType.lotHTTP);
            }
        }

        #endregion Download files (Request and receive)

        #endregion Methods
    }
}
