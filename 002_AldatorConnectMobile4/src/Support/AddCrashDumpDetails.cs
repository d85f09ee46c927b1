using System;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Graphics;
using Android.Text.Style;
using Android.Text;
using Aldator.Common;
using Aldator.ConnectMobile4.Support;
using Aldator.Connect.Common.Support;
using Aldator.Connect.Common;
using Android.Preferences;
using System.Threading;

namespace Aldator.ConnectMobile4.Support
{
    /// <summary>
    /// Activity displayed when there is a crash dump. The user is asked to enter details about
    /// what may have happened prior to the crash.
    /// </summary>
    [Activity(Label = "Crash Report")]            
    public class AddCrashDumpDetails : BaseActivity
    {
        /// <summary>
        /// Paths come from the crash dump folder listing; each index is one report and the same
        /// array is handed whole to the send-all path.
        /// </summary>
        private string[] m_fileNames;                     // Holds crash dumps found on the phone
        private int m_noOfCrashDumpsToProcess;                  // Holds no. of crashed found on the phone

        private int m_indexCurrentCrashDump;                    // Index of the current crash dump being processed
        private DateTime m_dtGenerated;                   // When the crash dump was generated
        private Android.Widget.EditText m_editText;       // One of the controls holding user's comments
        private Android.Widget.TextView m_counterTV; // Shows which crash dump is being processed (e.g. 1 of 3)
        private bool m_editTextBeenFocused;               // Indicates if user entered the comment box
        
        protected override void OnCreate(Bundle bundle)
        {          
            base.OnCreate(bundle);

            this.RequestedOrientation = ViewSupport.GetOrientation(this);

            SetContentView(Resource.Layout.User_Comments);

            m_fileNames = CrashDumpManager.GetAllCrashDumpsToProcess();
            // With no crash dump folder the screen stays up without fields or handlers wired, so
            // the buttons do nothing.
            if (m_fileNames == null) return;

            // Upper bound plus one equals the array length; an empty folder gives zero and the
            // first populate call finishes the activity.
            m_noOfCrashDumpsToProcess       = m_fileNames.GetUpperBound(0) + 1;
            // Starts at -1 because PopulateControls increments before reading, so the first call
            // shows index 0.
            m_indexCurrentCrashDump         = -1;

            m_counterTV                     = FindViewById<TextView>(Resource.Id.TV_Counter);
            m_editText                      = FindViewById<Android.Widget.EditText>(Resource.Id.ET_Other_Info);
            ViewSupport.AddBorderToView(m_editText, this);
            m_editText.FocusChange          += m_editText_FocusChange;

            var btn                         = FindViewById<Android.Widget.Button>(Resource.Id.Btn_Send);            
            btn.Click                       += clickButton_Click;
            // Must run after the counter and edit box are found, since PopulateControls writes to
            // both and may call Finish.
            PopulateControls();

            // Allow user to fill in same details as last time
            var text                    = "Copy the text from the previous crash dump";
            var tvPrevDetails           = FindViewById<TextView>(Resource.Id.TV_Prev_Details);
            SpannableString content     = new SpannableString(text);
            // The underline spans the whole label so it reads as a link; the click handler does
            // the work.
            content.SetSpan(new UnderlineSpan(), 0, text.Length, SpanTypes.InclusiveExclusive);
            tvPrevDetails.SetTextColor(Color.Blue);
            tvPrevDetails.SetText(content, TextView.BufferType.Normal);
            tvPrevDetails.Click             += prevDetails_Click;

            // Handle send all crash dumps
            var btnSendAll                  = FindViewById<Android.Widget.Button>(Resource.Id.Btn_Send_All);
            btnSendAll.Click                += sendAllButton_Click;
        }

        // Allows user to copy the text they have entered from the previous crash dump translation
        private void prevDetails_Click(object sender, EventArgs e)
        {
            var appSettings                 = PreferenceManager.GetDefaultSharedPreferences(this);
            var prevText                    = appSettings.GetString("CrashDumpPreviousText", "");
            // The stored text is only written by SendAlert when the user typed something, so an
            // empty value means no earlier report had details.
            if (prevText == "")
            {
                var toast                   = Toast.MakeText(this, "There are no previous details!", ToastLength.Long);
                toast.Show();
                return;
            }
            m_editText.SetText(prevText, TextView.BufferType.Normal);
            // Marks the box as used so the first focus does not wipe the copied text and the send
            // checks treat it as real input.
            m_editTextBeenFocused           = true;
        }

        // Clears the comment box the first time the user enters it
        private void m_editText_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            // Only the first focus clears the box, which removes the placeholder text; later
            // focuses keep what the user typed.
            if (e.HasFocus && !m_editTextBeenFocused)
            {
                m_editTextBeenFocused = true;
                m_editText.SetText("", TextView.BufferType.Normal);
                m_editText.SetTextColor(Color.Black);
            }
        }

