/*
 * Yes, No or NotSet; notset and Unknown are aliases, both equal to NotSet, 0.
 */
namespace Aldator.Connect.JobLibrary.TemplateProcessing.CustomControlDataStructures.TaskSurveyControl
{
    public enum AnotherSurveyVisitRequired
    {
        NotSet,
        Yes,
        No,
        notset = NotSet,
        Unknown = NotSet
    }
}
