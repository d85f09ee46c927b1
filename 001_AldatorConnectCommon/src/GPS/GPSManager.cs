/*
 * Starts and stops a continuous GPSReader and gives callers the newest stored GPS reading. The
 * reader is kept in AppStorage's GPS settings cache instead of a field here, so setup, stop and
 * any other user of that cache share one instance. Setup runs only when the GPS provider is on,
 * location permission is granted and no reader exists yet. GetCurrentGPSLocation reads from
 * TGPSReadingsStorage and applies an age limit. A single LocationManager is fetched lazily from
 * the application context and can be dropped with ResetLocationManager.
 */
using System;
using Android.App;
using Android.Content;
using Android.Locations;

using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Common.Permissions;
using Aldator.Connect.Common.GPS;
using Aldator.Connect.Common.GPS.Internal;

namespace Aldator.Connect.Common.GPS
{
    public class GPSManager
    {
        /// <summary>
        /// Guarded by m_countThreadLock; decrements stop at 0.
        /// </summary>
        private static int m_readingCount = 0;
        private static object m_countThreadLock = new object();
        private static LocationManager m_locationManager;

        #region Properties

        /// <summary>
        /// The getter returns null both when nothing is cached and when the cached object is not a
        /// GPSReader, so both cases count as no reader running.
        /// </summary>
        private static GPSReader m_gpsReader
        {
            get
            {
                Object temp;
                temp = AppStorage.GetAppStorageInstance().GPSSettingsCache.GPSReader;
                if (temp == null || !(temp is GPSReader))
                {
                    return null;
                }
                else
                {
                    return (GPSReader)temp;
                }
            }
            set
            {
                AppStorage.GetAppStorageInstance().GPSSettingsCache.GPSReader = value;
            }
        }

        public static GPSReader GPSReader
        {
            get { return m_gpsReader; }
        }

        #endregion


        #region Implementation

        public static void SetUpContinuousReadings(int interval, Context context)
        {
            // The checks run in order: provider enabled, then permission, then existing reader.
            // Any failed check returns without starting a reader.
            if (!GPSManager.IsGPSEnabled.IsGPSAllowed())
            {
                return;
            }

             // Ask for Permissions if necessary
            if (!PermissionManager.CheckPermission(AppStorage.GetAppStorageInstance().ContextManager.CurrentContext, 
                                                    Android.Manifest.Permission.AccessFineLocation, 
                                                    1))
            {
                // CheckPermission receives request code 1 and the current context. When it returns
                // false nothing starts, and a later call checks again.
                return;
            }

            if (m_gpsReader != null)
            {
                // A reader that is already running keeps its interval. A new interval takes effect
                // only after StopContinuousReadings.
                return;
            }

            m_gpsReader = new GPSReader();
            m_gpsReader.SetUpContinuousGPS(interval);
        }

        public static void StopContinuousReadings()
        {
            if (m_gpsReader != null)
            {
                // Asks the reader's looper to quit, then clears the cache entry so the next setup
                // creates a fresh reader.
                m_gpsReader.RequestQuitLooper();
                m_gpsReader = null;
            }
        }

        private static void IncrementReadingCount()
        {
            // The lock object is recreated if it is null, so the lock never receives null.
            if (m_countThreadLock == null)
            {
                m_countThreadLock = new object();
            }

            lock (m_countThreadLock)
            {
                m_readingCount++;
            }
        }

        private static void DecrementReadingCount()
        {
            if (m_countThreadLock == null)
            {
                m_countThreadLock = new object();
            }

            lock (m_countThreadLock)
            {
                m_readingCount--;
                // A decrement at 0 stays at 0, so extra decrements never make the count negative.
                if (m_readingCount < 0)
                {
                    m_readingCount = 0;
                }
            }
        }

        private static int GetReadingCount()
        {
            if (m_countThreadLock == null)
            {
                m_countThreadLock = new object();
            }

            lock (m_countThreadLock)
            {
                return m_readingCount;
            }
        }

        /// <summary>
        /// Gets the current GPS location
        /// </summary>
        /// <param name="cutOffSeconds">The gps readings can tak etime. This is dtcurrent - readingdt</param>
        /// <param name="getanyway">this means in the above scenario it defaults to the reading returning the last good reading rather than null</param>
        /// <returns></returns>
        public static TGPSReading GetCurrentGPSLocation(int cutOffSeconds, bool getanyway = false)
        {
            TGPSReading reading = null;
            try
            {
                TGPSReading lastReading = TGPSReadingsStorage.Instance.GetLastGPSReading();
                if (lastReading != null)
                {
                    if (getanyway)
                    {
                        reading = lastReading;
                    }
                    else
                    {
                        // The age is in whole seconds, truncated by the int cast. With
                        // cutOffSeconds 30, a reading 30.9 s old gives 30 and is returned, while
                        // one 45 s old is logged and null is returned. getanyway skips this test,
                        // but the result is still null when no reading is stored.
                        int difference = (int)(TConverting.GetCurrentDT() - lastReading.ReadDTInternal).TotalSeconds;
                        if (difference <= cutOffSeconds)
                        {
                            reading = lastReading;
                        }
                        else
                        {
                            Log.WriteLog("GetCurrentGPSLocation could not return reading in requested age " +
                                            TConverting.GetCurrentDT().ToString() + " " +
                                            lastReading.ReadDTInternal.ToString() + " " +
                                            difference.ToString(), ELogType.Info);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Exceptions are reported as alert 6023, and the method returns whatever reading
                // was set before the failure, normally null.
                AlertHandler.SendAlert(6023, "A problem occurred getting the GPS location", ex, AlertHandler.AlertType.Normal);
            }

            return reading;
        }

        private static Location GetLastLocation()
        {
            Location reading = null;
            LocationManager locMgr = GetLocationManager();
            if (locMgr != null)
            {
                // Uses the GPS provider only. The result is null when there is no fix or no
                // manager.
                reading = locMgr.GetLastKnownLocation(LocationManager.GpsProvider);
            }
            return reading;
        }

        public static LocationManager GetLocationManager()
        {
            if (m_locationManager == null)
            {
                // Cached after the first fetch. ResetLocationManager sets it to null so the next
                // call fetches it again.
                m_locationManager = (LocationManager)Android.App.Application.Context.GetSystemService(Context.LocationService);
            }
            return m_locationManager;
        }

        public static void ResetLocationManager()
        {
            m_locationManager = null;
        }

        public static class IsGPSEnabled
        {

            /// <summary>
            /// Returns whether the GPS provider is switched on and logs the result. If the check
            /// throws, the error is logged and false is returned.
            /// </summary>
            private static bool WorkOutIfGPSIsEnabled()
            {
                bool isEnabled = false;
                try
                {
                    isEnabled = GPSManager.GetLocationManager().IsProviderEnabled(LocationManager.GpsProvider);
                    Log.WriteLog("WorkOutIfGPSEnabled resulted in [" + isEnabled.ToString() + "]", ELogType.Info);
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog(ex);
                }

                return isEnabled;
            }

            /// <summary>
            /// Uses the same provider check as above. False means SetUpContinuousReadings will not
            /// start a reader.
            /// </summary>
            public static bool IsGPSAllowed()
            {
                bool isEnabled = false;
                try
                {
                    isEnabled = GPSManager.GetLocationManager().IsProviderEnabled(LocationManager.GpsProvider);
                    Log.WriteLog("IsGPSAllowed resulted in [" + isEnabled.ToString() + "]", ELogType.Info);
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog(ex);
                }

                return isEnabled;
            }
        }
        #endregion

    }
}
