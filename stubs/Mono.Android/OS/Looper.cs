// Stand-in for Android: Android.OS.Looper, a thread's queue of work. The main looper runs on the
// phone's UI thread; any other thread may Prepare and Loop its own.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.OS
{
    /// <summary>
    /// Runs each thread's queue of actions in due order, earliest first and in posting order on
    /// ties, timed by a clock that starts when the class loads. An exception from an action goes to
    /// the phone host and the loop keeps running, where Android ends the process. Thread gives a
    /// new wrapper on each call, where Android returns the same object.
    /// </summary>
    public sealed class Looper : Java.Lang.Object
    {
        [ThreadStatic]
        private static Looper t_looper;
        private static Looper s_main;
        private static readonly Stopwatch s_clock = Stopwatch.StartNew();

        private readonly System.Threading.Thread m_thread;
        private readonly List<Entry> m_queue = new List<Entry>();
        private long m_seq;
        private bool m_quit;
        private bool m_busy;

        private sealed class Entry
        {
            public long Due;
            public long Seq;
            public Action Action;
            public object Owner;
        }

        private Looper()
        {
            m_thread = System.Threading.Thread.CurrentThread;
        }

        public static Looper MainLooper
        {
            get { return s_main; }
        }

        public Java.Lang.Thread Thread
        {
            get { return new Java.Lang.Thread(m_thread); }
        }

        public static void Prepare()
        {
            if (t_looper != null)
            {
                throw new Java.Lang.RuntimeException("Only one Looper may be created per thread");
            }
            t_looper = new Looper();
        }

        internal static void PrepareMainLooper()
        {
            Prepare();
            s_main = t_looper;
        }

        public static Looper MyLooper()
        {
            return t_looper;
        }

        /// <summary>Runs the queue of the calling thread until Quit is called.</summary>
        public static void Loop()
        {
            Looper looper = t_looper;
            if (looper == null)
            {
                throw new Java.Lang.RuntimeException("No Looper; Looper.prepare() wasn't called on this thread.");
            }
            looper.Run();
        }

        public void Quit()
        {
            lock (m_queue)
            {
                m_quit = true;
                m_queue.Clear();
                Monitor.PulseAll(m_queue);
            }
        }

        internal static long Now
        {
            get { return s_clock.ElapsedMilliseconds; }
        }

        internal bool IsCurrentThread
        {
            get { return System.Threading.Thread.CurrentThread == m_thread; }
        }

        internal bool Enqueue(Action action, long delayMillis, object owner)
        {
            lock (m_queue)
            {
                if (m_quit)
                {
                    return false;
                }
                var entry = new Entry { Due = Now + Math.Max(0, delayMillis), Seq = m_seq++, Action = action, Owner = owner };
                int index = m_queue.FindIndex(e => e.Due > entry.Due);
                m_queue.Insert(index < 0 ? m_queue.Count : index, entry);
                Monitor.PulseAll(m_queue);
                return true;
            }
        }

        internal void RemoveAll(object owner, Action action)
        {
            lock (m_queue)
            {
                m_queue.RemoveAll(e => e.Owner == owner && (action == null || e.Action == action));
            }
        }

        /// <summary>True when nothing runs and nothing is due within the given time.</summary>
        internal bool IsIdle(long withinMillis)
        {
            lock (m_queue)
            {
                return !m_busy && (m_queue.Count == 0 || m_queue[0].Due > Now + withinMillis);
            }
        }

        private void Run()
        {
            while (true)
            {
                Entry next;
                lock (m_queue)
                {
                    while (true)
                    {
                        if (m_quit)
                        {
                            m_busy = false;
                            return;
                        }
                        long now = Now;
                        if (m_queue.Count > 0 && m_queue[0].Due <= now)
                        {
                            next = m_queue[0];
                            m_queue.RemoveAt(0);
                            m_busy = true;
                            break;
                        }
                        m_busy = false;
                        int wait = m_queue.Count > 0 ? (int)Math.Min(m_queue[0].Due - now, int.MaxValue) : Timeout.Infinite;
                        Monitor.Wait(m_queue, wait);
                    }
                }
                try
                {
                    next.Action();
                }
                catch (Exception e)
                {
                    Android.Host.Phone.UncaughtException(e);
                }
            }
        }
    }
}
