/*
 * Runs the Android screen in which one job is worked, as a tab of a tabbed viewer. OnCreate takes
 * the job id, template name and a viewer key from the intent, finds the job's container in the
 * static DataList, loads or reuses the job and its page layouts, and places the first page here
 * and any later pages as extra viewer tabs. After a one-second pause FormLoaded switches the form
 * on, and UpdateJobState derives the next flow step from the job's travel events, labels the
 * viewer's command item with it and locks the inputs until arrival. ProcessMenuEvent carries out
 * that command, possibly first asking for a list entry or for mileage and resuming from
 * OnActivityResult, and the travel, done and opened messages go out on worker threads that post
 * back to the UI thread. Objects handed to other screens travel as ObjectStorer keys; this form
 * removes the parts, viewer and signature keys itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.Common.GPS;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.Stock.OrderRequest;
using Aldator.Connect.JobLibrary.Stock.StockNotUsed;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.ConnectMobile4.Daily_Records.TravelHome;
using Aldator.ConnectMobile4.JobActivities;
using Aldator.ConnectMobile4.JobActivities.Assets;
using Aldator.ConnectMobile4.JobActivities.Customer;
using Aldator.ConnectMobile4.JobActivities.Notes;
using Aldator.ConnectMobile4.JobActivities.Tasks;
using Aldator.ConnectMobile4.OneOfficeStock.Used;
using Aldator.ConnectMobile4.Signature;
using Aldator.ConnectMobile4.Stock.CParts;
using Aldator.ConnectMobile4.Support;
using Aldator.ConnectMobile4.Templates.CustomControls.DynamicData;
using Aldator.ConnectMobile4.Templates.ListViews;
using Aldator.ConnectMobile4.Templates.ResultsProcessors;
using Log = Aldator.Common.Log;
using RefreshStockOrderLines = Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Stock.OrderLinesSummary.Refresh;

namespace Aldator.ConnectMobile4.Templates.TemplateForms
{
    /// <summary>
    /// The job data tab of the tabbed job viewer: the screen a job is worked in. It shows the job's
    /// template form and walks the job through its processing flow (start travelling, arrived,
    /// done, or finish visit for a job of several visits). Until the engineer has arrived the
    /// inputs are locked. The job's data lives in DataList, one container per job, which the
    /// screens opened from here share.
    /// </summary>
    [Activity(Label = "JobTemplateForm")]
    public class JobTemplateForm : BaseTemplateForm, ITemplateComboBoxRespondable, ITravelEventSentRespondable
    {
        /// <summary>
        /// Static, so a job's container outlives a destroyed and recreated screen; every instance
        /// and the static helpers (HasUserArrived, StockHasBeenUpdated) look jobs up in it by id.
        /// The form never adds a container itself: OnCreate closes the screen when none exists for
        /// its job.
        /// </summary>
        private static readonly JobTemplateFormDataContainerList m_dataList = new JobTemplateFormDataContainerList();
        /// <summary>
        /// Next candidate view id for page tabs, shared by all instances; GetNextViewID moves it
        /// past ids already used in the viewer, so it only grows while the process lives.
        /// </summary>
        static int m_id = 1;

        /// <summary>
        /// Taken from ObjectStorer under m_webViewerGuid; GetData&lt;T&gt; gives null for an
        /// unknown key, and OnCreate then closes the screen.
        /// </summary>
        private TabbedWebViewer m_webViewerObj;
        /// <summary>
        /// This key is removed from ObjectStorer in OnDestroy.
        /// </summary>
        private string m_webViewerGuid;
        /// <summary>
        /// Read from the "hhcreated" string extra; true makes LoadJob build the job in memory
        /// instead of reading it from the database, and it is passed on to the customer screen.
        /// </summary>
        private bool m_handheldCreated;
        /// <summary>
        /// A child job skips the current-job checks: it is never made the current job and never
        /// asks for another job to be put down.
        /// </summary>
        private bool m_childJob;
        /// <summary>
        /// The first page's layout, handed to the base class by GetTextViewAdjustmentLLayout.
        /// </summary>
        private LinearLayout m_textAdjustLLayout;
        /// <summary>
        /// Tab ids (page titles) whose page has been laid out, so LayoutPage runs at most once per
        /// tab; entries are only ever added.
        /// </summary>
        private List<string> m_tabsLayedOut = new List<string>();
        /// <summary>
        /// Non-null while the half-second wait that turns validation back on is running; a tab
        /// change during that wait does not start another.
        /// </summary>
        private Thread m_tabChangedThread;
        /// <summary>
        /// Built in OnCreate from the job's form; it tells ProcessMenuEvent which list entry the
        /// flow wants before a step.
        /// </summary>
        private ProcessingFlowLinkCache m_processingFlowLinkCache;

        // The processing flow list entry asked for before a step, and the step to carry on with.
        private ProcessingFlowLinkItem m_processingFlowItem;
        /// <summary>
        /// Set together with m_processingFlowItem when the user agrees to add the entry;
        /// OnActivityResult replays it through ProcessMenuEvent with fromMenu false.
        /// </summary>
        private string m_pendingMenuEvent;

        /// <summary>
        /// The list whose single entry was opened by ProcessClickLVOnlyOneItem; OnActivityResult
        /// applies the result to it and then clears it, as it also does on a cancelled result.
        /// </summary>
        private TemplateListView m_oneItemListView;
        /// <summary>
        /// Keys of the job's parts lists while the parts screen is open; both are set in
        /// partsButton_Click and both removed in OnResume, which tests only m_partsGuid.
        /// </summary>
        private string m_partsGuid;
        private string m_partsNotUsedGuid;
        /// <summary>
        /// Set by SetJobDone and FinishVisit so that OnPause does not save a job that is being sent
        /// or dropped.
        /// </summary>
        private bool m_activityClosing;

        public JobTemplateForm()
            : base(TemplateFormType.Job)
        {
            // With this set, OnCreate checks for a cache reset before touching any job data.
            IsJobDataLoaded = true;
        }

        /// <summary>
        /// The data of every job opened since the cache was loaded, one container per job.
        /// </summary>
        public static JobTemplateFormDataContainerList DataList
        {
            get { return m_dataList; }
        }

        /// <summary>
        /// Raised with a job's new parts list after the server has updated the stock, so an open
        /// parts screen can show it.
        /// </summary>
        public static event EventHandler<UpdatePartsActivityEventArgs> RefreshPartsActivity;

        /// <summary>
        /// The tabbed viewer this form is the job data tab of.
        /// </summary>
        public TabbedWebViewer WebViewerObj
        {
            get { return m_webViewerObj; }
        }

        #region Lifecycle

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            try
            {
                // A cache reset leaves no job data to work on.
                if (IsJobDataLoaded && AppStorage.GetAppStorageInstance().JobDataReset)
                {
                    Log.WriteLog("Exiting activity [" + ComponentName.ClassName + "] as cache has been reset and job data is not present", ELogType.Lifecycle);
                    Finish();
                    return;
                }

                // The combo boxes' shared loaded flag is cleared before this form's views are
                // built, and the spinner layout they use is set.
                TemplateComboBox.TemplateFormLoaded = false;
                AppStorage.GetAppStorageInstance().SpinnerID = Resource.Layout.control_combobox;

                // A missing "jobid" extra gives 0.
                m_jobId = Intent.GetIntExtra("jobid", 0);
                m_templateName = Intent.GetStringExtra("template");
                // These two flags arrive as string extras and are converted to booleans.
                m_handheldCreated = TConverting.ToBoolean(Intent.GetStringExtra("hhcreated"));
                m_childJob = TConverting.ToBoolean(Intent.GetStringExtra("childjob"));
                m_webViewerGuid = Intent.GetStringExtra("webViewerGuid");
                m_webViewerObj = ObjectStorer.GetData<TabbedWebViewer>(m_webViewerGuid);

                Log.WriteLog("Job template form created with jobid of [" + m_jobId.ToString() + "] and template [" + m_templateName + "]", ELogType.Job);

                // All three come from outside this screen: the container from DataList, the
                // template from the template list by name, the viewer from ObjectStorer; missing
                // any one closes the screen with a toast but no alert.
                JobTemplateFormDataContainer data = DataList.GetDataForGivenJob(m_jobId);
                Template template = TemplateList.GetTemplate(m_templateName);
                if (data == null || m_webViewerObj == null || template == null)
                {
                    Log.WriteLog("Could not open the job template form for jobid [" + m_jobId.ToString() + "]: its data, viewer or template is missing", ELogType.Warning);
                    Toast.MakeText(this, "A problem occurred loading the " + JobNameManager.SingularName.ToLower() + ". Please reload it.", ToastLength.Long).Show();
                    Finish();
                    return;
                }

                // LoadJob must run before the pages are placed, since it makes sure
                // data.LinearLayoutsInstance holds the layouts that LoadOnePage and
                // LoadSeveralPages add.
                LoadJob(data);

                // Registers this screen with the job's container: StockHasBeenUpdated posts to it,
                // and OnDestroy clears it only while it still points here.
                data.JobTemplateFormInstance = this;
                m_isTemplateMultiPage = template.UsePages;
                m_displayJobType = data.LoadedJob.DisplayJobType;

                // The base layout is set first; the page layouts are then added over it with
                // AddContentView.
                SetContentView(Resource.Layout.jobtemplates);

                // The container's TemplateForm is the one LoadJob has just set up for the job.
                TemplateForm tForm = data.TemplateForm;
                PlaceBorderAroundActiveInputs(tForm);

                if (m_isTemplateMultiPage)
                {
                    LoadSeveralPages(data);
                }
                else
                {
                    LoadOnePage(data);
                }

                // The notes button is inserted at index 0 of the first page's layout, above its
                // inputs.
                if (template.HasNotes)
                {
                    AddNotesButton(data);
                }

                AssignEventHandlers();

                // The cache reads the form, so it is built after the layout; CheckTimedItems runs
                // once each time the screen is created.
                m_processingFlowLinkCache = new ProcessingFlowLinkCache();
                m_processingFlowLinkCache.Populate(tForm);
                m_processingFlowLinkCache.CheckTimedItems(tForm);

                // The job library raises one handler only, so a static one serves every open job.
                RefreshStockOrderLines.AddStockHasBeenUpdatedMethod(StockHasBeenUpdated, null);

                // The opened message goes only on a job's first load and only when the container
                // asks for it; the flag is then cleared either way, so a recreated screen does not
                // send it again.
                if (data.IsInitialLoad && data.SendJobOpenedTravelEvent)
                {
                    SendJobOpenedEvent(data.LoadedJob);
                }
                data.SendJobOpenedTravelEvent = false;

                // The form is switched on once the views have settled.
                new Pause(1000, new Pause.CallBack(FormLoaded), this).PauseOnAnotherThread();
            }
            catch (Exception ex)
            {
                // Any failure closes the screen after alerting, leaving the job's container in
                // DataList.
                AlertHandler.SendAlert(6098, "A problem occurred setting up the JobTemplateForm", ex);
                Toast.MakeText(this, "A problem occurred loading the " + JobNameManager.SingularName.ToLower() + ". Please contact support.", ToastLength.Long).Show();
                Finish();
            }
        }

        /// <summary>
        /// On the first load the job is read afresh from the database (a job created on the handset
        /// is new, or lives only in memory) onto new views; a recreated screen keeps the job and
        /// views it had.
        /// </summary>
        private void LoadJob(JobTemplateFormDataContainer data)
        {
            // A recreated screen finds IsInitialLoad false and a loaded job, and goes straight to
            // the layouts.
            if (data.IsInitialLoad || data.LoadedJob == null)
            {
                if (m_handheldCreated)
                {
                    // A handset-created job is not in the database, so its object is built from
                    // the intent's id, template and child flag.
                    Job job = new Job();
                    job.JobID = m_jobId;
                    job.Template = m_templateName;
                    job.IsChildJob = m_childJob;

                    job.TemplateForm = LoadDisplayTemplateForm(job);
                    // A job left mid-way gets new views, filled with what it holds: its old views
                    // still call the closed form.
                    if (data.LoadedJob != null)
                    {
                        // Example: a handset job opened, edited and left keeps its data only in
                        // data.LoadedJob; writing that to XML and reading it into the new job
                        // brings the entries back on the new views.
                        job.LoadFromXML(data.LoadedJob.WriteToXMLString());
                    }

                    data.LoadedJob = job;
                    // Cleared in both branches so the layouts are built again below from the new
                    // job's form.
                    data.LinearLayoutsInstance = null;
                }
                else
                {
                    Job job = new Job();
                    // The job fills the form it already holds, so its fields get input views.
                    job.TemplateForm = LoadDisplayTemplateForm(job);
                    // The form is attached before the data is read, so loading fills its fields.
                    job.LoadDataFromDataBase(m_jobId);
                    // The form checks the job's customer, assets and tasks through its loaded job.
                    job.TemplateForm.LoadedJob = job;
                    data.LoadedJob = job;
                    data.LinearLayoutsInstance = null;
                }
            }

            // Skipped on a recreated screen, which reuses its layouts; GetPageLayout then detaches
            // each one from its old parent.
            if (data.LinearLayoutsInstance == null)
            {
                data.LinearLayoutsInstance = data.TemplateForm.GetLinearLayout();
            }
        }

        /// <summary>
        /// The job's template form with its input views (a job read in the background holds one
        /// without them).
        /// </summary>
        private TemplateForm LoadDisplayTemplateForm(Job job)
        {
            // The form is built for the orientation the screen has at load time; both portrait
            // directions count as portrait.
            ScreenOrientation orientation = ViewSupport.GetOrientation(this);
            bool isPortrait = orientation == ScreenOrientation.Portrait || orientation == ScreenOrientation.ReversePortrait;
            TemplateForm tForm = new TemplateForm(job, isPortrait, null);
            tForm.LoadXml(TemplateList.GetTemplateXMLFromDatabase(m_templateName), this, true, true);
            return tForm;
        }

        /// <summary>
        /// Called when the one-second pause set up in OnCreate ends. Clearing IsInitialLoad here
        /// makes later creations of the screen reuse the loaded job and its layouts.
        /// </summary>
        private void FormLoaded()
        {
            TurnTemplateFormOn();

            JobTemplateFormDataContainer data = DataList.GetDataForGivenJob(m_jobId);
            if (data != null)
            {
                data.IsInitialLoad = false;
            }

            UpdateJobState();
        }

        /// <summary>
        /// OnResume also runs on return from every screen opened from here, any of which may have
        /// changed the job.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            try
            {
                // Lists handed to the parts screen are only needed while it is open.
                if (m_partsGuid != null)
                {
                    // Both keys are released together, since they are only ever set together.
                    ObjectStorer.RemoveData(m_partsGuid);
                    ObjectStorer.RemoveData(m_partsNotUsedGuid);
                    m_partsGuid = null;
                    m_partsNotUsedGuid = null;
                }

                // Revalidating and recomputing the step keeps the menu and the input lock in line
                // with what the other screen changed.
                if (GetTemplateForm() != null)
                {
                    Validate(false);
                    UpdateJobState();
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6099, "A problem occurred in JobTemplateForm.OnResume", ex);
            }
        }

        protected override void OnPause()
        {
            base.OnPause();

            // Whatever has been entered so far is kept with the job.
            if (!m_activityClosing)
            {
                // Skipped once the job is being finished, since SetJobDone and FinishVisit deal
                // with it.
                SaveJob();
            }
        }

        protected override void OnDestroy()
        {
            try
            {
                // A newer instance for the same job may already have registered itself in the
                // container, so only this instance's own entry is cleared.
                JobTemplateFormDataContainer data = DataList.GetDataForGivenJob(m_jobId);
                if (data != null && data.JobTemplateFormInstance == this)
                {
                    data.JobTemplateFormInstance = null;
                }

                // The viewer key is released together with this screen.
                ObjectStorer.RemoveData(m_webViewerGuid);

                base.OnDestroy();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6100, "A problem occurred in JobTemplateForm.OnDestroy", ex);
            }
        }

        private void SaveJob()
        {
            // With no container or no loaded job nothing is saved.
            JobTemplateFormDataContainer data = DataList.GetDataForGivenJob(m_jobId);
            // A job created on the handset is kept in memory until it is done.
            if (data != null && data.LoadedJob != null && !data.LoadedJob.IsHandHeldCreated)
            {
                data.LoadedJob.SaveJobToDatabase();
            }
        }

        #endregion

        #region Layout

        protected override LinearLayout GetTextViewAdjustmentLLayout()
        {
            return m_textAdjustLLayout;
        }

        /// <summary>
        /// Wraps a page layout in a scroll view of the given width and full height (-1 is
        /// MatchParent), centred in a white relative layout.
        /// </summary>
        private RelativeLayout GetPageLayout(LinearLayout l, int width)
        {
            // A layout kept from an earlier screen still hangs on that screen's scroll view.
            if (l.Parent is ViewGroup)
            {
                ((ViewGroup)l.Parent).RemoveView(l);
            }

            l.SetBackgroundResource(Resource.Drawable.template_form_tab);
            l.VerticalScrollBarEnabled = true;

            ScrollView sv = new ScrollView(this);
            // Every scroll view is kept in the base class's list.
            m_scrollViews.Add(sv);
            sv.AddView(l);
            sv.LayoutParameters = new ViewGroup.LayoutParams(width, -1);

            RelativeLayout rl = new RelativeLayout(this);
            rl.AddView(sv);
            rl.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            rl.SetGravity(GravityFlags.CenterHorizontal);
            rl.SetBackgroundColor(Android.Graphics.Color.White);
            return rl;
        }

        private void LoadOnePage(JobTemplateFormDataContainer data)
        {
            // A single-page template uses only the first layout.
            LinearLayout l = data.LinearLayoutsInstance[0].LLayout;
            m_textAdjustLLayout = l;
            // The page starts hidden.
            l.Visibility = ViewStates.Invisible;

            m_scrollViews = new List<ScrollView>();
            // Example: a 1080-pixel-wide screen gives a scroll view 1026 pixels wide.
            SizePixels screenResolution = ViewSupport.GetScreenSizePixels(this);
            // The scroll view takes 95% of the screen width and is centred.
            AddContentView(GetPageLayout(l, (int)((float)screenResolution.Width * 0.95)), new ViewGroup.LayoutParams(-1, -1));
        }

        /// <summary>
        /// The first page is this tab's own content; every later page becomes another tab of the
        /// viewer, after the job data tab.
        /// </summary>
        private void LoadSeveralPages(JobTemplateFormDataContainer data)
        {
            SizePixels screenResolution = ViewSupport.GetScreenSizePixels(this);
            // Example: a 720-pixel-wide screen gives pages 684 pixels wide.
            int newWidth = (int)((float)screenResolution.Width * 0.95);
            m_scrollViews = new List<ScrollView>();

            List<LinearLayoutAndTitle> linearLayoutAndTitles = data.LinearLayoutsInstance;
            TabHost tabHost = m_webViewerObj.TabHost;

            // Index 0 goes into this screen; each later layout gets a fresh view id, is added to
            // the tab host's content view and is shown through a tab titled with the page title.
            for (int i = 0; i < linearLayoutAndTitles.Count; i++)
            {
                RelativeLayout rl = GetPageLayout(linearLayoutAndTitles[i].LLayout, newWidth);
                if (i == 0)
                {
                    m_textAdjustLLayout = linearLayoutAndTitles[i].LLayout;
                    AddContentView(rl, new ViewGroup.LayoutParams(-1, -1));
                }
                else
                {
                    string title = linearLayoutAndTitles[i].Title;

                    // SetContent looks the page up by this id, so it must be unique within the
                    // viewer.
                    rl.Id = GetNextViewID();
                    tabHost.TabContentView.AddView(rl);

                    // The page title is also the tab id that TabChanged reports, so LayoutPage
                    // receives it as the page id.
                    TabHost.TabSpec spec = tabHost.NewTabSpec(title);
                    spec.SetIndicator(title);
                    spec.SetContent(rl.Id);
                    tabHost.AddTab(spec);
                }
            }

            tabHost.TabChanged += TabHost_TabChanged;

            // The headers are sized once the tabs have been laid out.
            new Thread(AdjustTextViewHeaders).Start();
        }

        private void AdjustTextViewHeaders()
        {
            // A 50 ms wait on a worker thread before the tab headers are sized.
            Thread.Sleep(50);
            AdjustTextViewHeaders(m_webViewerObj.TabHost.TabWidget);
        }

        /// <summary>
        /// Example: with m_id at 1 and ids 1 and 2 already in the viewer, the loop stops at 3,
        /// which is returned, and m_id is left at 4.
        /// </summary>
        private int GetNextViewID()
        {
            while (m_webViewerObj.FindViewById(m_id) != null)
            {
                m_id++;
            }

            return m_id++;
        }

        /// <summary>
        /// Runs on each tab switch of the viewer.
        /// </summary>
        private void TabHost_TabChanged(object sender, TabHost.TabChangeEventArgs e)
        {
            // Validation is held off while the tab switches, so controls do not flash red.
            if (m_tabChangedThread == null)
            {
                TemplateForm tForm = GetTemplateForm();
                if (tForm != null)
                {
                    // Validation is switched off at once and a worker thread switches it back on
                    // after the wait.
                    tForm.IgnoreValidation = true;
                    m_tabChangedThread = new Thread(SetIgnoreValidationToFalse);
                    m_tabChangedThread.Start();
                }
            }

            // A page's images and attachment views are laid out the first time it is shown.
            if (!m_tabsLayedOut.Contains(e.TabId))
            {
                // Recorded before the thread starts, so a later visit to the tab does not lay it
                // out again.
                m_tabsLayedOut.Add(e.TabId);
                new Thread(LayoutPage).Start(e.TabId);
            }
        }

        /// <summary>
        /// Runs on a worker thread; pageID is the tab id, which is the page title set in
        /// LoadSeveralPages.
        /// </summary>
        private void LayoutPage(object pageID)
        {
            try
            {
                string templatePageIDString = pageID.ToString();

                // Waits 100 ms before the page's attachment views and inline images are laid out.
                Thread.Sleep(100);
                TemplateForm tForm = GetTemplateForm();

                LayoutAttachmentViews(tForm, templatePageIDString);
                LayOutInlineImages(tForm, templatePageIDString);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6101, "A problem occurred laying out the page [" + pageID + "] of the job template form", ex);
            }
        }

        /// <summary>
        /// Example: a switch at 0 ms turns validation off until about 500 ms; a second switch at
        /// 200 ms finds m_tabChangedThread set, so validation still comes back at about 500 ms.
        /// </summary>
        private void SetIgnoreValidationToFalse()
        {
            Thread.Sleep(500);
            TemplateForm tForm = GetTemplateForm();
            if (tForm != null)
            {
                tForm.IgnoreValidation = false;
            }
            // Clearing the field lets the next tab switch start a new wait.
            m_tabChangedThread = null;
        }

        /// <summary>
        /// Shows the viewer's tab of the given index (the sheet and history tabs come first).
        /// </summary>
        public void GoToTab(int index)
        {
            // Posted to the viewer's UI thread; an index at or past the tab count is ignored.
            ActivitySupport.RunOnActivityThread(m_webViewerObj, () =>
            {
                if (index < m_webViewerObj.TabHost.TabWidget.TabCount)
                {
                    m_webViewerObj.TabHost.CurrentTab = index;
                }
            });
        }

        private void AddNotesButton(JobTemplateFormDataContainer data)
        {
            // The button comes from an inflated layout and is detached from that layout's
            // container before it is added to the page.
            Button notesButton = LayoutInflater.From(this).Inflate(Resource.Layout.button, null).FindViewById<Button>(Resource.Id.button1);
            if (notesButton.Parent is ViewGroup)
            {
                ((ViewGroup)notesButton.Parent).RemoveView(notesButton);
            }
            notesButton.Text = JobNameManager.SingularName + " Notes";
            // Full width (-1) and wrap-content height (-2).
            notesButton.LayoutParameters = new ViewGroup.LayoutParams(-1, -2);
            notesButton.Click += notesButton_Click;
            data.LinearLayoutsInstance[0].LLayout.AddView(notesButton, 0);
        }

        #endregion

        #region Job state

        /// <summary>
        /// The next step of the job's processing flow: travelling and arrival come first when the
        /// template asks for them; after that the job can be done.
        /// </summary>
        private static ProcessingFlowLinkType GetNextStep(Job job)
        {
            // Without a template there is no flow to follow, so the job counts as ready to be
            // done.
            Template template = TemplateList.GetTemplate(job.Template);
            if (template == null)
            {
                return ProcessingFlowLinkType.Done;
            }

            // Only the events since the last reset event count.
            TravelEvent.TravelEventList events = job.TravelEvents.GetAllTravelEventsSinceLastResetEventOrderedChronologically();
            bool hasArrived = events.Contains(typeof(TravelEvent.Arrived));

            // Worked example: with both StartTravelling and Arrived switched on, no events gives
            // StartedTravelling, a StartedTravelling event alone gives Arrived, and an Arrived
            // event gives Done. With only StartTravelling on, the step after starting to travel is
            // Done; an Arrived event also passes the travelling step.
            if (template.ProcessingFlow.StartTravelling.Value && !hasArrived && !events.Contains(typeof(TravelEvent.StartedTravelling)))
            {
                return ProcessingFlowLinkType.StartedTravelling;
            }

            if (template.ProcessingFlow.Arrived.Value && !hasArrived)
            {
                return ProcessingFlowLinkType.Arrived;
            }

            return ProcessingFlowLinkType.Done;
        }

        /// <summary>
        /// True once the job's travel steps are over (at once for a template without them).
        /// </summary>
        public static bool HasUserArrived(int jobId)
        {
            // A job that is not loaded in DataList counts as not arrived.
            JobTemplateFormDataContainer data = DataList.GetDataForGivenJob(jobId);
            if (data == null || data.LoadedJob == null)
            {
                return false;
            }

            return GetNextStep(data.LoadedJob) == ProcessingFlowLinkType.Done;
        }

        /// <summary>
        /// A job of several visits can end today's visit without being done. presentDoneButton is
        /// true while visits remain after this one: the job's command then stays "Done" and the
        /// extra menu item finishes the visit; on the last visit the extra item would only repeat
        /// "Done".
        /// </summary>
        public static void SetMultiPeriodVariables(int jobId, out bool isMultiPeriod, out bool presentDoneButton)
        {
            isMultiPeriod = false;
            presentDoneButton = false;

            JobDetails jobDetails = JobDetails.GetJobDetails(jobId);
            if (jobDetails == null || jobDetails.JobPeriods == null)
            {
                return;
            }

            // Example: three periods with one finished gives isMultiPeriod true and two
            // unfinished, so presentDoneButton is true; with two finished only one is unfinished,
            // so presentDoneButton is false. A single period gives false for both.
            isMultiPeriod = jobDetails.JobPeriods.Count > 1;
            presentDoneButton = jobDetails.JobPeriods.Count(p => !p.Finished) > 1;
        }

        /// <summary>
        /// Puts the job's next step on the viewer's command menu item and locks the inputs (with a
        /// padlock on the tabs) until the engineer has arrived.
        /// </summary>
        private void UpdateJobState()
        {
            JobTemplateFormDataContainer data = DataList.GetDataForGivenJob(m_jobId);
            if (data == null || data.LoadedJob == null || m_webViewerObj == null)
            {
                return;
            }

            ProcessingFlowLinkType step = GetNextStep(data.LoadedJob);
            // The job counts as arrived exactly when nothing is left before Done.
            bool arrived = step == ProcessingFlowLinkType.Done;

            string title;
            switch (step)
            {
                case ProcessingFlowLinkType.StartedTravelling:
                    title = StringConstants.START_TRAVELLING;
                    break;
                case ProcessingFlowLinkType.Arrived:
                    title = StringConstants.ARRIVED;
                    break;
                default:
                    title = StringConstants.DONE;
                    break;
            }

            bool isMultiPeriod;
            bool presentDoneButton;
            SetMultiPeriodVariables(m_jobId, out isMultiPeriod, out presentDoneButton);

            // ControlsEnabled is also what the job buttons pass on as "enablecontrols",
            // "oparrived" and "controlsenabled".
            ControlsEnabled = arrived;
            SetInputsEnabled(data.TemplateForm, arrived);

            // The menu items belong to the viewer, so the updates run on its UI thread.
            ActivitySupport.RunOnActivityThread(m_webViewerObj, () =>
            {
                try
                {
                    m_webViewerObj.UpdateCommandMenuItem(title);

                    // The visibility is stored on the viewer as well as applied to the item when
                    // the menu item already exists.
                    m_webViewerObj.FinishShiftMenuItemVisible = arrived && isMultiPeriod && presentDoneButton;
                    if (m_webViewerObj.FinishShiftMenuItem != null)
                    {
                        m_webViewerObj.FinishShiftMenuItem.SetVisible(m_webViewerObj.FinishShiftMenuItemVisible);
                    }

                    // Breaks can only be recorded on site.
                    if (m_webViewerObj.ExtraTravelEventsMenuItem != null)
                    {
                        m_webViewerObj.ExtraTravelEventsMenuItem.SetVisible(arrived);
                    }

                    if (arrived)
                    {
                        m_webViewerObj.RemovePadlockIcon();
                    }
                    else
                    {
                        m_webViewerObj.AddPadlockIcon();
                    }

                    m_webViewerObj.SetTelephoneMenuItems();
                }
                catch (Exception ex)
                {
                    AlertHandler.SendAlert(6102, "A problem occurred updating the job menu", ex);
                }
            });
        }

        /// <summary>
        /// Before arrival text can't be typed and spinners and check boxes can't be changed; buttons
        /// still open their lists read-only.
        /// </summary>
        private void SetInputsEnabled(TemplateForm tForm, bool enabled)
        {
            if (tForm == null)
            {
                return;
            }

            // Runs on this screen's UI thread. Enabling hands over to the form's EnableControls;
            // disabling walks every view of every template control.
            ActivitySupport.RunOnActivityThread(this, () =>
            {
                if (enabled)
                {
                    tForm.EnableControls();
                    return;
                }

                foreach (TemplateControl control in tForm.GetAllTemplateControls())
                {
                    foreach (View view in control.Controls)
                    {
                        if (view is EditText)
                        {
                            // Text fields are made unfocusable rather than disabled.
                            view.Focusable = false;
                            view.FocusableInTouchMode = false;
                        }
                        else if ((view is Spinner) || (view is CompoundButton))
                        {
                            // Views of any other type, such as buttons, are left as they are.
                            view.Enabled = false;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// The job library calls this once the travel event has gone (SendTravelEvent passes this
        /// screen to it): the progress display closes, the job is saved and the menu moves on to
        /// the next step.
        /// </summary>
        public void TravelEventSent()
        {
            ActivitySupport.RunOnActivityThread(this, () =>
            {
                Processing.Complete();
                SaveJob();
                UpdateJobState();
            });
        }

        #endregion

        #region Menu events

        /// <summary>
        /// Carries out the job's command menu item (and the viewer's multi-visit item). fromMenu is
        /// false when a step is taken up again after the list entry it needed was added, so the
        /// user is not asked twice.
        /// </summary>
        public void ProcessMenuEvent(string menuTitle, bool fromMenu)
        {
            try
            {
                // Later code that needs an activity context uses this screen.
                AppStorage.GetAppStorageInstance().ContextManager.CurrentContext = this;

                JobTemplateFormDataContainer data = DataList.GetDataForGivenJob(m_jobId);
                if (data == null || data.LoadedJob == null)
                {
                    Toast.MakeText(this, "A problem occurred processing the click event. Please reload the job", ToastLength.Long).Show();
                    return;
                }

                Job job = data.LoadedJob;
                ProcessingFlowLinkType step;

                // Only the four flow titles and "Site History" do anything; any other title is
                // logged and ignored.
                switch (menuTitle)
                {
                    case StringConstants.START_TRAVELLING:
                        step = ProcessingFlowLinkType.StartedTravelling;
                        break;
                    case StringConstants.ARRIVED:
                        step = ProcessingFlowLinkType.Arrived;
                        break;
                    case StringConstants.DONE:
                        step = ProcessingFlowLinkType.Done;
                        break;
                    case StringConstants.FINISH_VISIT:
                        step = ProcessingFlowLinkType.FinishDay;
                        break;
                    case "Site History":
                        m_webViewerObj.GoToHistoryTab();
                        return;
                    default:
                        Log.WriteLog("The job template form has no action for the menu item [" + menuTitle + "]", ELogType.Job);
                        return;
                }

                // A menu that was built before the last step may still show it.
                if (step != ProcessingFlowLinkType.FinishDay && step != GetNextStep(job))
                {
                    // Example: a menu still labelled Arrived after the job has arrived gives step
                    // Arrived while GetNextStep says Done, so the menu is relabelled and nothing
                    // is sent. FinishDay is not a flow step and is never checked this way.
                    UpdateJobState();
                    return;
                }

                // Another job has to be put down before travelling to this one.
                if (step != ProcessingFlowLinkType.Done && step != ProcessingFlowLinkType.FinishDay && !m_childJob)
                {
                    // -1 means there is no current job.
                    int currentJobID = CurrentJobManager.GetCurrentJobID();
                    if (currentJobID != -1 && currentJobID != m_jobId)
                    {
                        // Yes puts the other job down and runs the same step again with fromMenu
                        // false; No leaves both jobs as they were.
                        AndroidDialogBox.ShowDialogBox(this, "Current " + JobNameManager.SingularName,
                            "You are still working on another " + JobNameManager.SingularName.ToLower() + ". Do you wish to put it down and carry on with this one?",
                            "Yes", "No", (sender, e) =>
                            {
                                CurrentJobManager.UserChoseToClearCurrentJob();
                                ProcessMenuEvent(menuTitle, false);
                            });
                        return;
                    }
                }

                // The processing flow may ask for a list entry before the step.
                TemplateForm tForm = data.TemplateForm;
                // When starting to travel a daily entry is looked for first; only if there is none
                // is the next unprocessed entry for the step looked up.
                ProcessingFlowLinkItem item = null;
                if (step == ProcessingFlowLinkType.StartedTravelling)
                {
                    item = m_processingFlowLinkCache.GetNextDailyItem(tForm);
                }
                if (item == null)
                {
                    item = m_processingFlowLinkCache.GetNextUnprocessedItem(step, tForm);
                }
                if (item != null)
                {
                    // The step waits; OnActivityResult takes it up again once the entry has been
                    // added.
                    AskForProcessingFlowItem(item, menuTitle);
                    return;
                }

                switch (step)
                {
                    case ProcessingFlowLinkType.StartedTravelling:
                    case ProcessingFlowLinkType.Arrived:
                        TakeTravelStep(job, step == ProcessingFlowLinkType.StartedTravelling ? EMileageReason.StartTravel : EMileageReason.Arrive, fromMenu);
                        break;

                    case ProcessingFlowLinkType.Done:
                        // The job is only done once the form validates; with fromMenu false the
                        // confirmation is skipped.
                        if (Validate(true))
                        {
                            if (fromMenu)
                            {
                                Template template = TemplateList.GetTemplate(job.Template);
                                // The OK button shows the template's done prompt when it has one,
                                // otherwise "Yes".
                                string okText = (template != null && template.ProcessingFlow.TDone.Prompt != "") ? template.ProcessingFlow.TDone.Prompt : "Yes";
                                AndroidDialogBox.ShowDialogBox(this, StringConstants.DONE,
                                    "Have you finished this " + JobNameManager.SingularName.ToLower() + "? It will be sent and removed from your device.",
                                    okText, "No", (sender, e) => SetJobDone(job));
                            }
                            else
                            {
                                SetJobDone(job);
                            }
                        }
                        break;

                    case ProcessingFlowLinkType.FinishDay:
                        if (fromMenu)
                        {
                            AndroidDialogBox.ShowDialogBox(this, StringConstants.FINISH_VISIT,
                                "Do you wish to finish this visit? The " + JobNameManager.SingularName.ToLower() + " stays on your device for the next one.",
                                "Yes", "No", (sender, e) => FinishVisit(job));
                        }
                        else
                        {
                            FinishVisit(job);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6103, "A problem occurred processing the menu event [" + menuTitle + "] in the job template form", ex);
                Toast.MakeText(this, "A problem occurred processing the click event. Please reload the job", ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Asks for the list entry the processing flow wants before a step; once it has been added
        /// the step is taken up again.
        /// </summary>
        private void AskForProcessingFlowItem(ProcessingFlowLinkItem item, string menuTitle)
        {
            // The flow item sits two levels below its list view.
            TemplateListView listView = item.Parent.Parent;

            // OK stores the item and the menu title and opens the list's add screen; Cancel stores
            // nothing and leaves the step untaken.
            AndroidDialogBox.ShowDialogBox(this, listView.LabelText, item.Prompt, "OK", "Cancel", (sender, e) =>
            {
                m_processingFlowItem = item;
                m_pendingMenuEvent = menuTitle;
                CommonListViewRoutines.Add(this, listView.LaunchTemplate, listView.DisplayFields, m_jobId, listView.LabelText, null, listView.AllowPartialSave);
            });
        }

        private void TakeTravelStep(Job job, EMileageReason reason, bool fromMenu)
        {
            Template template = TemplateList.GetTemplate(job.Template);
            // Picks the template's start-travelling or arrived settings for the step.
            Template.TProcessingFlow.TravelEvent travelEvent = (reason == EMileageReason.StartTravel) ? (Template.TProcessingFlow.TravelEvent)template.ProcessingFlow.StartTravelling : template.ProcessingFlow.Arrived;

            // With mileage the step is sent from OnActivityResult once the mileage screen returns
            // the vehicle and mileage.
            if (travelEvent.Mileage)
            {
                Intent mileageIntent = new Intent();
                mileageIntent.SetClass(this, typeof(MileageActivity));

                Bundle bundle = new Bundle();
                bundle.PutBoolean("showReason", false);
                // The mileage screen's reasons are in the same order as EMileageReason.
                bundle.PutString("initialReason", (reason == EMileageReason.StartTravel) ? StringConstants.START_TRAVELLING : StringConstants.ARRIVED);
                mileageIntent.PutExtras(bundle);

                StartActivityForResult(mileageIntent, (reason == EMileageReason.StartTravel) ? IntConstants.JOB_TEMPLATE_FORM_START_TRAVEL_CODE : IntConstants.JOB_TEMPLATE_FORM_ARRIVED_CODE);
            }
            else if (fromMenu && travelEvent.Prompt != "")
            {
                string stepName = (reason == EMileageReason.StartTravel) ? StringConstants.START_TRAVELLING : StringConstants.ARRIVED;
                AndroidDialogBox.ShowDialogBox(this, stepName, stepName + "?", travelEvent.Prompt, "Cancel",
                    (sender, e) => SendTravelEvent(job, reason, "", -1, travelEvent.Sync));
            }
            else
            {
                // Without the mileage screen no vehicle is given and the mileage is -1.
                SendTravelEvent(job, reason, "", -1, travelEvent.Sync);
            }
        }

        /// <summary>
        /// Records the travel step with the job and sends it on a worker thread (it reads the GPS);
        /// TravelEventSent then updates the screen.
        /// </summary>
        private void SendTravelEvent(Job job, EMileageReason reason, string vehicle, int mileage, bool syncAfter)
        {
            // A job being travelled to or worked on is the current job.
            if (!m_childJob)
            {
                CurrentJobManager.SetJobAsCurrentJob(job.JobID);
            }

            // The progress display is closed by TravelEventSent, or by the failure path below.
            Processing.Setup(2);
            Processing.Update((reason == EMileageReason.StartTravel) ? StringConstants.START_TRAVELLING : StringConstants.ARRIVED);

            // The time is taken on the UI thread, so the event carries the moment the step was
            // taken, not when the worker thread gets to it.
            DateTime eventDT = TConverting.GetCurrentDT();
            new Thread(() =>
            {
                try
                {
                    if (reason == EMileageReason.StartTravel)
                    {
                        // This screen is passed as the one to tell when the event has been sent.
                        job.SetStartTravelling(eventDT, vehicle, mileage, syncAfter, this);
                    }
                    else
                    {
                        job.SetArrived(eventDT, vehicle, mileage, syncAfter, this);
                    }
                }
                catch (Exception ex)
                {
                    AlertHandler.SendAlert(6104, "A problem occurred sending the travel event for job [" + job.JobID.ToString() + "]", ex);
                    ActivitySupport.RunOnActivityThread(this, () => Processing.Complete());
                }
            }).Start();
        }

        /// <summary>
        /// Sends the finished job to the server (which removes it from the device) and closes the
        /// job's screens.
        /// </summary>
        private void SetJobDone(Job job)
        {
            // Set first so the OnPause that follows closing the viewer does not save the job
            // again.
            m_activityClosing = true;
            DateTime doneDT = TConverting.GetCurrentDT();

            // A handset-created job is neither saved nor queued as a pending Done message.
            if (!job.IsHandHeldCreated)
            {
                job.SaveJobToDatabase();
                // Kept until the job has been sent, so it is sent again after a crash.
                JobMessageManager.AddMessage(job.JobID, JobMessageType.Done, doneDT);
            }

            Processing.Setup(3);
            Processing.Update("Sending " + JobNameManager.SingularName.ToLower());

            new Thread(() =>
            {
                try
                {
                    // Runs on a worker thread; a failure is alerted but the screens still close.
                    job.SetJobDone(doneDT);
                }
                catch (Exception ex)
                {
                    AlertHandler.SendAlert(6105, "A problem occurred finishing job [" + job.JobID.ToString() + "]", ex);
                }

                ActivitySupport.RunOnActivityThread(this, () =>
                {
                    Processing.Complete();
                    // The container goes once sending is over, so the job is not reopened from
                    // memory.
                    DataList.RemoveDataForGivenJob(job.JobID);
                    Toast.MakeText(this, JobNameManager.SingularName + " sent", ToastLength.Long).Show();
                    m_webViewerObj.Finish();
                });
            }).Start();
        }

        /// <summary>
        /// Ends today's visit of a job of several visits: the server is told the job is closed for
        /// now, travel starts again from the beginning next time, and the list entries the flow
        /// asked for are asked for again.
        /// </summary>
        private void FinishVisit(Job job)
        {
            m_activityClosing = true;

            // The list entries the flow asked for are marked as not yet given.
            m_processingFlowLinkCache.ResetLVProcessingFlowItems(job.TemplateForm);

            CurrentJobManager.ClearCurrentJobComplete(job);
            CurrentJobManager.ResetCurrentJobIDIfItMatches(job.JobID);

            // Removing the container means the next opening reads the job from the database again.
            DataList.RemoveDataForGivenJob(job.JobID);
            // A sync with the server follows at once.
            BaseHttpFuncs.SynchronizeWithServer();

            Toast.MakeText(this, "Visit finished", ToastLength.Long).Show();
            m_webViewerObj.Finish();
        }

        /// <summary>
        /// Tells the server the job has been opened on the handset; the pending message is resent
        /// if this fails.
        /// </summary>
        private static void SendJobOpenedEvent(Job job)
        {
            // Only jobs that came from the server are reported as opened.
            if (job.IsHandHeldCreated || !job.ConnectJob)
            {
                return;
            }

            DateTime openedDT = TConverting.GetCurrentDT();
            // The message is queued before sending and removed only once SendConnectDocument
            // returns, so a failure leaves it pending.
            JobMessageManager.AddMessage(job.JobID, JobMessageType.Opened, openedDT);

            new Thread(() =>
            {
                try
                {
                    BaseHttpFuncs.SendConnectDocument(
                        TravelEvent.JobOpened.CreateMessage(openedDT, job.JobID, GPSManager.GetCurrentGPSLocation(300, false)),
                        "Job " + job.JobID + " loaded");
                    JobMessageManager.RemoveMessage(job.JobID, JobMessageType.Opened);
                }
                catch (Exception ex)
                {
                    AlertHandler.SendAlert(6106, "A problem occurred sending the job opened event for job [" + job.JobID.ToString() + "]", ex);
                }
            }).Start();
        }

        /// <summary>
        /// After the server has changed the stock, an open job reloads its parts and tells an open
        /// parts screen.
        /// </summary>
        private static void StockHasBeenUpdated(object sender, RefreshStockOrderLines.StockUpdatedArgs e)
        {
            try
            {
                // Each job id the server changed is handled; ids whose job is not loaded here are
                // skipped.
                foreach (int jobID in e.JobIDs)
                {
                    JobTemplateFormDataContainer data = DataList.GetDataForGivenJob(jobID);
                    if (data == null || data.LoadedJob == null)
                    {
                        continue;
                    }

                    // The parts are read from the database again and replace the job's list.
                    PartInProgressList parts = new PartInProgressList();
                    parts.PopulateFromDB(jobID);
                    data.LoadedJob.PartsInProgress = parts;

                    // Copied to a local so the null check and the call see the same handler list.
                    EventHandler<UpdatePartsActivityEventArgs> handler = RefreshPartsActivity;
                    if (handler != null)
                    {
                        UpdatePartsActivityEventArgs args = new UpdatePartsActivityEventArgs() { PartsInProgress = parts };
                        // Raised on the job screen's UI thread when one is open, otherwise on the
                        // calling thread.
                        Activity activity = data.JobTemplateFormInstance;
                        if (activity != null)
                        {
                            ActivitySupport.RunOnActivityThread(activity, () => handler(null, args));
                        }
                        else
                        {
                            handler(null, args);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6107, "A problem occurred refreshing the parts of the loaded jobs", ex);
            }
        }

        #endregion

        #region Job buttons

        protected override void AssignEventHandlersToButtons(TemplateForm tForm)
        {
            // The base wires its own buttons first; each job button is wired only when the
            // template has it.
            base.AssignEventHandlersToButtons(tForm);

            AssignClick(tForm.GetTasksButton(), tasksButton_Click);
            AssignClick(tForm.GetCustomersButton(), customerButton_Click);
            AssignClick(tForm.GetAssetsButton(), assetsButton_Click);
            AssignClick(tForm.GetTaskSurveyButton(), taskSurveyButton_Click);
            AssignClick(tForm.GetRunningLateButton(), runningLateButton_Click);
            AssignClick(tForm.GetDynamicControlButton(), dynamicDataButton_Click);
            AssignClick(tForm.GetOOPartsControlButton(), ooPartsButton_Click);
            AssignClick(tForm.GetPartsButton(), partsButton_Click);

            // Kept so OnActivityResult can grey it once the alerts have been seen.
            m_clearAlertsButton = tForm.GetClearAlertsButton();
            AssignClick(m_clearAlertsButton, clearAlertsButton_Click);
        }

        private static void AssignClick(Button button, EventHandler handler)
        {
            if (button != null)
            {
                button.Click += handler;
            }
        }

        private Job GetLoadedJob()
        {
            JobTemplateFormDataContainer data = DataList.GetDataForGivenJob(m_jobId);
            // Null when the job's container is gone from DataList.
            return (data == null) ? null : data.LoadedJob;
        }

        private void StartJobActivity(Type activityType, Bundle bundle)
        {
            Intent intent = new Intent();
            intent.SetClass(this, activityType);
            intent.PutExtras(bundle);
            StartActivity(intent);
        }

        private void tasksButton_Click(object sender, EventArgs e)
        {
            try
            {
                Job job = GetLoadedJob();
                Bundle bundle = new Bundle();
                bundle.PutInt("jobid", m_jobId);
                // Recharge is offered when the job's form has a recharge control.
                bundle.PutBoolean("rechargeavailable", job.TemplateForm.FindTemplateControl(typeof(TemplateRecharge)) != null);
                bundle.PutString("contract", job.Contract);
                bundle.PutString("enablecontrols", ControlsEnabled.ToString());
                StartJobActivity(typeof(JobTasks), bundle);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6108, "A problem occurred opening the tasks", ex);
            }
        }

        private void customerButton_Click(object sender, EventArgs e)
        {
            try
            {
                TemplateCustomer customerControl = (TemplateCustomer)GetTemplateForm().FindTemplateControl(typeof(TemplateCustomer));
                Bundle bundle = new Bundle();
                bundle.PutInt("jobid", m_jobId);
                bundle.PutString("enablecontrols", ControlsEnabled.ToString());
                // Look-up needs both the inputs unlocked and a customer control whose edit mode is
                // not disabled.
                bundle.PutBoolean("enablelookup", ControlsEnabled && customerControl.HandHeldEditMode != EHandHeldEditMode.disabled);
                bundle.PutBoolean("enableaddnew", customerControl.EnableAddNewCustomer);
                bundle.PutBoolean("nonjob", false);
                bundle.PutBoolean("hhcreated", m_handheldCreated);
                StartJobActivity(typeof(CustomerActivity), bundle);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6109, "A problem occurred opening the customer", ex);
            }
        }

        private void assetsButton_Click(object sender, EventArgs e)
        {
            Bundle bundle = new Bundle();
            bundle.PutInt("jobid", m_jobId);
            bundle.PutString("enablecontrols", ControlsEnabled.ToString());
            StartJobActivity(typeof(AssetsListView), bundle);
        }

        private void taskSurveyButton_Click(object sender, EventArgs e)
        {
            Job job = GetLoadedJob();
            Bundle bundle = new Bundle();
            bundle.PutBoolean("oparrived", ControlsEnabled);
            bundle.PutBoolean("enablecontrols", ControlsEnabled);
            // The survey works on the job itself; the survey screen releases the entry.
            bundle.PutString("guid", ObjectStorer.AddData(job));
            bundle.PutString("linkedlistview", job.TemplateForm.GetTasksSurveyLinkedListView());
            StartJobActivity(typeof(CustomControls.TaskSurveyControl.TaskSurveyMenu.TaskSurveyMenu), bundle);
        }

        private void runningLateButton_Click(object sender, EventArgs e)
        {
            Bundle bundle = new Bundle();
            bundle.PutInt("jobid", m_jobId);
            // The running late control is handed over by ObjectStorer key.
            bundle.PutString("guid", ObjectStorer.AddData(GetTemplateForm().FindTemplateControl(typeof(TemplateRunningLate))));
            StartJobActivity(typeof(CustomControls.RunningLateControl.RunningLateControl), bundle);
        }

        private void dynamicDataButton_Click(object sender, EventArgs e)
        {
            Bundle bundle = new Bundle();
            bundle.PutInt("jobid", m_jobId);
            StartJobActivity(typeof(DynamicDataList), bundle);
        }

        private void ooPartsButton_Click(object sender, EventArgs e)
        {
            Bundle bundle = new Bundle();
            bundle.PutInt("jobid", m_jobId);
            StartJobActivity(typeof(StockUsed), bundle);
        }

        private void partsButton_Click(object sender, EventArgs e)
        {
            try
            {
                Job job = GetLoadedJob();
                // The parts lists are created on first use; an existing in-progress list is not
                // read again.
                if (job.PartsInProgress == null)
                {
                    job.PartsInProgress = new PartInProgressList();
                    job.PartsInProgress.PopulateFromDB(m_jobId);
                }
                if (job.PartsPickedUp == null)
                {
                    job.PartsPickedUp = new PartNotUsedList();
                }

                // The parts screen works on the job's own lists; they are released on return.
                m_partsGuid = ObjectStorer.AddData(job.PartsInProgress);
                m_partsNotUsedGuid = ObjectStorer.AddData(job.PartsPickedUp);

                Bundle bundle = new Bundle();
                bundle.PutString("guid", m_partsGuid);
                bundle.PutString("guidPartsNotUsed", m_partsNotUsedGuid);
                bundle.PutBoolean("oparrived", ControlsEnabled);
                bundle.PutBoolean("controlsenabled", ControlsEnabled);
                bundle.PutInt("jobid", m_jobId);
                bundle.PutString("jobno", job.JobNumber);
                StartJobActivity(typeof(PartsActivity), bundle);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6110, "A problem occurred opening the parts", ex);
            }
        }

        private void notesButton_Click(object sender, EventArgs e)
        {
            Bundle bundle = new Bundle();
            bundle.PutInt("jobid", m_jobId);
            StartJobActivity(typeof(JobNoteViewer), bundle);
        }

        private void clearAlertsButton_Click(object sender, EventArgs e)
        {
            Job job = GetLoadedJob();
            TemplateClearAlerts clearAlerts = job.GetAlertsCustomControl();

            Intent intent = new Intent();
            intent.SetClass(this, typeof(ClearAlertsActivity));

            Bundle bundle = new Bundle();
            bundle.PutInt("jobid", m_jobId);
            bundle.PutString("enablecontrols", ControlsEnabled.ToString());
            // Alerts not yet viewed have to be acknowledged.
            bundle.PutBoolean("acknowledge", !job.HaveAlertsBeenViewed);
            // The clear alerts control's text is shown when it has any; otherwise the job's own
            // alert text is.
            bundle.PutString("text", (clearAlerts != null && !string.IsNullOrEmpty(clearAlerts.AlertText)) ? clearAlerts.AlertText : job.AlertText);
            intent.PutExtras(bundle);

            StartActivityForResult(intent, IntConstants.CLEAR_ALERT_REQUEST_CODE);
        }

        /// <summary>
        /// A list of one entry opens that entry (or a new one) straight away.
        /// </summary>
        protected override void ProcessClickLVOnlyOneItem(TemplateListView listView)
        {
            m_oneItemListView = listView;

            // With one or more entries the first is edited; with none a new one is added.
            if (listView.DataListCollection.Count > 0)
            {
                CommonListViewRoutines.Edit(this, listView.LaunchTemplate, listView.DisplayFields, listView.DataListCollection.ElementAt(0), m_jobId, listView.LabelText, null, listView.AllowPartialSave);
            }
            else
            {
                CommonListViewRoutines.Add(this, listView.LaunchTemplate, listView.DisplayFields, m_jobId, listView.LabelText, null, listView.AllowPartialSave);
            }
        }

        #endregion

        #region Results

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            try
            {
                AppStorage.GetAppStorageInstance().ContextManager.CurrentContext = this;
                Job job = GetLoadedJob();
                if (job == null)
                {
                    return;
                }

                // The alerts result is handled whatever the result code, so backing out of the
                // alerts screen also marks them as viewed.
                if (requestCode == IntConstants.CLEAR_ALERT_REQUEST_CODE)
                {
                    // Opening the alerts screen counts as having seen them.
                    job.HaveAlertsBeenViewed = true;
                    SaveJob();
                    SetClearAlertsButtonColour(Color.Gray);
                    return;
                }

                // Any other cancelled result drops the pending entry and the one-entry list;
                // m_pendingMenuEvent stays, but it is only replayed alongside a pending entry.
                if (resultCode != Result.Ok)
                {
                    m_processingFlowItem = null;
                    m_oneItemListView = null;
                    return;
                }

                switch (requestCode)
                {
                    case IntConstants.JOB_TEMPLATE_FORM_START_TRAVEL_CODE:
                    case IntConstants.JOB_TEMPLATE_FORM_ARRIVED_CODE:
                        {
                            Template template = TemplateList.GetTemplate(job.Template);
                            EMileageReason reason = (requestCode == IntConstants.JOB_TEMPLATE_FORM_START_TRAVEL_CODE) ? EMileageReason.StartTravel : EMileageReason.Arrive;
                            // Sync follows the template's setting for the step; a missing mileage
                            // extra gives 0.
                            bool sync = (reason == EMileageReason.StartTravel) ? template.ProcessingFlow.StartTravelling.Sync : template.ProcessingFlow.Arrived.Sync;
                            SendTravelEvent(job, reason, data.GetStringExtra("vehicle"), data.GetIntExtra("mileage", 0), sync);
                        }
                        break;

                    case IntConstants.ADD_FROM_TEMPLATE:
                    case IntConstants.EDIT_FROM_TEMPLATE:
                        // An entry the flow asked for is handled first and always counted as
                        // added, then the step resumes; otherwise the result belongs to a
                        // one-entry list.
                        if (m_processingFlowItem != null)
                        {
                            ProcessingFlowLinkItem item = m_processingFlowItem;
                            m_processingFlowItem = null;

                            new ProcessChildTemplateResult
                            {
                                Job = job,
                                ListViewTemplate = item.Parent.Parent,
                                WasItemAdded = true,
                                ProcessingFlowItem = item
                            }.Go(data);

                            SetListViewButtons();
                            // The step that asked for the entry carries on.
                            ProcessMenuEvent(m_pendingMenuEvent, false);
                        }
                        else if (m_oneItemListView != null)
                        {
                            new ProcessChildTemplateResult
                            {
                                Job = job,
                                ListViewTemplate = m_oneItemListView,
                                WasItemAdded = requestCode == IntConstants.ADD_FROM_TEMPLATE
                            }.Go(data);

                            m_oneItemListView = null;
                            SetListViewButtons();
                            Validate(false);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6111, "A problem occurred processing an activity result in the job template form", ex);
            }
        }

        #endregion

        #region Signatures

        /// <summary>
        /// Fetches the signature the signature screen handed back (under the "guid" extra).
        /// </summary>
        public static bool GetSigDataFromIntent(Activity activity, Intent data, out SignatureProcess sigProcess)
        {
            sigProcess = null;

            string guid = data.GetStringExtra("guid");
            sigProcess = ObjectStorer.GetData<SignatureProcess>(guid);
            // Each entry is read once.
            ObjectStorer.RemoveData(guid);

            // Both an unknown key and a stored object of another type give null here.
            if (sigProcess == null)
            {
                Toast.MakeText(activity, "There was a problem with the data. Please try again", ToastLength.Long).Show();
                Log.WriteLog("The signature data was null", ELogType.Warning);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Fills the job's signature from what was taken: the picture, or the reason there is none,
        /// the signee, the name entered and, when asked for, the time signed for.
        /// </summary>
        public static bool SaveSignatureData(Activity activity, string signeeName, Aldator.Connect.JobLibrary.JobData.Signature sig, SignatureProcess sigProcess)
        {
            try
            {
                // One timestamp is used for both the picture time and the signature time.
                DateTime now = TConverting.GetCurrentDT();
                Reason noSigReason = sigProcess.NoSignatureData.NoSignatureReason;

                // With no reason given a picture is required; without its bytes nothing is filled
                // in and false is returned.
                if (noSigReason == null)
                {
                    if (sigProcess.SignatureData.BitmapAsBuffer == null)
                    {
                        Toast.MakeText(activity, "There was a problem with the data. Please try again", ToastLength.Long).Show();
                        Log.WriteLog("The signature array was null", ELogType.Warning);
                        return false;
                    }

                    sig.BitmapSignature = sigProcess.SignatureData.BitmapAsBuffer;
                    sig.DtPicture = now;
                    sig.FileName = "signature.jpg";
                }
                else
                {
                    // With a reason given no picture or picture time is set.
                    sig.NoSignatureReason = noSigReason;
                }

                sig.Signee = signeeName;
                sig.DtSignature = now;
                sig.PersonsName = sigProcess.SigneeData.EnteredName;

                // The minutes are set only when the time was both asked for and fully entered.
                if (sigProcess.TimeTakenData.IsRequired && sigProcess.TimeTakenData.IsComplete)
                {
                    sig.MinutesSignedFor = sigProcess.TimeTakenData.ConvertResultToMinutes();
                }

                return true;
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(7200, "A problem occurred saving the signature", ex);
                Toast.MakeText(activity, "A problem occurred getting the signature. Please try again.", ToastLength.Long).Show();
                return false;
            }
        }

        #endregion
    }
}
