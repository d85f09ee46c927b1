/*
 * Collects login details on an Android screen, checks them, and hands them back to the calling
 * activity as result extras. OnCreate fills the fields from stored user info. When all four stored
 * values are empty, the server and port fields are hidden, and OK first resolves the server from
 * the company id. OK then either resolves the server through a ResolveServerAsync run on a
 * BackgroundWorker, or validates the user through UserValidation on a BackgroundWorker and
 * finishes with Result.Ok on success. A demo path shows an HTML page from assets; when that page
 * returns Ok, fixed demo details are stored, a demo user id is fetched, data is reset and those
 * details are returned. Tapping the server or port prompt three times within about five seconds
 * fills in a default value.
 */
using System;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Security.Principal;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Net;

using Aldator.ConnectMobile4.Support;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;
using System.ComponentModel;
using Aldator.ConnectMobile4.StartUpCloseRoutines;
using System.IO;
using Environment = System.Environment;

namespace Aldator.ConnectMobile4.StartUpCloseRoutines
{
    /// <summary>
    /// The caller gets Result.Ok with userid, company, server, port and isdemo extras, or
    /// Result.Canceled with an empty intent when back is pressed.
    /// </summary>
    [Activity(Label = "Log In Details")]
    public class LogInDetails : BaseActivity
    {
        private EditText m_userId;
        private EditText m_company;
        private EditText m_server;
        private EditText m_port;
        private TextView m_serverPrompt;
        private TextView m_portPrompt;

        //Look up server and port if all details are empty
        bool m_lookUpServerAndPort;

        /// <summary>
        /// Written on the demo worker thread and read in its completion handler to decide whether
        /// to return the demo details.
        /// </summary>
        bool m_wasDemoSetUpOK = false;
        /// <summary>
        /// Created just before the validation worker starts; the worker fills in Successful and the
        /// completion handler reads it.
        /// </summary>
        UserValidation m_userVal;
        /// <summary>
        /// Holds the resolver from the last ResolveServer call so that bw_ResolveServerCompleted
        /// can read its outputs.
        /// </summary>
        private ResolveServerAsync m_resolveServer;

        protected override void OnCreate(Bundle bundle)
        {
            // Both flags are set before base.OnCreate so they already hold these values when the
            // base activity starts.
            this.CheckCache = false;
            this.IgnoreForceLogOff = true;

            base.OnCreate(bundle);

            SetContentView(Aldator.ConnectMobile4.Resource.Layout.Login);

            m_userId = (EditText)FindViewById(Aldator.ConnectMobile4.Resource.Id.txtUserId);
            m_company = (EditText)FindViewById(Aldator.ConnectMobile4.Resource.Id.txtCompanyID);
            m_server = (EditText)FindViewById(Aldator.ConnectMobile4.Resource.Id.txtServer);
            m_port = (EditText)FindViewById(Aldator.ConnectMobile4.Resource.Id.txtPort);

            m_serverPrompt = FindViewById<TextView>(Aldator.ConnectMobile4.Resource.Id.tvServerPrompt);
            m_portPrompt = FindViewById<TextView>(Aldator.ConnectMobile4.Resource.Id.tvPortPrompt);

            // With no stored user info, the form cannot be filled, so the activity shows a toast
            // and closes before any handlers are wired.
            UserInfo userInfo = Connect.Common.TSharedPrefSetupBase.GetUserFromRegistry();

            if (userInfo == null)
            {
				Toast.MakeText(this, "There was a problem with the data. Please restart your device", ToastLength.Long).Show();
				Finish();
                return;
            }

            m_userId.Text = userInfo.UserID;
			m_company.Text = userInfo.CompanyID;
			m_server.Text = userInfo.ServerURL;
			m_port.Text = userInfo.ServerPort;

            ((TextView)FindViewById(Aldator.ConnectMobile4.Resource.Id.tvServerPrompt)).Click += new System.EventHandler(tvDefServer_Click);
            ((TextView)FindViewById(Aldator.ConnectMobile4.Resource.Id.tvPortPrompt)).Click += new System.EventHandler(tvDefPort_Click);
			
			// The OK image and its surrounding layout both call ProcessOK, so a tap on either
			// submits the form.
			FindViewById<ImageView>(Aldator.ConnectMobile4.Resource.Id.imageViewOK).Click += new EventHandler(imageViewOK_Click);
			FindViewById<LinearLayout>(Aldator.ConnectMobile4.Resource.Id.linearLayout2).Click += new EventHandler(imageViewLinearLayout_Click);

            // Only when all four stored values are empty is this treated as a first-time setup.
            // Server, port and their prompts are hidden, and OK resolves them from the company id.
            // If even one value is present, the full form stays visible.
            if(userInfo.UserID == "" && userInfo.CompanyID == "" && userInfo.ServerURL == "" && userInfo.ServerPort == "")
            {
                m_lookUpServerAndPort = true;
                m_server.Enabled = false;
                m_server.Visibility = ViewStates.Invisible;
                m_port.Enabled = false;
                m_port.Visibility = ViewStates.Invisible;
                m_serverPrompt.Enabled = false;
                m_serverPrompt.Visibility = ViewStates.Invisible;
                m_portPrompt.Enabled = false;
                m_portPrompt.Visibility = ViewStates.Invisible;
            }

            // The demo button is removed from the button row every time the screen is created.
            LinearLayout ll = FindViewById<LinearLayout>(Aldator.ConnectMobile4.Resource.Id.llButtons);
			Button btnDemn = FindViewById<Button>(Aldator.ConnectMobile4.Resource.Id.btnDemo);
			ll.RemoveView(btnDemn);
		}

