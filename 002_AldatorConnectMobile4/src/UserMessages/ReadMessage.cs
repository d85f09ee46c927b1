/*
 * Shows one received user message and lets the user reply to it, forward it or delete it. The
 * message is loaded either by message ID from MessagesList or, when no ID is given, from
 * ObjectStorer under a GUID. In GUID mode the view is read-only: the reply box is hidden, the menu
 * is not built, the reply flags are cleared, and Back releases the stored object. The reply box
 * first shows the placeholder "Write your reply here...". The first click or text change clears it
 * and enables the Reply menu item. A static flag and a saved preference carry this state across a
 * rotation. Back and Delete may first ask the user to reply when the message requires a response.
 */
using Android.App;
using Android.OS;
using Android.Widget;
using System;
using System.Data;
using Android.Views;
using Android.Text;
using Android.Text.Style;
using Aldator.ConnectMobile4.Templates;
using Android.Graphics.Drawables;
using Aldator.ConnectMobile4.Support;
using static Aldator.Common.TConverting;
using static Aldator.Common.VIEWFuncs;
using static Aldator.Connect.JobLibrary.TemplateProcessing.TemplateForm;
using static Aldator.Connect.Common.DatabaseSQLite;
using static Aldator.Connect.Common.TSetupBase;
using Android.Content;
using Aldator.Common;
using Android.Content.PM;
using static Aldator.ConnectMobile4.Support.ObjectStorer;
using Android.Preferences;

namespace Aldator.ConnectMobile4.UserMessages
{
    [Activity(Label = "Received Message")]
    public class ReadMessage : BaseActivity
    {
        /// <summary>
        /// Stays true until the placeholder has been cleared; OnCreate sets it to false on a
        /// rotation if text other than the placeholder was saved.
        /// </summary>
        private bool m_isFirstClick = true;
        private EditText m_newMessageText;
        private Aldator.Connect.Common.UserMessages.ReceivedMessage m_messageData;
        private string m_guid;
        private IMenuItem m_sendItem;
        /// <summary>
        /// Static, so it keeps its value when the activity is recreated after a rotation and for
        /// later ReadMessage instances in the same process. OnCreateOptionsMenu reads it to decide
        /// whether Reply starts enabled.
        /// </summary>
        private static bool m_enableSendItem = false;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.read_message);
            m_newMessageText = FindViewById<EditText>(Resource.Id.EditTextMessageText);
            ViewSupport.AddBorderToView(m_newMessageText, this);
            var fromText = FindViewById<TextView>(Resource.Id.TextViewFrom);
            fromText.SetTextColor(Android.Graphics.Color.Black);
            var sentText = FindViewById<TextView>(Resource.Id.TextViewSent);
            sentText.SetTextColor(Android.Graphics.Color.Black);
            var messageText = FindViewById<TextView>(Resource.Id.TextViewMessageContent);
            messageText.SetTextColor(Android.Graphics.Color.Black);
            int messageId = Aldator.Common.TConverting.ToInt(Intent.GetStringExtra("messageId"));
            m_guid = Intent.GetStringExtra("guid");
            // A messageId of -1 selects the GUID path, where the message object was stored in
            // ObjectStorer by the activity that started this one.
            if (messageId != -1)
            {
                m_messageData = MessagesList.GetMessageById(messageId);
            }
            else
            {
                m_messageData = ObjectStorer.GetData<Connect.Common.UserMessages.ReceivedMessage>(m_guid);
            }
             if (m_messageData == null)
            {
                // If neither source finds the message, the activity closes straight away and the
                // rest of the setup is skipped.
                Android.Widget.Toast.MakeText(this, "The message cannot be displayed", ToastLength.Long).Show();
                Finish();
                return;
            }
            if (m_guid != null && m_guid != "")
            {
                // Viewing by GUID clears the reply flags, so the reply prompts on Back and Delete
                // never appear, and it hides the reply box.
                m_messageData.ReadReceipt = false;
                m_messageData.ResponseRequired = false;
                m_newMessageText.Visibility = ViewStates.Invisible;
            }

            m_messageData.DoReadMessage();

