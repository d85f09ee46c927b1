using System;
using System.Collections.Generic;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.JobLibrary.TemplateProcessing;

namespace Aldator.Connect.JobLibrary.Activity
{
    /// <summary>
    /// a single connect activity
    /// </summary>
    public class ConnectActivity
    {
        private string m_xmlString;
        private string m_templateName;
        private DateTime m_dt;
        private int m_id;
        private List<TemplateResults> m_data;
        public string XmlString
        {
            get { return m_xmlString; }
            set { m_xmlString = value; }
        }
        public string TemplateName
        {
            get { return m_templateName; }
            set { m_templateName = value; }
        }
        public DateTime DT
        {
            get { return m_dt; }
            set { m_dt = value; }
        }
        public int ID
        {
            get { return m_id; }
            set { m_id = value; }
        }
        public List<TemplateResults> Data
        {
            get { return m_data; }
            set { m_data = value; }
        }
        /// <summary>
        /// constructor with all the params needed
        /// </summary>
        /// <param name="xmlString">string containing XML data</param>
        /// <param name="templateName">the name of the template</param>
        /// <param name="dt">date/time</param>
        public ConnectActivity(string xmlString, string templateName, DateTime dt)
        {

            // The XML is stored before parsing so the list is always rebuilt from the exact string
            // this record holds; a malformed string throws here and no object is made.
            XmlString = xmlString;
            //Load the data from the xml
            Data = LoadFromXML(XmlString);
            TemplateName = templateName;
            DT = dt;
        }
        /// <summary>
        /// Runs the XML constructor first, so Data is already parsed when the ID is set.
        /// </summary>
        public ConnectActivity(string xmlString, string templateName, DateTime dt,int id) : this(xmlString,templateName,dt)
        {
            ID = id;
        }
        /// <summary>
        /// constructor with all the params needed
        /// </summary>
        /// <param name="data">list of template results</param>
        /// <param name="templateName">the name of the template</param>
        /// <param name="dt">date/time</param>
        public ConnectActivity(List<TemplateResults> data, string templateName, DateTime dt)
        {
            Data = data;
            TemplateName = templateName;
            DT = dt;
            // The XML is generated last, from the same list passed in, so XmlString and Data
            // describe the same values.
            XmlString = SaveToXMLString(data);
        }
        /// <summary>
        /// generates an XML string based on the template results
        /// </summary>
        private string SaveToXMLString(List<TemplateResults> selectedData)
        {
            XmlDocument xDoc = new XmlDocument();
            SaveToXML(selectedData, xDoc);
            return xDoc.OuterXml;
        }
        /// <summary>
        /// converts the current object into XML
        /// </summary>
        /// <param name="xDoc">the document we are using to generate the XML</param>
        /// <returns>XML node for this object</returns>
        public XmlNode SaveToXML(List<TemplateResults> selectedData,XmlDocument xDoc)
        {
            // Every field becomes a child of one "jobdata" element; LoadFromXML looks for that
            // name, so the two must stay in step.
            XmlNode mainNode = XMLFuncs.AddNode(xDoc, xDoc, "jobdata", "");
            XmlNode newNode;
            foreach (TemplateResults result in selectedData)
            {
                // Each control name is used as an element name, so it must be a legal XML name or
                // writing fails.
                newNode = XMLFuncs.AddNode(mainNode, xDoc, result.ControlName, result.ControlValue);
                // The control type goes in a "type" attribute because LoadFromXML reads every
                // child's "type" attribute back.
                XMLFuncs.WriteAttribute(xDoc, newNode, "type", result.ControlType);
            }
            return mainNode;
        }
        /// <summary>
        /// loads the results from an XML string
        /// </summary>
        /// <param name="xmlString">the string containing the XML</param>
        /// <returns>the templates results</returns>
        private List<TemplateResults> LoadFromXML(string xmlString)
        {
            List<TemplateResults> data = new List<TemplateResults>();
            XmlDocument xDoc = new XmlDocument();
            xDoc.InnerXml = xmlString;
            // Reads only the children of "jobdata"; if that element is missing, node is null and
            // the loop throws.
            XmlNode node = XMLFuncs.FindNode("jobdata", xDoc);
            TemplateResults newResult;
            string sName, sValue, sType;
            foreach (XmlNode newNode in node.ChildNodes)
            {
                //load the values out of the node
                sName = newNode.Name;
                sValue = newNode.InnerText;
                // Every child must carry a "type" attribute, otherwise FindAttribute's result is
                // dereferenced and the load throws.
                sType = XMLFuncs.FindAttribute("type", newNode).InnerText; ;
                //generate a new result
                newResult = new TemplateResults(sName, sValue, sType);
                //load it in
                data.Add(newResult);
            }
            return data;
        } // LoadFromXML
        public void UpdateData(List<TemplateResults> list)
        {
            Data = list;
            // Replaces both views together so the list and the XML never drift apart.
            XmlString = SaveToXMLString(list);
        }
    }
}
