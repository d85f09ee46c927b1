/*
 * Shows a popup list of the values in one named column of a list of rows, narrowed by a search
 * box, and hands the chosen row to a callback. Display builds the popup and fills it through
 * PopulateData, which runs again on every text change and rebuilds the visible rows. Visible rows
 * are kept in m_rowViews, and each row's Tag holds its index in the full m_data list. A row can be
 * chosen by double-tapping it, or by selecting it and pressing OK; both paths go through
 * RowChosen, which dismisses the popup before calling back. If the search leaves exactly one row,
 * pressing OK chooses that row without a tap.
 */
using Android.Views;
using System;
using Android.OS;
using Android.Widget;
using Android.Graphics;
using Aldator.Connect.JobLibrary.JobData;
using Android.Text;
using System.Collections.Generic;
using Android.Graphics.Drawables;
using Aldator.ConnectMobile4.Support;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.TemplateProcessing;

namespace Aldator.ConnectMobile4.Templates
{
    public class GridViewLookUpPopUp
    {
        /// <summary>
        /// Anchor view that ShowAtLocation uses to find the window the popup is shown in.
        /// </summary>
        private View m_view;
        private Android.App.Activity m_activity;
        private string m_colName;
        /// <summary>
        /// Full, unfiltered list; filtering never changes it, and row tags index into it.
        /// </summary>
        private List<TemplateControlDataListItem> m_data;
        private IGridViewPopUpRespondable m_callBack;
        private EditText m_editText;
        private PopupWindow m_popUp;
        private LinearLayout m_resultsLLayout;
        /// <summary>
        /// Position within m_rowViews (the visible, filtered rows), not within m_data; -1 means
        /// nothing is selected, and every refill resets it.
        /// </summary>
        private int m_selectedIndex = -1;
        private List<TextView> m_rowViews;
        /// <summary>
        /// Time of the last tap that did not choose a row; the default DateTime value is far in the
        /// past, so the next tap cannot count as a double tap.
        /// </summary>
        private DateTime m_rowTapDT;

        public TemplateComboBox TemplateComboBox { get; set; }

        public GridViewLookUpPopUp(Android.App.Activity activity, View parentView, string colName,
            List<TemplateControlDataListItem> data, IGridViewPopUpRespondable callBack)
        {
            this.m_activity = activity;
            this.m_view = parentView;
            this.m_colName = colName;
            this.m_data = data;
            this.m_callBack = callBack;
        }

        public void Display()
        {
            SizePixels screenSize = ViewSupport.GetScreenSizePixels(this.m_activity);

            int popupOffsetHorizontal = 500;
            int popupOffsetVertical = 50;

            int width = 500;
            int height = 100;
            // The popup is half the screen height and 90% of its width; on a 1080x1920 portrait
            // screen that is 960 px high and 972 px wide.
            height = (int)(screenSize.Height * 0.5);
            width = (int)(screenSize.Width * 0.9);
            // Passed to ShowAtLocation as the y position, so on a 1920 px high screen the popup
            // sits 288 px from the top and 50 px from the left.
            popupOffsetHorizontal = (int)(screenSize.Height * 0.15);

            LayoutInflater layoutInflater = (LayoutInflater)this.m_activity.GetSystemService(Android.Content.Context.LayoutInflaterService);
            View popupView = layoutInflater.Inflate(Resource.Layout.GridViewLookUpPopUp, null);
            this.m_resultsLLayout = popupView.FindViewById<LinearLayout>(Resource.Id.LinearLayoutResults);
            this.m_editText = popupView.FindViewById<EditText>(Resource.Id.EditTextLookUp);
            Button button = popupView.FindViewById<Button>(Resource.Id.ButtonLookUpOK);
            ViewSupport.AddBorderToView(this.m_editText, this.m_activity);
            this.m_editText.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);
            button.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);
            button.SetTextColor(Color.Black);
            button.Text = "OK";
            button.Click += button_Click;
            this.m_editText.SetTextColor(Color.Black);
            this.m_editText.SetCursorVisible(true);
            this.m_editText.FocusChange += m_editText_FocusChange;
            this.m_editText.TextChanged += textChanged;
            this.m_popUp = new PopupWindow(popupView, width, height);
            ViewSupport.AddBorderToView(popupView, Android.Graphics.Color.Red, this.m_activity);
            this.m_popUp.OutsideTouchable = false;
            this.m_popUp.ContentView = popupView;
            // Fills the list with every row before the popup is shown, because the filter is empty
            // at this point.
            this.PopulateData();
            this.m_popUp.SetBackgroundDrawable(new BitmapDrawable());
            // A focusable PopupWindow is needed for the edit text inside it to receive keyboard
            // input.
            this.m_popUp.Focusable = true;
            this.m_popUp.Update();

