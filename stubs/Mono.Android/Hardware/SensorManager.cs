// Stand-in for Android: Android.Hardware sensors. While a listener is registered the sensor reports
// every 50 ms, as a real one does: a phone lying still reads almost nothing; `shake` shakes the
// phone for 8 seconds (half a second of strong linear acceleration, half a second still, in turn).
using System.Collections.Generic;
using System.Threading;

namespace Android.Hardware
{
    public class SensorManager : Java.Lang.Object
    {
        private const int READING_INTERVAL_MS = 50;
        private const long SHAKE_LENGTH_MS = 8000;

        private static readonly List<SensorManager> s_managers = new List<SensorManager>();
        private static Timer s_timer;
        private static long s_shakeStart = -1;
        private readonly List<KeyValuePair<ISensorEventListener, Sensor>> m_listeners = new List<KeyValuePair<ISensorEventListener, Sensor>>();

        internal SensorManager()
        {
            lock (s_managers)
            {
                s_managers.Add(this);
            }
        }

        public Sensor GetDefaultSensor(SensorType type)
        {
            return new Sensor(type);
        }

        public bool RegisterListener(ISensorEventListener listener, Sensor sensor, SensorDelay samplingPeriodUs)
        {
            lock (m_listeners)
            {
                m_listeners.Add(new KeyValuePair<ISensorEventListener, Sensor>(listener, sensor));
            }
            lock (s_managers)
            {
                if (s_timer == null)
                {
                    s_timer = new Timer(_ => Report(), null, READING_INTERVAL_MS, READING_INTERVAL_MS);
                }
            }
            return true;
        }

        public void UnregisterListener(ISensorEventListener listener)
        {
            lock (m_listeners)
            {
                m_listeners.RemoveAll(l => l.Key == listener);
            }
        }

        /// <summary>The device shakes the phone: the next 8 seconds of readings are a shake.</summary>
        public static void Shake()
        {
            Interlocked.Exchange(ref s_shakeStart, Android.OS.SystemClock.ElapsedRealtime());
        }

        /// <summary>One reading to every registered listener, handed over on the main looper.</summary>
        private static void Report()
        {
            long now = Android.OS.SystemClock.ElapsedRealtime();
            long shakeStart = Interlocked.Read(ref s_shakeStart);
            bool shaking = shakeStart >= 0 && now - shakeStart < SHAKE_LENGTH_MS && (now - shakeStart) % 1000 < 500;
            // Still: a little sensor noise; shaking: a strong push one way then the other.
            float noise = (now / READING_INTERVAL_MS % 5) * 0.01f;
            float value = shaking ? ((now / READING_INTERVAL_MS) % 2 == 0 ? 25f : -25f) : 0.05f + noise;

            var managers = new List<SensorManager>();
            lock (s_managers)
            {
                managers.AddRange(s_managers);
            }
            foreach (SensorManager manager in managers)
            {
                var targets = new List<KeyValuePair<ISensorEventListener, Sensor>>();
                lock (manager.m_listeners)
                {
                    targets.AddRange(manager.m_listeners);
                }
                foreach (var target in targets)
                {
                    var listener = target.Key;
                    var e = new SensorEvent(target.Value, new List<float> { value, value / 2, shaking ? 0f : 0.05f }, now * 1000000L);
                    Android.OS.Looper.MainLooper.Enqueue(() =>
                    {
                        // A listener taken off before its turn gets no more readings.
                        bool registered;
                        lock (manager.m_listeners)
                        {
                            registered = manager.m_listeners.Exists(l => l.Key == listener);
                        }
                        if (registered)
                        {
                            listener.OnSensorChanged(e);
                        }
                    }, 0, null);
                }
            }
        }
    }

    public class Sensor : Java.Lang.Object
    {
        internal Sensor(SensorType type)
        {
            Type = type;
        }

        internal SensorType Type { get; private set; }
    }

    public class SensorEvent : Java.Lang.Object
    {
        internal SensorEvent(Sensor sensor, IList<float> values, long timestamp)
        {
            Sensor = sensor;
            Values = values;
            Timestamp = timestamp;
        }

        internal Sensor Sensor { get; private set; }

        public IList<float> Values { get; private set; }

        /// <summary>Nanoseconds.</summary>
        public long Timestamp { get; private set; }
    }

    public interface ISensorEventListener : Android.Runtime.IJavaObject
    {
        void OnAccuracyChanged(Sensor sensor, [Android.Runtime.GeneratedEnum] SensorStatus accuracy);

        void OnSensorChanged(SensorEvent e);
    }

    public enum SensorType
    {
        LinearAcceleration = 10,
    }

    public enum SensorDelay
    {
        Fastest = 0,
        Normal = 3,
    }

    public enum SensorStatus
    {
        AccuracyHigh = 3,
    }
}
