using System.Collections.Generic;

namespace Aldator.ConnectMobile4.Templates.TemplateForms
{
    /// <summary>
    /// DataContainer to be used in Templates
    /// </summary>
    public class PersistDataContainer : List<PersistDataItem>
    {
        
    }

    /// <summary>
    /// Provides a container Item to store Names and Values pairs
    /// </summary>
    public class PersistDataItem
    {
        /// <summary>
        /// Key Name for the Item
        /// </summary>
        public string ItemName { get; set; }

        /// <summary>
        /// Value for the Item Key
        /// </summary>
        public string ItemValue { get; set; }

    }
}
