/*
 * Blanks the stored values of numeric edit fields whose handheld edit mode is forced, then writes
 * each changed job XML back to the system database. ResetTemplateFieldsForJobs builds a static
 * per-template cache of field names once for the distinct templates in the batch. It then walks
 * the jobs, reporting progress every tenth job, and clears the cache in its finally block.
 * ResetTemplateFieldsForJob reads that cache, so it only works while a batch call is running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.Common.DataStorage;
using System.Xml;
using Aldator.Common;

namespace Aldator.Connect.JobLibrary.JobData
{
    public class ClearDefaultTemplateFieldsInput
    {
        public int JobID { get; set; }

        public string Template { get; set; }
    }

    public static class ClearDefaultTemplateFields
    {
        

        /// <summary>
        /// Maps a template name to the names of its forced DECIMAL, FLOAT or LONG edit fields, and
        /// is null outside a ResetTemplateFieldsForJobs call.
        /// </summary>
        static Dictionary<string, List<string>> m_cache;
       

        private static void LoadTemplateFormCache(List<string> jobTypes)
        {
            // The dictionary is replaced on each load rather than merged, so entries from an
            // earlier batch are not carried over.
            m_cache = new Dictionary<string, List<string>>();
            foreach (string jobType in jobTypes)
            {
               AddTemplateToCache(jobType);
            }
        }

        private static void AddTemplateToCache(string jobType)
        {
            XmlDocument templateXml = TemplateList.GetTemplateXMLFromDatabase(jobType);

            var form = new TemplateForm(null, true, null);
            form.LoadXml(templateXml, AppStorage.GetAppStorageInstance().ContextManager.CurrentContext, true);
            var result = form.FindTemplateControls(typeof(TemplateEditText));
            List<string> res = new List<string>();
            foreach (TemplateEditText control in result)
            {
                if (control.HandHeldEditMode == EHandHeldEditMode.forced)
                {
                    if (control.ValueType == EValueType.DECIMAL || control.ValueType == EValueType.FLOAT || control.ValueType == EValueType.LONG)
                    {
                        res.Add(control.Name);
                    }
                }
            }
            // Dictionary.Add throws on a duplicate key, which is why the caller passes the
            // template names through Distinct first.
            m_cache.Add(jobType, res);
        }

        public static void ResetTemplateFieldsForJobs(List<ClearDefaultTemplateFieldsInput> inputData, Action<string> update = null)
        {
            try
            {

                // An empty batch returns before the cache is built; the finally block still runs
                // but finds m_cache already null.
                if (inputData.Count == 0) return;

                LoadTemplateFormCache(inputData.Select(t => t.Template).Distinct().ToList());

                DateTime startTimeOfCalc = DateTime.Now;
                
                for (int i = 0; i < inputData.Count; i++)
                {
                    int updateCounter = i + 1;
                    // Progress is reported only on every tenth job: with 25 jobs, messages go out
                    // for jobs 10 and 20 and none for the last five.
                    if (updateCounter % 10 == 0)
                    {
                        if (update != null)
                        {
                            update.Invoke("Updating " + JobNameManager.SingularName.ToLower()  + " " + updateCounter + " of " + inputData.Count);
                        }
                        else
                        {
                            Processing.Update("Updating " + JobNameManager.SingularName.ToLower() + " " + updateCounter + " of " + inputData.Count);
                        }
                    }
                    ResetTemplateFieldsForJob(inputData[i]);


                }

                double timeTaken = (DateTime.Now - startTimeOfCalc).TotalSeconds;
                Log.WriteLog("ResetTemplateFieldsForJobs for jobs took " + timeTaken.ToString("0.0") + " seconds", ELogType.DEBUG);
            }
            finally
            {
                // Dropping the cache frees the field lists and makes the next batch reload every
                // template from the database.
                if (m_cache != null) m_cache = null;
            }
        }

        private static void ResetTemplateFieldsForJob(ClearDefaultTemplateFieldsInput inputData)
        {
            try
            {
                // Throws KeyNotFoundException if the template was not cached; the catch below
                // turns that into an alert for this job only, so the batch goes on.
                List<string> fieldsToReset = m_cache[inputData.Template];

                string jobXml = JobList.GetJobXMLDataFromDatabase(inputData.JobID);

                XmlDocument x = new XmlDocument();
                x.InnerXml = jobXml;

                XmlNode jobNode = XMLFuncs.FindNodeNonRecursive("job", x.ChildNodes, true);
                
                bool updateFlag = false;

                if (jobNode != null)
                {
                    XmlNode dataNode = XMLFuncs.FindNodeNonRecursive("data", jobNode);
                    // Job XML may keep its values under either a data or a jobdata element, and
                    // data is tried first.
                    if (dataNode == null) dataNode = XMLFuncs.FindNodeNonRecursive("jobdata", jobNode); 
                    if (dataNode != null)
                    {
                        foreach (string control in fieldsToReset)
                        {
                            XmlNode controlNode = XMLFuncs.FindNodeNonRecursive(control, dataNode);
                            if (controlNode != null)
                            {
                                // Only fields that are present in the job are touched; the element
                                // is kept but emptied.
                                controlNode.InnerText = "";
                                updateFlag = true;
                            }
                        }
                    }
                }

                // The database is written only when at least one field was cleared, so unchanged
                // jobs cost no update.
                if (updateFlag)
                {
                    string sql = "UPDATE jobs SET jobxml = '" + DatabaseSQLite.Sanitize(x.OuterXml) + "' WHERE id = " + DatabaseSQLite.Sanitize(inputData.JobID);
                    DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
                }
            } catch (Exception ex)
            {
                AlertHandler.SendAlert(6298, "A problem occurred resetting the template fields for job [" + inputData.JobID + "]",ex,EAlertSeverity.WARNING);
            }
        }
    }
}
