/*
 * Decides where task settings come from for the current contract: either a local SQLite contracts
 * table synchronised from the server, or the handheld Settings. A singleton, created on first use,
 * checks once whether the table exists. SetContract then records whether the current contract has
 * a row there, and GetSettingValue reads from the table or falls back to Settings accordingly, so
 * SetContract must be called before settings are read. Static methods pull contract rows from the
 * server or from an XML node and turn each row into an INSERT or UPDATE run as one bulk batch. A
 * per-template cache records which job templates carry a tasklist on one of their pages.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.JobLibrary.JobData;

namespace Aldator.Connect.JobLibrary.TemplateComponents
{
    public class TasksSupport
    {
        private const string TABLE_NAME = "contracts";
        /// <summary>
        /// For servers below this version the contracts table is treated as unsupported, and
        /// UpdateContracts() skips the download.
        /// </summary>
        public static System.Version CONTRACTS_TABLE_MIN_SERVER_VERSION = new System.Version(1, 1, 4, 1072);

        private static TasksSupport instance;
        /// <summary>
        /// Set once in the constructor and not rechecked by this instance.
        /// </summary>
        private Boolean m_isTablePresent;
        /// <summary>
        /// True only when the table exists, ForceUseHandheldSettings is off and the current
        /// contract has a row; it keeps its default false if the table is missing.
        /// </summary>
        private Boolean m_useTable;
        private string m_contract;
        /// <summary>
        /// Static cache from template name to whether that template has a tasklist; nothing here
        /// removes entries, so each name is only looked up in the database once.
        /// </summary>
        private static Dictionary<string, bool> m_whichTemplatesSupportTasks;

        #region instantiation
        private TasksSupport()
        {
            m_isTablePresent = IsTasksTablePresent();
        }

        /// <summary>
        /// This method should be called before pricing a job or working out if a task is eligible. 
        /// </summary>
        /// <param name="contract"></param>
        public void SetContract(string contract)
        {
            // Repeating the same contract skips the database lookups; since m_contract starts
            // null, a first call with null does nothing.
            if (contract == m_contract)
            {
                return;
            }

            m_contract = contract;

            // When the table is absent, m_useTable is left untouched and so stays false from
            // construction.
            if (m_isTablePresent)
            {
                // ForceUseHandheldSettings overrides the table even when the contract has a row in
                // it.
                bool forceUseHandheldSettings = Settings.GetSettings("SetContract").GetSettingValueBoolean("ForceUseHandheldSettings", false);

                if (!forceUseHandheldSettings)
                {
                    m_useTable = IsContractPresentInTasksTable();
                }
                else
                {
                    m_useTable = false;
                }
            }
        }


        /// <summary>
        /// The constructor queries sqlite_master, so the first access to Instance touches the
        /// system database.
        /// </summary>
        public static TasksSupport Instance 
        {
            get
            {
                if (instance == null)
                {
                    instance = new TasksSupport();
                }
                return instance;
            }
        }

        /// <summary>
        /// Looks for the table name in sqlite_master. A query error is reported as alert 5534 and
        /// treated as no table, and the outcome is logged in the finally block either way.
        /// </summary>
        private bool IsTasksTablePresent()
        {
            bool tasksSupport = false;
            try
            {                
                string query = "SELECT name FROM sqlite_master WHERE type='table' AND name='"+TABLE_NAME+"'";                
                DataTable tableNamesResult = DatabaseSQLite.ExecuteQuery(Aldator.Connect.Common.TSetupBase.Database.SystemDatabase.ConnectionString, query, false, ELogLevel.elogDEBUG);
                if (tableNamesResult.Rows.Count == 0)
                {
                    tasksSupport = false;
                }
                else
                {
                    tasksSupport = true;
                }
            }
            catch (Exception ex)
            {               
                AlertHandler.SendAlert(5534, "A problem occurred determining if the tasks contracts table exists", ex, ELogType.elogALDATOR);
            }
            finally
            {
                Log.WriteLog("Checking whether the tasks contracts table exists returned [" + tasksSupport.ToString() + "]", ELogType.elogDEBUG);
            }

            return tasksSupport;
        }

        /// <summary>
        /// COUNT(*) returns one row, so the Rows.Count == 0 branch only guards an unexpected
        /// result. Any count above zero means present; a failure is alerted as 5535 and read as
        /// absent.
        /// </summary>
        private bool IsContractPresentInTasksTable()
        {
            Boolean contractPresent = false;
            try
            {
                string query = "select count(*) from contracts where contract = '" + DatabaseSQLite.Sanitize(m_contract) + "';";
                DataTable result = DatabaseSQLite.ExecuteQuery(Aldator.Connect.Common.TSetupBase.Database.SystemDatabase.ConnectionString, query, false, ELogLevel.elogDEBUG);
                if (result.Rows.Count == 0)
                {
                    contractPresent = false;
                }
                else
                {
                    contractPresent = TConverting.ToInt(result.Rows[0][0].ToString()) > 0;
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5535, "A problem occurred determining if the contract [" + m_contract + "] was present in the contracts table", ex, ELogType.elogALDATOR);
            }
            finally
            {
                Log.WriteLog("Checking whether the contract [" + m_contract + "] is present in the contracts table returned[" + contractPresent.ToString() + "]", ELogType.elogDEBUG);
            }

            return contractPresent;
        }

        #endregion

        #region Getting and Setting Settings
        /// <summary>
        /// settingName is used as a column name in the contracts table. When the contract uses the
        /// table, a failed query or a missing row switches to handheld Settings with the same
        /// default; otherwise the first column of the first row is returned as text. When
        /// m_useTable is false, Settings is read directly. An unexpected error is alerted as 5536
        /// and returns value as it stood, which starts as aDefault.
        /// </summary>
        public string GetSettingValue(string settingName, string aDefault)
        {
            string value = aDefault;
            try
            {
                bool useHandheld = !m_useTable;
                if (m_useTable)
                {

                    DataTable result = null;
                    try
                    {
                        string query = "select " + DatabaseSQLite.Sanitize(settingName) + " from contracts where contract = '" + DatabaseSQLite.Sanitize(m_contract) + "'";
                        result = DatabaseSQLite.ExecuteQuery(Aldator.Connect.Common.TSetupBase.Database.SystemDatabase.ConnectionString, query, false, ELogLevel.elogDEBUG);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog("A problem occurred getting the setting [" + settingName + "] from the contracts table. Using handheld setting instead."
                            + "Exception message = [" + ex.Message + "]", ELogType.elogDEBUG);
                        useHandheld = true;
                    }

                    if (result == null || result.Rows.Count == 0)
                    {
                        Log.WriteLog("Getting the setting [" + settingName + "] from the contracts table did not return any results. Using handheld setting instead.", ELogType.elogDEBUG);
                        useHandheld = true;

                    }

                    // Guards the row access: result is non-null with at least one row only when
                    // useHandheld is still false here.
                    if (!useHandheld)
                    {
                        value = result.Rows[0][0].ToString();
                        Log.WriteLog("Using database table to get tasks setting [" + settingName + "], value [" + value + "] was returned.", ELogType.elogDEBUG);                       
                    }
                }

                if (useHandheld)
                {
                    value = Settings.GetSettings("GetSettingValue").GetSettingValue(settingName, aDefault);
                    Log.WriteLog("Using handheld settings to get tasks setting [" + settingName + "], value [" + value + "] was returned.", ELogType.elogDEBUG);                                            
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5536, "A problem occurred getting the setting [" + settingName + "] using TasksSupport", ex, ELogType.elogALDATOR);
            }

            return value;
        }

        public double GetSettingValueDouble(string settingName, double aDefault)
        {
            return TConverting.ToDouble(this.GetSettingValue(settingName, aDefault.ToString()), aDefault);
        }

        #endregion

        #region updating the contracts table

        public static bool DoesServerSupportContractsTable()
        {
            // True when the connected server version is not lower than
            // CONTRACTS_TABLE_MIN_SERVER_VERSION, that is 1.1.4.1072 or newer.
            return !TSetupBase.IsFirstServerVersionLessThanSecond(TSetupBase.ConnectServerVersion, TasksSupport.CONTRACTS_TABLE_MIN_SERVER_VERSION, true);
        }

        /// <summary>
        /// Updates the contracts table locally, all the nodes passed in here assumes it is of the form '<row><col_name_1>col val</col_name_1><col_name_2>col val</col_name_2></row>'
        /// </summary>
        /// <param name="node"></param>
        public static void UpdateContracts(XmlNode node)
        {
            // Only the direct results child of node is searched. Each row's existence check runs
            // before any query in the batch executes, so every query is built against the table as
            // it stood at the start. Nothing is executed when no queries were produced.
            var nodeGroup = XMLFuncs.FindNodeNonRecursive("results", node);
            var queries = new List<string>();
            if (nodeGroup != null)
            {
                string query;
                foreach (XmlNode row in XMLFuncs.FindNodes("row", nodeGroup))
                {
                    query = GetSaveToDatabaseQueryFromXml(row);
                    if (query != null)
                    {
                        queries.Add(query);

                    }
                }
            }
            if (queries.Count > 0)
            {
                DatabaseSQLite.ExecuteBulk(Aldator.Connect.Common.TSetupBase.Database.SystemDatabase.ConnectionString, queries, false, ELogLevel.elogDEBUG);
            }
        }

        /// <summary>
        /// Downloads the four contract columns with a data-operation message and stores them. An
        /// older server, a failed send or a reply without rows each end the update with the local
        /// table unchanged; any exception becomes alert 5537.
        /// </summary>
        public static void UpdateContracts()
        {
            try
            {
                if (DoesServerSupportContractsTable())
                {

                    // Get table from server
                    ServerResponseData response = BaseHttpFuncs.SendConnectDocumentNow(DBQuery.CreateDataOperationMessage(@"SELECT contract, variationcontrol, variationlimit, variationlimitadjustment FROM contracts", "connect", "updateContracts"));

                    // Make sure you got a valid response back
                    if (!response.WasMessageSentSuccessfully())
                    {
                        return;
                    }
                    
                    // process response 
                    ConnectMessage message = response.GetConnectReplyMatchingSentCommandList();

                    // Make sure there are contracts in the response.
                    if(!AreThereContractsInServerResponse(message))
                    {
                        return; 
                    }

                    // Save all the contracts
                    List<string> queries = GetQueriesFromServerResponse(message);
                    DatabaseSQLite.ExecuteBulk(Aldator.Connect.Common.TSetupBase.Database.SystemDatabase.ConnectionString, queries, false, ELogLevel.elogDEBUG);

                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5537, "A problem occurred updating the contracts table.", ex, ELogType.elogALDATOR);
            }
        }

        /// <summary>
        /// Calls GetResultsNodes twice, so the reply is scanned twice. Returns false when there is
        /// no XML data, no results node, or no row under it.
        /// </summary>
        private static bool AreThereContractsInServerResponse(ConnectMessage response)
        {
            return GetResultsNodes(response) != null && GetResultsNodes(response).Count > 0;
        }

        /// <summary>
        /// Checks only the top-level children of the XML data, matching "results" without regard to
        /// case, and returns the row nodes of the first match. Returns null when there is no XML
        /// data or no results child.
        /// </summary>
        private static List<XmlNode> GetResultsNodes(ConnectMessage response)
        {
            if (response.CData.XMLData != null)
            {
                foreach (XmlNode node in response.CData.XMLData.ChildNodes)
                {
                    if (node.Name.ToLower() == "results")
                    {
                        return XMLFuncs.FindNodes("row", node);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Rows whose query building failed come back as an empty string and are dropped here. An
        /// error while walking the nodes is alerted as 5538, and the queries gathered so far are
        /// returned.
        /// </summary>
        private static List<string> GetQueriesFromServerResponse(ConnectMessage response)
        {
            List<string> list= new List<string>();

            try
            {
                List<XmlNode> xmlNodes = GetResultsNodes(response);
                if (xmlNodes != null)
                {
                    string query;
                    foreach (XmlNode node in xmlNodes)
                        {
                            query = GetSaveToDatabaseQueryFromXml(node);
                            if (query != "")
                            {
                                list.Add(query);
                            }
                        }
                }
            }
            catch (Exception ex)
            {            
                AlertHandler.SendAlert(5538, "A problem occurred processing the server response to a Contracts update", ex, ELogType.elogALDATOR);
            }
            return list;
        }
                
        /// <summary>
        /// Child names are matched exactly and case-sensitively. Unknown children raise alert 5539
        /// without stopping the row, and missing ones stay empty. For example, a row with contract
        /// C1 and variationlimit 10, when C1 is not yet stored, gives an INSERT with VALUES
        /// ('C1','','10',''). Any failure, including one from DoesContractExistInTable, is alerted
        /// as 5540 and yields an empty string.
        /// </summary>
        private static string GetSaveToDatabaseQueryFromXml(XmlNode row)
        {
            string query = "";
            try
            {
                string contract = "";
                string variationcontrol = "";
                string variationlimit = "";
                string variationlimitadjustment = "";
                
                foreach (XmlNode node in row.ChildNodes)
                {
                    switch (node.Name)
                    {
                        case "contract":
                            contract = node.InnerText;
                            break;
                        case "variationcontrol":
                            variationcontrol = node.InnerText;
                            break;
                        case "variationlimit":
                            variationlimit = node.InnerText;
                            break;
                        case "variationlimitadjustment":
                            variationlimitadjustment = node.InnerText;
                            break;
                        default:
                            AlertHandler.SendAlert(5539, "Unexpected node [" + node.Name + "] in result of dataoperation query for tasks contracts.", ELogType.elogALDATOR);
                            break;
                    }                    
                }

                // Runs one COUNT query per row while the batch is being built.
                if (DoesContractExistInTable(contract))
                {
                    query = GetUpdateQuery(contract, variationcontrol, variationlimit, variationlimitadjustment);
                }
                else
                {
                    query = GetInsertQuery(contract, variationcontrol, variationlimit, variationlimitadjustment);
                }
            }
            catch (Exception ex)
            {           
                AlertHandler.SendAlert(5540, "A problem occurred generating a query for a contract.", ex, ELogType.elogALDATOR);
            }

            return query;
        }

        private static string GetInsertQuery(string contract, string variationcontrol, string variationlimit, string variationlimitadjustment)
        {
            StringBuilder query = new StringBuilder("INSERT into contracts (contract, variationcontrol, variationlimit, variationlimitadjustment) VALUES ('");
                query.Append(DatabaseSQLite.Sanitize(contract)); query.Append("','");
                query.Append(DatabaseSQLite.Sanitize(variationcontrol)); query.Append("','");
                query.Append(DatabaseSQLite.Sanitize(variationlimit)); query.Append("','");
                query.Append(DatabaseSQLite.Sanitize(variationlimitadjustment));
                query.Append("')");

            return query.ToString();
        }

        /// <summary>
        /// The contract is used only as the key in the WHERE clause. All three variation columns
        /// are overwritten, with empty strings where the row lacked them.
        /// </summary>
        private static string GetUpdateQuery(string contract, string variationcontrol, string variationlimit, string variationlimitadjustment)
        {
            StringBuilder query = new StringBuilder("UPDATE contracts SET ");
                query.Append("variationcontrol = '"); query.Append(DatabaseSQLite.Sanitize(variationcontrol)); query.Append("',");
                query.Append("variationlimit = '"); query.Append(DatabaseSQLite.Sanitize(variationlimit)); query.Append("',");
                query.Append("variationlimitadjustment = '"); query.Append(DatabaseSQLite.Sanitize(variationlimitadjustment)); query.Append("'");
                query.Append(" WHERE contract = '"); query.Append(DatabaseSQLite.Sanitize(contract)); query.Append("'");

            return query.ToString();
        }

        /// <summary>
        /// Has no error handling of its own: a query failure propagates to
        /// GetSaveToDatabaseQueryFromXml, which reports it.
        /// </summary>
        private static bool DoesContractExistInTable(string contract)
        {
            string query = "select count(*) from contracts where contract = '" + DatabaseSQLite.Sanitize(contract) + "'";
            return TConverting.ToInt(DatabaseSQLite.ExecuteQuery(Aldator.Connect.Common.TSetupBase.Database.SystemDatabase.ConnectionString, query).Rows[0][0].ToString()) > 0;
        }
        #endregion

        #region checking what templates support tasks

        /// <summary>
        /// Reads the job's jobtype and uses it as the template name. Returns false when the job is
        /// not found or an error occurs, which raises alert 5650.
        /// </summary>
        public static bool AreTasksAvailableForAGivenJob(JobDetails jobDetails)
        {
            bool tasksSupport = false;

            try
            {                
                string query = "SELECT jobtype FROM jobs WHERE id = " + DatabaseSQLite.Sanitize(jobDetails.JobID);
                DataTable result = DatabaseSQLite.ExecuteQuery(Aldator.Connect.Common.TSetupBase.Database.SystemDatabase.ConnectionString, query);
                if (result.Rows.Count == 0)
                {
                    return tasksSupport;
                }

                tasksSupport = DoesTemplateSupportTasks(result.Rows[0][0].ToString());
            }
            catch (Exception ex)
            {                
                AlertHandler.SendAlert(5650, "A problem occurred working out if stock is available for a job", ex);
            }

            return tasksSupport;
        }

        /// <summary>
        /// The first lookup for a name loads and parses the template; later calls return the cached
        /// answer. That answer is false for a template that failed to load or did not exist at the
        /// time of the first lookup.
        /// </summary>
        public static bool DoesTemplateSupportTasks(string templateName)
        {
            Boolean supportsTasks = false;
            
            if (m_whichTemplatesSupportTasks == null)
            {
                m_whichTemplatesSupportTasks = new Dictionary<string, bool>();
            }
            if (m_whichTemplatesSupportTasks.ContainsKey(templateName))
            {
                return m_whichTemplatesSupportTasks[templateName];
            }
            supportsTasks = GetTasksTemplateNode(templateName) != null;

            if (!m_whichTemplatesSupportTasks.ContainsKey(templateName))
            {
                m_whichTemplatesSupportTasks.Add(templateName, supportsTasks);
            }
            return supportsTasks;
        }

        /// <summary>
        /// Looks only at the top-level template element, its pages child and each page's direct
        /// children, and returns the tasklist of the first page that has one. Returns null when the
        /// template is missing, malformed or has no tasklist; errors are alerted as 5819.
        /// </summary>
        public static XmlNode GetTasksTemplateNode(string templateName)
        {
            XmlNode tasksNode = null;
            try
            {          
                string query = "SELECT templatexml from templates WHERE templatename = '" + DatabaseSQLite.Sanitize(templateName) + "'";
                DataTable dataTable = DatabaseSQLite.ExecuteQuery(Aldator.Connect.Common.TSetupBase.Database.SystemDatabase.ConnectionString, query);
                if (dataTable.Rows.Count > 0)
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, external DTDs and entities referenced by the stored XML
                    // are not fetched while parsing.
                    doc.XmlResolver = null;
                    doc.InnerXml = dataTable.Rows[0][0].ToString();
                    XmlNode templateNode = null;
                    // doc.ChildNodes can also hold declarations and comments, so the template
                    // element is found by name, ignoring case.
                    foreach (XmlNode node in doc.ChildNodes)
                    {
                        if (node.Name.ToLower() == "template")
                        {
                            templateNode = node;
                            break;
                        }
                    }
                    if (templateNode != null)
                    {
                        var pagesNodeGroup = XMLFuncs.FindNodeNonRecursive("pages", templateNode);
                        if (pagesNodeGroup != null)
                        {
                            foreach (XmlNode node in pagesNodeGroup.ChildNodes)
                            {                                
                                if (node.Name.ToLower() == "page")
                                {                                    
                                    tasksNode = XMLFuncs.FindNodeNonRecursive("tasklist", node);
                                    if (tasksNode != null)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }                  
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5819, "A problem occurred working out if template [" + templateName + "] supports parts.", ex);
            }

            return tasksNode;
        }

        #endregion

    }
}
