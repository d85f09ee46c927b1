/*
 * Runs the launcher screen that takes a device from start-up to a logged-in session. OnCreate
 * closes duplicate launcher copies of the task, checks the app version and runtime permissions,
 * and then shows either a set-up prompt or the stored user's name and company logo, starting the
 * login at once when the last session is still current. A login passes through an optional
 * stale-data reset dialog and an optional EULA screen before PostLogIn runs on a background
 * thread. PostLogIn reports back through UpdateProgress and PostLogIn_PostLogInFinish, which opens
 * the next screen or shows the error. The static m_logInInProgress flag blocks taps and menu use
 * while a login runs, and OnActivityResult routes the set-up, EULA, admin-code and signature
 * screens back by request code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.Preferences;
using Aldator.Common.Permissions;
using Aldator.Common.DataStorage;
using Aldator.Common;
using Aldator.Connect.Common.GPS;
using Aldator.ConnectMobile4.Support;
using Aldator.ConnectMobile4.Panic;
using Aldator.ConnectMobile4.UserProtection;
using Aldator.ConnectMobile4.Signature;
using Android.Content.PM;

namespace Aldator.ConnectMobile4.StartUpCloseRoutines
{
    [Activity(Label = "Connect Enterprise", MainLauncher = true, AlwaysRetainTaskState = true)]     
    public class LogInActivity : BaseActivity, IPostLogInCaller
    {
        /// <summary>
        /// True only when a full set of user and server details exists, so a tap on the logo may
        /// start a login. It stays false if the permission check fails or set-up is incomplete.
        /// </summary>
        private bool m_logInOk;
        /// <summary>
        /// Filled from UpgradeRequestManager in OnCreate. When false, taps only show an upgrade
        /// toast and no automatic login is started.
        /// </summary>
        private bool m_logInAllowed = true;
        /// <summary>
        /// Static, so every instance of this activity sees the same value. It is set when DoLogIn
        /// starts and cleared on each finish, failure or EULA refusal path. OnDestroy copies it
        /// into the "LOG_IN_INPROGRESS" preference.
        /// </summary>
        public static bool m_logInInProgress=false;
        private TextView m_feedback = null;
        /// <summary>
        /// Set when any of the four required user fields is empty. It disables most menu items and
        /// changes how the user-name view is reset after the details screen returns.
        /// </summary>
        private bool m_isInitialSetUp;
        /// <summary>
        /// Kept so that OnDestroy can recycle the logo bitmap returned by LogoSupport.
        /// </summary>
        private Bitmap m_logoBitmap;
        /// <summary>
        /// Holds the running PostLogIn so that its ErrorMsg can be read when a failed login reports
        /// back.
        /// </summary>
        private PostLogIn m_pLogIn;

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
        }

        /// <summary>
        /// Returns false after calling Finish when this instance should not go on. That happens
        /// when it sits above other activities in its task and was started from the launcher with
        /// ACTION_MAIN, or when it has no intent at all. If it is not the task root but was started
        /// some other way, it still returns true.
        /// </summary>
        private bool CheckStackStatus()
        {
            if (!IsTaskRoot)
            {
                if(this.Intent != null)
                {
                    Intent intent = Intent;
                    String action = intent.Action;

                    // Both the Android log and the app log record the launch details, so the
                    // decision can be traced.
                    Android.Util.Log.Debug("Connect Mobile", "LoginActivity.CheckStackStatus IsTaskRoot = false");
                    Android.Util.Log.Debug("Connect Mobile", "LoginActivity.CheckStackStatus this.Intent.HasCategory(Intent.CategoryLauncher) = " + Intent.HasCategory(Intent.CategoryLauncher));
                    Android.Util.Log.Debug("Connect Mobile", "LoginActivity.CheckStackStatus string.IsNullOrEmpty(this.Intent.Action) = " + string.IsNullOrEmpty(Intent.Action));
                    Android.Util.Log.Debug("Connect Mobile", "LoginActivity.CheckStackStatus action == Intent.ActionMain = " + Intent.ActionMain);
                    Android.Util.Log.Debug("Connect Mobile", "LoginActivity.CheckStackStatus intent.Flags.HasFlag(ActivityFlags.ResetTaskIfNeeded) = " + intent.Flags.HasFlag(ActivityFlags.ResetTaskIfNeeded));
                    Log.WriteLog("LoginActivity.CheckStackStatus IsTaskRoot = false", ELogType.eLogForceLog);
                    Log.WriteLog("LoginActivity.CheckStackStatus this.Intent.HasCategory(Intent.CategoryLauncher) = " + Intent.HasCategory(Intent.CategoryLauncher), ELogType.eLogForceLog);
                    Log.WriteLog("LoginActivity.CheckStackStatus string.IsNullOrEmpty(this.Intent.Action) = " + string.IsNullOrEmpty(Intent.Action), ELogType.eLogForceLog);
                    Log.WriteLog("LoginActivity.CheckStackStatus action == Intent.ActionMain = " + Intent.ActionMain, ELogType.eLogForceLog);
                    Log.WriteLog("LoginActivity.CheckStackStatus intent.Flags.HasFlag(ActivityFlags.ResetTaskIfNeeded) = " + intent.Flags.HasFlag(ActivityFlags.ResetTaskIfNeeded), ELogType.eLogForceLog);

                    // Matches a launcher tap that lands on an existing task. Finishing here leaves
                    // the activity already underneath on screen instead of stacking a second login
                    // screen.
                    if (Intent.HasCategory(Intent.CategoryLauncher) && !string.IsNullOrEmpty(Intent.Action) && action == Intent.ActionMain)
                    {
                        Log.WriteLog("LoginActivity.CheckStackStatus finish()", ELogType.eLogForceLog);
                        this.Finish();
                        return false;
                    }
                }
                else
                {
                    this.Finish();
                    return false;
                }
            }
            else
            {
                Log.WriteLog("LoginActivity.CheckStackStatus IsTaskRoot = true", ELogType.eLogForceLog);

                Aldator.Connect.Common.NoInstancesManager.LogNim();

            }

            return true;
        }

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                // These BaseActivity flags are set before base.OnCreate, so they are already in
                // place while the base setup runs.
                CheckCache = false;
                IgnoreForceLogOff = true;
                base.OnCreate(bundle);

                // OnCreate stops here when CheckStackStatus has already finished this instance, so
                // no layout or start-up work is done.
                if (!CheckStackStatus())
                {
                    return;
                }

                OnStartUp.Go(this);

                Aldator.Connect.JobLibrary.UpgradeRequestManager.CheckVersion();
                // The version check runs before the layout is built, so that m_logInAllowed is
                // known when the automatic login and the upgrade message are decided below.
                m_logInAllowed = Aldator.Connect.JobLibrary.UpgradeRequestManager.IsLogInAllowed();

                SetContentView(Resource.Layout.Login);

                m_feedback = FindViewById<TextView>(Resource.Id.feedback);

                var image = (ImageView)FindViewById(Resource.Id.imageViewLogIn);
                // The logo image and the whole layout share one handler, so a tap anywhere on the
                // screen starts the login.
                image.Click += logInImageView_Click;

                LinearLayout logInLayout = FindViewById<LinearLayout>(Resource.Id.logInLayout);
                logInLayout.Click += logInImageView_Click;

                // OnRequestPermissionsResult sets the "IsReload" extra when it restarts this
                // activity after every required permission is granted.
                bool isReload = Intent.HasExtra("IsReload");


                // Everything that reads stored user data is inside this branch. If the check
                // fails, m_logInOk stays false and the screen stays inert until the permission
                // result callback restarts the activity.
                if (PermissionManager.FullPermissionCheck(this, isReload, GPSManager.IsGPSEnabled.IsGPSAllowed()))
                {
                    m_logInOk = true;

                    TextView userNameView = FindViewById<TextView>(Resource.Id.UserName);

                    if (!Connect.Common.TSetupBase.Database.VerifySystemDatabase())
                    {
                        // A system database that fails verification causes all stored set-up
                        // values to be wiped. The user then falls into the initial set-up branch
                        // below, because the fields read next are empty.
                        Connect.Common.TSharedPrefSetupBase.ClearAllValues();
                    }

                    Connect.Common.UserInfo info = Connect.Common.TSharedPrefSetupBase.GetUserFromRegistry();


                    // This stays true in the set-up branch, so a first run never logs in
                    // automatically.
                    bool haveToCheckUser = true;

                    // The check compares against the empty string, so every one of the four fields
                    // must be non-empty for the stored user to count as set up.
                    if (info.UserID == "" || info.CompanyID == "" || info.ServerPort == "" || info.ServerURL == "")
                    {
                        m_logInOk = false;

                        m_isInitialSetUp = true;

                        userNameView.Text = "Please tap here to set up";

                        userNameView.SetTextSize(Android.Util.ComplexUnitType.Sp, 40);
                        // In set-up mode only, tapping the name opens the details screen directly,
                        // since DisplaySetUp finds no user ID.
                        userNameView.Click += new EventHandler(userNameView_Click);

                        if (File.Exists(Connect.Common.TSetupBase.Files.CompanyLogo))
                        {
                            // An old company logo is removed so that DisplayCompanyLogo does not
                            // show a logo from a previous set-up.
                            File.Delete(Connect.Common.TSetupBase.Files.CompanyLogo);
                        }
                    }
                    else
                    {

                        // DoWeNeedToLogIn also stores its answer in the "LogIn.DoLogIn" preference
                        // as a side effect.
                        haveToCheckUser = DoWeNeedToLogIn();

                        string userName = "";
                        bool isUserId = false;

                        try
                        {
                            isUserId = false;
                            // A failure while reading FullName.Value is caught and the user ID is
                            // shown instead. An empty full name falls back to the user ID in the
                            // same way.
                            userName = info.FullName.Value;
                        }
                        catch (Exception)
                        {
                            isUserId = true;
                            userName = info.UserID;
                        }

                        if (userName == "")
                        {
                            isUserId = true;

                            userName = info.UserID;
                        }

                        userNameView.Text = userName;

                        FitUserNameToOneLine(userNameView, isUserId);
                    }

                    DisplayCompanyLogo();

                    // This gives an automatic login when the session is still current, for example
                    // the app left on StartScreen earlier today. CheckTimeSinceLastRun may still
                    // show the reset dialog before the login starts.
                    if (!haveToCheckUser && m_logInAllowed)
                    {
                        CheckTimeSinceLastRun();
                    }

                    // The flag is cleared only after DoWeNeedToLogIn has read it above. A forced
                    // log-off therefore makes this start-up require a login, and later start-ups
                    // no longer see the flag.
                    AppStorage.GetAppStorageInstance().ForceLogOffCalled = false;

                    if (!m_logInAllowed)
                    {
                        DisplayUpgradeMessage();
                    }

                    // Logout reasons are not shown on a first-time set-up screen.
                    if (!m_isInitialSetUp)
                    {
                        DisplayLogOutReason();
                    }
                }
            } catch (Exception err)
            {
                Toast.MakeText(this, "A problem occurred opening Connect Mobile. Please contact support. Details : " + err.Message, ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Shows a logout message only for the LowBattery and Idle reasons. Other reasons show
        /// nothing.
        /// </summary>
        private void DisplayLogOutReason()
        {
            try
            {
                LogOutReason logOutReason = AppStatusManager.GetLogOutReason();

                if (logOutReason == LogOutReason.LowBattery || logOutReason == LogOutReason.Idle)
                {
                    DateTime? logOutDT = AppStatusManager.GetLogOutDT();

                    // The message is skipped when the logout time is from an earlier day. If no
                    // time was stored, the message is still shown.
                    if (logOutDT != null)
                    {
                        if (logOutDT.Value.Date != TConverting.GetCurrentDT().Date)
                        {
                            return;
                        }
                    }


                    TextView reasonText = FindViewById<TextView>(Resource.Id.LogOutMessage);


                    if (reasonText != null)
                    {
                        if (logOutReason == LogOutReason.LowBattery)
                        {
                            reasonText.Text = "You were logged out because the battery level was too low";
                        }
                        else if (logOutReason == LogOutReason.Idle)
                        {
                            reasonText.Text = "You were logged out because the app was idle";
                        }
                    }
                    else
                    {
                        Log.WriteLog("Cannot display logout reason", ELogType.eLogForceLog);
                    }
                }
            }
            catch (Exception err)
            {
                Aldator.Connect.Common.AlertHandler.SendAlert(6660, "A problem occurred displaying the log out reason", err, Connect.Common.AlertLevel.Medium);
            }
        }

        private void DisplayUpgradeMessage()
        {
            AndroidDialogBox.ShowMessageBox(this, "Upgrade", "This version of Connect Mobile is out of date. You must upgrade from Google Play before logging in", "OK");
        }

        /// <summary>
        /// AdjustTextViewText shrinks the name's text until it fits on one line. It waits 500 ms
        /// first and then changes the size in steps of 10. The isUserId argument is not read here.
        /// </summary>
        private void FitUserNameToOneLine(TextView userNameView, bool isUserId)
        {
            List<TextView> texts = new List<TextView>();
            texts.Add(userNameView);
            AdjustTextViewText adjText = new AdjustTextViewText(texts, this);
            adjText.MSInitialPause = 500;
            adjText.Step = 10;
            adjText.FitToOneLine = true;
            adjText.Go();
        }

        protected override void OnPause()
        {
            // The progress callback is detached while the screen is hidden and attached again in
            // OnResume. Stale feedback text is cleared at the same time.
            PostLogIn.UnAssignOverrideEvent();

            if (m_feedback != null)
            {
                m_feedback.SetText("", TextView.BufferType.Normal);
            }

            base.OnPause();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // While the activity is in the foreground, PostLogIn progress messages are sent to
            // UpdateProgress.
            PostLogIn.AssignOverrideEvent(new PostLogIn.ProcessingOverrideDel(UpdateProgress));

        }

        /// <summary>
        /// Shows each progress message from PostLogIn in the feedback text view, if that view was
        /// found.
        /// </summary>
        public void UpdateProgress(ProcessingArgs args)
        {
            if (m_feedback != null)
            {
                m_feedback.SetText(args.Message, TextView.BufferType.Normal);
            }
        }

        /// <summary>
        /// Returns false, so that no new login check is needed, only when no forced log-off was
        /// flagged, a last-viewed activity and its time are stored, that time is today, and the
        /// activity is neither the login screen nor the details screen. Any exception gives true.
        /// For example, "Aldator.ConnectMobile4.StartScreen" viewed today gives false.
        /// </summary>
        private bool DoWeNeedToLogIn()
        {
            bool retVal = true;

            try
            {
                if (!AppStorage.GetAppStorageInstance().ForceLogOffCalled)
                {
                    AppStorage appStorage = AppStorage.GetAppStorageInstance();

                    string lastActivityValue = appStorage.SharedPreferencesManager.GetString("Activity.LastViewed", "");

                    if (lastActivityValue != "")
                    {
                        string lastActivityDT = appStorage.SharedPreferencesManager.GetString("Activity.LastViewed.DT", "");

                        if (lastActivityDT != "")
                        {
                            if (TConverting.ToDateTime(lastActivityDT).Date == TConverting.GetCurrentDT().Date)
                            {
                                // Keeps the part after the last dot. For example,
                                // "Aldator.ConnectMobile4.StartScreen" gives "StartScreen". With
                                // no dot, LastIndexOf returns -1, so the whole value is kept.
                                string activityName = lastActivityValue.Substring(lastActivityValue.LastIndexOf(".") + 1);

                                if (activityName.ToLower() != "loginactivity" && activityName.ToLower() != "logindetails")
                                {
                                    retVal = false;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                Aldator.Connect.Common.AlertHandler.SendAlert(5933, "A problem occurred checking whether log in is needed", err, Connect.Common.AlertLevel.Medium);

                retVal = true;
            }

            // The result is saved in shared preferences under "LogIn.DoLogIn" on every path,
            // including the error path.
            AppStorage.GetAppStorageInstance().SharedPreferencesManager.PutBool("LogIn.DoLogIn", retVal);

            return retVal;
        }

        void userNameView_Click(object sender, EventArgs e)
        {
            DisplaySetUp();
        }

        public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
        {
            try
            {
                // The Details item always stays enabled. It goes through the admin-code check once
                // a user exists.
                var item = menu.Add("Details");
                
                item = menu.Add("Send System DB");

                // "Server Status" is added only when the stored status string is longer than 8
                // characters.
                if (Connect.Common.TSetupBase.User != null)
                {
                    string serverStatus = Connect.Common.TSetupBase.User.ServerStatus;

                    if (serverStatus != null && serverStatus.Length > 8)
                    {
                        // This Add result is not assigned to item. The disable step below
                        // therefore applies to "Send System DB", which was added just before.
                        menu.Add("Server Status");
                    }
                }


                // During initial set-up, Send System DB, Send Log, Send Android Log and Reset
                // System DB are disabled. Details and About stay usable.
                if (m_isInitialSetUp)
                {
                    item.SetEnabled(false);
                }

                item = menu.Add("Send Log");

                if (m_isInitialSetUp)
                {
                    item.SetEnabled(false);
                }


                item = menu.Add("Send Android Log");

                if (m_isInitialSetUp)
                {
                    item.SetEnabled(false);
                }

                item = menu.Add("Reset System DB");

                if (m_isInitialSetUp)
                {
                    item.SetEnabled(false);
                }

                item = menu.Add("About");

            }
            catch (Exception e)
            {
                Aldator.Connect.Common.AlertHandler.SendAlert(6517, "A problem occurred in LogInActivity.OnCreateOptionsMenu", e, Connect.Common.AlertLevel.Medium);
            }

            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Matches items by their title text, so any title changed in OnCreateOptionsMenu must be
        /// changed here too. While a login runs, every item only shows a toast.
        /// </summary>
        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            if (m_logInInProgress)
            {
                Toast.MakeText(this, "Connect Mobile is logging in - cannot use the menu.", ToastLength.Long).Show();
            }
            else
            {
                switch (item.TitleFormatted.ToString())
                {
                    case "Server Status":
                        ViewServerStatus();
                        break;
                    case "Details":
                        DisplaySetUp();
                        break;
                    case "Send System DB":
                        Connect.Common.Support.SendDatabaseToServer sendDB = new Connect.Common.Support.SendDatabaseToServer();
                        sendDB.SendDBToServer(true, false, true, true);
                        break;
                    case "Send Log":
                        SendLogManager sendLog = new SendLogManager();
                        sendLog.SendLog(true);
                        break;
                    case "Send Android Log":
                        CrashDumpManager.ReadAndSendAndroidLog(AndroidLogReason.UserChoseToSendLog);
                        break;
                    case "Reset System DB":
                        // Request code 45 makes OnActivityResult delete the system database file
                        // when the admin code is accepted.
                        this.CallAdminCodeActivity(45, "Reset System DB?");
                        break;
                    case "Show EULA":
                        ShowEULA();
                        break;
                    case "About":
                        ShowAbout();
                        break;
                }
            }

            return base.OnMenuItemSelected(featureId, item);
        }

        private void ViewServerStatus()
        {
            Support.DebugMethods.ViewSystemStatusInBrowser(this);
        }

        private void ShowAbout()
        {
            Intent intent = new Intent();

            intent.SetClass(this, typeof(AboutActivity));

            StartActivity(intent);
        }

        /// <summary>
        /// With no stored user ID, the details screen opens directly. Otherwise an admin code is
        /// required first: request code 44, whose OK result opens the details screen.
        /// </summary>
        private void DisplaySetUp()
        {
            Connect.Common.UserInfo userInfo = Aldator.Connect.Common.TSharedPrefSetupBase.GetUserFromRegistry();

            if (userInfo.UserID == null || userInfo.UserID == "")
            {
                DisplaySetUpDo();
            }
            else
            {
                this.CallAdminCodeActivity(44, "Please enter admin code");
            }

        }

        /// <summary>
        /// Starts the AdminCode screen with the prompt text as the "prompt" extra. The result comes
        /// back to OnActivityResult under the given request code.
        /// </summary>
        private void CallAdminCodeActivity(int requestCode, string prompt)
        {
            Intent intent = new Intent();

            Bundle bund = new Bundle();
            bund.PutString("prompt", prompt);

            intent.PutExtras(bund);


            intent.SetClass(this, typeof(AdminCode));
            this.StartActivityForResult(intent, requestCode);
        }

        private void DisplaySetUpDo()
        {
            Intent intent = new Intent();

            intent.SetClass(this, typeof(LogInDetails));
            // Request code 42 brings the entered details back to
            // ProcessOnActivityResultDisplaySetUp.
            this.StartActivityForResult(intent, 42);
        }

        private void DisplayCompanyLogo()
        {
            // Does nothing once the activity is finishing, such as after CheckStackStatus has
            // closed it.
            if (IsFinishing)
                return;

            CheckIfOldLogosNeedClearing();

            LogoSupport logoSupport = new LogoSupport(ViewSupport.GetOrientation(this), this.WindowManager.DefaultDisplay, this, Resource.Drawable.logo1);
            // The bitmap is kept in m_logoBitmap so that OnDestroy can recycle it.
            m_logoBitmap = logoSupport.ShowLogo(FindViewById<ImageView>(Resource.Id.imageLogo));

            // When LogoSupport fell back to the built-in logo, the welcome text is set to
            // "Welcome".
            if (logoSupport.WasConnectLogoUser)
            {
                FindViewById<TextView>(Resource.Id.welcomeTextView).Text = "Welcome";
            }

        }

        /// <summary>
        /// A one-time clean-up of cached logos. It is tracked by a boolean flag in the default
        /// shared preferences. If clearing throws, the flag is not written and the clean-up is
        /// tried again on the next call.
        /// </summary>
        private void CheckIfOldLogosNeedClearing()
        {
            try
            {
                string key = "Connect.logo.cleared2";

                ISharedPreferences preferenceManager =  PreferenceManager.GetDefaultSharedPreferences(this);

                if (!preferenceManager.GetBoolean(key, false))
                {
                    LogoSupport.ClearCachedLogos("connect");

                    ISharedPreferencesEditor editor = preferenceManager.Edit();

                    editor.PutBoolean(key, true);

                    editor.Commit();
                }
            }
            catch (Exception e)
            {
                Aldator.Connect.Common.AlertHandler.SendAlert(6330, "A problem occurred checking for old logos", e, Connect.Common.AlertLevel.Medium);
            }        
        }

        protected override void OnDestroy()
        {
            // The static in-progress flag is saved before the activity is torn down.
            ISharedPreferencesEditor edit = PreferenceManager.GetDefaultSharedPreferences(this).Edit();
            edit.PutBoolean("LOG_IN_INPROGRESS", m_logInInProgress);
            edit.Commit();

            if (m_logoBitmap != null)
            {
                // Recycling frees the bitmap's pixel memory at once, and nulling the field means
                // it is never recycled twice.
                m_logoBitmap.Recycle();
                m_logoBitmap = null;
            }

            base.OnDestroy();
        }

        void logInImageView_Click(object sender, EventArgs e)
        {
            // The checks run in order: first the upgrade block, then a login already running, then
            // m_logInOk. During set-up or after a failed permission check, a tap does nothing.
            if (!m_logInAllowed)
            {
                Toast.MakeText(this, "You must upgrade before you can log in", ToastLength.Short).Show();

                return;
            }

            if (m_logInInProgress)
            {
                Toast.MakeText(this, "Connect Mobile is logging in - please be patient.", ToastLength.Long).Show();
            }
            else
            {
                if (m_logInOk)
                {
                    if (sender is ImageView)
                    {
                        // The soft keyboard is hidden using the window token of whichever view was
                        // tapped.
                        SipManager.HideSIP(this, ((ImageView)sender).WindowToken);
                    }
                    else if (sender is LinearLayout)
                    {
                        SipManager.HideSIP(this, ((LinearLayout)sender).WindowToken);
                    }

                    CheckTimeSinceLastRun();

                }
            }
        }

        /// <summary>
        /// The in-progress flag is set before the EULA branch, so taps stay blocked while the EULA
        /// is shown. Accepting the EULA comes back through request code 43 and calls
        /// DoLogIn(false).
        /// </summary>
        private void DoLogIn(bool checkUser)
        {
            m_logInInProgress = true;

            if (TCommonSetup.GetShowEULA())
            {
                ShowEULA();
            }
            else
            {
                // Pins the screen to its current orientation while the background login runs, so a
                // rotation does not recreate the activity mid-login. A failed login sets it back
                // to Sensor.
                this.RequestedOrientation = ViewSupport.GetOrientation(this);
                
                // PostLogIn is given this activity as both the shared current context and its
                // caller. Its Go method runs on a new thread, and the outcome arrives through
                // PostLogIn_PostLogInFinish.
                AppStorage.GetAppStorageInstance().ContextManager.CurrentContext = this;

                m_pLogIn = new PostLogIn(this);
                m_pLogIn.DoesUserNeedToBeChecked = checkUser;
                new System.Threading.Thread(new System.Threading.ThreadStart(m_pLogIn.Go)).Start();
            }
        }

        private void ShowEULA()
        {
            string html;
            // The EULA is read from the "EULA.html" app asset through the shared current context.
            // It is passed to SimpleHTMLViewer as an HTML string, with back navigation disabled.
            using (Stream stream = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext.Assets.Open("EULA.html"))
            using (StreamReader reader = new StreamReader(stream))
                html = reader.ReadToEnd();

            Intent intent = new Intent();
            intent.SetClass(this, typeof(SimpleHTMLViewer));

            Bundle bundle = new Bundle();
            bundle.PutString("html", html);
            bundle.PutString("title", "EULA");
            bundle.PutBoolean("disableback", true);

            intent.PutExtras(bundle);

            this.StartActivityForResult(intent, 43);
        }

        private void CheckTimeSinceLastRun()
        {
            // Both answers to the dialog lead to DoLogIn(true). "Yes" first wipes the system and
            // company databases and resets the stored server and local settings.
            if (Connect.Common.TSharedPrefSetupBase.Local.LastRunTooLongAgo)
            {
                AndroidDialogBox.ShowDialogBox(this, "Reset Data", "Connect Mobile has not been used for a long time. It is recommended that the data is reset. Do you wish to do this?", "Yes", "No", UserChoseToReset, UserChoseNotToReset);
            }
            else
            {
                this.DoLogIn(true);
            }
        }

        private void UserChoseToReset(object sender, DialogClickEventArgs e)
        {
            Connect.Common.TSetupBase.Database.SystemDatabase.DeleteSystemDatabase();
            Connect.Common.TSetupBase.Database.CompanyDatabases.DeleteAll();

            Connect.Common.TSharedPrefSetupBase.Server.ResetAll();
            Connect.Common.TSharedPrefSetupBase.Local.ResetAll();

            DoLogIn(true);
        }

        private void UserChoseNotToReset(object sender, DialogClickEventArgs e)
        {
            DoLogIn(true);
        }

        private void UserChoseToExit(object sender, DialogClickEventArgs e)
        {
            Intent data = new Intent();

            SetResult(Result.Canceled, data);

            Finish();
        }

        private void UserChoseNotToExit(object sender, DialogClickEventArgs e)
        {
            
        }

        /// <summary>
        /// Called back by PostLogIn when its login ends. Every path clears m_logInInProgress,
        /// including the exception path, so the user can try again.
        /// </summary>
        public void PostLogIn_PostLogInFinish(bool ok)
        {
            try
            {
                if (ok)
                {
                    Log.WriteLog("Running PostLogInFinish", ELogType.eLogInfo);

                    // When login is forced and no user session is logged in, the LoggingIn screen
                    // replaces this one. Otherwise the protection check runs and start-up goes on.
                    if (Aldator.ConnectMobile4.UserProtection.LoggingInOut.TUserSessionSettings.LogInForced)
                    {
                        if (Aldator.ConnectMobile4.UserProtection.LoggingInOut.UserSessionManager.GetLoggedInUser() == "")
                        {
                            Intent intent = new Intent();
                            intent.SetClass(this, typeof(UserProtection.LoggingInOut.LoggingIn));
                            m_logInInProgress = false;
                            this.StartActivity(intent);
                            Finish();
                            return;
                        }
                        else
                        {
                            UserProtectionReceiver.CheckProtectionOnStart();
                        }
                    }

                    m_logInInProgress = false;

                    // When panic shake detection is on but shaking has not been calibrated, the
                    // calibration screen is started instead of StartScreen. In that case this
                    // activity is not finished.
                    if (PanicManager.IsPanicEnabled() && PanicService.IsAccelerationTurnedOn() && !CalibrateShaking.HasShakingBeenCalibrated())
                    {
                        Intent intent = new Intent();
                        intent.SetClass(this, typeof(CalibrateShaking));
                        intent.AddFlags(ActivityFlags.NewTask);
                        this.StartActivity(intent);
                    }
                    else
                    {
                        Intent intent = new Intent();
                        intent.SetClass(this, typeof(StartScreen));
                        this.StartActivity(intent);
                        Finish();
                    }



                }
                else
                {
                    // On failure, the error from PostLogIn is shown, the progress text is cleared
                    // and the orientation lock set in DoLogIn is released.
                    Aldator.Common.MessageBox.Show(m_pLogIn.ErrorMsg, "Problem logging in", this);

                    m_logInInProgress = false;

                    if (m_feedback != null)
                    {
                        m_feedback.SetText("", TextView.BufferType.Normal);
                    }

                    this.RequestedOrientation = ScreenOrientation.Sensor;
                }
            }
            catch (Exception err)
            {
                Connect.Common.AlertHandler.SendAlert(5947, "A problem occurred in PostLogInFinished", err, Connect.Common.AlertLevel.Medium);

                m_logInInProgress = false;
            }
        }

        /// <summary>
        /// Copies the values returned by LogInDetails into the stored user info and into
        /// TSetupBase.User. A login is allowed only when the user, company, server and port values
        /// are all non-empty.
        /// </summary>
        private void ProcessOnActivityResultDisplaySetUp(Intent data)
        {
            Connect.Common.UserInfo info = Aldator.Connect.Common.TSharedPrefSetupBase.GetUserFromRegistry();

            info.UserID = data.GetStringExtra("userid");
            info.CompanyID = data.GetStringExtra("company");

            info.ServerURL = data.GetStringExtra("server");
            info.ServerPort = data.GetStringExtra("port");

            info.IsDemo = data.GetBooleanExtra("isdemo", false);

            if (info.UserID != "" && info.CompanyID != "" && info.ServerURL != "" && info.ServerPort != "")
            {
                m_logInOk = true;
            }
            else
            {
                m_logInOk = false;
            }

            Connect.Common.TSharedPrefSetupBase.SetUserInfoIntoRegistry(info);
            Connect.Common.TSetupBase.User = info;

            TextView userNameView = FindViewById<TextView>(Resource.Id.UserName);
            userNameView.Text = info.UserID;

            FindViewById<TextView>(Resource.Id.welcomeTextView).Text = "Welcome";

            // The cached company logo is deleted so the logo shown next matches the new company.
            if (File.Exists(Connect.Common.TSetupBase.Files.CompanyLogo))
            {
                File.Delete(Connect.Common.TSetupBase.Files.CompanyLogo);
            }

            DisplayCompanyLogo();

            if (m_isInitialSetUp)
            {
                TextView userNameView2 = FindViewById<TextView>(Resource.Id.UserName);
                // In set-up mode the name view stops opening the details screen. Removing a new
                // delegate works because C# delegates with the same target and method compare
                // equal.
                userNameView2.Click -= new EventHandler(userNameView_Click);
                userNameView2.SetTextSize(Android.Util.ComplexUnitType.Sp, 60);
            }

            if (m_logInOk)
            {
                // The login starts straight away with checkUser set to false.
                this.DoLogIn(false);
            }
        }

        private void ProcessOnActivityResultDisplayEULA(Result resultCode)
        {
            // Accepting stores that the EULA was shown, so it is not asked again. Declining clears
            // m_logInInProgress and leaves the EULA still pending.
            if (resultCode == Result.Ok)
            {
                TCommonSetup.SetShowEULA(false);

                this.DoLogIn(false);
            }
            else
            {
                m_logInInProgress = false;

                Android.Widget.Toast.MakeText(this, "You must agree with the EULA before proceeding", Android.Widget.ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Request codes: 42 details screen, 43 EULA, 44 admin code before the details screen, 45
        /// admin code before deleting the system database, 31 signature screen.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            switch (requestCode)
            {
                case 42:
                    if (resultCode == Result.Ok)
                    {
                        this.ProcessOnActivityResultDisplaySetUp(data);
                    }
                    break;

                case 43:
                    ProcessOnActivityResultDisplayEULA(resultCode);
                    break;

                case 44:
                    if (resultCode == Result.Ok)
                    {
                        this.DisplaySetUpDo();
                    }
                    break;

                case 45:
                    if (resultCode == Result.Ok)
                    {
                        // Only the database file is removed. Marking it as not set up makes the
                        // next use create it again.
                        File.Delete(Connect.Common.TSetupBase.Database.SystemDatabase.SystemDatabaseFile);

                        Connect.Common.TSetupBase.Database.SystemDatabase.IsSetup = false;

                        Toast.MakeText(this, "System Database deleted", ToastLength.Long).Show();
                    }
                    break;

                case 31:
                    if (resultCode == Result.Ok) {
                        // The signature screen returns a key, and the stored object under that key
                        // is taken out of ObjectStorer.
                        string key = data.GetStringExtra("guid");
                        SignatureProcess item = ObjectStorer.GetData<SignatureProcess>(key);
                        ObjectStorer.RemoveData(key); 
                    }
 
                        break;        

            }

            
        }

        /// <summary>
        /// Pairs each permission name with its grant result by index. Denied permissions that are
        /// listed as optional for the current GPS setting are ignored. If any required permission
        /// is still denied, a dialog that cannot be cancelled offers Retry, Open Settings or Abort.
        /// Otherwise the activity restarts with "IsReload" set, so OnCreate runs its full start-up
        /// again.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            Dictionary<string, Permission> results = new Dictionary<string, Permission>();

            for (int i = 0; i < permissions.Length; ++i)
            {
                results.Add(permissions[i], grantResults[i]);
            }

            PermissionSet permSet = new PermissionSet(GPSManager.IsGPSEnabled.IsGPSAllowed());

            Dictionary<string, Permission> trueFailedResults = results.Where(r => r.Value != Permission.Granted).ToDictionary(r => r.Key, r => r.Value);
            Dictionary<string, Permission> failedResults = trueFailedResults.Where(f => permSet.OptionalPermissions.Contains(f.Key) == false).ToDictionary(r => r.Key, r => r.Value);
            
            if (failedResults.Count() > 0)
            {
                using (var builder = new AlertDialog.Builder(this))
                {
                    string title = "These permissions are required for your setup: ";

                    builder.SetTitle(title);

                    builder.SetMessage(this.BuildPermissionRequiredMessage(failedResults));

                    builder.SetPositiveButton("Retry", this.RationaleRetryClick);

                    builder.SetNeutralButton("Open Settings", this.RationaleSettingsClick);

                    builder.SetNegativeButton("Abort", this.RationaleAbortClick);

                    builder.SetCancelable(false);

                    builder.Create().Show();
                }
            }
            else
            {
                Finish();

                Intent intent = new Intent();
                intent.SetClass(this, typeof(LogInActivity));
                intent.PutExtra("IsReload", true);
                this.StartActivity(intent);
            }

        }

        /// <summary>
        /// Adds one line, followed by a blank line, for each permission group that has at least one
        /// denied permission, in a fixed order from storage to SMS.
        /// </summary>
        private string BuildPermissionRequiredMessage(Dictionary<string, Permission> failedResults)
        {
            StringBuilder strB = new StringBuilder();

            if (this.DoesListContainFailedResult(failedResults, PermissionConstants.StoragePermissions))
            {
                strB.AppendLine("Storage - to keep essential data on the device.");
                strB.AppendLine();
            }

            if (this.DoesListContainFailedResult(failedResults, PermissionConstants.CameraPermissions))
            {
                strB.AppendLine("Camera - to add photo/video attachment and scan barcodes.");
                strB.AppendLine();
            }

            if (this.DoesListContainFailedResult(failedResults, PermissionConstants.LocationPermissions))
            {
                strB.AppendLine("Location - to track gps, optimise routes and get directions.");
                strB.AppendLine();
            }

            if (this.DoesListContainFailedResult(failedResults, PermissionConstants.MicrophonePermissions))
            {
                strB.AppendLine("Microphone - to add audio/video attachments.");
                strB.AppendLine();
            }

            if (this.DoesListContainFailedResult(failedResults, PermissionConstants.PhonePermissions))
            {
                strB.AppendLine("Phone - to make and log calls.");
                strB.AppendLine();
            }

            if (this.DoesListContainFailedResult(failedResults, PermissionConstants.SmsPermissions))
            {
                strB.AppendLine("SMS - to send and log texts.");
                strB.AppendLine();
            }

            return strB.ToString();
        }

        /// <summary>
        /// Returns true if any permission name in the group is among the denied keys.
        /// </summary>
        private bool DoesListContainFailedResult(Dictionary<string, Permission> failedResults, List<string> permSet)
        {
            bool found = false;

            permSet.ForEach(p =>{
                if(failedResults.Keys.Contains(p))
                {
                    found = true;
                }
            });

            return found;
        }

        /// <summary>
        /// After the dialog is cancelled and the app's system settings page is opened, the full
        /// permission check runs again with isReload set to true.
        /// </summary>
        public override void RationaleSettingsClick(object sender, EventArgs e)
        {
            (sender as AlertDialog).Cancel();

            StartActivity(new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName)));
            PermissionManager.FullPermissionCheck(this, true, GPSManager.IsGPSEnabled.IsGPSAllowed());
        }

        /// <summary>
        /// The base handling runs first, then the full permission check runs again with isReload
        /// set to true.
        /// </summary>
        public override void RationaleRetryClick(object sender, EventArgs e)
        {
            base.RationaleRetryClick(sender, e);
            PermissionManager.FullPermissionCheck(this, true, GPSManager.IsGPSEnabled.IsGPSAllowed());
        }
    }
}
