/*
 * Runs an Android list screen of stock parts waiting to be picked up plus depot-reserved items.
 * The user can highlight rows and confirm to collect them, or long-press a row to cancel part of
 * an order or a depot reservation. RefreshView reloads both lists from the local database, applies
 * the current supplier filter, rebuilds the options menu and installs a new adapter, which also
 * clears every highlight. The adapter's PosHighlighted positions and the m_isCancelMode flag are
 * the shared state: SetUpCancelOrder and RevertFromCancelMode switch the mode, show or hide the
 * cancel quantity panel and retitle the confirm button. Depot actions wait on yes/no dialogs whose
 * callbacks read fields set just before each dialog opens.
 */
using System;

using Android.App;
using Android.OS;
using Android.Widget;
using System.Collections.Generic;

using Aldator.Common;
using Aldator.Connect.Common;
using Android.Views;
using Aldator.Connect.JobLibrary.Stock.OrderRequest;
using Aldator.Connect.JobLibrary.Stock.StockPickUp;
using Aldator.ConnectMobile4.Support;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Stock;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Stock.Order;
using Android.Content;
using Aldator.Connect.JobLibrary.Stock.StockNotUsed;
using Android.Graphics;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Stock.Transfer;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.JobLibrary.Stock.Products;
using ServerCommunicationRequests = Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests;

namespace Aldator.ConnectMobile4.Stock.Collection
{
    [Activity(Label = "Stock Collection")]
    public class StockAvailableToCollect : BaseListActivity
    {
        /// <summary>
        /// Maps each supplier filter menu item to its supplier name, plus the "Select all
        /// suppliers" item to that same text; PopulateOptionsMenu rebuilds it and
        /// OnMenuItemSelected looks items up in it.
        /// </summary>
        Dictionary<IMenuItem, string> m_supplierFilterMenuItems = new Dictionary<IMenuItem, string>();

        /// <summary>
        /// Pick-up parts after the supplier filter is applied; RefreshView replaces this list on
        /// every reload.
        /// </summary>
        PartInProgressList m_parts;
        /// <summary>
        /// Depot-reserved items; the supplier filter is never applied to these.
        /// </summary>
        PartNotUsedList m_depotItems;
        /// <summary>
        /// Replaced on every refresh, so PosHighlighted and AllViews start empty again after each
        /// reload.
        /// </summary>
        StockCollectionListAdapter m_listAdapter;

        /// <summary>
        /// The layout must be set before any FindViewById call; the list is filled before its click
        /// handler is attached. Any failure is reported and shown as a toast, but the screen stays
        /// open.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);

                SetContentView(Resource.Layout.stockAvailableToCollect);

                // The matching unsubscribe in OnDestroy stops this static event from holding on to
                // the activity after it closes.
                ServerCommunicationRequests.Stock.StockHasBeenUpdatedForPickUp += Stock_StockHasBeenUpdatedForPickUp;

                m_confirmButton = FindViewById<Button>(Resource.Id.confirmBtn);
                m_confirmButton.Click += confirm_Click;

                FindViewById<Button>(Resource.Id.plusBtn).Click += plusQtyButton_Click;
                FindViewById<Button>(Resource.Id.minusBtn).Click += minusQtyButton_Click;

                m_cancelQtyEditTxt = FindViewById<EditText>(Resource.Id.cancelQtyEditTxt);

                ViewSupport.AddBorderToView(m_cancelQtyEditTxt, this);

                // The cancel panel starts hidden; this call also caches both layouts so
                // AddCancelLinearLayout can put the same panel back later.
                RemoveCancelLinearLayout();

                RefreshView();

                ListView.ItemClick += ListView_ItemClick;

