/*
 * Event data for stock pick-up updates, carrying either the parts that changed or, from the
 * parameterless constructor, only ForceUpdate set to true.
 */
using System;
using Aldator.Connect.JobLibrary.Stock.OrderRequest;
using Aldator.Connect.Common;

namespace Aldator.Connect.JobLibrary.Stock.StockPickUp
{
    public class StockPickUpUpdatedArgs : EventArgs
    {
        public PartInProgressList UpdatedParts
        {
            get;
            private set;
        }

        public bool ForceUpdate;

        public StockPickUpUpdatedArgs(PartInProgressList aUpdatedParts)
        {
            this.UpdatedParts = aUpdatedParts;
        }

        public StockPickUpUpdatedArgs()
        {
            this.ForceUpdate = true;
        }
    }
}
