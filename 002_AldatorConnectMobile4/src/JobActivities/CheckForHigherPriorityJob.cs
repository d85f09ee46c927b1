/*
 * Gates opening a job on higher-priority work. It asks the job library for higher-priority jobs
 * for m_jobID and, if there are none, loads the job straight through WebViewer. Otherwise it asks
 * the user about the first returned job, and the dialog handler loads that job instead. In both
 * paths the caller's LoadJobClicked is set only when WebViewer.LoadJob returns true.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Aldator.Common;

namespace Aldator.ConnectMobile4.JobActivities
{
    public class CheckForHigherPriorityJob
    {
        private Activity m_callingActivity;
        private int m_jobID;
        private string m_jobHTML;
        private DateTime? m_periodDT;
        private int m_higherPriorityJobId;
        private IJobLoader m_caller;

        public CheckForHigherPriorityJob(Activity callingActivity, int jobID, string jobHTML, DateTime? periodDT, IJobLoader caller)
        {
            m_callingActivity = callingActivity;
            m_jobID = jobID;
            m_jobHTML = jobHTML;
            m_periodDT = periodDT;
            m_caller = caller;
        }

        public void CheckForHigherPriorityJobs()
        {
            Aldator.Connect.JobLibrary.JobData.JobDetailsList higherPriorityJobs = Aldator.Connect.JobLibrary.JobData.JobList.JobDetails.GetHigherPriorityJobs(m_jobID);
            if (higherPriorityJobs == null || higherPriorityJobs.Count == 0)
            {
                if (WebViewer.LoadJob(m_jobID, m_callingActivity, m_jobHTML, true, m_periodDT))
                {
                    m_caller.LoadJobClicked = true;
                }
            }
            else
            {
                // Only the first returned job is offered, and its id is kept here for the dialog
                // callback to use.
                m_higherPriorityJobId = higherPriorityJobs[0].JobID;
                               
                string msg = "Higher priority " + Connect.Common.JobNameManager.SingularName.ToLower() + " " + higherPriorityJobs[0].Title + " must be processed first. Do you wish to process it now?";
                AndroidDialogBox.ShowDialogBox(m_callingActivity, "Higher Priority " + Connect.Common.JobNameManager.SingularName, msg, "Yes", "No", UserChoseToLoadHigherPriorityJob);
            }
        }

        private void UserChoseToLoadHigherPriorityJob(object sender, DialogClickEventArgs e)
        {
            m_periodDT = null;
            // The period is cleared so the higher-priority job opens without the original period.
            // The passed HTML is reused only when the two ids match; otherwise an empty string is
            // passed.
            if (WebViewer.LoadJob(m_higherPriorityJobId, m_callingActivity, (m_higherPriorityJobId == m_jobID) ? m_jobHTML : "", true, m_periodDT))
            {
                m_caller.LoadJobClicked = true;
            }
        }
    }
}
