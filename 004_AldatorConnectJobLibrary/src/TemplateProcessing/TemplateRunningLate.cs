/*
 * Template control that shows a "Running Late" button and supplies a list of reasons to go with
 * it. LoadTemplateXML must run first: it takes a button from the page, or creates one, adds it to
 * Controls and reads the settings, including the name of the form query that lists the reasons.
 * GetReasons runs that query the first time it is called and caches the first-column values. The
 * control adds no validation errors and no selected results, and its current data is its Value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    public class TemplateRunningLate : TemplateControl
    {
        /// <summary>
        /// Stays null until LoadTemplateXML has run.
        /// </summary>
        public Button RunningLateButton { get => m_button; }
        private Button m_button;
        string m_buttonText;
        private Context m_context;
        private string m_sourceQuery;
        /// <summary>
        /// Null until a matching query has been run; after that it holds the cached list, which may
        /// be empty.
        /// </summary>
        private List<string> m_reasons;

        /// <summary>
        /// Always returns an empty string, so this control adds no validation message.
        /// </summary>
        public override string ValidateControl()
        {
            return "";
        }

        public override List<TemplateResults> GetSelectedDataForControls()
        {
            return new List<TemplateResults>();
        }

        public override string GetCurrentData(bool jobDone = false)
        {
            return Value;
        }

        public TemplateRunningLate(TemplatePage parentPage)
            : base(parentPage)
        {
            Type = "custom";
            DisplayOnJobSheet = "jsnone";
        }

        /// <summary>
        /// Takes a pooled button from the page when one is available, applies the default look and
        /// caption, and then reads the child nodes.
        /// </summary>
        public void LoadTemplateXML(XmlNode nHideAlerts, Context context)
        {
            this.TemplateNode = nHideAlerts;
            this.m_button = ParentPage.AllocateButton();
            if (this.m_button == null)
            {
                this.m_button = new Button(context);
            }

            this.m_button.SetBackgroundColor(Color.GreenYellow);
            this.m_button.Text = "Running Late";
            this.m_button.SetTextColor(Color.Black);
            this.Controls.Add(this.m_button);
            this.m_context = context;

            foreach (XmlNode node in nHideAlerts.ChildNodes)
            {
                switch (node.Name)
                {
                    // These settings are recognised but have no effect, so they do not raise the
                    // unknown-node log.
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

                    // Names the form query that PopulateReasons looks up by QueryName.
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

            // Applied after the loop; a missing or empty "labeltext" keeps the caption "Running
            // Late".
            if (m_buttonText != null && m_buttonText != "")
            {
                m_button.Text = m_buttonText;
            }

        }

        /// <summary>
        /// Lazy load: when no query matches, m_reasons stays null, so null is returned and the
        /// lookup runs again on the next call.
        /// </summary>
        public List<string> GetReasons()
        {
            if (m_reasons == null)
            {
                PopulateReasons();
            }
            return m_reasons;
        }

        private void PopulateReasons()
        {
            // SingleOrDefault throws if more than one form query has this name.
            TemplateQuery tQuery = ParentPage.ParentForm.Queries.SingleOrDefault(q => q.QueryName == m_sourceQuery);
           
            if (tQuery != null)
            {
                // A null result table still leaves an empty list cached, so the query is not run
                // again.
                DataTable values = tQuery.Run(null, false);
                m_reasons = new List<string>();
                if (values != null)
                {
                    foreach (DataRow row in values.Rows)
                    {
                        // Only the first column of each row is used, turned into text in row
                        // order.
                        m_reasons.Add(row[0].ToString());
                    }
                }
            }
        }
    }
}
