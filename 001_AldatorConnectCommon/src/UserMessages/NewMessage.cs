using System;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common.ServerCommunication;

namespace Aldator.Connect.Common.UserMessages
{
    /// <summary>
    /// A message the user writes to another user, queued for the server as MESSAGE|NEW with the
    /// description "Sending message to &lt;To&gt;", which SendMessage looks for in the queue.
    /// </summary>
    public class NewMessage
    {
        public string To { get; set; } = "";
        public DateTime EnteredDT { get; set; }
        public string MessageText { get; set; } = "";
        public int JobID { get; set; }
        public bool ResponseRequired { get; set; }
        public bool ReadReceipt { get; set; }
        public bool IsHighPriority { get; set; }

        /// <summary>
        /// Queues the message; with aSynchronise the sync runs at once to send it.
        /// </summary>
        public void SendToServer(bool aSynchronise)
        {
            BaseHttpFuncs.SendConnectDocument(CreateMessage(), GetDescription(), SendPortMode.Normal);
            Log.WriteLog(GetDescription() + " queued", ELogType.Info);
            if (aSynchronise)
            {
                BaseHttpFuncs.SynchronizeWithServer();
            }
        }

        protected virtual string GetCommand()
        {
            return "NEW";
        }

        protected virtual string GetDescription()
        {
            return "Sending message to " + To;
        }

        /// <summary>
        /// &lt;data&gt;&lt;message&gt; with to, jobid, entereddt, text and the Y/N flags.
        /// </summary>
        protected virtual XmlElement WriteMessageXML(XmlDocument aDoc, XmlNode aParent)
        {
            XmlElement xMessage = XMLFuncs.AddNode(aParent, aDoc, "message");
            XMLFuncs.WriteNode(aDoc, xMessage, "to", To);
            XMLFuncs.WriteNode(aDoc, xMessage, "jobid", JobID.ToString());
            XMLFuncs.WriteNode(aDoc, xMessage, "entereddt", EnteredDT.ToString("yyyy-MM-ddTHH:mm:ss"));
            XMLFuncs.WriteNode(aDoc, xMessage, "text", MessageText);
            XMLFuncs.WriteNode(aDoc, xMessage, "responserequired", ResponseRequired ? "Y" : "N");
            XMLFuncs.WriteNode(aDoc, xMessage, "readreceipt", ReadReceipt ? "Y" : "N");
            XMLFuncs.WriteNode(aDoc, xMessage, "highpriority", IsHighPriority ? "Y" : "N");
            return xMessage;
        }

        private ConnectMessage CreateMessage()
        {
            ConnectMessage message = BaseHttpFuncs.CreateConnectMessage("MESSAGE", GetCommand(), "", "", "", JobID.ToString());
            XmlDocument doc = new XmlDocument();
            XmlElement xData = doc.CreateElement("data");
            WriteMessageXML(doc, xData);
            message.CData.XMLData = xData;
            return message;
        }
    }
}
