/*
 * Date-entry control built from a template XML node. LoadTemplateXML creates a label TextView and,
 * when the control is for display, a non-focusable EditText, then reads its settings from the
 * node's child elements. The date is held both in Date and in the string Value. GetLinearLayout
 * turns Value, or a saved context value, into dd/MM/yyyy text in the EditText. GetCurrentData
 * reads that text back with en-GB rules and returns it as yyyy-MM-ddTHH:mm. SaveJobXML writes that
 * string into the job XML and then saves Date to the connect context. LoadQueryData fills Value
 * from the first row of a query result, or with the current date-time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;
using Android.Content;
using Android.Views;
using Android.Widget;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    public class TemplateDatePicker : TemplateControl
    {
        /// <summary>
        /// Label view, always added first, so it sits at Controls[0].
        /// </summary>
        TextView m_textView;
        /// <summary>
        /// EditText that shows the date as dd/MM/yyyy text and sits at Controls[1]; it stays null
        /// when the control is not built for display.
        /// </summary>
        EditText m_datePicker;
        string m_labelText = "";
        DateTime m_date;
        bool m_alwaysValidate = false;
        string m_cSourceField;

        /// <summary>
        /// Starts with no user change recorded and Date set to the current date-time, so
        /// GetCurrentData has a value before any layout exists.
        /// </summary>
        public TemplateDatePicker(TemplatePage parentPage) : base (parentPage)
        {
            HasUserModifiedData = false;
            Date = TConverting.GetCurrentDT();
        }

        public void LoadTemplateXML(XmlNode dataNode, Context context, bool isForDisplay)
        {
            try
            {
                TemplateNode = dataNode;
                Type = dataNode.Name;

                m_textView = new TextView(context);                
                m_textView.SetTextColor(Android.Graphics.Color.Black);
                // The label is added before the child elements are read, so a later "labeltext"
                // element can set its text through the LabelText setter.
                m_textView.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                Controls.Add(m_textView);                

                if (isForDisplay)
                {
                    try
                    {
                        m_datePicker = new EditText(context);
                        // Not focusable, so the keyboard cannot edit the text directly;
                        // EnableControl is overridden so it stays that way.
                        m_datePicker.Focusable = false;
                        LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                        layoutParams.SetMargins(0, 0, 0, 5);
                        m_datePicker.LayoutParameters = layoutParams;
                        m_datePicker.SetTextColor(Android.Graphics.Color.Black);
                    }
                    catch (Android.Views.InflateException anInflateException)
                    {
                        AlertHandler.SendAlert(5866,
                                               "Inflate exception when expanding TemplateDatePicker",
                                               anInflateException, 2);
                    }
                }
                // The second entry is added even when it is null, which keeps index 1 as the
                // picker slot that GetInputView returns.
                Controls.Add(m_datePicker);
                
                bool hasFoundAndroidDisplayCode = false;
                for(int i = 0; i < dataNode.ChildNodes.Count; i++)
                {
                    // Each child is cast to XmlElement. A non-element child makes the cast throw,
                    // and the outer catch then reports it and skips the remaining children.
                    XmlElement e = (XmlElement)dataNode.ChildNodes[i];

                    switch (e.Name)
                    {
                        case "smsenabled":
                        case "print":
                        case "printorder":
                        case "descriptionorder":                          
                        case "despatchervisible":
                        case "despatcheredit":                          
                        case "defaultvalue":
                        case "labelposition":
                        case "labelsizepos":
                        case "reset":
                        case "pageorder":                          
                        // These settings are not used by this control; continue moves on to the
                        // next child, with the same effect as break here.
                        case "date": continue;
                        case "jobsheetorder":
                            LoadJobSheetOrder(e.InnerText);
                            break;
                        case "name":
                            Name = e.InnerText;
                            break;
                        case "labeltext":
                            LabelText = e.InnerText;
                            LabelTextJobSheet = e.InnerText;
                            break;
                        case "displayonjobsheet":
                            DisplayOnJobSheet = e.InnerText;
                            break;
                        case "left":
                            Position.Left = TConverting.ToInt(e.InnerText);
                            break;
                        case "top":
                            Position.Top = TConverting.ToInt(e.InnerText);
                            break;
                        case "width":
                            Position.Width = TConverting.ToInt(e.InnerText);
                            break;
                        case "height":
                            Position.Height = TConverting.ToInt(e.InnerText);
                            break;
                        case "sourcequery":
                            CSourceQuery = e.InnerText;
                            break;
                        case "sourcefield":
                            CSourceField = e.InnerText;
                            break;
                        case "handheldedit":
                            // Text that does not parse as an edit mode falls back to notSet, which
                            // SetVisible treats as hidden.
                            HandHeldEditMode = (Aldator.Connect.JobLibrary.JobData.EHandHeldEditMode)TConverting.EnumParse(e.InnerText, EHandHeldEditMode.notSet, 5445);
                            break;
                        case "usecontext":
                            UseContext = TConverting.ToBoolean(e.InnerText);
                            break;
                        case "loadcontext":
                            LoadContext = TConverting.ToBoolean(e.InnerText);
                            break;
                        case "savecontext":
                            SaveContext = TConverting.ToBoolean(e.InnerText);
                            break;
                        // Both elements feed VisibleCode, but once an androiddisplaycode element
                        // has been seen, later ones of either kind are ignored. An smsorder that
                        // comes earlier is overwritten by androiddisplaycode. The flag is set
                        // before parsing, so an androiddisplaycode that fails to parse (not a
                        // number, or above 255) still blocks later values, and VisibleCode keeps
                        // its previous value.
                        case "androiddisplaycode":
                        case "smsorder":
                            try
                            {
                                if (!hasFoundAndroidDisplayCode)
                                {
                                    if(e.Name == "androiddisplaycode")
                                        hasFoundAndroidDisplayCode = true;
                                    VisibleCode = byte.Parse(e.InnerText);
                                }
                            }
                            catch (Exception ex)
                            {
                                Aldator.Connect.Common.AlertHandler.SendAlert(5719, "A problem occurred converting [" + e.InnerText + "] to the VisibleCode for a datepicker", ex, 2);
                            }
                            break;
                        case "alwaysvalidate":
                            AlwaysValidate = TConverting.ToBoolean(e.InnerText);
                            break;
                        // Unknown elements are always logged, but an alert is sent only in beta
                        // builds.
                        default:
                            string text = "Unknown XMLNode [" + e.Name + "] in TemplateDatePicker";
                            Log.WriteLog(text, ELogType.device);
                            if (TSetupBase.GeneralInfo.IsBetaVersion)
                            {
                                AlertHandler.SendAlert(5855,
                                                       text, 2);
                            }
                            break;
                    }
                }
                // Runs after the whole loop, so the order of the visibility and edit-mode elements
                // in the node does not affect the result.
                SetVisible();
            }
            catch (Exception ex)
            {
                Aldator.Connect.Common.AlertHandler.SendAlert(5858, "A problem occurred loading an Android TemplateDatePicker", ex, 2);
            }
        }

        public DateTime Date
        {
            set { m_date = value; }
            get { return m_date; }
        }

        public bool AlwaysValidate
        {
            set { m_alwaysValidate = value; }
            get { return m_alwaysValidate; }
        }

        public string LabelText
        {
            // Updates the label view only when it already exists; the string is stored either way.
            set { m_labelText = value; if (m_textView != null) m_textView.Text = value; }
            get { return m_labelText; }
        }

        public string CSourceField
        {
            set { m_cSourceField = value; }
            get { return m_cSourceField; }
        }

        /// <summary>
        /// Looks up the value saved under this control's Name and parses it with DateTime.TryParse.
        /// On success it sets Date, writes Value with seconds, shows the day-first text, and marks
        /// the data as changed by the user. When parsing fails, including when nothing was saved,
        /// the text is cleared but Date and Value are left alone.
        /// </summary>
        public override void LoadConnectContext()
        {
            base.LoadConnectContext();
            DateTime parsedDate;
            string savedValue = ConnectContext.LoadContextValue(Name);
            if (DateTime.TryParse(savedValue, out parsedDate))
            {
                Date = parsedDate;
                Value = Date.ToString("yyyy-MM-ddTHH:mm:ss");
                m_datePicker.Text = Date.ToString("dd/MM/yyyy");
                HasUserModifiedData = true;
            }
            else
            {
                m_datePicker.Text = "";
            }
        }

        public override void SaveConnectContext()
        {
            // Writes only when the template enabled savecontext. The saved format is the one
            // LoadConnectContext parses back.
            if (SaveContext)
            {
                ConnectContext.SaveContextValue(Name, Date.ToString("yyyy-MM-ddTHH:mm:ss"));
            }
        }

        /// <summary>
        /// Adds the views through the base method, which also marks the layout as generated, and
        /// then decides the picker text. A saved context is loaded only when context loading is on
        /// and no value exists yet. An existing Value is converted to Date, and anything before the
        /// year 2000 resets Date to today's date and clears the text. Any failure is reported and
        /// not rethrown. The count returned is always 1.
        /// </summary>
        public override int GetLinearLayout(ref LinearLayout linearLayout)
        {
            try
            {
                base.GetLinearLayout(ref linearLayout);
                if (LoadContext && Value == "")
                {
                    LoadConnectContext();
                }
                else if (Value != "")
                {
                    // convert value to Date
                    Date = TConverting.ToDateTime(Value);
                    if (Date < new DateTime(2000, 1, 1))
                    {
                        Date = TConverting.GetCurrentDT().Date;
                        m_datePicker.Text = "";
                    }
                    else
                    {
                        m_datePicker.Text = Date.ToString("dd/MM/yyyy");
                    }
                }
                else
                {
                    m_datePicker.Text = "";
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5450, "A problem occurred setting the linear layout for DatePicker [" + Name + "], Value [" + Value + "]", ex, 3);
            }
            return 1;
        }

        public override List<TemplateResults> GetSelectedDataForControls()
        {
            List<TemplateResults> list = new List<TemplateResults>();
            // Returns a single result holding the control's Name, the same string GetCurrentData
            // gives, and Type.
            string dbDate = GetCurrentData();
            list.Add(new TemplateResults(Name, dbDate, Type));
            return list;
        }

        public override string GetCurrentData(bool jobDone = false)
        {
            // Once the views are in a layout, the picker text is the source of truth. It is parsed
            // with en-GB rules, so the first number is the day. A successful parse also refreshes
            // Date, while failed or empty text returns "" and keeps the old Date. Before a layout
            // exists, Date is formatted directly. Both paths drop seconds.
            if (LinearLayoutGenerated && m_datePicker != null)
            {
                string text = m_datePicker.Text;
                DateTime dateTime;
                var ci = System.Globalization.CultureInfo.GetCultureInfo("en-GB");
                if (DateTime.TryParse(text, ci, System.Globalization.DateTimeStyles.None, out dateTime))
                {
                    Date = dateTime;
                    return dateTime.ToString("yyyy-MM-ddTHH:mm");
                }
                return "";
            }
            else
            {
                return Date.ToString("yyyy-MM-ddTHH:mm");
            }
        }

        public override void EnableControl()
        {
            // date pickers cannot be enabled via code
        }

        /// <summary>
        /// Returns the picker rather than the label at Controls[0], or null if fewer than two
        /// entries exist.
        /// </summary>
        public override View GetInputView()
        {
            if (Controls.Count > 1)
            {
                return Controls[1];
            }
            return null;
        }

        public override void SaveJobXML(ref XmlElement eJobData, XmlDocument xDoc, bool jobDone = false)
        {
            try
            {
                // Unlike the base method, this writes an element even when Name is empty, and it
                // adds a userChangedData attribute holding "True" or "False".
                XmlElement eControl = xDoc.CreateElement(Name);
                XmlAttribute type = xDoc.CreateAttribute("type");
                type.Value = Type;
                eControl.Attributes.Append(type);

                XmlAttribute userChangedData = xDoc.CreateAttribute("userChangedData");
                userChangedData.Value = HasUserModifiedData.ToString();
                eControl.Attributes.Append(userChangedData);

                // GetCurrentData runs before SaveConnectContext, so the context stores the Date
                // just parsed from the picker text.
                eControl.InnerText = GetCurrentData();
                eJobData.AppendChild(eControl);
                SaveConnectContext();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5452, "A problem occurred saving DatePicker [" + Name + "] to xml", ex, 3);
            }
        }

        public override string ValidateControl()
        {
            // Only forced mode requires a value; an empty field passes in every other mode. A
            // non-empty field must parse as an en-GB date, and an empty return string means the
            // control is valid.
            if (HandHeldEditMode == EHandHeldEditMode.forced)
            {
                if (m_datePicker.Text == "")
                {
                    return "Enter a value for " + LabelText; ;
                }
            }
            if (m_datePicker.Text != "")
            {
                DateTime dtCheck;
                var ci = System.Globalization.CultureInfo.GetCultureInfo("en-GB");
                if (DateTime.TryParse(m_datePicker.Text, ci, System.Globalization.DateTimeStyles.None, out dtCheck) == false)
                {
                    return LabelText + " is not a valid date.";
                }
            }
            return "";
        }

        public override void LoadQueryData(DataTable dt, bool resetSavedValue, bool wasInitialQuery, string triggerControl)
        {
            base.LoadQueryData(dt, resetSavedValue, wasInitialQuery, triggerControl);
            try
            {
                // A null table or one with no rows sets Value to the current date-time. Otherwise
                // the first row's CSourceField column is converted, with the current date-time
                // passed as the fallback.
                if (dt != null && dt.Rows.Count > 0)
                {
                    DateTime savedDateTime = TConverting.ToDateTime(dt.Rows[0][CSourceField].ToString(), TConverting.GetCurrentDT());
                    // Value gets DateTime.ToString's default format, not the ISO form used
                    // elsewhere; GetLinearLayout converts it back with TConverting.ToDateTime.
                    Value = savedDateTime.ToString();
                }
                else
                {
                    Value = TConverting.GetCurrentDT().ToString();
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5501, "A problem occurred populating DatePicker [" + Name + "] with a template query", ex, 3);
            }
        }
    }
}