            TextView jobDetails = FindViewById<TextView>(Resource.Id.TextViewRegarding);
            jobDetails.SetTextColor(Android.Graphics.Color.Black);
            this.SetJobTextView(jobDetails);

            var from = new SpannableString("From: " + m_messageData.EnteredByName);
            // The span covers characters 0 to 5, the label "From:", which is drawn at three
            // quarters of the normal size; the "Sent:" span below works the same way.
            from.SetSpan(new RelativeSizeSpan(0.75f), 0, 5, (SpanTypes)(int)SpanTypes.InclusiveInclusive);
            fromText.SetText(from, TextView.BufferType.Normal);

            var sent = new SpannableString("Sent: " + m_messageData.EnteredDT.ToString("dd/MMM/yyyy HH:mm"));
            sent.SetSpan(new RelativeSizeSpan(0.75f), 0, 5, (SpanTypes)(int)SpanTypes.InclusiveInclusive);
            sentText.SetText(sent, TextView.BufferType.Normal);
            messageText.SetText(m_messageData.MessageText, TextView.BufferType.Normal);

            m_newMessageText.SetTextColor(Android.Graphics.Color.Gray);
            m_newMessageText.Click += m_newMessageText_Click;
            m_newMessageText.AfterTextChanged += m_newMessageText_AfterTextChanged;

            if (this.WasRotated)
            {
                this.CheckMessageTextOnRotation();
            }

            var topLinLayout = FindViewById<LinearLayout>(Resource.Id.LinLayoutReadMessage);
            var sep = GetSeperator(this, Android.Graphics.Color.Black);
            // Each insertion shifts later children down, so children A, B, C become A, sep, B,
            // sep, C: a separator follows each of the first two original rows.
            topLinLayout.AddView(sep, 1);
            sep = GetSeperator(this, Android.Graphics.Color.Black);
            topLinLayout.AddView(sep, 3);

