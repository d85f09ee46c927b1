using System;
using System.Collections.Generic;
using System.Data;
using Aldator.Common;
using Aldator.Connect.Common.ServerCommunication;

namespace Aldator.Connect.Common.UserMessages
{
    /// <summary>
    /// A message another user sent, as held in the messages table of the system database (one row
    /// per message, keyed by the server's message id).
    /// </summary>
    public class ReceivedMessage
    {
        /// <summary>
        /// The server's id of the message (the id column).
        /// </summary>
        public int MessageID { get; set; }
        public EMessageType MessageType { get; set; } = EMessageType.ReceivedNew;
        public string EnteredByID { get; set; } = "";
        public string EnteredByName { get; set; } = "";
        public DateTime EnteredDT { get; set; }
        public string MessageText { get; set; } = "";
        public int JobID { get; set; }
        public bool ResponseRequired { get; set; }
        public bool ReadReceipt { get; set; }

        /// <summary>
        /// Columns id, messagetype (an EMessageType name), userid, username, entereddt,
        /// messagetext, jobid, responserequired and readreceipt (Y/N).
        /// </summary>
        public void LoadFromDataRow(DataRow aRow)
        {
            MessageID = DatabaseSQLite.LoadIntegerFromField(aRow, "id");
            MessageType = (EMessageType)TConverting.EnumParse(DatabaseSQLite.LoadStringFromField(aRow, "messagetype"), EMessageType.ReceivedNew, 7077);
            EnteredByID = DatabaseSQLite.LoadStringFromField(aRow, "userid");
            EnteredByName = DatabaseSQLite.LoadStringFromField(aRow, "username");
            EnteredDT = DatabaseSQLite.LoadDateTimeFromField(aRow, "entereddt");
            MessageText = DatabaseSQLite.LoadStringFromField(aRow, "messagetext");
            JobID = DatabaseSQLite.LoadIntegerFromField(aRow, "jobid");
            ResponseRequired = DatabaseSQLite.LoadBoolFromField(aRow, "responserequired", false);
            ReadReceipt = DatabaseSQLite.LoadBoolFromField(aRow, "readreceipt", false);
        }

        /// <summary>
        /// Marks a new message read and, when the sender asked for one, queues the read receipt
        /// (MESSAGE|READ, reference = the message id); a receipt is sent once.
        /// </summary>
        public void DoReadMessage()
        {
            try
            {
                if (MessageType == EMessageType.ReceivedNew)
                {
                    MessageType = EMessageType.ReceivedRead;
                    DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
                        "UPDATE messages SET messagetype = @messagetype WHERE id = @id",
                        new Dictionary<string, object> { { "@messagetype", MessageType.ToString() }, { "@id", MessageID } });
                }

                if (ReadReceipt)
                {
                    ReadReceipt = false;
                    DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
                        "UPDATE messages SET readreceipt = 'N' WHERE id = @id",
                        new Dictionary<string, object> { { "@id", MessageID } });
                    BaseHttpFuncs.SendConnectDocument("MESSAGE", "READ", "", "", MessageID.ToString(), JobID.ToString(),
                        "Read receipt for message " + MessageID.ToString(), SendPortMode.Normal);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(7078, "A problem occurred marking message [" + MessageID.ToString() + "] as read", ex);
            }
        }

        /// <summary>
        /// Records that the user has been asked for the required reply, so the message does not
        /// ask again.
        /// </summary>
        public void DatabaseReplyPrompted()
        {
            try
            {
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
                    "UPDATE messages SET responserequired = 'N' WHERE id = @id",
                    new Dictionary<string, object> { { "@id", MessageID } });
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(7079, "A problem occurred recording the reply prompt of message [" + MessageID.ToString() + "]", ex);
            }
        }

        public void DeleteMessageFromDatabase()
        {
            try
            {
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
                    "DELETE FROM messages WHERE id = @id",
                    new Dictionary<string, object> { { "@id", MessageID } });
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(7080, "A problem occurred deleting message [" + MessageID.ToString() + "]", ex);
            }
        }
    }
}
