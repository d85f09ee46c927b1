using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.Connect.JobLibrary.TemplateProcessing.CustomControlDataStructures.TaskSurveyControl;
using Aldator.ConnectMobile4.Templates.TemplateForms;
using Aldator.Common.DataStorage;
using Aldator.Common;
using Aldator.ConnectMobile4.Support;
using Aldator.ConnectMobile4.Templates.CustomControls.TaskSurveyControl.TaskSurveyRoomEdit;
using System.Xml;
using Aldator.Connect.Common;

namespace Aldator.ConnectMobile4.Templates.CustomControls.TaskSurveyControl.TaskSurveyMenu
{
    [Android.App.Activity (Label = "Tasks")]
	public class TaskSurveyMenu : BaseListActivity
	{
        private string m_guid = "";
        private TaskMenuSurveyListViewList m_taskMenuListView;
        private Job m_job;
        private string m_contract;
        private string m_linkedListViewName;
        private SurveyTaskList m_SurveyTaskList;
        private int m_selectedIndex = -1;
        private bool m_wasSingleClick;
        private bool m_opArrived;
        private bool m_rechargeEnabled;        
        private bool m_controlsEnabled;
        private Spinner m_anotherVisitSpinner;
        private bool m_spinnerSetUp;
        private IMenuItem m_doneMenuItem;


        public TaskSurveyMenu()
            : base()
        { 
            IsJobDataLoaded = true;
        }

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);

                SetContentView(Resource.Layout.SurveyTaskMenu);

                //if job is missing, we must have been reset
                if (IsJobDataLoaded && AppStorage.GetAppStorageInstance().JobDataReset)
                {
                    Log.WriteLog("Exiting activity [" + ComponentName.ClassName + "] as cache has been reset and job data is not present", ELogType.Status);
                    this.Finish();
                    return;
                }

                m_opArrived = this.Intent.GetBooleanExtra("oparrived", false);
                m_controlsEnabled = this.Intent.GetBooleanExtra("enablecontrols", false);
                m_guid = Intent.GetStringExtra("guid");
                m_job = (Job)ObjectStorer.GetData(m_guid);
                m_linkedListViewName = Intent.GetStringExtra("linkedlistview");
                // The order matters here. LoadData creates m_SurveyTaskList, which the spinner
                // setup reads and writes and which PopulateData lists.
                LoadData();
                SetUpAnotherVisitSpinner();
                PopulateData();
                DetectIfRechargeAvailable();
                
