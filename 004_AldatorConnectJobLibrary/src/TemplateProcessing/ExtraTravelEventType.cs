namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    /// <summary>
    /// Start is 0, so an unassigned event type reads as Start and begins extra travel.
    /// </summary>
    public enum ExtraTravelEventType
    {
        /// <summary>
        /// This counts as 'extra travel' and starts at the time
        /// prior to travelling.
        /// </summary>
        Start,
        /// <summary>
        /// This stops extra travel and starts to travel just prior
        /// to the activity that will actually call to the customer. 
        /// </summary>
        Stop
    }
}
