/*
 * Derives from TServerNotOKResponse and forwards the alert code and ConnectMessage response to the
 * base constructor unchanged, adding no members.
 */
using Aldator.Connect.Common.ServerCommunication;

namespace Aldator.Connect.Common
{
    public class TServerUserDoesntExists : TServerNotOKResponse
    {
        public TServerUserDoesntExists(int aAlertCode, ConnectMessage aServerResponse)
            : base(aAlertCode, aServerResponse)
        {
        }
    }
}
