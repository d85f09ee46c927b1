/*
 * Keeps removed jobs as rows in the notifications table and shows them as a single Android
 * notification under a fixed ID, so each post replaces the one before. ShowJobRemovedNotification
 * adds one row per job and then rebuilds the notification from every stored row, not only the new
 * ones. ClearNotificationsForJobs deletes the rows for the given jobs and then either cancels the
 * notification or reposts it with the rows that remain. Tapping the notification opens
 * DummyJobRemovedActivity.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.ConnectMobile4.JobActivities;

namespace Aldator.ConnectMobile4.Notifications
{
    public static class JobRemovedNotification
    {
        /// <summary>
        /// Prefix of the channel ID. The channel actually used joins this name to the notification
        /// ID, giving "my_channel_24".
        /// </summary>
        private const string NOTIFICATION_CHANNEL_NAME = "my_channel";

        /// <summary>
        /// Every Notify call in this class and the clear call use this ID, so a new post replaces
        /// the shown one and clearing removes it.
        /// </summary>
        private const int NOTIFICATION_ID_JOB_REMOVED = 24;

        /// <summary>
        /// Deletes only the stored job-removed rows for the listed job IDs and leaves the
        /// notification on screen as it is.
        /// </summary>
        public static void ClearJobRemovedMessages(List<int> jobIDs)
        {
            NotificationsTableManager.DeleteNotifications(Connect.JobLibrary.NotificationType.JobRemoved, jobIDs);
        }

        /// <summary>
        /// Deletes every stored job-removed row, whatever its job, without touching the
        /// notification already shown.
        /// </summary>
        public static void ClearJobRemovedMessages()
        {
            NotificationsTableManager.DeleteNotifications(Connect.JobLibrary.NotificationType.JobRemoved);
        }

        /// <summary>
        /// Stores one line of notification text together with its job ID, so
        /// ClearNotificationsForJobs can later find and drop it by job.
        /// </summary>
        private static void AddToJobRemovedMessages(string message, int jobId)
        {
            NotificationsTableManager.StoreNotification(new NotificationTableRow()
            {
                Entereddt = TConverting.GetCurrentDT(),
                Message = message,
                JobId = jobId,
                Type = Connect.JobLibrary.NotificationType.JobRemoved
            });
        }

        public static void ShowJobRemovedNotification(List<JobDetails> jobDetailsList)
        {
            // A null list or null entries add nothing, but the stored rows are still displayed, so
            // earlier removals are shown again.
            if (jobDetailsList != null)
            {
                foreach (JobDetails jd in jobDetailsList)
                {
                    if (jd != null)
                    {
                        // Each line is the title followed by the job number, or by the numeric job
                        // ID when the number is empty, and ends in a newline so the lines stack
                        // when joined. For example, title "Boiler service" with job number "" and
                        // ID 512 stores "Boiler service 512" plus a newline.
                        AddToJobRemovedMessages($"{jd.Title} {(jd.JobNumber == "" ? jd.JobID.ToString() : jd.JobNumber)}{System.Environment.NewLine}", jd.JobID);
                    }
                }
            }
            DisplayStoredMessages();
        }

        /// <summary>
        /// Builds the notification from all stored job-removed rows. With no rows it returns
        /// without posting or cancelling anything.
        /// </summary>
        public static void DisplayStoredMessages()
        {
            var messages = NotificationsTableManager.GetNotifications(Connect.JobLibrary.NotificationType.JobRemoved);
            if (messages.Count == 0)
            {
                return;
            }
            Context context = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;
            // The same pending intent is used as both the content intent and the delete intent, so
            // tapping or dismissing the notification starts DummyJobRemovedActivity. CancelCurrent
            // drops any earlier pending intent with request code 0 before this one is made.
            PendingIntent p = PendingIntent.GetActivity(context, 0, new Intent(context, typeof(DummyJobRemovedActivity)), PendingIntentFlags.CancelCurrent);
            string textToShow = GetNotificationText(messages);
            var res = context.Resources;
            // One row uses the singular job name and more than one row the plural, followed by "
            // Removed".
            string title = (messages.Count == 1 ? Connect.Common.JobNameManager.SingularName : Connect.Common.JobNameManager.PluralName) + " Removed";
            string notificationChannel = $"{NOTIFICATION_CHANNEL_NAME}_{NOTIFICATION_ID_JOB_REMOVED}";
            Bitmap largeIcon = BitmapFactory.DecodeResource(res, Resource.Mipmap.connectmobilelauncher);

            // On API 26 and later the channel is deleted and created again before posting, with
            // the current title as its name.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 26)
            {
                NotificationManager notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
                notificationManager.DeleteNotificationChannel(notificationChannel);
                NotificationChannel channel = new NotificationChannel(notificationChannel,
                    title,
                    NotificationImportance.Default);

                notificationManager.CreateNotificationChannel(channel);
            }

            // The channel ID is passed on every API level; NotificationCompat ignores it on
            // versions before 26.
            Android.Support.V4.App.NotificationCompat.Builder builder
                = new Android.Support.V4.App.NotificationCompat.Builder(context, notificationChannel);

            builder.SetContentTitle(title)
                .SetSmallIcon(Resource.Drawable.statusbaricon)
                .SetLargeIcon(largeIcon)
                .SetStyle(new Android.Support.V4.App.NotificationCompat.BigTextStyle().BigText(textToShow))
                .SetContentText(textToShow)
                .SetTicker(title)
                .SetPriority((int)NotificationPriority.Max)
                .SetLights(Color.Green.ToArgb(), 500, 500)
                .SetDefaults((int)(NotificationDefaults.Sound | NotificationDefaults.Vibrate))
                .SetAutoCancel(true)
                .SetDeleteIntent(p)
                .SetContentIntent(p);

            Notification notification = builder.Build();

            NotificationManager notify = (NotificationManager)context.GetSystemService(Context.NotificationService);
            notify.Notify(NOTIFICATION_ID_JOB_REMOVED, notification);
        }

        /// <summary>
        /// The heading sentence depends on the row count, and each row's message is then appended
        /// as stored. Since every stored message ends in a newline, three rows give a heading line
        /// followed by three job lines.
        /// </summary>
        private static string GetNotificationText(List<NotificationTableRow> messages)
        {
            StringBuilder sb = new StringBuilder();
            if (messages.Count == 1)
            {
                sb.Append($"A {Connect.Common.JobNameManager.SingularName.ToLower()} has been removed:{System.Environment.NewLine}");
            }
            else
            {
                sb.Append($"{messages.Count.ToString()} {Connect.Common.JobNameManager.PluralName.ToLower()} have been removed:{System.Environment.NewLine}");
            }

            foreach (NotificationTableRow notificationTableRow in messages)
            {
                sb.Append(notificationTableRow.Message);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Removes the stored rows whose job ID is in jobIDs and refreshes the notification to
        /// match. If no stored row matches, it returns before changing anything on screen.
        /// </summary>
        public static void ClearNotificationsForJobs(IEnumerable<int> jobIDs)
        {
            var notifications = NotificationsTableManager.GetNotifications(Connect.JobLibrary.NotificationType.JobRemoved);
            if (notifications.Count == 0)
            {
                return;
            }

            // Holds the distinct job IDs found both in the stored rows and in jobIDs, so each ID
            // is passed to the delete once. For example, rows for jobs 5, 5 and 8 with jobIDs {5,
            // 9} give [5].
            List<int> l = new List<int>();

            foreach (NotificationTableRow message in notifications)
            {
                if (jobIDs.Contains(message.JobId) && !l.Contains(message.JobId))
                {
                    l.Add(message.JobId);
                }
            }

            if (l.Count == 0)
            {
                return;
            }

            ClearJobRemovedMessages(l);

            // The table is read again after the delete so the choice below uses what is left, not
            // the earlier list.
            notifications = NotificationsTableManager.GetNotifications(Connect.JobLibrary.NotificationType.JobRemoved);

            if (notifications.Count == 0)
            {
                RemoveJobRemovedNotification();
            }
            else
            {
                UpdateJobRemovedNotification(notifications);
            }
        }

        /// <summary>
        /// Reposts the notification under the same ID with the remaining rows. Unlike
        /// DisplayStoredMessages, its title is the fixed "Job"/"Jobs" text and its large icon is
        /// the status-bar drawable. It also sets no delete intent, ticker, lights, sound or
        /// vibration.
        /// </summary>
        private static void UpdateJobRemovedNotification(List<NotificationTableRow> messages)
        {
            string str = GetNotificationText(messages);

            Context context = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;

            PendingIntent pendingIntent = PendingIntent.GetActivity(context, 0, new Intent(context, typeof(DummyJobRemovedActivity)), PendingIntentFlags.CancelCurrent);
            Android.Content.Res.Resources res = context.Resources;
            Bitmap largeIcon = BitmapFactory.DecodeResource(res, Resource.Drawable.statusbaricon);

            Android.Support.V4.App.NotificationCompat.Builder builder;

            // On API 26 and later the channel is recreated with "Job" or "Jobs" as its name and
            // the builder is bound to it. Older versions use the builder without a channel.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 26)
            {
                string notificationChannel = $"{NOTIFICATION_CHANNEL_NAME}_{NOTIFICATION_ID_JOB_REMOVED}";
                NotificationManager notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
                notificationManager.DeleteNotificationChannel(notificationChannel);
                NotificationChannel channel = new NotificationChannel(notificationChannel,
                    $"Job{(messages.Count == 1 ? "" : "s")}",
                    NotificationImportance.Default);

                notificationManager.CreateNotificationChannel(channel);
                builder = new Android.Support.V4.App.NotificationCompat.Builder(context, notificationChannel);
            }
            else
            {
                builder = new Android.Support.V4.App.NotificationCompat.Builder(context);
            }

            builder.SetContentTitle($"Job{(messages.Count == 1 ? "" : "s")} Removed")
                .SetSmallIcon(Resource.Drawable.statusbaricon)
                .SetLargeIcon(largeIcon)
                .SetStyle(new Android.Support.V4.App.NotificationCompat.BigTextStyle().BigText(str))
                .SetContentText(str)
                .SetPriority((int)NotificationPriority.Max)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent);

            Notification notification = builder.Build();

            NotificationManager notify = (NotificationManager)context.GetSystemService(Context.NotificationService);
            notify.Notify(NOTIFICATION_ID_JOB_REMOVED, notification);
        }

        /// <summary>
        /// Cancels the single job-removed notification by its fixed ID through
        /// NotificationManagerCM.
        /// </summary>
        private static void RemoveJobRemovedNotification()
        {
            NotificationManagerCM.ClearNotification(NOTIFICATION_ID_JOB_REMOVED);
        }
    }
}
