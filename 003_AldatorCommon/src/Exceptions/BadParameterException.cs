using System.Text;

namespace Aldator.Common.Exceptions
{
    /// <summary>
    /// The alert code is always 3072.
    /// </summary>
    public class BadParameterException : AldatorBaseException
    {
        public string ParameterName
        {
            get { return m_ParameterName; }
        }
        public string ParameterValue
        {
            get { return m_ParameterValue; }
        }
        public string ParameterDescription
        {
            get { return m_ParameterDescription; }
        }

        private string m_ParameterName = "";
        private string m_ParameterValue = "";
        private string m_ParameterDescription = "";

        public BadParameterException(string aName, string aValue, string aDescription) :
            base(3072)
        {
            m_ParameterName = aName;
            m_ParameterValue = aValue;
            m_ParameterDescription = aDescription;
        }

        /// <summary>
        /// This hides the base Message rather than overriding it. Code holding the object as
        /// Exception or AldatorBaseException gets the base text with "[acN]", not these lines.
        /// </summary>
        public string Message
        {
            get
            {
                StringBuilder lMessage = new StringBuilder();

                lMessage.AppendLine("Parameter name: " + ParameterName);
                lMessage.AppendLine("Current value is: " + ParameterValue);
                lMessage.AppendLine("Description: " + ParameterDescription);

                return lMessage.ToString();
            }
        }
    }


}
