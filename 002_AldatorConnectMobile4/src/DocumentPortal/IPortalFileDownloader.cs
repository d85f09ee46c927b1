/*
 * Download callbacks: FileDownloaded on success and DownloadFailed on failure; implementers
 * provide both.
 */
using Aldator.Connect.JobLibrary;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;



namespace Aldator.ConnectMobile4.DocumentPortal
{
    public interface IPortalFileDownloader
    {
        void FileDownloaded();
        void DownloadFailed();
    }
}
