/*
 * Server exception built from an alert code alone: it gives the base a null response and overrides
 * Message with fixed text.
 */
namespace Aldator.Connect.Common
{
    public class TServerBusy503 : TServerException
    {
        public TServerBusy503(int aAlertCode)
            : base(aAlertCode, null)
        {
        }

        public override string Message
        {
            get { return "Server Busy (503)"; }
        }
    }
}
