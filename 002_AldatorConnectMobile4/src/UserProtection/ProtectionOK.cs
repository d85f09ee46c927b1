/*
 * Shows a full-screen "are you OK" prompt when a protection alarm fires: it displays a
 * notification, plays an alert sound and waits for a double tap on a large button. A confirmation
 * stops the sound, sends StopAlert, schedules the next alarm one interval ahead and syncs with the
 * server. Meanwhile WaitForAlertInterval polls on its own thread until the manager's NextAlertWait
 * and then calls DisplayAlertWaitWarning, which turns the button red. OnDestroy sets the poller's
 * Abort flag so it stops at its next check.
 */
using System;
using Aldator.Common;

namespace Aldator.ConnectMobile4.UserProtection
{
	using System.Threading;
	using Android.App;
	using Android.Content;
	using Android.Content.PM;
	using Android.Graphics;
	using Android.OS;
	using Android.Views;
	using Android.Widget;
	using Support;
	using Aldator.Common.DataStorage;
	using Aldator.Connect.Common.UserProtection;
	using Aldator.Connect.Common.UserProtection.Messages;
	using Notifications;
	using Aldator.Connect.Common.ServerCommunication;

	[Activity(Label = "Are you OK?")]
	public class ProtectionOK : BaseActivity
	{
		private Button m_okButton;
		private TextView m_textView;
		/// <summary>
		/// Static so that an instance recreated after rotation, which skips PlayAlert, can still
		/// stop the sound the earlier instance started.
		/// </summary>
		private static SoundSupport m_soundSupport;
		WaitForAlertInterval m_alertWaitInterval;
		/// <summary>
		/// Starts at the DateTime default, so the first tap always counts as a single tap.
		/// </summary>
		DateTime m_dtLastOKClick;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.ProtectionOK);

			m_okButton = FindViewById<Button>(Resource.Id.ProtectionOK_okButton);
			m_okButton.Click += m_okButton_Click;
			m_textView = FindViewById<TextView>(Resource.Id.ProtectionOK_textView);

			new Pause(100, ResizeOKButton, this).PauseOnAnotherThread();
		
			// Runs only on first creation, because a rotation recreates the activity and would
			// otherwise repeat the notification and sound. The wait check below runs on every
			// creation and starts a fresh poller.
			if (!WasRotated)
			{
				UserProtectionNotification.DisplayNotification();
				PlayAlert();
			}

