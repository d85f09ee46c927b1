using System.Collections.Generic;
using System.Xml;
using Aldator.Common;

namespace Aldator.Connect.JobLibrary.JobData
{
    /// <summary>
    /// The job's "customdata" element: named values the server attaches to a job, kept in their
    /// order and written back unchanged.
    /// </summary>
    public class TJobCustomData : List<KeyValuePair<string, string>>
    {
        /// <summary>
        /// Each child element is one value, named as the element.
        /// </summary>
        public void LoadFromXMLNode(XmlNode aCustomDataNode)
        {
            foreach (XmlNode node in aCustomDataNode.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    Add(new KeyValuePair<string, string>(node.Name, node.InnerText));
                }
            }
        }

        public void WriteXML(XmlDocument aXmlDoc, XmlElement aCustomDataNode)
        {
            foreach (KeyValuePair<string, string> value in this)
            {
                XMLFuncs.AddNode(aCustomDataNode, aXmlDoc, value.Key, value.Value);
            }
        }
    }
}
