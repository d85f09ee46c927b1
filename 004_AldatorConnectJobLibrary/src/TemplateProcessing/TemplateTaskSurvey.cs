/*
 * A task survey control that shows a Tasks button and, at validation, checks the job's survey data
 * before the job can finish. LoadTemplateXML reads the job sheet settings, the label and the
 * linked list view name. It also reads a source query name and resolves it against the queries the
 * parent form already holds. ValidateControl builds a SurveyTaskList from that query and the job
 * and requires every room group to be completed. When a linked list view is named, it also checks
 * the another-visit answer against the job's outcome.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using System.Xml;
using System.Linq;
using Aldator.Common;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.Connect.JobLibrary.TemplateProcessing.CustomControlDataStructures.TaskSurveyControl;
using System.Runtime.CompilerServices;
using Aldator.Connect.Common;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
        public class TemplateTaskSurvey : TemplateControl
        {
            #region Members
            private Context m_context;

            /// <summary>
            /// Resolved by name from the form's queries during LoadTemplateXML; it stays null if
            /// there is no sourcequery element or no matching query.
            /// </summary>
            private TemplateQuery m_templateQuery = null;

            private Button m_button;
 

            #endregion

            #region Properties

            private string m_labelText = "";
            
            /// <summary>
            /// Empty unless a linkedlistview element is present; while it is empty, ValidateControl
            /// skips the another-visit checks.
            /// </summary>
            private string m_linkedListViewName = "";
           
            #endregion
            public TemplateTaskSurvey(TemplatePage parentPage)
                : base(parentPage)
            {
                SetJobObjectPriorToValidation = true;

            }

            public override string GetCurrentData(bool jobDone = false)
            {
                return Value;
            }

            #region Properties

       

            public string LinkedListViewName
            {
                get { return m_linkedListViewName; }
                private set { m_linkedListViewName = value; }
            }


          
            public TemplateQuery TemplateQuery
            {
                get { return m_templateQuery;  }
                set { m_templateQuery = value;  }
            }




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
                    if (m_button == null)
                        return;

                    m_button.Text = value;
                }
            }

           


            #endregion

            #region Functions



            /// <summary>
            /// Returns the first failing message, or an empty string when every check passes; when
            /// no job is attached it throws instead of returning a message.
            /// </summary>
            public override string ValidateControl()
            {
                if (Job == null)
                {
                    throw new Exception("Cannot validate TemplateTaskSurvey, when Job is null. Please contact support");
                }

                var taskList = new SurveyTaskList(this.TemplateQuery);

                taskList.LoadDataFromJob(Job, LinkedListViewName);

                // A job with no task groups fails with the same message as one with an unfinished
                // group.
                if (taskList.TaskGroups.Count == 0)
                {
                    return "You must process all rooms in the tasks before you can finish this job.";
                }

                foreach (var room in taskList.TaskGroups)
                {
                    if (room.GroupStatus != EGroupStatus.completed)
                    {
                        return "You must process all rooms in the tasks before you can finish this job.";
                    }
                }

                // The another-visit rules apply only when a linked list view is configured; if the
                // job has no outcome, only the notset check applies.
                if ((LinkedListViewName != null) && (LinkedListViewName != ""))
                {

                    if (taskList.AnotherVisitRequired == AnotherSurveyVisitRequired.notset)
                    {
                        return "You must select whether another visit is required";
                    }

                    if (Job.Outcome != null)
                    {
                        if (Job.Outcome.JobFinished && taskList.AnotherVisitRequired == AnotherSurveyVisitRequired.Yes)
                        {
                            return "You cannot request another visit if the pre inspection is being finished. Please change set another visit in the tasks to No";
                        }

                        // Example: an outcome that does not finish the job and has EnforceValidate
                        // set, with another visit answered No, fails here; the same answer with
                        // EnforceValidate unset passes.
                        if (!Job.Outcome.JobFinished && Job.Outcome.EnforceValidate && taskList.AnotherVisitRequired == AnotherSurveyVisitRequired.No)
                        {
                            return "If you are not finishing the pre inspection you need to request another visit. Please change set another visit in the tasks to Yes";
                        }
                    }
                }

                return "";
            }

            public override List<TemplateResults> GetSelectedDataForControls()
            {
                return new List<TemplateResults>();
            }

            public Button TasksSurveyButton
            {
                get { return m_button; }
            }

            public void LoadTemplateXML(XmlNode dataNode, Context context)
            {

                string innerXML = dataNode.InnerXml;

                TemplateNode = dataNode;
                m_context = context;



                // The Type must be set here, otherwise the control is saved with an empty type when the Job is saved
                Type = dataNode.Name;


             


                XmlNode node = XMLFuncs.FindNode("jobsheetorder", dataNode);
                if (node != null)
                {
                    LoadJobSheetOrder(node.InnerText);
                }

                node = XMLFuncs.FindNode("displayonjobsheet", dataNode);
                if (node != null)
                {
                    DisplayOnJobSheet = node.InnerText;
                }

            
        

                XmlNode labelTextNode = XMLFuncs.FindNode("labeltext", dataNode);
                if (labelTextNode != null)
                {
                    LabelText = labelTextNode != null ? labelTextNode.InnerText : "Tasks";
                    LabelTextJobSheet = labelTextNode != null ? labelTextNode.InnerText : "Tasks";
                }

                // The button is allocated after labeltext was applied, so the LabelText setter
                // stored the label without renaming any button.
                m_button = ParentPage.AllocateButton();

                if (m_button == null)
                    m_button = new Button(context);
                    
                m_button.Text = "Tasks";
                m_button.SetTextColor(Color.Black);
                Controls.Add(m_button);




                XmlNode linkedListViewNode = XMLFuncs.FindNode("linkedlistview", dataNode);
                if (linkedListViewNode != null)
                {
                    LinkedListViewName = linkedListViewNode.InnerText;
                }





                var sourceQueryNode = XMLFuncs.FindNode("sourcequery", dataNode);
                if (sourceQueryNode != null)
                {
                    var sourceQueryName = sourceQueryNode.InnerText;

                    // The query must already be on the form, so its query element has to be loaded
                    // before this control.
                    var queryList = ParentPage.ParentForm.Queries;

                    if (queryList != null)
                    {
                        // SingleOrDefault throws if two queries share the name; TemplatePage's
                        // custom-control loader catches the exception, and this control is then
                        // not added.
                        this.TemplateQuery = queryList.SingleOrDefault(q => q.QueryName == sourceQueryName);
                    }
                }
            }
            #endregion
        }
}
