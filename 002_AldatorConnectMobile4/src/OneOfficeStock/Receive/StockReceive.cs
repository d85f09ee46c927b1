/*
 * Shows a pending incoming stock transfer and, when the user confirms it, adds its quantity to the
 * local stock level and sends a Received message to the server. The item is read once from
 * OOStockTransferInItem storage in OnCreate, and with none stored the screen closes at once. A
 * recipient-side ItemUpdated call also closes it.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Runtime;
using System;
using Aldator.Connect.JobLibrary.OneOfficeStock;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;

namespace Aldator.ConnectMobile4.OneOfficeStock.Receive
{
    [Activity (Label = "Receive Stock")]
	public class StockReceive : BaseActivity, IOOStockTransferUpdated
	{
        private TextView m_textView;
        private Button 	 m_okButton;
        private OOStockTransferInItem m_itemToReceive;

        protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.StockReceive);

			m_textView = FindViewById<TextView>(Resource.Id.StockReceiveTextView);
			m_okButton = FindViewById<Button>   (Resource.Id.StockReceiveOkButton);
            m_okButton.Click += okButton_Click;

            m_itemToReceive = OOStockTransferInItem.Load();
            if (m_itemToReceive == null)
            {
                Finish();
                return;
            }
            m_textView.Text = "Please confirm that you have received " + m_itemToReceive.Qty.ToString() + 
                              " of "                                  + m_itemToReceive.Description + 
                              " from "                                + BuildUserName();
		}

        /// <summary>
        /// Appends the donor ID in brackets only when GetFullName gives something other than the
        /// ID, giving "Full Name (ID)"; when the result equals the ID, it is shown just once.
        /// </summary>
        private string BuildUserName()
        {
            var fullName = ConnectUser.GetFullName(m_itemToReceive.Donor);
            if (fullName != m_itemToReceive.Donor)
            {
                fullName += " (" + m_itemToReceive.Donor + ")";
            }
            return fullName;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            try
            {
                // With no level for the code a new one starts at the received quantity; otherwise
                // the quantity is added, e.g. a level of 4 receiving 2 becomes 6.
                var l = LevelList.GetLevel(m_itemToReceive.Code);
                if (l == null)
                {
                    l = new Level { Code = m_itemToReceive.Code, Qty = m_itemToReceive.Qty };
                }
                else
                {
                    l.Qty += m_itemToReceive.Qty;
                }

                var request = new Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.OOStock.Availability.Received(
                    m_itemToReceive.ID, m_itemToReceive.Donor, m_itemToReceive.Code, m_itemToReceive.Description, m_itemToReceive.Qty);
                request.SendMessageViaFilePort("OOStock Received");
                // The level is saved only once the message is queued, and the pending item is
                // cleared only after both, so a failure earlier leaves the level as it was and the
                // item in place to confirm again.
                l.Save();
                OOStockTransferInItem.Clear();
                // The transfer notification is dismissed and a sync is started only after the item
                // is cleared.
                OOStockHelpers.DismissStockTransferingNotification();
                BaseHttpFuncs.SynchronizeWithServer();
                Toast.MakeText(this, "The item has been marked as received", ToastLength.Short).Show();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6937, "A problem occurred in StockReceive.okButton_Click", ex, AlertLevel.Medium);
                Toast.MakeText(this, "A problem occurred - please contact support", ToastLength.Short).Show();
            }
            // Runs after success or failure, so a failed confirmation still closes the screen,
            // with the item left stored if Clear was not reached.
            Finish();
        }

        /// <summary>
        /// Recipient-side updates close the screen instead of redrawing it; outgoing-side updates
        /// are ignored.
        /// </summary>
        public void ItemUpdated(bool updateAsRecipient)
        {
            if (updateAsRecipient)
            {
                Finish();
            }
        }
    }
}
