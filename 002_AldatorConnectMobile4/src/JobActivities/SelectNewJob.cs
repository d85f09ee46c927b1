/*
 * Lists the templates from which a new job can be created and starts the new job when one is
 * tapped. OnCreate ends the activity early if cached job data was reset, if a top-level job would
 * clash with an existing current job, or if a break is being recorded. Otherwise PopulateData
 * merges the "job" and "cert" templates into one list that backs the adapter. A tap goes to
 * CreateHHJob, which first asks CheckForHigherPriorityJobs whether another job must be handled. If
 * none, it makes a temporary job ID, prepares its form data and opens TabbedWebViewer; if one
 * exists, a dialog lets the user load that job. closeActivity decides in both paths whether the
 * calling activity finishes.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;
using Aldator.Connect.Common;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.ConnectMobile4.Templates.ListViews;
using Aldator.Connect.JobLibrary;
using Aldator.ConnectMobile4.Templates.TemplateForms;
using Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Job;
using Aldator.Connect.Common.GPS;
using Android.Graphics;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Activity = Android.App.Activity;

namespace Aldator.ConnectMobile4.JobActivities
{
    [Activity(Label = "Choose a Job Type")]			
    public class SelectNewJob : BaseListActivity
    {
        /// <summary>
        /// Adapter rows come from this same list, so a clicked row position indexes straight into
        /// it.
        /// </summary>
        private List<string> m_jobTemplates;
        /// <summary>
        /// -1 means no parent, so the new job becomes the current job. Any other value, read from
        /// the "parentjobid" extra, makes it a child job.
        /// </summary>
        private int m_parentJobID = -1;

        public SelectNewJob()
            : base()
        {
            // Set in the constructor so the cache-reset check in OnCreate runs for this activity.
            IsJobDataLoaded = true;
        }

        protected override void OnCreate(Bundle bundle) 
        {
            base.OnCreate (bundle);

            SetContentView (Resource.Layout.SelectNewJobActivity);

            this.Title = "Choose a " + JobNameManager.SingularName + " Type";

            // With the cache reset no job data is present, so the activity ends before any extras
            // or templates are read.
            if (IsJobDataLoaded && (AppStorage.GetAppStorageInstance()).JobDataReset)
            {
                //its pointless to continue this activity as cache has been reset
                Log.WriteLog("Exiting activity [" + this.ComponentName.ClassName + "] as cache has been reset and job data is not present", ELogType.SystemErrorsAndWarningsOnly);
                this.Finish();
                return;
            }

            m_parentJobID = this.Intent.GetIntExtra("parentjobid", -1);
            
            // Only a top-level job is blocked by an existing current job; a child job, with a
            // parent ID supplied, can still be created.
            if(m_parentJobID == -1 && CurrentJobManager.IsACurrentJobPresent())
            {
                Toast.MakeText(this, "You must clear the current " + JobNameManager.SingularName.ToLower() + " before you can create another " + JobNameManager.SingularName.ToLower(), ToastLength.Long).Show();
                this.Finish();
                return;
            }

            if (ExtraTravelEventsManager.GetEventJobMode() == BreakRecorderMode.RecordingBreak)
            {
                Toast.MakeText(this, "You must finish your break before you can create a " + JobNameManager.SingularName.ToLower(), ToastLength.Long).Show();
                this.Finish();
                return;
            }


            PopulateData();
        }

        private void PopulateData()
        {
            // Each call returns its own names in order, but the "cert" names are appended after
            // the "job" names. Sort restores one order, e.g. ["Repair","Survey"] + ["Gas"] becomes
            // ["Gas","Repair","Survey"].
            m_jobTemplates = TemplateList.GetCreateNewTemplatesByTypeAlphabetically("job");
            m_jobTemplates.AddRange(TemplateList.GetCreateNewTemplatesByTypeAlphabetically("cert"));
            m_jobTemplates.Sort();
            ListAdapter = new CustomStringListViewAdapter(this, m_jobTemplates);
        }

        protected override void OnListItemClick (ListView l, View v, int position, long id)
        {
            base.OnListItemClick (l, v, position, id);

            CreateHHJob(m_jobTemplates[position], this, m_parentJobID);
        }

        internal static void CreateHHJob(string template, Activity activity, int parentJobID = -1, bool calledFromHandheldScreen = false)
        {
            //verify we can create a job if thats what were doing
            if (!CheckForHigherPriorityJobs(activity, calledFromHandheldScreen))
            {
                //create the new job and make it the current job unless it is a child job
                int newJob = IDManager.CreateTempJobID();//the iteration id will always be the same as the jobid for new jobs

                // A child job leaves the existing current job in place.
                if (parentJobID == -1)
                    CurrentJobManager.SetJobAsCurrentJob(newJob);

                // The entry has to exist before IsInitialLoad is set on it through
                // GetDataForGivenJob.
                JobTemplateForm.DataList.AddItemForGivenJobIfNotPresent(newJob);
                JobTemplateForm.DataList.GetDataForGivenJob(newJob).IsInitialLoad = true;

                Intent intent = new Intent();
                intent.SetClass(activity, typeof(TabbedWebViewer));

                Bundle extras = new Bundle();
                extras.PutInt("jobid", newJob);
                Log.WriteLog("Calling TabbedWebViewer for new job with jobid of [" + newJob + "]", ELogType.ProcessingSteps);
                extras.PutInt("iterationid", newJob); //since its a new job, the iteration id will always be the same as the job ID
                extras.PutString("template", template);
                extras.PutString("hhcreated", "Y");
                // Only whether the job has a parent is passed on, not the parent ID itself.
                extras.PutBoolean("childjob", (parentJobID != -1));



                intent.PutExtras(extras);
                activity.StartActivity(intent);
                // The new activity is started first, and the caller is then finished unless the
                // handheld-screen setting keeps it open.
                if (closeActivity(calledFromHandheldScreen))
                    activity.Finish();                
            }
        }

        private static bool CheckForHigherPriorityJobs(Activity activity, bool calledFromHandheldScreen)
        {
            //check for higher priority jobs
            JobDetailsList higherPriorityJobs = JobList.JobDetails.GetJobsWithaHigherProcessingOrder(0);
            // A null or empty list means nothing outranks the new job, so creation goes ahead.
            // Only the first listed job is offered.
            if (higherPriorityJobs != null && higherPriorityJobs.Count > 0)
            {
                int higherPriorityJobId = higherPriorityJobs[0].JobID;
                string message = "Higher priority " + JobNameManager.SingularName.ToLower() + " " + higherPriorityJobs[0].Title + " must be processed first. Do you wish to process it now?";
                // The handler captures the job ID and the caller flag so they are still at hand
                // when the dialog is answered.
                AndroidDialogBox.ShowDialogBox(activity, "Higher Priority " + JobNameManager.SingularName, message, "Yes", "No", (sender, e) => {
                    UserChoseToLoadHigherPriorityJob(sender, e, higherPriorityJobId, calledFromHandheldScreen);
                });

                return true;
            }

            return false;
        }

        private static void UserChoseToLoadHigherPriorityJob(object sender, DialogClickEventArgs e, int jobid, bool calledFromHandheldScreen)
        {
            // The activity is taken from the context manager when the handler runs, not from the
            // activity that showed the dialog.
            WebViewer.LoadJob(jobid, (Activity)AppStorage.GetAppStorageInstance().ContextManager.CurrentContext, "", closeActivity(calledFromHandheldScreen));
        }

        private static bool closeActivity(bool calledFromHHScreen)
        {
            // Defaults to closing. Only calls from the handheld screen consult settings, and a
            // missing "closeActivity" settings object also leaves it true.
            bool closeActivity = true;

            if (calledFromHHScreen)
            {
                Settings settings = Settings.GetSettings("closeActivity");
                if (settings != null)
                    closeActivity = !settings.GetSettingValueBoolean("OnJobCompleteGotToHandheldJobsScreen", false);
            }

            return closeActivity;
        }

        private void SendJobCloseForCurrentHHJob(int currentJobID)
        {
            try
            {
                Connect.JobLibrary.JobData.Job failedHHJob = new Connect.JobLibrary.JobData.Job();
                failedHHJob.LoadDataFromDataBase(currentJobID);
                // Tells the server the job is closed, using the server-side job ID and the current
                // GPS location, then records a reset travel event and saves the job locally.
                new Close(IDManager.GetJobIDForServer(failedHHJob.JobID), GPSManager.GetCurrentGPSLocation(300, true)).SendMessage("Removing job id [" + failedHHJob.JobID + "] as current job.", false);
                failedHHJob.AddResetTravelEvent();//we are clearing a current job when no longer needed
                failedHHJob.SaveJobToDatabase();
            }
            catch (Exception exc)
            {
                // Any failure while loading, sending or saving is reported as an alert instead of
                // being thrown to the caller.
                AlertHandler.SendAlert(6632, "A problem occurred closing the current hh job [" + currentJobID + "] before creating a new hh job", exc, EAlertType.ResolvedAndResponseNotRequired);
            }
        }
    }
}
