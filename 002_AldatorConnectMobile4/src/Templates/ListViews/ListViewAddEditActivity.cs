/*
 * Builds a scrolling form with one input control per field in
 * CommonListViewRoutines.DisplayFields, prefills it from the static InputData when the intent's
 * "mode" extra is "edit", and on any options-menu selection checks every control and writes its
 * values into the static SelectedData list. OnCreate builds the controls through GetLinearLayout,
 * which records each value-bearing control in m_controlsAndData. PopulateData and OKClicked then
 * walk that map, so it must be filled before either runs. A clean check returns Ok with a "mode"
 * extra of "nontemplated". Any problem shows a message and keeps the form open, and the back
 * button returns Canceled.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using Aldator.ConnectMobile4.Support;
using Android.Text;
using Aldator.Connect.JobLibrary.TemplateProcessing;

using Android.Content;
using System.Collections.Generic;
using Android.Graphics.Drawables;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Common.DataStorage;
using Aldator.Common;
using Android.Support.V4.Content;
using System.Linq;

namespace Aldator.ConnectMobile4.Templates.ListViews
{
    [Activity(Label = "My Activity")]
    public class ListViewAddEditActivity : BaseActivity
    {
        /// <summary>
        /// Rebuilt on every OK press from the current control values. Being static, it outlives
        /// this activity instance, so its contents are still readable after Finish.
        /// </summary>
        public static List<TemplateResults> SelectedData = new List<TemplateResults>();
        /// <summary>
        /// Maps each value-bearing control to the field it edits. Description labels and separators
        /// are not added, so this holds exactly one entry per field whose type the layout switch
        /// handles. Keys are newly created views, so Add never meets a duplicate key.
        /// </summary>
        private Dictionary<View, CColumnHeaderDisplayField> m_controlsAndData = new Dictionary<View, CColumnHeaderDisplayField>();
        private List<CColumnHeaderDisplayField> m_displayFields;
        /// <summary>
        /// Static record that PopulateData reads in edit mode; when it is null the form is left
        /// blank.
        /// </summary>
        private static TemplateControlDataListItem m_InputData;

        public ListViewAddEditActivity() : base()
        {
            IsJobDataLoaded = true; //This activity will require the job to be loaded by default
        }

        public static TemplateControlDataListItem InputData
        {
            get
            {
                return m_InputData;
            }
            set { m_InputData = value; }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            MenuInflater inflater = new MenuInflater(this);
            inflater.Inflate(Resource.Menu.template_screen, menu);
            return true;
        }

        /// <summary>
        /// Every menu item, whatever its id, runs the OK check. OKClicked may already have called
        /// Finish by the time the base handler runs.
        /// </summary>
        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            OKClicked();
            return base.OnMenuItemSelected(featureId, item);
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            if (IsJobDataLoaded)
            {
                // When the job cache has been reset, the activity closes before any form is built,
                // so no result is set here.
                if (AppStorage.GetAppStorageInstance().JobDataReset)
                {
                    Aldator.Common.Log.WriteLog($"Exiting activity [{ComponentName.ClassName}] as cache has been reset and job data is not present", ELogType.Info);
                    Finish();
                    return;
                }
            }

            m_displayFields = CommonListViewRoutines.DisplayFields;
            // GetLinearLayout iterates this list, so a null list ends the activity instead of
            // building an empty form.
            if (m_displayFields == null)
            {
                Finish();
                return;
            }

            // The controls must exist and be registered in m_controlsAndData before PopulateData
            // runs, because PopulateData only fills controls already in that map.
            LinearLayout uilayout = GetLinearLayout();
            string mode = Intent.GetStringExtra("mode");
            if (mode == "edit")
            {
                PopulateData();
            }

            // The title comes from the "title" intent extra and is null when the caller did not
            // supply one.
            string s = Intent.GetStringExtra("title");
            Title = s;

            var linearBackground = ContextCompat.GetDrawable(this, Resource.Drawable.button_colourles_newer);
            uilayout.Background = linearBackground;
            uilayout.VerticalScrollBarEnabled = true;
            ScrollView scrollView = new ScrollView(this);

            scrollView.AddView(uilayout);

            SizePixels size = ViewSupport.GetScreenSizePixels(this);
            // The scroll view takes 95% of the screen width, cast down to whole pixels; for
            // example, 1080 px gives 1026 px.
            int width = (int)(size.Width * 0.95);
            scrollView.LayoutParameters = new ViewGroup.LayoutParams(width, ViewGroup.LayoutParams.MatchParent);

            // An outer white RelativeLayout fills the window and centres the narrower scroll view
            // horizontally.
            var uiview = new RelativeLayout(this);
            uiview.AddView(scrollView);
            uiview.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            uiview.SetGravity(GravityFlags.CenterHorizontal);
            uiview.SetBackgroundColor(Android.Graphics.Color.White);
            AddContentView(uiview, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        }

        /// <summary>
        /// Adds one block per display field, in list order. Date, time and text fields get a black
        /// description label followed by their control. A checkbox carries its own text. Read-only
        /// fields get a disabled control with the border_readonly background, and editable ones get
        /// AddBorderToView. Every control uses full width with a 5 px bottom margin. A separator
        /// follows each field, including a field whose type matches no case, which then shows only
        /// the separator.
        /// </summary>
        private LinearLayout GetLinearLayout()
        {
            LinearLayout linearLayout = new LinearLayout(this);
            linearLayout.Orientation = Android.Widget.Orientation.Vertical;
            foreach (CColumnHeaderDisplayField cColumnHeaderDisplayField in m_displayFields)
            {
                switch (cColumnHeaderDisplayField.CValueType)
                {
                    case EValueType.CheckBox:
                        CheckBox checkBox = new CheckBox(this);
                        // A read-only checkbox still shows the value later set by PopulateData,
                        // but the user cannot change it.
                        checkBox.Enabled = cColumnHeaderDisplayField.CReadOnly ? false : true;
                        checkBox.Text = cColumnHeaderDisplayField.CDescription;
                        checkBox.SetTextColor(Android.Graphics.Color.Black);

                        m_controlsAndData.Add(checkBox, cColumnHeaderDisplayField);
                        checkBox.SetTextColor(Android.Graphics.Color.Black);
                        if (cColumnHeaderDisplayField.CReadOnly)
                        {
                            checkBox.SetBackgroundResource(Resource.Drawable.border_readonly);
                        }
                        else
                        {
                            checkBox.AddBorderToView(this);
                        }

                        LinearLayout.LayoutParams checkboxParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                        checkboxParams.SetMargins(0, 0, 0, 5);
                        checkBox.LayoutParameters = checkboxParams;

                        linearLayout.AddView(checkBox);
                        break;
                    case EValueType.DateInput:
                        TextView descriptionDate = new TextView(this)
                        {
                            Text = cColumnHeaderDisplayField.CDescription
                        };
                        descriptionDate.SetTextColor(Android.Graphics.Color.Black);
                        linearLayout.AddView(descriptionDate);

                        // Date and time controls are registered in the map before styling; the
                        // order does not matter, since only the view reference is stored.
                        DatePickerEditText datePickerEditText = new DatePickerEditText(this);
                        datePickerEditText.Enabled = cColumnHeaderDisplayField.CReadOnly ? false : true;
                        m_controlsAndData.Add(datePickerEditText, cColumnHeaderDisplayField);

                        datePickerEditText.SetTextColor(Android.Graphics.Color.Black);
                        if (cColumnHeaderDisplayField.CReadOnly)
                        {
                            datePickerEditText.SetBackgroundResource(Resource.Drawable.border_readonly);
                        }
                        else
                        {
                            datePickerEditText.AddBorderToView(this);
                        }

                        LinearLayout.LayoutParams dateParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                        dateParams.SetMargins(0, 0, 0, 5);
                        datePickerEditText.LayoutParameters = dateParams;


                        linearLayout.AddView(datePickerEditText);
                        break;
                    case EValueType.TimeInput:
                        TextView descriptionTime = new TextView(this)
                        {
                            Text = cColumnHeaderDisplayField.CDescription
                        };
                        descriptionTime.SetTextColor(Android.Graphics.Color.Black);
                        linearLayout.AddView(descriptionTime);

                        TimePickerEditText timePickerEditText = new TimePickerEditText(this);
                        timePickerEditText.Enabled = cColumnHeaderDisplayField.CReadOnly ? false : true;
                        m_controlsAndData.Add(timePickerEditText, cColumnHeaderDisplayField);

                        timePickerEditText.SetTextColor(Android.Graphics.Color.Black);
                        if (cColumnHeaderDisplayField.CReadOnly)
                        {
                            timePickerEditText.SetBackgroundResource(Resource.Drawable.border_readonly);
                        }
                        else
                        {
                            timePickerEditText.AddBorderToView(this);
                        }

                        LinearLayout.LayoutParams textParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                        textParams.SetMargins(0, 0, 0, 5);
                        timePickerEditText.LayoutParameters = textParams;

                        linearLayout.AddView(timePickerEditText);
                        break;

                    case EValueType.CharacterText:
                    case EValueType.NumericText:
                    case EValueType.DecimalText:
                    case EValueType.NotesText:
                        // Text-type labels fall back to CName when CDescription is empty. Date and
                        // time labels have no such fallback.
                        TextView description = new TextView(this)
                        {
                            Text = (cColumnHeaderDisplayField.CDescription != "") ? cColumnHeaderDisplayField.CDescription : cColumnHeaderDisplayField.CName
                        };
                        description.SetTextColor(Android.Graphics.Color.Black);
                        linearLayout.AddView(description);

                        EditText currentView = new EditText(this);
                        currentView.Enabled = cColumnHeaderDisplayField.CReadOnly ? false : true;
                        // This setting is always replaced below, by either the text or the
                        // phone-keypad input type.
                        currentView.InputType = Android.Text.InputTypes.TextFlagNoSuggestions; //initial setting

                        currentView.SetTextColor(Android.Graphics.Color.Black);
                        if (cColumnHeaderDisplayField.CReadOnly)
                        {
                            currentView.SetBackgroundResource(Resource.Drawable.border_readonly);
                        }
                        else
                        {
                            currentView.AddBorderToView(this);
                        }

                        // Character and notes fields keep free text without suggestions. Numeric
                        // and decimal fields switch to the phone keypad.
                        if (cColumnHeaderDisplayField.CValueType == EValueType.NotesText || cColumnHeaderDisplayField.CValueType == EValueType.CharacterText)
                        {
                            currentView.InputType = Android.Text.InputTypes.TextFlagNoSuggestions;
                        }
                        else
                        {
                            // Numeric and decimal fields use the phone keypad, so they take
                            // digits and symbols from that pad.
                            currentView.SetRawInputType(InputTypes.ClassPhone);
                            currentView.InputType = Android.Text.InputTypes.ClassPhone;
                        }

                        LinearLayout.LayoutParams param = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                        param.SetMargins(0, 0, 0, 5);                        
                        currentView.LayoutParameters = param;

                        m_controlsAndData.Add(currentView, cColumnHeaderDisplayField);
                        linearLayout.AddView(currentView);
                        break;
                }

                // The separator sits outside the switch, so it follows every field whatever its
                // type.
                linearLayout.AddView(Common.VIEWFuncs.GetSeperator(this, Android.Graphics.Color.Black));
            }
            return linearLayout;
        }

        /// <summary>
        /// Clears SelectedData, then visits each control in m_controlsAndData. It records a
        /// TemplateResults entry holding the field's CName, value and a control-kind tag, and
        /// collects one message per problem. Only the problems list decides whether the activity
        /// closes. If an exception stops the loop, it is reported as a warning alert, and the
        /// problems gathered so far still decide the outcome.
        /// </summary>
        private void OKClicked()
        {
            List<string> problems = new List<string>();
            try
            {
                SelectedData = new List<TemplateResults>(); // reset "results"

                for (int i = 0; i < m_controlsAndData.Count; i++)
                {
                    KeyValuePair<View, CColumnHeaderDisplayField> currentItem = m_controlsAndData.ElementAt(i);
                    switch (currentItem.Value.CValueType)
                    {
                        case EValueType.DateInput:
                            DatePickerEditText datePickerEditText = (DatePickerEditText)currentItem.Key;
                            // An empty date adds a problem and no result entry. A filled one is
                            // parsed by the ToDateTime extension and re-emitted with the time
                            // included. For example, 5 March 2021 at midnight becomes
                            // "2021-03-05T00:00:00".
                            if (datePickerEditText.Text == "")
                            {
                                problems.Add("Enter a value for " + currentItem.Value.CDescription);
                            }
                            else
                            {
                                DateTime tempDate = datePickerEditText.Text.ToDateTime();
                                string dateOutput = tempDate.ToString("yyyy-MM-ddTHH:mm:ss");
                                SelectedData.Add(new TemplateResults(currentItem.Value.CName, dateOutput, "datepicker"));
                            }
                            break;

                        case EValueType.TimeInput:
                            TimePickerEditText timePickerEditText = (TimePickerEditText)currentItem.Key;
                            // The time is stored as the raw control text, with no parsing. Only
                            // emptiness is checked.
                            String timeVal = timePickerEditText.Text;
                            if (timeVal == "")
                            {
                                problems.Add("Enter a value for " + currentItem.Value.CDescription);
                            }
                            else
                            {
                                SelectedData.Add(new TemplateResults(currentItem.Value.CName, timeVal, "timepicker"));
                            }
                            break;

                        case EValueType.CheckBox:
                            CheckBox checkBox = (CheckBox)currentItem.Key;
                            // A checkbox can never add a problem. It always yields "Y" when
                            // checked and "N" otherwise.
                            SelectedData.Add(new TemplateResults(currentItem.Value.CName, (checkBox).Checked ? "Y" : "N", "checkbox"));
                            break;

                        case EValueType.DecimalText:
                        case EValueType.CharacterText:
                            EditText decimalValue = (EditText)currentItem.Key;
                            string decimalOutput = decimalValue.Text;
                            // Both kinds reject empty text. Only DecimalText is also checked with
                            // double.TryParse. The text is added to SelectedData whether or not a
                            // problem was recorded.
                            if (decimalOutput == "")
                            {
                                problems.Add("Enter a value for " + currentItem.Value.CDescription);
                            }
                            else
                            {                                
                                double value;
                                // Decimal fields must parse as a number, so any non-numeric text
                                // there is reported as a problem.
                                if(currentItem.Value.CValueType == EValueType.DecimalText && !double.TryParse(decimalOutput,out value))
                                {
                                    problems.Add(currentItem.Value.CDescription + " must be a number");
                                }
                            }
                            SelectedData.Add(new TemplateResults(currentItem.Value.CName, ((EditText)currentItem.Key).Text, "textbox"));
                            break;

                        case EValueType.NumericText:
                            EditText numberValue = (EditText)currentItem.Key;
                            string numberOutput = numberValue.Text;
                            if (numberOutput == "")
                            {
                                problems.Add("Enter a value for " + currentItem.Value.CDescription);
                            }
                            else
                            {                                
                                int i_value;
                                // Whole numbers only. For example, "12" passes, while "12.5" or ""
                                // fails int.TryParse and records the "must be a whole number"
                                // problem. The text is still added to the results below.
                                if (!int.TryParse(numberOutput, out i_value))
                                {
                                    problems.Add(currentItem.Value.CDescription + " must be a whole number");
                                }
                            }                           
                            SelectedData.Add(new TemplateResults(currentItem.Value.CName, ((EditText)currentItem.Key).Text, "textbox"));
                            break;

                        case EValueType.NotesText:
                            EditText textValue = (EditText)currentItem.Key;
                            string textOutput = textValue.Text;
                            // Notes are checked only for emptiness; any non-empty text is
                            // accepted.
                            if (textOutput == "")
                            {
                                problems.Add("Enter a value for " + currentItem.Value.CDescription);
                            }
                            SelectedData.Add(new TemplateResults(currentItem.Value.CName, ((EditText)currentItem.Key).Text, "textbox"));
                            break;
                    }
                }
            }
            catch(Exception ex)
            {
                AlertHandler.SendAlert(5468, "A problem occurred saving the selected data in ListViewAddEditActivity", ex, (int)EAlertType.Warning);
            }
            // With no problems, the caller receives Ok and an intent whose "mode" extra is
            // "nontemplated", and the activity closes.
            if (problems.Count == 0)
            {
                Bundle bundle = new Bundle();
                Intent intent = new Intent();
                bundle.PutString("mode", "nontemplated");
                intent.PutExtras(bundle);
                SetResult(Android.App.Result.Ok, intent);
                Finish();
            }
            else
            {
                // Builds a header line followed by one line per problem. For two problems the text
                // is the header, newline, the first problem, newline, the second problem.
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                builder.Append("Please resolve the following problems:");
                builder.Append(System.Environment.NewLine);
                for (int i = 0; i < problems.Count; i++)
                {
                    builder.Append(problems[i]);
                    // Skipping the newline after the last entry keeps the message free of a
                    // trailing blank line.
                    if (i < problems.Count - 1)
                    {
                        builder.Append(System.Environment.NewLine);
                    }
                }

                // The activity stays open so the user can correct the listed fields and press OK
                // again.
                Common.MessageBox.Show(builder.ToString(), "Please solve the following issues:", this);
            }
        }

        /// <summary>
        /// Going back always reports Canceled, with an intent carrying an empty bundle, so nothing
        /// entered on the form is returned as a result.
        /// </summary>
        public override void OnBackPressed()
        {
            base.OnBackPressed();
            Bundle bundle = new Bundle();
            Intent intent = new Intent();
            intent.PutExtras(bundle);
            SetResult(Android.App.Result.Canceled, intent);
            Finish();
        }


        /// <summary>
        /// Copies values from InputData into the controls already registered in m_controlsAndData.
        /// It looks up each field by its CName in lower case. A field with no matching detail
        /// leaves its control empty. Any exception is sent as a warning alert, and controls filled
        /// before the failure keep their values.
        /// </summary>
        private void PopulateData()
        {
            try
            {
                if (InputData == null)
                {
                    return;
                }

                Field actField;
                foreach (KeyValuePair<View, CColumnHeaderDisplayField> cInputView in m_controlsAndData)
                {
                    actField = InputData.GetDetailWithName(cInputView.Value.CName.ToLower());
                    if (actField != null)
                    {
                        switch(cInputView.Value.CValueType)
                        {
                            case EValueType.CheckBox:
                                ((CheckBox)cInputView.Key).Checked = actField.Value.ToBoolean();
                                break;

                            // Dates not later than 1 January 2010 leave the control blank. A later
                            // value such as 4 July 2023 is shown as "04/07/2023".
                            case EValueType.DateInput:
                                DatePickerEditText datePickerEditText = (DatePickerEditText)cInputView.Key;
                                DateTime dt = actField.Value.ToDateTime();
                                if (dt > new DateTime(2010,1,1))
                                {
                                    datePickerEditText.Text = dt.ToString("dd/MM/yyyy");
                                }
                                break;

                            case EValueType.TimeInput:
                                TimePickerEditText timePickerEditText = (TimePickerEditText)cInputView.Key;
                                DateTime dd = actField.Value.ToDateTime();
                                // Times use the same cut-off, so only values after 1 January 2010
                                // are shown, as hours and minutes; for example, 14:05.
                                if(dd > new DateTime(2010,1,1))
                                {
                                    timePickerEditText.Text = dd.ToString("HH:mm");
                                }
                                break;

                            case EValueType.DecimalText:
                            case EValueType.NumericText:
                            case EValueType.CharacterText:
                            case EValueType.NotesText:
                                ((EditText)cInputView.Key).Text = actField.Value;
                                break;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                AlertHandler.SendAlert(5467, "A problem occurred loading data into ListViewEditAddActivity", ex, (int)EAlertType.Warning);
            }
        }

    }
}
