namespace Aldator.Connect.JobLibrary.Stock.StockNotUsed
{
    public class PartNotUsedQuantities
    {

        private float m_qtyKept;
        private float m_qtyScrapped;
        private float m_qtyToReturn;
        private float m_qtyPickedUp;
        private float m_qtyUsed;
        private float m_tempqtyKept;
        private float m_tempQtyUsed;
        private float m_tempqtyScrapped;
        private float m_tempqtyToReturn;

        #region Properties

        public float QtyKept
        {
            get { return m_qtyKept; }
            set { m_qtyKept = value; }
        }

        public float QtyScrapped
        {
            get { return m_qtyScrapped; }
            set { m_qtyScrapped = value; }
        }

        public float QtyToReturn
        {
            get { return m_qtyToReturn; }
            set { m_qtyToReturn = value; }
        }

        public float QtyPickedUp
        {
            get { return m_qtyPickedUp; }
            set { m_qtyPickedUp = value; }
        }

        public float QtyUsed
        {
            get { return m_qtyUsed; }
            set { m_qtyUsed = value; }
        }

        public float TempQtyKept
        {
            get { return m_tempqtyKept; }
            set { m_tempqtyKept = value; }
        }

        public float TempQtyUsed
        {
            get { return m_tempQtyUsed; }
            set { m_tempQtyUsed = value; }
        }

        public float TempQtyScrapped
        {
            get { return m_tempqtyScrapped; }
            set { m_tempqtyScrapped = value; }
        }

        public float TempQtyToReturn
        {
            get { return m_tempqtyToReturn; }
            set { m_tempqtyToReturn = value; }
        }

        #endregion
        public PartNotUsedQuantities()
        {
        }

        /// <summary>
        /// Gets the quantity still to assign. 
        /// </summary>
        /// <returns></returns>
        public float GetQuantityStillToAssign()
        {
            // Only stored quantities are subtracted. The result can be negative if the stored
            // assignments exceed the quantity picked up.
            return this.QtyPickedUp - this.QtyUsed - this.QtyKept - this.QtyScrapped - this.QtyToReturn;
        }

        /// <summary>
        /// Gets the quantity still to assign including the temporary assigned values. 
        /// Temp values are used to display that this hasn't been processed at the server yet.
        /// </summary>
        /// <returns></returns>
        public float GetQuantityStillToAssignWithTempValues()
        {
            // Same as GetQuantityStillToAssign but also subtracts the pending Temp quantities. For
            // example, picked up 10, used 2, temp used 3 and temp to return 1 gives 4.
            return this.QtyPickedUp - this.QtyUsed - this.TempQtyUsed -
                     this.QtyKept - this.QtyScrapped - this.QtyToReturn -
                         this.TempQtyKept - this.TempQtyScrapped - this.TempQtyToReturn;
        }

        /// <summary>
        /// Sees if this part is suitable for transfer, i.e. none of the picked up quantity has been assigned yet.
        /// </summary>
        /// <returns></returns>
        public bool IsPartSuitableForTransfer()
        {
            // This uses exact float equality and ignores Temp values, so the part counts as
            // untouched only when every stored assignment sums to exactly zero.
            return this.GetQuantityStillToAssign() == this.QtyPickedUp;
        }

    }
}
