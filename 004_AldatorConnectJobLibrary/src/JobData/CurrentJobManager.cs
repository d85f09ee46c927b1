using System;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.JobLibrary.EventsArchive;
using Aldator.Connect.JobLibrary.Timesheets;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Job;

namespace Aldator.Connect.JobLibrary.JobData
{
    /// <summary>
    /// Handles the saving and retrieving of the current job
    /// </summary>
    public static class CurrentJobManager
    {
        /// <summary>
        /// Sysdir key that persists the current job id; the value -1 means no current job.
        /// </summary>
        private const string SYSDIR_CURRENTJOB_NAME = "job.currentjob.id";
        public const int SYSDIR_CURRENTJOB_DEFAULT = -1;


        #region Public Methods

        /// <summary>
        /// Gets the details of the current job, or null if no job is found
        /// </summary>
        public static JobDetails GetCurrentJobDetails()
        {
            int id = GetCurrentJobID();
            // -1 is the no-current-job marker, so no lookup is made for it.
            return id != -1 ? JobDetails.GetJobDetails(id) : null;
        }


        /// <summary>
        /// Sets the specified job id as the current job
        /// </summary>
        public static void SetJobAsCurrentJob(int jobId)
        {
            // Writes both the persisted value and the in-memory cache so GetCurrentJobID does not
            // reload a stale id.
            SysDirManager.SaveSysdirValue(SYSDIR_CURRENTJOB_NAME, DatabaseSQLite.Sanitize(jobId));
            AppStorage.GetAppStorageInstance().JobCache.CurrentJobID = jobId;
            AppStorage.GetAppStorageInstance().JobCache.HasCurrentJobBeenLoaded = true;
        }

        /// <summary>
        /// The user has chosen to deactivate the current job (e.g. lunch breaks, etc)
        /// Do not clear the job completely, simply mark it as an Unassigned job so the user can resume it at a later date
        /// We will create a Timesheet entry but no job close event on the server, so this way office will not process the job
        /// </summary>
        public static void UserChoseToClearCurrentJob()
        {
			// Pausing a job sends a Close and a timesheet close, but keeps the job so it can be
			// resumed later; Unassigned jobs are skipped because they are already in that state.
			try
			{
				int jobID = GetCurrentJobID();
				if (jobID != -1)
				{
					//Only save the current job if it is not already an Unassigned job
					if (JobList.UnassignedJobs.Contains(jobID) == false)
					{
						//Insert a job close event on the server
						//But only if the job id > 0
						if (jobID > 0)
                        {
                            Close packet = new Close(IDManager.GetJobIDForServer(jobID), Connect.Common.GPS.GPSManager.GetCurrentGPSLocation(300, false));
							packet.SendMessage("Removing job id [" + jobID.ToString() + "] as current job.", false);
						}

						//If the user has chosen to clear the current job, we need a timesheet entry so that it displays properly
						if (Job.IsJobPresentInDB(jobID) == true)
						{
							Job job = new Job();
							job.LoadDataFromDataBase(jobID);
							// Child jobs get no timesheet or archive entry, matching
							// ClearCurrentJobComplete.
							if (job.IsChildJob == false)
							{
								//Append a timesheet job close event to show that this job is has been deactivated

								//Add data to timesheet system
								TimesheetsManager.AppendNew(new TimesheetEvent(ETimesheetEvent.JobClosed, 
									TConverting.GetCurrentDT(), 
									(job.JobTitle == "") ? Job.GetTSEventsJobType(job.DisplayJobType, job.Template) : job.JobTitle, 
									jobID, 
									job.ForeignRef, 
									job.Description, 
		                            Job.GetTSEventsJobType(job.DisplayJobType, job.Template)), 5938);
		                        EventsArchiveManager.AddItem(EventsArchiveEventType.JOB, "Closed", EventsArchiveManager.GetJobDescription(job), job.JobID.ToString());
							}
						}
					}
				}

				// Runs even when nothing was sent, so the current job is always cleared unless an
				// exception occurs first.
				ClearCurrentJob();
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(5937, "A problem occurred clearing the current job", ex, 2);
			}
		}

        /// <summary>
        /// Completes the current job, remove the "current job" to point to nothing
        /// Inform the server that we are closing this job
        /// Generate a timesheet close event
        /// </summary>
        public static void ClearCurrentJobComplete(Job job)
        {
            // Closes the given job whether or not it is the current one; the current job pointer
            // is left unchanged here.
            int jobID = job.JobID;
			
            if (jobID > 0)
			{
				//Only send the message for server jobs
                Close packet = new Close(IDManager.GetJobIDForServer(jobID), Connect.Common.GPS.GPSManager.GetCurrentGPSLocation(300, false));
				packet.SendMessage("Removing job id [" + job.JobID.ToString() + "] as current job.", false);
			}

            // The travel reset has to be saved, or it is lost when the job is next loaded from the
            // database.
            job.AddResetTravelEvent();
            job.SaveJobToDatabase();

			//Generate a timesheet close event only if this is NOT a child job (Job with JobID < 0)
			//All child jobs will have a true Job ID with a value of < 0 (e.g. -34)
			if (job.IsChildJob == false)
			{
				//Add data to timesheet system
				TimesheetsManager.AppendNew(new TimesheetEvent(ETimesheetEvent.JobClosed, 
					TConverting.GetCurrentDT(), 
					(job.JobTitle == "") ? Job.GetTSEventsJobType(job.DisplayJobType, job.Template) : job.JobTitle, 
					jobID, 
					job.ForeignRef, 
					job.Description,
                    Job.GetTSEventsJobType(job.DisplayJobType, job.Template)), 5918);
                EventsArchiveManager.AddItem(EventsArchiveEventType.JOB, "Closed", EventsArchiveManager.GetJobDescription(job), job.JobID.ToString());
			}
		}
        
