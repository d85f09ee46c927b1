/*
 * Answers network questions on Android and resolves which server a company should use. The
 * connectivity helpers get the ConnectivityManager from the current context. Below Marshmallow
 * they use the older ActiveNetworkInfo API, and from Marshmallow on they use network capabilities.
 * Each helper catches its own exceptions and falls back to a default. ResolveCompanyServer asks
 * the company controller for the company's server details, makes them end in a slash and probes
 * that server's status URL; only then does it split the result into address and port. Failures are
 * shown in message boxes, logged, and reported through out flags rather than exceptions.
 */
using System;
using System.Linq;
using System.Text;

using Aldator.Connect.Common.ServerCommunication;

using Aldator.Common.DataStorage;
using Aldator.Common;

namespace Aldator.Connect.Common.ServerCommunication
{
    public static class InitialSetUp
    {
        /// <summary>
        /// Writes one general-log line describing the active connection, or a no-connection line;
        /// exceptions go to the error log and are not rethrown.
        /// </summary>
        public static void LogConnectivityStatus()
        {
            try
            {
                // Log connectivity details using ConnectivityManager as this appears to be more consistent for Wifi on Android
                // This is used where there's a chance on old devices that network capability details may be missing - to avoid NPE crash
                var cm = (Android.Net.ConnectivityManager)Aldator.Common.DataStorage.AppStorage.GetAppStorageInstance().ContextManager.CurrentContext.GetSystemService(Android.Content.Context.ConnectivityService);
                Android.Net.NetworkInfo ni;
                // These defaults stand whenever a branch leaves them unset; from Marshmallow on,
                // extraInfo is never filled, so it is logged empty.
                var type = "";
                var connected = false;
                var extraInfo = "";
                // SdkInt is compared as an integer against Marshmallow (API level 23) to choose
                // between the NetworkInfo path and the capabilities path.
                if ((int)Android.OS.Build.VERSION.SdkInt < (int)Android.OS.BuildVersionCodes.M)
                {
                    ni = cm.ActiveNetworkInfo;
                    type = ni.TypeName;
                    connected = ni.IsConnected;
                    extraInfo = ni.ExtraInfo;
                }
                else
                {   // Marshmallow or above
                    var activeNetwork = cm.ActiveNetwork;
                    // With no active network the defaults stand and the method logs that no
                    // connection was detected.
                    if (activeNetwork != null)
                    {
                        var capabilities = cm.GetNetworkCapabilities(activeNetwork);
                        if (capabilities != null)
                        {
                            // Only Wi-Fi and cellular transports set a type; any other transport
                            // leaves type empty and connected false.
                            if (capabilities.HasTransport(Android.Net.TransportType.Wifi) 
                                || capabilities.HasTransport(Android.Net.TransportType.Cellular))
                            {   // We're only really interested in Cellular or Wifi connections
                                // Wi-Fi is tested first, so a network reporting both transports is
                                // logged as WiFi.
                                if (capabilities.HasTransport(Android.Net.TransportType.Wifi))
                                {
                                    type = "WiFi";
                                }
                                else
                                {
                                    type = "Mobile";
                                }
                                // The capabilities only say which transport is in use; whether it
                                // is actually connected is still read from this network's
                                // NetworkInfo.
                                ni = cm.GetNetworkInfo(activeNetwork);
                                if (ni != null)
                                {
                                    connected = ni.IsConnected;
                                }
                            }
                        }
                    }
                }

                // On Wi-Fi from Marshmallow on the line reads 'ConnectivityManager detected
                // connection. Details - type: WiFi, connected: True, extraInfo: ' with nothing
                // after the last colon.
                if (connected)
                {
                    var connectDetails = new StringBuilder();
                    connectDetails.Append("ConnectivityManager detected connection. Details - type: ");
                    connectDetails.Append(type);
                    connectDetails.Append(", connected: ");
                    connectDetails.Append(connected.ToString());
                    connectDetails.Append(", extraInfo: ");
                    connectDetails.Append(extraInfo);
                    Log.WriteLog(connectDetails.ToString(), ELogType.GENERAL_LOG);
                }
                else
                {
                    Log.WriteLog("No connection detected by ConnectivityManager", ELogType.GENERAL_LOG);
                }

            }
            catch (System.Exception ex)
            {
                Log.WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// Returns true only when the active network is Wi-Fi and reported connected; any null
        /// along the way, or an exception, yields false. Only the active network is examined, so a
        /// Wi-Fi link behind an active cellular network counts as not connected.
        /// </summary>
        public static bool IsWIFIConnected()
        {
            var wifiConnected = false;
            try
            {
                var cm = (Android.Net.ConnectivityManager)Aldator.Common.DataStorage.AppStorage.GetAppStorageInstance().ContextManager.CurrentContext.GetSystemService(Android.Content.Context.ConnectivityService);

                Android.Net.NetworkInfo networkInfo;
                if ((int)Android.OS.Build.VERSION.SdkInt < (int)Android.OS.BuildVersionCodes.M)
                {
                    networkInfo = cm.ActiveNetworkInfo;
                    // Below Marshmallow the network type enum decides Wi-Fi; the null check covers
                    // having no active network at all.
                    if (networkInfo != null && networkInfo.Type == Android.Net.ConnectivityType.Wifi)
                    {
                        wifiConnected = networkInfo.IsConnected;
                    }
                }
                else
                {   // Marshmallow or above
                    var activeNetwork = cm.ActiveNetwork;
                    if (activeNetwork != null)
                    {
                        var capabilities = cm.GetNetworkCapabilities(activeNetwork);
                        if (capabilities != null && capabilities.HasTransport(Android.Net.TransportType.Wifi))
                        {
                            networkInfo = cm.GetNetworkInfo(activeNetwork);
                            if (networkInfo != null)
                            {
                                wifiConnected = networkInfo.IsConnected;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog(ex);
            }
            return wifiConnected;
        }

        /// <summary>
        /// Mirrors IsWIFIConnected for cellular: true only when the active network is mobile and
        /// connected, false on any null or exception.
        /// </summary>
        public static bool IsMobileDataConnected()
        {
            var mobileConnected = false;
            try
            {
                var cm = (Android.Net.ConnectivityManager)Aldator.Common.DataStorage.AppStorage.GetAppStorageInstance().ContextManager.CurrentContext.GetSystemService(Android.Content.Context.ConnectivityService);

                Android.Net.NetworkInfo networkInfo;
                if ((int)Android.OS.Build.VERSION.SdkInt < (int)Android.OS.BuildVersionCodes.M)
                {
                    networkInfo = cm.ActiveNetworkInfo;
                    if (networkInfo != null && networkInfo.Type == Android.Net.ConnectivityType.Mobile)
                    {
                        mobileConnected = networkInfo.IsConnected;
                    }
                }
                else
                {   // Marshmallow or above
                    var activeNetwork = cm.ActiveNetwork;
                    if (activeNetwork != null)
                    {
                        var capabilities = cm.GetNetworkCapabilities(activeNetwork);
                        if (capabilities != null && capabilities.HasTransport(Android.Net.TransportType.Cellular))
                        {
                            networkInfo = cm.GetNetworkInfo(activeNetwork);
                            if (networkInfo !=null)
                            {
                                mobileConnected = networkInfo.IsConnected;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog(ex);
            }
            return mobileConnected;
        }

        /// <summary>
        /// Gate for sending files: returns true unless the OnlySendFilesIfWiFiConnected setting
        /// (default false) is on and Wi-Fi is not connected. If reading the setting throws, the
        /// result stays true.
        /// </summary>
        public static bool CheckWifiStatus()
        {
            var successful = true;
            try
            {
                var settingsToUse = Settings.GetSettings("CheckWifiStatus");
                var onlySendFilesIfWiFiConnected = settingsToUse.GetSettingValueBoolean("OnlySendFilesIfWiFiConnected", false);
                if (onlySendFilesIfWiFiConnected)
                {           
                    successful = IsWIFIConnected();
                }
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog(ex);
            }
            return successful;
        }

        /// <summary>
        /// Returns the company controller's raw reply for this company. successful is cleared when
        /// the request fails, the reply is empty, or it begins with 'error:', and each case is
        /// shown and logged. The reply text is still returned in the empty and 'error:' cases, so
        /// callers must check successful before using it.
        /// </summary>
        public static string GetConnectServerDetailsFromCompanyController(out bool successful, string companyID)
        {
            var returnData = "";
            successful = true;
            var URLToSend = "";

            try
            {
                // The request carries the company ID and the admin code that BaseHttpFuncs gives
                // for that company as query parameters.
                URLToSend = "http://connect.controller.example:9871/getserveraddress?companyid=" + companyID + "&admincode=" + BaseHttpFuncs.GetAdminCode(companyID);
                // This function needs to return a valid server address for a standard automatic
                // connect installation or a manual development installation

                var communicationStatus = BaseHttpFuncs.SendHTTPGet(URLToSend);
                if (communicationStatus.ResponseStatus != CommunicationStatus.Successful)
                {
                    string errorMessage;
                    // An empty response means the controller has no settings for this company. Any
                    // other failure is reported with the request URL and the exception message, or
                    // the status name when there is no exception.
                    if ( (communicationStatus.ResponseStatus == CommunicationStatus.EmptyResponse) )
                    {
                        errorMessage = "There are no settings for " + companyID + " in the company controller";
                    }
                    else
                    {
                        errorMessage = "Could not connect to the company controller " + System.Environment.NewLine + URLToSend + System.Environment.NewLine +
                            ". Please contact support." + System.Environment.NewLine + "Error details:" + System.Environment.NewLine + ((communicationStatus.Ex == null) ? communicationStatus.ResponseStatus.ToString() : communicationStatus.Ex.Message);
                    }
                    MessageBox.Show(errorMessage, "Could not connect to company controller");
                    Log.WriteLog(errorMessage, ELogType.ERROR_LOG);
                    successful = false;

                    return "";
                }

                returnData = communicationStatus.ServerDataAsString;

                // An empty body does not return early: its zero length skips the 'error:' test
                // below, and the empty string is returned with successful false.
                if (returnData == "")
                {
                    MessageBox.Show("No information was returned from Aldator's company controller." + System.Environment.NewLine + System.Environment.NewLine +
                        "Please contact support.", "No Details Returned");
                    Log.WriteLog("No information was returned from Aldator's company controller.", ELogType.ERROR_LOG);
                    successful = false;
                }
                // test for error starting error:
                if (returnData.Length >= 6 && returnData.Substring(0, 6).ToLower() == "error:")
                {
                    MessageBox.Show(returnData + System.Environment.NewLine + System.Environment.NewLine + "Please contact support.", "Error");
                    Log.WriteLog("Aldator's company controller returned [" + returnData + "]", ELogType.ERROR_LOG);
                    successful = false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are reported like a connection failure; returnData is returned as it
                // stood, empty unless the exception came after the reply was read.
                var message = "Could not connect to the company controller " + System.Environment.NewLine + URLToSend + System.Environment.NewLine +
                     ". Please contact support." + System.Environment.NewLine + "Error details:" + System.Environment.NewLine + ex.Message;
                MessageBox.Show(message, "Could not connect to company controller");
                Log.WriteLog(message, ELogType.ERROR_LOG);
                successful = false;
            }
            return returnData;

        }

        /// <summary>
        /// Fetches the server's status page and returns its text. With displayErrorMessage false a
        /// failed request is only logged, but an empty reply is always shown in a message box.
        /// successful is cleared on a failed request or an empty reply.
        /// </summary>
        public static string GetConnectServerStatus(string sServer, bool displayErrorMessage, out bool successful)
        {
            successful = true;
            var returnData = "";
            try
            {
                MobileCommunicationStatusData communicationStatus;
                // We don't want the normal 60 second time-out here.
                var oldTimeOut = BaseHttpFuncs.PostMan.TimeOut;
                try
                {
                    // The timeout belongs to the shared PostMan, so it is saved first and restored
                    // in finally; without the restore every later request would keep the short
                    // value of 5.
                    BaseHttpFuncs.PostMan.TimeOut = 5;
                    communicationStatus = BaseHttpFuncs.SendHTTPGet(GetStatusURL(sServer));
                }
                finally
                {
                    BaseHttpFuncs.PostMan.TimeOut = oldTimeOut;
                    // This runs whether or not the request threw, so ServerConnected is set true
                    // after every status probe.
                    BaseHttpFuncs_Core.ServerConnected = true;
                }
                if (communicationStatus.ResponseStatus != CommunicationStatus.Successful)
                {
                    string error;
                    if (communicationStatus.Ex != null)
                    {
                        error = communicationStatus.Ex.Message;
                        // Turns encoded spaces in the exception text back into spaces, e.g.
                        // 'Could%20not%20connect' becomes 'Could not connect'.
                        error = System.Text.RegularExpressions.Regex.Replace(error, "%20", " ");
                    }
                    else
                    {
                        error = communicationStatus.ResponseStatus.ToString();
                    }

                    var message = "Could not connect to Connect Server " + GetStatusURL(sServer) + System.Environment.NewLine + System.Environment.NewLine +
                        "Please contact support." + System.Environment.NewLine + System.Environment.NewLine + "Error details:" + System.Environment.NewLine + error;
                    if (displayErrorMessage)
                    {
                        MessageBox.Show(message, "Could not connect to Connect Server");
                    }
                    Log.WriteLog(message, ELogType.ERROR_LOG);
                    successful = false;
                    return returnData;
                }

                returnData = communicationStatus.ServerDataAsString;

                if (returnData == "")
                {
                    MessageBox.Show("Error connecting to Connect Server at " + sServer + System.Environment.NewLine + System.Environment.NewLine +
                        " Please contact support.");
                    Log.WriteLog("Error connecting to Connect Server at " + sServer, ELogType.ERROR_LOG);
                    successful = false;
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5427, "A problem occurred getting the server status.", ex, 3);
                Log.WriteLog("A problem occurred getting the server status", ELogType.ERROR_LOG);
            }
            
            return returnData;
        }

        private static String GetStatusURL(String sServer)
        {
            return sServer + "status";
        }

        /// <summary>
        /// Turns a company ID into a server address and port. The outputs stay empty unless both
        /// the controller lookup and the status probe succeed. successful is false for an empty ID,
        /// any lookup or probe failure, the product/port mismatch below, or an exception.
        /// </summary>
        public static void ResolveCompanyServer(String aCompanyID,
                                                out string aServerAddress, out string aServerPort, out bool successful)
        {
            successful = true;
            aServerAddress = "";
            aServerPort = "";
            try
            {
                Processing.Update("Connecting to Connect Server...", ELogType.GENERAL_LOG);

                if (aCompanyID == "")
                {
                    MessageBox.Show("Enter company ID, please.");
                    successful = false;
                    return;
                }
                string serverDetails = GetConnectServerDetailsFromCompanyController(out successful, aCompanyID);
                if (successful)
                {
                    string returnedAddress = serverDetails.Trim();

                    var parts = returnedAddress.Split(':');
                    var port = "";
                    if (parts.Length == 3)
                    {
                        port = parts[2];
                    }

                    // Check for a mis-match between app and server - this shouldn't happen
                    if ((TSetupBase.GeneralInfo.ProductNameDisplay.Contains("Connect Mobile V2"))
                        && (port.Contains("9876")))
                    {
                        // Reached when the product display name and the returned port both contain
                        // the checked strings. The server is not probed, and successful is cleared
                        // without a message box.
                        Log.WriteLog("Not checking server status [" + returnedAddress + "] V2 Connect Mobile detects port *9876", ELogType.ERROR_LOG);
                        successful = false;
                        return;
                    }

                    // Trimming and appending '/' makes GetStatusURL produce '<server>/status'
                    // whether or not the controller's reply ended in a slash.
                    serverDetails = serverDetails.Trim();
                    if (serverDetails[serverDetails.Length - 1] != '/')
                    {
                        serverDetails = serverDetails + "/";
                    }
                    GetConnectServerStatus(serverDetails, true, out successful);
                    if (successful)
                    {
                        var elements = serverDetails.Split(':');
                        var serverAddress = "http:" + elements[1];
                        var serverPort = elements[2].Split('/')[0];
                        aServerAddress = serverAddress;
                        aServerPort = serverPort;
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception is passed to the exception handler, shown and logged, and
                // successful is cleared; the outputs remain empty because they are only assigned
                // at the very end.
                Exceptions.HandleException(ex, "Error connecting to Aldator's Company Controller or Company ID is incorrect.", "", 4339);
                MessageBox.Show("An error occurred resolving the server." + System.Environment.NewLine + System.Environment.NewLine +
                    "Please contact support." + System.Environment.NewLine + System.Environment.NewLine + "Details: " + ex.Message, "No Details Returned");
                Log.WriteLog("An error occurred resolving the server . Details: " + ex.Message, ELogType.ERROR_LOG);
                successful = false;
            }
        }
    }
}
