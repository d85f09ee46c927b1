/*
 * Shows one job as a tab activity with up to three tabs, added in this order: an optional job
 * sheet rendered as HTML in a WebView, an optional site history tab, and the job data tab that
 * hosts JobTemplateForm. OnCreate first checks that cached data for the job exists, then shows a
 * processing indicator and hands tab construction to OnCreatePart2 through a 500 ms Pause.
 * m_wasJobSheetAdded and m_wasJobHistoryAdded record which optional tabs exist, and every tab
 * index calculation depends on them. OnCreateOptionsMenu builds the options menu, and
 * ProcessMenuItemClick dispatches clicks by title, forwarding unmatched titles to the job's
 * JobTemplateForm instance. The selected tab is kept in shared preferences and restored only for
 * the same template and job id.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Aldator.ConnectMobile4.Support;
using Aldator.ConnectMobile4.Activities;
using Aldator.ConnectMobile4.Templates.TemplateForms;
using Aldator.Common;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Android.Content;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary;
using System;
using System.Data;
using System.Xml;
using Aldator.Common.DataStorage;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using System.Text.RegularExpressions;
using Aldator.ConnectMobile4.JobActivities.History;
using Aldator.ConnectMobile4.Templates;
using Aldator.Connect.Common.DocumentPortal;
using Aldator.ConnectMobile4.DocumentPortal;
using SiteHistory = Aldator.ConnectMobile4.JobActivities.History.SiteHistory;

namespace Aldator.ConnectMobile4.JobActivities
{
    
    /// <summary>
    /// SingleTop means a launch intent aimed at an instance already on top of the task goes to that
    /// instance instead of creating another one.
    /// </summary>
    [Activity(Label = "", LaunchMode = LaunchMode.SingleTop)]
    public class TabbedWebViewer : BaseTabActivity   
    {
        /// <summary>
        /// Read from the "jobid" extra, defaulting to 0. It keys every DataList lookup, the saved
        /// tab preferences and the extras passed to child activities.
        /// </summary>
        private int m_jobId;
        /// <summary>
        /// Read from the "template" extra and possibly null. It feeds the job sheet, the history
        /// support check, the handheld job load and the check that saved tab state belongs to this
        /// job.
        /// </summary>
        private string m_template;
        /// <summary>
        /// Set in OnCreatePart2 from the "hhcreated" string extra. When true, the history tab is
        /// skipped and the data tab loads m_template directly instead of looking up the job type.
        /// </summary>
        private bool m_handheldCreated;
        /// <summary>
        /// Set from the boolean "childjob" extra and passed on to JobTemplateForm as a "Y"/"N"
        /// string.
        /// </summary>
        private bool m_childJob;
        /// <summary>
        /// Starts true, and only SetUpJobSheetTab clears it, when no sheet HTML is produced. Before
        /// OnCreatePart2 runs it therefore reads true even though no tab exists yet.
        /// </summary>
        private bool m_wasJobSheetAdded = true;
        /// <summary>
        /// Starts true. SetUpJobHistoryTab then sets it explicitly either way.
        /// </summary>
        private bool m_wasJobHistoryAdded = true;
        /// <summary>
        /// Public switch that, together with the history tab and the file port, decides whether the
        /// "Site History" menu item is added.
        /// </summary>
        private bool m_showJobHistoryMenu = true;
        /// <summary>
        /// Assigned only when the "Site History" item is added. Otherwise it stays null.
        /// </summary>
        private IMenuItem m_jobHistoryMenuItem;
        /// <summary>
        /// Assigned only when the job sheet tab is added. While it is null, the print item is not
        /// offered and PrintJobSheet does nothing.
        /// </summary>
        private WebView m_webViewer;
        /// <summary>
        /// Set whenever OnCreate finishes early, so OnCreateOptionsMenu returns false instead of
        /// building a menu for a closing activity.
        /// </summary>
        private bool m_isActivityFinishing;

        // We create the menu action buttons in OnCreateOptions menu so we need to
        // stop OnCreateOptionsMenu getting called again when the screen gets rotated
        private bool m_hasOnCreateOptionsMenuBeenCalled;

        public bool HandheldCreated
        {
            get { return m_handheldCreated; }

            set { m_handheldCreated = value;}
        }

        public bool ChildJob
        {
            get { return m_childJob; }

            set { m_childJob = value; }
        }

        public bool WasJobSheetAdded
        {
            get { return m_wasJobSheetAdded; }
        }

        public bool WasJobHistoryAdded
        {
            get { return m_wasJobHistoryAdded; }
        }

        public IMenuItem JobHistoryMenuItem
        {
            get { return m_jobHistoryMenuItem;}
        }

        public bool ShowJobHistoryMenu
        {
            get {return m_showJobHistoryMenu;}
            set {m_showJobHistoryMenu = value;}
        }

        /// <summary>
        /// Setting IsJobDataLoaded here means OnCreate performs the cache reset check on every
        /// creation of this activity.
        /// </summary>
        public TabbedWebViewer()
        {
            IsJobDataLoaded = true;
        }

        /// <summary>
        /// Filled by SetTelephoneMenuItems and read by the text and call menu cases. Those items
        /// only exist once it has been filled.
        /// </summary>
        private Aldator.ConnectMobile4.Support.CustomerTelephoneNumbers m_telephoneNos;
        /// <summary>
        /// Keeps the menu passed to OnCreateOptionsMenu, so the public SetTelephoneMenuItems can
        /// add items to it later.
        /// </summary>
        private IMenu m_menu;
        /// <summary>
        /// Becomes true only after telephone items are added, which prevents duplicates. If no
        /// valid number was found it stays false, so a later call tries again.
        /// </summary>
        private bool m_telephoneOptionsAdded;


        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                SetContentView(Resource.Layout.JobTabActivity);

                if (IsJobDataLoaded)
                {
                    AppStorage storage = AppStorage.GetAppStorageInstance();
                
                    // After a cache reset the job data is gone, so the activity closes at once.
                    // m_isActivityFinishing keeps the options menu from being built.
                    if (storage.JobDataReset)
                    {
                        Log.WriteLog("Exiting activity [" + ComponentName.ClassName + "] as cache has been reset and job data is not present", ELogType.Lifecycle);
                        Finish();
                        m_isActivityFinishing = true;
                        return;
                    }
                }

                // Both extras are read before the data check, because the check and the failure
                // log use m_jobId.
                m_template = Intent.GetStringExtra("template");
                m_jobId = Intent.GetIntExtra("jobid", 0);

                Log.WriteLog ("Tabbed Job Viewer created with jobid of [" + m_jobId.ToString() + "]", ELogType.Job);

                // perform checks first here so that we do not process the oncreate2 method
                // as that method will cause an error to be thrown if the data is not present
                if (!JobTemplateForm.DataList.IsDataForGivenJobPresent(m_jobId))
                {
				
                    // If we are not rotating (which would cause an exit because the activity is already running) then show message to user
                    if (!base.WasRotated)
                    {
                        // The toast is skipped after a rotation, so the user is not told twice
                        // about the same missing data.
                        Toast.MakeText(this, "The data for this job is not present on your device", ToastLength.Long).Show();
                        Log.WriteLog ("Exiting TabbedWebViewer as the jobdata is not present", ELogType.Job);
                    }
                    // The flag is set before Finish so that OnCreateOptionsMenu sees it if it runs
                    // during shutdown.
                    m_isActivityFinishing = true;
                    Finish();
                    return;
                }

                // perform intensive load on separate thread
                Processing.Setup(3);        // will take this long to process
                // The indicator is configured before the pause. When OnCreate returns, no tabs
                // exist yet, because OnCreatePart2 adds them after the delay.
                Processing.Update("Loading");

                // OnCreatePart2 runs when the 500 ms pause ends. Anything that needs the tabs,
                // such as the padlock and history tab methods, depends on it having run.
                new Pause(500, OnCreatePart2, this).PauseOnAnotherThread();

            }
            catch (Exception error)
            {
                // Any failure during creation raises alert 6045, tells the user to contact support
                // and closes the activity.
                AlertHandler.SendAlert(6045, "A problem occurred opening the tabbed web viewer", error, 2);
                Toast.MakeText(this, "A problem occurred opening this job. Please contact support.", ToastLength.Long).Show();
                Finish();
            }
        }

        /// <summary>
        /// Adds the tabs in a fixed order: job sheet, history, then data. AddPadlockIcon,
        /// RemovePadlockIcon and the history tab methods compute indexes from this order, so
        /// reordering these calls breaks them.
        /// </summary>
        private void OnCreatePart2()
        {
            try
            {

                // HandheldCreated must be set before the two tab setup calls below, because both
                // read it.
                HandheldCreated = TConverting.ToBoolean(Intent.GetStringExtra("hhcreated"));
                ChildJob = Intent.GetBooleanExtra("childjob", false);
                SetUpJobSheetTab();
                SetUpJobHistoryTab();

                // Set up the job data tab
                TabHost.TabSpec spec = TabHost.NewTabSpec(JobNameManager.SingularName + " Data");
                // The tag and indicator text must stay identical to the tag used by
                // SetCurrentTabByTag below and by SwitchToJobData.
                spec.SetIndicator(JobNameManager.SingularName + " Data");

                Intent intent;
                // Handheld jobs carry their template in the intent. Other jobs look up their job
                // type in the system database.
                if (HandheldCreated)
                {
                    intent = GetIntentToLoadJob(m_template);
                }
                else
                {
                    intent = GetIntentToLoadJob();
                }

                // The intent starts JobTemplateForm inside this tab as an embedded activity.
                spec.SetContent(intent);

                TabHost.AddTab(spec);

                // set a default tab, so that no tabs get shown by default
                // i.e. we dont want the job history and job sheet tabs
                // showing when we enter a job
                TabHost.SetCurrentTabByTag(JobNameManager.SingularName + " Data");

            }
            catch (Exception error)
            {
                // A failure here is only alerted. The activity stays open with whatever tabs were
                // added before the exception.
                AlertHandler.SendAlert(6565, "A problem occurred in TabbedWebViewer.OnCreatePart2", error, 2);
            }
        }

        /// <summary>
        /// Puts the padlock drawable on the data tab and every tab after it, leaving the job sheet
        /// and history tabs unmarked. RemovePadlockIcon uses the same start index to undo it.
        /// </summary>
        public void AddPadlockIcon()
        {
            int currentTab;
            // Tab positions depend on which optional tabs were added. With history present the
            // order is Sheet, History, Data, so the data tab and later tabs start at index 2;
            // without history they start at 1. Without the job sheet tab they start one lower.
            if (m_wasJobHistoryAdded)
                currentTab = 2;
            else
                currentTab = 1;
            if (!m_wasJobSheetAdded)
                currentTab--;

            // Example: with both optional tabs and three tabs in total, the loop runs once, for
            // index 2. With neither optional tab it starts at 0 and covers every tab.
            for (int i = currentTab; i < TabWidget.ChildCount; i++)
            {
                ViewSupport.SetTabIcon(TabWidget, i, Resource.Drawable.padlock);
            }
        }

        /// <summary>
        /// Mirrors AddPadlockIcon over the same range of tabs, passing resource id 0 in place of
        /// the padlock.
        /// </summary>
        public void RemovePadlockIcon()
        {
            int currentTab;
            // This must stay in step with the start index in AddPadlockIcon and with the tab order
            // in OnCreatePart2.
            if (m_wasJobHistoryAdded)
                currentTab = 2;
            else
                currentTab = 1;
            if (!m_wasJobSheetAdded)
                currentTab--;

            for (int i = currentTab; i < TabWidget.ChildCount; i++)
            {
                ViewSupport.SetTabIcon(TabWidget, i, 0);	// remove all icons
            }
        }

        /// <summary>
        /// Setting Gone hides the tab without removing it, so the indexes other methods compute
        /// stay valid. It does nothing when no history tab was added.
        /// </summary>
        public void HideHistoryTab()
        {
            if (m_wasJobHistoryAdded)
            {
			
                // The history tab is at index 1 when the job sheet tab was added before it in
                // OnCreatePart2, and at index 0 otherwise.
                TabWidget.GetChildTabViewAt(m_wasJobSheetAdded ? 1 : 0).Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Reverses HideHistoryTab on the same index. It does nothing when no history tab exists.
        /// </summary>
        public void ShowHistoryTab()
        {
            if (m_wasJobHistoryAdded)
            {
                TabWidget.GetChildTabViewAt(m_wasJobSheetAdded ? 1 : 0).Visibility = ViewStates.Visible;
            }
        }

        public void GoToHistoryTab()
        {
            if (m_wasJobHistoryAdded)
            {
                // Relies on the "History" tag given to the tab in SetUpJobHistoryTab.
                TabHost.SetCurrentTabByTag("History");	
            }
        }

        /// <summary>
        /// Adds the history tab only for non-handheld jobs whose template supports it, and records
        /// the outcome in m_wasJobHistoryAdded. It runs after SetUpJobSheetTab, so the tab lands at
        /// index 1, or at index 0 when there is no sheet.
        /// </summary>
        private void SetUpJobHistoryTab()
        {

            if (IsJobHistorySupported() && !HandheldCreated)
            {
                // Make sure we have the data stored upfront
                JobTemplateForm.DataList.GetDataForGivenJob(m_jobId);

                // Set up the intent to show job history for this site
                Intent intent = new Intent();
                intent.SetClass(this, typeof(SiteHistory));

                Bundle bundle = new Bundle();
                // SiteHistory receives the job id under the "jobid" key.
                bundle.PutInt("jobid", m_jobId);
                intent.PutExtras(bundle);

                // Create the tab
                TabHost.TabSpec s = TabHost.NewTabSpec("History");
                s.SetIndicator("History");
                s.SetContent(intent);
                TabHost.AddTab(s);

                // Also set on success, so that calling this again after a failed attempt restores
                // the flag.
                m_wasJobHistoryAdded = true;
            }
            else
            {
                m_wasJobHistoryAdded = false;
            }

        }

        /// <summary>
        /// Reports history as unsupported when the connected server version is reported as lower
        /// than 1.1.5.16. Otherwise it parses the job's template and reports whether the template
        /// contains a customer control.
        /// </summary>
        private bool IsJobHistorySupported()
        {
            if (TSetupBase.IsFirstServerVersionLessThanSecond(TSetupBase.ConnectServerVersion, new System.Version(1, 1, 5, 16), true))
                return false;

            // Determine whether the customer information is on the given job type
            // If it's not here then don't show the site history tab
            XmlDocument document = TemplateList.GetTemplateXMLFromDatabase(m_template);
            // A throwaway TemplateForm over an empty Job is built only so the template XML can be
            // parsed into controls and searched.
            TemplateForm form = new TemplateForm(new Job(), true, null);
            form.LoadXml(document, AppStorage.GetAppStorageInstance().ContextManager.CurrentContext, true, false);

            // The site history is offered only when the template holds a TemplateCustomer control.
            return form.FindTemplateControl(typeof(TemplateCustomer)) != null;
        }

        /// <summary>
        /// Builds the sheet HTML from the job id, template and handheld flag. It runs first in
        /// OnCreatePart2 so the sheet becomes tab 0. When no HTML comes back, no tab is added and
        /// m_wasJobSheetAdded is cleared.
        /// </summary>
        private void SetUpJobSheetTab()
        {
            string jobSheetHtml = null;

            JobSheetWrapper wrapper = new JobSheetWrapper(m_jobId);
            wrapper.Template = m_template;
            wrapper.IsHandheldJob = HandheldCreated;

            wrapper.GetJobSheet();
            jobSheetHtml = wrapper.JobSheetHtml;

            // If the template and job were found, then set up the tab
            if (jobSheetHtml != null)
            {
                TabHost.TabSpec s = TabHost.NewTabSpec("Job Sheet");
                s.SetIndicator(JobNameManager.SingularName + " Sheet");
                // The content is the jobSheetWebViewer view from the JobTabActivity layout, not a
                // separate activity.
                s.SetContent(Resource.Id.jobSheetWebViewer);
                TabHost.AddTab(s);

                // Set up out web view to display the job sheet
                m_webViewer = FindViewById<WebView>(Resource.Id.jobSheetWebViewer);
                // Null base and history URLs mean the HTML is rendered inline from the string,
                // with no page to navigate back to.
                m_webViewer.LoadDataWithBaseURL(null, jobSheetHtml, "text/html", "UTF-8", null);
                (m_webViewer as WebView).Settings.BuiltInZoomControls = true;
            }
            else
            {
                // This is the only place the flag is cleared, so after OnCreatePart2 runs it is
                // false exactly when no sheet tab exists.
                m_wasJobSheetAdded = false;
            }

        }

        /// <summary>
        /// Regenerates the sheet HTML and reloads it into the existing view, for example after a
        /// note is added in OnActivityResult. Without a sheet tab it does nothing.
        /// </summary>
        public void RefreshJobSheet()
        {
            if (m_wasJobSheetAdded)
            {
                JobSheetWrapper wrapper = new JobSheetWrapper(m_jobId);
                wrapper.Template = m_template;
                wrapper.IsHandheldJob = HandheldCreated;

                wrapper.GetJobSheet();
                string jobSheetHtml = wrapper.JobSheetHtml;

                // The view is looked up again by the same resource id rather than taken from
                // m_webViewer.
                WebView webViewer = FindViewById<WebView>(Resource.Id.jobSheetWebViewer);
                webViewer.LoadDataWithBaseURL(null, jobSheetHtml, "text/html", "UTF-8", null);
                (webViewer as WebView).Settings.BuiltInZoomControls = true;
            }
        }

        /// <summary>
        /// Uses the same tag that OnCreatePart2 gives the data tab.
        /// </summary>
        public void SwitchToJobData()
        {
            TabHost.SetCurrentTabByTag(JobNameManager.SingularName + " Data");
        }

        /// <summary>
        /// Holds the command item's title, so a title set before the menu exists can be applied
        /// when OnCreateOptionsMenu first runs.
        /// </summary>
        private string m_commandMenuTitle = "";

        private IMenuItem m_commandMenuItem;

        /// <summary>
        /// Retitles the live item when the menu already exists, and always stores the title for a
        /// later first build.
        /// </summary>
        public void UpdateCommandMenuItem(string title)
        {
            if (m_commandMenuItem != null)
            {
                m_commandMenuItem.SetTitle(title);
            }

            m_commandMenuTitle = title;
        }

        /// <summary>
        /// Restores the tab only when a saved index exists, the saved template and job id match
        /// this activity, and the index is below the current tab count. Example: index 2 saved for
        /// job 15 returns job 15 to tab 2 when it has three tabs. Opening job 16 instead deletes
        /// the saved keys.
        /// </summary>
        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            Log.WriteLog("Tab Activity [" + Title + "] OnRestoreInstanceState", ELogType.Lifecycle);

            // Records the time of the latest UI lifecycle activity in shared app storage.
            AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();

            var preferences = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(this);

            // The defaults -1 and "" mean nothing was saved. A -1 index fails the first check
            // below.
            int jobTabCurrentIndex = preferences.GetInt("JobTabCurrentIndex", -1);
            string jobTabCurrentTemplate = preferences.GetString("JobTabCurrentTemplate", "");
            int jobTabCurrentJobID = preferences.GetInt("JobTabCurrentJobID", -1);

            // The tab count check guards against an index saved when more optional tabs were
            // present than now.
            if ((jobTabCurrentIndex != -1) &&
                (m_template == jobTabCurrentTemplate) &&
                (m_jobId == jobTabCurrentJobID) &&
                (jobTabCurrentIndex < TabHost.TabWidget.TabCount))
            {
                TabHost.CurrentTab = jobTabCurrentIndex;
            }
            else
            { 
                // kill off the preferences
                var editTabStore = preferences.Edit();
                // Only the three tab keys written in OnSaveInstanceState are removed.
                editTabStore.Remove("JobTabCurrentIndex");
                editTabStore.Remove("JobTabCurrentTemplate");
                editTabStore.Remove("JobTabCurrentJobID");
                // Commit writes the removals synchronously.
                editTabStore.Commit();
            }
        }

        /// <summary>
        /// Saves the current tab index to the default shared preferences rather than to outState,
        /// together with the template and job id that OnRestoreInstanceState uses to validate it.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // capture the tab active 
            int currentTab = base.TabHost.CurrentTab;

            // store this in our app preferences for recall later
            ISharedPreferences prefs = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(this);
            ISharedPreferencesEditor prefEdit = prefs.Edit(); 

            prefEdit.PutInt("JobTabCurrentIndex", currentTab);
            prefEdit.PutString("JobTabCurrentTemplate", m_template);
            prefEdit.PutInt("JobTabCurrentJobID", m_jobId);
            prefEdit.Commit(); 
        }

        /// <summary>
        /// Each time the menu opens, the break item is retitled to the current break state when
        /// break recording is on. It returns false if that fails.
        /// </summary>
        public override bool OnMenuOpened(int featureId, IMenu menu)
        {
            try
            {
                if (m_recorderMenuItem != null && ExtraTravelEventsManager.RecordBreaks)
                {
                    SetRecorderMenuItemText();
                }


                // always return the base value at the end
                return base.OnMenuOpened(featureId, menu);
            }
            catch (Exception error)
            {
                AlertHandler.SendAlert(6905, "A problem occurred in TabbedWebViewer.OnMenuOpened", error, 2);
                return false;
            }
        }

        /// <summary>
        /// The break toggle item. ProcessMenuItemClick identifies it by reference because its title
        /// changes.
        /// </summary>
        private IMenuItem m_recorderMenuItem;

        private void SetRecorderMenuItemText()
        {
            // The title comes from ExtraTravelEventsManager, so it follows the current break
            // state.
            m_recorderMenuItem.SetTitle(ExtraTravelEventsManager.GetBreakMenuText());
        }

        /// <summary>
        /// Assigned only when ExtraTravelEventsManager.DisplayMenuItem allows the Recorder item.
        /// Otherwise it keeps any earlier value.
        /// </summary>
        public IMenuItem ExtraTravelEventsMenuItem { get; set; }

        /// <summary>
        /// Assigned only for multi-period jobs. Its visibility is taken from
        /// FinishShiftMenuItemVisible when the item is created.
        /// </summary>
        public IMenuItem FinishShiftMenuItem { get; set; }

        public bool FinishShiftMenuItemVisible { get; set; }

        public IMenuItem CommandMenuItem
        {
            get { return m_commandMenuItem; }
            set { m_commandMenuItem = value; }
        }

        public string CommandMenuTitle 
        { 
            get => m_commandMenuTitle; 
            set => m_commandMenuTitle = value; 
        }

        /// <summary>
        /// The inflated JobTabMenu and the command item are set up only on the first call. Every
        /// later call still adds the remaining items with menu.Add to the menu it is given.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                // Returning false shows no menu once OnCreate has decided to close the activity.
                if (m_isActivityFinishing)
                {
                    return false;
                }

                // Kept so that SetTelephoneMenuItems, which is public, can add items later.
                m_menu = menu;

                MenuInflater inflater = new MenuInflater(this);

                if (!m_hasOnCreateOptionsMenuBeenCalled)
                {
                    // Menu options that don't need to change regardless of the 
                    // orientation of the device
                    inflater.Inflate(Aldator.ConnectMobile4.Resource.Layout.JobTabMenu, menu);
                    m_commandMenuItem = menu.FindItem(Aldator.ConnectMobile4.Resource.Id.jobMenuItemCommand);

                    // An empty stored title gives the command item a blank title.
                    if (CommandMenuTitle != "")
                    {
                        m_commandMenuItem.SetTitle(CommandMenuTitle);
                    }
                    else
                    {
                        m_commandMenuItem.SetTitle("");
                    }
                }
                
                // Only add menu items if we are dealing with a multiperiod template
                JobTemplateForm.SetMultiPeriodVariables(m_jobId, out bool isMultiPeriod, out bool presentDoneButton);

                // Clicking this item reaches the default case of ProcessMenuItemClick, which
                // passes its title, "Finish Visit" or "Done", to the job form's ProcessMenuEvent.
                if (isMultiPeriod)
                {
                    string menuText = (presentDoneButton) ? "Finish Visit" : "Done";
                    FinishShiftMenuItem = menu.Add(menuText);
                    FinishShiftMenuItem.SetVisible(FinishShiftMenuItemVisible);
                }

                // based on setting in the app
                m_recorderMenuItem = menu.Add("Start Break");
                // The break item is always added and then hidden when breaks are not recorded, so
                // m_recorderMenuItem is non-null after any menu build.
                m_recorderMenuItem.SetShowAsAction(ShowAsAction.WithText);
                
                if (!ExtraTravelEventsManager.RecordBreaks)
                {
                    m_recorderMenuItem.SetVisible(false);
                }

                // base on setting in the app
                if (ExtraTravelEventsManager.DisplayMenuItem())
                {
                    // Visibility is set only when the job and its property are cached. Otherwise
                    // the item keeps the visibility Add gives it.
                    ExtraTravelEventsMenuItem = menu.Add("Recorder");
                    ExtraTravelEventsMenuItem.SetShowAsAction(ShowAsAction.WithText);

                    // Check cache for the job
                    JobTemplateFormDataContainer dataContainer = JobTemplateForm.DataList.GetDataForGivenJob(m_jobId, true);
                    if (dataContainer != null && dataContainer.LoadedJob != null && dataContainer.LoadedJob.Property != null)
                    {
                        // Can only show Recorder after arrived event
                        if (JobTemplateForm.HasUserArrived(m_jobId))
                        {
                            ExtraTravelEventsMenuItem.SetVisible(true);
                        }
                        else
                        {
                            ExtraTravelEventsMenuItem.SetVisible(false);
                        }
                    }
                }

                // Always show sync function
                var itemSync = menu.Add("Synchronise");
                // Synchronise, Message and Lock Screen are added unconditionally and handled by
                // title in ProcessMenuItemClick.
                itemSync.SetShowAsAction(ShowAsAction.WithText);

                // Always show add message function
                var addMessage = menu.Add("Message");
                addMessage.SetShowAsAction(ShowAsAction.WithText);

                // Always show lock screen function
                var lockScreenItem = menu.Add("Lock Screen");
                lockScreenItem.SetShowAsAction(ShowAsAction.WithText);

                // Always show add notes function for server 1.1.4 and above
                if (TSetupBase.IsFirstServerVersionLessThanSecond(TSetupBase.ConnectServerVersion, new System.Version(1, 1, 4, 1144), false) == false 
                    && m_jobId > 0)
                {
                    // Offered only when the server is not reported as older than 1.1.4.1144 and
                    // the job id is positive.
                    IMenuItem itemAddNote = menu.Add("Add Note");
                    itemAddNote.SetShowAsAction(ShowAsAction.WithText);
                }

                // The New submenu is added only when it would have entries.
                SetNewJobActivityMenu(menu);

                // get the telephone number for this job
                SetTelephoneMenuItems();

                if (PortalComms.IsPortalSupported())
                {
                    // The item reference is not kept, because the click is matched by title.
                    _ = menu.Add("Document Library");
                }

                // if this is the first tab then add the 'Site History' menu item
                if (m_wasJobHistoryAdded && m_showJobHistoryMenu && FileServerPortManager.IsFilePortTurnedOn())
                {
                    // This title has no case of its own in ProcessMenuItemClick, so the click goes
                    // to the job form's ProcessMenuEvent through the default case.
                    m_jobHistoryMenuItem = menu.Add("Site History");
                    m_jobHistoryMenuItem.SetShowAsAction(ShowAsAction.WithText);
                }

                if (TSetupBase.GeneralInfo.IsBetaVersion)
                {
                    // Offered only on beta builds.
                    menu.Add("Delete job cache");
                }

#pragma warning disable CA1416 // This call site is reachable on all platforms. 'IMenu.Add(int, int, int, int)' is unsupported on: 'android' 21.0 and later
                // The print item needs API level 19, where Android's printing support begins, and
                // a job sheet view to print.
                if ((int)(Build.VERSION.SdkInt) >= 19 && m_webViewer != null)
                {
                    _ = menu.Add("Print job sheet");
                }
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'IMenu.Add(int, int, int, int)' is unsupported on: 'android' 21.0 and later

                // execute the base version last
                base.OnCreateOptionsMenu(menu);

                // This is set only after SetTelephoneMenuItems has run, so the first build adds no
                // telephone items. They are added on a later call.
                m_hasOnCreateOptionsMenuBeenCalled = true;
                return true;
            }
            catch (Exception error)
            {
                AlertHandler.SendAlert(6266, "A problem occurred running OnCreateOptionsMenu in the tabbed web viewer.", error, 2);
                return false;
            }
        }

        /// <summary>
        /// Adds a "New" submenu when activities are enabled or handheld certificate templates
        /// exist. The certificate entry is dropped for job ids of 0 or below. Example: activities
        /// off, certificate templates present and job id 0 means the method returns without adding
        /// a submenu.
        /// </summary>
        private void SetNewJobActivityMenu(IMenu menu) 
        {
            bool useActivities = ActivitiesManager.UseActivities();

            bool isAnyHHCertTemplate = TemplateList.AreThereHHCreatedJobCertTemplates();

            if (m_jobId <= 0)
            {
                isAnyHHCertTemplate = false;
            }

            if (!useActivities && !isAnyHHCertTemplate)
            {
                return;
            }

            ISubMenu newMenu = menu.AddSubMenu("New");

            if (isAnyHHCertTemplate)
            {
                // This title is matched in ProcessMenuItemClick before the switch, because it
                // depends on JobNameManager.SingularName.
                newMenu.Add("New " + JobNameManager.SingularName);
            }
            
            if (useActivities)
            {
                newMenu.Add("New Activity");
            }
        }

        /// <summary>
        /// Adds "Text Customer" and a "Telephone Customer" submenu from the numbers on the job's
        /// property, with spaces removed. It does nothing until the menu has been built, adds items
        /// at most once, and only when the phone can be used.
        /// </summary>
        public void SetTelephoneMenuItems()
        {
            // only do this if the base has been setup
            if (m_hasOnCreateOptionsMenuBeenCalled == false)
            {
                return;
            }

            var menu = m_menu;

            // if the options for telephoning the customer have not been added then pull back the job to see if they should be added
            if (m_telephoneOptionsAdded == false && TelephonyHelper.CanPhoneBeUsed(this))
            {
                JobTemplateFormDataContainer dataContainer = JobTemplateForm.DataList.GetDataForGivenJob(m_jobId, true);
                if (dataContainer != null && dataContainer.LoadedJob != null && dataContainer.LoadedJob.Property != null)
                {
                    m_telephoneNos = new CustomerTelephoneNumbers();
                    m_telephoneNos.Home = dataContainer.LoadedJob.Property.Telephone;

                    // Each number is null-checked before every literal space is removed. For
                    // example, "01234 567 890" becomes "01234567890". Other whitespace is left as
                    // it is.
                    if (m_telephoneNos.Home != null)
                    {
                        // Remove any spaces
                        m_telephoneNos.Home = Regex.Replace(m_telephoneNos.Home, " ", "");
                    }

                    m_telephoneNos.Mobile = dataContainer.LoadedJob.Property.Mobile;

                    if (m_telephoneNos.Mobile != null)
                    {
                        // Remove any spaces
                        m_telephoneNos.Mobile = Regex.Replace(m_telephoneNos.Mobile, " ", "");
                    }

                    m_telephoneNos.Work = dataContainer.LoadedJob.Property.WorkTelephone;

                    if (m_telephoneNos.Work != null)
                    {
                        // Remove any spaces
                        m_telephoneNos.Work = Regex.Replace(m_telephoneNos.Work, " ", "");
                    }


                    // The items are added only when IsThereAValidNumber accepts the cleaned
                    // numbers.
                    if (m_telephoneNos.IsThereAValidNumber())
                    {
                        // always put the mobile first if present
                        if (m_telephoneNos.Mobile != null && m_telephoneNos.Mobile != "")
                        {
                            // Texting is offered only for a non-empty mobile number, and this item
                            // is added ahead of the call submenu.
                            menu.Add("Text Customer");
                        }

                        ISubMenu phoneMenu = menu.AddSubMenu("Telephone Customer");

                        // Each call entry appears only for a non-empty number, and its title is
                        // matched in ProcessMenuItemClick.
                        if (m_telephoneNos.Home != null && m_telephoneNos.Home != "")
                        {
                            phoneMenu.Add("Home Number");
                        }

                        if (m_telephoneNos.Mobile != null && m_telephoneNos.Mobile != "")
                        {
                            phoneMenu.Add("Mobile Number");
                        }

                        if (m_telephoneNos.Work != null && m_telephoneNos.Work != "")
                        {
                            phoneMenu.Add("Work Number");
                        }

                        // Set only inside the valid number branch, so a job with no usable number
                        // is checked again on the next call.
                        m_telephoneOptionsAdded = true;
                    }
                }
            }
        }

        /// <summary>
        /// Submenu headers return false so Android opens the submenu. Other clicks are processed
        /// only when at least 1000 ms have passed since the last recorded click, and the event is
        /// consumed either way.
        /// </summary>
        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            if (item.HasSubMenu)
            {
                // Returning false here lets Android expand the submenu instead of treating the
                // header as an action.
                return false;
            }

            if (HasEnoughTimeElapsedSinceLastClick(1000))
            {
				
			
                // The Home button and these three titles are left to the base class.
                if (item.ItemId == Android.Resource.Id.Home 
                    || item.TitleFormatted.ToString() == "Reset Cache" 
                    || item.TitleFormatted.ToString() == "Get GPS Reading"
                    || item.TitleFormatted.ToString() == "Debug")
                {
                    return base.OnMenuItemSelected(featureId, item);
                }
                else
                {
                    ProcessMenuItemClick(item);
                }

            }

            // The timestamp is updated on every non-submenu click, including ignored ones, so
            // rapid taps extend the lockout. Example: a tap at 0 ms is handled, a tap at 600 ms is
            // ignored, and a tap at 1400 ms is ignored too, because only 800 ms have passed since
            // 600.
            m_dtMenuLastClicked = DateTime.Now;

            return true;
        }

        /// <summary>
        /// Starts at DateTime.MinValue, so the first click always passes the 1000 ms check.
        /// </summary>
        private DateTime m_dtMenuLastClicked;

        private bool HasEnoughTimeElapsedSinceLastClick(int timeSpanMS)
        {
            return (DateTime.Now - m_dtMenuLastClicked).TotalMilliseconds >= timeSpanMS;
        }

        /// <summary>
        /// Matches the New job title first, then the break item by reference, then the fixed titles
        /// in the switch. Any other title goes to the job form's ProcessMenuEvent. Exceptions raise
        /// alert 5941 and show the reload toast.
        /// </summary>
        public void ProcessMenuItemClick(IMenuItem item)
        {
            try
            {
                Log.WriteLog("Tabbed Web Viewer: menu item [" + item.TitleFormatted.ToString() + "] clicked", ELogType.Job);

                Intent intent;
                Bundle bundle;

                string menuTitle = item.TitleFormatted.ToString();

                if (menuTitle == "New " + JobNameManager.SingularName)
                {
                    // The parent job id is saved to the context and also passed to SelectNewJob as
                    // "parentjobid".
                    ConnectContext.SaveContextValue("connectjobid", m_jobId.ToString());

                    intent = new Intent();
                    bundle = new Bundle();
                    bundle.PutInt("parentjobid", m_jobId);
                    intent.PutExtras(bundle);
                    intent.SetClass(this, typeof(SelectNewJob));
                    StartActivity(intent);
                }
                else if (item == m_recorderMenuItem)
                {
                    // The break toggle is given the cached loaded job.
                    JobTemplateFormDataContainer breakContainer = JobTemplateForm.DataList.GetDataForGivenJob(m_jobId, true);
                    ExtraTravelEventsManager.ToggleBreakClicked(this, breakContainer.LoadedJob);
                }
                else
                {
                    switch (menuTitle)
                    {
                        case "New Activity":
                            intent = new Intent();
                            intent.SetClass(this, typeof(ActivitiesList));
                            bundle = new Bundle();
                            bundle.PutInt("jobid", m_jobId);
                            intent.PutExtras(bundle);
                            StartActivity(intent);

                            break;

                        case "Synchronise":
                            ViewSupport.UserInitiatedSync();
                            break;


                        case "Add Note":
                            AddNoteToJob();
                            break;


                        case "Delete job cache":
                            ClearJobCache();
                            break;

                        case "Print job sheet":
                            PrintJobSheet();
                            break;



                        // Telephone menu option

                        case "Text Customer":
                            // These cases rely on m_telephoneNos, which SetTelephoneMenuItems
                            // fills before it adds the items.
                            Aldator.ConnectMobile4.Support.TelephonyHelper.MakeSmsCall(m_telephoneNos.Mobile, this);
                            break;

                        case "Home Number":
                            Aldator.ConnectMobile4.Support.TelephonyHelper.MakePhoneCall(m_telephoneNos.Home, this);            //Make a Phone Call
                            break;

                        case "Mobile Number":
                            Aldator.ConnectMobile4.Support.TelephonyHelper.MakePhoneCall(m_telephoneNos.Mobile, this);            //Make a Phone Call
                            break;

                        case "Work Number":
                            Aldator.ConnectMobile4.Support.TelephonyHelper.MakePhoneCall(m_telephoneNos.Work, this);              //Make a Phone Call
                            break;

                        case "Telephone Customer":
                            SendMessage();
                            break;
                       
                        // End Telephone menu option

                        case "Message":
                            SendMessage();
                            break;

                        case "Lock Screen":
                            LockScreen();
                            break;

                        case "Document Library":
                            intent = new Intent();
                            intent.SetClass(this, typeof(DocumentPortal.PortalData));
                            StartActivity(intent);
                            break;

                        case "Recorder":
                            ShowRecorder();
                            break;
                        // drop into the default option so that the jobdatalist can process the menu clicked
                        default:
                            // Items such as Done, Finish Visit and Site History arrive here. The
                            // job's cached form must exist to handle them, otherwise the error
                            // toast is shown.
                            JobTemplateFormDataContainer dataContainer = JobTemplateForm.DataList.GetDataForGivenJob(m_jobId, true);
                            if (dataContainer != null && dataContainer.JobTemplateFormInstance != null)
                            {
                                dataContainer.JobTemplateFormInstance.ProcessMenuEvent(item.TitleFormatted.ToString(), true);
                            }
                            else
                            {
                                Log.WriteLog("Could not process Done event in TabbedWebViewer as the job data was null", ELogType.Job);
                                ShowErrorToast();
                            }
                            break;
                    }
                }
            }
            catch (Exception error)
            {
                AlertHandler.SendAlert(5941, "A problem occurred processing the menu item click in the tabbed web viewer", error, 2);
                ShowErrorToast();
            }
        }


        /// <summary>
        /// Printing is delegated to WebViewer.PrintJobSheet with the job sheet view. Without a
        /// sheet view it does nothing.
        /// </summary>
        private void PrintJobSheet()
        {
            if (m_webViewer != null)
            {
                WebViewer.PrintJobSheet(this, m_webViewer);
            }
        }

        private void ClearJobCache()
        {
            // Drops the cached data for this job from DataList. The activity and its tabs stay
            // open.
            JobTemplateForm.DataList.RemoveDataForGivenJob(m_jobId);
        }

        private void LockScreen()
        {
            var intent = new Intent();
            Bundle bundle = new Bundle();
            // The lock screen is told that a job is loaded.
            bundle.PutBoolean("isjobloaded", true);
            intent.PutExtras(bundle);
            intent.SetClass(this, typeof(Aldator.ConnectMobile4.JobActivities.LockScreen));
            StartActivity(intent);
        }

        private void SendMessage()
        {
            Intent intent = new Intent();
            Bundle bundle = new Bundle();
            // The key is "jobId", unlike the "jobid" used elsewhere in this class, so NewMessage
            // must read that exact key.
            bundle.PutInt("jobId", m_jobId);
            intent.PutExtras(bundle);
            intent.SetClass(this, typeof(Aldator.ConnectMobile4.UserMessages.NewMessage));
            StartActivity(intent);
        }


        private void ShowErrorToast()
        {
            Toast.MakeText(this, "A problem occurred processing the click event. Please reload the job", ToastLength.Long).Show();
        }

        // Simple text box to allow user to add a note to a job
        private void AddNoteToJob()
        {
            Intent inputIntent = new Intent();
            // Opens SimpleTextInputActivity with a title, a prompt and empty starting text.
            inputIntent.SetClass(this, typeof(Aldator.ConnectMobile4.Support.SimpleTextInputActivity));


            Bundle textInputBundle = new Bundle();
            textInputBundle.PutString("title", "Enter Note");
            textInputBundle.PutString("prompt", "Please enter a note:");
            textInputBundle.PutString("text", "");
            inputIntent.PutExtras(textInputBundle);

            // Request code 1 is what OnActivityResult checks to recognise the note's result.
            StartActivityForResult(inputIntent, 1);
        }

        /// <summary>
        /// Starts ExtraTravelEventChooser directly for this job, passing the job id under "jobid".
        /// </summary>
        private void ShowRecorder()
        {
            // always launch the extra travel events chooser as the user has just made a choice by selecting a menu item
            int dataForJobId = m_jobId;

            Intent intent = new Intent();
            intent.SetClass(this, typeof(ExtraTravelEventChooser));

            // pass in the id for the job we are dealing with
            Bundle bundle = new Bundle();
            bundle.PutInt("jobid", dataForJobId);
            intent.PutExtras(bundle);

            StartActivity(intent);
        }

        /// <summary>
        /// Handles only a successful result for request code 1. It stores the returned "text" as a
        /// note on this job and then regenerates the job sheet.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Android.App.Result resultCode, Intent data) {
            base.OnActivityResult(requestCode, resultCode, data);

            if (resultCode == Result.Ok && requestCode == 1) {
                string noteEnteredByUser = data.GetStringExtra("text");
                Aldator.Connect.JobLibrary.Notes.NotesManager.ProcessHHAddedNote(noteEnteredByUser, m_jobId);
                RefreshJobSheet();
            }
        }

        /// <summary>
        /// Looks up the job's job type in the system database and uses it as the template. If no
        /// row exists, it shows a toast and returns null.
        /// </summary>
        private Intent GetIntentToLoadJob()
        {
            // first try and get the template from the database for this app
            string sql = "SELECT jobtype from jobs WHERE id = " + m_jobId.ToString();
            // m_jobId is an int, so the concatenated SQL contains only its digits.
            DataTable templateTable = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);

            if (templateTable.Rows.Count == 0)
            {
                Toast.MakeText(this, "Unable to load job [" + m_jobId.ToString() + "]. Cannot find entry in system database", ToastLength.Long).Show();
                return null;
            }
            else
            {
                // The first column of the first row is the job type, used as the template name.
                string jobType = templateTable.Rows[0][0].ToString();

                return GetIntentToLoadJob(jobType);
            }
        }

        /// <summary>
        /// Fetches the job's data container, marks it as an initial load, and builds the intent
        /// that starts JobTemplateForm in the data tab.
        /// </summary>
        private Intent GetIntentToLoadJob(string template)
        {
            // Force data from server - ensure this is the definitive version of the job
            var dataContainer = JobTemplateForm.DataList.GetDataForGivenJob(m_jobId);
            if (dataContainer != null)
            {
                // store a flag in the data container whenever we load up for the first time
                // so that error events which occur during the initial load can throw up an alert
                dataContainer.IsInitialLoad = true;
            }

            // Add the job template intent to the tab
            Intent intent = new Intent();
            intent.SetClass(this, typeof(JobTemplateForm));

            Bundle bundle = new Bundle();
            bundle.PutInt("jobid", m_jobId);
            bundle.PutString("template", template);
            // The flags travel as "Y"/"N" strings. "childjob" is sent as a string here even though
            // this activity reads its own "childjob" with GetBooleanExtra.
            bundle.PutString("hhcreated", (HandheldCreated) ? "Y" : "N");
            bundle.PutString("childjob", (ChildJob) ? "Y" : "N");

            // ObjectStorer.AddData stores this activity and returns a key, which is passed along
            // under "webViewerGuid".
            string webViewerGuid = ObjectStorer.AddData(this);
            bundle.PutString("webViewerGuid", webViewerGuid);
            intent.PutExtras(bundle);

            return intent;
        }
    }
}
