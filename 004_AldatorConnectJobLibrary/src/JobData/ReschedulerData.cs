/*
 * Models a site visit iteration: its visit times, assignee, job type, outcome text, identifier and
 * attachments. It converts to and from child elements under an XML node through XMLFuncs.
 * SiteAttachment follows the same pattern and is saved nested inside its iteration's attachments
 * element. GetVisitsString and GetLatestDT summarise the visit times. ReschedulerData only carries
 * an original time, a new time and a duration.
 */
using System.Linq;

namespace Aldator.Connect.JobLibrary.JobData
{
    public class SiteIteration
    {
        /// <summary>
        /// Both lists start empty so the XML methods and GetVisitsString can iterate them right
        /// away.
        /// </summary>
        public SiteIteration()
        {
            Attachments = new System.Collections.Generic.List<SiteAttachment>();
            DTs = new System.Collections.Generic.List<System.DateTime>();
        }

        public System.Collections.Generic.List<System.DateTime> DTs { get; set; }

        public string AssignedTo { get; set; }

        public string JobType { get; set; }

        public string Outcome { get; set; }

        public int IterationID { get; set; }

        public System.Collections.Generic.List<SiteAttachment> Attachments { get; set; }

        /// <summary>
        /// Reads the child elements that SaveToXML writes. The iterationid text goes through
        /// Int32.Parse, which throws FormatException on non-numeric text.
        /// </summary>
        public static SiteIteration LoadFromXML(System.Xml.XmlNode iterationNode)
        {
            var iteration = new SiteIteration();

            var dtsNode = Aldator.Common.XMLFuncs.FindNodeNonRecursive("dts", iterationNode);
            foreach (var dtNode in Aldator.Common.XMLFuncs.FindNodesNonRecursive("dt", dtsNode))
            {
                iteration.DTs.Add(Aldator.Common.TConverting.ToDateTime(dtNode.InnerText));
            }

            var toNode = Aldator.Common.XMLFuncs.FindNodeNonRecursive("assignedto", iterationNode);
            iteration.AssignedTo = toNode.InnerText;

            var idNode = Aldator.Common.XMLFuncs.FindNodeNonRecursive("iterationid", iterationNode);
            iteration.IterationID = System.Int32.Parse(idNode.InnerText);

            var jtNode = Aldator.Common.XMLFuncs.FindNodeNonRecursive("jobtype", iterationNode);
            iteration.JobType = jtNode.InnerText;

            var outcomeNode = Aldator.Common.XMLFuncs.FindNodeNonRecursive("outcome", iterationNode);
            iteration.Outcome = outcomeNode.InnerText;

            var attachmentsNode = Aldator.Common.XMLFuncs.FindNodeNonRecursive("attachments", iterationNode);
            foreach (var attachmentNode in Aldator.Common.XMLFuncs.FindNodesNonRecursive("attachment", attachmentsNode))
            {
                iteration.Attachments.Add(SiteAttachment.LoadFromXML(attachmentNode));
            }

            return iteration;
        }

        public void SaveToXML(System.Xml.XmlNode visitNode, System.Xml.XmlDocument doc)
        {
            var iterationNode = Aldator.Common.XMLFuncs.AddNode(visitNode, doc, "iteration", "");

            var dtsNode = Aldator.Common.XMLFuncs.AddNode(iterationNode, doc, "dts", "");
            foreach (var dt in DTs)
            {
                // Times are written to the second as year-month-day, a literal T, then 24-hour
                // time with no offset, so fractions of a second and the DateTime kind are not
                // kept.
                Aldator.Common.XMLFuncs.AddNode(dtsNode, doc, "dt", dt.ToString("yyyy-MM-ddTHH:mm:ss"));
            }

            Aldator.Common.XMLFuncs.AddNode(iterationNode, doc, "assignedto", AssignedTo);
            Aldator.Common.XMLFuncs.AddNode(iterationNode, doc, "iterationid", IterationID.ToString());
            Aldator.Common.XMLFuncs.AddNode(iterationNode, doc, "jobtype", JobType);
            Aldator.Common.XMLFuncs.AddNode(iterationNode, doc, "outcome", this.Outcome);
            
            var attachsNode = Aldator.Common.XMLFuncs.AddNode(iterationNode, doc, "attachments", "");
            foreach (var attach in Attachments)
            {
                attach.SaveToXML(attachsNode, doc);
            }
        }

