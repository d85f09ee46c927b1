/*
 * Lists the activities stored in the local SQLite activities table and lets the user highlight
 * rows, edit or delete one through a long-press menu, filter by template through the options menu,
 * and send the highlighted ones to the server. ActivitiesList holds the screen state and calls the
 * static ActivitiesManager for every load, update and delete. After each change the screen reloads
 * the full list from the database and builds a new ActivityListAdapter, which also clears any
 * highlights. m_clickedID carries the long-pressed activity's ID from the context menu into the
 * edit and delete callbacks, and it is kept in shared preferences so it survives the screen being
 * recreated.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Preferences;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.Activity;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Activity;
using Aldator.Connect.JobLibrary.EventsArchive;
using Aldator.ConnectMobile4.Daily_Records.Events;
using Aldator.ConnectMobile4.Templates.TemplateForms;

namespace Aldator.ConnectMobile4.Activities
{
    [Activity(Label = "Activities")]
    public class ActivitiesList : BaseListActivity
    {
        /// <summary>
        /// ID of the long-pressed activity, not its row position; -1 means none. It is set in
        /// OnCreateContextMenu, restored by LoadSelectedIndex, and reset to -1 after a delete or
        /// any edit result.
        /// </summary>
        int m_clickedID = -1;
        List<IMenuItem> m_activityMenuItems = new List<IMenuItem>();
        List<ConnectActivity> m_activities;
        ActivityListAdapter m_activityListAdapter;
        /// <summary>
        /// An empty string shows all activities; any other value must exactly equal a TemplateName
        /// for PopulateListView to match it.
        /// </summary>
        string m_templateFilter = "";
        /// <summary>
        /// OnResume only calls SetMenuItemVisibility once this is set. An earlier call would fill
        /// m_filteredTemplates, and the call in OnCreateOptionsMenu would then return early without
        /// setting the visibility of the new items.
        /// </summary>
        bool m_hasMenuBeenCreated;
        /// <summary>
        /// The distinct template names seen on the last visibility check; SetMenuItemVisibility
        /// compares only their count.
        /// </summary>
        List<string> m_filteredTemplates;

        /// <summary>
        /// Read from the "jobid" extra, defaulting to 0, and passed as text to the Done request
        /// when sending.
        /// </summary>
        int m_jobId;

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);

                SetContentView(Resource.Layout.ActivitiesLayout);

                m_jobId = Intent.GetIntExtra("jobid", 0);

                // A positive job ID marks the job data as loaded, and the screen closes straight
                // away if the app storage reports that the cache was reset.
                if(m_jobId > 0)
                {
                    IsJobDataLoaded = true;

                    if(AppStorage.GetAppStorageInstance().JobDataReset)
                    {
                        Log.WriteLog("Exiting activity [" + ComponentName.ClassName + "] as cache has been reset and job data is not present",
                            ELogType.Error);
                        Finish();
                        return;
                    }
                }

                Button addButton = FindViewById<Button>(Resource.Id.addButton);
                Button sendButton = FindViewById<Button>(Resource.Id.sendButton);

                addButton.Click += addButton_Click;
                sendButton.Click += sendButton_Click;

                // A tap toggles a row's highlight, while a long-press opens the context menu
                // registered below.
                ListView.ItemClick += ListView_ItemClick;

                RegisterForContextMenu(ListView);

                // Restores m_clickedID so that an edit result arriving after the screen was
                // recreated can still find its activity.
                LoadSelectedIndex();
            }
            catch (Exception zEx)
            {
                AlertHandler.SendAlert(6180, "A problem occurred running OnCreate in ActivitiesList", zEx, AlertHandler.AlertMode.HIGH_COMPLEXITY);
            }
        }

        private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            ToggleHighlightView(e.View, e.Position);
        }

        /// <summary>
        /// position is the row in the current adapter, which may be a filtered list, so
        /// PosHighlighted holds positions into that list. The view is recoloured directly, and
        /// GetView uses the same list when it redraws recycled rows.
        /// </summary>
        private void ToggleHighlightView(View view, int position)
        {
            if (m_activityListAdapter == null)
                return;

            // Relies on the adapter always returning a LinearLayout row.
            LinearLayout mainView = (LinearLayout)view;

            if (m_activityListAdapter.PosHighlighted.Contains(position))
            {
                m_activityListAdapter.PosHighlighted.Remove(position);
                mainView.SetBackgroundColor(Color.White);
            }
            else
            {
                m_activityListAdapter.PosHighlighted.Add(position);
                mainView.SetBackgroundColor(Color.Yellow);
            }
        }

        // Build the context menu shown when the user long-presses an activity.
        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            base.OnCreateContextMenu(menu, v, menuInfo);

            if (m_activityListAdapter == null)
                return;

            AdapterView.AdapterContextMenuInfo info = (AdapterView.AdapterContextMenuInfo)menuInfo;
            int rowClicked = info.Position;

            // The row position is converted to the activity ID because the adapter may be
            // filtered, while GetActivityFromID searches the full m_activities list.
            m_clickedID = m_activityListAdapter[rowClicked].ID;

            // OnMenuItemSelected matches these titles as plain strings, so renaming them here
            // requires changing them there as well.
            menu.Add("Edit");
            menu.Add("Delete");
        }

        // Display a new activity with the data already entered into it.
        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            try
            {
                // Context and options menu selections both arrive here, and any title other than
                // Edit or Delete is treated as a template filter.
                if (item.TitleFormatted.ToString() == "Edit")
                {
                    EditItem();
                }
                else if (item.TitleFormatted.ToString() == "Delete")
                {
                    DeleteItem();
                }
                else
                {
                    ProcessFilterMenuItem(item);
                }
            }
            catch (Exception exc)
            {
                AlertHandler.SendAlert(6181, "A problem occurred in OnMenuItemSelected in ActivitiesList", exc, AlertHandler.AlertMode.HIGH_COMPLEXITY);
            }

            return base.OnMenuItemSelected(featureId, item);
        }

        private void DeleteItem()
        {
            // Only asks for confirmation; the deletion itself happens in
            // UserChoseToDeleteActivity, which looks up m_clickedID again.
            AndroidDialogBox.ShowDialogBox(this,
                "Delete Activity",
                "Are you sure you want to delete " + GetActivityFromID(m_clickedID).TemplateName,
                "Yes", "No",
                UserChoseToDeleteActivity);
        }

        private ConnectActivity GetActivityFromID(int id)
        {
            // Returns null when no activity has the ID; SingleOrDefault throws if more than one
            // does.
            return m_activities.SingleOrDefault(a => a.ID == id);
        }

        private void UserChoseToDeleteActivity(object sender, DialogClickEventArgs e)
        {
            try
            {
                ConnectActivity activity = GetActivityFromID(m_clickedID);

                if (activity != null)
                {
                    ActivitiesManager.DeleteActivity(activity);
                    // PopulateData reloads the list and redraws it with the current filter.
                    // SetMenuItemVisibility may then clear the filter if only one template
                    // remains, so the list is drawn a second time with the filter that results.
                    PopulateData();
                    SetMenuItemVisibility();
                    PopulateListView(m_templateFilter);
                }

                m_clickedID = -1;
            }
            catch (Exception exc)
            {
                AlertHandler.SendAlert(6177, "A problem occurred deleting an activity", exc);
            }
        }

        /// <summary>
        /// Opens NonJobTabForm in edit mode. The existing values go through the static
        /// NonJobTemplateForm.InputData rather than the intent, and the edited values come back
        /// through NonJobTemplateForm.SelectedData in OnActivityResult.
        /// </summary>
        private void EditItem()
        {
            try
            {
                ConnectActivity activity = GetActivityFromID(m_clickedID);

                if (activity != null)
                {
                    Intent intent = new Intent();
                    Bundle extras = new Bundle();

                    extras.PutBoolean("isasset", false);

                    intent.SetClass(this, typeof(NonJobTabForm));
                    extras.PutString("template", activity.TemplateName);
                    extras.PutBoolean("showdelete", false);
                    extras.PutInt("jobid", 0);

                    // Each stored control result becomes a name/value Field that prefills the
                    // form.
                    NonJobTemplateForm.InputData = ConvertToTemplateFormInput(activity.Data);

                    extras.PutString("title", Title);
                    extras.PutString("mode", "edit");

                    // Send all details to template form
                    intent.PutExtras(extras);    // Add extras containing extra user data typed in.

                    StartActivityForResult(intent, IntConstants.EDIT_FROM_TEMPLATE);
                }
            }
            catch (Exception exc)
            {
                AlertHandler.SendAlert(6178, "A problem occurred editing an activity", exc);
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);

                // Only an Ok result saves anything. The list may be null if the screen was
                // recreated while the form was open, so it is reloaded before the ID lookup.
                if (resultCode == Result.Ok)
                {
                    if (m_activities == null)
                        LoadActivities();

                    ConnectActivity activity = GetActivityFromID(m_clickedID);

                    if (activity != null)
                    {
                        // Replaces the activity's data with the form output, writes its XML back
                        // through UpdateActivity, and then reloads the list from the database.
                        activity.UpdateData(NonJobTemplateForm.SelectedData);

                        ActivitiesManager.UpdateActivity(activity);
                        PopulateData();
                    }
                }

                // Cleared whatever the result, so a cancelled edit does not leave a stale ID
                // behind.
                m_clickedID = -1;
            }
            catch (Exception exc)
            {
                AlertHandler.SendAlert(6179, "A problem occurred processing an activity result in ActivitiesList", exc);
            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // Uses the app-wide default preferences, so only SelectedIndex is removed from that
            // file.
            ISharedPreferencesEditor editor = PreferenceManager.GetDefaultSharedPreferences(this).Edit();

            if (m_clickedID != -1)
            {
                editor.PutInt("SelectedIndex", m_clickedID);
            }
            else
            {
                // Removing the key when nothing is selected stops an old ID from being restored
                // later.
                editor.Remove("SelectedIndex");
            }

            editor.Commit();
        }

        /// <summary>
        /// Loads the selected index.
        /// </summary>
        private void LoadSelectedIndex()
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(this);
            // Falls back to -1, meaning no selection, when the key is absent.
            m_clickedID = prefs.GetInt("SelectedIndex", -1);
        }

        /// <summary>
        /// Maps each TemplateResults to a Field in the original order; empty input gives a Detail
        /// list with no entries.
        /// </summary>
        private TemplateControlDataListItem ConvertToTemplateFormInput(List<Aldator.Connect.JobLibrary.TemplateProcessing.TemplateResults> existingData)
        {
            TemplateControlDataListItem input = new TemplateControlDataListItem();

            foreach (Aldator.Connect.JobLibrary.TemplateProcessing.TemplateResults tr in existingData)
            {
                input.Detail.Add(new Field { Name = tr.ControlName, Value = tr.ControlValue });
            }

            return input;
        }

        /// <summary>
        /// Refresh the display.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            try
            {
                // The list is reloaded on every resume, so an activity added through
                // SelectNewActivity appears when the user comes back.
                PopulateData();

                if (m_hasMenuBeenCreated)
                {
                    SetMenuItemVisibility();
                }
            }
            catch (Exception exc)
            {
                AlertHandler.SendAlert(6182, "A problem occurred in OnResume in ActivitiesList", exc, AlertHandler.AlertMode.HIGH_COMPLEXITY);
            }
        }

        private void sendButton_Click(object sender, EventArgs e)
        {
            try
            {
                //Display success/confirmation screen.
                if (m_activities.Count == 0)
                    return;

                // Counts the highlighted rows in the adapter; a new adapter starts with none.
                if (m_activityListAdapter.PosHighlighted.Count == 0)
                {
                    Toast.MakeText(this, "You must select some activities", ToastLength.Long).Show();
                    return;
                }

                AndroidDialogBox.ShowDialogBox(this,
                        "Send to Server",
                        "Are you sure you want to send " + (m_activityListAdapter.PosHighlighted.Count == 1 ? "this activity" : "these activities") + " to the server",
                        "Yes", "No",
                        UserChoseToSendToServer);
            }
            catch (Exception exc)
            {
                AlertHandler.SendAlert(6183, "A problem occurred in sendButton_Click in ActivitesList", exc, AlertHandler.AlertMode.HIGH_COMPLEXITY);
            }
        }

        // Clicked Send.
        private void UserChoseToSendToServer(object sender, DialogClickEventArgs e)
        {
            try
            {
                List<ConnectActivity> toSend = new List<ConnectActivity>();

                foreach (int i in m_activityListAdapter.PosHighlighted)
                {
                    // Each position indexes the adapter's list, which may be filtered, not
                    // m_activities.
                    toSend.Add(m_activityListAdapter[i]);
                }

                AddToEventsLog(toSend);

                // Create a list of all the items highlighted. Then send to the server.
                Done doneRequest = new Done(toSend, m_jobId.ToString());
                doneRequest.SendMessage("Sending activities", false);

                SendAttachments(toSend);

                BaseHttpFuncs.SynchronizeWithServer();

                ActivitiesManager.DeleteActivities(toSend);

                PopulateData();
            }
            catch (Exception exc)
            {
                AlertHandler.SendAlert(6176, "A problem occurred sending activities to the server.", exc, AlertHandler.AlertMode.HIGH_COMPLEXITY);
            }
        }

        private void AddToEventsLog(List<ConnectActivity> activities)
        {
            try
            {
                foreach (ConnectActivity activity in activities)
                {
                    // One SENT archive entry is written per activity, titled with its template
                    // name and described by GetDescription.
                    EventsArchiveManager.AddItem(EventsArchiveEventType.SENT, activity.TemplateName, GetDescription(activity));
                }
            }
            catch (Exception exc)
            {
                AlertHandler.SendAlert(6780, "A problem occurred in ActivitiesList.AddToEventsLog", exc, AlertHandler.AlertMode.HIGH_COMPLEXITY);
            }
        }

        /// <summary>
        /// Loads the activity's template XML and looks up the control behind each stored result.
        /// Results with no matching control, or whose control's DisplayOnJobSheet is "jsnone" or
        /// "none", are skipped. Date pickers are formatted as dd/MM/yyyy and empty values are
        /// dropped. The rest become "Label: value" and are joined with ", ". Example: a label Site
        /// with value North and a label Hours with value 3 give "Site: North, Hours: 3".
        /// </summary>
        private string GetDescription(ConnectActivity activity)
        {
            StringBuilder sb = new StringBuilder();

            System.Xml.XmlDocument doc = TemplateList.GetTemplateXMLFromDatabase(activity.TemplateName);
            Aldator.Connect.JobLibrary.TemplateProcessing.TemplateForm tempForm = new Aldator.Connect.JobLibrary.TemplateProcessing.TemplateForm(
                null, true, null);
            tempForm.LoadXml(doc, this, false, false);

            Aldator.Connect.JobLibrary.TemplateProcessing.TemplateControl tc;
            List<string> desList = new List<string>();

            foreach (Aldator.Connect.JobLibrary.TemplateProcessing.TemplateResults tr in activity.Data)
            {
                tc = tempForm.FindTemplateControlOfGivenName(tr.ControlName);

                if (tc != null && tc.DisplayOnJobSheet != "jsnone" &&
                    tc.DisplayOnJobSheet != "none")
                {
                    string tempName = tc.LabelTextJobSheet;
                    string tempValue = "";

                    if (tc is Connect.JobLibrary.TemplateProcessing.TemplateDatePicker)
                    {
                        // If the value does not convert, tempValue stays empty and this result is
                        // left out of the description.
                        DateTime? temp = tr.ControlValue.ToDateTime();

                        if (temp != null)
                            tempValue = ((DateTime)temp).ToString("dd/MM/yyyy");
                    }
                    else
                    {
                        tempValue = tr.ControlValue;
                    }

                    if (tempValue != null && tempValue != "")
                    {
                        StringBuilder sb2 = new StringBuilder();

                        // A control with no job sheet label contributes its bare value.
                        if (tempName != null && tempName != "")
                            sb2.Append(tempName + ": ");

                        sb2.Append(tempValue);

                        desList.Add(sb2.ToString());
                    }
                }
            }

            for (int i = 0; i < desList.Count; ++i)
            {
                sb.Append(desList[i]);

                // No separator is added after the last entry, so a single entry is returned as it
                // is.
                if (i != desList.Count - 1)
                    sb.Append(", ");
            }

            return sb.ToString();
        }

        private void SendAttachments(List<ConnectActivity> toSend)
        {
            try
            {
                Aldator.Connect.JobLibrary.TemplateProcessing.TemplateResults attachmentsControl;
                foreach (ConnectActivity a in toSend)
                {
                    // Finds the control named "attachments" in any letter case. SingleOrDefault
                    // throws if there are two, and the catch below then stops any remaining sends.
                    attachmentsControl = a.Data.SingleOrDefault(a2 => a2.ControlName.ToLower() == "attachments");
                    if (attachmentsControl != null)
                    {
                        // The value is treated as a comma-separated list of file names, and each
                        // one is sent separately.
                        foreach (string filename in attachmentsControl.ControlValue.Split(','))
                        {
                            AttachmentsFuncs.SendAttachmentToServer(filename, 0, false, a.TemplateName + " activity attachment");
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                AlertHandler.SendAlert(6675, "A problem occurred sending the activity attachments", exc, AlertHandler.AlertMode.HIGH_COMPLEXITY);
            }
        }

        // Clicked add, so present user with list of templates to choose from.
        private void addButton_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent();
            // The list refreshes in OnResume when the user returns from SelectNewActivity.
            intent.SetClass(this, typeof(SelectNewActivity));
            StartActivity(intent);      // Goes to SelectNewActivity
        }

        private void LoadActivities()
        {
            m_activities = ActivitiesManager.LoadActivities();
            // Newest first by DT, since ActivitiesManager returns rows unordered.
            m_activities = m_activities.OrderByDescending(a => a.DT).ToList();

            // Hides the filter menu when every activity uses exactly the same template. With no
            // activities the count is 0, and SetMenuItemVisibility hides the menu in that case
            // instead.
            if (m_activities.Select(a => a.TemplateName).Distinct().Count() == 1)
                HideAllMenuItems();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Starts out ticked, and ProcessFilterMenuItem ignores any title containing the tick,
            // so choosing the current filter again does nothing.
            IMenuItem item = menu.Add("√Display All");
            m_activityMenuItems.Add(item);

            // One item per activity template, titled "Only show " plus the name, which
            // ProcessFilterMenuItem strips off again.
            List<string> actTemplates = TemplateList.GetTemplatesByTypeAlphabetically("activity");
            foreach (string template in actTemplates)
            {
                item = menu.Add("Only show " + template);
                m_activityMenuItems.Add(item);
            }

            SetMenuItemVisibility();

            m_hasMenuBeenCreated = true;

            return base.OnCreateOptionsMenu(menu);
        }

        private void HideAllMenuItems()
        {
            foreach (IMenuItem item in m_activityMenuItems)
            {
                item.SetVisible(false);
            }
        }

        private void ShowAllMenuItems()
        {
            foreach (IMenuItem item in m_activityMenuItems)
            {
                item.SetVisible(true);
            }
        }


        // Determine how many template types there are. If only one, disable the filter activity menu.
        private void SetMenuItemVisibility()
        {
            // Returns early when the number of distinct templates has not changed, leaving the
            // visibility and the filter as they were.
            List<string> templateTypes = m_activities.Select(m => m.TemplateName).Distinct().ToList();

            if (m_filteredTemplates != null && templateTypes.Count == m_filteredTemplates.Count)
                return;

            m_filteredTemplates = templateTypes;

            // With one template or none, filtering has no use, so the items are hidden and the
            // filter is reset to show everything.
            if (templateTypes.Count <= 1)
            {
                HideAllMenuItems();
                m_templateFilter = "";
            }
            else
            {
                ShowAllMenuItems();
            }
        }

        private void ProcessFilterMenuItem(IMenuItem item)
        {
            // Example: "Only show Survey" sets the filter to "Survey", and "Display All" sets it
            // to an empty string.
            string tempFilter = item.TitleFormatted.ToString();

            if (tempFilter.Contains("√"))
                return;

            if (tempFilter == "Display All")
            {
                m_templateFilter = "";
            }
            else
            {
                m_templateFilter = tempFilter;

                if (m_templateFilter.Contains("Only show"))
                    m_templateFilter = m_templateFilter.Substring("Only show ".Length);
            }

            // Building a new adapter clears the highlighted positions; PopulateListView then
            // replaces it again with the filtered list.
            m_activityListAdapter = new ActivityListAdapter(this, m_activities);

            TickMenu(tempFilter);
            PopulateListView(m_templateFilter);
        }

        // Places a tick in the menu next to the template currently being displayed.
        private void TickMenu(string itemToTick)
        {
            foreach (IMenuItem item in m_activityMenuItems)
            {
                string str = item.TitleFormatted.ToString();

                if (str.Contains("√"))
                {
                    str = str.Substring(1);
                    item.SetTitle(str);
                }

                if (str == itemToTick)
                {
                    item.SetTitle("√" + str);
                }
            }
        }

        private void PopulateData()
        {
            LoadActivities();
            PopulateListView(m_templateFilter);
        }

        /// <summary>
        /// Populate the ListView.
        /// </summary>
        /// <param name="templateFilter">Pass empty string to display all.</param>
        private void PopulateListView(string templateFilter)
        {
            // Every call creates a new adapter, so highlighted rows are cleared each time the list
            // is redrawn.
            if (templateFilter == null || templateFilter == "")
            {
                m_activityListAdapter = new ActivityListAdapter(this, m_activities);
            }
            else
            {
                List<ConnectActivity> filteredActivities = m_activities.Where(a => a.TemplateName == templateFilter).ToList();
                m_activityListAdapter = new ActivityListAdapter(this, filteredActivities);
            }

            ListAdapter = m_activityListAdapter;
        }
    }

    /// <summary>
    /// Static helpers over the activities table in the system SQLite database. Each SQL statement
    /// is built by string concatenation, with every value passed through DatabaseSQLite.Sanitize.
    /// </summary>
    public class ActivitiesManager
    {
        /// <summary>
        /// Save an activity's data so it doesn't get lost if the device is rebooted.
        /// </summary>
        /// <param name="activity"></param>
        public static void SaveToDB(ConnectActivity activity)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("INSERT into activities (templateName, day, xml) VALUES (");
            sb.Append("'" + DatabaseSQLite.Sanitize(activity.TemplateName) + "',");
            sb.Append("'" + DatabaseSQLite.Sanitize(activity.DT) + "',");
            sb.Append("'" + DatabaseSQLite.Sanitize(activity.XmlString) + "')");

            DatabaseSQLite.ExecuteNonQuery(Aldator.Connect.Common.TSetupBase.Database.SystemDatabase.ConnectionString, sb.ToString());
        }

        /// <summary>
        /// Load all the activities from the database and return as a list.
        /// </summary>
        /// <returns></returns>
        public static List<ConnectActivity> LoadActivities()
        {
            List<ConnectActivity> activities = new List<ConnectActivity>();

            string s_sql = "SELECT id,templateName,day,xml FROM activities";

            System.Data.DataTable t = DatabaseSQLite.ExecuteQuery(Aldator.Connect.Common.TSetupBase.Database.SystemDatabase.ConnectionString, s_sql);
            ConnectActivity activity;

            string xml = "";
            string temp = "";
            DateTime tempDT = new DateTime();
            int tempID = 0;

            foreach (System.Data.DataRow dr in t.Rows)
            {
                // The four holders are declared outside the loop, but a row with ok false never
                // uses them, so values left from an earlier row are never applied.
                bool ok = true;

                object val = dr["xml"]; if (val != null && !(val is DBNull)) { xml = val.ToString(); } else { ok = false; };
                val = dr["templateName"]; if (val != null && !(val is DBNull)) { temp = val.ToString(); } else { ok = false; };
                val = dr["id"]; if (val != null && !(val is DBNull)) { tempID = TConverting.ToInt(val.ToString()); } else { ok = false; };
                val = dr["day"]; if (val != null && !(val is DBNull)) { tempDT = TConverting.ToDateTime(val.ToString()); } else { ok = false; };

                if (ok)
                {
                    activity = new ConnectActivity(xml, temp, tempDT, tempID);
                    activities.Add(activity);
                }
                else
                {
                    AlertHandler.SendAlert(6175, "A problem occurred loading an activity");
                }
            }

            return activities;
        }

        /// <summary>
        /// Delete a list of activities from the database.
        /// </summary>
        /// <param name="activities"></param>
        public static void DeleteActivities(List<ConnectActivity> activities)
        {
            foreach (ConnectActivity ca in activities)
            {
                DeleteActivity(ca);
            }
        }

        public static void DeleteActivity(ConnectActivity activity)
        {
            // Removes the single row with the activity's ID.
            string sql = "DELETE FROM activities WHERE id = " + DatabaseSQLite.Sanitize(activity.ID);
            DatabaseSQLite.ExecuteNonQuery(Aldator.Connect.Common.TSetupBase.Database.SystemDatabase.ConnectionString, sql);
        }

        /// <summary>
        /// Rewrites only the xml column; the template name and the date keep their stored values.
        /// </summary>
        public static void UpdateActivity(ConnectActivity activity)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("UPDATE activities SET ");
            sb.Append("xml = '" + DatabaseSQLite.Sanitize(activity.XmlString) + "' ");
            sb.Append("WHERE id = " + DatabaseSQLite.Sanitize(activity.ID));

            DatabaseSQLite.ExecuteNonQuery(Aldator.Connect.Common.TSetupBase.Database.SystemDatabase.ConnectionString, sb.ToString());
        }

        public static bool UseActivities()
        {
            if (TSetupBase.IsFirstServerVersionLessThanSecond(TSetupBase.ConnectServerVersion, new Version(1, 1, 4, 961), true))
                return false;

            return TemplateList.GetTemplatesByTypeAlphabetically("activity").Count > 0;
        }
    }
}
