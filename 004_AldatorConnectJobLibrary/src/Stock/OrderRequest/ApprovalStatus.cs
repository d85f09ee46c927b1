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
        NoRequired,
        DataConfirmationRequired,
        Denied,
        NeedsApproval,
        NotProcessed,
        SentToServer,
        WaitingForClientToSend,
        WaitingForServerToSend
    }
}
