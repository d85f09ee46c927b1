/*
 * A template item's contract: type, name, job-sheet display flag, label and list-view fields are
 * read-only, while order, text, colour, page, asset data and the ReadOnly and ClassicTable flags
 * can be changed after creation.
 */
namespace JobSheetBuilder.TemplateWrapper
{
    public interface ITemplateWrapperItem
    {
        string Type { get; }
        string Name { get; }
        string DisplayOnJobSheet { get; }
        int JobSheetOrder { get; set; }
        string LabelText { get; }
        string TemplateText { get; set; }
        bool ReadOnly { get; set; }
        ListViewFields ListViewFields { get; }
        AssetsTemplateDataContainer AssetsTemplateData { get; set; }
        string TextColour { get; set; }
        string PageName { get; set; }
        bool ClassicTable { get; set; }
    }
}
