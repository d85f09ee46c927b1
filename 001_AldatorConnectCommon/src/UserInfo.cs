/*
 * Holds the signed-in user's company, user and server settings, plus details loaded lazily from
 * the users table of the system database. It also derives a handheld ID for the device and user.
 * The first time that ID is computed, and again after the user ID changes, it is compared with the
 * one saved through SysDirManager. If they differ, the hhid inside each queued outgoing message is
 * rewritten before the new ID is saved. IsCorrect tells whether the four connection fields are
 * filled in.
 */
using System;
using System.Text;
using System.Data;
using Android.Content;
using System.IO;
using Aldator.Common;
using Aldator.Common.DataStorage;
using System.Xml;

namespace Aldator.Connect.Common
{
    public class UserInfo
    {
        /// <summary>
        /// Key under which the last handheld ID is stored through SysDirManager.
        /// </summary>
        private const string SYSDIR_HHID_KEY = "handheld.id";

        private string m_CompanyID = "";
        private string m_UserID = "";
        private string m_ServerURL = "";
        private string m_ServerPort = "";
        private string m_CompanyName = "";
        private string m_HandheldID = "";

        #region Public Classes

        /// <summary>
        /// Lazily loaded value: a read of Value queries the users table for the current UserID and
        /// caches the result until Reload is set to true.
        /// </summary>
        public abstract class DetailItem
        {
            private string m_Value = "";
            private bool m_Reload = true;

            protected DetailItem(UserInfo aUserInfo)
                : base()
            {
                UserInfo = aUserInfo;
            }

            public string Value
            {
                get
                {
                    // m_Reload starts true, so the first read always queries. Setting Reload to
                    // true makes the next read query again, using whatever UserID is current then.
                    if (m_Reload)
                    {
                        m_Value = ReloadItem(this.UserInfo.UserID);
                        m_Reload = false;
                    }
                    return m_Value;
                }
                set
                {
                    m_Value = value;
                }
            }

            private UserInfo UserInfo { get; set; }

            public bool Reload
            {
                set { m_Reload = value; }
            }

            protected abstract string ReloadItem(string aUserID);

            /// <summary>
            /// Returns "" when the query yields no table, no rows, or a null or DBNull value.
            /// Otherwise it returns the first row's column as text. The user ID is sanitized and
            /// quoted into the SQL string.
            /// </summary>
            protected string LoadFromDatabase(String aUserID, String aFieldName)
            {
                DataTable dataTable;
                string text = "";

                dataTable = DatabaseSQLite.ExecuteQuery(
                    TSetupBase.Database.SystemDatabase.ConnectionString,
                    String.Format("select " + DatabaseSQLite.Sanitize(aFieldName) + " from users where id = '{0}'", DatabaseSQLite.Sanitize(aUserID)));
                if (dataTable != null && dataTable.Rows.Count > 0)
                {
                    object value = dataTable.Rows[0][aFieldName];
                    if (value != null && !(value is System.DBNull))
                        text = value.ToString();
                    else
                        text = "";
                }
                else
                    text = "";

                return text;
            }
        }
        #region TFullName

        public class TFullName : DetailItem
        {
            public TFullName(UserInfo aUserInfo)
                : base(aUserInfo)
            {
            }

            protected override string ReloadItem(String aUserID)
            {
                return LoadFromDatabase(aUserID, "fullname");
            }
        }
        #endregion
        #region UserPassword

        public class UserPassword : DetailItem
        {
            public UserPassword(UserInfo aUserInfo)
                : base(aUserInfo)
            {
            }
            protected override string ReloadItem(String aUserID)
            {
                return LoadFromDatabase(aUserID, "password");
            }
        }
        #endregion
        #endregion

        #region Password

        private UserPassword m_Password;

        /// <summary>
        /// Created on first access and then reused, so its cached value lasts until Reload is set.
        /// </summary>
        public UserPassword Password
        {
            get
            {
                if (m_Password == null)
                    m_Password = new UserPassword(this);
                return m_Password;
            }
        }
        #endregion
        #region FullName

        private TFullName m_FullName;

