// Stand-in for Android: Android.Net.ConnectivityManager; the phone is on a working Wi-Fi network
// (this machine's network).
using System;

namespace Android.Net
{
    public class ConnectivityManager : Java.Lang.Object
    {
        private readonly Network m_wifi = new Network();

        internal ConnectivityManager()
        {
        }

        public NetworkInfo ActiveNetworkInfo
        {
            get { return new NetworkInfo(); }
        }

        public Network ActiveNetwork
        {
            get { return m_wifi; }
        }

        public NetworkCapabilities GetNetworkCapabilities(Network network)
        {
            // Any non-null network gets Wi-Fi capabilities here, whereas Android gives null for a
            // network it does not know.
            return network == null ? null : new NetworkCapabilities();
        }

        public NetworkInfo GetNetworkInfo(Network network)
        {
            return network == null ? null : new NetworkInfo();
        }
    }

    public class Network : Java.Lang.Object
    {
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected
        {
            get { return true; }
        }

        public ConnectivityType Type
        {
            get { return ConnectivityType.Wifi; }
        }

        public string TypeName
        {
            get { return "WIFI"; }
        }

        public string ExtraInfo
        {
            get { return "\"phone Wi-Fi\""; }
        }
    }

    public class NetworkCapabilities : Java.Lang.Object
    {
        public bool HasTransport(TransportType transportType)
        {
            return transportType == TransportType.Wifi;
        }
    }

    public enum TransportType
    {
        Cellular = 0,
        Wifi = 1,
    }

    public enum ConnectivityType
    {
        Mobile = 0,
        Wifi = 1,
    }
}
