/*
 * Holds a customer's name, address, contact details and GPS position for a job, and converts them
 * to and from the job's XML. CustomerProperty.LoadXML reads each recognised child element into a
 * property, passes the "gps" element to CustomerGPS.LoadXML, and then marks the object Active.
 * SaveXML writes the fields back only when Active is true, so a property that was never loaded or
 * activated saves as an empty element. A customer ID loaded in square brackets is stored without
 * them and flagged as temporary, and the brackets are put back when it is saved. PropertyText and
 * ToString give two different multi-line layouts of the address.
 */
using System;
using System.Linq;
using System.Xml;
using System.Text;
using Aldator.Common;

namespace Aldator.Connect.JobLibrary.JobData
{
    /// <summary>
    /// Contains all the GPS details for a customers address.
    /// </summary>
    public class CustomerGPS
    {
        /// <summary>
        /// Latitude starts at -999 and keeps that value when LoadXML finds no usable "la" node.
        /// SaveXML writes whatever value is held, so a position that was never loaded is persisted
        /// as -999.
        /// </summary>
        private double m_lat = -999;
        public double Lat { get { return m_lat; } set { m_lat = value; } }

        /// <summary>
        /// Same starting value and behaviour as m_lat, for the "lo" node.
        /// </summary>
        private double m_long = -999;
        public double Long { get { return m_long; } set { m_long = value; } }

        #region XML

