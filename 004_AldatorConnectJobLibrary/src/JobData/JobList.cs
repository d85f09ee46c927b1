/*
 * Keeps the device's cached jobs, job periods and job alerts in sync with a local SQLite database,
 * and sends job changes to the server. The cached collections are not held here: every property
 * reads and writes the JobCache of the shared AppStorage instance, so all callers see the same
 * lists. Writers change the database first, then set UpdateJobList and call
 * DoUpdateJobDetailsList. That call takes the cache lock and runs OpenJobDetails, which rebuilds
 * all three collections from the jobs, periods and alerts tables. A full reset wipes local job
 * data, asks the server for fresh data and reloads the cache the same way.
 */
using System;

using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Xml;
using System.Data;
using System.Threading;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.JobLibrary.ServerCommunication;
using Aldator.Connect.JobLibrary.JobData.JobAlerts;
using Aldator.Connect.JobLibrary.Notes;

namespace Aldator.Connect.JobLibrary.JobData
{
	/// <summary>
	/// Holds a list of jobs, which will have been received from the server
	/// </summary>
	public class JobList
	{
	    #region
        /// <summary>
        /// Re-entry guard for TransferLoadedData: while true, a second caller does not swap the
        /// collections. The finally block there always resets it to false.
        /// </summary>
        private static bool m_dataLoadInProgress = false;
	    /// <summary>
	    /// Backing field for JobsBeingLoaded; it is true while OpenJobDetails is rebuilding the
	    /// cache.
	    /// </summary>
	    private static bool m_jobsBeingLoaded = false;
        #endregion


        /// <summary>
        /// Reloads the whole cache from the database on every call, before it filters. The result
        /// reflects the database, and each call costs a full job load.
        /// </summary>
        public static JobDetailsList GetAllStartedJobs()
        {   // gets all started jobs - these are job details where LastChanged is more than default - default is the zero datetime ie 1/1/0001 12:00:00;
	       //  this means that there are 2 version of this method in the code - also have  the plotter jobs manager and this is used for updating the plot in job details
	       // and for plotting the jobs visible for start job

            DoUpdateJobDetailsList();

            JobDetailsList lList = new JobDetailsList();
            foreach (JobLibrary.JobData.JobDetails lJobDetail in JobDetails)
            {
                // Jobs whose LastChanged was never set keep DateTime.MinValue, so this strict
                // comparison leaves them out.
                if (lJobDetail.LastChanged > default(DateTime))
                    lList.Add(lJobDetail);
            }
            return lList;
        }
        #region property JobDetails

        /// <summary>
        /// The `as` cast returns null when the cache holds nothing or holds an object of another
        /// type. Callers therefore check for null, and DoClearJobDetailsLists sets null on purpose.
        /// </summary>
        public static JobDetailsList JobDetails
        {
            get { return AppStorage.GetAppStorageInstance().JobCache.JobDetails as JobDetailsList; }
            set { AppStorage.GetAppStorageInstance().JobCache.JobDetails = value; }
        }

        #endregion

        /// <summary>
        /// Trims the cached job list for the diary. Every job with ProcessOrder above zero is kept,
        /// and other jobs are kept only until the configured number of them has been taken. For
        /// example, with the setting at 2 and sorted ProcessOrders 3, 0, 5, 0, 0: 3 is kept; the
        /// first 0 is kept (count 1); 5 is kept; the second 0 is kept (count 2), which sets the
        /// flag; the last 0 is dropped. That gives four jobs.
        /// </summary>
        public static JobDetailsList GetJobDetailsToPlot()
        {
            var HowManyToShow = Settings.GetSettings("GetJobDetailsToPlot").GetSettingValueInt("NoOfJobsToDisplayInDiary", 0);

            // A setting of 0, or no cache, returns the cached list instance itself rather than a
            // copy, so changes a caller makes to the result affect the cache.
            if (HowManyToShow==0 || JobDetails == null)
            {return JobDetails;}

            JobDetailsList LoJobDetails = new JobDetailsList(); 
            
            // Sorts the shared cached list in place, so the order every other reader sees changes
            // as well.
            JobDetails.Sort();

            int LoJobCount = 0;
            bool jobsOutsideTodayShown=false;
            foreach (JobDetails LoItem in JobDetails)
            {
                // Jobs with a positive ProcessOrder never count toward the limit and are added
                // even after the limit has been reached.
                if (LoItem.ProcessOrder>0)
                {
                    LoJobDetails.Add(LoItem);
                }
                else
                {
                    if (jobsOutsideTodayShown==false)
                        {LoJobDetails.Add(LoItem);
                        LoJobCount++;}
                }
                // Checked after every item. Once the count equals the setting the flag stays true.
                // A negative setting never matches, so every job is returned.
                if (LoJobCount==HowManyToShow)
                {jobsOutsideTodayShown=true;}
            }

            return LoJobDetails;
        }


        #region property JobDetailPeriods

        /// <summary>
        /// Same shared-cache pattern as JobDetails. It holds the flat, sorted list of periods that
        /// OpenJobDetails gathers from every job.
        /// </summary>
        public static List<JobDetailPeriod> JobDetailPeriods
        {
            get { return AppStorage.GetAppStorageInstance().JobCache.JobDetailPeriods as List<JobDetailPeriod>; }
            set { AppStorage.GetAppStorageInstance().JobCache.JobDetailPeriods = value; }
        }

        #endregion

        /// <summary>
        /// Linear scan of the cached periods. It returns a new list, which is empty when the job
        /// has no periods.
        /// </summary>
        public static List<JobDetailPeriod> GetDetailsForGivenJob(int jobId)
        {
            List<JobDetailPeriod> list = new List<JobDetailPeriod>();

            foreach (var jobDetailPeriod in JobDetailPeriods)
            {
                if (jobDetailPeriod.JobID == jobId)
                    list.Add(jobDetailPeriod);
            }

            return list;
        }


