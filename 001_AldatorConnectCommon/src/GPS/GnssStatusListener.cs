using System;
using Android.Locations;
using System.Text;
using System.Linq;
using Aldator.Common.DataStorage;
using Aldator.Common;

namespace Aldator.Connect.Common.GPS
{
    /// <summary>
    /// Implemented for Android 7 onwards. See:
    ///    https://developer.android.com/reference/android/location/GnssStatus.Callback
    /// Also, see Android Developer:
    ///    https://developer.android.com/guide/topics/sensors/gps
    /// </summary>
    public class GnssStatusListener : GnssStatus.Callback
    {
        /// <summary>
        /// Lowercase name that does not override the Java callback method, so the platform may
        /// never call it; the counts and text built here are not stored anywhere.
        /// </summary>
        public void onSatelliteStatusChanged(GnssStatus status)
        {
                //called when the system detects a change in status of the GNSS/GPS satellites in view.
                try
                {
                    if (status != null)
                    {
                        int stConnectedSatellites = 0;

                        StringBuilder sb = new StringBuilder();
                        // Satellites are indexed 0 to SatelliteCount-1; each entry is appended as
                        // svid,cn0,usedInFix followed by a semicolon.
                        for (int i = 0; i < status.SatelliteCount; i++)
                        {
                            if (status.UsedInFix(i))
                            {
                                stConnectedSatellites++;
                            }
                            sb.Append(status.GetSvid(i).ToString() + "," + status.GetCn0DbHz(i).ToString() + "," + status.UsedInFix(i).ToString() + ";");
                            //int svid: Returns the space vehicle id of the given satellite.
                            // A satellite space vehicle ID identifies a specific satellite, which will always be in the
                            //range 0 to 255 for GPS, GLONASS, and QZSS.
                            //float getCn0DbHz(int satelliteIndex): Retrieves the carrier-to-noise density in dB-Hz of the signal to the specified satellite.
                            //bool usedInFix(int satelliteIndex): Returns true if the given satellite was used to compute the most recent fix.
                        }
                    }
                }
            catch (Exception ex)
            {

                Log.WriteLog("onSatelliteStatusChanged crashed", ELogType.Debug);
                Log.WriteErrorLog(ex);
                AlertHandler.SendAlert(6482, "onSatelliteStatusChanged crashed", ex, AlertLevel.Lev4);
            }
        }
    }
}
