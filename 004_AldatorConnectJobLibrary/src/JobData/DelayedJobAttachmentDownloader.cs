/*
 * Keeps a process-wide queue of job IDs whose attachments still need downloading, and works
 * through it once server synchronisation is idle. Callers add IDs through the singleton, then call
 * DownloadAttachments. Each queued job is loaded from the local database and handed to
 * GetAttachmentsFromServer with no progress display. An ID leaves the queue only when the server
 * answered for it. A run that loses contact sleeps two minutes and then starts a fresh run on a
 * new thread.
 */
using System.Collections.Generic;
using System.Threading;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;

namespace Aldator.Connect.JobLibrary.JobData
{
  public class DelayedJobAttachmentDownloader
  {
    /// <summary>
    /// Marked volatile so the double-checked lock in Instance never sees a partly published object.
    /// </summary>
    private static volatile DelayedJobAttachmentDownloader instance;
    /// <summary>
    /// Guards both the creation of the singleton and every access to the ID list.
    /// </summary>
    private static object syncRoot = new object();
    private List<int> m_jobIDsToDownload;
    /// <summary>
    /// Stops a second run from starting while another run is working through the list.
    /// </summary>
    private bool m_downloadInProgress;

    private DelayedJobAttachmentDownloader() 
    {
      m_jobIDsToDownload = new List<int>();
    }
    public static DelayedJobAttachmentDownloader Instance 
    {
      get 
      {
        if (instance == null) 
        {
          lock (syncRoot) 
          {
            if (instance == null) 
            {
              instance = new DelayedJobAttachmentDownloader();
            }
          }
        }
        return instance;
      }
    }

    public void AddJobIDsToList(IEnumerable<int> jobIDs)
    {
      foreach (int jobID in jobIDs)
      {
        AddJobIDToList(jobID);
      }
    }

    public void AddJobIDToList(int jobID)
    {
      lock (syncRoot)
      {
        // Duplicates are ignored, so queuing the same job twice downloads it once.
        if (!m_jobIDsToDownload.Contains(jobID))
        {
          m_jobIDsToDownload.Add(jobID);
        }
      }
    }

    public void DownloadAttachments()
    {
      try
      {
        if (m_downloadInProgress)
        {
          return;
        }
        m_downloadInProgress = true;
        bool downloadsCompleted = true;
        try
        {
          bool serverAvailability = WaitForServerSyncToFinish();
          if (!serverAvailability)
          {
            Log.WriteLog("Aborting DownloadAttachments as the synchronisation took too long to finish");
          }
          lock (syncRoot)
          {
            int jobID;
            // Walks backwards so that RemoveAt(i) does not shift the indexes still to be visited.
            for (int i = (m_jobIDsToDownload.Count - 1); i >= 0; i--)
            {
              jobID = m_jobIDsToDownload[i];
              Job currentJob = new Job();
              currentJob.LoadDataFromDataBase(jobID);
              GetAttachmentsFromServer getAttachmentsFromServerFunctionality = new GetAttachmentsFromServer(currentJob, "base", null);
              getAttachmentsFromServerFunctionality.DisplayProcessing = false;
              getAttachmentsFromServerFunctionality.Go();
              if (getAttachmentsFromServerFunctionality.ServerConnected)
              {
                m_jobIDsToDownload.RemoveAt(i);
              }
              else
              {
                downloadsCompleted = false;
                // Stops at the first job with no server reply; that job and every lower-index job
                // stay queued for the retry.
                break;
              }
            }
          }
        }
        finally 
        {
          m_downloadInProgress = false;
        }
        if (!downloadsCompleted)
        {
          // Sleeps 120000 ms (two minutes) on the current thread after the in-progress flag is
          // cleared, then retries on a new thread.
          Thread.Sleep(120000);
          new Thread(DownloadAttachments).Start();
        }
      }
      catch (System.Exception error)
      {
        AlertHandler.SendAlert(6355, "A problem occurred running DownloadAttachments", error, 2);
      }
    }

    /// <summary>
    /// Polls every 15 seconds while a server synchronisation runs. The counter passes 40 after the
    /// 41st sleep, so the method gives up and returns false after about 615 seconds.
    /// </summary>
    private bool WaitForServerSyncToFinish()
    {
      bool foundServer = true;
      int counter = 0;
      while (BaseHttpFuncs.ServerSynchroniseInProgress)
      {
        Thread.Sleep(15000);
        counter++;
        if (counter > 40)
        {
          foundServer = false;
          break;
        }
      }
      return foundServer;
    }
  }
}
