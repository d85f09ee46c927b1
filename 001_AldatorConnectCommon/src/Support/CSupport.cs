/*
 * Runs device support tasks: sending a database or one day's logs to the server, checking an admin
 * code, and replacing company databases with copies from the file server. The send classes copy
 * their arguments into fields and then run the work either inline or on a new thread, so those
 * fields carry the request to the worker method. Log sending collects files from the log folder
 * whose names, or whose parent folder names, contain the chosen day as yyyyMMdd. It then zips or
 * copies them into the attachments folder and hands that list to AsynchSendFile. Resetting
 * downloads each company database to the temporary folder, closes its connection and moves the
 * file over the local copy.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using System.IO;
using System;
using System.Threading;
using System.Collections.Generic;
using Aldator.Common;
using System.Linq;
using Aldator.Connect.Common.ServerCommunication;
using System.Security;
using Aldator.Common.DataStorage;

namespace Aldator.Connect.Common.Support
{
    public class SendDatabaseToServer
    {
        public bool WasSuccessful { get; set; }

        private bool m_sendNow;
        private bool m_sendAlert;
        private string m_dbName;
        private bool m_displayMessage;

        /// <summary>
        /// Sends the system database named in setup.
        /// </summary>
        public void SendDBToServer(bool sendNow, bool sendAlert, bool runInSeparateThread, bool displayMessage)
        {
            this.SendDBToServer(sendNow, sendAlert, runInSeparateThread, displayMessage, TSetupBase.Database.SystemDatabase.SystemDatabaseName);
        }

        public void SendDBToServer(bool sendNow, bool sendAlert, bool runInSeparateThread, bool displayMessage, string dbName)
        {
            // The worker method takes no arguments, so these fields must be set before it runs.
            m_dbName = dbName;
            m_displayMessage = displayMessage;
            m_sendAlert = sendAlert;
            m_sendNow = sendNow;
            try
            {
                // On the inline path, exceptions from the send reach the catch below. On the
                // separate thread, only a failure to start the thread is caught here.
                if (runInSeparateThread)
                    new Thread(new ThreadStart(this.SendDBToServerThreaded)).Start();
                else
                    this.SendDBToServerThreaded();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5732, "A problem occurred sending the system database", ex, 2);
                MessageBox.Show("Could not send system database: " + ex.Message, "Problem sending System db");
            }
        }

        private void SendDBToServerThreaded()
        {
            bool wasSuccessful;
            string result = TDatabasesBase.SendDatabaseToServer(m_dbName, m_sendNow, m_sendAlert, out wasSuccessful);
            // When the send runs on a separate thread, WasSuccessful changes only when the send
            // finishes, and until then it shows the earlier value.
            WasSuccessful = wasSuccessful;

            if (result != "" && m_displayMessage)
            {
                // The message box is shown on the current activity's UI thread, because this
                // method may be running on a worker thread.
                ActivitySupport.RunOnActivityThread((Activity)AppStorage.GetAppStorageInstance().ContextManager.CurrentContext, () => MessageBox.Show(result, "Status"));
            }

            // Only a send that is not immediate is followed by a server synchronization. An
            // immediate send returns without one.
            if (!m_sendNow)
            {
                BaseHttpFuncs.SynchronizeWithServer();
            }
        }
    }

    public class SendLogManagerBase
    {
        protected bool m_sendNow;
        private List<DateTime> m_logDates;
        private List<string> m_files;
        private DateTime m_selectedDate;
        /// <summary>
        /// Defaults to true, so progress and user messages are shown unless DisplayMessages is set
        /// to false.
        /// </summary>
        protected bool m_displayMessages = true;

        public bool SendNow
        {
            set
            {
                m_sendNow = value;
            }
        }

        public bool DisplayMessages
        {
            set
            {
                m_displayMessages = value;
            }
        }

        public List<DateTime> LogDates
        {
            get
            {
                return m_logDates;
            }
            protected set
            {
                m_logDates = value;
            }
        }

        public List<string> Files
        {
            get
            {
                return m_files;
            }
            private set
            {
                m_files = value;
            }
        }

        /// <summary>
        /// This overload always sends on a new thread.
        /// </summary>
        public void SendLog(DateTime date)
        {
            SendLog(date, true);
        }
        public void SendLog(DateTime date, bool runInAnotherThread)
        {
            // The date is stored in a field because the worker method takes no arguments.
            m_selectedDate = date;
            if (runInAnotherThread)
            {
                new Thread(new ThreadStart(SendLogThreaded)).Start();
            }
            else
            {
                SendLogThreaded();
            }
        }

        private void SendLogThreaded()
        {
            try
            {
                // Progress is set up only when messages are shown, but Processing.Complete in the
                // finally block runs either way.
                if (m_displayMessages)
                {
                    Processing.Setup(3);
                    Processing.Update("Sending logs");
                }

                // Files keeps the original paths that were found, not the paths of the staged
                // copies that are sent.
                Files = GetFilesToSend(m_selectedDate);

                // Files are staged in the attachments folder before AsynchSendFile sends them. Any
                // exception is written to the log and is not shown to the user.
                new AsynchSendFile(MoveFilesToAttachmentsFolder(Files), m_sendNow) { DisplayUserMessages = m_displayMessages }.Go();
            }
            catch (Exception ex)
            {
                Aldator.Common.Log.WriteLog("Unable to send logs. The following exception occurred: " + System.Environment.NewLine + ex.Message, ELogType.SYSTEM);
            }
            finally
            {
                Processing.Complete();
            }
        }

        public string[] GetZippedFilesToSendForADay(DateTime day)
        {
            return MoveFilesToAttachmentsFolder(GetFilesToSend(day));
        }

        /// <summary>
        /// Returns the new paths in the same order as the input, and an empty list gives an empty
        /// array.
        /// </summary>
        public static string[] MoveFilesToAttachmentsFolder(List<string> filesToSend)
        {
            string[] fileNames = new string[filesToSend.Count];
            for (int i = 0; i < filesToSend.Count; i++)
            {
                string file = filesToSend[i];       //e.g. log20007x04.zip

                string newFile;
                // A file ending in .zip, in any case, is copied with overwrite, and any other file
                // is zipped under its own name plus .zip. The name is taken from the last slash
                // onward, slash included. For example, .../app.log becomes the attachments folder
                // followed by /app.log.zip. A path shorter than four characters makes Substring
                // throw.
                if (file.Substring(file.Length - 4).ToLower() == ".zip")
                {
                    newFile = TSetupBase.Dirs.AttachmentsFolder + file.Substring(file.LastIndexOf("/"));
                    IOFuncs.CopyFileSafe(file, newFile, true);
                }
                else
                {
                    newFile = TSetupBase.Dirs.AttachmentsFolder + file.Substring(file.LastIndexOf("/")) + ".zip";
                    TCompressing.Zip(file, newFile);
                }
                fileNames[i] = newFile;
            }
            return fileNames;
        }

        /// <summary>
        /// Top-level zip files are added first, then every file directly inside each matching
        /// folder. Subfolders are not searched.
        /// </summary>
        private List<string> GetFilesToSend(DateTime date)
        {
            List<string> filesToSend = new List<string>();

            string sLogDate = GetSelectedDayString(date);

            //first add any zip files
            foreach (string file in System.IO.Directory.GetFiles(TSetupBase.Dirs.LogFolder))
            {
                // The name is taken after the last backslash. In a path with no backslash,
                // LastIndexOf returns -1, so the whole path, folder part included, is searched for
                // the day string. The extension must be zip, in any case, after the last dot.
                if (file.Substring(file.LastIndexOf("\\")+1).ToLower().Contains(sLogDate) && file.Substring(file.LastIndexOf(".")+1).ToLower() == "zip")
                    filesToSend.Add(file);
            }

            //then add content of folders
            foreach (string folder in System.IO.Directory.GetDirectories(TSetupBase.Dirs.LogFolder))
            {
                // The same backslash rule applies, so without one the whole folder path is checked
                // for the day string.
                if (folder.Substring(folder.LastIndexOf("\\")+1).ToLower().Contains(sLogDate))
                {
                    foreach (string file in System.IO.Directory.GetFiles(folder))
                    {
                        filesToSend.Add(file);
                    }
                }
            }

            return filesToSend;
        }

        /// <summary>
        /// Builds yyyyMMdd by zero-padding month and day to two digits. For example, month 3 and
        /// day 7 follow the year as 03 and 07.
        /// </summary>
        private string GetSelectedDayString(DateTime date)
        {
            string syear = date.Year.ToString();
            string smonth = date.Month.ToString();
            string sLogDate = syear + (smonth.Length == 1 ? "0": "") +  smonth;

            string sday = date.Day.ToString();
            sLogDate += (sday.Length == 1 ? "0" : "") + sday;

            return sLogDate;
        }

        public static List<DateTime> GetDatesForWhichLogExists()
        {
            List<DateTime> dates = new List<DateTime>();

            int iYear, iMonth, iDay;
            foreach (string folder in System.IO.Directory.GetDirectories(TSetupBase.Dirs.LogFolder))
            {
                try
                {
                    // Only folders whose name after the last slash has exactly eight characters
                    // are read, as a four-digit year, a two-digit month and a two-digit day.
                    string logDate = folder.Substring(folder.LastIndexOf("/") + 1);
                    if (logDate.Length == 8)
                    {
                        iYear = TConverting.ToInt(logDate.Substring(0, 4));
                        iMonth = TConverting.ToInt(logDate.Substring(4, 2));
                        iDay = TConverting.ToInt(logDate.Substring(6, 2));
                        // Any exception while parsing or building the date skips that folder.
                        // Duplicate dates are dropped, and the list is sorted in ascending order.
                        DateTime date = new DateTime(iYear, iMonth, iDay);
                        if (!dates.Contains(date))
                        {
                            dates.Add(date);
                        }
                    }
                }
                catch
                { }
            }

            dates.Sort();

            return dates;
        }
    }

    public static class AdminCodeChecker
    {
        /// <summary>
        /// Checks against the current time given by TConverting.
        /// </summary>
        public static bool IsAdminCodeValid(string enteredAdminCode)
        {
            return IsAdminCodeValid(enteredAdminCode, TConverting.GetCurrentDT());
        }

        public static bool IsAdminCodeValid(string enteredAdminCode, DateTime dtForCode)
        {
            // The static key puts the lowercased first and last letters of today's month name, in
            // the current culture, around a fixed text. For example, March gives m before it and h
            // after it. dtForCode affects only the dynamic key.
            string fullMonth = DateTime.Today.ToString("MMMM");
            string statickey = fullMonth[0].ToString().ToLower() + "ADMIN_KEY_PLACEHOLDER" + fullMonth[fullMonth.Length - 1].ToString().ToLower();
            string dynamicKey = BaseHttpFuncs.GetAdminCode(dtForCode);

            // Either key is accepted, and the match is exact and case-sensitive.
            if (statickey == enteredAdminCode || dynamicKey == enteredAdminCode)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    public static class ResetCompanyDBs
    {
        /// <summary>
        /// Attempts egt all databases from the file server and overwrite the those on the device.
        /// </summary>
        public static bool ResetCompanyDatabases(out string feedBack)
        {
            // Company database file IDs are refreshed from the server first. If that fails, no
            // database is reset.
            if (!TSetupBase.Database.CompanyDatabases.GetCompanyDatabaseFileIDs())
            {
                feedBack = "Could not check company databases with the server";
                return false;
            }

            Dictionary<string, int> dbList = TSetupBase.Database.CompanyDatabases.GetListOfCompanyDatabaseNamesAndIDsFromSystemDB();
            bool success = true;
            // An empty list counts as a failure and gets its own message.
            if (dbList.Count == 0)
            {
                feedBack = "There are no company databases to reset.";
                return false;
            }

            MobileCommunicationStatusData serverData;
            List<string> errors = new List<string>();
            // Every database is attempted even after a failure. success turns false at the first
            // failure and stays false.
            foreach (var kvp in dbList)
            {
                bool compDBSuccess = ResetCompanyDatabase(kvp.Key, kvp.Value, out serverData);
                if (!compDBSuccess)
                {
                    // Each distinct failure is recorded once, as the response status name, or as
                    // null when no server data came back.
                    string errorInList = serverData == null ? "null" : serverData.ResponseStatus.ToString();
                    if (!errors.Contains(errorInList))
                    {
                        errors.Add(errorInList);
                    }
                }

                if (success)
                {
                    success = compDBSuccess;
                }
            }

            if (!success)
            {
                string errorResponse = "";
                int errorCounter = -1;
                // Errors are joined as bracketed items separated by a comma and a space. For
                // example, errors A and B give [A], [B].
                foreach (string error in errors)
                {
                    errorCounter++;
                    errorResponse = errorResponse + "[" + error + "]";
                    if (errorCounter < errors.Count - 1)
                    {
                        errorResponse += ", ";
                    }
                }

                feedBack = "Could not reset the company dbs due to these problems: " + errorResponse;
                Aldator.Common.Log.WriteLog("The company databases were not able to be reset at this time. Errors: " + errorResponse, ELogType.SYSTEM);
            }
            else
            {
                feedBack = "The company databases were reset successfully.";
                Aldator.Common.Log.WriteLog("The company databases were reset successfully.", ELogType.SYSTEM);
            }

            return success;
        }

        public static bool ResetCompanyDatabase(string dbName, int fileId, out MobileCommunicationStatusData serverData)
        {
            // serverData stays null unless GetDatabaseFile sets it, so callers must check for null
            // on failure.
            serverData = null;
            try
            {
                string tempFile = TSetupBase.Dirs.TemporaryFolder;
                // A trailing slash is added when missing, so the file name joins onto the folder
                // path.
                if (tempFile.Substring(tempFile.Length - 1) != "/")
                {
                    tempFile += "/";
                }
                tempFile = tempFile + dbName + ".db";

                //Check whether the database name exists as file in the temporary folder on the device.
                if (File.Exists(tempFile))
                {
                    // Any leftover temporary file with the same name is removed before
                    // downloading.
                    File.Delete(tempFile);
                }

                //Gets the specified database from the file server and writes it to a local folder.
                if (TDatabasesBase.GetDatabaseFile(fileId, tempFile, dbName, true, out serverData))
                {
                    // The connection is closed before the local file is deleted and replaced. The
                    // move happens only after the download has succeeded.
                    DatabaseSQLite.DisconnectFromDB(dbName);

                    string localDBPath = TSetupBase.Database.GetDatabasePath(dbName);
                    if (File.Exists(localDBPath))
                    {
                        File.Delete(localDBPath);
                    }
                    File.Move(tempFile,localDBPath);
                    return true;
                }
                else
                {
                    Aldator.Common.Log.WriteLog("Unable to reset company database [" + dbName + "].", ELogType.SYSTEM);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the file operations or the download raises an alert and a log
                // entry, and the method returns false.
                AlertHandler.SendAlert(5287, "An error occurred when resetting company database " + dbName, ex, 10);
                Aldator.Common.Log.WriteLog("Unable to reset company database " + dbName + ". The following exception occurred: " + System.Environment.NewLine + ex.Message, ELogType.SYSTEM);
                return false;
            }
        }
    }
}