        /// <summary>
        /// Same trimming rule as GetJobDetailsToPlot, applied to periods. Each period is judged by
        /// the ProcessOrder of the job it belongs to, so a job with several periods can add several
        /// entries that each count toward the limit.
        /// </summary>
        public static List<JobDetailPeriod> GetJobsToPlot()
        {
            var HowManyToShow = Settings.GetSettings("GetJobsToPlot").GetSettingValueInt("NoOfJobsToDisplayInDiary", 0);

            if (HowManyToShow==0)
            {return JobDetailPeriods;}

            List<JobDetailPeriod> LoJobDetails = new List<JobDetailPeriod>(); 
            
            JobDetailPeriods.Sort();

            int LoJobCount = 0;
            bool jobsOutsideTodayShown=false;
            foreach (JobDetailPeriod LoItem in JobDetailPeriods)
            {
                // A period whose JobDetails link is null would throw here. OpenJobDetails supplies
                // periods through AddPeriods on their owning job.
                if (LoItem.JobDetails.ProcessOrder>0)
                {
                    LoJobDetails.Add(LoItem);
                }
                else
                {
                    if (jobsOutsideTodayShown==false)
                        {LoJobDetails.Add(LoItem);
                        LoJobCount++;}
                }
                if (LoJobCount==HowManyToShow)
                {jobsOutsideTodayShown=true;}
            }

            return LoJobDetails;
        }

        #region property JobAlerts

        /// <summary>
        /// Cached alerts. OpenJobDetails reads them before the rebuild so that AlertSent values
        /// carry over to the new alert objects.
        /// </summary>
        public static JobAlertList JobAlerts
        {
            get { return AppStorage.GetAppStorageInstance().JobCache.JobAlerts as JobAlertList; }
            set { AppStorage.GetAppStorageInstance().JobCache.JobAlerts = value; }
        }

        #endregion

        /// <summary>
        /// Diagnostic summary used in exception logging. It prints "none" for a missing job list,
        /// but it reads JobDetailPeriods.Count directly.
        /// </summary>
        public static string ToString()
        {
            return "Job details count = " + (JobDetails == null ? "none" : JobDetails.Count.ToString()) + ", Job periods count = " + JobDetailPeriods.Count.ToString();
        }

        #region property UnassignedCount

        /// <summary>
        /// A number of jobs which are unassigned
        /// </summary>
        public static List<int> UnassignedJobs
        {
            // Returns the cache's own list rather than a copy, so callers that change it, such as
            // DoClearJobDetailsLists, change the shared state.
            get { return AppStorage.GetAppStorageInstance().JobCache.UnassignedJobs; }
        }


        #endregion


        /// <summary>
        /// Removes jobs whose id is zero or negative once they are at least 14 days past their
        /// updateddt. A job is kept whatever its age if its cached ProcessOrder is 10. The cache is
        /// reloaded once at the end, and only when such rows exist.
        /// </summary>
        public static void DeleteHHCreatedJobsFromDatabase()
        {
            string lSQL = "SELECT id,updateddt from jobs where id <= 0";
            DataTable lDataTable = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, lSQL);

            if (lDataTable.Rows.Count > 0)
            {
                string lMessage = "DeleteHHCreatedJobsFromDatabase processed " + lDataTable.Rows.Count.ToString() + ": ";

                int lDaysOld = 14;
                
                DateTime lCurrentDateTime = TConverting.GetCurrentDT();

                // The ProcessOrder check below reads the cache, so an empty cache is loaded first.
                if (JobDetails == null)
                    DoUpdateJobDetailsListForced();
                
                foreach (DataRow lRow in lDataTable.Rows)
                {
                    int jobID = TConverting.ToInt(lRow["id"].ToString());
                    lMessage += jobID.ToString();

                    // Every row is added to the log message, but only rows whose cached
                    // ProcessOrder is not 10 are considered for deletion.
                    if (JobDetails.GetByJobID(jobID).ProcessOrder != 10)
                    {
                        string updateddt = lRow["updateddt"].ToString();
                        DateTime updatedDateTime;
                        if (DateTime.TryParse(updateddt, out updatedDateTime))
                        {
                            // Example: a job updated 15 days ago gives 15 >= 14 and is deleted;
                            // one updated 13.5 days ago is kept until a later run.
                            if ((lCurrentDateTime - updatedDateTime).TotalDays >= lDaysOld)
                            {
                                // Passing false skips the per-job reload, so a batch of deletions
                                // costs one cache rebuild instead of one per job.
                                DeleteJobFromDatabase(jobID, false);
                            }
                        }
                        else
                        {
                            // A row whose timestamp cannot be parsed is kept and only logged, so
                            // it is never aged out.
                            Log.WriteLog("Could not parse updateddt string of [" + updateddt + "] for a hh created job.", ELogType.DEBUG);
                        }
                    }
                }
                Log.WriteLog(lMessage, ELogType.GENERAL);
                // Marks the cache stale and then rebuilds it, so the deleted jobs disappear from
                // the cached lists.
                UpdateJobList = true;
                DoUpdateJobDetailsList();
            }
        }

        /// <summary>
        /// Deletes one job and always reloads the cache afterwards.
        /// </summary>
        public static void DeleteJobFromDatabase(int aJobID)
        {
            DeleteJobFromDatabase(aJobID, true);
        }

