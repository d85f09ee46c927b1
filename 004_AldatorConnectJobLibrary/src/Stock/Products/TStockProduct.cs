/*
 * Carries one stock catalogue product between the server and the local SQLite system database. A
 * product is filled either from a DataRow or from an XML row whose child elements name the
 * columns. It is written back by building TSQLStatement objects for insert, update or delete
 * against a table the caller names, so the same code serves any table with these columns. Nothing
 * here executes those statements; the caller runs the ones it gets back. Dates travel as text in
 * yyyy-MM-dd HH:mm:ss form, and the optional ValidFrom and ValidTo become NULL when they are
 * absent.
 */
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
        /// <summary>
        /// Text fields start as "", so a product that is never loaded, or is built from a row
        /// lacking some columns, holds empty text rather than null.
        /// </summary>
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
        /// <summary>
        /// Cost and Price stay 0 until they are set, and the loaders below also give 0 when the
        /// text does not parse.
        /// </summary>
        public double Cost { get; set; }
        public string VatCode { get { return m_VatCode; } set { m_VatCode = value; } }
        public double Price { get; set; }
        public string ReplenType { get { return m_ReplenType; } set { m_ReplenType = value; } }
        /// <summary>
        /// When no date is read, this keeps the DateTime default, and GetParameters then writes
        /// that default in the usual text form.
        /// </summary>
        public DateTime UpdatedDT { get; set; }
        public string StockTemplates { get { return m_StockTemplates; } set { m_StockTemplates = value; } }
        /// <summary>Null when the product has no start/end date (stored as NULL, which the
        /// order look-up's "validfrom is null" tests for).</summary>
        public DateTime? ValidFrom { get; set; }
        /// <summary>
        /// Follows the same rule as ValidFrom: null means there is no end date, and it is stored as
        /// NULL.
        /// </summary>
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
            // Cost is read as text and parsed, with 0 as the fallback. A missing column or text
            // such as "abc" therefore gives a cost of 0.
            Cost = TConverting.ToDouble(DatabaseSQLite.GetFieldValue(aRow, "cost", "0"), 0d);
            VatCode = DatabaseSQLite.GetFieldValue(aRow, "vatcode", "");
            Price = TConverting.ToDouble(DatabaseSQLite.GetFieldValue(aRow, "price", "0"), 0d);
            ReplenType = DatabaseSQLite.GetFieldValue(aRow, "replentype", "");
            // A blank or unparseable updateddt leaves the DateTime default here, not null.
            UpdatedDT = TConverting.ToDateTime(DatabaseSQLite.GetFieldValue(aRow, "updateddt", ""), default(DateTime));
            StockTemplates = DatabaseSQLite.GetFieldValue(aRow, "stocktemplates", "");
            // The last three columns go through GetOptionalField. A DataRow from a table without
            // them still loads, leaving both dates null and AlternativeProduct empty.
            ValidFrom = ToOptionalDate(GetOptionalField(aRow, "validfrom"));
            ValidTo = ToOptionalDate(GetOptionalField(aRow, "validto"));
            AlternativeProduct = GetOptionalField(aRow, "alternativeproduct");
        }

        /// <summary>
        /// Blank or whitespace text gives null. Text that fails to parse comes back as the DateTime
        /// default and also gives null, so a stored default date reads back as no date.
        /// </summary>
        private static DateTime? ToOptionalDate(string aText)
        {
            if (string.IsNullOrWhiteSpace(aText))
                return null;
            DateTime dt = TConverting.ToDateTime(aText, default(DateTime));
            return dt == default(DateTime) ? (DateTime?)null : dt;
        }

        /// <summary>The date as a parameter value, or NULL.</summary>
        private static object SqlOptionalDate(DateTime? aDate)
        {
            // A set date uses the same yyyy-MM-dd HH:mm:ss form as @updateddt, and a null date
            // becomes DBNull.Value, so the column holds SQL NULL rather than empty text.
            return aDate.HasValue ? (object)aDate.Value.ToString("yyyy-MM-dd HH:mm:ss") : DBNull.Value;
        }

        private static string GetOptionalField(DataRow aRow, string aFieldName)
        {
            // The column is checked before reading, so a column the row's table lacks yields ""
            // instead of reaching GetFieldValue.
            return aRow.Table.Columns.Contains(aFieldName) ? DatabaseSQLite.GetFieldValue(aRow, aFieldName, "") : "";
        }

        /// <summary>
        /// Reads a result row whose child elements are named as the columns; unknown ones are
        /// ignored.
        /// </summary>
        public void LoadFromXML(XmlNode aRowNode)
        {
            // Children are matched in any order. An element that appears twice overwrites the
            // earlier value, and fields with no element keep whatever they held before the call.
            foreach (XmlNode node in aRowNode.ChildNodes)
            {
                // Names are lower-cased before matching, so "Code" and "CODE" fill Code as well.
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
                    // Empty validfrom or validto text clears the date to null through
                    // ToOptionalDate.
                    case "validfrom": ValidFrom = ToOptionalDate(node.InnerText); break;
                    case "validto": ValidTo = ToOptionalDate(node.InnerText); break;
                    case "alternativeproduct": AlternativeProduct = node.InnerText; break;
                }
            }
        }

        /// <summary>
        /// The table name is joined into the SQL text, so it must be a real table name; only the
        /// code is bound as a parameter.
        /// </summary>
        public static bool ExistsInDatabase(string aCode, string aTableName)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@code", aCode);
            DataTable result = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
                "SELECT COUNT(*) FROM " + aTableName + " WHERE code = @code", parameters);
            // COUNT(*) returns one row whose first cell is parsed through text, with 0 on failure.
            // A count of 1, for example, gives true, and a result with no rows gives false.
            return result.Rows.Count > 0 && TConverting.ToInt(result.Rows[0][0].ToString(), 0) > 0;
        }

        /// <summary>
        /// This only builds the statement. When it is run, it removes every row in the table that
        /// carries this product's Code.
        /// </summary>
        public TSQLStatement GetDeleteSQL(string aTableName)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@code", Code);
            return new TSQLStatement { SQL = "DELETE FROM " + aTableName + " WHERE code = @code", Parameters = parameters };
        }

        public TSQLStatement GetUpdateSQL(string aTableName)
        {
            // @code serves only as the WHERE key, and the SET list covers the other thirteen
            // columns. If no row has this code, the statement changes nothing.
            return new TSQLStatement
            {
                SQL = "UPDATE " + aTableName + " SET description = @description, unitcode = @unitcode, supplier = @supplier, supplierref = @supplierref, cost = @cost, vatcode = @vatcode, price = @price, " +
                      "replentype = @replentype, updateddt = @updateddt, stocktemplates = @stocktemplates, validfrom = @validfrom, validto = @validto, alternativeproduct = @alternativeproduct WHERE code = @code",
                Parameters = GetParameters()
            };
        }

        public TSQLStatement GetInsertSQL(string aTableName)
        {
            // All fourteen columns are written. Both this method and GetUpdateSQL take their
            // values from GetParameters, so a new column must be added there and in both SQL
            // texts.
            return new TSQLStatement
            {
                SQL = "INSERT INTO " + aTableName + " (code, description, unitcode, supplier, supplierref, cost, vatcode, price, replentype, updateddt, stocktemplates, validfrom, validto, alternativeproduct) " +
                      "VALUES (@code, @description, @unitcode, @supplier, @supplierref, @cost, @vatcode, @price, @replentype, @updateddt, @stocktemplates, @validfrom, @validto, @alternativeproduct)",
                Parameters = GetParameters()
            };
        }

        private Dictionary<string, object> GetParameters()
        {
            // A fresh dictionary is built on each call, so each statement owns its own parameters.
            // The update statement also needs @code, as its WHERE key.
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@code", Code);
            parameters.Add("@description", Description);
            parameters.Add("@unitcode", UnitCode);
            parameters.Add("@supplier", Supplier);
            parameters.Add("@supplierref", SupplierRef);
            parameters.Add("@cost", Cost);
            parameters.Add("@vatcode", VatCode);
            parameters.Add("@price", Price);
            parameters.Add("@replentype", ReplenType);
            // UpdatedDT is sent as 24-hour text rather than as a DateTime value, in the same form
            // SqlOptionalDate gives the optional dates.
            parameters.Add("@updateddt", UpdatedDT.ToString("yyyy-MM-dd HH:mm:ss"));
            parameters.Add("@stocktemplates", StockTemplates);
            parameters.Add("@validfrom", SqlOptionalDate(ValidFrom));
            parameters.Add("@validto", SqlOptionalDate(ValidTo));
            parameters.Add("@alternativeproduct", AlternativeProduct);
            return parameters;
        }
    }
}