                RegisterForContextMenu(this.ListView);
                this.ListView.ItemClick += new EventHandler<AdapterView.ItemClickEventArgs>(ListView_ItemClick);
            }
            catch (Exception ex)
            {
                Aldator.Connect.Common.AlertHandler.SendAlert(5845, "A problem occurred in OnCreate in TaskSurveyMenu", ex, ECAlertCodes.OSCode);
            }
        }

        /// <summary>
        /// Set up the spinner with the default values and wire up an event handler.  If this control does not have
        /// a linked task list view, then we can remove the spinner from the view, as it is not really required.
        /// </summary>
        void SetUpAnotherVisitSpinner()
        {
            // if there is no linked task list view, then the spinner is not required.
            if(m_linkedListViewName == null || m_linkedListViewName == "")
            {
                RelativeLayout rl = FindViewById<RelativeLayout>(Resource.Id.SurveyMenu_RelLayout);
                LinearLayout ll = FindViewById<LinearLayout>(Resource.Id.SurveyMenu_AnotherVisitLinLayout);
                rl.RemoveView(ll);
                // With no linked list view, "No" is forced. SaveData then always keeps the data in
                // the survey control.
                m_SurveyTaskList.AnotherVisitRequired = AnotherSurveyVisitRequired.No;
            }
            else
            {
                // get the spinner, and set up the border
                m_anotherVisitSpinner = FindViewById<Spinner>(Resource.Id.SurveyMenu_Spinner);
                ViewSupport.AddBorderToView(m_anotherVisitSpinner, this);
                m_anotherVisitSpinner.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs>(m_anotherVisitSpinner_ItemSelected);

                // set up the default selections
                ConnectArrayAdapter adapter = new ConnectArrayAdapter(this, m_anotherVisitSpinner, new List<string> { "<Please Select>", "Yes", "No" });
                adapter.TextGravity = GravityFlags.Center;
                m_anotherVisitSpinner.Adapter = adapter;

                // Spinner positions must match the adapter list: 0 is "<Please Select>" (Unknown),
                // 1 is "Yes" and 2 is "No". The ItemSelected handler maps them back the same way.
                int index = 0;
                if (m_SurveyTaskList.AnotherVisitRequired == AnotherSurveyVisitRequired.Yes)
                {
                    index = 1;
                }
                else if (m_SurveyTaskList.AnotherVisitRequired == AnotherSurveyVisitRequired.No)
                {
                    index = 2;
                }
                m_anotherVisitSpinner.SetSelection(index);

                // This is set only after the first SetSelection. That keeps the selection made
                // during setup from saving, although the event can still fire later.
                m_spinnerSetUp = true;
            }
        }

        void m_anotherVisitSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // The handler does nothing until setup has finished. The spinner only exists when
            // there is a linked list view.
            if (m_SurveyTaskList != null && m_spinnerSetUp)
            {
                switch (e.Position)
                {
                    case 1:
                        m_SurveyTaskList.AnotherVisitRequired = AnotherSurveyVisitRequired.Yes;
                        break;
                    case 2:
                        m_SurveyTaskList.AnotherVisitRequired = AnotherSurveyVisitRequired.No;
                        break;
                    default:
                        m_SurveyTaskList.AnotherVisitRequired = AnotherSurveyVisitRequired.Unknown;
                        break;
                }
                SaveData(m_job, m_SurveyTaskList, m_linkedListViewName);
            }
        }

        void DetectIfRechargeAvailable()
        {
            TemplateControl tc = JobTemplateForm.DataList.GetDataForGivenJob(m_job.JobID, true).TemplateForm.FindTemplateControl(typeof(TemplateRecharge));
            if (tc != null && tc is TemplateRecharge)
            {
                m_rechargeEnabled = true;
            }
        }

        void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            m_wasSingleClick = true;
            m_selectedIndex = e.Position;
            this.ListView.ShowContextMenu();
        }

        private void PopulateData()
        {
            m_taskMenuListView = new TaskMenuSurveyListViewList(this, m_SurveyTaskList);
            this.ListAdapter = new TaskSurveyMenuListAdapter(this, m_taskMenuListView);
        }

        public override void OnBackPressed()
        {
            try
            {
                base.OnBackPressed();
                Destroy();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6551, "A problem occurred in TaskSurveyMenu.OnBackPressed.", ex, ECAlertCodes.OSCode);
            }
        }

        private void Destroy()
        {
            try
            {
                // m_guid starts as "", but the intent extra can be null. A null guid passes this
                // test and is handed to RemoveData.
                if (m_guid != "")
                {
                    ObjectStorer.RemoveData(m_guid);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5844, "A problem occurred destroying TaskSurveyMenu", ex, ECAlertCodes.OSCode);
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            if (m_controlsEnabled)
            {
                MenuInflater inflater = new MenuInflater(this);
                inflater.Inflate(Resource.Menu.DoneMenu, menu);
                m_doneMenuItem = menu.FindItem(Resource.Id.doneMenu);

                //check if all the groups have been completed already.  If so, no need to show done menu
                if (m_SurveyTaskList.HaveAllGroupsBeenProcessed())
                {
                    m_doneMenuItem.SetVisible(false);
                }
               
            }
            return base.OnCreateOptionsMenu(menu);
        }

        private void LoadData()
        {
            m_contract = m_job.Contract;

            //get survey task list template control
            TemplateControl tc = m_job.TemplateForm.FindTemplateControl(typeof(TemplateTaskSurvey));

            //check if the task survey is present in the template, then retrieve the template query for this survey
            TemplateTaskSurvey tts = null;
            if (tc != null && tc is TemplateTaskSurvey)
            {
                tts = (TemplateTaskSurvey)tc;
            }

            // Read the data from job object
            m_SurveyTaskList = new SurveyTaskList(tts.TemplateQuery);
            m_SurveyTaskList.LoadDataFromJob(m_job, m_linkedListViewName);
        }

        private void HighlightSelectedItem()
        {
            int index = GetSelectedIndex();
            if (index != -1)
            {
                m_taskMenuListView[index].HighlightItem();
            }
        }

        private void DeHighlightAllItems()
        {
            foreach (TaskMenuSurveyListView tmslv in m_taskMenuListView)
            {
                tmslv.DeHighlightItem();
            }
        }

        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            base.OnCreateContextMenu(menu, v, menuInfo);

            if (!m_controlsEnabled)
                return;

            // if its not a single click, we need to check what item was long clicked
             if (!m_wasSingleClick && menuInfo != null)
            {
                var info = (AdapterView.AdapterContextMenuInfo)menuInfo;
                m_selectedIndex = info.Position;
            }

             SurveyTaskGroup currGroup = GetSelectedTaskGroup();
             if (currGroup == null)
                return;

             Java.Lang.ICharSequence menuItemName;
             menuItemName = new Java.Lang.String("Edit");
             menu.Add(0, 1, 0, menuItemName);

             //determine if this is a duplicate, if it is then we need to strip off the '2' is so that the content
             // is used for the 2nd group of this kind as well.
             string origName = GetOriginalGroupName(currGroup.GroupName);

             menuItemName = new Java.Lang.String("Add another " + origName);
             menu.Add(0, 2, 0, menuItemName);

             // add remove menu option if this was a group added on the HH
             if (currGroup.AddedOnHH && currGroup.GroupStatus != EGroupStatus.Completed)
             {
                 menuItemName = new Java.Lang.String("Remove");
                 menu.Add(0, 3, 0, menuItemName);
             }

             // The flag is reset here so the next long click reads its own position. On the early
             // returns above it stays set until the next menu is built.
             m_wasSingleClick = false;
        }

        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            switch (item.ItemId)
            {
                case 1:
                    EditCurrentGroup();
                    break;
                case 2:
                    AddAdditionalGroup();
                    break;
                case 3:
                    RemoveCurrentGroup();
                    break;
                case Resource.Id.doneMenu:
                    ProcessDone();
                    break;
            }
            return base.OnMenuItemSelected(featureId, item);
        }

        /// <summary>
        /// Ask the user if they really want ot completed all the items
        /// </summary>
        void ProcessDone()
        {
            AndroidDialogBox.ShowDialogBox(this, "Finish all Items", "This will set all the items as complete. Do you wish to proceed?", "Yes", "No", UserChoseToCompleteAllItems);
        }

        /// <summary>
        /// Mark all the items 
        /// </summary>
        void UserChoseToCompleteAllItems(Object sender, DialogClickEventArgs e)
        {
            CompleteAllItems();
        }

        /// <summary>
        /// Mark all the task groups as complete, and save the data
        /// </summary>
        void CompleteAllItems()
        {
            m_SurveyTaskList.CompleteAllGroups();
            SaveData(m_job, m_SurveyTaskList, m_linkedListViewName);

            // finish the form ...
            this.Finish();
            Destroy();
        }

        void PopulateCostFields(List<TemplateControlTaskListItem> taskItems) 
    	{
            foreach(TemplateControlTaskListItem tli in taskItems.Where(t => t.Recharged).ToList())
            {
                tli.UnitCost = TemplateControlTaskListItem.GetUnitCost(tli.Code);
            }
        }

        void RemoveCurrentGroup()
        {
            // are you sure you want to remove this group?
            AndroidDialogBox.ShowDialogBox(this, "Delete Item?", "Are you sure you want to remove this item? Any data you have added to it will be lost.", "Yes", "No", UserChoseToRemoveCurrentGroup);
        }

        /// <summary>
        /// The group is removed, the data is saved and the list is then rebuilt.
        /// </summary>
        void UserChoseToRemoveCurrentGroup(Object sender, DialogClickEventArgs e)
        {
            RemoveSelectedTaskGroup();
            SaveData(m_job, m_SurveyTaskList, m_linkedListViewName);
            PopulateData();
        }

        string GetOriginalGroupName(string aCurrentGroupName)
        {
            // Every trailing digit is stripped, not just one, so "kitchen12" becomes "kitchen". A
            // base name that itself ends in a digit is cut as well, and a name made only of digits
            // ends up as "".
            bool StopStrippingOffTheInt = false;
            while (!StopStrippingOffTheInt)
            {
                // A name that is empty, or has become empty after stripping, would make Length - 1
                // equal -1 in the IsNumber check below. This guard stops before that happens.
                if (aCurrentGroupName == "")
                {
                    StopStrippingOffTheInt = true;
                    continue;
                }
                if (Char.IsNumber(aCurrentGroupName, aCurrentGroupName.Length - 1))
                {
                    aCurrentGroupName = aCurrentGroupName.Substring(0, aCurrentGroupName.Length - 1);
                }
                else
                {
                    StopStrippingOffTheInt = true;
                }
            }
            return aCurrentGroupName;
        }

        private void EditCurrentGroup()
        {
            SurveyTaskGroup selectedGroup = GetSelectedTaskGroup();
            if (selectedGroup != null)
            {
                Intent intent = new Intent();
                Bundle extras = new Bundle();
                extras.PutString("jobguid", m_guid);

                //store the survey data
                string surveyDataGuid = ObjectStorer.AddData(m_SurveyTaskList);
                extras.PutString("surveyDataGuid", surveyDataGuid);
                extras.PutInt("selectedIndex", m_selectedIndex);
                extras.PutBoolean("rechargeEnabled", m_rechargeEnabled);
                extras.PutString("linkedlistviewname", m_linkedListViewName);
                intent.PutExtras(extras);

                intent.SetClass(this, typeof(TaskSurveyRoomEdit.TaskSurveyRoomEdit));
                this.StartActivityForResult(intent, 0);
            }
        }

        void AddAdditionalGroup()
        {
            // work out what the original group name was, so that we can add the others correct
            SurveyTaskGroup selectedTaskGroup = GetSelectedTaskGroup();
            if (selectedTaskGroup != null)
            {
                string origName = GetOriginalGroupName(selectedTaskGroup.GroupName);
                // The new group copies the task list of the selected group. Its parent is the base
                // name, and it is marked as added on the device so that it can be removed.
                SurveyTaskGroup tg = new SurveyTaskGroup(GetNameForAdditionalGroup(origName), origName, selectedTaskGroup.TaskList);
                tg.LoadTasksFromDB();
                tg.AddedOnHH = true;
                m_SurveyTaskList.TaskGroups.Add(tg);

                // Save the data
                SaveData(m_job, m_SurveyTaskList, m_linkedListViewName);
                
                // Repopulate again
                PopulateData();

                //ensure the done menu is visible because a group has just been added
                if (m_doneMenuItem != null)
                {
                    m_doneMenuItem.SetVisible(true);
                }
            }
        }

        private SurveyTaskGroup GetSelectedTaskGroup()
        {
            int index = GetSelectedIndex();
            if (index != -1)
            {
                return m_SurveyTaskList.TaskGroups[index];
            }
            else
            {
                return null;
            }
        }

        private void RemoveSelectedTaskGroup()
        {
            int index = GetSelectedIndex();
            if (index != -1)
            {
                m_SurveyTaskList.TaskGroups.RemoveAt(index);
            }
        }

        private int GetSelectedIndex()
        {
            if (m_selectedIndex < 0 || m_selectedIndex > m_SurveyTaskList.TaskGroups.Count - 1)
            {
                return -1;
            }
            return m_selectedIndex;
        }

        /// <summary>
        /// work out what the new group should be called, ie, what the next one should be called.  So that you get k1, k2, k3 etc
        /// in the worst case scenario the user may have accidentaly deleted some groups, ie, had k1 and k3 (as k2 was accidentaly deleted)
        /// so we need to work out what they should be called.
        /// </summary>
        private string GetNameForAdditionalGroup(string aBaseGroupName)
        {
            // Numbering starts at 2 because the group being copied keeps the plain base name.
            // Taken numbers are skipped until a free one is found, so with "k", "k2" and "k4"
            // present the new group is "k3", and then "k5".
            string testGroupName = aBaseGroupName + "2";
            int TotalException = 2;

            while (m_SurveyTaskList.TaskGroups.GetByName(testGroupName) != null)
            {
                TotalException++;
                testGroupName = aBaseGroupName + TotalException.ToString();
            }
            return testGroupName;
        }


        public static void SaveData(Job job, SurveyTaskList surveyTaskList, string linkedListViewName)
        {
            try
            {
                bool savedToListView = false;
                // When no further visit is needed, the data never goes to the linked list view. In
                // that case the branch below clears the list view and the survey control keeps the
                // full data.
                if(surveyTaskList.AnotherVisitRequired != AnotherSurveyVisitRequired.No)
                {
                    savedToListView = AddDataToListViewIfPresent(linkedListViewName, job, surveyTaskList);
                }

                // Here the survey control holds the data. Any rows still left in the linked list
                // view are cleared so the same tasks are not stored in two places.
                if (!savedToListView)
                {
                    // save the xml into the survey control or...
                    surveyTaskList.LastSaved = InitialSurveyDataSource.SurveyControl;

                    //clear the data held in the liqk task list view
                    TemplateListView linkedTLV = SurveyTaskList.GetLinkedTemplateListViewIfPresent(job, linkedListViewName);
                    if (linkedTLV != null)
                    {
                        linkedTLV.DataListCollection.Clear();
                    }
                }
                else
                {
                    // save the data to the list view control
                    surveyTaskList.LastSaved = InitialSurveyDataSource.ListView;
                }

                // When the list view did take the data, only metadata is written to the survey
                // control. That keeps the survey control from holding a second full copy.
                SaveDataInSurveyControl(job, surveyTaskList, savedToListView);
                // The job is written to the database only after both the survey control and the
                // list view have been updated. A failure anywhere above is reported as an alert
                // and skips this write.
                job.SaveJobToDatabase();
            }
            catch (Exception ex)
            {
                Aldator.Connect.Common.AlertHandler.SendAlert(5846, "A problem occurred saving the TaskSurvey data", ex, ECAlertCodes.OSCode);
            }
        }

        /// <summary>
        /// Saves the data in the survery list.  If the data is also stored in a list view, then controls whether or not
        /// the data should be removed from the survye control  (onlySaveMetaData = true)  eg.. <Metadata /> will be added
        /// </summary>
        static void SaveDataInSurveyControl(Job job, SurveyTaskList surveyTaskList, bool onlySaveMetaData)
        {
            XmlElement elem = null;
            //remove the survey element, we will be adding an updated node if there is data that should stay in the control
            foreach (XmlElement x in job.DataCustomXml)
            {
                if (x.Name.ToLower() == "survey")
                {
                    elem = x;
                    break;
                }
            }

            if (elem != null)
            {
                job.DataCustomXml.Remove(elem);
            }

            //save the xml into the data structure
            XmlElement root = (XmlElement)surveyTaskList.SaveXML(new XmlDocument(), onlySaveMetaData);

            //we need to save the xml only if there is some data
            if (root != null)
            {
                job.DataCustomXml.Add(root);
            }
        }

        /// <summary>
        /// Save the taskListObject into a managed list view, if there is one configured.  Use upsert, or save without 
        /// loading the object.  Save the taskListObject as an xml node inside a ListItem eg:  <ListItem><Tasks></Tasks></ListItem>
        /// this is to allow backwards compatibility
        /// </summary>
        static bool AddDataToListViewIfPresent(string linkedListViewName, Job job, SurveyTaskList surveyTaskList)
        {
            bool savedToListCollection = false;
            TemplateListView linkedTLV = SurveyTaskList.GetLinkedTemplateListViewIfPresent(job, linkedListViewName);

            if (linkedTLV != null)
            {
                savedToListCollection = true;

                //save the task list into list view control list..
                linkedTLV.DataListCollection.Clear();

                foreach (SurveyTaskGroup tg in surveyTaskList.TaskGroups)
                {
                    foreach (SurveyTaskItem t in tg.TaskItems)
                    {
                        // A completed group writes no row for a task with zero or negative
                        // quantity. Groups that are not complete write every task, even with zero
                        // quantity.
                        if (tg.GroupStatus == EGroupStatus.Completed && t.Quantity <= 0)
                        {
                            // hide groups that are complete, but do not have data ..
                        }
                        else
                        {
                            // Each row stores its own group name, parent group name and group
                            // status. This lets the group structure be rebuilt from flat list
                            // rows.
                            var tcdli = new TemplateControlDataListItem();
                            linkedTLV.DataListCollection.Add(tcdli);
                            tcdli.AddedOnPDA = true;
                            tcdli.AndroidStatus = DisplayOptionType.None;
                            tcdli.Detail.Add(new Field() { Name = "groupname", Value = tg.GroupName });
                            tcdli.Detail.Add(new Field() { Name = "parentgroupname", Value = tg.ParentGroupName });
                            tcdli.Detail.Add(new Field() { Name = "code", Value = t.TaskCode });
                            tcdli.Detail.Add(new Field() { Name = "notes", Value = t.Notes });
                            tcdli.Detail.Add(new Field() { Name = "sequence", Value = t.Sequence.ToString() });
                            tcdli.Detail.Add(new Field() { Name = "quantity", Value = t.Quantity.ToString() });
                            tcdli.Detail.Add(new Field() { Name = "recharge", Value = t.Recharge ? "Y" : "N" });
                            tcdli.Detail.Add(new Field() { Name = "groupstatus", Value = tg.GroupStatus.ToString() });

                        }
                    }
                }
            }

            return savedToListCollection;
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // Whatever the result, the survey is reloaded from the job, so anything the edit
            // screen saved into the job shows up here.
            base.OnActivityResult(requestCode, resultCode, data);

            // Was probably OK ... reload data and repopulate list
            LoadData();
            PopulateData();
        }
    }

    public class TaskSurveyMenuListAdapter : BaseAdapter<TaskMenuSurveyListView>
    {
        private Activity context;
        public TaskMenuSurveyListViewList Items;

        public TaskSurveyMenuListAdapter(Activity context, TaskMenuSurveyListViewList items)
        {
            this.context = context;
            this.Items = items;
        }
        public override int Count
        {
            get { return Items.Count; }
        }
        public override TaskMenuSurveyListView this[int position]
        {
            get { return Items[position]; }
        }


        /// <summary>
        /// Each item is already a View and is returned as it is, so convertView is never reused.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            return Items[position];
        }

        public override long GetItemId(int position)
        {
            return position;
        }
    }
}
