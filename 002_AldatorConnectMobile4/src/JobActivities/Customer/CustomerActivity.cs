/*
 * Shows a job's customer property as several lines of address text. When the property has non-zero
 * coordinates, it also shows a map with a red marker at the property and a blue marker at the
 * device's current position. OnCreate reads the job id and option flags from the intent and takes
 * the property from the job's loaded template data. If there is no customer, it opens the look-up
 * screen, whose result comes back through OnActivityResult as a guid key into ObjectStorer. The
 * chosen property replaces the job's property and is saved at once. The map loads by itself on
 * wifi, waits behind a button on mobile data and is left out offline; OnMapReady then schedules
 * Zoom to place the markers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.App;
using Android.OS;
using Android.Widget;
using Aldator.Common;
using Aldator.ConnectMobile4.JobActivities;
using Aldator.ConnectMobile4.Templates;
using Aldator.ConnectMobile4.Templates.TemplateForms;
using Aldator.Connect.JobLibrary.JobData;
using Android.Views;
using System.Threading;
using System.Linq;
using Android.Content.PM;
using Android.Content;
using Aldator.ConnectMobile4.Support;
using Android.Preferences;

namespace Aldator.ConnectMobile4.JobActivities.Customer
{
    [Activity(Label = "Customer")]
    public class CustomerActivity : BaseActivity, Android.Gms.Maps.IOnMapReadyCallback
    {
        /// <summary>
        /// Defaults to 0 when the "jobid" extra is missing; it is used both at start and when a
        /// look-up result is saved, to find the job's template data.
        /// </summary>
        private int m_jobId;
        bool m_enableControls = true;
        bool m_lookUpEnabled;
        bool m_isNonJob;
        bool m_addNewEnabled;

        /// <summary>
        /// Set only once OnMapReady has received a non-null map, so OnActivityResult re-zooms only
        /// when m_map can be used.
        /// </summary>
        bool m_mapWasSetUp;
        TextView m_TextView;
        LinearLayout m_mapContainer;
        Android.Gms.Maps.MapFragment m_myMapFragment;
        Android.Gms.Maps.GoogleMap m_map;
        /// <summary>
        /// Recomputed by every PopulateData call; true only when a property exists and its
        /// CustomerID is neither null nor empty.
        /// </summary>
        bool m_propertyPresent;
        CustomerProperty m_property;
        /// <summary>
        /// Set after the first CheckMapViews, so a later look-up result neither schedules a second
        /// map setup nor attaches a second click handler to the show-map button.
        /// </summary>
        bool m_wasMapChecked;

        
        public CustomerActivity()
        {
            // With this set, OnCreate closes the screen when the shared storage reports that the
            // job data cache was reset, because the template data read below would then be absent.
            IsJobDataLoaded = true;
        }

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                SetContentView(Resource.Layout.CustomerActivity);
                if (IsJobDataLoaded && Common.DataStorage.AppStorage.GetAppStorageInstance().JobDataReset)
                {
                    Common.Log.WriteLog("Exiting activity [" + this.ComponentName.ClassName + "] as cache has been reset and job data is not present", Common.ELogType.INFO);
                    Finish();
                    return;
                }

                m_jobId = Intent.GetIntExtra("jobid", 0);
                // bool.Parse throws when the extra is missing or is not "true" or "false" text;
                // the catch below then reports it and the remaining setup does not run.
                m_enableControls = bool.Parse(Intent.GetStringExtra("enablecontrols"));
                m_lookUpEnabled = Intent.GetBooleanExtra("enablelookup", false);
                m_addNewEnabled = Intent.GetBooleanExtra("enableaddnew", false);
                m_isNonJob = Intent.GetBooleanExtra("nonjob", false);
                // A true "hhcreated" extra turns the look-up menu on even when "enablelookup" was
                // false.
                if (Intent.GetBooleanExtra("hhcreated", false))
                {
                    m_lookUpEnabled = true;//Allow on HH created
                }
                // If no loaded data exists for this job id, m_property stays null, so the text
                // shows "No data present" and the look-up screen opens.
                JobTemplateFormDataContainer dataContainer = JobTemplateForm.DataList.GetDataForGivenJob(m_jobId);
                if (dataContainer != null)
                {
                    m_property = dataContainer.LoadedJob.Property;
                }



                m_TextView = FindViewById<TextView>(Resource.Id.customerActivityTextView);
                m_mapContainer = FindViewById<LinearLayout>(Resource.Id.customerActivityMapLayout);

                PopulateData();

                // The look-up opens automatically only when WasRotated is not set.
                if (!m_propertyPresent && !WasRotated)
                {
                    LookUpCustomer();
                }

                // A latitude or longitude of exactly 0 counts as missing; for example, Lat 51.5
                // with Long 0 gets no map.
                if (m_propertyPresent && m_property.GPS != null && m_property.GPS.Lat != 0 && m_property.GPS.Long != 0)
                {
                    CheckMapViews();
                }
            }
            catch (Exception e)
            {
                Aldator.Connect.Common.AlertHandler.SendAlert(6622, "A problem occurred in CustomerActivity.OnCreate", e);
            }
        }

        public override void OnBackPressed()
        {
            // In non-job mode the property goes back to the calling screen instead of being kept
            // on a job.
            if (m_isNonJob)
            {
                // With nothing chosen, the caller gets Canceled and no guid.
                if (m_property == null)
                {
                    SetResult(Result.Canceled);
                    Finish();
                    return;
                }

                // The returned guid is the key the caller uses to fetch the property, just as
                // OnActivityResult reads the look-up's result here.
                string guid = ObjectStorer.AddData(m_property);

                Intent intent = new Intent();
                Bundle bundle = new Bundle();
                bundle.PutString("guid", guid);
                intent.PutExtras(bundle);

                SetResult(Result.Ok, intent);

                Finish();
            }
            else
            {
                base.OnBackPressed();
            }
        }

        private void CheckMapViews()
        {
            // On wifi the map is set up without asking, after a 300 ms Pause.
            if (Connect.Common.ServerCommunication.InitialSetUp.IsWIFIConnected())
            {
                Pause pause = new Pause(300, SetUpMap, this);
                pause.PauseOnAnotherThread();
            }
            else if (Aldator.Connect.Common.ServerCommunication.InitialSetUp.IsMobileDataConnected())
            {
                // On mobile data the button stays visible, and the map loads only when it is
                // tapped.
                Button button = FindViewById<Button>(Resource.Id.customerActivityShowMapButton);
                button.Click += ShowMapButton_Click;
            }
            else
            {
                // With no connection the button is removed and no map is offered.
                RemoveShowMapButton();
            }
            m_wasMapChecked = true;
        }

        private void RemoveShowMapButton()
        {
            Button button = FindViewById<Button>(Resource.Id.customerActivityShowMapButton);
            // The button sits inside the map container, so the map fragment added later takes its
            // place.
            m_mapContainer.RemoveView(button);
        }

        private void ShowMapButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Sets the requested orientation from ViewSupport before loading; SetUpMap reads
                // it back to choose between portrait and landscape sizing.
                RequestedOrientation = ViewSupport.GetOrientation(this);
                // Running on a separate thread keeps the UI thread free while the Processing
                // display is shown.
                ThreadStart ts = new ThreadStart(SetUpMapFromClick);
                Thread thread = new Thread(ts);
                thread.Start();
            }
            catch (Exception ex)
            {
                Aldator.Connect.Common.AlertHandler.SendAlert(6623, "A problem occurred in ShowMapButton_Click", ex);
            }
        }

        private void SetUpMapFromClick()
        {
            //This is on another thread
            Thread.Sleep(100);
            Processing.Setup(3);
            // Processing.Complete, in SetUpMap's finally block, closes this display whether or not
            // setup succeeds.
            Processing.Update("Loading map");
            Thread.Sleep(300);
            // SetUpMap touches views and the fragment manager, so it must run on the UI thread.
            RunOnUiThread(() => SetUpMap());
        }

        private void SetUpMap()
        {
            try
            {
                RequestedOrientation = ViewSupport.GetOrientation(this);

                RemoveShowMapButton();

                LinearLayout layout = FindViewById<LinearLayout>(Resource.Id.customerActivityTopLayout);

                LinearLayout.LayoutParams parms;
                // In portrait the map fills the space left under the address text: for example, a
                // 1200 px top layout with a 300 px text view gives a 900 px map. In landscape it
                // fills the parent.
                if (RequestedOrientation == Android.Content.PM.ScreenOrientation.Portrait || RequestedOrientation == Android.Content.PM.ScreenOrientation.ReversePortrait)
                {
                    int height = layout.Height - m_TextView.Height;

                    parms = new LinearLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.FillParent, height);
                }
                else
                {
                    parms = new LinearLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.FillParent, Android.Views.ViewGroup.LayoutParams.FillParent);
                }
                m_mapContainer.LayoutParameters = parms;


                m_myMapFragment = Android.Gms.Maps.MapFragment.NewInstance();
                // Cleared until OnMapReady delivers the map for the new fragment.
                m_map = null;

                var transaction = FragmentManager.BeginTransaction();
                transaction.Add(Resource.Id.customerActivityMapLayout, m_myMapFragment);
                // CommitAllowingStateLoss commits even after the activity state has been saved,
                // where Commit would throw.
                transaction.CommitAllowingStateLoss();

                // The map arrives later through OnMapReady, because this activity implements
                // IOnMapReadyCallback.
                m_myMapFragment.GetMapAsync(this);
            }
            catch (Exception e)
            {
                Aldator.Connect.Common.AlertHandler.SendAlert(6593, "A problem occurred in CustomerActivity.SetUpMap", e);
            }
            finally
            {
                Processing.Complete();
            }
        }

        public void OnMapReady(Android.Gms.Maps.GoogleMap googleMap)
        {
            try
            {
                m_map = googleMap;
                if (m_map != null)
                {
                    // The maps library must be initialised before Zoom uses
                    // BitmapDescriptorFactory to build the marker icons.
                    Android.Gms.Maps.MapsInitializer.Initialize(this);
                    Pause pause = new Pause(300, Zoom, this);
                    pause.PauseOnAnotherThread();

                    m_mapWasSetUp = true;
                }
            }
            catch (Exception e)
            {
                Aldator.Connect.Common.AlertHandler.SendAlert(6684, "A problem occurred in OnMapReady", e);
            }
        }

        private void Zoom()
        {
            try
            {
                // Every caller checks that GPS is not null before scheduling this method.
                double lat = m_property.GPS.Lat;
                double lng = m_property.GPS.Long;
                double currentLat = 0.0;
                double currentLng = 0.0;
                Connect.Common.GPS.TGPSReading gps = Connect.Common.GPS.GPSManager.GetCurrentGPSLocation(300, false);
                bool gpsPresent = false;
                // A null reading means only the property marker is drawn.
                if (gps != null)
                {
                    gpsPresent = true;
                    currentLat = gps.Latitude;
                    currentLng = gps.Longitude;
                }

                float zoomLevel = 15;
                Android.Gms.Maps.Model.LatLng position = new Android.Gms.Maps.Model.LatLng(lat, lng);
                Android.Gms.Maps.Model.MarkerOptions marker = new Android.Gms.Maps.Model.MarkerOptions();
                marker.SetPosition(new Android.Gms.Maps.Model.LatLng(lat, lng));
                marker.SetIcon(Android.Gms.Maps.Model.BitmapDescriptorFactory.FromBitmap(Android.Graphics.BitmapFactory.DecodeResource(this.Resources, Resource.Drawable.RedMarker)));
                m_map.AddMarker(marker);
                // The camera centres on the property at a fixed zoom of 15, so the
                // current-position marker may fall outside the view.
                m_map.AnimateCamera(Android.Gms.Maps.CameraUpdateFactory.NewLatLngZoom(position, zoomLevel));

                if (gpsPresent)
                {
                    Android.Gms.Maps.Model.LatLng positionCP = new Android.Gms.Maps.Model.LatLng(currentLat, currentLng);
                    Android.Gms.Maps.Model.MarkerOptions markerCP = new Android.Gms.Maps.Model.MarkerOptions();
                    markerCP.SetPosition(positionCP);
                    markerCP.SetTitle("Current Position");
                    markerCP.SetIcon(Android.Gms.Maps.Model.BitmapDescriptorFactory.FromBitmap(Android.Graphics.BitmapFactory.DecodeResource(this.Resources, Resource.Drawable.BlueMarker)));
                    m_map.AddMarker(markerCP);
                }
            }
            catch (Exception e)
            {
                Aldator.Connect.Common.AlertHandler.SendAlert(6594, "A problem occurred in CustomerActivity.Zoom", e);
            }
        }
        
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            if (m_lookUpEnabled)
            {
                // OnMenuItemSelected finds this item by its title, so the two "Look up" strings
                // must stay identical.
                menu.Add("Look up").SetShowAsAction(ShowAsAction.Always);
            }

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            if (item.TitleFormatted.ToString() == "Look up")
            {
                LookUpCustomer();
            }

            return base.OnMenuItemSelected(featureId, item);
        }

        private void LookUpCustomer()
        {
            Intent intent = new Intent();
            intent.SetClass(this, typeof(CustomerLookUpActivity));
            Bundle bundle = new Bundle();
            bundle.PutBoolean("enableaddnew", m_addNewEnabled);
            // Jobs send new customers to the server; non-job mode does not, and instead returns
            // the property through OnBackPressed.
            bundle.PutBoolean("sendnewcustomertoserver", !m_isNonJob);
            intent.PutExtras(bundle);

            // OnActivityResult ignores the request code and looks only at the result code.
            StartActivityForResult(intent, 0);
        }

        private void PopulateData()
        {
            // A property with an empty or null CustomerID counts as absent even if its other
            // fields are filled.
            m_propertyPresent = (m_property != null && m_property.CustomerID != null && m_property.CustomerID != "");
            if (m_propertyPresent)
            {
                m_TextView.Text = GetDisplayText();
            }
            else
            {
                m_TextView.Text = "No data present";
            }
        }

        private string GetDisplayText()
        {
            List<string> lines = new List<string>();

            // Each part is followed by a space when it is non-empty, and Title is prefixed only
            // when the name is non-empty. For example, Title "Mr", Initials "J", Surname "Smith"
            // and Letters "" give "Mr J Smith " with a trailing space.
            string name = string.Format("{0}{1}{2}", m_property.Initials != "" ? m_property.Initials + " " : "", m_property.Surname != "" ? m_property.Surname + " " : "", m_property.Letters);
            string tmpStr = name != "" ? m_property.Title + " " + name : "";
            if(tmpStr != "")
            {
                lines.Add(tmpStr);
            }
            if (m_property.Organisation != "")
            {
                lines.Add(m_property.Organisation);
            }
            // Property and street share one line; for example, "12" and "High St" give "12 High St
            // ".
            tmpStr = string.Format("{0}{1}", m_property.Property != "" ? m_property.Property + " " : "", m_property.Street != "" ? m_property.Street + " " : "");
            if (tmpStr != "")
            {
                lines.Add(tmpStr);
            }
            if (m_property.Locality != "")
            {
                lines.Add(m_property.Locality);
            }
            if (m_property.Town != "")
            {
                lines.Add(m_property.Town);
            }
            if (m_property.County != "")
            {
                lines.Add(m_property.County);
            }
            if (m_property.Postcode != "")
            {
                lines.Add(m_property.Postcode);
            }
            if (m_property.CustomerID != "")
            {
                // PopulateData calls this only when CustomerID is non-empty, so this line is
                // always present and reads like "12345(ID)", with no space.
                lines.Add(m_property.CustomerID + "(ID)");
            }

            StringBuilder sb = new StringBuilder();

            // Lines are joined with CRLF, with none after the last line.
            for (int i = 0; i < lines.Count; i++)
            {
                sb.Append(lines[i]);
                if (i != lines.Count - 1)
                {
                    sb.Append("\r\n");
                }
            }

            return sb.ToString();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            try
            {
                // Only Ok is handled; any other result just passes to the base class.
                switch (resultCode)
                {
                    case Result.Ok:
                        {
                            string guid = data.GetStringExtra("guid");
                            CustomerProperty property = ObjectStorer.GetData<CustomerProperty>(guid);
                            // The stored entry is removed right after it is read, so each guid is
                            // used once.
                            ObjectStorer.RemoveData(guid);

                            m_property = property;

                            JobTemplateFormDataContainer dataContainer = JobTemplateForm.DataList.GetDataForGivenJob(m_jobId);
                            if (dataContainer != null)
                            {
                                Job job = dataContainer.LoadedJob;
                                // The job is saved straight away, so the pick persists even if the
                                // screen is closed without any further step.
                                job.Property = m_property;
                                job.SaveJobToDatabase();
                            }

                            PopulateData();
                            // The first property with coordinates found after opening the screen
                            // decides whether a map is offered. Later picks only re-zoom a map that
                            // is already set up.
                            if (!m_wasMapChecked && m_propertyPresent && m_property.GPS != null && m_property.GPS.Lat != 0 && m_property.GPS.Long != 0)
                            {
                                CheckMapViews();
                            }
                            else
                            {
                                if (m_mapWasSetUp && m_property != null && m_property.GPS != null)
                                {
                                    // Clear removes the old markers before Zoom adds markers for
                                    // the new property.
                                    m_map.Clear();
                                    Pause pause = new Pause(300, Zoom, this);
                                    pause.PauseOnAnotherThread();
                                }
                            }
                            break;
                        }
                }

                base.OnActivityResult(requestCode, resultCode, data);
            }
            catch (Exception e)
            {
                Aldator.Connect.Common.AlertHandler.SendAlert(6680, "A problem occurred in CustomerActivity.OnActivityResult", e);
            }
        }
        

    }
}
