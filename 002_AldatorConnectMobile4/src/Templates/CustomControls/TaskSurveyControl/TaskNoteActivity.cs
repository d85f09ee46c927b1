using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.Connect.JobLibrary.TemplateProcessing.CustomControlDataStructures.TaskSurveyControl;
using Aldator.ConnectMobile4.Support;
using Aldator.Common;
using Aldator.Common.DataStorage;

namespace Aldator.ConnectMobile4.Templates.CustomControls.TaskSurveyControl
{
    [Activity(Label = "Note")]
    public class TaskNoteActivity : BaseActivity
    {
        private EditText m_editText;
        private TextView m_commonNotesTextView;
        private Spinner m_commonNotesSpinner;
        private bool m_dataLoaded;
        private List<string> m_options;
        private SurveyTaskGroup m_surveyTaskGroup;

        /// <summary>
        /// Setting this before OnCreate makes the reset check in OnCreate apply to this screen.
        /// </summary>
        public TaskNoteActivity()
        {
            IsJobDataLoaded = true;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.TaskSurveyControlTaskNoteActivity);

            // When the cache has been reset the job data this screen depends on is gone, so the
            // activity closes before reading any extras or stored objects.
            if (IsJobDataLoaded && AppStorage.GetAppStorageInstance().JobDataReset)
            {
                Log.WriteLog("Exiting activity [" + ComponentName.ClassName + "] as cache has been reset and job data is not present", ELogType.INFO);
                Finish();
                return;
            }

            string stringExtra = Intent.GetStringExtra("surveyTaskGuid");
            // The task group is looked up by the GUID passed in the intent;
            // PopulateCbhCommonNotesControls relies on it to find the location for common notes.
            m_surveyTaskGroup = ObjectStorer.GetData<SurveyTaskGroup>(stringExtra);

            m_editText = FindViewById<EditText>(Resource.Id.notev);
            ViewSupport.AddBorderToView(m_editText, this);
            TextView _nameField = FindViewById<TextView>(Resource.Id.textViewDescr);
            TextView _quantityField = FindViewById<TextView>(Resource.Id.textViewQty);
            string note = Intent.GetStringExtra("notes");
            m_editText.SetText(note, TextView.BufferType.Normal);

            string description = Intent.GetStringExtra("description");
            string qty = Intent.GetStringExtra("qty");
            // An empty description hides both the description and quantity fields, so the quantity
            // is shown only alongside a description.
            if (description != "")
            {
                _nameField.SetText(description, TextView.BufferType.Normal);
                _quantityField.SetText("Quantity: " + qty, TextView.BufferType.Normal);
            }
            else
            {
                LinearLayout linearLayout = FindViewById<LinearLayout>(Resource.Id.linearLayoutNoteQuantityOnly);
                linearLayout.RemoveView(_nameField);
                linearLayout.RemoveView(_quantityField);
            }

            m_editText.SetTextColor(Color.Black);

            var okButton = FindViewById<Button>(Resource.Id.buttonOk);
            okButton.Click += buttonOk_Click;

            // Get the cbh common notes UI components.
            SetCommonNotesSpinner();

            // Flag that the activity has completed loading.
            m_dataLoaded = true;
        }

        private void SetCommonNotesSpinner()
        {
            // Get the control's UI components.
            m_commonNotesSpinner = FindViewById<Spinner>(Resource.Id.cbhCommonNotes);
            m_commonNotesTextView = FindViewById<TextView>(Resource.Id.cbhCommonNotesLabel);

            // If pre population is supported, populate the comment options.
            // Otherwise remove the controls from the page.
            if (IsPrePopulationSupported())
            {
                PopulateCbhCommonNotesControls();
            }
            else
            {
                RemoveCommonNotesControls();
            }
        }

        /// <summary>
        /// Gets a value indicating whether fetching pre population data is supported by the app.
        /// </summary>
        /// <returns>True if pre population data is supported; otherwise false.</returns>
        private bool IsPrePopulationSupported()
        {
            // Common notes are offered only when this setting is enabled; when it is absent the
            // value defaults to false and the controls are removed.
            var settings = Settings.GetSettings("IsPrePopulationSupported");
            return settings.GetSettingValueBoolean("PrePopulateComments", false);
        }

        /// <summary>
        /// Populates the cbh common notes components.
        /// </summary>
        private void PopulateCbhCommonNotesControls()
        {
            // Get the common notes pre population data.
            NotesEditPrePopulateData notesData = GetPrePopulateOptions(m_surveyTaskGroup);
            // An empty list covers a missing company database, a failed query and a location with
            // no rows alike, since GetPrePopulateOptions returns an empty options list in all
            // three cases.
            if (notesData.Options.Count == 0)
            {
                // There are no pre populated notes, remove the comments controls from the page.
                RemoveCommonNotesControls();
                return;
            }

            // Add a default option for none selected to the start of the list.
            m_options = new List<string> {"<Please Select>"};
            m_options.AddRange(notesData.Options);

            // Add the options to the drop down list - the first element should be a prompt to make a selection.
            ConnectArrayAdapter adapter = new ConnectArrayAdapter(this, m_commonNotesSpinner, m_options);
            m_commonNotesSpinner.Adapter = adapter;
            ViewSupport.AddBorderToView(m_commonNotesSpinner, this);

            m_commonNotesTextView.Text = notesData.Label;

            m_commonNotesSpinner.ItemSelected += m_commonNotesSpinner_ItemSelected;
        }

