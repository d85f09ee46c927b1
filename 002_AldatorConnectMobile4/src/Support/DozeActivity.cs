/*
 * Asks the user to exempt this app from battery optimisation. The OK button opens the system
 * request screen for this package. When the user comes back, OnResume checks the whitelist and,
 * once the app is on it, shows a confirmation and closes the activity. Errors in each step are
 * sent as alerts instead of being thrown.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Content.PM;

using Aldator.Connect.Common;

namespace Aldator.ConnectMobile4.Support
{
    [Activity(Label = "Doze Configuration")]
    public class DozeActivity : BaseActivity
    {
        #region Protected Members

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                CheckCache = false;

                base.OnCreate(bundle);
                SetContentView(Resource.Layout.RemoveFromDozeWhitelist);

                Button okBtn = FindViewById<Button>(Resource.Id.dozeOkbtn);
                okBtn.Click += okClicked;
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6882, "A problem occurred in DozeActivity.OnCreate", ex);
            }
        }

        private void okClicked(object sender, EventArgs e)
        {
            try
            {
                IgnoreOptimisationsWithPermissions();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6883, "A problem occurred in DozeActivity.okClicked", ex);
            }
        }
     

        void IgnoreOptimisationsWithPermissions()
        {
            Intent intent = new Intent();
            string packageName = this.PackageName;
            intent.SetAction("android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS");
            // The package: URI names this app, so the system dialog asks about this app only.
            intent.SetData(Android.Net.Uri.Parse("package:" + packageName));
            this.StartActivity(intent);
        }

        /// <summary>
        /// Opens the general battery optimisation settings list instead of a request aimed at this
        /// package.
        /// </summary>
        void IgnoreOptimisationsNoPermissions()
        {
            Intent intent = new Intent();
            intent.SetAction("android.settings.IGNORE_BATTERY_OPTIMIZATION_SETTINGS");
            this.StartActivity(intent);
        }

        protected override void OnResume()
        {
            try
            {
                base.OnResume();

                // Also runs on first display, so if the app is already whitelisted the activity
                // closes without the user pressing OK.
                var appIsOnWhiteList = DozeSupport.IsAppOnDozeWhitelist();
                if (appIsOnWhiteList)
                {
                    Toast.MakeText(this, "The system change has been saved.", ToastLength.Long).Show();
                    this.Finish();
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6884, "A problem occurred in DozeActivity.OnResume", ex);
            }
        }


        #endregion       
    }    // class
}
