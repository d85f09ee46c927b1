// Stand-in for Android: Android.Provider.Settings. The phone's Android id is made once, at random,
// and kept in its data folder.
using System;
using System.IO;
using Android.Content;

namespace Android.Provider
{
    /// <summary>
    /// Only the Android id is answered, as 16 hex digits made once and kept in a file; every other
    /// secure setting name gives null.
    /// </summary>
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";

        public static class Secure
        {
            public const string AndroidId = "android_id";

            public static string GetString(ContentResolver resolver, string name)
            {
                if (name != AndroidId)
                {
                    return null;
                }
                string path = Android.Host.Phone.DataFolder + "/system/android_id";
                lock (typeof(Secure))
                {
                    if (!File.Exists(path))
                    {
                        File.WriteAllText(path, Guid.NewGuid().ToString("N").Substring(0, 16));
                    }
                    return File.ReadAllText(path).Trim();
                }
            }
        }
    }

    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ActionVideoCapture = "android.media.action.VIDEO_CAPTURE";
        public const string ExtraOutput = "output";
        public const string ExtraDurationLimit = "android.intent.extra.durationLimit";

        public static class MediaColumns
        {
            public const string Data = "_data";
        }
    }

    public static class Browser
    {
        public static Android.Net.Uri BookmarksUri
        {
            get { return Android.Net.Uri.Parse("content://browser/bookmarks"); }
        }
    }
}
