/*
 * Serialises a list of timesheet periods into the TIMESHEET DATA request, with one period node
 * each under a timesheets node. A period counts as a job when JobID is positive, otherwise as
 * availability when AvailabilityId is positive, and otherwise as other; the rectype, reference and
 * description helpers all follow that order. Optional values use sentinels, so JobID 0 or -1 for
 * availability or either mileage leaves that node out. A negative recorded minute count in any
 * period raises a single alert after the loop, and only on beta builds.
 */
using System;
using System.Linq;
using System.Xml;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.Timesheets;

namespace Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests
{
    public abstract class Timesheet : ServerCommunicationRequest
    {
        protected Timesheet(string aCommand1, string aCommand2, string aCommand3) : base("TIMESHEET", aCommand1, aCommand2, aCommand3)
        {
        }

        public class Data : Timesheet
        {
            TimesheetPeriodList m_timesheetsToSend;

            public Data() : base("DATA", "", "")
            {
            }

            public Data(TimesheetPeriodList timesheetsToSend) : base("DATA", "", "") 
            {
                m_timesheetsToSend = timesheetsToSend;
            }

            public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
            {
                // The timesheets node is written even when no list was given, which gives an empty
                // element.
                XmlNode timesheetsNode = XMLFuncs.WriteNode(aXMLDoc, aDataNode, "timesheets", "");  

                if (m_timesheetsToSend != null)
                {
                    bool containsNegativeRecordedMinutes = false;
                    foreach (TimesheetPeriod period in m_timesheetsToSend)
                    {
                        System.Xml.XmlNode xPeriod = XMLFuncs.WriteNode(aXMLDoc, timesheetsNode, "period", "");

                        // The day comes from the end time, so a period from 23:00 to 01:00 is
                        // dated by the following day.
                        XMLFuncs.WriteNode(aXMLDoc, xPeriod, "day", period.DtEnd.ToString("yyyy-MM-dd"));
                        // User-added periods report their times as entered and all others as
                        // recorded, both in the same timestamp format.
                        if (period.IsUserAdded)
                        {
                            XMLFuncs.WriteNode(aXMLDoc, xPeriod, "enteredstarttime", period.DtStart.ToString("yyyy-MM-ddTHH:mm:ss"));
                            XMLFuncs.WriteNode(aXMLDoc, xPeriod, "enteredendtime", period.DtEnd.ToString("yyyy-MM-ddTHH:mm:ss"));
                        }
                        else
                        {
                            XMLFuncs.WriteNode(aXMLDoc, xPeriod, "recordedstarttime", period.DtStart.ToString("yyyy-MM-ddTHH:mm:ss"));
                            XMLFuncs.WriteNode(aXMLDoc, xPeriod, "recordedendtime", period.DtEnd.ToString("yyyy-MM-ddTHH:mm:ss"));

                        }

                        System.Xml.XmlNode xLabourRate = XMLFuncs.WriteNode(aXMLDoc, xPeriod, "labourrate", "");
                        XMLFuncs.WriteAttribute(aXMLDoc, xLabourRate, "id", period.Labour.ID.ToString());

                        // Minutes are floored, not rounded: 90.7 becomes 90 and -0.5 becomes -1.
                        XMLFuncs.WriteNode(aXMLDoc, xPeriod, "enteredminutes", Math.Floor(period.Entered.TotalMinutes));
                        var recordedMinutes = Math.Floor(period.Recorded.TotalMinutes);
                        XMLFuncs.WriteNode(aXMLDoc, xPeriod, "recordedminutes", recordedMinutes);
                        // The flag only gathers the result across periods so that the alert is
                        // sent once.
                        if (recordedMinutes < 0)
                        {
                            containsNegativeRecordedMinutes = true;
                        }

                        // Any nonzero JobID is written here, while the helpers below treat only
                        // positive IDs as jobs.
                        if (period.JobID != 0)
                        {
                            XMLFuncs.WriteNode(aXMLDoc, xPeriod, "jobid", period.JobID.ToString()); 
                        }

                        // The rate is the labour's AnalysisA value, separate from the labourrate
                        // id attribute written above.
                        XMLFuncs.WriteNode(aXMLDoc, xPeriod, "rate", period.Labour.AnalysisA);

                        if (period.AvailabilityId != -1)
                        {
                            XMLFuncs.WriteNode(aXMLDoc, xPeriod, "availabilityid", period.AvailabilityId.ToString());
                        }

                        XMLFuncs.WriteNode(aXMLDoc, xPeriod, "rectype", GetRefType(period));

                        GetReferenceNode(period, aXMLDoc, xPeriod);

                        GetDescriptionNode(period, aXMLDoc, xPeriod);
                        if(period.StartMileage != -1)
                        {
                            XMLFuncs.WriteNode(aXMLDoc, xPeriod, "startmileage", period.StartMileage.ToString());
                        }
                        if (period.StopMileage != -1)
                        {
                            XMLFuncs.WriteNode(aXMLDoc, xPeriod, "endmileage", period.StopMileage.ToString());
                        }
                    }

                    if(containsNegativeRecordedMinutes && TSetupBase.GeneralInfo.IsBetaVersion)
                    {
                        AlertHandler.SendAlert(5753, "A -ve recorded quantity was detected in the daily record.", AlertLevel.Error);
                    }
                }
            }

