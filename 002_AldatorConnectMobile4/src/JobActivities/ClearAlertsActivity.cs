/*
 * Shows alert text passed in by the caller and, when the job's clear-alerts template control
 * allows it, lets the user clear the job's alerts. OnCreate reads the job id and text from the
 * intent, fetches the job's cached form data and finds the clear-alerts control; without that
 * control it raises a warning alert, shows a toast and closes. The button handler blanks the alert
 * fields, saves the job and finishes with Result.Ok, while Back finishes with Result.Canceled, so
 * the caller can tell the two outcomes apart.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.ConnectMobile4.Templates.TemplateForms;

namespace Aldator.ConnectMobile4.JobActivities
{
    [Activity(Label = "Alerts")]
    public class ClearAlertsActivity : BaseActivity
    {

        private int m_jobId;
        private int m_iterationId;
        private bool m_enableControls;
        private bool m_acknowledge;

        //**************************************************************
        public ClearAlertsActivity()
        {
            // Set in the constructor so that the job-data-reset check at the top of OnCreate
            // applies to this activity.
            IsJobDataLoaded = true;
        }
        //**************************************************************
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.ClearAlertsActivity);

            //If a cache reset has taken place then return to parent activity (the calling activity)
            if (IsJobDataLoaded && AppStorage.GetAppStorageInstance().JobDataReset)
            {
                // We do not need to have this activity continue as we will be going back to main screen
                Common.Log.WriteLog("Exiting activity [" + ComponentName.ClassName + "] as cache has been reset and job data is not present", Common.ELogType.Debug);
                // Finishing here stops OnCreate before it tries to read the job, whose data is
                // gone after the reset.
                Finish();
                return;
            }

            //**************************************************************
            m_jobId = Intent.GetIntExtra("jobid", 0);
            // Boolean.Parse throws if the caller leaves this extra out or passes anything other
            // than a true/false string, so callers must supply it as a string extra, not a bool
            // extra.
            m_enableControls = Boolean.Parse(Intent.GetStringExtra("enablecontrols"));
            m_acknowledge = Intent.GetBooleanExtra("acknowledge", false);

            string text = Intent.GetStringExtra("text");

            TextView myTextView = FindViewById<TextView>(Resource.Id.clearAlertsTextView);
            myTextView.SetText(text, TextView.BufferType.Normal);

            Templates.JobTemplateFormDataContainer conDat = Templates.TemplateForms.JobTemplateForm.DataList.GetDataForGivenJob(m_jobId, true);     //True = Keep it in cache, as the rest of the activity needs it.

            TemplateControl tempCtrl = conDat.LoadedJob.TemplateForm.FindTemplateControl(typeof(TemplateClearAlerts));
            TemplateClearAlerts clearAlerts = null;
            if (tempCtrl != null)
            {
                clearAlerts = (TemplateClearAlerts)tempCtrl;
            }
            else
            {
                // Without the clear-alerts control the screen cannot be set up, so the problem is
                // reported both as an alert and to the user before closing.
                AlertHandler.SendAlert(AlertMessageID.ErrorClearingAlertsWithNoTMPLArguments, "A problem occurred setting up the clear alerts activity", Common.EAlertType.WarningAlert);
                Toast.MakeText(this, "A problem occurred setting up the clear alerts activity, please contact support.", ToastLength.Long).Show();
                Finish();
                return;
            }

            bool canClearAlerts;

            // Only the Never mode hides the button; Always, IfNecessary and any other value all
            // allow clearing.
            if (clearAlerts.HandHeldEditMode == EHandHeldEditMode.HandHeldEditModeAlways)
            {
                canClearAlerts = true;
            }
            else if (clearAlerts.HandHeldEditMode == EHandHeldEditMode.HandHeldEditModeNever)
            {
                canClearAlerts = false;
            }
            else if (clearAlerts.HandHeldEditMode == EHandHeldEditMode.HandHeldEditModeIfNecessary)
            {
                canClearAlerts = true;
            }
            else
            {
                canClearAlerts = true;
            }

            Button buttonClearAlerts = FindViewById<Button>(Resource.Id.buttonClearAlerts);

            if (canClearAlerts)
            {
                
                buttonClearAlerts.Click += button_Click;
            }
            else
            {
                // The button is removed from its layout rather than disabled, so no clearing
                // control is shown at all.
                LinearLayout linLayout = FindViewById<LinearLayout>(Resource.Id.ClearAlertsLinearLayout);
                linLayout.RemoveView(buttonClearAlerts);
            }
        }

        //**************************************************************
        private void button_Click(object sender, EventArgs e)
        {


            // The job is fetched again from the cache rather than kept from OnCreate, and saved
            // back once its alert fields are blanked.
            Templates.JobTemplateFormDataContainer conDat = Templates.TemplateForms.JobTemplateForm.DataList.GetDataForGivenJob(m_jobId, true);
            Job job = conDat.LoadedJob;

            // Alert text lives both in the alerts edit text and in the clear-alerts control; each
            // is blanked only if present, and the job is saved either way.
            TemplateEditText editText = job.GetAlertsEditText();
            if (editText != null)
            {
                editText.Value = "";
            }

            TemplateControl tempCtrl = job.TemplateForm.FindTemplateControl(typeof(TemplateClearAlerts));
            if (tempCtrl != null)
            {
                TemplateClearAlerts clearAlerts = (TemplateClearAlerts)tempCtrl;
                clearAlerts.AlertText = "";
            }
            job.SaveJobToDatabase();

            SetResult(Result.Ok);
            Finish();
        }
        public override void OnBackPressed()
        {
            // Canceled tells the caller nothing was cleared; base.OnBackPressed then finishes the
            // activity.
            SetResult(Result.Canceled);
            base.OnBackPressed();
        }

        //**************************************************************
    }
}
