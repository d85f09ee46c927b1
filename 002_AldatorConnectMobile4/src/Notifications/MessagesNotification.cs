using Aldator.Connect.JobLibrary;

namespace Aldator.ConnectMobile4.Notifications
{
    /// <summary>
    /// The new-messages notification: reading the messages (or dismissing the notice) clears the
    /// stored message notices.
    /// </summary>
    public static class MessagesNotification
    {
        public static void ClearNewMessages()
        {
            NotificationsTableManager.DeleteNotifications(NotificationType.Message);
            NotificationManagerCM.ClearNotification(IntConstants.MESSAGES_NOTIFICATION_ID);
        }
    }
}
