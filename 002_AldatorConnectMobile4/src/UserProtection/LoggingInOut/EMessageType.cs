/*
 * Login message kinds, pinned to 0 and 1 so their numbers stay fixed even if the members are
 * reordered.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Aldator.ConnectMobile4.UserProtection.LoggingInOut
{
    public enum EMessageType { LogIN = 0, LogOUT = 1 }
}
