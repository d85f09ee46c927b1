/*
 * Shows a lock screen with the company logo that closes only after a double tap on the unlock
 * image or a double press of Back. Two taps count as a double when they are at most two seconds
 * apart. A hint toast appears once per control for each activity instance. If the activity was
 * started for a loaded job and the job data cache has since been reset, it closes at once without
 * showing anything.
 */
using System;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;
using Android.Graphics;
using Android.Views;
using Java.Lang;
using Aldator.Common.DataStorage;
using Aldator.ConnectMobile4.Support;
using Aldator.Common;

namespace Aldator.ConnectMobile4.JobActivities
{
	/// <summary>
	/// Our dialog that gets shown when we lock the screen
	/// </summary>
	[Activity(Label = "LockScreen")]
	public class LockScreen : BaseActivity
	{
		/// <summary>
		/// These click times start at DateTime's default value, so the first tap is always far
		/// outside the two-second window.
		/// </summary>
		DateTime m_dtUnlockClick;
		DateTime m_dtBackPressedClick;
		int m_maxNoSecondsBetweenClicks = 2;
		bool m_unlockClickToastShowed;
		bool m_backPressedToastShowed;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.LockScreen);

			// The reset check applies only when the caller marked job data as loaded.
			if (Intent.GetBooleanExtra("isjobloaded", false))
			{
				IsJobDataLoaded = true;

				if (AppStorage.GetAppStorageInstance().JobDataReset)
				{
					Log.WriteLog("Exiting activity [" + ComponentName.ClassName + "] as cache has been reset and job data is not present", ELogType.Warning);
					// Finishing here skips the logo and the unlock handler.
					Finish();
					return;
				}
			}

			DisplayCompanyLogo();

			ImageView unlockButton = FindViewById<ImageView>(Resource.Id.unlockImageView);
			unlockButton.Click += unlockButton_Click;
		}

		void unlockButton_Click(object sender, EventArgs e)
		{
			DateTime btnClick = TConverting.GetCurrentDT();
			// For example, taps at 10.0 s and 11.5 s are 1.5 s apart, which is within 2, so the
			// screen closes. Taps 3 s apart only record the new time.
			if ((btnClick - m_dtUnlockClick).TotalSeconds <= m_maxNoSecondsBetweenClicks)
			{
				Finish();
			}
			else if (m_unlockClickToastShowed == false)
			{
				Toast.MakeText(this, "Double click to unlock screen", ToastLength.Short).Show();
				m_unlockClickToastShowed = true;
			}

			// The time is stored on every tap, so each tap can pair with the one that follows it.
			m_dtUnlockClick = btnClick;
		}

		public override void OnBackPressed()
		{
			DateTime btnClick = TConverting.GetCurrentDT();
			// The same two-second rule applies to Back. Only a qualifying second press reaches the
			// base handler.
			if ((btnClick - m_dtBackPressedClick).TotalSeconds <= m_maxNoSecondsBetweenClicks)
			{
				base.OnBackPressed();
			}
			else if (m_backPressedToastShowed == false)
			{
				Toast.MakeText(this, "Double click to unlock screen", ToastLength.Short).Show();
				m_backPressedToastShowed = true;
			}

			m_dtBackPressedClick = btnClick;
		}

		/// <summary>
		/// Load and display the company logo on the job overview, if we have one
		/// </summary>
		void DisplayCompanyLogo()
		{
			if (IsFinishing == false)
			{
				var logoSupport = new LogoSupport(this.GetOrientation(), WindowManager.DefaultDisplay, this, Resource.Drawable.CompanyLogo);

				var companyLogoImageView = FindViewById<ImageView>(Resource.Id.companyLogoImageView);
				logoSupport.ShowLogo(companyLogoImageView);
			}
		}
	}
}
