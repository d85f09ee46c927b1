namespace Aldator.Connect.Common.UserMessages
{
    /// <summary>
    /// Outcome of a stock data reset: whether it was done, whether its request still waits in the
    /// queue, and the text told to the user or sender.
    /// </summary>
    public class ResetStockFeedback
    {
        public bool WasStockReset { get; set; }
        public bool IsStockResetInQueue { get; set; }
        public string Feedback { get; set; } = "";
    }
}
