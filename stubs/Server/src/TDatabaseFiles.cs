// Stand-in for the back-office server's database exports: builds, from the store, the SQLite
// files the app downloads (system.db for a user, oostock.db) and the back-office tables a
// DATAOPERATION|QUERY runs against. Tables and columns are those the app's own SQL reads;
// the tables the app creates itself (queue, sysdir, stock tables...) are left to the app.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Mono.Data.Sqlite;

namespace Aldator.ServerStandIn
{
    public static class TDatabaseFiles
    {
        /// <summary>
        /// The schema version of the system database the server builds (SYSTEM_DATABASE_VERSION).
        /// </summary>
        public const int SYSTEM_DATABASE_VERSION = 80;

        private static readonly string[] SYSTEM_TABLES =
        {
            "CREATE TABLE availability (id INT, fromdt DATETIME, todt DATETIME, type INT, deleted CHAR(1) DEFAULT 'N', weekday INT, updateddt DATETIME)",
            "CREATE TABLE availabilitytypes (id INT, typename VARCHAR(64), colour INT)",
            "CREATE TABLE diarynotes (id INT, diarydate DATETIME, updateduser VARCHAR(16), note TEXT, duration INT, deleted CHAR(1) DEFAULT 'N', updateddt DATETIME)",
            "CREATE TABLE jobs (recid INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, id INT, jobxml TEXT, jobhtml TEXT, displayid VARCHAR(16), jobtype VARCHAR(32), displayjobtype VARCHAR(255), title VARCHAR(64), description VARCHAR(255), backcolour INT, complete CHAR(1) DEFAULT 'N', printed CHAR(1) DEFAULT 'N', printeddt DATETIME, completeddt DATETIME, cardedcount INT DEFAULT '0' NULL, updated CHAR(1) DEFAULT 'N', flag VARCHAR(40), telephone VARCHAR(15), processorder INT, updateddt DATETIME, changed DATETIME, customdata TEXT, appointments TEXT)",
            "CREATE TABLE jobalerts (recid INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, jobid INT, alertname VARCHAR(64), alertdt DATETIME)",
            "CREATE TABLE jobperiods (jobid INT, scheduleddt DATETIME, duration INT, finished CHAR(1) NOT NULL DEFAULT 'N')",
            // The app would create labourrates itself, without the mode column its version 46 adds
            // to an older file only; a version 80 file carries the table with it.
            "CREATE TABLE labourrates (id INTEGER NOT NULL PRIMARY KEY, analysisa VARCHAR(32), analysisb VARCHAR(32), analysisc VARCHAR(32), description VARCHAR(32), standardtype VARCHAR(12), updateddt DATETIME, mode CHAR(1) NOT NULL DEFAULT '')",
            "CREATE TABLE messages (id INT, messagetype VARCHAR(16), userid VARCHAR(16), username VARCHAR(64), entereddt DATETIME, messagetext TEXT, jobid INT, responserequired CHAR(1) DEFAULT 'N', readreceipt CHAR(1) DEFAULT 'N', replytoid INT)",
            "CREATE TABLE reasons (reasontype VARCHAR(32), reasoncode VARCHAR(32), reasondesc VARCHAR(255))",
            "CREATE TABLE settings (groupname VARCHAR(64), settingname VARCHAR(64), settingvalue TEXT, settingtype VARCHAR(16), internal CHAR(1) DEFAULT 'N', locked CHAR(1) DEFAULT 'N', updateddt DATETIME, obsolete CHAR(1) DEFAULT 'N')",
            "CREATE TABLE tasks (contract VARCHAR(16), code VARCHAR(16), description VARCHAR(255), uom VARCHAR(16), skillset VARCHAR(32), smv INT, labour REAL, material REAL, priority INT, meta TEXT, altdescription VARCHAR(255), contractor VARCHAR(32), custom TEXT, custval1 REAL, custval2 REAL, custval3 REAL, updateddt DATETIME, validfrom DATETIME NULL, validto DATETIME NULL, tasktype VARCHAR(16) NOT NULL DEFAULT 'SOR', vatcode VARCHAR(1), expensecode VARCHAR(16), price REAL)",
            "CREATE TABLE templates (templatename VARCHAR(64), templatexml TEXT, extendedjs TEXT)",
            "CREATE TABLE users (id VARCHAR(16), updateddt DATETIME, fullName VARCHAR(64), external CHAR(1), Internal CHAR(1), password VARCHAR(128), userGroup VARCHAR(64), userGroupid VARCHAR(16), stocktemplate VARCHAR(50), mobile VARCHAR(20))",
            "CREATE TABLE usersskillsets (id VARCHAR(16), userid VARCHAR(16), name VARCHAR(64), primaryss CHAR(1))",
            "CREATE TABLE sharedsysdir (syskey VARCHAR(255), sysval VARCHAR(255), sysdescr VARCHAR(255))",
            "CREATE TABLE databaseversions (version INT, updateddt DATETIME, description VARCHAR(255))",
            "CREATE TABLE assettemplates (template VARCHAR(64), assettype VARCHAR(64), assetsubtype VARCHAR(64), xml TEXT, active CHAR(1) DEFAULT 'Y')",
            "CREATE TABLE assettypes (id INT, assettype VARCHAR(64), assetsubtype VARCHAR(64), make VARCHAR(64), model VARCHAR(64), category VARCHAR(64), subcategory VARCHAR(64), updateddt DATETIME)",
            "CREATE TABLE contracts (contract VARCHAR(16), variationcontrol VARCHAR(1), variationlimit REAL, variationlimitadjustment REAL)"
        };

