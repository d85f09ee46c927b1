// Stand-in for Android: Android.Locations.Geocoder and Address. The phone has no geocoding service,
// so a look-up fails as Android's does without one (IOException "Service not Available").
using System.Collections.Generic;
using Android.Content;

namespace Android.Locations
{
    public sealed class Geocoder : Java.Lang.Object
    {
        /// <summary>
        /// The context and locale are ignored here.
        /// </summary>
        public Geocoder(Context context, Java.Util.Locale locale)
        {
        }

        public IList<Address> GetFromLocationName(string locationName, int maxResults)
        {
            throw new Java.IO.IOException("Service not Available");
        }

        public IList<Address> GetFromLocationName(string locationName, int maxResults, double lowerLeftLatitude, double lowerLeftLongitude,
            double upperRightLatitude, double upperRightLongitude)
        {
            throw new Java.IO.IOException("Service not Available");
        }
    }

    public class Address : Java.Lang.Object
    {
        private readonly List<string> m_lines = new List<string>();

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public string Thoroughfare { get; set; }

        public string FeatureName { get; set; }

        public string AdminArea { get; set; }

        public string Locality { get; set; }

        public string PostalCode { get; set; }

        public int MaxAddressLineIndex
        {
            get { return m_lines.Count - 1; }
        }

        public string GetAddressLine(int index)
        {
            // A negative index gives null here, whereas Android's Address throws
            // IllegalArgumentException.
            return index >= 0 && index < m_lines.Count ? m_lines[index] : null;
        }
    }
}
