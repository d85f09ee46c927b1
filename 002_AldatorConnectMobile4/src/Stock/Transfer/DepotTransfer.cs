/*
 * Activity that sends one stock item to a depot chosen from a spinner. On creation it reads the
 * StockOrderRequest stored under the intent's "guid" extra and looks for a not-used part with the
 * same code and an equal quantity still to assign. If such a part is found, the special-order
 * checkbox stays visible, and ticking it sends the drop-off against that part and then deletes the
 * part locally. The OK button requires a real depot choice and asks for confirmation. It then
 * sends a DepotDropOff message, refreshes the stock-not-used depot data and closes the form.
 */
using System.Linq;
using System.Text;
using System.Collections.Generic;

using Android.App;
using Android.OS;
using Android.Widget;
using Android.Content;
using Aldator.Common;
using Aldator.ConnectMobile4.Support;

using Aldator.Connect.JobLibrary.Stock.Products;
using Aldator.Connect.JobLibrary.Stock.StockNotUsed;
using Aldator.Connect.JobLibrary.Stock.OrderRequest;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Stock.Transfer;



namespace Aldator.ConnectMobile4.Stock.Transfer
{
    [Activity(Label = "Depot Transfer")]
    public class DepotTransfer : BaseActivity
    {
        StockOrderRequest m_product;
        /// <summary>
        /// Stays null when no matching part is found; the special-order checkbox is hidden in that
        /// case.
        /// </summary>
        PartNotUsed m_match;

        Button m_okButton;
        CheckBox m_specialOrderCheckBox;
        TextView m_detailsTV;
        TextView m_itemDetailsTV;
        Spinner m_depotSpinner;

        List<StockLocation> m_depots;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.DepotTransferForm);

            m_okButton = FindViewById<Button>(Resource.Id.OkButton);
            m_specialOrderCheckBox = FindViewById<CheckBox>(Resource.Id.SpecialOrderCheckBox);
            m_specialOrderCheckBox.AddBorderToView(this);
            m_detailsTV = FindViewById<TextView>(Resource.Id.DetailsTV);
            m_itemDetailsTV = FindViewById<TextView>(Resource.Id.ItemDetailsTV);
            m_depotSpinner = FindViewById<Spinner>(Resource.Id.DepotSpinner);
            m_depotSpinner.AddBorderToView(this);

            PopulateDepots();

            string guid = Intent.GetStringExtra("guid");
            m_product = ObjectStorer.GetData<StockOrderRequest>(guid);
            // The stored object is removed once read, so the same guid cannot be used to fetch it
            // a second time.
            ObjectStorer.RemoveData(guid);

            // Runs after m_product is loaded because it compares that product's code and quantity,
            // and it fills both text views.
            CheckTransferItemAgainstSpecialOrders();

            m_okButton.Click += new System.EventHandler(m_okButton_Click);
        }

        void m_okButton_Click(object sender, System.EventArgs e)
        {
            string depotDescription = m_depotSpinner.SelectedItem.ToString();

            // The placeholder exists only when there is more than one depot; with a single depot
            // that depot is already selected.
            if (depotDescription == "<Please Select>")
            {
                Toast.MakeText(this, "You must choose the depot you are transferring the item to", ToastLength.Long).Show();
                return;
            }

            AndroidDialogBox.ShowDialogBox(this, "Transfer to Depot?", "Are you sure you want to transfer this item to the depot " + depotDescription,
                "Yes", "No", UserChoseToTransferItem);
        }

        void UserChoseToTransferItem(object sender, DialogClickEventArgs e)
        {
            //submit to server
            string depotDescription = m_depotSpinner.SelectedItem.ToString();
            // The depot is looked up again by its description. If several depots share it, the
            // first one is used; if none matches, nothing is sent and the form stays open.
            List<StockLocation> depots = m_depots.Where(d => d.Description == depotDescription).ToList();
            if (depots.Count > 0)
            {
                string id = depots[0].ID;
                DepotDropOff request;

                // The special-order form of the request is used only when a matching part exists
                // and the user ticked the checkbox, which is otherwise invisible.
                if (m_match != null && m_specialOrderCheckBox.Checked)
                {
                    request = new DepotDropOff(m_product, m_match, id);
                }
                else
                {
                    request = new DepotDropOff(m_product, id);
                }
                request.SendMessage("Stock Returns", false);

                //return if against special order
                if (m_match != null && m_specialOrderCheckBox.Checked)
                {
                    // The matched part is deleted from the local database only after the message
                    // has been handed to SendMessage.
                    m_match.DeleteFromDatabase();
                }

                //inform user
                Toast.MakeText(this, "The server has been informed of the transfer", ToastLength.Long).Show();

                //Update Stock Not Used
                Aldator.ConnectMobile4.Stock.CParts.PartsActivity.RefreshStockNotUsedDepotData();

                Finish();
            }
        }

        private void PopulateDepots()
        {
            m_depots = Aldator.Connect.JobLibrary.Stock.Products.TStockProductsManager.GetAllDepotLocations();

            List<string> depotDescriptions = new List<string>();
            // For example, two depots A and B give "<Please Select>", A, B, while a single depot A
            // gives just A.
            if (m_depots.Count > 1)
            {
                depotDescriptions.Add("<Please Select>");
            }
            depotDescriptions.AddRange(m_depots.Select(d => d.Description));

            Aldator.Connect.JobLibrary.TemplateProcessing.ConnectArrayAdapter adapter = new Aldator.Connect.JobLibrary.TemplateProcessing.ConnectArrayAdapter(this, m_depotSpinner, depotDescriptions);
            adapter.TextGravity = Android.Views.GravityFlags.CenterHorizontal;

            m_depotSpinner.Adapter = adapter;
        }

        private void CheckTransferItemAgainstSpecialOrders() 
        {
            PartNotUsedList partsNotUsed = new PartNotUsedList();
            partsNotUsed.PopulateFromDB();

            // Parts whose order number is "transfer" are skipped. The first part whose quantity
            // still to assign equals the request quantity wins, so a request for 2 matches a part
            // with 2 left but not one with 3.
            List<PartNotUsed> partsWithSameCode = partsNotUsed.Where(p => p.ItemData.Code == m_product.Code && p.IdentityData.OrderNo != "transfer").ToList();
            PartNotUsed match = null;
            if (partsWithSameCode.Count > 0)
            {
                foreach (PartNotUsed p in partsWithSameCode)
                {
                    if (p.QuantityData.GetQuantityStillToAssign() == m_product.Quantity)
                    {
                        match = p;
                        break;
                    }
                }
            }
            if (match != null)
            {
                m_match = match;
                m_detailsTV.Text = "An item you have recently ordered matches the item you want to transfer. Check below if the item is one you recently ordered?";
            }
            else
            {
                // Invisible rather than gone, so the layout keeps the checkbox's space.
                m_specialOrderCheckBox.Visibility = Android.Views.ViewStates.Invisible;
            }

            SetItemDetails();
        }

        private void SetItemDetails()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Please confirm you want to transfer ");
            // The "0.0" format always shows one decimal place; a quantity of 2 reads "2.0".
            sb.Append(m_product.Quantity.ToString("0.0"));
            sb.Append(" of ");
            sb.Append(m_product.Description);
            sb.Append(" to a depot.");

            m_itemDetailsTV.Text = sb.ToString();
        }
    }
}
