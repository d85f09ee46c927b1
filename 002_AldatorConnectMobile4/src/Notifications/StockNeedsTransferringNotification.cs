/*
 * Posts a notification telling the user that stock must be transferred to the depot, and opens the
 * StockTransfer screen in Transfer mode when tapped. The mode travels as the enum name in a "mode"
 * string extra. Above API 19 the stock-transfer icons are used, otherwise the job-update drawable;
 * on API 26 and above the channel is deleted and recreated before the builder is bound to it. The
 * fixed id 20 makes a repeated call replace the earlier notification.
 */
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests;
using Aldator.ConnectMobile4.Stock.Transfer;

namespace Aldator.ConnectMobile4.Notifications
{
	public static class StockNeedsTransferringNotification
	{
		private const int NotificationId = 20;

		public static void ShowStockNeedsTransferringNotification()
		{
			Context context = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;
			Intent intent = new Intent();

			intent.SetClass(context, typeof(StockTransfer));
			// The receiving screen gets this as text, e.g. "Transfer", so renaming the enum member
			// changes the value it receives.
			string mode = StockTransferFormMode.Transfer.ToString();

			Bundle bundle = new Bundle();
			bundle.PutString("mode", mode);
			intent.PutExtras(bundle);

			// Request code 0 with no flags reuses any matching PendingIntent the system already
			// holds, and extras are not part of that match, so a changed mode would not reach an
			// existing one.
			PendingIntent notifIntent = PendingIntent.GetActivity(context, 0, intent, 0);

			string message = "Some stock needs to be transferred to the depot. Please check the stock transfer screen to see any remaining stock that needs transferring.";
            var screenResources = context.Resources;
			string title = "Stock To Transfer";
            NotificationCompat.Builder builder;
            Notification notif;

            if ((int)Build.VERSION.SdkInt > 19)
            {
                Bitmap bitmap = BitmapFactory.DecodeResource(screenResources, Resource.Drawable.icon_34);

                if ((int)Android.OS.Build.VERSION.SdkInt >= 26)
                {
                    string channelId = "my_channel_" + NotificationId;

                    var notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);

                    // Delete any existing channel.
                    notificationManager.DeleteNotificationChannel(channelId);

                    // Create a new channel.
                    NotificationChannel notificationChannel = new NotificationChannel(channelId, title, NotificationImportance.Default);

                    notificationManager.CreateNotificationChannel(notificationChannel);


                    builder = new NotificationCompat.Builder(context, channelId);
                }
                else
                {
                    builder = new NotificationCompat.Builder(context);
                }
                // Lights flash green, 500 ms on and 500 ms off, and sound and vibration use the
                // device defaults; no auto-cancel is set, so tapping the notification leaves it in
                // place.
                builder.SetContentTitle(title).SetSmallIcon(Resource.Drawable.stockicontransfer24).SetLargeIcon(bitmap).SetStyle(new NotificationCompat.BigTextStyle().BigText(message)).SetContentText(message).SetTicker(title).SetPriority((int)NotificationPriority.Max).SetLights((int)Color.Green, 500, 500).SetDefaults((int)NotificationDefaults.Sound | (int)NotificationDefaults.Vibrate).SetContentIntent(notifIntent);
            }
            else
            {
                Bitmap bitmap = BitmapFactory.DecodeResource(screenResources, Resource.Drawable.jobupdate);
                builder = new NotificationCompat.Builder(context).SetContentTitle(title).SetSmallIcon(Resource.Drawable.jobupdate).SetLargeIcon(bitmap).SetStyle(new NotificationCompat.BigTextStyle().BigText(message)).SetContentText(message).SetTicker(title).SetPriority((int)NotificationPriority.Max).SetLights((int)Color.Green, 500, 500).SetDefaults((int)NotificationDefaults.Sound | (int)NotificationDefaults.Vibrate).SetContentIntent(notifIntent);
            }

            notif = builder.Build();

            // Show the notification
            NotificationManager notificationManager2 = (NotificationManager)AppStorage.GetAppStorageInstance().ContextManager.CurrentContext.GetSystemService(Context.NotificationService);
			notificationManager2.Notify(NotificationId, notif);
		}
    }
}
