using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;

namespace Aldator.ConnectMobile4.JobActivities
{
    [Activity(Label = "My Activity")]

    public class DummyJobRemovedActivity : Android.App.Activity
    {
        

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            
            // Runs on every launch, so each time the redirect opens this activity the removal
            // messages are cleared.
            Notifications.JobRemovedNotification.ClearJobRemovedMessages();
            // Finishes at once so this activity never shows; it exists only to clear job removed
            // messages.
            Finish();       //We redirect here when a job is removed so that the removal messages can be cleared
            
        }
    }
}
