/*
 * Alert-coded exception describing a missing or bad data value by its name, current value and
 * description.
 */
using System.Text;

namespace Aldator.Common.Exceptions
{
    public class DataMissingValue : AldatorBaseException
    {
        public string ValueName
        {
            get { return m_ValueName; }
        }
        public string Value
        {
            get { return m_Value; }
        }
        public string ValueDescription
        {
            get { return m_ValueDescription; }
        }

        private string m_ValueName = "";
        private string m_Value = "";
        private string m_ValueDescription = "";

        public DataMissingValue(string aValueName, string aValue, string aValueDescription, int aAlertCode) :
            base(aAlertCode)
        {
            m_Value = aValue;
            m_ValueDescription = aValueDescription;
            m_ValueName = aValueName;
        }

        /// <summary>
        /// This hides the base Message rather than overriding it, so only a reference typed as
        /// DataMissingValue gets these three lines: "Value name: Qty", "Current value is: " and
        /// "Description: ...". Held as Exception, it shows the default text with the alert code
        /// instead.
        /// </summary>
        public string Message
        {
            get
            {
                StringBuilder lMessage = new StringBuilder();

                lMessage.AppendLine("Value name: " + ValueName);
                lMessage.AppendLine("Current value is: " + Value);
                lMessage.AppendLine("Description: " + ValueDescription);

                return lMessage.ToString();
            }
        }
    }
}
