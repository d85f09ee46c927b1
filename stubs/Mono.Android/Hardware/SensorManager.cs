// Stand-in for Android: Android.Hardware sensors. The phone lies still until the device shakes it
// (`shake`), which gives each listener a burst of strong linear accelerations.
using System.Collections.Generic;

namespace Android.Hardware
{
    public class SensorManager : Java.Lang.Object
    {
        private static readonly List<SensorManager> s_managers = new List<SensorManager>();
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
            return true;
        }

        public void UnregisterListener(ISensorEventListener listener)
        {
            lock (m_listeners)
            {
                m_listeners.RemoveAll(l => l.Key == listener);
            }
        }

        /// <summary>The device shakes the phone: ten strong pushes, 50 ms apart, to each listener.</summary>
        public static void Shake()
        {
            var targets = new List<KeyValuePair<ISensorEventListener, Sensor>>();
            lock (s_managers)
            {
                foreach (SensorManager manager in s_managers)
                {
                    lock (manager.m_listeners)
                    {
                        targets.AddRange(manager.m_listeners);
                    }
                }
            }
            for (int i = 0; i < 10; i++)
            {
                float push = i % 2 == 0 ? 25f : -25f;
                foreach (var target in targets)
                {
                    var listener = target.Key;
                    var e = new SensorEvent(target.Value, new List<float> { push, push / 2, 0f }, Android.OS.SystemClock.ElapsedRealtime() * 1000000L);
                    Android.OS.Looper.MainLooper.Enqueue(() => listener.OnSensorChanged(e), i * 50, null);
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
