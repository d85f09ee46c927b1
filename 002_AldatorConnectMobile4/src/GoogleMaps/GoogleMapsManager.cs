/*
 * Opens a Google Maps directions URL for a destination given either as coordinates or as a
 * postcode, by starting a view intent from the stored context. Both overloads report a failure
 * with an alert and a toast instead of throwing.
 */
using System;
using System.Globalization;
using Android.Content;
using Android.Widget;
using Aldator.Connect.Common;

namespace Aldator.ConnectMobile4.GoogleMaps
{
    public class GoogleMapsManager
    {
        Context m_context = null;

        public GoogleMapsManager(Context context)
        {
            m_context = context;
        }

        public void NavigateToAddress(double lat, double lon)
        {
            try
            {
                // Invariant culture keeps '.' as the decimal mark, so the comma between latitude
                // and longitude stays unambiguous. For example, 51.5 and -0.12 give
                // "daddr=51.5,-0.12" even where the device culture writes "51,5".
                string url = "http://maps.google.com/maps?daddr=" + lat.ToString(CultureInfo.InvariantCulture) + "," + lon.ToString(CultureInfo.InvariantCulture);
                Intent myIntent = new Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(url));
                m_context.StartActivity(myIntent);
            }
            catch(Exception ex)
            {
                AlertHandler.SendAlert(6142, "A problem occurred navigating to an address in GoogleMapsManager with the gps data", ex);
                Toast.MakeText(m_context, "A problem occurred navigating to the address. Please contact support.", ToastLength.Long).Show();
            }
        }
        public void NavigateToAddress(string destinationPostCode)
        {
            try
            {
                // A null or all-space postcode shows a message and returns without starting any
                // activity.
                if (destinationPostCode == null || destinationPostCode.Trim() == "")
                {
                    Toast.MakeText(m_context, "Cannot navigate to this address - there is no postcode.", ToastLength.Long).Show();
                    return;
                }

                // All spaces are removed before the postcode goes into the URL; for example "AB1
                // 2CD" becomes "AB12CD".
                string url = "http://maps.google.com/maps?daddr=" + destinationPostCode.Replace(" ", "");
                Intent myIntent = new Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(url));
                // Whichever installed app handles the URL opens it. A failure to start it is
                // caught below.
                m_context.StartActivity(myIntent);
            }
            catch(Exception ex)
            {
                AlertHandler.SendAlert(6141,"A problem occurred navigating to an address in GoogleMapsManager with the postcode", ex);
                Toast.MakeText(m_context, "A problem occurred navigating to the address. Please contact support.", ToastLength.Long).Show();
            }
        }
    }
}
