/*
 * Hosts a single NonJobTemplateForm inside a one-tab TabHost and passes its outcome back to
 * whoever started this activity. OnCreate hands the intent's template, mode, asset, job and
 * partial-save data on to the child. It also registers this activity in ObjectStorer, so the child
 * can find it by "tabformguid" and call Save or UserChoseToDelete. Menu choices are forwarded to
 * Child, which must be set before any menu item is picked. The current tab, template and job are
 * kept in default shared preferences, so a restore only reuses them for the same form.
 */
using System;
using Android.App;
using Android.OS;

using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.ConnectMobile4.Support;
using Aldator.ConnectMobile4.Templates.TemplateForms;
using Aldator.Connect.Common;

using Android.Content;
using Android.Widget;
using Android.Preferences;
using Android.Views;
using Xamarin.Essentials;

namespace Aldator.ConnectMobile4.Templates.TemplateForms
{
    [Activity(Label = "Non Job Form")]
    public class NonJobTabForm : BaseTabActivity, INonJobTemplateFormParent
    {
        private int m_jobId;
        private bool m_allowPartialSave;
        private bool m_showDeleteOption;
        private string m_guid;

        private NonJobTemplateForm m_child;
        public NonJobTemplateForm Child
        {
            get { return m_child; }
            set { m_child = value; }
        }

        private string m_templateName = "";

        public NonJobTabForm() : base()
        {
            this.IsJobDataLoaded = true;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.TemplateTabContainer);

            // If app storage reports that job data was reset, the activity closes at once, before
            // reading any intent data.
            if (IsJobDataLoaded && AppStorage.GetAppStorageInstance().JobDataReset)
            {
                Log.WriteLog("Exiting activity [" + ComponentName.ClassName + "] as cache has been reset and job data is not present", ELogType.eTrace);
                Finish();
                return;
            }

            bool isAsset;
            bool edit;

            LoadIntentData(out isAsset, out edit);

            // The caller's guid is only forwarded for asset forms; otherwise the child gets an
            // empty string.
            string guid = "";
            if (isAsset)
            {
                guid = Intent.GetStringExtra("guid");
            }
            bool showDelete = Intent.GetBooleanExtra("showdelete", false);

            // The single tab uses an empty tag and indicator, which SetCurrentTabByTag("") below
            // selects.
            TabHost.TabSpec spec = TabHost.NewTabSpec("");
            spec.SetIndicator("");

            Intent intent = new Intent();
            intent.SetClass(this, typeof(NonJobTemplateForm));

            Bundle b = new Bundle();

            b.PutString("template", m_templateName);
            b.PutString("mode", edit ? "edit" : "add");
            b.PutBoolean("showdelete", showDelete);
            b.PutBoolean("isasset", isAsset);
            b.PutBoolean("allowPartialSave", m_allowPartialSave);
            b.PutInt("jobid", m_jobId);
            b.PutString("guid", guid);

            // Registers this activity so the child form can reach it; OnDestroy removes the entry
            // under the same guid.
            m_guid = ObjectStorer.AddData(this);
            b.PutString("tabformguid", m_guid);

            intent.PutExtras(b);

            spec.SetContent(intent);
            TabHost.AddTab(spec);

            TabHost.SetCurrentTabByTag("");

            ViewSupport.ConfigureTabHeaders(this, TabHost.TabWidget);
        }

        protected override void OnDestroy()
        {
            try
            {
                ObjectStorer.RemoveData(m_guid);
                base.OnDestroy();
            }
            catch (Exception e)
            {
                AlertHandler.SendAlert(6332, "A problem occurred in OnDestroy in NonJobTabForm", e, Aldator.Connect.JobLibrary.AlertType.eWork);
            }
        }

        private void LoadIntentData(out bool isAsset, out bool edit)
        {
            Title = Intent.GetStringExtra("title");
            m_templateName = Intent.GetStringExtra("template");
            m_showDeleteOption = Intent.GetBooleanExtra("showdelete", false);
            m_jobId = Intent.GetIntExtra("jobid", 0);
            m_allowPartialSave = Intent.GetBooleanExtra("allowpartialsave", false);
            isAsset = Intent.GetBooleanExtra("isasset", false);
            // Any mode other than "edit", including a missing one, opens the form in add mode.
            edit = (Intent.GetStringExtra("mode") == "edit");
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater inflater = new MenuInflater(this);
            inflater.Inflate(Resource.Menu.JobDetailsMenu, menu);

            // The menu resource's message item is relabelled "Save", and Delete is only added when
            // the intent asked for it.
            menu.FindItem(Resource.Id.menuMessage).SetTitle("Save");

            if (m_showDeleteOption)
            {
                menu.Add("Delete");
            }

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            // Every selected item is handed to the child form before the base class handles it.
            Child.ProcessMenuItemClick(item);

            return base.OnMenuItemSelected(featureId, item);
        }

        // Called by tabbed NonJobTemplateForm when user wants to save
        public void Save(bool isValid)
        {
            // The result says "templated" with delete false, carries the child's validity flag,
            // and is returned with Result.Ok before closing.
            Bundle b = new Bundle();
            b.PutString("mode", "templated");
            b.PutBoolean("delete", false);
            b.PutBoolean("isvalid", isValid);

            Intent data = new Intent();
            data.PutExtras(b);

            SetResult(Result.Ok, data);
            // Close the activity
            Finish();
        }

        // Called by tabbed NonJobTemplateForm when user has opted for delete
        public void UserChoseToDelete()
        {
            // Unlike Save, this sets no "isvalid" extra; the caller sees delete true with
            // Result.Ok.
            Bundle b = new Bundle();
            b.PutString("mode", "templated");
            b.PutBoolean("delete", true);

            Intent data = new Intent();
            data.PutExtras(b);

            SetResult(Result.Ok, data);
            // Close the activity
            Finish();
        }

        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            // A missing key reads as -1 or an empty string, which fails the match below and clears
            // the keys.
            ISharedPreferences pref = PreferenceManager.GetDefaultSharedPreferences(this);
            int currentIndex = pref.GetInt("NonJobTabCurrentIndex", -1);
            string currentTemplate = pref.GetString("NonJobTabCurrentTemplate", "");
            int currentJobID = pref.GetInt("NonJobTabCurrentJobID", -1);
            // The saved tab is reused only when it was saved for this same template and job and
            // the index still exists. For example, with one tab, index 0 passes and index 1 does
            // not.
            if ((currentIndex != -1) && (m_templateName == currentTemplate) && (m_jobId == currentJobID)
                && (currentIndex < TabHost.TabWidget.TabCount))
            {
                TabHost.CurrentTab = currentIndex;
            }
            else
            {
                // Clear the preferences - this is the wrong tab
                ISharedPreferencesEditor editor = pref.Edit();
                // Removes only the three tab keys from the default shared preferences.
                editor.Remove("NonJobTabCurrentIndex");
                editor.Remove("NonJobTabCurrentTemplate");
                editor.Remove("NonJobTabCurrentJobID");
                editor.Commit();
            }
        }

        /// <summary>
        /// Writes to shared preferences rather than outState, so the values outlive the bundle and
        /// are checked on restore before use.
        /// </summary>
        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            int currentIndex = TabHost.CurrentTab;
            ISharedPreferencesEditor editor = PreferenceManager.GetDefaultSharedPreferences(this).Edit();
            editor.PutInt("NonJobTabCurrentIndex", currentIndex);
            editor.PutString("NonJobTabCurrentTemplate", m_templateName);
            editor.PutInt("NonJobTabCurrentJobID", m_jobId);
            editor.Commit();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
        }
    }
}
