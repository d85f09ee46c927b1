using System;
using System.Security;
using System.Xml;

namespace Aldator.Common
{
    /// <summary>
    /// Base of the app's log: turns each entry into one line
    /// &lt;l t="type number" dt="time"&gt;escaped text&lt;/l&gt; and hands it to AddLineLog, which
    /// stores it. Entries above the current Log.LogLevel are dropped.
    /// </summary>
    public abstract class TBaseLog : ILog
    {
        /// <summary>
        /// Raised by ThrowException; with no handler the exception is thrown instead.
        /// </summary>
        public event EventHandler<TLogEventArgs> ExceptionThrown;

        public void WriteLog(ELogLevel aLogLevel, string aLogMessage, ELogType eLogType)
        {
            if (aLogLevel > Log.LogLevel)
            {
                return;
            }

            AddLineLog(String.Format("<l t=\"{0}\" dt=\"{1}\">{2}</l>",
                                     GetLogTypeID(eLogType),
                                     TConverting.GetCurrentDT().ToString(Log.LogTimeFormat),
                                     SecurityElement.Escape(aLogMessage ?? "")));
        }

        public void WriteErrorLog(ELogLevel aLogLevel, Exception ex)
        {
            if (aLogLevel > Log.LogLevel)
            {
                return;
            }

            WriteErrorLog(ex);
        }

        /// <summary>
        /// Lists every log type with the number written in the t attribute of the lines.
        /// </summary>
        public XmlElement SaveLogTypesXml(XmlDocument xDoc)
        {
            XmlElement lLogTypes = xDoc.CreateElement("logtypes");
            foreach (string lName in Enum.GetNames(typeof(ELogType)))
            {
                XmlElement lLogType = XMLFuncs.WriteNode(xDoc, lLogTypes, "logtype", lName);
                XMLFuncs.WriteAttribute(xDoc, lLogType, "id", GetLogTypeID((ELogType)Enum.Parse(typeof(ELogType), lName)).ToString());
            }

            return lLogTypes;
        }

        public abstract void SaveLog(String aSuffix);

        public abstract void ClearLogs();

        public abstract void SendLog(bool sendNow);

        public abstract void WriteErrorLog(Exception ex);

        public abstract StringList GetLogLines(int aCount);

        /// <summary>
        /// Stores one finished line.
        /// </summary>
        protected abstract void AddLineLog(string aLine);

        protected int GetLogTypeID(ELogType aLogType)
        {
            return (int)aLogType;
        }

        protected void ThrowException(Exception aException)
        {
            EventHandler<TLogEventArgs> lHandler = ExceptionThrown;
            if (lHandler == null)
            {
                throw aException;
            }

            lHandler(this, new TLogEventArgs(aException));
        }
    }

    public class TLogEventArgs : EventArgs
    {
        public TLogEventArgs(Exception aException)
        {
            Exception = aException;
        }

        public Exception Exception { get; private set; }
    }
}
