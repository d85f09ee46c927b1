namespace Aldator.Connect.Common
{
    /// <summary>
    /// Alert codes of the template processing code (in JobLibrary, its only user).
    /// </summary>
    public static class EAlarms
    {
        public const int OCTemplateProcessingError = 7181;
        public const int UnknownCustomControl = 7182;
    }

    /// <summary>
    /// How often an alert raised with one of these is sent (AlertHandler.SendAlert's maximum
    /// count).
    /// </summary>
    public static class Alert
    {
        public static class ErrorLevels
        {
            public const int Error = 3;
        }
    }

    /// <summary>
    /// Level of an alert (AlertHandler.SendAlert's kind); in JobLibrary, the lowest part that
    /// uses it.
    /// </summary>
    public enum EAlertLevel
    {
        Error,
        WARNING
    }
}
