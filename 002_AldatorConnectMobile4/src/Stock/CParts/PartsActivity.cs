/*
 * Shows and manages the stock parts for one job, or the user's orders outside any job, in a single
 * list screen whose behaviour depends on a mode worked out from the launching intent. OnCreate
 * reads the intent and may take the part lists that a job template form stored in ObjectStorer. It
 * then wires the buttons for the mode and builds a PartsViewItemList over parts in progress,
 * unused parts and the job's ad hoc items. A long press stores the chosen item in shared fields
 * (m_partToCancel, m_partToEdit, m_chosenView), which the menu handlers then use to edit, cancel
 * or confirm, with an inline quantity panel bounded by m_maxQty. New parts come back from
 * PartLookUp, ChooseOrderType and AdHocPurchase through OnActivityResult request codes 0, 1 and 2,
 * and pending orders are sent to the server grouped by supplier. A special order may first be
 * offered from a matching depot item, held in m_possDepotPartLookUp and m_possDepotPart until the
 * user answers the dialog.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Admin.NTSDData;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Stock.Order;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Stock.Transfer;
using Aldator.Connect.JobLibrary.Stock.OrderRequest;
using Aldator.Connect.JobLibrary.Stock.Products;
using Aldator.Connect.JobLibrary.Stock.StockNotUsed;
using Aldator.ConnectMobile4.Stock.PartsLookUp;
using Aldator.ConnectMobile4.Support;
using Aldator.ConnectMobile4.Templates;
using Aldator.ConnectMobile4.Templates.TemplateForms;
using static Android.Views.View;
using DroidApp = Android.App.Application;

namespace Aldator.ConnectMobile4.Stock.CParts
{
    /// <summary>
    /// Each row of the list is a PartsViewItem. The cancel/confirm quantity panel is detached at
    /// start and is put back only while a single row is being cancelled or confirmed.
    /// </summary>
    [Activity(Label = "Parts")]
    public class PartsActivity : BaseListActivity
    {
        /// <summary>
        /// One click handler serves this button for every caption it shows (Send, Confirm, Cancel),
        /// so its caption and the mode flags must agree.
        /// </summary>
        private Button m_confirmButton;
        private Button m_newButton;
        /// <summary>
        /// Action bar item for adding a part, looked up only when the newpart menu is inflated in
        /// the order only modes; in other modes it stays null.
        /// </summary>
        private IMenuItem m_newPart;

        /// <summary>
        /// Parts ordered or in progress. The list is either handed in through ObjectStorer under
        /// m_guid or read from the database by LoadInternalList, and the template form's refresh
        /// event can replace it. It is null until one of these runs.
        /// </summary>
        private PartInProgressList m_partsInProgress = null;
        /// <summary>
        /// Parts picked up but not yet used. Only LoadGUIDInfo fills it, so without a guid it stays
        /// null and the confirm paths do nothing.
        /// </summary>
        private PartNotUsedList m_partsNotUsed = null;

        /// <summary>
        /// Rows currently on screen, rebuilt on every refresh. The context menu indexes it by list
        /// position, so it must be the same list the adapter was built from.
        /// </summary>
        private PartsViewItemList m_partsViewList;

        /// <summary>
        /// Default mode when no guid was passed in; SetMode changes it only on the guid path.
        /// </summary>
        private PartsActivityMode m_mode = PartsActivityMode.OrderOnlyNoJob;

        /// <summary>
        /// Zero means no job. Parts are then read for all jobs with those in a job removed, and
        /// only special orders can be added.
        /// </summary>
        private int m_jobId = 0;
        private string m_jobNo = "";

        /// <summary>
        /// Parent of the cancel panel, which is added at index 0 to show it and removed to hide it.
        /// </summary>
        private LinearLayout m_parentLinearLayout;
        private LinearLayout m_cancelLinearLayout;
        /// <summary>
        /// Holds the new part button, which is removed and put back at index 0 as the screen enters
        /// and leaves cancel mode.
        /// </summary>
        private LinearLayout m_buttonsLinearLayout;
        private EditText m_cancelQtyEditTxt;

        /// <summary>
        /// Upper bound for the panel quantity. It starts unbounded and is set to the remaining
        /// quantity when a cancel or confirm begins. It keeps that value until the next one sets it
        /// again.
        /// </summary>
        private float m_maxQty = float.MaxValue;

        /// <summary>
        /// Set when a guid was passed in: the lists then belong to a job template form, are never
        /// reloaded from the database here, and the form's refresh event is subscribed.
        /// </summary>
        private bool m_loadedFromJobTemplateForm = false;

        //Variables used between methods in different scenarios

        private string m_guid = "";
        /// <summary>
        /// ObjectStorer key of the unused parts list, read from the "guidPartsNotUsed" extra; null
        /// when no guid was passed in.
        /// </summary>
        private string m_guidPartsNotUsed = null;

        /// <summary>
        /// Ordered part picked for cancelling by the last long press; set only when
        /// CanPartBeCancelled allowed it.
        /// </summary>
        private PartInProgress m_partToCancel = null;
        /// <summary>
        /// Last item picked for editing or confirming. It holds a PartInProgress, PartNotUsed or
        /// AdHocPaymentItem, and ProcessEdit() dispatches on its runtime type.
        /// </summary>
        private object m_partToEdit = null;
        /// <summary>
        /// Row highlighted by the long press. It is painted yellow while chosen and back to white
        /// when the menu closes or cancel mode ends.
        /// </summary>
        private PartsViewItem m_chosenView = null;
        /// <summary>
        /// Send item in the action bar, shown only while some part still has no new order message
        /// generated.
        /// </summary>
        private IMenuItem m_sendToServerMenuItem = null;
        /// <summary>
        /// Part handed to PartLookUp for editing. It is kept until the lookup returns in edit mode,
        /// so its data can be overwritten, and cleared after saving.
        /// </summary>
        private PartInProgress m_editPart = null;
        /// <summary>
        /// Edit mode means the panel confirms how much of an unused part was used. Confirming sets
        /// both flags, while cancelling an ordered part sets only cancel mode.
        /// </summary>
        private bool m_isEditMode = false;
        /// <summary>
        /// True while the quantity panel is open; back and the confirm button check it before
        /// anything else.
        /// </summary>
        private bool m_isCancelMode = false;

        /// <summary>
        /// Order type of the part being looked up or edited. It is set before PartLookUp starts and
        /// read again in ProcessPartLookUpResult to flag the new part and decide on the depot
        /// check.
        /// </summary>
        private bool m_isSpecialOrder = true;

        /// <summary>
        /// New special order part and the depot item that may supply it. Both are held while the
        /// Collect from Depot dialog waits for an answer and are cleared once it is handled.
        /// </summary>
        private PartInProgress m_possDepotPartLookUp = null;
        private PartNotUsed m_possDepotPart = null;

        /// <summary>
        /// Marks the screen as needing job data, so OnCreate leaves at once when the app storage
        /// reports the job data was reset.
        /// </summary>
        public PartsActivity() : base()
        {
            IsJobDataLoaded = true;
        }


        /// <summary>
        /// Controls are found before SetViewsBasedOnMode wires and hides them. The list is built
        /// only after the mode is known, since LoadInternalList filters by mode. Any exception is
        /// alerted, shown as a toast and the activity is closed.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);

                SetContentView(Resource.Layout.PartsLayout);

                // The job data this screen reads may be gone after a cache reset, so the activity
                // closes instead of showing a partial list.
                if (IsJobDataLoaded && AppStorage.GetAppStorageInstance().JobDataReset)
                {
                    Log.WriteLog("Exiting activity [" + ComponentName.ClassName + "] as cache has been reset and job data is not present", ELogType.Information);
                    Finish();
                    return;
                }

                //This must fire before LoadGUIDInfo, as LoadGUIDInfo relies on the intent data loaded here to work out the mode!
                LoadIntentData();

                // On false, LoadGUIDInfo has already shown a toast, removed the stored data and
                // called Finish.
                if (LoadGUIDInfo() == false)
                {
                    return;
                }

                AssignControls();

                SetViewsBasedOnMode();

                RefreshView();

                //Get the context menu to appear when the user holds on an item in the parts list
                RegisterForContextMenu(ListView);

                if (m_loadedFromJobTemplateForm == true)
                {
                    // Lets the job template form push an updated parts list into this screen;
                    // OnDestroy unsubscribes under the same condition.
                    JobTemplateForm.RefreshPartsActivity += JobTemplateForm_RefreshPartsActivity;
                }
            }
            catch (Exception eX)
            {
                AlertHandler.SendAlert(6571, "A problem occurred in PartsActivity.OnCreate", eX, AlertHandler.C_ALERTLEVELERROR);
                Toast.MakeText(this, "A problem occurred displaying the parts. Please contact support.", ToastLength.Long).Show();
                Finish();
            }
        }

        /// <summary>
        /// Each mode subscribes the confirm click exactly once here. ReadOnly, or any other mode,
        /// leaves both buttons disabled and unwired.
        /// </summary>
        private void SetViewsBasedOnMode()
        {
            if (m_mode == PartsActivityMode.OrderOnlyNoJob)
            {
                // Without a job the button only sends orders, and adding parts is done from the
                // action bar menu.
                m_confirmButton.SetText("Send", TextView.BufferType.Normal);
                m_confirmButton.SetBackgroundResource(Resource.Drawable.buttonStock);

                m_confirmButton.Click += m_confirmButton_ClickSendMode;
                m_buttonsLinearLayout.RemoveView(m_newButton);
            }
            else if (m_mode == PartsActivityMode.OrderOnlyInJob)
            {
                // Ordering inside a job needs a stock location for the user. Without one the
                // activity is asked to finish and the mode setup stops here.
                if (TStockProductsManager.IsCurrentUsersStockLocationPopulated() == false)
                {
                    Toast.MakeText(this, "You cannot order stock as you do not have a stock location. Please contact support.", ToastLength.Long).Show();
                    Finish();
                    return;
                }

                // In this mode the new part and send actions come from the action bar menu, so
                // the new button is removed and the confirm button stays hidden until a cancel needs it.
                m_buttonsLinearLayout.RemoveView(m_newButton);
                m_confirmButton.Visibility = ViewStates.Gone;
                m_confirmButton.Click += m_confirmButton_ClickSendMode;
            }
            else if (m_mode == PartsActivityMode.JobViewArrived)
            {
                // In an arrived, editable job both buttons stay on screen: new starts the add part
                // flow and confirm confirms the unused parts.
                m_confirmButton.Click += m_confirmButton_ClickSendMode;
                m_newButton.Click += m_newButton_Click;

            }
            else
            {
                m_confirmButton.Enabled = false;
                m_newButton.Enabled = false;
            }
        }

        /// <summary>
        /// Finds the views and wires the plus and minus buttons. The cancel panel is detached
        /// straight away and only AddCancelLinearLayout adds it back.
        /// </summary>
        private void AssignControls()
        {
            //Get buttons
            m_confirmButton = FindViewById<Button>(Resource.Id.confirmButton);
            m_newButton = FindViewById<Button>(Resource.Id.newPart);

            //Cancel stuff
            m_parentLinearLayout = FindViewById<LinearLayout>(Resource.Id.parentLinearLayout);
            m_buttonsLinearLayout = FindViewById<LinearLayout>(Resource.Id.partsButtonLayout);

            //Plus button
            Button plusBtn = FindViewById<Button>(Resource.Id.plusQtyButton);
            plusBtn.Click += plusQtyButton_Click;

            //Minus button
            Button minusBtn = FindViewById<Button>(Resource.Id.minusQtyButton);
            minusBtn.Click += minusQtyButton_Click;

            //Cancel edittext
            m_cancelQtyEditTxt = FindViewById<EditText>(Resource.Id.cancelQtyEditTxt);
            // The quantity box gets a border because it sits inside the panel without other
            // framing.
            ViewSupport.AddBorderToView(m_cancelQtyEditTxt, this);

            //Cancel linear layout
            m_cancelLinearLayout = FindViewById<LinearLayout>(Resource.Id.cancelPartLinearLayout);
            m_parentLinearLayout.RemoveView(m_cancelLinearLayout);
        }

        /// <summary>
        /// Returns true without a guid, leaving both lists null for LoadInternalList. With a guid,
        /// both lists must be found in ObjectStorer. If either is missing, both keys are removed
        /// and the activity finishes with false.
        /// </summary>
        private bool LoadGUIDInfo()
        {
            if (m_guid != "")
            {
                m_loadedFromJobTemplateForm = true;

                m_partsInProgress = ObjectStorer.GetData<PartInProgressList>(m_guid);
                if (m_partsInProgress == null)
                {
                    Toast.MakeText(this, "There was a problem with the data. Please try again", ToastLength.Long).Show();
                    Log.WriteLog("There was a problem with the [" + ComponentName.ToString() + "] data in the method [" + System.Reflection.MethodBase.GetCurrentMethod().Name + "]", ELogType.Error);
                    ObjectStorer.RemoveData(m_guid);
                    ObjectStorer.RemoveData(m_guidPartsNotUsed);
                    Finish();
                    return false;
                }

                // The unused parts list travels under its own key, read only after the in-progress
                // list was found.
                m_guidPartsNotUsed = Intent.GetStringExtra("guidPartsNotUsed");
                m_partsNotUsed = ObjectStorer.GetData<PartNotUsedList>(m_guidPartsNotUsed);
                if (m_partsNotUsed == null)
                {
                    Toast.MakeText(this, "There was a problem with the data. Please try again", ToastLength.Long).Show();
                    ObjectStorer.RemoveData(m_guidPartsNotUsed);
                    ObjectStorer.RemoveData(m_guid);
                    Finish();
                    return false;
                }

                // The mode is worked out only on this path, so a screen opened without a guid
                // keeps the order only, no job mode.
                SetMode();

            }
            return true;
        }

        /// <summary>
        /// Both extras default to true when absent. For example, oparrived false with jobid 42
        /// gives OrderOnlyInJob, oparrived false with jobid 0 gives OrderOnlyNoJob, and oparrived
        /// true with controlsenabled false gives ReadOnly.
        /// </summary>
        private void SetMode()
        {
            bool isJobArrived = Intent.GetBooleanExtra("oparrived", true);
            bool controlsEnabled = Intent.GetBooleanExtra("controlsenabled", true);

            if (isJobArrived && (controlsEnabled == false))
            {
                //Job is arrived, but isn't editable
                m_mode = PartsActivityMode.ReadOnly;
            }
            else if (isJobArrived && (controlsEnabled == true))
            {
                //Job is arrived and IS editable
                m_mode = PartsActivityMode.JobViewArrived;
            }
            else if ((isJobArrived == false) && (m_jobId == 0))
            {
                //Must be accessed via the menu
                m_mode = PartsActivityMode.OrderOnlyNoJob;
            }
            else if ((isJobArrived == false) && (m_jobId != 0))
            {
                m_mode = PartsActivityMode.OrderOnlyInJob;
            }

        }

        /// <summary>
        /// jobid defaults to 0, meaning no job. The title gets the job number in front when one is
        /// given.
        /// </summary>
        private void LoadIntentData()
        {

            m_jobId = Intent.GetIntExtra("jobid", 0);
            m_jobNo = Intent.GetStringExtra("jobno");
            if (m_jobNo != "")
            {
                Title = m_jobNo + " Parts";
            }

            // A non-empty guid means the caller stored the part lists in ObjectStorer for this
            // screen.
            m_guid = Intent.GetStringExtra("guid");
        }

        /// <summary>
        /// Static, so it can be called without this screen being open. It does nothing unless the
        /// new stock and data transfer setting is on, and follows the request with a server sync.
        /// </summary>
        public static void RefreshStockNotUsedDepotData()
        {
            //Check that the new stock and data transfer is in use
            if (TSetupBase.IsNewStockAndDataTransferEnabled() == true)
            {
                ServerCommunicationRequest NTDSRequest = new All();
                NTDSRequest.SendMessage("Resetting data", false); //Bit of a hack here, this will essentially reset Stock not used entries marked as depot, so we get a fresh set
                BaseHttpFuncs.SynchronizeWithServer();
            }
        }

        #region Button_Click_Events

        /// <summary>
        /// Only wired in JobViewArrived mode; the other modes add parts from the action bar.
        /// </summary>
        private void m_newButton_Click(object sender, EventArgs e)
        {
            AddNewPart();
        }

        #endregion

        /// <summary>
        /// The event is static, so unsubscribing stops the template form from holding on to, and
        /// calling into, this destroyed activity.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (m_loadedFromJobTemplateForm == true)
            {
                JobTemplateForm.RefreshPartsActivity -= JobTemplateForm_RefreshPartsActivity;
            }
        }

        /// <summary>
        /// Swaps in the list sent by the template form and rebuilds the rows without reading the
        /// database, since in that mode the form owns the data.
        /// </summary>
        private void JobTemplateForm_RefreshPartsActivity(object sender, UpdatePartsActivityEventArgs e)
        {
            try
            {
                m_partsInProgress = e.PartsInProgress;
                RefreshViewWithoutReloadingData();
            }
            catch (Exception eX)
            {
                AlertHandler.SendAlert(6568, "A problem occurred in PartsActivity.JobTemplateForm_RefreshPartsActivity", eX, AlertHandler.C_ALERTLEVELERROR);
            }
        }

        /// <summary>
        /// Steps the panel quantity down by one, with empty text counted as 0 and the result
        /// clamped at 0. For example, 2.5 becomes 1.5 and 0.4 becomes 0.0.
        /// </summary>
        private void minusQtyButton_Click(object sender, EventArgs e)
        {
            float qty = 0;
            if (m_cancelQtyEditTxt.Text != "")
            {
                qty = m_cancelQtyEditTxt.Text.ToFloat();
            }

            qty--;
            if (qty < 0)
            {
                qty = 0;
            }

            m_cancelQtyEditTxt.Text = qty.ToString("0.0");
        }

        /// <summary>
        /// Steps the panel quantity up by one, clamped at m_maxQty. For example, with a maximum of
        /// 3.0, 2.5 becomes 3.0 rather than 3.5.
        /// </summary>
        private void plusQtyButton_Click(object sender, EventArgs e)
        {
            float qty = 0;
            if (m_cancelQtyEditTxt.Text != "")
            {
                qty = m_cancelQtyEditTxt.Text.ToFloat();
            }

            qty++;
            if (qty > m_maxQty)
            {
                qty = m_maxQty;
            }

            m_cancelQtyEditTxt.Text = qty.ToString("0.0");
        }

        /// <summary>
        /// Back first leaves cancel/edit mode. Outside a template form it offers to send unsent
        /// orders. Otherwise it closes and frees both ObjectStorer entries.
        /// </summary>
        public override void OnBackPressed()
        {
            // Counted up front, though only the second branch uses it; this needs
            // m_partsInProgress to be loaded.
            int incompleteOrders = m_partsInProgress.GetOrdersNotSentToServer().Count;
            if (m_isCancelMode == true)
            {
                RevertFromCancelMode();
            }
            else if ((m_loadedFromJobTemplateForm == false) && (incompleteOrders > 0))
            {
                string confirmMessage;
                if (incompleteOrders == 1)
                {
                    confirmMessage = "There is an order waiting to be sent to the server. Do you wish to send it now?";
                }
                else
                {
                    confirmMessage = "There are " + incompleteOrders.ToString() + " orders waiting to be sent to the server. Do you wish to send them now?";
                }

                // The screen stays open until the user answers, and each answer then closes it the
                // same way back would.
                AndroidDialogBox.ShowDialogBox(this, "Send Orders To Server?", confirmMessage, "Yes", "No", UserChoseToSendOutstandingOrders, UserChoseNotToSendOutstandingOrders);
            }
            else
            {
                base.OnBackPressed();

                ObjectStorer.RemoveData(m_guid);
                if (m_guidPartsNotUsed != null)
                {
                    ObjectStorer.RemoveData(m_guidPartsNotUsed);
                }
            }



        }

        /// <summary>
        /// Sends every pending order, grouped by supplier, before closing and freeing the stored
        /// lists.
        /// </summary>
        private void UserChoseToSendOutstandingOrders(object sender, DialogClickEventArgs e)
        {
            SendPendingOrdersToTheServer();
            base.OnBackPressed();

            ObjectStorer.RemoveData(m_guid);
            if (m_guidPartsNotUsed != null)
            {
                ObjectStorer.RemoveData(m_guidPartsNotUsed);
            }
        }

        /// <summary>
        /// Closes without sending; the unsent orders stay as they are.
        /// </summary>
        private void UserChoseNotToSendOutstandingOrders(object sender, DialogClickEventArgs e)
        {
            base.OnBackPressed();

            ObjectStorer.RemoveData(m_guid);
            if (m_guidPartsNotUsed != null)
            {
                ObjectStorer.RemoveData(m_guidPartsNotUsed);
            }
        }

        /// <summary>
        /// Undoes cancel/edit mode: clears both flags, restores the Confirm caption and puts the
        /// new button back first. It also unhighlights the row, hides the panel and forgets the
        /// cancel target.
        /// </summary>
        private void RevertFromCancelMode()
        {
            m_isCancelMode = false;
            m_isEditMode = false;

            m_confirmButton.SetText("Confirm", TextView.BufferType.Normal);
            m_buttonsLinearLayout.AddView(m_newButton, 0);

            if (m_chosenView != null)
            {
                m_chosenView.SetBackgroundColor(Color.White);
                m_chosenView = null;
            }

            RemoveCancelLinearLayout();

            m_partToCancel = null;
        }

        /// <summary>
        /// Read-only mode shows no menu. The pressed row decides the items: an in-progress part may
        /// get Cancel (id 1) and Edit (id 2), an unused part with quantity left gets Confirm, and
        /// an ad hoc item gets Edit. The targets are stored in fields, because OnMenuItemSelected
        /// only sees the item and tells items apart by title.
        /// </summary>
        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            if (m_mode == PartsActivityMode.ReadOnly)
            {
                return;
            }

            base.OnCreateContextMenu(menu, v, menuInfo);

            var info = (AdapterView.AdapterContextMenuInfo)menuInfo;
            PartsViewItem itemViewed = m_partsViewList[info.Position];

            bool addToList = false;
            if (itemViewed.PartInProgress != null)
            {
                //Check if we can cancel
                if (itemViewed.PartInProgress.CanPartBeCancelled() == true)
                {
                    addToList = true;
                    m_partToCancel = itemViewed.PartInProgress;
                    Java.Lang.ICharSequence item1 = new Java.Lang.String("Cancel");
                    menu.Add(0, 1, 0, item1);
                }

                //Check if we can edit
                if (itemViewed.PartInProgress.OtherData.HasNewOrderMsgBeenGenerated == false)
                {
                    addToList = true;
                    m_partToEdit = itemViewed.PartInProgress;
                    Java.Lang.ICharSequence item2 = new Java.Lang.String("Edit");
                    menu.Add(0, 2, 0, item2);
                }
            }
            else if (itemViewed.PartNotUsed != null)
            {
                //Check if we can confirm
                if (itemViewed.PartNotUsed.QuantityData.QtyPickedUp - (itemViewed.PartNotUsed.QuantityData.QtyKept + itemViewed.PartNotUsed.QuantityData.QtyScrapped + itemViewed.PartNotUsed.QuantityData.QtyUsed + itemViewed.PartNotUsed.QuantityData.QtyToReturn) > 0f)
                {
                    addToList = true;
                    m_partToEdit = itemViewed.PartNotUsed;
                    Java.Lang.ICharSequence item2 = new Java.Lang.String("Confirm");
                    menu.Add(0, 2, 0, item2);
                }
            }
            else if (itemViewed.AdHocItem != null)
            {
                addToList = true;
                m_partToEdit = itemViewed.AdHocItem;
                Java.Lang.ICharSequence item2 = new Java.Lang.String("Edit");
                menu.Add(0, 2, 0, item2);
            }

            // Only rows that got an item are remembered and highlighted; otherwise m_chosenView
            // keeps whatever it held before.
            if (addToList == true)
            {
                m_chosenView = itemViewed;
                if (m_chosenView != null)
                {
                    m_chosenView.SetBackgroundColor(Color.Yellow);
                }
            }
        }

        /// <summary>
        /// Clears the long-press highlight when the menu closes.
        /// </summary>
        public override void OnContextMenuClosed(IMenu menu)
        {
            base.OnContextMenuClosed(menu);

            //If we're in cancel mode, the cancel LL will be visible and we want to keep the background color
            if ((m_chosenView != null) && (m_isCancelMode == false))
            {
                m_chosenView.SetBackgroundColor(Color.White);
            }
        }

        /// <summary>
        /// In OrderOnlyInJob the confirm button is only there for the panel, so it is hidden again
        /// with it.
        /// </summary>
        private void RemoveCancelLinearLayout()
        {
            m_parentLinearLayout.RemoveView(m_cancelLinearLayout);
            if (m_mode == PartsActivityMode.OrderOnlyInJob)
            {
                m_confirmButton.Visibility = ViewStates.Gone;
            }
        }

        private void AddCancelLinearLayout()
        {
            //Add the cancel LL, but only if it isn't added already
            if (m_cancelLinearLayout.Parent == null)
            {
                m_parentLinearLayout.AddView(m_cancelLinearLayout, 0);
            }
            // Shown here because OrderOnlyInJob keeps the confirm button hidden at all other
            // times.
            m_confirmButton.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// In template form mode the lists come from the form and are not reloaded. Otherwise parts
        /// in progress are read from the database again on each call.
        /// </summary>
        private void RefreshView()
        {
            if (m_loadedFromJobTemplateForm == false)
            {
                LoadInternalList();
            }

            RefreshViewWithoutReloadingData();

        }


        /// <summary>
        /// Ad hoc items are taken from the job's loaded template data when that job is loaded;
        /// otherwise none are shown. A new row list and adapter replace the old ones on every call.
        /// </summary>
        private void RefreshViewWithoutReloadingData()
        {
            AdHocPaymentItemList adhocParts = null;

            if (m_jobId != 0)
            {
                JobTemplateFormDataContainer loadedJobData = JobTemplateForm.DataList.GetDataForGivenJob(m_jobId);
                if ((loadedJobData != null) && (loadedJobData.LoadedJob != null))
                {
                    adhocParts = loadedJobData.LoadedJob.AdHocParts;
                }
            }

            m_partsViewList = new PartsViewItemList(this, m_partsInProgress, m_partsNotUsed, adhocParts);
            ListAdapter = new PartsActivityListAdapter(this, m_partsViewList);
        }


        private void LoadInternalList()
        {
            //The list wasn't transferred in when the activity was created - i.e. read from the database here!
            m_partsInProgress = new PartInProgressList();
            // With no job, every stored part is read and those belonging to a job are dropped;
            // with a job, only that job's parts are read.
            if (m_jobId == 0)
            {
                m_partsInProgress.PopulateFromDB();
                m_partsInProgress.RemovePartsInAJob();
            }
            else
            {
                m_partsInProgress.PopulateFromDB(m_jobId);
            }

            // In the order only modes the list shows just parts still waiting to be ordered.
            if ((m_mode == PartsActivityMode.OrderOnlyInJob) || (m_mode == PartsActivityMode.OrderOnlyNoJob))
            {
                //Remove parts which have already been sent, ordered or used
                for (int loop = m_partsInProgress.Count - 1; loop >= 0; loop--)
                {
                    PartInProgress partInProgress = m_partsInProgress[loop];
                    if ((partInProgress.OtherData.HasNewOrderMsgBeenGenerated == true) || (partInProgress.Quantities.QtyOrdered > 0) || (partInProgress.Quantities.QtyUsed > 0))
                    {
                        m_partsInProgress.RemoveAt(loop);
                    }
                }
            }
        }
      
        /// <summary>
        /// One handler for every caption. Edit is tested before cancel because confirming an unused
        /// part sets both flags. Errors are alerted and the screen stays as it is.
        /// </summary>
        private void m_confirmButton_ClickSendMode(object sender, EventArgs e)
        {
            try
            {
                if (m_isEditMode == true)
                {
                    ProcessEditRequest();
                }
                else if (m_isCancelMode == true)
                {
                    ProcessCancelRequest();
                }
                else if (m_loadedFromJobTemplateForm == true)
                {
                    ProcessConfirmRequest();
                }
                else
                {
                    //Just sending orders to the server
                    SendPendingOrdersToTheServer();
                }
            }
            catch (Exception eX)
            {
                AlertHandler.SendAlert(6630, "A problem occurred in PartsActivity.m_confirmButton_ClickSendMode", eX, AlertHandler.C_ALERTLEVELERROR);
            }
        }

        /// <summary>
        /// Asks only when some unused part still needs confirming. For example, 3 gives "This will
        /// set the 3 unused parts to be used" and 1 gives "This will set the unused part to be
        /// used".
        /// </summary>
        private void ProcessConfirmRequest()
        {
            if (m_partsNotUsed == null)
            {
                return;
            }
            int numOfParts = m_partsNotUsed.GetNoOfPartsToConfirm();
            if (numOfParts > 0)
            {
                AndroidDialogBox.ShowDialogBox(this, "Confirm Parts?", "This will set the" + ((numOfParts == 1) ? "" : " " + numOfParts.ToString()) + " unused part" + ((numOfParts == 1) ? "" : "s") + " to be used. Do you wish to proceed?", "Yes", "No", UserChoseToConfirm);
            }
        }

        private void UserChoseToConfirm(object sender, DialogClickEventArgs e)
        {
            ConfirmParts();
        }

        /// <summary>
        /// Marks every unconfirmed unused part as confirmed, with its remaining quantity as
        /// TempQtyUsed. For example, 6 picked up, 1 kept, 1 scrapped, 0 to return and 2 used gives
        /// 2. It saves and closes only if at least one part changed.
        /// </summary>
        private void ConfirmParts()
        {
            bool sendUpdatedParts = false;
            foreach (PartNotUsed partNotUsed in m_partsNotUsed)
            {
                if (partNotUsed.OtherData.Confirmed == false)
                {
                    partNotUsed.QuantityData.TempQtyUsed = partNotUsed.QuantityData.QtyPickedUp - partNotUsed.QuantityData.QtyKept - partNotUsed.QuantityData.QtyScrapped - partNotUsed.QuantityData.QtyToReturn - partNotUsed.QuantityData.QtyUsed;
                    partNotUsed.OtherData.Confirmed = true;
                    sendUpdatedParts = true;
                }
            }
            if (sendUpdatedParts == true)
            {
                m_partsNotUsed.SaveToDatabase();
                Finish();
            }
        }

        /// <summary>
        /// Confirms the typed quantity for the highlighted unused part. Any value from 0 up to
        /// m_maxQty is accepted, stored as TempQtyUsed, and only that part is saved before the
        /// panel closes and the list reloads.
        /// </summary>
        private void ProcessEditRequest()
        {
            if ((m_chosenView != null) && (m_chosenView.PartNotUsed != null))
            {
                float qty = 0;

                try
                {
                    qty = m_cancelQtyEditTxt.Text.ToFloat();
                }
                catch (Exception)
                {
                    MessageBox.Show("There was a problem reading the quantity. Please make sure it is a valid number.", "Invalid Qty", this);
                    return; //Don't do any further processing
                }

                if (qty < 0)
                {
                    MessageBox.Show("Quantity must not be less than 0", "Invalid Qty", this);
                    return; //Don't do any further processing
                }

                if (qty > m_maxQty)
                {
                    MessageBox.Show("Quantity must be less than " + m_maxQty.ToString("0.0"), "Invalid Qty", this);
                    return; //Don't do any further processing
                }

                m_chosenView.PartNotUsed.QuantityData.TempQtyUsed = qty;
                m_chosenView.PartNotUsed.OtherData.Confirmed = true;
                m_chosenView.PartNotUsed.SaveToDatabase();

                RevertFromCancelMode();

                RefreshView();

            }
        }

        /// <summary>
        /// Unlike confirming, a cancel must be above 0. The amount is added to QtyCancelledTemp
        /// before the Cancel request is sent, so the next cancel's maximum already counts it.
        /// </summary>
        private void ProcessCancelRequest()
        {
            if (m_partToCancel != null)
            {
                float qty = 0;
                try
                {
                    qty = m_cancelQtyEditTxt.Text.ToFloat();
                }
                catch (Exception)
                {
                    MessageBox.Show("There was a problem reading the quantity. Please make sure it is a valid number.", "Invalid Qty", this);
                    return;
                }

                if (qty <= 0)
                {
                    MessageBox.Show("Quantity must be over 0", "Invalid Qty", this);
                    return;
                }

                if (qty > m_maxQty)
                {
                    MessageBox.Show("Quantity must be less than " + m_maxQty.ToString("0.0"), "Invalid Qty", this);
                    return; //Don't do any further cancelling processing
                }

                m_partToCancel.Quantities.QtyCancelledTemp += qty;

                ServerCommunicationRequest sendText = new Cancel(m_partToCancel);
                sendText.SendMessage("Cancelling stock parts", false);


                RevertFromCancelMode();
                RefreshView();
            }
        }

        /// <summary>
        /// Splits the parts by supplier and sends one New request per supplier with that supplier's
        /// unsent orders. A failed send is alerted and the loop moves on. Refresh, sync and the
        /// menu update run only if at least one request was attempted.
        /// </summary>
        public void SendPendingOrdersToTheServer()
        {
            if (m_partsInProgress.Count == 0)
            {
                return;
            }

            //Break it down by supplier
            Dictionary<string, PartInProgressList> supplierPartsDictionary = m_partsInProgress.DivideBySupplier();

            ServerCommunicationRequest sendRequest;
            PartInProgressList noOfPendingOrders;
            string supplier;

            bool ordersSentForConfirming = false;

            for (int loop = 0; loop < supplierPartsDictionary.Keys.Count; loop++)
            {
                // Keys are read by index with ElementAt; each supplier is visited once.
                supplier = supplierPartsDictionary.Keys.ElementAt(loop);

                noOfPendingOrders = supplierPartsDictionary[supplier].GetOrdersNotSentToServer();

                if (noOfPendingOrders.Count == 0)
                {
                    continue;
                }

                ordersSentForConfirming = true;
                // The job id travels with the order; 0 marks an order outside any job.
                sendRequest = new New(noOfPendingOrders, m_jobId, supplier);
                try
                {
                    sendRequest.SendMessage("Requesting stock", false);
                }
                catch (Exception eX)
                {
                    AlertHandler.SendAlert(5132, "A problem occured when sending an order to the server", eX, 3);
                }
            }


            if (ordersSentForConfirming == true)
            {
                RefreshView();
                BaseHttpFuncs.SynchronizeWithServer();
                SetSendToServerMenuItem();
            }
        }

        /// <summary>
        /// The order only modes inflate the new part menu and an arrived job gets a Synchronise
        /// item. Every mode then gets Send, which is visible only when something is waiting to be
        /// sent.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            bool returnvalue = false;

            try
            {
                if ((m_mode == PartsActivityMode.OrderOnlyInJob) || (m_mode == PartsActivityMode.OrderOnlyNoJob))
                {
                    MenuInflater.Inflate(Resource.Menu.newpart, menu); //Loads in the addnew/save items into the actionbar
                    m_newPart = menu.FindItem(Resource.Id.action_partsnew);
                }
                else if (m_mode == PartsActivityMode.JobViewArrived)
                {
                    menu.Add("Synchronise");
                }

                //Send button
                m_sendToServerMenuItem = menu.Add("Send");
                m_sendToServerMenuItem.SetShowAsAction(ShowAsAction.Always);
                SetSendToServerMenuItem();

                returnvalue = base.OnCreateOptionsMenu(menu);
            }
            catch (Exception eX)
            {
                AlertHandler.SendAlert(6324, "A problem occurred creating the options menu in the PartsActivity", eX, AlertHandler.C_ALERTLEVELERROR);
            }

            return returnvalue;
        }

        /// <summary>
        /// Does nothing before the menu exists or while the list is still null; null entries in the
        /// list are skipped.
        /// </summary>
        private void SetSendToServerMenuItem()
        {
            if ((m_sendToServerMenuItem != null) && (m_partsInProgress != null))
            {
                bool itemsToSend = (from p in m_partsInProgress where ((p != null) && (p.OtherData.HasNewOrderMsgBeenGenerated == false)) select p).Count() > 0;
                m_sendToServerMenuItem.SetVisible(itemsToSend);
            }
        }

        /// <summary>
        /// Action bar and context menu items both arrive here. Apart from the new part id they are
        /// matched by title, so the titles set in OnCreateContextMenu and OnCreateOptionsMenu must
        /// match these strings exactly.
        /// </summary>
        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            bool returnvalue = false;

            try
            {
                if (item.ItemId == Resource.Id.action_partsnew)
                {
                    //Add as a new item
                    AddNewPart();
                }
                else if (item.TitleCondensedFormatted.ToString() == "Cancel")
                {
                    ProcessCancel();
                }
                else if ((item.TitleCondensedFormatted.ToString() == "Edit") || (item.TitleCondensedFormatted.ToString() == "Confirm"))
                {
                    ProcessEdit();
                }
                else if (item.TitleCondensedFormatted.ToString() == "Synchronise")
                {
                    ViewSupport.UserInitiatedSync();
                }
                else if (item.TitleCondensedFormatted.ToString() == "Send")
                {
                    SendPendingOrdersToTheServer();
                }

                returnvalue = base.OnMenuItemSelected(featureId, item);
            }
            catch (Exception eX)
            {
                AlertHandler.SendAlert(6216, "A problem occurred in OnMenuItemSelected in the PartsActivity", eX, AlertHandler.C_ALERTLEVELERROR);
            }

            return returnvalue;
        }

        /// <summary>
        /// Dispatches on the runtime type of the item picked by the last long press; other types
        /// are ignored.
        /// </summary>
        private void ProcessEdit()
        {
            if (m_partToEdit == null)
            {
                return;
            }

            if (m_partToEdit is PartInProgress)
            {
                ProcessEdit((PartInProgress)m_partToEdit);
            }
            else if (m_partToEdit is PartNotUsed)
            {
                ProcessEdit((PartNotUsed)m_partToEdit);
            }
            else if (m_partToEdit is AdHocPaymentItem)
            {
                ProcessEdit((AdHocPaymentItem)m_partToEdit);
            }

        }

        /// <summary>
        /// Stores the part in ObjectStorer and opens PartLookUp with request code 0.
        /// ProcessPartLookUpResult later writes the returned data back into m_editPart.
        /// </summary>
        private void ProcessEdit(PartInProgress partInProgress)
        {
            m_editPart = partInProgress;
            m_isSpecialOrder = partInProgress.OtherData.IsSpecialOrder;
            partInProgress.GetDisplayQuantity();

            string guid = ObjectStorer.AddData(partInProgress);

            Intent myIntent = new Intent();
            Bundle bundle = new Bundle();
            bundle.PutBoolean("isSpecialOrder", m_isSpecialOrder);
            bundle.PutBoolean("checkValidDates", m_isSpecialOrder); //Used special order master data will need some validation checks carried out regardless of whether it's used or special as it may contain new dates
            bundle.PutString("guid", guid);
            myIntent.PutExtras(bundle);
            myIntent.SetClass(this, typeof(PartLookUp));

            StartActivityForResult(myIntent, 0);
        }

        /// <summary>
        /// Opens the quantity panel preset to the part's remaining quantity, which also becomes the
        /// upper bound. For example, 5 picked up with 1 kept, 0 scrapped, 1 used and 0 to return
        /// presets 3.0.
        /// </summary>
        private void ProcessEdit(PartNotUsed partNotUsed)
        {
            if (m_chosenView != null)
            {
                m_chosenView.SetBackgroundColor(Color.Yellow);
            }

            AddCancelLinearLayout();
            m_isCancelMode = true;

            m_confirmButton.SetText("Confirm", TextView.BufferType.Normal);

            m_buttonsLinearLayout.RemoveView(m_newButton);

            float qty = partNotUsed.QuantityData.QtyPickedUp - (partNotUsed.QuantityData.QtyKept + partNotUsed.QuantityData.QtyScrapped + partNotUsed.QuantityData.QtyUsed + partNotUsed.QuantityData.QtyToReturn);

            m_cancelQtyEditTxt.SetText(qty.ToString("0.0"), TextView.BufferType.Normal);

            m_maxQty = qty;

            m_isEditMode = true;
        }

        private bool AreCreditCardPaymentsAvailable()
        {
            //Check availability of credit card booking
            return CreditCardContainer.AreValuesPresent();

        }

        /// <summary>
        /// With a single option the chooser is skipped; with several, ChooseOrderType lets the user
        /// pick one.
        /// </summary>
        private void AddNewPart()
        {
            //Put together the options which we want to show
            List<PartsLookUpOptions> availableOptions = GetAvailableOptions();

            if (availableOptions.Count == 0)
            {
                //Shouldn't ever get here!
                return;
            }
            else if (availableOptions.Count == 1)
            {
                //No need to show any options, just move on to the chosen one.
                AddPartOptionChosen(availableOptions[0]);
            }
            else
            {
                //Show user the options available, getting them to choose the one they need to go through with
                GetUserToChooseOptions(availableOptions);
            }
        }

        /// <summary>
        /// Passes the allowed options as three flags; the choice comes back as "ordertype" under
        /// request code 1.
        /// </summary>
        private void GetUserToChooseOptions(List<PartsLookUpOptions> options)
        {
            Intent myIntent = new Intent();
            Bundle bundle = new Bundle();
            bundle.PutBoolean("specialOrder", options.Contains(PartsLookUpOptions.SpecialOrder));
            bundle.PutBoolean("ccorder", options.Contains(PartsLookUpOptions.CreditCardOrder));
            bundle.PutBoolean("useditem", options.Contains(PartsLookUpOptions.UsedExistingItem));
            
            myIntent.PutExtras(bundle);
            myIntent.SetClass(this, typeof(ChooseOrderType));

            StartActivityForResult(myIntent, 1);
        }

        /// <summary>
        /// Used and special orders both go through PartLookUp, told apart by the special order
        /// flag; credit card orders go to AdHocPurchase.
        /// </summary>
        private void AddPartOptionChosen(PartsLookUpOptions option)
        {
            switch (option)
            {
                case PartsLookUpOptions.UsedExistingItem:
                    LookUpPart(false);
                    break;
                case PartsLookUpOptions.SpecialOrder:
                    LookUpPart(true);
                    break;
                case PartsLookUpOptions.CreditCardOrder:
                    AddCreditCardItem();
                    break;
            }
        }

        /// <summary>
        /// Passes an empty guid, whereas the ad hoc edit path passes a stored item. The result
        /// returns under request code 2.
        /// </summary>
        private void AddCreditCardItem()
        {
            Intent myIntent = new Intent();
            Bundle bundle = new Bundle();
            bundle.PutString("guid", "");
            myIntent.PutExtras(bundle);
            myIntent.SetClass(this, typeof(AdHocPurchase));

            StartActivityForResult(myIntent, 2);
        }

        /// <summary>
        /// Stores the item so AdHocPurchase can load it; the result returns under request code 2
        /// with "isedit".
        /// </summary>
        private void ProcessEdit(AdHocPaymentItem adHocItem)
        {
            string guid = ObjectStorer.AddData(adHocItem);

            Intent myIntent = new Intent();
            Bundle bundle = new Bundle();
            bundle.PutString("guid", guid);
            myIntent.PutExtras(bundle);
            myIntent.SetClass(this, typeof(AdHocPurchase));

            StartActivityForResult(myIntent, 2);
        }

        /// <summary>
        /// Remembers the order type in m_isSpecialOrder for when PartLookUp returns under request
        /// code 0.
        /// </summary>
        private void LookUpPart(bool isSpecialOrder)
        {
            m_isSpecialOrder = isSpecialOrder;

            Intent myIntent = new Intent();
            Bundle bundle = new Bundle();
            bundle.PutBoolean("isSpecialOrder", isSpecialOrder);
            bundle.PutBoolean("checkValidDates", isSpecialOrder); //Used special order master data will need some validation checks carried out regardless of whether it's used or special as it may contain new dates
            bundle.PutString("guid", "");
            myIntent.PutExtras(bundle);
            myIntent.SetClass(this, typeof(PartLookUp));

            StartActivityForResult(myIntent, 0);
        }

        /// <summary>
        /// Without a job only special order is offered. In a job, special and credit card orders
        /// need the user's stock location, and credit card also needs card values present. An
        /// arrived job always adds using an existing item. For example, an arrived job with no
        /// stock location offers only UsedExistingItem, and a non-arrived job with none offers
        /// nothing.
        /// </summary>
        private List<PartsLookUpOptions> GetAvailableOptions()
        {
            List<PartsLookUpOptions> returnValue = new List<PartsLookUpOptions>();

            bool ccAvailable = AreCreditCardPaymentsAvailable();
            bool tempLocationPopulated = TStockProductsManager.IsCurrentUsersStockLocationPopulated();
            bool specialOrderNeedsDoing = m_mode == PartsActivityMode.JobViewArrived;

            if (m_jobId == 0)
            {
                returnValue.Add(PartsLookUpOptions.SpecialOrder);
            }
            else if (specialOrderNeedsDoing == false)
            {
                if (tempLocationPopulated == true)
                {
                    returnValue.Add(PartsLookUpOptions.SpecialOrder);
                    if (ccAvailable == true)
                    {
                        returnValue.Add(PartsLookUpOptions.CreditCardOrder);
                    }
                }
            }
            else
            {
                if (tempLocationPopulated == true)
                {
                    returnValue.Add(PartsLookUpOptions.SpecialOrder);
                    if (ccAvailable == true)
                    {
                        returnValue.Add(PartsLookUpOptions.CreditCardOrder);
                    }
                }
                returnValue.Add(PartsLookUpOptions.UsedExistingItem);
            }

            return returnValue;
        }

        /// <summary>
        /// A part whose order message was never generated is deleted outright. One already ordered
        /// opens the panel, so part of the outstanding quantity can be cancelled.
        /// </summary>
        private void ProcessCancel()
        {
            if (m_partToCancel != null)
            {
                if (m_partToCancel.OtherData.HasNewOrderMsgBeenGenerated == false)
                {
                    m_partToCancel.RemoveFromDatabase();
                    if (m_loadedFromJobTemplateForm == true)
                    {
                        // In template form mode RefreshView does not reload the list, so the part
                        // must be dropped from memory too.
                        m_partsInProgress.Remove(m_partToCancel);
                    }

                    RefreshView();
                }
                else
                {

                    if (m_chosenView != null)
                    {
                        m_chosenView.SetBackgroundColor(Color.Yellow);
                    }

                    AddCancelLinearLayout();
                    m_isCancelMode = true;

                    m_confirmButton.SetText("Cancel", TextView.BufferType.Normal);

                    m_buttonsLinearLayout.RemoveView(m_newButton);

                    // Outstanding is ordered minus picked up, cancelled and pending cancels. For
                    // example, 10 ordered, 3 picked up, 2 cancelled and 1 pending gives 4.0, used
                    // as both the preset and the maximum.
                    float qty = m_partToCancel.Quantities.QtyOrdered - m_partToCancel.Quantities.QtyPickedUp - m_partToCancel.Quantities.QtyCancelled - m_partToCancel.Quantities.QtyCancelledTemp;

                    m_cancelQtyEditTxt.SetText(qty.ToString("0.0"), TextView.BufferType.Normal);

                    m_maxQty = qty;
                }

            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Sub-screens closed without an OK result change nothing.
            if (resultCode == Result.Ok)
            {
                switch (requestCode)
                {
                    case 0: //Returning from part lookup activity
                        ProcessPartLookUpResult(data);
                        break;
                    case 1: //Returning from choose options activity
                        ProcessChooseOptionResult(data);
                        break;
                    case 2: //Returning from AdHoc purchase activity
                        ProcessAdHocPurchaseResult(data);
                        break;
                }
            }
        }

        /// <summary>
        /// Unknown or missing ordertype values do nothing.
        /// </summary>
        private void ProcessChooseOptionResult(Intent data)
        {
            string option = data.GetStringExtra("ordertype");
            if (option == "alreadyhad")
            {
                AddPartOptionChosen(PartsLookUpOptions.UsedExistingItem);
            }
            else if (option == "ccorder")
            {
                AddPartOptionChosen(PartsLookUpOptions.CreditCardOrder);
            }
            else if (option == "specialorder")
            {
                AddPartOptionChosen(PartsLookUpOptions.SpecialOrder);
            }
        }

        /// <summary>
        /// Takes the returned item out of ObjectStorer and adds or replaces it by ClientID in the
        /// loaded job's ad hoc list, then saves the job. If the job is not loaded in the template
        /// data nothing is stored, but the view still refreshes.
        /// </summary>
        private void ProcessAdHocPurchaseResult(Intent data)
        {
            bool editMode = data.GetBooleanExtra("isedit", false);
            string guid = data.GetStringExtra("guid");
            AdHocPaymentItem returnedItem = ObjectStorer.GetData<AdHocPaymentItem>(guid);
            ObjectStorer.RemoveData(guid);

            if (returnedItem == null)
            {
                Toast.MakeText(this, "There was a problem with the data. Please try again", ToastLength.Long).Show();
                Log.WriteLog("There was a problem with the [" + ComponentName.ToString() + "] data in the method [" + System.Reflection.MethodBase.GetCurrentMethod().Name + "]", ELogType.Error);
                return;
            }
            else
            {
                JobTemplateFormDataContainer jobData = JobTemplateForm.DataList.GetDataForGivenJob(m_jobId);
                if (jobData != null)
                {
                    if (jobData.LoadedJob.AdHocParts == null)
                    {
                        jobData.LoadedJob.AdHocParts = new AdHocPaymentItemList();
                    }

                    if (editMode == true)
                    {
                        // ClientIDs are expected to be unique in the list, as SingleOrDefault
                        // throws when two match.
                        AdHocPaymentItem originalItem = jobData.LoadedJob.AdHocParts.SingleOrDefault(s => s.ClientID == returnedItem.ClientID);

                        if (originalItem == null)
                        {
                            jobData.LoadedJob.AdHocParts.Add(returnedItem);
                        }
                        else if (originalItem != returnedItem)
                        {
                            jobData.LoadedJob.AdHocParts.Remove(originalItem);
                            jobData.LoadedJob.AdHocParts.Add(returnedItem);
                        }
                    }
                    else
                    {
                        jobData.LoadedJob.AdHocParts.Add(returnedItem);
                    }

                    jobData.LoadedJob.SaveJobToDatabase();
                }
            }

            RefreshView();
        }

        /// <summary>
        /// A new lookup builds a PartInProgress, attaches the job details when there is a job and
        /// flags special orders as needing data confirmation. It is then saved directly, or, for
        /// special orders with new stock transfer on, handed to the depot check. An edit overwrites
        /// m_editPart instead.
        /// </summary>
        private void ProcessPartLookUpResult(Intent data)
        {
            bool editMode = data.GetBooleanExtra("editmode", false);
            string guid = data.GetStringExtra("guid");
            StockOrderRequest myTempOrder = ObjectStorer.GetData<StockOrderRequest>(guid);
            ObjectStorer.RemoveData(guid);

            if (myTempOrder == null)
            {
                Toast.MakeText(this, "There was a problem with the data. Please try again", ToastLength.Long).Show();
                Log.WriteLog("There was a problem with the [" + ComponentName.ToString() + "] data in the method [" + System.Reflection.MethodBase.GetCurrentMethod().Name + "]", ELogType.Error);
                return;
            }

            if (editMode == false)
            {
                PartInProgress myPartInProgress = new PartInProgress(myTempOrder);

                if (m_jobId != 0)
                {
                    //We've got a job number, we'll need to update the relevant fields
                    myPartInProgress.JobData.JobID = m_jobId;
                    myPartInProgress.JobData.JobNo = m_jobNo;
                    myPartInProgress.JobData.JobTitle = Aldator.Connect.JobLibrary.JobData.Job.GetJobTitle(m_jobId);

                    myPartInProgress.LoadScheduledDT();
                }

                myPartInProgress.OtherData.IsSpecialOrder = m_isSpecialOrder;
                if (m_isSpecialOrder == true)
                {
                    myPartInProgress.OtherData.ApprovalStatus = ApprovalStatus.DataConfirmationRequired;
                }

                //Check against depot items
                if ((m_isSpecialOrder == true) && (TSetupBase.IsNewStockAndDataTransferEnabled() == true))
                {
                    // The depot check decides whether, and when, the part is added to the list and
                    // saved.
                    CheckAgainstDepotItems(myPartInProgress);
                }
                else
                {

                    m_partsInProgress.Add(myPartInProgress);
                    myPartInProgress.SaveToDatabase();
                }
            }
            else
            {
                if (m_editPart != null)
                {
                    m_editPart.SetItemData(myTempOrder);

                    // The returned quantity means the amount to order for a special order, and the
                    // amount used otherwise.
                    if (m_editPart.OtherData.IsSpecialOrder == true)
                    {
                        m_editPart.Quantities.QtyToOrder = (float)myTempOrder.Quantity;
                    }
                    else
                    {
                        m_editPart.Quantities.QtyUsed = (float)myTempOrder.Quantity;
                    }



                    m_editPart.SaveToDatabase();

                    m_editPart = null;
                }
                else
                {
                    AlertHandler.SendAlert(5764, "When returning an edited stock item, the original item was null.", AlertHandler.C_ALERTLEVELERROR);
                }
            }

            RefreshView();
            SetSendToServerMenuItem();
        }

        /// <summary>
        /// Finds depot unused parts with the same code and takes the first whose picked-up quantity
        /// covers the order. For example, an order of 3 against depot items holding 2 and then 5
        /// picks the 5. With a match, the part is parked in fields and a dialog asks the user.
        /// </summary>
        private void CheckAgainstDepotItems(PartInProgress part)
        {
            PartNotUsedList allDepotParts = new PartNotUsedList();
            allDepotParts.PopulateFromDBDepotOnly();

            List<PartNotUsed> possDepotMatches = (from d in allDepotParts where d.ItemData.Code == part.ItemData.Code select d).ToList();

            PartNotUsed possibleMatch = null;

            //Find the first part which has an equal or greater quantity
            foreach (PartNotUsed p in possDepotMatches)
            {
                if (p.QuantityData.QtyPickedUp >= part.Quantities.QtyToOrder)
                {
                    possibleMatch = p;
                    break;
                }
            }
            if (possibleMatch == null)
            {
                //No depot match, so just save the part
                m_partsInProgress.Add(part);
                part.SaveToDatabase();
            }
            else
            {
                m_possDepotPartLookUp = part;
                m_possDepotPart = possibleMatch;

                // The location's description names where the item would be collected from in the
                // dialog text.
                StockLocation sLocation = TStockProductsManager.GetStockLocation(m_possDepotPart.OtherData.Location);

                AndroidDialogBox.ShowDialogBox(this, "Collect from Depot?", "This item can be sourced from a " + sLocation.Description + ". Would you like to do this?", "Yes", "No", SourceFromDepotConfirmed, SourceFromDepotDeclined);
            }
        }

        /// <summary>
        /// Sends a DepotCollection reservation and treats it as successful only when a reply
        /// arrives whose "success" node reads Y. On success the ordered part is not added to the
        /// list; any other outcome falls back to ordering the part normally.
        /// </summary>
        private void SourceFromDepotConfirmed(object sender, DialogClickEventArgs e)
        {
            bool serviceOK = false;
            try
            {
                ServerCommunicationRequest depotReservation = new DepotCollection(m_possDepotPart, m_possDepotPartLookUp);
                ServerResponseData responseData = depotReservation.SendMessage("Reserving depot item", true);
                string errorMessage = "";

                if (responseData.WasMessageSentSuccessfully() == false)
                {
                    errorMessage = "Could not send depot reservation to the server";
                }
                else
                {
                    ConnectMessage returnCon = responseData.GetConnectReplyMatchingSentCommandList();
                    if (returnCon == null)
                    {
                        errorMessage = "The server did not return any data";
                    }
                    else
                    {
                        XmlNode xmlReturned = returnCon.CData.XMLData;
                        serviceOK = (XMLFuncs.FindNode("success", xmlReturned).InnerText == "Y");
                        if (serviceOK == false)
                        {
                            errorMessage = "The item could not be reserved in the depot - ordering it normally";
                        }
                    }
                }

                if (serviceOK == true)
                {
                    //Item has been reserved, so remove the quantity from the not used part
                    m_possDepotPart.QuantityData.QtyPickedUp = m_possDepotPart.QuantityData.QtyPickedUp - m_possDepotPartLookUp.Quantities.QtyToOrder;
                    m_possDepotPart.SaveToDatabase();

                    RefreshView();
                    SetSendToServerMenuItem();

                    Toast.MakeText(this, "The item has been assigned to you", ToastLength.Long).Show();
                }
                else
                {
                    Toast.MakeText(this, errorMessage, ToastLength.Long).Show();

                    //Reservation has not been made, so just create a new part to order like normal
                    SourceFromDepotDeclinedProcessed();
                }

                //Register the fact they no longer need this depot item
                m_possDepotPartLookUp = null;
                m_possDepotPart = null;

            }
            catch (Exception eX)
            {
                AlertHandler.SendAlert(6430, "A problem occurred in SourceFromDepotConfirmed", eX, AlertHandler.C_ALERTLEVELERROR);
                // Falls back only when no reservation succeeded and the part is still parked, so
                // an error after success, or after the fallback, does not add the part twice.
                if ((serviceOK == false) && (m_possDepotPartLookUp != null))
                {
                    SourceFromDepotDeclinedProcessed();
                }
            }
        }

        private void SourceFromDepotDeclined(object sender, DialogClickEventArgs e)
        {
            try
            {
                SourceFromDepotDeclinedProcessed();

            }
            catch (Exception eX)
            {
                AlertHandler.SendAlert(6467, "A problem occurred in SourceFromDepotDeclined", eX, AlertHandler.C_ALERTLEVELERROR);
            }
        }

        /// <summary>
        /// Adds and saves the parked part as a normal order, clears both depot fields and
        /// refreshes. The No answer and failed reservations both end here.
        /// </summary>
        private void SourceFromDepotDeclinedProcessed()
        {
            m_partsInProgress.Add(m_possDepotPartLookUp);

            m_possDepotPartLookUp.SaveToDatabase();

            m_possDepotPart = null;
            m_possDepotPartLookUp = null;

            RefreshView();
            SetSendToServerMenuItem();
        }
    }
}
