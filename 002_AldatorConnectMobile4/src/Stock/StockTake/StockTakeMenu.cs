/*
 * Builds the stock take menu of three panels (Get, Choose Location, Process) and enables one of
 * them according to the stage reported by StockTakeManager.GetStageInProcess. Get polls the server
 * for locations on a background thread. Its result refreshes the panels and opens
 * StockTakeLocationActivity with request code 0. The location that comes back through
 * OnActivityResult is sent to the server on another thread, and that callback refreshes the panels
 * again. Panel state is re-evaluated on each resume once the panels exist, and callbacks from
 * background threads move their view work onto the UI thread through
 * ActivitySupport.RunOnActivityThread.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.Stock.StockTake;
using Aldator.ConnectMobile4.Support;

namespace Aldator.ConnectMobile4.Stock.StockTake
{
    [Activity(Label = "Stock Take")]
    public class StockTakeMenu : BaseActivity
    {
        private RelativeLayout m_relativeLayout;
        private RelativeLayout m_iconRelativeLayout;
        /// <summary>
        /// The three panels are kept as fields so the EnableAppropriatePanels helpers can toggle
        /// them after GetPanels has created them.
        /// </summary>
        private StartPanel m_getPanel;
        private StartPanel m_chooseLocationPanel;
        private StartPanel m_processPanel;
        /// <summary>
        /// Set only at the end of AddButtons; until then OnResume skips enabling, because the
        /// panels do not yet exist.
        /// </summary>
        private bool m_panelsAdded;
        /// <summary>
        /// Owns the panel images; disposed before being rebuilt and again in OnDestroy.
        /// </summary>
        private PanelLayout m_pLayout;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.stocktakemenu);

            m_relativeLayout = FindViewById<RelativeLayout>(Resource.Id.pnlButtonsAndTextRelativeLayout);
            m_iconRelativeLayout = FindViewById<RelativeLayout>(Resource.Id.pnlButtonsIconRelativeLayout);

            // Panel construction is handed to Pause with this activity rather than done inline
            // here.
            new Pause(100, AddButtons, this).PauseOnAnotherThread();
        }

        private void AddButtons()
        {
            //We need to destroy the proviously allocated bitmaps
            if (m_pLayout != null)
            {
                m_pLayout.Dispose();
                m_pLayout = null;

                // After disposal a collection is forced and the finalizers are awaited, so the
                // released objects are reclaimed before a new layout allocates more.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
            }

            m_pLayout = new PanelLayout(this,
                m_relativeLayout,
                m_iconRelativeLayout,
                25,
                true,
                null,
                "stocktake");

            // Panels must be assigned before Go, which lays them out.
            m_pLayout.Panels = GetPanels();

            m_pLayout.Go();

            // Runs only after Go, because the enable helpers use each panel's ImageButton and
            // TextView.
            EnableAppropriatePanels();
            m_panelsAdded = true;
        }

        protected override void OnDestroy()
        {
            try
            {
                // The base call comes first inside the try, so an exception from it skips the
                // disposal below; any error is logged and not rethrown.
                base.OnDestroy();

                if (m_pLayout != null)
                {
                    m_pLayout.Dispose();
                    m_pLayout = null;

                    System.GC.Collect();
                    System.GC.WaitForPendingFinalizers();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("An error occurred in OnDestroy in the StockTakeMenu.", Aldator.Common.ELogType.Error);
                Log.WriteErrorLog(ex);
            }
        }

        /// <summary>
        /// Returns the panels in display order, each with an enabled and a disabled image and a
        /// click handler.
        /// </summary>
        private List<StartPanel> GetPanels()
        {
            List<StartPanel> ret = new List<StartPanel>();

            m_getPanel = new StartPanel("Get",
                Resource.Drawable.btnget,
                new EventHandler(get_Click),
                "stocktakeget");

            m_getPanel.DisabledImageResource = Resource.Drawable.btngetdisabled;

            ret.Add(m_getPanel);

            m_chooseLocationPanel = new StartPanel("Choose Location",
                Resource.Drawable.btnchooselocation,
                new EventHandler(chooseLocation_Click),
                "stocktakechooselocation");

            m_chooseLocationPanel.DisabledImageResource = Resource.Drawable.btnchooselocationdisabled;

            ret.Add(m_chooseLocationPanel);

            m_processPanel = new StartPanel("Process",
                Resource.Drawable.btnprocess,
                new EventHandler(process_Click),
                "stocktakeprocess");

            m_processPanel.DisabledImageResource = Resource.Drawable.btnprocessgrey;

            ret.Add(m_processPanel);

            return ret;
        }



        protected override void OnResume()
        {
            base.OnResume();

            // OnResume can run before AddButtons has finished, so the flag prevents enabling
            // panels that are not built yet.
            if (m_panelsAdded)
            {
                EnableAppropriatePanels();
            }
        }

        private void EnableAppropriatePanels()
        {
            try
            {
                // Returns quietly if any panel is still missing rather than throwing.
                if (m_getPanel == null || m_chooseLocationPanel == null || m_processPanel == null)
                {
                    return;
                }

                // Stages not listed here leave the panels exactly as they were.
                switch (StockTakeManager.GetStageInProcess())
                {
                    case StockTakeProcessSteps.NoDataOnDevice:
                        EnableAppropriatePanelsNoData();
                        break;
                    case StockTakeProcessSteps.ChooseLocationStage:
                        EnableAppropriatePanelsLocations();
                        break;
                    case StockTakeProcessSteps.ProcessLocationStage:
                        EnableAppropriatePanelsItems();
                        break;
                }
            }
            catch (Exception ex)
            {
                // On failure the menu raises alert 6149, tells the user and then closes itself
                // with Finish.
                AlertHandler.SendAlert(6149,
                    "A problem occurred enabling the stock take menu buttons.",
                    ex,
                    EAlertServerity.Error);

                Toast.MakeText(this, "A problem occurred setting up the buttons. Please contact support.", ToastLength.Long).Show();
                Finish();
            }
        }

        /// <summary>
        /// Each of the three helpers enables exactly one panel and disables the other two, setting
        /// both the button and label flags and the panel image.
        /// </summary>
        private void EnableAppropriatePanelsNoData()
        {
            //need to be able to press on get button
            m_getPanel.ImageButton.Enabled = true;
            m_getPanel.TextView.Enabled = true;
            PanelLayout.SetEnabled(m_getPanel, this);

            //need to disable location button
            m_chooseLocationPanel.ImageButton.Enabled = false;
            m_chooseLocationPanel.TextView.Enabled = false;
            PanelLayout.SetDisabled(m_chooseLocationPanel, this);
            
            //need to disable the process button
            m_processPanel.ImageButton.Enabled = false;
            m_processPanel.TextView.Enabled = false;
            PanelLayout.SetDisabled(m_processPanel, this);
            
        }

        private void EnableAppropriatePanelsLocations()
        {
            //need to disable the get button
            m_getPanel.ImageButton.Enabled = false;
            m_getPanel.TextView.Enabled = false;
            PanelLayout.SetDisabled(m_getPanel, this);

            //need to be able to press on location button
            m_chooseLocationPanel.ImageButton.Enabled = true;
            m_chooseLocationPanel.TextView.Enabled = true;
            PanelLayout.SetEnabled(m_chooseLocationPanel, this);

            //need to disable the process button
            m_processPanel.ImageButton.Enabled = false;
            m_processPanel.TextView.Enabled = false;
            PanelLayout.SetDisabled(m_processPanel, this);
        }

        private void EnableAppropriatePanelsItems()
        {
            //need to disable the get button
            m_getPanel.ImageButton.Enabled = false;
            m_getPanel.TextView.Enabled = false;
            PanelLayout.SetDisabled(m_getPanel, this);

            //need to disable location button
            m_chooseLocationPanel.ImageButton.Enabled = false;
            m_chooseLocationPanel.TextView.Enabled = false;
            PanelLayout.SetDisabled(m_chooseLocationPanel, this);

            //need to be able to press on process button
            m_processPanel.ImageButton.Enabled = true;
            m_processPanel.TextView.Enabled = true;
            PanelLayout.SetEnabled(m_processPanel, this);
        }

        /// <summary>
        /// Starts a new thread, so the poll does not block the UI thread.
        /// </summary>
        private void get_Click(object sender, EventArgs e)
        {
            new System.Threading.Thread(GetLocationsFromServer).Start();
        }

        private void GetLocationsFromServer()
        {
            StockTakeManager.PollServerForLocations(ProcessPollServerResult);
        }

        /// <summary>
        /// Called from the polling thread, so all view work is moved onto the activity thread.
        /// </summary>
        private void ProcessPollServerResult(bool locationsReturned, string userMessage)
        {
            ActivitySupport.RunOnActivityThread(this,
                delegate()
                        {
                            try
                            {
                                // A toast is shown only when no locations came back and the
                                // message is non-empty; a false result with a null or empty
                                // message still refreshes the panels and opens the chooser.
                                if(locationsReturned==false && userMessage != null && userMessage != "")
                                {
                                    Toast.MakeText(this,userMessage, ToastLength.Long).Show();
                                }
                                else
                                {
                                    //change enable of buttons
                                    EnableAppropriatePanels();

                                    //display locations activity
                                    ShowChooseLocationActivity();
                                }
                            }
                            catch (Exception ex)
                            {
                                AlertHandler.SendAlert(6145,
                                "A problem occurred processing the server result for stock take locations",
                                ex,
                                EAlertServerity.Error);
                            }
                        });    
        }

        private void ShowChooseLocationActivity()
        {
            Intent intent = new Intent();
            intent.SetClass(this, typeof(StockTakeLocationActivity));
            // Request code 0 is the one OnActivityResult checks before reading the chosen
            // location.
            this.StartActivityForResult(intent, 0);
        }

        void chooseLocation_Click(object sender, EventArgs e)
        {
            ShowChooseLocationActivity();
        }

        void process_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent();
            intent.SetClass(this, typeof(StockTakeItems));
            this.StartActivity(intent);
        }

        /// <summary>
        /// Reads the Stock.StockTake.AcceptMsgInProgress setting with a default of "n"; when it
        /// converts to true, a toast is shown and the method returns.
        /// </summary>
        private void ProcessStockTake()
        {
            if (TConverting.ToBoolean(SysDirManager.GetSysDirValue("Stock.StockTake.AcceptMsgInProgress", "n")))
            {
                Toast.MakeText(this, "Cannot show form now, awaiting data from the server", ToastLength.Long).Show();
                return;
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Only an OK result from the location chooser (request code 0) is handled; a cancelled
            // chooser changes nothing.
            if (resultCode == Result.Ok && requestCode == 0)
            {
                // The chooser returns the selected location in the "location" string extra.
                String result = data.GetStringExtra("location");


                StockLocationChosen(result);
                
            }
        }

        private void StockLocationChosen(string location)
        {
            SendChosenLocationToServer conToServer = new SendChosenLocationToServer(location, OnStockLocationSentToServerResult);
            // Sending runs on its own thread, and OnStockLocationSentToServerResult is called when
            // it finishes.
            new System.Threading.Thread(conToServer.SendChosenLocationToTheServer).Start();
        }

        /// <summary>
        /// Re-enables panels on the UI thread so the menu reflects the stage after the location was
        /// sent.
        /// </summary>
        private void OnStockLocationSentToServerResult()
        {
            ActivitySupport.RunOnActivityThread(this,
                delegate()
                {
                    //change enable of buttons
                    EnableAppropriatePanels();
                });
        }
        
    }
}
