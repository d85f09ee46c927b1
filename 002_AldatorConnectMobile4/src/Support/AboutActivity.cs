/*
 * Shows an About screen with two tabs, Info and Legal, and fills the Info fields from the app's
 * setup data: product version, company, user, IDs, and server address, port and version. Each
 * field goes through AssignValue, which writes the text into its value view. When the value is
 * null or empty, AssignValue removes both the label and value views so the row disappears.
 */
using System;

using Android.App;
using Android.OS;
using Android.Widget;
using Android.Content.PM;

using Aldator.Connect.Common;

namespace Aldator.ConnectMobile4.Support
{

    [Activity(Label = "About Connect Mobile")]
    public class AboutActivity : BaseTabActivity
    {
        #region Protected Members

        protected override void OnCreate(Bundle bundle)
        {
            // Set before base.OnCreate so the flag is already in place while the base activity
            // sets itself up.
            this.CheckCache = false;

            base.OnCreate(bundle);

            // Screen style
            SetContentView(Resource.Layout.AboutActivity);

     
            // Setup the UI.
            this.AddInfoTab();
            // Tabs appear in the order they are added, so Info comes first and Legal second; both
            // exist before the tab headers are configured below.
            this.AddLegalTab();
            // Runs after SetContentView, since it looks up views in the inflated layout.
            this.WriteFields();
            ViewSupport.ConfigureTabHeaders(this, this.TabHost.TabWidget);
        }

        #endregion Protected Members

        #region Private Methods

        private void AddLegalTab()
        {
            var legalSpec = this.TabHost.NewTabSpec("Legal");
            legalSpec.SetIndicator("Legal");
            legalSpec.SetContent(Resource.Id.legalTab);
            this.TabHost.AddTab(legalSpec);
        }

        private void AddInfoTab()
        {
            var infoTabSpec = this.TabHost.NewTabSpec("Info");
            infoTabSpec.SetIndicator("Info");
            infoTabSpec.SetContent(Resource.Id.infoTab);
            this.TabHost.AddTab(infoTabSpec);
        }

        private void WriteFields()
        {
            // The container from which empty rows are removed; AssignValue only removes views from
            // this layout.
            LinearLayout parentLayout = this.FindViewById<LinearLayout>(Resource.Id.Test);                                
          
  
            //This version
            this.AssignValue(TSetupBase.GeneralInfo.ProductVersion.ToString(), this.FindViewById<TextView>(Resource.Id.versionDesc), this.FindViewById<TextView>(Resource.Id.versionText), parentLayout);


            // Company name.
            UserInfo userInfo = TSetupBase.User;
            this.AssignValue(userInfo.CompanyName, this.FindViewById<TextView>(Resource.Id.companyDesc), this.FindViewById<TextView>(Resource.Id.companyText), parentLayout);

            // User Name.
            if (TSetupBase.Database.SystemDatabase.IsSetup == true)            
            {
                // The user's full name is read only once the system database is set up; otherwise
                // the empty string below hides the row.
                this.AssignValue(userInfo.FullName.Value, this.FindViewById<TextView>(Resource.Id.userNameDesc), this.FindViewById<TextView>(Resource.Id.userName), parentLayout);
            }
            else
            {
                this.AssignValue("", this.FindViewById<TextView>(Resource.Id.userNameDesc), this.FindViewById<TextView>(Resource.Id.userName), parentLayout);
            }

            // Company ID.
            this.AssignValue(userInfo.CompanyID, this.FindViewById<TextView>(Resource.Id.companyIDDesc), this.FindViewById<TextView>(Resource.Id.companyID), parentLayout);

            // User ID.
            this.AssignValue(userInfo.UserID, this.FindViewById<TextView>(Resource.Id.userIDDesc), this.FindViewById<TextView>(Resource.Id.userID), parentLayout);

            // Connect Server IP.
            this.AssignValue(userInfo.ServerURL, this.FindViewById<TextView>(Resource.Id.connectServerIPDesc), this.FindViewById<TextView>(Resource.Id.connectServerIP), parentLayout);

            // Connect Server Port.
            this.AssignValue(userInfo.ServerPort.ToString(), this.FindViewById<TextView>(Resource.Id.connectServerPortDesc), this.FindViewById<TextView>(Resource.Id.connectServerPort), parentLayout);

            // Connect Server Version.
            Version serverVersion = TSetupBase.ConnectServerVersion;
            // A missing server version becomes null, which hides the row instead of calling
            // ToString on null.
            this.AssignValue((serverVersion == null ? null : serverVersion.ToString()), this.FindViewById<TextView>(Resource.Id.connectServerVersionDesc), this.FindViewById<TextView>(Resource.Id.connectServerVersion), parentLayout);
        }

        /// <summary>
        /// For a value such as "443" the text is written into info; for null or "" both views are
        /// taken out of parentLayout and info is left untouched. Text made only of whitespace
        /// counts as a value.
        /// </summary>
        private void AssignValue(string field, TextView description, TextView info, LinearLayout parentLayout)
        {
            if (field == null || field == "")
            {
                parentLayout.RemoveView(description);
                parentLayout.RemoveView(info);
                return;
            }

            info.SetText(field, TextView.BufferType.Normal);
        }

        #endregion Private Methods

    }    // class
}
