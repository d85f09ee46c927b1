// Stand-in for Android: another app on the phone (browser, dialler, camera, file picker...) that an
// intent without one of the app's own classes opens. It shows as a screen of its own; the device
// leaves it with `back` (result Canceled) or answers it with a file path (`dialog PATH`): a picker
// returns that file, a camera copies it to the output the app asked for.
using System.IO;
using Android.App;
using Android.Content;

namespace Android.Host
{
    public static class ExternalApps
    {
        private static Intent s_intent;
        private static int s_requestCode;
        private static Activity s_caller;

        /// <summary>The intent the other app on screen was opened with, or null.</summary>
        public static Intent Current
        {
            get { return s_intent; }
        }

        internal static void Open(Intent intent, int requestCode, Activity caller)
        {
            Phone.Say("phone: opens another app for " + intent);
            Activity top = ActivityStack.Top;
            if (top != null && top.LifeState == Activity.State.Resumed)
            {
                top.PerformPause();
                top.LifeState = Activity.State.Paused;
            }
            s_intent = intent;
            s_requestCode = requestCode;
            s_caller = requestCode >= 0 ? caller : null;
        }

        /// <summary>Leaves the other app: the caller gets Canceled.</summary>
        public static void Back()
        {
            Return(Result.Canceled, null);
        }

        /// <summary>Answers the other app with a file, or the system's battery optimisation request with Allow or Deny.</summary>
        public static string Answer(string path)
        {
            if (s_intent.Action == "android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS")
            {
                if (path == "Allow")
                {
                    Android.OS.PowerManager.AllowUnrestricted(s_intent.Data.ToString().Substring("package:".Length));
                }
                Return(path == "Allow" ? Result.Ok : Result.Canceled, null);
                return null;
            }
            if (!File.Exists(path))
            {
                return "no file " + path;
            }
            var output = s_intent.GetParcelableExtra(Android.Provider.MediaStore.ExtraOutput) as Android.Net.Uri;
            if (output != null && output.Path != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(output.Path));
                File.Copy(path, output.Path, true);
                Return(Result.Ok, new Intent());
            }
            else
            {
                Return(Result.Ok, new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(path))));
            }
            return null;
        }

        private static void Return(Result result, Intent data)
        {
            Activity caller = s_caller;
            int requestCode = s_requestCode;
            s_intent = null;
            s_caller = null;
            Activity top = ActivityStack.Top;
            if (caller != null)
            {
                caller.PendingResults.Add(() => caller.PerformActivityResult(requestCode, result, data));
            }
            if (top != null && top.LifeState == Activity.State.Paused)
            {
                ActivityStack.ResumeTop();
            }
        }
    }
}
