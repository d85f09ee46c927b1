/*
 * Sends HTTP requests to the server and turns each outcome into a MobileCommunicationStatusData
 * status. String bodies get an XML declaration when needed, are formatted and encoded as
 * Windows-1252, and then go through the byte overload. The byte overload waits on the shared
 * SendingInProcess flag, sets it for the duration of the send and clears it in finally. SendData
 * builds a WebRequest, runs the blocking GetResponse on a worker thread inside SendHTTPPost and
 * polls it once a second; the response body and headers are then copied into the status data.
 * Exceptions are classified by message text in ProcessHTTPPostByteSendException, which also sets
 * ServerConnected, and that flag picks the timeout of the next request.
 */
using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Common.Exceptions;

namespace Aldator.Connect.Common.ServerCommunication
{
    public class TPostMan
    {
        /// <summary>
        /// Seconds. GetWebRequest multiplies this by 1000, so the default of 90 gives a 90000 ms
        /// timeout once the server is marked connected.
        /// </summary>
        int m_TimeOut = 90;

        bool FirstSendingHttpPost = true;

        /// <summary>
        /// Set once the 503 interval has been read from settings, so after a successful read the
        /// settings lookup does not run again for this instance.
        /// </summary>
        bool m_resendIntervalAfter503LoadedFromSettings;

        /// <summary>
        /// Milliseconds. Starts at 60 seconds and is replaced by the setting value times 1000.
        /// </summary>
        int m_resendIntervalAfter503 = 60*1000;

        /// <summary>
        /// Stored in the shared AppStorage server cache rather than in this instance, so every
        /// TPostMan object reads and writes the same value.
        /// </summary>
        static bool m_sendAlertForUnknownServerError
        {
            get
            {
                return AppStorage.GetAppStorageInstance().ServerCache.SendAlertForUnknownServerError;
            }
            set
            {
                AppStorage.GetAppStorageInstance().ServerCache.SendAlertForUnknownServerError = value;
            }
        }

        public int TimeOut
        {
            get { return m_TimeOut; }
            set { m_TimeOut = value; }
        }

        /// <summary>
        /// An empty string skips formatting and encodes to zero bytes, which makes GetWebRequest
        /// send a GET instead of a POST.
        /// </summary>
        public MobileCommunicationStatusData SendHTTPPOSTBytes(string aURL, string aPostDataString,
            bool addPortalHeader = false)
        {
            if (aPostDataString != "")
            {
                //see if data is valid xml data file already formatted
                if (aPostDataString.Length > 1 && aPostDataString[0] != '<' && aPostDataString[1] != '?')
                {
                    // The prefix is added only when the text is longer than one character, its
                    // first character is not '<' and its second is not '?'. For example, "abc"
                    // gets the declaration, while "<a/>" does not.
                    aPostDataString = "<?xml version='1.0' encoding='windows-1252' standalone='yes'?>\r\n" +
                                      aPostDataString;
                }

                aPostDataString = BaseFormats.FormatXMLString(aPostDataString);
            }

            byte[] xPostData;
            try
            {
                // Any encoding failure is returned as ClientEncodingError without contacting the
                // server.
                xPostData = GetEncoding().GetBytes(aPostDataString);
            }
            catch (Exception)
            {
                var responseData = new MobileCommunicationStatusData();
                responseData.ResponseStatus = CommunicationStatus.ClientEncodingError;
                Log.WriteLog("Client encoding error detected", ELogType.Default);
                return responseData;
            }

            if (xPostData == null)
            {
                Log.WriteLog("PostData length null", ELogType.Default);
            }
            else
                Log.WriteLog("PostData length " + xPostData.GetUpperBound(0), ELogType.Default);
            return SendHTTPPOSTBytes(aURL, xPostData, addPortalHeader);
        }

        public static Encoding GetEncoding()
        {
            // Falls back to UTF-8 only when the lookup returns null. String bodies are encoded
            // with whatever this method returns.
            var enc = Encoding.GetEncoding("Windows-1252");
            if (enc == null)
            {
                Log.WriteLog("Could not find Windows-1252 encoding - using UTF8", ELogType.Error);
                enc = Encoding.UTF8;
            }

            return enc;
        }

