/*
 * Walks the user through a two-step shake calibration driven by the Start button. The first press
 * registers an AccelerationEventListener in background mode; its callback stores the rate and
 * switches the screen to the shake step. The second press registers a listener in shaking mode.
 * After five seconds its callback vibrates, saves the background rate and the floored peak
 * magnitude, and restarts the panic service. A third press, now labelled OK, returns to
 * StartScreen; each listener is unregistered in its own callback.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Hardware;
using System;
using System.Text;
using Android.Content.PM;
using Aldator.Common.DataStorage;
using System.Collections.Generic;
using Android.Graphics;
using Aldator.Connect.Common;
using Aldator.ConnectMobile4.StartUpCloseRoutines;
using Aldator.ConnectMobile4.Support;
using Aldator.Common;
using System.Linq;
using Aldator.Connect.JobLibrary;

namespace Aldator.ConnectMobile4.Panic
{
    [Activity(Label = "CalibrateShaking")]
    public class CalibrateShaking : BaseActivity, IBackGroundRateCallBack, IShakingCallBack
    {

        private Button m_calibrateButton;
        private TextView m_feedbackTextView;
        private AccelerationEventListener m_listener;
        private SensorManager m_sensorManager;
        /// <summary>
        /// Stays -1 until the background step reports; the click handler uses it to tell which step
        /// comes next.
        /// </summary>
        private double m_backGroundRate = -1;
        /// <summary>
        /// Read from the launching intent; when true, pressing back starts the panic service.
        /// </summary>
        bool m_startserviceatend;
        /// <summary>
        /// Null or empty until the shake step completes; once filled, the next click leaves the
        /// screen.
        /// </summary>
        List<double> m_shakingValues;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            this.RequestedOrientation = this.GetOrientation();
            SetContentView(Resource.Layout.CalibrateShaking);
            m_startserviceatend = this.Intent.GetBooleanExtra("startserviceatend", false);
            m_sensorManager = (SensorManager)GetSystemService(SensorService);
            m_calibrateButton = FindViewById<Button>(Resource.Id.calibrate_button);
            m_feedbackTextView = FindViewById<TextView>(Resource.Id.calibrate_feedback_textview);
            m_calibrateButton.Click += M_calibrateButton_Click;

            SetUpInitialState();

        }

        void M_calibrateButton_Click(object sender, EventArgs e)
        {
            // Disabled so a second press cannot register another listener; each callback
            // re-enables it.
            m_calibrateButton.Enabled = false;
            if (m_backGroundRate == -1)
            {
                //Setting the background - get a value for this
                m_listener = new AccelerationEventListener(this, this);
                // Fastest delay on the linear-acceleration sensor, which reports acceleration
                // without gravity. A still phone therefore reads near zero and stays under the
                // background calculator's limit of 3.
                m_sensorManager.RegisterListener(m_listener, m_sensorManager.GetDefaultSensor(SensorType.LinearAcceleration), SensorDelay.Fastest);
                m_feedbackTextView.Text = "Calculating";
                m_feedbackTextView.SetTextColor(Color.Red);
                return;
            }
            else if (m_shakingValues == null || m_shakingValues.Count == 0)
            {
                m_listener = new AccelerationEventListener(this, this, true);
                m_sensorManager.RegisterListener(m_listener, m_sensorManager.GetDefaultSensor(SensorType.LinearAcceleration), SensorDelay.Fastest);
                m_feedbackTextView.Text = "Calculating";
                m_feedbackTextView.SetTextColor(Color.Red);
                return;
            }
            Intent intent = new Intent();
            // ClearTop brings an existing StartScreen forward and removes the activities above it,
            // instead of stacking a new one.
            intent.SetFlags(ActivityFlags.ClearTop);
            intent.SetClass(this, typeof(StartScreen));
            this.StartActivity(intent);
            Finish();
        }

        private void SetUpInitialState()
        {
            var sb = new StringBuilder();
            m_feedbackTextView.SetTextColor(Color.Black);
            sb.Append("To get the shaking trigger working correctly your device needs to be calibrated.");
            sb.Append(" When you are ready please click Start and hold the phone still for 5 seconds.");
            m_feedbackTextView.Text = sb.ToString();
            m_calibrateButton.Text = "Start";
        }

        /// <summary>
        /// A saved maximum marks completed calibration; the background rate alone does not count.
        /// </summary>
        public static bool HasShakingBeenCalibrated()
        {
            return BackgroundAccelerationCalculator.GetSavedMaxAcceleration() != -1;
        }

        public void BackgroundRateReturned(double backGroundRate)
        {
            m_backGroundRate = backGroundRate;
            // Unregistering here stops further readings. Left registered, the listener would move
            // on to its detection branch with whatever maximum is saved.
            m_sensorManager.UnregisterListener(m_listener);
            m_listener = null;
            SetUpShakeState();
            m_calibrateButton.Enabled = true;
        }

        private void SetUpShakeState()
        {
            m_feedbackTextView.SetTextColor(Color.Black);
            var sb = new StringBuilder();
            sb.Append(" Now please press Start and shake the phone for 5 seconds. It will vibrate at the end");
            m_feedbackTextView.Text = sb.ToString();
            m_calibrateButton.Text = "Start";

        }

        public void ShakingReturned(List<double> readings )
        {
            m_feedbackTextView.SetTextColor(Color.Black);
            m_calibrateButton.Enabled = false;
            var vibrator = (Vibrator)GetSystemService(VibratorService);
            // Android vibration pattern: no delay, vibrate 1000 ms, pause 500 ms; -1 plays it once
            // without repeating.
            long[] pattern = { 0, 1000, 500 };
            vibrator.Vibrate(pattern, -1);
            m_shakingValues = readings;
            // The listener keeps calling this for every reading after five seconds, so it is
            // unregistered straight away.
            m_sensorManager.UnregisterListener(m_listener);
            m_listener = null;
            StoreValues();

            m_feedbackTextView.Text = "Settings saved. Press OK to exit";
            m_calibrateButton.Text = "OK";
            // Restarted after StoreValues, so whatever the service reads from preferences on start
            // sees the new values.
            PanicManager.StopPanicService();
            PanicManager.StartPanicService();
            m_calibrateButton.Enabled = true;
        }

        /// <summary>
        /// Starts the panic service only when the launching intent asked for it; the base back
        /// handling is not called.
        /// </summary>
        public override void OnBackPressed()
        {
            if (m_startserviceatend)
            {
                PanicManager.StartPanicService();
            }
        }

        private void StoreValues()
        {
            // The listener has already saved this rate; it is written again alongside the maximum.
            BackgroundAccelerationCalculator.SaveBackgroundRate((float)m_backGroundRate);
            var d = m_shakingValues.Max();
            // Floor of 30 on the peak magnitude; detection triggers at a third of this value. A
            // peak of 45 gives 15, while a peak of 20 is raised to 30 and gives 10.
            if (d < 30)
            {
                d = 30;
            }
            BackgroundAccelerationCalculator.SaveMaxAcceleration((float)d);


           
        }
    }
}
