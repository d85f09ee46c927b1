/*
 * Lists unused parts that are due to be returned, lets the user tap rows to select them and, once
 * a GRN is typed in, sends the selected parts as one return. LoadData reads the parts from the
 * database, drops those not to be returned and sorts them. RefreshListView wraps that same list in
 * a new adapter, so a selected row position indexes straight into m_parts. After a send the list
 * is reloaded, and if the send queued anything, pressing Back triggers a server synchronisation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Aldator.Common;
using Aldator.Connect.JobLibrary.Stock.StockNotUsed;
using Aldator.ConnectMobile4.Support;
using Aldator.ConnectMobile4.Stock.NotUsed;
using Aldator.Connect.JobLibrary.Stock;
using Aldator.Connect.Common.ServerCommunication;


namespace Aldator.ConnectMobile4.Stock.Returns
{
    [Activity(Label = "Stock To Return")]
    public class StockReturns : BaseListActivity
    {
        /// <summary>
        /// Parts shown in the list, in display order. Row positions from the adapter index into
        /// this list, so it must only be replaced together with the adapter.
        /// </summary>
        PartNotUsedList m_parts;
        StockNotUsedListAdapter m_adapter;
        int m_prevHighlightedPos = -1;
        EditText m_grnEditText;
        /// <summary>
        /// Holds the result of the most recent return request and is read in OnBackPressed to
        /// decide whether to synchronise.
        /// </summary>
        bool m_haveItemsBeenPlacedInQueue;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.StockReturns);
            m_grnEditText = FindViewById<EditText>(Resource.Id.stockReturnsForSupplierTextBox);
            ViewSupport.AddBorderToView(m_grnEditText, this);
            Button returnButton = FindViewById<Button>(Resource.Id.stockReturnReturnButton);
            returnButton.Click += new EventHandler(buttonReturn_Click);
            LoadData();
            RefreshListView();
            ListView.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs>(ListView_ItemClick);
        }

        private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            int pos = e.Position;
            // Tapping a row toggles its position in the adapter's selection set, and the rows are
            // then redrawn to show the change.
            if (m_adapter.HighlightYellowIndices.Contains(pos))
            {
                m_adapter.HighlightYellowIndices.Remove(pos);
            }
            else
            {
                m_adapter.HighlightYellowIndices.Add(pos);
            }
            m_adapter.NotifyDataSetChanged();

            if (e.Position != m_prevHighlightedPos)
            {
                m_grnEditText.Text = "";
            }
            m_prevHighlightedPos = -1;
        }

        private void buttonReturn_Click(object sender, EventArgs e)
        {
            ProcessReturns();
        }

        private void ProcessReturns()
        {
            // The checks run in this order: at least one row selected, a non-empty GRN, then a
            // single supplier. Each failure shows a message and sends nothing.
            if (m_adapter.HighlightYellowIndices.Count == 0)
            {
                MessageBox.Show("You must select some items!", "Please select items", this);
                return;
            }
            string grn = m_grnEditText.Text;
            if (grn == "")
            {
                MessageBox.Show("You must enter a GRN!", "Please enter a GRN", this);
                return;
            }

            // Copies the selected parts out of m_parts by row position into a separate list, which
            // is used for both the supplier check and the request.
            PartNotUsedList parts = new PartNotUsedList();
            foreach (int i in m_adapter.HighlightYellowIndices)
            {
                parts.Add(m_parts[i]);
            }

            if (parts.HasOnlyOneSupplier() == false)
            {
                MessageBox.Show("You can only return parts from one supplier. Please remove the parts that are not from the supplier where you are now", "More than one supplier", this);
                return;
            }

            foreach (PartNotUsed part in parts)
            {
                // Marks each selected part as a return to be sent to the server.
                part.OtherData.SendToServerReturn = true;
                // The GRN goes to the server as each returned line's outcome reference.
                part.OtherData.ReturnedRef = grn;
            }

            m_haveItemsBeenPlacedInQueue = TStockManager.SendStockReturnRequest(parts, grn);
            

            // Re-reads from the database which parts are still to be returned, and replaces the
            // adapter that held the selection.
            LoadData();
            RefreshListView();
        }



        public override void OnBackPressed()
        {
            // The server synchronisation runs only when the last return request reported queued
            // items, and going back then proceeds as normal.
            if (m_haveItemsBeenPlacedInQueue)
            {
                BaseHttpFuncs.SynchronizeWithServer();
            }
            base.OnBackPressed();
        }


        private void LoadData()
        {
            m_parts = new PartNotUsedList();
            m_parts.PopulateFromDB();
            
            m_parts.RemovePartsNotToBeReturned();
            m_parts.SortForUnusedDisplay();
        }

        private void RefreshListView()
        {
            if (m_parts != null)
            {
                m_adapter = new StockNotUsedListAdapter(this, m_parts,true);
                ListAdapter = m_adapter;
            }
        }
    }
}
