/*
 * Stock take modes: Count, value 0, or Check, value 1.
 */
namespace Aldator.Connect.JobLibrary.Stock.StockTake
{
    public enum StockTakeMode
    {
        Count,
        Check
    }
}
