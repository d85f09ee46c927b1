/*
 * Receives the protection alarm, and provides static helpers to schedule, cancel and restore it.
 * Both helpers build the same PendingIntent (this receiver class, request code 0), so Cancel
 * matches what Set scheduled and a new Set replaces the old alarm. When the alarm fires, OnReceive
 * takes a wake lock, vibrates and opens ProtectionOK.
 */
using System;
using Android.OS;
using Android.Support.V4.App;
using Aldator.ConnectMobile4.Support;

namespace Aldator.ConnectMobile4.UserProtection
{
	using Android.App;
	using Android.Content;
	using Android.Media;
	using Aldator.Common;
	using Aldator.Common.DataStorage;
	using Aldator.Connect.Common.UserProtection;
	
	/// <summary>
	/// Receives the OnReceive services for the user protection alerts (and vibrate).
	/// </summary>
	[BroadcastReceiver]
	public class UserProtectionReceiver : BroadcastReceiver
	{
		public override void OnReceive(Context context, Intent intent)
		{
			try
			{
				PowerManager pm = (PowerManager)context.GetSystemService(Context.PowerService);
				// Held only while the vibration starts and the OK activity is launched, and
				// released in finally even if either of those fails.
				PowerManager.WakeLock wl = pm.NewWakeLock(WakeLockFlags.Full, "ConnectFullWakeLock");

				try
				{
					wl.Acquire();

					Vibrator vibrator = (Vibrator)context.GetSystemService(Context.VibratorService);

					// Alternating off and on durations in milliseconds; the -1 plays the pattern
					// once without repeating.
					long[] pattern = { 0, 100, 10, 500, 10, 100, 0, 500, 10, 100, 10, 500 };
					vibrator.Vibrate(pattern, -1);

					var okActivity = new Intent();
					// NewTask is needed to start an activity from a receiver's context.
					okActivity.AddFlags(ActivityFlags.NewTask);
					okActivity.SetClass(context, typeof(ProtectionOK));
					context.StartActivity(okActivity);
				}
				finally
				{
					// release the lock
					wl.Release();
				}
			}
			catch (Exception ex)
			{
				Log.WriteLog("A problem occurred processing OnReceive in UserProtectionReceiver", ELogType.APPLICATION_ERROR);
				Log.WriteErrorLog(ex);
			}
		}

		public static void SetProtectionAlertForGivenTime(Context context, DateTime dt)
		{
			Intent intent = new Intent(context, typeof(UserProtectionReceiver));
			PendingIntent pendingIntent = PendingIntent.GetBroadcast(context, 0, intent, 0);
			AlarmManager alarmManager = (AlarmManager)context.GetSystemService(Context.AlarmService);

			// The wall-clock target becomes an offset added to ElapsedRealtime. For example, a
			// target 30 minutes ahead fires 1,800,000 ms from now on the elapsed clock and wakes
			// the device; a target in the past gives a negative offset.
			var milliSeconds = (int)(dt - TConverting.GetCurrentDT()).TotalMilliseconds;

			alarmManager.Set(AlarmType.ElapsedRealtimeWakeup, SystemClock.ElapsedRealtime() + milliSeconds, pendingIntent);
		}

		public static void CancelProtectionAlert(Context context)
		{
			Intent intent = new Intent(context, typeof(UserProtectionReceiver));
			PendingIntent pendingIntent = PendingIntent.GetBroadcast(context, 0, intent, 0);
			AlarmManager alarmManager = (AlarmManager)context.GetSystemService(Context.AlarmService);

			alarmManager.Cancel(pendingIntent);
		}

		/// <summary>
		/// Check if the user protection alart has been dismissed - for cases where the device has been turned off
		/// </summary>
		public static void CheckProtectionOnStart()
		{
			if (TUserProtectionManager.TSettings.IsEnabled && TUserProtectionManager.Mode != EProtectionMode.Unprotected)
			{
				DateTime dtNextAlert = TUserProtectionManager.NextAlert;

				// An overdue or nearly due NextAlert is moved to 10 s from now and saved. For
				// example, if it was 09:00 and it is now 09:30, the alarm is set for 09:30:10.
				if (dtNextAlert < TConverting.GetCurrentDT().AddSeconds(10))
				{
					dtNextAlert = TConverting.GetCurrentDT().AddSeconds(10);
					TUserProtectionManager.NextAlert = dtNextAlert;
				}

				// No context is passed in to this static method, so the app's current context is
				// used.
				Context context = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;

				CancelProtectionAlert(context);
				SetProtectionAlertForGivenTime(context, dtNextAlert);
			}
		}	
	}
}
