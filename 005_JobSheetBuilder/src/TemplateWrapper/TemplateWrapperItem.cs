/*
 * Holds one template item and builds its list-view field lists from XML. GetListViewDisplayFields
 * reads a "displayfields" child into (description, name) pairs and skips invisible or unnamed
 * entries. GetAndroidDisplayFields reads another named child and looks up each entry's display
 * name, by template name, in a list like the one GetListViewDisplayFields returns. Either
 * constructor then stores the lists in a new ListViewFields. Type, Name, DisplayOnJobSheet,
 * LabelText and ListViewFields can only be set by a constructor; the other properties stay
 * settable.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;

namespace JobSheetBuilder.TemplateWrapper
{
    public class TemplateWrapperItem : ITemplateWrapperItem
    {
        /// <summary>
        /// Static readonly only stops the field being reassigned; the list's contents are shared by
        /// all callers and can still be changed.
        /// </summary>
        public static readonly List<string> ListViewTypes = new List<string>
        {
            "datalist", "tasklist", "listview", "itemlist", "orderslist"
        };

        private string m_type;
        private string m_name;
        private string m_displayOnJobSheet;
        private int m_jobSheetOrder;
        private string m_labelText;
        private ListViewFields m_listViewFields;
        private AssetsTemplateDataContainer m_assetsTemplateData;
        private string m_templateText;

        private bool m_readOnly;
        private bool m_classicTable;

        private string m_textColour;
        public string Type
        {
            get => m_type;
            private set => m_type = value;
        }
        public string Name
        {
            get => m_name;
            private set => m_name = value;
        }
        public string DisplayOnJobSheet
        {
            get => m_displayOnJobSheet;
            private set => m_displayOnJobSheet = value;
        }
        public int JobSheetOrder
        {
            get => m_jobSheetOrder;
            set => m_jobSheetOrder = value;
        }
        public string LabelText
        {
            get => m_labelText;
            private set => m_labelText = value;
        }
        public ListViewFields ListViewFields
        {
            get => m_listViewFields;
            private set => m_listViewFields = value;
        }

        public AssetsTemplateDataContainer AssetsTemplateData
        {
            get => m_assetsTemplateData;
            set => m_assetsTemplateData = value;
        }

        public string TemplateText
        {
            get => m_templateText;
            set => m_templateText = value;
        }

        public bool ReadOnly
        {
            get => m_readOnly;
            set => m_readOnly = value;
        }
        public bool ClassicTable
        {
            get => m_classicTable;
            set => m_classicTable = value;
        }

        public string TextColour
        {
            get => m_textColour;
            set => m_textColour = value;
        }

        public string PageName
        {
            get => m_pageName;
            set => m_pageName = value;
        }

        private string m_pageName;

        /// <summary>
        /// DisplayOnJobSheet is stored in lower case, so comparisons against it must use lower-case
        /// values.
        /// </summary>
        public TemplateWrapperItem(string type, string name, string pageName, string displayOnJobSheet, string labelText, int jobSheetOrder, 
            List<ListViewDisplayField> listViewDisplayFields, List<ListViewDisplayField> androidDisplayFields,
            List<ListViewDisplayField> androidExtraDisplayFields, List<ListViewDisplayField> androidChildDisplayFields,
            List<ListViewDisplayField> androidChildExtraDisplayFields)
        {
            Type = type;
            Name = name;
            PageName = pageName;
            // Throws NullReferenceException if displayOnJobSheet is null, so callers must pass a
            // string, even an empty one.
            DisplayOnJobSheet = displayOnJobSheet.ToLower();
            LabelText = labelText;
            JobSheetOrder = jobSheetOrder;

            // The initializer runs after the parameterless ListViewFields constructor, so its
            // default empty lists are replaced by the arguments exactly as passed, nulls included.
            ListViewFields = new ListViewFields
            {
                ListViewDisplayFields = listViewDisplayFields,
                AndroidDisplayFields = androidDisplayFields,
                AndroidExtraDisplayFields = androidExtraDisplayFields,
                AndroidChildDisplayFields = androidChildDisplayFields,
                AndroidChildExtraDisplayFields = androidChildExtraDisplayFields
            };
        }

        //constructor for asset-forms
        public TemplateWrapperItem(string type, string name, string pageName, string displayOnJobSheet, string labelText, int jobSheetOrder,
            List<ListViewDisplayField> listViewDisplayFields, List<ListViewDisplayField> androidDisplayFields,
            List<ListViewDisplayField> androidExtraDisplayFields, AssetsTemplateDataContainer assetTemplateData, List<ListViewDisplayField> androidChildDisplayFields,
            List<ListViewDisplayField> androidChildExtraDisplayFields) : this (type, name, pageName, displayOnJobSheet, labelText, jobSheetOrder, listViewDisplayFields,
            androidDisplayFields, androidExtraDisplayFields, androidChildDisplayFields, androidChildExtraDisplayFields)
        {
            // Runs after the chained constructor has set everything else; note that
            // assetTemplateData comes before the two child lists in this overload's parameters.
            AssetsTemplateData = assetTemplateData;
        }

        /// <summary>
        /// For example, Name "Notes" and Type "textbox" give "Notes; textbox".
        /// </summary>
        public override string ToString()
        {
            return Name + "; " + Type;
        }


        /// <summary>
        /// Returns the first direct child whose Name matches exactly, case-sensitive, or null;
        /// grandchildren are not searched.
        /// </summary>
        static XmlNode GetNode(XmlNode parentNode, string nodeName)
        {
            foreach (XmlNode childNode in parentNode.ChildNodes)
            {
                if (childNode.Name == nodeName)
                {
                    return childNode;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns an empty list when the named child is absent; otherwise adds one field for each
        /// child entry that yields a name node.
        /// </summary>
        public static List<ListViewDisplayField> GetAndroidDisplayFields(XmlNode xmlNode, string parentNodeName, List<ListViewDisplayField> originalLVDisplayFields)
        {
            List<ListViewDisplayField> fields = new List<ListViewDisplayField>();

            XmlNode displayFieldsElement = GetNode(xmlNode, parentNodeName);

            if (displayFieldsElement != null)
            {
                // Declared outside the loop, so it keeps its value from one display field to the
                // next.
                XmlNode nameNode = null;
                foreach (XmlNode displayField in displayFieldsElement)
                {
                    // Reset for every display field, so it is still empty when the fallback branch
                    // below reads it.
                    string lastVisibleName = "";
                    foreach (XmlNode node in displayField.ChildNodes)
                    {
                        // If a field has several "name" children, the last one is kept.
                        if (node.Name == "name")
                        {
                            nameNode = node;
                        }
                    }

                    if (nameNode != null)
                    {
                        // SingleOrDefault throws InvalidOperationException when two original
                        // fields share this template name.
                        ListViewDisplayField originalLVDF = originalLVDisplayFields.SingleOrDefault(l => l.TemplateName == nameNode.InnerText);
                        string name;

                        // A match with an empty DisplayName is treated like no match.
                        if (originalLVDF != null && originalLVDF.DisplayName != "")
                        {
                            name = originalLVDF.DisplayName;
                        }
                        else
                        {
                            name = lastVisibleName;
                        }

                        lastVisibleName = nameNode.InnerText;
                        // For example, name "Qty" with an original field ("Quantity", "Qty") adds
                        // ("Quantity", "Qty"); with no match it adds ("", "Qty").
                        fields.Add(new ListViewDisplayField(name, lastVisibleName));
                    }
                }
            }

            return fields;
        }

        /// <summary>
        /// Returns one (description, name) field for each visible, named entry under
        /// "displayfields", in document order, and an empty list when that child is absent.
        /// </summary>
        public static List<ListViewDisplayField> GetListViewDisplayFields(XmlNode xmlNode)
        {
            List<ListViewDisplayField> fields = new List<ListViewDisplayField>();

            XmlNode displayFieldsElement = GetNode(xmlNode, "displayfields");

            if (displayFieldsElement != null)
            {
                foreach (XmlNode displayField in displayFieldsElement)
                {
                    XmlNode visibilityNode = null;
                    XmlNode nameNode = null;
                    XmlNode descriptionNode = null;

                    string description = "";
                    string name = "";

                    // Later children of the same name overwrite earlier ones, so the last name,
                    // description or visibility wins.
                    foreach (XmlNode node in displayField.ChildNodes)
                    {
                        if (node.Name == "name")
                        {
                            nameNode = node;
                        }
                        else if (node.Name == "description")
                        {
                            descriptionNode = node;
                        }
                        else if (node.Name == "visibility")
                        {
                            visibilityNode = node;
                        }

                    }
                    // Only the exact, case-sensitive text "invisible" hides an entry; a missing
                    // visibility node counts as visible.
                    if (visibilityNode == null || visibilityNode.InnerText != "invisible")
                    {
                        // Entries without a name are skipped, even when visible.
                        if (nameNode != null)
                        {
                            name = nameNode.InnerText;

                            // A missing or empty description falls back to the name, so the
                            // display name is never blank unless the name is.
                            if (descriptionNode == null || descriptionNode.InnerText == "")
                            {
                                description = name;
                            }
                            else
                            {
                                description = descriptionNode.InnerText;
                            }

                            // For example, name "Qty" with description "Quantity" adds
                            // ("Quantity", "Qty"); with no description it adds ("Qty", "Qty").
                            fields.Add(new ListViewDisplayField(description, name));
                        }
                    }
                }
            }

            return fields;
        }
    }
}
