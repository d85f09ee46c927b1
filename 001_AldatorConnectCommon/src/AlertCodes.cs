using System;

namespace Aldator.Connect.Common
{
    /// <summary>
    /// Server error that also tells the caller whether to reset the message ID. The two-argument
    /// constructor always leaves ResetMessageID false.
    /// </summary>
    public class TServerErrorResponse : TServerException
    {
        public TServerErrorResponse(int aAlertCode, ServerCommunication.ConnectMessage aServerResponse)
            : base(aAlertCode, aServerResponse)
        {
            ResetMessageID = false;
        }

        public TServerErrorResponse(int aAlertCode, ServerCommunication.ConnectMessage aServerResponse, bool aResetMessageID)
            : base(aAlertCode, aServerResponse)
        {
            ResetMessageID = aResetMessageID;
        }

        public bool ResetMessageID { get;  private set; }
    }

    public class TNoNetwork : TConnectException
    {
        public TNoNetwork(int aAlertCode) : base(aAlertCode)
        {
        }
    }

    public class TMissingFileException : TConnectException
    {
        public TMissingFileException(int aAlertCode, string aFileName) : base(aAlertCode, "Missing file: [" + aFileName + "]")
        {
        }
    }

    public class TServerTimeDiscrepancy : TConnectException
    {
        public TServerTimeDiscrepancy(int aAlertCode ,DateTime aServerTime, DateTime aLocalTime) : base(aAlertCode)
        {             
        }

    }

    /// <summary>
    /// Exception carrying the server response when the server returns an error
    /// </summary>
    public class TServerException : TConnectException
    {
        /// <summary>
        /// Keeps the server response so that Message can report the result the server sent back.
        /// </summary>
        public TServerException(int aAlertCode, ServerCommunication.ConnectMessage aServerResponse) : base(aAlertCode)
        {
            ServerResponse = aServerResponse;
        }

        public ServerCommunication.ConnectMessage ServerResponse { get ; set;  }

        /// <summary>
        /// Reports the header Result only when both the response and its header are present.
        /// Otherwise it falls back to a fixed text.
        /// </summary>
        public override string Message
        {
            get
            {
                if (ServerResponse != null && ServerResponse.CHeader != null)
                {
                    return ("Server Error: " + ServerResponse.CHeader.Result);
                }
                else
                {
                    return ("Server Error: unknown (AC3796)");
                }

            }
        }

    }
    /// <summary>
    ///     Base exception for all Connect exceptions. Provides abstraction for generic exceptions from Connect,
    ///     and allows more flexibility when hanlding exceptions that extend this class.
    /// </summary>
    public class TConnectException : Aldator.Common.Exceptions.AldatorBaseException
    {
        /// <summary>
        ///     Creates a new Connect exception with the specified alert code.
        /// </summary>
        public TConnectException(int aAlertCode) : base(aAlertCode)
        {
        }

        /// <summary>
        ///    Creates a new Connect exception based on the specified exception, and with user specified message.
        /// </summary>
        /// <param name="aMessage">Exception message</param>
        /// <param name="aInnerException">Base exception for this exception.</param>
        public TConnectException(int aAlertCode, string aMessage, Exception aInnerException) :
            base(aAlertCode, aMessage, aInnerException)
        {
        }

        /// <summary>
        ///     Creates a new Connect exception with user-specified message.
        /// </summary>
        /// <param name="aMessage">Exception message</param>
        public TConnectException(int aAlertCode, string aMessage) : base(aAlertCode, aMessage)
        {
        }

        /// <summary>
        ///     Information about what were the variables values when the exception occurred.
        /// </summary>
        public string Information
        {
            get { return m_Information; }
            set { m_Information = value; }
        }
        private string m_Information =  "";

        /// <summary>
        ///     Message specifying a suggestion for the user to rectify the situation
        ///     that caused this exception.
        /// </summary>
        public string UserTip { get { return m_UserTip; } set { m_UserTip = value; } }
        /// <summary>
        /// Default tip shown to the user when the thrower sets no more specific one.
        /// </summary>
        private string m_UserTip = "Please contact support.";
    }

    public class TMissingTemplateException : TConnectException
    {
        public TMissingTemplateException(int aAlertCode, string aTemplateName) : base(aAlertCode, "Missing template: [" + aTemplateName + "]")
        {
            m_TemplateName = aTemplateName;
            // TemplateName is read here after m_TemplateName has been assigned, so the tip carries
            // the real name.
            UserTip = "Template [" + TemplateName + "] is missing. Please refresh templates or contact support.";
        }
        public string TemplateName { get { return m_TemplateName; } }
        private readonly string m_TemplateName = "";
    }

    public class Exceptions
    {
        /// <summary>
        /// Callback type for code that shows a Connect exception to the user.
        /// </summary>
        public delegate void ShowException(TConnectException ex);

        /// <summary>
        /// Collects the message, stack trace and information of the exception.
        /// </summary>
        /// <param name="ex">The exception that was encountered.</param>
        public static void DoLogException(TConnectException ex)
        {
            // Any failure while gathering the parts goes to the error log and is not rethrown, so
            // this call never throws to its caller.
            try
            {
                string exceptionMessage = GetFullExceptionMessage(ex);
                string stackTrace = GetFullExceptionStackTrace(ex);
                string information = GetFullExceptionInformation(ex);
                int alertCode = GetAlertCode(ex);
                exceptionMessage = string.Format("{0}", exceptionMessage);
                // Placeholders are stack trace {0}, information {1} and inner exception type {2}.
                // The type is empty when there is no inner exception.
                string sErrorMessage = string.Format("\r\nStack Trace:\r\n{0}\r\nException type:{2}\r\nInformation:\r\n{1}", stackTrace, information,(ex.InnerException == null)? "":(ex.InnerException.GetType()).ToString());
                Aldator.Common.Log.WriteErrorLog(new Exception("Alert code: " + alertCode + "\r\n" + exceptionMessage + sErrorMessage, ex));
            }
            catch (Exception logError)
            {
                Aldator.Common.Log.WriteErrorLog(logError);
            }
        }