        public TFullName FullName
        {
            get
            {
                if (m_FullName == null)
                    m_FullName = new TFullName(this);
                return m_FullName;
            }
        }
        #endregion

        #region CompanyName

        public String CompanyName
        {
            get { return m_CompanyName; }
            set { m_CompanyName = value; }
        }
        #endregion

        #region HandheldID

        /// <summary>
        /// For Mobile Apps use a device ID. For PC app use a PC ID.
        /// </summary>
        public string HandheldID
        {
            get
            {
                // Empty means not yet computed. Once computed, the value is cached, and the
                // comparison with the saved ID runs only on that computation.
                if (m_HandheldID == "")
                {
                    m_HandheldID = Aldator.Common.AndroidHandHeldId.GetHandheldID(Android.App.Application.Context, this.UserID);
                    CheckHHIDAgainstPreviousHHID(m_HandheldID);
                }

                return m_HandheldID;
            }
        }

        /// <summary>
        /// If nothing is saved yet, the current ID is saved. If a saved ID differs from a non-empty
        /// current one, the queue is rewritten and then the new ID is saved. An equal ID or an
        /// empty current ID changes nothing. Failures are only logged, so HandheldID still returns
        /// the new value. Example: saved "A" and current "B" give every queued message "B", then
        /// "B" is saved.
        /// </summary>
        private void CheckHHIDAgainstPreviousHHID(string currentHHID)
        {
            try
            {
                // Also "" when the system database file doesn't exist yet. In that case SaveHHID
                // does nothing as well, so the comparison repeats later.
                string prevHHID = GetSavedHandheldID();

                // This is the first time we're saving it, so save it
                if (prevHHID == "")
                {
                    SaveHHID(currentHHID);
                } // If there is a previous HHID and it's not blank, we need to change the old messages that have the previous HHID
                else if (currentHHID != "" && prevHHID != currentHHID)
                {
                    ChangeHHIDInQueuedMessages(currentHHID);

                    // In the end, we need to save it
                    SaveHHID(currentHHID);
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("A problem occurred checking the previous HHID", ELogType.lgError);
                Log.WriteErrorLog(e);
            }
        }

        /// <summary>
        /// Rewrites every queued row in turn. An exception on one row, such as unparseable
        /// postdata, ends the loop, and the caller's catch skips the save, so rows already
        /// processed keep the new ID.
        /// </summary>
        private void ChangeHHIDInQueuedMessages(string currentHHID)
        {
            // Get the messages in the queue
            DataTable queueTbl = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT queueid, postdata FROM queue");
            foreach (DataRow row in queueTbl.Rows)
            {
                ChangeHHIDInQueuedMessage(currentHHID, Aldator.Common.TConverting.ToInt(row["queueid"].ToString()), row["postdata"].ToString());
            }
        }

        private void ChangeHHIDInQueuedMessage(string currentHHID, int queueID, string xmlString)
        {
            XmlDocument xmlDoc = new XmlDocument();
            
            xmlDoc.LoadXml(xmlString);

            // Looks up message, then header, sender and hhid, each within the node before it. A
            // miss at any step leaves the row unchanged and only writes a log line.
            XmlNode messageNode = Aldator.Common.XMLFuncs.FindNodeNonRecursive("message", xmlDoc);
            bool changed = false;
            if (messageNode != null)
            {
                XmlNode headerNode = Aldator.Common.XMLFuncs.FindNodeNonRecursive("header", messageNode);
                if (headerNode != null)
                {
                    XmlNode senderNode = Aldator.Common.XMLFuncs.FindNodeNonRecursive("sender", headerNode);
                    if (senderNode != null)
                    {
                        XmlNode idNode = Aldator.Common.XMLFuncs.FindNodeNonRecursive("hhid", senderNode);
                        if (idNode != null)
                        {
                            idNode.InnerText = currentHHID;
                            changed = true;
                        }
                    }
                }
            }

            if (changed)
            {
                // An XML declaration is added before OuterXml is written back to the row.
                Aldator.Common.XMLFuncs.AddXMLDeclaration(xmlDoc);
                
                // The XML text is sanitized and quoted into the UPDATE. The row is selected by the
                // integer queueID.
                string query = "UPDATE queue SET postdata = '" + DatabaseSQLite.Sanitize(xmlDoc.OuterXml) + "' WHERE queueid = " + queueID.ToString();
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query);
                Log.WriteLog("hhid in a message was update successfully", ELogType.lgError);
            }
            else
                Log.WriteLog("Could not update hhid in a message", ELogType.lgError);
        }

