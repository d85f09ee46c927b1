using System;
using System.Collections.Generic;
using System.Xml;

using Android.Content;
using Android.Widget;

using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    /// <summary>
    /// Template control whose button lets the worker clear a job's alerts. Its saved value is the
    /// alert text.
    /// </summary>
    public class TemplateClearAlerts : TemplateControl
    {
        private string m_alertText = "";
        private Button m_button;
        private String m_buttonText;
        private Context m_context;

        public TemplateClearAlerts(TemplatePage parentPage) : base(parentPage)
        {
			Type = "custom";

			//no longer setting displaytype to hidden. We need the button visible in the toolbar.
			DisplayOnJobSheet = "normal";
        }
			

        public override string ValidateControl() => "";

        public override List<TemplateResults> GetSelectedDataForControls() => new List<TemplateResults>();

        public Button AlertsButton => m_button;

        public string AlertText
        {
			get => m_alertText;
            set => m_alertText = value;
        }

        /// <summary>
        /// Loads the Clear Alerts section for the given page.
        /// </summary>
        /// <param name="nHideAlerts">Node to parse for details like layout.</param>
        /// <param name="context">Context.</param>
        public void LoadTemplateXML(XmlNode nHideAlerts, Context context)
        {
            TemplateNode = nHideAlerts;

            //Allocate a button for ourselves. from undo, or if we should run out upon it... we make a new one!  generic.
            m_button = ParentPage.AllocateButton();
            // The page's allocated button is reused when it offers one, and a new one is made only
            // on null. Unlike the other controls, this load has no try/catch, so an exception
            // reaches the caller.
            if (m_button == null) m_button = new Button(context);

            m_button.Text = "Alerts";
            m_button.SetTextColor(Android.Graphics.Color.Black);
            Controls.Add(m_button);
            m_context = context;

            foreach (XmlNode node in nHideAlerts.ChildNodes)
            {
                switch (node.Name)
                {
                    case "labelsizepos":
                        //not supported.
                        break;

                    case "labelposition":
                        //not supported.
                        break;

                    case "left":
                        //used in NotifyJobComplete window
                        break;

                    case "top":
                        //used in NotifyJobComplete window
                        break;

                    case "width":
                        //used in NotifyJobComplete window
                        break;

                    case "height":
                        //used in NotifyJobComplete window
                        break;

                    case "controltype":
                        //not supported.
                        break;

                    case "data":
                        //not supported.
                        break;

                    case "despatchervisible":
                        //not supported.
                        break;

                    case "linkedlistview":
                        //not supported will it work without it?
                        break;

                    case "sourcequery":
                        //not supported will it work without it?
                        break;

                    case "sourcefield":
                        //not supported will it work without it?
                        break;

                    case "reset":
                        //Not supported on Android
                        break;

                    case "descriptionorder":
                        //not supported on android.
                        break;

                    // It is deliberately ignored here, so VisibleCode is never set for this
                    // control.
                    case "androiddisplaycode":
                        //not supported on android.
                        break;

                    case "despatcheredit":
                        //not supported Android
                        break;

                    case "pageorder":
                        //not supported Android.
                        break;

                    case "customcontroltype":
                        //not supported android.
                        break;

                    case "name":
                        Name = node.InnerText;
                        break;

                    case "jobsheetorder":
                        LoadJobSheetOrder(node.InnerText);
                        break;

                    case "labeltext":
                        // The label is stored for the job sheet, but the button caption stays
                        // "Alerts" because m_buttonText is never applied to it.
                        m_buttonText = node.InnerText;
                        LabelTextJobSheet = m_buttonText;
                        break;

                    case "displayonjobsheet":
                        DisplayOnJobSheet = node.InnerText;
                        break;

                    case "handheldedit":
						HandHeldEditMode = Types.ToEHandHeldEditMode(node.InnerText);
                        break;

                    default:
                        string strMessage = "Unknown XMLNode [" + node.Name + "] in TemplateClearAlerts";
                        Log.WriteLog(strMessage);
                        if (TSetupBase.GeneralInfo.IsBetaVersion) AlertHandler.SendAlert(6248, strMessage, (byte)2);
                        break;
                }
            }
        }

        /// <summary>
        /// After the layout exists, the current alert text is returned; before that, the stored
        /// Value is.
        /// </summary>
        public override string GetCurrentData(bool jobDone = false)
        {
            if (LinearLayoutGenerated)
            {
                return AlertText;
            }
            else
            {
                return Value;
            }
        }

        public override void SaveJobXML(ref XmlElement eJobData, XmlDocument xDoc, bool jobDone = false)
        {
            // Without a name there is no valid element name for CreateElement, so nothing is
            // written.
            if (this.Name == "") return;

            XmlElement eDataField = xDoc.CreateElement(Name);

            XmlAttribute aDataField = xDoc.CreateAttribute("type");
            aDataField.Value = Type;

            eDataField.Attributes.Append(aDataField);

            XmlElement eAlerts = xDoc.CreateElement("alerts");
            eAlerts.InnerText = GetCurrentData();
            eDataField.AppendChild(eAlerts);

            eJobData.AppendChild(eDataField);
        }

        public void LoadJobXML(XmlElement nDataField, XmlElement nData)
        {
            // Alert text is taken from this control's own "alerts" child first. Only if that is
            // missing or empty does it search the job data.
            XmlNode nAlerts = XMLFuncs.FindNodeNonRecursive("alerts", nDataField);
            if (nAlerts != null)
            {
                AlertText = nAlerts.InnerText;
            }

            if (AlertText == "")
            {
                //within job data node, find the generic xml node "data" containins user inputs and alerts xml section etc that group is dealing with.
                //in job data, find what is stored in node [alerts] and is flagged as type textbox
                foreach (XmlNode nAlert in XMLFuncs.FindNodes("alerts", nData))
                {
                    // Only "alerts" nodes whose type attribute is "textbox" count, and the first
                    // match ends the search.
                    if (XMLFuncs.FindAttributeValue("type", nAlert, "") == "textbox")
                    {
                        AlertText = nAlert.InnerText;
                        break;
                    }
                }
            }

            // If no alerts are found, the button is removed from Controls so nothing is shown for
            // this control.
            if (AlertText == "")
            {
                //Disable - no alerts remaining in job.
                Log.WriteLog("Removing clear alerts button - there are no alerts present");
                Controls.Clear();
            }
        }
    }
}
