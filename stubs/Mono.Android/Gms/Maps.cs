// Stand-in for Google Play services Maps (Xamarin.GooglePlayServices.Maps). A map fragment shows a
// map view listing the map's markers (title and position) and where the camera looks; a tap on a
// marker's line is a tap on the marker.
using System.Collections.Generic;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.Widget;

namespace Android.Gms.Maps
{
    public interface IOnMapReadyCallback : Android.Runtime.IJavaObject
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public class MapFragment : Fragment
    {
        private GoogleMap m_map;

        private MapFragment()
        {
        }

        public static MapFragment NewInstance()
        {
            return new MapFragment();
        }

        internal override Android.Views.View CreateView(Context context)
        {
            if (m_map == null)
            {
                m_map = new GoogleMap(context);
            }
            return m_map.View;
        }

        /// <summary>The map is handed over on the UI thread once the fragment is shown.</summary>
        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            Android.Host.Phone.Post(() =>
            {
                if (m_map == null)
                {
                    m_map = new GoogleMap(Android.Host.Phone.Application);
                }
                callback.OnMapReady(m_map);
            });
        }
    }

    public static class MapsInitializer
    {
        public static int Initialize(Context context)
        {
            // Always 0 here and nothing is set up, while the real call reports a status code after
            // it initialises the maps library.
            return 0;
        }
    }

    public sealed class GoogleMap : Java.Lang.Object
    {
        private readonly LinearLayout m_view;
        private readonly TextView m_camera;
        private IOnMarkerClickListener m_markerClick;

        internal GoogleMap(Context context)
        {
            m_view = new LinearLayout(context) { Orientation = Orientation.Vertical };
            m_camera = new TextView(context) { Text = "map" };
            m_view.AddView(m_camera);
        }

        internal Android.Views.View View
        {
            get { return m_view; }
        }

        public Marker AddMarker(MarkerOptions options)
        {
            var line = new TextView(m_view.Context);
            var marker = new Marker(options, line);
            line.Click += (sender, e) =>
            {
                if (m_markerClick != null)
                {
                    // The listener's result is ignored in this stub; on Google Maps, false also
                    // lets the default behaviour run, centring the camera and opening the marker's
                    // info window.
                    m_markerClick.OnMarkerClick(marker);
                }
            };
            m_view.AddView(line);
            return marker;
        }

        public void AnimateCamera(CameraUpdate update)
        {
            m_camera.Text = "map at " + update.Target + ", zoom " + update.Zoom.ToString(CultureInfo.InvariantCulture);
        }

        public void Clear()
        {
            while (m_view.ChildCount > 1)
            {
                m_view.RemoveViewAt(1);
            }
        }

        public void SetOnMarkerClickListener(IOnMarkerClickListener listener)
        {
            m_markerClick = listener;
        }

        public interface IOnMarkerClickListener : Android.Runtime.IJavaObject
        {
            bool OnMarkerClick(Marker marker);
        }
    }

    public sealed class CameraUpdate : Java.Lang.Object
    {
        internal CameraUpdate(LatLng target, float zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        internal LatLng Target { get; private set; }

        internal float Zoom { get; private set; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewLatLngZoom(LatLng latLng, float zoom)
        {
            return new CameraUpdate(latLng, zoom);
        }
    }
}

namespace Android.Gms.Maps.Model
{
    public sealed class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; private set; }

        public double Longitude { get; private set; }

        public override string ToString()
        {
            return Latitude.ToString(CultureInfo.InvariantCulture) + "," + Longitude.ToString(CultureInfo.InvariantCulture);
        }
    }

    public sealed class MarkerOptions : Java.Lang.Object
    {
        internal LatLng Position;
        internal string Title;

        public MarkerOptions()
        {
        }

        public MarkerOptions SetPosition(LatLng latlng)
        {
            Position = latlng;
            return this;
        }

        public MarkerOptions SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public MarkerOptions SetIcon(BitmapDescriptor icon)
        {
            // The icon is ignored in this stub, while Google Maps draws the marker with it.
            return this;
        }
    }

    public sealed class Marker : Java.Lang.Object
    {
        private readonly TextView m_line;
        private readonly LatLng m_position;
        private string m_title;

        internal Marker(MarkerOptions options, TextView line)
        {
            m_line = line;
            m_position = options.Position;
            Title = options.Title;
        }

        public string Title
        {
            get { return m_title; }
            set
            {
                m_title = value;
                m_line.Text = "marker " + (m_title ?? "") + " at " + m_position;
            }
        }
    }

    public sealed class BitmapDescriptor : Java.Lang.Object
    {
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromBitmap(Android.Graphics.Bitmap image)
        {
            return new BitmapDescriptor();
        }
    }
}

namespace Android.Gms.Common
{
    /// <summary>The phone has Google Play services.</summary>
    public class GoogleApiAvailability : Java.Lang.Object
    {
        private static readonly GoogleApiAvailability s_instance = new GoogleApiAvailability();

        public static GoogleApiAvailability Instance
        {
            get { return s_instance; }
        }

        public int IsGooglePlayServicesAvailable(Context context)
        {
            // Always Success in this stub, whatever the device, while the real check reports
            // missing, disabled or outdated services.
            return ConnectionResult.Success;
        }
    }

    public static class ConnectionResult
    {
        public const int Success = 0;
    }
}
