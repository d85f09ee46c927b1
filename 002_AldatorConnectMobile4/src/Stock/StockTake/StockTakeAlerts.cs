namespace Aldator.ConnectMobile4.Stock.StockTake
{
    /// <summary>
    /// How often an alert raised with one of these is sent (AlertHandler.SendAlert's maximum
    /// count).
    /// </summary>
    public static class AlertTypeEnum
    {
        public const int ERROR = 3;
        public const int EXCEPTION = 3;
    }

    /// <summary>
    /// How often an alert raised with one of these is sent (AlertHandler.SendAlert's maximum
    /// count).
    /// </summary>
    public static class EAlertServerity
    {
        public const int Error = 3;
    }
}
