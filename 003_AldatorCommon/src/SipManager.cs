using Android.Content;
using Android.Views;
using Android.Views.InputMethods;
using Android.OS;

namespace Aldator.Common
{
    public static class SipManager
    {
        public static void HideSIP(Context context, IBinder windowToken)
        {
            try
            {
                InputMethodManager imm = (InputMethodManager)context.GetSystemService(global::Android.Content.Context.InputMethodService);
                // Errors such as a null context are logged and not passed on.
                imm.HideSoftInputFromWindow(windowToken, HideSoftInputFlags.None);
            }
            catch (System.Exception ex)
            {
                Log.WriteErrorLog(ex);
            }
        }

        public static void DisplaySIP(Context context, IBinder windowToken)
        {
            try
            {
                InputMethodManager imm = (InputMethodManager)context.GetSystemService(global::Android.Content.Context.InputMethodService);
                // ShowSoftInputFromInputMethod expects the input method's own token; failures are
                // only logged.
                imm.ShowSoftInputFromInputMethod(windowToken, ShowFlags.Implicit);
            }
            catch (System.Exception ex)
            {
                Log.WriteErrorLog(ex);
            }
        }
    }

}
