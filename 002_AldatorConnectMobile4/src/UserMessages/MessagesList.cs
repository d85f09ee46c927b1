/*
 * Shows the user's received messages as an Android list screen and lets them open, search, write
 * or delete messages. Each OnResume, and each server RefreshMessagesList event while the screen is
 * active, starts a BackgroundWorker. The worker loads every message into the shared static list
 * and builds one row view per message, and its completion handler installs a new adapter over
 * those rows. A long-press remembers the row index, which the Delete menu item then reads.
 * Deleting runs a chain of confirmation dialogs whose callbacks share m_messageToDelete, and it
 * finishes by deleting from the database and reloading.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.Common.UserMessages;
using Aldator.Connect.JobLibrary.ServerCommunication;
using Aldator.ConnectMobile4.Support;

using Aldator.ConnectMobile4.Notifications;
using ServerCommunicationRequests = Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests;

namespace Aldator.ConnectMobile4.UserMessages
{
    [Activity(Label = "Messages")]
    public class MessagesList: BaseListActivity 
    {
        /// <summary>
        /// Shared by all instances and replaced on every successful load; stays null until the
        /// first load, so readers such as GetMessageById must handle null.
        /// </summary>
        static List<ReceivedMessage> m_messageData;
        public static List<ReceivedMessage> MessageData { get { return m_messageData; } }
        /// <summary>
        /// Row index chosen by long-press, or -1 for none; it is reset to -1 whenever a reload
        /// delivers a new view list, because old indices would point into the previous rows.
        /// </summary>
        private int m_selectedIndex = -1;

        /// <summary>
        /// True from OnCreate/OnResume until OnPause; the server refresh handler stays subscribed
        /// while paused, so this flag is what stops paused reloads.
        /// </summary>
        private bool m_isActive;

        /// <summary>
        /// The rows currently shown; it is kept unchanged when a load fails, because the completion
        /// handler only replaces it on a non-null result.
        /// </summary>
        MessagesViewItemList m_viewList;
        /// <summary>
        /// Carries the message being deleted across the dialog callbacks; each path that ends the
        /// delete flow (decline, reply, or completed delete) sets it back to null.
        /// </summary>
        private ReceivedMessage m_messageToDelete;

        /// <summary>
        /// GetMessageById
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static ReceivedMessage GetMessageById(int id)
        {
            // Before the first load there is no data, so every lookup returns null.
            if (MessageData == null)
                return null;

            // Linear scan in list order; if two messages share an ID, the first one wins.
            foreach (ReceivedMessage message in MessageData)
            {
                if (message.MessageID == id )
                    return message;
            }
            
            return null;
        }

        /// <summary>
        /// OnCreate
        /// </summary>
        /// <param name="bundle"></param>
        protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.messagelist);

            // Registering the list is what makes a long-press call OnCreateContextMenu.
            RegisterForContextMenu(base.ListView);
            base.ListView.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs>(ListView_ItemClick);

            // Paired with the unsubscribe in OnDestroy; a static event holds a reference to this
            // instance until it is removed.
            ServerCommunicationRequests.Admin.RefreshMessagesList += RefreshMessageListEventHandler;

            m_isActive = true;
        }

        /// <summary>
        /// RefreshMessageListEventHandler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RefreshMessageListEventHandler(object sender, EventArgs e)
        {
            // Ignoring events while paused loses nothing, since OnResume reloads anyway.
            if (!m_isActive)
                return;

            // The reload goes through ActivitySupport.RunOnActivityThread with this activity,
            // rather than being run directly in the event handler.
            ActivitySupport.RunOnActivityThread(this, () => { RefreshData(); });
        }

        /// <summary>
        /// OnDestroy
        /// </summary>
        protected override void OnDestroy()
		{
            // Without this, the static event would keep the destroyed activity reachable and keep
            // calling its handler.
            ServerCommunicationRequests.Admin.RefreshMessagesList -= RefreshMessageListEventHandler;

            base.OnDestroy();
		}
		
		
		/// <summary>
		/// OnPause
		/// </summary>
		protected override	void  OnPause()
		{
            try
            {
                base.OnPause();
                // Set after base.OnPause, so if the base call throws, the flag stays true.
                m_isActive = false;
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6528, "A problem occurred in MessagesList.OnDestroy.", ex, 2);
            }
		}


        /// <summary>
        /// ListView_ItemClick
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The cast holds because the adapter's GetView returns the MessagesViewItem itself as
            // the row view.
            MessagesViewItem viewItem = (MessagesViewItem)e.View;
            ReadMessage(viewItem.Message);
        }

        /// <summary>
        /// RefreshData
        /// </summary>
        private void RefreshData()
        {
            // Each call starts its own worker; overlapping reloads run side by side, and whichever
            // completes last sets the adapter.
            System.ComponentModel.BackgroundWorker bw = new System.ComponentModel.BackgroundWorker();

            bw.DoWork += new System.ComponentModel.DoWorkEventHandler(bw_RefreshData);
            bw.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bw_RefreshDataDone);
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// bw_RefreshData
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bw_RefreshData(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                // Progress display is set up here and closed in finally, so it is dismissed even
                // when loading throws.
                Processing.Setup(3);
                Processing.Update("Loading messages");
                Log.WriteLog("Loading Messages", ELogType.LogInformation);

                // The static list is replaced before the rows are built, so if building fails,
                // MessageData is newer than what is on screen.
                m_messageData = ReceivedMessageList.OpenAllMessages();

                e.Result = new MessagesViewItemList(this, m_messageData);
            }
            catch (Exception ex)
            {
                // After an exception, e.Result is left unset, so the completion handler sees null
                // and keeps the previous rows.
                AlertHandler.SendAlert(5730, "A problem occurred loading the messages",
                                       ex, 2);
            }
            finally
            {
                Processing.Complete();
            }
        }

        /// <summary>
        /// bw_RefreshDataDone
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bw_RefreshDataDone(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try
            {
                // A null result keeps both the old m_viewList and the old m_selectedIndex.
                if (e.Result != null)
                {
                    m_viewList = (MessagesViewItemList)e.Result;
                    m_selectedIndex = -1;
                }
                // A fresh adapter is created on every completion instead of the old one being
                // updated, so the ListView always points at the current m_viewList.
                MessagesListAdapter listAdapter = new MessagesListAdapter(this, m_viewList);
                ListAdapter = listAdapter;
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6574, "A problem occurred in MessagesList.bw_RefreshDataDone", ex, 2);
            }
        }

        /// <summary>
        /// OnCreateOptionsMenu
        /// </summary>
        /// <param name="menu"></param>
        /// <returns></returns>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater inflater = new MenuInflater(this);
            inflater.Inflate(Resource.Menu.MessageMenu, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// OnMenuItemSelected
        /// </summary>
        /// <param name="featureId"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            // Context-menu choices also arrive here; id 1 is the Delete item added in
            // OnCreateContextMenu with menu.Add(0, 1, 0, ...).
            switch (item.ItemId)
            {
                case Resource.Id.menuNewMessage:
                    NewMessage();
                    break;

                case Resource.Id.menuSync:
                    ViewSupport.UserInitiatedSync();
                    break;

                case Resource.Id.menuMessageSearch:
                    SearchMessages();
                    break;

                case 1: // DELETE CONTEXT MENU
                    DeleteMessage();
                    break;

                default:
                    break;
            }

            // The base method is called for every item, whether or not it was handled above.
            return base.OnMenuItemSelected(featureId, item);
        }

        /// <summary>
        /// SearchMessages
        /// </summary>
        private void SearchMessages()
        {
            //create your intent
            Intent intent = new Intent();

            //set context (this -> getApplicationContext()) and activity to start
            intent.SetClass(this, typeof(MessageSearch));

            //call the activity
            StartActivity(intent);
        }

        /// <summary>
        /// ReadMessage
        /// </summary>
        private void ReadMessage()
        {
            // Uses the index remembered from the last long-press; with none selected, nothing
            // happens.
            if (m_selectedIndex == -1)
                return;

            ReceivedMessage message = m_viewList[m_selectedIndex].Message;
            ReadMessage(message);
        }

        /// <summary>
        /// NewMessage
        /// </summary>
        private void NewMessage()
        {
            //create your intent
            Intent intent = new Intent();

            Bundle jobSelect = new Bundle();
            jobSelect.PutInt("jobId", 0);
            intent.PutExtras(jobSelect);

            //set context (this -> getApplicationContext()) and activity to start
            intent.SetClass(this, typeof(NewMessage));

            //call the activity
            StartActivity(intent);
        }

        /// <summary>
        /// ReadMessage
        /// </summary>
        /// <param name="message"></param>
        private void ReadMessage(ReceivedMessage message)
        {
            // A null message opens nothing.
            if (message != null)
            {
                //create your intent
                Intent intent = new Intent();

                Bundle messageId = new Bundle();
                // The ID is passed as a string extra under "messageId", with an empty "guid" extra
                // next to it.
                messageId.PutString("messageId", message.MessageID.ToString());
                messageId.PutString("guid", "");
                intent.PutExtras(messageId);
                intent.SetClass(this, typeof(ReadMessage));
                StartActivity(intent);
            }
        }

        #region activity events
        /// <summary>
        /// OnResume
        /// </summary>
        protected override void OnResume()
		{
            try
            {
                base.OnResume();

                m_isActive = true;

                // Reloading on every resume means returning from ReadMessage, NewMessage or
                // MessageSearch shows current data, including deletions made there.
                RefreshData();

                // Opening this list clears the pending new-message state and its notification.
                MessagesNotification.ClearNewMessages();
                NotificationManagerCM.ClearNotification(21);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6527, "A problem occurred in MessagesList.OnResume", ex, 2);
            }
		}

        #endregion

        /// <summary>
        /// DeleteMessage
        /// </summary>
        private void DeleteMessage()
        {
            if (m_selectedIndex == -1)
                return;

            // Indexes the rows shown when the long-press happened; if a reload ran in between,
            // m_selectedIndex is already -1 and the earlier return applies.
            m_messageToDelete = m_viewList[m_selectedIndex].Message;
            if (m_messageToDelete != null)
                CheckReplyPromptDeletePressed();
        }

        /// <summary>
        /// CheckReplyPromptDeletePressed
        /// </summary>
        private void CheckReplyPromptDeletePressed()
        {
            // Ask for User confirmation
            if (m_messageToDelete.ResponseRequired == true)
            {
                // For messages that need a reply there are two confirmations: Yes here leads on to
                // DoDeleteMessage's dialog, while No clears m_messageToDelete.
                AndroidDialogBox.ShowDialogBox(this, "Reply",
                                               "A reply is required. Are you sure you want to delete this message?",
                                               "Yes", "No", UserChoseToDelete, UserChoseToReply);

                // Offer to remind again later.
                m_messageToDelete.DatabaseReplyPrompted();
                // DatabaseReplyPrompted is called right after the dialog is requested, whatever
                // the user later chooses.
                return;
            }

            // Messages with no reply required go straight to the single delete confirmation.
            DoDeleteMessage();
        }

        /// <summary>
        /// UserChoseToReply
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserChoseToReply(object sender, DialogClickEventArgs e)
        {
            // Choosing to reply only drops the pending delete; no reply screen is opened here.
            m_messageToDelete = null;
        }

        /// <summary>
        /// UserChoseToDelete
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserChoseToDelete(object sender, DialogClickEventArgs e)
        {
            // Continues to the second, general confirmation rather than deleting at once.
            DoDeleteMessage();
        }

        /// <summary>
        /// DoDeleteMessage
        /// </summary>
        private void DoDeleteMessage()
        {
            // Ask for User confirmation
            AndroidDialogBox.ShowDialogBox(this, "Delete Message?",
                                           "Are you sure you want to delete this message?",
                                           "Yes", "No", UserChoseToActionDelete, UserNotToDelete);
        }

        /// <summary>
        /// UserNotToDelete
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserNotToDelete(object sender, DialogClickEventArgs e)
        {
            // Declining ends the flow, so a later delete must pick its message afresh.
            m_messageToDelete = null;
        }

        /// <summary>
        /// UserChoseToActionDelete
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserChoseToActionDelete(object sender, DialogClickEventArgs e)
        {
            // Relies on m_messageToDelete still being set from DeleteMessage; both decline paths
            // null it, so only this path reaches the database.
            m_messageToDelete.DeleteMessageFromDatabase();

            // The reload runs asynchronously and has already captured nothing from
            // m_messageToDelete, so clearing the field afterwards is safe.
            RefreshData();

            m_messageToDelete = null;
        }

		/// <summary>
		/// back button handling
		/// </summary>
		public override void OnBackPressed() 
		{
			// Only defers to the default back behaviour.
			base.OnBackPressed();
		}

        /// <summary>
        /// OnCreateContextMenu
        /// </summary>
        /// <param name="menu"></param>
        /// <param name="v"></param>
        /// <param name="menuInfo"></param>
        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            base.OnCreateContextMenu(menu, v, menuInfo);

            // For a ListView registered with RegisterForContextMenu, the menu info is an
            // AdapterContextMenuInfo that carries the row position.
            AdapterView.AdapterContextMenuInfo info = (AdapterView.AdapterContextMenuInfo)menuInfo;
            // The long-pressed row is remembered here and later read by DeleteMessage and
            // ReadMessage. It stays set after the menu closes, until a reload swaps the list, so a
            // later delete acts on this row.
            m_selectedIndex = info.Position;

            // Delete is offered only for a position inside the shown rows; otherwise the menu has
            // no Delete item.
            if ((m_selectedIndex >= 0) && (m_selectedIndex < m_viewList.Count))
            {
                Java.Lang.ICharSequence icsDelete = new Java.Lang.String("Delete");
                // Group 0, id 1, order 0; the id must stay 1 to match case 1 in
                // OnMenuItemSelected.
                menu.Add(0, 1, 0, icsDelete);    // Delete Action
            }
        }

    }

    /// <summary>
    /// MessagesListAdapter
    /// </summary>
    public class MessagesListAdapter : BaseAdapter<MessagesViewItem>
    {
        Activity context;
        /// <summary>
        /// The same list object as the activity's m_viewList, so positions here match
        /// m_selectedIndex there.
        /// </summary>
        public MessagesViewItemList Items;

        public MessagesListAdapter(Activity context, MessagesViewItemList items)
        {
            this.context = context;
            this.Items = items;
        }

        /// <summary>
        /// Count
        /// </summary>
        public override int Count
        {
            get { return Items.Count; }
        }

        /// <summary>
        /// item
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public override MessagesViewItem this[int position]
        {
            get { return Items[position]; }
        }

        /// <summary>
        /// GetView
        /// </summary>
        /// <param name="position"></param>
        /// <param name="convertView"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // convertView is ignored; each row is one prebuilt MessagesViewItem that is reused for
            // as long as the list lives.
            return Items[position];
        }

        /// <summary>
        /// GetItemId
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public override long GetItemId(int position)
        {
            // The row position doubles as its id, so ids change when rows shift after a reload.
            return position;
        }
    }

    /// <summary>
    /// MessagesViewItem
    /// </summary>
    public class MessagesViewItem : LinearLayout
	{
		/// <summary>
		/// The message behind this row, read by ListView_ItemClick to open it.
		/// </summary>
		private ReceivedMessage m_Message;

        /// <summary>
        /// Message
        /// </summary>
        public ReceivedMessage Message
		{
			get {	return m_Message; }
		}
		
        /// <summary>
        /// MessagesViewItem
        /// </summary>
        /// <param name="context"></param>
        /// <param name="msg"></param>
		public MessagesViewItem(Context context, ReceivedMessage msg) : base(context)
		{		
			m_Message = msg;
	
            // Laid out as an icon on the left and a vertical panel of three text lines: sender,
            // time and preview.
            Orientation = Android.Widget.Orientation.Horizontal;
            SetBackgroundColor(Android.Graphics.Color.White);

            // Image
            ImageView image = new ImageView(context);
			// Set the layout for the View.		
			image.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            // Any message type other than Private gets the public icon.
            if (msg.MessageType == EMessageType.Private)
                image.SetImageResource(Resource.Drawable.PrivateMessage);
            else
                image.SetImageResource(Resource.Drawable.PublicMessage);
            AddView(image);

            LinearLayout panel = new LinearLayout(context);
            panel.Orientation = Android.Widget.Orientation.Vertical;
            AddView(panel);

            TextView textView = new TextView(context);
			textView.Text = msg.EnteredByName;

            // Color - text
            textView.SetTextColor(Android.Graphics.Color.Black);

            // Text size
            textView.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);		
			
			// Add it.
			panel.AddView(textView);

            textView = new TextView(context);
			// Day, abbreviated month name and year, then 24-hour time, using the current culture's
			// month names.
			textView.Text = msg.EnteredDT.ToString("dd/MMM/yyyy HH:mm");

            // Color - text
            textView.SetTextColor(Android.Graphics.Color.Black);

            // Text size
            textView.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);		
			
			// Add it.
			panel.AddView(textView);

            textView = new TextView(context);
            // Only texts longer than 50 characters are cut, and they are cut to 25: a 60-character
            // text shows 25 characters plus "..." (28 in all), while a 50-character text is shown
            // whole.
            string messageText = (msg.MessageText.Length > 50) ? msg.MessageText.Substring(0, 25) + "..." : msg.MessageText;
            // Done after truncation, so line breaks count toward the length above; each occurrence
            // of Environment.NewLine becomes a space, keeping the preview on one line.
            messageText = System.Text.RegularExpressions.Regex.Replace(messageText, System.Environment.NewLine, " ");
            textView.Text = messageText;

            // Color - text
            textView.SetTextColor(Android.Graphics.Color.Black);

            // Text size
            textView.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);		
			
			// Add it.
			panel.AddView(textView);

            // Private rows end up gold, overriding the white set earlier in the constructor.
            if (msg.MessageType == EMessageType.Private)
                SetBackgroundColor(Android.Graphics.Color.Gold);
		}


	}

    /// <summary>
    /// MessagesViewItemList
    /// </summary>
    public class MessagesViewItemList : List<MessagesViewItem>
    {
        /// <summary>
        /// MessagesViewItemList
        /// </summary>
        public MessagesViewItemList()
        {
        }

        /// <summary>
        /// MessagesViewItemList
        /// </summary>
        /// <param name="context"></param>
        /// <param name="messageData"></param>
        public MessagesViewItemList(Context context, List<ReceivedMessage> messageData) 
                                 : this()
        {
			// The existing messages
			foreach (ReceivedMessage message in messageData)
            {
				// One row per message in list order, so row i shows messageData[i]; an empty list
				// gives an empty view list.
				MessagesViewItem viewItem = new MessagesViewItem(context, message);
				Add(viewItem);
            }
        }
    }
}
