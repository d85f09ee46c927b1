/*
 * Captures the highest queue id in the system database at construction, then returns only the
 * queue rows added after that point, oldest first, either raw or with each row's postdata column
 * parsed as XML. Construct it before the action under test so earlier requests are excluded.
 */
using System.Collections.Generic;
using System.Data;
using System.Xml;
using Aldator.Connect.Common;

namespace Aldator.Tests
{
    /// <summary>
    /// Reads the requests the app queued for the server (system.db queue table) after a mark,
    /// as the sync would send them.
    /// </summary>
    public sealed class QueueReader
    {
        private readonly long m_mark;

        public QueueReader()
        {
            // On an empty queue IFNULL yields 0, so every later row (queueid 1 and up) counts as
            // new.
            m_mark = DatabaseSQLite.ExecuteScalarInt(TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT IFNULL(MAX(queueid), 0) FROM queue");
        }

        public List<DataRow> Rows()
        {
            var rows = new List<DataRow>();
            DataTable table = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
                "SELECT * FROM queue WHERE queueid > " + m_mark + " ORDER BY queueid");
            foreach (DataRow row in table.Rows)
            {
                rows.Add(row);
            }
            return rows;
        }

        public List<XmlDocument> Messages()
        {
            var messages = new List<XmlDocument>();
            foreach (DataRow row in Rows())
            {
                var doc = new XmlDocument();
                doc.LoadXml((string)row["postdata"]);
                messages.Add(doc);
            }
            return messages;
        }
    }
}