        #region DemoSetUp

		private void demoButton_Click(System.Object sender, System.EventArgs e)
		{
			// Choosing Yes calls SetUpDemo, which shows the demo information page.
			AndroidDialogBox.ShowDialogBox(this, "Demo", "This will initialise the app for evaluation purposes. Do you wish to proceed?", "Yes", "No", SetUpDemo);
		}

		private void SetUpDemo(object sender, DialogClickEventArgs e)
		{
            SetUpDemoProcess();
		}

		/// <summary>
		/// Reads DemoSetup.html from the app assets in full and passes it as the html and title
		/// extras to SimpleHTMLViewer with request code 0. The outcome arrives in OnActivityResult.
		/// </summary>
		private void SetUpDemoProcess()
		{
            string html;
			using(Stream stmHTML = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext.Assets.Open("DemoSetup.html"))
            {
                using(StreamReader stmRdr = new StreamReader(stmHTML))
                {
                    html = stmRdr.ReadToEnd();
                }
            }

            Android.Content.Intent intentToViewer = new Intent();
            intentToViewer.SetClass(this, typeof(SimpleHTMLViewer));

			Bundle bundle = new Bundle();
            bundle.PutString("html", html);
			bundle.PutString("title", "Demo Set Up");

			intentToViewer.PutExtras(bundle);
            StartActivityForResult(intentToViewer, 0);
		}

