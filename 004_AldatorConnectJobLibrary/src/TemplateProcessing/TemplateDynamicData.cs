/*
 * Holds a dynamic data control: a gray "Work" button whose job data is a set of item lists keyed
 * by template name. LoadTemplateXML builds the button and reads the name, caption and job-sheet
 * settings from the template XML. LoadJobXML rebuilds the item lists from a job's saved "data"
 * node, and SaveJobXML writes them back in the same shape, so the two form a round trip. Other
 * code can read or replace the lists through DataListCollection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Xml;

using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    public class TemplateDynamicData : TemplateControl
    {
        #region Local Variables
        private Android.Widget.Button m_button;

        /// <summary>
        /// Caption from the "labeltext" element; it is null until one is read, and it is applied to
        /// the button only when not empty.
        /// </summary>
        private string m_buttonText;
        private Android.Content.Context m_context;
        // Empty until LoadJobXML reads the job's data, so a job that held none still saves.
        private Dictionary<string, TemplateControlDataList> m_dataListCollection = new Dictionary<string, TemplateControlDataList>();
        #endregion

        public Android.Widget.Button DynamicDataButton
        {
            get { return m_button; }
        }

        #region Overrides
        public override string ValidateControl()
        {
            return "";
        }

        public override List<TemplateResults> GetSelectedDataForControls()
        {
            List<TemplateResults> tResults = new List<TemplateResults>();
            return tResults;
        }

        public override string GetCurrentData(bool jobDone = false)
        {
            return Value;
        }
        #endregion

        /// <summary>
        /// Type and DisplayOnJobSheet get defaults here; a "displayonjobsheet" element in the
        /// template replaces the latter.
        /// </summary>
        public TemplateDynamicData(TemplatePage parentPage)
            : base(parentPage)
        {
            this.Type = "custom";
            this.DisplayOnJobSheet = "jsnone";
        }

        /// <summary>
        /// Create the information for the Template control once the Template XML has been returned from
        /// the server
        /// </summary>
        /// <param name="templateNode"></param>
        /// <param name="context"></param>
        public void LoadTemplateXML(XmlNode templateNode, Android.Content.Context context)
        {
            this.TemplateNode = templateNode;

            // The button is made before the elements are read; only a non-empty "labeltext"
            // replaces its "Work" caption, after the loop.
            m_button = ParentPage.AllocateButton();
            if (m_button == null)
            {
                #region Create button if no stocked items are available.
                m_button = new Android.Widget.Button(context);
                #endregion Create button if no stocked items are available.
            }
            m_button.SetBackgroundColor(Android.Graphics.Color.Gray);
            m_button.Text = "Work";
            m_button.SetTextColor(Android.Graphics.Color.Black);
            this.Controls.Add(m_button);

            m_context = context;

            // Children are iterated as XmlNode, so a comment child does not break the loop; its
            // name "#comment" reaches the default branch and is logged as unknown.
            foreach (XmlNode node in templateNode.ChildNodes)
            {
                String aNodeName = node.Name;
                switch (aNodeName)
                {
                    // Position elements are ignored here, so Position keeps whatever the base
                    // control holds.
                    case "sourcequery":                                         break;
                    case "labelsizepos":                                        break;
                    case "labelposition":                                       break;
                    case "left":                                                break;					
                    case "top":                                                 break;					
                    case "width":                                               break;					
                    case "height":                                              break;					
                    case "controltype":                                         break;
                    case "data":                                                break;
                    case "despatchervisible":                                   break;
                    case "linkedlistview":                                      break;
                    case "sourcefield":                                         break;
                    case "reset":                                               break;

                    case "jobsheetorder":
                        this.LoadJobSheetOrder(node.InnerText);
                        break;

                    case "name":
                        this.Name = node.InnerText;
                        break;

                    case "labeltext":
                        m_buttonText = node.InnerText;
                        this.LabelTextJobSheet = m_buttonText;
                        break;

                    case "displayonjobsheet":
                        this.DisplayOnJobSheet = node.InnerText;
                        break;
                    
                    case "handheldedit":
                        HandHeldEditMode = Types.ToEHandHeldEditMode( node.InnerText );
                        break;

                    default:
                        {
                            String errMesg = "Unknown XMLNode [" + node.Name + "] in TemplateDynamicData";

                            Log.WriteLog(errMesg, ELogType.Template);

                            if (TSetupBase.GeneralInfo.IsBetaVersion)
                            {
                                AlertHandler.SendAlert(6607, errMesg, EAlertLocation.Starup);
                            }
                            break;
                        }
                }// switch
            }// foreach

            // For example, labeltext "Extra work" recaptions the button, while an empty labeltext
            // leaves "Work" but still sets LabelTextJobSheet to the empty string.
            if (m_buttonText != null && m_buttonText != "")
            {
                this.m_button.Text = m_buttonText;
            }
        }

        /// <summary>
        /// Writes one element named after the control with type="custom", holding a "data" node.
        /// Each list item becomes a child "item" node (template="name") with one node per field,
        /// as LoadJobXML reads them back.
        /// </summary>
        public override void SaveJobXML(ref XmlElement eJobData, XmlDocument xDoc, bool jobDone = false)
        {
            // CreateElement needs Name to be a valid XML name; a name containing a space, for
            // example, throws here.
            XmlElement eCustom          = xDoc.CreateElement(Name);

            XmlAttribute xAttType       = xDoc.CreateAttribute("type");
            xAttType.Value              = "custom";
            eCustom.Attributes.Append(xAttType);
            // The element and its "data" child are written even when DataListCollection is empty,
            // so an empty control saves as an empty data node.
            eJobData.AppendChild(eCustom);

            XmlNode aDataNode           = XMLFuncs.AddNode( eCustom, xDoc, "data", "");

            // Templates come out in the dictionary's enumeration order and items keep their list
            // order; LoadJobXML regroups items by the template attribute, so the interleaving
            // between templates does not matter.
            foreach (string aTemplateName in DataListCollection.Keys)
            {
                foreach (TemplateControlDataListItem aTemplateItem in DataListCollection[aTemplateName])
                {
                    XmlNode aTemplateItemNode = XMLFuncs.AddNode(aDataNode, xDoc, "item", "");
                    XMLFuncs.WriteAttribute(xDoc, aTemplateItemNode, "template", aTemplateName);

                    foreach (Aldator.Connect.JobLibrary.JobData.Field aField in aTemplateItem.Detail)
                    {
                        XMLFuncs.AddNode(aTemplateItemNode, xDoc, aField.Name, aField.Value);
                    }
                }// Each data item in a single template
            }// Each template in the job
        }

        /// <summary>
        /// The setter replaces the whole collection; LoadJobXML uses it to discard any earlier
        /// lists.
        /// </summary>
        public Dictionary<string, TemplateControlDataList> DataListCollection
        {
            get 
            {
                return m_dataListCollection;
            }
            set 
            {
                m_dataListCollection = value;
            }
        }

        /// <summary>
        /// Expects the control's saved element. Every call starts from an empty collection, so
        /// lists loaded before are dropped; without a "data" child the control ends up with no
        /// lists.
        /// </summary>
        public void LoadJobXML(XmlElement nData)
        {
            DataListCollection = new Dictionary<string, TemplateControlDataList>();

            XmlNode eData = XMLFuncs.FindNodeNonRecursive("data", nData);
            if (eData != null)
            {
                List<XmlNode> aList = XMLFuncs.FindNodesNonRecursive("item", eData);

                foreach (XmlNode aNode in aList)
                {
                    String aTemplateName = XMLFuncs.ReadAttribute(aNode, "template", "");

                    // An item whose template name reads as empty is skipped, and its fields are
                    // lost.
                    if (aTemplateName != "")
                    {
                        TemplateControlDataList tList;
                        // Items that share a template name go into one list in document order; for
                        // example, items templated A, B, A give A with two items and B with one.
                        if (DataListCollection.ContainsKey(aTemplateName))
                        {
                            tList = DataListCollection[aTemplateName];
                        }
                        else
                        {
                            tList = new TemplateControlDataList( this );

                            DataListCollection.Add(aTemplateName, tList);
                        }

                        TemplateControlDataListItem aItem = LoadListItem(aNode);
                        tList.Add(aItem);
                    }
                }// foreach list entry
            }
        }

        /// <summary>
        /// Every child node becomes one field, named after the node and holding its inner text; a
        /// text child directly inside the item would become a field named "#text".
        /// </summary>
        private TemplateControlDataListItem LoadListItem(XmlNode itemNode)
        {
            TemplateControlDataListItem aOut = new TemplateControlDataListItem();
            foreach (XmlNode aNode in itemNode.ChildNodes)
            {
                Aldator.Connect.JobLibrary.JobData.Field aField = new Aldator.Connect.JobLibrary.JobData.Field();
                aOut.Detail.Add( aField );
                aField.Name = aNode.Name;
                aField.Value = aNode.InnerText;
            }
            return aOut;
        }
    }
}
