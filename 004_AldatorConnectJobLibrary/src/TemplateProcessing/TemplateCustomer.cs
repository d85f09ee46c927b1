/*
 * Sets up a customer lookup control. LoadTemplateXML first takes a button from the parent page, or
 * creates one, captioned "View Customer", then reads the template's child elements into the name,
 * position, caption, job-sheet settings, visible code, edit mode and source query. Many known
 * elements are accepted and ignored; unknown ones are logged and, in beta builds, alerted. Any
 * exception during loading is caught and alerted rather than thrown. ValidateControl ties the
 * control to the loaded job: when editing is forced and the job has no Property, it returns a
 * message.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;

using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.JobLibrary.JobData;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
	public class TemplateCustomer : TemplateControl
	{
        #region Local Variables
        private Android.Content.Context m_context;
        /// <summary>
        /// Cleared by a labelposition of "hidden"; at load it also sets the control's Visible flag.
        /// </summary>
        private bool   m_displayButton;
        private bool   m_enableAddNewCustomer;
        private string m_labelText = "";

        private Android.Widget.Button m_button;
        #endregion

        public bool DisplayButton
        {
            get { return m_displayButton; }
            set { m_displayButton = value; }
        }

        public bool EnableAddNewCustomer
        {
            get { return m_enableAddNewCustomer; }
            set { m_enableAddNewCustomer = value; }
        }

        /// <summary>
        /// Once the button exists, setting the label also recaptions it, which is why
        /// LoadTemplateXML creates the button before reading "labeltext".
        /// </summary>
        public string LabelText
        {
            get { return m_labelText; }
            set 
            {
                m_labelText = value;
                if (null != m_button)
                {
                    m_button.Text = value;
                }
            }
        }

        #region Overrides
        public override string GetCurrentData(bool jobDone = false)
        {
            return Value;
        }

        public override List<TemplateResults> GetSelectedDataForControls()
        {
            List<TemplateResults> tResults = new List<TemplateResults>();
            return tResults;
        }
        #endregion
        /// <summary>
        /// Null until LoadTemplateXML runs.
        /// </summary>
        public Android.Widget.Button CustomerButton
        {
            get { return m_button; }
        }

        public TemplateCustomer(TemplatePage parentPage) : base(parentPage)
        {
        }

		/// <summary>
		/// Loading stops at the first exception, and the elements after it stay unread. Every child
		/// must be an XmlElement, or the foreach cast throws into the outer catch.
		/// </summary>
		public void LoadTemplateXML( XmlNode dataNode, Android.Content.Context context)
        {
			m_context	 = context;

            try
            {
                TemplateNode = dataNode;

                Type = dataNode.Name;

                #region Create button
                // Created before the loop so that a later "labeltext" element replaces the default
                // caption through LabelText; with no such element the caption stays "View
                // Customer".
                m_button = ParentPage.AllocateButton();
                if (m_button == null)
                {
                    m_button = new Android.Widget.Button(context);
                }
                m_button.Text = "View Customer";
                m_button.SetTextColor(Android.Graphics.Color.Black);
                this.Controls.Add(m_button);
                #endregion

                // Gives "androiddisplaycode" priority over "smsorder": the first of either sets
                // VisibleCode, but once androiddisplaycode has been seen no later one applies. For
                // example, smsorder 3 then androiddisplaycode 5 gives 5, and androiddisplaycode 5
                // then smsorder 3 also gives 5.
                bool IsAndroidDisplayCodeSetLater = false;
                foreach (XmlElement node in dataNode.ChildNodes)
                {
                    String activityNode = node.Name;
                    switch (activityNode)
                    {
                        case "type":                        break;
                        case "smsenabled":                  break;
                        case "printorder":                  break;
                        case "descriptionorder":            break;
                        case "despatchervisible":           break;//<despatchervisible>yes</despatchervisible>
                        case "idfield":                     break;
                        case "quantityfield":               break;
                        case "popupgroupfields":            break;
                        case "deletedata":                  break;
                        case "pricingtotals":               break;
                        case "livelookup":                  break;
                        case "jobcostingrate":              break;
                        case "print":                       break;
                        case "labelsizepos":                break;
                        case "buttons":                     break;
                        case "displayfields":               break;
                        case "popupfields":                 break;
                        case "launchtemplate":              break;
                        case "lookupfields":                break;
                        case "lookupqueries":               break;
                        case "lookuprequired":              break;
                        case "lookuptype":                  break;
                        case "lookupfreeentry":             break;
                        case "sourcequeries":               break;
                        case "addressdescriptionorder":     break;
                        case "despatcheredit":              break;
                        case "loadcontext":                 break;
                        case "usecontext":                  break;
                        case "customerdescriptionorder":    break;
                        case "savecontext":                 break;
                        case "sourcefield":                 break;
                        case "name":
                            Name = node.InnerText;
                            break;					
                        case "jobsheetorder":
                            this.LoadJobSheetOrder(node.InnerText);
                            break;
                        case "labeltext":
                            // The same text feeds both the on-screen caption and the job-sheet
                            // label.
                            LabelText = node.InnerText;
                            LabelTextJobSheet = node.InnerText;
                            break;
                        case "displayonjobsheet":
                            DisplayOnJobSheet = node.InnerText;
                            break;					
                        case "left":
                            Position.Left = TConverting.ToInt(node.InnerText);
                            break;					
                        case "top":
                            Position.Top = TConverting.ToInt(node.InnerText);
                            break;					
                        case "width":
                            Position.Width = TConverting.ToInt(node.InnerText);
                            break;					
                        case "height":
                            Position.Height = TConverting.ToInt(node.InnerText);
                            break;					
                        #region Android Display Code
                        case "smsorder":
                        case "androiddisplaycode":
                            try
                            {
                                if (IsAndroidDisplayCodeSetLater == false)
                                {
                                    if (node.Name == "androiddisplaycode")
                                    {
                                        // The flag is set before parsing, so even when the
                                        // androiddisplaycode value fails to parse, a later
                                        // smsorder no longer applies.
                                        IsAndroidDisplayCodeSetLater = true;
                                    }
                                    // Byte.Parse accepts only whole numbers from 0 to 255; "300"
                                    // or "abc" throws, is alerted below and leaves VisibleCode as
                                    // it was.
                                    VisibleCode = Byte.Parse(node.InnerText);
                                }
                            }
                            catch (Exception e1)
                            {
                                AlertHandler.SendAlert(6165, "A problem occurred converting [" + node.InnerText + "] to the VisibleCode for a tasklist", e1, EAlertLocation.Starup);
                            }
                            break;
                        #endregion Android Display Code
                        case "handheldedit":
                            // The mode set here is what ValidateControl compares with forced.
                            HandHeldEditMode = (EHandHeldEditMode)TConverting.EnumParse(node.InnerText, EHandHeldEditMode.notSet, 6166);
                            break;

                        case "enableaddnewcustomer":
                            EnableAddNewCustomer = TConverting.ToBoolean(node.InnerText, false);
                            break;

                        case "labelposition":
                            // The comparison is case-insensitive through ToLower: "Hidden" hides
                            // the control, and any other value, including an empty one, shows it.
                            DisplayButton = (node.InnerText.ToLower() == "hidden") ? false : true;
                            this.Visible = DisplayButton;
                            break;

                        case "sourcequery":
                            // Only the element's text is kept; its attributes are not read.
                            CSourceQuery = node.InnerText;
                            break;

                        // Unknown elements are always logged and are alerted only in beta builds;
                        // loading carries on with the next element.
                        default:
                            {
                                String errorMessage = "Unknown XMLNode [" + node.Name + "] in TemplateCustomer";
                                Log.WriteLog(errorMessage, ELogType.Template);
                                if (TSetupBase.GeneralInfo.IsBetaVersion)
                                {
                                    AlertHandler.SendAlert(6247, errorMessage, EAlertLocation.Starup);
                                }
                                break;
                            }
                    }
                }
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(5861, "A problem occurred loading the TemplateTasks",  e, EAlertLocation.Starup);
            }
		}

        public override int GetLinearLayout(ref Android.Widget.LinearLayout linearLayout)
        {
            return base.GetLinearLayout(ref linearLayout);
        }

        /// <summary>
        /// Returns an error message, or an empty string when the control is valid. Without a parent
        /// page, form or loaded job it always passes; with a job it fails only when the job has no
        /// Property and the edit mode is forced.
        /// </summary>
        public override string ValidateControl()
        {
            JobLibrary.JobData.Job aJob = null;
            if (this.ParentPage != null && this.ParentPage.ParentForm != null)
            {
                aJob = this.ParentPage.ParentForm.LoadedJob;
            }

            if (aJob != null && aJob.Property == null && HandHeldEditMode == EHandHeldEditMode.forced)
            {
                return "You must look up a customer";
            }

            return "";
        }

	}
}
