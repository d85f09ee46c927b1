/*
 * Holds the AndroidDisplayField entries parsed from a template XML element, along with three
 * list-wide settings: a background colour, an invalid-item background colour and the text placed
 * between items. LoadTemplateXML fills the settings and the entries from the same element. Any
 * setting that is missing or empty in the XML keeps the default set on the fields below.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.OS;
using Aldator.Common;
using Aldator.Connect.Common;
using Java.Lang;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    public class AndroidDisplayFieldList : List<AndroidDisplayField>
    {
        public AndroidDisplayFieldList() : base() { }
        public AndroidDisplayFieldList(IEnumerable<AndroidDisplayField> list) :  base(list) { }
        public string BackGroundColour
        {
            get { return m_backGroundColour; }
            set { m_backGroundColour = value; }
        }

        public string InvalidBackGroundColour
        {
            get {return m_invalidBackGroundColour; }
            set {m_invalidBackGroundColour = value; }
        }

        public string ItemSeperator
        {
            get { return m_itemSeperator; }
            set { m_itemSeperator = value; }
        }

        /// <summary>
        /// These defaults stay in force whenever the template omits a value or gives an empty one.
        /// </summary>
        private string m_backGroundColour = "#FFFFFF";
        private string m_invalidBackGroundColour = "#FF0000";
        private string m_itemSeperator = ", ";

        public void LoadTemplateXML(System.Xml.XmlElement nodes)
        {
            System.Xml.XmlNode backgroundColourNode = Aldator.Common.XMLFuncs.FindNodeNonRecursive("backgroundcolour", nodes);
            if (backgroundColourNode != null && backgroundColourNode.InnerText != "")
                this.BackGroundColour = backgroundColourNode.InnerText;
            backgroundColourNode = Aldator.Common.XMLFuncs.FindNodeNonRecursive("invalidbackgroundcolour", nodes);
            if (backgroundColourNode != null && backgroundColourNode.InnerText != "")
                this.InvalidBackGroundColour = backgroundColourNode.InnerText;
            System.Xml.XmlNode itemSeperatorNode = Aldator.Common.XMLFuncs.FindNodeNonRecursive("itemseperator", nodes);
            // The separator tag is accepted under two spellings. The second is looked up only when
            // the first is absent, so if both are present the first wins.
            if (itemSeperatorNode == null)
                itemSeperatorNode = Aldator.Common.XMLFuncs.FindNodeNonRecursive("itemseparator", nodes);
            if (itemSeperatorNode != null && itemSeperatorNode.InnerText != "")
            {
                // The word "space" in any case stands for a single space, e.g. SPACE yields " ".
                // Any other text is used exactly as given.
                if (itemSeperatorNode.InnerText.ToLower() == "space")
                    this.ItemSeperator = " ";
                else
                    this.ItemSeperator = itemSeperatorNode.InnerText;
            }
            // Each displayfield node becomes a new field that loads itself and is appended, so
            // calling this again adds to the entries already held rather than replacing them.
            foreach (System.Xml.XmlNode node in Aldator.Common.XMLFuncs.FindNodes("displayfield", nodes))
            {
                AndroidDisplayField aDF = new AndroidDisplayField();
                aDF.LoadTemplateXML(node);
                this.Add(aDF);
            }
        }
    }

}
