/*
 * Alert-coded exception whose message is "Unsupported feature: " followed by the given name.
 */
namespace Aldator.Common.Exceptions
{
    public class UnsupportedFeauture : AldatorBaseException
    {
        public UnsupportedFeauture(int aAlertCode, string aFeautureName):
            base(aAlertCode, "Unsupported feature: " + aFeautureName)
        { }
    }
}
