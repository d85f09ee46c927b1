/*
 * Shows a job's assets in an Android list and lets the user add, edit or delete them, alongside
 * helper types that describe a chain of asset spinners and their filters. AssetsListView reads a
 * job id and an enable flag from its intent, takes the job's AssetList from the template form data
 * for that job, and binds it to an AssetListAdapter. Add and edit open AssetsActivity with
 * StartActivityForResult, and assets travel between the two activities through ObjectStorer under
 * a guid key. The result handler and the delete confirmation change the list, save the whole job
 * and set a fresh adapter. The context menu has to open before Edit or Delete runs, since it is
 * what records the selected row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.JobLibrary.JobData.Assets;
using Aldator.ConnectMobile4.Support;
using Aldator.ConnectMobile4.Templates;
using Aldator.ConnectMobile4.Templates.TemplateForms;
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Aldator.Connect.Common;

namespace Aldator.ConnectMobile4.JobActivities.Assets
{

    /// <summary>
    /// Groups a spinner with its query text, the filter clauses that narrow it, and the
    /// AssetSpinner slot it fills. Because this is a struct it is copied on assignment, so setting
    /// SpinnerName on a copy leaves the stored value unchanged.
    /// </summary>
    public struct AssetSpinnerMetaData
    {
        private Spinner m_spinner;
        private string m_comboBoxQuery;
        private List<WhereClauseItem> m_whereClause;
        private AssetSpinner m_spinnerName;

        public Spinner Spinner
        {
            get { return m_spinner; }
            private set { m_spinner = value; }
        }

        public string ComboBoxQuery
        {
            get { return m_comboBoxQuery; }
            private set { m_comboBoxQuery = value; }
        }

        public List<WhereClauseItem> WhereClause
        {
            get { return m_whereClause; }
            private set { m_whereClause = value; }
        }

        public AssetSpinner SpinnerName
        {
            get { return m_spinnerName; }
            set { m_spinnerName = value; }
        }

        public AssetSpinnerMetaData(Spinner spinner, string query, List<WhereClauseItem> whereClause, AssetSpinner spinnerName)
        {
            m_spinner = spinner;
            m_comboBoxQuery = query;
            m_whereClause = whereClause;
            m_spinnerName = spinnerName;
        }
    }

    /// <summary>
    /// One filter term: FieldName is the field to constrain, and SpinnerName is the spinner that
    /// term is tied to.
    /// </summary>
    public class WhereClauseItem
    {
        public string FieldName { get; set; }
        public AssetSpinner SpinnerName { get; set; }

        public WhereClauseItem(string fieldName, AssetSpinner spinnerName)
        {
            this.FieldName = fieldName;
            this.SpinnerName = spinnerName;
        }

        /// <summary>
        /// Builds a cumulative chain in which each spinner is constrained by every spinner before
        /// it, in the order Type, SubType, Make, Model, Category, SubCategory. For example, Model
        /// gets three clauses: assettype, assetsubtype and make. Type, and any value with no case
        /// here, gets an empty list.
        /// </summary>
        public static List<WhereClauseItem> GetClausesForSpinner(AssetSpinner spinner)
        {
            var clauses = new List<WhereClauseItem>();
            switch (spinner)
            {
                case AssetSpinner.SubType:
                    clauses.Add(new WhereClauseItem("assettype", AssetSpinner.Type));
                    break;
                case AssetSpinner.Make:
                    clauses.Add(new WhereClauseItem("assettype", AssetSpinner.Type));
                    clauses.Add(new WhereClauseItem("assetsubtype", AssetSpinner.SubType));
                    break;
                case AssetSpinner.Model:
                    clauses.Add(new WhereClauseItem("assettype", AssetSpinner.Type));
                    clauses.Add(new WhereClauseItem("assetsubtype", AssetSpinner.SubType));
                    clauses.Add(new WhereClauseItem("make", AssetSpinner.Make));
                    break;
                case AssetSpinner.Category:
                    clauses.Add(new WhereClauseItem("assettype", AssetSpinner.Type));
                    clauses.Add(new WhereClauseItem("assetsubtype", AssetSpinner.SubType));
                    clauses.Add(new WhereClauseItem("make", AssetSpinner.Make));
                    clauses.Add(new WhereClauseItem("model", AssetSpinner.Model));
                    break;
                case AssetSpinner.SubCategory:
                    clauses.Add(new WhereClauseItem("assettype", AssetSpinner.Type));
                    clauses.Add(new WhereClauseItem("assetsubtype", AssetSpinner.SubType));
                    clauses.Add(new WhereClauseItem("make", AssetSpinner.Make));
                    clauses.Add(new WhereClauseItem("model", AssetSpinner.Model));
                    clauses.Add(new WhereClauseItem("category", AssetSpinner.Category));
                    break;
                case AssetSpinner.Type:
                    break;
            }

            return clauses;
        }
    }

    [Activity(Label = "Assets")]
    public class AssetsListView : BaseListActivity
    {
        #region Fields

        private int m_jobId;
        private bool m_enableControls;
        private AssetList m_assetList;
        private int m_selectedIndex;

        #endregion

        #region Ctor

        public AssetsListView()
        {
            // Marks this activity as needing loaded job data, a flag OnCreate checks against a
            // cache reset.
            IsJobDataLoaded = true;
        }

        #endregion

        #region Overrides

        protected override void OnCreate(Bundle bundle)
        {
            try
            {
                base.OnCreate(bundle);

                SetContentView(Resource.Layout.AssetPage);

                // After a cache reset the job data is gone, so the activity finishes before
                // reading any extras or job data.
                if (IsJobDataLoaded && AppStorage.GetAppStorageInstance().JobDataReset)
                {
                    Log.WriteLog("Exiting activity [" + ComponentName.ClassName + "] as cache has been reset and job data is not present", ELogType.Warning);
                    Finish();
                    return;
                }

                // jobid falls back to 0 when it is absent. enablecontrols arrives as a string, and
                // bool.Parse throws on a missing or non-boolean value, which lands in the catch
                // below and sends an application error alert instead of showing the list.
                m_jobId = Intent.GetIntExtra("jobid", 0);
                m_enableControls = bool.Parse(Intent.GetStringExtra("enablecontrols"));
                

                JobTemplateFormDataContainer dataContainer = GetDataContainer();

                // Every later add, remove and save in this activity works on this list from the
                // loaded job.
                m_assetList = dataContainer.LoadedJob.AssetList;

                ListAdapter = new AssetListAdapter(this, m_assetList);

                RegisterForContextMenu(ListView);
            }
            catch(Exception ex)
            {
                AlertHandler.SendAlert(AlertNo.ApplicationError, "A problem occurred in AssetsListView.OnCreate()", ex);
            }
        }

        private JobTemplateFormDataContainer GetDataContainer()
        {
            JobTemplateFormDataContainer dataContainer = JobTemplateForm.DataList.GetDataForGivenJob(m_jobId, true);
            return dataContainer;
        }

        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            // Only an enabled view gets a context menu. The pressed row is kept in m_selectedIndex
            // so OnMenuItemSelected and UserChoseToDelete act on the same asset later.
            if (m_enableControls)
            {
                AdapterView.AdapterContextMenuInfo info = (AdapterView.AdapterContextMenuInfo)menuInfo;
                m_selectedIndex = info.Position;
                if (m_selectedIndex >= 0 && m_selectedIndex < m_assetList.Count)
                {
                    Asset a = m_assetList[m_selectedIndex];
                    base.OnCreateContextMenu(menu, v, menuInfo);

                    Java.Lang.ICharSequence displayContextMenu = new Java.Lang.String("Edit");
                    menu.Add(0, 1, 0, displayContextMenu);

                    // Delete is offered only for assets whose AssetId is 0; every other asset gets
                    // Edit alone.
                    if (a.AssetId == 0)
                    {
                        displayContextMenu = new Java.Lang.String("Delete");
                        menu.Add(0, 2, 0, displayContextMenu);
                    }
                }
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // With controls disabled no options are inflated, so Add cannot be reached.
            if (m_enableControls)
            {
                MenuInflater barInflater = new MenuInflater(this);
                barInflater.Inflate(Resource.Menu.Menu_AssetItem, menu);
            }

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            // Dispatch goes by the item's displayed title, not its id. The menu titles must
            // therefore match "Add", "Edit" and "Delete" exactly, and any other title falls
            // through and does nothing here.
            var info = item.TitleFormatted;
            switch (info.ToString())
            {
                case "Add":
                    AddAsset();
                    break;
                case "Edit":
                    EditAsset(m_selectedIndex);
                    break;
                case "Delete":
                    DeleteAsset();
                    break;
                default:
                    break;
            }

            return base.OnMenuItemSelected(featureId, item);
        }

        private void AddAsset()
        {
            Intent intent = new Intent();
            intent.SetClass(this, typeof(AssetsActivity));

            Bundle b = new Bundle();
            // Add sends an empty guid, whereas Edit sends the key of an asset stored in
            // ObjectStorer.
            b.PutString("guid", "");
            b.PutInt("jobid", m_jobId);
            intent.PutExtras(b);

            StartActivityForResult(intent, (int)ActivityRequestCode.AddAssetRequest);
        }

        private void EditAsset(int index)
        {
            if (index >= 0 && index < m_assetList.Count)
            {
                Asset currentAsset = m_assetList[index];

                Intent intent = new Intent();
                intent.SetClass(this, typeof(AssetsActivity));

                // The asset itself is put into ObjectStorer, and only the returned key travels in
                // the bundle.
                string guid = ObjectStorer.AddData(currentAsset);

                Bundle b = new Bundle();
                b.PutInt("jobid", m_jobId);
                b.PutString("guid", guid);
                intent.PutExtras(b);

                StartActivityForResult(intent, (int)ActivityRequestCode.EditAssetRequest);
            }
        }

        private void DeleteAsset()
        {
            // Nothing is removed here; the removal happens only in the Yes callback.
            AndroidDialogBox.ShowDialogBox(this, "Delete Asset", "Are you sure you want to delete this asset?", "Yes", "No", UserChoseToDelete);
        }

        private void UserChoseToDelete(object sender, DialogClickEventArgs e)
        {
            // The index is checked again because the callback runs after the dialog closes, and
            // the list may have changed since the menu opened. After the removal the job is saved
            // and a new adapter is set so the row disappears.
            if (m_selectedIndex >= 0 && m_selectedIndex < m_assetList.Count)
            {
                m_assetList.RemoveAt(m_selectedIndex);
                JobTemplateFormDataContainer dataContainer = GetDataContainer();
                dataContainer.LoadedJob.SaveJobToDatabase(); // Save the changes so they will appear then the app is restarted without saving this job report
                ListAdapter = new AssetListAdapter(this, m_assetList);
                Log.WriteLog("Asset deleted");
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // A cancelled or failed result leaves the list and the database untouched.
            if (resultCode == Result.Ok)
            {
                if (requestCode == (int)ActivityRequestCode.AddAssetRequest)
                {
                    string guid = data.GetStringExtra("guid");
                    Asset asset = ObjectStorer.GetData<Asset>(guid);
                    // The entry is removed right after it is read, so the asset does not stay in
                    // ObjectStorer.
                    ObjectStorer.RemoveData(guid);

                    // A missing asset is reported to the user and logged, and nothing is added or
                    // saved.
                    if (asset == null)
                    {
                        Toast.MakeText(this,
                            "There was a problem with the data. Please try again",
                            ToastLength.Short).Show();

                        Log.WriteLog("There was a problem with the [" + ComponentName + "] data in the method [" + System.Reflection.MethodBase.GetCurrentMethod().Name + "]", ELogType.Error);
                        return;
                    }

                    m_assetList.Add(asset);
                    JobTemplateFormDataContainer dataContainer = GetDataContainer();
                    dataContainer.LoadedJob.SaveJobToDatabase(); // Save the changes so they will appear then the app is restarted without saving this job report                    
                    // A new adapter is set on the same list so the added row shows up.
                    ListAdapter = new AssetListAdapter(this, m_assetList);

                    Log.WriteLog("Asset Added");
                }
                else if (requestCode == (int)ActivityRequestCode.EditAssetRequest)
                {
                    // Nothing is read back from the result intent. The job is saved with its
                    // current asset list, and the adapter is rebuilt from m_assetList.
                    JobTemplateFormDataContainer dataContainer = GetDataContainer();
                    dataContainer.LoadedJob.SaveJobToDatabase(); // Save the changes so they will appear then the app is restarted without saving this job report
                    ListAdapter = new AssetListAdapter(this, m_assetList);
                    Log.WriteLog("Asset edited");
                }
            }
        }

        #endregion

    }
}
