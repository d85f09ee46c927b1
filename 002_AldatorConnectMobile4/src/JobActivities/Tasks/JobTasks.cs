/*
 * Shows one job's task list, taken from the job's loaded template data, where the user can add,
 * edit, delete or mark all tasks done, with DSP and recharge totals in a bottom bar. OnCreate
 * reads the intent extras, trims the bar, loads the items and fills the list and totals. Row
 * clicks pass through a ListViewClickManager on its own thread and end in the context menu or an
 * edit. m_selectedIndex and m_isAddMode carry the row and mode into OnActivityResult, which
 * receives items from TaskLookup and TaskAdd through ObjectStorer guids. The job XML is saved on
 * Back or Set All Done.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Aldator.Connect.JobLibrary.JobData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.Graphics;
using System.Text;
using System.Xml;
using System.Threading;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.TemplateComponents;
using Aldator.ConnectMobile4.Support;
using Aldator.ConnectMobile4.Templates;
using Aldator.ConnectMobile4.Templates.TemplateForms;
using Aldator.Common.DataStorage;

namespace Aldator.ConnectMobile4.JobActivities.Tasks
{
    [Activity(Label = "Tasks")]
    public class JobTasks : BaseListActivity, IListViewClickProcessor
    {
        /// <summary>
        /// OnCreate replaces this empty list with the loaded job's TemplateControlTaskList. Each
        /// add, edit and delete then changes it and rebuilds the adapter.
        /// </summary>
        TemplateControlTaskList m_taskList = new TemplateControlTaskList();
        int m_jobId;
        /// <summary>
        /// True when the VariationLimit setting is above zero. It decides whether the DSP texts are
        /// looked up and filled.
        /// </summary>
        bool m_dspSupported;
        TextView m_available;
        TextView m_claimed;
        TextView m_rechargeTV;
        string m_contract;        
        /// <summary>
        /// Key of the item placed in ObjectStorer by Edit. The finally block in OnActivityResult
        /// removes that entry and resets this key to null.
        /// </summary>
        string m_editTaskGuid;
        /// <summary>
        /// Set to true by Add and to false by Edit. OnActivityResult uses this flag, not the
        /// request code, to decide whether the returned item is appended or replaces the selected
        /// row.
        /// </summary>
        bool m_isAddMode = true;
        bool m_rechargeAvailable;
        /// <summary>
        /// Set only at the end of a successful OnCreate. The options menu is inflated only when it
        /// is true.
        /// </summary>
        bool m_dataLoaded;
        bool m_displayRechargeCost;
        bool m_enableControls = true;
                                 
        /// <summary>
        /// Non-null while a click sequence is being handled. The Respond methods clear it so the
        /// next click starts a new manager, and OnCreateContextMenu only adds items while it is
        /// set.
        /// </summary>
        ListViewClickManager m_clickManager;
        /// <summary>
        /// Row picked by the context menu or a double click. Edit, Delete and ProcessEditTask act
        /// only when it is within the item range, so -1 means no row.
        /// </summary>
        int m_selectedIndex = -1;
        IMenuItem m_doneMenuItem;

        View m_previouslyHighlightedView;

        public JobTasks()
        {
            // Together with the JobDataReset flag, this makes OnCreate finish the screen when the
            // app storage cache has been reset.
            IsJobDataLoaded = true;
        }

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);

                SetContentView(Resource.Layout.tokyo_tasks_main);


                // Leaving here skips all loading, so m_dataLoaded stays false and no options menu
                // is built.
                if (IsJobDataLoaded && AppStorage.GetAppStorageInstance().JobDataReset)
                {
                    Log.WriteLog("Exiting activity [" + ComponentName.ClassName + "] as cache has been reset and job data is not present", ELogType.WARNING);
                    this.Finish();
                    return;
                }

                
                // VariationLimit defaults to 0 here, so DSP display needs the setting to be
                // present and positive.
                if (TasksSupport.Instance.GetSettingValueDouble("VariationLimit", 0) > 0)
                {
                    m_dspSupported = true;
                }
                m_jobId = Intent.GetIntExtra("jobid", 0);
                m_rechargeAvailable = Intent.GetBooleanExtra("rechargeavailable", false);
                m_displayRechargeCost = Settings.GetSettings("OnCreate").GetSettingValueBoolean("DisplayCostInRecharge", false);
                m_contract = Intent.GetStringExtra("contract");
                // An empty contract extra falls back to the user's company ID. CheckDSPs then uses
                // it for task lookups, and the add and edit screens receive it.
                if (m_contract == "")
                {
                    m_contract = Connect.Common.TSetupBase.User.CompanyID;
                }
                // bool.Parse throws if the extra is missing or is not a boolean string. That
                // exception goes to the catch below before the list is set up.
                m_enableControls = bool.Parse((Intent.GetStringExtra("enablecontrols")));
                               
                View seperator = VIEWFuncs.GetSeperator(this, Android.Graphics.Color.Black);
                LinearLayout parentView = FindViewById<LinearLayout>(Resource.Id.tokyo_task_list_lin_lay);
                parentView.AddView(seperator);

                // Must run after m_dspSupported and m_displayRechargeCost are set, because it
                // decides which bottom-bar views stay.
                ConfigureBottonControlBar();

                JobTemplateFormDataContainer jobContainer = JobTemplateForm.DataList.GetDataForGivenJob(m_jobId, true);
                m_taskList = jobContainer.LoadedJob.TemplateControlTaskList;

                // DSP rates are refreshed before the adapter is built and before PopulateDSP
                // totals them.
                CheckDSPs();                
                ListAdapter = new TaskListAdapter(this, m_taskList.Items);
                // Registering the list lets OpenContextMenu in RespondToSingleClick show the Edit
                // and Delete menu for a row.
                RegisterForContextMenu(ListView);
                PopulateDSP();
                PopulateRecharge();
                m_dataLoaded = true;
            }
            catch (Exception ex)
            {
                Connect.Common.AlertHandler.SendAlert(5950, "A problem occurred in JobTasks.OnCreate", ex, Connect.Common.AlertHandler.AlertCriticality.ErrorCritical);
            }

        }

        /// <summary>
        /// Trims the bottom bar to the enabled parts. It hides the whole bar when neither DSP nor
        /// recharge is shown, and otherwise removes whichever block is off. m_available and
        /// m_claimed are found only when DSP is on, and PopulateDSP returns early otherwise.
        /// </summary>
        private void ConfigureBottonControlBar()
        {
            LinearLayout parentView = FindViewById<LinearLayout>(Resource.Id.tokyo_task_control_bar_lin_lay);
            
            // Hide this layout if DSP and recharge are both disabled
            if (!m_dspSupported && !m_displayRechargeCost)
            {
                // Invisible hides the bar but keeps its space in the layout.
                parentView.Visibility = ViewStates.Invisible;
                return;
            }

            // If the dsp supported is false then just remove the dsp elements from the layout
            if (m_dspSupported)
            {
                m_available = FindViewById<TextView>(Resource.Id.tokyo_dsp_available);
                m_claimed = FindViewById<TextView>(Resource.Id.tokyo_dsp_claimed);
            }
            else
            {
                LinearLayout dspLayout = FindViewById<LinearLayout>(Resource.Id.tokyo_task_dsp_layout);
                parentView.RemoveView(dspLayout);
            }

            // Set up the recharge stuff
            m_rechargeTV = FindViewById<TextView>(Resource.Id.tokyo_task_recharge);
            // m_rechargeTV is looked up even when it is removed here. PopulateRecharge returns
            // before using it in that case.
            if (!m_displayRechargeCost)
            {
                parentView.RemoveView(m_rechargeTV);
            }
        }

        /// <summary>
        /// The first click creates a ListViewClickManager stamped with the current time and starts
        /// its Go method on a new thread. Clicks that arrive while it exists go to
        /// HandleAnotherClick. This activity is passed as the IListViewClickProcessor whose Respond
        /// methods receive the outcome.
        /// </summary>
        protected override void OnListItemClick(ListView l, View v, int position, long id)
        {
            base.OnListItemClick(l, v, position, id);
            if (m_clickManager == null)
            {
                m_clickManager = new ListViewClickManager(TConverting.GetCurrentDT(), v, this);
                (new System.Threading.Thread(m_clickManager.Go)).Start();
            }
            else
            {
                m_clickManager.HandleAnotherClick(v);
            }
        }

        /// <summary>
        /// This method may be called off the UI thread, so the menu is opened through
        /// RunOnActivityThread. Opening is skipped if the activity is finishing or paused.
        /// m_clickManager is cleared in finally, after OpenContextMenu; OnCreateContextMenu adds
        /// items only while it is still set.
        /// </summary>
        public void RespondToSingleClick(View v)
        {
            if (v != null)
            {
                ActivitySupport.RunOnActivityThread(this, () =>
                {
                    try
                    {
                        if (!this.IsFinishing && !this.IsPaused)
                        {
                            OpenContextMenu(v);
                        }
                    }
                    catch (Exception ex)
                    {
                        Connect.Common.AlertHandler.SendAlert(5974, "A problem occurred responding to a single click", ex, Connect.Common.AlertHandler.AlertCriticality.ErrorCritical);
                    }
                    finally
                    {
                        m_clickManager = null;
                    }
                });
            }
            else
            {
                Log.WriteLog("Could not respond to single click - the view was null", ELogType.ERROR);
                // Clearing the manager here lets the next click start a fresh one even though
                // nothing was shown.
                m_clickManager = null;
            }
        }

        public void RespondToDoubleClick(View v)
        {
            if (v != null)
            {
                ActivitySupport.RunOnActivityThread(this, () =>
                {
                    try
                    {
                        // The row position comes from the clicked view, so Edit works on the row
                        // that was double-clicked.
                        m_selectedIndex = ListView.GetPositionForView(v);
                        Edit();
                    }
                    catch (Exception ex)
                    {
                        Connect.Common.AlertHandler.SendAlert(5975, "A problem occurred responding to a double click", ex, Connect.Common.AlertHandler.AlertCriticality.ErrorCritical);
                    }
                    finally
                    {
                        m_clickManager = null;
                    }
                });
            }
            else
            {
                Log.WriteLog("Could not respond to double click - the view was null", ELogType.ERROR);
                m_clickManager = null;
            }
        }

        /// <summary>
        /// For each item, looks up the task by contract and item code. A found task with a non-zero
        /// CustVal1 sets the item's DSPRate; otherwise the item keeps its current rate.
        /// </summary>
        private void CheckDSPs()
        {
            foreach (TemplateControlTaskListItem item in m_taskList.Items)
            {
                Connect.JobLibrary.Task task = Aldator.Connect.JobLibrary.Task.LoadFromDatabase(m_contract, item.Code);
                if (task != null)
                {
                    double dsp = (task != null) ? task.CustVal1 : 0;
                    if (dsp != 0)
                    {
                        item.DSPRate = dsp;
                    }
                }
            }
        }

        /// <summary>
        /// Available is VariationLimit reduced by VariationLimitAdjustment percent, plus the unused
        /// DSP value of completed tasks not added on the handheld. Claimed is the DSP value of the
        /// done quantities on tasks added on the handheld. Example: a limit of 150 and an
        /// adjustment of 27 give 150 × 0.73 = 109.50. A completed row needing 5 with 3 done at rate
        /// 4 adds 8, giving 117.50. An added row with 2 done at rate 10 claims 20.00.
        /// </summary>
        private void PopulateDSP()
        {
            if (!m_dspSupported)
            {
                return;
            }

            double claimed = 0;
            double available = TasksSupport.Instance.GetSettingValueDouble("VariationLimit", 150);

            double variationLimitAdjustment = TasksSupport.Instance.GetSettingValueDouble("VariationLimitAdjustment", 27);
            double editableAvailable = available * (1 - (variationLimitAdjustment / 100));

            foreach (TemplateControlTaskListItem item in m_taskList.Items)
            {
                if (item.AddedOnHH)
                {
                    claimed += item.DoneQty * item.DSPRate;
                }
                else if (item.Complete)
                {
                    editableAvailable += (item.DSPRate * (item.RequiredQty - item.DoneQty));
                }
            }

            m_available.SetText("Available: " + editableAvailable.ToString("0.00"), TextView.BufferType.Normal);
            m_claimed.SetText("Claimed " + claimed.ToString("0.00"), TextView.BufferType.Normal);
            // Claimed turns red only when it exceeds available, for example 120.00 claimed against
            // 117.50.
            m_claimed.SetTextColor((claimed > editableAvailable) ? Color.Red : Color.Black);
        }

        /// <summary>
        /// Sums VATTotal and NETTotal over recharged items only. Example: one item with net 10 and
        /// VAT 2 shows "Recharge of £12.00 (£10.00 + £2.00 VAT)". With no recharged items the text
        /// is "No recharges".
        /// </summary>
        private void PopulateRecharge()
        {
            if (!m_displayRechargeCost)
            {
                return;
            }

            List<TemplateControlTaskListItem> rechargedTasks = (m_taskList.Items.Where((i) => { return i.Recharged; }).ToList());
            StringBuilder rechargeText = new StringBuilder();

            if (rechargedTasks.Count == 0)
            {
                rechargeText.Append("No recharges");
               }
            else
            { 
                double vat = rechargedTasks.Sum((i) => { return i.VATTotal; });
                double net = rechargedTasks.Sum((i) => { return i.NETTotal; });
                double cost = vat + net;
                rechargeText.Append("Recharge of £" + cost.ToString("0.00"));
                rechargeText.Append(" (£" + net.ToString("0.00") + " + £" + vat.ToString("0.00") + " VAT)");
            }

            m_rechargeTV.SetText(rechargeText.ToString(), TextView.BufferType.Normal);
        }
    
        /// <summary>
        /// The menu is built only after a successful OnCreate and when controls are enabled. The
        /// Done item is then enabled only while some task is incomplete.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                if (m_dataLoaded  && m_enableControls)
                {
                    MenuInflater inflater = new MenuInflater(this);
                    inflater.Inflate(Resource.Menu.tokyo_task_list_menu, menu);
                    m_doneMenuItem = menu.FindItem(Resource.Id.tokyo_mne_task_list_done);
                    ControlDoneMenuItem();
                }
            }
            catch (Exception ex)
            {
                Connect.Common.AlertHandler.SendAlert(6237, "A problem occurred in OnCreateOptionsMenu in JobTasks", ex, Connect.Common.AlertHandler.AlertCriticality.ErrorCritical);
            }
            return base.OnCreateOptionsMenu(menu);

        }

        /// <summary>
        /// Records the row in m_selectedIndex for the chosen action. It adds Edit (id 1) for any
        /// row in range, and Delete (id 2) only for incomplete tasks added on the handheld. Nothing
        /// is added unless controls are enabled and a click manager is active.
        /// </summary>
        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            if (m_enableControls && m_clickManager != null)
            {
                    AdapterView.AdapterContextMenuInfo info = (AdapterView.AdapterContextMenuInfo)menuInfo;
                    m_selectedIndex = info.Position;
                    if (m_selectedIndex >= 0 && m_selectedIndex < m_taskList.Items.Count)
                    {
                        TemplateControlTaskListItem item = m_taskList.Items[m_selectedIndex];
                        base.OnCreateContextMenu(menu, v, menuInfo);
                        Java.Lang.ICharSequence edit = new Java.Lang.String("Edit");
                        menu.Add(0, 1, 0, edit);
                        if (!item.Complete && item.AddedOnHH)
                        {
                            Java.Lang.ICharSequence delte = new Java.Lang.String("Delete");
                            menu.Add(0, 2, 0, delte);
                        }
                    }
            }
        }
    
        /// <summary>
        /// Ids 1 and 2 are the context menu items added in OnCreateContextMenu. The other ids come
        /// from the inflated options menu.
        /// </summary>
        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            if (item.ItemId == Resource.Id.tokyo_mni_tasks_add)
            {
                Add();
            }
            else if (item.ItemId == Resource.Id.tokyo_mne_task_list_done)
            {
                SetAllAsDone();
            }
            else if (item.ItemId == 1) // edit
            {
                Edit();
            }
            else if (item.ItemId == 2) // delete
            {
                Delete();
            }
            return base.OnMenuItemSelected(featureId, item);
        }

        /// <summary>
        /// Saves the loaded job's XML to the database after the default back handling, so changes
        /// made on this screen persist. If no job is loaded, the failure is only logged.
        /// </summary>
        public override void OnBackPressed()
        {
            base.OnBackPressed();

            JobTemplateFormDataContainer jobContainer = JobTemplateForm.DataList.GetDataForGivenJob(m_jobId);
            if (jobContainer != null && jobContainer.LoadedJob != null)
            {
                JobList.SaveXMLToDatabase(m_jobId, jobContainer.LoadedJob.WriteToXML());
            }
            else
            {
                Log.WriteLog("Could not save the tasks in OnBackPressed, the job data was null", ELogType.ERROR);
            }
        }

        private void HighlightView(View view)
        {
            if (m_previouslyHighlightedView != null)
            {
                m_previouslyHighlightedView.SetBackgroundColor(Color.White);
                m_previouslyHighlightedView = null;
            }

            view.SetBackgroundColor(Color.Gray);

            m_previouslyHighlightedView = view;
        }

        /// <summary>
        /// Asks for confirmation only when at least one task is incomplete; otherwise nothing
        /// happens.
        /// </summary>
        private void SetAllAsDone()
        {
            if (GetNoOfUndoneTasks() > 0)
            {
                AndroidDialogBox.ShowDialogBox(this, "Set All Tasks as Done?", "This will set all uncomplete tasks as done. Do you wish to proceed?", "Yes", "No", UserChoseToSetTasksAsComplete);
            }
        }

        /// <summary>
        /// Counts incomplete items in the job container's task list rather than in m_taskList. It
        /// returns 0 when the data list or the loaded job is missing.
        /// </summary>
        private int GetNoOfUndoneTasks()
        {
            int noUndone = 0;
            if (JobTemplateForm.DataList != null)
            {
                JobTemplateFormDataContainer jobContainer = JobTemplateForm.DataList.GetDataForGivenJob(m_jobId, true);
                if (jobContainer != null && jobContainer.LoadedJob != null)
                {
                    foreach (TemplateControlTaskListItem item in jobContainer.LoadedJob.TemplateControlTaskList.Items)
                    {
                        if (!item.Complete)
                        {
                            noUndone++;
                        }
                    }
                }
            }
            return noUndone;
        }

        private void UserChoseToSetTasksAsComplete(object sender, DialogClickEventArgs e)
        {
            SetAllTasksAsComplete();
        }

        /// <summary>
        /// Marks each incomplete item done with its full required quantity and the current time,
        /// saves the job XML, then closes the screen. Finish runs even when no job was loaded, in
        /// which case nothing is saved.
        /// </summary>
        private void SetAllTasksAsComplete()
        {
            JobTemplateFormDataContainer jobContainer = JobTemplateForm.DataList.GetDataForGivenJob(m_jobId, true);
            if (jobContainer != null && jobContainer.LoadedJob != null)
            {
                foreach (TemplateControlTaskListItem item in jobContainer.LoadedJob.TemplateControlTaskList.Items)
                {
                    if (!item.Complete)
                    {
                        item.DoneQty = item.RequiredQty;
                        item.DoneDT = TConverting.GetCurrentDT();
                        item.Complete = true;
                    }
                }
                Connect.JobLibrary.JobData.JobList.SaveXMLToDatabase(m_jobId, jobContainer.LoadedJob.WriteToXML());
            }

            // Close this screen
            this.Finish();
        }
                
        #region Tasks

        /// <summary>
        /// Removes the row from the in-memory list and rebuilds the adapter. Nothing is written to
        /// the database at this point.
        /// </summary>
        private void Delete()
        {
            if (m_selectedIndex >= 0 && m_selectedIndex < m_taskList.Items.Count)
            {
                m_taskList.Items.RemoveAt(m_selectedIndex);
                ListAdapter = new TaskListAdapter(this, m_taskList.Items);
            }
        }

        /// <summary>
        /// Puts the selected item in ObjectStorer and opens TaskAdd in edit mode with its guid.
        /// m_isAddMode is set to false even when no row is selected, so a later result is handled
        /// as an edit.
        /// </summary>
        private void Edit()
        {
            m_isAddMode = false;
            if (m_selectedIndex >= 0 && m_selectedIndex < m_taskList.Items.Count)
            {
                TemplateControlTaskListItem item = m_taskList.Items[m_selectedIndex];
                m_editTaskGuid = ObjectStorer.AddData(item);
                
                Intent intent = new Intent();
                intent.SetClass(this, typeof(TaskAdd));
                Bundle extras = new Bundle();
                extras.PutString("taskmode", "edit");
                extras.PutString("guid", m_editTaskGuid);
                extras.PutString("contract", m_contract);
                extras.PutBoolean("hidedoneqty", false);
                extras.PutBoolean("rechargeavailable", m_rechargeAvailable);
                extras.PutBoolean("enablecontrols", m_enableControls);
                intent.PutExtras(extras);
                StartActivityForResult(intent, 2);
            }
        }

        /// <summary>
        /// Opens TaskLookup to pick a new task. Because m_isAddMode is true, the result is appended
        /// in OnActivityResult.
        /// </summary>
        private void Add()
        {
            m_isAddMode = true;

            Intent intent = new Intent();
            Bundle extra = new Bundle();
            extra.PutString("taskmode", "new");
            extra.PutBoolean("ischangemode", false);
            extra.PutString("contract", m_contract);
            extra.PutBoolean("hidedoneqty", false);
            extra.PutBoolean("rechargeavailable", m_rechargeAvailable);

            intent.PutExtras(extra);
            intent.SetClass(this, typeof(TaskLookup));
            StartActivityForResult(intent, 100);
        }

        private XmlNode GetTasksXmlFromDb()
        {
            XmlDocument xDoc = null;
            return GetTasksXmlFromDb(out xDoc);
        }

        private XmlNode GetTasksXmlFromDb(out XmlDocument xDoc)
        {
            xDoc = new XmlDocument();
            string sql = "SELECT jobxml FROM jobs WHERE id = " + DatabaseSQLite.Sanitize(m_jobId);
            System.Data.DataTable dt = DatabaseSQLite.ExecuteQuery(Connect.Common.TSetupBase.Database.SystemDatabase.ConnectionString, sql);
            if (dt.Rows.Count > 0)
            {
                string jobXML = dt.Rows[0]["jobxml"].ToString();
                xDoc.InnerXml = jobXML;

                List<XmlNode> actionNodes = XMLFuncs.FindNodes("tasks", xDoc.ChildNodes);
                foreach (XmlNode tasklist in actionNodes)
                {
                    if (XMLFuncs.FindAttributeValue("type", tasklist, "").ToLower() == "tasklist")
                    {
                        return tasklist;
                    }
                }
            }
            return null;
        }

        private void SaveToDB()
        {
            XmlDocument xDoc;
            XmlNode tasksListNode = GetTasksXmlFromDb(out xDoc);
            if (tasksListNode != null)
            {
                tasksListNode.FirstChild.RemoveAll();
                foreach (TemplateControlTaskListItem item in m_taskList.Items)
                {
                    tasksListNode.FirstChild.AppendChild(item.SaveXML(xDoc));
                }

                string sql = "UPDATE jobs SET jobxml = '" + DatabaseSQLite.Sanitize(xDoc.InnerXml) + "' WHERE id = " + DatabaseSQLite.Sanitize(m_jobId);
                DatabaseSQLite.ExecuteNonQuery(Connect.Common.TSetupBase.Database.SystemDatabase.ConnectionString, sql);
            }
        }
        #endregion

        /// <summary>
        /// Handles results from both TaskLookup and TaskAdd without checking the request code. The
        /// returned guid is exchanged for the item in ObjectStorer, m_isAddMode picks add or
        /// replace, and the DSP and recharge totals are recomputed.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            try
            {
                if (resultCode == Result.Ok)
                {
                    string item_guid = data.GetStringExtra("guid");
                    if (item_guid == null || item_guid == "")
                    {
                        Log.WriteLog("Exiting JobTasks.OnActivityResult as guid is not set", ELogType.ERROR);
                        return;
                    }

                    TemplateControlTaskListItem item = GetDataFromGUID(item_guid);
                    if (item == null)
                    {
                        Log.WriteLog("Exiting JobTasks.OnActivityResult as TemplateControlTaskListItem is null", ELogType.ERROR);
                        return;
                    }
                    if (!CheckTasksList())
                    {
                        return;
                    }
                    if (m_isAddMode)
                    {
                        ProcessAddTask(item);
                    }
                    else
                    {
                        ProcessEditTask(item);
                    }
                    PopulateDSP();
                    PopulateRecharge();
                }
                else if (resultCode == Result.Canceled && data != null && data.GetBooleanExtra("datalost", false))
                {
                    Toast.MakeText(this, "Could not retrieve the task. Please try and edit the task again", ToastLength.Long).Show();
                }
            }
            catch (Exception ex)
            {
                Connect.Common.AlertHandler.SendAlert(5883, "A problem occurred processing an activity result in the job tasks", ex, Connect.Common.AlertHandler.AlertCriticality.ErrorCritical);
            }
            finally
            {
                // Runs on every path, including the early returns, so the item stored by Edit is
                // removed once the result is handled.
                if (m_editTaskGuid != null)
                {
                    ObjectStorer.RemoveData(m_editTaskGuid);
                    m_editTaskGuid = null;
                }
            }

        }

        /// <summary>
        /// Returns false, with a toast and an alert, when the list or its items are null. This
        /// stops OnActivityResult before it adds or replaces anything.
        /// </summary>
        private bool CheckTasksList()
        {
            bool result;
            if (m_taskList == null)
            {
                result = false;
                Toast.MakeText(this, "A problem occurred saving the task. Please contact support.", ToastLength.Long).Show();
                AlertHandler.SendAlert(6069, "The task list was null after adding / editing a task", AlertHandler.AlertCriticality.ErrorCritical);
            }
            else
            {
                if (m_taskList.Items == null)
                {
                    result = false;
                    Toast.MakeText(this, "A problem occurred saving the task. Please contact support.", ToastLength.Long).Show();
                    AlertHandler.SendAlert(6070, "The task list items were null after adding / editing a task", AlertHandler.AlertCriticality.ErrorCritical);
                }
                else
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// The stored object is removed right after it is read. A null result is shown to the user,
        /// logged, and still returned as null.
        /// </summary>
        private TemplateControlTaskListItem GetDataFromGUID(string guid)
        {
            TemplateControlTaskListItem item = ObjectStorer.GetData<TemplateControlTaskListItem>(guid);
            ObjectStorer.RemoveData(guid);
            if (item == null)
            {
                Toast.MakeText(this, "There was a problem with the data. Please try again", ToastLength.Long).Show();
                Log.WriteLog("There was a problem with the [" + ComponentName + "] data in the method [" + System.Reflection.MethodBase.GetCurrentMethod().Name + "]", ELogType.CRITICAL);
            }
            return item;
        }

        private void ProcessAddTask(TemplateControlTaskListItem item)
        {
            m_taskList.Items.Add(item);
            ListAdapter = new TaskListAdapter(this, m_taskList.Items);
            // The Done menu item is checked again because the new task may be incomplete.
            ControlDoneMenuItem();
        }

        /// <summary>
        /// Replaces the row chosen before Edit, so it relies on m_selectedIndex being unchanged
        /// since then. An index out of range means the returned item is ignored.
        /// </summary>
        private void ProcessEditTask(TemplateControlTaskListItem item)
        {
            if (m_selectedIndex >= 0 && m_selectedIndex < m_taskList.Items.Count)
            {
                m_taskList.Items[m_selectedIndex] = item;
                ListAdapter = new TaskListAdapter(this, m_taskList.Items);
            }
        }

        /// <summary>
        /// Enables the Done item only while GetNoOfUndoneTasks is above zero. If the menu has not
        /// been built yet, it logs instead.
        /// </summary>
        private void ControlDoneMenuItem()
        {
            if (m_doneMenuItem != null)
            {
                if (GetNoOfUndoneTasks() == 0)
                {
                    m_doneMenuItem.SetEnabled(false);
                }
                else
                {
                    m_doneMenuItem.SetEnabled(true);
                }
            }
            else
            {
                Log.WriteLog("Could not set the controldonemenuitem in jobtasks as it was null", ELogType.ERROR);
            }
        }

    }
}