        /// <summary>
        /// A send exception does not escape this method: the exception is classified into
        /// responseData, and the method returns that object after the finally block has run.
        /// </summary>
        public MobileCommunicationStatusData SendHTTPPOSTBytes(string aURL, byte[] aPostData, bool addPortalHeader)
        {

            MobileCommunicationStatusData responseData = new MobileCommunicationStatusData();
            // Records whether this call set SendingInProcess, so that when the wait fails the
            // finally block does not clear a flag held by another sender.
            var ownsSendingInProcess = false;
            try
            {
                InitialSetUp.LogConnectivityStatus();
                Log.WriteLog(ELogLevel.Normal, "Sending HTTP POST: [" + aURL + "] [3755]", ELogType.Default);
                if (FirstSendingHttpPost)
                {
                    FirstSendingHttpPost = false;
                }

                // Waiter.Delay is given the SendingInProcess flag and a 20-second span. A false
                // result is treated as another thread still sending, and the call returns
                // CommBlockedByAnotherThread without sending anything.
                if (
                    !Waiter.Delay(() => BaseHttpFuncs_Core.SendingInProcess, new TimeSpan(0, 0, 20), false,
                        "SendingInProcess"))
                {
                    responseData.ResponseStatus = CommunicationStatus.CommBlockedByAnotherThread;
                    Log.WriteLog(
                        "Sending HTTPPOSTBytes failed because another sending operation on thread " +
                        BaseHttpFuncs_Core.CurrentSenderThreadID.ToString() + " was in progress", ELogType.Default);
                    return responseData;
                }

                // The loop repeats only when ProcessHTTPPostByteSendException returns true. That
                // method returns resetHTTPComms, which it never sets to true, so the first
                // exception ends the loop.
                for (; ; )
                {
                    Log.WriteLog(ELogLevel.Normal, "Entering {SendingInProcess} section", ELogType.Default);

                    BaseHttpFuncs_Core.SendingInProcess = true;
                    ownsSendingInProcess = true;
                    try
                    {
                        var d = SendData(aURL, aPostData, addPortalHeader);
                        d.GetResponse(responseData);
                        // Status order: no data, or a body length that differs from
                        // Content-Length, gives EmptyResponse. Data without the
                        // x-connect-servertime header gives NonConnectMessage. Only a complete
                        // reply that carries that header is Successful.
                        if (responseData.ServerData == null || responseData.ServerData.Length == 0 ||
                            responseData.IsMessageLengthDifferentToHeaderLength)
                        {
                            responseData.ResponseStatus = CommunicationStatus.EmptyResponse;
                        }
                        else if (!responseData.IsConnectReply)
                        {
                            responseData.ResponseStatus = CommunicationStatus.NonConnectMessage;
                        }
                        else
                        {
                            responseData.ResponseStatus = CommunicationStatus.Successful;
                        }

                        return responseData;
                    }                    
                    catch (Exception ex)
                    {
                        if (!ProcessHTTPPostByteSendException(ex,responseData))
                        {
                            break;
                        }
                    }
                }
            }
            finally
            {
                // Cleared in finally, so neither an exception nor an early return leaves other
                // senders blocked; only the call that set it clears it.
                if (ownsSendingInProcess)
                    BaseHttpFuncs_Core.SendingInProcess = false;
                Log.WriteLog("After trying to send an item the communication status [" + responseData.ResponseStatus +
                              "] was returned.", ELogType.Default);
            }

            //for final exception
            return responseData;
        }

        /// <summary>
        /// NoAuthorization appends the level 1 authorisation suffix and sends with no body. Every
        /// other level goes through the private overload with the stored user ID and password.
        /// </summary>
        public MobileCommunicationStatusData SendHTTPGet(string aURL, EAuthLevel eAuthLevel)
        {
            if (eAuthLevel == EAuthLevel.NoAuthorization)
            {
                return SendHTTPPOSTBytes(aURL + BaseHttpFuncs.GetAuthorisationLevel1(), "");
            }
            return SendHTTPGet(aURL, eAuthLevel, TSetupBase.User.UserID, TSetupBase.User.Password.Value);
        }

