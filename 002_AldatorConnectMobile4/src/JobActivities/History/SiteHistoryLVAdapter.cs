/*
 * Binds a list of site visits to list rows, newest visit first. The constructor sorts the visits
 * by GetMostRecentDT in descending order. GetView fills three text lines per row, using different
 * wording for projects and plain jobs. Each freshly inflated row gets one black separator.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using System.Linq;
using Aldator.Common;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.JobData;

namespace Aldator.ConnectMobile4.JobActivities.History
{
    public class SiteHistoryLVAdapter : BaseAdapter<SiteVisit>
    {
        private Activity m_activity;
        /// <summary>
        /// The constructor sorts this list, but the Data setter stores whatever it is given without
        /// re-sorting.
        /// </summary>
        private List<SiteVisit> m_data;

        public List<SiteVisit> Data
        {
            get
            {
                return m_data;
            }
            set
            {
                m_data = value;
            }
        }

        public SiteHistoryLVAdapter(Activity activity, List<SiteVisit> data)
        {
            m_activity = activity;
            m_data = OrderData(data);
        }

        private List<SiteVisit> OrderData(List<SiteVisit> data)
        {
            // Descending order puts the visit with the latest GetMostRecentDT at position 0.
            return data.OrderByDescending(d => d.GetMostRecentDT()).ToList();
        }

        public override SiteVisit this[int position]
        {
            get
            {
                return Data[position];
            }
        }

        public override int Count
        {
            get
            {
                return Data.Count;
            }
        }

        public override long GetItemId(int position)
        {
            // The position is the ID, so IDs follow the current sort order and are not tied to a
            // particular visit.
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            SiteVisit thisEntry = Data[position];

            LinearLayout view;
            bool doSeperator;
            //re-use an existing view, if one is available
            if (convertView != null && convertView is LinearLayout)
            {
                view = (LinearLayout)convertView;
                doSeperator = true;
            }
            else
            {
                doSeperator = false;
                view = (LinearLayout)m_activity.LayoutInflater.Inflate(Resource.Layout.simpletextsmallfontlist, parent, false);
            }

            // A separator is added only when a row is newly inflated. A recycled LinearLayout
            // already has one, so rows never collect a second separator.
            if (!doSeperator)
                view.FindViewById<LinearLayout>(Resource.Id.listContainer_).AddView(VIEWFuncs.GetSeperator(m_activity, Android.Graphics.Color.Black));

            TextView textview1 = view.FindViewById<TextView>(Resource.Id.lsTextView1_);
            TextView textview2 = view.FindViewById<TextView>(Resource.Id.lsTextView2_);
            TextView textview3 = view.FindViewById<TextView>(Resource.Id.lsTextView3_);

            // Project rows show the project type, a project overview and the description; job rows
            // show GetJobType, a job overview and the description.
            if(thisEntry.IsProject)
            {
                textview1.Text = thisEntry.ProjectType + " Project " + thisEntry.JobNO;
                textview2.Text = thisEntry.GetProjectOverview();
                textview3.Text = thisEntry.Description;
            }
            else
            {
                textview1.Text = thisEntry.GetJobType() + " " + thisEntry.JobNO;
                textview2.Text = thisEntry.GetJobOverview();
                textview3.Text = thisEntry.Description;
            }

            return view;
        }
    }
}
