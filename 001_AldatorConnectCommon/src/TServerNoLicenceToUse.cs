/*
 * Derives from TServerNotOKResponse and passes its alert code and ConnectMessage response
 * unchanged to the base constructor, with no members.
 */
using Aldator.Connect.Common.ServerCommunication;

namespace Aldator.Connect.Common
{
    public class TServerNoLicenceToUse : TServerNotOKResponse
    {
        public TServerNoLicenceToUse(int aAlertCode, ConnectMessage aServerResponse)
            : base(aAlertCode, aServerResponse)
        {
        }
    }
}
