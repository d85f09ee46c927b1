/*
 * Holds one server message as an XML tree and converts it in both directions. ConnectMessage reads
 * the id and type attributes of the message element, passes a header child to ConnectMessageHeader
 * and a data child to ConnectMessageData, and on save builds a message element from those same
 * parts. The header holds the send time, the sender, the command list and an optional result, and
 * the result type decides ResultOK. The data part keeps the received data element whole and copies
 * it back out unchanged. Loading fills the existing header and data objects in place, so any value
 * missing from the XML keeps its earlier contents.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using System;
using System.Xml;
using Aldator.Common;
using Aldator.Common;

namespace Aldator.Connect.Common.ServerCommunication
{
    public class ConnectMessage
    {
        /// <summary>
        /// Both start empty. If they are never set, SaveToXML writes an empty type attribute and
        /// leaves out the id attribute.
        /// </summary>
        private string m_MessageType = "";
        private string m_MessageID = "";

        /// <summary>
        /// IsAdminSync and BackUpReplies are only stored here. The XML load and save here neither
        /// read nor write them.
        /// </summary>
        public bool IsAdminSync { get { return m_isAdminSync; } set { m_isAdminSync = value; } }
        private bool m_isAdminSync;

        public bool BackUpReplies { get { return m_backUpReplies; } set { m_backUpReplies = value; } }
        private string m_ErrorMessage = "";
        private bool m_backUpReplies;

        public string MessageType
        {
            get
            {
                return m_MessageType;
            }
            set
            {
                m_MessageType = value;
            }
        }
        public string MessageID
        {
            get
            {
                return m_MessageID;
            }
            set
            {
                m_MessageID = value;
            }
        }


        public string ErrorMessage
        {
            get
            {
                return m_ErrorMessage;
            }
            set
            {
                m_ErrorMessage = value;
            }
        }

        /// <summary>
        /// True only when a header exists and its result type is ok. Error and notok both give
        /// false. A header loaded without a result element also gives false, because m_resultType
        /// then keeps its default value 0, which is error.
        /// </summary>
        public bool ResultOK
        {
            get {return CHeader != null && CHeader.ResultType == ConnectMessageHeader.EResultType.ok; }
        }

        public DateTime ServerTime { get; set; } 

        /// <summary>
        /// The header and data objects exist from construction, so LoadFromXML fills them in place
        /// and SaveToXML calls them without null checks. This holds unless a caller assigns null
        /// through CHeader or CData.
        /// </summary>
        protected ConnectMessageHeader m_cHeader = new ConnectMessageHeader();
		public ConnectMessageHeader CHeader { get { return m_cHeader; } set { m_cHeader = value; } }
        protected ConnectMessageData m_cData = new ConnectMessageData();
		public ConnectMessageData CData { get { return m_cData; } set { m_cData = value; } }

        public ConnectMessage()
        {
            // new DateTime() is DateTime.MinValue, so ServerTime holds that until a caller sets
            // it. LoadFromXML and SaveToXML never touch it.
            this.ServerTime = new DateTime();
        }

        /// <summary>
        /// Not crazy about having Responses here... but it works for now. Proper fix would be to have has a method 
        /// that returns a list of required infrastructure based on the bundle type
        /// </summary>
        public void LoadFromXML(XmlNode nMessage)
        {
            string name;

            // Attribute names are lowered before matching, so "Type" and "ID" are accepted too.
            // Other attributes are ignored, and a missing attribute leaves the earlier value.
            foreach (XmlAttribute xAtt in nMessage.Attributes)
            {
                name = xAtt.Name.ToLower();
                switch (name)
                {
                    case "type":
                        MessageType = xAtt.Value;
                        break;
                    case "id":
                        MessageID = xAtt.Value;
                        break;
                }
            }

            //must return a result else give a [section code corresponding to the function], header code
            //if the header's response type is not ok, it will be the only child in the document
            //Must be 400 or higher and have a result section

            foreach (XmlNode xEle in nMessage.ChildNodes)
            {
                // Child names are matched case-insensitively. If several header or data elements
                // appear, each one is loaded in turn into the same object, so later values
                // overwrite earlier ones.
                name = xEle.Name.ToLower();
                switch (name)
                {
                    case "header":
                        m_cHeader.LoadFromXML(xEle);
                        break;
                    case "data":
                        m_cData.LoadFromXML(xEle);
                        break;
                }
            }
        }

        /// <summary>
        /// A new document is used each time because SaveToXML makes the message the document
        /// element, and an XmlDocument allows only one.
        /// </summary>
        public string SaveToXMLString()
        {
            XmlDocument xDOMmsg = new XmlDocument();
            SaveToXML(xDOMmsg);
            return  xDOMmsg.OuterXml;
        }

        public XmlElement SaveToXML(XmlDocument xDoc)
        {
            XMLFuncs.AddXMLDeclaration(xDoc);

            // The message element becomes the root, so xDoc must not already hold a document
            // element, or this append throws.
            XmlElement eMessage = xDoc.CreateElement("message");
            xDoc.AppendChild(eMessage);

            XmlAttribute aId = xDoc.CreateAttribute("id");
            XmlAttribute aType = xDoc.CreateAttribute("type");

            // Header and data are created in xDoc first, so their nodes belong to this document
            // and can be appended below.
            XmlElement eHeader = m_cHeader.SaveToXML(xDoc);
            XmlElement eData = m_cData.SaveToXML(xDoc);

            aId.Value = MessageID;
            aType.Value = MessageType;

            eMessage.AppendChild(eHeader);

            // The data element is left out when it has neither text nor markup. This is the case
            // for the empty data element that ConnectMessageData creates when nothing was loaded.
            if (eData != null)
            {
                if (eData.InnerText != "" || eData.InnerXml != "")
                {
                    eMessage.AppendChild(eData);
                }
            }


            // An empty id means no id attribute. The type attribute is always written, even when
            // it is empty.
            if (aId.Value != "")
                eMessage.Attributes.Append(aId);

            eMessage.Attributes.Append(aType);


            // This is eMessage, the element appended to the document above.
            return xDoc.DocumentElement;
        }

    }

    public class ConnectMessageHeader
    {
        /// <summary>
        /// Save writes these names with ToString, and load matches them after lowercasing, so they
        /// must stay lowercase to survive a round trip.
        /// </summary>
        public enum EResultType { error = 0, notok = 1, ok = 2 };
        protected EResultType m_resultType;
        public EResultType ResultType { get { return m_resultType; } set { m_resultType = value; } }

        /// <summary>
        /// When this is false, SaveToXML leaves the result element out entirely, even if a result
        /// was loaded.
        /// </summary>
        private bool m_addResultToHeader;
        public bool AddResultToHeader { get { return m_addResultToHeader; } set { m_addResultToHeader = value; } }

        private string m_Code = "";
        public string Code { get { return m_Code; } set { m_Code = value; } }
        /// <summary>
        /// Converts the text code to EServerRespondCode, passing UNKNOWN to TConverting.EnumParse
        /// as the fallback value.
        /// </summary>
        public EServerRespondCode GetRespondCode()
        {
            return (EServerRespondCode)TConverting.EnumParse(Code, EServerRespondCode.UNKNOWN, 3904);
        }

        private bool m_Display;
        public bool Display { get { return m_Display; } set { m_Display = value; } }

        protected string m_result = "";
        public string Result { get { return m_result; } set { m_result = value; } }

        protected DateTime m_messageDT;
        public DateTime MessageDT { get { return m_messageDT; } set { m_messageDT = value; } }

        protected ConnectSender m_cSender = new ConnectSender();
		public ConnectSender CSender { get { return m_cSender; } set { m_cSender = value; } }
        protected ConnectCommandList m_cCommandList = new ConnectCommandList();
		public ConnectCommandList CCommandList { get { return m_cCommandList; } set { m_cCommandList = value; } }

        /// <summary>
        /// Only the datetime, sender, commandlist and result children are read. Each overwrites its
        /// matching field, and absent children leave earlier values in place.
        /// </summary>
        public void LoadFromXML(XmlNode nHeader)
        {
            foreach (XmlNode xeHeader in nHeader.ChildNodes)
            {
                string name = xeHeader.Name.ToLower();
                switch (name)
                {
                    case "datetime":
                        m_messageDT = TConverting.ToDateTime(xeHeader.InnerText);
                        break;
                    case "sender":
                        m_cSender.LoadFromXML(xeHeader);
                        break;
                    case "commandlist":
                        m_cCommandList.LoadFromXML(xeHeader);
                        break;
                    case "result":
                        m_result = xeHeader.InnerText;
                        // Attribute names are trimmed and lowered. The type value is lowered
                        // before parsing, with error as the fallback, so "OK" and "ok" both load
                        // as ok.
                        foreach (XmlAttribute xAtt in xeHeader.Attributes)
                        {
                            string val = xAtt.Name.ToLower().Trim();
                            switch (val)
                            {
                                case "type":
                                    m_resultType = (EResultType)TConverting.EnumParse(xAtt.Value.ToLower(), EResultType.error, 4922);
                                    break;
                                case "code":
                                    m_Code = xAtt.Value;
                                    break;
                                case "display":
                                    // Display becomes true only for Y or y after trimming. Any
                                    // other value, including N, sets it false.
                                    this.Display = xAtt.Value.Trim().ToLower() == "y";
                                    break;
                            }
                        }
                        break;
                }
            }
        }


        /// <summary>
        /// Returns only the header element's markup, with no declaration or message wrapper.
        /// </summary>
        public string SaveToXMLString()
        {
            XmlDocument xDOMmsg = new XmlDocument();
            XmlNode header = SaveToXML(xDOMmsg);

            if (header != null)
            {
                return header.OuterXml;
            }
            return "";
        }

        public XmlElement SaveToXML(XmlDocument xDoc)
        {
            // Create the elements and attributes 
            XmlElement eHeader = xDoc.CreateElement("header");
            // The time is written as year-month-day, then T, then 24-hour time to the second.
            // Fractions of a second and the DateTime kind are not written.
            XmlElement eMessageDT = xDoc.CreateElement("datetime");
            XmlElement eSender = m_cSender.SaveToXML(xDoc);
            XmlElement eCommandList = m_cCommandList.SaveToXML(xDoc);

            // Populate the data
            eMessageDT.InnerText = m_messageDT.ToString("yyyy-MM-ddTHH:mm:ss");

            // Append the data to the tree
            eHeader.AppendChild(eMessageDT);
            eHeader.AppendChild(eSender);
            eHeader.AppendChild(eCommandList);

            if (AddResultToHeader)
            {
                DoAddResultToHeader(eHeader, xDoc);
            }

            return eHeader;
        }

        private void DoAddResultToHeader(XmlElement eHeader, XmlDocument xDoc)
        {
            //<result type=\"notok\" display=\"Y\" code=\"loginFailed\">Access denied.</result>

            // Create the elements and attributes 
            XmlElement eResult = xDoc.CreateElement("result");
            XmlAttribute aResultType = xDoc.CreateAttribute("type");

            // Populate the data
            aResultType.Value = ResultType.ToString();

            // Append the data to the tree
            eResult.Attributes.Append(aResultType);
            // The type attribute and the result text are always written. Display is added only for
            // a non-ok result, and code only when it is also non-empty, which matches what
            // LoadFromXML reads back.
            if (ResultType != EResultType.ok)
            {
                XmlAttribute aResultDisplay = xDoc.CreateAttribute("display");
                // Written as Y or N, which LoadFromXML maps back to true or false.
                aResultDisplay.Value = Display ? "Y" : "N";
                eResult.Attributes.Append(aResultDisplay);

                if (Code != "")
                {
                    XmlAttribute aResultCode = xDoc.CreateAttribute("code");
                    aResultCode.Value = Code;
                    eResult.Attributes.Append(aResultCode);
                }
            }
            eResult.InnerText = this.Result;
            eHeader.AppendChild(eResult);
        }
    }

    /// <summary>
    /// Parent class for the data section of the Connect Message, can be done in various ways to suit the type of data being returned
    /// </summary>
    public class ConnectMessageData
    {
        /// <summary>
        /// This holds the loaded node itself, because the cast in LoadFromXML does not copy it.
        /// </summary>
        protected XmlElement m_xmlData;
        public XmlElement XMLData { get { return m_xmlData; } set { m_xmlData = value; } }

        /// <summary>
        /// The data element's markup as captured at load time. SaveToXML does not use it; it uses
        /// only XMLData.
        /// </summary>
        protected string m_sXMLData = "";
        public string SXMLData { get { return m_sXMLData; } set { m_sXMLData = value; } }

        public void LoadFromXML(XmlNode nMessage)
        {
            m_sXMLData = nMessage.OuterXml;
            // The cast throws InvalidCastException if the node passed in is not an element.
            m_xmlData = (XmlElement)nMessage;

        }

        public XmlElement SaveToXML(XmlDocument xDoc)
        {

            if (m_xmlData != null)
            {
                // ImportNode makes a deep copy owned by xDoc, because a node from another document
                // cannot be appended to this one directly.
                return (System.Xml.XmlElement)xDoc.ImportNode(m_xmlData, true);
            }
            else
            {
                return xDoc.CreateElement("data");
            }
        }
    }
}
