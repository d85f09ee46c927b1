using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Aldator.Common.DataStorage
{
    /// <summary>
    /// On first use, picks the first readable storage volume where a test folder can be created and
    /// deleted, and which has no database file yet.
    /// </summary>
    public static class ExternalSDSupport
    {
        static ExternalSDSupport()
        {
            try
            {
                //This is a list of all external storage devices (includes SD card)
                List<string> directories = GetSDCard();

                // Starts at 1 and is increased before use, so test folders are named T2, T3 and so
                // on.
                int count = 1;
                //loop through all external storage drives - though it should just be one
                foreach (var dir in directories)
                {

                    count++;
                    try
                    {
                        //set up a test folder under the storage device
                        string path = dir + "/T" + count;


                        //create and immediately delete the folder
                        Directory.CreateDirectory(path);
                        Directory.Delete(path);

                        // A volume that already holds the database is skipped. If every volume is
                        // skipped, IsSDCardPresent stays false and SDCardPath stays null.
                        if (!File.Exists(dir + "/Aldator/Connect For Android/Database/system.db"))
                        {
                            //set paths to external storage
                            IsSDCardPresent = true;
                            SDCardPath = dir + "/";
                            break;
                        }
                    }
                    catch { }
                }
            }
            catch (Exception e)
            {
                Log.WriteErrorLog(e);
            }
        }

        public static bool IsSDCardPresent { get; set; }

        public static string SDCardPath { get; set; }

        /// <summary>
        /// Gets list of all external storage devices (inc. SD). However these might be only accessible by a privileged user.
        /// </summary>
        /// <returns>The list of devices in a string list.</returns>
        public static List<string> GetSDCard()
        {
            var externalList = new Java.IO.File("/storage/");
            var externalFiles = externalList.ListFiles().ToList();

            List<string> ret = new List<string>();

            foreach (var file in externalFiles)
            {
                //ignore emulated storage locations - in all cases, we'll get the directory of the device under a removable storage
                if (file.AbsolutePath.ToLower() != Android.OS.Environment.ExternalStorageDirectory.AbsolutePath)
                {
                    if (file.IsDirectory && file.CanRead())
                    {
                        string dir = file.AbsolutePath;
                        ret.Add(dir);
                    }
                }
            }
            return ret;
        }
    }
}
