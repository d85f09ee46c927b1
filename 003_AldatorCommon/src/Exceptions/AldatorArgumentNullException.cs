/*
 * Exception for a null argument that records the parameter name and builds its message from it,
 * for example "Null value for parameter [order]" followed by the alert-code suffix added by the
 * base.
 */
namespace Aldator.Common.Exceptions
{
    public class AldatorArgumentNullException : AldatorBaseException
    {
        public string ParameterName
        {
            get { return m_ParameterName; }
            private set { m_ParameterName = value; }
        }
        private string m_ParameterName = string.Empty;

        public AldatorArgumentNullException(string aParameterName, int aAlertCode) :
            base(aAlertCode, "Null value for parameter [" + aParameterName + "]")
        {
            ParameterName = aParameterName;
        }
    }
}
