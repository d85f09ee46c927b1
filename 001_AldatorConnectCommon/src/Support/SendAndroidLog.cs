/*
 * Collects Android crash dumps and system logs and passes them to AsynchSendFile for upload.
 * ReadAndSendAndroidLog gets a system log file from WriteAndroidLog for the crash dump folder and
 * sends it. SendCrashLogs copies the dumps into the attachments folder, moves the originals into a
 * Processed folder, adds the zipped logs for each day a dump belongs to, and sends them all.
 * Counting the pending dumps first cleanses the folder: it deletes empty dumps, dumps without
 * useful content, and dumps taken within a minute of another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Aldator.Common;
using Aldator.Common.DataStorage;

namespace Aldator.Connect.Common.Support
{
	public class SendAndroidLog
	{
		private bool m_displayUserMessages;
        /// <summary>
        /// With these defaults, SendCrashLogs sends at once and includes the zipped logs for each
        /// dump's day.
        /// </summary>
        private bool m_sendNow = true;
        private bool m_includeConnectLog = true;

		public SendAndroidLog(bool displayUserMessages)
		{
		    m_displayUserMessages = displayUserMessages;
		}

        /// <summary>
        /// Used for testing exclusively
        /// </summary>
        public SendAndroidLog(bool displayUserMessages, bool sendNow, bool includeConnectLog) : this(displayUserMessages)
        {
            m_sendNow = sendNow;
            m_includeConnectLog = includeConnectLog;
        }

		public string ReadAndSendAndroidLog(bool checkLogContent)
		{
		    // An empty path means no log could be read. It is still returned so the caller can
		    // tell.
		    string path = WriteAndroidLog.ReadSystemLog(AppStorage.GetAppStorageInstance().CrashDumpFolder, checkLogContent, null);
			if(path != "")
			{
			    SendCrashLog(path);
			}
			else if(m_displayUserMessages)
			{
			    ActivitySupport.RunOnActivityThread((Android.App.Activity)AppStorage.GetAppStorageInstance().ContextManager.CurrentContext, () =>
			    {
			        MessageBox.Show("Unable to read android log", "Error");
			    });
			}
            return path;
		}

		public void SendCrashLog(string path)
		{
		    string[] filePath = new string[] {path};
            SendCrashLogs(filePath);
		}

        public void SendCrashLogs(string[] files)
        {
            // The copies are made before the originals are moved away. After the move the original
            // paths are used only for their file names, which carry the timestamps.
            string[] filesCopiedToAttachments = SendLogManagerBase.MoveFilesToAttachmentsFolder(new List<string>(files));
            MoveCrashDumpsToProcessedFolder(files);
            List<string> filesToSend;
            if (m_includeConnectLog)
            {
                // The day logs come first in the list, followed by the copied dumps.
                filesToSend = GetAllLogsToSend(files);
                filesToSend.AddRange(filesCopiedToAttachments);
            }
            else
            {
                filesToSend = new List<string>(filesCopiedToAttachments);
            }

            AsynchSendFile sendFile = new AsynchSendFile(filesToSend, m_sendNow);
            sendFile.DisplayUserMessages = m_displayUserMessages;
            sendFile.FileType = "Crash Dump";
            sendFile.Go();
        }

        /// <summary>
        /// Each calendar day is looked up only once, so two dumps from the same day add that day's
        /// zipped logs a single time.
        /// </summary>
        public static List<string> GetAllLogsToSend(string[] files)
        {
            List<DateTime> daysIncluded = new List<DateTime>();
            List<string> filesToSend = new List<string>();
            foreach (string file in files)
            {
                DateTime fileDT = GetDTFromCrashDumpFileName(file);
                if (!daysIncluded.Contains(fileDT.Date))
                {
                    SendLogManagerBase manager = new SendLogManagerBase();
                    string[] logFilesForDay = manager.GetZippedFilesToSendForADay(fileDT.Date);
                    filesToSend.AddRange(logFilesForDay);
                    daysIncluded.Add(fileDT.Date);
                }
            }
            return filesToSend;
        }

        /// <summary>
        /// Expects the part after the last '/' to read hour_minute_second_day_month_year.extension.
        /// At least five underscores and a dot are needed, or the index lookups and Substring calls
        /// throw. The year runs from the fifth underscore to the first dot.
        /// </summary>
        public static DateTime GetDTFromCrashDumpFileName(string folderName)
        {
            string fileName = folderName.Substring(folderName.LastIndexOf("/") + 1);
            List<int> indices = TextFuncs.GetIndicesOfStringWithinString(fileName, "_");
            int hour = TConverting.ToInt(fileName.Substring(0, indices[0]));
            int minute = TConverting.ToInt(fileName.Substring(indices[0] + 1, indices[1] - indices[0] - 1));
            int second = TConverting.ToInt(fileName.Substring(indices[1] + 1, indices[2] - indices[1] - 1));
            int day = TConverting.ToInt(fileName.Substring(indices[2] + 1, indices[3] - indices[2] - 1));
            int month = TConverting.ToInt(fileName.Substring(indices[3] + 1, indices[4] - indices[3] - 1));
            int year = TConverting.ToInt(fileName.Substring(indices[4] + 1, fileName.IndexOf(".") - indices[4] - 1));
            return new DateTime(year, month, day, hour, minute, second);
        }

        public static void MoveCrashDumpsToProcessedFolder(string[] files)
        {
            foreach (string file in files)
            {
                MoveCrashDumpToProcessedFolder(file);
            }
        }

        private static void MoveCrashDumpToProcessedFolder(string file)
        {
            try
            {
                string crashDumpFolder;
                if (!GetCrashDumpFolder(out crashDumpFolder))
                {
                    return;
                }

                // The folder value is joined to "Processed" with no separator, so the Processed
                // folder sits inside the crash dump folder only when that value ends in '/'.
                string folderToCopyTo = crashDumpFolder + "Processed";
                if (!Directory.Exists(folderToCopyTo))
                {
                    Directory.CreateDirectory(folderToCopyTo);
                }
                    
                string newFileName = folderToCopyTo + "/" + file.Substring(file.LastIndexOf("/") + 1);
                // An existing file of the same name is deleted first, because File.Move will not
                // overwrite a file.
                if (File.Exists(newFileName))
                {
                    File.Delete(newFileName);
                }

                File.Move(file, newFileName);
            }
            catch (Exception ex)
            {
                // Errors are logged rather than thrown, so one failed move does not stop the
                // others.
                Log.WriteLog("A problem occurred moving a crash dump into processed: " + ex.Message, ELogType.Alert);
            }
        }

        /// <summary>
        /// Not read-only: counting the dumps cleanses the folder first and may delete files.
        /// </summary>
        public static bool AreThereCrashDumpsToProcess()
        {
            return (GetNoOfCrashDumpsToProcess() > 0);
        }

        public static void CleanseCrashDumps(string crashDumpFolder)
        {
            try
            {
                // The steps run in order on narrowing lists: empty files, then files without
                // useful data, then near-duplicates. Any exception stops the remaining steps and
                // is alerted.
                string[] files = Directory.GetFiles(crashDumpFolder);
                List<string> notEmptyCrashDumps = RemoveEmptyCrashDumps(files);
                List<string> relevantFiles = RemoveIrrelevantFiles(notEmptyCrashDumps);
                RemoveDuplicates(relevantFiles);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6267, "A problem occurred cleansing the crash dumps.", ex, 2);
            }
        }


        /// <summary>
        /// Parses the same hour_minute_second_day_month_year name as GetDTFromCrashDumpFileName,
        /// cutting at the first dot and splitting on '_'. A name that does not fit throws, and
        /// CleanseCrashDumps catches it.
        /// </summary>
        private class LogAndTimestamp
        {
            public LogAndTimestamp(string file)
            {
                LogPath = file;
                string justFileName = file.Substring(file.LastIndexOf("/") + 1);
                justFileName = justFileName.Substring(0, justFileName.IndexOf("."));
                string[] items = justFileName.Split('_');
                int hour = TConverting.ToInt(items[0]);
                int minute = TConverting.ToInt(items[1]);
                int second = TConverting.ToInt(items[2]);
                int day = TConverting.ToInt(items[3]);
                int month = TConverting.ToInt(items[4]);
                int year = TConverting.ToInt(items[5]);
                TimeStamp = new DateTime(year, month, day, hour, minute, second);
            }

            public string LogPath { get; set; }
            public DateTime TimeStamp { get; set; }
        }

        private static void RemoveDuplicates(List<string> relevantFiles)
        {
            // With one file or none there is nothing to compare.
            if (relevantFiles.Count > 1)
            {
                List<LogAndTimestamp> timeStampData = new List<LogAndTimestamp>();
                foreach (string file in relevantFiles)
                {
                    timeStampData.Add(new LogAndTimestamp(file));
                }
                int iterationsRun = 0;
                bool loopFinished = false;
                List<LogAndTimestamp> filesToRemove = new List<LogAndTimestamp>();
                // Each pass scans from the first record and restarts after any removal, until a
                // pass removes nothing. For dumps at 0 s, 30 s and 90 s, the first pass drops the
                // 30 s dump (within 60 s of 0 s). The second pass finds 0 s and 90 s are 90 s
                // apart and ends, so two files remain.
                while (!loopFinished)
                {
                    iterationsRun++;
                    if (iterationsRun > 100) //Just to avoid an endless loop in the unlikely event that has been missed.
                    {
                        Log.WriteLog("Exiting loop in SendAndroidLog.RemoveDuplicates as over 100 iterations have run.", ELogType.Alert);
                        break;
                    }
                    else
                    {
                        loopFinished = true;
                        for (int i = 0; i < timeStampData.Count; i++)
                        {
                            if (GetLogsWithinAMinuteOfLog(i, timeStampData, filesToRemove))
                            {
                                loopFinished = false;
                                break; //Break out of the for loop - timeStampData has been changed as a log has been removed so i no longer applies
                            }
                        }
                    }
                }
                // Files are deleted only after all passes have finished, from the collected list.
                foreach (LogAndTimestamp logAndTimestamp in filesToRemove)
                {
                    File.Delete(logAndTimestamp.LogPath);
                }
            }
        }

        /// <summary>
        /// Every other record within 60 seconds either side of the record at the given index is
        /// removed from timeStampData and added to filesToRemove; that record itself is kept.
        /// Scanning backwards stops RemoveAt from skipping entries. The current record is held in a
        /// local because removals before it shift its index.
        /// </summary>
        private static bool GetLogsWithinAMinuteOfLog(int indexInTimeStampData, List<LogAndTimestamp> timeStampData, List<LogAndTimestamp> filesToRemove)
        {
            bool found = false;
            LogAndTimestamp currentRecord = timeStampData[indexInTimeStampData];
            for (int inner = timeStampData.Count - 1; inner >= 0; inner--)
            {
                if (inner != indexInTimeStampData)
                {
                    TimeSpan timeDiff = currentRecord.TimeStamp - timeStampData[inner].TimeStamp;
                    if (Math.Abs(timeDiff.TotalSeconds) <= 60)
                    {
                        LogAndTimestamp tempData = timeStampData[inner];
                        filesToRemove.Add(tempData);
                        timeStampData.RemoveAt(inner);
                        found = true;
                    }
                }
            }
            return found;
        }

        public static int GetNoOfCrashDumpsToProcess()
        {
            string crashDumpFolder;
            if (!GetCrashDumpFolder(out crashDumpFolder))
            {
                return 0;
            }

            if (!Directory.Exists(crashDumpFolder))
            {
                return 0;
            }

            CleanseCrashDumps(crashDumpFolder);

            // GetUpperBound(0) + 1 is the number of files left after cleansing.
            return Directory.GetFiles(crashDumpFolder).GetUpperBound(0) + 1;
        }

        private static List<string> RemoveIrrelevantFiles(List<string> files)
        {
            // Walks backwards so that RemoveAt does not shift entries still to be checked. The
            // list passed in is changed in place and then returned.
            for (int i = files.Count - 1; i >= 0; i--)
            {
                string file = files[i];
                if (!DoesCrashDumpContainUsefulData(file))
                {
                    File.Delete(file);
                    files.RemoveAt(i);
                }
            }
            return files;
        }

        private static bool DoesCrashDumpContainUsefulData(string file)
        {
            List<string> lines = new List<string>();
            using (StreamReader reader = new StreamReader(file))
            {
                while (!reader.EndOfStream)
                {
                    lines.Add(reader.ReadLine());
                }
                reader.Close();
            }
            // The whole file is read into lines, and WriteAndroidLog decides whether those lines
            // hold useful data.
            return WriteAndroidLog.DoesLogContainUsefulInfo(lines);
        }

        private static List<string> RemoveEmptyCrashDumps(IEnumerable<string> files)
        {
            List<string> result = new List<string>();
            // An exception ends the loop, so files after the failing one are left out of the
            // result and are not seen by the later cleansing steps.
            try
            {
                foreach (string file in files)
                {
                    FileInfo fileInfo = new FileInfo(file);
                    if (fileInfo.Length == 0)
                    {
                        File.Delete(file);
                        Log.WriteLog("Deleting crash dump [" + file + "] as it is empty", ELogType.Info);
                    }
                    else
                    {
                        result.Add(file);
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6051, "A problem occurred deleting empty crash dumps", ex, 2);
            }
            return result;
        }

        /// <summary>
        /// Returns false, with an alert logged, when the crash dump folder is null or empty.
        /// Callers then skip their work.
        /// </summary>
        public static bool GetCrashDumpFolder(out string folder)
        {
            folder = AppStorage.GetAppStorageInstance().CrashDumpFolder;
            if (folder == null || folder == "")
            {
                Log.WriteLog("Unable to find crash dumps to process: the crash dump folder is not set!", ELogType.Alert);
                return false;
            }
            return true;
        }

    }
}
