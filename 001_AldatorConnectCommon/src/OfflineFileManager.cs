/*
 * Handles two kinds of local state: GIS job folders with an XML activity log of when each folder
 * was last used, and cached singular and plural job names read from the system database.
 * GISFileManager records use through UpdateActivityLog, prunes folders idle over 31 days in
 * RemoveOldFolders, and deletes folders by job id or all at once. GISActivityLog loads and saves
 * the log file as items/item/dir/dt elements. JobNameManager reads its names once from
 * sharedsysdir, falls back to "Job" and "Jobs", and on Reset deletes orientation-named sysdir rows
 * when either name changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aldator.Common;
using Aldator.Connect.Common.ServerCommunication;
using System.IO;
using Aldator.Connect.Common;
using System.Xml;
using System.Data;


using Path = System.IO.Path;

namespace Aldator.Connect.Common
{
    public class GISFileManager
    {
        /// <summary>
        /// Removes every subdirectory of the GIS folder recursively; files directly in it, such as
        /// activitylog.xml, stay, and the log keeps its entries.
        /// </summary>
        public static void DeleteAllJobFolders()
        {
            try
            {
                string[] jobDirs = Directory.GetDirectories(TSetupBase.Dirs.GISFolder_);
                foreach (string jobDir in jobDirs)
                {
                    Directory.Delete(jobDir, true);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6523, "A problem occurred in GISFileManager.DeleteAllJobFolders", ex, 2);
            }
        }

        /// <summary>
        /// Walks three directory levels below the GIS folder (group, template, job) and deletes
        /// each job directory whose name matches jobID; the same id under several templates is
        /// deleted in each.
        /// </summary>
        public static void DeleteJobFolder(int jobID)
        {
            try
            {
                string pathToGISFiles = TSetupBase.Dirs.GISFolder_;
                //loop through goups
                if (Directory.Exists(pathToGISFiles))
                {
                    string[] groupDirs = Directory.GetDirectories(pathToGISFiles);
                    foreach (string groupDir in groupDirs)
                    {
                        //loop through templates
                        string[] templateDir = Directory.GetDirectories(groupDir);
                        foreach (string templateDirElement in templateDir)
                        {
                            //loop through jobs
                            string[] jobParentDirs = Directory.GetDirectories(templateDirElement);
                            foreach (string jobParentDir in jobParentDirs)
                            {
                                // The name is the text after the last "/", so a path ending in
                                // "/12" matches job 12.
                                string currentJobId = jobParentDir.Substring(jobParentDir.LastIndexOf("/") + 1);
                                if (currentJobId == jobID.ToString())
                                {
                                    Directory.Delete(jobParentDir, true);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6521, "A problem occurred in GISFileManager.DeleteJobFolder", ex, 2);
            }
        }

        /// <summary>
        /// With no log file, all GIS subfolders are deleted because nothing records when they were
        /// used; otherwise only entries idle longer than daysKeptOnDevice are dropped.
        /// </summary>
        public static void RemoveOldFolders()
        {
            try
            {
                string activityLogPath = TSetupBase.Dirs.GISFolder_ + "activitylog.xml";
                if (File.Exists(activityLogPath))
                {
                    //days stuff
                    int daysKeptOnDevice = 31;

                    GISActivityLog activityLog = GISActivityLog.LoadFromXML(activityLogPath);
                    DateTime currentDT = TConverting.GetCurrentDT();
                    TimeSpan daysSinceLast;
                    GISActivityLogItem item;
                    bool hasChangedActivity = false;
                    // Walks backwards so RemoveAt does not shift the items still to be visited.
                    for (int i = activityLog.Count - 1; i >= 0; i--)
                    {
                        //remove from XML file and delete folder
                        item = activityLog[i];
                        daysSinceLast = currentDT - item.DTLastUsed;
                        // Example: an entry last used 40 days ago has TotalDays 40 > 31 and is
                        // removed; one used exactly 31 days ago stays. The entry is dropped even
                        // if its directory is already gone.
                        if(daysSinceLast.TotalDays > daysKeptOnDevice)
                        {
                            //remove
                            if (Directory.Exists(item.DirPath))
                            {
                                Directory.Delete(item.DirPath, true);
                            }
                            activityLog.RemoveAt(i);
                            hasChangedActivity = true;
                        }
                    }

                    // The file is rewritten only when an entry was removed.
                    if(hasChangedActivity)
                    {
                        activityLog.SaveToXML(activityLogPath);
                    }
                }
                else
                {
                    DeleteAllFolders();
                }
             }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6522, "A problem occurred in GISFileManager.RemoveOldFolders", ex, 2);
            }

        }

        /// <summary>
        /// Unlike DeleteAllJobFolders it has no catch, so a failure reaches the catch in
        /// RemoveOldFolders.
        /// </summary>
        private static void DeleteAllFolders()
        {
            string[] jobDirs = Directory.GetDirectories(TSetupBase.Dirs.GISFolder_);
            foreach (string jobDir in jobDirs)
            {
                Directory.Delete(jobDir, true);
            }
        }

        /// <summary>
        /// Adds an entry stamped with the current time for a new directory, or refreshes the
        /// timestamp of an existing one, then always writes the whole log, creating the file if
        /// needed. SingleOrDefault throws if the log holds the same path twice; that is caught and
        /// alerted, and nothing is saved.
        /// </summary>
        public static void UpdateActivityLog(string directory)
        {
            try
            {
                string activityLogPath = TSetupBase.Dirs.GISFolder_ + "activitylog.xml";
                GISActivityLog activityLog = GISActivityLog.LoadFromXML(activityLogPath);
                GISActivityLogItem item = activityLog.SingleOrDefault(l => l.DirPath == directory);
                if(item == null)
                {
                    item = new GISActivityLogItem();
                    item.DirPath = directory;
                    item.DTLastUsed = TConverting.GetCurrentDT();
                    activityLog.Add(item);
                }
                else
                {
                    item.DTLastUsed = TConverting.GetCurrentDT();
                }

                activityLog.SaveToXML(activityLogPath);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6520, "A problem occurred in GISFileManager.UpdateActivityLog", ex, 2);
            }
        }

        /// <summary>
        /// Deleting the log makes the next RemoveOldFolders call clear every GIS subfolder.
        /// </summary>
        private static void ClearActivityLog()
        {
            string activityLogPath = TSetupBase.Dirs.GISFolder_ + "activitylog.xml";
            if(File.Exists(activityLogPath))
            {
                File.Delete(activityLogPath);
            }          
        }
    }

    public class GISActivityLog : List<GISActivityLogItem>
    {
        /// <summary>
        /// A missing file yields an empty log, so callers can load before the file exists.
        /// </summary>
        public static GISActivityLog LoadFromXML(string activityLogPath)
        {
            GISActivityLog activityLog = new GISActivityLog();

            if(File.Exists(activityLogPath))
            {
                XmlDocument xDoc = new XmlDocument();
                // With no resolver, loading does not fetch external resources such as DTDs
                // referenced by the file.
                xDoc.XmlResolver = null;
                xDoc.Load(activityLogPath);
                XmlNode items = XMLFuncs.FindNode("items", xDoc);
                if(items != null)
                {
                    XmlNode currentNode;
                    GISActivityLogItem item;
                    foreach (XmlNode node in XMLFuncs.FindNodes("item", items))
                    {
                        item = new GISActivityLogItem();
                        currentNode = XMLFuncs.FindNodeNonRecursive("dir", node);
                        item.DirPath = currentNode.InnerText;
                        currentNode = XMLFuncs.FindNodeNonRecursive("dt", node);
                        // Each item needs direct dir and dt children; the dt text is parsed by
                        // TConverting.ToDateTime.
                        item.DTLastUsed = TConverting.ToDateTime(currentNode.InnerText);
                        activityLog.Add(item);
                    }
                }
            }

            return activityLog;
        }

        /// <summary>
        /// Builds a fresh document holding only this list's entries and overwrites the file.
        /// Timestamps are written to whole seconds, so fractional seconds are lost across a save
        /// and load.
        /// </summary>
        public void SaveToXML(string activityLogPath)
        {
            XmlDocument xDoc = new XmlDocument();
            XmlNode parentNode = XMLFuncs.AddNode(xDoc, xDoc, "items", "");
            foreach (GISActivityLogItem item in this)
            {
                XmlElement node = XMLFuncs.AddNode(parentNode, xDoc, "item", "");
                XMLFuncs.AddNode(node, xDoc, "dir", item.DirPath);
                XMLFuncs.AddNode(node, xDoc, "dt", item.DTLastUsed.ToString("yyyy-MM-ddTHH:mm:ss"));
            }
            xDoc.Save(activityLogPath);
        }
    }

    public class GISActivityLogItem
    {
        public string DirPath { get; set; }
        public DateTime DTLastUsed { get; set; }
    }

    public static class JobNameManager
    {
        private static string m_singularName;
        private static string m_pluralName;

        private const string JOB_NAME_SINGULAR_SYSDIRKEY = "company.shared.jobtext.singular";
        private const string JOB_NAME_PLURAL_SYSDIRKEY = "company.shared.jobtext.plural";

        /// <summary>
        /// The first read queries sharedsysdir and caches the result, and later reads use the cache
        /// until Reset clears it. An absent row, or an empty or NULL sysval (DBNull converts to an
        /// empty string), falls back to "Job".
        /// </summary>
        public static string SingularName
        {
            get
            {
                //caching
                if (m_singularName == null)
                {
                    DataTable currentSetting = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT sysval from sharedsysdir" +
                        " WHERE syskey = '" + JOB_NAME_SINGULAR_SYSDIRKEY + "';");

                    bool isSaved = false;
                    if (currentSetting.Rows.Count > 0)
                    {
                        string currentValue = currentSetting.Rows[0]["sysval"].ToString();
                        if (currentValue != null && currentValue != "")
                        {
                            isSaved = true;
                            m_singularName = currentValue;
                        }
                    }

                    if (isSaved == false)
                    {
                        m_singularName = "Job";
                    }
                }

                return m_singularName;
            }
        }

        /// <summary>
        /// Same lookup and caching as SingularName, with "Jobs" as the fallback.
        /// </summary>
        public static string PluralName
        {
            get
            {
                //caching
                if (m_pluralName == null)
                {
                    DataTable currentSetting = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT sysval from sharedsysdir" + 
                        " WHERE syskey = '" + JOB_NAME_PLURAL_SYSDIRKEY + "';");

                    bool isSaved = false;
                    if (currentSetting.Rows.Count > 0)
                    {
                        string currentValue = currentSetting.Rows[0]["sysval"].ToString();
                        if (currentValue != null && currentValue != "")
                        {
                            isSaved = true;
                            m_pluralName = currentValue;
                        }
                    }
                    if (isSaved == false)
                    {
                        m_pluralName = "Jobs";
                    }
                }
                return m_pluralName;
            }
        }

        /// <summary>
        /// Captures the current values, loading them if not cached, then clears the cache and reads
        /// both again from the database so a changed setting is picked up. The tab header keys are
        /// deleted only when either name differs.
        /// </summary>
        public static void Reset()
        {
            string oldSingular = SingularName;
            string oldPlural = PluralName;
            m_singularName = null;
            m_pluralName = null;

            //check plural as well - a change in plural also changes the tab headers
            if (oldPlural != PluralName || oldSingular != SingularName)
            {
                ClearTabHeaderSystemKeys();
            }
        }

        /// <summary>
        /// In SQL LIKE, % matches any run of characters and _ any single character, so each pattern
        /// removes sysdir names ending in that word with at least one character before it;
        /// "%_Portrait" also covers names ending in ReversePortrait.
        /// </summary>
        private static void ClearTabHeaderSystemKeys()
        {
            //DELETE All tabheader sys keys - can just delete all to reduce some time - we have already loaded the values into memory, just delete them from the database, then it's all ok
            string deleteSysKeys = "DELETE FROM sysdir WHERE name like '%_Portrait' OR name"
                + " like '%_ReversePortrait' OR name like '%_ReverseLandscape' OR name like '%_Landscape';";

            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, deleteSysKeys);
        }
    }
}
