/*
 * Callback that gives a code and a quantity, plus the pop-up that set them.
 */
namespace Aldator.ConnectMobile4.Stock.StockTake
{
    public interface IStockTakeQtyPopUpCallBack
    {
        void QtySet(string code, float qty, StockTakeQtyPopUp caller);
    }
}
