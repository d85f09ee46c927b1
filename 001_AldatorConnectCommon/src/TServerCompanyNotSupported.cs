/*
 * Derives from TServerNotOKResponse and hands the alert code and ConnectMessage response to the
 * base constructor, adding nothing else.
 */
using Aldator.Connect.Common.ServerCommunication;

namespace Aldator.Connect.Common
{
	public class TServerCompanyNotSupported : TServerNotOKResponse
	{
		public TServerCompanyNotSupported(int aAlertCode, ConnectMessage aServerResponse)
			: base(aAlertCode, aServerResponse)
		{
		}
	}
}
