/*
 * Stock refresh statuses; NoChange is zero and the default, while NotSet is 8.
 */
namespace Aldator.Connect.JobLibrary.Stock.OrderRequest
{
    public enum StockRefreshStatus
    {
        NoChange,
        ToOrder,
        Cancel,
        ToCollect,
        ToReturn,
        ToUse,
        Used,
        Completed,
        NotSet
    }
}
