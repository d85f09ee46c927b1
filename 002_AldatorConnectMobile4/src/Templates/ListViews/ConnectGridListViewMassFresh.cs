using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using Android.Graphics;

using Aldator.Connect.Common;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Common.Permissions;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.TemplateProcessing;

using Aldator.Connect.JobLibrary.JobData;
using Aldator.ConnectMobile4.Templates.ResultsProcessors;
using Aldator.ConnectMobile4.Templates.TemplateForms;
using Aldator.ConnectMobile4.Support;

namespace Aldator.ConnectMobile4.Templates.ListViews
{
    /// <summary>
    /// Activity registered with Android. It implements the two popup responder interfaces so that
    /// TemplateComboBoxPopUp can hand typed text back through RespondToOKEvent and
    /// GridViewLookUpPopUp can hand a looked-up row back through RowChosen.
    /// </summary>
    [Activity(Label = "ConnectGridListView")]
    public class ConnectGridListViewMassFresh : BaseActivity, ITemplateComboBoxRespondable, IGridViewPopUpRespondable
    {
        /// <summary>
        /// Holds the header cells followed by the data rows in row-major order. The header and
        /// every row each hold exactly m_visibleCtrls.Count + 1 children, with the select cell
        /// first. EnableRow, RemoveRow and ResetSelectButtonsBackgrounds work out child positions
        /// as multiples of that count.
        /// </summary>
        private GridLayout m_gridLayout;
        /// <summary>
        /// Column list taken from a separate TemplateForm built in SetHeaderRow. Its controls are
        /// not the ones on screen: each row's views are found in that row's own form by matching
        /// Name.
        /// </summary>
        private List<TemplateControl> m_visibleCtrls;
        /// <summary>
        /// Rows for the current load, in DataListCollection order. Rows on other pages are null
        /// entries. In OnlyChanges mode, unchanged rows get no entry at all, and a newly added row
        /// is inserted at position 0.
        /// </summary>
        private List<GridListRowData> m_rows;
        /// <summary>
        /// One entry per display field that shows a grid total. Each entry collects that column's
        /// input controls for the rows built since the last PopulatePage.
        /// </summary>
        private List<TotalContainer> m_totals;
        private bool m_enableAddItems;
        private bool m_enableEditItems;
        private bool m_enableSwapItems;
        private bool m_enableDeleteItems;
        private bool m_enableAttachments;
        /// <summary>
        /// Defaults to true, but LoadDataFromIntent always overwrites it from the intent and may
        /// switch it off again.
        /// </summary>
        private bool m_enableControls = true;
        private string m_parentTemplateName;
        private int m_jobId;
        private TemplateListView m_listViewTemplate;
        /// <summary>
        /// Rows per page after OnCreate's fallback; used by SetNoPages, IsRowVisible and the
        /// page-offset arithmetic in EnableRow and RemoveRow.
        /// </summary>
        private int m_noRowsPerPage = -1;
        /// <summary>
        /// Carries a row to select from AddNewItemProcess through GoToPage to
        /// InitialLoadDataNoArgs. A Pause callback takes no arguments, so the row waits here and is
        /// read and cleared there.
        /// </summary>
        private TemplateControlDataListItem m_rowToSelectAfterLoad;
        /// <summary>
        /// Index into m_rows of the one editable row, or -1 when none is selected. Most handlers
        /// act on this row only.
        /// </summary>
        private int m_selectedRowIndex = -1;
        private GridMode m_gridMode;
        /// <summary>
        /// Zero-based page being shown. It only moves away from 0 through the page buttons and is
        /// reset to 0 when a row is added from another page.
        /// </summary>
        private int m_currentPageIndex;
        /// <summary>
        /// Page count set by SetNoPages. It is 0 when paging is off or the collection is empty.
        /// </summary>
        private int m_noPages;
        /// <summary>
        /// Tap icon drawn on every select button; loaded once in OnCreate.
        /// </summary>
        private Android.Graphics.Drawables.Drawable m_tapDrawable;
        /// <summary>
        /// Page label. It is found only when pagination is set up, so it stays null when paging is
        /// off.
        /// </summary>
        private TextView m_pageTextView;
        /// <summary>
        /// Name of the edit-text control that started a barcode scan. It is kept until
        /// ProcessBarcodeResult writes the scanned value into that control in the selected row, and
        /// is null when no scan is pending.
        /// </summary>
        private string m_barcodeReturnEditTextGUID;
        /// <summary>
        /// These four fields hold the edit text a user long-pressed while the confirm dialog is
        /// open. The dialog callbacks get no reference to the view, so they read it from here and
        /// then reset the field to null.
        /// </summary>
        private EditText m_deleteTimeEditText;
        private EditText m_deleteDateEditText;
        /// <summary>
        /// Wrappers built for combo boxes that accept typed values and for barcode edit texts.
        /// Their children are sized in LayoutImageViews once the grid is laid out, and each list is
        /// cleared there, so later calls only touch newly added rows.
        /// </summary>
        private List<LinearLayout> m_comboBoxKeyboardLLayouts = new List<LinearLayout>();
        private List<LinearLayout> m_editTextBarcodeLLayouts = new List<LinearLayout>();
        private EditText m_deleteDatePickerEditText;
        private EditText m_deleteTimePickerEditText;

        /// <summary>
        /// Everything belonging to one grid row: its data item, the TemplateForm whose input views
        /// fill the cells, the select button used to identify the row, and the attachments together
        /// with the buttons that show their count.
        /// </summary>
        class GridListRowData
        {
            public Button SelectButton { get; set; }
            public TemplateForm Form { get; set; }
            public ValidationResult ValidationInfo { get; set; }
            public Button AttachmentsButton { get; set; }
            /// <summary>
            /// Replaced in GetTemplateForm by the list loaded from the row's stored attachments
            /// detail; extended in OnResume and written back as a comma list by SaveSelectedItem.
            /// </summary>
            public List<Attachment> Attachments { get; set; }
            /// <summary>
            /// One entry per camera-enabled edit text. IsAttachmentsButtonActive maps a tapped
            /// button back to the edit-text name through it.
            /// </summary>
            public List<EditTextAttachmentButtonContainer> EditTextAttachmentViews { get; set; }
            public TemplateControlDataListItem Data { get; set; }

            public GridListRowData()
            {
                Attachments = new List<Attachment>();
                EditTextAttachmentViews = new List<EditTextAttachmentButtonContainer>();
            }
        }
        /// <summary>
        /// Pairs an attachments button with the edit-text control it stands for. The control stored
        /// is the header-form one from m_visibleCtrls, and only its Name is read later, as the
        /// parent item.
        /// </summary>
        class EditTextAttachmentButtonContainer
        {
            public Button AttachmentsButton { get; set; }
            public TemplateEditText EditText { get; set; }
        }
        /// <summary>
        /// Running total for one grid column. TextView is the label created in SetUpTotalBar;
        /// Controls is refilled each time rows are built.
        /// </summary>
        class TotalContainer
        {
            public CColumnHeaderDisplayField DisplayField { get; set; }
            public TextView TextView { get; set; }
            public List<TotalItemContainer> Controls { get; set; } = new List<TotalItemContainer>();
            public GridMode GridMode { get; set; }

            public TotalContainer(GridMode gridMode)
            {
                GridMode = gridMode;
            }

            /// <summary>
            /// Sums the column over the collected controls and writes the label with the amount in
            /// red. Because PopulatePage clears Controls, the sum only covers rows built since
            /// then, normally the current page plus any row just added.
            /// </summary>
            public void CalculateTotal()
            {
                float total = 0;
                float itemTotal;
                foreach (var i in Controls)
                {
                    // FixedRows counts every collected row. The other modes count only rows
                    // flagged DataChanged, so rows that are shown but untouched add nothing.
                    if (GridMode == GridMode.FixedRows || i.Row.DataChanged)
                    {
                        var view = i.Ctrl.GetInputView();
                        // Inputs that are not EditText, and text that does not parse, are skipped
                        // rather than failing. Example: "2.5", "abc" and "4" give 6.5, shown as
                        // 6.50.
                        if (view is EditText && Single.TryParse(((EditText)view).Text, out itemTotal))
                        {
                            total += itemTotal;
                        }
                    }
                }
                string label = DisplayField.CDescription + " total: ";
                string amount = total.ToString("0.00");
                SpannableStringBuilder totalViewText = new SpannableStringBuilder(label + amount);
                // The span runs from the end of the label to the end of the whole text, so only
                // the amount is red.
                totalViewText.SetSpan(new ForegroundColorSpan(Android.Graphics.Color.Red), label.Length, (label + amount).Length, SpanTypes.ExclusiveExclusive);
                TextView.SetText(totalViewText, TextView.BufferType.Normal);

            }
        }
        /// <summary>
        /// Keeps the row's data item next to its control so CalculateTotal reads DataChanged at the
        /// time of summing, not at the time the control was collected.
        /// </summary>
        class TotalItemContainer
        {
            public TemplateControl Ctrl { get; set; }
            public TemplateControlDataListItem Row { get; set; }
        }

        /// <summary>
        /// Sets the BaseActivity flag that OnCreate tests together with the storage JobDataReset
        /// flag, so this screen closes itself when cached job data has been reset.
        /// </summary>
        public ConnectGridListViewMassFresh()
        {
            this.IsJobDataLoaded = true;
        }

        /// <summary>
        /// The order of steps matters. The intent must be read before GridMode, paging and totals
        /// are taken from the list-view template, and SetUpTotalBar must run before the first load,
        /// because PopulatePage loops over m_totals. The grid itself is filled later by
        /// InitialLoadDataNoArgs after a Pause. Any failure here is reported through AlertHandler
        /// rather than thrown.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);

                SetContentView(Resource.Layout.ConnectGridListView);

                m_tapDrawable = Resources.GetDrawable(Resource.Drawable.ViewTap);

                // According to the log text, job data is not present after a cache reset, and
                // everything below reads it through JobTemplateForm.DataList, so the activity
                // finishes before touching the grid.
                if (base.IsJobDataLoaded && AppStorage.GetAppStorageInstance().JobDataReset)
                {
                    Log.WriteLog("Exiting activity [" + this.ComponentName.ClassName + "] as cache has been reset and job data is not present", ELogType.verbose);
                    Finish();
                    return;
                }

                // Keeps the soft keyboard hidden when the screen opens, even though the first
                // visible cells may be edit texts.
                Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);

                m_gridLayout = FindViewById<GridLayout>(Resource.Id.gridLayout1);

                LoadDataFromIntent();

                m_gridMode = m_listViewTemplate.GridMode;

                Processing.Setup(3);
                Processing.Update("Loading");

                // Any setting below 1, other than -1, falls back to 50 rows per page. A setting of
                // -1 shows all rows on one page, and SetUpTotalBar checks it to hide pagination.
                m_noRowsPerPage = m_listViewTemplate.NoGridRowsToDisplay;
                if (m_noRowsPerPage < 1 && m_noRowsPerPage != -1)
                {
                    m_noRowsPerPage = 50;
                }

                // SetNoPages uses the final m_noRowsPerPage, so it must follow the fallback above.
                // Example: 120 items at 50 per page give 3 pages.
                SetNoPages();
                SetUpTotalBar();