                // A long press on a row opens the menu built by OnCreateContextMenu.
                RegisterForContextMenu(ListView);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6696, "A problem occurred in StockAvailableToCollect.OnCreate", ex);
                Toast.MakeText(this, "A problem occurred opening this screen. If it persists please contact support.", ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Lowers the cancel quantity by one and never goes below zero; for example "0.5" becomes
        /// -0.5 and is then shown as "0.0". The result is always written back with one decimal
        /// place.
        /// </summary>
        void minusQtyButton_Click(object sender, EventArgs e)
        {
            // An empty quantity edit box counts as zero
            float currentQuantity = 0;
            if (m_cancelQtyEditTxt.Text != "")
            {
                currentQuantity = m_cancelQtyEditTxt.Text.ToFloat();
            }

            currentQuantity -= 1;

            if (currentQuantity < 0)
            {
                currentQuantity = 0;
            }

            m_cancelQtyEditTxt.Text = currentQuantity.ToString("0.0");
        }

        /// <summary>
        /// Raises the cancel quantity by one, capped at what remains to cancel on m_cancelPart,
        /// which SetUpCancelOrder sets. For example, with ordered 5, picked up 2, cancelled 1 and
        /// temporarily cancelled 0, the cap is 2, so 1.5 becomes 2.5 and is clamped to "2.0".
        /// </summary>
        void plusQtyButton_Click(object sender, EventArgs e)
        {
            // An empty quantity edit box counts as zero
            float currentQuantity = 0;
            if (m_cancelQtyEditTxt.Text != "")
            {
                currentQuantity = m_cancelQtyEditTxt.Text.ToFloat();
            }

            currentQuantity += 1;

            // Can only cancel the amount we have left
            float quantityCanCancel = m_cancelPart.Quantities.QtyOrdered - m_cancelPart.Quantities.QtyPickedUp - m_cancelPart.Quantities.QtyCancelled - m_cancelPart.Quantities.QtyCancelledTemp;
            
            if (currentQuantity > quantityCanCancel)
            {
                currentQuantity = quantityCanCancel;
            }

            m_cancelQtyEditTxt.Text = currentQuantity.ToString("0.0");
        }

        /// <summary>
        /// Looks up both layouts and detaches the cancel panel from its parent; the stored
        /// references let AddCancelLinearLayout insert the same view again.
        /// </summary>
        void RemoveCancelLinearLayout()
        {
            m_cancelLinearLayout = FindViewById<LinearLayout>(Resource.Id.cancelLinearLayout);
            m_parentLinearLayout = FindViewById<LinearLayout>(Resource.Id.activityParentLinLayout);

            m_parentLinearLayout.RemoveView(m_cancelLinearLayout);
        }

        void AddCancelLinearLayout()
        {
            // Skipped while already in cancel mode, because the panel is already attached and
            // Android refuses to add a view that already has a parent.
            if (m_cancelLinearLayout != null && m_parentLinearLayout != null && !m_isCancelMode)
            {
                // Add the linear layout back in as the first view so it comes above everything else
                m_parentLinearLayout.AddView(m_cancelLinearLayout, 0);
            }
        }

        /// <summary>
        /// Stores the long-pressed position in m_cancelSelectedIndex before the bounds check.
        /// "Cancel" is offered only when that position falls within AllViews. OnMenuItemSelected
        /// later matches this item by its title, not by its id.
        /// </summary>
        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            base.OnCreateContextMenu(menu, v, menuInfo);

            AdapterView.AdapterContextMenuInfo info = (AdapterView.AdapterContextMenuInfo)menuInfo;

            m_cancelSelectedIndex = info.Position;

            if (m_cancelSelectedIndex >= 0 && m_cancelSelectedIndex <= m_listAdapter.AllViews.GetUpperBound(0))
            {
                Java.Lang.ICharSequence menuTitle = new Java.Lang.String("Cancel");
                menu.Add(0, 1, 0, menuTitle);
            }
        }

        IMenu m_optionsMenu;

        /// <summary>
        /// Keeps the menu so that RefreshView can rebuild its entries later through
        /// PopulateOptionsMenu.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            m_optionsMenu = menu;

