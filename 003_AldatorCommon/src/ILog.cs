using System;
using System.Xml;

namespace Aldator.Common
{
	/// <summary>
	/// Interface definition of Log File Class
	/// </summary>
	public interface ILog
	{
		/// <summary>
		/// Write data to log files
		/// </summary>
		/// <param name="aLogLevel"></param>
		/// <param name="aLogMessage"></param>
		/// <param name="eLogType"></param>
		void WriteLog(ELogLevel aLogLevel, string aLogMessage, ELogType eLogType);

		/// <summary>
		/// Save the log type settings to XML.
		/// </summary>
		/// <param name="xDoc"></param>
		XmlElement SaveLogTypesXml(XmlDocument xDoc);

		/// <summary>
		/// Save the log contents to file.
		/// </summary>
        /// <param name="aSuffix"></param>
		void SaveLog(String aSuffix);

		/// <summary>
		/// Clears all log caches.
		/// </summary>
		void ClearLogs();

		/// <summary>
		/// Allow manual sending of the log at any point
		/// </summary>
		/// <param name="sendNow"></param>
		void SendLog(bool sendNow);

		/// <summary>
		/// To write an exception to the log
		/// </summary>
		/// <param name="aLogLevel"></param>
		/// <param name="ex"></param>
		void WriteErrorLog(ELogLevel aLogLevel, Exception ex);

		/// <summary>
		/// Retrieve a stringlist containing a number of the lines sent to the log
		/// </summary>
		/// <param name="aCount"></param>
		/// <returns></returns>
		StringList GetLogLines(int aCount);
	}

}
