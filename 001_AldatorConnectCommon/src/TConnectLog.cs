/*
 * Keeps an in-memory buffer of formatted log lines and appends each new line to a size-limited
 * file in a per-day folder under the configured log folder. AddLineLog is the single entry point
 * for new lines. Under a static lock it trims the buffer, stores the line and writes it to disk,
 * and GetLogLines reads the buffer back under the same lock. WriteErrorLog formats an exception
 * into an escaped <l> element and passes it through AddLineLog. ZipOldFolders and ClearLogs are
 * separate housekeeping passes: the first zips and removes each dated folder except today's, and
 * the second deletes the lowest-sorting folders and files beyond fixed limits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Aldator.Common;
using Aldator.Connect.Common;

namespace Aldator.Connect.Common
{
    /// <summary>
    /// Overrides the base log's add, read, clear and error-write members. MaxLines and UrgentLines
    /// bound the buffer, and the constructor rejects an urgent count larger than the maximum.
    /// </summary>
    public class TConnectLog : TBaseLog
    {
        /// <summary>
        /// Defaults that the constructor always overwrites with its arguments.
        /// </summary>
        private int m_MaxLines = 400;
        private int m_UrgentLines = 100;

        //Zip extension.
        private const string ZIPPED_EXTENSION = ".zip";

        /// <summary>
        /// Newest line last. AddLineLog and GetLogLines touch it only while holding m_threadLock,
        /// while the public LogContent property hands out the same list without taking the lock.
        /// </summary>
        private List<string> m_LogContent;

        /// <summary>
        /// Retention limits used by ClearLogs: at most 30 subfolders and 300 files are kept
        /// directly under the log folder.
        /// </summary>
        private const int MAX_LOGS_FOLDERS = 30;
        private const int MAX_LOGS_FILES = 300;

        /// <summary>
        /// Numeric suffix of the current day file. It starts at 0, only grows as OnlineFileName
        /// skips full files, and is not reset when the date changes, so a new day's first file
        /// takes the last number reached.
        /// </summary>
        private int OnlineFileNameCounter;
        /// <summary>
        /// Size limit for one day file: 3 * 1024 * 1024 = 3,145,728 bytes. OnlineFileName moves
        /// past any file at or above this size.
        /// </summary>
        private const int MAX_SIZE_OF_LOG_FILE_MB = 3;

        #region Properties
        public int MaxLines
        {
            get
            {
                return m_MaxLines;
            }
            set
            {
                m_MaxLines = value;
            }
        }

        public int UrgentLines
        {
            get
            {
                return m_UrgentLines;
            }
            set
            {
                m_UrgentLines = value;
            }
        }

        /// <summary>
        /// Length a returned line is cut to in GetLogLines. Lines of up to 404 characters pass
        /// whole because the check allows four characters of slack.
        /// </summary>
        private const int MAX_NO_CHARS_PER_LINE = 400;

        /// <summary>
        /// Returns lines newest first. A count of zero or less returns every line in stored order,
        /// oldest first. A positive count returns at most that many of the newest lines, newest
        /// first. The whole read runs under the same lock that the add path below takes.
        /// </summary>
        public override StringList GetLogLines(int aCount)
        {
            // This is the same static lock AddLineLog takes, so a read never sees the buffer in
            // the middle of a trim.
            Monitor.Enter(m_threadLock);
            StringList result = null;
            try
            {
                if (aCount <= 0)
                {
                    // The full-copy branch returns lines untruncated, unlike the counted branch
                    // below.
                    result = new StringList(LogContent.Count);
                    result.InsertRange(0, LogContent);
                    return result;
                }

                result = new StringList(aCount);
                int j = LogContent.Count;
                int k;
                // k is the oldest index to return. With 10 stored lines and aCount 3, k is 7 and
                // indexes 9, 8 and 7 are returned. With aCount 20, k is 0 and all 10 are returned.
                if (LogContent.Count < aCount)
                {
                    k = 0;
                }
                else
                {
                    k = LogContent.Count - aCount;
                }

                int l;
                for (l = j - 1; l >= k; l--)
                {
                    string aLine;
                    int lSize = LogContent[l].Length;
                    if (lSize > (MAX_NO_CHARS_PER_LINE + 4))
                    {
                        aLine = LogContent[l].Substring(0, MAX_NO_CHARS_PER_LINE);
                        // Walks back from the cut end in 3-character blocks and drops each
                        // trailing block holding &, < or >, so the cut does not leave part of an
                        // escaped entity or tag. It stops at the first block without them or when
                        // m falls below 3. Because aLine shrinks by 3 whenever m steps back by 3,
                        // each window checked is the current last three characters.
                        for (int m = aLine.Length - 3; m >= 3; m = m - 3)
                        {
                            string lChar = aLine.Substring(m, 3);
                            if (lChar.Contains("&") ||
                                lChar.Contains("<") ||
                                (lChar.Contains(">")))
                            {
                                aLine = aLine.Substring(0, aLine.Length - 3);
                            }
                            else
                            {
                                break;
                            }
                        }
                        // The count reflects only the first cut: a 1000-character line reports 600
                        // letters removed even if markup blocks were also dropped. The appended
                        // </l> closes the line's element.
                        aLine = aLine + " TRUNCATED " + (lSize - MAX_NO_CHARS_PER_LINE).ToString() + " LETTERS REMOVED</l>";
                    }
                    else
                    {
                        aLine = LogContent[l];
                    }
                    result.Add(aLine);
                }
            }
            finally
            {
                Monitor.Exit(m_threadLock);
            }
            return result;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Rebuilt from the current time on every read, so the folder switches at the date change.
        /// The yyyyMMdd name is eight digits, year then month then day, so folder names sort by
        /// date.
        /// </summary>
        public string FolderLocation
        {
            get
            {
                return TSetupBase.Dirs.LogFolder + TDirectoriesBase.FileSep + TConverting.GetCurrentDT().ToString("yyyyMMdd");
            }
        }

        public override void SaveLog(String aSuffix)
        {

        }

        /// <summary>
        /// The skip for today's folder is a plain string compare between the path from
        /// Directory.GetDirectories and FolderLocation. Today's folder is spared only when both
        /// spell the path the same way.
        /// </summary>
        public void ZipOldFolders()
        {
            if (Directory.Exists(TSetupBase.Dirs.LogFolder))
            {
                string[] lLogFoldersNames = Directory.GetDirectories(TSetupBase.Dirs.LogFolder);

                foreach (string lLogFolderName in lLogFoldersNames)
                {
                    if (lLogFolderName == FolderLocation)
                    {
                        continue;
                    }
                    ZipLogFolder(lLogFolderName);
                }
            }
        }

        /// <summary>
        /// Zip a log folder
        /// </summary>
        /// <param name="aFolder">The path to the log folder
        /// </param>
        private void ZipLogFolder(string aFolder)
        {
            if (!Directory.Exists(aFolder))
            {
                return;
            }

            // Stays true unless a zip fails to appear. A failed delete of a source file only sends
            // an alert and does not stop the folder removal.
            bool isOk = true;

            try
            {
                string[] lFilesNames = Directory.GetFiles(aFolder);
                foreach (string aFileName in lFilesNames)
                {
                    // Files that already end in .zip are not zipped again; they go with the folder
                    // when it is deleted below.
                    if (!aFileName.EndsWith(ZIPPED_EXTENSION))
                    {
                        // The zip is written to the log folder root, not into the dated folder. It
                        // therefore survives the recursive delete of aFolder and is later counted
                        // among the files ClearLogs limits.
                        string lNewFileName = TSetupBase.Dirs.LogFolder + TDirectoriesBase.FileSep + Path.GetFileName(aFileName) + ZIPPED_EXTENSION;

                        TCompressing.Zip(aFileName, lNewFileName);

                        // Deleting the file if the zip exists.
                        if (File.Exists(lNewFileName))
                        {
                            try
                            {
                                File.Delete(aFileName);
                            }
                            catch (Exception deleteEx)
                            {
                                AlertHandler.SendAlert((int)AlertConstants.TMI_CONNECT_COMMON_ERROR_DELETING_OLD_LOG_FILE,
                                                       "A problem occurred removing an old log file",
                                                       deleteEx, (int)AlertFilters.JustWriteAlert);
                            }
                        }
                        else
                        {
                            isOk = false;
                        }
                    }
                }
            }
            catch (Exception lExc)
            {
                AlertHandler.SendAlert((int)AlertConstants.BASE_LOGS_ERROR_ZIPPING_OLDE_LOGS_FOLDERS,
                                       "Error during zipping Android log folder [" + aFolder + "]", lExc);
                // Any failure while listing or zipping leaves the folder in place.
                return;
            }

            try
            {
                if (isOk == true)
                {
                    // Wait for the other parties to release
                    // eventual locks.
                    Thread.Sleep(100);

                    // The recursive delete also removes any subfolders and leftover .zip files
                    // inside aFolder.
                    Directory.Delete(aFolder, true);
                }
            }
            catch (Exception deleteFolderEx)
            {
                AlertHandler.SendAlert((int)AlertConstants.TMI_CONNECT_COMMON_ERROR_RENAMING_ZIPPED_LOG_FOLDER,
                                       "Error during renaming old log folder [" + aFolder + "] after zipping",
                                       deleteFolderEx);
            }
        }

        public List<string> LogContent
        {
            get
            {
                return m_LogContent;
            }
        }
        #endregion

        /// <summary>
        /// Equal values are allowed, in which case a full buffer drops every line at once. The
        /// buffer's capacity is preset to aMaxLines.
        /// </summary>
        public TConnectLog(int aMaxLines, int aUrgentLines)
        {
            if (aMaxLines < aUrgentLines)
                throw new Aldator.Common.Exceptions.BadParameterException("int aMaxLines, int aUrgentLines",
                                                                  aMaxLines.ToString() + "," + aUrgentLines.ToString(),
                                                                  "aMaxLines must be >= aUrgentLines");

            m_MaxLines = aMaxLines;
            m_UrgentLines = aUrgentLines;
            m_LogContent = new List<string>(MaxLines);
        }

        private void TConnectLog_ExceptionThrown(object sender, TLogEventArgs e)
        {

        }

        /// <summary>
        /// Sorts names and deletes from the lowest end, which with yyyyMMdd folder names means the
        /// oldest. Each deletion has its own catch that hands the error to base.ThrowException, and
        /// an outer catch does the same for listing errors.
        /// </summary>
        public override void ClearLogs()
        {
            try
            {
                string lLogsFolder = TSetupBase.Dirs.LogFolder;
                if (Directory.Exists(lLogsFolder))
                {
                    // Delete folders.
                    string[] lAllDirs = Directory.GetDirectories(lLogsFolder);
                    if (lAllDirs.Length > MAX_LOGS_FOLDERS)
                    {
                        List<string> lAllFols = new List<string>(lAllDirs);
                        lAllFols.Sort();
                        // Deletes Count - 30 entries. With 35 folders, i runs from 0 to 4,
                        // removing 5 and keeping the 30 highest-sorting.
                        for (int i = 0; i <= lAllFols.Count - MAX_LOGS_FOLDERS - 1; i++)
                        {
                            try
                            {
                                Directory.Delete(lAllFols[i], true);
                            }
                            catch (Exception ex)
                            {
                                base.ThrowException(ex);
                            }
                        }
                    }

                    // Delete files.
                    string[] lAllFiles = Directory.GetFiles(lLogsFolder);
                    // Files directly in the log folder, including zips written by ZipLogFolder,
                    // are trimmed the same way to the 300 highest-sorting names.
                    if (lAllFiles.Length > MAX_LOGS_FILES)
                    {
                        List<string> lAllF = new List<string>(lAllFiles);
                        lAllF.Sort();
                        for (int i = 0; i <= lAllF.Count - MAX_LOGS_FILES - 1; i++)
                        {
                            try
                            {
                                File.Delete(lAllF[i]);
                            }
                            catch (Exception ex)
                            {
                                base.ThrowException(ex);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                base.ThrowException(ex);
            }
        }

        public override void SendLog(bool sendNow)
        {
            GetLogLines(500);
        }

        /// <summary>
        /// Static, so every TConnectLog instance shares one lock and their adds and reads are
        /// serialized together.
        /// </summary>
        private static object m_threadLock = new object();
        /// <summary>
        /// Once the buffer reaches MaxLines, the oldest UrgentLines lines are dropped in one batch
        /// rather than one line per add. This check and the trim run under the lock.
        /// </summary>
        protected override void AddLineLog(string aLine)
        {
            // Monitor.Enter sets this only once the lock is held, so finally releases the lock
            // only if it was acquired.
            bool lockWasTaken = false;
            try
            {
                if (m_threadLock == null)
                {
                    m_threadLock = new object();
                }

                Monitor.Enter(m_threadLock,
                              ref lockWasTaken);

                // Example with MaxLines 400 and UrgentLines 100: the 401st add finds 400 lines,
                // drops the oldest 100 and stores the new one, leaving 301.
                if (LogContent.Count >= MaxLines)
                {
                    // UrgentLines is passed on as given. A negative value makes RemoveRange throw,
                    // and the catch below swallows the exception, so that line is neither stored
                    // nor written.
                    RemoveLogLines(UrgentLines);
                }

                string line;
                // Lines of 2000 characters or more are cut to 2000 and closed with a marker ending
                // in </l>. Both the buffer and the file receive the shortened text.
                if (aLine.Length < 2000)
                {
                    line = aLine;
                }
                else
                {
                    line = aLine.Substring(0, 2000);
                    line += " ... (line was too long) </l>";
                }

                LogContent.Add(line);

                // The file write happens inside the lock, so disk order matches buffer order. Its
                // retries, up to 600 ms of sleeps, also hold the lock and block other writers.
                SaveToFileONLINE(line);
            }
            catch (Exception ex)
            {
            }
            finally
            {
                if (lockWasTaken)
                {
                    Monitor.Exit(m_threadLock);
                }
            }
        }

        private string OnlineFileNameRaw
        {
            get
            {
                return FolderLocation + TDirectoriesBase.FileSep + "ALL_" + TConverting.GetCurrentDT().ToString("yyyyMMdd");
            }
        }
        public string OnlineFileName
        {
            get
            {
                string lFileName = "";
                bool lFound = false;
                do
                {
                    // The counter gives a three-digit suffix, such as ALL_yyyyMMdd_000.log. Above
                    // 999 the format simply widens.
                    lFileName = OnlineFileNameRaw + "_" + OnlineFileNameCounter.ToString("000") + ".log";

                    // If the file exists, check its size.
                    if (File.Exists(lFileName) == true)
                    {
                        // Example: if _000.log is 3.2 MB, the counter moves to 1, and if _001.log
                        // does not exist, that name is returned.
                        if (new FileInfo(lFileName).Length < (MAX_SIZE_OF_LOG_FILE_MB * 1024 * 1024))
                        {
                            lFound = true;
                        }
                        else
                        {
                            OnlineFileNameCounter++;
                        }
                    }
                    else
                    {
                        // The file does not exist, so it can be used.
                        lFound = true;
                    }
                }
                while (lFound == false);

                return lFileName;
            }
        }

        private void SaveToFileONLINE(string aLine)
        {
            try
            {

                // Each missing setting sends a warning alert and returns before writing. The line
                // stays in the in-memory buffer.
                if (TSetupBase.Dirs == null)
                {
                    AlertHandler.SendAlert((int)AlertConstants.SETUPBASE_ERROR_ON_SAVING_COMMON_LOG_LOCAL_PATH_ONLINE, "TSetupBase.Dirs was not set in saving log file ONLINE", (int)AlertFilters.LevelWarning);
                    return;
                }

                string lLogsFolder = TSetupBase.Dirs.LogFolder;
                if (lLogsFolder == null || lLogsFolder == "")
                {
                    AlertHandler.SendAlert((int)AlertConstants.SETUPBASE_ERROR_ON_SAVING_COMMON_LOG_LOCAL_PATH_ONLINE, "logFolder was not set in saving log file ONLINE", (int)AlertFilters.LevelWarning);
                    return;
                }

                string lFileSep = TDirectoriesBase.FileSep;
                if (lFileSep == null || lFileSep == "")
                {
                    AlertHandler.SendAlert((int)AlertConstants.SETUPBASE_LOG_ERROR_ON_SAVING_FILE_ONLINE_LOGFILESEP_NOT_SET, "fileSep was not set in saving log file ONLINE", (int)AlertFilters.LevelWarning);
                    return;
                }

                if (this.FolderLocation == null || this.FolderLocation == "")
                {
                    AlertHandler.SendAlert((int)AlertConstants.SETUPBASE_LOG_ERROR_ON_SAVING_FILE_ONLINE_FOLDERNAME_NOT_SET, "FolderLocation was not set in saving log file ONLINE", (int)AlertFilters.LevelWarning);
                    return;
                }

                int lRetries = 0;
                bool isOK = false;
                // isOK is set before each attempt, so only an IOException loops. Sleeps of 100,
                // 200 and 300 ms precede the second to fourth attempts. After the fourth failure
                // the loop ends and sends an alert only when IsBetaVersion is true. Other
                // exceptions reach the empty outer catch.
                while (!isOK)
                {
                    try
                    {
                        isOK = true;
                        SaveToFile(aLine, lLogsFolder);
                    }
                    catch (System.IO.IOException ex)
                    {
                        lRetries++;
                        if (lRetries < 4)
                        {
                            System.Threading.Thread.Sleep(lRetries * 100);
                            isOK = false;
                        }
                        else
                        {

                            if (TSetupBase.GeneralInfo.IsBetaVersion == true)
                            {
                                AlertHandler.SendAlert((int)AlertConstants.BASE_LOG_SAVE_LOG_FILE_ONLINE_IO, "Error (IOException) during saving log file ONLINE", ex, (int)AlertFilters.LevelWarning);
                            }
                        }
                    }
                }
            }
            catch (Exception lExc)
            {

            }
        }

        private void SaveToFile(string aLine, string logFolder)
        {
            // Writes nothing, and sends no alert, when the log folder itself is missing. Only the
            // dated subfolder is created on demand.
            if (Directory.Exists(logFolder) && (TSetupBase.Dirs != null))
            {
                string LogsFolderAtPath = this.FolderLocation;

                if (!Directory.Exists(LogsFolderAtPath))
                {
                    Directory.CreateDirectory(LogsFolderAtPath);
                }

                // The file is reopened in append mode for every line and OnlineFileName is
                // evaluated here each time. A file that crossed 3 MB on the previous line
                // therefore rolls over to the next suffix.
                using (TextWriter writer = new StreamWriter(OnlineFileName, true))
                {
                    try
                    {
                        // Write Line.
                        writer.WriteLine(aLine);
                    }
                    finally
                    {
                        writer.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Builds today's folder path with a literal backslash rather than
        /// TDirectoriesBase.FileSep, and creates the folder if it is absent.
        /// </summary>
        private string GetCurrentLogFolder()
        {
            DateTime now = TConverting.GetCurrentDT();

            string LogsFolderAtPath = TSetupBase.Dirs.LogFolder + @"\" + now.ToString("yyyyMMdd");
            if (!Directory.Exists(LogsFolderAtPath))
            {
                Directory.CreateDirectory(LogsFolderAtPath);
            }

            return LogsFolderAtPath;
        }

        /// <summary>
        /// Removes the oldest entries from the front. A size of 0, or one larger than the buffer,
        /// clears it entirely.
        /// </summary>
        private void RemoveLogLines(int aSize)
        {
            int cnt = aSize;
            if (LogContent.Count < cnt || cnt == 0)
                cnt = LogContent.Count;

            LogContent.RemoveRange(0, cnt);
        }

        public override void WriteErrorLog(Exception ex)
        {
            try
            {

                String lInformation = "";
                // The Information section is filled only for TConnectException; other exceptions
                // leave it empty.
                if (ex is TConnectException)
                {
                    lInformation += Exceptions.GetFullExceptionInformation((TConnectException)ex);
                }

                String lExceptionText = String.Format(TConverting.GetCurrentDT().ToString(
                                                     Log.LogTimeFormat) +
                                                     "\r\n" +
                                                     "Exception message:\r\n" +
                                                     "{0}\r\n\r\n" +
                                                     "Stack Trace:" +
                                                     "{1}\r\n\r\n" +
                                                     "Information:\r\n" +
                                                     "{2}\r\n",
                                                     Exceptions.GetFullExceptionMessage(ex),
                                                     Exceptions.GetFullExceptionStackTrace(ex),
                                                     lInformation);

                // SecurityElement.Escape turns &, <, > and quotes into entities, so the element
                // stays well formed. These entities are what the cut in GetLogLines avoids
                // splitting. Any failure in this method is swallowed.
                String lLine = String.Format("<l t=\"{0}\" dt=\"{1}\">{2}</l>", GetLogTypeID(ELogType.lt_Exception), TConverting.GetCurrentDT().ToString(Log.LogTimeFormat), System.Security.SecurityElement.Escape(lExceptionText));

                AddLineLog(lLine);
            }
            catch (Exception lExc)
            {

            }
        }
    }
}
