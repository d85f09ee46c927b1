namespace Aldator.Connect.JobLibrary.TemplateProcessing.CustomControlDataStructures.TaskSurveyControl
{
    /// <summary>
    /// When we follow up a previous survey, we can add data from:
    /// The listView data.
    /// a selectied survey.
    /// </summary>
    public enum InitialSurveyDataSource
    {
        /// <summary>
        /// NotSet is 0, the value held before a source is chosen.
        /// </summary>
        NotSet,
        ListView,
        SurveyControl
    }
}
