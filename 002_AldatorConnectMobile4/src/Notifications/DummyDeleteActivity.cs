/*
 * Runs as an invisible step when it is started with a "nottype" extra. A value of "messages", in
 * any letter case, clears the stored new-message notifications. The activity then finishes at
 * once, and any exception is reported through the alert handler.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using Aldator.Common.DataStorage;
using Aldator.ConnectMobile4.JobActivities;
using Aldator.ConnectMobile4.Support;

namespace Aldator.ConnectMobile4.Notifications
{
    [Activity(Label = "DummyDeleteActivity")]
    public class DummyDeleteActivity : BaseActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);

                // A missing extra gives null here, so nothing is cleared, but the activity still
                // finishes.
                var t = Intent.GetStringExtra("nottype")?.ToLower();

                if (t != null && t == "messages")
                {
                    MessagesNotification.ClearNewMessages();
                }

                Finish();
            }
            catch (System.Exception ex)
            {
                Connect.Common.AlertHandler.SendAlert(6348, "A problem occurred in OnCreate in DummyDeleteActivity", ex, Connect.Common.AlertLevels.CodeError);
            }
        }
    }
}
