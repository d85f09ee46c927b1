/*
 * Static helpers for the local copies of portal files, which are kept in the directory that
 * PortalComms.GetPortalFilesDirectory returns. OpenFile hands a file to FileOpen. DeleteFile
 * removes one local copy and clears its Downloaded flag in the database. DeleteAllFiles resets
 * every flag and then empties the directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Widget;
using Aldator.Connect.Common.DocumentPortal;
using Aldator.ConnectMobile4.Templates.ListViews;
using Android.Views;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Content;
using Aldator.Common;
using Aldator.ConnectMobile4.Support;
using Java.IO;
using System.IO;
using Aldator.Connect.Common;
using Android.Preferences;

namespace Aldator.ConnectMobile4.DocumentPortal
{
    public class Shared
    {
        public static void OpenFile(PortalFile file, Context context)
        {
            // The path is the directory and the local file name joined by plain string
            // concatenation, with no separator added. A failure here or in FileOpen is reported
            // with the portal file name.
            try
            {
                //Open the image in Android
                Java.IO.File ifile = new Java.IO.File(PortalComms.GetPortalFilesDirectory() + file.GetLocalFilename());
                FileOpen.openFile(context, ifile);
            }
            catch(Exception ex)
            {
                AlertHandler.SendAlert(6707, "A problem occurred opening the file [" + file.FileName + "]", ex);
            }
        }

        public static void DeleteFile(PortalFile file)
        {
            try
            {
                string fileNameFullPath = PortalComms.GetPortalFilesDirectory() + file.GetLocalFilename();
                // A missing local copy is not an error: the flag below is still cleared and saved.
                if (System.IO.File.Exists(fileNameFullPath))
                    System.IO.File.Delete(fileNameFullPath);

                file.Downloaded = false;
                PortalFile.SaveFileToDB(file, false);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6718, "A problem occurred deleting the file [" + file.FileName + "]", ex);
            }
        }

        public static void DeleteAllFiles()
        {
            // The database flags are reset before any deletion, so a file that fails to delete no
            // longer counts as downloaded.
            PortalFile.ResetAllDownloadedFiles();

            List<string> files = Directory.GetFiles(PortalComms.GetPortalFilesDirectory()).ToList();
            // Each deletion has its own try, so one failure is logged and the rest still go ahead;
            // an error while listing the directory is not caught here and reaches the caller.
            foreach(string file in files)
            {
                try
                {
                    System.IO.File.Delete(file);
                }
                catch(Exception ex)
                {
                    Log.WriteErrorLog(ex);
                }
            }
        }
        
    }
}
