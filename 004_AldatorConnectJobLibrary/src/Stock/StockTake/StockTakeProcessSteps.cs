/*
 * Three stock take steps, 0 to 2; each longer name is an alias sharing a value.
 */
namespace Aldator.Connect.JobLibrary.Stock.StockTake
{
    public enum StockTakeProcessSteps
    {
        NODATA,
        LOCATIONS,
        ITEMS,
        NoDataOnDevice = NODATA,
        ChooseLocationStage = LOCATIONS,
        ProcessLocationStage = ITEMS
    }
}
