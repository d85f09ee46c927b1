using System;
using System.Collections.Generic;
using System.Threading;

namespace Aldator.Connect.Common.ServerCommunication
{
    /// <summary>
    /// Holds the named exclusion (e.g. "MessageSaving") from construction until Dispose, so only
    /// one thread at a time runs the work guarded by that name. Dispose must run on the same thread.
    /// </summary>
    public class AppStorageExclusion : IDisposable
    {
        private static readonly Dictionary<string, object> m_locks = new Dictionary<string, object>();
        private readonly object m_lock;
        private bool m_held;

        public AppStorageExclusion(string aName)
        {
            lock (m_locks)
            {
                if (!m_locks.TryGetValue(aName, out m_lock))
                {
                    m_lock = new object();
                    m_locks.Add(aName, m_lock);
                }
            }
            Monitor.Enter(m_lock);
            m_held = true;
        }

        public void Dispose()
        {
            if (m_held)
            {
                m_held = false;
                Monitor.Exit(m_lock);
            }
        }
    }
}
