/*
 * Activity that searches the local document-portal records and lets the user act on a result.
 * Tapping the search image with at least three letters entered lists the matching directories
 * followed by the matching files. Picking a directory returns its ID to the calling activity, and
 * picking a downloaded file opens it. Picking any other file asks for confirmation, then downloads
 * it on a worker thread through DownloadPortalFile. While the download runs, m_fileToDownload
 * holds the file and the orientation is pinned, and the FileDownloaded or DownloadFailed callback
 * releases both.
 */
using System;
using System.Linq;
using Aldator.Common;
using Aldator.Connect.Common.DocumentPortal;
using Android.Widget;
using Android.Views;
using Android.App;
using Android.Content.PM;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Aldator.ConnectMobile4.Support;
using System.IO;
using System.Threading;
using Aldator.ConnectMobile4.Templates.ListViews;
using Android.Preferences;
using Aldator.Connect.Common;

namespace Aldator.ConnectMobile4.DocumentPortal
{
    [Activity(Label = "Document Search")]
    public class PortalSearch : BaseListActivity, IPortalFileDownloader
    {
        EditText m_filterEditText;
        ImageView m_searchImageView;
        ListView m_listView;
        PortalListViewAdapter m_customAdapter;
        /// <summary>
        /// File awaiting confirmation or download. DownloadFile sets it, and a decline, a success
        /// or a failure clears it.
        /// </summary>
        PortalFile m_fileToDownload = null;
        /// <summary>
        /// Orientation in force before a download began, which both download callbacks restore.
        /// </summary>
        ScreenOrientation m_originalOrientation;
        string m_searchText = null;

        public PortalListViewAdapter CustomAdapter
        {
            get { return m_customAdapter; }
            // Setting the adapter attaches it to the list view at once, so m_listView must already
            // be assigned in OnCreate before DoSearch runs.
            set
            {
                m_listView.Adapter = value;
                m_customAdapter = value;
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ListViewSearch);

            FindControls();

            m_listView = ListView;
            m_listView.Clickable = true;
            m_listView.ItemClick += portalItemClicked;

            // ArrangeImageView sizes views from the edit text's Height, which is zero until layout
            // has run, so it is invoked after a 100 ms pause rather than here.
            Pause pause = new Pause(100, new Pause.CallBack(ArrangeImageView), (Activity)this);
            pause.PauseOnAnotherThread();
        }

