namespace Aldator.Connect.JobLibrary.JobData.Assets
{
    /// <summary>
    /// Manages an item from an asset template. Each control from a template is saved as an
    /// AssetTemplateItem and we can have a list of these for the entire asset template.
    /// </summary>
    public class AssetTemplateItem
    {
        private string m_key;

        private string m_value;

        public string Key
        {
            get
            {
                return m_key;
            }

            set
            {
                m_key = value;
            }
        }

        public string Value
        {
            get
            {
                return m_value;
            }

            set
            {
                m_value = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the AssetTemplateItem class.
        /// </summary>
        /// <param name="key">The field key.</param>
        /// <param name="value">The field value.</param>
        public AssetTemplateItem(string key, string value)
        {
            m_key = key;
            m_value = value;
        }
    }
}
