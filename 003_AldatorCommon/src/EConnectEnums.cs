/*
 * Message-type and authorization-level enums; later names alias earlier values.
 */
namespace Aldator.Common
{
	public enum  EConnectMessageType
	{
		request,
		Request
	}

	public enum EAuthLevel
	{
		AuthLevel1,
		AuthLevel2,
		NoAuthorization = AuthLevel1,
		AuthorizationLevel1 = AuthLevel2
	}
}
