using System;
using System.Xml;
using Aldator.Common;
using Aldator.Common.Exceptions;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;

namespace Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests
{
    public abstract class ServerCommunicationRequest
    {
        public string FullCommand { get { return ServerCommunicationRequest.GetFullCommand(Module, Command1, Command2, Command3); } }
        public static string GetFullCommand(string aModule, string aCommand1, string aCommand2, string aCommand3)
        {
            // Lower-cased and joined with '|', so "Job", "Get", "A", "" gives "job|get|a|". Every
            // part must be non-null, or ToLower throws.
            return aModule.ToLower() + "|" + aCommand1.ToLower() + "|" + aCommand2.ToLower() + "|" + aCommand3.ToLower();
        }

        private string m_Module = "";
        /// <summary>
        /// Stored with the caller's casing but always read in lower case, so comparisons against
        /// FullCommand do not depend on how the request was built.
        /// </summary>
        public string Module { get { return m_Module.ToLower(); } }
        private string m_Command1 = "";
        public string Command1 { get { return m_Command1.ToLower(); } }
        private string m_Command2 = "";
        public string Command2 { get { return m_Command2.ToLower(); } }
        private string m_Command3 = "";
        public string Command3 { get { return m_Command3.ToLower(); } }

        private string m_JobID = "";
        public string JobID { get { return m_JobID; } set { m_JobID = value; } }

        private string m_Reference = "";
        public string Reference { get { return m_Reference; } set { m_Reference = value; } }

        public ServerCommunicationRequest(string aModule,
                                          string aCommand1,
                                          string aCommand2,
                                          string aCommand3)
        {
            // MinValue marks a request that has not been processed yet, as documented on
            // LastProcessed.
            LastProcessed = DateTime.MinValue;
            m_Module = aModule;
            m_Command1 = aCommand1;
            m_Command2 = aCommand2;
            m_Command3 = aCommand3;
        }

        public ServerCommunicationRequest(string aModule,
                                          string aCommand1,
                                          string aCommand2,
                                          string aCommand3,
                                          string aReference)
        {
            LastProcessed = DateTime.MinValue;
            m_Module = aModule;
            m_Command1 = aCommand1;
            m_Command2 = aCommand2;
            m_Command3 = aCommand3;
            m_Reference = aReference;
        }

        protected ConnectMessage CreateMessageHeader(string aReference, string aJobId)
        {
            // The header carries upper-cased values, including the reference and job id, while
            // FullCommand uses lower case; both come from the same stored parts. A null Reference
            // or JobID throws here.
            return BaseHttpFuncs.CreateConnectMessage(Module.ToUpper(),
                          Command1.ToUpper(),
                                  Command2.ToUpper(),
                                  Command3.ToUpper(),
                                  aReference.ToUpper(),
                                  aJobId.ToUpper());
        }
        /// <summary>
        /// Creates the message, with its header and data node
        /// </summary>
        /// <returns></returns>
        public virtual ConnectMessage CreateMessage()
        {
            ConnectMessage reply = CreateMessageHeader(Reference, JobID);
            //Create data node for XML message
            XmlDocument d = new XmlDocument();
            // Subclasses add their content under this "data" element. The base CreateMessageData
            // adds nothing, so the default message carries an empty data node.
            XmlNode dataNode = d.CreateElement("data");
            CreateMessageData(d, dataNode);
            reply.CData.LoadFromXML(dataNode);
            return reply;
        }
        /// <summary>
        /// Create data node for command
        /// </summary>
        /// <param name="aXMLDoc"></param>
        /// <param name="aDataNode"></param>
        public virtual void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
        {
        }

        public static event Action<ServerCommunicationRequest> MessageProcessed;
        public static void OnMessageProcessed(ServerCommunicationRequest aMessageObject)
        {
            try
            {
                // With no subscribers the event is skipped. A handler that throws is logged as
                // alert 4449 and is not rethrown, so it cannot interrupt ProcessResponse.
                if (MessageProcessed != null)
                    MessageProcessed(aMessageObject);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(4449, "Error during triggering 'MessageProcessed' event", ex, 5);
            }
        }

