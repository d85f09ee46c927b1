/*
 * Static helpers for diagnostic actions: showing a GPS fix in a toast, wiping app storage and
 * restarting an activity, and opening the server status page in a browser. The GPS lookup runs on
 * its own thread and posts its toast back through ActivitySupport.RunOnActivityThread. For that
 * reason its context argument must be an Activity, even though the public method accepts any
 * Context.
 */
using System;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common.GPS;
using Aldator.ConnectMobile4.StartUpCloseRoutines;
using Android.Content;
using Aldator.Connect.Common.ServerCommunication;
using Android.Widget;
using System.Threading;
using Android.App;
using Android.Content.PM;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.Common;

namespace Aldator.ConnectMobile4.Support
{
    public class DebugMethods
    {
        public static void GetGPSReading(Context context)
        {
            // The reading is taken off the calling thread, and the context travels as the thread's
            // start argument.
            Thread aThread = new System.Threading.Thread(GetGPSReadingThreaded);
            aThread.Start(context);
        }
        private static void GetGPSReadingThreaded(object contextObject)
        {
            // This cast throws on the worker thread if GetGPSReading was given a Context that is
            // not an Activity.
            Activity context = (Activity)contextObject;
            TGPSReading reading;
            string replyString;

            reading = GPSManager.GetCurrentGPSLocation(300, false);
            if (reading == null)
                replyString = "No GPS reading returned";
            else
                replyString = "lat: " + reading.Latitude.ToString() + ", long: " + reading.Longitude.ToString();

            // Toasts have to be shown from the UI thread, so the message is handed back to the
            // activity's thread.
            ActivitySupport.RunOnActivityThread(context, () =>
            {
                Toast.MakeText(context, replyString, ToastLength.Long).Show();
            });
        }

        public static void ResetCache(Activity activity)
        {
            AppStorage appStorage = AppStorage.GetAppStorageInstance();
            appStorage.Clear();
            // Recreate restarts the activity so that it comes up again against the emptied
            // storage.
            activity.Recreate();
        }

        public static void ViewSystemStatusInBrowser(Activity context)
        {
            try
            {
                string url = TSetupBase.User.ServerStatus;
                // A URL of eight characters or fewer counts as not set. A null URL throws here and
                // is handled by the catch below, which toasts and sends an alert.
                if (url.Length > 8)
                {
                    Intent intent = new Intent(Intent.ActionView);
                    intent.SetData(Android.Net.Uri.Parse(url));
                    context.StartActivity(intent);
                }
                else
                {
                    Toast.MakeText(context,
                    "Could not view the server status - the url was not set. Please contact support", ToastLength.Long).Show();
                    Log.WriteLog("Could not get the server status - the url was not set.", ELogType.DEBUG);
                }
            }
            catch (Exception ex)
            {
                Toast.MakeText(context,
                    "A problem occurred viewing the server status. Please contact support", ToastLength.Long).Show();
                AlertHandler.SendAlert(6140, "A problem occurred viewing the server status in a browser", ex);
            }
        }
    }
}
