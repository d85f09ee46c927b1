using Aldator.Connect.JobLibrary.OneOfficeStock;
using Aldator.Connect.JobLibrary.Stock.OrderRequest;

namespace Aldator.ConnectMobile4.OneOfficeStock.Used
{
    public interface IStockUsedDetailsPopUpCallBack
    {
        /// <summary>
        /// Adding starts from a StockOrderRequest and editing from a PendingChange; qty is a float,
        /// so fractions are allowed.
        /// </summary>
        void AddReturned(StockOrderRequest product, float qty, string misuseAbuse, string usedForResource);
        void EditReturned(PendingChange item, float qty, string misuseAbuse, string usedForResource);
    }

    public enum OOStockUsedMode
    {
        UsedInJob,
        RequestReturn,
        // Stock used on a job goes to the office as a special order; the screen names the mode so.
        SpecialOrder = UsedInJob
    }
}
