using System.Xml;
using Aldator.Common;

namespace Aldator.Connect.Common.UserMessages
{
    /// <summary>
    /// The user's answer to a received message, queued as MESSAGE|REPLY with the description
    /// "Sending reply to &lt;To&gt;" and sent by a sync at once.
    /// </summary>
    public class ReplyMessage : NewMessage
    {
        /// <summary>
        /// The server's id of the message answered.
        /// </summary>
        public int ReplyToMessageID { get; set; }

        public void SendToServer()
        {
            SendToServer(true);
        }

        protected override string GetCommand()
        {
            return "REPLY";
        }

        protected override string GetDescription()
        {
            return "Sending reply to " + To;
        }

        protected override XmlElement WriteMessageXML(XmlDocument aDoc, XmlNode aParent)
        {
            XmlElement xMessage = base.WriteMessageXML(aDoc, aParent);
            XMLFuncs.WriteNode(aDoc, xMessage, "replyto", ReplyToMessageID.ToString());
            return xMessage;
        }
    }
}
