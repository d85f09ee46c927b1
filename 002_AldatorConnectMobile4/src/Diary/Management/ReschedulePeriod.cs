/*
 * Lets the user move one scheduled period of a job to another day and start time. OnCreate reads
 * the period's time and the job id from the Intent, looks up that period for its duration and
 * title, and fills the duration spinner. Changing the date or the duration rebuilds the list of
 * free start times. Tapping a time asks for confirmation, then a background thread runs
 * Rescheduler, whose result comes back through ReschedulerResults and closes the screen on
 * success.
 */
using System;
using Android.App;
using System.Collections.Generic;
using Aldator.Connect.JobLibrary.JobData;
using Android.Widget;
using Android.Views;
using Android.Content;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using System.Threading;
using Aldator.ConnectMobile4.Support;
using System.Linq;
using Aldator.Common;
using Aldator.Connect.Common;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Job;
namespace Aldator.ConnectMobile4.Diary.Management
{
    [Activity(Label = "Reschedule Job")]
    public class ReschedulePeriod : BaseListActivity, IReschedulerCaller
    {
        #region Members

		/// <summary>
		/// Duration of the period being moved, in the same minute units the spinner lists; it picks
		/// the spinner's first selection.
		/// </summary>
		int m_duration;
		int m_jobID;
		/// <summary>
		/// Original scheduled time of the period, used to find it among the job's details and to
		/// tell the time query and Rescheduler which period is moving.
		/// </summary>
		DateTime? m_periodDT;
		string m_title;

		LinearLayout m_parentlLayout;
		Spinner m_durationSpinner;
		EditText m_dtEditText;

		/// <summary>
		/// The target day; Rescheduler gets only its date part, so any time of day it carries from
		/// dttodisplay is dropped there.
		/// </summary>
		DateTime m_currentDT;
		DateTime m_startWorkingDay;
		DateTime m_endWorkingDay;
		ReschedulePeriodListAdapter m_adapter;

		/// <summary>
		/// Time of day picked from the list, added to the target date when rescheduling.
		/// </summary>
		TimeSpan m_chosenTSpan;
		#endregion



		#region Methods

		protected override void OnCreate(Android.OS.Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.ReschedulePeriod);



			// Get the data from the Intent 
			string dtString = this.Intent.GetStringExtra("dt");
			if (dtString != "") { m_periodDT = TConverting.ToDateTime(dtString); }
			m_jobID = this.Intent.GetIntExtra("jobId", 0);
			DateTime dtToDisplay = TConverting.ToDateTime(this.Intent.GetStringExtra("dttodisplay"));

			// Get data to fill in form
			JobDetailPeriod period = JobList.GetDetailsForGivenJob(m_jobID).Where(d => d.ScheduledDT == m_periodDT.Value).Single();
			m_duration = period.Duration;
			m_title = period.JobDetails.DisplayJobType + " " + period.JobDetails.Title;



			// Link controls
			m_parentlLayout = FindViewById<LinearLayout>(Resource.Id.llParent);
			// Kept hidden until LayoutControls has sized the controls; its finally block shows it
			// again even if layout fails.
			m_parentlLayout.Visibility = ViewStates.Invisible;

			m_durationSpinner = FindViewById<Spinner>(Resource.Id.spinDuration);

			m_dtEditText = FindViewById<EditText>(Resource.Id.etDate);
			// Not focusable, so a tap opens the date picker instead of the keyboard.
			m_dtEditText.Focusable = false;
			m_dtEditText.Click += dtClicked;

			// Default target day is tomorrow, or the displayed day if that is later: today 10/05
			// with dttodisplay 14/05 gives 14/05.
			m_currentDT = TConverting.GetCurrentDT().Date.AddDays(1);
			if (dtToDisplay > m_currentDT) { m_currentDT = dtToDisplay; }
			m_dtEditText.Text = m_currentDT.ToString("dd/MM/yyyy");

			m_durationSpinner.AddBorderToView(this);
			m_dtEditText.AddBorderToView(this);
			FindViewById<TextView>(Resource.Id.tvTitle).Text = "Reschedule " + m_title;

			DiaryWeekActivity.LoadStartAndEndOfDay(out m_startWorkingDay, out m_endWorkingDay, DateTime.Now);
			PopulateDurationSpinner();
			m_durationSpinner.ItemSelected += (s, e) => GetOptions();



			ListView.Clickable = true;
			ListView.ItemClick += lvItemClicked;



			// LayoutControls reads view widths, which Android sets only after a layout pass, so it
			// is handed to Pause rather than called here.
			new Pause(1000, LayoutControls, this).PauseOnAnotherThread();
		}

		void lvItemClicked( object sender, AdapterView.ItemClickEventArgs e )
		{
			// The row index matches the adapter's list, so this is the time the user tapped.
			m_chosenTSpan = m_adapter.Data[e.Position];

			string message = "Are you sure you want to move this job to " + ReschedulePeriodListAdapter.GetTimespanString(m_chosenTSpan) + " on " + m_currentDT.ToString("dd/MM/yyyy") + "?";
			AndroidDialogBox.ShowDialogBox(this, "Reschedule Job?", message, "Yes", "No", UserChoseToRescheduleJob);
		}

		void UserChoseToRescheduleJob( object sender, DialogClickEventArgs e )
		{
			// The server call runs off the UI thread; its outcome returns through
			// ReschedulerResults.
			new Thread(RescheduleThreaded).Start();
		}

