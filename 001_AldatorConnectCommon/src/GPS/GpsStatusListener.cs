using System;
using Android.Locations;
using System.Linq;
using System.Text;
using Aldator.Common;

namespace Aldator.Connect.Common.GPS
{
    /// <summary>
    /// implemented for api &lt; 24
    /// </summary>
    public class GpsStatusListener : Java.Lang.Object, GpsStatus.IListener
    {
        /// <summary>
        /// Pre-API 24 path; only satellite status and first-fix events read the satellite list,
        /// other events are ignored.
        /// </summary>
        public void OnGpsStatusChanged(GpsEvent e)
        {
            try
            {
                if (e == GpsEvent.SatelliteStatus || e == GpsEvent.FirstFix)
                {
                    //Android documentation states that GpsStatus.Listener is deprecated, should listen for GnssStatus.Callback instead - the problem with that is that GnssStatus (callback) is only available from api 24 onwards
                    LocationManager lManager = GPSManager.GetLocationManager();

                    if (lManager != null)
                    {
                        // Passing null makes the manager allocate a new GpsStatus on each call.
                        GpsStatus status = lManager.GetGpsStatus(null);

                        if (status != null)
                        {
                            int stNumSatellites = 0;
                            int stNoConnected = 0;

                            StringBuilder sb = new StringBuilder();

                            // Each satellite is appended as prn,snr,usedInFix followed by a
                            // semicolon; the counts and text are local only.
                            foreach (GpsSatellite satellite in status.Satellites.ToEnumerable())
                            {
                                stNumSatellites++;

                                bool IsInUse = satellite.UsedInFix();
                                if (IsInUse)
                                {
                                    stNoConnected++;
                                }

                                sb.Append(satellite.Prn.ToString() + "," + satellite.Snr.ToString() + "," + IsInUse.ToString() + ";");
                                //int prn: Returns the PRN (pseudo-random number) for the satellite.
                                //float snr: Returns the signal to noise ratio for the satellite.
                                //bool usedInFix (): Check whether the satellite was used by the GPS engine when calculating the most recent GPS fix.
                            }

                        }
                        else
                        {
                            Log.WriteLog("GPSStatus returned null", ELogType.Debug);
                        }
                    }
                    else
                    {
                        Log.WriteLog("LocationManager returned null", ELogType.Debug);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("OnGpsStatusChanged crashed", ELogType.Debug);
                Log.WriteErrorLog(ex);
                AlertHandler.SendAlert(6482, "OnGpsStatusChanged crashed", ex, AlertLevel.Lev4);
            }
        }
    }
}
