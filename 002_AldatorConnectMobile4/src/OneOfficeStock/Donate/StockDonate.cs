/*
 * Lets the user offer a quantity of one stock item to another external user, then tracks that
 * pending offer until it is settled or withdrawn. The outgoing item is stored through
 * OOStockTransferOutItem. On creation the screen either starts the flow of choosing an item and
 * then a recipient, or, if an item is already stored, shows its status and turns the OK button
 * into Cancel. The item comes back from the PartLookUp activity through a guid key into
 * ObjectStorer, and the recipient comes from the users spinner. Confirming saves the item before
 * queuing a Donate message and starting a sync. ItemUpdated redraws the status, or closes the
 * screen once the stored item is gone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Content;
using Android.Widget;
using Android.Views;
using Aldator.ConnectMobile4.Support;
using Aldator.Connect.JobLibrary.OneOfficeStock;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.Stock.OrderRequest;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.OOStock.Availability;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Common.DataStorage;
using Aldator.ConnectMobile4.Stock.PartsLookUp;

namespace Aldator.ConnectMobile4.OneOfficeStock.Donate
{
    [Activity(Label = "Donate Stock")]
    public class StockDonate : BaseActivity, IOOStockTransferUpdated
    {
        private Spinner			          m_usersSpinner;
        private Button  		          m_getPartButton;
        private TextView 		          m_partDetailsTextView;
        private TextView 		          m_promptUserLookUpTextView;
		private Button			          m_okButton;
        /// <summary>
        /// External users other than the signed-in one, sorted by full name; entry i matches
        /// spinner position i + 1, because position 0 holds the "&lt;Please Select&gt;" prompt.
        /// </summary>
        private List<ConnectUser>         m_users;
        /// <summary>
        /// Code, description and quantity of the item returned by PartLookUp; set only in
        /// OnActivityResult and read when confirming and building the new transfer item.
        /// </summary>
        private String                    m_code;
        private String                    m_description;
        private Single                    m_qty;
        /// <summary>
        /// Set at the end of OnCreate, so ItemSelected events raised before setup finishes leave
        /// the OK button as Initialise or ShowDataItemSentToServer left it.
        /// </summary>
        private Boolean                   m_guiLoaded;
        /// <summary>
        /// The stored outgoing transfer; non-null means an offer is pending, which puts OK in
        /// cancel mode and hides the item and recipient pickers.
        /// </summary>
        OOStockTransferOutItem            m_currentItem;

        public StockDonate()
        {
            IsJobDataLoaded = false;
        }

		protected override void OnCreate(Bundle bundle)
		{
			try
			{
				base.OnCreate(bundle);
				// Loaded before the layout is built so the branch below can choose between a new
				// donation and the pending-offer view.
				m_currentItem = OOStockTransferOutItem.Load();
				SetContentView(Resource.Layout.StockDonate);
				GetControls();
				// Filled in both cases, though ShowDataItemSentToServer hides the spinner when an
				// item is pending.
				PopulateUsersSpinner();
				if (m_currentItem == null)
				{
					Initialise();
				}
				else
				{
					ShowDataItemSentToServer();
				}
				m_guiLoaded = true;
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6931, "A problem occurred in StockDonate.OnCreate", ex, AlertLevel.Medium);
				Toast.MakeText(this, "A problem occurred displaying the stock transfer screen. Please contact support.", ToastLength.Long).Show();
				Finish();
			}
		}

        /// <summary>
        /// Start of a new donation: only the pick-item button shows, and OK stays disabled, since
        /// the spinner that can enable it is made visible only after OnActivityResult receives an
        /// item.
        /// </summary>
        private void Initialise()
        {
            m_partDetailsTextView.Visibility = ViewStates.Invisible;
            m_promptUserLookUpTextView.Visibility = ViewStates.Invisible;
            m_usersSpinner.Visibility = ViewStates.Invisible;
            m_okButton.Enabled = false;
            m_okButton.Text = "OK";
            m_getPartButton.Visibility = ViewStates.Visible;
            m_getPartButton.Text = "Choose the item and quantity you are donating";
        }

		private void GetControls()
		{
			m_usersSpinner             = FindViewById<Spinner>(Resource.Id.StockDonateAssignedUserSelectSpinner);
            m_getPartButton            = FindViewById<Button>(Resource.Id.StockDonateGetPartButton);
            m_partDetailsTextView      = FindViewById<TextView>(Resource.Id.StockDonatePartDetails);
            m_promptUserLookUpTextView = FindViewById<TextView>(Resource.Id.StockDonateLookUpTextView);
            m_okButton                 = FindViewById<Button>   (Resource.Id.StockDonateOkButton);

            m_usersSpinner.AddBorderToView(this);

            m_getPartButton.Click += lookUpPart;
			m_usersSpinner.ItemSelected += userChosen;
            m_okButton.Click += okClicked;
		}

        /// <summary>
        /// One button serves two modes: with a pending item it asks whether to cancel, otherwise it
        /// asks to confirm the donation; the callback of the chosen dialog does the work.
        /// </summary>
        private void okClicked(object sender, EventArgs e)
        {
            try
            {
                if (m_currentItem != null)
                {
                    AndroidDialogBox.ShowDialogBox(this, "Cancel transfer?", "Are you sure you wish to cancel this transfer?", "Yes", "No", CancelTrasferConfirmed);
                }
                else
                {
                    // userChosen keeps OK enabled only while a row other than the prompt is
                    // selected.
                    var user = GetSelectedUser();
                    AndroidDialogBox.ShowDialogBox(this, "Confirm donation", "Please confirm you are donating up " + m_qty.ToString() + " of " + m_description + " to " + user.FullName, "Yes", "No", UserConfirmedDonation);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6932, "A problem occurred in StockDonate.okClicked", ex, AlertLevel.Medium);
            }
        }

        private void CancelTrasferConfirmed(object sender, DialogClickEventArgs e)
        {
            // With no ID the server has not acknowledged the offer yet, so it is withdrawn by
            // deleting the queued message, matched on the same description given when sending it.
            // While a sync runs the message may be with the server already, and the ID its reply
            // brings is needed for an abort, so the offer stays pending until the sync ends.
            // With an ID, an abort has to be sent to the server.
            if (m_currentItem.ID == null && BaseHttpFuncs.IsSyncThreadRunning())
            {
                Toast.MakeText(this, "The request is being sent to the server. Please try again in a moment.", ToastLength.Long).Show();
                return;
            }
            if (m_currentItem.ID == null)
            {
                var sql = "DELETE from queue WHERE description = 'Sending stock transfer out'";
                DatabaseSQLite.ExecuteNonQuery(Connect.Common.TSetupBase.Database.SystemDatabase.ConnectionString, sql);
            }
            else
            {
                var request = new Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.OOStock.Availability.Abort(
                    m_currentItem.ID.Value, m_currentItem.Code, m_currentItem.Description, m_currentItem.Qty, m_currentItem.Recipient);
                // The abort carries the server ID together with the full item details, and a sync
                // is started at once so it goes out without waiting.
                request.SendMessageViaFilePort("Cancelling stock transfer");
                BaseHttpFuncs.SynchronizeWithServer();
            }
            // Clearing both the field and the stored copy means the next opening of this screen
            // starts a new donation.
            m_currentItem = null;
            OOStockTransferOutItem.Clear();
            Finish();
        }

        /// <summary>
        /// The item is saved before the message is queued, so from the moment the Donate request
        /// enters the queue a local pending offer exists with no ID or Timeout, which
        /// ShowDataItemSentToServer reports as still being sent.
        /// </summary>
        private void UserConfirmedDonation(object sender, DialogClickEventArgs e)
        {
            var selectedUser       = GetSelectedUser();
            m_currentItem          = new OOStockTransferOutItem
            {
                Recipient = selectedUser.UserID,
                Code = m_code,
                Description = m_description,
                Qty = m_qty
            };
            m_currentItem.Save();

            var request = new Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.OOStock.Availability.Donate(selectedUser.UserID, m_code, m_description, m_qty);
            request.SendMessageViaFilePort("Sending stock transfer out");
            BaseHttpFuncs.SynchronizeWithServer();
            ShowDataItemSentToServer();
        }

        /// <summary>
        /// Pending-offer view, used both right after confirming and when the screen reopens with a
        /// stored item; OK becomes Cancel.
        /// </summary>
        private void ShowDataItemSentToServer()
        {
            m_partDetailsTextView.Visibility = ViewStates.Visible;
            m_promptUserLookUpTextView.Visibility = ViewStates.Visible;
            m_usersSpinner.Visibility = ViewStates.Gone;
            m_getPartButton.Visibility = ViewStates.Gone;
            // The format "0" rounds the quantity for display, e.g. 2.6 shows as 3, while the
            // confirmation dialog and the details text show the full value.
            m_partDetailsTextView.Text = m_currentItem.Qty.ToString("0") + " of " + m_currentItem.Description + " is awaiting transfer to " + ConnectUser.GetFullName(m_currentItem.Recipient);
            if (m_currentItem.ID == null)
            {
                m_promptUserLookUpTextView.Text = "The request is being sent to the server";
            }
            else
            {
                // Timeout.Value is read only on this branch, where the item has a server ID.
                m_promptUserLookUpTextView.Text = "You have until " + GetExpiryDT(m_currentItem.Timeout.Value) + " to finish this transaction";
            }
            m_okButton.Text = "Cancel";
        }

        /// <summary>
        /// Leaves out the date when the timeout falls on today by the app's clock: a timeout at
        /// 17:30 today gives "17:30", one on a later day gives day, month and time in "dd MMM
        /// HH:mm" form.
        /// </summary>
        private String GetExpiryDT(DateTime timeout)
        {
            if (TConverting.GetCurrentDT().Date == timeout.Date)
            {
                return timeout.ToString("HH:mm");
            }
            return timeout.ToString("dd MMM HH:mm");
        }

        private void userChosen(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            try
            {
                if (m_guiLoaded)
                {
                    if (GetSelectedUser() == null)
                    {
                        m_okButton.Enabled = false;
                    }
                    else
                    {
                        m_okButton.Enabled = true;
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6859, "A problem occurred in StockReturns.userChosen", ex, AlertLevel.Medium);
            }
        }

        /// <summary>
        /// Maps the spinner position to m_users by subtracting one for the prompt row: position 3
        /// returns m_users[2], and position 0 returns null.
        /// </summary>
        private ConnectUser GetSelectedUser()
        {
            var j = m_usersSpinner.SelectedItemPosition;
            if (j == 0)
            {
                return null;
            }
            return m_users[j - 1];
        }

		/// <summary>
		/// Opens PartLookUp with request code 0, which OnActivityResult checks; the chosen order
		/// comes back as a guid key into ObjectStorer, not inside the intent.
		/// </summary>
		private void lookUpPart(object sender, EventArgs e)
		{
			try
			{
				// MOVE WINDOW BETWEEN ACTIVITIES
				Intent intent = new Intent();
                var bundle = new Bundle();
                bundle.PutBoolean("isSpecialOrder", false);
                bundle.PutBoolean("checkValidDates", false);
                bundle.PutBoolean("oneofficedonate", true);
                bundle.PutBoolean("isoneoffice", true);
                bundle.PutString("guid", "");
                intent.PutExtras(bundle);

				intent.SetClass(this, typeof(PartLookUp));
				StartActivityForResult(intent, 0);
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6860, "A problem occurred in StockReturns.lookUpPart", ex, AlertLevel.Medium);
			}
		}

        protected override void OnActivityResult(Int32 requestCode, 
            [Android.Runtime.GeneratedEnum] Result resultCode, 
            Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
                // Only a successful lookup started by lookUpPart updates the form, so cancelling
                // the lookup keeps any earlier choice.
                if (resultCode == Result.Ok && requestCode == 0)
                {
                    var guid = data.GetStringExtra("guid");
                    var order = ObjectStorer.GetData<StockOrderRequest>(guid);
                    // The stored order is removed as soon as it is read, so each key is used once.
                    ObjectStorer.RemoveData(guid);
                    if (order == null)
                    {
                        Toast.MakeText(this, "There was a problem with the data. Please try again", ToastLength.Long).Show();
                        Log.WriteLog("There was a problem with the [" + ComponentName + "] data in the method [" + System.Reflection.MethodBase.GetCurrentMethod().Name + "]", ELogType.Major);
                        return;
                    }
                    m_code                   = order.Code;
                    m_qty                    = (Single)order.Quantity;
                    m_description            = order.Description;
                    // A second pick overwrites code, quantity and description but leaves the
                    // spinner selection, and therefore the OK state, as it was.
                    m_getPartButton.Text     = "Change item or quantity";
                    m_partDetailsTextView.Text = "You are donating " + m_qty.ToString() + " of " + m_description;
                    m_partDetailsTextView.Visibility = ViewStates.Visible;
                    m_promptUserLookUpTextView.Visibility = ViewStates.Visible;
                    m_usersSpinner.Visibility = ViewStates.Visible;
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6933, "A problem occurred in StockDonate.OnActivityResult", ex, AlertLevel.Medium);
            }
        }

        /// <summary>
        /// Reloads users from the database before filtering, so the list reflects the stored users
        /// each time the screen is created.
        /// </summary>
        private void PopulateUsersSpinner()
        {
            ConnectUsersManager.LoadFromDatabase();
            var users = ConnectUsersManager.ConnectUsers;

            m_users = users.Where(u => u.External && u.UserID != TSetupBase.User.UserID).OrderBy(n => n.FullName).ToList();
            var userStrings = m_users.Select(f => f.FullName + " (" +  f.UserID + ")").ToList();
            // Inserted after the display strings are built, which shifts every user by one
            // position and gives GetSelectedUser its offset.
            userStrings.Insert(0, "<Please Select>");

            var adapter     = new ConnectArrayAdapter(this, m_usersSpinner, userStrings);
            adapter.TextGravity = GravityFlags.CenterHorizontal;
            m_usersSpinner.Adapter = adapter;
        }

        /// <summary>
        /// Outgoing-side updates reload the stored item: if it is gone the offer has ended and the
        /// screen closes, otherwise the status is redrawn, e.g. once an ID and timeout arrive;
        /// updates with updateAsRecipient true are ignored here.
        /// </summary>
        public void ItemUpdated(bool updateAsRecipient)
        {
            if (updateAsRecipient==false)
            {
                var item = OOStockTransferOutItem.Load();
                if (item==null)
                {
                    Finish();
                    return;
                }
                m_currentItem = item;
                ShowDataItemSentToServer();
            }
        }
    }
}