        public MobileCommunicationStatusData SendHTTPGet(string aURL)
        {
            return SendHTTPPOSTBytes(aURL, "");
        }

        public MobileCommunicationStatusData SendHTTPPOST(string aPostData)
        {
            return SendHTTPPOSTBytes(BaseHttpFuncs.HttpUrlRequest, aPostData);
        }

        /// <summary>
        /// Only AuthorizationLevel1 gets the authorisation suffix and the rid retry; any other
        /// level is a plain bodiless send of aURL.
        /// </summary>
        MobileCommunicationStatusData SendHTTPGet(string aURL, EAuthLevel eAuthLevel, string aUserID, string aPassword)
        {
            MobileCommunicationStatusData responseData;
            string ridResponse = null;

            if (eAuthLevel == EAuthLevel.AuthorizationLevel1)
            {
                try
                {
                    responseData = SendHTTPPOSTBytes(aURL + BaseHttpFuncs.GetAuthorisationLevel2(aUserID, aPassword),
                            "");
                    // The server's reply can be read once only, and a 400 reply has been read into
                    // ExceptionAdditionalInfo already; a refused rid goes on to the catch below.
                    WebException webEx = Exceptions.GetExceptionOfType(responseData.Ex, typeof(WebException)) as WebException;
                    if (webEx != null && webEx.Response != null)
                    {
                        // A 400 reply that was already read into ExceptionAdditionalInfo is
                        // reused; otherwise the body is read from the WebException.
                        ridResponse = responseData.ExceptionAdditionalInfo != "" ? responseData.ExceptionAdditionalInfo : BaseHttpFuncs.GetWebExceptionResponse(webEx);
                        if (ridResponse.Contains("rid is not allowed"))
                        {
                            throw webEx;
                        }
                    }
                }

                catch (UnableServerConnect e)
                {
                    throw new TUserMessageException(e.ServerResponse, e, 3130);
                }
                catch (Exception e)
                {
                    // The text comes from the rid check above when that check ran, otherwise from
                    // the caught exception. Any text without "rid is not allowed" becomes a
                    // TUserMessageException with code 2008.
                    var response = ridResponse ?? BaseHttpFuncs.GetWebExceptionResponse(e);
                    if (!response.Contains("rid is not allowed"))
                    {
                        throw new TUserMessageException(response, e, 2008);
                    }
                    // Takes the text between "(Previous: ", which is 11 characters long, and the
                    // last ')'. Example: "rid is not allowed (Previous: 4711)" puts start just
                    // after the space and yields "4711", which becomes BaseHttpFuncs.RID.
                    var start = response.IndexOf("(Previous: ") + 11;
                    var length = response.LastIndexOf(")") - start;
                    var previousRid = response.Substring(start, length);
                    try
                    {
                        BaseHttpFuncs.RID = long.Parse(previousRid);
                        Log.WriteLog("Previous RID extracted from message respond: " + previousRid, ELogType.Default);
                    }
                    catch
                    {
                        // A value that does not parse as a long ends the call with
                        // TConnectException 2009 instead of a retry.
                        throw new TConnectException(2009, "Unable to get previous RID number from server.", e);
                    }

                    // Sent once more after RID has been updated, with the authorisation suffix
                    // built again. This result is returned without a further rid check.
                    responseData = SendHTTPPOSTBytes(aURL + BaseHttpFuncs.GetAuthorisationLevel2(aUserID, aPassword),
                            "");
                }
            }
            else
            {
                return SendHTTPPOSTBytes(aURL, "");
            }

            return responseData;
        }