        /// <summary>
        /// Removes a job's rows from the jobs, jobperiods and jobalerts tables. It then clears
        /// related state and deletes the job's local folder. The reload flag lets batch callers
        /// defer the cache rebuild.
        /// </summary>
        public static void DeleteJobFromDatabase(int aJobID, bool reloadJobCache)
        {
            // Child rows are deleted by jobid after the job row itself. The three statements run
            // separately, not in one transaction.
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, string.Format("delete from jobs where id = {0}", aJobID), true, ELogLevel.DEBUG);
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, string.Format("delete from jobperiods where jobid = {0}", aJobID));
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, string.Format("delete from jobalerts where jobid = {0}", aJobID));

            // Current-job state is reset before removal listeners run, so nothing still refers to
            // the deleted job as current.
            CurrentJobManager.ResetCurrentJobIDIfItMatches(aJobID);

            NotesManager.DeleteAllNotesForJob(aJobID);

            NotificationReceiver.DoProcessJobRemovedNotification(aJobID);

            // Without a reload the cache keeps the deleted job until someone else rebuilds it.
            if (reloadJobCache)
            {
                UpdateJobList = true;
                DoUpdateJobDetailsList();
            }

            // Folder removal runs last and happens whether or not the cache was reloaded.
            GISFileManager.DeleteJobFolder(aJobID);
        }

        /// <summary>
        /// Opens a dataset containing all jobs, from which a JobDetails object is created
        /// </summary>
        public static void OpenJobDetails()
        {
            // Builds new job, period and alert collections from three bulk queries, then swaps
            // them into the shared cache. JobsBeingLoaded is true for the whole run. A refresh
            // event is raised in the finally block, so listeners are notified even when loading
            // fails.
            try
            {
                JobsBeingLoaded = true;
                Log.WriteLog("running OpenJobDetails", ELogType.GENERAL);
                // Clears the stale flag at the start, so changes marked during this load set it
                // again and are not lost.
                UpdateJobList = false;

                var lJobDetailList = new JobDetailsList();                
                // Copies the current alerts before they are replaced, because the AlertSent state
                // exists only in memory.
                var lOldJobAlerts = new JobAlertList();
                if (JobAlerts != null)
                    lOldJobAlerts.AddRange(JobAlerts);
                // Reads every job row in one query. Each row is turned into a JobDetails, and its
                // jobxml supplies telephone numbers, back colour and the site history indicator.
                DataTable lJobTable = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, string.Format("select id, displayid, jobtype, displayjobtype, title, description, backcolour, printeddt, completeddt, complete, printed, cardedcount, flag, updated, telephone, processorder, updateddt, changed, customdata, appointments, jobxml from jobs"), true, ELogLevel.DEBUG);
                // All periods and all alerts are read once and matched to jobs in memory. This
                // avoids one query per job, but each match scans the full lists, so the cost grows
                // with jobs times periods.
                var jobPeriods = JobData.JobDetails.OpenAllJobPeriods();
                var jobAlerts = JobData.JobDetails.OpenAllAlerts();

                for (int i = 0; i < lJobTable.Rows.Count; i++)
                {
                    DataRow lRow = lJobTable.Rows[i];

                    JobDetails lJobDetails = new JobDetails();
                    lJobDetailList.Add(lJobDetails);
                    lJobDetails.OpenFields(lRow);
                    var xml = lRow["jobxml"].ToString();
                    lJobDetails.GetTelephoneNumbers(xml);
                    lJobDetails.GetBackColourAndSiteHistoryIndicator(xml);
                    // Each job takes only the periods and alerts whose JobID equals its own.
                    // Periods or alerts for jobs missing from the jobs table are attached to no
                    // job.
                    lJobDetails.AddPeriods(jobPeriods.Where(j => j.JobID == lJobDetails.JobID));
                    lJobDetails.AddAlerts(jobAlerts.Where(j => j.JobID == lJobDetails.JobID));
                }

                // The cached period list is rebuilt from the jobs' own period lists. A period
                // appears in it only if its job row exists.
                var lJobDetailPeriodList = lJobDetailList.SelectMany(j => j.JobPeriods).ToList();
                var lJobAlerts = jobAlerts;
                // Must run after the new alerts are loaded and before they are cached, or alerts
                // already sent would look unsent again.
                TransferAlertSent(lJobAlerts, lOldJobAlerts);

                lJobDetailPeriodList.Sort();
                lJobAlerts.Sort();
                TransferLoadedData(lJobDetailList, lJobDetailPeriodList, lJobAlerts);
            }
            catch (Exception lException)
            {
                // Any failure is wrapped with code 4826 and rethrown. The finally block below
                // still resets the loading flag.
                throw Exceptions.HandleException(lException, "Error during loading jobs details", "", 4826);
            }
            finally
            {
                // Reset before the refresh event, so listeners that check JobsBeingLoaded see the
                // load as finished.
                JobsBeingLoaded = false;
                Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.JobListEventHandlers.DoRefreshJobList();
            }
        }

        /// <summary>
        /// Replaces the three cached collections with new lists that hold the loaded items. While
        /// the guard is set, a concurrent call waits 100 ms and does not replace anything.
        /// </summary>
        private static void TransferLoadedData(JobDetailsList aJobDetailList, List<JobDetailPeriod> aJobDetailPeriods, JobAlertList aJobAlerts)
        {
            try
            {
                if (m_dataLoadInProgress == false) // prevent a rare mono deadlock
                {
                    m_dataLoadInProgress = true;
                    // Each collection is assigned to the cache before it is filled, so a reader on
                    // another thread can briefly see a partly filled list.
                    JobDetails = new JobDetailsList();
                    JobDetails.AddRange(aJobDetailList);

                    JobDetailPeriods = new List<JobDetailPeriod>();
                    JobDetailPeriods.AddRange(aJobDetailPeriods);

                    JobAlerts = new JobAlertList();
                    JobAlerts.AddRange(aJobAlerts);
                    // Runs only after the alert list is fully populated.
                    JobAlerts.VerifyExistence();
                }
                else
                    System.Threading.Thread.Sleep(100);
            }
            finally
            {
                // Always cleared, including after an exception, so one failed swap cannot block
                // later loads.
                m_dataLoadInProgress = false;
            }
        }

        /// <summary>
        /// Copies AlertSent from the old alerts to the new ones by matching AlertID. New alerts
        /// with no match keep their loaded value. SingleOrDefault throws InvalidOperationException
        /// if the old list holds two alerts with the same AlertID.
        /// </summary>
        private static void TransferAlertSent(JobAlertList aJobAlerts, JobAlertList oldJobAlerts)
        {
            foreach (var aJobAlert in aJobAlerts)
            {
                var oldJobAlert = oldJobAlerts.SingleOrDefault(j => j.AlertID == aJobAlert.AlertID);

                if (oldJobAlert != null)
                {
                    aJobAlert.AlertSent = oldJobAlert.AlertSent;
                }
            }
        }

        #region property JobsBeingLoaded

        /// <summary>
        /// A boolean set to true when doing iterations the the JobDetails List.  This allows us to avoid a multi threaded issue.
        /// </summary>
        public static bool JobsBeingLoaded
        {
            // The setter is private, so only this class can raise or clear the loading flag.
            get { return JobList.m_jobsBeingLoaded; }
            private set { JobList.m_jobsBeingLoaded = value; }
        }
        #endregion


        /// <summary>
        /// Initialised variables when using Props form
        /// </summary>
        public static void InitialiseVariables()
        {
            // Starts every cached collection empty and sets JobsBeingLoaded to true. Nothing in
            // this method sets it back to false; the next OpenJobDetails run clears it in its
            // finally block.
            JobsBeingLoaded = true;
            Log.WriteLog("running InitialiseVariables in JobList", ELogType.GENERAL);
            JobDetails = new JobDetailsList();
            JobDetailPeriods = new List<JobDetailPeriod>();
            JobAlerts = new JobAlertList();
        }

        #region property UpdateJobList

        /// <summary>
        /// Determines whether the job list should be updated or not. Changes to the jobdetails list do not effect the setting of this flag if needed
        /// </summary>
        public static bool UpdateJobList
        {
            // The flag lives in the shared JobCache, so every instance that uses AppStorage sees
            // the same value.
            get { return AppStorage.GetAppStorageInstance().JobCache.UpdateJobList; }
            set
            {
                // Writes only when the value changes, so setting the same value twice has no
                // effect.
                if (AppStorage.GetAppStorageInstance().JobCache.UpdateJobList != value)
                {
                    AppStorage.GetAppStorageInstance().JobCache.UpdateJobList = value;
                }
            }
        }


        #endregion

        #region method DoUpdateJobDetailsList

        /// <summary>
        /// Creates the JobDetails List
        /// </summary>
        public static void DoUpdateJobDetailsList()
        {
            try
            {
                // The shared refresh lock lets only one thread rebuild the cache at a time. A
                // second caller blocks until the first load finishes and then loads again.
                lock (AppStorage.GetAppStorageInstance().JobCache.JobListRefreshLock)
                {
                    // The stale flag is cleared before the load, inside the lock.
                    JobList.UpdateJobList = false;
                    JobList.OpenJobDetails();
                }
            }
            catch (InvalidOperationException lException)
            {
                // Only InvalidOperationException is logged and swallowed, with code 2802. Other
                // exceptions, including the wrapped one from OpenJobDetails, reach the caller.
                Exceptions.DoLogException(Exceptions.HandleException(lException, "JobsList DoUpdateJobDetailsList:", JobList.ToString(), 2802));
            }
        }

        #endregion
        #region method DoUpdateJobDetailsListForced

        /// <summary>
        /// Forces the update of the job details list, irrespective of the state of the UpdateJobList flag
        /// </summary>
        public static void DoUpdateJobDetailsListForced()
        {
            try
            {
                // Same lock and the same steps as DoUpdateJobDetailsList; only the logged error
                // code, 6011, differs.
                lock (AppStorage.GetAppStorageInstance().JobCache.JobListRefreshLock)
                {
                    JobList.UpdateJobList = false;
                    JobList.OpenJobDetails();
                }
            }
            catch (InvalidOperationException lException)
            {
                Exceptions.DoLogException(Exceptions.HandleException(lException, "JobsList DoUpdateJobDetailsListForced:", JobList.ToString(), 6011));
            }
        }

        #endregion

        #region method DoClearJobDetailsLists

        /// <summary>
        /// Clears both the JobDetails, and JobDetailPeriod lists
        /// </summary>
        public static void DoClearJobDetailsLists()
        {
            // Empties the caches without touching the database and marks the job list stale, so
            // the next refresh reloads from the tables.
            Log.WriteLog("running DoClearJobDetailsLists in JobList", ELogType.GENERAL);
            // Set to null rather than to an empty list: a reader that finds null loads the list
            // again (JobDetails.GetJobDetails, JobsEscalation).
            JobDetails = null;
            JobDetailPeriods = new List<JobDetailPeriod>();
            JobAlerts = new JobAlertList();
            // Clears the shared unassigned-job list in place, because the property has no setter.
            UnassignedJobs.Clear();
            UpdateJobList = true;
        }

        #endregion

        #region Job List and Diary Reset methods

        /// <summary>
        /// Gets jobs from the server, instructing the server to send a reset message
        /// </summary>
        public static void GetJobsFromServerReset(bool aForceResetting)
        {
            try
            {
                // Public flag that other code can read during the reset. The finally block always
                // sets it back to false.
                JobResetInProgress = true;
                Processing.Update("Resetting " + JobNameManager.PluralName.ToLower(), ELogType.MANAGEMENT);

                // Local job state is torn down before the jobs table is emptied, so nothing still
                // points at jobs that are about to vanish.
                TemplateProcessing.ExtraTravelEventsManager.ClearJobBreakIfPresent();

                CurrentJobManager.ClearCurrentJob();

                NotesManager.DeleteAllNotes();

                GISFileManager.DeleteAllJobFolders();

                // Only the jobs table is emptied directly here; alerts are cleared through
                // JobAlerts.ClearDatabase below.
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "delete from jobs", true, ELogLevel.DEBUG);
                
                // Listeners are told that all jobs are gone before the cache is cleared.
                NotificationReceiver.DoProcessJobRemovedNotificationAllJobs();

                // After this call JobDetails is null and JobAlerts is a new empty list, so the
                // alert calls below act on that new list.
                DoClearJobDetailsLists();

                // Marks the download as incomplete until the server requests and the reload below
                // have run.
                TSharedPrefSetupBase.Server.Jobs.AllDownloaded = false;

                DiaryNotesManager.ClearDatabase();

                AvailabilityManager.ClearDatabase();

                JobAlerts.ClearDatabase();
                JobAlerts.Clear();

                Processing.Update("Getting " + JobNameManager.PluralName.ToLower() + " from server", ELogType.MANAGEMENT);
                // Asks the server to resend all jobs, with the ASAP sending mode. The diary-note
                // and availability requests follow in the same way.
                new ServerCommunication.ServerCommunicationRequests.Jobs.Reset().SendMessage(
                    "Resetting " + JobNameManager.PluralName.ToLower(),
                    Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.ESendingMode.ASAP, SendPortMode.NOTSET
                    );

                Processing.Update("Initializing diary notes", ELogType.MANAGEMENT);
                new ServerCommunication.ServerCommunicationRequests.Admin.Diarynotes.Initialise().SendMessage(
                    "Initializing Diary Notes",
                    Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.ESendingMode.ASAP, SendPortMode.NOTSET
                    );

                Processing.Update("Initializing availability", ELogType.MANAGEMENT);
                new ServerCommunication.ServerCommunicationRequests.Admin.Availability.Initialise().SendMessage(
                    "Initializing Availability",
                    Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.ESendingMode.ASAP, SendPortMode.NOTSET
                    );

                // Rebuilds the cache from whatever the tables hold after the requests. The result
                // depends on the server's replies having been stored by then.
                DoUpdateJobDetailsList();

                // The three true arguments are passed to the admin synchronise step after the
                // reload.
                HttpFuncs.AdminSynchronise(
                                       new Aldator.Connect.Common.ServerCommunication.BaseHttpFuncs.TAdminSynchroniseParams
                                       (true, true, true));

                // Set only when every earlier step completed. An exception leaves it false.
                TSharedPrefSetupBase.Server.Jobs.AllDownloaded = true;

                // Optional step controlled by the AutoGetAttachmentsOnReceiptOfNewJob setting,
                // which defaults to false.
                if (Settings.GetSettings("GetJobsFromServerReset").GetSettingValueBoolean("AutoGetAttachmentsOnReceiptOfNewJob", false))
                {
                    Processing.Update("Getting attachments", ELogType.MANAGEMENT);
                    // Job IDs are read from the database rather than the cache, so every stored
                    // job is queued for attachment download.
                    var lTable = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT id FROM jobs");
                    var jobIDs = new List<int>();
                    foreach (DataRow dataRow in lTable.Rows)
                        jobIDs.Add(TConverting.ToInt(dataRow[0].ToString()));

                    DelayedJobAttachmentDownloader.Instance.AddJobIDsToList(jobIDs);
                    DelayedJobAttachmentDownloader.Instance.DownloadAttachments();
                }

                Processing.Update(JobNameManager.PluralName + " reset complete.", ELogType.GENERAL);
            }
            finally
            {
                // Cleared even when a step throws. The exception itself is not caught here and
                // reaches the caller.
                JobResetInProgress = false;
            }
        }

        /// <summary>
        /// True only while GetJobsFromServerReset is running.
        /// </summary>
        public static Boolean JobResetInProgress = false;
        
        #endregion

        /// <summary>
        /// Counts rows in the jobs table rather than the cache, so the result can differ from
        /// GetNumberOfJobs until the cache is rebuilt.
        /// </summary>
        public static int JobsInDatabaseCount()
        {
            string lQuery = "SELECT COUNT(*) from jobs";
            return DatabaseSQLite.ExecuteScalarInt(TSetupBase.Database.SystemDatabase.ConnectionString, lQuery, true, ELogLevel.DEBUG);
        }

        /// <summary>
        /// Returns a new Job filled from the database for the given ID. It does not use or change
        /// the cache.
        /// </summary>
        public static Job GetJobFromDatabase(int aJobID)
        {
            Job lJob = new Job();
            lJob.LoadDataFromDataBase(aJobID);

            return lJob;
        }

        /// <summary>
        /// Checks the database, not the cache. A count above zero means the job row exists.
        /// </summary>
        public static bool IsJobInDatabase(int jobId)
        {
            var query = "select count(*) from jobs where id = " + DatabaseSQLite.Sanitize(jobId);
            var result = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query);
            return TConverting.ToInt(result.Rows[0][0].ToString()) > 0;
        }

        /// <summary>
        /// Returns true if any stored job has the given jobtype. The name is sanitised because it
        /// is quoted into the SQL.
        /// </summary>
        public static bool IsJobOfGivenTypeInDatabase(string templateName)
        {
            var query = "select count(*) from jobs where jobtype = '" + DatabaseSQLite.Sanitize(templateName) + "'";
            var result = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query);
            return TConverting.ToInt(result.Rows[0][0].ToString()) > 0;
        }

        /// <summary>
        /// Returns the stored jobxml for a job. It throws TConnectException 2035 when the query
        /// yields an empty string, unless the job is in the unassigned list.
        /// </summary>
        public static string GetJobXMLDataFromDatabase(int aJobID)
        {
            string lSql = string.Format("select jobxml from jobs where id = {0}", aJobID);
            string lResult = DatabaseSQLite.ExecuteScalarString(TSetupBase.Database.SystemDatabase.ConnectionString, lSql, false, ELogLevel.WARN);

            // An unassigned job with empty xml passes through and returns an empty string.
            if (lResult == "" && ! UnassignedJobs.Contains(aJobID))
            {
                Log.WriteLog("Job xml was empty / job was unassigned for job id " + aJobID, ELogType.GENERAL);         
                throw new TConnectException(2035, "No Job XML in database with jobid: " + aJobID);
            }
            return lResult;
        }

        /// <summary>
        /// Parses the stored jobxml and returns its root element. The data-node and job-data
        /// helpers below both start from here.
        /// </summary>
        private static XmlNode GetJobXmlnodeFormDatabase(int aJobID)
        {
            string lSql = GetJobXMLDataFromDatabase(aJobID);

            var document = new XmlDocument();
            // An empty string, which an unassigned job can return, makes LoadXml throw
            // XmlException.
            document.LoadXml(lSql);

            return document.DocumentElement;
        }

        /// <summary>
        /// Reads note updates and a telephone number for a job from its stored xml. When the job
        /// has no cached telephone, the first number found in the xml is saved back to the job and
        /// the database, so later calls skip the xml search.
        /// </summary>
        public static TJobData GetJobData(JobDetails aJob)
        {
            var lListCompany = GetJobXmlnodeFormDatabase(aJob.JobID);
            var result = new TJobData();

            
            // Only a direct "noteupdates" child is read. Without one, UpdateNotes stays null.
            var lNoteUpdatesNode = lListCompany.SelectSingleNode("noteupdates");
            if (lNoteUpdatesNode != null)
            {
                var lUpdateNotes = new Job.TUpdateNoteList();
                lUpdateNotes.LoadFromXML(lNoteUpdatesNode);
                result.UpdateNotes = lUpdateNotes;
            }

            if (aJob.Telephone.Trim() == "")
            {
                // Tried in this order; the first node found wins, so "phonenumber" takes
                // precedence over "telephone", "phone" and "phoneno".
                var lPhoneNumberNode = XMLFuncs.FindNode("phonenumber", lListCompany, true) ??
                              XMLFuncs.FindNode("telephone", lListCompany, true) ??
                              XMLFuncs.FindNode("phone", lListCompany, true) ??
                              XMLFuncs.FindNode("phoneno", lListCompany, true);
                result.TelephoneNumber = lPhoneNumberNode == null ? "" : lPhoneNumberNode.InnerText;

                // Only a non-blank number is written back. The job gets the trimmed value, while
                // the result keeps the node's text as found.
                if (result.TelephoneNumber.Trim() != "")
                {
                    aJob.Telephone = result.TelephoneNumber.Trim();
                    aJob.UpdateToDatabase(false,"");
                }
            }
            else
                result.TelephoneNumber = aJob.Telephone;

            return result;
        }

        /// <summary>
        /// Returns the job's payload node, preferring a "data" child over "jobdata". It returns
        /// null when neither exists.
        /// </summary>
        public static XmlNode GetJobXMLDataNodeFormDatabase(int aJobID)
        {
            var lSql = GetJobXmlnodeFormDatabase(aJobID);

            return lSql.SelectSingleNode("data") ?? lSql.SelectSingleNode("jobdata");
        }

        /// <summary>
        /// Parses each job node and saves it to the database. It returns the saved jobs keyed by
        /// JobID. A job whose template is missing is skipped, and a job-list check with the server
        /// is queued.
        /// </summary>
        public static Dictionary<int, JobDetails> InsertJobsIntoDatabase(List<XmlNode> jobNodes)
        {
            Dictionary<int, JobDetails> jobDetailsDictionary = new Dictionary<int, JobDetails>();
            for (int lNodeIndex = 0; lNodeIndex < jobNodes.Count; lNodeIndex++)
            {
                try
                {
                    int lJobCounter = lNodeIndex + 1;
                    // The counter is 1-based, so progress is reported on every tenth job. For 25
                    // jobs the updates read 10 of 25 and 20 of 25.
                    if (lJobCounter % 10 == 0)
                        Processing.Update("Saving " + JobNameManager.SingularName.ToLower() + " " + lJobCounter + " of " + jobNodes.Count);
                    var lJob = new Job();
                    lJob.LoadFromXML(jobNodes[lNodeIndex].OuterXml);


                    var lDetails = new JobDetails();
                    lDetails.LoadJobDetails(lJob);
                    // The job is written to the database before it is added to the dictionary, so
                    // it stays stored even if the Add below fails.
                    lDetails.SaveToDatabase(jobNodes[lNodeIndex].OuterXml, true);

                    // Dictionary.Add throws ArgumentException on a repeated JobID. Only
                    // TMissingTemplateException is caught, so that exception stops the loop, and
                    // jobs already saved stay saved.
                    jobDetailsDictionary.Add(lDetails.JobID, lDetails);
                }
                catch (TMissingTemplateException) 
                {
                    // Jobs that lack a template are dropped from the result. The helper queues at
                    // most one pending job-list request at a time.
                    SendJobListVerificationMessageIfNotPresent();
                }
            }
            return jobDetailsDictionary;
        }

        /// <summary>
        /// Serialises the server message to XML and takes its jobs node from message/data/jobs, or
        /// from message/data/data/jobs as a fallback. When neither exists, an empty list is passed
        /// on and an empty dictionary results.
        /// </summary>
        public static Dictionary<int, JobDetails> InsertJobsIntoDatabase(ConnectMessage cm)
        {
            
            var xmlDocument = new XmlDocument();
            xmlDocument.AppendChild(cm.SaveToXML(xmlDocument));
            var lServerListJobsNode = xmlDocument.SelectSingleNode("message/data/jobs");
            if (lServerListJobsNode == null)
                lServerListJobsNode = xmlDocument.SelectSingleNode("message/data/data/jobs");

            return InsertJobsIntoDatabase(lServerListJobsNode != null ? XMLFuncs.FindNodesNonRecursive("job", lServerListJobsNode) : new List<XmlNode>());
        }

        public static void SendJobListVerificationMessageIfNotPresent()
        {
            // Returns early when an admin/joblist message is already queued, so a batch with many
            // missing templates queues a single request.
            if (
                HttpFuncs.IsThereMessageWithCommandListInQueue("admin", "joblist", null, null)
                ==
                true
                ) return;
            var request = new ServerCommunication.ServerCommunicationRequests.Admin.JobList();
            request.SendMessage(
                "Confirming jobs", 
                false
                );
        }

        /// <summary>
        /// Overwrites the stored HTML sheet for one job. It writes only the database; the cache is
        /// not marked stale.
        /// </summary>
        public static void UpdateJobHTMLSheet(int aJobID, string aJobHTMLSheet)
        {
            string lSQL = "UPDATE jobs SET jobhtml='" + DatabaseSQLite.Sanitize(aJobHTMLSheet) + "' WHERE id='" + DatabaseSQLite.Sanitize(aJobID.ToString()) + "'";
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, lSQL);
        }

        /// <summary>
        /// Inserts a job row with just its id and xml when none exists, or otherwise replaces the
        /// xml and stamps the changed column with the current time. Any failure is reported as
        /// alert 5151 and not rethrown.
        /// </summary>
        public static void SaveXMLToDatabase(int aJobID, XmlDocument doc)
        {
            try
            {
                string lSQL = string.Format("select id from jobs where id = {0}", aJobID);
                // A result of 0 is treated as "no row yet" and takes the insert path.
                if (DatabaseSQLite.ExecuteScalarInt(TSetupBase.Database.SystemDatabase.ConnectionString, lSQL, true, ELogLevel.WARN) == 0)
                {
                    Log.WriteLog("SaveXMLToDatabase: insert into jobs (" + aJobID.ToString() + ")", ELogType.DEBUG);
                    lSQL = string.Format("insert into jobs (id, jobxml) values ({0}, '{1}')", aJobID, DatabaseSQLite.Sanitize(doc.DocumentElement.OuterXml));
                    DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, lSQL, true, ELogLevel.INFO);
                }
                else
                {
                    Log.WriteLog("SaveXMLToDatabase: update jobs (" + aJobID.ToString() + ")", ELogType.DEBUG);
                    // Only the update path sets changed, formatted as yyyy-MM-dd HH:mm:ss. A newly
                    // inserted row leaves that column as the table gives it.
                    lSQL = string.Format("update jobs set jobxml = '{1}',changed='{2}' where id = {0}", aJobID, DatabaseSQLite.Sanitize(doc.DocumentElement.OuterXml), TConverting.GetCurrentDT().ToString("yyyy-MM-dd HH:mm:ss"));
                    DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, lSQL, true, ELogLevel.INFO);
                }

                // to help find out the cause of blank job xml in database
                if (DatabaseSQLite.Sanitize(doc.DocumentElement.OuterXml) == "")
                {
                    AlertHandler.SendAlert(5234,
                        "Job ID " + aJobID + " was saved to the database with empty job xml",
                        10);
                }
                // Marks the cache stale without reloading it. Callers rebuild it later with
                // DoUpdateJobDetailsList.
                UpdateJobList = true;
            }
            catch(Exception lException)
            {
                // Failures are sent as alerts instead of thrown, so the caller cannot tell whether
                // the save succeeded.
                AlertHandler.SendAlert(5151, "An error occurred when saving job id " + aJobID + " to the database.", lException, 3);
            }
        }

        /// <summary>
        /// True when at least one jobs row has this id. It checks the database, not the cache.
        /// </summary>
        public static bool JobExists(int aJobID)
        {
            string lSql = string.Format("select COUNT(*) from jobs where id = {0}", aJobID);
            return DatabaseSQLite.ExecuteScalarInt(TSetupBase.Database.SystemDatabase.ConnectionString, lSql, true, ELogLevel.INFO) >= 1;

        }

		#region method ScheduleJob

        /// <summary>
        /// Schedules a job for a given date/time, for a given duration
        /// </summary>
        /// <param name="aJobID">Job being rescheduled</param>
        /// <param name="aScheduledDT">Scheduled arrival</param>
        /// <param name="aDuration">Duration in minutes</param>
        public static void ScheduleJob(int aJobID, DateTime aScheduledDT, int aDuration)
        {
            // NB: aJobID might be empty, but should have been set so by this later stage - scheduling occurs for saved jobs

            ConnectMessage lMessage = BaseHttpFuncs.CreateConnectMessage("JOB", "PERIODS", "ADD", "", "", aJobID.ToString());

            // Builds a payload of a data element holding one period element with startdt and
            // duration attributes, for a JOB/PERIODS/ADD message.
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement lPeriodNode = xmlDoc.CreateElement("data");

            XmlElement lDetailPeriodNode = xmlDoc.CreateElement("period");
            var attribute = xmlDoc.CreateAttribute("startdt");
            var attribute2 = xmlDoc.CreateAttribute("duration");

            // The start time is sent to the minute with no seconds, for example 2-digit hour and
            // minute after the T.
            attribute.Value = aScheduledDT.ToString("yyyy-MM-ddTHH:mm");
            attribute2.Value = aDuration.ToString();

            lPeriodNode.AppendChild(lDetailPeriodNode);
            lDetailPeriodNode.Attributes.Append(attribute);
            lDetailPeriodNode.Attributes.Append(attribute2);

            lMessage.CData.XMLData = lPeriodNode;

            BaseHttpFuncs.SendConnectDocument(lMessage, "Job: " + aJobID.ToString() + " - Job Schedule " + aScheduledDT.ToString("dd/MMM/yyyy HH:mm") + ", Duration " + aDuration.ToString(), SendPortMode.NOTSET);

            // The period is saved locally after the message is handed off, so the local diary
            // shows it without waiting for the server.
            new JobDetailPeriod { JobID = aJobID, ScheduledDT = aScheduledDT, Duration = aDuration }.SaveJobDetailPeriod();

            // Marks the cache stale, then rebuilds it so the new period appears in
            // JobDetailPeriods.
            UpdateJobList = true;
            DoUpdateJobDetailsList(); // forced refresh
        }

        #region method ReScheduleJob

        /// <summary>
        /// Reschedules a job for a given date/time, for a given duration
        /// </summary>
        /// <param name="aJobID">Job being rescheduled</param>
        /// <param name="aReScheduledDT">Rescheduled arrival</param>
        /// <param name="aDuration">Duration in minutes</param>
        public static void ReScheduleJob(int aJobID, DateTime aReScheduledDT, int aDuration)
        {
            // Same message shape as ScheduleJob, but with a REPLACE action. Locally the job's
            // existing periods are cleared before the new one is saved.
            ConnectMessage lMessage = BaseHttpFuncs.CreateConnectMessage("JOB", "PERIODS", "REPLACE", "", "", aJobID.ToString());

            XmlDocument xmlDoc = new XmlDocument();
            XmlElement lPeriodNode = xmlDoc.CreateElement("data");

            XmlElement lDetailPeriodNode = xmlDoc.CreateElement("period");
            var attribute = xmlDoc.CreateAttribute("startdt");
            var attribute2 = xmlDoc.CreateAttribute("duration");
            // Unlike ScheduleJob, the start time here includes seconds.
            attribute.Value = aReScheduledDT.ToString("yyyy-MM-ddTHH:mm:ss");
            attribute2.Value = aDuration.ToString();

            lPeriodNode.AppendChild(lDetailPeriodNode);
            lDetailPeriodNode.Attributes.Append(attribute);
            lDetailPeriodNode.Attributes.Append(attribute2);
            
            lMessage.CData.XMLData = lPeriodNode;

            BaseHttpFuncs.SendConnectDocument(lMessage, "Job: " + aJobID.ToString() + " - Job ReSchedule " + aReScheduledDT.ToString("dd/MMM/yyyy HH:mm") + ", Duration " + aDuration.ToString(), SendPortMode.NOTSET);
            JobDetailPeriod.ClearJobDetailPeriods(aJobID); // job <-> period = 1 <-> 1 in messages, this not elsewhere

            // Saved after the clear, so locally the job keeps only this one period.
            new JobDetailPeriod { JobID = aJobID, ScheduledDT = aReScheduledDT, Duration = aDuration }.SaveJobDetailPeriod();

            UpdateJobList = true;
            DoUpdateJobDetailsList(); // forced refresh
        }

        #endregion

        /// <summary>
        /// Gets you the number of jobs
        /// </summary>
        public static int GetNumberOfJobs()
        {
            // Counts the cached jobs. It returns -1 when the cache is null, as it is after
            // DoClearJobDetailsLists, so "not loaded" is distinct from zero jobs.
            if (JobDetails != null)
                return JobDetails.Count;
            return -1;
        }

        /// <summary>
        /// Gets you the number of jobs on a given date
        /// </summary>
        public static int GetNumberOfJobsOnDate(DateTime dateTime)
        {
            try
            {
                // Takes one reference to the list, so the loop works on that instance even if a
                // reload assigns a new list meanwhile.
                List<JobLibrary.JobData.JobDetailPeriod> jobPeriods = JobDetailPeriods;

                if (jobPeriods == null)
                    return -1;
                DateTime date = dateTime.Date;
                int counter = 0;

                foreach (var lJobDetailPeriod in jobPeriods)
                {
                    if (lJobDetailPeriod != null)
                    {
                        // Completed jobs are skipped whatever their periods say.
                        if (!lJobDetailPeriod.JobDetails.JobCompleted)
                        {
                            // Only the date part is compared. For example, periods at 09:00 and
                            // 14:00 on the requested day with the second one Finished give a count
                            // of 1.
                            if (lJobDetailPeriod.ScheduledDT.Date == date && !lJobDetailPeriod.Finished)
                            {
                                counter++;
                            }
                        }
                    }
                }
                return counter;
            }
            catch (Exception lException)
            {
                Log.WriteLog("A problem occurred getting the number of jobs on a given date", Aldator.Common.ELogType.ERROR);
                Log.WriteErrorLog(lException);
                // Any failure, such as a null JobDetails link on a period, is logged, and -1 is
                // returned instead of a partial count.
                return -1;
            }
        }
       #endregion

        #region Event Stuff

        /// <summary>
        /// Event arguments that carry one job ID, fixed at construction; there is no setter.
        /// </summary>
        public class TJobArgs : System.EventArgs
        {
            private int m_JobID;
            /// <summary>
            /// JobID
            /// </summary>
            public int JobID {
                get { return m_JobID; }
            }

            public TJobArgs(int aJobID)
            {
                m_JobID = aJobID;
            }            
        }

        /// <summary>
        /// Adds no data; the subclass type alone tells an unassigned-job event from other job
        /// events. TJobCancelledArgs works the same way for cancellations.
        /// </summary>
        public class TJobUnassignedArgs : JobList.TJobArgs
        {
            public TJobUnassignedArgs(int aJobID) : base(aJobID) { }
        }
        
        public class TJobCancelledArgs : JobList.TJobArgs
        {
            public TJobCancelledArgs(int aJobID) : base(aJobID) { }
        }
                
        /// <summary>
        /// Parameters for the update job list changed event
        /// </summary>
        public class TUpdateJobListChanged : System.EventArgs
        {
            /// <summary>
            /// The UpdateJobList value that the event reports, fixed at construction.
            /// </summary>
            private bool m_NewValue;

            /// <summary>
            /// The new value for UpdateJobList
            /// </summary>
            public bool NewValue
            {
                get { return m_NewValue; }
            }

            public TUpdateJobListChanged(bool aNewValue)
            {
                m_NewValue = aNewValue;
            }
        }
        #endregion

        /// <summary>
        /// Result of GetJobData: the parsed note updates and the telephone number found for a job.
        /// </summary>
        public class TJobData
        {
            public Job.TUpdateNoteList UpdateNotes { get; set; }
            /// <summary>
            /// Starts as an empty string, so TelephoneNumber is never null unless a caller assigns
            /// null.
            /// </summary>
            private String m_TelephoneNumber = "";

            public TJobData()
            {
                // Stays null when the job xml has no "noteupdates" node.
                UpdateNotes = null;
            }

            public String TelephoneNumber
            {
                get { return m_TelephoneNumber; }
                set { m_TelephoneNumber = value; }
            }
        }

    }
}