		void RescheduleThreaded()
		{
			// New start is the target date at midnight plus the chosen offset, so 12/03 plus 09:30
			// gives 12/03 09:30; the duration is read from the spinner at this moment.
			Rescheduler rescheduler = new Rescheduler(m_jobID, m_periodDT.Value, m_currentDT.Date.Add(m_chosenTSpan), GetDuration(), this);

			rescheduler.Reschedule();
		}

		public void ReschedulerResults( string feedback, bool wasSuccessful )
		{
			// A failure with no text shows nothing; otherwise the toast is posted to the UI thread
			// because this is called from the rescheduling thread.
			if ( !string.IsNullOrEmpty(feedback) || wasSuccessful )
			{
				RunOnUiThread(() =>
				{
					Toast.MakeText(this, feedback, ToastLength.Long).Show();

					if (wasSuccessful) { this.Finish(); }
				});
			}
		}
		#endregion



		#region Events

		void dtClicked( object sender, EventArgs e )
		{
			DateTime currentDate = m_currentDT;

			// Android date pickers count months from zero, hence Month - 1.
			TemplateDatePickerDialog datePickerDialog = new TemplateDatePickerDialog(this, DateChosen, currentDate.Year, currentDate.Month - 1, currentDate.Day);
			datePickerDialog.SetTitle("Choose the date:");

			datePickerDialog.Show();
		}

		void DateChosen( object sender, DatePickerDialog.DateSetEventArgs e )
		{
			// Today is accepted and only earlier days are refused; on refusal the previous date
			// and list stay as they were.
			if ( e.Date.Date < TConverting.GetCurrentDT().Date )
			{
				Toast.MakeText(this, "You cannot select a date in the past", ToastLength.Short).Show();
				return;
			}



			m_currentDT = e.Date.Date;
			m_dtEditText.Text = m_currentDT.ToString("dd/MM/yyyy");
			GetOptions();
		}

		void GetOptions()
		{
			// Free start times depend on the day, job, requested duration and the period being
			// moved; a fresh adapter replaces the list each time.
			List<TimeSpan> spans = DataContainer.GetValidTimesForADay(m_currentDT, m_jobID, GetDuration(), m_periodDT.Value);

			m_adapter = new ReschedulePeriodListAdapter(spans, this);
			this.ListAdapter = m_adapter;
		}

		int GetDuration()
		{
			// Spinner items are the minute strings built by PopulateDurationSpinner, so parsing
			// one gives the duration.
			return int.Parse(m_durationSpinner.SelectedItem.ToString());
		}
		#endregion



		#region Layout

		void PopulateDurationSpinner()
		{
			// Offers 15-minute steps up to the length of the working day: 08:00 to 17:00 gives
			// 540, so items 15, 30 … 540, and a 60-minute period selects index 3.
			int range = (int)(m_endWorkingDay - m_startWorkingDay).TotalMinutes;
			// Stays -1 when the period's duration is not one of the listed steps.
			int selectIndex = -1;
			List<string> items = new List<string>();

			int i = -1;
			for ( int v = 15; v <= range; v += 15 )
			{
				i++;
				items.Add(v.ToString());
				if (v == m_duration) { selectIndex = i; }
			}

			ConnectArrayAdapter adapter = new ConnectArrayAdapter(this, m_durationSpinner, items);
			adapter.TextGravity = GravityFlags.CenterHorizontal;
			
			m_durationSpinner.Adapter = adapter;
			m_durationSpinner.SetSelection(selectIndex);
		}

		void LayoutControls()
		{
			try
			{
				TextView durationTextView = FindViewById<TextView>(Resource.Id.tvDuration);
				TextView dtTextView = FindViewById<TextView>(Resource.Id.tvDt);
				// Both inputs are sized against the wider label so they line up.
				int maxLabelWidth = dtTextView.Width > durationTextView.Width ? dtTextView.Width : durationTextView.Width;
				RelativeLayout parentLayout = FindViewById<RelativeLayout>(Resource.Id.rlDuration);
				LayoutView(m_durationSpinner, durationTextView, parentLayout, maxLabelWidth);

				parentLayout = FindViewById<RelativeLayout>(Resource.Id.rlDt);
				LayoutView(m_dtEditText, dtTextView, parentLayout, maxLabelWidth);



				// The time list is first built here, after the spinner has a selection.
				GetOptions();
			}
			catch ( System.Exception ex )
			{
				AlertHandler.SendAlert(6734, "A problem occurred laying out the reschedule period controls.", ex, AlertLevel.ERROR);
			}
			finally
			{
				m_parentlLayout.Visibility = ViewStates.Visible;
			}
		}

		void LayoutView( View view, TextView label, RelativeLayout parentLayout, int maxLabelWidth )
		{
			// The input takes 90% of the width left beside the label, aligned right: a 1000-pixel
			// parent and a 200-pixel label give 720.
			RelativeLayout.LayoutParams layoutParameters = new RelativeLayout.LayoutParams((int) ((parentLayout.Width - maxLabelWidth) * 0.9), ViewGroup.LayoutParams.WrapContent);
			layoutParameters.AddRule(LayoutRules.AlignParentRight);
			view.LayoutParameters = layoutParameters;

			layoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			layoutParameters.AddRule(LayoutRules.AlignParentLeft);
			layoutParameters.AddRule(LayoutRules.CenterVertical);
			label.LayoutParameters = layoutParameters;
		}
		#endregion
    }
}
