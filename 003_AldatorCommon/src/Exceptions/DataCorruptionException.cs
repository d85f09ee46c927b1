/*
 * Alert-coded exception that names the corrupted data in DataName. It sets no message, so Message
 * shows only the default exception text with the code suffix.
 */
namespace Aldator.Common.Exceptions
{
    public class DataCorruptionException : AldatorBaseException 
    {
        public string DataName
        {
            get { return m_DataName; }
            set { m_DataName = value; }
        }
        private string m_DataName = "";

        public DataCorruptionException(string aDataName, int aAlertCode) :
            base(aAlertCode)
        {
            m_DataName = aDataName;
        }
    }
}
