/*
 * Saves the device log to a timestamped text file in a crash folder so that failures can be
 * diagnosed. ReadSystemLog dumps logcat and prepends a caught Java exception when one is given.
 * Otherwise it may keep the file only if DoesLogContainUsefulInfo finds signs of a crash, and that
 * check also prepends a summary line of what it found. The file path is returned, or an empty
 * string when the folder is unset or the data is empty or judged not useful.
 */
using System;
using System.Collections.Generic;
using System.IO;


namespace Aldator.Common
{
    public class WriteAndroidLog
    {
        /// <summary>
        /// Creates the folder and any missing parent folders; an existing folder is left as it is.
        /// </summary>
        public static void SetCrashLogFolder(string folderPath)
        {
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
        }

        public static String ReadSystemLog(string folderPath, bool checkLogContent, Java.Lang.Throwable javaEx = null)
        {
            string logName = "";
            
            try
            {
                Log.WriteLog("Writing the Android Log", ELogType.ERROR);

                if(folderPath == null || folderPath == "")
                {
                    Log.WriteLog("Could not save the android log - the folder path is not set", ELogType.ERROR);
                    
                    return "";
                }

                //construct file name for timestamped log
                DateTime now = TConverting.GetCurrentDT();

                // The parts are not zero-padded, so 9:05:03 gives "9_5_3_" followed by the day,
                // month and year.
                String nowTimestamp = now.Hour.ToString() + "_" + now.Minute.ToString() + "_" + now.Second + "_" + now.Day + "_" + now.Month + "_" + now.Year;
                logName = nowTimestamp + ".txt";

                // folderPath is prepended exactly as given, so it must end with a separator.
                logName = folderPath + logName;

                List<String> data = new List<String>();
                int count = 0;
                //attempt to read the log
                try
                {
                    // logcat -d dumps the buffered log and exits, so the read loop ends at end of
                    // stream. A failure here is logged and leaves data empty or partial.
                    using (Stream inputstream = Java.Lang.Runtime.GetRuntime().Exec("logcat -d").InputStream)
                    {
                        using (StreamReader reader = new StreamReader(inputstream))
                        {
                            while (!reader.EndOfStream)
                            {
                                data.Add(reader.ReadLine());
                                count++;
                            }
                            
                        }
                    }
                }
                catch (Exception e2)
                {
                    Log.WriteLog("A problem occurred extracting the log: [" + e2.Message + "]", ELogType.ERROR);
                }

                bool writeFile = true;
                //filter log for useful information
                if (javaEx != null)
                {
                    // The exception message and stack trace become the first two lines. The
                    // content check is turned off, so the file is kept whenever writing succeeds.
                    data.Insert(0, ("Caught exception: " + javaEx.Message));

                    data.Insert(1, "Stacktrace: " + javaEx.StackTrace);

                    checkLogContent = false;
                }

                // The check also inserts its summary line at the top of data, so a written file
                // starts with that line.
                if (checkLogContent)
                {
                    
                    //if weirdness not found - return empty string
                    writeFile = DoesLogContainUsefulInfo(data);
                    
                }

                //write data into file
                if (data.Count > 0 && writeFile)
                {
                    using (StreamWriter writer = new StreamWriter(logName))
                    {
                        foreach (var s in data)
                            writer.WriteLine(s);
                    }

                }
                else
                {
                    logName = "";
                }
            }
            catch (Exception e)
            {
                Log.WriteLog("A problem occurred writing the android log: " + e.Message, ELogType.ERROR);
            }

            return logName;
        }

        /// <summary>
        /// Scans the lines case-insensitively for two crash patterns: an unhandled exception
        /// together with one of the app's namespaces, or a SIGSEGV together with the Mono runtime.
        /// For example, "Unhandled Exception:" on one line and "at Aldator.Common.Foo" on a later
        /// line returns true. The scan stops at the first completed pattern, so the flags in the
        /// summary line reflect only the lines read up to that point.
        /// </summary>
        public static bool DoesLogContainUsefulInfo(List<string> data)
        {
            
            bool status = false;

            //NOTE - "weirdness" takes the form of these details in the log file
            bool unhandledExceptionPresent = false;
            bool aldatorNamespacePresent = false;
            bool monoRuntimePresent = false;
            bool sigsegvPresent = false;

            //set checkboxes - and stop checking if both found
            for (int i = 0; i < data.Count; i++)
            {
                // Lowercasing here is why IsAldatorNamespaceInLine and the other tests compare
                // against lowercase text.
                string line = data[i].ToLower();

                if (!unhandledExceptionPresent)
                {
                    if (line.Contains("unhandled exception"))
                        unhandledExceptionPresent = true;
                }

                if (!sigsegvPresent)
                {
                    if (line.Contains("sigsegv"))
                        sigsegvPresent = true;
                }

                if (!monoRuntimePresent)
                {
                    if (line.Contains("mono runtime"))
                        monoRuntimePresent = true;
                }

                if (!aldatorNamespacePresent)
                {
                    if (IsAldatorNamespaceInLine(line))
                        aldatorNamespacePresent = true;
                }

                //NOTE - "weirdness" takes the form of these details in the log file
                if ((aldatorNamespacePresent && unhandledExceptionPresent) || (sigsegvPresent && monoRuntimePresent))
                {
                    status = true;
                    break;
                }
            }

            // Modifies the caller's list, and the summary becomes its first line whether or not
            // the result is true.
            data.Insert(0, GetLogCheckedLine(unhandledExceptionPresent, aldatorNamespacePresent, sigsegvPresent, monoRuntimePresent));

            return status;
        }

        /// <summary>
        /// Produces one line listing all four flags, for example "... unhandledExceptionPresent:
        /// True, aldatorNamespacePresent: False, ...".
        /// </summary>
        private static string GetLogCheckedLine(bool unhandledExceptionPresent, bool aldatorNamespacePresent, bool sigsegvPresent, bool monoRuntimePresent)
        {
            System.Text.StringBuilder status = new System.Text.StringBuilder();

            status.Append("Log checked by Connect Mobile. Status: ");
            status.Append("unhandledExceptionPresent: " + unhandledExceptionPresent.ToString() + ", ");
            status.Append("aldatorNamespacePresent: " + aldatorNamespacePresent.ToString() + ", ");
            status.Append("sigsegvPresent: " + sigsegvPresent.ToString() + ", ");
            status.Append("monoRuntimePresent: " + monoRuntimePresent.ToString());


            return status.ToString();
        }

        //NOTE - "weirdness" takes the form of these details in the log file
        private static bool IsAldatorNamespaceInLine(string line)
        {
            //NOTE - "weirdness" takes the form of these details in the log file
            if (line.Contains("aldator.common."))
                return true;
            
            // As in the check above, each prefix ends with a dot, so "aldator.connect.commonx"
            // does not match.
            if (line.Contains("aldator.connect.common."))
                return true;

            if (line.Contains("aldator.connect.joblibrary."))
                return true;

            if (line.Contains("aldator.connectmobile4."))
                return true;

            return false;
        }
    }
}
