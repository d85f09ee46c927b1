/*
 * Lets the user add a new job task or edit an existing one, setting required and done quantities,
 * notes, completion and, when offered, a recharge flag with a VAT-inclusive price. OnCreate reads
 * the intent extras, then either builds a fresh item from the chosen task code (add) or fetches
 * the stored item by guid from ObjectStorer (edit). It wires the controls, fills them from the
 * item and enables or locks them according to the extras and settings. OK validates the
 * quantities, may ask whether to mark the task complete, writes the inputs back into the item,
 * stores it and returns its guid as the activity result. TaskListAdapter renders a list of such
 * items, one line of text and a tick image per row.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using System;
using System.Reflection;
using System.Text;
using Aldator.ConnectMobile4.Support;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;
using System.Collections.Generic;
using Aldator.ConnectMobile4.JobActivities;
using Aldator.Connect.JobLibrary.TemplateComponents;
using Environment = System.Environment;

namespace Aldator.ConnectMobile4.JobActivities.Tasks
{
    /// <summary>
    /// AdjustPan keeps the focused quantity or notes field visible by panning the window rather
    /// than resizing the layout when the keyboard opens.
    /// </summary>
    [Activity(Label = "Add a task", WindowSoftInputMode = Android.Views.SoftInput.AdjustPan)]
    public class TaskAdd : BaseActivity
    {
        /// <summary>
        /// Only the exact value "edit" loads an existing item by guid; any other value, including
        /// null, takes the add path in GetDataFromBundle.
        /// </summary>
        string m_taskMode;
        protected TextView m_overview;
        protected EditText m_doneQty;
        protected EditText m_requiredQty;
        protected TextView m_dspQty;
        protected CheckBox m_checkBoxTaskComplete;
        protected CheckBox m_checkBoxRecharge;
        protected EditText m_editTextNotes;
        protected Button m_buttonOK;
        protected Button m_buttonAddDoneQty;
        protected Button m_buttonMinusDoneQty;
        protected Button m_buttonAddReqQty;
        protected Button m_buttonMinusReqQty;
        protected Button m_buttonAddDspQty;
        protected Button m_buttonMinusDspQty;
        /// <summary>
        /// The item being shown and saved: created in GetDataFromBundle for add, fetched from
        /// ObjectStorer for edit, and updated in place by OnActivityResult and ProcessOKEvent.
        /// </summary>
        protected TemplateControlTaskListItem m_dataTaskItem;
        /// <summary>
        /// Set only by DisableAllControls; while it stays false, saving an item marked complete
        /// stamps DoneDT with the current time.
        /// </summary>
        private bool m_itemCompleteWhenLoaded;
        /// <summary>
        /// Becomes true in SetIsDSPSupported when the VariationLimit setting is above zero; when
        /// false, OnCreate removes the DSP text view.
        /// </summary>
        private bool m_dspSupported = false;
        /// <summary>
        /// Read from the "hidedoneqty" extra; AssignControls then removes the done quantity input,
        /// its row, its label and the complete checkbox.
        /// </summary>
        private bool m_hideDoneQty = false;
        /// <summary>
        /// Read from the "rechargeavailable" extra in OnCreate, before AssignControls uses it to
        /// decide whether the recharge checkbox is wired up or removed.
        /// </summary>
        private bool m_rechargeAvailable;
        /// <summary>
        /// ObjectStorer key of the item being edited; only set in edit mode.
        /// </summary>
        private string m_guid;
        /// <summary>
        /// From the "enablecontrols" extra; when false PopulateViews makes the whole screen
        /// read-only and hides OK.
        /// </summary>
        private bool m_enableControls;
        private bool m_isSurveyControlTask;
        /// <summary>
        /// Snapshot of the item's code and description taken in PopulateViews; ProcessOKEvent
        /// strips "Code: " and "Description: " prefixes from these snapshots.
        /// </summary>
        private string m_codeText;
        private string m_descriptionText;
        /// <summary>
        /// Contract passed in the extras; used to load the task's DSP rate from the database and
        /// forwarded to TaskLookup when changing task.
        /// </summary>
        private string m_contract = "";

        public TaskAdd() : base()
        {
            // OnCreate tests this flag together with the storage JobDataReset flag to decide
            // whether to close straight away.
            IsJobDataLoaded = true;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.TasksAdd);

            // When the stored job data has been reset, the activity finishes before any control or
            // item setup, because the log text records that job data is not present.
            if (IsJobDataLoaded && AppStorage.GetAppStorageInstance().JobDataReset)
            {
                Log.WriteLog("Exiting activity [" + this.ComponentName.ClassName + "] as cache has been reset and job data is not present", ELogType.Warning);
                Finish();
                return;
            }

            // Order matters: GetDataFromBundle sets m_hideDoneQty and, in add mode, the item;
            // m_rechargeAvailable is read next; AssignControls depends on all of them.
            SetIsDSPSupported();
            GetDataFromBundle();
            m_rechargeAvailable = Intent.GetBooleanExtra("rechargeavailable", false);
            AssignControls();

            if (m_taskMode == "edit")
            {
                // CheckEditTaskDataIsPresent has already set a "datalost" result and finished the
                // activity when this returns.
                if (!CheckEditTaskDataIsPresent()) { return; }

                // The as-cast yields null both when nothing is stored and when the stored object
                // is another type; either case closes the screen below.
                m_dataTaskItem = ObjectStorer.GetData(m_guid) as TemplateControlTaskListItem;
                if (m_dataTaskItem == null)
                {
                    Toast.MakeText(this, "There was a problem with the data. Please try again", ToastLength.Long).Show();
                    Log.WriteLog("There was a problem with the [" + this.ComponentName.ToString() + "] data in the method [" + MethodBase.GetCurrentMethod().Name + "]", ELogType.Error);
                    // Drops the unusable entry so it is not picked up again.
                    ObjectStorer.RemoveData(m_guid);
                    Finish();
                    return;
                }

                // Pre-ticks recharge only when recharge is offered; otherwise the checkbox has
                // been removed from the layout.
                if (m_rechargeAvailable && m_dataTaskItem.Recharged)
                {
                    m_checkBoxRecharge.Checked = true;
                }

                m_doneQty.SetText("0", TextView.BufferType.Normal);
                Title = "Edit Task";
            }

            // The item is non-null here in both modes: add created it in GetDataFromBundle and
            // edit returned early on null.
            FindViewById<TextView>(Resource.Id.TextViewRequiredQty).Text = "Required Qty (" + m_dataTaskItem.UOM + "):";
            TextView TextViewDoneQty = FindViewById<TextView>(Resource.Id.TextViewDoneQty);
            // When m_hideDoneQty removed this label from the layout, the lookup finds nothing, so
            // the null check avoids setting text on a missing view.
            if (TextViewDoneQty != null)
            {
                TextViewDoneQty.Text = "Done Qty (" + m_dataTaskItem.UOM + "):";
            }

            // m_dspQty is only assigned here, after AssignControls, so it must not be used earlier
            // in OnCreate.
            m_dspQty = (TextView)FindViewById(Resource.Id.TextViewDSP);
            if (m_dspSupported)
            {
                AssignDSPQty();
            }
            else
            {
                LinearLayout linearLayoutDSP = FindViewById<LinearLayout>(Resource.Id.linearLayoutDSPQty);
                // The view is removed from the layout but the field keeps its reference, so the
                // enable and disable helpers can still set it.
                linearLayoutDSP.RemoveView(m_dspQty);
            }

            PopulateViews();
            // Keeps the soft keyboard closed on entry even though an EditText gets focus.
            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
        }

        /// <summary>
        /// Returns false after finishing the activity with Canceled and datalost=true, which lets
        /// the caller tell lost stored data apart from a plain back press (datalost=false in
        /// OnBackPressed).
        /// </summary>
        private bool CheckEditTaskDataIsPresent()
        {
            if (!ObjectStorer.IsDataPresent(m_guid))
            {
                Bundle resultBundle = new Bundle();
                resultBundle.PutBoolean("datalost", true);

                Intent returnIntent = new Intent();
                returnIntent.PutExtras(resultBundle);
                SetResult(Result.Canceled, returnIntent);

                Finish();
                return false;
            }

            return true;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        /// <summary>
        /// Looks up the views, adds borders, attaches click and change handlers and sets both
        /// quantities to "0". The recharge checkbox is wired only when recharge is available and
        /// otherwise removed; hiding the done quantity removes its widgets and the complete
        /// checkbox from the root layout.
        /// </summary>
        private void AssignControls()
        {
            LinearLayout ll = FindViewById<LinearLayout>(Resource.Id.layoutTaskAdd);
            // Inserts a black separator at child index 1 of the root layout.
            ll.AddView(VIEWFuncs.GetSeperator(this, Color.Black), 1);

            m_overview = (TextView)FindViewById(Resource.Id.TextViewTaskAddOverview);
            m_doneQty = (EditText)FindViewById(Resource.Id.EditTextDoneQty);
            ViewSupport.AddBorderToView(m_doneQty, this);
            m_requiredQty = (EditText)FindViewById(Resource.Id.EditTextRequiredQty);
            ViewSupport.AddBorderToView(m_requiredQty, this);
            m_checkBoxTaskComplete = FindViewById<CheckBox>(Resource.Id.CheckBoxTaskComplete);
            ViewSupport.AddBorderToView(m_checkBoxTaskComplete, this);

            m_checkBoxRecharge = FindViewById<CheckBox>(Resource.Id.CheckBoxRecharge);
            if (m_rechargeAvailable)
            {
                ViewSupport.AddBorderToView(m_checkBoxRecharge, this);
                m_checkBoxRecharge.CheckedChange += m_checkBoxRecharge_CheckedChange;
                // Re-pricing on every edit of the done quantity keeps the recharge label in step
                // with the number typed.
                m_doneQty.AfterTextChanged += m_doneQty_AfterTextChanged;
            }
            else
            {
                ll.RemoveView(m_checkBoxRecharge);
            }

            m_editTextNotes = (EditText)FindViewById(Resource.Id.EditTextNotes);
            ViewSupport.AddBorderToView(m_editTextNotes, this);

            // Placeholders only; PopulateViews later overwrites both with the item's own
            // quantities.
            m_doneQty.SetText("0", TextView.BufferType.Normal);
            m_requiredQty.SetText("0", TextView.BufferType.Normal);

            m_buttonAddDoneQty = (Button)FindViewById(Resource.Id.ButtonAddDoneQty);
            m_buttonAddDoneQty.Click += bPlusDoneQty_Click;
            m_buttonMinusDoneQty = (Button)FindViewById(Resource.Id.ButtonMinusDoneQty);
            m_buttonMinusDoneQty.Click += bMinusDoneQty_Click;
            m_buttonAddReqQty = (Button)FindViewById(Resource.Id.ButtonAddRequiredQty);
            m_buttonAddReqQty.Click += bPlusReqQty_Click;
            m_buttonMinusReqQty = (Button)FindViewById(Resource.Id.ButtonMinusRequiredQty);
            m_buttonMinusReqQty.Click += bMinusReqQty_Click;

            m_buttonOK = (Button)FindViewById(Resource.Id.ButtonTaskAddOk);
            m_buttonOK.Click += bOk_Click;

            if (m_hideDoneQty)
            {
                ll.RemoveView(m_doneQty);
                LinearLayout linearlayoutDoneQty = FindViewById<LinearLayout>(Resource.Id.linearlayoutDoneQty);
                ll.RemoveView(linearlayoutDoneQty);
                TextView TextViewDoneQty1 = FindViewById<TextView>(Resource.Id.TextViewDoneQty);
                ll.RemoveView(TextViewDoneQty1);
                CheckBox CheckBoxTaskComplete = FindViewById<CheckBox>(Resource.Id.CheckBoxTaskComplete);
                ll.RemoveView(CheckBoxTaskComplete);
            }
        }

        private void m_doneQty_AfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            PopulateRechargeCost();
        }

        /// <summary>
        /// Ticking re-prices the label from the current done quantity; unticking resets it to the
        /// plain prompt.
        /// </summary>
        private void m_checkBoxRecharge_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (e.IsChecked)
            {
                PopulateRechargeCost();
            }
            else
            {
                m_checkBoxRecharge.Text = "Recharge?";
            }
        }

        /// <summary>
        /// Prices the recharge as UnitCost times done quantity plus VAT from the VATRate setting,
        /// given as a percentage. Example: UnitCost 12.5, done 2, VATRate 20 gives amount 25, rate
        /// 0.2, total 30, label "Recharge? £30.00". Survey control tasks and unparseable text leave
        /// the label as it was; the text-change handler calls this whether or not the box is
        /// ticked.
        /// </summary>
        private void PopulateRechargeCost()
        {
            float qty = 0;
            if (m_dataTaskItem != null && !m_isSurveyControlTask && float.TryParse(m_doneQty.Text, out qty))
            {
                double amount = m_dataTaskItem.UnitCost * qty;
                Settings s = Settings.GetSettings("PopulateRechargeCost");
                // The setting holds a percentage, so dividing by 100 turns 20 into 0.2; the
                // default 0 adds no VAT.
                double VATRate = s.GetSettingValueDouble("VATRate", 0) / 100;
                double total = amount + (amount * VATRate);

                m_checkBoxRecharge.Text = "Recharge? £" + total.ToString("0.00");
            }
        }

        /// <summary>
        /// Shows the item's DSP rate with two decimals, so 3.5 becomes "DSP: 3.50".
        /// </summary>
        private void AssignDSPQty()
        {
            if (m_dataTaskItem != null)
            {
                m_dspQty.SetText("DSP: " + m_dataTaskItem.DSPRate.ToString("0.00"), TextView.BufferType.Normal);
            }
            else
            {
                m_dspQty.SetText("DSP: 0", TextView.BufferType.Normal);
            }
        }

        /// <summary>
        /// Reads mode, contract and flag extras. Edit mode keeps only the guid for the ObjectStorer
        /// lookup in OnCreate; add mode builds a new item flagged AddedOnHH from the selected code
        /// and description, looks up its unit cost and UOM by code, and takes the DSP rate from the
        /// database task's CustVal1 when that is non-zero.
        /// </summary>
        private void GetDataFromBundle()
        {
            Bundle extra = this.Intent.Extras;
            m_taskMode = extra.GetString("taskmode");
            m_contract = Intent.GetStringExtra("contract");
            m_hideDoneQty = Intent.GetBooleanExtra("hidedoneqty", false);
            m_enableControls = Intent.GetBooleanExtra("enablecontrols", false);
            m_isSurveyControlTask = Intent.GetBooleanExtra("issurveycontroltask", false);

            if (m_taskMode == "edit")
            {
                m_guid = extra.GetString("guid");
            }
            else //add
            {
                m_dataTaskItem = new TemplateControlTaskListItem()
                {
                    AddedOnHH = true
                };

                m_dataTaskItem.Code = extra.GetString("selectedtask");
                m_dataTaskItem.Description = extra.GetString("selecteddescription");
                m_dataTaskItem.UnitCost = TemplateControlTaskListItem.GetUnitCost(m_dataTaskItem.Code);
                m_dataTaskItem.UOM = TemplateControlTaskListItem.GetUOM(m_dataTaskItem.Code);

                Aldator.Connect.JobLibrary.Task t = Aldator.Connect.JobLibrary.Task.LoadFromDatabase(m_contract, m_dataTaskItem.Code);
                if (t != null)
                {
                    double value = t != null ? t.CustVal1 : 0;
                    // A zero CustVal1 leaves DSPRate at the new item's default.
                    if (value != 0)
                    {
                        m_dataTaskItem.DSPRate = value;
                    }
                }
            }
        }

        private void SetIsDSPSupported()
        {
            // Any VariationLimit above zero turns on the DSP display; the default 0 keeps it off.
            if (TasksSupport.Instance.GetSettingValueDouble("VariationLimit", 0) > 0)
            {
                m_dspSupported = true;
            }
        }

        /// <summary>
        /// The "Change Task" menu is inflated only for items added on the handheld that are not yet
        /// complete, judged when Android builds the menu.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            if (m_dataTaskItem != null)
            {
                if (m_dataTaskItem.AddedOnHH && (!m_dataTaskItem.Complete))
                {
                    new MenuInflater(this).Inflate(Resource.Menu.TaskAddActionMenu, menu);
                }
            }

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            // Matches on the menu item's title text, so the title in TaskAddActionMenu must stay
            // "Change Task" for this to fire.
            if (item.TitleFormatted.ToString() == "Change Task")
            {
                ChangeTheTask();
            }

            return base.OnMenuItemSelected(featureId, item);
        }

        /// <summary>
        /// Opens TaskLookup in change mode with request code 100, passing the contract and recharge
        /// and survey flags; the chosen code and description come back through OnActivityResult.
        /// </summary>
        private void ChangeTheTask()
        {
            Bundle extra = new Bundle();
            extra.PutBoolean("ischangemode", true);
            extra.PutString("contract", m_contract);
            extra.PutBoolean("hidedoneqty", false);
            extra.PutBoolean("rechargeavailable", m_rechargeAvailable);
            extra.PutBoolean("issurveycontroltask", m_isSurveyControlTask);

            Intent returnIntent = new Intent();
            returnIntent.PutExtras(extra);
            returnIntent.SetClass(this, typeof(TaskLookup));
            StartActivityForResult(returnIntent, 100);
        }

        /// <summary>
        /// Any Ok result, whatever the request code, replaces the item's code, description, UOM and
        /// unit cost. PopulateViews resets the inputs from the item, which still holds its old
        /// quantities and notes, so the values the user had entered are saved first and put back
        /// afterwards.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (resultCode == Result.Ok)
            {
                string code = data.GetStringExtra("code");
                string description = data.GetStringExtra("description");

                m_dataTaskItem.Code = code;
                m_dataTaskItem.Description = description;
                m_dataTaskItem.UOM = TemplateControlTaskListItem.GetUOM(code);
                m_dataTaskItem.UnitCost = TemplateControlTaskListItem.GetUnitCost(code);

                string enteredDoneQty = m_doneQty.Text;
                string enteredRequiredQty = m_requiredQty.Text;
                string enteredNotes = m_editTextNotes.Text;
                bool enteredComplete = m_checkBoxTaskComplete.Checked;

                PopulateViews();

                m_doneQty.Text = enteredDoneQty;
                m_requiredQty.Text = enteredRequiredQty;
                m_editTextNotes.Text = enteredNotes;
                m_checkBoxTaskComplete.Checked = enteredComplete;
            }
        }

        /// <summary>
        /// Builds the overview as "Description (Code)", or just the code when the description is
        /// empty (e.g. "Drain clear (D1)" versus "D1"), copies the item's quantities, notes and
        /// completion into the inputs, then sets enabled state. With controls disabled everything
        /// is locked; otherwise required quantity follows SetRequiredQtyEnabled and the remaining
        /// inputs are enabled.
        /// </summary>
        private void PopulateViews()
        {
            m_codeText = m_dataTaskItem.Code;
            m_descriptionText = m_dataTaskItem.Description;
            Java.Lang.StringBuilder sb = new Java.Lang.StringBuilder();

            if (m_descriptionText != "")
            {
                sb.Append(m_descriptionText);
                sb.Append(" (");
                sb.Append(m_codeText);
                sb.Append(")");
            }
            else
            {
                sb.Append(m_codeText);
            }

            m_overview.SetText(sb.ToString(), TextView.BufferType.Normal);

            m_doneQty.SetText(m_dataTaskItem.DoneQty.ToString(), TextView.BufferType.Normal);
            m_requiredQty.SetText(m_dataTaskItem.RequiredQty.ToString(), TextView.BufferType.Normal);
            m_editTextNotes.SetText(m_dataTaskItem.Notes, TextView.BufferType.Normal);
            m_checkBoxTaskComplete.Checked = m_dataTaskItem.Complete;

            if (!m_enableControls)
            {
                DisableAllControls();
            }
            else
            {
                SetRequiredQtyEnabled();
                // Both branches enable the same set of controls; required quantity was already
                // decided by SetRequiredQtyEnabled.
                if (!m_dataTaskItem.AddedOnHH)
                {
                    EnableControlsHHAdded();
                }
                else
                {
                    EnableAllControls();
                }
            }
        }

        private void EnableAllControls()
        {
            m_doneQty.Enabled = true;
            m_buttonAddDoneQty.Enabled = true;
            m_buttonMinusDoneQty.Enabled = true;
            m_buttonOK.Enabled = true;
            m_editTextNotes.Enabled = true;
            m_checkBoxTaskComplete.Enabled = true;
            m_dspQty.Enabled = true;
        }

        private void EnableControlsHHAdded()
        {
            m_doneQty.Enabled = true;
            m_buttonAddDoneQty.Enabled = true;
            m_buttonMinusDoneQty.Enabled = true;
            m_buttonOK.Enabled = true;
            m_editTextNotes.Enabled = true;
            m_checkBoxTaskComplete.Enabled = true;
            m_dspQty.Enabled = true;
        }

        /// <summary>
        /// Read-only mode: locks every input, hides OK and marks the item as complete when loaded,
        /// so ProcessOKEvent would not stamp a new DoneDT.
        /// </summary>
        private void DisableAllControls()
        {
            m_dspQty.Enabled = false;
            m_itemCompleteWhenLoaded = true;
            m_doneQty.Enabled = false;
            m_buttonAddDoneQty.Enabled = false;
            m_buttonMinusDoneQty.Enabled = false;
            m_requiredQty.Enabled = false;
            m_buttonAddReqQty.Enabled = false;
            m_buttonMinusReqQty.Enabled = false;
            m_buttonOK.Enabled = false;
            m_buttonOK.Visibility = ViewStates.Invisible;
            m_editTextNotes.Enabled = false;
            m_checkBoxTaskComplete.Enabled = false;
        }

        /// <summary>
        /// Survey control tasks always allow editing the required quantity; other tasks follow the
        /// RequiredQtyEditable setting, default false. In edit mode an item not added on the
        /// handheld is always locked, so a survey task loaded from the job still cannot change its
        /// required quantity.
        /// </summary>
        private void SetRequiredQtyEnabled()
        {
            bool requiredQtyEnabled;
            if (m_isSurveyControlTask)
            {
                requiredQtyEnabled = true;
            }
            else
            {
                Settings s = Settings.GetSettings("SetRequiredQtyEnabled");
                requiredQtyEnabled = s.GetSettingValueBoolean("RequiredQtyEditable", false);
            }

            if (m_taskMode == "edit")
            {
                if (!m_dataTaskItem.AddedOnHH)
                {
                    requiredQtyEnabled = false;
                }
            }

            m_requiredQty.Enabled = requiredQtyEnabled;
            m_buttonAddReqQty.Enabled = requiredQtyEnabled;
            m_buttonMinusReqQty.Enabled = requiredQtyEnabled;
        }

        /// <summary>
        /// Returns Canceled with datalost=false so the caller knows the stored data was fine and
        /// the user simply backed out.
        /// </summary>
        public override void OnBackPressed()
        {
            Bundle resultBundle = new Bundle();
            resultBundle.PutBoolean("datalost", false);

            Intent returnIntent = new Intent();
            returnIntent.PutExtras(resultBundle);
            SetResult(Result.Canceled, returnIntent);

            Finish();

            base.OnBackPressed();
        }

        /// <summary>
        /// Read helpers return -1 when parsing fails, so an entered value of exactly -1 is also
        /// rejected here. After Validate passes, a done quantity above zero on an incomplete task
        /// prompts whether to mark it complete; both dialog answers end in ProcessOKEvent.
        /// </summary>
        private void bOk_Click(object sender, EventArgs e)
        {
            float requiredQty = ReadRequiredQty();
            float doneQty = ReadDoneQty();

            if (requiredQty == -1)
            {
                MessageBox.Show("Please enter a valid required qty", "Invalid required qty", this);
                return;
            }

            if (doneQty == -1)
            {
                MessageBox.Show("Please enter a valid done qty", "Invalid done qty", this);
                return;
            }

            if (Validate(requiredQty, doneQty))
            {
                if (!m_checkBoxTaskComplete.Checked && doneQty > 0)
                {
                    AndroidDialogBox.ShowDialogBox(this, "Set Task as Done?", "You have done " + doneQty + " of this task. Do you wish to set it as complete?", "Yes", "No", UserChoseToSetTaskAsComplete, UserChoseNotToSetTaskAsComplete);
                }
                else
                {
                    ProcessOKEvent();
                }
            }
        }

        private void UserChoseToSetTaskAsComplete(object sender, DialogClickEventArgs e)
        {
            m_checkBoxTaskComplete.Checked = true;
            ProcessOKEvent();
        }

        private void UserChoseNotToSetTaskAsComplete(object sender, DialogClickEventArgs e)
        {
            ProcessOKEvent();
        }

        /// <summary>
        /// Writes the inputs back into the item, stamps DoneDT when it becomes complete, stores the
        /// item in ObjectStorer and returns the resulting guid with Ok. Any exception sends alert
        /// 5953 and closes with Canceled through ShowErrorMessageAndClose.
        /// </summary>
        private void ProcessOKEvent()
        {
            try
            {
                Log.WriteLog("Task Add ProcessOKEvent, textview code is [" + (m_codeText == null ? "textview is null" : m_codeText) + "]", ELogType.Debug);
                Log.WriteLog("Task Add ProcessOKEvent, textview description is [" + (m_descriptionText == null ? "textview is null" : m_descriptionText) + "]", ELogType.Debug);

                // Strips a leading "Code: " label, e.g. "Code: AB12" becomes "AB12"; a plain code
                // is left alone.
                if ((m_codeText.Length > 6) && (m_codeText.Substring(0, 6) == "Code: "))
                {
                    m_dataTaskItem.Code = m_codeText.Substring(6);
                }

                if (m_descriptionText != null && m_descriptionText.Length > 13 && m_descriptionText.Substring(0, 13) == "Description: ")
                {
                    m_dataTaskItem.Description = m_descriptionText.Substring(13);
                }

                // A blank or whitespace-only code aborts the save with the error toast instead of
                // storing an unusable item.
                if (m_dataTaskItem.Code.Trim() == "")
                {
                    Log.WriteLog("The task code was empty in TaskAdd.ProcessOKEvent", ELogType.Debug);
                    ShowErrorMessageAndClose();
                    return;
                }

                // Re-reads both fields; bOk_Click already rejected -1, so these hold parsed
                // values.
                m_dataTaskItem.RequiredQty = ReadRequiredQty();
                m_dataTaskItem.DoneQty = ReadDoneQty();
                m_dataTaskItem.Complete = m_checkBoxTaskComplete.Checked;
                m_dataTaskItem.Notes = m_editTextNotes.Text;
                // Without recharge the item's Recharged value is left as it was loaded.
                if (m_rechargeAvailable)
                {
                    m_dataTaskItem.Recharged = m_checkBoxRecharge.Checked;
                }

                // DoneDT is set only when the item is complete on save and was not loaded
                // read-only.
                if (!m_itemCompleteWhenLoaded && m_dataTaskItem.Complete)
                {
                    m_dataTaskItem.DoneDT = TConverting.GetCurrentDT();
                }

                // The guid returned by AddData is what the caller receives to fetch the saved
                // item.
                string guid = ObjectStorer.AddData(m_dataTaskItem);

                Bundle resultBundle = new Bundle();
                resultBundle.PutString("guid", guid);

                Intent returnIntent = new Intent();
                returnIntent.PutExtras(resultBundle);
                SetResult(Result.Ok, returnIntent);

                Finish();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5953, "A problem occurred adding / editing a task", ex, 2);
                ShowErrorMessageAndClose();
            }
        }

        /// <summary>
        /// Closes with Canceled and no "datalost" extra, after telling the user the save failed.
        /// </summary>
        private void ShowErrorMessageAndClose()
        {
            Toast.MakeText(this, "A problem occurred saving the task. Please contact support", ToastLength.Long).Show();

            Intent returnIntent = new Intent();
            SetResult(Result.Canceled, returnIntent);

            Finish();
        }

        /// <summary>
        /// Survey control tasks need a non-zero required quantity; other tasks added on the
        /// handheld need at least one of required or done to be non-zero (0 and 0 fails, 0 and 1
        /// passes); tasks loaded from the job always pass.
        /// </summary>
        private bool Validate(float reqQty, float doneQty)
        {
            if (m_isSurveyControlTask)
            {
                if (reqQty == 0)
                {
                    MessageBox.Show("You must enter the required quantity", "Enter quantity", this);
                    return false;
                }
            }
            else
            {
                if (m_dataTaskItem.AddedOnHH)
                {
                    if (reqQty == 0 && doneQty == 0)
                    {
                        MessageBox.Show("Required Qty and Done Qty cannot both be 0", "Alter quantities", this);
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the parsed done quantity, or -1 when TConverting.ToFloat throws, after logging
        /// the text that failed.
        /// </summary>
        private float ReadDoneQty()
        {
            float qty = -1;

            try
            {
                qty = TConverting.ToFloat(m_doneQty.Text);
            }
            catch (Exception)
            {
                Log.WriteLog("A problem occurred reading the done qty of [" + m_doneQty.Text + "]", ELogType.Error);
            }

            return qty;
        }

        /// <summary>
        /// Same contract as ReadDoneQty: -1 signals unparseable required quantity text.
        /// </summary>
        private float ReadRequiredQty()
        {
            float qty = -1;

            try
            {
                qty = TConverting.ToFloat(m_requiredQty.Text);
            }
            catch (Exception)
            {
                Log.WriteLog("A problem occurred reading the required qty of [" + m_requiredQty.Text + "]", ELogType.Error);
            }

            return qty;
        }

        /// <summary>
        /// Empty text counts as 0, unparseable text leaves the field untouched, and the result
        /// never drops below 0: 0.5 becomes -0.5 and is clamped to 0.
        /// </summary>
        private void bMinusDoneQty_Click(object sender, EventArgs e)
        {
            float value = 0;

            if (m_doneQty.Text != "")
            {
                try
                {
                    value = TConverting.ToFloat(m_doneQty.Text);
                }
                catch (Exception)
                {
                    return;
                }
            }

            value -= 1;
            if (value < 0)
            {
                value = 0;
            }

            m_doneQty.Text = value.ToString();
        }

        /// <summary>
        /// Empty text counts as 0 and unparseable text is left untouched; there is no upper bound,
        /// so 2.5 becomes 3.5.
        /// </summary>
        private void bPlusDoneQty_Click(object sender, EventArgs e)
        {
            float value = 0;

            if (m_doneQty.Text != "")
            {
                try
                {
                    value = TConverting.ToFloat(m_doneQty.Text);
                }
                catch (Exception)
                {
                    return;
                }
            }

            value += 1;

            m_doneQty.Text = value.ToString();
        }

        /// <summary>
        /// Mirrors bMinusDoneQty_Click for the required quantity, clamping at 0.
        /// </summary>
        private void bMinusReqQty_Click(object sender, EventArgs e)
        {
            float value = 0;

            if (m_requiredQty.Text != "")
            {
                try
                {
                    value = TConverting.ToFloat(m_requiredQty.Text);
                }
                catch (Exception)
                {
                    return;
                }
            }

            value -= 1;
            if (value < 0)
            {
                value = 0;
            }

            m_requiredQty.Text = value.ToString();
        }

        /// <summary>
        /// Mirrors bPlusDoneQty_Click for the required quantity, with no upper bound.
        /// </summary>
        private void bPlusReqQty_Click(object sender, EventArgs e)
        {
            float value = 0;

            if (m_requiredQty.Text != "")
            {
                try
                {
                    value = TConverting.ToFloat(m_requiredQty.Text);
                }
                catch (Exception)
                {
                    return;
                }
            }

            value += 1;

            m_requiredQty.Text = value.ToString();
        }
    }

    /// <summary>
    /// List adapter over the public Tasks list; Count and the indexer read it directly, so changes
    /// to the list show on the next refresh. Each row is inflated fresh, ignoring convertView, and
    /// shows "Description (Code)" or the code, then "2 of 5 done", " (recharged)" when flagged, and
    /// the notes on a further line when present.
    /// </summary>
    class TaskListAdapter : BaseAdapter<TemplateControlTaskListItem>
    {
        Activity m_context;
        public List<TemplateControlTaskListItem> Tasks;

        public TaskListAdapter(Activity context, List<TemplateControlTaskListItem> tasks) : base()
        {
            m_context = context;
            this.Tasks = tasks;
        }

        public override int Count
        {
            get { return Tasks.Count; }
        }

        public override TemplateControlTaskListItem this[int position]
        {
            get { return Tasks[position]; }
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            TemplateControlTaskListItem task = Tasks[position];
            View view = m_context.LayoutInflater.Inflate(Resource.Layout.TaskListItem, parent, false);

            TextView textView = view.FindViewById(Resource.Id.TaskDescription) as TextView;
            string taskText;

            if (task.Description == "")
            {
                taskText = task.Code;
            }
            else
            {
                taskText = task.Description + " (" + task.Code + ")";
            }

            taskText += Environment.NewLine + task.DoneQty.ToString() + " of " + task.RequiredQty.ToString() + " done";
            if (task.Recharged) { taskText += " (recharged)"; }
            if (task.Notes != null && task.Notes.Length > 0)
            {
                taskText += Environment.NewLine + task.Notes;
            }
            textView.SetText(taskText, TextView.BufferType.Normal);

            ImageView image = view.FindViewById<ImageView>(Resource.Id.TaskImage);
            // The green tick is set only for complete tasks; other rows keep whatever image the
            // layout defines.
            if (task.Complete)
            {
                image.SetImageDrawable(Android.Support.V4.Content.ContextCompat.GetDrawable(m_context, Resource.Drawable.circletickgreen));
            }

            return view;
        }

        /// <summary>
        /// The row id is simply the position, so ids are not stable if the list is reordered.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }
    }
}
