/*
 * When a template query runs: Trigger, the default at 0, or FormLoad.
 */
namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    public enum TemplateQueryRunTime
    {
        Trigger,
        FormLoad
    }
}
