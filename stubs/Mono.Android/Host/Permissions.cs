// Stand-in for Android: the phone's runtime permissions. Normal permissions are granted when the
// app is installed; a dangerous one is granted when the app asks for it (the user always agrees)
// and stays granted (kept in <data folder>/system/permissions).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content.PM;

namespace Android.Host
{
    /// <summary>
    /// Answers and records runtime permission checks from a list of dangerous names and a
    /// granted-permissions file. Unlike Android, which denies a permission the manifest does not
    /// declare, any name outside the list counts as granted here.
    /// </summary>
    internal static class Permissions
    {
        private static readonly string[] s_dangerous =
        {
            "android.permission.ACCESS_COARSE_LOCATION", "android.permission.ACCESS_FINE_LOCATION", "android.permission.CALL_PHONE",
            "android.permission.CAMERA", "android.permission.READ_CALL_LOG", "android.permission.READ_EXTERNAL_STORAGE",
            "android.permission.READ_PHONE_STATE", "android.permission.READ_SMS", "android.permission.RECEIVE_SMS",
            "android.permission.RECORD_AUDIO", "android.permission.SEND_SMS", "android.permission.WRITE_EXTERNAL_STORAGE",
        };

        private static string FilePath
        {
            get { return Phone.DataFolder + "/system/permissions"; }
        }

        internal static Permission Check(string permission)
        {
            if (!s_dangerous.Contains(permission))
            {
                return Permission.Granted;
            }
            lock (s_dangerous)
            {
                return File.Exists(FilePath) && File.ReadAllLines(FilePath).Contains(permission) ? Permission.Granted : Permission.Denied;
            }
        }

        internal static void Request(Activity activity, string[] permissions, int requestCode)
        {
            lock (s_dangerous)
            {
                var granted = new HashSet<string>(File.Exists(FilePath) ? File.ReadAllLines(FilePath) : new string[0]);
                granted.UnionWith(permissions.Where(p => s_dangerous.Contains(p)));
                File.WriteAllLines(FilePath, granted.OrderBy(p => p));
            }
            var results = permissions.Select(p => Permission.Granted).ToArray();
            Phone.Say("permission: the user grants " + string.Join(", ", permissions));
            Phone.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }
}
