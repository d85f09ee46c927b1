// Stand-in for the back-office server's side of the Connect message envelope: reading the
// <message type="Request"> the app posts to /request and writing the <message type="reply">
// parts its parser (ConnectMessage / ServerResponseData in 001) reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

namespace Aldator.ServerStandIn
{
    /// <summary>
    /// One request message as the app builds it (BaseHttpFuncs.CreateConnectMessage).
    /// </summary>
    public class TConnectRequest
    {
        public string MessageID = "";
        public string UserID = "";
        public string Company = "";
        public string HHID = "";
        public string AppVersion = "";
        public XmlElement CommandList;
        public string Module = "";
        public string Command1 = "";
        public string Command2 = "";
        public string Command3 = "";
        public string Reference = "";
        public string JobID = "";
        /// <summary>
        /// The &lt;data&gt; element, or null when the request carries none.
        /// </summary>
        public XmlElement Data;
        public string Text = "";

        public string FullCommand
        {
            get { return (Module + "|" + Command1 + "|" + Command2 + "|" + Command3).ToLower(); }
        }

        public static TConnectRequest Parse(string aText)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(aText);
            XmlElement message = doc.DocumentElement;
            if (message == null || message.Name.ToLower() != "message")
            {
                throw new FormatException("The request is not a <message>");
            }
            TConnectRequest request = new TConnectRequest();
            request.Text = aText;
            request.MessageID = message.GetAttribute("id");
            foreach (XmlNode node in message.ChildNodes)
            {
                if (node.Name.ToLower() == "header")
                {
                    request.LoadHeader(node);
                }
                else if (node.Name.ToLower() == "data")
                {
                    request.Data = (XmlElement)node;
                }
            }
            if (request.CommandList == null)
            {
                throw new FormatException("The request has no <commandlist>");
            }
            return request;
        }

