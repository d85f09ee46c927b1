/*
 * Shows and manages the attachments of one job, or of a template control that has no job, in an
 * Android list activity. OnCreate reads the intent extras and loads the list, either from the job
 * through LoadJobData or from ObjectStorer under a guid; PopulateData then builds the adapter on
 * the UI thread. Each add or edit action starts a child activity, and OnActivityResult sends the
 * Ok results by request code to a Process*Result method, which changes m_data (and m_dataNonJob),
 * saves to the job database when a job is present and rebuilds the list. Context-menu actions work
 * on m_selectedIndex, which OnCreateContextMenu records. On back, RunOnClose saves changed job
 * data and, when there is no job, hands the list back through ObjectStorer under DataGUID.
 */
using Android.Content;
using Android.OS;
using System.Collections.Generic;
using Aldator.ConnectMobile4;
using Aldator.Connect.Common;
using Aldator.Connect.Common.GPS;
using Aldator.Common.Permissions;
using Android.Widget;
using System.Linq;
using System.Xml;
using System;
using Java.IO;
using Aldator.ConnectMobile4.Templates.TemplateForms;
using System.Threading;
using Aldator.Connect.JobLibrary.JobData;
using Android.Views;
using Android.Graphics;
using Aldator.Common.DataStorage;
using Aldator.Common;
using Android.App;
using Aldator.ConnectMobile4.Support;
using Aldator.ConnectMobile4.Signature;
using Aldator.ConnectMobile4.Camera;
using Android.Net;
using Android.Database;
using System.IO;
using Aldator.ConnectMobile4.Multimedia;
using Android.Provider;

namespace Aldator.ConnectMobile4.Templates.ListViews
{
    [Activity(Label = "Attachments")]
    public class AttachmentsListView : BaseListActivity, IAttachmentsFromServerCallBack, IPermissionControl, IGetCertificateCaller
    {
        /// <summary>
        /// The adapter now shown in the list. Set it through CustomAdapter so the list view and
        /// this field always point at the same adapter.
        /// </summary>
        AttachmentsListViewAdapter m_customAdapter;
        Job m_job;
        ListView m_listView;
        /// <summary>
        /// Set after a child activity returns Ok and after a removal. SaveIfChanged reads it on
        /// close to decide whether to save the job.
        /// </summary>
        bool m_dataChanged = false;
        string m_templateName;
        /// <summary>
        /// The main attachment list. With a loaded job it is the job's own Attachments list, so
        /// adds and removes change the job object directly. Without a job it is the list stored
        /// under m_guid.
        /// </summary>
        List<Attachment> m_data;
        /// <summary>
        /// Set only when a job was loaded and a guid was also supplied. In that case the adapter
        /// shows this list, and additions, removals and notes are mirrored into both lists.
        /// </summary>
        List<Attachment> m_dataNonJob;
        string m_controlName;
        bool m_isParentJobTemplate;
        string m_parentItem;
        /// <summary>
        /// The server fetch that is running, kept so Cancel can flag it and
        /// AttachmentsFromServerFinished can ask whether new data arrived.
        /// </summary>
        GetAttachmentsFromServer m_attachmentGetter;
        GetCertificates m_certPopUp;
        bool m_allowCertRetrieval = false;
        /// <summary>
        /// The ObjectStorer key from the intent. RunOnClose removes the stored entry when it is
        /// set.
        /// </summary>
        string m_guid;
        /// <summary>
        /// Output path chosen in AddVideo before the capture app starts. ProcessAddVideoResult
        /// reads it, because the capture app writes to this path and the result intent is not used
        /// for the file name.
        /// </summary>
        string filePath = null;
        bool m_isAsset = false;
        /// <summary>
        /// Request codes given to PermissionManager. m_lastClickedPermission records which action
        /// asked, so RetryAction can run that action again.
        /// </summary>
        private const int  CAMERA_PERM_REQUEST = 101, AUDIO_PERM_REQUEST = 102, VIDEO_PERM_REQUEST = 103;
        int m_lastClickedPermission;

        /// <summary>
        /// Filled lazily from extensions.xml by GetFileParameter. It stays null if loading fails.
        /// </summary>
        AndroidExtensionsContainer m_extensionsContainer;
        
        public AttachmentsListViewAdapter CustomAdapter
        {
            get { return m_customAdapter; }
            set
            {
                // The list view is assigned before the field, so m_listView must already be set.
                // PopulateDataThreaded checks it for null before it builds an adapter.
                m_listView.Adapter = value;
                m_customAdapter = value;
            }
        }

        /// <summary>
        /// Static and stored in the app-wide job cache, so the key outlives this activity.
        /// RunOnClose writes it when there is no job, so the caller can find the edited list.
        /// </summary>
        public static string DataGUID
        {
            get { return AppStorage.GetAppStorageInstance().JobCache.AttachmentsGuid; }
            set { AppStorage.GetAppStorageInstance().JobCache.AttachmentsGuid = value; }
        }

        /// <summary>
        /// Comes from the "enablecontrols" extra. When false, ConfigureNewAttachmentMenuItems
        /// removes the New attachments menu.
        /// </summary>
        private bool m_enableControls = true;

        /// <summary>
        /// -1 means not supplied. These ids are passed to the adapter only in the job-list case.
        /// </summary>
        private int m_historicJobID = -1;
        private int m_historicIterationID = -1;

        public AttachmentsListView()
        {
            // Makes the job-cache reset check at the start of OnCreate apply to this activity.
            IsJobDataLoaded = true;
        }

        /// <summary>
        /// List position from the last long-press, -1 until then. Each context action checks it
        /// again against the adapter count before using it.
        /// </summary>
        private int m_selectedIndex = -1;

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            
            SetContentView(Resource.Layout.AttachmentsLayout);

            // A reset cache means the job data this screen depends on is gone, so the activity
            // finishes before it reads any extras.
            if (IsJobDataLoaded && AppStorage.GetAppStorageInstance().JobDataReset)
            {
                Log.WriteLog("Exiting activity [" + ComponentName.ClassName + "] as cache has been reset and job data is not present", ELogType.lgtTrace);
                Finish();
                return;
            }

            // A job id of 0 means none was given. The historic ids default to -1.
            int jobid = this.Intent.GetIntExtra("jobid", 0);
            int parentJobId = this.Intent.GetIntExtra("parentjobid", 0);
            m_historicJobID = this.Intent.GetIntExtra("historicjobid", -1);
            m_historicIterationID = this.Intent.GetIntExtra("historiciterationid", -1);

