using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common;

namespace Aldator.Connect.JobLibrary.Stock.Products
{
    /// <summary>
    /// A product of the stock catalogue, as a row of the stockproducts table or a "row" of the
    /// server's products query (one child element per column).
    /// </summary>
    public class TStockProduct
    {
        private string m_Code = "";
        private string m_Description = "";
        private string m_UnitCode = "";
        private string m_Supplier = "";
        private string m_SupplierRef = "";
        private string m_VatCode = "";
        private string m_ReplenType = "";
        private string m_StockTemplates = "";
        private string m_AlternativeProduct = "";

        public string Code { get { return m_Code; } set { m_Code = value; } }
        public string Description { get { return m_Description; } set { m_Description = value; } }
        public string UnitCode { get { return m_UnitCode; } set { m_UnitCode = value; } }
        public string Supplier { get { return m_Supplier; } set { m_Supplier = value; } }
        public string SupplierRef { get { return m_SupplierRef; } set { m_SupplierRef = value; } }
        public double Cost { get; set; }
        public string VatCode { get { return m_VatCode; } set { m_VatCode = value; } }
        public double Price { get; set; }
        public string ReplenType { get { return m_ReplenType; } set { m_ReplenType = value; } }
        public DateTime UpdatedDT { get; set; }
        public string StockTemplates { get { return m_StockTemplates; } set { m_StockTemplates = value; } }
        /// <summary>Null when the product has no start/end date (stored as NULL, which the
        /// order look-up's "validfrom is null" tests for).</summary>
        public DateTime? ValidFrom { get; set; }
        public DateTime? ValidTo { get; set; }
        /// <summary>
        /// "-REMOVE-" marks a discontinued product to take out of the table.
        /// </summary>
        public string AlternativeProduct { get { return m_AlternativeProduct; } set { m_AlternativeProduct = value; } }

        public void LoadFromDataRow(DataRow aRow)
        {
            Code = DatabaseSQLite.GetFieldValue(aRow, "code", "");
            Description = DatabaseSQLite.GetFieldValue(aRow, "description", "");
            UnitCode = DatabaseSQLite.GetFieldValue(aRow, "unitcode", "");
            Supplier = DatabaseSQLite.GetFieldValue(aRow, "supplier", "");
            SupplierRef = DatabaseSQLite.GetFieldValue(aRow, "supplierref", "");
            Cost = TConverting.ToDouble(DatabaseSQLite.GetFieldValue(aRow, "cost", "0"), 0d);
            VatCode = DatabaseSQLite.GetFieldValue(aRow, "vatcode", "");
            Price = TConverting.ToDouble(DatabaseSQLite.GetFieldValue(aRow, "price", "0"), 0d);
            ReplenType = DatabaseSQLite.GetFieldValue(aRow, "replentype", "");
            UpdatedDT = TConverting.ToDateTime(DatabaseSQLite.GetFieldValue(aRow, "updateddt", ""), default(DateTime));
            StockTemplates = DatabaseSQLite.GetFieldValue(aRow, "stocktemplates", "");
            ValidFrom = ToOptionalDate(GetOptionalField(aRow, "validfrom"));
            ValidTo = ToOptionalDate(GetOptionalField(aRow, "validto"));
            AlternativeProduct = GetOptionalField(aRow, "alternativeproduct");
        }

        private static DateTime? ToOptionalDate(string aText)
        {
            if (string.IsNullOrWhiteSpace(aText))
                return null;
            DateTime dt = TConverting.ToDateTime(aText, default(DateTime));
            return dt == default(DateTime) ? (DateTime?)null : dt;
        }

        /// <summary>The date quoted for SQL, or the bare NULL.</summary>
        private static string SqlOptionalDate(DateTime? aDate)
        {
            return aDate.HasValue ? "'" + DatabaseSQLite.Sanitize(aDate.Value) + "'" : "NULL";
        }

        private static string GetOptionalField(DataRow aRow, string aFieldName)
        {
            return aRow.Table.Columns.Contains(aFieldName) ? DatabaseSQLite.GetFieldValue(aRow, aFieldName, "") : "";
        }

