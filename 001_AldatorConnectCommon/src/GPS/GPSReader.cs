/*
 * Runs a blocking Android location loop on the calling thread and turns GPS fixes into stored
 * readings. SetUpContinuousGPS rounds the interval down to whole minutes, registers a
 * satellite-status listener for the API level, requests GPS updates and blocks in Looper.Loop.
 * Android then calls OnLocationChanged on that looper, which records the last reading and saves it
 * through TGPSReadingsStorage when enough time has passed since the previous save. The loop ends
 * inside OnLocationChanged once StopGPSReadings is set or GPSManager.GPSReader refers to another
 * reader.
 */
using System;
using Android.Locations;
using Aldator.Connect.Common;
using Android.OS;
using Android.Runtime;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common.GPS.Internal;


namespace Aldator.Connect.Common.GPS
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class GPSReader : Java.Lang.Object, ILocationListener
    {
        #region Interface Location Members

        private Handler m_handler;
        private bool m_isOneOffReading;
        private GnssStatusListener m_gnssListener;
        private GpsStatusListener m_gpsListener;
        /// <summary>
        /// Interval in seconds after ValidateInterval, so always a whole number of minutes; it
        /// gates both the skipped updates and the saves.
        /// </summary>
        private int m_originalInterval;

        private bool m_hasReadingBeenFound;
        public TGPSReading ReadingValue;
        private const string GPS_ON_SYSDIR_KEY = "gps.turnedon";

        private DateTime m_dtLastOneOffReading;
        /// <summary>
        /// Static, so the last save time carries over to a replacement reader and the new one does
        /// not save again too soon.
        /// </summary>
        private static DateTime m_lastReadingDT;

        public bool IsOneOffReading
        {
            get
            {
                return m_isOneOffReading;
            }
            set
            {
                m_isOneOffReading = value;
            }
        }

        /// <summary>
        /// Needs a thread without a looper, since Looper.Prepare throws otherwise, and does not
        /// return until the looper quits. Updates are requested at the raw interval (at least 10 s)
        /// while filtering uses the rounded one: an interval of 90 asks for updates every 90 s but
        /// filters by 60.
        /// </summary>
        public void SetUpContinuousGPS(int interval)
        {
            m_originalInterval = ValidateInterval(interval);

            Looper.Prepare();

            var lm = GPSManager.GetLocationManager();

            if ((int)Build.VERSION.SdkInt < 24)
            {
                m_gpsListener = new GpsStatusListener();
                lm.AddGpsStatusListener(m_gpsListener);
            }
            else
            {
                m_gnssListener = new GnssStatusListener();
                lm.RegisterGnssStatusCallback(m_gnssListener);
            }



            m_handler = new Handler();
            m_handler = new Handler(Looper.MainLooper);

            if (interval < 10)
            {
                interval = 10;
            }

            // Without a looper argument, Android delivers the updates on this thread's looper, so
            // they arrive only while Loop runs.
            lm.RequestLocationUpdates(LocationManager.GpsProvider, 1000 * interval, 0, this);

            //Blocks thread - otherwise setting request locations updates seems to do nothing
            Looper.Loop();
        }

        /// <summary>
        /// Rounds down to a multiple of 60: 150 gives 120 and 60 stays 60. Anything from 0 to 59
        /// gives 0, and with that no update is skipped and every reading is saved.
        /// </summary>
        private int ValidateInterval (int interval)
        {
            int originalInterval = interval;
            
            // Make sure the interval is a multiple of 60 seconds
            if (interval%60 != 0)
            {
                interval = 60 * (interval / 60);
            }

            Log.WriteLog("GPS interval of ["+originalInterval+"] seconds validated to [" + interval + "] seconds", ELogType.Debug);
            return interval;
        }

        public GPSReader()
        {

        }

        public bool HasReadingBeenFound
        {
            get { return m_hasReadingBeenFound; }
            set { m_hasReadingBeenFound = value; }
        }

        /// <summary>
        /// Kept in shared preferences under GPS_ON_SYSDIR_KEY with false as the default, so it
        /// applies to every reader. RequestQuitLooper sets it, and the loop stops only at the next
        /// location update.
        /// </summary>
        public static bool StopGPSReadings
        {
            get
            {
                AppStorage cache = AppStorage.GetAppStorageInstance();
                return cache.SharedPreferencesManager.GetBool(GPS_ON_SYSDIR_KEY, false);
            }
            set
            {
                AppStorage cache = AppStorage.GetAppStorageInstance();
                cache.SharedPreferencesManager.PutBool(GPS_ON_SYSDIR_KEY, value);

                Log.WriteLog("StopGPSReadings set to ["+value.ToString()+"]", ELogType.Debug);
            }
        }
        #endregion

        #region ILocationListener Members

        public void OnLocationChanged(Location location)
        {
            try
            {
                GPSReader currentGPSReader = GPSManager.GPSReader;
                // Another reader registered in GPSManager makes this one stale, so it removes its
                // updates and ends its loop without recording anything.
                if ((currentGPSReader!=null) && (currentGPSReader!=this))
                {
                    QuitLooperInGPSThread();
                    return;
                }

                if (GPSReader.StopGPSReadings)
                {
                    Log.WriteLog("GPS Reader location updated - stopping gps readings", ELogType.Debug);
                    this.QuitLooperInGPSThread();
                    return;
                }

                // Updates within m_originalInterval seconds of the last one-off reading are
                // dropped: with 60 and a one-off at 10:00:00, an update at 10:00:40 is skipped.
                // m_dtLastOneOffReading starts at DateTime.MinValue, so nothing is skipped before
                // the first one-off.
                if (!this.IsOneOffReading)
                {
                    if ((DateTime.Now - m_dtLastOneOffReading).TotalSeconds < m_originalInterval)
                    {
                        Log.WriteLog("GPS Reader location updated - no reading required", ELogType.Debug);
                        return;
                    }
                }

                TGPSReading reading = new TGPSReading();

                reading.Latitude = location.Latitude;
                reading.Longitude = location.Longitude;
                reading.ReadDT = TConverting.ConvertUTCTime(location.Time);

                reading.ReadDTInternal = TConverting.GetCurrentDT();

                Log.WriteLog("GPS Reader location updated ["+ reading.Latitude + "," + reading.Longitude + "]", ELogType.Debug);

                bool directRead = false;

                TGPSReadingsStorage.Instance.SetLastGPSReading(reading);
                

                // m_lastReadingDT advances after every save attempt, duplicate or not.
                if (DoesReadingNeedToBeSaved(reading.ReadDT, m_lastReadingDT, m_originalInterval))
                {
                    TGPSReadingsStorage.Instance.AddGPSReading(reading, out directRead);
                    m_lastReadingDT = reading.ReadDT;
                }

                ReadingValue = reading;
                HasReadingBeenFound = true;

                if (this.IsOneOffReading)
                {
                    m_dtLastOneOffReading = DateTime.Now;
                    this.IsOneOffReading = false;
                }

                if (directRead)
                {
                    Log.WriteLog("Duplicate GPS reading detected", ELogType.Debug);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5969,"A problem occurred in OnLocationChanged", ex);
            }
        }

        /// <summary>
        /// Saves when more than originalInterval seconds have passed, or when the two times fall in
        /// clock minutes at least originalInterval/60 apart. With 60, a last reading at 10:00:50
        /// and a new one at 10:01:20 are only 30 s apart but one minute apart after truncation, so
        /// the new one is saved. The first reading is compared with DateTime.MinValue and is always
        /// saved.
        /// </summary>
        private bool DoesReadingNeedToBeSaved (DateTime readDT, DateTime lastReadingDT,int originalInterval)
        {
            if ((readDT - lastReadingDT).TotalSeconds > originalInterval)
            {
                return (true);
            }

            int minutes = originalInterval / 60;

            DateTime readMinute = readDT.AddTicks(-(readDT.Ticks % TimeSpan.TicksPerMinute));
            DateTime lastReadingMinute = lastReadingDT.AddTicks(-(lastReadingDT.Ticks % TimeSpan.TicksPerMinute));

            if ((readMinute - lastReadingMinute).TotalMinutes >= minutes)
                return true;

            return (false);
        }

        /// <summary>
        /// Must run on the GPS thread: it quits Looper.MyLooper(), which is what lets Looper.Loop
        /// in SetUpContinuousGPS return. Updates and the status listener are removed first.
        /// </summary>
        private void QuitLooperInGPSThread()
        {
            Log.WriteLog("Quitting GPS Reader", ELogType.Debug);

            var locMgr = GPSManager.GetLocationManager();

            if (locMgr!= null)
            {
                locMgr.RemoveUpdates(this);

                if ((int)Build.VERSION.SdkInt < 24)
                {
                    if (m_gpsListener != null)
                    {
                        locMgr.RemoveGpsStatusListener(m_gpsListener);
                        m_gpsListener = null;
                    }
                }
                else
                {
                    if (m_gnssListener != null)
                    {
                        locMgr.UnregisterGnssStatusCallback(m_gnssListener);
                        m_gnssListener = null;
                    }
                }
            }

            Looper currentLooper = Looper.MyLooper();

            if (currentLooper!=null)
            {
                currentLooper.Quit();
                currentLooper.Dispose();
                currentLooper = null;
            }
        }

        public void RequestQuitLooper()
        {
            GPSReader.StopGPSReadings = true;
        }

        public void OnProviderDisabled(string provider)
        {
        }

        public void OnProviderEnabled(string provider)
        {
        }

        public void OnStatusChanged(string provider, Availability status, Bundle extras)
        {

        }

        #endregion



    }
}