        private void portalItemClicked(object sender, AdapterView.ItemClickEventArgs e)
        {
            int item = e.Position;
            // Ignores positions outside the current adapter's items.
            if (item >= 0 && item < CustomAdapter.Items.Count)
            {
                PortalListViewItem selectedItem = CustomAdapter.Items[item];
                switch (selectedItem.ItemType)
                {
                    case PortalItemType.Directory:
                        if (selectedItem.DBObject != null && selectedItem.DBObject is PortalDirectory)
                        {
                            PortalDirectory pd = (PortalDirectory)selectedItem.DBObject;

                            // Choosing a directory ends this activity and hands the directory's ID
                            // back to the caller under the "dirid" extra with Result.Ok.
                            Bundle bundle = new Bundle();
                            bundle.PutInt("dirid", pd.ID);

                            Intent data = new Intent();
                            data.PutExtras(bundle);

                            SetResult(Result.Ok, data);
                            this.Finish();
                        }
                        break;
                    case PortalItemType.DownloadedFile:
                        if (selectedItem.DBObject != null && selectedItem.DBObject is PortalFile)
                        {
                            Shared.OpenFile((PortalFile)selectedItem.DBObject, this);
                        }
                        break;
                    case PortalItemType.File:
                        if (selectedItem.DBObject != null && selectedItem.DBObject is PortalFile)
                        {
                            PortalFile pf = (PortalFile)selectedItem.DBObject;
                            DownloadFile(pf);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Only records the file and asks the user; the download starts in UserChoseToDownloadFile
        /// if they confirm.
        /// </summary>
        private void DownloadFile(PortalFile file)
        {
            m_fileToDownload = file;
            AndroidDialogBox.ShowDialogBox(this, "Download File?", "Dowmload " + file.FileName + "?", "Yes", "No",
                UserChoseToDownloadFile, UserChoseNotToDownloadFile);
        }

        void UserChoseNotToDownloadFile(object sender, DialogClickEventArgs e)
        {
            m_fileToDownload = null;
        }

        private void UserChoseToDownloadFile(object sender, DialogClickEventArgs e)
        {
            if (m_fileToDownload != null)
            {
                DownloadPortalFile dpf = new DownloadPortalFile(this, this, m_fileToDownload);
                // Saves the current orientation and pins it while the thread runs; both callbacks
                // restore m_originalOrientation.
                this.m_originalOrientation = this.RequestedOrientation;
                this.RequestedOrientation = ViewSupport.GetOrientation(this);

                // The worker calls back into this activity through IPortalFileDownloader, since
                // the activity passes itself as the caller.
                Thread thread = new Thread(new ThreadStart(dpf.DownloadFileThreaded));
                thread.Start();
            }
        }

        public void FileDownloaded()
        {
            // Re-runs the search so the file now lists as downloaded before it opens;
            // m_fileToDownload is cleared only after OpenFile has used it.
            m_searchText = m_filterEditText.Text;
            DoSearch();

            Shared.OpenFile(m_fileToDownload, this);
            m_fileToDownload = null;

            this.RequestedOrientation = m_originalOrientation;
        }

        public void DownloadFailed()
        {
            Toast.MakeText(this, "The file could not be downloaded. Please try later.", ToastLength.Long).Show();
            m_fileToDownload = null;
            this.RequestedOrientation = m_originalOrientation;
        }

        private void FindControls()
        {
            m_filterEditText = FindViewById<EditText>(Resource.Id.searchEditText);
            m_searchImageView = FindViewById<ImageView>(Resource.Id.searchImageView);
            m_searchImageView.Click += searchDocumentPortal;

            ViewSupport.AddBorderToView(m_filterEditText, this);
        }

        private void DoSearch()
        {
            try
            {
                // Fewer than three characters only shows a message and leaves the current list
                // unchanged; for example "ab" is refused and "abc" searches.
                if (m_searchText.Length < 3)
                    Toast.MakeText(this, "You must enter at least three letters", ToastLength.Short).Show();
                else
                {
                    List<PortalDirectory> directories = (from d in PortalDirectory.Search(m_searchText) orderby d.DisplayName select d).ToList();
                    // Downloaded files sort first, because a descending sort puts true ahead of
                    // false, and then by name; for example a downloaded "z.pdf" lists above an
                    // undownloaded "a.pdf".
                    List<PortalFile> files = (from d in PortalFile.Search(m_searchText) orderby d.Downloaded descending, d.FileName select d).ToList();
                    List<PortalListViewItem> items = new List<PortalListViewItem>();
                    foreach (PortalDirectory d in directories)
                    {
                        items.Add(new PortalListViewItem {ItemType=PortalItemType.Directory, Name=d.DisplayName, DBObject=d });
                    }
                    foreach (PortalFile f in files)
                    {
                        // The item type chosen here decides the click action in portalItemClicked.
                        items.Add(new PortalListViewItem { ItemType = f.Downloaded ? PortalItemType.DownloadedFile : PortalItemType.File, Name = f.FileName, DBObject = f });
                    }

                    PortalListViewAdapter adapter = new PortalListViewAdapter(this, items);
                    CustomAdapter = adapter;
                }
            }
            catch (Exception ex)
            {
                // A failed search is reported, and the list already shown stays in place.
                AlertHandler.SendAlert(6712,"A problem occurred in DoSearch", ex);
            }
        }

        private void searchDocumentPortal(object sender, EventArgs e)
        {
            m_searchText = m_filterEditText.Text;
            DoSearch();
        }

        private void ArrangeImageView()
        {
            int height = m_filterEditText.Height;
            m_searchImageView.LayoutParameters = new LinearLayout.LayoutParams(height, height);     //Ensures a square
            m_searchImageView.SetImageResource(Resource.Drawable.searchlist);

            SizePixels sizeInPixels = ViewSupport.GetScreenSizePixels(this);
            // The edit text takes 85% of the width left after the square image. For example, a
            // 1080-pixel-wide screen and a 100-pixel height give (1080 − 100) × 0.85 = 833 pixels.
            LinearLayout.LayoutParams layout = new LinearLayout.LayoutParams((int)(((sizeInPixels.Width - height) * 0.85)), height);
            layout.SetMargins(0, 0, 10, 0);
            m_filterEditText.LayoutParameters = layout;
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            //We use preferences because this needs to save if the app exits
            string searchText = m_searchText != null ? m_searchText : "";
            // A null search text is stored as an empty string, which OnRestoreInstanceState treats
            // as nothing to restore.
            ISharedPreferencesEditor editor = PreferenceManager.GetDefaultSharedPreferences(this).Edit();
            editor.PutString("SearchText", searchText);
            editor.Commit();
        }

        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);

            //We use preferences because this needs to save if the app exits
            string searchText = PreferenceManager.GetDefaultSharedPreferences(this).GetString("SearchText", "");
            // An empty stored value means there was no earlier search, so the list stays empty.
            if (searchText != "")
            {
                m_searchText = searchText;
                DoSearch();
            }
        }




    }
}
