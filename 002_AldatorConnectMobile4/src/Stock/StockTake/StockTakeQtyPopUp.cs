/*
 * Shows a popup for editing the stock take quantity of one code, with plus and minus buttons, a
 * numeric text field, and OK and Cancel. Display inflates and wires the view and shows the popup
 * at a fixed offset and size. A background thread then waits briefly and, on the UI thread,
 * recentres the popup and shrinks it to the measured height of its contents. OK passes the code
 * and the parsed text to the callback's QtySet, then dismisses.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using System;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.ConnectMobile4.Support;

namespace Aldator.ConnectMobile4.Stock.StockTake
{
    public class StockTakeQtyPopUp
    {
        private Activity m_activity;

        private PopupWindow m_popUp;
        private View m_parentView;
        private LinearLayout m_lLayout;
        private EditText m_qtyEditText;
        private IStockTakeQtyPopUpCallBack m_callBack;
        private TextView m_titleTextView;
        private LinearLayout m_qtyLLayout;
        private RelativeLayout m_okcancelRLayout;
        private Button m_okButton;
        private Button m_cancelButton;
        private string m_code;
        /// <summary>
        /// Working value for plus and minus. It is not read back from the text field, so typed
        /// input is overwritten on the next press: with qty 3 and 7 typed in, pressing plus shows
        /// 4.
        /// </summary>
        private float m_qty;

        public StockTakeQtyPopUp(Activity activity, string code, float qty, View parentView, IStockTakeQtyPopUpCallBack callBack)
        {
            m_activity = activity;
            m_code = code;
            m_qty = qty;
            m_parentView = parentView;
            m_callBack = callBack;
        }

        public void Display()
        {
            //
            // get screen size currently we don't know how large
            // we need to bemake this view
            //
            SizePixels sizePixels = ViewSupport.GetScreenSizePixels(m_activity);

            float density = m_activity.Resources.DisplayMetrics.Density;
            // Width is 250 density-independent units, e.g. 500 pixels at density 2; the other
            // sizes below are raw pixels.
            int dx = (int)(250f * density);
            int dy = 50;
            int xoffset = 50;
            float popUpHeight = 500;


            View popupView = ((LayoutInflater)m_activity.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.stocktakeqtypopup, null);

            popupView.FindViewById<TextView>(Resource.Id.stocktakeqty_titletextview).Text = "Set the quantity for " + m_code;

            m_lLayout = popupView.FindViewById<LinearLayout>(Resource.Id.stocktakeqty_llayout);
            m_titleTextView = popupView.FindViewById<TextView>(Resource.Id.stocktakeqty_titletextview);

            m_qtyLLayout = popupView.FindViewById<LinearLayout>(Resource.Id.stocktakeqty_qty_llayout);

            m_okcancelRLayout = popupView.FindViewById<RelativeLayout>(Resource.Id.stocktakeqty_okcancel_rlayout);

            m_qtyEditText = popupView.FindViewById<EditText>(Resource.Id.stocktakeqty_qty_edittext);
            m_qtyEditText.Text = m_qty.ToString();
            m_qtyEditText.AddBorderToView(m_activity);

            Button m_plusButton = popupView.FindViewById<Button>(Resource.Id.stocktakeqty_qty_plusbutton);
            Button m_minusButton = popupView.FindViewById<Button>(Resource.Id.stocktakeqty_qty_minusbutton);
            m_okButton = popupView.FindViewById<Button>(Resource.Id.stocktakeqty_okcancel_okbutton);
            m_cancelButton = popupView.FindViewById<Button>(Resource.Id.stocktakeqty_okcancel_cancelbutton);

            m_plusButton.Click += new EventHandler(plusButton_Click);
            m_minusButton.Click += new EventHandler(minusButton_Click);
            m_okButton.Click += new EventHandler(okButton_Click);
            m_cancelButton.Click += new EventHandler(cancelButton_Click);
        
            // The 500-pixel height is provisional; Resize replaces it with the content height.
            m_popUp = new PopupWindow(popupView, dx, (int)popUpHeight);

            popupView.AddBorderToView(m_activity);

            m_popUp.OutsideTouchable = false;
            m_popUp.ContentView = popupView;
            // Focusable lets the quantity field receive input inside the popup.
            m_popUp.Focusable = true;
            m_popUp.Update();

            // Placed at 50,50 from the parent view's window; Resize later moves it to the centre
            // of the screen.
            m_popUp.ShowAtLocation(m_parentView, GravityFlags.NoGravity, xoffset, dy);

            m_qtyEditText.InputType =  Android.Text.InputTypes.ClassNumber
                 | Android.Text.InputTypes.NumberFlagDecimal;

            // Resize runs off the UI thread only to wait; the view work is sent back to the
            // activity thread.
            new System.Threading.Thread(Resize).Start();
        }

        void cancelButton_Click(object sender, EventArgs e)
        {
            m_popUp.Dismiss();
        }

        void okButton_Click(object sender, EventArgs e)
        {
            // The callback receives this popup along with the code and the value parsed from the
            // text, not m_qty.
            m_callBack.QtySet(m_code,m_qtyEditText.Text.ToFloat(), this);
            m_popUp.Dismiss();
        }

        void minusButton_Click(object sender, EventArgs e)
        {
            m_qty--;

            // Quantity is clamped at zero, so 0.5 minus one becomes 0 rather than -0.5.
            if (m_qty < 0)
                m_qty = 0;

            m_qtyEditText.Text = m_qty.ToString();
        }

        void plusButton_Click(object sender, EventArgs e)
        {
            m_qty++;
            m_qtyEditText.Text = m_qty.ToString();
        }


        private void Resize()
        {
            // The wait gives the views time to be laid out; before that their Height values can
            // still be zero.
            System.Threading.Thread.Sleep(100);
            Common.ActivitySupport.RunOnActivityThread(m_activity,
                delegate()
                {
                    try
                    {
                        float density = m_activity.Resources.DisplayMetrics.Density;
                        SizePixels sizePixels = ViewSupport.GetScreenSizePixels(m_activity);

                        int titleHeight = m_titleTextView.Height;
                        int qtyHeight = m_qtyLLayout.Height;
                        int bottomHeight = m_okcancelRLayout.Height;

                        // The padding uses the truncated density, so at density 1.5 it is 20
                        // pixels, not 30.
                        int totalHeightOfItems = titleHeight + qtyHeight + bottomHeight + (20 * (int)density);

                        // Centres vertically, e.g. a 1920-pixel-high screen with 400 pixels of
                        // content gives top = 760.
                        int top = (sizePixels.Height - totalHeightOfItems) / 2;
                        int left = (sizePixels.Width - m_popUp.Width) / 2;

                        //fix weird button issue with popup not resizing 
                        RelativeLayout.LayoutParams okButtonLayoutParams = new RelativeLayout.LayoutParams(m_cancelButton.Width, ViewGroup.LayoutParams.WrapContent);
                        // The OK button takes the Cancel button's width, sits against the right
                        // edge and gets a 5-unit margin on each side.
                        okButtonLayoutParams.AddRule(LayoutRules.AlignParentRight);
                        var dx = (int)(5 * density);
                        okButtonLayoutParams.SetMargins(dx, dx, dx, dx);
                        m_okButton.LayoutParameters = okButtonLayoutParams;
                        

                        // Moves and resizes in one call, keeping the width set in Display.
                        m_popUp.Update(left, top, m_popUp.Width, totalHeightOfItems);
                    }
                    catch (Exception ex)
                    {
                        AlertHandler.SendAlert(6150,
                            "A problem occurred resizing the stock take qty popup",
                            ex,
                            EAlertServerity.Error);
                    }
                });
        }



        
    }
}
