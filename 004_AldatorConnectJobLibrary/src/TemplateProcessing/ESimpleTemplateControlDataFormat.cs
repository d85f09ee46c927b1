/*
 * Data formats for a simple template control: Text, XML or CData.
 */
namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    public enum ESimpleTemplateControlDataFormat
    {
        Text,
        XML,
        CData
    }
}
