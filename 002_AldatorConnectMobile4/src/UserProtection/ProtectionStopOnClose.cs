/*
 * Asks the user to confirm stopping protection and returns the answer to the activity that started
 * it. OK sends a stop message with reason StoppedOnClose, cancels the pending alarm, sets the mode
 * to Unprotected and returns Result.Ok. Cancel returns Result.Canceled and changes nothing.
 */
using System;
using Aldator.Common;
using Aldator.ConnectMobile4.Support;

namespace Aldator.ConnectMobile4.UserProtection
{
	using Android.App;
	using Android.Content;
	using Android.Content.PM;
	using Android.Graphics;
	using Android.OS;
	using Android.Widget;
	using Connect.Common.UserProtection;

	[Activity(Label = "Stop Protection")]
	public class ProtectionStopOnClose : BaseActivity
	{
		private Button m_okButton, m_cancelButton;
	
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.ProtectionStopOnClose);

			m_okButton = FindViewById<Button>(Resource.Id.ProtectionStopOnClose_okButton);
			m_okButton.Click += m_okButton_Click;
			m_cancelButton = FindViewById<Button>(Resource.Id.ProtectionStopOnClose_cancelButton);
			m_cancelButton.Click += m_cancelButton_Click;

			new Pause(100, ResizeOKButton, this).PauseOnAnotherThread();
		}

		void m_cancelButton_Click(object sender, EventArgs e)
		{
			Log.WriteLog("User protection ProtectionStopOnClose Cancel clicked", ELogType.USERINTERACTION);

			Intent returnIntent = new Intent();
			// An empty intent is still passed, so the caller receives the Canceled result code.
			SetResult(Result.Canceled, returnIntent);
			Finish();
		}
		
		void m_okButton_Click(object sender, EventArgs e)
		{
		
			Log.WriteLog("User protection ProtectionStopOnClose OK clicked", ELogType.USERINTERACTION);
			
			SendCloseMessage();

			UserProtectionReceiver.CancelProtectionAlert(this);

			// The mode is set directly, so unlike ProtectionOptions.ChangeMode, no new alarm is
			// scheduled.
			TUserProtectionManager.Mode = EProtectionMode.Unprotected;

			Intent returnIntent = new Intent();
			SetResult(Result.Ok, returnIntent);
			Finish();
		}

		private void ResizeOKButton()
		{
			SizePixels sp = ViewSupport.GetScreenSizePixels(this);

			ScreenOrientation so = ViewSupport.GetOrientation(this);
			
			int textHeight;
			
			// In landscape the OK button gets a fifth of the screen height and 25 dip text. In
			// portrait it gets a third, for example 640 px on a screen 1920 px tall.
			if (so == ScreenOrientation.Landscape || so == ScreenOrientation.ReverseLandscape)
			{
				textHeight = sp.Height / 5;
				m_okButton.SetTextSize(Android.Util.ComplexUnitType.Dip, 25);
			}
			else
				textHeight = sp.Height / 3;
						
			m_okButton.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, textHeight);
			
			m_okButton.SetBackgroundColor(Color.Green);
			m_cancelButton.SetBackgroundColor(Color.Red);
		}

		private void SendCloseMessage()
		{
			TUserProtectionManager.SendUserProtectionStopMessage(EStopProtectionReason.StoppedOnClose);
		}
	}
}