        /// <summary>
        /// Handles the item selected event on the cbh common notes spinner.
        /// </summary>
        /// <param name="sender">The object raising the event.</param>
        /// <param name="e">The event arguments.</param>
        private void m_commonNotesSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // m_dataLoaded guards against the selection event raised when the adapter is first
            // attached during OnCreate, and position 0 is the "<Please Select>" prompt, so neither
            // may overwrite the note passed in by the caller.
            if (m_dataLoaded && e.Position > 0)
            {
                // An option was selected by the user - populate it into the edit text view.
                m_editText.Text = m_options[e.Position];
            }
        }

        /// <summary>
        /// Removes the cbh common notes components from the control.
        /// </summary>
        private void RemoveCommonNotesControls()
        {
            // Get the form that holds the controls.
            LinearLayout hostClass = FindViewById<LinearLayout>(Resource.Id.linearLayoutNoteQuantityOnly);

            // Remove the controls from the form.
            hostClass.RemoveView(m_commonNotesSpinner);
            hostClass.RemoveView(m_commonNotesTextView);
        }

        private void buttonOk_Click(object sender, System.EventArgs e)
        {
            Bundle dataBundle = new Bundle();
            // The caller reads the edited text back from the "note" extra of the result.
            dataBundle.PutString("note", m_editText.Text);

            Intent i = new Intent();
            i.PutExtras(dataBundle);

            SetResult(Android.App.Result.Ok, i);
            Finish();
        }

        /// <summary>
        /// The canceled result is set after the base call has already begun finishing the activity,
        /// and it carries no note, so the caller should keep its existing note.
        /// </summary>
        public override void OnBackPressed()
        {
            base.OnBackPressed();
            SetResult(Android.App.Result.Canceled);
        }

        /// <summary>
        /// Gets the comment options for the selected survey item.
        /// </summary>
        /// <param name="taskGroup">The selected task group object.</param>
        /// <returns>An object containing the results.</returns>
        private NotesEditPrePopulateData GetPrePopulateOptions(SurveyTaskGroup taskGroup)
        {
            NotesEditPrePopulateData notesData = new NotesEditPrePopulateData();

            try
            {
                if (!TSetupBase.Database.CompanyDatabases.IsCompanyDBPresent(TSetupBase.User.CompanyID))
                {
                    // There is no company database - there are no options to return.
                    return notesData;
                }

                string groupName;
                // Notes are stored against the parent group's location when the task group has
                // one, and against its own group name only when the parent name is empty.
                if (taskGroup.ParentGroupName == "")
                {
                    groupName = taskGroup.GroupName;
                }
                else
                {
                    groupName = taskGroup.ParentGroupName;
                }

                notesData.Label = "Common notes:";

                // Get the options from the database.
                var tableName = Settings.GetSettings("GetPrePopulateOptions").GetSettingValue("SurveyCommentTableName");
                // The table name comes from settings and is concatenated unescaped, while the
                // location value goes through DatabaseSQLite.Sanitize before being quoted.
                var comments = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.CompanyDatabases.CompanyDBConnectionString(TSetupBase.User.CompanyID), 
                                                            "SELECT descr FROM " + tableName + " WHERE locn = '" + DatabaseSQLite.Sanitize(groupName) + "'");
                foreach (System.Data.DataRow row in comments.Rows)
                {
                    notesData.Options.Add(row[0].ToString());
                }
            }
            catch (System.Exception e)
            {
                AlertHandler.SendAlert(EAlertCode.CG15, "A problem occurred getting the pre population options for company [" +
                                                    TSetupBase.User.CompanyID + "] for the void task list", e, EAlertRecipients.CONNECT);
            }

            return notesData;
        }
    }

    /// <summary>
    /// A class used to encapsulate the notes edit pre population data.
    /// </summary>
    public class NotesEditPrePopulateData
    {
        private string m_label;

        /// <summary>
        /// Gets or sets a value indicating the aliased comment label.
        /// </summary>
        public string Label
        {
            get { return m_label; }
            set { m_label = value; }
        }

        /// <summary>
        /// Gets or sets the list containing the pre populated comment options.
        /// </summary>
        public List<string> Options
        {
            get { return m_options; }
            set { m_options = value; }
        }

        private List<string> m_options = new List<string>();
    }
}
