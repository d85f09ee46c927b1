namespace Aldator.Common
{
    /// <summary>
    /// Kind of alert a caller raises through AlertHandler.SendAlert; ERROR_POPUP and WarningAlert
    /// are other names the code gives Error and Warning.
    /// </summary>
    public enum EAlertType
    {
        Error,
        Warning,
        Debug,
        ETYPE_EFFECT_OPERATION,
        ResolvedAndResponseNotRequired,
        ERROR_POPUP = Error,
        WarningAlert = Warning
    }

    /// <summary>
    /// Severity of an alert, lowest first.
    /// </summary>
    public enum EAlertSeverity
    {
        WARNING,
        ERROR,
        eHIGH
    }
}