        /// <summary>
        /// Use to add additional processing that must occur prior to message processing.
        /// Override MUST call base.BeforeProcess().
        /// </summary>
        /// <param name="cmResponse"></param>
        /// <param name="cclResponse"></param>
        protected virtual void BeforeProcess(ConnectMessage cmResponse, ConnectCommandList cclResponse)
        {
            Log.WriteLog("About to process message : [" + cclResponse.GetFullCommand() + "]");
            // The server time is recorded before Process runs, so an override that skips
            // base.BeforeProcess loses both the log entry and the time update.
            CheckSystemTime(cmResponse);
        }

        /// <summary>
        /// Use to add additional processing that must occur after message processing.
        /// </summary>
        /// <param name="cmResponse"></param>
        /// <param name="cclResponse"></param>
        protected virtual void AfterProcess(ConnectMessage cmResponse, ConnectCommandList cclResponse)
        {
        }

        /// <summary>
        /// The date time at which the request object was last successfully processed by a response
        /// </summary>
        /// <value>The DateTime of this object was last successfully processed, or if not yet processed the 'DateTime.MinValue'</value>
        protected DateTime LastProcessed { get; set; }

        ///<summary>
        /// Processes the response.
        ///</summary>
        ///<param name="cmResponse"></param>
        ///<param name="cclResponse"></param>
        ///<param name="sentMessage"></param>
        protected virtual void Process(ConnectMessage cmResponse, ConnectCommandList cclResponse, ConnectMessage sentMessage)
        {
        }
        /// <summary>
        /// Order matters: BeforeProcess always runs first and, if it throws, nothing else runs.
        /// Once it succeeds, the finally block stamps LastProcessed and runs AfterProcess even when
        /// Process or the event throws, so LastProcessed changes whether or not processing
        /// succeeded.
        /// </summary>
        public void ProcessResponse(ConnectMessage cmResponse, ConnectCommandList cclResponse, ConnectMessage sentMessage)
        {
            BeforeProcess(cmResponse, cclResponse);
            try
            {
                Process(cmResponse, cclResponse, sentMessage);
                // Raised only when Process returns without throwing; any fault in a handler is
                // caught and alerted inside OnMessageProcessed, so it never reaches the finally
                // block.
                OnMessageProcessed(this);
            }
            finally
            {
                LastProcessed = TConverting.GetCurrentDT();
                AfterProcess(cmResponse, cclResponse);
            }
        }

		/// <summary>
		/// Sends the message - depending upon given runtime circumstances, may send via http, or may save as a document for later sending.
		/// </summary>
		/// <param name="aProcessingDescription">Descriptive string of message being sent. Used in logging/on server in certain circumstances.</param>
		/// <param name="aSendingMode">Whether to send now, later, or now with fallback to later if sending fails</param>
		/// <returns>The server reply if the document was sent successfully now... or null otherwise.</returns>
		public ConnectMessage SendMessage(string aProcessingDescription, ESendingMode aSendingMode, SendPortMode portMode = SendPortMode.ConnectPort)
		{
			ConnectMessage cm = CreateMessage();
			switch (aSendingMode)
			{
				case ESendingMode.Later:
					BaseHttpFuncs.SendConnectDocument(cm, aProcessingDescription, portMode);
					return null;
				case ESendingMode.Now:
					// Unlike ASAP, Now does not check whether the send succeeded before reading
					// the reply.
					return BaseHttpFuncs.SendConnectDocumentNow(cm).GetConnectReplyMatchingSentCommandList();
				// ASAP falls back to queuing when the immediate send fails, so a null return means
				// "queued", not "rejected by the server".
				case ESendingMode.ASAP:
					//Try to send now; if cannot, save as doc for later
					var res = BaseHttpFuncs.SendConnectDocumentNow(cm);
					if (!res.WasMessageSentSuccessfully())
					{
						Log.WriteLog("A problem occurred sending message " +
											 aProcessingDescription + " to the server. Details: " +
											 res.GetProblemDescription());
						// The fallback queues through the port given in portMode.
						BaseHttpFuncs.SendConnectDocument(cm, aProcessingDescription, portMode);
						return null;
					}
					return res.GetConnectReplyMatchingSentCommandList();
				default:
					throw new UnknownEnumeration(5030, aSendingMode);
			}
		}

