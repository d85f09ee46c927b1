/*
 * Shows each free start time as one centred list row in h:mm form; the activity reads Data to map
 * a tapped row back to its TimeSpan.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Widget;
using Android.Views;
using Android.Content;
using Aldator.Common;
using Android.Graphics;
using Android.Util;

namespace Aldator.ConnectMobile4.Diary.Management
{
    public class ReschedulePeriodListAdapter : BaseAdapter<TimeSpan>
    {
		#region Members

		List<TimeSpan> m_data;
		Activity m_activity;
		#endregion



		#region Methods

		public List<TimeSpan> Data
		{
			get { return m_data; }
		}

		public ReschedulePeriodListAdapter( List<TimeSpan> data, Activity activity )
		{
			m_data = data;
			m_activity = activity;
		}

		public override TimeSpan this[int position]
		{
			get { return m_data[position]; }
		}

		public override int Count
		{
			get { return m_data.Count; }
		}

		public override long GetItemId( int position )
		{
			// The position serves as the id, since the rows have no other key.
			return position;
		}

		public override View GetView( int position, View convertView, ViewGroup parent )
		{
			TimeSpan ts = Data[position];



			LinearLayout view;
			bool initialized;
			
			
			// A row is reused when Android passes back a LinearLayout; only a freshly inflated row
			// gets a separator, so a reused one doesn't gain a second.
			if ( convertView == null || !( convertView is LinearLayout ) )
			{
				initialized = false;
				view = (LinearLayout)m_activity.LayoutInflater.Inflate(Resource.Layout.ReschedulePeriodItem, parent, false);
			}
			else
			{
				view = (LinearLayout)convertView;
				initialized = true;
			}



			// If not initialized extra is no cached, so needs to be added
			if ( !initialized )
			{
				view.FindViewById<LinearLayout>(Resource.Id.llContent).AddView(VIEWFuncs.GetSeperator(m_activity, Color.Black));
			}



			TextView tv = (TextView)view.FindViewById(Resource.Id.tvText);
			tv.Gravity = GravityFlags.CenterHorizontal;
			tv.SetText(GetTimespanString(ts), TextView.BufferType.Spannable);

			return view;
		}

		public static string GetTimespanString( TimeSpan ts )
		{
			// Only the Hours and Minutes parts are used, so whole days are ignored; minutes are
			// padded to two digits, so 9h 5m gives 9:05 and 14h 30m gives 14:30.
			string hours = ts.Hours.ToString() + ":";
			string minutes = ts.Minutes.ToString();
			if (minutes.Length == 1) { minutes = "0" + minutes; }

			return hours + minutes;
		}
		#endregion
    }
}
