using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Android.App;
using Android.Content;
using Android.Database;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.ConnectMobile4.Activities;
using Aldator.ConnectMobile4.Daily_Records.TravelHome;
using Aldator.ConnectMobile4.Diary.Management;
using static Aldator.ConnectMobile4.Diary.Management.DataContainer;
using Aldator.ConnectMobile4.JobActivities;
using Aldator.ConnectMobile4.StartUpCloseRoutines;
using Aldator.ConnectMobile4.Support;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests;
using Aldator.Connect.JobLibrary.TemplateProcessing;

namespace Aldator.ConnectMobile4.Diary
{
    /// <summary>
    /// This class is in charge of displaying the job escalation.
    /// </summary>
    [Activity(Label = "Jobs")]
    public class JobsEscalation : BaseListActivity
    {
        #region Variable Declaration
        /// <summary>
        /// Cleared on pause and on item click so a refresh event arriving while another screen is
        /// in front does not reload this list.
        /// </summary>
        private bool m_isActive;
        private IMenuItem m_currentJobMenuItem;
        private IMenuItem m_earliestJobMenuItem;
        private IMenuItem m_recorderMenuItem;
        private TextView m_emptyTextView;
        private bool m_optionsMenuCreated = false;
        /// <summary>
        /// Guards against overlapping loads; set before the worker thread starts and cleared only
        /// once the adapter is applied on the UI thread, or when a load is skipped.
        /// </summary>
        private bool m_dataBeingLoaded = false;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first click is never throttled.
        /// </summary>
        private DateTime m_dtLastClicked;
        #endregion

        /// <summary>
        /// overridden so that we  can create the activity with an empty list, till we get the tables filled
        /// and register our event handlers.
        /// </summary>
        /// <param name="bundle"></param>
        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                // The base call must come first; if anything here throws, the activity logs a
                // warning and finishes instead of showing a half-built list.
                base.OnCreate(bundle);
                SetContentView(Resource.Layout.LongListOfIconsInARelativeLayout);

                //single select the job items in ListView
                ListView.ChoiceMode = ChoiceMode.Single;
                // Subscribed once per instance; the matching unsubscribe in OnDestroy is what
                // stops a destroyed activity from receiving refresh events.
                ListView.ItemClick += this.ListView_ItemClick;

                // A custom text view which will display messages with more details.
                m_emptyTextView = (TextView)ListView.EmptyView;

                //as we want the background thread not to execute code after we leave the activity
                m_isActive = true;

