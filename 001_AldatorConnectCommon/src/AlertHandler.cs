/*
 * Sends error alerts and debug logs to the server as Connect messages. The many SendAlert
 * overloads fill in defaults and turn an exception into text: level Lev3, no cap, log included and
 * a queued send. They all end in the eight-argument SendAlert. That method flushes the local log
 * and asks the shared AlertsBoundaries whether this code may still be sent. It then builds an XML
 * payload holding the message, stack text, storage figures, object and queue counts and recent log
 * lines. Finally it either queues the message or tries it at once and queues it if that fails.
 * Failures inside that method are written to the log rather than thrown.
 */
using System;
using System.Xml;
using Aldator.Common;
using Aldator.Common.Exceptions;

using Aldator.Connect.Common.ServerCommunication;
using System.IO;

namespace Aldator.Connect.Common
{
    public class AlertHandler
    {
        /// <summary>
        /// Created on first use if the field is null. It is one dictionary for the whole process,
        /// keyed by alert code, and holds how many times each code has passed through
        /// AlertOccurency.
        /// </summary>
        public static TAlertBoundaries AlertsBoundaries
        {
            get
            {
                if (m_AlertsBoundaries == null)
                {
                    m_AlertsBoundaries = new TAlertBoundaries();
                }
                return m_AlertsBoundaries;
            }
        }

        
        private static TAlertBoundaries m_AlertsBoundaries = new TAlertBoundaries();

        /// <summary>
        /// First of the alert codes given as BASIC_WARNING_ALERT_ID + n (7000 to 7049).
        /// </summary>
        public const int BASIC_WARNING_ALERT_ID = 7000;

        // Other names the callers give an alert level.
        public const AlertLevel PROBLEM = AlertLevel.Error;
        public const AlertLevel ERR_GENERIC_ERROR = AlertLevel.Error;
        public const AlertLevel ERR_DATA_ERROR = AlertLevel.Error;
        public const AlertLevel C_ALERTLEVELERROR = AlertLevel.Error;

        // Kinds of alert the callers name; SendAlert takes them as an Enum.
        public enum AlertType { Normal }
        public enum ConnectErrorType { BanParts }
        public enum ALERT_LEVEL { ALDATOR, ALERT_ERROR }
        public enum EAlertCategory { MEDIUm, HIGH }
        public enum AlertSign { ErrorSign }
        public enum eAlertLevels { Medium, High, Critical }
        public enum AlertMode { HIGH_COMPLEXITY }
        public enum AlertCriticality { ErrorCritical }
        public enum EAlertPriority { Medium, High }
        public enum Severity { Major, ERROR, WARNING }
        public enum Priority { Medium }
        public enum AlertSeverity { Sev2, ExceptionContinue, ExceptionHandled }
        public enum AlertSendType { ASYNC }
        public enum ESeverity { Normal }

        /// <summary>
        /// aAlertKind is any of the enums the callers name the kind or level of an alert with
        /// (AlertLevel, ELogType, ELogLevel, EAlertType...); only an AlertLevel is kept as the level.
        /// </summary>
        public static void SendAlert(int aAlertCode, string aMessage, Exception aException, Enum aAlertKind)
        {
            // An enum of any other type, e.g. ELogType.Error, is not mapped, and the alert goes
            // out at Lev3.
            SendAlert(aAlertKind is AlertLevel ? (AlertLevel)aAlertKind : AlertLevel.Lev3, aAlertCode, aMessage, aException);
        }

        public static void SendAlert(int aAlertCode, string aMessage, Enum aAlertKind)
        {
            SendAlert(aAlertKind is AlertLevel ? (AlertLevel)aAlertKind : AlertLevel.Lev3, aAlertCode, aMessage);
        }

        /// <summary>
        /// Code of the alerts whose callers give no code of their own.
        /// </summary>
        private const int UNCODED_ALERT_ID = 7083;

        /// <summary>
        /// Alerts without a code all share UNCODED_ALERT_ID.
        /// </summary>
        public static void SendAlert(string aMessage, Exception aException)
        {
            SendAlert(UNCODED_ALERT_ID, aMessage, aException);
        }

