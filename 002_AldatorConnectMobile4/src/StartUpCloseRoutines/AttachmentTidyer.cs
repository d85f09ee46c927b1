using System;
using System.IO;
using System.Threading;
using Android.App;
using Android.Widget;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;

namespace Aldator.ConnectMobile4.StartUpCloseRoutines
{
    /// <summary>
    /// The "old attachments" reset: deletes the files in the attachments folder that no row of the
    /// attachments table refers to any more, on a worker thread, and tells the user how many went.
    /// </summary>
    public static class AttachmentTidyer
    {
        public static void CheckAttachmentsAsync(Activity activity)
        {
            Thread thread = new Thread(() => CheckAttachments(activity));
            thread.Start();
        }

        private static void CheckAttachments(Activity activity)
        {
            try
            {
                Log.WriteLog("Checking for attachments no job refers to", ELogType.INFO);

                int removed = 0;
                string folder = TSetupBase.Dirs.AttachmentsFolder;
                if (Directory.Exists(folder))
                {
                    foreach (string path in Directory.GetFiles(folder))
                    {
                        // The table keeps the bare file name, without the folder.
                        if (AttachmentsDBManager.GetAttachment(Path.GetFileName(path)) == null)
                        {
                            Log.WriteLog("Removing attachment [" + path + "] as no job refers to it", ELogType.INFO);
                            File.Delete(path);
                            removed++;
                        }
                    }
                }

                string message = (removed == 1) ? "1 old attachment was removed" : removed.ToString() + " old attachments were removed";
                ActivitySupport.RunOnActivityThread(activity, () => Toast.MakeText(activity, message, ToastLength.Long).Show());
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6090, "A problem occurred removing the old attachments", ex);
            }
        }
    }
}
