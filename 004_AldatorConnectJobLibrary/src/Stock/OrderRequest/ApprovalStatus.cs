namespace Aldator.Connect.JobLibrary.Stock.OrderRequest
{
    /// <summary>
    /// Approved is 0, so an unassigned status reads as Approved.
    /// </summary>
    public enum ApprovalStatus
    {
        Approved,
        AwaitingApproval,
        NotYetSent,
        SentButNotAcknowledged,
        AwaitingSendingToSupplier,
        DataConfirmationRequired,
        Denied,
        NotProcessed,
        // Other spellings of the statuses above, as some callers write them.
        NoRequired = Approved,
        NeedsApproval = AwaitingApproval,
        SentToServer = SentButNotAcknowledged,
        WaitingForClientToSend = NotYetSent,
        WaitingForServerToSend = AwaitingSendingToSupplier
    }
}
