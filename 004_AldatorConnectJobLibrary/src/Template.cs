/*
 * Keeps an in-memory list of job sheet templates, parsed from XML rows in a SQLite templates
 * table, and offers lookups and filtered name lists under one shared monitor lock. Templates
 * arrive from the server in a ConnectMessage. The callbacks pull out each named template element,
 * split off any extended job sheet block, insert or update the matching database row, and then
 * SetupTemplates rebuilds the list from the table. The list lives in app storage rather than in a
 * field, so every TemplateList read goes through the Templates property. Template.LoadXML maps
 * top-level elements onto properties and hands the processingflow element to TProcessingFlow,
 * which fills travel and processing event objects; loading a stored template that still holds an
 * extendedjs element also rewrites its database row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Xml;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.JobData.Assets;
using Android.Graphics;

namespace Aldator.Connect.JobLibrary
{
    #region TemplateList
    /// <summary>
    /// Provides stateless access to template information.
    /// </summary>
    public static class TemplateList
    {
        /// <summary>
        /// One lock object is shared by every locked TemplateList method, so a rebuild of the list
        /// cannot interleave with a lookup or filter running on another thread.
        /// </summary>
        private static Object m_lockObject = new Object();

        private static Object LockObject
        {
            get
            {
                // Recreates the lock object if the field has been set to null, so Monitor.Enter is
                // never handed a null object.
                if (m_lockObject == null)
                {
                    m_lockObject = new Object();
                }
                return m_lockObject;
            }
        }

        /// <summary>
        /// Sets or gets the stored list of templates.
        /// </summary>
        private static TTemplateList Templates
        {
            get
            {
                // Reads app storage on every access instead of caching, so a list replaced through
                // the setter is seen at once by all callers.
                object tlObject = AppStorage.GetAppStorageInstance().Templates.Templates;
                // Anything that is not a TTemplateList, including null, comes back as null rather
                // than throwing a cast exception.
                if (tlObject == null || !(tlObject is TTemplateList))
                {
                    return null;
                }
                return (TTemplateList)tlObject;
            }
            set
            {
                // Writes straight into app storage; SetupTemplatesDo uses this only to create the
                // list the first time, and after that it clears and refills the same instance.
                AppStorage.GetAppStorageInstance().Templates.Templates = value;
            }
        }

        /// <summary>
        /// Checks if the template list contains a template of the given name
        /// </summary>
        /// <param name="template"></param>
        /// <returns></returns>
        public static bool Contains(string template)
        {
            // lockTaken is set by Monitor.Enter only once the lock is really held, and the finally
            // block checks it before calling Exit, so Exit never runs for a lock this thread did
            // not acquire.
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(TemplateList.LockObject, ref lockTaken);
                // Only active templates are counted, and names are matched case-insensitively by
                // lowering both sides; for example, "boiler service" matches a stored active
                // "Boiler Service", but not an inactive one.
                return (Templates.Where(a => a.Active).Count(t => t.TemplateName.ToLower() == template.ToLower()) > 0);
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(TemplateList.LockObject);
            }
        }

        /// <summary>
        /// Remove a template from the list of templates.
        /// </summary>
        public static void RemoveTemplate(string templateName)
        {
            // Removes the template from the in-memory list only; the database row is not touched
            // here, so the template returns on the next SetupTemplates. The Active flag is ignored
            // when matching.
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(TemplateList.LockObject, ref lockTaken);
                Log.WriteLog("Removing template [" + templateName + "]");
                bool found = false;
                if (Templates != null)
                {
                    // The Templates property is re-read from app storage on each pass, and the
                    // loop breaks right after RemoveAt, so only the first case-insensitive match
                    // is removed and any later duplicate stays.
                    for (int x = 0; x < Templates.Count; x++)
                    {
                        if (Templates[x].TemplateName.ToLower() == templateName.ToLower())
                        {
                            Templates.RemoveAt(x);
                            found = true;
                            break;
                        }
                    }
                    // This result message is written only when a list exists; with a null list,
                    // the opening "Removing template" line is the only log entry.
                    if (found)
                    {
                        Log.WriteLog("Template [" + templateName + "] was removed successfully.");
                    }
                    else
                    {
                        Log.WriteLog("Template [" + templateName + "] was not removed as it could not be found.");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception during removal becomes an alert and is not rethrown, so callers
                // cannot tell a failed removal from a successful one.
                AlertHandler.SendAlert((int)Alerts.KnownCode.CannotDeleteTemplate,
                                       "A problem occurred deleting the template [" + templateName + "]", ex,
                                       ELogLevel.Normal);
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(TemplateList.LockObject);
            }
        }

        /// <summary>
        /// Gets the names of the active templates of the given type that can be created new, alphabetically. Child templates are not included.
        /// </summary>
        public static List<string> GetCreateNewTemplatesByTypeAlphabetically(string templateType)
        {
            // A template is kept only if it is active, has CreateNew set, matches the type
            // ignoring case, is not a child subtype and has a non-empty name. For example, active
            // create-new job templates "Repair" and "Install" plus a child "Part" give ["Install",
            // "Repair"] for "JOB".
            List<string> templateNameList = new List<string>();
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(TemplateList.LockObject, ref lockTaken);
                foreach (Template t in Templates)
                {
                    if (t.Active)
                    {
                        if (t.CreateNew && t.TemplateType.ToLower() == templateType.ToLower())
                        {
                            //Jobs
                            if (t.SubType == null || t.SubType.ToLower() != "child")
                            {
                                if (t.TemplateName != null && t.TemplateName != "")
                                    templateNameList.Add(t.TemplateName);
                            }
                        }
                    }
                }
                // List<string>.Sort uses the default culture-sensitive string comparer, so the
                // order follows the current culture.
                templateNameList.Sort();
                return templateNameList;
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(TemplateList.LockObject); //ALWAYS release the lock in a finally block.
            }
        }

        /// <summary>
        /// Gets the templates by type alphabetically.
        /// </summary>
        /// <param name="templateType">A template type.</param>
        public static List<string> GetTemplatesByTypeAlphabetically(string templateType)
        {
            // Unlike the create-new variant, this lists every template of the type, including
            // inactive and child templates. It also loads the list from the database first when
            // none is stored yet.
            List<string> templateNameList = new List<string>();
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(TemplateList.LockObject, ref lockTaken);
                if (Templates == null)
                {
                    // Calls the unlocked loader directly because this method already holds the
                    // lock.
                    SetupTemplatesDo();
                }

                foreach (Template t in Templates)
                {
                    // Compares types case-insensitively, so "Cert" and "cert" select the same
                    // templates.
                    if (t.TemplateType.ToLower() == templateType.ToLower())
                    {
                        templateNameList.Add(t.TemplateName);
                    }
                }

                // Sort alphabetically (asc)
                templateNameList.Sort();
                return templateNameList;
            }
            catch (Exception ex)
            {
                // On an exception, an alert is sent and control falls through to the return after
                // the finally block.
                AlertHandler.SendAlert((ushort)Alerts.KnownCode.ErrorGettingTemplatesAlphabetically, "A problem occurred getting templates alphabetically", ex);
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(TemplateList.LockObject); //ALWAYS release the lock in a finally block.
            }
            // Reached only after an exception, so the list may hold only the names gathered before
            // the failure, unsorted.
            return templateNameList;
        }

        /// <summary>
        /// Gets template details by name.
        /// </summary>
        public static Template GetTemplate(string aTemplateName)
        {
            // With no stored list, it logs a warning and returns null. With no match,
            // SingleOrDefault also returns null. If two templates share a name apart from case,
            // SingleOrDefault throws InvalidOperationException, which this method does not catch.
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(TemplateList.LockObject, ref lockTaken);
                if (Templates == null)
                {
                    Log.WriteLog("Could not find template [" + aTemplateName + "] - the templates list is null", ELogType.Warning);
                    return null;
                }
                return Templates.SingleOrDefault(t => t.TemplateName.ToLower() == aTemplateName.ToLower());
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(TemplateList.LockObject);
            }
        }

        /// <summary>
        /// Loads the templates from the database, if not already loaded.
        /// </summary>
        private static void SetupTemplatesDo()
        {
            // Expects its caller to hold LockObject, as SetupTemplates and
            // GetTemplatesByTypeAlphabetically do. It rebuilds the whole list from the templatexml
            // column, so templates held only in memory are lost.
            Log.WriteLog("Setting up templates", ELogType.Debug);

            // Creates the stored list only when none exists; after that the same instance is
            // cleared, so references other code holds to it see the new contents.
            if (Templates == null)
                Templates = new TTemplateList();

            Templates.Clear();

            string query;
            // The format string has no placeholders, so String.Format returns the query text
            // unchanged.
            query = String.Format("select templatexml from templates");

            DataTable rs;
            rs = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query, true, ELogLevel.Medium);
            foreach (DataRow dr in rs.Rows)
            {
                // Rows whose templatexml is NULL are skipped, so a row without XML never becomes a
                // Template.
                if (!(dr["templatexml"] is DBNull))
                {
                    Template template = new Template();
                    // The template is added before its XML is parsed. If LoadXml or LoadXML
                    // throws, an entry with default values (name "") stays in the list, and the
                    // exception stops the remaining rows.
                    Templates.Add(template);
                    XmlDocument xModel = new XmlDocument();
                    xModel.LoadXml((string)dr["templatexml"]);
                    template.LoadXML(xModel);
                    Log.WriteLog("Template [" + template.TemplateName + "] loaded", ELogType.Debug);

                    template = new Template();
                    xModel = new XmlDocument();
                    xModel.LoadXml((string)dr["templatexml"]);
                    template.LoadXML(xModel);
                }
            }
        }

        /// <summary>
        /// Public entry point for a full reload. It wraps the loader in the shared lock and is
        /// called after each server update has been written to the database.
        /// </summary>
        public static void SetupTemplates()
        {
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(TemplateList.LockObject, ref lockTaken);
                SetupTemplatesDo();
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(TemplateList.LockObject);
            }
        }

        #region Server interaction functions
        /// <summary>
        /// Turns a server response into name and XML pairs for PutTemplatesIntoDatabase. The key is
        /// the text of the template's name element and the value is the template element's full
        /// outer XML.
        /// </summary>
        private static List<System.Collections.DictionaryEntry> GetTemplatesFromConnectMessage(ConnectMessage cm)
        {
            List<System.Collections.DictionaryEntry> templateDictionaries = new List<System.Collections.DictionaryEntry>();
            // Looks for a direct "templates" child of the message XML; when there is none, the
            // message root itself is searched, so templates sent without a wrapper element are
            // still found.
            XmlNode templateParentNode = Aldator.Common.XMLFuncs.FindNodeNonRecursive("templates", cm.CData.XMLData);
            if (templateParentNode == null)
                templateParentNode = cm.CData.XMLData;

            List<XmlNode> templateNodes = Aldator.Common.XMLFuncs.FindNodesNonRecursive("template", templateParentNode);
            foreach (XmlNode templateNode in templateNodes)
            {
                XmlNode templateNameNode = Aldator.Common.XMLFuncs.FindNodeNonRecursive("name", templateNode);
                // Template elements without a direct name child are skipped. For example,
                // <templates><template><name>Boiler</name>…</template></templates> gives one entry
                // with key "Boiler" and value "<template><name>Boiler</name>…</template>".
                if (templateNameNode != null)
                {
                    System.Collections.DictionaryEntry templateDictionary = new System.Collections.DictionaryEntry(templateNameNode.InnerText, templateNode.OuterXml);
                    templateDictionaries.Add(templateDictionary);
                }
            }
            return templateDictionaries;
        }

        /// <summary>
        /// Upserts each received template by name. A null list does nothing, and an empty list
        /// writes nothing.
        /// </summary>
        private static void PutTemplatesIntoDatabase(List<System.Collections.DictionaryEntry> templates)
        {
            if (templates != null)
            {
                foreach (System.Collections.DictionaryEntry template in templates)
                {
                    string templateXMLString;
                    string extendedJSXMLString;
                    // Splits the extended job sheet block out of the received XML; when there is
                    // none, the extended string is "" and the template XML is unchanged.
                    ExtractExtendedJSFromTemplateXML(template.Value.ToString(), out templateXMLString, out extendedJSXMLString);

                    //Find out if the template already exists in the database, if yes, then do an update instead of insert
                    DataTable rs = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT COUNT(*) from TEMPLATES WHERE templatename = '" + DatabaseSQLite.Sanitize(template.Key.ToString()) + "'");
                    // Drops any cached header values for this template name before its row is
                    // written.
                    TemplateHeaderCache.ClearValuesForTemplate(template.Key.ToString());
                    string updateQuery;
                    // The single cell of the COUNT(*) result decides the statement: 0 inserts a
                    // new row, and any other count updates the existing row or rows with this
                    // name.
                    if (TConverting.ToInt(rs.Rows[0][0].ToString()) == 0)
                        updateQuery = string.Format("insert into templates (templatename, templatexml, extendedjs) values ('{0}', '{1}', '{2}')", DatabaseSQLite.Sanitize(template.Key.ToString()), DatabaseSQLite.Sanitize(templateXMLString), DatabaseSQLite.Sanitize(extendedJSXMLString));
                    else
                        updateQuery = "UPDATE templates SET templatexml = '" + DatabaseSQLite.Sanitize(template.Value.ToString()) + "', extendedjs = '" + DatabaseSQLite.Sanitize(extendedJSXMLString) + "' WHERE templatename = '" + DatabaseSQLite.Sanitize(template.Key.ToString()) + "'";
                    DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, updateQuery, false, ELogLevel.Low);
                }
            }
        }

        /// <summary>
        /// Stores the received templates but does not rebuild the in-memory list; both callers
        /// follow it with SetupTemplates.
        /// </summary>
        private static void InsertTemplatesIntoDatabase(ConnectMessage cm)
        {
            Processing.Update("Updating templates...");
            PutTemplatesIntoDatabase(GetTemplatesFromConnectMessage(cm));
        }



        /// <summary>
        /// Both outputs start as "", so each path leaves them assigned. Example:
        /// "&lt;template&gt;&lt;name&gt;A&lt;/name&gt;&lt;extendedjs&gt;…&lt;/extendedjs&gt;&lt;/template&gt;"
        /// yields templateString "&lt;template&gt;&lt;name&gt;A&lt;/name&gt;&lt;/template&gt;" and
        /// extendedJSString "&lt;extendedjs&gt;…&lt;/extendedjs&gt;".
        /// </summary>
        public static void ExtractExtendedJSFromTemplateXML(string serverXML, out string templateString, out string extendedJSString)
        {
            templateString = "";
            extendedJSString = "";
            try
            {
                XmlDocument tempDoc = new XmlDocument();
                tempDoc.InnerXml = serverXML;

                // Searches for "extendedjs" first and tries "extendedjobsheet" only when none is
                // found; if several match, only the first is used.
                List<XmlNode> extendedJSNode = XMLFuncs.FindNodes("extendedjs", tempDoc.ChildNodes);
                if (extendedJSNode.Count == 0)
                    extendedJSNode = XMLFuncs.FindNodes("extendedjobsheet", tempDoc.ChildNodes);

                if (extendedJSNode.Count == 0)
                {
                    //there is no extended JS
                    templateString = serverXML;
                }
                else
                {
                    //there is an extended JS
                    XmlNode extendedJS = extendedJSNode[0];
                    // The outer XML is captured before the node is detached, and the document is
                    // serialised after removal, so the block appears in exactly one of the two
                    // outputs.
                    extendedJSString = extendedJS.OuterXml;
                    extendedJS.ParentNode.RemoveChild(extendedJS);
                    templateString = tempDoc.InnerXml.ToString();
                }
            }
            catch (Exception ex)
            {
                // If the XML cannot be parsed or processed, the input is passed through as the
                // template and the extended string stays "", so callers still get something they
                // can store.
                templateString = serverXML;
                AlertHandler.SendAlert((int)Alerts.KnownCode.BadTemplateXMLExtendedJSBlock, "A problem occurred extracting the extended job sheet from the template XML", ex);
            }
        }

        /// <summary>
        /// Gets the xml template of the specified type from the database.
        /// </summary>
        /// <param name="aTemplateName"></param>
        /// <param name="selectColumnName"></param>
        /// <param name="filterColumnName"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private static string GetTemplateXMLStringFromDatabase(string aTemplateName, string selectColumnName, string filterColumnName, string tableName)
        {
            // Only the name value goes through Sanitize; the column and table names are placed
            // into the SQL text as given, so they must be valid identifiers. COLLATE NOCASE makes
            // the name match ignore ASCII case.
            string sql = string.Format("select " + selectColumnName + " from " + tableName + " where " + filterColumnName + " = '{0}' COLLATE NOCASE", DatabaseSQLite.Sanitize(aTemplateName));
            // An empty string from ExecuteScalarString is treated by GetTemplateXMLFromDatabase as
            // a missing template.
            return DatabaseSQLite.ExecuteScalarString(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
        }

        public static XmlDocument GetTemplateXMLFromDatabase(string aTemplateName)
        {
            // Reads the templatexml column of the templates table, matched on templatename.
            return GetTemplateXMLFromDatabase(aTemplateName, "templatexml", "templatename", "templates");
        }

        /// <summary>
        /// Retrieves the xml template of the specified type from the database.
        /// </summary>
        public static XmlDocument GetTemplateXMLFromDatabase(string aTemplateName, string selectColumnName, string filterColumnName, string aTableName)
        {
            // Reads from the database on every call and does not consult the in-memory list.
            XmlDocument xDocument = new XmlDocument();
            string xmlStr = GetTemplateXMLStringFromDatabase(aTemplateName, selectColumnName, filterColumnName, aTableName);
            // An empty result throws TMissingTemplateException with the MissingTemplate code
            // instead of returning an empty document; XML that does not parse makes LoadXml throw.
            if (xmlStr != "")
            {
                xDocument.LoadXml(xmlStr);
                return xDocument;
            }
            throw new TMissingTemplateException((ushort)Alerts.KnownCode.MissingTemplate, aTemplateName);
        }
        #endregion Server interaction functions

        /// <summary>
        /// Returns the Template objects of create-new job templates that are not children. Unlike
        /// GetCreateNewTemplatesByTypeAlphabetically, it checks neither Active nor an empty name,
        /// and it keeps list order instead of sorting.
        /// </summary>
        public static List<Template> GetHHCreatedJobTemplates()
        {
            List<Template> templateNameList = new List<Template>();
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(TemplateList.LockObject, ref lockTaken);
                foreach (Template t in Templates)
                {
                    // The type is fixed to "job" and compared after lowering, so "Job" and "JOB"
                    // also qualify.
                    if (t.CreateNew && t.TemplateType.ToLower() == "job")
                    {
                        //Jobs
                        if (t.SubType == null || t.SubType.ToLower() != "child")
                        {
                            templateNameList.Add(t);
                        }
                    }
                }
                return templateNameList;
            }
            finally
            {
                if (lockTaken) System.Threading.Monitor.Exit(TemplateList.LockObject); //ALWAYS release the lock in a finally block.
            }
        }

        public static bool AreThereHHCreatedJobTemplates()
        {
            // True when at least one active, create-new, non-child job template has a non-empty
            // name.
            return GetCreateNewTemplatesByTypeAlphabetically("job").Count > 0;
        }

        public static bool AreThereHHCreatedJobCertTemplates()
        {
            // Adds the job and cert counts; each call takes and releases the lock separately, so
            // the two counts come from separate reads of the list.
            return GetCreateNewTemplatesByTypeAlphabetically("job").Count + GetCreateNewTemplatesByTypeAlphabetically("cert").Count > 0;
        }

        /// <summary>
        /// Gets all the templates from the server
        /// </summary>
        public static void GetAllTemplatesFromServer()
        {
            // Queues a low-priority request for all templates and then synchronises; the response
            // is applied by UpdateAllTemplatesFromServer.
            Processing.Update("Requesting templates.");
            BaseHttpFuncs.SendConnectDocument("ADMIN", "TEMPLATES", "ALL", "", "", "0", "Reset Templates", SendPortMode.LOWPRIORITY);

            // Unlike GetTemplateFromServer, this starts synchronisation without checking whether
            // one is already in progress.
            BaseHttpFuncs.SynchronizeWithServer();
        }

        /// <summary>
        /// Used as a callback function for when the Server object is finished with downloading the templates from the HSMP 
        /// </summary>
        /// <param name="cmResponse"></param>
        public static void UpdateAllTemplatesFromServer(ConnectMessage cmResponse)
        {
            // The order matters: the header cache and the table are emptied first, then the
            // received templates are inserted, then the in-memory list is rebuilt from the table.
            // Templates missing from the response are gone afterwards, and a response with none
            // leaves an empty list.
            TemplateHeaderCache.ClearAll();
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "DELETE FROM templates");
            InsertTemplatesIntoDatabase(cmResponse);
            SetupTemplates();
        }

        /// <summary>
        /// Gets a template from the server
        /// </summary>
        /// <param name="aTemplateName"></param>
        public static void GetTemplateFromServer(string aTemplateName, bool isAsset)
        {
            // The fourth argument is "ASSET" for asset templates and "" otherwise; the remaining
            // request fields are the same.
            if (isAsset)
                BaseHttpFuncs.SendConnectDocument("ADMIN", "TEMPLATES", "SINGLE", "ASSET", aTemplateName, "0", "Get a single template", SendPortMode.LOWPRIORITY);
            else
                BaseHttpFuncs.SendConnectDocument("ADMIN", "TEMPLATES", "SINGLE", "", aTemplateName, "0", "Get a single template", SendPortMode.LOWPRIORITY);

            // When a synchronisation is already running, a flag is set so another one follows it,
            // instead of a second synchronisation starting at the same time.
            if (!BaseHttpFuncs.ServerSynchroniseInProgress)
            {
                BaseHttpFuncs.SynchronizeWithServer();
            }
            else
            {
                BaseHttpFuncs.SyncAgainWhenCurrentSyncFinished = true;
            }
        }

        /// <summary>
        /// Callback function used for when the Server is finished downloading the template
        /// </summary>
        /// <param name="cmResponse"></param>
        public static void UpdateTemplateFromServer(ConnectMessage cmResponse, bool isAsset)
        {
            // Asset templates are handed to AssetDataManager and never touch this table. Other
            // templates are upserted without deleting the rest, and then the whole list is
            // reloaded.
            if (isAsset)
                AssetDataManager.UpdateTemplateFromServer(cmResponse);
            else
            {
                InsertTemplatesIntoDatabase(cmResponse);
                SetupTemplates();
            }
        }
    }
    #endregion TemplateList

    #region TTemplateList
    /// <summary>
    /// Represents a list of templates.
    /// </summary>
    public class TTemplateList : List<Template>
    {
        /// <summary>
        /// Returns the template associated with aTemplateName
        /// </summary>
        public Template GetByTemplateName(string aTemplateName)
        {
            // Exact, case-sensitive match that returns the first hit, or null. Unlike the
            // TemplateList lookups, "boiler" does not find "Boiler".
            foreach (Template t in this)
            {
                if (t.TemplateName == aTemplateName)
                {
                    return t;
                }
            }
            return null;
        }
    }
    #endregion TTemplateList

    #region Template
    /// <summary>
    /// Contains information about a template.
    /// </summary>
    public class Template
    {
        /// <summary>
        /// Defaults hold until LoadXML sees the matching element: type and name "", black
        /// foreground, background RGB 140,170,255 (yellow on Android), and all flags false.
        /// </summary>
        string m_TemplateType = "";
        string m_TemplateName = "";

        System.Drawing.Color m_ForeColour = System.Drawing.Color.Black;
        Android.Graphics.Color m_foreColourAndroid = Android.Graphics.Color.Black;
        System.Drawing.Color m_BackColour = System.Drawing.Color.FromArgb(140, 170, 255);
        Android.Graphics.Color m_BackColourAndroid = Android.Graphics.Color.Yellow;
        bool m_allowDecline = false;
        bool m_hasNotes = false;
        bool m_usePages = false;
        bool m_active = false;

        /// <summary>
        /// Created with the template and filled in place by LoadXML, so ProcessingFlow and its
        /// event objects are never null.
        /// </summary>
        readonly TProcessingFlow m_ProcessingFlow = new TProcessingFlow();

        /// <summary>
        /// A flow description indicating how the job sheet should be processed.
        /// </summary>
        public TProcessingFlow ProcessingFlow
        {
            get { return m_ProcessingFlow; }
        }

        /// <summary>
        /// Starts empty and is replaced only when the XML has an attachments element.
        /// </summary>
        List<TemplateAttachment> m_Attachments = new List<TemplateAttachment>();

        /// <summary>
        /// A list of attachments to a template.
        /// </summary>
        public List<TemplateAttachment> Attachments
        {
            get
            {
                return m_Attachments;
            }
            set
            {
                m_Attachments = value;
            }
        }

        SignatureSettings m_SignatureSettings;

        /// <summary>
        /// Returns the settings for the signature.
        /// </summary>
        public SignatureSettings SignatureSettings
        {
            get
            {
                return m_SignatureSettings;
            }
            private set
            {
                m_SignatureSettings = value;
            }
        }

        /// <summary>
        /// Stays null unless the XML has a subtype element; the list filters treat null as not a
        /// child.
        /// </summary>
        string m_subType;

        /// <summary>
        /// Gets or sets the template subtype. Can be set to 'Child' to indicate it is a child template
        /// </summary>
        public string SubType
        {
            get
            {
                return m_subType;
            }
            private set
            {
                m_subType = value;
            }
        }

        /// <summary>
        /// An enum representing the behaviour on an image being required with a job sheet.
        /// </summary>
        public enum EImages
        {
            /// <summary>
            /// Images are not allowed.
            /// </summary>
            disable,
            /// <summary>
            /// Images are optional.
            /// </summary>
            optional,
            /// <summary>
            /// Image is mandatory.
            /// </summary>
            force
        }

        /// <summary>
        /// Whether image is required.
        /// </summary>
        EImages m_Images;

        /// <summary>
        /// Get or Sets value representing EImages behaviour
        /// </summary>
        public EImages Images
        {
            get
            {
                return m_Images;
            }
            private set
            {
                m_Images = value;
            }
        }

        /// <summary>
        /// Checks the given template to see if it contains an Arrived event or Start Travelling event
        /// </summary>
        /// <returns>
        /// True if the template contains an Arrived event or Start Travelling event
        /// </returns>
        #region DoesTemplateIncludeTravelEvents
        public static bool DoesTemplateIncludeTravelEvents(string templateName)
        {
            // Looks the name up through TemplateList.GetTemplate, so the match ignores case and
            // takes the list lock.
            Template t = TemplateList.GetTemplate(templateName);
            if (t != null)
            {
                // True when the value attribute on either the arrived or the start travelling
                // element was "y". Prompt, mileage and the other attributes do not affect the
                // result.
                if ((t.ProcessingFlow.Arrived != null && t.ProcessingFlow.Arrived.Value) ||
                    (t.ProcessingFlow.StartTravelling != null && t.ProcessingFlow.StartTravelling.Value))
                {
                    return true;
                }
            }
            else
            {
                // A missing template is logged and gives false, the same result as a template
                // without travel events.
                Log.WriteLog("Could not find template of name [" + templateName + "]", ELogType.Warning);
            }
            return false;
        }
        #endregion DoesTemplateIncludeTravelEvents

        /// <summary>
        /// Gets or sets the template type.
        /// </summary>
        public string TemplateType
        {
            get
            {
                return m_TemplateType;
            }
            set
            {
                m_TemplateType = value;
            }
        }

        /// <summary>
        /// Indicates whether the mobile is able to create a new template based on this template.
        /// </summary>
        public bool CreateNew { get; private set; }

        /// <summary>
        /// Gets the default duration for this job type in minutes.
        /// </summary>
        public int Duration { get; private set; }

        /// <summary>
        /// Gets or sets the template name.
        /// </summary>
        public string TemplateName
        {
            get
            {
                return m_TemplateName;
            }
            set
            {
                m_TemplateName = value;
            }
        }

        /// <summary>
        /// Returns the name, so string conversions of a template show its name.
        /// </summary>
        public override string ToString()
        {
            return TemplateName;
        }

        /// <summary>
        /// Gets the foreground colour of the template.
        /// </summary>
        public System.Drawing.Color ForeColour
        {
            get
            {
                return m_ForeColour;
            }
            set
            {
                m_ForeColour = value;
            }
        }

        /// <summary>
        /// Gets the foreground colour of the template for Android
        /// </summary>
        public Android.Graphics.Color ForeColourAndroid
        {
            get
            {
                return m_foreColourAndroid;
            }
            set
            {
                m_foreColourAndroid = value;
            }
        }

        /// <summary>
        /// Gets the background colour of the template.
        /// </summary>
        public System.Drawing.Color BackColour
        {
            get
            {
                return m_BackColour;
            }
            set
            {
                m_BackColour = value;
            }
        }

        /// <summary>
        /// Gets the background colour of the template fo Android
        /// </summary>
        public Android.Graphics.Color BackColourAndroid
        {
            get
            {
                return m_BackColourAndroid;
            }
            set
            {
                m_BackColourAndroid = value;
            }
        }

        /// <summary>
        /// Indicates whether the user can decline an action relating to a document.
        /// </summary>
        public bool AllowDecline
        {
            get
            {
                return m_allowDecline;
            }
            private set
            {
                m_allowDecline = value;
            }
        }

        /// <summary>
        /// Indicates that user must enter notes before being able to proceed from this job sheet.
        /// </summary>
        public bool HasNotes
        {
            get
            {
                return m_hasNotes;
            }
            private set
            {
                m_hasNotes = value;
            }
        }

        /// <summary>
        /// Allows Multiple pages layout.
        /// </summary>
        public bool UsePages
        {
            get
            {
                return m_usePages;
            }
            private set
            {
                m_usePages = value;
            }
        }

        /// <summary>
        /// Indicates that this template is active. Inactive templates are not available for selection in the list of templates.
        /// </summary>
        public bool Active
        {
            get
            {
                return m_active;
            }
            private set
            {
                m_active = value;
            }
        }

        /// <summary>
        /// Loads template information from the given xml.
        /// </summary>
        /// <param name="xDoc">An Xml document containing template information.</param>
        public void LoadXML(XmlDocument xDoc)
        {
            // Reads only the root's direct children and matches element names exactly, so "Name"
            // is not read as "name". Elements that are absent leave their fields at the values
            // they already had.
            XmlNode extendedJSFound = null;
            // Loads main nodes
            foreach (XmlNode x in xDoc.DocumentElement.ChildNodes)
            {
                switch (x.Name)
                {
                    // These element names are accepted and ignored here, so they do not produce
                    // unknown-node warnings.
                    case "pages":
                        break;
                    case "printing":
                        break;
                    case "templatetype":
                        TemplateType = x.InnerText;
                        break;
                    case "subtype":
                        SubType = x.InnerText;
                        break;
                    case "createinppc":
                        // Sets CreateNew from the element text, so the template appears in the
                        // create-new lists only when that text converts to true.
                        CreateNew = TConverting.ToBoolean(x.InnerText);
                        break;
                    case "duration":
                        // Text that does not convert to a number gives a duration of 0.
                        Duration = TConverting.ToInt(x.InnerText, 0);
                        break;
                    case "name":
                        TemplateName = x.InnerText;
                        break;
                    case "forecolour":
                        // Both colour sets are parsed from the same hex text, but the fallbacks
                        // differ: the system window colours here, and black or yellow for Android.
                        ForeColour = TConverting.ToColorFromHex(x.InnerText, System.Drawing.SystemColors.WindowText);
                        ForeColourAndroid = JobColourManager.GetAndroidColourFromHex(x.InnerText, Android.Graphics.Color.Black);
                        break;
                    case "backcolour":
                        BackColour = TConverting.ToColorFromHex(x.InnerText, System.Drawing.SystemColors.Window);
                        BackColourAndroid = JobColourManager.GetAndroidColourFromHex(x.InnerText, Android.Graphics.Color.Yellow);
                        break;
                    case "images":
                        // The text is lowered and trimmed before parsing, so " Force " becomes
                        // force. Unknown text becomes disable, and the callback sends an alert
                        // naming the rejected value.
                        Images = (EImages)TConverting.EnumParse(x.InnerText.ToLower().Trim(), EImages.disable, (ex, val) => AlertHandler.SendAlert((int)Alerts.KnownCode.TemplateImages, "Unknown 'images' node for template: [" + val + "]"));
                        break;
                    case "termsandconditions":
                        // Without a termsandconditions element this field stays null, so
                        // TermsAndConditions must be null-checked before use.
                        m_TermsAndConditions = new TermsAndConditions(x);
                        break;
                    case "outcomes":
                        //Outcomes are now a part of ProcessingFlow - kept for backward-compatibility
                        break;
                    case "allowdecline":
                        AllowDecline = TConverting.ToBoolean(x.InnerText, false);
                        break;
                    case "hasnotes":
                        HasNotes = TConverting.ToBoolean(x.InnerText, false);
                        break;
                    case "usepages":
                        UsePages = TConverting.ToBoolean(x.InnerText, false);
                        break;
                    case "active":
                        // Text that does not convert counts as active, but a template with no
                        // active element keeps the default false and is left out of Contains and
                        // the create-new lists.
                        Active = TConverting.ToBoolean(x.InnerText, true);
                        break;
                    case "attachments":
                        Attachments = LoadAttachments(x);
                        break;
                    case "processingflow":
                        // Fills the existing flow object in place; loading a second document on
                        // the same template adds to what the first one set.
                        ProcessingFlow.LoadFromXML(x);
                        break;
                    case "extendedjobsheet":
                        break;
                    case "extendedjs":
                        // Only the node is recorded here; it is detached after the loop, because
                        // removing a child while enumerating ChildNodes would disturb the
                        // enumeration.
                        extendedJSFound = x;
                        break;
                    case "displayforeignref":
                        //This has now been moved to the table column [displayForeignOnJS]
                        break;
                    case "queries":
                        break;
                    case "colour":
                        //no colour set in HSMP jobsheets
                        break;
                    default:
                        // The warning is always logged; an alert is sent as well only in beta
                        // versions.
                        Log.WriteLog("3469, Unknown xml node [" + x.Name + "] in template details", ELogType.Warning);
                        if(TSetupBase.GeneralInfo.IsBetaVersion) AlertHandler.SendAlert((int)Alerts.KnownCode.TemplateDetailsUnknownXMLNode, "Unknown xml node [" + x.Name + "] in template details");
                        break;
                }
            }

            //Move the extended JS node form the template xml to the extendedjs column in the database
            if (extendedJSFound != null)
            {
                //remove the extended JS node
                extendedJSFound.ParentNode.RemoveChild(extendedJSFound);

                // The document is serialised after the extended node has been detached, so the
                // stored template XML no longer contains it.
                string xmlString = xDoc.InnerXml;

                //Update the DB
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                // A detached node keeps its content, so OuterXml still returns the full extended
                // block.
                parameters.Add("@extendedjs", extendedJSFound.OuterXml);
                // The row is found by TemplateName, so this depends on the name element having
                // been read earlier in the loop. The extended block is passed as a bound
                // parameter, while the template XML and the name are sanitised into the SQL text.
                string updateQuery = "UPDATE templates SET templatexml = '" + DatabaseSQLite.Sanitize(xmlString) + "', extendedjs = @extendedjs WHERE templatename = '" + DatabaseSQLite.Sanitize(TemplateName) + "'";
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, updateQuery, parameters);
            }
        }

        /// <summary>
        /// Builds one TemplateAttachment per filetype element under the attachments node, in
        /// document order. For example, two filetype elements "pdf" and "jpg" give two attachments;
        /// with none, the list is empty.
        /// </summary>
        List<TemplateAttachment> LoadAttachments(XmlNode templateNode)
        {
            //This is the FileType node which lists the acceptable types of attachment for this template
            List<XmlNode> fileTypes = XMLFuncs.FindNodes("filetype", templateNode);
            List<TemplateAttachment> attachments = new List<TemplateAttachment>();

            foreach (XmlNode fileType in fileTypes)
            {
                attachments.Add(new TemplateAttachment(fileType.InnerText));
            }
            return attachments;
        }

        TermsAndConditions m_TermsAndConditions;

        /// <summary>
        /// Gets the terms and conditions of the template.
        /// </summary>
        public TermsAndConditions TermsAndConditions
        {
            // Read-only; it is null until LoadXML reads a termsandconditions element.
            get { return m_TermsAndConditions; }
        }

        /// <summary>
        /// Contains information about the job sheet processing flow.
        /// </summary>
        public class TProcessingFlow
        {
            /// <summary>
            /// All five event objects are created here and never replaced, so the flow properties
            /// are never null even when the XML omits their elements.
            /// </summary>
            readonly TStartTravelling m_StartTravelling = new TStartTravelling();

            /// <summary>
            /// Contains information on the 'Start Travelling' processing action.
            /// </summary>
            public TStartTravelling StartTravelling
            {
                get { return m_StartTravelling; }
            }

            readonly TArrived m_Arrived = new TArrived();

            /// <summary>
            /// Contains information on the 'Arrived' processing action.
            /// </summary>
            public TArrived Arrived
            {
                get { return m_Arrived; }
            }

            readonly Done m_done = new Done();

            /// <summary>
            /// Contains information on the 'Done' processing action.
            /// </summary>
            public Done TDone
            {
                get { return m_done; }
            }

            readonly Close m_close = new Close();

            /// <summary>
            /// Contains information on the 'Close' processing action.
            /// </summary>
            public Close TClose
            {
                get { return m_close; }
            }

            readonly Signature m_signature = new Signature();

            /// <summary>
            /// Contains information on the 'Signature' processing action.
            /// </summary>
            public Signature TSignature
            {
                get { return m_signature; }
            }

            /// <summary>
            /// Loads processing flow information from the given xml.
            /// </summary>
            public void LoadFromXML(XmlNode aProcessingFlowNode)
            {
                // Each child replaces the matching event's settings as it is read, so when an
                // event element appears twice, the later one's attributes win.
                foreach (XmlNode node in aProcessingFlowNode.ChildNodes)
                {
                    // Names are lowered before matching, so "Arrived" and "ARRIVED" both work, and
                    // the start travelling event accepts two spellings.
                    switch (node.Name.ToLower())
                    {
                        case "starttravelling":
                        case "start_travelling":
                            StartTravelling.LoadXML(node);
                            break;
                        case "arrived":
                            Arrived.LoadXML(node);
                            break;
                        case "signature":
                            TSignature.LoadXML(node);
                            break;
                        case "done":
                            TDone.LoadXML(node);
                            break;
                        case "close":
                            TClose.LoadXML(node);
                            break;
                        default:
                            string errorMsg = "Unknown xml node [" + node.Name + "] in template processing flow XML";
                            // This is the reverse of Template.LoadXML: beta builds send an alert
                            // instead of logging, and other builds only log a warning.
                            if(TSetupBase.GeneralInfo.IsBetaVersion) AlertHandler.SendAlert((int)Alerts.KnownCode.TemplateProcessingFlowUnrecognisedNode, errorMsg, ELogLevel.Low);
                            else Log.WriteLog(errorMsg, ELogType.Warning);
                            break;
                    }
                }
            }

            /// <summary>
            /// Holds the attributes shared by the arrived and start travelling events. Every flag
            /// is false and the prompt is "" until LoadXML reads a matching attribute.
            /// </summary>
            public abstract class TravelEvent
            {
                public bool Value { get; private set; }

                public bool InCradle { get; private set; }

                public bool Sync { get; private set; }

                public bool Mileage { get; private set; }

                /// <summary>
                /// The text to display on the OK button of the event message.
                /// </summary>
                public string Prompt { get; private set; }

                protected TravelEvent()
                {
                    Value = false;
                    InCradle = false;
                    Sync = false;
                    Mileage = false;
                    Prompt = "";
                }

                public virtual void LoadXML(XmlNode aNode)
                {
                    //Parse all attributes
                    try
                    {
                        // Attribute names are matched exactly. donejob, enableform and signature
                        // are accepted without effect, and any other name is reported.
                        foreach (XmlAttribute a in aNode.Attributes)
                        {
                            switch (a.Name)
                            {
                                case "donejob":
                                case "enableform":
                                case "signature":
                                    //nothing to do - event is not processed
                                    break;
                                case "value":
                                    // After trimming and lowering, only "y" counts as true: " Y "
                                    // gives true, while "yes" or "true" gives false.
                                    Value = a.InnerText.Trim().ToLower() == "y";
                                    break;
                                case "incradle":
                                    InCradle = a.InnerText.Trim().ToLower() == "y";
                                    break;
                                case "sync":
                                    Sync = (a.InnerText.Trim().ToLower() == "y");
                                    break;
                                case "mileage":
                                    Mileage = (a.InnerText.Trim().ToLower() == "y");
                                    break;
                                case "prompt":
                                    // The prompt is trimmed but otherwise kept as written.
                                    Prompt = a.InnerText.Trim();
                                    break;
                                default:
                                    string errorMsg = "Unknown attribute [" + a.Name + "] in travel part of processing flow in template";
                                    if(TSetupBase.GeneralInfo.IsBetaVersion) AlertHandler.SendAlert((int)Alerts.KnownCode.TravelRecognisedAttribute, errorMsg);
                                    else Log.WriteLog(errorMsg, ELogType.Warning);
                                    break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Attributes read before the failure keep their new values, and the rest
                        // keep their defaults.
                        AlertHandler.SendAlert((ushort)Alerts.KnownCode.ErrorLoadingTravelEventXml, "A problem occurred when loading the travel event xml", ex, ELogLevel.Normal);
                    }
                }
            }

            /// <summary>
            /// Adds nothing to TravelEvent; the separate type tells the start travelling event
            /// apart from the arrived event.
            /// </summary>
            public class TStartTravelling : TravelEvent
            {
                public TStartTravelling() { }
            }

            public class TArrived : TravelEvent
            {
                public TArrived() { }
            }

            /// <summary>
            /// Base class for events that carry only a prompt: done, close and signature.
            /// </summary>
            public abstract class ProcessingEvent
            {
                /// <summary>
                /// The text to display on the OK button of the event message.
                /// </summary>
                public string Prompt
                {
                    get;
                    private set;
                }

                public ProcessingEvent()
                {
                    Prompt = "";
                }

                public virtual void LoadXML(XmlNode aNode)
                {
                    //Find the Prompt node
                    try
                    {
                        //Find the prompt tag - otherwise use a default
                        foreach (XmlAttribute a in aNode.Attributes)
                        {
                            // Attribute names are lowered before comparison and the first prompt
                            // found wins; every other attribute is ignored without a warning.
                            if (a.Name.ToLower() == "prompt")
                            {
                                Prompt = a.InnerText.Trim();
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // If reading fails, the prompt stays at its earlier value, which is "" for
                        // a new object.
                        AlertHandler.SendAlert((ushort)Alerts.KnownCode.ErrorLoadingDoneXml, "A problem occurred when loading the done event xml", ex, ELogLevel.Normal);
                    }
                }
            }

            public class Close : ProcessingEvent
            {
                public Close() { }
            }

            public class Done : ProcessingEvent
            {
                public Done() { }
            }

            /// <summary>
            /// Contains information about the signature page.
            /// </summary>
            public class Signature : ProcessingEvent
            {
                /// <summary>
                /// Indicates whether the user is able to modify the date and time.
                /// </summary>
                bool m_useTimePicker;
                public bool UseTimePicker
                {
                    get { return m_useTimePicker; }
                    set { m_useTimePicker = value; }
                }

                /// <summary>
                /// Indicates the prompt to show next to the date and time on the signature screen.
                /// </summary>
                string m_TimePickerPrompt;
                public string TimePickerPrompt
                {
                    get { return m_TimePickerPrompt; }
                    set { m_TimePickerPrompt = value; }
                }

                /// <summary>
                /// The base call reads the prompt attribute first; then child elements are looked
                /// up for the time picker settings.
                /// </summary>
                public override void LoadXML(XmlNode aNode)
                {
                    base.LoadXML(aNode);

                    XmlNode xNode = XMLFuncs.FindNode("usetimepicker", aNode);
                    // UseTimePicker stays false when the element is absent or its text does not
                    // convert.
                    if (xNode != null)
                        UseTimePicker = TConverting.ToBoolean(xNode.InnerText, false);

                    xNode = XMLFuncs.FindNode("timepickerprompt", aNode);
                    // TimePickerPrompt has no initial value, so it stays null when the element is
                    // absent.
                    if (xNode != null)
                        TimePickerPrompt = xNode.InnerText;
                }
            }
        }
    }
    #endregion Template

    /// <summary>
    /// Holds the terms text of a template; Template creates one only when a termsandconditions
    /// element is present.
    /// </summary>
    public class TermsAndConditions
    {
        private string m_text = "";
        public string Text
        {
            get { return m_text; }
        }

        public TermsAndConditions(XmlNode node)
        {
            // InnerText joins the text of all nested elements, so any markup inside the element is
            // flattened into plain text.
            m_text = node.InnerText;
        }

        public bool AreTermsAndConditionsPresent()
        {
            // Any non-empty text counts as present, including whitespace only; for example, "  "
            // returns true.
            return m_text != "";
        }
    }
}
