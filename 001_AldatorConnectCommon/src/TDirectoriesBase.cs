/*
 * Works out the application's folder tree on Android external storage and manages it on disk. The
 * constructor runs Init, which derives each folder path from the external storage root and the
 * product name held by TSetupBase.GeneralInfo, so that product information must be set before an
 * instance is built. CreateDirectories builds the tree and empties the temporary folder. Verify
 * reports whether the same folders exist. The delete and emptiness helpers walk folders through
 * Java.IO.File listings. Paths are joined with FileSep, and only the properties whose names end in
 * an underscore add a trailing separator.
 */
using System;
using System.IO;
using Android.OS;
using Aldator.Common;
using Aldator.Common.DataStorage;

namespace Aldator.Connect.Common
{
    public class TDirectoriesBase 
    {
        /// <summary>
        /// Folder of the product assembly's module, set only in Init. TFilesBase resolves the icon,
        /// phone image and master settings files against it.
        /// </summary>
        private string m_ExeLocationFolder = "";
        /// <summary>
        /// Protected, like m_LogFolder. Every other path is computed from this value in Init, so
        /// assigning it afterwards leaves them pointing at the old tree.
        /// </summary>
        protected string m_AppDataFolder = "";
        private String m_DatabasesFolder = "";
        private String m_gisFolder = "";
        private String m_AttachmentsFolder = "";
        private String m_AttachmentsThumbnailsFolder = "";
        private String m_FileToSendFolder = "";
        private String m_docPortalFolder = "";
        private string m_FilesFolder = "";
        protected string m_LogFolder = "";
        private string m_TemporaryFolder = "";
        private string m_ProgramFilesFolder = "";

        #region constructor and initialization

        public TDirectoriesBase()
            : base()
        {
            Init();
        }

        #endregion

        #region Verify

        /// <summary>
        /// Checks the ten folders that CreateDirectories makes and stops at the first missing one,
        /// because &amp;&amp; short-circuits. ExeLocationFolder and ProgramFilesFolder are not
        /// checked.
        /// </summary>
        public bool Verify()
        {
            return (
                VerifyDirectory(this.AppDataFolder) &&
                VerifyDirectory(this.LogFolder) &&
                VerifyDirectory(this.DatabasesFolder) &&
                VerifyDirectory(this.GISFolder) &&
                VerifyDirectory(this.FilesFolder) &&
                VerifyDirectory(this.AttachmentsFolder) &&
                VerifyDirectory(this.AttachmentsThumbnailsFolder) &&
                VerifyDirectory(this.FileToSendFolder) &&
                VerifyDirectory(this.DocPortalFolder) &&
                VerifyDirectory(this.TemporaryFolder));
        }

        #endregion
        #region Create Directories

        /// <summary>
        /// An IOException skips every remaining step and is swallowed, so the caller sees it only
        /// through Verify. Exceptions outside the IOException family, such as
        /// UnauthorizedAccessException, are not caught and propagate.
        /// </summary>
        public void CreateDirectories()
        {
            try
            {
                // Directory.CreateDirectory also creates missing parents, so a later folder in
                // this list doesn't depend on an earlier one having succeeded.
                CreateDirectoryIfNoExists(this.AppDataFolder);
                CreateDirectoryIfNoExists(this.LogFolder);
                CreateDirectoryIfNoExists(this.GISFolder);
                CreateDirectoryIfNoExists(this.DatabasesFolder);
                CreateDirectoryIfNoExists(this.AttachmentsFolder);
                CreateDirectoryIfNoExists(this.AttachmentsThumbnailsFolder);
                CreateDirectoryIfNoExists(this.FilesFolder);
                CreateDirectoryIfNoExists(this.FileToSendFolder);
                CreateDirectoryIfNoExists(this.DocPortalFolder);

                // First delete the temporary folder
                if (System.IO.Directory.Exists(this.TemporaryFolder))
                {
                    // Deleted recursively and then re-created below, so after each successful call
                    // Temp exists and is empty, and anything stored there earlier is lost.
                    System.IO.Directory.Delete(this.TemporaryFolder, true);
                }
                // Then recreate the temporary folder
                CreateDirectoryIfNoExists(this.TemporaryFolder);
            }
            catch (IOException) { }
        }

