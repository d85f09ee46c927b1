/*
 * An Android activity that shows a two-level (parent and child) expandable list built from a job
 * template form's data list, and lets the user add, edit, delete, swap and search entries.
 * OnCreate reads the intent extras, including the TemplateAdvancedListView found by name. It then
 * checks that the job's data container and the list control exist, builds the item list and
 * adapter through PopulateData, and schedules the search bar layout. Long-pressing a row records
 * its group and child positions, and every later action (edit, delete, swap, add child) resolves
 * its target item from those stored positions. Add and edit hand off to CommonListViewRoutines
 * after setting the add and child mode flags, which OnActivityResult reads to process the returned
 * data and rebuild the list. Search matches text in parents and then children, and expands each
 * matching group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Android.OS;
using Android.Content;
using Android.Content.PM;
using Android.Widget;
using Aldator.ConnectMobile4.Camera;
using Android.Views;
using Android.Views.InputMethods;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.Common;
using Aldator.ConnectMobile4.Support;
using Aldator.Common.Permissions;
using Aldator.Common.DataStorage;
using Aldator.Common;
using Aldator.ConnectMobile4.Templates.ResultsProcessors;
using Aldator.ConnectMobile4.Templates.TemplateForms;
using Aldator.Connect.JobLibrary;

namespace Aldator.ConnectMobile4.Templates.ListViews
{
    /// <summary>
    /// Expandable list screen for a TemplateAdvancedListView; it also implements IPopUpUser so that
    /// menus and the back key are ignored while a pop-up is shown.
    /// </summary>
    [Activity(Label = "AdvancedListView")]
    public class ConnectAdvancedListView : BaseExpandableListActivity, IPopUpUser
    {
        /// <summary>
        /// Job id from the "jobid" extra (0 if absent); it selects the data container in
        /// GetDataContainer and is passed to every add, edit, delete and swap routine.
        /// </summary>
        private int m_jobId;
        private TemplateAdvancedListView m_advancedListViewTemplate;
        /// <summary>
        /// Starts true but is always overwritten in LoadDataFromIntent by parsing the
        /// "enablecontrols" string extra; when false, neither the context menu nor the options menu
        /// items are created.
        /// </summary>
        private bool m_enableControls = true;
        private bool m_enableAddItems;
        private bool m_enableEditItems;
        private bool m_enableSwapItems;
        private bool m_enableDeleteItems;
        private bool m_searchBarVisible;
        private string m_parentTemplateName;
        /// <summary>
        /// Group and child positions of the last long-pressed row, set in OnCreateContextMenu; a
        /// child position of -1 means a parent row was pressed.
        /// </summary>
        private int m_groupPosition;
        private int m_childPosition;
        /// <summary>
        /// Set by AddChild, EditChild, AddParent and EditParent before the child template is
        /// launched, and read in OnActivityResult to tell the result processor what kind of change
        /// came back.
        /// </summary>
        private bool m_isAddMode;
        private bool m_isChildMode;
        /// <summary>
        /// Rebuilt on every PopulateData call; the same instance is handed to the adapter, so its
        /// indexes are the list's group positions.
        /// </summary>
        private ExpandableListViewItemList m_items;
        private EditText m_searchBox;
        private RelativeLayout m_parentLayout;
        private LinearLayout m_searchLayout;
        /// <summary>
        /// Backing field for IsPopUpDisplayed; while true, context menu creation and menu selection
        /// return early and the back key does nothing.
        /// </summary>
        private bool m_isPopUpDisplayed;

        /// <summary>
        /// Marks job data as required so that OnCreate closes the screen when the cached job data
        /// has been reset.
        /// </summary>
        public ConnectAdvancedListView()
        {
            IsJobDataLoaded = true;
        }

        /// <summary>
        /// Order matters: LoadDataFromIntent must run before LoadData and PopulateData, because
        /// both read m_advancedListViewTemplate and m_jobId. If the named control was not found,
        /// the template stays null and LoadData throws, which the catch turns into an alert, a
        /// toast and Finish.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);
                SetContentView(Resource.Layout.listsmall_expandablelist);

                //If the cache has been reset, finish this activity as job data may not be present.
                if (IsJobDataLoaded && AppStorage.GetAppStorageInstance().JobDataReset)
                {
                    Log.WriteLog("Exiting activity [" + ComponentName.ClassName + "] as cache has been reset and job data is not present", ELogType.LOG_WARNING);
                    Finish();
                    return;
                }

                m_searchBox = FindViewById<EditText>(Resource.Id.expandablelistview_compactview_edittext);
                m_parentLayout = FindViewById<RelativeLayout>(Resource.Id.expandablelistview_compactview_rootlayout);
                m_searchLayout = FindViewById<LinearLayout>(Resource.Id.expandablelistview_compactview_searchLayout);

                LoadDataFromIntent();

                if (!LoadData())
                {
                    Finish();
                    return;
                }

                PopulateData();

                if (m_enableControls)
                {
                    // Without this registration a long press shows no context menu, so no
                    // item-level actions are possible when controls are disabled.
                    RegisterForContextMenu(ExpandableListView);
                }

                Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);

                // LayoutSearchBar sizes views from the search layout's Width and Height, which are
                // zero until Android has laid the screen out, so it runs after a 200 ms pause
                // instead of directly here.
                Pause pause = new Pause(200, new Pause.CallBack(LayoutSearchBar), this);
                pause.PauseOnAnotherThread();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6343, "A problem occurred creating the Advanced List View.", ex, EAlertType.ETYPE_EFFECT_OPERATION);

                Toast.MakeText(this, "A problem occurred creating this screen. Please contact support.", ToastLength.Long).Show();

                Finish();
            }
        }

        /// <summary>
        /// Sizes the search text box and icons as fractions of the search layout, wires the icon
        /// click handlers, then detaches the layout until the user asks for it. Example: width 1000
        /// and height 80 give a margin of 50; with a camera the box is 1000 - 160 - 100 = 740 wide,
        /// and without one it is 1000 - 160 - 50 = 790.
        /// </summary>
        private void LayoutSearchBar()
        {
            try
            {
                //Determine if the handset supports cameras
                bool cameraSupported = PackageManager.HasSystemFeature(PackageManager.FeatureCamera);

                //Get a reference to the magnifying image view
                ImageView magnifyImageView = FindViewById<ImageView>(Resource.Id.expandablelistview_compactview_magnify_imageview);
                //Get a reference to the barcode image view
                ImageView barcodeImageView = FindViewById<ImageView>(Resource.Id.expandablelistview_compactview_barcode_imageview);

                LinearLayout.LayoutParams layoutParams;

                //Determine how wide we want the box to be.
                int layoutWidth = m_searchLayout.Width;
                int height = m_searchLayout.Height;
                int totalMargin = (int)(layoutWidth * 0.05);
                int textBoxWidth;
                if (!cameraSupported)
                {
                    // With no camera the barcode icon is removed, so only one left margin (the
                    // magnify icon's) takes up space.
                    m_searchLayout.RemoveView(barcodeImageView);
                    textBoxWidth = layoutWidth - (height * 2) - totalMargin;
                }
                else
                {
                    textBoxWidth = layoutWidth - (height * 2) - (totalMargin * 2);
                }

                //Size the text box
                layoutParams = new LinearLayout.LayoutParams(textBoxWidth, height);
                m_searchBox.LayoutParameters = layoutParams;

                //Size, position and draw the magnify icon
                layoutParams = new LinearLayout.LayoutParams(height, height);
                layoutParams.LeftMargin = totalMargin;
                magnifyImageView.LayoutParameters = layoutParams;
                magnifyImageView.SetImageResource(Resource.Drawable.magnify);
                magnifyImageView.Click += new EventHandler(searchImageView_Click);

                if (cameraSupported)
                {
                    //Size, position and draw the barcode icon
                    layoutParams = new LinearLayout.LayoutParams(height, height);
                    layoutParams.LeftMargin = totalMargin;
                    barcodeImageView.LayoutParameters = layoutParams;
                    barcodeImageView.SetImageResource(Resource.Drawable.barcode);
                    barcodeImageView.Click += new EventHandler(barcodeImageView_Click);
                }

                //Add a border to the text box to make it stand out
                ViewSupport.AddBorderToView(m_searchBox, this);

                //Remove the layout from the screen until user request it
                m_parentLayout.RemoveView(m_searchLayout);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6400, "A problem occurred laying out the advanced list view search bar.", ex, EAlertType.ETYPE_EFFECT_OPERATION);
            }
        }

        /// <summary>
        /// Searches for the typed text; an empty box does nothing.
        /// </summary>
        void searchImageView_Click(object sender, EventArgs e)
        {
            try
            {
                string dataToLookFor = m_searchBox.Text;

                if (dataToLookFor != "")
                {
                    Search(dataToLookFor);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6401, "A problem occurred in the advanced list view search.", ex, EAlertType.ETYPE_EFFECT_OPERATION);
            }
        }

        private void barcodeImageView_Click(object sender, EventArgs e)
        {
            BarcodeSearch();
        }

        /// <summary>
        /// Opens the context menu for the given view, which goes through OnCreateContextMenu and so
        /// records that row's positions.
        /// </summary>
        public void DisplayContextMenu(View view)
        {
            OpenContextMenu(view);
        }

        /// <summary>
        /// The titles added here must match the strings switched on in OnMenuItemSelected; "Add
        /// Parent" appears only when adding is enabled.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            if (m_enableControls)
            {
                if (m_enableAddItems)
                {
                    menu.Add("Add Parent").SetShowAsActionFlags(ShowAsAction.Always);
                }

                menu.Add("Search").SetShowAsActionFlags(ShowAsAction.Always);
            }

            return base.OnCreateOptionsMenu(menu);
        }

        #region Base activity override methods
        //Base method purposely left empty as specific function isn't needed in derived activities
        public void LongClickDetected(View view)
        {
        }
        #endregion

        /// <summary>
        /// Builds the row menu according to the row's tag_level tag ("p" for parent, "c" for
        /// child), and stores the row's positions for the handler that runs later. A tag of any
        /// other value gives an empty menu.
        /// </summary>
        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            base.OnCreateContextMenu(menu, v, menuInfo);

            if (IsPopUpDisplayed)
            {
                return;
            }

            ExpandableListView.ExpandableListContextMenuInfo info = (ExpandableListView.ExpandableListContextMenuInfo)menuInfo;

            long packedPosition = info.PackedPosition;

            // For a parent row, GetPackedPositionChild returns -1, which Edit, Delete and
            // GetClickedItem use to tell parents from children.
            m_groupPosition = (int)ExpandableListView.GetPackedPositionGroup(packedPosition);
            m_childPosition = (int)ExpandableListView.GetPackedPositionChild(packedPosition);

            string viewType = info.TargetView.GetTag(Resource.Id.tag_level).ToString();

            if (viewType.ToLower() == "p")
            {
                if (m_enableAddItems)
                {
                    menu.Add("Add Child");
                }

                if (m_enableEditItems)
                {
                    menu.Add("Edit");
                }

                if (m_enableDeleteItems)
                {
                    menu.Add("Delete");
                }
            }
            else if (viewType.ToLower() == "c")
            {
                TemplateControlDataListItem clickedItem = GetClickedItem();

                if (m_enableEditItems)
                {
                    menu.Add("Edit");
                }

                if (m_enableDeleteItems)
                {
                    menu.Add("Delete");
                }

                // Swap is offered only for child items whose AndroidStatus is Swappable, and only
                // when swapping is enabled.
                if (clickedItem.AndroidStatus == DisplayOptionType.Swappable && m_enableSwapItems)
                {
                    menu.Add("Swap");
                }
            }
        }

        /// <summary>
        /// Dispatches options and context menu choices by title; the items are added with a title
        /// only, so the condensed title is that same title. It returns false while a pop-up is
        /// shown, and also if an exception is caught.
        /// </summary>
        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            if (IsPopUpDisplayed)
            {
                return false;
            }

            bool processed = false;

            try
            {
                switch (item.TitleCondensedFormatted.ToString())
                {
                    case "Add Parent":
                        AddParent();
                        break;
                    case "Add Child":
                        AddChild();
                        break;
                    case "Edit":
                        Edit();
                        break;
                    case "Delete":
                        Delete();
                        break;
                    case "Swap":
                        Swap();
                        break;
                    case "Search":
                        {
                            //Show the search layout on the screen
                            if (m_parentLayout.FindViewById(m_searchLayout.Id) == null)
                            {
                                m_parentLayout.AddView(m_searchLayout);
                                m_searchBarVisible = true;
                            }
                        }
                        break;
                }

                processed = base.OnMenuItemSelected(featureId, item);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6344, "A problem occurred in OnMenuItemSelected in the advanced list view", ex, EAlertType.ETYPE_EFFECT_OPERATION);
            }

            return processed;
        }

        /// <summary>
        /// Starts the barcode camera activity only when CheckPermission reports the camera
        /// permission as granted; otherwise nothing is launched here, and RetryAction or
        /// RationaleOKClick call this method again.
        /// </summary>
        private void BarcodeSearch()
        {
            if (PermissionManager.CheckPermission(this, Android.Manifest.Permission.Camera, 1) == true)
            {
                Toast.MakeText(this, "Please scan a barcode", ToastLength.Short).Show();

                Intent cameraIntent = new Intent();
                cameraIntent.SetClass(this, typeof(CameraBarcodeActivity));

                Bundle cameraBundle = new Bundle();
                cameraBundle.PutInt("jobid", -1); //no job associated
                cameraBundle.PutBoolean("barcodemode", true);
                cameraBundle.PutString("barcodeformats", m_advancedListViewTemplate.BarcodeFormats);
                cameraIntent.PutExtras(cameraBundle);

                // The scanned code returns through OnActivityResult under TEST_BARCODE_CODE and is
                // passed to Search.
                StartActivityForResult(cameraIntent, IntConstants.TEST_BARCODE_CODE);
            }
        }

        public override void RationaleOKClick(object sender, EventArgs e)
        {
            base.RationaleOKClick(sender, e);
            // The request code is not used by RetryAction, so -1 is passed.
            RetryAction(-1);
        }

        public override void RetryAction(int requestCode)
        {
            BarcodeSearch();
        }

        #region Swap
        /// <summary>
        /// Asks for confirmation; only "Yes" runs DoSwap. The stored row positions must still point
        /// at the same row when the user answers.
        /// </summary>
        private void Swap()
        {
            AndroidDialogBox.ShowDialogBox(this, "Swap", "Do you wish to swap this item for a new one?", "Yes", "No", UserChoseToSwap);
        }

        private void UserChoseToSwap(object sender, DialogClickEventArgs e)
        {
            DoSwap();
        }

        /// <summary>
        /// The clicked item is captured before PopulateData rebuilds m_items, so it remains valid
        /// afterwards. Its "id" field, matched without regard to case, is then used to re-expand
        /// the group that holds it; a missing or non-numeric id skips that step.
        /// </summary>
        private void DoSwap()
        {
            TemplateControlDataListItem clickedItem = GetClickedItem();

            CommonListViewRoutines.Swap(clickedItem, m_advancedListViewTemplate.DataListCollection, m_jobId, true);

            PopulateData();

            Field id = clickedItem.Detail.SingleOrDefault<Field>(i => i.Name.ToLower() == "id");

            int selectionID;

            if (id != null && Int32.TryParse(id.Value, out selectionID) == true)
            {
                SetListAppearanceAfterItemChanged(selectionID);
            }
        }
        #endregion

        /// <summary>
        /// Validation only: it returns false when the job has no data container or the form has no
        /// control named after the template's data list. OnCreate then closes the screen. The cast
        /// throws if that control is not a TemplateListView.
        /// </summary>
        private bool LoadData()
        {
            JobTemplateFormDataContainer dataContainer = GetDataContainer(true);

            if (dataContainer == null)
            {
                return false;
            }

            TemplateControl templateControl = dataContainer.TemplateForm.FindTemplateControlOfGivenName(m_advancedListViewTemplate.DataListCollection.Name);

            if (templateControl == null)
            {
                return false;
            }

            TemplateControlDataList dataList = ((TemplateListView)templateControl).DataListCollection;

            return true;
        }

        private void LoadDataFromIntent()
        {
            m_jobId = Intent.GetIntExtra("jobid", 0);
            m_parentTemplateName = Intent.GetStringExtra("parenttemplate");
            // Boolean.Parse throws when the extra is missing or is not "true"/"false"; OnCreate's
            // catch handles that.
            m_enableControls = Boolean.Parse(Intent.GetStringExtra("enablecontrols"));
            string listViewName = Intent.GetStringExtra("listViewName");
            Title = Intent.GetStringExtra("listViewTitle");

            m_enableAddItems = Intent.GetBooleanExtra("addbutton", false);
            m_enableDeleteItems = Intent.GetBooleanExtra("deletebutton", false);
            m_enableEditItems = Intent.GetBooleanExtra("editbutton", false);
            m_enableSwapItems = Intent.GetBooleanExtra("swapbutton", false);

            // The advanced list view control is looked up by the "listViewName" extra. It is kept
            // only if it really is a TemplateAdvancedListView, and otherwise stays null.
            TemplateControl tc = GetDataContainer().TemplateForm.FindTemplateControlOfGivenName(listViewName);

            if (tc != null && tc is TemplateAdvancedListView)
            {
                m_advancedListViewTemplate = (TemplateAdvancedListView)tc;
            }
        }

        /// <summary>
        /// Populates the advanced listview with data
        /// </summary>
        /// 
        private void PopulateData()
        {
            TemplateControlDataList dataList = null;

            JobTemplateFormDataContainer dataContainer = GetDataContainer(true);

            if (dataContainer == null)
            {
                return;
            }

            TemplateControl templateControl = dataContainer.TemplateForm.FindTemplateControlOfGivenName(m_advancedListViewTemplate.DataListCollection.Name);

            if (templateControl == null)
            {
                return;
            }

            dataList = ((TemplateListView)templateControl).DataListCollection;

            // The parent display fields describe group rows, and the remaining display, extra and
            // status options shape the child rows.
            m_items = new ExpandableListViewItemList(this, m_advancedListViewTemplate.AndroidParentDisplayFields, m_advancedListViewTemplate.DisplayFields, dataList, m_advancedListViewTemplate.AndroidDisplayFields, m_advancedListViewTemplate.AndroidExtraFields, m_advancedListViewTemplate.StatusDisplayOptions, this);

            ConnectAdvancedListViewAdapter adapter = new ConnectAdvancedListViewAdapter(this, m_items);

            SetListAdapter(adapter);
        }

        public bool IsPopUpDisplayed
        {
            get { return m_isPopUpDisplayed; }
            set { m_isPopUpDisplayed = value; }
        }

        /// <summary>
        /// The first back press only hides a visible search bar; otherwise the screen closes unless
        /// a pop-up is displayed.
        /// </summary>
        public override void OnBackPressed()
        {
            if (m_searchBarVisible == true)
            {
                m_parentLayout.RemoveView(m_searchLayout);
                m_searchBarVisible = false;
            }
            else
            {
                if (IsPopUpDisplayed == false)
                {
                    base.OnBackPressed();
                }
            }
        }

        /// <summary>
        /// Builds persist data from the currently selected row (null when the list is empty) and
        /// passes it with the template's display fields to the shared add routine.
        /// </summary>
        private void Add(string launchTemplate, List<CColumnHeaderDisplayField> persistFields)
        {
            PersistDataContainer persist = CommonListViewRoutines.AddPersistData(persistFields, GetClickedItem());

            CommonListViewRoutines.Add(this, launchTemplate, m_advancedListViewTemplate.DisplayFields, m_jobId, Title, persist, m_advancedListViewTemplate.AllowPartialSave);
        }

        /// <summary>
        /// A stored child position of -1 means a parent row was long-pressed.
        /// </summary>
        private void Edit()
        {
            if (m_childPosition == -1)
            {
                EditParent();
            }
            else
            {
                EditChild();
            }
        }

        private void EditGeneric(string launchTemplate, List<CColumnHeaderDisplayField> persistFields)
        {
            TemplateControlDataListItem clickedItem = GetClickedItem();

            CommonListViewRoutines.Edit(this, launchTemplate, m_advancedListViewTemplate.DisplayFields, clickedItem, m_jobId, Title, persistFields, m_advancedListViewTemplate.AllowPartialSave);
        }

        /// <summary>
        /// Collects the data-list items that belong to a parent. It reads the parent's "id" field
        /// (exact, case-sensitive name), gathers the LVIDs of the children under every m_items
        /// entry with that LVID, and then keeps each data-list item whose id is among them.
        /// Example: parent id 5 with children 7 and 9 returns the items whose id is "7" and "9".
        /// Items with a null or empty id are skipped.
        /// </summary>
        private List<TemplateControlDataListItem> GetChildren(TemplateControlDataListItem parentItem)
        {
            List<TemplateControlDataListItem> childItems = new List<TemplateControlDataListItem>();
            int parentID = TConverting.ToInt(parentItem.Detail.SingleOrDefault<Field>(d => d.Name == "id").Value);
            string id;
            List<int> childIDs = new List<int>();

            for (int i = 0; i < m_items.Count; i++)
            {
                if (m_items[i].LVID == parentID)
                {
                    foreach (ExpandableListViewChildItem child in m_items[i].Children)
                    {
                        childIDs.Add(child.LVID);
                    }
                }
            }

            foreach (TemplateControlDataListItem obj in m_advancedListViewTemplate.DataListCollection)
            {
                id = obj.Detail.SingleOrDefault<Field>(d => d.Name == "id").Value;

                if (id != null && id != "" && childIDs.Contains(TConverting.ToInt(id)))
                {
                    childItems.Add(obj);
                }
            }

            return childItems;
        }

        /// <summary>
        /// Maps the stored row positions to an LVID and returns the data-list item whose "id" field
        /// equals it. It returns null for an empty list or when nothing matches. Single throws if
        /// an item has no "id" field or has more than one.
        /// </summary>
        private TemplateControlDataListItem GetClickedItem()
        {
            if (m_items.Count == 0)
            {
                return null;
            }

            int clickedId;

            if (m_childPosition == -1) //parent clicked
            {
                clickedId = m_items[m_groupPosition].LVID;
            }
            else //child clicked
            {
                clickedId = m_items[m_groupPosition].Children[m_childPosition].LVID;
            }

            foreach (TemplateControlDataListItem obj in m_advancedListViewTemplate.DataListCollection)
            {
                if (TConverting.ToInt(obj.Detail.Single(f => f.Name == "id").Value) == clickedId)
                {
                    return obj;
                }
            }

            return null;
        }

        #region Add child
        /// <summary>
        /// Children are added with LaunchTemplate and the template's persist fields, while parents
        /// use ParentLaunchTemplate with no persist fields.
        /// </summary>
        private void AddChild()
        {
            m_isAddMode = true;
            m_isChildMode = true;
            String launchTemplate = m_advancedListViewTemplate.LaunchTemplate;
            List<CColumnHeaderDisplayField> persistFields = m_advancedListViewTemplate.GetPersistFields();
            Add(launchTemplate, persistFields);
        }
        #endregion

        #region Edit child
        private void EditChild()
        {
            m_isAddMode = false;
            m_isChildMode = true;
            string launchTemplate = m_advancedListViewTemplate.LaunchTemplate;
            List<CColumnHeaderDisplayField> persistFields = m_advancedListViewTemplate.GetPersistFields();
            EditGeneric(launchTemplate, persistFields);
        }
        #endregion

        #region Delete  
        private void Delete()
        {
            if (m_childPosition == -1)
            {
                DeleteParent();
            }
            else
            {
                DeleteChild();
            }
        }
        #region Delete Child
        private void DeleteChild()
        {
            AndroidDialogBox.ShowDialogBox(this, "Delete?", "Are you sure you want to delete this item?", "Yes", "No", DeleteChildConfirmed);
        }

        /// <summary>
        /// The target is resolved from the stored positions when the user confirms, not when the
        /// menu opened.
        /// </summary>
        private void DeleteChildConfirmed(object sender, DialogClickEventArgs e)
        {
            TemplateControlDataListItem clickedItem = GetClickedItem();

            DeleteItem(clickedItem);

            PopulateData();
        }
        #endregion
        #endregion

        private void DeleteItem(TemplateControlDataListItem item)
        {
            CommonListViewRoutines.Delete(m_advancedListViewTemplate.DataListCollection, item, m_jobId, m_advancedListViewTemplate.LaunchTemplate);
        }

        #region Add Parent
        private void AddParent()
        {
            m_isAddMode = true;
            m_isChildMode = false;
            string launchTemplate = m_advancedListViewTemplate.ParentLaunchTemplate;
            Add(launchTemplate, null);
        }
        #endregion

        #region Edit Parent
        private void EditParent()
        {
            m_isAddMode = false;
            m_isChildMode = false;
            string launchTemplate = m_advancedListViewTemplate.ParentLaunchTemplate;
            List<CColumnHeaderDisplayField> persistFields = m_advancedListViewTemplate.GetPersistFields();
            EditGeneric(launchTemplate, persistFields);
        }
        #endregion

        #region Delete Parent        
        private void DeleteParent()
        {
            AndroidDialogBox.ShowDialogBox(this, "Delete?", "Are you sure you want to delete this item? All of its children will be deleted as well", "Yes", "No", DeleteParentConfirmed);
        }

        /// <summary>
        /// The children are gathered from m_items before anything is deleted, because PopulateData
        /// runs only at the end. They are deleted first, then the parent, and the list is rebuilt
        /// once.
        /// </summary>
        private void DeleteParentConfirmed(object sender, DialogClickEventArgs e)
        {
            TemplateControlDataListItem itemToBeDeleted = GetClickedItem();

            List<TemplateControlDataListItem> children = GetChildren(itemToBeDeleted);

            foreach (TemplateControlDataListItem obj in children)
            {
                DeleteItem(obj);
            }

            DeleteItem(itemToBeDeleted);

            PopulateData();
        }
        #endregion

        /// <summary>
        /// Persist data is cleared for every returned result, even a cancelled one. Only Result.Ok
        /// is processed: a barcode result runs a search, and any other result is treated as the add
        /// or edit template returning.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);
                NonJobTemplateForm.PersistData = null; //Executed persist code so lets clear it out.
                if (resultCode == Result.Ok)
                {
                    if (requestCode == IntConstants.TEST_BARCODE_CODE)
                    {
                        ProcessBarcodeSearchResult(data);
                    }
                    else
                    {
                        JobTemplateFormDataContainer data_container = GetDataContainer();

                        ProcessChildTemplateResultAdvancedListView result = new ProcessChildTemplateResultAdvancedListView()
                        {
                            Job = data_container.LoadedJob,
                            ListViewTemplate = m_advancedListViewTemplate,
                            WasItemAdded = m_isAddMode,
                            IsChildMode = m_isChildMode
                        };

                        if (m_isChildMode)
                        {
                            // For a child the parent id is the LVID of the stored group position,
                            // which is the pressed parent when adding a child and the child's own
                            // group when editing one.
                            result.ParentID = GetIDOfParent();
                        }

                        // The list is rebuilt only when Go reports a change, but the group holding
                        // result.Id is expanded either way.
                        if (result.Go(data))
                        {
                            PopulateData();
                        }

                        SetListAppearanceAfterItemChanged(result.Id);
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6345, "A problem occurred in OnActivityResult in the advanced list view.", ex, EAlertType.ETYPE_EFFECT_OPERATION);
            }
        }

        #region Barcode Search
        private void ProcessBarcodeSearchResult(Intent data)
        {
            string barcodeResult = data.GetStringExtra("barcode");

            Search(barcodeResult);
        }
        #endregion

        /// <summary>
        /// Case-insensitive substring search. A parent whose own fields match is added without
        /// checking its children; otherwise the first matching child adds its parent's index. Each
        /// group is counted once. Example: "abc" found in group 0's parent and in one of group 3's
        /// children gives "2 matches were found", expands groups 0 and 3, and scrolls to group 0.
        /// </summary>
        private void Search(string data)
        {
            data = data.ToLower();

            ExpandableListViewItem currParentItem;
            TemplateControlDataListItem currChildItem;
            List<int> matchingItems = new List<int>();

            //Run through all parents
            for (int i = 0; i < m_items.Count; i++)
            {
                currParentItem = m_items[i];

                if (IsValuePresent(currParentItem.DataItem.Detail, data) == true)
                {
                    if (!matchingItems.Contains(i))
                    {
                        matchingItems.Add(i);
                    }
                }
                else
                {
                    //Run through all children of the current parent
                    for (int j = 0; j < currParentItem.ChildItems.Count; j++)
                    {
                        currChildItem = currParentItem.ChildItems[j];

                        if (IsValuePresent(currChildItem.Detail, data) == true)
                        {
                            if (matchingItems.Contains(i))
                            {
                                break;
                            }
                            matchingItems.Add(i);
                            break; //Go to the next parent
                        }
                    }
                }
            }

            if (matchingItems.Count == 0)
            {
                Toast.MakeText(this, "Could not find a match", ToastLength.Short).Show();
                return;
            }

            string toastMsg;

            if (matchingItems.Count == 1)
            {
                toastMsg = "A match was found";
            }
            else
            {
                toastMsg = matchingItems.Count.ToString() + " matches were found";
            }

            Toast.MakeText(this, toastMsg, ToastLength.Short).Show();

            // All groups are collapsed first so that only the matching groups end up expanded.
            CollapseAllGroups();

            //Expand the items that matched
            foreach (int i in matchingItems)
            {
                ExpandableListView.ExpandGroup(i);
            }

            //Move the focus to the first found item in the list
            ExpandableListView.SetSelection(matchingItems[0]);

            //Close the virtual keyboard if it is open
            View view = CurrentFocus;
            if (view != null)
            {
                InputMethodManager imm = (InputMethodManager)GetSystemService(Android.Content.Context.InputMethodService);
                imm.HideSoftInputFromWindow(view.WindowToken, 0);
            }
        }

        /// <summary>
        /// Returns true if any non-null field value contains the search text, ignoring case.
        /// </summary>
        private bool IsValuePresent(FieldList fieldSetList, string barcode)
        {
            string data = barcode.ToLower();

            foreach (Field field in fieldSetList)
            {
                if (field.Value != null && field.Value.ToLower().Contains(data))
                {
                    return true;
                }
            }

            return false;
        }

        private void SetListAppearanceAfterItemChanged(int itemId)
        {
            ExpandGroup(itemId);
        }

        #region Expand/Collapse
        /// <summary>
        /// Finds the group that owns itemId, whether itemId is a parent's LVID or a child's LVID.
        /// It locates that group in the adapter's data by reference, then expands the group and
        /// scrolls to it. The outer loop stops at a parent match, while a child match ends only the
        /// inner loop. Nothing happens when no group owns the id.
        /// </summary>
        private void ExpandGroup(int itemId)
        {
            ConnectAdvancedListViewAdapter adapter = (ConnectAdvancedListViewAdapter)ExpandableListAdapter;

            ExpandableListViewItem parent = null;

            for (int i = 0; i < m_items.Count; i++)
            {
                ExpandableListViewItem tempItem = m_items[i];

                //Is the item a parent
                if (itemId == tempItem.LVID)
                {
                    parent = tempItem;
                    break;
                }
                //Is the item a child of a parent
                foreach (ExpandableListViewChildItem tempChild in tempItem.Children)
                {
                    if (tempChild.LVID == itemId)
                    {
                        parent = tempItem;
                        break;
                    }
                }
            }

            if (parent != null)
            {
                ExpandableListViewItem tempParent = adapter.Data.SingleOrDefault<ExpandableListViewItem>(i => i == parent);

                if (tempParent != null)
                {
                    int parentIndex = adapter.Data.IndexOf(tempParent);

                    ExpandableListView.ExpandGroup(parentIndex);
                    ExpandableListView.SetSelection(parentIndex);
                }
            }
        }

        /// <summary>
        /// Collapses every group, counting groups from the current adapter.
        /// </summary>
        private void CollapseAllGroups()
        {
            int parentCount = ((ConnectAdvancedListViewAdapter)ExpandableListAdapter).GroupCount;

            for (int i = 0; i < parentCount; i++)
            {
                ExpandableListView.CollapseGroup(i);
            }
        }
        #endregion

        /// <summary>
        /// LVID of the parent row at the stored group position; it is used as the ParentID for
        /// child results.
        /// </summary>
        private int GetIDOfParent()
        {
            return m_items[m_groupPosition].LVID;
        }

        /// <summary>
        /// Fetches the form data held for m_jobId; the reset flag is passed straight through.
        /// </summary>
        private JobTemplateFormDataContainer GetDataContainer(bool reset = false)
        {
            return JobTemplateForm.DataList.GetDataForGivenJob(m_jobId, reset);
        }
    }
}
