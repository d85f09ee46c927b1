/*
 * Lists the signees of a TemplateSignature, one row each through SignatureListViewAdapter; the
 * template is fetched from ObjectStorer under a GUID passed in the intent. When controls are
 * enabled, tapping a row starts GetSignature for a result. A successful result becomes an
 * Attachment, either a written image file or a no-signature reason, and it replaces the signee's
 * old attachment. The list is rebuilt after each change. When the intent carried a job ID other
 * than -1, the attachment and the loaded job are also saved to the database.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using System.IO;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.ConnectMobile4.Signature;
using Aldator.ConnectMobile4.Support;
using Aldator.ConnectMobile4.Templates.TemplateForms;

using Java.Lang;
using Android.Runtime;

namespace Aldator.ConnectMobile4.Templates.ListViews
{
    [Activity(Label = "SignatureListView")]
    public class SignatureListView : BaseListActivity, ISignatureClickRespondable
    {
        private int m_jobID;
        private string m_guid;
        private bool m_enableControls;
        private string m_controlName;
        private string m_parentItem;
        private TemplateSignature m_templateSignature = null;
        private int m_clickedIndex = -1;
        private string m_sigCtrlName;

        /// <summary>
        /// Set before OnCreate runs, so the cache-reset check there applies to this activity.
        /// </summary>
        public SignatureListView()
        {
            IsJobDataLoaded = true;
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.base_list_layout);

            // When app storage has lost its job data, the activity returns Canceled and finishes
            // before reading the intent or touching the template.
            if (IsJobDataLoaded &&
                Common.DataStorage.AppStorage.GetAppStorageInstance().JobDataReset)
            {
                Log.WriteLog($"Exiting activity [{this.ComponentName.ClassName}] as cache has been reset and job data is not present", ELogType.Info);

                // Exit if app storage has been reset
                Intent intent = new Intent();
                SetResult(Result.Canceled, intent);
                Finish();
                return;
            }

            LoadIntentData();
            // PopulateData must follow LoadIntentData because it reads the signees of the template
            // fetched there.
            PopulateData();

            Title = m_templateSignature.LabelText;
        }

        /// <summary>
        /// Builds a fresh adapter on each call, which is also how the list refreshes after a
        /// signature is saved. The value 0 is passed as the highlighted index.
        /// </summary>
        private void PopulateData()
        {
            LoadBitmapsIfRequired();

            bool isPortrait = Resources.Configuration.Orientation == Android.Content.Res.Orientation.Portrait;

            SignatureListViewAdapter adapter = 
                new SignatureListViewAdapter(this, m_templateSignature.Signees, 0, isPortrait);
            ListAdapter = adapter;
        }

        /// <summary>
        /// Handles signees whose attachment names a file but whose data has no image bytes yet,
        /// reading the bytes from the attachments folder so the adapter can draw a thumbnail. A
        /// missing file leaves the bytes null. An exception is reported and skips the remaining
        /// signees.
        /// </summary>
        private void LoadBitmapsIfRequired()
        {
            try
            {
                foreach (TemplateSignatureSignee signee in m_templateSignature.Signees)
                {
                    if (signee.Attachment != null && signee.Attachment.FileName != null && signee.Attachment.FileName != "" &&
                        signee.Data != null && signee.Data.BitmapSignature == null)
                    {
                        string fname = TSetupBase.Dirs.AttachmentsFolder_ + signee.Attachment.FileName;
                        if (System.IO.File.Exists(fname))
                        {
                            signee.Data.BitmapSignature = System.IO.File.ReadAllBytes(fname);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                AlertHandler.SendAlert(6516, "A problem occurred in SignatureListView.LoadBitmapsIfRequired", ex, AlertLevels.CodeError);
            }
        }

        /// <summary>
        /// Reads the extras set by the starting activity. "enablecontrols" must hold "True" or
        /// "False" in any case, because bool.Parse throws on anything else, including a missing
        /// extra. A missing "jobid" reads as 0.
        /// </summary>
        private void LoadIntentData()
        {
            m_jobID = Intent.GetIntExtra("jobid", 0);
            m_enableControls = bool.Parse(Intent.GetStringExtra("enablecontrols"));
            m_guid = Intent.GetStringExtra("guid");
            m_controlName = Intent.GetStringExtra("controlname");
            m_parentItem = Intent.GetStringExtra("parentitem");
            m_templateSignature = ObjectStorer.GetData<TemplateSignature>(m_guid);
            m_sigCtrlName = Intent.GetStringExtra("sigctrlname");
        }

        /// <summary>
        /// Called by the adapter with the tapped row. Nothing happens when controls are disabled or
        /// the position is out of range. The index is stored before any prompt because
        /// OnActivityResult uses it to know which signee the result belongs to.
        /// </summary>
        public void ItemClicked(int position)
        {
            if (!m_enableControls)
            {
                return;
            }

            if (position >= 0 && position < m_templateSignature.Signees.Count)
            {
                m_clickedIndex = position;
                if (m_templateSignature.Signees[position].Data == null)
                {
                    // Take signature
                    TakeSignature();
                }
                else
                {
                    // Check if the user wants to overwrite the signature
                    AndroidDialogBox.ShowDialogBox(this,
                        "Overwrite signature",
                        $"This signature has already been taken. Do you want to overwrite it?",
                        "Yes", "No",
                        new System.EventHandler<DialogClickEventArgs>(UserChoseToOverwriteSignature));
                }
            }
        }

        /// <summary>
        /// Handler passed to the overwrite dialog; it starts capture for the signee held in
        /// m_clickedIndex.
        /// </summary>
        private void UserChoseToOverwriteSignature(object sender, DialogClickEventArgs e)
        {
            TakeSignature();
        }

        /// <summary>
        /// Passes the signee's name, a "Please sign" prompt and empty details. "hideuser" is true
        /// when the signee is not to be asked for a name. The result comes back in OnActivityResult
        /// under SIGNATURE_REQUEST_CODE.
        /// </summary>
        private void TakeSignature()
        {
            if (m_clickedIndex >= 0 && m_clickedIndex < m_templateSignature.Signees.Count)
            {
                var signee = m_templateSignature.Signees[m_clickedIndex];

                Intent intent = new Intent();
                var bundle = new Bundle();
                intent.SetClass(this, typeof(GetSignature));

                bundle.PutString("signee", signee.Name);
                bundle.PutString("prompt", "Please sign"); 
                bundle.PutInt("jobid", -1); // Intentionally pass in an invalid job ID so that the activity doesn't try to save the signature immediately
                bundle.PutBoolean("hideuser", !signee.PromptForName);
                string jobdetails = "";
                bundle.PutString("details", jobdetails);
                bundle.PutString("customersName", signee.Name);

                intent.PutExtras(bundle);

                StartActivityForResult(intent, IntConstants.SIGNATURE_REQUEST_CODE);
            }
        }


        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);

                // Only process a successful result for the clicked signee
                if (resultCode == Result.Ok && requestCode == IntConstants.SIGNATURE_REQUEST_CODE && m_clickedIndex >= 0 && m_clickedIndex < m_templateSignature.Signees.Count)
                {
                    var signee = m_templateSignature.Signees[m_clickedIndex];
                    // The entry time is set before the signature data is checked, so it changes
                    // even when a step below returns early.
                    signee.EnteredDT = TConverting.GetCurrentDT();

                    SignatureProcess sigProcess;

                    // If reading or saving the result fails, the method returns and the signee
                    // keeps its old data and attachment.
                    if (!JobTemplateForm.GetSigDataFromIntent(this, data, out sigProcess))
                    {
                        return;
                    }

                    Connect.JobLibrary.JobData.Signature sig = new Connect.JobLibrary.JobData.Signature();

                    if (!JobTemplateForm.SaveSignatureData(this, signee.Name, sig, sigProcess))
                    {
                        return;
                    }

                    Attachment att = ConvertSignatureToAttachment(sig);
                    // Overwrites the control name that ConvertSignatureToAttachment took from
                    // "controlname" with the value from "sigctrlname".
                    att.ControlName = m_sigCtrlName;

                    // Check for an existing attachment and dele if neccessary
                    if (signee.Attachment != null)
                    {
                        // The old attachment and its file are removed only once the new signature
                        // has been read and saved, so a failed step above keeps the old one.
                        DeleteOldSignature(signee.Attachment);
                    }

                    signee.Data = sig;
                    signee.Attachment = att;

                    // A reason is copied only when it is non-empty, so an image signature leaves
                    // any reason the signee already had in place.
                    if (att.NoSigReason != null && att.NoSigReason != "")
                    {
                        signee.NoSigReason = att.NoSigReason;
                    }

                    // Only signees who were asked for a name get the name typed on the signature
                    // screen.
                    if (signee.PromptForName)
                    {
                        signee.EnteredName = sig.PersonsName;
                    }

                    PopulateData();

                    // With a job ID of -1 the change stays in the template only. Otherwise the
                    // attachment row is stored and the loaded job is saved.
                    if (m_jobID != -1)
                    {
                        // Save the attachment to the database
                        AttachmentsDBManager.SaveAttachment(att, m_jobID);
                        JobTemplateForm.DataList.GetDataForGivenJob(m_jobID, true).LoadedJob.SaveJobToDatabase();
                    }
                }
            }
            catch (System.Exception ex)
            {
                AlertHandler.SendAlert(6449, "A problem occurred in SignatureListView.OnActivityResult", ex, AlertLevels.CodeError);
            }
        }

        /// <summary>
        /// Deletes the database row and the file of the one attachment passed in.
        /// </summary>
        private void DeleteOldSignature(Attachment attachment)
        {
            AttachmentsDBManager.DeleteAttachmentsAndFiles(new System.Collections.Generic.List<Attachment>() { attachment });

            // A job opened again holds its saved attachment rows, and saving the job writes them
            // back, so the old signature leaves that list as well.
            if (m_jobID != -1)
            {
                JobTemplateForm.DataList.GetDataForGivenJob(m_jobID, true).LoadedJob.Attachments.RemoveByFileName(attachment.FileName);
            }
        }

        /// <summary>
        /// Builds an attachment from a saved signature. With image bytes, the bytes are written to
        /// a new unique file in the attachments folder and only the name after the last "/" is
        /// kept. Without them, the reason description is stored and the file name is a random GUID,
        /// with no file written.
        /// </summary>
        private Attachment ConvertSignatureToAttachment(Connect.JobLibrary.JobData.Signature signature)
        {
            Attachment attch = new Attachment();
            attch.IsSignature = true;
            attch.ControlName = m_controlName;
            attch.DisplayInBaseListView = false;
            attch.DT = signature.DtSignature;
            attch.FileNotes = signature.Signee;
            attch.ParentItem = m_parentItem;

            if (signature.BitmapSignature != null)
            {
                string fn = TSetupBase.Dirs.AttachmentsFolder_ + IOFuncs.GetUniqueFileName("signature.jpg", m_jobID);
                string s = fn;
                // For example, a full path ending in ".../attachments/sig1.jpg" keeps "sig1.jpg".
                if (s.Contains("/"))
                {
                    s = s.Substring(s.LastIndexOf("/") + 1);
                }
                attch.FileName = s;
                using (var stream = new Java.IO.FileOutputStream(fn))
                {
                    stream.Write(signature.BitmapSignature);
                    stream.Close();
                }
            }
            else
            {
                attch.NoSigReason = signature.NoSignatureReason.ReasonDesc;
                attch.FileName = System.Guid.NewGuid().ToString();
            }
            return attch;
        }
    }
}