            PopulateOptionsMenu();

            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Does nothing until Android has supplied the menu; before that, the menu is built in
        /// OnCreateOptionsMenu. Supplier filters are added only when there are at least two
        /// suppliers. For example, three suppliers give Synchronise, three "Filter by" items and
        /// "Select all suppliers".
        /// </summary>
        void PopulateOptionsMenu()
        {
            if (m_optionsMenu != null)
            {
                m_supplierFilterMenuItems.Clear();   // these are only applied to the previous menu

                m_optionsMenu.Clear();
                m_optionsMenu.Add("Synchronise");

                // Add supplier filters if there are suppliers
                if (m_parts != null)
                {
                    // Suppliers are read from the list before any filter is applied, so the menu
                    // keeps offering every supplier while one is selected.
                    List<string> supplierList = m_parts.GetAllSuppliers();

                    // If there is only 1 supplier, this option is redundant
                    if (supplierList.Count > 1)
                    {
                        IMenuItem item;
                        foreach (string supplier in supplierList)
                        {
                            // Add the menu item for the supplier and store the supplier
                            item = m_optionsMenu.Add("Filter by " + supplier);
                            m_supplierFilterMenuItems.Add(item, supplier);
                        }

                        // Add normal select all at the end
                        item = m_optionsMenu.Add("Select all suppliers");
                        // This text is the same value RefreshView treats as "no filter", so
                        // choosing it shows every supplier again.
                        m_supplierFilterMenuItems.Add(item, "Select all suppliers");
                    }
                }
            }
        }

        /// <summary>
        /// Items are matched by title. For "Cancel", a null part at the saved position means the
        /// row is a depot item, so its reservation is cancelled instead of an order quantity. Any
        /// title not matched by the earlier branches switches between highlighting every approved
        /// part and clearing all highlights.
        /// </summary>
        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            if (item.TitleFormatted.ToString() == "Cancel")
            {
                // Find the part
                PartInProgress cancelPart = m_listAdapter.GetPartInProgress(m_cancelSelectedIndex);

                if(cancelPart != null)
                    SetUpCancelOrder(cancelPart);
                else
                    CancelDepotReservation(m_listAdapter.GetDepotPart(m_cancelSelectedIndex));
            }
            else if (item.TitleFormatted.ToString() == "Synchronise")
            {
                ViewSupport.UserInitiatedSync();
            }
            // Check if it was a supplier filter
            else if (m_supplierFilterMenuItems.ContainsKey(item))
            {
                String supplierName = m_supplierFilterMenuItems[item];
                FilterBySupplier(supplierName);
            }
            else if (m_allSelected)
            {
                DeSelectAllItems();
            }
            else
            {
                SelectAllItems();
            }

