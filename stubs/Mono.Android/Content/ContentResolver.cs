// Stand-in for Android: Android.Content.ContentResolver; the phone's content providers hold nothing
// (an empty browser history).
using Android.Database;

namespace Android.Content
{
    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();

        private ContentResolver()
        {
        }

        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            return new MatrixCursor(projection ?? new string[0]);
        }
    }
}