        /// <summary>
        /// Builds the request and, for a POST, already writes the body here, so SendData only has
        /// to wait for the response.
        /// </summary>
        WebRequest GetWebRequest(string aURL, byte[] aPostData, bool addPortalHeader)
        {
            var lWebRequest = WebRequest.Create(new Uri(aURL));

            // A short 7-second timeout is used while the server is not marked connected, so failed
            // attempts end quickly. After a full response has been read, the timeout is TimeOut
            // seconds.
            if (!BaseHttpFuncs_Core.ServerConnected)
            {
                lWebRequest.Timeout = 7000;
            }
            else
            {
                lWebRequest.Timeout = TimeOut * 1000;
            }

            // The body length decides the verb: any bytes mean a POST with text/xml and a
            // Content-Length, and zero bytes mean a GET.
            if (aPostData.Length != 0)
            {
                lWebRequest.Method = "POST";
                lWebRequest.ContentLength = aPostData.Length;
                lWebRequest.ContentType = "text/xml";
                //now transfer the data
                using (var ftmO = lWebRequest.GetRequestStream())
                {
                    ftmO.Write(aPostData, 0, aPostData.Length);
                }
            }
            else
            {
                lWebRequest.Method = "GET";
                lWebRequest.ContentType = "text/xml; encoding='utf-8'";
            }

            if (addPortalHeader)
            {
                // The Authorization header value is the Base64 of "UserID:HandheldID", with no
                // scheme in front of it.
                var value = Convert.ToBase64String(Encoding.UTF8.GetBytes(GetPortalUserString()));
                lWebRequest.Headers.Add(HttpRequestHeader.Authorization, value);
            }

            return lWebRequest;
        }

        string GetPortalUserString()
        {
            return TSetupBase.User.UserID + ":" + TSetupBase.User.HandheldID;
        }

        /// <summary>
        /// Holds one request and runs its blocking GetResponse on a separate thread. The caller
        /// polls IsFinished and reads Response or Exception after joining the thread.
        /// </summary>
        private class SendHTTPPost
        {
            public void Run()
            {
                WorkingThread = new Thread(RunInThread) { Priority = ThreadPriority.Highest }; 
                WorkingThread.Start();
            }

            public Thread WorkingThread { get; private set; }

            /// <summary>
            /// Every path sets IsFinished, including a thread abort; an abort leaves both Response
            /// and Exception null.
            /// </summary>
            void RunInThread()
            {

                Exception  = null;
                try
                {
                    Response = Request.GetResponse();
                    IsFinished = true;
                }
                catch (ThreadAbortException)
                {
                    IsFinished = true;
                }
                catch (Exception e)
                {
                    Exception = e;
                    IsFinished = true; 
                }
 
            }


            public Exception Exception { get; private set; }

            public SendHTTPPost(WebRequest aRequest)
            {
                WorkingThread = null;
                Exception = null;
                Response = null;
                IsFinished = false;
                Request = aRequest;
            }

            /// <summary>
            /// Does nothing until the worker has finished. It then reads the whole body in
            /// 1024-byte chunks into memory and copies it into ServerData before the headers are
            /// read.
            /// </summary>
            public void GetResponse(MobileCommunicationStatusData responseData)
            {
                if (!IsFinished)
                {
                    return;
                }
                var resp = Response;
                if (resp is HttpWebResponse)
                {
                    var httpResponse = (HttpWebResponse)resp;
                    Log.WriteLog("Communication returned status code [" + httpResponse.StatusCode +
                                 "]", ELogType.Default);
                }

                var respType = resp.GetType().Name;
                using (Stream responseStream = resp.GetResponseStream())
                {
                    var readBuffer = new byte[1024];

                    var ms = new MemoryStream();

                    int read;
                    // Read returns 0 at the end of the stream, so the last pass writes nothing and
                    // ends the loop.
                    do
                    {
                        read = responseStream.Read(readBuffer, 0, readBuffer.Length);
                        ms.Write(readBuffer, 0, read);
                    } while (read>0);
                   
                    // A complete read marks the server as connected, which gives the next request
                    // the longer timeout.
                    responseData.ServerData = new byte[ms.Length];
                    ms.Position = 0;
                    ms.Read(responseData.ServerData, 0, (int)ms.Length);
                    BaseHttpFuncs_Core.ServerConnected = true;
                }

                // Must run after ServerData is filled, because the Content-Length check compares
                // against its length.
                GetResponseWebHeader(resp, responseData);
            }

