/*
 * Runs the One Office Stock hub screen, which shows a panel for each stock action and opens that
 * action's activity when it is tapped. The panels are rebuilt on every resume and whenever a
 * transfer update arrives through IOOStockTransferUpdated. A short Pause runs before AddButtons,
 * which disposes of the old PanelLayout and builds a new one from GetPanels. The options menu
 * opens the levels list, starts a manual sync, or resets the stock data after a confirmation
 * dialog and, on the non-beta path, an admin code screen whose result comes back as request 40.
 * The availability check starts PartLookUp as request 0, then passes the chosen part and quantity
 * on to UsersWithItem.
 */
namespace Aldator.ConnectMobile4.OneOfficeStock
{
    using System;
    using System.Linq;
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;
    using Android.Runtime;
    using Android.Views;
    using Android.Widget;
    using Aldator.Common;
    using Aldator.Common.DataStorage;
    using Aldator.Connect.Common;
    using Aldator.Connect.Common.ServerCommunication;
    using Aldator.Connect.JobLibrary.OneOfficeStock;
    using Aldator.Connect.JobLibrary.Stock.OrderRequest;
    using Aldator.ConnectMobile4.OneOfficeStock.Availability;
    using Aldator.ConnectMobile4.OneOfficeStock.Donate;
    using Aldator.ConnectMobile4.OneOfficeStock.Levels;
    using Aldator.ConnectMobile4.OneOfficeStock.Receive;
    using Aldator.ConnectMobile4.OneOfficeStock.Return;
    using Aldator.ConnectMobile4.OneOfficeStock.Transfer;
    using Aldator.ConnectMobile4.OneOfficeStock.Used;
    using Aldator.ConnectMobile4.Stock.PartsLookUp;
    using Aldator.ConnectMobile4.Support;

    [Activity(Label = "One Office Stock")]
    public class Options : BaseActivity, IOOStockTransferUpdated
    {
        private RelativeLayout m_relativeLayout;
        private RelativeLayout m_iconRelativeLayout;
        /// <summary>
        /// Owned by this activity: AddButtons disposes of it and replaces it, and OnDestroy
        /// disposes of it.
        /// </summary>
        private PanelLayout m_pLayout;
        private StartPanel m_returnPanel;
        private StartPanel m_receiptPanel;