        /// <summary>
        /// AppData itself is scanned without recursion, so only loose files at its top level count
        /// there. GIS, Log and Temp are not checked at all. The other folders are scanned
        /// recursively, so a tree holding only empty subfolders counts as empty. Example: a single
        /// file in Attachments/Thumbnails makes the Attachments check return false before the
        /// Thumbnails check is reached.
        /// </summary>
        public bool AreAllAppDataDirectoriesExceptLogEmpty()
        {
            // AppData
            if (AreAnyFilesPresent(this.AppDataFolder, false))
                return false;

            // Database
            if (AreAnyFilesPresent(this.DatabasesFolder, true))
                return false;

            // Attachments
            if (AreAnyFilesPresent(this.AttachmentsFolder, true))
                return false;

            // Attachments Thumbnails
            if (AreAnyFilesPresent(this.AttachmentsThumbnailsFolder, true))
                return false;

            // Files
            if (AreAnyFilesPresent(this.FilesFolder, true))
                return false;

            // File To Send
            if (AreAnyFilesPresent(this.FileToSendFolder, true))
                return false;

            // Doc Portal
            if (AreAnyFilesPresent(this.DocPortalFolder, true))
                return false;

            return true;
        }

        private bool AreAnyFilesPresent(string path, bool recursive)
        {
            Java.IO.File folder = new Java.IO.File(path);
            return AreAnyFilesPresent(folder, recursive);
        }

        /// <summary>
        /// Returns true at the first plain file the scan reaches. A folder that ListFiles can't
        /// list (missing, not a directory, or unreadable) yields null and counts as empty.
        /// </summary>
        private bool AreAnyFilesPresent(Java.IO.File folder, bool recursive)
        {
            bool areFilesPresent = false;     // assume nothing left

            Java.IO.File[] files = folder.ListFiles();
            if (files != null)
            {
                foreach (Java.IO.File subFolder in files)
                {
                    if (subFolder.IsDirectory)
                    {
                        if (recursive)
                        {
                            // A subfolder makes the result true only when it holds a file
                            // somewhere below it. An empty subfolder falls through to the
                            // continue. Without recursion, subfolders are skipped outright.
                            if(AreAnyFilesPresent(subFolder, recursive))
                            {
                                areFilesPresent = true;
                                break;
                            }
                        }
                        continue;
                    }
                    // if we're here and encountered a file, return true
                    areFilesPresent = true;
                    break;
                }
            }
            return areFilesPresent;
        }

        private void CreateDirectoryIfNoExists(string aDirectory)
        {
            if (!Directory.Exists(aDirectory))
                CreateDirectory(aDirectory);
        }

        private void CreateDirectory(string aDirectory)
        {
            System.IO.Directory.CreateDirectory(aDirectory);
        }

        private bool VerifyDirectory(string aDirectory)
        {
            return (System.IO.Directory.Exists(aDirectory));
        }
        #endregion

        #region Properties

        public string ExeLocationFolder
        {
            get { return m_ExeLocationFolder; }
        }

        #region AppDataFolder

        public string AppDataFolder
        {
            get { return m_AppDataFolder; }
        }

        /// <summary>
        /// Clears the AppData tree except the log folder. Each top-level file is deleted, and each
        /// subdirectory other than LogFolder is emptied by DeleteFolder, which leaves the
        /// directories themselves in place. Any exception is sent through AlertHandler rather than
        /// thrown.
        /// </summary>
        public void AppDataFolderDelete()
        {
            try
            {
                // Database connections are closed before the database files under AppData are
                // deleted.
                DatabaseSQLite.DisconnectFromDBs();
                if (System.IO.Directory.Exists(this.AppDataFolder))
                {
                    Java.IO.File folder = new Java.IO.File(this.AppDataFolder);
                    Java.IO.File[] files = folder.ListFiles();
                    if (files != null)
                    {
                        foreach (Java.IO.File file in files)
                        {
                            if (file.IsDirectory)
                            {
                                // Exact string comparison with LogFolder, so the log folder is
                                // kept only when both paths are spelled the same way.
                                if (file.AbsolutePath != this.LogFolder)
                                {
                                    DeleteFolder(file);
                                }
                                continue;
                            }
                            file.Delete();
                        }
                    }
                }
                else
                {
                    Log.WriteLog("Company folder [" + this.AppDataFolder + "] doesn't exist", ELogType.lgDetailedInformation);
                }
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(5868, "Unable to remove data folder ["
                    + this.AppDataFolder + "]", e, 2);
            }
        }

        /// <summary>
        /// Empties, without removing them, the database, attachments, files, file-to-send and doc
        /// portal folders. Thumbnails are emptied too, because they sit inside Attachments. GIS,
        /// Log, Temp and loose AppData files are kept. An exception is logged and skips the folders
        /// after it.
        /// </summary>
        public void ResetDeleteFolders()
        {
            try
            {
                DatabaseSQLite.DisconnectFromDBs();

                if (System.IO.Directory.Exists(this.DatabasesFolder))
                    DeleteFolder(this.DatabasesFolder);

                if (System.IO.Directory.Exists(this.AttachmentsFolder))
                    DeleteFolder(this.AttachmentsFolder);

                if (System.IO.Directory.Exists(this.FilesFolder))
                    DeleteFolder(this.FilesFolder);

                if (System.IO.Directory.Exists(this.FileToSendFolder))
                    DeleteFolder(this.FileToSendFolder);

                if (System.IO.Directory.Exists(this.DocPortalFolder))
                    DeleteFolder(this.DocPortalFolder);
            }
            catch (Exception e)
            {
                Log.WriteLog("An error occurred during ResetDeleteFolders: " + e.Message, ELogType.lgError);
            }
        }

