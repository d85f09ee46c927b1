namespace Aldator.Connect.JobLibrary.JobData.Assets
{
    /// <summary>
    /// Holds mandatory fields for each template
    /// </summary>
    public class AssetMandatoryField
    {
        private string m_templateName;

        /// <summary>
        /// Gets the name of the template where the mandatory field is
        /// </summary>
        public string TemplateName
        {
            get
            {
                return m_templateName;
            }

            set
            {
                m_templateName = value;
            }
        }

        private string m_controlName;

        /// <summary>
        /// Gets the name of the control that is mandatory in a template
        /// </summary>
        public string ControlName
        {
            get
            {
                return m_controlName;
            }

            set
            {
                m_controlName = value;
            }
        }

        /// <summary>
        /// Creates a new mandatory field item
        /// </summary>
        /// <param name="templateName">The name of the template where the control is</param>
        /// <param name="controlName">The name of the control that is mandatory</param>
        public AssetMandatoryField(string templateName, string controlName)
        {
            // AddItem passes both names in lower case, so IsItemPresent compares them against the
            // lowered form of its arguments.
            this.TemplateName = templateName;
            this.ControlName = controlName;
        }
    }
}
