/*
 * Appends SQL text to hourly log files under an SQL_Log folder in the app data folder, but only in
 * beta builds. Each day gets a yyyyMMdd subfolder holding files named yyyyMMdd_H_hours.txt, so
 * every hour starts a new file. ZipOldLogs compresses the files in day folders other than today's,
 * and DeleteOldLogs removes day folders more than seven days old. Writers are serialized on one
 * shared lock object. Failures in the public methods are caught and logged or alerted rather than
 * thrown.
 */
using System;
using System.IO;
using System.Threading;
using Aldator.Common;

namespace Aldator.Connect.Common
{
    static public class SqlQueryLogger
    {

        private static string m_Root_Folder = null;
        /// <summary>
        /// Built on first use and cached, so the path reflects AppDataFolder as it was at that
        /// moment.
        /// </summary>
        private static string RootFolder
        {
            get
            {
                if (m_Root_Folder == null)
                {
                    m_Root_Folder = TSetupBase.Dirs.AppDataFolder + TDirectoriesBase.FileSep + "SQL_Log" + TDirectoriesBase.FileSep;
                }
                return m_Root_Folder;
            }
           
        }

        static private string GetTodaysFolderName( DateTime today )
        {
            return (today.ToString("yyyyMMdd"));
        }
        static private string CreateTodaysFolderIfNotPresent( DateTime today )
        {
           

            string todaysFolder = RootFolder + GetTodaysFolderName(today) + TDirectoriesBase.FileSep;
            // Creating the folder on demand gives the first write of a new day somewhere to go.
            if (Directory.Exists(todaysFolder) == false)
            {
                Directory.CreateDirectory(todaysFolder);
            }

            return todaysFolder;

        }
        static private string GetCurrentFilePath( DateTime today )
        {
            string todaysFolder = CreateTodaysFolderIfNotPresent(today);
            // The hour is not zero-padded: 9:30 gives "_9_hours.txt" and 14:05 gives
            // "_14_hours.txt".
            string filename = today.ToString("yyyyMMdd") + "_" + today.Hour.ToString() + "_hours.txt";

            return todaysFolder + filename;
        }

        static object m_threadLockObject = new object();


        static public void WriteToQueryLog(string query)
        {
            bool lockTaken = false;
            try
            {
                // Returning here still runs the finally block, but lockTaken is still false there,
                // so no Exit is attempted.
                if (TSetupBase.GeneralInfo.IsBetaVersion == false) { return; }
                if (m_threadLockObject == null) { m_threadLockObject = new object(); }
                // The ref overload sets lockTaken only once the lock is actually held, which is
                // what the finally block depends on.
                Monitor.Enter(m_threadLockObject, ref lockTaken);

                

                // One timestamp chooses both the file and the entry's heading, so an entry lands
                // in the file for the hour it prints.
                DateTime today = TConverting.GetCurrentDT();
                string path = GetCurrentFilePath(today);

                // The true argument opens in append mode, so calls within the same hour pile up in
                // one file.
                using (StreamWriter sw = new System.IO.StreamWriter(path, true))
                {
                    sw.WriteLine("");
                    sw.WriteLine("***************************************************************************************************");
                    sw.WriteLine("");
                    sw.WriteLine(today.ToString("dd/MMM/yyyy HH:mm"));
                    sw.WriteLine("");
                    sw.WriteLine(query);
                    sw.Close();
                }
                
            }
            catch (Exception eX)
            {
                // Write problems are logged at debug level and swallowed, so logging never throws
                // back into the caller.
                Log.WriteLog("Could not write to the query log: " + eX.Message, ELogType.Debug);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(m_threadLockObject);
                }
            }
        }


