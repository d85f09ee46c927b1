namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    /// <summary>
    /// StartedTravelling is 0 and is the default. Values follow declaration order, so inserting a
    /// new type renumbers every later link type.
    /// </summary>
    public enum ProcessingFlowLinkType
    {
        /// <summary>
        /// This is the initial and most common start for a job, when the engineer is
        /// beginning travel to site
        /// </summary>
        StartedTravelling,

        /// <summary>
        /// This represents that the engineer arrived at the job
        /// </summary>
        Arrived,

        /// <summary>
        /// This represents that the engineer has left the site
        /// </summary>
        Done,

        /// <summary>
        /// This is usually the last batch of closing premilinaries
        /// </summary>
        FinishDay,

        /// <summary>
        /// This is called daily, usually at the start of the day to finalise any activities
        /// for the prior day
        /// </summary>
        Daily
    }
}