        /// <summary>
        /// The back-office tables a DATAOPERATION|QUERY may read, filled from the store.
        /// </summary>
        private static readonly string[] BACKOFFICE_TABLES =
        {
            "CREATE TABLE products (code VARCHAR(8), description VARCHAR(50), unitcode VARCHAR(11), supplier VARCHAR(10), supplierref VARCHAR(20), cost DECIMAL(8,2), vatcode CHAR(1), price DECIMAL(8,2), replentype CHAR(1), updateddt DATETIME, stocktemplates VARCHAR(255), validfrom DATETIME, validto DATETIME, alternativeproduct VARCHAR(8))",
            "CREATE TABLE stocklocations (id VARCHAR(8), locationtype VARCHAR(20), description VARCHAR(50), assigneduser VARCHAR(16))",
            "CREATE TABLE stocklevels (location VARCHAR(8), code VARCHAR(8), qty REAL)",
            "CREATE TABLE sysdir (syskey VARCHAR(255), sysval VARCHAR(255))",
            "CREATE TABLE tasks (contract VARCHAR(16), code VARCHAR(16), description VARCHAR(255), uom VARCHAR(16), skillset VARCHAR(32), smv INT, labour REAL, material REAL, priority INT, meta TEXT, altdescription VARCHAR(255), contractor VARCHAR(32), custom TEXT, custval1 REAL, custval2 REAL, custval3 REAL, updateddt DATETIME, validfrom DATETIME, validto DATETIME, tasktype VARCHAR(16), vatcode VARCHAR(1), expensecode VARCHAR(16), price REAL)",
            "CREATE TABLE assettypes (id INT, assettype VARCHAR(64), assetsubtype VARCHAR(64), make VARCHAR(64), model VARCHAR(64), category VARCHAR(64), subcategory VARCHAR(64), updateddt DATETIME)",
            "CREATE TABLE contracts (contract VARCHAR(16), variationcontrol VARCHAR(1), variationlimit REAL, variationlimitadjustment REAL)",
            "CREATE TABLE customers (customerid VARCHAR(20), initials VARCHAR(8), surname VARCHAR(64), organisation VARCHAR(64), property VARCHAR(32), street VARCHAR(64), locality VARCHAR(64), town VARCHAR(64), county VARCHAR(64), postcode VARCHAR(12), telephone VARCHAR(20), worktelephone VARCHAR(20), mobile VARCHAR(20), fax VARCHAR(20), email VARCHAR(64), gps VARCHAR(64))",
            "CREATE TABLE users (id VARCHAR(16), fullname VARCHAR(64), usergroup VARCHAR(64), stocktemplate VARCHAR(50))",
            "CREATE TABLE labourrates (id INT, analysisa VARCHAR(32), analysisb VARCHAR(32), analysisc VARCHAR(32), description VARCHAR(32), standardtype VARCHAR(12), mode CHAR(1), updateddt DATETIME)"
        };

