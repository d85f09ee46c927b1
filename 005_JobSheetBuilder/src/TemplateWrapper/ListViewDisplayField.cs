/*
 * Pairs a display name with a template name, both fixed at construction because their setters are
 * private.
 */
namespace JobSheetBuilder.TemplateWrapper
{
    public class ListViewDisplayField
    {
        private string m_displayName;
        private string m_templateName;

        public string DisplayName
        {
            get => m_displayName;
            private set => m_displayName = value;
        }

        public string TemplateName
        {
            get => m_templateName;
            private set => m_templateName = value;
        }

        public ListViewDisplayField(string displayName, string templateName)
        {
            m_displayName = displayName;
            m_templateName = templateName;
        }
    }
}
