// Stand-in for Android.Support.V4 (Xamarin.Android.Support.v4/Compat): ContextCompat,
// ActivityCompat and FileProvider.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;

namespace Android.Support.V4.Content
{
    /// <summary>
    /// A file's content URI is its absolute path under /files, with no configured provider paths
    /// and no check that the file may be shared.
    /// </summary>
    public class ContextCompat : Java.Lang.Object
    {
        public static Drawable GetDrawable(Context context, int id)
        {
            return context.Resources.GetDrawable(id);
        }

        public static Permission CheckSelfPermission(Context context, string permission)
        {
            return Android.Host.Permissions.Check(permission);
        }
    }

    public class FileProvider : Java.Lang.Object
    {
        /// <summary>A content URI for a file the app shares through its provider.</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            return Android.Net.Uri.Parse("content://" + authority + "/files" + file.AbsolutePath);
        }
    }
}

namespace Android.Support.V4.App
{
    public class ActivityCompat : Android.Support.V4.Content.ContextCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            activity.RequestPermissions(permissions, requestCode);
        }

        /// <summary>False: the user has never refused a permission.</summary>
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission)
        {
            return false;
        }
    }
}
