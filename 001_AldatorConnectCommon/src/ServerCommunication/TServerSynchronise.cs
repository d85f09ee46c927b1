/*
 * Runs background server synchronisation as a timer procedure: on each tick Run checks the cache
 * and several guards, then calls BaseHttpFuncs.PrepareForSync. Listeners follow progress through
 * ServerSynchronizeStateChanged, which fires only when the state actually changes. UrgentMessages
 * shortens the timer interval to ten seconds and forces a run; clearing it restores the saved
 * interval.
 */
using System;
using Aldator.Common;
using Aldator.Common.DataStorage;

namespace Aldator.Connect.Common.ServerCommunication
{
    /// <summary> Performs server communication in the background </summary>
    public class TServerSynchronise : TimerProcedure
    {
        #region 'Enums'
        public enum ESynchronizingState
        {
            Idle,
            Triggered,
            Synchronized,
            NOTSynchronized,
            Synchronizing
        }
        #endregion
        #region 'Events'
        public event Action<ESynchronizingState> ServerSynchronizeStateChanged;
        /// <summary>
        /// Handler exceptions are caught and alerted so they do not escape into the state setter or
        /// the timer run. The current property value is passed rather than the parameter; both are
        /// equal when called from the setter.
        /// </summary>
        private void DoServerSynchronizeStateChanged(ESynchronizingState aNewState)
        {
            try
            {
                if (ServerSynchronizeStateChanged != null)
                {
                    ServerSynchronizeStateChanged(ServerSynchronizeState);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(4633, @"Error triggering 'DoServerSynchronizeStateChanged' event", ex, 3);
            }
        }
        
        #endregion
        #region 'GetSet Methods'
        private ESynchronizingState m_ServerSynchronizeState;
        /// <summary> Thread state for server synchronize </summary>
        public ESynchronizingState ServerSynchronizeState 
        { 
            get { return m_ServerSynchronizeState; } 
            set 
            {
                // Setting the same state again raises no event.
                if (m_ServerSynchronizeState != value)
                {
                    m_ServerSynchronizeState = value; 
                    DoServerSynchronizeStateChanged(ServerSynchronizeState); 
                }
            } 
        }
        #endregion
        #region 'Contructors'
        public TServerSynchronise(int aInterval, String aProcName) : 
            base (aInterval, aProcName, false)
        {
        }

        #endregion

        #region 'GetSet'
        bool m_UrgentMessages;
        TimeSpan OriginalInterval { get; set; }
        /// <summary> Sets the frequency of the refresh - true to force a message to the server</summary>
        public bool UrgentMessages
        {
            get
            {
                return m_UrgentMessages;
            }
            set
            {
                // Acting only on a change matters: setting true twice would otherwise save the
                // 10-second interval as the original and lose the real one.
                if (m_UrgentMessages != value)
                {
                    m_UrgentMessages = value;
                    if (m_UrgentMessages)
                    {   // Create urgent 
                        OriginalInterval = this.Interval;
                        this.Interval = new TimeSpan(0, 0, 10);
                        this.Force();
                    }
                    else
                    {
                        this.Interval = OriginalInterval;
                    }
                }
            }
        }
        private bool m_disableSync; 
        public bool DisableSync { 
            get
            { 
                return m_disableSync;
            }
            set
            {
                m_disableSync = value;
            }
        }
        #endregion

        #region 'Overrides'
        /// <summary>
        /// The cache is reloaded if the storage instance is invalid, both before the early-return
        /// guards and again just before syncing, so even a skipped tick repairs the cache. The sync
        /// is skipped when disabled, while the app is closing, or while the sync thread is blocked.
        /// </summary>
        protected override void Run()
        {
            if ( !AppStorage.GetAppStorageInstance().IsValid() )
            {
                Log.WriteLog("Reloading Cache", ELogType.VERBOSE_LOG);
                ResetCacheManager.ReloadCache();

            }
            if (DisableSync)
            {
                return;
            }
            if (TSetupBase.ApplicationStatus.ClosingInProgress)
            {   // The app is closing - there's no need to process the timer procedure
                return;
            }

            if (TSetupBase.ApplicationStatus.BlockSyncThread)
            {
                return;
            }

            if ( !AppStorage.GetAppStorageInstance().IsValid() )
            {
                Log.WriteLog("Reloading Cache", ELogType.VERBOSE_LOG);
                ResetCacheManager.ReloadCache();
            }

            ServerSynchronizeState = ESynchronizingState.Triggered;
            // Enabled is cleared during PrepareForSync and restored in finally, so it comes back
            // on even if the sync throws; the exception itself is not caught here.
            this.Enabled = false;

            try
            {
                BaseHttpFuncs.PrepareForSync();
            }
            finally
            {
                this.Enabled = true;
            }

        }

        #endregion
    }
}
