/*
 * Shows the rows of a job's list-view control as an editable grid screen. Each row is a child
 * template form built from the list's launch template, and that form's input views are moved into
 * a GridLayout under one header row, with a select button in the first column. Selecting a row
 * enables its views. Its edits are written back into the list item and the job when another row is
 * selected, a page changes, an item is added, or the screen pauses or resumes. m_rows,
 * m_selectedRowIndex and m_currentPageIndex are shared by many methods, and grid child positions
 * are worked out from them. Loading runs after short Pause delays, so a progress display can
 * appear and views are measured before image views are sized. Barcode scans, attachment lists and
 * combo box pop-ups return their results to the selected row.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.ConnectMobile4.Support;
using Aldator.ConnectMobile4.Templates.ResultsProcessors;
using Aldator.ConnectMobile4.Templates.TemplateForms;
using Aldator.Connect.Common;
using Aldator.ConnectMobile4.Camera;
using Android.Graphics;
using Aldator.Common.Permissions;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Style;
using Android.Text.Method;
using Android.Runtime;
using Aldator.Common.DataStorage;

namespace Aldator.ConnectMobile4.Templates.ListViews
{
    /// <summary>
    /// Grid screen for one list-view control. Its public RespondToOKEvent and RowChosen are the
    /// callbacks used by the combo box and look-up pop-ups, which receive this activity as their
    /// responder.
    /// </summary>
    [Activity(Label = "ConnectGridListView")]
    public class ConnectGridListView : BaseActivity, ITemplateComboBoxRespondable, IGridViewPopUpRespondable
    {
        // Request codes of the screens this list opens for a result (41 is the barcode scan, as in the other forms).
        private enum Request { Barcode = IntConstants.TEST_BARCODE_CODE }

        /// <summary>
        /// Holds the header row and then the rows of the current page. Every row takes
        /// m_visibleCtrls.Count + 1 consecutive children, select button first, so a child index is
        /// numColsPerRow × (displayed row + 1) + column.
        /// </summary>
        GridLayout m_gridLayout;
        /// <summary>
        /// Columns of the grid, taken from the launch template in SetHeaderRow. They are the
        /// visible controls other than text views, plus attachments lists only when attachments are
        /// enabled, and each is matched to a row's own controls by Name.
        /// </summary>
        List<TemplateControl> m_visibleCtrls;
        /// <summary>
        /// Built rows, indexed like the list's DataListCollection on paged grids. PopulatePage
        /// stores null for list items off the current page, so entries must be null-checked;
        /// m_selectedRowIndex indexes this list.
        /// </summary>
        List<GridListRowData> m_rows;
        /// <summary>
        /// One entry per display field whose total is shown; each entry collects that column's
        /// control from every built row.
        /// </summary>
        List<TotalContainer> m_totals;
        /// <summary>
        /// Adds the New menu item, but only together with m_enableControls.
        /// </summary>
        bool m_enableAddItems;
        bool m_enableEditItems;
        bool m_enableSwapItems;
        bool m_enableDeleteItems;
        /// <summary>
        /// When false, attachments list controls get no grid column.
        /// </summary>
        bool m_enableAttachments;
        string m_parentTemplateName;
        /// <summary>
        /// Key used to fetch the job, its parent form and its loaded data from
        /// JobTemplateForm.DataList on every call.
        /// </summary>
        int m_jobId;
        /// <summary>
        /// The list-view control in the parent job form whose DataListCollection this screen edits;
        /// LoadDataFromIntent finds it by name.
        /// </summary>
        TemplateListView m_listViewTemplate;
        /// <summary>
        /// Sets how rows are shown and treated. ListGrid totals and deletes every row, CheckOffGrid
        /// ticks rows, and LookUpGrid shows only changed rows and adds more through header search.
        /// </summary>
        GridMode m_gridMode;
        /// <summary>
        /// False gives no New menu item and no click handler on attachment buttons.
        /// LoadDataFromIntent also clears it when the list has processing flow links.
        /// </summary>
        bool m_enableControls = true;
        /// <summary>
        /// -1 means every row is shown on one page. OnCreate replaces any other value below 1 with 50.
        /// </summary>
        int m_noRowsPerPage = -1;
        /// <summary>
        /// Row to select once the next page load finishes, or null.
        /// </summary>
        TemplateControlDataListItem m_rowToSelectAfterLoad;
        /// <summary>
        /// Index into m_rows of the row being edited, or -1 when none is.
        /// </summary>
        int m_selectedRowIndex = -1;
        /// <summary>
        /// Zero-based page shown; it stays 0 when paging is off.
        /// </summary>
        int m_currentPageIndex;
        /// <summary>
        /// Page count from SetNoPages; 0 when paging is off or the list is empty, and SetPageText
        /// shows that as 1.
        /// </summary>
        int m_noPages;
        /// <summary>
        /// Icon drawn on each select button.
        /// </summary>
        Drawable m_tapDrawable;
        /// <summary>
        /// Composite cells waiting for LayoutImageViews to size their keyboard images once
        /// measured; the list is emptied after each layout pass.
        /// </summary>
        List<LinearLayout> m_comboBoxKeyboardLLayouts = new List<LinearLayout>();
        /// <summary>
        /// Barcode composite cells waiting for LayoutBarcodeImageViews; the list is emptied after
        /// each layout pass.
        /// </summary>
        List<LinearLayout> m_editTextBarcodeLLayouts = new List<LinearLayout>();
        /// <summary>
        /// Page label. It is only found when pagination is set up, and SetPageText is only reached
        /// on paged grids.
        /// </summary>
        TextView m_pageTextView;
        /// <summary>
        /// Name of the edit text control a barcode scan was started for; set when the camera opens
        /// and cleared once the result is written.
        /// </summary>
        string m_barcodeReturnEditTextGUID;

        /// <summary>
        /// Each of these holds an edit text between a long press and the answer to its delete
        /// dialog, since the dialog callback does not receive the view.
        /// </summary>
        EditText m_deleteTimeEditText;
        EditText m_deleteDateEditText;
        EditText m_deleteDatePickerEditText;
        EditText m_deleteTimePickerEditText;

        /// <summary>
        /// State of one built grid row: its own template form, whose input views sit in the grid,
        /// the list item it edits, and the buttons and attachments used to find which row a click
        /// came from.
        /// </summary>
        class GridListRowData
        {
            public Button SelectButton { get; set; }
            public TemplateForm Form { get; set; }
            public ValidationResult ValidationInfo { get; set; }
            public Button AttachmentsButton { get; set; }
            /// <summary>
            /// File attachments of the row; SaveSelectedItem saves them as a comma-separated list
            /// under the Attachments result.
            /// </summary>
            public List<Attachment> Attachments { get; set; }
            /// <summary>
            /// Attachment buttons shown in place of camera-enabled edit texts, each paired with the
            /// edit text it stands for.
            /// </summary>
            public List<EditTextAttachmentButtonContainer> EditTextAttachmentViews { get; set; }
            public TemplateControlDataListItem Data { get; set; }

            /// <summary>
            /// Starts both lists empty so callers can add to them without null checks.
            /// </summary>
            public GridListRowData()
            {
                Attachments = new List<Attachment>();
                EditTextAttachmentViews = new List<EditTextAttachmentButtonContainer>();
            }

            ~GridListRowData()
            {
            }
        }

        /// <summary>
        /// Links an attachments button in a grid cell to the edit text control whose name becomes
        /// the attachments screen's parent item.
        /// </summary>
        class EditTextAttachmentButtonContainer
        {
            public Button AttachmentsButton { get; set; }
            public TemplateEditText EditText { get; set; }
        }

        /// <summary>
        /// One total in the bottom bar for a single column, summed from that column's controls
        /// across built rows.
        /// </summary>
        class TotalContainer
        {
            public CColumnHeaderDisplayField DisplayField { get; set; }
            public TextView TextView { get; set; }
            /// <summary>
            /// Decides which rows are counted: ListGrid counts every row, other modes only rows
            /// marked DataChanged.
            /// </summary>
            public GridMode GridMode { get; set; }

            /// <summary>
            /// Filled by GetViews. A row's earlier entry is removed before its new one is added, so
            /// rebuilding a row does not count it twice.
            /// </summary>
            public List<TotalItemContainer> Controls { get; set; } = new List<TotalItemContainer>();

            public TotalContainer(GridMode gridMode)
            {
                GridMode = gridMode;
            }

            /// <summary>
            /// Parses each counted control's edit text as a float and skips text that does not
            /// parse. It then shows the description with the sum in red at two decimals; for
            /// example, counted texts 2, 3.5 and abc give 5.50.
            /// </summary>
            public void CalculateTotal()
            {
                var total = (float)0;
                float value;

                foreach (var item in Controls)
                {
                    // In CheckOffGrid and LookUpGrid a row the user has not changed adds nothing.
                    if (GridMode == GridMode.ListGrid || item.Row.DataChanged)
                    {
                        var view = item.Ctrl.GetInputView();

                        if (view is EditText && float.TryParse(((EditText)view).Text, out value))
                        {
                            total += value;
                        }
                    }
                }

                var beforeString = DisplayField.CDescription + " total: ";
                var afterString = total.ToString("0.00");
                var ssb = new SpannableStringBuilder(beforeString + afterString);
                // Only the number is coloured: the span starts after the label and ends at the end
                // of the text.
                ssb.SetSpan(new ForegroundColorSpan(Color.Red), beforeString.Length, (beforeString + afterString).Length, SpanTypes.ExclusiveExclusive);

                TextView.SetText(ssb, TextView.BufferType.Normal);
            }
        }

        /// <summary>
        /// Pairs a column control with its row's list item so CalculateTotal can check the row's
        /// DataChanged flag.
        /// </summary>
        class TotalItemContainer
        {
            public TemplateControl Ctrl { get; set; }
            public TemplateControlDataListItem Row { get; set; }
        }

        /// <summary>
        /// Setting IsJobDataLoaded makes OnCreate close the screen when app storage reports the job
        /// data as reset.
        /// </summary>
        public ConnectGridListView()
        {
            IsJobDataLoaded = true;
        }

        /// <summary>
        /// OnCreate
        /// </summary>
        /// <param name="savedInstanceState"></param>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The order of these steps matters. The intent supplies m_listViewTemplate, which the
            // grid mode, page size, page count and total bar all read. m_totals must exist before
            // rows are built, because GetViews looks totals up. Building rows is deferred to
            // InitialLoadDataNoArgs after a Pause so the progress display can show first.
            try
            {
                base.OnCreate(savedInstanceState);
                SetContentView(Resource.Layout.ConnectGridListView);
                m_tapDrawable = Resources.GetDrawable(Resource.Drawable.TourTap);

                // Without job data there is nothing to edit, so the screen finishes and returns
                // before any layout work.
                if (IsJobDataLoaded && AppStorage.GetAppStorageInstance().JobDataReset)
                {
                    Log.WriteLog("Exiting activity [" + ComponentName.ClassName + "] as cache has been reset and job data is not present", ELogType.Warning);
                    Finish();
                    return;
                }

                // Keeps the soft keyboard closed when the screen opens.
                Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);

                m_gridLayout = FindViewById<GridLayout>(Resource.Id.gridLayoutRows);

                //Load data from the inteneded which launched this activity
                LoadDataFromIntent();
                m_gridMode = m_listViewTemplate.GridMode;

                Processing.Setup(3);
                Processing.Update("Loading");

                //If the user has not specified the number of rows, make this number 50 by default
                m_noRowsPerPage = m_listViewTemplate.NoGridRowsToDisplay;
                // Example: a template value of 0 becomes 50 and 25 stays 25. -1 passes through
                // unchanged, so IsRowVisible shows every row.
                if (m_noRowsPerPage < 1 && m_noRowsPerPage != -1)
                {
                    m_noRowsPerPage = 50;
                }

                //Work out the number of pages required
                SetNoPages();

                //Set up the totals bar
                SetUpTotalBar();

                //Setup a 0.5 second delay to allow the screen to load and create the processing spinner
                var p = new Pause(500, InitialLoadDataNoArgs, this);
                p.PauseOnAnotherThread();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6485, "A problem occurred in ConnectGridListView.OnCreate", ex, 2);
            }
        }


        /// <summary>
        /// Rounds up so a partial last page counts: 23 items at 10 per page give ceil(2.3) = 3
        /// pages. With paging off the count is 0. It is called again when an item is added, so the
        /// count follows the list.
        /// </summary>
        void SetNoPages()
        {
            if (m_noRowsPerPage > 0)
            {
                m_noPages = (int)Math.Ceiling((float)m_listViewTemplate.DataListCollection.Count / (float)m_noRowsPerPage);
            }
            else
            {
                m_noPages = 0;
            }
        }

        /// <summary>
        /// Pause callbacks take no arguments, so the pending selection is read from the field and
        /// cleared first. This stops a later reload from selecting the same row again.
        /// </summary>
        void InitialLoadDataNoArgs()
        {
            var rowToSelect = m_rowToSelectAfterLoad;
            m_rowToSelectAfterLoad = null;
            InitialLoadData(rowToSelect);
        }

        /// <summary>
        /// Builds the current page, greys every row and refreshes totals. A row to select is found
        /// by its list item, enabled and saved at once, which marks it changed. Image views are
        /// sized 200 ms later so the new views have been laid out. The progress display is
        /// completed even when building fails.
        /// </summary>
        void InitialLoadData(TemplateControlDataListItem rowToSelect = null)
        {
            try
            {
                //Populate the grid with values
                PopulateData();

                //Disable all the controls in the grid
                DisableAllControls();

                CalculateTotals();

                if (rowToSelect != null)
                {
                    // Matching is by list item, so the null placeholders for off-page rows map to
                    // null and never match.
                    m_selectedRowIndex = m_rows.Select(r => r?.Data).ToList().IndexOf(rowToSelect);
                    EnableRow(m_selectedRowIndex);
                    SaveSelectedItem();
                }

                var hPause = new Pause(200, LayoutAllImageViews, this);
                hPause.PauseOnAnotherThread();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6511, "A problem occurred in ConnectGridListView.InitialLoadData", ex, 2);
            }
            finally
            {
                Processing.Complete();
            }
        }

        /// <summary>
        /// Runs after a delay, because both passes read measured view sizes, which Android reports
        /// as zero before layout.
        /// </summary>
        void LayoutAllImageViews()
        {
            try
            {
                LayoutBarcodeImageViews();
                LayoutComboBoxImageViews();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6994, "A problem occurred in ConnectGridListView.LayoutAllImageViews", ex, 2);
            }
        }

        /// <summary>
        /// Every barcode cell gives its input view the width of the first barcode cell, then the
        /// shared sizing pass runs. With no barcode cells nothing happens.
        /// </summary>
        void LayoutBarcodeImageViews()
        {
            if (m_editTextBarcodeLLayouts.Count > 0)
            {
                var width = m_editTextBarcodeLLayouts[0].Width;

                foreach (var row in m_editTextBarcodeLLayouts)
                {
                    // Child 1 of each composite is the input view and child 0 is its camera image.
                    row.GetChildAt(1).LayoutParameters = new LinearLayout.LayoutParams(width, ViewGroup.LayoutParams.WrapContent);

                }

                LayoutImageViews(m_editTextBarcodeLLayouts, Resource.Drawable.barcodeCameraImage);
            }
        }

        void LayoutComboBoxImageViews()
        {
            LayoutImageViews(m_comboBoxKeyboardLLayouts, Resource.Drawable.KeyboardIcon);
        }

        /// <summary>
        /// For each composite cell, sets the drawable, makes the image a square as tall as the
        /// input view, and stretches the input to the cell's height. Example: a 60 px cell with a
        /// 40 px input gets a 40 × 40 image and a 60 px tall input. The list is cleared afterwards,
        /// so cells built later are only sized by a later call.
        /// </summary>
        void LayoutImageViews(List<LinearLayout> parentLayouts, int drawableResource)
        {
            if (parentLayouts != null)
            {
                foreach (var row in parentLayouts)
                {
                    var rowHeight = row.Height;
                    var maxHeight = row.GetChildAt(1).Height;
                    var rowIV = (ImageView)row.GetChildAt(0);

                    rowIV.SetImageResource(drawableResource);
                    rowIV.LayoutParameters = new LinearLayout.LayoutParams(maxHeight, maxHeight);
                    row.GetChildAt(1).LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, rowHeight);
                }
                parentLayouts.Clear();
            }
        }

        /// <summary>
        /// OnCreateOptionsMenu
        /// </summary>
        /// <param name="menu"></param>
        /// <returns></returns>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                // The New item appears only when adding is allowed and the screen is editable;
                // OnMenuItemSelected matches it by this title.
                if (m_enableControls && m_enableAddItems)
                {
                    menu.Add("New").SetShowAsActionFlags(ShowAsAction.Always);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6486, "A problem occurred in ConnectGridListView.OnCreateOptionsMenu", ex, 2);
            }

            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// OnMenuItemSelected
        /// </summary>
        /// <param name="featureId"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            try
            {
                // Items are told apart by their title text, so this must stay equal to the title
                // added in OnCreateOptionsMenu.
                switch (item.TitleFormatted.ToString())
                {
                    case "New":
                        AddNewItem();
                        break;
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6487, "A problem occurred in ConnectGridListView.OnMenuItemSelected", ex, 2);
            }

            return base.OnMenuItemSelected(featureId, item);
        }

        /// <summary>
        /// Processes when a user adds a new item to the grid
        /// </summary>
        void AddNewItem()
        {
            // The row being edited is saved first, because AddNewItemProcess moves the selection
            // to the new row and a later save would miss these edits. Progress is then shown and
            // the work runs after a 500 ms Pause.
            SaveSelectedItem();
            Processing.Setup(3);
            Processing.Update("Adding row");

            var p = new Pause(500, AddNewItemProcess, this);
            p.PauseOnAnotherThread();                       
        }

        /// <summary>
        /// Creates a list item from a fresh child form of the launch template and shows it as the
        /// selected row. The child form's results and validation go to
        /// ProcessChildTemplateResult.AddItem, and handheld-created jobs are saved at once. When
        /// the user is past page 0, page 0 is reloaded and selects the row; otherwise the row is
        /// inserted at the top of the grid and enabled in place.
        /// </summary>
        void AddNewItemProcess()
        {
            // Set when GoToPage takes over. Its reload completes the progress display itself, so
            // this method must not complete it early.
            var bypassFinallyClause = false;

            try
            {
                //Disable the selected row
                if (m_selectedRowIndex != -1 && m_selectedRowIndex < m_rows.Count)
                {
                    DisableRow(m_rows[m_selectedRowIndex]);
                }

                //Retrieve the template's XML.  This means that any changes in the launch template, such as 
                //changes in styles will be reflected.
                var templateXML = TemplateList.GetTemplateXMLFromDatabase(m_listViewTemplate.LaunchTemplate);

                //Start up the child template
                var parentTForm = GetParentTemplateForm();
                // The child form is bound to the parent job form. GetLinearLayout builds its views
                // before results are read, as GetTemplateForm does for existing rows.
                var childTForm = new TemplateForm(null, true, parentTForm);
                childTForm.LoadXml(templateXML, this, true, true);
                childTForm.GetLinearLayout();

                //Get the results from the child template
                var results = childTForm.GetResults();

                //Create a new data list
                var processor = new ProcessChildTemplateResult();
                processor.ListViewTemplate = m_listViewTemplate;//Pass the template to the processor so the data gets saved to the correct list in the parent form

                var job = GetJob();
                var validationResult = childTForm.ValidateForm(job);
                // AddItem receives the target list, the child results and whether the form
                // validated. The returned item is what the new grid row and later saves refer to.
                var newDataItem = processor.AddItem(m_listViewTemplate.DataListCollection, results, validationResult.Validated, true);

                // Saved here only for handheld-created jobs, the opposite condition to the one in
                // SaveJob.
                if (job.IsHandHeldCreated)
                {
                    JobList.SaveXMLToDatabase(job.JobID, job.WriteToXML());
                }

                //Check to see if the user needs to page to see the new row
                if (IsChangeOfPageRequiredForNewItem())
                {
                    //If this is the case, take the user to the start of the new page and flag that the new row needs selecting
                    m_currentPageIndex = 0;
                    bypassFinallyClause = true;
                    // Reloads page 0 asynchronously. The reload selects the new row once it has
                    // been built.
                    m_rowToSelectAfterLoad = newDataItem;
                    GoToPage();
                    //Activity setup will handle selecting the new row
                }
                else
                {
                    //If this is not the case, add a new row and select it.
                    AddRow(newDataItem, templateXML, 0);
                    // Greys every row, including the new one, so that only the row enabled below
                    // is editable.
                    DisableAllControls();

                    if (m_gridMode == GridMode.LookUpGrid)
                    {
                        //The row is at the start of the list
                        m_selectedRowIndex = 0;
                    }
                    else
                    {
                        m_selectedRowIndex = m_listViewTemplate.DataListCollection.IndexOf(newDataItem);
                    }

                    // Enables the newly selected row.
                    EnableRow(m_selectedRowIndex);
                    // Scrolls back to the top, where the new row was inserted.
                    m_gridLayout.ScrollTo(0, 0);

                    // The new row's combo box cells are sized at 200 ms and its barcode cells at
                    // 400 ms, after they have been laid out.
                    var lPause = new Pause(200, LayoutComboBoxImageViews, this);
                    lPause.PauseOnAnotherThread();
                    var iPause = new Pause(400, LayoutBarcodeImageViews, this);
                    iPause.PauseOnAnotherThread();
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6510, "A problem occurred in ConnectGridListView.AddNewItemProcess", ex, 2);
            }
            finally
            {
                if(!bypassFinallyClause)
                Processing.Complete();
            }
        }

        void EnableSelectedRow()
        {
            try
            {
                EnableRow(m_selectedRowIndex);
            }
            catch(Exception ex)
            {
                AlertHandler.SendAlert(6914, "A problem occurred in ConnectGridListView.EnableSelectedRow", ex, 2);
            }
        }


        /// <summary>
        /// Also recalculates the page count for the new item: at 50 rows per page, 50 items make 1
        /// page and the 51st makes 2.
        /// </summary>
        bool IsChangeOfPageRequiredForNewItem()
        {
            SetNoPages();//This will recalculate the number of pages

            //If m_currentPageIndex is not 0, it CAN be assumed that the user will need to page to see the new item
            if (m_currentPageIndex != 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Looks the job up by m_jobId on each call rather than keeping a reference to it.
        /// </summary>
        Job GetJob()
        {
            return TemplateForms.JobTemplateForm.DataList.GetDataForGivenJob(m_jobId).LoadedJob;
        }

        /// <summary>
        /// Parent job form, used as the parent of every row's child form.
        /// </summary>
        TemplateForm GetParentTemplateForm()
        {
            return TemplateForms.JobTemplateForm.DataList.GetDataForGivenJob(m_jobId).TemplateForm;
        }

        /// <summary>
        /// Resets every select button's colour and greys every built row. Callers follow it with
        /// EnableRow to leave one row editable.
        /// </summary>
        void DisableAllControls()
        {
            ResetSelectButtonsBackgrounds();

            foreach (var rowData in m_rows)
            {
                DisableRow(rowData);
            }
        }

        /// <summary>
        /// The select button is the first child of each grid row. With 3 visible columns (4
        /// children per row), row i's button is child 4 × (i + 1), so rows 0 and 1 use children 4
        /// and 8. GetChildAt returns null past the last child, and the check skips it.
        /// </summary>
        void ResetSelectButtonsBackgrounds()
        {
            var numColsPerRow = m_visibleCtrls.Count + 1;
            int index;
            Android.Views.View selectButton;
            var def = Color.ParseColor("#ABABAB");

            for (int i = 0; i < m_rows.Count; i++)
            {
                index = numColsPerRow * (i + 1);
                selectButton = m_gridLayout.GetChildAt(index);
                if (selectButton != null)
                {
                    selectButton.SetBackgroundColor(def);
                }
            }
        }
        /// <summary>
        /// Validates the row's form and disables each input view, including the keyboard image of
        /// enter-value combo boxes. Invalid views are marked IndianRed and valid ones grey. In
        /// CheckOffGrid, a row the user has not ticked keeps even its invalid views grey. Null
        /// placeholders are ignored.
        /// </summary>
        void DisableRow(GridListRowData rowData)
        {
            if (rowData != null)
            {
                var job = GetJob();
                var validationResult = rowData.Form.ValidateForm(job);

                foreach (var ctrl in rowData.Form.GetAllTemplateControls())
                {
                    if (ctrl is TemplateComboBox)
                    {
                        var comboBox = (TemplateComboBox)ctrl;
                        if (comboBox.EnterValue)
                        {
                            comboBox.KeyboardImageView.Enabled = false;
                        }
                    }

                    var inputView = ctrl.GetInputView();
                    if (inputView != null)
                    {
                        inputView.Enabled = false;

                        //Colour the view if it is invalid.
                        if (validationResult.InvalidViews.Contains(inputView))
                        {
                            if (m_gridMode == GridMode.CheckOffGrid && !rowData.Data.DataChanged)
                            {
                                inputView.SetBackgroundColor(Color.Gray);
                            }
                            else
                            {
                                inputView.SetBackgroundColor(Color.IndianRed);
                            }
                        }
                        else
                        {
                            inputView.SetBackgroundColor(Color.Gray);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes one row's children from the grid; rowIndex is an m_rows index. Example with 3
        /// visible columns (4 children per row) on page 0: rowIndex 2 becomes 3 after skipping the
        /// header, so children 12 to 15 are removed. Removal runs backwards so that each removal
        /// does not shift the positions still to be removed.
        /// </summary>
        void RemoveRow(int rowIndex)
        {
            int numColsPerRow = m_visibleCtrls.Count + 1;
            rowIndex++;
            // Rows on earlier pages are held in m_rows but not in the grid.
            rowIndex -= m_currentPageIndex * m_noRowsPerPage;
            int startIndex = numColsPerRow * rowIndex;
            int endIndex = startIndex + numColsPerRow - 1;

            for (int i = endIndex; i >= startIndex; i--)
            {
                m_gridLayout.RemoveViewAt(i);
            }
        }

        /// <summary>
        /// Makes one m_rows row editable and shows its validation state. Selecting a row marks its
        /// list item changed. Grid positions are offset by the earlier pages' rows, which m_rows
        /// holds as nulls. Example: with 4 children per row, 10 rows per page and page 1, row 12
        /// maps to children 52 − 40 = 12 to 15, the third row under the header.
        /// </summary>
        void EnableRow(int rowIndex)
        {
            var job = GetJob();
            m_rows[rowIndex].Data.DataChanged = true;

            var validationResult = m_rows[rowIndex].Form.ValidateForm(job);

            //This is how many views are in a row, and is equal to the amount of controls * 1 for the checkbox
            int numColsPerRow = m_visibleCtrls.Count + 1;

            rowIndex++;

            //The total number of indexes the grid currently holds in it.  We need to know this so we can work out the index
            //of the row that needs to be modified
            int numTotalIndexes = m_currentPageIndex * m_noRowsPerPage * numColsPerRow;

            //This is where the row begins in the xml list of views
            int startIndex = numColsPerRow * rowIndex;

            //This is where the row ends in the xml list of views
            int endIndex = startIndex + numColsPerRow;

            //startIndex and endIndex need to be offset by numTotalIndexes
            startIndex = startIndex - numTotalIndexes;
            endIndex = endIndex - numTotalIndexes;

            View gView;

            for (int i = startIndex; i < endIndex; i++)
            {
                // The select button is recognised by the S tag from AddSelectButton. It is
                // highlighted, and ticked in CheckOffGrid, rather than enabled as an input.
                gView = m_gridLayout.GetChildAt(i);

                //If the view is the SELECT button
                if (gView is Button && gView.Tag != null && gView.Tag.ToString() == "S")
                {
                    //Add a tick
                    if (m_gridMode == GridMode.CheckOffGrid)
                    {
                        ((Button)gView).Text = "√";
                    }
                    gView.SetBackgroundColor(Color.LightGreen);
                }
                else
                {
                    gView.Enabled = true;

                    // Plain buttons, such as attachment buttons, are only enabled. CheckBox is
                    // excluded by IsViewAButton, so it still gets validation colours.
                    if (!IsViewAButton(gView))
                    {
                        // Composite cells hold an image or button at child 0 and the input at
                        // child 1, as built by GetComboBoxView, GetInlineNoControl and
                        // GetBarcodeEditText.
                        if (gView is LinearLayout)
                        {
                            var inputView = ((LinearLayout)gView).GetChildAt(1);
                            var barcodeCameraImageView = ((LinearLayout)gView).GetChildAt(0);
                            inputView.Enabled = true;
                            barcodeCameraImageView.Enabled = true;
                            // Edit texts get a border, red when invalid; other inputs get a red or
                            // white background.
                            if (inputView is EditText)
                            {
                                if (validationResult.InvalidViews.Contains(inputView))
                                {
                                    ViewSupport.AddBorderToView(inputView, Color.Red, this);
                                }
                                else
                                {
                                    ViewSupport.AddBorderToView(inputView, this);
                                }
                            }
                            else
                            {
                                if (validationResult.InvalidViews.Contains(inputView))
                                {
                                    inputView.SetBackgroundColor(Color.Red);
                                }
                                else
                                {
                                    inputView.SetBackgroundColor(Color.White);
                                }
                            }
                        }
                        else
                        {
                            if (validationResult.InvalidViews.Contains(gView))
                            {
                                gView.SetBackgroundColor(Color.Red);
                            }
                            else
                            {
                                gView.SetBackgroundColor(Color.White);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// In Android, CheckBox is a subclass of Button, so it is checked first in order to be
        /// treated as an input.
        /// </summary>
        bool IsViewAButton(View view)
        {
            if (view is CheckBox)
            {
                return false;
            }

            return view is Button;
        }

        /// <summary>
        /// Loads the data which was sent via the intent
        /// </summary>
        void LoadDataFromIntent()
        {
            // Reads the launch settings from the intent, then finds the list-view control by name
            // in the parent job form of m_jobId.
            m_jobId = Intent.GetIntExtra("jobid", 0);
            m_parentTemplateName = Intent.GetStringExtra("parenttemplate");
            // enablecontrols arrives as text, which is how OpenAttachmentsListView also sends it;
            // bool.Parse accepts values such as True or false.
            m_enableControls = bool.Parse(Intent.GetStringExtra("enablecontrols"));
            m_enableAttachments = Intent.GetBooleanExtra("enableattachments", false);

            var listViewComponentName = Intent.GetStringExtra("listViewName");

            Title = Intent.GetStringExtra("listViewTitle");
            m_enableAddItems = Intent.GetBooleanExtra("addbutton", false);
            m_enableDeleteItems = Intent.GetBooleanExtra("deletebutton", false);
            m_enableEditItems = Intent.GetBooleanExtra("editbutton", false);
            m_enableSwapItems = Intent.GetBooleanExtra("swapbutton", false);
            var templateControl = TemplateForms.JobTemplateForm.DataList.GetDataForGivenJob(m_jobId).TemplateForm.FindTemplateControlOfGivenName(listViewComponentName);

            if (templateControl != null && templateControl is TemplateListView)
            {
                m_listViewTemplate = (TemplateListView)templateControl;

                // A list with processing flow links is shown read-only.
                if (m_listViewTemplate.ProcessingFlowLinkData != null && m_listViewTemplate.ProcessingFlowLinkData.Items.Count > 0)
                {
                    m_enableControls = false;
                }
            }
        }

        /// <summary>
        /// Refreshes every entry in the total bar. It is called after loads and after each edit or
        /// quantity change that can alter a number.
        /// </summary>
        void CalculateTotals()
        {
            foreach (var total in m_totals)
            {
                total.CalculateTotal();
            }
        }

        #region pagination

        /// <summary>
        /// Hooks up the previous and next arrows and shows the first page label; it is only called
        /// when paging is on.
        /// </summary>
        void InitialisePaginationControls()
        {
            m_pageTextView = FindViewById<TextView>(Resource.Id.prevPageTextView);

            FindViewById<ImageView>(Resource.Id.prevPageImageView).Click += prevPageClick;
            FindViewById<ImageView>(Resource.Id.nextPageImageView).Click += nextPageClick;

            SetPageText();
        }

        /// <summary>
        /// Keeps the header row, which is the first ColumnCount children, and removes all other
        /// children from the end. It then rebuilds the page m_currentPageIndex points at after a
        /// 500 ms Pause, and that reload also selects any row left in m_rowToSelectAfterLoad.
        /// </summary>
        void GoToPage()
        {
            //Change the page text
            SetPageText();

            //Remove all the rows from the grid
            for (int i = m_gridLayout.ChildCount - 1; i >= m_gridLayout.ColumnCount; i--)
            {
                m_gridLayout.RemoveViewAt(i);
            }

            //Populate the new page with data
            Processing.Setup(3);
            Processing.Update("Loading");

            var p = new Pause(500, InitialLoadDataNoArgs, this);
            p.PauseOnAnotherThread();
        }

        void prevPageClick(object sender, EventArgs e)
        {
            try
            {
                if (m_currentPageIndex > 0)
                {
                    // The row being edited is saved before leaving the page, since its views are
                    // discarded.
                    SaveSelectedItem();
                    m_currentPageIndex--;
                    GoToPage();
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6913, "A problem occurred in ConnectGridListView.prevPageClick", ex, 2);
            }
        }

        void nextPageClick(object sender, EventArgs e)
        {
            try
            {
                // Stops at the last page: with 3 pages the index goes no further than 2.
                if (m_currentPageIndex != m_noPages - 1)
                {
                    SaveSelectedItem();
                    m_currentPageIndex++;
                    GoToPage();
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6912, "A problem occurred in ConnectGridListView.nextPageClick", ex, 2);
            }
        }

        /// <summary>
        /// When there are no pages, as with paging off or an empty list, the label reads Page 1 of
        /// 1.
        /// </summary>
        void SetPageText()
        {
            int noPages = m_noPages;
            if (noPages == 0)
            {
                noPages += 1;
            }

            m_pageTextView.Text = "Page " + (m_currentPageIndex + 1) + " of " + noPages;
        }

        #endregion

        /// <summary>
        /// Builds the bottom bar: the pagination controls and one label for each column with totals
        /// enabled. The checks use the template's own row setting, so a value of 0, which OnCreate
        /// turns into 50 rows per page, still shows pagination.
        /// </summary>
        void SetUpTotalBar()
        {
            //Set up the totals
            m_totals = new List<TotalContainer>();
            var displayFieldsWithTotalsEnabled = m_listViewTemplate.DisplayFields.Where(d => d.CGridViewShowTotal).ToList();
            var bottomLLayout = FindViewById<LinearLayout>(Resource.Id.totalLLayout);

            //If no rows are to be displayed and 'show total' has not been enabled for any columns, hide the total bar
            if (m_listViewTemplate.NoGridRowsToDisplay == -1 && displayFieldsWithTotalsEnabled.Count == 0)
            {
                // Nothing to show: no paging and no totals.
                bottomLLayout.Visibility = ViewStates.Gone;
            }
            else
            {
                //If no rows have been enabled, remove the pagination section
                if (m_listViewTemplate.NoGridRowsToDisplay == -1)
                {
                    FindViewById<RelativeLayout>(Resource.Id.paginationRLayout).Visibility = ViewStates.Gone;
                }
                else
                {
                    InitialisePaginationControls();
                }
            }

            LinearLayout.LayoutParams m;
            TextView t;

            //Add in the total fields
            foreach (var field in displayFieldsWithTotalsEnabled)
            {
                // The label starts with the description only; CalculateTotal later rewrites it
                // with the sum.
                t = new TextView(this);
                m = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                m.SetMargins(0, 0, 20, 0);
                t.LayoutParameters = m;
                t.SetTextColor(Color.Black);
                t.Text = field.CDescription + " total: ";
                bottomLLayout.AddView(t);

                m_totals.Add(new TotalContainer(m_gridMode) { DisplayField = field, TextView = t });
            }
        }

        /// <summary>
        /// Builds the header only when the grid does not hold exactly one header row of children.
        /// After GoToPage trims the grid back to its header, the existing header is reused.
        /// </summary>
        void PopulateData()
        {
            var templateXML = TemplateList.GetTemplateXMLFromDatabase(m_listViewTemplate.LaunchTemplate);

            if (m_gridLayout.ChildCount != m_gridLayout.ColumnCount)
            {
                SetHeaderRow(templateXML);
            }

            PopulatePage(m_currentPageIndex);
        }

        /// <summary>
        /// Rebuilds m_rows from scratch in list order. Items on other pages get a null placeholder,
        /// so m_rows indexes match list positions. In LookUpGrid, only items marked changed are
        /// built.
        /// </summary>
        void PopulatePage(int pageIndex, XmlDocument xDoc = null)
        {
            if (xDoc == null) { xDoc = TemplateList.GetTemplateXMLFromDatabase(m_listViewTemplate.LaunchTemplate); }

            m_rows = new List<GridListRowData>();

            for (int i = 0; i < m_listViewTemplate.DataListCollection.Count; i++)
            {
                TemplateControlDataListItem data;

                if (IsRowVisible(i))
                {
                    data = m_listViewTemplate.DataListCollection[i];

                    if (m_gridMode != GridMode.LookUpGrid || data.DataChanged)
                    {
                        AddRow(data, xDoc);
                    }
                }
                else
                {
                    m_rows.Add(null);
                }
            }
        }

        /// <summary>
        /// Example with 10 rows per page on page 2: list positions 20 to 29 are visible. A value of
        /// -1 rows per page makes every row visible.
        /// </summary>
        bool IsRowVisible(int rowIndex)
        {
            int rowsPerPage = m_noRowsPerPage;

            if (rowsPerPage == -1)
            {
                return true;
            }

            int pageStart = m_currentPageIndex * rowsPerPage;
            int pageEnd = pageStart + rowsPerPage;

            if (rowIndex >= pageStart && rowIndex < pageEnd)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds a row for one list item: a child form filled from the item, its views gathered
        /// per column, then added to the grid with a select button. Index 0 inserts the row at the
        /// top of both m_rows and the grid; any other value appends it.
        /// </summary>
        void AddRow(TemplateControlDataListItem dataList, XmlDocument xDoc, int index = -1)
        {
            var addAtBeginning = index == 0;

            var dataContainer = new GridListRowData();

            if (!addAtBeginning)
            {
                m_rows.Add(dataContainer);
            }
            else
            {
                m_rows.Insert(0, dataContainer);
            }

            dataContainer.Data = dataList;

            GetTemplateForm(dataContainer, xDoc, dataList);

            var views = GetViews(dataContainer);

            // Rows already changed in CheckOffGrid are shown with a tick.
            var enableTick = dataList.DataChanged && m_gridMode == GridMode.CheckOffGrid;

            AddViewsToGrid(views, addAtBeginning, dataContainer, enableTick);
        }

        /// <summary>
        /// When inserting at the top, children go in after the header. With 3 visible columns the
        /// header fills children 0 to 3, the select button goes to 4 and the row's views to 5, 6
        /// and 7. Appending uses -1, which means AddView without a position.
        /// </summary>
        void AddViewsToGrid(List<Android.Views.View> views, bool addAtBeginning, GridListRowData dataContainer, bool addTick)
        {
            Android.Views.View v;
            int idx = m_visibleCtrls.Count + 1; //+1 because of the tap button

            if (!addAtBeginning)
            {
                idx = -1;
            }

            dataContainer.SelectButton = AddSelectButton(addTick, idx);

            if (addAtBeginning)
            {
                idx++;
            }

            for (int i = 0; i < views.Count; i++)
            {
                v = views[i];

                // A column with no view still gets a blank cell, so later columns stay aligned.
                if (v == null)
                {
                    AddBlankControl(idx);
                }
                else
                {
                    GridLayout.LayoutParams p = new GridLayout.LayoutParams();
                    p.SetMargins(1, 1, 1, 1);
                    p.SetGravity(GravityFlags.Fill);
                    v.LayoutParameters = p;

                    // Buttons keep their own look; every other view gets a white cell.
                    if (!(v is Button))
                    {
                        v.SetBackgroundColor(Color.White);
                    }

                    // Check boxes show no label text in the grid; the column header carries the
                    // name.
                    if (v is CheckBox)
                    {
                        ((CheckBox)v).Text = "";
                    }

                    // An Android view can have only one parent, so it is taken out of the form's
                    // layout before it is added to the grid.
                    RemoveViewsParent(v);

                    if (idx == -1)
                    {
                        m_gridLayout.AddView(v);
                    }
                    else
                    {
                        m_gridLayout.AddView(v, idx);
                    }
                }

                if (addAtBeginning)
                {
                    idx++;
                }
            }
        }

        /// <summary>
        /// Produces one view per visible column, in column order, from the row's own form controls
        /// matched by name. It also registers each totalled column's control for this row. The view
        /// built depends on the column's control: an attachments button, an edit text variant, a
        /// combo box with keyboard, or the plain input view.
        /// </summary>
        List<Android.Views.View> GetViews(GridListRowData dataContainer)
        {
            var allControls = dataContainer.Form.GetAllTemplateControls();
            var views = new List<Android.Views.View>();

            foreach (var visibleCtrl in m_visibleCtrls)
            {
                var total = m_totals.SingleOrDefault(t => t.DisplayField.CName == visibleCtrl.Name);

                if (total != null)
                {
                    // Drops any earlier entry for this list item, so a rebuilt row is counted
                    // once.
                    total.Controls.RemoveAll(c => c.Row == dataContainer.Data);
                    total.Controls.Add(new TotalItemContainer()
                    {
                        Ctrl = allControls.Single(c => c.Name == visibleCtrl.Name),
                        Row = dataContainer.Data
                    });
                }

                if (visibleCtrl is TemplateAttachmentsListView)
                {
                    var attachmentsView = GetAttachmentsView(dataContainer.Attachments, "attachmentsButton");
                    views.Add(attachmentsView);
                    dataContainer.AttachmentsButton = attachmentsView;
                }
                else if (visibleCtrl is TemplateEditText)
                {
                    GetEditTextView((TemplateEditText)visibleCtrl, dataContainer, views, allControls);
                }
                else if (visibleCtrl is TemplateComboBox)
                {
                    GetComboBoxView((TemplateComboBox)visibleCtrl, views, allControls);
                }
                else
                {
                    GetStandardInputViews(allControls, views, visibleCtrl.Name);
                }
            }

            return views;
        }

        /// <summary>
        /// Enter-value combo boxes become a composite of a keyboard image and the spinner. The
        /// image starts at 5 × 5 px and is sized later by LayoutComboBoxImageViews. Its Tag holds
        /// the control name, which ComboBoxKeyboardImageViewClicked looks up in the selected row.
        /// Other combo boxes use the plain input view.
        /// </summary>
        void GetComboBoxView(TemplateComboBox comboBox, List<View> views, List<TemplateControl> allControls)
        {
            if (comboBox.EnterValue)
            {
                // Switches from the header template's control to this row's control of the same
                // name, so the views belong to the row.
                var ctrl = allControls.Single(c => c.Name == comboBox.Name);
                comboBox = (TemplateComboBox)ctrl;
                var ll = new LinearLayout(this);
                ll.Orientation = Orientation.Horizontal;

                var inputView = comboBox.GetInputView();
                var p = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                inputView.LayoutParameters = p;
                RemoveViewsParent(inputView);

                var barcodeCameraImageView = comboBox.KeyboardImageView;
                p = new LinearLayout.LayoutParams(5, 5);

                barcodeCameraImageView.LayoutParameters = p;
                barcodeCameraImageView.Tag = comboBox.Name;
                barcodeCameraImageView.Click += ComboBoxKeyboardImageViewClicked;
                RemoveViewsParent(barcodeCameraImageView);

                ll.AddView(barcodeCameraImageView);
                ll.AddView(inputView);

                m_comboBoxKeyboardLLayouts.Add(ll);
                views.Add(ll);
            }
            else
            {
                GetStandardInputViews(allControls, views, comboBox.Name);
            }
        }

        /// <summary>
        /// Picks the cell for an edit text column in this order: camera-enabled fields become an
        /// attachments button, and editable number or character fields get minus and plus buttons.
        /// Barcode fields then get a camera image, and the rest use the plain input.
        /// </summary>
        void GetEditTextView(TemplateEditText editText, GridListRowData dataContainer, List<View> views, List<TemplateControl> allControls)
        {
            if (editText.AllowCamera)
            {
                var attachmentsView = GetAttachmentsView(dataContainer.Attachments, editText.Name);
                views.Add(attachmentsView);
                dataContainer.EditTextAttachmentViews.Add(new EditTextAttachmentButtonContainer() { AttachmentsButton = attachmentsView, EditText = editText });
            }
            else if ((editText.ValueType == EValueType.Double || editText.ValueType == EValueType.Integer || editText.ValueType == EValueType.Character)
                && editText.HandHeldEditMode != Connect.JobLibrary.JobData.EHandHeldEditMode.NoEdit)
            {
                LinearLayout ll = GetInlineNoControl(editText, allControls);

                views.Add(ll);
            }
            else if (editText.AllowBarcode)
            {
                GetBarcodeEditText(views, allControls, editText.Name);
            }
            else
            {
                GetStandardInputViews(allControls, views, editText.Name);
            }
        }

        /// <summary>
        /// Builds a horizontal cell: a 35 sp minus button, the row's 75 sp wide input with a
        /// border, and a 35 sp plus button. The input must stay at child 1, because
        /// IsQtyClickButtonActive and EnableRow read it there.
        /// </summary>
        LinearLayout GetInlineNoControl(TemplateEditText editText, List<TemplateControl> allControls)
        {
            LinearLayout ll = new LinearLayout(this);
            ll.Orientation = Orientation.Horizontal;

            Button b = new Button(this);
            b.Text = "-";
            b.LayoutParameters = new LinearLayout.LayoutParams((int)SPToPixels.ConvertSPToPixels(this, 35), ViewGroup.LayoutParams.WrapContent);
            b.Click += minusBtnClicked;
            ll.AddView(b);
            
            var inputView = allControls.Single(c => c.Name == editText.Name).GetInputView();
            if (inputView.Parent != null && inputView.Parent is LinearLayout)
            {
                ((LinearLayout)inputView.Parent).RemoveView(inputView);
            }
            
            ViewSupport.AddBorderToView(inputView, this);
            ll.AddView(inputView);
            inputView.LayoutParameters = new LinearLayout.LayoutParams((int)SPToPixels.ConvertSPToPixels(this, 75), ViewGroup.LayoutParams.WrapContent);

            b = new Button(this);
            b.Text = "+";
            b.LayoutParameters = new LinearLayout.LayoutParams((int)SPToPixels.ConvertSPToPixels(this, 35), ViewGroup.LayoutParams.WrapContent);
            b.Click += plusBtnClicked;
            ll.AddView(b);

            return ll;
        }

        void minusBtnClicked(object sender, EventArgs e)
        {
            TemplateEditText ctrl;

            // Only acts when the button belongs to the selected row.
            if (IsQtyClickButtonActive(sender, out ctrl))
            {
                AlterEditTextQty(-1, ctrl);
            }
        }

        void plusBtnClicked(object sender, EventArgs e)
        {
            TemplateEditText ctrl;

            if (IsQtyClickButtonActive(sender, out ctrl))
            {
                AlterEditTextQty(1, ctrl);
            }
        }

        /// <summary>
        /// Adds amount to the number in the field, treating empty text as 0, and refuses text that
        /// does not parse. Double fields show two decimals, so 2.5 plus 1 gives 3.50. Other types
        /// show the float's plain text, so 4 minus 1 gives 3.
        /// </summary>
        void AlterEditTextQty(int amount, TemplateEditText ctrl)
        {
            var inputView = (EditText)ctrl.GetInputView();
            var val = inputView.Text;

            float fval;

            if (val == null || val == "")
            {
                fval = 0;
            }
            else if (!float.TryParse(val, out fval))
            {
                Toast.MakeText(this, "The text must be a valid number", ToastLength.Short).Show();
                return;
            }
            fval += amount;
            inputView.Text = ctrl.ValueType == EValueType.Double ? fval.ToString("0.00") : fval.ToString();

            CalculateTotals();
        }

        /// <summary>
        /// Finds which built row owns the input next to the pressed button by comparing it with
        /// each row form's input views. The button counts as active only for the selected row, and
        /// ctrl is then that row's edit text control. A button on any other row leaves ctrl null.
        /// </summary>
        bool IsQtyClickButtonActive(object sender, out TemplateEditText ctrl)
        {
            ctrl = null;

            bool isActive = false;

            if (m_selectedRowIndex != -1 && m_selectedRowIndex < m_rows.Count)
            {
                // The pressed button's parent is the inline cell, whose child 1 is the input.
                var editText = (EditText)((LinearLayout)((Button)sender).Parent).GetChildAt(1);
                GridListRowData rc;
                List<TemplateControl> allControls;
                List<View> allViews;

                for (int i = 0; i < m_rows.Count; i++)
                {
                    rc = m_rows[i];

                    if (rc != null)
                    {
                        allControls = rc.Form.GetAllTemplateControls();
                        allViews = allControls.Select(v => v.GetInputView()).ToList();

                        if (allViews.Contains(editText))
                        {
                            if (i == m_selectedRowIndex)
                            {
                                isActive = true;
                                var vIndex = allViews.IndexOf(editText);
                                ctrl = (TemplateEditText)allControls[vIndex];
                            }
                            break;
                        }
                    }
                }
            }

            return isActive;
        }

        /// <summary>
        /// Builds a camera image and input composite from this row's barcode edit text and queues
        /// it for LayoutBarcodeImageViews. The click handler reads the image's tag keyed by
        /// TemplateEditText.EDIT_TEXT_BARCODE_TAG, which is separate from the plain Tag set here.
        /// </summary>
        void GetBarcodeEditText(List<Android.Views.View> views, List<TemplateControl> allControls, string ctrlName)
        {
            var ctrl = (TemplateEditText)allControls.Single(c => c.Name == ctrlName);

            var ll = new LinearLayout(this);
            ll.Orientation = Orientation.Horizontal;

            var inputView = ctrl.GetInputView();
            var p = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            inputView.LayoutParameters = p;
            RemoveViewsParent(inputView);

            var barcodeCameraImageView = ctrl.BarcodeCameraImageView;
            barcodeCameraImageView.Tag = ctrl.Name;
            barcodeCameraImageView.Click += EditTextBarcodeImageViewClicked;
            RemoveViewsParent(barcodeCameraImageView);

            ll.AddView(barcodeCameraImageView);
            ll.AddView(inputView);

            m_editTextBarcodeLLayouts.Add(ll);
            views.Add(ll);
        }

        /// <summary>
        /// Creates the row's child form from the launch template with the parent job form and
        /// writes each detail field of the list item into it. It loads attachments from a field
        /// named attachments in any letter case. The form's views are then built, the item's Valid
        /// flag is set from validation, and input handlers are attached.
        /// </summary>
        void GetTemplateForm(GridListRowData dataContainer, XmlDocument xDoc, TemplateControlDataListItem dataList)
        {
            //Set up the template form to contain the results
            var tForm = new TemplateForm(null, true, GetParentTemplateForm());
            tForm.LoadXml(xDoc, this, true, true);
            dataContainer.Form = tForm;

            //Populate the template form with the data
            List<Attachment> attachments = null;

            foreach (var field in dataList.Detail)
            {
                tForm.SetControlValueFromText(field.Name, field.Value, false, m_jobId);

                if (field.Name.ToLower() == "attachments")
                {
                    attachments = LoadAttachments(field);
                }
            }

            // Rows without an attachments field get an empty list, so later code can add to it.
            if (attachments == null)
            {
                attachments = new List<Attachment>();
            }
            dataContainer.Attachments = attachments;

            tForm.GetLinearLayout();
            var validationResult = tForm.ValidateForm(GetJob());
            dataList.Valid = validationResult.Validated;

            AssignEventHandlers(tForm);
        }

        /// <summary>
        /// Opens the barcode camera for the selected row; nothing happens without camera permission
        /// or a selection. The control name is kept in m_barcodeReturnEditTextGUID so
        /// OnActivityResult can write the scan into that row. The parent form's control supplies
        /// the accepted barcode formats, which are empty when it is not found.
        /// </summary>
        void EditTextBarcodeImageViewClicked(object sender, EventArgs e)
        {
            if (PermissionManager.CheckPermission(this, Android.Manifest.Permission.Camera, 1) && sender is ImageView && m_selectedRowIndex > -1 && m_selectedRowIndex < m_rows.Count)
            {
                var clickedImageView = (ImageView)sender;

                m_barcodeReturnEditTextGUID = (clickedImageView.GetTag(TemplateEditText.EDIT_TEXT_BARCODE_TAG)).ToString();
                var templateComponent = TemplateForms.JobTemplateForm.DataList.GetDataForGivenJob(m_jobId).TemplateForm.FindTemplateControlOfGivenName(m_barcodeReturnEditTextGUID);

                var barcodeFormats = "";
                if (templateComponent != null && templateComponent is TemplateEditText)
                {
                    barcodeFormats = ((TemplateEditText)templateComponent).BarcodeFormats;
                }
                var intent = new Intent();
                intent.SetClass(this, typeof(CameraBarcodeActivity));
                var bundle = new Bundle();

                bundle.PutInt("jobid", -1);
                bundle.PutBoolean("barcodemode", true);
                bundle.PutString("barcodeformats", barcodeFormats);

                intent.PutExtras(bundle);
                StartActivityForResult(intent, (int)Request.Barcode);
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Only successful results of the barcode request are used; all others are ignored.
            if (resultCode == Result.Ok && requestCode == (int)Request.Barcode)
            {
                ProcessBarcodeResult(data);
            }
        }

        /// <summary>
        /// Writes the scanned text into the matching edit text of the selected row. It then clears
        /// the pending name and re-enables the row, so its validation colours reflect the new
        /// value.
        /// </summary>
        void ProcessBarcodeResult(Intent data)
        {
            var barcode = data.GetStringExtra("barcode");

            if (m_barcodeReturnEditTextGUID != null && m_selectedRowIndex > -1 && m_selectedRowIndex < m_rows.Count)
            {
                var selectedRowTemplateForm = m_rows[m_selectedRowIndex].Form;
                var component = selectedRowTemplateForm.FindTemplateControlOfGivenName(m_barcodeReturnEditTextGUID);

                if (component != null && component is TemplateEditText)
                {
                    var rowInputView = ((TemplateEditText)component).GetInputView();

                    if (rowInputView != null && rowInputView is EditText)
                    {
                        ((EditText)rowInputView).Text = barcode;
                    }
                }

                m_barcodeReturnEditTextGUID = null;
                EnableRow(m_selectedRowIndex);
            }
        }

        /// <summary>
        /// The image's Tag holds the combo box name set in GetComboBoxView. The pop-up opens for
        /// that control in the selected row, with this activity as the responder.
        /// </summary>
        void ComboBoxKeyboardImageViewClicked(object sender, EventArgs e)
        {
            try
            {
                if (sender is ImageView && m_selectedRowIndex >= 0 && m_selectedRowIndex < m_rows.Count)
                {
                    var name = ((ImageView)sender).Tag.ToString();
                    var ctrl = m_rows[m_selectedRowIndex].Form.FindTemplateControlOfGivenName(name);


                    if (ctrl is TemplateComboBox)
                    {
                        var tState = new TemplateComboBoxPopUp(((TemplateComboBox)ctrl).SpinnerInstance, this, this);
                        tState.Display();
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6514, "A problem occurred in ComboBoxKeyboardImageViewClicked", ex, 2);
            }
        }

        /// <summary>
        /// Callback from the combo box pop-up: puts the typed text into the spinner's shown view
        /// and re-enables the selected row to refresh its colours.
        /// </summary>
        public void RespondToOKEvent(string newText, Spinner spinner, TemplateComboBox originatingComboBox)
        {
            try
            {
                if (spinner.SelectedView is TextView)
                {
                    ((TextView)spinner.SelectedView).Text = newText;
                    EnableRow(m_selectedRowIndex);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6515, "An error occurred processing the result from TemplateComboBoxPopUp in ConnectGridListView", ex, 2);
            }
        }

        void RemoveViewsParent(Android.Views.View view)
        {
            //View belongs to another view, remove the parent before adding to the grid
            if (view.Parent != null && view.Parent is LinearLayout)
            {
                ((LinearLayout)view.Parent).RemoveView(view);
            }
        }

        /// <summary>
        /// Single throws when the row form has none, or more than one, control of that name.
        /// </summary>
        void GetStandardInputViews(List<TemplateControl> allControls, List<Android.Views.View> views, string name)
        {
            var ctrl = allControls.Single(c => c.Name == name);
            var inputView = ctrl.GetInputView();

            views.Add(inputView);
        }

        #region callbacks

        /// <summary>
        /// Picks up attachments returned from the attachments screen through the ObjectStorer key
        /// left in AttachmentsListView.DataGUID, then saves and refreshes. The key is cleared
        /// straight away so the same list is not merged twice.
        /// </summary>
        protected override void OnResume()
        {
            try
            {
                base.OnResume();

                //When this method gets called, it could be because the user viewed some attachments.  Add these attachments to the ListView
                if (AttachmentsListView.DataGUID != null && AttachmentsListView.DataGUID != "" && m_selectedRowIndex >= 0 && m_selectedRowIndex < m_rows.Count)
                {
                    var data = ObjectStorer.GetData<List<Attachment>>(AttachmentsListView.DataGUID);
                    ObjectStorer.RemoveData(AttachmentsListView.DataGUID);
                    AttachmentsListView.DataGUID = "";

                    if (data != null)
                    {
                        foreach (var a in data)
                        {
                            // Files already on the row are not added again. The job list receives
                            // each returned attachment it does not already hold.
                            if (!m_rows[m_selectedRowIndex].Attachments.Select(af => af.FileName).Contains(a.FileName))
                            {
                                m_rows[m_selectedRowIndex].Attachments.Add(a);
                            }

                            var job = GetJob();
                            if (!job.Attachments.Select(af => af.FileName).Contains(a.FileName))
                            {
                                job.Attachments.Add(a);
                            }
                        }
                    }
                }

                // Saving and refreshing are guarded separately, so a failure in one still lets the
                // other run.
                try
                {
                    SaveSelectedItem();
                }
                catch (Exception ex)
                {
                    AlertHandler.SendAlert(6488, "A problem occurred in ConnectGridListView.OnResume SSI", ex, 2);
                }

                try
                {
                    RefreshAttachmentViews();
                }
                catch (Exception ex)
                {
                    AlertHandler.SendAlert(6488, "A problem occurred in ConnectGridListView.OnResume RAV", ex, 2);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6488, "A problem occurred in ConnectGridListView.OnResume", ex, 2);
            }
        }

        /// <summary>
        /// Refreshes attachment views on the grid
        /// </summary>
        void RefreshAttachmentViews()
        {
            // Rewrites the count text on every built row's attachment buttons: the row-level
            // button under the name attachmentsButton, and each edit text's button under its
            // control name.
            if (m_rows != null)
            {
                foreach (var dataContainer in m_rows)
                {
                    if (dataContainer != null)
                    {
                        if (dataContainer.AttachmentsButton != null)
                        {
                            ((TextView)dataContainer.AttachmentsButton).Text = BaseTemplateForm.GetAttachmentsEditTextCount(TemplateFormType.NonJob, m_jobId, "attachmentsButton", dataContainer.Attachments, m_listViewTemplate.LaunchTemplate);
                        }

                        if (dataContainer.EditTextAttachmentViews != null)
                        {
                            foreach (var attachmentsContainer in dataContainer.EditTextAttachmentViews)
                            {
                                ((TextView)attachmentsContainer.AttachmentsButton).Text = BaseTemplateForm.GetAttachmentsEditTextCount(TemplateFormType.NonJob, m_jobId, attachmentsContainer.EditText.Name, dataContainer.Attachments, m_listViewTemplate.LaunchTemplate);
                            }
                        }
                    }
                }
            }
        }

        List<Attachment> LoadAttachments(Field field)
        {
            return LoadAttachments(field.Value);
        }

        /// <summary>
        /// Splits the comma-separated file names written by SaveSelectedItem; for example,
        /// a.jpg,b.jpg gives two names.
        /// </summary>
        List<Attachment> LoadAttachments(string csvString)
        {
            return NonJobTemplateForm.LoadAttachments(csvString.Split(','), false, m_jobId, m_listViewTemplate.LaunchTemplate);
        }

        /// <summary>
        /// Inflates the shared layout only to take its button, then sizes it as a grid cell. The
        /// count text is for parentItem, and clicks are hooked only when the screen is editable.
        /// </summary>
        Button GetAttachmentsView(List<Attachment> attachments, string parentItem)
        {
            var attachButton = ((LayoutInflater)GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.edittext_with_attachments, null).FindViewById<Button>(Resource.Id.attachmentsButton);
            attachButton.Text = BaseTemplateForm.GetAttachmentsEditTextCount(TemplateFormType.NonJob, m_jobId, parentItem, attachments, m_listViewTemplate.LaunchTemplate);

            var p = new GridLayout.LayoutParams();
            p.SetMargins(1, 1, 1, 1);
            p.SetGravity(GravityFlags.Fill);
            attachButton.LayoutParameters = p;
            if (m_enableControls)
            {
                attachButton.Click += attachmentsButtonClicked;
            }

            return attachButton;
        }

        void attachmentsButtonClicked(object sender, EventArgs e)
        {
            string parentItemName;

            if (sender is Button && IsAttachmentsButtonActive((Button)sender, out parentItemName))
            {
                OpenAttachmentsListView(parentItemName);
            }
        }

        /// <summary>
        /// Reports whether a pressed attachments button belongs to the selected row, and which item
        /// it is for. The row-level button is found by its position among the rows' buttons.
        /// Otherwise each row's edit text buttons are searched, and the edit text's control name is
        /// returned only when the button is in the selected row.
        /// </summary>
        bool IsAttachmentsButtonActive(Button sender, out string parentItemName)
        {
            parentItemName = null;
            bool isActive = false;

            if (m_selectedRowIndex != -1 && m_selectedRowIndex < m_rows.Count)
            {
                // Null entries for off-page rows give a null button here.
                var btns = m_rows.Select(r => r?.AttachmentsButton).ToList();
                if (btns.IndexOf(sender) == m_selectedRowIndex)
                {
                    parentItemName = "attachmentsButton"; //Don't use Constants.GUID_TAG_ID here.  This is the name of the TemplateControl which we will then load from the database
                    isActive = true;
                }
                else
                {
                    GridListRowData rc;
                    int i;
                    List<EditTextAttachmentButtonContainer> allEditTextAttachmentViews;
                    List<Button> allEditTextAttachmentViewsButtons;
                    int index;

                    for (i = 0; i < m_rows.Count; i++)
                    {
                        rc = m_rows[i];

                        if (rc != null && rc.EditTextAttachmentViews != null)
                        {
                            allEditTextAttachmentViews = rc.EditTextAttachmentViews;
                            allEditTextAttachmentViewsButtons = allEditTextAttachmentViews.Select(r => r.AttachmentsButton).ToList();
                            index = allEditTextAttachmentViewsButtons.IndexOf(sender);

                            if (index != -1)
                            {
                                if (i == m_selectedRowIndex)
                                {
                                    isActive = true;
                                    var editTextAttachmentsButtonContainer = allEditTextAttachmentViews[index];
                                    parentItemName = editTextAttachmentsButtonContainer.EditText.Name;
                                }

                            }
                        }
                    }
                }
            }

            return isActive;
        }

        /// <summary>
        /// Opens the attachments screen for the selected row and passes its attachments list
        /// through ObjectStorer by key; OnResume reads the returned list back. Nothing opens if the
        /// row has no form.
        /// </summary>
        void OpenAttachmentsListView(string parentItemName)
        {
            if (m_selectedRowIndex != -1 && m_selectedRowIndex < m_rows.Count)
            {
                var data = m_rows[m_selectedRowIndex].Attachments;
                if (data == null)
                {
                    data = new List<Attachment>();
                }

                Intent newIntent = new Intent();
                newIntent.SetClass(this, typeof(AttachmentsListView));
                Bundle bundle = new Bundle();
                bundle.PutString("enablecontrols", m_enableControls.ToString());

                bundle.PutString("parentitem", parentItemName);
                bundle.PutInt("jobid", 0);
                bundle.PutBoolean("isjobtemplate", false);
                bundle.PutBoolean("isasset", false);

                var tForm = m_rows[m_selectedRowIndex].Form;
                if (tForm != null)
                {
                    bundle.PutString("templatename", tForm.CTemplateName);
                    bundle.PutString("controlname", m_listViewTemplate.LaunchTemplate);

                    //The attachments activity requires the modified attachments list to be passed in.  An intent is rather
                    //constrictive in that it can only accept simple data so the ObjectStorer is used as the temp storage medium.
                    //The ObjectStorer's stored resource is accessed via the GUID which is passed in via the intent.
                    bundle.PutString("guid", ObjectStorer.AddData(data));
                    // Certificate retrieval is offered only when the row form's loaded job has a
                    // certificate child job.
                    if (m_rows[m_selectedRowIndex].Form != null && m_rows[m_selectedRowIndex].Form.LoadedJob != null && m_rows[m_selectedRowIndex].Form.LoadedJob.HasCertChildJob)
                    {
                        bundle.PutBoolean("allowcertretrieval", true);
                    }
                    newIntent.PutExtras(bundle);
                    StartActivity(newIntent);
                }
            }
        }

        /// <summary>
        /// Saves the row being edited before the screen goes to the background.
        /// </summary>
        protected override void OnPause()
        {
            try
            {
                SaveSelectedItem();
                base.OnPause();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6489, "A problem occurred in ConnectGridListView.OnPause", ex, 2);
            }
        }

        protected override void OnDestroy()
        {
            try
            {
                base.OnDestroy();

                //This only seems to happen when the device is in a low memory state.  This helps clean up unneeded stuff.
                m_gridLayout = null;
                m_visibleCtrls = null;
                m_rows = null;
                m_totals = null;
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                Java.Lang.JavaSystem.Gc(); //A better implementation of System.Collect but is simply just a wrapper
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6993, "A problem occurred in ConnectGridListView.OnDestroy", ex, 2);
            }
        }
        #endregion
        #region children

        /// <summary>
        /// Saves the child template control's form - its fields, barcode, attachments
        /// </summary>
        void SaveSelectedItem()
        {
            // Joins the row's attachment file names with commas: a.jpg and b.jpg give a.jpg,b.jpg,
            // and no files give an empty string. These are added as the Attachments result, and
            // all results are written with the validation state into the list item. The item is
            // then marked changed and the job saved.
            if (m_selectedRowIndex != -1 && m_rows[m_selectedRowIndex] != null)
            {
                var results = m_rows[m_selectedRowIndex].Form.GetResults();
                var attachments = m_rows[m_selectedRowIndex].Attachments;
                var csvAttachments = "";

                for (int i = 0; i < attachments.Count; i++)
                {
                    csvAttachments += attachments[i].FileName;

                    if (i != attachments.Count - 1)
                    {
                        csvAttachments += ",";
                    }
                }

                var attachmentsResult = new TemplateResults("Attachments", csvAttachments, "attachments");
                results.Add(attachmentsResult);

                var dataItem = m_rows[m_selectedRowIndex].Data;

                var processChildTemplateResult = new ProcessChildTemplateResult();
                processChildTemplateResult.ListViewTemplate = m_listViewTemplate;
                var job = GetJob();
                var validationResult = m_rows[m_selectedRowIndex].Form.ValidateForm(job);
                processChildTemplateResult.EditItem(dataItem, results, validationResult.Validated);

                dataItem.DataChanged = true;

                SaveJob();
            }
        }
        #endregion

        #region buttons_grid

        /// <summary>
        /// Takes the button from the inflated attachments layout as the row's select button. The S
        /// tag lets EnableRow tell it apart from other cells, and its text carries the tick for
        /// changed CheckOffGrid rows. Index -1 appends it; any other value inserts it at that child
        /// position.
        /// </summary>
        Button AddSelectButton(bool addTick, int index)
        {
            Button button = ((LayoutInflater)GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.edittext_with_attachments, null).FindViewById<Button>(Resource.Id.attachmentsButton);

            button.SetCompoundDrawablesWithIntrinsicBounds(m_tapDrawable, null, null, null);
            button.Text = addTick ? " √" : "";
            button.Tag = "S";
            GridLayout.LayoutParams p = new GridLayout.LayoutParams();
            p.SetMargins(1, 1, 1, 1);
            p.SetGravity(GravityFlags.Fill);
            button.LayoutParameters = p;

            if (index == -1)
            {
                m_gridLayout.AddView(button);
            }
            else
            {
                m_gridLayout.AddView(button, index);
            }

            button.Click += buttonSelectRowClicked;
            button.LongClick += buttonSelectLongClick;
            return button;
        }

        /// <summary>
        /// In CheckOffGrid, a long press unticks the row: its item is marked unchanged and its
        /// views greyed, and if the row was selected the selection is cleared. In ListGrid and
        /// LookUpGrid, a long press on the selected row asks before deleting it.
        /// </summary>
        void buttonSelectLongClick(object sender, View.LongClickEventArgs e)
        {
            if (m_gridMode == GridMode.CheckOffGrid)
            {
                var rowIndex = GetSelectedRowIndex(sender);

                var rowData = m_rows[rowIndex];
                rowData.Data.DataChanged = false;

                ((Button)sender).Text = "";

                if (rowIndex == m_selectedRowIndex)
                {
                    DisableAllControls();
                    m_selectedRowIndex = -1;
                }
                else
                {
                    DisableRow(rowData);
                }
            }
            else
            {
                if (m_selectedRowIndex != -1 && m_selectedRowIndex == GetSelectedRowIndex(sender))
                {
                    if (m_gridMode == GridMode.ListGrid || m_gridMode == GridMode.LookUpGrid)
                    {
                        AndroidDialogBox.ShowDialogBox(this, "Delete", "Are you sure you want to delete the selected row?", "Yes", "No", UserChoseToDeleteRow);
                    }
                }
            }
        }

        /// <summary>
        /// ListGrid removes the item through CommonListViewRoutines.Delete. The LookUpGrid branch
        /// only marks it unchanged, which keeps it out of the next LookUpGrid build. The grid views
        /// are removed before the m_rows entry because RemoveRow works from the same index; the
        /// selection is then cleared.
        /// </summary>
        void UserChoseToDeleteRow(object sender, DialogClickEventArgs e)
        {
            try
            {
                if (m_gridMode == GridMode.ListGrid)
                {
                    var theList = m_listViewTemplate.DataListCollection;
                    var theData = theList.ElementAt(m_selectedRowIndex);

                    CommonListViewRoutines.Delete(theList, theData, m_jobId, m_listViewTemplate.LaunchTemplate);                    
                }
                else//We are in the checkoff grid mode, we need not  set the datalist eitemstatus to deleted or anything like that
                {                    
                    m_rows[m_selectedRowIndex].Data.DataChanged = false;                  
                }
                SaveJob();

                RemoveRow(m_selectedRowIndex);

                m_rows.RemoveAt(m_selectedRowIndex);
                m_selectedRowIndex = -1;
                DisableAllControls();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6490, "A problem occurred in ConnectGridListView.UserChoseToDeleteRow", ex, 2);
            }
        }

        /// <summary>
        /// Saves only jobs not created on the handheld; AddNewItemProcess saves the
        /// handheld-created ones.
        /// </summary>
        void SaveJob()
        {
            var job = GetJob();
            if (!job.IsHandHeldCreated)
            {
                JobList.SaveXMLToDatabase(job.JobID, job.WriteToXML());
            }
        }

        /// <summary>
        /// Saves the previous row before switching so its edits reach the list item, then selects
        /// the pressed row and applies the grid-select setting.
        /// </summary>
        void buttonSelectRowClicked(object sender, EventArgs e)
        {
            try
            {

                SaveSelectedItem();
                var index = GetSelectedRowIndex(sender);
                SelectItem(index);
                ProcessOnClickEvent(index);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6491, "A problem occurred in ConnectGridListView.buttonSelectRowClicked", ex, 2);
            }
        }

        /// <summary>
        /// Applies the OnGridSelect setting once per list item. The setting is split on spaces:
        /// word 0 names the control to set, word 2 names the control whose Value is copied, and
        /// word 1 is not read. Example: 'Target x Source' copies Source's value into Target when
        /// Target is an edit text. ClickEventProcessed stops later selections from repeating this.
        /// </summary>
        void ProcessOnClickEvent(int rowIndex)
        {
            if (m_listViewTemplate.OnGridSelect != null && m_listViewTemplate.OnGridSelect != "")
            {
                var data = m_rows[rowIndex].Data;

                if (!data.ClickEventProcessed)
                {
                    var tForm = m_rows[rowIndex].Form;
                    var words = m_listViewTemplate.OnGridSelect.Split(' ').ToList();
                    var ctrlName = words[0];
                    var value = words[2];

                    TemplateControl ctrl = tForm.FindTemplateControlOfGivenName(ctrlName);
                    TemplateControl valCtrl = tForm.FindTemplateControlOfGivenName(value);

                    if (ctrl is TemplateEditText)
                    {
                        ((EditText)((TemplateEditText)ctrl).EditText).Text = valCtrl.Value;
                    }

                    data.ClickEventProcessed = true;
                }
            }
        }

        /// <summary>
        /// -1 from GetSelectedRowIndex, meaning an unknown button, leaves the selection as it is.
        /// </summary>
        void SelectItem(int rowIndex)
        {
            if (rowIndex != -1)
            {
                m_selectedRowIndex = rowIndex;
                DisableAllControls();
                EnableRow(rowIndex);
            }
        }

        /// <summary>
        /// Finds the row by its select button reference, skipping null placeholders.
        /// </summary>
        int GetSelectedRowIndex(object sender)
        {
            var selectedRow = m_rows.SingleOrDefault(r => r != null && r.SelectButton == sender);

            if (selectedRow == null)
            {
                return -1;
            }
            return m_rows.IndexOf(selectedRow);
        }
        #endregion

        #region headerrow

        /// <summary>
        /// Clears the grid and builds row 0 from a parentless form of the launch template: a blank
        /// cell over the select column, then one bold label per visible column. ColumnCount becomes
        /// the column count plus one, which every child-index calculation here depends on. In
        /// LookUpGrid, a column whose display field, matched by name ignoring case, has search
        /// enabled gets a tappable label with a search icon.
        /// </summary>
        void SetHeaderRow(XmlDocument xDoc)
        {
            m_gridLayout.RemoveAllViews();

            GetParentTemplateForm();

            var displayFields = m_listViewTemplate.DisplayFields;

            var tForm = new TemplateForm(null, true, null);
            tForm.LoadXml(xDoc, this, true, true);

            var visibleCtrls = tForm.GetAllTemplateControls();

            m_visibleCtrls = visibleCtrls.Where(c => c.Visible == true && !(c is TemplateTextView)).ToList();

            //Remove the attachments column from the visible children list.
            if (!m_enableAttachments)
            {                
                m_visibleCtrls = m_visibleCtrls.Where(c => !(c is TemplateAttachmentsListView)).ToList();
            }

            m_gridLayout.ColumnCount = m_visibleCtrls.Count + 1;
            m_gridLayout.RowCount = 1;

            m_gridLayout.UseDefaultMargins = false;
            m_gridLayout.AlignmentMode = GridAlign.Bounds;
            m_gridLayout.RowOrderPreserved = false;
            AddBlankControl();

            CColumnHeaderDisplayField tmpdatafield;
            var enableSearch = false;
            int searchSize = (int)SPToPixels.ConvertSPToPixels(this, 18);
            foreach (var ctrl in m_visibleCtrls)
            {
                enableSearch = false;
                tmpdatafield = displayFields.SingleOrDefault(p => p.CName.ToLower() == ctrl.Name.ToLower());

                if (tmpdatafield != null && m_gridMode == GridMode.LookUpGrid)
                {
                    enableSearch = tmpdatafield.CGridSearchEnabled;
                }

                //Set the header up in row 0
                var tHead = new TextView(this);
                tHead.Text = ctrl.LabelTextJobSheet;
                tHead.SetTextColor(Color.Black);
                tHead.SetBackgroundColor(Color.White);
                tHead.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
                tHead.Typeface = Android.Graphics.Typeface.DefaultBold;

                if (enableSearch)
                {
                    var ll = new LinearLayout(this);
                    ll.SetBackgroundColor(Color.White);
                    ll.Orientation = Orientation.Horizontal;
                    GridLayout.LayoutParams p = new GridLayout.LayoutParams();
                    p.SetMargins(1, 1, 1, 1);
                    p.SetGravity(GravityFlags.Fill);
                    ll.LayoutParameters = p;
                    // The Tag carries the column control's name to headerSearchClick.
                    ll.Tag = ctrl.Name;
                    ll.Click += headerSearchClick;

                    tHead.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                    ll.AddView(tHead);

                    var iv = new ImageView(this);
                    var ivp = new LinearLayout.LayoutParams(searchSize, searchSize);
                    ivp.Gravity = GravityFlags.CenterVertical;
                    iv.LayoutParameters = ivp;

                    iv.SetImageResource(Resource.Drawable.search);
                    ll.AddView(iv);

                    m_gridLayout.AddView(ll);
                }
                else
                {
                    GridLayout.LayoutParams p = new GridLayout.LayoutParams();
                    p.SetMargins(1, 1, 1, 1);
                    p.SetGravity(GravityFlags.Fill);
                    tHead.LayoutParameters = p;
                    m_gridLayout.AddView(tHead);
                }
            }
        }

        void headerSearchClick(object sender, EventArgs e)
        {
            //Save the currently opened list's results, just in case the user has opened a row
            SaveSelectedItem();

            // The tapped header cell's Tag is the column control name set in SetHeaderRow.
            var parentView = (View)sender;
            var parentCtrlName = parentView.Tag.ToString();

            //Go through the datalist and separate it into the 'modified' bucket and the normal 'not modified' bucket - to make the 'modified' rows appear at the top
            var modifiedRows = m_listViewTemplate.DataListCollection.Where(d => d.DataChanged).ToList();
            var normalRows = m_listViewTemplate.DataListCollection.Where(d => !d.DataChanged).ToList();



            foreach (var modifiedRow in modifiedRows)
            {
                var value = modifiedRow.GetDetailWithName("descr").Value;
            }

            foreach (var normalRow in normalRows)
            {
                var value = normalRow.GetDetailWithName("descr").Value;
            }

            // The pop-up is given only rows not yet marked changed and reports the chosen row
            // through RowChosen.
            var gpopup = new GridViewLookUpPopUp(this, parentView, parentCtrlName, normalRows, this);
            gpopup.Display();
        }

        /// <summary>
        /// Marks the chosen row changed, which makes LookUpGrid build it, then rebuilds the page
        /// and selects the row.
        /// </summary>
        public void RowChosen(TemplateControlDataListItem row)
        {
            row.DataChanged = true;
            var value = row.GetDetailWithName("descr").Value;
            InitialLoadData(row);
        }
        #endregion

        /// <summary>
        /// Empty cell styled like a header label. Index -1 appends it; other values insert it at
        /// that child position.
        /// </summary>
        void AddBlankControl(int index = -1)
        {
            TextView blank = new TextView(this);
            blank.SetTextColor(Color.Black);
            blank.SetBackgroundColor(Color.White);
            blank.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
            blank.Typeface = Android.Graphics.Typeface.DefaultBold;

            GridLayout.LayoutParams p = new GridLayout.LayoutParams();
            p.SetMargins(1, 1, 1, 1);
            p.SetGravity(GravityFlags.Fill);
            blank.LayoutParameters = p;

            if (index == -1)
            {
                m_gridLayout.AddView(blank);
            }
            else
            {
                m_gridLayout.AddView(blank, index);
            }
        }

        /// <summary>
        /// Attaches change, click and long-click handlers to the row form's inputs, so each edit is
        /// validated and coloured at once.
        /// </summary>
        void AssignEventHandlers(TemplateForm tForm)
        {
            AssignEventHandlersToComboBoxes(tForm);
            AssignEventHandlersToCheckBoxes(tForm);
            AssignEventHandlersToEditText(tForm);
            AssignEventHandlersToTimePickers(tForm);
            AssignEventHandlersToDatePickers(tForm);
        }

        /// <summary>
        /// Numbers each spinner from 1 in form order and stores the number on both the control and
        /// the spinner's Tag. GetFeedbackForControl uses it to find the control from the spinner,
        /// and numbering restarts for each row's form.
        /// </summary>
        void AssignEventHandlersToComboBoxes(TemplateForm tForm)
        {
            var comboBoxEventHandlerIndex = 0;

            foreach (var ctrl in tForm.FindTemplateControls(typeof(TemplateComboBox)))
            {
                if (ctrl is TemplateComboBox)
                {
                    var comboBox = (TemplateComboBox)ctrl;
                    var inputView = comboBox.GetInputView();

                    if (inputView != null && inputView is Spinner)
                    {
                        comboBoxEventHandlerIndex++;
                        comboBox.TextChangedEventHandlerIndex = comboBoxEventHandlerIndex;
                        var spinnerInputView = (Spinner)inputView;
                        spinnerInputView.Tag = comboBoxEventHandlerIndex;
                        spinnerInputView.ItemSelected += spinner_ItemSelected;
                    }
                }
            }
        }

        /// <summary>
        /// With no row selected there is no form to validate against, so selection events are
        /// ignored. Otherwise, unless the form ignores validation, the spinner turns red when its
        /// control reports feedback and white when it does not.
        /// </summary>
        void spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            try
            {
                if (m_selectedRowIndex == -1)
                {
                    return;
                }

                if (sender is Spinner)
                {
                    Spinner spinner = (Spinner)sender;
                    var tForm = m_rows[m_selectedRowIndex].Form;

                    var ignoreValidation = false;

                    if (tForm != null)
                    {
                        ignoreValidation = tForm.IgnoreValidation;
                    }

                    if (!ignoreValidation)
                    {
                        var feedback = GetFeedbackForControl(spinner, tForm);

                        if (feedback != null && feedback != "")
                        {
                            spinner.SetBackgroundColor(Color.Red);
                        }
                        else
                        {
                            spinner.SetBackgroundColor(Color.White);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6492, "A problem occurred in ConnectGridListView.spinner_ItemSelected", ex, 2);
            }
        }

        /// <summary>
        /// Returns the control's validation feedback, or null when there is no form or its controls
        /// cannot be validated yet. The spinner is matched to its control by the number in its Tag.
        /// </summary>
        string GetFeedbackForControl(Spinner spinner, TemplateForm tForm)
        {
            if (tForm == null)
            {
                Log.WriteLog("Could not run spinner_ItemSelected - the template form was null.", ELogType.Error);
                return null;
            }

            if (!tForm.CanControlsBeValidated())
            {
                return null;
            }

            var index = (int)spinner.Tag;

            var ctrl = tForm.FindTemplateControls(typeof(TemplateComboBox)).Cast<TemplateComboBox>().ToList().SingleOrDefault(t => t.TextChangedEventHandlerIndex == index);
            return ((TemplateControl)ctrl).ValidateControl();
        }

        /// <summary>
        /// Numbers edit texts from 1 in the same way as spinners. Date and time fields are made
        /// non-focusable so no keyboard opens: a tap opens a picker and a long press offers to
        /// clear. Other edit texts are validated on each text change.
        /// </summary>
        void AssignEventHandlersToEditText(TemplateForm tForm)
        {
            var textChangedIndex = 0;

            foreach (var ctrl in tForm.FindTemplateControls(typeof(TemplateEditText)))
            {
                if (ctrl is TemplateEditText)
                {
                    var editText = (TemplateEditText)ctrl;
                    var inputView = editText.GetInputView();

                    if (inputView != null && inputView is EditText)
                    {
                        textChangedIndex++;
                        editText.TextChangedEventHandlerIndex = textChangedIndex;
                        EditText textInputView = (EditText)inputView;
                        textInputView.SetCursorVisible(true);
                        textInputView.Tag = textChangedIndex;

                        if (editText.ValueType == EValueType.Date)
                        {
                            textInputView.Click += editText_Click_Date;
                            textInputView.Focusable = false;
                            textInputView.LongClick += editText_LongClickDate;
                        }
                        else if (editText.ValueType == EValueType.Time)
                        {
                            textInputView.Click += editText_Click_Time;
                            textInputView.Focusable = false;
                            textInputView.LongClick += editText_LongClick_Time;
                        }
                        else
                        {
                            textInputView.TextChanged += editText_TextChanged;
                        }
                    }
                }
            }
        }

        void editText_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            try
            {
                if (sender is EditText)
                {
                    EditText editText = (EditText)sender;
                    EditTextTextChanged(editText);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6493, "A problem occurred in ConnectGridListView.editText_TextChanged", ex, 2);
            }
        }

        /// <summary>
        /// Works on the selected row's form and finds the control by the number in the view's Tag.
        /// It passes the new text to PopulateTriggeredControls, colours the field red or white from
        /// the validation feedback, and refreshes totals.
        /// </summary>
        void EditTextTextChanged(EditText editText)
        {
            var tForm = m_rows[m_selectedRowIndex].Form;

            if (tForm == null)
            {
                Log.WriteLog("The TemplateForm was null in EditTextChanged", ELogType.Error);
                return;
            }

            if (!tForm.CanControlsBeValidated())
            {
                return;
            }

            var index = (int)editText.Tag;

            var templateEditText = tForm.FindTemplateControls(typeof(TemplateEditText)).Cast<TemplateEditText>().ToList().SingleOrDefault(t => t.TextChangedEventHandlerIndex == index);

            tForm.PopulateTriggeredControls(templateEditText, editText.Text, false, true, null);
            var feedback = ((TemplateControl)templateEditText).ValidateControl();
            if (feedback != null && feedback != "")
            {
                editText.SetBackgroundColor(Color.Red);
            }
            else
            {
                editText.SetBackgroundColor(Color.White);
            }

            CalculateTotals();
        }

        #region datetimeexittextchanged

        /// <summary>
        /// Empty fields need no delete dialog. The edit text is kept in a field for the dialog
        /// callback.
        /// </summary>
        void editText_LongClick_Time(object sender, View.LongClickEventArgs e)
        {
            try
            {
                if (sender is EditText)
                {
                    var editText = (EditText)sender;

                    if (editText.Text != "")
                    {
                        m_deleteTimeEditText = editText;
                        AndroidDialogBox.ShowDialogBox(this, "Delete time?", "Are you sure you want to delete the time?", "Yes", "No", UserChoseToDeleteTime);
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6494, "A problem occurred in ConnectGridListView.editText_LongClick_Time", ex, 2);
            }
        }

        /// <summary>
        /// Clears the remembered field, runs the normal change handling so validation and totals
        /// update, and then forgets the field.
        /// </summary>
        void UserChoseToDeleteTime(object sender, DialogClickEventArgs e)
        {
            try
            {
                if (m_deleteTimeEditText != null)
                {
                    m_deleteTimeEditText.Text = "";
                    EditTextTextChanged(m_deleteTimeEditText);
                    m_deleteTimeEditText = null;
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6190, "A problem occurred deleting a time from an edittext", ex, 2);
            }
        }

        /// <summary>
        /// Opens the time picker at the field's time, read in hh.mm form such as 09.05. If the text
        /// does not parse, it opens at the current time.
        /// </summary>
        void editText_Click_Time(object sender, EventArgs e)
        {
            try
            {
                if (sender is EditText)
                {
                    TimeSpan ts;

                    if (!TimeSpan.TryParseExact(((EditText)sender).Text, "hh\\.mm", null, out ts))
                    {
                        ts = Aldator.Common.TConverting.GetCurrentDT().TimeOfDay;
                    }

                    var powTimePicker = new TemplateTimePickerDialog(this, TimeChosen, ts.Hours, ts.Minutes, true, sender);
                    powTimePicker.SetTitle("Choose the time:");
                    powTimePicker.Show();
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6495, "A problem occurred in ConnectGridListView.editText_Click_Time", ex, 2);
            }
        }

        /// <summary>
        /// A back press leaves the field unchanged. Otherwise the picked time is written as hh.mm,
        /// so 9:05 becomes 09.05, and is validated like a typed change.
        /// </summary>
        void TimeChosen(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
            try
            {
                if (!TemplateTimePickerDialog.OnBackPressedVal)
                {
                    var callingViewOfCaller = TemplateTimePickerDialog.CallingObject;

                    if (callingViewOfCaller != null && callingViewOfCaller is EditText)
                    {
                        var hour = e.HourOfDay;
                        var minutes = e.Minute;

                        TimeSpan t = new TimeSpan(hour, minutes, 0);
                        EditText editText = (EditText)callingViewOfCaller;
                        var eVal = t.ToString("hh\\.mm");
                        editText.Text = eVal;

                        EditTextTextChanged(editText);
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6496, "A problem occurred in ConnectGridListView.TimeChosen", ex, 2);
            }
        }

        void editText_LongClickDate(object sender, View.LongClickEventArgs e)
        {
            try
            {
                if (sender is EditText)
                {
                    var editText = (EditText)sender;

                    if (editText.Text != "")
                    {
                        m_deleteDateEditText = editText;
                        AndroidDialogBox.ShowDialogBox(this, "Delete date?", "Are you sure you want to delete the date?", "Yes", "No", UserChoseToDeleteDate);
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6497, "A problem occurred in ConnectGridListView.editText_LongClickDate", ex, 2);
            }
        }

        void UserChoseToDeleteDate(object sender, DialogClickEventArgs e)
        {
            try
            {
                if (m_deleteDateEditText != null)
                {
                    m_deleteDateEditText.Text = "";
                    EditTextTextChanged(m_deleteDateEditText);
                    m_deleteDateEditText = null;
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6498, "A problem occurred in ConnectGridListView.editText_LongClickDate", ex, 2);
            }
        }

        /// <summary>
        /// If DateTime.TryParse fails, the current date is used. The month is passed minus one
        /// because Android's date picker counts months from 0, so March is passed as 2.
        /// </summary>
        void editText_Click_Date(object sender, EventArgs e)
        {
            try
            {
                if (sender is EditText)
                {
                    DateTime dt;

                    if (!DateTime.TryParse(((EditText)sender).Text, out dt))
                    {
                        dt = Aldator.Common.TConverting.GetCurrentDT();
                    }

                    var powTimePicker = new TemplateDatePickerDialog(this, DateChosen, dt.Year, dt.Month - 1, dt.Day, sender);
                    powTimePicker.SetTitle("Choose the date:");
                    powTimePicker.Show();
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6499, "A problem occurred in ConnectGridListView.editText_Click_Date", ex, 2);
            }
        }

        /// <summary>
        /// Writes the picked date as dd/MM/yyyy and validates it like a typed change; a back press
        /// leaves the field unchanged.
        /// </summary>
        void DateChosen(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            try
            {
                if (!TemplateDatePickerDialog.OnBackPressedVal)
                {
                    var callingViewOfCaller = TemplateDatePickerDialog.CallingObject;

                    if (callingViewOfCaller != null && callingViewOfCaller is EditText)
                    {
                        var dt = e.Date;
                        EditText editText = (EditText)callingViewOfCaller;
                        var eVal = dt.ToString("dd/MM/yyyy");
                        editText.Text = eVal;

                        EditTextTextChanged(editText);
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6500, "A problem occurred in ConnectGridListView.DateChosen", ex, 2);
            }
        }
        #endregion

        /// <summary>
        /// Only mandatory check boxes get the handler that colours them.
        /// </summary>
        void AssignEventHandlersToCheckBoxes(TemplateForm tForm)
        {
            foreach (var ctrl in tForm.FindTemplateControls(typeof(TemplateCheckBox)))
            {
                if (ctrl is TemplateCheckBox)
                {
                    var checkBox = (TemplateCheckBox)ctrl;

                    if (checkBox.HandHeldEditMode == Aldator.Connect.JobLibrary.JobData.EHandHeldEditMode.Mandatory)
                    {
                        var inputView = checkBox.GetInputView();

                        if (inputView != null && inputView is CheckBox)
                        {
                            var checkBoxInputView = (CheckBox)inputView;
                            checkBoxInputView.CheckedChange += checkBox_checkedChanged;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Once the selected row's controls can be validated, unchecked mandatory boxes turn red
        /// and checked ones white.
        /// </summary>
        void checkBox_checkedChanged(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            try
            {
                if (!m_rows[m_selectedRowIndex].Form.CanControlsBeValidated())
                {
                    return;
                }

                if (sender is CheckBox)
                {
                    CheckBox cb = (CheckBox)sender;

                    if (e.IsChecked)
                    {
                        cb.SetBackgroundColor(Color.White);
                    }
                    else
                    {
                        cb.SetBackgroundColor(Color.Red);
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6501, "A problem occurred in ConnectGridListView.checkBox_checkedChanged", ex, 2);
            }
        }


        /// <summary>
        /// Date picker fields carry their control name in the Tag, unlike edit texts, which carry a
        /// number; DatePickerEditTextTextChanged looks the control up by that name.
        /// </summary>
        void AssignEventHandlersToDatePickers(TemplateForm tform)
        {
            foreach (var ctrl in tform.FindTemplateControls(typeof(TemplateDatePicker)))
            {
                if (ctrl is TemplateDatePicker)
                {
                    var view = ((TemplateDatePicker)ctrl).GetInputView();

                    if (view is EditText)
                    {
                        var editText = (View)(EditText)view;
                        editText.Tag = ctrl.Name;
                        editText.Click += datePickerEditText_Click;
                        editText.LongClick += datePickerEditText_LongClick;
                    }
                }
            }
        }

        void datePickerEditText_LongClick(object sender, View.LongClickEventArgs e)
        {
            try
            {
                if (sender is EditText)
                {
                    var editText = (EditText)sender;

                    if (editText.Text != "")
                    {
                        m_deleteDatePickerEditText = editText;
                        AndroidDialogBox.ShowDialogBox(this, "Delete date?", "Are you sure you want to delete the date?", "Yes", "No", UserChoseToDeleteDatePickerDate);
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6502, "A problem occurred in ConnectGridListView.datePickerEditText_LongClick", ex, 2);
            }
        }

        void UserChoseToDeleteDatePickerDate(object sender, DialogClickEventArgs e)
        {
            try
            {
                if (m_deleteDatePickerEditText != null)
                {
                    m_deleteDatePickerEditText.Text = "";
                    DatePickerEditTextTextChanged(m_deleteDatePickerEditText);
                    m_deleteDatePickerEditText = null;
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6503, "A problem occurred in ConnectGridListView.UserChoseToDeleteDatePickerDate", ex, 2);
            }
        }

        /// <summary>
        /// Same picker as editText_Click_Date, but its result goes to DateChosenForDatePicker,
        /// which updates the TemplateDatePicker's Date.
        /// </summary>
        void datePickerEditText_Click(object sender, EventArgs e)
        {
            try
            {
                if (sender is EditText)
                {
                    DateTime dt;

                    if (!DateTime.TryParse(((EditText)sender).Text, out dt))
                    {
                        dt = Aldator.Common.TConverting.GetCurrentDT();
                    }

                    var powTimePicker = new TemplateDatePickerDialog(this, DateChosenForDatePicker, dt.Year, dt.Month - 1, dt.Day, sender);
                    powTimePicker.SetTitle("Choose the date:");
                    powTimePicker.Show();
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6504, "A problem occurred in ConnectGridListView.datePickerEditText_Click", ex, 2);
            }
        }

        void DateChosenForDatePicker(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            try
            {
                if (!TemplateDatePickerDialog.OnBackPressedVal)
                {
                    var callingViewOfCaller = TemplateDatePickerDialog.CallingObject;

                    if (callingViewOfCaller != null && callingViewOfCaller is EditText)
                    {
                        var dt = e.Date;
                        EditText editText = (EditText)callingViewOfCaller;
                        var eVal = dt.ToString("dd/MM/yyyy");
                        editText.Text = eVal;

                        DatePickerEditTextTextChanged(editText);
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6505, "A problem occurred in ConnectGridListView.DateChosenForDatePicker", ex, 2);
            }
        }

        /// <summary>
        /// Finds the date picker control by the name in the Tag. Once validation is possible, it
        /// stores the text as the control's Date and colours the field from its feedback. When
        /// controls cannot be validated, it returns before storing the date.
        /// </summary>
        void DatePickerEditTextTextChanged(EditText editText)
        {
            try
            {
                var tForm = m_rows[m_selectedRowIndex].Form;

                if (tForm != null)
                {
                    var datePickers = tForm.FindTemplateControls(typeof(TemplateDatePicker));
                    var name = editText.Tag.ToString();
                    var datePicker = datePickers.SingleOrDefault(t => t.Name == name);

                    if (datePicker != null)
                    {
                        if (!tForm.CanControlsBeValidated())
                        {
                            return;
                        }

                        ((TemplateDatePicker)datePicker).Date = editText.Text.ToDateTime();
                        var feedback = datePicker.ValidateControl();

                        if (feedback != null && feedback != "")
                        {
                            editText.SetBackgroundColor(Color.Red);
                        }
                        else
                        {
                            editText.SetBackgroundColor(Color.White);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6506, "A problem occurred in ConnectGridListView.DatePickerEditTextTextChanged", ex, 2);
            }
        }

        /// <summary>
        /// Time picker fields carry their control name in the Tag, as date pickers do.
        /// </summary>
        void AssignEventHandlersToTimePickers(TemplateForm tForm)
        {
            foreach (var ctrl in tForm.FindTemplateControls(typeof(TemplateTimePicker)))
            {
                if (ctrl is TemplateTimePicker)
                {
                    var editText = ((TemplateTimePicker)ctrl).GetInputView();

                    if (editText is EditText)
                    {
                        var view = (View)(EditText)editText;
                        view.Tag = ctrl.Name;
                        view.Click += timePickerEditText_Click;
                        view.LongClick += timePickerEditText_LongClick;
                    }
                }
            }
        }

        void timePickerEditText_LongClick(object sender, View.LongClickEventArgs e)
        {
            try
            {
                if (sender is EditText)
                {
                    var editText = (EditText)sender;

                    if (editText.Text != "")
                    {
                        m_deleteTimePickerEditText = editText;
                        AndroidDialogBox.ShowDialogBox(this, "Delete time?", "Are you sure you want to delete the time?", "Yes", "No", UserChoseToDeleteTimePickerTime);
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6507, "A problem occurred in ConnectGridListView.timePickerEditText_LongClick", ex, 2);
            }
        }

        /// <summary>
        /// Clearing passes 0 hours and 0 minutes, so the control's Time becomes zero while the
        /// field shows empty text.
        /// </summary>
        void UserChoseToDeleteTimePickerTime(object sender, DialogClickEventArgs e)
        {
            try
            {
                if (m_deleteTimePickerEditText != null)
                {
                    m_deleteTimePickerEditText.Text = "";
                    TimePickerEditTextTextChanged(m_deleteTimePickerEditText, 0, 0);
                    m_deleteTimePickerEditText = null;
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6508, "A problem occurred in ConnectGridListView.UserChoseToDeleteTimePickerTime", ex, 2);
            }
        }

        void timePickerEditText_Click(object sender, EventArgs e)
        {
            try
            {
                if (sender is EditText)
                {
                    TimeSpan ts;

                    if (!TimeSpan.TryParseExact(((EditText)sender).Text, "hh\\.mm", null, out ts))
                    {
                        ts = Aldator.Common.TConverting.GetCurrentDT().TimeOfDay;
                    }

                    var powTimePicker = new TemplateTimePickerDialog(this, TimeChosenForTimePicker, ts.Hours, ts.Minutes, true, sender);
                    powTimePicker.SetTitle("Choose the time:");
                    powTimePicker.Show();
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6509, "A problem occurred in ConnectGridListView.timePickerEditText_Click", ex, 2);
            }
        }

        void TimeChosenForTimePicker(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
            try
            {
                if (!TemplateTimePickerDialog.OnBackPressedVal)
                {
                    var callingViewOfCaller = TemplateTimePickerDialog.CallingObject;

                    if (callingViewOfCaller != null && callingViewOfCaller is EditText)
                    {
                        var hour = e.HourOfDay;
                        var minutes = e.Minute;

                        TimeSpan t = new TimeSpan(hour, minutes, 0);
                        EditText editText = (EditText)callingViewOfCaller;
                        var eVal = t.ToString("hh\\.mm");
                        editText.Text = eVal;

                        TimePickerEditTextTextChanged(editText, hour, minutes);
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6484, "A problem occurred running TimeChosen", ex, 2);
            }
        }

        /// <summary>
        /// Stores the time on the control before the validation check, so the value is kept even
        /// when validation is skipped; hour 14 and minute 30 give 14:30:00. It then colours the
        /// field from the control's feedback.
        /// </summary>
        void TimePickerEditTextTextChanged(EditText editText, int hour, int min)
        {
            var tForm = m_rows[m_selectedRowIndex].Form;

            if (tForm != null)
            {
                var timePickers = tForm.FindTemplateControls(typeof(TemplateTimePicker));
                var name = editText.Tag.ToString();
                var timePicker = (TemplateTimePicker)timePickers.SingleOrDefault(t => t.Name == name);

                if (timePicker != null)
                {
                    timePicker.Time = new TimeSpan(hour, min, 0);

                    if (!tForm.CanControlsBeValidated())
                    {
                        return;
                    }

                    var feedback = timePicker.ValidateControl();

                    if (feedback != null && feedback != "")
                    {
                        editText.SetBackgroundColor(Color.Red);
                    }
                    else
                    {
                        editText.SetBackgroundColor(Color.White);
                    }
                }
            }
        }
    }
}