        /// <summary>
        /// Extracts all of the messages from the exception and its inner exceptions.
        /// </summary>
        /// <returns>All the messages from all the exceptions encountered.</returns>
        public static string GetFullExceptionMessage(Exception ex)
        {
            // Walks from the outer exception inward. Type names are appended and messages are
            // prepended, so outer A (message "a") wrapping B (message "b") gives
            // "b\r\na\r\nA\r\nB\r\n".
            string message = "";

            while (ex != null)
            {
                message += ex.GetType() + "\r\n";

                // Exceptions with a null or empty message add only their type name.
                if (ex.Message != "" && ex.Message != null)
                {
                    if (ex is TConnectException)
                    {
                        message = ex.Message + "\r\n" + message;
                    }
                    else
                    {
                        //else add in the beginning
                        message = ex.Message + "\r\n" + message;
                    }
                    
                }

                ex = ex.InnerException;
            }               

            return message;
        }

        /// <summary>
        /// Returns the innermost non-zero alert code along an unbroken chain of TConnectException.
        /// Returns 0 when every code is zero.
        /// </summary>
        public static int GetAlertCode(TConnectException ex)
        {
            int alertCode = 0;
            while (ex != null)
            {
                if (ex.AlertCode != 0)
                {
                    alertCode = ex.AlertCode;
                }
                // The walk stops at the first inner exception that is not a TConnectException, so
                // codes below it are never seen.
                if (!(ex.InnerException is TConnectException))
                {
                    break;
                }
                ex = (TConnectException)ex.InnerException;
            }
            return alertCode;
        }

        /// <summary>
        /// Finds the type of the innermost exception that was thrown.
        /// </summary>
        /// <param name="ex">The exception whose full type we want to retrieve.</param>
        /// <returns>The type of the exception that was encountered.</returns>
        [Obsolete("Use ex.GetBaseException")]
        public static Type GetExceptionType(Exception ex)
        {
            Exception exception = ex;
            // When no UnableServerConnect is found among the inner exceptions, the outer
            // exception's own type is returned.
            Type referenceType = ex.GetType();

            while (exception.InnerException != null)
            {
                exception = exception.InnerException;

                if (exception is Aldator.Common.Exceptions.UnableServerConnect)
                {
                    return exception.GetType();
                }
            }

            return referenceType;
        }

        /// <summary>
        /// Finds an exception of the given type that was thrown.
        /// </summary>
        /// <param name="ex">The exception to search.</param>
        /// <param name="aType">The type to search for.</param>
        /// <returns>The exception that was encountered. If ex is not of the given type, null will be returned.</returns>
        public static Exception GetExceptionOfType(Exception ex, Type aType)
        {
            while (ex != null)
            {
                // Only an exact type match counts; a subclass of aType is not returned.
                if (ex.GetType() == aType)
                {
                    return ex;
                }

                ex = ex.InnerException;
            }

            return null;
        }

        public static string GetFullExceptionStackTrace(Exception ex)
        {
            string stackTrace = "";

            while (ex != null)
            {
                // Keeps overwriting, so the result is the innermost non-empty stack trace.
                if (!String.IsNullOrEmpty(ex.StackTrace))
                {
                    stackTrace = ex.StackTrace;
                }
                ex = ex.InnerException;
            }

            return stackTrace;
        }

        public static string GetFullExceptionInformation(TConnectException ex)
        {
            string information = "";

            // Codes are appended and information is prepended. Outer code 10 with "a" wrapping
            // code 20 with "b" gives "b\r\na\r\n10: 20: ".
            while (ex != null)
            {
                information = information + ex.AlertCode.ToString() + ": ";
                if (!String.IsNullOrEmpty(ex.Information))
                {                             
                     information = ex.Information + "\r\n" + information;
                }
                // As in GetAlertCode, the chain ends at the first inner exception that is not a
                // Connect exception.
                if (!(ex.InnerException is TConnectException))
                {
                    break;
                }
                ex = (TConnectException)ex.InnerException;
            }

            return information;
        }

        public static TConnectException HandleException(Exception ex, string aMessage, string aInformation, int aAlertCode)
        {
            // The original exception becomes the inner exception, so the chain walkers above
            // include it.
            TConnectException exception = new TConnectException(aAlertCode, aMessage, ex) { Information = aInformation };
            return exception;
        }
    }

    public class TUserMessageException : TConnectException
    {
        private readonly string m_Message = "";
        /// <summary>
        /// Message is overridden to return exactly the given text. Silent is false from both
        /// constructors.
        /// </summary>
        public TUserMessageException(string aMessage, Exception ex, int aAlertCode) : base(aAlertCode, aMessage, ex)
        {
            Silent = false;
            m_Message = aMessage;
        }
        public TUserMessageException(string aMessage, int aAlertCode) : base(aAlertCode, aMessage)
        {
            Silent = false;
            m_Message = aMessage;
        }
        /// <summary>
        /// Returns the stored text in place of the base class message.
        /// </summary>
        public override string Message { get { return m_Message; } }

        public bool Silent { get; private set; }
    }
}
