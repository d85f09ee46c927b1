/*
 * Binds the lookup results to list rows built from the jobcustomerlookuplevel0 layout, showing
 * each customer's PropertyText. The row at HighlightedIndex, which the activity sets when a row is
 * tapped, is drawn grey and tagged "Y". That view is also handed back to the activity's
 * m_previouslyHighlightedView, so the next tap can clear it. Rows tagged "Y" are never recycled,
 * and a separator is added only to rows that have just been inflated.
 */
using Android.App;
using Aldator.Connect.JobLibrary;
using System.Collections.Generic;
using Android.Widget;
using Android.Views;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Common;
using Android.Graphics;
using Android.Content;

namespace Aldator.ConnectMobile4.JobActivities.Customer
{        
    public class CustomerLookUpListAdapter : BaseAdapter<CustomerProperty>
    {
        Activity context;
        public List<CustomerProperty> Customers;

        CustomerLookUpActivity m_parentActivity;
        /// <summary>
        /// -1 means no row is highlighted, which is the state of each new adapter.
        /// </summary>
        int m_highlightedIndex = -1;
        public int HighlightedIndex
        {
            get { return m_highlightedIndex; }
            set { m_highlightedIndex = value; }
        }

        public CustomerLookUpListAdapter(CustomerLookUpActivity customerLookUpActivity, List<CustomerProperty> list)
            : base()
        {
            this.context = customerLookUpActivity;
            this.m_parentActivity = customerLookUpActivity;
            this.Customers = list;
        }

        public override CustomerProperty this[int position]
        {
            get { return Customers[position]; }
        }

        public override int Count
        {
            get { return Customers.Count; }
        }

        public override long GetItemId(int position)
        {
            // The ID is the position itself.
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            CustomerProperty customer = Customers[position];

            LinearLayout view;
            bool reused = false;

            if (convertView == null || !(convertView is LinearLayout))
            {                
                reused = false;
                view = (LinearLayout)context.LayoutInflater.Inflate(Resource.Layout.jobcustomerlookuplevel0, parent, false);
            }
            else
            {
                view = (LinearLayout)convertView;

                // A recycled row tagged "Y" is not reused; a fresh row is inflated instead. Rows
                // returned by this method always have a tag, because GetView sets one before
                // returning them.
                if (view.Tag.ToString() == "Y")
                {
                    reused = false;
                    view = (LinearLayout)context.LayoutInflater.Inflate(Resource.Layout.jobcustomerlookuplevel0, parent, false);
                }
                else
                {                    
                    reused = true;
                }
            }

            if (position == m_highlightedIndex)
            {                
                view.SetBackgroundColor(Color.Gray);
                view.Tag = "Y";
                m_parentActivity.m_previouslyHighlightedView = view;
                
            }
            else
            {                
                view.SetBackgroundColor(Color.White);
                view.Tag = "N";
            }

            // Only new rows get a separator, so recycled rows don't gain an extra one each time
            // they are reused.
            if (!reused)
            {
                view.FindViewById<LinearLayout>(Resource.Id.jobcustomerlookuppanel).AddView(VIEWFuncs.GetSeperator(context, Color.Black));
            }

            TextView tv = (TextView)view.FindViewById(Resource.Id.jobcustomerlookupproperty);
            tv.Text = customer.PropertyText;            

            return view;
        }
    }
}
