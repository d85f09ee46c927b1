/*
 * Lets the user pick one stock take location from the locations stored in the local database and
 * confirm it in a Yes/No dialog. On "Yes" the activity returns Result.Ok, with the location string
 * in the "location" extra, to the activity that started it. StockTakeLocationListAdapter turns the
 * list of location strings into centred text rows. The activity keeps the single selection and
 * grey highlight in step with the adapter's HighlightedIndex.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Graphics;
using Aldator.Connect.JobLibrary.Stock.StockTake;
using Aldator.Common;

namespace Aldator.ConnectMobile4.Stock.StockTake
{
    [Activity(Label = "Stock Take Location")]
    public class StockTakeLocationActivity : BaseListActivity
    {
        private StockTakeLocations m_locations;
        private StockTakeLocationListAdapter m_adapter;
     
        /// <summary>
        /// The chosen location string. It stays null until a row is clicked, and the button checks
        /// that before asking to confirm.
        /// </summary>
        private string m_selectedItem;
        public LinearLayout m_previouslyHighlightedView;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.StockTakeLocationView);

            PopulateData();

            ListView.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs>(ListView_ItemClick);
            Window.SetSoftInputMode(Android.Views.SoftInput.AdjustNothing);

            var button = FindViewById<Button>(Resource.Id.locationActivityButton);
            button.Click += new EventHandler(button_Click);
        }

        /// <summary>
        /// Refuses to continue without a selection. Otherwise it asks for confirmation, naming the
        /// chosen location.
        /// </summary>
        void button_Click(object sender, EventArgs e)
        {
            if (m_selectedItem == null)
            {
                Toast.MakeText(this, "You must select a location", ToastLength.Long).Show();
                return;
            }

            Common.AndroidDialogBox.ShowDialogBox(this, "Confirm Location", "Are you sure you want to do a stock take for " + m_selectedItem + "?", 
                "Yes", "No", UserChoseToUseLocation);
        }

        /// <summary>
        /// Returns the location to the calling activity and closes this one. "No" only closes the
        /// dialog.
        /// </summary>
        void UserChoseToUseLocation(object sender, DialogClickEventArgs e)
        {
            Bundle currentButtonState = new Bundle();
            currentButtonState.PutString("location", m_selectedItem);
            Intent intent = new Intent();
            intent.PutExtras(currentButtonState);
            SetResult(Result.Ok, intent);
            Finish();
        }

        void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            m_selectedItem = m_locations[e.Position];
            HighlightView(e.View, e.Position);
        }

        /// <summary>
        /// Moves the grey highlight from the previous row to the clicked one, sets tags "N" and
        /// "Y", and records the position on the adapter.
        /// </summary>
        private void HighlightView(View view, int position)
        {
            LinearLayout currentView = (LinearLayout)view;

            m_adapter.HighlightedIndex = position;

            if (m_previouslyHighlightedView != null)
            {
                m_previouslyHighlightedView.SetBackgroundColor(Color.White);
                m_previouslyHighlightedView.Tag = "N";
                m_previouslyHighlightedView = null;
            }

            currentView.SetBackgroundColor(Color.Gray);
            view.Tag = "Y";

            m_previouslyHighlightedView = currentView;
        }

        private void PopulateData()
        {
            m_locations = new StockTakeLocations();
            m_locations.LoadFromDB();
            m_adapter = new StockTakeLocationListAdapter(m_locations, this);
            ListAdapter = m_adapter;
        }
    }

    /// <summary>
    /// Shows each location string as one row from StockTakeLocationRow.
    /// </summary>
    public class StockTakeLocationListAdapter : BaseAdapter<string>
    {
        private List<string> m_locations;
        private Activity m_context;

        public StockTakeLocationListAdapter(List<string> locations, Activity context)
        {
            m_locations = locations;
            m_context = context;
        }

        public override string this[int position]
        {
            get { return m_locations[position]; }
        }

        public override int Count
        {
            get { return m_locations.Count; }
        }

        /// <summary>
        /// The row position is used as the ID, so IDs are only as stable as the list order.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }   

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = m_locations[position];
            
            LinearLayout view;
            // Reuses the recycled row only when it is a LinearLayout; otherwise it inflates a new
            // row, since the code below casts to LinearLayout.
            if (convertView == null || !(convertView is LinearLayout))
            {
                view = (LinearLayout)m_context.LayoutInflater.Inflate(Resource.Layout.StockTakeLocationRow, parent, false);
            }
            else
            {
                view = (LinearLayout)convertView;
            }

            var locationTextView = (TextView)view.FindViewById(Resource.Id.locationRowTextView);
            var layoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            // Each row's text view is full width, with 10 px above and below, and centred
            // horizontally.
            layoutParams.SetMargins(0, 10, 0, 10);
            locationTextView.LayoutParameters = layoutParams;
            locationTextView.Gravity = GravityFlags.CenterHorizontal;
            locationTextView.Text = item;

            return (view);
        }

        /// <summary>
        /// Set by the activity's HighlightView to the position of the clicked row.
        /// </summary>
        public int HighlightedIndex { get; set; }
    }
}
