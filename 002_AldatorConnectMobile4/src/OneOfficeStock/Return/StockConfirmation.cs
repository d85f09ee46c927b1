/*
 * Lists pending stock changes awaiting either return or pickup and lets the user open one for
 * confirmation. The mode comes from the pickupmode extra and decides both which PendingChangeList
 * query LoadData runs and what is passed to the next screen. Tapping a row starts
 * StockConfirmationBreakdowns with that row's ID as the order number; when it comes back, the list
 * is reloaded and this screen closes once nothing is left. The breakdown adapter builds rows for
 * PendingChange items and keeps each row's view and quantity text so HighlightView and AdjustQty
 * can change them later.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Aldator.Connect.JobLibrary.OneOfficeStock;
using static Android.Widget.AdapterView;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.ConnectMobile4.Support;
using Aldator.Common;

namespace Aldator.ConnectMobile4.OneOfficeStock.Return
{
    [Activity(Label = "Return Stock")]
    public class StockConfirmation : BaseListActivity
    {
        /// <summary>
        /// Replaced by each LoadData call; OnActivityResult reads its Count to decide whether to
        /// finish.
        /// </summary>
        PendingChangeList m_data;
        private StockConfirmationListAdapter m_adapter;

        /// <summary>
        /// Fixed in OnCreate: Return unless the intent sets pickupmode to true.
        /// </summary>
        private StockReturnsMode m_mode;

        public StockConfirmation()
        {
            IsJobDataLoaded = false;
        }

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);

                this.SetContentView(Resource.Layout.StockReturnsLayout);

                bool pickUpMode = Intent.GetBooleanExtra("pickupmode", false);
                m_mode = pickUpMode ? StockReturnsMode.Pickup : StockReturnsMode.Return;
                // Here pickup mode only changes the title and the empty-list text; the data source
                // is switched in LoadData.
                if (m_mode == StockReturnsMode.Pickup)
                {
                    Title = "Confirm Stock";
                    ((TextView)ListView.EmptyView).Text = "No stock to confirm";
                }

                LoadData();

                ListView.ItemClick += new EventHandler<ItemClickEventArgs>(itemClicked);

                this.Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
                ListView.ChoiceMode = ChoiceMode.Single;
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6832, "A problem occurred in StockReturns.OnCreate", ex, 2);
                Toast.MakeText(this, "A problem occurred displaying the returns. Please contact support.", ToastLength.Long).Show();
                this.Finish();
            }
        }

        private void itemClicked(object sender, ItemClickEventArgs e)
        {
            try
            {
                ClickRow(e.Position);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6847, "A problem occurred in OOStockLevels.itemSelected", ex, 2);
            }
        }

        private void ClickRow(int position)
        {
            try
            {
                // Passes the mode on as pickupmode and the clicked row's ID as ordernumber, so the
                // breakdown screen works on the same kind of list.
                Intent stockReturnBreakdownIntent = new Intent();
                Bundle extra = new Bundle();
                extra.PutBoolean("pickupmode", m_mode == StockReturnsMode.Pickup);
                extra.PutString("ordernumber", m_adapter[position].ID);
                stockReturnBreakdownIntent.PutExtras(extra);
                stockReturnBreakdownIntent.SetClass(this, typeof(StockConfirmationBreakdowns));
                this.StartActivityForResult(stockReturnBreakdownIntent, 1);                
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6848, "A problem occurred in OOStockLevels.ClickRow", ex, 2);
            }
        }

        /// <summary>
        /// Runs on any result from the breakdown screen: the data is reloaded from
        /// PendingChangeList, an empty list shows a toast and closes this screen, and otherwise the
        /// rows are redrawn.
        /// </summary>
        protected override void OnActivityResult(int resultCode, Result result, Intent data)
        {
            base.OnActivityReenter(resultCode, data);
            LoadData();
            if (m_data.Count == 0)
            {
                Toast.MakeText(this, "All the orders have been handled", ToastLength.Long).Show();
                this.Finish();
            }
            else
            {
                ListView.InvalidateViews();
            }
        }

        /// <summary>
        /// Builds a fresh adapter over the newly loaded list each time, so the list view shows the
        /// current pending changes rather than the previous list.
        /// </summary>
        private void LoadData()
        {
            if (m_mode == StockReturnsMode.Return)
            {
                m_data = PendingChangeList.GetItemsAwaitingReturn();
            }
            else
            {
                m_data = PendingChangeList.GetItemsAwaitingPickUp();
            }

            m_adapter = new StockConfirmationListAdapter(this, m_data);
            ListAdapter = m_adapter;
        }

        enum StockReturnsMode
        {
            Return,
            Pickup
        }
    }

    /// <summary>
    /// m_views and m_qtyTextViews are indexed by position, and each GetView call replaces the entry
    /// for its position, so they always hold the most recently built view for each row. convertView
    /// is never reused.
    /// </summary>
    public class StockConfirmationBreakdownListAdapter : BaseAdapter<PendingChange>
    {
        private Activity m_context;
        public PendingChangeList Items;
        private List<LinearLayout> m_views;
        /// <summary>
        /// Quantity text view of each built row, indexed by position, which AdjustQty rewrites.
        /// </summary>
        private List<TextView> m_qtyTextViews = new List<TextView>();

        public StockConfirmationBreakdownListAdapter(Activity context, PendingChangeList items)
        {
            m_context = context;
            Items = items;
            m_views = new List<LinearLayout>();
        }

        public override int Count
        {
            get
            {
                return Items.Count;
            }
        }

        public override PendingChange this[int position]
        {
            get
            {
                return Items[position];
            }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = Items[position];

            LinearLayout linearLayout = new LinearLayout(m_context);
            linearLayout.Orientation = Orientation.Horizontal;

            LinearLayout row1Layout = new LinearLayout(m_context);
            row1Layout.Orientation = Orientation.Vertical;
            linearLayout.AddView(row1Layout);

            TextView textView = new TextView(m_context);
            textView.Text = item.Code;
            textView.SetTextColor(Color.Black);
            textView.TextSize = 18;
            row1Layout.AddView(textView);

            textView = new TextView(m_context);
            // A null Product gives a blank line instead of an exception.
            textView.Text = (item.Product == null ? "" : item.Product.Description);
            textView.SetTextColor(Color.Black);
            textView.TextSize = 18;
            row1Layout.AddView(textView);

                textView = new TextView(m_context);
                textView.Text = item.Qty.ToString("0.0") + " item(s)";
                textView.SetTextColor(Color.Black);
                textView.TextSize = 14;
                row1Layout.AddView(textView);
                // Pads with nulls up to the position so the index assignment is valid: building
                // position 2 first on an empty list adds three nulls, then fills index 2.
                while (m_qtyTextViews.Count <= position)
                {
                    m_qtyTextViews.Add(null);
                }
                m_qtyTextViews[position] = textView;

            row1Layout.AddView(Aldator.Common.VIEWFuncs.GetSeperator(m_context, Color.Black));

            // Only the first row this adapter builds, while m_views is still empty, starts out
            // highlighted in yellow.
            if (m_views.Count == 0)
            {
                linearLayout.SetBackgroundColor(Color.Yellow);
            }

            while (m_views.Count <= position)
            {
                m_views.Add(null);
            }
            m_views[position] = linearLayout;
            return linearLayout;
        }

        /// <summary>
        /// Turns the previous row white, skipped when it is -1, and the given row yellow; both
        /// positions must already have been built by GetView, because unbuilt entries are null or
        /// missing.
        /// </summary>
        public void HighlightView(int position, int previouslyHighlightedPosition)
        {
            if (previouslyHighlightedPosition != -1)
            {
                LinearLayout prevlinearLayout = m_views[previouslyHighlightedPosition];
                prevlinearLayout.SetBackgroundColor(Color.White);
                prevlinearLayout.RefreshDrawableState();
            }

            LinearLayout linearLayout = m_views[position];
            linearLayout.SetBackgroundColor(Color.Yellow);
            linearLayout.RefreshDrawableState();
        }

        /// <summary>
        /// Changes only the displayed text; the PendingChange in Items keeps its own Qty. The
        /// position must already have been built by GetView.
        /// </summary>
        public void AdjustQty(int position, float qty)
        {
            m_qtyTextViews[position].Text = qty.ToString("0.0") + " item(s)";
            m_qtyTextViews[position].RefreshDrawableState();
        }

        /// <summary>
        /// Row IDs are positions, not IDs taken from the pending changes.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }
    }
}
