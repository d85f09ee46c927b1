/*
 * Reads and writes the periods of a job being rescheduled. LoadFromXML builds a new object from
 * each direct "period" child of the given node. SaveToXML writes each held period under the given
 * element as a "period" with prevscheduleddt, newscheduleddt and duration children, so a saved
 * element loads back in the same order.
 */
using System.Collections.Generic;
using System.Xml;
using Aldator.Common;

namespace Aldator.Connect.JobLibrary.JobData
{
    /// <summary>
    /// The job's "reschedulingdata" element: the periods of the job being moved, each with its
    /// previous and new start and its duration, in the same form as the JOB|RESCHEDULE message.
    /// </summary>
    public class RescheduleData
    {
        /// <summary>
        /// The field is set only here; callers change the periods through Periods, which has no
        /// setter.
        /// </summary>
        private List<ReschedulerData> m_Periods = new List<ReschedulerData>();

        public List<ReschedulerData> Periods
        {
            get { return m_Periods; }
        }

        public static RescheduleData LoadFromXML(XmlNode aReschedulingDataNode)
        {
            RescheduleData data = new RescheduleData();
            foreach (XmlNode nPeriod in XMLFuncs.FindNodesNonRecursive("period", aReschedulingDataNode))
            {
                ReschedulerData period = new ReschedulerData();
                // A missing child element leaves that value as the new ReschedulerData has it, and
                // the duration is read with 0 as the fallback passed to ToInt.
                XmlNode node = XMLFuncs.FindNodeNonRecursive("prevscheduleddt", nPeriod);
                if (node != null)
                    period.OriginalDT = TConverting.ToDateTime(node.InnerText);
                node = XMLFuncs.FindNodeNonRecursive("newscheduleddt", nPeriod);
                if (node != null)
                    period.NewDT = TConverting.ToDateTime(node.InnerText);
                node = XMLFuncs.FindNodeNonRecursive("duration", nPeriod);
                if (node != null)
                    period.Duration = TConverting.ToInt(node.InnerText, 0);
                data.Periods.Add(period);
            }
            return data;
        }

        public void SaveToXML(XmlDocument aXmlDoc, XmlElement aReschedulingDataNode)
        {
            foreach (ReschedulerData period in Periods)
            {
                XmlNode nPeriod = XMLFuncs.WriteNode(aXmlDoc, aReschedulingDataNode, "period", "");
                // Written to the second with no fraction or time zone, so any sub-second part is
                // lost when the data is saved and loaded again.
                XMLFuncs.WriteNode(aXmlDoc, nPeriod, "prevscheduleddt", period.OriginalDT.ToString("yyyy-MM-ddTHH:mm:ss"));
                XMLFuncs.WriteNode(aXmlDoc, nPeriod, "newscheduleddt", period.NewDT.ToString("yyyy-MM-ddTHH:mm:ss"));
                XMLFuncs.WriteNode(aXmlDoc, nPeriod, "duration", period.Duration.ToString());
            }
        }
    }
}
