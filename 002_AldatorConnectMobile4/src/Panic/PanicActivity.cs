/*
 * Shows a full-screen panic screen over the lock screen; a double click on its button sends a
 * panic request to the server, and the button's text and colour report progress. PanicActivity
 * wakes the phone and allows only one counted instance at a time, using a static counter. It also
 * sets itself as the static SMSBroadcastReceiver.FeedBack hook. A double click hands the work to
 * PanicMessageManager, which runs an HTTP GET on its own thread and reports back through
 * IPanicFeedback.UpdateProgress; SMS result broadcasts use the same callback. A confirmed double
 * back press, or destruction, clears the hook, releases the wake lock and decrements the counter.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Telephony;
using Android.Content.PM;
using Android;
using Aldator.Common;
using Aldator.ConnectMobile4.Support;
using Aldator.Connect.Common;
using System.Net;
using System.IO;


namespace Aldator.ConnectMobile4.Panic
{
	/// <summary>
	/// Full-screen panic screen. Only one instance counts at a time, tracked by a static counter
	/// that OnCreate increments and a confirmed double back press or destruction decrements.
	/// </summary>
	[Activity(Label = "Panic")]
	public class PanicActivity : BaseActivity, IPanicFeedback
	{
        /************************************Instance Variables*****************************************/

        bool m_buttonEnabled = true;
        /// <summary>
        /// Found and wired only on the counted instance; ResizeSendButton and UpdateProgress both
        /// rely on it being set.
        /// </summary>
        Button m_sendButton;
		/// <summary>
		/// Starts at DateTime.MinValue, so the first click can never fall inside the double-click
		/// window; it only records its time.
		/// </summary>
		DateTime m_dtLastOKClick;
        /// <summary>
        /// Time this screen object was built; it is passed on to PanicMessageManager when a panic
        /// is sent.
        /// </summary>
        DateTime m_dtCreated = TConverting.GetCurrentDT();
        /// <summary>
        /// Also starts at DateTime.MinValue, so the first back press can never confirm an exit.
        /// </summary>
        DateTime m_dtLastBackClick;

        /// <summary>
        /// Shared by every PanicActivity object; OnCreate lets a screen go past the duplicate check
        /// only while this is zero.
        /// </summary>
        static int m_instanceCount;
        /// <summary>
        /// True only on the instance that incremented m_instanceCount. A duplicate finished in
        /// OnCreate therefore never decrements the count, and the back press and OnDestroy paths
        /// together decrement at most once.
        /// </summary>
        bool m_wasCreated;

        const string WAKE_LOCK = "PanicWakeLock";
        const string KEYGUARD_LOCK = "PanicKeyguardLock";

        /// <summary>
        /// Null until WakePhoneUp succeeds, and null again after ReleaseLocks.
        /// </summary>
        Android.OS.PowerManager.WakeLock m_wakeLock;

        /// <summary>
        /// Limits the exit hint toast to the first back press on this screen.
        /// </summary>
        bool m_hasBackToastBeenDisplayed;

        /***********************************************************************************************/

		protected override void OnCreate (Bundle bundle)
		{
        	// Start the BaseActivity.
		    base.OnCreate(bundle);

		    // Set screen orientation.
            ScreenOrientation orientation = ViewSupport.GetOrientation(this);
		    // ResizeSendButton reads the same orientation later to choose the button height.
		    RequestedOrientation = orientation;

		    // Set the layout the the Panic Layout.
			SetContentView (Resource.Layout.PanicLayout);

        	// Maintain this activity on top of the lock screen so the user can get access to all
        	// phone functionality.
        	Window.AddFlags(WindowManagerFlags.ShowWhenLocked);

			// A duplicate still has its layout set, but it never wires the button, wake lock or
			// feedback hook, and its m_wasCreated stays false.
			if (m_instanceCount > 0)
			{
                // If there has already been another instance of this activity, then finish it otherwise
                // many instances could get created and the user wouldn't be sure as to whether this is the
                // first instance or not.
                Finish();
				return;
			}

			m_wasCreated = true;

            m_instanceCount ++;

            // Get the send button and add handler.
			m_sendButton = FindViewById<Button> (Resource.Id.panicSendButton);  
			// Each click goes through SendPanicMesssage, which needs two clicks within half a
			// second before it sends.
			m_sendButton.Click += m_sendButton_Click;

            // New Pause for button resize
            Pause resizePause = new Pause(100, ResizeSendButton, this);
            // ResizeSendButton uses m_sendButton, so this step must stay after the button is
            // looked up above.
            resizePause.PauseOnAnotherThread();

            // Static hook, so SMS result broadcasts reach whichever panic screen is current. It is
            // cleared again on the confirmed back press or when this screen is destroyed.
            SMSBroadcastReceiver.FeedBack = this;

            // Wake the phone up.
		    WakePhoneUp();
		}

        private void WakePhoneUp()
        {
            try
            {
                // Maintain some flags on this activity throughout the panic process to make sure
                // the screen stays active until the panic message gets sent or the sort.
                Window.AddFlags(WindowManagerFlags.DismissKeyguard);

                // Full keeps the screen and keyboard lit, AcquireCausesWakeup turns the screen on
                // when the lock is taken, and OnAfterRelease keeps the screen on briefly after
                // release.
                const WakeLockFlags flags =
                    WakeLockFlags.Full |
                    WakeLockFlags.AcquireCausesWakeup |
                    WakeLockFlags.OnAfterRelease;

                PowerManager pm = (PowerManager)GetSystemService(Context.PowerService);
                m_wakeLock = pm.NewWakeLock(flags, WAKE_LOCK);
                // The lock is held until a confirmed back press or destruction releases it. A failure here only
                // raises an alert, so the panic screen is still usable without a wake lock.
                m_wakeLock.Acquire();
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(6159, "A problem occurred waking the phone up for a panic", e, 2);
            }
        }

        /// <summary>
        /// Runs from a confirmed back press and from OnDestroy. Clearing m_wakeLock makes a second call harmless.
        /// </summary>
        private void ReleaseLocks()
        {
            try
            {
                // Runs even when no wake lock was taken, so the keyguard dismissal set in
                // WakePhoneUp is undone on both exit paths.
                Window.ClearFlags(WindowManagerFlags.DismissKeyguard);

                if (m_wakeLock != null)
                {
                    m_wakeLock.Release();
                    m_wakeLock = null;
                }
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(6160, "A problem occurred releasing the locks in the panic activity", e, 2);
            }
        }

        private void SendPanicMesssage()
        {
            // False only from the moment a send starts until the first UpdateProgress call, which
            // re-enables the button for every progress state, including the initial sending one.
            if (m_buttonEnabled == true)
            {
                DateTime dt = TConverting.GetCurrentDT();

                double noSeconds = (dt - m_dtLastOKClick).TotalSeconds;

                // Double-click test: clicks at 10.0 s and 10.3 s are 0.3 s apart, within 0.5, so a
                // send starts. Clicks 0.8 s apart only move the reference time.
                if (noSeconds <= 0.5)
                {
                    m_buttonEnabled = false;

                    // The user has double clicked the button, so send the panic message on another thread.
                    PanicMessageManager jobManager = new PanicMessageManager(this, this);
                    jobManager.SendPanicMessageOnDifferentThread(m_dtCreated);
                }

                // Recorded on every enabled click, including the one that sent, so the next double
                // click is measured from this click.
                m_dtLastOKClick = dt;
            }
        }




        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            // A permission result is handled like a click: the request code and grant results are
            // not inspected, and SendPanicMesssage still applies its half-second double-click
            // test.
            RetryAction(-1);
        }

        /// <summary>
        /// BaseActivity's retry hook is routed into the same click path as the button.
        /// </summary>
        public override void RetryAction(int requestCode)
        {
            SendPanicMesssage();
        }

        void m_sendButton_Click(object sender, EventArgs e)
        {
            SendPanicMesssage();
        }

        public override void OnBackPressed()
        {
            DateTime dt = TConverting.GetCurrentDT();

            // Exit needs two presses within 2 seconds: presses at 0 s and 1.5 s close the screen,
            // while a press 3 s after the previous one only restarts the window.
            if ((dt - m_dtLastBackClick).TotalSeconds <= 2)
            {
                base.OnBackPressed();

                // Cleared as soon as the exit is confirmed, so later SMS results no longer reach
                // this screen.
                SMSBroadcastReceiver.FeedBack = null;

                // Release the wake and keyguard locks.
                ReleaseLocks();

                // m_wasCreated limits this path and OnDestroy to a single decrement per counted
                // instance, and the > 0 check keeps the counter from going negative.
                if (m_wasCreated == true)
                {
                    if (m_instanceCount > 0)
                        m_instanceCount--;
                    m_wasCreated = false;
                }
            }

            m_dtLastBackClick = dt;

            if (m_hasBackToastBeenDisplayed == true) // Only display toast the first time back is pressed.
                return;

            Toast.MakeText(this, "Press back again to exit", ToastLength.Short).Show (); 

            m_hasBackToastBeenDisplayed = true;
        }

        protected override void OnDestroy()
        {
            if (m_wasCreated == true)
            {
                if (m_instanceCount > 0)
                    m_instanceCount--;
                m_wasCreated = false;
            }

            // The hook is dropped only if it still points here, so a duplicate finished in
            // OnCreate, which never set the hook, leaves the current screen's hook in place.
            if (ReferenceEquals(SMSBroadcastReceiver.FeedBack, this))
                SMSBroadcastReceiver.FeedBack = null;

            // Also runs after a confirmed back press; the null check inside means the second call
            // releases no wake lock.
            ReleaseLocks();

            base.OnDestroy();
        }

        private void ResizeSendButton()
        {
            SizePixels sp = ViewSupport.GetScreenSizePixels(this);

            ScreenOrientation orientation = ViewSupport.GetOrientation(this);

            int buttonHeight;

            // Landscape gives the button a quarter of the screen height and portrait gives half.
            // On a 1080 by 1920 portrait screen the button is 960 high with 54 pixels of padding
            // on each side.
            if (orientation == ScreenOrientation.Landscape || orientation == ScreenOrientation.ReverseLandscape)
                buttonHeight = sp.Height / 4;
            else
                buttonHeight = sp.Height / 2;

            int padLeft = (int)(sp.Width * 0.05);
            int padRight = padLeft;

            m_sendButton.SetPadding(padLeft, 0, padRight, 0);
            // Width fills the parent; height is the buttonHeight computed above.
            m_sendButton.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.FillParent, buttonHeight);
            // Red is the idle colour; UpdateProgress switches between yellow, green and red as
            // sending proceeds.
            m_sendButton.SetBackgroundColor(Color.Red);
        }

        public void UpdateProgress(string message, bool isFinished, bool wasSuccesful)
        {
            // Callers include PanicMessageManager's worker thread and SMSBroadcastReceiver; all
            // button changes go through ActivitySupport.RunOnActivityThread.
            ActivitySupport.RunOnActivityThread(
                this,
                () => 
                    {
                        m_sendButton.Text = message;

                        // Finished and successful gives green, finished and failed gives red, and
                        // anything unfinished gives yellow. All three states re-enable the button,
                        // so a new double click is accepted even while a send is still running.
                        if (isFinished == true)
                        {
                            if (wasSuccesful == true)
                            {
                                m_sendButton.SetBackgroundColor(Color.Green);
                                m_buttonEnabled = true;
                            }
                            else
                            {
                                m_sendButton.SetBackgroundColor(Color.Red);
                                m_buttonEnabled = true;
                            }
                        }
                        else
                        {
                            m_buttonEnabled = true;
                            m_sendButton.SetBackgroundColor(Color.Yellow);
                        }
                    }
                );
        }
	}

    /// <summary>
    /// Reports SMS send results to whichever screen is set in the static FeedBack; when no screen
    /// is set, the broadcast is ignored.
    /// </summary>
    [BroadcastReceiver]
    public class SMSBroadcastReceiver : BroadcastReceiver
    {
        private static IPanicFeedback m_feedBack;

        public static IPanicFeedback FeedBack {get {return m_feedBack;} set{ m_feedBack = value;}}

        public override void OnReceive(Context context, Intent intent)
        {
            if(FeedBack != null)
            {
                // ResultCode is the result set by the sender of the broadcast. Only Result.Ok is
                // reported as success; every other code gives the same failure message and logs
                // the code.
                Result ret = this.ResultCode;
                int res = Convert.ToInt32(ret);

                if (res == Convert.ToInt32(Result.Ok))
                {
                    FeedBack.UpdateProgress("SMS sent successfully", true, true);
                    Log.WriteLog("SMS sent successfully", ELogType.trace);
                }
                else if (res == Convert.ToInt32(SmsResultError.GenericFailure))
                {
                    FeedBack.UpdateProgress("SMS was not sent", true, false);
                    Log.WriteLog("SMS not sent successfully:" + ret.ToString(), ELogType.trace);
                }
                else if (res == Convert.ToInt32(SmsResultError.NoService))
                {
                    FeedBack.UpdateProgress("SMS was not sent", true, false);
                    Log.WriteLog("SMS not sent successfully:" + ret.ToString(), ELogType.trace);
                }
                else if (res == Convert.ToInt32(SmsResultError.NullPdu))
                {
                    FeedBack.UpdateProgress("SMS was not sent", true, false);
                    Log.WriteLog("SMS not sent successfully:" + ret.ToString(), ELogType.trace);
                }
                else if (res == Convert.ToInt32(SmsResultError.RadioOff))
                {
                    FeedBack.UpdateProgress("SMS was not sent", true, false);
                    Log.WriteLog("SMS not sent successfully:" + ret.ToString(), ELogType.trace);
                }
                else
                {
                    FeedBack.UpdateProgress("SMS was not sent", true, false);
                    Log.WriteLog("SMS not sent successfully:" + ret.ToString(), ELogType.trace);
                }
            }
        }
    }






    /// <summary>
    /// Each call to SendPanicMessageOnDifferentThread sends one panic request and reports each
    /// stage to the IPanicFeedback given to the constructor.
    /// </summary>
    public class PanicMessageManager
    {
        Context m_context;
        IPanicFeedback m_feedbackActivity;

        public PanicMessageManager(Context context, IPanicFeedback feedbackActivity)
        {
            m_context = context;
            m_feedbackActivity = feedbackActivity;
        }

        public void SendPanicMessageOnDifferentThread(DateTime dtCreated)
        {
            // Start the new thread to save the job and return.
            var thread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(SendMessage));
            // The creation time is formatted as a yyyy-MM-ddTHH:mm:ss string and passed in as the
            // thread's object parameter.
            thread.Start(dtCreated.ToString("yyyy-MM-ddTHH:mm:ss"));
        }

        /// <summary>
        /// Runs on the worker thread. It reports the sending state first, then exactly one outcome
        /// from the finally block, even when building the request throws.
        /// </summary>
        public void SendMessage(object dtCreated)
        {
            bool isSMSEnabled = false;
            bool isServerSendSuccesful = false;

            try
            {
                m_feedbackActivity.UpdateProgress("Sending panic message", false, false);

                string user = TSetupBase.User.UserID;
                string companyID = TSetupBase.User.CompanyID;

                // The address is the server URL, a colon and the port, then the PANIC path with
                // user and company as query values, joined by plain concatenation.
                string postData = TSetupBase.User.ServerURL + ":" + TSetupBase.User.ServerPort;
                postData += "/PANIC?user=" + user + "&company=" + companyID;

                string result = HttpGet(postData);

                // HttpGet returns an empty string on any error or on an empty body, so any
                // non-empty reply counts as success.
                isServerSendSuccesful = result != "";
            }
            catch (Exception exc)
            {
                AlertHandler.SendAlert(6158, "A problem occurred sending a panic message", exc, 2);
            }
            finally
            {
                // With isServerSendSuccesful true and isSMSEnabled false, the screen turns green.
                // A failed server send with isSMSEnabled false falls through to the last branch,
                // which leaves the button yellow with a retry message.
                if (isServerSendSuccesful == true && isSMSEnabled == false)
                    m_feedbackActivity.UpdateProgress("Panic message sent successfully", true, true);
                else if (isServerSendSuccesful == false && isSMSEnabled == true)
                {
                    m_feedbackActivity.UpdateProgress("SMS was sent", false, false);
                }
                else if (isServerSendSuccesful == true && isSMSEnabled == true)
                    m_feedbackActivity.UpdateProgress("Panic message was sent, SMS was also sent", false, true);
                else
                    m_feedbackActivity.UpdateProgress("Could not send panic message, double click to try again", false, false);
            }
        }

        private string HttpGet(string aAddress)
        {
            string retFromServer;
            try
            {
                WebRequest request = WebRequest.Create(aAddress);

                // 30000 ms, that is 30 seconds, for the whole request.
                request.Timeout = 30000;
                request.Method = "GET";

                WebResponse response = request.GetResponse();

                if (response == null)
                    throw new Exception("Error sending");

                Stream dataStream = response.GetResponseStream();

                if (dataStream == null)
                    throw new Exception("Error creating stream");

                StreamReader reader = new StreamReader(dataStream);

                retFromServer = reader.ReadToEnd();

                // Both branches close the response; an empty body is returned unchanged as the
                // failure marker.
                if (retFromServer == "")
                {
                    response.Close();
                    return "";
                }
                else
                    response.Close();
            }
            catch (Exception e)
            {
                // Any exception is logged and turned into an empty string, which SendMessage reads
                // as a failure.
                Log.WriteLog("An error occurred sending a panic message", ELogType.warning);
                Log.WriteErrorLog(e);

                return "";
            }

            return (retFromServer);
        }
    }
}