            /// <summary>
            /// For a job, the non-empty parts among display job type, foreign ref and Reference are
            /// joined by single spaces, so type "Service" with an empty foreign ref and Reference
            /// "R1" gives "Service R1". An availability period uses its availability name, and any
            /// other period uses Reference, or "other" when Reference is empty.
            /// </summary>
            void GetDescriptionNode(TimesheetPeriod period, XmlDocument doc, XmlNode xPeriod)
            {
                string innerXMLForNode;
                if (period.JobID > 0)
                {
                    innerXMLForNode = "";
                    if (period.SourceEvent.DisplayJobType != "")
                    {
                        innerXMLForNode += period.SourceEvent.DisplayJobType;
                    }
                    if (period.SourceEvent.ForeignRef != "")
                    {
                        if (innerXMLForNode != "")
                        {
                            innerXMLForNode += " ";
                        }
                        innerXMLForNode += period.SourceEvent.ForeignRef;
                    }
                    if (period.Reference != "")
                    {
                        if (innerXMLForNode != "")
                        {
                            innerXMLForNode += " ";
                        }
                        innerXMLForNode += period.Reference;
                    }
                }
                else if (period.AvailabilityId > 0)
                {
                    innerXMLForNode = Aldator.Connect.JobLibrary.Availability.GetAvailabilityName(period.AvailabilityId);
                }
                else
                {
                    innerXMLForNode = period.Reference == "" ? "other" : period.Reference;
                }

                XMLFuncs.AddNode(xPeriod, doc, "description", innerXMLForNode);
            }

            /// <summary>
            /// Only job and availability periods get a reference: the job's foreign ref with type
            /// JobNo, or the availability type with type AvailabilityType.
            /// </summary>
            void GetReferenceNode(TimesheetPeriod period, XmlDocument doc, XmlNode xPeriod)
            {
                try
                {
                    if (period.AvailabilityId > 0 || period.JobID > 0)
                    {
                        string reference;
                        XmlAttribute refTypeAttribute;
                        if (period.JobID > 0)
                        {
                            reference = period.SourceEvent.ForeignRef;
                            refTypeAttribute = XMLFuncs.WriteAttribute(doc, "type", "JobNo");
                        }
                        else
                        {
                            reference = Aldator.Connect.JobLibrary.Availability.GetAvailabilityType(period.AvailabilityId);
                            refTypeAttribute = XMLFuncs.WriteAttribute(doc, "type", "AvailabilityType");
                        }

                        var refNode = XMLFuncs.AddNode(xPeriod, doc, "reference", reference);
                        refNode.Attributes.Append(refTypeAttribute);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is reported as a debug alert and swallowed, so the period is
                    // still sent, possibly without the reference node or its type attribute.
                    AlertHandler.SendAlert(5557, "A problem occurred creating the reference node in Timesheet.Data2", ex, AlertLevel.Debug);
                }
            }

            /// <summary>
            /// A job takes precedence over availability when both IDs are positive.
            /// </summary>
            string GetRefType(TimesheetPeriod period)
            {
                if (period.JobID > 0)
                {
                    return "Job";
                }
                else if(period.AvailabilityId > 0)
                {
                    return "Availability";
                }
                else
                {
                    return "Other";
                }
            }
        }
    }
}
