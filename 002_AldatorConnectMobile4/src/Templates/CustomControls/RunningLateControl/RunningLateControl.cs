/*
 * Lets a driver report that they will be late for a job, and sends that as a high-priority message
 * to "system". The template control arrives through ObjectStorer under a guid from the intent.
 * OnCreate loads it, wires the two spinners and the OK button, then fills the spinners. On OK the
 * selections are validated and turned into an "ETA Update" text against the job period closest to
 * now; the message is sent and the activity closes. Both OK and Back remove the stored control
 * from ObjectStorer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.Common.UserMessages;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.ConnectMobile4.Support;
using Environment = System.Environment;

namespace Aldator.ConnectMobile4.Templates.CustomControls.RunningLateControl
{
    [Activity(Label = "Running Late")]
    public class RunningLateControl : BaseActivity
    {
        private int m_jobID;
        private string m_guid;
        private TemplateRunningLate m_templateControl;

        private Spinner m_reasonsSpinner;
        private Spinner m_latenessSpinner;
        private List<string> m_reasonsMask;
        /// <summary>
        /// Minutes for each lateness option in spinner order, without the leading placeholder, so
        /// spinner position p maps to index p - 1 here.
        /// </summary>
        private List<int> m_noMinsMask = new List<int>();

        public RunningLateControl() : base()
        {
            this.IsJobDataLoaded = true;
        }

        protected override void OnCreate(Bundle bundle)
        {
            // Any failure during setup is reported through AlertHandler and a toast, and the
            // activity stays open in whatever state it reached.
            try
            {
                base.OnCreate(bundle);
                SetContentView(Resource.Layout.RunningLateLayout);

                // Order matters: the stored template control must be loaded and the spinners found
                // before PopulateSpinners uses both.
                GetBundleData();

                GetControls();

                PopulateSpinners();
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(6303, "A problem occurred setting up the running late control", e, Aldator.Connect.JobLibrary.AlertType.eWork);
                Toast.MakeText(this, "A problem occurred displaying this form. Please contact support.", ToastLength.Long).Show();
            }
        }

        private void PopulateSpinners()
        {
            m_reasonsMask = m_templateControl.GetReasons();
            // Reason position 0 must be the placeholder, because ValidateData treats position 0 as
            // no choice. The placeholder is only inserted when the list lacks it.
            if (!m_reasonsMask.Contains("<Please Select>"))
            {
                m_reasonsMask.Insert(0, "<Please Select>");
            }
            ConnectArrayAdapter adapter = new ConnectArrayAdapter(this, m_reasonsSpinner, m_reasonsMask);
            adapter.TextGravity = Android.Views.GravityFlags.CenterHorizontal;
            m_reasonsSpinner.Adapter = adapter;

            List<string> tMask = new List<string> { "<Please Select>" };
            const int MAXTIMELATE = 8 * 60; // 8 hours
            const int TIMESTEP = 15;
            // Builds 32 options from 15 to 480 minutes in 15-minute steps. For example, 15 gives
            // "15 mins", 60 gives "1 hour" and 135 gives "2 hours 15 mins".
            for (int i = TIMESTEP; i <= MAXTIMELATE; i += TIMESTEP)
            {
                m_noMinsMask.Add(i);
                string s = "";
                int minutes = i % 60;
                int hours = i / 60;
                if (hours > 0)
                {
                    s = s + hours.ToString() + (hours == 1 ? " hour" : " hours");
                }
                if (minutes > 0)
                {
                    if (s.Length > 0)
                    {
                        s += " ";
                    }
                    s = s + minutes.ToString() + " mins";
                }
                tMask.Add(s);
            }

            adapter = new ConnectArrayAdapter((Context)this, m_latenessSpinner, tMask);
            adapter.TextGravity = Android.Views.GravityFlags.CenterHorizontal;
            m_latenessSpinner.Adapter = adapter;
        }


        private void GetControls()
        {
            m_reasonsSpinner = FindViewById<Spinner>(Resource.Id.spinnerReasons);
            m_latenessSpinner = FindViewById<Spinner>(Resource.Id.spinnerLateness);

            ViewSupport.AddBorderToView(m_reasonsSpinner, this);
            ViewSupport.AddBorderToView(m_latenessSpinner, this);

            Button okButton = FindViewById<Button>(Resource.Id.buttonOK);
            okButton.Click += okButton_Click;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            try
            {
                string reason;
                int noMins;
                // ValidateData has already shown a toast listing what is missing, so the form just
                // stays open.
                if (!ValidateData(out reason, out noMins))
                {
                    return;
                }

                // Push the message onto the Server
                NewMessage msg = new NewMessage();
                msg.EnteredDT = TConverting.GetCurrentDT();
                msg.JobID = this.m_jobID;
                msg.To = "system";
                msg.MessageText = GetMessageText(reason, noMins);
                msg.ResponseRequired = false;
                msg.ReadReceipt = false;
                msg.IsHighPriority = true;
                // The stored control is removed only after a successful send. If sending throws,
                // the catch runs and both the activity and the stored data remain.
                msg.SendToServer(true);
                Finish();
                ObjectStorer.RemoveData(m_guid);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6302, "A problem occurred sending a running late message", ex, Aldator.Connect.JobLibrary.AlertType.eWork);
                Toast.MakeText(this, "A problem occurred sending this message. Please contact support.", ToastLength.Long).Show();
            }
        }

        private string GetMessageText(string reason, int noMins)
        {
            JobDetails jobDetails = JobDetails.GetJobDetails(m_jobID);
            // Determine the date/time of the time near job
            DateTime dtNow = TConverting.GetCurrentDT();
            // Periods are ordered by absolute distance from now, so a period 10 minutes past beats
            // one 30 minutes ahead.
            List<JobDetailPeriod> nearestPeriods = jobDetails.JobPeriods
                .OrderBy(p => Math.Abs((p.ScheduledDT - dtNow).TotalMinutes)).ToList();

            JobDetailPeriod nearestPeriod = nearestPeriods.Count > 0 ? nearestPeriods[0] : null;

            //NOTE: Nearest Period should not be null in a healthy system
            if (nearestPeriod != null)
            {
                // For example, a nearest period at 14:30 and 75 minutes late gives "ETA Update:
                // 14:30 + 1 hour 15 minutes, Reason: Traffic".
                return "ETA Update: " + nearestPeriod.ScheduledDT.ToString("HH:mm") + " + "
                    + GetDisplayTime(noMins) + ", Reason: " + reason;
            }
            else
            {
                return "ETA Update: " + GetDisplayTime(noMins) + " late, Reason: " + reason;
            }
        }

        /// <summary>
        /// Uses the same hour and minute split as the spinner labels but spells out "minutes". An
        /// input of 0 would give an empty string, though the spinner never offers it.
        /// </summary>
        private string GetDisplayTime(int noMins)
        {
            int minutes = noMins % 60;
            int hours = noMins / 60;
            string s = "";
            if (hours > 0)
            {
                s = s + hours.ToString() + (hours == 1 ? " hour" : " hours");
            }
            if (minutes > 0)
            {
                if (s.Length > 0)
                {
                    s += " ";
                }
                s = s + minutes.ToString() + " minutes";
            }
            return s;
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
            // Backing out also releases the stored template control, so it does not stay in
            // ObjectStorer.
            ObjectStorer.RemoveData(m_guid);
        }

        /// <summary>
        /// Returns false, with reason "" and noMins -1, when either choice is missing. Both
        /// messages are collected on separate lines in one toast.
        /// </summary>
        private bool ValidateData(out string reason, out int noMins)
        {
            bool valid = true;
            reason = "";
            noMins = -1;
            string errs = "";
            if (m_reasonsSpinner.SelectedItemPosition == 0)
            {
                // Invalid
                errs += "You must select a reason";
                valid = false;
            }
            else
            {
                reason = m_reasonsMask[m_reasonsSpinner.SelectedItemPosition];
            }
            if (m_latenessSpinner.SelectedItemPosition == 0)
            {
                if (errs.Length > 0)
                {
                    errs += Environment.NewLine;
                }
                errs += "You must select how late you will be";
                valid = false;
            }
            else
            {
                // Spinner position 1 is the first real option, 15 minutes, held at index 0 of
                // m_noMinsMask.
                noMins = m_noMinsMask[m_latenessSpinner.SelectedItemPosition - 1];
            }

            if (!valid)
            {
                Toast.MakeText(this, errs, ToastLength.Long).Show();
            }

            return valid;
        }

        private void GetBundleData()
        {
            this.m_jobID = Intent.GetIntExtra("jobid", 0);
            this.m_guid = Intent.GetStringExtra("guid");
            // The guid is kept because the same key is used later to remove this entry.
            this.m_templateControl = ObjectStorer.GetData<TemplateRunningLate>(m_guid);
        }
    }
}
