/*
 * Builds the stock menu as a panel of icon buttons that each open a stock screen, and adds an
 * options menu item that resets stock data. The panels are laid out 100 ms after creation through
 * Pause. GetPanels chooses which panels appear based on the stock location, transfer support, and
 * whether transferred stock is waiting to be picked up. Two screens report back through
 * OnActivityResult. Request code 0 is the admin code prompt, which on OK starts the reset on a new
 * thread. Request code 1 is the part lookup, whose returned guid opens the depot transfer screen.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Aldator.ConnectMobile4.Support;
using Aldator.Connect.JobLibrary.Stock.Products;
using Aldator.ConnectMobile4.Stock.Transfer;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.Stock.OrderRequest;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.Common.UserMessages;
using Aldator.Connect.JobLibrary.Stock.Transfer;
using Aldator.ConnectMobile4.Stock.NotUsed;


namespace Aldator.ConnectMobile4.Stock
{
    [Activity(Label = "Stock")]
    public class StockOptions : BaseActivity
    {
        RelativeLayout m_relativeLayout;
        RelativeLayout m_iconRelativeLayout;
        /// <summary>
        /// The panel layout currently shown. It is disposed and rebuilt whenever AddButtons runs,
        /// and disposed in OnDestroy.
        /// </summary>
        PanelLayout m_pLayout;
        IMenuItem m_stockResetMenuItem;
        
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.StockMain);
            m_relativeLayout = FindViewById<RelativeLayout>(Resource.Id.stockMainRelativeLayout);
            m_iconRelativeLayout = FindViewById<RelativeLayout>(Resource.Id.stockMainIconRelativeLayout);
            new Pause(100, AddButtons, this).PauseOnAnotherThread(); // This is so we can get the panel offset
        }

        private void AddButtons()
        {
            // Disposes any earlier layout and forces a collection that waits for finalizers,
            // before a new layout is built on the same two relative layouts.
            if (m_pLayout != null)
            {
                m_pLayout.Dispose();
                m_pLayout = null;
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
            }
            m_pLayout = new PanelLayout(this, m_relativeLayout, m_iconRelativeLayout, 25, true, null,"stock");
            m_pLayout.Panels = GetPanels();
            m_pLayout.Go();
        }



        protected override void OnDestroy()
        {
            // Errors during teardown, including any from the base call, are logged at HIGH level
            // and not rethrown.
            try
            {
                base.OnDestroy();
                if (m_pLayout != null)
                {
                    m_pLayout.Dispose();
                    m_pLayout = null;
                    System.GC.Collect();
                    System.GC.WaitForPendingFinalizers();
                }
            }
            catch (Exception exc)
            {
                Common.Log.WriteLog("An error occurred in OnDestroy in the StockOptions.", ELogType.HIGH);
                Common.Log.WriteErrorLog(exc);
            }
        }

        private List<StartPanel> GetPanels()
        {
            List<StartPanel> startPanels = new List<StartPanel>();
            // Without a populated stock location the Order panel is left out and a long toast
            // explains why. The other panels are still added.
            if (TStockProductsManager.IsCurrentUsersStockLocationPopulated() == false)
            {
                Toast.MakeText(this, "You can not order any stock as your stock location is not populated. Please contact support", ToastLength.Long).Show();
            }
            else
            {
                startPanels.Add(new StartPanel("Order", Resource.Drawable.StockOrderIcon, new EventHandler(order_Click), "order"));
            }

            startPanels.Add(new StartPanel("Pick Up", Resource.Drawable.StockPickUpIcon, new EventHandler(pickUp_Click), "pickup"));
            startPanels.Add(new StartPanel("Unused", Resource.Drawable.StockNotUsedIcon, new EventHandler(unused_Click), "unused"));
            startPanels.Add(new StartPanel("Return", Resource.Drawable.StockReturnedIcon, new EventHandler(return_Click), "return"));
            // Transfer and Depot Pick Up are optional and are added only when their checks return
            // true. Pick Up, Unused, Return and Stock Take are always shown.
            if (StockTransferMethods.IsStockTransferSupported() == true)
            {
                startPanels.Add(new StartPanel("Transfer", Resource.Drawable.StockIcon, new EventHandler(transfer_Click), "transfer"));
            }
            if (StockTransferMethods.IsThereTransferredStockToPickUp() == true)
            {
                startPanels.Add(new StartPanel("Depot Pick Up", Resource.Drawable.CollectionIcon, new EventHandler(transferPickUp_Click), "dpickup"));
            }

            startPanels.Add(new StartPanel("Stock Take", Resource.Drawable.StockTakeIcon, new EventHandler(stockTake_Click), "stocktake"));
            
            return startPanels;
        }

        private void order_Click(object sender, EventArgs e)
        {
            // Opens the parts screen with job id 0 and an empty job number and guid, rather than
            // values taken from a job.
            Intent intent = new Intent();
            Bundle bundle = new Bundle();
            bundle.PutInt("jobid", 0);
            bundle.PutString("jobno", "");
            bundle.PutString("guid", "");
            intent.PutExtras(bundle);
            intent.SetClass(this, typeof(CParts.PartsActivity));
            StartActivity(intent);
        }

        private void transfer_Click(object sender, EventArgs e)
        {
            
            ProcessTransfer();

        }

        private void ProcessTransfer()
        {
            // Refreshes the depot data for unused stock before the part lookup opens, then waits
            // for the lookup's result under request code 1.
            CParts.PartsActivity.RefreshStockNotUsedDepotData();
            Intent intent = new Intent();
            Bundle bundle = new Bundle();
            bundle.PutBoolean("isSpecialOrder", false);
            bundle.PutBoolean("checkValidDates", false);
            bundle.PutString("guid", "");
            intent.PutExtras(bundle);
            intent.SetClass(this, typeof(PartsLookUp.PartLookUp));
            this.StartActivityForResult(intent, 1);
        }

        private void StockTransferLookUpReturned(Intent data)
        {
            #region premptiveChecking
            // The lookup hands back a guid that keys a StockOrderRequest in ObjectStorer. When
            // nothing is stored under it, the key is removed, the user is told to try again and
            // the depot transfer screen is not opened.
            string guid = data.GetStringExtra("guid");
            if (ObjectStorer.GetData<StockOrderRequest>(guid) == null)
            {
                ObjectStorer.RemoveData(guid);
                Toast.MakeText(this, "There was a problem with the data. Please try again", ToastLength.Long).Show();
                Common.Log.WriteLog("There was a problem with the [" + this.ComponentName + "] data in the method [" + System.Reflection.MethodInfo.GetCurrentMethod().Name + "]", ELogType.LOW);
                return;
            }
            #endregion

            Intent intent = new Intent();
            Bundle bundle = new Bundle();
            // Passes the same guid on to the depot transfer screen.
            bundle.PutString("guid", guid);
            intent.PutExtras(bundle);
            intent.SetClass(this, typeof(DepotTransfer));
            this.StartActivity(intent);
        }

        private void transferPickUp_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent();
            intent.SetClass(this, typeof(StockTransfer));
            // The mode is passed as the enum member's name, PickUp.
            string mode = StockTransferFormMode.PickUp.ToString();
            Bundle bundle = new Bundle();
            bundle.PutString("mode", mode);
            intent.PutExtras(bundle);
            StartActivity(intent);
        }

        private void stockTake_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent();
            intent.SetClass(this, typeof(StockTake.StockTakeMenu));
            StartActivity(intent);
        }

        private void pickUp_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent();
            intent.SetClass(this, typeof(Collection.StockAvailableToCollect));
            StartActivity(intent);
        }

        private void unused_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent();
            intent.SetClass(this, typeof(StockNotUsed));
            StartActivity(intent);
        }

        private void return_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent();
            intent.SetClass(this, typeof(Returns.StockReturns));
            StartActivity(intent);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // The item is later recognised by its title text, so this string must stay identical
            // to the comparison in OnMenuItemSelected.
            m_stockResetMenuItem = menu.Add("Reset Stock Data");
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            if (item.TitleFormatted.ToString() == "Reset Stock Data")
            {
                ResetStockClicked();
            }
            return base.OnMenuItemSelected(featureId, item);
        }

        private void ResetStockClicked()
        {
            Intent intent = new Intent();
            Bundle bundle = new Bundle();
            // Asks the admin code screen to prompt for the reset. The reset itself starts only
            // when that screen returns OK under request code 0.
            bundle.PutString("prompt", "Reset Stock?");
            intent.PutExtras(bundle);
            intent.SetClass(this, typeof(AdminCode));
            StartActivityForResult(intent, 0);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Cancelled results from either screen are ignored.
            if (resultCode == Result.Ok)
            {
                switch (requestCode)
                {
                    case 0:
                        // The reset runs on a new thread, and ResetStockRun posts its toast back
                        // through the activity thread.
                        new System.Threading.Thread(ResetStockRun).Start();
                        break;
                    case 1:
                        StockTransferLookUpReturned(data);
                        break;
                }
            }
        }

        private void ResetStockRun()
        {
            try
            {
                // Progress is shown through Processing while the reset runs, and Complete in the
                // finally block closes it even when the reset throws.
                Processing.Setup(3);
                Processing.Update("Resetting stock");
                ResetStockFeedback feedback = PartInProgressList.ResetStockData();
                // The feedback toast goes to whichever context is current when the reset ends, and
                // only if that context is an Activity; otherwise no message is shown.
                Context context = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext;
                if (context is Activity)
                {
                    ActivitySupport.RunOnActivityThread((Activity)context,
                        new Action(() => { Toast.MakeText(this, feedback.Feedback, ToastLength.Long).Show(); }));
                }
            }
            catch (Exception exc)
            {
                Common.Log.WriteLog("An error occurred in ResetStockRun in the StockOptions.", ELogType.HIGH);
                Common.Log.WriteErrorLog(exc);
            }
            finally
            {
                Processing.Complete();
            }
        }
    }
}
