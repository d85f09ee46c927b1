/*
 * Works out and records whether a second server port, one above the configured server port,
 * answers as a file server, and lets callers switch the user's server port over to it.
 * DetectFilePort probes that port and stores the outcome in sysdir keys. IsFilePortTurnedOn and
 * GetWasFilePortUsedSuccessfully read those keys back. SendViaFileServerPort rewrites
 * TSetupBase.User.ServerPort and hands the previous value back to the caller.
 */
using System;
using System.Linq;
using Aldator.Common;
using Aldator.Connect.Common.ServerCommunication;
using System.IO;
using Aldator.Connect.Common;

namespace Aldator.Connect.Common
{
    public static class FileServerPortManager
    {
        /// <summary>
        /// Sysdir keys through which the probe result, the last probe time and the usage flag
        /// persist between calls.
        /// </summary>
        private const string HAS_FILE_SERVER_PORT_BEEN_CHECKED_SYSDIRKEY = "fileserverport.checked";
        private const string IS_FILE_SERVER_PORT_ENABLED_SYSDIRKEY = "fileserverport.enabled";
        private const string HAS_FILE_BEEN_SENT_WITH_OTHER_PORT_ENABLED_SYSDIRKEY = "fileserverport.filesent";
        private const string LAST_DT__FILE_SERVER_PORT_BEEN_CHECKED_SYSDIRKEY = "fileserverport.lastdtchecked";

        /// <summary>
        /// Example: ServerPort "8080" gives 8081; a port that does not parse as an int gives -1,
        /// which callers test as the string "-1".
        /// </summary>
        public static int GetFilePortNumber()
        {
            int portNumber;

            if (int.TryParse(TSetupBase.User.ServerPort, out portNumber))
            {
                return portNumber + 1;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns the candidate port text even when it does not answer, so portFound is the real
        /// result. The finally block stores portFound as the enabled flag on every path, including
        /// when the port is -1 or the probe throws.
        /// </summary>
        public static string DetectFilePort(out bool portFound)
        {
            portFound = false;
            string port = "";

            try
            {
                port = GetFilePortNumber().ToString();
                if (port != "-1")
                {
                    bool connectSucces;
                    string status = InitialSetUp.GetConnectServerStatus(TSetupBase.User.ServerURL + ":" + port + "/", false, out connectSucces);
                    // The checked flag records that a connection was made, even if the page then
                    // fails the heading match below.
                    if (connectSucces)
                    {
                        //mark has been check
                        SysDirManager.SaveSysdirValue(HAS_FILE_SERVER_PORT_BEEN_CHECKED_SYSDIRKEY, true.ToString());
                        string message = ExtractMessageFromServerStatus(status);
                        // Either heading text counts as a running file server; any other heading
                        // leaves portFound false.
                        if (message.Contains("Server is running") || (message.Contains("Connect File Server") && message.Contains("is running")))
                        {
                            portFound = true;
                        }
                    }
                    SysDirManager.SaveSysdirValue(LAST_DT__FILE_SERVER_PORT_BEEN_CHECKED_SYSDIRKEY, TConverting.GetCurrentDT().ToString());
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6059, "A problem occurred detecting the dedicated database port", ex, 2);
                portFound = false;
            }
            finally
            {
                Log.WriteLog("Server port detected = " + portFound.ToString(), ELogType.PortDetection);
                SysDirManager.SaveSysdirValue(IS_FILE_SERVER_PORT_ENABLED_SYSDIRKEY, portFound.ToString());
            }

            return port;
        }

        /// <summary>
        /// Returns the text between the first &lt;h1&gt; and &lt;/h1&gt;. For "&lt;h1&gt;Server is
        /// running&lt;/h1&gt;", start is 0 and end is 21, giving Substring(4, 17). Any exception
        /// from the index arithmetic yields an empty string.
        /// </summary>
        private static string ExtractMessageFromServerStatus(string status)
        {
            string message = "";
            try
            {
                //<h1>Server is running (4.8.153.0)</h1>
                int startOfH1Tag = status.IndexOf("<h1>");
                int endOfH1Tag = status.IndexOf("</h1>");

                message = status.Substring(startOfH1Tag + 4, endOfH1Tag - startOfH1Tag - 4);
            }
            catch (Exception) { message = ""; }

            return message;
        }

        public static void SetFilePortUsedSuccessfully()
        {
            SysDirManager.SaveSysdirValue(HAS_FILE_BEEN_SENT_WITH_OTHER_PORT_ENABLED_SYSDIRKEY, true.ToString());
        }

        public static bool GetWasFilePortUsedSuccessfully()
        {
            // Defaults to "False" when unset; bool.Parse accepts only a true or false word
            // (case-insensitive) and throws on any other stored text.
            string wasUsed = SysDirManager.GetSysDirValue(HAS_FILE_BEEN_SENT_WITH_OTHER_PORT_ENABLED_SYSDIRKEY, false.ToString());
            return bool.Parse(wasUsed);
        }

        public static bool IsFilePortTurnedOn()
        {
            return TConverting.ToBoolean(SysDirManager.GetSysDirValue(IS_FILE_SERVER_PORT_ENABLED_SYSDIRKEY, "N"), false);
        }

        /// <summary>
        /// When the flag is on and a file port can be computed, oldPort receives the current
        /// ServerPort and ServerPort becomes the file port. Otherwise oldPort is set to empty and
        /// ServerPort is left as is.
        /// </summary>
        public static void SendViaFileServerPort(ref string oldPort, ref bool filePortTurnedOn)
        {
            filePortTurnedOn = FileServerPortManager.IsFilePortTurnedOn();
            var port = FileServerPortManager.GetFilePortNumber().ToString();
            if (filePortTurnedOn == true && port != "-1")
            {
                oldPort = TSetupBase.User.ServerPort;
                TSetupBase.User.ServerPort = FileServerPortManager.GetFilePortNumber().ToString();
            }
            else
            {
                oldPort = "";
            }
        }
    }
}
