namespace Aldator.Connect.JobLibrary.TemplateProcessing.CustomControlDataStructures.TaskSurveyControl
{
    /// <summary>
    /// This deals with states of the groups, 
    /// Either used or not or part used.
    /// </summary>
    public enum EGroupStatus
    {
        /// <summary>
        /// the group has been created, part fields work but
        /// the user has not started using the group
        /// </summary>
        notstarted,

        /// <summary>
        /// This is set when the user has taken data that they wish to
        /// use.  It means that if they should let go of the Job, leave it 
        /// or close the app, or data is purged the data in this group will be used.
        /// </summary>
        started,

        /// <summary>
        /// This deals with the state when the digital signature has been processed. 
        /// If the user tries to edit the interface will block them, and no data from 
        /// the spreadsheet part will be sent to the server.
        /// </summary>
        completed,
        HasErrors,
        Completed = completed,
        Complete = completed
    }
}
