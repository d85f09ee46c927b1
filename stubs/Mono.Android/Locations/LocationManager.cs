// Stand-in for Android: Android.Locations, the phone's GPS. The phone has no fix until the device
// gives it a position (`gps LAT LON`); from then on each listener gets the position at the interval
// it asked for, on its own thread's looper, with the satellites of the fix.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";

        private static readonly object s_lock = new object();
        private static Location s_fix;
        private readonly List<Tuple<ILocationListener, Looper>> m_listeners = new List<Tuple<ILocationListener, Looper>>();
        private readonly List<Tuple<GpsStatus.IListener, Looper>> m_gpsListeners = new List<Tuple<GpsStatus.IListener, Looper>>();
        private readonly List<Tuple<GnssStatus.Callback, Looper>> m_gnssCallbacks = new List<Tuple<GnssStatus.Callback, Looper>>();

        internal LocationManager()
        {
        }

        /// <summary>The device sets where the phone is.</summary>
        public static void SetPosition(double latitude, double longitude)
        {
            lock (s_lock)
            {
                s_fix = new Location(GpsProvider) { Latitude = latitude, Longitude = longitude };
            }
        }

        private static Location CurrentFix()
        {
            lock (s_lock)
            {
                // Each read stamps the fix with the current time, so Time never ages, whereas on
                // Android a last known fix keeps the time it was taken.
                return s_fix == null ? null : new Location(GpsProvider)
                {
                    Latitude = s_fix.Latitude,
                    Longitude = s_fix.Longitude,
                    Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                };
            }
        }

        private static int SatellitesInFix
        {
            // Any fix counts eight satellites here, whereas on Android the count comes from the
            // receiver.
            get { return CurrentFix() == null ? 0 : 8; }
        }

        public bool IsProviderEnabled(string provider)
        {
            return provider == GpsProvider;
        }

        public Location GetLastKnownLocation(string provider)
        {
            return provider == GpsProvider ? CurrentFix() : null;
        }

        private static Looper CallersLooper()
        {
            Looper looper = Looper.MyLooper();
            if (looper == null)
            {
                throw new Java.Lang.RuntimeException("Can't create handler inside thread that has not called Looper.prepare()");
            }
            return looper;
        }

        public void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener)
        {
            var entry = Tuple.Create(listener, CallersLooper());
            lock (m_listeners)
            {
                m_listeners.Add(entry);
            }
            // minDistance is ignored and the interval is raised to at least one second, while
            // Android accepts zero and filters updates by distance.
            long interval = Math.Max(1000, minTime);
            Action tick = null;
            tick = () =>
            {
                lock (m_listeners)
                {
                    if (!m_listeners.Contains(entry))
                    {
                        return;
                    }
                }
                Location fix = CurrentFix();
                if (fix != null)
                {
                    listener.OnLocationChanged(fix);
                    ReportSatellites();
                }
                entry.Item2.Enqueue(tick, interval, this);
            };
            entry.Item2.Enqueue(tick, 0, this);
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (m_listeners)
            {
                m_listeners.RemoveAll(l => l.Item1 == listener);
            }
        }

        public bool AddGpsStatusListener(GpsStatus.IListener listener)
        {
            lock (m_gpsListeners)
            {
                m_gpsListeners.Add(Tuple.Create(listener, Looper.MyLooper() ?? Looper.MainLooper));
            }
            return true;
        }

        public void RemoveGpsStatusListener(GpsStatus.IListener listener)
        {
            lock (m_gpsListeners)
            {
                m_gpsListeners.RemoveAll(l => l.Item1 == listener);
            }
        }

        public bool RegisterGnssStatusCallback(GnssStatus.Callback callback)
        {
            lock (m_gnssCallbacks)
            {
                m_gnssCallbacks.Add(Tuple.Create(callback, Looper.MyLooper() ?? Looper.MainLooper));
            }
            return true;
        }

        public void UnregisterGnssStatusCallback(GnssStatus.Callback callback)
        {
            lock (m_gnssCallbacks)
            {
                m_gnssCallbacks.RemoveAll(c => c.Item1 == callback);
            }
        }

        public GpsStatus GetGpsStatus(GpsStatus status)
        {
            // The passed status is ignored and a new one is returned, whereas Android fills and
            // returns the passed object when it is not null.
            return new GpsStatus(SatellitesInFix);
        }

        private void ReportSatellites()
        {
            int used = SatellitesInFix;
            lock (m_gpsListeners)
            {
                foreach (var listener in m_gpsListeners)
                {
                    var target = listener.Item1;
                    // Only SatelliteStatus is sent here, whereas Android also reports started,
                    // stopped and first-fix events.
                    listener.Item2.Enqueue(() => target.OnGpsStatusChanged(GpsEvent.SatelliteStatus), 0, this);
                }
            }
            lock (m_gnssCallbacks)
            {
                foreach (var callback in m_gnssCallbacks)
                {
                    var target = callback.Item1;
                    callback.Item2.Enqueue(() => target.OnSatelliteStatusChanged(new GnssStatus(used)), 0, this);
                }
            }
        }
    }

    public class Location : Java.Lang.Object
    {
        public Location(string provider)
        {
            Provider = provider;
        }

        public string Provider { get; private set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        /// <summary>The time of the fix in milliseconds since 1970 (UTC).</summary>
        public long Time { get; set; }
    }

    public interface ILocationListener : Android.Runtime.IJavaObject
    {
        void OnLocationChanged(Location location);

        void OnProviderDisabled(string provider);

        void OnProviderEnabled(string provider);

        void OnStatusChanged(string provider, [Android.Runtime.GeneratedEnum] Availability status, Bundle extras);
    }

    public enum Availability
    {
        OutOfService = 0,
        TemporarilyUnavailable = 1,
        Available = 2,
    }

    public enum GpsEvent
    {
        FirstFix = 3,
        SatelliteStatus = 4,
    }

    public sealed class GpsStatus : Java.Lang.Object
    {
        private readonly int m_used;

        internal GpsStatus(int used)
        {
            m_used = used;
        }

        public Java.Lang.IIterable Satellites
        {
            get
            {
                var satellites = new List<GpsSatellite>();
                for (int i = 0; i < m_used; i++)
                {
                    satellites.Add(new GpsSatellite(i + 1, 30f + i));
                }
                return new Java.Lang.JavaList(satellites);
            }
        }

        public interface IListener : Android.Runtime.IJavaObject
        {
            void OnGpsStatusChanged([Android.Runtime.GeneratedEnum] GpsEvent e);
        }
    }

    public sealed class GpsSatellite : Java.Lang.Object
    {
        internal GpsSatellite(int prn, float snr)
        {
            Prn = prn;
            Snr = snr;
        }

        public int Prn { get; private set; }

        public float Snr { get; private set; }

        public bool UsedInFix()
        {
            // Always true here, whereas on Android it depends on the receiver.
            return true;
        }
    }

    public sealed class GnssStatus : Java.Lang.Object
    {
        private readonly int m_count;

        internal GnssStatus(int count)
        {
            m_count = count;
        }

        public int SatelliteCount
        {
            get { return m_count; }
        }

        public bool UsedInFix(int satIndex)
        {
            return satIndex >= 0 && satIndex < m_count;
        }

        public int GetSvid(int satIndex)
        {
            return satIndex + 1;
        }

        public float GetCn0DbHz(int satIndex)
        {
            return 30f + satIndex;
        }

        public abstract class Callback : Java.Lang.Object
        {
            public virtual void OnSatelliteStatusChanged(GnssStatus status)
            {
            }
        }
    }
}
