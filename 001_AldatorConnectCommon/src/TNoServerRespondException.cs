/*
 * Derives from TServerException and passes the alert code and ConnectMessage response straight to
 * the base constructor, with no added state.
 */
using Aldator.Connect.Common.ServerCommunication;

namespace Aldator.Connect.Common
{
	public class TNoServerRespondException : TServerException
    {
        public TNoServerRespondException(int aAlertCode, ConnectMessage aServerResponse) :
            base(aAlertCode, aServerResponse)
        {
        }
    }
}
