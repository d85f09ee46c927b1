/*
 * A template control that shows one button for barcode entry and reads its configuration from a
 * template XML node. LoadTemplateXML gets a button from the parent page, or creates one, and tags
 * it with a fresh GUID so a returned scan result can be matched to this control. It adds the
 * button to Controls and only then walks the child elements. Many known element names are accepted
 * and ignored, while the barcode options are parsed into flags and Position values. Any exception
 * during loading is reported through AlertHandler rather than rethrown, so a failed load can leave
 * the control partly configured.
 */
using Android.Content;
using System.Xml;
using Android.Widget;
using Android.Graphics;
using Android.Views;
using System.Collections.Generic;
using Aldator.Common;
using Aldator.Connect.Common;
using Android.Runtime;
using System;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    public class TemplateBarcodeListView : TemplateControl
    {
        #region Fields
        /// <summary>
        /// Context passed to LoadTemplateXML. It is assigned before the try block, so it is kept
        /// even when loading fails.
        /// </summary>
        private Context m_context;
        /// <summary>
        /// Current label text. The LabelText setter copies it to the button whenever a button
        /// exists.
        /// </summary>
        private string m_labelText = "";

        /// <summary>
        /// All the flags below start false and stay false unless their XML element is present.
        /// </summary>
        private bool m_onlyAllowOneItem;
        private string m_barcodeFormats;
        private bool m_allowMultiples;
        private bool m_accumulate;
        private bool m_confirmBarcode;
        private bool m_addAttachments;
        private bool m_addNote;


        /// <summary>
        /// Copy of the labeltext element, kept apart from LabelText, whose public setter can change
        /// the current label later.
        /// </summary>
        private string m_labelTextOriginal = "";

        /// <summary>
        /// Button from ParentPage.AllocateButton, or one created here. It is null until
        /// LoadTemplateXML runs.
        /// </summary>
        private Button m_button;

        // assigned tag value for barcode buttons so that OnActivityResult can find the correct button
        public const int BARCODE_LISTVIEW_BUTTON_TAG = 39678345;
        // guid for identifying barcode requests in OnActivityResult
        public string GUID;

        #endregion

        #region Properties

        public string LabelText
        {
            get { return m_labelText; }
            // Before LoadTemplateXML runs only the field changes. The button is assigned before
            // the child elements are read, so the labeltext from XML also reaches the button.
            set
            {
                m_labelText = value;
                if (m_button != null)
                    m_button.Text = value;
            }
        }

        public bool OnlyAllowOneItem
        {
            get { return m_onlyAllowOneItem; }
            set { m_onlyAllowOneItem = value; }
        }

        public string BarcodeFormats
        {
            get { return m_barcodeFormats; }
            set { m_barcodeFormats = value; }
        }

        public bool AllowMultiples
        {
            get { return m_allowMultiples; }
            set { m_allowMultiples = value; }
        }

        public bool Accumulate
        {
            get { return m_accumulate; }
            set { m_accumulate = value; }
        }

        public bool ConfirmBarcode
        {
            get { return m_confirmBarcode; }
            set { m_confirmBarcode = value; }
        }

        public bool AddAttachments
        {
            get { return m_addAttachments; }
            set { m_addAttachments = value; }
        }

        public bool AddNote
        {
            get { return m_addNote; }
            set { m_addNote = value; }
        }

        public string LabelTextOriginal
        {
            get { return m_labelTextOriginal; }
            set { m_labelTextOriginal = value; }
        }

        public Button ButtonInstance
        {
            get { return m_button; }
        }

        #endregion

        #region Construction
        /// <summary>
        /// The control starts with no user-modified data.
        /// </summary>
        public TemplateBarcodeListView(TemplatePage parentPage) : base(parentPage)
        {
            HasUserModifiedData = false;
        }
        #endregion

        #region Overridden Functions
        /// <summary>
        /// Returns an empty string in every state of the control.
        /// </summary>
        public override string ValidateControl()
        {
            return "";
        }

        /// <summary>
        /// Returns a new, empty list on each call.
        /// </summary>
        public override List<TemplateResults> GetSelectedDataForControls()
        {
            return new List<TemplateResults>();
        }

        /// <summary>
        /// Returns Value whatever jobDone is.
        /// </summary>
        public override string GetCurrentData(bool jobDone = false)
        {
            return Value;
        }
        #endregion

        #region Initialization Functions
        public void LoadTemplateXML(XmlNode dataNode, Context context)
        {
            m_context = context;
            try
            {
                // TemplateNode and Type are recorded first. Type is the element name of dataNode
                // itself.
                TemplateNode = dataNode;
                Type = dataNode.Name;

                // get an available button, if there isn't one available create one and add it
                m_button = ParentPage.AllocateButton();
                if (m_button == null)
                {
                    // The new button is built on the context passed into this method.
                    m_button = new Button(context);
                }

                // give this button a unique identifier so when the result comes back we can find it
                GUID = System.Guid.NewGuid().ToString();
                // A keyed SetTag stores a Java object, so the GUID is wrapped in Java.Lang.String.
                // Calling LoadTemplateXML again replaces GUID and the tag with a new value.
                m_button.SetTag(BARCODE_LISTVIEW_BUTTON_TAG, new Java.Lang.String(GUID));

                // add button to this control
                m_button.SetTextColor(Color.Black);
                // The button is added before the XML is parsed, so it stays in Controls even if
                // parsing throws.
                Controls.Add(m_button);

                // Each child is cast to XmlElement. A non-element child, such as an XML comment,
                // raises InvalidCastException, which the catch below reports; the children after
                // it are not read.
                foreach (XmlElement eInfo in dataNode.ChildNodes)
                {
                    switch (eInfo.Name)
                    {
                        // These names are accepted and ignored, so they are neither applied nor
                        // reported as unknown.
                        case "mustberuneveryday": break;
                        case "type": break;
                        case "smsorder": break;
                        case "smsenabled": break;
                        case "printorder": break;
                        case "descriptionorder": break;
                        case "despatchervisible": break;
                        case "idfield": break;
                        case "quantityfield": break;
                        case "popupgroupfields": break;
                        case "deletedata": break;
                        case "pricingtotals": break;
                        case "livelookup": break;
                        case "labelposition": break;
                        case "jobcostingrate": break;
                        case "print": break;
                        case "labelsizepos": break;
                        case "lookupfields": break;
                        case "lookupqueries": break;
                        case "lookuprequired": break;
                        case "lookuptype": break;
                        case "lookupfreeentry": break;
                        case "handheldedit": break;
                        case "sourcequeries": break;
                        case "displayfields": break;
                        case "reset": break;
                        case "androidextrafields": break;
                        case "androiddisplayfields": break;
                        case "statusdisplayoptions": break;
                        case "sourcequery": break;
                        case "launchtemplate": break;
                        case "buttons": break;
                        case "androiddisplaycode": break;
                        case "addnotes": break;
                        case "popupfields": break;
                        case "allowpartialsave": break;
                        case "invalidbackgroundcolour": break;
                        case "pageorder": break;
                        case "despatcheredit": break;
                        case "verticaltable": break;
                        case "classictable": break;
                        case "minnoitems": break;
                        case "isgrid": break;
                        case "gridmode": break;
                        case "ongridselect": break;
                        case "nogridrowstodisplay": break;

                        case "jobsheetorder":
                            LoadJobSheetOrder(eInfo.InnerText);
                            break;

                        case "name":
                            Name = eInfo.InnerText;
                            break;

                        // One labeltext element sets three values: LabelText, which also updates
                        // the button, LabelTextJobSheet and LabelTextOriginal.
                        case "labeltext":
                            LabelText = eInfo.InnerText;
                            LabelTextJobSheet = eInfo.InnerText;
                            LabelTextOriginal = eInfo.InnerText;
                            break;

                        case "displayonjobsheet":
                            DisplayOnJobSheet = eInfo.InnerText;
                            break;

                        // The left, top, width and height elements fill Position through the
                        // string ToInt extension.
                        case "left":
                            Position.Left = eInfo.InnerText.ToInt();
                            break;

                        case "barcodeformats":
                            BarcodeFormats = eInfo.InnerText;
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

                        // Each flag element sets its property from the element text through
                        // ToBoolean.
                        case "onlyallowoneitem":
                            OnlyAllowOneItem = eInfo.InnerText.ToBoolean(false);
                            break;

                        case "allowmultiples":
                            AllowMultiples = eInfo.InnerText.ToBoolean(false);
                            break;

                        case "accumulate":
                            Accumulate = eInfo.InnerText.ToBoolean(false);
                            break;

                        case "confirmbarcode":
                            ConfirmBarcode = eInfo.InnerText.ToBoolean(false);
                            break;

                        case "addattachments":
                            AddAttachments = eInfo.InnerText.ToBoolean(false);
                            break;

                        case "addnote":
                            AddNote = eInfo.InnerText.ToBoolean(false);
                            break;

                        // An unknown element is logged at info level; on beta builds it also
                        // raises alert 6250. Either way the loop moves on to the next element.
                        default:
                            string msg = "Unknown XMLNode [" + eInfo.Name + "] in TemplateBarcodeList";
                            Log.WriteLog(msg, ELogType.info);
                            if (TSetupBase.GeneralInfo.IsBetaVersion)
                            {
                                AlertHandler.SendAlert(6250,msg, 2);
                            }

                            break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // The exception is reported as alert 6113 and not rethrown. The caller sees no
                // failure, and whatever was set before the failing element stays in place.
                AlertHandler.SendAlert(6113,"A problem occurred loading the barcode list template XML", ex, 2);
            }
        } 
        #endregion
    }
}