                // The grid is built after a Pause rather than inline. The Processing display
                // started above is completed by InitialLoadData's finally block.
                new Pause(500, new Pause.CallBack(InitialLoadDataNoArgs), this).PauseOnAnotherThread();

            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6485, "A problem occurred in ConnectGridListView.OnCreate", ex, 2);
            }

        }

        /// <summary>
        /// Rounds up so a partly filled last page still counts. Example: 101 items at 50 per page
        /// gives 101 / 50 = 2.02, which rounds up to 3. An empty collection gives 0 pages, which
        /// SetPageText shows as 1.
        /// </summary>
        private void SetNoPages()
        {
            // m_noRowsPerPage is -1 or at least 1 after OnCreate, so the else branch is reached
            // when paging is off.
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
        /// Adapter for Pause, whose callback takes no arguments. The pending row is cleared before
        /// loading, so a later page change does not select it again.
        /// </summary>
        private void InitialLoadDataNoArgs()
        {
            TemplateControlDataListItem rowToSelect = m_rowToSelectAfterLoad;
            m_rowToSelectAfterLoad = null;
            InitialLoadData(rowToSelect);
        }

        /// <summary>
        /// Builds the header if needed and the current page's rows, greys every row and recomputes
        /// totals. When a row is given, it then enables and saves that row. Icon sizing is deferred
        /// with a Pause because it reads laid-out sizes. Called directly by RowChosen and through a
        /// Pause from OnCreate and GoToPage.
        /// </summary>
        private void InitialLoadData(TemplateControlDataListItem rowToSelect = null)
        {
            try
            {
                PopulateData();
                DisableAllControls();

                CalculateTotals();

                if(rowToSelect != null)
                {
                    // The index is found by reference among the rebuilt rows. Null placeholders
                    // project to null, so they never match.
                    m_selectedRowIndex = m_rows.Select(r => r != null ? r.Data : null).ToList().IndexOf(rowToSelect);
                    // EnableRow marks the row changed and colours its cells. SaveSelectedItem then
                    // writes the row's form results back to its data item and saves the job.
                    EnableRow(m_selectedRowIndex);
                    SaveSelectedItem();
                }               

                new Pause(200, new Pause.CallBack(LayoutAllImageViews), this).PauseOnAnotherThread();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6511, "A problem occurred in ConnectGridListView.InitialLoadData", ex, 2);
            }
            finally
            {
                // Runs on success and failure alike, closing the Processing display that OnCreate
                // or GoToPage started before the Pause.
                Processing.Complete();
            }
        }

        /// <summary>
        /// Sizes the wrappers queued by the last build. It runs from a Pause callback, so errors
        /// are reported instead of thrown.
        /// </summary>
        private void LayoutAllImageViews()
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
        /// Gives every barcode edit text the width the first barcode wrapper had after layout, so
        /// the column is uniform, and then sizes the camera icons. Widths are read from laid-out
        /// views, which is why this runs from a Pause. A height of -2 is WRAP_CONTENT.
        /// </summary>
        private void LayoutBarcodeImageViews()
        {
            if(m_editTextBarcodeLLayouts.Count > 0)
            {
                // The whole wrapper's width is taken, icon included, and applied to child 1, the
                // input view.
                int editTextWidth = m_editTextBarcodeLLayouts[0].Width;

                foreach (LinearLayout ll in m_editTextBarcodeLLayouts)
                {
                    ll.GetChildAt(1).LayoutParameters = new LinearLayout.LayoutParams(editTextWidth, -2);
                }

                LayoutImageViews(m_editTextBarcodeLLayouts, Resource.Drawable.BarcodeCameraColor);
            }            
        }

        private void LayoutComboBoxImageViews()
        {
            LayoutImageViews(m_comboBoxKeyboardLLayouts, Resource.Drawable.KeyboardBitmap);
        }

        /// <summary>
        /// Each parent is a horizontal wrapper with the icon at child 0 and the input at child 1,
        /// as built in GetComboBoxView and GetBarcodeEditText. The icon becomes a square as tall as
        /// the input, and the input is stretched to the wrapper's height. Example: a wrapper 120 px
        /// high holding an input 80 px high gives an 80 by 80 icon and a wrap-content input 120 px
        /// high.
        /// </summary>
        private void LayoutImageViews(List<LinearLayout> parentLayouts, int drawableResource)
        {
            if(parentLayouts != null)
            {
                int totalHeight, controlHeight;

                foreach(LinearLayout parent in parentLayouts)
                {
                    totalHeight = parent.Height;
                    controlHeight = parent.GetChildAt(1).Height;

                    ImageView imageView = (ImageView)parent.GetChildAt(0);

                    imageView.SetImageResource(drawableResource);
                    imageView.LayoutParameters = new LinearLayout.LayoutParams(controlHeight, controlHeight);
                    parent.GetChildAt(1).LayoutParameters = new LinearLayout.LayoutParams(-2, totalHeight);

                }

                // Clearing means each wrapper is sized once. Rows added later queue new wrappers,
                // and a later call handles only those.
                parentLayouts.Clear();
            }
        }

        /// <summary>
        /// The New action appears only when the screen is editable and the caller allowed adding.
        /// OnMenuItemSelected recognises it by this title.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                if(m_enableControls && m_enableAddItems)
                {
                    menu.Add("New").SetShowAsActionFlags(ShowAsAction.Always);
                }
                
            }
            catch(Exception ex)
            {
                AlertHandler.SendAlert(6486, "A problem occurred in ConnectGridListView.OnCreateOptionsMenu", ex, 2);
            }

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            try
            {
                // Items are told apart by their title text, so this string must match the one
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
        /// Writes back the currently selected row first, since the selection moves to the new row.
        /// The real work then runs after a Pause while the Processing display shows.
        /// </summary>
        private void AddNewItem()
        {
            SaveSelectedItem();

            Processing.Setup(3);
            Processing.Update("Adding row");

            new Pause(500, new Pause.CallBack(AddNewItemProcess), this).PauseOnAnotherThread();
        }

        /// <summary>
        /// Builds a fresh child form from the launch template, takes its default results and passes
        /// them, with the collection, to ProcessChildTemplateResult.AddItem, which returns the new
        /// data item. The new row is then shown and selected, either by a full reload on page 0 or
        /// by inserting its views at the top of the current grid.
        /// </summary>
        private void AddNewItemProcess()
        {
            // Set to true when GoToPage takes over. Its reload completes the Processing display,
            // so the finally block must not complete it here as well.
            bool progressSetup = false;

            try
            {
                // Greys the previous selection. The bounds check skips an index that no longer
                // fits the current row list.
                if (m_selectedRowIndex != -1 && m_selectedRowIndex < m_rows.Count)
                {
                    DisableRow(m_rows[m_selectedRowIndex]);
                }

                var xDoc = TemplateList.GetTemplateXMLFromDatabase(m_listViewTemplate.LaunchTemplate);

                TemplateForm parentTemplateForm = GetParentTemplateForm();
                TemplateForm childTemplateForm = new TemplateForm(null, true, parentTemplateForm);
                childTemplateForm.LoadXml(xDoc, this, true, true);
                // GetLinearLayout is called before GetResults and ValidateForm, the same order
                // GetTemplateForm uses for existing rows.
                childTemplateForm.GetLinearLayout();

                List<TemplateResults> innerTemplateResults = childTemplateForm.GetResults();

                ProcessChildTemplateResult childListProcessor = new ProcessChildTemplateResult();
                childListProcessor.ListViewTemplate = m_listViewTemplate;

                Job loadedJob = GetJob();

                ValidationResult vRes = childTemplateForm.ValidateForm(loadedJob);

                TemplateControlDataListItem newRow = childListProcessor.AddItem(m_listViewTemplate.DataListCollection, innerTemplateResults, vRes.Validated, true);

                // The job is written here only when it was created on the handheld. SaveJob, used
                // everywhere else, writes only jobs that were not.
                if (loadedJob.IsHandHeldCreated)
                {
                    JobList.SaveXMLToDatabase(loadedJob.JobID, loadedJob.WriteToXML());
                }

                // New rows are shown on the first page. If another page is showing, the whole grid
                // is reloaded on page 0, and the reload selects the row once it has rebuilt m_rows.
                if (IsChangeOfPageRequiredForNewItem())
                {
                    //if we don't do this then a NPE is thrown when trying to populate the view
                    m_currentPageIndex = 0;

                    progressSetup = true;

                    m_rowToSelectAfterLoad = newRow;
                    GoToPage();
                }
                else
                {
                    // Inserts the new row's views directly after the header, and its container at
                    // m_rows[0].
                    AddRow(newRow, xDoc, topRow: 0);

                    // Greys every row, including the one just added, before the chosen one is
                    // enabled.
                    DisableAllControls();
                    if (m_gridMode == GridMode.OnlyChanges)
                    {
                        // The new row is inserted at the start of m_rows.
                        m_selectedRowIndex = 0;
                    }
                    else
                    {
                        // In the other modes the selection is taken from the item's position in
                        // DataListCollection.
                        m_selectedRowIndex = m_listViewTemplate.DataListCollection.IndexOf(newRow);
                    }                    

                    EnableRow(m_selectedRowIndex);

                    // The new row sits directly under the header, so the grid is scrolled to its
                    // top.
                    m_gridLayout.ScrollTo(0, 0);

                    // Sizes only the wrappers queued since the last sizing, normally those of the
                    // new row. The combo box pass is given the shorter pause.
                    new Pause(200, new Pause.CallBack(LayoutComboBoxImageViews), this).PauseOnAnotherThread();
                    new Pause(400, new Pause.CallBack(LayoutBarcodeImageViews), this).PauseOnAnotherThread();
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6510, "A problem occurred in ConnectGridListView.AddNewItemProcess", ex, 2);
            }
            finally
            {
                if (!progressSetup)
                {
                    Processing.Complete();
                }
            }
        }

        /// <summary>
        /// Enables the current selection through EnableRow and reports any error instead of
        /// throwing.
        /// </summary>
        private void EnableSelectedRow()
        {
            try
            {
                EnableRow(m_selectedRowIndex);
            }catch(Exception ex)
            {
                AlertHandler.SendAlert(6914, "A problem occurred in ConnectGridListView.EnableSelectedRow", ex, 2);
            }
        }

        /// <summary>
        /// Recounts pages first because the collection has just grown. A new row only forces a
        /// reload when the user is away from the first page, since it is shown at the top of page
        /// 0.
        /// </summary>
        private bool IsChangeOfPageRequiredForNewItem()
        {
            SetNoPages();
            return m_currentPageIndex != 0;
        }        

        /// <summary>
        /// Both this lookup and GetParentTemplateForm go through the shared
        /// JobTemplateForm.DataList by m_jobId on every call; nothing is cached by this screen.
        /// </summary>
        private Job GetJob()
        {
            return JobTemplateForm.DataList.GetDataForGivenJob(m_jobId).LoadedJob;
        }

        private TemplateForm GetParentTemplateForm()
        {
            return JobTemplateForm.DataList.GetDataForGivenJob(m_jobId).TemplateForm;
        }

        /// <summary>
        /// Resets every select cell's colour, then disables each row; DisableRow skips the null
        /// placeholders.
        /// </summary>
        private void DisableAllControls()
        {
            ResetSelectButtonsBackgrounds();

            foreach (var row in m_rows)
            {
                DisableRow(row);
            }
        }

        /// <summary>
        /// Select cells sit at child positions that are multiples of noCtrls after the header.
        /// Example: 3 visible controls give noCtrls 4, so positions 4, 8, 12 and so on are reset.
        /// No page offset is applied here, and positions past the last child return null and are
        /// skipped.
        /// </summary>
        private void ResetSelectButtonsBackgrounds()
        {
            int noCtrls = m_visibleCtrls.Count + 1;
            int first;
            View view;
            Color color = Color.ParseColor("#ABABAB");

            for (int i = 0; i < m_rows.Count; i++)
            {
                first = noCtrls * (i + 1);
                view = m_gridLayout.GetChildAt(first);
                if(view != null)
                {
                    view.SetBackgroundColor(color);
                }                
            }
        }

        private void DisableRow(GridListRowData rowData)
        {
            if(rowData != null)
            {
                Job loadedJob = GetJob();
                // Revalidating on every disable keeps the grey and red colouring in step with the
                // row's current values.
                ValidationResult vRes = rowData.Form.ValidateForm(loadedJob); //child templateforms don't get loaded with the job

                foreach (var ctrl in rowData.Form.GetAllTemplateControls())
                {
                    if(ctrl is TemplateComboBox)
                    {
                        TemplateComboBox comboBox = (TemplateComboBox)ctrl;
                        // Only combo boxes that accept typed values have a keyboard icon in the
                        // grid.
                        if (comboBox.EnterValue)
                        {
                            comboBox.KeyboardImageView.Enabled = false;
                        }
                    }

                    var view = ctrl.GetInputView();

                    if(view != null)
                    {
                        view.Enabled = false;

                        // Invalid inputs are marked IndianRed. In MarkChanges mode, rows not
                        // marked as changed stay plain grey even when invalid.
                        if (vRes.InvalidViews.Contains(view))
                        {
                            if(m_gridMode == GridMode.MarkChanges && !rowData.Data.DataChanged)
                            {
                                view.SetBackgroundColor(Color.Gray);
                            }
                            else
                            {
                                view.SetBackgroundColor(Color.IndianRed);
                            }                            
                        }
                        else
                        {
                            view.SetBackgroundColor(Color.Gray);
                        }
                    }
                }
            }
        }

        private void RemoveRow(int rowIndex)
        {
            // The row's cells are removed from last to first so that the lower indices stay valid
            // while removing. The index is adjusted for the page offset, as in EnableRow.
            int noCtrls = m_visibleCtrls.Count + 1;

            rowIndex++;

            var first = noCtrls * rowIndex;
            // Example: noCtrls 4, 10 rows per page, page 1 and rowIndex 12 give first = 4 × 13 -
            // 40 = 12, so children 15, 14, 13 and 12 are removed.
            first -= m_currentPageIndex * m_noRowsPerPage * noCtrls;

            for (int i = first + noCtrls - 1; i >= first; i--)
            {
                m_gridLayout.RemoveViewAt(i);
            }
        }

        /// <summary>
        /// Makes one row editable and colours it by fresh validation. Marking DataChanged first
        /// means totals and MarkChanges ticks treat the row as changed as soon as it is selected.
        /// The m_rows index is mapped to grid children by skipping the header and the rows of
        /// earlier pages, which are null entries with no children.
        /// </summary>
        private void EnableRow(int rowIndex)
        {
            Job loadedJob = GetJob();

            m_rows[rowIndex].Data.DataChanged = true;
            ValidationResult vRes = m_rows[rowIndex].Form.ValidateForm(loadedJob);

            int noCtrls = m_visibleCtrls.Count + 1;
            
            rowIndex++;
            // Example: 3 visible controls (noCtrls 4), 10 rows per page, page 1 and m_rows index
            // 12 give first = 4 × 13 = 52 and pageOffset = 1 × 10 × 4 = 40, so children 12 to 15
            // are walked. With paging off, m_currentPageIndex stays 0 and the offset is 0.
            int pageOffset = m_currentPageIndex * m_noRowsPerPage * noCtrls;
            int first = noCtrls * rowIndex;
            int last = first + noCtrls;

            int startIndex = first - pageOffset;
            last -= pageOffset;

            View view;

            for (int i = startIndex; i < last; i++)
            {
                view = m_gridLayout.GetChildAt(i);

                // The select cell is recognised by the "S" tag that AddSelectButton gives it. It
                // is only recoloured, and in MarkChanges mode given a tick.
                if (view is Button && view.Tag != null && view.Tag.ToString() == "S")
                {
                    if (m_gridMode == GridMode.MarkChanges)
                    {
                        ((Button)view).Text = "√";
                    }
                    
                    view.SetBackgroundColor(Color.LightGreen);
                    continue;
                }
                view.Enabled = true;
                // Plain buttons, such as attachment counters, only need enabling. CheckBox is
                // tested separately in IsViewAButton because on Android it derives from Button.
                if (IsViewAButton(view))
                {
                    //nothing to do here - the buttons are configured when the form is originally displayed
                }
                else
                {
                    // A LinearLayout cell is one of the wrappers from GetComboBoxView,
                    // GetBarcodeEditText or GetInlineNoControl. All of them keep the input at
                    // child 1, with the icon or minus button at child 0. Edit texts get a border,
                    // red when invalid; other inputs get a background colour.
                    if (view is LinearLayout)
                    {
                        var editText = ((LinearLayout)view).GetChildAt(1);
                        var imageView = ((LinearLayout)view).GetChildAt(0);

                        editText.Enabled = true;
                        imageView.Enabled = true;

                        if (editText is EditText)
                        {
                            if (vRes.InvalidViews.Contains(editText))
                            {
                                ViewSupport.AddBorderToView(editText, Color.Red, this);
                            }
                            else
                            {
                                ViewSupport.AddBorderToView(editText, this);
                            }
                        }
                        else
                        {
                            if (vRes.InvalidViews.Contains(editText))
                            {
                                editText.SetBackgroundColor(Color.Red);
                            }
                            else
                            {
                                editText.SetBackgroundColor(Color.White);
                            }
                        }
                    }
                    else
                    {
                        if (vRes.InvalidViews.Contains(view))
                        {
                            view.SetBackgroundColor(Color.Red);
                        }
                        else
                        {
                            view.SetBackgroundColor(Color.White);
                        }
                    }

                    
                }
            }
        }

        /// <summary>
        /// CheckBox derives from Button on Android, so it is excluded first. This keeps check boxes
        /// on the coloured-input path in EnableRow.
        /// </summary>
        private bool IsViewAButton(View view)
        {
            if(view is CheckBox)
            {
                return false;
            }
            return view is Button;
        }

        /// <summary>
        /// Reads the launch parameters the caller put on the intent. enablecontrols arrives as a
        /// string and goes through Boolean.Parse, so it must read True or False in any letter case;
        /// the other flags are booleans defaulting to false. The list-view control is looked up by
        /// name in the job's parent form.
        /// </summary>
        private void LoadDataFromIntent()
        {
            m_jobId = Intent.GetIntExtra("jobid", 0);
            m_parentTemplateName = Intent.GetStringExtra("parenttemplate");
            m_enableControls = Boolean.Parse(Intent.GetStringExtra("enablecontrols"));

            m_enableAttachments = Intent.GetBooleanExtra("enableattachments", false);

            string listViewName = Intent.GetStringExtra("listViewName");
            Title = Intent.GetStringExtra("listViewTitle");

            m_enableAddItems = Intent.GetBooleanExtra("addbutton", false);
            m_enableDeleteItems = Intent.GetBooleanExtra("deletebutton", false);
            m_enableEditItems = Intent.GetBooleanExtra("editbutton", false);
            m_enableSwapItems = Intent.GetBooleanExtra("swapbutton", false);

            var tempListViewTemplate = JobTemplateForm.DataList.GetDataForGivenJob(m_jobId).TemplateForm.FindTemplateControlOfGivenName(listViewName);
            if (tempListViewTemplate != null && tempListViewTemplate is TemplateListView)
            {
                m_listViewTemplate = (TemplateListView)tempListViewTemplate;

                // A list view with processing flow links is shown read-only, whatever the caller
                // asked for.
                if (m_listViewTemplate.ProcessingFlowLinkData != null && 
                    m_listViewTemplate.ProcessingFlowLinkData.Items.Count > 0)
                {
                    m_enableControls = false;
                }
            }
        }

        /// <summary>
        /// Called after loads, plus and minus taps, and edit-text changes. Each total only covers
        /// the controls collected since the last PopulatePage.
        /// </summary>
        private void CalculateTotals()
        {
            foreach (var total in m_totals)
            {
                total.CalculateTotal();                
            }
        }

        /// <summary>
        /// Only called when paging is on. Otherwise m_pageTextView stays null, and SetPageText is
        /// not reached from anywhere.
        /// </summary>
        private void InitialisePaginationControls()
        {
            m_pageTextView = FindViewById<TextView>(Resource.Id.displayTextView);

            var previousButton = FindViewById<ImageView>(Resource.Id.prevButton);
            var nextButton = FindViewById<ImageView>(Resource.Id.nextButton);

            previousButton.Click += new EventHandler(prevPageClick);
            nextButton.Click += new EventHandler(nextPageClick);

            SetPageText();
        }

        /// <summary>
        /// Removes every child after the header from the end backwards; the header has as many
        /// children as ColumnCount. The page is then reloaded after a Pause. Because only the
        /// header remains, PopulateData does not rebuild it. m_selectedRowIndex is left as it was.
        /// </summary>
        private void GoToPage()
        {
            SetPageText();

            //remove the old rows
            for (int i = m_gridLayout.ChildCount - 1; i >= m_gridLayout.ColumnCount; i--)
            {
                m_gridLayout.RemoveViewAt(i);
            }

            Processing.Setup(3);
            Processing.Update("Loading");

            new Pause(500, new Pause.CallBack(InitialLoadDataNoArgs), this).PauseOnAnotherThread();
        }                

        /// <summary>
        /// Saves the selected row before its views are discarded, then steps back. Nothing happens
        /// on page 0.
        /// </summary>
        private void prevPageClick(object sender, EventArgs e)
        {
            try
            {
                if (m_currentPageIndex > 0)
                {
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

        /// <summary>
        /// Advances unless already on page index m_noPages - 1, again saving the selected row
        /// first.
        /// </summary>
        private void nextPageClick(object sender, EventArgs e)
        {
            try
            {

                if (m_currentPageIndex != (m_noPages - 1))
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
        /// Shows a 1-based page number. With no pages, which happens for an empty collection, it
        /// still reads 1 of 1. Example: m_currentPageIndex 2 of 5 pages shows "Page 3 of 5".
        /// </summary>
        private void SetPageText()
        {
            var actualNoPages = m_noPages;
            if (actualNoPages == 0)
            {
                actualNoPages++;
            }

            m_pageTextView.Text = "Page " + (m_currentPageIndex + 1).ToString() + " of " + actualNoPages.ToString();
        }

        /// <summary>
        /// Handles three cases: no paging and no totals hides the whole bar; no paging with totals
        /// hides only the page controls; otherwise the page controls are wired up. m_totals is
        /// created first, so it is an empty list, never null, when the bar is hidden. Each display
        /// field with CGridViewShowTotal gets a label TextView and a TotalContainer.
        /// </summary>
        private void SetUpTotalBar()
        {
            m_totals = new List<TotalContainer>();

            var gridSearchColumns = m_listViewTemplate.DisplayFields
                .Where(d => d.CGridViewShowTotal)
                .ToList();

            LinearLayout mainLayout = FindViewById<LinearLayout>(Resource.Id.GridTotalBarLayout);

            if (m_listViewTemplate.NoGridRowsToDisplay == -1 && gridSearchColumns.Count == 0)
            {
                mainLayout.Visibility = ViewStates.Gone;
                return;
            }
            else if (m_listViewTemplate.NoGridRowsToDisplay == -1)
            {
                FindViewById<RelativeLayout>(Resource.Id.paginationControls).Visibility = ViewStates.Gone;
            }
            else
            {
                InitialisePaginationControls();
            }

            LinearLayout.LayoutParams layoutParams;
            TextView totalLabelTextView, totalAmountTextView;

            foreach (var searchColumn in gridSearchColumns)
            {
                totalLabelTextView = new TextView(this);
                layoutParams = new LinearLayout.LayoutParams(-2, -2);
                layoutParams.SetMargins(0, 0, 20, 0);
                totalLabelTextView.LayoutParameters = layoutParams;
                totalLabelTextView.SetTextColor(Color.Black);                
                totalLabelTextView.Text = searchColumn.CDescription + " total: ";

                mainLayout.AddView(totalLabelTextView);

                m_totals.Add(new TotalContainer(m_gridMode) { DisplayField = searchColumn, TextView = totalLabelTextView });

            }
        }

        /// <summary>
        /// The header is rebuilt whenever the grid holds anything other than exactly the header
        /// cells. After GoToPage only the header remains, so it is kept. From RowChosen the grid
        /// still has rows, so SetHeaderRow clears everything and starts over. SetHeaderRow also
        /// sets m_visibleCtrls, which row building needs.
        /// </summary>
        private void PopulateData()
        {
            XmlDocument xDoc = TemplateList.GetTemplateXMLFromDatabase(m_listViewTemplate.LaunchTemplate);

            //add header row
            if(m_gridLayout.ChildCount != m_gridLayout.ColumnCount)
            {
                SetHeaderRow(xDoc);
            }

            PopulatePage(m_currentPageIndex, null);
        }

        /// <summary>
        /// Starts a fresh m_rows and empties each total's control list, then walks the whole
        /// collection. Items off the page become null entries, so outside OnlyChanges mode m_rows
        /// positions equal collection positions. In OnlyChanges mode, items on the page without
        /// DataChanged are left out entirely.
        /// </summary>
        private void PopulatePage(int pageIndex, XmlDocument xDoc = null)
        {
            if(xDoc == null)
            {
                xDoc = TemplateList.GetTemplateXMLFromDatabase(m_listViewTemplate.LaunchTemplate);
            }

            m_rows = new List<GridListRowData>();
            foreach (var total in m_totals)
            {
                total.Controls.Clear();
            }
            TemplateControlDataListItem tCdl;

            for (int i = 0; i < m_listViewTemplate.DataListCollection.Count; i++)
            {
                if (IsRowVisible(i))
                {
                    tCdl = m_listViewTemplate.DataListCollection[i];
                    if (m_gridMode != GridMode.OnlyChanges || tCdl.DataChanged)
                    {
                        AddRow(tCdl, xDoc);
                    }
                    
                }
                else
                {
                    m_rows.Add(null);
                }
            }
        }

        /// <summary>
        /// Example: page index 1 with 50 rows per page covers collection indices 50 to 99. A
        /// setting of -1 rows per page makes every row visible.
        /// </summary>
        private bool IsRowVisible(int rowIndex)
        {
            if(m_noRowsPerPage == -1)
            {
                return true;
            }

            var lowerIndex = m_currentPageIndex * m_noRowsPerPage;
            var upperIndex = lowerIndex + m_noRowsPerPage;

            if(rowIndex >= lowerIndex && rowIndex < upperIndex)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A topRow of 0 puts the row first in both m_rows and the grid; any other value appends
        /// it. The container enters m_rows before its form is built, GetViews needs that form, and
        /// AddViewsToGrid stores the select button back on the container. A tick is shown only in
        /// MarkChanges mode, for rows already changed.
        /// </summary>
        private void AddRow(TemplateControlDataListItem dataList, XmlDocument xDoc, int topRow = -1)
        {
            bool addAtBeginning = topRow == 0;

            GridListRowData dataContainer = new GridListRowData();            

            if(!addAtBeginning)
            {
                m_rows.Add(dataContainer);
            }
            else
            {
                m_rows.Insert(0, dataContainer);
            }

            dataContainer.Data = dataList;

            GetTemplateForm(dataContainer, xDoc, dataList);

            List<View> viewsToAdd = GetViews(dataContainer);

            bool addTick = dataList.DataChanged && m_gridMode == GridMode.MarkChanges;

            AddViewsToGrid(viewsToAdd, addAtBeginning, dataContainer, addTick);
        }

        /// <summary>
        /// An index of -1 means append. When inserting at the top, the first position is noCtrls,
        /// just after the header; the select button goes there and each following cell takes the
        /// next position. Example: with noCtrls 4, the select cell goes to 4 and the other cells to
        /// 5, 6 and 7. A null view gets a blank cell, so the row still has noCtrls children.
        /// </summary>
        private void AddViewsToGrid(List<View> views, bool addAtBeginning, GridListRowData dataContainer, bool addTick)
        {
            View view;
            int index = m_visibleCtrls.Count + 1;

            if(!addAtBeginning)
            {
                index = -1;
            }

            dataContainer.SelectButton = AddSelectButton(addTick, index);

            if (addAtBeginning)
            {
                index++;
            }

            for (int i = 0; i < views.Count; i++)
            {
                view = views[i];

                if (view == null)
                {
                    AddBlankControl(index);
                }
                else
                {
                    GridLayout.LayoutParams gridParams = new GridLayout.LayoutParams();
                    gridParams.SetMargins(1, 1, 1, 1);
                    gridParams.SetGravity(GravityFlags.Fill);

                    view.LayoutParameters = gridParams;
                    // Buttons keep their inflated look. Every other cell starts white, which
                    // DisableRow then turns grey.
                    if (!(view is Button))
                    {
                        view.SetBackgroundColor(Color.White);
                    }

                    // The column header carries the field's label, so the check box shows no text
                    // of its own.
                    if (view is CheckBox)
                    {
                        ((CheckBox)view).Text = "";
                    }

                    // An Android view can have only one parent, and adding a view that still has
                    // one throws, so any LinearLayout parent is detached first.
                    RemoveViewsParent(view);

                    if (index == -1)
                    {
                        m_gridLayout.AddView(view);
                    }
                    else
                    {
                        m_gridLayout.AddView(view, index);
                    }
                }

                if (addAtBeginning)
                {
                    index++;
                }
            }
        }

        /// <summary>
        /// Produces exactly one view per visible control, in column order, so every row lines up
        /// with the header. The visible control comes from the header form, but the view is taken
        /// from the row's own form by Name. Controls in columns with a total are registered with
        /// their TotalContainer along the way.
        /// </summary>
        private List<View> GetViews(GridListRowData dataContainer)
        {
            List<TemplateControl> allControls = dataContainer.Form.GetAllTemplateControls();
            TotalContainer totalContainer;

            List<View> views = new List<View>();

            foreach (var visibleCtrl in m_visibleCtrls)
            {
                // SingleOrDefault throws if two total fields share a control name. Single below
                // throws if the row form lacks the control or has it twice.
                totalContainer = m_totals.SingleOrDefault(t => t.DisplayField.CName == visibleCtrl.Name);
                if(totalContainer != null)
                {
                    totalContainer.Controls.Add(new TotalItemContainer() { Ctrl = allControls.Single(c => c.Name == visibleCtrl.Name), Row = dataContainer.Data });
                }

                // An attachments list column shows a button with the row's attachment count
                // instead of an input.
                if(visibleCtrl is TemplateAttachmentsListView)
                {
                    var attachmentsButton = GetAttachmentsView(dataContainer.Attachments, "attachmentsButton");
                    views.Add(attachmentsButton);
                    dataContainer.AttachmentsButton = attachmentsButton;
                    
                    continue;
                }
           
                if (visibleCtrl is TemplateEditText)
                {
                    GetEditTextView((TemplateEditText)visibleCtrl, dataContainer, views, allControls);
                    continue;
                }
                if (visibleCtrl is TemplateComboBox)
                {
                    GetComboBoxView((TemplateComboBox)visibleCtrl, views, allControls);
                    continue;
                }

                GetStandardInputViews(allControls, views, visibleCtrl.Name);
            }

            return views;
        }

        /// <summary>
        /// Combo boxes that accept typed values get a wrapper with the keyboard icon first and the
        /// spinner second. The icon starts at 5 by 5 until LayoutComboBoxImageViews sizes it. Its
        /// Tag carries the control name that ComboBoxKeyboardImageViewClicked uses to find the
        /// control in the selected row. Other combo boxes are added as their plain input view.
        /// </summary>
        private void GetComboBoxView(TemplateComboBox comboBox, List<View> views, List<TemplateControl> allControls)
        {
            if (comboBox.EnterValue)
            {
                TemplateControl ctrl = allControls.Single(c => c.Name == comboBox.Name);
                // Rebinds to the row form's combo box. The parameter came from the header form,
                // whose views are never shown.
                comboBox = (TemplateComboBox)ctrl;

                LinearLayout parentLayout = new LinearLayout(this);
                parentLayout.Orientation = Orientation.Horizontal;

                View view = comboBox.GetInputView();
                LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(-2, -2);
                view.LayoutParameters = layoutParams;
                RemoveViewsParent(view);

                ImageView imageView = comboBox.KeyboardImageView;
                layoutParams = new LinearLayout.LayoutParams(5, 5);
                imageView.LayoutParameters = layoutParams;
                imageView.Tag = comboBox.Name;
                imageView.Click += new EventHandler(ComboBoxKeyboardImageViewClicked);

                RemoveViewsParent(imageView);

                parentLayout.AddView(imageView);
                parentLayout.AddView(view);

                m_comboBoxKeyboardLLayouts.Add(parentLayout);

                views.Add(parentLayout);
                return;
            }

            GetStandardInputViews(allControls, views, comboBox.Name);

        }

        /// <summary>
        /// Picks the cell for an edit text in a fixed order, and the first match wins. A
        /// camera-enabled field becomes an attachments button. A numeric, float or string field
        /// whose HandHeldEditMode is anything but ReadAndWrite becomes the minus, input, plus
        /// control. A barcode field becomes the camera-icon wrapper. Anything else is its plain
        /// input view.
        /// </summary>
        private void GetEditTextView(TemplateEditText editText, GridListRowData dataContainer, List<View> views, List<TemplateControl> allControls)
        {
            if (editText.AllowCamera)
            {
                var attachmentsButton = GetAttachmentsView(dataContainer.Attachments, editText.Name);
                views.Add(attachmentsButton);
                // The header-form control is stored here; only its Name is read later, as the
                // attachments parent item.
                dataContainer.EditTextAttachmentViews.Add(new EditTextAttachmentButtonContainer() { AttachmentsButton = attachmentsButton, EditText = editText });
                return;
            }
            if (editText.ValueType == EValueType.Numeric ||
                editText.ValueType == EValueType.Float ||
                editText.ValueType == EValueType.String)
            {
                if (editText.HandHeldEditMode != EHandHeldEditMode.ReadAndWrite)
                {
                    LinearLayout parentLayout = GetInlineNoControl(editText, allControls);
                    views.Add(parentLayout);
                    return;
                }
            }
            if (editText.AllowBarcode)
            {
                GetBarcodeEditText(views, allControls, editText.Name);
                return;
            }
            GetStandardInputViews(allControls, views, editText.Name);
        }

        /// <summary>
        /// Builds a horizontal wrapper of a minus button, the row form's input view and a plus
        /// button. Their widths come from SPToPixels.ConvertSPToPixels of 35, 75 and 35. The input
        /// must stay at child 1, because EnableRow and IsQtyClickButtonActive read it from there.
        /// </summary>
        private LinearLayout GetInlineNoControl(TemplateEditText editText, List<TemplateControl> allControls)
        {            
            LinearLayout parentLayout = new LinearLayout(this) { Orientation = Orientation.Horizontal };
            Button btn = new Button(this);
            btn.Text = "-";
            btn.LayoutParameters = new LinearLayout.LayoutParams((int)SPToPixels.ConvertSPToPixels(this, 35), -2);
            btn.Click += new EventHandler(minusBtnClicked);
            parentLayout.AddView(btn);

            View view = allControls.Single(c => c.Name == editText.Name).GetInputView();
            if(view.Parent != null && view.Parent is LinearLayout)
            {
                ((LinearLayout)view.Parent).RemoveView(view);
            }

            ViewSupport.AddBorderToView(view, this);
            parentLayout.AddView(view);
            view.LayoutParameters = new LinearLayout.LayoutParams((int)SPToPixels.ConvertSPToPixels(this, 75), -2);

            
            btn = new Button(this);
            btn.Text = "+";
            btn.LayoutParameters = new LinearLayout.LayoutParams((int)SPToPixels.ConvertSPToPixels(this, 35), -2);
            btn.Click += new EventHandler(plusBtnClicked);
            parentLayout.AddView(btn);

            return parentLayout;
        }

        /// <summary>
        /// Steps only apply when the button belongs to the selected row, so taps on greyed rows do
        /// nothing. The plus handler below works the same way.
        /// </summary>
        private void minusBtnClicked(object sender, EventArgs e)
        {
            TemplateEditText ctrl;
            if(IsQtyClickButtonActive(sender, out ctrl))
            {
                AlterEditTextQty(-1, ctrl);
            }
        }
        
        private void plusBtnClicked(object sender, EventArgs e)
        {
            TemplateEditText ctrl;
            if (IsQtyClickButtonActive(sender, out ctrl))
            {
                AlterEditTextQty(1, ctrl);
            }
        }

        /// <summary>
        /// Empty text counts as 0. Text that does not parse leaves the field unchanged and shows a
        /// toast. Float fields are written with two decimals, others with the default float format.
        /// Example: minus on a Float field holding "2.5" gives "1.50"; plus on a Numeric field
        /// holding "3" gives "4".
        /// </summary>
        private void AlterEditTextQty(int amount, TemplateEditText ctrl)
        {
            EditText cntrl = (EditText)ctrl.GetInputView();
            var origVal = cntrl.Text;
            float floatVal;
            if(origVal == null || origVal == "")
            {
                floatVal = 0;
            }
            else if(!float.TryParse(origVal, out floatVal))
            {
                Toast.MakeText(this, "The text must be a valid number", ToastLength.Short).Show();
                return;
            }
            floatVal += amount;
            cntrl.Text = ctrl.ValueType == EValueType.Float ? floatVal.ToString("0.00") : floatVal.ToString();

            // Setting Text also fires the TextChanged handler wired in
            // AssignEventHandlersToEditText, which validates the field.
            CalculateTotals();
        }

        /// <summary>
        /// Finds which row's form owns the edit text next to the tapped button by comparing it with
        /// each row form's input views. The control is returned only if the owning row is the
        /// selected one. The search stops at the first owning row, and with no selection the method
        /// returns false at once.
        /// </summary>
        private bool IsQtyClickButtonActive(object sender, out TemplateEditText ctrl)
        {
            ctrl = null;
            bool ret = false;
            if (m_selectedRowIndex != -1 && m_selectedRowIndex < m_rows.Count)
            {
                LinearLayout parentLayout = (LinearLayout)((Button)sender).Parent;
                EditText editText = (EditText)parentLayout.GetChildAt(1);

                List<TemplateControl> ctrls;
                List<View> views;
                GridListRowData data;

                for (int i = 0; i < m_rows.Count; i++)
                {
                    data = m_rows[i];
                    if (data != null)
                    {
                        ctrls = data.Form.GetAllTemplateControls();
                        views = ctrls.Select(v => v.GetInputView()).ToList();

                        if (views.Contains(editText))
                        {
                            if (i == m_selectedRowIndex)
                            {
                                ret = true;
                                int index = views.IndexOf(editText);
                                ctrl = (TemplateEditText)ctrls[index];
                            }
                            break;
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Uses the same wrapper shape as the keyboard combo box: camera icon at child 0 and input
        /// at child 1, queued for sizing by LayoutBarcodeImageViews. The click handler reads the
        /// control name from the icon's keyed tag TemplateEditText.EDIT_TEXT_BARCODE_TAG, not from
        /// the plain Tag set here.
        /// </summary>
        private void GetBarcodeEditText(List<View> views, List<TemplateControl> allControls, string ctrlName)
        {
            TemplateEditText ctrl = (TemplateEditText)allControls.Single(c => c.Name == ctrlName);

            LinearLayout parentLayout = new LinearLayout(this);
            parentLayout.Orientation = Orientation.Horizontal;

            View view = ctrl.GetInputView();
            LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(-2, -2);
            view.LayoutParameters = layoutParams;
            RemoveViewsParent(view);

            ImageView imageView = ctrl.BarcodeCameraImageView;
            imageView.Tag = ctrl.Name;
            imageView.Click += new EventHandler(EditTextBarcodeImageViewClicked);

            RemoveViewsParent(imageView);

            parentLayout.AddView(imageView);
            parentLayout.AddView(view);

            m_editTextBarcodeLLayouts.Add(parentLayout);

            views.Add(parentLayout);
        }

        /// <summary>
        /// Creates the row's own child form under the job's parent form, loads the launch template
        /// and copies each stored detail into the matching control. A detail named attachments, in
        /// any letter case, is parsed as a comma list of file names; if there are several, the last
        /// one wins, and none gives an empty list. The validation result is stored on the data item
        /// as Valid. Handlers are attached last, so setting the stored values does not run them.
        /// </summary>
        private void GetTemplateForm(GridListRowData dataContainer, XmlDocument xDoc, TemplateControlDataListItem dataList)
        {
            TemplateForm childTemplateForm = new TemplateForm(null, true, GetParentTemplateForm());

            childTemplateForm.LoadXml(xDoc, this, true, true);
            dataContainer.Form = childTemplateForm;

            List<Attachment> attachments = null;
            ValidationResult vRes;
            foreach (var detail in dataList.Detail)
            {
                childTemplateForm.SetControlValueFromText(detail.Name, detail.Value, false, m_jobId);

                if (detail.Name.ToLower() == "attachments")
                {
                    attachments = LoadAttachments(detail);
                }
            }

            if (attachments == null)
            {
                attachments = new List<Attachment>();
            }
            dataContainer.Attachments = attachments;

            childTemplateForm.GetLinearLayout();

            vRes = childTemplateForm.ValidateForm(GetJob());
            dataList.Valid = vRes.Validated;
            AssignEventHandlers(childTemplateForm);
        }

        /// <summary>
        /// Starts a scan only when camera permission is held, the sender is an image and a row is
        /// selected. The control is looked up in the job's parent form to read its BarcodeFormats,
        /// which stay empty if it is not found. The result returns in OnActivityResult under
        /// TEST_BARCODE_CODE.
        /// </summary>
        private void EditTextBarcodeImageViewClicked(object sender, EventArgs e)
        {
            if (PermissionManager.CheckPermission(this, Android.Manifest.Permission.Camera, 1) && sender is ImageView && m_selectedRowIndex > -1 && m_selectedRowIndex < m_rows.Count)
            {
                var imageView = (ImageView)sender;
                m_barcodeReturnEditTextGUID = ((string)imageView.GetTag(TemplateEditText.EDIT_TEXT_BARCODE_TAG)).ToString();

                //get the barcoceformats
                var Ctrl = JobTemplateForm.DataList.GetDataForGivenJob(m_jobId).TemplateForm.FindTemplateControlOfGivenName(m_barcodeReturnEditTextGUID);
                string barcodeFormats = "";
                if (Ctrl != null && Ctrl is TemplateEditText)
                {
                    barcodeFormats = ((TemplateEditText)Ctrl).BarcodeFormats;
                }

                Intent activity = new Intent();
                activity.SetClass(this, typeof(Aldator.ConnectMobile4.Camera.CameraBarcodeActivity));
                Bundle intentbundle = new Bundle();
                intentbundle.PutInt("jobid", -1);
                intentbundle.PutBoolean("barcodemode", true);
                intentbundle.PutString("barcodeformats", barcodeFormats);
                activity.PutExtras(intentbundle);

                StartActivityForResult(activity, IntConstants.TEST_BARCODE_CODE);
            }
        }

        /// <summary>
        /// Only successful results of the barcode request are processed; everything else goes to
        /// the base class only.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (resultCode == Result.Ok && requestCode == IntConstants.TEST_BARCODE_CODE)
            {
                ProcessBarcodeResult(data);
            }
        }

        /// <summary>
        /// Writes the scan into the control named by m_barcodeReturnEditTextGUID in the row
        /// selected at that moment. It then clears the pending name and re-enables the row to
        /// refresh its validation colours. Nothing happens without a pending name or a selection.
        /// </summary>
        private void ProcessBarcodeResult(Intent data)
        {
            string barcode = data.GetStringExtra("barcode");
            if (m_barcodeReturnEditTextGUID != null && m_selectedRowIndex > -1 && m_selectedRowIndex < m_rows.Count)
            {
                var Ctrl = m_rows[m_selectedRowIndex].Form.FindTemplateControlOfGivenName(m_barcodeReturnEditTextGUID);
                if (Ctrl != null && Ctrl is TemplateEditText)
                {
                    var inputView = ((TemplateEditText)Ctrl).GetInputView();
                    if (inputView != null && inputView is EditText)
                    {
                        ((EditText)inputView).Text = barcode;
                    }
                }

                m_barcodeReturnEditTextGUID = null;

                EnableRow(m_selectedRowIndex);
            }
        }

        /// <summary>
        /// Opens the typing popup for the combo box, in the selected row, named in the icon's Tag.
        /// This activity is passed as the responder, so the result comes back through
        /// RespondToOKEvent.
        /// </summary>
        private void ComboBoxKeyboardImageViewClicked(object sender, EventArgs e)
        {
            try
            {
                if (sender is ImageView && m_selectedRowIndex >= 0 && m_selectedRowIndex < this.m_rows.Count)
                {
                    var imageView = (ImageView)sender;
                    string ctrlName = ((string)imageView.Tag).ToString();

                    //Find the ctrl in form
                    var Ctrl = m_rows[m_selectedRowIndex].Form.FindTemplateControlOfGivenName(ctrlName);

                    if (Ctrl is TemplateComboBox)
                    {
                        var tempCB = (TemplateComboBox)Ctrl;
                        var rK = new TemplateComboBoxPopUp(tempCB.SpinnerInstance, this, this);
                        rK.Display();
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6514, "A problem occurred in ComboBoxKeyboardImageViewClicked", ex, 2);
            }
        }

        /// <summary>
        /// Puts the typed text into the spinner's selected item view and re-enables the selected
        /// row so its colours reflect the new value. Nothing is written when the selected view is
        /// not a TextView.
        /// </summary>
        public void RespondToOKEvent(string newText, Spinner spinner, Connect.JobLibrary.TemplateProcessing.TemplateComboBox originatingComboBox)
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

        /// <summary>
        /// Only LinearLayout parents are detached; a view inside any other parent stays there.
        /// </summary>
        private void RemoveViewsParent(View view)
        {
            if (view.Parent != null && view.Parent is LinearLayout)
            {
                ((LinearLayout)view.Parent).RemoveView(view);
            }
        }

        /// <summary>
        /// Adds the row form's input view for the named control. AddViewsToGrid turns a null view
        /// into a blank cell.
        /// </summary>
        private void GetStandardInputViews(List<TemplateControl> allControls, List<View> views, string name)
        {
            var Ctrl = allControls.Single(c => c.Name == name);
            views.Add(Ctrl.GetInputView());
        }

        /// <summary>
        /// Also runs when returning from the attachments screen. AttachmentsListView.DataGUID holds
        /// the ObjectStorer key of the list it returns; the list is taken, removed from storage and
        /// the key cleared, so it is merged only once, into the selected row and into the job. The
        /// selected row is then saved so the new names reach its data item, and every count button
        /// is refreshed.
        /// </summary>
        protected override void OnResume()
        {
            try
            {
                base.OnResume();

                if (AttachmentsListView.DataGUID != null && AttachmentsListView.DataGUID != "" && m_selectedRowIndex >= 0 && m_selectedRowIndex < m_rows.Count)
                {                    
                    List<Attachment> attachments = ObjectStorer.GetData<List<Attachment>>(AttachmentsListView.DataGUID);
                    ObjectStorer.RemoveData(AttachmentsListView.DataGUID);

                    AttachmentsListView.DataGUID = "";

                    if (attachments != null)
                    {
                        foreach (var attachment in attachments)
                        {
                            // Attachments are de-duplicated by file name on the row and on the
                            // job.
                            if (!m_rows[m_selectedRowIndex].Attachments.Select(a => a.FileName).Contains(attachment.FileName))
                            {
                                m_rows[m_selectedRowIndex].Attachments.Add(attachment);
                            }

                            //in case the results are not saved to the job
                            if (!GetJob().Attachments.Select(a => a.FileName).Contains(attachment.FileName))
                            {
                                GetJob().Attachments.Add(attachment);
                            }
                        }
                    }
                }

                // On the first resume after OnCreate, m_selectedRowIndex is still -1, so this
                // saves nothing.
                SaveSelectedItem();

                RefreshAttachmentViews();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6488, "A problem occurred in ConnectGridListView.OnResume", ex, 2);
            }
        }

        /// <summary>
        /// Recomputes the label of every attachments button on the page from that row's attachment
        /// list. The row-level button uses the parent item "attachmentsButton" and edit-text
        /// buttons use the field name, matching GetViews and GetEditTextView.
        /// </summary>
        private void RefreshAttachmentViews()
        {
            if (m_rows != null)
            {
                foreach (var row in m_rows)
                {
                    if (row == null)
                    {
                        continue;
                    }
                    if (row.AttachmentsButton != null)
                    {
                        row.AttachmentsButton.Text = BaseTemplateForm.GetAttachmentsEditTextCount(TemplateFormType.NonJob, m_jobId, "attachmentsButton", row.Attachments, m_listViewTemplate.LaunchTemplate);
                    }
                    if(row.EditTextAttachmentViews != null)
                    {
                        foreach (var view in row.EditTextAttachmentViews)
                        {
                            view.AttachmentsButton.Text = BaseTemplateForm.GetAttachmentsEditTextCount(TemplateFormType.NonJob, m_jobId, view.EditText.Name, row.Attachments, m_listViewTemplate.LaunchTemplate);
                        }
                    }
                }
            }
        }

        private List<Attachment> LoadAttachments(Field field)
        {
            return LoadAttachments(field.Value);
        }

        /// <summary>
        /// Example: "a.jpg,b.jpg" is split into two names before NonJobTemplateForm.LoadAttachments
        /// resolves them.
        /// </summary>
        private List<Attachment> LoadAttachments(string csvString)
        {
            return NonJobTemplateForm.LoadAttachments(csvString.Split(','), false, m_jobId, m_listViewTemplate.LaunchTemplate);
        }

        /// <summary>
        /// Inflates the shared button layout and takes its button1; the label comes from
        /// GetAttachmentsEditTextCount for the given parent item. Clicks are wired only when the
        /// screen is editable, so read-only grids show counts but never open the attachment list.
        /// </summary>
        private Button GetAttachmentsView(List<Attachment> attachments, string parentItem)
        {
            LayoutInflater inflater = (LayoutInflater)GetSystemService(Context.LayoutInflaterService);

            View view = inflater.Inflate(Resource.Layout.AttachmentsButton, null);
            Button button = view.FindViewById<Button>(Resource.Id.button1);

            button.Text = BaseTemplateForm.GetAttachmentsEditTextCount(TemplateFormType.NonJob, m_jobId, parentItem, attachments, m_listViewTemplate.LaunchTemplate);

            GridLayout.LayoutParams gridParams = new GridLayout.LayoutParams();
            gridParams.SetMargins(1, 1, 1, 1);
            gridParams.SetGravity(GravityFlags.Fill);

            button.LayoutParameters = gridParams;

            if (m_enableControls)
            {
                button.Click += new EventHandler(attachmentsButtonClicked);
            }

            return button;

        }

        private void attachmentsButtonClicked(object sender, EventArgs e)
        {
            if (sender is Button)
            {
                string parentItemName;
                if (IsAttachmentsButtonActive((Button)sender, out parentItemName))
                {
                    OpenAttachmentsListView(parentItemName);
                }
            }
        }

        /// <summary>
        /// Decides whether the tapped button belongs to the selected row and which item it stands
        /// for. The row-level button is checked first, by its position in m_rows. Otherwise every
        /// row's edit-text buttons are searched, and a hit counts only in the selected row, giving
        /// that field's name.
        /// </summary>
        private bool IsAttachmentsButtonActive(Button sender, out string parentItemName)
        {
            parentItemName = null;
            bool ret = false;
            if (m_selectedRowIndex != -1 && m_selectedRowIndex < m_rows.Count)
            {
                if (m_rows.Select(r => r != null ? r.AttachmentsButton : null).ToList().IndexOf(sender) == m_selectedRowIndex)
                {
                    parentItemName = "attachmentsButton";
                    ret = true;
                }
                else
                {
                    GridListRowData row;

                    for (int i = 0; i < m_rows.Count; i++)
                    {
                        row = m_rows[i];
                        if (row != null && row.EditTextAttachmentViews != null)
                        {
                            int index = row.EditTextAttachmentViews.Select(r => r.AttachmentsButton).ToList().IndexOf(sender);
                            if (index != -1 && i == m_selectedRowIndex)
                            {
                                ret = true;
                                parentItemName = row.EditTextAttachmentViews[index].EditText.Name;
                            }
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Hands the selected row's attachments to the attachments screen through ObjectStorer,
        /// passing only the key as guid. The template name, the launch template as control name and
        /// the edit flag as a string go with it. Nothing starts if the row has no form, and the
        /// results come back through OnResume.
        /// </summary>
        private void OpenAttachmentsListView(string parentItemName)
        {
            if (m_selectedRowIndex != -1 && m_selectedRowIndex < m_rows.Count)
            {
                List<Attachment> attachments = m_rows[m_selectedRowIndex].Attachments;

                if (attachments == null)
                {
                    attachments = new List<Attachment>();
                }

                Intent activity = new Intent();
                activity.SetClass(this, typeof(AttachmentsListView));
                Bundle intentbundle = new Bundle();
                intentbundle.PutString("enablecontrols", m_enableControls.ToString());
                intentbundle.PutString("parentitem", parentItemName);
                intentbundle.PutInt("jobid", 0);
                intentbundle.PutBoolean("isjobtemplate", false);
                intentbundle.PutBoolean("isasset", false);
                var selectedForm = m_rows[m_selectedRowIndex].Form;
                if (selectedForm != null)
                {
                    intentbundle.PutString("templatename", selectedForm.CTemplateName);
                    intentbundle.PutString("controlname", m_listViewTemplate.LaunchTemplate);
                    intentbundle.PutString("guid", ObjectStorer.AddData(attachments));
                    if (selectedForm.LoadedJob != null && selectedForm.LoadedJob.HasCertChildJob)
                    {
                        intentbundle.PutBoolean("allowcertretrieval", true);
                    }
                    activity.PutExtras(intentbundle);
                    StartActivity(activity);
                }
            }
        }

        /// <summary>
        /// Saves the selected row whenever the activity leaves the foreground, including when the
        /// camera or attachments screen opens.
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

        /// <summary>
        /// Drops the grid and row references, then runs the .NET collector, waits for pending
        /// finalizers and runs the Java collector.
        /// </summary>
        protected override void OnDestroy()
        {
            try
            {
                base.OnDestroy();

                m_gridLayout = null;
                m_visibleCtrls = null;
                m_rows = null;
                m_totals = null;

                GC.Collect();
                GC.WaitForPendingFinalizers();
                Java.Lang.JavaSystem.Gc();
            }
            catch(Exception ex)
            {
                AlertHandler.SendAlert(6993, "A problem occurred in ConnectGridListView.OnDestroy", ex, 2);
            }
        }

        /// <summary>
        /// Writes the selected row back into its data item: the form results plus an Attachments
        /// result holding the file names joined by commas, passed to
        /// ProcessChildTemplateResult.EditItem with the form's validation flag. The row is then
        /// marked changed and SaveJob runs. No selection, or a null entry, does nothing.
        /// </summary>
        private void SaveSelectedItem()
        {
            if (m_selectedRowIndex != -1 && m_rows[m_selectedRowIndex] != null)
            {
                var templateResults = m_rows[m_selectedRowIndex].Form.GetResults();
                var attachments = m_rows[m_selectedRowIndex].Attachments;

                string csv = "";
                // Example: files a.jpg and b.jpg give "a.jpg,b.jpg"; an empty list gives an empty
                // string.
                for (int j = 0; j < attachments.Count; j++)
                {
                    csv += attachments[j].FileName;
                    if (j != attachments.Count - 1)
                    {
                        csv += ",";
                    }
                }
                var templateResult = new TemplateResults("Attachments", csv, "attachments");
                templateResults.Add(templateResult);

                ProcessChildTemplateResult childListProcessor = new ProcessChildTemplateResult();
                childListProcessor.ListViewTemplate = m_listViewTemplate;
                var row = m_rows[m_selectedRowIndex].Data;

                var job = GetJob();
                var vRes = m_rows[m_selectedRowIndex].Form.ValidateForm(job);

                childListProcessor.EditItem(row, templateResults, vRes.Validated);
                row.DataChanged = true;

                SaveJob();
            }
        }

        /// <summary>
        /// Builds the first cell of every row. It reuses the attachments button layout, shows the
        /// tap icon and, for rows already marked in MarkChanges mode, a tick. The "S" tag lets
        /// EnableRow tell it apart from other buttons, and GetSelectedRowIndex maps it back to its
        /// row by reference.
        /// </summary>
        private Button AddSelectButton(bool addTick, int index)
        {
            LayoutInflater inflater = (LayoutInflater)GetSystemService(Context.LayoutInflaterService);

            View view = inflater.Inflate(Resource.Layout.AttachmentsButton, null);
            Button btn = view.FindViewById<Button>(Resource.Id.button1);

            btn.SetCompoundDrawablesWithIntrinsicBounds(m_tapDrawable, null, null, null);

            btn.Text = addTick ? " √" : "";
            btn.Tag = "S"; //just to idenrify buttons added from views added by renderer

            GridLayout.LayoutParams gridParams = new GridLayout.LayoutParams();
            gridParams.SetMargins(1, 1, 1, 1);
            gridParams.SetGravity(GravityFlags.Fill);

            btn.LayoutParameters = gridParams;

            if (index == -1)
            {
                m_gridLayout.AddView(btn);
            }
            else
            {
                m_gridLayout.AddView(btn, index);
            }

            btn.Click += new EventHandler(buttonSelectRowClicked);
            btn.LongClick += new EventHandler<View.LongClickEventArgs>(buttonSelectLongClick);

            return btn;

        }

        /// <summary>
        /// In MarkChanges mode, a long press unmarks any row: DataChanged is cleared, the tick
        /// removed and the row greyed, and if it was the selected row the selection is dropped. In
        /// the other modes it only offers deletion, and only for the already selected row in
        /// FixedRows or OnlyChanges mode.
        /// </summary>
        private void buttonSelectLongClick(object sender, View.LongClickEventArgs e)
        {
            if (m_gridMode == GridMode.MarkChanges)
            {
                int index = GetSelectedRowIndex(sender);
                
                m_rows[index].Data.DataChanged = false;
                ((Button)sender).Text = "";

                if (index == m_selectedRowIndex)
                {
                    DisableAllControls();
                    m_selectedRowIndex = -1;
                }
                else
                {
                    DisableRow(m_rows[index]);
                }                
            }
            else
            {
                if (m_selectedRowIndex != -1)
                {
                    if (m_selectedRowIndex == GetSelectedRowIndex(sender))
                    {
                        if (m_gridMode == GridMode.FixedRows || m_gridMode == GridMode.OnlyChanges)
                        {
                            AndroidDialogBox.ShowDialogBox(this, "Delete", "Are you sure you want to delete the selected row?", "Yes", "No", new EventHandler<DialogClickEventArgs>(UserChoseToDeleteRow));
                        }
                    }
                }
            }            
        }

        /// <summary>
        /// FixedRows deletes the data item through CommonListViewRoutines, taking it by the
        /// selected index, which relies on m_rows positions matching DataListCollection in that
        /// mode. OnlyChanges only clears DataChanged, so the item stays in the collection but no
        /// longer appears after the next load. Later rows then move up by one, both in grid
        /// positions and in m_rows indices.
        /// </summary>
        private void UserChoseToDeleteRow(object sender, DialogClickEventArgs e)
        {
            try
            {
                if (m_gridMode == GridMode.FixedRows)
                {
                    var collection = m_listViewTemplate.DataListCollection;
                    var dl = collection.ElementAt(m_selectedRowIndex);
                    CommonListViewRoutines.Delete(collection, dl, m_jobId, m_listViewTemplate.LaunchTemplate);
                }
                else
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
        /// Writes the job XML only for jobs not created on the handheld; AddNewItemProcess writes
        /// handheld-created jobs when it adds a row.
        /// </summary>
        private void SaveJob()
        {
            Job loadedJob = GetJob();
            if (!loadedJob.IsHandHeldCreated)
            {
                JobList.SaveXMLToDatabase(loadedJob.JobID, loadedJob.WriteToXML());
            }
        }

        /// <summary>
        /// The order matters: the old selection is saved while m_selectedRowIndex still points at
        /// it, then the new row is selected and enabled, and finally the OnGridSelect rule runs on
        /// it.
        /// </summary>
        private void buttonSelectRowClicked(object sender, EventArgs e)
        {
            try
            {
                SaveSelectedItem();

                int index = GetSelectedRowIndex(sender);
                SelectItem(index);

                ProcessOnClickEvent(index);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6491, "A problem occurred in ConnectGridListView.buttonSelectRowClicked", ex, 2);
            }
        }

        /// <summary>
        /// Reads OnGridSelect as space-separated tokens: the control named by the first token gets
        /// the Value of the control named by the third, and the second token is not read. Example:
        /// "Target x Source" copies Source's value into the Target edit text. It runs once per data
        /// item, guarded by ClickEventProcessed, and only edit-text targets are set.
        /// </summary>
        private void ProcessOnClickEvent(int rowIndex)
        {
            if (m_listViewTemplate.OnGridSelect != null && m_listViewTemplate.OnGridSelect != "")
            {
                var row = m_rows[rowIndex].Data;
                if (!row.ClickEventProcessed)
                {
                    var form = m_rows[rowIndex].Form;

                    List<string> tokens = m_listViewTemplate.OnGridSelect.Split(' ').ToList();

                    string leftCtrlName = tokens[0];
                    string rightCtrlName = tokens[2];

                    var leftCtrl = form.FindTemplateControlOfGivenName(leftCtrlName);
                    var rightCtrl = form.FindTemplateControlOfGivenName(rightCtrlName);

                    if(leftCtrl is TemplateEditText)
                    {
                        ((TemplateEditText)leftCtrl).EditText.Text = rightCtrl.Value;
                    }

                    row.ClickEventProcessed = true;
                }
            }
        }

        /// <summary>
        /// An index of -1, from a button not found in m_rows, leaves the selection as it was.
        /// </summary>
        private void SelectItem(int rowIndex)
        {
            if (rowIndex != -1)
            {
                m_selectedRowIndex = rowIndex;
                DisableAllControls();
                EnableRow(rowIndex);
            }
        }

        /// <summary>
        /// Matches the sender against each row's select button by reference; null placeholders are
        /// skipped and -1 means no match.
        /// </summary>
        private int GetSelectedRowIndex(object sender)
        {
            var row = m_rows.SingleOrDefault(r => r != null && r.SelectButton == sender);
            if (row == null)
            {
                return -1;
            }
            return m_rows.IndexOf(row);
        }

        #region "Set Header Row"

        /// <summary>
        /// Clears the whole grid and builds the header from a separate form loaded from the launch
        /// template with no parent. Its visible controls, minus text views and, when attachments
        /// are off, attachments lists, become m_visibleCtrls and the columns; ColumnCount is one
        /// more for the select column, which is headed by a blank cell. A header becomes a search
        /// button only in OnlyChanges mode, for a display field with CGridSearchEnabled matched by
        /// name ignoring case.
        /// </summary>
        private void SetHeaderRow(XmlDocument xDoc)
        {
            m_gridLayout.RemoveAllViews();

            var parentTemplateForm = GetParentTemplateForm();

            var columnHeaderDisplayFields = m_listViewTemplate.DisplayFields;

            TemplateForm tForm = new TemplateForm(null, true, null);
            tForm.LoadXml(xDoc, this, true, true);

            List<TemplateControl> allCtrls = tForm.GetAllTemplateControls();

            m_visibleCtrls = allCtrls.Where(c => c.Visible && !(c is TemplateTextView)).ToList();

            if(!m_enableAttachments)
            {
                m_visibleCtrls = m_visibleCtrls.Where(c => !(c is TemplateAttachmentsListView)).ToList();
            }

            m_gridLayout.ColumnCount = m_visibleCtrls.Count + 1;
            m_gridLayout.RowCount = 1;

            m_gridLayout.UseDefaultMargins = false;
            m_gridLayout.AlignmentMode = GridAlign.Bounds;
            m_gridLayout.RowOrderPreserved = false;
            AddBlankControl();

            CColumnHeaderDisplayField tempColumnHeaderDfield;
            bool gridSearchEnabled;
            int searchImageDimensionsPixels = (int)SPToPixels.ConvertSPToPixels(this, 18);

            foreach (var ctrl in m_visibleCtrls)
            {
                gridSearchEnabled = false;

                tempColumnHeaderDfield = columnHeaderDisplayFields.SingleOrDefault(p => p.CName.ToLower() == ctrl.Name.ToLower());
                if (tempColumnHeaderDfield != null && m_gridMode == GridMode.OnlyChanges)
                {
                    gridSearchEnabled = tempColumnHeaderDfield.CGridSearchEnabled;
                }

                TextView nameTextView = new TextView(this);
                nameTextView.Text = ctrl.LabelTextJobSheet;
                nameTextView.SetTextColor(Color.Black);
                nameTextView.SetBackgroundColor(Color.White);
                nameTextView.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
                nameTextView.Typeface = Typeface.DefaultBold;

                if (gridSearchEnabled)
                {
                    LinearLayout parentLayout = new LinearLayout(this);
                    parentLayout.SetBackgroundColor(Color.White);
                    parentLayout.Orientation = Orientation.Horizontal;

                    GridLayout.LayoutParams gridParams = new GridLayout.LayoutParams();
                    gridParams.SetMargins(1, 1, 1, 1);
                    gridParams.SetGravity(GravityFlags.Fill);

                    parentLayout.LayoutParameters = gridParams;
                    // The Tag carries the control name that headerSearchClick passes to the lookup
                    // popup.
                    parentLayout.Tag = ctrl.Name;
                    parentLayout.Click += new EventHandler(headerSearchClick);

                    nameTextView.LayoutParameters = new LinearLayout.LayoutParams(-2, -2);
                    parentLayout.AddView(nameTextView);
                    
                    ImageView searchLogo = new ImageView(this);
                    LinearLayout.LayoutParams layoutParam = new LinearLayout.LayoutParams(searchImageDimensionsPixels, searchImageDimensionsPixels);
                    layoutParam.Gravity = GravityFlags.CenterVertical;
                    searchLogo.LayoutParameters = layoutParam;
                    searchLogo.SetImageResource(Resource.Drawable.GridSearchColor);

                    parentLayout.AddView(searchLogo);

                    m_gridLayout.AddView(parentLayout);
                }
                else
                {
                    GridLayout.LayoutParams gridParams = new GridLayout.LayoutParams();
                    gridParams.SetMargins(1, 1, 1, 1);
                    gridParams.SetGravity(GravityFlags.Fill);

                    nameTextView.LayoutParameters = gridParams;

                    m_gridLayout.AddView(nameTextView);
                }
            }
        }

        /// <summary>
        /// Saves the selected row, then offers only the items not yet changed to
        /// GridViewLookUpPopUp, searched on the clicked column. A pick comes back through
        /// RowChosen.
        /// </summary>
        private void headerSearchClick(object sender, EventArgs e)
        {
            SaveSelectedItem();

            View parentLayout = (View)sender;
            string ctrlName = ((string)parentLayout.Tag).ToString();

            List<TemplateControlDataListItem> list = m_listViewTemplate.DataListCollection
                .Where(d => !d.DataChanged)
                .ToList();

            GridViewLookUpPopUp rK = new GridViewLookUpPopUp(this, parentLayout, ctrlName, list, this);
            rK.Display();
        }

        /// <summary>
        /// Marking the item changed is what brings it into view in OnlyChanges mode. The grid is
        /// reloaded directly rather than after a Pause; since rows are still on screen,
        /// PopulateData rebuilds the header too, and the chosen row ends up selected and saved.
        /// </summary>
        public void RowChosen(TemplateControlDataListItem row)
        {
            row.DataChanged = true;

            InitialLoadData(row);
        }

        /// <summary>
        /// Empty cell styled like a header label. It fills the header's select column and stands in
        /// for controls with no input view, keeping each row at noCtrls children.
        /// </summary>
        private void AddBlankControl(int index = -1)
        {
            TextView blankView = new TextView(this);
            blankView.SetTextColor(Color.Black);
            blankView.SetBackgroundColor(Color.White);
            blankView.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
            blankView.Typeface = Typeface.DefaultBold;

            GridLayout.LayoutParams gridParams = new GridLayout.LayoutParams();
            gridParams.SetMargins(1, 1, 1, 1);
            gridParams.SetGravity(GravityFlags.Fill);

            blankView.LayoutParameters = gridParams;

            if (index == -1)
            {
                m_gridLayout.AddView(blankView);
            }
            else
            {
                m_gridLayout.AddView(blankView, index);
            }
        }

        #endregion

        #region "Assigning eventhandlers to controls"

        /// <summary>
        /// Hooks this activity's handlers onto one row form's inputs; called once for each row
        /// built, from GetTemplateForm.
        /// </summary>
        private void AssignEventHandlers(TemplateForm tForm)
        {
            AssignEventHandlersToComboBoxes(tForm);

            AssignEventHandlersToCheckBoxes(tForm);

            AssignEventHandlersToEditText(tForm);

            AssignEventHandlersToTimePickers(tForm);

            AssignEventHandlersToDatePickers(tForm);
        }

        /// <summary>
        /// Numbers the form's spinners 1, 2, 3 in FindTemplateControls order and stores the number
        /// both on the control and in the spinner's Tag. GetFeedbackForControl uses it to map a
        /// spinner back to its control. The numbers restart for every row form.
        /// </summary>
        private void AssignEventHandlersToComboBoxes(TemplateForm tForm)
        {
            int index = 0;
            TemplateComboBox comboboxCtrl;
            View view;
            Android.Widget.Spinner spinner;

            foreach (var ctrl in tForm.FindTemplateControls(typeof(TemplateComboBox)))
            {
                if (ctrl is TemplateComboBox)
                {
                    comboboxCtrl = (TemplateComboBox)ctrl;

                    view = comboboxCtrl.GetInputView();
                    if (view != null && view is Android.Widget.Spinner)
                    {
                        index++;
                        comboboxCtrl.TextChangedEventHandlerIndex = index;
                        spinner = (Android.Widget.Spinner)view;
                        spinner.Tag = index;
                        spinner.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs>(spinner_ItemSelected);
                    }
                }
            }
        }

        /// <summary>
        /// Ignored while nothing is selected. Otherwise the spinner is validated against the
        /// selected row's form, unless that form ignores validation, and coloured red when a
        /// message comes back.
        /// </summary>
        private void spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            try
            {
                if (m_selectedRowIndex == -1)
                {
                    return;
                }

                if (sender is Spinner)
                {
                    var spinner = (Spinner)sender;

                    //find template form based on spinner
                    TemplateForm tForm = m_rows[m_selectedRowIndex].Form;

                    bool ignoreValidation = false;
                    if (tForm != null)
                    {
                        ignoreValidation = tForm.IgnoreValidation;
                    }
                    if (!ignoreValidation)
                    {
                        string result = GetFeedbackForControl(spinner, tForm);

                        if (result != null && result != "")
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
        /// Returns the validation message of the combo box whose number matches the spinner's Tag.
        /// Null means the form could not be checked; the caller treats null or empty as valid.
        /// </summary>
        private string GetFeedbackForControl(Spinner spinner, TemplateForm tForm)
        {
            if (tForm == null)
            {
                //if the form is null something is very wrong 
                Log.WriteLog("Could not run spinner_ItemSelected - the template form was null.", ELogType.error);
                return null;
            }

            if (!tForm.CanControlsBeValidated())
            {
                return null;
            }

            int index = (int)spinner.Tag;
            TemplateComboBox comboBox = tForm.FindTemplateControls(typeof(TemplateComboBox)).Cast<TemplateComboBox>().ToList().SingleOrDefault(t => t.TextChangedEventHandlerIndex == index);

            return comboBox.ValidateControl();
        }

        /// <summary>
        /// Numbers edit texts per form, the same way combo boxes are numbered. Date and Time fields
        /// are made non-focusable, so a tap opens a picker instead of the keyboard, and a long
        /// press offers to clear them. Every other edit text validates on each text change.
        /// </summary>
        private void AssignEventHandlersToEditText(TemplateForm tForm)
        {
            int index = 0;
            TemplateEditText editTextCtrl;
            View view;
            EditText editText;

            foreach (var ctrl in tForm.FindTemplateControls(typeof(TemplateEditText)))
            {
                if (ctrl is TemplateEditText)
                {
                    editTextCtrl = (TemplateEditText)ctrl;

                    view = editTextCtrl.GetInputView();
                    if (view != null && view is EditText)
                    {
                        index++;
                        editTextCtrl.TextChangedEventHandlerIndex = index;
                        editText = (EditText)view;
                        editText.SetCursorVisible(true); //this was set to false before for date/time ctrls

                        editText.Tag = index;

                        if (editTextCtrl.ValueType == EValueType.Date)
                        {
                            editText.Click += new EventHandler(editText_Click_Date);
                            editText.Focusable = false;
                            editText.LongClick += new EventHandler<View.LongClickEventArgs>(editText_LongClickDate);
                        }
                        else if (editTextCtrl.ValueType == EValueType.Time)
                        {
                            editText.Click += new EventHandler(editText_Click_Time);
                            editText.Focusable = false;
                            editText.LongClick += new EventHandler<View.LongClickEventArgs>(editText_LongClick_Time);
                        }
                        else
                        {
                            editText.TextChanged += new EventHandler<Android.Text.TextChangedEventArgs>(editText_TextChanged);
                        }
                    }
                }
            }
        }

        private void editText_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            try
            {
                if (sender is EditText)
                {
                    EditText ctrl = (EditText)sender;
                    EditTextTextChanged(ctrl);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6493, "A problem occurred in ConnectGridListView.editText_TextChanged", ex, 2);
            }
        }

        /// <summary>
        /// Shared path after any edit-text change, also called by the pickers and the clear
        /// dialogs. It finds the control by the Tag number in the selected row's form, passes the
        /// new text to PopulateTriggeredControls, validates and colours the field, and recomputes
        /// totals. It always uses the selected row, so m_selectedRowIndex must be a valid index.
        /// </summary>
        private void EditTextTextChanged(EditText editText)
        {
            TemplateForm tForm = m_rows[m_selectedRowIndex].Form;
            if (tForm == null)
            {
                //if the form is null something is very wrong 
                Log.WriteLog("The TemplateForm was null in EditTextChanged", ELogType.error);
                return;
            }

            if (!tForm.CanControlsBeValidated())
            {
                return;
            }

            int index = (int)editText.Tag;
            TemplateEditText editTextCtrl = tForm.FindTemplateControls(typeof(TemplateEditText)).Cast<TemplateEditText>().ToList().SingleOrDefault(t => t.TextChangedEventHandlerIndex == index);

            tForm.PopulateTriggeredControls(editTextCtrl, editText.Text, false, true, null);

            string result = editTextCtrl.ValidateControl();

            if (result != null && result != "")
            {
                editText.SetBackgroundColor(Color.Red);
            }
            else
            {
                editText.SetBackgroundColor(Color.White);
            }

            CalculateTotals();
        }

        /// <summary>
        /// Only a non-empty field offers clearing; the field is kept in m_deleteTimeEditText for
        /// the dialog callback.
        /// </summary>
        private void editText_LongClick_Time(object sender, View.LongClickEventArgs e)
        {
            try
            {
                if(sender is EditText)
                {
                    var editText = (EditText)sender;
                    if(editText.Text != "")
                    {
                        m_deleteTimeEditText = editText;
                        AndroidDialogBox.ShowDialogBox(this, "Delete time?", "Are you sure you want to delete the time?", "Yes", "No", new EventHandler<DialogClickEventArgs>(UserChoseToDeleteTime));
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6494, "A problem occurred in ConnectGridListView.editText_LongClick_Time", ex, 2);
            }
        }

        /// <summary>
        /// Clears the stored field and runs the usual change handling, so validation and totals see
        /// the empty value.
        /// </summary>
        private void UserChoseToDeleteTime(object sender, DialogClickEventArgs e)
        {
            try
            {
                if(m_deleteTimeEditText != null)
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
        /// Opens a 24-hour picker seeded from the field's text in hh.mm form, or from the current
        /// time when the text does not parse. Example: "09.30" opens at 9:30. The field is passed
        /// as the dialog's calling object, so TimeChosen knows where to write.
        /// </summary>
        private void editText_Click_Time(object sender, EventArgs e)
        {
            try
            {
                if (sender is EditText)
                {
                    TimeSpan time;
                    if(!TimeSpan.TryParseExact(((EditText)sender).Text.ToString(), @"hh\.mm", null, out time))
                    {
                        time = TConverting.GetCurrentDT().TimeOfDay;
                    }                    

                    TemplateTimePickerDialog dialog = new TemplateTimePickerDialog(this, TimeChosen, time.Hours, time.Minutes, true, sender);
                    dialog.SetTitle("Choose the time:");
                    dialog.Show();
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6495, "A problem occurred in ConnectGridListView.editText_Click_Time", ex, 2);
            }
        }


        /// <summary>
        /// Ignores dialogs closed with Back. Writes two-digit hours and minutes joined by a dot, so
        /// 14:05 becomes "14.05", the same form editText_Click_Time parses.
        /// </summary>
        private void TimeChosen(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
            try
            {
                if (!TemplateTimePickerDialog.OnBackPressedVal)
                {
                    var editTextObj = TemplateTimePickerDialog.CallingObject;

                    if (editTextObj != null && editTextObj is EditText)
                    {
                        int hour = e.HourOfDay;
                        int min = e.Minute;
                        var time = new TimeSpan(hour, min, 0);

                        var editText = (EditText)editTextObj;
                        editText.Text = time.ToString(@"hh\.mm");

                        EditTextTextChanged(editText);
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6496, "A problem occurred in ConnectGridListView.TimeChosen", ex, 2);
            }



        }

        /// <summary>
        /// Same pattern as the time long press: only a non-empty field offers clearing, and it
        /// waits in m_deleteDateEditText for the dialog.
        /// </summary>
        private void editText_LongClickDate(object sender, View.LongClickEventArgs e)
        {
            try
            {
                if(sender is EditText)
                {
                    var editText = (EditText)sender;
                    if(editText.Text != "")
                    {
                        m_deleteDateEditText = editText;
                        AndroidDialogBox.ShowDialogBox(this, "Delete date?", "Are you sure you want to delete the date?", "Yes", "No", new EventHandler<DialogClickEventArgs>(UserChoseToDeleteDate));
                    }                    
                }
            }
            catch(Exception ex)
            {
                AlertHandler.SendAlert(6497, "A problem occurred in ConnectGridListView.editText_LongClickDate", ex, 2);
            }
        }

        /// <summary>
        /// Clears the stored field and reruns the shared change handling with the empty text.
        /// </summary>
        private void UserChoseToDeleteDate(object sender, DialogClickEventArgs e)
        {
            try
            {
                if(m_deleteDateEditText != null)
                {
                    m_deleteDateEditText.Text = "";
                    EditTextTextChanged(m_deleteDateEditText);
                    m_deleteDateEditText = null;
                }
            }
            catch(Exception ex)
            {
                AlertHandler.SendAlert(6498, "A problem occurred in ConnectGridListView.editText_LongClickDate", ex, 2);
            }
        }

        /// <summary>
        /// Seeds the picker from the field's text parsed with DateTime.TryParse, or from the
        /// current date. The month is passed minus one because Android's date picker counts months
        /// from 0.
        /// </summary>
        private void editText_Click_Date(object sender, EventArgs e)
        {
            try
            {
                if (sender is EditText)
                {
                    DateTime time;
                    if(!DateTime.TryParse(((EditText)sender).Text.ToString(), out time))
                    {
                        time = TConverting.GetCurrentDT();
                    }                    

                    TemplateDatePickerDialog dialog = new TemplateDatePickerDialog(this, DateChosen, time.Year, time.Month - 1, time.Day, sender);
                    dialog.SetTitle("Choose the date:");
                    dialog.Show();
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6499, "A problem occurred in ConnectGridListView.editText_Click_Date", ex, 2);
            }
        }

        /// <summary>
        /// Writes the date as dd/MM/yyyy, that is two-digit day and month and four-digit year, then
        /// runs the shared change handling.
        /// </summary>
        private void DateChosen(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            try
            {
                if (!TemplateDatePickerDialog.OnBackPressedVal)
                {
                    var editTextObj = TemplateDatePickerDialog.CallingObject;

                    if (editTextObj != null && editTextObj is EditText)
                    {
                        DateTime parsedDate = e.Date;
                        var editText = (EditText)editTextObj;

                        editText.Text = parsedDate.ToString("dd/MM/yyyy");

                        EditTextTextChanged(editText);
                    }
                }
            }
            catch(Exception ex)
            {
                AlertHandler.SendAlert(6500, "A problem occurred in ConnectGridListView.DateChosen", ex, 2);
            }
            
        }

        /// <summary>
        /// Only check boxes in ReadAndWriteAndClient edit mode get live colouring.
        /// </summary>
        private void AssignEventHandlersToCheckBoxes(TemplateForm tForm)
        {
            TemplateCheckBox checkBoxCtrl;
            View view;
            CheckBox checkBox;

            foreach (var ctrl in tForm.FindTemplateControls(typeof(TemplateCheckBox)))
            {
                if (ctrl is TemplateCheckBox)
                {
                    checkBoxCtrl = (TemplateCheckBox)ctrl;
                    if (checkBoxCtrl.HandHeldEditMode == EHandHeldEditMode.ReadAndWriteAndClient)
                    {

                        view = checkBoxCtrl.GetInputView();
                        if (view != null && view is CheckBox)
                        {
                            checkBox = (CheckBox)view;

                            checkBox.CheckedChange += new EventHandler<CompoundButton.CheckedChangeEventArgs>(checkBox_checkedChanged);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An unchecked box is shown red and a checked one white, so only a ticked box counts as
        /// filled in. Nothing is coloured while the selected row's form says its controls cannot be
        /// validated.
        /// </summary>
        private void checkBox_checkedChanged(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            try
            {
                if (!m_rows[m_selectedRowIndex].Form.CanControlsBeValidated())
                {
                    return;
                }

                if (sender is CheckBox)
                {
                    CheckBox ctrl = (CheckBox)sender;

                    if (e.IsChecked)
                    {
                        ctrl.SetBackgroundColor(Color.White);
                    }
                    else
                    {
                        ctrl.SetBackgroundColor(Color.Red);
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6501, "A problem occurred in ConnectGridListView.checkBox_checkedChanged", ex, 2);
            }
        }

        /// <summary>
        /// Date picker controls use their Name as the Tag, unlike edit texts, which use a number;
        /// DatePickerEditTextTextChanged finds them by that name.
        /// </summary>
        private void AssignEventHandlersToDatePickers(TemplateForm tForm)
        {
            View view;
            foreach (var ctrl in tForm.FindTemplateControls(typeof(TemplateDatePicker)))
            {
                if (ctrl is TemplateDatePicker)
                {
                    view = ((TemplateDatePicker)ctrl).GetInputView();
                    if (view is EditText)
                    {
                        View editText = (EditText)view;
                        editText.Tag = ctrl.Name;
                        editText.Click += new EventHandler(datePickerEditText_Click);
                        editText.LongClick += new EventHandler<View.LongClickEventArgs>(datePickerEditText_LongClick);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps a non-empty field in m_deleteDatePickerEditText until the user answers the clear
        /// dialog.
        /// </summary>
        private void datePickerEditText_LongClick(object sender, View.LongClickEventArgs e)
        {
            try
            {
                if (sender is EditText)
                {
                    var editText = (EditText)sender;
                    if (editText.Text != "")
                    {
                        m_deleteDatePickerEditText = editText;
                        AndroidDialogBox.ShowDialogBox(this, "Delete date?", "Are you sure you want to delete the date?", "Yes", "No", new EventHandler<DialogClickEventArgs>(UserChoseToDeleteDatePickerDate));
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6502, "A problem occurred in ConnectGridListView.datePickerEditText_LongClick", ex, 2);
            }
        }

        /// <summary>
        /// Empties the field and pushes the empty text through DatePickerEditTextTextChanged so the
        /// control and its colour follow.
        /// </summary>
        private void UserChoseToDeleteDatePickerDate(object sender, DialogClickEventArgs e)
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
        /// Works like editText_Click_Date, but the chosen date is handled by
        /// DateChosenForDatePicker, which also updates the picker control.
        /// </summary>
        private void datePickerEditText_Click(object sender, EventArgs e)
        {
            try
            {
                if (sender is EditText)
                {
                    DateTime time;
                    if (!DateTime.TryParse(((EditText)sender).Text.ToString(), out time))
                    {
                        time = TConverting.GetCurrentDT();
                    }

                    TemplateDatePickerDialog dialog = new TemplateDatePickerDialog(this, DateChosenForDatePicker, time.Year, time.Month - 1, time.Day, sender);
                    dialog.SetTitle("Choose the date:");
                    dialog.Show();
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6504, "A problem occurred in ConnectGridListView.datePickerEditText_Click", ex, 2);
            }            
        }        

        /// <summary>
        /// Writes the chosen date as dd/MM/yyyy and passes it on to the date picker control of the
        /// selected row.
        /// </summary>
        private void DateChosenForDatePicker(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            try
            {
                if (!TemplateDatePickerDialog.OnBackPressedVal)
                {
                    var editTextObj = TemplateDatePickerDialog.CallingObject;

                    if (editTextObj != null && editTextObj is EditText)
                    {
                        DateTime parsedDate = e.Date;
                        var editText = (EditText)editTextObj;

                        editText.Text = parsedDate.ToString("dd/MM/yyyy");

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
        /// Updates the named date picker control in the selected row from the field text through
        /// TConverting.ToDateTime, with new DateTime() as the fallback, then validates and colours
        /// the field. Unlike the time path, nothing is written to the control when validation is
        /// switched off.
        /// </summary>
        private void DatePickerEditTextTextChanged(EditText editText)
        {
            try
            {
                TemplateForm tForm = m_rows[m_selectedRowIndex].Form;
                if (tForm != null)
                {
                    var ctrls = tForm.FindTemplateControls(typeof(TemplateDatePicker));
                    string name = ((string)editText.Tag).ToString();

                    TemplateControl datePickerControl = ctrls.SingleOrDefault(t => t.Name == name);
                    if (datePickerControl != null)
                    {
                        if (!tForm.CanControlsBeValidated())
                        {
                            return;
                        }

                        ((TemplateDatePicker)datePickerControl).Date = TConverting.ToDateTime(editText.Text.ToString(), new DateTime());

                        string result = datePickerControl.ValidateControl();
                        if (result != null && result != "")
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
        /// Tags each time picker's edit text with the control name, as for date pickers, so
        /// TimePickerEditTextTextChanged can find it.
        /// </summary>
        private void AssignEventHandlersToTimePickers(TemplateForm tForm)
        {
            View view;
            foreach (var ctrl in tForm.FindTemplateControls(typeof(TemplateTimePicker)))
            {
                if (ctrl is TemplateTimePicker)
                {
                    view = ((TemplateTimePicker)ctrl).GetInputView();
                    if (view is EditText)
                    {
                        View editText = (EditText)view;
                        editText.Tag = ctrl.Name;
                        editText.Click += new EventHandler(timePickerEditText_Click);
                        editText.LongClick += new EventHandler<View.LongClickEventArgs>(timePickerEditText_LongClick);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps a non-empty field in m_deleteTimePickerEditText until the user answers the clear
        /// dialog.
        /// </summary>
        private void timePickerEditText_LongClick(object sender, View.LongClickEventArgs e)
        {
            try
            {
                if (sender is EditText)
                {
                    var editText = (EditText)sender;
                    if (editText.Text != "")
                    {
                        m_deleteTimePickerEditText = editText;
                        AndroidDialogBox.ShowDialogBox(this, "Delete time?", "Are you sure you want to delete the time?", "Yes", "No", new EventHandler<DialogClickEventArgs>(UserChoseToDeleteTimePickerTime));
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6507, "A problem occurred in ConnectGridListView.timePickerEditText_LongClick", ex, 2);
            }
        }

        /// <summary>
        /// The text is emptied, but the control's Time is set to zero hours and zero minutes,
        /// because TimePickerEditTextTextChanged always builds a TimeSpan.
        /// </summary>
        private void UserChoseToDeleteTimePickerTime(object sender, DialogClickEventArgs e)
        {
            try
            {
                if (m_deleteTimePickerEditText != null)
                {
                    m_deleteTimePickerEditText.Text = "";
                    TimePickerEditTextTextChanged(m_deleteTimePickerEditText, 00, 00);
                    m_deleteTimePickerEditText = null;
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6508, "A problem occurred in ConnectGridListView.UserChoseToDeleteTimePickerTime", ex, 2);
            }
        }        

        /// <summary>
        /// Seeds a 24-hour picker from the field's hh.mm text or from the current time; the result
        /// goes to TimeChosenForTimePicker.
        /// </summary>
        private void timePickerEditText_Click(object sender, EventArgs e)
        {
            try
            {
                if (sender is EditText)
                {
                    TimeSpan time;
                    if (!TimeSpan.TryParseExact(((EditText)sender).Text.ToString(), @"hh\.mm", null, out time))
                    {
                        time = TConverting.GetCurrentDT().TimeOfDay;
                    }                    

                    TemplateTimePickerDialog dialog = new TemplateTimePickerDialog(this, TimeChosenForTimePicker, time.Hours, time.Minutes, true, sender);
                    dialog.SetTitle("Choose the time:");
                    dialog.Show();
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6509, "A problem occurred in ConnectGridListView.timePickerEditText_Click", ex, 2);
            }            
        }

        /// <summary>
        /// Writes the chosen time as hh.mm and passes the raw hour and minute on, so the control
        /// gets the numbers rather than re-parsed text.
        /// </summary>
        private void TimeChosenForTimePicker(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
            try
            {
                if (!TemplateTimePickerDialog.OnBackPressedVal)
                {
                    var editTextObj = TemplateTimePickerDialog.CallingObject;

                    if (editTextObj != null && editTextObj is EditText)
                    {
                        int hour = e.HourOfDay;
                        int min = e.Minute;
                        var time = new TimeSpan(hour, min, 0);

                        var editText = (EditText)editTextObj;
                        editText.Text = time.ToString(@"hh\.mm");

                        TimePickerEditTextTextChanged(editText, hour, min);
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6484, "A problem occurred running TimeChosen", ex, 2);
            }
        }

        /// <summary>
        /// Writes hour and minute into the named time picker of the selected row before the
        /// validation gate, so the value is stored even when validation is skipped. The field is
        /// then coloured by the result. Example: hour 14 and minute 5 give a Time of 14:05.
        /// </summary>
        private void TimePickerEditTextTextChanged(EditText editText, int hour, int min)
        {
            TemplateForm tForm = m_rows[m_selectedRowIndex].Form;
            if (tForm != null)
            {
                var ctrls = tForm.FindTemplateControls(typeof(TemplateTimePicker));
                string name = ((string)editText.Tag).ToString();

                TemplateControl timePickerControl = ctrls.SingleOrDefault(t => t.Name == name);
                if (timePickerControl != null)
                {
                    ((TemplateTimePicker)timePickerControl).Time = new TimeSpan(hour, min, 0);

                    if (!tForm.CanControlsBeValidated())
                    {
                        return;
                    }

                    string result = timePickerControl.ValidateControl();
                    if (result != null && result != "")
                    {
                        editText.SetBackgroundColor(Color.Red);
                        return;
                    }

                    editText.SetBackgroundColor(Color.White);
                }
            }
        }

        #endregion
    }
}
