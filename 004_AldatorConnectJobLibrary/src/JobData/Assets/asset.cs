/*
 * Holds one asset as fixed fields plus a list of template key/value items, and converts it to and
 * from an asset XML element. SaveToXML writes one child element per fixed field, then one element
 * per template item named by its key. LoadFromXML maps known element names back to the fixed
 * fields and puts every other element into TemplateData. IsAssetValid asks
 * AssetDataManager.IsItemValid about each template item using this asset's template name, so
 * validation depends on that class's shared mandatory-field cache.
 */
using System;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;

namespace Aldator.Connect.JobLibrary.JobData.Assets
{
    public class Asset
    {
        #region Constructors

        public Asset()
        {
        }

        #endregion Constructors

        #region Properties

        private int m_assetId;

        public int AssetId
        {
            get { return m_assetId; }
            set { m_assetId = value; }
        }

        private string m_template;

        public string Template
        {
            get { return m_template; }
            set { m_template = value; }
        }

        private string m_assetType;

        public string AssetType
        {
            get { return m_assetType; }
            set { m_assetType = value; }
        }

        private string m_assetSubType;

        public string AssetSubType
        {
            get { return m_assetSubType; }
            set { m_assetSubType = value; }
        }

        private string m_location;

        public string Location
        {
            get { return m_location; }
            set { m_location = value; }
        }

        private string m_description;

        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }

        private string m_make;

        public string Make
        {
            get { return m_make; }
            set { m_make = value; }
        }

        private string m_model;

        public string Model
        {
            get { return m_model; }
            set { m_model = value; }
        }

        private string m_category;

        public string Category
        {
            get { return m_category; }
            set { m_category = value; }
        }

        private string m_subCategory;

        public string SubCategory
        {
            get { return m_subCategory; }
            set { m_subCategory = value; }
        }

        /// <summary>
        /// Starts as an empty list, so LoadFromXML and IsAssetValid can use it before anything is
        /// assigned. LoadFromXML appends to it and does not clear it first.
        /// </summary>
        private AssetTemplateItemList m_templateData = new AssetTemplateItemList();

        public AssetTemplateItemList TemplateData
        {
            get { return m_templateData; }
            set { m_templateData = value; }
        }

        private AssetStatus m_status;

        public AssetStatus Status
        {
            get { return m_status; }
            set { m_status = value; }
        }

        #endregion Properties

        /// <summary>
        /// Any exception inside the try sends an alert and returns the node built so far without
        /// its remaining children, or null if the asset element was never created.
        /// </summary>
        public XmlNode SaveToXML(XmlDocument xDoc)
        {
            XmlNode node = null;
            try
            {
                node = xDoc.CreateElement("asset");

                XmlElement subNode = xDoc.CreateElement("assetid");
                subNode.InnerText = AssetId.ToString();
                node.AppendChild(subNode);

                subNode = xDoc.CreateElement("template");
                subNode.InnerText = Template;
                node.AppendChild(subNode);

                subNode = xDoc.CreateElement("assettype");
                subNode.InnerText = AssetType;
                node.AppendChild(subNode);

                subNode = xDoc.CreateElement("assetsubtype");
                subNode.InnerText = AssetSubType;
                node.AppendChild(subNode);

                subNode = xDoc.CreateElement("location");
                subNode.InnerText = Location;
                node.AppendChild(subNode);

                subNode = xDoc.CreateElement("description");
                subNode.InnerText = Description;
                node.AppendChild(subNode);

                subNode = xDoc.CreateElement("make");
                subNode.InnerText = Make;
                node.AppendChild(subNode);

                subNode = xDoc.CreateElement("model");
                subNode.InnerText = Model;
                node.AppendChild(subNode);

                subNode = xDoc.CreateElement("category");
                subNode.InnerText = Category;
                node.AppendChild(subNode);

                subNode = xDoc.CreateElement("subcategory");
                subNode.InnerText = SubCategory;
                node.AppendChild(subNode);

                subNode = xDoc.CreateElement("status");
                // Written as the lowercase enum name; LoadFromXML reads it back with
                // TConverting.EnumParse, which falls back to UnChanged.
                subNode.InnerText = Status.ToString().ToLower();
                node.AppendChild(subNode);

                foreach (AssetTemplateItem item in TemplateData)
                {
                    // Each key becomes an element name, so a key that is not a valid XML name
                    // throws here and ends the save at that item.
                    subNode = xDoc.CreateElement(item.Key);
                    subNode.InnerText = item.Value;
                    node.AppendChild(subNode);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5890, "A problem occurred saving an asset to XML", ex, ELogLevel.Error);
            }

            return node;
        }

        /// <summary>
        /// Element names are compared after ToLower, so "AssetId" and "assetid" both set AssetId. A
        /// failure partway keeps the fields already set and sends an alert.
        /// </summary>
        public void LoadFromXML(XmlNode assetNode)
        {
            try
            {
                foreach (XmlNode node in assetNode.ChildNodes)
                {
                    switch (node.Name.ToLower())
                    {
                        case "assetid":
                        {
                            AssetId = TConverting.ToInt(node.InnerText);
                            break;
                        }
                        case "template":
                        {
                            Template = node.InnerText;
                            break;
                        }
                        case "assetsubtype":
                        {
                            AssetSubType = node.InnerText;
                            break;
                        }
                        case "assettype":
                        {
                            AssetType = node.InnerText;
                            break;
                        }
                        case "location":
                        {
                            Location = node.InnerText;
                            break;
                        }
                        case "description":
                        {
                            Description = node.InnerText;
                            break;
                        }
                        case "make":
                        {
                            Make = node.InnerText;
                            break;
                        }
                        case "model":
                        {
                            Model = node.InnerText;
                            break;
                        }
                        case "category":
                        {
                            Category = node.InnerText;
                            break;
                        }
                        case "subcategory":
                        {
                            SubCategory = node.InnerText;
                            break;
                        }
                        case "status":
                        {
                            Status = (AssetStatus)TConverting.EnumParse(node.InnerText, AssetStatus.UnChanged, 5904);
                            break;
                        }
                        default:
                        {
                            // Any element not named above lands here, including template items
                            // written by SaveToXML. A template item whose key equals one of the
                            // fixed names is read into that field instead.
                            TemplateData.Add(new AssetTemplateItem(node.Name, node.InnerText));
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5889, "A problem occurred loading an asset", ex, ELogLevel.Error);
            }
        }

        /// <summary>
        /// A Retired asset is valid whatever its data. Otherwise the first template item that
        /// IsItemValid rejects returns false, and an empty TemplateData returns true. Example:
        /// items serial="" and colour="red", with serial forced in this template, give false.
        /// </summary>
        public bool IsAssetValid()
        {
            if (Status == AssetStatus.Retired)
            {
                return true;
            }

            for (int a = 0; a < TemplateData.Count; a++)
            {
                AssetTemplateItem item = TemplateData[a];
                if (AssetDataManager.IsItemValid(item, this.m_template) == false)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
