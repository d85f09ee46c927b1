/*
 * Holds the sender and command-list parts of a message header; the header's own load and save read
 * and write each part as its own XML element. ConnectSender maps three child elements to three
 * strings and writes them back in a fixed order. ConnectCommandList takes its command from the
 * first child of the commandlist element, adds qualifier attributes to a list and a facility
 * attribute to an argument table, and on save writes one command element with a single attribute
 * named after the first qualifier.
 */
using System;
using System.Collections.Generic;
using Aldator.Componinetry.Queueing.Message;

namespace Aldator.Connect.Common.ServerCommunication
{
    public class ConnectSender
    {
        protected string m_unitNo;
        protected string m_facility;
        protected string m_messageType;

        public string UnitNo { get { return m_unitNo; } set { m_unitNo = value; } }
        public string Facility { get { return m_facility; } set { m_facility = value; } }
        public string MessageType { get { return m_messageType; } set { m_messageType = value; } }

        /// <summary>
        /// Child names are compared in lowercase. Unknown children are ignored, and missing ones
        /// keep their earlier values.
        /// </summary>
        public void LoadFromXML(System.Xml.XmlNode nSender)
        {
            foreach (System.Xml.XmlNode xUnitNo in nSender.ChildNodes)
            {
                string name = xUnitNo.Name.ToLower();
                switch (name)
                {
                    case "unit_no":
                        m_unitNo = xUnitNo.InnerText;
                        break;
                    case "facility":
                        m_facility = xUnitNo.InnerText;
                        break;
                    case "messagetype":
                        m_messageType = xUnitNo.InnerText;
                        break;
                }
            }
        }

        /// <summary>
        /// Always writes all three children, in the order unit_no, facility, messagetype, whatever
        /// their values.
        /// </summary>
        public System.Xml.XmlElement SaveToXML(System.Xml.XmlDocument xDoc)
        {
            // Create the elements and attributes 
            System.Xml.XmlElement eSender = xDoc.CreateElement("sender");
            System.Xml.XmlElement eUnitNo = xDoc.CreateElement("unit_no");
            System.Xml.XmlElement eFacility = xDoc.CreateElement("facility");
            System.Xml.XmlElement eMsgType = xDoc.CreateElement("messagetype");

            // Populate the data
            eUnitNo.InnerText = m_unitNo;
            eFacility.InnerText = m_facility;
            eMsgType.InnerText = m_messageType;

            // Append the data to the tree
            eSender.AppendChild(eUnitNo);
            eSender.AppendChild(eFacility);
            eSender.AppendChild(eMsgType);

            return eSender;

        }
    }

    public class ConnectCommandList
    {
        /// <summary>
        /// m_command stays null until LoadFromXML sees a child node. Command has no setter, so
        /// loading is the only way to set it.
        /// </summary>
        protected string m_command;
        protected List<string> m_cmdQualifiers = new List<string>();
        protected Dictionary<string, string> m_cmdArguments = new Dictionary<string, string>();

        public string Command { get { return m_command; } }
        public string Qualifier() { return Qualifier(0); }
		/// <summary>
		/// Any index outside the list, including every index on an empty list, returns an empty
		/// string because the exception is caught.
		/// </summary>
		public string Qualifier(int index) { try { return m_cmdQualifiers[index]; } catch { return ""; } }
        /// <summary>
        /// A missing key gives an empty string, not null.
        /// </summary>
        public string Argument(string key)
        {
            string val;
            if (m_cmdArguments.TryGetValue(key, out val))
                return val;
            else
                return "";
        }

        /// <summary>
        /// The first child element's name becomes the command. Its qualifier attributes are added to the
        /// list, and a facility attribute is added to the arguments keyed by its original name.
        /// </summary>
        public void LoadFromXML(System.Xml.XmlNode nCmdList)
        {
            foreach (System.Xml.XmlNode xeCmd in nCmdList.ChildNodes)
            {
                // Only the first child node sets the command, and later siblings are skipped.
                // m_command is never reset, so a second load on the same object adds nothing.
                if (m_command == null)
                {
                    m_command = xeCmd.Name.ToLower();
                    foreach (System.Xml.XmlAttribute xAtt in xeCmd.Attributes)
                    {
                        switch (xAtt.Name.ToLower())
                        {
                            // Attribute names are matched in lowercase, so qualifier attributes in
                            // different casing each add an entry, kept in document order.
                            // Qualifier() then returns the first of them.
                            case "qualifier":
                                m_cmdQualifiers.Add(xAtt.Value);
                                break;
                            // The key keeps the attribute's original casing, so
                            // Argument("facility") finds it only when the XML used exactly that
                            // lowercase name.
                            case "facility":
                                // Dictionary.Add throws if the same key is added
                                // twice.
                                m_cmdArguments.Add(xAtt.Name, xAtt.Value);
                                break;
                        }
                    }
                }
            }
        }

        public System.Xml.XmlElement SaveToXML(System.Xml.XmlDocument xDoc)
        {
            // Create the elements and attributes 
            System.Xml.XmlElement eCommandList = xDoc.CreateElement("commandlist");
            System.Xml.XmlElement eCommand = xDoc.CreateElement(m_command);
            // The first qualifier's value becomes the attribute name. Its value comes from the
            // argument stored under that same key, or is empty when there is none.
            System.Xml.XmlAttribute aCommand = xDoc.CreateAttribute(m_cmdQualifiers[0]);

            // Populate the data
            aCommand.InnerText = m_cmdArguments.ContainsKey(m_cmdQualifiers[0]) ? m_cmdArguments[m_cmdQualifiers[0]] : "";

            // Append the data to the tree
            eCommand.Attributes.Append(aCommand);
            eCommandList.AppendChild(eCommand);

            return eCommandList;
        }
    }
}
