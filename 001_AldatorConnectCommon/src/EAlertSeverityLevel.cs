namespace Aldator.Connect.Common
{
    /// <summary>
    /// Severity of an alert, passed to AlertHandler.SendAlert as its Enum argument.
    /// </summary>
    public enum EAlertSeverityLevel
    {
        HardFault
    }
}
