/*
 * Keeps the local SQLite copies of asset types and asset templates in step with the Connect
 * server, and answers whether an empty template field is mandatory. Asset type rows arrive in two
 * ways: from a query this class sends for rows newer than the local max updateddt, or from an
 * admin sync node. Both paths go through ProcessResultsNodes, which turns each row into an INSERT
 * or UPDATE and runs them in one bulk call. Template updates are upserted into assettemplates and
 * then clear the cached mandatory-field list. On the next IsItemValid call, under a shared lock,
 * that cache is rebuilt from the XML of every active template.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;

namespace Aldator.Connect.JobLibrary.JobData.Assets
{
    public static class AssetDataManager
    {
        #region Mandatory Fields

        /// <summary>
        /// Cache of forced fields for all active templates. Null or empty means not loaded, so the
        /// next SetupMandatoryFields call rebuilds it. ResetMandatoryFields sets it to null after a
        /// template changes.
        /// </summary>
        private static AssetMandatoryFields m_mandatoryFields = null;
        /// <summary>
        /// Shared by IsItemValid and ResetMandatoryFields so that a reset and a validation do not
        /// work on the cache at the same time.
        /// </summary>
        private static object m_mandatoryFieldsLock = new object();

        /// <summary>
        /// Checks if the specifed item is set if it has been configured as a mandatory field in the template
        /// </summary>
        /// <param name="item">The item to look for</param>
        /// <param name="template">The template to look in for mandatory fields</param>
        /// <returns>True if it is present, false otherwise</returns>
        public static bool IsItemValid(AssetTemplateItem item, string template)
        {
            if (m_mandatoryFieldsLock == null)
            {
                m_mandatoryFieldsLock = new object();
            }

            bool lockTaken = false;
            try
            {
                // The lock is held across the lazy rebuild and the lookup, so IsItemPresent reads
                // the cache that SetupMandatoryFields may have just built. The ref overload lets
                // the finally block exit only when Enter actually took the lock.
                System.Threading.Monitor.Enter(m_mandatoryFieldsLock, ref lockTaken);
                SetupMandatoryFields();
                // Only an empty or null value can fail; a filled value is valid whether or not the
                // field is mandatory. Example: key "serial" with value "" in a template where
                // serial is forced returns false, and the same key with "A1" returns true.
                if (item.Value == null || item.Value == "")
                {
                    if (m_mandatoryFields.IsItemPresent(item.Key, template))
                    {
                        // the item is null but is also mandatory
                        return false;
                    }
                }

                return true;
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(m_mandatoryFieldsLock);
                }
            }
        }

        /// <summary>
        /// Gets all the mandatory fields from the server and saves them
        /// </summary>
        public static void SetupMandatoryFields()
        {
            try
            {
                // An empty cache is treated as not loaded, so if no active template has forced
                // fields the rebuild runs again on every call.
                if (m_mandatoryFields == null || m_mandatoryFields.Count == 0)
                {
                    // The new list is assigned before it is filled. If a template fails to load,
                    // the catch below keeps the entries added so far, and they are used as they
                    // are while the count is above zero.
                    m_mandatoryFields = new AssetMandatoryFields();

                    foreach (string templateName in GetAssetTemplatesNames())
                    {
                        SetupMandatoryFieldsForATemplate(templateName);
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6256, "A problem occurred setting up the assets mandatory fields", ex, ELogLevel.Error);
            }
        }

        /// <summary>
        /// Drops the cache under the same lock as IsItemValid, so the next validation reloads
        /// template data from the database.
        /// </summary>
        private static void ResetMandatoryFields()
        {
            if (m_mandatoryFieldsLock == null)
            {
                m_mandatoryFieldsLock = new object();
            }

            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(m_mandatoryFieldsLock, ref lockTaken);
                m_mandatoryFields = null;
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(m_mandatoryFieldsLock);
                }
            }
        }

        /// <summary>
        /// Gets a template's mandatory fields from the database
        /// </summary>
        /// <param name="assetTemplateName">The template to get the mandatory fields of</param>
        private static void SetupMandatoryFieldsForATemplate(string assetTemplateName)
        {
            // Walks template/pages/page in the stored XML. Every direct child of a page except
            // text and focusaction is treated as a control. A control whose handheldedit child
            // reads exactly "forced" has its name child added under this template name, and
            // AddItem lowercases both names and skips duplicates.
            XmlDocument templateDoc = TemplateList.GetTemplateXMLFromDatabase(assetTemplateName, "xml", "template", "assettemplates"); ;
            XmlNode templateNode = XMLFuncs.FindNodeNonRecursive("template", templateDoc);

            XmlNode pagesNode = XMLFuncs.FindNodeNonRecursive("pages", templateNode);
            foreach (XmlNode pageNode in XMLFuncs.FindNodesNonRecursive("page", pagesNode))
            {
                foreach (XmlNode child in pageNode.ChildNodes)
                {
                    if (child.Name == "text" || child.Name == "focusaction")
                    {
                        continue;
                    }

                    XmlNode heNode = XMLFuncs.FindNodeNonRecursive("handheldedit", child);
                    if (heNode != null && heNode.InnerText == "forced")
                    {
                        XmlNode nameNode = XMLFuncs.FindNodeNonRecursive("name", child);
                        m_mandatoryFields.AddItem(nameNode.InnerText, assetTemplateName);
                    }
                }
            }
        }

        /// <summary>
        /// Gets all the asset template names from the database
        /// </summary>
        /// <returns>List of template names</returns>
        private static List<string> GetAssetTemplatesNames()
        {
            // Only active templates contribute mandatory fields; the first column of each row is
            // the template name.
            string sql = "SELECT template FROM assettemplates where active='Y'";
            DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
            List<string> templateNames = new System.Collections.Generic.List<string>();
            foreach (System.Data.DataRow row in dt.Rows)
            {
                templateNames.Add(row[0].ToString());
            }

            return templateNames;
        }

        #endregion Mandatory Fields

        #region Asset Type

        public static void UpdateAssetTypesTable()
        {
            try
            {
                // Needs both a server that supports assets and the local assettypes and
                // assettemplates tables; otherwise nothing is sent.
                if (DoesServerSupportAssets() && AreAssetsTablesPresent())
                {
                    // Only rows changed after the newest local updateddt are requested. An empty
                    // result or a failed read falls back to the default DateTime value from
                    // GetUpdatedDT.
                    DateTime lastUpdatedDT = GetUpdatedDT(string.Format("select max(updateddt) from assettypes"));

                    ServerResponseData response = BaseHttpFuncs.SendConnectDocumentNow(DBQuery.CreateDataOperationMessage("SELECT id, assettype, assetsubtype, make, model, category, subcategory, updateddt FROM assettypes WHERE updateddt > '" + DatabaseSQLite.Sanitize(lastUpdatedDT) + "'", "connect", "updateAssetTypes"));
                    // A failed send ends the update quietly and leaves the local table as it was,
                    // so the next call asks again from the same timestamp.
                    if (response.WasMessageSentSuccessfully() == false)
                    {
                        return;
                    }

                    List<XmlNode> resultsNodes = DBQuery.GetDataOpResultsNodes(response.GetConnectReplyMatchingSentCommandList());
                    ProcessResultsNodes(resultsNodes);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5903, "A problem occurred updating the AssetTypes table", ex, ELogLevel.Error);
            }
        }

        /// <summary>
        /// Handles asset type rows pushed in an admin sync. The row children of the results node go
        /// through the same upsert path as UpdateAssetTypesTable, and nothing happens without a
        /// results node.
        /// </summary>
        public static void ProcessAdminSyncUpdate(XmlNode node)
        {
            XmlNode resultsNode = XMLFuncs.FindNodeNonRecursive("results", node);
            if (resultsNode != null)
            {
                ProcessResultsNodes(XMLFuncs.FindNodesNonRecursive("row", resultsNode));
            }
        }

        /// <summary>
        /// Null input does nothing. Otherwise one statement is built per row, and all of them run
        /// in a single ExecuteBulk call, which is skipped when the list is empty.
        /// </summary>
        private static void ProcessResultsNodes(List<XmlNode> resultsNodes)
        {
            if (resultsNodes != null)
            {
                List<string> queries = GetAssetTypeSQLQueriesFromServerResponse(resultsNodes);

                if (queries.Count > 0)
                {
                    DatabaseSQLite.ExecuteBulk(TSetupBase.Database.SystemDatabase.ConnectionString, queries, false, ELogLevel.DbQuery);
                }
            }
        }

        public static void RemoveInactiveAssetTypes()
        {
            // Each inactive template names an assettype and assetsubtype pair, and every
            // assettypes row with that pair is deleted, one statement per template.
            DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "select * from assettemplates where active='N'");
            if (dt.Rows.Count == 0)
            {
                return;
            }

            foreach (System.Data.DataRow row in dt.Rows)
            {
                string deleteQuery = "delete from assettypes where assettype='" + DatabaseSQLite.Sanitize(row["assettype"].ToString()) + "' and assetsubtype='" + DatabaseSQLite.Sanitize(row["assetsubtype"].ToString()) + "'";

                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, deleteQuery);
            }
        }

        /// <summary>
        /// Expects a query that returns one value, such as a max(). One row gives that value
        /// converted by TConverting.ToDateTime. Zero or several rows, or any exception, give the
        /// default DateTime value, and only the exception case is logged.
        /// </summary>
        public static DateTime GetUpdatedDT(string sql)
        {
            DateTime dt;

            try
            {
                DataTable data = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
                if (data.Rows.Count == 1)
                {
                    dt = TConverting.ToDateTime(data.Rows[0][0].ToString());
                }
                else
                {
                    dt = new DateTime();
                }
            }
            catch (Exception)
            {
                Log.WriteLog("A problem occurred getting the updateddt", ELogType.Error);
                dt = new DateTime();
            }

            return dt;
        }

        public static bool AreAssetsTablesPresent()
        {
            // Both tables must be listed in sqlite_master; the first missing one returns false
            // without checking the other.
            string sql = "SELECT name FROM sqlite_master WHERE type='table' AND name='assettypes'";
            DataTable tbl = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
            if (tbl.Rows.Count == 0)
            {
                return false;
            }

            sql = "SELECT name FROM sqlite_master WHERE type='table' AND name='assettemplates'";
            tbl = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
            if (tbl.Rows.Count == 0)
            {
                return false;
            }

            return true;
        }

        public static bool DoesServerSupportAssets()
        {
            // True when the stored server version is not less than 1.1.4.1145, as judged by
            // TSetupBase.IsFirstServerVersionLessThanSecond.
            return !(TSetupBase.IsFirstServerVersionLessThanSecond(TSetupBase.ConnectServerVersion, new Version(1, 1, 4, 1145), false));
        }

        #endregion Asset Type

        #region SQL helper methods

        private static List<string> GetAssetTypeSQLQueriesFromServerResponse(List<XmlNode> resultsNodes)
        {
            List<string> queries = new List<string>();
            foreach (XmlNode node in resultsNodes)
            {
                queries.Add(GetAssetTypeQuery(node));
            }

            return queries;
        }

        private static string GetAssetTypeQuery(XmlNode node)
        {
            // Chooses INSERT or UPDATE by whether the local table already holds this id. The check
            // runs while statements are built, before any of them execute, so if one response
            // holds an absent id twice, both statements are built as INSERT. Example: id 42
            // missing locally gives INSERT, and present gives UPDATE ... WHERE id = 42.
            int assetTypesID = TConverting.ToInt(XMLFuncs.FindNode("id", node).InnerText);

            DataTable result = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT COUNT(*) FROM assettypes WHERE id = " + assetTypesID.ToString());

            if (TConverting.ToInt(result.Rows[0][0].ToString()) == 0)
            {
                return GetAssetTypeInsertQuery(node);
            }
            else
            {
                return GetAssetTypeUpdateQuery(node);
            }
        }

        /// <summary>
        /// The VALUES order must match the column list: id goes in unquoted as a number, and the
        /// other seven fields are sanitized and wrapped in single quotes.
        /// </summary>
        private static string GetAssetTypeInsertQuery(XmlNode node)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("INSERT INTO assettypes (id, assettype, assetsubtype, make, model, category, subcategory, updateddt) VALUES (");

            XmlNode newNode = XMLFuncs.FindNode("id", node);
            sb.Append(DatabaseSQLite.Sanitize(newNode.InnerText) + ",");

            newNode = XMLFuncs.FindNode("assettype", node);
            sb.Append("\'" + DatabaseSQLite.Sanitize(newNode.InnerText) + "\',");

            newNode = XMLFuncs.FindNode("assetsubtype", node);
            sb.Append("\'" + DatabaseSQLite.Sanitize(newNode.InnerText) + "\',");

            newNode = XMLFuncs.FindNode("make", node);
            sb.Append("\'" + DatabaseSQLite.Sanitize(newNode.InnerText) + "\',");

            newNode = XMLFuncs.FindNode("model", node);
            sb.Append("\'" + DatabaseSQLite.Sanitize(newNode.InnerText) + "\',");

            newNode = XMLFuncs.FindNode("category", node);
            sb.Append("\'" + DatabaseSQLite.Sanitize(newNode.InnerText) + "\',");

            newNode = XMLFuncs.FindNode("subcategory", node);
            sb.Append("\'" + DatabaseSQLite.Sanitize(newNode.InnerText) + "\',");

            newNode = XMLFuncs.FindNode("updateddt", node);
            sb.Append("\'" + DatabaseSQLite.Sanitize(newNode.InnerText) + "\')");

            return sb.ToString();
        }

        /// <summary>
        /// Overwrites all seven non-key columns with the row's values and finds the row by the
        /// unquoted id appended last.
        /// </summary>
        private static string GetAssetTypeUpdateQuery(XmlNode node)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("UPDATE assettypes SET ");

            XmlNode newNode = XMLFuncs.FindNode("assettype", node);
            sb.Append("assettype = \'" + DatabaseSQLite.Sanitize(newNode.InnerText) + "\',");

            newNode = XMLFuncs.FindNode("assetsubtype", node);
            sb.Append("assetsubtype = \'" + DatabaseSQLite.Sanitize(newNode.InnerText) + "\',");

            newNode = XMLFuncs.FindNode("make", node);
            sb.Append("make = \'" + DatabaseSQLite.Sanitize(newNode.InnerText) + "\',");

            newNode = XMLFuncs.FindNode("model", node);
            sb.Append("model = \'" + DatabaseSQLite.Sanitize(newNode.InnerText) + "\',");

            newNode = XMLFuncs.FindNode("category", node);
            sb.Append("category = \'" + DatabaseSQLite.Sanitize(newNode.InnerText) + "\',");

            newNode = XMLFuncs.FindNode("subcategory", node);
            sb.Append("subcategory = \'" + DatabaseSQLite.Sanitize(newNode.InnerText) + "\',");

            newNode = XMLFuncs.FindNode("updateddt", node);
            sb.Append("updateddt = \'" + DatabaseSQLite.Sanitize(newNode.InnerText) + "\'");

            sb.Append(" WHERE id = ");

            newNode = XMLFuncs.FindNode("id", node);
            sb.Append(DatabaseSQLite.Sanitize(newNode.InnerText));

            return sb.ToString();
        }

        #endregion SQL helper methods

        #region Templates

        public static void UpdateTemplateFromServer(ConnectMessage cmResponse)
        {
            try
            {
                // The stored template name comes from the command list Reference, not from the
                // template XML.
                string templateName = cmResponse.CHeader.CCommandList.Reference;

                XmlElement templateElement = cmResponse.CData.XMLData;
                XmlNode templateNode = XMLFuncs.FindNodeNonRecursive("template", templateElement);

                XmlNode assetTypeNode = XMLFuncs.FindNodeNonRecursive("assettype", templateNode);

                string assetType = assetTypeNode.InnerText;

                XmlNode assetSubTypeNode = XMLFuncs.FindNodeNonRecursive("assetsubtype", templateNode);
                string assetSubType = assetSubTypeNode.InnerText;

                // assettype and assetsubtype are read first and then removed from the template
                // node before OuterXml is taken. This way they are stored only in their own
                // columns and not in the xml column; taking OuterXml before the removals would
                // keep them in it.
                assetTypeNode.ParentNode.RemoveChild(assetTypeNode);
                assetSubTypeNode.ParentNode.RemoveChild(assetSubTypeNode);

                string templateXML = templateNode.OuterXml;

                // The active value stays in the stored XML and is also copied to the active
                // column, which GetAssetTemplatesNames and RemoveInactiveAssetTypes filter on.
                string active = XMLFuncs.FindNodeNonRecursive("active", templateNode).InnerText;

                if (DoesAssetsTemplateExist(templateName))
                {
                    UpdateExistingTemplate(templateName, assetType, assetSubType, active, templateXML);
                }
                else
                {
                    InsertNewTemplate(templateName, assetType, assetSubType, active, templateXML);
                }

                // Clears the mandatory-field cache only after the row is written, so the next
                // IsItemValid rebuilds from the new XML. An exception earlier skips this step and
                // sends the alert below.
                ResetMandatoryFields();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6257, "A problem occurred running UpdateTemplateFromServer", ex, ELogLevel.Error);
            }
        }

        /// <summary>
        /// Writes a new row with every value sanitized and quoted; it is called only when
        /// DoesAssetsTemplateExist found no row with this name.
        /// </summary>
        private static void InsertNewTemplate(string templateName, string assetType, string assetSubType, string active, string templateXML)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("INSERT INTO assettemplates (template,assettype,assetsubtype,xml,active) VALUES (");
            sb.Append("\'" + DatabaseSQLite.Sanitize(templateName) + "\',");
            sb.Append("\'" + DatabaseSQLite.Sanitize(assetType) + "\',");
            sb.Append("\'" + DatabaseSQLite.Sanitize(assetSubType) + "\',");
            sb.Append("\'" + DatabaseSQLite.Sanitize(templateXML) + "\',");
            sb.Append("\'" + DatabaseSQLite.Sanitize(active) + "\');");

            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sb.ToString());
        }

        /// <summary>
        /// Replaces type, subtype, XML and active flag in every row whose template column equals
        /// the name, and leaves the name itself unchanged.
        /// </summary>
        private static void UpdateExistingTemplate(string templateName, string assetType, string assetSubType, string active, string templateXML)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("UPDATE assettemplates SET ");
            sb.Append("assettype = \'" + DatabaseSQLite.Sanitize(assetType) + "\',");
            sb.Append("assetsubtype = \'" + DatabaseSQLite.Sanitize(assetSubType) + "\',");
            sb.Append("xml = \'" + DatabaseSQLite.Sanitize(templateXML) + "\',");
            sb.Append("active = \'" + DatabaseSQLite.Sanitize(active) + "\' ");
            sb.Append("WHERE template = \'" + DatabaseSQLite.Sanitize(templateName) + "\'");

            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sb.ToString());
        }

        private static bool DoesAssetsTemplateExist(string templateName)
        {
            string sql = "SELECT COUNT(*) FROM assettemplates WHERE template = \'" + DatabaseSQLite.Sanitize(templateName) + "\'";

            // Any count above zero means the template exists, so a name stored more than once
            // still goes to UpdateExistingTemplate.
            return (DatabaseSQLite.ExecuteScalarInt(TSetupBase.Database.SystemDatabase.ConnectionString, sql) > 0);
        }

        #endregion Templates
    }
}
