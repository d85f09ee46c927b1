using Android.Graphics;
using Aldator.Connect.JobLibrary.OneOfficeStock;
namespace Aldator.ConnectMobile4.Stock.CParts
{
    /// <summary>
    /// OrderOnlyInJob, not ReadOnly, is value 0 and thus the default.
    /// </summary>
    public enum PartsActivityMode { OrderOnlyInJob, OrderOnlyNoJob, JobViewArrived, ReadOnly } //these are put in lowest common namespace, as CStockTransferActivity requires access to them.
    public enum PartsLookUpOptions { UsedExistingItem, SpecialOrder, CreditCardOrder };
}
