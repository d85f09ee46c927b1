/*
 * Template control that shows a single "Parts" button on its page. LoadTemplateXML must run first:
 * it takes a button from the page, or creates one, adds it to Controls and reads the control's
 * settings from its template node. The control adds no validation errors and no selected results,
 * and its current data is its Value.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    public class TemplateOOParts : TemplateControl
    {
        /// <summary>
        /// Stays null until LoadTemplateXML has run.
        /// </summary>
        public Button OOPartsButton { get => m_button; }
        private Button m_button;
        string m_buttonText;
        private Context m_context;
        private string m_sourceQuery;

        /// <summary>
        /// Always returns an empty string, so this control adds no validation message.
        /// </summary>
        public override string ValidateControl()
        {
            return "";
        }

        /// <summary>
        /// Always returns an empty list.
        /// </summary>
        public override List<TemplateResults> GetSelectedDataForControls()
        {
            return new List<TemplateResults>();
        }

        public override string GetCurrentData(bool jobDone = false)
        {
            return Value;
        }

        /// <summary>
        /// Fixes Type as "custom" and sets DisplayOnJobSheet to "jsnone" unless the XML supplies
        /// "displayonjobsheet".
        /// </summary>
        public TemplateOOParts(TemplatePage parentPage)
            : base(parentPage)
        {
            Type = "custom";
            DisplayOnJobSheet = "jsnone";
        }

        public void LoadTemplateXML(XmlNode nHideAlerts, Context context)
        {
            this.TemplateNode = nHideAlerts;
            // Reuses a button from the page when AllocateButton gives one back, and creates a new
            // button for the given context only when it returns null.
            this.m_button = ParentPage.AllocateButton();
            if (this.m_button == null)
            {
                this.m_button = new Button(context);
            }

            this.m_button.SetBackgroundColor(Color.GreenYellow);
            this.m_button.Text = "Parts";
            this.m_button.SetTextColor(Color.Black);
            this.Controls.Add(this.m_button);
            this.m_context = context;

            foreach (XmlNode node in nHideAlerts.ChildNodes)
            {
                switch (node.Name)
                {
                    // Layout and other listed settings are recognised but have no effect, so they
                    // do not raise the unknown-node log.
                    case "labelsizepos":
                    break;

                    case "labelposition":
                    break;

                    case "left":
                    break;

                    case "top":
                    break;

                    case "width":
                    break;

                    case "height":
                    break;

                    case "controltype":
                    break;

                    case "data":
                    break;
                    case "despatchervisible":
                    break;
                    case "linkedlistview":
                    break;
                    case "sourcefield":
                    break;
                    case "reset":
                    break;
                    case "androiddisplaycode":
                    break;
                    case "descriptionorder":
                    break;
                    case "pageorder":
                    break;
                    case "despatcheredit":
                    break;
                    case "customcontroltype":
                    break;

                    case "jobsheetorder":
                    this.LoadJobSheetOrder(node.InnerText);
                    break;

                    case "name":
                    this.Name = node.InnerText;
                    break;

                    // The label text is used both as the job sheet label and, if it is not empty,
                    // as the button caption.
                    case "labeltext":
                    m_buttonText = node.InnerText;
                    this.LabelTextJobSheet = m_buttonText;
                    break;

                    case "displayonjobsheet":
                    this.DisplayOnJobSheet = node.InnerText;
                    break;

                    case "handheldedit":
                    this.HandHeldEditMode = JobData.Types.ToEHandHeldEditMode(node.InnerText);
                    break;

                    case "sourcequery":
                    m_sourceQuery = node.InnerText;
                        break;
                    // Unknown nodes are logged as debug-only, and an alert is raised only on beta
                    // versions.
                    default:
                        
                        string lMessage = "Unknown XMLNode [" + node.Name + "] in TemplateClearAlerts";
                        Aldator.Common.Log.WriteLog(lMessage, ELogType.DebugOnly);
                        if (TSetupBase.GeneralInfo.IsBetaVersion) {
                            Common.AlertHandler.SendAlert(6301, lMessage, 2);
                        }
                    break;
                }
            }

            // Applied after the loop, so the caption does not depend on where "labeltext" appears
            // among the nodes; a missing or empty label keeps "Parts".
            if (m_buttonText != null && m_buttonText != "")
            {
                m_button.Text = m_buttonText;
            }

        }
    }
}
