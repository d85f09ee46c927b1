/*
 * Handles a broadcast by checking whether the device now has a usable network. If it does, a
 * background thread asks the server-sync code in another assembly to synchronise when required.
 * Below API level 23 detection uses the older ActiveNetworkInfo, and from 23 on it uses network
 * capabilities; either way one line is written to the data log. Failures in the check or in the
 * sync call are caught and logged, so they do not escape the receiver or the thread.
 */
using System;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;


namespace Aldator.Common.DataStorage
{
    public class SignalReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Android.Content.Intent intent)
        {
            try
            {
                ConnectivityManager conManager = ( ConnectivityManager)context.GetSystemService(Android.Content.Context.ConnectivityService);

                NetworkInfo netInfo;

                string s = "";

                // Starts true and is cleared only when a connection is found. While it stays true,
                // no sync runs and the log reports no connection.
                bool isRequestingForConnection = true;

                string connName = "";

                if ((int)Build.VERSION.SdkInt < 23)
                {
                    netInfo = conManager.ActiveNetworkInfo;

                    // Below API 23 any non-null active network counts, without checking
                    // IsConnected.
                    if (netInfo != null)
                    {
                        isRequestingForConnection = false;

                        s = ("SignalReceiver: " +  netInfo.Type.ToString() + " detected");
                    }
                }
                else
                {
                    Network currentNetwork = conManager.ActiveNetwork;

                    if (currentNetwork != null)
                    {
                        NetworkCapabilities caps =  conManager.GetNetworkCapabilities(currentNetwork);

                        if(caps != null)
                        {
                            // Only Wi-Fi or cellular transports qualify. A network that has Wi-Fi
                            // is named WiFi even if it also has cellular.
                            if (caps.HasTransport(TransportType.Wifi) || caps.HasTransport(TransportType.Cellular))
                            {
                                if (caps.HasTransport(TransportType.Wifi))
                                    connName = "WiFi";
                                else
                                    connName = "Mobile";

                                netInfo = conManager.GetNetworkInfo(currentNetwork);

                                if(netInfo != null)
                                    if (netInfo.IsConnected)
                                    {
                                        s = ("SignalReceiver: " + connName + " detected");
                                        isRequestingForConnection = false;
                                    }    
                            }

                        }
                    }
                }

                if (!isRequestingForConnection)
                {
                    // The sync runs on a new thread so OnReceive returns quickly; nothing waits
                    // for the thread or keeps track of it.
                    Thread t = new Thread(new ThreadStart(RunSyncCheck));
                    t.Start();
                }
                else
                {
                    s = ("SignalReceiver: no connection detected");
                }

                Log.WriteLog(s, ELogType.DATA);
            }
            catch (Exception e)
            {
                Log.WriteLog("A problem occurred processing the SignalReceiver: " + e.Message, ELogType.DATA);

                Log.WriteErrorLog(e);
            }



       
        }

        /// <summary>
        /// Finds the assembly whose full name contains ConnectCommon, then its type BaseHttpFuncs
        /// and the public static method by name, and invokes that method with no arguments. A
        /// missing assembly, type or method silently skips the call.
        /// </summary>
        void RunSyncCheck()
        {
            try
            {
                //reflection is needed to avoid cyclic assembly dependency
                Assembly commonAssembly = ReflectionRoutines.GetAssembly("ConnectCommon");

                if (commonAssembly != null)
                {
                    Type bhfType = ReflectionRoutines.GetType("BaseHttpFuncs", commonAssembly);

                    if (bhfType != null)
                    {
                        //NOTE: there is NO BaseHttpFuncs method overrides - it has one ONLY
                        MethodInfo syncCheckTimeInterval_Method = bhfType.GetMethod("SynchronizeWithServerIfRequired");

                        if (syncCheckTimeInterval_Method != null)
                        {
                            syncCheckTimeInterval_Method.Invoke(null, new object[] { } );
                        }

                    }
                }
            }
            catch (Exception x)
            {
                Log.WriteLog("A problem occurred running RunSyncCheck", ELogType.DATA);
                Log.WriteErrorLog(x);
            }

        }
    }
}
