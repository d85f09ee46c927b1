/*
 * Time-entry control that pairs a label with a non-focusable EditText and reports its time as
 * today's date plus "T" and HH:mm. LoadTemplateXML creates the label as Controls[0] and the
 * EditText as Controls[1], then reads the template settings. GetLinearLayout resolves Value from
 * saved context or an existing string into Time, saves the context back and shows Time in the
 * EditText as hh.mm. GetXMLString builds the reported string from Time once the layout exists, and
 * otherwise from Value. ValidateControl checks the EditText text. TemplateTimePickerDialog records
 * back presses in static state, which TimePickerEditText checks before writing a chosen time.
 */
using Android.App;
using Android.Views;
using Android.Content;
using Android.Widget;
using Android.Graphics;
using System;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common;
using System.Collections.Generic;
using Aldator.Connect.JobLibrary.JobData;
using System.Data;
using Aldator.Common.DataStorage;
using static Android.App.TimePickerDialog;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    // A custom dialog calls the finish method on the calling activity ahead of being able to be dismissed

    public class TemplateTimePicker : TemplateControl
    {
        #region Fields
        private string m_labelText = "";
        private TextView m_textView;
        private EditText m_timePicker;

        /// <summary>
        /// Starts true and is cleared when no usable Value is found; GetLinearLayout writes Time
        /// into the EditText only while this is true.
        /// </summary>
        private bool m_timeLoaded = true;
        #endregion

        #region Properties
        /// <summary>
        /// Same pattern as a plain label: the text is stored and copied to the TextView only when
        /// the view already exists.
        /// </summary>
        public string LabelText
        {
            get { return m_labelText; }
            set
            {
                m_labelText = value;
                if (m_textView != null)
                    m_textView.Text = value;
            }
        }

        /// <summary>
        /// Time of day only, with no date; it stays zero until a Value or context string is parsed.
        /// </summary>
        public TimeSpan Time { get; set; }
        #endregion

        #region Construction
        public TemplateTimePicker(TemplatePage parentPage) : base(parentPage)
        {
            // Written out as the userChangedData attribute by SaveJobXML.
            HasUserModifiedData = false;
        }
        #endregion

        #region Overridden Functions
        /// <summary>
        /// Returns exactly one result, holding the same string that SaveJobXML writes.
        /// </summary>
        public override List<TemplateResults> GetSelectedDataForControls()
        {
            List<TemplateResults> tr = new List<TemplateResults>();
            string xmlStr =  GetXMLString();
            tr.Add(new TemplateResults(Name, xmlStr, Type));
            return tr;
        }

        public override void EnableControl()
        {
            // nothin
        }
        #endregion

        public string CSourceField { get; set; }

        public bool AlwaysValidate { get; set; }

        public void LoadTemplateXML(XmlNode dataNode, Context context)
        {
            try
            {
                TemplateNode = dataNode;
                Type = dataNode.Name;

                // The label must be added first, because GetInputView takes Controls[1] as the
                // time field.
                m_textView = new TextView(context);
                m_textView.SetTextColor(Color.Black);
                m_textView.LayoutParameters = new ViewGroup.LayoutParams(
                    ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                Controls.Add(m_textView);



                // adds an EditText for time entry
                try
                {
                    // EditText that shows the selected time
                    m_timePicker = new EditText(context);
                    // Not focusable, so the field does not take keyboard focus; its text is set in
                    // code by GetLinearLayout.
                    m_timePicker.Focusable = false;
                    m_timePicker.SetTextColor(Color.Black);

                    LinearLayout.LayoutParams viewParams = new LinearLayout.LayoutParams(
                        ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    viewParams.SetMargins(0, 0, 0, 5);

                    m_timePicker.LayoutParameters = viewParams;



                    Controls.Add(m_timePicker);
                }
                catch (InflateException)
                {
                    Log.WriteLog("Could not create TimePicker - inflate exception", ELogType.error);
                }


                bool androidDisplayCodeFound = false;
                foreach (XmlElement eInfo in dataNode.ChildNodes)
                {
                    switch (eInfo.Name)
                    {
                        case "smsenabled": break;
                        case "print": break;
                        case "printorder": break;
                        case "descriptionorder": break;
                        case "despatchervisible": break;
                        case "despatcheredit": break;
                        case "defaultvalue": break;
                        case "labelposition": break;
                        case "labelsizepos": break;
                        case "reset": break;
                        case "pageorder": break;
                        // The "time" node is ignored; the starting time comes only from Value or
                        // saved context.
                        case "time": break;

                        case "jobsheetorder":
                            LoadJobSheetOrder(eInfo.InnerText);
                            break;
                      
                        case "name":
                            Name = eInfo.InnerText;
                            break;
                      
                        case "labeltext":
                            LabelText = eInfo.InnerText;
                            LabelTextJobSheet = eInfo.InnerText;
                            break;
                      
                        case "left":
                            Position.Left = eInfo.InnerText.ToInt();
                            break;

                        case "displayonjobsheet":
                            DisplayOnJobSheet = eInfo.InnerText;
                            break;


                        case "top":
                            Position.Top = eInfo.InnerText.ToInt();
                            break;
                        
                        case "width":
                            Position.Width = eInfo.InnerText.ToInt();
                            break;
                        
                        case "height":
                            Position.Height = eInfo.InnerText.ToInt();
                            break;

                        case "sourcequery":
                            CSourceQuery = eInfo.InnerText;
                            break;

                        case "sourcefield":
                            CSourceField = eInfo.InnerText;
                            break;

                        case "handheldedit":
                            HandHeldEditMode = (EHandHeldEditMode)eInfo.InnerText.EnumParse(EHandHeldEditMode.notSet, 5445);
                            break;

                        case "usecontext":
                            UseContext = eInfo.InnerText.ToBoolean();
                            break;

                        case "loadcontext":
                            LoadContext = eInfo.InnerText.ToBoolean();
                            break;

                        case "savecontext":
                            SaveContext = eInfo.InnerText.ToBoolean();
                            break;

                        case "alwaysvalidate":
                            AlwaysValidate = eInfo.InnerText.ToBoolean();
                            break;

                        // Same rule as the text view: the first androiddisplaycode fixes
                        // VisibleCode and later smsorder or androiddisplaycode tags are skipped. A
                        // parse failure raises alert 5717.
                        case "smsorder":
                        case "androiddisplaycode": // androiddisplaycode gets priority over smsorder
                            try
                            {
                                if (!androidDisplayCodeFound)
                                {
                                    if (eInfo.Name == ("androiddisplaycode"))
                                    {
                                        androidDisplayCodeFound = true;
                                    }

                                    VisibleCode = byte.Parse(eInfo.InnerText);
                                }
                            }
                            catch (System.Exception ex)
                            {
                                AlertHandler.SendAlert(5717,"A problem occurred converting [" + eInfo.InnerText + "] to the VisibleCode for a timepicker", ex, 2);
                            }

                            break;

                        default:
                            string msg = "Unknown XML node in TemplateTime picker template:[" + eInfo.Name + "]";
                            Log.WriteLog(msg, ELogType.info);
                            if (TSetupBase.GeneralInfo.IsBetaVersion)
                            {
                                AlertHandler.SendAlert(5856,msg, 2);
                            }

                            break;
                    }
                }


                SetVisible();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5863,"A problem ocurred loading the template xml for an Android TemplateTimePicker", ex, 2);
            }
        }

        #region Context Functions

        public override View GetInputView()
        {
            // Returns the EditText when it was created; a count of one means only the label
            // exists.
            if (Controls.Count > 1)
                return Controls[1];
           
            return null;
        }

        /// <summary>
        /// Reads the saved string for this Name. An empty result or one DateTime.TryParse rejects
        /// clears m_timeLoaded and leaves Time as it was. Otherwise only the time of day is kept,
        /// for example "2020-01-01T14:05" gives Time 14:05.
        /// </summary>
        public override void LoadConnectContext()
        {
            base.LoadConnectContext();
            Value = ConnectContext.LoadContextValue(Name);
            if (Value == null || Value == "")
            {
                m_timeLoaded = false;
                return;
            }
            
            DateTime dtDefault;
            if (DateTime.TryParse(Value, out dtDefault))
                Time = dtDefault.TimeOfDay;
            else
            {
                m_timeLoaded = false;
            }



            
        }

        public override void SaveConnectContext()
        {
            if (SaveContext)
            {
                // Saves the GetXMLString form ("yyyy-MM-ddTHH:mm"), which is a format
                // LoadConnectContext's DateTime.TryParse reads back.
                ConnectContext.SaveContextValue(Name, GetXMLString());
            }
        }
        #endregion

        #region Generate Data Functions
        /// <summary>
        /// Chooses among three sources for Time. With LoadContext set and Value empty, Time comes
        /// from context. A non-empty Value is parsed directly, and a failed parse leaves Time and
        /// m_timeLoaded unchanged. An empty Value without LoadContext only clears m_timeLoaded. The
        /// method always returns 1, even when the alert path runs.
        /// </summary>
        public override int GetLinearLayout(ref LinearLayout linearLayout)
        {
            try
            { 
                base.GetLinearLayout(ref linearLayout);
                
                if (LoadContext && Value == "")
                    LoadConnectContext();
                else if (Value != "")
                {
                    DateTime dtDefault;
                    if (DateTime.TryParse(Value, out dtDefault))
                        Time = dtDefault.TimeOfDay;

                }
                else
                {
                    m_timeLoaded = false;
                }


                // right after loading context we have to move to saving context so that the data is correct upon running validate
                SaveConnectContext();

                if (m_timeLoaded)
                {
                    // Uses the escaped-dot TimeSpan format that ValidateControl parses, for
                    // example 9 h 5 m gives "09.05".
                    m_timePicker.Text = Time.ToString(@"hh\.mm");
                }

               
            }
            catch (System.Exception ex)
            {
                AlertHandler.SendAlert(5451, String.Format("A problem occurred setting the linear layout for DatePicker [{0}], Value [{1}]", Name, Value), ex, 3);
            }

            return 1;
        }

        public override string GetCurrentData(bool jobDone = false)
        {
            return GetXMLString();
        }

        public override void SaveJobXML(ref XmlElement eJobData, XmlDocument xDoc, bool jobDone = false)
        {
            try
            {
                // The element is named after the control, carries type and userChangedData
                // attributes and holds the GetXMLString value. Context is saved afterwards only
                // when SaveContext is set.
                XmlElement eData = xDoc.CreateElement(Name);
                XmlAttribute aType = xDoc.CreateAttribute("type");
                aType.Value = Type;
                eData.Attributes.Append(aType);
                XmlAttribute aUserChanged = xDoc.CreateAttribute("userChangedData");
                aUserChanged.Value = HasUserModifiedData.ToString();
                eData.Attributes.Append(aUserChanged);

                string time = GetXMLString();

                eData.InnerText = time;

                eJobData.AppendChild(eData);

                SaveConnectContext();
            }
            catch (System.Exception ex)
            {
                AlertHandler.SendAlert(5452,"A problem occurred saving DatePicker [" + Name + "] to xml", ex, 3);
            }
        }

        #region Overridden methods

        /// <summary>
        /// Always uses today's date from TConverting.GetCurrentDT as the date part. After layout,
        /// an empty EditText gives "" with no date at all; otherwise the hours and minutes come
        /// from Time, not from the EditText text. For example, Time 7:05 gives hour "7", padded to
        /// "07", and the result ends "T07:05". Before layout, or without an EditText, the time is
        /// read from Value instead.
        /// </summary>
        string GetXMLString()
        {

            string date = TConverting.GetCurrentDT().ToString("yyyy-MM-dd") + "T";
            if (LinearLayoutGenerated && m_timePicker != null)
            {
                if(m_timePicker.Text == "")
                {
                    return "";
                }
                string hour = Time.Hours.ToString();
                if (hour.Length == 1)
                    hour = "0" + hour;

                date += hour + ":";

                string min = Time.Minutes.ToString();
                if (min.Length == 1)
                    min = "0" + min;

                date += min;
            }
            else
            {
                // this should only be triggered from the saveqa
                try
                {
                    // The only time this will get hit is when Value is not empty and the time is not loaded
                    // regardless we need to check to see if Value contains a legit time, if so set it
                    DateTime dt = TConverting.ToDateTime(Value);

                    // Padding by hand: a one-digit hour such as 9 becomes "09", the same rule as
                    // the Time branch above.
                    string hour = dt.Hour.ToString();
                    if (hour.Length == 1)
                        hour = "0" + hour;

                    date += hour + ":";

                    string min = dt.Minute.ToString();
                    if (min.Length == 1)
                        min = "0" + min;

                    date += min;
                }
                catch (Exception ex)
                {
                    // if the Value is empty or doesn't contain a datetime, just build this
                   
                    date += "00:00";
                    // The caught exception still raises alert 5878 after "00:00" has been
                    // appended.
                    AlertHandler.SendAlert(5878,"An error occurred validating a TimePicker", ex, 2);
                }
            }

            return date;
        }

        /// <summary>
        /// Checks the displayed text, not Time. For example, "14.05" passes, while "14:05" fails
        /// because the pattern expects a dot. TryParseExact with a null provider uses the current
        /// culture.
        /// </summary>
        public override string ValidateControl()
        {
            // An empty field fails here only in forced mode; in other modes it is accepted.
            if (HandHeldEditMode == EHandHeldEditMode.forced && m_timePicker.Text == "")
                return "Enter a value for " + LabelText;

            if (m_timePicker.Text == "")
                return "";

            TimeSpan dt;
            if (!TimeSpan.TryParseExact(m_timePicker.Text, @"hh\.mm", null, out dt))
                return LabelText + " is not a valid time.";

            return "";
        }

        public override void LoadQueryData(DataTable dt, bool resetSavedValue, bool wasInitialQuery, string triggerControl)
        {
            base.LoadQueryData(dt, resetSavedValue, wasInitialQuery, triggerControl);

            try
            {
                // Takes the CSourceField column of the first row only and passes the current time
                // as the second argument of ToDateTime. With a null or empty table, the current
                // time becomes Value. Value is stored in DateTime.ToString form, which
                // GetLinearLayout later reads with DateTime.TryParse.
                if (dt != null && dt.Rows.Count > 0)
                    Value = dt.Rows[0][CSourceField].ToString().ToDateTime(TConverting.GetCurrentDT()).ToString();
                else
                    Value = TConverting.GetCurrentDT().ToString();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5502,"A problem occurred populating TimePicker [" + Name + "] with a query result", ex, 3);
            }
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Both fields are static, so every dialog instance shares one back-press flag and one calling
    /// object.
    /// </summary>
    public class TemplateTimePickerDialog : Android.App.TimePickerDialog
    {
        // added for time picker for backpress functionality
        static bool m_onBackPressed = false;
        public static bool OnBackPressedVal { get { return m_onBackPressed; } set { m_onBackPressed = value; } }

        /// <summary>
        /// Starts as a boxed false and is replaced only by the six-argument constructor.
        /// </summary>
        static object m_callingObject = false;
        public static object CallingObject { get { return m_callingObject; } set { m_callingObject = value; } }

        public TemplateTimePickerDialog(Context context, EventHandler<TimePickerDialog.TimeSetEventArgs> callback, int hour, int min, bool is24Hour) :
            base(context, callback, hour, min, is24Hour)
        {
            // Each new dialog clears the shared flag, so a back press on an earlier dialog does
            // not block this dialog's time callback.
            OnBackPressedVal = false;
        }


        /// <summary>
        /// Chains to the five-argument constructor, so the flag is reset before CallingObject is
        /// stored.
        /// </summary>
        public TemplateTimePickerDialog(Context context, EventHandler<TimePickerDialog.TimeSetEventArgs> callback, int hour, int min, bool is24Hour, object callingObject) :
            this(context, callback, hour, min, is24Hour)
        {
            CallingObject = callingObject;
        }

        public override void OnBackPressed()
        {
            // The flag is set before the base call, so it is already true for any handler that
            // runs during dismissal.
            OnBackPressedVal = true;
            base.OnBackPressed();
        }

    }
    /// <summary>
    /// A non-focusable EditText that opens a 24-hour TemplateTimePickerDialog on each click,
    /// starting at the current hour and minute. The dialog uses the current context from
    /// AppStorage.
    /// </summary>
    public class TimePickerEditText : EditText
    {

        public TimePickerEditText(Context context) : base(context)
        {
            Focusable = false;
            Click += TimePickerEditText_Click;
        }

        private void TimePickerEditText_Click(object sender, EventArgs e)
        {
            DateTime t = TConverting.GetCurrentDT();
            Dialog d = new TemplateTimePickerDialog(AppStorage.GetAppStorageInstance().ContextManager.CurrentContext, TimeChosen, t.Hour, t.Minute, true);
            d.SetTitle("Choose the time:");
            d.Show();
        }
        /// <summary>
        /// Returns the current time when the text is empty. Otherwise it splits the text at the
        /// first colon and adds the hours and minutes to DateTime's default value, for example
        /// "09:30" gives 09:30 on that base date.
        /// </summary>
        private DateTime GetSelectedTime()
        {
            if (Text == "")
            {
                return TConverting.GetCurrentDT();
            }
            DateTime dt = new DateTime();
            dt = dt.AddHours(Text.Substring(0, Text.IndexOf(":")).ToInt());
            return dt.AddMinutes(Text.Substring(Text.IndexOf(":") + 1).ToInt());
        }


        private void TimeChosen(object sender, TimeSetEventArgs e)
        {
            // Skips the update when the shared back-press flag is set.
            if (!TemplateTimePickerDialog.OnBackPressedVal)
            {
                DateTime t = new DateTime();
                // Only the hour and minute matter: new DateTime() supplies a fixed base date, and
                // "HH:mm" turns hour 9, minute 5 into "09:05".
                DateTime dt = new DateTime(t.Year, t.Month, t.Day, e.HourOfDay, e.Minute, 0);
                Text = dt.ToString("HH:mm");
            }
            
        }
    }
}
