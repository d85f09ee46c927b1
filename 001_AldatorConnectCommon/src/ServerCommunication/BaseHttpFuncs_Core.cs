/*
 * Keeps shared, static status flags for server communication: whether a send is in progress,
 * whether the server is connected, and how many messages are being processed. The first two are
 * read and written through AppStorage's ServerCache on every access, while the message count and
 * the sender thread ID live in static fields of this process. A change to any of the three raises
 * its own static event with a null sender and null event args, so handlers have to read the
 * property again to learn the new value. Callers are expected to pair
 * MessageProcessingInProcessInc with MessageProcessingInProcessDec.
 */
using System;
using System.Threading;
using Aldator.Common;
using Aldator.Common.DataStorage;

namespace Aldator.Connect.Common.ServerCommunication
{
    public class BaseHttpFuncs_Core
    {
        /// <summary>
        /// Managed thread ID of the thread that last set SendingInProcess to true, or 0. It is kept
        /// in this process only, so if another process set the shared flag, this stays 0 here.
        /// </summary>
        private static int m_currentSenderThreadID = 0;

        #region Sending in Process
        /// <summary>
        /// SendingInProcess value lives in external storage to share it betwen fore-back processes
        /// </summary>
        private static bool m_sendingInProcess
        {
            get { return AppStorage.GetAppStorageInstance().ServerCache.SendingInProgress; }
            set
            {
                AppStorage.GetAppStorageInstance().ServerCache.SendingInProgress = value;
            }
        }

        /// <summary>
        /// Determines if there is a process sending data to server
        /// </summary>
        public static bool SendingInProcess
        {
            get { return m_sendingInProcess; }
            set
            {
                // Only a real change logs and raises SendingInProcessChanged, so setting the same
                // value again makes no log entry and fires no event.
                if (m_sendingInProcess != value)
                {
                    m_sendingInProcess = value;
                    Log.WriteLog(ELogLevel.Trace, "{m_sendingInProcess} value changed to: " + m_sendingInProcess.ToString(), ELogType.FileConsole);

                    // Event send
                    if (SendingInProcessChanged != null)
                    {
                        SendingInProcessChanged(null, null);
                    }
                }

                // This runs on every set, even when the value did not change. A second set to true
                // from another thread moves the recorded ID to that thread, and setting false
                // clears it to 0 no matter which thread does it.
                if (m_sendingInProcess)
                {
                    m_currentSenderThreadID = Thread.CurrentThread.ManagedThreadId;
                }
                else
                {
                    m_currentSenderThreadID = 0;
                }
            }
        }

        /// <summary>
        /// Gets current Thread ID of the sender process if any
        /// </summary>
        public static int CurrentSenderThreadID
        {
            get { return m_currentSenderThreadID; }
        }

        public static event EventHandler SendingInProcessChanged;
        #endregion Sending in Process

        #region serverConnected

        public static bool ServerConnected
        {
            get { return AppStorage.GetAppStorageInstance().ServerCache.ServerConnected; }
            set
            {
                // The stored value is compared first, so ServerConnectedChanged is raised only on
                // an actual change. No log entry is written for this flag.
                if (AppStorage.GetAppStorageInstance().ServerCache.ServerConnected != value)
                {
                    AppStorage.GetAppStorageInstance().ServerCache.ServerConnected = value;

                    // Event send
                    if (ServerConnectedChanged != null)
                    {
                        ServerConnectedChanged(null, null);
                    }
                }
            }
        }

        public static event EventHandler ServerConnectedChanged;

        #endregion serverConnected



        #region MessageProcessingInProcess
        /// <summary>
        /// Number of active messages being processed
        /// </summary>
        public static int MessageProcessingInProcess
        {
            get { return m_MessageProcessingInProcess; }
            // Only code inside this class can assign through this setter, which logs the new value
            // and raises the event when it changes.
            private set
            {
                if (m_MessageProcessingInProcess != value)
                {
                    m_MessageProcessingInProcess = value;
                    Log.WriteLog(ELogLevel.Trace, "{m_MessageProcessingInProcess} value changed to: " + m_MessageProcessingInProcess.ToString(), ELogType.FileConsole);

                    // Event send
                    if (MessageProcessingInProcessChanged != null)
                    {
                        MessageProcessingInProcessChanged(null, null);
                    }
                }
            }
        }

        public static void MessageProcessingInProcessInc()
        {
            // Interlocked changes the field directly, so the property setter is skipped: no log
            // entry is written, and MessageProcessingInProcessChanged is raised here instead.
            System.Threading.Interlocked.Increment(ref m_MessageProcessingInProcess);

            // Event send
            if (MessageProcessingInProcessChanged != null)
            {
                MessageProcessingInProcessChanged(null, null);
            }
        }

        /// <summary>
        /// Each call has to match an earlier MessageProcessingInProcessInc. The count has no lower
        /// limit, so an extra call makes it negative.
        /// </summary>
        public static void MessageProcessingInProcessDec()
        {
            System.Threading.Interlocked.Decrement(ref m_MessageProcessingInProcess);

            // Event send
            if (MessageProcessingInProcessChanged != null)
            {
                MessageProcessingInProcessChanged(null, null);
            }
        }

        /// <summary>
        /// Backing field for the message count. It is updated atomically by Interlocked in Inc and
        /// Dec.
        /// </summary>
        private static int m_MessageProcessingInProcess= 0;

        /// <summary>
        /// Raised after every Inc and Dec call, and by the private setter when the value changes.
        /// </summary>
        public static event EventHandler MessageProcessingInProcessChanged;
        #endregion MessageProcessingInProcess
    }
}
