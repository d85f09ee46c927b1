/*
 * Shows an ongoing, maximum-priority alert asking the user to confirm they are OK, with red lights
 * and default sound and vibration, and removes it by cancelling the same id. Because it is ongoing
 * and not auto-cancelled, it cannot be swiped away and stays until id 26 is cancelled, as
 * RemoveNotification does. On API 26 and above the channel is deleted and recreated before
 * posting.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Support.V4.App;
using Aldator.Common.DataStorage;
using Aldator.Connect.JobLibrary;

namespace Aldator.ConnectMobile4.Notifications
{
	public static class UserProtectionNotification
	{
		private const int NotificationId = 26;

		public static void DisplayNotification()
		{
			Context context = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;
			var screenResources = context.Resources;

			string message = "Please confirm that you are OK";

			// The content intent wraps an empty Intent that names no target class.
			PendingIntent notifIntent = PendingIntent.GetActivity(context, 0, new Intent(), 0);

			string title = "Connect Protection Alert";
			string channelId = "my_channel_" + NotificationId;
			Bitmap bitmap = BitmapFactory.DecodeResource(screenResources, Resource.Drawable.icon_03);
			Notification notif;

			// Create and display the notification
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
			builder.SetContentTitle(title)
			.SetSmallIcon(Resource.Drawable.icon_02)
			.SetLargeIcon(bitmap)
			.SetStyle(new NotificationCompat.BigTextStyle().BigText(message))
			.SetContentText(message)
			.SetTicker(title)
			.SetAutoCancel(false)
			.SetPriority((int)NotificationPriority.Max)
			.SetLights((int)Color.Red, 500, 500)
			.SetDefaults((int)NotificationDefaults.Sound | (int)NotificationDefaults.Vibrate)
			.SetContentIntent(notifIntent)
			.SetOngoing(true);

			notif = builder.Build();

			// Show the notification
			NotificationManager notificationManager2 = (NotificationManager)context.GetSystemService(Context.NotificationService);
			// Posting again with id 26 replaces the current alert instead of adding a second one.
			notificationManager2.Notify(NotificationId, notif);
		}

		public static void RemoveNotification()
		{
			NotificationManager notifManager = (NotificationManager)AppStorage.GetAppStorageInstance().ContextManager.CurrentContext.GetSystemService(Context.NotificationService);
			// Cancelling an id that is not showing has no effect, so this can be called when no
			// alert is up.
			notifManager.Cancel(NotificationId);
		}
	}
}
