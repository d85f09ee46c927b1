/*
 * Keeps one container per job ID, holding that job's loaded Job object and the form and layout
 * instances built for it, so they can be found again when the job is reopened.
 * JobTemplateFormDataContainerList is the lookup and registry over these containers: it finds,
 * adds and removes containers by job ID. It can also create a container and load the job from the
 * database on demand. Its lookups use SingleOrDefault, so each job ID is expected to appear at
 * most once. AddItemForGivenJobIfNotPresent keeps to that rule by checking for an existing
 * container before adding one.
 */
using System.Collections.Generic;
using System.Linq;
using Aldator.Common;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.ConnectMobile4.Templates.TemplateForms;
using Aldator.ConnectMobile4.Support;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Android.Widget;
using Aldator.Connect.Common;
using Android.App;
using Android.Views;
using static Aldator.ConnectMobile4.Support.ViewSupport;
using static Aldator.Common.VIEWFuncs;
using static Aldator.Connect.JobLibrary.TemplateProcessing.TemplateForm;
using Android.Graphics;
using static Aldator.Common.TConverting;

namespace Aldator.ConnectMobile4.Templates
{
    public class JobTemplateFormDataContainerList : List<JobTemplateFormDataContainer>
    {
        public JobTemplateFormDataContainerList()
        {
        }

        public List<JobTemplateFormDataContainer> GetNonHHCreatedJobData()
        {
            // Containers whose job has not been loaded yet (LoadedJob is null) are left out, along
            // with handheld-created jobs.
            return this.Where(j => j.LoadedJob != null && j.LoadedJob.IsHandHeldCreated == false).ToList();
        }

        public JobTemplateFormDataContainer GetDataForGivenJob(int jobId)
        {
            return this.GetDataForGivenJob(jobId, false);
        }

        public JobTemplateFormDataContainer GetDataForGivenJob(int jobId, bool reloadJobObjectIfMissing)
        {
            // SingleOrDefault throws if two containers share a job ID, which is why additions go
            // through AddItemForGivenJobIfNotPresent.
            var container = this.SingleOrDefault(d => d.JobId == jobId);
            if (container == null)
            {
                if (reloadJobObjectIfMissing)
                {
                    this.AddItemForGivenJobIfNotPresent(jobId);
                    container = this.SingleOrDefault(d => d.JobId == jobId);
                    // A container created by this reload path starts with the travel-event flag
                    // off, unlike one built through the constructor, where it defaults to true.
                    container.SendJobOpenedTravelEvent = false;
                    container.LoadedJob = new Connect.JobLibrary.JobData.Job();
                    // The job is loaded straight from the database into a new Job object, so the
                    // returned container always has LoadedJob set.
                    container.LoadedJob.LoadDataFromDataBase(jobId);                    
                }
            }
            return container;
        }

        public bool IsDataForGivenJobPresent(int jobId)
        {
            return this.GetDataForGivenJob(jobId) != null;
        }

        public void RemoveDataForGivenJob(int jobId)
        {
            Log.WriteLog("Trying to remove data from template form container for jobid [" + jobId.ToString() + "]", ELogType.Debug);
            foreach (JobTemplateFormDataContainer tlfc in this)
            {
                if (tlfc.JobId == jobId)
                {
                    // The loop stops right after Remove, because continuing to enumerate a List
                    // that has been changed would throw. Only the first matching container is
                    // removed.
                    this.Remove(tlfc);
                    Log.WriteLog("Data in template form container for jobid [" + jobId.ToString() + "] was removed", ELogType.Debug);
                    break;
                }
            }
        }

        public void AddItemForGivenJobIfNotPresent(int jobId)
        {
            // Adding only when the lookup returns null keeps job IDs unique in the list.
            if (this.GetDataForGivenJob(jobId) == null)
            {
                Log.WriteLog("Data in template form container for jobid [" + jobId.ToString() + "] was added", ELogType.Debug);
                this.Add(new JobTemplateFormDataContainer(jobId));
            }
        }
    }

    /// <summary>
    /// Per-job state: the Job loaded for the job ID, and the template form and linear layouts built
    /// from it, so a reopened job can reuse them.
    /// </summary>
    public class JobTemplateFormDataContainer
    {        
        private int m_jobId = -1;
        /// <summary>
        /// Defaults to true for new containers; only the reload path in GetDataForGivenJob sets it
        /// to false.
        /// </summary>
        private bool m_sendJobOpenedTravelEvent = true;
        private Connect.JobLibrary.JobData.Job m_loadedJob = null;
        public JobTemplateForm m_JobTemplateFormInstance = null;        
        private List<LinearLayoutAndTitle> m_linearLayoutsInstance = null;
        /// <summary>
        /// Starts true for each new container and changes only when a caller sets IsInitialLoad.
        /// </summary>
        private bool m_isInitialLoad = true;

        public JobTemplateFormDataContainer(int jobId)
        {
            this.m_jobId = jobId;
        }

        public int JobId
        {
            get { return this.m_jobId; }
        }

        public bool SendJobOpenedTravelEvent
        {
            get { return m_sendJobOpenedTravelEvent; }
            set { m_sendJobOpenedTravelEvent = value; }
        }

        public Connect.JobLibrary.JobData.Job LoadedJob
        {
            get { return m_loadedJob; }
            set { this.m_loadedJob = value; }
        }

        public Connect.JobLibrary.TemplateProcessing.TemplateForm TemplateForm
        {
            get
            {
                // Reads through LoadedJob, so LoadedJob must be set before this property is used.
                return this.LoadedJob.TemplateForm;
            }
        }

        public bool IsInitialLoad
        {
            get
            {
                return this.m_isInitialLoad;        
            }
            set
            {
                this.m_isInitialLoad = value;
            }
        }

        public JobTemplateForm JobTemplateFormInstance
        {
            get
            {
                return this.m_JobTemplateFormInstance;
            }
            set
            {
                this.m_JobTemplateFormInstance = value;
            }
        }

        public List<LinearLayoutAndTitle> LinearLayoutsInstance
        {
            get
            {
                return this.m_linearLayoutsInstance;
            }
            set
            {
                this.m_linearLayoutsInstance = value;
            }
        }

        public bool HasBeenDeleted { get; internal set; }
    }
}
