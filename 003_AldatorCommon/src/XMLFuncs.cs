using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Aldator.Common
{
    /// <summary>
    /// Helpers to find, read and write nodes and attributes of the XML the app exchanges and
    /// stores. Find* return null (or an empty list) when nothing matches; names match exactly
    /// unless aIgnoreCase is given.
    /// </summary>
    public static class XMLFuncs
    {
        private const string XML_DATE_FORMAT = "yyyy-MM-ddTHH:mm:ss";

        /// <summary>
        /// First node named aNodeName below aParentNode, searching depth first.
        /// </summary>
        public static XmlNode FindNode(string aNodeName, XmlNode aParentNode)
        {
            return FindNode(aNodeName, aParentNode, false);
        }

        public static XmlNode FindNode(string aNodeName, XmlNode aParentNode, bool aIgnoreCase)
        {
            if (aParentNode == null)
            {
                return null;
            }

            return FindNode(aNodeName, aParentNode.ChildNodes, aIgnoreCase);
        }

        /// <summary>
        /// The nodes of the list are searched first one by one, each with its descendants.
        /// </summary>
        public static XmlNode FindNode(string aNodeName, XmlNodeList aNodes, bool aIgnoreCase)
        {
            if (aNodes == null)
            {
                return null;
            }

            foreach (XmlNode lNode in aNodes)
            {
                if (IsNamed(lNode, aNodeName, aIgnoreCase))
                {
                    return lNode;
                }

                XmlNode lFound = FindNode(aNodeName, lNode.ChildNodes, aIgnoreCase);
                if (lFound != null)
                {
                    return lFound;
                }
            }

            return null;
        }

        /// <summary>
        /// First child of aParentNode named aNodeName; deeper nodes are not searched.
        /// </summary>
        public static XmlNode FindNodeNonRecursive(string aNodeName, XmlNode aParentNode)
        {
            if (aParentNode == null)
            {
                return null;
            }

            return FindNodeNonRecursive(aNodeName, aParentNode.ChildNodes, false);
        }

        public static XmlNode FindNodeNonRecursive(string aNodeName, XmlNodeList aNodes, bool aIgnoreCase)
        {
            if (aNodes == null)
            {
                return null;
            }

            foreach (XmlNode lNode in aNodes)
            {
                if (IsNamed(lNode, aNodeName, aIgnoreCase))
                {
                    return lNode;
                }
            }

            return null;
        }

        /// <summary>
        /// Every node named aNodeName below aParentNode, in document order, including matches
        /// nested inside other matches.
        /// </summary>
        public static List<XmlNode> FindNodes(string aNodeName, XmlNode aParentNode)
        {
            var lResult = new List<XmlNode>();
            if (aParentNode != null)
            {
                AddNodes(aNodeName, aParentNode.ChildNodes, lResult);
            }

            return lResult;
        }

        public static List<XmlNode> FindNodes(string aNodeName, XmlNodeList aNodes)
        {
            var lResult = new List<XmlNode>();
            if (aNodes != null)
            {
                AddNodes(aNodeName, aNodes, lResult);
            }

            return lResult;
        }

        /// <summary>
        /// The children of aParentNode named aNodeName.
        /// </summary>
        public static List<XmlNode> FindNodesNonRecursive(string aNodeName, XmlNode aParentNode)
        {
            var lResult = new List<XmlNode>();
            if (aParentNode != null)
            {
                foreach (XmlNode lNode in aParentNode.ChildNodes)
                {
                    if (IsNamed(lNode, aNodeName, false))
                    {
                        lResult.Add(lNode);
                    }
                }
            }

            return lResult;
        }

        /// <summary>
        /// Text of the child named aNodeName, or aDefault (as text) when there is none.
        /// </summary>
        public static string ReadSingleNodeValue(XmlNode aParentNode, string aNodeName, object aDefault)
        {
            XmlNode lNode = FindNodeNonRecursive(aNodeName, aParentNode);
            if (lNode == null)
            {
                return Convert.ToString(aDefault, CultureInfo.InvariantCulture);
            }

            return lNode.InnerText;
        }

        /// <summary>
        /// Appends a new element aNodeName holding aValue as text to aParentNode, and returns it.
        /// </summary>
        public static XmlElement WriteNode(XmlDocument aXMLDoc, XmlNode aParentNode, string aNodeName, string aValue)
        {
            XmlElement lNode = aXMLDoc.CreateElement(aNodeName);
            if (!string.IsNullOrEmpty(aValue))
            {
                lNode.InnerText = aValue;
            }

            aParentNode.AppendChild(lNode);
            return lNode;
        }

        /// <summary>
        /// Numbers are written in invariant format, dates as yyyy-MM-ddTHH:mm:ss.
        /// </summary>
        public static XmlElement WriteNode(XmlDocument aXMLDoc, XmlNode aParentNode, string aNodeName, object aValue)
        {
            return WriteNode(aXMLDoc, aParentNode, aNodeName, ValueToText(aValue));
        }

        /// <summary>
        /// Writes the node only when aValue is not zero; returns null when nothing was written.
        /// </summary>
        public static XmlElement WriteNodeNotZero(XmlDocument aXMLDoc, XmlNode aParentNode, string aNodeName, double aValue)
        {
            if (aValue == 0)
            {
                return null;
            }

            return WriteNode(aXMLDoc, aParentNode, aNodeName, aValue);
        }

        /// <summary>
        /// As WriteNode, with the parent first.
        /// </summary>
        public static XmlElement AddNode(XmlNode aParentNode, XmlDocument aXMLDoc, string aNodeName, string aValue)
        {
            return WriteNode(aXMLDoc, aParentNode, aNodeName, aValue);
        }

        public static XmlElement AddNode(XmlNode aParentNode, XmlDocument aXMLDoc, string aNodeName)
        {
            return WriteNode(aXMLDoc, aParentNode, aNodeName, "");
        }

        /// <summary>
        /// Sets attribute aName of aNode to aValue, creating it if needed, and returns it.
        /// </summary>
        public static XmlAttribute WriteAttribute(XmlDocument aXMLDoc, XmlNode aNode, string aName, string aValue)
        {
            XmlAttribute lAttribute = aNode.Attributes[aName];
            if (lAttribute == null)
            {
                lAttribute = aXMLDoc.CreateAttribute(aName);
                aNode.Attributes.Append(lAttribute);
            }

            lAttribute.Value = aValue ?? "";
            return lAttribute;
        }

        public static XmlAttribute WriteAttribute(XmlDocument aXMLDoc, XmlNode aNode, string aName, DateTime aValue)
        {
            return WriteAttribute(aXMLDoc, aNode, aName, aValue.ToString(XML_DATE_FORMAT));
        }

        /// <summary>
        /// Creates the attribute without attaching it to any element; the caller appends it.
        /// </summary>
        public static XmlAttribute WriteAttribute(XmlDocument aXMLDoc, string aName, string aValue)
        {
            XmlAttribute lAttribute = aXMLDoc.CreateAttribute(aName);
            lAttribute.Value = aValue ?? "";
            return lAttribute;
        }

        /// <summary>
        /// Attribute aName of aNode, or null.
        /// </summary>
        public static XmlAttribute FindAttribute(string aName, XmlNode aNode)
        {
            if (aNode == null || aNode.Attributes == null)
            {
                return null;
            }

            return aNode.Attributes[aName];
        }

        public static string FindAttributeValue(string aName, XmlNode aNode, string aDefault)
        {
            XmlAttribute lAttribute = FindAttribute(aName, aNode);
            if (lAttribute == null)
            {
                return aDefault;
            }

            return lAttribute.Value;
        }

        public static string ReadAttribute(XmlNode aNode, string aName, string aDefault)
        {
            return FindAttributeValue(aName, aNode, aDefault);
        }

        /// <summary>
        /// Puts the declaration the server expects at the top of the document; an existing
        /// declaration is kept.
        /// </summary>
        public static void AddXMLDeclaration(this XmlDocument aXMLDoc)
        {
            if (aXMLDoc.FirstChild is XmlDeclaration)
            {
                return;
            }

            XmlDeclaration lDeclaration = aXMLDoc.CreateXmlDeclaration("1.0", "windows-1252", "yes");
            aXMLDoc.InsertBefore(lDeclaration, aXMLDoc.FirstChild);
        }

        private static bool IsNamed(XmlNode aNode, string aNodeName, bool aIgnoreCase)
        {
            if (aNode.NodeType != XmlNodeType.Element)
            {
                return false;
            }

            return string.Equals(aNode.Name, aNodeName, aIgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }

        private static void AddNodes(string aNodeName, XmlNodeList aNodes, List<XmlNode> aResult)
        {
            foreach (XmlNode lNode in aNodes)
            {
                if (IsNamed(lNode, aNodeName, false))
                {
                    aResult.Add(lNode);
                }

                AddNodes(aNodeName, lNode.ChildNodes, aResult);
            }
        }

        private static string ValueToText(object aValue)
        {
            if (aValue is DateTime)
            {
                return ((DateTime)aValue).ToString(XML_DATE_FORMAT);
            }

            return Convert.ToString(aValue, CultureInfo.InvariantCulture);
        }
    }
}