        /// <summary>
        /// The cap here counts every uncoded alert together, not each message separately, because
        /// they all share one code in AlertsBoundaries.
        /// </summary>
        public static void SendAlert(string aMessage, Exception aException, int aMaxAmount)
        {
            SendAlert(UNCODED_ALERT_ID, aMessage, aException, aMaxAmount);
        }
       
        public static void SendAlert(AlertLevel aAlertLevel, int aAlertCode, string aMessage, Exception aException)
        {
            SendAlert(aAlertLevel, aAlertCode, aMessage, GetExceptionDescription(aException));
        }

        public static void SendAlert(int aAlertCode, string aMessage, Exception aException)
        {
            SendAlert(AlertLevel.Lev3, aAlertCode, aMessage, GetExceptionDescription(aException));
        }

        public static void SendAlert(int aAlertCode, string aMessage, Exception aException, int aMaxAmount)
        {
            // An overflow of 0 means no overflow report, since AlertOccurency fires that report
            // only when the overflow amount is above the cap.
            SendAlert(AlertLevel.Lev3, aAlertCode, aMessage, GetExceptionDescription(aException), aMaxAmount, 0, true);
        }

        public static void SendAlert(int aAlertCode, string aMessage, Exception aException, int aMaxAmount, int aOverflowAmount)
        {
            SendAlert(AlertLevel.Lev3, aAlertCode, aMessage, GetExceptionDescription(aException), aMaxAmount, aOverflowAmount, true);
        }

        public static void SendAlert(int aAlertCode, string aMessage, Exception aException, AlertLevel aAlertLevel, int aMaxAmount)
        {
            SendAlert(aAlertLevel, aAlertCode, aMessage, GetExceptionDescription(aException), aMaxAmount, 0, true);
        }


        
        /// <summary>
        /// Walks InnerException to the innermost exception and returns it. It returns null for a
        /// null argument. After 21 steps down a longer chain it returns the exception reached so
        /// far.
        /// </summary>
        private Exception GetLastException(Exception aExcept)
        {
            Exception exInner = aExcept;
            int i = 0;

            while (exInner != null)
            {
                if (i++ > 20)
                {
                    return exInner;
                }

                if (exInner.InnerException == null)
                {
                    return exInner;
                }

                exInner = exInner.InnerException;
            }

            return null;
        }
        /// <summary>
        /// Flattens an exception chain into text. The text starts with an empty line, then gives
        /// each exception's type and message from outermost to innermost. A null exception yields
        /// just the line break.
        /// </summary>
        private static string GetExceptionDescription(Exception aExcept)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            Exception exInner = aExcept;

            int i = 0;
            sb.AppendLine("");
            while (exInner != null)
            {
                // Caps the walk at 21 exceptions. On a 22nd, i has become 22, so the note reads
                // "22 iteration in ...".
                if (i++ > 20)
                {
                    sb.AppendLine(i.ToString() + " iteration in 'GetExceptionDescription', process stopped");
                    break;
                }

                sb.AppendLine("  ### Exception: " + exInner.GetType() + "###");
                sb.AppendLine("Message: " + exInner.Message);

                
                // Only the innermost exception gets its stack trace written; outer ones contribute
                // type and message only.
                if (exInner.InnerException == null)
                {
                
                    sb.AppendLine("Stack Trace: " + exInner.StackTrace);
                }

                exInner = exInner.InnerException;
            }

            return sb.ToString();
        }

        public static void SendAlert(AlertLevel aAlertLevel, int aAlertCode, string aMessage)
        {
            SendAlert(aAlertLevel, aAlertCode, aMessage, "");
        }

        public static void SendAlert(int aAlertCode, string aMessage)
        {
            SendAlert(AlertLevel.Lev3, aAlertCode, aMessage, "");
        }