		/// <summary>
		/// Completes the current job, remove the "current job" to point to nothing
		/// Inform the server that we are closing this job
		/// Generate a timesheet close event
		/// </summary>
        public static void ClearCurrentJobComplete()
        {
            //Clear the job break event from the travel events
            ExtraTravelEventsManager.ClearJobBreakIfPresent();


            //Check if there is a job currently active
            int jobID = GetCurrentJobID();

            //Only do this step if there is an actual job present that is not an Unassigned job
            if (jobID != -1 && JobList.UnassignedJobs.Contains(jobID) == false)
			{
				//Append a timesheet job close event to show that this job is has been completed
				try
                {
                    Job job = new Job();
                    job.LoadDataFromDataBase(jobID);

                    // A failure while loading or closing the job is alerted, but the current job
                    // is still cleared below.
                    ClearCurrentJobComplete(job);
                }
				catch (Exception ex)
				{
					AlertHandler.SendAlert(5919, "A problem occurred generating the timesheet data when clearing the current job", ex, 2);
				}
				
			}

			// Runs in every case, so afterwards there is no current job.
			SetJobAsCurrentJob(-1);
		}

        /// <summary>
        /// Clears the current job in the database, without sending off a Close message to the server or the timesheet, etc.
        /// </summary>
        public static void ClearCurrentJob()
        {
            // Same state change as SetJobAsCurrentJob(-1), without the job break cleanup.
            SysDirManager.SaveSysdirValue(SYSDIR_CURRENTJOB_NAME, ((int)SYSDIR_CURRENTJOB_DEFAULT).ToString());
            AppStorage.GetAppStorageInstance().JobCache.CurrentJobID = SYSDIR_CURRENTJOB_DEFAULT;
            AppStorage.GetAppStorageInstance().JobCache.HasCurrentJobBeenLoaded = true;
        }


        /// <summary>
        /// Attempts to grab the current job from the database.  If the job isn't there, -1 is returned.
        /// JobID for the current job
        /// If there is no job, we return -1
        /// Or if there is an issue, we's also return -1.
        /// </summary>
        public static int GetCurrentJobID()
        {
            // Reads the database only on first use and serves later calls from the in-memory
            // cache; any failure returns -1.
            int jobID;

            jobID = SYSDIR_CURRENTJOB_DEFAULT;

            try
            {
				if (AppStorage.GetAppStorageInstance().JobCache.HasCurrentJobBeenLoaded == false)
				{
					string sID = SysDirManager.GetSysDirValue(SYSDIR_CURRENTJOB_NAME, ((int)SYSDIR_CURRENTJOB_DEFAULT).ToString());
					jobID = TConverting.ToInt(sID);

					//Save to the appstorage no matter what we retrieve from the database (Even if it's -1)
					AppStorage.GetAppStorageInstance().JobCache.HasCurrentJobBeenLoaded = true;
					AppStorage.GetAppStorageInstance().JobCache.CurrentJobID = jobID;
				}
				else
					jobID = AppStorage.GetAppStorageInstance().JobCache.CurrentJobID;
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(5625, "A problem occurred getting the current job id", ex, 2);
			}

			return jobID;
        }

		/// <summary>
		/// The user closed down a job through the Job Finished screen.  This means that the last open job, previous to the job finish event, should be deleted (as we no longer treat Finished events as non-final events).
		/// An important thing to note here is that extra travel events also count as finish events, so, in these cases we would simply like to clear the current job as well.
		/// </summary>
		public static void ResetCurrentJobIDIfItMatches(int id)
        {
			try
			{
				// Does nothing unless id is the current job, so closing some other job leaves the
				// current one alone.
				if (GetCurrentJobID() == id)
				{
                    ExtraTravelEventsManager.ClearJobBreakIfPresent();
                    SetJobAsCurrentJob(-1);
				}
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(5626, "A problem occurred calling [ResetCurrentJobIDIfItMatches] with id [" + id.ToString() + "]", ex, 2);
			}
		}

        /// <summary>
        /// Returns true if a current job is present
        /// </summary>
        public static bool IsACurrentJobPresent()
        {
            // Any value other than -1 counts as present, including Unassigned jobs.
            return (GetCurrentJobID() == CurrentJobManager.SYSDIR_CURRENTJOB_DEFAULT) == false;
        }
        #endregion
    }
}
