/*
 * Adds each job-updated message to the notifications table and redraws one combined notification
 * from all stored rows of that type through NotificationManagerCM.ShowStoredMessages. Clearing
 * deletes the rows and then cancels the notification.
 */
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests;

namespace Aldator.ConnectMobile4.Notifications
{
    /// <summary>
    /// Keeps the job-updated messages in the notifications table and shows them together in one
    /// notification; DummyJobUpdatedActivity clears them when it is tapped or dismissed.
    /// </summary>
    public static class JobUpdatedNotification
    {
        public static void ShowJobUpdatedNotification(Job.UpdatedJobArrivedNotificationData data)
        {
            // Null data adds no row but the notification is still redrawn, so it stays in step
            // with the table.
            if (data != null)
            {
                // The row keeps the job id so ProcessJobsRemoved can delete it when that job
                // leaves the device.
                NotificationsTableManager.StoreNotification(new NotificationTableRow()
                {
                    Entereddt = TConverting.GetCurrentDT(),
                    Message = data.Description,
                    JobId = data.JobId,
                    Type = NotificationType.JobUpdated
                });
            }

            DisplayStoredMessages();
        }

        public static void DisplayStoredMessages()
        {
            // Once the last row is gone, ShowStoredMessages takes the notification down instead of
            // showing an empty one.
            NotificationManagerCM.ShowStoredMessages(NotificationType.JobUpdated, IntConstants.JOB_UPDATED_NOTIFICATION_ID,
                JobNameManager.PluralName + " Updated", "These have been updated:", typeof(DummyJobUpdatedActivity));
        }

        public static void ClearJobUpdatedMessages()
        {
            // The rows go first, so a redraw that runs afterwards finds nothing and does not bring
            // the notice back.
            NotificationsTableManager.DeleteNotifications(NotificationType.JobUpdated);
            NotificationManagerCM.ClearNotification(IntConstants.JOB_UPDATED_NOTIFICATION_ID);
        }
    }
}
