/*
 * Builds and drives an Android drop-down (Spinner) field for a job template, read from an XML
 * node, and hands its selected value back for job data, validation and saved context.
 * LoadTemplateXML creates the label and spinner, parses the settings, and may wrap the spinner in
 * a horizontal row with a keyboard image or with one button per short item. GetLinearLayout then
 * places the views, restores a saved or initial value and saves context. Items come from XML or
 * from query rows through LoadQueryData. Each change to SpinnerItems rebuilds the adapter and
 * reselects the stored Value. SpinnerItemList and SpinnerItem hold the display/value pairs behind
 * the spinner.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using TSetup = Aldator.Connect.Common.TSetupBase;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    public class TemplateComboBox : TemplateControl
    {
        #region MEMBER_VARIABLES

        /// <summary>
        /// Starts at -1 and is only stored and returned here.
        /// </summary>
        private int m_textChangedEventHandlerIndex = -1;
        private string m_cSourceIDField;
        private string m_cSourceDisplayField;
        private bool m_runWhenItemSelected = true;
        /// <summary>
        /// Numeric constant only exposed to other code; this class never reads it.
        /// </summary>
        public const int SPINNER_ENTER_TEXT_TAG = 3453456;

        private LinearLayout m_enterTextLLayout;
        private List<Button> m_buttons;
        private ImageView m_keyboardImageView;

        private string m_labelText = "";
        public const string PLEASE_SELECT_STRING = "<Please Select>";
        private Context m_context;
        private Spinner m_spinner = null;
        /// <summary>
        /// -1 means no "selected" element was given; otherwise a zero-based index into the real
        /// items, shifted past the placeholder in SetSpinnerToInitialValue.
        /// </summary>
        private int m_initialSelectedIndex = -1;
        private string m_initialValue;
        private bool m_alwaysValidate = false;
        private bool m_reset = false;
        /// <summary>
        /// Default limit used by ValidateControl when the XML has no usable "maxlength".
        /// </summary>
        private int m_maxLength = 255;
        private bool m_enterValue;
        private string m_GUID;
        private TextView m_textView;

        private SpinnerItemList m_spinnerItems = new SpinnerItemList();
        /// <summary>
        /// Key used with SetTag to mark the keyboard image view with "Y".
        /// </summary>
        public const int IMAGE_VIEW_DISABLE_TAG = 345345349;

        #endregion

        #region PUBLIC_PROPERTIES

        public int TextChangedEventHandlerIndex { get { return m_textChangedEventHandlerIndex; } set { m_textChangedEventHandlerIndex = value; } }
        public string CSourceIDField { get { return m_cSourceIDField; } set { m_cSourceIDField = value; } }
        public string CSourceDisplayField { get { return m_cSourceDisplayField; } set { m_cSourceDisplayField = value; } }
        public bool RunWhenItemSelected { get { return m_runWhenItemSelected; } set { m_runWhenItemSelected = value; } }
        public LinearLayout EnterTextLLayout { get { return m_enterTextLLayout; } private set { m_enterTextLLayout = value; } }
        public List<Button> Buttons { get { return m_buttons; } set { m_buttons = value; } }
        public ImageView KeyboardImageView { get { return m_keyboardImageView; } private set { m_keyboardImageView = value; } }
        /// <summary>
        /// The setter also pushes the text into the label view once it exists, so a label parsed
        /// after the view is created still shows.
        /// </summary>
        public string LabelText { get { return m_labelText; } set { m_labelText = value; if (m_textView != null) { m_textView.Text = value; } } }

        public Spinner SpinnerInstance { get { return m_spinner; } set { m_spinner = value; } }
        public int InitialSelectedIndex { get { return m_initialSelectedIndex; } private set { m_initialSelectedIndex = value; } }
        public string InitialValue { get { return m_initialValue; } private set { m_initialValue = value; } }
        public bool AlwaysValidate { get { return m_alwaysValidate; } set { m_alwaysValidate = value; } }
        public bool Reset { get { return m_reset; } set { m_reset = value; } }
        public int MaxLength { get { return m_maxLength; } set { m_maxLength = value; } }
        public bool EnterValue { get { return m_enterValue; } set { m_enterValue = value; } }
        public string GUID { get { return m_GUID; } set { m_GUID = value; } }

        /// <summary>
        /// Assigning a new list rebuilds the spinner adapter at once and tries to reselect the
        /// current Value.
        /// </summary>
        public SpinnerItemList SpinnerItems { get { return m_spinnerItems; } set { m_spinnerItems = value; RefreshSpinner(); } }

        #endregion

        #region CONSTRUCTORS

        public TemplateComboBox(TemplatePage parentPage)
            : base(parentPage) { }

        #endregion

        #region PUBLIC_FUNCTIONS

        public bool ShowButtons
        {
            // Reads the "SpinnerShowButtons" value from the "ShowButtons" settings group; it is
            // true when the setting is missing and also when reading it throws.
            get
            {
                try
                {
                    Aldator.Connect.Common.Settings settings = Aldator.Connect.Common.Settings.GetSettings("ShowButtons");
                    return settings.GetSettingValueBoolean("SpinnerShowButtons", true);
                }
                catch (System.Exception) { return true; }
            }
        }

        /// <summary>
        /// Set by AddShowButtonsProperties only when the button row was actually built;
        /// GetLinearLayout checks it before EnterValue.
        /// </summary>
        public bool ShowButtonsConfirmed { get; set; }

        /// <summary>
        /// Returns a single result holding this control's name, its current selection (placeholder
        /// becomes "") and its type.
        /// </summary>
        public override List<TemplateResults> GetSelectedDataForControls()
        {
            List<TemplateResults> results = new List<TemplateResults>();
            string selectedText = GetSelectedItemText();
            results.Add(new TemplateResults(Name, selectedText, Type));
            return results;
        }

        /// <summary>
        /// Controls[0] is always the label, so index 1 is the spinner, present only when the
        /// control was loaded for display.
        /// </summary>
        public override View GetInputView()
        {
            if (Controls.Count > 1)
            {
                return Controls[1];
            }
            return null;
        }

        /// <summary>
        /// The order here matters: the context and label view must exist before ParseXML, because
        /// parsing "items" assigns SpinnerItems and the refresh needs m_context and m_spinner. The
        /// two wrapper steps run after parsing so Name, EnterValue and the items are known. Any
        /// exception is reported as an alert and loading stops.
        /// </summary>
        public void LoadTemplateXML(XmlNode dataNode, Context context, bool isForDisplay)
        {
            try
            {
                TemplateNode = dataNode;
                Type = dataNode.Name;
                m_context = context;
                m_textView = new TextView(context);
                Controls.Add(m_textView);
                m_textView.SetTextColor(Android.Graphics.Color.Black);
                if (isForDisplay)
                {
                    // Creates the spinner; without it RefreshSpinner does nothing and
                    // GetSelectedItemText falls back to Value.
                    AddDisplayProperties(context);
                }

                ParseXML(dataNode);
                // Runs before the buttons step: when it has put the spinner in its row, the
                // spinner already has a parent, so the buttons step sets ShowButtonsConfirmed to
                // false and does not build buttons.
                AddEnterValueProperties(context);
                AddShowButtonsProperties(context);
                SetVisible();
            }
            catch (System.Exception ex)
            {
                Aldator.Connect.Common.AlertHandler.SendAlert(5576, "A problem occurred loading the template XML for a combo box", ex, 3);
            }
        }

        void AddShowButtonsProperties(Context context)
        {
            // Buttons are offered only when the setting allows them, a spinner exists and the item
            // list is small and short (see DoSpinnerItemsSupportButtons).
            if (ShowButtons && m_spinner != null && DoSpinnerItemsSupportButtons())
            {
                // An Android view can have only one parent, so a spinner already placed in another
                // row cannot be added here.
                if (m_spinner.Parent == null)
                {
                    EnterTextLLayout = new LinearLayout(context);
                    EnterTextLLayout.Orientation = Orientation.Horizontal;
                    EnterTextLLayout.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);

                    EnterTextLLayout.AddView(m_spinner, 0);

                    Buttons = new List<Button>();

                    GUID = Name;
                    Button newButton = null;
                    // Counts every item, placeholder included, so each button's Position equals
                    // the matching spinner index; for [placeholder, "Yes", "No"] the buttons get
                    // positions 1 and 2.
                    int position = -1;
                    foreach (SpinnerItem item in SpinnerItems)
                    {
                        position++;
                        if (item.Value != PLEASE_SELECT_STRING)
                        {
                            newButton = new Button(context);
                            newButton.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                            newButton.Text = item.DisplayItem;
                            // The item itself becomes the button's Tag, which is possible because
                            // SpinnerItem derives from Java.Lang.Object; ParentGUID ties it back
                            // to this control by name.
                            item.ParentGUID = GUID;
                            item.Position = position;
                            newButton.Tag = item;
                            EnterTextLLayout.AddView(newButton);
                            Buttons.Add(newButton);
                        }
                    }

                    ShowButtonsConfirmed = true;
                }
                else
                {
                    ShowButtonsConfirmed = false;
                }
            }
        }

        /// <summary>
        /// True only for fixed lists: no source query, at most three real values, and none longer
        /// than four characters. ["Yes", "No"] gives true; ["Yes", "Maybe"] gives false because
        /// "Maybe" has five characters; four real values give false.
        /// </summary>
        bool DoSpinnerItemsSupportButtons()
        {
            if (CSourceQuery != null && CSourceQuery != "")
            {
                return false;
            }
            List<string> spinnerValues = SpinnerItems.Select(i => i.Value).Where(i => i != PLEASE_SELECT_STRING).ToList();
            if (spinnerValues.Count > 3)
            {
                return false;
            }
            // Counts the values longer than four characters; buttons are allowed only when that
            // count is zero.
            if (spinnerValues.Count(i => i.Length > 4) == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Wraps the spinner in a horizontal row with a keyboard image to its right; the GUID (the
        /// control name) goes into the image's Tag so the image can be matched to this control.
        /// </summary>
        void AddEnterValueProperties(Context context)
        {
            if (EnterValue && m_spinner != null)
            {
                EnterTextLLayout = new LinearLayout(context);
                EnterTextLLayout.Orientation = Orientation.Horizontal;
                EnterTextLLayout.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);

                KeyboardImageView = new ImageView(context);
                KeyboardImageView.SetTag(IMAGE_VIEW_DISABLE_TAG, "Y");
                KeyboardImageView.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                // Width 0 with weight 1 lets the spinner take all the width the wrapped-size image
                // leaves free.
                EnterTextLLayout.AddView(m_spinner, 0, new LinearLayout.LayoutParams(0, LinearLayout.LayoutParams.WrapContent, 1f));
                EnterTextLLayout.AddView(KeyboardImageView, 1);

                GUID = Name;
                KeyboardImageView.Tag = GUID;
            }
        }

        /// <summary>
        /// Maps each child element onto a property; layout numbers go through TConverting.ToInt.
        /// Known keys this control ignores fall through silently, and any other key is logged and,
        /// on beta builds, also raised as an alert.
        /// </summary>
        void ParseXML(XmlNode dataNode)
        {
            bool testedVisibleCode = false;
            foreach (XmlElement childNode in dataNode.ChildNodes)
            {
                switch (childNode.Name)
                {
                    case "name":
                        Name = childNode.InnerText;
                        break;
                    case "labeltext":
                        // The same text feeds both the on-screen label and the job sheet label.
                        LabelText = childNode.InnerText;
                        LabelTextJobSheet = childNode.InnerText;
                        break;
                    case "displayonjobsheet":
                        DisplayOnJobSheet = childNode.InnerText;
                        break;
                    case "left":
                        Position.Left = TConverting.ToInt(childNode.InnerText);
                        break;
                    case "top":
                        Position.Top = TConverting.ToInt(childNode.InnerText);
                        break;
                    case "width":
                        Position.Width = TConverting.ToInt(childNode.InnerText);
                        break;
                    case "height":
                        Position.Height = TConverting.ToInt(childNode.InnerText);
                        break;
                    case "items":
                        // Calls the SpinnerItems setter, so with a display spinner present the
                        // adapter is filled during parsing.
                        LoadItemsIntoSpinner(childNode);
                        break;
                    case "sourcequery":
                        CSourceQuery = childNode.InnerText;
                        break;
                    case "sourceidfield":
                        CSourceIDField = childNode.InnerText;
                        break;
                    case "sourcedisplayfield":
                        CSourceDisplayField = childNode.InnerText;
                        break;
                    case "runwhenitemselected":
                        // Defaults to true when the text cannot be read as a boolean, matching the
                        // field's initial value.
                        RunWhenItemSelected = TConverting.ToBoolean(childNode.InnerText, true);
                        break;
                    case "handheldedit":
                        HandHeldEditMode = (EHandHeldEditMode)(object)TConverting.EnumParse(childNode.InnerText, EHandHeldEditMode.notSet, 5444);
                        break;
                    case "reset":
                        Reset = TConverting.ToBoolean(childNode.InnerText);
                        if (Reset)
                        {
                            // Only logs here; the clearing of values happens later in
                            // GetLinearLayout and SetSpinnerToInitialValue.
                            Aldator.Common.Log.WriteLog(LabelText + ": reset is true", Aldator.Common.ELogType.resetDataIssue);
                        }
                        break;
                    case "androiddisplaycode":
                        // Only the first "androiddisplaycode" element is applied; text that
                        // byte.Parse rejects is reported and VisibleCode keeps its value.
                        try
                        {
                            if (!testedVisibleCode)
                            {
                                if (childNode.Name == "androiddisplaycode")
                                {
                                    testedVisibleCode = true;
                                }
                                VisibleCode = byte.Parse(childNode.InnerText);
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Aldator.Connect.Common.AlertHandler.SendAlert(5716, "A problem occurred converting [" + childNode.InnerText + "] to the VisibleCode for a combobox", ex, 2);
                        }
                        break;
                    case "value":
                        InitialValue = childNode.InnerText;
                        break;
                    case "selected":
                        try
                        {
                            // Empty text leaves InitialSelectedIndex at -1, meaning no initial
                            // index.
                            if (childNode.InnerText != "")
                            {
                                InitialSelectedIndex = TConverting.ToInt(childNode.InnerText);
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Aldator.Connect.Common.AlertHandler.SendAlert(5804, "A problem occurred converting [" + childNode.InnerText + "] to the initial selected index for a combobox", ex, 2);
                        }
                        break;
                    case "entervalue":
                        EnterValue = TConverting.ToBoolean(childNode.InnerText, false);
                        break;
                    case "alwaysvalidate":
                        AlwaysValidate = TConverting.ToBoolean(childNode.InnerText);
                        break;
                    case "maxlength":
                        // Falls back to 255 when the text cannot be converted.
                        MaxLength = TConverting.ToInt(childNode.InnerText, 255);
                        break;
                    case "jobsheetorder":
                        LoadJobSheetOrder(childNode.InnerText);
                        break;
                    case "smsorder":
                    case "usecontext":
                    case "smsenabled":
                    case "printorder":
                    case "print":
                    case "descriptionorder":
                    case "indicatefinished":
                    case "setjobflag":
                    case "blankclearsjobflag":
                    case "jobflagfield":
                    case "customdatafield":
                    case "referencetype":
                    case "case":
                    case "valuetype":
                    case "text":
                    case "labelposition":
                    case "labelsizepos":
                    case "loadcontext":
                    case "savecontext":
                    case "despatcheredit":
                    case "despatchervisible":
                    case "pageorder":
                    case "showbuttons":
                        break;
                    default:
                        {
                            string errorMessage = "Unknown xmlnode for combobox: [" + childNode.Name + "]";
                            if (Aldator.Connect.Common.TSetupBase.GeneralInfo.IsBetaVersion)
                            {
                                Aldator.Connect.Common.AlertHandler.SendAlert(5854, errorMessage, 2);
                            }
                            Aldator.Common.Log.WriteLog(errorMessage, Aldator.Common.ELogType.templateXMLProblem);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Adds a full-width spinner with a 5-pixel bottom margin and wires its selection event; a
        /// Java runtime exception is logged and leaves m_spinner as built so far.
        /// </summary>
        void AddDisplayProperties(Context context)
        {
            try
            {
                m_spinner = new Spinner(context);
                LinearLayout.LayoutParams margins = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                margins.SetMargins(0, 0, 0, 5);
                m_spinner.LayoutParameters = margins;
                m_spinner.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs>(m_spinner_ItemSelected);
                Controls.Add(m_spinner);
            }
            catch (RuntimeException exp)
            {
                Aldator.Common.Log.WriteLog("Exception [" + exp.Message + "] occurred when loading a template combo box", Aldator.Common.ELogType.exception);
            }
        }

        /// <summary>
        /// Besides the base enabling, turns on the keyboard image and every option button when they
        /// were created.
        /// </summary>
        public override void EnableControl()
        {
            base.EnableControl();
            if (KeyboardImageView != null)
            {
                KeyboardImageView.Enabled = true;
            }
            if (Buttons != null)
            {
                foreach (var button in Buttons)
                {
                    button.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Only when context loading is on does the saved value for this control's name replace
        /// Value, and the control is then marked as modified by the user.
        /// </summary>
        public override void LoadConnectContext()
        {
            if (LoadContext)
            {
                base.LoadConnectContext();
                Value = ConnectContext.LoadContextValue(Name);
                HasUserModifiedData = true;
            }
        }

        /// <summary>
        /// Stores the currently shown selection, not the raw Value, under the control's name.
        /// </summary>
        public override void SaveConnectContext()
        {
            if (SaveContext)
            {
                ConnectContext.SaveContextValue(Name, GetSelectedItemText());
            }
        }

        public static bool TemplateFormLoaded { get; set; }

        /// <summary>
        /// Each selection change, including ones set in code, reads the new value and hands it to
        /// the trigger logic together with the current form-loaded flag.
        /// </summary>
        public void m_spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            bool loaded = TemplateFormLoaded;
            string selectedItemText = GetSelectedItemText();
            RunTriggerQueries(selectedItemText, loaded);
        }

        public void RunTriggerQueries(string selectedItemText, bool loaded)
        {
            if (RunWhenItemSelected)
            {
                // Passes the negated loaded flag to the form, which fills controls that depend on
                // this one; nothing happens when RunWhenItemSelected is false.
                ParentPage.ParentForm.PopulateTriggeredControls(this, selectedItemText, !loaded, true, null);
            }
        }

        #endregion

        #region PRIVATE_FUNCTIONS

        /// <summary>
        /// Collects the non-empty "item" texts, each used as both display text and value. The
        /// placeholder goes first only when at least one item exists, so an empty "items" node
        /// gives an empty list with no placeholder.
        /// </summary>
        protected void LoadItemsIntoSpinner(XmlNode itemsNode)
        {
            List<XmlNode> itemNodes = Aldator.Common.XMLFuncs.FindNodes("item", itemsNode);
            List<string> items = new List<string>();
            foreach (XmlNode itemNode in itemNodes)
            {
                if (itemNode.InnerText != null && itemNode.InnerText != "")
                {
                    items.Add(itemNode.InnerText);
                }
            }
            if (items.Count > 0)
            {
                items.Insert(0, PLEASE_SELECT_STRING);
            }
            SpinnerItems = SpinnerItemList.LoadFromList(items);
        }

        public bool RepressValidation { get; set; }
        /// <summary>
        /// Builds items from query rows: the ID column gives Value (left null for DBNull) and the
        /// display column gives the text, falling back to Value when that column is missing or
        /// null. The placeholder is always inserted at index 0, even for an empty table.
        /// </summary>
        public override void LoadQueryData(DataTable dt, bool resetSavedValue, bool wasInitialQuery, string triggerControl)
        {
            base.LoadQueryData(dt, resetSavedValue, wasInitialQuery, triggerControl);
            SpinnerItemList items = new SpinnerItemList();
            SpinnerItem item;
            foreach (DataRow row in dt.Rows)
            {
                item = new SpinnerItem();
                if (!(row[CSourceIDField] is System.DBNull))
                {
                    item.Value = row[CSourceIDField].ToString();
                }
                if (dt.Columns.Contains(CSourceDisplayField) && !(row[CSourceDisplayField] is System.DBNull))
                {
                    item.DisplayItem = row[CSourceDisplayField].ToString();
                }
                else
                {
                    item.DisplayItem = item.Value;
                }
                items.Add(item);
            }
            items.Insert(0, new SpinnerItem() { DisplayItem = PLEASE_SELECT_STRING, Value = PLEASE_SELECT_STRING });
            // Value is cleared before SpinnerItems is assigned so the refresh triggered by the
            // setter does not reselect the old value.
            if (resetSavedValue)
            {
                Value = "";
            }
            SpinnerItems = items;
            // Only the initial query applies the XML "value" or "selected" default; later trigger
            // queries keep the refresh's own reselection.
            if (wasInitialQuery)
            {
                SetSpinnerToInitialValue();
            }
            RepressValidation = true;
        }

        /// <summary>
        /// Replaces the adapter with the current display texts, then selects the first item whose
        /// Value equals the stored Value; with no match or an empty Value the spinner keeps the
        /// adapter's default selection.
        /// </summary>
        void RefreshSpinner()
        {
            if (m_spinner == null)
            {
                return;
            }
            ConnectArrayAdapter adapter = new ConnectArrayAdapter(m_context, m_spinner, SpinnerItems.GetDisplayValues());
            m_spinner.Adapter = adapter;
            if (Value != "")
            {
                int index = SpinnerItems.GetIndexOfValue(Value);
                if (index != -1)
                {
                    m_spinner.SetSelection(index);
                }
            }
        }

        /// <summary>
        /// Places the views, then restores the value in this order: load context, apply reset,
        /// select Value, fall back to the initial value, and save context. Errors become an alert,
        /// and 1 is returned in every case.
        /// </summary>
        public override int GetLinearLayout(ref LinearLayout linearLayout)
        {
            try
            {
                if (ShowButtonsConfirmed)
                {
                    GetShowButtonsLinearLayout(ref linearLayout);
                }
                else if (EnterValue)
                {
                    GetEnterValueLinearLayout(ref linearLayout);
                }
                else
                {
                    base.GetLinearLayout(ref linearLayout);
                }
                LoadConnectContext();
                // A reset template discards any loaded or stored value, so the code below falls
                // through to SetSpinnerToInitialValue, which clears InitialValue as well.
                if (Reset)
                {
                    Aldator.Common.Log.WriteLog(LabelText + ": Value (" + InitialValue + ") reset", Aldator.Common.ELogType.resetDataIssue);
                    Value = "";
                }
                if (Value != "")
                {
                    int index = SpinnerItems.GetIndexOfValue(Value);
                    if (index != -1)
                    {
                        m_spinner.SetSelection(index);
                    }
                    else if (EnterValue)
                    {
                        SpinnerItems.Add(new SpinnerItem { Value = Value, DisplayItem = Value });
                        RefreshSpinner();
                        index = SpinnerItems.GetIndexOfValue(Value);
                        m_spinner.SetSelection(index);
                    }
                    else if (!ParentPage.ParentForm.IsRunTimeQueryPresentForControl(this))
                    {
                        Aldator.Connect.Common.AlertHandler.SendAlert(5449, "Could not find item [" + Value + "] in spinner [" + Name + "]");
                    }
                }
                else
                {
                    SetSpinnerToInitialValue();
                }
                SaveConnectContext();
            }
            catch (System.Exception ex)
            {
                Aldator.Connect.Common.AlertHandler.SendAlert(5448, "Something went wrong loading the linear layout for spinner [" + Name + "]", ex, 3);
            }
            return 1;
        }

        /// <summary>
        /// Chooses the start index from InitialValue (first item with that value) or else from
        /// InitialSelectedIndex plus one to skip the placeholder; "selected" 0 gives index 1, the
        /// first real item. Out-of-range indexes are only logged, and -1 leaves the spinner
        /// unchanged.
        /// </summary>
        void SetSpinnerToInitialValue()
        {
            int initialIndex = -1;
            // When reset applies, InitialValue is cleared, so the "selected" index is used instead
            // if one was given.
            if (InitialValue != null && InitialValue != "" && Reset)
            {
                Aldator.Common.Log.WriteLog(LabelText + ": InitiaValue (" + InitialValue + ") reset", Aldator.Common.ELogType.resetDataIssue);
                InitialValue = "";
            }
            if (InitialValue != null && InitialValue != "")
            {
                List<SpinnerItem> values = SpinnerItems.Where(s => s.Value == InitialValue).ToList();
                if (values.Count > 0)
                {
                    initialIndex = SpinnerItems.IndexOf(values[0]);
                }
            }
            else if (InitialSelectedIndex != -1)
            {
                initialIndex = InitialSelectedIndex + 1;
            }
            if (initialIndex >= 0 && initialIndex < SpinnerItems.Count)
            {
                if (m_spinner != null)
                {
                    m_spinner.SetSelection(initialIndex);
                }
            }
            else if (initialIndex != -1)
            {
                Aldator.Common.Log.WriteLog("Could not set spinner initial for [" + Name + "] selection as the initial index [" + initialIndex.ToString() + "] was not valid", Aldator.Common.ELogType.siteProfilingIssue);
            }
        }

        /// <summary>
        /// Adds the label and then the row holding the spinner and its buttons; marking the layout
        /// as generated makes GetCurrentData read from the spinner from then on.
        /// </summary>
        void GetShowButtonsLinearLayout(ref LinearLayout linearLayout)
        {
            LinearLayoutGenerated = true;
            linearLayout.AddView(m_textView);
            linearLayout.AddView(EnterTextLLayout);
        }

        /// <summary>
        /// Same placement as the buttons variant, with the row holding the spinner and keyboard
        /// image.
        /// </summary>
        void GetEnterValueLinearLayout(ref LinearLayout linearLayout)
        {
            LinearLayoutGenerated = true;
            linearLayout.AddView(m_textView);
            linearLayout.AddView(EnterTextLLayout);
        }

        /// <summary>
        /// Before the views are placed the spinner's selection is not read, so the stored Value is
        /// returned instead.
        /// </summary>
        public override string GetCurrentData(bool jobDone = false)
        {
            if (LinearLayoutGenerated)
            {
                return GetSelectedItemText();
            }
            return Value;
        }

        /// <summary>
        /// Writes an element named after the control with a "type" attribute and the current data
        /// as its text, then saves context so the stored value matches what was written.
        /// </summary>
        public override void SaveJobXML(ref XmlElement eJobData, XmlDocument xDoc, bool jobDone = false)
        {
            XmlElement eControl = xDoc.CreateElement(Name);
            XmlAttribute typeAttribute = xDoc.CreateAttribute("type");
            typeAttribute.Value = Type;
            eControl.Attributes.Append(typeAttribute);
            eControl.InnerText = GetCurrentData(false);
            eJobData.AppendChild(eControl);
            SaveConnectContext();
        }

        /// <summary>
        /// Without a spinner returns Value. For a fixed list, the selected position is mapped back
        /// to the item's Value. For an editable spinner, the visible text of the selected view is
        /// used, or else the adapter item at that position. Each path turns the placeholder into
        /// "".
        /// </summary>
        string GetSelectedItemText()
        {
            if (m_spinner == null)
            {
                return Value;
            }
            int index = m_spinner.SelectedItemPosition;
            string selectedItem = "";
            if (!EnterValue)
            {
                if (index > -1)
                {
                    // SpinnerItems must line up with the adapter positions, which RefreshSpinner
                    // keeps true by building the adapter from this same list.
                    selectedItem = SpinnerItems[index].Value ?? "";
                    if (selectedItem == PLEASE_SELECT_STRING)
                    {
                        selectedItem = "";
                    }
                }
            }
            else if (m_spinner.SelectedView is TextView)
            {
                selectedItem = ((TextView)m_spinner.SelectedView).Text;
                if (selectedItem == PLEASE_SELECT_STRING)
                {
                    selectedItem = "";
                }
            }
            else if (index > -1)
            {
                try
                {
                    selectedItem = m_spinner.GetItemAtPosition(index).ToString();
                    if (selectedItem == PLEASE_SELECT_STRING)
                    {
                        selectedItem = "";
                    }
                }
                catch (System.Exception ex)
                {
                    selectedItem = "";
                    Aldator.Common.Log.WriteLog("Probably a null reference exception when trying to validate an enter text spinner.", Aldator.Common.ELogType.androidProblem);
                    Aldator.Common.Log.WriteErrorLog(ex);
                }
            }
            return selectedItem;
        }

        /// <summary>
        /// Returns "" when valid or a message naming the label. An empty selection fails only in
        /// forced edit mode; with MaxLength 255 a 256-character value fails.
        /// </summary>
        public override string ValidateControl()
        {
            string value = GetSelectedItemText();
            if (HandHeldEditMode == EHandHeldEditMode.forced && value == "")
            {
                return "Select a value for " + LabelText;
            }
            else if (value.Length > MaxLength)
            {
                return "The value for " + LabelText + " must not be over " + MaxLength.ToString() + " characters long";
            }
            return "";
        }
        #endregion
    }

    /// <summary>
    /// A list of spinner items with lookups by value and a projection of display texts for the
    /// adapter.
    /// </summary>
    public class SpinnerItemList : List<SpinnerItem>
    {
        /// <summary>
        /// Compares values with ordinary string equality and returns the first match, or -1 when
        /// none matches.
        /// </summary>
        public int GetIndexOfValue(string value)
        {
            return this.Select(i => i.Value).ToList().IndexOf(value);
        }

        /// <summary>
        /// Each string becomes both the display text and the value, so the placeholder added by
        /// LoadItemsIntoSpinner keeps its placeholder value.
        /// </summary>
        public static SpinnerItemList LoadFromList(List<string> data)
        {
            SpinnerItemList items = new SpinnerItemList();
            foreach (string item in data)
            {
                items.Add(new SpinnerItem() { DisplayItem = item, Value = item });
            }
            return items;
        }

        public List<string> GetDisplayValues()
        {
            return this.Select(i => i.DisplayItem).ToList();
        }
    }

    /// <summary>
    /// Derives from Java.Lang.Object so an item can be stored as an Android view Tag; Position and
    /// ParentGUID are filled only for items that get option buttons.
    /// </summary>
    public class SpinnerItem : Java.Lang.Object
    {
        public string DisplayItem { get; set; }
        public string Value { get; set; }
        public string ParentGUID { get; set; }
        public int Position { get; set; }
    }
}
