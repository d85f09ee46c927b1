/*
 * Processes a server job-reset reply. It collects every job element from that reply and from any
 * further blocks the server flags as "more", saves them, and runs the follow-up work for the new
 * jobs. A lazily created singleton, guarded by a lock and a volatile field, provides the instance;
 * Reset clears it so the next Instance call builds a fresh one. ProcessMessage calls
 * GetAllJobNodes and then ProcessNodes. If a block could not be fetched or anything threw, a
 * job-list verification request is sent from the finally block. ProcessNodes may send the same
 * request when the ConfirmJobsAfterReceive setting is on.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.JobLibrary.Notes;
using Aldator.Connect.JobLibrary.ServerCommunication;
using Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Admin;
using Aldator.Connect.JobLibrary.Stock.StockNotUsed;

#endregion

namespace Aldator.Connect.JobLibrary.JobData {
  public class JobResetProcessor {
    private static object m_syncRoot = new object();

    /// <summary>
    /// The field is volatile so that a thread seeing a non-null value outside the lock sees a fully
    /// constructed object.
    /// </summary>
    private static volatile JobResetProcessor m_instance;

    private JobResetProcessor() { }

    public static JobResetProcessor Instance {
      get {
        // Checking before and inside the lock means the lock is taken only until the first
        // instance exists, and two racing threads cannot both create one.
        if (m_instance == null) {
          lock (m_syncRoot) {
            if (m_instance == null)
              m_instance = new JobResetProcessor();
          }
        }

        return m_instance;
      }
    }

    /// <summary>
    /// Reads the field without locking, so the answer can change straight after it returns.
    /// </summary>
    public static bool IsNull() {
      return m_instance == null;
    }

    public static void Reset() {
      lock (m_syncRoot) {
        m_instance = null;
      }
    }

    public void ProcessMessage(ConnectMessage cmResponse) {
      bool allJobsDownloadedOK = true;
      try {
        // Runs before any job nodes are fetched.
        TSharedPrefSetupBase.Server.Jobs.ResetAll();
        // The out flag turns false when a later block is missing, but the nodes already collected
        // are still saved by ProcessNodes.
        List<XmlNode> allJobNodes = GetAllJobNodes(cmResponse, out allJobsDownloadedOK);
        ProcessNodes(allJobNodes);
      }
      catch (Exception ex) {
        allJobsDownloadedOK = false;
        AlertHandler.SendAlert(6474, "A problem occurred in the Job Reset Processor.", ex);
        Log.WriteErrorLog(ex);
        Log.WriteLog("A problem occurred processing a job reset message", ELogType.Debug);
      }
      finally {
        // Runs after success or failure, asking the server to verify the job list whenever the
        // download was incomplete or an exception occurred.
        if (!allJobsDownloadedOK) {
          SendJobListVerificationMessage();
        }
      }
    }

    private void ProcessNodes(List<XmlNode> jobNodes) {
      DateTime processNodeStartDT = DateTime.Now;
      Processing.Update("Saving " + JobNameManager.PluralName.ToLower());
      // The returned dictionary is keyed by job ID, and each following step works from it.
      // Metadata and template resets happen before the forced list refresh and before
      // AllDownloaded is set.
      Dictionary<int, JobDetails> jobsAddedToDB = JobList.InsertJobsIntoDatabase(jobNodes);

      SetJobMetaData(jobsAddedToDB);
      ResetTemplateFields(jobsAddedToDB);

      JobList.DoUpdateJobDetailsListForced();
      TSharedPrefSetupBase.Server.Jobs.AllDownloaded = true;

      Log.WriteLog("Downloading jobs finished", ELogType.Forced);

      // The setting defaults to true when not configured.
      if (Settings.GetSettings("ProcessNodes").GetSettingValueBoolean("ConfirmJobsAfterReceive", true)) {
        SendJobListVerificationMessage();
      }
      PartNotUsedList.UpdateJobIDForNewProjects(jobsAddedToDB.Values.ToList());
      RemoveTemporaryDiaryNotes(jobsAddedToDB);
      JobListEventHandlers.DoRefreshJobList();
      DoDisplayNewJobNotification(jobsAddedToDB.Values);
      Log.WriteLog("Jobs downloaded from server: " + jobsAddedToDB.Count, ELogType.Verbose);
      double totalSeconds = (DateTime.Now - processNodeStartDT).TotalSeconds;
      Log.WriteLog(
          "Saving new jobs took " + totalSeconds.ToString("0.0") + " seconds", ELogType.Performance);
    }

    /// <summary>
    /// For each period of each new job, finds diary notes at the period's scheduled time whose text
    /// contains "Pending " plus the job type, and deletes them. For a job type "Repair", a note
    /// containing "Pending Repair" at that time is removed.
    /// </summary>
    private void RemoveTemporaryDiaryNotes(Dictionary<int, JobDetails> jobsAddedToDB) {
      try {
        List<JobDetails> jobDetailsList = jobsAddedToDB.Values.ToList();
        List<DiaryNote> notes;
        var notesToDelete = new List<DiaryNote>();
        foreach (JobDetails details in jobDetailsList) {
          if (details.JobPeriods == null) {
            continue;
          }
          foreach (JobDetailPeriod period in details.JobPeriods) {
            notes = DiaryNotesManager.GetDiaryNotesAtGivenTime(period.ScheduledDT);
            if (notes.Count <= 0) {
              continue;
            }
            string noteText = "Pending " + details.JobType;
            notes = notes.Where(n => n.Note.Contains(noteText)).ToList();
            foreach (DiaryNote note in notes) {
              // Periods sharing a scheduled time would find the same note twice, so duplicates are
              // skipped before deletion.
              if (!notesToDelete.Contains(note)) {
                notesToDelete.Add(note);
              }
            }
          }
        }
        if (notesToDelete.Count > 0) {
          foreach (DiaryNote note in notesToDelete) {
            note.DeleteFromDatabase();
          }
          // The notes are reopened once, and only when something was deleted.
          DiaryNotesManager.OpenDiaryNotes();
        }
      }
      catch (Exception ex) {
        AlertHandler.SendAlert(
            6750, "A problem occurred in JobResetProcessor.RemoveTemporaryDiaryNotes", ex);
      }
    }

    private void SetJobMetaData(Dictionary<int, JobDetails> jobsAddedToDB) {
      foreach (int jobID in jobsAddedToDB.Keys) {
        // A job that has just been downloaded is taken out of the unassigned list.
        if (JobList.UnassignedJobs.Contains(jobID)) {
          JobList.UnassignedJobs.Remove(jobID);
        }
        if (NotesManager.DoesServerSupportNewNotes()) {
          NotesManager.MoveNotesFromJobXML(jobID);
        }
      }
    }

    private static void ResetTemplateFields(Dictionary<int, JobDetails> jobsAddedToDB) {
      var list = new List<ClearDefaultTemplateFieldsInput>();
      foreach (KeyValuePair<int, JobDetails> job in jobsAddedToDB) {
        list.Add(new ClearDefaultTemplateFieldsInput { JobID = job.Key, Template = job.Value.JobType });
      }
      // All new jobs are sent in a single batch call.
      ClearDefaultTemplateFields.ResetTemplateFieldsForJobs(list);
    }

    public static void SendJobListVerificationMessage() {
      try {
        // The full name selects the server request type, not the JobList class used for database
        // work elsewhere in this file.
        var cmJobList = new ServerCommunication.ServerCommunicationRequests.Admin.JobList();
        cmJobList.SendMessage("Confirming jobs", false);
      }
      catch (Exception ex) {
        // Errors are alerted and not rethrown, so the finally block in ProcessMessage cannot throw
        // from here.
        AlertHandler.SendAlert(
            4877, "Error sending job list verification message after receiving jobs", ex,
            AlertLevel.Error);
      }
    }

    public static void DoDisplayNewJobNotification(IEnumerable<JobDetails> jobDetails) {
      NotificationReceiver.DoProcessNotification(NotificationType.NewJob, new NewJobArrivedData(jobDetails));
    }

    private List<XmlNode> GetAllJobNodes(ConnectMessage cmResponse, out bool allJobsDownloadedOK) {
      List<XmlNode> jobNodes = GetJobNodes(cmResponse);
      allJobsDownloadedOK = true;

      JobList.UpdateJobList = true;

      var blockNumber = 1;
      // Further blocks are requested only when the first reply says "more" and carried at least
      // one job.
      if (cmResponse.CHeader.Result == "more" && jobNodes.Count > 0) {
        List<XmlNode> newJobNodes;
        ServerResponseData responseData;
        ConnectMessage cmResponseNext;
        // The loop continues while each reply says "more" and carries jobs. An empty block ends it
        // even when flagged "more".
        do {
          // The first reply counts as block 1, so the first extra request is block 2.
          ++blockNumber;
          // Stops fetching once the application is closing and marks the download incomplete.
          if (TSetupBase.ApplicationStatus.ClosingInProgress) {
            allJobsDownloadedOK = false;
            break;
          }
          string msg = "Getting " + TextFuncs.AddOrdinal(blockNumber) + " block of " +
              JobNameManager.PluralName.ToLower();
          Processing.Update(msg, ELogType.Forced);
          Log.WriteLog(msg, ELogType.Forced);
          // The same JOB REQUEST with empty arguments is sent for every block.
          responseData = BaseHttpFuncs.SendConnectDocumentNow("JOB", "REQUEST", "", "", "", "");
          // A block with no reply, or no reply matching the sent command, ends the loop and marks
          // the download incomplete.
          if (!responseData.DidServerReturnAnything()) {
            allJobsDownloadedOK = false;
            break;
          }
          cmResponseNext = responseData.GetConnectReplyMatchingSentCommandList();
          if (cmResponseNext == null) {
            allJobsDownloadedOK = false;
            break;
          }
          newJobNodes = GetJobNodes(cmResponseNext);
          jobNodes.AddRange(newJobNodes);
        } while (cmResponseNext.CHeader.Result == "more" && newJobNodes.Count > 0);
      }
      return jobNodes;
    }

    /// <summary>
    /// Serialises the message to XML and looks for the job list under message/data/jobs, falling
    /// back to message/data/data/jobs. It keeps only the child elements named "job", and returns an
    /// empty list when neither path exists.
    /// </summary>
    private List<XmlNode> GetJobNodes(ConnectMessage cmResponse) {
      var retVal = new List<XmlNode>();
      var doc = new XmlDocument();
      doc.AppendChild(cmResponse.SaveToXML(doc));
      XmlNode jobNodes = doc.SelectSingleNode("message/data/jobs");
      if (jobNodes == null) {
        jobNodes = doc.SelectSingleNode("message/data/data/jobs");
      }
      if (jobNodes != null) {
        foreach (XmlNode jobNode in jobNodes.ChildNodes) {
          if (jobNode.Name == "job") {
            retVal.Add(jobNode);
          }
        }
      }
      return retVal;
    }
  }
}
