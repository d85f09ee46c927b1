/*
 * Lists archived events filtered by day and by event type. OnCreate finds the controls and hides
 * the main layout, then loads every archive item. It fills the date spinner with the distinct
 * days, newest first, and the type spinner with All plus five event types. After a one-second
 * Pause, LayOutSpinners sizes the spinners, hooks up the type handler and makes the layout
 * visible. A selection in either spinner rebuilds the list through PopulateListView, which reads
 * both spinners and shows the matching items newest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Android.Views;

using Aldator.Common;

using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.EventsArchive;
using Aldator.Connect.JobLibrary.TemplateProcessing;

namespace Aldator.ConnectMobile4.Support
{
    [Activity(Label = "Events Log")]
    public class EventsLog : BaseListActivity
    {
        #region Private members

        Spinner m_dateSpinner;
        Spinner m_typeSpinner;
        EventsArchiveItemList m_data;
        List<DateTime> m_dates;
        RelativeLayout m_mainLayout;

        #endregion      

        #region Protected Members

        protected override void OnCreate(Bundle savedInstanceState)
		{
			try
			{
				base.OnCreate(savedInstanceState);
				this.SetContentView(Resource.Layout.EventsLog);

				GetControls();
                LoadData();
                PopulateDateSpinner();
                PopulateTypeSpinner();

                // The one-second delay holds back the sizing, the type handler and making the
                // screen visible until LayOutSpinners runs.
                Pause pause = new Pause(1000, LayOutSpinners, this);
                pause.PauseOnAnotherThread();
            }
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6785, "A problem occurred in EventsLog.OnCreate", ex);
				Toast.MakeText(this, "A problem occurred, please contact support", ToastLength.Short).Show();
			}
		}
        #endregion

        #region Private Methods

        void LayOutSpinners()
        {
            try
            {
                SizePixels pixels = ViewSupport.GetScreenSizePixels(this);

                //layout so right aligned
                LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams((int)(pixels.Width * 0.3), LinearLayout.LayoutParams.WrapContent);
                // Widths are fractions of the screen width: on a screen 1080 pixels wide the date
                // spinner gets 324 pixels and the type spinner 540.
                m_dateSpinner.LayoutParameters = lp;

                //layout so right aligned
                lp = new LinearLayout.LayoutParams((int)(pixels.Width * 0.5), LinearLayout.LayoutParams.WrapContent);
                m_typeSpinner.LayoutParameters = lp;

                // The type handler is attached only here, unlike the date handler, which is
                // attached in GetControls.
                m_typeSpinner.ItemSelected += typeChanged;

                m_mainLayout.Visibility = ViewStates.Visible;

            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6784, "A problem occurred in EventsLog.LayOutSpinner", ex);
            }
        }

        void PopulateListView ()
        {
            var dtIndex = m_dateSpinner.SelectedItemPosition;
            // The range check covers the case of no dates, where no valid position is selected and
            // the list is left as it was.
            if (dtIndex >= 0 && dtIndex < m_dates.Count)
            {
                var dt = m_dates[dtIndex];
                List<EventsArchiveItem> subList;
                // Position 0 is All, so no type filter applies. Any other position matches the
                // item's EventType text against the selected entry, so the type list must hold the
                // enum names exactly as ToString gives them.
                if (m_typeSpinner.SelectedItemPosition == 0)
                {
                    subList = m_data.Where(d => d.DT.Date == dt.Date).OrderByDescending(d => d.DT).ToList();
                }
                else
                {
                    var itemType = m_typeSpinner.SelectedItem.ToString();
                    subList = m_data.Where(d => d.DT.Date == dt.Date && d.EventType.ToString() == itemType).OrderByDescending(d => d.DT).ToList();
                }

                EventLogListAdapter adapter = new EventLogListAdapter(this, subList);
                ListAdapter = adapter;
            }

        }

        void PopulateDateSpinner()
        {
            // Each day appears once, newest first, and m_dates keeps the same order as the spinner
            // text, so a spinner position indexes the matching day in PopulateListView.
            m_dates = m_data.Select(d => d.DT.Date).Distinct().OrderByDescending(d => d).ToList();
            var items = m_dates.Select(d => d.ToString("dd MMM")).ToList();

            ConnectArrayAdapter adapter = new ConnectArrayAdapter(this, m_dateSpinner, items);
            adapter.TextGravity = Android.Views.GravityFlags.Center;
            m_dateSpinner.Adapter = adapter;
        }

        void PopulateTypeSpinner()
        {
            List<string> items = new List<string>();
            // All must stay at position 0 because PopulateListView treats that position as no
            // filter.
            items.Add("All");
            items.Add(EventsArchiveEventType.Information.ToString());
            items.Add(EventsArchiveEventType.Error.ToString());
            items.Add(EventsArchiveEventType.ErrorRecovered.ToString());
            items.Add(EventsArchiveEventType.Warning.ToString());
            items.Add(EventsArchiveEventType.WarningRecovered.ToString());

            ConnectArrayAdapter adapter = new ConnectArrayAdapter(this, m_dateSpinner, items);
            adapter.TextGravity = Android.Views.GravityFlags.Center;
            m_typeSpinner.Adapter = adapter;
        }

        void LoadData ()
        {
            // Loaded once when the activity is created; later filtering works on this in-memory
            // list.
            m_data = EventsArchiveManager.GetAllItems();
        }

        void GetControls()
        {
            m_dateSpinner = FindViewById<Spinner>(Resource.Id.dateSp);
            m_dateSpinner.AddBorderToView(this);
            m_dateSpinner.ItemSelected += dateChanged;

            m_typeSpinner = FindViewById<Spinner>(Resource.Id.typeSp);
            m_typeSpinner.AddBorderToView(this);

            m_mainLayout = FindViewById<RelativeLayout>(Resource.Id.mainLayout);
            // Hidden until LayOutSpinners finishes sizing the spinners.
            m_mainLayout.Visibility = ViewStates.Invisible;
        }

		/// <summary>
		/// Both spinner handlers report a failure as an alert and a short toast instead of letting
		/// the exception escape.
		/// </summary>
		void typeChanged (object sender, Spinner.ItemSelectedEventArgs e)
		{
			try
			{
				PopulateListView();
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6786, "A problem occurred in EventsLog.typeChanged", ex);
				Toast.MakeText(this, "A problem occurred, please contact support", ToastLength.Short).Show();
			}
		}

		void dateChanged (object sender, Spinner.ItemSelectedEventArgs e)
		{
			try
			{
                PopulateListView();
            }
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6783, "A problem occurred in EventsLog.dateChanged", ex);
				Toast.MakeText(this, "A problem occurred, please contact support", ToastLength.Short).Show();
			}
		}

        #endregion

    }
}
