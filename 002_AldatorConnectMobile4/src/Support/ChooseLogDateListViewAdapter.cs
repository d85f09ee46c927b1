/*
 * Turns a list of dates into rows for a list view, one row per date. Each row is a new centred
 * TextView showing its date as day/month/year in black on white. Count and the indexer read
 * straight from Dates, so that list must not be null and positions must lie within it.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace Aldator.ConnectMobile4.Support
{
    /// <summary>
    /// Class contains the logic to construct the items displayed under Debug button
    /// </summary>
    internal class ChooseLogDateListViewAdapter : BaseAdapter<DateTime>
    {
        /// <summary>
        /// Read on every call rather than copied, so later changes to this list are what later
        /// calls see.
        /// </summary>
        public List<DateTime> Dates;
        private Activity context;

        public ChooseLogDateListViewAdapter(Activity context, List<DateTime> dates)
        {
            this.context            = context;
            Dates                   = dates;
        }
        public override int Count
        {
            get
            {
                return Dates.Count;
            }
        }

        public override DateTime this[int position]
        {
            get
            {
                return Dates[position];
            }
        }

        /// <summary>
        /// convertView is ignored, so a fresh TextView is built for every row requested.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var dt                  = Dates[position];
            var txtViewItem         = new TextView(context);
            txtViewItem.SetText(dt.ToString("dd/MM/yyyy"), TextView.BufferType.Normal);
            txtViewItem.SetBackgroundColor(Android.Graphics.Color.White);
            txtViewItem.SetTextColor(Android.Graphics.Color.Black);

            // Set text size
            txtViewItem.SetTextSize(Android.Util.ComplexUnitType.Sp, 24);
            txtViewItem.Gravity     = GravityFlags.CenterHorizontal;
            txtViewItem.SetPadding(0, 20, 0, 20);
            
            return txtViewItem;
        }

        /// <summary>
        /// The id is just the position, so an item's id changes if Dates is reordered.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }
    }
}
