using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Aldator.Connect.Common;
using Aldator.Connect.Common.UserMessages;
using Android.Text;
using Android.Graphics;
using Aldator.ConnectMobile4.Support;
using static Android.Widget.AdapterView;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Common;

namespace Aldator.ConnectMobile4.UserMessages
{
    [Activity(Label = "New Message")]
    public class NewMessage : BaseActivity
    {

        #region properties

        private EditText m_messageText;
        private Spinner m_toSpinner;
        private Spinner m_groupSpinner;
        private Spinner m_jobSpinner;
        private IMenuItem m_sendItem;
        private IMenuItem m_readReceiptMenuItem;
        private IMenuItem m_replyRequiredMenuItem;
        private ConnectUserList m_ConnectUsers;
        private List<string> m_groups;

        private Dictionary<string, int> m_jobDetails;
        private List<string> m_jobs;
        private int m_jobID;
        private RestoreMenuPreferences m_menuPreferences;
        private bool m_isFirstClick = true;
        private LinearLayout m_parentlLayout;
        private bool m_overrideSetEnabled;
        private List<string> m_users;
        private int m_overrideToSpinnerIndex = -1;

        #endregion

        #region overrides

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);

                LoadUsersFromDatabase();

                SetContentView(Resource.Layout.new_message_layout);
                m_parentlLayout = FindViewById<LinearLayout>(Resource.Id.new_message_parent_layout);
                // Hidden until LayoutControls has sized the widgets, so the user never sees the
                // unsized layout.
                m_parentlLayout.Visibility = ViewStates.Invisible;

                m_jobID = this.Intent.GetIntExtra("jobId", 0);
                AllocateControls();
                PlaceBorderAroundInputs();
                PopulateSpinners();

                // -1 means this is not a forward. Any other id pre-fills the text from that
                // received message.
                int forwardingMessageID = this.Intent.GetIntExtra("forwardingid", -1);
                if (forwardingMessageID != -1)
                {
                    LoadForwardingData(forwardingMessageID);
                }

                // Runs after PopulateSpinners, because the saved group index is used against
                // m_groups.
                if (this.WasRotated)
                {
                    CheckMessageTextOnRotation();
                }

                this.Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
                FindViewById<TextView>(Resource.Id.new_message_job_label).Text = JobNameManager.SingularName + ":";

