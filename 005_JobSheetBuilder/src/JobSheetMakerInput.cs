/*
 * Bundles the XML, template items, identifiers and notes needed to build one job sheet, and groups
 * such bundles in a list that can find a customer template item. Each input keeps its own copy of
 * the notes, sorted newest first. The list checks its inputs in order and stops at the first one
 * that holds a customer item.
 */
using JobSheetBuilder.TemplateWrapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace JobSheetBuilder
{
    //Container Class to Hold Info Required to Populate an XML Job Sheet
    public class JobSheetMakerInput
    {
        /// <summary>
        /// Backs IsHandheldJob, so a new input counts as not handheld until the setter is called.
        /// </summary>
        bool m_isHandheldJob = false;

        public XElement JobXML { get; private set; }
        public TemplateWrapperItemList TemplateData { get; private set; }
        public string JobType { get; private set; }
        public string DisplayJobType { get; private set; }
        public string JobNumber { get; private set; }
        public int ProjectStrandID { get; private set; }

        public int CurrentIterationID { get; set; }

        public NotesObjectList JobNotes { get; private set; }

        public bool IncludeTitle { get; set; }

        public string Status { get; set; }

        public bool IsHandheldJob
        {
            get { return m_isHandheldJob; }
            set { m_isHandheldJob = value; }
        }

        public JobSheetMakerInput(XElement jobXML, TemplateWrapperItemList templateData,
            string jobType, string displayJobType,
                string jobNumber, int projectStrandID, NotesObjectList jobNotes, int currentIterationID)
        {
            JobXML = jobXML;
            TemplateData = templateData;
            JobType = jobType;
            DisplayJobType = displayJobType;
            JobNumber = jobNumber;
            ProjectStrandID = projectStrandID;
            CurrentIterationID = currentIterationID;
            IncludeTitle = false;

            // A null notes argument leaves JobNotes null rather than empty; otherwise the notes
            // are copied into a new list ordered by EnteredDT, latest first.
            if (jobNotes != null)
            {
                JobNotes = new NotesObjectList(jobNotes.OrderByDescending(j => j.EnteredDT));
            }
        }
    }

    public class JobSheetMakerInputList : List<JobSheetMakerInput>
    {
        public JobSheetMakerInputList() { }
        public JobSheetMakerInputList(IEnumerable<JobSheetMakerInput> seed) : base(seed) { }

        public ITemplateWrapperItem GetCustomerWrapper()
        {
            ITemplateWrapperItem custWrapper = null;

            //return the first wrapper that is of type "Customer"
            foreach (var j in this)
            {
                // Type is lowercased before comparing, so "Customer" matches; SingleOrDefault
                // throws if one input holds two or more customer items.
                custWrapper = j.TemplateData.SingleOrDefault(t => t.Type.ToLower() == "customer");
                if (custWrapper != null)
                {
                    break;
                }
            }

            // Null when the list is empty or no input has a customer item.
            return custWrapper;
        }
    }
}
