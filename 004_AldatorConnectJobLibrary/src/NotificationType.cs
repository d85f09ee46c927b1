/*
 * Kinds of notification, numbered from Message at 0; NotSet and None are separate values, 9 and
 * 11, not aliases.
 */
namespace Aldator.Connect.JobLibrary
{
	public enum NotificationType
	{
        Message,
        JobUpdated,
        NewJob,
        StockStatus,
        Stock,
        JobRemoved,
        StockNeedsTransferring,
        OOStockNeedsTransferring,
        TransferredStockToPickUp,
        NotSet,
        FetchStock,
        None
    }
}
