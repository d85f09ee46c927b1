/*
 * Stores the logged-in user's id in shared preferences, sends users to the log-in screen when
 * log-in is forced, and builds the user-session messages for log-in and log-out. GetLoggedInUser
 * and SetLoggedInUser share the LoggedInUser key, and an empty string stands for no user.
 */
using System.Text;
using Aldator.Common.DataStorage;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common.ServerCommunication;
using Android.Content;
using Android.OS;
using Aldator.ConnectMobile4.StartUpCloseRoutines;

namespace Aldator.ConnectMobile4.UserProtection.LoggingInOut
{
    public static class UserSessionManager
    {
        public static string GetLoggedInUser()
        {
            AppStorage appStorage = AppStorage.GetAppStorageInstance();
            // Until the shared preferences manager exists, reads return an empty id and writes are
            // dropped.
            if (appStorage.SharedPreferencesManager == null)
            {
                return "";
            }
            return appStorage.SharedPreferencesManager.GetString("LoggedInUser", "");
        }


        public static void SetLoggedInUser(string userId)
        {
            AppStorage appStorage = AppStorage.GetAppStorageInstance();
            if (appStorage.SharedPreferencesManager == null)
            {
                return;
            }
            appStorage.SharedPreferencesManager.PutString("LoggedInUser", userId);
        }

        public static bool LogInRequired(Context context)
        {
            // When log-in is forced, opens LogInActivity with ClearTop and an empty date extra and
            // returns true. Otherwise it opens nothing and returns false.
            if (TUserSessionSettings.LogInForced == true)
            {
                Intent intent = new Intent();
                Bundle bundle = new Bundle();
                bundle.PutString("date", "");
                intent.PutExtras(bundle);
                intent.SetFlags(ActivityFlags.ClearTop);
                intent.SetClass(context, typeof(LogInActivity));
                context.StartActivity(intent);
                return true;
            }
            return false;
        }

        public static ConnectMessage CreateUserSessionMessage(TUserList aLoggedUsers, EMessageType aMessageType)
        {
            string customCommandName = "";
            // Only LogIN and LogOUT map to a custom command name; any other message type throws
            // UnknownEnumeration.
            switch (aMessageType)
            {
                case EMessageType.LogIN:
                    customCommandName = "LOGIN";
                    break;
                case EMessageType.LogOUT:
                    customCommandName = "LOGOUT";
                    break;
                default:
                    throw new Aldator.Common.Exceptions.UnknownEnumeration(4024, aMessageType);
            }
            ConnectMessage connectMessage = BaseHttpFuncs.CreateConnectMessage("USERSESSION", customCommandName, "", "", "", "");
            connectMessage.CHeader.CCommandList.Custom = true;
            // The payload is a data element holding a users element with one user child per entry.
            // For example, one user produces data/users/user with UserID and UserName beneath it.
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement node = xmlDoc.CreateElement("data");
            XmlNode userListNode = Common.XMLFuncs.WriteNode(xmlDoc, node, "users", "");
            aLoggedUsers.SaveToXML(xmlDoc, userListNode);
            connectMessage.CData.XMLData = node;
            return connectMessage;
        }



        
    }
}
