/*
 * Backs one text-entry field of an Android form template. LoadTemplateXML must run first: it reads
 * the field's XML settings and, when the form is for display, builds a label, the EditText and an
 * optional barcode/camera image button. GetLinearLayout then places these views, fills in the
 * starting value and records it so later edits can be detected. After that, validation,
 * GetCurrentData and SaveJobXML read the value back: from the EditText once the layout exists,
 * otherwise from the stored Value. LoadQueryData can refill the field from query rows, and the
 * context methods copy the value to and from a store keyed by Name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml;
using Aldator.Connect.Common;
using Aldator.Common;
using Aldator.Connect.Common.Support;
using Aldator.Connect.JobLibrary.JobData;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Util;
using Android.Widget;
using Android.OS;
using Android;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Graphics;
using Android.Preferences;
using Android.Content.PM;

using Log = Aldator.Common.Log;
using Aldator.Common.DataStorage;


namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    using Activity = Android.App.Activity;

    public class TemplateEditText : TemplateControl
    {
        public int TextChangedEventHandlerIndex { get; set; } = -1;

        /// <summary>
        /// Key used with SetTag on both the EditText and the barcode/camera image view, so a tap on
        /// either can be matched to this control through the GUID stored under it.
        /// </summary>
        public const int EDIT_TEXT_BARCODE_TAG = 345364245;
        /// <summary>
        /// Set to the control's Name when the barcode/camera row is built, then stored as a tag on
        /// both views.
        /// </summary>
        public string GUID;

        private string m_barcodeFormats;
        public string BarcodeFormats { get { return m_barcodeFormats; } set { m_barcodeFormats = value; } }

        private string m_labelText = "";
        /// <summary>
        /// The setter also updates the label view if it has already been created, so it can be
        /// called before or after LoadTemplateXML.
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
        /// Kept from LoadTemplateXML so the barcode setting can check the device's camera feature
        /// while the XML is still being read.
        /// </summary>
        private Context m_context;


        /// <summary>
        /// Only created when the template is loaded for display; otherwise it stays null and the
        /// methods below fall back to Value.
        /// </summary>
        private EditText m_editText;
        public EditText EditText { get { return m_editText; } }

        private bool m_alwaysValidate;
        public bool AlwaysValidate { get { return m_alwaysValidate; } set { m_alwaysValidate = value; } }

        private EValueType m_valueType = EValueType.STRING;
        public EValueType ValueType { get { return m_valueType; } private set { m_valueType = value; } }

        /// <summary>
        /// Optional inclusive bounds from the minvalueno and maxvalueno elements, checked by
        /// ValidateDouble and ValidateInt; null means that side is unbounded.
        /// </summary>
        private double? m_minValueNo;
        public double? MinValueNo { get { return m_minValueNo; } private set { m_minValueNo = value; } }

        private double? m_maxValueNo;
        public double? MaxValueNo { get { return m_maxValueNo; } private set { m_maxValueNo = value; } }

        /// <summary>
        /// Optional limit on decimal places for FLOAT and DECIMAL values; null means any number of
        /// places is allowed.
        /// </summary>
        private byte? m_noDecimalPlaces;
        public byte? NoDecimalPlaces { get { return m_noDecimalPlaces; } private set { m_noDecimalPlaces = value; } }

        /// <summary>
        /// Only stays true when the XML asks for it and the device reports a camera.
        /// </summary>
        private bool m_allowBarcode;
        public bool AllowBarcode { get { return m_allowBarcode; } private set { m_allowBarcode = value; } }

        /// <summary>
        /// Null means the input source was not recorded, and SaveJobXML then writes no
        /// inputfromscanner attribute.
        /// </summary>
        private bool? m_wasDataScanned;
        public bool? WasDataScanned { get { return m_wasDataScanned; } set { m_wasDataScanned = value; } }

        private string m_scannedValue;
        public string ScannedValue { get { return m_scannedValue; } set { m_scannedValue = value; } }

        /// <summary>
        /// When true, the field's value is the list of attachment file names rather than typed
        /// text, and the EditText is disabled.
        /// </summary>
        private bool m_allowCamera;
        public bool AllowCamera { get { return m_allowCamera; } private set { m_allowCamera = value; } }

        /// <summary>
        /// Label view, created on every load, whose text follows LabelText.
        /// </summary>
        private TextView m_textView;

        private string m_cSourceField;
        public string CSourceField { get { return m_cSourceField; } set { m_cSourceField = value; } }

        /// <summary>
        /// A value of zero or less, including the default of -1, means no length limit in
        /// SanitiseData.
        /// </summary>
        private int m_maxLength = -1;
        private int MaxLength { get { return m_maxLength; } set { m_maxLength = value; } }

        private ELetterCase m_CCase = ELetterCase.none;
        private ELetterCase CCase { get { return m_CCase; } set { m_CCase = value; } }

        /// <summary>
        /// Returns a single result holding Name, the current text and the control type; the stored
        /// Value is used while the control is hidden.
        /// </summary>
        public override List<TemplateResults> GetSelectedDataForControls()
        {
            List<TemplateResults> retVal = new List<TemplateResults>();
            string getVal;
            if (!Visible)
                getVal = Value;
            else
                getVal = m_editText.Text;

            retVal.Add(new TemplateResults(Name, getVal, this.Type));

            return retVal;
        }

        private string m_textBoxText = "";
        /// <summary>
        /// The backing field keeps the raw value, while the EditText gets a formatted copy: for
        /// DECIMAL fields a parsable value is shown with two places, e.g. "3.5" becomes "3.50", and
        /// text that does not parse is shown unchanged.
        /// </summary>
        public string TextBoxText
        {
            get { return m_textBoxText; }
            set
            {
                m_textBoxText = value;
                if (m_editText != null)
                {
                    string setTo = value;
                    if (this.ValueType == EValueType.DECIMAL)
                    {
                        double fVal;
                        if (double.TryParse(value, out fVal))
                        {
                            setTo = fVal.ToString("0.00");
                        }
                    }
                    m_editText.Text = setTo;
                }
            }
        }

        private bool m_multiline = false;
        public bool MultiLine { get { return m_multiline; } set { m_multiline = value; } }

        /// <summary>
        /// Text shown in the EditText right after GetLinearLayout filled it; SaveJobXML compares
        /// against it to detect user edits.
        /// </summary>
        private string m_originalValue = "";

        /// <summary>
        /// Starts with no user modification recorded; SaveJobXML is where that flag becomes true.
        /// </summary>
        public TemplateEditText(TemplatePage parentPage) : base(parentPage)
        {
            HasUserModifiedData = false;
        }

        private ELabelPosition m_EcLabelPosition;
        private ELabelPosition LabelPosition { get { return m_EcLabelPosition; } set { m_EcLabelPosition = value; } }

        /// <summary>
        /// Horizontal row holding the EditText and the barcode/camera image; only built when
        /// barcode or camera input is allowed.
        /// </summary>
        public LinearLayout BarcodeCameraLLayout { get; private set; }
        public ImageView BarcodeCameraImageView { get; private set; }

        /// <summary>
        /// Inflates the app's EditText layout using IDs held by AppStorage and returns the EditText
        /// found in it. The context is cast to an Activity, so any other context type makes the
        /// cast throw.
        /// </summary>
        public static EditText GetEditText(Context context)
        {
            LayoutInflater layoutInflater = (LayoutInflater)((Activity)context).GetSystemService("layout_inflater");
            var layout = layoutInflater.Inflate(AppStorage.GetAppStorageInstance().TemplateEditTextLayoutID, null);


            return layout.FindViewById<EditText>(AppStorage.GetAppStorageInstance().TemplateEditTextID);
        }

        /// <summary>
        /// Reads every child element of the template node into this control and, when isForDisplay
        /// is true, sets up the views. Any exception is caught and reported as alert 5877, which
        /// leaves the control only partly set up.
        /// </summary>
        public void LoadTemplateXML(XmlNode dataNode, Context context, bool isForDisplay)
        {
            try
            {
                TemplateNode = dataNode;
                m_context = context;
                Type = dataNode.Name;

                // The label is created even when not displaying, so LabelText and GetLinearLayout
                // can always use it.
                m_textView = new TextView(context);
                m_textView.SetTextColor(Color.Black);
                m_textView.LayoutParameters = new ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.WrapContent);
                
               
                // Controls keeps the label at index 0 and the input view at index 1; GetInputView
                // depends on this order.
                Controls.Add(m_textView);
                if(isForDisplay)
                {
                    m_editText = GetEditText(context);
                    m_editText.Gravity = Android.Views.GravityFlags.Left;
                    m_editText.SetTextColor(Color.Black);
                    m_editText.LayoutParameters = new ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.WrapContent);

                }
                // Added even when not for display, in which case the entry at index 1 is null.
                Controls.Add(m_editText);

                // Becomes true once an androiddisplaycode element has set VisibleCode, after which
                // both that element and smsorder are ignored.
                bool visibleCodeAndInvalidReceived = false;

                foreach (XmlElement node in dataNode.ChildNodes)
                {
                    switch (node.Name)
                    {
                        // These elements are recognised but have no effect here; listing them
                        // keeps them out of the unknown-element logging in the default case.
                        case "usecontext": break;

                        case "searchfield": break;
                        case "printorder": break;
                        case "descriptionorder": break;
                        case "despatcheredit": break;
                        case "despatchervisible": break;
                        case "referencetype": break;
                        case "alignment": break;
                        case "printcolumn": break;
                        case "action": break;
                        case "customdatafield": break;
                        case "addtags": break;
                        case "savenotes": break;
                        case "print": break;

                        case "postcode": break;
                        case "phonenumber": break;

                        case "labelsizepos": break;
                        case "format": break;
                        case "textsize": break;
                        case "smsenabled": break;
                        case "scrollbarenabled": break;
                        case "reset": break;
                        case "pageorder": break;


                        case "jobsheetorder": LoadJobSheetOrder(node.InnerText); break;

                        case "name": Name = node.InnerText; break;
                        // Line breaks are cleaned first, then the text is stored both as the box
                        // text and as Value, so it serves as the initial value either way.
                        case "text":
                            {
                                string strText = node.InnerText;
                                TextFuncs.RemoveSingleLineBreaks(ref strText);
                                TextBoxText = strText;
                                Value = strText;
                                break;
                            }
                        case "sourcequery": CSourceQuery = node.InnerText; break;

                        case "barcodeformats": this.BarcodeFormats = node.InnerText; break;
                        case "sourcefield": CSourceField = node.InnerText; break;
                        // The same text is used for the on-screen label and the job sheet label.
                        case "labeltext": LabelText = node.InnerText; LabelTextJobSheet = node.InnerText; break;
                        case "displayonjobsheet": DisplayOnJobSheet = node.InnerText; break;
                        case "labelposition":
                            {
                                LabelPosition = GetECLabelPosition(node.InnerText);
                                break;
                            }
                        // Each position value is converted to an int and written into the shared
                        // Position.
                        case "left": Position.Left = TConverting.ToInt(node.InnerText); break;
                        case "top": Position.Top = TConverting.ToInt(node.InnerText); break;
                        case "width": Position.Width = TConverting.ToInt(node.InnerText); break;
                        case "height": Position.Height = TConverting.ToInt(node.InnerText); break;
                        case "multiline": MultiLine = TConverting.ToBoolean(node.InnerText); break;
                        // The edit mode is always stored, but the focus settings are only applied
                        // when an EditText exists, which is why non-display loads stop here.
                        case "handheldedit":
                            {
                                HandHeldEditMode = (EHandHeldEditMode)TConverting.EnumParse(node.InnerText, EHandHeldEditMode.notSet, 5442);
                                if (!isForDisplay)
                                    break;

                                if (HandHeldEditMode == EHandHeldEditMode.notAllowed)
                                {
                                    // change the graphics to be read only
                                    m_editText.Focusable = false;
                                    m_editText.FocusableInTouchMode = false;
                                }
                                else
                                {
                                    m_editText.Focusable = true;
                                    m_editText.FocusableInTouchMode = true;
                                }
                                break;
                            }
                        case "loadcontext": LoadContext = TConverting.ToBoolean(node.InnerText); break;
                        case "savecontext": SaveContext = TConverting.ToBoolean(node.InnerText); break;

                        // Unknown case names fall back to none and raise alert 5790 with the
                        // rejected text.
                        case "case": CCase = (ELetterCase)TConverting.EnumParse(node.InnerText, ELetterCase.none, (ex, val) => AlertHandler.SendAlert(5790, "Unknown letter case for text box [" + val + "]")); break;
                        case "valuetype":
                            {
                                // The text is trimmed and upper-cased before parsing, so "decimal"
                                // or " Decimal " both match DECIMAL; anything unknown stays STRING
                                // and raises alert 5708.
                                ValueType =
                                    (EValueType)
                                        TConverting.EnumParse(node.InnerText.Trim().ToUpper(), EValueType.STRING,
                                            (ex, val) => AlertHandler.SendAlert(5708, "Unknown value type for text box [" + val + "]"));
                                break;
                            }
                        
                        // Same target as sourcefield, but trimmed; LoadQueryData later splits it
                        // on commas.
                        case "sourcefields": this.CSourceField = node.InnerText.Trim(); break;

                        // smsorder sets VisibleCode until an androiddisplaycode arrives, which
                        // then wins whatever the order: smsorder 3 followed by androiddisplaycode
                        // 5 gives 5, and androiddisplaycode 5 followed by smsorder 3 also gives 5.
                        // A value that is not a byte raises alert 5714 and the loop continues.
                        case "smsorder": // If we have an android code try and use that instead
                        case "androiddisplaycode":
                            try
                            {
                                if (!visibleCodeAndInvalidReceived)
                                {
                                    if (node.Name == "androiddisplaycode")
                                        visibleCodeAndInvalidReceived = true;

                                    VisibleCode = byte.Parse(node.InnerText);
                                }
                            }
                            catch (Exception ex)
                            {

                                AlertHandler.SendAlert(5714, "A problem occurred converting [" + node.InnerText + "] to the VisibleCode for an edittext", ex);
                            }
                            break;
                        // An empty element leaves the length limit unchanged.
                        case "maxlength":
                            {
                                if (node.InnerText != "")
                                    MaxLength = TConverting.ToInt(node.InnerText);
                                break;
                            }
                        // Blank or non-numeric text leaves the bound null; the same applies to
                        // maxvalueno below.
                        case "minvalueno":
                            {
                                string checkVal = node.InnerText.Trim();
                                if (checkVal != "")
                                {
                                    double possVal;
                                    if (double.TryParse(checkVal, out possVal))
                                        MinValueNo = possVal;
                                }
                                break;
                            }
                        case "maxvalueno":
                            {
                                string checkVal = node.InnerText.Trim();
                                if (checkVal != "")
                                {
                                    double possVal;
                                    if (double.TryParse(checkVal, out possVal))
                                        MaxValueNo = possVal;
                                }
                                break;
                            }
                        // Only whole numbers 0 to 255 are accepted; anything else leaves the limit
                        // unset.
                        case "nodecimalplaces":
                            {
                                byte dNoDecimalPlaces;
                                if (node.InnerText != "")
                                {
                                    if (byte.TryParse(node.InnerText, out dNoDecimalPlaces))
                                        NoDecimalPlaces = dNoDecimalPlaces;
                                }
                                break;
                            }
                        // Barcode input is switched back off on devices without a camera feature,
                        // using the context saved at the start of this method.
                        case "barcode":
                            {
                                AllowBarcode = TConverting.ToBoolean(node.InnerText, false);
                                if (AllowBarcode)
                                {
                                    if (!m_context.PackageManager.HasSystemFeature(PackageManager.FeatureCamera))
                                        AllowBarcode = false;
                                }
                                break;
                            }
                        case "camera":
                            {
                                // A camera field also sets SetJobObjectPriorToValidation to match
                                // AllowCamera.
                                AllowCamera = TConverting.ToBoolean(node.InnerText, false);
                                SetJobObjectPriorToValidation = AllowCamera;
                                break;
                            }
                        case "textcolour": TextColour = node.InnerText; break;
                        case "alwaysvalidate": AlwaysValidate = TConverting.ToBoolean(node.InnerText); break;

                        // Unknown elements are always written to the log as bugs, and raise alert
                        // 5853 as well in beta versions.
                        default:
                            {
                                string logText = "Unknown XML node in CTextBoxNode: [" + node.Name + "]";
                                Log.WriteLog(logText, ELogType.bug);
                                if (TSetupBase.GeneralInfo.IsBetaVersion)
                                    AlertHandler.SendAlert(5853, logText);
                                break;
                            }
                    }
                }

                // Check min / max values
                if (MaxValueNo == null && MinValueNo == null)
                {
                    MaxValueNo = null;
                    MinValueNo = null;
                }
                else if (MinValueNo != null && MaxValueNo != null)
                {
                    // Equal bounds are dropped, so min 5 and max 5 disables range checking. A
                    // single bound, or two different bounds, is kept as read.
                    if (MinValueNo == MaxValueNo)
                    {
                        MaxValueNo = null;
                        MinValueNo = null;
                    }
                }

                // Everything below changes the views, so it only runs when they were created.
                if (isForDisplay)
                {
                    if (!MultiLine)
                        m_editText.SetMaxLines(1);

                    // Hyperlink fields cannot take focus and show Value as a link whose text is
                    // the label.
                    if (ValueType == EValueType.HYPERLINK)
                    {
                        m_editText.Focusable = false;

                        GetHyperlinkString();
                    }
                    else if (ValueType == EValueType.FLOAT || ValueType == EValueType.DECIMAL || ValueType == EValueType.INTEGER)
                    {
                        // Numeric types get the phone keypad class as their input type.
                        m_editText.SetRawInputType(InputTypes.ClassPhone);
                        m_editText.InputType = InputTypes.ClassPhone;
                    }
                    else if (CCase == ELetterCase.upper)
                    {
                        // Upper-case fields ask the keyboard for capital characters; this only
                        // applies when the value type is not hyperlink or numeric.
                        m_editText.SetRawInputType(InputTypes.TextFlagCapCharacters);
                        m_editText.InputType = InputTypes.TextFlagCapCharacters;
                    }

                    m_editText.SetCursorVisible(true);

                    // SetVisible runs first, so the CONNECTJOBID field stays hidden whatever it
                    // decides.
                    SetVisible();

                    if (Name == "CONNECTJOBID")
                        Visible = false;

                    // The EditText is moved into a horizontal row next to the image view; from
                    // then on GetLinearLayout adds the row instead of the EditText itself.
                    if (AllowBarcode || AllowCamera)
                    {
                        BarcodeCameraLLayout = new LinearLayout(context);
                        BarcodeCameraLLayout.Orientation = Android.Widget.Orientation.Horizontal;
                        BarcodeCameraLLayout.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

                        BarcodeCameraImageView = new ImageView(context);
                        // The image view is also tagged with TemplateComboBox's disable tag set to
                        // "Y".
                        BarcodeCameraImageView.SetTag(TemplateComboBox.IMAGE_VIEW_DISABLE_TAG, "Y");
                        BarcodeCameraImageView.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

                        BarcodeCameraLLayout.AddView(m_editText, 0);
                        BarcodeCameraLLayout.AddView(BarcodeCameraImageView, 1);

                        GUID = Name;

                        BarcodeCameraImageView.SetTag(EDIT_TEXT_BARCODE_TAG, GUID);
                        m_editText.SetTag(EDIT_TEXT_BARCODE_TAG, GUID);
                    }

                    if (AllowCamera)
                    {
                        // Camera fields are filled from attachments, so typing is turned off;
                        // EnableControl keeps it off.
                        m_editText.Enabled = false;
                    }
                }
            }
            catch (Exception ex)
            {

                // Reports the failure instead of throwing, so the form can still load.
                AlertHandler.SendAlert(5877, "A problem occurred loading the template xml for the edit text", ex);
            }
        }

        /// <summary>
        /// Builds an anchor tag whose href is Value and whose text is the label, then puts it into
        /// the EditText as a spannable.
        /// </summary>
        private void GetHyperlinkString()
        {
            StringBuilder hLink = new StringBuilder();
            hLink.Append("<a href='");
            hLink.Append(Value);
            hLink.Append("'>");
            hLink.Append(m_labelText);
            hLink.Append("</a>");
            hLink.ToString();

            // Android N and later use the FromHtml overload with legacy mode; older versions only
            // have the single-argument overload.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
                m_editText.SetText(Html.FromHtml(hLink.ToString(), FromHtmlOptions.ModeLegacy), TextView.BufferType.Spannable);
            else
#pragma warning disable CS0618 // Type or member is obsolete. Support for this is for legacy OS only as things change for newer devices
                m_editText.SetText(Html.FromHtml(hLink.ToString()), TextView.BufferType.Spannable);
#pragma warning restore CS0618 // Type or member is obsolete. Support for this is for legacy OS only as things change for newer devices

            // LinkMovementMethod makes the link in the text respond to taps.
            m_editText.MovementMethod = LinkMovementMethod.Instance;
        }

        /// <summary>
        /// Returns the input view from index 1 of Controls, or null when only the label was added.
        /// </summary>
        public override View GetInputView()
        {
            if (Controls.Count > 1)
                return Controls[1];
            else
                return null;
        }

        /// <summary>
        /// Camera fields enable only their image button and keep the EditText disabled, without
        /// calling the base method. Barcode fields enable the image and then run the normal
        /// enabling.
        /// </summary>
        public override void EnableControl()
        {
            if (AllowCamera)
            {
                if (BarcodeCameraImageView != null)
                    BarcodeCameraImageView.Enabled = true;
                if (m_editText != null)
                    m_editText.Enabled = false;
            }
            else
            {
                if (AllowBarcode)
                {
                    if (BarcodeCameraImageView != null)
                        BarcodeCameraImageView.Enabled = true;
                }

                base.EnableControl();
            }
        }

        /// <summary>
        /// Unknown positions fall back to Top.
        /// </summary>
        protected ELabelPosition GetECLabelPosition(string value)
        {
            return (ELabelPosition)TConverting.EnumParse(value, ELabelPosition.Top, 5720);
        }

        /// <summary>
        /// Adds this control's views to the given layout and fills in the starting value. It relies
        /// on LoadTemplateXML having run with isForDisplay true, because it uses the EditText
        /// without a null check.
        /// </summary>
        public override int GetLinearLayout(ref LinearLayout linearLayout)
        {
            // From now on GetCurrentData reads the EditText rather than Value.
            LinearLayoutGenerated = true;

            // Hyperlink fields already show the label as the link text, so the separate label is
            // left out.
            if (LabelPosition != ELabelPosition.Hidden && ValueType != EValueType.HYPERLINK)
                linearLayout.AddView(m_textView);

            // The EditText already sits inside the barcode/camera row in that case, so only one of
            // the two is added.
            if (AllowBarcode || AllowCamera)
                linearLayout.AddView(BarcodeCameraLLayout);
            else
                linearLayout.AddView(m_editText);

            // Context values are only loaded when no value came from the template.
            if (LoadContext && Value == "")
                LoadConnectContext();


            // For other types a non-empty Value goes through CheckValue, so a date or time that
            // fails its check shows as an empty box.
            if (ValueType == EValueType.HYPERLINK)
                GetHyperlinkString();
            else
            {
                if (Value != "")
                    m_editText.Text = CheckValue(Value);
            }

            m_editText.SetCursorVisible(true);

            // Recorded after all filling, so only later changes count as user edits in SaveJobXML.
            m_originalValue = m_editText.Text;
            return 1;
        }

        /// <summary>
        /// Only DATE and TIME values are checked; other types pass through unchanged.
        /// </summary>
        private string CheckValue(string value)
        {
            if (ValueType == EValueType.DATE)
                return CheckDateValue(value);
            else if (ValueType == EValueType.TIME)
                return CheckTimeValue(value);
            else
                return value;
        }

        /// <summary>
        /// Accepts only hours and minutes separated by a dot: "09.30" is kept, while "9:30" or an
        /// empty value gives "".
        /// </summary>
        private string CheckTimeValue(string value)
        {
            if (value == null || value == "")
                return "";

            TimeSpan parseTime;
            if (!TimeSpan.TryParseExact(value, "hh\\.mm", null, out parseTime))
                return "";

            return value;
        }

        /// <summary>
        /// Keeps values that parse as a date on or after 1 January 2010, using the current
        /// culture's parsing; an unparsable or earlier date gives "".
        /// </summary>
        private string CheckDateValue(string value)
        {
            if (value == null || value == "")
                return "";

            DateTime valueAsDateTime;

            if (!DateTime.TryParse(value, out valueAsDateTime))
                return "";

            if (valueAsDateTime < new DateTime(2010, 1, 1))
                return "";

            return value;
            
        }

        /// <summary>
        /// Does nothing unless LoadContext is set. Otherwise it calls the base method, then puts
        /// the stored value for this Name into both the EditText and Value.
        /// </summary>
        public override void LoadConnectContext()
        {
            if (LoadContext)
            {
                base.LoadConnectContext();
                string ctxResp = ConnectContext.LoadContextValue(Name);
                m_editText.Text = ctxResp;
                Value = ctxResp;
            }
        }

        /// <summary>
        /// Stores the EditText's text under this control's Name; nothing is saved when there is no
        /// EditText.
        /// </summary>
        public override void SaveConnectContext()
        {
            if (SaveContext && m_editText != null)
            {
                ConnectContext.SaveContextValue(Name, m_editText.Text);
            }

        }

        /// <summary>
        /// Starts from the EditText text once the layout exists (hyperlinks always use Value), then
        /// replaces or reformats it by type.
        /// </summary>
        public override string GetCurrentData(bool jobDone = false)
        {
            string retVal;
            if (ValueType != EValueType.HYPERLINK && LinearLayoutGenerated && m_editText != null)
                retVal = m_editText.Text;
            else
                retVal = Value;

            // For camera fields the value becomes the file names of the job's attachments whose
            // parent item matches Name regardless of case, joined with commas, e.g. "a.jpg,b.jpg",
            // or "" when none match.
            if (AllowCamera && Job != null && Job.Attachments != null)
            {
                var atts = (from a in Job.Attachments where a.ParentItem.ToLower() == Name.ToLower() select a).ToList();
                StringBuilder names = new StringBuilder();
                for (int i = 0; i < atts.Count; i++)
                {
                    names.Append(atts[i].FileName);

                    if (i != atts.Count - 1)
                        names.Append(",");
                }
                retVal = names.ToString();
            }
            else if (this.ValueType == EValueType.FLOAT || ValueType == EValueType.DECIMAL)
            {
                double asNo;

                // A FLOAT or DECIMAL value with more places than allowed is shortened: with a
                // limit of 2, 3.456 is written as "3.46".
                if (NoDecimalPlaces != null && double.TryParse(retVal, out asNo))
                {
                    int noDPsEntered = GetNoDecimalPlaces(asNo);
                    if (noDPsEntered > NoDecimalPlaces)
                    {
                        // set number to number specified on XML file
                        retVal = SetNumberDecimalPlaces(asNo);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Works out how many decimal places a double has by converting it to decimal and reading
        /// that decimal's scale, e.g. 1.234 gives 3.
        /// </summary>
        private int GetNoDecimalPlaces(double number)
        {
            // The fourth int from decimal.GetBits holds the scale in bits 16 to 23, which is byte
            // 2 of that int on a little-endian platform.
            int decimalPlaces = BitConverter.GetBytes(decimal.GetBits((decimal)number)[3])[2];
            return decimalPlaces;
        }

        /// <summary>
        /// Rounds to NoDecimalPlaces places, then drops trailing zeros and a trailing separator:
        /// with a limit of 2, 3.456 gives "3.46" and 3.001 gives "3.00", then "3".
        /// </summary>
        private string SetNumberDecimalPlaces(double number)
        {
            string retVal = number.ToString("0." + new string('0', NoDecimalPlaces.Value));
            if (retVal.Contains("."))
            {
                // remove all final 0s. and final .
                for (int i = retVal.Length - 1; i >= 1; i--)
                {
                    // The loop stops at index 1, so the first character is never removed.
                    string thisChar = retVal.Substring(i, 1);
                    if (thisChar == "0")
                        retVal = retVal.Substring(0, i);
                    else if (thisChar == ".")
                    {
                        retVal = retVal.Substring(0, i);
                        break;
                    }
                    else
                        break;
                }
            }
            return retVal;
        }
        /// <summary>
        /// Appends one element named after the control, holding its type, whether the user changed
        /// it, the scanner flag if known, and the current value as inner text. The context value is
        /// saved afterwards.
        /// </summary>
        public override void SaveJobXML(ref XmlElement eJobData, XmlDocument xDoc, bool jobDone = false)
        {


            XmlElement eControl = xDoc.CreateElement(Name);

            XmlAttribute type = xDoc.CreateAttribute("type");
            type.Value = Type;
            eControl.Attributes.Append(type);

            // The flag is only ever set to true here, so once an edit is seen it stays true in
            // later saves.
            if (m_editText != null && m_originalValue != m_editText.Text)
                HasUserModifiedData = true;

            // The flag is written with bool.ToString, so it reads "True" or "False".
            XmlAttribute modifiedData = xDoc.CreateAttribute("userChangedData");
            modifiedData.Value = HasUserModifiedData.ToString();
            eControl.Attributes.Append(modifiedData);

            // Scanner input is written as "Y" or "N", and the attribute is left out while
            // WasDataScanned is null.
            if (WasDataScanned != null)
            {
                XmlAttribute wasDataScanned = xDoc.CreateAttribute("inputfromscanner");
                wasDataScanned.Value = WasDataScanned.Value ? "Y" : "N";
                eControl.Attributes.Append(wasDataScanned);
            }


            // Uses GetCurrentData, so camera fields save attachment names and limited decimals are
            // shortened.
            eControl.InnerText = GetCurrentData(jobDone);
            eJobData.AppendChild(eControl);

            SaveConnectContext();
        }

        /// <summary>
        /// Unlike GetCurrentData, this reads the EditText whenever it exists, whether or not the
        /// layout has been built.
        /// </summary>
        private string GetValue()
        {
            if (m_editText != null)
                return m_editText.Text;
            else
                return Value;
        }

        /// <summary>
        /// Returns an empty string when valid and an error message otherwise. A forced field that
        /// is empty fails first; after that, camera fields are checked by their attachments and all
        /// others by SanitiseData.
        /// </summary>
        public override string ValidateControl()
        {
            string inVal = GetValue();
            if (HandHeldEditMode == EHandHeldEditMode.forced)
            {
              if(inVal == null || inVal == "")
                  return "Enter a value for " + LabelText;
            }

            if (!AllowCamera)
            {
                if (inVal != null || inVal != "")
                {
                    return this.SanitiseData();
                }
            }
            else
            {
                return ValidateAttachments();
            }

            return "";
        }

        /// <summary>
        /// Checks the current value against its ValueType and returns a message naming LabelText,
        /// or "" when it passes. Empty values always pass here; requiring a value is handled in
        /// ValidateControl.
        /// </summary>
        public string SanitiseData()
        {
            string getVal = GetValue();
            if (getVal != null && getVal != "")
            {
                switch (ValueType)
                {
                    // Fails when TConverting.ToBoolean's out result is false.
                    case EValueType.BOOLEAN:
                        bool boolRes;
                        TConverting.ToBoolean(getVal, true, out boolRes);
                        if (!boolRes)
                        {
                            return LabelText + " is not a valid true / false value.";
                        }
                        break;

                    case EValueType.DATE:
                        DateTime dateRes;
                        if (!DateTime.TryParse(getVal, out dateRes))
                        {
                            return LabelText + " is not a valid date.";
                        }
                        break;

                    // Uses the same hours-dot-minutes format as CheckTimeValue.
                    case EValueType.TIME:
                        TimeSpan timeRes;
                        if (!TimeSpan.TryParseExact(getVal, "hh\\.mm", null, out timeRes))
                        {
                            return LabelText + " is not a valid time.";
                        }
                        break;

                    // The number must parse, then pass the bounds and decimal-place limits in
                    // ValidateDouble.
                    case EValueType.DECIMAL:
                    case EValueType.FLOAT:
                        double doubleRes;
                        if (!double.TryParse(getVal, out doubleRes))
                        {
                            return LabelText + " is not a number.";
                        }
                        string feedback;
                        if (!ValidateDouble(doubleRes, out feedback))
                        {
                            return LabelText + feedback;
                        }
                        break;

                    // Values such as "3.5" fail the int parse and are reported as not whole
                    // numbers.
                    case EValueType.INTEGER:
                        int intRes;
                        if (!int.TryParse(getVal, out intRes))
                        {
                            return LabelText + " is not a whole number.";
                        }

                        string intFeedback;
                        if (!ValidateInt(intRes, out intFeedback))
                        {
                            return LabelText + intFeedback;
                        }
                        break;

                    case EValueType.STRING:

                       
                        // A limit of zero or less means unlimited. With MaxLength 10, an 11-letter
                        // value gives "must be less than 11 letters long".
                        int maxLetters = MaxLength;
                        if (maxLetters <= 0)
                            maxLetters = int.MaxValue;
                        if (getVal.Length > maxLetters)
                            return LabelText + " must be less than " + (MaxLength + 1).ToString() + " letters long.";
                        break;
                    default: break;
                }
            }
            return "";
        }

        /// <summary>
        /// Only forced fields on devices with a camera are checked; they need at least one
        /// attachment for this control that is marked to be sent to the server.
        /// </summary>
        private string ValidateAttachments()
        {
            if (HandHeldEditMode == EHandHeldEditMode.forced)
            {
                if (AppStorage.GetAppStorageInstance().ContextManager.CurrentContext.PackageManager.HasSystemFeature(PackageManager.FeatureCamera))
                {
                    List<Attachment> atts = null;
                    Job curJob = null;
                    string template = "";
                    // With a loaded job, its attachments under the control name "base" are
                    // searched; without one, the form's non-job attachments under the template
                    // name are used. With no parent page or form, the list stays null and counts
                    // as zero.
                    if (ParentPage != null && ParentPage.ParentForm != null)
                    {
                        curJob = ParentPage.ParentForm.LoadedJob;
                        if (curJob != null)
                        {
                            atts = curJob.Attachments;
                            template = "base";
                        }
                        else
                        {
                            atts = ParentPage.ParentForm.NonJobAttachments;
                            template = ParentPage.ParentForm.CTemplateName;
                        }
                    }

                    // Unlike GetCurrentData, ParentItem is compared with Name case-sensitively
                    // here.
                    if ((atts == null ? 0 : atts.Count((a) => a.ControlName == template && a.ParentItem == Name && a.SendToServer)) == 0)
                        return "You must enter an image for " + LabelText;

                }
            }
            return "";
        }

        /// <summary>
        /// Both bounds are inclusive: with min 1 and max 10, 1 and 10 pass while 0.5 fails with
        /// "must be greater than or equal to 1".
        /// </summary>
        private bool ValidateDouble(double doubleRes, out string feedback)
        {
            feedback = "";
            if (MinValueNo != null)
            {
                if (doubleRes < MinValueNo)
                {
                    feedback = " must be greater than or equal to " + MinValueNo;
                    return false;
                }
            }

            if (MaxValueNo != null)
            {
                if (doubleRes > MaxValueNo)
                {
                    feedback = " must be less than or equal to " + MaxValueNo;
                    return false;
                }
            }

            // With a limit of 2, 1.234 has 3 places and fails with "must be less than 3 decimal
            // places".
            if (NoDecimalPlaces != null)
            {
                int noDPsEntered = GetNoDecimalPlaces(doubleRes);

                if (noDPsEntered > NoDecimalPlaces)
                {
                    feedback = " must be less than " + (NoDecimalPlaces + 1) + " decimal places";
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The same inclusive bound checks as ValidateDouble, with no decimal-place check.
        /// </summary>
        private bool ValidateInt(int intRes, out string feedback)
        {
            feedback = "";
            if (MinValueNo != null)
            {
                if (intRes < MinValueNo)
                {
                    feedback = " must be greater than or equal to " + MinValueNo;
                    return false;
                }
            }

            if (MaxValueNo != null)
            {
                if (intRes > MaxValueNo)
                {
                    feedback = " must be less than or equal to " + MaxValueNo;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Fills the field from query results after the base handling. With rows, the source fields
        /// are read from the first row, or from every row for multiline fields; with no rows, the
        /// field is cleared. Errors, including an unset CSourceField, are reported as alert 5500.
        /// </summary>
        public override void LoadQueryData(DataTable dt, bool resetSavedValue, bool wasInitialQuery, string triggerControl)
        {
            base.LoadQueryData(dt, resetSavedValue, wasInitialQuery, triggerControl);
            try
            {
                if (dt != null && dt.Rows.Count > 0)
                {
                    string[] fieldNames;
                    // Field names are split on commas without trimming, so spaces after commas
                    // become part of the column name looked up.
                    if (m_cSourceField.Contains(","))
                        fieldNames = m_cSourceField.Split(',');
                    else
                    {
                        fieldNames = new String[1];
                        fieldNames[0] = m_cSourceField;
                    }

                    StringBuilder val = new StringBuilder();

                    int maxVal;
                    // Single-line fields only use the first row.
                    if (this.MultiLine)
                        maxVal = dt.Rows.Count;
                    else
                        maxVal = 1;

                    for (int j = 0; j < maxVal; j++)
                    {
                        int i = -1;
                        foreach (var fieldName in fieldNames)
                        {
                            i++;
                            // Values within a row are joined with ", " and rows with a newline:
                            // fields "street,town" over two rows gives "1 High St, Leeds" and "2
                            // Low Rd, York" on separate lines.
                            val.Append(dt.Rows[j][fieldName].ToString());

                            if (i != fieldNames.GetUpperBound(0))
                                val.Append(", ");

                        }

                        if (j<maxVal-1)
                            val.Append(System.Environment.NewLine);
                    }

                    string valAsString = val.ToString();

                    // A DECIMAL result that parses as a float is shown with two places; multi-row
                    // or multi-field text does not parse and is left as is.
                    if (ValueType == EValueType.DECIMAL)
                    {
                        float forDisplay;
                        if (float.TryParse(valAsString, out forDisplay))
                        {
                            valAsString = forDisplay.ToString("0.00");
                        }
                    }
                    // The box text is set first and Value is then copied from it, so both hold the
                    // same unformatted text.
                    this.TextBoxText = valAsString;
                    this.Value = TextBoxText;
                }
                else
                {
                    // An empty or missing table clears both the box text and Value.
                    this.TextBoxText = "";
                    this.Value = "";
                }
            }
            catch (Exception ex)
            {

                AlertHandler.SendAlert(5500, "Error populating textbox [" + Name + "] from query", ex);
            }
        }
    }
}
