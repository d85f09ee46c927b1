/*
 * Returns the app to a logged-out, first-run state: once syncing has finished it clears shared
 * preferences, disconnects the databases, resets the data folders and flags the system database
 * for rebuild.
 */
using Android.App;
using Android.Content;
using Android.Widget;
using Aldator.Connect.Common;
using Aldator.ConnectMobile4.StartUpCloseRoutines;

namespace Aldator.ConnectMobile4
{
    public static class CompleteResetManager
    {

        public static bool CompleteResetInitiated { get; set; }

        public static void DoCompleteReset(BaseActivity baseActivity)
        { 
            Toast.MakeText(baseActivity, "Resetting the app as the server has been reset" , ToastLength.Long).Show(); 

            ProcessCompleteReset(baseActivity);
        }

        public static void ProcessCompleteReset(Activity activity)
        {
            OnLogOut.WaitFinishSyncing();

            TSharedPrefSetupBase.ClearAllValues();

            DatabaseSQLite.DisconnectFromDBs();

            TSetupBase.Dirs.ResetDeleteFolders();

            TSharedPrefSetupBase.Local.ForceResetSystemDatabase = true;

            TSetupBase.Database.SystemDatabase.IsSetup = false;

            // Cleared here so tab activities stop finishing themselves on resume.
            CompleteResetInitiated = false;
           
            // A LogInActivity stays open; any other activity starts the login screen with ClearTop
            // and then finishes.
            if (!(activity is LogInActivity))
            {
                Intent intent = new Intent();

                intent.SetFlags(ActivityFlags.ClearTop);

                intent.SetClass(activity, typeof(LogInActivity));

                activity.StartActivity(intent);

                activity.Finish();
            }
        }

    }
}
