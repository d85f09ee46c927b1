/*
 * Builds a list-view template control from its XML node, holds rows of data filled from query
 * results, validates them and writes them into the job XML. LoadTemplateXML runs first: it takes
 * or creates the control's button, then reads each child node into settings, column definitions,
 * Android field lists and popup fields. It then derives visibility and a daily processing flow
 * item. Later, LoadQueryData rebuilds DataListCollection from a DataTable, pairing each column
 * with the display field of the same name. ValidateControl checks item count and validity, and
 * SaveJobXML serialises DataListCollection; CColumnHeaderDisplayField turns the per-column
 * template strings into typed settings.
 */
namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    using System;
    using System.Data;
    using System.Xml;
    using System.Drawing;
    using System.Collections.Generic;
    using Aldator.Connect.JobLibrary.JobData;
    using Aldator.Connect.Common;
    using Android.Widget;
    using Android.Views;
    using Android.Graphics;
    using Android.Content;
    using Aldator.Common;
    using System.Linq;


    /// <summary>
    /// DataListCollection is the single row store that queries fill, validation counts and
    /// SaveJobXML writes.
    /// </summary>
    public class TemplateListView : TemplateControl
    {
        #region Construction & Initialisation
        /// <summary>
        /// The control starts with no user changes and an empty data list owned by itself, so
        /// DataListCollection is non-null before LoadTemplateXML or LoadQueryData runs.
        /// </summary>
        public TemplateListView(TemplatePage parentPage) : base(parentPage)
        {
            this.HasUserModifiedData = false;
            this.DataListCollection = new TemplateControlDataList(this);
        }
        #endregion

        #region Properties
        /// <summary>
        /// This is the key used with SetTag to attach this control's GUID to its button.
        /// </summary>
        public const int LIST_VIEW_BUTTON_TAG = 345345345;
        /// <summary>
        /// The GUID is regenerated on each LoadTemplateXML call and stored on the button's tag.
        /// </summary>
        public string GUID;
        protected Android.Content.Context m_context;
        protected Button m_button;
        /// <summary>
        /// Holds the buttons switched on in the template's buttons node;
        /// DeduceVisibilityFromProcessingFlow checks it for Add.
        /// </summary>
        public List<ELVButton> LVButtons = new List<ELVButton>();

        public string LabelTextOriginal
        {
            get { return m_labelTextOriginal; }
            set { m_labelTextOriginal = value; }
        }

        /// <summary>
        /// Setting the label also updates the button text once the button exists. LoadTemplateXML
        /// creates the button before reading labeltext, so the template label reaches the button.
        /// </summary>
        public string LabelText
        {
            get { return m_labelText; }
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

        public bool ClassicTable
        {
            get { return m_classicTable; }
            set { m_classicTable = value; }
        }

        /// <summary>
        /// When this is above zero, ValidateControl rejects the control while it holds fewer items
        /// than this.
        /// </summary>
        public int MinNoItems
        {
            get { return m_minNoItems; }
            set { m_minNoItems = value; }
        }

        /// <summary>
        /// When the template sets this, LoadTemplateXML appends a Daily processing flow item that
        /// uses the label text as its prompt.
        /// </summary>
        public bool MustBeRunEveryDay
        {
            get { return m_mustBeRunEveryDay; }
            set { m_mustBeRunEveryDay = value; }
        }

        public bool AllowPartialSave
        {
            get { return m_allowPartialSave; }
            set { m_allowPartialSave = value; }
        }

        public bool IsGrid
        {
            get { return m_isGrid; }
            set { m_isGrid = value; }
        }

        public string OnGridSelect
        {
            get { return m_onGridSelect; }
            set { m_onGridSelect = value; }
        }

        /// <summary>
        /// With IsGrid set, Lookup and All make LoadQueryData ignore an initial query triggered by
        /// another control. All also makes ValidateControl count only changed invalid items.
        /// </summary>
        public GridMode GridMode
        {
            get { return m_gridMode; }
            set { m_gridMode = value; }
        }

        public int NoGridRowsToDisplay
        {
            get { return m_noGridRowsToDisplay; }
            set { m_noGridRowsToDisplay = value; }
        }

        public ProcessingFlowLink ProcessingFlowLinkData
        {
            get { return m_processingFlowLink; }
            set { m_processingFlowLink = value; }
        }

        public StatusDisplayOptions StatusDisplayOptions
        {
            get { return m_statusDisplayOptions; }
            set { m_statusDisplayOptions = value; }
        }

        /// <summary>
        /// SaveJobXML writes nothing when this is null.
        /// </summary>
        public TemplateControlDataList DataListCollection
        {
            get { return m_dlTemplateControl; }
            set { m_dlTemplateControl = value; }
        }

        public List<Attachment> Attachments
        {
            get { return m_attachments; }
            set { m_attachments = value; }
        }

        /// <summary>
        /// This is null until LoadTemplateXML has run.
        /// </summary>
        public Button ButtonInstance
        {
            get { return m_button; }
        }

        /// <summary>
        /// Holds column definitions in template order. LoadDisplayFields appends to it, and query
        /// columns are matched against it by name.
        /// </summary>
        public List<CColumnHeaderDisplayField> DisplayFields
        {
            get { return m_displayFields; }
            private set { m_displayFields = value; }
        }

        public string LaunchTemplate
        {
            get { return m_launchTemplate; }
            set { m_launchTemplate = value; }
        }

        private bool m_onlyAllowOneItem = false;
        private bool m_classicTable = false;
        private int m_minNoItems = 0;
        private bool m_mustBeRunEveryDay = false;
        private bool m_isGrid = false;
        private string m_onGridSelect = null;
        private GridMode m_gridMode;
        private ProcessingFlowLink m_processingFlowLink = null;
        private StatusDisplayOptions m_statusDisplayOptions = null;
        private TemplateControlDataList m_dlTemplateControl = null;
        /// <summary>
        /// Null until the template supplies androiddisplayfields or an invalidbackgroundcolour
        /// node.
        /// </summary>
        private AndroidDisplayFieldList m_androidDisplayFields = null;
        /// <summary>
        /// Null until the template supplies an androidextrafields node.
        /// </summary>
        private AndroidDisplayFieldList m_androidExtraFields = null;
        private string m_labelTextOriginal = "";
        private string m_labelText = "";
        /// <summary>
        /// Defaults to true, but a value parsed from an allowpartialsave node uses false as its
        /// fallback.
        /// </summary>
        private bool m_allowPartialSave = true;
        /// <summary>
        /// Stays -1 unless the template has a nogridrowstodisplay node.
        /// </summary>
        private int m_noGridRowsToDisplay = -1;
        private List<Attachment> m_attachments = new List<Attachment>();
        private List<CColumnHeaderDisplayField> m_displayFields = new List<CColumnHeaderDisplayField>();
        private string m_launchTemplate = "";
        /// <summary>
        /// Filled by LoadPopupFields; entries accumulate across calls.
        /// </summary>
        protected List<CPopupField> m_cpopupFields = new List<CPopupField>();
        #endregion

        #region Control Specific Data Methods
        /// <summary>
        /// Returns the base Value unchanged; jobDone is not used here.
        /// </summary>
        public override string GetCurrentData(bool jobDone = false)
        {
            return Value;
        }

        /// <summary>
        /// Always returns an empty list, so this control contributes no selected results.
        /// </summary>
        public override List<TemplateResults> GetSelectedDataForControls()
        {
            return new List<TemplateResults>();
        }

        public override void SaveJobXML(ref System.Xml.XmlElement eJobData, System.Xml.XmlDocument xDoc, bool jobDone = false)
        {
            if (this.DataListCollection == null)
                return;
            // ControlType is set to listview here, overriding the template node name stored at
            // load, so the saved element is tagged this way whatever the template node was called.
            this.DataListCollection.ControlType = "listview";
            System.Xml.XmlElement element = this.DataListCollection.SaveXML(xDoc);
            // SaveXML may return null, in which case nothing is appended to eJobData.
            if (element != null)
            {
                eJobData.AppendChild(element);
            }
        }
        #endregion

        #region Xml Template data loading
        public void LoadTemplateXML(XmlNode dataNode, Android.Content.Context context)
        {
            // The context is kept on the control and is also used to build the fallback button
            // below.
            m_context = context;
            try
            {
                this.TemplateNode = dataNode;
                this.Type = dataNode.Name;
                this.DataListCollection.ControlType = dataNode.Name;
                
                // A button is taken from the parent page first; a new one is created with the
                // given context only if the page returns none.
                m_button = this.ParentPage.AllocateButton();

                if (m_button == null)
                    m_button = new Button(context);

                this.GUID = Guid.NewGuid().ToString();
                m_button.SetTag(LIST_VIEW_BUTTON_TAG, this.GUID);
                m_button.SetTextColor(Android.Graphics.Color.Black);
                // The button joins Controls before any child node is read, so the labeltext case
                // can already set its text.
                this.Controls.Add(m_button);

                // This value is held until the loop ends, so it is applied after any
                // androiddisplayfields node, whatever their order.
                string invalidBackgroundColour = "";

                // Each recognised node ends with continue; only unrecognised names fall through to
                // the warning after the switch. Any exception stops the remaining nodes and the
                // steps after the loop, and the catch reports it.
                foreach (System.Xml.XmlElement childNode in dataNode.ChildNodes)
                {
                    switch (childNode.Name)
                    {
                        // Nodes from here down to copydatatonewiterations are skipped without
                        // being read; the continue keeps them out of the unknown-node warning.
                        case "type":
                            continue;
                        case "smsorder":
                            continue;
                        case "smsenabled":
                            continue;
                        case "printorder":
                            continue;
                        case "descriptionorder":
                            continue;
                        case "despatchervisible":
                            continue;
                        case "idfield":
                            continue;
                        case "quantityfield":
                            continue;
                        case "popupgroupfields":
                            continue;
                        case "deletedata":
                            continue;
                        case "pricingtotals":
                            continue;
                        case "livelookup":
                            continue;
                        case "labelposition":
                            continue;
                        case "jobcostingrate":
                            continue;
                        case "print":
                            continue;
                        case "labelsizepos":
                            continue;
                        case "lookupfields":
                            continue;
                        case "lookupqueries":
                            continue;
                        case "lookuprequired":
                            continue;
                        case "lookuptype":
                            continue;
                        case "lookupfreeentry":
                            continue;
                        case "handheldedit":
                            continue;
                        case "sourcequeries":
                            continue;
                        case "reset":
                            continue;
                        case "androiddisplaycode":
                            continue;
                        case "pageorder":
                            continue;
                        case "despatcheredit":
                            continue;
                        case "verticaltable":
                            continue;
                        case "copydatatonewiterations":
                            continue;

                        case "jobsheetorder":
                            LoadJobSheetOrder(childNode.InnerText);
                            continue;

                        // An empty name is still stored on the control but is not copied to
                        // DataListCollection, which keeps whatever name it had.
                        case "name":
                            this.Name = childNode.InnerText;
                            if (this.Name == "")
                                continue;
                            this.DataListCollection.Name = this.Name;
                            continue;

                        // The same text seeds the live label, the job sheet label and the original
                        // copy as three separate properties, so setting LabelText alone leaves
                        // LabelTextOriginal as loaded.
                        case "labeltext":
                            this.LabelText = childNode.InnerText;
                            this.LabelTextJobSheet = childNode.InnerText;
                            this.LabelTextOriginal = childNode.InnerText;
                            continue;

                        case "displayonjobsheet":
                            this.DisplayOnJobSheet = childNode.InnerText;
                            continue;

                        // Each coordinate is parsed with TConverting.ToInt and set on Position on
                        // its own; any that are absent keep their prior values.
                        case "left":
                            this.Position.Left = TConverting.ToInt(childNode.InnerText);
                            continue;

                        case "top":
                            this.Position.Top = TConverting.ToInt(childNode.InnerText);
                            continue;

                        case "width":
                            this.Position.Width = TConverting.ToInt(childNode.InnerText);
                            continue;

                        case "height":
                            this.Position.Height = TConverting.ToInt(childNode.InnerText);
                            continue;

                        // Each child's tag name is parsed as an ELVButton with NotSet as the
                        // fallback. The button is listed only when the child's text reads as true,
                        // e.g. a child naming Add with text true puts Add in LVButtons. Repeated
                        // children add repeated entries.
                        case "buttons":
                            foreach (System.Xml.XmlNode buttonNode in childNode.ChildNodes)
                            {
                                ELVButton button = (ELVButton)TConverting.EnumParse(buttonNode.Name, ELVButton.NotSet, 3356);
                                if (TConverting.ToBoolean(buttonNode.InnerText))
                                    LVButtons.Add(button);
                            }
                            continue;

                        // Column definitions are appended, so a second displayfields node adds to
                        // the first rather than replacing it.
                        case "displayfields":
                            this.LoadDisplayFields(childNode);
                            continue;

                        // Unlike displayfields, each androiddisplayfields or androidextrafields
                        // node replaces its list with a freshly loaded one.
                        case "androiddisplayfields":
                            this.LoadAndroidDisplayFields(childNode);
                            continue;

                        case "invalidbackgroundcolour":
                            invalidBackgroundColour = childNode.InnerText;
                            continue;

                        case "androidextrafields":
                            this.LoadAndroidExtraFields(childNode);
                            continue;

                        case "popupfields":
                            this.LoadPopupFields(childNode);
                            continue;

                        case "launchtemplate":
                            LaunchTemplate = childNode.InnerText;
                            continue;

                        case "allowpartialsave":
                            AllowPartialSave = TConverting.ToBoolean(childNode.InnerText, false);
                            continue;

                        case "isgrid":
                            IsGrid = TConverting.ToBoolean(childNode.InnerText, false);
                            continue;

                        // GetGridMode maps the text; anything unrecognised becomes Normal.
                        case "gridmode":
                            GridMode = GetGridMode(childNode.InnerText);
                            continue;
                        case "nogridrowstodisplay":
                            NoGridRowsToDisplay = TConverting.ToInt(childNode.InnerText);
                            continue;
                        case "ongridselect":
                            OnGridSelect = childNode.InnerText;
                            continue;
                        // The query text goes to the base CSourceQuery property.
                        case "sourcequery":
                            CSourceQuery = childNode.InnerText;
                            continue;
                        // A new StatusDisplayOptions is created per node, so the last such node
                        // wins.
                        case "statusdisplayoptions":
                            StatusDisplayOptions = new StatusDisplayOptions();
                            StatusDisplayOptions.LoadFromXML(childNode);
                            continue;
                        case "onlyallowoneitem":
                            OnlyAllowOneItem = TConverting.ToBoolean(childNode.InnerText, false);
                            continue;
                        case "minnoitems":
                            MinNoItems = TConverting.ToInt(childNode.InnerText, 0);
                            continue;
                        // Both tag names set the same flag.
                        case "mustberuneveryday":
                        case "runeveryday":
                            MustBeRunEveryDay = TConverting.ToBoolean(childNode.InnerText, false);
                            continue;
                        // The loaded link receives this control as its owner; the Daily item
                        // appended after the loop is added to this same link.
                        case "processingflowlink":
                            ProcessingFlowLinkData = Aldator.Connect.JobLibrary.TemplateProcessing.ProcessingFlowLink.LoadFromXML(childNode, this);
                            continue;
                        case "classictable":
                            ClassicTable = TConverting.ToBoolean(childNode.InnerText, false);
                            continue;
                    }
                    // Reached only by unrecognised node names. They are always logged as a warning
                    // and additionally raised as an alert in beta builds.
                    string text = "Unknown XMLNode [" + childNode.Name + "] in TemplateListView";
                    Log.WriteLog(text, ELogType.ltWARNING);
                    if (TSetupBase.GeneralInfo.IsBetaVersion)
                    {
                        AlertHandler.SendAlert(6246, text, 2);
                    }
                }
                // Applied after the loop, so this colour lands on AndroidDisplayFields whether or
                // not an androiddisplayfields node came earlier; an empty list is created if none
                // was loaded.
                if (invalidBackgroundColour != null && invalidBackgroundColour != "")
				{
					if (AndroidDisplayFields == null)
						AndroidDisplayFields = new AndroidDisplayFieldList();
					AndroidDisplayFields.BackGroundColour = invalidBackgroundColour;
				}
                // Visibility is judged before the Daily item below is added, so that item cannot
                // stop an all-Done flow from hiding the control.
                if (ProcessingFlowLinkData != null)
                    DeduceVisibilityFromProcessingFlow();
                // A Daily item with Order 0 is appended, and a flow link owned by this control is
                // created first if the template had none. Its prompt is the label text read from
                // the template.
                if (MustBeRunEveryDay)
                {
                    if (ProcessingFlowLinkData == null)
                        ProcessingFlowLinkData = new ProcessingFlowLink(this);
                    ProcessingFlowLinkData.Items.Add(new ProcessingFlowLinkItem() {FlowType = ProcessingFlowLinkType.Daily, Order = 0, Prompt = this.LabelText, Parent = ProcessingFlowLinkData});
                }
            }
            catch (Exception err)
            {
                AlertHandler.SendAlert(5867, "A problem occurred loading the template xml for the template listview", err, 2);
            }
        }

        /// <summary>
        /// Matching is case-insensitive on trimmed text, e.g. " ALL " gives All; empty or unknown
        /// text gives Normal.
        /// </summary>
        private GridMode GetGridMode(string innerText)
        {
            string tmp = innerText.ToLower().Trim();
            switch (tmp)
            {
                case "lookup":
                    return Aldator.Connect.JobLibrary.TemplateProcessing.GridMode.Lookup;
                case "all":
                    return Aldator.Connect.JobLibrary.TemplateProcessing.GridMode.All;
                default:
                    return Aldator.Connect.JobLibrary.TemplateProcessing.GridMode.Normal;
            }
        }

        /// <summary>
        /// Hides the control when the template offers no Add button and every processing flow item
        /// is of type Done. With no items, or with any item of another type, visibility is left as
        /// it was, e.g. items [Done, Done] hide it but [Done, Daily] do not.
        /// </summary>
        private void DeduceVisibilityFromProcessingFlow()
        {
            if (!LVButtons.Contains(ELVButton.Add)
                && ProcessingFlowLinkData != null
                && ProcessingFlowLinkData.Items.Count > 0)
            {
                bool allDone = true;
                foreach (ProcessingFlowLinkItem item in ProcessingFlowLinkData.Items)
                {
                    if (item.FlowType != ProcessingFlowLinkType.Done)
                    {
                        allDone = false;
                        break;
                    }
                }
                if (allDone)
                    this.Visible = false;
            }
        }

        /// <summary>
        /// Each call discards any earlier extra-field list and builds a new one from the node.
        /// </summary>
        protected void LoadAndroidExtraFields(System.Xml.XmlElement nodes)
        {
            AndroidExtraFields = new AndroidDisplayFieldList();

            AndroidExtraFields.LoadTemplateXML(nodes);
        }

        protected void LoadAndroidDisplayFields(System.Xml.XmlElement nodes)
        {
            AndroidDisplayFields = new AndroidDisplayFieldList();

            AndroidDisplayFields.LoadTemplateXML(nodes);
        }


        /// <summary>
        /// Each child becomes a CPopupField, added before its own children are read. Only name and
        /// description are taken; other children are ignored without warning, and missing ones stay
        /// empty.
        /// </summary>
        protected void LoadPopupFields(System.Xml.XmlNode nPopupFields)
        {

            foreach (System.Xml.XmlNode nPopupField in nPopupFields.ChildNodes)
            {
                CPopupField tempPopupField = new CPopupField();
                m_cpopupFields.Add(tempPopupField);
                foreach (System.Xml.XmlNode childNode in nPopupField.ChildNodes)
                {
                    switch (childNode.Name)
                    {
                        case "name":
                            tempPopupField.CName = childNode.InnerText;
                            break;
                        case "description":
                            tempPopupField.CDescription = childNode.InnerText;
                            break;
                    }
                }
            }
        }

        public List<CPopupField> CPopupFields
        {
            get { return m_cpopupFields; }
            set { m_cpopupFields = value; }
        }

        public AndroidDisplayFieldList AndroidDisplayFields
        {
            get { return m_androidDisplayFields; }
            set { m_androidDisplayFields = value; }
        }

        public AndroidDisplayFieldList AndroidExtraFields
        {
            get { return m_androidExtraFields; }
            set { m_androidExtraFields = value; }
        }

        /// <summary>
        /// Each child node becomes one column definition appended to DisplayFields. Unknown
        /// settings raise an alert only in beta builds, while lookupquery, lookupfield and
        /// alignment are skipped silently.
        /// </summary>
        protected void LoadDisplayFields(System.Xml.XmlNode nDisplayFields)
        {
            int iIndex = 0;
            foreach (System.Xml.XmlNode nDisplayField in nDisplayFields.ChildNodes)
            {
                CColumnHeaderDisplayField tempDisplayField = new CColumnHeaderDisplayField();
                DisplayFields.Add(tempDisplayField);
                foreach (System.Xml.XmlNode childNode in nDisplayField.ChildNodes)
                {
                    switch (childNode.Name)
                    {
                        case "lookupquery":
                            continue;
                        case "lookupfield":
                            continue;
                        case "alignment":
                            continue;

                        case "name":
                            {
                                tempDisplayField.CName = childNode.InnerText;
                            }
                            break;

                        case "description":
                            {
                                tempDisplayField.CDescription = childNode.InnerText;
                            }
                            break;

                        // Parsed with 100 as the fallback; the constructor's width of 0 applies
                        // only when the node is absent.
                        case "colwidth":
                            tempDisplayField.CColWidth = TConverting.ToInt(childNode.InnerText, 100);
                            break;

                        case "valuetype":
                            tempDisplayField.SetCValueType = childNode.InnerText;
                            break;

                        case "format":
                            tempDisplayField.CFormat = childNode.InnerText;
                            break;

                        case "grow":
                            tempDisplayField.CGrow = childNode.InnerText;
                            break;

                        case "maxlength":
                            tempDisplayField.CMaxLength = childNode.InnerText;
                            break;

                        case "visibility":
                            tempDisplayField.SetCVisibility = childNode.InnerText;
                            break;

                        case "specialcolumn":
                            tempDisplayField.CSpecialColumn = childNode.InnerText;
                            break;

                        case "gridviewshowtotal":
                            tempDisplayField.CGridViewShowTotal = TConverting.ToBoolean(childNode.InnerText, false);
                            break;

                        case "readonly":
                            tempDisplayField.SetCReadOnly = childNode.InnerText;
                            break;

                        case "defaultvalue":
                            tempDisplayField.CDefaultValue = childNode.InnerText;
                            break;

                        // This sets the control's HandHeldEditMode, not the column's, so when
                        // several fields carry it the last one read wins.
                        case "handheldedit":
                            HandHeldEditMode = JobLibrary.JobData.Types.ToEHandHeldEditMode(childNode.InnerText);
                            break;

                        // Here continue has the same effect as break, because nothing follows the
                        // switch inside this loop.
                        case "gridsearchenabled":
                            tempDisplayField.CGridSearchEnabled = TConverting.ToBoolean(childNode.InnerText, false);
                            continue;

                        default:
                            if (TSetupBase.GeneralInfo.IsBetaVersion)
                                AlertHandler.SendAlert(4405, "Unknown XML node for CListView [" + childNode.Name + "] value [" + childNode.InnerText + "]", (ushort)2);
                            break;
                    }
                }
                // CIndex is the position among this node's children, assigned after the field's
                // settings are read, so the third child gets 2.
                tempDisplayField.CIndex = iIndex++;
            }
        }
        #endregion

        #region Validation
        /// <summary>
        /// Returns an empty string when valid, or a single message for the first failing rule,
        /// checking item count before validity. E.g. with MinNoItems 3, one item and label Parts,
        /// it returns "Parts must have at least 3 items"; with MinNoItems 1 it uses the singular
        /// "item".
        /// </summary>
        public override string ValidateControl()
        {
            if (this.MinNoItems > 0 && this.DataListCollection.Count() < MinNoItems)
            {
                return this.LabelText + " must have at least " + this.MinNoItems.ToString() + " item" + (MinNoItems == 1 ? "" : "s");
            }

            int invalidItemCount;
            // In grid All mode only items that are both changed and invalid count, so untouched
            // invalid rows do not block validation; in every other mode each invalid item counts.
            if (IsGrid && this.GridMode == Aldator.Connect.JobLibrary.TemplateProcessing.GridMode.All)
            {
                invalidItemCount = DataListCollection.Count(c => c.DataChanged == true && 
                    c.Valid == false);
            }
            else
            {
                invalidItemCount = DataListCollection.Count(c => c.Valid == false);
            }
                
            if (invalidItemCount > 0)
            {
                // With 2 invalid items and label Parts the message reads "There are 2 invalid
                // items in Parts".
                if (invalidItemCount == 1)
                    return "There is an invalid item in " + this.LabelText;
                else    // invalidItemCount  > 1
                    return "There are " + invalidItemCount.ToString() + " invalid items in " + this.LabelText;
            }

            return "";
        }
        #endregion

        #region Querying
        /// <summary>
        /// The base handler always runs first. Then, unless the grid skip below applies, the data
        /// list is cleared and rebuilt with one item per row and one Field per query column. Errors
        /// are caught and raised as alert 5503, and the list keeps whatever rows were added before
        /// the failure.
        /// </summary>
        public override void LoadQueryData(DataTable dt, bool resetSavedValue, bool wasInitialQuery, string triggerControl)
        {
            base.LoadQueryData(dt, resetSavedValue, wasInitialQuery, triggerControl);
            try
            {
                // An initial query fired by another control is ignored in grid Lookup and All
                // modes, so the existing rows are kept rather than cleared.
                if (IsGrid && (((this.GridMode == Aldator.Connect.JobLibrary.TemplateProcessing.GridMode.All
                    || this.GridMode == Aldator.Connect.JobLibrary.TemplateProcessing.GridMode.Lookup)
                    && triggerControl != ""
                    && wasInitialQuery)))
                {
                    return;
                }
                DataListCollection.Clear();

                // An empty result leaves the list empty.
                if (dt.Rows.Count == 0)
                    return;

                // The matched list holds one entry per column in column order, so index i
                // addresses both the row's value and its display field.
                List<CColumnHeaderDisplayField> matchedDisplayFields = MatchDisplayFieldsToQueryResult(dt);
                foreach (DataRow qRow in dt.Rows)
                {
                    TemplateControlDataListItem listBoxItem = new TemplateControlDataListItem();       // this will contain another item with display and return values
                    DataListCollection.Add(listBoxItem);
                    for (int i = 0; i < matchedDisplayFields.Count; i++)
                    {
                        Field field = new Field();
                        listBoxItem.Detail.Add(field);
                        // A column with no matching display field gets a "-" placeholder and no
                        // name, which keeps field positions aligned with columns.
                        if (matchedDisplayFields[i] == null)
                        {
                            field.Value = "-";
                            continue;
                        }

                        string value = qRow[i].ToString();
                        Single asFloat;
                        // Decimal columns whose text parses as a Single are reformatted to two
                        // places, e.g. "12.5" becomes "12.50". All other values keep their
                        // ToString text.
                        if (matchedDisplayFields[i].CValueType == EValueType.DECIMAL && Single.TryParse(value, out asFloat))
                        {
                            value = asFloat.ToString("0.00");
                        }
                        field.Name = matchedDisplayFields[i].CName;
                        field.Value = value;

                    }
                }
            }
            catch (Exception err)
            {
                AlertHandler.SendAlert(5503, "A problem occurred populating list view [" + this.Name + "] from a template query", err, (ushort)3);
            }
        }

        

        /// <summary>
        /// Builds one slot per DataTable column, holding the first display field whose name equals
        /// the column name ignoring case, or null. E.g. columns [Qty, Code] with display fields
        /// [code] give [null, code].
        /// </summary>
        private List<CColumnHeaderDisplayField> MatchDisplayFieldsToQueryResult(System.Data.DataTable dt)
        {
            List<CColumnHeaderDisplayField> matchedDisplayFields = new List<CColumnHeaderDisplayField>();
            for(int i = 0; i < dt.Columns.Count; i++)
            {
                matchedDisplayFields.Add(null);
                foreach (CColumnHeaderDisplayField item in DisplayFields)
                {
                    if (item.CName.ToLower() == dt.Columns[i].ColumnName.ToLower())
                    {
                        matchedDisplayFields[i] = item;
                        break;
                    }
                }
            }
            return matchedDisplayFields;
        }
        #endregion

        /// <summary>
        /// Holds a name and description pair read from a popupfields entry; both default to empty
        /// strings.
        /// </summary>
        public class CPopupField
        {
            public string CName
            {
                get { return m_name; }
                set { m_name = value; }
            }

            public string CDescription
            {
                get { return m_description; }
                set { m_description = value; }
            }

            protected string m_name = "";
            protected string m_description = "";
        }
    }
    #region Supply Objects Classes...
    /// <summary>
    /// Holds a column definition read from a displayfields entry; the Set… properties convert
    /// template strings into typed values.
    /// </summary>
    public class CColumnHeaderDisplayField
    {
        public enum EVisibility { VISIBLE, EDITONLY, LISTONLY, HIDDEN }

        private string m_name = "";
        private string m_description = "";
        /// <summary>
        /// This field is not initialised, so it starts as VISIBLE, the enum's first value.
        /// </summary>
        EVisibility m_CVisibility;
        private EValueType m_valueType = EValueType.STRING;
        private string m_format = "";
        private string m_grow = "";
        private string m_maxLength = "";
        protected string m_specialColumn = "";
        protected bool m_gridSearchEnabled = false;
        protected bool m_gridViewShowTotal = false;
        protected string m_defaultValue = "";

        /// <summary>
        /// Starts with width 0, index 0 and not read-only until the template says otherwise;
        /// LoadDisplayFields overwrites CIndex for each field.
        /// </summary>
        public CColumnHeaderDisplayField()
        {
            CColWidth = 0;
            CIndex = 0;
            CReadOnly = false;
        }
        public string CName
        {
            get { return m_name; }
            set { m_name = value; }
        }
        public int CIndex { get; set; }
        public string CDescription
        {
            get { return m_description; }
            set { m_description = value; }
        }
        public int CColWidth { get; set; }
        public EValueType CValueType
        {
            get { return m_valueType; }
            set { m_valueType = value; }
        }

        /// <summary>
        /// Write-only: upper-cases the text and parses it as an EValueType with STRING as the
        /// fallback, passing a handler that raises alert 4321 with the value and control name.
        /// </summary>
        public string SetCValueType
        {
            set
            {
                m_valueType = (EValueType)TConverting.EnumParse(value.ToUpper(),
                                                                   EValueType.STRING,
            (Exception ex, string val) => { AlertHandler.SendAlert(4321, "Error parsing EValueType: [" + val + "], control name [" + this.CName + "]", ex, (ushort)1); });
            }
        }

        public string CFormat
        {
            get { return m_format; }
            set { m_format = value; }
        }
        public string CGrow
        {
            get { return m_grow; }
            set { m_grow = value; }
        }
        public string CMaxLength
        {
            get { return m_maxLength; }
            set { m_maxLength = value; }
        }

        /// <summary>
        /// True for VISIBLE and LISTONLY, so EDITONLY and HIDDEN columns are left out of the list.
        /// </summary>
        public bool IsVisibleOnList()
        {
            return this.CVisibility == EVisibility.VISIBLE || this.CVisibility == EVisibility.LISTONLY;
        }

        EVisibility CVisibility
        {
            get { return m_CVisibility; }
            set { m_CVisibility = value; }
        }

        /// <summary>
        /// Maps "invisible" in any case to HIDDEN and blank text to VISIBLE. Anything else is
        /// trimmed, upper-cased and parsed with VISIBLE as the fallback, e.g. "listonly" gives
        /// LISTONLY.
        /// </summary>
        public string SetCVisibility
        {
            set
            {
                if (value.ToLower().Trim() == "invisible")
                {
                    CVisibility = EVisibility.HIDDEN;
                    return;
                }
                if (value.Trim() == "")
                {
                    CVisibility = EVisibility.VISIBLE;
                    return;
                }
                CVisibility = (EVisibility)TConverting.EnumParse(value.Trim().ToUpper(), EVisibility.VISIBLE, 5464);
            }
        }

        public string CSpecialColumn
        {
            get { return m_specialColumn; }
            set { m_specialColumn = value; }
        }
        public bool CReadOnly { get; set; }

        /// <summary>
        /// Only y, Y, n and N change CReadOnly; any other text leaves the current value.
        /// </summary>
        public string SetCReadOnly
        {
            set
            {
                try
                {
                    switch (value)
                    {
                        case "y":
                        case "Y":
                            this.CReadOnly = true;
                            break;
                        case "n":
                        case "N":
                            this.CReadOnly = false;
                            break;
                        default:
                            break;

                    }
                }
                catch
                {
                    this.CReadOnly = true;
                }
            }
        }

        public string CDefaultValue
        {
            get { return m_defaultValue; }
            set { m_defaultValue = value; }
        }

        public bool CGridSearchEnabled
        {
            get { return m_gridSearchEnabled; }
            set { m_gridSearchEnabled = value; }
        }

        public bool CGridViewShowTotal
        {
            get { return m_gridViewShowTotal; }
            set { m_gridViewShowTotal = value; }
        }
        

        /// <summary>
        /// Appends CName straight after the full type name with no separator.
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + this.CName;
        }
    }
    #endregion
}
