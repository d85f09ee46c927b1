/*
 * Wraps an Android CheckBox as a template control that is loaded from XML, laid out on a page and
 * written back to job XML as "Y" or "N". LoadTemplateXML creates the check box first, then copies
 * the name, text, checked state, edit mode, position, context flags and visible code from the
 * child elements. When the page layout is built, GetLinearLayout may load a saved context value,
 * then applies any Value on top and saves context again. Checked and Text copy their values onto
 * the widget once it exists. GetCurrentData reads the widget after layout and returns Value before
 * it.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Android.Content;
using Android.Graphics;
using Android.Widget;

using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    public class TemplateCheckBox : TemplateControl
    {
        private CheckBox m_checkBox;
        private string m_text = "";
        /// <summary>
        /// Starts unchecked until a checked element, Value or a saved context value says otherwise.
        /// </summary>
        private bool m_checked = false;

        public bool Checked
        {
            get
            {
                return m_checked;
            }
            set
            {
                m_checked = value;
                // Before the widget exists, only the field is stored. LoadTemplateXML creates the
                // widget before reading the "checked" element, so the XML value reaches the
                // widget.
                if (m_checkBox != null) m_checkBox.Checked = value;
            }
        }

        public string Text
        {
            get
            {
                return m_text;
            }
            set
            {
                m_text = value;
                // Text also becomes the job sheet label when it is read from XML, and it appears
                // in ValidateControl's message.
                if (m_checkBox != null) m_checkBox.Text = value;
            }
        }

        public TemplateCheckBox(TemplatePage parentPage) : base(parentPage)
        {
        }

        /// <summary>
        /// Returns exactly one result: the control's Name, "Y" or "N" read from the widget, and
        /// Type.
        /// </summary>
        public override List<TemplateResults> GetSelectedDataForControls()
        {
            //basically ignored for checkbox since you must enter a value.
            List<TemplateResults> results = new List<TemplateResults>();
            // Defaults to "N", so an unchecked box still produces a value.
            string strValue = "N";
            if (m_checkBox.Checked) strValue = "Y";

            results.Add(new TemplateResults(Name, strValue, Type));
            return results;
        }

        public void LoadTemplateXML(XmlNode dataNode, Context context)
        {
            TemplateNode = dataNode;

            try
            {
                // Type is the element's own name.
                Type = dataNode.Name;

                m_checkBox = new CheckBox(context);
                Android.Widget.LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(
                    Android.Widget.LinearLayout.LayoutParams.MatchParent,
                    Android.Widget.LinearLayout.LayoutParams.WrapContent);

                // Adds only a 5-pixel bottom margin, which separates the check box from the next
                // control.
                layoutParams.SetMargins(0, 0, 0, 5);
                m_checkBox.LayoutParameters = layoutParams;

                m_checkBox.SetTextColor(Android.Graphics.Color.Black);
                Controls.Add(m_checkBox);
                // Lets androiddisplaycode take priority over smsorder in either order. The flag is
                // set before parsing, so a malformed androiddisplaycode still blocks a later
                // smsorder.
                bool androiddisplaycodeFound = false;

                foreach (XmlElement node in dataNode.ChildNodes)
                {
                    switch (node.Name)
                    {
                        // Known elements that this control does not act on are listed so they are
                        // not logged as unknown.
                        case "alwaysvalidate":
                            //filter in job validation and unused on Android.
                            break;

                        case "checkedvalue":
                            //Don't believe is used anymore.
                            break;

                        case "uncheckedvalue":
                            //Don't believe is used anymore.
                            break;

                        case "reset":
                            break;

                        case "despatcheredit":
                            //We already know this but doesn't stop this being an unknown element
                            break;

                        case "despatchervisible":
                            //filtered out in Job Validation
                            break;

                        case "printcheckedvalue":
                            //used in jobsheet generation.
                            break;

                        case "printuncheckedvalue":
                            //used in jobsheet generation.
                            break;

                        case "maxlength":
                            //validated in Job Validation.
                            break;

                        case "print":
                            //used in jobsheet generation.
                            break;

                        case "printorder":
                            //used in jobsheet generation.
                            break;

                        case "pageorder":
                            //ignored in android?
                            break;

                        case "descriptionorder":
                            //ignored on android
                            break;

                        case "jobsheetorder":
                            LoadJobSheetOrder(node.InnerText);
                            break;

                        case "name":
                            this.Name = node.InnerText;
                            break;

                        case "text":
                            Text = node.InnerText;
                            LabelTextJobSheet = Text;
                            break;

                        case "displayonjobsheet":
                            DisplayOnJobSheet = node.InnerText;
                            break;

                        case "checked":
                            Checked = TConverting.ToBoolean(node.InnerText, false);
                            break;

                        case "handheldedit":
                            // Only the forced mode changes how ValidateControl behaves.
                            HandHeldEditMode = (EHandHeldEditMode) TConverting.EnumParse(node.InnerText, EHandHeldEditMode.notSet, 5443);
                            break;

                        case "left":
                            this.Position.Left = TConverting.ToInt(node.InnerText);
                            break;

                        case "top":
                            this.Position.Top = TConverting.ToInt(node.InnerText);
                            break;

                        case "width":
                            this.Position.Width = TConverting.ToInt(node.InnerText);
                            break;

                        case "height":
                            this.Position.Height = TConverting.ToInt(node.InnerText);
                            break;

                        case "usecontext":
                            UseContext = TConverting.ToBoolean(node.InnerText);
                            break;

                        case "loadcontext":
                            // LoadContext is read by GetLinearLayout, and SaveContext by
                            // SaveConnectContext.
                            LoadContext = TConverting.ToBoolean(node.InnerText);
                            break;

                        case "savecontext":
                            SaveContext = TConverting.ToBoolean(node.InnerText);
                            break;

                        case "smsorder":
                        case "androiddisplaycode":
                            try
                            {
                                if (!androiddisplaycodeFound)
                                {
                                    if (node.Name == "androiddisplaycode")
                                    {
                                        androiddisplaycodeFound = true;
                                    }
                                    // Text that is not a whole number from 0 to 255 throws; the
                                    // inner catch reports it and the loop goes on.
                                    VisibleCode = Byte.Parse(node.InnerText);
                                }
                            }
                            catch (Exception ex)
                            {
                                AlertHandler.SendAlert(5718, "A problem occurred converting [" + node.InnerText + "] to the VisibleCode for a checkbox", ex, (byte)2);
                            }
                            break;

                        default:
                            // An unrecognised element is always logged, and raised as an alert
                            // only on beta builds.
                            string strMessage = "Unknown XMLNode [" + node.Name + "] in TemplateCheckBox";
                            Log.WriteLog(strMessage);
                            if (TSetupBase.GeneralInfo.IsBetaVersion) AlertHandler.SendAlert(6249, strMessage, (byte)2);
                            break;
                    }
                }
                // Reached only when the loop completes without an exception reaching the outer
                // catch.
                SetVisible();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5860, "A problem occurred loading the template xml for an Android CheckBox", ex, (byte)2);
            }
        }

        public override void LoadConnectContext()
        {
            base.LoadConnectContext();

            string val = ConnectContext.LoadContextValue(Name);
            // The raw text is also kept in Value, so GetLinearLayout converts it again, and before
            // layout GetCurrentData returns this text rather than "Y" or "N".
            Checked = TConverting.ToBoolean(val, false);
            Value = val;
            HasUserModifiedData = true;
        }

        public override void SaveConnectContext()
        {
            // Saves bool.ToString(), which gives "True" or "False" and not the "Y" or "N" written
            // to job XML.
            if (SaveContext && m_checkBox != null) ConnectContext.SaveContextValue(Name, m_checkBox.Checked.ToString());
        }

        /// <summary>
        /// The order matters: base layout first, then the context load, then Value (which may now
        /// come from context) is applied, and finally the context is saved.
        /// </summary>
        public override int GetLinearLayout(ref LinearLayout linearLayout)
        {
			//always call the base to handle the default stuff.
			base.GetLinearLayout(ref linearLayout);

			if (LoadContext) LoadConnectContext();

			// An empty Value leaves the state from the XML or context as it is.
			if (Value != "")
            {
                Checked = TConverting.ToBoolean(Value, false);
            }

            SaveConnectContext();

            return 1;
        }

        public override string GetCurrentData(bool jobDone = false)
        {
            // After layout the widget is the source of truth. Before layout, Value is returned
            // unchanged and may be empty or hold raw context text.
            if (LinearLayoutGenerated)
            {
                bool booValue = m_checkBox.Checked;
                if (!booValue)
                {
                    return "N";
                }
                return "Y";
            }
            else
            {
                return Value;
            }
        }


        public override void SaveJobXML(ref XmlElement eJobData, XmlDocument xDoc, bool jobDone = false)
        {
            // CreateElement throws when Name is not a valid XML name, for example when it is empty
            // or starts with a digit.
            XmlElement eDataField = xDoc.CreateElement(Name);

            XmlAttribute aDataField = xDoc.CreateAttribute("type");
            aDataField.Value = Type;

            eDataField.Attributes.Append(aDataField);
            eDataField.InnerText = this.GetCurrentData();
            eJobData.AppendChild(eDataField);

            // The context is saved again so that the stored value matches what was just written.
            SaveConnectContext();
        }

        public override string ValidateControl()
        {
            // Only forced mode requires the box to be ticked. For example, Text "Safety checked"
            // gives the message "Enter a value for Safety checked".
            if (HandHeldEditMode == EHandHeldEditMode.forced)
            {
                if (!m_checkBox.Checked)
                {
                    return "Enter a value for " + Text;
                }
            }
            return "";
        }
    }
}
