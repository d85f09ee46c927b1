/*
 * Shows one historic visit, or every job within a historic project, as nested boxes built in code.
 * Each box lists its iterations newest first with an outcome/assignee line, a visits line and an
 * optional attachments link. Tapping the link maps the iteration's server attachments to
 * Attachment objects. If all of them are already in the loaded job, they are shown at once.
 * Otherwise a background downloader is started, with this activity as its callback, and the job
 * and iteration IDs are kept in fields. AttachmentsFromServerFinished uses those IDs to show the
 * files once the download has brought new data.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.ConnectMobile4.Support;
using Aldator.ConnectMobile4.Templates;
using Aldator.ConnectMobile4.Templates.ListViews;
using Aldator.ConnectMobile4.Templates.TemplateForms;

namespace Aldator.ConnectMobile4.JobActivities.History
{
    [Activity(Label = "Visit Details")]
    public class SiteHistoryVisitDetails : BaseActivity, IAttachmentsFromServerCallBack
    {
        private int m_jobID;
        private ScreenOrientation m_originalOrientation;
        private GetAttachmentsFromServer m_downloader;
        /// <summary>
        /// These two IDs carry the clicked iteration across the background download, so the finish
        /// callback knows what to show.
        /// </summary>
        private int m_downloadedFileJobID;
        private int m_downloadedFileIterationID;

        public SiteHistoryVisitDetails()
        {
            IsJobDataLoaded = true;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);

                SetContentView(Resource.Layout.historyDetails);

                // "jobid" identifies the current job whose loaded data holds the site history;
                // "visitid" identifies a historic visit within that history.
                m_jobID = Intent.GetIntExtra("jobid", 0);

                int visitID = Intent.GetIntExtra("visitid", 0);

                JobTemplateFormDataContainer data = JobTemplateForm.DataList.GetDataForGivenJob(m_jobID);

                // SingleOrDefault gives null when no visit matches, and the exception from
                // PopulateData then goes to the alert in the catch below.
                SiteVisit selectedVisit = data.LoadedJob.SiteHistory.Where(s => s.JobID == visitID).SingleOrDefault();

                PopulateData(selectedVisit);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6724, "A problem occurred in SiteHistoryDetails.OnCreate", ex);
            }
        }

        private void PopulateData(SiteVisit visit)
        {
            LinearLayout rootLayout = FindViewById<LinearLayout>(Resource.Id.visitDetailsLayout_);
            rootLayout.SetPadding(10, 0, 10, 0);

            List<SiteVisit> jobs;
            string title;
            // A project expands into its ProjectVisits, each drawn as its own box. A plain job is
            // wrapped in a one-item list so the same AddJob loop handles both.
            if(visit.IsProject)
            {
                jobs = visit.ProjectVisits;
                title = visit.ProjectType + " " + visit.JobNO;
            }
            else
            {
                jobs = new List<SiteVisit>() { visit };
                title = "Job " + visit.JobNO;
            }
            string description = visit.Description;

            TextView visitTitle = GetBlankTextView();
            rootLayout.AddView(visitTitle);
            visitTitle.Text = title;
            visitTitle.SetTextSize(Android.Util.ComplexUnitType.Sp, 20);
            visitTitle.Gravity = GravityFlags.CenterHorizontal;

            TextView visitDesc = GetBlankTextView();
            rootLayout.AddView(visitDesc);
            visitDesc.Text = description;
            visitDesc.Gravity = GravityFlags.CenterHorizontal;

            for(int i = 0; i < jobs.Count; i++)
            {
                AddJob(jobs[i], rootLayout, visit.IsProject);
            }
        }

        private void AddJob(SiteVisit siteVisit, LinearLayout parentLayout, bool isProject)
        {            
            // Each job gets a bordered vertical box, with 10 of top and bottom margin, appended to
            // the root layout in list order.
            LinearLayout visitLayout = new LinearLayout(this);
            LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            lp.BottomMargin = 10;
            lp.TopMargin = 10;
            visitLayout.LayoutParameters = lp;
            visitLayout.Orientation = Orientation.Vertical;
            ViewSupport.AddBorderToView(visitLayout, Color.Black, this);
            parentLayout.AddView(visitLayout);

            // Only project children show their own description, because a single job's description
            // is already shown under the title.
            if(isProject)
            {
                TextView projectDescription = GetBlankTextView();
                projectDescription.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
                projectDescription.Text = siteVisit.Description;
                projectDescription.Gravity = GravityFlags.CenterHorizontal;
                visitLayout.AddView(projectDescription);
            }

            // Iterations are sorted here by GetLatestDT, newest first, so the list has a stable
            // order.
            List<SiteIteration> iterations = siteVisit.Iterations.OrderByDescending(d => d.GetLatestDT()).ToList();

            for(int j = 0; j < iterations.Count; j++)
            {
                SiteIteration iteration = iterations[j];

                LinearLayout iterationLayout = new LinearLayout(this);
                iterationLayout.Orientation = Orientation.Vertical;            
                lp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                lp.BottomMargin = 5;
                lp.TopMargin = 5;
                lp.LeftMargin = 5;
                lp.RightMargin = 5;
                iterationLayout.SetPadding(10, 0, 10, 0);
                iterationLayout.LayoutParameters = lp;
                visitLayout.AddView(iterationLayout);
                // Float division tests for even j: j=2 gives 1.0 == 1, so Gray; j=3 gives 1.5 !=
                // 1, so LightGray. The first iteration is therefore Gray and the shades alternate.
                if((j/((float)2)) == j/2)
                    iterationLayout.SetBackgroundColor(Color.Gray);
                else
                    iterationLayout.SetBackgroundColor(Color.LightGray);

                TextView tv = GetBlankTextView();
                iterationLayout.AddView(tv);

                string buildString = iteration.JobType;
                bool iterationOutcomeSet = false;
                // Empty, null and "N/A" outcomes count as no outcome. For example, type "Repair"
                // with outcome "Done" and an assignee reads "Repair set to Done by <assignee>".
                // With neither, it reads "Repair, unassigned".
                if(iteration.Outcome != null && iteration.Outcome != "" && iteration.Outcome != "N/A")
                {
                    iterationOutcomeSet = true;
                    buildString += " set to " + iteration.Outcome;
                }

                if(iteration.AssignedTo != null && iteration.AssignedTo != "")
                {
                    if(iterationOutcomeSet)
                        buildString += " by " + iteration.AssignedTo;
                    else
                        buildString += " assigned to " + iteration.AssignedTo;
                }
                else if(!iterationOutcomeSet)
                    buildString += ", unassigned";

                tv.Text = buildString;

                tv = GetBlankTextView();
                iterationLayout.AddView(tv);
                // The flag tells GetVisitsString whether an outcome line was shown.
                tv.Text = iteration.GetVisitsString(iterationOutcomeSet);

                if(iteration.Attachments.Count > 0)
                {
                    tv = GetBlankTextView();
                    // The tag encodes "<historic job ID>_<iteration ID>", for example "120_3", and
                    // attachmentsLinkClicked splits it back apart.
                    tv.Tag = siteVisit.JobID.ToString() + "_" + iteration.IterationID.ToString();
                    iterationLayout.AddView(tv);
                    SetAttachmentsTV(tv, iteration.Attachments.Count);
                    tv.Click += attachmentsLinkClicked;
                }
            }
        }
        private void attachmentsLinkClicked(object sender, EventArgs e)
        {
            try
            {
                if(!(sender is TextView))
                    return;
                TextView tv = (TextView)sender;

                if(tv.Tag == null)
                    return;

                JobTemplateFormDataContainer parentForm = JobTemplateForm.DataList.GetDataForGivenJob(m_jobID);

                // "120_3" splits into sep[0] = "120" and sep[1] = "3", which parse to job 120 and
                // iteration 3.
                string[] sep = tv.Tag.ToString().Split('_');
                int historicJobID = int.Parse(sep[0]);
                int historicIterationID = int.Parse(sep[1]);
                SiteIteration iteration = parentForm.LoadedJob.SiteHistory.GetVisit(historicJobID).Iterations.Where(i => i.IterationID == historicIterationID).SingleOrDefault();

                List<Attachment> attachments = new List<Attachment>();
                foreach(SiteAttachment att in iteration.Attachments)
                {
                    // The historic files become Attachment objects marked not to be sent to the
                    // server; they are matched against the current job by ServerFileId.
                    attachments.Add(new Attachment() {
                        ServerFileId = att.FileID,
                        FileName = att.FileName,
                        DT = att.DT,
                        FileNotes = att.Description,
                        SendToServer = false,
                        DisplayInBaseListView = true
                    });
                }

                //if all the attachments are already downloaded, show them.
                if(AreAttachmentsDownloaded(attachments))
                {
                    ShowAttachmentsLV(historicJobID, historicIterationID);
                }
                else
                {
                    // The IDs are stored before the thread starts, because the finish callback has
                    // no other way to learn which iteration to show.
                    m_downloadedFileIterationID = historicIterationID;
                    m_downloadedFileJobID = historicJobID;

                    m_downloader = new GetAttachmentsFromServer(parentForm.LoadedJob, "sitehistory", this);
                    m_originalOrientation = RequestedOrientation;
                    RequestedOrientation = ViewSupport.GetOrientation(this);

                    // The attachments list is the thread's start argument, so
                    // DownloadFilesAndUpdateJobThreaded receives it as an object.
                    Thread thread = new Thread(m_downloader.DownloadFilesAndUpdateJobThreaded);
                    thread.Start(attachments);
                }
            }
            catch(Exception ex)
            {
                AlertHandler.SendAlert(6725, "A problem occurred in SiteHistoryDetails.attachmentsLinkClicked", ex);
            }
        }

        private bool AreAttachmentsDownloaded(List<Attachment> attachments)
        {
            JobTemplateFormDataContainer parentForm = JobTemplateForm.DataList.GetDataForGivenJob(m_jobID);

            foreach(Attachment at in attachments)
            {
                // A file counts as downloaded when the loaded job holds an attachment with the
                // same ServerFileId. Any single miss returns false, which makes the caller
                // download, and an empty list returns true.
                if(parentForm.LoadedJob.Attachments.SingleOrDefault(a => a.ServerFileId == at.ServerFileId) == null)
                {
                    return false;
                }
            }

            return true;
        }

        private void ShowAttachmentsLV(int historicJobID, int historicIterationID)
        {
            JobTemplateFormDataContainer parentForm = JobTemplateForm.DataList.GetDataForGivenJob(m_jobID);
            List<SiteAttachment> attachments = parentForm.LoadedJob.SiteHistory.GetVisit(historicJobID).Iterations.
                Where(i => i.IterationID == historicIterationID).SingleOrDefault().Attachments;

            // A single attachment is opened directly from the attachments folder by file name. Two
            // or more open AttachmentsListView, with controls disabled and the historic IDs passed
            // as extras.
            if(attachments.Count == 1)
            {
                Java.IO.File file = new Java.IO.File(TSetupBase.Dirs.AttachmentsFolder_ + attachments[0].FileName);
                FileOpen.openFile(this, file);
                return;
            }
            
            Intent intent = new Intent();

            intent.SetClass(this, typeof(AttachmentsListView));

            //set the extras for the iterationview
            Bundle extras = new Bundle();
            extras.PutString("enablecontrols", "False");
            extras.PutString("parentitem", "serverAttachment");
            extras.PutInt("jobid", m_jobID);
            extras.PutBoolean("isjobtemplate", true);
            extras.PutBoolean("isasset", false);
            extras.PutString("templatename", parentForm.TemplateForm.CTemplateName);
            extras.PutString("controlname", "sitehistory");
            extras.PutString("guid", "");
            extras.PutInt("historiciterationid", historicIterationID);
            extras.PutInt("historicjobid", historicJobID);
            extras.PutBoolean("allowcertretrieval", false);
            extras.PutBoolean("isactivity", false);

            intent.PutExtras(extras);
            StartActivity(intent);
        }

        /// <summary>
        /// Completes the processing display and restores the orientation saved at click time. The
        /// list opens only if the downloader reports new data, using the job and iteration IDs
        /// stored before the download.
        /// </summary>
        public void AttachmentsFromServerFinished()
        {
            Processing.Complete();

            RequestedOrientation = m_originalOrientation;

            if(m_downloader.HasNewDataArrivedFromServer)
            {
                ShowAttachmentsLV(m_downloadedFileJobID, m_downloadedFileIterationID);
            }
        }

        private void SetViewJobSheetTV(TextView tv, SiteIteration iteration)
        {
            var str = new SpannableStringBuilder();
            str.Append("Click here to view the job sheet");
            var blueSpan = new ForegroundColorSpan(Color.Blue);
            str.SetSpan(blueSpan, 0, str.Length(), SpanTypes.InclusiveInclusive);

            tv.SetText(str, TextView.BufferType.Spannable);
            tv.Tag = iteration.IterationID;
            tv.Click += getJobSheetClicked;
        }

        private void getJobSheetClicked(object sender, EventArgs e)
        {
            try
            {
                if(!(sender is TextView))
                    return;
                TextView tv = (TextView)sender;

                if(tv.Tag == null)
                    return;

                int iterationID = int.Parse(tv.Tag.ToString());
            }
            catch(Exception ex)
            {
                AlertHandler.SendAlert(6726, "A problem occurred in SiteHistoryVisitDetails.getJobSheetClicked", ex);
            }
        }

        public void JobSheetNotDownloaded(string feedBack)
        {
            Toast.MakeText(this, feedBack, ToastLength.Long).Show();
        }

        private void SetAttachmentsTV(TextView tv, int attachmentCount)
        {
            // With a count of 0 nothing is set; the caller only calls this when the count is above
            // zero.
            if(attachmentCount == 0)
                return;

            //adding the links to the textview
            var str = new SpannableStringBuilder();
            string preString = null;

            if(attachmentCount == 1)
            {
                preString = "There is an attachment. ";
                str.Append(preString);
                str.Append("Click here to view it");
            }
            else if(attachmentCount > 1)
            {
                preString = "There are " + attachmentCount.ToString() + " attachments.";
                str.Append(preString);
                str.Append(" Click here to view them");
            }

            var blueSpan = new ForegroundColorSpan(Color.Blue);
            // Only the "Click here" part is blue: for 3 attachments the prefix "There are 3
            // attachments." is 24 characters, so the span runs from index 24 to the end.
            str.SetSpan(blueSpan, preString.Length, str.Length(), SpanTypes.InclusiveInclusive);
            tv.SetText(str, TextView.BufferType.Spannable);
        }

        private TextView GetBlankTextView()
        {
            // Width matches the parent, height wraps, and black text with 2 of top and bottom
            // margin is shared by every label here. Callers add the view to a layout themselves.
            TextView tv = new TextView(this);
            LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            lp.BottomMargin = 2;
            lp.TopMargin = 2;
            tv.LayoutParameters = lp;
            tv.SetTextColor(Color.Black);
            return tv;
        }
    }
}
