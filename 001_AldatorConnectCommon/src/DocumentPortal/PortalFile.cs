/*
 * Maps portal files between the server's XML, objects and the local portalfiles SQLite table, and
 * tracks whether each file's content is on the device. LoadListFromXML builds objects from direct
 * "file" elements. SaveListToDB upserts them with deleteIfUpdated set, which clears the downloaded
 * flag and removes the local copy of any file the server sends again. PortalComms.DownloadFile
 * saves with that flag off, so the fresh download is kept. GetLocalFilename supplies the on-disk
 * name that is used both for downloads and for the deletion here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using Android.Database;
using Aldator.Common;

namespace Aldator.Connect.Common.DocumentPortal
{
    public class PortalFile
    {
        #region Properties
        /// <summary>
        /// This is filled only from the rec_id column and is never written back.
        /// </summary>
        public int RecID { get; set; }
        public int ID { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// The server id of the PortalDirectory that holds the file, matched by
        /// GetFilesForDirectory.
        /// </summary>
        public int DirectoryID { get; set; }
        public bool Deleted { get; set; }
        /// <summary>
        /// This value is not in the server's XML, so parsed objects start as false.
        /// PortalComms.DownloadFile sets it to true.
        /// </summary>
        public bool Downloaded { get; set; }
        #endregion

        #region Constructor

        public static List<PortalFile> LoadListFromXML(XmlNode filesNode)
        {
            List<PortalFile> list = new List<PortalFile>();
            // A null node gives an empty list, and only direct "file" children are read.
            if (filesNode != null)
            {
                List<XmlNode> nodeList = XMLFuncs.FindNodesNonRecursive("file", filesNode);
                foreach (XmlNode nextNode in nodeList)
                {
                    list.Add(LoadFromXML(nextNode));
                }
            }

            return list;
        }

        private static PortalFile LoadFromXML(XmlNode fileNode)
        {
            PortalFile file = new PortalFile();
            XmlNode temp;

            // A missing id, filename, directoryid or deleted element throws, as does a non-numeric
            // id. Downloaded is not read from XML.
            temp = XMLFuncs.FindNodeNonRecursive("id", fileNode);
            file.ID = Int32.Parse(temp.InnerText);
            temp = XMLFuncs.FindNodeNonRecursive("filename", fileNode);
            file.FileName= temp.InnerText;
            temp = XMLFuncs.FindNodeNonRecursive("directoryid", fileNode);
            file.DirectoryID = Int32.Parse(temp.InnerText);
            temp = XMLFuncs.FindNodeNonRecursive("deleted", fileNode);
            file.Deleted = TConverting.ToBoolean(temp.InnerText);

            return file;
        }

        #endregion

        #region Actions

        /// <summary>
        /// When working with the directory structure, if the files are deleted from their prospective directories, then files that have been downloaded previously end up not being shown. So before any action that involves deleting the previous file list reset the downloaded status of the files.
        /// </summary>
        public static void ResetAllDownloadedFiles()
        {
            string sql;
            // Only rows currently marked 'Y' change, and deleted rows are included. The files
            // themselves stay on disk.
            sql = "UPDATE portalfiles SET downloaded = 'N' WHERE downloaded = 'Y'";
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
        }

        public static void SaveListToDB(List<PortalFile> files)
        {
            // Each file goes through SaveFileToDB with deleteIfUpdated true. An empty list does
            // nothing.
            if (files.Count>0)
            {
                foreach (PortalFile file in files)
                {
                    SaveFileToDB(file,true);
                }
            }
        }

        /// <summary>
        /// Searchs the filenames in the database for the given string
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static List<PortalFile> Search(String text)
        {
            List<PortalFile> retList = new List<PortalFile>();
            string sql;
            DataTable dt;

            // A case-insensitive substring match on the filename. Deleted rows are included, and
            // empty text matches every row.
            sql = "SELECT * FROM portalfiles WHERE filename like '%";
            sql += DatabaseSQLite.Sanitize(text);
            sql += "%' COLLATE NOCASE";


            dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);

            foreach (DataRow row in dt.Rows)
            {
                retList.Add(LoadFromDBRow(row));
            }

            return retList;
        }

        public static void SaveFileToDB(PortalFile file, bool deleteIfUpdated)
        {
            // This is an upsert keyed on the server id. A new row stores the object's Downloaded
            // value as it is, while an existing row follows the rules in UpdateFile.
            if (IsFilePresentInDB(file))
            {
                UpdateFile(file, deleteIfUpdated);
            }
            else
            {
                InsertFile(file);
            }
        }

        private static void InsertFile(PortalFile file)
        {
            StringBuilder sql = new StringBuilder();
            // rec_id is not listed, so the table supplies it.
            sql.Append("INSERT INTO portalfiles (id,filename,directoryid,downloaded, deleted) VALUES (");
            sql.Append(DatabaseSQLite.Sanitize(file.ID) + ",");
            sql.Append("'" + DatabaseSQLite.Sanitize(file.FileName) + "',");
            sql.Append(DatabaseSQLite.Sanitize(file.DirectoryID) + ",");
            sql.Append("'" + DatabaseSQLite.Sanitize(file.Downloaded) + "',");
            sql.Append("'" + DatabaseSQLite.Sanitize(file.Deleted) + "'");
            sql.Append(");");
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql.ToString());
        }

        private static void UpdateFile(PortalFile file, bool deleteIfUpdated)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("UPDATE  portalfiles SET ");
            sql.Append("filename = '" + DatabaseSQLite.Sanitize(file.FileName) + "',");
            sql.Append("directoryid = " + DatabaseSQLite.Sanitize(file.DirectoryID) + ",");
            // The stored downloaded flag is !deleteIfUpdated && file.Downloaded. When
            // deleteIfUpdated is true the flag is always false, so a server refresh of a file
            // downloaded earlier marks it as not downloaded. When deleteIfUpdated is false the
            // flag copies the object, which DownloadFile relies on.
            sql.Append("downloaded = '" + DatabaseSQLite.Sanitize((!deleteIfUpdated)&&file.Downloaded) + "',");
            sql.Append("deleted = '" + DatabaseSQLite.Sanitize(file.Deleted) + "'");
            sql.Append(" WHERE id = ");
            sql.Append(DatabaseSQLite.Sanitize(file.ID) + ";");
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql.ToString());

            //if updating remove the previously downloaded local copy
            if (deleteIfUpdated)
            {
                string localFilePath;
                // The old copy is looked up by the same ID-prefixed name under
                // TSetupBase.Dirs.DocPortalFolder_. If no file exists there, the step is skipped.
                localFilePath = TSetupBase.Dirs.DocPortalFolder_ + file.GetLocalFilename();

                if (System.IO.File.Exists(localFilePath))
                {
                    System.IO.File.Delete(localFilePath);
                }
            }
        }

        public string GetLocalFilename()
        {
            // For example, ID 42 with FileName "docs/report.pdf" gives "42_report.pdf".
            // Path.GetFileName drops the directory part, and the ID prefix keeps files with the
            // same name apart.
            return this.ID.ToString() + "_" + Path.GetFileName(this.FileName);
        }

        private static bool IsFilePresentInDB(PortalFile file)
        {
            string sql;
            int num;

            sql = "SELECT COUNT(*) FROM portalfiles WHERE id = " + DatabaseSQLite.Sanitize(file.ID);
            num = DatabaseSQLite.ExecuteScalarInt(TSetupBase.Database.SystemDatabase.ConnectionString, sql);

            // Any count above 0 counts as present, so duplicate ids take the update path.
            return (num > 0);
        }

        /// <summary>
        /// Gets files in a directory
        /// </summary>
        /// <returns></returns>
        public static List<PortalFile> GetFilesForDirectory(int iD)
        {
            List<PortalFile> retList = new List<PortalFile>();
            string sql;
            DataTable dt;

            // Returns only files that are not flagged deleted and whose directoryid equals the
            // given id.
            sql = "SELECT * FROM portalfiles WHERE directoryid = " + DatabaseSQLite.Sanitize(iD) + " AND deleted = 'N';";
            dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);

            foreach (DataRow row in dt.Rows)
            {
                retList.Add(LoadFromDBRow(row));
            }

            return retList;

        }

        public static void ClearTable()
        {
            // Removes every row. Files already downloaded remain on disk.
            string sql = "DELETE FROM portalfiles;";
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
        }

        /// <summary>
        /// Converts each column through its string form; the downloaded column is read here, unlike
        /// in the XML parser.
        /// </summary>
        private static PortalFile LoadFromDBRow(DataRow dataRow)
        {
            PortalFile file = new PortalFile();
            object temp;

            temp = dataRow["rec_id"];
            if (temp != null)
            {
                file.RecID = Int32.Parse(temp.ToString());
            }
            temp = dataRow["id"];
            if (temp != null)
            {
                file.ID = Int32.Parse(temp.ToString());
            }
            temp = dataRow["filename"];
            if (temp != null)
            {
                file.FileName = temp.ToString();
            }
            temp = dataRow["directoryid"];
            if (temp != null)
            {
                file.DirectoryID = Int32.Parse(temp.ToString());
            }
            temp = dataRow["deleted"];
            if (temp != null)
            {
                file.Deleted = TConverting.ToBoolean(temp.ToString());
            }
            temp = dataRow["downloaded"];
            if (temp != null)
            {
                file.Downloaded = TConverting.ToBoolean(temp.ToString());
            }

            return file;
        }

        #endregion
    }
}