        /// <summary>
        /// Loads the details of the customer GPS position from a provided XmlNode.
        /// Used when opening jobs.
        /// </summary>
        public void LoadXML(XmlNode nGPSNode)
        {
            try
            {
                // A missing node or empty text leaves the current value as it is rather than
                // resetting it, so earlier values survive a partial node.
                XmlNode lanode = XMLFuncs.FindNode("la", nGPSNode);
                if (lanode != null && lanode.InnerText != null && lanode.InnerText != "")
                {
                    Lat = TConverting.ToDouble(lanode.InnerText);
                }

                XmlNode lonode = XMLFuncs.FindNode("lo", nGPSNode);
                if (lonode != null && lonode.InnerText != null && lonode.InnerText != "")
                {
                    Long = TConverting.ToDouble(lonode.InnerText);
                }
            }
            catch (Exception ex)
            {
                // An exception from parsing either value sets both coordinates to -1, even if one
                // of them had already loaded. The failure is then logged instead of passed on.
                Lat = -1;
                Long = -1;
                Aldator.Common.Log.WriteLog("An error occurred loading a customers gps data", ELogType.Error);
                Log.WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// Save the GPS data to an XmlNode for use when
        /// persisting jobs.
        /// </summary>
        public XmlElement SaveXML(XmlDocument doc)
        {
            // Produces a "gps" element with "la" and "lo" children, the same names LoadXML reads.
            // The caller must append the returned element itself.
            XmlElement enew = doc.CreateElement("gps");
            XMLFuncs.AddNode(enew, doc, "la", Lat.ToString());
            XMLFuncs.AddNode(enew, doc, "lo", Long.ToString());
            return enew;
        }        
        #endregion
    }

    /// <summary>
    /// Stores property and customer details.Used on the customer screen for entering information on a property or customer and the details are stored in a job.
    /// </summary>
    public class CustomerProperty
    {
        /// <summary>
        /// The constructor sets this to false and LoadXML sets it to true at its end. SaveXML
        /// checks it to decide whether to write any content.
        /// </summary>
        public bool Active { get; set; }

        /// <summary>
        /// Only LoadXML sets this, from "propertytype". SaveXML doesn't write it and always writes
        /// the type attribute as "customer".
        /// </summary>
        private EPropertyType m_PropertyType = EPropertyType.customer;
        public EPropertyType PropertyType
        {
            get { return m_PropertyType; }
            set { m_PropertyType = value; }
        }

        private string m_CustomerID = "";
        public string CustomerID
        {
            get { return m_CustomerID; }
            set
            {
                // Each value is stored after RemoveTextFromString is applied for "[", "]" and "#".
                // CustomerID itself therefore never carries the temporary-ID brackets, and
                // IsTempId records that state separately.
                m_CustomerID = value;
                TextFuncs.RemoveTextFromString(ref m_CustomerID, "[");
                TextFuncs.RemoveTextFromString(ref m_CustomerID, "]");
                TextFuncs.RemoveTextFromString(ref m_CustomerID, "#");
            }
        }

        private bool m_isTempId = false;
        public bool IsTempId
        {
            get { return m_isTempId; }
            set { m_isTempId = value; }
        }

        private bool m_isNewCustomer = false;
        public bool IsNewCustomer
        {
            get { return m_isNewCustomer; }
            set { m_isNewCustomer = value; }
        }

        /// <summary>
        /// Rebuilds the bracketed form for temporary IDs. For example, CustomerID "123" with
        /// IsTempId true gives "[123]"; otherwise it gives "123". SaveXML writes this value, so the
        /// temporary flag survives a save and reload.
        /// </summary>
        public string CustomerIDToSendToServer
        {
            get
            {
                if (IsTempId)
                    return "[" + CustomerID + "]";
                else
                    return CustomerID;
            }
        }

        private string m_Title = "";
        public string Title
        {
            get { return m_Title; }
            set { m_Title = value; }
        }

        private string m_Initials = "";
        public string Initials
        {
            get { return m_Initials; }
            set { m_Initials = value; }
        }

        private string m_Surname = "";
        public string Surname
        {
            get { return m_Surname; }
            set { m_Surname = value; }
        }

        private string m_Letters = "";
        public string Letters
        {
            get { return m_Letters; }
            set { m_Letters = value; }
        }

        private string m_Organisation = "";
        public string Organisation
        {
            get { return m_Organisation; }
            set { m_Organisation = value; }
        }

        private string m_Property = "";
        public string Property
        {
            get { return m_Property; }
            set { m_Property = value; }
        }

        private string m_Street = "";
        public string Street
        {
            get { return m_Street; }
            set { m_Street = value; }
        }

        private string m_Locality = "";
        public string Locality
        {
            get { return m_Locality; }
            set { m_Locality = value; }
        }

        private string m_Town = "";
        public string Town
        {
            get { return m_Town; }
            set { m_Town = value; }
        }

        private string m_County = "";
        public string County
        {
            get { return m_County; }
            set { m_County = value; }
        }

        private string m_Postcode = "";
        public string Postcode
        {
            get { return m_Postcode; }
            set { m_Postcode = value; }
        }

        private string m_Telephone = "";
        public string Telephone
        {
            get { return m_Telephone; }
            set { m_Telephone = value; }
        }

        private string m_WorkTelephone = "";
        public string WorkTelephone
        {
            get { return m_WorkTelephone; }
            set { m_WorkTelephone = value; }
        }

        private string m_Mobile = "";
        public string Mobile
        {
            get { return m_Mobile; }
            set { m_Mobile = value; }
        }

        private string m_Fax = "";
        public string Fax
        {
            get { return m_Fax; }
            set { m_Fax = value; }
        }

        private string m_Email = "";
        public string Email
        {
            get { return m_Email; }
            set {
                m_Email = value;                 
            }
        }

        private string m_customerType = "";
        public string CustomerType
        {
            get { return m_customerType; }
            set { m_customerType = value; }
        }

        /// <summary>
        /// Created up front so LoadXML can load into it and SaveXML can write it without a null
        /// check. GPS must not be set to null while Active is true, because SaveXML calls
        /// GPS.SaveXML.
        /// </summary>
        private CustomerGPS m_gps = new CustomerGPS();
        public CustomerGPS GPS
        {
            get { return m_gps; }
            set { m_gps = value; }
        }

        public CustomerProperty()
        {
            Active = false;
        }

        /// <summary>
        /// Gets the property text as formatted text. This is formatted similar as it would be on a job sheet.
        /// </summary>
        public string PropertyText
        {
            get
            {
                // Builds up to six CRLF-terminated lines: name, organisation, property and street,
                // locality, town, county. Empty parts are skipped, and the postcode and phone
                // numbers are not included.
                string text = "";

                string str = string.Format("{0}{1}{2}",
                    Initials != "" ? Initials + " " : "",
                    Surname != "" ? Surname + " " : "",
                    Letters);
                // The name line appears only when initials, surname or letters are set, so a title
                // on its own is dropped. For example, Title "Mr", Initials "J", Surname "Smith"
                // and Letters "" give "Mr J Smith " with a trailing space, followed by CRLF. An
                // empty Title still adds a leading space.
                text += str != "" ? Title + " " + str + "\r\n" : "";

                text += (Organisation != "" ? Organisation + "\r\n" : "");

                // Property "12" and Street "High St" give "12 High St " plus CRLF; the trailing
                // space is kept.
                str = string.Format("{0}{1}", Property != ""? Property + " " : "",
                    Street != "" ? Street + " " : "");
                text += str != "" ? str + "\r\n" : "";

                text += (Locality != "" ? Locality + "\r\n" : "");
                text += (Town != "" ? Town + "\r\n" : "");
                text += (County != "" ? County + "\r\n" : "");

                return text;
            }
        }

        #region XML

        /// <summary>
        /// Loads job property details from an XmlNode.
        /// </summary>
        /// <param name="nProperty">XmlNode containing data</param>
        public void LoadXML(XmlElement nProperty)
        {
            // Child elements are handled by name in document order, so a repeated element
            // overwrites the earlier value. Unknown names are logged as warnings and skipped.
            // Elements that are absent leave their fields at their current values.
            foreach (XmlNode nChild in nProperty.ChildNodes)
                switch (nChild.Name)
                {
                    case "customerid":
                        // Read from the raw text, because the CustomerID setter removes the
                        // brackets. "[123]" sets IsTempId true and stores "123", while "123" or
                        // "[123" sets it false.
                        IsTempId = nChild.InnerText.StartsWith("[") && nChild.InnerText.EndsWith("]");
                        CustomerID = nChild.InnerText;
                        break;
                    case "title":
                        Title = nChild.InnerText;
                        break;
                    case "initials":
                        Initials = nChild.InnerText;
                        break;
                    case "surname":
                        Surname = nChild.InnerText;
                        break;
                    case "letters":
                        Letters = nChild.InnerText;
                        break;
                    case "organisation":
                        Organisation = nChild.InnerText;
                        break;
                    case "propertytype":
                        // Parsed through TConverting.EnumParse, with EPropertyType.customer as the
                        // fallback and 3363 passed as its last argument.
                        PropertyType = (EPropertyType)TConverting.EnumParse(nChild.InnerText, EPropertyType.customer, 3363);
                        break;
                    case "property":
                        Property = nChild.InnerText;
                        break;
                    case "street":
                        Street = nChild.InnerText;
                        break;
                    case "locality":
                        Locality = nChild.InnerText;
                        break;
                    case "town":
                        Town = nChild.InnerText;
                        break;
                    case "county":
                        County = nChild.InnerText;
                        break;
                    case "postcode":
                        Postcode = nChild.InnerText;
                        break;
                    case "telephone":
                        Telephone = nChild.InnerText;
                        break;
                    case "worktelephone":
                        WorkTelephone = nChild.InnerText;
                        break;
                    case "mobile":
                        Mobile = nChild.InnerText;
                        break;
                    case "fax":
                        Fax = nChild.InnerText;
                        break;
                    case "email":
                        Email = nChild.InnerText;
                        break;
                    case "gps":
                        // Loads into the existing CustomerGPS instance rather than a new one, so a
                        // coordinate the node lacks keeps its previous value.
                        m_gps.LoadXML(nChild);
                        break;
                    case "customertype":
                        CustomerType = nChild.InnerText;
                        break;
                    case "isnewcustomer":
                        IsNewCustomer = TConverting.ToBoolean(nChild.InnerText, false);
                        break;
                    default:
                        Log.WriteLog("3336, Unknown node [" + nChild.Name + "]", ELogType.Warning);
                        break;
                }
            // Set only after every child has been processed. Loading any element, even one with no
            // children, therefore makes the property saveable.
            Active = true;
        }

        public XmlElement SaveXML(XmlDocument doc)
        {
            // Uses "property" as the element name; the other overload lets callers write the same
            // content under another name.
            return SaveXML(doc, "property");
        }

        public XmlElement SaveXML(XmlDocument doc, string topElementName)
        {
            // The element is created in every case. When Active is false, it is returned with no
            // attribute and no children.
            XmlElement el = doc.CreateElement(topElementName);

            if (Active)
            {
                XmlAttribute eatype = doc.CreateAttribute("type");
                XmlElement ecustomerid = doc.CreateElement("customerid");
                XmlElement etitle = doc.CreateElement("title");
                XmlElement einitials = doc.CreateElement("initials");
                XmlElement esurname = doc.CreateElement("surname");
                XmlElement eletters = doc.CreateElement("letters");
                XmlElement eorg = doc.CreateElement("organisation");
                XmlElement eprop = doc.CreateElement("property");
                XmlElement estreet = doc.CreateElement("street");
                XmlElement elocality = doc.CreateElement("locality");
                XmlElement etown = doc.CreateElement("town");
                XmlElement ecounty = doc.CreateElement("county");
                XmlElement epostcode = doc.CreateElement("postcode");
                XmlElement etelephone = doc.CreateElement("telephone");
                XmlElement eworktel = doc.CreateElement("worktelephone");
                XmlElement emobile = doc.CreateElement("mobile");
                XmlElement efax = doc.CreateElement("fax");
                XmlElement eemail = doc.CreateElement("email");
                // Built by CustomerGPS.SaveXML and appended between email and customertype, which
                // sets its position in the output.
                XmlElement egps = this.GPS.SaveXML(doc);
                XmlElement ecustomertype = doc.CreateElement("customertype");

                eatype.Value = "customer";
                // Writes the bracketed form for temporary IDs so that LoadXML can set IsTempId
                // again on reload.
                ecustomerid.InnerText = CustomerIDToSendToServer;
                etitle.InnerText = Title;
                einitials.InnerText = Initials;
                esurname.InnerText = Surname;
                eletters.InnerText = Letters;
                eorg.InnerText = Organisation;
                eprop.InnerText = Property;
                estreet.InnerText = Street;
                elocality.InnerText = Locality;
                etown.InnerText = Town;
                ecounty.InnerText = County;
                epostcode.InnerText = Postcode;
                etelephone.InnerText = Telephone;
                eworktel.InnerText = WorkTelephone;
                emobile.InnerText = Mobile;
                efax.InnerText = Fax;
                eemail.InnerText = Email;
                ecustomertype.InnerText = CustomerType;

                el.Attributes.Append(eatype);
                el.AppendChild(ecustomerid);
                el.AppendChild(etitle);
                el.AppendChild(einitials);
                el.AppendChild(esurname);
                el.AppendChild(eletters);
                el.AppendChild(eorg);                
                el.AppendChild(eprop);
                el.AppendChild(estreet);
                el.AppendChild(elocality);
                el.AppendChild(etown);
                el.AppendChild(ecounty);
                el.AppendChild(epostcode);
                el.AppendChild(etelephone);
                el.AppendChild(eworktel);
                el.AppendChild(emobile);
                el.AppendChild(efax);
                el.AppendChild(eemail);
                el.AppendChild(egps);
                el.AppendChild(ecustomertype);

                // Written as "Y" or "N"; LoadXML reads it back through TConverting.ToBoolean with
                // false as the default.
                XmlElement eiscustomer = doc.CreateElement("isnewcustomer");
                eiscustomer.InnerText = IsNewCustomer ? "Y" : "N";
                el.AppendChild(eiscustomer);
            }

            return el;
        }
        #endregion

     
        /// <summary>
        /// Gives a shorter address than PropertyText: organisation, street, town, county and
        /// postcode, each non-empty part on its own line, using Environment.NewLine. Property,
        /// locality and the customer name are left out. No newline follows the postcode, but if the
        /// postcode is empty the text ends with the newline of the last part written.
        /// </summary>
        public override string ToString() {
            StringBuilder builder = new StringBuilder();
            if (Organisation != null && Organisation != "") {
                builder.Append(Organisation);
                builder.Append(Environment.NewLine);
            }
            if (Street != null && Street != "") {
                builder.Append(Street);
                builder.Append(Environment.NewLine);
            }
            if (Town != null && Town != "") {
                builder.Append(Town);
                builder.Append(Environment.NewLine);
            }
            if (County != null && County != "") {
                builder.Append(County);
                builder.Append(Environment.NewLine);
            }
            if (Postcode != null && Postcode != "") {
                builder.Append(Postcode);
            }
            return builder.ToString();
        }
    }
}
