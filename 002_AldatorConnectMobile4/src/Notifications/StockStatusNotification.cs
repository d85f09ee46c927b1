using System;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Support.V4.App;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.Stock.OrderRequest;
using Aldator.Connect.JobLibrary.Stock;
using Aldator.Connect.JobLibrary.Stock.StockNotUsed;

namespace Aldator.ConnectMobile4.Notifications
{
    /// <summary>
    /// Summary alert built from four stock queries; it is removed when none of them has anything to
    /// report.
    /// </summary>
    public static class StockStatusNotification
    {
		private const int NotificationId = 18;

		public static void Go()
		{
			// Launch on it's own thread because this causes some database loading which we want to avoid locking up the main thread
			System.Threading.Thread thread = new System.Threading.Thread(GoThreaded);
			// The thread is not a background thread and is not joined, so it can outlive the
			// caller.
			thread.Start();
		}
		public static void GoThreaded()
		{
			string message = GetMessage();

			// GetMessage returns "" only when all four queries are empty; then any stale alert is
			// cleared instead of showing a blank one.
			if (message == "")
			{
				RemoveNotification();
				return;
			}

			Context context = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;

			// Empty intent, so tapping only dismisses the alert through auto-cancel.
			PendingIntent notifIntent = PendingIntent.GetActivity(context, 0, new Intent(), 0);
			var screenResources = context.Resources;
			Bitmap bitmap = BitmapFactory.DecodeResource(screenResources, Android.Resource.Drawable.IcDialogInfo);
			string title = "Stock Status";
			NotificationCompat.Builder builder;

			// The channel is rebuilt on every call, which resets any user channel settings.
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

			// Set the content if the builder 
			builder.SetContentTitle(title)
				.SetSmallIcon(Android.Resource.Drawable.IcDialogInfo)
				.SetLargeIcon(bitmap)
				.SetStyle(new NotificationCompat.BigTextStyle().BigText(message))
				.SetContentText(message)
				.SetTicker(title)
				.SetAutoCancel(true)
				.SetContentIntent(notifIntent);

			// Create it
			Notification notif = builder.Build();

			// Show the notification
			NotificationManager notificationManager2 = (NotificationManager)context.GetSystemService(Context.NotificationService);
			notificationManager2.Notify(NotificationId, notif);
		}

		public static void RemoveNotification()
		{
			NotificationManager notifManager = (NotificationManager)AppStorage.GetAppStorageInstance().ContextManager.CurrentContext.GetSystemService(Context.NotificationService);
			notifManager.Cancel(NotificationId);
		}

		private static string GetMessage()
		{
			StringBuilder sb = new StringBuilder();
			string message;

			if (GetStockPickupMessage(out message))
			{
				// Each line ends in a newline, so the text ends with a trailing one as well.
				sb.Append(message + System.Environment.NewLine);
			}
			if (GetStockToReturnMessage(out message))
			{
				sb.Append(message + System.Environment.NewLine);
			}
			if (GetUnusedStockMessage(out message))
			{
				sb.Append(message + System.Environment.NewLine);
			}
			if (GetTransferredStockToCollectMessage(out message))
			{
				sb.Append(message + System.Environment.NewLine);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Counts pick-up orders and notes the oldest wait when it exceeds two days, e.g. three
		/// orders, the oldest updated five days ago, give "3 orders have been placed, the oldest
		/// has been waiting for 5 days."
		/// </summary>
		private static bool GetStockPickupMessage(out string message)
		{
			message = "";

			// Get the list of stock orders (parts in progress) waiting to be filled
			PartInProgressList parts = new PartInProgressList();
			parts.PopulateFromDB();

			// Remove those that are not for pick up
			parts.RemoveNonPickUpItems();

			// Return false if nothing relevant
			if (parts.Count == 0)
			{
				return false;
			}

			// What about the oldest date?
			int oldestDays = (TConverting.GetCurrentDT() - (parts.Select(p => p.OtherData.UpdatedDT).Min())).Days;

			message = parts.Count.ToString() + " order" + (parts.Count == 1 ? "" : "s") + " have been placed";
			if (oldestDays > 2)
			{
				message += ", the oldest has been waiting for " + oldestDays.ToString() + " days";
			}

			message += ".";

			return true;
		}

		private static bool GetStockToReturnMessage(out string message)
		{
			message = "";

			// Get the stock not used for which there is something to return
			PartNotUsedList parts = new PartNotUsedList();
			parts.PopulateFromDB();
			parts.RemovePartsNotToBeReturned();

			// Return false if nothing relevant
			if (parts.Count == 0)
			{
				return false;
			}

			message = "There " + (parts.Count == 1 ? "is" : "are") + " " + parts.Count.ToString() + " order" + (parts.Count == 1 ? "" : "s") + " to return.";

			return true;
		}

		private static bool GetUnusedStockMessage(out string message)
		{
			message = "";

			// Get the stock not used that is not to be returned
			PartNotUsedList parts = new PartNotUsedList();
			parts.PopulateFromDB();
			// Excludes both returnable parts and transferred parts awaiting pick-up, so neither is
			// counted twice with the return or collect lines.
			parts.RemovePartsToBeReturned();
			parts.RemoveTransferredPartsAwaitingPickUp();

			// Return false if nothing relevant
			if (parts.Count == 0)
			{
				return false;
			}

			message = "There " + (parts.Count == 1 ? "is" : "are") + " " + parts.Count.ToString() + " unused order" + (parts.Count == 1 ? "" : "s") + " to process.";

			return true;
		}

		private static bool GetTransferredStockToCollectMessage(out string message)
		{
			message = "";

			// Get the stock not used that is waiting to be picked up after a transfer
			PartNotUsedList parts = new PartNotUsedList();
			parts.PopulateFromDB();
			// Keeps only parts flagged for pick-up after transfer; these are the ones the unused
			// line removes.
			parts = new PartNotUsedList(parts.Where(p => p.OtherData.ToPickUpAfterTransfer));

			// Return false if nothing relevant
			if (parts.Count == 0)
			{
				return false;
			}

			message = "There " + (parts.Count == 1 ? "is" : "are") + " " + parts.Count.ToString() + " order" + (parts.Count == 1 ? "" : "s") + " to collect from your depot.";

			return true;
		}
	}
}