        #region The system database

        /// <summary>
        /// Builds system.db for a user from the store and returns the file's bytes; aSentSettings
        /// are the setting groups the app sent with its request (its master settings), or null.
        /// </summary>
        public static byte[] BuildSystemDatabase(TStore aStore, XmlElement aUser, XmlNodeList aSentSettings = null)
        {
            return Build(BuildSystemTables(aStore, aUser, aSentSettings));
        }

        private static Action<SqliteConnection> BuildSystemTables(TStore aStore, XmlElement aUser, XmlNodeList aSentSettings)
        {
            return connection =>
            {
                foreach (string sql in SYSTEM_TABLES)
                {
                    Execute(connection, sql, null);
                }
                string userID = aUser.GetAttribute("id");
                string now = DB(DateTime.Now);

                foreach (XmlElement user in aStore.Users.SelectNodes("user"))
                {
                    Insert(connection, "users", new Dictionary<string, object>
                    {
                        { "id", user.GetAttribute("id") },
                        { "updateddt", Attr(user, "updateddt", now) },
                        { "fullName", user.GetAttribute("fullname") },
                        { "external", Attr(user, "external", "Y") },
                        { "Internal", Attr(user, "internal", "N") },
                        { "password", user.GetAttribute("passwordhash") },
                        { "userGroup", user.GetAttribute("usergroup") },
                        { "userGroupid", user.GetAttribute("usergroupid") },
                        { "stocktemplate", user.GetAttribute("stocktemplate") },
                        { "mobile", user.GetAttribute("mobile") }
                    });
                    foreach (XmlElement skillSet in user.SelectNodes("skillset"))
                    {
                        Insert(connection, "usersskillsets", new Dictionary<string, object>
                        {
                            { "id", skillSet.GetAttribute("id") },
                            { "userid", user.GetAttribute("id") },
                            { "name", skillSet.GetAttribute("name") },
                            { "primaryss", Attr(skillSet, "primary", "N") }
                        });
                    }
                }

                // The company's settings, then each setting the app sent that the company does
                // not set (by name), with the value the app sent.
                HashSet<string> companySettings = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                InsertSettings(connection, aStore.Company.SelectNodes("settings/group"), companySettings, now);
                if (aStore.PortalAddress != null && companySettings.Add("PortalURL"))
                {
                    // Unless the company names another, the document library is this server's.
                    Insert(connection, "settings", new Dictionary<string, object>
                    {
                        { "groupname", "DocumentLibrary" },
                        { "settingname", "PortalURL" },
                        { "settingvalue", aStore.PortalAddress },
                        { "settingtype", "String" },
                        { "updateddt", now }
                    });
                }
                if (aSentSettings != null)
                {
                    InsertSettings(connection, aSentSettings, companySettings, now);
                }

                foreach (XmlElement template in aStore.Templates.SelectNodes("template"))
                {
                    if (IsAssetTemplate(template))
                    {
                        // An asset template goes to assettemplates: its type and subtype in their
                        // own columns, the rest as its xml.
                        XmlElement asset = (XmlElement)template.CloneNode(true);
                        string assetType = RemoveChild(asset, "assettype");
                        string assetSubType = RemoveChild(asset, "assetsubtype");
                        XmlNode active = asset.SelectSingleNode("active");
                        Insert(connection, "assettemplates", new Dictionary<string, object>
                        {
                            { "template", asset.SelectSingleNode("name").InnerText },
                            { "assettype", assetType },
                            { "assetsubtype", assetSubType },
                            { "xml", asset.OuterXml },
                            { "active", active == null ? "Y" : active.InnerText }
                        });
                        continue;
                    }
                    XmlElement copy = (XmlElement)template.CloneNode(true);
                    string extendedJS = "";
                    XmlNode js = copy.SelectSingleNode("extendedjs") ?? copy.SelectSingleNode("extendedjobsheet");
                    if (js != null)
                    {
                        extendedJS = js.OuterXml;
                        copy.RemoveChild(js);
                    }
                    Insert(connection, "templates", new Dictionary<string, object>
                    {
                        { "templatename", copy.SelectSingleNode("name").InnerText },
                        { "templatexml", copy.OuterXml },
                        { "extendedjs", extendedJS }
                    });
                }

                foreach (XmlElement reason in aStore.Company.SelectNodes("reasons/reason"))
                {
                    Insert(connection, "reasons", new Dictionary<string, object>
                    {
                        { "reasontype", reason.GetAttribute("type") },
                        { "reasoncode", reason.GetAttribute("code") },
                        { "reasondesc", reason.GetAttribute("desc") }
                    });
                }

                foreach (XmlElement task in aStore.Company.SelectNodes("tasks/task"))
                {
                    InsertAttributes(connection, "tasks", task);
                }
                // No contractor is '', as the app's own rows and its delete of old rows hold it.
                Execute(connection, "UPDATE tasks SET contractor = '' WHERE contractor IS NULL", null);

                foreach (XmlElement assetType in aStore.Company.SelectNodes("assettypes/assettype"))
                {
                    InsertAttributes(connection, "assettypes", assetType);
                }

                foreach (XmlElement contract in aStore.Company.SelectNodes("contracts/contract"))
                {
                    InsertAttributes(connection, "contracts", contract);
                }

                foreach (XmlElement type in aStore.Company.SelectNodes("availabilitytypes/type"))
                {
                    Insert(connection, "availabilitytypes", new Dictionary<string, object>
                    {
                        { "id", ToInt(type.GetAttribute("id")) },
                        { "typename", type.GetAttribute("name") },
                        { "colour", ToInt(type.GetAttribute("colour")) }
                    });
                }

                foreach (XmlElement period in aStore.Diary.SelectNodes("availability[@user='" + userID.ToLower() + "']"))
                {
                    Insert(connection, "availability", new Dictionary<string, object>
                    {
                        { "id", ToInt(period.GetAttribute("id")) },
                        { "fromdt", DBDate(period.GetAttribute("fromdt"), null) },
                        { "todt", DBDate(period.GetAttribute("todt"), null) },
                        { "type", ToInt(period.GetAttribute("type")) },
                        { "deleted", Attr(period, "deleted", "N") },
                        { "weekday", ToInt(period.GetAttribute("weekday")) },
                        { "updateddt", DBDate(period.GetAttribute("updateddt"), now) }
                    });
                }

                foreach (XmlElement note in aStore.Diary.SelectNodes("diarynote[@user='" + userID.ToLower() + "']"))
                {
                    Insert(connection, "diarynotes", new Dictionary<string, object>
                    {
                        { "id", ToInt(note.GetAttribute("id")) },
                        { "diarydate", DBDate(note.GetAttribute("diarydate"), null) },
                        { "updateduser", note.GetAttribute("updateduser") },
                        { "note", note.InnerText },
                        { "duration", ToInt(note.GetAttribute("duration")) },
                        { "deleted", Attr(note, "deleted", "N") },
                        { "updateddt", DBDate(note.GetAttribute("updateddt"), now) }
                    });
                }

                foreach (XmlElement message in aStore.Messages.SelectNodes("message"))
                {
                    bool toUser = string.Equals(message.GetAttribute("to"), userID, StringComparison.OrdinalIgnoreCase);
                    bool fromUser = string.Equals(message.GetAttribute("from"), userID, StringComparison.OrdinalIgnoreCase);
                    if (!toUser && !fromUser)
                    {
                        continue;
                    }
                    string other = toUser ? message.GetAttribute("from") : message.GetAttribute("to");
                    XmlElement otherUser = aStore.GetUser(other);
                    Insert(connection, "messages", new Dictionary<string, object>
                    {
                        { "id", ToInt(message.GetAttribute("id")) },
                        { "messagetype", toUser ? (Attr(message, "read", "N") == "Y" ? "ReceivedRead" : "ReceivedNew") : (message.HasAttribute("replyto") ? "Reply" : "New") },
                        { "userid", other },
                        { "username", toUser ? Attr(message, "fromname", other) : (otherUser == null ? other : otherUser.GetAttribute("fullname")) },
                        { "entereddt", DBDate(message.GetAttribute("entereddt"), now) },
                        { "messagetext", message.InnerText },
                        { "jobid", ToInt(message.GetAttribute("jobid")) },
                        { "responserequired", Attr(message, "responserequired", "N") },
                        { "readreceipt", Attr(message, "readreceipt", "N") },
                        { "replytoid", ToInt(message.GetAttribute("replyto")) }
                    });
                }

                Insert(connection, "sharedsysdir", new Dictionary<string, object>
                {
                    { "syskey", "company.postaladdress" },
                    { "sysval", Text(aStore.Company, "postaladdress") },
                    { "sysdescr", "Company postal address" }
                });

                Insert(connection, "databaseversions", new Dictionary<string, object>
                {
                    { "version", SYSTEM_DATABASE_VERSION },
                    { "updateddt", now },
                    { "description", "Built by the Connect server for " + userID }
                });
            };
        }

