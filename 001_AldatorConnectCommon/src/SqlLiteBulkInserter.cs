using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;

namespace Aldator.Connect.Common
{
    public class SqlLiteBulkInserter
    {
        /// <summary>
        /// Rows per generated statement. Change it before calling GenerateQueries, because batches
        /// are cut only there.
        /// </summary>
        private int m_maxNoRowsInOneInsert = 500;
        /// <summary>
        /// GenerateQueries appends to this list and never clears it, so calling it twice duplicates
        /// every statement.
        /// </summary>
        private List<string> m_queries = new List<string>();

        private string m_tableName;
        public string TableName
        {
            get
            {
                return m_tableName;
            }
            private set
            {
                m_tableName = value;
            }
        }

        private List<string> m_columnNames;
        public List<string> ColumnNames
        {
            get
            {
                return m_columnNames;
            }
            private set
            {
                m_columnNames = value;
            }
        }

        private List<List<string>> m_rows;
        public List<List<string>> Rows
        {
            get
            {
                return m_rows;
            }
            private set
            {
                m_rows = value;
            }
        }

        public int MaxNoRowsInOneInsert
        {
            get
            {
                return m_maxNoRowsInOneInsert;
            }
            set
            {
                m_maxNoRowsInOneInsert = value;
            }
        }

        public List<string> Queries
        {
            get
            {
                return m_queries;
            }
            private set
            {
                m_queries = value;
            }
        }

        /// <summary>
        /// Reordering happens here, so after construction ColumnNames and Rows reflect the table's
        /// column order, not the caller's.
        /// </summary>
        public SqlLiteBulkInserter(List<string> columnNames, List<List<string>> rows, string tableName)
        {
            ColumnNames = columnNames;
            Rows = rows;
            TableName = tableName;

            PutDataInCorrectOrder();
        }

        /// <summary>
        /// Maps each table column to its position in the caller's column list. For example, caller
        /// columns [b, a] against table columns [a, b, c] give indexes [1, 0, -1], and row [x, y]
        /// becomes [y, x, ""]. Caller columns the table lacks are dropped.
        /// </summary>
        private void PutDataInCorrectOrder()
        {
            List<string> columnNamesInDBOrder = GetColumnNamesDBOrder();

            List<int> indexListForInsert = new List<int>();
            foreach (string columnName in columnNamesInDBOrder)
            {
                indexListForInsert.Add(ColumnNames.IndexOf(columnName));
            }

            List<List<string>> orderedRows = new List<List<string>>();
            foreach (List<string> row in Rows)
            {
                List<string> orderedRow = new List<string>();
                orderedRows.Add(orderedRow);
                foreach (int i in indexListForInsert)
                {
                    // A table column the caller did not supply is filled with an empty string,
                    // which is later written as '' and not as NULL.
                    if (i == -1)
                    {
                        orderedRow.Add("");
                    }
                    else
                    {
                        orderedRow.Add(row[i]);
                    }
                }
            }


            Rows = orderedRows;
            ColumnNames = columnNamesInDBOrder;
        }

        private List<string> GetColumnNamesDBOrder() 
        { 
            DataTable pragmaResult = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "PRAGMA table_info(" + TableName + ")");

            List<string> columnNamesDBOrder = new List<string>();

            foreach (DataRow row in pragmaResult.Rows)
            {
                Object colName = row["name"];
                if (colName != null && colName is System.DBNull == false)
                {
                    columnNamesDBOrder.Add(colName.ToString());
                }
            }

            return columnNamesDBOrder;
        }

        /// <summary>
        /// For example, 1200 rows with a batch size of 500 give starts 0, 500 and 1000, with ends
        /// clamped to 500, 1000 and 1200. That produces three statements of 500, 500 and 200 rows.
        /// An empty Rows list produces no statements.
        /// </summary>
        public void GenerateQueries()
        {
            for (int start = 0; start < Rows.Count; start += MaxNoRowsInOneInsert)
            {
                int end = start + MaxNoRowsInOneInsert;
                if (end > Rows.Count)
                {
                    end = Rows.Count;
                }

                StringBuilder sb = new StringBuilder();
                // The first row of each batch opens the statement and carries the column aliases.
                // The rest of the batch follows it.
                GetInitialStatement(Rows[start], ref sb);

                for (int i = start + 1; i < end; ++i)
                {
                    GetSubsequentStatement(Rows[i], ref sb);
                }

                sb.Append(";");

                Queries.Add(sb.ToString());
            }
        }

        /// <summary>
        /// Appends one more row as a plain SELECT without aliases. UNION, as opposed to UNION ALL,
        /// merges identical rows within one statement into a single inserted row.
        /// </summary>
        private void GetSubsequentStatement(List<string> row, ref StringBuilder sb)
        {
            sb.Append(" UNION SELECT ");

            for (int i = 0; i < row.Count; ++i)
            {
                // Any value equal to "null", ignoring case, is written as SQL NULL rather than as
                // text. Every value must be non-null, because ToLower is called on it.
                if (row[i].ToLower() == "null")
                {
                    sb.Append("NULL");
                }
                else
                {
                    sb.Append(" '");
                    sb.Append(DatabaseSQLite.Sanitize(row[i]));
                    sb.Append("'");
                }

                if (i != row.Count - 1)
                {
                    sb.Append(",");
                }
            }
        }

        /// <summary>
        /// The INSERT has no column list, so values fill table columns by position. This is why the
        /// constructor puts every row into the table's column order. The "as" aliases name the
        /// columns of the first SELECT.
        /// </summary>
        private void GetInitialStatement(List<string> row, ref StringBuilder sb)
        {
            sb.Append("INSERT INTO ");
            sb.Append(TableName);
            sb.Append(" SELECT ");
            for (int i = 0; i < ColumnNames.Count; ++i)
            {
                if (row[i].ToLower() == "null")
                {
                    sb.Append("NULL");
                }
                else
                {
                    sb.Append(" '");
                    sb.Append(DatabaseSQLite.Sanitize(row[i]));
                    sb.Append("'");
                }

                sb.Append(" as ");
                sb.Append(ColumnNames[i]);

                if (i < ColumnNames.Count - 1)
                {
                    sb.Append(",");
                }
                else
                {
                    sb.Append(" ");
                }
            }
        }
    }
}
