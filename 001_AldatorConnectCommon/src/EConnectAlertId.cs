namespace Aldator.Connect.Common
{
    /// <summary>
    /// Kind of a settings alert, passed to AlertHandler.SendAlert as its Enum argument.
    /// </summary>
    public enum EConnectAlertId
    {
        Error,
        Warning
    }
}
