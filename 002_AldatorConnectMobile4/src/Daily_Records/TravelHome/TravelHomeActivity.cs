/*
 * Drives the end-of-day journey home as three states, closed to travelling to arrived and back to
 * closed, stored through TravelHomeManager so they outlive the activity. Leaving closed or
 * travelling opens MileageActivity with request code 8 or 9. Only an OK result from it moves the
 * state, appends a timesheet event, sends a travel message with mileage, vehicle and GPS position,
 * saves the state and adds an events-archive entry. While travelling a sat-nav button is shown;
 * its home address is kept as "postcode,houseNumber" under "Home.Address.SatNav" and asked for
 * through HomeAddressActivity with request code 0.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.Common.GPS;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.EventsArchive;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.Connect.JobLibrary.Timesheets;
using static Aldator.Connect.JobLibrary.TravelHomeManager;
using Aldator.ConnectMobile4.Support;

namespace Aldator.ConnectMobile4.Daily_Records.TravelHome
{
	[Activity (Label = "Travel Home")]			
	public class TravelHomeActivity : BaseActivity
	{
		private TravelHomeState m_state;
		private Button m_controlButton = null;
		private LinearLayout m_linearLayout = null;
		private Button m_satNavButton = null;
		/// <summary>
		/// Tracks whether m_satNavButton is currently attached to m_linearLayout, so
		/// SetSatNavButton adds or removes it only once.
		/// </summary>
		private bool m_satNavButtonVisible = false;

		/// <summary>
		/// Starts this activity without waiting for a result.
		/// </summary>
		public static void ShowTravelHomeActivity(Activity context)
		{
			Intent it = new Intent();
			it.SetClass (context, typeof(TravelHomeActivity));
			context.StartActivity (it);
		}
			
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			// Set before the layout loads; SetControlButtonFromSysDir replaces it with the stored
			// state.
			m_state = TravelHomeState.closed;

			SetContentView (Resource.Layout.TravelHome);

			m_linearLayout = FindViewById<LinearLayout> (Resource.Id.a_travelHome_ll_main);
			m_satNavButton = FindViewById<Button> (Resource.Id.a_travelHome_b_runSatNav);
			m_satNavButton.Click += new System.EventHandler(m_satNavButton_Click);
			// The button starts detached and is attached by SetSatNavButton only while travelling.
			m_linearLayout.RemoveView (m_satNavButton);

			SizeImage ();

			m_controlButton = FindViewById<Button> (Resource.Id.a_travelHome_b_main);
			m_controlButton.Click += new System.EventHandler (m_controlButton_Click);
			SetControlButtonFromSysDir ();
		}

		public override void OnBackPressed()
		{
			// Leaving from arrived stores closed, so the next opening offers Start Travelling
			// again.
			if (m_state == TravelHomeState.arrived) {
				SetStateToClosed ();
			} 

			base.OnBackPressed ();
		}

		private void m_satNavButton_Click(object sender, EventArgs e)
		{
			string nAddress = SysDirManager.GetSysDirValue ("Home.Address.SatNav");
			if (nAddress == "") {
				AskUserForAddress ();
				return;
			}

			int commaIdx;
			string pc;
			string hn;
			// The stored value is split at its first comma; e.g. "PC,14" gives postcode "PC" and
			// number "14", and a value with no comma is all postcode.
			if (nAddress.Contains (",")) {
				commaIdx = nAddress.IndexOf (",");
				pc = nAddress.Substring (0, commaIdx);
				hn = nAddress.Substring (commaIdx + 1);
			} else {
				pc = nAddress;
				hn = "";
			}

			// Yes goes to HomeAddressActivity for a new address; No navigates to the stored one.
			AndroidDialogBox.ShowDialogBox (this, "Travel Home", "The SatNav will direct you to " + pc + (hn == "" ? "" : ", number " + hn) + ". Do you wish to change the destination?",
				"Yes", "No", new EventHandler<DialogClickEventArgs>(UserChoseToChangeDestination), new EventHandler<DialogClickEventArgs>(UserChoseNotToChangeDestination));
		}

		private void UserChoseToChangeDestination(object sender, DialogClickEventArgs e)
		{
			AskUserForAddress ();
		}

		private void UserChoseNotToChangeDestination(object sender, DialogClickEventArgs e)
		{
			string nAddress = SysDirManager.GetSysDirValue ("Home.Address.SatNav");
			RunSatNav (nAddress);
		}

		private void AskUserForAddress()
		{
			Intent it = new Intent ();
			it.SetClass (this, typeof(HomeAddressActivity));
			StartActivityForResult (it, 0);
		}

		private void RunSatNav(string address)
		{
			GoogleMaps.GoogleMapsManager nMan = new GoogleMaps.GoogleMapsManager (this);
			// Only the part before the first comma, the postcode, is passed to navigation; the
			// house number is dropped.
			if (address.Contains (",")) {
				int commaIdx = address.IndexOf (",");
				address = address.Substring (0, commaIdx);
			}

			nMan.NavigateToAddress (address);
		}

		private void SetControlButtonFromSysDir()
		{
			try {
				// If anything here throws, an alert is sent and the button keeps its layout text.
				m_state = TravelHomeManager.ReadStateFromSysDir ();

				//is it still remembered as 'travelling' but they didn't close the shift last night?
				if (m_state == TravelHomeState.travelling) {
					// A travelling state from an earlier day is treated as closed; the fallback
					// DateTime is used when no time is stored and does not fall on today, so that
					// case also becomes closed. This change is only in memory until the state is
					// saved again.
					DateTime dt = TravelHomeManager.ReadStartedTravellingDTFromSysDir (new DateTime ());
					if (dt.Date != TConverting.GetCurrentDT ().Date) {
						m_state = TravelHomeState.closed;
					}
				}

				SetControlButtonText ();
			} catch (Exception e) {
				AlertHandler.SendAlert (5920, "A problem occurred setting the control button text in the travel home activity", e, 2);
			}
		}

		private void SetControlButtonText()
		{
			switch (m_state) {
			case TravelHomeState.travelling:
				m_controlButton.SetText ("Arrived", TextView.BufferType.Normal);
				break;
			case TravelHomeState.closed:
				m_controlButton.SetText ("Start Travelling", TextView.BufferType.Normal);
				break;
			case TravelHomeState.arrived:
				m_controlButton.SetText ("Close", TextView.BufferType.Normal);
				break;
			}

			// Button text and sat-nav visibility are updated together.
			SetSatNavButton ();
		}

		private void m_controlButton_Click(object sender, EventArgs e)
		{
			ControlButtonPressed ();
		}

		private void ControlButtonPressed()
		{
			// For closed and travelling the state only moves once MileageActivity returns OK in
			// OnActivityResult; arrived closes at once and finishes.
			switch (m_state) {
			case TravelHomeState.closed:
				ControlButtonPressed_StartedTravel ();
				break;
			case TravelHomeState.travelling:
				ControlButtonPressed_Arrived ();
				break;
			case TravelHomeState.arrived:
				SetStateToClosed ();
				Finish ();
				break;
			}

			SetSatNavButton ();
		}

		private void SetStateToClosed()
		{
			m_state = TravelHomeState.closed;
			TravelHomeManager.SaveStateToSysDir (m_state);
		}

		private void SetSatNavButton()
		{
			// AddView and RemoveView are guarded by the flag so the same view is not added twice
			// or removed when absent.
			if (m_state == TravelHomeState.travelling) {
				if (m_satNavButtonVisible == false) {
					m_linearLayout.AddView (m_satNavButton);
					m_satNavButtonVisible = true;
				}
			} else {
				if (m_satNavButtonVisible == true) {
					m_linearLayout.RemoveView (m_satNavButton);
					m_satNavButtonVisible = false;
				}
			}
		}

		private void ControlButtonPressed_Arrived()
		{
			Intent it = new Intent ();
			it.SetClass (this, typeof(MileageActivity));

			Bundle bundle = new Bundle ();
			// No reason spinner is shown; the "Arrived" reason makes MileageActivity ask for
			// confirmation when the mileage is unchanged.
			bundle.PutBoolean ("showReason", false);
			bundle.PutString ("initialReason", "Arrived");
			it.PutExtras (bundle);

			StartActivityForResult (it, 9);
		}

		private void ControlButtonPressed_StartedTravel()
		{
			// These run before the mileage form opens, so they take effect even if that form is
			// later cancelled.
			ExtraTravelEventsManager.ClearBreakIfPresent ();
			CurrentJobManager.ClearCurrentJobComplete ();

			Intent it = new Intent ();
			it.SetClass (this, typeof(MileageActivity));

			Bundle bundle = new Bundle ();
			bundle.PutBoolean ("showReason", false);
			// "Started Travelling" skips MileageActivity's same-mileage confirmation.
			bundle.PutString ("initialReason", "Started Travelling");
			it.PutExtras (bundle);

			StartActivityForResult (it, 8);
		}

		private void SizeImage()
		{
			Android.Graphics.BitmapFactory.Options nOptions = new Android.Graphics.BitmapFactory.Options ();
			// Reads only the image size without decoding pixels; ImageSupport sizes the ImageView
			// from these bounds.
			nOptions.InJustDecodeBounds = true;
			Android.Graphics.BitmapFactory.DecodeResource (Resources, Resource.Drawable.home, nOptions);

			if (Resources.Configuration.Orientation == Android.Content.Res.Orientation.Portrait) {
				ImageSupport.DisplayImagePortrait (nOptions, ContextCompat.GetDrawable(this, Resource.Drawable.home), 
					FindViewById<ImageView> (Resource.Id.a_travelHome_iv_house), 2, 2, this);
			} else {
				ImageSupport.DisplayImageLandscape (nOptions, ContextCompat.GetDrawable(this, Resource.Drawable.home), 
					FindViewById<ImageView> (Resource.Id.a_travelHome_iv_house), 0.5f, 0.5f, 2, 2, this);
			}
		}

		//requestcode 8/9
		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			// Request code 0 is the home-address form, 8 the start-of-travel mileage form and 9
			// the arrival mileage form.
			base.OnActivityResult (requestCode, resultCode, data);

			// Any result other than OK, including a cancelled mileage form, leaves the state
			// unchanged.
			if (resultCode == Android.App.Result.Ok) {
				// Read for every request code but used only by 8 and 9.
				int mileage = data.GetIntExtra ("mileage", 0);
				string vehicle = data.GetStringExtra ("vehicle");

				//write home address to phone
				if (requestCode == 0) {
					string pc = data.GetStringExtra ("postcode");

					// -1 means no house number, so only the postcode is stored.
					int hn = data.GetIntExtra ("houseno", -1);
					if (hn != -1) {
						pc += "," + hn.ToString ();
					}

					SysDirManager.SaveSysdirValue ("Home.Address.SatNav", pc);
					RunSatNav (pc);
					return;
				}

				if (requestCode == 8) {
					// The start time saved below is what SetControlButtonFromSysDir compares with
					// today on later openings.
					TimesheetsManager.AppendNew (new TimesheetEvent (ETimesheetEvent.StartHomeTravel, TConverting.GetCurrentDT (), "Travel Home Started"), 5916);
					new TravelEventThreadArgs {EventType = TravelEventThreadType.StartedTravelling, Mileage = mileage, Vehicle = vehicle}.Go ();

					m_state = TravelHomeState.travelling;
					SetControlButtonText ();

					TravelHomeManager.SaveStartedTravellingDTToSysDir (TConverting.GetCurrentDT ());
					TravelHomeManager.SaveStateToSysDir (m_state);

					EventsArchiveManager.AddItem (EventsArchiveEventType.PauseTimer, "Leave for home");
					return;
				}

				if (requestCode == 9) {
					// Arrived is the last step before closing; the Close button then returns the
					// state to closed.
					TimesheetsManager.AppendNew (new TimesheetEvent (ETimesheetEvent.EndHomeTravel, TConverting.GetCurrentDT (), "Travel Home Arrived"), 5917);
					new TravelEventThreadArgs {EventType = TravelEventThreadType.Arrived, Mileage = mileage, Vehicle = vehicle}.Go ();
					m_state = TravelHomeState.arrived;

					SetControlButtonText ();
					TravelHomeManager.SaveStateToSysDir (m_state);

					EventsArchiveManager.AddItem (EventsArchiveEventType.PauseTimer, "Arrive at home");
					return;
				}
			}
		}
			
		/// <summary>
		/// Carries one travel event's details; Go calls the matching send method directly, and any
		/// type other than StartedTravelling sends the arrived message.
		/// </summary>
		public class TravelEventThreadArgs
		{
			public TravelEventThreadType EventType;
			public int Mileage;
			public string Vehicle;

			public void Go()
			{
				if (EventType == TravelEventThreadType.StartedTravelling) {
					SendStartedTravellingMessage ();
				} else {
					SendArrivedHomeMessage ();
				}
			}

			private void SendStartedTravellingMessage()
			{
				// Builds the travel message with the current time, vehicle, mileage and current
				// GPS position, then sends it as a Connect document.
				BaseHttpFuncs.SendConnectDocument (TravelEvent.CreateMessage ("Starting End of Day", 0, TConverting.GetCurrentDT (), Vehicle, Mileage, GPSManager.GetCurrentGPSLocation (300, true), ""),
					"Travel Home - Started Travelling", SendPortMode.Normal);
			}

			private void SendArrivedHomeMessage()
			{
				BaseHttpFuncs.SendConnectDocument (TravelEvent.CreateMessage ("Finished Day", 0, TConverting.GetCurrentDT (), Vehicle, Mileage, GPSManager.GetCurrentGPSLocation (30, true), ""),
					"Travel Home - Arrived", SendPortMode.Normal);
			}
		}
	}
}
