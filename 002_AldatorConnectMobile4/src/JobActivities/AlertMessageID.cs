namespace Aldator.ConnectMobile4.JobActivities
{
    /// <summary>
    /// Alert codes raised by the job screens.
    /// </summary>
    public static class AlertMessageID
    {
        public const int ErrorClearingAlertsWithNoTMPLArguments = 7230;
    }
}
