/*
 * Derives from TServerNotOKResponse and passes the alert code and ConnectMessage response
 * unchanged to the base, declaring nothing more.
 */
using Aldator.Connect.Common.ServerCommunication;

namespace Aldator.Connect.Common
{
    public class TServerUserNotExternal : TServerNotOKResponse
    {
        public TServerUserNotExternal(int aAlertCode, ConnectMessage aServerResponse)
            : base(aAlertCode, aServerResponse)
        {
        }
    }
}
