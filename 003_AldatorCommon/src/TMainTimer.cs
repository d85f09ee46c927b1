/*
 * Runs an Android started service that drives the app's periodic work. OnStartCommand registers
 * the idle-check procedure and starts a background looper thread whose handler calls Refresh about
 * every 10 seconds. Each tick measures the real time since the last accepted tick, raises
 * OnMainClick and counts down every enabled TimerProcedure held in AppStorage, running those whose
 * counters reach zero. OnDestroy sets StopTimer, which the next Refresh sees before quitting the
 * looper.
 */
using System;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Aldator.Common.DataStorage;

namespace Aldator.Common
{
	[Service]
	public class TMainTimer : Service
	{
        /// <summary>
        /// Lock object for StopTimer, which the lifecycle callbacks write and the looper thread
        /// reads.
        /// </summary>
        private object m_threadSafeObject = new object();
        private Boolean m_stopTimer;
        private const int TIMER_FREQUENCY = 10000;
        private Action m_action;
        private Handler m_handler;
        /// <summary>
        /// Time of the last tick that ran procedures; the gap from it to now becomes the countdown
        /// step.
        /// </summary>
        private DateTime m_dateTimeLastTick;
        private Thread m_handlerThread;

        /// <summary>
        /// The list lives in AppStorage rather than in the service; a missing list is created and
        /// stored on first read.
        /// </summary>
        private TimerProcedureList Procedures
        {
            get
            {
                var procedures = ((TimerProcedureList)AppStorage.GetAppStorageInstance().TimerProcedures);
                if (procedures == null)
                {
                    procedures = new TimerProcedureList();
                    AppStorage.GetAppStorageInstance().TimerProcedures = procedures;
                }
                return procedures;
            }
            set
            {
                AppStorage.GetAppStorageInstance().TimerProcedures = value;
            }
        }

        /// <summary>
        /// The next read of Procedures then builds an empty list.
        /// </summary>
        public static void ResetTimerProcedures()
        {
            AppStorage.GetAppStorageInstance().TimerProcedures = null;
        }

        public Boolean StopTimer
        {
            get
            {
                Monitor.Enter(m_threadSafeObject);
                try
                {
                    return m_stopTimer;
                }
                finally
                {
                    Monitor.Exit(m_threadSafeObject);
                }
            }
            set
            {
                Monitor.Enter(m_threadSafeObject);
                try
                {
                    m_stopTimer = value;
                }
                finally
                {
                    Monitor.Exit(m_threadSafeObject);
                }
            }
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, Int32 startId)
        {
            Java.Lang.Thread.DefaultUncaughtExceptionHandler = new UncaughtExceptionHandler(this);

            // Adding by name replaces any earlier idle-check procedure, so repeated start commands
            // keep a single entry. Its interval is the idle timeout converted from minutes to
            // milliseconds, so 5 minutes gives 300000.
            Procedures.Add(new CheckGUIActivity(60000 * IdleStateSettings.IdleTimeoutMins,  "Check GUI is active"));

            Log.WriteLog("Starting Timer Service", ELogType.TIMER);
            intent = null;

            // The handler needs its own looper; Looper.Loop blocks, so it cannot run on the thread
            // that calls OnStartCommand. A looper thread that is still running is reused.
            if (m_handlerThread == null || !m_handlerThread.IsAlive)
            {
                m_handlerThread = new Thread(SetUpHandlerThread);
                m_handlerThread.Start();
            }
            base.OnStartCommand(intent, flags, startId);
            // Sticky asks Android to recreate the service after the system kills it.
            return StartCommandResult.Sticky;
        }

	    private void SetUpHandlerThread()
	    {
            StopTimer = false;
            m_dateTimeLastTick = DateTime.Now;
            // Refresh is attached once per handler thread; a new thread and handler are only created
            // when no looper thread is running.
            m_action += Refresh;
            Log.WriteLog("Timer initialised.", ELogType.TIMER);
            Looper.Prepare();
            m_handler = new Handler(Looper.MyLooper());
            // The first Refresh runs 30 seconds after the thread starts; later ones are posted
            // every TIMER_FREQUENCY.
            m_handler.PostDelayed(m_action, 30000);
            // Loop blocks this thread until Refresh calls Quit.
            Looper.Loop();
	    }

        public override void OnDestroy()
        {
            Log.WriteLog("Destroying the timer service", ELogType.TIMER);
            // This only flags the stop; the looper thread exits on its next Refresh, up to 10
            // seconds later.
            StopTimer = true;
            base.OnDestroy();
        }

