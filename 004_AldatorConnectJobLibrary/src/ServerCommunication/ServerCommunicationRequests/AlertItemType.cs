namespace Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests
{
    /// <summary>
    /// How often an alert raised while processing a server reply is sent (AlertHandler.SendAlert's
    /// maximum count).
    /// </summary>
    public static class AlertItemType
    {
        public const int Error = 3;
        public const int Critical = 5;
    }
}
