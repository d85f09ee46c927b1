namespace Aldator.ConnectMobile4
{
    /// <summary>
    /// How often an alert raised with one of these is sent (AlertHandler.SendAlert's maximum
    /// count).
    /// </summary>
    public static class TAlertType
    {
        public const int Minor = 1;
    }
}