            return base.OnMenuItemSelected(featureId, item);
        }

        /// <summary>
        /// Keeps the item in m_partToCancel so the dialog callbacks can reach it.
        /// </summary>
        void CancelDepotReservation(PartNotUsed partNotUsed)
        {
            m_partToCancel = partNotUsed;

            AndroidDialogBox.ShowDialogBox(this, "Cancel Depot Reservation", "Do you on longer require this depot item?", "Yes", "No", UserChoseToCancelDepotItem, UserChoseNotToCancelDepotItem);
        }

        /// <summary>
        /// Sends the cancellation and deletes the local row, then asks for a full data reset and a
        /// sync, and only then reloads the list.
        /// </summary>
        void UserChoseToCancelDepotItem(object sender, DialogClickEventArgs e)
        {
            new DepotCancel(m_partToCancel).SendMessage("Cancelling depot reservation");

            m_partToCancel.DeleteFromDatabase();

            m_partToCancel = null;

            // We need to get new data from the server as we deleted some data - SynchroniseWithServer doesn't reset this
            new Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Admin.NTSDData.All().SendMessage("Resetting data");

            // Sync
            BaseHttpFuncs.SynchronizeWithServer();

            // We have deleted something so need to refresh the view
            RefreshView();
        }

        void UserChoseNotToCancelDepotItem(object sender, DialogClickEventArgs e)
        {
            m_partToCancel = null;
        }

        /// <summary>
        /// The panel is added while m_isCancelMode is still false, because AddCancelLinearLayout
        /// checks that flag; swapping these two steps would leave the panel hidden. Only the
        /// long-pressed position stays in PosHighlighted, and the quantity box defaults to the
        /// amount still cancellable, for example "2.0".
        /// </summary>
        void SetUpCancelOrder(PartInProgress cancelPart)
        {
            AddCancelLinearLayout();

            m_isCancelMode = true;

            // Change the confirm button to cancel
            m_confirmButton.SetText("Cancel", TextView.BufferType.Normal);

            m_listAdapter.PosHighlighted.Clear();
            m_listAdapter.PosHighlighted.Add(m_cancelSelectedIndex);

            m_cancelPart = cancelPart;

            // Update the quantity on the screen to default to what is still left to cancel
            float quantityCanCancel = m_cancelPart.Quantities.QtyOrdered - m_cancelPart.Quantities.QtyPickedUp - m_cancelPart.Quantities.QtyCancelled - m_cancelPart.Quantities.QtyCancelledTemp;
            m_cancelQtyEditTxt.SetText(quantityCanCancel.ToString("0.0"), TextView.BufferType.Normal);
        }

        /// <summary>
        /// Reapplied when the list reloads after a collection or a server update; this default text
        /// means no supplier filter.
        /// </summary>
        String m_currentlySelectedSupplier = "Select all suppliers";

        /// <summary>
        /// Records the chosen supplier so later reloads keep it, then rebuilds the list filtered to
        /// that supplier.
        /// </summary>
        void FilterBySupplier(String supplier)
        {
            m_currentlySelectedSupplier = supplier;

            this.RefreshView(supplier);
        }

        /// <summary>
        /// Rows are counted from AllViews. Only approved parts are highlighted; depot rows are
        /// skipped because GetPartInProgress returns null for them. Row views that have not been
        /// created yet are null and only get their position recorded.
        /// </summary>
        void SelectAllItems()
        {
            m_listAdapter.PosHighlighted.Clear();

            int count = m_listAdapter.AllViews.GetUpperBound(0) + 1;
            for (int i = 0; i < count; ++i)
            {
                PartInProgress p = m_listAdapter.GetPartInProgress(i);

                if (p != null)
                {
                    if (p.OtherData.ApprovalStatus == ApprovalStatus.Approved)
                    {
                        m_listAdapter.PosHighlighted.Add(i);

                        View v = m_listAdapter.AllViews[i];
                        if (v != null)
                        {
                            if (v is LinearLayout)
                            {
                                ((LinearLayout)v).SetBackgroundColor(Color.Yellow);
                            }
                        }
                    }
                }
            }

            m_allSelected = true;
        }

        /// <summary>
        /// Clears every highlight and paints each created row white, including depot rows, which
        /// ToggleHighlightView paints indigo when they are deselected.
        /// </summary>
        void DeSelectAllItems()
        {
            // Remove all highlighted items
            m_listAdapter.PosHighlighted.Clear();

            foreach (View v in m_listAdapter.AllViews)
            {
                if (v != null)
                {
                    if (v is LinearLayout)
                    {
                        ((LinearLayout)v).SetBackgroundColor(Color.White);
                    }
                }
            }

            m_allSelected = false;
        }

        /// <summary>
        /// Ignores a null view; DeHighlightView below has no such check.
        /// </summary>
        void HighlightView(LinearLayout taskView)
        {
            if (taskView != null)
            {
                taskView.SetBackgroundColor(Color.Yellow);
            }
        }

        void DeHighlightView(LinearLayout taskView)
        {
            taskView.SetBackgroundColor(Color.White);
        }

        /// <summary>
        /// The same button collects or cancels depending on the mode. Any failure is reported and
        /// closes the screen.
        /// </summary>
        void confirm_Click(object sender, EventArgs e)
        {
            try
            {
                if (!m_isCancelMode)
                {
                    ProcessCollect();
                }
                else
                {
                    ProcessCancel();
                }

            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6954, "A problem occurred in StockAvailableToCollect.confirm_Click", ex);
                Toast.MakeText(this, "A problem occurred processing this request. If this happens regularly please contact support.", ToastLength.Long).Show();
                this.Finish();
            }
        }

        /// <summary>
        /// Splits the highlighted positions into parts and depot items, using a null from
        /// GetPartInProgress to tell them apart. Parts go on to StockBeingCollected; depot items
        /// are confirmed with a dialog instead.
        /// </summary>
        void ProcessCollect()
        {
            if (m_listAdapter.PosHighlighted.Count == 0)
            {
                MessageBox.Show("You must select the items to collect", "Choose Items", this);
                return;
            }

            // PartInProgressList to store the parts to take the next screen
            PartInProgressList parts = new PartInProgressList();

            PartNotUsedList depotParts = new PartNotUsedList();

            foreach (int pos in m_listAdapter.PosHighlighted)
            {
                PartInProgress item = m_listAdapter.GetPartInProgress(pos);

                if (item != null)
                {
                    parts.Add(item);
                }
                else
                {
                    depotParts.Add(m_listAdapter.GetDepotPart(pos));
                }
            }

            // Rejects parts from more than one supplier, any mix of parts and depot items, and
            // depot items from more than one depot. All three cases show the same "different
            // suppliers" message.
            if (parts.HasOnlyOneSupplier() == false || (parts.Count > 0 && depotParts.Count > 0) || depotParts.IsThereMoreThanOneDepot())
            {
                MessageBox.Show("Cannot collect items - some are from different suppliers", "Different suppliers", this);
                return;
            }

            // At this stage we know that we are collecting either 1 or more parts or 1 or more depot items

            if(parts.Count > 0)
            { 
                // The parts list is stored in ObjectStorer, and only the returned guid key is
                // passed in the Intent extras.
                string guid = ObjectStorer.AddData(parts);

                Intent i = new Intent();
                i.SetClass(this, typeof(StockBeingCollected));

                Bundle infoToPass = new Bundle();
                infoToPass.PutString("guid", guid);

                i.PutExtras(infoToPass);

                // OnActivityResult reloads the list and syncs when the next screen finishes with
                // Result.Ok.
                StartActivityForResult(i, 0);
            }
            else
            {
                // Only depot items are being collected
                m_depotPartsBeingCollected = depotParts;

                // The check above ensures all items share one depot, so the first item's location
                // names it.
                StockLocation depot = TStockProductsManager.GetStockLocation(m_depotPartsBeingCollected[0].OtherData.Location);

                AndroidDialogBox.ShowDialogBox(this, "Confirm Depot Collect", "Please confirm that you are picking these " + m_depotPartsBeingCollected.Count + " item" + (m_depotPartsBeingCollected.Count == 1 ? "" : "s") + " up from " + depot.Description, "Collecting Items", "Not Collecting", UserChoseToCollectDepotItems, UserChoseNotToCollectDepotItems);
            }
        }

        /// <summary>
        /// Sends the collection, syncs, then moves each item locally to the user's stock location
        /// with a blank outcome and saves it. Finally it clears the pending list and reloads.
        /// </summary>
        void UserChoseToCollectDepotItems(object sender, DialogClickEventArgs e)
        {
            new DepotCollect(m_depotPartsBeingCollected).SendMessage("Collecting depot stock");

            // We need to get the transfer changes right away to ensure that those items that were collected are updated
            BaseHttpFuncs.SynchronizeWithServer();

            // Move everything from the Depot to the engineer
            string usersStockLocation = TStockProductsManager.GetUsersStockLocation();

            foreach (PartNotUsed item in m_depotPartsBeingCollected)
            {
                item.OtherData.Location = usersStockLocation;
                item.OtherData.Outcome = "";

                item.SaveToDatabase();
            }

            m_depotPartsBeingCollected = null;

            RefreshView();
        }

        /// <summary>
        /// Holds the depot items between showing the dialog and its callback; both callbacks clear
        /// it.
        /// </summary>
        PartNotUsedList m_depotPartsBeingCollected;

        void UserChoseNotToCollectDepotItems(object sender, DialogClickEventArgs e)
        {
            m_depotPartsBeingCollected = null;
        }

        /// <summary>
        /// Does nothing when no part is chosen. The quantity must parse as a number, be above zero
        /// and not exceed what remains. For example, with 2.0 remaining, 2.5 is rejected with "less
        /// than 2.0" while exactly 2.0 is accepted.
        /// </summary>
        void ProcessCancel()
        {
            // Should have only one item highlighted
            if (m_cancelPart != null)
            {
                float cancelQty = 0;

                try
                {
                    cancelQty = m_cancelQtyEditTxt.Text.ToFloat();
                }
                catch (Exception)
                {
                    MessageBox.Show("There was a problem reading the quantity. Please make sure it is a valid number.", "Invalid Qty", this);
                    return;
                }

                if (cancelQty <= 0)
                {
                    MessageBox.Show("Quantity must be over 0", "Invalid Qty", this);
                    return;
                }

                float quantityCanCancel = m_cancelPart.Quantities.QtyOrdered - m_cancelPart.Quantities.QtyPickedUp - m_cancelPart.Quantities.QtyCancelled - m_cancelPart.Quantities.QtyCancelledTemp;

                if (cancelQty > quantityCanCancel)
                {
                    MessageBox.Show("Quantity must be less than " + quantityCanCancel.ToString("0.0"), "Invalid Qty", this);

                    return;
                }

                // Added before sending, so this pending amount counts against later
                // remaining-quantity checks on this part.
                m_cancelPart.Quantities.QtyCancelledTemp += cancelQty;

                new Cancel(m_cancelPart).SendMessage("Cancelling stock parts");

                // Leaves cancel mode first, because it uses the current adapter's views;
                // RefreshView then builds a new adapter.
                RevertFromCancelMode();

                RefreshView();
            }
        }

        /// <summary>
        /// Only a Result.Ok from the collection screen triggers a reload with the current filter
        /// and then a sync.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (resultCode == Result.Ok)
            {
                //transfer occured, so refresh view
                this.RefreshView(m_currentlySelectedSupplier);

                //synchronize with the server
                BaseHttpFuncs.SynchronizeWithServer();
            }
        }

        /// <summary>
        /// The reload touches views, so it is run through ActivitySupport.RunOnActivityThread; it
        /// keeps the current supplier filter.
        /// </summary>
        void Stock_StockHasBeenUpdatedForPickUp(object sender, StockPickUpUpdatedArgs e)
        {
            ActivitySupport.RunOnActivityThread(this, () =>
                    {
                        this.RefreshView(m_currentlySelectedSupplier);
                    }
                );
        }

        /// <summary>
        /// Row taps are ignored in cancel mode so the highlight stays on the row being cancelled;
        /// errors are only reported.
        /// </summary>
        void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            try
            {
                if (!m_isCancelMode)
                {
                    ToggleHighlightView(e.View, e.Position);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6997, "A problem occurred in StockAvailableToCollect.ListView_ItemClick", ex);
            }
        }

        /// <summary>
        /// Unapproved parts are blocked with a toast giving the reason. Depot rows, where p is
        /// null, always toggle. Deselected parts turn white and deselected depot rows turn indigo;
        /// selected rows of either kind turn yellow. The row view is assumed to be a LinearLayout.
        /// </summary>
        void ToggleHighlightView(View view, int position)
        {
            // Find the item in the parts list to be capable of toggling
            PartInProgress p = m_listAdapter.GetPartInProgress(position);

            if (p != null)
            {
                if (p.OtherData.ApprovalStatus != ApprovalStatus.Approved)
                {
                    // Show a message saying why it can't be picked up
                    Toast.MakeText(this, GetCannotCollectStockMessage(p.OtherData.ApprovalStatus), ToastLength.Long).Show();
                    return;
                }
            }

            LinearLayout taskView = (LinearLayout)view;

            if (m_listAdapter.PosHighlighted.Contains(position))
            {
                m_listAdapter.PosHighlighted.Remove(position);

                if(p != null)
                    taskView.SetBackgroundColor(Color.White);
                else
                    taskView.SetBackgroundColor(Color.Indigo);
            }
            else
            {
                m_listAdapter.PosHighlighted.Add(position);

                taskView.SetBackgroundColor(Color.Yellow);
            }
        }

        /// <summary>
        /// Denied and NotProcessed share one message. Any other status, Approved included, throws;
        /// ToggleHighlightView calls this only for statuses other than Approved.
        /// </summary>
        private String GetCannotCollectStockMessage(ApprovalStatus approvalStatus)
        {
            switch (approvalStatus)
            {
                case ApprovalStatus.NeedsApproval:
                    return "This item can not be collected as it has not been approved";
                case ApprovalStatus.Denied:
                case ApprovalStatus.NotProcessed:
                    return "This item can not be collected as the order has not been processed";
                default:
                    throw new ArgumentException("Invalid ApprovalStatus of [" + approvalStatus.ToString() + "] for GetCannotCollectStockMessage");
            }
        }

        void RefreshView()
        {
            RefreshView("Select all suppliers");
        }

        /// <summary>
        /// Reloads pick-up parts and depot-reserved items from the database and rebuilds the menu
        /// from the unfiltered parts. A supplier that is no longer listed falls back to no filter;
        /// for example, once every part from supplier X is collected, filter X resets to all
        /// suppliers. The default text is not a supplier name, so it also takes this path, which
        /// leaves it unchanged. Only the parts list is filtered.
        /// </summary>
        void RefreshView(String supplierFilter)
        {
            try
            {
                m_parts = new PartInProgressList();
                m_parts.PopulateFromDB();
                m_parts.RemoveNonPickUpItems();

                m_depotItems = new PartNotUsedList();
                m_depotItems.PopulateFromDBDepotReservedOnly();

                PopulateOptionsMenu();

                // Make sure the filter is valid by checking the supplier exists
                if (!m_parts.GetAllSuppliers().Contains(supplierFilter))
                {
                    m_currentlySelectedSupplier = "Select all suppliers";
                    supplierFilter = "Select all suppliers";
                }

                if (supplierFilter != "Select all suppliers")
                {
                    m_parts.RemovePartsNotFromGivenSupplier(supplierFilter);
                }

                ReloadListAdapter(false);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6259, "A problem occurred in StockAvailableToCollect.RefreshView", ex);
                Toast.MakeText(this, "A problem occurred populating the stock data, please contact support", ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Each call builds a new adapter with an empty highlight list. The selectAll branch uses
        /// indices in m_parts as adapter positions and highlights only approved parts.
        /// </summary>
        void ReloadListAdapter(bool selectAll)
        {
            m_listAdapter = new StockCollectionListAdapter(this, m_parts, m_depotItems, false);
            m_listAdapter.PosHighlighted = new List<int>();

            if (selectAll)
            {
                for (int i = 0; i < m_parts.Count; ++i)
                {
                    if (m_parts[i].OtherData.ApprovalStatus == ApprovalStatus.Approved)
                    {
                        m_listAdapter.PosHighlighted.Add(i);
                    }
                }
            }

            ListAdapter = m_listAdapter;
        }
        /// <summary>
        /// In cancel mode, Back leaves cancel mode and keeps the screen open.
        /// </summary>
        public override void OnBackPressed()
        {
            if (m_isCancelMode)
            {
                RevertFromCancelMode();
                return;
            }

            base.OnBackPressed();
        }

        protected override void OnDestroy()
        {
            ServerCommunicationRequests.Stock.StockHasBeenUpdatedForPickUp -= Stock_StockHasBeenUpdatedForPickUp;

            base.OnDestroy();
        }

        Button m_confirmButton;

        EditText m_cancelQtyEditTxt;

        bool m_allSelected;

        PartInProgress m_cancelPart;
        /// <summary>
        /// -1 means no row has been chosen. OnCreateContextMenu sets it and RevertFromCancelMode
        /// resets it.
        /// </summary>
        int m_cancelSelectedIndex = -1;

        /// <summary>
        /// True while the cancel panel is shown and the confirm button reads "Cancel".
        /// </summary>
        bool m_isCancelMode;

        LinearLayout m_cancelLinearLayout;
        LinearLayout m_parentLinearLayout;

        /// <summary>
        /// The row's view must be repainted using m_cancelSelectedIndex before that index is reset.
        /// Removing the panel and clearing the highlights returns the screen to collect mode.
        /// </summary>
        void RevertFromCancelMode()
        {
            m_isCancelMode = false;

            m_confirmButton.SetText("Collect", TextView.BufferType.Normal);

            // Set the colours back
            m_listAdapter.AllViews[m_cancelSelectedIndex].SetBackgroundColor(Color.White);

            m_cancelSelectedIndex = -1;

            RemoveCancelLinearLayout();

            m_listAdapter.PosHighlighted.Clear();
        }

        /// <summary>
        /// The depot item waiting for the user to confirm that its reservation should be cancelled.
        /// </summary>
        PartNotUsed m_partToCancel;
    }
}
