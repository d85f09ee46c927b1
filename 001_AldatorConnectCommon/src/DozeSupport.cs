/*
 * Reports and watches Android Doze state for the app. GetWhiteListStatus maps the package's
 * battery-optimization exemption to a DozeWhitelistStatus. SetupDozeStateReceiver registers a
 * single DozeStateReceiver, which logs each entry into and exit from device idle mode.
 */
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Aldator.Common;

namespace Aldator.Connect.Common
{
	public static class DozeSupport
	{
		/// <summary>
		/// Asks the system PowerManager whether this package is exempt from battery optimizations;
		/// GetWhiteListStatus calls it only on Android M or later.
		/// </summary>
		public static bool IsAppOnDozeWhitelist( )
		{
			bool isWhiteListing = false;

			var powerManager = (PowerManager)Android.App.Application.Context.GetSystemService(Context.PowerService);
			isWhiteListing = powerManager.IsIgnoringBatteryOptimizations(Android.App.Application.Context.PackageName);

			return isWhiteListing;
		}

		/// <summary>
		/// Non-null after the first registration, so later calls to SetupDozeStateReceiver register
		/// nothing more.
		/// </summary>
		private static DozeStateReceiver m_dozeStateReceiver = null;

		public static void SetupDozeStateReceiver( )
		{
			if ((int) Build.VERSION.SdkInt >= (int) BuildVersionCodes.Lollipop &&  m_dozeStateReceiver == null )
			{
				m_dozeStateReceiver = new DozeStateReceiver();
				IntentFilter filter = new IntentFilter(PowerManager.ActionDeviceIdleModeChanged);
				Android.App.Application.Context.RegisterReceiver(m_dozeStateReceiver, filter);
			}
		}

		public static DozeWhitelistStatus GetWhiteListStatus()
		{
			var release = Build.VERSION.SdkInt.ToString();

			try
			{
				if ((int)Build.VERSION.SdkInt < (int)BuildVersionCodes.M)
				{
					return DozeWhitelistStatus.notapplicable;
				}

				return IsAppOnDozeWhitelist() ? DozeWhitelistStatus.onwhitelist : DozeWhitelistStatus.notonwhitelist;
			}
			catch (System.Exception e)
			{
				// Any failure yields notapplicable after the OS version and the error are logged.
				if (release != null)
				{
					Log.WriteLog("OS Version : [" + release + "]", ELogType.SpecialLog);
				}

				Log.WriteErrorLog(e);

				return DozeWhitelistStatus.notapplicable;
			}
		}
	}

	public class DozeStateReceiver : BroadcastReceiver
	{
		/// <summary>
		/// Queries the current idle state instead of reading the intent, so each broadcast logs
		/// whatever state the device is in when it is handled.
		/// </summary>
		public override void OnReceive(Context context, Intent intent)
		{
			PowerManager powerManager = (PowerManager)Android.App.Application.Context.GetSystemService(Context.PowerService);
			if (powerManager.IsDeviceIdleMode)
			{
				Log.WriteLog("The device has entered idle mode", ELogType.DebugLog);
			}
			else
			{
				Log.WriteLog("The device has exited idle mode", ELogType.DebugLog);
			}
		}
	}
}
