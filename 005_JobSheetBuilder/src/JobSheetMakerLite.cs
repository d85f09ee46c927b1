/*
 * Renders job sheet values for a lighter maker derived from JobSheetMakerBase that is tied to one
 * project strand id. Stock used and stock ordered render nothing. Job history items are grouped by
 * their projectid: a first group that matches this strand is shown under its own heading, and any
 * other groups follow as numbered project strand tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JobSheetBuilder.TemplateWrapper;
using System.Xml.Linq;

namespace JobSheetBuilder
{
    public class JobSheetMakerLite : JobSheetMakerBase
    {
        /// <summary>
        /// Compared as a string against each history item's projectid value to pick out the current
        /// strand's group.
        /// </summary>
        public string ProjectStrandID { get; private set; }
        
        public JobSheetMakerLite(ExtendedJobSheet extendedJobSheet, InlineCSSManager inlineCSSManager, string projectStrandID) : base(extendedJobSheet, inlineCSSManager)
        {
            ProjectStrandID = projectStrandID;
        }

        /// <summary>
        /// Stock sections render nothing for this maker, so those controls produce empty HTML.
        /// </summary>
        public override string GetStockUsedValue(MatchedTemplateData data, ElementLocation elementLocation)
        {
            return "";
        }

        public override string GetStockOrderedValue(MatchedTemplateData data, ElementLocation elementLocation)
        {
            return "";
        }

        /// <summary>
        /// Example: projectids A, B, A, C with ProjectStrandID "A" give groups [A, A], [B] and [C].
        /// The A group is headed "Previous work for this job" and removed, then B and C get
        /// "Project Strand" tables numbered 1 and 2. With ProjectStrandID "B" the first group is A,
        /// which does not match, so all three groups are numbered.
        /// </summary>
        public override string GetJobHistoryValue(MatchedTemplateData data, ElementLocation elementLocation)
        {
            List<XElement> items = data.JobData.Descendants("item").ToList();
            if(items.Count == 0)
            {
                return "";
            }

            List<List<XElement>> sortedJobs = SortJobHistoryByProject(items); // List of XElements sorted into lists by ProjectID. All lists at index > 0 do NOT contain the current Project ID

            StringBuilder returnHTML = new StringBuilder();
            if(sortedJobs[0].Count > 0 && sortedJobs[0][0].Element("projectid").Value == ProjectStrandID.ToString()) //list at index 0 contains items from the current ProjectID
            {
                returnHTML.Append("<h2 " + m_inlineCSSManager.GetStyle("h2", "", elementLocation) + ">Previous work for this job</h2>");
                returnHTML.Append("<table " + m_inlineCSSManager.GetStyle("table", "", elementLocation) + ">");
                returnHTML.Append(GetJobHistoryHeader(elementLocation));
                returnHTML.Append(GetJobHistoryData(sortedJobs[0], elementLocation));
                returnHTML.Append("</table>");

                // Removing the current strand's group lets the remaining groups number from 1.
                sortedJobs.RemoveAt(0);
            }

            if(sortedJobs.Count > 0)
            {
                for(int i = 0; i < sortedJobs.Count; i++)
                {
                    // These headings and tables carry no inline style, unlike the current-strand
                    // table above.
                    returnHTML.Append("<h2>Project Strand " + (i + 1) + "</h2>");
                    returnHTML.Append("<table>");
                    returnHTML.Append(GetJobHistoryHeader(elementLocation));
                    returnHTML.Append(GetJobHistoryData(sortedJobs[i], elementLocation));
                    returnHTML.Append("</table>");
                }
            }

            return returnHTML.ToString();
        }

        /// <summary>
        /// Every item must have a projectid element, and the list must hold at least one item,
        /// since orderMask[0] is read. The first group is the items sharing the first item's id,
        /// and each other distinct id then gets one group, with items keeping their relative order.
        /// </summary>
        private List<List<XElement>> SortJobHistoryByProject(List<XElement> items)
        {
            List<ProjectIDMask> orderMask = new List<ProjectIDMask>();
            foreach (XElement item in items)
            {
                orderMask.Add(new ProjectIDMask { ProjectID = item.Element("projectid").Value, Data = item });                
            }

            string topMostId = orderMask[0].ProjectID;

            List<List<XElement>> sorted = new List<List<XElement>>();
            sorted.Add(orderMask.Where(p => p.ProjectID == topMostId).Select(s => s.Data).ToList());

            //Distinct every project id and remove the first one in the cases where there is only 1 containing topmostId
            List<string> remainder = orderMask.Select(p => p.ProjectID).Distinct().ToList(); //removes duplicate entries
            // Distinct leaves a single copy of topMostId, so this one Remove drops it entirely and
            // its items are not grouped twice.
            remainder.Remove(topMostId);

            foreach(var projectId in remainder)
            {
                sorted.Add(orderMask.Where(p => p.ProjectID == projectId).Select(s => s.Data).ToList());
            }

            return sorted;
        }

        /// <summary>
        /// One header row with five columns, each styled through the inline CSS manager for the
        /// given location.
        /// </summary>
        private string GetJobHistoryHeader(ElementLocation elementLocation)
        {
            StringBuilder returnHTML = new StringBuilder();
            returnHTML.Append("<tr>");
            returnHTML.Append("<th " + m_inlineCSSManager.GetStyle("th", "", elementLocation) + ">");
            returnHTML.Append("Iteration");
            returnHTML.Append("</th>");

            returnHTML.Append("<th " + m_inlineCSSManager.GetStyle("th", "", elementLocation) + ">");
            returnHTML.Append("Visit(s)");
            returnHTML.Append("</th>");

            returnHTML.Append("<th " + m_inlineCSSManager.GetStyle("th", "", elementLocation) + ">");
            returnHTML.Append("Assigned");
            returnHTML.Append("</th>");

            returnHTML.Append("<th " + m_inlineCSSManager.GetStyle("th", "", elementLocation) + ">");
            returnHTML.Append("Job Type");
            returnHTML.Append("</th>");

            returnHTML.Append("<th " + m_inlineCSSManager.GetStyle("th", "", elementLocation) + ">");
            returnHTML.Append("Outcome");
            returnHTML.Append("</th>");

            returnHTML.Append("</tr>");

            return returnHTML.ToString();
        }

        /// <summary>
        /// Pairs an item's projectid with its element so grouping reads the id once per item.
        /// </summary>
        private class ProjectIDMask
        {
            public string ProjectID;
            public XElement Data;
        }

    }
}
