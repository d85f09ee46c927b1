/*
 * Shows one list-type control from a job's template form as an Android list, and lets the user
 * add, edit, delete or swap its rows or reveal hidden "historic" rows. OnCreate reads the intent,
 * finds the named TemplateListView in the job's data container and builds one ListViewItem per row
 * with PopulateData, which every later change calls again to rebuild m_items and the adapter. The
 * options menu and context menu pass the user's choice to CommonListViewRoutines, using
 * m_selectedIndex, which the context menu sets. Child template screens report back through
 * OnActivityResult, and m_isAddMode tells that step whether the result came from an add or an
 * edit. Two small adapters, one over ListViewItem rows and one over plain strings, supply the
 * views.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Preferences;
using Android.OS;
using Android.Views;
using Android.Widget;

using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.ConnectMobile4.Templates.ResultsProcessors;
using Aldator.ConnectMobile4.Templates.TemplateForms;

namespace Aldator.ConnectMobile4.Templates.ListViews
{
    [Activity(Label = "ConnectListView")]
    public class ConnectListView : BaseListActivity, IPopUpUser
    {
        #region data members

        /// <summary>
        /// Id read from the intent extra "jobid", defaulting to 0; every data-container lookup in
        /// this class uses it.
        /// </summary>
        private int m_jobId;
        /// <summary>
        /// Rows currently shown, in display order; m_selectedIndex indexes this list, not the
        /// underlying data list.
        /// </summary>
        private List<ListViewItem> m_items;
        /// <summary>
        /// Set only when the named control in the form is a TemplateListView; supplies the field
        /// settings, launch template and data collection.
        /// </summary>
        private TemplateListView m_listViewTemplate;
        private bool m_enableAddItems;
        private bool m_enableEditItems;
        private bool m_enableSwapItems;
        private bool m_enableDeleteItems;
        private string m_parentTemplateName;
        /// <summary>
        /// Null unless OnCreateOptionsMenu found an invisible-status item; DisplayHistoricData
        /// treats null as "never show historic rows".
        /// </summary>
        private IMenuItem m_historicItemMenu;
        private bool m_displayHistoricData;
        private bool m_isPopUpDisplayed;
        /// <summary>
        /// True for an add, false for an edit; sent to ProcessChildTemplateResult as WasItemAdded
        /// when the child screen returns.
        /// </summary>
        private bool m_isAddMode = true;
        /// <summary>
        /// When false, neither the options-menu add items nor any context-menu entries are offered.
        /// </summary>
        private bool m_enableControls = true;
        /// <summary>
        /// -1 means no row chosen; set from the long-pressed position in OnCreateContextMenu.
        /// </summary>
        private int m_selectedIndex = -1;

        #endregion

        #region constructors

        public ConnectListView()
        {
            // Set so that OnCreate checks the app storage JobDataReset flag and closes the screen
            // when cached job data has gone.
            IsJobDataLoaded = true;
        }

        #endregion

        #region methods

        /// <summary>
        /// Creation of activity
        /// </summary>
        /// <param name="bundle">bundle</param>
        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                SetContentView(Resource.Layout.listview);

                // The order of steps matters: the reset check runs first, then the intent fields
                // are read, then the data is checked, and only then are rows built and the context
                // menu registered. Any failure calls Finish.
                if (IsJobDataLoaded && AppStorage.GetAppStorageInstance().JobDataReset)
                {
                    Log.WriteLog("Exiting activity [" + ComponentName.ClassName + "] as cache has been reset and job data is not present", ELogType.SYSTEM);
                    Finish();
                    return;
                }

                if (!LoadDataFromIntent())
                {
                    Finish();
                    return;
                }

                if (!LoadData())
                {
                    Finish();
                    return;
                }

                PopulateData();

                RegisterForContextMenu(ListView);
            }
            catch (Exception ex)
            {
                // Any exception in these steps, including a bad "enablecontrols" extra, ends in an
                // alert, a toast and the closing of the activity.
                Aldator.Connect.Common.AlertHandler.SendAlert(6024, "A problem occurred creating the Connect List View.", ex);
                Toast.MakeText(this, "A problem occurred creating this screen. Please contact support.", ToastLength.Long).Show();
                Finish();
            }
        }

        /// <summary>
        /// Checks that the job's container still exists and still holds a control with the list's
        /// collection name; returning false makes OnCreate close the screen.
        /// </summary>
        private bool LoadData()
        {
            // get the current job's data container.
            var dataContainer = Aldator.ConnectMobile4.Templates.TemplateForms.JobTemplateForm.DataList.GetDataForGivenJob(m_jobId, true);

            if (dataContainer == null)
                return false;

            var listViewTemplateFromDataContainer = dataContainer.TemplateForm.FindTemplateControlOfGivenName(m_listViewTemplate.DataListCollection.Name);

            if (listViewTemplateFromDataContainer == null)
                return false;

            return true;
        }

        private bool LoadDataFromIntent()
        {
            m_jobId = Intent.GetIntExtra("jobid", 0);
            m_parentTemplateName = Intent.GetStringExtra("parenttemplate");
            // This extra is passed as a string and parsed, so a missing or non-boolean value
            // throws and is handled by OnCreate's catch.
            m_enableControls = bool.Parse(Intent.GetStringExtra("enablecontrols"));

            string listViewName = Intent.GetStringExtra("listViewName");
            Title = Intent.GetStringExtra("listViewTitle");
            // Each button flag defaults to false when its extra is absent, hiding that action.
            m_enableAddItems = Intent.GetBooleanExtra("addbutton", false);
            m_enableDeleteItems = Intent.GetBooleanExtra("deletebutton", false);
            m_enableEditItems = Intent.GetBooleanExtra("editbutton", false);
            m_enableSwapItems = Intent.GetBooleanExtra("swapbutton", false);

            // get the current job's data container.
            var dataContainer = Aldator.ConnectMobile4.Templates.TemplateForms.JobTemplateForm.DataList.GetDataForGivenJob(m_jobId);

            if (dataContainer == null)
            {
                Log.WriteLog("DataContainer was null - not loading the list view");
                return false;
            }

            // get the list view, from the form, that we are going to be working with
            var listViewTemplateFromDataContainer = dataContainer.TemplateForm.FindTemplateControlOfGivenName(listViewName);

            // A control found under this name but of another type leaves m_listViewTemplate unset;
            // the method still returns true.
            if (listViewTemplateFromDataContainer != null && listViewTemplateFromDataContainer is TemplateListView)
            {
                this.m_listViewTemplate = (TemplateListView)listViewTemplateFromDataContainer;
            }

            return true;
        }

        /// <summary>
        /// The options menu in which menu items for this activity can be found
        /// </summary>
        /// <param name="menu">menu containing the menu items</param>
        /// <returns>true/false - for Xamarin platform</returns>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                // The management menu is inflated only for its remaining entries; the discard and
                // save job items are removed, and a "New" item with id 0 is added, which
                // OnMenuItemSelected matches by title.
                if (m_enableControls && m_enableAddItems)
                {
                    new MenuInflater(this).Inflate(Resource.Menu.connectlistviewmanagement, menu);
                    menu.RemoveItem(Resource.Id.discardjobmenuitem);
                    menu.RemoveItem(Resource.Id.savejobmenuitem);
                    menu.Add(0, 0, 0, "New").SetShowAsAction(ShowAsAction.IfRoom);
                }

                // Check if there are any historic items
                if (m_listViewTemplate != null)
                {
                    // Items with status DisplayTextInvisible count as historic; the toggle item is
                    // created only if at least one exists when the menu is built.
                    bool checkForHistoricData = m_listViewTemplate.DataListCollection.IsThereAnItemOfGivenStatus(DisplayOptionType.DisplayTextInvisible);

                    if (checkForHistoricData)
                        m_historicItemMenu = menu.Add("Show Historic Items");
                }
            }
            catch (Exception ex)
            {
                Aldator.Connect.Common.AlertHandler.SendAlert(6044,
                    "A problem occurred in OnCreateOptionsMenu in ConnectListView", ex);
            }
            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Opens the context menu for the given view, which leads to OnCreateContextMenu for that
        /// row.
        /// </summary>
        public void LongClickDetected(View view)
        {
            OpenContextMenu(view);
        }

        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            if (m_enableControls)
            {
                // A list with flow-link items offers neither Delete nor Swap, and Edit then
                // disables partial save.
                bool hasFlowLinks = m_listViewTemplate.ProcessingFlowLinkData != null && m_listViewTemplate.ProcessingFlowLinkData.Items.Count > 0;
                AdapterView.AdapterContextMenuInfo info = (AdapterView.AdapterContextMenuInfo)menuInfo;

                m_selectedIndex = info.Position;

                // Records the pressed row before building the menu, because Edit, Delete and Swap
                // act on m_selectedIndex later, after the menu closes.
                if (m_selectedIndex >= 0 && m_selectedIndex < m_items.Count)
                {
                    TemplateControlDataListItem item = m_items[m_selectedIndex].DataItem;

                    // Historic rows get no context actions at all. Delete further needs the row to
                    // be AddedOnPDA; Swap needs DisplayTextYellow status and the swap flag.
                    if (item.AndroidStatus != DisplayOptionType.DisplayTextInvisible)
                    {
                        if (m_enableEditItems)
                        {
                            var onEdit = new Java.Lang.String("Edit");
                            // Ids 1, 2 and 3 are what OnMenuItemSelected uses to route Edit,
                            // Delete and Swap.
                            menu.Add(0, 1, 0, onEdit);
                        }

                        if (m_enableDeleteItems && item.AddedOnPDA && !hasFlowLinks)
                        {
                            var onDelete = new Java.Lang.String("Delete");
                            menu.Add(0, 2, 0, onDelete);
                        }

                        if (item.AndroidStatus == DisplayOptionType.DisplayTextYellow && m_enableSwapItems && !hasFlowLinks)
                        {
                            var onSwap = new Java.Lang.String("Swap");
                            menu.Add(0, 3, 0, onSwap);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the selection of an item within the menu navigation
        /// </summary>
        /// <param name="item">the selected menu item</param>
        /// <returns>false while a pop-up is displayed, otherwise the base result</returns>
        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            // While a pop-up is open every menu selection is ignored and reported as not handled.
            if (IsPopUpDisplayed)
                return false;

            // "New" and the historic toggle are matched by title text, the context actions by item
            // id; the toggle's title is changed each time it is used, so the same item reaches the
            // other branch on its next use.
            if (item.TitleFormatted.ToString() == "New")
            {
                Add();
            }
            else if (item.ItemId == 1)
            {
                Edit();
            }
            else if (item.ItemId == 2)
            {
                Delete();
            }
            else if (item.ItemId == 3)
            {
                Swap();
            }
            else if (item.TitleFormatted.ToString() == "Show Historic Items")
            {
                DisplayHistoricalItems();
            }
            else if (item.TitleFormatted.ToString() == "Hide Historic Items")
            {
                HideHistoricalItems();
            }

            return base.OnMenuItemSelected(featureId, item);
        }

        private void HideHistoricalItems()
        {
            m_displayHistoricData = false;
            // Retitling the one menu item keeps the toggle in step with m_displayHistoricData.
            m_historicItemMenu.SetTitle("Show Historic Items");

            // re-populate the data
            PopulateData();
        }

        private void DisplayHistoricalItems()
        {
            m_displayHistoricData = true;
            m_historicItemMenu.SetTitle("Hide Historic Items");

            // re-populate the data
            PopulateData();
        }

        /// <summary>
        /// Rebuilds m_items and a fresh adapter from the current data; it returns without changes
        /// if the container or the named control can no longer be found.
        /// </summary>
        private void PopulateData()
        {
            // prepare the list of items for display
            var dataContainer = Aldator.ConnectMobile4.Templates.TemplateForms.JobTemplateForm.DataList.GetDataForGivenJob(m_jobId, true);

            if (dataContainer == null)
                return;

            // Rows come from the control found in the container, while the field and status
            // settings for each row come from m_listViewTemplate.
            var listViewTemplateFromDataContainer = dataContainer.TemplateForm.FindTemplateControlOfGivenName(m_listViewTemplate.DataListCollection.Name);

            if (listViewTemplateFromDataContainer == null)
                return;

            var dataList = ((TemplateListView)listViewTemplateFromDataContainer).DataListCollection;

            m_items = new List<ListViewItem>();

            TemplateControlDataList itemsToDisplay;

            if (DisplayHistoricData())
            {
                // Puts every non-historic row first, in original order, then the historic rows.
                // For rows [A visible, B invisible, C visible] the display order is A, C, B.
                var mergedList = new List<TemplateControlDataListItem>();

                mergedList.AddRange(dataList.Where(d => d.AndroidStatus != DisplayOptionType.DisplayTextInvisible).ToList());

                mergedList.AddRange(dataList.Where(d => d.AndroidStatus == DisplayOptionType.DisplayTextInvisible).ToList());   // adding the missing items back in

                itemsToDisplay = new TemplateControlDataList(listViewTemplateFromDataContainer);

                foreach (TemplateControlDataListItem item in mergedList)
                    itemsToDisplay.Add(item);
            }
            else
            {
                itemsToDisplay = dataList;
            }

            foreach (TemplateControlDataListItem dataItem in itemsToDisplay)
            {
                // With historic display off, invisible-status rows are skipped; with it on, every
                // row in the merged list is added.
                if (DisplayHistoricData() || dataItem.AndroidStatus != DisplayOptionType.DisplayTextInvisible)
                    m_items.Add(new ListViewItem(
                        this,
                        m_listViewTemplate.AndroidDisplayFields,
                        m_listViewTemplate.AndroidExtraFields,
                        m_listViewTemplate.DisplayFields,
                        m_listViewTemplate.CPopupFields,
                        dataItem,
                        m_listViewTemplate.StatusDisplayOptions,
                        this));
            }

            // populate the list-view with the completed list
            this.ListAdapter = new ConnectListViewAdapter(this, m_items);
        }

        /// <summary>
        /// Determine whether or not the "historic" data should be displayed
        /// </summary>
        /// <returns>true/false</returns>
        private bool DisplayHistoricData()
        {
            // The flag alone is not enough: without the toggle menu item historic rows are never
            // shown.
            if (m_historicItemMenu == null)
                return false;
            else
                return m_displayHistoricData;
        }

        private void Delete()
        {
            // prompt the user to confirm the deleting of the item from the list view
            AndroidDialogBox.ShowDialogBox(this, "Delete?", "Are you sure you want to delete this item?", "Yes", "No",
                new EventHandler<DialogClickEventArgs>(UserChoseToDelete));
        }

        /// <summary>
        /// Runs when the confirmation dialog reports a click; the deletion happens in
        /// DeleteConfirmed.
        /// </summary>
        private void UserChoseToDelete(Object sender, DialogClickEventArgs e)
        {
            DeleteConfirmed();
        }

        private void DeleteConfirmed()
        {
            try
            {
                // The bounds check guards against a stale index, for example if the list was
                // rebuilt with fewer rows after the menu was opened.
                if (m_selectedIndex >= 0 && m_selectedIndex < m_items.Count)
                {
                    TemplateControlDataList dataList = m_listViewTemplate.DataListCollection;
                    // The item is taken from m_items, so it matches the row shown to the user.
                    TemplateControlDataListItem itemToProcess = m_items[m_selectedIndex].DataItem;

                    CommonListViewRoutines.Delete(dataList, itemToProcess, m_jobId, m_listViewTemplate.LaunchTemplate);

                    // Rebuilds the list so the deleted row disappears and indices match the new
                    // m_items.
                    PopulateData();
                }
            }
            catch (Exception ex)
            {
                Aldator.Connect.Common.AlertHandler.SendAlert(6041, 
                    "A problem occurred deleting a list view item", ex);
            }
        }

        private void Swap()
        {
            // prompt the user to confirm the swapping of the item
            AndroidDialogBox.ShowDialogBox(this, "Swap", "Do you wish to swap this item for a new one?", "Yes", "No",
                new EventHandler<DialogClickEventArgs>(UserChoseToSwap));
        }

        private void UserChoseToSwap(Object sender, DialogClickEventArgs e)
        {
            DoSwap();
        }

        private void DoSwap()
        {
            // The swap is applied to the collection through CommonListViewRoutines, and the list
            // is then redrawn.
            if (m_selectedIndex >= 0 && m_selectedIndex < m_items.Count)
            {
                CommonListViewRoutines.Swap(
                    m_items[m_selectedIndex].DataItem,
                    m_listViewTemplate.DataListCollection,
                    this.m_jobId,
                    false);

                // redraw the display to show changes
                PopulateData();
            }
        }

        private void Edit()
        {
            if (m_selectedIndex >= 0 && m_selectedIndex < m_items.Count)
            {
                // Marks the coming child result as an edit so OnActivityResult updates rather than
                // adds.
                m_isAddMode = false;
                string launchTemplateName = m_listViewTemplate.LaunchTemplate;
                var displayFields = m_listViewTemplate.DisplayFields;
                // Partial save is allowed only when the list has no flow-link items and the
                // template's AllowPartialSave is set.
                bool allowSave =
                    !(m_listViewTemplate.ProcessingFlowLinkData != null && m_listViewTemplate.ProcessingFlowLinkData.Items.Count > 0) ? m_listViewTemplate.AllowPartialSave : false;
                CommonListViewRoutines.Edit(
                    this,
                        launchTemplateName,
                    displayFields,
                    m_items[m_selectedIndex].DataItem,
                    m_jobId,
                    Title,
                    null,
                    allowSave);
            }
        }

        /// <summary>
        /// Saving state upon screen rotation
        /// </summary>
        /// <param name="outState">parameters</param>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // The add/edit mode is kept in the app's default shared preferences rather than in
            // outState, so it survives the activity being recreated.
            ISharedPreferencesEditor editor = PreferenceManager.GetDefaultSharedPreferences(this).Edit();
            editor.PutBoolean("IsAddModeKey", m_isAddMode);
            editor.Commit();
        }

        /// <summary>
        /// Restoring state upon screen rotation
        /// </summary>
        /// <param name="savedInstanceState">state information</param>
        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);
            ISharedPreferences preferences = PreferenceManager.GetDefaultSharedPreferences(this);
            // Falls back to add mode when nothing has been stored.
            m_isAddMode = preferences.GetBoolean("IsAddModeKey", true);
        }

        private void Add()
        {
            // Add always passes the template's AllowPartialSave as is, unlike Edit, which also
            // checks flow links.
            m_isAddMode = true;
            string launchTemplateName = m_listViewTemplate.LaunchTemplate;
            var displayFields = m_listViewTemplate.DisplayFields;

            CommonListViewRoutines.Add(this, launchTemplateName, displayFields, m_jobId, Title, null, m_listViewTemplate.AllowPartialSave);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            try
            {
                // Only a Result.Ok from the child screen is processed; cancelled results leave the
                // list unchanged.
                if (resultCode == Result.Ok)
                {
                    // Go applies the child's data to the loaded job for this list and returns
                    // whether the display needs rebuilding.
                    bool refresh = new ProcessChildTemplateResult
                    {
                        Job = JobTemplateForm.DataList.GetDataForGivenJob(m_jobId).LoadedJob,
                        ListViewTemplate = m_listViewTemplate,
                        WasItemAdded = m_isAddMode
                    }.Go(data);

                    if (refresh) PopulateData();
                }
            }
            catch (Exception ex)
            {
                Aldator.Connect.Common.AlertHandler.SendAlert(5882, 
                    "A problem occurred processing an activity result in a ConnectListView", ex);
            }
        }

        /// <summary>
        /// Pop-up state, read by OnMenuItemSelected and OnBackPressed to block menu and back
        /// handling while a pop-up is shown.
        /// </summary>
        public bool IsPopUpDisplayed { get => m_isPopUpDisplayed; set => m_isPopUpDisplayed = value; }

        public override void OnBackPressed()
        {
            // Back is swallowed while a pop-up is open, so the screen stays up.
            if (IsPopUpDisplayed == false)
                base.OnBackPressed();
        }

        #endregion
    }

    /// <summary>
    /// Adapter over prebuilt rows; each ListViewItem is itself the row's view.
    /// </summary>
    internal class ConnectListViewAdapter : BaseAdapter<ListViewItem>
    {
        Activity context;
        public List<ListViewItem> Items;

        public ConnectListViewAdapter(Activity context, List<ListViewItem> items)
        {
            this.context = context;
            this.Items = items;
        }

        public override int Count
        {
            get { return Items.Count; }
        }

        public override ListViewItem this[int position]
        {
            get { return Items[position]; }
        }

        /// <summary>
        /// Returns the stored row view for the position and does not use convertView, so each row
        /// keeps its own view instance.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ListViewItem item = Items[position];

            return item;
        }

        public override long GetItemId(int position)
        {
            // Position doubles as the id, so ids change whenever PopulateData reorders or rebuilds
            // the rows.
            return position;
        }
    }

    /// <summary>
    /// Adapter that shows each string as a large, centred, black-on-white text line.
    /// </summary>
    public class CustomStringListViewAdapter : BaseAdapter<string>
    {
        Activity context;
        public List<string> Items;


        public CustomStringListViewAdapter(Activity context, List<string> items)
        {
            this.context = context;
            this.Items = items;
        }

        public override int Count
        {
            get { return Items.Count; }
        }

        public override string this[int position]
        {
            get { return Items[position]; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            string item = Items[position];
            View view = convertView;


            // A new TextView is built when convertView is null or not a LinearLayout; otherwise
            // the passed view is returned as it is.
            if (convertView == null || !(convertView is LinearLayout))
            {
                var textView = new TextView(this.context)
                {
                    Text = this[position]
                };

                textView.SetBackgroundColor(Android.Graphics.Color.White);
                textView.SetTextColor(Android.Graphics.Color.Black);
                // Text size is 30 in scaled pixels, so it follows the user's font-size setting.
                textView.SetTextSize(Android.Util.ComplexUnitType.Sp, 30);
                textView.Gravity = GravityFlags.CenterHorizontal | GravityFlags.CenterVertical;

                view = textView;
            }

            return view;
        }

        public override long GetItemId(int position)
        {
            return position;
        }
    }
}
