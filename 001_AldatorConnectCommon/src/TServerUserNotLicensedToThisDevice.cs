/*
 * Derives from TServerNotOKResponse and forwards its alert code and ConnectMessage response to the
 * base constructor unchanged, adding no other members.
 */
using Aldator.Connect.Common.ServerCommunication;

namespace Aldator.Connect.Common
{
	public class TServerUserNotLicensedToThisDevice : TServerNotOKResponse
    {
        public TServerUserNotLicensedToThisDevice(int aAlertCode, ConnectMessage aServerResponse)
            : base(aAlertCode, aServerResponse)
        {
        }
    }
}
