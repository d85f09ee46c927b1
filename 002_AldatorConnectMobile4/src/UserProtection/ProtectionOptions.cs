/*
 * Lets the user switch protection mode by leaving home, arriving on site, leaving site or arriving
 * home, and, while protected, confirm they are OK or force an alarm. Each mode change or OK
 * cancels the pending alarm, sets a new one one interval ahead when protected, syncs with the
 * server and calls RefreshMode. RefreshMode updates the status text and, through a deferred
 * AddButtons, rebuilds the PanelLayout of buttons, whose panel set depends on the mode.
 * AfterPanelsSetUp saves the layout's panels-per-row count per orientation so the next build can
 * reuse it.
 */
namespace Aldator.ConnectMobile4.UserProtection
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using Android.App;
	using Android.Content;
	using Android.Content.PM;
	using Android.Graphics;
	using Android.OS;
	using Android.Preferences;
	using Android.Widget;
	using Aldator.Common;
	using StartUpCloseRoutines;
	using Support;
	using Aldator.Connect.Common.ServerCommunication;
	using Aldator.Connect.Common.UserProtection;
	using static Connect.Common.TSetupBase;
	using static Connect.Common.UserProtection.TUserProtectionManager;
	
	[Activity(Label = "Protection")]
	public class ProtectionOptions : BaseActivity, IRunAfterPanelsSetUp
	{
		private TextView m_protectionMode;
		/// <summary>
		/// Read from the intent extra that LoggingIn sets. When true, backing out of this screen
		/// opens StartScreen.
		/// </summary>
		private bool m_openStartScreenOnClose;
		/// <summary>
		/// Fixed at creation. It decides which saved panels-per-row preference is read and written.
		/// </summary>
		private bool m_isLandscape;
		private RelativeLayout m_relativeLayout;
		private RelativeLayout m_buttonsRelativeLayout;
		private LinearLayout m_headerLLayout;
		private PanelLayout m_pLayout;
		
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
           
			SetContentView(Resource.Layout.ProtectionOptions);

			m_openStartScreenOnClose = Intent.GetBooleanExtra("showstartscreenonclose", false);

			AssignEventHandlers();
			
			m_relativeLayout = FindViewById<RelativeLayout>(Resource.Id.ProtectionOptions_relativeLayout);
			m_buttonsRelativeLayout = FindViewById<RelativeLayout>(Resource.Id.ProtectionOptions_buttonsRelativeLayout);
			m_headerLLayout = FindViewById<LinearLayout>(Resource.Id.ProtectionOptions_DisplayTime_LinearLayout);

			ScreenOrientation so = ViewSupport.GetOrientation(this);

			m_isLandscape = 
				(so == ScreenOrientation.Landscape
				|| so == ScreenOrientation.ReverseLandscape);
		}

		private void RefreshMode()
		{
			ScreenOrientation so = ViewSupport.GetOrientation(this);
			bool isLandscape = so == ScreenOrientation.Landscape || so == ScreenOrientation.ReverseLandscape;

			// Sets the status text from the manager's Mode; in landscape the next-alert time goes
			// on its own line. A mode outside these three cases leaves the text unchanged.
			switch (Mode)
			{
				case EProtectionMode.Unprotected:
					m_protectionMode.Text = "Unprotected";
					m_protectionMode.SetTextColor(Color.Red);
					break;

				case EProtectionMode.ProtectedOnTravel:
					m_protectionMode.Text = "Protected (Travel), " + (isLandscape ? System.Environment.NewLine : "") + GetNextProtectionDTString();
					m_protectionMode.SetTextColor(Color.Green);
					break;

				case EProtectionMode.ProtectedWorking:
					m_protectionMode.Text = "Protected (Work), " + (isLandscape ? System.Environment.NewLine : "") + GetNextProtectionDTString();
					m_protectionMode.SetTextColor(Color.Green);
					break;
			}

			// The buttons are rebuilt after every refresh because GetPanels adds the OK and Force
			// panels only while protected.
			new Pause(100, AddButtons, this).PauseOnAnotherThread();
		}

		private string GetNextProtectionDTString()
		{
			StringBuilder sbDT = new StringBuilder();

			sbDT.Append("next alert at ");
			// Uses 24-hour time with hours and minutes only; for example 14:05 gives "next alert
			// at 14:05".
			sbDT.Append(NextAlert.ToString("HH:mm"));

			return sbDT.ToString();
		}

		private void AddButtons()
		{
			// A value of -1 means nothing is saved for this orientation, and the PanelLayout then
			// keeps its own row count.
			int currentNoPanelsRow = -1;
			
			var prefs = PreferenceManager.GetDefaultSharedPreferences(this);

			if (m_isLandscape)
				currentNoPanelsRow = prefs.GetInt("protection.landscape.nopanels", -1);
			else
				currentNoPanelsRow = prefs.GetInt("protection.portrait.nopanels", -1);

			// Any previous layout is disposed before a new one is built, because RefreshMode runs
			// on every resume and after every action.
			if (m_pLayout != null)
			{
				m_pLayout.Dispose();
				m_pLayout = null;

				GC.Collect();
				GC.WaitForPendingFinalizers();
			}

			// This activity is passed as the IRunAfterPanelsSetUp implementation, whose
			// AfterPanelsSetUp stores the resulting row count.
			m_pLayout = new PanelLayout(this, m_relativeLayout, m_buttonsRelativeLayout, m_headerLLayout.Height - 30, true, this, "protection");

			m_pLayout.Panels = GetPanels();

			if (currentNoPanelsRow != -1)
				m_pLayout.NoPanelsRow = currentNoPanelsRow;

			m_pLayout.Go();
		}

		protected override void OnDestroy()
		{
			// Errors from base.OnDestroy or from disposing the layout are logged rather than
			// rethrown.
			try
			{
				base.OnDestroy();

				if (m_pLayout != null)
				{
					m_pLayout.Dispose();
					m_pLayout = null;

					GC.Collect();
					GC.WaitForPendingFinalizers();
				}
			}
			catch (Exception ex)
			{
				Log.WriteLog("An error occurred in OnDestroy in the ProtectionOptions.", ELogType.ERROR);
				Log.WriteErrorLog(ex);
			}
		}

		private List<StartPanel> GetPanels()
		{
			List<StartPanel> lstPanels = new List<StartPanel>();

			// These four travel panels are always present, giving four panels when unprotected and
			// six when protected.
			lstPanels.Add(new StartPanel("Leave Home", Resource.Drawable.start_page_button_protection_leave_home, leaveHome_Click, "leavehome"));
			lstPanels.Add(new StartPanel("Arrive on Site", Resource.Drawable.start_page_button_protection_arrive_site, arriveSite_Click, "arrivesite"));
			lstPanels.Add(new StartPanel("Leave Site", Resource.Drawable.start_page_button_protection_leave_site, leaveSite_Click, "leavesite"));
			lstPanels.Add(new StartPanel("Arrive Home", Resource.Drawable.start_page_button_protection_arrive_home, arriveHome_Click, "arrivehome"));

			if (Mode != EProtectionMode.Unprotected)
			{
				lstPanels.Add(new StartPanel("I'm OK", Resource.Drawable.ic_action_tick, OK_Click, "ok"));
				lstPanels.Add(new StartPanel("Force", Resource.Drawable.ic_action_alarm, force_Click, "force"));
			}

			return lstPanels;
		}

		private void AssignEventHandlers()
		{
			// Must run before the first RefreshMode, called from OnResume, which writes to
			// m_protectionMode.
			m_protectionMode = FindViewById<TextView>(Resource.Id.ProtectionOptions_textView);
		}

		private void leaveHome_Click(object sender, EventArgs e)
		{
			// Leaving home and leaving site both mean travelling; arriving on site means working,
			// and arriving home ends protection.
			ChangeMode(EProtectionMode.ProtectedOnTravel);
		}

		private void arriveSite_Click(object sender, EventArgs e)
		{
			ChangeMode(EProtectionMode.ProtectedWorking);
		}

		private void arriveHome_Click(object sender, EventArgs e)
		{
			ChangeMode(EProtectionMode.Unprotected);
		}

		private void leaveSite_Click(object sender, EventArgs e)
		{
			ChangeMode(EProtectionMode.ProtectedOnTravel);
		}

		private void OK_Click(object sender, EventArgs e)
		{
			SendImOK();
		}

		private void force_Click(object sender, EventArgs e)
		{
			Force();
		}

		/// <summary>
		/// Forces the user protection alert, regardless of whether OK time has been set
		/// </summary>
		private void Force()
		{
			if (Mode != EProtectionMode.Unprotected)
			{
				// Sets the alarm three seconds ahead so the receiver fires and opens ProtectionOK.
				// It uses the same pending intent as every other alarm call.
				UserProtectionReceiver.SetProtectionAlertForGivenTime(this, TConverting.GetCurrentDT().AddSeconds(3));
			}
		}

		protected override void OnResume()
		{
			base.OnResume();

			RefreshMode();
		}

		private void ChangeMode(EProtectionMode aNewMode)
		{
			// The mode is changed and the old alarm cancelled first; an Unprotected mode is left
			// with no alarm set.
			TUserProtectionManager.ChangeMode(aNewMode);

			UserProtectionReceiver.CancelProtectionAlert(this);

			if (aNewMode != EProtectionMode.Unprotected)
			{
				TimeSpan tsInterval = TUserProtectionManager.TSettings.GetInterval();
				// Example: with a 30-minute interval, arriving on site at 09:00 sets the next
				// alarm for 09:30.
				DateTime dtFromStartOfProtected = TConverting.GetCurrentDT().Add(tsInterval);

				UserProtectionReceiver.CancelProtectionAlert(this);
				UserProtectionReceiver.SetProtectionAlertForGivenTime(this, dtFromStartOfProtected);
			}

			// Send message to the server immediately
			BaseHttpFuncs.SynchronizeWithServer();

			// Refreshes the text and rebuilds the buttons, adding or removing OK and Force to suit
			// the new mode.
			RefreshMode();
		}

		/// <summary>
		/// Follows the same steps as confirming on ProtectionOK, without the sound or notification:
		/// send StopAlert, set the next alarm one interval from now, then sync.
		/// </summary>
		private void SendImOK()
		{
			// Send user protection end call
			TUserProtectionManager.SendUserProtectionMessage(Connect.Common.UserProtection.Messages.EUserProtectionMessageType.StopAlert);

			// Set following alert
			TimeSpan tsIntervalBetweenAlerts = TUserProtectionManager.TSettings.GetInterval();
			DateTime dtFromOK = TConverting.GetCurrentDT().Add(tsIntervalBetweenAlerts);

			UserProtectionReceiver.CancelProtectionAlert(this);
			UserProtectionReceiver.SetProtectionAlertForGivenTime(this, dtFromOK);

			// Send message to the server immediately
			BaseHttpFuncs.SynchronizeWithServer();

			RefreshMode();
		}

		public override void OnBackPressed()
		{
			// The base call finishes this activity first; the start screen, if required, is then
			// started with ClearTop.
			base.OnBackPressed();
			
			OpenStartScreenIfRequired();
		}

		private void OpenStartScreenIfRequired()
		{
			if (m_openStartScreenOnClose)
			{
				var startScreen = new Intent();
				startScreen.SetFlags(ActivityFlags.ClearTop);
				startScreen.SetClass(this, typeof(StartScreen));
				StartActivity(startScreen);
			}
		}

		#region IRunAfterPanelsSetUp
		/// <summary>
		/// Saves the row count the layout ended up with under the key for the current orientation,
		/// which AddButtons reads on the next build.
		/// </summary>
		public void AfterPanelsSetUp()
		{
			var prefs = PreferenceManager.GetDefaultSharedPreferences(this);
			var prefEditor = prefs.Edit();

			if (m_isLandscape)
				prefEditor.PutInt("protection.landscape.nopanels", m_pLayout.NoPanelsRow);
			else
				prefEditor.PutInt("protection.portrait.nopanels", m_pLayout.NoPanelsRow);

			prefEditor.Commit();
		}
		#endregion

	}
}