            /// <summary>
            /// Copies every header into RespondDetails and reacts to three of them by name,
            /// compared in lower case after trimming. An exception anywhere stops the copy and
            /// raises alert 5533.
            /// </summary>
            void GetResponseWebHeader(WebResponse resp,MobileCommunicationStatusData responseData)
            {
                try
                {
                    
                    responseData.RespondDetails.WebHeaderCollection = new WebHeaderCollection();
                    foreach (var t in resp.Headers.AllKeys)
                    {
                        responseData.RespondDetails.WebHeaderCollection.Add(t, resp.Headers.Get(t));
                        var header = t.ToLower().Trim();
                        if (header == "x-connect-servertime")
                        {
                            // Only this header marks the reply as a Connect reply. A time that
                            // does not parse leaves TimeOnServer at default(DateTime) and skips
                            // the comparison with the device clock.
                            responseData.IsConnectReply = true;
                            Log.WriteLog("Settings IsConnectReply to true as server time header detected",
                                ELogType.Default);
                            var headerString = resp.Headers.Get(t).Trim();
                            var isServerDateTime = TConverting.IsDateTime(headerString);
                            responseData.RespondDetails.TimeOnServer = isServerDateTime ? TConverting.ToDateTime(headerString) : default(DateTime);
                            if(isServerDateTime)
                                TConverting.CompareServerDTToDeviceDT(responseData.RespondDetails.TimeOnServer);
                            continue;
                        }
                        if (header == "content-length")
                        {
                            var contentLengthString = resp.Headers.Get(t).Trim();
                            try
                            {
                                responseData.ContentLengthFromHeader = long.Parse(contentLengthString);
                                // The upper bound plus one is the byte count. Example: 1500 bytes
                                // with a Content-Length of 1500 clears the mismatch flag, while a
                                // Content-Length of 2000 sets it, and SendHTTPPOSTBytes then
                                // reports EmptyResponse.
                                if (responseData.ServerData.GetUpperBound(0) + 1 !=
                                    responseData.ContentLengthFromHeader)
                                {
                                    responseData.IsMessageLengthDifferentToHeaderLength = true;
                                    Log.WriteLog(
                                        "The expected length of a message [" +
                                        responseData.ContentLengthFromHeader +
                                        "] does not match it's actual length [" +
                                        (responseData.ServerData.GetUpperBound(0) + 1) + "]",
                                        ELogType.Default);
                                }
                                else
                                {
                                    responseData.IsMessageLengthDifferentToHeaderLength = false;
                                }
                            }
                            catch (Exception ex)
                            {
                                AlertHandler.SendAlert(5590,
                                    "An error occurred getting the content length from the header", ex, 3);
                            }
                            continue;
                        }
                        // Chunked replies carry no Content-Length, so the mismatch flag is cleared
                        // for them.
                        if (header == "transfer-encoding")
                        {
                            Log.WriteLog(
                                "The content length header was not found - transfer-encoding used instead. " +
                                "Setting IsMessageLengthDifferentToHeaderLength to false as the content length is not in the header.",
                                ELogType.Default);
                            responseData.IsMessageLengthDifferentToHeaderLength = false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    AlertHandler.SendAlert(5533, "A problem occurred getting the server response WebHeader Collection",
                        ex, 3);
                }
            }

            public bool IsFinished
            {
                get; private set;
            }

            public WebResponse Response
            {
                get; private set;
            }

            private WebRequest Request
            {
                get; set;
            }
        }

        /// <summary>
        /// Waits without a time limit of its own; only the WebRequest timeout set in GetWebRequest
        /// bounds how long the worker runs.
        /// </summary>
        SendHTTPPost SendData(string aURL, byte[] aPostData, bool addPortalHeader)
        {
            Log.WriteLog(SecurityElement.Escape("Sending message to url: [" + aURL + "]"), ELogType.Default);
            var lWebRequest = GetWebRequest(aURL, aPostData, addPortalHeader);
             var authLevel = lWebRequest.AuthenticationLevel;
            Log.WriteLog("Running working thread for sending", ELogType.Default);
            var httpPost = new SendHTTPPost(lWebRequest);
            httpPost.Run();
            Log.WriteLog("Waiting for working thread to finish sending", ELogType.Default);
            bool waiting = false;
            var loop = 0;
            while (!waiting)
            {   
                // Polls once a second. From the third pass on, every third pass (3, 6, 9 and so
                // on) sends a '.' to the Processing display, and the other passes send an empty
                // string.
                Thread.Sleep(1000);
                loop++;
                Processing.Update((loop > 2) && ((loop % 3) == 0) ? "." : "", ELogType.Processing);
                if (httpPost.IsFinished) waiting = true;                
            }
            // Joining after IsFinished makes sure the worker has fully exited before its Exception
            // is read.
            httpPost.WorkingThread.Join();
            Log.WriteLog("Working thread finished sending", ELogType.Default);

            // Rethrows the worker's exception on this thread so that the caller's catch can
            // classify it.
            if (httpPost.Exception != null) throw httpPost.Exception;
            return httpPost;
        }

        /// <summary>
        /// Returns milliseconds. Without the system database file it returns the current value and
        /// does not try the settings. A failed settings read leaves the loaded flag unset, so the
        /// next read tries again. Example: a setting of 30 gives 30000.
        /// </summary>
        int ResendIntervalAfter503
        {
            get
            {
                if (!File.Exists(TSetupBase.Database.SystemDatabase.SystemDatabaseFile)) return m_resendIntervalAfter503;
                try
                {
                    if (!m_resendIntervalAfter503LoadedFromSettings)
                    {
                        m_resendIntervalAfter503 = Settings.GetSettings("ResendIntervalAfter503")
                            .GetSettingValueInt("ResendIntervalAfter503", 60);
                        m_resendIntervalAfter503 *= 1000;
                        Log.WriteLog(
                            "notimestoresend503 set to [" + m_resendIntervalAfter503 + "]",
                            ELogType.Default);
                        m_resendIntervalAfter503LoadedFromSettings = true;
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLog("[" + ex.Message + "] occurred while setting m_resendIntervalAfter503",
                        ELogType.Default);
                }

                return m_resendIntervalAfter503;
            }
        }

        /// <summary>
        /// Matches the lower-cased exception message against known phrases in order and takes the
        /// first hit, so earlier phrases win over later ones such as the bare "404". Sets Ex and
        /// ResponseStatus on responseData and sets ServerConnected before returning.
        /// </summary>
        bool ProcessHTTPPostByteSendException(Exception ex, MobileCommunicationStatusData responseData)
        {
            var resetHTTPComms = false;
            var serverNotConnected = false;

            responseData.Ex = ex;

            Log.WriteLog("Processing comm exception: [" + ex.Message + "]", ELogType.Default);
            if (ex.Message.ToLower().Contains("the operation has timed out") ||
                ex.Message.ToLower().Contains("the operation has timed-out") ||
                ex.Message.ToLower().Contains("the request timed out") ||
                ex.Message.ToLower().Contains("connection timed out"))
            {
                {
                    responseData.ResponseStatus = CommunicationStatus.TimedOut;
                    var msg = "Communication timed-out. The length of data returned from the server was [";
                    if (responseData.ServerData == null)
                    {
                        msg = msg + "null";
                    }
                    else
                    {
                        msg = msg + (responseData.ServerData.GetUpperBound(0) + 1);
                    }
                    msg = msg + "], the length of data indicated by the header is [" +
                              responseData.ContentLengthFromHeader + "]";
                    Log.WriteLog(msg, ELogType.Default);
                }
            }
            else if (ex.Message.ToLower().Contains("the remote server returned an error: (503) server unavailable.") ||
                     ex.Message.ToLower().Contains("the remote server returned an error: (503) service unavailable"))
            {
                {
                    responseData.ResponseStatus = CommunicationStatus.ServerBusy503;
                    serverNotConnected = true;
                    // Passes the resend interval, in milliseconds, to the ServerSynchronize
                    // counter.
                    BaseHttpFuncs.ServerSynchronize.SetCounter(ResendIntervalAfter503);
                }
            }
            else if (ex.Message.ToLower().Contains("(504) gateway timeout"))
            {
                    responseData.ResponseStatus = CommunicationStatus.GateWayTimeout504;
                    serverNotConnected = true;
            }
            else if (ex.Message.ToLower().Contains("the request was aborted"))
            {
                {
                    responseData.ResponseStatus = CommunicationStatus.RequestAborted;
                }
            }
            else if (ex.Message.ToLower().Contains("the remote name could not be resolved"))
            {
                responseData.ResponseStatus = CommunicationStatus.RemoteNameNotResolved;
            }
            else if (ex.Message.ToLower().Contains("unable to connect to the remote server"))
            {
                responseData.ResponseStatus = CommunicationStatus.UnableConnectToRemoteServer;
            }
            else if (ex.Message.ToLower().Contains("an unexpected error occurred"))
            {
                responseData.ResponseStatus = CommunicationStatus.UnexpectedError;
            }
            else if (ex.Message.ToLower().Contains("unable to read data from the transport connection"))
            {
                responseData.ResponseStatus = CommunicationStatus.UnableReadDataTransportConnection;
            }
            else if (ex.Message.ToLower().Contains("could not establish connection to network"))
            {
                responseData.ResponseStatus = CommunicationStatus.CouldNotEstablishConnectionToNetwork;
            }
            else if (ex.Message.ToLower().Contains("the remote server returned an error: (400) bad request."))
            {
                // The 400 body is read here into ExceptionAdditionalInfo, and SendHTTPGet reads
                // that field instead of the response stream.
                responseData.ExceptionAdditionalInfo = BaseHttpFuncs.GetWebExceptionResponse(ex);
                responseData.ResponseStatus = CommunicationStatus.BadRequest400;
            }
            else if (
                ex.Message.ToLower()
                    .Contains(
                        "invalid uri: a port was expected because of there is a colon (':') present but the port could not be parsed")
                || ex is UriFormatException)
            {
                // Reached either by the port-parse message or by any UriFormatException, whatever
                // its message says.
                responseData.ResponseStatus = CommunicationStatus.URIError;
            }
            else if (ex.Message.ToLower().Contains("(500) internal server error"))
            {
                responseData.ResponseStatus = CommunicationStatus.InternalServerError;
            }
            else if (ex is System.Net.Sockets.SocketException)
            {
                // Socket errors are matched by type, but only after every earlier message check
                // has failed to match.
                responseData.ResponseStatus = CommunicationStatus.SocketException;
            }
            else if (ex.Message.ToLower().Contains("ConnectFailure (Network is unreachable)".ToLower()))
            {
                responseData.ResponseStatus = CommunicationStatus.NetworkUnreachable;
            }
            else if (ex.Message.ToLower().Contains("ReceiveFailure".ToLower()))
            {
                responseData.ResponseStatus = CommunicationStatus.ReceiveFailure;
            }
            else if (ex.Message.ToLower().Contains("ConnectFailure (No route to host)".ToLower()))
            {
                responseData.ResponseStatus = CommunicationStatus.ConnectFailure;
            }
            else if (ex.Message.ToLower().Contains("outofmemory"))
            {
                responseData.ResponseStatus = CommunicationStatus.OutOfMemory;
                // Forces a garbage collection and waits for pending finalizers before the status
                // is returned.
                GC.Collect();GC.WaitForPendingFinalizers();
            }
            else if (ex.Message.ToLower().Contains("nameresolutionfailure"))
            {
                    responseData.ResponseStatus = CommunicationStatus.NameResolutionFailure;
            }
            else if (ex.Message.ToLower().Contains("404"))
            {
                serverNotConnected = true;
                responseData.ResponseStatus = CommunicationStatus.NotFound404;
            }
            else 
            {
                // Unmatched messages are logged in full through WriteErrorLog.
                responseData.ResponseStatus = CommunicationStatus.UnIdentifiedProblem;
                Log.WriteLog("Unrecognised communications exception.", ELogType.Error);
                Log.WriteErrorLog(ex);
            }
            // ServerConnected ends true only for 503, 504 and 404 and false for every other case,
            // and this decides which timeout GetWebRequest uses next.
            BaseHttpFuncs_Core.ServerConnected = serverNotConnected;
            
            return resetHTTPComms;
        }
    }
}
