/*
 * Posts a notification that stock transferred to the user is waiting at the depot, and opens the
 * StockTransfer screen in Transfer mode, through a "mode" string extra, when tapped. Above API 19
 * it uses icon_21 and icon_20, otherwise icon_22 for both icons; on API 26 and above the channel
 * is deleted and recreated before the builder is bound to it. Id 25 differs from the other stock
 * notification ids, so this one appears alongside them and replaces only its own earlier post.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary;
using Aldator.ConnectMobile4.Stock.Transfer;

namespace Aldator.ConnectMobile4.Notifications
{
    public static class TransferredStockToPickUpNotification
    {
        private const int NotificationId = 25;

        public static void ShowNotification()
        {
            Context context = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;
            Intent intent = new Intent();

            intent.SetClass(context, typeof(StockTransfer));
            // As in StockNeedsTransferringNotification, the mode reaches StockTransfer as the enum
            // name text "Transfer".
            string mode = StockTransferFormMode.Transfer.ToString();

            Bundle bundle = new Bundle();
            bundle.PutString("mode", mode);
            intent.PutExtras(bundle);

            // Request code 0 and no flags: this class and StockNeedsTransferringNotification build
            // matching intents for StockTransfer, and extras are not compared, so they can end up
            // sharing one PendingIntent.
            PendingIntent notifIntent = PendingIntent.GetActivity(context, 0, intent, 0);

            string message = "Stock has been transferred to you. Please collect it when you are next at the depot.";
            var screenResources = context.Resources;
            string title = "Stock At Depot";
            NotificationCompat.Builder builder;
            Notification notif;

            if ((int)Build.VERSION.SdkInt > 19)
            {
                Bitmap bitmap = BitmapFactory.DecodeResource(screenResources, Resource.Drawable.icon_21);

                if ((int)Android.OS.Build.VERSION.SdkInt >= 26)
                {
                    // Channel id "my_channel_25" differs from the other classes' channel ids, so
                    // deleting and recreating it leaves their channels untouched.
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
                // Green lights, default sound and vibration, and no auto-cancel: tapping opens the
                // screen but leaves the notification in place.
                builder.SetContentTitle(title).SetSmallIcon(Resource.Drawable.icon_20).SetLargeIcon(bitmap).SetStyle(new NotificationCompat.BigTextStyle().BigText(message)).SetContentText(message).SetPriority((int)NotificationPriority.Max).SetLights((int)Color.Green, 500, 500).SetDefaults((int)NotificationDefaults.Sound | (int)NotificationDefaults.Vibrate).SetTicker(title).SetContentIntent(notifIntent);
            }
            else
            {
                Bitmap bitmap = BitmapFactory.DecodeResource(screenResources, Resource.Drawable.icon_22);
                builder = new NotificationCompat.Builder(context).SetContentTitle(title).SetSmallIcon(Resource.Drawable.icon_22).SetLargeIcon(bitmap).SetStyle(new NotificationCompat.BigTextStyle().BigText(message)).SetContentText(message).SetPriority((int)NotificationPriority.Max).SetLights((int)Color.Green, 500, 500).SetDefaults((int)NotificationDefaults.Sound | (int)NotificationDefaults.Vibrate).SetTicker(title).SetContentIntent(notifIntent);
            }

            notif = builder.Build();

            // Show the notification
            NotificationManager notificationManager2 = (NotificationManager)AppStorage.GetAppStorageInstance().ContextManager.CurrentContext.GetSystemService(Context.NotificationService);
            notificationManager2.Notify(NotificationId, notif);
        }
    }
}