        public override void OnTaskRemoved(Intent rootIntent)
        {
            Log.WriteLog("OnTaskRemoved called for the timer service", ELogType.TIMER);
            ClearNotificationsOnDismiss();
            base.OnTaskRemoved(rootIntent);
        }

        /// <summary>
        /// Finds a type by name in the assembly returned by ResetCacheManager and invokes its
        /// public static, parameterless ClearNotifications method. A missing assembly, type or
        /// method is skipped, and exceptions are logged.
        /// </summary>
        private void ClearNotificationsOnDismiss()
        {
            try
            {
                var cmForAndroid = ResetCacheManager.GetCMForAndroidAssembly();
                if (cmForAndroid != null)
                {
                    var notificationManagerType = GetNotificationManager(cmForAndroid);
                    if (notificationManagerType != null)
                    {
                        var method = notificationManagerType.GetMethod("ClearNotifications");
                        if (method != null)
                            method.Invoke(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog(ex);
            }
        }

        public static Type GetNotificationManager(System.Reflection.Assembly cmForAndroid)
        {
            return ReflectionRoutines.GetType("NotificationManagerCM", cmForAndroid);
        }


        private void Refresh()
        {
            // Clearing every pending callback first keeps a single Refresh queued.
            m_handler.RemoveCallbacksAndMessages(null);
            if (StopTimer)
            {
                Log.WriteLog("Exiting timer looper", ELogType.TIMER);
                m_handler.Looper.Quit();
            }
            else
            {
                // The next Refresh is posted before the tick runs, so a long tick delays the
                // schedule but does not end it.
                m_handler.PostDelayed(m_action, TIMER_FREQUENCY);
                Clock_Tick();
            }
        }

        public TMainTimer()
		{
		}

        /// <summary>
        /// Guards Clock_Tick against re-entry while a tick is already running.
        /// </summary>
        public bool Paused { get; set; }
        
        public int BaseInterval
        {
            get
            {
                return TIMER_FREQUENCY;
            }
        }

        private void Clock_Tick()
        {
            if (!Paused)
            {
                Paused = true;
                try
                {
                    // Clock ticks may have been missed while the device was in a sleeping state
                    var now = DateTime.Now;
                    // Procedures run only when more than 10000 ms have passed. A tick that arrives
                    // slightly early is skipped and its time carries into the next one, so deltaMs
                    // can then be about 20000. After a long sleep the delta is large, and every
                    // counter catches up in one step.
                    if ((now - m_dateTimeLastTick).TotalMilliseconds > TIMER_FREQUENCY)
                    {
                        int deltaMs = (int)(now - m_dateTimeLastTick).TotalMilliseconds;
                        m_dateTimeLastTick = now;

                        if (OnMainClick != null)
                        {
                            OnMainClick(null, new MainTimerArgs());
                        }

                        // ToList copies the values, so procedures can be added or removed while
                        // the loop runs.
                        foreach (var proc in Procedures.Values.ToList())
                        {
                            if (proc.Enabled && !proc.Paused)
                            {
                                if (proc.Interval.TotalMilliseconds > 0)
                                {
                                    // For example, a counter of 60000 with a delta of 10015
                                    // becomes 49985. Once it reaches zero or below it restarts at
                                    // the full interval, and the overshoot is not carried over.
                                    proc.Counter -= deltaMs;
                                    if (proc.Counter <= 0)
                                    {
                                        proc.Counter = (int)proc.Interval.TotalMilliseconds;
                                        // Marking the procedure paused keeps it from being counted
                                        // down or run again until RunProcedure returns.
                                        proc.Paused = true;
                                        try
                                        {
                                            RunProcedure(proc);
                                        }
                                        finally
                                        {
                                            proc.Paused = false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    Paused = false;
                }
            }
        }

        private void RunProcedure(TimerProcedure aProc)
        {
            try
            {
                // Gives the procedure access to this service before it runs; a failure is logged
                // and does not stop the remaining procedures.
                aProc.ParentService = this;
                aProc.OnRun();
                Log.WriteLog("Procedure [" + aProc.ProcName + "] triggered - Interval[" + aProc.Interval + "]", ELogType.TIMER);
            }
            catch (Exception ex)
            {
                Log.WriteLog("Running [" + aProc.ProcName + "] failed, exception [" + ex.Message + "]", ELogType.TIMER);
                Log.WriteErrorLog(ex);
            }
        }

        public delegate void DMainTimerHandler(object Sender, MainTimerArgs e);

        public event DMainTimerHandler OnMainClick;

        /// <summary>
        /// Returning null means the service cannot be bound and runs only when started.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }
    }

    public class MainTimerArgs : EventArgs
    {
        public MainTimerArgs()
        {
        }
    }
}
