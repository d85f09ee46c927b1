/*
 * A task list control shown as a Process Tasks button. LoadTemplateXML walks the element's direct
 * children by exact name. A long set of settings is ignored, while name, label, job sheet order
 * and position are applied, and smsorder or androiddisplaycode sets VisibleCode before SetVisible
 * runs. Any failure is reported as an alert rather than thrown. ValidateControl blocks completing
 * the job until the loaded job's task list reports every task complete; it passes when there is no
 * page, form, job or task list.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
        public class TemplateTasks : TemplateControl
        {
            #region Members
            private string m_labelText = "";
            private Context m_context;

            private Button m_button;

            #endregion

            #region Properties

           
            /// <summary>
            /// Only the field changes while there is no button; once the button exists, its text
            /// follows the label.
            /// </summary>
            public string LabelText
            {
                get { return m_labelText; }
                set 
                {
                    m_labelText = value;

                    if (m_button != null)
                    {
                        m_button.Text = value;
                    }
                }
            }

            #endregion



            #region Functions

            public override string GetCurrentData(bool jobDone = false)
            {
                return Value;

            }

        public override List<TemplateResults> GetSelectedDataForControls()
        {
            return new List<TemplateResults>();
        }

        public Button TasksButton
            {
                get { return m_button;  }
            }


            public TemplateTasks(TemplatePage parentPage)
                : base(parentPage)
            {

            }



            /// <summary>
            /// DisplayOnJobSheet is forced to fullwidth before the loop, and the displayonjobsheet
            /// element only repeats that value.
            /// </summary>
            public void LoadTemplateXML(XmlNode dataNode, Context context)
            {
                m_context = context;
            try
            {

                TemplateNode = dataNode;

                Type = dataNode.Name;

                DisplayOnJobSheet = "fullwidth";


                m_button = ParentPage.AllocateButton();
                if (m_button == null)
                    m_button = new Button(context);


                // Default caption; a labeltext child renames it through LabelText, since the
                // button exists by then.
                m_button.Text = "Process Tasks";
                m_button.SetTextColor(Color.Black);
                Controls.Add(m_button);


                // Becomes true once androiddisplaycode has been seen; after that, further smsorder
                // and androiddisplaycode elements are ignored.
                bool test = false;

                // Names are matched exactly, without lowercasing, so Top or Name reach the default
                // branch. Every child is cast to XmlElement, so a comment or text child throws.
                // The outer catch then reports the exception, which ends the loop and skips
                // SetVisible.
                foreach (XmlElement node in dataNode.ChildNodes)
                {
                    switch (node.Name)
                    {
                        // Settings with no runtime effect here; they are listed so they are not
                        // reported as unknown.
                        case "type":
                        case "smsenabled":
                        case "printorder":
                        case "descriptionorder":
                        case "despatchervisible":
                        case "idfield":
                        case "quantityfield":
                        case "popupgroupfields":
                        case "deletedata":
                        case "pricingtotals":
                        case "livelookup":
                        case "labelposition":
                        case "jobcostingrate":
                        case "print":
                        case "labelsizepos":
                        case "buttons":
                        case "displayfields":
                        case "popupfields":
                        case "launchtemplate":
                        case "lookupfields":
                        case "lookupqueries":
                        case "lookuprequired":
                        case "lookuptype":
                        case "lookupfreeentry":
                        case "sourcequery":
                        case "handheldedit":
                        case "sourcequeries":
                        case "reset":
                        case "androiddisplayfields":
                        case "androidextrafields":
                        case "onlyallowoneitem":
                        case "statusdisplayoptions":
                        case "pageorder":
                        case "minnoitems":
                        case "mustberuneveryday":
                        case "allowpartialsave":
                        case "invalidbackgroundcolour":
                        case "isgrid":
                        case "verticaltable":
                        case "classictable":
                        case "gridmode":
                        case "ongridselect":
                        case "nogridrowstodisplay":
                            // done no run time code need
                            break;
                        case "name":
                            Name = node.InnerText;
                            break;
                        case "jobsheetorder":
                            LoadJobSheetOrder(node.InnerText);
                            break;
                        case "labeltext":

                            LabelText = node.InnerText;
                            LabelTextJobSheet = node.InnerText;
                            break;
                        case "displayonjobsheet":
                            {
                                // The element's content is not read; the layout stays fullwidth.
                                DisplayOnJobSheet = "fullwidth";
                            }
                            break;
                        case "left":
                            // These fill the Position that TemplatePage sorts controls by.
                            Position.Left = node.InnerText.ToInt();
                            break;
                        case "top":
                            Position.Top = node.InnerText.ToInt();
                            break;
                        case "width":
                            Position.Width = node.InnerText.ToInt();
                            break;
                        case "height":
                            Position.Height = node.InnerText.ToInt();
                            break;
                        case "smsorder":
                        case "androiddisplaycode":
                            try
                            {
                                // Example: smsorder 2 followed by androiddisplaycode 5 gives
                                // VisibleCode 5, while androiddisplaycode 5 followed by smsorder 2
                                // keeps 5. The flag is set before parsing, so a failed
                                // androiddisplaycode still blocks later ones.
                                if (test == false)
                                {
                                    if (node.Name == "androiddisplaycode")
                                    {
                                        test = true;
                                    }

                                    // Byte.Parse rejects text that is not a whole number from 0 to
                                    // 255; the catch below reports it, and the loop goes on with
                                    // the previous VisibleCode.
                                    VisibleCode = Byte.Parse(node.InnerText);
                                }
                            }
                            catch (Exception ex)
                            {
                                AlertHandler.SendAlert(Common.EAlarms.OCTemplateProcessingError,"A problem occurred converting [" + node.InnerText + "] to the VisibleCode for a tasklist", ex);
                            }
                            break;
                        default:
                            // Unknown children are always logged as faults; the alert is sent only
                            // on beta builds.
                            string fault = "Unknown XMLNode [" + node.Name + "] in TemplateTasks";
                            Log.WriteLog(fault, ELogType.eFault);
                            if (TSetupBase.GeneralInfo.IsBetaVersion)
                            {
                                AlertHandler.SendAlert(Common.EAlarms.OCTemplateProcessingError, fault);
                            }
                            break;
                    }
                }
                // Runs only once the loop has finished without an exception.
                SetVisible();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(EAlarms.OCTemplateProcessingError,"A problem occurred loading the TemplateTasks", ex);
            }

     
            }


            public override string ValidateControl()
            {

                // The job comes from the parent form, so the control has no job to check when it
                // has no page or the page has no form.
                Job job = null;
                if ((ParentPage != null) &&
                    (ParentPage.ParentForm != null))
                {
                    job = ParentPage.ParentForm.LoadedJob;
                }

                if (job != null)
                {
                    var taskList = job.TemplateControlTaskList;

                    // With no task list on the job there is nothing to check, and the control
                    // passes.
                    if (taskList != null)
                    {
                        if (!taskList.AreAllTasksComplete())
                        {
                            return "You must complete all tasks on this job before you can complete the job.";
                        }

                    }
                }

                return "";
            }

            #endregion
        }
}
