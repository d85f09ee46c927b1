/*
 * Reads the received messages held in the messages table of the system database and stores the
 * ones the server sends. OpenAllMessages queries the table and hands the result to
 * OpenMessagesFromDataTable, which builds one ReceivedMessage per row through its LoadFromDataRow.
 * SaveMessagesFromXML goes the other way: it writes each message element of a server reply as a
 * new row, leaving any row whose id is already there untouched.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using Aldator.Common;

namespace Aldator.Connect.Common.UserMessages
{
    /// <summary>
    /// Reads the received messages from the messages table, newest first, and stores the ones the
    /// server sends (MESSAGE|RECEIVED).
    /// </summary>
    public static class ReceivedMessageList
    {
        public static List<ReceivedMessage> OpenAllMessages()
        {
            // The list keeps the query's row order, so sorting by entereddt DESC puts the newest
            // message first.
            return OpenMessagesFromDataTable(DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
                "SELECT * FROM messages ORDER BY entereddt DESC"));
        }

        public static List<ReceivedMessage> OpenMessagesFromDataTable(DataTable aTable)
        {
            // An empty table gives an empty list, not null.
            List<ReceivedMessage> messages = new List<ReceivedMessage>();
            foreach (DataRow row in aTable.Rows)
            {
                ReceivedMessage message = new ReceivedMessage();
                message.LoadFromDataRow(row);
                messages.Add(message);
            }
            return messages;
        }

        /// <summary>
        /// aData is the data of a MESSAGE|RECEIVED reply: &lt;messages&gt;&lt;message&gt; with id, from,
        /// fromname, entereddt, text, jobid, responserequired and readreceipt. Each is stored as
        /// a new (unread) message; one already held is left as it is.
        /// </summary>
        public static void SaveMessagesFromXML(XmlNode aData)
        {
            // Each message element is stored on its own. A failure is alerted inside the loop, so
            // one bad element does not stop the rest from being saved.
            foreach (XmlNode xMessage in XMLFuncs.FindNodes("message", aData))
            {
                try
                {
                    // A missing id node reads as "0", so two messages without an id both get id 0
                    // and only the first is stored.
                    int id = TConverting.ToInt(XMLFuncs.ReadSingleNodeValue(xMessage, "id", "0"));
                    // INSERT ... SELECT ... WHERE NOT EXISTS turns the insert into a no-op when
                    // the id is already held. A message the server sends again therefore keeps its
                    // current messagetype and flags, and a message already read does not return to
                    // ReceivedNew. The flags are written as 'Y'/'N', the same form the
                    // ReceivedMessage updates use.
                    DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
                        "INSERT INTO messages (id, messagetype, userid, username, entereddt, messagetext, jobid, responserequired, readreceipt) " +
                        "SELECT @id, @messagetype, @userid, @username, @entereddt, @messagetext, @jobid, @responserequired, @readreceipt " +
                        "WHERE NOT EXISTS (SELECT 1 FROM messages WHERE id = @id)",
                        new Dictionary<string, object>
                        {
                            { "@id", id },
                            { "@messagetype", EMessageType.ReceivedNew.ToString() },
                            { "@userid", XMLFuncs.ReadSingleNodeValue(xMessage, "from", "") },
                            { "@username", XMLFuncs.ReadSingleNodeValue(xMessage, "fromname", "") },
                            { "@entereddt", DatabaseSQLite.Sanitize(TConverting.ToDateTime(XMLFuncs.ReadSingleNodeValue(xMessage, "entereddt", ""))) },
                            { "@messagetext", XMLFuncs.ReadSingleNodeValue(xMessage, "text", "") },
                            { "@jobid", TConverting.ToInt(XMLFuncs.ReadSingleNodeValue(xMessage, "jobid", "0")) },
                            { "@responserequired", TConverting.ToBoolean(XMLFuncs.ReadSingleNodeValue(xMessage, "responserequired", "N"), false) ? "Y" : "N" },
                            { "@readreceipt", TConverting.ToBoolean(XMLFuncs.ReadSingleNodeValue(xMessage, "readreceipt", "N"), false) ? "Y" : "N" }
                        });
                }
                catch (Exception ex)
                {
                    // This is reported per message, and the loop goes on with the next one.
                    AlertHandler.SendAlert(7081, "A problem occurred saving a received message", ex);
                }
            }
        }
    }
}
