// Stand-in for Android: Android.Views.InputMethods.InputMethodManager, the on-screen keyboard. The
// phone notes whether it is shown; the device types text straight into views.
using System;
using Android.OS;
using Android.Views;

namespace Android.Views.InputMethods
{
    /// <summary>
    /// One static flag stands for the keyboard here. The view, the window token and every flags
    /// argument are ignored, unlike Android, which honours them.
    /// </summary>
    public class InputMethodManager : Java.Lang.Object
    {
        internal InputMethodManager()
        {
        }

        internal static bool KeyboardShown { get; private set; }

        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            bool wasShown = KeyboardShown;
            KeyboardShown = false;
            return wasShown;
        }

        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            KeyboardShown = true;
            return true;
        }

        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags)
        {
            KeyboardShown = !KeyboardShown;
        }

        public void ToggleSoftInputFromWindow(IBinder windowToken, ShowSoftInputFlags showFlags, HideSoftInputFlags hideFlags)
        {
            KeyboardShown = !KeyboardShown;
        }
    }

    [Flags]
    public enum ShowFlags
    {
        Implicit = 1,
        Forced = 2,
    }

    [Flags]
    public enum ShowSoftInputFlags
    {
        None = 0,
        Implicit = 1,
        Forced = 2,
    }

    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        NotAlways = 2,
    }
}
