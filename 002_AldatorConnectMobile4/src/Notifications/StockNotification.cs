/*
 * Shows a stock update whose text is the Description of the passed StockNotificationData, and
 * removes it again through NotificationManagerCM using the same fixed id 19. The content intent
 * wraps an empty Intent with no target class. On API 26 and above the channel is deleted and
 * recreated, and the builder is given the channel id on every version. The notification is
 * auto-cancelled, so tapping it dismisses it, and a new call replaces the one already shown.
 */
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary;
using Android.App;
using Android.Graphics;
using Android.Content;
using Android.Support.V4.App;
using Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests;

namespace Aldator.ConnectMobile4.Notifications
{
	public static class StockNotification
	{
		private const int NotificationId = 19;

		public static void ShowStockNotification(StockNotificationData data)
		{
			Context context = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;
			Intent intent = new Intent();

			PendingIntent notifIntent = PendingIntent.GetActivity(context, 0, intent, 0);
            var screenResources = context.Resources;
            string title = "Stock Update";
            string channelId = "my_channel_" + NotificationId;
            Bitmap bitmap = BitmapFactory.DecodeResource(screenResources, Resource.Drawable.stockiconmessage);
            Notification notif;

            if ((int)Android.OS.Build.VERSION.SdkInt >= 26)
            {
                var notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);


                // Delete any existing channel.
                notificationManager.DeleteNotificationChannel(channelId);

                // Create a new channel.
                NotificationChannel notificationChannel = new NotificationChannel(channelId, title, NotificationImportance.Default);

                notificationManager.CreateNotificationChannel(notificationChannel);
            }

            NotificationCompat.Builder builder = new NotificationCompat.Builder(context, channelId);
            builder.SetContentTitle(title);
            builder.SetSmallIcon(Resource.Drawable.stockiconmessagewhitebox);
            builder.SetLargeIcon(bitmap);
            // data must not be null; its Description supplies both the expanded text and the
            // collapsed text.
            builder.SetStyle(new NotificationCompat.BigTextStyle().BigText(data.Description));
            builder.SetContentText(data.Description);
            builder.SetTicker(title);
            // Maximum priority only takes effect below API 26; from 26 the channel's Default
            // importance decides.
            builder.SetPriority((int)NotificationPriority.Max);
            builder.SetLights((int)Color.Green, 500, 500);
            builder.SetDefaults((int)NotificationDefaults.Sound | (int)NotificationDefaults.Vibrate);
            builder.SetAutoCancel(true);
            builder.SetContentIntent(notifIntent);

            notif = builder.Build();

            // Show the notification
            NotificationManager notificationManager2 = (NotificationManager)context.GetSystemService(Context.NotificationService);
			notificationManager2.Notify(NotificationId, notif);
		}

		public static void RemoveStockNotification()
		{
			// Passes the id used by ShowStockNotification, so that is the notification this
			// targets.
			NotificationManagerCM.ClearNotification(NotificationId);
		}
	}
}
