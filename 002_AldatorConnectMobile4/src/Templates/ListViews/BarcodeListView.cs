/*
 * An Android list screen for the barcode items of one form control, where the user can scan new
 * barcodes, add notes and photos to them, and delete them. OnCreate reads the intent extras and
 * the shared BarcodeControl from ObjectStorer, then PopulateData rebuilds the list adapter. A scan
 * moves through activity results and dialog callbacks: an optional confirmation, then an optional
 * photo and an optional note. Until it is done, the new item is parked in m_tempBarcodeItem; it is
 * then inserted at the top of m_data.Items. After a change the job is saved with SaveJobToDatabase
 * and the list is rebuilt, and OnPause saves the job as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.ConnectMobile4.Support;
using Aldator.ConnectMobile4.Templates.TemplateForms;
using Aldator.Common.Permissions;
using System.Threading;
using Aldator.ConnectMobile4.Camera;

namespace Aldator.ConnectMobile4.Templates.ListViews
{
    [Activity(Label = "BarcodeListView")]
    public class BarcodeListView : BaseListActivity
    {
        /// <summary>
        /// Request code passed to PermissionManager.CheckPermission when the photo button asks for
        /// camera access; the scanner's own permission check passes 1 instead.
        /// </summary>
        private const int CAMERA_PERM_REQUEST = 101;

        /// <summary>
        /// Root layout, looked up in OnCreate; AddAttachment adds the floating camera button to it,
        /// and the photo and note steps remove it again.
        /// </summary>
        private RelativeLayout m_rLayout = null;

        /// <summary>
        /// Job id from the intent; 0 means no job, so attachments are not loaded and OnPause does
        /// not save.
        /// </summary>
        private int m_jobId = 0;
        /// <summary>
        /// Taken from the "enablecontrols" extra and forced to false when the device has no camera;
        /// OnCreateOptionsMenu adds the "Add" item only when it is true.
        /// </summary>
        private bool m_enableControls = false;
        private string m_listViewName = null;
        /// <summary>
        /// Key of the BarcodeControl in ObjectStorer; ClearDataFromObjectStorer removes that entry
        /// and nulls the key when leaving.
        /// </summary>
        private string m_dataGuid = null;
        private bool m_isBarcodeMode = true;
        /// <summary>
        /// Read by PopulateDataThreaded to decide whether to show the progress display and pause
        /// 500 ms before building the list.
        /// </summary>
        private bool m_showProgressWhenLoadingListView = true;

        /// <summary>
        /// Shared control whose Items list holds the data; every add, delete and note edit changes
        /// this list directly.
        /// </summary>
        private BarcodeControl m_data = null;

        /// <summary>
        /// What the adapter shows: either m_data.Items itself or the list from Items.Accumulate().
        /// m_selectedIndex indexes this list, not m_data.Items.
        /// </summary>
        private BarcodeItemList m_displayItems = null;
        /// <summary>
        /// Row of the last long press; -1 until one happens, and each use checks it against
        /// m_displayItems.Count first.
        /// </summary>
        private int m_selectedIndex = -1;
        private int m_halfHeight = 0;

        /// <summary>
        /// Set when OnCreate finishes early because the job data was reset.
        /// </summary>
        private bool m_wasCacheReset = false;

        public RelativeLayout GetParentLayout
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Options read once from the intent in LoadDataFromIntent; each bool is false when its
        /// extra is absent.
        /// </summary>
        class BarcodeListViewSettings
        {
            public bool AddNote = false;
            public bool ConfirmBarcode = false;
            public bool AllowMultiples = false;
            public bool AddAttachments = false;
            /// <summary>
            /// When true, the list shows the accumulated items, and note and delete act on every
            /// item in m_data.Items with the selected barcode.
            /// </summary>
            public bool Accumulate = false;
            public string BarcodeFormats;
        }

        BarcodeListViewSettings m_settings = null;

        /// <summary>
        /// IsJobDataLoaded is set before OnCreate runs, so the JobDataReset check in OnCreate
        /// depends only on the app storage flag.
        /// </summary>
        public BarcodeListView()
        {
            base.IsJobDataLoaded = true;
        }
        bool m_barcodeFound = false;
        /// <summary>
        /// Reset to false with m_barcodeFound, and m_dtLastBarcodeRead set to the current time, by
        /// ReEnableBarcodeReader when the next scan may start.
        /// </summary>
        private bool m_barcodeProcessorRunning = false;

        DateTime m_dtLastBarcodeRead = DateTime.MinValue;

        /// <summary>
        /// Kept so its title can be changed to "Stop" once the scanner has been started.
        /// </summary>
        private IMenuItem m_ctrlMenuItem;

        //******************************************************
        string m_tempBarcode = null;
        /// <summary>
        /// Item built from a scan that still waits for its photo or note. While it is non-null a
        /// reading is in progress, which OnBackPressed checks. It is inserted at index 0 of
        /// m_data.Items and then set back to null.
        /// </summary>
        BarcodeItem m_tempBarcodeItem = null;
        /// <summary>
        /// Camera button shown while a photo is awaited; the photo result and the note steps remove
        /// it from m_rLayout and null this field.
        /// </summary>
        ImageButton m_imgButton = null;
        /// <summary>
        /// Control name stamped on the Attachment records created from photos.
        /// </summary>
        string m_controlName = null;
        /// <summary>
        /// The job's attachment list, loaded only when m_jobId is not 0; when it is null, adding
        /// and deleting photos skips the job attachment records.
        /// </summary>
        AttachmentList m_jobAttachments = null;
        //******************************************************

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            // Any failure during setup raises an alert, removes the ObjectStorer entry and
            // finishes, so the screen is not left half set up.
            try
            {
                base.OnCreate(bundle);

                this.RequestedOrientation = Aldator.ConnectMobile4.Support.ViewSupport.GetOrientation(this);

                SetContentView(Resource.Layout.BarcodeDataEntry);

                // When the job data cache has been reset, the job this screen edits is not
                // present, so the activity finishes before reading the intent.
                if (IsJobDataLoaded == true && AppStorage.GetAppStorageInstance().JobDataReset == true)
                {
                    m_wasCacheReset = true;
                    Log.WriteLog("Exiting activity [" + this.ComponentName.ClassName + "] as cache has been reset and job data is not present", ELogType.ELogVerbose);
                    this.Finish();
                    return;
                }

                LoadDataFromIntent();

                // With no camera, neither scanning nor photos can work, so the "Add" menu item is
                // suppressed.
                if (this.PackageManager.HasSystemFeature(Android.Content.PM.PackageManager.FeatureCamera) == false)
                {
                    Toast.MakeText(this, "You will not be able to input data with the barcode reader - Connect Mobile could not find a camera", ToastLength.Long).Show();
                    m_enableControls = false;
                }

                m_rLayout = FindViewById<RelativeLayout>(Resource.Id.rLayout);

                // The list's empty view is cast to TextView; any exception here goes to the catch
                // below.
                Android.Widget.TextView emptyTextView = (Android.Widget.TextView)ListView.EmptyView;
                emptyTextView.Text = "No Barcodes Present";

                // false: nothing has changed yet, so there is nothing to save before the first
                // load.
                PopulateData(false);

                // Registering lets OpenContextMenu, called from the long-press handler, show the
                // Add Note and Delete items.
                RegisterForContextMenu(ListView);
                ListView.ItemClick += ListView_ItemClick;
                ListView.ItemLongClick += ListView_ItemLongClick;
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6115, "A problem occurred setting up the BarcodeListView", ex, EnumAlertLevel.Error);
                Log.WriteLog("A problem occurred setting up the BarcodeListView", ELogType.Error);
                Log.WriteErrorLog(ex);

                Toast.MakeText(this, "A problem occurred setting up the barcode data, please contact support", ToastLength.Long).Show();

                ClearDataFromObjectStorer();

                this.Finish();
                return;
            }
        }

        /// <summary>
        /// Stores the pressed row before opening the menu, because OnCreateContextMenu and the
        /// chosen action read m_selectedIndex rather than the menu info.
        /// </summary>
        private void ListView_ItemLongClick(object sender, AdapterView.ItemLongClickEventArgs e)
        {
            if (e.Position > -1)
            {
                m_selectedIndex = e.Position;
                this.OpenContextMenu(this.ListView);
            }
        }

        /// <summary>
        /// Handle item click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
        }

        /// <summary>
        /// Removes the shared BarcodeControl from ObjectStorer and nulls the key, so a second call
        /// does nothing.
        /// </summary>
        private void ClearDataFromObjectStorer()
        {
            if (m_dataGuid != null && m_dataGuid != "")
            {
                ObjectStorer.RemoveData(m_dataGuid);
                m_dataGuid = null;
            }
        }

        /// <summary>
        /// Leaving while an item waits for its photo or note would drop that item, so the user is
        /// asked first; only the "Yes" callback leads on to ProcessOnBackPressed.
        /// </summary>
        public override void OnBackPressed()
        {
            if (m_tempBarcodeItem != null)
            {
                AndroidDialogBox.ShowDialogBox(this, "Exit?", "You are in the middle of a reading. Are you sure you want to leave?", "Yes", "No", UserChoseToGoBack);
                return;
            }

            ProcessOnBackPressed();
       }

        private void UserChoseToGoBack(Object sender, DialogClickEventArgs e)
        {
            ProcessOnBackPressed();
        }

        /// <summary>
        /// Clears the ObjectStorer entry before the base class finishes the activity.
        /// </summary>
        private void ProcessOnBackPressed()
        {
            ClearDataFromObjectStorer();

            base.OnBackPressed();
        }

        /// <summary>
        /// "enablecontrols" must be the string "true" or "false", because bool.Parse throws on any
        /// other value, including null; OnCreate's catch then closes the screen.
        /// </summary>
        private void LoadDataFromIntent()
        {
            m_jobId = this.Intent.GetIntExtra("jobid", 0);
            m_enableControls = bool.Parse(this.Intent.GetStringExtra("enablecontrols"));
            m_listViewName = this.Intent.GetStringExtra("listViewName");
            this.Title = this.Intent.GetStringExtra("listViewTitle");
            m_dataGuid = this.Intent.GetStringExtra("guid");
            // If this is null, PopulateDataThreaded shows a toast and finishes the activity.
            m_data = ObjectStorer.GetData<BarcodeControl>(m_dataGuid);

            m_settings = new BarcodeListViewSettings();
            m_settings.AddNote = Intent.GetBooleanExtra("addnote", false);
            m_settings.ConfirmBarcode = Intent.GetBooleanExtra("confirmbarcode", false);
            m_settings.AllowMultiples = Intent.GetBooleanExtra("allowmultiples", false);
            m_settings.AddAttachments = Intent.GetBooleanExtra("addattachments", false);
            m_settings.Accumulate = Intent.GetBooleanExtra("accumulate", false);
            m_settings.BarcodeFormats = Intent.GetStringExtra("barcodeformats");
            m_controlName = Intent.GetStringExtra("controlname");

            if (m_jobId != 0)
            {
                // The attachment list is taken from the job's loaded data container, so photo
                // results and deletes change the job's own list.
                JobTemplateFormDataContainer dataContainer = JobTemplateForm.DataList.GetDataForGivenJob(m_jobId, true);
                m_jobAttachments = dataContainer.LoadedJob.Attachments;
            }
        }

        /// <summary>
        /// Runs each time the screen goes to the background, including when the scanner, camera or
        /// note screen opens, so the job is saved before those activities run.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();

            // Save the data from this activity
            if (m_jobId != 0)
            {
                JobTemplateFormDataContainer dataContainer = JobTemplateForm.DataList.GetDataForGivenJob(m_jobId, true);
                if (dataContainer != null)
                {
                    dataContainer.LoadedJob.SaveJobToDatabase();
                }
            }
        }

        /// <summary>
        /// Populate the contents of the ListView from the barcode data, on a background thread
        /// </summary>
        /// <param name="saveData">Whether to save the job data first</param>
        private void PopulateData(bool saveData)
        {
            if (saveData == true)
            {
                SaveData();
            }

            // The thread only sets up progress and sleeps; the list itself is built on the UI
            // thread through RunOnActivityThread.
            Thread thread = new Thread(PopulateDataThreaded);
            thread.Start();
        }

        private void SaveData()
        {
            JobTemplateFormDataContainer dataContainer = JobTemplateForm.DataList.GetDataForGivenJob(m_jobId, true);
            if (dataContainer != null && dataContainer.LoadedJob != null)
            {
                dataContainer.LoadedJob.SaveJobToDatabase();
            }
        }

        /// <summary>
        /// Populate the contents of the ListView from the barcode data
        /// </summary>
        private void PopulateDataThreaded()
        {
            // Copied once so the setup and the Complete call in finally follow the same decision.
            bool showProgress = m_showProgressWhenLoadingListView;
            if (showProgress == true)
            {
                ActivitySupport.RunOnActivityThread(this, delegate()
                {
                    Processing.Setup(3);
                    Processing.Update("Loading data");
                });
                // Pauses the background thread for 500 ms after showing the progress display and
                // before the list is built.
                Thread.Sleep(500);
            }

            ActivitySupport.RunOnActivityThread(this, delegate()
            {
                try
                {
                    if (ListView != null && m_data != null)
                    {
                        // With Accumulate, the displayed list is a separate result of
                        // Items.Accumulate(), so its rows need not line up with m_data.Items. This
                        // is why notes and deletes then match items by barcode.
                        if (m_settings.Accumulate == true)
                        {
                            m_displayItems = m_data.Items.Accumulate();
                        }
                        else
                        {
                            m_displayItems = m_data.Items;
                        }

                        // The orientation is passed to the adapter as a portrait flag; both
                        // portrait and reverse portrait count.
                        bool isPortrait = RequestedOrientation == Android.Content.PM.ScreenOrientation.Portrait ||
                            RequestedOrientation == Android.Content.PM.ScreenOrientation.ReversePortrait;

                        // A new adapter replaces the old one on every refresh.
                        this.ListView.Adapter = new AttachmentsListViewAdapter(this, m_displayItems, m_listViewName, "barcodeLV", -1, m_settings.Accumulate, isPortrait);
                    }
                    else
                    {
                        // Reached when the ListView or the BarcodeControl is missing; the user
                        // sees a toast and the activity closes.
                        Toast.MakeText(this, "There was a problem loading the attachments. If this persists please contact support", ToastLength.Long).Show();
                        Log.WriteLog("One of the data fields was null when loading the data into the attachments list view. Exiting the activity", ELogType.Verbose);
                        this.Finish();
                        return;
                    }
                }
                finally
                {
                    // finally closes the progress display even when the list cannot be loaded or
                    // an exception is thrown.
                    if (showProgress == true)
                    {
                        Processing.Complete();
                    }
                }
            });
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            if (m_enableControls == true)
            {
                // Created only when controls are enabled; OnMenuItemSelected changes this item's
                // title after starting the scanner.
                m_ctrlMenuItem = menu.Add("Add");
                m_ctrlMenuItem.SetShowAsAction(ShowAsAction.IfRoom);
            }

            return base.OnCreateOptionsMenu(menu);
        }

        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            base.OnCreateContextMenu(menu, v, menuInfo);

            // The context items are added only when the long-pressed index lies inside the
            // displayed list.
            if (m_selectedIndex >= 0 && m_selectedIndex < m_displayItems.Count)
            {
                menu.Add("Add Note");
                menu.Add("Delete");
            }
        }

        /// <summary>
        /// Time of the last menu selection that was acted on, used to ignore quick repeats.
        /// </summary>
        private DateTime m_dtLastClick = DateTime.MinValue;

        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            try
            {
                DateTime dtNow = DateTime.Now;
                // Selections less than a second after the last accepted one are ignored. For
                // example, one at 10.0 s is acted on, one at 10.6 s is dropped, and one at 11.2 s
                // is acted on. Dropped taps do not move the timestamp, and the base method still
                // runs for every tap.
                if ((dtNow - m_dtLastClick).TotalSeconds > 1)
                {
                    // Actions are chosen by the exact title text of the menu item.
                    switch (item.TitleFormatted.ToString())
                    {
                        case "Add":
                            SetUpBarcodeScanner();
                            m_ctrlMenuItem.SetTitle("Stop");
                            break;
                        case "Add Note":
                            AddNoteToSelectedItem();
                            break;
                        case "Delete":
                            DeleteSelectedItem();
                            break;
                        default:
                            break;
                    }
                    m_dtLastClick = dtNow;
                }
                return base.OnMenuItemSelected(featureId, item);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6656, "A problem occurred in BarcodeListView.OnMenuItemSelected", ex, EnumAlertLevel.Error);

                Toast.MakeText(this, "A problem occurred processing the request. Please contact support.", ToastLength.Long).Show();
                return false;
            }
        }

        /// <summary>
        /// Only asks for confirmation; the removal is done in UserChoseToDeleteItem, which checks
        /// the index again.
        /// </summary>
        private void DeleteSelectedItem()
        {
            if (m_selectedIndex >= 0 && m_selectedIndex < m_displayItems.Count)
            {
                BarcodeItem theItem = m_displayItems[m_selectedIndex];
                AndroidDialogBox.ShowDialogBox(this, "Delete Item?", "Are you sure you want to delete barcode " + theItem.Barcode + "?", "Yes", "No", UserChoseToDeleteItem);
            }
        }

        private void UserChoseToDeleteItem(Object sender, DialogClickEventArgs e)
        {
            if (m_selectedIndex >= 0 && m_selectedIndex < m_displayItems.Count)
            {
                BarcodeItem theItem = m_displayItems[m_selectedIndex];

                // if we're accumulating all corresponding items should be removed
                if (m_settings.Accumulate == true)
                {
                    // ToList copies the matches first, so removing items does not change the
                    // sequence being iterated.
                    foreach (BarcodeItem i in (from b in m_data.Items where b.Barcode == theItem.Barcode select b).ToList())
                    {
                        RemoveItem(i);
                    }
                }
                else
                {
                    RemoveItem(theItem);
                }

                // delete the associated attachment
                if (m_jobAttachments != null)
                {
                    // The job attachment is found by the file name stored on the selected row's
                    // item. RemoveItem has already deleted the file itself; this removes the job
                    // record and its database entry.
                    Attachment toRemove = m_jobAttachments.SingleOrDefault(j => j.FileName == theItem.Attachment);
                    if (toRemove != null)
                    {
                        m_jobAttachments.Remove(toRemove);
                        AttachmentsDBManager.DeleteAttachment(toRemove.FileName);
                    }
                }

                // Saves the job and rebuilds the list so the deletion is stored and shown.
                PopulateData(true);
            }
        }

        /// <summary>
        /// Removes the item from the shared list and deletes its photo file from disk when the item
        /// names one. Any exception raises an alert and is not rethrown, so the caller goes on with
        /// the remaining items.
        /// </summary>
        private void RemoveItem(BarcodeItem item)
        {
            try
            {
                m_data.Items.Remove(item);
                if (item.Attachment != null && item.Attachment != "")
                {
                    if (System.IO.File.Exists(item.AttachmentFullPath) == true)
                    {
                        System.IO.File.Delete(item.AttachmentFullPath);
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6126, "A problem occurred removing a barcode item", ex, EnumAlertLevel.Error);
            }
        }

        private void AddNoteToSelectedItem()
        {
            if (m_selectedIndex >= 0 && m_selectedIndex < m_displayItems.Count)
            {
                BarcodeItem theItem = m_displayItems[m_selectedIndex];
                // Request code 1 sends the entered text to the branch of OnActivityResult that
                // updates existing rows.
                CallAddNote(theItem, 1);
            }
        }

        /// <summary>
        /// Opens the text input screen filled with the item's current note. The request code
        /// chooses which branch handles the result: 1 for an existing row, 33 for a newly scanned
        /// item.
        /// </summary>
        private void CallAddNote(BarcodeItem item, int requestCode)
        {
            Intent intent = new Intent();
            intent.SetClass(this, typeof(Support.SimpleTextInputActivity));
            Android.OS.Bundle bundle = new Android.OS.Bundle();
            bundle.PutString("title", "Enter Note");
            bundle.PutString("prompt", "Please enter a note:");
            bundle.PutString("text", item.Note);
            intent.PutExtras(bundle);
            StartActivityForResult(intent, requestCode);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
             
            // Only Ok results are handled; a cancelled camera or note screen leaves any pending
            // item and the camera button as they are.
            if (resultCode == Result.Ok)
            {
                if (requestCode == (int)CallerActivity.Camera)
                {
                    // Result from the barcode scanner started by SetUpBarcodeScanner.
                    ProcessBarcodeResult(data);
                }
                else if (requestCode == 1)
                {
                    string note = data.GetStringExtra("text");
                    if (m_selectedIndex >= 0 && m_selectedIndex < m_displayItems.Count)
                    {
                        BarcodeItem theItem = m_displayItems[m_selectedIndex];

                        // if we're accumulating apply the note to all corresponding items.
                        if (m_settings.Accumulate == true)
                        {
                            // No copy is needed here because only the Note property changes, not
                            // the list.
                            foreach (BarcodeItem i in from b in m_data.Items where b.Barcode == theItem.Barcode select b)
                            {
                                i.Note = note;
                            }
                        }
                        else
                        {
                            theItem.Note = note;
                        }

                        SaveData();

                        PopulateData(true);
                    }
                }
                else if (requestCode == (int)CallerActivity.Attachments)        // Taking photo for this particular barcode item
                {
                    ProcessAddFromTemplateResult(data);
                }
                else if (requestCode == 33)     // Adding a note to an attachment
                {
                    string note = data.GetStringExtra("text");
                    // The pending item receives its note and only now joins the list, at the top,
                    // before saving and refreshing.
                    m_tempBarcodeItem.Note = note;
                    m_data.Items.Insert(0, m_tempBarcodeItem);
                    m_tempBarcodeItem = null;
                    SaveData();
                    PopulateData(true);
                    // The camera button is removed once the item is complete.
                    m_rLayout.RemoveView(m_imgButton);
                    m_imgButton = null;
                }
            }
        }

        private void SetUpBarcodeScanner()
        {
            // Permission is checked against the app's current context with request code 1; when it
            // is not granted, only a toast is shown.
            if (PermissionManager.CheckPermission(AppStorage.GetAppStorageInstance().ContextManager.CurrentContext, Android.Manifest.Permission.Camera, 1) == true)
            {
                Intent intent = new Intent();
                intent.SetClass(this, typeof(CameraBarcodeActivity));
                Android.OS.Bundle bundle = new Android.OS.Bundle();
                // The scanner is started with job id -1 and an empty barcode format string.
                bundle.PutInt("jobid", -1);
                bundle.PutBoolean("barcodemode", true);
                bundle.PutString("barcodeformats", "");
                intent.PutExtras(bundle);
                StartActivityForResult(intent, (int)CallerActivity.Camera);
            }
            else
            {
                Toast.MakeText(this, "Camera permission required", ToastLength.Long).Show();
            }
        }

        private void ProcessBarcodeResult(Intent data)
        {
            // A duplicate barcode is rejected before the beep, so only accepted scans make a
            // sound.
            string barcode = data.GetStringExtra("barcode");

            if (CheckForMultiples(barcode) == false)
            {
                return;
            }

            m_tempBarcode = barcode;
            SoundSupport soundSupport = new SoundSupport(this, SoundFileType.Internal);
            soundSupport.PlayFile("beep.mp3");

            // With confirmation on, "Yes" continues to BarcodeReturnedConfirmed and "No"
            // re-enables the reader.
            if (m_settings.ConfirmBarcode == true)
            {
                AndroidDialogBox.ShowDialogBox(this, "Add Barcode?", "Are you sure you want to add the barcode " + barcode + "?", "Yes", "No", UserChoseAddBarcode, UserChoseNotToAddBarcode);
            }
            else
            {
                BarcodeReturnedConfirmed();
            }
        }

        /// <summary>
        /// Same flow as ProcessBarcodeResult, except that a rejected duplicate also re-enables the
        /// reader.
        /// </summary>
        private void BarcodeReturned(string barcode)
        {
            if (CheckForMultiples(barcode) == false)
            {
                ReEnableBarcodeReader();
                return;
            }

            m_tempBarcode = barcode;
            SoundSupport soundSupport = new SoundSupport(this, SoundFileType.Internal);
            soundSupport.PlayFile("beep.mp3");

            if (m_settings.ConfirmBarcode == true)
            {
                AndroidDialogBox.ShowDialogBox(this, "Add Barcode?", "Are you sure you want to add the barcode " + barcode + "?", "Yes", "No", UserChoseAddBarcode, UserChoseNotToAddBarcode);
            }
            else
            {
                BarcodeReturnedConfirmed();
            }
        }

        private void UserChoseNotToAddBarcode(System.Object sender, DialogClickEventArgs e)
        {
            ReEnableBarcodeReader();
            return;
        }

        private void UserChoseAddBarcode(System.Object sender, DialogClickEventArgs e)
        {
            BarcodeReturnedConfirmed();
        }

        /// <summary>
        /// Builds the item from m_tempBarcode and takes one of three paths: photo first, note only,
        /// or insert straight away. reenableReader is cleared when another step follows. finally
        /// always clears m_tempBarcode, even if an exception is thrown.
        /// </summary>
        private void BarcodeReturnedConfirmed()
        {
            bool reenableReader = true;
            try
            {
                if (m_tempBarcode != null)
                {
                    BarcodeItem newItem = AddReadingToItem(m_tempBarcode);
                    // Photos take precedence over notes; when both are on, the note is requested
                    // after the photo in ProcessAddFromTemplateResult.
                    if (m_settings.AddAttachments == true)
                    {
                        AddAttachment(newItem);
                        reenableReader = false;
                    }
                    else if (m_settings.AddNote == true)
                    {
                        AddNote(newItem);
                        reenableReader = false;
                    }
                    else
                    {
                        m_data.Items.Insert(0, newItem);
                        SaveData();
                        PopulateData(true);
                    }
                }
            }
            finally
            {
                if (reenableReader == true)     // If a yes/no dialog is displayed the reader should not be restarted
                {
                    ReEnableBarcodeReader();
                }
                m_tempBarcode = null;
            }
        }

        /// <summary>
        /// Parks the item so that whichever answer the user gives can complete it.
        /// </summary>
        private void AddNote(BarcodeItem barcodeItem)
        {
            m_tempBarcodeItem = barcodeItem;
            AndroidDialogBox.ShowDialogBox(this, "Add note?", "Do you want to add a note?", "Yes", "No", UserChoseAddNote, UserChoseNotToAddNote);
        }

        /// <summary>
        /// Skipping the note completes the item: it removes the camera button if one is shown,
        /// inserts the item at the top, saves and refreshes.
        /// </summary>
        private void UserChoseNotToAddNote(System.Object sender, DialogClickEventArgs e)
        {
            m_rLayout.RemoveView(m_imgButton);
            m_imgButton = null;
            m_data.Items.Insert(0, m_tempBarcodeItem);
            ReEnableBarcodeReader();
            m_tempBarcodeItem = null;
            SaveData();
            PopulateData(true);
        }

        private void UserChoseAddNote(System.Object sender, DialogClickEventArgs e)
        {
            // Request code 33 sends the entered note to the branch that completes the pending
            // item.
            CallAddNote(m_tempBarcodeItem, 33);
        }
        
        /// <summary>
        /// Places a camera button at the bottom centre of the root layout and waits for the user to
        /// tap it to take the photo.
        /// </summary>
        private void AddAttachment(BarcodeItem barcodeItem)
        {
            m_tempBarcodeItem = barcodeItem;
            m_imgButton = new ImageButton(this);
            SizeInches screenSizeInches = ViewSupport.GetScreenSizeInches(this);
            SizePixels screenSizePixels = ViewSupport.GetScreenSizePixels(this);

            // Example: 1080 px across 3 in gives 360 px per inch, and 360 / 2.5 = 144 px, so the
            // button is about 0.4 in on each side.
            double pixelsPerInchWidth = screenSizePixels.Width / screenSizeInches.Width;
            double pixelsPerInchHeight = screenSizePixels.Height / screenSizeInches.Height;

            RelativeLayout.LayoutParams rlp = new RelativeLayout.LayoutParams((int)(pixelsPerInchWidth / 2.5), (int)(pixelsPerInchHeight / 2.5));
            rlp.AddRule(LayoutRules.AlignParentBottom);
            rlp.AddRule(LayoutRules.CenterHorizontal);
            m_imgButton.LayoutParameters = rlp;

            m_imgButton.SetBackgroundResource(Resource.Drawable.ic_camera);

            this.m_rLayout.AddView(m_imgButton);

            m_imgButton.Click += imgButton_Click;
            Toast.MakeText(this, "Please photo the item", ToastLength.Short).Show();
        }

        private void imgButton_Click(object sender, EventArgs e)
        {
            AddPhoto();
        }

        public void AddPhoto()
        {
            // When camera permission is not granted, nothing more happens here; a granted request
            // returns its photo under CallerActivity.Attachments.
            if (PermissionManager.CheckPermission(this, Android.Manifest.Permission.Camera, BarcodeListView.CAMERA_PERM_REQUEST) == true)
            {
                Intent intent = new Intent();
                intent.SetClass(this, typeof(CameraAppActivity));
                Android.OS.Bundle bundle = new Android.OS.Bundle();
                bundle.PutInt("!jobid", -1);
                bundle.PutBoolean("barcodemode", false);
                intent.PutExtras(bundle);
                StartActivityForResult(intent, (int)CallerActivity.Attachments);
            }
        }

        /// <summary>
        /// Resets the barcode part of the activity so that we can get the next barcode
        /// </summary>
        private void ReEnableBarcodeReader()
        {
            // Stamps the time the reader was re-enabled and clears the scan flags so the next scan
            // is accepted.
            m_dtLastBarcodeRead = TConverting.GetCurrentDT();
            m_barcodeProcessorRunning = false;
            m_barcodeFound = false;

            Toast.MakeText(this, "Please scan a barcode", ToastLength.Short).Show();
        }

        /// <summary>
        /// Do what we need to do when we receive the barcode from the camera.
        /// </summary>
        /// <param name="barcode">The barcode string</param>
        private BarcodeItem AddReadingToItem(string barcode)
        {
            // The new item has a count of 1 and the next id from the control; callers insert it
            // into the list when its steps are done.
            return new BarcodeItem() { Barcode = barcode, Count = 1, ID = m_data.GetNextID() };
        }

        /// <summary>
        /// Check to see if the specified barcode exists in the list already, if so and we're not allowing items to be added multiple times, return false
        /// </summary>
        /// <param name="barcode">The barcode to check</param>
        /// <returns>Whether or not to process the barcode</returns>
        private bool CheckForMultiples(string barcode)
        {
            // For example, with AllowMultiples off and "123" already listed, scanning "123" shows
            // a toast and returns false.
            if (m_settings.AllowMultiples == false && m_data.Items.SingleOrDefault(i => i.Barcode == barcode) != null)
            {
                Toast.MakeText(this, "This barcode has already been added", ToastLength.Short).Show();
                return false;
            }
            return true;
        }

        private void ProcessAddFromTemplateResult(Intent data)
        {
            try
            {
                Log.WriteLog("OnPictureTaken", ELogType.Verbose);
                string newFilePath = data.GetStringExtra("filepath");
                // Keeps the text after the last '/', so "a/b/c.jpg" becomes "c.jpg"; with no '/'
                // the whole path is kept.
                string newFileName = newFilePath.Substring(newFilePath.LastIndexOf("/") + 1);

                m_tempBarcodeItem.Attachment = newFileName;
                Log.WriteLog("Image saved to attachments", ELogType.Verbose);

                // With notes on, the item stays pending for the note dialog. The attachment record
                // below is still created right away.
                if (m_settings.AddNote == true)
                {
                    AddNote(m_tempBarcodeItem);
                }
                else
                {
                    m_data.Items.Insert(0, m_tempBarcodeItem);
                    m_tempBarcodeItem = null;
                    SaveData();
                    PopulateData(true);
                }
                Log.WriteLog("Data repopulated", ELogType.Verbose);

                if (m_jobAttachments != null)
                {
                    // The record carries the control name and the current time; it is marked to be
                    // sent and hidden from the base list view.
                    Attachment addedAttachment = new Attachment(newFileName)
                    {
                        ControlName = m_controlName,
                        DT = TConverting.GetCurrentDT(),
                        SendToServer = true,
                        DisplayInBaseListView = false
                    };
                    m_jobAttachments.Add(addedAttachment);
                    AttachmentsDBManager.SaveAttachment(addedAttachment, m_jobId);
                }
            }
            finally
            {
                // The camera button is removed whether or not handling the photo succeeded.
                m_rLayout.RemoveView(m_imgButton);
                m_imgButton = null;
            }
        }

        protected override void OnDestroy()
        {
            try
            {
                // The adapter's resources are released before the base OnDestroy; an exception
                // here raises an alert and is not rethrown.
                if (ListView.Adapter != null && (ListView.Adapter is AttachmentsListViewAdapter) == true)
                {
                    ((AttachmentsListViewAdapter)ListView.Adapter).ClearResources();
                }
                base.OnDestroy();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6556, "A problem occurred in BarcodeListView.OnDestroy", ex, EnumAlertLevel.Error);
            }
        }
    }
}
