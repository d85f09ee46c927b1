/*
 * Keeps a record of job status messages that have not yet been sent, and replays them later. Each
 * record is a row in the SQLite sysdir table. The row name is SYS_DIR_KEY_PREFIX plus the job ID
 * and message type, and the value is the time the message was recorded. AddMessage and
 * RemoveMessage create and delete these rows. ResendPendingMessages starts a background thread
 * that loads every row and discards rows whose job is no longer stored. Each remaining row is
 * dispatched to a type-specific resend step. PendingJobMessage turns a row back into a job ID,
 * type and time. Errors are reported through AlertHandler and not rethrown.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.Common.GPS;
using Aldator.Connect.Common.ServerCommunication;

#endregion

namespace Aldator.Connect.JobLibrary.JobData {
  public static class JobMessageManager {
    /// <summary>
    /// PendingJobMessage strips this prefix by its length, and GetAllMessages matches it with LIKE,
    /// so rows written under a different prefix are no longer found.
    /// </summary>
    internal const string SYS_DIR_KEY_PREFIX = "job.message.inprogress.";

    public static void AddMessage(int jobID, JobMessageType jobMessageType, DateTime dt) {
      // The call does nothing when the sysdir table is absent, such as before the system database
      // exists.
      if (!DatabaseSQLite.CheckTableExists(TSetupBase.Database.SystemDatabase.ConnectionString, "sysdir")) {
        return;
      }
      try {
        string messageKey = GetKey(jobID, jobMessageType);
        // An existing row is left untouched, so a repeated Add keeps the earliest recorded time.
        if (!SysDirManager.DoesNameExist(messageKey)) {
          // The PendingJobMessage constructor later converts this text back through
          // TConverting.ToDateTime.
          SysDirManager.InsertSysDirValue(messageKey, dt.ToString("yyyy-MM-dd HH:mm:ss"));
        }
      }
      catch (Exception ex) {
        AlertHandler.SendAlert(
            6064,
            "A problem occurred adding a pending job message for jobID [" + jobID.ToString() + "] and messageType [" +
                jobMessageType.ToString() + "]",
            ex);
      }
    }

    public static void RemoveMessage(int jobID, JobMessageType jobMessageType) {
      if (!DatabaseSQLite.CheckTableExists(TSetupBase.Database.SystemDatabase.ConnectionString, "sysdir")) {
        return;
      }
      try {
        string messageKey = GetKey(jobID, jobMessageType);
        if (SysDirManager.DoesNameExist(messageKey)) {
          SysDirManager.DeleteSysDirName(messageKey);
        }
      }
      catch (Exception ex) {
        AlertHandler.SendAlert(
            6065,
            "A problem occurred removing the pending job message for jobID [" + jobID.ToString() + "] and messageType [" +
                jobMessageType.ToString() + "]",
            ex);
      }
    }

    public static List<PendingJobMessage> GetAllMessages(int jobID) {
      // Loads the pending rows for all jobs, then filters them in memory. It returns an empty list
      // if the load failed.
      return GetAllMessages().Where(m => m.JobID == jobID).ToList();
    }

    public static PendingJobMessage GetMessage(int jobID, JobMessageType messageType) {
      PendingJobMessage retVal = null;
      if (!DatabaseSQLite.CheckTableExists(TSetupBase.Database.SystemDatabase.ConnectionString, "sysdir")) {
        return retVal;
      }
      try {
        // The name is built only from an int and an enum name and is matched exactly. Only the
        // first returned row is used.
        string msg = "SELECT name, value FROM sysdir WHERE name = '" + GetKey(jobID, messageType) + "'";
        DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, msg);
        if (dt.Rows.Count > 0) {
          retVal = new PendingJobMessage(dt.Rows[0]);
        }
      }
      catch (Exception ex) {
        AlertHandler.SendAlert(
            6063,
            "An error occurred loading a pending job message for jobID [" + jobID.ToString() + "] and messageType [" +
                messageType.ToString() + "]",
            ex);
      }
      return retVal;
    }

    public static List<PendingJobMessage> GetAllMessages() {
      var retVal = new List<PendingJobMessage>();
      try {
        // Unlike the other queries here, this one does not check that sysdir exists first. A
        // failure is caught below, and whatever rows were already parsed are still returned.
        string msg = "SELECT name, value FROM sysdir WHERE name LIKE '" + SYS_DIR_KEY_PREFIX + "%'";
        DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, msg);
        foreach (DataRow row in dt.Rows) {
          retVal.Add(new PendingJobMessage(row));
        }
      }
      catch (Exception ex) {
        AlertHandler.SendAlert(6062, "An error occurred loading the pending job messages", ex);
      }
      return retVal;
    }

    private static string GetKey(int jobID, JobMessageType jobMessageType) {
      // For example, job 42 with type Done gives "job.message.inprogress.42.Done".
      return SYS_DIR_KEY_PREFIX + jobID.ToString() + "." + jobMessageType.ToString();
    }

    public static void ResendPendingMessages() {
      // Returns at once. The replay runs on a new thread that is started and not joined.
      var doIt = new ThreadStart(ResendPendingMessagesThreaded);
      var t = new Thread(doIt);
      t.Start();
    }

    public static void ResendPendingMessagesThreaded() {
      try {
        // The try is outside the loop, so an exception on one message stops the rest for this run.
        foreach (PendingJobMessage message in GetAllMessages()) {
          ResendPendingMessage(message);
        }
      }
      catch (Exception ex) {
        AlertHandler.SendAlert(6068, "A problem occurred running the resend pending messages thread", ex);
      }
    }

    private static void ResendPendingMessage(PendingJobMessage pendingMessage) {
      Log.WriteLog(
          "Resending pending job message with jobID [" + pendingMessage.JobID + "] and message type [" +
              pendingMessage.MessageType + "]",
          ELogType.Verbose);

      // A pending row for a job that is no longer stored is deleted rather than resent.
      if (!JobList.IsJobInDatabase(pendingMessage.JobID)) {
        Log.WriteLog(
            "Deleting pending job message as job is not in db. Details: jobID [" + pendingMessage.JobID +
                "] and message type [" + pendingMessage.MessageType + "]",
            ELogType.Verbose);
        RemoveMessage(pendingMessage.JobID, pendingMessage.MessageType);
        return;
      }
      Job job = JobList.GetJobFromDatabase(pendingMessage.JobID);
      // Only the Opened branch calls RemoveMessage in this class. The other branches pass the
      // stored time to Job methods.
      switch (pendingMessage.MessageType) {
      case JobMessageType.Done:
        ResendJobDoneMessage(job, pendingMessage.DT);
        break;
      case JobMessageType.Arrived:
        ResendArrivedTravellingMessage(job, pendingMessage.DT);
        break;
      case JobMessageType.StartedTravelling:
        ResendStartTravellingMessage(job, pendingMessage.DT);
        break;
      case JobMessageType.Opened:
        ResendJobOpenedMessage(job, pendingMessage.DT);
        break;
      // Unknown types, such as a name that failed to parse, raise an alert and leave the row in
      // place, so the next resend meets it again.
      default:
        AlertHandler.SendAlert(
            6067, "Invalid pending message enum of [" + pendingMessage.MessageType.ToString() + "]");
        break;
      }
    }

    private static void ResendJobOpenedMessage(Job job, DateTime dateTime) {
      // The message is stamped with TConverting.GetCurrentDT and a GPS fix from GPSManager. The
      // row is deleted once the send call returns.
      BaseHttpFuncs.SendConnectDocument(
          TravelEvent.JobOpened.CreateMessage(
              TConverting.GetCurrentDT(), job.JobID, GPSManager.GetCurrentGPSLocation(300, false)),
          "Job " + job.JobID + " loaded");

      RemoveMessage(job.JobID, JobMessageType.Opened);
    }

    private static void ResendStartTravellingMessage(Job job, DateTime dateTime) {
      // Replays the event with the stored time, then persists the job.
      job.SetStartTravelling(dateTime, "", -1, false, null);
      job.SaveJobToDatabase();
    }

    private static void ResendArrivedTravellingMessage(Job job, DateTime dateTime) {
      job.SetArrived(dateTime, "", -1, false, null);
      job.SaveJobToDatabase();
    }

    private static void ResendJobDoneMessage(Job job, DateTime doneDT) {
      // Passes on the recorded completion time. No save is made here.
      job.SetJobDone(doneDT);
    }
  }

  public class PendingJobMessage {
    public PendingJobMessage(DataRow row) {
      string dt = row["value"].ToString();
      DT = TConverting.ToDateTime(dt);
      // For example, "job.message.inprogress.42.Done" loses the prefix to give "42.Done", which
      // splits into "42" and "Done". The enum parse is given NotSet as its default and 6061 as its
      // alert code.
      var splitName = row["name"].ToString().Substring(JobMessageManager.SYS_DIR_KEY_PREFIX.Length).Split('.');
      JobID = TConverting.ToInt(splitName[0]);
      MessageType = (JobMessageType) TConverting.EnumParse(
          splitName[1], JobMessageType.NotSet, 6061);
    }

    public int JobID { get; private set; }
    public JobMessageType MessageType { get; private set; }
    public DateTime DT { get; private set; }
  }
}
