/*
 * Reads an advanced list view's settings from its template XML node into the inherited list view
 * state, adding a parent launch template, barcode formats and a separate set of parent display
 * fields. LoadTemplateXML records the node and type, gets a button from the page or creates one,
 * tags it with a new GUID and adds it to the controls. It then walks each child element by name.
 * Recognised names set properties or hand off to the field loaders, listed names with no effect
 * here are skipped, and any other name is logged. GetPersistFields later picks out the display
 * fields marked persist.
 */
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using Android.Graphics;
using Android.Content;
using Android.Widget;
using Android.Text.Method;
using Android.Views;
using System.Linq;
using Android.Content.Res;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    public class TemplateAdvancedListView : TemplateListView
    {
        #region Variables
        private string m_parentLaunchTemplate;
        private string m_barcodeFormats;
        private AndroidDisplayFieldList m_androidParentDisplayFields;
        #endregion

        #region Properties
        public string ParentLaunchTemplate
        {
            get { return m_parentLaunchTemplate; }
            set
            {
                m_parentLaunchTemplate = value;
            }
        }

        public string BarcodeFormats
        {
            get { return m_barcodeFormats; }
            set { m_barcodeFormats = value; }
        }

        public AndroidDisplayFieldList AndroidParentDisplayFields
        {
            get { return m_androidParentDisplayFields; }
            set { m_androidParentDisplayFields = value; }
        }
        #endregion

        public TemplateAdvancedListView(TemplatePage page)
            : base(page)
        {
        }

        /// <summary>
        /// Declared with new, so it hides the base method: a call made through a TemplateListView
        /// reference runs the base version, not this one.
        /// </summary>
        public new void LoadTemplateXML(XmlNode dataNode, Context context)
        {
            m_context = context;

            try
            {
                TemplateNode = dataNode;

                Type = dataNode.Name;
                DataListCollection.ControlType = dataNode.Name;

                // A button supplied by the page is reused when one is available; a null result
                // falls back to creating a new Button with the given context.
                m_button = ParentPage.AllocateButton();
                if (m_button == null)
                {
                    m_button = new Button(context);
                }
                GUID = Guid.NewGuid().ToString();
                // A new GUID is generated on every load, so loading the same view twice gives its
                // button a different tag value.
                m_button.SetTag(LIST_VIEW_BUTTON_TAG, GUID);
                m_button.SetTextColor(Color.Black);
                Controls.Add(m_button);

                // Every switch case ends with break or continue, and nothing follows the switch
                // inside the loop, so both simply move on to the next child.
                foreach (XmlElement node in dataNode.ChildNodes)
                {
                    switch (node.Name)
                    {
                        case "type":
                            continue;
                        case "name":
                            Name = node.InnerText;
                            // An empty name leaves the collection's existing name unchanged.
                            if (Name != "")
                            {
                                DataListCollection.Name = Name;
                            }
                            break;
                        case "smsorder":
                            continue;
                        case "smsenabled":
                            continue;
                        case "printorder":
                            continue;
                        case "descriptionorder":
                            continue;
                        case "labeltext":
                            // A single label text fills all three label properties.
                            LabelText = node.InnerText;
                            LabelTextJobSheet = node.InnerText;
                            LabelTextOriginal = node.InnerText;
                            break;
                        case "displayonjobsheet":
                            DisplayOnJobSheet = node.InnerText;
                            break;
                        case "despatchervisible":
                            continue;
                        case "left":
                            Position.Left = TConverting.ToInt(node.InnerText);
                            continue;
                        case "top":
                            Position.Top = TConverting.ToInt(node.InnerText);
                            continue;
                        case "width":
                            Position.Width = TConverting.ToInt(node.InnerText);
                            continue;
                        case "height":
                            Position.Height = TConverting.ToInt(node.InnerText);
                            continue;
                        case "id":
                            continue;
                        case "buttons":
                            // Each child's element name selects an ELVButton value, and its text
                            // says whether that button is enabled; only children whose text
                            // converts to true are added. Example: a child whose text is false is
                            // ignored, and a name that does not match is parsed with NotSet given
                            // as the default.
                            foreach (XmlNode n in node.ChildNodes)
                            {
                                ELVButton button = (ELVButton)TConverting.EnumParse(n.Name, ELVButton.NotSet, 3356);
                                if (TConverting.ToBoolean(n.InnerText))
                                {
                                    this.LVButtons.Add(button);
                                }
                            }
                            break;
                        case "idfield":
                            continue;
                        case "quantityfield":
                            continue;
                        case "displayfields":
                            LoadDisplayFields(node);
                            break;
                        case "popupgroupfields":
                            continue;
                        case "androidparentdisplayfields":
                            // Parent fields go into this class's own list, while the child display
                            // and extra fields use the inherited loaders.
                            LoadAndroidParentDisplayFields(node);
                            break;
                        case "androidchilddisplayfields":
                            LoadAndroidDisplayFields(node);
                            break;
                        case "androidchildextrafields":
                            LoadAndroidExtraFields(node);
                            break;
                        case "popupfields":
                            LoadPopupFields(node);
                            break;
                        case "deletedata":
                            continue;
                        case "launchchildtemplate":
                            LaunchTemplate = node.InnerText;
                            break;
                        case "launchparenttemplate":
                            ParentLaunchTemplate = node.InnerText;
                            break;
                        case "pricingtotals":
                            continue;
                        case "livelookup":
                            continue;
                        case "sourcequery":
                            CSourceQuery = node.InnerText;
                            break;
                        case "statusdisplayoptions":
                            this.StatusDisplayOptions = new StatusDisplayOptions();
                            this.StatusDisplayOptions.LoadFromXML(node);
                            break;
                        case "onlyallowoneitem":
                            // Missing or unconvertible text takes the default passed in: false
                            // here, and 0 for minnoitems.
                            OnlyAllowOneItem = TConverting.ToBoolean(node.InnerText, false);
                            break;
                        case "minnoitems":
                            MinNoItems = TConverting.ToInt(node.InnerText, 0);
                            break;
                        case "labelposition":
                            continue;
                        case "jobcostingrate":
                            continue;
                        case "print":
                            continue;
                        case "jobsheetorder":
                            LoadJobSheetOrder(node.InnerText);
                            continue;
                        case "labelsizepos":
                            continue;
                        case "lookupfields":
                            continue;
                        case "lookupqueries":
                            continue;
                        case "lookuprequired":
                            continue;
                        case "lookuptype":
                            continue;
                        case "lookupfreeentry":
                            continue;
                        case "handheldedit":
                            continue;
                        case "sourcequeries":
                            continue;
                        case "reset":
                            continue;
                        case "androiddisplaycode":
                            continue;
                        case "invalidbackgroundcolour":
                            continue;
                        case "verticaltable":
                            continue;
                        case "isgrid":
                            continue;
                        case "mustberuneveryday":
                            continue;
                        case "classictable":
                            continue;
                        case "barcodeformats":
                            BarcodeFormats = node.InnerText;
                            break;
                        default:
                            // Unrecognised names are logged as warnings and, in beta builds only,
                            // also sent as an alert; loading then continues with the next child.
                            // Where this case sits among the others does not affect matching, so
                            // allowpartialsave below is still handled.
                            string strWarning = "Unknown XMLNode [" + node.Name + "] in TemplateListView";
                            Log.WriteLog(strWarning, ELogType.Warning);
                            if (TSetupBase.GeneralInfo.IsBetaVersion)
                            {
                                AlertHandler.SendAlert(AlertHandler.BASIC_WARNING_ALERT_ID + 40, strWarning);
                            }
                            break;
                        case "allowpartialsave":
                            AllowPartialSave = TConverting.ToBoolean(node.InnerText, false);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure abandons the remaining children, and properties already set keep their
                // values.
                AlertHandler.SendAlert(AlertHandler.BASIC_WARNING_ALERT_ID + 41, "A problem occurred loading the template xml for the template advanced listview", ex);
            }
        }

        protected void LoadAndroidParentDisplayFields(XmlElement nodes)
        {
            // Each call replaces the previous parent field list rather than adding to it.
            AndroidParentDisplayFields = new AndroidDisplayFieldList();
            AndroidParentDisplayFields.LoadTemplateXML(nodes);
        }

        /// <summary>
        /// Finds out if any of the display fields are marked with 
        /// special=persist is mentioned. And returns them.
        /// </summary>
        public List<CColumnHeaderDisplayField> GetPersistFields()
        {
            // Matching ignores case and skips fields with no special column, so Persist and
            // PERSIST both qualify; the result is a new list.
            return DisplayFields.Where(d => d.CSpecialColumn != null && d.CSpecialColumn.ToLower() == "persist").ToList();
        }
    }
}
