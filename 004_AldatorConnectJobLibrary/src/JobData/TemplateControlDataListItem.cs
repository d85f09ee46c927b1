using System;
using System.Collections.Generic;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.JobLibrary.TemplateProcessing;

namespace Aldator.Connect.JobLibrary.JobData
{
    /// <summary>
    /// One row of a list view: its fields (Detail), the fields shown in its pop-up, and how it
    /// stands on the device. In the job XML it is an "item" element holding one element per
    /// field, with its state as attributes.
    /// </summary>
    public class TemplateControlDataListItem
    {
        public const string XML_ITEM_NODE_NAME = "item";
        public const string XML_POPUPITEM_NODE_NAME = "popupitem";
        private const string ATTACHMENTS_FIELD_NAME = "attachments";

        private FieldList m_Detail = new FieldList();
        private List<TemplateControlDataListPopupItem> m_PopupItems = new List<TemplateControlDataListPopupItem>();

        public FieldList Detail
        {
            get { return m_Detail; }
        }

        public List<TemplateControlDataListPopupItem> PopupItems
        {
            get { return m_PopupItems; }
        }

        public DisplayOptionType AndroidStatus { get; set; }

        /// <summary>
        /// Set for rows the user added on the device; only these may be deleted there.
        /// </summary>
        public bool AddedOnPDA { get; set; }

        /// <summary>
        /// Set when the user has changed the row (grids save or mark only changed rows).
        /// </summary>
        public bool DataChanged { get; set; }

        public bool Valid { get; set; }

        /// <summary>
        /// Runtime only: set once a click on the row has been handled.
        /// </summary>
        public bool ClickEventProcessed { get; set; }

        public TemplateControlDataListItem()
        {
            AddedOnPDA = false;
            DataChanged = false;
            Valid = true;
            ClickEventProcessed = false;
        }

        public Field GetDetailWithName(string aName)
        {
            return Detail.GetFieldWithGivenName(aName);
        }

        /// <summary>
        /// The first pop-up field of that name, ignoring case, or null.
        /// </summary>
        public Field GetPopUpFieldWithGivenName(string aName)
        {
            foreach (TemplateControlDataListPopupItem popup in PopupItems)
            {
                Field field = popup.Detail.GetFieldWithGivenName(aName);
                if (field != null)
                {
                    return field;
                }
            }
            return null;
        }

        /// <summary>
        /// The attachment file names held in the row's "attachments" field, a comma separated
        /// list.
        /// </summary>
        public List<string> GetAttachments()
        {
            List<string> attachments = new List<string>();
            Field field = GetDetailWithName(ATTACHMENTS_FIELD_NAME);
            if (field != null && field.Value != null)
            {
                foreach (string name in field.Value.Split(','))
                {
                    if (name.Trim() != "")
                    {
                        attachments.Add(name.Trim());
                    }
                }
            }
            return attachments;
        }

        public XmlElement SaveXML(XmlDocument aXmlDoc)
        {
            XmlElement eItem = aXmlDoc.CreateElement(XML_ITEM_NODE_NAME);
            eItem.SetAttribute("status", AndroidStatus.ToString());
            eItem.SetAttribute("addedonpda", AddedOnPDA ? "Y" : "N");
            eItem.SetAttribute("datachanged", DataChanged ? "Y" : "N");
            eItem.SetAttribute("valid", Valid ? "Y" : "N");
            foreach (Field field in Detail)
            {
                XMLFuncs.AddNode(eItem, aXmlDoc, field.Name, field.Value);
            }
            foreach (TemplateControlDataListPopupItem popup in PopupItems)
            {
                XmlNode ePopup = XMLFuncs.AddNode(eItem, aXmlDoc, XML_POPUPITEM_NODE_NAME, "");
                foreach (Field field in popup.Detail)
                {
                    XMLFuncs.AddNode(ePopup, aXmlDoc, field.Name, field.Value);
                }
            }
            return eItem;
        }

        /// <summary>
        /// Each child element is a field, except "popupitem" elements, whose children are the
        /// fields of one pop-up item. Missing attributes leave the defaults.
        /// </summary>
        public void LoadXML(XmlNode aItemNode)
        {
            foreach (XmlAttribute attribute in aItemNode.Attributes)
            {
                switch (attribute.Name)
                {
                    case "status":
                        AndroidStatus = (DisplayOptionType)TConverting.EnumParse(attribute.Value, AndroidStatus, 7102);
                        break;
                    case "addedonpda":
                        AddedOnPDA = TConverting.ToBoolean(attribute.Value, false);
                        break;
                    case "datachanged":
                        DataChanged = TConverting.ToBoolean(attribute.Value, false);
                        break;
                    case "valid":
                        Valid = TConverting.ToBoolean(attribute.Value, true);
                        break;
                }
            }
            foreach (XmlNode node in aItemNode.ChildNodes)
            {
                if (node.NodeType != XmlNodeType.Element)
                    continue;

                if (node.Name == XML_POPUPITEM_NODE_NAME)
                {
                    TemplateControlDataListPopupItem popup = new TemplateControlDataListPopupItem();
                    PopupItems.Add(popup);
                    foreach (XmlNode popupField in node.ChildNodes)
                    {
                        if (popupField.NodeType == XmlNodeType.Element)
                        {
                            popup.Detail.Add(new Field { Name = popupField.Name, Value = popupField.InnerText });
                        }
                    }
                }
                else
                {
                    Detail.Add(new Field { Name = node.Name, Value = node.InnerText });
                }
            }
        }
    }

    /// <summary>
    /// The fields of one entry of a list item's pop-up.
    /// </summary>
    public class TemplateControlDataListPopupItem
    {
        private FieldList m_Detail = new FieldList();

        public FieldList Detail
        {
            get { return m_Detail; }
        }
    }
}
