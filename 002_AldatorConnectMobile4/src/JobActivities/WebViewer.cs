using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Print;
using Android.Webkit;
using Android.Widget;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.ConnectMobile4.StartUpCloseRoutines;
using Aldator.ConnectMobile4.Templates;
using Aldator.ConnectMobile4.Templates.TemplateForms;

namespace Aldator.ConnectMobile4.JobActivities
{
    /// <summary>
    /// Opens an existing job. It shows the job's sheet and first looks for a job that must be
    /// processed before this one; if there is none, or the user takes the higher priority job, the
    /// job is loaded into the tabbed job viewer and this screen closes. If the user declines the
    /// higher priority job, the sheet stays on show, read-only.
    /// </summary>
    [Activity(Label = "")]
    public class WebViewer : BaseActivity, IJobLoader
    {
        private static int m_loadedJobID = -1;
        private static DateTime? m_loadedPeriodDT;

        private int m_jobId;
        private DateTime? m_periodDT;
        private string m_jobHtml = "";

        /// <summary>
        /// The job last loaded into the job screens; -1 before any.
        /// </summary>
        public static int LoadedJobID
        {
            get { return m_loadedJobID; }
        }

        /// <summary>
        /// The diary period the loaded job was opened from, null when it was not opened from one.
        /// </summary>
        public static DateTime? LoadedPeriodDT
        {
            get { return m_loadedPeriodDT; }
        }

        public bool LoadJobClicked { get; set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            try
            {
                SetContentView(Resource.Layout.WebViewer);

                m_jobId = Intent.GetIntExtra("jobid", 0);
                // DisplayWebViewer writes the period with the default format, or "" for none.
                string periodDT = Intent.GetStringExtra("perioddt");
                m_periodDT = string.IsNullOrEmpty(periodDT) ? (DateTime?)null : DateTime.Parse(periodDT);

                Log.WriteLog("Web viewer created with jobid of [" + m_jobId.ToString() + "]", ELogType.Job);

                ShowJobSheet();

                // A rotation recreates this screen; the job was already offered then.
                if (!WasRotated)
                {
                    new CheckForHigherPriorityJob(this, m_jobId, m_jobHtml, m_periodDT, this).CheckForHigherPriorityJobs();
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6095, "A problem occurred opening the web viewer", ex, 2);
                Toast.MakeText(this, "A problem occurred opening this job. Please contact support.", ToastLength.Long).Show();
                Finish();
            }
        }

        private void ShowJobSheet()
        {
            JobDetails jobDetails = JobDetails.GetJobDetails(m_jobId);
            if (jobDetails == null)
            {
                return;
            }

            Title = jobDetails.Title;

            JobSheetWrapper wrapper = new JobSheetWrapper(m_jobId);
            wrapper.Template = jobDetails.JobType;
            wrapper.GetJobSheet();
            m_jobHtml = wrapper.JobSheetHtml ?? "";

            WebView webView = FindViewById<WebView>(Resource.Id.webViewerWebView);
            webView.LoadDataWithBaseURL(null, m_jobHtml, "text/html", "UTF-8", null);
            webView.Settings.BuiltInZoomControls = true;
        }

        /// <summary>
        /// Loads the job into the tabbed job viewer. Returns false, after telling the user, when the
        /// job cannot be opened. jobHTML is the sheet the caller already shows; the viewer builds
        /// its own. With closeActivity the calling activity is closed once the viewer starts.
        /// </summary>
        public static bool LoadJob(int jobID, Activity callingActivity, string jobHTML, bool closeActivity, DateTime? periodDT = null)
        {
            try
            {
                // Jobs cannot be opened while their notes are being moved out of the job XML.
                if (DataRefreshingRoutines.AreNotesBeingMovedFromJobXML)
                {
                    Toast.MakeText(callingActivity, "Some job data is being loaded. Please try again in a few seconds.", ToastLength.Short).Show();
                    return false;
                }

                // Jobs created on the handset live only in memory until they are done.
                bool handheldCreated = jobID < 0;
                bool childJob = false;
                string template = null;

                JobTemplateFormDataContainer data = JobTemplateForm.DataList.GetDataForGivenJob(jobID);
                if (handheldCreated)
                {
                    if (data != null && data.LoadedJob != null)
                    {
                        template = data.LoadedJob.Template;
                        childJob = data.LoadedJob.IsChildJob;
                    }
                }
                else if (Job.IsJobPresentInDB(jobID))
                {
                    JobDetails jobDetails = JobDetails.GetJobDetails(jobID);
                    template = (jobDetails == null) ? null : jobDetails.JobType;
                }

                if (string.IsNullOrEmpty(template))
                {
                    Log.WriteLog("Could not load job [" + jobID.ToString() + "] as it is not on the device", ELogType.Job);
                    Toast.MakeText(callingActivity, "The data for this " + JobNameManager.SingularName.ToLower() + " is not present on your device", ToastLength.Long).Show();
                    // The viewer has no sheet to show for a job that is not there.
                    if (callingActivity is WebViewer)
                    {
                        callingActivity.Finish();
                    }
                    return false;
                }

                JobTemplateForm.DataList.AddItemForGivenJobIfNotPresent(jobID);
                JobTemplateForm.DataList.GetDataForGivenJob(jobID).IsInitialLoad = true;

                m_loadedJobID = jobID;
                m_loadedPeriodDT = periodDT;

                Intent intent = new Intent();
                intent.SetClass(callingActivity, typeof(TabbedWebViewer));

                Bundle extras = new Bundle();
                extras.PutInt("jobid", jobID);
                extras.PutString("template", template);
                extras.PutString("hhcreated", handheldCreated ? "Y" : "N");
                extras.PutBoolean("childjob", childJob);
                intent.PutExtras(extras);

                Log.WriteLog("Calling TabbedWebViewer for job with jobid of [" + jobID.ToString() + "]", ELogType.Job);
                callingActivity.StartActivity(intent);

                if (closeActivity)
                {
                    callingActivity.Finish();
                }

                return true;
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6096, "A problem occurred loading job [" + jobID.ToString() + "]", ex, 2);
                Toast.MakeText(callingActivity, "A problem occurred opening this job. Please contact support.", ToastLength.Long).Show();
                return false;
            }
        }

        /// <summary>
        /// Hands the job sheet shown in the web view to the device's print service.
        /// </summary>
        public static void PrintJobSheet(Activity activity, WebView webView)
        {
            try
            {
                string jobName = activity.Title + " " + JobNameManager.SingularName + " Sheet";
                PrintManager printManager = (PrintManager)activity.GetSystemService(Context.PrintService);
                printManager.Print(jobName, webView.CreatePrintDocumentAdapter(jobName), null);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6097, "A problem occurred printing the job sheet", ex, 2);
                Toast.MakeText(activity, "The " + JobNameManager.SingularName.ToLower() + " sheet could not be printed", ToastLength.Long).Show();
            }
        }
    }
}
