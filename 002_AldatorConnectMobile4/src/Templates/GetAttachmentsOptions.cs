/*
 * Shows a screen where the user picks which attachment file types to fetch and how many jobs back
 * to look, then hands that choice back to the calling activity. OnCreate reads the template name
 * from the intent, builds the controls and the job count list, and schedules a delayed resize of
 * the spinner for when widths are known. The radio buttons work as independent on/off toggles:
 * each click handler flips a tracked flag through ProcessRadioButtonClick, because tapping a plain
 * RadioButton cannot uncheck it. Pressing OK stores an AdvancedAttachmentOptions object in
 * ObjectStorer and returns only its guid as the activity result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.ConnectMobile4;
using Android.Views;
using Android.Graphics;
using Android.Graphics.Drawables;
using Aldator.ConnectMobile4.Support;
using Aldator.Connect.JobLibrary.JobData;
using Java.Lang;
using Aldator.Connect.JobLibrary;

namespace Aldator.ConnectMobile4.Templates
{
	[Activity(Label = "Attachment Options")]
	public class GetAttachmentsOptions : BaseActivity 
	{
        private LinearLayout m_lLayout;
        private Spinner m_noJobsSpinner;
        private RadioButton m_photoRadioButton;
        private RadioButton m_sketchRadioButton;
        private RadioButton m_pdfRadioButton;
        private RadioButton m_globalRadioButton;
        private Button m_okButton;

        private string m_templateName;
        /// <summary>
        /// Each flag mirrors whether its button is currently checked. They start true to match the
        /// Checked = true assignments at the end of GetControls, and ProcessRadioButtonClick reads
        /// and flips one of them on every click.
        /// </summary>
        private bool m_hasGlobalRadioButtonBeenChecked = true;
        private bool m_hasPhotoRadioButtonBeenChecked = true;
        private bool m_hasSketchRadioButtonBeenChecked = true;
        private bool m_hasPDFRadioButtonBeenChecked = true;

        /// <summary>
        /// Holds the names of the template's extra attachment types that are currently checked. It
        /// starts with every extra type and also serves as the checked state for
        /// m_genericRadioButton_Click.
        /// </summary>
        private List<string> m_addedExtraFormats = new List<string>();

        public GetAttachmentsOptions()
        {
			// With this set, OnCreate finishes the activity at once when app storage reports that
			// the job data cache has been reset.
			IsJobDataLoaded = true;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.getattachmentsoptions);

			if (IsJobDataLoaded && AppStorage.GetAppStorageInstance().JobDataReset)
            {
                Log.WriteLog("Exiting activity [" + ComponentName.ClassName + "] as cache has been reset and job data is not present", ELogType.INFO);
                Finish();
                return;
            }

            m_templateName = Intent.GetStringExtra("template");

            GetControls();
            PopulateSpinner();

            // Views have zero width until Android has laid them out, so LayoutDateViews runs after
            // a 250 ms pause rather than here.
            Pause pause = new Pause(250, new Pause.CallBack(LayoutDateViews), this);
            pause.PauseOnAnotherThread();
        }

        private void PopulateSpinner()
        {
            // These are the job count choices. They are kept as text and parsed back to an int
            // when OK is pressed.
            List<string> list = new List<string>();
            list.Add("1");
            list.Add("3");
            list.Add("6");
            list.Add("9");
            list.Add("12");
            list.Add("18");

            Aldator.Connect.JobLibrary.TemplateProcessing.ConnectArrayAdapter adapter = new Aldator.Connect.JobLibrary.TemplateProcessing.ConnectArrayAdapter(this, m_noJobsSpinner, list);
            adapter.TextGravity = GravityFlags.CenterHorizontal;

            m_noJobsSpinner.Adapter = adapter;
        }

        private void LayoutDateViews()
        {
            LinearLayout linearLayoutDate = FindViewById<LinearLayout>(Resource.Id.getattachmentsoptions_photoLayout);
            TextView textViewNoReal = FindViewById<TextView>(Resource.Id.getattachmentsoptions_noText);
            TextView textViewMonthsText = FindViewById<TextView>(Resource.Id.getattachmentsoptions_monthsText);

            // Gives the spinner whatever width the row has left after the two labels. For example,
            // a 600 px row with 80 px and 120 px labels leaves 400 px.
            int w = linearLayoutDate.Width - textViewNoReal.Width - textViewMonthsText.Width;
            LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(w, LinearLayout.LayoutParams.WrapContent);
            m_noJobsSpinner.LayoutParameters = layoutParams;
        }

        private void GetControls()
        {
            m_lLayout = FindViewById<LinearLayout>(Resource.Id.getattachmentsoptions_linearLayout);
            m_photoRadioButton = FindViewById<RadioButton>(Resource.Id.getattachmentsoptions_photos);
            m_sketchRadioButton = FindViewById<RadioButton>(Resource.Id.getattachmentsoptions_sketch);
            m_pdfRadioButton = FindViewById<RadioButton>(Resource.Id.getattachmentsoptions_pdf);
            m_globalRadioButton = FindViewById<RadioButton>(Resource.Id.getattachmentsoptions_global);
            m_noJobsSpinner =  FindViewById<Spinner>(Resource.Id.getattachmentsoptions_no);
            m_okButton = FindViewById<Button>(Resource.Id.getattachmentsoptions_ok);
            // The separator is inserted at child index 2 of the main layout, so it depends on the
            // order of views in the layout resource.
            View seperator = VIEWFuncs.GetSeperator(this, Color.Black);
            m_lLayout.AddView(seperator, 2);

            m_okButton.Click += new EventHandler(m_okButton_Click);
            m_globalRadioButton.Click += new EventHandler(m_globalRadioButton_Click);
            m_photoRadioButton.Click += new EventHandler(m_photoRadioButton_Click);
            m_sketchRadioButton.Click += new EventHandler(m_sketchRadioButton_Click);
            m_pdfRadioButton.Click += new EventHandler(m_pdfRadioButton_Click);

            ViewSupport.AddBorderToView(m_noJobsSpinner, this);

            GetExtraFileTypes();

            // These states must agree with the m_has...BeenChecked flags, which all start true.
            // The spinner starts enabled because Global starts checked.
            m_globalRadioButton.Checked = true;
            m_sketchRadioButton.Checked = true;
            m_pdfRadioButton.Checked = true;
            m_photoRadioButton.Checked = true;
            m_noJobsSpinner.Enabled = true;
        }

        private void GetExtraFileTypes()
        {
			// Only attachments beyond skt, jpg, jpgx and pdf get their own button, and the names
			// are compared case-insensitively. If no template is found, no extra buttons are
			// added.
			Aldator.Connect.JobLibrary.Template template = TemplateList.GetTemplate(m_templateName);
            if (template != null)
            {
                foreach (TemplateAttachment attachment in template.Attachments.Where(a => a.Name.ToLower() != "skt" && a.Name.ToLower() != "jpg" && a.Name.ToLower() != "pdf" && a.Name.ToLower() != "jpgx").ToList())
                {
                    RadioButton radioButton = new RadioButton(this);
                    LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                    radioButton.LayoutParameters = layoutParams;
                    radioButton.SetTextColor(Color.Black);
                    radioButton.SetTextSize(Android.Util.ComplexUnitType.Sp, 15);
					radioButton.Text = attachment.Name;
                    layoutParams.BottomMargin = (int)VIEWFuncs.ConvertSPToPixels(this, 10);
                    radioButton.SetButtonDrawable(Resource.Drawable.radiobuttonbackground);
                    // New buttons start checked, which matches the name being added to
                    // m_addedExtraFormats just below.
                    radioButton.Checked = true;
                    m_lLayout.AddView(radioButton);

                    radioButton.Click += new EventHandler(m_genericRadioButton_Click);
                    m_addedExtraFormats.Add(attachment.Name);
                }
            }

        }

        /// <summary>
        /// Each fixed button passes its own flag by reference so the shared handler can flip it.
        /// Only Global also switches the job count spinner on and off.
        /// </summary>
        private void m_pdfRadioButton_Click(object sender, EventArgs e)
        {
			if (sender is RadioButton)
				ProcessRadioButtonClick((RadioButton)sender, ref m_hasPDFRadioButtonBeenChecked, false);
        }

        private void m_sketchRadioButton_Click(object sender, EventArgs e)
        {
            if (sender is RadioButton)
                ProcessRadioButtonClick((RadioButton)sender, ref m_hasSketchRadioButtonBeenChecked, false);       
        }

        private void m_photoRadioButton_Click(object sender, EventArgs e)
        {
			if (sender is RadioButton)
				ProcessRadioButtonClick((RadioButton)sender, ref m_hasPhotoRadioButtonBeenChecked, false);
		}

        private void m_globalRadioButton_Click(object sender, EventArgs e)
        {
            if (sender is RadioButton)
				ProcessRadioButtonClick((RadioButton)sender, ref m_hasGlobalRadioButtonBeenChecked, true);       
        }

        private void m_genericRadioButton_Click(object sender, EventArgs e)
        {
			if (sender is RadioButton)
			{
				RadioButton radioButton = (RadioButton)sender;
				string text = radioButton.Text;

				// List membership stands in for a flag: if the name is in the list, the button was
				// checked before this click. After ProcessRadioButtonClick the list is brought
				// into line with the button's new Checked state.
				bool hasOptionBeenChecked = m_addedExtraFormats.Contains(text);
				ProcessRadioButtonClick((RadioButton)sender, ref hasOptionBeenChecked, false);

                if (radioButton.Checked && !m_addedExtraFormats.Contains(text))
                    m_addedExtraFormats.Add(text);
                else if (!radioButton.Checked && m_addedExtraFormats.Contains(text))
                    m_addedExtraFormats.Remove(text);
			}
        }

        /// <summary>
        /// Makes a radio button act as a toggle. A tap always leaves the button checked, so if the
        /// flag says it was already checked, the tap is read as a request to clear it: the button
        /// is unchecked and the flag cleared. Otherwise the tap has just checked it, so only the
        /// flag is set. With alterNoJobsSpinner set, the spinner's Enabled state follows the same
        /// on/off value.
        /// </summary>
        private void ProcessRadioButtonClick(RadioButton radioButton, ref bool checkedFlag, bool alterNoJobsSpinner)
        {
            if (!checkedFlag)
            {
                checkedFlag = true;
                if (alterNoJobsSpinner)
                    m_noJobsSpinner.Enabled = true;
            }
            else
            {
                radioButton.Checked = false;
                checkedFlag = false;
                if (alterNoJobsSpinner)
                    m_noJobsSpinner.Enabled = false;
            }
        }

        private void m_okButton_Click(object sender, EventArgs e)
        {
            // Global alone does not count as a file type. At least one of PDF, photos, sketches or
            // an extra type must be checked.
            if (!IsAFileOptionSelected())
            {
                Toast.MakeText(this, "You must select at least one file type", ToastLength.Long).Show();
                return;
            }

            AdvancedAttachmentOptions options = new AdvancedAttachmentOptions();
            // The selected item is one of the strings from PopulateSpinner, so for example "12"
            // becomes 12.
            options.NoJobs = TConverting.ToInt(m_noJobsSpinner.SelectedItem.ToString());
            options.Global = m_globalRadioButton.Checked;
            options.PDF = m_pdfRadioButton.Checked;
            options.Photos = m_photoRadioButton.Checked;
            options.Sketches = m_sketchRadioButton.Checked;
            options.ExtraFileTypes = m_addedExtraFormats;
            // Only the guid string from ObjectStorer.AddData goes into the result intent, not the
            // options object itself.
            string guid = ObjectStorer.AddData(options);

            Bundle extras = new Bundle();
            extras.PutString("guid", guid);

            Intent data = new Intent();
            data.PutExtras(extras);
            SetResult(Result.Ok, data);

            Finish();
        }

        private bool IsAFileOptionSelected()
        {
            if (m_pdfRadioButton.Checked || m_photoRadioButton.Checked || m_sketchRadioButton.Checked)
                return true;

            if (m_addedExtraFormats.Count > 0)
                return true;

            return false;
        }
    }
}