        /// <summary>
        /// Inserts the settings of the given groups whose names are not in aDone yet and adds
        /// their names to it.
        /// </summary>
        private static void InsertSettings(SqliteConnection aConnection, XmlNodeList aGroups, HashSet<string> aDone, string aNow)
        {
            foreach (XmlElement group in aGroups)
            {
                foreach (XmlNode node in group.ChildNodes)
                {
                    XmlElement setting = node as XmlElement;
                    if (setting == null || !aDone.Add(setting.Name))
                    {
                        continue;
                    }
                    Insert(aConnection, "settings", new Dictionary<string, object>
                    {
                        { "groupname", group.GetAttribute("name") },
                        { "settingname", setting.Name },
                        { "settingvalue", setting.InnerText },
                        { "settingtype", Attr(setting, "type", "String") },
                        { "internal", Attr(setting, "internal", "N") },
                        { "locked", Attr(setting, "locked", "N") },
                        { "updateddt", DBDate(Attr(setting, "updateddt", ""), aNow) },
                        { "obsolete", Attr(setting, "obsolete", "N") }
                    });
                }
            }
        }

        public static bool IsAssetTemplate(XmlElement aTemplate)
        {
            XmlNode type = aTemplate.SelectSingleNode("templatetype");
            return type != null && type.InnerText.ToLower() == "asset";
        }