        /// <summary>
        /// Lists each distinct calendar day once, in ascending order, in day/month/year form. One
        /// day gives a single line: the label, a space and the date. Several days give the label
        /// with a colon, then one date per line with no trailing newline. No DTs gives an empty
        /// string. outcomeSet only chooses the label.
        /// </summary>
        public string GetVisitsString(bool outcomeSet)
        {
            var strVisits = new System.Text.StringBuilder();

            var distinctDTs = DTs.Select(d => d.Date).OrderBy(d => d).Distinct().ToList();

            var nextText = "";
            if (outcomeSet)
            {
                nextText = "Work done on";
            }
            else
            {
                nextText = "Scheduled for";
            }

            if (distinctDTs.Count == 1)
            {
                strVisits.Append(nextText + " " + distinctDTs[0].ToString("dd/MM/yyyy"));
            }
            else if (distinctDTs.Count > 1)
            {
                strVisits.Append(nextText + ":" + System.Environment.NewLine);
                for (var ii = 0; ii < distinctDTs.Count; ii++)
                {

                    strVisits.Append(distinctDTs[ii].ToString("dd/MM/yyyy"));
                    if (ii != distinctDTs.Count - 1)
                    {
                        strVisits.Append(System.Environment.NewLine);
                    }

                }
            }

            return strVisits.ToString();

        }
        /// <summary>
        /// Returns latest datetime if there are visits 
        /// </summary>
        public System.DateTime? GetLatestDT()
        {
            // Null stands for no visits, so callers must handle the nullable result.
            if (DTs == null || DTs.Count == 0) return null;

            var latestDT = DTs.Max();

            return latestDT;
        }
    }

    public class SiteAttachment
    {
        /// <summary>
        /// Description, DT and FileName have private setters and are filled only by LoadFromXML. A
        /// missing element leaves null, DateTime's zero value, or 0 for FileID.
        /// </summary>
        public string Description { get; private set; }

        public System.DateTime DT { get; private set; }

        public int FileID { get; set; }

        public string FileName { get; private set; }

        public static SiteAttachment LoadFromXML(System.Xml.XmlNode attachmentNode)
        {
            var attachment = new SiteAttachment();

            var fileIDNode = Aldator.Common.XMLFuncs.FindNodeNonRecursive("fileid", attachmentNode);
            if (fileIDNode != null)
            {
                attachment.FileID = System.Int32.Parse(fileIDNode.InnerText);
            }

            var fileNameNode = Aldator.Common.XMLFuncs.FindNodeNonRecursive("filename", attachmentNode);
            if (fileNameNode != null)
            {
                attachment.FileName = fileNameNode.InnerText;
            }

            var dtNode = Aldator.Common.XMLFuncs.FindNodeNonRecursive("dt", attachmentNode);
            if (dtNode != null)
            {
                attachment.DT = Aldator.Common.TConverting.ToDateTime(dtNode.InnerText);
            }

            // The description element is named atdescription, matching the name SaveToXML writes.
            var descriptionNode = Aldator.Common.XMLFuncs.FindNodeNonRecursive("atdescription", attachmentNode);
            if (descriptionNode != null)
            {
                attachment.Description = descriptionNode.InnerText;
            }

            return attachment;
        }

        /// <summary>
        /// All four children are written every time, so values missing at load time are saved with
        /// their defaults.
        /// </summary>
        public void SaveToXML(System.Xml.XmlNode attachmentsNode, System.Xml.XmlDocument doc)
        {
            var attachNode = Aldator.Common.XMLFuncs.AddNode(attachmentsNode, doc, "attachment", "");
            Aldator.Common.XMLFuncs.AddNode(attachNode, doc, "fileid", FileID.ToString());
            Aldator.Common.XMLFuncs.AddNode(attachNode, doc, "filename", FileName);
            Aldator.Common.XMLFuncs.AddNode(attachNode, doc, "dt", DT.ToString("yyyy-MM-ddTHH:mm:ss"));
            Aldator.Common.XMLFuncs.AddNode(attachNode, doc, "atdescription", Description);
        }
    }

    /// <summary>
    /// Holder for an original time, a new time and a duration, with no behaviour of its own.
    /// </summary>
    public class ReschedulerData
	{
		public System.DateTime OriginalDT { get; set; }
		public System.DateTime NewDT { get; set; }
        public int Duration { get; set; }
	}
}
