/*
 * Lets the user pick a task from the tasks table. The list can be filtered by description or code
 * text, by one task type chosen from the options menu and, where enabled, by contract. Every
 * filter change rebuilds a SQL query in GetSQLQuery and runs it in PopulateData, which replaces
 * both the item list and the adapter. Clicking a row highlights it and stores the selection. OK
 * then either returns the code and description to the caller in change mode, or opens TaskAdd and
 * passes its result back before finishing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Android.Widget;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary;
using Aldator.ConnectMobile4.Support;
using Android.Views;
using Android.Views.InputMethods;
using Android.App;
using Xamarin.Essentials;
using System.Data;
using System.Text;

namespace Aldator.ConnectMobile4.JobActivities.Tasks
{
    [Activity(Label = "Choose a Task")]
    public class TaskLookup : BaseListActivity
    {
        protected List<TaskLookUpItem> m_tasks;
        private TaskLookUpItem m_selectedItem;
        private EditText m_filter;
        private ImageView m_searchImageView;
        public bool IsChangeMode;
        private bool m_hidedoneqty;
        private bool m_isSurveyControlTask;
        private bool m_rechargeAvailable;
        private IMenuItem m_descriptionMenuItem;
        private IMenuItem m_codeMenuItem;
        private List<TaskTypeMenuItem> m_TaskTypeItems;

        public LinearLayout m_previouslyHighlightedView;
        private TaskLookUpListAdapter m_taskListAdapter;
        private bool m_isForTaskList = true;
        private string m_contract = "";
        private bool m_searchByDescription = true;


        public TaskLookup()
        {
            // With this set, OnCreate exits early whenever app storage reports a job data reset.
            IsJobDataLoaded = true;
        }

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);

                SetContentView(Resource.Layout.TaskLookup);

                // Finishes before reading extras or building the list, so nothing is queried when
                // the cached job data is gone.
                if (IsJobDataLoaded && AppStorage.GetAppStorageInstance().JobDataReset)
                {
                    Log.WriteLog("Exiting activity [" + this.ComponentName.ClassName + "] as cache has been reset and job data is not present");
                    this.Finish();
                    return;
                }
                
                IsChangeMode = Intent.Extras.GetBoolean("ischangemode");
                m_contract = Intent.GetStringExtra("contract");
                // An empty contract falls back to the user's company ID, which GetSQLQuery may
                // then use as the contract filter and which is passed on to TaskAdd.
                if (m_contract == "") { m_contract = TSetupBase.User.CompanyID; }
                // The list itself does not use these flags; they are kept only to be forwarded to
                // TaskAdd in bOk_Click.
                m_isForTaskList = Intent.GetBooleanExtra("istask",true);
                m_rechargeAvailable = Intent.GetBooleanExtra("rechargeavailable", false);
                m_hidedoneqty = Intent.GetBooleanExtra("hidedoneqty", false);
                m_isSurveyControlTask = Intent.GetBooleanExtra("issurveycontroltask",false);

                m_filter = FindViewById<EditText>(Resource.Id.taskFilter);
                ViewSupport.AddBorderToView(m_filter, this);
                m_searchImageView = FindViewById<ImageView>(Resource.Id.searchImageView);
                m_searchImageView.Click += new EventHandler(m_searchImageView_Click);

                var bOk = FindViewById<Button>(Resource.Id.bTaskOk);
                bOk.Click += new EventHandler(bOk_Click);

                // At this point m_TaskTypeItems is still null, so the first list has no task type
                // condition, only the text filter and contract.
                PopulateData();

                ListView.FastScrollEnabled = true;
                ListView.FastScrollAlwaysVisible = true;
                ListView.ItemClick += ListView_ItemClick;                
                ListView.FocusChange += ListView_FocusChange;
                                
                // AdjustNothing keeps the window from resizing when the soft keyboard appears.
                Window.SetSoftInputMode(SoftInput.AdjustNothing);
                // ArrangeImageView is posted rather than called directly, because m_filter has no
                // measured Height until layout has run.
                m_searchImageView.Post(ArrangeImageView);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert("An error occuring in TaskLookup.OnCreate", ex);
            }
        }

        /// <summary>
        /// Tapping the magnifier hides the keyboard if any view has focus, then reruns the query
        /// with the current filter text.
        /// </summary>
        private void m_searchImageView_Click(object sender, EventArgs e)
        {
            try
            {
                InputMethodManager inputManager = (InputMethodManager)GetSystemService(InputMethodService);
                View v2 = this.CurrentFocus;
                if (v2 != null)
                {
                    inputManager.HideSoftInputFromWindow(v2.WindowToken, HideSoftInputFlags.NotAlways);
                }

                PopulateData();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert("An error occuring in TaskLookup.m_searchImageView_Click", ex);
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                // Ids 0 and 1 are the two search modes; OnMenuItemSelected switches between them
                // by moving the "√" mark from one title to the other.
                m_descriptionMenuItem = menu.Add(0, 0, 0, "√ Search by Description");
                m_descriptionMenuItem.SetShowAsAction(ShowAsAction.WithText);
                m_codeMenuItem = menu.Add(0, 1, 0, "Search by Code");
                m_codeMenuItem.SetShowAsAction(ShowAsAction.WithText);
                m_TaskTypeItems = new List<TaskTypeMenuItem>();
                var taskTypes = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, "SELECT DISTINCT tasktype FROM tasks");
                // Task type entries are added only when the tasks table holds more than one
                // distinct type. Each gets id 2 plus its row index, in group 1, so three types get
                // ids 2, 3 and 4 and never clash with the search-mode ids.
                if (taskTypes.Rows.Count > 1)
                {
                    foreach (DataRow row in taskTypes.Rows)
                    {
                        var taskType = row["tasktype"].ToString();
                        var item = new TaskTypeMenuItem()
                        {
                            TaskTypeName = taskType,
                            MenuName = "Only " + taskType
                        };
                        var menuItem = menu.Add(1, 2 + taskTypes.Rows.IndexOf(row), 0, item.MenuName);
                        menuItem.SetShowAsAction(ShowAsAction.WithText);
                        item.MenuItem = menuItem;
                        m_TaskTypeItems.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert("An error occuring in TaskLookup.OnCreateOptionsMenu", ex);
            }
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            try
            {
                // Every menu choice, even picking the current search mode again, ends in
                // PopulateData, so the list always matches the new settings.
                if (item.ItemId == 0)
                {
                    m_descriptionMenuItem.SetTitle("√ Search by Description");
                    m_codeMenuItem.SetTitle("Search by Code");
                    m_searchByDescription = true;
                }
                else if (item.ItemId == 1)
                {
                    m_descriptionMenuItem.SetTitle("Search by Description");
                    m_codeMenuItem.SetTitle("√ Search by Code");
                    m_searchByDescription = false;
                }
                else if (m_TaskTypeItems != null)
                {

                    // The current type is cleared first, so picking it again leaves no type
                    // selected, while picking another moves the selection. With "Only A" checked,
                    // tapping it again removes the check and the tasktype condition; tapping "Only
                    // B" checks B instead. An id not in the list just clears the current type.
                    var currentlySelected = m_TaskTypeItems.SingleOrDefault(i => i.Selected);
                    if (currentlySelected != null)
                    {
                        currentlySelected.SetSelected(false);
                    }

                    var selectedMenuItem = m_TaskTypeItems.SingleOrDefault(i => i.MenuItem.ItemId == item.ItemId);
                    if (selectedMenuItem != null)
                    {
                        if (currentlySelected == null || selectedMenuItem.MenuItem.ItemId != currentlySelected.MenuItem.ItemId) //are they different
                        {
                            selectedMenuItem.SetSelected(true);
                        }
                    }
                }
                PopulateData();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert("An error occuring in TaskLookup.OnMenuItemSelected", ex);
            }
            return base.OnMenuItemSelected(featureId, item);
        }

        private void ArrangeImageView()
        {
            // For a filter 100 px high on a 1080 px wide screen, the icon becomes 100 by 100 px.
            // The filter becomes (1080 - 100) * 0.85 = 833 px wide, with a 10 px right margin.
            var filterHeight = m_filter.Height;
          
            m_searchImageView.LayoutParameters = new LinearLayout.LayoutParams(filterHeight, filterHeight);
            m_searchImageView.SetImageResource(Resource.Drawable.actionbar_magnifier);

            var size = ViewSupport.GetScreenSizePixels(this);
            var filterLayout = new LinearLayout.LayoutParams((int)((size.Width - filterHeight)*0.85), filterHeight);
            filterLayout.SetMargins(0,0,10,0);
            m_filter.LayoutParameters = filterLayout;
        }

        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            try
            {
                base.OnRestoreInstanceState(savedInstanceState);
                if (m_filter.Text != "")
                {
                    PopulateData(); //refilter list if user navigates back to activity, this refreshes the list and removes the saved state (highlighted lists are preserved)          
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert("An error occuring in TaskLookup.OnRestoreInstanceState", ex);
            }
        }

        private void codeFilter_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            ControlSIP(e.HasFocus);
        }

        void ListView_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            if (e.HasFocus) //if list view has focus hide SIP
            {
                SipManager.HideSIP(this, m_filter.WindowToken);
            }
        }

        void m_filter_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            ControlSIP(e.HasFocus);
        }

        private void ControlSIP(bool showSip)
        {
            if (showSip)
            {
                Window.SetSoftInputMode(SoftInput.StateVisible);
                SipManager.DisplaySIP(this, m_filter.WindowToken);
            }
            else
            {
                SipManager.HideSIP(this, m_filter.WindowToken);
            }

        }

        private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // e.Position indexes m_tasks directly, which works because PopulateData built the
            // adapter on this same list.
            SipManager.HideSIP(this, m_filter.WindowToken);
            m_selectedItem = m_tasks[e.Position];

            HighlightView(e.View, e.Position);
        }

        private void HighlightView(View view, int position)
        {
            var clickedView = (LinearLayout)view;        
            // Setting the adapter index makes GetView draw this row gray again when it is rebuilt
            // during scrolling; painting it directly below gives immediate feedback for the row on
            // screen.
            m_taskListAdapter.HighlightedIndex = position;

            // The previous row, whether it was recorded here or by GetView, is painted white
            // before the new one is painted gray.
            if (m_previouslyHighlightedView != null)
            {
                //reset color
                m_previouslyHighlightedView.SetBackgroundColor(Color.White);
                view.Tag = "N"; //set to not highlighted
                m_previouslyHighlightedView = null;
            }

            //highlight clicked text
            clickedView.SetBackgroundColor(Color.Gray);
            view.Tag = "Y"; //set highlighted

            m_previouslyHighlightedView = clickedView;
        }

        private void PopulateData()
        {
            var sql = GetSQLQuery(m_filter.Text);
            var dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
            m_tasks = TaskLookUpItem.LoadListFromTable(dt);

            // A new adapter is created each time, so its highlighted index starts at -1 and no row
            // is highlighted after a refilter.
            m_taskListAdapter = new TaskLookUpListAdapter(this, m_tasks);
            ListAdapter = m_taskListAdapter;
        }

        /// <summary>
        /// Returns " WHERE " on the first call after Reset and " AND " on each later call, so
        /// conditions can be appended in any combination. Its state is static, so it is shared by
        /// all TaskLookup instances and holds only between a Reset and the end of the same
        /// GetSQLQuery call.
        /// </summary>
        private static class ConditionPrefix
        {
            private static bool first = true;
            public static string GetNext()
            {
                if (first)
                {
                    first = false;
                    return " WHERE ";
                }
                return " AND ";
            }

            public static void Reset()
            {
                first = true;
            }

            /// <summary>
            /// True once GetNext has been called since the last Reset, meaning at least one
            /// condition was appended.
            /// </summary>
            public static bool HasConditions
            {
                get { return !first; }
            }
        }

        string GetSQLQuery(string filterText)
        {
            ConditionPrefix.Reset();
            StringBuilder sql = new StringBuilder();

            // Aliasing code as _id gives the column name that TaskLookUpItem.LoadListFromTable
            // reads. Example, with values shown before DatabaseSQLite.Sanitize: filter "ab" in
            // description mode, type "X" selected and the contract filter off give SELECT code
            // _id, description FROM tasks WHERE description like '%ab%' AND tasktype = 'X' COLLATE
            // NOCASE ORDER BY code.
            sql.Append("SELECT code _id, description FROM tasks ");
            if (filterText != "")
            {
                sql.Append(ConditionPrefix.GetNext());
                AppendFilterToQuery(filterText, sql);
            }
            if (m_TaskTypeItems != null)
            {
                var taskTypeMenuItem = m_TaskTypeItems.SingleOrDefault(i => i.Selected);
                if (taskTypeMenuItem != null)
                {
                    sql.Append(ConditionPrefix.GetNext());
                    sql.Append(" tasktype = '");
                    sql.Append(DatabaseSQLite.Sanitize(taskTypeMenuItem.TaskTypeName));
                    sql.Append("' ");
                }
            }
            // The contract condition is added only when Task.IsContractFilterEnabled allows it for
            // this contract, which may be the company ID fallback from OnCreate.
            if (Task.IsContractFilterEnabled(m_contract))
            {
                sql.Append(ConditionPrefix.GetNext());
                sql.Append(" contract='");
                sql.Append(DatabaseSQLite.Sanitize(m_contract));
                sql.Append("' ");
            }
            // COLLATE NOCASE follows whichever condition came last, so it only affects that one
            // comparison. If there are no conditions, it is left out.
            if (ConditionPrefix.HasConditions)
            {
                sql.Append(" COLLATE NOCASE");
            }
            sql.Append(" ORDER BY code");
            return sql.ToString();
        }

        /// <summary>
        /// Description search matches the text anywhere (%text%), while code search matches only
        /// codes that start with it (text%). For example, "01" finds the description "Room 01", but
        /// a code search for "01" skips "P01".
        /// </summary>
        private void AppendFilterToQuery(string filterText, StringBuilder sql)
        {
            if (m_searchByDescription)
            {
                sql.Append("description like '%");
                sql.Append(DatabaseSQLite.Sanitize(filterText));
                sql.Append("%'");
            } else
            {
                sql.Append("code like '");
                sql.Append(DatabaseSQLite.Sanitize(filterText));
                sql.Append("%'");
            }
        }

        public override void OnBackPressed()
        {
            try
            {
                // A cancelled result with an empty intent tells the caller nothing was chosen.
                Intent returnIntent = new Intent();
                SetResult(Result.Canceled, returnIntent);
                Finish();
                IsChangeMode = false;
                base.OnBackPressed();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert("An error occuring in TaskLookup.OnBackPressed", ex);
            }
        }

        /// <summary>
        /// SetSelected keeps the menu entry's check mark in step with Selected, so selection is
        /// changed only through it, and MenuItem must be assigned before its first call.
        /// </summary>
        private class TaskTypeMenuItem
        {
            public string TaskTypeName { get; set; }
            public string MenuName { get; set; }
            public bool Selected { get; private set; }
            public IMenuItem MenuItem { get; set; }
            public void SetSelected(bool selected)
            {
                Selected = selected;
                MenuItem.SetTitle(selected ? "√ " + MenuName : MenuName);
            }
        }

        private void bOk_Click(object sender, EventArgs e)
        {
            try
            {
                if (m_selectedItem == null)
                {
                    MessageBox.Show("Please choose an item!");
                    return;
                }
                // In change mode the chosen code and description go straight back to the caller.
                // Otherwise TaskAdd is opened in "add" mode with the selection and the flags saved
                // in OnCreate, and its result is handled in OnActivityResult.
                if (IsChangeMode)
                {
                    Intent returnIntent = new Intent();
                    Bundle b = new Bundle();
                    b.PutString("code", m_selectedItem.Code);
                    b.PutString("description", m_selectedItem.Description);
                    returnIntent.PutExtras(b);
                    SetResult(Result.Ok, returnIntent);
                    IsChangeMode = false;
                    Finish();
                }
                else
                {                 
                    Intent intent = new Intent();
                    intent.SetClass(this, typeof(TaskAdd));
                    Bundle b = new Bundle();
                    b.PutString("taskmode", "add");
                    b.PutString("selectedtask", m_selectedItem.Code);
                    b.PutString("selecteddescription", m_selectedItem.Description);
                    b.PutString("contract", m_contract);
                    b.PutBoolean("istask", m_isForTaskList);
                    b.PutBoolean("hidedoneqty", m_hidedoneqty);
                    b.PutBoolean("rechargeavailable", m_rechargeAvailable);
                    b.PutBoolean("enablecontrols", true); //When it is a return item, it is readonly is already set to false, so add will use this. 
                    b.PutBoolean("issurveycontroltask",m_isSurveyControlTask);
                    intent.PutExtras(b);
                    StartActivityForResult(intent, (int)ACTIVITIES.ACTIVITY_TASKLOOKUP_ADD);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert("An error occuring in TaskLookup.bOk_click", ex);
            }
        }


        /// <summary>
        /// Whatever the request code, the lookup finishes once the started activity returns. It
        /// passes on either the cancellation or the "guid" extra, so the caller receives TaskAdd's
        /// result as if it came from this activity.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            try
            {
                Intent returnIntent = new Intent();

                if (resultCode == Result.Canceled)
                {
                    SetResult(Result.Canceled, returnIntent);
                }
                else
                {
                    var resultGuid = data.GetStringExtra("guid");
                    Bundle b = new Bundle();
                    b.PutString("guid", resultGuid);
                    returnIntent.PutExtras(b);
                    SetResult(Result.Ok, returnIntent);
                }
                Finish();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert("An error occuring in TaskLookup.OnActivityResult", ex);
            }
        }
    }
}
