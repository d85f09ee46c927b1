/*
 * Holds the cached list of connect users and keeps it in step with the local SQLite users tables.
 * The list lives in the app storage user cache, and ConnectUsers creates an empty one whenever the
 * cache holds none. LoadFromDatabase rebuilds the list from the users table. UpdateConnectUsers
 * rebuilds it from a server message, attaches the current user's password, writes the users to the
 * database and then raises UsersUpdated. ConnectUserList adds linear lookups, and SkillSet reads
 * its fields from XML attributes and writes one usersskillsets row by id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using Aldator.Common;

namespace Aldator.Connect.Common
{
    public class ConnectUsersManager
    {
        public static ConnectUserList ConnectUsers
        {
            get
            {
                // A null or wrongly typed cache entry is replaced by a new empty list, which is
                // stored back, so callers never get null.
                object lCacheConnectUsers = Aldator.Common.DataStorage.AppStorage.GetAppStorageInstance().UserCache.ConnectUsers;
                if (lCacheConnectUsers == null || !(lCacheConnectUsers is ConnectUserList))
                {
                    ConnectUserList vcUsers = new ConnectUserList();
                    Aldator.Common.DataStorage.AppStorage.GetAppStorageInstance().UserCache.ConnectUsers = vcUsers;
                    lCacheConnectUsers = vcUsers;
                }

                return (ConnectUserList)lCacheConnectUsers;
            }
            private set
            {
                Aldator.Common.DataStorage.AppStorage.GetAppStorageInstance().UserCache.ConnectUsers = value;
            }
        }

        /// <summary>
        /// Loads the users from the database into the data storage.
        /// </summary>
        public static void LoadFromDatabase()
        {
            ConnectUserList lVcUsers = new ConnectUserList();

            // A null result leaves the new list empty, and the cache is still replaced, dropping
            // any users held before.
            DataTable lDtUsers = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT * from users");
            if (lDtUsers != null)
            {
				foreach (DataRow lDrUser in lDtUsers.Rows)
                {
                    ConnectUser lVcUser = new ConnectUser();
                    lVcUser.OpenFields(lDrUser);
                    lVcUsers.Add(lVcUser);
                }
            }

			ConnectUsers = lVcUsers;
        }

        public static event System.Action UsersUpdated;

        public static void UpdateConnectUsers(ServerCommunication.ConnectMessage cmResponse)
        {
            // A message without XML data returns early and leaves the cache, the database and
            // listeners untouched.
            XmlElement lXMLUsers = cmResponse.CData.XMLData;
            if (lXMLUsers == null)
            {
                return;
            }

            // The cache gets a new empty list before parsing, and users are added straight into
            // it. Only children named user under the first child of the XML data are read.
            ConnectUsers = new ConnectUserList();
            foreach (XmlElement lXMLItem in lXMLUsers.FirstChild.ChildNodes)
            {
                switch (lXMLItem.Name)
                {
                    case "user":
                        ConnectUser lUser = new ConnectUser();
                        lUser.LoadXML(lXMLItem);
                        ConnectUsers.Add(lUser);
                        break;
                    default:
                        break;
                }
            }

            // Assigning the password to the user.
            foreach (ConnectUser user in ConnectUsers)
            {
                // The match ignores case through ToLower and stops at the first hit. If no user
                // matches, no password is assigned.
                if (TSetupBase.User.UserID.ToLower() == user.UserID.ToLower())
                {
                    user.AssignPassword(TSetupBase.User);
                    break;
                }
            }

            // Now save the users to the database
            string ls_query = string.Format("select count(*) from users");
            // If the users table already has rows, each user is saved individually. If it is
            // empty, the users and skill-set tables are cleared and all users are bulk inserted.
            if (DatabaseSQLite.ExecuteScalarInt(TSetupBase.Database.SystemDatabase.ConnectionString,
                                          ls_query,
                                          true,
                                          ELogLevel.Ll_INFO) > 0)
            {
                SaveToDatabase();
            }
            else
            {
                InsertIntoDatabase();
            }

            // Raised after the database step. Both save paths catch their own errors and send
            // alerts, so a failed save does not prevent the event.
            OnUsersUpdated();
        }

        private static void OnUsersUpdated()
        {
            try
            {
                // A handler that throws is caught here and reported as an alert. Any handlers
                // after it in the invocation list are not called.
                if (UsersUpdated != null)
                {
                    UsersUpdated();
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert((int)AlertConstants.TB_SESSIONS_USER_PRESSED_OK, "Error during updating the users event", ex, (int)AlertFilters.JustWriteAlert);
            }
        }

        /// <summary>
        /// Inserts all the users into the database.
        /// </summary>
        private static void InsertIntoDatabase()
        {
            try
            {
                List<string> lQueries = new List<string>();

                // clean all users in the database.
                string ls_query = string.Format("delete from users");
                // Both tables are emptied first, so rows for users absent from the list do not
                // survive. The inserts then run as one bulk call.
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, ls_query);
                ls_query = string.Format("delete from usersskillsets");
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, ls_query);

                foreach (ConnectUser lVcUser in ConnectUsers)
                {
                    lQueries.Add(lVcUser.InsertIntoDatabaseString());
                }

                DatabaseSQLite.ExecuteBulk(TSetupBase.Database.SystemDatabase.ConnectionString, lQueries);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert((int)AlertConstants.CCS_ERROR_INSERTING_USERS_DB,
                                       "A problem occurred inserting a user into the database",
                                       ex,
                                       (int)AlertFilters.JustWriteAlert);
            }
        }

        /// <summary>
        /// Saves all the users to the database.
        /// </summary>
        private static void SaveToDatabase()
        {
            // Each user has its own try, so a failing save sends an alert and the remaining users
            // are still saved.
            foreach (ConnectUser lVcUser in ConnectUsers)
            {
                try
                {
                    lVcUser.SaveToDatabase();
                }
                catch (Exception ex)
                {
                    AlertHandler.SendAlert((int)AlertConstants.CCS_ERROR_SAVING_USERS_DB,
                                           "A problem occurred saving a user to the database",
                                           ex,
                                           (int)AlertFilters.JustWriteAlert);
                }
            }
        }
    }

    public class ConnectUserList : List<ConnectUser>
    {
        /// <summary>
        /// Uses an exact, case-sensitive compare where the first match wins, returning null when
        /// absent. This differs from the ToLower compare in UpdateConnectUsers.
        /// </summary>
        public ConnectUser FindByID(string aUserID)
        {
            foreach (ConnectUser user in this)
            {
                if (user.UserID == aUserID)
                {
                    return user;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches FullName exactly; with duplicate names, the first in list order is returned.
        /// </summary>
        public ConnectUser FindByName(string aUserName)
        {
            foreach (ConnectUser user in this)
            {
                if (user.FullName == aUserName)
                {
                    return user;
                }
            }
            return null;
        }

        /// <summary>
        /// Appends in list order to any non-generic IList without clearing it first.
        /// </summary>
        public void CopyToList(System.Collections.IList aDestination)
        {
            foreach (ConnectUser user in this)
            {
                aDestination.Add(user);
            }
        }
    }

    public class SkillSet
    {
        public SkillSet()
        {
            Primary = false;
        }

        private string m_UserID = "";
        public string UserID
        {
            get
            {
                return m_UserID;
            }
            set
            {
                m_UserID = value;
            }
        }

        /// <summary>
        /// Private, so only LoadXML sets it; it is stored as Y or N in the primaryss column.
        /// </summary>
        private bool Primary { get; set; }

        private string m_ID = "";
        public string ID
        {
            get
            {
                return m_ID;
            }
            set
            {
                m_ID = value;
            }
        }

        private string m_Name = "";
        public string Name
        {
            get
            {
                return m_Name;
            }
            set
            {
                m_Name = value;
            }
        }

        public override string ToString()
        {
            return "SkillSetID - " + m_ID + ", SkillSet Name - " + Name;
        }

        /// <summary>
        /// Saves the skill set to the databse
        /// </summary>
        public void SaveToDatabase()
        {
            // Upsert by id: a count of 0 inserts a new row, and any other count updates the user
            // id, name and primary flag of every matching row. Text values go through
            // DatabaseSQLite.Sanitize before being placed between quotes.
            string ls_query = string.Format("select count(id) from usersskillsets where id = '{0}'", DatabaseSQLite.Sanitize(m_ID));

            if (DatabaseSQLite.ExecuteScalarInt(TSetupBase.Database.SystemDatabase.ConnectionString,
                                          ls_query,
                                          false,
                                          ELogLevel.Ll_DETAIL) == 0)
            {
                ls_query = string.Format("insert into usersskillsets (id, userid, name, primaryss) values ('{0}', '{1}', '{2}', '{3}');",
                                         DatabaseSQLite.Sanitize(m_ID),
                                         DatabaseSQLite.Sanitize(m_UserID),
                                         DatabaseSQLite.Sanitize(this.Name),
                                         (this.Primary) ? "Y" : "N");

                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, ls_query);
            }
            else
            {
                ls_query = string.Format("update usersskillsets set userid = '{0}', name = '{1}', primaryss = '{2}' where id = '{3}';",
                                         DatabaseSQLite.Sanitize(m_UserID),
                                         DatabaseSQLite.Sanitize(this.Name),
                                         (this.Primary) ? "Y" : "N",
                                         DatabaseSQLite.Sanitize(m_ID));

                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, ls_query);
            }
        }

        /// <summary>
        /// Returns an insert query for the skill set.
        /// </summary>
        /// <returns></returns>
        public string InsertIntoDatabaseString()
        {
            // Produces the same text as the insert branch of SaveToDatabase, for callers that
            // batch inserts.
            return string.Format("insert into usersskillsets (id, userid, name, primaryss) values ('{0}', '{1}', '{2}', '{3}');",
                                     DatabaseSQLite.Sanitize(m_ID),
                                     DatabaseSQLite.Sanitize(m_UserID),
                                     DatabaseSQLite.Sanitize(this.Name),
                                     (this.Primary) ? "Y" : "N");
        }

        /// <summary>
        /// Reads only the id, name and primary attributes and ignores all others. An absent
        /// attribute leaves the current value. UserID is never set here, so it must be assigned
        /// separately.
        /// </summary>
        public void LoadXML(XmlNode nSkillSet)
        {
            if (nSkillSet.Attributes != null)
            {
                foreach (XmlAttribute nAttribute in nSkillSet.Attributes)
                {
                    switch (nAttribute.Name)
                    {
                        case "id":
                            m_ID = nAttribute.Value;
                            break;
                        case "name":
                            Name = nAttribute.Value;
                            break;
                        case "primary":
                            Primary = TConverting.ToBoolean(nAttribute.Value, false);
                            break;
                        default:
                            break;
                    }
                }
            }
        }
    }
}