        /// <summary>
        /// Passing aIncludeLog as false leaves the recent log lines out of the alert payload.
        /// </summary>
        public static void SendAlert(int aAlertCode, string aMessage, int aMaxAmount, bool aIncludeLog)
        {
            SendAlert(AlertLevel.Lev3, aAlertCode, aMessage, "", aMaxAmount, 0, aIncludeLog);
        }

        public static void SendAlert(int aAlertCode, string aMessage, int aMaxAmount)
        {
            SendAlert(AlertLevel.Lev3, aAlertCode, aMessage, "", aMaxAmount, 0, true);
        }

        public static void SendAlert(int aAlertCode, string aMessage, int aMaxAmount, int aOverflowAmount)
        {
            SendAlert(AlertLevel.Lev3, aAlertCode, aMessage, "", aMaxAmount, aOverflowAmount, true);
        }


        
        public static void SendAlert(AlertLevel aAlertLevel, int aAlertCode, string aMessage, string aMessageData)
        {

            // With cap and overflow both 0, every call passes AlertOccurency and is sent, and the
            // recent log is included.
            SendAlert(aAlertLevel, aAlertCode, aMessage, aMessageData, 0, 0, true);


        }

        //maxCount is the maximum amout of times this code will be sent using this method
        //maxCount is 0, there is no maximum amount
        public static void SendAlert(AlertLevel aAlertLevel, int aAlertCode, string aMessage, string aMessageData, int aMaxCount, int aOverflowCount, bool aIncludeLog)
        {
            // This path queues the alert instead of sending it at once.
            SendAlert(aAlertLevel, aAlertCode, aMessage, aMessageData, aMaxCount, aOverflowCount, aIncludeLog, false);
           
        }

