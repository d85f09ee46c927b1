/*
 * Wraps Mono.Data.Sqlite in static methods that keep one open connection per database file and run
 * every query under a single lock. Callers pass a connection string such as the one DBConnString
 * builds. ExecuteScalar, ExecuteQuery, ExecuteNonQuery and both ExecuteBulk overloads take the
 * lock, get a connection from AddOrOpenConnection, run the command and wrap failures in
 * TSQLException. When a failure's text names an InvalidOperationException, they also drop the
 * cached connection. CloseDatabases throws the whole cache away; the next call rebuilds it and
 * rereads the journal mode from shared preferences. The rest are typed scalar readers,
 * quote-escaping Sanitize overloads for building SQL text, and DataRow field readers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Security;
using System.Text;
using System.IO;
using Aldator.Common;

using Mono.Data.Sqlite;

namespace Aldator.Connect.Common
{
    using Common = Aldator.Common;

    /// <summary>
    /// Holds only static state, so every caller in the process shares the same connection cache and
    /// the same lock.
    /// </summary>
    public class DatabaseSQLite
    {
        /// <summary>
        /// ExecuteSpecialQuery matches this token without regard to case and answers it without
        /// touching a database.
        /// </summary>
        public const string SPECIAL_QUERY_GPS = "CURRENTGPS";
        /// <summary>
        /// The lock for the cache and for every command run. Monitor is re-entrant for the thread
        /// that holds it, so the WAL checkpoint that AddOrOpenConnection runs through ExecuteQuery
        /// can take it again without deadlocking.
        /// </summary>
        private static Object m_threadObject = new object();
        /// <summary>
        /// Maps a database file stem (from pluckdb) to its open SqliteConnection, stored as object.
        /// CloseDatabases sets it to null, and AddOrOpenConnection recreates it on the next use.
        /// </summary>
        public static Dictionary<string, Object> conns = new Dictionary<string, object>();

        /// <summary>
        /// The shared-preferences key under which the journal mode is kept.
        /// </summary>
        public const string JOURNAL_MODE = "JournalMode";
        /// <summary>
        /// When not empty, AddOrOpenConnection appends this value to each new connection string as
        /// "journal mode=&lt;value&gt;;". Only the exact value "WAL" triggers the checkpoint step.
        /// </summary>
        public static string journalmode = "";

        /// <summary>
        /// Runs once, before the first use of the class. If the key is missing, it first stores the
        /// current empty value, so the key exists from then on, and then reads whatever is stored.
        /// If SharedPreferencesManager is null, journalmode stays empty.
        /// </summary>
        static DatabaseSQLite()
        {
            Common.DataStorage.AppStorage storage = Common.DataStorage.AppStorage.GetAppStorageInstance();
            if (storage.SharedPreferencesManager != null)
            {
                if (!Common.DataStorage.AppStorage.GetAppStorageInstance().SharedPreferencesManager.DoesKeyExist(JOURNAL_MODE))
                {
                    storage.SharedPreferencesManager.PutString(JOURNAL_MODE, DatabaseSQLite.journalmode);
                }
                journalmode = storage.SharedPreferencesManager.GetString(JOURNAL_MODE, "");
            }
            Common.Log.WriteLog("DatabaseSQLite: journal_mode=" + journalmode, Common.ELogType.EDev);
        }

        /// <summary>
        /// Builds a connection string such as "Data Source=&lt;path&gt;;Version=3;". The trailing
        /// semicolon lets AddOrOpenConnection append the journal mode directly, and the ".db" in
        /// the path is what pluckdb keys the cache on.
        /// </summary>
        public static string DBConnString(string aDataBaseName)
        {
            return string.Format("Data Source={0};Version=3;", TSetupBase.Database.GetDatabasePath(aDataBaseName));
        }

        /// <summary>
        /// Closes every cached connection through CloseDatabases.
        /// </summary>
        public static void DisconnectFromDBs()
        {
            CloseDatabases();
        }

        /// <summary>
        /// Delegates to CloseDatabases, which closes every cached connection and not only the one
        /// for aDbName.
        /// </summary>
        public static void DisconnectFromDB(string aDbName)
        {
            CloseDatabases();
        }

        /// <summary>
        /// A database that opens and answers SELECT SQLITE_VERSION() with a row returns true and
        /// records the version string in TSetupBase.GeneralInfo. If no connection can be made,
        /// ExecuteQuery returns an empty table, which gives false. A failing query throws
        /// TSQLException out of this method instead of returning false.
        /// </summary>
        public static bool CheckConnection(string aConnectionString)
        {
            System.Data.DataTable dt;
            dt = DatabaseSQLite.ExecuteQuery(aConnectionString, "SELECT SQLITE_VERSION()");
            if (dt != null)
            {
                if (dt.Rows.Count > 0)
                {
                    TSetupBase.GeneralInfo.SqliteVersion = dt.Rows[0][0].ToString();
                    Common.Log.WriteLog("SQLite CheckConnection ok, version: " + TSetupBase.GeneralInfo.SqliteVersion, Common.ELogType.EDev);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Takes the same lock as the Execute methods, so it cannot close a connection while
        /// another thread is using it.
        /// </summary>
        public static void CloseDatabases()
        {
            lock (m_threadObject)
            {
            if (conns != null)
            {
                if (conns.Count > 0)
                {
                    foreach (object obj in conns.Values)
                    {
                        (obj as Mono.Data.Sqlite.SqliteConnection).Close();
                        (obj as Mono.Data.Sqlite.SqliteConnection).Dispose();
                    }
                }
            }
            // Nulling the map, rather than clearing it, tells AddOrOpenConnection to rebuild it
            // and reread the journal mode on the next call.
            conns = null;
            // Clears the provider's pools and then waits for pending finalizers, so that closed
            // connection objects have been finalized before this method returns.
            Mono.Data.Sqlite.SqliteConnection.ClearAllPools();
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            }
        }

        // separate dl name and path
        private static string pluckdb(string dbs)
        {
            // Returns the file stem between the last '/' before the first ".db" and that ".db".
            // For example, "Data Source=/data/db/system.db;Version=3;" gives "system". It returns
            // "" when ".db" is missing or at index 0. Databases with the same stem in different
            // folders share one cache key.
            string result = "";
            int i = dbs.IndexOf(".db");
            if (i > 0)
            {
                int k = i;
                // Walks back from the ".db" to the nearest '/', stopping at index 0 if there is
                // none.
                while (k > 0 && dbs[k] != '/')
                {
                    k--;
                }
                result = dbs.Substring(k + 1, i - k - 1);
            }
            return result;
        }

        /// <summary>
        /// Logs each file named db + ".db" in the databases folder, then every file sharing its
        /// stem, such as WAL or SHM side files, with size and timestamps. Output goes to the app
        /// log, and also to the Android log in beta builds.
        /// </summary>
        public static void LogDatabaseFiles(string caller, string db)
        {
            string dbpath = TSetupBase.Dirs.DatabasesFolder;
            // db is a bare stem here, not a connection string, so the pattern is a plain file name
            // such as "system.db".
            string[] dbfiles = Directory.EnumerateFiles(dbpath, db + ".db").ToArray();
            foreach (string dbfile in dbfiles)
            {
                string pluckedname = System.IO.Path.GetFileName(dbfile);
                string detected = "  Detected database " + pluckedname;
                if (TSetupBase.GeneralInfo.IsBetaVersion)
                {
                    Android.Util.Log.Debug(caller, detected);
                }
                Common.Log.WriteLog("SQLite " + caller + ": " + detected, Common.ELogType.EDev);
                // Strips ".db" and adds ".*", so "system.db" becomes "system.*", which also
                // matches "system.db-wal".
                string starname = pluckedname.Replace(".db", "") + ".*";
                string[] dbfiles2 = Directory.EnumerateFiles(dbpath, starname).ToArray();
                foreach (string dbfile2 in dbfiles2)
                {
                    // EnumerateFiles already returns paths under dbpath, and Path.Combine returns
                    // its second argument unchanged when that argument is rooted.
                    FileInfo fi = new FileInfo(System.IO.Path.Combine(dbpath, dbfile2));
                    long size = fi.Length;
                    DateTime created = fi.CreationTime;
                    DateTime lastModified = fi.LastWriteTime;
                    detected = "    Detected database file " + dbfile2 + " (size " + size + ") cr: " + created + " lm: " + lastModified;
                    if (TSetupBase.GeneralInfo.IsBetaVersion)
                    {
                        Android.Util.Log.Debug(caller, detected);
                    }
                    Common.Log.WriteLog("SQLite " + caller + ": " + detected, Common.ELogType.EDev);
                }
            }
        }

        /// <summary>
        /// Must be called with m_threadObject held, as every Execute method does, because it reads
        /// and changes conns without locking. A new connection is opened only once, when it is
        /// added; a cached one is returned as it stands, without being checked or reopened. It
        /// returns null for an empty string or one without a usable ".db" stem.
        /// </summary>
        private static Mono.Data.Sqlite.SqliteConnection AddOrOpenConnection(string db)
        {
            // seek an existing connection for a particular database, else create one

            Mono.Data.Sqlite.SqliteConnection result = null;
            if (db == "")
            {
                return result;
            }
            string plucked = pluckdb(db);
            if (plucked == "")
            {
                return result;
            }
            // The first call after start-up or after CloseDatabases rebuilds the map and rereads
            // the journal mode. A changed preference therefore takes effect only for connections
            // opened after that point.
            if (conns == null)
            {
                Android.Util.Log.Debug("SQLite AddOrOpenConnection", " Creating conns");
                conns = new Dictionary<string, object>();
                // get journal mode if set
                journalmode = "";
                Common.DataStorage.AppStorage storage = Common.DataStorage.AppStorage.GetAppStorageInstance();
                if (storage.SharedPreferencesManager != null)
                {
                    journalmode = storage.SharedPreferencesManager.GetString(JOURNAL_MODE, "");
                }
                Common.Log.WriteLog("SQLite journal_mode=" + journalmode, Common.ELogType.EDev);
            }
            if (!conns.ContainsKey(plucked))
            {
                string detected = "";
                // With journalmode "WAL", "Data Source=/x/system.db;Version=3;" becomes "Data
                // Source=/x/system.db;Version=3; journal mode=WAL;".
                if (journalmode != "")
                {
                    detected = "Adding conn " + plucked + " (" + db + " journal mode=" + journalmode + ";)";
                    conns.Add(plucked, new Mono.Data.Sqlite.SqliteConnection(db + " journal mode=" + journalmode + ";"));
                }
                else
                {
                    detected = "Adding conn " + plucked + " (" + db + ")";
                    conns.Add(plucked, new Mono.Data.Sqlite.SqliteConnection(db));
                }

                int dbg = 1;
                result = (Mono.Data.Sqlite.SqliteConnection)conns[plucked];


                // Only a newly added connection is opened here. If Open throws, the unopened
                // connection stays in conns and is returned as is on later calls until
                // ClearConnection or CloseDatabases removes it.
                result.Open();
                if (dbg != 0)
                {
                    if (TSetupBase.GeneralInfo.IsBetaVersion)
                    {
                        Android.Util.Log.Debug("SQLite AddOrOpenConnection", detected);
                    }
                    Common.Log.WriteLog("SQLite AddOrOpenConnection: " + detected, Common.ELogType.EDev);
                    LogDatabaseFiles("AddOrOpenConnection", plucked);
                    // if wal, run a wal checkpoint here
                    if (journalmode == "WAL")
                    {
                        // The checkpoint always runs on the system database's connection,
                        // whichever database was just opened. If the system database is not cached
                        // yet, ExecuteQuery re-enters this method and opens it first.
                        string checkpointSql = "PRAGMA wal_checkpoint";
                        DataTable dt2 = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, checkpointSql);
                        if (dt2 != null)
                        {
                            if (dt2.Rows.Count > 0)
                            {
                                string col1 = dt2.Rows[0][0].ToString();
                                string col2 = dt2.Rows[0][1].ToString();
                                string col3 = dt2.Rows[0][2].ToString();
                                detected = "PRAGMA wal_checkpoint col1: " + col1 + ", col2: " + col2 + ", col3: " + col3;
                                if (TSetupBase.GeneralInfo.IsBetaVersion)
                                {
                                    Android.Util.Log.Debug("SQLite AddOrOpenConnection", detected);
                                }
                                Common.Log.WriteLog("SQLite AddOrOpenConnection: " + detected, Common.ELogType.EDev);
                            }
                        }
                        LogDatabaseFiles("AddOrOpenConnection (post WAL checkpoint)", plucked);
                    }
                }
            }
            else
            {
                result = (Mono.Data.Sqlite.SqliteConnection)conns[plucked];
            }
            return result;
        }


        /// <summary>
        /// Removes the cached entry without closing or disposing it, so the next
        /// AddOrOpenConnection for this database builds and opens a fresh connection. It is called
        /// from the Execute methods' catch blocks, while the lock is still held.
        /// </summary>
        public static void ClearConnection(string db)
        {
            if (db == "")
            {
                return;
            }
            string plucked = pluckdb(db);
            if (plucked == "")
            {
                return;
            }
            if (conns == null)
            {
                return;
            }
            if (conns.ContainsKey(plucked))
            {
                Common.Log.WriteLog("SQLite ClearConnection (" + plucked + ")", Common.ELogType.EError);
                conns.Remove(plucked);
            }
        }

        
        /// <summary>
        /// Takes the lock with the lockTaken form of Monitor.Enter, so finally releases it only if
        /// it was really acquired. The early return for a missing connection gives null and still
        /// passes through finally.
        /// </summary>
        public static object ExecuteScalar(string aConnString, string aQueryString, bool aWrite2Log, Common.ELogLevel aLogLevel)
        {
            bool lockTaken = false;
            object result = null;
            try
            {
                System.Threading.Monitor.Enter(m_threadObject, ref lockTaken);

                Mono.Data.Sqlite.SqliteConnection conn = AddOrOpenConnection(aConnString);
                if (conn == null)
                {
                    Common.Log.WriteLog("ExecuteScalar - no connection", Common.ELogType.EError);
                    return result;
                }
                using (Mono.Data.Sqlite.SqliteCommand dbCommand = new Mono.Data.Sqlite.SqliteCommand(aQueryString, conn))
                {
                    try
                    {
                        result = dbCommand.ExecuteScalar();
                        if (aWrite2Log)
                        {
                            // The query and its result are logged escaped for XML, at the caller's
                            // level and only when aWrite2Log is set.
                            string sql = SecurityElement.Escape(aQueryString);
                            if (result == null)
                            {
                                Common.Log.WriteLog(aLogLevel, sql + " gave result null", Common.ELogType.EDbg);
                            }
                            else
                            {
                                Common.Log.WriteLog(aLogLevel, sql + " gave result: " + result.ToString(), Common.ELogType.EDbg);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        string strq = "Qry: " + SecurityElement.Escape(aQueryString);
                        string strx = " Exc: " + SecurityElement.Escape(ex.ToString());
                        Common.Log.WriteLog("SQLite ExecuteScalar " + strq + strx, Common.ELogType.EError);
                        // Matching on the exception text also catches an InvalidOperationException
                        // nested as an inner exception. Dropping the cached connection makes the
                        // next call reopen it.
                        if (ex.ToString().Contains("System.InvalidOperationException"))
                        {
                            ClearConnection(aConnString);
                        }
                        // This TSQLException (3840) is caught by the outer handler below, so
                        // callers receive a 3839 whose inner exception is this 3840.
                        throw new Common.Exceptions.TSQLException(3840, aQueryString, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Common.Exceptions.TSQLException(3839, aQueryString, ex);
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(m_threadObject);
            }
            return result;
        }

        /// <summary>
        /// aKeepDeclaredSizes false builds the columns from their types only (FillDatatable): SQLite
        /// keeps a value longer than its column's declared CHAR(n), which the load would refuse.
        /// </summary>
        public static System.Data.DataTable ExecuteQuery(string aConnString, string aSQL, bool aSaveInLog, Common.ELogLevel aLogLevel = ELogLevel.EMed, Dictionary<string, object> aParameters = null, bool aKeepDeclaredSizes = true)
        {
            System.Data.DataTable result = new System.Data.DataTable();
            bool lockTaken = false;
            try
            {
                if (aSaveInLog)
                {
                    // SQL longer than 200 characters is logged as "(short) " plus its first 200
                    // characters plus "...". Logging happens before the lock is taken.
                    string strsql = SecurityElement.Escape((aSQL.Length > 200) ? "(short) " + aSQL.Substring(0, 200) + "..." : aSQL);
                    Common.Log.WriteLog(aLogLevel, strsql, Common.ELogType.EDbg);
                }
                System.Threading.Monitor.Enter(m_threadObject, ref lockTaken);
                Mono.Data.Sqlite.SqliteConnection conn = AddOrOpenConnection(aConnString);
                if (conn == null)
                {
                    Common.Log.WriteLog("ExecuteQuery - no connection", Common.ELogType.EError);
                    // With no connection the result is an empty DataTable, not null.
                    return result;
                }
                using (Mono.Data.Sqlite.SqliteCommand mySqlCommand = new Mono.Data.Sqlite.SqliteCommand(aSQL, conn))
                {
                    AddParameters(mySqlCommand, aParameters);
                    if (!aKeepDeclaredSizes)
                    {
                        FillDatatable(mySqlCommand, result);
                        return result;
                    }
                    // SingleResult loads only the first result set. DataTable.Load also takes the
                    // reader's column schema, including declared sizes, which is why
                    // aKeepDeclaredSizes false goes through FillDatatable instead.
                    Mono.Data.Sqlite.SqliteDataReader dataAdapter = mySqlCommand.ExecuteReader(CommandBehavior.SingleResult);
                    result.Load(dataAdapter);
                }
            }
            catch (Exception ex)
            {
                string strq = "Qry: " + SecurityElement.Escape(aSQL);
                string strx = " Exc: " + SecurityElement.Escape(ex.ToString());
                Common.Log.WriteLog("SQLite ExecuteQuery " + strq + strx, Common.ELogType.EError);
                if (ex.ToString().Contains("System.InvalidOperationException"))
                {
                    ClearConnection(aConnString);
                }
                throw new Common.Exceptions.TSQLException(3840, aSQL, ex);
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(m_threadObject);
            }
            return result;
        }

        /// <summary>
        /// Follows the same lock, log-truncation and error pattern as ExecuteQuery, but discards
        /// any row count.
        /// </summary>
        public static void ExecuteNonQuery(string aConnString, string aSQL, bool aSaveInLog, Common.ELogLevel aLogLevel = ELogLevel.EMed, Dictionary<string, object> aParameters = null)
        {
            bool lockTaken = false;
            try
            {
                if (aSaveInLog)
                {
                    string sql = SecurityElement.Escape((aSQL.Length > 200) ? "(short) " + aSQL.Substring(0, 200) + "..." : aSQL);
                    Common.Log.WriteLog(aLogLevel, sql, Common.ELogType.EDbg);
                }
                System.Threading.Monitor.Enter(m_threadObject, ref lockTaken);
                Mono.Data.Sqlite.SqliteConnection conn = AddOrOpenConnection(aConnString);
                if (conn == null)
                {
                    Common.Log.WriteLog("ExecuteNonQuery - no connection", Common.ELogType.EError);
                    return;
                }
                using (Mono.Data.Sqlite.SqliteCommand mySqlCommand = new Mono.Data.Sqlite.SqliteCommand(aSQL, conn))
                {
                    AddParameters(mySqlCommand, aParameters);
                    mySqlCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                string strq = "Qry: " + SecurityElement.Escape(aSQL);
                string strx = " Exc: " + SecurityElement.Escape(ex.ToString());
                Common.Log.WriteLog("SQLite ExecuteNonQuery " + strq + strx, Common.ELogType.EError);
                if (ex.ToString().Contains("System.InvalidOperationException"))
                {
                    ClearConnection(aConnString);
                }
                throw new Common.Exceptions.TSQLException(3840, aSQL, ex);
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(m_threadObject);
            }
        }

        /// <summary>
        /// Joins the statements into one script such as "BEGIN TRANSACTION;s1;\r\ns2;\r\nCOMMIT
        /// TRANSACTION;" and runs it as a single command. An empty list runs just BEGIN and COMMIT.
        /// The whole script is logged untruncated when aWrite2Log is set. A statement that opens
        /// its own transaction makes the script fail with a nested-transaction error.
        /// </summary>
        public static void ExecuteBulk(string aConnString, List<string> aBulkInsert, bool aWrite2Log, Common.ELogLevel aLogLevel)
        {
            bool lockTaken = false;
            StringBuilder sb = new StringBuilder();
            try
            {
                sb.Append("BEGIN TRANSACTION;");
                foreach (string s in aBulkInsert)
                {
                    sb.Append(s + ";\r\n");
                }
                sb.Append("COMMIT TRANSACTION;");
                if (aWrite2Log)
                {
                    Common.Log.WriteLog(aLogLevel, sb.ToString() + ", Insert count - " + aBulkInsert.Count.ToString(), Common.ELogType.EDbg);
                }
                System.Threading.Monitor.Enter(m_threadObject, ref lockTaken);

                Mono.Data.Sqlite.SqliteConnection conn = AddOrOpenConnection(aConnString);
                if (conn == null)
                {
                    Common.Log.WriteLog("ExecuteBulk - no connection", Common.ELogType.EError);
                    return;
                }
                using (Mono.Data.Sqlite.SqliteCommand mySqlCommand = new Mono.Data.Sqlite.SqliteCommand(sb.ToString(), conn))
                {
                    try
                    {
                        mySqlCommand.ExecuteNonQuery();
                    }
                    catch
                    {
                        // Tries to undo a partly applied batch, then rethrows the original error.
                        // A failing ROLLBACK is ignored so that it cannot hide that error.
                        try
                        {
                            using (Mono.Data.Sqlite.SqliteCommand rollbackCommand = new Mono.Data.Sqlite.SqliteCommand("ROLLBACK TRANSACTION;", conn))
                            {
                                rollbackCommand.ExecuteNonQuery();
                            }
                        }
                        catch (Exception)
                        {
                            // No transaction may be open if the batch failed before BEGIN ran.
                        }
                        throw;
                    }
                }
            }
            catch (Android.Database.Sqlite.SQLiteException sqliteEx)
            {
                if (sqliteEx.Message.ToLower().Contains("cannot start a transaction within a transaction"))
                {
                    AlertHandler.SendAlert(5205, GetSqlLiteTransactionErrorString(sqliteEx, sb.ToString()), sqliteEx, 3);
                }
                throw;
            }
            catch (Exception ex)
            {
                // The message reports only the number of statements, not their text.
                throw new Common.Exceptions.TSQLException(3841, "Bulk insert with " + aBulkInsert.Count.ToString() + "rows", ex);
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(m_threadObject);
            }
        }

        /// <summary>
        /// As above, for statements that take their values as parameters: each runs as its own
        /// command with its own parameters, all in one transaction.
        /// </summary>
        public static void ExecuteBulk(string aConnString, List<TSQLStatement> aBulk, bool aWrite2Log, Common.ELogLevel aLogLevel)
        {
            bool lockTaken = false;
            try
            {
                if (aWrite2Log)
                {
                    Common.Log.WriteLog(aLogLevel, string.Join(";\r\n", aBulk.Select(s => s.SQL)) + ", Insert count - " + aBulk.Count.ToString(), Common.ELogType.EDbg);
                }
                System.Threading.Monitor.Enter(m_threadObject, ref lockTaken);

                Mono.Data.Sqlite.SqliteConnection conn = AddOrOpenConnection(aConnString);
                if (conn == null)
                {
                    Common.Log.WriteLog("ExecuteBulk - no connection", Common.ELogType.EError);
                    return;
                }
                // If any statement throws, Commit is never reached, and disposing the uncommitted
                // transaction when the using block exits rolls back every statement already run.
                using (Mono.Data.Sqlite.SqliteTransaction transaction = conn.BeginTransaction())
                {
                    foreach (TSQLStatement statement in aBulk)
                    {
                        using (Mono.Data.Sqlite.SqliteCommand mySqlCommand = new Mono.Data.Sqlite.SqliteCommand(statement.SQL, conn, transaction))
                        {
                            AddParameters(mySqlCommand, statement.Parameters);
                            mySqlCommand.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                throw new Common.Exceptions.TSQLException(3841, "Bulk insert with " + aBulk.Count.ToString() + "rows", ex);
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(m_threadObject);
            }
        }

        /// <summary>
        /// Creates columns from each field's name and .NET type only, with no size limits, then
        /// copies the rows. Two result columns with the same name make Columns.Add throw, for
        /// example "SELECT a.id, b.id".
        /// </summary>
        private static void FillDatatable(DbCommand command, DataTable dt)
        {
            using (DbDataReader reader = command.ExecuteReader())
            {
                int nFields = reader.FieldCount;
                for (int i = 0; i < nFields; ++i)
                {
                    dt.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
                }

                // BeginLoadData suspends constraint checks and notifications while rows are added,
                // and EndLoadData restores them.
                dt.BeginLoadData();
                object[] value = new object[nFields];
                while (reader.Read())
                {
                    for (int i = 0; i < nFields; ++i)
                    {
                        value[i] = reader[i];
                    }

                    // Rows.Add builds a new row from the array's values, so one buffer serves
                    // every row.
                    dt.Rows.Add(value);
                }
                dt.EndLoadData();
                reader.Close();
            }
        }

        /// <summary>
        /// Scans every position of the script case-insensitively and lists the start index of each
        /// "begin transaction" and "commit transaction", each followed by ", ". For "BEGIN
        /// TRANSACTION;x;\r\nCOMMIT TRANSACTION;" it reports begin at 0 and commit at 22. Only
        /// phrases with a single space between the words match.
        /// </summary>
        private static string GetSqlLiteTransactionErrorString(Android.Database.Sqlite.SQLiteException ex, string aCommand)
        {
            String begintransatindex = "";
            String committransatindex = "";
            String begintran = "begin transaction";
            String committran = "commit transaction";
            for (int i = 0; i < aCommand.Length; i++)
            {
                // Compares only where enough characters remain for the whole phrase, so Substring
                // never runs past the end.
                if (aCommand.Length - i >= begintran.Length)
                {
                    if (aCommand.Substring(i, begintran.Length).ToLower() == begintran)
                    {
                        begintransatindex = begintransatindex + i.ToString() + ", ";
                    }
                }
                if (aCommand.Length - i >= committran.Length)
                {
                    if (aCommand.Substring(i, committran.Length).ToLower() == committran)
                    {
                        committransatindex = committransatindex + i.ToString() + ", ";
                    }
                }
            }
            return "Cannot start a transaction within a transaction - begin transactions at indices " + begintransatindex + "; commit transactions at indices " + committransatindex + " in bulk insert.";
        }

        #region WrapperFunctions

        public static bool CheckTableExists(string aConnString, string aTableName)
        {
            // cloned from SystemDatabase.CheckTableExists()
            string q = string.Format("select count(*) from SQLite_Master where name = '{0}'", Sanitize(aTableName));
            // sqlite_master holds every named schema object, so an index, view or trigger with
            // this name also counts. The lookup is not logged.
            int count = ExecuteScalarInt(aConnString, q, false, ELogLevel.EMed);
            if (count > 0)
            {
                return true;
            }
            return false;
        }
        
        public static bool CheckColumnExists(string aConnString, string aTableName, string aColumnName)
        {
            if (!CheckTableExists(aConnString, aTableName))
            {
                return false;
            }
            DataTable dt = DatabaseSQLite.ExecuteQuery(aConnString, "PRAGMA table_info(" + Sanitize(aTableName) + ")");
            int iindex = dt.Columns.IndexOf("name");
            if (iindex == -1)
            {
                return false;
            }
            foreach (DataRow dr in dt.Rows)
            {
                // Column names are compared without regard to case.
                if (dr[iindex].ToString().ToLower() == aColumnName.ToLower())
                {
                    return true;
                }
            }
            return false;
        }

        public static int GetSystemDatabaseVersion()
        {
            int result = 0;
            try
            {
                string strQuery = "SELECT MAX(version) FROM databaseversions";
                // An empty databaseversions table makes MAX return NULL, which arrives as DBNull
                // and reaches ToInt as an empty string. Only a FormatException is alerted (5801)
                // before it is rethrown; other failures propagate as they are.
                result = TConverting.ToInt(ExecuteScalar(TSetupBase.Database.SystemDatabase.ConnectionString, strQuery).ToString());
            }
            catch (FormatException fe)
            {
                AlertHandler.SendAlert(5801, "Error during parsing verion for system database", fe);
                throw;
            }
            return result;
        }

        public static List<string> GetColumnNames(string connectionString, string tableName)
        {
            List<string> result = new List<string>();
            try
            {
                string query = "pragma table_info(" + tableName + ")";
                DataTable dt = ExecuteQuery(connectionString, query);
                foreach (DataRow dr in dt.Rows)
                {
                    object o = dr["name"];
                    if (o != null)
                    {
                        result.Add(o.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure sends alert 5750 and returns whatever names were collected, possibly
                // none, instead of throwing.
                AlertHandler.SendAlert(5750, "A problem occurred getting the column names for table [" + tableName + "]", ex, 2);
            }
            return result;
        }

        public static void CreateDatabase(string aDBFileName)
        {
            // Takes a file path, not a connection string.
            Mono.Data.Sqlite.SqliteConnection.CreateFile(aDBFileName);
        }

        
        
        
        public static System.Data.DataTable ExecuteSpecialQuery(string aQueryString)
        {
            try
            {
                if (aQueryString.ToUpper() == SPECIAL_QUERY_GPS)
                {
                    // The table has two string-typed columns and no rows.
                    DataTable dtCurGPS = new DataTable();
                    dtCurGPS.Columns.Add("Latitude");
                    dtCurGPS.Columns.Add("Longitude");
                    return dtCurGPS;
                }
                else
                {
                    // Any query other than the GPS token gives null.
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw new Common.Exceptions.TSQLException(3837, aQueryString, ex);
            }
        }

        /// <summary>
        /// Logs the query at EMed and keeps declared column sizes.
        /// </summary>
        public static System.Data.DataTable ExecuteQuery(string aConnString, string aQueryString)
        {
            return ExecuteQuery(aConnString, aQueryString, true, ELogLevel.EMed);
        }

        /// <summary>
        /// aParameters holds the values of the SQL's named parameters, keyed like "@jobid".
        /// </summary>
        public static System.Data.DataTable ExecuteQuery(string aConnString, string aSQL, Dictionary<string, object> aParameters)
        {
            return ExecuteQuery(aConnString, aSQL, true, ELogLevel.EMed, aParameters);
        }

        private static void AddParameters(Mono.Data.Sqlite.SqliteCommand aCommand, Dictionary<string, object> aParameters)
        {
            if (aParameters != null)
            {
                foreach (KeyValuePair<string, object> parameter in aParameters)
                {
                    aCommand.Parameters.AddWithValue(parameter.Key, parameter.Value);
                }
            }
        }


        public static object ExecuteScalar(string aConnString, string aQueryString)
        {
            return ExecuteScalar(aConnString, aQueryString, true, ELogLevel.EMed);
        }

        /// <summary>
        /// NULL and DBNull give "". Any other scalar must already be a string, because the cast
        /// does not convert; an integer result would throw InvalidCastException.
        /// </summary>
        public static string ExecuteScalarString(string aConnString, string aQueryString, bool aWrite2Log, Common.ELogLevel aLogLevel)
        {
            object result = ExecuteScalar(aConnString, aQueryString, aWrite2Log, aLogLevel);
            if (result != null && result != DBNull.Value)
            {
                return (string)result;
            }
            else
            {
                return "";
            }
        }

        public static string ExecuteScalarString(string aConnString, string aQueryString)
        {
            return ExecuteScalarString(aConnString, aQueryString, true, ELogLevel.EMed);
        }

        /// <summary>
        /// Converts through the value's text, so an integer 3 gives 3.0. NULL, and whatever
        /// TConverting treats as invalid text, give aDefaultFalue.
        /// </summary>
        public static double ExecuteScalarDouble(string aConnString, string aQueryString, double aDefaultFalue)
        {
            var result = ExecuteScalar(aConnString, aQueryString);
            if (result != null && result != DBNull.Value)
            {
                return TConverting.ToDouble(result.ToString(), aDefaultFalue);
            }
            else
            {
                return aDefaultFalue;
            }
        }

        public static int ExecuteScalarInt(string aConnString, string aQueryString)
        {
            return ExecuteScalarInt(aConnString, aQueryString, true, ELogLevel.EMed);
        }

        public static int ExecuteScalarInt(string aConnString, string aQueryString, bool aWrite2Log)
        {
            return ExecuteScalarInt(aConnString, aQueryString, aWrite2Log, Common.ELogLevel.EMed);
        }

        /// <summary>
        /// SQLite integers usually arrive as long and are narrowed without a range check; in the
        /// default unchecked context, 4294967297 becomes 1. NULL and DBNull give 0, so an absent
        /// value and a real zero look alike. Doubles, strings and other types throw
        /// AldatorBaseException 3878.
        /// </summary>
        public static int ExecuteScalarInt(string aConnString, string aQueryString, bool aWrite2Log, Common.ELogLevel aLogLevel)
        {
            object result = ExecuteScalar(aConnString, aQueryString, aWrite2Log, aLogLevel);
            if (result != null && result != DBNull.Value)
            {
                if (result is int)
                {
                    return (int)result;
                }
                else if (result is long)
                {
                    return (int)((long)result);
                }
                else
                {
                    throw new Common.Exceptions.AldatorBaseException(3878, "ExecuteScalarInt return type not handled - " + result.GetType().ToString());
                }

            }
            else
            {
                return 0;
            }
        }

        public static DateTime ExecuteScalarDateTime(string aConnString, string aQueryString)
        {
            return ExecuteScalarDateTime(aConnString, aQueryString, true, ELogLevel.EMed);
        }

        /// <summary>
        /// Text values are parsed by TConverting.ToDateTime with default(DateTime) as the fallback.
        /// NULL gives DateTime.MinValue.
        /// </summary>
        public static DateTime ExecuteScalarDateTime(string aConnString, string aQueryString, bool aWrite2Log, Common.ELogLevel aLogLevel)
        {
            object result = ExecuteScalar(aConnString, aQueryString, aWrite2Log, aLogLevel);
            if (result != null && result != DBNull.Value)
            {
                if (result is DateTime)
                {
                    return (DateTime)result;
                }
                else
                {
                    return TConverting.ToDateTime(result.ToString(), default(System.DateTime));
                }
            }
            else
            {
                return default(System.DateTime);
            }
        }

        public static void ExecuteNonQuery(string aConnString, string sSQL)
        {
            ExecuteNonQuery(aConnString, sSQL, true, ELogLevel.EMed);
        }

        public static void ExecuteNonQuery(string aConnString, string aSQL, Dictionary<string, object> aParameters)
        {
            ExecuteNonQuery(aConnString, aSQL, true, ELogLevel.EMed, aParameters);
        }
        
        public static void ExecuteBulk(string aConnString, List<string> aBulkInsert)
        {
            ExecuteBulk(aConnString, aBulkInsert, true, ELogLevel.EMed);
        }
        
        
        /// <summary>
        /// Booleans are stored as the letters "Y" and "N".
        /// </summary>
        public static string Sanitize(bool aInput)
        {
            if (aInput)
            {
                return "Y";
            }
            else
            {
                return "N";
            }
        }

        /// <summary>
        /// Doubles each single quote, so "it's" becomes "it''s". It adds no surrounding quotes, so
        /// callers must put the result inside '...' themselves. Null gives "".
        /// </summary>
        public static string Sanitize(string aInput)
        {
            if (aInput == null)
                return "";
            return aInput.Replace("'", "''");
        }

        public static string Sanitize(DateTime aInput)
        {
            // Uses a 24-hour format with no fractional seconds, so times differing only in
            // milliseconds give the same text.
            return Sanitize(aInput.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        public static string Sanitize(DateTime? aInput)
        {
            // A missing value gives the bare word NULL. This is an SQL NULL only where the caller
            // does not wrap it in quotes.
            if (!aInput.HasValue)
                return "NULL";
            return Sanitize(aInput.Value);
        }

        /// <summary>
        /// A missing value is replaced by aDefault before formatting.
        /// </summary>
        public static string Sanitize(int? aInput, int aDefault)
        {
            if (aInput.HasValue)
            {
                return Sanitize(aInput.Value);
            }
            else
            {
                return Sanitize(aDefault);
            }
        }

        public static string Sanitize(int aInput)
        {
            return Sanitize(aInput.ToString());
        }

        public static string Sanitize(double? aInput, double aDefault)
        {
            if (aInput.HasValue)
            {
                return Sanitize(aInput.Value);
            }
            else
            {
                return Sanitize(aDefault);
            }
        }

        public static string Sanitize(double aInput)
        {
            // ToString uses the invariant culture, so 1.5 is always "1.5".
            return Sanitize(aInput.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public static string Sanitize(decimal? aInput, decimal aDefault)
        {
            if (aInput.HasValue)
            {
                return Sanitize(aInput.Value);
            }
            else
            {
                return Sanitize(aDefault);
            }
        }

        public static string Sanitize(decimal aInput)
        {
            // decimal.ToString() follows the current culture, unlike the double overload above.
            return Sanitize(aInput.ToString());
        }

        /// <summary>
        /// Parses the text as dataType and formats it with the matching overload. Boolean.Parse
        /// accepts only "true" or "false" (case-insensitive), so "1" throws. decimal.Parse also
        /// throws on bad text. Any type not listed is escaped as plain text.
        /// </summary>
        public static string Sanitize(string aInput, Type dataType)
        {
            if (dataType == typeof(int))
            {
                return DatabaseSQLite.Sanitize(TConverting.ToInt(aInput));
            }
            else if (dataType == typeof(bool))
            {
                return DatabaseSQLite.Sanitize(Boolean.Parse(aInput));
            }
            else if (dataType == typeof(DateTime))
            {
                return DatabaseSQLite.Sanitize(TConverting.ToDateTime(aInput));
            }
            else if (dataType == typeof(double))
            {
                return DatabaseSQLite.Sanitize(TConverting.ToDouble(aInput));
            }
            else if (dataType == typeof(decimal))
            {
                return DatabaseSQLite.Sanitize(decimal.Parse(aInput));
            }
            else if (dataType == typeof(double?))
            {
                double doubleValOut;
                // Unparseable or empty text becomes null, and then the default 0. For example,
                // "abc" gives "0".
                double? v = double.TryParse(aInput, out doubleValOut) == true ? doubleValOut : (double?)null;
                return DatabaseSQLite.Sanitize(v, 0);
            }
            else if (dataType == typeof(int?))
            {
                int intValOut;
                int? v = int.TryParse(aInput, out intValOut) == true ? intValOut : (int?)null;
                return DatabaseSQLite.Sanitize(v, 0);
            }
            else
            {
                return DatabaseSQLite.Sanitize(aInput);
            }
        }

        public static string SanitizePostCode(string aInput)
        {
            // Upper-cases the text and removes every space character before escaping, so "x1 2y"
            // becomes "X12Y". Tabs are kept.
            return Sanitize(Regex.Replace(aInput.ToUpper(), " ", ""));
        }

        public static bool IsFieldNull(Object field)
        {
            // A database NULL in a DataRow arrives as DBNull, which this check matches by type
            // name.
            if (field == null || field.GetType().Name == "DBNull")
            {
                return true;
            }
            return false;
        }


        public static DateTime LoadDateTimeFromField(System.Data.DataRow aDataRow, string aFieldName)
        {
            return DatabaseSQLite.LoadDateTimeFromField(aDataRow, aFieldName, default(System.DateTime));
        }

        public static bool LoadBoolFromField(System.Data.DataRow aDataRow, string aFieldName, bool aDefaultValue)
        {
            // A database NULL arrives as DBNull with empty text, which TConverting.ToBoolean
            // resolves with aDefaultValue.
            return TConverting.ToBoolean(LoadStringFromField(aDataRow, aFieldName, ""), aDefaultValue);
        }

        /// <summary>
        /// The DataRow indexer throws if the column does not exist. A database NULL arrives as
        /// DBNull, whose ToString is empty, so it gives "" rather than aDefaultValue.
        /// </summary>
        public static string LoadStringFromField(System.Data.DataRow aDataRow, string aFieldName, string aDefaultValue = "")
        {
            object vo = aDataRow[aFieldName];
            if (vo != null)
            {
                if (vo is string)
                {
                    return (string)vo;
                }
                else
                {
                    return vo.ToString();
                }
            }
            else
            {
                return aDefaultValue;
            }
        }

        public static double LoadDoubleFromField(System.Data.DataRow aDataRow, string aFieldName, double aDefaultValue = 0)
        {
            object vo = aDataRow[aFieldName];
            if (vo != null)
            {
                if (vo is double)
                {
                    return (double)vo;
                }
                else
                {
                    return TConverting.ToDouble(vo.ToString());
                }
            }
            else
            {
                return aDefaultValue;
            }
        }

        public static int LoadIntegerFromField(System.Data.DataRow aDataRow, string aFieldName, int aDefaultValue = 0)
        {
            // SQLite integers usually arrive as long, so most values take the text path through
            // TConverting.ToInt.
            object vo = aDataRow[aFieldName];
            if (vo != null)
            {
                if (vo is int)
                {
                    return (int)vo;
                }
                else
                {
                    return TConverting.ToInt(vo.ToString());
                }
            }
            else
            {
                return aDefaultValue;
            }
        }

        public static DateTime LoadDateTimeFromField(System.Data.DataRow aDataRow, string aFieldName, DateTime aDefaultValue)
        {
            // Text columns are parsed by TConverting.ToDateTime. DBNull arrives there as an empty
            // string, not as aDefaultValue.
            object vo = aDataRow[aFieldName];
            if (vo != null)
            {
                if (vo is DateTime)
                {
                    return (DateTime)vo;
                }
                else
                {
                    return TConverting.ToDateTime(vo.ToString());
                }
            }
            else
            {
                return aDefaultValue;
            }
        }

        /// <summary>
        /// Unlike the Load readers, this one maps DBNull to aDefaultValue.
        /// </summary>
        public static string GetFieldValue(DataRow aDataRow, string aFieldName, string aDefaultValue)
        {
            object vo = aDataRow[aFieldName];
            if (vo == null || vo is System.DBNull)
            {
                return aDefaultValue;
            }
            else
            {
                return vo.ToString();
            }
        }
        #endregion WrapperFunctions
    }
}
