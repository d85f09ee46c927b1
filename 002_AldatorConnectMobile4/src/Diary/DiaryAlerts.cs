namespace Aldator.ConnectMobile4.Diary
{
    /// <summary>
    /// Alert codes raised by the diary screens.
    /// </summary>
    public static class AlertMessageManager
    {
        public const int PostLoadEscalation = 7232;
    }

    /// <summary>
    /// How often an alert raised with one of these is sent (AlertHandler.SendAlert's maximum
    /// count).
    /// </summary>
    public static class EDBErrorSeverity
    {
        public const int Minor = 1;
    }
}
