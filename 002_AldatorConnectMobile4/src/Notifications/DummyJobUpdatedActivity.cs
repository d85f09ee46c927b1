/*
 * Activity that, once created, clears the stored job-updated messages through
 * JobUpdatedNotification and finishes straight away, writing any exception from those steps to the
 * error log.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;

namespace Aldator.ConnectMobile4.Notifications
{
	[Activity(Label = "DummyActivity")]
	public class DummyJobUpdatedActivity : BaseActivity
	{
		protected override void OnCreate(Bundle bundle)
		{
			try
			{
				base.OnCreate(bundle);

				JobUpdatedNotification.ClearJobUpdatedMessages();

				Finish();
			}
			catch (Exception ex)
			{
				Common.Log.WriteErrorLog(ex);
			}
		}
	}
}
