/*
 * Describes one template query and runs it. LoadFromXML fills the name, SQL, run time, trigger
 * control, database type and run flags from child elements. Run checks that the company databases
 * are downloaded, substitutes <name> and [name] parameters into the SQL, and executes it either on
 * the local SQLite database or, for a GUI click, on the server with a short blocking timeout.
 * ProcessQuery and its helpers are static, so other code can substitute parameters, including the
 * job id, without a query object. GetTableName pulls the table name that follows FROM.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Data;

using Aldator.Common;
using Aldator.Common.Exceptions;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;
using static Aldator.Connect.Common.TDatabasesBase;
using Aldator.Connect.JobLibrary.JobData;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    public class TemplateQuery
    {
        /// <summary>
        /// Delegate shape for handlers that receive a query's result table together with the query
        /// that produced it.
        /// </summary>
        public delegate void QueryTriggered(DataTable aQueryResult, TemplateQuery aTriggeredQuery);

        #region Local Variables
        private string m_QueryName = "";
        private string m_QuerySQL = "";
        private string m_TriggerControl = "";
        private string m_DbType = "";
        private string m_IdField = "";
        private string m_DespatcherRun = "";
        #endregion

        /// <summary>
        /// Both run flags start false, so Run never executes a query that has no "handheldrun"
        /// element.
        /// </summary>
        public TemplateQuery ()
        {
            HandHeldRun         = false;
            RemoteRun           = false;
        }

        public String QueryName
        {
            get { return m_QueryName; }
            set { m_QueryName = value; }
        }

        public String QuerySQL
        {
            get { return m_QuerySQL; }
            set { m_QuerySQL = value; }
        }

        public String TriggerControl
        {
            get { return m_TriggerControl; }
            set { m_TriggerControl = value; }
        }

        public String DbType
        {
            get { return m_DbType; }
            set { m_DbType = value; }
        }

        public TemplateQueryRunTime RunTime { get; set; }

        public String IDField
        {
            get { return m_IdField; }
            set { m_IdField = value; }
        }

        public String DespatcherRun
        {
            get { return m_DespatcherRun; }
            set { m_DespatcherRun = value; }
        }

        public bool HandHeldRun
        { get; set; }

        public bool RemoteRun
        { get; set; }

        public void LoadFromXML( XmlNode eQuery)
        {
            // Enumerating an XmlNode visits its child nodes; unknown children, including comments,
            // are ignored.
            foreach (XmlNode eXML in eQuery)
            {
                String name = eXML.Name;
                switch (name)
                {
                    case "name":
                        QueryName = eXML.InnerText;
                        break;

                    case "sql":
                        QuerySQL = eXML.InnerText;
                        break;

                    // Only the exact lowercase texts "formload" and "trigger" are accepted;
                    // anything else, such as "FormLoad", throws out of LoadFromXML and leaves the
                    // children after it unread.
                    case "runtime":
                        if (eXML.InnerText == "formload")
                        {
                            RunTime = TemplateQueryRunTime.FormLoad;
                        }
                        else if (eXML.InnerText == "trigger")
                        {
                            RunTime = TemplateQueryRunTime.Trigger;
                        }
                        else
                        {
                            throw new AldatorBaseException(3884, "Unknown 'runtime' type: [" + eXML.InnerText + "] (alert code 2968)");
                        }
                        break;

                    case "despatcherrun":
                        DespatcherRun = eXML.InnerText;
                        break;

                    case "handheldrun":
                        // The check is case-insensitive: "Y" or "y" turns handheld running on, and
                        // any other text, including "yes", turns it off.
                        HandHeldRun = (eXML.InnerText.ToLower() == ("y")) ? true : false;
                        break;

                    case "triggercontrol":
                        TriggerControl = eXML.InnerText;
                        break;

                    case "dbtype":
                        DbType = eXML.InnerText;
                        break;

                    case "idfield":
                        IDField = eXML.InnerText;
                        break;
                    case "itemtrigger":
                        // The "itemtrigger" element sets RemoteRun, which decides in Run whether
                        // the SQL goes to the server instead of SQLite.
                        RemoteRun = (eXML.InnerText.ToLower() == "y") ? true : false;
                        break;
                    default:
                        break;
                }
            }
        }

        public override string ToString()
        {
            return "TemplateQuery: " + QueryName;
        }

        /// <summary>
        /// Returns null when the company databases are not ready, and an empty table when nothing
        /// runs, that is when HandHeldRun is false or a remote query was not started by a GUI
        /// click. Any exception, such as a parameter missing from extraInfo, is caught and alerted,
        /// and the table built so far is returned.
        /// </summary>
        public DataTable Run(Dictionary<string, string> extraInfo, bool wasQueryFromGUIClick)
        {
            DataTable aResults = new DataTable();
            try
            {
                if (AreAllCompanyDBsValid() == false)
                {
                    return null;
                }

                if (HandHeldRun == true)
                {
                    #region Query for Handheld
                    string aSQL = QuerySQL.Trim();
                    // Parameters are substituted before either branch, so local and remote runs
                    // see the same SQL.
                    aSQL = ProcessQuery(aSQL, extraInfo);

                    if (RemoteRun == false)
                    {
                        Log.WriteLog("Query [" + QueryName + "] run locally", ELogType.FormBuilder);
                        // A special query is tried first; when it returns null, the SQL runs
                        // against the connection string chosen by DbType.
                        aResults = DatabaseSQLite.ExecuteSpecialQuery(aSQL);
                        if (null == aResults)
                        {
                            aResults = DatabaseSQLite.ExecuteQuery(DatabaseSQLite.DBConnString(DbType), aSQL);
                        }
                    }
                    else
                    {
                        if (wasQueryFromGUIClick == true)
                        {
                            // Our query is a remote query so lets effectively block until we get an answer back
                            int aOriginal = BaseHttpFuncs.PostMan.TimeOut;
                            Log.WriteLog("Query [" + QueryName + "] run remotely", ELogType.FormBuilder);
                            // The shared PostMan timeout is lowered to 10 seconds only for this
                            // send and restored in the finally block, so a send that throws does
                            // not leave the timeout changed for other messages.
                            BaseHttpFuncs.PostMan.TimeOut = 10;    // seconds
                            ConnectMessage aMessage = DBQuery.CreateDataOperationMessage(aSQL, DbType, "Template Query");
                            ConnectMessage aResponseMessage = null;
                            ServerResponseData aServerResponse;
                            try
                            {
                                aServerResponse = BaseHttpFuncs.SendConnectDocumentNow(aMessage);
                            }
                            finally
                            {
                                BaseHttpFuncs.PostMan.TimeOut = aOriginal;
                            }

                            // Reached only when the send returned; a send that throws skips to the
                            // outer catch.
                            aResponseMessage = aServerResponse.GetConnectReplyMatchingSentCommandList();

                            // On failure a message box is shown and the error is logged, and
                            // aResults stays the empty table created at the start.
                            if (aServerResponse.WasMessageSentSuccessfully() == false)
                            {
                                MessageBox.Show("This form needs information from the server to be populated. When the server was asked for the data a "
                                    + aServerResponse.GetProblemDescription() + " error occurred.",
                                    "Unable to populate form");

                                Log.WriteLog("Unable to run remote query " + QueryName + " due to " + aServerResponse.GetProblemDescription() + " error", ELogType.Error);
                            }
                            else
                            {
                                #region Convert to DataTable
                                aResults = DBQuery.ConvertServerResponseToDataTable(aResponseMessage);
                                #endregion
                            }
                        }
                    }
                    #endregion
                }
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(5499, "A problem occurred running the template query [" + QueryName + "]", e, EAlertLocation.FormBuilder);
            }

            return aResults;
        }//Run

        /// <summary>
        /// If the tProvJobDone database has not already been successfully downloaded,
        /// then this function must return false.  If it has been downloaded then the
        /// function must double check that the other databases can be downloaded at 
        /// this point in time (network speed is not a factor, but networkreachability
        /// is).
        /// </summary>
        /// <returns></returns>
        private bool AreAllCompanyDBsValid()
        {
            // Both checks must pass: HaveCompanyDBsBeenDownloadedAfterSysdirReset must return
            // true, and GetNotDownloadedCompanyDatabases must list none. A null list counts as not
            // valid; for example, two missing databases log "2 company databases are missing" and
            // return false.
            if (TCompanyDatabases.HaveCompanyDBsBeenDownloadedAfterSysdirReset() == false)
            {
                Log.WriteLog("Company db file ids not present (Template Query)", ELogType.Template);
                return false;
            }

            TCompanyDatabases.TCompanyDatatableDescriptionList aCompanyDatatableList = TCompanyDatabases.GetNotDownloadedCompanyDatabases();
            if (aCompanyDatatableList == null)
                return false;
            else if (aCompanyDatatableList.Count > 0)
            {
                Log.WriteLog(aCompanyDatatableList.Count.ToString() + " company databases are missing (Template Query)", ELogType.Template);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Collects &lt;name&gt; parameters, then [name] ones, and replaces each in the SQL; aJob
        /// is needed only for the "jobid" parameter.
        /// </summary>
        public static String ProcessQuery(String aSQL, Dictionary<String, String> extraInfo, Job aJob = null)
        {
            List<string> lParams = GetParams(aSQL, '<', '>');
            lParams.AddRange(GetParams(aSQL, '[', ']'));

            aSQL = ProcessTemplateQueryParameters(aSQL, extraInfo, lParams, aJob);

            return aSQL;
        }

        /// <summary>
        /// Returns each bracketed name that is not empty and has no space in it, so "[a b]" and a
        /// comparison such as "a &lt; 5" or "a &lt;&gt; b" are skipped. It stops at the first opening
        /// bracket that has no closing bracket.
        /// </summary>
        private static List<string> GetParams(string aSQL, char startChar, char endChar)
        {
            List<string> lParams = new List<string>();
            string tSQL = aSQL;
            while (tSQL != "")
            {
                int aStart = tSQL.IndexOf(startChar);
                if (aStart > -1)
                {
                    // Cutting at the opening bracket puts it at index 0, so the name runs from
                    // index 1 to just before aEnd. For example, "id = <jobid> and" becomes
                    // "<jobid> and", aEnd is 6 and the name is "jobid".
                    tSQL = tSQL.Substring(aStart);
                    int aEnd = tSQL.IndexOf(endChar);
                    if (aEnd < 0)
                    {
                        break;
                    }

                    string aParamName = tSQL.Substring(1, aEnd - 1);
                    // if ok parameter make sure we know what it is
                    if (aParamName != "" && !aParamName.Contains(" "))
                    {
                        lParams.Add(aParamName);
                    }

                    // The search carries on from the closing bracket, or, after text with a space
                    // in it (a comparison), from just after the opening one, so a name inside that
                    // text is still found. When the start and end characters differ this cannot
                    // match the same pair again.
                    tSQL = tSQL.Substring(aParamName.Contains(" ") ? 1 : aEnd);
                }
                else
                {
                    break;
                }
            }
            return lParams;
        }

        /// <summary>
        /// Each name's value comes from GetSpecialTemplateQueryParameter when that returns a
        /// non-empty string, and otherwise from extraInfo, where a missing key throws
        /// KeyNotFoundException. Values pass through DatabaseSQLite.Sanitize before they are
        /// inserted.
        /// </summary>
        private static string ProcessTemplateQueryParameters(string aSQL, Dictionary<String, String> extraInfo, IEnumerable<string> lParams, Job aJob)
        {
            string tKey;
            foreach (string aParameter in lParams)
            {
                #region Replace parameter values
                String aValue = "";

                String aSpecialValue = GetSpecialTemplateQueryParameter(aParameter, aJob);

                if (!String.IsNullOrEmpty(aSpecialValue))
                {
                    aValue = aSpecialValue;
                }  else
                {
                    aValue = extraInfo[aParameter];
                }
                
                // The angle form is tried first, and the square form only when no angle form is
                // left. A name written both ways is listed twice, so the first pass replaces <x>
                // and the second, finding no <x>, replaces [x]. Replace changes every occurrence
                // at once.
                tKey = "<" + aParameter + ">";
                if (aSQL.Contains(tKey))
                {
                    aSQL = aSQL.Replace(tKey, DatabaseSQLite.Sanitize(aValue));
                }
                else
                {
                    tKey = "[" + aParameter + "]";
                    if (aSQL.Contains(tKey))
                    {
                        aSQL = aSQL.Replace(tKey, DatabaseSQLite.Sanitize(aValue));
                    }
                }

                #endregion
            }
            return aSQL;
        }

        private static string GetSpecialTemplateQueryParameter(string aParameter, Job aJob)
        {
            switch (aParameter)
            {
                // With no job this returns an empty string, which the caller treats as not
                // special, so "jobid" is then read from extraInfo.
                case "jobid":
                    if (aJob != null)
                    {
                        return aJob.JobID.ToString();
                    }
                    return "";
                case "userid":
                    return TSetupBase.User.UserID;
                default:
                    break;
            }

            // null indicates it is not a "special" case.
            return null;
        }

        /// <summary>
        /// Returns the first word after " from ", where tabs and line breaks count as spaces.
        /// With no " from " IndexOf returns -1, so the
        /// substring begins at index 5 of the SQL.
        /// </summary>
        public String GetTableName()
        {
            #region Look for "FROM" in the sql
            // Line breaks and tabs become spaces so that " from " is found across lines. For
            // example, "select a\nfrom jobs\twhere x" gives "jobs", keeping the SQL's original
            // case, since ToLower is used only for the search.
            String aSQL = QuerySQL.Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ');
            int aPosOfFrom = aSQL.ToLower().IndexOf(" from ");
            String aTable = aSQL.Substring(aPosOfFrom + 6).Trim();

            aPosOfFrom = aTable.IndexOf(" ");

            if (aPosOfFrom != -1)
            {
                aTable = aTable.Substring(0, aPosOfFrom);
            }
            #endregion
            return aTable;
        }
    }// TemplateQuery
}