        /// <summary>
        /// Reads a result row whose child elements are named as the columns; unknown ones are
        /// ignored.
        /// </summary>
        public void LoadFromXML(XmlNode aRowNode)
        {
            foreach (XmlNode node in aRowNode.ChildNodes)
            {
                switch (node.Name.ToLower())
                {
                    case "code": Code = node.InnerText; break;
                    case "description": Description = node.InnerText; break;
                    case "unitcode": UnitCode = node.InnerText; break;
                    case "supplier": Supplier = node.InnerText; break;
                    case "supplierref": SupplierRef = node.InnerText; break;
                    case "cost": Cost = TConverting.ToDouble(node.InnerText, 0d); break;
                    case "vatcode": VatCode = node.InnerText; break;
                    case "price": Price = TConverting.ToDouble(node.InnerText, 0d); break;
                    case "replentype": ReplenType = node.InnerText; break;
                    case "updateddt": UpdatedDT = TConverting.ToDateTime(node.InnerText, default(DateTime)); break;
                    case "stocktemplates": StockTemplates = node.InnerText; break;
                    case "validfrom": ValidFrom = ToOptionalDate(node.InnerText); break;
                    case "validto": ValidTo = ToOptionalDate(node.InnerText); break;
                    case "alternativeproduct": AlternativeProduct = node.InnerText; break;
                }
            }
        }

        public static bool ExistsInDatabase(string aCode, string aTableName)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@code", aCode);
            DataTable result = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
                "SELECT COUNT(*) FROM " + aTableName + " WHERE code = @code", parameters);
            return result.Rows.Count > 0 && TConverting.ToInt(result.Rows[0][0].ToString(), 0) > 0;
        }

        // The three statements below are handed to a bulk run as text, so the values go in through
        // DatabaseSQLite.Sanitize, as in the rest of the stock code.

        public string GetDeleteSQL(string aTableName)
        {
            return "DELETE FROM " + aTableName + " WHERE code = '" + DatabaseSQLite.Sanitize(Code) + "'";
        }

        public string GetUpdateSQL(string aTableName)
        {
            return "UPDATE " + aTableName + " SET " +
                   "description = '" + DatabaseSQLite.Sanitize(Description) + "', " +
                   "unitcode = '" + DatabaseSQLite.Sanitize(UnitCode) + "', " +
                   "supplier = '" + DatabaseSQLite.Sanitize(Supplier) + "', " +
                   "supplierref = '" + DatabaseSQLite.Sanitize(SupplierRef) + "', " +
                   "cost = '" + DatabaseSQLite.Sanitize(Cost) + "', " +
                   "vatcode = '" + DatabaseSQLite.Sanitize(VatCode) + "', " +
                   "price = '" + DatabaseSQLite.Sanitize(Price) + "', " +
                   "replentype = '" + DatabaseSQLite.Sanitize(ReplenType) + "', " +
                   "updateddt = '" + DatabaseSQLite.Sanitize(UpdatedDT) + "', " +
                   "stocktemplates = '" + DatabaseSQLite.Sanitize(StockTemplates) + "', " +
                   "validfrom = " + SqlOptionalDate(ValidFrom) + ", " +
                   "validto = " + SqlOptionalDate(ValidTo) + ", " +
                   "alternativeproduct = '" + DatabaseSQLite.Sanitize(AlternativeProduct) + "' " +
                   "WHERE code = '" + DatabaseSQLite.Sanitize(Code) + "'";
        }

        public string GetInsertSQL(string aTableName)
        {
            return "INSERT INTO " + aTableName + " (code, description, unitcode, supplier, supplierref, cost, vatcode, price, replentype, updateddt, stocktemplates, validfrom, validto, alternativeproduct) VALUES (" +
                   "'" + DatabaseSQLite.Sanitize(Code) + "', " +
                   "'" + DatabaseSQLite.Sanitize(Description) + "', " +
                   "'" + DatabaseSQLite.Sanitize(UnitCode) + "', " +
                   "'" + DatabaseSQLite.Sanitize(Supplier) + "', " +
                   "'" + DatabaseSQLite.Sanitize(SupplierRef) + "', " +
                   "'" + DatabaseSQLite.Sanitize(Cost) + "', " +
                   "'" + DatabaseSQLite.Sanitize(VatCode) + "', " +
                   "'" + DatabaseSQLite.Sanitize(Price) + "', " +
                   "'" + DatabaseSQLite.Sanitize(ReplenType) + "', " +
                   "'" + DatabaseSQLite.Sanitize(UpdatedDT) + "', " +
                   "'" + DatabaseSQLite.Sanitize(StockTemplates) + "', " +
                   SqlOptionalDate(ValidFrom) + ", " +
                   SqlOptionalDate(ValidTo) + ", " +
                   "'" + DatabaseSQLite.Sanitize(AlternativeProduct) + "')";
        }
    }
}
