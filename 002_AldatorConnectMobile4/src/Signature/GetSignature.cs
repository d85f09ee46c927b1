/*
 * Runs a step-by-step signature capture for a job in four tabs, added in this order: a time taken,
 * the drawn signature, a reason when the signature came back blank, and the signee's name. All
 * progress lives in one SignatureProcess object. Each button handler updates its completion flags,
 * then calls ConfigureTabs, which rebuilds tab visibility, the current tab and which views are
 * enabled from those flags alone. OnCreate reads the intent and template, finds views and adds the
 * tabs; after a pause OnCreatePart2 sizes the layout and adds the SketchView, and a second pause
 * sets the brush width. Complete stores the process with ObjectStorer and returns its key to the
 * caller under "guid".
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Widget;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary;
using Aldator.ConnectMobile4.Support;
using Aldator.ConnectMobile4.Templates;
using Aldator.ConnectMobile4.Templates.TemplateForms;
using TCommon = Aldator.Common;
using TConnect = Aldator.Connect.JobLibrary;
using TTemplateF = Aldator.Connect.JobLibrary.TemplateProcessing;

namespace Aldator.ConnectMobile4.Signature
{
    [Activity(Label = "Signature")]
    public class GetSignature : BaseTabActivity
    {
        TimeTabViews m_timeTabViews;
        SignatureTabViews m_signatureTabViews;
        NoSigReasonTabViews m_noSigReasonTabViews;
        SigneeNameTabViews m_signeeNameTabViews;
        SketchView m_SketchView;
        /// <summary>
        /// Signature settings from the job's template; stays null when the intent carries no job
        /// id, and IsTimeRequired and FindTimesViews both handle that null.
        /// </summary>
        TConnect.Template.TProcessingFlow.Signature m_signatureTemplate = null;
        bool m_locked;
        /// <summary>
        /// Lock state of the drawing area, mirrored into the SketchView. The null check lets the
        /// flag be set before OnCreatePart2 has created the view.
        /// </summary>
        bool Locked
        {
            get
            {
                return m_locked;
            }
            set
            {
                if (m_SketchView != null)
                {
                    m_SketchView.Locked = value;
                }
                m_locked = value;
            }
        }
        /// <summary>
        /// Time of the last tap on the lock button while locked; m_Lock_Click unlocks only when two
        /// taps fall within 2 seconds. It starts at default(DateTime), so the first tap alone never
        /// unlocks.
        /// </summary>
        DateTime m_unlockClickTime;
        /// <summary>
        /// Set the first time the name field is focused or a suggested name is tapped, so the field
        /// is cleared and its text turned black only once and a chosen name is not wiped later.
        /// </summary>
        bool m_userStartedEnteringName;

        /// <summary>
        /// Reasons loaded for the missing-signature spinner; spinner position N maps to Reasons[N -
        /// 1] because position 0 is a placeholder.
        /// </summary>
        ReasonType m_allReasons;
        string m_signeeName;
        string m_customer;
        string m_prompt;
        string m_details;
        bool m_isLandscape;
        int m_jobID;
        /// <summary>
        /// When true the user's own name is not offered, and a finished signature or reason
        /// completes the activity without showing the name tab.
        /// </summary>
        bool m_hideUser;
        bool m_showTAndCs;
        string m_tAndCs;
        SignatureProcess m_signatureProcess;

        public GetSignature()
        {
            // Makes the JobDataReset check in OnCreate apply to this activity.
            IsJobDataLoaded = true;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            RequestedOrientation = ViewSupport.GetOrientation(this);
            // Both landscape orientations count as landscape; OnCreatePart2 uses this to choose
            // the button column and sketch sizes.
            m_isLandscape = (RequestedOrientation == ScreenOrientation.ReverseLandscape) || (RequestedOrientation == ScreenOrientation.Landscape);
            SetContentView(Resource.Layout.GetSignature);
            // If the cached job data was reset, the activity returns Canceled at once and skips
            // all setup.
            if (IsJobDataLoaded && Common.DataStorage.AppStorage.GetAppStorageInstance().JobDataReset)
            {
                Common.Log.WriteLog("Exiting activity ["+ComponentName.ClassName+"] as cache has been reset and job data is not present", ELogType.INFO);
                Intent result = new Intent();
                SetResult(Result.Canceled, result);
                Finish();
                return;
            }
            // Must come before the template lookup, because it sets m_jobID.
            GetDataFromIntent();
            if (m_jobID != -1)
            {
                Aldator.ConnectMobile4.Templates.JobTemplateFormDataContainer jtdc = JobTemplateForm.DataList.GetDataForGivenJob(m_jobID, reloadJobObjectIfMissing:true);
                // The template must be loaded before FindViews, because FindTimesViews reads its
                // time picker prompt, and before SignatureProcess is built, because IsTimeRequired
                // reads it.
                m_signatureTemplate = TemplateList.GetTemplate(jtdc.LoadedJob.Template).ProcessingFlow.TSignature;
            }
            FindViews();
            // The tab initialisers below store their TabSpecs in this object, so it has to exist
            // first. The tabs are added as index 0 Time, 1 Signature, 2 NoSigReason and 3
            // SigneeName, and the Configure methods rely on those indices.
            m_signatureProcess = new SignatureProcess(IsTimeRequired());
            InitialiseGetTimeTab();
            InitialiseSignatureTab();
            InitialiseNoSigReasonTab();
            InitialiseSigneeNameTab();
            ViewSupport.ConfigureTabHeaders(this, TabHost.TabWidget);
            // Layout sizes read in OnCreatePart2, such as TabHost.TabContentView.Height, are taken
            // after a 250 ms pause, when the tab host has had time to lay out.
            new Pause(250, RunOnCreatePart2, this).PauseOnAnotherThread();
        }

        /// <summary>
        /// Sets the title text of every tab header to the given size in scaled pixels.
        /// </summary>
        private void AdjustTitleSize(int size)
        {
            TabWidget tab = TabHost.TabWidget;
            for (int i = 0; i < tab.ChildCount; i++)
            {
                ((TextView)tab.GetChildAt(i).FindViewById(Android.Resource.Id.Title)).SetTextSize(ComplexUnitType.Sp, size);
            }
        }

        /// <summary>
        /// A time is required only when a template is loaded and it turns on the time picker.
        /// </summary>
        private bool IsTimeRequired()
        {
            if (m_signatureTemplate == null)
            {
                return false;
            }
            else
            {
                return m_signatureTemplate.UseTimePicker;
            }
        }

        private void FindViews()
        {
            FindTimesViews();
            FindSignatureViews();
            FindNoSigReasonViews();
            FindGetNameViews();
        }

        /// <summary>
        /// Collects the name tab's views and wires its Back and Finish buttons.
        /// </summary>
        private void FindGetNameViews()
        {
            m_signeeNameTabViews = new SigneeNameTabViews();
            m_signeeNameTabViews.SigneeNameLinearLayout = FindViewById<LinearLayout>(Resource.Id.SigneeNameTab_SigneeNameLinearLayout);
            m_signeeNameTabViews.SigneeNameButtonsLinearLayout = FindViewById<LinearLayout>(Resource.Id.SigneeNameTab_signeeNameButtonLinearLayout);
            m_signeeNameTabViews.RelativeLayout = FindViewById<RelativeLayout>(Resource.Id.SigneeNameTab_rLayoutSigneeNameManualEntry);
            m_signeeNameTabViews.BackButton = FindViewById<Button>(Resource.Id.SigneeNameTab_btnGetSigneeNameBack);
            m_signeeNameTabViews.Name2TextView = FindViewById<TextView>(Resource.Id.SigneeNameTab_tViewSuggestedName2);
            m_signeeNameTabViews.Name1TextView = FindViewById<TextView>(Resource.Id.SigneeNameTab_tViewSuggestedName);
            m_signeeNameTabViews.FinishButton = FindViewById<Button>(Resource.Id.SigneeNameTab_btnGetSigneeNameFinish);
            m_signeeNameTabViews.EnteredNameEditText = FindViewById<EditText>(Resource.Id.SigneeNameTab_m_editTextSigneeName);

            m_signeeNameTabViews.BackButton.Click += new EventHandler(SigneeNameBackButton_Click);
            m_signeeNameTabViews.FinishButton.Click += new EventHandler(SigneeNameFinishButton_Click);
        }

        void SigneeNameFinishButton_Click(object sender, EventArgs e)
        {
            // Rejects an empty field and also the text "Enter name here...", so that text is never
            // accepted as a name.
            if (m_signeeNameTabViews.EnteredNameEditText.Text == "" || m_signeeNameTabViews.EnteredNameEditText.Text == "Enter name here...")
            {
                MessageBox.Show("You must select / enter a name", "Enter Name", this);
                return;
            }
            m_signatureProcess.SigneeData.EnteredName = m_signeeNameTabViews.EnteredNameEditText.Text;
            Complete();
        }

        void Complete()
        {
            // ObjectStorer returns a string key for the stored process; the caller gets that key
            // under "guid" and uses it to fetch the finished process.
            string guid = Support.ObjectStorer.AddData(m_signatureProcess);
            Intent intent = new Intent();
            Bundle bundle = new Bundle();
            bundle.PutString("guid", guid);
            intent.PutExtras(bundle);

            SetResult(Result.Ok, intent);
            Finish();
        }
        /// <summary>
        /// Undoes the last step before the name tab. If a signature was drawn, the signature is
        /// marked incomplete so ConfigureTabs unlocks and re-enables the signature tab. Otherwise
        /// the reason is marked incomplete, which shows the reason tab again with its views
        /// enabled. Either way the name tab is hidden, because neither of its conditions still
        /// holds.
        /// </summary>
        void SigneeNameBackButton_Click(object sender, EventArgs e)
        {
            m_signatureProcess.SigneeData.EnteredName = null;
            m_signeeNameTabViews.EnteredNameEditText.Text = "";
            m_signatureProcess.SigneeData.IsComplete = false;
            if (m_signatureProcess.SignatureData.WasSignaturePresent)
            {
                m_signatureProcess.SignatureData.IsComplete = false;
                m_signatureProcess.SignatureData.WasSignaturePresent = false;
            }
            else
            {
                m_signatureProcess.NoSignatureData.IsComplete = false;
            }
            ConfigureTabs(false);
        }

        private void FindNoSigReasonViews()
        {
            m_noSigReasonTabViews = new NoSigReasonTabViews();
            m_noSigReasonTabViews.RelativeLayout = (RelativeLayout)FindViewById(Resource.Id.NoSigReasonTab_MainLayout);
            m_noSigReasonTabViews.ButtonsLinearLayout = FindViewById<LinearLayout>(Resource.Id.NoSigReasonTab_NoSigReasonButtonsLinearLayout);
            m_noSigReasonTabViews.Spinner = FindViewById<Spinner>(Resource.Id.NoSigReasonTab_spinnerReasons);
            m_noSigReasonTabViews.NextButton = (Button)FindViewById(Resource.Id.NoSigReasonTab_NextButton);
            m_noSigReasonTabViews.BackButton = (Button)FindViewById(Resource.Id.NoSigReasonTab_BackButton);

            m_noSigReasonTabViews.NextButton.Click += new EventHandler(NoSigNextButton_Click);
            m_noSigReasonTabViews.BackButton.Click += new EventHandler(NoSigBackButton_Click);
        }
        /// <summary>
        /// Returns from the reason tab to the signature tab: it resets the spinner to the
        /// placeholder and clears the reason, and it clears SignatureData.IsComplete. With that
        /// flag cleared, ConfigureTabs hides this tab and unlocks the drawing area for a new
        /// attempt.
        /// </summary>
        void NoSigBackButton_Click(object sender, EventArgs e)
        {
            m_noSigReasonTabViews.Spinner.SetSelection(0);
            m_signatureProcess.NoSignatureData.IsComplete = false;
            m_signatureProcess.NoSignatureData.IsRequired = false;
            m_signatureProcess.NoSignatureData.NoSignatureReason = null;
            m_signatureProcess.SignatureData.IsComplete = false;
            ConfigureTabs(false);
        }
        void NoSigNextButton_Click(object sender, EventArgs e)
        {
            // Position 0 is the "<Please Select>" placeholder.
            if (m_noSigReasonTabViews.Spinner.SelectedItemPosition == 0)
            {
                Toast.MakeText(this, "You must choose a reason why a signature was not taken", ToastLength.Short).Show();
                return;
            }
            if (m_allReasons.Reasons.Count == 0)
            {
                Toast.MakeText(this, "No reasons present - contact support", ToastLength.Short).Show();
                return;
            }
            m_signatureProcess.NoSignatureData.IsComplete = true;
            // The minus 1 skips the placeholder. If no reasons are loaded, the only other entry is
            // the "contact support" text, which is turned away above.
            m_signatureProcess.NoSignatureData.NoSignatureReason = m_allReasons.Reasons[m_noSigReasonTabViews.Spinner.SelectedItemPosition - 1];
            // With the user hidden, a chosen reason ends the activity; otherwise ConfigureTabs
            // shows the name tab, because NoSignatureData.IsComplete is now true.
            if (m_hideUser)
            {
                Complete();
            }
            else
            {
                ConfigureTabs(false);
            }
        }

        private void FindSignatureViews()
        {
            m_signatureTabViews = new SignatureTabViews();
            m_signatureTabViews.RelativeLayout = (RelativeLayout)FindViewById(Resource.Id.SigneeTab_MainLayout);
            m_signatureTabViews.AdditionalDetailsTextView = (TextView)FindViewById(Resource.Id.SigneeTab_AdditionalDetails);
            m_signatureTabViews.ClearButton = (Button)FindViewById(Resource.Id.SigneeTab_btnClear);
            m_signatureTabViews.LockButton = (Button)FindViewById(Resource.Id.SigneeTab_btnLock);
            m_signatureTabViews.BackButton = (Button)FindViewById(Resource.Id.SigneeTab_btnBack);
            m_signatureTabViews.NextButton = (Button)FindViewById(Resource.Id.SigneeTab_btnOk);
            m_signatureTabViews.TAndCsTextView = (TextView)FindViewById(Resource.Id.SigneeTab_TAndCsTextView);
            m_signatureTabViews.SignatureDataLayout = (LinearLayout)FindViewById(Resource.Id.SigneeTab_LinearLayoutMain);
            m_signatureTabViews.SignatureButtonsLinearLayout = (LinearLayout)FindViewById(Resource.Id.SigneeTab_SignatureButtonsLinearLayout);

            m_signatureTabViews.ClearButton.Click += new EventHandler(m_Clear_Click);
            m_signatureTabViews.LockButton.Click += new EventHandler(m_Lock_Click);
            m_signatureTabViews.NextButton.Click += new EventHandler(m_SignatureOK_Click);
            m_signatureTabViews.BackButton.Click += new EventHandler(SignatureBackButton_Click);
        }
        /// <summary>
        /// Going back to the time tab discards the drawing and all signature flags and marks the
        /// time incomplete, so ConfigureTabs hides the signature tab until a time is chosen again.
        /// A Back button only remains when a time is required (see ConfigureSignatureTab).
        /// </summary>
        void SignatureBackButton_Click(object sender, EventArgs e)
        {
            m_SketchView.Clear();
            m_signatureProcess.SignatureData.IsComplete = false;
            m_signatureProcess.SignatureData.Bitmap = null;
            m_signatureProcess.SignatureData.WasSignaturePresent = false;
            m_signatureProcess.TimeTakenData.IsComplete = false;
            ConfigureTabs(false);
        }

        private void FindTimesViews()
        {
            m_timeTabViews = new TimeTabViews();
            m_timeTabViews.RelativeLayout = (RelativeLayout)FindViewById(Resource.Id.TimeTab_MainLayout);
            m_timeTabViews.LinearLayoutButtons = FindViewById<LinearLayout>(Resource.Id.TimeTab_TimeTabButtonsLinearLayout);
            m_timeTabViews.TextView = (TextView)FindViewById(Resource.Id.TimeTab_TimeTextView);
            m_timeTabViews.Spinner = (Spinner)FindViewById(Resource.Id.TimeTab_TimeSpinner);
            m_timeTabViews.NextButton = (Button)FindViewById(Resource.Id.TimeTab_NextButton);
            m_timeTabViews.NextButton.Click += new EventHandler(TimeNextButton_Click);
            // With no template loaded, the text view keeps whatever text the layout gives it.
            if (m_signatureTemplate != null)
            {
                m_timeTabViews.TextView.Text = m_signatureTemplate.TimePickerPrompt;
            }
        }
        void TimeNextButton_Click(object sender, EventArgs e)
        {
            // Position 0 is the "<Please Select>" placeholder.
            if (m_timeTabViews.Spinner.SelectedItemPosition == 0)
            {
                Toast.MakeText(this, "You must choose a time", ToastLength.Short).Show();
                return;
            }
            // The stored result is the spinner's text, such as "1:30", not a TimeSpan.
            string selectedTime = m_timeTabViews.Spinner.SelectedItem.ToString();
            m_signatureProcess.TimeTakenData.Result = selectedTime;
            m_signatureProcess.TimeTakenData.IsComplete = true;
            ConfigureTabs(false);
        }

        private void GetDataFromIntent()
        {
            m_signeeName = Intent.GetStringExtra("signee");
            m_customer = Intent.GetStringExtra("customersName");
            m_prompt = Intent.GetStringExtra("prompt");
            m_details = Intent.GetStringExtra("details");
            // -1 marks "no job"; IsTimeRequired, LoadTAndCs and the template lookup in OnCreate
            // all check for it.
            m_jobID = Intent.GetIntExtra("jobid", -1);
            m_hideUser = Intent.GetBooleanExtra("hideuser", false);
            LoadTAndCs();
        }

        /// <summary>
        /// Shows the terms-and-conditions link only when the job's template form has non-empty
        /// terms. A missing job id, container or form each return early with the link off.
        /// </summary>
        private void LoadTAndCs()
        {
            m_showTAndCs = false;
            if (m_jobID == -1)
            {
                return;
            }
            JobTemplateFormDataContainer tfdc = JobTemplateForm.DataList.GetDataForGivenJob(m_jobID);
            if (tfdc == null)
            {
                return;
            }
            TConnect.TemplateProcessing.TemplateForm tForm = tfdc.TemplateForm;
            if (tForm == null)
            {
                return;
            }
            m_tAndCs = tForm.CTermsAndConditions;
            m_showTAndCs = (m_tAndCs != null && m_tAndCs != "");
        }

        private void InitialiseGetTimeTab()
        {
            TabHost.TabSpec spec = TabHost.NewTabSpec("Time");
            spec.SetIndicator("Time");
            spec.SetContent(Resource.Id.TimeTab_MainLayout);
            TabHost.AddTab(spec);
            // The process keeps each step's TabSpec.
            m_signatureProcess.TimeTakenData.Tab = spec;
            ViewSupport.AddBorderToView(m_timeTabViews.Spinner, this);
            PopulateGetTimeSpinner();
        }

        /// <summary>
        /// Builds 15-minute steps from 15 minutes up to 8 hours inclusive, 32 entries after the
        /// placeholder. Hours and minutes are joined without zero padding, so the list runs 0:15,
        /// 0:30, 0:45, 1:0, 1:15 and so on up to 8:0.
        /// </summary>
        private void PopulateGetTimeSpinner()
        {
            // Time picker
            List<string> pickerTimes = new List<string>();
            pickerTimes.Add("<Please Select>");
            TimeSpan oneMinPassed = new TimeSpan(0, 15, 0);
            // 8 * 60 = 480 minutes; the <= keeps 8:0 as the last entry.
            while (oneMinPassed.TotalMinutes <= 60 * 8)
            {
                string addTime = oneMinPassed.Hours.ToString() + ":" + oneMinPassed.Minutes.ToString();
                pickerTimes.Add(addTime);
                oneMinPassed = oneMinPassed.Add(new TimeSpan(0, 15, 0));
            }
            TTemplateF.ConnectArrayAdapter a = new TTemplateF.ConnectArrayAdapter(this, m_timeTabViews.Spinner, pickerTimes);
            a.TextGravity = GravityFlags.CenterHorizontal;
            m_timeTabViews.Spinner.Adapter = a;
        }

        private void InitialiseSignatureTab()
        {
            // The signee name from the intent is shown in the tab header.
            string tabTitle = "Please sign (" + m_signeeName + ")";
            TabHost.TabSpec spec = TabHost.NewTabSpec("Signature");
            spec.SetIndicator(tabTitle);
            spec.SetContent(Resource.Id.SigneeTab_MainLayout);
            TabHost.AddTab(spec);
            m_signatureProcess.SignatureData.Tab = spec;
        }

        private void InitialiseNoSigReasonTab()
        {
            TabHost.TabSpec spec = TabHost.NewTabSpec("NoSigReason");
            spec.SetIndicator("Missing signature");
            spec.SetContent(Resource.Id.NoSigReasonTab_MainLayout);
            TabHost.AddTab(spec);
            SetUpViewsToGetNoSigReason();
            m_signatureProcess.NoSignatureData.Tab = spec;
        }

        private void SetUpViewsToGetNoSigReason()
        {
            m_allReasons = new ReasonType();
            // Loads the reasons for the "nosignature" type into m_allReasons; the spinner list
            // below mirrors them, shifted down by one for the placeholder.
            m_allReasons.OpenReasonType("nosignature");
            ViewSupport.AddBorderToView(m_noSigReasonTabViews.Spinner, this);
            List<string> reasons = new List<string>();
            reasons.Add("<Please Select>");
            foreach (TConnect.Reason reason in m_allReasons.Reasons)
            {
                reasons.Add(reason.ReasonDesc);
            }
            // Only the placeholder is present when no reasons loaded; a fallback entry is added so
            // the spinner is not empty. NoSigNextButton_Click refuses it by checking
            // Reasons.Count.
            if (reasons.Count == 1)
            {
                reasons.Add("No reasons present - contact support");
            }
            TTemplateF.ConnectArrayAdapter a = new TTemplateF.ConnectArrayAdapter(this, m_noSigReasonTabViews.Spinner, reasons);
            a.TextGravity = GravityFlags.CenterHorizontal;
            m_noSigReasonTabViews.Spinner.Adapter = a;
        }

        private void InitialiseSigneeNameTab()
        {
            TabHost.TabSpec spec = TabHost.NewTabSpec("SigneeName");
            spec.SetIndicator("Name");
            spec.SetContent(Resource.Id.SigneeNameTab_rLayoutSigneeNameManualEntry);
            TabHost.AddTab(spec);
            SetUpViewsToGetSigneeName();
            m_signatureProcess.SigneeData.Tab = spec;
        }

        private void SetUpViewsToGetSigneeName()
        {
            m_signeeNameTabViews.SigneeNameLinearLayout.SetGravity(GravityFlags.CenterHorizontal);
            // The first suggestion is the logged-in user's full name, underlined and blue to read
            // as a link; with the user hidden that view is taken out of the layout.
            if (!m_hideUser)
            {
                string name1 = TSetupBase.User.FullName.Value;
                SpannableString underlinedName1 = new SpannableString(name1);
                underlinedName1.SetSpan(new UnderlineSpan(), 0, name1.Length, SpanTypes.InclusiveExclusive);
                m_signeeNameTabViews.Name1TextView.SetTextColor(Color.Blue);
                m_signeeNameTabViews.Name1TextView.SetText(underlinedName1, TextView.BufferType.Normal);
            }
            else
            {
                m_signeeNameTabViews.SigneeNameLinearLayout.RemoveView(m_signeeNameTabViews.Name1TextView);
            }
           
            // An empty customer name removes the second suggestion; otherwise it is underlined and
            // its click copies the customer name into the field.
            if (m_customer == "")
            {
                m_signeeNameTabViews.SigneeNameLinearLayout.RemoveView(m_signeeNameTabViews.Name2TextView);
            }
            else
            {
                SpannableString underlinedName2 = new SpannableString(m_customer);
                underlinedName2.SetSpan(new UnderlineSpan(), 0, m_customer.Length, SpanTypes.InclusiveExclusive);
                m_signeeNameTabViews.Name2TextView.SetTextColor(Color.Blue);
                m_signeeNameTabViews.Name2TextView.SetText(underlinedName2, TextView.BufferType.Normal);
                m_signeeNameTabViews.Name2TextView.Click += new EventHandler(tViewSuggestedName2_Click);
            }

            m_signeeNameTabViews.Name1TextView.Click += new EventHandler(tViewSuggestedName_Click);
            ViewSupport.AddBorderToView(m_signeeNameTabViews.EnteredNameEditText, this);
            // The first focus of the field clears its starting text (see
            // m_editTextSigneeName_FocusChange).
            m_signeeNameTabViews.EnteredNameEditText.FocusChange += new EventHandler<View.FocusChangeEventArgs>(m_editTextSigneeName_FocusChange);
        }

        /// <summary>
        /// Runs the delayed second half of OnCreate and reports any exception as alert 6220 rather
        /// than letting it escape.
        /// </summary>
        private void RunOnCreatePart2()
        {
            try
            {
                OnCreatePart2();
            }
            catch (Exception ex)
            {
                Connect.Common.AlertHandler.SendAlert(6220, "A problem occurred running OnCreatePart2 in GetSignature", ex, EAlertDestination.ALL);
            }
        }

        /// <summary>
        /// Sizes the layout from the screen and adds the drawing view. In landscape, the buttons
        /// take a right-aligned column 20% of the screen wide (256 px on a 1280 px screen) and the
        /// sketch is 70% of the screen wide (896 px) and 80% of the tab content high. In portrait,
        /// the sketch is 95% of the width and 40% of the screen height.
        /// </summary>
        private void OnCreatePart2()
        {
            SizePixels screenSize = ViewSupport.GetScreenSizePixels(this);
            int width, height;
            if (m_isLandscape)
            {
                RelativeLayout.LayoutParams buttonLP = new RelativeLayout.LayoutParams((int)(screenSize.Width * 0.2), RelativeLayout.LayoutParams.MatchParent);
                buttonLP.AddRule(LayoutRules.AlignParentRight);
                // The same LayoutParams object is assigned to all four tabs' button layouts.
                m_signatureTabViews.SignatureButtonsLinearLayout.LayoutParameters = buttonLP;
                m_signeeNameTabViews.SigneeNameButtonsLinearLayout.LayoutParameters = buttonLP;
                m_timeTabViews.LinearLayoutButtons.LayoutParameters = buttonLP;
                m_noSigReasonTabViews.ButtonsLinearLayout.LayoutParameters = buttonLP;
                height = (int)((float)TabHost.TabContentView.Height * 0.8);
                width = (int)(screenSize.Width * 0.7);
            }
            else
            {
                height = (int)((float)screenSize.Height * 0.4);
                width = (int)((float)screenSize.Width * .95);

            }
            SetUpTAndCsLink();
            m_SketchView = new SketchView(this, null, m_signatureTabViews.SignatureDataLayout);
            m_SketchView.SetBackgroundColor(Color.White);
            LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(width, height);
            // Without the terms link above it, the sketch gets a 20 px top margin instead.
            if (!m_showTAndCs)
            {
                lp.TopMargin = 20;
            }
            m_signatureTabViews.SignatureDataLayout.AddView(m_SketchView, lp);
            m_signatureTabViews.SignatureDataLayout.SetGravity(GravityFlags.CenterHorizontal);
            ViewSupport.AddBorderToView(m_SketchView, this);
            // Empty extra details remove their text view from the layout.
            if (m_details == "")
            {
                m_signatureTabViews.SignatureDataLayout.RemoveView(m_signatureTabViews.AdditionalDetailsTextView);
            }
            else
            {
                m_signatureTabViews.AdditionalDetailsTextView.SetText(m_details, TextView.BufferType.Normal);
            }
            //must go before adjust brush width
            ConfigureTabs(isInitialConfig: true);
            
            // The brush width depends on the laid-out sketch size, so it is set after a further
            // 200 ms pause.
            new Pause(200, AdjustBrushWidth, this).PauseOnAnotherThread();
        }

        private void SetUpTAndCsLink()
        {
            if (m_showTAndCs)
            {
                m_signatureTabViews.TAndCsTextView.Click += new EventHandler(TAndCsTextView_Click);
            }
            else
            {
                m_signatureTabViews.SignatureDataLayout.RemoveView(m_signatureTabViews.TAndCsTextView);
            }
        }

        void TAndCsTextView_Click(object sender, EventArgs e)
        {
            Intent i = new Intent();
            i.SetClass(this, typeof(SimpleHTMLViewer));
            Bundle bundle = new Bundle();
            bundle.PutString("html", "<div>" + m_tAndCs + "</div>");
            bundle.PutString("title", "Terms and Conditions");
            i.PutExtras(bundle);
            StartActivity(i);
        }

        /// <summary>
        /// Each step reads only the process flags, and later steps may override the current tab
        /// that earlier ones set. As a result the furthest step that is open ends up selected: for
        /// example, after a blank signature the time tab selects 0, the signature tab selects 1,
        /// and the reason tab selects 2.
        /// </summary>
        private void ConfigureTabs(bool isInitialConfig)
        {
            ConfigureTimeTab();
            ConfigureSignatureTab(isInitialConfig);
            ConfigureNoSigReasonTab();
            ConfigureSigneeTab();
        }

        /// <summary>
        /// The name tab opens once a drawn signature is accepted or a reason for a blank one is
        /// complete; when it opens it becomes the current tab.
        /// </summary>
        private void ConfigureSigneeTab()
        {
            bool isEnabled;
            if (m_signatureProcess.SignatureData.WasSignaturePresent)
            {
                isEnabled = true;
            }
            else if (m_signatureProcess.NoSignatureData.IsComplete)
            {
                isEnabled = true;
            }
            else
            {
                isEnabled = false;
            }
            TabHost.TabWidget.GetChildAt(3).Visibility = isEnabled ? ViewStates.Visible : ViewStates.Gone;
            if (isEnabled)
            {
                TabHost.CurrentTab = 3;
            }
            if (isEnabled)
            {
                m_signeeNameTabViews.EnableViews();
            }
            else
            {
                m_signeeNameTabViews.DisableViews();
            }
        }

        /// <summary>
        /// The reason tab is shown only when the signature step is complete but the drawing was
        /// judged blank. Its views stay enabled until a reason is complete, then they are disabled
        /// while the name tab is in use. When the tab is hidden, its views' enabled state is left
        /// as it was.
        /// </summary>
        private void ConfigureNoSigReasonTab()
        {
            bool isEnabled;
            if (m_signatureProcess.SignatureData.IsComplete)
            {
                if (m_signatureProcess.SignatureData.WasSignaturePresent)
                {
                    isEnabled = false;
                }
                else
                {
                    isEnabled = true;
                }
            }
            else
            {
                isEnabled = false;
            }
            TabHost.TabWidget.GetChildAt(2).Visibility = isEnabled ? ViewStates.Visible : ViewStates.Gone;
            if (isEnabled)
            {
                TabHost.CurrentTab = 2;
            }
            if (isEnabled)
            {
                if (!m_signatureProcess.NoSignatureData.IsComplete)
                {
                    m_noSigReasonTabViews.EnableViews();
                }
                else
                {
                    m_noSigReasonTabViews.DisableViews();
                }
            }
        }

        private void ConfigureSignatureTab(bool isInitialConfig)
        {
            // When a time is required, the signature tab stays hidden until a time is chosen. When
            // no time is required, tab 0 is hidden, so the signature tab is always selected here
            // and its Back button is removed the first time, since there is no earlier step.
            if (m_signatureProcess.TimeTakenData.IsRequired)
            {
                if (m_signatureProcess.TimeTakenData.IsComplete)
                {
                    TabHost.TabWidget.GetChildAt(1).Visibility = ViewStates.Visible;// this is the signature tab
                    TabHost.CurrentTab = 1;// tab containing signature
                }
                else
                {
                    TabHost.TabWidget.GetChildAt(1).Visibility = ViewStates.Gone;
                }
            }
            else
            {
                if (isInitialConfig)
                {
                    m_signatureTabViews.RemoveBackButton();
                }
                TabHost.CurrentTab = 1;// tab containing signature
            }

            // An accepted signature locks the drawing and disables its buttons. Clearing
            // SignatureData.IsComplete, as the back handlers do, unlocks it again.
            if (m_signatureProcess.SignatureData.IsComplete)
            {
                Locked = true;
                m_signatureTabViews.DisableViews();
            }
            else
            {
                Locked = false;
                m_signatureTabViews.EnableViews();
            }

            // The button padding fix runs only once, in landscape, and only after the signature
            // tab is visible, because button heights are read from the laid-out views.
            if (m_isLandscape && !m_sigTabButtonsSized && TabHost.TabWidget.GetChildAt(1).Visibility == ViewStates.Visible)
            {
                new Aldator.Common.Pause(250, AdjustSigViewButtonText, this).PauseOnAnotherThread();
                m_sigTabButtonsSized = true;
            }
        }

        /// <summary>
        /// Shrinks the vertical padding of the four signature buttons when the text and padding
        /// would overflow the button. For example, with height 100, text size 40 and padding 40 on
        /// top and 40 on bottom, 120 &gt; 95, so the padding becomes floor((100 - 40) * 0.25) = 15
        /// on each side. Errors are reported as alert 6221.
        /// </summary>
        private void AdjustSigViewButtonText()
        {
            try
            {
                float textSize = m_signatureTabViews.LockButton.TextSize;
                int paddingBot = m_signatureTabViews.LockButton.PaddingBottom;
                int paddingTop = m_signatureTabViews.LockButton.PaddingTop;
                int height = m_signatureTabViews.LockButton.Height;
                if (textSize+paddingBot+paddingTop > height * 0.95)
                {
                    int requiredPadding = (int)(Math.Floor((height - textSize) * 0.25f));
                    m_signatureTabViews.LockButton.SetPadding(0, requiredPadding, 0, requiredPadding);
                    m_signatureTabViews.NextButton.SetPadding(0, requiredPadding, 0, requiredPadding);
                    m_signatureTabViews.ClearButton.SetPadding(0, requiredPadding, 0, requiredPadding);
                    m_signatureTabViews.BackButton.SetPadding(0, requiredPadding, 0, requiredPadding);
                }
            }
            catch (Exception e)
            {
                Connect.Common.AlertHandler.SendAlert(6221, "A problem occurred adjusting the button text size in GetSignature.", e, EAlertDestination.ALL);
            }
        }

        /// <summary>
        /// Set by ConfigureSignatureTab so the padding adjustment is scheduled at most once.
        /// </summary>
        bool m_sigTabButtonsSized = false;
        private void ConfigureTimeTab()
        {
            // With no time required, the time tab is hidden and its views are left untouched.
            if (!m_signatureProcess.TimeTakenData.IsRequired)
            {
                TabHost.TabWidget.GetChildAt(0).Visibility = ViewStates.Gone;
                return;
            }
            TabHost.CurrentTab = 0;
            if (m_signatureProcess.TimeTakenData.IsComplete)
            {
                m_timeTabViews.DisableViews();
            }
            else
            {
                m_timeTabViews.EnableViews();
            }
        }

        private void AdjustBrushWidth()
        {
            // The brush width scales with the sketch area and is at least 5. A 1000x400 view gives
            // 4, which is raised to 5; a 1440x900 view gives 12.96, which truncates to 12.
            int brushWidth = (int)(m_SketchView.Width * m_SketchView.Height * 0.00001);
            if (brushWidth < 5)
            {
                brushWidth = 5;
            }
            m_SketchView.ChangeBrushWidth(brushWidth);
        }
        private void m_SignatureOK_Click(object sender, EventArgs e)
        {
            try
            {
                // A locked drawing cannot be submitted; the user must unlock it first.
                if (!Locked)
                {
                    m_signatureTabViews.SignatureDataLayout.DrawingCacheEnabled = true;
                    byte[] buffer;
                    // Save returns the bitmap and fills buffer with its JPEG bytes; if either is
                    // missing the step is not marked complete.
                    m_signatureProcess.SignatureData.Bitmap = m_SketchView.Save(out buffer, true, Bitmap.CompressFormat.Jpeg);
                    if (m_signatureProcess.SignatureData.Bitmap == null || buffer == null)
                    {
                        Toast.MakeText(this, "A problem occurred retrieving the signature. Please contact support if this persists.", ToastLength.Long).Show();
                        return;
                    }
                    m_signatureProcess.SignatureData.IsComplete = true;
                    m_signatureProcess.SignatureData.WasSignaturePresent = HasASignatureBeenTaken(m_signatureProcess.SignatureData.Bitmap);
                    m_signatureProcess.SignatureData.BitmapAsBuffer = buffer;
                    // A drawn signature with the user hidden ends the activity at once. Otherwise
                    // ConfigureTabs opens the name tab for a drawn signature, or the reason tab
                    // when the drawing was judged blank.
                    if (m_hideUser && m_signatureProcess.SignatureData.WasSignaturePresent)
                    {
                        Complete();
                    }
                    else
                    {
                        ConfigureTabs(isInitialConfig: false);
                    }
                }
                else
                {
                    Toast.MakeText(this, "The display is locked", ToastLength.Long).Show();
                }
            }
            catch (Exception ex)
            {
                // Any failure while saving or moving on is reported as alert 6880 instead of
                // escaping the click handler.
                Connect.Common.AlertHandler.SendAlert(6880, "A problem occurred when the user clicked OK in GetSignature", ex, EAlertDestination.ALL);
            }
        }

        /// <summary>
        /// The hardware Back button leaves the activity with a Canceled result, so no process key
        /// is returned.
        /// </summary>
        public override void OnBackPressed()
        {
            Intent result = new Intent();
            SetResult(Result.Canceled, result);
            base.OnBackPressed();
        }

        #region Name tab listeners
        private void tViewSuggestedName2_Click(object sender, EventArgs e)
        {
            if (!m_userStartedEnteringName)
            {
                m_userStartedEnteringName = true;
                m_signeeNameTabViews.EnteredNameEditText.SetTextColor(Color.Black);
            }
            // Tapping the customer suggestion replaces the field's text with the customer name.
            m_signeeNameTabViews.EnteredNameEditText.SetText(m_customer, TextView.BufferType.Normal);
        }
        private void m_editTextSigneeName_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            // On the first focus only, the starting text is cleared and black text is used; later
            // focus changes keep what was typed or chosen.
            if (e.HasFocus && !m_userStartedEnteringName)
            {
                m_userStartedEnteringName = true;
                m_signeeNameTabViews.EnteredNameEditText.SetTextColor(Color.Black);
                m_signeeNameTabViews.EnteredNameEditText.SetText("", TextView.BufferType.Normal);
            }
        }
        private void tViewSuggestedName_Click(object sender, EventArgs e)
        {
            if (!m_userStartedEnteringName)
            {
                m_userStartedEnteringName = true;
                m_signeeNameTabViews.EnteredNameEditText.SetTextColor(Color.Black);
            }
            // Tapping the user suggestion replaces the field's text with the logged-in user's full
            // name.
            m_signeeNameTabViews.EnteredNameEditText.SetText(TSetupBase.User.FullName.Value, TextView.BufferType.Normal);
        }
        #endregion

        #region Signature tab listeners
        private void m_Lock_Click(object sender, EventArgs e)
        {
            // Locking takes one tap, but unlocking needs two taps within 2 seconds. Each tap while
            // locked records its time, so the next tap is measured from it.
            if (Locked)
            {
                DateTime currentTime = Aldator.Common.TConverting.GetCurrentDT();
                if ((currentTime - m_unlockClickTime).TotalSeconds <= 2)
                {
                    Locked = false;
                    m_signatureTabViews.LockButton.SetText("Lock", TextView.BufferType.Normal);
                }
                m_unlockClickTime = currentTime;
            }
            else
            {
                Locked = true;
                m_signatureTabViews.LockButton.SetText("Unlock", TextView.BufferType.Normal);
            }
        }
        /// <summary>
        /// Clearing is refused while locked, so a locked drawing cannot be wiped by accident.
        /// </summary>
        private void m_Clear_Click(object sender, EventArgs e)
        {
            if (!Locked)
            {
                m_SketchView.Clear();
            }
            else
            {
                Toast.MakeText(this, "The display is locked", ToastLength.Long).Show();
            }
        }

        #endregion

        #region Sketching bit
        /// <summary>
        /// Judges a drawing blank unless more than 0.5% of its pixels are exactly opaque black. For
        /// example, a 600x300 bitmap has 180000 pixels, so it needs more than 900 black pixels.
        /// Pixels of any other colour, including greys, are not counted.
        /// </summary>
        private bool HasASignatureBeenTaken(Bitmap bMap)
        {
            int totalBMapSize = bMap.Width * bMap.Height;
            int minSigSize = (int)(totalBMapSize  * 0.005);
            int[] buffer = new int[totalBMapSize];
            bMap.GetPixels(buffer, 0, bMap.Width, 0, 0, bMap.Width, bMap.Height);
            List<int> list = new List<int>(buffer);
            List<int> pixels = list.FindAll(colour => colour == Color.Black.ToArgb());
            return pixels.Count > minSigSize;
        }
        #endregion

        #region Tab classes
        /// <summary>
        /// The time tab's views; only the spinner and Next button are toggled on and off.
        /// </summary>
        private class TimeTabViews
        {
            public LinearLayout LinearLayoutButtons { get; set; }
            public RelativeLayout RelativeLayout { get; set; }
            public Button NextButton { get; set; }
            public TextView TextView { get; set; }
            public Spinner Spinner { get; set; }
            public void DisableViews()
            {
                SetViewsEnability(false);
            }
            public void EnableViews()
            {
                SetViewsEnability(true);
            }

            private void SetViewsEnability(bool enabled)
            {
                Spinner.Enabled = enabled;
                NextButton.Enabled = enabled;
            }
        }
        
        /// <summary>
        /// The signature tab's views. Enabling and disabling covers its four buttons; the sketch
        /// itself is locked through the Locked property instead.
        /// </summary>
        private class SignatureTabViews
        {
            public RelativeLayout RelativeLayout { get; set; }
            public Button BackButton { get; set; }
            public Button LockButton { get; set; }
            public Button ClearButton { get; set; }
            public Button NextButton { get; set; }
            public LinearLayout SignatureDataLayout { get; set; }
            public TextView TAndCsTextView { get; set; }
            public TextView AdditionalDetailsTextView { get; set; }
            public LinearLayout SignatureButtonsLinearLayout { get; set; }

            public void DisableViews()
            {
                SetViewsEnability(false);
            }
            public void EnableViews()
            {
                SetViewsEnability(true);
            }

            private void SetViewsEnability(bool enabled)
            {
                BackButton.Enabled = enabled;
                LockButton.Enabled = enabled;
                ClearButton.Enabled = enabled;
                NextButton.Enabled = enabled;
            }

            /// <summary>
            /// Used only when no time step exists, so the signature tab has nothing to go back to.
            /// </summary>
            public void RemoveBackButton()
            {
                SignatureButtonsLinearLayout.RemoveView(BackButton);
            }
        }

        /// <summary>
        /// The missing-signature tab's views; the spinner and both buttons are toggled together.
        /// </summary>
        private class NoSigReasonTabViews
        {
            public RelativeLayout RelativeLayout { get; set; }
            public LinearLayout ButtonsLinearLayout { get; set; }
            public Button NextButton { get; set; }
            public Button BackButton { get; set; }
            public Spinner Spinner { get; set; }

            public void DisableViews()
            {
                SetViewsEnability(false);
            }
            public void EnableViews()
            {
                SetViewsEnability(true);
            }

            private void SetViewsEnability(bool enabled)
            {
                BackButton.Enabled = enabled;
                NextButton.Enabled = enabled;
                Spinner.Enabled = enabled;
            }
        }

        /// <summary>
        /// The name tab's views. Both suggestion views are toggled even when
        /// SetUpViewsToGetSigneeName has taken one out of the layout.
        /// </summary>
        private class SigneeNameTabViews
        {
            public RelativeLayout RelativeLayout { get; set; }
            public Button BackButton { get; set; }
            public Button FinishButton { get; set; }
            public LinearLayout SigneeNameLinearLayout { get; set; }
            public LinearLayout SigneeNameButtonsLinearLayout { get; set; }
            public TextView Name1TextView { get; set; }
            public TextView Name2TextView { get; set; }
            public EditText EnteredNameEditText { get; set; }

            public void DisableViews()
            {
                SetViewsEnability(false);
            }
            public void EnableViews()
            {
                SetViewsEnability(true);
            }

            private void SetViewsEnability(bool enabled)
            {
                BackButton.Enabled = enabled;
                FinishButton.Enabled = enabled;
                EnteredNameEditText.Enabled = enabled;
                Name1TextView.Enabled = enabled;
                Name2TextView.Enabled = enabled;
            }
        }
        #endregion
    }
}
