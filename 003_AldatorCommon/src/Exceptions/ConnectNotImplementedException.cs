/*
 * Alert-coded exception for an operation that is not implemented; it passes no message to the
 * base.
 */
namespace Aldator.Common.Exceptions
{
    public class ConnectNotImplementedException : AldatorBaseException
    {
        public ConnectNotImplementedException(int aAlertCode)
            : 
            base(aAlertCode)
        { 
        }
    }
}
