/*
 * Routes two kinds of notifications through handler slots held on the shared AppStorage instance:
 * general process notifications and job-removed notifications. Callers register a handler with the
 * Assign methods, raise events with the Do methods, and unregister with the Clear methods. Raising
 * an event when no handler is registered only writes a debug log entry. Handlers are called with a
 * null sender and one of the two argument classes declared below.
 */
using System;
using System.Collections.Generic;
using Aldator.Common;
using Aldator.Common.DataStorage;


namespace Aldator.Connect.JobLibrary
{
    public static class NotificationReceiver
    {
        /// <summary>
        /// Subscribes only when the slot is empty, so a second Assign call while a handler is
        /// present is ignored and the first handler stays.
        /// </summary>
        public static void AssignProcessNotification(EventHandler handler)
        {
            if (AppStorage.GetAppStorageInstance().NotificationEventHandler == null)
            {
                AppStorage.GetAppStorageInstance().NotificationEventHandler += handler;
            }
        }

        public static void ClearProcessNotification(EventHandler handler)
        {
            if (AppStorage.GetAppStorageInstance().NotificationEventHandler != null)
            {
                AppStorage.GetAppStorageInstance().NotificationEventHandler -= handler;
                // Setting the slot to null after removing the given handler drops every remaining
                // subscriber too, so the next Assign call will succeed.
                AppStorage.GetAppStorageInstance().NotificationEventHandler = null;
            }
        }

        /// <summary>
        /// The payload is passed through untyped, so handlers must interpret Data according to the
        /// notification type.
        /// </summary>
        public static void DoProcessNotification(NotificationType type, object data)
        {
            if(AppStorage.GetAppStorageInstance().NotificationEventHandler != null)
            {
                var args = new NotificationReceiverArgs(type, data);
                AppStorage.GetAppStorageInstance().NotificationEventHandler(null, args);
            }
            else
            {
                Log.WriteLog("Could not process notification of type [" + type.ToString() + "] as the event handler was null", ELogType.eDebug);
            }
        }

        /// <summary>
        /// Same one-handler rule as AssignProcessNotification, applied to the job-removed slot.
        /// </summary>
        public static void AssignJobRemovedNotification(EventHandler handler)
        {
            if (AppStorage.GetAppStorageInstance().NotificationJobRemovedEventHandler == null)
            {
                AppStorage.GetAppStorageInstance().NotificationJobRemovedEventHandler += handler;
            }
        }

        public static void ClearJobRemovedNotification(EventHandler handler)
        {
            if (AppStorage.GetAppStorageInstance().NotificationJobRemovedEventHandler != null)
            {
                AppStorage.GetAppStorageInstance().NotificationJobRemovedEventHandler -= handler;
                AppStorage.GetAppStorageInstance().NotificationJobRemovedEventHandler = null;
            }
        }

        public static void DoProcessJobRemovedNotificationAllJobs()
        {
            if (AppStorage.GetAppStorageInstance().NotificationJobRemovedEventHandler != null)
            {
                // The all-jobs form leaves RemovedJobIDs null, so handlers should test
                // AllJobsRemoved before reading the IDs.
                NotifyJobsRemovedArgs args = new NotifyJobsRemovedArgs(true);
                AppStorage.GetAppStorageInstance().NotificationJobRemovedEventHandler(null, args);
            }
            else
            {
                Log.WriteLog("Could not call NotificationJobRemovedEventHandler as the event handler was null", ELogType.eDebug);
            }
        }

        public static void DoProcessJobRemovedNotification(int jobID)
        {
            // Wraps the single ID in a one-element list, so 42 becomes {42}, and both overloads
            // share one path.
            DoProcessJobRemovedNotification(new List<int>() { jobID });
        }

        public static void DoProcessJobRemovedNotification(IEnumerable<int> jobIDs)
        {
            if (AppStorage.GetAppStorageInstance().NotificationJobRemovedEventHandler != null)
            {
                // The enumerable reference is stored as given and AllJobsRemoved stays false.
                NotifyJobsRemovedArgs args = new NotifyJobsRemovedArgs(jobIDs);
                AppStorage.GetAppStorageInstance().NotificationJobRemovedEventHandler(null, args);
            }
            else
            {
                Log.WriteLog("Could not call NotificationJobRemovedEventHandler as the event handler was null", ELogType.eDebug);
            }
        }
    }

    /// <summary>
    /// Carries the notification type and an optional payload; both are set only through the
    /// constructors.
    /// </summary>
    public class NotificationReceiverArgs : EventArgs
    {
        private NotificationType m_notificationType;
        private object m_data;

        public NotificationType NotificationType
        {
            get { return m_notificationType; }
            private set { m_notificationType = value; }
        }

        public object Data
        {
            get { return m_data; }
            private set { m_data = value; }
        }

        /// <summary>
        /// Data stays null when this constructor is used alone.
        /// </summary>
        public NotificationReceiverArgs(NotificationType notificationType)
        {
            this.NotificationType = notificationType;
        }

        public NotificationReceiverArgs(NotificationType notificationType, object data) : this(notificationType)
        {
            Data = data;
        }
    }

    /// <summary>
    /// Describes either a specific set of removed job IDs or the removal of all jobs, depending on
    /// which constructor built it.
    /// </summary>
    public class NotifyJobsRemovedArgs : EventArgs
    {
        private IEnumerable<int> m_removedJobIDs = null;
        private bool m_allJobsRemoved = false;

        public IEnumerable<int> RemovedJobIDs
        {
            get { return m_removedJobIDs; }
            private set { m_removedJobIDs = value; }
        }

        public bool AllJobsRemoved
        {
            get { return m_allJobsRemoved; }
            private set { m_allJobsRemoved = value; }
        }

        public NotifyJobsRemovedArgs(IEnumerable<int> removedJobIDs)
        {
            RemovedJobIDs = removedJobIDs;
        }

        /// <summary>
        /// RemovedJobIDs stays null here; passing false gives args that name no jobs and no
        /// all-jobs removal.
        /// </summary>
        public NotifyJobsRemovedArgs(bool allJobsRemoved)
        {
            AllJobsRemoved = allJobsRemoved;
        }
    }
}
