// Stand-in for Android: Android.Database cursors (rows read from a content provider).
using System.Collections.Generic;
using Android.Runtime;

namespace Android.Database
{
    public interface ICursor : IJavaObject
    {
        int Count { get; }

        bool IsAfterLast { get; }

        bool MoveToFirst();

        bool MoveToNext();

        int GetColumnIndex(string columnName);

        string GetString(int columnIndex);
    }

    /// <summary>A cursor over rows held in memory.</summary>
    internal sealed class MatrixCursor : Java.Lang.Object, ICursor
    {
        private readonly List<string> m_columns;
        private readonly List<string[]> m_rows = new List<string[]>();
        private int m_position = -1;

        public MatrixCursor(string[] columns)
        {
            m_columns = new List<string>(columns);
        }

        internal void AddRow(string[] row)
        {
            // Rows are kept as given, with no length check, unlike Android's MatrixCursor, which
            // throws when a row's length differs from the column count.
            m_rows.Add(row);
        }

        public int Count
        {
            get { return m_rows.Count; }
        }

        public bool IsAfterLast
        {
            get { return m_position >= m_rows.Count; }
        }

        public bool MoveToFirst()
        {
            m_position = 0;
            return m_rows.Count > 0;
        }

        public bool MoveToNext()
        {
            if (m_position < m_rows.Count)
            {
                m_position++;
            }
            return m_position < m_rows.Count;
        }

        public int GetColumnIndex(string columnName)
        {
            return m_columns.IndexOf(columnName);
        }

        public string GetString(int columnIndex)
        {
            return m_rows[m_position][columnIndex];
        }
    }
}
