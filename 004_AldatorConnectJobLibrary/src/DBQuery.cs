/*
 * Runs SQL on the server through the Connect message channel and turns the replies into
 * DataTables. CreateDataOperationMessage wraps the SQL, database name and query name in a
 * DATAOPERATION/QUERY message. GetTableFromTheServer sends that message at once and builds a table
 * of string cells from the results/row elements. GetDataOpResultsNodes and
 * ConvertServerResponseToDataTable read replies that have already been received.
 * GetTableFromTheServer catches its own errors and returns whatever table it has built so far.
 */
using System;
using Aldator.Connect.JobLibrary;
using System.Data;
using Aldator.Common;
using System.Xml;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.Common;
using System.Collections.Generic;

namespace Aldator.Connect.JobLibrary
{
    public static class DBQuery
    {
        /// <summary>
        /// This overload discards the send flag, so callers cannot tell a failed send from a query
        /// that returned no rows.
        /// </summary>
        public static DataTable GetTableFromTheServer(string aSQLQuery, string aDataBaseName, string aDescription)
        {
            bool wasMessageSentSuccessfully;
            return GetTableFromTheServer(aSQLQuery, aDataBaseName, aDescription, out wasMessageSentSuccessfully);
        }

        public static DataTable GetTableFromTheServer(string aSQLQuery, string aDataBaseName, string aDescription, out bool wasMessageSentSuccessfully)
        {
            // The flag stays false if an exception is thrown before the send completes.
            wasMessageSentSuccessfully = false;

            DataTable dataTable = new DataTable();

            try
            {
                Log.WriteLog("About to download data from the server using sql:[" + aSQLQuery + "] from database [" + aDataBaseName + "]", ELogType.DATABASE);
                ServerResponseData response = BaseHttpFuncs.SendConnectDocumentNow(DBQuery.CreateDataOperationMessage(aSQLQuery, aDataBaseName, aDescription));

                wasMessageSentSuccessfully = response.WasMessageSentSuccessfully();

                if (wasMessageSentSuccessfully)
                {
                    XmlElement xmlData = response.GetConnectReplyMatchingSentCommandList().CData.XMLData;

                    if (xmlData != null)
                    {
                        XmlNodeList resultsNodes = xmlData.SelectNodes("results/row");

                        if (resultsNodes != null && resultsNodes.Count > 0)
                        {
                            // Columns come from the first row's child names only. A later row with
                            // a child name not in that set makes the dataRow indexer throw, and
                            // the catch then returns the rows added so far. A repeated child name
                            // in the first row likewise throws from Columns.Add.
                            foreach (XmlNode rowNode in (resultsNodes[0]).ChildNodes)
                                dataTable.Columns.Add(rowNode.Name);

                            foreach (XmlNode resultsRow in resultsNodes)
                            {
                                DataRow dataRow = dataTable.NewRow();

                                foreach (XmlNode rowNode in resultsRow.ChildNodes)
                                {
                                    // Cells hold InnerXml as strings, so special characters stay
                                    // escaped, e.g. "&amp;" rather than "&".
                                    dataRow[rowNode.Name] = rowNode.InnerXml;
                                }

                                dataTable.Rows.Add(dataRow);
                            }
                        }
                    }
                }
                else
                {
                    // A failed send is only logged; the caller gets an empty table with no
                    // columns.
                    Log.WriteLog("The DBQuery " + aSQLQuery + " was not run on the server. Failure reason: " +
                            response.GetProblemDescription(), ELogType.DATABASE);
                }
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(4353, "Error during requesting data table from the server", e);
            }

            return dataTable;
        }

        public static List<XmlNode> GetDataOpResultsNodes(ConnectMessage response)
        {
            // Only direct children named results, compared case-insensitively, are examined, and
            // the rows of the first one found are returned. Null comes back when there is no XML
            // data or no results child, so callers must check for null.
            if (response.CData.XMLData != null)
            {
                foreach (XmlNode xmlNode in response.CData.XMLData.ChildNodes)
                {
                    if (xmlNode.Name.ToLower() == "results")
                    {
                        return XMLFuncs.FindNodes("row", xmlNode);
                    }
                }
            }

            return null;
        }

        public static ConnectMessage CreateDataOperationMessage(string aSQL, string aDataBaseName, string aQueryName)
        {
            ConnectMessage message = BaseHttpFuncs.CreateConnectMessage("DATAOPERATION", "QUERY", "", "", "", "");

            XmlDocument doc = new XmlDocument();

            XmlElement dataEl = doc.CreateElement("data");
            XmlElement qEl = doc.CreateElement("query");
            XmlElement schemaEl = doc.CreateElement("schema");
            XmlElement nameEl = doc.CreateElement("name");
            XmlElement sqlEl = doc.CreateElement("sql");
            XmlElement dbEl = doc.CreateElement("dbtype");

            schemaEl.InnerText = "N";
            nameEl.InnerText = aQueryName;

            sqlEl.InnerText = aSQL;
            dbEl.InnerText = aDataBaseName;

            qEl.AppendChild(schemaEl);
            qEl.AppendChild(nameEl);
            qEl.AppendChild(sqlEl);
            qEl.AppendChild(dbEl);
            dataEl.AppendChild(qEl);

            // The payload sent has the shape data/query/(schema, name, sql, dbtype), with the SQL
            // placed as element text.
            message.CData.XMLData = dataEl;

            return message;
        }

        /// <summary>
        /// Unlike GetTableFromTheServer, it reads cells with InnerText, so escaped characters come
        /// out unescaped, and it looks up each column by name with XMLFuncs.FindNode. Columns come
        /// from the first row. For example, rows a=1,b=x and a=2 give columns a and b, and the
        /// second row's b is "".
        /// </summary>
        public static DataTable ConvertServerResponseToDataTable(ConnectMessage serverResponse)
        {
            XmlElement xmlData = serverResponse.CData.XMLData;

            List<XmlNode> rowNodes = XMLFuncs.FindNodes("row", xmlData);
            // No rows give null rather than an empty table, so callers must handle both null and a
            // filled table.
            if (rowNodes.Count == 0)
                return null;

            var results = new DataTable();
            AddColumnsToDataTable(ref results, rowNodes[0]);

            foreach (var r in rowNodes)
            {
                var row = new object[results.Columns.Count];
                for(int i = 0; i < results.Columns.Count; i++)
                {
                    var columnNode = XMLFuncs.FindNode(results.Columns[i].ColumnName, r);

                    row[i] = columnNode == null ? "" : columnNode.InnerText;
                }

                results.Rows.Add(row);
            }

            return results;
        }

        private static void AddColumnsToDataTable(ref DataTable dt, XmlNode aResultsRow)
        {
            // Clears any existing columns, then adds one per child of the given row in document
            // order; a repeated child name makes Columns.Add throw.
            dt.Columns.Clear();
            foreach(XmlNode node in aResultsRow.ChildNodes)
            {
                dt.Columns.Add(node.Name);
            }
        }
    }
}