                // Layout is done one second after creation, when the labels have real widths. The
                // parent stays invisible until LayoutControls shows it.
                Pause pause = new Pause(1000, new Pause.CallBack(LayoutControls), this);
                pause.PauseOnAnotherThread();
            }
            catch (Exception error)
            {
                // Any failure while building the screen is reported, and the activity is closed
                // rather than left half set up.
                AlertHandler.SendAlert(5992, "A problem occurred creating the NewMessage Activity", error, (int)AlertHandler.Severity.Major);
                Toast.MakeText(this, "A problem occurred setting up the New Message screen. Please contact support", ToastLength.Long).Show();
                Finish();
            }
        }

        private void LoadForwardingData(int forwardingID)
        {
            ReceivedMessage message = MessagesList.GetMessageById(forwardingID);
            m_messageText.Text = "";
            m_messageText.Text = message.MessageText;
        }

        /// <summary>
        /// The activity is a bit jigged in terms of laying out controls. We do the layout after the activity has been shown to 
        /// the user and we hide the layout whilst
        /// we do the layout. ALso given that we know the labels have been drawn we can use them to 
        /// set the width of the widgets at the same time
        /// </summary>
        private void LayoutControls()
        {
            try
            {
                // line up the widgets to be equally aligned at the right and the label centered
                // inside spaces.
                TextView groupLabel = FindViewById<TextView>(Resource.Id.new_message_group_label);
                TextView toLabel = FindViewById<TextView>(Resource.Id.new_message_to_label);
                TextView jobLabel = FindViewById<TextView>(Resource.Id.new_message_job_label);


                // find the max width so that they can all be right aligned.
                int maxLabelWidth = GetMaxLabelWidth(new List<TextView>() { groupLabel, toLabel, jobLabel });

                RelativeLayout parentLayout = FindViewById<RelativeLayout>(Resource.Id.new_message_to_layout);
                LayoutView(m_groupSpinner, groupLabel, parentLayout, maxLabelWidth);

                parentLayout = FindViewById<RelativeLayout>(Resource.Id.new_message_group_layout);
                LayoutView(m_toSpinner, toLabel, parentLayout, maxLabelWidth);

                parentLayout = FindViewById<RelativeLayout>(Resource.Id.new_message_job_layout);
                LayoutView(m_jobSpinner, jobLabel, parentLayout, maxLabelWidth);

                SetMessageEditTextHeight();
            }
            catch (Exception error)
            {
                AlertHandler.SendAlert(6405, "A problem occurred laying out the new message controls.", error, (int)AlertHandler.Severity.Major);
            }
            finally
            {
                // Shown in finally so the screen still appears even if measuring or layout throws.
                m_parentlLayout.Visibility = ViewStates.Visible;
            }
        }

        /// <summary>
        /// We have to do this because the ScrollView hides the fact that we have no height.
        /// </summary>
        private void SetMessageEditTextHeight()
        {
            int heightOfParent = m_parentlLayout.Height;
            int[] oneLocation = new int[2];
            int[] locationOfEdittext = new int[2];
            m_messageText.GetLocationOnScreen(locationOfEdittext);
            m_parentlLayout.GetLocationOnScreen(oneLocation);
            // Gives the message box 95% of the space between its top and the parent's bottom. For
            // example, with a parent height of 1000 and the box starting 400 below the parent's
            // top, the minimum height is (1000 - 400) * 0.95 = 570.
            int heightToUseForMessageText = (int)((heightOfParent - (locationOfEdittext[1] - oneLocation[1])) * .95);
            m_messageText.SetMinHeight(heightToUseForMessageText);
        }

        private void LayoutView(View view, TextView label, RelativeLayout parentLayout, int maxLabelWidth)
        {
            // align to the right so we can make this as wide as possible
            RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams(
                (int)((parentLayout.Width - maxLabelWidth) * .9), ViewGroup.LayoutParams.WrapContent);
            layoutParams.AddRule(LayoutRules.AlignParentRight);
            view.LayoutParameters = layoutParams;

            layoutParams = new RelativeLayout.LayoutParams(
                ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            layoutParams.AddRule(LayoutRules.AlignParentLeft);
            layoutParams.AddRule(LayoutRules.CenterVertical);

            label.LayoutParameters = layoutParams;
        }

        private int GetMaxLabelWidth(List<TextView> labels)
        {
            return labels.Select(l => l.Width).Max();
        }

        private void AllocateControls()
        {
            m_messageText = FindViewById<EditText>(Resource.Id.new_message_text);
            m_toSpinner = (Spinner)FindViewById(Resource.Id.new_message_to);
            m_groupSpinner = (Spinner)FindViewById(Resource.Id.new_message_group);
            m_jobSpinner = (Spinner)FindViewById(Resource.Id.new_message_job_spinner);
            m_messageText.SetTextColor(Color.Gray);
            m_messageText.Click += m_messageText_Click;

            // because we are not relying on a focus change to deal with a click inside a
            // view, we need to also check for the text being changed to deal with the 
            // situation where someone uses the tab key to actually navigate to the message
            // but doesn't click the message to give it focus.
            m_messageText.AfterTextChanged += m_messageText_AfterTextChanged;
        }

        private void m_messageText_AfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            if (m_isFirstClick)
            {
                ProcessFirstClick();
            }
        }

        void m_messageText_Click(object sender, EventArgs e)
        {
            // this is how we handle the hint text for the Edit Text item. Most people expect the 
            // Hint text to disappear when the widget gets focus and for it to reappear if the
            // widget loses focus and no text is entered. This deals with the first of these. It 
            // deals with the disappearing hint text part.
            if (m_isFirstClick)
            {
                ProcessFirstClick();
            }
        }

        private void ProcessFirstClick()
        {
            if (m_messageText != null)
            {
                // Both handlers are removed so the text is cleared only once and later typing is
                // never wiped.
                m_messageText.Click -= m_messageText_Click;
                m_messageText.AfterTextChanged -= m_messageText_AfterTextChanged;
                // Clearing the text fires AfterTextChanged again. The handler is already detached
                // at this point, and m_isFirstClick is set false straight after.
                m_messageText.SetText("", TextView.BufferType.Normal);
                m_messageText.SetTextColor(Android.Graphics.Color.Black);
            }

            m_isFirstClick = false;

            if (m_sendItem != null)
            {
                // m_sendItem is null if the options menu has not been created yet. In that case
                // OnCreateOptionsMenu decides the enabled state instead.
                m_sendItem.SetEnabled(true);
            }
        }

        private void CheckMessageTextOnRotation()
        {
            ISharedPreferences preferences = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(this);
            string lastText = preferences.GetString("LastText", "");
            // The stored text is compared with the hint wording. Anything else counts as the
            // user's own text, so the hint-clearing handler is removed and Send is allowed to
            // start enabled.
            if (lastText != "Write your message here...")
            {
                // then the user has changed the last bit of text within the message and we should reveal this.
                m_messageText.SetTextColor(Android.Graphics.Color.Black);
                m_messageText.Click -= m_messageText_Click;
                m_isFirstClick = false;
                m_overrideSetEnabled = true;
            }

            // -1 means no group was stored. The To spinner is then left to the usual
            // group-selection path.
            int savedGroupIndex = preferences.GetInt("LastGroupIndex", -1);

            if (savedGroupIndex == -1)
            {
                // if there is no group index then there is no need
                // to do anything.
                return;
            }

            // if the user has selected a group then we need to restore that selection
            // else we just do what we always do but we have to set the index now in 
            // case the spinner hasn't been populated yet.

            m_overrideToSpinnerIndex = preferences.GetInt("LastToIndex", -1);

            // Rebuilds the To list for the saved group straight away. The saved To index has to
            // wait until the spinner has caught up, so it is applied later by
            // CheckToSpinnerSelection.
            PopulateToSpinner(m_groups[savedGroupIndex]);

            // The half-second delay gives the group spinner's own ItemSelected time to run
            // PopulateToSpinner first. Otherwise the restored To selection would be wiped by that
            // later rebuild.
            Pause pause = new Pause(500, new Pause.CallBack(CheckToSpinnerSelection), this);
            pause.PauseOnAnotherThread();
        }

        private void CheckToSpinnerSelection()
        {
            if (m_overrideToSpinnerIndex != -1)
            {
                // if we are going to override the index then do it.
                // otherwise ignore it as we are just repeating the
                // regular setup.
                m_toSpinner.SetSelection(m_overrideToSpinnerIndex);
                // Reset to -1 so the saved index is applied only once and later group changes
                // behave normally.
                m_overrideToSpinnerIndex = -1;
            }
        }

        protected override void OnPause()
        {
            ISharedPreferences preferences = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(this);
            var editor = preferences.Edit();
            editor.PutString("LastText", m_messageText.Text);

            // The To and group positions are written on every pause, not only on rotation. They
            // are read back only when WasRotated is true.
            int toSpinnerIndexBeforeReset = m_toSpinner.SelectedItemPosition;
            editor.PutInt("LastToIndex", toSpinnerIndexBeforeReset);

            toSpinnerIndexBeforeReset = m_groupSpinner.SelectedItemPosition;
            editor.PutInt("LastGroupIndex", toSpinnerIndexBeforeReset);

            editor.Commit();
            base.OnPause();
        }

        /// <summary>
        /// Gives all our controls a border
        /// </summary>
        private void PlaceBorderAroundInputs()
        {
            ViewSupport.AddBorderToView(m_messageText, this);
            ViewSupport.AddBorderToView(m_toSpinner, this);
            ViewSupport.AddBorderToView(m_groupSpinner, this);
            ViewSupport.AddBorderToView(m_jobSpinner, this);
        }

        private void PopulateSpinners()
        {
            PopulateUserGroupsSpinner();
            PopulateJobsSpinner();
        }

        private void PopulateUserGroupsSpinner()
        {
            m_groups = new List<string>();

            // we will get a list of user groups from what we know is this organization's users.
            foreach (ConnectUser user in this.m_ConnectUsers)
            {
                // Each group name is listed once. Users with an empty group name add no entry of
                // their own.
                if (!m_groups.Contains(user.UserGroup.GroupName) && user.UserGroup.GroupName != "")
                {
                    m_groups.Add(user.UserGroup.GroupName);
                }
            }

            m_groups.Sort();
            // this is the total of all users and should not be taken
            // literally. It is much easier to use this scheme that it
            // is to try to distinguish between a user in this group and
            // a user in another group later. This makes all these distinctions
            // in one place.
            m_groups.Insert(0, "<All Users>");
            m_groupSpinner.ItemSelected += m_groupSpinner_ItemSelected;

            var userGroupAdapter = new ConnectArrayAdapter(this, m_groupSpinner, m_groups);
            userGroupAdapter.TextGravity = GravityFlags.CenterHorizontal;
            m_groupSpinner.Adapter = userGroupAdapter;
        }

        private void m_groupSpinner_ItemSelected(object sender, Android.Widget.AdapterView.ItemSelectedEventArgs e)
        {
            if (e.Position >= 0 && e.Position < m_groups.Count)
            {
                PopulateToSpinner(m_groups[e.Position]);
            }
        }

        /// <summary>
        /// This method sets the "To" spinner to all the users in the given group.
        /// </summary>
        /// <param name="userGroup">The user group for the users to be shown.</param>
        private void PopulateToSpinner(string userGroup)
        {
            m_users = new List<string>();

            foreach (ConnectUser user in this.m_ConnectUsers)
            {
                // The all-users entry matches every user, so its To list holds all loaded users.
                if (user.UserGroup.GroupName == userGroup || userGroup == "<All Users>")
                {
                    if (!m_users.Contains(user.FullName))
                    {
                        m_users.Add(user.FullName);
                    }
                }
            }

            m_users.Sort();
            // After both inserts, 0 is the prompt and 1 is the whole group. Named users therefore
            // start at position 2.
            m_users.Insert(0, "<Everyone In Group>");
            m_users.Insert(0, "<Please Select>");

            var userGroupAdapter = new ConnectArrayAdapter(this, m_toSpinner, m_users);
            userGroupAdapter.TextGravity = GravityFlags.CenterHorizontal;
            m_toSpinner.Adapter = userGroupAdapter;
        }

        /// <summary>
        /// Populate the job spinner.
        /// </summary>
        private void PopulateJobsSpinner()
        {
            m_jobDetails = JobDetails.GetJobDescriptionAndId();
            m_jobs = new List<string>(m_jobDetails.Keys.ToArray());
            m_jobs.Sort();
            m_jobs.Insert(0, "<Not concerning a " + JobNameManager.SingularName.ToLower() + ">");

            var jobAdapter = new ConnectArrayAdapter(this, m_jobSpinner, m_jobs);
            m_jobSpinner.Adapter = jobAdapter;
            jobAdapter.TextGravity = GravityFlags.CenterHorizontal;

            // A job id of 0 or less from the intent means no job is preselected.
            if (m_jobID > 0)
            {
                // we have to select the index +1
                int selection = m_jobs.Skip(1).ToList().FindIndex(j => m_jobDetails[j] == m_jobID);
                if (selection != - 1) // the first spinner entry is some instructions.
                {
                    // Plus one because position 0 of the job spinner is the "not concerning"
                    // entry. The index is taken from the sorted descriptions after that entry.
                    m_jobSpinner.SetSelection(selection + 1);
                }
            }
        }

        private void LoadUsersFromDatabase()
        {
            m_ConnectUsers = new ConnectUserList();
            string sqlQuery = "SELECT * from users";
            DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sqlQuery);
            if (dt != null)
            {
                foreach (var row in dt.Rows)
                {
                    var u = new ConnectUser();
                    u.OpenFields((DataRow)row);
                    // Only users flagged External or Internal are offered as recipients.
                    if (u.External || u.Internal) // There appears to be an error when specifying 'Team'
                    {
                        m_ConnectUsers.Add(u);
                    }
                }
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater inflater = new MenuInflater(this);
            inflater.Inflate(Resource.Menu.Menu_New_Message_Send, menu);

            m_sendItem = menu.FindItem(Resource.Id.message_send_send_item);

            // When rotation restored real text, Send stays enabled. Otherwise it stays disabled
            // until the first click or edit clears the hint.
            if (m_overrideSetEnabled)
            {
                // if we know better then let it be overridden.
            }
            else
            {
                // otherwise disable this.
                m_sendItem.SetEnabled(false);
            }
            m_readReceiptMenuItem = menu.FindItem(Resource.Id.message_send_read_receipt);
            m_replyRequiredMenuItem = menu.FindItem(Resource.Id.message_send_reply_required);

            // Tick states are loaded in OnRestoreInstanceState before the menu exists and are
            // applied here once. They are cleared afterwards so a later menu rebuild does not flip
            // them back.
            if (m_menuPreferences != null)
            {
                if (m_menuPreferences.ReadReceipt)
                {
                    FlipMenuItem(m_readReceiptMenuItem);
                }
                if (m_menuPreferences.ReplyRequired)
                {
                    FlipMenuItem(m_replyRequiredMenuItem);
                }
                m_menuPreferences = null;
            }

            return base.OnCreateOptionsMenu(menu);
        }

        private void LineCalculator()
        {
            float textSize = m_messageText.TextSize;

            Rect bounds = new Rect();
            Paint textPaint = new Paint();
            textPaint.TextSize = textSize;
            textPaint.GetTextBounds(m_messageText.Text, 0, m_messageText.Text.Length, bounds);
            int height = bounds.Width();

            int width = m_messageText.Width;
            int linesNeeded = (int)Math.Ceiling((double)height / width);
        }

        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.message_send_send_item:
                    SendMessage();
                    break;
                case Resource.Id.message_send_read_receipt:
                    FlipMenuItem(this.m_readReceiptMenuItem);
                    break;
                case Resource.Id.message_send_reply_required:
                    FlipMenuItem(this.m_replyRequiredMenuItem);
                    break;
            }

            return base.OnMenuItemSelected(featureId, item);
        }
        /// <summary>
        /// Flips the menu item from selected to unselected by adding or removing the tick on the menu item.
        /// </summary>
        /// <param name="menuItem">The menu item to be flipped.</param>
        private void FlipMenuItem(IMenuItem menuItem)
        {
            // The tick prefix "√ " in the title is the only record of whether the option is
            // selected. Sending and saving state both read it back through IsMenuTextSelected.
            string title = menuItem.TitleCondensedFormatted.ToString();
            if (title.Contains("√ "))
            {
                title = title.Replace("√ ", "");
            }
            else
            {
                title = "√ " + title;
            }
            menuItem.SetTitle(title);
        }


        private void SendMessage()
        {
            int spinnerIndex = m_toSpinner.SelectedItemPosition;
            // Position 0 is the prompt, so it counts as no recipient. m_users is null until a
            // group has been selected.
            if (m_users == null || spinnerIndex <= 0)
            {
                MessageBox.Show("Please choose who you are going to send the message to.", "Choose recipient.");
                return;
            }

            if (m_messageText.Text.Trim().Length == 0)
            {
                MessageBox.Show("Please enter a message.", "Enter message");
                return;
            }

            string messageText;
            // Position 1 is the group entry. Its lookup finds no user by that name, and the
            // resulting exception is logged as "not the same user".
            if (IsSenderTheSameAsLoggedInUser(spinnerIndex))
            {
                messageText = "Are you sure you want to send this message, it is to yourself?";
            }
            else
            {
                messageText = "Are you sure you want to send this message?";
            }

            Aldator.Common.AndroidDialogBox.ShowDialogBox(this, "Send Message?", messageText, "Yes", "No", UserChoseToSend);
        }

        private bool IsSenderTheSameAsLoggedInUser(int spinnerIndex)
        {
            try
            {
                // The recipient is looked up by the display name at this spinner position. Any
                // failure returns false, so the plain confirmation is shown.
                ConnectUser sendingUser = this.m_ConnectUsers.FindByName(this.m_users[spinnerIndex]);
                return sendingUser.UserID == Aldator.Connect.Common.TSetupBase.User.UserID;
            }
            catch (Exception error)
            {
                Log.WriteLog("A problem occurred in IsSenderTheSameAsLoggedInUser.", ELogType.Error);
                Log.WriteErrorLog(error);
                return false;
            }
        }

        private void UserChoseToSend(object sender, DialogClickEventArgs e)
        {
            try
            {
                Aldator.Common.Log.WriteLog("Sending Message", Aldator.Common.ELogType.Debug);
                var receiverIds = this.GetRecipientIds();
                SendMessage(receiverIds);
            }
            catch (Exception error)
            {
                AlertHandler.SendAlert(5729, "A problem occurred sending a message", error, (int)AlertHandler.Severity.Major);
            }
        }

        private void SendMessage(List<string> ids)
        {
            List<Aldator.Connect.Common.UserMessages.NewMessage> messages = new List<Aldator.Connect.Common.UserMessages.NewMessage>();
            Aldator.Connect.Common.UserMessages.NewMessage newMessage;
            // One message is built per recipient id, all with the same text, job and flags.
            foreach (string id in ids)
            {
                newMessage = new Aldator.Connect.Common.UserMessages.NewMessage();
                newMessage.EnteredDT = Aldator.Common.TConverting.GetCurrentDT();
                newMessage.JobID = this.GetJobID();
                newMessage.To = id;
                newMessage.MessageText = this.m_messageText.Text;
                newMessage.ResponseRequired = this.IsMenuTextSelected(m_replyRequiredMenuItem.TitleFormatted.ToString());
                newMessage.ReadReceipt = this.IsMenuTextSelected(m_readReceiptMenuItem.TitleFormatted.ToString());
                messages.Add(newMessage);
            }

            // don't enable the rotation of the screen during a send because of the 
            // amount of data being passed around can cause a small pause and then
            // the screen rotation can occur leaving a distorted screen.
            this.RequestedOrientation = Android.Content.PM.ScreenOrientation.Nosensor;
            SendMessage sm = new SendMessage(messages, this);
            sm.Send();
        }

        private bool IsMenuTextSelected(string text)
        {
            return text.Contains("√");
        }

        public override void OnBackPressed()
        {
            // if they haven't even started entering data then just allow the close.
            if (!m_isFirstClick)
            {
                Aldator.Common.AndroidDialogBox.ShowDialogBox(this, "Close?", "Are you sure you want to close? The message data will be lost", "Yes", "No", UserChoseToClose);
            }
            else
            {
                base.OnBackPressed();
            }
        }

        private void UserChoseToClose(object sender, DialogClickEventArgs e)
        {
            base.OnBackPressed();
        }

        private List<string> GetRecipientIds()
        {
            List<string> ids = new List<string>();
            int spinnerIndex = m_toSpinner.SelectedItemPosition;
            string recipient = m_users[spinnerIndex];
            if (recipient == "<Everyone In Group>")
            {
                // Loops over the whole list, prompt and group entries included. Only names that
                // resolve to a loaded user add an id, so the two header entries drop out.
                foreach (string user in m_users)
                {
                    ConnectUser connectUser = this.m_ConnectUsers.FindByName(user);
                    if (connectUser != null)
                    {
                        ids.Add(connectUser.UserID);
                    }
                }
            }
            else
            {
                // A single named user is resolved by full name. The To list drops duplicate names,
                // so two users who share a name give whichever one FindByName returns.
                ids.Add(this.m_ConnectUsers.FindByName(recipient).UserID);
            }
            return ids;
        }

        private int GetJobID()
        {
            int spinnerSelection = m_jobSpinner.SelectedItemPosition;
            // Position 0, no selection (-1) and anything past the list all give job id 0.
            if (spinnerSelection <= 0 || spinnerSelection > this.m_jobs.Count - 1)
            {
                // if there is nothing selected or it is just the instructions return 0
                return 0;
            }

            // Jobs are looked up by description, so the descriptions must be unique dictionary
            // keys.
            return m_jobDetails[m_jobs[spinnerSelection]];
        }

        #endregion

        #region private class

        private class RestoreMenuPreferences
        {
            public bool ReadReceipt { get; set; }
            public bool ReplyRequired { get; set; }
        }


        #endregion


        #region protected methods

        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            try
            {
                base.OnRestoreInstanceState(savedInstanceState);

                // because we may want to edit the menu after it has been created and before it is 
                // needed we will save it's preferences now and then edit it during the OnCreateOptionsMenu
                ISharedPreferences prefs = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(this);
                bool readReceipt = prefs.GetBoolean("ReadReceipt", false);
                bool replyRequired = prefs.GetBoolean("ReplyRequired", false);

                m_menuPreferences = new RestoreMenuPreferences()
                {
                    ReadReceipt = readReceipt,
                    ReplyRequired = replyRequired
                    
                };
            }
            catch (Exception error)
            {
                AlertHandler.SendAlert(6941, "A problem occurred in OnRestoreInstanceState", error, (int)AlertHandler.Severity.Major);
            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            try
            {
                base.OnSaveInstanceState(outState);

                bool replyRequired;
                // The menu items are null when the options menu was never created. Both flags then
                // save as false.
                if (m_replyRequiredMenuItem != null)
                {
                    replyRequired = this.IsMenuTextSelected(m_replyRequiredMenuItem.TitleFormatted.ToString());
                }
                else
                {
                    replyRequired = false;
                }

                bool readReceipt;
                if (m_readReceiptMenuItem != null)
                {
                    readReceipt = this.IsMenuTextSelected(m_readReceiptMenuItem.TitleFormatted.ToString());
                }
                else
                {
                    readReceipt = false;
                }

                ISharedPreferences prefs = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(this);
                var editor = prefs.Edit();
                editor.PutBoolean("ReadReceipt", readReceipt); 
                editor.PutBoolean("ReplyRequired", replyRequired);
                editor.Commit();
                
            }
            catch (Exception error)
            {
                AlertHandler.SendAlert(6940, "A problem occurred in NewMessage.OnSaveInstanceState", error, (int) AlertHandler.Severity.Major);
            }

        }
        #endregion
    }
}
