namespace Aldator.ConnectMobile4.OneOfficeStock.Return
{
    /// <summary>
    /// Alert codes raised by the One Office Stock return and level screens.
    /// </summary>
    public enum AppErrors
    {
        StockReturnsProblem = 7220,
        StockReturnsStockConfirmationBreakdownsProblem = 7221,
        StockReturnsOnCreateMenuProblem = 7222,
        OOStockLevelsMenuItemSelectedProblem = 7223,
        OOStockLevelsOnCreateProblem = 7224,
        OOStockLevelsClickRowProblem = 7225,
        StockReturnsUserChoseToPickUpAllProblem = 7226,
        StockReturnsUserChoseToReturnAllProblem = 7227,
        StockReturnsqtyEditTextChangedProblem = 7228,
        qtyMinusButton_ClickProblem = 7229
    }
}
