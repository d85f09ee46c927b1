/*
 * Turns the job library's notification events into status-bar notifications and takes them down
 * again. SetUpNotifications registers ProcessNotification and ProcessJobsRemoved with
 * NotificationReceiver; ProcessNotification hands each event to the class for its
 * NotificationType, and several of those classes come back to ShowStoredMessages.
 * ShowStoredMessages rebuilds one notification per id from the rows stored in the notifications
 * table, so adding or deleting rows and then calling it keeps the notification in step with the
 * table. ProcessJobsRemoved deletes the rows of removed jobs and redraws.
 */
using System;
using System.Collections.Generic;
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
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests;

namespace Aldator.ConnectMobile4.Notifications
{
    /// <summary>
    /// Puts up the status-bar notifications the job library asks for (through NotificationReceiver)
    /// and takes them down again.
    /// </summary>
    public static class NotificationManagerCM
    {
        /// <summary>
        /// Base of the channel ids; each notification id gets its own channel, e.g. id 3 uses
        /// "my_channel_3".
        /// </summary>
        private const string NOTIFICATION_CHANNEL_NAME = "my_channel";

        /// <summary>
        /// Registers the handlers the job library raises its notifications through; AppStorage
        /// counts the cache as invalid while either is missing.
        /// </summary>
        public static void SetUpNotifications()
        {
            // Until this runs, events from the job library reach neither handler.
            NotificationReceiver.AssignProcessNotification(ProcessNotification);
            NotificationReceiver.AssignJobRemovedNotification(ProcessJobsRemoved);
        }

        public static void ClearNotification(int notificationId)
        {
            GetNotificationManager().Cancel(notificationId);
        }

        public static void ClearNotifications()
        {
            // CancelAll takes down every notification this app posted but leaves the table rows,
            // so the next ShowStoredMessages for a type shows its messages again.
            GetNotificationManager().CancelAll();
        }

        private static NotificationManager GetNotificationManager()
        {
            // Uses whichever context AppStorage currently holds, so callers need no activity of
            // their own.
            Context context = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;
            return (NotificationManager)context.GetSystemService(Context.NotificationService);
        }

        private static void ProcessNotification(object sender, EventArgs e)
        {
            // The cast sits outside the try, so an argument of another type is not reported
            // through the alert below.
            NotificationReceiverArgs args = (NotificationReceiverArgs)e;

            try
            {
                // Each case casts Data to the payload its type is expected to carry; a mismatched
                // payload throws into the catch, which sends alert 6093 naming the type.
                switch (args.NotificationType)
                {
                    case NotificationType.NewJob:
                        NewJobNotification.ShowNewJobNotification((NewJobArrivedData)args.Data);
                        break;

                    case NotificationType.JobUpdated:
                        JobUpdatedNotification.ShowJobUpdatedNotification((Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Job.UpdatedJobArrivedNotificationData)args.Data);
                        break;

                    case NotificationType.JobRemoved:
                        JobRemovedNotification.ShowJobRemovedNotification((List<JobDetails>)args.Data);
                        break;

                    case NotificationType.Message:
                        MessagesNotification.ShowNewMessagesNotification((System.Xml.XmlElement)args.Data);
                        break;

                    case NotificationType.Stock:
                        // No data means there is nothing left to tell the user about.
                        if (args.Data == null)
                        {
                            StockNotification.RemoveStockNotification();
                        }
                        else
                        {
                            StockNotification.ShowStockNotification((StockNotificationData)args.Data);
                        }
                        break;

                    // Both types lead to the same stock status handler.
                    case NotificationType.StockStatus:
                    case NotificationType.FetchStock:
                        StockStatusNotification.Go();
                        break;

                    case NotificationType.StockNeedsTransferring:
                        StockNeedsTransferringNotification.ShowStockNeedsTransferringNotification();
                        break;

                    case NotificationType.OOStockNeedsTransferring:
                        OOPickStockUpNotification.ShowStockNeedsTransferringNotification(args.Data);
                        break;

                    case NotificationType.TransferredStockToPickUp:
                        TransferredStockToPickUpNotification.ShowNotification();
                        break;

                    default:
                        // Types with no case show nothing and leave only a debug log line.
                        Log.WriteLog("No notification is shown for type [" + args.NotificationType.ToString() + "]", ELogType.Debug);
                        break;
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6093, "A problem occurred showing the notification of type [" + args.NotificationType.ToString() + "]", ex);
            }
        }