            // Keeps the soft keyboard hidden when the activity opens, even though the reply box is
            // editable.
            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
        }

        private void SetJobTextView(TextView jobTextView)
        {
            try
            {
                string jobDesc = Connect.JobLibrary.JobData.JobDetails.GetJobDescription(m_messageData.JobID);

                // With no job description, the whole "Regarding" text view is removed from its row
                // rather than shown empty. Errors raise alert 6253 and the screen still opens.
                if (jobDesc == null || jobDesc == "")
                {
                    LinearLayout layoutContainingTextView = FindViewById<LinearLayout>(Resource.Id.LinLayoutReadMessageJobRow);
                    layoutContainingTextView.RemoveView(jobTextView);
                }
                else
                {
                    SpannableString regarding = new SpannableString("Regarding: " + jobDesc);
                    // Characters 0 to 10 are the label "Regarding:", drawn smaller than the
                    // description after it.
                    regarding.SetSpan(new RelativeSizeSpan(0.75f), 0, 10, (SpanTypes)(int)SpanTypes.InclusiveInclusive);
                    jobTextView.SetText(regarding, TextView.BufferType.Normal);
                }
            }
            catch (Exception ex)
            {
                Connect.Common.AlertHandler.SendAlert(6253, "A problem occurred setting the job description in ReadMessage", ex, Connect.Common.EAction.Continue);
            }
        }

        private void CheckMessageTextOnRotation()
        {
            ISharedPreferences preferences = PreferenceManager.GetDefaultSharedPreferences(this);
            string preferenceText = preferences.GetString("LastTextReadMsg", "");

            // Any saved text other than the placeholder, including an empty string or a missing
            // preference, marks the reply box as already edited. The click handler is detached and
            // Reply stays enabled.
            if (preferenceText != "Write your reply here...")
            {
                m_newMessageText.SetTextColor(Android.Graphics.Color.Black);
                m_newMessageText.Click -= m_newMessageText_Click;
                this.m_isFirstClick = false;
                ReadMessage.m_enableSendItem = true;
            }
        }

        protected override void OnPause()
        {
            ISharedPreferences preferences = PreferenceManager.GetDefaultSharedPreferences(this);
            var editor = preferences.Edit();
            // Saves the reply box text every time the activity pauses, so
            // CheckMessageTextOnRotation can read it back after the activity is recreated.
            editor.PutString("LastTextReadMsg", m_newMessageText.Text);
            editor.Commit();

            base.OnPause();
        }

        private void PopulateJobDetails(TextView jobDetails)
        {
            try
            {
                string strSQL = "SELECT displayjobtype, title FROM jobs WHERE id = " + Connect.Common.DatabaseSQLite.Sanitize(m_messageData.JobID);

                DataTable dt = Connect.Common.DatabaseSQLite.ExecuteQuery(Connect.Common.TSetupBase.Database.SystemDatabase.ConnectionString, strSQL);

                string detailText = "";
                if (dt.Rows.Count > 0)
                {
                    string displayJobType = dt.Rows[0]["displayjobtype"].ToString();
                    string title = dt.Rows[0]["title"].ToString();
                    // Joins the job type and title with a comma only when both are present:
                    // "Repair" and "Boiler" give "Regarding Repair, Boiler", and a title alone
                    // gives "Regarding Boiler".
                    if (displayJobType != "")
                    {
                        detailText += displayJobType;
                    }
                    if (title != "")
                    {
                        if (detailText.Length > 0)
                        {
                            detailText += ", ";
                        }
                        detailText += title;
                    }
                }
                // Covers both a missing job row and a row where both columns are empty.
                if (detailText == "")
                {
                    detailText = "Could not load job details";
                }
                else
                {
                    detailText = "Regarding " + detailText;
                }
                jobDetails.SetText(detailText, TextView.BufferType.Normal);
            }
            catch (Exception ex)
            {
                Connect.Common.AlertHandler.SendAlert(5726, "A problem occurred getting the job details for job id [" + m_messageData.JobID.ToString() + "]", ex, Connect.Common.EAction.Continue);
            }
        }

        public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
        {
            // The menu is only built for messages loaded by ID; in GUID mode m_sendItem stays
            // null.
            if (m_guid == null || m_guid == "")
            {
                MenuInflater.Inflate(Resource.Menu.messagereadmenu, menu);
                m_sendItem = menu.FindItem(Resource.Id.messagereadmenuReply);
                m_sendItem.SetEnabled(ReadMessage.m_enableSendItem);
            }
            return base.OnCreateOptionsMenu(menu);
        }

        private void m_newMessageText_Click(object sender, EventArgs e)
        {
            if (m_isFirstClick)
            {
                this.ProcessFirstClick();
            }
        }

        private void m_newMessageText_AfterTextChanged(object sender, Android.Text.AfterTextChangedEventArgs e)
        {
            if (m_isFirstClick)
            {
                this.ProcessFirstClick();
            }
        }

        private void ProcessFirstClick()
        {
            // The handlers are detached before SetText(""), which raises AfterTextChanged;
            // otherwise that event would run this method again and wipe the user's later typing.
            m_newMessageText.Click -= m_newMessageText_Click;
            m_newMessageText.AfterTextChanged -= m_newMessageText_AfterTextChanged;
            m_newMessageText.SetText("", TextView.BufferType.Normal);
            m_newMessageText.SetTextColor(Android.Graphics.Color.Black);
            this.m_isFirstClick = false;
            if (m_sendItem != null)
            {
                m_sendItem.SetEnabled(true);
            }
            // Set even when the menu does not exist yet, so a menu created later starts with Reply
            // enabled.
            ReadMessage.m_enableSendItem = true;
        }

        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.messagereadmenuDelete:
                    CheckReplyPromptDeletePressed();
                    break;

                case Resource.Id.messagereadmenuReply:
                    SendReply();
                    break;

                case Resource.Id.messagereadmenuForward:
                    ForwardMessage();
                    break;
            }


            // The base call runs for every item, including the ones handled above.
            return base.OnMenuItemSelected(featureId, item);
        }

        private void ForwardMessage()
        {
            var intent = new Intent();
            Bundle bundle = new Bundle();
            // NewMessage receives the job ID and the ID of the message being forwarded.
            bundle.PutInt("jobId", m_messageData.JobID);
            bundle.PutInt("forwardingid", m_messageData.MessageID);
            intent.PutExtras(bundle);
            intent.SetClass(this, typeof(NewMessage));
            StartActivity(intent);
        }

        private void DeleteMessage()
        {
            Aldator.Common.AndroidDialogBox.ShowDialogBox(this, "Delete Message?",
                   "Are you sure you want to delete this message?", "Yes", "No",
                   UserChoseToDeleteMessage);
        }

        private void UserChoseToDeleteMessage(object sender, DialogClickEventArgs e)
        {
            // Runs only when the user answers Yes; the activity then closes.
            m_messageData.DeleteMessageFromDatabase();
            this.Finish();
        }

        private void SendReply()
        {
            // Both an empty box and the untouched placeholder are rejected before anything is
            // sent.
            if (m_newMessageText.Text.Length == 0
                || m_newMessageText.Text == "Write your reply here...")
            {
                Android.Widget.Toast.MakeText(this, "You must enter some text!", ToastLength.Long).Show();
                return;
            }
            Connect.Common.UserMessages.ReplyMessage reply = new Connect.Common.UserMessages.ReplyMessage();
            reply.EnteredDT = Aldator.Common.TConverting.GetCurrentDT();
            reply.MessageText = m_newMessageText.Text;
            reply.ReplyToMessageID = m_messageData.MessageID;
            // The reply goes to the original sender, stays on the same job and points back to the
            // message it answers.
            reply.To = m_messageData.EnteredByID;
            reply.JobID = m_messageData.JobID;

            Aldator.ConnectMobile4.UserMessages.SendMessage sendMsg = new Aldator.ConnectMobile4.UserMessages.SendMessage(reply, this);
            // Sending runs on a background thread; SendMessage reports the result and then
            // finishes this activity.
            sendMsg.Send();
            return;
        }

        public override void OnBackPressed()
        {
            // GUID mode frees the stored message object and closes with no prompts.
            if (this.m_guid != null && this.m_guid != "")
            {
                ObjectStorer.RemoveData(this.m_guid);
                base.OnBackPressed();
            }
            else
            {
                this.CheckReplyPromptOnBackPressed();
            }
        }

        private void CheckReplyPromptDeletePressed()
        {
            if (m_messageData != null && m_messageData.ResponseRequired)
            {
                this.ShowReplyPrompt(this.UserChoseToDelete);
            }
            else
            {
                this.DeleteMessage();
            }
        }

        private void CheckReplyPromptOnBackPressed()
        {
            // Unsent reply text is checked first, so the "reply required" prompt only appears when
            // there is no draft to lose.
            if (m_newMessageText.Text != "" && m_newMessageText.Text != "Write your reply here...")
            {
                Aldator.Common.AndroidDialogBox.ShowDialogBox(this, "Close?",
                    "Are you sure you want to close? The reply will be lost", "Yes", "No",
                    UserChoseToGoBack);
            }
            else if (m_messageData != null && m_messageData.ResponseRequired)
            {
                this.ShowReplyPrompt(this.UserChoseToGoBack);
            }
            else
            {
                base.OnBackPressed();
            }
        }

        private void ShowReplyPrompt(EventHandler<DialogClickEventArgs> negativeEventHandler)
        {
            Aldator.Common.AndroidDialogBox.ShowDialogBox(this, "Reply",
                "A reply is required. Do you wish to reply now?", "Yes", "No",
                this.UserChoseToReply, negativeEventHandler);
            // Records that the user was prompted once ShowDialogBox returns, whichever button the
            // user then picks.
            m_messageData.DatabaseReplyPrompted();
        }

        private void UserChoseToReply(object sender, DialogClickEventArgs e)
        {
            // Yes simulates a click on the reply box; if it still shows the placeholder, the click
            // clears it and enables Reply.
            m_newMessageText.PerformClick();
        }

        private void UserChoseToGoBack(object sender, DialogClickEventArgs e)
        {
            base.OnBackPressed();
        }

        private void UserChoseToDelete(object sender, DialogClickEventArgs e)
        {
            this.DeleteMessage();
        }
    }
}
