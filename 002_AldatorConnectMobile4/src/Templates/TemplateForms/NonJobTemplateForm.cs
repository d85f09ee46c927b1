/*
 * An Android activity that shows a template-driven form outside a job's main template, either for
 * an asset or as a standalone or tabbed data-entry form. OnCreate reads the intent extras, checks
 * that the template exists, and builds a TemplateForm from its XML. It then fills the controls
 * from rotation data, InputData, PersistData or the asset's data, and wraps each page layout in a
 * scroll view, adding extra pages as tabs of the parent NonJobTabForm. Save collects the control
 * results plus a comma-joined attachment list into the static m_selectedData, which outlives the
 * activity. Closing hands those results to the caller through the activity result, the parent tab
 * form or the AssetsActivity.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Aldator.ConnectMobile4;
using Android.Content;
using Android.Views;
using Android.Widget;
using Aldator.Connect.JobLibrary.JobData.Assets;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.Connect.JobLibrary;
using System;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Common.DataStorage;
using Aldator.ConnectMobile4.Support;
using Aldator.Connect.JobLibrary.JobData;
using System.Linq;
using Aldator.ConnectMobile4.JobActivities.Assets;
using Aldator.ConnectMobile4.Templates.ListViews;
using System.Data;

namespace Aldator.ConnectMobile4.Templates.TemplateForms
{
    /// <summary>
    /// Implements ITemplateComboBoxRespondable and is constructed as a NonJob template form type,
    /// with the rest of the form handling in BaseTemplateForm.
    /// </summary>
    [Activity(Label = "NonJobTemplateForm")]
    public class NonJobTemplateForm : BaseTemplateForm, ITemplateComboBoxRespondable
    {

        /// <summary>
        /// Read from the "showdelete" extra; it only adds a Delete menu item when this activity has
        /// no parent, because a parent handles the menu otherwise.
        /// </summary>
        private bool m_showDeleteOption = false;
        /// <summary>
        /// Static counter for view IDs given to tab content layouts; it is shared by all instances,
        /// only grows, and GetNextViewID steps past any ID already in use.
        /// </summary>
        static int m_id = 1;
        /// <summary>
        /// Set once the form closes through save, delete, OK or exit, so OnPause does not run Save
        /// again and overwrite m_selectedData.
        /// </summary>
        private bool m_activityClosing = false;
        /// <summary>
        /// When true, the back button saves and closes with a validity flag instead of asking the
        /// user to discard their entries.
        /// </summary>
        private bool m_allowPartialSave = false;
        /// <summary>
        /// Static so a caller can set it before starting the activity; its fields are copied into
        /// the controls only in edit mode for non-asset templates.
        /// </summary>
        private static TemplateControlDataListItem m_InputData;
        /// <summary>
        /// Applied only when not in edit mode and the container holds at least one item.
        /// </summary>
        private static PersistDataContainer m_persistData; // Used to retain container data when the user was adding a container while attaching metadata.
        /// <summary>
        /// Tab IDs whose attachment views and inline images have been laid out; an ID is added
        /// before its layout thread starts, so each tab is laid out once.
        /// </summary>
        List<string> m_tabsLayedOut = new List<string>();
        /// <summary>
        /// ObjectStorer key of the AssetsActivity that opened this form; the entry is removed on OK
        /// or on exit.
        /// </summary>
        private string m_guid;
        /// <summary>
        /// Set only by LoadOnePage, so for multi-page forms the base class receives null from
        /// GetTextViewAdjustmentLLayout.
        /// </summary>
        private LinearLayout m_textAdjustLLayout;

        /// <summary>
        /// Non-null while validation is suppressed after a tab switch; it doubles as the flag that
        /// prevents a second suppression thread.
        /// </summary>
        private System.Threading.Thread m_tabChangedThread;

        /// <summary>
        /// The save menu item, kept so OnMenuOpened can reset its title; it stays null when the
        /// menu is delegated to the parent.
        /// </summary>
        private IMenuItem m_commandMenuItem;

        public NonJobTemplateForm()
            : base(TemplateFormType.NonJob)
        {
            IsJobDataLoaded = true; // for NonJobTemplateForms there is no data to load
        }


        /// <summary>
        /// Static, so the value persists across instances until a caller replaces it.
        /// </summary>
        public static TemplateControlDataListItem InputData
        {
            get { return m_InputData; }
            set { m_InputData = value; }
        }

        /// <summary>
        /// Static holder for container data restored into the controls on the next non-edit
        /// creation.
        /// </summary>
        public static PersistDataContainer PersistData
        {
            get { return m_persistData; }
            set { m_persistData = value; }
        }

        /// <summary>
        /// The order matters: LoadIntentData sets m_templateName, m_jobId and m_isTemplateMultiPage
        /// and registers with the parent, LoadTemplateForm builds m_tForm, and only then can the
        /// views be placed. Any exception raises an alert, shows a toast and closes the activity.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            try
            {
                // Cleared before the controls are built and populated.
                TemplateComboBox.TemplateFormLoaded = false;


                // The app-wide spinner layout is set before the template form creates its combo
                // box controls.
                AppStorage.GetAppStorageInstance().SpinnerID = Resource.Layout.control_combobox;

                bool isAsset = false;
                bool edit = false;

                // LoadIntentData returns false only when the named template cannot be found.
                if (!LoadIntentData(out isAsset, out edit))
                {
                    Finish();
                }

                // Builds m_tForm and fills it with data before any view is placed.
                LoadTemplateForm(isAsset, edit);

                m_isAsset = isAsset;

                SetContentView(Resource.Layout.jobtemplates);

                // Runs on the built form before its layouts are wrapped in scroll views.
                PlaceBorderAroundActiveInputs(m_tForm);

                LoadViews(isAsset);

                // There is one scroll view per page, so every page gets the SIP listener.
                foreach (ScrollView sv in m_scrollViews)
                {
                    HideSipListener.SetSIP(sv, this);
                }

                AssignEventHandlers();

                // Starts the delayed call that turns the template form on.
                RunStartThread();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5998, "A problem occurred setting up the NonJobTemplateForm", ex);
                Toast.MakeText(this, "A problem occurred setting up this form. Please contact support.", ToastLength.Long).Show();
                Finish();
            }
        }

        /// <summary>
        /// Scrolls the first scroll view, which is the only page for single-page forms and the
        /// first tab otherwise.
        /// </summary>
        public void ScrollToTop()
        {
            m_scrollViews[0].ScrollTo(0, 0);
        }

        /// <summary>
        /// Acts only when a job ID was passed: it validates the form against the job container's
        /// loaded job and scrolls to the first failing control, doing nothing if there is no
        /// container or the form is valid.
        /// </summary>
        public void ScrollToInitialInvalidControl()
        {
            // we will have a jobid with NMO collections
            if (m_jobId > 0)
            {
                TemplateForm tForm = GetTemplateForm();
                JobTemplateFormDataContainer container = JobTemplateForm.DataList.GetDataForGivenJob(m_jobId, true);
                if (container != null)
                {
                    ValidationResult results = tForm.ValidateForm(container.LoadedJob);
                    if (! results.Validated)
                    {
                        ScrollToFirstInvalidControl(results);
                    }
                }
            }
        }
        
        /// <summary>
        /// Pause waits 1000 ms on another thread and then calls TurnTemplateFormOn with this
        /// activity as context.
        /// </summary>
        private void RunStartThread()
        {
            Pause f = new Pause(1000, new Pause.CallBack(TurnTemplateFormOn), this);
            f.PauseOnAnotherThread();
        }

        /// <summary>
        /// Chooses between a single page and tabs from the template list entry for normal
        /// templates, or by reparsing the stored XML for assets.
        /// </summary>
        private void LoadViews(bool isAsset)
        {
            bool isTemplateMultiPage = false;

            if (! isAsset)
            {
                Template template = TemplateList.GetTemplate(m_templateName);
                isTemplateMultiPage = template.UsePages;
            }
            else
            {
                isTemplateMultiPage = IsAssetMultiPage();
            }

            if (isTemplateMultiPage)
            {
                LoadSeveralPages(isAsset);
            }
            else
            {
                LoadOnePage(isAsset);
            }
        }

        /// <summary>
        /// Reads the xml column of the first assettemplates row matching the template name, loads
        /// it into a Template and returns UsePages. A missing row or unparsable XML raises an alert
        /// and the template is treated as single page (false).
        /// </summary>
        private bool IsAssetMultiPage()
        {
            bool retVal = false;

            try
            {
                //The multi-page format has a special ending [%TABS%] which indicates that the template contains tabs
                DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, @"SELECT xml FROM assettemplates WHERE template = '" + DatabaseSQLite.Sanitize(m_templateName) + @"'");
                Template template = new Template();
                string templateString = dt.Rows[0][0].ToString();
                System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
                xmlDocument.LoadXml(templateString);
                template.LoadXML(xmlDocument);
                retVal = template.UsePages;
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6283, "A problem occurred in IsAssetMultiPage", ex);
            }

            return retVal;
        }

        protected override LinearLayout GetTextViewAdjustmentLLayout()
        {
            return m_textAdjustLLayout;
        }

        private void LoadOnePage(bool isAsset)
        {
            // Only the first layout is used on the single-page path.
            LinearLayout l = m_tForm.GetLinearLayout()[0].LLayout;
            m_textAdjustLLayout = l;

            // The page layout starts hidden.
            l.Visibility = ViewStates.Invisible;
            l.SetBackgroundResource(Resource.Drawable.template_form_tab);
            l.VerticalScrollBarEnabled = true;
            m_scrollViews = new List<ScrollView>();
            ScrollView sv = new ScrollView(this);
            m_scrollViews.Add(sv);
            sv.AddView(l);
            SizePixels screenResolution = ViewSupport.GetScreenSizePixels(this);
            // The scroll view takes 95% of the screen width, so on a 1080 px wide screen newWidth
            // is (int)(1080 * 0.95) = 1026.
            int newWidth = (int)((float)screenResolution.Width * 0.95);
      
            // A height of -1 is MatchParent, so the scroll view fills the height.
            sv.LayoutParameters = new ViewGroup.LayoutParams(newWidth, -1);
            RelativeLayout rl = new RelativeLayout(this);
            rl.AddView(sv);
            rl.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            rl.SetGravity(GravityFlags.CenterHorizontal);
            rl.SetBackgroundColor(Android.Graphics.Color.White);
            // Added on top of the jobtemplates layout set by SetContentView.
            AddContentView(rl, new ViewGroup.LayoutParams(-1, -1));
            // for asset layout, add the button
            if (isAsset)
            {
                // Asset forms get an OK button appended to the bottom of the page; clicking it
                // runs button_Click.
                Button b = LayoutInflater.From(this).Inflate(Resource.Layout.button, null).FindViewById<Button>(Resource.Id.button1);
                b.Text = "OK";
                b.LayoutParameters = new ViewGroup.LayoutParams(-1, -2);
                b.Click += button_Click;
                l.AddView(b);
            }
        }

        /// <summary>
        /// Wraps each page layout in a ScrollView inside a centred RelativeLayout. Page 0 goes into
        /// this activity's content, shown in the parent's existing first tab whose title it
        /// replaces, and later pages become new tabs in the parent's TabHost.
        /// </summary>
        private void LoadSeveralPages(bool isAsset)
        {
            LinearLayout l;
            string title;

            SizePixels screenResolution = ViewSupport.GetScreenSizePixels(this);

            // Same 95% width as the single-page path, shared by every page.
            int newWidth = (int)((float)screenResolution.Width * 0.95);
            m_scrollViews = new List<ScrollView>();




            List<LinearLayoutAndTitle> linearLayoutAndTitles = m_tForm.GetLinearLayout();
            NonJobTabForm p = (NonJobTabForm)this.Parent; // this activity always has a parent -- NonJobTabForm

            for (int i = 0; i < linearLayoutAndTitles.Count; i++)
            {
                l = linearLayoutAndTitles[i].LLayout;
                title = linearLayoutAndTitles[i].Title;
                l.SetBackgroundResource(Resource.Drawable.template_form_tab);
                l.VerticalScrollBarEnabled = true;
                ScrollView sv = new ScrollView(this);
                m_scrollViews.Add(sv);
                sv.AddView(l);
                sv.LayoutParameters = new ViewGroup.LayoutParams(newWidth, -1);
                RelativeLayout rl = new RelativeLayout(this);
                rl.AddView(sv);
                rl.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                rl.SetGravity(GravityFlags.CenterHorizontal);
                rl.SetBackgroundColor(Android.Graphics.Color.White);
                if (i == 0)
                {
                    AddContentView(rl, new ViewGroup.LayoutParams(-1, -1));
                    ((TextView)p.TabHost.TabWidget.GetChildAt(0).FindViewById(Android.Resource.Id.Title)).Text = title; // links to default tab we will define
                }
                else
                {
                    // TabSpec.SetContent(int) looks the view up by ID in TabContentView, so each
                    // added page needs a unique ID.
                    rl.Id = GetNextViewID();

                    p.TabHost.TabContentView.AddView(rl);

                    // The title is the tab tag, which TabChanged passes as TabId; LayoutPage
                    // therefore receives the page title as its page ID.
                    TabHost.TabSpec spec = p.TabHost.NewTabSpec(title);
                    spec.SetIndicator(title);
                    spec.SetContent(rl.Id);

                    p.TabHost.AddTab(spec);
                }

                // for asset layout, add the button
                if (isAsset)
                {
                    // On asset forms only the last page gets the OK button.
                    if (i == linearLayoutAndTitles.Count - 1) // if this is the last layout
                    {
                        Button b = LayoutInflater.From(this).Inflate(Resource.Layout.button, null).FindViewById<Button>(Resource.Id.button1);
                        b.Text = "OK";
                        b.LayoutParameters = new ViewGroup.LayoutParams(-1, -2);
                        b.Click += button_Click;
                        l.AddView(b);
                    }
                }
            }

            // Subscribed only after every tab has been added.
            p.TabHost.TabChanged += TabHost_TabChanged;

            //We need a delay to adjust the control(s) - the last item on a layout control didn't adjust
            System.Threading.Thread f = new System.Threading.Thread(AdjustTextViewHeaders);
            // AdjustTextViewHeaders sleeps 50 ms on this new thread before adjusting the tab
            // headers.
            f.Start();
        }

        /// <summary>
        /// Each tab switch suppresses validation briefly and lays out a page the first time its tab
        /// is shown.
        /// </summary>
        private void TabHost_TabChanged(object sender, TabHost.TabChangeEventArgs e)
        {
            // Only one suppression window runs at a time. For example, a switch at 0 ms sets
            // IgnoreValidation to true, a second switch at 300 ms finds the thread still set and
            // starts nothing, and validation resumes at about 500 ms.
            if (m_tabChangedThread == null)
            {
                TemplateForm tForm = GetTemplateForm();
                if (tForm != null)
                {
                    tForm.IgnoreValidation = true;
                    System.Threading.ThreadStart threadStart = new System.Threading.ThreadStart(SetIgnoreValidationToFalse);
                    m_tabChangedThread = new System.Threading.Thread(threadStart);
                    m_tabChangedThread.Start();
                }
            }

            //If we hadn't done the layout yet, do it now in a minute
            if (m_isTemplateMultiPage && !m_tabsLayedOut.Contains(e.TabId))
            {
                m_tabsLayedOut.Add(e.TabId);
                System.Threading.Thread t = new System.Threading.Thread(LayoutPage);
                t.Start(e.TabId);
            }

        }

        /// <summary>
        /// Runs on a background thread: it sleeps 100 ms, then lays out attachment views and inline
        /// images for the page whose tab ID is given. Errors are sent as alerts rather than thrown,
        /// because nothing on this thread would catch them.
        /// </summary>
        private void LayoutPage(object pageID)
        {
            try
            {
                string templatePageIDString = pageID.ToString();

                System.Threading.Thread.Sleep(100); //Gives time for the tab to complete any layout issues
                TemplateForm tForm = GetTemplateForm();

                LayoutAttachmentViews(tForm, templatePageIDString);

                LayOutInlineImages(tForm, templatePageIDString);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6310, "A problem occurred laying out the page [" + pageID + "] nonjob template form", ex);
            }
        }

        /// <summary>
        /// After 500 ms it re-enables validation and clears m_tabChangedThread, so the next tab
        /// change can open a new suppression window.
        /// </summary>
        private void SetIgnoreValidationToFalse()
        {
            System.Threading.Thread.Sleep(500);
            TemplateForm tForm = GetTemplateForm();
            if (tForm != null)
            {
                tForm.IgnoreValidation = false;
            }
            m_tabChangedThread = null;
        }

        /// <summary>
        /// Background thread entry point for the tab header adjustment; it needs the parent to be a
        /// NonJobTabForm.
        /// </summary>
        private void AdjustTextViewHeaders()
        {
            System.Threading.Thread.Sleep(50);
            TabWidget tw = ((NonJobTabForm)this.Parent).TabHost.TabWidget;
            AdjustTextViewHeaders(tw);
        }

        /// <summary>
        /// Returns the first ID at or after m_id that no view uses. For example, with m_id at 1 and
        /// IDs 1 and 2 taken, the loop reaches 3, returns 3 and leaves m_id at 4.
        /// </summary>
        private int GetNextViewID()
        {
            while (FindViewById(m_id) != null)
            {
                m_id++;
            }

            return m_id++;
        }

        /// <summary>
        /// Reads the extras mode, title, isasset and template, then showdelete, jobid,
        /// allowPartialSave and tabformguid. It returns false when the template is missing, before
        /// the later extras are read or the parent is told about this child.
        /// </summary>
        private bool LoadIntentData(out bool isAsset, out bool edit)
        {

            // Edit mode only when the "mode" extra is exactly "edit".
            edit = Intent.GetStringExtra("mode") == "edit";
            Title = Intent.GetStringExtra("title");
            isAsset = Intent.GetBooleanExtra("isasset", false);

            m_templateName = Intent.GetStringExtra("template");

            bool found = true;
            if (!isAsset)
            {
                // Non-asset templates are looked up in the template list.
                found = TemplateList.GetTemplate(m_templateName) != null;
            }
            else
            {
                // Asset templates are checked by counting rows in the assettemplates table.
                found = DoesAssetTemplateExist(m_templateName);
            }

            if (!found)
            {
                Toast.MakeText(this, "The template " + m_templateName + " does not exist. Please contact support.", ToastLength.Long).Show();
                AlertHandler.SendAlert(6634, "Could not find the template [" + m_templateName + "]");
                return false;
            }

            //Flag the template as multipage
            if (isAsset)
            {
                // Asset templates must have their stored XML parsed to learn whether they use
                // pages.
                m_isTemplateMultiPage = IsAssetMultiPage();
            }
            else
            {
                m_isTemplateMultiPage = TemplateList.GetTemplate(m_templateName).UsePages;
            }

            m_showDeleteOption = Intent.GetBooleanExtra("showdelete", false);

            // 0 means no job; job-based validation, attachment lookup and removal are skipped when
            // it is 0.
            m_jobId = Intent.GetIntExtra("jobid", 0);

            m_allowPartialSave = Intent.GetBooleanExtra("allowPartialSave", false);

            //Get the objects back so we can set the child (this)
            string tabID = Intent.GetStringExtra("tabformguid");
            // The parent stored itself under the "tabformguid" key; this activity is handed back
            // to it as its child.
            INonJobTemplateFormParent parentTabHost = ObjectStorer.GetData<INonJobTemplateFormParent>(tabID);
            parentTabHost.Child = this;

            return true;
        }

        /// <summary>
        /// True when at least one assettemplates row has this template name.
        /// </summary>
        private bool DoesAssetTemplateExist(string templateName)
        {
            DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, @"SELECT COUNT(*) FROM assettemplates WHERE template = '" + DatabaseSQLite.Sanitize(templateName) + @"'");
            return TConverting.ToInt(dt.Rows[0][0].ToString()) > 0;
        }

        /// <summary>
        /// Loads the XML from the assettemplates xml column for assets, or through the default
        /// lookup otherwise, and builds the form for the current orientation. Data is applied with
        /// this precedence: saved rotation data, edit-mode InputData, non-edit PersistData, and
        /// asset data last.
        /// </summary>
        private void LoadTemplateForm(bool isAsset, bool edit)
        {
            System.Xml.XmlDocument xmle;

            if (isAsset)
            {
                xmle = TemplateList.GetTemplateXMLFromDatabase(m_templateName, "xml", "template", "assettemplates");
            }
            else
            {
                xmle = TemplateList.GetTemplateXMLFromDatabase(m_templateName);
            }

            ScreenOrientation screenOrientation = ViewSupport.GetOrientation(this);
            // Both portrait and reverse portrait count as portrait; every other orientation builds
            // the landscape layout.
            bool isPortrait = screenOrientation == ScreenOrientation.ReversePortrait || screenOrientation == ScreenOrientation.Portrait;

            // The parent template form comes from the job's data container, or is null when there
            // is no job data.
            m_tForm = new TemplateForm(null, isPortrait, GetParentTemplateForm());
            // The attachment list is assigned before LoadXml builds the controls.
            m_tForm.NonJobAttachments = m_attachments;
            m_tForm.LoadXml(xmle, this, true, true);
            //if was rotated, retrieve the data from the saved template result
            if (WasRotated)
            {
                if (m_selectedData != null)
                {
                    ReloadDataAfterRotate();
                }
            }
            else
            {

                //if in asset, we need to retrieve the data using the asset activity after the button Ok is clicked
                if (edit && !isAsset)
                {
                    if (InputData != null)
                    {
                        AssignInputDataToControls();
                    }
                }
                else if (!edit && m_persistData != null && m_persistData.Count > 0)
                {
                    //The user was apparently adding a container w/in the attachemnt metadata form. Reload the data.
                    AssignPersistDataToControls();
                }
            }

            // Runs last, so asset data loaded in edit mode is applied after the branches above.
            ProcessAssetOnCreate(isAsset, edit);
        }

        /// <summary>
        /// Returns null when no data container is registered for m_jobId.
        /// </summary>
        private TemplateForm GetParentTemplateForm()
        {
            JobTemplateFormDataContainer dataForGivenJob = JobTemplateForm.DataList.GetDataForGivenJob(m_jobId);

            if (dataForGivenJob == null)
            {
                return null;
            }

            return dataForGivenJob.TemplateForm;
        }

        /// <summary>
        /// Writes each saved result back into its control and rebuilds the attachment list from the
        /// attachments result. m_selectedData is cleared in finally, whether or not this succeeds,
        /// so the same data is not reloaded again.
        /// </summary>
        private void ReloadDataAfterRotate()
        {
            try
            {
                foreach (TemplateResults tr in m_selectedData)
                {
                    m_tForm.SetControlValueFromText(tr.ControlName, tr.ControlValue, false);

                    // Compared case-insensitively, which matches the "Attachments" name that
                    // SaveAttachments writes.
                    if (tr.ControlName.ToLower() == "attachments")
                    {
                        string[] attachments = tr.ControlValue.Split(',');
                        m_attachments = NonJobTemplateForm.LoadAttachments(attachments, true, m_jobId, this.m_templateName);
                        m_tForm.NonJobAttachments = m_attachments;
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6022, "A problem occurred reloading the data after the NonJobTemplateForm was rotated", ex);
                Toast.MakeText(this, "A problem occurred reloading the data. Please contact support.", ToastLength.Long).Show();
            }
            finally
            {
                m_selectedData = null;
            }
        }

        /// <summary>
        /// With a job ID, each non-empty name is matched against the job's attachments, and the
        /// first match is copied with ControlName set to the template name; names with no match are
        /// dropped, and a missing container gives an empty list. Without a job, each name becomes a
        /// new Attachment under "attachmentsButton".
        /// </summary>
        public static List<Attachment> LoadAttachments(IEnumerable<string> files, bool afterRotate, int jobID, string templateName)
        {
            List<Attachment> attachments = new List<Attachment>();

            if (jobID != 0)
            {
                JobTemplateFormDataContainer jobContainer = JobTemplateForm.DataList.GetDataForGivenJob(jobID, true);
                if (jobContainer != null && jobContainer.LoadedJob != null && jobContainer.LoadedJob.Attachments != null)
                {
                    foreach (string file in files)
                    {
                        // Empty names are skipped, so splitting "a.jpg,,b.jpg" gives three entries
                        // but only two attachments, and an empty string yields an empty list.
                        if (file != "")
                        {
                            List<Attachment> filteredAttachments = jobContainer.LoadedJob.Attachments.Where(f => f.FileName == file).ToList();
                            if (filteredAttachments.Count > 0)
                            {
                                attachments.Add(new Attachment(filteredAttachments[0].FileName)
                                {
                                    ControlName = templateName,
                                    DT = filteredAttachments[0].DT,
                                    FileNotes = filteredAttachments[0].FileNotes,
                                    DisplayInBaseListView = filteredAttachments[0].DisplayInBaseListView,
                                    IsSketch = filteredAttachments[0].IsSketch,
                                    ParentItem = filteredAttachments[0].ParentItem,
                                    SendToServer = filteredAttachments[0].SendToServer,
                                    ServerFileId = filteredAttachments[0].ServerFileId,
                                    ThumbnailImageLandscape = filteredAttachments[0].ThumbnailImageLandscape,
                                    ThumbnailImagePortrait = filteredAttachments[0].ThumbnailImagePortrait
                                });
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (string file in files)
                {
                    if (file != "")
                    {
                        Attachment attachment = new Attachment(file);
                        attachment.ParentItem = "attachmentsButton";
                        attachment.ControlName = templateName;
                        attachments.Add(attachment);
                    }
                }
            }

            return attachments;
        }

        /// <summary>
        /// Forwards the field's comma-separated value.
        /// </summary>
        private void LoadAttachments(Field field)
        {
            LoadAttachments(field.Value);
        }

        /// <summary>
        /// Static list of the attachment names as first loaded; on exit it identifies attachments
        /// added since, and it is cleared after save or exit.
        /// </summary>
        private static List<string> m_originalAttachments;

        /// <summary>
        /// Keeps the split names as the originals, including any empty entries, before building the
        /// attachment list.
        /// </summary>
        private void LoadAttachments(string csvString)
        {
            string[] attachments = csvString.Split(',');

            m_originalAttachments = new List<string>(attachments);

            m_attachments = NonJobTemplateForm.LoadAttachments(attachments, false, m_jobId, this.m_templateName);
            m_tForm.NonJobAttachments = m_attachments;
        }

        /// <summary>
        /// For assets it fetches the AssetsActivity stored under the "guid" extra. If that is
        /// missing, it shows a toast, logs, removes the key and finishes.
        /// </summary>
        private void ProcessAssetOnCreate(bool isAsset, bool edit)
        {
            if (isAsset)
            {
                m_guid = Intent.GetStringExtra("guid");

                m_assetsActivity = ObjectStorer.GetData<AssetsActivity>(m_guid);
                if (m_assetsActivity == null)
                {
                    Toast.MakeText(this, "There was a problem with the data. Please try again", ToastLength.Long).Show();
                    Log.WriteLog("There was a problem with the [" + this.ComponentName + "] data in the method [" + System.Reflection.MethodInfo.GetCurrentMethod().Name + "]", ELogType.MUST_SEND_TO_SERVER);
                    ObjectStorer.RemoveData(m_guid);
                    Finish();
                    return;
                }

                // Registers this form with the asset activity so the two can talk to each other.
                m_assetsActivity.TemplateForm = this;

                if (edit)
                {
                    AssignAssetDataToControls();
                }
            }
        }

        /// <summary>
        /// Saves whenever the activity pauses unless it is already closing, so the static
        /// m_selectedData holds the current values, for example for reloading after a rotation.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();

            if (!m_activityClosing)
            {
                Save();
            }
        }

        /// <summary>
        /// Validation is skipped when the asset's retire value is set. On success the results are
        /// saved, the storer entry is removed and the results are passed to the asset activity; an
        /// invalid form does nothing.
        /// </summary>
        void button_Click(object sender, EventArgs e)
        {
            if (m_assetsActivity.GetRetireValue() || Validate(true))
            {

                Save();
                if (m_guid != null)
                {
                    ObjectStorer.RemoveData(m_guid);
                }

                m_assetsActivity.ProcessTemplateOKEvent(m_selectedData);

                m_activityClosing = true;
            }
        }

        /// <summary>
        /// When hosted in a tab parent the menu is the parent's. Otherwise it inflates job_menu,
        /// titles the save item "Save" and adds "Delete" when allowed.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            if (this.Parent != null)
            {
                return Parent.OnCreateOptionsMenu(menu);
            }
            new MenuInflater(this).Inflate(Resource.Menu.job_menu, menu);
            m_commandMenuItem = menu.FindItem(Resource.Id.saveMenuItem);
            m_commandMenuItem.SetTitle("Save");
            if (m_showDeleteOption)
            {
                menu.Add("Delete");
            }
            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Handles the item itself first, then lets the base class process it.
        /// </summary>
        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            ProcessMenuItemClick(item);

            return base.OnMenuItemSelected(featureId, item);
        }

        /// <summary>
        /// Items are matched by title text, so "Save" and "Delete" here must match the titles set
        /// in the menu methods. The current context is set before any dialog or save.
        /// </summary>
        public void ProcessMenuItemClick(IMenuItem item)
        {
            AppStorage.GetAppStorageInstance().ContextManager.CurrentContext = this;

            // A failed validation leaves the form open.
            if (item.TitleFormatted.ToString() == "Save" && Validate(true))
            {
                SaveAndClose(true);
            }
            
            if (item.TitleFormatted.ToString() == "Delete")
            {
                AskUserIfTheyWantToDelete();
            }
        }

        /// <summary>
        /// UserChoseToDelete is passed as the dialog's click handler.
        /// </summary>
        private void AskUserIfTheyWantToDelete()
        {
            AndroidDialogBox.ShowDialogBox(
                this,
                "Delete Item?",
                "Are you sure you want to delete this item?",
                "Yes",
                "No",
                UserChoseToDelete);
        }

        /// <summary>
        /// Standalone, it returns Ok with "mode" set to "templated" and "delete" set to true; when
        /// hosted, the parent NonJobTabForm carries out the delete.
        /// </summary>
        private void UserChoseToDelete(Object sender, DialogClickEventArgs e)
        {
            m_activityClosing = true;

            if (this.Parent == null)
            {
                Bundle mBundle = new Bundle();
                mBundle.PutString("mode", "templated");
                mBundle.PutBoolean("delete", true);

                Intent resultIntent = new Intent();
                resultIntent.PutExtras(mBundle);

                SetResult(Result.Ok, resultIntent);
                Finish();
            }
            else
            {
                ((NonJobTabForm)Parent).UserChoseToDelete();
            }
        }

        /// <summary>
        /// Resets the save item's title each time the menu opens.
        /// </summary>
        public override bool OnMenuOpened(int featureId, IMenu menu)
        {
            if (m_commandMenuItem != null)
            {
                m_commandMenuItem.SetTitle("Save");
            }
            return base.OnMenuOpened(featureId, menu);
        }

        /// <summary>
        /// Consumes attachments passed back under AttachmentsListView.DataGUID: the stored entry is
        /// removed and the GUID reset, so each handoff is processed once. The form is then
        /// validated with Validate(false).
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            // we should only hit this now when in multipage formats, otherwise no harm

            if (AttachmentsListView.DataGUID != null && AttachmentsListView.DataGUID != "")
            {
                List<Attachment> attachments = ObjectStorer.GetData<List<Attachment>>(AttachmentsListView.DataGUID);
                ObjectStorer.RemoveData(AttachmentsListView.DataGUID);
                AttachmentsListView.DataGUID = "";
                if (attachments != null)
                {
                    foreach (Attachment a in attachments)
                    {
                        // Deduplicated by file name. For example, if a.jpg is already held, a
                        // returned a.jpg is ignored and only new names are added.
                        if (! m_attachments.Select(attachment => attachment.FileName).Contains(a.FileName))
                        {
                            m_attachments.Add(a);
                        }
                    }
                }
            }
            Validate(false);
        }

        /// <summary>
        /// m_selectedData is left null when the form returns no results.
        /// </summary>
        public void Save()
        {
            m_selectedData = null;

            List<TemplateResults> data = GetResultToReturn();

            if (data.Count > 0)
            {
                m_selectedData = data;
            }
        }

        /// <summary>
        /// Used by the back button when partial saves are allowed; the validity is computed and
        /// passed on, so an invalid form can still be saved.
        /// </summary>
        private void SaveAndClose()
        {
            bool isValid = Validate(false);

            SaveAndClose(isValid);
        }

        /// <summary>
        /// isValid goes back as the "isvalid" extra when standalone, or to the parent's Save when
        /// hosted.
        /// </summary>
        private void SaveAndClose(bool isValid)
        {
            Save();

            m_activityClosing = true;

            if (this.Parent == null)
            {

                Bundle mBundle = new Bundle();
                mBundle.PutString("mode", "templated");
                mBundle.PutBoolean("delete", false);
                mBundle.PutBoolean("isvalid", isValid);

                Intent resultIntent = new Intent();
                resultIntent.PutExtras(mBundle);

                SetResult(Result.Ok, resultIntent);
                Finish();
            }
            else
            {
                ((NonJobTabForm)this.Parent).Save(isValid);
            }

            // Forgets the original names, so a later exit will not remove attachments that were
            // just saved.
            m_originalAttachments = null;
        }

        /// <summary>
        /// Matches the key "Attachments" with exact case, unlike the case-insensitive checks
        /// elsewhere.
        /// </summary>
        private void AssignAssetDataToControls()
        {
            // AssetsActivity should be populated if the person made changes to it!!

            if (m_assetsActivity == null || m_assetsActivity.Asset == null)
            {
                return;
            }

            foreach (AssetTemplateItem key in m_assetsActivity.Asset.TemplateData)
            {
                m_tForm.SetControlValueFromText(key.Key, key.Value, false);

                if (key.Key == "Attachments")
                {
                    LoadAttachments(key.Value); // load after initial construction
                }

            }
        }

        /// <summary>
        /// Passes m_jobId with each value, and reloads attachments when it reaches the attachments
        /// field.
        /// </summary>
        private void AssignInputDataToControls()
        {

            if (InputData == null)
            {
                return;
            }

            foreach (Field field in InputData.Detail)
            {
                m_tForm.SetControlValueFromText(field.Name, field.Value, false, m_jobId);

                if (field.Name.ToLower() == "attachments")
                {
                    LoadAttachments(field.Value); // load after initial construction
                }
            }
        }

        /// <summary>
        /// Restores each persisted item by name, passing true as the third argument, unlike the
        /// other restore paths.
        /// </summary>
        private void AssignPersistDataToControls()
        {
            if (PersistData == null)
            {
                return;
            }

            foreach (PersistDataItem pdi in PersistData)
            {
                m_tForm.SetControlValueFromText(pdi.ItemName, pdi.ItemValue, true);
            }
        }

        // Added for Asset Templates
        private static List<TemplateResults> m_selectedData = null;
        /// <summary>
        /// Read-only static access, so the last saved results can be read after the activity has
        /// finished.
        /// </summary>
        public static List<TemplateResults> SelectedData
        {
            get { return m_selectedData; }
        }

        /// <summary>
        /// Gets the control results and appends the attachment entry.
        /// </summary>
        private List<TemplateResults> GetResultToReturn()
        {
            List<TemplateResults> results = m_tForm.GetResults();

            SaveAttachments(results);

            return results;
        }

        /// <summary>
        /// Joins the file names with commas, so a.jpg and b.jpg become "a.jpg,b.jpg"; nothing is
        /// added when there are no attachments.
        /// </summary>
        private void SaveAttachments(List<TemplateResults> results)
        {
            if (m_attachments.Count > 0)
            {
                string attach = "";
                for (int i = 0; i < m_attachments.Count; i++)
                {
                    attach += m_attachments[i].FileName + (i == m_attachments.Count - 1 ? "" : ",");
                }
                results.Add(new TemplateResults("Attachments", attach, "attachments"));
            }
        }

        /// <summary>
        /// Cancels the form: newly added attachments are removed only when an original list was
        /// loaded, the asset storer entry is dropped, and the activity finishes with Canceled.
        /// </summary>
        private void UserChoseToExit(Object sender, DialogClickEventArgs e)
        {
            if (m_originalAttachments != null)
            {
                RemoveNewlyAddedAttachments();
                m_originalAttachments = null;
            }

            if (m_guid != null)
            {
                ObjectStorer.RemoveData(m_guid);
            }

            Intent resultIntent = new Intent();

            SetResult(Result.Canceled, resultIntent);

            m_activityClosing = true;

            Finish();
        }

        /// <summary>
        /// New attachments are those whose names are not in the original list; with originals a and
        /// b and current a, b and c, only c is removed. Removal needs a saved job and its
        /// container: the attachment comes off the job, its files and records are deleted, and the
        /// job is saved.
        /// </summary>
        private void RemoveNewlyAddedAttachments()
        {
            if (m_originalAttachments != null)
            {
                List<Attachment> newAttachments = m_attachments.Where(a => ! m_originalAttachments.Contains(a.FileName)).ToList();

                if (newAttachments.Count > 0)
                {
                    //We probably should only do this if the job has been saved. Thinking about the
                    //scenario where the user renames the file, then cancels their job, we'll
                    //then have a renamed file on the device that won't be associated w/a job.
                    if (m_jobId > 0)
                    {
                        JobTemplateFormDataContainer jobContainer = JobTemplateForm.DataList.GetDataForGivenJob(m_jobId, true);
                        if (jobContainer != null)
                        {
                            foreach (Attachment attachment in newAttachments)
                            {
                                jobContainer.LoadedJob.Attachments.Remove(attachment);
                            }
                            AttachmentsDBManager.DeleteAttachmentsAndFiles(newAttachments);
                            jobContainer.LoadedJob.SaveJobToDatabase();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only forwards to the base class.
        /// </summary>
        protected override void AssignEventHandlersToButtons(TemplateForm tForm)
        {
            base.AssignEventHandlersToButtons(tForm);
        }

        /// <summary>
        /// With partial save, back saves and closes; otherwise it asks for confirmation and
        /// discards through UserChoseToExit.
        /// </summary>
        public override void OnBackPressed()
        {
            if (m_allowPartialSave)
            {
                SaveAndClose();
            }
            else
            {
                AndroidDialogBox.ShowDialogBox(
                this,
                "Exit",
                "Any new data you have entered will be lost. Do you wish to proceed?",
                "Yes",
                "No",
                UserChoseToExit);
            }
        }

        /// <summary>
        /// Only forwards to the base class.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
        }
    }
}
