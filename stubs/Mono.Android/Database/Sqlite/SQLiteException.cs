// Stand-in for Android: Android.Database.SQLException and Sqlite.SQLiteException.
namespace Android.Database
{
    public class SQLException : Java.Lang.RuntimeException
    {
        public SQLException(string error) : base(error)
        {
        }
    }
}

namespace Android.Database.Sqlite
{
    public class SQLiteException : SQLException
    {
        public SQLiteException(string error) : base(error)
        {
        }
    }
}
