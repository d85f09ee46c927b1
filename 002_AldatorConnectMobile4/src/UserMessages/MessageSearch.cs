/*
 * Searches locally stored received messages by sender and/or text and lists the matches; tapping
 * one opens it in ReadMessage. On create it fills a sender spinner from the users table, then
 * sizes the rows half a second later once the views have dimensions. The search button checks the
 * inputs and builds a SQL query. A sender name that matches a known user filters by that user's
 * ID, while free text typed through the keyboard popup is matched as a substring against every
 * user's ID and name. Results are kept in a static list, so they persist across instances of this
 * screen until the back button clears them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Widget;
using Android.Views;
using Android.OS;
using Android.Graphics;

using Aldator.ConnectMobile4.Support;
using Aldator.ConnectMobile4.Templates;
using Aldator.Common;
using Aldator.Connect.Common.UserMessages;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.Connect.Common;

namespace Aldator.ConnectMobile4.UserMessages
{
	[Activity (Label = "Search Messages")]			
	public class MessageSearch : BaseListActivity, ITemplateComboBoxRespondable {
		Spinner m_fromSpinner;
		ImageView m_keyBoardImageView;
		EditText m_containingEditText;
	    CheckBox m_cloudSearchCheckBox;
	    ImageView m_searchImageView;

		List<UserIDNamePair> m_ConnectUsers;
		MessagesViewItemList m_viewList;

		protected override void OnCreate (Bundle savedInstanceState) {
			try {
				base.OnCreate (savedInstanceState);
				SetContentView (Resource.Layout.search_for_messages);

				DetectControls();

				PopulateFromSpinner();

				ListView.ItemClick += ListView_ItemClick;

				// A non-null list from an earlier visit is shown again; back-press sets it to null
				// so the next visit starts empty.
				if (m_messageData == null) {
					m_messageData = new List<ReceivedMessage>();
				}
				else {
					PopulateListView();
				}

				LayoutControls();
			}
			catch (Exception ex) {
                AlertHandler.SendAlert(6533, "A problem occurred in MessageSearch.OnCreate", ex, 2);
			}
		}
  
		private void PopulateListView() {

			// Rebuilt from m_messageData on every call, so the list reflects the latest results.
			m_viewList = new MessagesViewItemList(this, m_messageData);
			MessagesListAdapter tableAdapter = new MessagesListAdapter(this, m_viewList);

			ListAdapter = tableAdapter;
		}

		public override void OnBackPressed() {
			m_messageData = null;

			base.OnBackPressed();
		}

		void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e) {
			try {
				int index = e.Position;
				// Ignores clicks while the list is empty or the index falls outside the current
				// results.
				if ((m_messageData != null) && (m_messageData.Count > 0)) {
					if ((index >= 0) && (index < m_messageData.Count)) {
						ShowMessage(m_messageData[index]);
					}
				}
			}
			catch (Exception ex) {
                AlertHandler.SendAlert(6534, "A problem occurred in MessageSearch.ListView_ItemClick", ex, 2);
			}
		}

        void ShowMessage(ReceivedMessage receivedMessage) {
			Intent newIntent = new Intent();
			Android.OS.Bundle extras = new Android.OS.Bundle();

            // The message is stored under a guid on every click. A cloud result is passed by that
            // guid with message id -1, a local one by its database id.
            string guidString = ObjectStorer.AddData(receivedMessage);

            if (m_wasCloudSearch) {
                extras.PutString("messageId", "-1");
                extras.PutString("guid", guidString);
            }
            else { 
                extras.PutString("messageId", receivedMessage.MessageID.ToString());
                extras.PutString("guid", "");
            }

			newIntent.PutExtras(extras);
			
			newIntent.SetClass(this, typeof(ReadMessage));
			StartActivity (newIntent);
		}

		void PopulateFromSpinner() {
			LoadUsersFromDatabase();

			List<string> fromList = m_ConnectUsers.Select(u => u.UserName).ToList();
			fromList.Sort();

			// Inserted after sorting so the placeholder stays first; the search code compares
			// against this exact text.
			fromList.Insert(0, "<Please Select>");

			ConnectArrayAdapter fromListAdapter = new ConnectArrayAdapter(this, m_fromSpinner, fromList);
			fromListAdapter.TextGravity = GravityFlags.CenterHorizontal;

			m_fromSpinner.Adapter = fromListAdapter;
		}
	
		void LoadUsersFromDatabase() {
			List<UserIDNamePair> users = new List<UserIDNamePair>();
			string query = "SELECT * from users";
			DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query);

			if (dt != null) {
				foreach (DataRow row in dt.Rows) {
					ConnectUser user = new ConnectUser();
					user.OpenFields(row);

					// Only users with a group and flagged as external or internal become senders.
					if (user.UserGroup.GroupID != "") {
						if ((user.External) || (user.Internal)) {
							users.Add(new UserIDNamePair() { UserID = user.UserID, UserName = user.FullName });
						}
					}
				}
			}

			// Disambiguates shared names: two "J Smith" entries with IDs 12 and 40 become "J Smith
			// (12)" and "J Smith (40)". The renamed entries no longer match each other, so later
			// passes find a count of one and do not append the ID twice.
			foreach (UserIDNamePair pair in users) {
				List<UserIDNamePair> tmpPair = users.Where(s => s.UserName == pair.UserName).ToList();

				if (tmpPair.Count > 1) {
					foreach (UserIDNamePair userID in tmpPair) {
						userID.UserName = userID.UserName + " (" + userID.UserID + ")";
					}
				}
			}

			m_ConnectUsers = users;
		}

		void LayoutControls() {
			// The delay lets the rows be measured first, since view Width and Height read zero
			// before the first layout pass.
			new Pause(500, LayoutControlsDo, this).PauseOnAnotherThread();
		}

		void LayoutControlsDo() {
			try {
				LayoutFromRow();
				LayoutContainingRow();
				LayoutCloudRow();
				
				LinearLayout fromLayout = FindViewById<LinearLayout>(Resource.Id.linLayout4123213);
				Android.Views.View view1 = VIEWFuncs.GetSeperator(this, Color.Black);
				fromLayout.AddView(view1);
			}
			catch (Exception ex) {
				AlertHandler.SendAlert(6535, "A problem occurred in MessageSearch.LayoutControlsDo", ex, 2);
			}
		}

		void LayoutFromRow() {
			LinearLayout fromRow = FindViewById<LinearLayout>(Resource.Id.linLayout543432);
			TextView fromTextView = FindViewById<TextView>(Resource.Id.textView7543);

			// Example: a row 600 wide and 60 high with a 150-wide label gives a 60x60 keyboard
			// button and a 390x60 spinner.
			int buttonSize = fromRow.Height;

			m_keyBoardImageView.LayoutParameters = new LinearLayout.LayoutParams(buttonSize, buttonSize);
			m_keyBoardImageView.SetImageResource(Resource.Drawable.KeyboardBigPress);

			int remainingWidth = fromRow.Width - buttonSize - fromTextView.Width;
			m_fromSpinner.LayoutParameters = new LinearLayout.LayoutParams(remainingWidth, buttonSize);
		}

		void LayoutContainingRow() {
			LinearLayout containingRow = FindViewById<LinearLayout>(Resource.Id.linLayoutContainingRow);
			TextView containingTextView = FindViewById<TextView>(Resource.Id.textViewContaining);

			int remainingWidth = containingRow.Width - containingTextView.Width;
			m_containingEditText.LayoutParameters = new LinearLayout.LayoutParams(remainingWidth, LinearLayout.LayoutParams.WrapContent);
		}

		void LayoutCloudRow() {
		    int buttonSize = m_cloudSearchCheckBox.Height;
		    RelativeLayout.LayoutParams lp = new RelativeLayout.LayoutParams(buttonSize, buttonSize);
            lp.AddRule(LayoutRules.AlignParentRight);

            m_searchImageView.LayoutParameters = lp;
            m_searchImageView.SetImageResource(Resource.Drawable.search_button);

            // Invisible rather than Gone, so the checkbox keeps its space and the height used
            // above.
            m_cloudSearchCheckBox.Visibility = ViewStates.Invisible;
        }

		void DetectControls() {
			m_fromSpinner = FindViewById<Spinner>(Resource.Id.spinner243242);

			m_keyBoardImageView = FindViewById<ImageView>(Resource.Id.imageViewKeyBoard53);
			m_containingEditText = FindViewById<EditText>(Resource.Id.EditTextContaining43235);

		    m_cloudSearchCheckBox = FindViewById<CheckBox>(Resource.Id.checkBoxCloudSearch);
            m_searchImageView = FindViewById<ImageView>(Resource.Id.imageViewSearchMessage);

            ViewSupport.AddBorderToView(m_fromSpinner, this);
			ViewSupport.AddBorderToView(m_containingEditText, this);

			m_keyBoardImageView.Click += new EventHandler (keyBoardImageView_Click);
		    m_searchImageView.Click += searchClicked;
		}

        private bool m_wasCloudSearch = false;

		void searchClicked(object sender, EventArgs e) {
			try {
			    string from;

				// Text from the keyboard popup is written into the displayed TextView, so reading
				// it here picks up typed names that are not in the adapter.
				if ((m_fromSpinner.SelectedView != null) && (m_fromSpinner.SelectedView is TextView)) {
                    from = ((TextView)m_fromSpinner.SelectedView).Text;
				}
				else {
				    from = m_fromSpinner.SelectedItem.ToString();
				}

			    string containing = m_containingEditText.Text;

				// Validation applies only when no sender is chosen: search text is then required
				// and must be at least four characters. With a sender chosen, any text, including
				// none, is accepted.
				if (from == "<Please Select>") {
				    if ((containing == null) || (containing == "")) {
						Toast.MakeText(this, "You must select a sender and / or enter some search text", ToastLength.Long).Show();
						return;
					}
					else if (containing.Length < 4) {
						Toast.MakeText(this, "The search text must be at least four letters long", ToastLength.Long).Show();
						return;
					}
				}

			    LocalSearch(from, containing);
			}
			catch (Exception ex) {
                AlertHandler.SendAlert(6536, "A problem occurred in MessageSearch.searchClicked", ex, 2);

			}
		}

        void LocalSearch(string from, string containing) {
			
			string query = "SELECT * FROM messages WHERE ";
			bool containingAdded = false;
            m_wasCloudSearch = false;

            // We always want to show a new list
            PopulateListView();

            // A name not in the user list came from the keyboard popup, so it is matched loosely
            // instead.
            if (WasUserTypedIn(from) == true) {
			    SearchWithTypedUser(from, containing);
				return;
			}

	        // With text "pump" and a sender whose ID is 12, the query becomes SELECT * FROM
	        // messages WHERE messagetext LIKE '%pump%' AND userid = '12'.
	        if (containing != null && containing != "") {
	            query += " messagetext LIKE '%" + DatabaseSQLite.Sanitize(containing) + "%' ";
	            containingAdded = true;
	        }

	        if (from != "<Please Select>") {
	            // WasUserTypedIn has just confirmed that this name belongs to a listed user.
	            UserIDNamePair pair = m_ConnectUsers.SingleOrDefault(s => s.UserName == from);

	            if (containingAdded) {
	                query += "AND ";
	            }

	            query += "userid = '" + DatabaseSQLite.Sanitize(pair.UserID) + "'";
	        }

	        DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query);
	        m_messageData = ReceivedMessageList.OpenMessagesFromDataTable(dt);
	        PopulateListView();
	    }


        void SearchWithTypedUser(string from, string containing) {
			from = from.ToLower();
            
			// Case-insensitive substring match on ID or name, so "smi" matches "J Smith".
			List<UserIDNamePair> connectedUsers = m_ConnectUsers.Where(u => (u.UserID.ToLower().Contains(from)) || (u.UserName.ToLower().Contains(from))).ToList();
			
			// When no user matches, no query is run.
			if (connectedUsers.Count == 0) {
				m_messageData = new List<ReceivedMessage>();
				PopulateListView(); // This will make the list empty
				return;
			}
			
			string query = "SELECT * FROM messages WHERE ";
			bool containingAdded = false;

			if ((containing != null) && (containing != "")) {
				query += " messagetext LIKE '%" + DatabaseSQLite.Sanitize(containing) + "%' ";
				containingAdded = true;
			}

			if (containingAdded == true) {
				query += " AND "; 
			}
			
			query += " userid in (";
			
			// Builds a quoted, comma-separated list such as ('12','40'), with no comma after the
			// last ID.
			for (int i=0; i<connectedUsers.Count; i++) {
				query += "'" + DatabaseSQLite.Sanitize(connectedUsers[i].UserID) + "'";
                
				if (i != (connectedUsers.Count -1)) {
				    query += ",";
				}
			}
			
			query += ")";
			
			DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query);
            m_messageData = ReceivedMessageList.OpenMessagesFromDataTable(dt);
            PopulateListView();
		}

		bool WasUserTypedIn(string from) {
			if (from == "<Please Select>") {
				return false;
			}

			UserIDNamePair pair = m_ConnectUsers.SingleOrDefault(s => s.UserName == from);
			
			if (pair == null) {
				return true;
			}
			
			return false;
		}

        /// <summary>
        /// Both overloads run their work through ActivitySupport.RunOnActivityThread before
        /// touching views or showing a toast.
        /// </summary>
        public void SearchFinished(List<ReceivedMessage> messages) {
            ActivitySupport.RunOnActivityThread(this, delegate {
                try {
                    m_messageData = messages;
                    PopulateListView();
                }
                catch (Exception ex) {
                    AlertHandler.SendAlert(6537, "A problem occurred in MessageSearch.SearchFinished", ex, 2);
                }
            });
        }

        public void SearchFinished(string errorMessage) {
            ActivitySupport.RunOnActivityThread(this, delegate {
                try {
                    Toast.MakeText(this, errorMessage, ToastLength.Long).Show();
                }
                catch (Exception ex) {
                    AlertHandler.SendAlert(6538, "A problem occurred in MessageSearch.SearchFinished", ex, 2);
                }
            });
        }

        /// <summary>
        /// UserName is settable because LoadUsersFromDatabase rewrites duplicate names with the ID
        /// appended.
        /// </summary>
        class UserIDNamePair {
			public string UserID { get; set; }
			public string UserName { get; set; }
		}

		void keyBoardImageView_Click(object sender, EventArgs e) {
			try {
                TemplateComboBoxPopUp cbPopUp = new TemplateComboBoxPopUp(m_fromSpinner, this, this);
                cbPopUp.Display();
			}
			catch (Exception ex) {
                AlertHandler.SendAlert(6529, "A problem occurred in keyBoardImageView_Click", ex, 2);
			}	
		}

        public void RespondToOKEvent(string newText, Spinner spinner, Connect.JobLibrary.TemplateProcessing.TemplateComboBox originatingComboBox) {
            // Only the displayed text changes, not the selection; searchClicked reads it back from
            // SelectedView.
            if (spinner.SelectedView is TextView) {
				((TextView)spinner.SelectedView).Text = newText;
			}
		}

        /// <summary>
        /// Starts as an empty list and is replaced by each search; OnBackPressed sets it to null.
        /// </summary>
        private static List<ReceivedMessage> m_messageData = new List<ReceivedMessage>(); // This is static to keep it between screens
	}
}
