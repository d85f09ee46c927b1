using System;
using Aldator.Common.DataStorage;

namespace Aldator.Common
{
    /// <summary>
    /// The app's log. Entries go to the log object held in AppStorage's log cache (set by Init);
    /// until there is one, or if writing fails, entries are dropped so logging never throws.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Format of the dt attribute of each log line.
        /// </summary>
        public const string LogTimeFormat = "yyyy-MM-ddTHH:mm:ss.fff";

        public enum Level
        {
            Intermediate = ELogLevel.Details
        }

        private static LogCache Cache
        {
            get
            {
                AppStorage lAppStorage = AppStorage.GetAppStorageInstance();
                return lAppStorage == null ? null : lAppStorage.LogCache;
            }
        }

        public static TBaseLog LogObj
        {
            get
            {
                LogCache lCache = Cache;
                return lCache == null ? null : lCache.LogObj;
            }
        }

        public static ILog LogInterface
        {
            get { return LogObj; }
        }

        /// <summary>
        /// Entries with a level above this one are not written.
        /// </summary>
        public static ELogLevel LogLevel
        {
            get
            {
                LogCache lCache = Cache;
                return lCache == null ? ELogLevel.Standard : lCache.LogLevel;
            }
            set
            {
                LogCache lCache = Cache;
                if (lCache != null)
                {
                    lCache.LogLevel = value;
                }
            }
        }

        public static int LogLevelInt
        {
            get { return (int)LogLevel; }
            set { LogLevel = (ELogLevel)value; }
        }

        /// <summary>
        /// Makes aLogObj the log; a log cache cleared away with AppStorage.Clear is made anew.
        /// </summary>
        public static void Init(TBaseLog aLogObj)
        {
            AppStorage lAppStorage = AppStorage.GetAppStorageInstance();
            if (lAppStorage.LogCache == null)
            {
                lAppStorage.LogCache = new LogCache();
            }

            lAppStorage.LogCache.LogObj = aLogObj;
        }

        public static void WriteLog(string aLogMessage)
        {
            WriteLog(ELogLevel.Standard, aLogMessage, ELogType.OTHER);
        }

        public static void WriteLog(string aLogMessage, ELogType aLogType)
        {
            WriteLog(ELogLevel.Standard, aLogMessage, aLogType);
        }

        public static void WriteLog(ELogLevel aLogLevel, string aLogMessage, ELogType aLogType)
        {
            try
            {
                ILog lLog = LogInterface;
                if (lLog != null)
                {
                    lLog.WriteLog(aLogLevel, aLogMessage, aLogType);
                }
            }
            catch (Exception)
            {
            }
        }

        public static void WriteErrorLog(Exception aException)
        {
            try
            {
                TBaseLog lLog = LogObj;
                if (lLog != null)
                {
                    lLog.WriteErrorLog(aException);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads a level given as its number (1-3) or its name (any case); anything else gives
        /// aDefault.
        /// </summary>
        public static ELogLevel Str2LogLevel(string aText, ELogLevel aDefault)
        {
            if (string.IsNullOrEmpty(aText))
            {
                return aDefault;
            }

            int lNumber;
            if (int.TryParse(aText.Trim(), out lNumber))
            {
                return Enum.IsDefined(typeof(ELogLevel), lNumber) ? (ELogLevel)lNumber : aDefault;
            }

            ELogLevel lLevel;
            if (Enum.TryParse(aText.Trim(), true, out lLevel))
            {
                return lLevel;
            }

            return aDefault;
        }
    }
}
