/*
 * Groups the five display-field lists of a template item with an asset template name.
 */
using System.Collections.Generic;

namespace JobSheetBuilder.TemplateWrapper
{
    public class ListViewFields
    {
        public List<ListViewDisplayField> ListViewDisplayFields { get; set; }
        public List<ListViewDisplayField> AndroidDisplayFields { get; set; }
        public List<ListViewDisplayField> AndroidExtraDisplayFields { get; set; }
        public List<ListViewDisplayField> AndroidChildDisplayFields { get; set; }
        public List<ListViewDisplayField> AndroidChildExtraDisplayFields { get; set; }
        public string AssetTemplateName { get; set; }
        /// <summary>
        /// Every list starts empty rather than null, but AssetTemplateName is left null, and
        /// callers can replace any list, null included, through the public setters.
        /// </summary>
        public ListViewFields()
        {
            ListViewDisplayFields = new List<ListViewDisplayField>();
            AndroidDisplayFields = new List<ListViewDisplayField>();
            AndroidExtraDisplayFields = new List<ListViewDisplayField>();
            AndroidChildExtraDisplayFields = new List<ListViewDisplayField>();
            AndroidChildDisplayFields = new List<ListViewDisplayField>();
        }
    }
}
