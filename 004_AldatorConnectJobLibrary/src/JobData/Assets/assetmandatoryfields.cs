using System.Collections.Generic;
using System.Linq;

namespace Aldator.Connect.JobLibrary.JobData.Assets
{
    /// <summary>
    /// A list of mandatory fields
    /// </summary>
    public class AssetMandatoryFields
    {
        private List<AssetMandatoryField> m_mandatoryFields;

        #region Constructors

        /// <summary>
        /// Creates an empty list of mandatory fields
        /// </summary>
        public AssetMandatoryFields()
        {
            m_mandatoryFields = new List<AssetMandatoryField>();
        }

        #endregion Constructors

        /// <summary>
        /// Gets the number of items in the list
        /// </summary>
        public int Count
        {
            get
            {
                return m_mandatoryFields.Count;
            }
        }

        /// <summary>
        /// Adds an item to the list
        /// </summary>
        /// <param name="controlName">The name of the control</param>
        /// <param name="templateName">The name of the template</param>
        public void AddItem(string controlName, string templateName)
        {
            // Names are stored in lower case and duplicates are ignored, which keeps at most one
            // entry per pair so that SingleOrDefault cannot throw.
            if (m_mandatoryFields.SingleOrDefault(t => t.ControlName == controlName.ToLower() && t.TemplateName == templateName.ToLower()) == null)
            {
                m_mandatoryFields.Add(new AssetMandatoryField(templateName.ToLower(), controlName.ToLower()));
            }
        }

        /// <summary>
        /// Checks if a control is mandatory in a template
        /// </summary>
        /// <param name="controlName">The name of the control</param>
        /// <param name="template">The template name</param>
        /// <returns>True if the control was found in the template</returns>
        public bool IsItemPresent(string controlName, string template)
        {
            // The lookup ignores case because the stored names are already lower case. A null
            // controlName or template throws here.
            return m_mandatoryFields.SingleOrDefault(t => t.ControlName == controlName.ToLower() && t.TemplateName == template.ToLower()) != null;
        }
    }
}
