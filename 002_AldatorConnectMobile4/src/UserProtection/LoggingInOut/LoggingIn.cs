/*
 * Lets the user pick one of the external users loaded from the database, records that user as
 * logged in and tells the server, then opens either the protection screen or the start screen.
 * OnCreate fills m_users with display keys and binds the same keys to the spinner, so a spinner
 * position indexes both the key list and m_users.Values. Pressing back does not log in: it offers
 * to log out instead, runs the logout on a BackgroundWorker and starts LogInActivity when that
 * finishes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.Common.UserProtection;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.ConnectMobile4.Support;
using Aldator.ConnectMobile4.UserProtection;

namespace Aldator.ConnectMobile4.UserProtection.LoggingInOut
{
	using Android.App;
	using Android.Content;
	using Android.OS;
	using Android.Views;
	using Android.Widget;
	using StartUpCloseRoutines;
	using static Aldator.Connect.Common.TSetupBase;
	using static Aldator.Connect.Common.UserProtection.TUserProtectionManager;

	[Activity(Label = "Log In")]
	public class LoggingIn : BaseActivity
	{
		private Spinner m_usersSpinner;
		/// <summary>
		/// Maps display text to user. It is filled once in OnCreate, and okButton_Click relies on
		/// its Keys and Values enumerating in matching order.
		/// </summary>
		private Dictionary<string, ConnectUser> m_users;
		
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.LoggingIn);

			DisplayConnectLogo();

			m_usersSpinner = FindViewById<Spinner>(Resource.Id.LoggingIn_Users_Spinner);

			m_users = new Dictionary<string, ConnectUser>();

			ConnectUsersManager.LoadFromDatabase();

			var lstConnectUsers = ConnectUsersManager.ConnectUsers.Where(u => u.External).ToList();

			foreach (ConnectUser user in lstConnectUsers)
			{
				string sKey = "";
				// Dictionary keys must be unique, so a FullName shared by more than one external
				// user gets the UserID appended. For example, two users both named X with IDs 4
				// and 9 become "X (4)" and "X (9)", while a name used only once stays as it is.
				if (lstConnectUsers.Where(u => u.FullName == user.FullName).Count() > 1)
					sKey = user.FullName + " (" + user.UserID + ")";
				else
					sKey = user.FullName;

				m_users.Add(sKey, user);
			}

			ViewSupport.AddBorderToView(m_usersSpinner, this);

			List<string> userList = m_users.Keys.ToList();

			ConnectArrayAdapter adapter = new ConnectArrayAdapter(this, m_usersSpinner, userList);
			adapter.TextGravity = GravityFlags.Center;
			m_usersSpinner.Adapter = adapter;

			// Preselects the current User by its position in lstConnectUsers, which is the order
			// the keys were added. If that user is not an external user, IndexOf gives -1 and the
			// spinner keeps its default selection.
			int iSelectedUserIndex = lstConnectUsers.Select(u => u.UserID).ToList().IndexOf(User.UserID);

			if (iSelectedUserIndex != -1)
				m_usersSpinner.SetSelection(iSelectedUserIndex);
			
			Button okButton = FindViewById<Button>(Resource.Id.LoggingIn_OkButton);
			okButton.Click += okButton_Click;
		}

		/// <summary>
		/// Display the Connect Mobile logo.
		/// </summary>
		private void DisplayConnectLogo()
		{
			// Make sure we didn't cancel already..
			if (!IsFinishing)
			{
				LogoSupport logoSupport = new LogoSupport(ViewSupport.GetOrientation(this), this.WindowManager.DefaultDisplay, this, Resource.Drawable.Connect_text_transparent);

				// Get the image view and display the log
				ImageView ivLogo = this.FindViewById<ImageView>(Resource.Id.LoggingIn_logoImageView);
				logoSupport.ShowLogo(ivLogo);
			}
		}

		void okButton_Click(object sender, EventArgs e)
		{
			try
			{
				Log.WriteLog("LoggingIn OK clicked", ELogType.USERINTERACTION);

				int i = m_usersSpinner.SelectedItemPosition;
				// The position indexes m_users.Values, the same enumeration that produced the
				// spinner's key list.
				ConnectUser user = m_users.Values.ElementAt(i);

					// For login/logout messages
					TUserList lstLoggedInUsers = new TUserList();
					lstLoggedInUsers.Add(new TUser() { UserID = user.UserID, UserName = user.FullName });

					// The session is recorded locally before the LogIN message is built and sent.
					// UrgentMessages is set before SynchronizeWithServer is called, so the sync
					// runs with it set.
					UserSessionManager.SetLoggedInUser(user.UserID);

					// Send session details to the server 
					BaseHttpFuncs.SendConnectDocument(UserSessionManager.CreateUserSessionMessage(lstLoggedInUsers, EMessageType.LogIN), "User session: " + EMessageType.LogIN.ToString());
					BaseHttpFuncs.ServerSynchronize.UrgentMessages = true;
					BaseHttpFuncs.SynchronizeWithServer();

					// If a user protection alert has been left over from last session, start the window immediatley
					if (TUserProtectionManager.TSettings.IsEnabled)
					{
						// Reschedules any pending alarm before ProtectionOptions opens. The extra
						// makes ProtectionOptions open the start screen when the user backs out of
						// it.
						UserProtectionReceiver.CheckProtectionOnStart();
						Intent protectionOptions = new Intent();
						
						Bundle extras = new Bundle();
						extras.PutBoolean("showstartscreenonclose", true);
						
						protectionOptions.PutExtras(extras);
						protectionOptions.SetClass(this, typeof(ProtectionOptions));
						StartActivity(protectionOptions);
					}
					else
					{
						var startScreen = new Intent();
						startScreen.SetFlags(ActivityFlags.ClearTop);
						startScreen.SetClass(this, typeof(StartScreen));
						StartActivity(startScreen);
					}

					// Reached on both paths once the next screen has been started. If anything
					// above throws, the catch runs instead and this screen stays open.
					Finish();
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6013, "A problem occurred logging in the user. Please contact support", ex, 2);

				Android.Widget.Toast.MakeText(this, "A problem occurred logging in. Please contact support", ToastLength.Long).Show();
			}
		}

        public override void OnBackPressed()
        {
			// Back never closes this screen directly; only the dialog callback UserChoseToLogOut
			// starts the logout.
			AndroidDialogBox.ShowDialogBox(this, "Log Out", "Are you sure you don't want to log in?", "Yes", "No", UserChoseToLogOut);
		}

		/// <summary>
		/// User has tapped the logout dialog
		/// </summary>
		private void UserChoseToLogOut(object sender, DialogClickEventArgs e)
		{
			// The logout runs on a worker thread. LogOffFinished runs from RunWorkerCompleted,
			// after the DoWork handler has ended, whether or not LogOut threw.
			BackgroundWorker bw = new BackgroundWorker();

			bw.DoWork += new DoWorkEventHandler(bw_LogOutDoWork);
			bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_LogOutCompleted);
			bw.RunWorkerAsync();
		}

		private void bw_LogOutDoWork(object sender, DoWorkEventArgs e)
		{
			OnLogOut LogOffProcessor = new OnLogOut("LoggingIn");
			LogOffProcessor.LogOut();
		}

		private void bw_LogOutCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			LogOffFinished();
		}

		/// <summary>
		/// Log Off has finished. Return to the Log On screen
		/// </summary>
		private void LogOffFinished()
		{
			// Closes this screen and starts LogInActivity with ClearTop, so if a LogInActivity
			// already exists in the task, the activities above it are cleared.
			Finish();
			Log.WriteLog("LogInActivity started by LogOffFinished", ELogType.OPERATIONS);
			
			Intent comingSoon = new Intent();
			comingSoon.SetFlags(ActivityFlags.ClearTop);
			comingSoon.SetClass(this, typeof(LogInActivity));
			StartActivity(comingSoon);
		}
	}
}
