using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Telephony;
using Aldator.Connect.Common;

namespace Aldator.ConnectMobile4.Support
{
    /// <summary>
    /// Phones or texts a number through the phone's own dialler and messaging apps.
    /// </summary>
    public static class TelephonyHelper
    {
        /// <summary>
        /// True when the device has telephony and a phone radio.
        /// </summary>
        public static bool CanPhoneBeUsed(Context context)
        {
            if (!context.PackageManager.HasSystemFeature(PackageManager.FeatureTelephony))
            {
                return false;
            }

            TelephonyManager telephonyManager = (TelephonyManager)context.GetSystemService(Context.TelephonyService);
            return telephonyManager != null && telephonyManager.PhoneType != PhoneType.None;
        }

        /// <summary>
        /// Opens the dialler with the number filled in; the user presses call.
        /// </summary>
        public static void MakePhoneCall(string number, Activity activity)
        {
            try
            {
                Intent intent = new Intent(Intent.ActionDial, Android.Net.Uri.Parse("tel:" + number));
                activity.StartActivity(intent);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6091, "A problem occurred phoning [" + number + "]", ex);
            }
        }

        /// <summary>
        /// Opens the messaging app with a new text to the number.
        /// </summary>
        public static void MakeSmsCall(string number, Activity activity)
        {
            try
            {
                Intent intent = new Intent(Intent.ActionSendto, Android.Net.Uri.Parse("smsto:" + number));
                activity.StartActivity(intent);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6092, "A problem occurred texting [" + number + "]", ex);
            }
        }
    }
}
