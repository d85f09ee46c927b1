/*
 * Shows the hand-held jobs screen as a panel of buttons. One button opens the job list and is
 * labelled with the job count, and one per job or certificate template creates a new job. The
 * buttons are rebuilt on every resume through AddButtons, which disposes the previous PanelLayout
 * under a lock and builds a new one from GetPanels. Creating a job is refused while job data is
 * reset, a current job exists or a job-mode break is running. An options menu item opens the
 * current job and is shown only when one exists.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;

using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.Timesheets;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.ConnectMobile4.JobActivities;
using Aldator.ConnectMobile4.Diary;
using Exception = System.Exception;
using Aldator.ConnectMobile4.Support;
using Activity = Android.App.Activity;

namespace Aldator.ConnectMobile4.StartUpCloseRoutines
{
    [Activity(Label = "Jobs")]
    public class HandHeldJobsScreen : BaseActivity
    {

        #region Property Fields

        /// <summary>
        /// Starts at -1 and is overwritten with the displayed job count each time GetPanels runs.
        /// </summary>
        int m_noJobs = -1;

        #endregion

        #region Fields

        /// <summary>
        /// Serialises AddButtons so two rebuilds can't dispose and recreate m_pLayout at the same
        /// time.
        /// </summary>
        private object m_syncObject = new object();
        private RelativeLayout m_relativeLayout;
        private RelativeLayout m_buttonsRelativeLayout;
        private PanelLayout m_pLayout;
        List<string> m_jobTemplates;
        private int m_higherPriorityJobId;

        /// <summary>
        /// Null until OnCreateOptionsMenu runs; OnResume checks for this before using it.
        /// </summary>
        private IMenuItem m_hhMenuItem;

        #endregion

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);

                SetContentView(Resource.Layout.PanelView);

                // Looked up once here; AddButtons passes both layouts to every new PanelLayout.
                m_relativeLayout = FindViewById<RelativeLayout>(Resource.Id.relativelayout_rentalcontractphotoscreen);
                m_buttonsRelativeLayout = FindViewById<RelativeLayout>(Resource.Id.rl_buttonsrelativelayout);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6957, "A problem occurred in OnCreate in the HandHeldJobsScreen.", ex, AlertLevel.CRITICAL);
                Toast.MakeText(this, "A problem occurred setting the screen up. Please contact support", ToastLength.Long).Show();
            }
        }

        private void AddButtons()
        {
            try
            {
                lock (m_syncObject)
                {
                    if (m_pLayout != null)
                    {
                        m_pLayout.Dispose();
                        m_pLayout = null;

                        // Forces a collection and waits for finalizers after disposing, so the old
                        // layout is finalized before the new one is created.
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }

                    m_pLayout = new PanelLayout(this, m_relativeLayout, m_buttonsRelativeLayout, 25, true, null, "start");
                    // Panels are assigned before Go builds the buttons from them.
                    m_pLayout.Panels = GetPanels();
                    m_pLayout.Go();
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6402, "A problem occurred adding the buttons to the start screen.", ex, AlertLevel.CRITICAL);
            }
        }

        private List<StartPanel> GetPanels()
        {
            List<StartPanel> resultsList = new List<StartPanel>();

            String jobsDisplayString = JobNameManager.PluralName;
            m_noJobs = StartScreen.GetNoOfJobsToPutOnDisplay();
            // The count is shown only when positive: with 3 jobs and a plural name of "Jobs" the
            // label reads "Jobs (3)", with 0 just "Jobs".
            if (m_noJobs > 0)
                jobsDisplayString += " (" + m_noJobs.ToString() + ")";

            resultsList.Add(new StartPanel(jobsDisplayString, Resource.Drawable.Jobs_icon, new EventHandler(jobs_Click), "jobs"));

            m_jobTemplates = TemplateList.GetCreateNewTemplatesByTypeAlphabetically("job");
            m_jobTemplates.AddRange(TemplateList.GetCreateNewTemplatesByTypeAlphabetically("cert"));
            // Each list comes back sorted, but appending the cert list breaks the order, so the
            // merged list is sorted again.
            m_jobTemplates.Sort();

            foreach (string template in m_jobTemplates)
            {
                // foreach gives each iteration its own template variable, so each button's handler
                // creates a job from its own template; the lower-cased name is the panel's key.
                resultsList.Add(new StartPanel(template, Resource.Drawable.AddJob, (object sender, EventArgs e) =>
                {
                    createNewHandheldJob_click(sender, e, template);
                }, template.ToLower()));
            }

            return resultsList;
        }

        private void jobs_Click(object sender, EventArgs e)
        {
            StartScreen.ShowJobs(this, false);
        }

        private void createNewHandheldJob_click(object sender, EventArgs e, string template)
        {
            try
            {
                // Guards run in order and the first that applies wins: reset job data closes the
                // activity, then an existing current job or a job-mode break shows a toast and
                // returns.
                if (IsJobDataLoaded && AppStorage.GetAppStorageInstance().JobDataReset)
                {
                    Log.WriteLog("Exiting activity [" + ComponentName.ClassName + "] as cache has been reset and job data is not present", ELogType.WARNING);
                    Finish();
                    return;
                }

                if (CurrentJobManager.IsACurrentJobPresent())
                {
                    Toast.MakeText(this, "You must clear the current " + JobNameManager.SingularName.ToLower() + " before you can create another " + JobNameManager.SingularName.ToLower(), ToastLength.Long).Show();
                    return;
                }
                if (ExtraTravelEventsManager.GetEventJobMode() == BreakRecorderMode.JOB)
                {
                    Toast.MakeText(this, "You must finish your break before you can create a " + JobNameManager.SingularName.ToLower(), ToastLength.Long).Show();
                    return;
                }

                Aldator.ConnectMobile4.JobActivities.SelectNewJob.CreateHHJob(template, this, -1, true);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6958, "A problem occurred in createNewHandheldJob_click in the HandHeldJobsScreen.", ex, AlertLevel.CRITICAL);
            }
        }


        protected override void OnResume()
        {
            try
            {
                base.OnResume();

                // Visibility is refreshed here because a current job may have been set or cleared
                // while the screen was away.
                if (m_hhMenuItem != null)
                {
                    m_hhMenuItem.SetVisible(Aldator.Connect.JobLibrary.JobData.CurrentJobManager.IsACurrentJobPresent());
                }

                // Rebuilding on each resume re-reads the job count and template list, through a
                // Pause given 100 and AddButtons instead of a direct call.
                Pause lPause = new Pause(100, new Pause.CallBack(AddButtons), this);
                lPause.PauseOnAnotherThread();
            }
            catch (Exception exception)
            {
                AlertHandler.SendAlert(6959, "A problem occurred in OnResume in the HandHeldJobsScreen.", exception, AlertLevel.CRITICAL);
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                m_hhMenuItem = menu.Add("Go To Current Job");
                m_hhMenuItem.SetShowAsAction(ShowAsAction.IfRoom | ShowAsAction.WithText);
                m_hhMenuItem.SetVisible(Aldator.Connect.JobLibrary.JobData.CurrentJobManager.IsACurrentJobPresent());
            }
            catch (Exception exception)
            {
                AlertHandler.SendAlert(6960, "A problem occurred in HandHeldJobsScreen.OnCreateOptionsMenu", exception, AlertLevel.CRITICAL);
            }

            // The base result is returned even if setting up the item failed.
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            // Items are matched by title text, so this string must stay identical to the one given
            // to menu.Add; base handling still runs for every item.
            if (item.TitleFormatted.ToString() == "Go To Current Job")
            {
                DisplayWebViewer dwv = new DisplayWebViewer(this);
                dwv.Go(CurrentJobManager.GetCurrentJobID());
            }
            return base.OnMenuItemSelected(featureId, item);
        }
    }
}
