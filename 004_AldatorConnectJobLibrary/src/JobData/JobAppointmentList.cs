/*
 * Keeps a job's appointments as a list of start/end time pairs and moves them to and from XML,
 * either under a caller's parent node or as a standalone string. On load, the list turns each
 * "appointment" child into a new JobAppointment, and that appointment fills its own fields from
 * its child elements. On save, the list writes one "appointment" wrapper per entry and each entry
 * writes its "startdt" and "enddt" children inside it. The string methods wrap this node form:
 * LoadFromXMLString searches for the "appointments" element that SaveToXMLString produces.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Aldator.Common;
using Aldator.Connect.Common;

namespace Aldator.Connect.JobLibrary.JobData
{

    public class JobAppointmentList : List<JobAppointment>, IDataStructBase
    {
        /// <summary>
        /// Appends to whatever the list already holds and never clears first, so a caller that
        /// wants a fresh load must call ClearValues beforehand, as LoadFromXMLString does. A null
        /// parent or no matches leaves the list unchanged.
        /// </summary>
        public void LoadFromXML(XmlNode aParrentNode)
        {
            if (aParrentNode != null)
            {
                XmlNodeList lNodes = aParrentNode.SelectNodes("appointment");
                if (lNodes != null)
                {
                    foreach (XmlNode lNode in lNodes)
                    {
                        JobAppointment lAppointment = new JobAppointment();
                        lAppointment.LoadFromXML(lNode);
                        this.Add(lAppointment);
                    }
                }
            }
        }

        public void SaveToXML(XmlDocument aXMLDoc, XmlNode aParrentNode)
        {
            foreach (JobAppointment lAppointment in this)
            {
                // Each entry gets its own empty "appointment" wrapper, the same name LoadFromXML
                // selects on, so saved entries stay separate and load back one per wrapper.
                XmlNode lValueNode = XMLFuncs.WriteNode(aXMLDoc, aParrentNode, "appointment", "");
                lAppointment.SaveToXML(aXMLDoc, lValueNode);
            }
        }

        public void ClearValues()
        {
            this.Clear();
        }

        /// <summary>
        /// True as soon as one entry exists, even if that entry's start and end are still
        /// DateTime.MinValue.
        /// </summary>
        public bool IsAppointed { get { return this.Count > 0; } }

        public void LoadFromXMLString(string aAppointmentsNodeXML)
        {
            ClearValues();
            // The argument must not be null, because Trim is called on it. A whitespace-only
            // string leaves the list empty after the clear above.
            if (aAppointmentsNodeXML.Trim() != "")
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver set, the parser fetches no external DTDs or entities that the
                // text refers to.
                doc.XmlResolver = null;
                // The input may be a bare "appointments" element or a fragment, so it is wrapped
                // in a temporary root to parse as one document, and the search starts from that
                // root.
                doc.LoadXml("<root>" + aAppointmentsNodeXML + "</root>");
                LoadFromXML(XMLFuncs.FindNode("appointments", doc.DocumentElement));
            }
        }

        public string SaveToXMLString()
        {
            XmlDocument doc = new XmlDocument();
            // The element is created but never attached to the document; its OuterXml still
            // serialises it. An empty list yields just the empty "appointments" element.
            XmlNode root = doc.CreateElement("appointments");
            SaveToXML(doc, root);
            return root.OuterXml;
        }
    }

    public class JobAppointment : IDataStructBase
    {
        public DateTime StartDT { get; set; }
        public DateTime EndDT { get; set; }

        public override string ToString()
        {
            string s = StartDT.ToString("dd/MMM/yyyy HH:mm");
            // MinValue stands for "no end", so a cleared or never-set end is left out and only the
            // start is shown, in day/abbreviated-month/year hour:minute form.
            if (EndDT > DateTime.MinValue)
                s = s + " - " + EndDT.ToString("dd/MMM/yyyy HH:mm");
            return s;
        }

        public void LoadFromXML(XmlNode aParrentNode)
        {
            if (aParrentNode != null)
            {
                foreach (XmlNode lNode in aParrentNode.ChildNodes)
                {
                    // Element names are compared in lower case, so "StartDT" and "startdt" both
                    // match. Unknown elements are skipped; beta builds also raise an alert for
                    // them.
                    switch (lNode.Name.ToLower())
                    {
                        case "startdt":
                            StartDT = TConverting.ToDateTime(lNode.InnerText);
                            break;
                        case "enddt":
                            EndDT = TConverting.ToDateTime(lNode.InnerText);
                            break;
                        default:
                            if (TSetupBase.GeneralInfo.IsBetaVersion)
                            {
                                AlertHandler.SendAlert(4542, "Unknown node [" + lNode.Name + "] in appointment data", 1);
                            }
                            break;
                    }
                }
            }
        }

        public void SaveToXML(XmlDocument aXMLDoc, XmlNode aParrentNode)
        {
            // Both times are always written, even when unset, in which case the text is
            // "0001-01-01T00:00:00". No time zone offset is included.
            XMLFuncs.WriteNode(aXMLDoc, aParrentNode, "startdt", StartDT.ToString("yyyy-MM-ddTHH:mm:ss"));
            XMLFuncs.WriteNode(aXMLDoc, aParrentNode, "enddt", EndDT.ToString("yyyy-MM-ddTHH:mm:ss"));
        }

        public void ClearValues()
        {
            StartDT = DateTime.MinValue;
            EndDT = DateTime.MinValue;
        }
    }

}
