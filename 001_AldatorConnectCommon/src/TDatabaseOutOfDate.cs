/*
 * Derives from TServerNotOKResponse and passes the alert code and ConnectMessage response
 * unchanged to the base constructor, adding no members.
 */
using Aldator.Connect.Common.ServerCommunication;

namespace Aldator.Connect.Common
{
    public class TDatabaseOutOfDate : TServerNotOKResponse
    {
        public TDatabaseOutOfDate(int aAlertCode, ConnectMessage aServerResponse)
            : base(aAlertCode, aServerResponse)
        {
        }
    }
}