			SetUpIntervalWarning();
		}
	
		private void SetUpIntervalWarning()
		{
			DateTime dtAlertWait = TUserProtectionManager.NextAlertWait;

			// Example: if NextAlertWait was 10:15 and the screen opens at 10:20, the warning shows
			// at once and no thread is started.
			if (dtAlertWait <= TConverting.GetCurrentDT()) // Alert not confirmed after end of wait period. Alert immediately
				DisplayAlertWaitWarning();
			else // Wait for time between now and alert wait period to finish
			{
				m_alertWaitInterval = new WaitForAlertInterval(this, dtAlertWait);
				new Thread(m_alertWaitInterval.RunAlertWait).Start();
			}
		}

		// Call back from another thread
		public void DisplayAlertWaitWarning()
		{
			ActivitySupport.RunOnActivityThread(
			this,
			() => {
				if (!IsFinishing)
				{
					m_okButton.SetBackgroundColor(Color.Red);
					int minutes = (int)TUserProtectionManager.TSettings.GetWaitPeriod().TotalMinutes;
					m_textView.Text = "You have not confirmed you are OK after " + minutes + " minutes. Please do so as soon as possible";
					m_textView.SetTextSize(Android.Util.ComplexUnitType.Sp, 20);
				}
				// Cleared even when finishing, so OnDestroy does not try to abort a poller that
				// has already ended.
				m_alertWaitInterval = null;
			});
		}

        private void PlayAlert()
        {
			m_soundSupport = new SoundSupport(this, SoundFileType.External);
			m_soundSupport.PlayFile("alert.mp3");
		}
		
		void m_okButton_Click(object sender, EventArgs e)
		{
			DateTime dtNow = TConverting.GetCurrentDT();
			TimeSpan tsDifference = dtNow - m_dtLastOKClick;

			// Two taps no more than half a second apart confirm, for example taps at 0.0 s and 0.4
			// s. Taps 0.8 s apart only show the hint, and the second tap then starts a new pair.
			if (tsDifference.TotalSeconds <= 0.5)
			{
				Log.WriteLog("User protection ProtectionOK button confirmed", ELogType.USERINTERACTION);

				StopPlayer();
				
				// Send user protection end call
				TUserProtectionManager.SendUserProtectionMessage(EUserProtectionMessageType.StopAlert);

				// Set following alert
				TimeSpan tsInterval = TUserProtectionManager.TSettings.GetInterval();
				DateTime dtNextAlert = TConverting.GetCurrentDT().Add(tsInterval);

				// The old alarm is cancelled before the new one is set one interval from now.
				UserProtectionReceiver.CancelProtectionAlert(this);
				UserProtectionReceiver.SetProtectionAlertForGivenTime(this, dtNextAlert);

				UserProtectionNotification.RemoveNotification();

				// Send message to the server immediately
				BaseHttpFuncs.SynchronizeWithServer();

				Finish();
			}
			else
			{
				Toast.MakeText(this, "Double click to confirm you are OK", ToastLength.Short).Show();
			}

			// Updated on every tap, whether or not it confirmed.
			m_dtLastOKClick = dtNow;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (m_alertWaitInterval != null)
			{
				m_alertWaitInterval.Abort = true;
				m_alertWaitInterval = null;
			}
		}

		private void StopPlayer()
		{
            try
            {
				if (m_soundSupport != null)
				{
					m_soundSupport.StopPlayer();
					m_soundSupport = null;
				}
			}
			catch (Exception ex)
			{
				Log.WriteLog("A problem occurred stopping the user protection alert sound", ELogType.APPLICATION_ERROR);
				Log.WriteErrorLog(ex);
			}
		}

		private void ResizeOKButton()
		{
			SizePixels sp = ViewSupport.GetScreenSizePixels(this);

			ScreenOrientation so = ViewSupport.GetOrientation(this);
			
			int textHeight;
					
			if (so == ScreenOrientation.Landscape || so == ScreenOrientation.ReverseLandscape)
				textHeight = sp.Height / 4;
			else
				textHeight = sp.Height / 2;

			// Each side gets 5% of the screen width as padding. On a 1080 x 1920 portrait screen
			// this gives 54 px of padding and a button 960 px tall (half the height); in landscape
			// the button gets a quarter of the height.
			int textWidth = (int)(sp.Width * 0.05);

			m_okButton.SetPadding(textWidth, 0, textWidth, 0);
			
			m_okButton.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, textHeight);
			
			m_okButton.SetBackgroundColor(Color.Green);
		}

		// We don't want this Ok screen closed before it has been confirmed.
		public override void OnBackPressed()
        {
			// base.OnBackPressed is not called, so back only shows this hint.
			Toast.MakeText(this, "You must confirm that you are OK", ToastLength.Short).Show();
        }
    }

	/// <summary>
	/// Polls on a background thread until the given time, capped at one hour after RunAlertWait
	/// starts, then calls the activity back once.
	/// </summary>
	public class WaitForAlertInterval
	{
		private ProtectionOK m_parentActivity;
		private DateTime m_interval;
		private bool m_abort;
		public bool Abort { get => m_abort; set => m_abort = value; }

		public WaitForAlertInterval(ProtectionOK okActivity, DateTime interval)
		{
			m_parentActivity = okActivity;
			m_interval = interval;
		}

		public void RunAlertWait()
		{
			DateTime dtMaxPeriod = TConverting.GetCurrentDT().AddHours(1); // Only allow 1 hr

			while (true)
			{
				// Checks every 30 seconds, so the warning can appear up to 30 s after the
				// deadline. An abort also takes effect only at the next wake-up.
				Thread.Sleep(30000);
				
				if (Abort)
					break;

				// Example: if m_interval is two hours away, the one-hour cap triggers the warning
				// at the first check at or after one hour.
				if (TConverting.GetCurrentDT() >= dtMaxPeriod || TConverting.GetCurrentDT() >= m_interval)
				{
					m_parentActivity.DisplayAlertWaitWarning();
					break;
				}
			}
		}
	}
}