        // Sets up the text boxes showing the user is on crash dump (e.g. 1 of 3)
        // and when this crash dump occurred
        private void PopulateControls()
        {
            m_indexCurrentCrashDump++;

            // Running past the last file only happens if the count and the array disagree, so the
            // screen closes rather than indexing out of range.
            if (m_indexCurrentCrashDump > m_fileNames.GetUpperBound(0))
            {
                Aldator.Common.Log.WriteLog("Cannot process crash dump as a file is missing!", ELogType.Info);
                Finish();
                return;
            }

            string fileName                         = m_fileNames[m_indexCurrentCrashDump];
            m_dtGenerated                           = SendAndroidLog.GetDTFromCrashDumpFileName(fileName);
            var tvWhichCrashDump                    = FindViewById<TextView>(Resource.Id.TV_Crash_Occurred);
            tvWhichCrashDump.SetText(("Connect Mobile crashed at " + m_dtGenerated.ToString("dd/MMM/yyyy HH:mm") + ". Please add any helpful details about when it happened below, then the logs will be sent to the server."), TextView.BufferType.Normal);
            // Index is zero-based, so index 0 of 3 files shows "Crash Dump 1 of 3".
            m_counterTV.SetText("Crash Dump " + (m_indexCurrentCrashDump + 1).ToString() + " of " + m_noOfCrashDumpsToProcess.ToString(), TextView.BufferType.Normal);
        }

        // User has clicked the send crash dump button
        private void clickButton_Click(object sender, EventArgs e)
        {
            // If no user info has been given, ask the user to confirm sending anyway
            if (m_editText.Text == "" || !m_editTextBeenFocused)
            {
                AndroidDialogBox.ShowDialogBox(this, "No Info", "Are you sure you want to send the logs without any supporting information", "Yes", "No", UserChoseToSendLogs);
            }
            else
            {
                SendData();
            }
        }

        // User has clicked the send all issues button
        private void sendAllButton_Click(object sender, EventArgs e)
        {
            if (m_editText.Text == "" || !m_editTextBeenFocused)
            {
                AndroidDialogBox.ShowDialogBox(this, "No Info", "Are you sure you want to send the logs without any supporting information", "Yes", "No", UserChoseToSendAllLogs);
            }
            else
            {
                SendAllData();
            }
        }

        // Send all data if the user wants to
        private void UserChoseToSendAllLogs(object sender, DialogClickEventArgs e)
        {
            SendAllData();
        }

        // Send the data if the user wants to
        private void UserChoseToSendLogs(object sender, DialogClickEventArgs e)
        {
            SendData();
        }

        // Send the crash dump. Processed if no more issues, otherwise populate display with next crash dump
        private void SendData()
        {
            // The upload runs on its own thread so the UI moves on at once; the file name is
            // captured before the index advances.
            var o = new SendCrashDump(m_fileNames[m_indexCurrentCrashDump]);
            var threadSendFile              = new Thread(o.Go);
            threadSendFile.Start();

            // The alert reads m_dtGenerated and the edit box, so it must run before
            // PopulateControls moves to the next dump and clears the text.
            SendAlert();

            // The last dump closes the screen; otherwise the box is cleared and the next dump
            // shown.
            if (m_indexCurrentCrashDump == (m_noOfCrashDumpsToProcess - 1))
            {
                Finish();
                return;
            }
            m_editText.SetText("", TextView.BufferType.Normal);
            PopulateControls();
        }

        // Send an alert to the server with the message the user wrote
        private void SendAlert()
        {
            string msg                  = "Crash Dump Report for " + m_dtGenerated.ToString("dd/MMM/yyyy HH:mm");
            // Only real user text is saved for the copy link and appended to the alert.
            if (m_editTextBeenFocused && m_editText.Text != "")
            {
                var appSettings         = PreferenceManager.GetDefaultSharedPreferences(this);
                var editor              = appSettings.Edit();
                editor.PutString("CrashDumpPreviousText", m_editText.Text);
                editor.Commit();

                msg                 = msg + ". User info: " + m_editText.Text;
            }
            AlertHandler.SendAlert(5793, msg);
        }

        // Send the crashes the user wants to send to the server
        private void SendAllData()
        {
            // Sends every dump found, including ones already passed through SendData on this
            // screen.
            var o                       = new SendCrashDumps(m_fileNames);
            var threadSendFile          = new Thread(o.Go);
            threadSendFile.Start();
            // One alert is sent for the whole batch, using the date and text of the dump currently
            // shown.
            SendAlert();

            Finish();
        }

        // Ask the user if they really want to go back
        public override void OnBackPressed()
        {
            // Back is intercepted so unsent crash dumps are not left by mistake; only Yes runs the
            // normal back handling.
            AndroidDialogBox.ShowDialogBox(this, "Go Back?", "The logs will not be sent unless you click send. Do you still wish to go back?", "Yes", "No", UserChoseToGoBack);
        }

        // Go Back if the user wants to
        private void UserChoseToGoBack(object sender, DialogClickEventArgs e)
        {
            base.OnBackPressed();
        }

    }
    /// <summary>
    /// Holds the file list so the send can run as a parameterless thread start.
    /// </summary>
    public class SendCrashDumps
    {
        #region Members
        // String array holding send crash dump names
        string[] FileNames;
        #endregion

        #region Constructor
        public SendCrashDumps(string [] fileNames)
        {
            FileNames = fileNames;
        }
        #endregion

        #region Methods
        public void Go()
        {
            //Calling this method sends the crash dumps to the server
            var o = new SendAndroidLog(true);
            o.SendCrashLogs(FileNames);
        }
        #endregion        
    }    
}
