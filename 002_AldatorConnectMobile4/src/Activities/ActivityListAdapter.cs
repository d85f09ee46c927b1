/*
 * Supplies the rows of the activities list, colouring a row yellow when its position is in
 * PosHighlighted and white otherwise. Each row's Tag is set to "Y" or "N" to record its colour. A
 * recycled row that was highlighted is thrown away and a fresh one is inflated. Each row reads
 * "Template: day Mon, hour:minutes".
 */
using Android.App;
using Android.Graphics;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Aldator.Common;
using Aldator.Connect.JobLibrary.Activity;
using Android.Views;
using Aldator.ConnectMobile4.Daily_Records.Events;

namespace Aldator.ConnectMobile4.Activities
{
    public class ActivityListAdapter : BaseAdapter<ConnectActivity>
    {
        Activity m_context;
        List<ConnectActivity> m_activities;
        /// <summary>
        /// Positions into this adapter's list; ActivitiesList adds and removes them as rows are
        /// tapped.
        /// </summary>
        public List<int> PosHighlighted { get { return m_posHighlighted; } set { m_posHighlighted = value; } }
        List<int> m_posHighlighted = new List<int>();

        public ActivityListAdapter(Activity context, List<ConnectActivity> activities)
        {
            m_context = context;
            m_activities = activities;
        }

        public override ConnectActivity this[int position]
        {
            get { return m_activities[position]; }
        }

        public override int Count
        {
            get { return m_activities.Count; }
        }

        /// <summary>
        /// Returns the row position; the activity's own ID is ConnectActivity.ID.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ConnectActivity act = m_activities[position];

            LinearLayout mainView;
            bool reusingView;

            // Recycling - i.e. if the data goes off screen and needs to be redisplayed, this method would be called, but we don't need to 
            // create a new mainView object.
            if (convertView == null || !(convertView is LinearLayout))
            {
                reusingView = false;
                mainView = (LinearLayout)m_context.LayoutInflater.Inflate(Resource.Layout.ActivityListLayout, parent, false);
            }
            else // reusing
            {
                mainView = (LinearLayout)convertView;

                // A recycled highlighted row is not reused, and a fresh layout is inflated in its
                // place. Tag is set below on every row returned, so a view recycled from this
                // adapter always has one.
                if (mainView.Tag.ToString() == "Y")
                {
                    reusingView = false;
                    mainView = (LinearLayout)m_context.LayoutInflater.Inflate(Resource.Layout.ActivityListLayout, parent, false);
                }
                else
                {
                    reusingView = true;
                }
            }

            if (PosHighlighted.Contains(position))
            {
                mainView.SetBackgroundColor(Color.Yellow);
                mainView.Tag = "Y";
            }
            else
            {
                mainView.SetBackgroundColor(Color.White);
                mainView.Tag = "N";
            }

            // The separator is added only to freshly inflated layouts, so reused rows do not
            // collect extra separators.
            if (!reusingView)
            {
                // Only output a separator at the top when not reusing the view.
                ((ViewGroup)mainView.FindViewById<LinearLayout>(Resource.Id.layoutActivityListView)).AddView(VIEWFuncs.GetSeperator(m_context, Color.Black));
            }

            TextView name = (TextView)mainView.FindViewById(Resource.Id.templateNameText);

            StringBuilder sb = new StringBuilder();

            sb.Append(act.TemplateName + ": ");
            sb.Append(GetLVDT(act.DT));

            name.Text = sb.ToString();

            return mainView;
        }

        /// <summary>
        /// The hour is not padded but the minutes are. Example: 9:05 on the 3rd gives "3 ", then
        /// the shortened month, then ", 9:05".
        /// </summary>
        private string GetLVDT(DateTime dateTime)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(dateTime.Day.ToString() + " ");
            sb.Append(DailyRecordEventsListView.GetShortenedMonth(dateTime.Month) + ", ");
            sb.Append(dateTime.Hour.ToString() + ":" + FormatMinutes(dateTime.Minute));

            return sb.ToString();
        }

        private string FormatMinutes(int mins)
        {
            string output = mins.ToString();

            // Pads single digits, so 5 becomes "05" while 30 stays "30".
            if (output.Length == 1)
                output = "0" + output;

            return output;
        }
    }
}
