/*
 * Builds the form for a new timesheet period and hands the user's choices back to the calling
 * activity as a result Intent. The form has a start-time spinner, a labour-rate spinner, a
 * description spinner and a length counter. Spinner contents come from settings and from the
 * labourrates table in the system SQLite database. The rate spinner's positions line up with
 * m_ids, which turns the chosen position into a rate id on OK. The length starts at 15 minutes and
 * the plus and minus buttons move it in 15-minute steps, never below one step.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using System.Collections.Generic;
using Aldator.Connect.Common;
using Aldator.Common;
using System.Data;
using Aldator.ConnectMobile4.Support;

namespace Aldator.ConnectMobile4.Daily_Records.AddPeriod
{
	[Activity (Label = "Add a Period")]			
	public class AddPeriod : BaseActivity
	{
		private Spinner m_periodStartSpinner = null;
		private Spinner m_descriptionSpinner = null;
		private Spinner m_rateSpinner = null;
		private Button m_plusButton = null;
		private Button m_minusButton = null;
		private TextView m_qtyTextView = null;
		/// <summary>
		/// Current period length shown in m_qtyTextView; the buttons change it in steps of
		/// m_changeTimeSpan.
		/// </summary>
		private TimeSpan m_lengthOfTime = new TimeSpan(0, 15, 0);
		/// <summary>
		/// Rate ids in the same order as the rate spinner's items, so a spinner position indexes
		/// straight into this list.
		/// </summary>
		private List<int> m_ids = null;
		private TimeSpan m_changeTimeSpan = new TimeSpan(0, 15, 0);

		public TimeSpan LengthOfTime 
		{
			get { return m_lengthOfTime; }
			private set { m_lengthOfTime = value; }
		}

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			SetContentView (Resource.Layout.AddPeriod);

			// Controls must be looked up before PopulateControls, which fills their adapters and
			// writes the length text.
			GetControls ();
			PopulateControls ();

			LengthOfTime = new TimeSpan (0, 15, 0);
		}

		private void PopulateControls()
		{
			PopulateRates ();
			PopulateStartTimes ();
			PopulateDescriptions ();

			SetTextBoxTimeText ();
		}

		/// <summary>
		/// Formats as H:MM with the hours unpadded, e.g. 1 hour 5 minutes gives "1:05".
		/// </summary>
		private void SetTextBoxTimeText()
		{
			string nStr = LengthOfTime.Hours.ToString () + ":";
			string mins = LengthOfTime.Minutes.ToString ();
			nStr += ((mins.Length == 1) ? ("0" + mins) : mins);
			m_qtyTextView.SetText (nStr, TextView.BufferType.Normal);
		}

		private void PopulateStartTimes()
		{
			// Only the time of day from each setting is kept, placed on a fixed base date so the
			// two can be compared and stepped; both fall back to 08:00 when the setting is absent.
			DateTime sod = new DateTime (200, 1, 1).Add (Settings.GetSettings ("PopulateStartTimes").GetSettingValueDateTime ("StartOfDay", new DateTime (200, 1, 1, 8, 0, 0)).TimeOfDay);
			DateTime eod = new DateTime (200, 1, 1).Add (Settings.GetSettings ("PopulateStartTimes").GetSettingValueDateTime ("EndOfDay", new DateTime (200, 1, 1, 8, 0, 0)).TimeOfDay);

			//add an hour either side in case things go tits up
			sod = sod.AddHours (-1);
			eod = eod.AddHours (1);

			List<string> times = new List<string>();

			// Position 0 is a placeholder that okButton_Click rejects.
			times.Add ("<Please Select>");
			// Steps in 15 minutes from one hour before start of day to one hour after end of day
			// inclusive; e.g. 08:00 and 17:00 give 07:00 to 18:00, which is 45 entries after the
			// placeholder.
			for (; sod <= eod; sod = sod.AddMinutes (15)) {
				string mins = sod.Minute.ToString ();
				string hours = sod.Hour.ToString ();
				if (mins.Length == 1) {
					mins = "0" + mins;
				}

				if (hours.Length == 1) {
					hours = "0" + hours;
				}

				times.Add (hours + ":" + mins);
			}

			ConnectArrayAdapter adapter = new ConnectArrayAdapter (this, m_periodStartSpinner, times);
			m_periodStartSpinner.Adapter = adapter;
		}

		private void PopulateRates()
		{
			string sql = "select id, description from labourrates where standardtype like '%other%'";
			DataTable dtRates = DatabaseSQLite.ExecuteQuery (TSetupBase.Database.SystemDatabase.ConnectionString, sql);
			// With no rates there is nothing to choose, so the user is told and the activity is
			// finished.
			if (dtRates.Rows.Count == 0) {
				MessageBox.Show ("Unable to add a period. Please contact support", "No rates available");
				AlertHandler.SendAlert (5781, "No rates were found when loading the add timesheet period form.", 3);

				Toast.MakeText (this, "Cannot add a period - there are no labour rates. Please contact support", ToastLength.Long).Show();
				Finish ();
				return;
			}

			m_ids = new List<int>();
			//find index of 'standard'
			int idx = GetIndexStandardRow(dtRates);
			List<string> descriptions = new List<string>();
			// A row whose description is "standard" in any case is put first so it is the
			// spinner's first item; e.g. rows Overtime, Standard, Call-out become Standard,
			// Overtime, Call-out, with their ids reordered the same way.
			if (idx != -1) {
				descriptions.Add (dtRates.Rows [idx] ["description"].ToString());
				m_ids.Add (TConverting.ToInt (dtRates.Rows [idx] ["id"].ToString ()));
			}

			int count = -1;
			// count tracks the row index so the row already placed first is skipped rather than
			// added twice.
			foreach (DataRow dr in dtRates.Rows) {
				count++;
				if (count == idx) {
					continue;
				}

				descriptions.Add (dr ["description"].ToString());
				m_ids.Add (TConverting.ToInt (dr ["id"].ToString ()));
			}

			ConnectArrayAdapter adapter = new ConnectArrayAdapter (this, m_rateSpinner, descriptions);
			m_rateSpinner.Adapter = adapter;
		}

		private void PopulateDescriptions()
		{
			string sql = "SELECT description FROM labourrates WHERE standardtype = 'description' COLLATE NOCASE";
			DataTable dt = DatabaseSQLite.ExecuteQuery (TSetupBase.Database.SystemDatabase.ConnectionString, sql);

			List<string> descriptions = new List<string>();
			// Position 0 is a placeholder that okButton_Click treats as no choice.
			descriptions.Add ("<Please Select>");

			if (dt.Rows.Count == 0) {
				AlertHandler.SendAlert (5780, "There are no descriptions present in the labourrates table - unable to add a new timesheet period", 3);
				Toast.MakeText (this, "Cannot add a period - there are no descriptions in the labourrates table. Please contact support", ToastLength.Long).Show();
				Finish ();
			}

			foreach (DataRow dr in dt.Rows) {
				descriptions.Add (dr [0].ToString());
			}

			ConnectArrayAdapter adapter = new ConnectArrayAdapter (this, m_descriptionSpinner, descriptions);
			m_descriptionSpinner.Adapter = adapter;
		}

		/// <summary>
		/// Returns the index of the first row whose description equals "standard" ignoring case, or
		/// -1 when there is none.
		/// </summary>
		private int GetIndexStandardRow(DataTable dt)
		{
			for (int i = 0; i < dt.Rows.Count; i++) {
				if (dt.Rows [i] ["description"].ToString().ToLower() == "standard") {
					return i;
				}
			}

			return -1;
		}

		private void GetControls()
		{
			m_periodStartSpinner = FindViewById<Spinner> (Resource.Id.a_addPeriod_s_startTime);
			m_descriptionSpinner = FindViewById<Spinner> (Resource.Id.a_addPeriod_s_description);
			m_rateSpinner = FindViewById<Spinner> (Resource.Id.a_addPeriod_s_rate);
			m_plusButton = FindViewById<Button> (Resource.Id.a_addPeriod_ib_plus);
			m_minusButton = FindViewById<Button> (Resource.Id.a_addPeriod_ib_minus);

			ViewSupport.AddBorderToView (m_periodStartSpinner, this);
			ViewSupport.AddBorderToView (m_descriptionSpinner, this);
			ViewSupport.AddBorderToView (m_rateSpinner, this);

			m_plusButton.Click += new System.EventHandler (m_plusButton_Click);
			m_minusButton.Click += new System.EventHandler (m_minusButton_Click);

			m_qtyTextView = FindViewById<TextView> (Resource.Id.a_addPeriod_et_lengthOfTime);

			Button okButton = FindViewById<Button> (Resource.Id.a_addPeriod_b_ok);
			okButton.Click += new System.EventHandler (okButton_Click);
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			// Position 0 in both the description and start-time spinners is the placeholder, so it
			// means nothing was chosen; the rate spinner has no placeholder, so every rate
			// position is valid.
			if (m_descriptionSpinner.SelectedItemPosition == 0) {
				MessageBox.Show ("Please choose a description!", "Choose a description");
				return;
			}

			if (m_periodStartSpinner.SelectedItemPosition == 0) {
				MessageBox.Show ("Please select when the period started.", "Select start");
				return;
			}

			int rateID = m_ids [m_rateSpinner.SelectedItemPosition];
			string description = m_descriptionSpinner.SelectedItem.ToString ();
			string periodStart = m_periodStartSpinner.SelectedItem.ToString ();
			// The length is passed as the displayed H:MM text, not as a TimeSpan.
			string length = m_qtyTextView.Text;

			Bundle bundle = new Bundle();
			bundle.PutInt ("rateid", rateID);
			bundle.PutString ("description", description);
			bundle.PutString ("periodStart", periodStart);
			bundle.PutString ("length", length);
			Intent intent = new Intent();
			intent.PutExtras (bundle);
			SetResult (Result.Ok, intent);
			Finish ();
		}

		public override void OnBackPressed()
		{
			Intent intent = new Intent();
			// The result is set before base.OnBackPressed finishes the activity so the caller sees
			// Canceled.
			SetResult (Result.Canceled, intent);
			base.OnBackPressed ();
		}

		private void m_minusButton_Click(object sender, EventArgs e)
		{
			TimeSpan nTime = LengthOfTime.Subtract (m_changeTimeSpan);
			// Refuses any step that would leave less than one step; e.g. 0:30 goes to 0:15, but
			// 0:15 stays because 0:00 is below 15 minutes.
			if (nTime.TotalMinutes < m_changeTimeSpan.TotalMinutes) {
				return;
			}

			LengthOfTime = nTime;

			SetTextBoxTimeText ();
		}

		private void m_plusButton_Click(object sender, EventArgs e)
		{
			// No upper bound is applied here.
			LengthOfTime = LengthOfTime.Add (m_changeTimeSpan);
			SetTextBoxTimeText ();
		}
	
	}
}
