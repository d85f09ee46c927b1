/*
 * Posts a notification that opens PanicActivity when tapped and cannot be swiped away, because it
 * is marked ongoing and is not auto-cancelled. On API 26 and above the channel is deleted and
 * recreated first; below that, the builder still receives the channel id, which NotificationCompat
 * ignores on those versions. Any exception is reported through AlertHandler.SendAlert instead of
 * propagating.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Support.V4.App;
using Android.Telephony;
using Android.Views;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary;
using Aldator.ConnectMobile4.Panic;

namespace Aldator.ConnectMobile4.Notifications
{
	public static class PanicNotification
	{
		/// <summary>
		/// Fixed id, so each call replaces the panic notification already shown rather than adding
		/// another; it also forms the channel id "my_channel_47".
		/// </summary>
		private const int NotificationId = 47;

		public static void DisplayNotification()
		{
			try
			{
				Context context = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;
				PendingIntent notifIntent = PendingIntent.GetActivity(context, 0, new Intent(context, typeof(PanicActivity)), 0);
				var screenResources = context.Resources;
				string title = "Panic";
				string message = "Click here to launch Connect Panic";
				string channelId = "my_channel_" + NotificationId;
				Bitmap bitmap = BitmapFactory.DecodeResource(screenResources, Resource.Drawable.icon_15);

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
				// Maximum priority only takes effect below API 26; from 26 the channel's Default
				// importance applies.
				builder.SetContentTitle(title).SetSmallIcon(Resource.Drawable.panic2).SetLargeIcon(bitmap).SetStyle(new NotificationCompat.BigTextStyle().BigText(message)).SetContentText(message).SetTicker(title).SetPriority((int)NotificationPriority.Max).SetAutoCancel(false).SetContentIntent(notifIntent).SetOngoing(true);

				notif = builder.Build();

				// Show the notification
				NotificationManager notificationManager2 = (NotificationManager)context.GetSystemService(Context.NotificationService);
				notificationManager2.Notify(NotificationId, notif);
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6205, "A problem occurred displaying the panic notification.", ex, 2);
			}
		}
	}

}
