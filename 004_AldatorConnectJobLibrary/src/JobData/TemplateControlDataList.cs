using System.Linq;
using System.Collections.Generic;
using System.Xml;
using Aldator.Connect.JobLibrary.TemplateProcessing;

namespace Aldator.Connect.JobLibrary.JobData
{
    /// <summary>
    /// The rows of a list view (or of one template of a dynamic data control). In the job XML it
    /// is an element named after the control, with type = ControlType and an "items" child holding
    /// the rows, the same shape as TemplateControlTaskList's.
    /// </summary>
    public class TemplateControlDataList : List<TemplateControlDataListItem>
    {
        public const string XML_ITEMS_NODE_NAME = "items";

        private TemplateControl m_Owner;
        private string m_Name = "";
        private string m_ControlType = "listview";

        public TemplateControlDataList(TemplateControl aOwner)
        {
            m_Owner = aOwner;
        }

        public TemplateControl Owner
        {
            get { return m_Owner; }
        }

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public string ControlType
        {
            get { return m_ControlType; }
            set { m_ControlType = value; }
        }

        public bool IsThereAnItemOfGivenStatus(DisplayOptionType aStatus)
        {
            return this.Any(i => i.AndroidStatus == aStatus);
        }

        /// <summary>
        /// Null when the list has no name, as no element can carry it. When the job is done, the
        /// rows marked Delete (replaced by a swapped copy) are left out.
        /// </summary>
        public XmlElement SaveXML(XmlDocument aXmlDoc, bool aJobDone = false)
        {
            if (Name == null || Name == "")
                return null;

            XmlElement eList = aXmlDoc.CreateElement(Name);
            eList.SetAttribute("type", ControlType);
            XmlElement eItems = aXmlDoc.CreateElement(XML_ITEMS_NODE_NAME);
            eList.AppendChild(eItems);
            foreach (TemplateControlDataListItem item in this)
            {
                if (aJobDone && item.AndroidStatus == DisplayOptionType.Delete)
                    continue;
                eItems.AppendChild(item.SaveXML(aXmlDoc));
            }
            return eList;
        }

        /// <summary>
        /// Replaces the rows with those of a list element written by SaveXML.
        /// </summary>
        public void LoadXML(XmlNode aListNode)
        {
            Clear();
            foreach (XmlNode nItems in aListNode.ChildNodes)
            {
                if (nItems.Name != XML_ITEMS_NODE_NAME)
                    continue;
                foreach (XmlNode nItem in nItems.ChildNodes)
                {
                    if (nItem.Name != TemplateControlDataListItem.XML_ITEM_NODE_NAME)
                        continue;
                    TemplateControlDataListItem item = new TemplateControlDataListItem();
                    item.LoadXML(nItem);
                    Add(item);
                }
            }
        }
    }
}
