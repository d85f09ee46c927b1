/*
 * Base Android activity for screens that show a template-driven form. A job form is looked up by
 * job id in JobTemplateForm.DataList, and any other form is held in m_tForm; GetTemplateForm picks
 * between the two, and almost every method goes through it. TurnTemplateFormOn is the start-up
 * path: it lays out inline images and attachment views, enables the GUI, validates, sizes page
 * headers and disables persisted controls. AssignEventHandlers wires the input views to handlers
 * that validate one control at a time, mark it with a red or normal border, and rate-limit toasts
 * through HasEnoughTimeElapsedSinceLastToast. Validate checks the whole form, colours views, can
 * raise an outcome prompt and refreshes list-view button labels. Button handlers start child
 * activities with a Bundle of settings, and tab header font sizes are computed once and cached per
 * template name and orientation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Common.Permissions;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.ConnectMobile4.Camera;
using Aldator.ConnectMobile4.JobActivities.Assets;
using Aldator.ConnectMobile4.Support;
using Aldator.ConnectMobile4.Templates.ListViews;
using Log = Aldator.Common.Log;

namespace Aldator.ConnectMobile4.Templates.TemplateForms
{
	public abstract partial class BaseTemplateForm : BaseActivity, ITemplateComboBoxRespondable, IAdjustTextViewTextTemplateFormCaller
	{
		/// <summary>
		/// Set to true only at the end of TurnTemplateFormOn, after layout and the first validation
		/// have been attempted.
		/// </summary>
		protected bool							m_enableMenu;
		/// <summary>
		/// Filled by the list view button handlers just before OpenLVControl or OpenGridLVControl
		/// run, and those two read their settings from it, so it must be set first.
		/// </summary>
		protected TemplateListView				m_currentListView;
		/// <summary>
		/// Key into JobTemplateForm.DataList for job forms. OnResume treats 0 on a job form as "no
		/// job yet" and skips its refresh.
		/// </summary>
		protected int							m_jobId;
		/// <summary>
		/// When present and its GetRetireValue is true, TurnTemplateFormOn skips the initial
		/// validation and clears red highlighting instead.
		/// </summary>
		protected AssetsActivity				m_assetsActivity;
		/// <summary>
		/// When true, TurnTemplateFormOn does not lay out inline images or attachment views for the
		/// whole form; the page-specific overloads that take a pageName are left to be called per
		/// page.
		/// </summary>
		protected bool							m_isTemplateMultiPage;
		/// <summary>
		/// Chooses the data source in GetTemplateForm. It also chooses the "controlname" sent to
		/// child activities: "base" for jobs, m_templateName otherwise.
		/// </summary>
		protected TemplateFormType				m_templateFormType;
		/// <summary>
		/// Each scroll view gets a HideSipListener in TurnTemplateFormOn. A view's position in this
		/// list is mapped to a tab index in ScrollToFirstInvalidControl.
		/// </summary>
		protected List<ScrollView>				m_scrollViews;
		/// <summary>
		/// Only used when m_templateFormType is not Job; job forms take their TemplateForm from the
		/// job data container.
		/// </summary>
		protected TemplateForm					m_tForm;
		/// <summary>
		/// Passed to the attachments list as "isasset". When true, it forces "isactivity" to false
		/// without looking up the template type.
		/// </summary>
		protected bool							m_isAsset;
		/// <summary>
		/// Saved by templateButton_Click before the orientation is locked, and restored in the
		/// finally block of TemplateButtonClickedThreaded.
		/// </summary>
		private ScreenOrientation				m_originalOrientation;
		/// <summary>
		/// May stay null. When set, the red/gray resets in ClearAllRedBackgrounds and
		/// HighlightInvalidControls leave its colour alone, because
		/// SetInitialClearAlertsButtonColour sets it separately.
		/// </summary>
		protected Button						m_clearAlertsButton;
        private int m_count;

		/// <summary>
		/// Defaults to true. Picker dialogs, barcode scanning and one-item list views check it, and
		/// it is passed as a "True"/"False" string ("enablecontrols") to every child activity
		/// started here.
		/// </summary>
		private bool m_controlsEnabled = true;

		public bool ControlsEnabled
		{
			get { return m_controlsEnabled; }
			protected set { m_controlsEnabled = value; }
		}

		/// <summary>
		/// Used as the control name for non-job attachments, as "parenttemplate" for list views,
		/// and as the first half of the cached tab header size key.
		/// </summary>
		protected string m_templateName = "";
		protected string m_displayJobType = ""; //set to the name of the job type in the database, not the template file name or the code name

		/// <summary>
		/// Attachments of a non-job form. They are counted by GetAttachmentsEditTextCount and
		/// handed to the attachments list through ObjectStorer.
		/// </summary>
		protected List<Attachment> m_attachments = new List<Attachment>(); //used for non job templates

		/// <summary>
		/// GUID of the edit text waiting for a barcode scan. It is set in showBarcodeReader,
		/// consumed and reset to null in ProcessBarcodeResult, and kept across instance-state save
		/// and restore through shared preferences.
		/// </summary>
		private string           m_barcodeReturnEditTextGUID;

		// On phones, there's more of a chance that a User will accidentally clear an EditText and not realize
		// because the EditText was not on screen. Also the phone screens are much smaller. Hence, the need to Toast
		// in part.
		protected DateTime     m_dtLastEditTextToast = TConverting.GetCurrentDT();	

		/// <summary>
		/// These four hold the edit text whose delete confirmation dialog is open, because the
		/// dialog callbacks receive no reference to it. Each is reset to null once its deletion is
		/// done.
		/// </summary>
		private EditText        m_deleteTimePickerEditText;
		private EditText        m_deleteDatePickerEditText;
		private EditText        m_deleteTimeEditText;
		private EditText        m_deleteDateEditText;
		/// <summary>
		/// Outcome value waiting for the user's Yes in the outcome prompt dialog. OutcomePromptOK
		/// does nothing while it is null.
		/// </summary>
		private string          m_outcomePrompt;

		/// <summary>
		/// Android creates activities through a parameterless constructor. With it,
		/// m_templateFormType keeps the enum's default until a derived class sets it.
		/// </summary>
		public BaseTemplateForm()
		{
		}

        public BaseTemplateForm(TemplateFormType formType)
            : this()
		{
			m_templateFormType = formType;
		}

		/// <summary>
		/// Job forms return null when there is no data container or when its LoadedJob is null, so
		/// a job form counts as present only once the job itself has loaded. Callers that
		/// dereference the result without a check rely on this having happened.
		/// </summary>
		protected TemplateForm GetTemplateForm()
		{
			if (m_templateFormType == TemplateFormType.Job)
			{
				var data = JobTemplateForm.DataList.GetDataForGivenJob(m_jobId);
				if(data != null && data.LoadedJob != null)
				{
					return data.TemplateForm;
				}

				return null;
			}

			return m_tForm;
		}
		/// <summary>
		/// Derived classes return the layout that stays hidden while page headers are being
		/// resized. TextViewAdjustmentFinished makes it visible.
		/// </summary>
		abstract protected LinearLayout GetTextViewAdjustmentLLayout();
		/// <summary>
		/// Ends the processing indicator and shows the header layout. The layout is fetched on the
		/// calling thread, while the view changes are posted to the activity thread, and any
		/// failure there is only logged.
		/// </summary>
		public void TextViewAdjustmentFinished()
		{
			LinearLayout lLayout = GetTextViewAdjustmentLLayout();

			ActivitySupport.RunOnActivityThread(this, () =>
				{
					try
					{
						Processing.Complete();
						lLayout.Visibility = ViewStates.Visible;
					}
					catch(Exception ex)
					{
						Log.WriteErrorLog(ex);
					}
				});
		}

		/// <summary>
		/// Start-up sequence for a loaded form. The form must be obtainable, otherwise a toast is
		/// shown and the activity finishes. Steps that need the form (layout, validation, header
		/// resizing) run only when it was found. Any exception is reported through AlertHandler
		/// rather than thrown.
		/// </summary>
		protected void TurnTemplateFormOn()
		{
			try
			{
				Log.WriteLog("Running TurnTemplateFormOn", ELogType.Debug);
				// Starts as true and is cleared only after a form was found and enabled, so every
				// early miss below ends in the toast-and-finish branch.
				bool errorOccurred = true;
				TemplateForm ttForm = null;

				if (m_templateFormType == TemplateFormType.Job)
				{
					var data = JobTemplateForm.DataList.GetDataForGivenJob(m_jobId);
					if (data != null)
					{
						ttForm = data.TemplateForm;
					}
					else
					{
						Log.WriteLog("Could not turn the template form on as the data container was null", Aldator.Common.ELogType.Warning);
					}
				}
				else
				{
					ttForm = m_tForm;
				}

				if (ttForm != null)
				{
					// Single-page templates lay out every page at once here with an empty page
					// name; multi-page templates skip this.
					if (!m_isTemplateMultiPage)
					{
						LayOutInlineImages(ttForm);
						LayoutAttachmentViews(ttForm);
					}

					// EnableGUI is set before Validate so that the validation pass runs against an
					// enabled form.
					ttForm.EnableGUI = true;
				    bool validate = true;
					if (m_assetsActivity != null)
					{
						if (m_assetsActivity.GetRetireValue())
						{
                            //If we don't do this, and the screen is sent down again, the asset will appear retired every time that screen is requested
                            validate = false;
							ClearAllRedBackgrounds();
						}
					}

				    if (validate)
				    {
                        // Validate(false) shows no message box and does not scroll, so opening a
                        // form only colours invalid controls.
                        Validate(false);
				    }

				    errorOccurred = false;
				}
				else
				{
					Log.WriteLog("Could not turn the template form on as the template form was null", ELogType.Warning);
				}

				// Finish only asks the activity to close. The code after this block still runs, so
				// clear-alerts colouring and the later steps execute even on the error path.
				if (errorOccurred)
				{
					Toast.MakeText(this, "A problem occurred loading the job. Please contact support.", ToastLength.Long).Show();
					Finish();
				}
				else
				{
					// Header resizing ends with TextViewAdjustmentFinished, which clears the
					// processing indicator and shows the header layout.
					ResizeHeaders();
				}

				if (m_templateFormType == TemplateFormType.Job)
				{
					// The clear-alerts button colour applies only to job forms, because only they
					// have a loaded Job with alert state.
					SetInitialClearAlertsButtonColour();
				}

				if(m_scrollViews != null)
				{
					foreach (ScrollView scrollView in m_scrollViews)
					{
						HideSipListener.SetSIP(scrollView, this);
					}
				}
				// Persisted controls are disabled after validation so that their values stay
				// read-only on screen.
				DisablePersistControls();
				m_enableMenu = true;

                // What this is doing:
				// When the comboboxes are being populated for the first time, the spinner.ItemSelected event fires
				// completely messing up the validation. This introduces a pause so the first validation is ignored.
				new Pause(500, new Pause.CallBack(SetComboBoxToLoaded), this).PauseOnAnotherThread();

			}
			catch(Exception ex)
			{
				// Failures anywhere in the sequence, including a null form reaching
				// DisablePersistControls, end up here as an alert.
				AlertHandler.SendAlert(6080, "A problem occurred turning the template form on", ex);
			}
		}

        /// <summary>
        /// Runs after the 500 ms pause started by TurnTemplateFormOn.
        /// TemplateComboBox.TemplateFormLoaded is static, so the flag is shared by every combo box
        /// in the process, not just this form's.
        /// </summary>
        private void SetComboBoxToLoaded()
        {
             TemplateComboBox.TemplateFormLoaded = true;
            // Only in a NonJobTempaltForm - not desirable in a webviewer (JobTemplateForm)
            if (this is NonJobTemplateForm)
            {
                ((NonJobTemplateForm)this).ScrollToTop();
            }
        }

		/// <summary>
		/// For every entry in the static NonJobTemplateForm.PersistData list, the control with the
		/// same name is found and its input view disabled; names with no matching control are
		/// skipped. The form is dereferenced without a null check.
		/// </summary>
		private void DisablePersistControls()
		{
			if (NonJobTemplateForm.PersistData != null)
			{
				TemplateForm form = GetTemplateForm();
				TemplateControl templateControl;

				foreach (PersistDataItem item in NonJobTemplateForm.PersistData)
				{
					templateControl = form.FindTemplateControlOfGivenName(item.ItemName);
					if (templateControl != null)
					{
						templateControl.GetInputView().Enabled = false;
					}
				}
			}
		}



		/// <summary>
		/// Gray by default. Red only when the loaded job's alerts have not been viewed and its
		/// alerts control is Mandatory or MandatoryNoSave. Nothing changes when there is no data
		/// container or job.
		/// </summary>
		private void SetInitialClearAlertsButtonColour()
		{
			JobTemplateFormDataContainer data = JobTemplateForm.DataList.GetDataForGivenJob(m_jobId);
			if (data != null)
			{
				Job loadedJob = data.LoadedJob;
				if (loadedJob != null)
				{
					Color colour = Color.Gray;
					if (!loadedJob.HaveAlertsBeenViewed)
					{
						TemplateClearAlerts clearAlerts = loadedJob.GetAlertsCustomControl();
						if (clearAlerts != null)
						{
							if ((clearAlerts.HandHeldEditMode == EHandHeldEditMode.Mandatory) || (clearAlerts.HandHeldEditMode == EHandHeldEditMode.MandatoryNoSave))
							{
								colour = Color.Red;
							}
						}
					}

					SetClearAlertsButtonColour(colour);
				}
			}
		}

		/// <summary>
		/// Safe to call before the button exists; it does nothing while m_clearAlertsButton is
		/// null.
		/// </summary>
		protected void SetClearAlertsButtonColour(Color colour)
		{
			if (m_clearAlertsButton != null)
			{
				m_clearAlertsButton.SetBackgroundColor(colour);
			}
		}

		/// <summary>
		/// Header resizing is cosmetic, so errors are only logged and never reported as alerts.
		/// </summary>
		private void ResizeHeaders()
		{
			try
			{
				TemplateForm form = GetTemplateForm();

				if (form != null)
				{
					List<TextView> pageHeaders = form.GetAllPageHeaders();

					ResizePageHeaders(pageHeaders, form.IsPortrait, form.CTemplateName);
				}
			}
			catch (Exception ex)
			{
				//If we can't resize the headers, it doesn't matter too much
                Log.WriteLog("An error occurred resizing the headers", ELogType.Error);
                Log.WriteErrorLog(ex);
			}
		}

		/// <summary>
		/// When headers exist, the adjuster gets this form both as the activity and as its
		/// IAdjustTextViewTextTemplateFormCaller. When there are none, TextViewAdjustmentFinished
		/// is called directly so the processing indicator is still cleared and the header layout
		/// still becomes visible.
		/// </summary>
		private void ResizePageHeaders(List<TextView> pageHeaders, bool isPortrait, string templateName)
		{
			if (pageHeaders.Count > 0)
			{
				AdjustTextViewTextTemplateForm adjustTextViewTextForm =
					new AdjustTextViewTextTemplateForm(pageHeaders, this, isPortrait, templateName, this);

				adjustTextViewTextForm.Go();
			}
			else
			{
				TextViewAdjustmentFinished();
			}
		}

		/// <summary>
		/// An empty page name means every page is laid out; the overload reports its own UI-thread
		/// errors, and this wrapper alerts on anything thrown before that.
		/// </summary>
		private void LayOutInlineImages(TemplateForm tForm)
		{
			// This will add the images that have been specified in custom controls and set the colours of what needs to be mandatory

			try
			{
				LayOutInlineImages(tForm, "");
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6112, "A problem occurred laying out barcode edit texts",  ex);
			}
		}

		/// <summary>
		/// Lays out inline images
		/// </summary>
		/// <param name="tForm">The form to lay out the inline images (resided in the enter text controls)</param>
		/// <param name="pageName">Determines which page the controls to lay out reside in. "" means all pages.</param>
		protected void LayOutInlineImages(TemplateForm tForm, string pageName)
		{
			// The page filter used throughout this class: "" matches every control, a page's Text
			// matches that page, and "<SingularName> Data" also matches controls on the first
			// page.
			if (tForm == null)
			{
				return;
			}

			// An activity that has been disposed already has no views to lay out, so nothing is
			// posted.
			if (AndroidSystemFuncs.IsActivityDisposed(this))
			{
				return;
			}

			// For some reason, this needs to be called like this, other wise when the 
			// LayOutBarcodeImageEditText is called, it don't work
			ActivitySupport.RunOnActivityThread(this, () => 
				{
					// All layout work below runs inside the delegate posted to the activity
					// thread, so view sizes are read there. A failure on any edit text only sets
					// errorOccurred, and one toast is shown at the end.
					bool errorOccurred = false;
					try
					{
					// Combo box spinners are laid out before the edit texts in the same UI pass.
					LayoutEnterTextAndButtonSpinners(tForm, pageName);

					// An edit text that allows both barcode and camera gets only the barcode
					// image, because AllowBarcode is tested first.
					foreach (TemplateControl control in tForm.FindTemplateControls(typeof(TemplateEditText)))
					{
						if (control is TemplateEditText)
						{
							if ((pageName == "") || (pageName == control.ParentPage.Text) || ((control.ParentPage.IsFirstPage) && (pageName == JobNameManager.SingularName + " Data")))
							{
								TemplateEditText ctrlEditText = (TemplateEditText)control;
								if (ctrlEditText.AllowBarcode)
								{
									if (!LayOutBarcodeCameraEditText(ctrlEditText, true))
									{
										errorOccurred = true;
									}
								}
								else if(ctrlEditText.AllowCamera)
								{
									if (!LayOutBarcodeCameraEditText(ctrlEditText, false))
									{
										errorOccurred = true;
									}
								}
							}
						}

					}

					}
				catch (Exception ex)
				{
					AlertHandler.SendAlert(6311, "A problem occurred in the UI delegate in LayOutInlineImages", ex);
					errorOccurred = true;
				}

				// One toast covers any number of failed controls in this pass.
				if (errorOccurred)
				{
					Toast.MakeText(this, "A problem occurred adding some images. Please reload the job.", ToastLength.Long).Show();
				}
			});
				
		}

		/// <summary>
		/// Each combo box on the form goes through the same page filter as the edit texts.
		/// </summary>
		private void LayoutEnterTextAndButtonSpinners(TemplateForm tForm, string pageName)
		{
			foreach (TemplateControl control in tForm.FindTemplateControls(typeof(TemplateComboBox)))
			{
				LayoutEnterTextAndButtonSpinner(control, pageName);
			}
		}


		/// <summary>
		/// EnterValue takes precedence: a combo box that allows typed entry gets the keyboard image
		/// even if ShowButtonsConfirmed is also set.
		/// </summary>
		private void LayoutEnterTextAndButtonSpinner(TemplateControl ctrl, string pageName)
		{
			if (ctrl is TemplateComboBox)
			{
				if ((pageName == "") || (pageName == ctrl.ParentPage.Text) ||
				    ((ctrl.ParentPage.IsFirstPage) && (pageName == JobNameManager.SingularName + " Data")))
				{
					TemplateComboBox comboBox = (TemplateComboBox) ctrl;
					if (comboBox.EnterValue)
					{
						LayoutEnterTextSpinnerEnterText(comboBox);
					}
					else if (comboBox.ShowButtonsConfirmed)
					{
						LayoutButtonSpinner(comboBox);
					}
				}
			}
		}

		/// <summary>
		/// Splits the spinner's row into the spinner and a set of quick-pick buttons. Example with
		/// spinner width 1000 and 4 buttons: margin = 1, margins total 4, the spinner gets (1000 −
		/// 4) × 0.5 = 498, and each button gets 498 / 4 = 124 after truncation. The spinner and
		/// every button except the last keep a right margin of 1.
		/// </summary>
		private void LayoutButtonSpinner(TemplateComboBox comboBox)
		{
			try
			{
				if (comboBox.EnterTextLLayout == null)
				{
					return;
				}

				var spinner = (Spinner) comboBox.GetInputView();

				if (spinner == null)
				{
					return;
				}


				int spinnerHeight = spinner.Height;
				// The stored height defaults to -1 when never saved, so Math.Max then keeps the
				// spinner's measured height.
				int storedHeight = GetStoredSpinnerHeight(this);
				spinnerHeight = System.Math.Max(spinnerHeight, storedHeight);
				int spinnerWidth = spinner.Width;

				if (comboBox.Buttons != null)
				{
					int marginWidth = (int) (spinnerWidth * 0.001);
					int spaceForMargins = marginWidth*comboBox.Buttons.Count;
					int buttonSiblingWidth = (int) ((spinnerWidth - spaceForMargins)*0.5);
					int buttonWidth = (int) ((float) buttonSiblingWidth/comboBox.Buttons.Count);

					LinearLayout.LayoutParams ellp =
						new LinearLayout.LayoutParams(buttonSiblingWidth, spinnerHeight);

					ellp.SetMargins(0, 0, marginWidth, 0);

					spinner.LayoutParameters = ellp;

					const float textSize = 10;

					// Each button click goes to comboBoxButtonClick, which finds its combo box
					// through the SpinnerItem in the button's Tag.
					for (int index = 0; index < comboBox.Buttons.Count; index++)
					{
						Button button = comboBox.Buttons[index];
						button.Click += comboBoxButtonClick;

						ellp = new LinearLayout.LayoutParams(buttonWidth, spinnerHeight);
						if (index != comboBox.Buttons.Count - 1)
						{
							ellp.SetMargins(0, 0, marginWidth, 0);
						}

						button.SetTextColor(Color.Black);
						button.SetTextSize(ComplexUnitType.Sp, textSize);
						button.LayoutParameters = ellp;
					}
				}
			}
				
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6689,
				                       "A problem occurred in LayoutButtonSpinner", ex);
			}

		}

		/// <summary>
		/// Selecting the item's Position on the owning spinner lets the normal ItemSelected path
		/// run validation, instead of setting values here. Null senders and non-button senders are
		/// ignored.
		/// </summary>
		private void comboBoxButtonClick(object sender, EventArgs e)
		{
			try
			{
				if ((sender != null) && (sender is Button))
				{
					Button btn = (Button) sender;
					SpinnerItem item = (SpinnerItem) btn.Tag;

                    TemplateControl templateControl = GetTemplateForm().FindTemplateControlOfGivenName(item.ParentGUID);
                    if (templateControl is TemplateComboBox)
                    {
                        TemplateComboBox comboBox = (TemplateComboBox)templateControl;
                        comboBox.SpinnerInstance.SetSelection(item.Position);
                    }
				}
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6690,
				                       "A problem occurred in comboBoxButtonClick", ex);
			}
		}


		/// <summary>
		/// Gets the height of the spinner enter text control from shared preferences
		/// </summary>
		/// <param name="context">The context to get this setting out of</param>
		/// <returns>An integer specifying the height of the spinner enter text control</returns>
		public static int GetStoredSpinnerHeight(Context context)
		{
			// Reads "EditText.Height" from the default shared preferences of the application
			// context. It returns -1 when the key was never written.
			ISharedPreferences prefsPrivate = PreferenceManager.GetDefaultSharedPreferences(
				context.ApplicationContext);
			return prefsPrivate.GetInt("EditText.Height", -1);
		}

		/// <summary>
		/// Puts a square keyboard image to the right of the spinner. Example: spinner 1000 wide and
		/// 80 high gives an 80×80 image, a margin of 50, and a spinner width of 1000 − 80 − 50 =
		/// 870. The method returns without changes when the layout, spinner or image view is
		/// missing.
		/// </summary>
		private void LayoutEnterTextSpinnerEnterText(TemplateComboBox comboBox)
		{
			try
			{
				if (comboBox.EnterTextLLayout == null)
				{
					return;
				}
				var spinner = (Spinner) comboBox.GetInputView();

				if (spinner == null)
				{
					return;
				}

				int spinnerHeight = spinner.Height;
				int storedHeight = GetStoredSpinnerHeight(this);
				spinnerHeight = System.Math.Max(spinnerHeight, storedHeight);
				int spinnerWidth = spinner.Width;

				ImageView imageView = comboBox.KeyboardImageView;
				if (imageView == null)
				{
					return;
				}

				// The click handler finds the combo box from the image view's Tag, so that tag
				// must hold the combo box's name.
				imageView.Click += spinnerEnterTextImageView_Click;
				imageView.LayoutParameters = new LinearLayout.LayoutParams(spinnerHeight, spinnerHeight);
				imageView.SetImageResource(2130837577);
				
				int marginWidth = (int) (spinnerWidth*0.05);

				LinearLayout.LayoutParams ellp =
					new LinearLayout.LayoutParams(spinnerWidth - spinnerHeight - marginWidth, spinnerHeight);

				ellp.SetMargins(0, 0, marginWidth, 0);

				spinner.LayoutParameters = ellp;
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6579,
				                       "A problem occurred in LayoutEnterTextSpinnerEnterText", ex);
			}
		}

		/// <summary>
		/// Opens a pop-up for typing a value into the linked combo box. This form is passed as the
		/// respondable, so the entered text comes back through RespondToOKEvent.
		/// </summary>
		private void spinnerEnterTextImageView_Click(object sender, EventArgs e)
		{
			try
			{
				if (sender is ImageView)
				{
					// We need the spinner on the view which is linked with the image view.
					// To get the spinner, we need to look for the view tag, which
					// reveals the guid of the template combo box
					string guid = ((ImageView) sender).Tag.ToString();
					TemplateControl control = GetTemplateForm().FindTemplateControlOfGivenName(guid);
					if (control is TemplateComboBox)
					{
						TemplateComboBox templateComboBox = (TemplateComboBox) control;

						TemplateComboBoxPopUp templateComboBoxPopUp = new TemplateComboBoxPopUp(
							templateComboBox.SpinnerInstance, this, this);
						templateComboBoxPopUp.TemplateComboBox = templateComboBox;
						templateComboBoxPopUp.Display();
					}
				}
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6433,
				                       "A problem occurred in spinnerEnterTextImageView_Click", ex);
			}
		}

		/// <summary>
		/// Only forms that have an attachments layout get the attachment image; the image view is
		/// fetched from the same form.
		/// </summary>
		private void LayoutAttachmentViews(TemplateForm tForm)
		{
			try
			{
				LinearLayout attachmentLinearLayout = tForm.GetAttachmentsLLayout();

				if (attachmentLinearLayout != null)
				{
					ImageView imgView = tForm.GetAttachmentsImageView();

					LayoutAttachmentLayout(attachmentLinearLayout, imgView);
				}
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6308, "A problem occurred laying out the attachment views", ex);
			}

		}

		/// <summary>
		/// Lays out the attachment views when the attachments control is on the given page. ""
		/// means all pages, and "<job name> Data" is the first page (the job data tab).
		/// </summary>
		protected void LayoutAttachmentViews(TemplateForm tForm, string pageName)
		{
			// Applies the usual page filter to the form's attachments list view control, then lays
			// out the whole attachments row.
			if (tForm == null)
			{
				return;
			}

			TemplateControl control = tForm.FindTemplateControl(typeof(TemplateAttachmentsListView));
			if ((control != null) && ((pageName == "") || (pageName == control.ParentPage.Text) || ((control.ParentPage.IsFirstPage) && (pageName == JobNameManager.SingularName + " Data"))))
			{
				LayoutAttachmentViews(tForm);
			}
		}

		/// <summary>
		/// Places the attachment image beside the first child of the layout, which is cast to
		/// EditText and must be one. Example: child 600 wide and 60 high gives a 60×60 image, a
		/// margin of 30, and an edit text width of 600 − 60 − 30 = 510.
		/// </summary>
		private void LayoutAttachmentLayout(LinearLayout lLayout, ImageView imageView)
		{
			if (AndroidSystemFuncs.IsActivityDisposed(this))
			{
				return;
			}

			ActivitySupport.RunOnActivityThread(this, () => 
				{
					try
					{
						// Android throws if a view that already has a parent is added again, so
						// the image is detached from any earlier LinearLayout first. This lets the
						// layout be repeated.
						if (imageView.Parent != null)
						{
							if (imageView.Parent is LinearLayout)
							{
								((LinearLayout) imageView.Parent).RemoveView(imageView);
							}
						}

						View ve = (EditText) lLayout.GetChildAt(0);

						int buttonHeight = ve.Height;
						int spinnerWidth = ve.Width;

						lLayout.AddView(imageView);

						imageView.LayoutParameters = new LinearLayout.LayoutParams(buttonHeight, buttonHeight);
						imageView.SetImageResource(2130837507);

						int marginWidth = (int) (spinnerWidth * 0.05);

						LinearLayout.LayoutParams ellp =
							new LinearLayout.LayoutParams(spinnerWidth - buttonHeight - marginWidth, buttonHeight);

						ellp.SetMargins(0, 0, marginWidth, 0);

						ve.LayoutParameters = ellp;
					}
					catch (Exception ex)
					{
						Log.WriteLog("A problem occurred in LayoutAttachmentLayout", ELogType.Warning);
						Log.WriteErrorLog(ex);
					}
				});
		}


		/// <summary>
		/// Refreshes the "N files" text of every camera-enabled edit text. It is called from
		/// OnResume, after the attachments screen may have added or removed files.
		/// </summary>
		private void SetCameraButtonsText()
		{
			TemplateForm tForm = GetTemplateForm();
			if (tForm == null)
			{
				return;
			}

			foreach (TemplateControl control in tForm.FindTemplateControls(typeof(TemplateEditText)))
			{
				if (control is TemplateEditText)
				{
					TemplateEditText ctrlEditText = (TemplateEditText)control;
					if (ctrlEditText.AllowCamera)
					{	
						SetCameraButtonText(ctrlEditText);
					}
				}
			}
		}

		/// <summary>
		/// The control's Name is used as the parent item, so only attachments recorded against that
		/// name are counted.
		/// </summary>
		private void SetCameraButtonText(TemplateEditText editText)
		{
			View view = editText.GetInputView();
			if (view is EditText)
			{
				EditText textView = (EditText)view;
				string parentItemName = editText.Name;
				textView.Text = BaseTemplateForm.GetAttachmentsEditTextCount(m_templateFormType, m_jobId, parentItemName, m_attachments, m_templateName);
			}
		}

		/// <summary>
		/// Shows the number of files attached through the attachments button in its edit text.
		/// </summary>
		private void SetAttachmentsButtonEditText()
		{
			// The parent item "attachmentsButton" is the same value attachmentsButton_Click passes
			// to the attachments list, so the count matches what was added there.
			TemplateForm tForm = GetTemplateForm();
			if (tForm == null)
			{
				return;
			}

			LinearLayout attachmentLinearLayout = tForm.GetAttachmentsLLayout();
			if ((attachmentLinearLayout != null) && (attachmentLinearLayout.GetChildAt(0) is EditText))
			{
				((EditText)attachmentLinearLayout.GetChildAt(0)).Text = BaseTemplateForm.GetAttachmentsEditTextCount(m_templateFormType, m_jobId, "attachmentsButton", m_attachments, m_templateName);
			}
		}

		/// <summary>
		/// Counts attachments whose ControlName, ParentItem and SendToServer all match. Job forms
		/// use the loaded job's attachments with control name "base"; other forms use the list and
		/// name passed in. A missing job or list counts as 0. Results: 0 → "No files", 1 → "1
		/// file", 3 → "3 files".
		/// </summary>
		public static string GetAttachmentsEditTextCount(TemplateFormType templateFormType, int jobID, string parentItemName, List<Attachment> nonJobAttachments, string nonJobControlName)
		{
			string controlName;
			List<Attachment> attachments = null;

			if (templateFormType == TemplateFormType.Job)
			{
				controlName = "base";

				var data = JobTemplateForm.DataList.GetDataForGivenJob(jobID);
				if (data != null)
				{
					Job job = data.LoadedJob;

					if (job != null)
					{
						attachments = job.Attachments;
					}
				}

			}
			else
			{
				attachments = nonJobAttachments;
				controlName = nonJobControlName;
			}

			int count;

			if ((attachments == null) || (attachments.Count == 0))
			{
				count = 0;
			}
			else
			{
				count =
					attachments.Count(
						a => (a.ControlName == controlName) && (a.ParentItem == parentItemName) && (a.SendToServer));
			}

			string retVal;
			switch (count)
			{
				case 0:
					retVal = "No files";
					break;

				case 1:
					retVal = "1 file";
					break;

				default:
					retVal = count + " files";
					break;
			}

			return retVal;
		}

		/// <summary>
		/// Returning from a child activity lands here, so attachment counts and list view labels
		/// are refreshed. Job forms whose job id is still 0 skip the refresh.
		/// </summary>
		protected override void OnResume()
		{
			base.OnResume();

			if ((m_templateFormType == TemplateFormType.Job) && (m_jobId == 0))
			{
				return;
			}
			SetCameraButtonsText();
			SetAttachmentsButtonEditText();
			SetListViewButtons();

		}

		/// <summary>
		/// Adds a barcode scanning ImageView onto the layout of the specified EditText. 
		/// </summary>
		/// <param name="editTextCtrl">The EditText to layout the barcode scanning ImageView on</param>
		/// <param name="isBarcode">If false, will be camera ImageView</param>
		/// <returns>True if there were no problems laying out the barcode image, else false</returns>
		private bool LayOutBarcodeCameraEditText(TemplateEditText editTextCtrl, bool isBarcode)
		{
			// Gives the edit text a square image to its right that is as tall as the edit text,
			// and shrinks the edit text to make room. It returns false only when there is no input
			// view. Both image kinds share the same sizing; only the image resource and the click
			// handler differ.
			EditText ve = (EditText)editTextCtrl.GetInputView();
			if (ve == null)
			{
				return false;
			}

			int buttonHeight = ve.Height;
			int editTextWidth = ve.Width;

			ImageView imgView = editTextCtrl.BarcodeCameraImageView;

			imgView.LayoutParameters = new LinearLayout.LayoutParams(buttonHeight, buttonHeight);
                   
			if (isBarcode)
			{
				imgView.SetImageResource(2130837510);
			}
			else
			{
				imgView.SetImageResource(2130837507);
			}
			int marginWidth = (int) (editTextWidth*0.05);

			LinearLayout.LayoutParams ellp =
				new LinearLayout.LayoutParams(editTextWidth - buttonHeight - marginWidth, buttonHeight);

			ellp.SetMargins(0, 0, marginWidth, 0);

			ve.LayoutParameters = ellp;

			if (isBarcode)
			{
				imgView.Click += barcodeImage_Click;
			}
			else
			{
				imgView.Click += cameraImage_Click;
			}

			return true;
		}

		/// <summary>
		/// Opens the barcode scanning activity
		/// </summary>
		/// <param name="imgView">The ImageView that the user has clicked on</param>
		private void showBarcodeReader(ImageView imgView)
		{
			// Permission request code 1 is passed to the check. When the camera permission is
			// missing, only a toast is shown and no scan starts.
			if (PermissionManager.CheckPermission(AppStorage.GetAppStorageInstance().ContextManager.CurrentContext, Android.Manifest.Permission.Camera, 1))
			{
				// The GUID is kept in a field because the scan result comes back later in
				// OnActivityResult, which has no reference to the image view.
				m_barcodeReturnEditTextGUID = imgView.GetTag(TemplateEditText.EDIT_TEXT_BARCODE_TAG).ToString();
				TemplateControl control = GetTemplateForm().FindTemplateControlOfGivenName(m_barcodeReturnEditTextGUID);
				
				string barcodeFormats = "";
				if ((control != null) && (control is TemplateEditText))
				{
					barcodeFormats = ((TemplateEditText)control).BarcodeFormats;
				}

				// Starts the camera activity in barcode mode with job id -1 and the edit text's
				// allowed formats; an empty formats string is sent when the control is not found.
				Intent barcodeRead = new Intent();
				barcodeRead.SetClass(this, typeof (CameraBarcodeActivity));


				Bundle b = new Bundle();
				b.PutInt("jobid", -1);
				b.PutBoolean("barcodemode", true);
				b.PutString("barcodeformats", barcodeFormats);

				barcodeRead.PutExtras(b);
				StartActivityForResult(barcodeRead, IntConstants.TEST_BARCODE_CODE);
			}
			else
			{
				Toast.MakeText(this, "Camera permission required", ToastLength.Long).Show();    
			}
		}

        /// <summary>
        /// Scanning is ignored while ControlsEnabled is false and for senders that are not image
        /// views.
        /// </summary>
        private void barcodeImage_Click(object sender, EventArgs e)
		{
			if (ControlsEnabled)
			{
				if (sender is ImageView)
				{
					ImageView imgView = (ImageView)sender;
					showBarcodeReader(imgView);
				}
			}
		}

		private void ProcessBarcodeResult(Intent data)
		{
			// Only called when the result is Ok. Nothing is written if no GUID is pending, and the
			// pending GUID is cleared once the result is applied.
			string barcodeData = data.GetStringExtra("barcode");

			if (m_barcodeReturnEditTextGUID != null)
			{
				TemplateControl control = GetTemplateForm().FindTemplateControlOfGivenName(m_barcodeReturnEditTextGUID);
				if ((control != null) && (control is TemplateEditText))
				{
					TemplateEditText textControlEdit = (TemplateEditText)control;
                    // WasDataScanned and ScannedValue are set before the text. The text change
                    // then reaches EditTextTextChanged, which keeps WasDataScanned true because
                    // the text equals ScannedValue.
                    textControlEdit.WasDataScanned = true;
					textControlEdit.ScannedValue = barcodeData;

					View ve = control.GetInputView();

					if ((ve != null) && (ve is EditText))
					{
						((EditText)ve).Text = barcodeData;
					}

				}
				m_barcodeReturnEditTextGUID = null;
			}
		}

		/// <summary>
		/// Only a successful result with the barcode request code is handled; other results only
		/// reach the base class.
		/// </summary>
		protected override void OnActivityResult(int requestCode, Result resultCode,
			Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			if (resultCode == Result.Ok && (requestCode == IntConstants.TEST_BARCODE_CODE))
			{
				ProcessBarcodeResult(data);
			}

		}

		protected void AssignEventHandlers()
		{
			// Wires handlers on every kind of input. The form must not be null here. Each call
			// adds handlers with +=, so running it twice on the same views attaches each handler
			// twice.
			TemplateForm tForm = GetTemplateForm();

			AssignEventHandlersToButtons(tForm);
			AssignEventHandlersToCheckBoxes(tForm);
			AssignEventHandlersToEditText(tForm);
			AssignEventHandlersToComboBoxes(tForm);
			AssignEventHandlersToOutcomeComboBox(tForm);
			AssignEventHandlersToTimePickers(tForm);
			AssignEventHandlersToDatePickers(tForm);
		}

		/// <summary>
		/// The control name goes into the Tag so DatePickerEditTextTextChanged can find the
		/// control. The field is made non-focusable so a tap opens the dialog rather than the
		/// keyboard.
		/// </summary>
		private void AssignEventHandlersToDatePickers(TemplateForm tForm)
		{
			foreach (TemplateControl control in tForm.FindTemplateControls(typeof(TemplateDatePicker)))
			{
				if (control is TemplateDatePicker)
				{
					View ve = ((TemplateDatePicker)control).GetInputView();

					if ((ve != null) && (ve is EditText))
					{
						View editText = (EditText)ve;

						editText.Tag = control.Name;
						editText.Click += datePickerEditText_Click;
						editText.LongClick += datePickerEditText_LongClick;
						editText.Focusable = false;
					}
				}
			}

		}

		/// <summary>
		/// Asks for confirmation before clearing a non-empty time, only while controls are enabled.
		/// The edit text is kept in a field for the dialog callback.
		/// </summary>
		private void timePickerEditText_LongClick(object sender, View.LongClickEventArgs e)
		{
			if (sender is EditText)
			{
				if (ControlsEnabled)
				{
					EditText timePickerEdit = ((EditText) sender);
					if (timePickerEdit.Text != "")
					{
						m_deleteTimePickerEditText = timePickerEdit;
						AndroidDialogBox.ShowDialogBox(this, "Delete time?", "Are you sure you want to delete the time?",
							"Yes", "No",
							UserChoseToDeleteTimePickerTime);
					}
				}
			}
		}

		/// <summary>
		/// Clears the text and passes 0 and 0, so the control's Time becomes a zero TimeSpan before
		/// validation reruns.
		/// </summary>
		private void UserChoseToDeleteTimePickerTime(object sender, DialogClickEventArgs e)
		{
			try
			{
				if (m_deleteTimePickerEditText != null)
				{
					m_deleteTimePickerEditText.Text = "";
					TimePickerEditTextTextChanged(m_deleteTimePickerEditText, 0, 0);
					m_deleteTimePickerEditText = null;
				}
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6189, "A problem occurred deleting a date from an edittext", ex);
			}
		}

		

		/// <summary>
		/// Same confirmation flow as for times; nothing happens for empty fields or while controls
		/// are disabled.
		/// </summary>
		private void datePickerEditText_LongClick(object sender, View.LongClickEventArgs e)
		{
			if (sender is EditText)
			{
				if (ControlsEnabled)
				{
					EditText dateTimeEdit = ((EditText) sender);
					if (dateTimeEdit.Text != "")
					{
						m_deleteDatePickerEditText = dateTimeEdit;
						AndroidDialogBox.ShowDialogBox(this, "Delete date?", "Are you sure you want to delete the date?",
							"Yes", "No",
							UserChoseToDeleteDatePickerDate);
					}
				}
			}
		}

		/// <summary>
		/// After clearing, DatePickerEditTextTextChanged reruns validation so a now-empty mandatory
		/// date turns red.
		/// </summary>
		private void UserChoseToDeleteDatePickerDate(object sender, DialogClickEventArgs e)
		{
			try
			{
				if (m_deleteDatePickerEditText != null)
				{
					m_deleteDatePickerEditText.Text = "";
					DatePickerEditTextTextChanged(m_deleteDatePickerEditText);
					m_deleteDatePickerEditText = null;
				}
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6189, "A problem occurred deleting a date from an edittext", ex);
			}
		}

		/// <summary>
		/// The current text is parsed as "hh.mm"; for example "09.30" opens the dialog at 9:30 in
		/// 24-hour mode. Text that doesn't parse starts the dialog at the current time. The sender
		/// is passed so the callback can reach the edit text through CallingObject.
		/// </summary>
		private void timePickerEditText_Click(object sender, EventArgs e)
		{
			if (sender is EditText)
			{
				if (ControlsEnabled)
				{
                    TimeSpan result;
                    if (!TimeSpan.TryParseExact(((EditText)sender).Text, "hh\\.mm", null, out result))
					{
						//If we can't parse the EditText, use the current time
						result = TConverting.GetCurrentDT().TimeOfDay;
					}

					TemplateTimePickerDialog timePickerDialog = new TemplateTimePickerDialog(this, TimeChosenForTimePicker,
						result.Hours, result.Minutes, true, sender);

					timePickerDialog.SetTitle("Choose the time:");
					timePickerDialog.Show();
				}
			}
		}


		/// <summary>
		/// Skipped when the dialog was dismissed with Back. Otherwise the time is written as
		/// "hh.mm"; for example hour 7 and minute 5 become "07.05", matching the format the click
		/// handler parses.
		/// </summary>
		private void TimeChosenForTimePicker(object sender, TimePickerDialog.TimeSetEventArgs e)
		{
			try
			{
				if (!TemplateTimePickerDialog.OnBackPressedVal)
				{
					object returnObj = TemplateTimePickerDialog.CallingObject;
					if ((returnObj != null) && (returnObj is EditText))
					{
						int hour = e.HourOfDay;
						int minute = e.Minute;

						TimeSpan mDate = new TimeSpan(hour, minute, 0);

						EditText editText = (EditText) returnObj;

						string timeString = mDate.ToString("hh\\.mm");

						editText.Text = timeString;
						TimePickerEditTextTextChanged(editText, hour, minute);
					}
				}
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6187, "A problem occurred running TimeChosen", ex);
			}
		}

		/// <summary>
		/// Finds the time picker by the name stored in the Tag; SingleOrDefault throws if two time
		/// pickers share a name, and that exception lands in the catch. The control's Time is
		/// stored before the CanControlsBeValidated check, so the value is kept even when
		/// validation is currently off.
		/// </summary>
		private void TimePickerEditTextTextChanged(EditText editText, int hour, int min)
		{
			try
			{
				TemplateForm form = GetTemplateForm();
				if (form != null)
				{
					List<TemplateControl> controls = form.FindTemplateControls(typeof (TemplateTimePicker));

					string name = ((EditText) editText).Tag.ToString();
					TemplateControl tc = controls.SingleOrDefault(t => t.Name == name);

					if (tc != null)
					{
						((TemplateTimePicker) tc).Time = new TimeSpan(hour, min, 0);

						if (!form.CanControlsBeValidated())
						{
							return;
						}

						string valResult = tc.ValidateControl();
						// A non-empty message means invalid: the edit text gets a red border, and
						// a toast only if enough time has passed since the last one. An empty or
						// null message restores the normal border.
						if ((valResult != null) && (valResult != ""))
						{
							if (HasEnoughTimeElapsedSinceLastToast())
							{
								Toast.MakeText(this, valResult, ToastLength.Short).Show();
							}

							editText.AddBorderToView(Color.Red, this);
						}
						else
						{
							editText.AddBorderToView(this);
						}
					}
				}
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6191, "A problem occurred running DatePickerEditTextTextChanged", ex);

			}
		}

		/// <summary>
		/// The text is parsed with en-GB rules, so it is read day first. Android's DatePickerDialog
		/// counts months from 0, hence Month − 1.
		/// </summary>
		private void datePickerEditText_Click(object sender, EventArgs e)
		{
			if (sender is EditText)
			{
				if (ControlsEnabled)
				{
					DateTime result;

					CultureInfo enGbCulture = CultureInfo.GetCultureInfo("en-GB");

					if (!DateTime.TryParse(((EditText) sender).Text, enGbCulture, DateTimeStyles.None, out result))
					{
						//If we can't parse the EditText, use the current date
						result = TConverting.GetCurrentDT();
					}

					TemplateDatePickerDialog datePickerDialog = new TemplateDatePickerDialog(this, DateChosenForDatePicker,
						result.Year, result.Month - 1, result.Day, sender);

					datePickerDialog.SetTitle("Choose the date:");
					datePickerDialog.Show();
				}
			}
		}

		/// <summary>
		/// Dismissal with Back is ignored. The chosen date is written as "dd/MM/yyyy", which is
		/// day-first and so parses back with the en-GB rules in the click handler.
		/// </summary>
		private void DateChosenForDatePicker(object sender, DatePickerDialog.DateSetEventArgs e)
		{
			if (!TemplateDatePickerDialog.OnBackPressedVal)
			{
				object returnObj = TemplateDatePickerDialog.CallingObject;
				if ((returnObj != null) && (returnObj is EditText))
				{
					DateTime date = e.Date;

					EditText editText = (EditText) returnObj;

					editText.Text = date.ToString("dd/MM/yyyy");
					DatePickerEditTextTextChanged(editText);
				}
			}
		}

		/// <summary>
		/// Only revalidates the date picker named in the edit text's Tag; the control's own value
		/// is not updated here. With validation currently off, nothing changes.
		/// </summary>
		private void DatePickerEditTextTextChanged(EditText editText)
		{
			try
			{
				TemplateForm form = GetTemplateForm();
				if (form != null)
				{
					List<TemplateControl> controls = form.FindTemplateControls(typeof (TemplateDatePicker));

					string name = ((EditText) editText).Tag.ToString();
					TemplateControl tc = controls.SingleOrDefault(t => t.Name == name);

					if (tc != null)
					{
						if (!form.CanControlsBeValidated())
						{
							return;
						}

						string valResult = tc.ValidateControl();
						if ((valResult != null) && (valResult != ""))
						{
							if (HasEnoughTimeElapsedSinceLastToast())
							{
								Toast.MakeText(this, valResult, ToastLength.Short).Show();
							}

							editText.AddBorderToView(Color.Red, this);
						}
						else
						{
							editText.AddBorderToView(this);
						}
					}
				}
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6191, "A problem occurred running DatePickerEditTextTextChanged", ex);

			}
		}

		/// <summary>
		/// Same wiring as the date pickers: the Tag holds the name, the click opens a dialog, a
		/// long click asks to clear, and the field is not focusable.
		/// </summary>
		private void AssignEventHandlersToTimePickers(TemplateForm tForm)
		{
			foreach (TemplateControl control in tForm.FindTemplateControls(typeof (TemplateTimePicker)))
			{
				if (control is TemplateTimePicker)
				{
					View ve = ((TemplateTimePicker)control).GetInputView();

					if ((ve != null) && (ve is EditText))
					{
						View editText = (EditText) ve;

						editText.Tag = control.Name;
						editText.Click += timePickerEditText_Click;
						editText.LongClick += timePickerEditText_LongClick;
						editText.Focusable = false;
					}
				}
			}
		}

		private void AssignEventHandlersToOutcomeComboBox(TemplateForm tForm)
		{
			// Only the first outcome combo box found is wired; any others get no handler. Its
			// spinner's Tag is 0.
			const int index = 0;

			List<TemplateControl> controls = tForm.FindTemplateControls(typeof (TemplateOutcomeComboBox));

			if (controls.Count > 0)
			{
				View ve = ((TemplateOutcomeComboBox) controls[index]).GetInputView();
				if ((ve != null) && (ve is Spinner))
				{
					Spinner spinner = (Spinner) ve;
					spinner.Tag = index;
					spinner.ItemSelected += spinnerOutcome_ItemSelected;
				}
			}
		}

		/// <summary>
		/// Changing the outcome can change which controls are required, so all highlighting is
		/// cleared and the whole form revalidated without messages.
		/// </summary>
		private void spinnerOutcome_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			try
			{
				if (sender is Spinner)
				{
				    ClearAllRedBackgrounds();
					Validate(false);
				}
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6081, "An error occurred running spinnerOutcome_ItemSelected", ex);
			}
		}

		private void AssignEventHandlersToEditText(TemplateForm tForm)
		{
			// Indexes start at 1 and grow only for controls that have an EditText view. Each index
			// is stored on the control and in the view's Tag so EditTextTextChanged can match
			// them. Combo boxes are numbered by a separate counter, and lookups only search their
			// own control type.
			int index = 0;

			List<TemplateControl> controls = tForm.FindTemplateControls(typeof (TemplateEditText));
			foreach (TemplateControl control in controls)
			{
				if (control is TemplateEditText)
				{
					TemplateEditText te = ((TemplateEditText) control);
					View ve = te.GetInputView();
					if ((ve != null) && (ve is EditText))
					{
						index++;
                        te.TextChangedEventHandlerIndex = index;
						EditText editText = (EditText) ve;
						editText.Tag = index;

						// Date and time edit texts become non-focusable, picker-driven fields;
						// every other value type is validated on each text change.
						if (te.ValueType == EValueType.Date)
						{
							editText.Click += editText_Click_Date;
							editText.Focusable = false;
							editText.LongClick += editText_LongClickDate;	
						}
						else if (te.ValueType == EValueType.Time)
						{
							editText.Click += editText_Click_Time;
							editText.Focusable = false;
							editText.LongClick += editText_LongClick_Time;							
						}
						else
						{
							editText.TextChanged += editText_TextChanged;
						}
					}
				}
			}
		}

		/// <summary>
		/// Asks for confirmation before clearing a non-empty time value of a time-type edit text.
		/// </summary>
		private void editText_LongClick_Time(object sender, EventArgs e)
		{
			if (sender is EditText)
			{
				if (((EditText) sender).Text != "")
				{
					m_deleteTimeEditText = (EditText) sender;
					AndroidDialogBox.ShowDialogBox(this, "Delete time?", "Are you sure you want to delete the time?", "Yes", "No",
						UserChoseToDeleteTime);
				}
			}
		}

		/// <summary>
		/// Revalidates through EditTextTextChanged so the cleared field is checked like any typed
		/// change.
		/// </summary>
		private void UserChoseToDeleteTime(object sender, DialogClickEventArgs e)
		{
			try
			{
				if (m_deleteTimeEditText != null)
				{
					m_deleteTimeEditText.Text = "";
					EditTextTextChanged(m_deleteTimeEditText);
					m_deleteTimeEditText = null;
				}
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6190, "A problem occurred deleting a time from an edittext", ex);
			}
		}

		/// <summary>
		/// Same parsing and dialog as timePickerEditText_Click, but the result goes to TimeChosen,
		/// which validates the edit text as a TemplateEditText.
		/// </summary>
		private void editText_Click_Time(object sender, EventArgs e)
		{
			try
			{
				if (sender is EditText)
				{
                    TimeSpan result;
                    if (!TimeSpan.TryParseExact(((EditText)sender).Text, "hh\\.mm", null, out result))
					{
						//If we can't parse the EditText, use the current time
						result = TConverting.GetCurrentDT().TimeOfDay;
					}

					TemplateTimePickerDialog timePickerDialog = new TemplateTimePickerDialog(this, TimeChosen,
						result.Hours, result.Minutes, true, sender);

					timePickerDialog.SetTitle("Choose the time:");
					timePickerDialog.Show();
				}
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6186, "A problem occurred running editText_Click_Time", ex);
			}
		}

		/// <summary>
		/// Writes the chosen time as "hh.mm" and revalidates through EditTextTextChanged; dismissal
		/// with Back leaves the text unchanged.
		/// </summary>
		private void TimeChosen(object sender, TimePickerDialog.TimeSetEventArgs e)
		{
			try
			{
				if (!TemplateTimePickerDialog.OnBackPressedVal)
				{
					object returnObj = TemplateTimePickerDialog.CallingObject;
					if ((returnObj != null) && (returnObj is EditText))
					{
						int hour = e.HourOfDay;
						int minute = e.Minute;

						TimeSpan mDate = new TimeSpan(hour, minute, 0);

						EditText editText = (EditText) returnObj;

						string timeString = mDate.ToString("hh\\.mm");

						editText.Text = timeString;
						EditTextTextChanged(editText);
					}
				}
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6187, "A problem occurred running TimeChosen", ex);
			}
		}

		/// <summary>
		/// Only non-empty values prompt; the edit text is kept for the dialog callback.
		/// </summary>
		private void editText_LongClickDate(object sender, View.LongClickEventArgs e)
		{
			if (sender is EditText)
			{
				if (((EditText) sender).Text != "")
				{
					m_deleteDateEditText = (EditText) sender;
					AndroidDialogBox.ShowDialogBox(this, "Delete date?", "Are you sure you want to delete the date?", "Yes", "No", UserChoseToDeleteDate);
				}
			}
		}

		private void UserChoseToDeleteDate(object sender, DialogClickEventArgs e)
		{
			try
			{
				if (m_deleteDateEditText != null)
				{
					m_deleteDateEditText.Text = "";
					EditTextTextChanged(m_deleteDateEditText);
					m_deleteDateEditText = null;
				}
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6189, "A problem occurred deleting a date from an edittext", ex);
			}
		}

		/// <summary>
		/// The existing text is parsed with the device's current culture; text that doesn't parse
		/// opens the dialog at today's date. Month − 1 converts to the dialog's zero-based months.
		/// </summary>
		private void editText_Click_Date(Object sender, EventArgs e)
		{
			try
			{
				if (sender is EditText)
				{
					DateTime result;
					if (!DateTime.TryParse(((EditText) sender).Text, out result))
					{
						//If we can't parse the EditText, use the current date
						result = TConverting.GetCurrentDT();
					}

					TemplateDatePickerDialog datePickerDialog = new TemplateDatePickerDialog(this, DateChosen,
						result.Year, result.Month - 1, result.Day, sender);

					datePickerDialog.SetTitle("Choose the date:");
					datePickerDialog.Show();
				}
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6185, "A problem occurred running editText_Click_Date", ex);
			}
		}

		/// <summary>
		/// Writes the date as "dd/MM/yyyy" and revalidates; dismissal with Back leaves the text
		/// unchanged.
		/// </summary>
		private void DateChosen(object sender, DatePickerDialog.DateSetEventArgs e)
		{
			try
			{
				if (!TemplateDatePickerDialog.OnBackPressedVal)
				{
					object returnObj = TemplateDatePickerDialog.CallingObject;
					if ((returnObj != null) && (returnObj is EditText))
					{
						DateTime date = e.Date;

						EditText editText = (EditText) returnObj;

						editText.Text = date.ToString("dd/MM/yyyy");
						EditTextTextChanged(editText);
					}
				}
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6184, "A problem occurred running DateChosed", ex);
			}
		}

		/// <summary>
		/// Runs on every text change, so EditTextTextChanged may run once per keystroke. Toasts are
		/// rate-limited for that reason.
		/// </summary>
		private void editText_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				if (sender is EditText)
				{
					EditText editText = (EditText) sender;
					EditTextTextChanged(editText);
				}
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6082, "A problem occurred running editText_TextChanged in JobTemplateForm",
					ex);
			}
		}

		/// <summary>
		/// Matches the edit text to its control through the integer Tag set in
		/// AssignEventHandlersToEditText. When form validation is on, the control is validated;
		/// otherwise only SanitiseData runs. A non-empty result marks the field red in both cases.
		/// </summary>
		private void EditTextTextChanged(EditText editText)
		{
			TemplateForm form = GetTemplateForm();

			if (form == null)
			{
				Log.WriteLog("The TemplateForm was null in EditTextChanged", ELogType.Warning);
				return;
			}

			// The Tag must hold the boxed int index; an edit text not wired by
			// AssignEventHandlersToEditText would fail this cast.
			int index = (int) editText.Tag;

			List<TemplateEditText> controls = form.FindTemplateControls(typeof (TemplateEditText)).Cast<TemplateEditText>().ToList();

			if (controls != null)
			{
				TemplateEditText tc = controls.SingleOrDefault(t => t.TextChangedEventHandlerIndex == index);

				if (tc != null)
				{
					string valResult = null;

					if (form.CanControlsBeValidated())
					{
						valResult = tc.ValidateControl();
					}
					else
					{
						valResult = tc.SanitiseData();
					}

					if ((valResult != null) && (valResult != ""))
					{
						if (HasEnoughTimeElapsedSinceLastToast())
						{
							Toast.MakeText(this, valResult, ToastLength.Short).Show();
						}

						editText.AddBorderToView(Color.Red, this);
					}
					else
					{
						editText.AddBorderToView(this);
					}

					// For barcode fields, WasDataScanned stays true only while the text still
					// equals the scanned value. Any manual edit, or a field that was never
					// scanned, clears it.
					if (tc.AllowBarcode)
					{
						if (tc.ScannedValue == null)
						{
							tc.WasDataScanned = false;
						}
						else
						{
							if (tc.ScannedValue == editText.Text)
							{
								tc.WasDataScanned = true;
							}
							else
							{
								tc.WasDataScanned = false;
							}
						}
					}
				}
			}
		}


		/// <summary>
		/// This function will return true if the length of the text is greater than 0 and the
		/// last character is a carriage return (\n).
		/// </summary>
		/// <param name="text">The text to check if the last character is a carriage return</param>
		/// <returns>True if the length of the text is greater than 0 and the
		/// last character is a carriage return (\n). Else false.</returns>
		private bool IsLastCharCarriageReturn(string text)
		{
			// Only the final character is compared, so empty text gives false.
			if (text.Length > 0)
			{
				if (text.Substring(text.Length - 1) == "\n")
				{
					return true;
				}
			}

			return false;
		}

		private void AssignEventHandlersToCheckBoxes(TemplateForm tForm)
		{
			foreach (TemplateControl control in tForm.FindTemplateControls(typeof (TemplateCheckBox)))
			{
				if (control is TemplateCheckBox)
				{
                    TemplateCheckBox checkBox = (TemplateCheckBox)control;

					// Only MandatoryNoSave check boxes get live border feedback; other modes are
					// handled by whole-form validation.
					if (checkBox.HandHeldEditMode == EHandHeldEditMode.MandatoryNoSave)
					{
                        View view = checkBox.GetInputView();

                        if ((view != null) && (view is CheckBox))
						{
                            ((CheckBox)view).CheckedChange += checkBox_checkedChanged;
						}
					}
				}
			}
		}

		/// <summary>
		/// A checked box gets the normal border and an unchecked one a red border. Nothing changes
		/// while form validation is off.
		/// </summary>
		private void checkBox_checkedChanged(object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			try
			{
                if (!GetTemplateForm().CanControlsBeValidated())
                {
                    return;
                }

				if (sender is CheckBox)
				{
					CheckBox cBox = (CheckBox)sender;
					if (e.IsChecked)
					{
                        cBox.AddBorderToView(this);
					}
					else
					{
                        cBox.AddBorderToView(Color.Red, this);
					}
				}
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6626, "A problem occurred in BaseTemplateForm.checkBox_checkedChanged", ex);
			}

		}

		private void AssignEventHandlersToComboBoxes(TemplateForm tForm)
		{
			// Spinner Tags hold 1-based indexes from this counter, stored on both spinner and
			// control, and used by GetFeedbackForControl to find the combo box again.
			int index = 0;

			List<TemplateControl> controls = tForm.FindTemplateControls(typeof (TemplateComboBox));
			foreach (TemplateControl control in controls)
			{
				if (control is TemplateComboBox)
				{
					TemplateComboBox tcb = (TemplateComboBox) control;
					View ve = tcb.GetInputView();
					if ((ve != null) && (ve is Spinner))
					{
						index++;
                        tcb.TextChangedEventHandlerIndex = index;
						Spinner spinner = (Spinner) ve;
						spinner.Tag = index;

						spinner.ItemSelected += spinner_ItemSelected;
					}
				}
			}
		}

		/// <summary>
		/// The form's IgnoreValidation suppresses feedback entirely. Otherwise a non-empty
		/// validation message gives a red border and a rate-limited toast.
		/// </summary>
		private void spinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			try
			{
				if (sender is Spinner)
				{
					Spinner spinner = (Spinner) sender;
					TemplateForm tForm = GetTemplateForm();
					bool ignoreValidation = false;

					if (tForm != null)
					{
						ignoreValidation = tForm.IgnoreValidation;
					}

					if (!ignoreValidation)
					{
						string valResult = GetFeedbackForControl(spinner);

						if ((valResult != null) && (valResult != ""))
						{
							if (HasEnoughTimeElapsedSinceLastToast())
							{
								Toast.MakeText(this, valResult, ToastLength.Short).Show();
							}

							spinner.AddBorderToView(Color.Red, this);
						}
						else
						{
							spinner.AddBorderToView(this);
						}
					}
				}
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6083, "A problem occurred running spinner_ItemSelected in BaseTemplateForm", ex);

			}
		}

		/// <summary>
		/// Returns null, meaning no feedback, when the form is missing, validation is off, no combo
		/// box matches the Tag, or validation is repressed. RepressValidation is consumed once: the
		/// first selection after a query populated the box is skipped, and the flag is reset so
		/// later selections validate.
		/// </summary>
		private string GetFeedbackForControl(Spinner spinner)
		{
			TemplateForm tForm = GetTemplateForm();
			if (tForm == null)
			{
				Log.WriteLog("Could not run spinner_ItemSelected - the template form was null.", ELogType.Warning);
				return null;
			}

			if (!tForm.CanControlsBeValidated())
			{
				return null;
			}

			int index = (int) spinner.Tag;


			List<TemplateComboBox> controls = tForm.FindTemplateControls(typeof (TemplateComboBox)).Cast<TemplateComboBox>().ToList();

			TemplateComboBox templateComboBox = controls.SingleOrDefault(t => t.TextChangedEventHandlerIndex == index);

			if (templateComboBox == null)
			{
				Log.WriteLog("Could not run spinner_ItemSelected - the templateComboBox was null.", ELogType.Warning);
				return null;
			}

            if (templateComboBox.RepressValidation)
            {
                Log.WriteLog("Not validating combo box as it has just been populated by a query", ELogType.Test);
                templateComboBox.RepressValidation = false;
                return null;
            }

			return templateComboBox.ValidateControl();
		}

		// This method is responsible for putting the new value into the combo box.
		// This value is sent via the template combo box popup, which will be observed
		// via the TemplateComboBoxRespondable interface.
		public void RespondToOKEvent(string newText, Spinner spinner, TemplateComboBox originatingComboBox)
		{
			// We are responding to a change in the spinner from the pop up, so the code
			// is similar to, if' not the same, as that called from the spinner_ItemSelected event
			try
			{
				// The typed text is written straight into the spinner's selected TextView rather
				// than its adapter. Trigger queries then run with the new text, and red
				// highlighting is cleared before the validation check, so borders reset even when
				// validation is off.
				if (spinner.SelectedView is TextView)
				{
					((TextView) spinner.SelectedView).Text = newText;

					if (originatingComboBox != null)
					{
						originatingComboBox.RunTriggerQueries(newText, true);
					}

                    ClearAllRedBackgrounds();
					if (!GetTemplateForm().CanControlsBeValidated())
					{
						return;
					}

					// Full-form validation follows because a new combo box value can change
					// whether the form can be completed.
					Validate(false);  // We have changed the text here, so we want to see if the user can complete the form
				}
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6086, "An error occurred processing the result from TemplateComboBoxPopUp in JobTemplateForm", ex);
			}
		}


		/// <summary>
		/// Null buttons in each list are skipped. Derived classes can override this to wire more
		/// buttons, and each button type has its own handler that reads its control's GUID from a
		/// view tag.
		/// </summary>
		protected virtual void AssignEventHandlersToButtons(TemplateForm tForm)
		{
			ImageView attachmentsButton = tForm.GetAttachmentsImageView();
			if (attachmentsButton != null)
			{
				attachmentsButton.Click += attachmentsButton_Click;
			}

			foreach (Button button in tForm.GetListViewButtons())
			{
				if (button != null)
				{
					button.Click += listViewButton_Click;
				}
			}

			foreach (Button button in tForm.GetAdvancedListViewButtons())
			{
				if (button != null)
				{
					button.Click += advancedListViewButton_Click;
				}
			}

			foreach (Button button in tForm.GetBarcodeListViewButtons())
			{
				if (button != null)
				{
					button.Click += barcodeButton_Click;
				}
			}

			foreach (Button button in tForm.GetSignatureControlButtons())
			{
				if (button != null)
				{
					button.Click += signaturesButton_Click;
				}
			}

			foreach (Button button in tForm.GetTemplateButtons())
			{
				if (button != null)
				{
					button.Click += templateButton_Click;
				}
			}
		}

        protected void templateButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Locking the orientation keeps a rotation from recreating the activity while the
                // background thread runs the queries; the previous value is restored when the
                // thread ends.
                m_originalOrientation = RequestedOrientation;
                RequestedOrientation = ViewSupport.GetOrientation(this);

                string guid = ((Button)sender).GetTag(TemplateButton.TEMPLATE_BUTTON_TAG).ToString();
                new Thread(new ParameterizedThreadStart(TemplateButtonClickedThreaded)).Start(guid);
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6480, "A problem occurred responding to a template button click", ex);
            }

        }

        /// <summary>
        /// The 500 ms sleep runs before the processing indicator is set up. When
        /// PopulateTriggeredControls returns false, a "No data was returned" toast is posted to the
        /// UI thread. The finally block closes the indicator and restores the orientation even
        /// after an exception.
        /// </summary>
        private void TemplateButtonClickedThreaded(object guidObj)
        {
            try
            {
                Thread.Sleep(500);
                Processing.Setup(3, true, true, null);
                Processing.Update("Running queries", ELogType.Processing, true);

                string guid = guidObj.ToString();

                TemplateButton templateButton = GetTemplateForm().FindTemplateButtonControlByGUID(guid);
                if (templateButton != null)
                {
                    if (!GetTemplateForm().PopulateTriggeredControls(templateButton, "", true, true, this))
                    {
                        RunOnUiThread(() =>
                        {
                            Toast.MakeText(this, "No data was returned", ToastLength.Short).Show();
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6950, "A problem occurred in TemplateButtonClickedThreaded", ex);
            }
            finally
            {
                Processing.Complete(ELogType.Processing, true);
                RequestedOrientation = m_originalOrientation;
            }
        }

		/// <summary>
		/// The signature control is stored through ObjectStorer, and the returned string goes to
		/// the signature list as "guid" along with job id, control name and enablement. Nothing
		/// starts when no control matches the button's tag.
		/// </summary>
		protected void signaturesButton_Click(object sender, EventArgs e)
		{
			try
			{
				string guid = ((Button)sender).GetTag(TemplateSignature.SIGNATURE_LISTVIEW_BUTTON_TAG).ToString();
			
				TemplateSignature signatureControl = GetTemplateForm().FindTemplateSignatureControlByGUID(guid);
				if (signatureControl != null)
				{
					string guidString = ObjectStorer.AddData(signatureControl);

					Intent nextListViewIntent = new Intent();
					nextListViewIntent.SetClass(this, typeof (Aldator.ConnectMobile4.Templates.ListViews.SignatureListView));

					Bundle b = new Bundle();
					b.PutInt("jobid", m_jobId);
					b.PutString("controlname", m_templateFormType == TemplateFormType.Job ? "base" : m_templateName);
					b.PutString("parentitem", "signaturesButton");
					b.PutString("sigctrlname", signatureControl.Name);
					b.PutString("enablecontrols", ControlsEnabled.ToString());
					b.PutString("guid", guidString);

					nextListViewIntent.PutExtras(b);
					StartActivity(nextListViewIntent);
				}
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6446, "A problem occurred opening the signature list", ex);
			}
		}

		/// <summary>
		/// "attachmentsButton" is the parent item key shared with SetAttachmentsButtonEditText.
		/// </summary>
		protected void attachmentsButton_Click(object sender, EventArgs e)
		{
			try
			{
				OpenAttachmentsListView("attachmentsButton");
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6133, "A problem occurred loading the attachments list view", ex);
			}
		}

		/// <summary>
		/// The image view's barcode tag string becomes the parent item for the attachments list.
		/// </summary>
		private void cameraImage_Click(object sender, EventArgs e)
		{
			try
			{
				string name = ((ImageView) sender).GetTag(TemplateEditText.EDIT_TEXT_BARCODE_TAG).ToString();
				OpenAttachmentsListView(name);

			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6297, "A problem occurred in cameraImage_Click", ex);
			}
		}

		private void OpenAttachmentsListView(string callingButton)
		{
			// Sends the attachments list its parent item, job id and flags. Jobs send an empty
			// "guid" because their attachments come from the job. Other forms pass m_attachments
			// through ObjectStorer. The activity starts only when the form exists.
			Intent nextListViewIntent = new Intent();
			
			nextListViewIntent.SetClass(this, typeof (Aldator.ConnectMobile4.Templates.ListViews.AttachmentsListView));
			
			Bundle b = new Bundle();
			b.PutString("enablecontrols", ControlsEnabled.ToString());

			b.PutString("parentitem", callingButton);
			b.PutInt("jobid", m_jobId);
			b.PutBoolean("isjobtemplate", m_templateFormType == TemplateFormType.Job);
			b.PutBoolean("isasset", m_isAsset);

            bool isActivity;
            if(m_isAsset)
            {
                isActivity = false;
            }
            else
            {
                // Non-asset forms look up their template; a template type of "activity", in any
                // letter case, sets "isactivity".
                isActivity = TemplateList.GetTemplate(m_templateName).TemplateType.ToLower() == "activity";
            }

			TemplateForm tForm = GetTemplateForm();
			if (tForm != null)
			{
				b.PutString("templatename", tForm.CTemplateName);
				b.PutString("controlname", m_templateFormType == TemplateFormType.Job ? "base" : m_templateName);
				b.PutString("guid", m_templateFormType == TemplateFormType.Job ? "" : ObjectStorer.AddData(m_attachments));

                // "allowcertretrieval" is only added, as true, when the loaded job has a cert
                // child job; otherwise the key is absent.
                if(tForm.LoadedJob != null)
                {
                    if(tForm.LoadedJob.HasCertChildJob)
                    {
                        b.PutBoolean("allowcertretrieval", true);
                    }
                }
                b.PutBoolean("isactivity", isActivity);
				nextListViewIntent.PutExtras(b);
				StartActivity(nextListViewIntent);
			}
		}

		protected void barcodeButton_Click(object sender, EventArgs e)
		{
			try
			{
				// On job forms, the BarcodeControl with the list view's name is fetched from the
				// loaded job, or created and added to it when missing. On other forms bc stays
				// null. Errors are alerted and also toasted.
				string guid = ((Button)sender).GetTag(TemplateBarcodeListView.BARCODE_LISTVIEW_BUTTON_TAG).ToString();
				TemplateBarcodeListView tBarcodeListView = GetTemplateForm().FindTemplateBarcodeListViewByGUID(guid);
				if (tBarcodeListView != null)
				{

					BarcodeControl bc = null;
					if (m_templateFormType == TemplateFormType.Job)
					{
						JobTemplateFormDataContainer data = JobTemplateForm.DataList.GetDataForGivenJob(m_jobId);
						bc = data.LoadedJob.BarcodeControls.GetControlFromName(tBarcodeListView.Name);
						if(bc == null)
						{
							bc = new BarcodeControl(tBarcodeListView.Name);
							data.LoadedJob.BarcodeControls.Add(bc);
						}
					}

					string guidString = ObjectStorer.AddData(bc);

					Intent nextListViewIntent = new Intent();

					nextListViewIntent.SetClass(this, typeof (Aldator.ConnectMobile4.Templates.ListViews.BarcodeListView));
			
					Bundle b = new Bundle();
					b.PutInt("jobid", m_jobId);
					b.PutString("listViewName", tBarcodeListView.Name);
					b.PutString("listViewTitle", tBarcodeListView.LabelText);
					b.PutString("enablecontrols", ControlsEnabled.ToString());
					b.PutString("guid", guidString);
					b.PutString("controlname", m_templateFormType == TemplateFormType.Job ? "base" : m_templateName);
					b.PutBoolean("addnote", tBarcodeListView.AddNote);
					b.PutBoolean("confirmbarcode", tBarcodeListView.ConfirmBarcode);
					b.PutBoolean("allowmultiples", tBarcodeListView.AllowMultiples);
					b.PutBoolean("addattachments", tBarcodeListView.AddAttachments);
					b.PutBoolean("accumulate", tBarcodeListView.Accumulate);
					b.PutString("barcodeformats", tBarcodeListView.BarcodeFormats);

					nextListViewIntent.PutExtras(b);
					StartActivity(nextListViewIntent);
				}
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6114,
				                       "A problem occurred opening a barcode list view", ex);
				Toast.MakeText(this, "A problem occurred opening a barcode list view. Please contact support",
				               ToastLength.Long).Show();
			}
		}

		/// <summary>
		/// Turns the list view's LVButtons into four booleans for the add, delete, edit and swap
		/// buttons of the advanced list activity; m_currentListView is set as a side effect.
		/// </summary>
		private void advancedListViewButton_Click(object sender, EventArgs e)
		{
			try
			{
				string guid = ((Button)sender).GetTag(TemplateListView.LIST_VIEW_BUTTON_TAG).ToString();
                m_currentListView = GetTemplateForm().FindAdvancedTemplateListViewByGUID(guid);
				if (m_currentListView != null)
				{
					bool addButton = false;
					bool editButton = false;
					bool deleteButton = false;
					bool swapButton = false;

					if (m_currentListView.LVButtons.Contains(ELVButton.Add))
					{
						addButton = true;
					}
					if (m_currentListView.LVButtons.Contains(ELVButton.Delete))
					{
						deleteButton = true;
					}
					if (m_currentListView.LVButtons.Contains(ELVButton.Edit))
					{
						editButton = true;
					}
					if (m_currentListView.LVButtons.Contains(ELVButton.Swap))
					{
						swapButton = true;
					}

					Intent nextListViewIntent = new Intent();

					nextListViewIntent.SetClass(this, typeof (Aldator.ConnectMobile4.Templates.ListViews.ConnectAdvancedListView));

					Bundle b = new Bundle();
					b.PutInt("jobid", m_jobId);
					b.PutString("parenttemplate", m_templateName);
					b.PutString("listViewName", m_currentListView.Name);
					b.PutString("listViewTitle", m_currentListView.LabelText);
					b.PutString("enablecontrols", ControlsEnabled.ToString());
					b.PutBoolean("addbutton", addButton);
					b.PutBoolean("deletebutton", deleteButton);
					b.PutBoolean("editbutton", editButton);
					b.PutBoolean("swapbutton", swapButton);

					nextListViewIntent.PutExtras(b);
					StartActivity(nextListViewIntent);
				}
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6342,
				                       "A problem occurred opening an advanced list view", ex);
				Toast.MakeText(this, "A problem occurred opening a list view. Please contact support", ToastLength.Long).Show();
			}
		}

		/// <summary>
		/// One-item list views are handled by ProcessClickLVOnlyOneItem, and only while controls
		/// are enabled. Others open as a grid or a plain list with their button flags.
		/// </summary>
		private void listViewButton_Click(object sender, EventArgs e)
		{
			try
			{
				if (sender == null)
				{
					Log.WriteLog("A problem occurred responding to a list view click. The sender object was null.", ELogType.Test);
					Toast.MakeText(this, "A problem occurred opening a list view. Please contact support", ToastLength.Short).Show();
					return;
				}


				string guid = ((Button)sender).GetTag(TemplateListView.LIST_VIEW_BUTTON_TAG).ToString();

				m_currentListView = GetTemplateForm().FindTemplateListViewByGUID(guid);

				if (m_currentListView != null)
				{
					if (m_currentListView.OnlyAllowOneItem)
					{
						if (ControlsEnabled)
						{
							ProcessClickLVOnlyOneItem(m_currentListView);
						}
						else
						{
							Toast.MakeText(this, "You must arrive at the job first", ToastLength.Short).Show();
						}
					}
					else
					{
						bool addButton = false;
						bool editButton = false;
						bool deleteButton = false;
						bool swapButton = false;

						if (m_currentListView.LVButtons.Contains(ELVButton.Add))
						{
							addButton = true;
						}
						if (m_currentListView.LVButtons.Contains(ELVButton.Delete))
						{
							deleteButton = true;
						}
						if (m_currentListView.LVButtons.Contains(ELVButton.Edit))
						{
							editButton = true;
						}
						if (m_currentListView.LVButtons.Contains(ELVButton.Swap))
						{
							swapButton = true;
						}

						if (m_currentListView.IsGrid)
						{
							OpenGridLVControl(addButton, deleteButton, editButton, swapButton);
						}
						else
						{
							OpenLVControl(addButton, deleteButton, editButton, swapButton);
						}
					}
				}

			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6085, "A problem occurred opening a list view", ex);
				Toast.MakeText(this, "A problem occurred opening a list view. Please contact support", ToastLength.Long).Show();
			}
		}

		/// <summary>
		/// Reads m_currentListView, so it must follow the click handler that set it.
		/// </summary>
		private void OpenLVControl(bool addButton, bool deleteButton, bool editButton, bool swapButton)
		{
			Intent nextListViewIntent = new Intent();

			nextListViewIntent.SetClass(this, typeof (ConnectListView));

			Bundle b = new Bundle();
			b.PutInt("jobid", m_jobId);
			b.PutString("parenttemplate", m_templateName);
			b.PutString("listViewName", m_currentListView.Name);
			b.PutString("listViewTitle", m_currentListView.LabelText);
			b.PutString("enablecontrols", ControlsEnabled.ToString());
			b.PutBoolean("addbutton", addButton);
			b.PutBoolean("deletebutton", deleteButton);
			b.PutBoolean("editbutton", editButton);
			b.PutBoolean("swapbutton", swapButton);

			nextListViewIntent.PutExtras(b);
			StartActivity(nextListViewIntent);
		}

		/// <summary>
		/// "enableattachments" is true when the list view has a display field named "attachments"
		/// in any case. SingleOrDefault throws if more than one such field exists; the caller's
		/// catch reports it.
		/// </summary>
		private void OpenGridLVControl(bool addButton, bool deleteButton, bool editButton, bool swapButton)
		{
			Intent nextListViewIntent = new Intent();

			nextListViewIntent.SetClass(this, typeof (ConnectGridListView));

			Bundle b = new Bundle();
			b.PutInt("jobid", m_jobId);

            // Need to be able to take photos
			bool enableAttachments = ((TemplateListView)GetTemplateForm().FindTemplateControlOfGivenName(m_currentListView.Name)).DisplayFields.SingleOrDefault(d => d.CName.ToLower() == "attachments") != null;
			
			b.PutString("parenttemplate", m_templateName);
			b.PutString("listViewName", m_currentListView.Name);
			b.PutString("listViewTitle", m_currentListView.LabelText);
			b.PutString("enablecontrols", ControlsEnabled.ToString());
			b.PutBoolean("enableattachments", enableAttachments);
			b.PutBoolean("addbutton", addButton);
			b.PutBoolean("deletebutton", deleteButton);
			b.PutBoolean("editbutton", editButton);
			b.PutBoolean("swapbutton", swapButton);

			nextListViewIntent.PutExtras(b);
			StartActivity(nextListViewIntent);
		}

		/// <summary>
		/// Empty hook; derived classes supply the one-item behaviour.
		/// </summary>
		protected virtual void ProcessClickLVOnlyOneItem(TemplateListView listView)
		{
		}

		/// <summary>
		/// The timestamp moves only when true is returned, so during a burst of keystrokes closer
		/// together than IntConstants.MIN_TIME_BETWEEN_EDIT_TEXT_TOASTS_MS only the first toast
		/// appears. The next one needs a full interval after it.
		/// </summary>
		protected bool HasEnoughTimeElapsedSinceLastToast()
		{
            //To stop the constant tonsing of the phone, a toast message statin an error has occurred will only be shown
            // every x seconds. Other wise, when the user types something quickly it will toast saying an error has occurred.
			DateTime dtNow = TConverting.GetCurrentDT();
			if ((int) (dtNow - m_dtLastEditTextToast).TotalMilliseconds > IntConstants.MIN_TIME_BETWEEN_EDIT_TEXT_TOASTS_MS)
			{
				m_dtLastEditTextToast = dtNow;
				return true;
			}
            return false;
		}

		/// <summary>
		/// Calls validate on the control, and decides whether the submitting a data save should be sent to theserver
		/// </summary>
		/// <param name="showMessage">If true, will toast a message with the default system message. This should not be used if 
		/// someone is typing in a text box, could get overwhelming.</param>
		public virtual bool Validate(bool showMessage)
		{
			// Returns false for a disposed activity, missing form or job data, any exception, or a
			// failed form validation. Views are coloured from the result each time. showMessage
			// controls the message box, scrolling to the first error, and the outcome prompt. List
			// view labels are refreshed after every successful run.
			bool valid = false;

            try
            {
                if (AndroidSystemFuncs.IsActivityDisposed(this))
                {
                    return false;
                }

                TemplateForm form;
                Job loadedJob;
                if (!GetValidationData(showMessage, out form, out loadedJob))
                {
                    return false;
                }

                ValidationResult valResult = form.ValidateForm(loadedJob);
                
                SetViewsAfterValidationResult(valResult, showMessage);

                // The single & evaluates both sides but gives the same result as &&; the prompt
                // appears only when it is required and messages are allowed.
                if (valResult.OutcomePromptRequired & showMessage)
                {
                    ShowOutcomePrompt(valResult);
                }

                valid = valResult.Validated;

                SetListViewButtons();
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6138, "A problem occurred validating the template form", ex);
                valid = false;
            }

            return valid;
		}

		/// <summary>
		/// For non-job forms job stays null and only the form is needed. For job forms a missing
		/// data container makes this return false, with a toast only when showMessage is true.
		/// </summary>
		private bool GetValidationData(bool showMessage, out TemplateForm tForm, out Job job)
		{
			bool retVal = true;
			job = null;
			tForm = GetTemplateForm();
			if (tForm == null)
			{
				if(showMessage)
				{
					MessageBox.Show("There was a problem validating the data. Please reload the job.", "Please resolve the following problems:");
				}
				Log.WriteLog("There was a problem validating the data. Please reload the job.", ELogType.Warning);
				retVal = false;
			}
			else
			{
				if (m_templateFormType == TemplateFormType.Job)
				{
					JobTemplateFormDataContainer data = JobTemplateForm.DataList.GetDataForGivenJob(m_jobId);
					if (data == null)
					{
						if(showMessage)
						{
							Toast.MakeText(this, "A problem occurred validating the data. Please reload the job.", ToastLength.Long).Show();
						}

						retVal = false;
					}
					else
					{
						job = data.LoadedJob;
					}
				}
			}

			return retVal;
		}

		/// <summary>
		/// The outcome value is the dialog title and the outcome's Prompt its message. The value is
		/// kept so OutcomePromptOK can record it.
		/// </summary>
		private void ShowOutcomePrompt(ValidationResult valResult)
		{
			m_outcomePrompt = valResult.OutCome.Value;
			AndroidDialogBox.ShowDialogBox(this, valResult.OutCome.Value, valResult.OutCome.Prompt, "Yes", "No",
				OutcomePromptOK);
		}

		/// <summary>
		/// Records the confirmed outcome on the loaded job, clears the pending value, and reruns
		/// validation with messages so the form is checked with the confirmation in place.
		/// </summary>
		private void OutcomePromptOK(object sender, DialogClickEventArgs e)
		{
			if (m_outcomePrompt == null)
			{
				return;
			}

			JobTemplateFormDataContainer data = JobTemplateForm.DataList.GetDataForGivenJob(m_jobId);
			if (data != null)
			{
				data.LoadedJob.OutcomePromptConfirmed = m_outcomePrompt;
				m_outcomePrompt = null;

				Validate(true);
			}

			return;
		}

		/// <summary>
		/// In Android a CheckBox is itself a Button, so it is excluded to get a border rather than
		/// a gray background. The tasks button also turns gray once the form validates.
		/// </summary>
		private void SetViewsAfterValidationResult(ValidationResult valResult, bool showMessage)
		{
			if (!valResult.Validated)
			{
				DisplayInvalidControlFeedback(valResult, showMessage);
			}
			else
			{
				SetTasksToAppearValid();

				foreach (View ve in valResult.ValidViews)
				{
					if (ve != null)
					{
						if ((ve is Button) && (!(ve is CheckBox)))
						{
							((Button) ve).SetBackgroundColor(Color.Gray);
						}
						else
						{
							ve.AddBorderToView(this);
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds "Cannot finish &lt;job&gt;:" or "Cannot save:" followed by one reason per line,
		/// with no trailing newline. The message box appears only with showMessage. Highlighting
		/// runs even when there are no reasons.
		/// </summary>
		private void DisplayInvalidControlFeedback(ValidationResult result, bool showMessage)
		{
			if (result.Reasons.Count > 0)
			{
				string returnString;
				if (m_templateFormType == TemplateFormType.Job)
				{
					returnString = "Cannot finish " + JobNameManager.SingularName.ToLower() + ":" + System.Environment.NewLine;	
				}
				else
				{
					returnString = "Cannot save:" + System.Environment.NewLine;
				}

				for (int i = 0; i < result.Reasons.Count; i++)
				{
					returnString += result.Reasons[i];
					if (i != result.Reasons.Count - 1)
					{
						returnString += System.Environment.NewLine;
					}
				}

				if (showMessage)
				{
					MessageBox.Show(returnString, "Please resolve the following problems:");
				}
			}

			HighlightInvalidControls(result, showMessage);
		}

		/// <summary>
		/// Scrolls to the first invalid view within its enclosing scroll view. The top of the
		/// parent layout is added to the view's top. For a spinner reporting top 0, the top of its
		/// grandparent layout is added as well. It then switches to tab x + 1, or x + 2 when job
		/// history was added; for example, the second scroll view (x = 1) with history goes to tab
		/// 3.
		/// </summary>
		protected void ScrollToFirstInvalidControl(ValidationResult valResult)
		{
			if ((m_scrollViews != null) && (m_scrollViews.Count > 0))
			{
				if (valResult.InvalidViews.Count > 0)
				{
					View invalidView = valResult.InvalidViews[0];
					ScrollView scrollView = GetScrollView(invalidView);

					if (scrollView != null)
					{
						for (int x = 0; x < m_scrollViews.Count; x++)
						{
							if (m_scrollViews[x] == scrollView)
							{
								if (invalidView.Parent is LinearLayout)
								{
									int top = invalidView.Top;
									int spinnerAdjust = 0;
									if (invalidView is Spinner && (top == 0 && invalidView.Parent != null && invalidView.Parent.Parent != null
										 && invalidView.Parent.Parent is LinearLayout))
									{
										spinnerAdjust = ((LinearLayout)invalidView.Parent.Parent).Top;
									}
									int layoutTop = ((LinearLayout)invalidView.Parent).Top;
									scrollView.ScrollTo(0, top + layoutTop + spinnerAdjust);
								}

								// Non-job forms have no data container here, so they stop after
								// scrolling and never change tab.
								var data = JobTemplateForm.DataList.GetDataForGivenJob(m_jobId, false);
								if (data == null)
								{
									break;
								}
								int offset = 1;
								if (data.JobTemplateFormInstance.WebViewerObj.WasJobHistoryAdded)
								{
									offset++;
								}
								data.JobTemplateFormInstance.GoToTab(x + offset);
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Walks up the view parents and returns the first ScrollView; it returns null when a
		/// parent is missing or isn't a View.
		/// </summary>
		private ScrollView GetScrollView(View view)
		{
			if (view.Parent == null)
			{
				return null;
			}

			if (view.Parent is ScrollView)
			{
				return ((ScrollView) view.Parent);
			}

			if (view.Parent is View)
			{
				return GetScrollView(((View) view.Parent));
			}

			return null;
		}

		/// <summary>
		/// Invalid buttons get a red background and other invalid views a red border. Valid ones
		/// are reset, except the clear-alerts button, whose colour
		/// SetInitialClearAlertsButtonColour owns.
		/// </summary>
		private void HighlightInvalidControls(ValidationResult valResult, bool scrollToInvalidControl)
		{
			foreach (View ve in valResult.InvalidViews)
			{
				if (ve != null)
				{
					if ((ve is Button) && (!(ve is CheckBox)))
					{
						ve.SetBackgroundColor(Color.Red);
					}
					else
					{
						ve.AddBorderToView(Color.Red, this);
					}
				}
			}

			foreach (View ve in valResult.ValidViews)
			{
				if (ve != null)
				{
					if ((ve is Button) && (!(ve is CheckBox)))
					{
						if ((m_clearAlertsButton == null) || (ve != m_clearAlertsButton))
						{
							ve.SetBackgroundColor(Color.Gray);
						}
					}
					else
					{
						ve.AddBorderToView(this);
					}
				}
			}

			if (scrollToInvalidControl)
			{
				ScrollToFirstInvalidControl(valResult);
			}
		}


		/// <summary>
		/// The form must not be null here; a form without a tasks button is left alone.
		/// </summary>
		private void SetTasksToAppearValid()
		{
			Button tButton = GetTemplateForm().GetTasksButton();
			if (tButton != null)
			{
				tButton.SetBackgroundColor(Color.Gray);
			}
		}

		/// <summary>
		/// Non-one-item list view buttons show "Label (count)" or, with a minimum, "Label (count of
		/// min)"; for example 2 rows with minimum 3 gives "Label (2 of 3)". Grids in Swap or
		/// Iterative mode count only rows whose data changed. Every TemplateListView found must
		/// have a TextView button.
		/// </summary>
		protected void SetListViewButtons()
		{
			TemplateForm ttForm = GetTemplateForm();

			if (ttForm != null)
			{
				List<TemplateControl> controls = ttForm.FindTemplateControls(typeof (TemplateListView));

				foreach (TemplateListView lView in controls)
				{
					if (!lView.OnlyAllowOneItem)
					{
						int quantity;
						if (lView.IsGrid)
						{
							if ((lView.GridMode == GridMode.Swap) || (lView.GridMode == GridMode.Iterative))
							{
								quantity = lView.DataListCollection.Count(w => w.DataChanged);
							}
							else
							{
                                quantity = lView.DataListCollection.Count;
							}
						}
						else
						{
							quantity = lView.DataListCollection.Count;
						}

						int minItems = lView.MinNoItems;

						string buttonText = lView.LabelText;

						buttonText = buttonText + " (" + quantity;
						if (minItems > 0)
						{
							buttonText = buttonText + " of " + minItems + ")";
						}
						else
						{
							buttonText += ")";
						}

                        ((TextView)lView.ButtonInstance).Text = buttonText;
					}
				}

				SetOneItemListViewButtons(ttForm);
			}
		}

		protected void SetOneItemListViewButton(string ctrlName, string suffix)
		{
			// The suffix is appended to LabelTextOriginal, not the current label, so repeated
			// calls replace the suffix instead of stacking it.
			TemplateListView tcOneItem = GetTemplateForm().GetOneItemListViews().SingleOrDefault(s => s.Name == ctrlName);

            if (tcOneItem != null)
            {
                tcOneItem.LabelText = tcOneItem.LabelTextOriginal + " (" + suffix + ")";
            }
		}

		protected void SetOneItemListViewButtons(TemplateForm tForm)
		{
			// A null or empty data list shows "(Not Done)" and anything else "(Done)", again built
			// from the original label.
			foreach (TemplateListView lView in tForm.GetOneItemListViews())
			{
				TemplateControlDataList lDataList = lView.DataListCollection;
				if((lDataList == null) || (lDataList.Count() == 0))
				{
					lView.LabelText = lView.LabelTextOriginal + " (Not Done)";
				}
				else
				{
					lView.LabelText = lView.LabelTextOriginal + " (Done)";
				}
			}
		}


		/// <summary>
		/// Clears all red backgrounds and sets them to white
		/// </summary>
		public void ClearAllRedBackgrounds()
		{
			// Controls in Inactive mode are skipped. Plain buttons go gray except the clear-alerts
			// button, and every other view gets the normal border.
			TemplateForm tForm = GetTemplateForm();
			if (tForm == null)
			{
				Log.WriteLog("Could not clear all red backgrounds as template form was null", ELogType.Test);
				return;
			}

			foreach (TemplateControl control in tForm.GetAllTemplateControls())
			{
				View ve = control.GetInputView();
				if ((ve != null) && (control.HandHeldEditMode != EHandHeldEditMode.Inactive))
				{
					if ((ve is Button) && (!(ve is CheckBox)))
					{
						if ((m_clearAlertsButton == null) || (ve != m_clearAlertsButton))
						{
							ve.SetBackgroundColor(Color.Gray);
						}
					}
					else
					{
						ve.AddBorderToView(this);
					}
				}
			}
		}

		protected void PlaceBorderAroundActiveInputs(TemplateForm tForm)
		{
			// Only active inputs of the listed control types get a normal border; buttons and
			// other controls are left as they are. The pages are copied with ToList before
			// iterating.
			foreach (TemplatePage page in Enumerable.ToList(tForm.TemplatePages))
			{
				foreach (TemplateControl tControl in page.ControlList)
				{
					if (tControl.HandHeldEditMode != EHandHeldEditMode.Inactive)
					{
						if (
							(tControl is TemplateEditText) ||
							(tControl is TemplateCheckBox) ||
							(tControl is TemplateComboBox) ||
							(tControl is TemplateDatePicker) ||
							(tControl is TemplateTimePicker) ||
							(tControl is TemplateOutcomeComboBox))
						{
							View ve = tControl.GetInputView();
							if (ve != null)
							{
								ve.AddBorderToView(this);
							}
						}
					}
				}
			}
		}

		protected override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);

			// If there is an activity that is shown and we outState it, and it has a barcode edit text id, it means that 
			// a barcode scan was initiated but no value was returned at the calling activity, so the camera needs to know
			// which edit text area it was called from.
			ISharedPreferencesEditor editor = PreferenceManager.GetDefaultSharedPreferences(this).Edit();
			editor.PutString("BarcodeEditTextGUID",
				m_barcodeReturnEditTextGUID == null ? "" : m_barcodeReturnEditTextGUID);

			editor.Commit();
		}

		protected override void OnRestoreInstanceState(Bundle savedInstanceState)
		{
			// The restore is logged at Error level, and the last GUI activity time is updated
			// before the pending barcode GUID is read back. A missing key gives null.
			Log.WriteLog("Activity [" + Title + "] OnRestoreInstanceState", ELogType.Error);

			AppStorage.GetAppStorageInstance().LastGUIActivityDT = TConverting.GetCurrentDT();

			ISharedPreferences prefsPrivate = PreferenceManager.GetDefaultSharedPreferences(this);
			m_barcodeReturnEditTextGUID = prefsPrivate.GetString("BarcodeEditTextGUID", null);
		}

		public bool IsActivityPaused()
		{
			return IsPaused;
		}

		/// <summary>
		/// Sleeps between steps, so it blocks the calling thread; its helpers post view changes to
		/// the activity thread. Headers are drawn black while being sized and white afterwards. A
		/// cached size for this template and orientation is applied directly; otherwise a size is
		/// measured and saved, adding at least half a second of waiting.
		/// </summary>
		protected void AdjustTextViewHeaders(TabWidget widget)
		{
			try
			{
				if (AndroidSystemFuncs.IsActivityDisposed(this))
				{
					return;
				}

				if (IsPaused)
				{
					return;
				}

				Thread.Sleep(50);
				ScreenOrientation orientation = ViewSupport.GetOrientation(this);

				ViewSupport.ConfigureTabHeaders(this, widget);
				Thread.Sleep(50);
				ViewSupport.SetTabHeadersColour(this, widget, Color.Black);
				float existingSize = GetSavedHeaderSize(m_templateName, orientation);

				Thread.Sleep(50);
				if (existingSize != -1)
				{
					SetTabHeaderSize(existingSize, widget);
					Thread.Sleep(50);
					ViewSupport.SetTabHeadersColour(this, widget, Color.White);
				}
				else
				{
					Thread.Sleep(500);
					// Set the new header size, if it's the smallest the app has returned
					int maxNoLetters = GetMaxNoLetters(widget);

					float newSize = SetHeaderSizes(widget, maxNoLetters);


					// -1 means no size could be measured, for example with no tabs, so nothing is
					// applied or cached.
					if (newSize != -1)
					{
						SetTabHeaderSize(newSize, widget);
						// Add the size of the tab header to shared prefs, so they can be retrieved on the login screen next time
						SaveHeaderSize(newSize, m_templateName, orientation);
					}

					Thread.Sleep(50);
					ViewSupport.SetTabHeadersColour(this, widget, Color.White);
				}
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6554, "A problem occurred in BaseTemplateForm.AdjustTextViewHeaders", ex);
			}
		}

		/// <summary>
		/// Each tab title starts at its width divided by maxNoLetters pixels; for example 200 px
		/// and 5 letters gives 40 px. The size then drops by 1 while the title wraps to more lines
		/// than it has words, stopping once it would reach 5 or less. The smallest size reached is
		/// returned, or else the last size read, or -1 when there are no tabs.
		/// </summary>
		private float SetHeaderSizes(TabWidget widget, int maxNoLetters)
		{
			float minSize = float.MaxValue;
			float lastModifiedSize = -1;

			for (int x = 0; x < widget.ChildCount; x++)
			{
				TextView tView = (TextView) widget.GetChildAt(x).FindViewById(Android.Resource.Id.Title);

				ActivitySupport.RunOnActivityThread(this, () =>
				{
					int newSize = (int) ((float) tView.Width/maxNoLetters);

					tView.SetTextSize(ComplexUnitType.Px, newSize);
				});

				Thread.Sleep(50);

				// Get the number of words in the title (split by any space)
				int titleWords = tView.Text.Split(' ').GetUpperBound(0) + 1;

				float textSize = tView.TextSize;
				lastModifiedSize = textSize;

				while (tView.LineCount > titleWords)
				{
					textSize -= 1;

					if (textSize <= 5)
					{
						break;
					}

					if (textSize < minSize)
					{
						minSize = textSize;
					}

					ActivitySupport.RunOnActivityThread(this, () =>
					{
						tView.SetTextSize(ComplexUnitType.Px, textSize);
					});

					Thread.Sleep(100);
				}
			}

			float returnSize = -1;

			if (minSize != float.MaxValue)
			{
				returnSize = minSize;
			}
			else if (lastModifiedSize != -1)
			{
				returnSize = lastModifiedSize;
			}

			return returnSize;
		}

		/// <summary>
		/// Finds the longest word across all tab titles and halves it with integer division; for
		/// example 11 letters gives 5, which SetHeaderSizes divides the tab width by.
		/// </summary>
		private int GetMaxNoLetters(TabWidget widget)
		{
			int maxNoLetters = 0;

			for (int x = 0; x < widget.ChildCount; x++)
			{
				TextView tView = (TextView) widget.GetChildAt(x).FindViewById(Android.Resource.Id.Title);

				List<string> titleWords = tView.Text.Split(' ').ToList();
				for (int w = 0; w < titleWords.Count; w++)
				{
					if (titleWords[w].Length > maxNoLetters)
					{
						maxNoLetters = titleWords[w].Length;
					}
				}
			}

			//The max number of letters is from the longest word. It is halved, as the space below the text should also be considered
			maxNoLetters = maxNoLetters/2;

			return maxNoLetters;
		}

		/// <summary>
		/// Applies one pixel size to every tab title on the activity thread; errors are alerted
		/// there, not thrown to the caller.
		/// </summary>
		private void SetTabHeaderSize(float desiredSize, TabWidget widget)
		{
			ActivitySupport.RunOnActivityThread(this, () =>
			{
				try
				{
					for (int x = 0; x < widget.ChildCount; x++)
					{
						TextView tView = (TextView) widget.GetChildAt(x).FindViewById(Android.Resource.Id.Title);
						tView.SetTextSize(ComplexUnitType.Px, desiredSize);
					}
				}
				catch (Exception ex)
				{
					AlertHandler.SendAlert(6566, "A problem occurred in SetTabHeaderSize", ex);
				}
				
			});
		}

		private void SaveHeaderSize(float size, string templateName, ScreenOrientation orientation)
		{
			// The size is stored as text in the sysdir store under the template-and-orientation
			// key and read back by GetSavedHeaderSize.
			SysDirManager.SaveSysdirValue(GetSysDirTabHeaderSizeKey(templateName, orientation), size.ToString());
		}

		private float GetSavedHeaderSize(string templateName, ScreenOrientation orientation)
		{
			// Returns -1 when the sysdir table doesn't exist yet, the key is missing, or the
			// stored text doesn't parse as a float. Parse failures are logged with the template
			// and orientation.
			float retVal = -1;

			string key = GetSysDirTabHeaderSizeKey(templateName, orientation);
			// Need to check if the table exists, as it might fail (being called from OnCreate)
			if (DatabaseSQLite.CheckTableExists(Aldator.Connect.Common.TSetupBase.Database.SystemDatabase.ConnectionString, "sysdir"))
			{
				if (SysDirManager.DoesNameExist(key))
				{
					string value = SysDirManager.GetSysDirValue(key, "-1");
					float convValue;
					if (float.TryParse(value, out convValue))
					{
						retVal = convValue;
					}
					else
					{
						Log.WriteLog("Could not convert cached header size of [" + value + "] to a float. Template: [" + templateName + "], orientation: [" + orientation.ToString() + "]", ELogType.Warning);
					}
				}
			}
			return retVal;
		}

		private string GetSysDirTabHeaderSizeKey(string templateName, ScreenOrientation orientation)
		{
			// The key is the template name, an underscore and the orientation's enum name, so each
			// template keeps separate sizes for each orientation.
			return templateName + "_" + orientation.ToString();
		}
	}
}
