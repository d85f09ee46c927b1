/*
 * Exposes company, user, server address and port by reading and writing fields of the shared
 * TSetupBase.User object, and moves that object to and from storage through TSharedPrefSetupBase
 * with Load and Save.
 */
using Aldator.Connect.Common;

namespace Aldator.ConnectMobile4.StartUpCloseRoutines
{
    public class TStartUpInterfaceInstance : IStartUpInterface
    {
        public string CompanyID { get => TSetupBase.User.CompanyID; set => TSetupBase.User.CompanyID = value; }
        public string UserID { get => TSetupBase.User.UserID; set => TSetupBase.User.UserID = value; }
        public string ServerAddress { get => TSetupBase.User.ServerURL; set => TSetupBase.User.ServerURL = value; }
        public string ServerPort { get => TSetupBase.User.ServerPort; set => TSetupBase.User.ServerPort = value; }

        public void Load()
        {
            // This swaps in a new shared user object, so the properties reflect stored values only
            // after Load has run.
            TSetupBase.User = TSharedPrefSetupBase.GetUserFromRegistry();
        }

        public void Save()
        {
            TSharedPrefSetupBase.SetUserInfoIntoRegistry();
        }
    }
}