        private void LoadHeader(XmlNode aHeader)
        {
            foreach (XmlNode node in aHeader.ChildNodes)
            {
                switch (node.Name.ToLower())
                {
                    case "sender":
                        AppVersion = ((XmlElement)node).GetAttribute("version");
                        foreach (XmlNode item in node.ChildNodes)
                        {
                            switch (item.Name.ToLower())
                            {
                                case "userid": UserID = item.InnerText.Trim(); break;
                                case "company": Company = item.InnerText.Trim(); break;
                                case "hhid": HHID = item.InnerText.Trim(); break;
                            }
                        }
                        break;
                    case "commandlist":
                        CommandList = (XmlElement)node;
                        foreach (XmlNode item in node.ChildNodes)
                        {
                            switch (item.Name.ToLower())
                            {
                                case "module": Module = item.InnerText; break;
                                case "command1": Command1 = item.InnerText; break;
                                case "command2": Command2 = item.InnerText; break;
                                case "command3": Command3 = item.InnerText; break;
                                case "reference": Reference = item.InnerText; break;
                                case "jobid": JobID = item.InnerText; break;
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The text of a child of the data element (searched at any depth), or aDefault.
        /// </summary>
        public string DataValue(string aName, string aDefault)
        {
            if (Data == null)
            {
                return aDefault;
            }
            XmlNode node = Data.SelectSingleNode(".//" + aName);
            return node == null ? aDefault : node.InnerText;
        }
    }

    /// <summary>
    /// One reply part: the commandlist it answers, its result and its data. A body holds the
    /// reply to the request first and any parts the server pushes after it, joined by "&lt;&gt;".
    /// </summary>
    public class TConnectReply
    {
        public const string SERVER_NAME = "connect server";

        /// <summary>
        /// The sender name of replies given on the file-server port.
        /// </summary>
        public const string FILE_SERVER_NAME = "connect file server";

        public static string ServerVersion = "1.1.5.40";

        public XmlDocument Doc = new XmlDocument();
        public XmlElement CommandList;
        public string ResultType = "ok";
        public string Code = "";
        public bool Display;
        public string Result = "";
        public XmlElement Data;
        public string MessageID = "";
        public string SenderName = SERVER_NAME;

        private TConnectReply()
        {
            Data = Doc.CreateElement("data");
        }

        /// <summary>
        /// The reply to a request: its commandlist is the request's, copied as it came.
        /// </summary>
        public static TConnectReply For(TConnectRequest aRequest)
        {
            TConnectReply reply = new TConnectReply();
            reply.MessageID = aRequest.MessageID;
            reply.CommandList = (XmlElement)reply.Doc.ImportNode(aRequest.CommandList, true);
            return reply;
        }

        /// <summary>
        /// A part the server sends of its own accord, e.g. JOB|UPDATED for a job.
        /// </summary>
        public static TConnectReply Push(string aModule, string aCommand1, string aCommand2, string aCommand3, string aReference, string aJobID)
        {
            TConnectReply reply = new TConnectReply();
            reply.CommandList = reply.Doc.CreateElement("commandlist");
            reply.AddCommandNode("module", aModule, true);
            reply.AddCommandNode("command1", aCommand1, true);
            reply.AddCommandNode("command2", aCommand2, false);
            reply.AddCommandNode("command3", aCommand3, false);
            reply.AddCommandNode("reference", aReference, false);
            reply.AddCommandNode("jobid", aJobID, false);
            return reply;
        }

        private void AddCommandNode(string aName, string aValue, bool aAlways)
        {
            if (aAlways || aValue != "")
            {
                XmlElement node = Doc.CreateElement(aName);
                node.InnerText = aValue;
                CommandList.AppendChild(node);
            }
        }

        public TConnectReply NotOK(int aCode, string aText)
        {
            ResultType = "notok";
            Code = aCode.ToString();
            Result = aText;
            return this;
        }

        public TConnectReply Error(int aCode, string aText)
        {
            ResultType = "error";
            Code = aCode.ToString();
            Result = aText;
            return this;
        }

        /// <summary>
        /// Adds an element with text under aParent (the data element when null).
        /// </summary>
        public XmlElement Add(XmlElement aParent, string aName, string aText)
        {
            XmlElement node = Doc.CreateElement(aName);
            if (aText != null)
            {
                node.InnerText = aText;
            }
            (aParent ?? Data).AppendChild(node);
            return node;
        }

        /// <summary>
        /// Copies a node of the store (or of a request) under aParent (the data element when null).
        /// </summary>
        public XmlElement Copy(XmlElement aParent, XmlNode aNode)
        {
            XmlElement copy = (XmlElement)Doc.ImportNode(aNode, true);
            (aParent ?? Data).AppendChild(copy);
            return copy;
        }

        public string ToXml()
        {
            XmlElement message = Doc.CreateElement("message");
            if (MessageID != "")
            {
                message.SetAttribute("id", MessageID);
            }
            message.SetAttribute("type", "reply");
            XmlElement header = Doc.CreateElement("header");
            message.AppendChild(header);
            XmlElement dt = Doc.CreateElement("datetime");
            dt.InnerText = FormatDT(DateTime.Now);
            header.AppendChild(dt);
            XmlElement sender = Doc.CreateElement("sender");
            sender.SetAttribute("version", ServerVersion);
            XmlElement senderUser = Doc.CreateElement("userid");
            senderUser.InnerText = SenderName;
            sender.AppendChild(senderUser);
            header.AppendChild(sender);
            header.AppendChild(CommandList);
            XmlElement result = Doc.CreateElement("result");
            result.SetAttribute("type", ResultType);
            if (Code != "")
            {
                result.SetAttribute("code", Code);
            }
            result.SetAttribute("display", Display ? "Y" : "N");
            result.InnerText = Result;
            header.AppendChild(result);
            message.AppendChild(Data);
            return message.OuterXml;
        }

        public static string Join(List<TConnectReply> aParts)
        {
            StringBuilder body = new StringBuilder();
            for (int i = 0; i < aParts.Count; i++)
            {
                if (i > 0)
                {
                    body.Append("<>");
                }
                body.Append(aParts[i].ToXml());
            }
            return body.ToString();
        }

        public static string FormatDT(DateTime aDT)
        {
            return aDT.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
