/*
 * Shows an Android list of pending stock changes that are waiting either to be returned or to be
 * picked up. The "pickupmode" intent extra picks the mode, and the user can change each item's
 * quantity and confirm one item or all of them. LoadData fills m_data from PendingChangeList and
 * wraps it in StockReturnsListAdapter, which builds the rows and keeps them indexed by position so
 * the activity can highlight the selected row and rewrite its quantity label. The selected index
 * m_clickedIndex is shared by the row click, the plus and minus buttons, the quantity text box and
 * the confirm dialogs. Each accepted quantity edit is written both to the PendingChange in m_data
 * and to the adapter's label. Confirming sends return or pick-up messages, synchronises with the
 * server and reloads the list, which clears the selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.App;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using System.ComponentModel;
using Aldator.Common;

using Aldator.Connect.JobLibrary.OneOfficeStock;
using Aldator.Connect.JobLibrary;
using AlertHandler = Aldator.Connect.Common.AlertHandler;

namespace Aldator.ConnectMobile4.OneOfficeStock.Return
{
    [Activity(Label = "Return Stock")]
    public class StockReturns : BaseListActivity
    {
        /// <summary>
        /// Set once in OnCreate. Menu text, button text, quantity limits and the messages sent all
        /// branch on it.
        /// </summary>
        private enum StockReturnsMode { Return, Pickup };

        private Button m_qtyPlusButton;
        private Button m_qtyMinusButton;
        private EditText m_qtyEditText;

        private PendingChangeList m_data;
        private StockReturnsListAdapter m_adapter;
        /// <summary>
        /// -1 means no row is selected. Every handler that indexes m_data checks this against the
        /// list bounds first, and HighlightView treats -1 as "nothing to unhighlight".
        /// </summary>
        int m_clickedIndex = -1;
        private TextView m_maxQtyTView;
        /// <summary>
        /// Set to true around each programmatic write to m_qtyEditText, so qtyEditTextChanged skips
        /// validation and AdjustLevel for text the code itself produced.
        /// </summary>
        bool m_ignoreQtyEditTextChanges;
        StockReturnsMode m_mode;

        public StockReturns() {
            IsJobDataLoaded = false;
        }

        protected override void OnCreate(Bundle bundle)
        {

            try
            {
                base.OnCreate(bundle);
                SetContentView(Resource.Layout.ReturnStockLayout);


                // A missing extra defaults to false, so the screen opens in Return mode unless the
                // caller asks for pick-up.
                bool pickupMode = Intent.GetBooleanExtra("pickupmode", false);
                m_mode = (pickupMode ? StockReturnsMode.Pickup : StockReturnsMode.Return);



                // Must run after m_mode is set, because GetControls relabels the action button for
                // Pickup mode. It must also run before LoadData, whose row highlighting and button
                // hiding use these controls.
                GetControls();

                if (m_mode == StockReturnsMode.Pickup)
                {
                    Title = "Confirm Stock";
                    // Casts the list's empty view to TextView, so the layout's empty view must be
                    // a TextView for Pickup mode to start.
                    var emptyView = ((TextView)ListView.EmptyView);
                    emptyView.Text = "No stock to confirm";
                }
                LoadData();


                ListView.ItemClick += itemClicked;




                // Keeps the soft keyboard hidden when the screen opens, even though the quantity
                // box is an EditText.
                Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
            }
            catch (Exception ex)
            {
                // Any failure during setup reports an alert, tells the user and closes the
                // activity rather than leaving a half-built screen.
                AlertHandler.SendAlert(6832, "A problem occurred in StockReturns.OnCreate", ex, AlertHandler.ALERT_LEVEL.ALDATOR);
                Toast.MakeText(this, "A problem occurred displaying the returns. Please contact support.", ToastLength.Long).Show();
                this.Finish();
            }

        }
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {

                // The item titles are the only link to OnMenuItemSelected, which matches on the
                // same strings, so renaming one means renaming both.
                if (m_mode == StockReturnsMode.Return)
                {
                    menu.Add("Return all").SetShowAsActionFlags(ShowAsAction.Always);
                }
                else
                {
                    menu.Add("Confirm all").SetShowAsActionFlags(ShowAsAction.Always);
                }


                return base.OnCreateOptionsMenu(menu);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6845, "A problem occurred in OOStockLevels.OnCreateOptionsMenu", ex, AlertHandler.ALERT_LEVEL.ALDATOR);
            }
            return false;
        }
        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            try
            {
                // The check compares title text, so any other menu item falls through to the base
                // handler unchanged.
                if (item.TitleFormatted.ToString() == "Return all")
                {
                    ReturnAll();
                }
                else if (item.TitleFormatted.ToString() == "Confirm all")
                {
                    PickUpAll();
                }


                return base.OnMenuItemSelected(featureId, item);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6846, "A problem occurred in OOStockLevels.OnMenuItemSelected", ex, AlertHandler.ALERT_LEVEL.ALDATOR);
            }
            return false;
        }


        private void itemClicked(Object sender, AdapterView.ItemClickEventArgs e)
        {
            try
            {

                ClickRow(e.Position);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6847, "A problem occurred in OOStockLevels.itemSelected", ex, AlertHandler.ALERT_LEVEL.ALDATOR);
            }

        }
        private void HighlightFirstRow()
        {
            // HighlightFirstRow is called from the Pause helper on another thread, so the row
            // change is posted to the UI thread.
            RunOnUiThread(() =>
            {
                ClickRow(0);
            });
        }
        /// <summary>
        /// Called to highlight the row and adjust the qty view/textbox to reflect the highlighted item
        /// </summary>
        private void ClickRow(int position)
        {
            try
            {
                if (m_mode == StockReturnsMode.Return)
                    ClickReturn(position);
                else
                    ClickRowPickUp(position);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6848, "A problem occurred in OOStockLevels.ClickRow", ex, AlertHandler.ALERT_LEVEL.ALDATOR);
            }
        }
        /// <summary>
        /// Pick-up has no stock limit, so only the highlight and the quantity box are updated; the
        /// available-quantity label is left as it was.
        /// </summary>
        private void ClickRowPickUp(int position)
        {
            // The highlight is moved before m_clickedIndex is overwritten, so the old index can
            // still be passed in to clear that row's background.
            m_adapter.HighlightView(position, m_clickedIndex);
            m_clickedIndex = position;

            float qty = m_data[position].Qty;

            m_ignoreQtyEditTextChanges = true;
            // Formatted with one decimal, for example 3 becomes "3.0". The ignore flag stops this
            // write from being validated and stored back.
            m_qtyEditText.Text = qty.ToString("0.0");
            m_ignoreQtyEditTextChanges = false;
        }

        private void ClickReturn(int position)
        {
            m_adapter.HighlightView(position, m_clickedIndex);
            m_clickedIndex = position;
            // A null level means there is no stock level for this code, so nothing beyond zero can
            // be returned.
            Level level = LevelList.GetLevel(m_data[position].Code);

            float qty; // Allow return of zero items
            if (level == null)
            {
                // The box shows 0, but the pending Qty in m_data is not changed, because the
                // ignore flag blocks AdjustLevel.
                qty = 0;
                m_maxQtyTView.Text = "Quantity available: 0";
            }
            else
            {
                // The quantity already on this pending change is added to the level's available
                // quantity. For example, AvailableQty 4 and a pending Qty of 2 give "Quantity
                // available: 6.0".
                float maxQty = level.AvailableQty + m_data[position].Qty;
                m_maxQtyTView.Text = "Quantity available: " + maxQty.ToString("0.0");
                qty = m_data[position].Qty;
            }
            m_ignoreQtyEditTextChanges = true;
            m_qtyEditText.Text = qty.ToString("0.0");
            m_ignoreQtyEditTextChanges = false;
        }

        /// <summary>
        /// Returns the amount of extra stock available for an item - will return float.MaxValue if in PickUp mode
        /// </summary>
        private float GetAvailableQtyForItem()
        {
            // In Pickup mode, returning float.MaxValue means the plus button and text validation
            // never cap the quantity.
            if (m_mode == StockReturnsMode.Pickup)
                return float.MaxValue;

            // Stays 0 when nothing is selected or no level exists, so any positive quantity fails
            // validation and the plus button clamps back to 0.
            float maxQty = 0;
            if (m_clickedIndex >= 0 && m_clickedIndex < m_data.Count)
            {
                Level level = LevelList.GetLevel(m_data[m_clickedIndex].Code);
                if (level != null)
                {
                    maxQty = level.AvailableQty + m_data[m_clickedIndex].Qty;
                }
            }
            return maxQty;
        }



        private void LoadData()
        {
            // The mode decides which pending list is shown; both reloads after confirming come
            // back through here.
            if (m_mode == StockReturnsMode.Return)
                m_data = PendingChangeList.GetItemsAwaitingReturn();
            else
                m_data = PendingChangeList.GetItemsAwaitingPickUp();

            // With an empty list, the action buttons are hidden and no row is highlighted, because
            // there is no row 0.
            if (m_data.Count == 0)
            {
                HideButtons();
                m_adapter = new StockReturnsListAdapter(this, m_data); // if we create an empty list list ListAdapter = null we get a crash
                ListAdapter = m_adapter;
            }
            else
            {
                m_adapter = new StockReturnsListAdapter(this, m_data);
                ListAdapter = m_adapter;


                //The highlight must occur after the view is set up, so we have to delay it.
                new Aldator.Common.Pause(500, HighlightFirstRow, this).PauseOnAnotherThread();
            }
            // Reset because the new adapter has no stored rows yet, so an old index must not be
            // passed to HighlightView as the previous row. The delayed highlight later sets the
            // index to 0.
            m_clickedIndex = -1;


        }
        private void GetControls()
        {
            m_maxQtyTView = base.FindViewById<TextView>(Resource.Id.maxQty);

            m_qtyPlusButton = base.FindViewById<Button>(Resource.Id.qtyPlusButton1);
            m_qtyMinusButton = base.FindViewById<Button>(Resource.Id.qtyMinusButton1);
            m_qtyEditText = base.FindViewById<EditText>(Resource.Id.qtyEditText);
            // Draws the default border; qtyEditTextChanged redraws it on every change so a red
            // error border clears once the value is valid.
            ConnectMobile4.Support.ViewSupport.AddBorderToView(m_qtyEditText, this);

            m_qtyMinusButton.Click += qtyMinusButton_Click;
            m_qtyPlusButton.Click += qtyPlusButton_Click;
            m_qtyEditText.TextChanged += qtyEditTextChanged;

            m_maxQtyTView.Visibility = ViewStates.Visible;
            base.FindViewById<LinearLayout>(Resource.Id.qtyLayout).Visibility = ViewStates.Visible;

            Button returnResetButton = base.FindViewById<Button>(Resource.Id.returnResetButton);

            // One button serves both modes; returnItem sends it to ReturnItem or PickUpItem based
            // on m_mode.
            returnResetButton.Click += returnItem;
            if (m_mode == StockReturnsMode.Pickup)
            {
                returnResetButton.Text = "Received item";
            }
        }

        /// <summary>
        /// The edit text changes automatically on button click - so this event also handles the case when one of our buttons is clicked
        /// </summary>
        private void qtyEditTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // The border is reset on every change, including programmatic ones, before any
                // validation.
                ConnectMobile4.Support.ViewSupport.AddBorderToView(m_qtyEditText, this);
                if (!m_ignoreQtyEditTextChanges)
                {
                    // Examples with a maximum of 6: "5" is stored through AdjustLevel; "7", "-1"
                    // and "abc" turn the border red and leave m_data unchanged.
                    float qty;

                    bool parseOK = float.TryParse(m_qtyEditText.Text, out qty);
                    if (parseOK)
                    {
                        if (qty < 0)
                            parseOK = false;
                        else if (m_clickedIndex >= 0 && m_clickedIndex < m_data.Count)
                        {
                            float maxQty = GetAvailableQtyForItem();
                            if (qty > maxQty)
                                parseOK = false;
                        }
                    }
                    if (!parseOK)
                    {
                        ConnectMobile4.Support.ViewSupport.AddBorderToView(m_qtyEditText, Android.Graphics.Color.Red, this);

                    }
                    else
                    {
                        AdjustLevel(qty);
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6849, "A problem occurred in OOStockLevels.StockReturns", ex, AlertHandler.ALERT_LEVEL.ALDATOR);
            }

        }

        private void qtyMinusButton_Click(object sender, EventArgs e)
        {
            try
            {

                float qty = 0;
                // An empty box counts as 0, so pressing minus on it shows "0.0".
                if (m_qtyEditText.Text != "")
                    qty = TConverting.ToFloat(m_qtyEditText.Text);
                qty--;
                // Only the lower bound is applied here. For example, "0.5" goes to -0.5 and is
                // clamped to 0.
                if (qty < 0)
                    qty = 0;

                m_ignoreQtyEditTextChanges = true;
                m_qtyEditText.Text = qty.ToString("0.0");
                m_ignoreQtyEditTextChanges = false;
                // Called directly because the ignore flag suppressed the text-changed path for
                // this write.
                AdjustLevel(qty);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6850, "A problem occurred in OOStockLevels.qtyMinusButton_Click", ex, AlertHandler.ALERT_LEVEL.ALDATOR);
            }
        }

        /// <summary>
        /// Updates the selected PendingChange itself, which is the object later sent by
        /// SendReturnMessages or SendPickUpMessages, and the matching row label. It does nothing
        /// when no valid row is selected.
        /// </summary>
        private void AdjustLevel(float qty)
        {
            if (m_clickedIndex >= 0 && m_clickedIndex < m_data.Count)
            {
                m_data[m_clickedIndex].Qty = qty;
                m_adapter.AdjustQty(m_clickedIndex, qty);
            }
        }

        private void qtyPlusButton_Click(object sender, EventArgs e)
        {
            try
            {

                float qty = 0;
                if (m_qtyEditText.Text != "")
                    qty = TConverting.ToFloat(m_qtyEditText.Text);
                qty++;
                // Clamped to the available quantity. For example, "5.5" with a maximum of 6
                // becomes 6.5, then 6.0; with no stock level, the maximum is 0 and the result is
                // 0.
                if (m_clickedIndex >= 0 && m_clickedIndex < m_data.Count)
                {
                    float maxQty = GetAvailableQtyForItem();
                    if (qty > maxQty)
                        qty = maxQty;
                }
                m_ignoreQtyEditTextChanges = true;
                m_qtyEditText.Text = qty.ToString("0.0");
                m_ignoreQtyEditTextChanges = false;
                AdjustLevel(qty);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6851, "A problem occurred in qtyPlusButton_Click", ex, AlertHandler.ALERT_LEVEL.ALDATOR);
            }
        }

        private void HideButtons()
        {
            // Nothing in this class makes the layout visible again, so once hidden it stays hidden
            // for this activity instance.
            FindViewById<LinearLayout>(Resource.Id.buttonLayout).Visibility = ViewStates.Gone;
        }

        private void returnItem(object sender, EventArgs e)
        {
            try
            {
                // Passes the current selection; with -1, both ReturnItem and PickUpItem do
                // nothing.
                if (m_mode == StockReturnsMode.Return)
                    ReturnItem(m_clickedIndex);
                else
                    PickUpItem(m_clickedIndex);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6852, "A problem occurred in returnItem", ex, AlertHandler.ALERT_LEVEL.ALDATOR);
            }
        }
        private void ReturnItem(int index)
        {
            if (index >= 0 && index < m_data.Count)
            {
                string itemText;
                // The description is used when a product is attached; otherwise the bare code is
                // shown.
                if (m_data[index].Product == null)
                {
                    itemText = "Are you sure you are returning " + m_data[index].Code;
                }
                else
                {
                    itemText = "Are you sure you are returning " + m_data[index].Product.Description;

                }

                // The Yes callback reads m_clickedIndex again rather than this index, so it acts
                // on whatever row is selected when the user confirms.
                AndroidDialogBox.ShowDialogBox(this, "Return item?", itemText, "Yes", "No", UserChoseToReturnItem);
            }
        }
        private void ReturnAll()
        {
            if (m_data.Count == 0)
                return;

            // The wording switches between singular and plural; both paths end in the same
            // callback, which sends every item in m_data.
            if (m_data.Count == 1)
                AndroidDialogBox.ShowDialogBox(this, "Return item?", "Are you sure you are returning this item",
                     "Yes", "No", UserChoseToReturnAll);
            else
            {
                AndroidDialogBox.ShowDialogBox(this, "Return items?", "Are you sure you are returning these " + m_data.Count.ToString() + " items",
                     "Yes", "No", UserChoseToReturnAll);
            }
        }

        private void UserChoseToReturnItem(object sender, DialogClickEventArgs e)
        {
            try
            {
                // Wrapping the selected change in a new one-item list makes SendReturnMessages
                // send only that item, not the whole screen's list.
                PendingChangeList singleItem = new PendingChangeList();
                singleItem.Add(m_data[m_clickedIndex]);
                singleItem.SendReturnMessages();
                Aldator.Connect.Common.ServerCommunication.BaseHttpFuncs.SynchronizeWithServer();
                // The reload comes after sending and syncing, rebuilds the adapter from
                // PendingChangeList and clears the selection.
                LoadData();
                Toast.MakeText(this, "The items have been marked as returned", ToastLength.Long).Show();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6853, "A problem occurred in StockReturns.UserChoseToReturnItem", ex, AlertHandler.ALERT_LEVEL.ALDATOR);
            }
        }

        private void UserChoseToReturnAll(object sender, DialogClickEventArgs e)
        {
            try
            {
                // Sends every item currently listed, with the quantities as last adjusted on
                // screen.
                m_data.SendReturnMessages();
                Aldator.Connect.Common.ServerCommunication.BaseHttpFuncs.SynchronizeWithServer();
                LoadData();
                Toast.MakeText(this, "All the items have been marked as returned", ToastLength.Long).Show();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6854, "A problem occurred in StockReturns.UserChoseToReturnAll", ex, AlertHandler.ALERT_LEVEL.ALDATOR);
            }
        }

        private void PickUpItem(int index)
        {
            if (index >= 0 && index < m_data.Count)
            {
                string itemText;
                if (m_data[index].Product == null)
                {
                    // Same fallback as ReturnItem: the code is shown when no product is attached.
                    itemText = "Are you sure you received " + m_data[index].Code;
                }
                else
                {
                    itemText = "Are you sure you received " + m_data[index].Product.Description;

                }

                AndroidDialogBox.ShowDialogBox(this, "Received item?", itemText, "Yes", "No", UserChoseToPickUpItem);
            }
        }
        /// <summary>
        /// Mirrors ReturnAll but confirms pick-up; an empty list shows no dialog.
        /// </summary>
        private void PickUpAll()
        {
            if (m_data.Count == 0)
                return;

            if (m_data.Count == 1)
                AndroidDialogBox.ShowDialogBox(this, "Pick up item?", "Are you sure you received this item",
                     "Yes", "No", UserChoseToPickUpAll);
            else
            {
                AndroidDialogBox.ShowDialogBox(this, "Pick up items?", "Are you sure you received these " + m_data.Count.ToString() + " items",
                     "Yes", "No", UserChoseToPickUpAll);
            }
        }

        private void UserChoseToPickUpItem(object sender, DialogClickEventArgs e)
        {
            try
            {
                // Like UserChoseToReturnItem, but it sends pick-up messages for the one selected
                // item.
                PendingChangeList singleItem = new PendingChangeList();
                singleItem.Add(m_data[m_clickedIndex]);
                singleItem.SendPickUpMessages();
                Aldator.Connect.Common.ServerCommunication.BaseHttpFuncs.SynchronizeWithServer();
                LoadData();
                Toast.MakeText(this, "The item have been marked as picked up", ToastLength.Long).Show();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6855, "A problem occurred in StockReturns.UserChoseToPickUpItem", ex, AlertHandler.ALERT_LEVEL.ALDATOR);
            }
        }

        private void UserChoseToPickUpAll(object sender, DialogClickEventArgs e)
        {
            try
            {
                // Sends pick-up messages for every listed item, then synchronises and reloads.
                m_data.SendPickUpMessages();
                Aldator.Connect.Common.ServerCommunication.BaseHttpFuncs.SynchronizeWithServer();
                LoadData();
                Toast.MakeText(this, "All the items have been marked as picked up", ToastLength.Long).Show();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6856, "A problem occurred in StockReturns.UserChoseToPickUpAll", ex, AlertHandler.ALERT_LEVEL.ALDATOR);
            }
        }

    }

    /// <summary>
    /// Builds one row per pending change and keeps each row and its quantity label by position, so
    /// the activity can recolour or relabel a row without rebuilding the list.
    /// </summary>
    public class StockReturnsListAdapter : BaseAdapter<PendingChange>
    {
        Activity m_context;
        /// <summary>
        /// The same list instance the activity holds as m_data, so quantity edits made there show
        /// up in GetView.
        /// </summary>
        public PendingChangeList Items;
        List<LinearLayout> m_views;
        /// <summary>
        /// Holds the quantity label of each built row, indexed by list position for AdjustQty.
        /// </summary>
        List<TextView> m_qtyTextViews = new List<TextView>();

        public StockReturnsListAdapter(Activity context, PendingChangeList items)
        {
            m_context = context;
            Items = items;
            m_views = new List<LinearLayout>();

        }
        public override int Count
        {
            get { return Items.Count; }
        }
        public override PendingChange this[int position]
        {
            get { return Items[position]; }
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Every call builds a new row and ignores convertView, and each row is stored at its
            // position in m_views and m_qtyTextViews.
            PendingChange OOStockListResult = Items[position];

            LinearLayout rowLayout = new LinearLayout(m_context);
            rowLayout.Orientation = Orientation.Horizontal;

            LinearLayout column1 = new LinearLayout(m_context);
            column1.Orientation = Orientation.Vertical;
            rowLayout.AddView(column1);

            TextView textView = new TextView(m_context);
            // ServerReturnExtraInfo is read without a null check, so every listed change must
            // carry it.
            textView.Text = OOStockListResult.Code + " (ref: " + OOStockListResult.ServerReturnExtraInfo.OORef + ")";
            textView.SetTextColor(Color.Black);
            textView.SetTextSize(ComplexUnitType.Sp, 18);
            column1.AddView(textView);

            textView = new TextView(m_context);
            // An item without a product gets an empty second line instead of a description.
            textView.Text = (OOStockListResult.Product == null ? "" : OOStockListResult.Product.Description);
            textView.SetTextColor(Color.Black);
            textView.SetTextSize(ComplexUnitType.Sp, 18);
            column1.AddView(textView);

            textView = new TextView(m_context);
            textView.Text = OOStockListResult.Qty.ToString("0.0") + " item(s)";
            textView.SetTextColor(Color.Black);
            textView.SetTextSize(ComplexUnitType.Sp, 14);
            column1.AddView(textView);
            // This is the label AdjustQty rewrites, and it uses the same "0.0 item(s)" format.
            SetAtPosition(m_qtyTextViews, position, textView);

            column1.AddView(Aldator.Common.VIEWFuncs.GetSeperator(m_context, Color.Black));

            // HighlightView and AdjustQty index these lists by list position; a later GetView
            // call for the same position replaces the stored row.
            SetAtPosition(m_views, position, rowLayout);
            return rowLayout;
        }

        /// <summary>
        /// Pads the list with nulls up to the position, then stores the item. For example, an empty
        /// list with position 2 gets three nulls, then index 2 is replaced.
        /// </summary>
        private static void SetAtPosition<T>(List<T> list, int position, T item) where T : class
        {
            while (list.Count <= position)
                list.Add(null);
            list[position] = item;
        }

        public void HighlightView(int position, int previouslyHighlightedPosition)
        {
            // Both positions must already have been built by GetView. The previous row goes back
            // to white and the new one turns yellow.
            if (previouslyHighlightedPosition != -1)
            {
                LinearLayout prevView = m_views[previouslyHighlightedPosition];
                prevView.SetBackgroundColor(Color.White);
                prevView.RefreshDrawableState();
            }
            LinearLayout row = m_views[position];
            row.SetBackgroundColor(Color.Yellow);
            row.RefreshDrawableState();
        }
        public void AdjustQty(int position, float qty)
        {
            // Changes only the label; the PendingChange quantity is set by the activity before
            // this call.
            m_qtyTextViews[position].Text = qty.ToString("0.0") + " item(s)";
            m_qtyTextViews[position].RefreshDrawableState();
        }

        public override long GetItemId(int position)
        {
            // The position doubles as the id, since the rows have no other key here.
            return position;
        }
    }


}