        private String GetSavedHandheldID()
        {
            // If the system database isn't here, we haven't been configured yet
            if (!File.Exists(TSetupBase.Database.SystemDatabase.SystemDatabaseFile))
                return "";

            return SysDirManager.GetSysDirValue(SYSDIR_HHID_KEY, "");
        }

        private void SaveHHID(string hhID)
        {
            // Does nothing when the system database file is missing, matching the check in
            // GetSavedHandheldID.
            if (!File.Exists(TSetupBase.Database.SystemDatabase.SystemDatabaseFile))
                return;

            SysDirManager.SaveSysdirValue(SYSDIR_HHID_KEY, hhID);
        }

        #endregion
        #region IsDemo

        private bool m_isDemo = false;
        /// <summary>
        /// Gets and sets whether a program is running in "Demo" mode.  For Mobile Apps this is in Scan Demo Mode. For the PC Host this can mean anything or nothing.
        /// </summary>
        public bool IsDemo
        {
            get { return m_isDemo; }
            set { m_isDemo = value; }
        }
        #endregion

        #region CompanyID

        public string CompanyID
        {
            get { return m_CompanyID; }
            set { m_CompanyID = value == null ? "" : value; }
        }
        #endregion

        #region UserID

        public string UserID
        {
            get { return m_UserID; }
            set {
                string uid = value == null ? "" : value;
                // Compared after null becomes "", so assigning the same ID keeps the cached
                // handheld ID.
                if (m_UserID != uid) {
                    // clear saved HHID so if a new User ID is set, the program will check
                    // if the HHID has changed
                    m_HandheldID = ""; 
                }
                m_UserID = uid;
            }
        }
        #endregion

        #region ServerURL

        public string ServerURL
        {
            get { return m_ServerURL; }
            set
            {
                m_ServerURL = value == null ? "" : value;
            }
        }

        /// <summary>
        /// Joins URL and port with ":", as ServerStatus below does.
        /// </summary>
        public string ServerURLFull
        {
            // Example: ServerURL "<url>" and ServerPort "<port>" give "<url>:<port>". The colon
            // stays even when either part is empty.
            get { return ServerURL + ":" + ServerPort; }
        }
        #endregion

        #region ServerPort
        public string ServerPort
        {
            get { 
                return m_ServerPort; 
            }
            set
            {
                m_ServerPort = value == null ? "" : value;
            }
        }

        /// <summary>
        /// Assigns only when a SharedPreferencesManager exists; otherwise ServerPort keeps its
        /// value. The value goes through the setter, which turns null into "".
        /// </summary>
        public void RefreshServerPort()
        {
            AppStorage appStorage = AppStorage.GetAppStorageInstance();
            if (appStorage.SharedPreferencesManager != null)
            {
                SharedPreferencesManager settings = appStorage.SharedPreferencesManager;
                ServerPort = settings.GetString("ServerPort", "");
            }
        }

        public string ServerStatus
        {
            // Same join as ServerURLFull followed by "/status", e.g. "<url>:<port>/status". It
            // reads the fields directly, which hold the same values the properties return.
            get { return m_ServerURL + ":" + m_ServerPort + "/" + "status"; }
        }
        #endregion

        #region IsCorrect

        /// <summary>
        /// The fields start as "", and the setters for these four turn null into "", so comparing
        /// with "" covers both cases. CompanyName and the lazily loaded details are not part of the
        /// check.
        /// </summary>
        public bool IsCorrect()
        {
            return
                (CompanyID != "") &&
                (UserID != "") &&
                (ServerURL != "") &&
                (ServerPort != "");
        }
        #endregion
    }
}
