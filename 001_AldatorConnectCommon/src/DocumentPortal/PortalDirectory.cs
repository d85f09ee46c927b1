/*
 * Maps portal directories between the server's XML, objects and the local portaldirectories SQLite
 * table. LoadListFromXML turns each direct "directory" child into an object, and SaveListToDB
 * upserts those objects by server id. The query methods rebuild objects from table rows through
 * LoadFromDBRow. Directories form a tree through ParentID, with -1 marking the top:
 * GetChildDirectories goes down one level, while GetDirectoryTree walks up to the top. Each SQL
 * statement is built as text, with values passed through DatabaseSQLite.Sanitize, and run against
 * the system database connection string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Xml;
using Aldator.Common;

namespace Aldator.Connect.Common.DocumentPortal
{
    public class PortalDirectory
    {
        #region Properties
        /// <summary>
        /// This is filled only when loading from the rec_id column. Objects parsed from XML keep 0,
        /// and the value is never written back.
        /// </summary>
        public int RecID { get; set; }
        /// <summary>
        /// The server's id for the directory. It is the key used for upserts, lookups and parent
        /// links.
        /// </summary>
        public int ID { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// -1 means top level, which is where GetDirectoryTree stops walking.
        /// </summary>
        public int ParentID { get; set; }
        /// <summary>
        /// Deleted rows stay in the table. GetChildDirectories hides them, but Search and both
        /// GetDirectory overloads still return them.
        /// </summary>
        public bool Deleted { get; set; }
        #endregion

        #region Constructor

        public static List<PortalDirectory> LoadListFromXML(XmlNode directoriesNode)
        {
            List<PortalDirectory> list = new List<PortalDirectory>();
            // A null node gives an empty list. Only direct children named "directory" are read;
            // deeper ones are skipped.
            if (directoriesNode != null)
            {
                List<XmlNode> nodeList = XMLFuncs.FindNodesNonRecursive("directory", directoriesNode);
                foreach (XmlNode nextNode in nodeList)
                {
                    list.Add(LoadFromXML(nextNode));
                }
            }

            return list;
        }

        private static PortalDirectory LoadFromXML(XmlNode directoryNode)
        {
            PortalDirectory dir = new PortalDirectory();
            XmlNode temp;

            // All four child elements must be present: a missing one leaves temp null and throws.
            // A non-numeric id or parentid makes Int32.Parse throw. Either exception goes to the
            // caller, and PortalServerResult.ParseServerReply catches it.
            temp = XMLFuncs.FindNodeNonRecursive("id", directoryNode);
            dir.ID = Int32.Parse(temp.InnerText);
            temp = XMLFuncs.FindNodeNonRecursive("displayname", directoryNode);
            dir.DisplayName = temp.InnerText;
            temp = XMLFuncs.FindNodeNonRecursive("parentid", directoryNode);
            dir.ParentID = Int32.Parse(temp.InnerText);
            temp = XMLFuncs.FindNodeNonRecursive("deleted", directoryNode);
            dir.Deleted = TConverting.ToBoolean(temp.InnerText);

            return dir;
        }

        /// <summary>
        /// Searches the directories in the database 
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static List<PortalDirectory> Search(String text)
        {
            List<PortalDirectory> retList = new List<PortalDirectory>();
            string sql;
            DataTable dt;

            // Matches the text anywhere in the display name, ignoring case through COLLATE NOCASE;
            // for example, "pol" finds "Policies" and "HR Policy". Empty text becomes "%%" and
            // returns every row, including deleted ones.
            sql = "SELECT * FROM portaldirectories WHERE displayname like '%";
            sql += DatabaseSQLite.Sanitize(text);
            sql += "%' COLLATE NOCASE";


            dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);

            foreach (DataRow row in dt.Rows)
            {
                retList.Add(LoadFromDBRow(row));
            }

            return retList;
        }

        #endregion

        #region Actions

        public static void SaveListToDB(List<PortalDirectory> directories)
        {
            // An empty list does nothing. Each entry costs one COUNT query plus one INSERT or
            // UPDATE.
            if (directories.Count > 0)
            {
                foreach (PortalDirectory dir in directories)
                {
                    SaveDirectoryToDB(dir);
                }
            }
        }

        private static void SaveDirectoryToDB(PortalDirectory dir)
        {
            // This is an upsert keyed on the server id. An existing row is overwritten with the
            // new name, parent and deleted flag, so a deletion from the server is stored as a flag
            // rather than removing the row.
            if (IsDirectoryPresentInDB(dir))
            {
                UpdateDirectory(dir);
            }
            else
            {
                InsertDirectory(dir);
            }
        }

        private static void InsertDirectory(PortalDirectory dir)
        {
            StringBuilder sql = new StringBuilder();
            // rec_id is not listed, so the table supplies it.
            sql.Append("INSERT INTO portaldirectories (id,displayname,parentid,deleted) VALUES (");
            sql.Append(DatabaseSQLite.Sanitize(dir.ID) + ",");
            sql.Append("'" + DatabaseSQLite.Sanitize(dir.DisplayName) + "',");
            sql.Append(DatabaseSQLite.Sanitize(dir.ParentID)+ ",");
            sql.Append("'" + DatabaseSQLite.Sanitize(dir.Deleted)+ "'");
            sql.Append(");");
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql.ToString());
        }

        private static void UpdateDirectory(PortalDirectory dir)
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("UPDATE  portaldirectories SET ");
            sql.Append("displayname = '" + DatabaseSQLite.Sanitize(dir.DisplayName) + "',");
            sql.Append("parentid = " + DatabaseSQLite.Sanitize(dir.ParentID) + ",");
            sql.Append("deleted = '" + DatabaseSQLite.Sanitize(dir.Deleted) + "'");
            // Only rows with the same server id change, and their rec_id is kept.
            sql.Append(" WHERE id = ");
            sql.Append(DatabaseSQLite.Sanitize(dir.ID)+";");
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql.ToString());
        }

        private static bool IsDirectoryPresentInDB(PortalDirectory dir)
        {
            string sql;
            int num;

            sql = "SELECT COUNT(*) FROM portaldirectories WHERE id = " + DatabaseSQLite.Sanitize(dir.ID);
            num = DatabaseSQLite.ExecuteScalarInt(TSetupBase.Database.SystemDatabase.ConnectionString, sql);

            // Any count above 0 counts as present. If an id appears twice, the update path runs
            // and rewrites every matching row.
            return (num > 0);
        }

        /// <summary>
        /// Gets the child directories of the given directory
        /// </summary>
        /// <returns></returns>
        public static List<PortalDirectory> GetChildDirectories(int iD)
        {
            List<PortalDirectory> retList = new List<PortalDirectory>();
            string sql;
            DataTable dt;

            // Returns only direct children that are not flagged deleted. Passing -1 returns the
            // top-level directories.
            sql = "SELECT * FROM portaldirectories WHERE parentid = " + DatabaseSQLite.Sanitize(iD) +" AND deleted = 'N';";
            dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);

            foreach (DataRow row in dt.Rows)
            {
                retList.Add(LoadFromDBRow(row));
            }

            return retList;
        }

        public static void ClearTable()
        {
            // Removes every directory row, deleted or not. The files table is cleared separately
            // by PortalFile.ClearTable.
            string sql = "DELETE FROM portaldirectories;";
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
        }

        public static PortalDirectory GetDirectory(string displayName)
        {
            PortalDirectory ret = null;
            string sql;
            DataTable dt;

            // This is an exact match using SQLite's default comparison. When several rows share
            // the name, the first one returned is used; null is returned when none match.
            sql = "SELECT * FROM portaldirectories WHERE displayname = '" + DatabaseSQLite.Sanitize(displayName) + "';";
            dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
            if (dt.Rows.Count>0)
            {
                ret = LoadFromDBRow(dt.Rows[0]);
            }
            return ret;
        }

        /// <summary>
        /// Returns a list consisting of all ancestors of the given directory, including the given directory itself
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        public static List<PortalDirectory> GetDirectoryTree(PortalDirectory dir)
        {
            // The list holds the given directory first, then each parent up to the top, then a
            // placeholder. For example, dir 7 with parent 3, where 3 has parent -1, gives [7, 3,
            // "..."]. A null dir gives only the placeholder.
            List<PortalDirectory> retList = new List<PortalDirectory>();
            PortalDirectory current;
            if (dir!=null)
            {
                retList.Add(dir);
                current = dir;
                // After 50 parent steps the loop logs an error and stops. A parent cycle such as
                // 3→5→3 therefore ends with 52 entries: the start directory, 50 parents and the
                // placeholder.
                const int maxLoop = 50;
                int count = 0;
                while (current.ParentID != -1)
                {
                    ++count;
                    if (count > maxLoop)
                    {
                        Log.WriteLog("Breaking loop in GetDirectoryTree as more than ["+maxLoop.ToString()+"] levels have been detected", ELogType.Error);
                        break;
                    }
                    current = PortalDirectory.GetDirectory(current.ParentID);
                    retList.Add(current);
                }
            }
            // The placeholder has ID and ParentID -1 and DisplayName "...", and it is appended in
            // every case, including a null dir.
            retList.Add(new PortalDirectory { DisplayName = "...", ParentID = -1, ID = -1, 
                Deleted = false });

            return retList;
        }

        public static PortalDirectory GetDirectory(int dirID)
        {
            PortalDirectory ret = null;

            string sql;
            DataTable dt;

            // Returns the first row whose id matches, or null when the id is not in the table.
            sql = "SELECT * FROM portaldirectories WHERE id = '" + DatabaseSQLite.Sanitize(dirID) + "';";
            dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
            if (dt.Rows.Count > 0)
            {
                ret = LoadFromDBRow(dt.Rows[0]);
            }
            return ret;
        }

        /// <summary>
        /// Builds an object from any row of the table. Each column is converted through its string
        /// form: the ids by Int32.Parse and deleted by TConverting.ToBoolean.
        /// </summary>
        private static PortalDirectory LoadFromDBRow(DataRow dataRow)
        {
            PortalDirectory file = new PortalDirectory();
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
            temp = dataRow["displayname"];
            if (temp != null)
            {
                file.DisplayName = temp.ToString();
            }
            temp = dataRow["parentid"];
            if (temp != null)
            {
                file.ParentID = Int32.Parse(temp.ToString());
            }
            temp = dataRow["deleted"];
            if (temp != null)
            {
                file.Deleted = TConverting.ToBoolean(temp.ToString());
            }

            return file;
        }

        #endregion
    }
}