            // All loading and list setup happens only when parentjobid is 0. With a parent job id,
            // the layout is shown with no data, m_listView stays null and no context menu is
            // registered.
            if (parentJobId == 0)
            {
                m_controlName = this.Intent.GetStringExtra("controlname");
                m_parentItem = this.Intent.GetStringExtra("parentitem");
                m_templateName = this.Intent.GetStringExtra("templatename");
                m_allowCertRetrieval = this.Intent.GetBooleanExtra("allowcertretrieval", false);
                m_isParentJobTemplate = this.Intent.GetBooleanExtra("isjobtemplate", true);
                m_isAsset = this.Intent.GetBooleanExtra("isasset", false);
                // The caller must pass "enablecontrols" as a string that bool.Parse accepts, such
                // as "true" or "false". A missing extra gives null, which bool.Parse rejects with
                // an exception.
                m_enableControls = bool.Parse(this.Intent.GetStringExtra("enablecontrols"));

                // When a job id is given, a failed load has already shown a toast, and OnCreate
                // returns with no list view or adapter set.
                if (jobid != 0)
                {
                    if (!LoadJobData(jobid))
                    {
                        return;
                    }
                }

                try
                {
                    Log.WriteLog("Showing attachments, no jobid defined", ELogType.lgtDebug);

                    m_guid = this.Intent.GetStringExtra("guid");

                    // The stored list takes the main role only when no job filled m_data. For
                    // example, with jobid 12 and a guid, m_data holds job 12's attachments and
                    // m_dataNonJob holds the stored list, which the adapter then shows.
                    if (m_guid != "")
                    {
                        List<Attachment> allData = ObjectStorer.GetData<List<Attachment>>(m_guid);

                        if (m_data == null)
                        {
                            m_data = allData;
                        }
                        else
                        {
                            m_dataNonJob = allData;
                        }
                        
                        Log.WriteLog("There are [" + allData.Count.ToString() + "] attachments", ELogType.lgtDebug);

                        if (m_data == null)
                        {
                            Toast.MakeText(this, "There was a problem with the data. Please try again", ToastLength.Long).Show();

                            Log.WriteLog("There was a problem with the [" + this.ComponentName + "] data in the method [" + System.Reflection.MethodBase.GetCurrentMethod().Name + "]", ELogType.lgtDebug);

                            ObjectStorer.RemoveData(m_guid);
                            this.Finish();
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The failure is reported and setup goes on. PopulateData later finishes the
                    // activity if m_data is still null.
                    AlertHandler.SendAlert(5530, "A problem occurred loading saved attachments when the job id was not set", ex, AlertHandler.ERR_DATA_ERROR);
                }

                // Takes the list view owned by the base list activity. It has to be set before
                // PopulateData, because the CustomAdapter setter writes to it.
                m_listView = ListView;
                m_listView.Clickable = true;

                // Returns at once. The adapter is attached later on the UI thread.
                PopulateData();
            }

            if (m_listView != null)
            {
                this.RegisterForContextMenu(m_listView);
            }
        }

        /// <summary>
        /// Gets the job's form data container from JobTemplateForm.DataList. If the container or
        /// its job is null, it shows a toast and returns false. Otherwise it binds m_job and makes
        /// m_data the job's own Attachments list.
        /// </summary>
        private bool LoadJobData(int jobId)
        {
            Log.WriteLog("Showing attachments for job [" + jobId.ToString() + "]", ELogType.lgtInfo);

            JobTemplateFormDataContainer result = JobTemplateForm.DataList.GetDataForGivenJob(jobId, true);

            if (result == null)
            {
                Log.WriteLog("The job data container was null in AttachmentsListView", ELogType.lgtInfo);
                Toast.MakeText(this, "There was a problem showing the attachments, please contact support", ToastLength.Long).Show();
                return false;
            }
            else if (result.LoadedJob == null)
            {
                Log.WriteLog("The job was null in AttachmentsListView", ELogType.lgtInfo);
                Toast.MakeText(this, "There was a problem showing the attachments, please contact support", ToastLength.Long).Show();
                return false;
            }

            //load the job
            m_job = result.LoadedJob;
            m_data = m_job.Attachments;

            return true;
        }

   
        /// <summary>
        /// Inflates the attachments menu and then removes or adds items to suit the template, the
        /// server version and the job. Exceptions are reported, and the base menu is still
        /// returned.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            try
            {
                MenuInflater inflater = new MenuInflater(this);
                inflater.Inflate(Resource.Menu.AttachmentsListViewMenu, menu);

                ConfigureNewAttachmentMenuItems(menu);
                ConfigureGetAttachmentMenuItems(menu);

                // Beta builds get an extra item. It has no id, so OnMenuItemSelected matches it by
                // its title in the default branch.
                if (TSetupBase.GeneralInfo.IsBetaVersion)
                {
                    menu.Add("Delete job cache");
                }
            }
             catch (Exception ex)
            {
                AlertHandler.SendAlert(6567, "A problem occurred in AttachmentsListView.OnCreateOptionsMenu", ex, AlertHandler.ERR_GENERIC_ERROR);
            }
            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Keeps "get attachments" only when the server is at least 1.1.4.1144, a job is loaded
        /// that was not created on the handheld, and the control is "base". The advanced and
        /// certificate sub-items also need 1.1.4.1153, and certificates also need
        /// allowcertretrieval.
        /// </summary>
        private void ConfigureGetAttachmentMenuItems(IMenu menu)
        {
            if (!IsAttachmentRetrievalSupportedByServer() || IsJobHandheldJob() || m_controlName != "base")
            {
                menu.RemoveItem(Resource.Id.actiongetattachments);
            }
            else
            {
                if (!IsAdvancedAttachmentRetrievalSupportedByServer())
                {
                    menu.FindItem(Resource.Id.actiongetattachments).SubMenu.RemoveItem(Resource.Id.actiongetattachadvanced);
                    menu.FindItem(Resource.Id.actiongetattachments).SubMenu.RemoveItem(Resource.Id.actiongetcertificatesfromserver);
                }
                else
                {
                    if(!m_allowCertRetrieval)
                    {
                        menu.FindItem(Resource.Id.actiongetattachments).SubMenu.RemoveItem(Resource.Id.actiongetcertificatesfromserver);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the "New ..." entries from the template's attachment types. Without a camera,
        /// "jpg" and "mp4" are dropped. "jpgx", "ignore" and any case of "pdf" are always dropped,
        /// and "generic" is always added. For example, jpg and sketch on a camera device give jpg,
        /// sketch and generic, so three submenu items. If the template is null, the resource menu
        /// is left as it is.
        /// </summary>
        private void ConfigureNewAttachmentMenuItems(IMenu menu)
        {
            if (m_enableControls)
            {
                Aldator.Connect.JobLibrary.Template template = GetTemplate();

                if (template != null)
                {
                    bool supportsCamera = PackageManager.HasSystemFeature("android.hardware.camera");
                    List<Aldator.Connect.JobLibrary.TemplateAttachment> attachments;

                    if (!supportsCamera)
                    {
                        attachments = template.Attachments.Where(t => t.Name != "jpg" && t.Name != "mp4").ToList();
                    }
                    else
                    {
                        attachments = template.Attachments;
                    }

                    // "jpgx" is not offered as a new item. OnCreateContextMenu checks for it to
                    // offer "Draw on photo" instead.
                    attachments = attachments.Where(a => a.Name != "jpgx" && a.Name != "ignore" && a.Name.ToLower() != "pdf").ToList();
                    attachments.Add(new Aldator.Connect.JobLibrary.TemplateAttachment("generic"));

                    // Count is never below 1 because "generic" is always added. One entry means
                    // generic is the only choice.
                    if (attachments.Count > 1)
                    {
                        //we have more than one so make a sub menu
                        IMenuItem subMenu = menu.FindItem(Resource.Id.actionnewattachments);
                        //Delete the default one added in the menu resource file
                        subMenu.SubMenu.RemoveItem(Resource.Id.actionnewgeneric);
                        foreach (Aldator.Connect.JobLibrary.TemplateAttachment attachment in attachments)
                        {
                            //Add the specified sub menus
                            subMenu.SubMenu.Add("New " + attachment.GetDisplayName());
                        }
                    }
                    else
                    {
                        //Remove the "New Attachments" sub menu & add in the only allowed attachment option
                        menu.RemoveItem(Resource.Id.actionnewattachments);

                        // Item id 0 matches no case in OnMenuItemSelected, so the "New" prefix in
                        // the default branch handles it.
                        IMenuItem newAttachmentMenu = menu.Add(0, 0, 0, "New " + attachments[0].GetDisplayName());
                        newAttachmentMenu.SetShowAsAction(ShowAsAction.IfRoom);
                        return;
                    }
                }
            }
            else
            {
                //Remove the "New Attachments" sub menu
                menu.RemoveItem(Resource.Id.actionnewattachments);
            }
        }

        /// <summary>
        /// Asset screens use the loaded job's template name. Every other case uses the template
        /// name from the intent. Errors are logged and null is returned, and callers then skip the
        /// template-dependent items.
        /// </summary>
        private Aldator.Connect.JobLibrary.Template GetTemplate()
        {
            Aldator.Connect.JobLibrary.Template result = null;

            try
            {
                if (m_isAsset && m_job != null)
                {
                    result = Aldator.Connect.JobLibrary.TemplateList.GetTemplate(m_job.Template);
                }
                else
                {
                    result = Aldator.Connect.JobLibrary.TemplateList.GetTemplate(m_templateName);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog("A problem occurred getting the template for the AttachmentsListView", ELogType.lgtError);
                Log.WriteErrorLog(ex);
            }
            return result;
        }

        /// <summary>
        /// A missing job counts as handheld-created, so the server fetch options are hidden when
        /// there is no job.
        /// </summary>
        private bool IsJobHandheldJob()
        {
            if (m_job == null)
            {
                return true;
            }
            return m_job.IsHandHeldCreated;
        }

        /// <summary>
        /// Only "less than" is rejected, so a server at exactly 1.1.4.1144 passes.
        /// </summary>
        private bool IsAttachmentRetrievalSupportedByServer()
        {
            return (!TSetupBase.IsFirstServerVersionLessThanSecond(TSetupBase.ConnectServerVersion, new System.Version(1, 1, 4, 1144)));
        }

        private bool IsAdvancedAttachmentRetrievalSupportedByServer()
        {
            return !TSetupBase.IsFirstServerVersionLessThanSecond(TSetupBase.ConnectServerVersion, new System.Version(1, 1, 4, 1153));
        }

        /// <summary>
        /// Records the long-pressed position and adds items with ids 1–6, which OnMenuItemSelected
        /// switches on. Delete and Open appear for every valid row. Edit is for sketches. Draw on
        /// photo is for non-sketch images when the template lists "jpgx". Add Note is only for
        /// SendToServer items. Copy as to downloads needs a file explorer and the file present in
        /// the attachments folder. CustomAdapter must already be built.
        /// </summary>
        public override void OnCreateContextMenu(IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
        {
            AdapterView.AdapterContextMenuInfo acmi = (AdapterView.AdapterContextMenuInfo)menuInfo;
            m_selectedIndex = acmi.Position;
            if (m_selectedIndex >= 0 && m_selectedIndex < CustomAdapter.Attachments.Count)
            {
                Java.Lang.ICharSequence itemName = new Java.Lang.String("Delete");
                menu.Add(0, 1, 0, itemName);

                if (CustomAdapter.Attachments[m_selectedIndex].IsSketch)
                {
                    itemName = new Java.Lang.String("Edit");
                    menu.Add(0, 4, 0, itemName);
                }
                else
                {
                    Aldator.Connect.JobLibrary.Template template = GetTemplate();

                    if (template != null)
                    {
                        if (template.Attachments.SingleOrDefault(t => t.Name == "jpgx") != null &&
                            IsFileAnImage(this.CustomAdapter.Attachments[m_selectedIndex].FileName))
                        {
                            itemName = new Java.Lang.String("Draw on photo");
                            menu.Add(0, 5, 0, itemName);
                        }
                    }
                }
                
                itemName = new Java.Lang.String("Open");
                menu.Add(0, 2, 0, itemName);

                if (CustomAdapter.Attachments[m_selectedIndex].SendToServer)
                {
                    itemName = new Java.Lang.String("Add Note");
                    menu.Add(0, 3, 0, itemName);
                }

                if (IsFileExplorerAppInstalled() && System.IO.File.Exists(TSetupBase.Dirs.AttachmentsFolder_ + CustomAdapter.Attachments[m_selectedIndex].FileName))
                {
                    itemName = new Java.Lang.String("Copy as to downloads");
                    menu.Add(0, 6, 0, itemName);
                }
            }
        }

        /// <summary>
        /// Takes the text after the last dot and compares it without case. For example,
        /// "site.view.JPG" gives "JPG", then "jpg", then true. A name with no dot gives false.
        /// </summary>
        private bool IsFileAnImage(string fileName)
        {
            bool result = false;

            int extsep = fileName.LastIndexOf(".");

            if (extsep != -1)
            {
                string extension = fileName.Substring(extsep + 1);
                result = IsExtensionAnImageFile(extension);
            }

            return result;
        }

        /// <summary>
        /// Same extension split as IsFileAnImage, matched against mp4, avi and mpeg4. Used to apply
        /// the two-video limit to imported files.
        /// </summary>
        private bool IsFileAVideo(string fileName)
        {
            bool result = false;

            int extsep = fileName.LastIndexOf(".");

            if (extsep != -1)
            {
                string extension = fileName.Substring(extsep + 1);
                result = IsExtensionAVideoFile(extension);
            }

            return result;

        }

        private bool IsExtensionAVideoFile(string extension)
        {
            extension = extension.ToLower();

            switch (extension)
            {
                case "mp4":
                case "avi":
                case "mpeg4":
                    return true;
            }

            return false;
        }

        private bool IsExtensionAnImageFile(string extension)
        {
            extension = extension.ToLower();

            switch (extension)
            {
                case "jpg":
                case "png":
                case "jpeg":
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Ids 1–6 come from the context menu, the resource ids come from the options menu, and
        /// everything else is matched by its title. Selecting the "new attachments" parent only
        /// opens its submenu. Exceptions are reported, and the base handler still runs.
        /// </summary>
        public override bool OnMenuItemSelected(int featureId, IMenuItem item)
        {
            try
            {
                switch (item.ItemId)
                {
                    case 1:
                        {
                            AskUserAboutRemovingFile();
                            break;
                        }
                    case 2:
                        {
                            Open();
                            break;
                        }
                    case 3:
                        {
                            AddNote();
                            break;
                        }
                    case 4:
                        {
                            EditSketch();
                            break;
                        }
                    case 5:
                        {
                            DrawOnPhoto();
                            break;
                        }
                    case 6:
                        {
                            CopyAsToDownloads();
                            break;
                        }
                    case Resource.Id.actiongetattachmentsfromserver:
                        {
                            GetAttachmentsFromServer();
                            break;
                        }
                    case Resource.Id.actiongetattachadvanced:
                        {
                            GetAttachmentsFromServerAdvanced();
                            break;
                        }
                    case Resource.Id.actiongetcertificatesfromserver:
                        {
                            GetCertificatesFromServer();
                            break;
                        }
                    case Resource.Id.actionnewattachments:
                        {
                            break;
                        }
                    default:
                        {
                            // Dynamic add items all begin with "New ". A title shorter than three
                            // characters would make Substring throw, and the catch below would
                            // report it.
                            if (item.TitleFormatted.ToString().Substring(0, 3) == "New")
                            {
                                AddNewItemMenuClicked(item);
                            }
                            else if (item.TitleFormatted.ToString() == "Delete job cache")
                            {
                                JobTemplateForm.DataList.RemoveDataForGivenJob(m_job.JobID);
                            }
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6242, "A problem occurred running OnMenuItemSelected in the AttachmentsListView", ex, AlertHandler.ERR_GENERIC_ERROR);
            }
            return base.OnMenuItemSelected(featureId, item);
        }

        /// <summary>
        /// Chooses the action from words in the item title: photo, sketch, audio, video, or exactly
        /// "new file" in any case. Any other title is treated as a file-type filter, for example
        /// "New docx" goes to AddFilteredFile.
        /// </summary>
        private void AddNewItemMenuClicked(IMenuItem item)
        {
            string typeOfAttachment = item.TitleFormatted.ToString();
            if (typeOfAttachment.Contains("photo"))
            {
                AddPhoto();
            }
            else if (typeOfAttachment.Contains("sketch"))
            {
                AddSketch();
            }
            else if (typeOfAttachment.Contains("audio"))
            {
                AddAudio();
            }
            else if (typeOfAttachment.Contains("video"))
            {
                AddVideo();
            }
            else if (typeOfAttachment.ToLower() == "new file")
            {
                AddFile();
            }
            else
            {
                AddFilteredFile(typeOfAttachment);
            }
        }

        /// <summary>
        /// Opens the system content picker limited to the type registered for this extension. The
        /// result comes back under the same request code as AddFile.
        /// </summary>
        private void AddFilteredFile(string menuTitle)
        {
            //need to check a filemanager exists

            if (!IsFileExplorerAppInstalled())
            {
                Toast.MakeText(this, "You must install a File Explorer app to add a file", ToastLength.Long).Show();
                return;
            }

            // Removes the four-character "New " prefix, leaving the display name that is looked up
            // as an extension.
            string extension = menuTitle.Substring(4);

            string fileParameter = GetFileParameter(extension);
            
            Intent intent = new Intent(Intent.ActionGetContent);
            intent.SetType(fileParameter);
            StartActivityForResult(intent, Constants.REQUEST_CODE_ADD_FILE);
        }

        private string GetFileParameter(string extension)
        {
            if (m_extensionsContainer == null)
            {
                LoadSupportedExtensions();
            }

            if (m_extensionsContainer == null)
            {
                return "file/*";
            }
            
            return m_extensionsContainer.GetAppStringForExtension(extension);
        }

        /// <summary>
        /// Reads extensions.xml from the app's assets through the current context. On failure it
        /// sends an alert and leaves the container null.
        /// </summary>
        private void LoadSupportedExtensions()
        {
            try
            {
                XmlDocument document = new XmlDocument();
                //Note: This file is in the assets folder NOT raw, hence the difference below.

                using (Stream s = AppStorage.GetAppStorageInstance().ContextManager.CurrentContext.Assets.Open("extensions.xml"))
                {
                    document.Load(s);
                }

                m_extensionsContainer = AndroidExtensionsContainer.LoadFromXML(document);                
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6369, "A problem occurred loading the supported extensions.", ex, AlertHandler.ERR_GENERIC_ERROR);
            }
        }

        private void AddFile()
        {
            if (!IsFileExplorerAppInstalled())
            {
                Toast.MakeText(this, "You must install a File Explorer app to add a file", ToastLength.Long).Show();
                return;
            }

            Intent intent = new Intent(Intent.ActionGetContent);
            intent.SetType("file/*");
            StartActivityForResult(intent, Constants.REQUEST_CODE_ADD_FILE);
        }

        private bool IsFileExplorerAppInstalled()
        {
            var pm = PackageManager;
            var intent = new Intent(Intent.ActionGetContent);
            intent.SetType("file/*");
            return pm.QueryIntentActivities(intent, Android.Content.PM.PackageInfoFlags.Activities).Count > 0;
        }

        /// <summary>
        /// Rebuilds the whole adapter from the current lists on a new thread. It is called after
        /// OnCreate, after Ok results, after a removal and after a server fetch with new data.
        /// </summary>
        private void PopulateData()
        {
            new Thread(new ThreadStart(PopulateDataThreaded)).Start();
        }

        private void PopulateDataThreaded()
        {
            try
            {
                Aldator.Common.ActivitySupport.RunOnActivityThread(this, () =>
                {
                    Processing.Setup(3);
                    Processing.Update("Loading attachments");
                }
                );

                // The sleep runs on the background thread between the two UI posts, so the
                // progress display is shown before the adapter is built.
                Thread.Sleep(500);

                Aldator.Common.ActivitySupport.RunOnActivityThread(this, () =>
                {
                    try
                    {
                        if (m_listView != null && m_data != null)
                        {
                            // Orientation is read once when the adapter is built and passed to the
                            // adapter.
                            bool showAsPortrait = (this.Resources.Configuration.Orientation == Android.Content.Res.Orientation.Portrait);

                            // The job list gets the historic ids and the job id (-1 without a
                            // job). The mirrored non-job list gets neither.
                            if (m_dataNonJob == null)
                            {
                                CustomAdapter = new AttachmentsListViewAdapter(this, m_data, m_controlName, m_parentItem, -1, showAsPortrait, m_historicJobID, m_historicIterationID, m_job == null ? -1 : m_job.JobID);
                            }
                            else
                            {
                                CustomAdapter = new AttachmentsListViewAdapter(this, m_dataNonJob, m_controlName, m_parentItem, -1, showAsPortrait);
                            }
                        }
                        else
                        {
                            // Reached when there is no list view (parent-job case or failed job
                            // load) or no data. The activity then closes.
                            Toast.MakeText(this, "There was a problem loading the attachments. If this persists please contact support", ToastLength.Long).Show();

                            Log.WriteLog("One of the data fields was null when loading the data into the attachments list view. Exiting the activity", ELogType.lgtDebug);
                            this.Finish();
                        }
                    }
                    catch (Exception ex)
                    {
                        AlertHandler.SendAlert(6562, "A problem occurred in AttachmentsListView.PopulateDataThreaded.RunOnUIThread", ex, AlertHandler.ERR_GENERIC_ERROR);
                    }
                    finally
                    {
                        // Runs in finally, so the progress display closes even when building the
                        // adapter throws.
                        Processing.Complete();
                    }
                }
                );
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6561, "A problem occurred in AttachmentsListView.PopulateDataThreaded", ex, AlertHandler.ERR_GENERIC_ERROR);
            }

        }

        /// <summary>
        /// Only Result.Ok is handled, so a cancelled child activity changes nothing. After any Ok
        /// result, including an unknown code, the list is rebuilt and m_dataChanged is set, so
        /// closing saves the job.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Android.Content.Intent data)
        {
            try
            {
                base.OnActivityResult(requestCode, resultCode, data);

                if (resultCode == Result.Ok)
                {
                    switch (requestCode)
                    {
                        case Constants.REQUEST_CODE_ADD_FROM_TEMPLATE:
                            {
                                ProcessAddFromTemplateResult(data);
                                break;
                            }
                        case Constants.REQUEST_CODE_ADD_NOTE:
                            {
                                ProcessAddNoteResult(data);
                                break;
                            }
                        case Constants.REQUEST_CODE_SKETCH:
                        case Constants.REQUEST_CODE_EDIT_PHOTO:
                            {
                                ProcessPhotoSketchResult(data);
                                break;
                            }
                        case Constants.REQUEST_CODE_ADD_AUDIO:
                            {
                                ProcessAddAudioResult(data);
                                break;
                            }
                        case Constants.REQUEST_CODE_ADD_VIDEO:
                            {
                                ProcessAddVideoResult(data);
                                break;
                            }
                        case Constants.REQUEST_CODE_EDIT_SKETCH:
                            {
                                ProcessEditSketchResult(data);
                                break;
                            }
                        case Constants.REQUEST_CODE_GET_ATTACHMENTS_ADVANCED:
                            {
                                ProcessGetAttachmentsAdvancedResult(data);
                                break;
                            }
                        case Constants.REQUEST_CODE_ADD_FILE:
                            {
                                ProcessGetFileFromExplorerResult(data);
                                break;
                            }
                        case Constants.REQUEST_CODE_COPY_TO_DOWNLOADS:
                            {
                                ProcessCopyToDownloadsResult(data);
                                break;
                            }
                    }

                    PopulateData();
                    m_dataChanged = true;
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6229, "A problem occurred in OnActivityResult in AttachmentsListView", ex, AlertHandler.ERR_GENERIC_ERROR);
            }
        }

        /// <summary>
        /// Uses m_selectedIndex, which is still set from the long-press that started the prompt. An
        /// empty name, or a name already in Downloads, opens the prompt again through
        /// CopyAsToDownloads, and this repeats until the name is valid or the user cancels.
        /// File.Copy is called without overwrite.
        /// </summary>
        private void ProcessCopyToDownloadsResult(Intent data)
        {
            int sourceIndex = this.m_selectedIndex;

            if (sourceIndex >= 0 && sourceIndex < m_listView.Adapter.Count)
            {
                var filename = data.GetStringExtra("text");

                if (filename == null || filename == "")
                {
                    Toast.MakeText(this, "You must enter a filename", ToastLength.Long).Show();
                    CopyAsToDownloads();
                    return;
                }

                //append our filename to the Download folder path                
                string privateDownloadspath = Android.OS.Environment.GetExternalStoragePublicDirectory
                    (Android.OS.Environment.DirectoryDownloads) + "/" + filename;

                if (System.IO.File.Exists(privateDownloadspath))
                {
                    Toast.MakeText(this, "This filename is already in use, please choose another name", ToastLength.Long).Show();
                    CopyAsToDownloads();
                    return;
                }

                Attachment attachment = ((AttachmentsListViewAdapter)m_listView.Adapter)[sourceIndex];

                string source = TSetupBase.Dirs.AttachmentsFolder_ + attachment.FileName;

                bool successLevel = true;

                try
                {
                    System.IO.File.Copy(source, privateDownloadspath);
                }
                catch (Exception ex)
                {
                    AlertHandler.SendAlert(6354, "A problem occurred copying a file to the downloads folder", ex, AlertHandler.ERR_GENERIC_ERROR);
                    successLevel = false;
                    Toast.MakeText(this, "A problem occurred copying the file, please contact support", ToastLength.Long).Show();
                }

                if (successLevel)
                {
                    Toast.MakeText(this, "The file was copied successfully", ToastLength.Long).Show();
                }
            }
        }

        /// <summary>
        /// Turns the picked URI into a file path and applies the limit of two videos per job. It
        /// copies the file into the attachments folder, which yields a new name, and registers that
        /// name as a generic attachment.
        /// </summary>
        private void ProcessGetFileFromExplorerResult(Intent data)
        {
            Android.Net.Uri uri = data.Data;
            string fileUrl = GetRealPathFromURI(uri);

            if (IsFileAVideo(fileUrl) && CustomAdapter.GetNumberVideos() >= 2)
            {
                Toast.MakeText(this, "Cannot add this file - only two videos per job are allowed", ToastLength.Long).Show();
                return;
            }

            string newPath = TSetupBase.Dirs.AttachmentsFolder_;

            string newFileName;
            AttachmentsFuncs.CopyFileToAttachmentFolder(fileUrl, out newFileName);

            SaveAttachment(newFileName, false, "generic");
        }

        /// <summary>
        /// A URI whose path is a real file is used as it is. Otherwise the MediaStore data column
        /// is queried through a CursorLoader, run at once on the calling thread, and the first row
        /// is read. Any failure is reported and returns null.
        /// </summary>
        private string GetRealPathFromURI(Android.Net.Uri contentUri)
        {
            String result = null;

            try
            {
                String contentPath = contentUri.Path;

                if (System.IO.File.Exists(contentPath))
                {
                    result = contentPath;
                }
                else
                {
                    String[] proj = { MediaStore.MediaColumns.Data };
                    //CursorWrapper class is inherited from the common ICursor
                    CursorWrapper cursor = (CursorWrapper)((CursorLoader)new CursorLoader(this, contentUri, proj, null, null, null)).LoadInBackground();
                    int column_index = cursor.GetColumnIndexOrThrow(MediaStore.MediaColumns.Data);
                    cursor.MoveToFirst();
                    result = cursor.GetString(column_index);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6230, "A problem occurred getting the filename from an Android uri", ex, AlertHandler.ERR_GENERIC_ERROR);
            }

            return result;
        }

        /// <summary>
        /// The options come back through ObjectStorer by guid. They are removed once read, and then
        /// the fetch starts.
        /// </summary>
        private void ProcessGetAttachmentsAdvancedResult(Intent data)
        {
            string guid = data.GetStringExtra("guid");
            AdvancedAttachmentOptions options = Aldator.ConnectMobile4.Support.ObjectStorer.GetData<AdvancedAttachmentOptions>(guid);
            Aldator.ConnectMobile4.Support.ObjectStorer.RemoveData(guid);
            GetAttachmentsFromServer(options);
        }

        /// <summary>
        /// The sketch file was changed under the same name, so the matching attachment's cached
        /// thumbnails are cleared and the adapter has to regenerate them. The match uses the text
        /// after the last "/", for example "/data/att/sk1.png" gives "sk1.png".
        /// </summary>
        private void ProcessEditSketchResult(Intent data)
        {
            string filenameEdit = data.GetStringExtra("filepath");
            Attachment att = m_data.SingleOrDefault(f => f.FileName == filenameEdit.Substring(filenameEdit.LastIndexOf("/") + 1));

            if (att != null)
            {
                att.ThumbnailImageLandscape = null;
                att.ThumbnailImagePortrait = null;
            }
        }

        /// <summary>
        /// The note is set on the adapter row, saved to the database when there is a job, and
        /// copied to the entry with the same file name in m_data and in m_dataNonJob. This keeps
        /// both lists in step whichever one the adapter shows.
        /// </summary>
        private void ProcessAddNoteResult(Intent data)
        {
            string note = data.GetStringExtra("text");

            int sourceIndex = this.m_selectedIndex;

            if (sourceIndex >= 0 && sourceIndex < m_listView.Adapter.Count)
            {
                Attachment attachment = CustomAdapter.Attachments[m_selectedIndex];

                if (attachment.SendToServer)
                {
                    attachment.FileNotes = note;

                    if (m_job != null)
                    {
                        AttachmentsDBManager.SaveAttachment(attachment, m_job.JobID);
                    }

                    if (m_data != null)
                    {
                        Attachment att = m_data.SingleOrDefault(a => a.FileName == attachment.FileName);

                        if (att != null)
                        {
                            att.FileNotes = note;
                        }
                    }

                    if (m_dataNonJob != null)
                    {
                        Attachment att = m_dataNonJob.SingleOrDefault(a => a.FileName == attachment.FileName);

                        if (att != null)
                        {
                            att.FileNotes = note;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles both a new sketch and Draw on photo. In both cases the path returned by the
        /// sketch screen is saved as a new sketch attachment.
        /// </summary>
        private string ProcessPhotoSketchResult(Intent data)
        {
            string filename = data.GetStringExtra("filepath");
            SaveAttachment(filename, true, "sketch");

            return filename;
        }

        /// <summary>
        /// Uses the path set in AddVideo, where the capture app was told to write.
        /// </summary>
        private void ProcessAddVideoResult(Intent data)
        {
            SaveAttachment(filePath, false, "video");
        }

        private void ProcessAddAudioResult(Intent data)
        {
            string filename = data.GetStringExtra("filepath");
            SaveAttachment(filename, false, "audio");
        }

        /// <summary>
        /// The camera screen returns the file path and a guid for its GPS reading. The reading is
        /// taken out of ObjectStorer, removed, and stored on the new attachment.
        /// </summary>
        private string ProcessAddFromTemplateResult(Intent data)
        {
            string filename = data.GetStringExtra("filepath");
            string guid = data.GetStringExtra("gpsguid");
            TGPSReading gps = ObjectStorer.GetData<TGPSReading>(guid);
            ObjectStorer.RemoveData(guid);

            SaveAttachment(filename, false, "image", gps);

            return filename;
        }

        /// <summary>
        /// Names the attachment by the text after the last "/" and stamps it with this screen's
        /// control, parent item and the current time. It adds it to m_data and, with a job, saves
        /// the job and the attachment row. It also adds it to m_dataNonJob when that list exists.
        /// For non-job templates it also records the name in the form's "attachments" result.
        /// </summary>
        private void SaveAttachment(string filename, bool wasSketch, string logDescription, TGPSReading gpsReading = null)
        {
            if (m_job != null)
            {
                Log.WriteLog("Adding " + logDescription + " [" + filename + "] to attachments for job [" + m_job.JobID.ToString() + "]", ELogType.lgtInfo);
            }
            else
            {
                Log.WriteLog("Adding " + logDescription + " [" + filename + "] to attachments for a non job scenario", ELogType.lgtInfo);
            }

            Attachment attachment = new Attachment(filename.Substring(filename.LastIndexOf("/") + 1));
            attachment.IsSketch = wasSketch;
            attachment.ControlName = m_controlName;
            attachment.ParentItem = m_parentItem;
            attachment.DT = Aldator.Common.TConverting.GetCurrentDT();
            attachment.GPSReading = gpsReading;

            // m_data must be non-null here. PopulateData finishes the activity before any add
            // action is possible when it is null.
            m_data.Add(attachment);
            if (m_job != null)
            {
                m_job.SaveJobToDatabase();
                AttachmentsDBManager.SaveAttachment(attachment, m_job.JobID);
            }
            if (m_dataNonJob != null)
            {
                m_dataNonJob.Add(attachment);
            }

            // Add results to templateFormResults, if it's a nonjobtemplate...
            if (!m_isParentJobTemplate && Aldator.ConnectMobile4.Templates.TemplateForms.NonJobTemplateForm.SelectedData != null)
            {
                Aldator.Connect.JobLibrary.TemplateProcessing.TemplateResults templateResults = Aldator.ConnectMobile4.Templates.TemplateForms.NonJobTemplateForm.SelectedData.SingleOrDefault(a => a.ControlType == "attachments");

                // The first attachment creates the result entry already holding the name, so the
                // return skips the append below.
                if (templateResults == null)
                {
                    Aldator.ConnectMobile4.Templates.TemplateForms.NonJobTemplateForm.SelectedData.Add(new Aldator.Connect.JobLibrary.TemplateProcessing.TemplateResults("Attachments", attachment.FileName, "attachments"));
                    return;
                }

                if (!templateResults.ControlValue.Contains(attachment.FileName))
                {
                    // Names are joined with commas, for example "a.jpg" followed by "b.jpg"
                    // becomes "a.jpg,b.jpg".
                    templateResults.ControlValue += "," + attachment.FileName;
                }
            }
        }
        
        /// <summary>
        /// Only for attachments marked SendToServer. The input box is pre-filled with the current
        /// note, and ProcessAddNoteResult handles the answer.
        /// </summary>
        private void AddNote()
        {
            int sourceIndex = this.m_selectedIndex;

            if (sourceIndex >= 0 && sourceIndex < m_listView.Adapter.Count)
            {
                if (CustomAdapter.Attachments[m_selectedIndex].SendToServer)
                {
                    Intent intent = new Intent();
                    intent.SetClass(this, typeof(Support.SimpleTextInputActivity));

                    Bundle bundle = new Bundle();
                    bundle.PutString("title", "Enter Note");
                    bundle.PutString("prompt", "Please enter a note:");
                    bundle.PutString("text", CustomAdapter.Attachments[m_selectedIndex].FileNotes);
                    intent.PutExtras(bundle);
                    this.StartActivityForResult(intent, Constants.REQUEST_CODE_ADD_NOTE);
                }
            }
        }

        /// <summary>
        /// Asks for a target name, pre-filled with the stored file name after
        /// AttachmentFuncs.RemoveGUID. ProcessCopyToDownloadsResult calls it again to ask once
        /// more.
        /// </summary>
        private void CopyAsToDownloads()
        {
            try
            {
                int sourceIndex = this.m_selectedIndex;

                if (sourceIndex >= 0 && sourceIndex < m_listView.Adapter.Count)
                {
                    Attachment attachment = ((AttachmentsListViewAdapter)m_listView.Adapter)[sourceIndex];

                    Intent intent = new Intent();
                    intent.SetClass(this, typeof(Support.SimpleTextInputActivity));

                    Bundle bundle = new Bundle();
                    bundle.PutString("title", "Copy As");
                    bundle.PutString("prompt", "Please enter the filename to save this file as in Downloads:");

                    string attachName = AttachmentFuncs.RemoveGUID(attachment.FileName);
                    bundle.PutString("text", attachName);
                    intent.PutExtras(bundle);
                    this.StartActivityForResult(intent, Constants.REQUEST_CODE_COPY_TO_DOWNLOADS);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6353, "A problem occurred showing a file in the file explorer.", ex, AlertHandler.ERR_GENERIC_ERROR);
            }
        }

        /// <summary>
        /// Builds the attachment's full path in the attachments folder and hands the file to
        /// FileOpen.openFile. Errors are reported.
        /// </summary>
        private void Open()
        {
            try
            {
                int sourceIndex = this.m_selectedIndex;

                if (sourceIndex >= 0 && sourceIndex < m_listView.Adapter.Count)
                {
                    Attachment attachment = ((AttachmentsListViewAdapter)m_listView.Adapter)[sourceIndex];

                    //Open
                    Java.IO.File file = new Java.IO.File(TSetupBase.Dirs.AttachmentsFolder_ + attachment.FileName);
                    FileOpen.openFile(this, file);
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5888, "A problem occurred opening an attachment", ex, AlertHandler.ERR_DATA_ERROR);
            }
        }

        /// <summary>
        /// The handler given to the dialog calls Remove, which works on m_selectedIndex as it stood
        /// when the dialog opened.
        /// </summary>
        private void AskUserAboutRemovingFile()
        {
            Aldator.Common.AndroidDialogBox.ShowDialogBox(this, "Delete attachment?", "Are you sure you want to delete this attachment?", "Yes", "No", UserChoseToRemoveFile);
        }

        void UserChoseToRemoveFile(object sender, DialogClickEventArgs e)
        {
            Remove();
        }

        /// <summary>
        /// Marks the data changed first, so closing also saves. Deletes the file if it exists,
        /// removes entries with that file name from both lists, deletes the database row, saves
        /// jobs that were not created on the handheld, and rebuilds the list.
        /// </summary>
        private void Remove()
        {
            try
            {
                int sourceIndex = this.m_selectedIndex;

                if (sourceIndex >= 0 && sourceIndex < m_listView.Adapter.Count)
                {
                    m_dataChanged = true;
                    
                    Attachment attachment = ((AttachmentsListViewAdapter)m_listView.Adapter)[sourceIndex];

                    Log.WriteLog("Removing attachment [" + attachment.FileName + "]", ELogType.lgtCrash);

                    string filepath = TSetupBase.Dirs.AttachmentsFolder_ + attachment.FileName;

                    if (System.IO.File.Exists(filepath))
                    {
                        System.IO.File.Delete(filepath);
                    }

                    Attachment att = m_data.SingleOrDefault(a => a.FileName == attachment.FileName);

                    if (att != null)
                    {
                        m_data.Remove(att);
                    }

                    if (m_dataNonJob != null)
                    {
                        att = m_dataNonJob.SingleOrDefault(a => a.FileName == attachment.FileName);

                        if (att != null)
                        {
                            m_dataNonJob.Remove(att);
                        }
                    }

                    AttachmentsDBManager.DeleteAttachment(attachment.FileName);

                    if (m_job != null && !m_job.IsHandHeldCreated)
                    {
                        m_job.SaveJobToDatabase();
                    }

                    PopulateData();
                }

            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(5488, "A problem occurred removing an attachment", ex, AlertHandler.ERR_DATA_ERROR);
            }
        }

        /// <summary>
        /// RunOnClose runs after the base handler but within the same call, so the save and the
        /// ObjectStorer handoff happen before Finish.
        /// </summary>
        public override void OnBackPressed()
        {
            base.OnBackPressed();
            RunOnClose();

            //close the activity
            Finish();
        }

        /// <summary>
        /// Saves the job if needed. With no job, it stores m_data and publishes the key through
        /// DataGUID for the caller. It then removes the incoming guid entry, so the old stored list
        /// is not left behind.
        /// </summary>
        private void RunOnClose()
        {
            SaveIfChanged();

            if (m_job == null)
            {
                DataGUID = ObjectStorer.AddData(m_data);
            }

            if (m_guid != null)
            {
                ObjectStorer.RemoveData(m_guid);
            }
        }

        /// <summary>
        /// Opens the sketch screen with the job id (-1 without a job) and an empty file name. The
        /// result goes to ProcessPhotoSketchResult.
        /// </summary>
        public void AddSketch()
        {
            Intent intent = new Intent();
            intent.SetClass(this, typeof(SketchActivity));

            Bundle bundle = new Bundle();
            bundle.PutInt("jobid", m_job == null ? -1 : m_job.JobID);
            bundle.PutString("filename", "");
            intent.PutExtras(bundle);
            this.StartActivityForResult(intent, Constants.REQUEST_CODE_SKETCH);
        }

        /// <summary>
        /// Records the request code first, so a retry after the permission rationale reaches this
        /// method again. It needs both camera and record-audio permission. The two-video limit is
        /// counted from the adapter.
        /// </summary>
        private void AddVideo()
        {
            m_lastClickedPermission = VIDEO_PERM_REQUEST;

            if (PermissionManager.CheckPermission(this, Android.Manifest.Permission.Camera, VIDEO_PERM_REQUEST) && PermissionManager.CheckPermission(this, Android.Manifest.Permission.RecordAudio, VIDEO_PERM_REQUEST))
            {
                if (CustomAdapter.GetNumberVideos() >= 2)
                {
                    Toast.MakeText(this, "Only two videos per job are allowed", ToastLength.Long).Show();
                    return;
                }

                Intent takeVideoIntent = new Intent(MediaStore.ActionVideoCapture);

                if (takeVideoIntent.ResolveActivity(PackageManager) != null)
                {
                    Android.Net.Uri contentLocation = null;

                    try
                    {
                        // The FileProvider authority is the package name plus ".provider". The
                        // capture app gets a content URI with read and write grants, not a raw
                        // path.
                        string authority = this.PackageName + ".provider";

                        filePath = null;
                        string newPath = TSetupBase.Dirs.AttachmentsFolder_;
                        // filePath has to be set before the capture app starts, because
                        // ProcessAddVideoResult reads it when the result comes back.
                        filePath = newPath + Aldator.Common.IOFuncs.GetUniqueFileName("video.mp4", m_job == null ? -1 : m_job.JobID);

                        contentLocation = Android.Support.V4.Content.FileProvider.GetUriForFile(this, authority, new Java.IO.File(filePath));
                    }
                    catch (Exception)
                    {
                        Log.WriteLog("A problem occurred loading the supported extensions", ELogType.lgtError);
                    }

                    // The length limit comes from the "AddVideo" setting "MaxVideoLengthSecs" and
                    // falls back to a constant. The user is told about it only when it is
                    // positive.
                    int maxDuration = Aldator.Connect.Common.Settings.GetSettings("AddVideo").GetSettingValueInt("MaxVideoLengthSecs", Constants.DEFAULT_VIDEO_RECORD_DURATION);

                    if (maxDuration > 0)
                    {
                        Toast.MakeText(this, "The length of video recordings is limited to " + maxDuration.ToString() + " seconds", ToastLength.Long).Show();
                    }

                    takeVideoIntent.PutExtra(MediaStore.ExtraOutput, contentLocation);
                    takeVideoIntent.PutExtra(MediaStore.ExtraDurationLimit, maxDuration);
                    takeVideoIntent.SetFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.GrantWriteUriPermission);
                    StartActivityForResult(takeVideoIntent, Constants.REQUEST_CODE_ADD_VIDEO);
                }
                else
                {
                    Toast.MakeText(this, "No video available", ToastLength.Long).Show();
                }
            }
        }

        /// <summary>
        /// Needs record-audio permission. Starts the recorder with the job id (-1 without a job),
        /// and the result goes to ProcessAddAudioResult.
        /// </summary>
        private void AddAudio()
        {
            m_lastClickedPermission = AUDIO_PERM_REQUEST;

            if (PermissionManager.CheckPermission(this, Android.Manifest.Permission.RecordAudio, AUDIO_PERM_REQUEST))
            {
                Intent intent = new Intent();
                intent.SetClass(this, typeof(RecordAudio));

                Bundle bundle = new Bundle();
                bundle.PutInt("jobid", m_job == null ? -1 : m_job.JobID);
                intent.PutExtras(bundle);
                this.StartActivityForResult(intent, Constants.REQUEST_CODE_ADD_AUDIO);
            }
        }

        /// <summary>
        /// Passes the existing image's width, height and full path so the sketch screen opens on
        /// that file. The result clears the cached thumbnails in ProcessEditSketchResult.
        /// </summary>
        private void EditSketch()
        {
            int sourceIndex = this.m_selectedIndex;

            if (sourceIndex >= 0 && sourceIndex < m_listView.Adapter.Count)
            {
                Attachment attachment = ((AttachmentsListViewAdapter)m_listView.Adapter)[sourceIndex];

                int width = 0, height = 0;
                Aldator.Common.VIEWFuncs.GetImageDimensions(TSetupBase.Dirs.AttachmentsFolder_ + attachment.FileName, out width, out height);

                Intent intent = new Intent();
                intent.SetClass(this, typeof(SketchActivity));

                Bundle bundle = new Bundle();
                bundle.PutInt("width", width);
                bundle.PutInt("height", height);
                bundle.PutInt("jobid", m_job == null ? -1 : m_job.JobID);
                bundle.PutString("filename", TSetupBase.Dirs.AttachmentsFolder_ + attachment.FileName);
                intent.PutExtras(bundle);
                this.StartActivityForResult(intent, Constants.REQUEST_CODE_EDIT_SKETCH);
            }
        }

        /// <summary>
        /// Same as EditSketch but flagged "isphoto" and sent under the edit-photo request code. The
        /// result is saved as a new sketch attachment by ProcessPhotoSketchResult.
        /// </summary>
        private void DrawOnPhoto()
        {
            int sourceIndex = this.m_selectedIndex;

            if (sourceIndex >= 0 && sourceIndex < m_listView.Adapter.Count)
            {
                Attachment attachment = ((AttachmentsListViewAdapter)m_listView.Adapter)[sourceIndex];

                int width = 0, height = 0;
                Aldator.Common.VIEWFuncs.GetImageDimensions(TSetupBase.Dirs.AttachmentsFolder_ + attachment.FileName, out width, out height);

                Intent intent = new Intent();
                intent.SetClass(this, typeof(SketchActivity));

                Bundle bundle = new Bundle();
                bundle.PutInt("width", width);
                bundle.PutInt("height", height);
                bundle.PutInt("jobid", m_job == null ? -1 : m_job.JobID);
                bundle.PutString("filename", TSetupBase.Dirs.AttachmentsFolder_ + attachment.FileName);
                bundle.PutBoolean("isphoto", true);
                intent.PutExtras(bundle);
                this.StartActivityForResult(intent, Constants.REQUEST_CODE_EDIT_PHOTO);
            }
        }

        /// <summary>
        /// Needs camera permission. Opens the in-app camera with barcode mode off, and the result,
        /// with its GPS reading, goes to ProcessAddFromTemplateResult.
        /// </summary>
        public void AddPhoto()
        {
            m_lastClickedPermission = CAMERA_PERM_REQUEST;

            if (PermissionManager.CheckPermission(this, Android.Manifest.Permission.Camera, CAMERA_PERM_REQUEST))
            {
                Intent intent = new Intent();
                intent.SetClass(this, typeof(CameraAppActivity));

                Bundle bundle = new Bundle();
                bundle.PutInt("jobid", m_job == null ? -1 : m_job.JobID);
                bundle.PutBoolean("barcodemode", false);
                intent.PutExtras(bundle);
                StartActivityForResult(intent, Constants.REQUEST_CODE_ADD_FROM_TEMPLATE);
            }
        }

        /// <summary>
        /// After the user accepts the permission rationale, runs the last add action again, which
        /// repeats its permission check.
        /// </summary>
        public override void RationaleOKClick(object sender, EventArgs e)
        {
            base.RationaleOKClick(sender, e);

            RetryAction(m_lastClickedPermission);
        }

        //Action to take when request has been granted/denied.
        public override void RetryAction(int requestCode)
        {
            // Maps each request code back to its add action. Unknown codes are ignored.
            switch (requestCode)
            {
                case CAMERA_PERM_REQUEST:
                    //Camera
                    this.AddPhoto();
                    break;
                case AUDIO_PERM_REQUEST:
                    //Audio
                    this.AddAudio();
                    break;
                case VIDEO_PERM_REQUEST:
                    //Video
                    this.AddVideo();
                    break;
                default:
                    //Do Nothing.
                    break;
            }

        }

        /// <summary>
        /// Saves only when something changed and the job was not created on the handheld.
        /// </summary>
        private void SaveIfChanged()
        {
            if (m_dataChanged && m_job != null && !m_job.IsHandHeldCreated)
            {
                m_job.SaveJobToDatabase();
            }
        }

        /// <summary>
        /// Shows the certificate popup and starts a certificate-only fetch on a new thread. The
        /// options are not global, with NoJobs 0 and Certificates true. It needs m_job, which the
        /// menu rules only allow when a job is loaded. AttachmentsFromServerFinished closes the
        /// popup.
        /// </summary>
        private void GetCertificatesFromServer()
        {
            m_certPopUp = new GetCertificates(m_job.JobID, this, m_listView, this);
            m_certPopUp.Display();

            AdvancedAttachmentOptions opts = new AdvancedAttachmentOptions();
            opts.Global = false;
            opts.NoJobs = 0;
            opts.Certificates = true;
            m_attachmentGetter = new GetAttachmentsFromServer(m_job, m_controlName, this, opts, true);

            Thread thread = new Thread(new ThreadStart(m_attachmentGetter.Go));
            thread.Start();
        }

        /// <summary>
        /// Sets Cancel on the fetch that is running, if there is one.
        /// </summary>
        public void Cancel()
        {
            if (m_attachmentGetter != null)
            {
                m_attachmentGetter.Cancel = true;
            }
        }

        /// <summary>
        /// A missing job stops the fetch with a toast. Otherwise the fetch runs Go on a new thread
        /// with this activity as its callback.
        /// </summary>
        private void GetAttachmentsFromServer()
        {
            if (m_job == null)
            {
                Toast.MakeText(this, "A problem occurred, please contact support", ToastLength.Short).Show();
                Log.WriteLog("Aborting GetAttachmentsFromServer as the job was null", ELogType.lgtError);
                return;
            }

            m_attachmentGetter = new GetAttachmentsFromServer(m_job, m_controlName, this);

            Thread thread = new Thread(new ThreadStart(m_attachmentGetter.Go));
            thread.Start();
        }

        /// <summary>
        /// Same as the plain fetch, but passes the options chosen on the advanced screen.
        /// </summary>
        private void GetAttachmentsFromServer(AdvancedAttachmentOptions attachmentOptions)
        {
            if (m_job == null)
            {
                Toast.MakeText(this, "A problem occurred, please contact support", ToastLength.Short).Show();
                Log.WriteLog("Aborting GetAttachmentsFromServer as the job was null", ELogType.lgtError);
                return;
            }

            m_attachmentGetter = new GetAttachmentsFromServer(m_job, m_controlName, this, attachmentOptions);

            Thread thread = new Thread(new ThreadStart(m_attachmentGetter.Go));
            thread.Start();
        }

        /// <summary>
        /// Opens the options screen with the template name. Its result comes back through
        /// ProcessGetAttachmentsAdvancedResult.
        /// </summary>
        private void GetAttachmentsFromServerAdvanced()
        {
            Intent intent = new Intent();
            intent.SetClass(this, typeof(GetAttachmentsOptions));

            Bundle bundle = new Bundle();
            bundle.PutString("template", m_templateName);

            intent.PutExtras(bundle);
            this.StartActivityForResult(intent, Constants.REQUEST_CODE_GET_ATTACHMENTS_ADVANCED);
        }

        /// <summary>
        /// The callback is posted to the UI thread because it may arrive from the fetch thread. It
        /// always closes the certificate popup. Only when new data arrived does it reload m_data
        /// from the job, rebuild the list and drop the getter.
        /// </summary>
        public void AttachmentsFromServerFinished()
        {
            Aldator.Common.ActivitySupport.RunOnActivityThread(this, () => 
            {
                if (m_certPopUp != null)
                {
                    m_certPopUp.Close();
                    m_certPopUp = null;
                }

                if (m_attachmentGetter != null && m_attachmentGetter.HasNewDataArrivedFromServer)
                {
                    m_data = m_job.Attachments;

                    PopulateData();

                    m_attachmentGetter = null;
                }
            }
            );
        }

        /// <summary>
        /// Lets the adapter release its resources once the activity is destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (CustomAdapter != null)
            {
                CustomAdapter.ClearResources();
            }
        }
    }
}
