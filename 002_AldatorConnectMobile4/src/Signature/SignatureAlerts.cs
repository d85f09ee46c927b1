namespace Aldator.ConnectMobile4.Signature
{
    /// <summary>
    /// How often an alert raised with one of these is sent (AlertHandler.SendAlert's maximum
    /// count).
    /// </summary>
    public static class MessageType
    {
        public const int Warning = 2;
    }

    /// <summary>
    /// How often an alert raised with one of these is sent (AlertHandler.SendAlert's maximum
    /// count).
    /// </summary>
    public static class EAlertDestination
    {
        public const int ALL = 3;
    }
}
