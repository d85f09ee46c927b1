/*
 * Activity that, once created, clears the stored new-job messages through NewJobNotification and
 * finishes straight away; an exception in these steps is not caught here.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;

namespace Aldator.ConnectMobile4.Notifications
{
    [Activity(Label = "DummyNewJobActivity")]
    public class DummyNewJobActivity : BaseActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            NewJobNotification.ClearNewJobMessages();

            Finish();
        }
    }
}
