/*
 * Checks and requests Android runtime permissions and handles the user's answer.
 * FullPermissionCheck filters the manifest's requested permissions through a PermissionSet,
 * compares them with those already granted, and asks for the rest in one request. CheckPermission
 * does the same for a single permission. The answer arrives later in the activity's result
 * callback, which is expected to pass each permission to ProcessOnResult; that method retries the
 * action through IPermissionControl on a grant or shows a dialog on a denial. Below API level 23
 * permissions are granted at install, so both checks return true at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;

namespace Aldator.Common.Permissions
{
    public static class PermissionManager
    {
        public static bool FullPermissionCheck(Activity caller, bool isReload, bool gpsEnabled)
        {
            if((int)Build.VERSION.SdkInt < 23)
            {
                return true;
            }


            string[] permAllRequested = GetPermissionsRequestedInManifest();

            PermissionSet pset = new PermissionSet(gpsEnabled);

            // PermissionSet leaves ExcludedPermissions empty, so this step removes nothing.
            permAllRequested = permAllRequested.Where(p => !pset.ExcludedPermissions.Contains(p)).ToArray();

            // On reload, camera, microphone and, when GPS is off, location are skipped, so only
            // the other permissions are requested again.
            if (isReload)
                permAllRequested = permAllRequested.Where(p => !pset.OptionalPermissions.Contains(p)).ToArray();
            
            List<string> permStillNeeded = GetPermissionsNeeded(caller, permAllRequested);

            if (permStillNeeded.Count > 0)
            {
                // Request code 100 identifies this batch in the result callback; returning false
                // tells the caller that the answer is still pending.
                ActivityCompat.RequestPermissions(caller, permStillNeeded.ToArray(), 100);

                return false;
            }

            return true;
        }

        private static string[] GetPermissionsRequestedInManifest()
        {
            try
            {
                return Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, PackageInfoFlags.Permissions).RequestedPermissions.ToArray();
            }
            catch (Exception e)
            {
                throw new Exception("Failed to identify the permissions requested in the manifest.", e);
            }
        }

        private static List<string> GetPermissionsNeeded(Activity caller, string[] allPermissions)
        {
            List<string> permStillNeeded = new List<string>();

            foreach (string p in allPermissions)
            {
                if(ContextCompat.CheckSelfPermission(caller, p) != Permission.Granted)
                    permStillNeeded.Add(p);
            }

            return permStillNeeded;
        }

        public static bool CheckPermission(Context caller, string permission, int requestCode = 1)
        {

            if((int)Build.VERSION.SdkInt < 23)
            {
                return true;
            }

            if (ContextCompat.CheckSelfPermission(caller, permission) == Permission.Granted)
                return true;
            else
            {
                // A non-activity context cannot show the prompt, so it gets false and nothing is
                // requested.
                if(caller is Activity)
                    ((Activity)caller).RequestPermissions(new string[] { permission }, requestCode);
            }

            return false;
        }

        public static void ProcessOnResult(Activity caller, int requestCode, string permission, Permission grantResult)
        {

            if (grantResult == Permission.Granted)
            {
                if (caller is IPermissionControl)
                {
                    ((IPermissionControl)caller).RetryAction(requestCode);
                }
            }
            else
            {
                // After a denial, false means the user chose not to be asked again, so the dialog
                // offers Settings instead of Retry.
                bool showRationale = ActivityCompat.ShouldShowRequestPermissionRationale(caller, permission);

                // For example, android.permission.CAMERA is shown as CAMERA.
                string message = "This feature requires a permission which has been denied [" + permission.Replace("android.permission.", "") + "]";
                string title = "Feature Unavailable";

                using (AlertDialog.Builder builder = new AlertDialog.Builder(caller))
                {
                    builder.SetTitle(title);
                    builder.SetMessage(message);
                    // Without IPermissionControl the dialog has no buttons and stays cancelable,
                    // so only the back key closes it.
                    if (caller is IPermissionControl)
                    {
                        if (!showRationale)
                        {
                            builder.SetNeutralButton("Open Settings", ((IPermissionControl)caller).RationaleSettingsClick);
                        }
                        else
                        {
                            builder.SetPositiveButton("Retry", ((IPermissionControl)caller).RationaleOKClick);
                        }

                        builder.SetNegativeButton("Dismiss", ((IPermissionControl)caller).RationaleDismissClick);

                        builder.SetCancelable(false);
                    }

                    builder.Create().Show();
                }
            }
        }
    }
}
