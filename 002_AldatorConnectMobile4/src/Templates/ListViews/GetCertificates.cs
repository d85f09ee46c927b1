/*
 * Shows a bordered, focusable popup over a parent view, holding an info text and one button.
 * Pressing the button dismisses the popup and then calls Cancel on the caller. Close only has
 * something to dismiss after Display has run.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using Aldator.Common;
using Aldator.ConnectMobile4.Support;

namespace Aldator.ConnectMobile4.Templates.ListViews
{
    public class GetCertificates
    {
        private Android.App.Activity m_activity = null;

        private int m_jobID;

        private View m_parent = null;

        private IGetCertificateCaller m_caller = null;

        private PopupWindow m_popUp;

        public GetCertificates(int jobID, Android.App.Activity activity, View parent, IGetCertificateCaller caller)
        {
            m_activity = activity;
            m_jobID = jobID;
            m_parent = parent;
            m_caller = caller;
        }

        public void Display()
        {
            // Position and size are fractions of the screen. On a 1080 by 1920 pixel screen the
            // popup sits at x 54, y 480 and is 1026 wide by 480 high, so its right edge meets the
            // screen edge.
            SizePixels pixels = ViewSupport.GetScreenSizePixels(m_activity);
            int locY = (int)(pixels.Height * 0.25); // display 25% down the screen
            int locX = (int)(pixels.Width * 0.05); // display 5% across the screen
            int width = (int)(pixels.Width * 0.95); // set to 95% of the width
            int height = (int)(pixels.Height * 0.25); // set to 25% of the height

            LayoutInflater layoutInflater = (LayoutInflater)m_activity.GetSystemService(Android.Content.Context.LayoutInflaterService);
            View view = layoutInflater.Inflate(Resource.Layout.popup_get_certificates, null);

            Button btn = view.FindViewById<Button>(Resource.Id.btnPopupOK1);

            btn.SetTextSize(ComplexUnitType.Sp, 16);
            btn.SetTextColor(Color.Black);
            btn.Click += new EventHandler(button_Click);

            TextView tv = view.FindViewById<TextView>(Resource.Id.tvPopupInfo);
            tv.SetTextColor(Color.Black);
            tv.Gravity = GravityFlags.CenterVertical;


            m_popUp = new PopupWindow(view, width, height);

            ViewSupport.AddBorderToView(view, Color.Red, m_activity);

            // Touches outside the popup do not dismiss it, and making it focusable lets it take
            // key input from the activity.
            m_popUp.OutsideTouchable = false;
            m_popUp.ContentView = view;
            m_popUp.Focusable = true;

            // Updates the view
            m_popUp.Update();

            // Displays popup at a defined location
            m_popUp.ShowAtLocation(m_parent, GravityFlags.NoGravity, locX, locY);
        }

        /// <summary>
        /// Closes the popup first and then tells the caller, so the popup is already gone when
        /// Cancel runs.
        /// </summary>
        void button_Click(Object sender, EventArgs e)
        {
            Close();
            m_caller.Cancel();
        }

        /// <summary>
        /// Clearing the field means a second Close, or one made before Display, does nothing.
        /// </summary>
        public void Close()
        {
            if (m_popUp != null)
            {
                m_popUp.Dismiss();
                m_popUp = null;
            }
        }
    }
}
