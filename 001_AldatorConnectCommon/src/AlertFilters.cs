namespace Aldator.Connect.Common
{
    /// <summary>
    /// Passed as the most times an alert code is sent (SendAlert's aMaxAmount), so an alert
    /// raised while the log itself is written cannot repeat without end.
    /// </summary>
    public enum AlertFilters
    {
        JustWriteAlert = 1,
        LevelWarning = 2
    }
}