        /// <summary>
        /// aSendNow selects the direct send with retries described below. Otherwise the message
        /// goes to the send queue.
        /// </summary>
        public static void SendAlert(AlertLevel aAlertLevel, int aAlertCode, string aMessage, string aMessageData, int aMaxCount, int aOverflowCount, bool aIncludeLog, bool aSendNow)
        {
            try
            {
                // ignore alerts while the app is quitting (see comment in quitConnect)
                if (ServerCommunication.BaseHttpFuncs.WasMainThreadAborted) {
                    return;
                }

                bool alertLogExists = true;
                // Without a log interface, the log save and the log lines in the payload are
                // skipped, but the alert itself is still built and sent.
                if (Log.LogInterface == null)
                {
                    alertLogExists = false;
                }

                // we need to save a log first so that the most recent log entries are saved to the file system
                // we have to do this now to make sure that we always include the saved log records
                if (alertLogExists)
                {
                    Log.LogInterface.SaveLog(".ERROR");
                }

                string description = "";

                // Counting happens here, before the blank-message check, so a blank alert still
                // uses up one of its code's allowed sends.
                if (AlertsBoundaries.AlertOccurency(aAlertCode, aMaxCount, aOverflowCount, out description))
                {
                    if (aMessage == "")
                    {
                        // This is thrown inside the try, so it lands in the catch at the bottom
                        // and is only logged; the caller never sees it.
                        throw new AldatorBaseException(3876, "Message is blank");
                    }
                    if (description != "")
                    {
                        // add description to message
                        aMessage = aMessage + " " + description;
                    }

                    // The alert code is passed as the log-entry argument. The XML payload is
                    // attached later through CData.
                    ConnectMessage message = BaseHttpFuncs.CreateConnectMessage("ADMIN", // participatntID
                                "ERRORREPORT", //movementType
                                "", //destinatino ID
                                "",
                                 aAlertCode.ToString(), // LOG ENTRY
                                ""); //xml data

                    System.Xml.XmlDocument dataXml = new System.Xml.XmlDocument();

                    System.Xml.XmlElement xml = dataXml.CreateElement("data");


                    bool isServerSupportedForError = TSetupBase.ConnectServerVersion >= new Version(1, 0, 4, 826) || true;

                    if (isServerSupportedForError)
                    {
                        // Payload shape: data/alert/alertmessage holds the text.
                        // data/alert/alertdata holds stacktrace, then memory, then status, and
                        // optionally log.
                        System.Xml.XmlElement xAlert = dataXml.CreateElement("alert");
                        xml.AppendChild(xAlert);
                        System.Xml.XmlElement xAlertMessage = dataXml.CreateElement("alertmessage");
                        xAlert.AppendChild(xAlertMessage);
                        System.Xml.XmlElement xAlertData = dataXml.CreateElement("alertdata");
                        xAlert.AppendChild(xAlertData);
                        xAlertMessage.InnerText = aMessage;
                        // aMessageData goes into the stacktrace node. For the exception overloads
                        // it is the text from GetExceptionDescription; otherwise it is usually
                        // empty.
                        XMLFuncs.WriteNode(dataXml, xAlertData, "stacktrace", aMessageData);


                        xAlertData.AppendChild(GetMemoryXMLNode(dataXml));
                        xAlertData.AppendChild(GetStatusXMLNode(dataXml));
                        if (aIncludeLog)
                        {
                            try
                            {
                                // At most this many recent lines are requested, and the figure is
                                // also sent as the lines2send attribute on the log node.
                                int maxLogLineCount = 400;
                                if (alertLogExists)
                                {
                                    System.Xml.XmlNode logNode = Log.LogInterface.GetLogLines(maxLogLineCount).NodesToXML(dataXml, "log");
                                    XMLFuncs.WriteAttribute(dataXml, logNode, "lines2send", maxLogLineCount.ToString());
                                    xAlertData.AppendChild(logNode);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure while reading the log does not stop the alert. A text
                                // node with the error and the message takes the log node's place.
                                XMLFuncs.WriteNode(dataXml, xAlertData, "log", "There was an error writing the log to the alert [" + ex.Message + "]. Message was " + aMessage);
                            }
                        }
                        
                    }
                    else 
                    { 
                        xml.InnerText = aMessage;

                        xml.InnerText += "\r\nMemory Report: \r\n" + GetMemoryString();
                        if (alertLogExists)
                        {
                            xml.InnerText += "\r\n" + aMessageData + "\r\n\r\nLog File:\r\n" + Log.LogInterface.GetLogLines(100);
                        }
                        else
                        {
                            xml.InnerText += "\r\n" + aMessageData + "\r\n\r\nNO LOG FILE\r\n";
                        }
                    }
                    // Attaches the finished payload to the message; both send paths below use it.
                    message.CData.XMLData = xml;

                    Processing.Update("Sending system data.", ELogType.Debug);
                    if (!aSendNow)
                    {
                        // The message is queued with a label naming the alert code, and this call
                        // does not wait for the send.
                        BaseHttpFuncs.SendConnectDocument(message, "error alert " + aAlertCode.ToString() + ".", false, SendPortMode.Normal);
                    }
                    else
                    { 
                        // Up to five direct attempts are made, with a one-second pause after each
                        // failure, the last included. A failing server can therefore hold the
                        // caller for about five seconds before the alert falls back to the queue.
                        int sendNowAmount = 5;
                        ServerResponseData responseData = null;
                        bool sendSuccess = false;
                        for (int i = 0; i < sendNowAmount; i++)
                        {
                            responseData = BaseHttpFuncs.SendConnectDocumentNow(message);
                            sendSuccess = responseData.WasMessageSentSuccessfully();
                            if (sendSuccess)
                            { break; }
                            else
                            { System.Threading.Thread.Sleep(1000);}
                        
                        }

                        // responseData holds the reply to the last attempt, so the problem logged
                        // is that of the fifth try. The alert is then queued, so it is not lost.
                        if (!sendSuccess)
                        {
                            Log.WriteLog("Unable to send alert " + aAlertCode.ToString() + " now due to a " + responseData.GetProblemDescription() + " error. Adding it to queue", ELogType.Error);
                            BaseHttpFuncs.SendConnectDocument(message, "error alert " + aAlertCode.ToString() + ".", false, SendPortMode.Normal);
                        }
                    }

                    // At Simple log level the confirmation line leaves out the message data, which
                    // for exception alerts is the whole exception description.
                    if (Log.LogLevel == ELogLevel.Simple)
                    {
                        Log.WriteLog("Error Log sent, code=[" + aAlertCode.ToString() + "], message: [" + aMessage + "]", ELogType.Debug);
                    }
                    else
                    {
                        Log.WriteLog("Error Log sent, code=[" + aAlertCode.ToString() + "], message: [" + aMessage + "], messagedata: [" + aMessageData + "]", ELogType.Debug);
                    }


               }
            }
            catch (Exception ex)
            {

                // Any failure in building or sending the alert ends here. It includes the
                // blank-message exception and errors from saving the log, the storage query or the
                // queue counts. It is only written as a debug log line.
                Log.WriteLog("Unable to send alert, code=" + aAlertCode.ToString() + " message = " + aMessage + " data = " + aMessageData + " ex = " + ex.Message, ELogType.Debug);


            }
        }

        //send log in the background
        public static void SendDebugLog(string aMessage, bool sendNow)
        {


            // Unlike SendAlert, a blank message here throws straight to the caller, because this
            // method catches nothing.
            if (aMessage == "")
            {
                throw new AldatorBaseException(3877, "Message is blank");
            }

            // DateTime.Today carries no time of day, so the log-entry field always reads as the
            // date followed by T00:00:00.
            ConnectMessage message = BaseHttpFuncs.CreateConnectMessage("ADMIN", // participatntID
                                "DEBUGLOG", //movementType
                                "", //destinatino ID
                                "", // empty because we have to send the move now
                                DateTime.Today.ToString("yyyy-MM-ddTHH:mm:ss"), // LOG ENTRY
                                ""); //xml data

            XmlDocument dataXml = new XmlDocument();

            XmlElement xml = dataXml.CreateElement("data");
            
            XmlElement xLogs = dataXml.CreateElement("logs");
            // aMessage is parsed as XML markup, not set as text, so it must be a well-formed
            // fragment or InnerXml throws.
            xLogs.InnerXml = aMessage;
            // The log types element is appended to data before the logs element.
            XmlElement xLogTypes = Log.LogInterface.SaveLogTypesXml(dataXml);
            xml.AppendChild(xLogTypes);
            
            xml.AppendChild(xLogs);
            message.CData.XMLData = xml;

            if (!sendNow)
            {
                BaseHttpFuncs.SendConnectDocument(message, "Debug log.", false, SendPortMode.Normal);
            }
            else
            {
                // Only one direct attempt is made. On failure the problem is logged and shown to
                // the user in a message box, and the log is not queued.
                ServerResponseData responseData = BaseHttpFuncs.SendConnectDocumentNow(message);
                bool sendSuccess = responseData.WasMessageSentSuccessfully();
                if (!sendSuccess)
                {
                    Log.WriteLog("Sending the log failed because the error " + responseData.GetProblemDescription() + " occurred", ELogType.Error);

                    MessageBox.Show("Sending the log failed due to a " + responseData.GetProblemDescription() + " error.", "Sending log failed");
                }
            }

            // This confirmation alert is sent after either path, even after a failed direct send.
            // It uses code 3082, level Lev3 and no cap.
            SendAlert(3082, "Log has been sent");

        }

        /// <summary>
        /// Builds a text report of storage space. For 120 MB free of 500 MB the first line reads
        /// "[internal]: 120 MB free of total 500 MB (24.0%)". The format "00.0" pads small values,
        /// so 5.3 percent shows as "05.3".
        /// </summary>
        static string GetMemoryString()
        {
            AndroidStorageSpaceDetails details = AndroidSystemFuncs.GetStorageSpace();
            string res = "";

            res += "[internal]: " + details.InternalFree.ToString() + " MB free"
                    + " of total " + details.InternalTotal.ToString() + " MB"
                    + " (" + details.InternalFreePercentage.ToString("00.0") + "%)\r\n";
            
            res += "[external]: " + details.ExternalFree + " MB free"
                    + " of total " + details.ExternalTotal.ToString() + " MB"
                    + " (" + details.ExternalFreePercentage.ToString("00.0") + "%)\r\n";
   
            return res;
        }

        /// <summary>
        /// Builds a status node holding a queues child with the main and file send-queue counts.
        /// </summary>
        static XmlNode GetStatusXMLNode(XmlDocument aDoc)
        {
            Log.WriteLog("GetStatusXMLNode, getting various data including queue counts", ELogType.Debug);

            XmlNode xRes = aDoc.CreateElement("status");
            XmlNode xQueues = XMLFuncs.WriteNode(aDoc, xRes, "queues", "");

            // When the system database file is missing, the counts are not asked for. Placeholder
            // text fills both nodes so the status node keeps the same shape.
            if (File.Exists(TSetupBase.Database.SystemDatabase.SystemDatabaseFile))
            {
                
                    XMLFuncs.WriteNode(aDoc, xQueues, "main_queue_count", BaseHttpFuncs.SendQueueCount());
                    XMLFuncs.WriteNode(aDoc, xQueues, "file_queue_count", BaseHttpFuncs.SendFileQueueCount());
                
            }
            else
            {
                XMLFuncs.WriteNode(aDoc, xQueues, "main_queue_count", "System DB does not exist");
                XMLFuncs.WriteNode(aDoc, xQueues, "file_queue_count", "System DB does not exist");
            }
            return xRes;
        }

        /// <summary>
        /// Builds the memory node: one drive child each for internal and external storage, then an
        /// objects child listing activity counts.
        /// </summary>
        static XmlNode GetMemoryXMLNode(XmlDocument aDoc)
        {
            XmlNode xRes = aDoc.CreateElement("memory");

            GetMemoryXMLNode_Drives(aDoc, xRes);

            XmlNode xObjects = XMLFuncs.WriteNode(aDoc, xRes, "objects", "");
                        
            // One child per entry from NoInstancesManager, each named by the entry's Name and
            // holding its Count.
            foreach (ActivityCount instance in NoInstancesManager.GetActivityCount()) {
                XMLFuncs.WriteNode(aDoc, xObjects, instance.Name, instance.Count);
            }

            return xRes;
            
        }

        static void GetMemoryXMLNode_Drives(XmlDocument aDoc, XmlNode xRes)
        {            
            AndroidStorageSpaceDetails details = AndroidSystemFuncs.GetStorageSpace();      
            AddMemoryDrive(aDoc, xRes, "internal", details.InternalFree, details.InternalTotal, details.InternalFreePercentage);
            AddMemoryDrive(aDoc, xRes, "external", details.ExternalFree, details.ExternalTotal, details.ExternalFreePercentage);
        }

        /// <summary>
        /// Adds one drive element whose details are all attributes. For 7.5 percent free, "00.00"
        /// gives percentage_free="07.50".
        /// </summary>
        static void AddMemoryDrive(XmlDocument aDoc, XmlNode xParent, string name, long freeMB, long totalMB, float percentFree)
        {            
            XmlNode xDrive = XMLFuncs.AddNode(xParent, aDoc, "drive", "");
            XMLFuncs.WriteAttribute(aDoc, xDrive, "drive", name);
            XMLFuncs.WriteAttribute(aDoc, xDrive, "free_MB", freeMB.ToString());
            XMLFuncs.WriteAttribute(aDoc, xDrive, "total_MB", totalMB.ToString());
            XMLFuncs.WriteAttribute(aDoc, xDrive, "percentage_free", percentFree.ToString("00.00"));
        }

        /// <summary>
        /// Holds a single count, which the parameterless constructor leaves at 0.
        /// </summary>
        public class ObjectsInstancesCountArgs
        {
            private int m_Count;

            public int Count
            {
                get { return m_Count; }
                set { m_Count = value; }
            }

            public ObjectsInstancesCountArgs()
            {

            }

            public ObjectsInstancesCountArgs(int aCount)
            {
                m_Count = aCount;
            }
        }
    }
    
}
