/*
 * Pairs each item of a job sheet template with the piece of job XML it displays, building the
 * ordered list that a sheet maker renders. For normal jobs, the children of the data or jobdata
 * element are indexed by name and type attribute and looked up for each template item. A notes
 * entry, a job history entry and, outside lite mode, stock ordered and stock used entries are then
 * appended when they are enabled. Handheld jobs skip the XML and carry each visible template
 * item's own text instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using JobSheetBuilder.TemplateWrapper;

namespace JobSheetBuilder
{
    public class MatchedTemplateData
    {

        /// <summary>
        /// Null for labels, for the notes entry, for handheld entries, and for history when neither
        /// history element exists.
        /// </summary>
        public XElement JobData;
        public ITemplateWrapperItem TemplateWrapper;
        /// <summary>
        /// Set only by MatchDataHandHeldJob, from the template item's TemplateText.
        /// </summary>
        public string HandheldJobData;
        /// <summary>
        /// Set only on the entry built for the connectnotes template item.
        /// </summary>
        public NotesObjectList JobNotes;

        /// <summary>
        /// Result order follows the template, with the notes entry last. Customer items are
        /// dropped, labels are always kept with no data, and every other item is kept only when
        /// FindJobItem finds a job element for it.
        /// </summary>
        public static List<MatchedTemplateData> MatchDataDataEL(XElement dataElement, NotesObjectList jobNotes, TemplateWrapperItemList templateData, ExtendedJobSheet extendedJobSheet)
        {
            List<MatchedTemplateData> matchedData = new List<MatchedTemplateData>();

            List<XElement> al = dataElement.Elements().ToList();
            ITemplateWrapperItem item;
            MatchedTemplateData matchedItem;
            bool notesAdded = false;

            List<JobXmlNodeData> jobXMLData = GetJobXMLNodeData(al);
            JobXmlNodeData jobItem;

            //Iterate through all job template data .... i.e driven from the sheet being used for the job
            foreach (ITemplateWrapperItem ti in templateData)
            {
                if (ti.Type == "customer") continue;

                switch (ti.Type)
                {
                    case "label":
                        matchedItem = new MatchedTemplateData() { JobData = null, TemplateWrapper = ti };
                        matchedData.Add(matchedItem);
                        break;

                    default:
                        jobItem = FindJobItem(jobXMLData, ti);
                        if (jobItem != null)
                        {
                            matchedItem = new MatchedTemplateData() { JobData = jobItem.XMLData, TemplateWrapper = ti };
                            matchedData.Add(matchedItem);
                        }
                        break;
                }
            }

            if (!notesAdded)
            {
                if (jobNotes != null && jobNotes.Count > 0)
                {
                    //Link this in the same place as the notes ITemplateWrapperItem
                    List<ITemplateWrapperItem> noteTemplatesWrapperItems = templateData.FindItems("connectnotes");
                    if (noteTemplatesWrapperItems.Count > 0)
                    {
                        item = noteTemplatesWrapperItems[0];
                        matchedItem = new MatchedTemplateData() { JobData = null, TemplateWrapper = item };
                        matchedData.Add(matchedItem);

                        //Need these separate, else will just have a generic XML of the JobNotes 
                        matchedItem.JobNotes = jobNotes;
                        notesAdded = true;
                    }
                }
            }
            return matchedData;
        }

        /// <summary>
        /// Handheld jobs return straight from MatchDataHandHeldJob, so they get no notes, history
        /// or stock entries. Otherwise the job XML must have a data or jobdata child. It must also
        /// have a jobsheetdata child whenever history, or stock outside lite mode, is enabled by
        /// the Items text.
        /// </summary>
        public static List<MatchedTemplateData> MatchData(XElement jobXML, NotesObjectList jobNotes, TemplateWrapperItemList templateData, ExtendedJobSheet extendedJobSheet, bool isHandheldJob)
        {
            if (isHandheldJob)
            {
                return MatchDataHandHeldJob(templateData, extendedJobSheet);
            }
            var data = jobXML.Element("data");
            if (data == null) 
            {
                data = jobXML.Element("jobdata");
            }

            List<MatchedTemplateData> matchedData = MatchDataDataEL(data, jobNotes, templateData, extendedJobSheet);

            //Job History is not a TWI (template wrapper item) and will not be matched
            if (IsJobHistorySupported(extendedJobSheet))
            {
                AddJobHistory(jobXML, extendedJobSheet, matchedData);
            }

            // Stock entries are left out entirely in lite mode, whatever the Items text says.
            if (!JobSheetMaker.IsCallingSystemLite())
            {
                if (IsStockOrderedSupported(extendedJobSheet))
                {
                    AddStockOrdered(jobXML, extendedJobSheet, matchedData);
                }
                if (IsStockUsedSupported(extendedJobSheet))
                {
                    AddStockUsed(jobXML, extendedJobSheet, matchedData);
                }
            }
            return matchedData;
        }

        /// <summary>
        /// Compares name and type case-insensitively. SingleOrDefault throws if two job elements
        /// share both, so that pair must be unique. In lite mode, a custom item named survey always
        /// maps to the tasks element of type tasklist, replacing any direct match. A tasklist with
        /// no match falls back to the element named tasks, and an assetslistview with no match
        /// falls back to the same name with type assetlist.
        /// </summary>
        private static JobXmlNodeData FindJobItem(List<JobXmlNodeData> jobXMLData, ITemplateWrapperItem templateItem)
        {
            JobXmlNodeData item = null;
            string searchType = templateItem.Type;

            item = jobXMLData.SingleOrDefault(i => i.Name.ToLower() == templateItem.Name.ToLower() && i.Type.ToLower() == searchType.ToLower());
            if (JobSheetMaker.IsCallingSystemLite())
            {
                if (searchType == "custom" && templateItem.Name.ToLower() == "survey")
                {
                    item = jobXMLData.SingleOrDefault(i => i.Name.ToLower() == "tasks" && i.Type.ToLower() == "tasklist");
                }
                else if (item == null && searchType == "tasklist")
                {
                    item = jobXMLData.SingleOrDefault(i => i.Name.ToLower() == "tasks" && i.Type.ToLower() == searchType.ToLower());
                }
                else if (item == null && searchType == "assetslistview")
                {
                    item = jobXMLData.SingleOrDefault(i => i.Name.ToLower() == templateItem.Name.ToLower() && i.Type.ToLower() == "assetlist");
                }
            }
            // This last fallback applies in both modes: a textbox with no match takes a hyperlink
            // element of the same name, so textbox Website finds a Website element typed
            // hyperlink.
            if (item == null && searchType == "textbox")
            {
                searchType = "hyperlink";
                item = jobXMLData.SingleOrDefault(i => i.Name.ToLower() == templateItem.Name.ToLower() && i.Type.ToLower() == searchType.ToLower());
            }

            return item;
        }

        /// <summary>
        /// Keeps each child element itself alongside its name and type so a match can hand the
        /// element straight to the sheet.
        /// </summary>
        private static List<JobXmlNodeData> GetJobXMLNodeData(IEnumerable<XElement> childElements)
        {
            List<JobXmlNodeData> retvalue = new List<JobXmlNodeData>();

            string nodeName;
            string type;
            foreach (var xmlElement in childElements)
            {
                nodeName = xmlElement.Name.LocalName;
                var attribute = xmlElement.Attribute("type");
                // The attribute's Value is read without a null check, so a child lacking a type
                // attribute throws a NullReferenceException.
                type = xmlElement.Attribute("type").Value;

                retvalue.Add(new JobXmlNodeData() { Name = nodeName, Type = type, XMLData = xmlElement });
            }
            return retvalue;
        }

        /// <summary>
        /// Adds a Stock Used entry, placed by StockUsedJobSheetOrder, only when jobsheetdata has a
        /// stockused child; a missing jobsheetdata element throws.
        /// </summary>
        static void AddStockUsed(XElement jobXML, ExtendedJobSheet extendedJobSheet, List<MatchedTemplateData> matchedData)
        {
            MatchedTemplateData item = new MatchedTemplateData();
            item.TemplateWrapper = new TemplateWrapperItem("stockused", "stockused", "Stock", extendedJobSheet.Displayonjobsheet, "Stock Used", extendedJobSheet.StockUsedJobSheetOrder, null, null, null, null, null);

            XElement stockUsed = jobXML.Element("jobsheetdata").Element("stockused");
            if (stockUsed != null)
            {
                string stockUsedVal = stockUsed.Value;
                item.JobData = stockUsed;
                matchedData.Add(item);
            }
        }

        /// <summary>
        /// Follows the same pattern as AddStockUsed, for the stockordered element and
        /// StockOrderedJobSheetOrder.
        /// </summary>
        static void AddStockOrdered(System.Xml.Linq.XElement jobXML, ExtendedJobSheet extendedJobSheet, List<MatchedTemplateData> matchedData)
        {
            MatchedTemplateData item = new MatchedTemplateData();
            item.TemplateWrapper = new TemplateWrapperItem("stockordered", "stockordered", "Stock", extendedJobSheet.Displayonjobsheet, "Stock Ordered", extendedJobSheet.StockOrderedJobSheetOrder, null, null, null, null, null);
            XElement stockOrdered = jobXML.Element("jobsheetdata").Element("stockordered");
            if (stockOrdered != null)
            {
                string stockUsedVal = stockOrdered.Value;
                item.JobData = stockOrdered;
                matchedData.Add(item);
            }
        }

        /// <summary>
        /// Unlike the stock entries, history is always added once it is enabled, titled with the
        /// extended sheet's Title. The previousvisits element is preferred and jobhistory is the
        /// fallback; if neither exists, JobData stays null.
        /// </summary>
        static void AddJobHistory(XElement jobXML, ExtendedJobSheet extendedJobSheet, List<MatchedTemplateData> matchedData)
        {
            MatchedTemplateData item = new MatchedTemplateData();
            item.TemplateWrapper = new TemplateWrapperItem("jobhistory", "jobhistory", "History", extendedJobSheet.Displayonjobsheet, extendedJobSheet.Title, extendedJobSheet.JobHistoryJobSheetOrder, null, null, null, null, null);

            var jsd = jobXML.Element("jobsheetdata");
            var jobHistory = jsd.Element("previousvisits");
            if (jobHistory == null)
            {
                jobHistory = jsd.Element("jobhistory");
            }
            item.JobData = jobHistory;
            matchedData.Add(item);

        }

        /// <summary>
        /// Keeps every template item whose DisplayOnJobSheet is not exactly jsnone, in template
        /// order.
        /// </summary>
        public static List<MatchedTemplateData> MatchDataHandHeldJob(TemplateWrapperItemList templateData, ExtendedJobSheet extendedJobSheet)
        {
            List<MatchedTemplateData> outData = new List<MatchedTemplateData>();
            MatchedTemplateData md;
            foreach (var ti in templateData)
            {
                if (ti.DisplayOnJobSheet != "jsnone")
                {
                    md = new MatchedTemplateData();
                    md.TemplateWrapper = ti;
                    md.HandheldJobData = ti.TemplateText;
                    outData.Add(md);
                }
            }
            return outData;
        }


        /// <summary>
        /// A plain substring test on the lower-cased Items text, so any Items value containing
        /// previousvisits anywhere enables history. The two tests below work the same way for
        /// stockordered and stockused.
        /// </summary>
        static bool IsJobHistorySupported(ExtendedJobSheet extendedJobSheet)
        {
            return (extendedJobSheet.Items.ToLower().Contains("previousvisits"));
        }

        static bool IsStockOrderedSupported(ExtendedJobSheet extendedJobSheet)
        {
            return (extendedJobSheet.Items.ToLower().Contains("stockordered"));
        }

        static bool IsStockUsedSupported(ExtendedJobSheet extendedJobSheet)
        {
            return (extendedJobSheet.Items.ToLower().Contains("stockused"));
        }

        /// <summary>
        /// Requires TemplateWrapper to be set, or this throws.
        /// </summary>
        public override string ToString()
        {
            return this.TemplateWrapper.Name + "; " + this.TemplateWrapper.Type;
        }
    }
}
