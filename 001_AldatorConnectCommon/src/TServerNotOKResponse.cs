/*
 * Exception for a server reply that was not OK, whose Message is the Result text from that reply's
 * header.
 */
using Aldator.Connect.Common.ServerCommunication;

namespace Aldator.Connect.Common
{
	public class TServerNotOKResponse : TServerException
	{
		public TServerNotOKResponse (int aAlertCode, ConnectMessage aServerResponse) : base (aAlertCode, aServerResponse) {}

		public string ServerMessage {
			get {
				// Gives an empty string when the response or its header is missing.
				if (ServerResponse != null && ServerResponse.CHeader != null) {
					return ServerResponse.CHeader.Result;
				}
				return "";
			}
		}

		public override string Message {
			get {
				return ServerMessage;
			}
		}
	}
}
