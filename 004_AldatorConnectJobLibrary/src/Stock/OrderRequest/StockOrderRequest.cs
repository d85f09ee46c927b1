/*
 * Holds one stock product line for an order request: product identity, supplier, cost and
 * quantity, order and job links, collection dates and the product's stock templates. The
 * parameterless constructor resets every field. The constructor taking false leaves fields at
 * their CLR defaults; the list loaders use it and then call LoadFromDataRowLight, which fills only
 * code, description, unit, supplier, supplier reference, cost and templates. An unset date is held
 * as DateTime.MinValue.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.OneOfficeStock;

namespace Aldator.Connect.JobLibrary.Stock.OrderRequest
{
    public class StockOrderRequest
    {
        private double m_quantity;
        private string m_Code;
        private string m_Description;
        private string m_UnitCode;
        private string m_Supplier;
        private string m_SupplierRef;
        private string m_VatCode;
        private string m_ReplenType;
        private DateTime m_UpdatedDT;
        private DateTime m_ReadyForCollectionDT;
        private DateTime m_CollectedDT;
        private DateTime m_SentDT;
        private bool m_isUsedPart;
        private string m_CollectedBy;
        private Level m_oneOfficeLevel;

        /// <summary>
        /// Initialised here, so StockTemplates is an empty list rather than null even when
        /// InstantiateVariables is skipped and the row has no templates.
        /// </summary>
        private List<string> m_stockTemplates = new List<string>(); 

        public int OrderNO { get; set; }
        public int LineNo { get; set; }

        public double Quantity
        {
            get { return m_quantity; }
            set { m_quantity = value; }
        }

        public string Code
        {
            get { return m_Code; }
            set { m_Code = value; }
        }

        public string Description
        {
            get { return m_Description; }
            set { m_Description = value; }
        }

        public string UnitCode
        {
            get { return m_UnitCode; }
            set { m_UnitCode = value; }
        }

        public string Supplier
        {
            get { return m_Supplier; }
            set { m_Supplier = value; }
        }

        public string SupplierRef
        {
            get { return m_SupplierRef; }
            private set { m_SupplierRef = value; }
        }

        /// <summary>
        /// Returns DateTime.MinValue (1 January of year 1, midnight), which this class uses to mean
        /// "no date".
        /// </summary>
        private static DateTime GetNullDateTime()
        {
            return new DateTime();
        }

        public double Cost
        {
            get;
            set;
        }

        public string VatCode
        {
            get { return m_VatCode; }
            private set { m_VatCode = value; }
        }

        public double Price
        {
            get;
            private set;
        }

        public string ReplenType
        {
            get { return m_ReplenType; }
            private set { m_ReplenType = value; }
        }

        public DateTime UpdatedDT
        {
            get { return m_UpdatedDT; }
            set { m_UpdatedDT = value; }
        }

        public DateTime ReadyForCollectionDT
        {
            get { return m_ReadyForCollectionDT; }
            set { m_ReadyForCollectionDT = value; }
        }

        public bool NeedNow
        {
            get;
            set;
        }

        public DateTime CollectedDT
        {
            get { return m_CollectedDT; }
            set { m_CollectedDT = value; }
        }

        public DateTime SentDT
        {
            get { return m_SentDT; }
            set { m_SentDT = value; }
        }

        /// <summary>
        /// True only for dates after 1 January 1950, so the MinValue that InstantiateVariables sets
        /// reads as not sent.
        /// </summary>
        public bool HasBeenSent
        {
            get
            {
                return (SentDT > new DateTime(1950, 01, 01));
            }
        }

        public bool IsUsedPart
        {
            get { return m_isUsedPart; }
            set { m_isUsedPart = value; }
        }

        public string CollectedBy
        {
            get { return m_CollectedBy; }
            set { m_CollectedBy = value; }
        }

        public List<string>StockTemplates
        {
            get{return m_stockTemplates;}
            set{m_stockTemplates=value;}
        }
                

        public Level OneOfficeLevel
        {
            get { return m_oneOfficeLevel; }
            set { m_oneOfficeLevel = value; }
        }

        private string m_ID;
        private string m_JobNumber;
        private string m_Notes;

        public StockOrderRequest()
        {
            InstantiateVariables();
        }

        /// <summary>
        /// With false, strings stay null, numbers 0 and dates MinValue until something sets them,
        /// while StockTemplates still starts as an empty list.
        /// </summary>
        public StockOrderRequest(bool instantiateVariables)
        {
            if (instantiateVariables)
            {
                InstantiateVariables();
            }
        }

        private void InstantiateVariables()
        {
            JobID = 0;
            Price = 0;
            Cost = 0;
            Quantity = 0;
            LineNo = 0; //set to 0 for now - until when to be added to an order.
            OrderNO = 0; //init to 0
            ID = Guid.NewGuid().ToString("N");
            Code = "";
            Description = "";
            UnitCode = "";
            Supplier = "";
            SupplierRef = "";
            VatCode = "";
            ReplenType = "";
            UpdatedDT = GetNullDateTime();
            ReadyForCollectionDT = GetNullDateTime();
            CollectedDT = GetNullDateTime();
            SentDT = GetNullDateTime();
            IsUsedPart = false;
            CollectedBy = "";
            ID = "";
            JobNumber = "";
            Notes = "";
        }

        public string ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }

        public int JobID
        {
            get;
            set;
        }

        public string JobNumber
        {
            get { return m_JobNumber; }
            set { m_JobNumber = value; }
        }

        public string Notes
        {
            get { return m_Notes; }
            set { m_Notes = value; }
        }

        /// <summary>
        /// Sets only the seven columns read below and leaves every other field untouched. Any
        /// failure, such as a missing column or a non-string value in a text column, is reported
        /// through AlertHandler. Fields assigned before that failure keep their new values.
        /// </summary>
        public void LoadFromDataRowLight(DataRow aRowWithData)
        {
            try
            {
                // A database null comes back as DBNull, not null, so it is checked for as well and
                // read as an empty string.
                this.Code = aRowWithData["code"] != null && aRowWithData["code"] != DBNull.Value ? (string)aRowWithData["code"] : "";
                this.Description = aRowWithData["description"] != null && aRowWithData["description"] != DBNull.Value ? (string)aRowWithData["description"] : "";
                this.UnitCode = aRowWithData["unitcode"] != null && aRowWithData["unitcode"] != DBNull.Value ? (string)aRowWithData["unitcode"] : "";
                this.Supplier = aRowWithData["supplier"] != null && aRowWithData["supplier"] != DBNull.Value ? (string)aRowWithData["supplier"] : "";
                this.SupplierRef = aRowWithData["supplierref"] != null && aRowWithData["supplierref"] != DBNull.Value ? (string)aRowWithData["supplierref"] : "";
                this.Cost = aRowWithData["cost"] != null ? TConverting.ToDouble(aRowWithData["cost"].ToString()) : 0;
                var stockTemplates = aRowWithData["stocktemplates"] != null && aRowWithData["stocktemplates"] != DBNull.Value ? (string)aRowWithData["stocktemplates"] : null;
                // Templates are split on commas with no trimming, so "A, B" gives "A" and " B".
                // Null or empty text keeps the current list.
                if (stockTemplates != null && stockTemplates != "")
                {
                    this.StockTemplates= new List<string>(stockTemplates.Split(new []{','}));
                }
                
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5747, "Error during loading TStockOrderRequest item from a small datarow", ex, AlertHandler.ALERT_LEVEL.ALERT_ERROR);
            }

        }
    }
}