        public ServerResponseData SendMessage(string aProcessingDescription, bool aNow = false)
        {
            return SendMessage(aProcessingDescription, aNow, false);
        }
        /// <summary>
        /// With aNow false the message is queued for the file port and the configured port is never
        /// touched. With aNow true it is sent only when DetectFilePort reports a port change, and
        /// otherwise the method returns null without sending anything.
        /// </summary>
        public ServerResponseData SendMessageViaFilePort(string aProcessingDescription, bool aNow = false)
        {
            ServerResponseData reply = null;
            string filePort;
            string portBefore = "";
            bool PortAltered = false;
            // Captured before any send so that the connection flag can be put back afterwards,
            // because a send through the file port may change it.
            bool before = BaseHttpFuncs_Core.ServerConnected;
            bool tryFilePort = true;
            try
            {
                if (aNow == false)
                {
                    reply = SendMessage(aProcessingDescription, aNow, false, SendPortMode.FilePort);
                }
                else
                {
                    filePort = FileServerPortManager.DetectFilePort(out PortAltered);
                    portBefore = "";
                    if (PortAltered)
                    {
                        // The user's port setting is switched temporarily; the finally block
                        // restores it and the connection flag, so later sends on the normal port
                        // are not left pointing at the file port.
                        portBefore = TSetupBase.User.ServerPort;
                        TSetupBase.User.ServerPort = filePort;
                    }
                    else
                    {
                        BaseHttpFuncs_Core.ServerConnected = before;
                        tryFilePort = false;
                    }
                    if (tryFilePort)
                    {
                        reply = SendMessage(aProcessingDescription, aNow, false, SendPortMode.FilePort);
                    }
                }
            }
            finally
            {
                // Restores the state only when it was actually changed. portBefore is meaningful
                // only in that case, so an unchanged port is never overwritten with an empty
                // string.
                if (PortAltered)
                {
                    TSetupBase.User.ServerPort = portBefore;
                    BaseHttpFuncs_Core.ServerConnected = before;
                }
            }
            return reply;
        }

        /// <summary>
        /// Send message (wraps 'ConnectMessage.cs' functionality)
        /// </summary>
        /// <param name="aProcessingDescription"></param>
        /// <param name="aNow"></param>
        /// <param name="createBackUp"></param>
        /// <returns></returns>
        public ServerResponseData SendMessage(string aProcessingDescription, bool aNow,bool createBackUp, SendPortMode portMode = SendPortMode.ConnectPort)
        {
            ConnectMessage cm = CreateMessage();
            // Only the Admin.Synchronise request is flagged as an admin sync; every other request
            // type is sent unflagged.
            if (this is Admin.Synchronise)
            {
                cm.IsAdminSync = true;
            }
            cm.BackUpReplies = createBackUp;//(so if false shouldn't back up)
            ServerResponseData res = null;
            // When the message is queued for later, res stays null, so callers get null for every
            // deferred send.
            if (aNow == false)
            {
                BaseHttpFuncs.SendConnectDocument(cm, aProcessingDescription, portMode);
            }
            else
            {
                res = BaseHttpFuncs.SendConnectDocumentNow(cm);
            }
            return res;
        }

        /// <summary>
        /// Records the server time given in the response message
        /// </summary>
        /// <param name="cmResponse"></param>
        private void CheckSystemTime(ConnectMessage cmResponse)
        {
            try
            {
                // DateTime.MinValue means the server sent no usable time. The stored time is then
                // left unchanged rather than reset to year 1.
                if (cmResponse.ServerTime == DateTime.MinValue)
                {
                    Log.WriteLog("Not setting system time as a valid value was not returned by the server.");
                    return;
                }
                TSharedPrefSetupBase.Server.SystemTime.Updated = cmResponse.ServerTime;
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(3465, "Error during updating time from server response", ex, 1);
            }
        }
    }
}
