/*
 * Hides or toggles the on-screen soft keyboard for a given window through the system input method
 * service, logging any failure rather than throwing it.
 */
using Android.Content;
using Android.Views;
using Android.Views.InputMethods;
using Android.OS;

namespace Aldator.Common
{
    public static class SipManager
    {
        /// <summary>
        /// The window token ties the request to that window's input; a null context fails the
        /// service lookup, and the catch logs it.
        /// </summary>
        public static void HideSIP(Context context, IBinder windowToken)
        {
            try
            {
                InputMethodManager imm = (InputMethodManager)context.GetSystemService(global::Android.Content.Context.InputMethodService);
                imm.HideSoftInputFromWindow(windowToken, HideSoftInputFlags.None);
            }
            catch (System.Exception ex)
            {
                Log.WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// Because this toggles, calling it while the keyboard is already visible hides it.
        /// </summary>
        public static void DisplaySIP(Context context, IBinder windowToken)
        {
            try
            {
                InputMethodManager imm = (InputMethodManager)context.GetSystemService(global::Android.Content.Context.InputMethodService);
                // ToggleSoftInputFromWindow accepts the window's token; failures are
                // only logged.
                imm.ToggleSoftInputFromWindow(windowToken, ShowSoftInputFlags.Implicit, HideSoftInputFlags.None);
            }
            catch (System.Exception ex)
            {
                Log.WriteErrorLog(ex);
            }
        }
    }

}
