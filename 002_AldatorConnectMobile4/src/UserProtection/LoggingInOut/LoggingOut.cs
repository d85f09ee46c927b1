/*
 * Asks the user to confirm logging out and reports the choice to the calling screen as the
 * activity result. Confirming clears the stored logged-in user, sends the server a LOGOUT
 * user-session message naming that user, flags urgent messages for the next synchronisation and
 * finishes with Result.Ok. Cancel finishes with Result.Canceled and changes nothing.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Aldator.ConnectMobile4.Support;
using Aldator.Common;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.Common;

namespace Aldator.ConnectMobile4.UserProtection.LoggingInOut
{
    [Activity(Label = "Log Out")]
    public class LoggingOut : BaseActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.LoggingOut);
            DisplayCompanyLogo();
            Button logOutButton = FindViewById<Button>(Resource.Id.logOutButton);
            logOutButton.SetBackgroundColor(Android.Graphics.Color.Red);
            logOutButton.Click += new EventHandler(logOutButton_Click);
            Button cancelButton = FindViewById<Button>(Resource.Id.cancelButton);
            cancelButton.Click += new EventHandler(cancelButton_Click);
        }

        private void DisplayCompanyLogo()
        {
            // The logo is skipped when the activity is already finishing.
            if (IsFinishing == false)
            {
                LogoSupport logoSupport = new LogoSupport(ViewSupport.GetOrientation(this), WindowManager.DefaultDisplay, this, Resource.Drawable.brand);
                ImageView logoImageView = FindViewById<ImageView>(Resource.Id.logoLogOutImageView);
                logoSupport.ShowLogo(logoImageView);
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            Common.Log.WriteLog("LoggingOut Cancel clicked", ELogType.LOW);
            Intent intent = new Intent();
            SetResult(Result.Canceled, intent);
            Finish();
        }

        private void logOutButton_Click(object sender, EventArgs e)
        {
            Common.Log.WriteLog("LoggingOut OK clicked", ELogType.LOW);
            // The id and full name are read before the stored user is cleared, so the message
            // still names the user who logged out.
            string userId = UserSessionManager.GetLoggedInUser();
            string userName = ConnectUser.GetFullName(userId);
            UserSessionManager.SetLoggedInUser("");
            ConnectMessage message = UserSessionManager.CreateUserSessionMessage(new TUserList() { new TUser() { UserID = userId, UserName = userName } }, EMessageType.LogOUT);
            BaseHttpFuncs.SendConnectDocument(message, "User session: " + EMessageType.LogOUT.ToString(), SendPortMode.DefaultPort);
            // Flags that urgent messages are waiting for the server synchronisation.
            BaseHttpFuncs.ServerSynchronize.UrgentMessages = true;
            Intent intent = new Intent();
            SetResult(Result.Ok,intent);
            Finish();
        }
        
    }
}
