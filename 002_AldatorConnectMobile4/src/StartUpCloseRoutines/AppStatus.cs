/*
 * Login lifecycle states: logged in or out, setting up, logging out, or NotSet.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Aldator.ConnectMobile4.StartUpCloseRoutines
{
    public enum AppStatus { LoggedIn, LoggedOut, SettingUp, LoggingOut, NotSet }
}
