// Stand-in for Android: Android.Content.CursorLoader and Android.Database.CursorWrapper. The phone's
// media provider knows the files the app shares (content://<authority>/files/<path>) and plain
// file:// URIs: a query gives one row with the file's path as _data.
using Android.Database;

namespace Android.Content
{
    public class CursorLoader : Java.Lang.Object
    {
        private readonly Android.Net.Uri m_uri;
        private readonly string[] m_projection;

        /// <summary>
        /// The context, selection, its arguments and sortOrder are ignored here, whereas Android's
        /// loader passes the last three to the content provider's query.
        /// </summary>
        public CursorLoader(Context context, Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            m_uri = uri;
            m_projection = projection;
        }

        public Java.Lang.Object LoadInBackground()
        {
            var cursor = new MatrixCursor(m_projection);
            string text = m_uri.ToString();
            int files = text.IndexOf("/files/");
            string path = text.StartsWith("file://") ? m_uri.Path : text.StartsWith("content://") && files >= 0 ? text.Substring(files + "/files".Length) : null;
            if (path != null)
            {
                var row = new string[m_projection.Length];
                for (int i = 0; i < row.Length; i++)
                {
                    row[i] = m_projection[i] == Android.Provider.MediaStore.MediaColumns.Data ? path : null;
                }
                cursor.AddRow(row);
            }
            return new CursorWrapper(cursor);
        }
    }
}

namespace Android.Database
{
    public class CursorWrapper : Java.Lang.Object, ICursor
    {
        private readonly ICursor m_cursor;

        public CursorWrapper(ICursor cursor)
        {
            m_cursor = cursor;
        }

        public int Count
        {
            get { return m_cursor.Count; }
        }

        public bool IsAfterLast
        {
            get { return m_cursor.IsAfterLast; }
        }

        public bool MoveToFirst()
        {
            return m_cursor.MoveToFirst();
        }

        public bool MoveToNext()
        {
            return m_cursor.MoveToNext();
        }

        public int GetColumnIndex(string columnName)
        {
            return m_cursor.GetColumnIndex(columnName);
        }

        public int GetColumnIndexOrThrow(string columnName)
        {
            int index = m_cursor.GetColumnIndex(columnName);
            if (index < 0)
            {
                throw new Java.Lang.IllegalArgumentException("column '" + columnName + "' does not exist");
            }
            return index;
        }

        public string GetString(int columnIndex)
        {
            return m_cursor.GetString(columnIndex);
        }
    }
}