        /// <summary>
        /// Jobs taken off the handset take their new-job and job-updated notices with them.
        /// </summary>
        private static void ProcessJobsRemoved(object sender, EventArgs e)
        {
            NotifyJobsRemovedArgs args = (NotifyJobsRemovedArgs)e;

            try
            {
                // When every job is gone, both types are wiped in full and both notifications
                // cancelled, whatever RemovedJobIDs holds.
                if (args.AllJobsRemoved)
                {
                    NewJobNotification.ClearNewJobMessages();
                    JobUpdatedNotification.ClearJobUpdatedMessages();
                }
                else if (args.RemovedJobIDs != null)
                {
                    // Only the removed jobs' rows go; both notifications are then redrawn from the
                    // rows left, and each is taken down if its type has none.
                    NotificationsTableManager.DeleteNotifications(NotificationType.NewJob, args.RemovedJobIDs);
                    NotificationsTableManager.DeleteNotifications(NotificationType.JobUpdated, args.RemovedJobIDs);
                    NewJobNotification.DisplayStoredMessages();
                    JobUpdatedNotification.DisplayStoredMessages();
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6094, "A problem occurred clearing the notifications of removed jobs", ex);
            }
        }

        /// <summary>
        /// Shows every stored message of the type in one notification under the given id, or takes
        /// the notification down when none is left. Tapping or dismissing it opens the given
        /// activity, which clears the stored messages; when an activity to open is given, tapping
        /// opens that one instead, and the clearing activity gets the clearing type as "nottype".
        /// </summary>
        internal static void ShowStoredMessages(NotificationType type, int notificationId, string title, string heading, Type clearingActivity, Type openedActivity = null, string clearingType = null)
        {
            List<NotificationTableRow> messages = NotificationsTableManager.GetNotifications(type);
            // No rows means the notification for this id is taken down, which is how a redraw
            // after the last deletion removes it.
            if (messages.Count == 0)
            {
                ClearNotification(notificationId);
                return;
            }

            StringBuilder sb = new StringBuilder();
            // The text is the heading line followed by one line per stored row, e.g. two rows give
            // three lines, each ending in a newline.
            sb.Append(heading + System.Environment.NewLine);
            foreach (NotificationTableRow row in messages)
            {
                sb.Append(row.Message + System.Environment.NewLine);
            }
            string text = sb.ToString();

            Context context = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;
            Intent clearingIntent = new Intent(context, clearingActivity);
            if (clearingType != null)
            {
                clearingIntent.PutExtra("nottype", clearingType);
            }
            // CancelCurrent cancels any earlier matching PendingIntent and makes a new one, so the
            // clearing activity receives the current extras.
            PendingIntent pendingIntent = PendingIntent.GetActivity(context, 0, clearingIntent, PendingIntentFlags.CancelCurrent);
            // Without openedActivity, tapping and dismissing both start the clearing activity.
            PendingIntent contentIntent = openedActivity == null ? pendingIntent : PendingIntent.GetActivity(context, 0, new Intent(context, openedActivity), PendingIntentFlags.CancelCurrent);
            string channelId = NOTIFICATION_CHANNEL_NAME + "_" + notificationId.ToString();
            NotificationManager notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);

            // Channels exist only from API 26; there the channel is deleted and created again with
            // the current title as its name, and on older versions NotificationCompat ignores the
            // channel id.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 26)
            {
                notificationManager.DeleteNotificationChannel(channelId);
                notificationManager.CreateNotificationChannel(new NotificationChannel(channelId, title, NotificationImportance.Default));
            }

            NotificationCompat.Builder builder = new NotificationCompat.Builder(context, channelId);
            // BigTextStyle shows every line when expanded while ContentText gives the collapsed
            // view; AutoCancel removes the notice when tapped, and the delete intent fires when it
            // is swiped away.
            builder.SetContentTitle(title)
                .SetSmallIcon(Resource.Drawable.statusbaricon)
                .SetLargeIcon(BitmapFactory.DecodeResource(context.Resources, Resource.Mipmap.connectmobilelauncher))
                .SetStyle(new NotificationCompat.BigTextStyle().BigText(text))
                .SetContentText(text)
                .SetTicker(title)
                .SetPriority((int)NotificationPriority.Max)
                .SetDefaults((int)(NotificationDefaults.Sound | NotificationDefaults.Vibrate))
                .SetAutoCancel(true)
                .SetDeleteIntent(pendingIntent)
                .SetContentIntent(contentIntent);

            // Posting under the same id replaces the earlier notification, so each type shows at
            // most one notice.
            notificationManager.Notify(notificationId, builder.Build());
        }
    }
}
