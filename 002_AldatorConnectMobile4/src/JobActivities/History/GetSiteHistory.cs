/*
 * Lets the user pick how many months of site history to fetch for one job, then fetches and stores
 * it off the UI thread. A Go click turns the spinner text into a month count, stores it in
 * m_noMonths, pins the screen orientation and starts GetHistoryFromServer on a new thread. That
 * thread checks for the history port, sends a History request and, on an ok reply, saves the XML
 * into the loaded job. It then finishes the activity with Result.Ok. Its finally block puts back
 * the server port, the connection flag and the orientation, and ends the processing display.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.JobData;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Job;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.ConnectMobile4.Support;
using Aldator.ConnectMobile4.Templates.TemplateForms;

namespace Aldator.ConnectMobile4.JobActivities.History
{
    [Activity(Label = "Get Site History")]
    public class GetSiteHistory : BaseActivity
    {
        /// <summary>
        /// Holds -1 until a valid choice is made; it is set just before the worker thread starts,
        /// and that thread reads it when building the request.
        /// </summary>
        private int m_noMonths = -1;
        private int m_jobID;
        private Spinner m_monthSpinner;
        private ScreenOrientation m_originalOrientation;

        public GetSiteHistory()
        {
            IsJobDataLoaded = true;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);

                SetContentView(Resource.Layout.getSiteHistory);

                // A missing "jobid" extra gives 0; this ID is the key into
                // JobTemplateForm.DataList for both the customer lookup and the save.
                m_jobID = Intent.GetIntExtra("jobid", 0);
                m_monthSpinner = FindViewById<Spinner>(Resource.Id.monthSpinner_);
                m_monthSpinner.AddBorderToView(this);
                Button goButton = FindViewById<Button>(Resource.Id.goButton_);

                goButton.Click += new EventHandler(goButton_Click);

                PopulateSpinner();
            }
            catch(Exception ex)
            {
                AlertHandler.SendAlert(6730, "A problem occurred in GetSiteHistory.OnCreate", ex);
            }
        }

        /// <summary>
        /// The first entry is the placeholder that GetNoMonths turns into -1; every other entry
        /// must keep the "&lt;number&gt; months" form, because GetNoMonths parses the text before
        /// the first space.
        /// </summary>
        private void PopulateSpinner()
        {
            List<string> periodsAvailable = new List<string>();
            periodsAvailable.Add("<Please Select>");
            periodsAvailable.Add("3 months");
            periodsAvailable.Add("6 months");
            periodsAvailable.Add("9 months");
            periodsAvailable.Add("12 months");
            periodsAvailable.Add("18 months");
            periodsAvailable.Add("24 months");
            periodsAvailable.Add("36 months");
            ConnectArrayAdapter adapter = new ConnectArrayAdapter(this, m_monthSpinner, periodsAvailable);
            adapter.TextGravity = GravityFlags.CenterHorizontal;
            m_monthSpinner.Adapter = adapter;
        }

        private void goButton_Click(object sender, EventArgs e)
        {
            try
            {
                int noMonths = GetNoMonths();
                // -1 means the placeholder is still selected, so no thread is started and the
                // orientation is left alone.
                if(noMonths == -1)
                {
                    Toast.MakeText(this, "Please choose how far back you wish to search", ToastLength.Long).Show();
                    return;
                }

                // The current requested orientation is saved so the worker's finally block can
                // restore it on the UI thread once the query ends, whatever the outcome.
                m_originalOrientation = RequestedOrientation;
                RequestedOrientation = ViewSupport.GetOrientation(this);

                // Stored before the thread starts so GetHistoryFromServer, which takes no
                // arguments, sees the chosen value.
                m_noMonths = noMonths;

                Thread thread = new Thread(GetHistoryFromServer);
                thread.Start();
            }
            catch(Exception ex)
            {
                AlertHandler.SendAlert(6731, "A problem occurred in GetSiteHistory.goButton_Click", ex);
            }
        }

        private void GetHistoryFromServer()
        {
            string oldPort = "";
            bool portChanged = false;
            // Captured before any port change so the flag can be put back once the temporary port
            // is reverted.
            bool oldServerCheckResult = BaseHttpFuncs_Core.ServerConnected;
            try
            {
                System.Threading.Thread.Sleep(500);
                Processing.Setup(3, false, true, null);
                Processing.Update("Querying server", ELogType.SiteHistory, true);

                //check the server is set up to serve this before querying it
                string histPort = FileServerPortManager.DetectFilePort(out portChanged);
                oldPort = "";
                // Only a changed port lets the query go ahead. Otherwise the method returns early,
                // but the finally block still runs: it completes the processing display and
                // restores orientation, and it leaves the port alone because portChanged is false.
                if(portChanged)
                {
                    oldPort = TSetupBase.User.ServerPort;
                    TSetupBase.User.ServerPort = histPort;
                }
                else
                {
                    BaseHttpFuncs_Core.ServerConnected = oldServerCheckResult;
                    RunOnUiThread(() => {
                        Toast.MakeText(this, "The server is not set up for the site history. Please contact support.", ToastLength.Long).Show();
                    });
                    return;
                }                

                // The customer ID is read from the same loaded job that SaveData later updates, so
                // both use m_jobID.
                string customerID = JobTemplateForm.DataList.GetDataForGivenJob(m_jobID).LoadedJob.Property.CustomerID;

                ServerResponseData response = new Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Job.History(m_jobID, customerID, m_noMonths).SendMessage("Getting site history", true);

                // A send failure and a non-ok result type both end in the same retry toast, and
                // nothing is saved.
                if(response.WasMessageSentSuccessfully())
                {
                    ConnectMessage replyData = response.GetConnectReplyMatchingSentCommandList();

                    if(replyData.CHeader.ResultType == ConnectMessageHeader.EResultType.ok)
                    {
                        // Saving happens on this worker thread before ShowData is posted, so the
                        // caller only gets Result.Ok after the job has been written to the
                        // database.
                        SaveData(replyData.CData.XMLData);

                        this.RunOnUiThread(() => {
                            ShowData();
                        });
                    }
                    else
                    {
                        this.RunOnUiThread(() => {
                            Toast.MakeText(this, "There was a problem querying the server. Please try again later", ToastLength.Long).Show();
                        });
                    }
                }
                else
                {
                    this.RunOnUiThread(() => {
                        Toast.MakeText(this, "There was a problem querying the server. Please try again later", ToastLength.Long).Show();
                    });
                }
            }
            catch(Exception ex)
            {
                AlertHandler.SendAlert(6716, "A problem occurred in getting the site history from the server", ex);
            }
            finally
            {
                // Port and connection flag are reverted only when they were swapped above; the
                // ServerConnected restore in the else branch covers the other path.
                if(portChanged)
                {
                    TSetupBase.User.ServerPort = oldPort;
                    BaseHttpFuncs_Core.ServerConnected = oldServerCheckResult;
                }

                Processing.Complete(ELogType.SiteHistory, true);

                this.RunOnUiThread(() => {
                    RequestedOrientation = m_originalOrientation;
                });
            }
            
        }

        private void ShowData()
        {
            SetResult(Result.Ok);
            Finish();
        }

        private void SaveData(XmlElement dataNode)
        {
            // The job's existing site history is replaced, not merged, and HasServerBeenQueried is
            // set before the job is persisted.
            Job job = JobTemplateForm.DataList.GetDataForGivenJob(m_jobID).LoadedJob;
            job.SiteHistory = Aldator.Connect.JobLibrary.JobData.SiteHistory.LoadFromXML(dataNode);
            job.SiteHistory.HasServerBeenQueried = true;
            job.SaveJobToDatabase();
        }

        private int GetNoMonths()
        {
            // For example, "12 months" gives Substring(0, 2) = "12", which parses to 12.
            string sNoMonths = m_monthSpinner.SelectedItem.ToString();
            if(sNoMonths == "<Please Select>")
                return -1;

            return int.Parse(sNoMonths.Substring(0, sNoMonths.IndexOf(" ")));
        }
    }
}