        static public void ZipOldLogs()
        {
            try
            {
                if (Directory.Exists(RootFolder))
                {
                    string[] subFolders = Directory.GetDirectories(RootFolder);
                    int year;
                    int month;
                    foreach (string sf in subFolders)
                    {
                        // An error on one folder is swallowed by the inner catch, so the remaining
                        // folders are still processed.
                        try
                        {
                            // The folder name is the text after the last "/", and only
                            // eight-character names are parsed as yyyyMMdd; others are skipped.
                            string dtStr = sf.Substring(sf.LastIndexOf("/") + 1);
                            if (dtStr.Length == 8)
                            {
                                // yyyymmdd
                                year = TConverting.ToInt(dtStr.Substring(0, 4));
                                month = TConverting.ToInt(dtStr.Substring(4, 2));
                                // Today's folder is excluded because WriteToQueryLog may still be
                                // appending to its current hourly file.
                                int day = TConverting.ToInt(dtStr.Substring(6, 2));

                                // don't zip up today's logging folder
                                if ((day != TConverting.GetCurrentDT().Day) ||
                                    (month != TConverting.GetCurrentDT().Month) ||
                                    (year != TConverting.GetCurrentDT().Year))
                                {
                                    // go ahead and zip the folder
                                    ZipLogFolder(sf);
                                }

                            }
                        }
                        catch
                        {
                            // do nothing
                        }
                    }
                }
            }
            catch (Exception eX)
            {
                AlertHandler.SendAlert(5912, "A problem occurred zipping the android sql logs", eX, 2);
            }
        }
        static private void ZipLogFolder(string path)
        {
            string[] files = Directory.GetFiles(path);
            string newFileName;
            foreach (string f in files)
            {
                // Files already ending in ".zip" are skipped, so running again does not compress
                // an archive a second time.
                if ((f.Substring(f.Length - 4).ToLower()) == ".zip")
                {
                    continue;
                }

                newFileName = f + ".zip";
                TCompressing.Zip(f, newFileName);

                // The text file is deleted only when the archive exists afterwards, so a failed
                // compression keeps the original.
                if (File.Exists(newFileName))
                {
                    File.Delete(f);
                }
            }

        }


        static public void DeleteOldLogs()
        {
            try
            {
                if (Directory.Exists(RootFolder) == false)
                {
                    return;
                }

                string[] subFolders = Directory.GetDirectories(RootFolder);
                DateTime folderDT;

                int i, j, k;

                foreach (string sf in subFolders)
                {
                    try
                    {
                        string dtStr = sf.Substring(sf.LastIndexOf("/") + 1);
                        // Names that are not eight characters long are left untouched.
                        if (dtStr.Length == 8)
                        {
                            // yyyymmdd
                            i = TConverting.ToInt(dtStr.Substring(0, 4));
                            j = TConverting.ToInt(dtStr.Substring(4, 2));
                            k = TConverting.ToInt(dtStr.Substring(6, 2));
                            // An impossible date, such as month 13, makes the DateTime constructor
                            // throw, and the catch below handles that entry alone.
                            folderDT = new DateTime(i, j, k);
                            // Age is counted from midnight of the folder's date: exactly 7 days
                            // old is kept, 7 days and 10 hours (7.4) is deleted.
                            if ((TConverting.GetCurrentDT() - folderDT).TotalDays > 7)
                            {
                                IOFuncs.DeleteDirectory(sf);
                            }
                        }
                    }
                    catch (Exception eX)
                    {
                        // The failure is logged, anything existing at that path as a file is
                        // deleted, and the loop moves on to the next entry.
                        Log.WriteLog("A problem occurred deleting the old sql logs - probably an old style folder. Deleting it: " + eX.Message, ELogType.Info);
                        // probably went wrong because there was an old archive format so lets try and delete it just to be safe
                        if (File.Exists(sf))
                        {
                            File.Delete(sf);
                        }
                    }
                }
            }
            catch (Exception eX)
            {
                AlertHandler.SendAlert(5913, "A problem occurred deleting the old sql logs", eX, 2);
            }
        }
    }
}
