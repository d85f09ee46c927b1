/*
 * Manages a Scandit licence key kept as a text file in the files folder. IsLicensed, GetLicence
 * and RemoveLicence build the same path: KEY with its dots removed, plus ".txt", which gives
 * "scanditapikey.txt".
 */
using System;
using System.IO;
using Aldator.Connect.Common;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Admin;

/////////////////////////////////////
/// Connect Scandit License Manager
/////////////////////////////////////
namespace Aldator.Connect.JobLibrary.Scandit
{
    public static class ConnectScandit
    {
        public const string KEY = "scandit.apikey";
        public const string FILE_TYPE = "txt";

        /// <summary>
        /// The result only shows whether the FileCustom request was sent successfully, not whether
        /// a licence file now exists.
        /// </summary>
        public static bool ApplyForLicense()
        {
            FileCustom request = new FileCustom(KEY);

            return request.SendMessage("Getting new Scandit Licence", true).WasMessageSentSuccessfully();
        }

        public static bool IsLicensed()
        {
            
            return File.Exists((TSetupBase.Dirs.FilesFolder + "/" + KEY.Replace(".", "") + ".txt"));
        }

        public static string GetLicence()
        {
            var path = TSetupBase.Dirs.FilesFolder + "/" + KEY.Replace(".", "") + ".txt";
            // Returns an empty string when there is no file, so callers can't tell a missing file
            // from an empty one.
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        public static void RemoveLicence()
        {
            var path = TSetupBase.Dirs.FilesFolder + "/" + KEY.Replace(".", "") + ".txt";
            // Checks for the file first, so removing a licence that is not there does nothing.
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }
}
