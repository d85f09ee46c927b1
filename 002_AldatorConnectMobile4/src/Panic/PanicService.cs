/*
 * Runs the panic triggers in the background. Once started, PanicService registers a
 * linear-acceleration listener when shaking is enabled and calibrated, listens for screen on and
 * off broadcasts when the power button feature is enabled, and shows the panic notification. Each
 * screen broadcast reaches the single PowerButtonReceiver, which timestamps it and hands it to a
 * PowerButtonProcessor on a new thread. Processors take turns on the receiver's shared lock: each
 * adds its press, keeps only presses inside the cut-off window, and opens PanicActivity when
 * enough remain and no PanicActivity instance is reported. OnDestroy unregisters both the listener
 * and the receiver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Hardware;
using Android.Runtime;

using Aldator.Common;
using Aldator.ConnectMobile4.Panic;
using Aldator.ConnectMobile4.Notifications;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary;

namespace Aldator.ConnectMobile4.Panic
{
    [Service]
    public class PanicService : Service
    {
        /*********************************Instance Variables*******************************/

        SensorManager m_sensorManager;

        /// <summary>
        /// Null unless RunInThread registered it; OnDestroy checks this before unregistering.
        /// </summary>
        AccelerationEventListener m_accelListener;



        /**********************************************************************************/

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // Setup runs off the main thread, and every start command starts another setup thread.
            var thread = new System.Threading.Thread(new System.Threading.ThreadStart(RunInThread));
            thread.Start();

            return base.OnStartCommand(intent, flags, startId);
        }


        public override void OnDestroy()
        {
            try
            {
                if (m_accelListener != null)
                    m_sensorManager.UnregisterListener(m_accelListener);

                // Unregister also clears the singleton, so the next Instance call builds a new
                // receiver with an empty press history.
                PowerButtonReceiver.Unregister(this);

                base.OnDestroy();
            }
            catch (Exception exc)
            {
                AlertHandler.SendAlert(6992, "A problem occurred in PanicService.OnDestroy", exc, 2);
            }
        }

        private void RunInThread()
        {
            try
            {
                m_sensorManager = (SensorManager)GetSystemService(Context.SensorService);

                // Both conditions must hold: shaking defaults to on but is ignored until
                // calibration has been done.
                if (IsAccelerationTurnedOn() == true && CalibrateShaking.HasShakingBeenCalibrated() == true)
                {
                    m_accelListener = new AccelerationEventListener(this);
                    m_sensorManager.RegisterListener(m_accelListener, m_sensorManager.GetDefaultSensor(SensorType.LinearAcceleration), SensorDelay.Normal);
                }

                if (PowerButtonSettings.Instance.PowerButtonEnabled == true)
                    SetUpPowerButtonListener();

                PanicNotification.DisplayNotification();
            }
            catch (Exception exc)
            {
                AlertHandler.SendAlert(6367, "A problem occurred running the panic service in a seperate thread.", exc, 2);
            }
        }

        private void SetUpPowerButtonListener()
        {
            // Screen on and screen off are both counted, so each power button press that toggles
            // the screen adds one timestamp.
            IntentFilter filter = new IntentFilter(Intent.ActionScreenOn);
            filter.AddAction(Intent.ActionScreenOff);

            PowerButtonReceiver receiver = PowerButtonReceiver.Instance;
            RegisterReceiver(receiver, filter);
        }

        public static bool IsAccelerationTurnedOn()
        {
            try
            {
                Settings settings = Settings.GetSettings("IsAccelerationTurnedOn");

                // Defaults to true when the setting is unset; a read error returns false.
                return settings.GetSettingValueBoolean("ShakeEnabled", true);
            }
            catch (Exception exc)
            {
                Log.WriteLog("A problem occurred working out if acceleration is turned on.", ELogType.warning);
                Log.WriteErrorLog(exc);

                return false;
            }
        }



        /// <summary>
        /// Returning null means the service can only be started, not bound.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }
    }

    public sealed class PowerButtonReceiver : BroadcastReceiver
    {
        /// <summary>
        /// volatile, together with the double-checked lock in Instance, keeps one shared receiver
        /// across threads.
        /// </summary>
        private static volatile PowerButtonReceiver instance;
        
        /// <summary>
        /// Press history shared with every PowerButtonProcessor this receiver creates; it is only
        /// touched while m_threadLock is held.
        /// </summary>
        List<long> m_timestamps = new List<long>();

        object m_threadLock = new object();

        private PowerButtonReceiver()
        {
        }

        public static PowerButtonReceiver Instance
        {
            get 
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new PowerButtonReceiver();
                    }
                }

                return instance;
            }
        }

        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                // Milliseconds since the epoch, taken on the broadcast thread before the work is
                // handed off.
                long timeStamp = Java.Lang.JavaSystem.CurrentTimeMillis();

                // NoClicks and CutOffSeconds are read on every broadcast, so changed settings
                // apply from the next press.
                PowerButtonProcessor pbp = new PowerButtonProcessor(
                    context, 
                    timeStamp, 
                    m_threadLock, 
                    m_timestamps, 
                    PowerButtonSettings.Instance.NoClicks,
                    PowerButtonSettings.Instance.CutOffSeconds);

                // Each press gets its own thread; the order in which they are processed depends on
                // which thread takes m_threadLock first.
                Thread thread = new Thread(pbp.RunThreaded);
                thread.Start();
            }
            catch (Exception exc)
            {
                AlertHandler.SendAlert(6326, "A problem occurred receiving a power button broadcast", exc, 2);
            }
        }

        // unregister the receiver from the service
        public static void Unregister(Context context)
        {
            if (instance != null)
            {
                context.UnregisterReceiver(instance);
                instance = null;
            }
        }

        private static Object syncRoot = new Object();
    }

    public class PowerButtonProcessor
    {
        private Context m_context;
        private long m_timeStamp;
        private List<long> m_timestamps;
        private object m_threadLock;
        private int m_noEventsRequired;
        private int m_noSecondsEventsMustHappenIn;

        public PowerButtonProcessor(
            Context context, 
            long timeStamp, 
            object threadLock, 
            List<long> timestamps,
            int noEventsRequired, 
            int noSecondsEventsMustHappenIn)
        {
            Log.WriteLog("Timestamp:" + timeStamp.ToString(), ELogType.initialization);

            m_context = context;
            m_timeStamp = timeStamp;
            m_threadLock = threadLock; 
            m_timestamps = timestamps;
            m_noEventsRequired = noEventsRequired;
            m_noSecondsEventsMustHappenIn = noSecondsEventsMustHappenIn;
        }

        public void RunThreaded()
        {
            bool lockTaken = false;

            try
            {
                // The lockTaken overload lets the finally block release the lock only if it was
                // actually acquired, even when Enter throws.
                Monitor.Enter(m_threadLock, ref lockTaken);

                m_timestamps.Add(m_timeStamp);

                // Must follow the Add: the cut-off is measured from the last entry, which is this
                // press.
                RemoveExpiredTimeStamps();

                CheckTimeStamps();
            }
            catch (Exception exc)
            {
                AlertHandler.SendAlert(6325, "A problem occurred processing an off button click", exc, 2);
            }
            finally
            {
                if (lockTaken == true)
                    Monitor.Exit(m_threadLock);
            }
        }

        private void CheckTimeStamps()
        {
            // Example: with 3 presses required and a 5 second cut-off, presses at 0, 2000 and 4000
            // ms give a cut-off of -1000, all three remain, and the panic screen opens.
            if (m_timestamps.Count >= m_noEventsRequired)
            {
                int instances = NoInstancesManager.GetNoInstancesOfActivity(typeof(PanicActivity).FullName);

                // Zero instances are required so a panic screen already showing is not opened a
                // second time; otherwise the trigger is only logged.
                if (instances == 0)
                {
                    Log.WriteLog("Panic triggered from power button", ELogType.panic);

                    Intent intent = new Intent();
                    // NewTask is required when starting an activity from a context that is not an
                    // activity, such as the receiver's context here.
                    intent.AddFlags(ActivityFlags.NewTask);
                    intent.SetClass(m_context, typeof(PanicActivity));

                    m_context.StartActivity(intent);

                    Vibrator v = (Vibrator)m_context.GetSystemService(Context.VibratorService);
                    long[] mVibratePattern = new long[] { 0, 100, 10, 500, 10, 100, 0, 500, 10, 100, 10, 500 };
                    // -1 plays the pattern once without repeating.
                    v.Vibrate(mVibratePattern, -1);
                }
                else
                    Log.WriteLog("Panic triggered from power button but not loading activity as [" + instances.ToString() + "] instances of the activity are running", ELogType.panic);
            }
        }

        private void RemoveExpiredTimeStamps()
        {
            long currentTime = m_timestamps[m_timestamps.Count - 1];
            long cutOff = currentTime - m_noSecondsEventsMustHappenIn * 1000;

            // The filtered list replaces this processor's reference, and CheckTimeStamps counts
            // that filtered list.
            m_timestamps = m_timestamps.Where(t => t >= cutOff).ToList();
        }
    }
}
