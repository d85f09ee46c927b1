namespace Aldator.ConnectMobile4.JobActivities.Tasks
{
    /// <summary>
    /// Request codes of the screens the task look-up opens for a result.
    /// </summary>
    public enum ACTIVITIES
    {
        ACTIVITY_TASKLOOKUP_ADD = IntConstants.ADD_CODE
    }
}
