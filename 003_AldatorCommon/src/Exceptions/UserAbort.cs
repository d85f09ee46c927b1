/*
 * Alert-coded exception with the fixed message "User Abort".
 */
namespace Aldator.Common.Exceptions
{
    public class UserAbort : AldatorBaseException
    {
        public UserAbort(int aAlertCode) :
            base(aAlertCode, "User Abort")
        {}

    }
}