        /// <summary>
        /// Holds the orientation from before a data reset so it can be restored when the background
        /// reset ends.
        /// </summary>
        private ScreenOrientation m_originalOrientation;

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                this.SetContentView(Resource.Layout.OOStockOptions);
                this.m_relativeLayout = this.FindViewById<RelativeLayout>(Resource.Id.mainLayout);
                this.m_iconRelativeLayout = this.FindViewById<RelativeLayout>(Resource.Id.iconLayout);
            }
            catch (Exception error)
            {
                AlertHandler.SendAlert(6872, "A problem occurred in Options.OnCreate", error, (int)AlertHandler.ConnectErrorType.BanParts);
            }
        }

        /// <summary>
        /// Refreshing on every resume keeps the pending return and receipt counts current after the
        /// user comes back from a child screen.
        /// </summary>
        protected override void OnResume()
        {
            try
            {
                base.OnResume();
                this.RefreshPanels();
            }
            catch (Exception error)
            {
                AlertHandler.SendAlert(6873, "A problem occurred in Options.OnResume", error, (int)AlertHandler.ConnectErrorType.BanParts);
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                menu.Add("View Levels");
                menu.Add("Reset Data");
                menu.Add("Synchronise");

                return base.OnCreateOptionsMenu(menu);
            }
            catch (Exception error)
            {
                AlertHandler.SendAlert(6874, "A problem occurred in Options.OnCreateOptionsMenu", error, (int)AlertHandler.ConnectErrorType.BanParts);
                return false;
            }
        }

        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            try
            {
                // Menu items are matched by title text, which must stay the same as the strings
                // added in OnCreateOptionsMenu.
                if (item.TitleFormatted.ToString() == "View Levels")
                {
                    Intent screenIntent = new Intent();
                    screenIntent.SetClass(this, typeof(OOStockLevels));
                    this.StartActivity(screenIntent);
                }
                else if (item.TitleFormatted.ToString() == "Reset Data")
                {
                    this.ResetDataClicked();
                }
                else if (item.TitleFormatted.ToString() == "Synchronise")
                {
                    ViewSupport.UserInitiatedSync();
                }
                return base.OnMenuItemSelected(featureId, item);
            }
            catch (Exception error)
            {
                AlertHandler.SendAlert(6875, "A problem occurred in Options.OnMenuItemSelected", error, (int)AlertHandler.ConnectErrorType.BanParts);
                return false;
            }
        }

        private void ResetDataClicked()
        {
            AndroidDialogBox.ShowDialogBox(this, "Reset Stock Data", "Are you sure you want to reset the stock data?", "Yes", "No", this.UserChoseToResetData);
        }

        /// <summary>
        /// On a beta build the reset runs straight away. Otherwise AdminCode is started with a
        /// prompt, and the reset only goes ahead when OnActivityResult gets request code 40 with an
        /// Ok result.
        /// </summary>
        private void UserChoseToResetData(object sender, DialogClickEventArgs e)
        {
            if (TSetupBase.GeneralInfo.IsBetaVersion)
            {
                Toast.MakeText(this, "Non beta versions require the admin code", ToastLength.Short).Show();
                this.ResetDataConfirmed();
                return;
            }
            Intent screenIntent = new Intent();

            Bundle b = new Bundle();
            b.PutString("prompt", "Reset Stock Data");
            screenIntent.PutExtras(b);
            screenIntent.SetClass(this, typeof(AdminCode));

            this.StartActivityForResult(screenIntent, 40);
        }

        /// <summary>
        /// Pins the orientation to the value from ViewSupport.GetOrientation while the reset runs
        /// on its own thread. On Android, rotating the screen would otherwise recreate the activity
        /// partway through.
        /// </summary>
        private void ResetDataConfirmed()
        {
            this.m_originalOrientation = this.RequestedOrientation;
            this.RequestedOrientation = ViewSupport.GetOrientation(this);

            new System.Threading.Thread(this.ResetDataConfirmedThreaded).Start();
        }

        /// <summary>
        /// Runs the reset in this order: progress display, clearing HasDataBeenSetUp,
        /// SetUpData(false), then a server sync. The finally block always closes the progress
        /// display and restores the saved orientation, even when a step throws.
        /// </summary>
        private void ResetDataConfirmedThreaded()
        {
            try
            {
                System.Threading.Thread.Sleep(500);
                Processing.Setup(3);
                Processing.Update("Resetting the stock data");
                OOStockHelpers.HasDataBeenSetUp = false;
                OOStockHelpers.SetUpData(false);
                BaseHttpFuncs.SynchronizeWithServer();
            }
            catch (Exception error)
            {
                AlertHandler.SendAlert(6878, "A problem occurred resetting the OOStock data", error, (int)AlertHandler.ConnectErrorType.BanParts);
            }
            finally
            {
                Processing.Complete();
                this.RequestedOrientation = this.m_originalOrientation;
            }
        }

        /// <summary>
        /// Hands AddButtons to a Pause object with a value of 100 rather than building the panels
        /// directly inside OnResume.
        /// </summary>
        private void RefreshPanels()
        {
            Pause p = new Pause(100, AddButtons, this);
            p.PauseOnAnotherThread();
        }

        private void AddButtons()
        {
            try
            {
                // The previous layout is disposed of, and the garbage collector is made to collect
                // and finalise it, before a replacement is built. This means only one PanelLayout
                // is alive after each refresh.
                if (this.m_pLayout != null)
                {
                    this.m_pLayout.Dispose();
                    this.m_pLayout = null;
                    System.GC.Collect();
                    System.GC.WaitForPendingFinalizers();
                }

                this.m_pLayout = new PanelLayout(this, this.m_relativeLayout, this.m_iconRelativeLayout, 25, true, null, "stock");
                
                this.m_pLayout.Panels = this.GetPanels();
                
                // Go is called last, once the panel list has been assigned.
                this.m_pLayout.Go();
            }
            catch (Exception error)
            {
                AlertHandler.SendAlert(6953, "A problem occurred in OneOfficeStock.Options.AddButtons", error, (int)AlertHandler.ConnectErrorType.BanParts);
            }
        }

        /// <summary>
        /// Disposes of the panel layout in the same way AddButtons does. Any failure here is only
        /// written to the log; no alert is sent.
        /// </summary>
        protected override void OnDestroy()
        {
            try
            {
                base.OnDestroy();
                if (this.m_pLayout != null)
                {
                    this.m_pLayout.Dispose();
                    this.m_pLayout = null;
                    System.GC.Collect();
                    System.GC.WaitForPendingFinalizers();
                }
            }
            catch (Exception error)
            {
                Log.WriteLog("An error occurred in OnDestroy in the StockOptions.", ELogType.Error);
                Log.WriteErrorLog(error);
            }
        }

        /// <summary>
        /// Builds the panels in this order: Write Off (unless it is disabled), Return, Confirm
        /// Receipt, Check Availability, then the transfer panels.
        /// </summary>
        private System.Collections.Generic.List<StartPanel> GetPanels()
        {
            System.Collections.Generic.List<StartPanel> panels = new System.Collections.Generic.List<StartPanel>();

            if (!OOStockHelpers.DisableWriteOff())
            {
                panels.Add(new StartPanel("Write Off", Resource.Drawable.crap50, this.writeOff_Click, "writeoff"));
            }
            
            // The number in brackets counts distinct OORef values, not items. For example, three
            // items awaiting return with references A, A and B give the title "Return (2)".
            this.m_returnPanel = new StartPanel("Return (" + PendingChangeList.GetItemsAwaitingReturn().Select(i => i.ServerReturnExtraInfo.OORef).Distinct().Count().ToString() + ")", Resource.Drawable.photo41, this.return_Click, "return");
            panels.Add(this.m_returnPanel);
            
            this.m_receiptPanel = new StartPanel("Confirm Receipt (" + PendingChangeList.GetItemsAwaitingPickUp().Select(i => i.ServerReturnExtraInfo.OORef).Distinct().Count().ToString() + ")", Resource.Drawable.photo39, this.receipt_Click, "stockreceipt");
            panels.Add(this.m_receiptPanel);

            panels.Add(new StartPanel("Check Availability", Resource.Drawable.photo36, this.availability_Click, "availability"));

            // Servers that support it get the separate Transfer Out and Transfer In panels; older
            // servers get a single Transfer panel.
            if (this.IsNewStockTransferSupported())
            {
                string transferOutTitle;
                // The Transfer Out title shows "(In Progress)" whenever a saved transfer-out item
                // can be loaded.
                if (OOStockTransferOutItem.Load() == null)
                {
                    transferOutTitle = "Transfer Out";
                }
                else
                {
                    transferOutTitle = "Transfer Out (In Progress)";
                }

                panels.Add(new StartPanel(transferOutTitle, Resource.Drawable.photo48, this.donate_Click, "transferout"));

                if (OOStockTransferInItem.Load() != null)
                {
                    // Transfer In appears only while a saved transfer-in item exists. It is
                    // inserted at index 0, so it comes before every other panel.
                    panels.Insert(0, new StartPanel("Transfer In", Resource.Drawable.photo40, this.transferIn_Click, "transferin"));
                }
            }
            else
            {
                panels.Add(new StartPanel("Transfer", Resource.Drawable.photo48, this.transfer_Click, "transfer"));
            }
            return panels;
        }

        private bool IsNewStockTransferSupported()
        {
            if (TSetupBase.IsFirstServerVersionLessThanSecond(TSetupBase.ConnectFileServerVersion, new Version(1, 1, 5, 34), true))
            {
                return false;
            }

            return true;
        }

        private void writeOff_Click(object sender, EventArgs e)
        {
            Intent screenIntent = new Intent();

            Bundle b = new Bundle();
            // Passes a jobid of -1 to StockUsed instead of a real job id.
            b.PutInt("jobid", -1);
            screenIntent.PutExtras(b);
            screenIntent.SetClass(this, typeof(StockUsed));
            this.StartActivity(screenIntent);
        }

        private void return_Click(object sender, EventArgs e)
        {
            Intent screenIntent = new Intent();

            Bundle b = new Bundle();
            // Return and Confirm Receipt open the same StockConfirmation screen; the only
            // difference is this pickupmode flag, false here and true in receipt_Click.
            b.PutBoolean("pickupmode", false);
            screenIntent.PutExtras(b);
            screenIntent.SetClass(this, typeof(StockConfirmation));
            this.StartActivity(screenIntent);
        }

        private void transferIn_Click(object sender, EventArgs e)
        {
            Intent screenIntent = new Intent();

            screenIntent.SetClass(this, typeof(StockReceive));
            this.StartActivity(screenIntent);
        }

        private void donate_Click(object sender, EventArgs e)
        {
            Intent screenIntent = new Intent();

            screenIntent.SetClass(this, typeof(StockDonate));
            this.StartActivity(screenIntent);
        }

        private void transfer_Click(object sender, EventArgs e)
        {
            Intent screenIntent = new Intent();

            screenIntent.SetClass(this, typeof(StockTransfer));
            this.StartActivity(screenIntent);
        }

        private void availability_Click(object sender, EventArgs e)
        {
            Intent screenIntent = new Intent();

            Bundle b = new Bundle();
            b.PutBoolean("isSpecialOrder", false);
            b.PutBoolean("checkValidDates", false);
            b.PutString("guid", string.Empty);
            screenIntent.PutExtras(b);
            screenIntent.SetClass(this, typeof(PartLookUp));
            // Request code 0 sends the looked-up part back to PartLookedUp through
            // OnActivityResult. The toast is shown right away, as the lookup screen opens.
            this.StartActivityForResult(screenIntent, 0);
            Toast.MakeText(this, "Choose the stock and quantity you require", ToastLength.Long).Show();
        }

        private void receipt_Click(object sender, EventArgs e)
        {
            Intent screenIntent = new Intent();

            Bundle b = new Bundle();
            b.PutBoolean("pickupmode", true);
            screenIntent.PutExtras(b);
            screenIntent.SetClass(this, typeof(StockConfirmation));
            this.StartActivity(screenIntent);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
                // Results other than Ok are ignored, and so is any request code other than 0 or
                // 40.
                if (resultCode == Result.Ok)
                {
                    if (requestCode == 0)
                    {
                        this.PartLookedUp(data);
                    }
                    else if (requestCode == 40)
                    {
                        this.ResetDataConfirmed();
                    }
                }
            }
            catch (Exception error)
            {
                AlertHandler.SendAlert(6876, "A problem occurred in Options.OnActivityResult", error, (int)AlertHandler.ConnectErrorType.BanParts);
            }
        }

        /// <summary>
        /// The guid is a key into ObjectStorer. The stored request is removed as soon as it is
        /// read, so each result can be used only once. A missing request is reported to the user
        /// and logged, and nothing else happens.
        /// </summary>
        private void PartLookedUp(Intent data)
        {
            string guid = data.GetStringExtra("guid");
            StockOrderRequest sor = ObjectStorer.GetData<StockOrderRequest>(guid);
            ObjectStorer.RemoveData(guid);
            if (sor == null)
            {
                Toast.MakeText(this, "There was a problem with the data. Please try again", ToastLength.Long).Show();
                Log.WriteLog("There was a problem with the [" + this.ComponentName + "] data in the method [" + System.Reflection.MethodBase.GetCurrentMethod().Name + "]", ELogType.DataError);
                return;
            }

            string partCode = sor.Code;
            // The quantity is cast to float because the bundle carries it with PutFloat.
            float qty = (float)sor.Quantity;
            string desc = sor.Description;
            Intent intent = new Intent();

            Bundle b = new Bundle();
            b.PutString("code", partCode);
            b.PutFloat("qty", qty);
            b.PutString("description", desc);
            intent.PutExtras(b);
            intent.SetClass(this, typeof(UsersWithItem));
            this.StartActivity(intent);
        }

        /// <summary>
        /// The updateAsRecipient argument is not used. While the screen is paused no refresh is
        /// done here, because OnResume rebuilds the panels anyway.
        /// </summary>
        public void ItemUpdated(bool updateAsRecipient)
        {
            if (!this.IsPaused)
            {
                this.RefreshPanels();
            }
        }
    }
}
