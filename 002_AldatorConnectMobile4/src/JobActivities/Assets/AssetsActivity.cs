/*
 * Lets a user create or edit an asset on an Android tab activity, picking its type, subtype, make,
 * model, category and subcategory from six cascading spinners fed by SQLite queries on the system
 * database. Picking a value clears every spinner below it and refills the next one with a WHERE
 * clause built from upstream choices; a level with a single possible value is filled, locked and
 * skipped over recursively. Loading the template looks up the template name, locks the generic
 * fields and opens a second "Data" tab hosting NonJobTemplateForm, which gets this activity
 * through an ObjectStorer guid. In edit mode the stored asset is read by guid, its values are
 * shown frozen and the template tab opens at once. ProcessTemplateOKEvent builds or updates the
 * Asset from the fields and template results, stores it and returns its new guid to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.Data;
using System.Threading;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.ConnectMobile4.Support;
using Aldator.Connect.Common;
using Aldator.ConnectMobile4.Templates.TemplateForms;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.JobLibrary.JobData.Assets;
using Android.Graphics;

namespace Aldator.ConnectMobile4.JobActivities.Assets
{
    [Activity(Label = "Asset")]
    public class AssetsActivity : BaseTabActivity, INonJobTemplateFormParent
    {
        #region Fields
        private Spinner m_typeSpinner;
        private Spinner m_subTypeSpinner;
        private Spinner m_makeSpinner;
        private Spinner m_modelSpinner;
        private Spinner m_categorySpinner;
        private Spinner m_subCategorySpinner;
        private EditText m_locationEditText;
        private EditText m_descriptionEditText;
        private CheckBox m_retireCheckBox;
        private Button m_loadTemplateButton;
        private NonJobTemplateForm m_templateForm;
        /// <summary>
        /// Gate for the spinner selection handlers: SpinnerClicked does nothing while it is false.
        /// It is cleared at the start of a cascade and set back only by a 1000 ms Pause callback,
        /// so selection events raised while spinners are being refilled cannot start another
        /// cascade.
        /// </summary>
        private bool m_guiActive = false;
        private bool m_editMode;
        /// <summary>
        /// Template name, read from the asset in edit mode or looked up from type and subtype when
        /// loading; it is sent to the template form as both its template and its title.
        /// </summary>
        private string m_template;
        /// <summary>
        /// ObjectStorer key the caller passed in; the entry is removed on save, on confirmed back,
        /// and when the stored asset cannot be read.
        /// </summary>
        private string m_guid;
        /// <summary>
        /// Defaults to -1 when the intent carries no job id, and is only forwarded to the template
        /// form.
        /// </summary>
        private int m_jobId;
        private Asset m_asset;
        private NonJobTemplateForm m_child;
        
        /// <summary>
        /// Spinners in cascade order; a spinner's position here decides which spinners are upstream
        /// of it and which one is refilled after it. Rebuilt by OrderSpinners.
        /// </summary>
        private List<AssetSpinnerMetaData> m_spinnerData = new List<AssetSpinnerMetaData>();
        /// <summary>
        /// Nothing in this class sets this to false, so the button keeps its load-template
        /// behaviour; when false the button becomes "OK" and saves with no template data.
        /// </summary>
        private bool m_loadTemplateAllowed = true;
        #endregion

        #region Access
        /// <summary>
        /// Until this is assigned, RetireCheckBoxChanged has no form to clear or validate and does
        /// nothing.
        /// </summary>
        public NonJobTemplateForm TemplateForm
        {
            get { return m_templateForm; }
            set { m_templateForm = value; }
        }
        public Asset Asset
        {
            get { return m_asset; }
            set { m_asset = value; }
        }
        #endregion

        #region Construction
        /// <summary>
        /// Setting the flag here makes the check in OnCreate depend only on the storage's job data
        /// reset flag.
        /// </summary>
        public AssetsActivity()
        {
            //We don't need to load job data for this activity - but if it is loaded then we want to check if the
            //cache has been cleared
            IsJobDataLoaded = true;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // The orientation is set before the layout is inflated.
            RequestedOrientation = Aldator.ConnectMobile4.Support.ViewSupport.GetOrientation(this);

            // Create your application here
            SetContentView(Resource.Layout.Assets);

            // When the cached job data has been reset, the activity closes before it reads any
            // intent extras or builds views.
            if ((IsJobDataLoaded == true) && (AppStorage.GetAppStorageInstance().JobDataReset == true))
            {
                Log.WriteLog("Exiting activity [" + this.ComponentName.ClassName + "] as cache has been reset and job data is not present");
                Finish();
                return;
            }

            m_guid = Intent.GetStringExtra("guid");
            m_jobId = Intent.GetIntExtra("jobid", -1);
            // Any guid other than the empty string, null included, selects edit mode. This must be
            // set before AddGenericAssetView, since GetGenericAssetControls reads it to wire the
            // template button.
            m_editMode = (m_guid != "");

            // Builds the info tab, gathers the controls, orders the spinners and fills the type
            // spinner, so both modes start from the same view.
            AddGenericAssetView();
            if (m_editMode == false)
            {
                // In create mode the checkbox is taken out of the layout but the object stays
                // referenced, so RetireCheckBoxChanged and GetRetireValue can still read it.
                m_retireCheckBox.Enabled = false;
                LinearLayout retireLayout = FindViewById<LinearLayout>(Resource.Id.editAssetsActivity_retire_linearlayout);
                retireLayout.RemoveView(m_retireCheckBox);
            }
            else
            {
                //Remove the load template button
                LinearLayout myLayout = FindViewById<LinearLayout>(Resource.Id.editAssetsActivity_buttons_linearlayout);
                // Edit mode never loads a template by hand, because the template tab is opened
                // below from the asset's own template.
                myLayout.RemoveView(m_loadTemplateButton);

                //We are in edit mode so find the asset
                m_asset = ObjectStorer.GetData<Asset>(m_guid);
                // An unreadable entry is dropped from ObjectStorer before finishing, so a stale
                // guid is not left behind.
                if (m_asset == null)
                {
                    Toast.MakeText(this, "There was a problem with the data. Please try again", ToastLength.Long).Show();
                    Log.WriteLog("There was a problem with the [" + ComponentName + "] data in the method [" + System.Reflection.MethodBase.GetCurrentMethod().Name + "]", ELogType.eERROR);
                    ObjectStorer.RemoveData(m_guid);
                    Finish();
                    return;
                }
                
                //Prevent the retire option being used for new assets
                if (m_asset.AssetId == 0)
                {
                    // An AssetId of 0 marks an asset that has not been saved yet, so it can be
                    // shown but not retired.
                    m_retireCheckBox.Enabled = false;
                }

                // The order matters here: m_template must be set before SetUpTemplateActivity puts
                // it in the intent, and the spinners are filled with their stored values before
                // being locked.
                m_template = m_asset.Template;
                PopulateGenericAssetViewFromAsset();

                //Disable all of the spinners
                DisableGenericControls();
                SetUpTemplateActivity();
            }

            //Remove the keyboard
            this.Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);

            //Prevent the user from doing anything between the load of data and when it is complete - when this happens it can crash
            if (m_editMode == true)
            {
                // The flag is set from a new thread instead of directly; in edit mode
                // SpinnerClicked ignores selections whatever the flag holds.
                new System.Threading.Thread(new ThreadStart(SetGUIActiveToTrue)).Start();
            }
            else
            {
                m_guiActive = true;
            }

            //Have to set this here because it needs to apply whether in edit mode or not
            RetireCheckBoxChanged();

            // Runs after every tab has been added, so the headers of both tabs are configured.
            ViewSupport.ConfigureTabHeaders(this, TabHost.TabWidget);
        }

        /// <summary>
        /// Retiring an asset turns off the template form's required-field highlighting; un-retiring
        /// validates the form again without showing a message. This is also called once from
        /// OnCreate to apply the loaded state.
        /// </summary>
        private void RetireCheckBoxChanged()
        {
            bool checkBoxChecked = m_retireCheckBox.Checked;
            if (m_templateForm != null)
            {
                if (checkBoxChecked == true)
                {
                    m_templateForm.ClearAllRedBackgrounds();
                }
                else
                {
                    m_templateForm.Validate(showMessage: false);
                }
            }
        }

        /// <summary>
        /// Shows a stored asset without running the cascade: each spinner gets a one-item adapter
        /// holding its value. When a field is empty, the code reruns that level's query filtered by
        /// the values above it to pick the placeholder the cascade would have shown. Any exception
        /// is sent as a high-severity alert, and the remaining fields stay as they are.
        /// </summary>
        private void PopulateGenericAssetViewFromAsset()
        {
            try
            {
                m_locationEditText.Text = m_asset.Location;
                m_descriptionEditText.Text = m_asset.Description;
                m_retireCheckBox.Checked = (m_asset.Status == AssetStatus.Retired);
                // The checkbox handler is attached after Checked is set from the asset, so loading
                // the value does not fire it; it is attached only in edit mode.
                m_retireCheckBox.CheckedChange += new EventHandler<CompoundButton.CheckedChangeEventArgs>(m_retireCheckBox_CheckedChange);

                //Go through them in the order we will populate them to build the data which we will populate from (which are the values in the query)
                string[] queryData = new string[6];
                // Slot 0 is filled again by the loop below at index 0.
                queryData[0] = m_asset.AssetType != "" ? m_asset.AssetType : "<Skip>";
                for (int i = 0; i < 6; i++)
                {
                    string currentValueInData = GetGenericAssetDataFromIndex(i);
                    if (currentValueInData == "")
                    {
                        //We didn't pick a value for this in the template - check if the result requires one - if it does then pick skip if it doesn't
                        //Build the where clause from all of the current values
                        string comboBoxQuery = GetAssetsQueryString(i, queryData);
                        DataTable dataTable = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, comboBoxQuery);
                        // At most one row means the level had one fixed value or none, so the
                        // cascade would have shown "<N/A>". More rows means a choice was offered
                        // and left blank, shown as "<Skip>". For example, with type "Boiler" and
                        // an empty subtype, the subtype query filtered on 'Boiler' returning three
                        // rows gives "<Skip>".
                        if (dataTable.Rows.Count <= 1)
                        {
                            currentValueInData = "<N/A>";
                        }
                        else
                        {
                            currentValueInData = "<Skip>";
                        }
                    }
                    // Each resolved value, placeholders included, is kept so later levels can
                    // filter on it. GetAssetsQueryString leaves placeholders out of the filter.
                    queryData[i] = currentValueInData;
                }

                //Now populate all of the spinners with the data we have determined
                for (int i = 0; i < m_spinnerData.Count; i++)
                {
                    // Relies on m_spinnerData holding the six spinners in the same order as
                    // GetGenericAssetDataFromIndex.
                    m_spinnerData[i].Spinner.Adapter = new ConnectArrayAdapter(this, m_spinnerData[i].Spinner, new List<string>(new string[] { queryData[i] }));
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6351, "A problem occurred populating the generic assets fields.", ex, Aldator.Common.EAlertSeverity.eHIGH);
            }
        }

        /// <summary>
        /// Appends to the spinner's base query an AND-joined filter on every real upstream value;
        /// null, "&lt;N/A&gt;" and "&lt;Skip&gt;" values are left out. The WhereClause list of the
        /// spinner at currentIndex is indexed by upstream position, so entry i must name the field
        /// for spinner i. With currentIndex 2 and data { "Boiler", "&lt;Skip&gt;" }, the result is
        /// the make query + " WHERE &lt;field0&gt; = 'Boiler'". With no usable values, the base
        /// query is returned unchanged.
        /// </summary>
        private string GetAssetsQueryString(int currentIndex, string[] data)
        {
            List<string> fieldList = new List<string>();
            for (int i = 0; i < currentIndex; i++)
            {
                if (data[i] != null && data[i] != "<N/A>" && data[i] != "<Skip>")
                {
                    fieldList.Add(m_spinnerData[currentIndex].WhereClause[i].FieldName + " = '" + DatabaseSQLite.Sanitize(data[i]) + "'");
                }
            }

            StringBuilder myBuilder = new StringBuilder();
            for (int i = 0; i < fieldList.Count; i++)
            {
                if (myBuilder.Length == 0)
                {
                    myBuilder.Append(" WHERE ");
                }
                myBuilder.Append(fieldList[i]);
                if (i < fieldList.Count - 1)
                {
                    myBuilder.Append(" AND ");
                }
            }
            return m_spinnerData[currentIndex].ComboBoxQuery + myBuilder;
        }

        private void m_retireCheckBox_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            RetireCheckBoxChanged();
        }

        /// <summary>
        /// Index order matches OrderSpinners: 0 type through 5 subcategory; any other index gives
        /// "".
        /// </summary>
        private string GetGenericAssetDataFromIndex(int index)
        {
            switch (index)
            {
                case 0:
                    {
                        return m_asset.AssetType;
                    }
                case 1:
                    {
                        return m_asset.AssetSubType;
                    }
                case 2:
                    {
                        return m_asset.Make;
                    }
                case 3:
                    {
                        return m_asset.Model;
                    }
                case 4:
                    {
                        return m_asset.Category;
                    }
                case 5:
                    {
                        return m_asset.SubCategory;
                    }
            }
            return "";
        }

        private void GetLockedSpinnerItem(Spinner spinner, string whereClause)
        {
            if (spinner.SelectedItem.ToString() != "<Please Select>")
            {
                int spinnerIndex = m_spinnerData.Select(a => a.Spinner).ToList().IndexOf(spinner);
                if (spinnerIndex != -1)
                {
                    //If there is no value for this spinner then we want to add it to the query
                    if (spinner.SelectedItem.ToString() == "<Skip>")
                    {
                        if (spinnerIndex == 0)
                        {
                            whereClause = m_spinnerData[spinnerIndex].WhereClause + "''";
                        }
                        else
                        {
                            for (int i = spinnerIndex - 1; i >= 0; i--)
                            {
                                if (m_spinnerData[i].Spinner.SelectedItem.ToString() == "<Skip>" || m_spinnerData[i].Spinner.SelectedItem.ToString() == "<N/A>")
                                {
                                    whereClause = m_spinnerData[i].WhereClause + "''";
                                }
                                else
                                {
                                    whereClause = m_spinnerData[i].WhereClause + "'" + DatabaseSQLite.Sanitize(m_spinnerData[i].Spinner.SelectedItem.ToString()) + "'";
                                    break;
                                }
                            }
                        }
                        
                    }

                    //Then populate the next based on this
                    if (++spinnerIndex < m_spinnerData.Count)
                    {
                        PopulateSpinner(m_spinnerData[spinnerIndex].Spinner, m_spinnerData[spinnerIndex].ComboBoxQuery, whereClause);
                    }
                }
            }
        }

        /// <summary>
        /// The info tab must exist before the spinners are filled. GetGenericAssetControls must run
        /// before OrderSpinners, which captures the spinner fields, and OrderSpinners must run
        /// before PopulateTypeSpinner so a selection on the type spinner finds the cascade list.
        /// </summary>
        private void AddGenericAssetView()
        {
            TabHost.TabSpec genericSpec = TabHost.NewTabSpec("Asset Info");
            genericSpec.SetIndicator("Asset Info");

            genericSpec.SetContent(Resource.Id.editAssetsActivity_assetinfo_linearlayout);
            TabHost.AddTab(genericSpec);

            //Get the generic asset controls
            GetGenericAssetControls();
            LinearLayout myLayout = FindViewById<LinearLayout>(Resource.Id.editAssetsActivity_retire_linearlayout);
            View mySep = VIEWFuncs.GetSeperator(this, Color.Black);
            // Separators go directly after the subcategory spinner and after the description box.
            // Both are expected to be children of the retire layout; IndexOfChild returns -1 for a
            // view that is not, which would put the separator first.
            int sepIndex = myLayout.IndexOfChild(m_subCategorySpinner) + 1;
            myLayout.AddView(mySep, sepIndex);
            mySep = VIEWFuncs.GetSeperator(this, Color.Black);
            sepIndex = myLayout.IndexOfChild(m_descriptionEditText) + 1;
            myLayout.AddView(mySep, sepIndex);

            //Order the spinners and populate the top most one
            OrderSpinners();
            PopulateTypeSpinner();
        }

        /// <summary>
        /// Only the spinners and the template button are locked; the location and description boxes
        /// stay editable, and their text is read again when the asset is saved.
        /// </summary>
        private void DisableGenericControls()
        {
            foreach (AssetSpinnerMetaData currentData in m_spinnerData)
            {
                currentData.Spinner.Enabled = false;
            }
            m_loadTemplateButton.Enabled = false;
        }
        
        /// <summary>
        /// Looks up every control, wires the button for the current mode, adds borders and tags
        /// each spinner. ValidateGenericAssetData shows the tag as the missing field's name, for
        /// example "You must select the make". The subcategory spinner gets no selection handler
        /// because nothing lies below it.
        /// </summary>
        private void GetGenericAssetControls()
        {
            m_typeSpinner = FindViewById<Spinner>(Resource.Id.editAssetsActivity_Type_spinner);
            m_typeSpinner.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs>(m_typeSpinner_ItemSelected);
            m_subTypeSpinner = FindViewById<Spinner>(Resource.Id.editAssetsActivity_subType_spinner);
            m_subTypeSpinner.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs>(m_subTypeSpinner_ItemSelected);
            m_makeSpinner = FindViewById<Spinner>(Resource.Id.editAssetsActivity_Make_spinner);
            m_makeSpinner.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs>(m_makeSpinner_ItemSelected);
            m_modelSpinner = FindViewById<Spinner>(Resource.Id.editAssetsActivity_Model_Spinner);
            m_modelSpinner.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs>(m_modelSpinner_ItemSelected);
            m_categorySpinner = FindViewById<Spinner>(Resource.Id.editAssetsActivity_category_spinner);
            m_categorySpinner.ItemSelected += new EventHandler<AdapterView.ItemSelectedEventArgs>(m_categorySpinner_ItemSelected);
            m_subCategorySpinner = FindViewById<Spinner>(Resource.Id.editAssetsActivity_subCategory_spinner);
            m_locationEditText = FindViewById<EditText>(Resource.Id.editAssetsActivity_Location_edittext);
            m_descriptionEditText = FindViewById<EditText>(Resource.Id.editAssetsActivity_description_edittext);
            m_retireCheckBox = FindViewById<CheckBox>(Resource.Id.editAssetsActivity_checkBox);
            m_loadTemplateButton = FindViewById<Button>(Resource.Id.editAssetsActivity_termplate_button);

            if (m_loadTemplateAllowed == false)
            {
                m_loadTemplateButton.Text = "OK";
                m_loadTemplateButton.Click += saveWithoutTemplateFields;
            }
            else
            {
                if (m_editMode == true)
                {
                    m_loadTemplateButton.Enabled = false;
                }
                else
                {
                    m_loadTemplateButton.Click += new EventHandler(m_loadTemplateButton_Click);
                }
            }
            //Add a border to all of the fields
            ViewSupport.AddBorderToView(m_locationEditText, this);
            ViewSupport.AddBorderToView(m_descriptionEditText, this);
            ViewSupport.AddBorderToView(m_retireCheckBox, this);

            ViewSupport.AddBorderToView(m_typeSpinner, this);
            ViewSupport.AddBorderToView(m_subTypeSpinner, this);
            ViewSupport.AddBorderToView(m_makeSpinner, this);
            ViewSupport.AddBorderToView(m_modelSpinner, this);
            ViewSupport.AddBorderToView(m_categorySpinner, this);
            ViewSupport.AddBorderToView(m_subCategorySpinner, this);

            m_typeSpinner.Tag = "type";
            m_subTypeSpinner.Tag = "sub type";
            m_makeSpinner.Tag = "make";
            m_modelSpinner.Tag = "model";
            m_categorySpinner.Tag = "category";
            m_subCategorySpinner.Tag = "sub category";
        }

        /// <summary>
        /// Saves straight from the generic fields: an empty result list leaves the asset's
        /// TemplateData cleared.
        /// </summary>
        private void saveWithoutTemplateFields(object sender, EventArgs e)
        {
            string errorMessage;
            if (ValidateGenericAssetData(out errorMessage) == false)
            {
                Toast.MakeText(this, errorMessage, ToastLength.Long).Show();
            }
            else
            {
                ProcessTemplateOKEvent(new List<TemplateResults>());
            }
        }

        private void m_loadTemplateButton_Click(object sender, EventArgs e)
        {
            ProcessTemplateButtonClick();
        }
        #endregion

        #region Processing
        /// <summary>
        /// Validates the spinners, then resolves the template from the selected type and subtype.
        /// If no single template matches, m_template is cleared, an alert is sent and the fields
        /// stay editable. On success the fields are locked, the Data tab opens, and the button is
        /// removed so the template cannot be loaded a second time.
        /// </summary>
        private void ProcessTemplateButtonClick()
        {
            string errorMessage;
            if (ValidateGenericAssetData(out errorMessage) == false)
            {
                Toast.MakeText(this, errorMessage, ToastLength.Long).Show();
            }
            else
            {
                //Get the template to process the data with
                string template = GetTemplateFromTypeAndSubtype(m_typeSpinner.SelectedItem.ToString(), m_subTypeSpinner.SelectedItem.ToString());
                if (template == "")
                {
                    m_template = null;
                    AlertHandler.SendAlert(5910, "A template could not be chosen from the asset type [" + m_typeSpinner.SelectedItem.ToString() + "] and subtype [" + m_subTypeSpinner.SelectedItem.ToString() + "]");
                    Toast.MakeText(this, "Could not find the template. Please contact support", ToastLength.Long).Show();
                }
                else
                {
                    m_template = template;
                    DisableGenericControls();
                    SetUpTemplateActivity();

                    //Remove the template button
                    LinearLayout myLayout = FindViewById<LinearLayout>(Resource.Id.editAssetsActivity_buttons_linearlayout);
                    myLayout.RemoveView(m_loadTemplateButton);
                }
            }
        }

        /// <summary>
        /// Builds the result asset and hands it back through a new ObjectStorer entry. In create
        /// mode the asset comes from the spinners and text boxes. In edit mode the stored asset
        /// keeps its spinner fields and takes only the location, description and retire status. In
        /// both modes the template data is replaced as a whole.
        /// </summary>
        public void ProcessTemplateOKEvent(List<TemplateResults> templateData)
        {
            //NOTE: This may be static as the user has left this module at this point
            if (m_guid != "")
            {
                ObjectStorer.RemoveData(m_guid);
            }

            //Create the asset
            Asset asset;
            if (m_editMode == false)
            {
                asset = CreateAssetFromGenericData();
            }
            else
            {
                asset = m_asset;
                asset.Location = m_locationEditText.Text;
                asset.Description = m_descriptionEditText.Text;

                //Determine the status
                if (m_retireCheckBox.Checked == true)
                {
                    asset.Status = AssetStatus.Retired;
                }
                else
                {
                    asset.Status = AssetStatus.Active;
                }
            }
                            
            asset.Template = m_template;
            // The existing template items are cleared first, so results that were removed in the
            // form do not survive from an earlier save.
            asset.TemplateData.Clear();
            //Add in the specific data
            foreach (TemplateResults result in templateData)
            {
                asset.TemplateData.Add(new AssetTemplateItem(result.ControlName, result.ControlValue));
            }
            
            //Save the asset data so we can pass across the guid
            Bundle resultBundle = new Bundle();
            // The asset is stored under a new guid; the caller reads it from the "guid" extra of
            // the Ok result.
            string assetGuid = ObjectStorer.AddData(asset);
            resultBundle.PutString("guid", assetGuid);
            Intent returnIntent = new Intent();
            returnIntent.PutExtras(resultBundle);
            SetResult(Result.Ok, returnIntent);
            
            //Close down this activity
            Finish();
        }
        
        /// <summary>
        /// The back key only shows a confirmation dialog; UserChoseToGoBack is the handler given to
        /// it, and the activity closes only from there.
        /// </summary>
        public override void OnBackPressed()
        {
            AndroidDialogBox.ShowDialogBox(this, "Assets", "If you leave now any changes you have made will be lost. Do you still wish to leave?", "Yes", "No",
                                            new EventHandler<DialogClickEventArgs>(UserChoseToGoBack));
        }
        
        /// <summary>
        /// Drops the incoming stored entry, returns Canceled and lets the base back handling close
        /// the activity, so the caller gets no asset.
        /// </summary>
        private void UserChoseToGoBack(object sender, DialogClickEventArgs e)
        {
            //If we were passed a guid in the activty then we need to remove it
            if (m_guid != "")
            {
                ObjectStorer.RemoveData(m_guid);
            }
            SetResult(Result.Canceled);
            base.OnBackPressed();
        }

        /// <summary>
        /// Always creates an Active asset. Placeholder or missing spinner selections are stored as
        /// empty strings through GetDataFromSpinner.
        /// </summary>
        private Asset CreateAssetFromGenericData()
        {
            Asset asset = new Asset()
            {
                Template = m_template,
                AssetType = GetDataFromSpinner(m_typeSpinner),
                AssetSubType = GetDataFromSpinner(m_subTypeSpinner),
                Make = GetDataFromSpinner(m_makeSpinner),
                Model = GetDataFromSpinner(m_modelSpinner),
                Category = GetDataFromSpinner(m_categorySpinner),
                SubCategory = GetDataFromSpinner(m_subCategorySpinner),
                Location = m_locationEditText.Text,
                Description = m_descriptionEditText.Text,
                Status = AssetStatus.Active
            };
            return asset;
        }

        /// <summary>
        /// Turns the cascade's placeholders back into empty fields: null, "&lt;N/A&gt;" and
        /// "&lt;Skip&gt;" all give "".
        /// </summary>
        private string GetDataFromSpinner(Spinner spinner)
        {
            if (spinner.SelectedItem == null)
            {
                return "";
            }

            string data = spinner.SelectedItem.ToString();
            if (data == "<N/A>" || data == "<Skip>")
            {
                return "";
            }
            return data;
        }

        /// <summary>
        /// Hosts NonJobTemplateForm as the content of a second tab and switches to it. If this
        /// fails, an alert is sent and the activity stays on the info tab.
        /// </summary>
        private void SetUpTemplateActivity()
        {
            try
            {
                Intent templateIntent = GetIntentToLoadTemplate();
                TabHost.TabSpec templateSpec = TabHost.NewTabSpec("Data");
                templateSpec.SetIndicator("Data");
                templateSpec.SetContent(templateIntent);
                TabHost.AddTab(templateSpec);
                TabHost.SetCurrentTabByTag("Data");
            }
            catch(Exception ex)
            {
                AlertHandler.SendAlert(5911, "A problem occurred loading the template activity in an asset", ex);
            }
        }
        
        /// <summary>
        /// Puts this activity itself into ObjectStorer and passes the key as both "guid" and
        /// "tabformguid". The "mode" extra is "edit" whenever m_asset is set, and empty when a new
        /// asset is being created.
        /// </summary>
        private Intent GetIntentToLoadTemplate()
        {
            string parentActivityGuid = ObjectStorer.AddData(this);
            Intent result = new Intent();
            result.SetClass(this, typeof(NonJobTemplateForm));
            Bundle extras = new Bundle();
            extras.PutString("template", m_template);
            extras.PutString("title", m_template);
            extras.PutInt("jobid", m_jobId);
            extras.PutBoolean("showdelete", false);
            if (m_asset == null)
            {
                extras.PutString("mode", "");
            }
            else
            {
                extras.PutString("mode", "edit");
            }
            extras.PutBoolean("isasset", true);
            extras.PutString("guid", parentActivityGuid);
            extras.PutString("tabformguid", parentActivityGuid);
            result.PutExtras(extras);
            return result;
        }

        /// <summary>
        /// Walks the spinners in cascade order and stops at the first one still showing "&lt;Please
        /// Select&gt;", setting a message built from its tag. Cleared spinners show " " and
        /// auto-filled ones show a value or "&lt;N/A&gt;", so only levels with a choice still to
        /// make fail.
        /// </summary>
        private bool ValidateGenericAssetData(out string errorMessage)
        {
            errorMessage = "";

            bool result = true;
            Spinner spinner;
            foreach (AssetSpinnerMetaData currentData in m_spinnerData)
            {
                spinner = currentData.Spinner;
                if (spinner.SelectedItem.ToString() == "<Please Select>")
                {
                    result = false;
                    errorMessage = "You must select the " + spinner.Tag.ToString();
                    return result;
                }
            }
            return result;
        }

        private string GetTemplateFromTypeAndSubtype(string type, string subType)
        {
            // Type and subtype match without regard to case. A subtype of "<N/A>" or "<Skip>"
            // leaves the subtype filter out.
            string query = "SELECT template from assettemplates WHERE assettype='" + DatabaseSQLite.Sanitize(type) + "' collate nocase ";
            if (subType != "" && subType != "<N/A>" && subType != "<Skip>")
            {
                query += " AND assetsubtype='" + DatabaseSQLite.Sanitize(subType) + "' collate nocase";
            }

            DataTable dataTable = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query);
            // Exactly one matching row is needed: no match, or several templates for the same type
            // and subtype, gives "" and the caller reports that no template was found.
            if (dataTable.Rows.Count == 1)
            {
                return dataTable.Rows[0][0].ToString();
            }
            return "";
        }

        /// <summary>
        /// Each selection handler passes the clause list of the spinner directly below it: category
        /// passes SubCategory's, model passes Category's, make passes Model's, subtype passes
        /// Make's and type passes SubType's.
        /// </summary>
        private void m_categorySpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            SpinnerClicked((Spinner)sender, WhereClauseItem.GetClausesForSpinner(AssetSpinner.SubCategory));
        }

        private void m_modelSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            SpinnerClicked((Spinner)sender, WhereClauseItem.GetClausesForSpinner(AssetSpinner.Category));
        }

        private void m_makeSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            SpinnerClicked((Spinner)sender, WhereClauseItem.GetClausesForSpinner(AssetSpinner.Model));
        }

        private void m_subTypeSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            SpinnerClicked((Spinner)sender, WhereClauseItem.GetClausesForSpinner(AssetSpinner.Make));
        }

        private void m_typeSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            SpinnerClicked((Spinner)sender, WhereClauseItem.GetClausesForSpinner(AssetSpinner.SubType));
        }

        /// <summary>
        /// Runs a cascade step only when the gate is open and the activity is in create mode. The "
        /// " item of a cleared spinner is ignored. Choosing "&lt;Please Select&gt;" still clears
        /// everything below but refills nothing. The finally block makes sure the gate reopens
        /// after 1000 ms even if refilling throws.
        /// </summary>
        private void SpinnerClicked(Spinner spinner, List<WhereClauseItem> whereClause)
        {
            if (m_guiActive == true)
            {
                if (m_editMode == false)
                {
                    string spinnerItem = spinner.SelectedItem.ToString();
                    if (spinnerItem != " ")
                    {
                        try
                        {
                            m_guiActive = false;

                            //We need to clear all of the spinners below this one
                            ClearDownstreamSpinners(spinner);

                            if (spinnerItem != "<Please Select>")
                            {
                                RespondToSpinnerClick(spinner, whereClause);
                            }
                        }
                        finally
                        {
                            new Pause(1000, new Pause.CallBack(SetGUIActiveToTrue), this).PauseOnAnotherThread();
                        }
                    }
                }
            }
        }

        private void SetGUIActiveToTrue()
        {
            m_guiActive = true;
        }
        #endregion

        #region Assets
        /// <summary>
        /// Fills the top of the cascade with every distinct non-blank asset type after a leading
        /// "&lt;Please Select&gt;", which stays selected. Errors are sent as alerts and leave the
        /// spinner as it was.
        /// </summary>
        private void PopulateTypeSpinner()
        {
            try
            {
                //Get the data
                string query = "SELECT DISTINCT assettype FROM assettypes";
                DataTable result = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query);
                List<string> typeList = new List<string>();
                typeList.Add("<Please Select>");
                foreach (DataRow row in result.Rows)
                {
                    if (row[0].ToString().Trim() != "")
                    {
                        typeList.Add(row[0].ToString());
                    }
                }

                //Populate the spinner
                ConnectArrayAdapter adapter = new ConnectArrayAdapter(this, m_typeSpinner, typeList);
                m_typeSpinner.Adapter = adapter;
                m_typeSpinner.SetSelection(0);
            }
            catch(Exception ex)
            {
                AlertHandler.SendAlert(5908, "An error occurred populating the asset type spinner", ex);
            }
        }
        
        /// <summary>
        /// Type gets no base query because PopulateTypeSpinner fills it directly; each other
        /// spinner gets a DISTINCT query on its column of assettypes. The order of the Add calls is
        /// the cascade order used everywhere else.
        /// </summary>
        private void OrderSpinners()
        {
            m_spinnerData = new List<AssetSpinnerMetaData>();

            AssetSpinnerMetaData meta = new AssetSpinnerMetaData(m_typeSpinner, null, WhereClauseItem.GetClausesForSpinner(AssetSpinner.Type), AssetSpinner.Type);
            m_spinnerData.Add(meta);

            meta = new AssetSpinnerMetaData(m_subTypeSpinner, "SELECT DISTINCT assetsubtype FROM assettypes", WhereClauseItem.GetClausesForSpinner(AssetSpinner.SubType), AssetSpinner.SubType);
            m_spinnerData.Add(meta);

            meta = new AssetSpinnerMetaData(m_makeSpinner, "SELECT DISTINCT make FROM assettypes", WhereClauseItem.GetClausesForSpinner(AssetSpinner.Make), AssetSpinner.Make);
            m_spinnerData.Add(meta);

            meta = new AssetSpinnerMetaData(m_modelSpinner, "SELECT DISTINCT model FROM assettypes", WhereClauseItem.GetClausesForSpinner(AssetSpinner.Model), AssetSpinner.Model);
            m_spinnerData.Add(meta);

            meta = new AssetSpinnerMetaData(m_categorySpinner, "SELECT DISTINCT category FROM assettypes", WhereClauseItem.GetClausesForSpinner(AssetSpinner.Category), AssetSpinner.Category);
            m_spinnerData.Add(meta);

            meta = new AssetSpinnerMetaData(m_subCategorySpinner, "SELECT DISTINCT subcategory FROM assettypes", WhereClauseItem.GetClausesForSpinner(AssetSpinner.SubCategory), AssetSpinner.SubCategory);
            m_spinnerData.Add(meta);
        }

        /// <summary>
        /// Every spinner after the given one gets a single " " item and is disabled, which
        /// SpinnerClicked then ignores. If the spinner is not in the list, IndexOf returns -1, the
        /// increment makes it 0 and every spinner is cleared.
        /// </summary>
        private void ClearDownstreamSpinners(Spinner currentSpinner)
        {
            int spinnerIndex = m_spinnerData.Select(a => a.Spinner).ToList().IndexOf(currentSpinner);
            for (int i = ++spinnerIndex; i < m_spinnerData.Count; i++)
            {
                ConnectArrayAdapter adapter = new ConnectArrayAdapter(this, m_spinnerData[i].Spinner, new List<string>(new string[] { " " }));
                m_spinnerData[i].Spinner.Adapter = adapter;
                m_spinnerData[i].Spinner.Enabled = false;
            }
        }

        /// <summary>
        /// Builds " WHERE " followed by an AND-joined condition for each clause whose named spinner
        /// holds a real value, skipping "&lt;Skip&gt;" and "&lt;N/A&gt;". For example, with the
        /// type spinner on "Boiler" and SubType's clauses naming the type spinner, the subtype
        /// spinner is refilled with its query + " WHERE &lt;field&gt; = 'Boiler'".
        /// </summary>
        private void RespondToSpinnerClick(Spinner spinner, List<WhereClauseItem> whereClause)
        {
            StringBuilder myBuilder = new StringBuilder();
            
            myBuilder.Append(" WHERE ");
            WhereClauseItem currentItem;
            List<string> clauses = new List<string>();
            for (int i = 0; i < whereClause.Count; i++)
            {
                currentItem = whereClause[i];
                string currentSpinnerValue = GetSpinner(currentItem.SpinnerName).SelectedItem.ToString();
                if (currentSpinnerValue != "<Skip>" && currentSpinnerValue != "<N/A>")
                {
                    clauses.Add(currentItem.FieldName + " = '" + DatabaseSQLite.Sanitize(currentSpinnerValue) + "'");
                }
            }
            for (int i = 0; i < clauses.Count; i++)
            {
                myBuilder.Append(clauses[i]);
                if (i != clauses.Count - 1)
                {
                    myBuilder.Append(" AND ");
                }
            }

            int spinnerIndex = m_spinnerData.Select(a => a.Spinner).ToList().IndexOf(spinner);
            spinnerIndex++;
            if (spinnerIndex < m_spinnerData.Count)
            {
                PopulateSpinner(m_spinnerData[spinnerIndex].Spinner, m_spinnerData[spinnerIndex].ComboBoxQuery, myBuilder.ToString());
            }
        }

        /// <summary>
        /// Maps each cascade enum value to its spinner field; any other value gives null.
        /// </summary>
        private Spinner GetSpinner(AssetSpinner assetSpinner)
        {
            switch (assetSpinner)
            {
                case AssetSpinner.Category:
                    {
                        return m_categorySpinner;
                    }
                case AssetSpinner.Make:
                    {
                        return m_makeSpinner;
                    }
                case AssetSpinner.Model:
                    {
                        return m_modelSpinner;
                    }
                case AssetSpinner.SubCategory:
                    {
                        return m_subCategorySpinner;
                    }
                case AssetSpinner.SubType:
                    {
                        return m_subTypeSpinner;
                    }
                case AssetSpinner.Type:
                    {
                        return m_typeSpinner;
                    }
            }
            return null;
        }

        /// <summary>
        /// Runs the spinner's query with the given filter. Exactly one row fixes the value, shown
        /// as "&lt;N/A&gt;" when blank, locks the spinner and recurses into the next one with the
        /// same filter; the fixed value is not added to it. Zero or several rows give "&lt;Please
        /// Select&gt;" followed by the values, with blanks shown as "&lt;Skip&gt;", and enable the
        /// spinner; with zero rows it shows only "&lt;Please Select&gt;".
        /// </summary>
        private void PopulateSpinner(Spinner spinner, string query, string whereClause)
        {
            try
            {
                //Get the data
                string typeQuery = query + whereClause;
                DataTable result = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, typeQuery);
                List<string> dataList = new List<string>();
                if (result.Rows.Count == 1)
                {
                    //There is only one result after the filter so use this and disable the spinner
                    string rowResult = result.Rows[0][0].ToString().Trim();
                    if (rowResult == "")
                    {
                        dataList.Add("<N/A>");
                    }
                    else
                    {
                        dataList.Add(rowResult);
                    }
                    spinner.Enabled = false;
                    spinner.SetSelection(0);

                    //Recursivly call the next
                    int spinnerIndex = m_spinnerData.Select(a => a.Spinner).ToList().IndexOf(spinner);
                    if (spinnerIndex != -1)
                    {
                        spinnerIndex++;
                        if (spinnerIndex < m_spinnerData.Count)
                        {
                            // The recursion finishes filling every spinner below before this
                            // spinner's own adapter is set further down.
                            PopulateSpinner(m_spinnerData[spinnerIndex].Spinner, m_spinnerData[spinnerIndex].ComboBoxQuery, whereClause);
                        }
                    }
                    //End of recursive call
                }
                else
                {
                    dataList.Add("<Please Select>");
                    foreach (DataRow row in result.Rows)
                    {
                        if (row[0].ToString().Trim() != "")
                        {
                            dataList.Add(row[0].ToString());
                        }
                        else
                        {
                            dataList.Add("<Skip>");
                        }
                    }
                    spinner.Enabled = true;
                }

                //Populate the spinner
                ConnectArrayAdapter adapter = new ConnectArrayAdapter(this, spinner, dataList);
                spinner.Adapter = adapter;
                spinner.SetSelection(0);
            }
            catch (Exception ex)
            {
                // The alert names the spinner only by its numeric view id.
                AlertHandler.SendAlert(5909, "An error occurred populating an asset spinner [" + spinner.Id.ToString() + "]", ex);
            }
        }
        #endregion

        #region Access
        /// <summary>
        /// Reads the checkbox even in create mode, where it has been removed from the layout and
        /// cannot be changed.
        /// </summary>
        public bool GetRetireValue()
        {
            return m_retireCheckBox.Checked;
        }

        public NonJobTemplateForm Child
        {
            get
            {
                return m_child;
            }

            set
            {
                m_child = value;
            }
        }
        #endregion
    }
}
