/*
 * Shows a tabbed support screen that reports the device's pending outbound work and state: an
 * overview with queue counts, last successful communication, device, storage and attachment
 * figures; the pending messages from the queue table; the pending files from the filequeue table;
 * and the app's shared preferences. Each tab is added once in OnCreate and filled from the system
 * SQLite database, the file system or shared preferences, and Refresh later rebuilds the files,
 * messages and overview tabs. A deletion always runs the same chain: a long-press or options menu
 * item, a warning dialog, the AdminCode activity started for a result, and on an Ok result the
 * matching Confirmed method. The list position picked in the context menu is kept in a field until
 * that last step, which resets it to -1. FileQueueData carries one filequeue row for the files
 * list.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using System.IO;
using System.Linq;
using System.Xml;
using Aldator.Common;
using Environment = System.Environment;
using Log = Aldator.Common.Log;
using ELogType = Aldator.Common.ELogType;
using Android.Content;
using Aldator.Connect.Common.Support;
using Aldator.Common.DataStorage;
using System.Collections.Generic;
using Aldator.Connect.Common;
using System;
using System.Data;
using System.Text;
using CMessage = Aldator.Connect.Common.ServerCommunication.ConnectMessage;
using Android.Views;
using Aldator.Connect.Common.ServerCommunication;

namespace Aldator.ConnectMobile4.Support
{
    /// <summary>
    /// Activity behind the Status screen; the four tab contents are views in the
    /// support_SystemStatus layout. The list views and selection indexes held in fields are what
    /// link the long-press menu to the delete steps that finish only after AdminCode returns.
    /// </summary>
    [Activity(Label = "Status")]
    public class SystemStatus : BaseTabActivity
    {
        /// <summary>
        /// Item ids for the long-press Delete entries; OnMenuItemSelected handles them in the same
        /// switch as the options menu's resource ids.
        /// </summary>
        const int MENU_ITEM_MESSAGE_DELETE = 1;
        const int MENU_ITEM_FILE_DELETE = 2;

        /// <summary>
        /// Request codes passed to StartActivityForResult when opening AdminCode; they must differ
        /// from each other because OnActivityResult uses them alone to decide which deletion to
        /// carry out.
        /// </summary>
        const int REQUEST_CODE_DELETE_MESSAGE = 38;
        const int REQUEST_CODE_DELETE_FILE = 39;
        const int REQUEST_CODE_DELETE_ALL_ERROR_ALERTS = 40;

        // private fields
        int m_selectedIndexMessages = -1;   // selected index on the message list view
        int m_selectedIndexFiles = -1;      // selected index on the files list view

        /// <summary>
        /// Set by PopulateMessageList and PopulateFileList; while both are null OnCreateContextMenu
        /// shows nothing, and each Confirmed delete method returns early if its list is still null.
        /// </summary>
        ListView m_messagesLView = null;
        ListView m_filesListView = null;
        TextView m_prefsTextView = null;


        // events

        protected override void OnCreate(Bundle bundle)
        {
            // SetContentView must follow base.OnCreate and come before the tab setup, since every
            // Add and Populate method looks up views in this layout.
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.support_SystemStatus);

            // Tabs are added in display order, and each Add method fills its tab straight after
            // adding it.
            AddOverview();
            AddMessageList();
            AddFileList();
            AddPrefsList();

            // Runs after all four tabs exist, so the header styling covers every one of them.
            ViewSupport.ConfigureTabHeaders(this, TabHost.TabWidget);
        }

        private void AddOverview()
        {
            // first tab inserted
            TabHost.TabSpec ts = TabHost.NewTabSpec("Overview");
            ts.SetIndicator("Overview");
            // SetContent points at a view already in the layout rather than at an intent, so the
            // tab shows part of this activity's own layout.
            ts.SetContent(Resource.Id.support_SystemStatus_Overview);
            TabHost.AddTab(ts);

            // PopulateOverview catches its own errors, so the tab stays in place even if its data
            // cannot be read.
            PopulateOverview();
        }

        private void AddMessageList()
        {
            // second tab inserted
            TabHost.TabSpec ts = TabHost.NewTabSpec("Messages");
            ts.SetIndicator("Messages");
            ts.SetContent(Resource.Id.support_SystemStatus_messages);
            TabHost.AddTab(ts);

            PopulateMessageList();
        }

        private void AddFileList()
        {
            // third tab inserted
            TabHost.TabSpec ts = TabHost.NewTabSpec("Files");
            ts.SetIndicator("Files");
            ts.SetContent(Resource.Id.support_SystemStatus_files);
            TabHost.AddTab(ts);

            PopulateFileList();
        }

        private void AddPrefsList()
        {
            // fourth tab inserted
            TabHost.TabSpec ts = TabHost.NewTabSpec("Prefs");
            ts.SetIndicator("Prefs");
            ts.SetContent(Resource.Id.support_SystemStatus_prefs);
            TabHost.AddTab(ts);

            PopulatePrefsList();
        }

        /// <summary>
        /// Reads every row of the queue table, parses each row's postdata XML into a ConnectMessage
        /// and binds the result to the messages list. Any failure, such as one row with malformed
        /// XML, abandons the whole fill and lands in the catch, which raises an alert and shows a
        /// toast instead.
        /// </summary>
        private void PopulateMessageList()
        {
            try
            {
                // Only postdata and queueid are read; the message text shown in the list comes
                // entirely from the parsed XML.
                DataTable messages = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT postdata, queueid FROM queue");

                List<ConnectMessage> messagesForList = new List<ConnectMessage>();
                List<int> messagesQueueIds = new List<int>();   // needed for removal if needs be


                // Messages and queue ids are appended in step, so one index addresses both lists;
                // DeleteMessageConfirmed relies on this to turn a list position into the queue row
                // to delete.
                foreach (DataRow row in messages.Rows)
                {
                    XmlDocument messageXML = new XmlDocument();
                    messageXML.LoadXml(row["postdata"].ToString());

                    ConnectMessage msg = new ConnectMessage();
                    msg.LoadFromXML(messageXML.DocumentElement);

                    messagesForList.Add(msg);
                    messagesQueueIds.Add(TConverting.ToInt(row["queueid"].ToString()));
                }

                m_messagesLView = FindViewById<ListView>(Resource.Id.support_SystemStatus_messages_list);
                // Registered before the empty check, so the view is hooked up to the long-press
                // menu even when it starts empty and only fills on a later Refresh.
                RegisterForContextMenu(m_messagesLView);

                TextView noMsgsLabel = FindViewById<TextView>(Resource.Id.support_SystemStatus_messages_nomessagelabel);

                // With no rows the adapter is cleared and the no-messages label shown; the early
                // return skips building an adapter.
                if (messagesForList.Count == 0)
                {
                    m_messagesLView.Adapter = null;
                    noMsgsLabel.Visibility = Android.Views.ViewStates.Visible;
                    return;
                }

                // The adapter keeps both lists so a later delete can read the message and its
                // queue id by the same position.
                PendingMessagesListAdapter adapter = new PendingMessagesListAdapter(this, messagesForList, messagesQueueIds);
                m_messagesLView.Adapter = adapter;

                noMsgsLabel.Visibility = ViewStates.Invisible;
            }
            catch (System.Exception ex)
            {
                AlertHandler.SendAlert(5915, "A problem occurred populating the pending messages listview", ex, 2);

                Toast.MakeText(this, "A problem occurred populating the pending messages. Please contact support", ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Adds the Delete item for a long-pressed row and records that row's position for the
        /// delete that follows. Any view other than the messages list is handled as the files list.
        /// </summary>
        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            // The context menu is built only once at least one list view has been looked up. Until
            // then nothing is shown for either list.
            if (m_messagesLView == null && m_filesListView == null) return;

            // For list views the menu info is an AdapterContextMenuInfo, whose Position is the
            // pressed row's index in the adapter.
            AdapterView.AdapterContextMenuInfo aInfo = (AdapterView.AdapterContextMenuInfo)menuInfo;

            if (v == m_messagesLView)
            {
                // Context menu for messages list selected
                m_selectedIndexMessages = aInfo.Position;

                // ignore if there is no list

                PendingMessagesListAdapter adapter = (PendingMessagesListAdapter)m_messagesLView.Adapter;

                // A position outside the adapter's range adds no item, so no menu appears and no
                // delete can start; base is called only once the check passes.
                if (m_selectedIndexMessages < 0 || m_selectedIndexMessages >= adapter.Messages.Count) return;

                base.OnCreateContextMenu(menu, v, menuInfo);

                Java.Lang.ICharSequence menuTitle = new Java.Lang.String("Delete");
                _ = menu.Add(0, MENU_ITEM_MESSAGE_DELETE, 0, menuTitle);
            }
            else
            {
                // Context menu for files list selected
                m_selectedIndexFiles = aInfo.Position;

                // ignore if there is no list

                PendingFilesListAdapter adapter = (PendingFilesListAdapter)m_filesListView.Adapter;

                // Same range check as for messages, made against the files adapter's list.
                if (m_selectedIndexFiles < 0 || m_selectedIndexFiles >= adapter.Files.Count) return;

                base.OnCreateContextMenu(menu, v, menuInfo);

                Java.Lang.ICharSequence menuTitle = new Java.Lang.String("Delete");
                _ = menu.Add(0, MENU_ITEM_FILE_DELETE, 0, menuTitle);
            }
        }

        /// <summary>
        /// Builds one FileQueueData per filequeue row, reading each file's size from disk, and
        /// binds them to the files list. FileInfo.Length throws when the file does not exist, so a
        /// single absent file sends the whole fill into the catch.
        /// </summary>
        private void PopulateFileList()
        {
            try
            {
                // Only the stored location and queueid are read; name and size are worked out from
                // the location on the device.
                DataTable messages = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT filelocation, queueid FROM filequeue");

                List<FileQueueData> filesForList = new List<FileQueueData>();

                foreach (DataRow row in messages.Rows)
                {
                    string fileLocation, fileName;

                    fileLocation = row["filelocation"].ToString();

                    int id = TConverting.ToInt(row["queueid"].ToString());

                    FileInfo fileInfo = new FileInfo(fileLocation);
                    // Size is in whole kilobytes, truncated by the int cast: 2560 bytes gives 2560
                    // / 1024 = 2.5, stored as 2, and any file under 1024 bytes shows as 0.
                    int fileSize = (int)(fileInfo.Length / 1024f);

                    // The name is the text after the last slash, so a location ending in
                    // files/report.pdf gives report.pdf; a location without any slash is used
                    // whole as the name.
                    if (fileLocation.Contains("/"))
                        fileName = fileLocation.Substring(fileLocation.LastIndexOf("/") + 1);
                    else
                        fileName = fileLocation;

                    filesForList.Add(new FileQueueData(fileName, fileLocation, fileSize, id));
                }

                m_filesListView = FindViewById<ListView>(Resource.Id.support_SystemStatus_files_list);
                TextView noFilesLabel = FindViewById<TextView>(Resource.Id.support_SystemStatus_files_nofileslabel);

                if (filesForList.Count == 0)
                {
                    m_filesListView.Adapter = null;
                    noFilesLabel.Visibility = ViewStates.Visible;
                }
                else
                {
                    PendingFilesListAdapter adapter = new PendingFilesListAdapter(this, filesForList);
                    m_filesListView.Adapter = adapter;
                    noFilesLabel.Visibility = ViewStates.Invisible;
                }

                // Register for context menu
                RegisterForContextMenu(m_filesListView);
            }
            catch (System.Exception ex)
            {
                AlertHandler.SendAlert(6019, "A problem occurred populating the pending files listview", ex, 2);

                Toast.MakeText(this, "A problem occurred populating the pending files. Please contact support", ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Shows every entry of the CMFORANDROID_PREFERENCES shared preferences as key=value lines
        /// in sorted order. The preferences are opened through the Context returned by AppStorage
        /// rather than through this activity.
        /// </summary>
        private void PopulatePrefsList()
        {
            try
            {
                var data = ((Context)AppStorage.GetAppStorageInstance()).GetSharedPreferences("CMFORANDROID_PREFERENCES", FileCreationMode.Private).All;

                TextView prefsTView = FindViewById<TextView>(Resource.Id.support_SystemStatus_prefs_list);
                StringBuilder sb = new StringBuilder();

                // An empty store shows a fixed text and returns before any sorting.
                if (data.Count == 0)
                {
                    prefsTView.Text = "No Shared Preferences";
                    return;
                }
                else
                {
                    foreach (var item in data)
                    {
                        // Each value is shown through ToString, so any stored type becomes text
                        // the same way.
                        string itemText = item.Key + "=";
                        itemText = itemText + (item.Value).ToString();
                        sb.AppendLine(itemText);
                    }

                    if (sb.Length == 0)
                    {
                        prefsTView.Text = "No Loaded Shared Preferences";
                        return;
                    }
                    else
                    {
                        // The built text is split back into lines, sorted as plain strings and
                        // joined again, so the order follows the whole line from the key onward:
                        // entries b=1 and a=2 end up as a=2 then b=1.
                        string[] arrlines = sb.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                        Array.Sort(arrlines);
                        var sbSorted = new StringBuilder(String.Join(Environment.NewLine, arrlines.ToArray()));

                        prefsTView.Text = sbSorted.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6019, "A problem occurred populating the shared preferences", ex, 2);

                Toast.MakeText(this, "A problem occurred populating the shared preferences. Please contact support", ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Picks the FromHtml overload by API level, because the form that takes a mode exists only
        /// from API 24 and earlier devices need the single-argument form. Any exception from either
        /// path, including a failed count query, ends in the catch here.
        /// </summary>
        private void PopulateOverview()
        {
            try
            {
                //https://developer.android.com/reference/android/text/Html#fromHtml(java.lang.String,%20int)
                if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.N)
                {
                    // Apis 24 (Nougat) and later
                    PopulateOverviewNougatAndLater();
                }
                else
                {
                    // Apis to Nougat (24)
                    PopulateOverviewPreNougat();
                }
            }
            catch (System.Exception ex)
            {
                AlertHandler.SendAlert(5914, "A problem occurred populating the system status overview", ex, 2);

                Toast.MakeText(this, "A problem occurred populating the data. Please contact support", ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Fills each overview TextView with a label, an HTML line break and the value in bold.
        /// Values come from the two count queries, the last communication time, AndroidSystemFuncs
        /// and the attachments folder; storage space is read once and used for both storage lines.
        /// </summary>
        private void PopulateOverviewPreNougat()
        {
            TextView t = FindViewById<TextView>(Resource.Id.support_SystemStatus_Overview_noMessagesStored);
            t.SetText(Android.Text.Html.FromHtml("No. Messages in the Queue:<br/><b>" + GetNoMessagesInQueue().ToString() + "</b>"), TextView.BufferType.Normal);

            t = FindViewById<TextView>(Resource.Id.support_SystemStatus_Overview_noFilesStored);
            t.SetText(Android.Text.Html.FromHtml("No. Files in the Queue:<br/><b>" + GetNoFilesInQueue().ToString() + "</b>"), TextView.BufferType.Normal);

            t = FindViewById<TextView>(Resource.Id.support_SystemStatus_Overview_noDTLastComm);
            t.SetText(Android.Text.Html.FromHtml("Time of last succesful communication:<br/><b>" + GetDTLastComm() + "</b>"), TextView.BufferType.Normal);

            FindViewById<TextView>(Resource.Id.support_SystemStatus_Overview_Model).SetText(Android.Text.Html.FromHtml("Device Details:<br/><b>" + AndroidSystemFuncs.GetPhoneManufacturerAndModel() + "</b>"), TextView.BufferType.Normal);

            FindViewById<TextView>(Resource.Id.support_SystemStatus_Overview_OSVersion).SetText(Android.Text.Html.FromHtml("Android Version:<br/><b>" + AndroidSystemFuncs.GetAndroidOSVersion() + "</b>"), TextView.BufferType.Normal);

            AndroidStorageSpaceDetails storageSpace = AndroidSystemFuncs.GetStorageSpace();

            FindViewById<TextView>(Resource.Id.support_SystemStatus_Overview_InternalStorage).SetText(Android.Text.Html.FromHtml("Internal Storage:<br/><b>" + storageSpace.GetInternalStorageString() + "</b>"), TextView.BufferType.Normal);

            TextView internalStorage = FindViewById<TextView>(Resource.Id.support_SystemStatus_Overview_ExternalStorage);
            internalStorage.SetText(Android.Text.Html.FromHtml("External Storage:<br/><b>" + storageSpace.GetExternalStorageString() + "</b>"), TextView.BufferType.Normal);

            FindViewById<TextView>(Resource.Id.support_SystemStatus_Overview_NoAttachments).SetText(Android.Text.Html.FromHtml("No. Attachments on Device:<br/><b>" + GetNoAttachmentsString() + "</b>"), TextView.BufferType.Normal);
        }

        /// <summary>
        /// Same views, text and order as PopulateOverviewPreNougat; ModeLegacy keeps the br and b
        /// tags converted as the single-argument overload does, so both paths look alike.
        /// </summary>
        private void PopulateOverviewNougatAndLater()
        {
            TextView t = FindViewById<TextView>(Resource.Id.support_SystemStatus_Overview_noMessagesStored);
            t.SetText(Android.Text.Html.FromHtml("No. Messages in the Queue:<br/><b>" + GetNoMessagesInQueue().ToString() + "</b>", Android.Text.FromHtmlOptions.ModeLegacy), TextView.BufferType.Normal);

            t = FindViewById<TextView>(Resource.Id.support_SystemStatus_Overview_noFilesStored);
            t.SetText(Android.Text.Html.FromHtml("No. Files in the Queue:<br/><b>" + GetNoFilesInQueue().ToString() + "</b>", Android.Text.FromHtmlOptions.ModeLegacy), TextView.BufferType.Normal);

            t = FindViewById<TextView>(Resource.Id.support_SystemStatus_Overview_noDTLastComm);
            t.SetText(Android.Text.Html.FromHtml("Time of last succesful communication:<br/><b>" + GetDTLastComm() + "</b>", Android.Text.FromHtmlOptions.ModeLegacy), TextView.BufferType.Normal);

            FindViewById<TextView>(Resource.Id.support_SystemStatus_Overview_Model).SetText(Android.Text.Html.FromHtml("Device Details:<br/><b>" + AndroidSystemFuncs.GetPhoneManufacturerAndModel() + "</b>", Android.Text.FromHtmlOptions.ModeLegacy), TextView.BufferType.Normal);

            FindViewById<TextView>(Resource.Id.support_SystemStatus_Overview_OSVersion).SetText(Android.Text.Html.FromHtml("Android Version:<br/><b>" + AndroidSystemFuncs.GetAndroidOSVersion() + "</b>", Android.Text.FromHtmlOptions.ModeLegacy), TextView.BufferType.Normal);

            AndroidStorageSpaceDetails storageSpace = AndroidSystemFuncs.GetStorageSpace();

            FindViewById<TextView>(Resource.Id.support_SystemStatus_Overview_InternalStorage).SetText(Android.Text.Html.FromHtml("Internal Storage:<br/><b>" + storageSpace.GetInternalStorageString() + "</b>", Android.Text.FromHtmlOptions.ModeLegacy), TextView.BufferType.Normal);

            TextView ExternalStorage = FindViewById<TextView>(Resource.Id.support_SystemStatus_Overview_ExternalStorage);
            ExternalStorage.SetText(Android.Text.Html.FromHtml("External Storage:<br/><b>" + storageSpace.GetExternalStorageString() + "</b>", Android.Text.FromHtmlOptions.ModeLegacy), TextView.BufferType.Normal);

            FindViewById<TextView>(Resource.Id.support_SystemStatus_Overview_NoAttachments).SetText(Android.Text.Html.FromHtml("No. Attachments on Device:<br/><b>" + GetNoAttachmentsString() + "</b>", Android.Text.FromHtmlOptions.ModeLegacy), TextView.BufferType.Normal);
        }

        /// <summary>
        /// Counts only files directly inside the attachments folder, since GetFiles without options
        /// does not search subfolders. On any error, such as a missing folder, it logs and returns
        /// a message in place of a number, so the overview line is still filled.
        /// </summary>
        private string GetNoAttachmentsString()
        {
            string sNoFiles = "";

            try
            {
                sNoFiles = Directory.GetFiles(TSetupBase.Dirs.AttachmentsFolder).ToList().Count.ToString();
            }
            catch (Exception ex)
            {
                Log.WriteLog("There was a problem getting the no of attachments", ELogType.Error);
                Log.WriteErrorLog(ex);

                sNoFiles = "error detecting files";
            }
            return sNoFiles;
        }

        private int GetNoMessagesInQueue()
        {
            // COUNT(*) always yields exactly one row, so Rows[0][0] exists even for an empty table
            // and gives 0.
            return TConverting.ToInt(DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT COUNT(*) FROM queue").Rows[0][0].ToString());
        }

        private int GetNoFilesInQueue()
        {
            // Same single-row count as for messages, made on filequeue.
            return TConverting.ToInt(DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT COUNT(*) FROM filequeue").Rows[0][0].ToString());
        }

        /// <summary>
        /// An empty stored value, which is also the default passed here, shows Not Known; any other
        /// value is parsed and shown as two-digit day, short month name and 24-hour time with
        /// seconds, with no year.
        /// </summary>
        private string GetDTLastComm()
        {
            var v = SysDirManager.GetSysDirValue("Comm.DateTimeLastSuccesfulComm", "");

            if (v == "")
                return "Not Known";
            else
                return TConverting.ToDateTime(v).ToString("dd MMM HH:mm:ss");
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // The options come from a menu resource stored under Resource.Layout;
            // OnMenuItemSelected acts on its item ids.
            MenuInflater inflater = new MenuInflater(this);
            inflater.Inflate(Resource.Layout.support_SystemStatus_menu, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Handles both the options menu and the long-press Delete items, since context menu
        /// choices also arrive here. The delete entries only open a warning dialog; the deletion
        /// itself waits for the AdminCode result. The base call runs for every item.
        /// </summary>
        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.support_SystemStatus_menu_refresh:
                    Refresh();
                    break;
                case Resource.Id.support_SystemStatus_menu_syncnow:
                    ViewSupport.UserInitiatedSync();
                    break;
                case Resource.Id.support_SystemStatus_menu_deleteallerroralerts:
                    DeleteAllErrorAlerts();
                    break;
                case Resource.Id.support_SystemStatus_menu_sendsystemdbnow:
                    SendSystemDBNow();
                    break;
                case MENU_ITEM_FILE_DELETE:
                    DeleteConnectFile();
                    break;
                case MENU_ITEM_MESSAGE_DELETE:
                    DeleteMessage();
                    break;

            }

            return base.OnMenuItemSelected(featureId, item);
        }

        private void SendSystemDBNow()
        {
            // Sends the system database with fixed flags; nothing here reads a result or reports
            // back to the user.
            var sender = new SendDatabaseToServer();
            sender.SendDBToServer(true, false, true, true);
        }

        private void DeleteAllErrorAlerts()
        {
            // First step of the delete-all chain: the dialog hands DeleteErrorAlertsDo to the
            // dialog box, which leads on to AdminCode and then DeleteAllErrorAlertsConfirmed.
            AndroidDialogBox.ShowDialogBox(
               this,
               "Delete File",
               "You should only delete error alerts after consultation with technical support. Do you wish to proceed?",
               "Yes",
               "No",
               DeleteErrorAlertsDo
               );
        }

        private void DeleteConnectFile()
        {
            // First step of the file delete chain; the row position was already stored by
            // OnCreateContextMenu and waits in the field until DeleteFileConfirmed.
            AndroidDialogBox.ShowDialogBox(
                this,
                "Delete File",
                "You must only delete a file after consultation with technical support. Do you wish to proceed?",
                "Yes",
                "No",
                DeleteFileDo
                );
        }

        /// <summary>
        /// Starts AdminCode with a prompt text in its extras; the request code attached here is
        /// what OnActivityResult later uses to pick DeleteAllErrorAlertsConfirmed.
        /// </summary>
        private void DeleteErrorAlertsDo(object sender, DialogClickEventArgs e)
        {
            Intent intent = new Intent();

            Bundle extras = new Bundle();
            extras.PutString("prompt", "Delete All Error Alerts");
            intent.PutExtras(extras);
            intent.SetClass(this, typeof(AdminCode));
            StartActivityForResult(intent, REQUEST_CODE_DELETE_ALL_ERROR_ALERTS);
        }

        /// <summary>
        /// Same handoff as for error alerts, tagged with the file request code so the result leads
        /// to DeleteFileConfirmed.
        /// </summary>
        private void DeleteFileDo(object sender, DialogClickEventArgs e)
        {
            Intent intent = new Intent();

            Bundle extras = new Bundle();
            extras.PutString("prompt", "Delete File");
            intent.PutExtras(extras);
            intent.SetClass(this, typeof(AdminCode));
            StartActivityForResult(intent, REQUEST_CODE_DELETE_FILE);
        }

        private void DeleteMessage()
        {
            // First step of the message delete chain, using the position stored when the
            // long-press menu was built.
            AndroidDialogBox.ShowDialogBox(
               this,
               "Delete Message",
               "You must only delete a message after consultation with technical support. Data can be lost otherwise. Do you wish to proceed?",
               "Yes",
               "No",
               DeleteMessageDo
               );
        }

        /// <summary>
        /// Tagged with the message request code so an Ok result leads to DeleteMessageConfirmed.
        /// </summary>
        private void DeleteMessageDo(object sender, DialogClickEventArgs e)
        {
            Intent intent = new Intent();

            Bundle extras = new Bundle();
            extras.PutString("prompt", "Delete Message");
            intent.PutExtras(extras);
            intent.SetClass(this, typeof(AdminCode));
            StartActivityForResult(intent, REQUEST_CODE_DELETE_MESSAGE);
        }

        /// <summary>
        /// Only an Ok result triggers a deletion; any other result, such as leaving AdminCode
        /// without confirming, leaves the tables and the stored selection as they are, and unknown
        /// request codes are ignored.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (resultCode == Result.Ok)
            {
                switch (requestCode)
                {
                    case REQUEST_CODE_DELETE_MESSAGE:
                        DeleteMessageConfirmed();
                        break;
                    case REQUEST_CODE_DELETE_FILE:
                        DeleteFileConfirmed();
                        break;
                    case REQUEST_CODE_DELETE_ALL_ERROR_ALERTS:
                        DeleteAllErrorAlertsConfirmed();
                        break;
                }
            }
        }

        /// <summary>
        /// Deletes the filequeue row and the device file for the position picked in the long-press
        /// menu. Row and file are handled separately, each adding its own line to the toast, so a
        /// row already gone does not stop the file from being removed, and the reverse. The finally
        /// block clears the selection on every path, including the early return and errors.
        /// </summary>
        private void DeleteFileConfirmed()
        {
            string s = "";

            try
            {
                if (m_filesListView == null) return;

                PendingFilesListAdapter adapter = (PendingFilesListAdapter)m_filesListView.Adapter;

                if (m_selectedIndexFiles >= 0 && m_selectedIndexFiles < adapter.Files.Count)
                {
                    FileQueueData file = adapter.Files[m_selectedIndexFiles];
                    string fNameTemp = file.FileName;
                    int fId = file.ID;

                    // The row's presence is checked first so the toast can say whether the
                    // database entry was there to delete.
                    if (TConverting.ToInt(DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT COUNT(*) FROM filequeue WHERE queueid = " + DatabaseSQLite.Sanitize(fId)).Rows[0][0].ToString()) == 0)
                    {
                        s += "Cannot delete the file from the database, it is not present." + Environment.NewLine;
                    }
                    else
                    {
                        DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "DELETE FROM filequeue WHERE queueid = " + DatabaseSQLite.Sanitize(fId));
                        s += "File was deleted from the database." + Environment.NewLine;
                    }

                    // The file is checked at its full stored path, not the short name shown in the
                    // list.
                    if (File.Exists(file.FilePath))
                    {
                        File.Delete(file.FilePath);
                        s = s + "File was deleted from the device.";
                    }
                    else
                    {
                        s = s + "Cannot delete the file from the device, it is not present";
                    }

                    Toast.MakeText(this, s, ToastLength.Long).Show();
                    // Refresh rebuilds the list, which can shift every position; the old index is
                    // cleared in finally.
                    Refresh();

                    // Sent after the user has been told and the screen refreshed, using the name
                    // captured before the list was rebuilt.
                    AlertHandler.SendAlert(6408, "A file was deleted from the filequeue: " + fNameTemp);
                }

            }
            catch (System.Exception ex)
            {
                AlertHandler.SendAlert(6407, "A problem occurred deleting a filequeue item.", ex);

                Toast.MakeText(this, "A problem occurred deleting the file, please contact support.", ToastLength.Long).Show();
            }
            finally
            {
                m_selectedIndexFiles = -1;
            }
        }

        // delete error alerts
        private void DeleteAllErrorAlertsConfirmed()
        {
            try
            {
                // Removes every queue row whose description contains error alert, regardless of
                // any selection; SQLite's LIKE ignores case for ASCII letters, so differently
                // cased descriptions match as well.
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "DELETE FROM queue WHERE description like '%error alert%'");
                Toast.MakeText(this, "Message deleted", ToastLength.Long).Show();
                Refresh();

                Log.WriteLog("All error alerts were deleted from the queue", ELogType.Event);
            }
            catch (System.Exception ex)
            {
                Log.WriteLog("A problem occurred deleting the error alerts", ELogType.Event);
                Log.WriteErrorLog(ex);

                Toast.MakeText(this, "A problem occurred deleting the error alerts", ToastLength.Long).Show();
            }
        }

        /// <summary>
        /// Deletes the queue row behind the chosen message, taking the queue id from the same
        /// adapter index as the message itself.
        /// </summary>
        private void DeleteMessageConfirmed()
        {
            try
            {
                if (m_messagesLView == null) return;

                PendingMessagesListAdapter adapter = (PendingMessagesListAdapter)m_messagesLView.Adapter;

                if (m_selectedIndexMessages >= 0 && m_selectedIndexMessages < adapter.Messages.Count)
                {
                    CMessage msg = adapter.Messages[m_selectedIndexMessages];
                    int queueId = adapter.QueueIds[m_selectedIndexMessages];

                    // remove the message
                    if (TConverting.ToInt(DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT COUNT(*) FROM queue WHERE queueid = " + DatabaseSQLite.Sanitize(queueId)).Rows[0][0].ToString()) == 0)
                    {
                        // A missing row is reported as already sent and the method returns without
                        // Refresh; finally still clears the selection.
                        Toast.MakeText(this, "Cannot delete the message: it has already been sent to the server.", ToastLength.Long).Show();
                        return;
                    }

                    DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "DELETE FROM queue WHERE queueid = " + DatabaseSQLite.Sanitize(queueId));

                    Toast.MakeText(this, "Message deleted", ToastLength.Long).Show();

                    Refresh();

                    // The message read before the delete supplies the command name for the log
                    // line.
                    Log.WriteLog("A message was deleted from the queue of type: " + msg.CHeader.CCommandList.GetDisplayCommand(), ELogType.Event);
                }

            }
            catch (System.Exception ex)
            {
                AlertHandler.SendAlert(5970, "A problem occurred deleting a message.", ex, 2);

                Toast.MakeText(this, "A problem occurred deleting the message", ToastLength.Long).Show();
            }
            finally
            {
                // Cleared on every path so a later Ok result from AdminCode cannot act on a stale
                // position.
                m_selectedIndexMessages = -1;
            }
        }

        /// <summary>
        /// Rebuilds the files, messages and overview tabs from current data; the preferences tab
        /// keeps what it showed at creation. Each Populate method catches its own errors, so one
        /// failing tab does not stop the others from updating.
        /// </summary>
        void Refresh()
        {
            PopulateFileList();
            PopulateMessageList();
            PopulateOverview();
        }
    }

    /// <summary>
    /// Holds one filequeue row for the files list: the name shown, the full path used to delete the
    /// file, the size in whole kilobytes as PopulateFileList works it out, and the queueid used to
    /// delete the database row.
    /// </summary>
    public class FileQueueData
    {
        public string FileName;
        public string FilePath;
        public long FileSize;
        public int ID;

        public FileQueueData(string fileName, string filePath, long fileSize, int id)
        {
            FileName = fileName;
            FilePath = filePath;
            FileSize = fileSize;
            ID = id;
        }
    }
}
