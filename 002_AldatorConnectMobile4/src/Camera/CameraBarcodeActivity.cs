/*
 * Wraps the barcode scanner screen for a caller. It launches GoogleServicesScannerActivity, then
 * either returns the scanned value under "barcode" or, in test mode, only shows it in a toast.
 * m_isReload, restored from instance state, stops a recreated instance from opening a second
 * scanner while the first one's result is still on its way. Every path through OnActivityResult
 * ends in Finish.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;

using Aldator.ConnectMobile4.Support;
using Aldator.Common;
using Aldator.Common.DataStorage;

namespace Aldator.ConnectMobile4.Camera
{
    [Activity(Label = "Barcode Scanner")]
    public class CameraBarcodeActivity : BaseActivity
    {
        int m_jobID = -1;
        string m_tempFilePath = "";
        /// <summary>
        /// In test mode no result is set, so the caller receives Canceled.
        /// </summary>
        bool m_barcodeTestMode = false;
        //Indicates whether we are restarting this activity because the camera has closed instead of a new start
        bool m_isReload = false;
        string m_barcodeFormats = "";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            //If our job data hasn't been loaded from cache something has happened so we exit.
            if (this.IsJobDataLoaded == true && AppStorage.GetAppStorageInstance().JobDataReset == true)
            {
                Log.WriteLog("Exiting activity [" + this.ComponentName.ClassName + "] as cache has been reset and job data is not present");
                Finish();
                return;
            }

            //Get the Job ID from our intent or saved instance
            m_jobID = this.Intent.GetIntExtra("jobid", -1);
            // The intent comes first; saved state is used only when the intent had no id.
            if ((m_jobID == -1) && (savedInstanceState != null))
            {
                m_jobID = savedInstanceState.GetInt("jobid", -1);
            }

            m_barcodeTestMode = this.Intent.GetBooleanExtra("barcodetestmode", false);
            m_barcodeFormats = this.Intent.GetStringExtra("barcodeformats");

            // Any saved state sets this to true, because OnSaveInstanceState always writes true.
            if ((m_isReload == false) && (savedInstanceState != null))
            {
                m_isReload = savedInstanceState.GetBoolean("isreload", false);
            }

            //Reload elements if we are starting a new instance
            if (m_isReload == false)
            {
                this.OpenBarcodeReader();
            }
        }

        private void OpenBarcodeReader()
        {
            GoogleServicesOpen();
        }

        private void GoogleServicesOpen()
        {
            Intent activity = new Intent();
            activity.SetClass(this, typeof(GoogleServicesScannerActivity));
            // Request code 1, although OnActivityResult does not check it, so any returned result
            // is handled the same way.
            this.StartActivityForResult(
                activity, 1);

        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            outState.PutInt("jobid", m_jobID);
            // Always true when state is saved, so the next OnCreate with this bundle skips
            // launching the scanner.
            outState.PutBoolean("isreload", true);

            base.OnSaveInstanceState(outState);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);

                if (resultCode == Result.Ok)
                {
                    // A null data here throws, and the catch below finishes without a result.
                    string barcodeResult = data.GetStringExtra("barcode");

                    if (m_barcodeTestMode == true)
                    {
                        Toast.MakeText(this, barcodeResult, ToastLength.Short).Show();
                    }
                    else
                    {
                        Bundle bundle = new Bundle();
                        bundle.PutString("barcode", data.GetStringExtra("barcode"));

                        Intent intent = new Intent();
                        intent.PutExtras(bundle);
                        SetResult(Result.Ok, intent);

                    }
                }

                // Finish runs for Ok and non-Ok results alike; without SetResult the caller sees
                // Canceled.
                Finish();
            }
            catch (Exception)
            {
                Finish();
            }
        }
    }
}