        private static string RemoveChild(XmlElement aParent, string aName)
        {
            XmlNode child = aParent.SelectSingleNode(aName);
            if (child == null)
            {
                return "";
            }
            aParent.RemoveChild(child);
            return child.InnerText;
        }

        #endregion

        #region Company databases

        /// <summary>
        /// A company database: each &lt;table name columns="a,b"&gt; of the store's &lt;db&gt; becomes a
        /// table of text columns holding its &lt;row a="" b=""/&gt; rows.
        /// </summary>
        public static byte[] BuildCompanyDatabase(XmlElement aDB)
        {
            return Build(connection =>
            {
                foreach (XmlElement table in aDB.SelectNodes("table"))
                {
                    List<string> columns = new List<string>();
                    foreach (string column in table.GetAttribute("columns").Split(','))
                    {
                        columns.Add(column.Trim());
                    }
                    Execute(connection, "CREATE TABLE " + table.GetAttribute("name") + " (" + string.Join(" TEXT, ", columns) + " TEXT)", null);
                    foreach (XmlElement row in table.SelectNodes("row"))
                    {
                        Dictionary<string, object> values = new Dictionary<string, object>();
                        foreach (string column in columns)
                        {
                            values[column] = row.GetAttribute(column);
                        }
                        Insert(connection, table.GetAttribute("name"), values);
                    }
                }
            });
        }

        #endregion

