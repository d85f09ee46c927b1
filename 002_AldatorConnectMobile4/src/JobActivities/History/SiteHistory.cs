/*
 * Shows the site history visits for one job, passed in as the jobid extra, and lets the user fetch
 * them from the server or open a visit's details. On creation the list is filled only when the
 * job's details say history is already present; otherwise the empty view is hidden until a query
 * has run. The query button launches GetSiteHistory with request code 48, and a successful result
 * with that code repopulates the list and marks the job's history as present. Item clicks read the
 * chosen visit from the adapter built by PopulateData.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Content;
using Android.Widget;

using Aldator.ConnectMobile4.Templates;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.Common;

namespace Aldator.ConnectMobile4.JobActivities.History
{
    [Activity (Label = "Site History")]			
    public class SiteHistory : BaseListActivity
    {
        private int m_jobID;
        private SiteHistoryLVAdapter m_adapter;
        private Button m_queryButton;

        public SiteHistory ()
        {
            IsJobDataLoaded = true;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                base.OnCreate(savedInstanceState);

                SetContentView(Resource.Layout.site_history);

                // If the extra is missing, the job id is 0.
                m_jobID = Intent.GetIntExtra("jobid", 0);

                JobDetails jobDetails = JobList.JobDetails.GetByJobID(m_jobID);
                m_queryButton = FindViewById<Button>(Resource.Id.siteHistoryQueryServerButton);

                // The list is filled only when history was fetched earlier; otherwise m_adapter
                // stays unset for now.
                if(jobDetails.SiteHistoryPresent == true)
                {
                    m_queryButton.Text = "Search again";
                    PopulateData();
                }
                else
                {
                    // Hides the empty-list view so that no empty message shows before the server
                    // has been queried.
                    ListView.EmptyView.Visibility = ViewStates.Gone;
                }

                m_queryButton.Click += new EventHandler(queryServer);
                ListView.ItemClick += new EventHandler<Android.Widget.AdapterView.ItemClickEventArgs>(itemClicked);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6727, "A problem occurred in SiteHistory.OnCreate", ex, AlertHandler.Priority.Medium);
            }
        }

        private void queryServer(object sender, EventArgs e)
        {
            Intent intent = new Intent();
            
            intent.SetClass(this, typeof(GetSiteHistory));
            Bundle bundle = new Bundle();
            bundle.PutInt("jobid", m_jobID);
            
            intent.PutExtras(bundle);
            // Request code 48 must match the check in OnActivityResult, or the returned history is
            // not loaded.
            StartActivityForResult(intent, 48);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);

                if(resultCode == Result.Ok)
                {
                    if(requestCode == 48)
                    {
                        // Shows the empty view again after OnCreate hid it, so an empty result now
                        // displays as empty.
                        ListView.EmptyView.Visibility = ViewStates.Visible;
                        PopulateData();
                        // Setting this flag means the list is filled straight away the next time
                        // this activity is created for the job.
                        JobList.JobDetails.GetByJobID(m_jobID).SiteHistoryPresent = true;
                        m_queryButton.Text = "Search again";
                    }
                }

            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6728, "A problem occurred in SiteHistory.OnActivityResult", ex, AlertHandler.Priority.Medium);
            }
        }
        
        
        /// <summary>
        /// Item clicked event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void itemClicked(object sender, Android.Widget.AdapterView.ItemClickEventArgs e)
        {
            try
            {
                // Pass it to the site details activity
                int position = e.Position;
                // The visit is looked up through m_adapter, which only PopulateData sets.
                SiteVisit visit = m_adapter.Data[position];

                Intent intent = new Intent();
                intent.SetClass(this, typeof(SiteHistoryVisitDetails));
                Bundle bundle = new Bundle();
                
                bundle.PutInt("jobid", m_jobID);
                // The visit's JobID goes in as visitid, next to the parent job's id as jobid.
                bundle.PutInt("visitid", visit.JobID);

                intent.PutExtras(bundle);
                StartActivity(intent);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6729, "A problem occurred in SiteHistory.itemClicked", ex, AlertHandler.Priority.Medium);
            }
        }


        /// <summary>
        /// Populate the list with the site history of the loaded job
        /// </summary>
        private void PopulateData()
        {
            JobTemplateFormDataContainer jobTemplateFormData = Templates.TemplateForms.JobTemplateForm.DataList.GetDataForGivenJob(m_jobID);

            // A null history still produces an adapter over an empty list, so m_adapter and
            // ListAdapter are always set once this method runs.
            if (jobTemplateFormData.LoadedJob.SiteHistory != null)
            {
                m_adapter = new SiteHistoryLVAdapter(this, jobTemplateFormData.LoadedJob.SiteHistory);
            }
            else
            {
                m_adapter = new SiteHistoryLVAdapter(this, new List<SiteVisit>());
            }
            ListAdapter = m_adapter;
        }
    }
}
