/*
 * Turns linear-acceleration sensor events into one of three outcomes, chosen by the constructor
 * that built the listener: a five-second capture of every reading handed to an IShakingCallBack, a
 * background-rate measurement through BackgroundAccelerationCalculator, or panic detection. Each
 * event's x, y and z values are reduced to one magnitude. OnSensorChanged checks the modes in that
 * order and returns after the first one that applies. In detection mode, a reading at or above the
 * stored threshold opens a window judged by a fresh PanicTriggerCalculator; that window either
 * starts PanicActivity or is closed. The background rate and maximum come from shared preferences
 * saved during calibration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Hardware;
using Android.Runtime;
using Aldator.Common;

using Aldator.Common.DataStorage;
using Aldator.Connect.Common;

namespace Aldator.ConnectMobile4.Panic
{
    public class AccelerationEventListener : Java.Lang.Object, ISensorEventListener
    {
        /// <summary>
        /// True while a trigger window is open. While it is set, every reading goes to
        /// m_triggerCalculator instead of being tested against the threshold.
        /// </summary>
        private bool m_triggerInProgress;
        private IShakingCallBack m_shakingCallback;
        private float m_backGroundRate = -1;        // - 1 if not initialized
        private BackgroundAccelerationCalculator m_backgroundRateCalculator;
        private PanicTriggerCalculator m_triggerCalculator;
        /// <summary>
        /// Threshold that opens a trigger window. While it stays -1, no window can open; it changes
        /// only once a saved maximum is read.
        /// </summary>
        private float m_trigger = -1;
        private Context m_context;
        /// <summary>
        /// The two ...ToastShown flags make each phase write its log line once. The trigger flag is
        /// cleared when a window ends, so the next window logs again.
        /// </summary>
        private bool m_settingUpBackgroundToastShown;
        private bool m_settingTriggerToastShown;
        private IBackGroundRateCallBack m_backGroundRateCallback;
        /// <summary>
        /// Sensor timestamp, in nanoseconds, of the first reading in shaking mode; -1 until that
        /// reading arrives.
        /// </summary>
        private long m_initialShakeTimestamp = -1;
        private List<double> m_shakingCalibrationValues ;

        /// <summary>
        /// Detection mode. It reuses a saved background rate when there is one; otherwise it
        /// measures the rate first from incoming readings.
        /// </summary>
        public AccelerationEventListener(Context context)
        {
            m_context = context;
            m_backGroundRate = BackgroundAccelerationCalculator.GetSavedBackgroundRate();
            if (m_backGroundRate == -1)
            {
                // With no saved rate, readings are collected until a steady background is found,
                // and the trigger is set at that point.
                m_backgroundRateCalculator = new BackgroundAccelerationCalculator();
            }
            else
            {
                 
                // The panic threshold is a third of the saved calibrated maximum. With the 30
                // floor from calibration, for example, it is 10. If no maximum was ever saved,
                // the threshold is -1/3 and no trigger window is opened.
                m_trigger = BackgroundAccelerationCalculator.GetSavedMaxAcceleration() / 3;
            }
        }

        /// <summary>
        /// Background mode for calibration. It always measures afresh, ignores any saved rate and
        /// reports the result through callBack.
        /// </summary>
        public AccelerationEventListener(Context context, IBackGroundRateCallBack callBack)
        {
            m_context = context;
            m_backGroundRateCallback = callBack;
            m_backgroundRateCalculator = new BackgroundAccelerationCalculator();
        }

        /// <summary>
        /// Shaking mode sets only the callback and a reading list, so OnSensorChanged takes its
        /// first branch on every event; detectMaxShaking only selects this overload.
        /// </summary>
        public AccelerationEventListener(Context context, IShakingCallBack callBack, bool detectMaxShaking)
        {
            m_shakingCalibrationValues = new List<double>();
            m_context = context;
            m_shakingCallback = callBack;
        }

        /// <summary>
        /// Accuracy changes are ignored; the method is required by ISensorEventListener.
        /// </summary>
        public void OnAccuracyChanged(Sensor sensor, [GeneratedEnum] SensorStatus accuracy)
        {
             
        }

        private void LogAcceleration(double acceleration, long timestamp)
        {
            using (StreamWriter sw = new StreamWriter(TSetupBase.Dirs.TemporaryFolder + "/log.txt", true))
            {
                sw.WriteLine(timestamp.ToString() + "," + acceleration.ToString());
                sw.Close();
            }
        }

        public void OnSensorChanged(SensorEvent e)
        {
            List<float> values = e.Values.ToList<float>();

            double acceleration = GetAcceleration(values);

            if (m_shakingCallback != null)
            {
                // Every reading, the first included, goes into the list handed to the callback.
                m_shakingCalibrationValues.Add(acceleration);
                if (m_initialShakeTimestamp == -1)
                {
                    m_initialShakeTimestamp = e.Timestamp;
                    return;
                }
                
                // Integer division of the nanosecond difference gives whole seconds, so
                // 4,999,999,999 ns counts as 4 and the callback waits for a full 5 s. From then on
                // it fires on every reading until the listener is unregistered.
                if (((e.Timestamp - m_initialShakeTimestamp)/ 1000000000) >= 5)
                {
                    m_shakingCallback.ShakingReturned(m_shakingCalibrationValues);
                   
                }
                return;
            } 

            // Runs only while no background rate is known. Readings go to the calculator and
            // nothing else happens until it reports a result.
            if (m_backGroundRate == -1 && m_backgroundRateCalculator != null)
            {
                if (!m_settingUpBackgroundToastShown)
                {
                    Log.WriteLog("Calculating background acceleration", ELogType.INFO);
                    m_settingUpBackgroundToastShown = true;
                }
                m_backgroundRateCalculator.AddReading(new AccelerationReading { Timestamp = e.Timestamp, Acceleration = acceleration });
                if (m_backgroundRateCalculator.BackGroundRateFound)
                {
                    m_backGroundRate = (float)m_backgroundRateCalculator.BackGroundRate;
                    Log.WriteLog("Background acceleration found [" + m_backGroundRate.ToString() + "]", ELogType.INFO);
                    // The threshold comes from the saved maximum, not from the rate just found.
                    m_trigger = BackgroundAccelerationCalculator.GetSavedMaxAcceleration() / 3;
                    BackgroundAccelerationCalculator.SaveBackgroundRate(m_backGroundRate);
                    // Dropping the calculator, together with the rate now being set, keeps later
                    // readings out of this branch.
                    m_backgroundRateCalculator = null;
                    if (m_backGroundRateCallback != null)
                    {
                        m_backGroundRateCallback.BackgroundRateReturned((double)m_backGroundRate);
                    }
                }
                return;

            }

            if (m_triggerInProgress)
            {
                if (!m_settingTriggerToastShown)
                {
                    Log.WriteLog("Trigger in progress", ELogType.INFO);
                    m_settingTriggerToastShown = true;
                }
                if (m_triggerCalculator == null)
                {
                    m_triggerCalculator = new PanicTriggerCalculator(m_trigger);
                }
                m_triggerCalculator.AddReading(new AccelerationReading { Timestamp = e.Timestamp, Acceleration = acceleration });
                if (m_triggerCalculator.TriggerValid)
                {
                    // A valid pattern starts PanicActivity. All window state is then reset, so the
                    // next over-threshold reading can open a new window.
                    CallPanic(true);
                    m_triggerInProgress = false;
                    m_triggerCalculator = null;
                    m_settingTriggerToastShown = false;

                    return;

                }
                else if (m_triggerCalculator.TimedOut)
                {
                    // A window that fails is discarded without raising panic, and detection
                    // resumes with the next reading.
                    m_triggerInProgress = false;
                    Log.WriteLog("Trigger timed out - " + m_triggerCalculator.NoReadings.ToString() + " readings taken", ELogType.INFO);
                    m_triggerCalculator = null;
                    m_settingTriggerToastShown = false;


                }
                return;
            }

            // The m_trigger > 0 test keeps detection off while the threshold is -1, or -1/3 when
            // no maximum is saved. The reading that opens the window is not itself added to the
            // new calculator.
            if (m_trigger > 0 && acceleration >= m_trigger)
            {
                m_triggerInProgress = true;
                m_triggerCalculator = new PanicTriggerCalculator(m_trigger);
            }
        }

        private void CallPanic(bool newTask)
        { 
            Log.WriteLog("Panic triggered", ELogType.INFO);
                Intent shakeIntent = new Intent();
            if (newTask)
            {
                // NewTask lets the activity be started from a context that is not itself an
                // activity.
                shakeIntent.AddFlags(ActivityFlags.NewTask);
            }
                shakeIntent.SetClass(m_context, typeof(PanicActivity));
                m_context.StartActivity(shakeIntent);
         
        }

        private double GetAcceleration(List<float> values)
        {
            // Magnitude of the x, y, z vector: for example, (3, 4, 0) gives 5.
            return Math.Sqrt(values[0] * values[0] + values[1] * values[1] + values[2] * values[2]);

        }

    }
}
