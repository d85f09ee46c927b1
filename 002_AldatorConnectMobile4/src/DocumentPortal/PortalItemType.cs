/*
 * Classifies a document portal entry as Directory, DownloadedFile or File, keeping downloaded
 * files apart from other files.
 */
using System.IO;
using Android.App;
using Android.Widget;

using Aldator.Connect.JobLibrary;
using Aldator.ConnectMobile4.Templates.ListViews;
using Android.Content;

namespace Aldator.ConnectMobile4.DocumentPortal
{
    public enum PortalItemType
    {
        Directory,
        DownloadedFile,
        File
    }
}