                // Handle the Jobs Refresh.
                JobListEventHandlers.RefreshJobList += this.JobListEventHandlers_RefreshJobList;
            }
            catch (Exception ex)
            {
                Aldator.Common.Log.WriteLog("There was a problem creating the JobsEscaltion Activity: " + ex.Message, ELogType.WARNING);
                Finish();
                return;
            }
        }

        /// <summary>
        /// Refreshes the job list.
        /// </summary>
        private void JobListEventHandlers_RefreshJobList(object sender, EventArgs e)
        {
            // We only refresh if we are activate and the data is not being loaded.
            if (this.m_isActive && !this.DataBeingLoaded)
            {
                // Set before posting to the UI thread so a second refresh event arriving before
                // the post runs is ignored rather than queuing another load.
                this.DataBeingLoaded = true;

                // The refresh event can be raised from any thread, while Refresh and the menu
                // items touch views, so both run on the UI thread.
                ActivitySupport.RunOnActivityThread(this, () => 
                    {
                        // We are told to refresh the schedules.
                        this.Refresh(false);

                        // Menu items are null until OnCreateOptionsMenu has run, so toggling is
                        // skipped until then.
                        if (this.m_optionsMenuCreated)
                        {
                            this.TurnOnOffCurrentJobMenuItem();
                            this.TurnOnOffEarliestJobMenuItem();
                        }
                    });
            }
        }

        #region Life Cycle Methods

        /// <summary>
        /// overridden to un-register our event handlers
        /// </summary>
        protected override void OnDestroy()
        {
            // The handler list is static; without removing this handler it would keep the
            // destroyed activity reachable and still refresh it.
            JobListEventHandlers.RefreshJobList -= this.JobListEventHandlers_RefreshJobList;

            base.OnDestroy();
        }

        #endregion

        #region Menus

        /// <summary>
        /// overridden to update the recorder whenever we open the menu. This is need in order to manage when
        /// the travel limit is exceeded.
        /// </summary>
        /// <param name="featureId"></param>
        /// <param name="menu"></param>
        /// <returns></returns>
        public override bool OnMenuOpened(int featureId, IMenu menu)
        {
            try
            {
                // The break text can change while the menu is closed, so it is recomputed each
                // time the menu opens, and only when breaks are recorded.
                if (this.m_recorderMenuItem != null && ExtraTravelEventsManager.RecordBreaks)
                {
                    SetRecorderMenuItemText();
                }

                return base.OnMenuOpened(featureId, menu);
            }
            catch (Exception ex)
            {
                // Returning false stops the menu from opening after a failure.
                AlertHandler.SendAlert(6903, "A problem occurred in JobsEscalation.OnMenuOpened", ex, 2);
                return false;
            }
        }

        /// <summary>
        /// overriden so we can create the options menu that will be displayed at the activity: Jobs Escalation.
        /// </summary>
        /// <param name="menu"></param>
        /// <returns></returns>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            var inflater = new MenuInflater(this);
            inflater.Inflate(Resource.Menu.o8_an_escalation, menu);
            // These references are kept so later refreshes can show or hide the items without the
            // IMenu.
            this.m_currentJobMenuItem = menu.FindItem(Resource.Id.go_to_current_job);
            this.m_earliestJobMenuItem = menu.FindItem(Resource.Id.go_to_next_job);

            this.m_currentJobMenuItem.SetTitle("Go To Current " + JobNameManager.SingularName);
            // The leading spaces are part of the displayed title.
            this.m_earliestJobMenuItem.SetTitle("  Go To Next " + JobNameManager.SingularName);
            // Visibility is set here too because a refresh may already have finished before the
            // menu existed.
            this.TurnOnOffCurrentJobMenuItem();
            this.TurnOnOffEarliestJobMenuItem();

            if (!TravelHomeManager.IsAvailable())
            {
                menu.FindItem(Resource.Id.navigate_to_travel_home).SetVisible(false);
            }

            this.m_recorderMenuItem = menu.FindItem(Resource.Id.traffic_recorder);
            if (!ExtraTravelEventsManager.RecordBreaks)
            {
                this.m_recorderMenuItem.SetVisible(false);
            }

            ManageNewJobActivitiesMenus(menu);

            // Set last so the refresh path only toggles items once both references are assigned.
            this.m_optionsMenuCreated = true;

            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Manages the job activities menu items.
        /// </summary>
        private void ManageNewJobActivitiesMenus(IMenu menu)
        {
            bool isActivitiesDisabled = false;
            bool isNewJobCertificationDisabled = false;

            // Remove the activities menu if necessary.
            if (!ActivitiesManager.UseActivities())
            {
                // Activities and new job items share the "New" submenu, so each hidden item is
                // recorded to decide whether the parent goes too.
                menu.FindItem(Resource.Id.activities).SetVisible(false);

                isActivitiesDisabled = true;
            }

            // Remove the new certification if necessary.
            if (!TemplateList.AreThereHHCreatedJobCertTemplates())
            {
                menu.FindItem(Resource.Id.new_job_certification).SetVisible(false);

                isNewJobCertificationDisabled = true;
            }
            else
            {
                menu.FindItem(Resource.Id.new_job_certification).SetTitle("New " + JobNameManager.SingularName);
            }

            // Remove the "New" menu which contains the above items (if both are not available).
            if (isActivitiesDisabled && isNewJobCertificationDisabled)
            {
                // Hides the parent only when both children are hidden, so it never opens empty.
                menu.FindItem(Resource.Id.new_things).SetVisible(false);
            }
        }

        /// <summary>
        /// Modifies the availability of the current job menu item.
        /// </summary>
        private void TurnOnOffCurrentJobMenuItem()
        {
            if (this.m_currentJobMenuItem == null)
            {
                return;
            }

            // -1 means there is no current job, so "Go To Current" is hidden.
            if (CurrentJobManager.GetCurrentJobID() == -1)
            {
                this.m_currentJobMenuItem.SetVisible(false);
            }
            else
            {
                this.m_currentJobMenuItem.SetVisible(true);
            }
        }

        /// <summary>
        /// Modifies the availability of the earliest job menu item.
        /// </summary>
        private void TurnOnOffEarliestJobMenuItem()
        {
            if (this.m_earliestJobMenuItem == null)
            {
                return;
            }

            bool allowEarliestJobMenu = EarliestJobManager.DisplayEarliestJobMenu();

            this.m_earliestJobMenuItem.SetVisible(allowEarliestJobMenu);
        }

        /// <summary>
        /// overriden so we can handle what happens when we press an option
        /// </summary>
        /// <param name="featureId"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            // Items that open a submenu are passed straight to the base class without acting on
            // them.
            if (!item.HasSubMenu)
            {
                switch (item.ItemId)
                {
                    case Resource.Id.traffic_recorder:
                        ExtraTravelEventsManager.ToggleBreakClicked(this, null);
                        break;
                    case Resource.Id.start_sync:
                        {
                            ViewSupport.UserInitiatedSync();
                            break;
                        }
                    case Resource.Id.new_job_certification:
                        {
                            Intent intent2 = new Intent();
                            intent2.SetClass(this, typeof(Aldator.ConnectMobile4.JobActivities.SelectNewJob));
                            StartActivity(intent2);
                            break;
                        }
                    case Resource.Id.activities:
                        {
                            Intent intentActivities = new Intent();
                            intentActivities.SetClass(this, typeof(Aldator.ConnectMobile4.Activities.ActivitiesList));
                            StartActivity(intentActivities);
                            break;
                        }
                    case Resource.Id.go_to_diary:
                        {
                            ShowDiaryDayActivity();
                            break;
                        }
                    case Resource.Id.go_to_diary_week:
                        {
                            ShowDiaryWeekActivity();
                            break;
                        }
                    case Resource.Id.navigate_to_travel_home:
                        TravelHomeActivity.ShowTravelHomeActivity(this);
                        break;
                    case Resource.Id.go_to_current_job:
                        {
                            this.ScrollToCurrentJob();
                            break;
                        }
                    case Resource.Id.go_to_next_job:
                        {
                            this.ScrollToEarliestJob();
                            break;
                        }
                    default:
                        break;
                }
            }

            return base.OnMenuItemSelected(featureId, item);
        }

        /// <summary>
        /// Goes to the week view of the diary.
        /// </summary>
        private void ShowDiaryWeekActivity()
        {
            Intent intentDiary = new Intent();
            Bundle bDate = new Bundle();
            // An empty date is passed on to the diary screen; what it selects is decided there.
            bDate.PutString("date", "");

            intentDiary.PutExtras(bDate);
            // This ensures we dont open up multiple instances of this activity.
            intentDiary.SetFlags(ActivityFlags.ClearTop);
            intentDiary.SetClass(this, typeof(DiaryWeekActivity));
            StartActivity(intentDiary);

            // This screen closes after opening the diary, so the two are not left stacked.
            this.Finish();
        }

        /// <summary>
        /// Goes to the day view of the diary.
        /// </summary>
        private void ShowDiaryDayActivity()
        {
            Intent intentDiary = new Intent();
            Bundle bDate = new Bundle();
            bDate.PutString("date", "");

            intentDiary.PutExtras(bDate);
            // This ensures we dont open up multiple instances of this activity.
            intentDiary.SetFlags(ActivityFlags.ClearTop);

            intentDiary.SetClass(this, typeof(DiaryDayActivity));
            StartActivity(intentDiary);

            // Finished for the same reason as the week view.
            this.Finish();
        }

        /// <summary>
        /// Scrolls to the earliest job in jobs escalation.
        /// </summary>
        private void ScrollToEarliestJob()
        {
            // We only scroll if we have jobs.
            if (JobList.JobDetailPeriods != null)
            {
                // Notice that we have to loop through all the items so that we can find out the proper index
                // of the first item in the ListView that matches the jobId.
                int jobId = EarliestJobManager.GetEarliestJob();

                // -1 means there is no earliest job to scroll to.
                if (jobId != -1)
                {
                    GoToGivenJob(jobId);
                }
            }
        }


        /// <summary>
        /// Scrolls to the current job.
        /// </summary>
        private void ScrollToCurrentJob()
        {
            // We look at the job first in the current job list.
            int jobId = CurrentJobManager.GetCurrentJobID();

            // If the id is -1 or not listed, GoToGivenJob finds nothing and leaves the scroll
            // position unchanged.
            GoToGivenJob(jobId);
        }


        /// <summary>
        /// Scrolls to the given job.
        /// </summary>
        /// <param name="jobId">The Id of the job to show</param>
        private void GoToGivenJob(int jobId)
        {
            try
            {
                // The adapter can be the empty one set in OnResume until loading finishes, in
                // which case nothing matches.
                EscalationListViewAdapter listAdapter = (EscalationListViewAdapter)ListAdapter;

                int positionInListView = -1;

                // Find the first EscalationViewItem that corresponds to the given jobId.
                for (int i = 0; i < listAdapter.Items.Count; i++)
                {
                    // One job can appear in several rows, for example under several days; the
                    // first match is the one shown.
                    if (listAdapter.Items[i].JobId == jobId)
                    {
                        positionInListView = i;
                        break;
                    }
                }

                // Nothing scrolls when the job is not in the current list.
                if (positionInListView != -1)
                {
                    ListView.SetSelection(positionInListView);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6228, "A problem occurred going to the given job [" + jobId + "]", ex, 2);

                Toast.MakeText(this, "A problem occurred moving to a job. Please contact support if this issue persists.", ToastLength.Long).Show();
            }
        }

        #endregion

        #region Refreshing

        /// <summary>
        /// Loads the escalation from the DB (it is important that this gets run on a separate thread or
        /// we can get dead locks).
        /// </summary>
        /// <param name="showUpdating">If true we will show the update dialog</param>
        private void Refresh(bool showUpdating)
        {
            // Another load is already filling the shared job list; the flag is cleared so the next
            // refresh event can try again.
            if (JobList.JobsBeingLoaded)
            {
                Toast.MakeText(this, "The data is being loaded. This may take a few seconds.", ToastLength.Short).Show();

                // Must be reset here, otherwise every later refresh would be ignored.
                this.DataBeingLoaded = false;
                return;
            }

            this.DataBeingLoaded = true;

            // Run() sets the loading text on this thread and does the database work on a new
            // thread.
            LoadEscalationData loadEscalationData = new LoadEscalationData(this, showUpdating);
            loadEscalationData.Run();
        }

        /// <summary>
        /// The data that is being loaded, this is not necessary displayed (i.e. update may have finished but
        /// is still trying to update the display).
        /// </summary>
        public bool DataBeingLoaded
        {
            get { return m_dataBeingLoaded; }
            set { m_dataBeingLoaded = value; }
        }

        /// <summary>
        /// Sets the text displayed when the list is empty.
        /// </summary>
        /// <param name="text">The text to display</param>
        public void SetEmptyTextViewText(string text)
        {
            m_emptyTextView.SetText(text, TextView.BufferType.Normal);
        }

        /// <summary>
        /// Handles a worker object that is going to load the escalation data.
        /// </summary>
        private class LoadEscalationData
        {
            JobsEscalation m_escalationActivity;
            EscalationListViewAdapter m_listAdapter;
            bool m_showUpdating;

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="escalationActivity"></param>
            /// <param name="showUpdating"></param>
            public LoadEscalationData(JobsEscalation escalationActivity, bool showUpdating)
            {
                m_escalationActivity = escalationActivity;
                m_showUpdating = showUpdating;
            }

            /// <summary>
            /// Does the work.
            /// </summary>
            public void Run()
            {
                // The orientation is fixed while loading, since a rotation would recreate the
                // activity during the thread's work; PostLoadEscalation sets it again afterwards.
                m_escalationActivity.RequestedOrientation = ViewSupport.GetOrientation(m_escalationActivity);

                m_escalationActivity.SetEmptyTextViewText("Loading. Please be patient");

                // A plain foreground thread; it holds the activity and calls back to it through
                // RunOnActivityThread when it finishes.
                new Thread(new ThreadStart(LoadEscalationThreaded)).Start();
            }

            /// <summary>
            /// Loads up all the jobs.
            /// Runs on its own thread.
            /// </summary>
            private void LoadEscalationThreaded()
            {
                try
                {
                    if (m_showUpdating)
                    {
                        // Only the OnResume load shows progress; refreshes raised by events load
                        // quietly.
                        Processing.Setup(3);
                        Processing.Update("Loading escalation");
                    }

                    // We get all jobs (no matter what event type).
                    JobDetailsList jobsDetails = JobList.GetJobDetailsToPlot();

                    // A null list means there is no data yet, not an empty day; a forced load is
                    // requested and the list shows the empty text.
                    if (jobsDetails == null)
                    {
                        // The cache may have been cleared so request a load (if a synch is in progress
                        // JobDetailPeriodsCacheList.JobDetailPeriodsJustDownloaded will be equal to true and this will do nothing).
                        if (!JobList.JobsBeingLoaded)
                        {
                            // Skipped while a load is running so two loads are not started
                            // together.
                            JobList.DoUpdateJobDetailsListForced();
                        }

                        // Still called so the adapter is applied, DataBeingLoaded is cleared and
                        // Processing is completed; m_listAdapter is null here, giving a count of
                        // 0.
                        RunPostLoadEscalation();

                        // Returns without an adapter; the next refresh event fills the list.
                        return;
                    }

                    // We ensure that we have no nulls. Shouldn't happen but I have seen one case where it happened
                    // for a service visit. Could have been caused by incorrectly deleted XML files.
                    jobsDetails = new JobDetailsList(jobsDetails.Where(j => j != null));

                    // We remove the completed jobs.
                    RemoveCompletedJobs(jobsDetails);

                    // We split by day.
                    EscalationViewItemList jobsList = SplitByDay(jobsDetails);

                    // The adapter is built on the worker thread and only assigned to the ListView
                    // on the UI thread.
                    m_listAdapter = new EscalationListViewAdapter(m_escalationActivity, jobsList);

                    RunPostLoadEscalation();
                }
                catch (Exception ex)
                {
                    AlertHandler.SendAlert(6075, "A problem occurred running LoadEscalationThreaded in the job escalation activity.", ex, 2);

                    // Toasts must be shown on the UI thread. The loading state is cleared there
                    // too, as PostLoadEscalation does.
                    ActivitySupport.RunOnActivityThread(m_escalationActivity, () =>
                        {
                            m_escalationActivity.DataBeingLoaded = false;
                            m_escalationActivity.SetEmptyTextViewText("There are no jobs");
                            Processing.Complete();
                            Toast.MakeText(m_escalationActivity, "A problem occurred displaying the jobs. Please contact support.", ToastLength.Long).Show();
                        });
                }
            }

            /// <summary>
            /// Splits jobs by day.
            /// </summary>
            private EscalationViewItemList SplitByDay(JobDetailsList jobList)
            {
                EscalationViewItemList returnList = new EscalationViewItemList();

                // We now need to split by day.
                List<JobDetailsList> jobsByDayList = jobList.SplitbyProcessOrder();

                // Cycle through starting with the most early date.
                for (int i = jobsByDayList.Count - 1; i >= 0; i--)
                {
                    // Within each day, the more urgent alert groups are placed before the less
                    // urgent ones.
                    EscalationViewItemList listForEachDay = SortByEscalationThenChronologically(jobsByDayList[i]);
                    returnList.AddRange(listForEachDay);
                }

                return returnList;
            }

            /// <summary>
            /// Removes completed jobs.
            /// </summary>
            /// <param name="jobList">The list of jobs to remove the completed jobs from</param>
            private static void RemoveCompletedJobs(JobDetailsList jobList)
            {
                List<PendingJobMessage> allMessages = JobMessageManager.GetAllMessages();

                if (allMessages != null)
                {
                    // We remove all the completed jobs.
                    List<int> completedJobIds = allMessages.Where(m => m.MessageType == JobMessageType.Done).Select(j => j.JobID).ToList();

                    if (completedJobIds.Count > 0)
                    {
                        // We remove backwards so that we do not have index issues.
                        for (int i = jobList.Count - 1; i >= 0; i--)
                        {
                            if (completedJobIds.Contains(jobList[i].JobID))
                            {
                                jobList.RemoveAt(i);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Runs PostLoadEscalation() on the given activity
            /// </summary>
            private void RunPostLoadEscalation()
            {
                // Marshals to the UI thread, because setting the adapter and menu items must
                // happen there.
                ActivitySupport.RunOnActivityThread(m_escalationActivity, () =>
                    {
                        PostLoadEscalation();
                    });
            }

            /// <summary>
            /// Refreshes the list
            /// Must be run on UI thread
            /// </summary>
            private void PostLoadEscalation()
            {
                try
                {
                    // This updates the UI, thus must be run on UI thread
                    m_escalationActivity.ListAdapter = m_listAdapter;

                    // This updates the UI, thus must be run on UI thread
                    m_escalationActivity.TurnOnOffCurrentJobMenuItem();

                    m_escalationActivity.SetEmptyTextViewText("There are no jobs");
                    // Cleared only here, once the new list is on screen, so refresh events during
                    // loading are dropped.
                    m_escalationActivity.DataBeingLoaded = false;

                    string activityName = JobNameManager.PluralName;

                    // m_listAdapter is null when no job data was available.
                    int count = (m_listAdapter == null) ? 0 : m_listAdapter.Count;

                    // The count is shown only when not zero, for example "Jobs (12)", counting
                    // rows rather than distinct jobs.
                    if (count > 0)
                    {
                        activityName = activityName + " (" + count + ")";
                    }

                    m_escalationActivity.Title = activityName;
                    // Releases the orientation that Run fixed at the start.
                    m_escalationActivity.RequestedOrientation = ViewSupport.GetScreenOrientationForJobActivityPage();
                }
                catch (Exception ex)
                {
                    AlertHandler.SendAlert(AlertMessageManager.PostLoadEscalation, "A problem occurred running PostLoadEscalation in the job escalation activity.", ex, EDBErrorSeverity.Minor);
                    Toast.MakeText(m_escalationActivity, "A problem occurred displaying the jobs. Please contact support.", ToastLength.Short).Show();
                }
                finally
                {
                    // Always balances the Processing.Setup from the load, even when the UI update
                    // throws.
                    Processing.Complete();
                }
            }

            /// <summary>
            /// Sorts the given day list by:
            /// 1) Escalation - we use the alerts to sort them, this way we order them based on their most urgent
            ///     escalation.
            /// 2) Chronologically by visit time.
            /// </summary>
            /// <param name="jobDetails"></param>
            /// <returns></returns>
            private EscalationViewItemList SortByEscalationThenChronologically(JobDetailsList jobDetails)
            {
                EscalationViewItemList toDisplay = new EscalationViewItemList();

                // Get the current date.
                DateTime currentDT = TConverting.GetCurrentDT();

                List<JobDetailsList> dividedByAlert = new List<JobDetailsList>();

                // We divide according the over due level.
                foreach (JobDetails jobDetail in jobDetails)
                {
                    // We default to 0 - escalation.
                    int insertionIndex = 0;

                    // Jobs without a triggered alert go into group 0, the least urgent.
                    if (EscalationSupport.AreAlertsPresent(jobDetail) && EscalationSupport.AreAnyAlertsTriggered(jobDetail))
                    {
                        int alertInsertionIndex = EscalationSupport.GetInsertionIndexFromAlerts(jobDetail.Alerts);

                        // Shifts the alert level up by one, so -1 becomes 0 and 3 becomes 4. Any
                        // other value falls back to 0, so groups 0 to 4 always exist.
                        switch (alertInsertionIndex)
                        {
                            case -1:
                                insertionIndex = 0;
                                break;
                            case 0:
                                insertionIndex = 1;
                                break;
                            case 1:
                                insertionIndex = 2;
                                break;
                            case 2:
                                insertionIndex = 3;
                                break;
                            case 3:
                                insertionIndex = 4;
                                break;
                            default:
                                insertionIndex = 0;
                                break;
                        }
                    }

                    // We add dividers if we need to.
                    if (insertionIndex + 1 > dividedByAlert.Count)
                    {
                        for (int i = dividedByAlert.Count; i < insertionIndex + 1; i++)
                        {
                            dividedByAlert.Add(new JobDetailsList());
                        }
                    }

                    // We add to the list of job details.
                    dividedByAlert[insertionIndex].Add(jobDetail);
                }

                // For each division we sort them by date and add them to the return list.
                for (int i = dividedByAlert.Count - 1; i >= 0; i--)
                {
                    if (dividedByAlert[i].Count > 0)
                    {
                        SortJobDetailsByDate(toDisplay, dividedByAlert[i], i);
                    }
                }

                return toDisplay;
            }

            /// <summary>
            /// Sorts the given jobDetails chronologically based on the earliest date.
            /// </summary>
            private void SortJobDetailsByDate(EscalationViewItemList toDisplay, JobDetailsList jobDetails, int alertLevel)
            {
                // The group index is passed as the alert level, so each row can show its urgency.
                EscalationViewItemList escList = new EscalationViewItemList(jobDetails.SplitbyEarliestDay(), m_escalationActivity, alertLevel);
                toDisplay.AddRange(escList);
            }
        }

        #endregion

        #region ListView Clicking

        /// <summary>
        /// Refreshes the recorder menu item.
        /// </summary>
        private void SetRecorderMenuItemText()
        {
            this.m_recorderMenuItem.SetTitle(ExtraTravelEventsManager.GetBreakMenuText());
        }

        /// <summary>
        /// Overriden so that we display the job details when the user clicks an item in the list
        /// Note: notice that we do not care what item is highlighter (don't do anything with it).
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // First just in case we are receiving data we need to drop.
            try
            {
                // We need to ensure the data that we are clicking on is current, thus we drop all updates.
                if (DataRefreshingRoutines.DataRefreshingThread != null && DataRefreshingRoutines.AreNotesBeingMovedFromJobXML)
                {
                    DataRefreshingRoutines.ThreadHasBeenProbed = true;

                    Toast.MakeText(this, "Some job data is being loaded. Please try again in a few seconds.", ToastLength.Short).Show();
                    return;
                }

                // We don't want the user to be able to fire multiple times in a short succession.
                if ((DateTime.Now - m_dtLastClicked).TotalSeconds < 1)
                {
                    return;
                }

                m_dtLastClicked = DateTime.Now;

                // We get the clicked item.
                EscalationViewItem item = (EscalationViewItem)e.View;

                DisplayWebViewer webViewer = new DisplayWebViewer(this);

                // We get the job details for the jobId of this item.
                JobDetails jobDetails = JobDetails.GetJobDetails(item.JobId);

                // We get the earliest scheduled visit date time.
                DateTime? closestVisitDT = null;

                // Jobs with no periods open with a null date, which the viewer receives as an
                // empty string.
                if (jobDetails.JobPeriods != null && jobDetails.JobPeriods.Count > 0)
                {
                    // Takes the earliest scheduled time of all periods, not the time of the row
                    // tapped.
                    closestVisitDT = (from p in jobDetails.JobPeriods select p.ScheduledDT).OrderBy(p => p).ElementAt(0);
                }

                // When we click an escalation item just display the template.
                webViewer.Go(item.JobId, closestVisitDT);

                // We ensure that the job escalation activity doesn't do certain routines when it recognises it
                // has regained focus.
                m_isActive = false;
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6890, "A problem occurred responding to a escalation item click", ex, 2);

                Toast.MakeText(this, "A problem occurred processing the request. If this continues to occur please contact support", ToastLength.Long).Show();
            }
        }

        #endregion

        #region State Management

        /// <summary>
        /// overridden so we can update the list when we return to this activity
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            // If we are in reschedule mode, go to the diary view.
            if (DataContainer.RescheduleData.IsInRescheduleMode)
            {
                if (DataContainer.RescheduleData.Type == RescheduleType.Day)
                {
                    ShowDiaryDayActivity();
                }
                else if (DataContainer.RescheduleData.Type == RescheduleType.Week)
                {
                    ShowDiaryWeekActivity();
                }

                // Also returns when the type is neither Day nor Week, which leaves the list
                // unloaded.
                return;
            }

            /* We reactivate the active state and update the list. This is important in case
             * the user gets out by using the back button.
             */
            this.m_isActive = true;
            // An empty adapter replaces the old rows before reloading, so stale data cannot be
            // tapped.
            ListAdapter = new EscalationListViewAdapter(this, new EscalationViewItemList());
            // Shows the progress dialog, unlike refreshes raised by events.
            this.Refresh(true);

            // We reset the barcode when we resume.
            TemplateBarcodeListViewCollection.Reset();

            // We make sure the active job options get removed/added.
            if (this.m_optionsMenuCreated)
            {
                this.TurnOnOffCurrentJobMenuItem();
                this.TurnOnOffEarliestJobMenuItem();
            }
        }

        /// <summary>
        /// overridden so we can mark a different screen active when the application is no longer active
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();

            // Background refresh events are ignored while the screen is not in front.
            this.m_isActive = false;
        }
        #endregion

    }
}
