namespace Aldator.Connect.JobLibrary.OneOfficeStock
{
    /// <summary>
    /// UsedOnJob is 0, the default for an unassigned pending change.
    /// </summary>
    public enum PendingChangeType
    {
        UsedOnJob,
        AwaitingWOSend,
        AwaitingWOReturn,
        ServerReturn,
        ReceiptRequest,
        // The names StockUsed gives: stock used on a job, stock to write off before and after
        // the write-off request is sent. A joined value is stored by the name its ToString gives
        // (under Mono the later one); either name reads back as the same value.
        SpecialOrder = UsedOnJob,
        Order = AwaitingWOSend,
        WriteOffRequest = AwaitingWOReturn
    }
}
