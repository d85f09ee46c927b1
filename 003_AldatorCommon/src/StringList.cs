using System.Collections.Generic;
using System.Xml;

namespace Aldator.Common
{
    /// <summary>
    /// A list of text lines, such as the lines handed back by the log. The log keeps each line as
    /// an XML fragment, so NodesToXML can put them back into a document as nodes.
    /// </summary>
    public class StringList : List<string>
    {
        public StringList()
        {
        }

        public StringList(int aCapacity) : base(aCapacity)
        {
        }

        /// <summary>
        /// Creates an element named aNodeName holding every line, in list order, parsed as XML.
        /// Throws XmlException if a line is not well-formed XML.
        /// </summary>
        public XmlElement NodesToXML(XmlDocument aXMLDoc, string aNodeName)
        {
            XmlElement lNode = aXMLDoc.CreateElement(aNodeName);
            lNode.InnerXml = string.Concat(this);
            return lNode;
        }

        /// <summary>
        /// The lines joined with line breaks.
        /// </summary>
        public override string ToString()
        {
            return string.Join("\r\n", this);
        }
    }
}
