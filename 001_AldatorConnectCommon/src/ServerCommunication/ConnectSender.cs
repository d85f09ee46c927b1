/*
 * Describes who sends a request: application version and name, user credentials, company, device
 * ID and model, doze whitelist status, Android version and a battery reading. LoadFromXML fills
 * the properties from a "sender" node, passing the "battery" child to LoadBatteryData. SaveToXML
 * builds a new "sender" element from the properties. The password is written only when
 * IncludePassword is set, which LoadFromXML does whenever a password child is present. Battery
 * data is written only when a battery timestamp exists.
 */
using System;
using System.Linq;
using System.Xml;
using Aldator.Common;
using Aldator.Common.DataStorage;

namespace Aldator.Connect.Common.ServerCommunication
{
    public class ConnectSender
    {
        protected string m_version = "";
        protected string m_application = "";

        protected string m_userID = "";
        protected string m_password = "";
        protected string m_company = "";
        protected string m_hhID = "";
        private string m_HHModel = "";
        private DozeWhitelistStatus m_dozeWhiteListStatus;
        private string m_androidOS = "";
        /// <summary>
        /// -1 marks that no battery level has been loaded or set.
        /// </summary>
        private int m_batteryLevel = -1;
        /// <summary>
        /// DateTime.MinValue marks "no battery reading". SaveToXML checks only this value, so a
        /// level set without a timestamp is not written.
        /// </summary>
        private DateTime m_batteryLevelDT = DateTime.MinValue;
        private BatteryPlugStatus m_batteryPlugStatus = BatteryPlugStatus.enumBatteryLevelNotNecessaryFound;
        /// <summary>
        /// Neither LoadFromXML nor SaveToXML reads or writes this value. It is reachable only
        /// through ServerSetUpDT.
        /// </summary>
        protected DateTime m_serverSetUpDT;

        /// <summary>
        /// Controls whether SaveToXML writes a password element. It starts false and is turned on
        /// by a password child in LoadFromXML.
        /// </summary>
        protected bool m_includePassword = false;

        public string HHModel
        {
            get { return m_HHModel; }
            set { m_HHModel = value; }
        }

        public DozeWhitelistStatus DozeWhiteListStatus
        {
            get { return m_dozeWhiteListStatus; }
            set { m_dozeWhiteListStatus = value; }
        }

        public string AndroidOS
        {
            get { return m_androidOS; }
            set { m_androidOS = value; }
        }

        public int BatteryLevel
        {
            get { return m_batteryLevel; }
            set { m_batteryLevel = value; }
        }

        public DateTime BatteryLevelDT
        {
            get { return m_batteryLevelDT; }
            set { m_batteryLevelDT = value; }
        }

        public BatteryPlugStatus BatteryPlugStatus
        {
            get { return m_batteryPlugStatus; }
            set { m_batteryPlugStatus = value; }
        }

        public DateTime ServerSetUpDT
        {
            get { return m_serverSetUpDT; }
            set { m_serverSetUpDT = value; }
        }

        public string Version
        {
            get { return m_version; }
            set { m_version = value; }
        }

        public string Application
        {
            get { return m_application; }
            set { m_application = value; }
        }

        public string UserID
        {
            get { return m_userID; }
            set { m_userID = value; }
        }

        public bool IncludePassword
        {
            get { return m_includePassword; }
            set { m_includePassword = value; }
        }

        public string Password
        {
            get { return m_password; }
            set { m_password = value; }
        }

        public string Company
        {
            get { return m_company; }
            set { m_company = value; }
        }
        public string HHID
        {
            get { return m_hhID; }
            set { m_hhID = value; }
        }


        /// <summary>
        /// Loads sender information from XML Node
        /// </summary>
        /// <param name="nSender"></param>
        public void LoadFromXML(XmlNode nSender)
        {
            #region reading attributes
            // Attribute names are matched without regard to case, and attributes other than
            // version and application are ignored.
            foreach (XmlAttribute item in nSender.Attributes)
            {
                switch (item.Name.ToLower())
                {
                    case "version":
                        m_version = item.Value;
                        break;
                    case "application":
                        m_application = item.Value;
                        break;
                }
            }
            #endregion reading attributes

            #region reading childs
            // Child names are matched without regard to case. "googleplay" is accepted and
            // skipped, and anything else is logged, including non-element children such as text or
            // comment nodes, whose Name is "#text" or "#comment".
            foreach (XmlNode itemNode in nSender.ChildNodes)
            {
                switch (itemNode.Name.ToLower())
                {
                    case "googleplay":
                        break;
                    case "userid":
                        UserID = itemNode.InnerText;
                        break;
                    case "company":
                        Company = itemNode.InnerText;
                        break;
                    case "password":
                        Password = itemNode.InnerText;
                        // The element's presence alone turns on IncludePassword, so even an empty
                        // password element is written back by SaveToXML.
                        IncludePassword = true;
                        break;
                    case "hhid":
                        HHID = itemNode.InnerText;
                        break;
                    case "hhmodel":
                        HHModel = itemNode.InnerText;
                        break;
                    case "dozewhitelist":
                        // Passes DozeWhitelistStatus.notapplicable as the fallback argument to
                        // TConverting.EnumParse and casts the result back to DozeWhitelistStatus.
                        DozeWhiteListStatus = (DozeWhitelistStatus)TConverting.EnumParse(itemNode.InnerText, DozeWhitelistStatus.notapplicable, 6881);
                        break;
                    case "androidos":
                        AndroidOS = itemNode.InnerText;
                        break;
                    case "battery":
                        LoadBatteryData(itemNode);
                        break;
                    default:
                        Log.WriteLog("Unknown node name: [" + itemNode.Name + "]", ELogType.FileConsole);
                        break;
                }
            }
            #endregion reading childs
        }


