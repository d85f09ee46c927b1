using System.Xml;
using Aldator.Common;
using Aldator.Connect.JobLibrary;
using Aldator.ConnectMobile4.UserMessages;

namespace Aldator.ConnectMobile4.Notifications
{
    /// <summary>
    /// The new-messages notification: the messages the server sends are shown together in one
    /// notification, which opens the message list; reading the messages (or dismissing the
    /// notice, through DummyDeleteActivity) clears the stored message notices.
    /// </summary>
    public static class MessagesNotification
    {
        public static void ShowNewMessagesNotification(XmlElement data)
        {
            foreach (XmlNode xMessage in XMLFuncs.FindNodes("message", data))
            {
                NotificationsTableManager.StoreNotification(new NotificationTableRow()
                {
                    Entereddt = TConverting.GetCurrentDT(),
                    Message = XMLFuncs.ReadSingleNodeValue(xMessage, "fromname", "") + ": " + XMLFuncs.ReadSingleNodeValue(xMessage, "text", ""),
                    JobId = TConverting.ToInt(XMLFuncs.ReadSingleNodeValue(xMessage, "jobid", "0")),
                    Type = NotificationType.Message
                });
            }

            NotificationManagerCM.ShowStoredMessages(NotificationType.Message, IntConstants.MESSAGES_NOTIFICATION_ID,
                "New Messages", "You have been sent:", typeof(DummyDeleteActivity), typeof(MessagesList), "messages");
        }

        public static void ClearNewMessages()
        {
            NotificationsTableManager.DeleteNotifications(NotificationType.Message);
            NotificationManagerCM.ClearNotification(IntConstants.MESSAGES_NOTIFICATION_ID);
        }
    }
}
