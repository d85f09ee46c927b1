/*
 * Offers a single static event that asks listeners to refresh the job list. The three raise
 * methods differ only in which flag of RefreshJobListEventArgs they set.
 */
using System;

using Aldator.Common;
 
namespace Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests
{
    public static class JobListEventHandlers
    {
        static public event EventHandler RefreshJobList;

        /// <summary>
        /// Does nothing when no handler is attached. The sender passed is null, and both flags in
        /// the arguments are false.
        /// </summary>
        static public void DoRefreshJobList()
        {
            if (RefreshJobList != null)
                RefreshJobList(null, new RefreshJobListEventArgs());
        }

        static public void RescheduleTimeOutExpired()
        {
            if (RefreshJobList != null)
                RefreshJobList(null, new RefreshJobListEventArgs() { RescheduleTimeOutExpired = true });
        }

        static public void AddAvailabilityTimeOutExpired()
        {
            if (RefreshJobList != null)
                RefreshJobList(null, new RefreshJobListEventArgs() { AddAvailabilityTimeOutExpired = true });
        }
    }

    /// <summary>
    /// A plain refresh leaves both flags false. Each timeout method sets exactly one of them.
    /// </summary>
    public class RefreshJobListEventArgs : EventArgs
    {
        public bool RescheduleTimeOutExpired { get; set; }
        public bool AddAvailabilityTimeOutExpired { get; set; }

        public RefreshJobListEventArgs()
        {
        }
    }
}
