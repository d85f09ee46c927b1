namespace Aldator.ConnectMobile4.Support
{
    /// <summary>
    /// How often an alert raised with one of these is sent (AlertHandler.SendAlert's maximum
    /// count).
    /// </summary>
    public static class EConnectAlertType
    {
        public const int Error = 3;
    }
}
