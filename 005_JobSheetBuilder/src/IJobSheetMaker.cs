/*
 * A job sheet maker returns stock used, job history and stock ordered as strings, from matched
 * template data and an element location.
 */
namespace JobSheetBuilder
{
    public interface IJobSheetMaker
    {
        string GetStockUsedValue(MatchedTemplateData data, ElementLocation elementLocation);
        string GetJobHistoryValue(MatchedTemplateData data, ElementLocation elementLocation);
        string GetStockOrderedValue(MatchedTemplateData data, ElementLocation elementLocation);
    }
}
