/*
 * Lists the activity templates alphabetically, opens a template form for the one tapped, and saves
 * a new ConnectActivity when that form returns OK. The activity is built from the form's static
 * SelectedData. The chosen template name is kept in m_chosenTemplate between the tap and the
 * result. It is also written to the default shared preferences when state is saved and read back
 * on create, so it survives the activity being recreated while the form is open.
 */
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Preferences;

using Aldator.Connect.JobLibrary;
using Aldator.Common;
using Aldator.Connect.JobLibrary.Activity;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.Connect.Common;
using Aldator.ConnectMobile4.Templates.ListViews;
using Aldator.ConnectMobile4.Templates.TemplateForms;

namespace Aldator.ConnectMobile4.Activities {
    [Activity (Label = "New Activity")]					
    public class SelectNewActivity : BaseListActivity {
		/// <summary>
		/// Same order as the adapter rows, so a click position indexes straight into it.
		/// </summary>
		private List<string> m_activityTemplates;
		private string m_chosenTemplate;
		
		protected override void OnCreate (Android.OS.Bundle bundle) {
			base.OnCreate (bundle);
			
            SetContentView (Resource.Layout.select_new_template);

			PopulateData();
            LoadSaveTemplateValue();
        }

		private void PopulateData() {
			m_activityTemplates = TemplateList.GetTemplatesByTypeAlphabetically("activity");
			
			ListAdapter = new CustomStringListViewAdapter(this, m_activityTemplates); 
		}

		protected override void OnListItemClick(Android.Widget.ListView l, Android.Views.View v, int position, long id) {
			base.OnListItemClick(l, v, position, id);
			
			// Stored here because OnActivityResult needs the name once the form returns.
			m_chosenTemplate = m_activityTemplates[position];

            Intent newIntent = new Intent();
            Android.OS.Bundle extras = new Android.OS.Bundle();

            // These extras open the form for a new, non-asset entry with no delete button and job
            // id 0.
            extras.PutBoolean("isasset", false);
            newIntent.SetClass(this, typeof(NonJobTabForm));
            extras.PutString("template", m_chosenTemplate);
            extras.PutBoolean("showdelete", false);
            extras.PutInt("jobid", 0);
            
            newIntent.PutExtras(extras);
            StartActivityForResult(newIntent, IntConstants.ADD_FROM_TEMPLATE);
		}

        protected override void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data) {
            base.OnActivityResult(requestCode, resultCode, data);

            if (resultCode == Result.Ok) {
                string mode = data.GetStringExtra("mode");

                // Results are read from static fields on the form rather than from the returned
                // intent.
                List<TemplateResults> results = NonJobTemplateForm.SelectedData;
                var inputData = NonJobTemplateForm.InputData;

                System.DateTime dateTime = TConverting.GetCurrentDT();

                ConnectActivity activity = new ConnectActivity(results, m_chosenTemplate, dateTime);
                ActivitiesManager.SaveToDB(activity);
            }

            // Reset for every result code, including cancel, before the activity closes, so a
            // later save-state writes an empty name rather than the old one.
            m_chosenTemplate = "";
            Finish();
        }


        void LoadSaveTemplateValue()
        {
            var userInfo = PreferenceManager.GetDefaultSharedPreferences(this);

            // Empty string when nothing was saved.
            m_chosenTemplate = userInfo.GetString("TemplateName", "");
            
        }


        protected override void OnSaveInstanceState(Android.OS.Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            var sharedPrefs = PreferenceManager.GetDefaultSharedPreferences(this);
            ISharedPreferencesEditor prefEdit = sharedPrefs.Edit();

            // A null name clears the editor instead of writing the key.
            if (m_chosenTemplate != null)
            {
                prefEdit.PutString("TemplateName", m_chosenTemplate);
            }
            else
            {
                prefEdit.Clear();
            }

            prefEdit.Commit();
        }

    }
}
