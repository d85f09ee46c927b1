/*
 * Runs a callback on an activity's UI thread after a delay without blocking the caller.
 * PauseOnAnotherThread starts a background thread that sleeps and then posts the callback if the
 * activity is still usable.
 */
using System;
using System.Threading;
using Android.App;

namespace Aldator.Common
{
    public class Pause
    {
        private int m_msToPause;

        private CallBack m_callBack;

        public delegate void CallBack();

        private Activity m_activity;

        public Pause(int msToPause, CallBack callBack, Activity activity)
        {
            m_msToPause = msToPause;
            m_activity = activity;
            m_callBack = callBack;
        }

        /// <summary>
        /// Each call starts a separate thread, so calling it twice runs the callback twice.
        /// </summary>
        public void PauseOnAnotherThread()
        {
            var thread = new Thread(DoPause);
            thread.Start();
        }

        private void DoPause()
        {
            try
            {
                Thread.Sleep(m_msToPause);
                // A null or disposed activity skips the callback; exceptions from the sleep or the
                // post are logged.
                if (!AndroidSystemFuncs.IsActivityDisposed(m_activity))
                {
                    Action action = m_callBack.Invoke;
                    ActivitySupport.RunOnActivityThread(m_activity, action);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("A problem occurred in DoPause.", ELogType.ERROR);
                Log.WriteErrorLog(ex);
            }
        }

    }
}
