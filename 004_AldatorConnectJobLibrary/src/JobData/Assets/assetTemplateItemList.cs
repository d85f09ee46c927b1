using System.Collections.Generic;

namespace Aldator.Connect.JobLibrary.JobData.Assets
{
    /// <summary>
    /// A list of asset template items.
    /// </summary>
    public class AssetTemplateItemList : List<AssetTemplateItem>
    {
        /// <summary>
        /// A list of template items with no extra behaviour.
        /// </summary>
        public AssetTemplateItemList()
            : base()
        {
        }
    }
}