            this.m_popUp.ShowAtLocation(this.m_view, GravityFlags.NoGravity, popupOffsetVertical,
                popupOffsetHorizontal);
        }

        private void textChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            // Each keystroke rebuilds the whole list, which also clears any selection.
            this.PopulateData(m_editText.Text);
        }

        private void PopulateData(string filter = "")
        {
            m_selectedIndex = -1;
            m_rowTapDT = new DateTime();
            // An empty filter skips normalising; a filter of spaces only trims down to "" and then
            // matches every row.
            if (filter != "")
            {
                filter = filter.ToLower().Trim();
            }
            // Removes both the row views and the separators added after each of them.
            m_resultsLLayout.RemoveAllViews();
            this.m_rowViews = new List<TextView>();
            TextView tv;
            Field field;
            int i = -1;
            foreach (var row in this.m_data)
            {
                i++;
                field = row.GetDetailWithName(this.m_colName);
                // Matching is a case-insensitive substring test. With values "Apple" and "Banana"
                // and the filter "AN", only "Banana" is shown.
                if (filter == "" || field.Value.ToLower().Contains(filter))
                {
                    tv = new TextView(this.m_activity);
                    this.m_rowViews.Add(tv);
                    tv.Text = field.Value;
                    // Stores the row's index in m_data, so in the example above "Banana" gets the
                    // tag "1" even though it is the first visible row.
                    tv.Tag = i.ToString();
                    tv.SetTextColor(Color.Black);
                    tv.SetTextSize(Android.Util.ComplexUnitType.Sp, 20);
                    tv.SetPadding(0, 10, 0, 10);                    
                    tv.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                    tv.Click += rowClicked;
                    this.m_resultsLLayout.AddView(tv);
                    this.m_resultsLLayout.AddView(VIEWFuncs.GetSeperator(this.m_activity, Color.Black));
                    
                }
            }
            // A short vibration signals that nothing matches, including when m_data is empty.
            if (this.m_rowViews.Count == 0)
            {
                Vibrator vibrator = (Vibrator)m_activity.GetSystemService(Android.Content.Context.VibratorService);
                vibrator.Vibrate(100);
            }
        }

        private void rowClicked(object sender, EventArgs e)
        {
            TextView tView = (TextView)sender;
            int index = this.m_rowViews.IndexOf(tView);
            // A second tap on the same row within 500 ms chooses it. A tap on a different row only
            // moves the selection and restarts the timer.
            if((DateTime.Now - this.m_rowTapDT).TotalMilliseconds < 500 && this.m_selectedIndex == index)
            {
                this.RowChosen();
                return;
            }
            else
            {
                this.m_rowTapDT = DateTime.Now;
            }
            this.m_selectedIndex = index;
            foreach (var item in this.m_rowViews)
            {
                // Clears the highlight on every visible row so that only the tapped row is yellow.
                item.SetBackgroundColor(Color.White);
            }
            tView.SetBackgroundColor(Color.Yellow);
        }
        private TemplateControlDataListItem GetSelectedItem()
        {
            TextView tv = null;
            // With exactly one visible row, that row is returned whether or not it was tapped.
            if (this.m_rowViews.Count == 1)
            {
                tv = this.m_rowViews[0];
            }
            else if (this.m_rowViews.Count > 1 &&                
                this.m_selectedIndex > -1 &&
                this.m_selectedIndex < this.m_rowViews.Count)
            {
                tv = this.m_rowViews[this.m_selectedIndex];
            }
            if(tv == null)
            {
                return null;
            }
            // Converts the tag back to an index into m_data, so the caller gets the original row
            // object rather than the filtered position.
            int index = int.Parse(tv.Tag.ToString());
            return this.m_data[index];
        }
        private void m_editText_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            try
            {
                if (e.HasFocus)
                {
                    Android.Views.InputMethods.InputMethodManager imm = (Android.Views.InputMethods.InputMethodManager)this.m_activity.GetSystemService(Android.Content.Context.InputMethodService);
                    // Forces the soft keyboard on when the search box gains focus; any failure
                    // raises alert 6368 and the popup stays open.
                    imm.ToggleSoftInput(Android.Views.InputMethods.ShowFlags.Forced, Android.Views.InputMethods.HideSoftInputFlags.None);
                    imm.ShowSoftInput(this.m_editText, Android.Views.InputMethods.ShowFlags.Implicit);

                }
            }
            catch (Exception ex)
            {
                Connect.Common.AlertHandler.SendAlert(6368, "A problem occurred when the combo box pop up edit text focus changed.",
                    ex, Connect.Common.EAction.Continue);
            }
        }

        private void button_Click(object sender, EventArgs e)
        {
            this.RowChosen();
        }

        private void RowChosen()
        {
            var item = GetSelectedItem();
            if (item != null)
            {
                // The popup is dismissed and cleared before the callback runs, so a callback that
                // opens another view does not find this popup still showing.
                this.m_popUp.Dismiss();
                this.m_popUp = null;
                this.m_callBack.RowChosen(item);
            }
            else
            {
                // Shown when several rows are visible and none is selected, or when no row is
                // visible.
                Toast.MakeText(this.m_activity, "You must choose an item", ToastLength.Short).Show();
            }
        }



        public void ParentActivityBackClicked()
        {
            try
            {
                // Any exception, including the one raised if RowChosen has already cleared
                // m_popUp, is logged here rather than passed to the caller.
                this.m_popUp.Dismiss();
                this.m_popUp = null;
            }
            catch (Exception ex)
            {
                Log.WriteLog("A problem occurred responding to a back click in the template combo box pop up", ELogType.Error);
                Log.WriteErrorLog(ex);
            }
        }


    }
}
