/*
 * Shows the document portal as a browsable list of one directory at a time, with its
 * subdirectories first, its files after them, and a bar of directory buttons above the list. Slow
 * work runs on new threads: refreshing from the server, resetting, deleting all files, downloading
 * a file, and moving the files between internal storage and the SD card. Before each of these
 * starts, the screen orientation is locked to its current value, and it is unlocked when the work
 * reports back. Results reach the UI thread through RunOnUiThread or through the callbacks
 * MoveCompleted, FileDownloaded and DownloadFailed. The open directory is kept in m_dirID, where
 * -1 means the root, and every rebuild of the list goes through PopulateData.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using Aldator.Connect.Common;
using Aldator.Common;
using Aldator.Connect.Common.DocumentPortal;
using Aldator.Connect.Common.ServerCommunication;
using System.Threading;
using System.Linq;
using Aldator.ConnectMobile4.Support;
using Android.Preferences;
using Android.Content.PM;
using Android.Graphics;
using Aldator.ConnectMobile4.Templates.ListViews;
using Aldator.Common.DataStorage;

namespace Aldator.ConnectMobile4.DocumentPortal
{
    [Activity(Label = "Documents")]
    public class PortalData : BaseListActivity, IPortalFileDownloader, IMoveFileLocationsCaller
    {
        /// <summary>
        /// Backing field for CustomAdapter; it is written only through the property's setter, so
        /// the field and the list view always hold the same adapter.
        /// </summary>
        private PortalListViewAdapter m_customAdapter;
        /// <summary>
        /// Setting the adapter also attaches it to m_listView, so m_listView must already be
        /// assigned before any PopulateData call; OnCreate does this before RefreshData.
        /// </summary>
        public PortalListViewAdapter CustomAdapter
        {
            get
            {
                return m_customAdapter;
            }
            set
            {
                m_listView.Adapter = value;
                m_customAdapter = value;
            }
        }

        /// <summary>
        /// Container for the directory buttons; BuildDirectorybar empties and refills it on every
        /// navigation.
        /// </summary>
        private LinearLayout m_directoryLLayout;
        ListView m_listView;
        /// <summary>
        /// Kept so that MoveCompleted can change the title of the SD card menu item after a move.
        /// </summary>
        private IMenuItem m_sdCardItem;

        /// <summary>
        /// The dialog callbacks receive no list item, so the file picked for deletion waits here
        /// until the user answers, and either answer clears it.
        /// </summary>
        private PortalFile m_fileToDelete;
        /// <summary>
        /// The file picked for download waits here. Choosing No clears it at once, while Yes leaves
        /// it set until FileDownloaded or DownloadFailed clears it.
        /// </summary>
        private PortalFile m_fileToDownload;

        /// <summary>
        /// Orientation saved just before a background task locks the screen to its current
        /// orientation, and written back when that task finishes or reports back.
        /// </summary>
        private ScreenOrientation m_originalOrientation;

        /// <summary>
        /// Inflates the list template and inserts a black separator as the second child of the main
        /// layout. It then hooks up tap and long-press handlers and calls RefreshData, which either
        /// fills the root listing at once or first refreshes from the server on a new thread.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            this.SetContentView(Resource.Layout.ListViewCustomTemplate);

            LinearLayout llayout = FindViewById<LinearLayout>(Resource.Id.MainLLayout);
            llayout.AddView(VIEWFuncs.GetSeperator(this, Color.Black), 1);

            m_directoryLLayout = FindViewById<LinearLayout>(Resource.Id.directoryLLayout);
            m_listView = ListView;
            m_listView.Clickable = true;
            m_listView.ItemClick += portalItemClicked;
            m_listView.ItemLongClick += listView_ItemLongClick;

            RefreshData();
        }

        /// <summary>
        /// Builds the portal menu. The SD card item is removed when no card is present; otherwise
        /// its title gets a check mark when the documents already live on the card, the same mark
        /// MoveCompleted later sets or removes. On an exception an alert is sent and false is
        /// returned, so Android shows no menu.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                MenuInflater inflater = new MenuInflater(this);
                inflater.Inflate(Resource.Menu.PortalMenu, menu);

                m_sdCardItem = menu.FindItem(Resource.Id.miToggleSDCardStorage);
                if (!ExternalSDSupport.IsSDCardPresent)
                {
                    menu.RemoveItem(Resource.Id.miToggleSDCardStorage);
                }
                else if (PortalComms.GetUseSDCard())
                {
                    m_sdCardItem.SetTitle("√ " + m_sdCardItem.TitleFormatted.ToString());
                }

                return base.OnCreateOptionsMenu(menu);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert((int)EConnectMobileAlerts.PortalData_OnCreateOptionsMenu_Error, "A problem occurred in PortalData.OnCreateOptionsMenu", ex, (byte)EAlertCategory.System);
                return false;
            }
        }

        /// <summary>
        /// Sends each known menu item to its handler and then always passes the item to the base
        /// class as well, so any other item still gets the default handling.
        /// </summary>
        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.miReset:
                    ResetData();
                    break;
                case Resource.Id.miSearch:
                    Search();
                    break;
                case Resource.Id.miToggleSDCardStorage:
                    ChangeSDCardLocation();
                    break;
                case Resource.Id.miDeleteAll:
                    DeleteAllFiles();
                    break;
                case Resource.Id.miCheckForUpdates:
                    CheckForUpdates();
                    break;
            }

            return base.OnMenuItemSelected(featureId, item);
        }

        /// <summary>
        /// Starts a server refresh on a new thread; when it finishes, PopulateDataAfterDataRefresh
        /// rebuilds the root listing, whichever directory was open before.
        /// </summary>
        private void CheckForUpdates()
        {
            m_showFeedbackAfterDataRefresh = true;
            new Thread(RefreshDataThreaded).Start();
        }

        /// <summary>
        /// Asks the user to confirm a move to the other location; the question and the Yes handler
        /// are picked from the current preference, and the dialog only starts the move.
        /// </summary>
        private void ChangeSDCardLocation()
        {
            try
            {
                if (PortalComms.GetUseSDCard())
                {
                    AndroidDialogBox.ShowDialogBox(this, "Move to internal storage?", "Do you wish to store the documents in the internal storage?", "Yes", "No", UserChoseToMoveToInternalStorage);
                }
                else
                {
                    AndroidDialogBox.ShowDialogBox(this, "Move to SD card?", "Do you wish to store the documents on the SD card?", "Yes", "No", UserChoseToMoveToSDCard);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert((int)EConnectMobileAlerts.PortalData_ChangeSDCardLocation_Error, "A problem occurred in ChangeSDCardLocation", ex, (byte)EAlertCategory.System);
            }
        }

        /// <summary>
        /// Locks the orientation and moves the files to internal storage on a new thread; the
        /// MoveFileLocations instance reports back to this activity through
        /// IMoveFileLocationsCaller.
        /// </summary>
        private void UserChoseToMoveToInternalStorage(object sender, DialogClickEventArgs e)
        {
            MoveFileLocations mfl = new MoveFileLocations(this, false, this);
            m_originalOrientation = RequestedOrientation;
            RequestedOrientation = ViewSupport.GetOrientation(this);

            new Thread(mfl.MoveFiles).Start();
        }

        /// <summary>
        /// Run on the UI thread by MoveFiles after a successful move. It sets the SD card item's
        /// title with or without the check mark to match the new location, tells the user where
        /// documents now go, and unlocks the orientation.
        /// </summary>
        public void MoveCompleted(bool useSDCard)
        {
            if (useSDCard)
            {
                m_sdCardItem.SetTitle("√ Store files in SD card");
                Toast.MakeText(this, "The documents will now be stored on the SD card", ToastLength.Long).Show();
            }
            else
            {
                m_sdCardItem.SetTitle("Store files in SD card");
                Toast.MakeText(this, "The documents will now be stored in the internal storage", ToastLength.Long).Show();
            }

            RequestedOrientation = m_originalOrientation;
        }

        /// <summary>
        /// Same steps as UserChoseToMoveToInternalStorage, with the SD card as the target.
        /// </summary>
        private void UserChoseToMoveToSDCard(object sender, DialogClickEventArgs e)
        {
            MoveFileLocations mfl = new MoveFileLocations(this, true, this);
            m_originalOrientation = RequestedOrientation;
            RequestedOrientation = ViewSupport.GetOrientation(this);
            new Thread(mfl.MoveFiles).Start();
        }

        /// <summary>
        /// Moves the portal files from the current storage location to the other one on a worker
        /// thread, then reports back through the caller on the activity's UI thread.
        /// </summary>
        private class MoveFileLocations
        {
            /// <summary>
            /// Used only to post MoveCompleted back to the UI thread.
            /// </summary>
            private Activity m_activity;
            private bool m_moveToSDCard;
            private IMoveFileLocationsCaller m_caller;

            public MoveFileLocations(Activity activity, bool moveToSDCard, IMoveFileLocationsCaller caller)
            {
                m_activity = activity;
                m_moveToSDCard = moveToSDCard;
                m_caller = caller;
            }

            private string GetProcessingMessage()
            {
                if (m_moveToSDCard)
                {
                    return "Moving files to the SD card";
                }
                else
                {
                    return "Moving files to the internal storage";
                }
            }

            /// <summary>
            /// The order is copy, then switch the preference, then delete the originals. If
            /// anything throws before the switch, the preference still names the old directory and
            /// the originals are still there. In every case finally closes the progress display.
            /// </summary>
            public void MoveFiles()
            {
                try
                {
                    Thread.Sleep(500);

                    Processing.Setup(3);
                    Processing.Update(GetProcessingMessage());

                    // The directory the files are in now, read while the preference still has its
                    // old value.
                    string currentLocation = PortalComms.GetPortalFilesDirectory();
                    bool previousUseSDCard = PortalComms.GetUseSDCard();

                    // The preference is switched only briefly to read the new directory, and is set
                    // for good once every file has been copied.
                    PortalComms.SetUseSDCard(m_moveToSDCard);

                    string newLocation = PortalComms.GetPortalFilesDirectory();
                    PortalComms.SetUseSDCard(previousUseSDCard);

                    // Creates the target directory the first time a location is used, so the
                    // copies below have somewhere to go.
                    if (!System.IO.Directory.Exists(newLocation))
                    {
                        System.IO.Directory.CreateDirectory(newLocation);
                    }

                    // Directory.GetFiles lists only files directly in this directory;
                    // subdirectories and their contents are not moved.
                    List<string> files = System.IO.Directory.GetFiles(currentLocation).ToList();
                    String fileName;

                    foreach (string file in files)
                    {
                        // The part after the last "/" is appended straight to newLocation, so that
                        // path must end with a separator. For example, "/x/docs/report.pdf"
                        // becomes newLocation + "report.pdf".
                        fileName = newLocation + file.Substring(file.LastIndexOf("/") + 1);

                        // A file of the same name already at the target is kept and not
                        // overwritten, yet the source file is still deleted below.
                        if (!System.IO.File.Exists(fileName))
                        {
                                System.IO.File.Copy(file, fileName);
                        }
                    }

                    // Committed only after every copy has succeeded, so that from here on
                    // PortalComms resolves the directory to the new location.
                    PortalComms.SetUseSDCard(m_moveToSDCard);

                    foreach (string file in files)
                    {
                        System.IO.File.Delete(file);
                    }

                    // MoveCompleted changes views and shows a toast, so it is posted to the UI
                    // thread rather than called from this worker.
                    m_activity.RunOnUiThread(() => { m_caller.MoveCompleted(m_moveToSDCard); });
                  
                }
                catch (Exception ex)
                {
                    AlertHandler.SendAlert((int)EConnectMobileAlerts.PortalData_MoveToSDCard_Error, "A problem occurred in MoveToSDCard", ex, (byte)EAlertCategory.System);
                }
                finally
                {
                    Processing.Complete();
                }
            }
        }

        /// <summary>
        /// Opens PortalSearch; a directory chosen there comes back through OnActivityResult as the
        /// "dirid" extra.
        /// </summary>
        private void Search()
        {
            Intent intent = new Intent();
            intent.SetClass(this, typeof(PortalSearch));

            StartActivityForResult(intent, (int)EPortalActivities.ViewSearch);
        }

        /// <summary>
        /// Has the AdminCode activity confirm the reset with the given prompt; only a Result.Ok
        /// reply leads on to ResetDataConfirmed.
        /// </summary>
        private void ResetData()
        {
            Intent intent = new Intent();
            Bundle bundle = new Bundle();
            bundle.PutString("prompt", "Reset the portal data?");
            intent.PutExtras(bundle);
            intent.SetClass(this, typeof(AdminCode));

            StartActivityForResult(intent, (int)EPortalActivities.ConfirmReset);
        }

        /// <summary>
        /// Acts only on Result.Ok, so cancelled child activities change nothing here.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (resultCode == Result.Ok)
            {
                switch (requestCode)
                {
                    case (int)EPortalActivities.ConfirmReset:
                        ResetDataConfirmed();
                        break;

                    case (int)EPortalActivities.ViewSearch:
                        // A missing extra gives 0, which PopulateData treats as an ordinary
                        // directory ID to look up, not as the root (-1).
                        int dirid = data.GetIntExtra("dirid", 0);
                        PopulateData(dirid);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Locks the orientation and runs the reset on a new thread.
        /// </summary>
        private void ResetDataConfirmed()
        {
            m_originalOrientation = RequestedOrientation;
            RequestedOrientation = ViewSupport.GetOrientation(this);
            new Thread(ResetDataConfirmedThreaded).Start();
        }

        /// <summary>
        /// Wipes the local portal data, points the view back at the root, and queries the server
        /// again; the returned status is only logged.
        /// </summary>
        private void ResetDataConfirmedThreaded()
        {
            try
            {
                Thread.Sleep(500);

                Processing.Setup(3);
                Processing.Update("Resetting portal data");

                //The following is delibrately blocking
                ResetPortalData.Reset();

                // After a reset, the view and any later back handling start from the root (-1).
                m_dirID = -1;
                CommunicationStatus status = PortalComms.QueryPortal(this);
                Log.WriteLog("Refreshing the portal data returned status of [" + status.ToString() + "] after a manual reset", ELogType.MobileBusinessLogic);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert((int)EConnectMobileAlerts.PortalData_ResetDataConfirmed_Error, "A problem occurred in ResetDataConfirmedThreaded", ex, (byte)EAlertCategory.System);
            }
            finally
            {
                // Runs even when the reset or the query threw. It rebuilds the root listing,
                // closes the progress display and unlocks the orientation, and the true argument
                // adds the "data has been reset" toast.
                PopulateDataAfterDataRefresh(true);
            }
        }

        /// <summary>
        /// A long press deletes only files that are already downloaded; other row types ignore it.
        /// The position is checked against the adapter's items before it is used.
        /// </summary>
        void listView_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            int position = e.Position;

            if (position >= 0 && position < CustomAdapter.Items.Count)
            {
                PortalListViewItem listViewItem = CustomAdapter.Items[position];

                switch (listViewItem.ItemType)
                {
                    case PortalItemType.DownloadedFile:
                        DeleteFile((PortalFile)listViewItem.DBObject);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Asks for confirmation; Yes runs DeleteAllFilesThreaded on a new thread with the
        /// orientation locked.
        /// </summary>
        private void DeleteAllFiles()
        {
            AndroidDialogBox.ShowDialogBox(this, "Delete File?", "Do you want to delete ALL the downloaded files?", "Yes", "No", UserChoseToDeleteAllFiles);
        }

        private void UserChoseToDeleteAllFiles(object sender, DialogClickEventArgs e)
        {
            m_originalOrientation = RequestedOrientation;
            RequestedOrientation = ViewSupport.GetOrientation(this);

            new Thread(DeleteAllFilesThreaded).Start();
        }

        /// <summary>
        /// Deletes all files through Shared.DeleteAllFiles on a worker thread. feedbackMsg is set
        /// on both the success path and the failure path, so the toast in finally always has text.
        /// </summary>
        private void DeleteAllFilesThreaded()
        {
            string feedbackMsg = "";

            try
            {
                Processing.Setup(3);
                Processing.Update("Deleting all files");

                Shared.DeleteAllFiles();

                feedbackMsg = "All the files were deleted";
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert((int)EConnectMobileAlerts.PortalData_DeleteAllFilesThreaded_Error, "A problem occurred in DeleteAllFilesThreaded", ex, (byte)EAlertCategory.System);
                feedbackMsg = "A problem occurred. Please contact support";
            }
            finally
            {
                Processing.Complete();


                //Note that turning the orientation back will destroy the current activity (and database context object), so it would be best to call this as the last thing in the finally block.
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, feedbackMsg, ToastLength.Long).Show();
                    RequestedOrientation = m_originalOrientation;
                    // Rebuilds the directory that was open, so its rows show the files' current
                    // records.
                    PopulateData(m_dirID);
                });
            }
        }

        /// <summary>
        /// Stores the file because the dialog callbacks cannot carry it; the No handler clears it
        /// again.
        /// </summary>
        private void DeleteFile(PortalFile file)
        {
            m_fileToDelete = file;
            AndroidDialogBox.ShowDialogBox(this, "Delete File?", "Do you want to delete this file?", "Yes", "No", UserChoseToDeleteFile, UserChoseNotToDeleteFile);
        }

        private void UserChoseNotToDeleteFile(object sender, DialogClickEventArgs e)
        {
            m_fileToDelete = null;
        }

        /// <summary>
        /// Runs on the UI thread and deletes without a worker thread. It then rebuilds the open
        /// directory, so the row shows the file's new state.
        /// </summary>
        private void UserChoseToDeleteFile(object sender, DialogClickEventArgs e)
        {
            Shared.DeleteFile(m_fileToDelete);
            m_fileToDelete = null;
            PopulateData(m_dirID);
            Toast.MakeText(this, "The file has been deleted", ToastLength.Long).Show();
        }

        /// <summary>
        /// On a tap, a directory opens it, a downloaded file opens through Shared.OpenFile, and a
        /// file not yet downloaded asks whether to download it. The type checks skip rows whose
        /// DBObject is null or of another type.
        /// </summary>
        private void portalItemClicked(object sender, AdapterView.ItemClickEventArgs e)
        {
            int position = e.Position;

            if (position >= 0 && position < CustomAdapter.Items.Count)
            {
                PortalListViewItem listViewItem = CustomAdapter.Items[position];

                switch (listViewItem.ItemType)
                {
                    case PortalItemType.Directory:
                        if (listViewItem.DBObject != null && listViewItem.DBObject is PortalDirectory)
                        {
                            PortalDirectory dir = (PortalDirectory)listViewItem.DBObject;
                            PopulateData(dir.ID);
                        }
                        break;
                    case PortalItemType.DownloadedFile:
                        if (listViewItem.DBObject != null && listViewItem.DBObject is PortalFile)
                        {
                            Shared.OpenFile((PortalFile)listViewItem.DBObject, this);
                        }
                        break;
                    case PortalItemType.File:
                        if (listViewItem.DBObject != null && listViewItem.DBObject is PortalFile)
                        {
                            PortalFile pd = (PortalFile)listViewItem.DBObject;
                            DownloadFile(pd);
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Stores the file and asks for confirmation, showing the file name in the question.
        /// </summary>
        private void DownloadFile(PortalFile file)
        {
            m_fileToDownload = file;
            AndroidDialogBox.ShowDialogBox(this, "Download File?", "Download " + file.FileName + "?", "Yes", "No", UserChoseToDownloadFile, UserChoseNotToDownloadFile);
        }

        private void UserChoseNotToDownloadFile(object sender, DialogClickEventArgs e)
        {
            m_fileToDownload = null;
        }

        /// <summary>
        /// Does nothing when no file is pending. Otherwise it locks the orientation and runs the
        /// download on a new thread, handing this activity to DownloadPortalFile.
        /// </summary>
        private void UserChoseToDownloadFile(object sender, DialogClickEventArgs e)
        {
            if (m_fileToDownload != null)
            {
                DownloadPortalFile dpd = new DownloadPortalFile(this, this, m_fileToDownload);
                m_originalOrientation = RequestedOrientation;
                RequestedOrientation = ViewSupport.GetOrientation(this);

                new Thread(dpd.DownloadFileThreaded).Start();
            }


        }

        /// <summary>
        /// Success callback of IPortalFileDownloader. It rebuilds the open directory, opens the
        /// file and then clears m_fileToDownload; the clear must come last because OpenFile reads
        /// that field first. It also unlocks the orientation.
        /// </summary>
        public void FileDownloaded()
        {
            PopulateData(m_dirID);
            Shared.OpenFile(m_fileToDownload, this);
            m_fileToDownload = null;
            RequestedOrientation = m_originalOrientation;
        }

        /// <summary>
        /// Failure callback: tells the user, drops the pending file and unlocks the orientation.
        /// </summary>
        public void DownloadFailed()
        {
            Toast.MakeText(this, "The file could not be downloaded. Please try later.", ToastLength.Long).Show();
            m_fileToDownload = null;
            RequestedOrientation = m_originalOrientation;
        }

        /// <summary>
        /// Scrolls the directory bar to its right-hand end.
        /// </summary>
        private void ScrollDirectoriesToRight()
        {
            FindViewById<HorizontalScrollView>(Resource.Id.directoryScrollView).FullScroll(FocusSearchDirection.Right);
        }

        /// <summary>
        /// If PortalComms reports that the stored data needs refreshing, it refreshes on a new
        /// thread, and that thread rebuilds the root listing when done. Otherwise it shows the root
        /// listing straight away.
        /// </summary>
        private void RefreshData()
        {
            try
            {
                if (PortalComms.DoesDataNeedRefreshing())
                {
                    m_showFeedbackAfterDataRefresh = false;
                    new Thread(RefreshDataThreaded).Start();
                }
                else
                {
                    PopulateData();
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert((int)EConnectMobileAlerts.PortalData_RefreshData_Error, "A problem occurred in PortalData.RefreshData", ex, (byte)EAlertCategory.System);
            }
        }

        private bool m_showFeedbackAfterDataRefresh;

        /// <summary>
        /// The original orientation is saved before the try block, so the restore that
        /// PopulateDataAfterDataRefresh queues from finally always has a value.
        /// </summary>
        private void RefreshDataThreaded()
        {
            m_originalOrientation = RequestedOrientation;

            try
            {
                RequestedOrientation = ViewSupport.GetOrientation(this);

                Processing.Setup(3);
                Processing.Update("Refreshing data");
                // The status is only logged, and the list is then rebuilt from whatever is stored
                // locally, whether or not the query succeeded.
                CommunicationStatus status = PortalComms.QueryPortal(this);
                Log.WriteLog("Refreshing the portal data returned status of [" + status.ToString() + "]", ELogType.MobileBusinessLogic);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert((int)EConnectMobileAlerts.PortalData_RefreshDataThreaded_Error, "A problem occurred in PortalData.RefreshDataThreaded", ex, (byte)EAlertCategory.System);
            }
            finally
            {
                PopulateDataAfterDataRefresh(false);
            }
        }

        /// <summary>
        /// Moves the end of a refresh or reset onto the UI thread: it rebuilds the root listing,
        /// closes the progress display, unlocks the orientation and shows a toast if asked.
        /// Exceptions inside the callback are sent as alerts instead of being thrown on the UI
        /// thread.
        /// </summary>
        private void PopulateDataAfterDataRefresh(bool showConfirmationPopUp)
        {
            RunOnUiThread(() =>
            {
                try
                {
                    PopulateData();
                    Processing.Complete();
                    RequestedOrientation = m_originalOrientation;

                    if (showConfirmationPopUp)
                    {
                        Toast.MakeText(this, "The data has been reset", ToastLength.Long).Show();
                    }
                }
                catch (Exception ex)
                {
                    AlertHandler.SendAlert((int)EConnectMobileAlerts.PortalData_PopulateDataAfterDataRefresh_Error, "A problem occurred in PopulateDataAfterDataRefresh", ex, (byte)EAlertCategory.System);
                }

            });
        }

        /// <summary>
        /// Open directory, with -1 meaning the root. Delete, download and Back handling read it to
        /// redraw or leave the same directory, and OnSaveInstanceState stores it.
        /// </summary>
        int m_dirID = -1;

        /// <summary>
        /// For -1 it lists the root's contents and builds the bar from null. For any other ID it
        /// looks the directory up; if none is found, nothing is redrawn, even though m_dirID
        /// already holds the new ID.
        /// </summary>
        private void PopulateData(int dirID = -1)
        {
            m_dirID = dirID;

            if (dirID == -1)
            {
                GetFilesAndDirs(dirID);
                BuildDirectorybar(null);
            }
            else
            {
                PortalDirectory currentDir = PortalDirectory.GetDirectory(dirID);

                if (currentDir != null)
                {
                    GetFilesAndDirs(currentDir.ID);
                    BuildDirectorybar(currentDir);
                }
            }
        }

        /// <summary>
        /// Directories are sorted by display name and placed before the files. Files are sorted
        /// with downloaded ones first, because true orders above false in the descending sort, and
        /// then by name. For example, A (not downloaded), B (downloaded) and C (downloaded) come
        /// out as B, C, A.
        /// </summary>
        private void GetFilesAndDirs(int dirID)
        {
            List<PortalDirectory> Directories = PortalDirectory.GetChildDirectories(dirID).OrderBy(n => n.DisplayName).ToList();
            List<PortalFile> Files = PortalFile.GetFilesForDirectory(dirID).OrderByDescending(d => d.Downloaded).ThenBy(n => n.FileName).ToList();

            List<PortalListViewItem> viewItems = new List<PortalListViewItem>();

            foreach (PortalDirectory dir in Directories)
            {
                viewItems.Add(new PortalListViewItem() { ItemType = PortalItemType.Directory, Name = dir.DisplayName, DBObject = dir });
            }

            foreach (PortalFile file in Files)
            {
                viewItems.Add(new PortalListViewItem() { ItemType = file.Downloaded ? PortalItemType.DownloadedFile : PortalItemType.File, Name = file.FileName, DBObject = file });
            }

            // Every call builds a new adapter, so that adapter decodes and caches its icons again.
            CustomAdapter = new PortalListViewAdapter(this, viewItems);
        }

        /// <summary>
        /// Rebuilds the directory bar from PortalDirectory.GetDirectoryTree, with one button per
        /// directory in the returned list.
        /// </summary>
        private void BuildDirectorybar(PortalDirectory dir)
        {
            List<PortalDirectory> dirs = PortalDirectory.GetDirectoryTree(dir);

            m_directoryLLayout.RemoveAllViews();

            // Walks the list from its last element to its first, so the last directory returned
            // gets the leftmost button.
            for (int i = dirs.Count - 1; i >= 0; i--)
            {
                Button btnTag = new Button(this);

                LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams
                (LinearLayout.LayoutParams.WrapContent,
                LinearLayout.LayoutParams.WrapContent);

                btnTag.SetPadding(20, 10, 20, 10);
                
                layoutParams.SetMargins(10, 10, 10, 10);

                btnTag.LayoutParameters = layoutParams;

                btnTag.Background = Resources.GetDrawable(Resource.Drawable.background_button);
                btnTag.SetTextColor(Color.Black);
                btnTag.Text = dirs[i].DisplayName;
                // The Tag carries the directory ID; directoryItemClicked parses its text form back
                // into an int.
                btnTag.Tag = dirs[i].ID;
                btnTag.Click += directoryItemClicked;
                m_directoryLLayout.AddView(btnTag);
            }

            // Calls ScrollDirectoriesToRight after a 250 ms pause, so the bar ends up showing its
            // right-hand end.
            new Pause(250, new Pause.CallBack(ScrollDirectoriesToRight), this).PauseOnAnotherThread();
        }

        /// <summary>
        /// Any Button with a Tag navigates to the directory whose ID the Tag holds.
        /// </summary>
        private void directoryItemClicked(object sender, EventArgs e)
        {
            if (sender is Android.Widget.Button)
            {
                Button button = (Button)sender;
                if (button.Tag != null)
                {
                    int dirID = int.Parse(button.Tag.ToString());
                    PopulateData(dirID);
                }
            }
        }

        /// <summary>
        /// Time of the previous Back press; it starts at DateTime.MinValue, so the first press
        /// never counts as a quick second press.
        /// </summary>
        private DateTime m_dtBackPressed;

        /// <summary>
        /// At the root, Back leaves the activity. In a subdirectory, Back goes up one level, unless
        /// it comes within one second of the previous press. For example, a press at 10.0 s goes
        /// up, and a press at 10.8 s (0.8 ≤ 1) leaves. The time is recorded after every press.
        /// </summary>
        public override void OnBackPressed()
        {
            DateTime dtNow = DateTime.Now;

            if (m_dirID == -1 || (dtNow - m_dtBackPressed).TotalSeconds <= 1)
            {
                base.OnBackPressed();
            }
            else
            {
                GoToParentDirectory();
            }

            m_dtBackPressed = DateTime.Now;
        }

        /// <summary>
        /// Shows the parent of the open directory, using the ParentID stored on its record.
        /// </summary>
        private void GoToParentDirectory()
        {
            if (m_dirID != -1)
            {
                PortalDirectory dir = PortalDirectory.GetDirectory(m_dirID);
                PopulateData(dir.ParentID);
            }
        }

        /// <summary>
        /// The open directory is written to the default shared preferences rather than to outState,
        /// so the value outlives this activity instance; Commit writes it synchronously.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            ISharedPreferencesEditor edtr = PreferenceManager.GetDefaultSharedPreferences(this).Edit();
            edtr.PutInt("CurrentDir", m_dirID);
            edtr.Commit();
        }

        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);

            // A stored -1, or a missing key, leaves the listing that OnCreate built; any other
            // value reopens that directory.
            int lastDir = PreferenceManager.GetDefaultSharedPreferences(this).GetInt("CurrentDir", -1);

            if (lastDir != -1)
            {
                PopulateData(lastDir);
            }
        }
    }
}
