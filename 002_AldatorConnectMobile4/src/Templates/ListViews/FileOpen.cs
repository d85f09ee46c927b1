/*
 * Opens a file in whichever installed app can view it. It builds a Uri for the file, picks a MIME
 * type by searching the path text for known extensions, and starts an ACTION_VIEW activity.
 * Failures are reported through AlertHandler alerts and not thrown to the caller.
 */
using Android.OS;
using Android.Net;
using Android.Content;
using System;

using JFile = Java.IO.File;
using Uri = Android.Net.Uri;
using Aldator.Connect.Common;
using Android.Support.V4.Content;

namespace Aldator.ConnectMobile4.Templates.ListViews
{
    public static class FileOpen
    {
        public static void openFile(Context context, JFile url)
        {
            Uri uri = null;
            // On API 21 and above, the Uri comes from FileProvider with the authority "<package
            // name>.provider". On older versions, a plain file Uri is used.
            if ((int)Build.VERSION.SdkInt >= 21 || url == null)
            {
                try
                {
                    string packageName = context.PackageName + ".provider";
                    string urlString = url.AbsolutePath;
                    string stringFilesDir = context.GetExternalFilesDir(null).AbsolutePath;
                    // If building the content Uri throws, alert 6369 is raised and uri stays null.
                    // The intent is still built and started with that null Uri.
                    uri = FileProvider.GetUriForFile(context, packageName, url);
                }
                catch (Exception ex)
                {
                    AlertHandler.SendAlert(6369, "A problem occurred loading the supported extensions.", ex, AlertLevel.Error);
                }
            }
            else
            {
                uri = Uri.FromFile(url);
            }

            Intent newIntent = new Intent(Intent.ActionView);
            // The full path is lowercased and searched for extension substrings, and the checks
            // run in order with the first hit winning. For example, "/a/notes.txt.pdf" contains
            // both ".txt" and ".pdf" but gets application/pdf, because ".pdf" is checked earlier.
            // ".docx" is already caught by ".doc".
            string filePath = url.ToString().ToLower();

            if (filePath.Contains(".doc") || filePath.Contains(".docx"))
            {
                // Word document
                newIntent.SetDataAndType(uri, "application/msword");
            }
            else if (filePath.Contains(".pdf"))
            {
                // PDF file
                newIntent.SetDataAndType(uri, "application/pdf");
            }
            else if (filePath.Contains(".ppt") || filePath.Contains(".pptx"))
            {
                // Powerpoint file
                newIntent.SetDataAndType(uri, "application/vnd.ms-powerpoint");
            }
            else if (filePath.Contains(".xls") || filePath.Contains(".xlsx"))
            {
                // Excel file
                newIntent.SetDataAndType(uri, "application/vnd.ms-excel");
            }
            else if (filePath.Contains(".zip") || filePath.Contains(".rar"))
            {
                // ZIP or RAR archive
                newIntent.SetDataAndType(uri, filePath.Contains(".zip") ? "application/zip" : "application/x-rar-compressed");
            }
            else if (filePath.Contains(".rtf"))
            {
                // RTF file
                newIntent.SetDataAndType(uri, "application/rtf");
            }
            else if (filePath.Contains(".wav") || filePath.Contains(".mp3"))
            {
                // WAV audio file
                newIntent.SetDataAndType(uri, "audio/x-wav");
            }
            else if (filePath.Contains(".gif"))
            {
                // GIF file
                newIntent.SetDataAndType(uri, "image/gif");
            }
            else if (filePath.Contains(".jpg") || filePath.Contains(".jpeg") || filePath.Contains(".png"))
            {
                // JPG or PNG file
                newIntent.SetDataAndType(uri, "image/jpeg");
            }
            else if (filePath.Contains(".txt"))
            {
                // Text file
                newIntent.SetDataAndType(uri, "text/plain");
            }
            else if (filePath.Contains(".3gp") || filePath.Contains(".mpg") ||
                     filePath.Contains(".mpeg") || filePath.Contains(".mpe") ||
                     filePath.Contains(".mp4") || filePath.Contains(".avi"))
            {
                // Video files
                newIntent.SetDataAndType(uri, "video/*");
            }
            else
            {
                // Unknown extension: Android will show all applications installed on the device
                // so you can choose which application to use
                newIntent.SetDataAndType(uri, "*/*");
            }

            newIntent.AddFlags(ActivityFlags.NewTask);
            // The read and write grants let the chosen viewer app open the content Uri produced by
            // FileProvider.
            newIntent.SetFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
            try
            {
                // ActivityNotFoundException, raised when no installed app handles the chosen type,
                // is turned into alert 6369. Any other exception from StartActivity reaches the
                // caller.
                context.StartActivity(newIntent);
            }
            catch (ActivityNotFoundException ex)
            {
                AlertHandler.SendAlert(6369, "No installed app can open this file.", ex, AlertLevel.Error);
            }
        }
    }
}
