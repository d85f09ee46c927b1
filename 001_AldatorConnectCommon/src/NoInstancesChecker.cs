/*
 * Keeps a per-name counter of running activity instances in a static dictionary guarded by one
 * lock object. IncrementCount and DecrementCount adjust a name's count. While the public lognim
 * flag is true, they also log the change and a full listing through LogNim. GetActivityCount and
 * GetNoInstancesOfActivity read counts under the same lock. Each public method first calls
 * CheckObjects so the dictionary and lock exist, and failures are alerted or logged instead of
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Aldator.Common;

namespace Aldator.Connect.Common
{
    public static class NoInstancesManager
    {
        private static Dictionary<string, int> m_activityCounts = new Dictionary<string, int>();
        private static object m_lockObject = new object();
        /// <summary>
        /// When true, every increment and decrement is logged and followed by a full listing; when
        /// false, only changes that involve more than one instance are logged.
        /// </summary>
        public static bool lognim = true;

        public static void IncrementCount(string activityName)
        {
            CheckObjects();

            // Monitor.Enter with a ref flag sets isLocked only once the lock is actually taken, so
            // the finally block releases it only when it is held.
            bool isLocked = false;
            try
            {
                int newCount = 1;
                Monitor.Enter(m_lockObject, ref isLocked);
                if (m_activityCounts.ContainsKey(activityName))
                {
                    // Pre-increment writes the new value back into the dictionary and returns it,
                    // so a stored 2 becomes 3 and newCount is 3; a first-seen name starts at 1.
                    newCount = ++m_activityCounts[activityName];
                }
                else
                {
                    m_activityCounts.Add(activityName, 1);
                }

                if (newCount > 1 || lognim)
                {
                    Aldator.Common.Log.WriteLog("Activity [" + activityName + "] has been incremented to [" + newCount + "] current instances.", ELogType.ActivityInstanceChecker);
                }

                if (lognim == true)
                {
                    // LogNim takes the same lock again; Monitor is reentrant for the owning
                    // thread, so this does not block.
                    LogNim();
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6053, "A problem occurred when running IncrementCount", ex, 2);
            }
            finally
            {
                if (isLocked == true)
                {
                    Monitor.Exit(m_lockObject);
                }
            }
        }

        public static void DecrementCount(string activityName)
        {
            CheckObjects();
            bool isLocked = false;
            try
            {
                int newCount = 0;
                Monitor.Enter(m_lockObject, ref isLocked);
                // Unknown names are ignored. No lower bound is applied, and the entry stays in the
                // dictionary at zero; GetActivityCount lists only names whose count is above zero.
                if (m_activityCounts.ContainsKey(activityName))
                {
                    int oldCount = m_activityCounts[activityName];
                    newCount = --m_activityCounts[activityName];
                    // The log condition uses the count before the change, so going from 1 to 0 is
                    // logged only when lognim is true.
                    if (oldCount > 1 || lognim)
                    {
                        Aldator.Common.Log.WriteLog("Activity [" + activityName + "] has been decremented to [" + newCount + "] current instances from [" + oldCount + "] current instance.", ELogType.ActivityInstanceChecker);
                    }
                        
                    if (lognim)
                    {
                        LogNim();
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6054, "A problem occurred when running DecrementCount", ex, 2);
            }
            finally
            {
                if (isLocked == true)
                {
                    Monitor.Exit(m_lockObject);
                }
            }
        }

        /// <summary>
        /// Recreates both the dictionary and the lock when either is null, which discards any
        /// counts held.
        /// </summary>
        private static void CheckObjects()
        {
            if (m_activityCounts == null || m_lockObject == null)
            {
                m_activityCounts = new Dictionary<string, int>();
                m_lockObject = new object();
            }
        }

        /// <summary>
        /// Returns the snapshot of activity counts
        /// </summary>
        /// <returns></returns>
        public static List<ActivityCount> GetActivityCount()
        {
            List<ActivityCount> counts = new List<ActivityCount>();

            CheckObjects();
            bool isLocked = false;

            try
            {
                Monitor.Enter(m_lockObject, ref isLocked);
                // Builds a new list under the lock, so callers get a copy of the positive counts
                // as they stand now; if the loop fails, the entries gathered so far are returned.
                foreach (string key in m_activityCounts.Keys)
                {
                    if (m_activityCounts[key] > 0)
                    {
                        counts.Add(new ActivityCount(key, m_activityCounts[key]));
                    }
                }
            }
            catch (Exception iEx)
            {
                Log.WriteLog("A problem occurred getting the activity count", ELogType.Alert);
                Log.WriteErrorLog(iEx);
            }
            finally
            {
                if (isLocked)
                {
                    Monitor.Exit(m_lockObject);
                }
            }

            return counts;
        }

        public static void LogNim()
        {
            List<ActivityCount> counts = new List<ActivityCount>(); ;

            CheckObjects();
            bool isLocked = false;

            try
            {
                Monitor.Enter(m_lockObject, ref isLocked);
                Log.WriteLog("Detected activities:", ELogType.ActivityInstanceChecker);
                // GetActivityCount locks m_lockObject again on this thread, which the reentrant
                // Monitor allows.
                foreach (ActivityCount count in GetActivityCount())
                {
                    Log.WriteLog("    " + count.Name + " (" + count.Count.ToString() + ")", ELogType.ActivityInstanceChecker);
                }
            }
            catch (Exception iEx)
            {
                Log.WriteLog("A problem occurred getting the activity count", ELogType.Alert);
                Log.WriteErrorLog(iEx);
            }
            finally
            {
                if (isLocked)
                {
                    Monitor.Exit(m_lockObject);
                }
            }
        }

        /// <summary>
        /// Returns the current number of instances of the specified activity
        /// </summary>
        /// <param name="activityName">The activity being checked</param>
        /// <returns>The count of that activity</returns>
        public static int GetNoInstancesOfActivity(string activityName)
        {
            // Stays 0 for a name never incremented; otherwise it takes the stored value, which may
            // be zero after decrements.
            int count = 0;
            CheckObjects();
            bool isLocked = false;

            try
            {
                Monitor.Enter(m_lockObject, ref isLocked);
                if (m_activityCounts.ContainsKey(activityName))
                {
                    count = m_activityCounts[activityName];
                }
            }
            catch (Exception iEx)
            {
                Log.WriteLog("A problem occurred getting the count of activity [" + activityName + "]", ELogType.Alert);
                Log.WriteErrorLog(iEx);
            }
            finally
            {
                if(isLocked)
                {
                    Monitor.Exit(m_lockObject);
                }
            }

            return count;
        }
    }

    public struct ActivityCount
    {
        /// <summary>
        /// Chaining to this() zero-initializes the backing fields, which older C# rules require
        /// before auto-property setters can run in a struct constructor.
        /// </summary>
        public ActivityCount(string name, int count)
            : this()
        {
            Name = name;
            Count = count;
        }

        public string Name { get; set; }
        public int Count { get; set; }
    }
}
