using System.Collections.Generic;
using System.Linq;

namespace JobSheetBuilder.TemplateWrapper
{
    /// <summary>
    /// Class AssetsTemplateDataContainer.
    /// </summary>
    public class AssetsTemplateDataContainer
    {
        /// <summary>
        /// The m_assets data
        /// </summary>
        private List<AssetsTemplateDataContainerItem> m_assetsData;
        /// <summary>
        /// Initializes a new instance of the <see cref="AssetsTemplateDataContainer"/> class.
        /// </summary>
        public AssetsTemplateDataContainer()
        {
            m_assetsData = new List<AssetsTemplateDataContainerItem>();
        }

        /// <summary>
        /// Gets the item for a template.
        /// </summary>
        /// <param name="templateName">The template name.</param>
        /// <returns>AssetsTemplateDataContainerItem.</returns>
        public AssetsTemplateDataContainerItem GetItemForTemplate(string templateName)
        {
            // Lookup ignores case, so "Default" and "default" find the same item; a null
            // templateName, or an item with a null TemplateName, throws here.
            return m_assetsData.FirstOrDefault(i => i.TemplateName.ToLower() == templateName.ToLower());
        }

        /// <summary>
        /// Adds the item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void AddItem(AssetsTemplateDataContainerItem item)
        {
            // Make sure we don't add duplicates
            if (m_assetsData.Count(n => n.TemplateName.ToLower() == item.TemplateName.ToLower()) == 0)
                m_assetsData.Add(item);
        }
    }

    /// <summary>
    /// Class AssetsTemplateDataContainerItem.
    /// </summary>
    public class AssetsTemplateDataContainerItem
    {
        /// <summary>
        /// Gets or sets the name of the template.
        /// </summary>
        /// <value>The name of the template.</value>
        public string TemplateName { get; set; }
        /// <summary>
        /// Gets or sets the labels.
        /// </summary>
        /// <value>The labels.</value>
        public Dictionary<string, string> Labels { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetsTemplateDataContainerItem"/> class.
        /// </summary>
        public AssetsTemplateDataContainerItem()
        {
            // Labels starts empty rather than null, so callers can add to it straight away.
            Labels = new Dictionary<string, string>();
        }
    }
}
