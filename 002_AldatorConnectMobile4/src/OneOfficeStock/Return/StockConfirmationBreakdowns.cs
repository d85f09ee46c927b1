/*
 * Shows the pending stock changes for one order number and lets the user correct the quantity of
 * each before sending them all. The "pickupmode" intent extra chooses between return and pickup
 * flows. OnCreate reads the mode and order number, wires the quantity controls, then LoadData
 * fills m_data and the list adapter and, after a short pause, selects the first row. Selecting a
 * row sets m_clickedIndex, which the text box, plus and minus paths use through AdjustLevel to
 * write a new quantity into both m_data and the adapter. The menu action asks for confirmation,
 * sends the messages, synchronizes with the server and closes. A separate adapter groups pending
 * changes into one highlightable row per OORef.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Aldator.Common;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.JobLibrary.OneOfficeStock;
using Aldator.Connect.Common;
using Aldator.ConnectMobile4.Support;


namespace Aldator.ConnectMobile4.OneOfficeStock.Return
{
    [Activity(Label = "Return Stock")]
    public class StockConfirmationBreakdowns : BaseListActivity
    {
        /// <summary>
        /// -1 means no row is selected. LoadData resets it, and quantity edits are written back
        /// only while it is a valid index into m_data.
        /// </summary>
        int m_clickedIndex = -1;
        Button m_qtyPlusButton;
        Button m_qtyMinusButton;
        EditText m_qtyEditText;
        PendingChangeList m_data;
        StockConfirmationBreakdownListAdapter m_adapter;
        TextView m_maxQtyTView;
        /// <summary>
        /// Set around every programmatic write to m_qtyEditText, so the TextChanged handler returns
        /// early instead of validating the value and applying it a second time.
        /// </summary>
        bool m_ignoreQtyEditTextChanges;
        StockReturnsMode m_mode;
        string m_orderNumber;
        /// <summary>
        /// Holds the row last painted yellow, so the next selection can paint it white again.
        /// </summary>
        private LinearLayout m_previouslyHighlightedView;

        public StockConfirmationBreakdowns()
        {
            IsJobDataLoaded = false;
        }

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                SetContentView(Resource.Layout.StockConfirmationBreakdowns);
                // A missing extra reads as false, so the screen runs in return mode unless pickup
                // is asked for.
                var pickupmode = Intent.GetBooleanExtra("pickupmode", false);
                m_mode = pickupmode ? StockReturnsMode.Pickup : StockReturnsMode.Return;
                m_orderNumber = this.Intent.GetStringExtra("ordernumber");
                // Controls are looked up before LoadData, because the delayed first-row selection
                // that LoadData schedules writes into m_qtyEditText and m_maxQtyTView.
                GetControls();
                if (m_mode == StockReturnsMode.Pickup)
                {
                    // Pickup mode changes only the title and the empty-list text. This cast
                    // requires the ListView's empty view to be a TextView.
                    Title = "Confirm Stock";
                    ((TextView)ListView.EmptyView).Text = "No stock to confirm";
                }
                LoadData();

                ListView.ItemClick += itemClicked;

                Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
                RequestedOrientation = Android.Content.PM.ScreenOrientation.Nosensor;
            }
            catch (System.Exception e)
            {
                // Any setup failure is reported, shown as a toast, and the activity is closed
                // rather than left half built.
                AlertHandler.SendAlert((int)AppErrors.StockReturnsStockConfirmationBreakdownsProblem, "A problem occurred in StockReturns.StockConfirmationBreakdowns", e, AlertHandler.PROBLEM);
                Android.Widget.Toast t = Toast.MakeText(this, "A problem occurred displaying the returns. Please contact support.", ToastLength.Long);
                t.Show();
                this.Finish();
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                // The item text depends on the mode. OnMenuItemSelected matches these exact
                // strings, so both places must change together.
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
            catch (System.Exception e)
            {
                AlertHandler.SendAlert((int)AppErrors.StockReturnsOnCreateMenuProblem, "A problem occurred in OOStockLevels.OnCreateOptionsMenu", e, AlertHandler.PROBLEM);
                return false;
            }
        }


        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            try
            {
                // Items are added without ids, so the action is chosen by comparing the title
                // text.
                if (item.TitleFormatted.ToString() == "Return all")
                    ReturnAll();
                else if (item.TitleFormatted.ToString() == "Confirm all")
                    PickUpAll();

                return base.OnMenuItemSelected(featureId, item);
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert((int)AppErrors.OOStockLevelsMenuItemSelectedProblem, "A problem occurred in OOStockLevels.OnMenuItemSelected", e, AlertHandler.PROBLEM);
                return false;
            }
        }

        private void itemClicked(object sender, AdapterView.ItemClickEventArgs e)
        {
            try
            {
                ClickRow(e.View, e.Position);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert((int)AppErrors.OOStockLevelsOnCreateProblem, "A problem occurred in OOStockLevels.itemSelected", ex, AlertHandler.PROBLEM);
            }
        }

        private void HighlightView(View view, int position)
        {
            // Row views are cast to LinearLayout, so the adapter must supply LinearLayout rows.
            LinearLayout vw = (LinearLayout)view;
            if (m_previouslyHighlightedView != null)
            {
                m_previouslyHighlightedView.SetBackgroundColor(Color.White);
                m_previouslyHighlightedView = null;
            }


            vw.SetBackgroundColor(Android.Graphics.Color.Yellow);

            m_previouslyHighlightedView = vw;
        }

        private void HighlightFirstRow()
        {
            // Pause calls this from another thread, so the click is posted to the UI thread.
            // GetChildAt(0) is the first visible child, which is the first row right after
            // loading.
            RunOnUiThread(() =>
            {
                ClickRow(ListView.GetChildAt(0), 0);
            });
        }
        private void ClickRow(View view, int position)
        {
            try
            {
                // The mode-specific handler records the index and fills the quantity box.
                // Highlighting comes last, so an exception in the handler leaves the old highlight
                // in place.
                if (m_mode == StockReturnsMode.Return)
                {
                    ClickReturn(position);
                }
                else
                {
                    ClickRowPickUp(position);
                }
                HighlightView(view, position);
            }
            catch (System.Exception e)
            {
                AlertHandler.SendAlert((int)AppErrors.OOStockLevelsClickRowProblem, "A problem occurred in OOStockLevels.ClickRow", e, AlertHandler.PROBLEM);
            }
        }


        private void ClickRowPickUp(int position)
        {
            m_clickedIndex = position;
            float qty = m_data[position].Qty;
            // The box is filled with the ignore flag set, so the row's own quantity is not
            // validated and reapplied as if the user had typed it.
            m_ignoreQtyEditTextChanges = true;
            m_qtyEditText.Text = qty.ToString("0.0");
            m_ignoreQtyEditTextChanges = false;
        }

        private void ClickReturn(int position)
        {
            m_clickedIndex = position;
            // The stock level for the row's code sets the upper limit shown to the user.
            Level level = LevelList.GetLevel(m_data[position].Code);

            float qty;
            if (level == null)
            {
                // With no level, the box and the label both show 0, while the row's quantity in
                // m_data is left as it was.
                qty = 0f;
                m_maxQtyTView.Text = "Quantity available: 0";
            }
            else
            {
                // The limit is the level's available quantity plus what this row already holds.
                // For example, 3.0 available and 2.0 on the row shows "Quantity available: 5.0".
                float maxQty = level.AvailableQty + m_data[position].Qty;
                m_maxQtyTView.Text = "Quantity available: " + maxQty.ToString("0.0");
                qty = m_data[position].Qty;
            }
            m_ignoreQtyEditTextChanges = true;
            m_qtyEditText.Text = qty.ToString("0.0");
            m_ignoreQtyEditTextChanges = false;
        }

        private float GetAvailableQtyForItem()
        {
            // Pickup has no upper bound. float.MaxValue lets any non-negative entry through the
            // range checks.
            if (m_mode == StockReturnsMode.Pickup)
                return float.MaxValue;

            // Uses the same formula as ClickReturn. It returns 0 when no row is selected or the
            // code has no level, which rejects any positive quantity.
            float availableQty = 0f;
            if (m_clickedIndex >= 0 && m_clickedIndex < m_data.Count)
            {
                Level level = LevelList.GetLevel(m_data[m_clickedIndex].Code);
                if (level != null)
                {
                    availableQty = level.AvailableQty + m_data[m_clickedIndex].Qty;
                }
            }
            return availableQty;
        }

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
            // Narrows the mode's pending list to the changes for this order number only.
            m_data = m_data.GetChangesForOOref(m_orderNumber);
            if (m_data.Count == 0)
            {
                // With nothing to confirm, the button area is hidden, but an adapter is still set
                // so the list shows its empty view.
                HideButtons();
                m_adapter = new StockConfirmationBreakdownListAdapter(this, m_data);
                ListAdapter = m_adapter;
            }
            else
            {
                m_adapter = new StockConfirmationBreakdownListAdapter(this, m_data);
                ListAdapter = m_adapter;
                // The first row is selected 500 ms later on another thread, so row views exist
                // when HighlightFirstRow reads GetChildAt(0).
                new Aldator.Common.Pause(500, new Aldator.Common.Pause.CallBack(HighlightFirstRow), this).PauseOnAnotherThread();
            }
            // Runs before the delayed selection fires, and that selection then sets the index
            // again.
            m_clickedIndex = -1;
        }


        void GetControls()
        {
            m_maxQtyTView = FindViewById<TextView>(Resource.Id.maxQtyTView);
            m_qtyPlusButton = FindViewById<Button>(Resource.Id.qtyPlusButton);
            m_qtyMinusButton = FindViewById<Button>(Resource.Id.qtyMinusButton);
            m_qtyEditText = FindViewById<EditText>(Resource.Id.qtyEditText);
            Aldator.ConnectMobile4.Support.ViewSupport.AddBorderToView(m_qtyEditText, this);
            m_qtyMinusButton.Click += qtyMinusButton_Click;
            m_qtyPlusButton.Click += qtyPlusButton_Click;
            // TextChanged also fires for programmatic writes, which is why those writes set
            // m_ignoreQtyEditTextChanges.
            m_qtyEditText.TextChanged += qtyEditTextChanged;
            // The quantity label and editor are made visible in both modes.
            m_maxQtyTView.Visibility = ViewStates.Visible;
            FindViewById<LinearLayout>(Resource.Id.qtyLinearLayout).Visibility = ViewStates.Visible;
        }



        private void qtyEditTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // The default border is restored first, so a red error border clears once the
                // entry becomes valid. This also happens when the change is being ignored.
                ViewSupport.AddBorderToView(m_qtyEditText, this);
                if (m_ignoreQtyEditTextChanges)
                {
                    return;
                }
                float myfloat;
                // Empty or non-numeric text fails here and turns the border red, leaving m_data
                // unchanged.
                bool result = float.TryParse(m_qtyEditText.Text, out myfloat);
                if (result)
                {
                    if (myfloat < 0f)
                    {
                        result = false;
                    }
                    else
                    {
                        // The checks run in order: non-negative, whole when integers-only is on,
                        // then not above the available quantity. For example, with 5.0 available,
                        // typing "6" shows red and typing "4" writes 4 into the row.
                        if (OOStockHelpers.IntegersOnly() && myfloat % 1 != 0)
                        {
                            result = false;
                        }
                        else if (m_clickedIndex >= 0 && m_clickedIndex < m_data.Count)
                        {
                            // The range is checked only when a row is selected. Without one,
                            // AdjustLevel ignores the value anyway.
                            float availableQty = GetAvailableQtyForItem();
                            if (myfloat > availableQty)
                            {
                                result = false;
                            }
                        }
                    }
                }
                if (!result)
                {
                    ViewSupport.AddBorderToView(m_qtyEditText, Color.Red, this);
                }
                else
                {
                    AdjustLevel(myfloat);
                }
            }
            catch (System.Exception ex)
            {
                AlertHandler.SendAlert((int)AppErrors.StockReturnsqtyEditTextChangedProblem, "A problem occurred in OOStockLevels.StockReturns", ex, AlertHandler.PROBLEM);
            }
        }

        private void qtyMinusButton_Click(object sender, EventArgs e)
        {
            try
            {
                float myqty = 0f;
                // An empty box counts as 0.
                if (m_qtyEditText.Text != "") myqty = m_qtyEditText.Text.ToFloat();
                myqty -= 1;
                // Clamped at zero, so 0.5 becomes 0 rather than -0.5. No whole-number rounding
                // happens here, so in integers-only mode 2.5 becomes 1.5 and AdjustLevel rejects
                // it with a message.
                if (myqty < 0)
                {
                    myqty = 0;
                }
                m_ignoreQtyEditTextChanges = true;
                m_qtyEditText.Text = myqty.ToString("0.0");
                m_ignoreQtyEditTextChanges = false;
                // Applied directly, because the ignore flag kept the TextChanged handler from
                // doing it.
                AdjustLevel(myqty);
            }
            catch (System.Exception ex)
            {
                AlertHandler.SendAlert((int)AppErrors.qtyMinusButton_ClickProblem, "A problem occurred in OOStockLevels.qtyMinusButton_Click", ex, AlertHandler.PROBLEM);
            }
        }
        private void AdjustLevel(float qty)
        {
            // A fractional quantity in integers-only mode shows a message and writes nothing.
            if (OOStockHelpers.IntegersOnly() && (qty % 1f != 0))
            {
                Aldator.Common.MessageBox.Show("The quantity must be a positive whole number", "Quantity must be whole number");
            }
            else if (m_clickedIndex >= 0 && m_clickedIndex < m_data.Count)
            {
                // The row in m_data and the adapter's copy are both updated, then the list is
                // redrawn so the row shows the new quantity.
                m_data[m_clickedIndex].Qty = qty;
                m_adapter.AdjustQty(m_clickedIndex, qty);
                ListView.InvalidateViews();
            }
        }

        private void qtyPlusButton_Click(object sender, EventArgs e)
        {
            try
            {
                float myqty = 0f;
                if (m_qtyEditText.Text != "") myqty = m_qtyEditText.Text.ToFloat();
                myqty += 1;
                // The increment is capped at the available quantity. With 5.0 available and 5.0
                // entered, pressing plus stays at 5.0. When the code has no level the cap is 0,
                // and pickup has no cap.
                if (m_clickedIndex >= 0 && m_clickedIndex < m_data.Count)
                {
                    float availableQty = GetAvailableQtyForItem();
                    if (myqty > availableQty)
                    {
                        myqty = availableQty;
                    }

                }
                m_ignoreQtyEditTextChanges = true;
                m_qtyEditText.Text = myqty.ToString("0.0");
                m_ignoreQtyEditTextChanges = false;
                AdjustLevel(myqty);
            }
            catch (System.Exception ex)
            {
                AlertHandler.SendAlert((int)AppErrors.StockReturnsProblem, "A problem occurred in qtyPlusButton_Click", ex, AlertHandler.PROBLEM);
            }
        }

        private void HideButtons()
        {
            // Hides the whole button area, which LoadData does when there are no rows.
            FindViewById<LinearLayout>(Resource.Id.buttonLayout).Visibility = ViewStates.Gone;
        }

        void returnItem(object sender, EventArgs e)
        {
            try
            {
                // Runs the same mode-specific confirm-all action as the menu item.
                if (m_mode == StockReturnsMode.Return)
                    ReturnAll();
                else
                    PickUpAll();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert((int)AppErrors.StockReturnsProblem, "A problem occurred in returnItem", ex, AlertHandler.PROBLEM);
            }
        }

        private void ReturnAll()
        {
            // An empty list does nothing. Otherwise the wording depends on the count, and sending
            // happens only when Yes calls UserChoseToReturnAll.
            if (m_data.Count == 0)
            {
                return;
            }
            else if (m_data.Count == 1)
            {
                AndroidDialogBox.ShowDialogBox(this, "Confirm Return", "Are you sure you are returning this item", "Yes", "No", UserChoseToReturnAll);
            }
            else
            {
                AndroidDialogBox.ShowDialogBox(this, "Confirm Return", "Are you sure you are returning these " + m_data.Count.ToString() + " items", "Yes", "No", UserChoseToReturnAll);
            }
        }
        private void UserChoseToReturnAll(object sender, Android.Content.DialogClickEventArgs e)
        {
            try
            {
                // Sends one return for each entry in m_data, with any edited quantities, then
                // synchronizes. If a step throws, the alert is sent and the activity stays open
                // without the toast.
                m_data.SendReturnMessages();
                BaseHttpFuncs.SynchronizeWithServer();
                LoadData();
                Toast t = Toast.MakeText(this, "All the items have been marked as returned", ToastLength.Long);
                t.Show();
                this.Finish();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert((int)AppErrors.StockReturnsUserChoseToReturnAllProblem, "A problem occurred in StockReturns.UserChoseToReturnAll", ex, AlertHandler.PROBLEM);
            }
        }






        private void PickUpAll()
        {
            if (m_data.Count == 0)
            {
                return;
            }
            else if (m_data.Count == 1)
            {
                // Mirrors ReturnAll for pickup. Only the Yes button calls UserChoseToPickUpAll.
                AndroidDialogBox.ShowDialogBox(this, "Confirm Receipt", "Are you sure the recorded quantity is correct?", "Yes", "No", UserChoseToPickUpAll);
            }
            else
            {
                AndroidDialogBox.ShowDialogBox(this, "Confirm Receipt", "Are you sure the recorded quantities are correct?", "Yes", "No", UserChoseToPickUpAll);
            }
        }

        private void UserChoseToPickUpAll(object sender, Android.Content.DialogClickEventArgs e)
        {
            try
            {
                // Sends the pickup messages with the quantities as edited on this screen,
                // synchronizes, then reloads, shows the toast and closes.
                m_data.SendPickUpMessages();
                BaseHttpFuncs.SynchronizeWithServer();
                LoadData();
                Toast t = Toast.MakeText(this, "All the items have been marked as picked up", ToastLength.Long);
                t.Show();
                this.Finish();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert((int)AppErrors.StockReturnsUserChoseToPickUpAllProblem, "A problem occurred in StockReturns.UserChoseToPickUpAll", ex, AlertHandler.PROBLEM);
            }
        }

        /// <summary>
        /// Chosen once in OnCreate. It decides the list source, the menu text, the row-click
        /// handler and whether quantities are capped.
        /// </summary>
        enum StockReturnsMode
        {
            Return,Pickup        
        }

    }
    /// <summary>
    /// Shows one row per distinct OORef among the pending changes, each with its change count, and
    /// tracks row views by position for highlighting.
    /// </summary>
    public class StockConfirmationListAdapter : BaseAdapter<PendingChangeGroup>
    {
        Activity m_context;
        public List<PendingChangeGroup> Items;
        /// <summary>
        /// Row views indexed by position, filled as GetView renders them. Entries stay null until
        /// that position has been rendered.
        /// </summary>
        List<LinearLayout> m_views;
        List<TextView> m_qtyTextViews = new List<TextView>();

        public StockConfirmationListAdapter(Activity context, PendingChangeList items)
        {
            m_context = context;
            Items = new List<PendingChangeGroup>();


            // Distinct keeps first-appearance order. For example, changes with refs A, B, A give
            // group A with 2 changes, then group B with 1.
            foreach (string id in items.Select(i => i.ServerReturnExtraInfo.OORef).Distinct().ToList())
            {
                Items.Add(new PendingChangeGroup(id, items.Where(i => i.ServerReturnExtraInfo.OORef == id).ToList()));
            }
                      

            m_views = new List<LinearLayout>();
        }

        public override int Count
        {
            get { return Items.Count; }
        }

        public override PendingChangeGroup this[int position]
        {
            get { return Items[position]; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            PendingChangeGroup item = Items[position];

            // A new row view is built on every call and convertView is not reused. Each built view
            // is stored in m_views at its position.
            LinearLayout view = new LinearLayout(m_context);
            view.Orientation = Android.Widget.Orientation.Horizontal;
            LinearLayout linearLayout = new LinearLayout(m_context);
            linearLayout.Orientation = Android.Widget.Orientation.Vertical;
            view.AddView(linearLayout);

            TextView nameView = new TextView(m_context);
            nameView.Text = item.ID;
            nameView.SetTextColor(Color.Black);
            nameView.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
            linearLayout.AddView(nameView);
            nameView = new TextView(m_context);
            // The second line shows how many pending changes the group holds.
            nameView.Text = item.PendingChanges.Count.ToString() + " orderlines";
            nameView.SetTextColor(Color.Black);
            nameView.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);
            linearLayout.AddView(nameView);
            linearLayout.AddView(Aldator.Common.VIEWFuncs.GetSeperator(m_context, Color.Black));
            while (m_views.Count <= position) m_views.Add(null);
            m_views[position] = view;


            return view;
        }

        /// <summary>
        /// Pass -1 when nothing was highlighted before. Both positions must already have been
        /// rendered by GetView, or their m_views entry is null.
        /// </summary>
        public void HighlightView(int position, int previouslyHighlightedPosition)
        {
            if (previouslyHighlightedPosition != -1)
            {
                LinearLayout vw = m_views[previouslyHighlightedPosition];
                vw.SetBackgroundColor(Color.White);
                vw.RefreshDrawableState();
            }

            LinearLayout thisOne = m_views[position];
            thisOne.SetBackgroundColor(Android.Graphics.Color.Yellow);
            thisOne.RefreshDrawableState();
        }

        /// <summary>
        /// Items have no ids of their own, so the position serves as the id.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }
    }

}
