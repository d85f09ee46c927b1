/*
 * Stores one notifications-table row for each job in a new-job event and redraws a single combined
 * notification from every stored new-job row. Clearing removes all those rows and then cancels the
 * notification by its fixed id.
 */
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.JobData;

namespace Aldator.ConnectMobile4.Notifications
{
    /// <summary>
    /// Keeps the new-job messages in the notifications table and shows them together in one
    /// notification; DummyNewJobActivity clears them when it is tapped or dismissed.
    /// </summary>
    public static class NewJobNotification
    {
        public static void ShowNewJobNotification(NewJobArrivedData data)
        {
            // A null event, a null job list or a null entry adds no row, yet the notification is
            // still redrawn from what is already stored.
            if (data != null && data.JobDetails != null)
            {
                foreach (JobDetails jd in data.JobDetails)
                {
                    if (jd != null)
                    {
                        // The message is the title plus the job number, or the job id when the
                        // number is "", e.g. title "Boiler service", number "" and id 42 give
                        // "Boiler service 42".
                        NotificationsTableManager.StoreNotification(new NotificationTableRow()
                        {
                            Entereddt = TConverting.GetCurrentDT(),
                            Message = jd.Title + " " + (jd.JobNumber == "" ? jd.JobID.ToString() : jd.JobNumber),
                            JobId = jd.JobID,
                            Type = NotificationType.NewJob
                        });
                    }
                }
            }

            // The redraw shows every stored new-job row, not only the ones added by this call.
            DisplayStoredMessages();
        }

        public static void DisplayStoredMessages()
        {
            NotificationManagerCM.ShowStoredMessages(NotificationType.NewJob, IntConstants.NEW_JOB_NOTIFICATION_ID,
                "New " + JobNameManager.PluralName, "You have been sent:", typeof(DummyNewJobActivity));
        }

        public static void ClearNewJobMessages()
        {
            // The rows are deleted before the cancel, so a later DisplayStoredMessages does not
            // show these jobs again.
            NotificationsTableManager.DeleteNotifications(NotificationType.NewJob);
            NotificationManagerCM.ClearNotification(IntConstants.NEW_JOB_NOTIFICATION_ID);
        }
    }
}