        #region One Office Stock

        /// <summary>
        /// oostock.db: table oostock(code, ooqty), the quantities held at the user's location.
        /// </summary>
        public static byte[] BuildOOStockDatabase(TStore aStore, XmlElement aUser)
        {
            string location = aUser.GetAttribute("stocklocation");
            return Build(connection =>
            {
                Execute(connection, "CREATE TABLE oostock (code VARCHAR(8), ooqty REAL)", null);
                foreach (XmlElement level in aStore.Stock.SelectNodes("levels/level"))
                {
                    if (level.GetAttribute("location") == location)
                    {
                        Insert(connection, "oostock", new Dictionary<string, object>
                        {
                            { "code", level.GetAttribute("code") },
                            { "ooqty", ToDouble(level.GetAttribute("qty")) }
                        });
                    }
                }
            });
        }

        #endregion

        #region Back-office queries

        /// <summary>
        /// Runs one SELECT against the back-office tables built from the store and returns the
        /// rows as column name / value pairs (values as text, dates as yyyy-MM-dd HH:mm:ss).
        /// </summary>
        public static List<List<KeyValuePair<string, string>>> Query(TStore aStore, string aSQL, Dictionary<string, object> aParameters = null)
        {
            string trimmed = aSQL.Trim();
            if (!trimmed.StartsWith("select", StringComparison.OrdinalIgnoreCase) || trimmed.TrimEnd(';').Contains(";"))
            {
                throw new InvalidOperationException("Only a single SELECT can be run");
            }
            string file = Path.Combine(aStore.Folder, "backoffice.db");
            File.WriteAllBytes(file, Build(connection => FillBackOffice(connection, aStore)));
            List<List<KeyValuePair<string, string>>> rows = new List<List<KeyValuePair<string, string>>>();
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + file + ";Version=3;Read Only=True;"))
            {
                connection.Open();
                using (SqliteCommand command = new SqliteCommand(trimmed, connection))
                using (SqliteDataReader reader = Parameters(command, aParameters).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        List<KeyValuePair<string, string>> row = new List<KeyValuePair<string, string>>();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            object value = reader.IsDBNull(i) ? null : reader.GetValue(i);
                            string text = value == null ? "" :
                                value is DateTime ? DB((DateTime)value) :
                                Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                            row.Add(new KeyValuePair<string, string>(reader.GetName(i), text));
                        }
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }

        private static void FillBackOffice(SqliteConnection aConnection, TStore aStore)
        {
            foreach (string sql in BACKOFFICE_TABLES)
            {
                Execute(aConnection, sql, null);
            }
            foreach (XmlElement product in aStore.Stock.SelectNodes("products/product"))
            {
                InsertAttributes(aConnection, "products", product);
            }
            foreach (XmlElement location in aStore.Stock.SelectNodes("locations/location"))
            {
                InsertAttributes(aConnection, "stocklocations", location);
            }
            foreach (XmlElement level in aStore.Stock.SelectNodes("levels/level"))
            {
                InsertAttributes(aConnection, "stocklevels", level);
            }
            foreach (XmlElement task in aStore.Company.SelectNodes("tasks/task"))
            {
                InsertAttributes(aConnection, "tasks", task);
            }
            foreach (XmlElement assetType in aStore.Company.SelectNodes("assettypes/assettype"))
            {
                InsertAttributes(aConnection, "assettypes", assetType);
            }
            foreach (XmlElement contract in aStore.Company.SelectNodes("contracts/contract"))
            {
                InsertAttributes(aConnection, "contracts", contract);
            }
            foreach (XmlElement customer in aStore.Company.SelectNodes("customers/customer"))
            {
                InsertAttributes(aConnection, "customers", customer);
            }
            foreach (XmlElement rate in aStore.Company.SelectNodes("labourrates/rate"))
            {
                InsertAttributes(aConnection, "labourrates", rate);
            }
            foreach (XmlElement user in aStore.Users.SelectNodes("user"))
            {
                InsertAttributes(aConnection, "users", user);
            }
            Insert(aConnection, "sysdir", new Dictionary<string, object>
            {
                { "syskey", "company.postaladdress" },
                { "sysval", Text(aStore.Company, "postaladdress") }
            });
        }

