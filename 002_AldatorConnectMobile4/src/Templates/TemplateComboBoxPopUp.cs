/*
 * Shows a pop-up window where the user can type a free text value for a combo box spinner. Display
 * builds the window from a layout resource, fills the text box with the spinner's current text and
 * shows it. OK dismisses the window and passes the typed text, the spinner and the
 * TemplateComboBox property to the ITemplateComboBoxRespondable callback. The owning activity
 * calls ParentActivityBackClicked to close the window on back.
 */
using System;
using Android.Widget;
using Aldator.ConnectMobile4.Support;
using Aldator.Common;
using Android.Views;
using Android.App;
using Android.Graphics.Drawables;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Android.Graphics;
using Aldator.Connect.Common;
using Android.Views.InputMethods;

namespace Aldator.ConnectMobile4.Templates
{
    public class TemplateComboBoxPopUp
    {
        private Spinner m_spinner;
        private Activity m_activity;
        private ITemplateComboBoxRespondable m_callBack;
        private EditText m_editText;
        private PopupWindow m_popUp;
        public TemplateComboBox TemplateComboBox { get; set; }

        public TemplateComboBoxPopUp(Spinner spinner, Activity activity, ITemplateComboBoxRespondable callBack) 
        {
            m_spinner = spinner;
            m_activity = activity;
            m_callBack = callBack;
        }

        public void Display()
        {
            SizePixels sp = ViewSupport.GetScreenSizePixels(m_activity);
            int x = 50, y = 50, w = 500, h = 100;

            int[] xy = new int[2];
            m_spinner.GetLocationOnScreen(xy);

            // Position and size follow the screen: on a 1080x1920 screen with a 100 px tall
            // spinner, the pop-up sits at x 50, 480 px down, and is 972 by 130 px.
            y = (int) (sp.Height * 0.25);
            w = (int) (sp.Width * 0.9);
            h = (int) (m_spinner.Height * 1.3);

            LayoutInflater layoutInflater = (LayoutInflater) m_activity.GetSystemService(Android.Content.Context.LayoutInflaterService);
            View popupView = layoutInflater.Inflate(Resource.Layout.templatecomboboxpopup, null);
            m_editText = popupView.FindViewById<EditText>(Resource.Id.templatecomboboxpopup_etInput);
            
            Button button = popupView.FindViewById<Button>(Resource.Id.templatecomboboxpopup_btnOK);
            ViewSupport.AddBorderToView(m_editText, m_activity);
            m_editText.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);

            button.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);
            button.SetTextColor(Color.Black);
            button.Text = "OK";
            button.Click += new EventHandler(button_Click);

            string t = GetDisplayText();
            m_editText.Text = t;
            // Puts the cursor after any prefilled text.
            if (t != null && t.Length > 0)
                m_editText.SetSelection(t.Length);

            m_editText.SetTextColor(Color.Black);
            m_editText.SetCursorVisible(true);
            m_editText.FocusChange += new EventHandler<View.FocusChangeEventArgs>(m_editText_FocusChange);

            m_popUp = new PopupWindow(popupView, w, h);
            ViewSupport.AddBorderToView(popupView, Color.Red, m_activity);

            m_popUp.OutsideTouchable = false;
            m_popUp.ContentView = popupView;
            m_popUp.SetBackgroundDrawable(new BitmapDrawable());
            // Focusable must be set for the text box inside the pop-up to receive key input.
            m_popUp.Focusable = true;
			m_popUp.Update();
            m_popUp.ShowAtLocation(m_spinner, GravityFlags.NoGravity, x, y);
        }

        private void m_editText_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            try
            {
                // Forces the soft keyboard open when the text box gains focus. Any error is sent
                // as an alert rather than thrown.
                if (e.HasFocus)
                {
                    InputMethodManager imm = (InputMethodManager)m_activity.GetSystemService(Android.Content.Context.InputMethodService);
                    imm.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.None);
                    imm.ShowSoftInput(m_editText, ShowFlags.Implicit);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6368, "A problem occurred when the combo box pop up edit text focus changed.", ex);
            }
        }

        private string GetDisplayText()
        {
            string text = "";
            if (m_spinner.SelectedView is TextView)
                text = ((TextView)m_spinner.SelectedView).Text;

            // The spinner's placeholder entry is shown as an empty box, not as text to edit.
            if (text == "<Please Select>")
                text = "";

            return text;
        }

        private void button_Click(object sender, EventArgs e)
        {
            string t = m_editText.Text;
            m_popUp.Dismiss();
            // m_popUp is cleared here, so a later ParentActivityBackClicked finds it null and only
            // logs the resulting exception.
            m_popUp = null;

            m_callBack.RespondToOKEvent(t, m_spinner, TemplateComboBox);
        }

        /// <summary>
        /// Called by the owning activity on back. If the pop-up was never shown or is already
        /// closed, the null reference is caught and logged as an error.
        /// </summary>
        public void ParentActivityBackClicked()
        {
            try
            {
                m_popUp.Dismiss();
                m_popUp = null;
            }
            catch (Exception ex)
            {
                Log.WriteLog("A problem occurred responding to a back click in the template combo box pop up", ELogType.ERROR);
                Log.WriteErrorLog(ex);
            }
        }
    }

    /// <summary>
    /// Implemented by the screen that opens the pop-up, to receive the typed text along with the
    /// spinner and combo box it belongs to.
    /// </summary>
    public interface ITemplateComboBoxRespondable
    {
        void RespondToOKEvent(string editText, Spinner spinner, TemplateComboBox combobox);
    }
}
