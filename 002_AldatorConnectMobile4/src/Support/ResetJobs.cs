/*
 * Asks the server to reset the job list on a BackgroundWorker and shows a toast once it is done.
 * While the request runs, cache reloading and the sync thread are both blocked and a progress
 * display is shown. The finally block lifts both flags and closes the progress display even if the
 * request throws.
 */
using System;
using Android.App;
using System.ComponentModel;
using Android.Widget;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Common;
using Aldator.ConnectMobile4.StartUpCloseRoutines;

namespace Aldator.ConnectMobile4.Support
{
    public class ResetJobs
    {
        Activity m_activity;

        public ResetJobs(Activity activity)
        {
            m_activity = activity;
        }

        public void Go()
        {
            BackgroundWorker bwResetJobs;
            
            bwResetJobs = new BackgroundWorker();
            bwResetJobs.DoWork += new DoWorkEventHandler(bwResetJobs_DoWork);
            bwResetJobs.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bwResetJobs_WorkCompleted);
            // Go returns at once, and the work and the completion toast happen later on other
            // threads.
            bwResetJobs.RunWorkerAsync();
        }

        private void bwResetJobs_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                DataCacheManager.PreventCacheBeingReloaded = true;
                TSetupBase.ApplicationStatus.BlockSyncThread = true;
                // Show the status bar
                Processing.Setup(3, true, true);
                Processing.Update("Resetting " + JobNameManager.PluralName, ELogType.CONNECT, true);
                // Request a Reset of the Jobs
                JobList.GetJobsFromServerReset(false);
            }
            finally
            {
                DataCacheManager.PreventCacheBeingReloaded = false;
                TSetupBase.ApplicationStatus.BlockSyncThread = false;
                Processing.Complete(ELogType.CONNECT);
            }
        }

        private void bwResetJobs_WorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // e.Error is never read, so the same toast appears whether or not DoWork threw.
            // RunOnActivityThread moves the toast onto the activity's UI thread.
            ActivitySupport.RunOnActivityThread(m_activity, () =>
            {
                Toast.MakeText(m_activity, "Finished resetting " + JobNameManager.PluralName.ToLower(), ToastLength.Long).Show();
            });
        }      
    }
}
