/*
 * Carries the outcome of one HTTP exchange with the server: the raw reply bytes, response status,
 * header details, receive time and any exception. ACommunicationStatusData stores these values.
 * Its two subclasses add ServerDataAsString, which decodes the bytes with TPostMan's encoding and
 * replaces two character codes with a comma and a space. The mobile subclass also logs the decoded
 * reply in beta builds, saves the time of a successful status to the system directory, and makes
 * IsConnectReply default to true.
 */
using Aldator.Common;
using System;

namespace Aldator.Connect.Common.ServerCommunication
{
    public abstract class ACommunicationStatusData
    {
        /// <summary>
        /// Holds -1 until a caller sets a length.
        /// </summary>
        private long m_contentLengthFromHeader = -1;
        /// <summary>
        /// Starts as true until a caller records otherwise.
        /// </summary>
        private bool m_isMessageLengthDifferentToHeaderLength = true;
        private string m_GUID = "";
        private DateTime m_dtReceived;
        private byte[] m_serverData;
        private TSendHTTPPostRespondDetails m_respondDetails = new TSendHTTPPostRespondDetails();
        private CommunicationStatus m_responseStatus;
        private Exception m_ex;
        private string m_exceptionAdditionalInfo = "";

        public long ContentLengthFromHeader
        {
            get
            {
                return m_contentLengthFromHeader;
            }
            set
            {
                m_contentLengthFromHeader = value;
            }
        }

        public bool IsMessageLengthDifferentToHeaderLength
        {
            get { return m_isMessageLengthDifferentToHeaderLength; }
            set { m_isMessageLengthDifferentToHeaderLength = value; }
        }

        /// <summary>
        /// This auto-property defaults to false. MobileCommunicationStatusData hides it with its
        /// own field.
        /// </summary>
        public bool IsConnectReply { get; set; }

        public string GUID
        {
            get
            {
                return m_GUID;
            }
            set
            {
                m_GUID = value;
            }
        }

        public DateTime DTReceived
        {
            get
            {
                return m_dtReceived;
            }
            set
            {
                m_dtReceived = value;
            }
        }
        public byte[] ServerData
        {
            get
            {
                return m_serverData;
            }
            set
            {
                m_serverData = value;
            }
        }
        public TSendHTTPPostRespondDetails RespondDetails
        {
            get
            {
                return m_respondDetails;
            }
            set
            {
                m_respondDetails = value;
            }
        }
        public CommunicationStatus ResponseStatus
        {
            get
            {
                return m_responseStatus;
            }
            set
            {
                m_responseStatus = value;
            }
        }
        public Exception Ex
        {
            get { return m_ex; }
            set { m_ex = value; }
        }

        public string ExceptionAdditionalInfo
        {
            get
            {
                return m_exceptionAdditionalInfo;
            }
            set
            {
                m_exceptionAdditionalInfo = value;
            }
        }
    }

    public class MobileCommunicationStatusData : ACommunicationStatusData, ICommunicationStatusData
    {
        /// <summary>
        /// Key under which the time of the last successful response is saved.
        /// </summary>
        public const string SYS_DIR_LAST_COMM_KEY = "Comm.DateTimeLastSuccesfulComm";

        public string ServerDataAsString
        {
            get
            {
                string result = "";
                // Null or empty data gives an empty string, and nothing is logged.
                if ((this.ServerData != null) && (this.ServerData.Length != 0))
                {
                    result = TPostMan.GetEncoding().GetString(this.ServerData, 0, this.ServerData.Length);
                    if (TSetupBase.GeneralInfo.IsBetaVersion)
                    {
                        // The reply is escaped for XML before logging. The log line is written
                        // only in beta builds and holds the text before the replacement below.
                        string escapedResult = System.Security.SecurityElement.Escape(result);
                        Aldator.Common.Log.WriteLog("Server returned: [" + escapedResult + "]", ELogType.COMM);
                    }
                    result = result.Replace("\x00c2", ", ").Replace("\x00ac", ", ");
                }
                return result;
            }
        }

        /// <summary>
        /// Because this is declared with new, the time is recorded only when the status is set
        /// through a MobileCommunicationStatusData reference. Setting it through an
        /// ACommunicationStatusData reference stores the value without recording anything.
        /// </summary>
        new public CommunicationStatus ResponseStatus
        {
            get
            {
                return base.ResponseStatus;
            }
            set
            {
                base.ResponseStatus = value;
                // The time is saved only when the system database is set up and the status is
                // Successful. It is formatted as year-month-day with 24-hour time to the second.
                if(TSetupBase.Database.SystemDatabase.IsSetup &&  value == CommunicationStatus.Successful)
                {
                    SysDirManager.SaveSysdirValue(SYS_DIR_LAST_COMM_KEY, TConverting.GetCurrentDT().ToString("yyyy-MM-dd HH:mm:ss"));
                }
            }
        }

        /// <summary>
        /// Hides the base auto-property with a separate field that defaults to true. Reads through
        /// an ACommunicationStatusData reference see the base value instead, which is false unless
        /// set.
        /// </summary>
        public new bool IsConnectReply
        {
            get { return m_isConnectReply; }
            set { m_isConnectReply = value; }
        }
        private bool m_isConnectReply = true;
    }

    /// <summary>
    /// Decodes the reply the same way as the mobile subclass, but does no logging and records no
    /// status time.
    /// </summary>
    public class NewCommunicationStatusData : ACommunicationStatusData, ICommunicationStatusData
    {
        public string ServerDataAsString
        {
            get
            {
                string result = "";
                if ((this.ServerData != null) && (this.ServerData.Length != 0))
                {
                    result = TPostMan.GetEncoding().GetString(this.ServerData, 0, this.ServerData.Length);

                    //This is replacing two different codes for ","
                    result = result.Replace("\x00c2", ", ").Replace("\x00ac", ", ");
                }
                return result;
            }
        }
    }

    public class TSendHTTPPostRespondDetails
    {
        public System.Net.WebHeaderCollection WebHeaderCollection { get; set; }

        /// <summary>
        /// TimeOnServer starts as DateTime.MinValue. WebHeaderCollection stays null until assigned.
        /// </summary>
        public TSendHTTPPostRespondDetails()
        {
            this.TimeOnServer = new DateTime();
        }

        public DateTime TimeOnServer { get; set; }
    }
}
