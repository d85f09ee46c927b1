/*
 * Shows a maximum-priority notification that opens the StockReceive screen when tapped. When the
 * argument is an OOStockTransferInItem, the text gives the quantity, description and donor; any
 * other object, including null, gets a generic text. The icons and the builder depend on the
 * platform version, and on API 26 and above the channel is deleted and recreated before the
 * builder is bound to it. Every call posts under the same fixed id, so a new notification replaces
 * the previous one from this class.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.OneOfficeStock;
using Aldator.ConnectMobile4.OneOfficeStock.Receive;

namespace Aldator.ConnectMobile4.Notifications
{
	public class OOPickStockUpNotification
	{
		/// <summary>
		/// Also forms the channel id "my_channel_234567" on API 26 and above.
		/// </summary>
		private const int NotificationId = 234567;

		public static void ShowStockNeedsTransferringNotification(object o)
		{
			Context context = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;
			Intent intent = new Intent();

			intent.SetClass(context, typeof(StockReceive));

			PendingIntent notifIntent = PendingIntent.GetActivity(context, 0, intent, 0);

			string message;
			if (o is OOStockTransferInItem)
			{
				OOStockTransferInItem item = (OOStockTransferInItem)o;
				// Qty is written with no decimal places, so 3 of "Filter" gives "3 of Filter are
				// ready to pick up from " followed by the donor's full name from ConnectUser.
				message = item.Qty.ToString("0") + " of " + item.Description + " are ready to pick up from " + ConnectUser.GetFullName(item.Donor);
			}
			else
			{
				message = "A stock item is ready to pick up.";
			}

			var screenResources = context.Resources;
			string title = "Stock To Pick Up";
			NotificationCompat.Builder builder;
			Notification notif;

			// Above API 19 the stock-transfer icons are used; at 19 and below, the job-update
			// drawable is both the small and the large icon.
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


					// On API 26 and above a notification is only shown when posted to an existing
					// channel, which is why the channel is created before this builder.
					builder = new NotificationCompat.Builder(context, channelId);
				}
				else
				{
					builder = new NotificationCompat.Builder(context);
				}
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