        private void DeleteFolder(string path)
        {
            Java.IO.File folder = new Java.IO.File(path);
            DeleteFolder(folder);
        }

        /// <summary>
        /// Calls Delete on each file at any depth below the folder but removes no directory,
        /// including the folder itself. A null listing leaves the folder untouched.
        /// </summary>
        private void DeleteFolder(Java.IO.File folder)
        {
            Java.IO.File[] files = folder.ListFiles();
            if (files != null)
            {
                foreach (Java.IO.File file in files)
                {
                    if (file.IsDirectory)
                    {
                        DeleteFolder(file);
                        continue;
                    }
                    file.Delete();
                }
            }
        }
        #endregion

        /// <summary>
        /// Verify, CreateDirectories and the delete methods read this path through the property, so
        /// a path assigned here is the one they check, create and empty.
        /// </summary>
        public String DatabasesFolder
        {
            get { return m_DatabasesFolder; }
            set { m_DatabasesFolder = value; }
        }

        public String GISFolder
        {
            get { return m_gisFolder; }
            set { m_gisFolder = value; }
        }

        /// <summary>
        /// Same path with a trailing separator, for callers that append a file name directly.
        /// </summary>
        public string GISFolder_
        {
            get { return this.GISFolder + "/"; }
        }

        public String AttachmentsFolder
        {
            get { return m_AttachmentsFolder; }
        }

        public string AttachmentsFolder_
        {
            get { return this.AttachmentsFolder + "/"; }
        }

        public String AttachmentsThumbnailsFolder
        {
            get { return m_AttachmentsThumbnailsFolder; }
        }

        public string AttachmentsThumbnailsFolder_
        {
            get { return this.AttachmentsThumbnailsFolder + "/"; }
        }

        public String FileToSendFolder
        {
            get { return m_FileToSendFolder; }
            set { m_FileToSendFolder = value; }
        }

        public String DocPortalFolder
        {
            get { return m_docPortalFolder; }
            set { m_docPortalFolder = value; }
        }

        public string DocPortalFolder_
        {
            get { return this.DocPortalFolder + "/"; }
        }
        public string FilesFolder
        {
            get { return m_FilesFolder; }
        }

        public string LogFolder
        {
            get { return m_LogFolder; }
        }

        public String TemporaryFolder
        {
            get { return m_TemporaryFolder; }
            set { m_TemporaryFolder = value; }
        }

        /// <summary>
        /// A fixed forward slash, the Android path separator. Init joins every path with it.
        /// </summary>
        public static string FileSep
        {
            get { return "/"; }
        }

        private string RootFolder
        {
            // Evaluated on each access, but Init reads it only once, so the folder paths keep the
            // root seen at construction.
            get { return Android.OS.Environment.ExternalStorageDirectory.AbsolutePath; }
        }
        #endregion

        /// <summary>
        /// Example layout: &lt;external root&gt;/Aldator/&lt;ProductName&gt;/Database. Thumbnails
        /// is nested under Attachments, not under AppData directly.
        /// </summary>
        public void Init()
        {
            // ProductAssembly must already be set, as InitMainAppInfo does, or this line throws a
            // NullReferenceException.
            m_ExeLocationFolder = Path.GetDirectoryName(TSetupBase.GeneralInfo.ProductAssembly.ManifestModule.FullyQualifiedName);

            // Every later path is built from this one, so ProductName must also be set before
            // construction.
            m_AppDataFolder = RootFolder + FileSep + "Aldator" + FileSep + TSetupBase.GeneralInfo.ProductName;
            m_LogFolder = (m_AppDataFolder + FileSep + "Log");
            m_DatabasesFolder = (m_AppDataFolder + FileSep + "Database");
            m_gisFolder = (m_AppDataFolder + FileSep + "GIS");
            m_AttachmentsFolder = (m_AppDataFolder + FileSep + "Attachments");
            m_AttachmentsThumbnailsFolder = (m_AttachmentsFolder + FileSep + "Thumbnails");
            m_FilesFolder = (m_AppDataFolder + FileSep + "Files");
            m_FileToSendFolder = (m_AppDataFolder + FileSep + "FileToSend");
            m_docPortalFolder = (m_AppDataFolder + FileSep + "DocPortal");
            // CreateDirectories wipes and recreates this folder on each call.
            m_TemporaryFolder = (m_AppDataFolder + FileSep + "Temp");
        }

        public string ProgramFilesFolder
        {
            get { return m_ProgramFilesFolder; }
        }
    }
}
