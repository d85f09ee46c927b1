/*
 * Adapts a list of event archive items to ListView rows, reusing recycled rows where it can.
 */
using Android.App;
using Android.Content;
using Android.Widget;
using System.Collections.Generic;

using Aldator.Connect.JobLibrary.EventsArchive;

namespace Aldator.ConnectMobile4.Support
{
	public class EventLogListAdapter : BaseAdapter<EventsArchiveItem>
	{
		private Activity m_context;
		private List<EventsArchiveItem> m_items;

		public EventLogListAdapter(Activity context, List<EventsArchiveItem> items) : base()
		{
			this.m_context = context;
			this.m_items = items;
		}

		public override EventsArchiveItem this[int position]
		{
			get
			{
				return m_items[position]; 
			}
		}

		public override int Count
		{
			get
			{
				return m_items.Count;
			}
		}

		/// <summary>
		/// The id is simply the position in the list.
		/// </summary>
		public override long GetItemId(int position)
		{
			return position;
		}

		public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
		{
			//Return a view for the given position in the list
			//Fetch the information from the list corresponding the the given position
			var item = m_items[position];

			LinearLayout view;
            bool viewExists = false;
			// A recycled view is reused only if it is a LinearLayout; otherwise a new row is
			// inflated from the layout.
			if (convertView == null || !(convertView is LinearLayout))
			{
                viewExists = false;
				view = (LinearLayout)m_context.LayoutInflater.Inflate(Resource.Layout.EventLogListItem, parent, false);
			}
			else
			{
				view = (LinearLayout)convertView;
                viewExists = true;
			}
			
            // Only freshly inflated rows get the black separator, so a recycled row is not given a
            // second one.
            if (viewExists == false)
			{
				view.AddView(Aldator.Common.VIEWFuncs.GetSeperator(m_context, Android.Graphics.Color.Black));
			}

			var dtTextView = view.FindViewById<TextView>(Resource.Id.textViewDT);
			// Reads as 24-hour time, event type and event, for example "14:05: Warning, " followed
			// by the event.
			dtTextView.Text = item.DT.ToString("HH:mm") + ": " + item.EventType.ToString() + ", " + item.Event;

			var descrTextView = view.FindViewById<TextView>(Resource.Id.textViewDescr);
			descrTextView.Text = item.Description == null ? "" : item.Description;

			// Visibility is set in both branches because a recycled row may still be hidden from
			// an earlier item.
			if (item.Description == null || item.Description == "")
			{
				descrTextView.Visibility = Android.Views.ViewStates.Gone;
			}
			else
			{
				descrTextView.Visibility = Android.Views.ViewStates.Visible;
			}
			return view;
		}

	}
}
