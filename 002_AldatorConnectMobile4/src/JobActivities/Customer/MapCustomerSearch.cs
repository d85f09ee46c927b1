/*
 * Lets the user type a place name, geocodes it on a background thread and shows the matches both
 * as numbered map markers and as a list, nearest first from the device's GPS position or a fixed
 * fallback point. Setup runs in stages: OnCreate defers ArrangeImageView, which sizes the views,
 * wires the search icon and adds the map fragment; GetMapAsync then calls OnMapReady, which defers
 * Zoom to register the marker listener and centre the camera. Tapping a row or a marker highlights
 * the same row through the shared m_previouslyHighlightedView and the adapter's Tag values. OK
 * turns the tapped address into a CustomerProperty kept in ObjectStorer under m_guid, opens
 * AddNewCustomer, and returns that guid to the caller only if the child activity reports OK.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;
using Android.Gms.Maps;
using Java.Util;
using Android.Gms.Maps.Model;
using Android.Locations;
using System.Text;
using Aldator.Common;
using System.Threading;
using System.Linq;
using Android.Graphics;
using Android.Runtime;
using Aldator.ConnectMobile4.Support;

namespace Aldator.ConnectMobile4.JobActivities.Customer
{
	/// <summary>
	/// The activity is its own map-ready callback and marker-click listener, so `this` is what
	/// ArrangeImageView and Zoom pass to the map.
	/// </summary>
	[Activity(Label = "Map Search")]
	public class MapCustomerSearch : BaseListActivity, GoogleMap.IOnMarkerClickListener, IOnMapReadyCallback
	{
        private MapFragment m_myMapFragment;
        private GoogleMap m_map;
        private ImageView m_searchImageView;
        private EditText m_filter;
        /// <summary>
        /// Matches in ascending distance order; a list position, an adapter row and an index into
        /// this list all refer to the same address.
        /// </summary>
        private List<AddressContainer> m_results;
        /// <summary>
        /// Set only by a list-row tap and cleared at the start of each search; ProcessOK refuses to
        /// continue while it is null.
        /// </summary>
        private AddressContainer m_selectedItem;
        private MapSearchListAdapter m_adapter;
        /// <summary>
        /// Public so the adapter's GetView can record the row it draws highlighted; HighlightView
        /// resets this view to white before highlighting another.
        /// </summary>
        public View m_previouslyHighlightedView;
        /// <summary>
        /// Key returned by ObjectStorer.AddData, held from StartActivityForResult until
        /// OnActivityResult either returns it or removes the stored object.
        /// </summary>
        private string m_guid;
        /// <summary>
        /// Starts true to match the checked "√ Limit by Location" menu title; it is read only when
        /// the next search starts.
        /// </summary>
        private bool m_limitResultsGeographically = true;

        public MapCustomerSearch()
            : base()
        {
            IsJobDataLoaded = true;
        }

		protected override void OnCreate(Bundle bundle)
		{
            try
            {
                base.OnCreate(bundle);
                SetContentView(Resource.Layout.mapcustomersearch);

                m_filter = FindViewById<EditText>(Resource.Id.brarito_mapcustomerfilterbox);
                m_searchImageView = FindViewById<ImageView>(Resource.Id.brarito_mapcustomerfilterimageview);

                ListView.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs>(ListView_ItemClick);

                // Runs ArrangeImageView after 300 ms, by which time the layout has been measured
                // and m_filter.Height is no longer zero.
                new Pause(300, new Aldator.Common.Pause.CallBack(ArrangeImageView), this).PauseOnAnotherThread();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6590, "A problem occurred in MapCustomerSearch.OnCreate", ex, 2);
            }
		}

        /// <summary>
        /// Uses e.Position directly as an index into m_results, which holds because the adapter is
        /// built from that same list.
        /// </summary>
        private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            m_selectedItem = m_results[e.Position];
            HighlightView(e.View, e.Position);

            float zoomLvl = 10;
            LatLng k = new LatLng(m_selectedItem.Address.Latitude, m_selectedItem.Address.Longitude);
            m_map.AnimateCamera(CameraUpdateFactory.NewLatLngZoom(k, zoomLvl));            
        }

        /// <summary>
        /// Sets the adapter's HighlightedIndex so rows rebuilt during scrolling keep the highlight,
        /// resets the previous row to white with Tag "N", and marks this row gray with Tag "Y". The
        /// cast assumes every row is a LinearLayout.
        /// </summary>
        private void HighlightView(View view, int position)
        {
            LinearLayout layout = (LinearLayout)view;

            m_adapter.HighlightedIndex = position;

            if (m_previouslyHighlightedView != null)
            {
                m_previouslyHighlightedView.SetBackgroundColor(Android.Graphics.Color.White);
                m_previouslyHighlightedView.Tag = "N";
                m_previouslyHighlightedView = null;
            }

            layout.SetBackgroundColor(Android.Graphics.Color.Gray);
            view.Tag = "Y";
            m_previouslyHighlightedView = layout;
        }

        private void searchButton_Click(object sender, EventArgs e)
        {
            // Blocks only an exactly empty box; text made of spaces still goes to the geocoder.
            if (m_filter.Text == "")
            {
                Toast.MakeText(this, "You must enter some text", ToastLength.Short).Show();
                return;
            }

            InputMethodManager imm = (InputMethodManager)this.GetSystemService(Context.InputMethodService);
            imm.HideSoftInputFromWindow(m_filter.WindowToken, 0);

            // Geocoding and the GPS lookup block, so the search runs on a new thread and touches
            // the map and list only through RunOnUiThread.
            Thread t = new Thread(new ThreadStart(Search));
            t.Start();            
        }

        private void Search()
        {
            try
            {
                Thread.Sleep(500);

                Aldator.Common.Processing.Setup(3);
                Aldator.Common.Processing.Update("Searching..");

                Geocoder gc = new Geocoder(this, Locale.Uk);
                IList<Address> results = null;
                // Clears the selection so OK cannot submit an address from an earlier search.
                m_selectedItem = null;                

                // Removes all markers, including the "Current Position" marker added by Zoom.
                RunOnUiThread(delegate
                {
                    m_map.Clear();
                });

                Thread.Sleep(100);

                // Fallback origin used for distance sorting when no GPS reading comes back.
                double lat = 52.189659;
                double lon = -2.215898;

                Aldator.Connect.Common.GPS.TGPSReading reading = Aldator.Connect.Common.GPS.GPSManager.GetCurrentGPSLocation(300, false);
                if (reading != null)
                {
                    lat = reading.Latitude;
                    lon = reading.Longitude;
                }

                string loc = m_filter.Text;

                // The bounding box is used only with a real reading; with the fallback origin the
                // search is unbounded.
                if (m_limitResultsGeographically && reading != null)
                {
                    // The radius is in degrees on each side. For example, a reading at latitude
                    // 52.0 gives a box from 51.99 to 52.01, about 1.1 km either way in latitude.
                    double radius = 0.01;

                    double LowerLeftLatitude = lat - radius;
                    double UpperRightLatitude = lat + radius;
                    double UpperRightLongitude = lon + radius;
                    double LowerLeftLongitude = lon - radius;

                    results = gc.GetFromLocationName(loc, 100, LowerLeftLatitude, LowerLeftLongitude, UpperRightLatitude, UpperRightLongitude);
                }
                else
                {
                    results = gc.GetFromLocationName(loc, 100);
                }

                List<AddressContainer> found = new List<AddressContainer>();

                if (results != null && results.Count > 0)
                {
                    foreach (Address address in results)
                    {
                        // Each match gets its great-circle distance in km from the origin chosen
                        // above.
                        found.Add(new AddressContainer() { Address = address, Distance = GetDistance(lat, lon, address.Latitude, address.Longitude) });
                    }

                    // Sorts nearest first, so Order 1 and found[0] are the closest match.
                    found = found.OrderBy(c => c.Distance).ToList();

                    RunOnUiThread(delegate
                    {
                        // Orders are numbered on the UI thread as the markers are drawn. Each
                        // marker's title is its number, which OnMarkerClick uses to find the
                        // address again.
                        int currentOrder = 0;
                        foreach (AddressContainer addressContainer in found)
                        {
                            currentOrder++;
                            addressContainer.Order = currentOrder;                            

                            MarkerOptions position1 = new MarkerOptions();
                            position1.SetPosition(new LatLng(addressContainer.Address.Latitude, addressContainer.Address.Longitude));                            
                            position1.SetIcon(BitmapDescriptorFactory.FromBitmap(WriteTextOnDrawable(Resource.Drawable.mapmarkererrorblue, currentOrder.ToString())));

                            Marker m = m_map.AddMarker(position1);
                            m.Title = currentOrder.ToString();
                            addressContainer.Marker = m;
                        }

                        float zoomLvl = 10;
                        // found has at least one entry in this branch, so the camera can move to
                        // the nearest match.
                        LatLng kLatLng = new LatLng(found[0].Address.Latitude, found[0].Address.Longitude);
                        m_map.AnimateCamera(CameraUpdateFactory.NewLatLngZoom(kLatLng, zoomLvl));
                    });

                    Thread.Sleep(200);                    
                }
                else
                {
                    RunOnUiThread(delegate
                    {
                        Toast.MakeText(this, "Could not find any results with this data", ToastLength.Long).Show();
                    });
                }

                // Runs on success and on no results alike, so an empty search replaces the old
                // list with an empty one. Passing 0 makes GetView draw row 0 gray, although
                // m_selectedItem stays null until a row is tapped.
                RunOnUiThread(delegate
                {
                    m_results = found;
                    List<AddressContainer> customerList = m_results;
                    m_adapter = new MapSearchListAdapter(this, customerList, 0);
                    ListAdapter = m_adapter;
                });
            }
            catch (Exception ex)
            {
                Log.WriteErrorLog(ex);

                RunOnUiThread(delegate
                {
                    Toast.MakeText(this, "Could not find any results: " + ex.Message, ToastLength.Long).Show();
                    // On an error the list is emptied by setting a null adapter.
                    m_adapter = null;
                    ListAdapter = m_adapter;
                });
            }
            finally
            {
                // Closes the progress display opened by Processing.Setup whether the search
                // succeeded, found nothing or threw.
                Aldator.Common.Processing.Complete();
            }
        }

        /// <summary>
        /// Finds the address whose marker title equals the tapped marker's number; titles are
        /// unique within one search, and "Current Position" matches none. The index is checked
        /// against Views, which holds only rows GetView has built. This highlights and scrolls to
        /// the row but leaves m_selectedItem unchanged. Returning true consumes the tap, so the
        /// map's default info window and camera move do not happen.
        /// </summary>
        public bool OnMarkerClick(Marker marker)
        {
            try
            {
                if (m_results != null)
                {
                    AddressContainer match = m_results.SingleOrDefault(m => m.Marker.Title == marker.Title);

                    if (match != null && m_adapter != null)
                    {
                        int index = m_results.IndexOf(match);

                        if (index > -1 && index < m_adapter.Views.Count)
                        {
                            HighlightView(m_adapter.Views[index], index);
                            ListView.SetSelection(index);
                        }
                    }
                }              

                return true;
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6981, "A problem occurred in MapCustomerSearch.OnMarkerClick", ex, 2);
                return false;
            }
        }

        /// <summary>
        /// Menu items are told apart by their title strings in OnMenuItemSelected. The "√" prefix
        /// carries the on/off state of the location limit.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            menu.Add("OK").SetShowAsActionFlags(ShowAsAction.Always);
            menu.Add("√ Limit by Location");

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            if (item.TitleFormatted.ToString() == "OK")
            {
                ProcessOK();
            }
            else if (item.TitleFormatted.ToString().Contains("Limit by Location"))
            {
                ProcessFlipResultsGeographically(item);
            }

            return base.OnMenuItemSelected(featureId, item);
        }

        /// <summary>
        /// Keeps the flag and the title in step: a title with "√" means the limit is on, so a tap
        /// turns it off and removes the mark, and the reverse.
        /// </summary>
        private void ProcessFlipResultsGeographically(IMenuItem item)
        {
            if (item.TitleFormatted.ToString().Contains("√"))
            {
                m_limitResultsGeographically = false;
                item.SetTitle("Limit by Location");
            }
            else
            {
                m_limitResultsGeographically = true;
                item.SetTitle("√ Limit by Location");
            }
        }

        /// <summary>
        /// Builds a new, active customer from the selected geocoder Address, including street,
        /// town, postcode and coordinates.
        /// </summary>
        private void ProcessOK()
        {
            if (m_selectedItem != null)
            {
                Address address = m_selectedItem.Address;

                CustomerProperty cust = new CustomerProperty();
                cust.Active = true;
                cust.IsNewCustomer = true;

                cust.Street = address.Thoroughfare;
                cust.Town = address.Locality;
                cust.Postcode = address.PostalCode;

                cust.GPS = new CustomerGPS();
                cust.GPS.Lat = address.Latitude;
                cust.GPS.Long = address.Longitude;

                // FeatureName is stored as the organisation only when it is not just the street
                // name repeated.
                if (address.FeatureName != address.Thoroughfare)
                {
                    cust.Organisation = address.FeatureName;
                }

                if (address.AdminArea != null)
                {
                    cust.County = address.AdminArea;

                    // Strips the suffix, so "Essex County" becomes "Essex".
                    if (cust.County.Contains(" County"))
                    {
                        cust.County = cust.County.Replace(" County", "");
                    }
                }

                // The customer object stays in ObjectStorer; only its guid goes to AddNewCustomer,
                // with request code 2.
                m_guid = ObjectStorer.AddData(cust);

                Intent intent = new Intent();
                Bundle extras = new Bundle();
                extras.PutString("guid", m_guid);
                intent.PutExtras(extras);
                intent.SetClass(this, typeof(AddNewCustomer));  //This will take them to the Add New customer screen.
                StartActivityForResult(intent, 2);
            }
            else
            {
                Toast.MakeText(this, "You must select a customer", ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// The request code is not checked. An OK result passes the same guid back to this
        /// activity's caller and closes it; any other result deletes the stored customer. m_guid is
        /// cleared either way.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (resultCode == Result.Ok)
            {
                Intent intent = new Intent();
                Bundle extras = new Bundle();
                extras.PutString("guid", m_guid);
                intent.PutExtras(extras);

                SetResult(Result.Ok, intent);
                Finish();
            }
            else
            {
                ObjectStorer.RemoveData(m_guid);
            }

            m_guid = null;
        }

        /// <summary>
        /// Haversine great-circle distance on a sphere of radius 6371 km. For two points one degree
        /// of latitude apart on one meridian: dLat = 0.017453 rad, a = sin²(0.0087266) ≈ 7.615e-5,
        /// c ≈ 0.017453, distance ≈ 111.2 km.
        /// </summary>
        private float GetDistance(double lat1, double lon1, double lat2, double lon2)
        {
            double R = 6371; // Radius of the earth in km
            double dLat = Deg2Rad(lat2 - lat1);  // deg2rad below
            double dLon = Deg2Rad(lon2 - lon1);
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                Math.Cos(Deg2Rad(lat1)) * Math.Cos(Deg2Rad(lat2)) *
                Math.Sin(dLon / 2) * Math.Sin(dLon / 2);

            double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return (float)(R * c); // Distance in km
        }

        /// <summary>
        /// For example, 180 degrees gives π and 90 gives π/2.
        /// </summary>
        private double Deg2Rad(double deg)
        {
            return deg * (Math.PI / 180);
        }

        /// <summary>
        /// The search icon's click handler is attached here, so searching is not possible until
        /// this deferred step has run.
        /// </summary>
        private void ArrangeImageView()
        {
            try
            {
                //get the values of the search box                
                int edittextHeight = m_filter.Height;

                ViewSupport.AddBorderToView(m_filter, this);

                // Makes the icon a square as tall as the filter box.
                m_searchImageView.LayoutParameters = new LinearLayout.LayoutParams(edittextHeight,
                        edittextHeight);
                m_searchImageView.SetImageResource(Resource.Drawable.searchbutton);

                SizePixels pxSize = ViewSupport.GetScreenSizePixels(this);

                m_searchImageView.Click += new EventHandler(searchButton_Click);

                // The filter box takes 85% of the screen width left after the icon. For example, a
                // 1080 px screen and a 100 px box height give (1080 − 100) × 0.85 = 833 px.
                LinearLayout.LayoutParams p = new LinearLayout.LayoutParams((int)((pxSize.Width - edittextHeight) * 0.85), edittextHeight);
                p.SetMargins(0, 0, 10, 0);

                m_filter.LayoutParameters = p;

                LinearLayout m_filterWithMapLayout = FindViewById<LinearLayout>(Resource.Id.brarito_mapfiltermainlayout);
                LinearLayout mapLayout = FindViewById<LinearLayout>(Resource.Id.brarito_nestedmapcustomerlayout);

                // The map gets half of the main layout's height below the filter row. For example,
                // 1600 px with a 100 px row gives 750 px.
                int remainingHeight = (int)((m_filterWithMapLayout.Height - edittextHeight) * 0.5f);
                p = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, remainingHeight);
                mapLayout.LayoutParameters = p;

                // Adds the map fragment into the nested layout; GetMapAsync later calls OnMapReady
                // on this activity.
                m_myMapFragment = MapFragment.NewInstance();
                FragmentTransaction tx = FragmentManager.BeginTransaction();
                tx.Add(Resource.Id.brarito_nestedmapcustomerlayout, m_myMapFragment);
                tx.Commit();

                m_myMapFragment.GetMapAsync(this);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6591, "A problem occurred in MapCustomerSearch.ArrangeImageView", ex, 2);
            }
        }
                       
        public void OnMapReady(GoogleMap googleMap)
        {
            try
            {
                m_map = googleMap;
                if (m_map != null)
                {
                    MapsInitializer.Initialize(this);

                    // Zoom runs 300 ms after the map is ready rather than inside this callback.
                    new Pause(300, new Aldator.Common.Pause.CallBack(Zoom), this).PauseOnAnotherThread();
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6685, "A problem occurred in OnMapReady", ex, 2);
            }
        }

        /// <summary>
        /// Registers the marker listener, so marker taps before this runs are not handled. It waits
        /// for GPS with 30 where Search passes 300, centres at zoom 10 on the reading or the
        /// fallback point, and adds the "Current Position" marker only when a real reading came
        /// back.
        /// </summary>
        private void Zoom()
        {
            try
            {
                double latitude = 52.189659;
                double longitude = -2.215898;
                bool wasReadingRetrieved = false;
                Aldator.Connect.Common.GPS.TGPSReading reading = Aldator.Connect.Common.GPS.GPSManager.GetCurrentGPSLocation(30, false);
                if (reading != null)
                {
                    wasReadingRetrieved = true;
                    latitude = reading.Latitude;
                    longitude = reading.Longitude;
                }

                float zoomLvl = 10;
                LatLng kLatLng = new LatLng(latitude, longitude);

                m_map.SetOnMarkerClickListener(this);
                m_map.AnimateCamera(CameraUpdateFactory.NewLatLngZoom(kLatLng, zoomLvl));

                if (wasReadingRetrieved)
                {
                    LatLng gLatLng = new LatLng(latitude, longitude);
                    MarkerOptions position1 = new MarkerOptions();

                    position1.SetPosition(gLatLng);
                    position1.SetTitle("Current Position");
                    position1.SetIcon(BitmapDescriptorFactory.FromBitmap(BitmapFactory.DecodeResource(Resources, Resource.Drawable.attention)));

                    m_map.AddMarker(position1);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6592, "A problem occurred in MapCustomerSearch.Zoom", ex, 2);
            }
        }

        private Bitmap WriteTextOnDrawable(int drawableId, string text)
        {
            // Decoded resources may be immutable, and a Canvas needs a mutable bitmap, so the icon
            // is copied as a mutable ARGB_8888 bitmap.
            Bitmap bm = BitmapFactory.DecodeResource(Resources, drawableId).Copy(Android.Graphics.Bitmap.Config.Argb8888, true);

            Typeface tf = Typeface.Create("Helvetica", TypefaceStyle.Bold);

            Paint paint = new Paint();
            paint.SetStyle(Paint.Style.Fill);
            paint.Color = Color.White;
            paint.SetTypeface(tf);
            paint.TextAlign = Paint.Align.Center;
            // Numbers are drawn at 11 dp and drop to 7 dp when the text would not fit inside 4 px
            // of the icon width.
            paint.TextSize = convertToPixels(this, 11);

            Rect textRect = new Rect();
            paint.GetTextBounds(text, 0, text.Length, textRect);

            Canvas canvas = new Canvas(bm);

            //If the text is bigger than the canvas , reduce the font size
            if (textRect.Width() >= (canvas.Width - 4))     //the padding on either sides is added to 4
                paint.TextSize = convertToPixels(this, 7); //Scaling needs to be used for different dpi's

            //Get the XY position of the text inside the drawable
            int xPos = (canvas.Width / 2) - 2;     //-2 is for regulating the x position offset

            //In order to write the text in the middle of the canvas we use half of the canvas's height as y position.
            //And for regulating the y position we use the font decent(descent is used to adjust the y position based
            // on the text length and by this I mean that if the text length is big then it's decent value would be
            // bigger then the height will be adjusted according to it) and we subtract it from canvashigh/2.

            int yPos = (int)((canvas.Height / 2) - ((paint.Descent() + paint.Ascent()) / 2));

            canvas.DrawText(text, xPos, yPos, paint);

            return bm;
        }

        /// <summary>
        /// Converts dp to pixels with rounding by adding 0.5 before truncation. For example, 11 dp
        /// at density 2.625 gives 28.875 + 0.5 = 29.375, which becomes 29 px.
        /// </summary>
        public static int convertToPixels(Context context, int nDP)
        {
            float conversionScale = context.Resources.DisplayMetrics.Density;

            return (int)((nDP * conversionScale) + 0.5f);

        }
    }

    public class AddressContainer
    {
        public Address Address { get; set; }

        //Just the order from which the address is found (mostly when displayed in a list view)
        public int Order { get; set; }

        //Distance from this to mobile user's location
        public float Distance { get; set; }

        /// <summary>
        /// The map marker drawn for this address; OnMarkerClick compares its title to find the
        /// address from a tapped marker.
        /// </summary>
        public Marker Marker { get; set; }
    }

    public class MapSearchListAdapter : BaseAdapter<AddressContainer>
    {
        private Activity context;
        public List<AddressContainer> Customers;
        private MapCustomerSearch m_parentActivity;        

        /// <summary>
        /// The constructor always overwrites this default with its highlightedIndex argument.
        /// </summary>
        private int m_highlightedIndex = -1;
        public int HighlightedIndex
        {
            get
            {
                return m_highlightedIndex;
            }
            set
            {
                m_highlightedIndex = value;
            }
        }

        /// <summary>
        /// Every view GetView returns is appended here in call order; OnMarkerClick indexes it by
        /// list position.
        /// </summary>
        public List<View> Views { get; private set; }

        public MapSearchListAdapter(MapCustomerSearch customerLookUpActivity, List<AddressContainer> list, int highlightedIndex)
        {
            HighlightedIndex = highlightedIndex;

            context = customerLookUpActivity;
            m_parentActivity = customerLookUpActivity;
            Customers = list;

            Views = new List<View>();
        }

        public override AddressContainer this[int position]
        {
            get { return Customers[position]; }
        }
        public override int Count
        {
            get { return Customers.Count; }
        }
        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// A recycled row tagged "Y" is not reused and a fresh row is inflated instead, so the view
        /// held in m_previouslyHighlightedView is not rebound to another address.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            AddressContainer address = Customers[position];
            LinearLayout v;
            bool isUsingExistingView;

            if (convertView == null || !(convertView is LinearLayout))
            {
                isUsingExistingView = false;
                v = (LinearLayout)context.LayoutInflater.Inflate(Resource.Layout.brarito_inflatelayout_search, parent, false);
            }
            else
            {
                v = (LinearLayout)convertView;

                if (v.Tag.ToString() == "Y")
                {
                    isUsingExistingView = false;
                    v = (LinearLayout)context.LayoutInflater.Inflate(Resource.Layout.brarito_inflatelayout_search, parent, false);
                }
                else
                {
                    isUsingExistingView = true;
                }
            }

            if (position == m_highlightedIndex)
            {
                v.SetBackgroundColor(Android.Graphics.Color.Gray);
                v.Tag = "Y";
                m_parentActivity.m_previouslyHighlightedView = v;
            }
            else
            {
                v.SetBackgroundColor(Android.Graphics.Color.White);
                v.Tag = "N";
            }            

            // The black separator is added only to newly inflated rows, so a recycled row does not
            // gain a second one.
            if (!isUsingExistingView)
            {
                LinearLayout locationsLayout = v.FindViewById<LinearLayout>(Resource.Id.brarito_locationsforcustomerlayout);
                locationsLayout.AddView(Aldator.Common.VIEWFuncs.GetSeperator(context, Android.Graphics.Color.Black));
            }

            TextView customerLocationTextView = (TextView)v.FindViewById(Resource.Id.brarito_customerlocationalertasknametextview);
            customerLocationTextView.Text = GetAddress(address);

            Views.Add(v);
            return v;
        }

        /// <summary>
        /// Produces "(Order) line0, line1, …". For example, Order 2 with two address lines A and B
        /// gives "(2) A, B". When MaxAddressLineIndex is −1 the text is just "(2) ".
        /// </summary>
        private string GetAddress(AddressContainer address)
        {
            StringBuilder s = new StringBuilder();
            s.Append("(" + address.Order.ToString() + ") ");

            for (int i = 0; i <= address.Address.MaxAddressLineIndex; i++)
            {
                s.Append(address.Address.GetAddressLine(i));

                if (i != address.Address.MaxAddressLineIndex)
                {
                    s.Append(", ");
                }
            }

            return s.ToString();
        }
    }
}
