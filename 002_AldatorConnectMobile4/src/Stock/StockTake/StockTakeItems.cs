/*
 * Shows the items of the stock take or stock check held in the local database, and lets the user
 * record quantities, add parts and finish by signing. LoadData reads all items and takes the mode,
 * location and stock take ID from the first one. PopulateListView then builds m_displayData from
 * the radio-button view mode and the filter text, and binds a new adapter to it. The plus button
 * and the "Edit Qty" popup both write through SetQty, which saves each change at once. Finishing
 * runs a confirm dialog, then the signature activity, then OnActivityResult, which submits the
 * whole list to the server and clears the local table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Widget;
using Android.OS;
using Android.Content;
using Android.Views;
using Aldator.Connect.JobLibrary.Stock.StockTake;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Common;
using Aldator.ConnectMobile4.Signature;
using Aldator.ConnectMobile4.Support;
using Android.Graphics;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary;
using Aldator.ConnectMobile4.Stock.PartsLookUp;
using Aldator.Connect.JobLibrary.Stock.OrderRequest;
using Aldator.ConnectMobile4.Templates.TemplateForms;

namespace Aldator.ConnectMobile4.Stock.StockTake
{
    [Activity(Label = "Stock Take")]
    public class StockTakeItems : BaseListActivity, IStockTakeQtyPopUpCallBack
    {
        /// <summary>
        /// Which items PopulateListView keeps: All, only items the user has touched (CheckedByUser
        /// true), or only untouched ones.
        /// </summary>
        private enum ViewMode 
        {
            All,
            Processed, 
            UnProcessed
        }

        private Button m_plusButton;

        private ImageView m_clearSearchImageView;
        private ImageView m_refreshImageView;
        private EditText m_txtFilter;

        private RadioButton m_showAllRadioButton;
        private RadioButton m_showProcessedRadioButton;
        private RadioButton m_showUnProcessedRadioButton;

        private RelativeLayout m_bottomLayout;

        /// <summary>
        /// Every item loaded from the database, sorted by description; the display list is built
        /// from it.
        /// </summary>
        private StockTakeItemList m_stockTakeData;
        /// <summary>
        /// The rows the adapter currently shows. List positions from clicks and context menus index
        /// into this list, not into m_stockTakeData.
        /// </summary>
        private List<StockTakeItem> m_displayData;
        private StockTakeItem m_selectedItem;
        private string[] m_filterMask;
        /// <summary>
        /// Decides whether quantities go to CountedQty (Count) or CheckedQty (Check). It is taken
        /// from the first loaded item, so an empty list leaves it at the enum default.
        /// </summary>
        private StockTakeMode m_mode;
        private string m_location;
        private string m_stockTakeId;

        private StockTakeItemListAdapter m_adapter;

        /// <summary>
        /// The row drawn grey for the current selection, kept so the next click can turn it white
        /// again.
        /// </summary>
        public LinearLayout m_previouslyHighlightedView;

        private ViewMode m_viewMode = ViewMode.All;

        /// <summary>
        /// Position of the row whose context menu was last opened; -1 until a menu opens on an
        /// adapter row.
        /// </summary>
        private int m_menuPosition = -1;

        /// <summary>
        /// The item being edited in the quantity popup, held between DisplayQtyPopup and the QtySet
        /// callback.
        /// </summary>
        private StockTakeItem m_popUpItem;

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                SetContentView(Resource.Layout.StockTakeItemsView);
                m_plusButton = FindViewById<Button>(Resource.Id.stockTakeItemsPlusButton);
                m_plusButton.Click += new EventHandler(m_plusButton_Click);
                m_clearSearchImageView = FindViewById<ImageView>(Resource.Id.StockTakeItemsClearSearchImageView);
                m_refreshImageView = FindViewById<ImageView>(Resource.Id.StockTakeItemsRefreshImageView);
                m_txtFilter = FindViewById<EditText>(Resource.Id.StockTakeItemsFilterTextBox);
                m_showAllRadioButton = FindViewById<RadioButton>(Resource.Id.stockTakeItemsShowAllRadioButton);
                m_showProcessedRadioButton = FindViewById<RadioButton>(Resource.Id.stockTakeItemsShowCheckedRadioButton);
                m_showUnProcessedRadioButton = FindViewById<RadioButton>(Resource.Id.stockTakeItemsShowUnCheckedRadioButton);
                m_bottomLayout = FindViewById<RelativeLayout>(Resource.Id.StockTakeItemsBottomRelativeLayout);
                m_txtFilter.AddBorderToView(this);
                
                // Checked before the CheckedChange handlers are attached, so no handler calls
                // PopulateListView before LoadData has filled m_stockTakeData.
                m_showAllRadioButton.Checked = true;
                m_showAllRadioButton.CheckedChange += new EventHandler<CompoundButton.CheckedChangeEventArgs>(m_showAllRadioButton_CheckedChange);
                m_showProcessedRadioButton.CheckedChange += new EventHandler<CompoundButton.CheckedChangeEventArgs>(m_showProcessedRadioButton_CheckedChange);
                m_showUnProcessedRadioButton.CheckedChange += new EventHandler<CompoundButton.CheckedChangeEventArgs>(m_showUnProcessedRadioButton_CheckedChange);
                m_txtFilter.TextChanged += new EventHandler<Android.Text.TextChangedEventArgs>(m_txtFilter_TextChanged);
                m_clearSearchImageView.Click += new EventHandler(m_clearSearchImageView_Click);
                m_refreshImageView.Click += new EventHandler(m_refreshImageView_Click);

                // LoadData must run before PopulateListView, because the adapter needs both
                // m_stockTakeData and m_mode.
                LoadData();
                PopulateListView();
                ListView.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs>(ListView_ItemClick);
                RegisterForContextMenu(ListView);

                Window.SetSoftInputMode(SoftInput.AdjustNothing);
                m_txtFilter.SetOnTouchListener(new HideSipListener(this));
                // Control sizing is deferred rather than run here, because SizeSearchImageView
                // reads m_txtFilter.Height, and Android has not measured views yet during
                // OnCreate.
                new Pause(250, SizeControls, this).PauseOnAnotherThread();
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(6153, "A problem occurred in OnCreate in StockTakeItems", e, AlertTypeEnum.EXCEPTION);

            }
        }

        private void m_showUnProcessedRadioButton_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // CheckedChange fires on both the button being unchecked and the one being checked.
            // Acting only when IsChecked rebuilds the list once per switch.
            if (e.IsChecked)
            {
                // Clearing the selection matters because the rebuilt list has different positions,
                // so the old selection would point at the wrong row.
                m_selectedItem = null;
                m_viewMode = ViewMode.UnProcessed;
                PopulateListView();
            }
        }

        private void m_showProcessedRadioButton_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (e.IsChecked)
            {
                m_selectedItem = null;
                m_viewMode = ViewMode.Processed;
                PopulateListView();
            }
        }

        private void m_showAllRadioButton_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (e.IsChecked)
            {
                m_selectedItem = null;
                m_viewMode = ViewMode.All;
                PopulateListView();
            }
        }

        /// <summary>
        /// Flashes the icon grey and then white again. It rebuilds the list from the in-memory
        /// m_stockTakeData and does not reload from the database.
        /// </summary>
        private void m_refreshImageView_Click(object sender, EventArgs e)
        {
            m_refreshImageView.SetBackgroundColor(Color.Gray);
            new Pause(250, PauseForRefreshImageClick, this).PauseOnAnotherThread();
            m_selectedItem = null;
            PopulateListView();
        }

        private void PauseForRefreshImageClick()
        {
            m_refreshImageView.SetBackgroundColor(Color.White);
        }

        private void PauseForClearSearchImageClick()
        {
            m_clearSearchImageView.SetBackgroundColor(Color.White);
        }

        void m_clearSearchImageView_Click(object sender, EventArgs e)
        {
            m_clearSearchImageView.SetBackgroundColor(Color.Gray);
            new Pause(250, PauseForClearSearchImageClick, this).PauseOnAnotherThread();

            // Setting Text fires TextChanged, which rebuilds the list. The guard skips that
            // rebuild when the box is already empty.
            if (m_txtFilter.Text != "")
            {
                m_txtFilter.Text = "";
            }
        }

        private void m_txtFilter_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            m_selectedItem = null;
            PopulateListView();
        }

        /// <summary>
        /// Adds one to the selected item's quantity for the current mode, for example a CountedQty
        /// of 3 becomes 4 in Count mode. With no selection, or a mode other than Count or Check,
        /// nothing changes.
        /// </summary>
        void m_plusButton_Click(object sender, EventArgs e)
        {
            if (m_selectedItem != null)
            {
                float qty = 0;
                if (m_mode == StockTakeMode.Count)
                {
                    qty = m_selectedItem.QtyData.CountedQty + 1;
                }
                else if (m_mode == StockTakeMode.Check)
                {
                    qty = m_selectedItem.QtyData.CheckedQty + 1;
                }
                else
                {
                    return;
                }

                SetQty(m_selectedItem, qty);
                // Only redraws the rows. An item that has just become processed stays in an
                // "unprocessed" view until the list is next rebuilt.
                m_adapter.NotifyDataSetChanged();
            }
        }

        /// <summary>
        /// Marks the item as handled by the user, which moves it from the UnProcessed view to the
        /// Processed view on the next rebuild. It stores qty in the field that matches m_mode and
        /// saves the item. In a mode other than Count or Check, only the flag changes before the
        /// save.
        /// </summary>
        private void SetQty(StockTakeItem item, float qty)
        {
            item.MiscData.CheckedByUser = true;

            if (m_mode == StockTakeMode.Count)
            {
                item.QtyData.CountedQty = qty;
            }
            else if (m_mode == StockTakeMode.Check)
            {
                item.QtyData.CheckedQty = qty;
            }

            item.SaveToDB();
        }

        /// <summary>
        /// Reads the quantity for the current mode, or -1 when the mode is neither Count nor Check.
        /// </summary>
        private float GetQty(StockTakeItem item)
        {
            if (m_mode == StockTakeMode.Count)
            {
                return item.QtyData.CountedQty;
            }
            else if (m_mode == StockTakeMode.Check)
            {
                return item.QtyData.CheckedQty;
            }

            return -1;
        }

        void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // e.Position is valid here because the adapter was built from this same m_displayData
            // list.
            m_selectedItem = m_displayData[e.Position];
            HighlightView(e.View, e.Position);
        }

        /// <summary>
        /// Moves the grey highlight to the clicked row: the old row goes back to white with tag
        /// "N", and the new row gets grey with tag "Y". The position is also passed to the adapter.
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

        /// <summary>
        /// Builds the display list in two stages, first by view mode and then by filter text, and
        /// replaces the adapter each time. Replacing the adapter drops any earlier highlight.
        /// </summary>
        private void PopulateListView()
        {
            string filter = m_txtFilter.Text.ToLower();

            switch (m_viewMode)
            {
                case ViewMode.Processed:
                    m_displayData = m_stockTakeData.Where(s => s.MiscData.CheckedByUser).ToList();
                    break;
                case ViewMode.UnProcessed:
                    m_displayData = m_stockTakeData.Where(s => s.MiscData.CheckedByUser == false).ToList();
                    break;
                case ViewMode.All:
                default:
                    // In All mode the display list is the same list object as m_stockTakeData, not
                    // a copy, unless the filter below replaces it.
                    m_displayData = m_stockTakeData;
                    break;
            }

            // Case-insensitive substring match on description or code. For example, "bolt" matches
            // the description "Hex Bolt M8", and "m8" matches a code "M8-100".
            if (filter != "")
            {
                filter = filter.ToLower();
                m_displayData = m_displayData.Where
                (
                    s => s.IdentityData.Description.ToLower().Contains(filter) || s.IdentityData.Code.ToLower().Contains(filter)
                ).ToList();
            }

            m_adapter = new StockTakeItemListAdapter(this, m_displayData, m_mode);
            ListAdapter = m_adapter;
        }

        /// <summary>
        /// Rebuilds m_stockTakeData from the database in description order. It also fills
        /// m_filterMask with the lowercase descriptions, position for position.
        /// </summary>
        private void LoadData()
        {
            m_stockTakeData = new StockTakeItemList();
            m_stockTakeData.LoadFromDB(" ORDER BY description");
            m_filterMask = new string[m_stockTakeData.Count];
            for (int i = 0; i < m_stockTakeData.Count; i++)
            {
                m_filterMask[i] = m_stockTakeData[i].IdentityData.Description.ToLower();
            }

            // Every item is expected to share one location, stock take ID and mode, so the first
            // item stands for the whole list. If the list is empty, the previous values are kept.
            if (m_stockTakeData.Count > 0)
            {
                m_location = m_stockTakeData[0].MiscData.Location;
                m_stockTakeId = m_stockTakeData[0].IdentityData.StockTakeID;
                m_mode = m_stockTakeData[0].MiscData.Mode;
            }

            if (m_mode == StockTakeMode.Check)
            {
                Title = "Stock Check";
            }
        }

        private void SizeControls()
        {
            SizePlusButtonAndCheckBox();
            SizeSearchImageView();
        }

        /// <summary>
        /// Makes both icons square at the filter box's height, and gives the box 85% of the screen
        /// width left after the two icons. For example, a 1080 px screen with an 80 px box gives
        /// (1080 − 160) × 0.85 = 782 px.
        /// </summary>
        private void SizeSearchImageView()
        {
            var buttonSize = m_txtFilter.Height;
            m_clearSearchImageView.LayoutParameters = new LinearLayout.LayoutParams(buttonSize, buttonSize);
            m_clearSearchImageView.SetImageResource(Resource.Drawable.X);
            m_refreshImageView.LayoutParameters = new LinearLayout.LayoutParams(buttonSize, buttonSize);
            m_refreshImageView.SetImageResource(Resource.Drawable.refresh);

            SizePixels size = ViewSupport.GetScreenSizePixels(this);
            var width = (size.Width - buttonSize * 2) * 0.85;
            var param = new LinearLayout.LayoutParams((int)width, buttonSize);
            param.SetMargins(0, 0, 10, 0);
            m_txtFilter.LayoutParameters = param;
        }

        /// <summary>
        /// Sizes the plus button to about one centimetre each way. Pixels per inch divided by 2.54
        /// gives pixels per centimetre; for example, 1080 px across 2.5 in is 432 px/in, which
        /// gives about 170 px. The button is then pinned to the right, centred vertically.
        /// </summary>
        private void SizePlusButtonAndCheckBox()
        {
            SizePixels size = ViewSupport.GetScreenSizePixels(this);
            SizeInches inches = ViewSupport.GetScreenSizeInches(this);

            var horizontalRes = (double)size.Width / inches.Width;
            var verticalRes = (double)size.Height / inches.Height;

            var cmWidth = horizontalRes / 2.54;
            var cmHeight = verticalRes / 2.54;

            var param = new RelativeLayout.LayoutParams((int)cmWidth, (int)cmHeight);
            param.AddRule(LayoutRules.AlignParentRight);
            param.AddRule(LayoutRules.CenterVertical);

            m_plusButton.LayoutParameters = param;
            int bottomHeight = m_bottomLayout.Width;
        }

        public override void OnCreateContextMenu(IContextMenu menu, View v, Android.Views.IContextMenuContextMenuInfo menuInfo)
        {
            base.OnCreateContextMenu(menu, v, menuInfo);

            // Records which row was long-pressed, so that "Edit Qty" later knows which item to
            // edit.
            if (menuInfo is AdapterView.AdapterContextMenuInfo)
            {
                AdapterView.AdapterContextMenuInfo contextInfo = (AdapterView.AdapterContextMenuInfo)menuInfo;
                m_menuPosition = contextInfo.Position;
            }

            // The item is added without an ID, so OnMenuItemSelected recognises it by its title
            // text.
            menu.Add("Edit Qty");
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater inflator = new MenuInflater(this);
            inflator.Inflate(Resource.Menu.StockTakeMenu, menu);

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            try
            {
                switch (item.ItemId)
                {
                    case Resource.Id.finishStockTakeMenuItem:
                        FinishStockTake();
                        break;
                    case Resource.Id.addCustomerOrderMenuItem:
                        AddItem();
                        break;
                    default:
                        // Any item that is neither options-menu ID lands here, and the
                        // context-menu entry is matched by its exact title. If the title text is
                        // changed, it must also be changed in OnCreateContextMenu.
                        if (item.TitleFormatted.ToString() == "Edit Qty")
                        {
                            DisplayQtyPopup(m_menuPosition);
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(6151, "A problem occurred processing a menu item click in StockTakeItems", e, AlertTypeEnum.EXCEPTION);
            }

            return base.OnMenuItemSelected(featureId, item);
        }
        
        /// <summary>
        /// Starts the finish flow. "Yes" leads to the signature activity, and the result arrives in
        /// OnActivityResult under SIGNATURE_REQUEST_CODE.
        /// </summary>
        private void FinishStockTake()
        {
            Common.AndroidDialogBox.ShowDialogBox(this, "Have you finished this stock take?", "Have you finished?", "Yes", "No", UserChoseToFinishStockTake);
        }

        void UserChoseToFinishStockTake(object sender, DialogClickEventArgs e)
        {
            GetSignature();
        }

        private void GetSignature()
        {
            Intent intent = new Intent();
            Bundle bundle = new Bundle();
            intent.SetClass(this, typeof(GetSignature));
            bundle.PutString("signee", TSetupBase.User.FullName.Value);
            bundle.PutString("prompt", "Please sign to finish the stock take");
            string details = "";
            bundle.PutString("details", details);
            bundle.PutString("customersName", "");
            intent.PutExtras(bundle);
            StartActivityForResult(intent, IntConstants.SIGNATURE_REQUEST_CODE);
        }

        /// <summary>
        /// Opens part lookup, set to filter for stock take items. Request code 0 makes
        /// OnActivityResult send the result to ProcessAddItemResult.
        /// </summary>
        private void AddItem()
        {
            Intent intent = new Intent();
            Bundle bundle = new Bundle();
            bundle.PutBoolean("isSpecialOrder", false);
            bundle.PutBoolean("checkValidDates", false);
            bundle.PutBoolean("filterStockTakeItems", true);
            bundle.PutString("guid", "");
            intent.PutExtras(bundle);
            intent.SetClass(this, typeof(PartLookUp));
            StartActivityForResult(intent, 0);
        }

        protected override void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            try
            {
                // Results other than Ok, such as a cancelled lookup or signature, are ignored, and
                // the stock take data stays as it is.
                if (resultCode == Result.Ok)
                {
                    if (requestCode == 0)
                    {
                        ProcessAddItemResult(data);
                    }
                    else if (requestCode == IntConstants.SIGNATURE_REQUEST_CODE)
                    {
                        ProcessSignatureResult(data);
                    }
                }
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(6152, "A problem occurred in OnActivityResult in StockTakeItems", e, AlertTypeEnum.EXCEPTION);
            }
        }

        /// <summary>
        /// The order matters here. The submission is sent and the server sync run before the local
        /// table is cleared and the activity closed. A null signature returns early, so nothing is
        /// sent or cleared.
        /// </summary>
        private void ProcessSignatureResult(Intent data)
        {
            Connect.JobLibrary.JobData.Signature javaSignature = ExtractSignature(data);

            if (javaSignature == null)
            {
                return;
            }

            new Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Stock.StockTake.Submit(m_stockTakeData, javaSignature).SendMessage("Sending Stock Take Message.", false);
            BaseHttpFuncs.SynchronizeWithServer();
            StockTakeItemList.ClearDB();
            this.Finish();
        }

        /// <summary>
        /// The signature activity returns only a key. The SignatureProcess is fetched from
        /// ObjectStorer under that key and removed. The result holds either the bitmap with its
        /// picture time and file name, or the reason no signature was given. It returns null after
        /// a toast when data is missing or an exception occurs.
        /// </summary>
        private Connect.JobLibrary.JobData.Signature ExtractSignature(Intent data)
        {
            Connect.JobLibrary.JobData.Signature signature = null;

            try
            {
                Log.WriteLog("Saving Signature (stock take)", ELogType.INFORMATIONAL);

                string guid = data.GetStringExtra("guid");
                SignatureProcess sigProcess = ObjectStorer.GetData<SignatureProcess>(guid);
                ObjectStorer.RemoveData(guid);
                if (sigProcess == null)
                {
                    Toast.MakeText(this, "There was a problem with the data. Please try again", ToastLength.Long).Show();
                    Log.WriteLog("The signature data was null (stock take)", ELogType.FAULT);
                    return null;
                }

                Reason noSigReason = sigProcess.NoSignatureData.NoSignatureReason;

                signature = new Connect.JobLibrary.JobData.Signature();
                if (noSigReason == null)
                {
                    if (sigProcess.SignatureData.BitmapAsBuffer == null)
                    {
                        Toast.MakeText(this, "There was a problem with the data. Please try again", ToastLength.Long).Show();
                        Log.WriteLog("The signature array was null (stock take)", ELogType.FAULT);
                        return null;
                    }
                    signature.BitmapSignature = sigProcess.SignatureData.BitmapAsBuffer;
                    signature.DtPicture = TConverting.GetCurrentDT();
                    signature.FileName = "signature.jpg";
                }
                else
                {
                    signature.NoSignatureReason = noSigReason;
                }
                signature.Signee = TSetupBase.User.FullName.Value;
                signature.DtSignature = TConverting.GetCurrentDT();
                signature.PersonsName = sigProcess.SigneeData.EnteredName;

                Log.WriteLog("Signature successfully stored (stock take)", ELogType.INFORMATIONAL);
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(6148, "A problem occurred processing the result from taking a signature (stock take)", e, AlertTypeEnum.ERROR);
                Toast.MakeText(this, "A problem occurred getting the signature. Please try again.", ToastLength.Long).Show();
                signature = null;
            }

            return signature;
        }

        /// <summary>
        /// Builds a new item from the part lookup's StockOrderRequest, which ObjectStorer holds
        /// under the returned key. The quantity goes into the field for the current mode. The
        /// location, stock take ID and mode are copied from the loaded list, so the new item joins
        /// the same stock take.
        /// </summary>
        private void ProcessAddItemResult(Android.Content.Intent data)
        {
            string guid = data.GetStringExtra("guid");
            StockOrderRequest request = ObjectStorer.GetData<StockOrderRequest>(guid);
            ObjectStorer.RemoveData(guid);

            StockTakeItem item = new StockTakeItem();
            item.IdentityData.Code = request.Code;
            item.IdentityData.Description = request.Description;
            item.IdentityData.Supplier = request.Supplier;

            if (m_mode == StockTakeMode.Count)
            {
                item.QtyData.CountedQty = (float)request.Quantity;
            }
            else if (m_mode == StockTakeMode.Check)
            {
                item.QtyData.CheckedQty = (float)request.Quantity;
            }

            item.MiscData.AddedOnHH = true;
            // Added items count as processed at once, so they appear in the Processed view.
            item.MiscData.CheckedByUser = true;
            item.MiscData.Mode = m_mode;
            item.MiscData.Location = m_location;
            item.IdentityData.StockTakeID = m_stockTakeId;

            item.SaveToDB();

            m_selectedItem = null;
            // Clearing the filter fires TextChanged, which rebuilds the list from the old data.
            // The calls below then reload from the database, so the new item appears in
            // description order.
            m_txtFilter.Text = "";
            LoadData();
            PopulateListView();
        }

        private void DisplayQtyPopup(int itemPosition)
        {
            // Skips when no context menu has recorded a position. The popup calls QtySet back on
            // this activity through IStockTakeQtyPopUpCallBack.
            if (itemPosition != -1)
            {
                m_popUpItem = m_displayData[itemPosition];
                StockTakeQtyPopUp popUp = new StockTakeQtyPopUp(this, m_popUpItem.IdentityData.Code, GetQty(m_popUpItem), this.ListView, this);
                popUp.Display();
            }
        }

        /// <summary>
        /// Callback from StockTakeQtyPopUp. The target item comes from m_popUpItem, not from code,
        /// and is cleared after one use, so a repeated callback does nothing.
        /// </summary>
        public void QtySet(string code, float qty, StockTakeQtyPopUp caller)
        {
            if (m_popUpItem != null)
            {
                SetQty(m_popUpItem, qty);
                m_adapter.NotifyDataSetChanged();
                m_popUpItem = null;
            }
        }
    }
}
