// Stand-in for Android: Android.Preferences.PreferenceManager.
using Android.Content;

namespace Android.Preferences
{
    public class PreferenceManager : Java.Lang.Object
    {
        /// <summary>The app's default preferences, stored as &lt;package&gt;_preferences.</summary>
        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
        {
            return Android.Host.SharedPreferencesFile.Open(Android.Host.Phone.PackageName + "_preferences");
        }
    }
}
