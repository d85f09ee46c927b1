using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Views;
using Aldator.Connect.JobLibrary.Stock.StockNotUsed;
using Aldator.ConnectMobile4.Support;
using Aldator.Common;
using Android.Text;
using Aldator.Connect.Common;
using Android.Graphics;
using Android.Views.InputMethods;
using Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Stock.NotUsed;
using Aldator.Connect.Common.ServerCommunication;

namespace Aldator.ConnectMobile4.Stock.NotUsed
{
    /// <summary>
    /// Displays a list of all the Not Used parts that are on this engineers stock locations.
    /// </summary>
    [Activity(Label = "Unused Parts")]
    public class StockNotUsed : BaseListActivity
    {
        /// <summary>
        /// Only parts left after the filters in LoadData; index positions here match the adapter's
        /// rows because the adapter wraps this same list instance.
        /// </summary>
        PartNotUsedList m_parts;
        StockNotUsedListAdapter m_adapter;
        EditText m_keepQtyEditText;
        Button m_keepQtyPlusButton;
        Button m_keepQtyMinusButton;        
        EditText m_scrapQtyEditText;
        Button m_scrapQtyPlusButton;
        Button m_scrapQtyMinusButton;        
        EditText m_returnQtyEditText;
        Button m_returnQtyPlusButton;
        Button m_returnQtyMinusButton;        
        /// <summary>
        /// -1 means no row is selected; it is reset together with m_selectedItem after a send or a
        /// failed validation.
        /// </summary>
        int m_selectedPos = -1;
        /// <summary>
        /// Set once anything is queued, so that leaving the screen triggers a sync even when the
        /// user declines the later prompt.
        /// </summary>
        bool m_hasDataBeenPutInQueue;
        PartNotUsed m_selectedItem;
        /// <summary>
        /// Guard flag: while true, the AfterTextChanged handlers skip parsing, so text written by
        /// code is not read back as user input.
        /// </summary>
        bool m_buttonClicked;

        private enum ValueBeingAdjusted
        {
            Keep,
            Return,
            Scrap
        }

        #region Event Handlers

        /// <summary>
        /// Executed when the activity is created.
        /// </summary>
        /// <param name="bundle"></param>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.StockUnused);

            AssignControls();

            LoadData();
            RefreshListView();

            // On an empty list nothing is selected and the quantity boxes stay disabled, as
            // AssignControls left them.
            if (m_parts.Count > 0)
            {
                OnItemSelected(0);
            }

            // Subscribed after the first selection, so that selection comes from the code and not
            // from a click event.
            ListView.ItemClick += ListView_ItemClick;
            AssignButtonEventHandlers();

            // StateHidden keeps the keyboard closed on entry; AdjustResize shrinks the layout so
            // the quantity rows stay visible above the keyboard.
            this.Window.SetSoftInputMode(SoftInput.AdjustResize | SoftInput.StateHidden);

            //Need to add this pause to ensure that the buttons are the correct size
            new Pause(500, LayoutButtons, this).PauseOnAnotherThread();
        }

