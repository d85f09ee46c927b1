/*
 * Manages the local SQLite databases of the application: the system database, which is downloaded
 * from the server and then upgraded in place, and the company databases it lists. TSystemDatabase
 * fetches a file id from the server, downloads the file, checks its tables against the table
 * descriptions, and applies numbered TVersionUpdater steps. Each step is recorded in
 * databaseversions until SYSTEM_DATABASE_VERSION is reached. TCompanyDatabases reads the
 * companydbs table of the system database, downloads any file not marked as downloaded, and checks
 * each file on disk. Static helpers send a database file to the server, download one by file id,
 * and prune old rows. Most SQL goes through DatabaseSQLite using connection strings built from a
 * database name, so callers disconnect a database before its file is copied, replaced or deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Data;
using Aldator.Common;
using Aldator.Common.Exceptions;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common.ServerCommunication;
using System.Text;

namespace Aldator.Connect.Common
{
	/// <summary>
	/// Entry point for database work. It holds one lazily created TSystemDatabase and one
	/// TCompanyDatabases, and static helpers for moving database files to and from the server. The
	/// shown code reaches the instance members through TSetupBase.Database, so there is normally
	/// one shared instance.
	/// </summary>
	public class TDatabasesBase
	{
        private enum EDataTables
		{
			availability,
			availabilitytype,
            companydbs,
            context,
			diarynote,
			filequeue,
			job,
			jobalert,
			jobperiod,
			message,
			queue,
			reasons,
			setting,
			sysdir,
			template,
			user,
			usersskillsets,
		}

        public enum ESetupPartResult
        {
            Error,
            OK,
            UnableServerConnect,
            ServerError
        }

        /// <summary>
        /// Backing field for SystemDatabase. It stays null until first read, so the system database
        /// path is only worked out when something first asks for it.
        /// </summary>
        private TSystemDatabase m_SystemDatabase;
        /// <summary>
        /// Created on first access. The TSystemDatabase constructor reads
        /// TSetupBase.Dirs.DatabasesFolder at that moment, so a later change to that folder does
        /// not move the cached SystemDatabaseFile path.
        /// </summary>
        public TSystemDatabase SystemDatabase
        {
            get
            {
                if (m_SystemDatabase == null)
                {
                    m_SystemDatabase = new TSystemDatabase();
                }
                return m_SystemDatabase;
            }
        }

        private TCompanyDatabases m_CompanyDatabases;
        /// <summary>
        /// Created on first access and reused afterwards. TCompanyDatabases keeps no per-instance
        /// state beyond what it reads from the system database, so sharing one instance has no side
        /// effects.
        /// </summary>
        public TCompanyDatabases CompanyDatabases
        {
            get
            {
                if (m_CompanyDatabases == null)
                {
                    m_CompanyDatabases = new TCompanyDatabases();
                }
                return m_CompanyDatabases;
            }
        }

        /// <summary>
        /// Copies a database file into the send folder and either queues it for the next
        /// synchronisation or uploads it at once, depending on sendNow. It returns a user-facing
        /// message, and wasSuccessful is cleared when the file is missing or an immediate upload
        /// gets no file id. Exceptions are not caught here; they reach the caller after
        /// Processing.Complete has run.
        /// </summary>
        public static string SendDatabaseToServer(string aDatabaseName, bool sendNow, bool sendAlert, out bool wasSuccessful)
        {
            string result = "";
            wasSuccessful = true;
            try
            {
                // Starts a progress session that the finally block closes with
                // Processing.Complete. The early return for a missing file is inside the try
                // block, so the session is closed on that path too.
                Aldator.Common.Processing.Setup(3);
                Processing.Update("Sending database [" + aDatabaseName + "] to the server.", ELogType.delphi);
                // The path comes from the shared TDatabasesBase instance and has the form
                // DatabasesFolder + FileSep + name + ".db".
                string tempFileName = TSetupBase.Database.GetDatabasePath(aDatabaseName);
                if (!File.Exists(tempFileName))
                {
                    wasSuccessful = false;
                    Aldator.Common.Log.WriteLog("Could not send database [" + aDatabaseName + "] to the server as it does not exist", ELogType.delphi);
                    return "Could not send database [" + aDatabaseName + "] to the server as it does not exist";
                }
                // Closes the cached connection before the file is copied, so the copy is taken
                // from a file that no open connection is still holding or writing to.
                DatabaseSQLite.DisconnectFromDB(aDatabaseName);
                // write file to file to send folder
                string sent = TSetupBase.Dirs.FileToSendFolder + "/" + aDatabaseName + ".db";
                // Guards the search for a free file name in the send folder. The first candidate
                // is the plain database name. Each collision makes a new GUID-prefixed name.
                int infiniteLoopCounter = 0;
                while (File.Exists(sent))
                {
                    Guid uniqueFileName = Guid.NewGuid();
                    sent = TSetupBase.Dirs.FileToSendFolder + "/" + uniqueFileName.ToString() + "_" + aDatabaseName + ".db";
                    // The post-increment compares the old count. Passes compare 0, 1, … 1000
                    // without throwing, and the exception comes on the 1002nd pass, after more
                    // than a thousand GUID names have collided.
                    if (infiniteLoopCounter++ > 1000)
                    {
                        throw new Exception("Infinite loop (while) in SendDatabaseToServer, guid=[" + uniqueFileName.ToString() + "]");
                    }
                }
                // Overwrite is false. The loop above only leaves once the chosen name did not
                // exist, so an existing queued file is never replaced. An IOException can still
                // occur if the name is taken between the check and the copy.
                File.Copy(tempFileName, sent, false);
                // send file
                if (!sendNow)
                {
                    // Queues the copied file rather than the live database, so later writes to the
                    // database do not change what is sent. The file stays in the send folder until
                    // the queue processes it.
                    BaseHttpFuncs.AddMessageToDBFileQueue(sent, "database file", true, "", "Send [" + aDatabaseName + "] database.");
                    if (sendAlert)
                    {
                        AlertHandler.SendAlert(5296, "Database [" + aDatabaseName + "] send to the server in file queue, file name: [" + sent + "].");
                    }
                    result = "The database will be sent to the server at the next synchronisation";
                }
                else
                {
                    // Uploads immediately and waits for the result. An empty string is the only
                    // value treated as failure, and any other value is reported back as the
                    // server's file id.
                    string fileUploadID = BaseHttpFuncs.SendFileToTheServerNow(sent, false);
                    if (fileUploadID == "")
                    {
                        wasSuccessful = false;
                        Log.WriteLog("Sending the database " + aDatabaseName + " with temp filename " + sent + " to the server failed", ELogType.error);
                        result = "Sending the database " + aDatabaseName + " to the server failed";
                    }
                    else
                    {
                        Log.WriteLog("The database " + aDatabaseName + " was sent to the server, the server returned file id of " + fileUploadID, ELogType.error);
                        result = "The database " + aDatabaseName + " was sent to the server, file id = " + fileUploadID;
                        if (sendAlert)
                        {
                            AlertHandler.SendAlert(AlertLevel.Lev3, 5297, "Database [" + aDatabaseName + "] send to the server now, file id: [" + fileUploadID + "].", "", 10, 0, false, true);
                        }
                    }
                }
            }
            finally
            {
                Processing.Complete();
            }
            return result;
        }

        /// <summary>
        /// Downloads a database file by server file id into aFileLocation. It can first wait for a
        /// running synchronisation. It returns true only when a download was attempted and its
        /// status is Successful. A file id of zero or less does nothing and returns false, with
        /// serverData left null.
        /// </summary>
        public static bool GetDatabaseFile(int aFileID, string aFileLocation, string aDatabaseName, bool waitForPrecedingCommToFinish, out MobileCommunicationStatusData serverData)
        {
            serverData = null;
            if (aFileID > 0)
            {
                Processing.Update("Requesting database " + aDatabaseName + ".", ELogType.ExtendedInfo);
                // Removes any old file at the target first, so a stale copy left there cannot be
                // mistaken for a fresh download by callers that check File.Exists.
                if (File.Exists(aFileLocation))
                {
                    IOFuncs.DeleteFileSafe(aFileLocation);
                }
                bool okToDownload = true;
                {
                    // Only waits when the caller asks, a sync thread object exists and a
                    // synchronisation is flagged as running. Otherwise okToDownload stays true and
                    // the download starts at once.
                    if (waitForPrecedingCommToFinish && BaseHttpFuncs.SyncThread != null && BaseHttpFuncs.ServerSynchroniseInProgress)
                    {
                        //== wait for synchronisation thread to finish, bump up its priority so that it gets all the CPU time
                        BaseHttpFuncs.SyncThread.Priority = System.Threading.ThreadPriority.Highest;
                        // Thread.Join with an int waits at most that many milliseconds, here 15
                        // seconds, and returns false on timeout. In that case the download is
                        // skipped, serverData stays null and the method returns false.
                        okToDownload = BaseHttpFuncs.SyncThread.Join(15000);
                    }
                }
                if (okToDownload)
                {
                    serverData = BaseHttpFuncs.DownloadFile(aFileID, aFileLocation, false, false);
                    if (serverData != null)
                    {
                        Log.WriteLog("After trying to download database file [" + aDatabaseName + "] the comm result [" + serverData.ResponseStatus.ToString() + "] was returned.", ELogType.delphi);
                    }
                }
            }
            // A null serverData means no download happened, either because of a bad id or the join
            // timeout. Any status other than Successful also counts as failure.
            return (serverData != null) && serverData.ResponseStatus == CommunicationStatus.Successful;
        }

        /// <summary>
        /// Download with no waiting and no result. Callers find out whether it worked by checking
        /// whether the file now exists, which is why the old file is deleted first.
        /// DownloadMissingCompanyDBs relies on this.
        /// </summary>
        public static void GetDatabaseFile(int aFileID, string aFileLocation, string aDatabaseName)
        {
            if (aFileID > 0)
            {
                Processing.Update("Requesting database " + aDatabaseName + ".", ELogType.ExtendedInfo);
                if (File.Exists(aFileLocation))
                {
                    IOFuncs.DeleteFileSafe(aFileLocation);
                }
                BaseHttpFuncs.DownloadFile(aFileID, aFileLocation, false, false);
            }
        }

        /// <summary>
        /// Runs the table's CREATE statement only when a table of that name is not already in the
        /// database. Existing tables are left untouched, even if their columns differ from the
        /// description, so schema changes have to come from version updaters.
        /// </summary>
        private static void CreateDataTable(string aDataBase, TDataTableDescription aDataTable)
        {
            if (DatabaseSQLite.CheckTableExists(DatabaseSQLite.DBConnString(aDataBase), aDataTable.Name))
            {
                Log.WriteLog("Checked data table: [" + aDataTable.Name + "] already exists, creating skipped", ELogType.delphi);
                return;
            }
            Log.WriteLog("Checked data table: [" + aDataTable.Name + "] DOESN'T exist, about to create", ELogType.delphi);
            DatabaseSQLite.ExecuteNonQuery(DatabaseSQLite.DBConnString(aDataBase), aDataTable.SQL);
        }

        /// <summary>
        /// Builds the path of a database file from its name. For example, "connect" gives
        /// DatabasesFolder + FileSep + "connect.db". TSystemDatabase builds its own file path in
        /// the same way.
        /// </summary>
        public string GetDatabasePath(string aDatabaseName)
        {
            return TSetupBase.Dirs.DatabasesFolder + TDirectoriesBase.FileSep + aDatabaseName + ".db";
        }

        /// <summary>
        /// Checks that every described table exists and returns false at the first missing one. The
        /// finally block closes all open connections whether the check passes, fails or throws.
        /// </summary>
        private static bool VerifyDataTables(TDataTableDescriptionList aDataTables)
        {
            try
            {
                foreach (TDataTableDescription dataTable in aDataTables)
                {
                    if (!VerifyDataTable(dataTable, aDataTables.DataBaseName))
                    {
                        return false;
                    }
                }
            }
            finally
            {
                DatabaseSQLite.DisconnectFromDBs();
            }
            return true;
        }

        /// <summary>
        /// Only checks that a table of that name exists; columns are not compared.
        /// </summary>
        private static bool VerifyDataTable(TDataTableDescription aTable, string aDataBase)
        {
            return DatabaseSQLite.CheckTableExists(DatabaseSQLite.DBConnString(aDataBase), aTable.Name);
        }

        /// <summary>
        /// Checks that the system database file exists, is not empty and can be opened, then brings
        /// its schema up to date. VerifySystemDatabaseVersion runs any pending version updaters, so
        /// this call can change the database. It returns false when any step fails or the version
        /// is still behind afterwards.
        /// </summary>
        public bool VerifySystemDatabase()
        {
            if (!VerifyDatabase(SystemDatabase.SystemDatabaseName, SystemDatabase.SystemDatabaseFile))
            {
                return false;
            }
            if (!SystemDatabase.VerifySystemDatabaseVersion())
            {
                Log.WriteLog("System database is in NOT up to date", ELogType.ExtendedInfo);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks the file first, so no connection attempt is made for a missing or zero-length
        /// file. Both checks only log their outcome; neither throws for a bad file.
        /// </summary>
        public bool VerifyDatabase(string aDatabaseName, string aDatabaseFILE)
        {
            if (!VerifyDatabaseFile(aDatabaseName, aDatabaseFILE))
            {
                return false;
            }
            if (!VerifyDatabaseConnection(aDatabaseName, aDatabaseFILE))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fails for a missing file and for a file of length zero. Any other size passes, so a
        /// truncated but non-empty file is left for the connection check to catch.
        /// </summary>
        private bool VerifyDatabaseFile(string aDataBaseNAME, string aDataBaseFILE)
        {
            if (!File.Exists(aDataBaseFILE))
            {
                Log.WriteLog("[" + aDataBaseNAME + "] database in file [" + aDataBaseFILE + "] DOESN'T exist", ELogType.ExtendedInfo);
                return false;
            }
            Log.WriteLog("[" + aDataBaseNAME + "] database in file [" + aDataBaseFILE + "] exists", ELogType.ExtendedInfo);
            FileInfo fileInfo = new FileInfo(aDataBaseFILE);
            if (fileInfo.Length == 0)
            {
                Log.WriteLog("Database files [" + aDataBaseFILE + "] is empty", ELogType.ExtendedInfo);
                return false;
            }
            // Size is logged in kilobytes as a double, so for example 2560 bytes is logged as 2.5
            // kB.
            Log.WriteLog("Database file [" + aDataBaseFILE + "] length is " + (fileInfo.Length / 1024d).ToString() + " kB", ELogType.ExtendedInfo);
            return true;
        }

        /// <summary>
        /// The connection string is built from the database name alone. The file argument is only
        /// used in the log text.
        /// </summary>
        private bool VerifyDatabaseConnection(string aDataBaseNAME, string aDataBaseFILE)
        {
            if (DatabaseSQLite.CheckConnection(DatabaseSQLite.DBConnString(aDataBaseNAME)))
            {
                Log.WriteLog("Connection to database [" + aDataBaseNAME + "] in file [" + aDataBaseFILE + "] established", ELogType.ExtendedInfo);
                return true;
            }
            Log.WriteLog("Connection to database [" + aDataBaseNAME + "] in file [" + aDataBaseFILE + "] NOT established", ELogType.ExtendedInfo);
            return false;
        }

        /// <summary>
        /// Deletes old rows from tables of the system database, using one cutoff date based on the
        /// JobDataStorageDuration setting.
        /// </summary>
        public static class CleanDatabase
        {
            public static void CleanAll()
            {
                try
                {
                    // Reads the retention in days, with 14 as the default when the setting is
                    // absent.
                    int numberOfDaysToStore = Settings.GetSettings("CleanAll").GetSettingValueInt("JobDataStorageDuration", 14);
                    // Values outside 14..100 fall back to 14. For example, 7 becomes 14, 200
                    // becomes 14, and 30 stays 30.
                    if (numberOfDaysToStore > 100 || numberOfDaysToStore < 14)
                    {
                        numberOfDaysToStore = 14; // default data retention limit for entire db
                    }
                    // Cutoff is now minus the retention. With 30 days, rows dated more than 30
                    // days before the current time are removed.
                    DateTime dtOldEnough = TConverting.GetCurrentDT().AddDays(-numberOfDaysToStore);

                    // Each clean-up step runs in order. CleanTable has no try of its own, so if
                    // jobalerts fails, the catch below is reached and diarynotes is not cleaned in
                    // that run.
                    CleanAvailability(dtOldEnough);
                    CleanTable("jobalerts", dtOldEnough, "alertDT");
                    CleanTable("diarynotes", dtOldEnough, "diarydate");
                }
                catch (Exception ex)
                {
                    AlertHandler.SendAlert(3622, "General error during cleaning database at first time run", ex);
                }
            }

            /// <summary>
            /// Removes availability rows that ended before the cutoff. The extra fromdt condition
            /// keeps rows that start on or before a fixed early date built in code, however old
            /// their end date. Errors are alerted and swallowed, so CleanAll moves on to the other
            /// tables.
            /// </summary>
            private static void CleanAvailability(DateTime dtOldEnough)
            {
                try
                {
                    // Dates are compared as text in the fixed-width form yyyy-MM-dd HH:mm:ss,
                    // where text order matches time order. Stored values must use the same form
                    // for the comparison to hold.
                    string sql = ""
                    + "DELETE FROM availability"
                    + " WHERE todt < '" + dtOldEnough.ToString("yyyy-MM-dd HH:mm:ss") + "'"
                    + " AND fromdt > '" + new DateTime(2000, 1, 2).ToString("yyyy-MM-dd HH:mm:ss") + "';";

                    DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
                }
                catch (Exception ex)
                {
                    AlertHandler.SendAlert(6208, "A problem occurred cleaning the availability", ex, 2);
                }
            }

            /// <summary>
            /// Generic clean-up: deletes every row of aTableName whose aDateFieldName is earlier
            /// than the boundary, compared as yyyy-MM-dd HH:mm:ss text. The table and field names
            /// are passed through Sanitize because they are spliced into the SQL. Exceptions
            /// propagate to the caller.
            /// </summary>
            private static void CleanTable(string aTableName, DateTime aTimeBoundary, string aDateFieldName)
            {
                string sql = "DELETE FROM " + DatabaseSQLite.Sanitize(aTableName)
                    + " WHERE " + DatabaseSQLite.Sanitize(aDateFieldName) + " < '" + aTimeBoundary.ToString("yyyy-MM-dd HH:mm:ss") + "';";
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
            }
        }
        
        /// <summary>
        /// Company databases listed in the companydbs table of the system database. It fetches
        /// their file ids from the server, downloads the missing files, and answers presence
        /// checks. The downloaded state lives in companydbs.downloaded and in a sysdir flag, not in
        /// this object.
        /// </summary>
        public class TCompanyDatabases
        {
            /// <summary>
            /// Sysdir key holding "Y" or "N", which records whether the company database ids have
            /// been fetched since the sysdir was reset.
            /// </summary>
            public const string HAVE_COMPANYDBIDS_BEEN_DOWNLOADED_AFTER_RESET_SYSDIR_NAME = "setup.databases.companydbidsdownloaded";

            /// <summary>
            /// One row of companydbs: the server file id, the database name and whether its file
            /// has been downloaded. It can be built from a DataRow or from explicit values, and it
            /// writes only the downloaded flag back.
            /// </summary>
            public class TCompanyDatatableDescription
            {
                private bool m_Downloaded;
                public int FileID { get; set; }

                public string DataBaseName { get; set; }

                public bool Downloaded
                {
                    get
                    {
                        return m_Downloaded;
                    }
                    set
                    {
                        m_Downloaded = value;
                    }
                }

                public TCompanyDatatableDescription(int aFileID, string aDataBaseName)
                {
                    FileID = aFileID;
                    DataBaseName = aDataBaseName;
                }

                public TCompanyDatatableDescription(DataRow aDataRow)
                {
                    LoadFromRow(aDataRow);
                }

                /// <summary>
                /// Missing or unreadable fields fall back to 0, an empty name and not downloaded,
                /// so a bad row still loads.
                /// </summary>
                public void LoadFromRow(DataRow aDataRow)
                {
                    FileID = DatabaseSQLite.LoadIntegerFromField(aDataRow, "fileid", 0);
                    DataBaseName = DatabaseSQLite.LoadStringFromField(aDataRow, "dbname", "");
                    Downloaded = DatabaseSQLite.LoadBoolFromField(aDataRow, "downloaded", false);
                }

                /// <summary>
                /// Updates downloaded for the row matching both fileid and dbname. If no row
                /// matches, nothing changes and no error is raised. Exceptions are alerted at level
                /// 2 and swallowed, so callers cannot tell whether the flag was saved.
                /// </summary>
                public void SaveToDB()
                {
                    try
                    {
                        // All three values are placed inside quotes after Sanitize.
                        string sql = "UPDATE companydbs SET downloaded='{0}' WHERE fileid='{1}' AND dbname='{2}'";
                        sql = string.Format(sql
                            , DatabaseSQLite.Sanitize(Downloaded)
                            , DatabaseSQLite.Sanitize(FileID)
                            , DatabaseSQLite.Sanitize(DataBaseName)
                        );
                        DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
                    }
                    catch (Exception ex)
                    {
                        AlertHandler.SendAlert(5872, "Error saving data table description", ex, 2);
                    }
                }
            }

            public class TCompanyDatatableDescriptionList : List<TCompanyDatatableDescription>
            {
            }

            /// <summary>
            /// Returns the companydbs rows whose file still has to be downloaded. An empty list
            /// means nothing is pending or the query returned no table. Null means the query threw,
            /// and callers treat that as failure.
            /// </summary>
            public static TCompanyDatatableDescriptionList GetNotDownloadedCompanyDatabases()
            {
                TCompanyDatatableDescriptionList aList = new TCompanyDatatableDescriptionList();
                try
                {
                    // Any downloaded value other than 'Y' counts as pending, including the column
                    // default 'N'.
                    string sql = string.Format("SELECT fileid,dbname,downloaded FROM companydbs WHERE downloaded <> 'Y'");
                    DataTable table = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);

                    if (table != null)
                    {
                        foreach (DataRow row in table.Rows)
                        {
                            TCompanyDatatableDescription description = new TCompanyDatatableDescription(row);
                            aList.Add(description);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog(ex);
                    aList = null;
                }
                return aList;
            }

            /// <summary>
            /// Set once the sysdir value has been read, so
            /// HaveCompanyDBsBeenDownloadedAfterSysdirReset hits the sysdir at most once per
            /// process unless the setter is used in between.
            /// </summary>
            private static bool m_companyDBsBeenDownloadedWorkedOut;
            /// <summary>
            /// Cached copy of the sysdir flag. SetHaveCompanyDBsBeenDownloadedAfterSysdirReset
            /// updates it directly.
            /// </summary>
            private static bool m_companyDBsBeenDownloaded;

            /// <summary>
            /// Fixed name of the "connect" database, used to build its connection string and file
            /// name like any other database.
            /// </summary>
            public string ConnectDatabaseName
            {
                get
                {
                    return "connect";
                }
            }

            public string ConnectConnectionString
            {
                get
                {
                    return DatabaseSQLite.DBConnString(ConnectDatabaseName);
                }
            }

            /// <summary>
            /// Company databases are addressed by name only; the connection string comes from the
            /// same DatabaseSQLite builder as the system database.
            /// </summary>
            public string CompanyDBConnectionString(string aDBName)
            {
                return DatabaseSQLite.DBConnString(aDBName);
            }

            /// <summary>
            /// Reads the sysdir flag once and caches it. A missing key defaults to "Y", so a sysdir
            /// without this entry counts as already downloaded.
            /// </summary>
            public static bool HaveCompanyDBsBeenDownloadedAfterSysdirReset()
            {
                if (!m_companyDBsBeenDownloadedWorkedOut)
                {
                    m_companyDBsBeenDownloaded = TConverting.ToBoolean(SysDirManager.GetSysDirValue(HAVE_COMPANYDBIDS_BEEN_DOWNLOADED_AFTER_RESET_SYSDIR_NAME, "Y"));
                    m_companyDBsBeenDownloadedWorkedOut = true;
                }
                return m_companyDBsBeenDownloaded;
            }

            /// <summary>
            /// Writes the persisted value and the cache together.
            /// m_companyDBsBeenDownloadedWorkedOut is not set here, so a later first read reloads
            /// the value just saved, which gives the same result.
            /// </summary>
            public static void SetHaveCompanyDBsBeenDownloadedAfterSysdirReset(bool val)
            {
                SysDirManager.SaveSysdirValue(HAVE_COMPANYDBIDS_BEEN_DOWNLOADED_AFTER_RESET_SYSDIR_NAME, val ? "Y" : "N");
                m_companyDBsBeenDownloaded = val;
            }


            /// <summary>
            /// Asks the server for the company database file ids with a DATABASE/FILE/CUSTOM/ALL
            /// connect document. It returns true when the matching reply says ok, or, failing that,
            /// when the sysdir flag already says the ids were fetched earlier. Apart from its
            /// result type, the reply is not read here.
            /// </summary>
            public bool GetCompanyDatabaseFileIDs()
            {
                try
                {
                    // A static switch that suppresses server error messages for every request
                    // while it is set. The finally block clears it again even if the send throws.
                    ServerResponseData.ServerResponseItem.HideServerErrorMessages = true;

                    ServerResponseData connectReplyData = BaseHttpFuncs.SendConnectDocumentNow("DATABASE", "FILE", "CUSTOM", "ALL", "", "");

                    // Picks the reply that answers the command just sent. Null means no such reply
                    // came back, and the method then relies on the stored flag.
                    var replyMessage = connectReplyData.GetConnectReplyMatchingSentCommandList();

                    if (replyMessage != null)
                    {
                        if (replyMessage.CHeader.ResultType == ConnectMessageHeader.EResultType.ok)
                        {
                            // Records success in the sysdir flag so that a later offline or failed
                            // call still returns true through the fallback below.
                            SetHaveCompanyDBsBeenDownloadedAfterSysdirReset(true);
                            return true;
                        }
                        else
                        {
                            var result = replyMessage.CHeader.Result;
                        }
                    }
                    var responseString = connectReplyData.ResponseData.ResponseStatus.ToString();
                    // Fallback for an error reply or no reply: earlier success is enough. After a
                    // sysdir reset, when the stored value is "N", the method returns false until a
                    // fresh request succeeds.
                    if (HaveCompanyDBsBeenDownloadedAfterSysdirReset())
                    {
                        return true;
                    }

                    return false;
                }
                finally
                {
                    ServerResponseData.ServerResponseItem.HideServerErrorMessages = false;
                }
            }

            /// <summary>
            /// Downloads every company database not yet marked as downloaded, one at a time, and
            /// verifies each file. It returns false when the pending list cannot be read, or as
            /// soon as one database fails verification. In that case the remaining databases in the
            /// list are not processed.
            /// </summary>
            public bool DownloadMissingCompanyDBs()
            {
                var dbsToDownload = GetNotDownloadedCompanyDatabases();
                int maxNumberOfTriesForDownload = 5;

                // Null means the companydbs query threw. An empty list skips the loop and returns
                // true.
                if (dbsToDownload == null)
                {
                    return false;
                }

                foreach (TCompanyDatatableDescription description in dbsToDownload)
                {
                    int numberOfTriesForDownload = 0;
                    // The download goes to a .tmp file next to the real database, so a
                    // half-finished download never replaces the working file. The temp path is
                    // registered in FilesToDelete, so a leftover file gets removed later.
                    string dest = TSetupBase.Database.GetDatabasePath(description.DataBaseName);
                    string destTemp = dest + ".tmp";
                    TSetupBase.Files.FilesToDelete.Add(new TFilesBase.TFileToDelete(destTemp));

                    // Closes any open connection to this database before its file is replaced by
                    // the copy below.
                    DatabaseSQLite.DisconnectFromDB(description.DataBaseName);

                    // Retry loop. It leaves when the temp file appears or when the attempt counter
                    // passes maxNumberOfTriesForDownload. Because the check is "greater than", the
                    // counter reaches 6 before the loop gives up.
                    while (true)
                    {
                        numberOfTriesForDownload++;

                        Log.WriteLog("Attempting to download company db [" + description.DataBaseName + "], attempt [" + numberOfTriesForDownload.ToString() + "]", ELogType.delphi);
                        try
                        {
                            // File id and name come from the companydbs row. A non-positive file
                            // id makes GetDatabaseFile do nothing, so each attempt fails until the
                            // limit is hit.
                            TDatabasesBase.GetDatabaseFile(description.FileID, destTemp, description.DataBaseName);
                            // The file existing is the only success test here; its content is
                            // checked afterwards by VerifyDatabase.
                            if (File.Exists(destTemp))
                            {
                                // Order matters: the flag is set in memory, the temp file is
                                // copied over the real file and then deleted, and only then is the
                                // flag saved to companydbs. An exception before SaveToDB leaves
                                // the row pending, so it is retried on a later run.
                                description.Downloaded = true;
                                IOFuncs.CopyFileSafe(destTemp, dest, true);
                                IOFuncs.DeleteFileSafe(destTemp);
                                description.SaveToDB();
                                break;
                            }
                            Log.WriteLog("Attempt [" + numberOfTriesForDownload.ToString() + "] to download system db failed", ELogType.warning);
                            if (numberOfTriesForDownload > maxNumberOfTriesForDownload)
                            {
                                MessageBox.Show("Could not download company db [" + description.DataBaseName + "] after 3 attempts", "Company DB Error");
                                break;
                            }


                        }
                        catch (Exception ex)
                        {
                            Log.WriteErrorLog(ex);
                            if (numberOfTriesForDownload > maxNumberOfTriesForDownload)
                            {
                                MessageBox.Show("Could not download company db [" + description.DataBaseName + "] after 3 attempts", "Company DB Error");
                                break;
                            }
                        }
                    }

                    // Runs even after the retries have given up. The file at dest is then either
                    // missing or an older copy, and it must still pass the existence, size and
                    // connection checks. On failure the file is deleted so it is not used.
                    if (!TSetupBase.Database.VerifyDatabase(description.DataBaseName, dest))
                    {
                        IOFuncs.DeleteFileSafe(dest);
                        MessageBox.Show("Error during verifying company databases", "Error");
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// True when companydbs has at least one row. Query errors are alerted and treated as
            /// present, so a broken system database does not look like one with no company
            /// databases.
            /// </summary>
            public bool AreCompanyDBsPresent()
            {
                try
                {
                    string sql = "select count(*) from companydbs";
                    int value = TConverting.ToInt(DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql).Rows[0][0].ToString());

                    return value > 0;
                }
                catch (Exception ex)
                {
                    AlertHandler.SendAlert(5873, "A problem occurred determining if company dbs are present", ex, 3);
                    return true;
                }
            }

            /// <summary>
            /// Returns every dbname in companydbs, or null when the query throws. An empty table
            /// gives an empty list.
            /// </summary>
            public List<string> GetListOfCompanyDatabaseNamesFromSystemDB()
            {
                List<string> result = null;
                try
                {
                    string sql = "SELECT dbname FROM companydbs";
                    DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);

                    result = new List<string>();
                    foreach (DataRow row in dt.Rows)
                    {
                        result.Add(row["dbname"].ToString());
                    }

                }
                catch (Exception ex)
                {
                    AlertHandler.SendAlert(6305, "An error occurred when getting the list of company db names from the system database", ex, 3);
                }
                return result;
            }

            /// <summary>
            /// Maps dbname to file id. The dictionary is created before the loop, so a failure
            /// partway through, such as a duplicate dbname rejected by Add, is alerted and the
            /// entries added so far are returned. A failure in the query itself returns null.
            /// </summary>
            public Dictionary<string, int> GetListOfCompanyDatabaseNamesAndIDsFromSystemDB()
            {
                Dictionary<string, int> result = null;
                try
                {
                    string sql = "SELECT dbname, fileid FROM companydbs";
                    DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);

                    result = new Dictionary<string, int>();
                    foreach (DataRow row in dt.Rows)
                    {
                        result.Add(row["dbname"].ToString(), TConverting.ToInt(row["fileid"].ToString()));
                    }

                }
                catch (Exception ex)
                {
                    AlertHandler.SendAlert(5874, "An error occurred when getting the list of company db names and ids from the system database", ex, 3);
                }
                return result;
            }

            /// <summary>
            /// Deletes every file directly in the databases folder except the system database file.
            /// This includes company databases, the connect database and any leftover files. A file
            /// that cannot be deleted is logged and skipped. Connections are not closed here, so
            /// open files may fail to delete.
            /// </summary>
            public void DeleteAll()
            {
                string dbFolder = TSetupBase.Dirs.DatabasesFolder;

                if (Directory.Exists(dbFolder))
                {
                    string[] fileList = Directory.GetFiles(dbFolder);

                    foreach (string filename in fileList)
                    {
                        // Exact string comparison of full paths. The system file is only skipped
                        // when Directory.GetFiles returns its path spelled the same way as
                        // SystemDatabaseFile.
                        if (filename == TSetupBase.Database.SystemDatabase.SystemDatabaseFile)
                        {
                            Aldator.Common.Log.WriteLog("Skipping file [" + filename + "] - it is system database",ELogType.delphi);
                            continue;
                        }
                        try
                        {
                            File.Delete(filename);
                        }
                        catch (Exception ex)
                        {
                            Aldator.Common.Log.WriteLog("An error occurred deleting company database [" + filename + "], details: [" + ex.Message + "]",ELogType.delphi);
                        }
                    }
                }
                else
                {
                    Aldator.Common.Log.WriteLog("Database folder [" + dbFolder + "] doesn't exist", ELogType.delphi);
                }

                Aldator.Common.Log.WriteLog("Deleting company databases DONE", ELogType.delphi);
            }

            /// <summary>
            /// Treats a company database as downloaded when its file exists and is at least 10
            /// bytes long. Nothing inside the file is checked, unlike VerifyDatabase, which also
            /// opens a connection.
            /// </summary>
            public bool IsCompanyDBDownloaded(string dbName)
            {
                string path = TSetupBase.Database.GetDatabasePath(dbName);
                if (!System.IO.File.Exists(path))
                {
                    return false;
                }
                System.IO.FileInfo aFileInfo = new System.IO.FileInfo(path);
                if (aFileInfo.Length < 10)//assume definitely not ok to use
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Checks the name against the companydbs entries, not against files on disk. It
            /// depends on GetListOfCompanyDatabaseNamesAndIDsFromSystemDB returning a dictionary.
            /// </summary>
            public bool IsCompanyDBPresent(string dbName)
            {
                var presentDBNames = GetListOfCompanyDatabaseNamesAndIDsFromSystemDB().Keys.ToList();
                return presentDBNames.Contains(dbName);
            }

        }

        /// <summary>
        /// One schema step for the system database: a version number, a list of SQL statements, and
        /// optionally an Action run after them. UpdateSystemDataBase runs each non-blank statement
        /// separately, then the action. Subclasses fill m_SQLs or m_storedProcedure in their
        /// constructors, so their conditions are checked when the updater list is built, against
        /// the database as it is at that moment.
        /// </summary>
        private class TVersionUpdater
        {
            public enum EUpdaterState
            {
                Active,
                Obsolete 
            }

            private EUpdaterState m_State;

            private int m_Version;
            private List<string> m_SQLs;
            /// <summary>
            /// Optional step that runs after the SQL list. It is set by updaters that need more
            /// than fixed statements, such as the column rebuild.
            /// </summary>
            private Action m_storedProcedure;


            /// <summary>
            /// Existence check against the system database only; every updater in this class
            /// targets that database.
            /// </summary>
            public bool CheckIfTableExists(string aTableName)
            {
                return DatabaseSQLite.CheckTableExists(TSetupBase.Database.SystemDatabase.ConnectionString, aTableName);
            }

            /// <summary>
            /// Reads the stored CREATE statement of the table from sqlite_master and looks for the
            /// column name as a case-insensitive substring of that text.
            /// </summary>
            public bool CheckIfColumnExists(string aTableName, string aColumnName)
            {
                string sql = "SELECT sql FROM sqlite_master WHERE tbl_name='" + DatabaseSQLite.Sanitize(aTableName) + "'";

                string table_ddl = DatabaseSQLite.ExecuteScalarString(TSetupBase.Database.SystemDatabase.ConnectionString, sql);

                return table_ddl.ToLower().Contains(aColumnName.ToLower());
            }

            public EUpdaterState State
            {
                get
                {
                    return m_State;
                }
                set
                {
                    m_State = value;
                }
            }

            public int Version
            {
                get
                {
                    return m_Version;
                }
            }

            public List<string> SQLs
            {
                get
                {
                    return m_SQLs;
                }
            }

            public Action StoredProcedure
            {
                get
                {
                    return m_storedProcedure;
                }
            }

            /// <summary>
            /// The constructors taking a string always put exactly one entry in the list.
            /// Subclasses pass "" and then add to or replace the list; the blank entry is skipped
            /// at run time by the Trim check in UpdateSystemDataBase.
            /// </summary>
            public TVersionUpdater(int aVersion, List<string> aSQLs)
            {
                m_Version = aVersion;
                m_SQLs = aSQLs;
                m_State = EUpdaterState.Active;
            }

            public TVersionUpdater(int aVersion, List<string> aSQLs, EUpdaterState aState)
            {
                m_Version = aVersion;
                m_SQLs = aSQLs;
                m_State = aState;
            }

            public TVersionUpdater(int aVersion, string aSQL)
            {
                m_Version = aVersion;
                m_SQLs = new List<string>();
                m_SQLs.Add(aSQL);
                m_State = EUpdaterState.Active;
            }

            public TVersionUpdater(int aVersion, string aSQL, EUpdaterState aState)
            {
                m_Version = aVersion;
                m_SQLs = new List<string>();
                m_SQLs.Add(aSQL);
                m_State = aState;
            }

            /// <summary>
            /// Drops tables. The DROP statements run inside the constructor, that is when the
            /// TVersionUpdaterList is built, not when UpdateSystemDataBase reaches this version.
            /// The inherited SQL list holds only the blank entry. Failures are alerted and
            /// swallowed.
            /// </summary>
            public class VersionUpdaterDropTable : TVersionUpdater
            {
                protected VersionUpdaterDropTable(int aUpdaterVerion, string aTableName)
                    : base(aUpdaterVerion, "")
                {
                    try
                    {
                        string sql = "DROP table if exists " + aTableName;
                        DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
                    }
                    catch (Exception ex)
                    {
                        AlertHandler.SendAlert(5632, "Problem deleting table [" + aTableName + "]", ex, 5);
                    }
                }
                protected VersionUpdaterDropTable(int aUpdaterVerion, string[] aTableNames)
                    : base(aUpdaterVerion, "")
                {
                    try
                    {
                        string sql;
                        foreach (string tableName in aTableNames)
                        {
                            // "if exists" makes a drop of an already missing table a no-op, so
                            // building the list twice causes no error. The try wraps the whole
                            // loop, so one failure stops the remaining drops.
                            sql = "DROP table if exists " + tableName;
                            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
                        }
                    }
                    catch (Exception ex)
                    {
                        AlertHandler.SendAlert(5633, "Problem with version updater [" + aUpdaterVerion.ToString() + "]", ex, 5);
                    }
                }
            }

            /// <summary>
            /// Adds the CREATE statement only when the table is missing at the time the list is
            /// built. Otherwise the updater leaves just the blank entry, and the version is still
            /// recorded.
            /// </summary>
            public class VersionUpdaterAddTable : TVersionUpdater
            {
                private string m_tableName;
                protected VersionUpdaterAddTable(int aUpdaterVerion, string tableName, string query)
                    : base(aUpdaterVerion, "")
                {
                    m_tableName = tableName;
                    if (!DatabaseSQLite.CheckTableExists(TSetupBase.Database.SystemDatabase.ConnectionString, m_tableName))
                    {
                        m_SQLs.Add(query);
                    }
                }
            }

            /// <summary>
            /// Changes column definitions by rebuilding a table. The constructor only stores the
            /// arguments and points m_storedProcedure at ChangeColumn. All the work happens later,
            /// when UpdateSystemDataBase runs the stored procedure. aTableDefinition must be a full
            /// CREATE TABLE for the same table name.
            /// </summary>
            public class VersionUpdaterChangeColumnDataTable : TVersionUpdater
            {
                private string m_aTableName;
                private string m_aColumnName;
                private string m_aTableDefinition;
                private string m_extraQuery;

                protected VersionUpdaterChangeColumnDataTable(int aUpdaterVerion, string aTableName, string aColumnName
                                                                , string aTableDefinition, string extraQuery)
                    : base(aUpdaterVerion, "")
                {
                    // When the table is missing, no stored procedure is set, so this version only
                    // gets its databaseversions row.
                    if (!CheckIfTableExists(aTableName))
                    {
                        Log.WriteLog("VersionUpdaterChangeColumnDataTable aborting,table " + aTableName + " does not exist",ELogType.ExtendedInfo);
                        return;
                    }
                    try
                    {
                        m_aTableName = aTableName;
                        m_aColumnName = aColumnName;
                        m_aTableDefinition = aTableDefinition;
                        m_extraQuery = extraQuery;
                        m_storedProcedure = ChangeColumn;
                    }
                    catch (Exception ex)
                    {
                        AlertHandler.SendAlert(5749, "A problem occurred running system database updater [" + aUpdaterVerion.ToString() + "]", ex, 2);
                    }
                }

                /// <summary>
                /// Rebuilds the table: rename the old one, create it again from the new definition,
                /// copy the data across by column name, drop the renamed copy, then run the
                /// optional extra query. None of these statements is wrapped in a try or a
                /// transaction, so an exception propagates out of UpdateSystemDataBase. The steps
                /// already done stay done and the version row is not inserted.
                /// </summary>
                private void ChangeColumn()
                {
                    // Column names are read before the rename. Every one of them must exist in the
                    // new definition, or the copy step fails.
                    List<string> existingTableColumns = DatabaseSQLite.GetColumnNames(TSetupBase.Database.SystemDatabase.ConnectionString, m_aTableName);
                    // The old table is kept under this name until its rows are copied. A leftover
                    // table of this name from an earlier failed run makes the rename fail.
                    string tmpTableName = m_aTableName + "_rename";
                    // rename the original table
                    string createTempTable = "ALTER TABLE " + m_aTableName + " RENAME TO " + tmpTableName;
                    DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, createTempTable);
                    // alter definition
                    DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, m_aTableDefinition);
                    // copy values from old table to new
                    string sqlCopyTableContent = "INSERT INTO " + m_aTableName + "(";
                    StringBuilder columns = new StringBuilder();
                    for (int i = 0; i < existingTableColumns.Count; i++)
                    {
                        columns.Append(existingTableColumns[i]);
                        if (i < existingTableColumns.Count - 1)
                        {
                            columns.Append(",");
                        }
                    }
                    // Example: for old columns code, description, the statement becomes INSERT
                    // INTO stockproducts(code,description) SELECT code,description FROM
                    // stockproducts_rename. Columns only in the new definition take their
                    // defaults.
                    sqlCopyTableContent += columns.ToString() + ") SELECT " + columns.ToString() + " FROM " + tmpTableName;

                    DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sqlCopyTableContent);

                    // delete old table
                    DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "DROP TABLE " + tmpTableName);
                    //extra instructions if needed
                    if (m_extraQuery != "")
                    {
                        // Runs only for a non-empty extra query, after the old table is dropped.
                        // VersionUpdater59 uses it to adjust updateddt values on the rebuilt
                        // stockproducts table.
                        DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, m_extraQuery);
                    }
                }
            }

            /// <summary>
            /// Adds columns to an existing table with ALTER TABLE … ADD COLUMN.
            /// </summary>
            public class VersionUpdaterAddColumnDataTable : TVersionUpdater
            {
                protected VersionUpdaterAddColumnDataTable(int aUpdaterVerion, string aTableName, string aColumnName, string aColumnDefinition)
                    : base(aUpdaterVerion, "")
                {
                    try
                    {
                        //only add the column if the table exists & if the column doesn't exist
                        if (CheckIfTableExists(aTableName) && !CheckIfColumnExists(aTableName, aColumnName))
                        {
                            // The column definition string must start with the column name,
                            // because it is used as is after ADD COLUMN.
                            m_SQLs.Add("ALTER TABLE " + aTableName + " ADD COLUMN " + aColumnDefinition);
                        }
                    }
                    catch (Exception ex)
                    {
                        AlertHandler.SendAlert(4590, "Error adding column " + aColumnName + "(" + aColumnDefinition + ") to table [" + aTableName + "]", ex, 5);
                    }
                }

                /// <summary>
                /// Adds several columns at once. Unlike the single-column form, it does not check
                /// whether the table or the columns already exist. A statement for a column that
                /// already exists fails when it runs, and UpdateSystemDataBase logs the error and
                /// goes on with the next statement.
                /// </summary>
                protected VersionUpdaterAddColumnDataTable(int aUpdaterVerion, string aTableName, string[] aColumnNames, string[] aColumnDefinitions)
                    : base(aUpdaterVerion, "")
                {
                    try
                    {
                        // The two arrays must have the same length; otherwise nothing is added and
                        // an alert is sent. aColumnNames is used only for this count check; the
                        // statements are built from the definitions alone.
                        if (aColumnNames.GetUpperBound(0) != aColumnDefinitions.GetUpperBound(0))
                        {
                            AlertHandler.SendAlert(5547, "Problem with version updater [" + aUpdaterVerion.ToString() + "]. The number of columns and definitions must be equal", 3);
                            return;
                        }
                        // One ALTER statement per definition, kept separate so that one failing
                        // column does not stop the others.
                        for (int i = 0; i <= aColumnNames.GetUpperBound(0); i++)
                        {
                            m_SQLs.Add("ALTER TABLE " + aTableName + " ADD COLUMN " + aColumnDefinitions[i]);
                        }
                    }
                    catch (Exception ex)
                    {
                        AlertHandler.SendAlert(5548, "Problem with version updater [" + aUpdaterVerion.ToString() + "]", ex, 5);
                    }
                }
            }
            /// <summary>
            /// Each class below binds fixed arguments to one of the generic updaters. The number
            /// passed to base is the version stored in the updater; the key it is registered under
            /// is set separately in TVersionUpdaterList.InitUpdaters.
            /// </summary>
            public class TVersionUpdater8 : VersionUpdaterAddColumnDataTable
            {
                public TVersionUpdater8() : base(8, "jobs", "changed", "changed DATETIME") { }
            }
            public class TVersionUpdater17 : VersionUpdaterAddColumnDataTable
            {
                public TVersionUpdater17() : base(17, "stockorderitems", "updateddt", "updateddt DATETIME") { }
            }
            public class TVersionUpdater19 : VersionUpdaterAddColumnDataTable
            {
                public TVersionUpdater19() : base(19, "stockorderitems", "collectedquantity", "collectedquantity DECIMAL(8,2) NOT NULL DEFAULT '0.00'") { }
            }
            public class TVersionUpdater20 : VersionUpdaterAddColumnDataTable
            {
                public TVersionUpdater20() : base(20, "stockorderitems", "fromserver", "fromserver VARCHAR(8) NOT NULL DEFAULT 'N'") { }
            }
            public class TVersionUpdater22 : VersionUpdaterAddColumnDataTable
            {
                public TVersionUpdater22() : base(22, "companydbs", "downloaded", "downloaded VARCHAR(1) NOT NULL DEFAULT 'N'") { }
            }
            public class TVersionUpdater25 : VersionUpdaterAddColumnDataTable
            {
                public TVersionUpdater25() : base(25, "stockorderrequest", "neednow", "neednow CHAR(1) NOT NULL DEFAULT 'N'") { }
            }
            public class VersionUpdater28 : VersionUpdaterAddColumnDataTable
            {
                public VersionUpdater28() : base(28, "ts_events", "jobid", "jobid INTEGER") { }
            }
            public class VersionUpdater33 : VersionUpdaterAddColumnDataTable
            {
                public VersionUpdater33() : base(33, "stockproducts", "stocktemplates", "stocktemplates VARCHAR(50)") { }
            }
            public class VersionUpdater34 : VersionUpdaterAddColumnDataTable
            {
                public VersionUpdater34() : base(34, "users", "stocktemplate", "stocktemplate VARCHAR(50)") { }
            }
            public class VersionUpdater35 : VersionUpdaterAddColumnDataTable
            {
                /// <summary>
                /// The default value is the output of DatabaseSQLite.Sanitize(false), so the column
                /// default follows whatever form that helper uses for booleans.
                /// </summary>
                public VersionUpdater35() : base(35, "stock", "ReturnedItemSendToServer", "ReturnedItemSendToServer char(1) NOT NULL DEFAULT " + DatabaseSQLite.Sanitize(false)) { }
            }
            public class VersionUpdater46 : VersionUpdaterAddColumnDataTable
            {
                public VersionUpdater46() : base(46, "labourrates", "mode", " mode char(1) NOT NULL DEFAULT ''") { }
            }
            public class VersionUpdater50 : VersionUpdaterAddColumnDataTable
            {
                public VersionUpdater50() : base(50, "queue", "isAdminSync", "isAdminSync BOOL not null default 'N'") { }
            }
            public class VersionUpdater51 : VersionUpdaterDropTable
            {
                /// <summary>
                /// Because VersionUpdaterDropTable works in its constructor, creating this object
                /// drops stockorderrequest immediately.
                /// </summary>
                public VersionUpdater51() : base(51, new string[] { "stockorderrequest" }) { }
            }
            public class VersionUpdater53 : VersionUpdaterAddColumnDataTable
            {
                public VersionUpdater53() : base(53, "stocknotused", "outcome", "outcome char(32) NOT NULL default ''") { }
            }
            public class VersionUpdater54 : VersionUpdaterAddColumnDataTable
            {
                public VersionUpdater54() : base(54, "stockorderlines", "QtyCancelledPending", "QtyCancelledPending real NOT NULL default 0") { }
            }
            public class VersionUpdater55 : VersionUpdaterAddColumnDataTable
            {
                public VersionUpdater55() : base(55, "stockorderlines", "awaitingapproval", "awaitingapproval char(1) NOT NULL DEFAULT 'N'") { }
            }
            public class VersionUpdater56 : VersionUpdaterAddColumnDataTable
            {
                public VersionUpdater56() : base(56, "stocknotused", new string[] { "QtyPickedUp", "QtyUsed", "QtyUsedTemp", "confirmed" },
                                                                     new string[] { "QtyPickedUp real NOT NULL DEFAULT 0", "QtyUsed real NOT NULL DEFAULT 0", "QtyUsedTemp real NOT NULL DEFAULT 0", "confirmed char(1) NOT NULL DEFAULT 'N'" }) { }
            }
            public class VersionUpdater57 : VersionUpdaterAddColumnDataTable
            {
                public VersionUpdater57() : base(57, "stockorderlines", "JobTitle", "JobTitle varchar(128) NOT NULL DEFAULT ''") { }
            }
            public class VersionUpdater59 : VersionUpdaterChangeColumnDataTable
            {
                /// <summary>
                /// Widens stocktemplates on stockproducts by rebuilding the table, then applies the
                /// extra UPDATE. That query sets updateddt to the earliest value found among rows
                /// with templates longer than 49 characters, for every row with a later updateddt.
                /// </summary>
                public VersionUpdater59() : base(59, "stockproducts", "stocktemplates",
                                                                "CREATE TABLE stockproducts (code VARCHAR(8) NOT NULL PRIMARY KEY,description VARCHAR(50) NOT NULL,unitcode VARCHAR(11) NOT NULL,supplier VARCHAR(10) NOT NULL,supplierref VARCHAR(20) NOT NULL DEFAULT '',cost DECIMAL(8,2) NOT NULL DEFAULT '0.00',vatcode CHAR(1) NOT NULL DEFAULT 'V',price DECIMAL(8,2) NOT NULL DEFAULT '0.00',replentype CHAR(1) NOT NULL,updateddt DATETIME,stocktemplates VARCHAR(255) NOT NULL)",
                                                                "UPDATE stockproducts set updateddt = (SELECT Min(updateddt) from stockproducts WHERE LENGTH(stocktemplates) > 49) where updateddt > (SELECT Min(updateddt) from stockproducts WHERE LENGTH(stocktemplates) > 49)") { }
            }
            public class VersionUpdater61 : VersionUpdaterAddColumnDataTable
            {
                public VersionUpdater61() : base(60, "stocknotused", new string[] { "tobetransferred", "topickupaftertransfer" },
                                                                     new string[] { "tobetransferred char(1) NOT NULL DEFAULT 'N'", "topickupaftertransfer char(1) NOT NULL DEFAULT 'N'" }) { }
            }
            public class VersionUpdater63 : VersionUpdaterAddColumnDataTable
            {
                public VersionUpdater63() : base(63, "templates", "extendedjs", "extendedjs TEXT") { }
            }
            public class VersionUpdater64 : VersionUpdaterAddColumnDataTable
            {
                public VersionUpdater64() : base(64, "stockproducts", new string[] { "validfrom", "validto", "alternativeproduct" },
                                                                     new string[] { "validfrom DATETIME", "validto DATETIME", "alternativeproduct VARCHAR(8)" }) { }
            }
            /// <summary>
            /// Creates the notes table during the upgrade when it is missing. Its CREATE statement
            /// is shared with GetSystemDataTables, so new and upgraded databases get the same
            /// definition.
            /// </summary>
            public class VersionUpdater66 : VersionUpdaterAddTable
            {
                public VersionUpdater66()
                    : base(66, "notes", GetCreateNotesTableQuery())
                {
                }

                public static string GetCreateNotesTableQuery()
                {
                    StringBuilder ssql = new StringBuilder();
                    ssql.Append("CREATE TABLE notes");
                    ssql.Append("(");
                    ssql.Append("recid INT(11) DEFAULT 0,");
                    ssql.Append("entereddt DATETIME NOT NULL,");
                    ssql.Append("enteredby VARCHAR(16) NOT NULL,");
                    ssql.Append("customerid VARCHAR(20) DEFAULT NULL,");
                    ssql.Append("projectid INT(11) DEFAULT 0,");
                    ssql.Append("jobid INT(11) DEFAULT 0,");
                    ssql.Append("jobrecid INT(11) DEFAULT 0,");
                    ssql.Append("ROW SMALLINT DEFAULT 0,");
                    ssql.Append("ROWS SMALLINT DEFAULT 0,");
                    ssql.Append("note VARCHAR(255)");
                    ssql.Append(");");
                    return ssql.ToString();
                }
            }
            public class VersionUpdater67 : VersionUpdaterAddColumnDataTable
            {
                public VersionUpdater67() : base(67, "tasks", new string[] { "validfrom", "validto" },
                                                                     new string[] { "validfrom DATETIME NULLABLE", "validto DATETIME NULLABLE" }) { }
            }
            public class VersionUpdater69 : VersionUpdaterAddColumnDataTable
            {
                public VersionUpdater69() : base(69, "stocknotused", new string[] { "location" },
                                                                     new string[] { "location varchar(8) NOT NULL DEFAULT ''" }) { }
            }
            public class VersionUpdater71 : VersionUpdaterAddColumnDataTable
            {
                public VersionUpdater71() : base(71, "jobperiods", new string[] { "finished" },
                                                                     new string[] { "finished char(1) NOT NULL DEFAULT 'N'" }) { }
            }
            public class VersionUpdater80 : VersionUpdaterAddColumnDataTable
            {
                public VersionUpdater80() : base(80, "tasks", new string[] { "tasktype", "vatcode", "expensecode", "price" },
                                                                     new string[] { "tasktype VARCHAR(16) not null default 'SOR'", "vatcode VARCHAR(1)", "expensecode VARCHAR(16)", "price real" })
                {
                    // Appended after the four ALTER statements, so the column changes run first
                    // and all existing tasks rows are then removed.
                    m_SQLs.Add("DELETE FROM tasks");
                    // This sysdir reset runs when the updater object is built, which happens when
                    // the updater list is first used, not when version 80 itself is applied.
                    UpdatedDTManager.ResetSysDirRow("tasks.updateddt");
                }
            }
            public class VersionUpdater72 : VersionUpdaterAddTable
            {
                public VersionUpdater72()
                    : base(72, "sharedsysdir", GetCreateSharedSysDirTableQuery())
                {
                }

                /// <summary>
                /// Shared with nothing else here. The CREATE statement only runs when sharedsysdir
                /// is missing at the time the list is built.
                /// </summary>
                public static string GetCreateSharedSysDirTableQuery()
                {
                    StringBuilder ssql = new StringBuilder();
                    ssql.Append("CREATE TABLE sharedsysdir");
                    ssql.Append("(");
                    ssql.Append("syskey VARCHAR(255),");
                    ssql.Append("sysval VARCHAR(255),");
                    ssql.Append("sysdescr VARCHAR(255)");
                    ssql.Append(");");
                    return ssql.ToString();
                }
            }
            public class VersionUpdater73 : VersionUpdaterAddColumnDataTable
            {
                public VersionUpdater73() : base(73, "attachments", new string[] { "issignature", "nosigreason" },
                                                                     new string[] { "issignature char(1) NOT NULL DEFAULT 'N'", "nosigreason VARCHAR(64)" }) { }
            }
            public class VersionUpdater74 : VersionUpdaterAddColumnDataTable
            {
                public VersionUpdater74() : base(74, "attachments", new string[] { "gpsdt", "longitude", "latitude" },
                                                                     new string[] { "gpsdt DATETIME", "longitude FLOAT", "latitude FLOAT" }) { }
            }

            public class VersionUpdater75 : VersionUpdaterAddTable
            {
                public VersionUpdater75()
                    : base(75, "portaldirectories", GetPortalDirectoriesQuery())
                {
                }

                /// <summary>
                /// GetSystemDataTables repeats this definition as a literal string, so the two must
                /// be kept in step by hand.
                /// </summary>
                public static string GetPortalDirectoriesQuery()
                {
                    StringBuilder ssql = new StringBuilder();
                    ssql.Append("CREATE TABLE portaldirectories (");
                    ssql.Append("rec_id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,");
                    ssql.Append("id INTEGER NOT NULL,");
                    ssql.Append("displayname varchar(64),");
                    ssql.Append("parentid INTEGER,");
                    ssql.Append("deleted char(1))");
                    return ssql.ToString();
                }
            }
            public class VersionUpdater76 : VersionUpdaterAddTable
            {
                public VersionUpdater76()
                    : base(76, "portalfiles", GetPortalFilesQuery())
                {
                }

                public static string GetPortalFilesQuery()
                {
                    StringBuilder ssql = new StringBuilder();
                    ssql.Append("CREATE TABLE portalfiles (");
                    ssql.Append("rec_id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,");
                    ssql.Append("id INTEGER NOT NULL,");
                    ssql.Append("filename varchar(255),");
                    ssql.Append("directoryid INTEGER NOT NULL,");
                    ssql.Append("downloaded char(1),");
                    ssql.Append("deleted char(1))");
                    return ssql.ToString();
                }
            }

            public class VersionUpdater77 : VersionUpdaterAddTable
            {
                public VersionUpdater77()
                    : base(77, "oostock_levels", GetOOStockLevelsQuery())
                {
                }

                /// <summary>
                /// Also used by GetSystemDataTables, so new databases and upgraded ones create
                /// oostock_levels from the same statement.
                /// </summary>
                public static string GetOOStockLevelsQuery()
                {
                    string ssql = "CREATE TABLE oostock_levels (code VARCHAR(8) NOT NULL PRIMARY KEY, qty real NOT NULL)";
                    return ssql;
                }
            }
            public class VersionUpdater78 : VersionUpdaterAddTable
            {
                public VersionUpdater78()
                    : base(78, "oostock_pendingchanges", GetOOStockPendingChangesQuery())
                {
                }

                /// <summary>
                /// Shared with GetSystemDataTables in the same way as the stock levels query.
                /// </summary>
                public static string GetOOStockPendingChangesQuery()
                {
                    string ssql = "CREATE TABLE oostock_pendingchanges (P_Id INTEGER PRIMARY KEY AUTOINCREMENT,code VARCHAR(8) NOT NULL,type varchar(16) NOT NULL, qty real NOT NULL,extrainfo varchar(32), misuse char(1) NOT NULL DEFAULT 'N', usedforresource varchar(255))";
                    return ssql;
                }
            }

            public class VersionUpdater79 : VersionUpdaterAddColumnDataTable
            {
                public VersionUpdater79() : base(79, "queue", "sendWithFilePort", "sendWithFilePort char(1) not null default 'N'") { }
            }

            /// <summary>
            /// Rebuilds the jobs table inside a transaction: copy it to a temporary backup, drop
            /// it, create it again with the new layout, copy the rows back, drop the backup. A
            /// failed statement is logged and the rest still run, so the statements after it can
            /// act on a table that is only half rebuilt.
            /// </summary>
            public class TVersionUpdater5 : TVersionUpdater
            {
                public TVersionUpdater5()
                    : base(5, "")
                {
                    m_SQLs = new List<string>();
                    m_SQLs.Add("BEGIN TRANSACTION;");
                    m_SQLs.Add(CreateTable(true, "jobs_backup"));
                    // The INSERTs have no target column list, so ListOfFields must match
                    // CreateTable's column order exactly, field for field.
                    m_SQLs.Add("INSERT INTO jobs_backup SELECT " + ListOfFields + " FROM jobs;");
                    m_SQLs.Add("DROP TABLE jobs;");
                    m_SQLs.Add(CreateTable(false, "jobs"));
                    m_SQLs.Add("INSERT INTO jobs SELECT " + ListOfFields + " FROM jobs_backup;");
                    m_SQLs.Add("DROP TABLE jobs_backup;");
                    m_SQLs.Add("COMMIT;");
                }

                private string ListOfFields
                {
                    get
                    {
                        return "recid, id, jobxml, jobhtml, displayid, jobtype, displayjobtype, title, description, backcolour, forecolour, complete, printed, printeddt, completeddt, cardedcount, updated, flag, telephone, processorder, updateddt";
                    }
                }

                /// <summary>
                /// The backup is a TEMPORARY table, held only on the current connection, so every
                /// statement of this updater must run over that same connection for the backup to
                /// still be there.
                /// </summary>
                private string CreateTable(bool aTemporary, string aName)
                {
                    StringBuilder ssql = new StringBuilder();
                    if (aTemporary)
                    {
                        ssql.Append("CREATE TEMPORARY TABLE " + aName);
                    }
                    else
                    {
                        ssql.Append("CREATE TABLE " + aName);
                    }
                    ssql.Append("(");
                    ssql.Append("recid INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,");
                    ssql.Append("id INT,");
                    ssql.Append("jobxml TEXT,");
                    ssql.Append("jobhtml TEXT,");
                    ssql.Append("displayid varchar(16),");
                    ssql.Append("jobtype varchar(32),");
                    ssql.Append("displayjobtype varchar(255),");
                    ssql.Append("title varchar(64),");
                    ssql.Append("description varchar(255),");
                    ssql.Append("backcolour INT,");
                    ssql.Append("forecolour INT,");
                    ssql.Append("complete CHAR(1) DEFAULT 'N',");
                    ssql.Append("printed CHAR(1) DEFAULT 'N',");
                    ssql.Append("printeddt DATETIME,");
                    ssql.Append("completeddt DATETIME,");
                    ssql.Append("cardedcount INT DEFAULT '0' NULL,");
                    ssql.Append("updated CHAR(1) DEFAULT 'N',");
                    ssql.Append("flag VARCHAR(40),");
                    ssql.Append("telephone VARCHAR(15),");
                    ssql.Append("processorder INT,");
                    ssql.Append("updateddt DATETIME");
                    ssql.Append(");");
                    return ssql.ToString();
                }
            }

            /// <summary>
            /// Base for updaters that rebuild a table with the same backup-and-copy-back sequence
            /// as TVersionUpdater5. A subclass decides whether to rebuild, which columns to keep,
            /// and the new column definitions. When CheckIfRebuild is false, the list keeps only
            /// the blank entry and the version is just recorded.
            /// </summary>
            public abstract class TRebuildTable : TVersionUpdater
            {
                private string m_TableName = "";
                public string TableName
                {
                    get
                    {
                        return m_TableName;
                    }
                }

                /// <summary>
                /// The base constructor calls the abstract CheckIfRebuild and
                /// ListOfFieldsToPreserve before the subclass constructor body runs. Overrides can
                /// use only field initialisers and TableName, not values set in the subclass
                /// constructor.
                /// </summary>
                public TRebuildTable(int aVersion, string aTableName)
                    : base(aVersion, "")
                {
                    m_TableName = aTableName;
                    if (CheckIfRebuild())
                    {
                        m_SQLs = new List<string>();
                        m_SQLs.Add("BEGIN TRANSACTION;");
                        m_SQLs.Add(CreateTable(true, GetTemporaryTableName()));
                        // Positional copy: ListOfFieldsToPreserve must list columns that exist in
                        // the old table, in the order AddFieldDefinitions declares them.
                        m_SQLs.Add("INSERT INTO " + GetTemporaryTableName() + " SELECT " + ListOfFieldsToPreserve + " FROM " + TableName + ";");
                        m_SQLs.Add("DROP TABLE " + TableName + ";");
                        m_SQLs.Add(CreateTable(false, TableName));
                        m_SQLs.Add("INSERT INTO " + TableName + " SELECT " + ListOfFieldsToPreserve + " FROM " + GetTemporaryTableName() + ";");
                        m_SQLs.Add("DROP TABLE " + GetTemporaryTableName() + ";");
                        m_SQLs.Add("COMMIT;");
                    }
                }

                /// <summary>
                /// Example: for the table "jobs" the backup is "jobs_backup". A real table with
                /// that name would clash with the temporary one.
                /// </summary>
                protected string GetTemporaryTableName()
                {
                    return TableName + "_backup";
                }

                protected abstract bool CheckIfRebuild();

                protected abstract string ListOfFieldsToPreserve
                {
                    get;
                }

                private string CreateTable(bool aTemporary, string aName)
                {
                    StringBuilder ssql = new StringBuilder();
                    if (aTemporary)
                    {
                        ssql.Append("CREATE TEMPORARY TABLE " + aName);
                    }
                    else
                    {
                        ssql.Append("CREATE TABLE " + aName);
                    }
                    ssql.Append("(");
                    AddFieldDefinitions(ssql);
                    ssql.Append(");");
                    return ssql.ToString();
                }

                /// <summary>
                /// Must append the comma-separated column definitions without the surrounding
                /// brackets, which CreateTable adds itself.
                /// </summary>
                protected abstract void AddFieldDefinitions(StringBuilder aSQLStatement);
            }

            /// <summary>
            /// Second rebuild of jobs, with the same transaction sequence as TVersionUpdater5 and a
            /// different layout.
            /// </summary>
            public class TVersionUpdater14 : TVersionUpdater
            {
                public TVersionUpdater14()
                    : base(14, "")
                {
                    m_SQLs = new List<string>();
                    m_SQLs.Add("BEGIN TRANSACTION;");
                    m_SQLs.Add(CreateTable(true, "jobs_backup"));
                    m_SQLs.Add("INSERT INTO jobs_backup SELECT " + ListOfFields + " FROM jobs;");
                    m_SQLs.Add("DROP TABLE jobs;");
                    m_SQLs.Add(CreateTable(false, "jobs"));
                    m_SQLs.Add("INSERT INTO jobs SELECT " + ListOfFields + " FROM jobs_backup;");
                    m_SQLs.Add("DROP TABLE jobs_backup;");
                    m_SQLs.Add("COMMIT;");
                }

                private string ListOfFields
                {
                    get
                    {
                        // forecolour is not in this list or in the new table, so that column and
                        // its data are dropped. changed and customdata must already exist, which
                        // versions 8 and 12 provide before version 14 runs.
                        return "recid, id, jobxml, jobhtml, displayid, jobtype, displayjobtype, title, description, backcolour, complete, printed, printeddt, completeddt, cardedcount, updated, flag, telephone, processorder, updateddt, changed, customdata";
                    }
                }

                private string CreateTable(bool aTemporary, string aName)
                {
                    StringBuilder ssql = new StringBuilder();
                    if (aTemporary)
                    {
                        ssql.Append("CREATE TEMPORARY TABLE " + aName);
                    }
                    else
                    {
                        ssql.Append("CREATE TABLE " + aName);
                    }
                    ssql.Append("(");
                    ssql.Append("recid INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,");
                    ssql.Append("id INT,");
                    ssql.Append("jobxml TEXT,");
                    ssql.Append("jobhtml TEXT,");
                    ssql.Append("displayid varchar(16),");
                    ssql.Append("jobtype varchar(32),");
                    ssql.Append("displayjobtype varchar(255),");
                    ssql.Append("title varchar(64),");
                    ssql.Append("description varchar(255),");
                    ssql.Append("backcolour INT,");
                    ssql.Append("complete CHAR(1) DEFAULT 'N',");
                    ssql.Append("printed CHAR(1) DEFAULT 'N',");
                    ssql.Append("printeddt DATETIME,");
                    ssql.Append("completeddt DATETIME,");
                    ssql.Append("cardedcount INT DEFAULT '0' NULL,");
                    ssql.Append("updated CHAR(1) DEFAULT 'N',");
                    ssql.Append("flag VARCHAR(40),");
                    ssql.Append("telephone VARCHAR(15),");
                    ssql.Append("processorder INT,");
                    ssql.Append("updateddt DATETIME,");
                    ssql.Append("changed DATETIME,");
                    ssql.Append("customdata TEXT");
                    ssql.Append(");");
                    return ssql.ToString();
                }
            }
        }

        /// <summary>
        /// Maps a version number to the updater that brings the system database to that version. A
        /// null value, or a number with no entry at all, means no schema change, and
        /// UpdateSystemDataBase still records the version. Dictionary.Add throws on a repeated key,
        /// so each number can be registered only once.
        /// </summary>
        private class TVersionUpdaterList : Dictionary<int, TVersionUpdater>
        {

            /// <summary>
            /// The whole list is built in the constructor, which also runs the constructor-time
            /// work of the updaters: the table drops, the existence checks and the sysdir reset.
            /// </summary>
            public TVersionUpdaterList()
            {
                InitUpdaters();
            }

            private void InitUpdaters()
            {
                //===================================================
                // Within version statement sql scripts must be 
                // separated into individual command statements.
                // This allows for logging errors and continuing.
                //===================================================

                // Version 1 is when we start

                //Version 2
                this.Add(2, new TVersionUpdater(2, "ALTER TABLE settings ADD COLUMN obsolete INTEGER"));
                //Version 3
                this.Add(3, new TVersionUpdater(3, "ALTER TABLE jobs ADD COLUMN updateddt DATETIME"));
                //Version 4
                List<string> statements = new List<string>();
                // These statements are kept separate from BEGIN and COMMIT so that each can be
                // logged on failure. A failure in the middle leaves the transaction open until
                // COMMIT runs.
                statements.Add("BEGIN TRANSACTION;");
                statements.Add("CREATE TEMPORARY TABLE jobperiods_backup(jobid,scheduleddt,duration);");
                statements.Add("INSERT INTO jobperiods_backup SELECT jobid,scheduleddt,duration FROM jobperiods;");
                statements.Add("DROP TABLE jobperiods;");
                statements.Add("CREATE TABLE jobperiods(jobid INT,scheduleddt DATETIME,duration INT);");
                statements.Add("INSERT INTO jobperiods SELECT jobid,scheduleddt,duration FROM jobperiods_backup;");
                statements.Add("DROP TABLE jobperiods_backup;");
                statements.Add("COMMIT;");
                this.Add(4, new TVersionUpdater(4, statements));

                #region TVersionUpdater5
                //Version 5 changes jobs processorder to integer
                this.Add(5, new TVersionUpdater.TVersionUpdater5());
                #endregion

                //removed version 6
                this.Add(7, new TVersionUpdater(7, "", TVersionUpdater.EUpdaterState.Obsolete)); // This test versions was never fully implemented

                //added version 8 - Changed field
                this.Add(8, new TVersionUpdater.TVersionUpdater8());

                // Placeholder entries: these versions change nothing on this side but still get a
                // databaseversions row when reached.
                this.Add(9, null);
                this.Add(10, null);

                this.Add(12, new TVersionUpdater(12, "ALTER TABLE jobs ADD COLUMN customdata TEXT"));
                this.Add(13, null);

                #region TVersionUpdater14
                this.Add(14, new TVersionUpdater.TVersionUpdater14());
                #endregion

                #region Version updates 15
                this.Add(15, null);
                this.Add(16, new TVersionUpdater(16, "ALTER TABLE jobs ADD COLUMN appointments TEXT"));
                this.Add(17, new TVersionUpdater.TVersionUpdater17());
                this.Add(18, null);
                this.Add(19, new TVersionUpdater.TVersionUpdater19());
                this.Add(20, new TVersionUpdater.TVersionUpdater20());
                this.Add(22, new TVersionUpdater.TVersionUpdater22());
                this.Add(23, null);
                this.Add(24, null);
                this.Add(25, new TVersionUpdater.TVersionUpdater25());
                this.Add(26, null);
                this.Add(27, null);
                this.Add(28, new TVersionUpdater.VersionUpdater28());
                this.Add(29, null);
                this.Add(30, null);
                this.Add(31, null);
                this.Add(32, null);
                this.Add(33, new TVersionUpdater.VersionUpdater33());
                this.Add(34, new TVersionUpdater.VersionUpdater34());
                this.Add(35, new TVersionUpdater.VersionUpdater35());
                this.Add(36, null);
                this.Add(46, new TVersionUpdater.VersionUpdater46());
                this.Add(50, new TVersionUpdater.VersionUpdater50());
                this.Add(51, new TVersionUpdater.VersionUpdater51());
                this.Add(52, null);
                this.Add(53, new TVersionUpdater.VersionUpdater53());
                this.Add(54, new TVersionUpdater.VersionUpdater54());
                this.Add(55, new TVersionUpdater.VersionUpdater55());
                this.Add(56, new TVersionUpdater.VersionUpdater56());
                this.Add(57, new TVersionUpdater.VersionUpdater57());
                this.Add(58, null);
                this.Add(59, null);
                this.Add(60, null);
                this.Add(61, new TVersionUpdater.VersionUpdater61());
                this.Add(62, null);
                this.Add(63, new TVersionUpdater.VersionUpdater63());
                this.Add(64, new TVersionUpdater.VersionUpdater64());
                this.Add(65, null);
                this.Add(66, new TVersionUpdater.VersionUpdater66());
                this.Add(67, new TVersionUpdater.VersionUpdater67());
                this.Add(68, null);
                this.Add(69, new TVersionUpdater.VersionUpdater69());
                this.Add(70, null);
                this.Add(71, new TVersionUpdater.VersionUpdater71());
                this.Add(72, new TVersionUpdater.VersionUpdater72());
                this.Add(73, new TVersionUpdater.VersionUpdater73());
                this.Add(74, new TVersionUpdater.VersionUpdater74());
                this.Add(75, new TVersionUpdater.VersionUpdater75());
                this.Add(76, new TVersionUpdater.VersionUpdater76());
                this.Add(77, new TVersionUpdater.VersionUpdater77());
                this.Add(78, new TVersionUpdater.VersionUpdater78());
                this.Add(79, new TVersionUpdater.VersionUpdater79());
                this.Add(80, new TVersionUpdater.VersionUpdater80());
                #endregion
            }
        }

        /// <summary>
        /// The system database: its fixed name and file, the tables it must contain, and how it is
        /// downloaded from the server and upgraded to SYSTEM_DATABASE_VERSION.
        /// </summary>
        public class TSystemDatabase
        {
            /// <summary>
            /// Target schema version. It is sent with the download request and ends the upgrade
            /// loop. Raising it requires an updater entry, even a null one, for each new number.
            /// </summary>
            public const int SYSTEM_DATABASE_VERSION = 80;

            private bool m_IsSetup;

            /// <summary>
            /// The setter logs every change, so setup progress can be traced in the log.
            /// </summary>
            public bool IsSetup
            {
                get
                {
                    return m_IsSetup;
                }
                set
                {
                    m_IsSetup = value;
                    Log.WriteLog("SytemDatabase.IsSetUp set to [" + m_IsSetup.ToString() + "]", ELogType.delphi);
                }
            }

            /// <summary>
            /// Closes every connection first so the file can be removed. A failed delete is only
            /// logged, so the file may still exist afterwards.
            /// </summary>
            public void DeleteDatabaseFile()
            {
                DatabaseSQLite.DisconnectFromDBs();
                try
                {
                    Log.WriteLog("Deleting the system database [" + SystemDatabaseFile + "]", ELogType.ExtendedInfo);
                    File.Delete(SystemDatabaseFile);
                }
                catch (Exception ex)
                {
                    Log.WriteLog("An error occurred deleting the system database [" + ex.Message + "]", ELogType.ExtendedInfo);
                }
            }

            /// <summary>
            /// Connection string for "system". Most of the SQL in this file goes through this
            /// property via TSetupBase.Database.SystemDatabase.
            /// </summary>
            public string ConnectionString
            {
                get
                {
                    return DatabaseSQLite.DBConnString(SystemDatabaseName);
                }
            }


            /// <summary>
            /// Describes every table the system database must contain. Entries with true carry a
            /// CREATE statement that CreateSystemDataTABLES runs locally. Entries with false and an
            /// empty statement must come in the downloaded file, and their absence is an error in
            /// VerifySystemDataTABLES.
            /// </summary>
            private TDataTableDescriptionList GetSystemDataTables()
            {
                TDataTableDescriptionList names = new TDataTableDescriptionList(SystemDatabaseName);

                // Shares its CREATE statement with the version 66 updater.
                names.Add(new TDataTableDescription("notes", TVersionUpdater.VersionUpdater66.GetCreateNotesTableQuery(), true));
                //generic tables
                names.Add(new TDataTableDescription("companydbs", "CREATE TABLE companydbs (fileid INT, dbname VARCHAR(255), downloaded VARCHAR(1) NOT NULL DEFAULT 'N');", true));
                // This definition already includes isAdminSync and sendWithFilePort, which
                // versions 50 and 79 add to older databases.
                names.Add(new TDataTableDescription("queue", "CREATE TABLE queue (queueid INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, postdata TEXT, description TEXT, jobid VARCHAR(16),isAdminSync BOOL not null default 'N',sendWithFilePort char(1) not null default 'N');", true));
                names.Add(new TDataTableDescription("filequeue", "CREATE TABLE filequeue (queueid INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, filetype VARCHAR(50), filelocation VARCHAR(255), compress CHAR(1), querystring VARCHAR(255), description TEXT);", true));
                names.Add(new TDataTableDescription("context", "CREATE TABLE context (name VARCHAR(255), value VARCHAR(255));", true));
                names.Add(new TDataTableDescription("ts_events", "CREATE TABLE ts_events (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, eventtype VARCHAR(255), dt DATETIME, reference VARCHAR(255), jobid INTEGER,foreignref varchar(20), jobdescription varchar(255),mileage INTEGER NOT NULL DEFAULT -1, displayjobtype varchar(255) NOT NULL DEFAULT '')", true));
                names.Add(new TDataTableDescription("gps_readings", "CREATE TABLE gps_readings(dtrecorded DATETIME,longitude FLOAT,latitude FLOAT);", true));
                names.Add(new TDataTableDescription("stockproducts", "CREATE TABLE stockproducts (code VARCHAR(8) NOT NULL PRIMARY KEY,description VARCHAR(50) NOT NULL,unitcode VARCHAR(11) NOT NULL,supplier VARCHAR(10) NOT NULL,supplierref VARCHAR(20) NOT NULL DEFAULT '',cost DECIMAL(8,2) NOT NULL DEFAULT '0.00',vatcode CHAR(1) NOT NULL DEFAULT 'V',price DECIMAL(8,2) NOT NULL DEFAULT '0.00',replentype CHAR(1) NOT NULL,updateddt DATETIME,stocktemplates VARCHAR(255) NOT NULL,validfrom DATETIME,validto DATETIME,alternativeproduct VARCHAR(8))", true));
                names.Add(new TDataTableDescription("labourrates", "CREATE TABLE labourrates (id INTEGER NOT NULL PRIMARY KEY, analysisa VARCHAR(32),analysisb VARCHAR(32),analysisc VARCHAR(32),description VARCHAR(32),standardtype VARCHAR(12),updateddt DATETIME)", true));
                names.Add(new TDataTableDescription("ts_processed", "CREATE TABLE ts_processed (id INTEGER NOT NULL PRIMARY KEY, day DATETIME)", true));
                names.Add(new TDataTableDescription("activities", "CREATE TABLE activities (id INTEGER NOT NULL PRIMARY KEY,templateName VARCHAR(32), day DATETIME, xml TEXT)", true));
                names.Add(new TDataTableDescription("notifications", "CREATE TABLE notifications (P_Id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,type VARCHAR(32),jobid int,message text,entereddt DATETIME)", true));
                names.Add(new TDataTableDescription("portaldirectories", "CREATE TABLE portaldirectories (rec_id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,id INTEGER NOT NULL,displayname varchar(64),parentid INTEGER,deleted char(1))", true));
                names.Add(new TDataTableDescription("portalfiles", "CREATE TABLE portalfiles (rec_id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,id INTEGER NOT NULL,filename varchar(255),directoryid INTEGER NOT NULL,downloaded char(1),deleted char(1))", true));

                //straight copies from server
                names.Add(new TDataTableDescription("availability", "", false));
                // Straight copies from the server need no local SQL. databaseversions is among
                // them, and the upgrade loop reads and appends to it.
                names.Add(new TDataTableDescription("availabilitytypes", "", false));
                names.Add(new TDataTableDescription("diarynotes", "", false));
                names.Add(new TDataTableDescription("jobs", "", false));
                names.Add(new TDataTableDescription("jobalerts", "", false));
                names.Add(new TDataTableDescription("jobperiods", "", false));
                names.Add(new TDataTableDescription("messages", "", false));
                names.Add(new TDataTableDescription("reasons", "", false));
                names.Add(new TDataTableDescription("settings", "", false));
                names.Add(new TDataTableDescription("tasks", "", false));
                names.Add(new TDataTableDescription("templates", "", false));
                names.Add(new TDataTableDescription("users", "", false));
                names.Add(new TDataTableDescription("usersskillsets", "", false));
                names.Add(new TDataTableDescription("databaseversions", "", false));

                StringBuilder sb = new StringBuilder();
                sb.Append("CREATE TABLE sysdir (name varchar(255) NOT NULL UNIQUE,");
                sb.Append(" value varchar(255) NOT NULL)");
                // The UNIQUE name column means one sysdir value per key.
                names.Add(new TDataTableDescription("sysdir", sb.ToString(), true));

                sb = new StringBuilder();
                sb.Append("CREATE TABLE stockorderlines (P_Id INTEGER PRIMARY KEY AUTOINCREMENT,");
                sb.Append(" JobID int NOT NULL,");
                sb.Append(" JobNo varchar(16) NOT NULL,");
                sb.Append(" JobTitle varchar(128) NOT NULL DEFAULT '',");
                sb.Append(" ScheduledDate DATETIME NOT NULL,");
                sb.Append("Code varchar(8) NOT NULL,");
                sb.Append("description VARCHAR(50) NOT NULL,");
                sb.Append("unitcode VARCHAR(11) NOT NULL,");
                sb.Append("supplier VARCHAR(10) NOT NULL,");
                sb.Append("supplierref VARCHAR(20) NOT NULL DEFAULT '',");
                sb.Append("unitcost DECIMAL(8,2) NOT NULL DEFAULT '0.00',");
                sb.Append("linecost DECIMAL(8,2) NOT NULL DEFAULT '0.00',");
                sb.Append(" OrderNo varchar(255) NOT NULL,");
                sb.Append(" LineID char(32) NOT NULL,");
                sb.Append(" LineNo int NOT NULL,");
                sb.Append(" QtyToOrder real NOT NULL,");
                sb.Append(" QtyOrdered real NOT NULL,");
                sb.Append(" QtyPickedUp real NOT NULL,");
                sb.Append(" QtyUsed real NOT NULL,");
                sb.Append(" QtyCancelled real NOT NULL,");
                sb.Append(" QtyCancelledPending real NOT NULL,");
                sb.Append(" CompletedDT DATETIME NOT NULL,");
                sb.Append(" hasnewordermsgbeengenerated char(1) NOT NULL,");
                sb.Append(" isspecialorder char(1) NOT NULL,");
                sb.Append(" confirmed char(1) NOT NULL,");
                sb.Append(" CollectionRef varchar(50) NOT NULL,");
                sb.Append(" awaitingapproval char(1) NOT NULL DEFAULT 'N',");
                sb.Append("updateddt DATETIME NOT NULL)");
                names.Add(new TDataTableDescription("stockorderlines", sb.ToString(), true));

                sb = new StringBuilder();
                sb.Append("CREATE TABLE stocknotused (P_Id INTEGER PRIMARY KEY AUTOINCREMENT,");
                sb.Append(" JobID int NOT NULL,");
                sb.Append(" JobNo varchar(16) NOT NULL,");
                sb.Append(" JobDescription TEXT NOT NULL,");
                sb.Append(" OrderNo varchar(50) NOT NULL,");
                sb.Append(" LineNo int NOT NULL,");
                sb.Append(" CollectionRef varchar(50) NOT NULL,");
                sb.Append("ProductCode varchar(8) NOT NULL,");
                sb.Append("ProductDescription VARCHAR(50) NOT NULL,");
                sb.Append("supplier VARCHAR(10) NOT NULL,");
                sb.Append("supplierref VARCHAR(20) NOT NULL DEFAULT '',");
                sb.Append(" QtyNotUsed real NOT NULL,");
                sb.Append(" QtyPickedUp real NOT NULL DEFAULT 0,");
                sb.Append(" QtyUsed real NOT NULL DEFAULT 0,");
                sb.Append(" QtyUsedTemp real NOT NULL DEFAULT 0,");
                sb.Append(" QtyKept real NOT NULL,");
                sb.Append(" QtyScrapped real NOT NULL,");
                sb.Append(" QtyToReturn real NOT NULL,");
                sb.Append(" ClientID char(32) NOT NULL,");
                sb.Append(" confirmed char(1) NOT NULL DEFAULT 'N',");
                sb.Append(" outcome char(32) NOT NULL DEFAULT '',");
                sb.Append(" tobetransferred char(1) NOT NULL DEFAULT 'N',");
                sb.Append(" topickupaftertransfer char(1) NOT NULL DEFAULT 'N',");
                sb.Append(" location varchar(8) NOT NULL DEFAULT '')");
                names.Add(new TDataTableDescription("stocknotused", sb.ToString(), true));

                sb = new StringBuilder();
                sb.Append("CREATE TABLE stocktakelocations (location VARCHAR(20) NOT NULL DEFAULT '')");
                names.Add(new TDataTableDescription("stocktakelocations", sb.ToString(), true));

                sb = new StringBuilder();
                sb.Append("CREATE TABLE stocktakeitems (P_Id INTEGER PRIMARY KEY AUTOINCREMENT,");
                sb.Append("Code varchar(8) NOT NULL,");
                sb.Append("description VARCHAR(50) NOT NULL,");
                sb.Append("supplier VARCHAR(10) NOT NULL,");
                sb.Append(" SystemQty real NOT NULL,");
                sb.Append(" CountedQty real NOT NULL,");
                sb.Append(" CheckedQty real NOT NULL,");
                sb.Append(" addedonhh char(1) NOT NULL DEFAULT 'N',");
                sb.Append(" checkedbyuser char(1) NOT NULL DEFAULT 'N',");
                sb.Append("mode VARCHAR(10) NOT NULL,");
                sb.Append("location VARCHAR(20) NOT NULL DEFAULT '',");
                sb.Append(" ServerID char(32) NOT NULL)");
                names.Add(new TDataTableDescription("stocktakeitems", sb.ToString(), true));

                sb = new StringBuilder();
                sb.Append("CREATE TABLE attachments (filename varchar(128) PRIMARY KEY,");
                sb.Append("jobid int,");
                sb.Append("controlname varchar(32) NOT NULL,");
                sb.Append("parentitem VARCHAR(32) NOT NULL,");
                sb.Append("dt DATETIME NOT NULL,");
                sb.Append("issketch char(1) NOT NULL DEFAULT 'N',");
                sb.Append("issignature char(1) NOT NULL DEFAULT 'N',");
                sb.Append("nosigreason VARCHAR(64),");
                sb.Append("sendtoserver char(1) NOT NULL DEFAULT 'Y',");
                sb.Append("displayinbaselistview char(1) NOT NULL DEFAULT 'Y',");
                sb.Append("serverfileid int,");
                sb.Append("filenotes text,");
                sb.Append("gpsdt DATETIME,");
                sb.Append("longitude FLOAT,");
                sb.Append("latitude FLOAT)");

                names.Add(new TDataTableDescription("attachments", sb.ToString(), true));

                sb = new StringBuilder();
                sb.Append("CREATE TABLE stocklocations (id VARCHAR(8) NOT NULL DEFAULT '',description varchar(50) NOT NULL DEFAULT '', locationtype varchar(20) NOT NULL DEFAULT '')");
                names.Add(new TDataTableDescription("stocklocations", sb.ToString(), true));

                // Expected to come from the server file, although VersionUpdater72 can create it
                // during an upgrade.
                names.Add(new TDataTableDescription("sharedsysdir", "", false));

                {
                    // Reuses the updater's CREATE statement so that both paths build the same
                    // table.
                    string ssql = TVersionUpdater.VersionUpdater77.GetOOStockLevelsQuery();
                    names.Add(new TDataTableDescription("oostock_levels", ssql, true));

                }
                {
                    string ssql = TVersionUpdater.VersionUpdater78.GetOOStockPendingChangesQuery();
                    names.Add(new TDataTableDescription("oostock_pendingchanges", ssql, true));
                }

                names.Add(new TDataTableDescription("events_archive", "CREATE TABLE events_archive (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, dt DATETIME, eventtype VARCHAR(64), event varchar(64), description VARCHAR(255), extradata varchar(255))", true));
                return names;
            }

            private TDataTableDescriptionList m_SystemDataTables;
            /// <summary>
            /// Built once per TSystemDatabase and reused by the verify and create passes.
            /// </summary>
            public TDataTableDescriptionList SystemDataTables
            {
                get
                {
                    if (m_SystemDataTables == null)
                    {
                        m_SystemDataTables = GetSystemDataTables();
                    }
                    return m_SystemDataTables;
                }
            }

            /// <summary>
            /// Walks the table descriptions in order and stops at the first missing table. A
            /// missing server-provided table throws, while a missing locally created table returns
            /// false, so the caller can run CreateSystemDataTABLES and check again.
            /// </summary>
            public bool VerifySystemDataTABLES()
            {
                foreach (TDataTableDescription dataTable in SystemDataTables)
                {
                    if (!TDatabasesBase.VerifyDataTable(dataTable, SystemDatabaseName))
                    {
                        Log.WriteLog("System data tables are NOT correct", ELogType.ExtendedInfo);
                        if (!dataTable.InternalCreated)
                        {
                            // The exception reaches CreateSystemDatabase's catch when called from
                            // there, which turns the download into a failure.
                            throw new Exception("Error during checking datatable [" + dataTable.Name + "] in system database which should be created by the server. It doesn't exist");
                        }
                        return false;
                    }
                }
                Log.WriteLog("System data tables are correct", ELogType.ExtendedInfo);
                return true;
            }

            /// <summary>
            /// Creates the locally defined tables that are missing. Tables that already exist and
            /// server-provided tables are skipped.
            /// </summary>
            public void CreateSystemDataTABLES()
            {
                foreach (TDataTableDescription dataTable in SystemDataTables)
                {
                    if (dataTable.InternalCreated)
                    {
                        TDatabasesBase.CreateDataTable(SystemDatabaseName, dataTable);
                    }
                }
            }

            private string m_SystemDatabaseName = "";
            public string SystemDatabaseName
            {
                get
                {
                    return m_SystemDatabaseName;
                }
            }

            private string m_SystemDatabaseFile = "";
            public string SystemDatabaseFile
            {
                get
                {
                    return m_SystemDatabaseFile;
                }
            }

            /// <summary>
            /// Key in the shared preferences store, separate from the sysdir in the database, so
            /// the flag survives deletion of the database file.
            /// </summary>
            private const string HAS_SYSTEM_DATABASE_BEEN_RESET_KEY = "system.db.beenreset";

            /// <summary>
            /// Defaults to false when never written. CreateSystemDatabase sets it to true before it
            /// downloads.
            /// </summary>
            public bool HasSystemDBBeenReset
            {
                get
                {
                    return AppStorage.GetAppStorageInstance().SharedPreferencesManager.GetBool(HAS_SYSTEM_DATABASE_BEEN_RESET_KEY, false);
                }
                set
                {
                    AppStorage.GetAppStorageInstance().SharedPreferencesManager.PutBool(HAS_SYSTEM_DATABASE_BEEN_RESET_KEY, value);
                }
            }

            /// <summary>
            /// Replaces the local system database with a fresh copy from the server. It returns
            /// true only when a positive file id came back, the download succeeded and the download
            /// and table check did not throw. Failure details come back through the out parameters.
            /// </summary>
            public bool CreateSystemDatabase(out bool wasSystemDBIDEmpty, out ServerResponseData keyRequestResponseData, out MobileCommunicationStatusData fileDownloadResponseData, out Exception downloadException)
            {
                // All out parameters are set first, so they have defined values on every path,
                // including the exception path.
                downloadException = null;
                fileDownloadResponseData = null;
                keyRequestResponseData = null;
                wasSystemDBIDEmpty = false;

                bool dbDownloadedSuccessfully = false;
                try
                {
                    //== Make sure that Connect is not using it
                    DeleteSystemDatabase();
                    // Set right after the old file is deleted and before the download, so the flag
                    // is true even when the download then fails.
                    HasSystemDBBeenReset = true;
                    Processing.Update("Downloading system database from server", ELogType.ExtendedInfo);
                    // Server-side shared preferences are cleared before the request is sent.
                    TSharedPrefSetupBase.Server.ResetAll();
                    keyRequestResponseData = GetKeyRequestData();
                    ConnectMessage cm = keyRequestResponseData.GetConnectReplyMatchingSentCommandList();

                    // A missing reply or a non-ok result skips the download without an alert and
                    // returns false, with keyRequestResponseData left for the caller to inspect.
                    if (cm != null && cm.CHeader.ResultType == ConnectMessageHeader.EResultType.ok)
                    {
                        // The reply's Result text is the file id. Text that converts to zero or
                        // below takes the alert branch and sets wasSystemDBIDEmpty.
                        int systemDatabaseFileID = GetSystemDatabaseFileID(cm);

                        Log.WriteLog("Server send the file ID for system database: [" + systemDatabaseFileID.ToString() + "]", ELogType.ExtendedInfo);
                        if (systemDatabaseFileID > 0)
                        {
                            // Downloads straight onto the system database path. The old file was
                            // already removed, so there is no temp file here.
                            fileDownloadResponseData = BaseHttpFuncs.DownloadFile(systemDatabaseFileID, SystemDatabaseFile, true, true);
                            if (fileDownloadResponseData != null && fileDownloadResponseData.ResponseStatus == CommunicationStatus.Successful)
                            {
                                // Marks job data as downloaded as soon as the file arrives, before
                                // the table check.
                                TSharedPrefSetupBase.Server.Jobs.AllDownloaded = true;
                                // The boolean result is ignored. Only an exception from a missing
                                // server-provided table stops success, through the catch below.
                                VerifySystemDataTABLES();
                                dbDownloadedSuccessfully = true;
                            }
                        }
                        else
                        {
                            AlertHandler.SendAlert(3129, "File id for system database is empty!");
                            wasSystemDBIDEmpty = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Handed back to the caller so it can report the error; the method itself
                    // still just returns false.
                    downloadException = ex;
                    AlertHandler.SendAlert(5429, "A problem occurred downloading the system database", ex, 3);
                }
                return dbDownloadedSuccessfully;
            }


            /// <summary>
            /// Sends the DATABASE/FILE/SYSTEM request with SYSTEM_DATABASE_VERSION and returns the
            /// raw response. If port detection finds a different file port, that port is used for
            /// this one request. The user's port and the connection state are then restored in the
            /// finally block.
            /// </summary>
            private static ServerResponseData GetKeyRequestData()
            {
                ServerResponseData result;
                string oldPort = "", tempPort;
                bool portChanged = false;
                // Saved before port detection so that the previous ServerConnected value can be
                // put back on both paths.
                bool backupServerConnectedValue = BaseHttpFuncs_Core.ServerConnected;
                try
                {
                    //save user entered port to make sure the entered value is preserved
                    tempPort = FileServerPortManager.DetectFilePort(out portChanged);
                    oldPort = "";
                    //make sure the ping detected value is used if different, after the normal value is restored
                    if (portChanged)
                    {
                        // The user's port is kept in oldPort and swapped for the detected one, and
                        // the finally block swaps it back.
                        oldPort = TSetupBase.User.ServerPort;
                        TSetupBase.User.ServerPort = tempPort;
                    }
                    else
                    {
                        // When the port did not change, the connection state is put back at once
                        // rather than in the finally block.
                        BaseHttpFuncs_Core.ServerConnected = backupServerConnectedValue;
                    }

                    // The empty arguments leave the other message fields unset. The version tells
                    // the server which schema the client expects.
                    ConnectMessage cmGetDatabase = BaseHttpFuncs.CreateConnectMessage("DATABASE", "FILE", "SYSTEM", "", SYSTEM_DATABASE_VERSION.ToString(), "");
                    if (TSetupBase.IsNewStockAndDataTransferEnabled())
                    {
                        // Adds the master settings XML to the request's data section, only when
                        // the new stock and data transfer is enabled.
                        AppendSettings(cmGetDatabase);
                    }
                    // The 600 is passed through as this request's timeout argument to
                    // SendConnectDocumentNow.
                    result = BaseHttpFuncs.SendConnectDocumentNow(cmGetDatabase, 600);
                }
                finally
                {
                    if (portChanged)
                    {
                        TSetupBase.User.ServerPort = oldPort;
                        BaseHttpFuncs_Core.ServerConnected = backupServerConnectedValue;
                    }
                }

                return result;
            }


            private static void AppendSettings(ConnectMessage cmGetDatabase)
            {
                XmlNode masterSettingsForSystemDB = Settings.GetMasterSettingsForSystemDB();
                cmGetDatabase.CData.LoadFromXML(masterSettingsForSystemDB);
            }

            /// <summary>
            /// Fixes the database name as "system" and the file path from the databases folder at
            /// construction time.
            /// </summary>
            public TSystemDatabase()
            {
                m_SystemDatabaseName = "system";
                m_SystemDatabaseFile = TSetupBase.Dirs.DatabasesFolder + TDirectoriesBase.FileSep + m_SystemDatabaseName + ".db";
            }

            #region Methods:Private
            /// <summary>
            /// The server returns the file id as the result text. Its parsing is left to
            /// TConverting.ToInt.
            /// </summary>
            private int GetSystemDatabaseFileID(ConnectMessage aServerResponse)
            {
                return TConverting.ToInt(aServerResponse.CHeader.Result);
            }
            #endregion

            /// <summary>
            /// Removes the system database file and the company logo. An empty file name throws
            /// before anything is deleted.
            /// </summary>
            public void DeleteSystemDatabase()
            {
                if (SystemDatabaseFile == "")
                {
                    throw new DataMissingValue("SystemDatabaseFile", SystemDatabaseFile, "Unknown system database file name", 3118);
                }
                if (File.Exists(SystemDatabaseFile))
                {
                    // The connection is closed before the delete, so the file is not held open
                    // while it is removed.
                    DatabaseSQLite.DisconnectFromDB(SystemDatabaseName);
                    File.Delete(SystemDatabaseFile);
                }
                try
                {
                    // Logo deletion errors are only logged, so a locked or missing logo never
                    // stops the reset of the system database.
                    File.Delete(TSetupBase.Files.CompanyLogo);
                }
                catch (Exception ex) 
                {
                    Log.WriteLog("A problem occurred deleting the company logo. Details: [" + ex.Message + "]", ELogType.ExtendedInfo);
                }
            }

            #region Methods:Rules

            private TVersionUpdaterList m_VersionUpdaters;
            /// <summary>
            /// Built on first use, which runs the constructor-time work of all updaters. In the
            /// shown code this happens inside UpdateSystemDataBase, so it only happens when an
            /// upgrade is actually needed.
            /// </summary>
            private TVersionUpdaterList VersionUpdaters
            {
                get
                {
                    if (m_VersionUpdaters == null)
                    {
                        m_VersionUpdaters = new TVersionUpdaterList();
                    }
                    return m_VersionUpdaters;
                }
            }

            /// <summary>
            /// Returns the highest version recorded in databaseversions. A FormatException while
            /// converting it is alerted and rethrown to the caller; other exceptions pass through
            /// without an alert.
            /// </summary>
            public int GetSystemDatabaseVersion()
            {
                int version = 0;

                try
                {
                    string sql = "SELECT MAX(version) FROM databaseversions";
                    version = TConverting.ToInt(DatabaseSQLite.ExecuteScalar(TSetupBase.Database.SystemDatabase.ConnectionString, sql).ToString());
                }
                catch (FormatException ex)
                {
                    AlertHandler.SendAlert(5801, "Error during parsing verion for system database", ex);
                    throw;
                }

                return version;
            }

            /// <summary>
            /// Applies every missing version in ascending order, then reads the version back. It
            /// returns true when the database is at or above SYSTEM_DATABASE_VERSION, or was
            /// already there.
            /// </summary>
            public bool VerifySystemDatabaseVersion()
            {
                int version = GetSystemDatabaseVersion();

                Log.WriteLog("Current system database version (from file) is: " + version.ToString(), ELogType.ExtendedInfo);

                if (version < SYSTEM_DATABASE_VERSION)
                {
                    Log.WriteLog("Updating database version to " + SYSTEM_DATABASE_VERSION.ToString(), ELogType.ExtendedInfo);
                    // Example: a file at version 77 runs 78, 79 and 80 in turn, and each step
                    // inserts its own databaseversions row. A file already at 80 or higher runs
                    // nothing.
                    for (int i = (version + 1); i <= SYSTEM_DATABASE_VERSION; i++)
                    {
                        UpdateSystemDataBase(i);
                    }
                    // Re-reads MAX(version) instead of trusting the loop, so a step whose version
                    // insert threw leaves the result false.
                    return (GetSystemDatabaseVersion() >= SYSTEM_DATABASE_VERSION);
                }
                else
                {
                    Log.WriteLog("System database version is up to date (" + SYSTEM_DATABASE_VERSION.ToString() + ")", ELogType.ExtendedInfo);
                }
                return true;
            }

            /// <summary>
            /// Runs one version's SQL statements in order, then its stored procedure if it has one,
            /// then records the version. A version with no updater or a null updater only gets the
            /// record.
            /// </summary>
            private void UpdateSystemDataBase(int aVersion)
            {
                if (VersionUpdaters.ContainsKey(aVersion))
                {
                    if (VersionUpdaters[aVersion] != null)
                    {
                        foreach (string sql in VersionUpdaters[aVersion].SQLs)
                        {
                            if (sql.Trim() != "")
                            {
                                //only log errors and continue if there is a problem - cos of later datatable edit.
                                try
                                {
                                    DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteErrorLog(ex);
                                }
                            }
                        }
                        // Runs after all the SQL statements and is not caught here. An exception
                        // from it propagates, and the version row below is not inserted.
                        if (VersionUpdaters[aVersion].StoredProcedure != null)
                        {
                            VersionUpdaters[aVersion].StoredProcedure();
                        }
                    }
                }
                // Every applied version adds a row holding the version, the current time as
                // yyyy-MM-dd HH:mm:ss and a fixed description. GetSystemDatabaseVersion takes the
                // MAX over these rows, so repeated rows for one version do no harm.
                string sqlInsert = "INSERT INTO databaseversions VALUES(" + DatabaseSQLite.Sanitize(aVersion.ToString()) + ",'"+TConverting.GetCurrentDT().ToString("yyyy-MM-dd HH:mm:ss")+"','Updated by Connect Mobile')";
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sqlInsert);
            }
            #endregion
        }
	}
}
