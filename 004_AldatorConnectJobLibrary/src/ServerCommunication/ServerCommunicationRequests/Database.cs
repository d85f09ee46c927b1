/*
 * Defines the requests of the "DATABASE" command group, where each nested class fixes the three
 * sub-commands passed on to the base request. Only FileCustomAll handles its reply. It runs the
 * base processing first, then reads each child of the response's first XML node. It records each
 * name and file ID pair in the companydbs table of the system database, but only when that exact
 * pair is not stored yet.
 */
using System;
using System.Security.Cryptography;
using System.Xml;

using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;

namespace Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests
{
    public abstract class Database : ServerCommunicationRequest
    {
        public Database(string aCommand1, string aCommand2, string aCommand3)
            : base("DATABASE", aCommand1, aCommand2, aCommand3)
        {
        }

        public class FileCustomStock : Database
        {
            public FileCustomStock()
                : base("FILE", "CUSTOM", "OOSTOCK")
            {
            }
        }

        public class FileCustomAll : Database
        {
            public FileCustomAll()
                : base("FILE", "CUSTOM", "ALL")
            {
            }

            /// <summary>
            /// The base processing runs first. The method then returns quietly when the reply has
            /// no XML or the XML has no first child, so nothing is written for an empty reply.
            /// </summary>
            protected override void Process(ConnectMessage cmResponse, ConnectCommandList cclResponse, ConnectMessage sentMessage)
            {
                base.Process(cmResponse, cclResponse, sentMessage);

                if (cmResponse.CData.XMLData == null)
                    return;

                XmlNode n1 = cmResponse.CData.XMLData.FirstChild;
                if (n1 == null)
                    return;
                XmlNodeList nodes = n1.ChildNodes;

                foreach (XmlNode n in nodes)
                {
                    // If a "name" or "file" attribute is missing, these defaults stay in place, so
                    // such an entry is stored with an empty name or file ID 0. Other attribute
                    // names are ignored.
                    string databaseName = "";
                    int databaseFileID = 0;

                    foreach (XmlAttribute a in n.Attributes)
                    {
                        switch (a.Name)
                        {
                            case "name": databaseName = a.Value; break;
                            case "file": databaseFileID = TConverting.ToInt(a.Value); break;
                        }
                    }

                    // Example: for <list><db name="A" file="5"/></list> with the stored row (3,
                    // 'A'), the pair (5, 'A') is not found. The row for 'A' is deleted and (5,
                    // 'A', 'N') is inserted. If (5, 'A') were already stored, nothing would
                    // change.
                    if (!DBAlreadySaved(databaseFileID, databaseName))
                    {
                        // Deleting by name first means a name that comes back with a new file ID
                        // replaces its old row instead of adding a second one.
                        DeleteCompanyDBs(databaseName);

                        // New rows start with downloaded set to 'N'.
                        string commandstring = string.Format("insert into companydbs (fileid, dbname, downloaded) values ('{0}', '{1}', 'N');",
                            DatabaseSQLite.Sanitize(databaseFileID),
                            DatabaseSQLite.Sanitize(databaseName));

                        DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, commandstring);
                    }
                }
            }

            /// <summary>
            /// A failed delete is reported as an alert and not rethrown, so Process still goes on
            /// to the insert.
            /// </summary>
            private void DeleteCompanyDBs(string databaseName)
            {
                try
                {
                    string commandString = "DELETE FROM companydbs WHERE dbname = '" + DatabaseSQLite.Sanitize(databaseName) + "';";
                    DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, commandString);
                }
                catch (Exception ex)
                {
                    AlertHandler.SendAlert(6636, "A problem occurred deleting company dbs with the name [" + databaseName + "]", ex, 2);
                }
            }

            /// <summary>
            /// True when at least one row matches both the file ID and the name. Both values are
            /// compared as quoted text.
            /// </summary>
            private bool DBAlreadySaved(int aFileID, string aDBName)
            {
                string commandString = "SELECT COUNT(*) FROM companydbs WHERE fileid='{0}' AND dbname='{1}'";
                commandString = string.Format(commandString,
                    DatabaseSQLite.Sanitize(aFileID),
                    DatabaseSQLite.Sanitize(aDBName));

                return DatabaseSQLite.ExecuteScalarInt(TSetupBase.Database.SystemDatabase.ConnectionString, commandString) > 0;
            }
        }

        public class FileSystem : Database
        {
            public FileSystem()
                : base("FILE", "SYSTEM", "")
            {
            }
        }
    }
}
