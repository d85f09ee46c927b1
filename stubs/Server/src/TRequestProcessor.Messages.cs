// Stand-in for the back-office server's user messages: messages and replies the app sends are
// kept for their recipients, whose devices receive them (a MESSAGE|RECEIVED part) at their
// next synchronise; read receipts go back to the sender. Commands the office leaves in
// messages.xml (<command id to from responserequired>SendLog()</command>) go out as
// MESSAGE|COMMAND parts. A message to `office` or `system` (the server itself, e.g. a job's
// running late) is kept for the office, with its job.
using System;
using System.Collections.Generic;
using System.Xml;

namespace Aldator.ServerStandIn
{
    public partial class TRequestProcessor
    {
        private void RegisterMessages()
        {
            Register("message|new||", MessageNew);
            Register("message|reply||", MessageNew);
            Register("message|read||", MessageRead);
        }

        /// <summary>
        /// MESSAGE|NEW / MESSAGE|REPLY: one stored message per recipient (user ids separated by
        /// commas or semicolons; a reply goes to the sender of the message it answers).
        /// </summary>
        private void MessageNew(TRequestContext aContext)
        {
            XmlNode sent = aContext.Request.Data == null ? null : aContext.Request.Data.SelectSingleNode("message");
            if (sent == null)
            {
                aContext.Reply.NotOK(TRespondCode.COULD_NOT_RECORD_DATA, "No message");
                return;
            }
            string replyTo = Value(sent, "replyto", "");
            List<string> recipients = new List<string>();
            foreach (string to in Value(sent, "to", "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                recipients.Add(to.Trim());
            }
            if (replyTo != "")
            {
                XmlElement original = (XmlElement)m_store.Messages.SelectSingleNode("message[@id='" + replyTo.Replace("'", "") + "']");
                if (original == null)
                {
                    aContext.Reply.NotOK(TRespondCode.MESSAGE_DOES_NOT_EXIST, "Message " + replyTo + " does not exist");
                    return;
                }
                if (recipients.Count == 0)
                {
                    recipients.Add(original.GetAttribute("from"));
                }
            }
            if (recipients.Count == 0)
            {
                aContext.Reply.NotOK(TRespondCode.THERE_IS_NO_USER, "The message has no recipient");
                return;
            }
            foreach (string to in recipients)
            {
                if (m_store.GetUser(to) == null && to.ToLower() != "office" && to.ToLower() != "system")
                {
                    aContext.Reply.NotOK(TRespondCode.THERE_IS_NO_USER, "There is no user " + to);
                    aContext.Reply.Display = true;
                    return;
                }
            }
            List<string> ids = new List<string>();
            foreach (string to in recipients)
            {
                XmlElement message = AddStoreMessage(aContext.UserID, aContext.User.GetAttribute("fullname"), to.ToLower(),
                    Value(sent, "text", ""), Value(sent, "jobid", "0"));
                message.SetAttribute("entereddt", Value(sent, "entereddt", TConnectReply.FormatDT(DateTime.Now)));
                message.SetAttribute("responserequired", YN(Value(sent, "responserequired", "N")));
                message.SetAttribute("readreceipt", YN(Value(sent, "readreceipt", "N")));
                message.SetAttribute("highpriority", YN(Value(sent, "highpriority", "N")));
                if (replyTo != "")
                {
                    message.SetAttribute("replyto", replyTo);
                }
                // The sender's device already holds what it sent.
                Delivered(aContext.Device, message.GetAttribute("id"));
                ids.Add(message.GetAttribute("id"));
            }
            m_store.Save("messages");
            aContext.Reply.Result = string.Join(",", ids);
        }

        /// <summary>
        /// MESSAGE|READ, reference = message id: the message is marked read; when the sender
        /// asked for a read receipt, a message tells them.
        /// </summary>
        private void MessageRead(TRequestContext aContext)
        {
            XmlElement message = (XmlElement)m_store.Messages.SelectSingleNode("message[@id='" + aContext.Request.Reference.Replace("'", "") + "']");
            if (message == null || !string.Equals(message.GetAttribute("to"), aContext.UserID, StringComparison.OrdinalIgnoreCase))
            {
                aContext.Reply.NotOK(TRespondCode.MESSAGE_DOES_NOT_EXIST, "Message " + aContext.Request.Reference + " does not exist");
                return;
            }
            if (message.GetAttribute("read") != "Y")
            {
                message.SetAttribute("read", "Y");
                message.SetAttribute("readdt", TConnectReply.FormatDT(DateTime.Now));
                if (message.GetAttribute("readreceipt") == "Y" && m_store.GetUser(message.GetAttribute("from")) != null)
                {
                    AddStoreMessage(aContext.UserID, aContext.User.GetAttribute("fullname"), message.GetAttribute("from").ToLower(),
                        "Read receipt: your message of " + message.GetAttribute("entereddt") + " was read by " +
                        aContext.User.GetAttribute("fullname") + " at " + message.GetAttribute("readdt"), message.GetAttribute("jobid"));
                }
                m_store.Save("messages");
            }
        }

        private XmlElement AddStoreMessage(string aFrom, string aFromName, string aTo, string aText, string aJobID)
        {
            XmlElement message = m_store.Messages.OwnerDocument.CreateElement("message");
            message.SetAttribute("id", m_store.NextID(m_store.Messages, "nextid", 1).ToString());
            message.SetAttribute("from", aFrom.ToLower());
            message.SetAttribute("fromname", aFromName);
            message.SetAttribute("to", aTo);
            message.SetAttribute("entereddt", TConnectReply.FormatDT(DateTime.Now));
            message.SetAttribute("jobid", aJobID == "" ? "0" : aJobID);
            message.SetAttribute("responserequired", "N");
            message.SetAttribute("readreceipt", "N");
            message.InnerText = aText;
            m_store.Messages.AppendChild(message);
            return message;
        }

        /// <summary>
        /// Pushes a MESSAGE|RECEIVED part with the messages to the user the device does not hold.
        /// </summary>
        private void PushMessages(TRequestContext aContext)
        {
            TConnectReply part = null;
            XmlElement list = null;
            foreach (XmlElement message in m_store.Messages.SelectNodes("message"))
            {
                if (!string.Equals(message.GetAttribute("to"), aContext.UserID, StringComparison.OrdinalIgnoreCase) ||
                    aContext.Device.SelectSingleNode("message[@id='" + message.GetAttribute("id") + "']") != null)
                {
                    continue;
                }
                if (part == null)
                {
                    part = TConnectReply.Push("MESSAGE", "RECEIVED", "", "", "", "");
                    list = part.Add(null, "messages", null);
                }
                XmlElement item = part.Add(list, "message", null);
                part.Add(item, "id", message.GetAttribute("id"));
                part.Add(item, "from", message.GetAttribute("from"));
                part.Add(item, "fromname", message.GetAttribute("fromname"));
                part.Add(item, "entereddt", message.GetAttribute("entereddt"));
                part.Add(item, "text", message.InnerText);
                part.Add(item, "jobid", message.GetAttribute("jobid"));
                part.Add(item, "responserequired", Attr(message, "responserequired", "N"));
                part.Add(item, "readreceipt", Attr(message, "readreceipt", "N"));
                part.Add(item, "replyto", message.GetAttribute("replyto"));
                Delivered(aContext.Device, message.GetAttribute("id"));
            }
            if (part != null)
            {
                aContext.Pushes.Add(part);
            }

            // Commands the office has left for the user's device (e.g. SendLog): one
            // MESSAGE|COMMAND part each, sent once to each device.
            foreach (XmlElement command in m_store.Messages.SelectNodes("command"))
            {
                if (!string.Equals(command.GetAttribute("to"), aContext.UserID, StringComparison.OrdinalIgnoreCase) ||
                    aContext.Device.SelectSingleNode("command[@id='" + command.GetAttribute("id") + "']") != null)
                {
                    continue;
                }
                TConnectReply commandPart = TConnectReply.Push("MESSAGE", "COMMAND", "", "", "", "");
                XmlElement item = commandPart.Add(null, "command", null);
                commandPart.Add(item, "text", command.InnerText);
                commandPart.Add(item, "from", Attr(command, "from", "office"));
                commandPart.Add(item, "responserequired", Attr(command, "responserequired", "N"));
                aContext.Pushes.Add(commandPart);
                XmlElement held = aContext.Device.OwnerDocument.CreateElement("command");
                held.SetAttribute("id", command.GetAttribute("id"));
                aContext.Device.AppendChild(held);
            }
        }

        /// <summary>
        /// Records that the device holds a message.
        /// </summary>
        private static void Delivered(XmlElement aDevice, string aMessageID)
        {
            if (aDevice.SelectSingleNode("message[@id='" + aMessageID + "']") == null)
            {
                XmlElement held = aDevice.OwnerDocument.CreateElement("message");
                held.SetAttribute("id", aMessageID);
                aDevice.AppendChild(held);
            }
        }

        private static string Value(XmlNode aParent, string aName, string aDefault)
        {
            XmlNode node = aParent.SelectSingleNode(aName);
            return node == null || node.InnerText == "" ? aDefault : node.InnerText;
        }

        private static string YN(string aValue)
        {
            string value = aValue.Trim().ToLower();
            return value == "y" || value == "yes" || value == "true" || value == "1" ? "Y" : "N";
        }
    }
}
