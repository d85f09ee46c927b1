/*
 * Fetches the list of a job's attachments from the server, downloads any files not already on disk
 * into the attachments folder, and saves newly seen attachment records into the job. Go is the
 * entry point. In normal mode it queries once; in certificate mode it queries every 15 seconds
 * until something arrives or Cancel is set. Results come back through FeedBack, ServerConnected
 * and HasNewDataArrivedFromServer, and the optional callback is told when the work ends. Downloads
 * may switch the user's server port to a file server port for a while, and the original port is
 * restored afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Job;

namespace Aldator.Connect.JobLibrary.JobData
{
  public class GetAttachmentsFromServer
  {
    /// <summary>
    /// Defaults to true; background callers such as the queued downloader turn it off to hide the
    /// progress display.
    /// </summary>
    private bool m_displayProcessing = true;

    /// <summary>
    /// Set when an attachment record is new to the job or a file was actually downloaded; Go clears
    /// it first.
    /// </summary>
    private bool m_hasNewDataArrivedFromServer = false;
    public bool HasNewDataArrivedFromServer { get { return m_hasNewDataArrivedFromServer; } private set { m_hasNewDataArrivedFromServer = value; } }
    
    private Job m_job;
    public Job Job { get { return m_job; } private set { m_job = value; } }
    
    private string m_controlName;
    public string ControlName { get { return m_controlName; } private set { m_controlName = value; } }

    private AdvancedAttachmentOptions m_advancedOptions;
    public AdvancedAttachmentOptions AdvancedOptions { get { return m_advancedOptions; } private set { m_advancedOptions = value; } }

    private string m_feedBack;
    public string FeedBack { get { return m_feedBack; } private set { m_feedBack = value; } }

    /// <summary>
    /// False only when the attachment query got no reply, so callers can tell a server outage from
    /// an empty result.
    /// </summary>
    private bool m_serverConnected;
    public bool ServerConnected { get { return m_serverConnected; } private set { m_serverConnected = value; } }

    private bool m_getCertificates;
    public bool GetCertificates { get { return m_getCertificates; } private set { m_getCertificates = value; } }

    /// <summary>
    /// Read only by the certificate polling loop, so setting it has no effect in normal mode.
    /// </summary>
    private bool m_cancel;
    public bool Cancel { get { return m_cancel; } set { m_cancel = value; } }

    public bool DisplayProcessing { get { return m_displayProcessing; } set { m_displayProcessing = value; } }

    private IAttachmentsFromServerCallBack m_callBack;

    public GetAttachmentsFromServer(Job job, string controlName, IAttachmentsFromServerCallBack activity)
    {
      this.Job = job;
      ControlName = controlName;
      m_callBack = activity;
    }

    public GetAttachmentsFromServer(Job job, string controlName, IAttachmentsFromServerCallBack activity, AdvancedAttachmentOptions advancedOptions)
      : this(job, controlName, activity)
    {
      AdvancedOptions = advancedOptions;
    }

    public GetAttachmentsFromServer(Job job, string controlName, IAttachmentsFromServerCallBack activity, AdvancedAttachmentOptions advancedOptions, bool getCertificates)
      : this(job, controlName, activity, advancedOptions)
    {
      GetCertificates = getCertificates;
    }

    /// <summary>
    /// The finally block closes the progress display and fires the callback even after an
    /// exception, and even when DisplayProcessing is false.
    /// </summary>
    public void Go()
    {
      m_hasNewDataArrivedFromServer = false;
      FeedBack = "";
      try
      {
        if (!m_getCertificates)
        {
          // The one-second pause happens only in normal mode.
          Thread.Sleep(1000);
          if (DisplayProcessing)
          {
            Processing.Setup(3);
            Processing.Update("Getting list of attachments from the server");
          }
        }
        if (m_getCertificates)
        {
          GetCertificatesFromServer();
        }
        else
        {
          GetFilesFromServer(m_job.JobID);
        }
      }
      catch (UnauthorizedAccessException error)
      {
        Log.WriteLog("Unauthorized access exception when downloading attachments");
        Log.WriteErrorLog(error);
        FeedBack = "Unable to save a file. Please contact support.";
      }
      catch (System.Exception error)
      {
        AlertHandler.SendAlert(5884, "A problem occurred getting the attachments from the server", error, 2);
        FeedBack = "A problem occurred downloading the files, please contact support";
      }
      finally
      {
        Processing.Complete();
        if (m_callBack != null)
        {
          m_callBack.AttachmentsFromServerFinished();
        }
      }
    }
    /// <summary>
    /// Each pass queries once, then waits 15 seconds in one-second steps so that Cancel is noticed
    /// quickly. The loop ends once the server returns any attachments. For example, an empty first
    /// reply followed by two files means two queries and about 30 seconds of waiting.
    /// </summary>
    private void GetCertificatesFromServer()
    {
      int noOfAttachmentsSent;
      bool cancel = false;
      do
      {
        noOfAttachmentsSent = GetFilesFromServer(m_job.JobID);
        for (int i = 0; i < 15; i++)
        {
          Thread.Sleep(1000);
          if (m_cancel)
          {
            cancel = true;
            break;
          }
        }
      }
      while (!cancel && noOfAttachmentsSent == 0);
    }
    private int GetFilesFromServer(int jobId)
    {
      ConnectMessage replyMessage = QueryServerForFiles(jobId);
      return ProcessReply(replyMessage);
    }
    /// <summary>
    /// Returns the number of attachments listed even when the result is not OK, and the certificate
    /// loop relies on that count. A null reply sets ServerConnected to false. A failed result
    /// copies the header text into FeedBack only when CHeader.Display is false.
    /// </summary>
    private int ProcessReply(ConnectMessage replyMessage)
    {
      int attachmentCount = 0;
      if (replyMessage != null)
      {
        ServerConnected = true;
        List<Attachment> attachments = Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Job.Attachments.ParseReply(replyMessage.CData.XMLData);
        attachmentCount = attachments.Count;
        if (!replyMessage.ResultOK)
        {
          if (!replyMessage.CHeader.Display)
          {
            FeedBack = replyMessage.CHeader.Result;
          }
        }
        else
        {
          if (attachments.Count == 0)
          {
            FeedBack = "There are no files to retrieve for this job";
          }
          else
          {
            DownloadFilesAndUpdateJob(attachments);
          }
        }
      }
      else
      {
        ServerConnected = false;
        FeedBack = "Could not communicate with the server. Please try again later";
      }
      return attachmentCount;
    }
    /// <summary>
    /// Takes object so that it can serve as a thread start. The argument must be a
    /// List&lt;Attachment&gt;, and the callback fires when the work is done.
    /// </summary>
    public void DownloadFilesAndUpdateJobThreaded(object attachments)
    {
      Thread.Sleep(500);
      Processing.Setup(3);
      Processing.Update("Downloading file(s)");
      List<Attachment> attachmentList = (List<Attachment>)attachments;
      DownloadFilesAndUpdateJob(attachmentList, true);
    }

    /// <summary>
    /// For each attachment, the path is anchored in the attachments folder and files already on
    /// disk are not fetched again. Records whose file name (compared case-insensitively) is not yet
    /// in the job are collected and saved together at the end. Example: three attachments, with one
    /// file already present and one of the other two downloads succeeding, give "1 of 2 files were
    /// downloaded successfully".
    /// </summary>
    public void DownloadFilesAndUpdateJob(List<Attachment> attachments, bool callCallback = false)
    {
      bool wasAttemptedServerPortChanged = false;
      string originalServerPort = "";
      bool originalConnectionState = BaseHttpFuncs_Core.ServerConnected;
      try
      {
        List<Attachment> attachmentsToAddToJob = new List<Attachment>();
        int noOfFilesAttempted = 0, noOfSuccessfulFileDownLoads = 0, noOfFilesForDownload = 0;
        int currentFileIndex = 0;
        foreach (Attachment attachment in attachments)
        {
          currentFileIndex++;
          if (!m_getCertificates)
          {
            Processing.Update("Downloading file " + currentFileIndex.ToString() + " of " + attachments.Count.ToString());
          }
          bool fileDownLoadRequired = true, attachmentDownLoadRequired = true;
          string filePath = attachment.FileName;
          // Names that already contain the folder path are used as they are; the rest get the
          // folder prepended.
          if (!filePath.Contains(Aldator.Connect.Common.TSetupBase.Dirs.AttachmentsFolder_))
          {
            filePath = Aldator.Connect.Common.TSetupBase.Dirs.AttachmentsFolder_ + filePath;
          }
          // Anything that resolves outside the folder, for instance through "..", is skipped and
          // counts neither as a download nor as a new record.
          if (!IsInsideAttachmentsFolder(filePath))
          {
            Log.WriteLog("Skipping attachment with a file name outside the attachments folder: " + attachment.FileName);
            continue;
          }
          if (System.IO.File.Exists(filePath))
          {
            fileDownLoadRequired = false;
          }
          else
          {
            noOfFilesForDownload++;
          }

          attachmentDownLoadRequired = m_job.Attachments.Where(a => a.FileName.ToLower() == attachment.FileName.ToLower()).Count() == 0;
          if (attachmentDownLoadRequired)
          {
            m_hasNewDataArrivedFromServer = true;
          }
          if (fileDownLoadRequired)
          {
            try
            {
              FileServerPortManager.SendViaFileServerPort(ref originalServerPort, ref wasAttemptedServerPortChanged);
              MobileCommunicationStatusData downloadResult;
              bool success = DownloadFile(out downloadResult, attachment.ServerFileId, filePath);
              // Applies only to the first attachment, and only when the file server port has not
              // been recorded as used successfully. In that case the original port and connection
              // state are restored and the download is tried once more.
              if (!success && currentFileIndex == 1 && wasAttemptedServerPortChanged && !FileServerPortManager.GetWasFilePortUsedSuccessfully())
              {
                TSetupBase.User.ServerPort = originalServerPort;
                wasAttemptedServerPortChanged = false;
                BaseHttpFuncs_Core.ServerConnected = originalConnectionState;
                success = DownloadFile(out downloadResult, attachment.ServerFileId, filePath);
              }
              else if (success)
              {
                // This runs only when the download succeeded without the fallback.
                FileServerPortManager.SetFilePortUsedSuccessfully();
              }
              if (success)
              {
                m_hasNewDataArrivedFromServer = true;
                noOfSuccessfulFileDownLoads++;
              }
            }
            finally
            {
              // Restores the port after every file, so each later attachment starts from the
              // user's own settings.
              if (wasAttemptedServerPortChanged)
              {
                TSetupBase.User.ServerPort = originalServerPort;
                BaseHttpFuncs_Core.ServerConnected = originalConnectionState;
              }
            }
          }
          if (attachmentDownLoadRequired)
          {
            attachment.ParentItem = "serverAttachment";
            attachment.ControlName = m_controlName;
            attachmentsToAddToJob.Add(attachment);
          }
        }
        SaveJob(attachmentsToAddToJob);
        if (noOfFilesForDownload == 0)
        {
          FeedBack = "The files for this job have already been downloaded";
        }
        else
        {
          FeedBack = noOfSuccessfulFileDownLoads.ToString() + " of " + noOfFilesForDownload.ToString() + " files were downloaded successfully";
        }
      }
      finally
      {
        // Restores the port again in case an exception escaped the loop while the port was
        // switched.
        if (wasAttemptedServerPortChanged)
        {
          TSetupBase.User.ServerPort = originalServerPort;
          BaseHttpFuncs_Core.ServerConnected = originalConnectionState;
        }
        // Fires only on the threaded path; on the path through Go, Go fires its own callback after
        // this method returns.
        if (m_callBack != null & callCallback)
        {
          m_callBack.AttachmentsFromServerFinished();
        }
      }
    }

    /// <summary>
    /// Resolves both paths to full form and gives the base a trailing separator, so a sibling
    /// folder whose name merely starts with the same text does not match. An empty folder setting
    /// means the current directory. The comparison is ordinal, so it is case-sensitive.
    /// </summary>
    private static bool IsInsideAttachmentsFolder(string filePath)
    {
      string folder = Aldator.Connect.Common.TSetupBase.Dirs.AttachmentsFolder_;
      string baseFull = System.IO.Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
      string separator = System.IO.Path.DirectorySeparatorChar.ToString();
      if (!baseFull.EndsWith(separator))
      {
        baseFull += separator;
      }
      string fullPath = System.IO.Path.GetFullPath(filePath);
      return fullPath.StartsWith(baseFull, StringComparison.Ordinal);
    }

    /// <summary>
    /// Success is judged by whether the file exists afterwards, not by the returned status data.
    /// </summary>
    public static bool DownloadFile(out MobileCommunicationStatusData downloadResult, int serverFileID, string path)
    {
      downloadResult = BaseHttpFuncs.DownloadFile(serverFileID, path, false, false);
      return System.IO.File.Exists(path);
    }

    /// <summary>
    /// Does nothing when no new records were found; otherwise the whole job is rewritten to the
    /// database as XML.
    /// </summary>
    private void SaveJob(List<Attachment> attachmentsToAddToJob)
    {
      if (attachmentsToAddToJob.Count > 0)
      {
        if (!m_getCertificates)
        {
          Processing.Update("Saving " + JobNameManager.SingularName.ToLower());
        }
        m_job.Attachments.AddRange(attachmentsToAddToJob);
        XmlDocument xmlToSave = m_job.WriteToXML();
        JobList.SaveXMLToDatabase(m_job.JobID, xmlToSave);
      }
    }

    private ConnectMessage QueryServerForFiles(int jobId)
    {
      ConnectMessage replyMessage = GetAttachmentMessage(jobId).SendMessage("Getting List of Attachments", true)
                                                               .GetConnectReplyMatchingSentCommandList();
      return replyMessage;
    }
    /// <summary>
    /// Passes the advanced options to the request only when they were supplied.
    /// </summary>
    private Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Job.Attachments GetAttachmentMessage(int jobId)
    {
      if (AdvancedOptions == null)
      {
        return new Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Job.Attachments(jobId.ToString());
      }
      return new Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Job.Attachments(jobId.ToString(), AdvancedOptions);
    }
  }
}