        #endregion

        #region SQLite

        /// <summary>
        /// Builds a database in a temporary file with aFill and returns the file's bytes.
        /// </summary>
        private static byte[] Build(Action<SqliteConnection> aFill)
        {
            string file = Path.GetTempFileName();
            try
            {
                File.Delete(file);
                using (SqliteConnection connection = new SqliteConnection("Data Source=" + file + ";Version=3;"))
                {
                    connection.Open();
                    using (SqliteTransaction transaction = connection.BeginTransaction())
                    {
                        aFill(connection);
                        transaction.Commit();
                    }
                }
                SqliteConnection.ClearAllPools();
                return File.ReadAllBytes(file);
            }
            finally
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
        }

        private static void Execute(SqliteConnection aConnection, string aSQL, Dictionary<string, object> aParameters)
        {
            using (SqliteCommand command = new SqliteCommand(aSQL, aConnection))
            {
                if (aParameters != null)
                {
                    foreach (KeyValuePair<string, object> parameter in aParameters)
                    {
                        command.Parameters.AddWithValue("@" + parameter.Key, parameter.Value ?? DBNull.Value);
                    }
                }
                command.ExecuteNonQuery();
            }
        }

        private static SqliteCommand Parameters(SqliteCommand aCommand, Dictionary<string, object> aParameters)
        {
            foreach (KeyValuePair<string, object> parameter in aParameters ?? new Dictionary<string, object>())
            {
                aCommand.Parameters.AddWithValue("@" + parameter.Key, parameter.Value);
            }
            return aCommand;
        }

        private static void Insert(SqliteConnection aConnection, string aTable, Dictionary<string, object> aValues)
        {
            string sql = "INSERT INTO " + aTable + " (" + string.Join(", ", aValues.Keys) + ") VALUES (@" +
                         string.Join(", @", aValues.Keys) + ")";
            Execute(aConnection, sql, aValues);
        }

        /// <summary>
        /// Inserts a store element whose attributes are named as the table's columns; attributes
        /// the table does not have are left out.
        /// </summary>
        private static void InsertAttributes(SqliteConnection aConnection, string aTable, XmlElement aElement)
        {
            HashSet<string> columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (SqliteCommand command = new SqliteCommand("PRAGMA table_info(" + aTable + ")", aConnection))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    columns.Add(reader.GetString(1));
                }
            }
            Dictionary<string, object> values = new Dictionary<string, object>();
            foreach (XmlAttribute attribute in aElement.Attributes)
            {
                if (columns.Contains(attribute.Name))
                {
                    values[attribute.Name] = attribute.Value == "" ? null : attribute.Value;
                }
            }
            if (values.Count > 0)
            {
                Insert(aConnection, aTable, values);
            }
        }

        #endregion

        #region Values

        public static string DB(DateTime aDT)
        {
            return aDT.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A store date (yyyy-MM-ddTHH:mm:ss or yyyy-MM-dd HH:mm:ss) as the database text, or
        /// aDefault when it is empty or not a date.
        /// </summary>
        public static string DBDate(string aValue, string aDefault)
        {
            DateTime dt;
            if (DateTime.TryParse(aValue, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dt))
            {
                return DB(dt);
            }
            return aDefault;
        }

        private static string Attr(XmlElement aElement, string aName, string aDefault)
        {
            return aElement.HasAttribute(aName) && aElement.GetAttribute(aName) != "" ? aElement.GetAttribute(aName) : aDefault;
        }

        private static string Text(XmlElement aParent, string aName)
        {
            XmlNode node = aParent.SelectSingleNode(aName);
            return node == null ? "" : node.InnerText;
        }

        private static object ToInt(string aValue)
        {
            int value;
            return int.TryParse(aValue, out value) ? (object)value : null;
        }

        private static object ToDouble(string aValue)
        {
            double value;
            return double.TryParse(aValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value) ? (object)value : null;
        }

        #endregion
    }
}