        /// <summary>
        /// Layout 3 rows on the screen where the increase and decrease buttons are. These are always layed out on screen as 50%-50%. this had to be done at runtime
        /// as doing it in Xml layout doesn't seem to respect it
        /// </summary>
        private void LayoutButtons()
        {
            // Runs after the delayed pause, so a failure is reported as an alert and not allowed
            // to escape.
            try
            {
                LinearLayout lLayout = FindViewById<LinearLayout>(Resource.Id.qtyLayout1);
                LayoutButtons(lLayout, m_keepQtyMinusButton, m_keepQtyPlusButton);

                lLayout = FindViewById<LinearLayout>(Resource.Id.qtyLayout2);
                LayoutButtons(lLayout, m_scrapQtyMinusButton, m_scrapQtyPlusButton);

                lLayout = FindViewById<LinearLayout>(Resource.Id.qtyLayout3);
                LayoutButtons(lLayout, m_returnQtyMinusButton, m_returnQtyPlusButton);

            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6471, "A problem occurred in StockNotUsed.LayoutButtons", ex);
            }
        }

        /// <summary>
        /// Layout 2 buttons on a linearlayout
        /// </summary>
        /// <param name="lLayout"></param>
        /// <param name="button1"></param>
        /// <param name="button2"></param>
        private void LayoutButtons(LinearLayout lLayout, Button button1, Button button2)
        {
            //Make the widths and layout of the buttons equal
            int w = (int)(lLayout.Width / 2f);
            // Each button gets its own LayoutParams instance rather than sharing one. Example: a
            // 721px row gives w = 360 for both buttons.
            LinearLayout.LayoutParams lParam = new LinearLayout.LayoutParams(w, LinearLayout.LayoutParams.WrapContent);
            button1.LayoutParameters = lParam;
            lParam = new LinearLayout.LayoutParams(w, LinearLayout.LayoutParams.WrapContent);
            button2.LayoutParameters = lParam;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            menu.Add("Send").SetShowAsAction(ShowAsAction.Always);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            // Matched by title, so this string must stay identical to the one added in
            // OnCreateOptionsMenu.
            if (item.TitleFormatted.ToString() == "Send")
            {
                SendData();
            }
            return base.OnMenuItemSelected(featureId, item);
        }

        /// <summary>
        /// Setup Event handles for the button layout for the 3 quantity rows
        /// </summary>
        private void AssignButtonEventHandlers()
        {
            m_keepQtyMinusButton.Click += m_keepQtyMinusButton_Click;
            m_keepQtyPlusButton.Click += m_keepQtyPlusButton_Click;
            m_scrapQtyMinusButton.Click += m_scrapQtyMinusButton_Click;
            m_scrapQtyPlusButton.Click += m_scrapQtyPlusButton_Click;
            m_returnQtyMinusButton.Click += m_returnQtyMinusButton_Click;
            m_returnQtyPlusButton.Click += m_returnQtyPlusButton_Click;
        }

        /// <summary>
        /// Adjust the qty. This is called by a perents button click
        /// </summary>
        /// <param name="val"></param>
        /// <param name="adjustment"></param>
        private void AdjustValue(ValueBeingAdjusted val, float adjustment)
        {
            // Clamps the adjusted temp quantity to the range 0 to (its current value + what is
            // still unassigned), so the three quantities together cannot exceed the total.
            // Example: keep 2, still to assign 1, then +1 gives 3 and a further +1 stays at 3.
            if (m_selectedItem == null)
            {
                return;
            }

            // Remaining amount with the other temp values already deducted; it can be negative
            // when a typed value overshot.
            float qty = m_selectedItem.QuantityData.GetQuantityStillToAssignWithTempValues();
            float currentQty;

            switch (val)
            {
                case ValueBeingAdjusted.Keep:
                    currentQty = m_selectedItem.QuantityData.TempQtyKept;
                    break;
                case ValueBeingAdjusted.Return:
                    currentQty = m_selectedItem.QuantityData.TempQtyToReturn;
                    break;
                case ValueBeingAdjusted.Scrap:
                    currentQty = m_selectedItem.QuantityData.TempQtyScrapped;
                    break;
                default:
                    return;
            }

            float currentMaxQty = currentQty + qty;
            // A negative remaining amount could make the maximum negative; flooring it at 0 keeps
            // the clamp range valid.
            if (currentMaxQty < 0)
            {
                currentMaxQty = 0;
            }

            float newQty = currentQty + adjustment;

            if (newQty < 0)
            {
                newQty = 0f;
            }
            else if (newQty > currentMaxQty)
            {
                newQty = currentMaxQty;
            }

            switch (val)
            {
                case ValueBeingAdjusted.Keep:
                    m_selectedItem.QuantityData.TempQtyKept = newQty;
                    // The caller has set m_buttonClicked, so the text-changed handler ignores this
                    // write and does not store the value a second time.
                    m_keepQtyEditText.SetText(newQty.ToString("0.00"), TextView.BufferType.Normal);
                    break;
                case ValueBeingAdjusted.Return:
                    m_selectedItem.QuantityData.TempQtyToReturn = newQty;
                    m_returnQtyEditText.SetText(newQty.ToString("0.00"), TextView.BufferType.Normal);
                    break;
                case ValueBeingAdjusted.Scrap:
                    m_selectedItem.QuantityData.TempQtyScrapped = newQty;
                    m_scrapQtyEditText.SetText(newQty.ToString("0.00"), TextView.BufferType.Normal);
                    break;
            }

         }

        private void m_returnQtyPlusButton_Click(object sender, EventArgs e)
        {
            if (m_selectedItem == null)
            {
                return;
            }

            try
            {
                // Set around AdjustValue so the SetText it performs is not treated as typed input;
                // the finally block clears it even if AdjustValue throws.
                m_buttonClicked = true;
                AdjustValue(ValueBeingAdjusted.Return, 1);
            }
            finally
            {
                m_buttonClicked = false;
            }
        }

        private void m_returnQtyMinusButton_Click(object sender, EventArgs e)
        {
            if (m_selectedItem == null)
            {
                return;
            }

            try
            {
                m_buttonClicked = true;
                AdjustValue(ValueBeingAdjusted.Return, -1);
            }
            finally
            {
                m_buttonClicked = false;
            }
        }

        private void m_scrapQtyPlusButton_Click(object sender, EventArgs e)
        {
            if (m_selectedItem == null)
            {
                return;
            }

            try
            {
                m_buttonClicked = true;
                AdjustValue(ValueBeingAdjusted.Scrap, 1);
            }
            finally
            {
                m_buttonClicked = false;
            }
        }

        private void m_scrapQtyMinusButton_Click(object sender, EventArgs e)
        {
            if (m_selectedItem == null)
            {
                return;
            }

            try
            {
                m_buttonClicked = true;
                AdjustValue(ValueBeingAdjusted.Scrap, -1);
            }
            finally
            {
                m_buttonClicked = false;
            }
        }

        private void m_keepQtyPlusButton_Click(object sender, EventArgs e)
        {
            if (m_selectedItem == null)
            {
                return;
            }

            try
            {
                m_buttonClicked = true;
                AdjustValue(ValueBeingAdjusted.Keep, 1);
            }
            finally
            {
                m_buttonClicked = false;
            }
        }

        private void m_keepQtyMinusButton_Click(object sender, EventArgs e)
        {
            if (m_selectedItem == null)
            {
                return;
            }

            try
            {
                m_buttonClicked = true;
                AdjustValue(ValueBeingAdjusted.Keep, -1);
            }
            finally
            {
                m_buttonClicked = false;
            }

        }

        /// <summary>
        /// Executes when the user selects an item on the listview
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            OnItemSelected(e.Position);
        }

        /// <summary>
        /// A full implementation of an On Item Selected method.
        /// </summary>
        /// <param name="position"></param>
        private void OnItemSelected(int position)
        {
            m_selectedPos = position;
            // Throws if position is out of range; callers pass either 0 on a non-empty list or a
            // position taken from the list view.
            m_selectedItem = m_parts[m_selectedPos];
            HighlightSelectedItem(position);

            PopulateQuantities(m_selectedPos);
        }

        /// <summary>
        /// Repopulate the quantity edit texts with values
        /// </summary>
        /// <param name="selectedPosition"></param>
        private void PopulateQuantities(int selectedPosition)
        {
            try
            {
                // Suppresses the text handlers while switching rows, otherwise the new row's
                // values would be parsed and saved as fresh edits.
                m_buttonClicked = true;
                m_keepQtyEditText.SetText(m_selectedItem.QuantityData.TempQtyKept.ToString("0.00"), TextView.BufferType.Normal);
                m_returnQtyEditText.SetText(m_selectedItem.QuantityData.TempQtyToReturn.ToString("0.00"), TextView.BufferType.Normal);
                m_scrapQtyEditText.SetText(m_selectedItem.QuantityData.TempQtyScrapped.ToString("0.00"), TextView.BufferType.Normal);

                m_keepQtyEditText.Enabled = true;
                m_scrapQtyEditText.Enabled = true;
                m_returnQtyEditText.Enabled = true;
            }
            finally
            {
                m_buttonClicked = false;
            }
        }

        /// <summary>
        /// Adjust highlighting on the itemlists depending on the selection
        /// </summary>
        /// <param name="pos"></param>
        private void HighlightSelectedItem(int pos)
        {
            // Clearing first leaves only the current row yellow; HighlightRow alone would
            // accumulate rows.
            m_adapter.HighlightYellowIndices.Clear();
            m_adapter.HighlightRow(pos);
        }

        #endregion

        /// <summary>
        /// Searches the layout for its controls and sets them up
        /// </summary>
        private void AssignControls()
        {
            //This is setup for each of the 3 rows on the App
            m_keepQtyEditText = FindViewById<EditText>(Resource.Id.editQtyKeep);
            m_keepQtyMinusButton = FindViewById<Button>(Resource.Id.buttonQtyKeepMinus);
            m_keepQtyPlusButton = FindViewById<Button>(Resource.Id.buttonQtyKeepPlus);

            m_scrapQtyEditText = FindViewById<EditText>(Resource.Id.editQtyScrapped);
            m_scrapQtyMinusButton = FindViewById<Button>(Resource.Id.ButtonQtyScrapMinus);
            m_scrapQtyPlusButton = FindViewById<Button>(Resource.Id.buttonQtyScrapPlus);

            m_returnQtyEditText = FindViewById<EditText>(Resource.Id.editQtyReturn);
            m_returnQtyMinusButton = FindViewById<Button>(Resource.Id.ButtonQtyReturnMinus);
            m_returnQtyPlusButton = FindViewById<Button>(Resource.Id.buttonQtyReturnPlus);

            //Add a blue box around the edittexts
            m_keepQtyEditText.AddBorderToView(this);
            m_scrapQtyEditText.AddBorderToView(this);
            m_returnQtyEditText.AddBorderToView(this);

            // Both the raw input type and InputType are set to a numeric decimal class so the
            // numeric keyboard appears.
            m_keepQtyEditText.SetRawInputType(Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal);//Make sure the keyboard is on number mode only
            m_keepQtyEditText.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal;//ditto

            m_scrapQtyEditText.SetRawInputType(Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal);
            m_scrapQtyEditText.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal;

            m_returnQtyEditText.SetRawInputType(Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal);
            m_returnQtyEditText.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal;

            m_keepQtyEditText.AfterTextChanged += m_keepQtyEditText_AfterTextChanged;
            m_scrapQtyEditText.AfterTextChanged += m_scrapQtyEditText_AfterTextChanged;
            m_returnQtyEditText.AfterTextChanged += m_returnQtyEditText_AfterTextChanged;            

            // The boxes stay disabled until a row is selected, because the handlers have no item
            // to write to before that.
            m_keepQtyEditText.Enabled = false;//By default the user cannot edit the edittexts
            m_scrapQtyEditText.Enabled = false;
            m_returnQtyEditText.Enabled = false;
        }

        /// <summary>
        /// Execute when the return QTY edit text has changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_returnQtyEditText_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {            
            m_returnQtyEditText.SetBackgroundColor(Android.Graphics.Color.White);
            m_returnQtyEditText.AddBorderToView(this);
            // Background and border are reset on every change, even one written by code, so a
            // previous red error state clears.
            if (!m_buttonClicked && m_selectedItem != null)
            {
                //Make sure that we have valid data in the editbox
                string s = m_returnQtyEditText.Text;
                try
                {
                    float val = s.ToFloat();
                    //Only change if string is a valid float. Check that ther it is above 0
                    if ((val < 0) || (val > m_selectedItem.QuantityData.GetQuantityStillToAssignWithTempValues()))
                    {
                        m_returnQtyEditText.SetBackgroundColor(Android.Graphics.Color.Red);
                    }

                    m_selectedItem.QuantityData.TempQtyToReturn = val;//Save value in the data
                }
                catch (Exception)
                {
                    m_returnQtyEditText.SetBackgroundColor(Android.Graphics.Color.Red);
                }
            }
        }

        /// <summary>
        /// Execute when the scrap QTY edit text has changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_scrapQtyEditText_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            m_scrapQtyEditText.SetBackgroundColor(Android.Graphics.Color.White);
            m_scrapQtyEditText.AddBorderToView(this);
            if (!m_buttonClicked && m_selectedItem != null)
            {
                //Make sure that we have valid data in the editbox
                string s = m_scrapQtyEditText.Text;
                try
                {
                    float val = s.ToFloat();
                    //Only change if string is a valid float. Check that ther it is above 0
                    if ((val < 0) || (val > m_selectedItem.QuantityData.GetQuantityStillToAssignWithTempValues()))
                    {
                        m_scrapQtyEditText.SetBackgroundColor(Android.Graphics.Color.Red);
                    }

                    m_selectedItem.QuantityData.TempQtyScrapped = val;//Save value in the data
                }
                catch (Exception)
                {
                    m_scrapQtyEditText.SetBackgroundColor(Android.Graphics.Color.Red);
                }
            }
        }

        /// <summary>
        /// Execute when the keep QTY edit text has changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_keepQtyEditText_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            m_keepQtyEditText.SetBackgroundColor(Android.Graphics.Color.White);
            m_keepQtyEditText.AddBorderToView(this);
            if (!m_buttonClicked && m_selectedItem != null)
            {
                //Make sure that we have valid data in the editbox
                string s = m_keepQtyEditText.Text;
                try
                {
                    float val = s.ToFloat();
                    //Only change if string is a valid float. Check that ther it is above 0
                    if ((val < 0) || (val > m_selectedItem.QuantityData.GetQuantityStillToAssignWithTempValues()))
                    {
                        m_keepQtyEditText.SetBackgroundColor(Android.Graphics.Color.Red);
                    }

                    m_selectedItem.QuantityData.TempQtyKept = val;//Save value in the data
                }
                catch (Exception)
                {
                    m_keepQtyEditText.SetBackgroundColor(Android.Graphics.Color.Red);
                }
            }
        }

        /// <summary>
        /// Load the required data
        /// </summary>
        private void LoadData()
        {
            // Filter order matters: parts already marked to be returned and those with zero
            // available are removed before sorting, so positions refer to displayable parts only.
            m_parts = new PartNotUsedList();
            m_parts.PopulateFromDB();
            m_parts.RemovePartsToBeReturned();
            m_parts.RemovePartsWhoseAvailableQtyIs0();
            m_parts.RemovePartsAtDepotLocations();
            m_parts.SortForUnusedDisplay();
        }

        /// <summary>
        /// Rerfeshes the listview
        /// </summary>
        private void RefreshListView()
        {
            if (m_parts != null)
            {
                // A new adapter is built over the current list, which discards any yellow or red
                // highlights.
                m_adapter = new StockNotUsedListAdapter(this, m_parts, false);
                ListAdapter = m_adapter;
            }
        }

        public override void OnBackPressed()
        {            
            // Changes count only while temp quantities are above zero; once sent they are folded
            // into the stored quantities and reset, so the prompt does not come back.
            if (HasDataBeenChanged())//If has been changed then ask the user whether they want to save these changes
            {
                AndroidDialogBox.ShowDialogBox(this, "Send to Server?", "You have edited some items, do you wish to send them to the server?", "Yes", "No", UserChoseToSendItems, UserChoseNotToSendItems);
            }
            else
            {
                if (m_hasDataBeenPutInQueue == true)
                {
                    BaseHttpFuncs.SynchronizeWithServer();
                }
                base.OnBackPressed();
            }
        }

        /// <summary>
        /// If the user chose to persist data changes, then do it and go back to the main form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserChoseToSendItems(object sender, DialogClickEventArgs e)
        {
            // If sending fails or validation fails the screen stays open so the user can correct
            // the red rows.
            if (SendData())//If the sendData is called return to the main form. If not then dont go back, go back when the form is submitted
            {
                BaseHttpFuncs.SynchronizeWithServer();
                base.OnBackPressed();
            }            
        }

        private void UserChoseNotToSendItems(object sender, DialogClickEventArgs e)        
        {
            if (m_hasDataBeenPutInQueue == true)
            {
                BaseHttpFuncs.SynchronizeWithServer();
            }
            base.OnBackPressed();
        }

        /// <summary>
        /// Execute the send button process. Return true if the send to queue happened, false if not
        /// </summary>
        /// <returns></returns>
        private bool SendData()
        {
            bool returnBool = false;
            try
            {
                if (HasDataBeenChanged() == true)
                {
                    //Create a list from the data that has changed
                    PartNotUsedList l = m_parts.GetChangedParts();

                    // Even with changes detected the list can be empty here, and nothing is queued
                    // in that case.
                    if(l.Count == 0)//If there is no data changed, dont continue
                    {
                        return returnBool;
                    }

                    //Validate. If true, continue, if false show an error
                    List<PartNotUsed> validationList = l.Validate();
                    if (validationList.Count > 0)
                    {
                        Common.MessageBox.Show("Some data is invalid and cannot be sent to the server (highlighted in red). Please make sure that the Kept, Scrapped and Returned quantities do not exceed the Qty", "Invalid quantities");
                        // The selection is cleared so the boxes cannot edit a row while invalid
                        // rows are shown in red.
                        m_selectedItem = null;
                        m_selectedPos = -1;
                        ClearQuantityEditTexts();
                        foreach (PartNotUsed x in validationList)
                        {
                            int i = m_parts.IndexOf(x);
                            if (i != -1)
                            {
                                // The adapter keeps one red index, so with several invalid parts
                                // only the last one found stays red.
                                m_adapter.HighlightRedIndex = i;
                                m_adapter.NotifyDataSetChanged();//Notify the adapter tha the data has changed
                            }
                        }
                        return returnBool;
                    }
                    #region Send data to server

                    // The message is queued before local records change; if an exception occurs
                    // after this, the catch still returns false while the data is already queued.
                    new Allocated(l, false).SendMessage("Allocated Not Used Stock", false);
                    m_hasDataBeenPutInQueue = true;

                    returnBool = true;
                    #endregion

                    #region Save new data to the database

                    foreach (PartNotUsed p in l)
                    {
                        // Parts marked to be returned are removed by RemovePartsToBeReturned on
                        // the next load, so they will not reappear.
                        if (p.QuantityData.TempQtyToReturn > 0)//If it needs to be returned set is in db as to be returned so that it isnt displayed after sync
                        {
                            p.SetAsToBeReturned();
                        }

                        // Temp values are added to the stored totals. Example: kept 1 plus temp
                        // kept 2 gives 3.
                        p.QuantityData.QtyKept += p.QuantityData.TempQtyKept;
                        p.QuantityData.QtyToReturn += p.QuantityData.TempQtyToReturn;
                        p.QuantityData.QtyScrapped += p.QuantityData.TempQtyScrapped;
                        p.QuantityData.TempQtyKept = 0f;
                        p.QuantityData.TempQtyToReturn = 0f;
                        p.QuantityData.TempQtyScrapped = 0f;

                        //If there is not quantity left then delete from the database. Otherwise it needs to be saved
                        if (p.QuantityData.GetQuantityStillToAssign() == 0)
                        {
                            p.DeleteFromDatabase();
                            // The list is changed while iterating l, which is a separate list, so
                            // this loop is not affected.
                            m_parts.Remove(p);//Lets also remove it from the main list so the user can see immediate results
                        }
                        else
                        {
                            p.SaveToDatabase();
                        }
                    }
                    RefreshListView();
                    m_selectedItem = null;
                    m_selectedPos = -1;
                    ClearQuantityEditTexts();

                    #endregion

                }
                else
                {                    
                    Log.WriteLog("UnusedPartsForm: Send was clicked but no parts are ready to send", ELogType.info);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5767, "A problem occurred sending the allocated stock not used to the server", ex);
            }

            return returnBool;
        }

        /// <summary>
        /// Resets the edittexts to 0
        /// </summary>
        private void ClearQuantityEditTexts()
        {
            m_keepQtyEditText.SetText("0.00", TextView.BufferType.Normal);
            m_scrapQtyEditText.SetText("0.00", TextView.BufferType.Normal);
            m_returnQtyEditText.SetText("0.00", TextView.BufferType.Normal);
            m_keepQtyEditText.Enabled = false;
            m_scrapQtyEditText.Enabled = false;
            m_returnQtyEditText.Enabled = false;
        }

        /// <summary>
        /// Check whether the quantity data has changed
        /// </summary>
        /// <returns></returns>
        private bool HasDataBeenChanged()
        {
            foreach (PartNotUsed p in m_parts)
            {
                // Any positive temp value counts; negative or invalid values do not trigger the
                // save prompt.
                if (p.QuantityData.TempQtyKept > 0 || p.QuantityData.TempQtyScrapped > 0 || p.QuantityData.TempQtyToReturn > 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
