/*
 * Watches acceleration magnitudes until it sees more than five seconds of readings that stay low
 * and steady, then reports their mean as the background rate. Any reading above 3 wipes the
 * collected readings. A window whose variance exceeds 1 is discarded and refilled, so only a still
 * stretch is accepted. Static helpers keep the background rate and the calibrated maximum in
 * shared preferences, returning -1 for a value never saved.
 */
using System.Collections.Generic;
using System.Linq;
using Aldator.Common.DataStorage;

namespace Aldator.ConnectMobile4.Panic
{
    public class BackgroundAccelerationCalculator
    {
        private const double MAX_ALLOWED_VALUE = 3;
        private const int NO_SECONDS_TO_GET_DATA = 5;
        private const double MAX_PERMISSABLE_VARIANCE = 1;
        private const string BACKGROUND_RATE_PREFERENCES_KEY = "accelerometer.backgroundrate";
        private const string MAX_ACCELERATION_PREFERENCES_KEY = "accelerometer.maxacceleration";

        private List<AccelerationReading> m_readings = new List<AccelerationReading>();

        private bool m_backGroundRateFound = false;
        public bool BackGroundRateFound
        {
            get
            {
                return m_backGroundRateFound;
            }
            private set
            {
                m_backGroundRateFound = value;
            }
        }

        private double m_backGroundRate = 0;
        public double BackGroundRate
        {
            get
            {
                return m_backGroundRate;
            }
            private set
            {
                m_backGroundRate = value;
            }
        }
        /// <summary>
        /// Returns -1 when no rate has been saved; callers use that to decide whether to measure.
        /// </summary>
        public static float GetSavedBackgroundRate()
        {
            return AppStorage.GetAppStorageInstance().SharedPreferencesManager.GetFloat(BACKGROUND_RATE_PREFERENCES_KEY, -1f);
        }

        public static void SaveBackgroundRate(float rate)
        {
            AppStorage.GetAppStorageInstance().SharedPreferencesManager.PutFloat(BACKGROUND_RATE_PREFERENCES_KEY, rate);
        }

        /// <summary>
        /// Returns -1 when calibration has never stored a maximum;
        /// CalibrateShaking.HasShakingBeenCalibrated relies on that.
        /// </summary>
        public static float GetSavedMaxAcceleration()
        {
            return AppStorage.GetAppStorageInstance().SharedPreferencesManager.GetFloat(MAX_ACCELERATION_PREFERENCES_KEY, -1f);
        }

        public static void SaveMaxAcceleration(float maxAcceleration)
        {
            AppStorage.GetAppStorageInstance().SharedPreferencesManager.PutFloat(MAX_ACCELERATION_PREFERENCES_KEY, maxAcceleration);
        }

        public void AddReading(AccelerationReading reading)
        {
            if (reading.Acceleration > 3)
            {
                m_readings.Clear(); // Just a high value detected while sensing with this will reset it all
                return;
            }
                m_readings.Add(reading);
            // More than five seconds, strictly, must separate the first and last kept readings
            // before the window is judged.
            if (GetSecondsPassed() > NO_SECONDS_TO_GET_DATA)
            {
                // Example: readings 0.2, 0.4 and 0.6 have mean 0.4 and variance (0.04 + 0 + 0.04)
                // / 3 ≈ 0.027. That is well under 1, so 0.4 becomes the rate.
                if (GetVariance() <= MAX_PERMISSABLE_VARIANCE)
                {
                    m_backGroundRateFound = true;
                    m_backGroundRate = GetMeanAcceleration();
                    
                    return;
                }
                else
                {
                    // A window that varies too much is thrown away whole, and collection starts
                    // again from the next reading.
                    m_readings.Clear();
                }
            }
            
        }

        private double GetMeanAcceleration()
        {
            return m_readings.Select(r => r.Acceleration).Sum() / m_readings.Count;
        }

        /// <summary>
        /// Seconds between the oldest and newest kept readings, from nanosecond timestamps divided
        /// as doubles, so fractions count. Assumes readings arrive in timestamp order.
        /// </summary>
        private double GetSecondsPassed()
        {
            if (m_readings.Count == 0)
            {
                return 0;
            }
            return (m_readings[m_readings.Count - 1].Timestamp - m_readings[0].Timestamp) / 1e9;
        }

        /// <summary>
        /// Population variance: squared deviations from the mean divided by the count, not count -
        /// 1. It is only called after a reading has been added, so the count is never zero.
        /// </summary>
        private double GetVariance()
        {
            //take mean acceleration, and deviate
            var mean = GetMeanAcceleration();
            double variance = 0;
            var values = m_readings.Select(r => r.Acceleration).ToList<double>();
           
            foreach (var v in values)
            {
                double deviation = v - mean;
                variance += deviation * deviation;
            }

            return variance / values.Count;
        }
    }
    /// <summary>
    /// One sample: the vector magnitude and its sensor timestamp in nanoseconds.
    /// </summary>
    public class AccelerationReading
    {
        public double Acceleration { get; set; }
        public long Timestamp { get; set; }
    }
}