		/// <summary>
		/// Any Ok result, whatever its request code, starts the demo setup on a BackgroundWorker;
		/// other results do nothing.
		/// </summary>
		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
            if(resultCode == Result.Ok)
            {
                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += new DoWorkEventHandler(bw_RunDemoSetUp);
                bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunDemoSetUpFinished);
                bw.RunWorkerAsync();
            }
		}

		void bw_RunDemoSetUp(object sender, DoWorkEventArgs e)
		{
            // Sets this activity as the current context before the worker starts storage and
            // server calls.
            AppStorage.GetAppStorageInstance().ContextManager.CurrentContext = this;

            Thread.Sleep(1000);
            string errorMessage = "";

            // The flag starts true, and every failure path clears it and sets errorMessage. The
            // return statements inside try still run the finally block, so the toast and
            // Processing.Complete always happen.
            m_wasDemoSetUpOK = true;
			try
			{
			    Processing.Setup(3);
			    Processing.Update("Retrieving demo details from the server");

                // Fixed demo details are written to TSetupBase.User and to storage before the demo
                // validation call.
                UserInfo userInfo = Connect.Common.TSharedPrefSetupBase.GetUserFromRegistry();
				userInfo.ServerURL = "http://connectdemo.example";
                userInfo.ServerPort = "59876";
				userInfo.UserID = "abc";
				userInfo.CompanyID = "democorp";
                userInfo.IsDemo = true;

                TSetupBase.User = userInfo;
                Connect.Common.TSharedPrefSetupBase.SetUserInfoIntoRegistry(userInfo);

                string newUserId;
                var adminValRes = BaseHttpFuncs.AdminValidateDemo(out newUserId);
                // On EOK, the user id from the server replaces the placeholder id in storage.
                // ResetAllData must then succeed, or the setup counts as failed.
                if(adminValRes == BaseHttpFuncs.EAdminValidateResult.EOK)
                {
                    UserInfo currUserInfo = Connect.Common.TSharedPrefSetupBase.GetUserFromRegistry();
                    currUserInfo.UserID = newUserId;
                    currUserInfo.CompanyID = "democorp";
                    currUserInfo.ServerURL = "http://connectdemo.example";
                    currUserInfo.ServerPort = "59876";
                    currUserInfo.IsDemo = true;
                    Aldator.Connect.Common.TSharedPrefSetupBase.SetUserInfoIntoRegistry(currUserInfo);

                    if(!(TCommonSetup.ResetAllData()))
                    {
                        m_wasDemoSetUpOK = false;
                        errorMessage = "Could not reset all the data. Please restart your device and try again.";
                        return;
                    }
                }
                else
                {
                    m_wasDemoSetUpOK = false;
                    // The result enum's name is embedded in the message, for example "Could not
                    // set up demo: [SomeValue]".
                    errorMessage = "Could not set up demo: [" + adminValRes.ToString() + "]. Please try again later.";
                    return;
                }
            }
			catch(Exception ex)
			{
				m_wasDemoSetUpOK = false;
				errorMessage = "A problem occurred: " + ex.Message;
			}
			finally
			{
				// Runs on every path, including exceptions, so the processing display is always
				// closed. The toast is sent to the activity thread because this code runs on the
				// worker.
				Processing.Complete();
                if(!m_wasDemoSetUpOK)
                {
                    ActivitySupport.RunOnActivityThread(this, () => {
						Toast.MakeText(this, errorMessage, ToastLength.Long).Show(); 
					});
                }
			}
		}

		/// <summary>
		/// Runs after DoWork ends. It re-reads storage, which by now holds the user id from the
		/// server, and returns the details with isDemo true. On failure the screen stays open.
		/// </summary>
		private void bw_RunDemoSetUpFinished(object sender, RunWorkerCompletedEventArgs e)
		{
			if(m_wasDemoSetUpOK)
			{
				Connect.Common.UserInfo userInfoResults = Connect.Common.TSharedPrefSetupBase.GetUserFromRegistry();
				SaveDetailsAndFinish(userInfoResults.UserID, userInfoResults.CompanyID, userInfoResults.ServerPort, userInfoResults.ServerURL, true);
			}
		}

        #endregion
        #region Options Menu

		/// <summary>
		/// Resolve Server is always offered; Dev Server appears only when GeneralInfo reports a
		/// beta version.
		/// </summary>
		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			menu.Add("Resolve Server");
            if(TSetupBase.GeneralInfo.IsBetaVersion)
            {
                menu.Add("Dev Server");
            }
            return base.OnCreateOptionsMenu(menu);
		}

		public override bool OnMenuItemSelected(int featureId, IMenuItem item)
		{
			// Items are matched by their title text, so a title changed in OnCreateOptionsMenu
			// must be changed here too.
			if(item.TitleFormatted.ToString() == "Resolve Server")
			{
				TidyInput();
				ProcessLookUpServerDetails();
			}
            else if(item.TitleFormatted.ToString() == "Dev Server")
            {
                // Fills the port and server fields with fixed development values without
                // validating them.
                m_port.Text = "/connectmanager2/api/external";
                m_server.Text = "http://192.168.0.24";
            }
			return base.OnMenuItemSelected(featureId, item);
		}

        #endregion
        #region Click Events

		void imageViewLinearLayout_Click(object sender, EventArgs e)
        {
            ProcessOK();
		}

		void imageViewOK_Click(object sender, EventArgs e)
        {
            ProcessOK();
		}

        /// <summary>
        /// The Canceled result carries an empty intent, so the caller receives none of the typed
        /// details.
        /// </summary>
        public override void OnBackPressed()
        {
            base.OnBackPressed();
            Intent resultIntent = new Intent();
            SetResult(Result.Canceled, resultIntent);
            Finish();
        }

		void ProcessOK()
		{
			TidyInput();
            AddMissingHTTP();
			if(m_lookUpServerAndPort)
			{
				ProcessLookUpServerDetails();
				return;
			}
			ProcessOKAllDetailsPresent();
		}

		void AddMissingHTTPS()
		{
			string text = m_server.Text;
			bool hasHTTPS = false;
			if(text.Length >= 7)
			{
				if(text.Substring(0,7).ToLower() == "http://")
				{
					text = text.Substring(7);
				}
			}

			if(text.Length >= 8)
			{
				if(text.Substring(0,8).ToLower() == "https://")
				{
					hasHTTPS = true;
				}
			}

			if(!hasHTTPS)
			{
                m_server.Text = "https://" + text;
			}
		}

        void AddMissingHTTP()
		{
			string text = m_server.Text;
			bool hasHTTP = false;
			if(text.Length >= 7)
			{
				if(text.Substring(0,7).ToLower() == "http://")
				{
					hasHTTP = true;
				}
			}
			if(text.Length >= 8)
			{
				if(text.Substring(0,8).ToLower() == "https://")
				{
					hasHTTP = true;
				}
			}
			if(!hasHTTP)
			{
				m_server.Text = "http://" + text;
			}
		}

		/// <summary>
		/// Trims all four fields but lowercases only the user id; the company id keeps the case it
		/// was typed in.
		/// </summary>
		void TidyInput() 
		{
			m_userId.Text = m_userId.Text.Trim();
			m_company.Text = m_company.Text.Trim();
			m_server.Text = m_server.Text.Trim();
			m_port.Text = m_port.Text.Trim();

			m_userId.Text = m_userId.Text.ToLower();
		}

        /// <summary>
        /// All four fields must be filled in before a UserValidation is built and run on a worker
        /// thread; bw_ValidateUserFinished handles the result.
        /// </summary>
        void ProcessOKAllDetailsPresent()
		{
            UserInfo userInfo;
            if(!AreLogInFieldsPresent(out userInfo))
                return;

            m_userVal = new UserValidation(userInfo);

			BackgroundWorker bw = new BackgroundWorker();
			bw.DoWork += new DoWorkEventHandler(bw_ValidateUser);
			bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_ValidateUserFinished);
			bw.RunWorkerAsync();
			
		}

        /// <summary>
        /// On failure nothing happens here and the form stays open for editing.
        /// </summary>
        void bw_ValidateUserFinished(object sender, RunWorkerCompletedEventArgs e)
		{
			if(m_userVal.Successful)
                SaveDetailsAndFinish(m_userVal.UserInfo.UserID, m_userVal.UserInfo.CompanyID, m_userVal.UserInfo.ServerPort, m_userVal.UserInfo.ServerURL, false);
		}

        /// <summary>
        /// The parameters are port before serverURL, while the extras use the keys server and port;
        /// callers must pass the values in this order.
        /// </summary>
        private void SaveDetailsAndFinish(string userId, string company, string port, string serverURL, Boolean isDemo)
        {
			Bundle bundle = new Bundle();
			bundle.PutString("userid", userId);
			bundle.PutString("company", company);
			bundle.PutString("server", serverURL);
			bundle.PutString("port", port);
            bundle.PutBoolean("isdemo", isDemo);
			
			Intent resultIntent = new Intent();
            resultIntent.PutExtras(bundle);
            SetResult(Result.Ok, resultIntent);
            Finish();
        }

        /// <summary>
        /// RunAsync blocks until the server check ends, so it runs here on the worker thread. If it
        /// throws, Processing.Complete still runs and Successful stays false, so the form stays
        /// open.
        /// </summary>
        void bw_ValidateUser(object sender, DoWorkEventArgs e)
		{
            try
			{
				Processing.Setup(3);
				Processing.Update("Validating user");
                m_userVal.RunAsync();
			}
			finally
			{
				Processing.Complete();
			}
		}

		/// <summary>
		/// Only the user id and company are required. If both server and port already hold values,
		/// the user must confirm before they are overwritten; otherwise the server is resolved at
		/// once.
		/// </summary>
		void ProcessLookUpServerDetails()
		{
			UserInfo userInfo;
            if(!AreServerLookUpFieldsPresent(out userInfo))
                return;

            if(m_server.Text != "" && m_port.Text != "")
            {
                AndroidDialogBox.ShowDialogBox(this, "Resolve Server", "Resolving the server may overwrite the existing values - do you wish to continue?", "Yes", "No", UserChoseToResolveServer);
                return;
            }

            ResolveServer();
		}

		private void UserChoseToResolveServer(object sender, DialogClickEventArgs e)
		{
            ResolveServer();
		}

        /// <summary>
        /// The resolver uses the company text as it is when this is called. Its bw_DoWork runs on
        /// the worker thread, and bw_ResolveServerCompleted runs when it ends.
        /// </summary>
        private void ResolveServer()
		{
            m_resolveServer = new ResolveServerAsync(m_company.Text);
			BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(m_resolveServer.bw_DoWork);
			bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_ResolveServerCompleted);
			bw.RunWorkerAsync();
		}

		/// <summary>
		/// Even a failed resolve shows the fields again and ends lookup mode, so the next OK goes
		/// through full validation. Resolved values are copied into the fields only on success.
		/// </summary>
		void bw_ResolveServerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
            m_lookUpServerAndPort = false;
            m_server.Enabled = true;
            m_server.Visibility = ViewStates.Visible;
            m_port.Enabled = true;
            m_port.Visibility = ViewStates.Visible;
            m_serverPrompt.Enabled = true;
            m_serverPrompt.Visibility = ViewStates.Visible;
            m_portPrompt.Enabled = true;
            m_portPrompt.Visibility = ViewStates.Visible;

            if(m_resolveServer != null && m_resolveServer.Successful)
            {
                m_server.Text = m_resolveServer.ServerAddress;
                m_port.Text = m_resolveServer.ServerPort;
            }
		}

		/// <summary>
		/// Starts from stored user info, so its other properties are kept, and overwrites the four
		/// login values with trimmed text. A missing user id or company is listed in a message box
		/// and the method returns false.
		/// </summary>
		private bool AreServerLookUpFieldsPresent(out UserInfo userInfo)
		{
            userInfo = Aldator.Connect.Common.TSharedPrefSetupBase.GetUserFromRegistry();
        
            userInfo.UserID = m_userId.Text.Trim();
            userInfo.CompanyID = m_company.Text.Trim();
            userInfo.ServerURL = m_server.Text.Trim();
            userInfo.ServerPort = m_port.Text.Trim();

			List<string> sTexts= new List<string>();
            if(userInfo.UserID == "")
            {
                sTexts.Add("User Id");
            }
            if(userInfo.CompanyID == "")
            {
                sTexts.Add("Company");
            }

            if(sTexts.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("Please fill in the following blank fields:");
                sb.Append(Environment.NewLine);
                foreach(string s in sTexts)
                {
                    sb.Append(s);
                    sb.Append(Environment.NewLine);
                }
                MessageBox.Show(sb.ToString(), "Fill in missing fields");
                return false;
			}

			return true;
		}

		/// <summary>
		/// Same as AreServerLookUpFieldsPresent, but all four fields are required. If only the port
		/// is blank, the message lists just "Server Port".
		/// </summary>
		private bool AreLogInFieldsPresent(out UserInfo userInfo)
		{
			userInfo = Aldator.Connect.Common.TSharedPrefSetupBase.GetUserFromRegistry();

            userInfo.UserID = m_userId.Text.Trim();
			userInfo.CompanyID = m_company.Text.Trim();
			userInfo.ServerURL = m_server.Text.Trim();
			userInfo.ServerPort = m_port.Text.Trim();

			List<string> sTexts= new List<string>();
            if(userInfo.UserID == "")
            {
                sTexts.Add("User Id");
            }
            if(userInfo.CompanyID == "")
            {
                sTexts.Add("Company");
            }
            if(userInfo.ServerURL == "")
            {
                sTexts.Add("Server Address");
            }
            if(userInfo.ServerPort == "")
            {
                sTexts.Add("Server Port");
            }

            if(sTexts.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("Please fill in the following blank fields:");
                sb.Append(Environment.NewLine);
                foreach(string s in sTexts)
                {
                    sb.Append(s);
                    sb.Append(Environment.NewLine);
                }
                MessageBox.Show(sb.ToString(), "Fill in missing fields");
                return false;
            }

            return true;
		}

        #endregion

        #region Version Press
        /// <summary>
        /// The first tap starts a waiter thread that clears the count after five seconds. Taps 1
        /// and 2 raise the count to 2, and every later tap in that window sets the default port
        /// without counting further.
        /// </summary>
        int m_noPortClicks = 0;
		Thread m_portClickWaiter = null;
		void PortClickWaiter()
		{
			Thread.Sleep(5000);
			m_noPortClicks = 0;
			m_portClickWaiter = null;
		}

		void tvDefPort_Click(object sender, EventArgs e)
		{
			if(m_noPortClicks >= 2)
			{
                m_port.Text = "19876";
				Toast.MakeText(this, "Default port set", ToastLength.Long).Show();
				return;
			}

			m_noPortClicks++;
			if(m_portClickWaiter == null)
			{
				ThreadStart ts = new ThreadStart(PortClickWaiter);
				m_portClickWaiter = new Thread(ts);
				m_portClickWaiter.Start();
			}
		}

		/// <summary>
		/// Works like the port counter: once two taps fall within the five-second window, each
		/// further tap sets the default server.
		/// </summary>
		int m_noServerClicks = 0;
		Thread m_serverClickWaiter = null;
		void ServerClickWaiter()
		{
			Thread.Sleep(5000);
			m_noServerClicks = 0;
			m_serverClickWaiter = null;
		}

		void tvDefServer_Click(object sender, EventArgs e)
		{
			if(m_noServerClicks >= 2)
			{
                m_server.Text = "http://connect.example";
				Toast.MakeText(this, "Default server set", ToastLength.Long).Show();
				return;
			}

			m_noServerClicks++;
			if(m_serverClickWaiter == null)
			{
				ThreadStart ts = new ThreadStart(ServerClickWaiter);
				m_serverClickWaiter = new Thread(ts);
				m_serverClickWaiter.Start();
			}
		}
        #endregion

        /// <summary>
        /// Resolves the server address and port for one company id. The public results keep their
        /// defaults of empty strings and false unless ResolveCompanyServer returns.
        /// </summary>
        private class ResolveServerAsync
        {
            string m_companyId;

			public ResolveServerAsync(string companyId)
            {
                m_companyId = companyId;
            }

            private bool m_successful = false;
            public bool Successful
            {
                get { return m_successful; }
                private set { m_successful = value; }
            }

            string m_serverAddress = "";
            public string ServerAddress
            {
                get { return m_serverAddress; }
                private set { m_serverAddress = value; }
            }

            string m_serverPort = "";
            public string ServerPort
            {
                get { return m_serverPort; }
                private set { m_serverPort = value; }
            }

            /// <summary>
            /// Runs on the BackgroundWorker thread. The outputs are copied into the properties only
            /// after the call returns, and Processing.Complete runs even if the call throws.
            /// </summary>
            internal void bw_DoWork(object sender, DoWorkEventArgs e)
            {
                try
                {
                    Processing.Setup(3);
                    var serverIp = "";
                    var serverPort = "";
                    var successful = false;
                    Aldator.Connect.Common.ServerCommunication.InitialSetUp.ResolveCompanyServer(m_companyId, out serverIp, 
                                                                                                    out serverPort, out successful);

                    ServerAddress = serverIp;
                    ServerPort = serverPort;
                    Successful = successful;
                }
                finally
                {
                    Processing.Complete();
                }
            }
        }
    }

    /// <summary>
    /// Pairs one UserInfo with the outcome of its server validation; Successful stays false until
    /// RunAsync finishes with a passing check.
    /// </summary>
    public class UserValidation
    {
        UserInfo m_userInfo;
        public UserInfo UserInfo
        {
            get { return m_userInfo; }
            private set { m_userInfo = value; }
        }

        bool m_successful = false;
        public bool Successful
        {
            get { return m_successful; }
            private set { m_successful = value; }
        }

        public UserValidation(UserInfo userInfo)
        {
            m_userInfo = userInfo;
        }

		/// <summary>
		/// Runs the check synchronously and stores its result.
		/// </summary>
		public void RunAsync()
		{
			Successful = ValidateData(m_userInfo);
		}

        /// <summary>
        /// Checks the stored user info instead of a given one. If any of the four values is empty,
        /// it shows a message and returns false without contacting the server.
        /// </summary>
        public static Boolean ValidateData()
        {
			UserInfo uInfo = Connect.Common.TSharedPrefSetupBase.GetUserFromRegistry();
			
            if(uInfo.CompanyID == "" || uInfo.ServerPort == "" || uInfo.UserID == "" || uInfo.ServerURL == "")
			{
				MessageBox.Show("Some fields are missing", "Fill in missing fields.");
				return false;
			}

			return ValidateData(uInfo);
		}

        /// <summary>
        /// Returns the result of TCommonSetup.ValidateOnServer, which is passed a new
        /// TStartUpInterfaceInstance and the company, user id, URL and port in that order.
        /// </summary>
        public static Boolean ValidateData(UserInfo userInfo)
		{

            if(!(TCommonSetup.ValidateOnServer(new TStartUpInterfaceInstance(), 
                                               userInfo.CompanyID, 
                                               userInfo.UserID,
				                               userInfo.ServerURL,
				                               userInfo.ServerPort)))
			{
				return false;
			}
            return true;
		}
	}
}
