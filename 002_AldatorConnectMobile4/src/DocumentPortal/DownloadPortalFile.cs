/*
 * Downloads one portal file on a worker thread and reports the outcome to an IPortalFileDownloader
 * on the given Activity's UI thread. DownloadFileThreaded is the thread's entry point: it waits
 * half a second, drives the Processing progress display, calls PortalComms.DownloadFile, and then
 * invokes FileDownloaded or DownloadFailed.
 */
using System;
using Aldator.Common;
using Aldator.Connect.Common.DocumentPortal;
using Android.App;
using System.Threading;

namespace Aldator.ConnectMobile4.DocumentPortal
{
    public class DownloadPortalFile
    {
        Activity m_activity;
        IPortalFileDownloader m_caller;
        PortalFile m_fileToDownload;
        
        public DownloadPortalFile(IPortalFileDownloader caller, Activity activity, PortalFile fileToDownload)
        {
            m_caller = caller;
            m_activity = activity;
            m_fileToDownload = fileToDownload;
        }

        public void DownloadFileThreaded()
        {
            try
            {
                Thread.Sleep(500);

                Processing.Setup(3);
                Processing.Update("Downloading file");

                if(PortalComms.DownloadFile(m_fileToDownload))
                {
                    // Both callbacks go through RunOnUiThread because this method runs on a
                    // background thread and the caller updates its views.
                    m_activity.RunOnUiThread(() => m_caller.FileDownloaded());
                }
                else
                    m_activity.RunOnUiThread(() => m_caller.DownloadFailed());

            }
            catch(Exception ex)
            {
                // An exception here reports the download as failed, so the caller releases its
                // orientation lock and pending file.
                Aldator.Connect.Common.AlertHandler.SendAlert(6711, "A problem occurred in DownloadFileThreaded", ex);
                m_activity.RunOnUiThread(() => m_caller.DownloadFailed());
            }
            finally
            {
                // Runs after success, failure and exception alike, so the progress display set up
                // above is closed in every case.
                Processing.Complete();
            }
        }
    }
}
