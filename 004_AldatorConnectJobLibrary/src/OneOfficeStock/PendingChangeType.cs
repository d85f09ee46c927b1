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
        SpecialOrder,
        Order,
        WriteOffRequest
    }
}