        /// <summary>
        /// Loads Battery information in sender node
        /// </summary>
        /// <param name="batteryNode"></param>
        private void LoadBatteryData(XmlNode batteryNode)
        {
            // Each of the three battery children is optional. A missing one leaves its current
            // property value in place.
            XmlNode hhmodelNode = XMLFuncs.FindNode("batterylevel", batteryNode);
            if (hhmodelNode != null)
            {
                BatteryLevel = hhmodelNode.InnerText.ToInt();
            }

            hhmodelNode = XMLFuncs.FindNode("dt", batteryNode);
            if (hhmodelNode != null)
            {
                BatteryLevelDT = hhmodelNode.InnerText.ToDateTime();
            }

            hhmodelNode = XMLFuncs.FindNode("plugstatus", batteryNode);
            if (hhmodelNode != null)
            {
                // Enum.Parse is case-sensitive here and throws ArgumentException for text that is
                // not a member name or a number. The exception leaves LoadFromXML, and fields read
                // before it keep their new values.
                BatteryPlugStatus = (BatteryPlugStatus)Enum.Parse(typeof(BatteryPlugStatus), hhmodelNode.InnerText);
            }

        }


        /// <summary>
        /// Saves sender information into XML node
        /// </summary>
        /// <param name="xDoc"></param>
        /// <returns></returns>
        public XmlElement SaveToXML(XmlDocument xDoc)
        {
            XmlElement xeSender = xDoc.CreateElement("sender");
            XmlElement xeUsern = xDoc.CreateElement("userid");
            XmlElement xeCompany = xDoc.CreateElement("company");
            XmlElement xeHhID = xDoc.CreateElement("hhid");
            XmlAttribute xatVersion = xDoc.CreateAttribute("version");
            XmlAttribute xatApplication = xDoc.CreateAttribute("application");

            // The userid element and both attributes are always written, even when their values
            // are empty.
            xeUsern.InnerText = m_userID;
            xeCompany.InnerText = m_company;
            xeHhID.InnerText = HHID;
            xatVersion.Value = m_version;
            xatApplication.Value = m_application;

            xeSender.AppendChild(xeUsern);

            if(IncludePassword)
            { 
                XmlElement xePassword = xDoc.CreateElement("password");
                // A null password is written as an empty element rather than being left out.
                xePassword.InnerText = (Password == null ? "" : Password);
                xeSender.AppendChild(xePassword);
            }

            // Company and hhid are left out when empty, and the elements created for them above
            // are then discarded.
            if (xeCompany.InnerText != null && xeCompany.InnerText != "")
            {
                xeSender.AppendChild(xeCompany);
            }

            if (xeHhID.InnerText != null && xeHhID.InnerText != "")
            {
                xeSender.AppendChild(xeHhID);
            }
            xeSender.Attributes.Append(xatVersion);
            xeSender.Attributes.Append(xatApplication);


            if (HHModel != "")
            {
                XMLFuncs.WriteNode(xDoc, xeSender, "hhmodel", HHModel);
            }

            // The doze status is always written, as the enum's default member name when it was
            // never set.
            XMLFuncs.WriteNode(xDoc, xeSender, "dozewhitelist", DozeWhiteListStatus.ToString());

            if (AndroidOS != "")
            {
                XMLFuncs.WriteNode(xDoc, xeSender, "androidos", AndroidOS);
            }

            // Only the timestamp decides whether the battery block is written. The level then
            // appears as -1 if it was never set.
            if (BatteryLevelDT != DateTime.MinValue)
            {
                XmlElement xeBattery = xDoc.CreateElement("battery");
                xeSender.AppendChild(xeBattery);
                XMLFuncs.WriteNode(xDoc, xeBattery, "batterylevel", BatteryLevel.ToString());
                // The format has no time zone and no fractional seconds, so that information is
                // not kept in the output.
                XMLFuncs.WriteNode(xDoc, xeBattery, "dt", BatteryLevelDT.ToString("yyyy-MM-ddTHH:mm:ss"));
                // Written as the enum member name, which is the form LoadBatteryData's Enum.Parse
                // reads back.
                XMLFuncs.WriteNode(xDoc, xeBattery, "plugstatus", BatteryPlugStatus.ToString());

            }



            return xeSender;
        }
    }
}
