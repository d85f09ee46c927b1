// Stand-in for the back-office server's job handling: sending a user's jobs (in blocks), keeping
// what each device holds and pushing it the differences, and keeping what the app sends about a
// job (finished job, periods, notes, travel events, acceptance, new and created jobs, costs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Aldator.ServerStandIn
{
    public partial class TRequestProcessor
    {
        /// <summary>
        /// The job ids still to send after a JOBS|RESET block, by device.
        /// </summary>
        private readonly Dictionary<XmlElement, Queue<string>> m_jobBlocks = new Dictionary<XmlElement, Queue<string>>();

        private void RegisterJobs()
        {
            Register("jobs|reset||", JobsReset);
            Register("job|request||", JobRequest);
            Register("job|done||", JobDone);
            Register("job|periods|add|", JobPeriods);
            Register("job|periods|replace|", JobPeriods);
            Register("job|appointment|add|", JobAppointmentAdd);
            Register("job|reschedule||", JobReschedule);
            Register("job|noteadded||", JobNoteAdded);
            Register("job|travelevent||", JobTravelEvent);
            Register("job|close||", c => JobEvent(c, "close"));
            Register("job|close|resettravel|", c => JobEvent(c, "resettravel"));
            Register("job|tag||", c => JobEvent(c, "tag"));
            Register("job|accept||", JobAccept);
            Register("job|reject||", JobReject);
            Register("job|new||", JobNew);
            Register("job|create||", JobCreate);
            Register("job|attachments||", JobAttachments);
            Register("job|history||", JobHistory);
            Register("job|userhistory||", JobUserHistory);
            Register("jobcosting|done||", c => JobEvent(c, "jobcosting"));
        }

        #region Sending jobs

        private int JobBlockSize
        {
            get
            {
                XmlNode size = m_store.Company.SelectSingleNode("jobblocksize");
                int value;
                return size != null && int.TryParse(size.InnerText, out value) && value > 0 ? value : 50;
            }
        }

        private List<XmlElement> OpenJobsOf(string aUserID)
        {
            List<XmlElement> entries = new List<XmlElement>();
            foreach (XmlElement entry in m_store.Jobs.SelectNodes("entry"))
            {
                if (entry.GetAttribute("status") == "open" &&
                    string.Equals(entry.GetAttribute("assignee"), aUserID, StringComparison.OrdinalIgnoreCase))
                {
                    entries.Add(entry);
                }
            }
            return entries;
        }

        /// <summary>
        /// A signature of the job as the device would receive it, so a change to the job in the
        /// store (by the server or by hand in jobs.xml) shows as a different signature.
        /// </summary>
        private static string Signature(XmlElement aEntry)
        {
            XmlNode job = aEntry.SelectSingleNode("job");
            using (System.Security.Cryptography.SHA1 sha = System.Security.Cryptography.SHA1.Create())
            {
                byte[] hash = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(job == null ? "" : job.OuterXml));
                return Convert.ToBase64String(hash);
            }
        }

        /// <summary>
        /// Marks a job as held by the device as it stands now.
        /// </summary>
        private void DeviceHolds(XmlElement aDevice, XmlElement aEntry)
        {
            XmlElement held = DeviceJob(aDevice, aEntry.GetAttribute("jobid"));
            if (held == null)
            {
                held = aDevice.OwnerDocument.CreateElement("job");
                held.SetAttribute("id", aEntry.GetAttribute("jobid"));
                aDevice.AppendChild(held);
            }
            held.SetAttribute("signature", Signature(aEntry));
        }

        private static XmlElement DeviceJob(XmlElement aDevice, string aJobID)
        {
            return (XmlElement)aDevice.SelectSingleNode("job[@id='" + aJobID.Replace("'", "") + "']");
        }

        /// <summary>
        /// Adds the given jobs to a &lt;jobs&gt; node of the reply and marks them held by the device.
        /// </summary>
        private void AddJobs(TRequestContext aContext, TConnectReply aReply, IEnumerable<XmlElement> aEntries)
        {
            XmlElement jobs = aReply.Add(null, "jobs", null);
            foreach (XmlElement entry in aEntries)
            {
                aReply.Copy(jobs, entry.SelectSingleNode("job"));
                DeviceHolds(aContext.Device, entry);
            }
        }

        /// <summary>
        /// JOBS|RESET: the device has dropped its jobs; the first block of the user's open jobs
        /// goes back, with result "more" while blocks remain.
        /// </summary>
        private void JobsReset(TRequestContext aContext)
        {
            foreach (XmlNode held in aContext.Device.SelectNodes("job"))
            {
                aContext.Device.RemoveChild(held);
            }
            m_jobBlocks[aContext.Device] = new Queue<string>(OpenJobsOf(aContext.UserID).Select(e => e.GetAttribute("jobid")));
            SendJobBlock(aContext);
        }

        /// <summary>
        /// JOB|REQUEST: the next block after a JOBS|RESET.
        /// </summary>
        private void JobRequest(TRequestContext aContext)
        {
            SendJobBlock(aContext);
        }

        private void SendJobBlock(TRequestContext aContext)
        {
            Queue<string> remaining;
            if (!m_jobBlocks.TryGetValue(aContext.Device, out remaining))
            {
                remaining = new Queue<string>();
            }
            List<XmlElement> block = new List<XmlElement>();
            while (remaining.Count > 0 && block.Count < JobBlockSize)
            {
                XmlElement entry = m_store.GetJobEntry(remaining.Dequeue());
                if (entry != null && entry.GetAttribute("status") == "open")
                {
                    block.Add(entry);
                }
            }
            AddJobs(aContext, aContext.Reply, block);
            aContext.Reply.Result = remaining.Count > 0 ? "more" : "";
            if (remaining.Count == 0)
            {
                m_jobBlocks.Remove(aContext.Device);
            }
        }

        /// <summary>
        /// Pushes to the device what differs from the store: its new jobs (a JOBS|RESET part),
        /// its changed jobs (JOB|UPDATED) and the jobs it holds that are no longer its user's
        /// (JOB|UNASSIGNED). aHeld, when given, is the list of job ids the device reports.
        /// </summary>
        private void PushJobChanges(TRequestContext aContext, List<string> aHeld)
        {
            XmlElement device = aContext.Device;
            if (aHeld != null)
            {
                // A job the device made is listed under its temporary id.
                for (int i = 0; i < aHeld.Count; i++)
                {
                    XmlElement handheld = aHeld[i].StartsWith("TMP", StringComparison.OrdinalIgnoreCase) ? FindHandheldJob(aContext, aHeld[i]) : null;
                    if (handheld != null)
                    {
                        aHeld[i] = handheld.GetAttribute("jobid");
                    }
                }
                foreach (XmlElement held in device.SelectNodes("job").Cast<XmlElement>().ToList())
                {
                    if (!aHeld.Contains(held.GetAttribute("id")))
                    {
                        device.RemoveChild(held);
                    }
                }
                foreach (string id in aHeld)
                {
                    int number;
                    if (!int.TryParse(id, out number) || number <= 0 || DeviceJob(device, id) != null)
                    {
                        continue;
                    }
                    XmlElement held = device.OwnerDocument.CreateElement("job");
                    held.SetAttribute("id", id);
                    XmlElement entry = m_store.GetJobEntry(id);
                    held.SetAttribute("signature", entry == null ? "" : Signature(entry));
                    device.AppendChild(held);
                }
            }

            foreach (XmlElement held in device.SelectNodes("job").Cast<XmlElement>().ToList())
            {
                XmlElement entry = m_store.GetJobEntry(held.GetAttribute("id"));
                if (entry == null || entry.GetAttribute("status") != "open" ||
                    !string.Equals(entry.GetAttribute("assignee"), aContext.UserID, StringComparison.OrdinalIgnoreCase))
                {
                    TConnectReply unassigned = TConnectReply.Push("JOB", "UNASSIGNED", "", "", "", held.GetAttribute("id"));
                    if (entry != null && entry.GetAttribute("status") == "open")
                    {
                        // A job taken from the user: the app then has the stock it holds for the job taken back to the depot.
                        unassigned.Add(null, "reason", "Job " + held.GetAttribute("id") + " is not assigned to " + aContext.UserID);
                    }
                    aContext.Pushes.Add(unassigned);
                    device.RemoveChild(held);
                }
                else if (Signature(entry) != held.GetAttribute("signature"))
                {
                    TConnectReply updated = TConnectReply.Push("JOB", "UPDATED", "", "", "", held.GetAttribute("id"));
                    updated.Copy(null, entry.SelectSingleNode("job"));
                    aContext.Pushes.Add(updated);
                    DeviceHolds(device, entry);
                }
            }

            List<XmlElement> newJobs = OpenJobsOf(aContext.UserID).Where(e => DeviceJob(device, e.GetAttribute("jobid")) == null).ToList();
            if (newJobs.Count > 0)
            {
                TConnectReply jobs = TConnectReply.Push("JOBS", "RESET", "", "", "", "");
                AddJobs(aContext, jobs, newJobs);
                aContext.Pushes.Add(jobs);
            }
        }

        #endregion

        #region What the app sends about a job

        /// <summary>
        /// The job entry the request names, if it is the sending user's; otherwise the reply is
        /// set to notok and null comes back.
        /// </summary>
        private XmlElement UsersJob(TRequestContext aContext)
        {
            string jobID = aContext.Request.JobID.Trim();
            // From 1.1.5.13 on the app also names a job it made by its own negative id (-2 is TMP2).
            jobID = jobID.StartsWith("-") ? "TMP" + jobID.Substring(1) : jobID;
            XmlElement entry = jobID.StartsWith("TMP", StringComparison.OrdinalIgnoreCase) ? HandheldJob(aContext, jobID) : m_store.GetJobEntry(jobID);
            if (entry == null)
            {
                aContext.Reply.NotOK(TRespondCode.JOB_DOES_NOT_EXIST, "Job " + aContext.Request.JobID + " does not exist");
                return null;
            }
            if (!string.Equals(entry.GetAttribute("assignee"), aContext.UserID, StringComparison.OrdinalIgnoreCase))
            {
                aContext.Reply.NotOK(TRespondCode.JOB_IS_NOT_ASSIGNED_TO, "Job " + aContext.Request.JobID + " is not assigned to " + aContext.UserID);
                return null;
            }
            return entry;
        }

        /// <summary>
        /// A job made on the sending device, known by its temporary id (TMPn): the entry made for
        /// it before, else a new one under a server id, from what the message carries.
        /// </summary>
        private XmlElement HandheldJob(TRequestContext aContext, string aTemporaryID)
        {
            string template = aContext.Request.DataValue("template", "");
            string title = aContext.Request.DataValue("jobtitle", template + " job");
            XmlElement entry = FindHandheldJob(aContext, aTemporaryID);
            if (entry == null)
            {
                entry = NewJobEntry(aContext, template, title);
                entry.SetAttribute("temporaryid", aTemporaryID);
                entry.SetAttribute("hhid", aContext.Request.HHID);
                entry.SetAttribute("createdonhandheld", "Y");
                // The device holds the job it made, under its temporary id.
                DeviceHolds(aContext.Device, entry);
            }
            else if (template != "" && TextOf((XmlElement)entry.SelectSingleNode("job"), "template", "") == "")
            {
                // The first message (e.g. a travel event) named no template; the finished job does.
                XmlElement job = (XmlElement)entry.SelectSingleNode("job");
                SetChildText(job, "template", template);
                SetChildText(job, "displayjobtype", template);
                SetChildText(job, "jobtitle", title);
                if (DeviceJob(aContext.Device, entry.GetAttribute("jobid")) != null)
                {
                    DeviceHolds(aContext.Device, entry);
                }
            }
            m_store.Save("jobs");
            return entry;
        }

        private XmlElement FindHandheldJob(TRequestContext aContext, string aTemporaryID)
        {
            foreach (XmlElement candidate in m_store.Jobs.SelectNodes("entry[@createdonhandheld='Y']"))
            {
                if (string.Equals(candidate.GetAttribute("temporaryid"), aTemporaryID, StringComparison.OrdinalIgnoreCase) &&
                    candidate.GetAttribute("hhid") == aContext.Request.HHID &&
                    string.Equals(candidate.GetAttribute("createdby"), aContext.UserID, StringComparison.OrdinalIgnoreCase))
                {
                    return candidate;
                }
            }
            return null;
        }

        /// <summary>
        /// Records a change to a job the sending device made itself: other devices receive it as
        /// an update, while this device already holds it.
        /// </summary>
        private void JobChangedBy(TRequestContext aContext, XmlElement aEntry)
        {
            XmlElement job = (XmlElement)aEntry.SelectSingleNode("job");
            if (job != null)
            {
                SetChildText(job, "updateddt", TConnectReply.FormatDT(DateTime.Now));
            }
            if (DeviceJob(aContext.Device, aEntry.GetAttribute("jobid")) != null)
            {
                DeviceHolds(aContext.Device, aEntry);
            }
            m_store.Save("jobs");
        }

        /// <summary>
        /// Appends an event (with the request's data) to the job's history in the store.
        /// </summary>
        private XmlElement AddJobEvent(TRequestContext aContext, XmlElement aEntry, string aKind)
        {
            XmlElement history = Child(aEntry, "history");
            XmlElement item = aEntry.OwnerDocument.CreateElement(aKind);
            item.SetAttribute("user", aContext.UserID);
            item.SetAttribute("dt", TConnectReply.FormatDT(DateTime.Now));
            if (aContext.Request.Reference != "")
            {
                item.SetAttribute("reference", aContext.Request.Reference);
            }
            if (aContext.Request.Data != null)
            {
                foreach (XmlNode child in aContext.Request.Data.ChildNodes)
                {
                    item.AppendChild(aEntry.OwnerDocument.ImportNode(child, true));
                }
            }
            history.AppendChild(item);
            return item;
        }

        /// <summary>
        /// JOB|DONE: the finished job as the app sends it is kept with the entry, which is then
        /// closed; the device has dropped the job.
        /// </summary>
        private void JobDone(TRequestContext aContext)
        {
            XmlElement entry = UsersJob(aContext);
            if (entry == null)
            {
                return;
            }
            XmlNode finished = aContext.Request.Data == null ? null : aContext.Request.Data.SelectSingleNode("job");
            if (finished == null)
            {
                aContext.Reply.NotOK(TRespondCode.COULD_NOT_RECORD_DATA, "JOB|DONE carries no job");
                return;
            }
            XmlNode earlier = entry.SelectSingleNode("done");
            if (earlier != null)
            {
                entry.RemoveChild(earlier);
            }
            XmlElement done = entry.OwnerDocument.CreateElement("done");
            done.SetAttribute("user", aContext.UserID);
            done.SetAttribute("dt", TConnectReply.FormatDT(DateTime.Now));
            done.AppendChild(entry.OwnerDocument.ImportNode(finished, true));
            entry.AppendChild(done);
            entry.SetAttribute("status", "done");
            XmlElement held = DeviceJob(aContext.Device, entry.GetAttribute("jobid"));
            if (held != null)
            {
                aContext.Device.RemoveChild(held);
            }
            JobChangedBy(aContext, entry);
            aContext.Reply.Result = "Job " + entry.GetAttribute("jobid") + " done";
        }

        /// <summary>
        /// JOB|PERIODS|ADD adds a period to the job; REPLACE puts the given period in place of
        /// the job's periods.
        /// </summary>
        private void JobPeriods(TRequestContext aContext)
        {
            XmlElement entry = UsersJob(aContext);
            if (entry == null)
            {
                return;
            }
            XmlElement periods = Child((XmlElement)entry.SelectSingleNode("job"), "periods");
            if (aContext.Request.Command2.ToLower() == "replace")
            {
                periods.RemoveAll();
            }
            foreach (XmlElement period in aContext.Request.Data.SelectNodes("period"))
            {
                AddPeriod(periods, ParseDT(period.GetAttribute("startdt")), period.GetAttribute("duration"));
            }
            AddJobEvent(aContext, entry, "periods");
            JobChangedBy(aContext, entry);
        }

        /// <summary>
        /// JOB|RESCHEDULE: each period moves from its previous start to its new one.
        /// </summary>
        private void JobReschedule(TRequestContext aContext)
        {
            XmlElement entry = UsersJob(aContext);
            if (entry == null)
            {
                return;
            }
            XmlElement periods = Child((XmlElement)entry.SelectSingleNode("job"), "periods");
            foreach (XmlElement change in aContext.Request.Data.SelectNodes("period"))
            {
                DateTime previous = ParseDT(change.SelectSingleNode("prevscheduleddt").InnerText);
                foreach (XmlElement period in periods.SelectNodes("period").Cast<XmlElement>().ToList())
                {
                    if (ParseDT(period.SelectSingleNode("scheduleddt").InnerText) == previous)
                    {
                        periods.RemoveChild(period);
                    }
                }
                AddPeriod(periods, ParseDT(change.SelectSingleNode("newscheduleddt").InnerText), change.SelectSingleNode("duration").InnerText);
            }
            AddJobEvent(aContext, entry, "reschedule");
            JobChangedBy(aContext, entry);
        }

        /// <summary>
        /// JOB|APPOINTMENT|ADD: the appointment is kept with the job.
        /// </summary>
        private void JobAppointmentAdd(TRequestContext aContext)
        {
            XmlElement entry = UsersJob(aContext);
            if (entry == null)
            {
                return;
            }
            AddJobEvent(aContext, entry, "appointment");
            JobChangedBy(aContext, entry);
        }

        private static void AddPeriod(XmlElement aPeriods, DateTime aStart, string aDuration)
        {
            XmlElement period = aPeriods.OwnerDocument.CreateElement("period");
            XmlElement start = aPeriods.OwnerDocument.CreateElement("scheduleddt");
            start.InnerText = TConnectReply.FormatDT(aStart);
            XmlElement duration = aPeriods.OwnerDocument.CreateElement("duration");
            duration.InnerText = aDuration;
            period.AppendChild(start);
            period.AppendChild(duration);
            aPeriods.AppendChild(period);
        }

        private static DateTime ParseDT(string aText)
        {
            return DateTime.Parse(aText, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// JOB|NOTEADDED: the note text is kept with the job.
        /// </summary>
        private void JobNoteAdded(TRequestContext aContext)
        {
            XmlElement entry = UsersJob(aContext);
            if (entry == null)
            {
                return;
            }
            XmlElement notes = Child(entry, "notes");
            XmlElement note = entry.OwnerDocument.CreateElement("note");
            note.SetAttribute("user", aContext.UserID);
            note.SetAttribute("dt", TConnectReply.FormatDT(DateTime.Now));
            note.InnerText = aContext.Request.DataValue("text", "");
            notes.AppendChild(note);
            m_store.Save("jobs");
        }

        /// <summary>
        /// JOB|TRAVELEVENT: kept with the job, or (job 0, e.g. "Connect Started") with the user's
        /// received records.
        /// </summary>
        private void JobTravelEvent(TRequestContext aContext)
        {
            string jobID = aContext.Request.JobID.Trim();
            if (jobID == "" || jobID == "0")
            {
                m_store.Record("travelevent", aContext.Request, aContext.Request.Data);
                return;
            }
            JobEvent(aContext, "travelevent");
        }

        /// <summary>
        /// An event about one of the user's jobs (close, travel, tag, costs) kept with the job.
        /// </summary>
        private void JobEvent(TRequestContext aContext, string aKind)
        {
            XmlElement entry = UsersJob(aContext);
            if (entry == null)
            {
                return;
            }
            AddJobEvent(aContext, entry, aKind);
            m_store.Save("jobs");
        }

        private void JobAccept(TRequestContext aContext)
        {
            XmlElement entry = UsersJob(aContext);
            if (entry == null)
            {
                return;
            }
            entry.SetAttribute("accepted", "Y");
            AddJobEvent(aContext, entry, "accept");
            m_store.Save("jobs");
        }

        /// <summary>
        /// JOB|REJECT: the job goes back to the office unassigned.
        /// </summary>
        private void JobReject(TRequestContext aContext)
        {
            XmlElement entry = UsersJob(aContext);
            if (entry == null)
            {
                return;
            }
            AddJobEvent(aContext, entry, "reject");
            entry.SetAttribute("status", "rejected");
            entry.SetAttribute("assignee", "");
            JobChangedBy(aContext, entry);
        }

        /// <summary>
        /// JOB|NEW: the user asks for a job of a template at a time; it is made and assigned to
        /// them, and reaches the device at its next synchronise.
        /// </summary>
        private void JobNew(TRequestContext aContext)
        {
            string template = aContext.Request.DataValue("template", "");
            if (m_store.GetTemplate(template) == null)
            {
                aContext.Reply.NotOK(TRespondCode.THERE_IS_NO_TEMPLATE, "There is no template " + template);
                return;
            }
            XmlElement entry = NewJobEntry(aContext, template, "New " + template + " job");
            XmlElement job = (XmlElement)entry.SelectSingleNode("job");
            XmlElement periods = Child(job, "periods");
            DateTime start;
            if (DateTime.TryParse(aContext.Request.DataValue("scheduleddt", ""), CultureInfo.InvariantCulture, DateTimeStyles.None, out start))
            {
                AddPeriod(periods, start, aContext.Request.DataValue("duration", "60"));
            }
            XmlNode customer = aContext.Request.Data.SelectSingleNode("customer");
            if (customer != null)
            {
                entry.SetAttribute("customerid", customer.SelectSingleNode("customerid") != null ? customer.SelectSingleNode("customerid").InnerText : "");
                entry.AppendChild(entry.OwnerDocument.ImportNode(customer, true));
            }
            m_store.Save("jobs");
            aContext.Reply.Result = entry.GetAttribute("jobid");
            aContext.Reply.Add(null, "jobid", entry.GetAttribute("jobid"));
        }

        /// <summary>
        /// JOB|CREATE: a job made on the handheld (temporary id) is recorded under a server id.
        /// </summary>
        private void JobCreate(TRequestContext aContext)
        {
            XmlNode sent = aContext.Request.Data == null ? null : aContext.Request.Data.SelectSingleNode("job");
            string template = sent == null || sent.SelectSingleNode("template") == null ? "" : sent.SelectSingleNode("template").InnerText;
            if (m_store.GetTemplate(template) == null)
            {
                aContext.Reply.NotOK(TRespondCode.THERE_IS_NO_TEMPLATE, "There is no template " + template);
                return;
            }
            XmlElement entry = NewJobEntry(aContext, template, template + " job");
            XmlNode temporaryID = sent.SelectSingleNode("jobid");
            entry.SetAttribute("temporaryid", temporaryID == null ? "" : temporaryID.InnerText);
            entry.SetAttribute("hhid", aContext.Request.HHID);
            entry.SetAttribute("createdonhandheld", "Y");
            XmlElement assignee = (XmlElement)sent.SelectSingleNode("assignee");
            if (assignee != null && assignee.GetAttribute("user") != "" && m_store.GetUser(assignee.GetAttribute("user")) != null)
            {
                entry.SetAttribute("assignee", assignee.GetAttribute("user").ToLower());
            }
            // The handheld already holds the job it made under its temporary id.
            DeviceHolds(aContext.Device, entry);
            m_store.Save("jobs");
            aContext.Reply.Result = entry.GetAttribute("jobid");
            aContext.Reply.Add(null, "jobid", entry.GetAttribute("jobid"));
        }

        private XmlElement NewJobEntry(TRequestContext aContext, string aTemplate, string aTitle)
        {
            int id = m_store.NextID(m_store.Jobs, "nextid", 1);
            XmlDocument doc = m_store.Jobs.OwnerDocument;
            XmlElement entry = doc.CreateElement("entry");
            entry.SetAttribute("jobid", id.ToString());
            entry.SetAttribute("assignee", aContext.UserID.ToLower());
            entry.SetAttribute("status", "open");
            entry.SetAttribute("createdby", aContext.UserID);
            XmlElement job = doc.CreateElement("job");
            entry.AppendChild(job);
            SetChildText(job, "jobid", id.ToString());
            SetChildText(job, "template", aTemplate);
            SetChildText(job, "jobtitle", aTitle);
            SetChildText(job, "displayjobtype", aTemplate);
            SetChildText(job, "description", "");
            SetChildText(job, "updateddt", TConnectReply.FormatDT(DateTime.Now));
            m_store.Jobs.AppendChild(entry);
            return entry;
        }

        /// <summary>
        /// JOB|ATTACHMENTS: the files kept for the job (sent by the app or added at the office),
        /// filtered by the file types asked for.
        /// </summary>
        private void JobAttachments(TRequestContext aContext)
        {
            XmlElement entry = UsersJob(aContext);
            if (entry == null)
            {
                return;
            }
            List<string> types = new List<string>();
            if (aContext.Request.Data != null)
            {
                foreach (XmlNode item in aContext.Request.Data.SelectNodes("filetypes/item"))
                {
                    types.Add(item.InnerText.ToLower());
                }
            }
            XmlElement files = aContext.Reply.Add(null, "files", null);
            foreach (XmlElement file in m_store.Files.SelectNodes("file[@jobid='" + entry.GetAttribute("jobid") + "']"))
            {
                string extension = System.IO.Path.GetExtension(file.GetAttribute("name")).TrimStart('.').ToLower();
                if (types.Count > 0 && !types.Contains(extension))
                {
                    continue;
                }
                XmlElement item = aContext.Reply.Add(files, "file", null);
                aContext.Reply.Add(item, "fileid", file.GetAttribute("id"));
                aContext.Reply.Add(item, "filename", file.GetAttribute("name"));
                aContext.Reply.Add(item, "dt", file.GetAttribute("dt"));
                aContext.Reply.Add(item, "atdescription", file.GetAttribute("description"));
            }
        }

        /// <summary>
        /// JOB|HISTORY: the finished jobs at the same customer in the last months.
        /// </summary>
        private void JobHistory(TRequestContext aContext)
        {
            string customerID = aContext.Request.DataValue("customerid", "");
            int months;
            int.TryParse(aContext.Request.DataValue("nomonths", "12"), out months);
            AddVisitHistory(aContext, e => customerID != "" && e.GetAttribute("customerid") == customerID &&
                                          e.GetAttribute("jobid") != aContext.Request.JobID, months);
        }

        /// <summary>
        /// JOB|USERHISTORY: the jobs a user finished in the last months (optionally of a template).
        /// </summary>
        private void JobUserHistory(TRequestContext aContext)
        {
            string userID = aContext.Request.DataValue("userid", aContext.UserID);
            string template = aContext.Request.DataValue("template", "");
            int months;
            int.TryParse(aContext.Request.DataValue("nomonths", "12"), out months);
            AddVisitHistory(aContext, e =>
            {
                XmlElement done = (XmlElement)e.SelectSingleNode("done");
                XmlNode jobTemplate = e.SelectSingleNode("job/template");
                return done != null && string.Equals(done.GetAttribute("user"), userID, StringComparison.OrdinalIgnoreCase) &&
                       (template == "" || (jobTemplate != null && jobTemplate.InnerText == template));
            }, months);
        }

        private void AddVisitHistory(TRequestContext aContext, Func<XmlElement, bool> aFilter, int aMonths)
        {
            XmlElement history = aContext.Reply.Add(null, "visithistory", null);
            DateTime since = DateTime.Now.AddMonths(-Math.Max(aMonths, 1));
            foreach (XmlElement entry in m_store.Jobs.SelectNodes("entry[@status='done']"))
            {
                XmlElement done = (XmlElement)entry.SelectSingleNode("done");
                if (done == null || ParseDT(done.GetAttribute("dt")) < since || !aFilter(entry))
                {
                    continue;
                }
                XmlElement job = (XmlElement)entry.SelectSingleNode("job");
                XmlElement visit = aContext.Reply.Add(history, "visit", null);
                aContext.Reply.Add(visit, "jobid", entry.GetAttribute("jobid"));
                aContext.Reply.Add(visit, "jobno", TextOf(job, "foreignref", entry.GetAttribute("jobid")));
                aContext.Reply.Add(visit, "description", TextOf(job, "jobtitle", "") + " " + TextOf(job, "description", ""));
                XmlElement iteration = aContext.Reply.Add(visit, "iteration", null);
                XmlElement dts = aContext.Reply.Add(iteration, "dts", null);
                aContext.Reply.Add(dts, "dt", done.GetAttribute("dt"));
                XmlElement user = m_store.GetUser(done.GetAttribute("user"));
                aContext.Reply.Add(iteration, "assignedto", user == null ? done.GetAttribute("user") : user.GetAttribute("fullname"));
                aContext.Reply.Add(iteration, "iterationid", "1");
                aContext.Reply.Add(iteration, "jobtype", TextOf(job, "template", ""));
                aContext.Reply.Add(iteration, "outcome", "Completed");
                XmlElement attachments = aContext.Reply.Add(iteration, "attachments", null);
                foreach (XmlElement file in m_store.Files.SelectNodes("file[@jobid='" + entry.GetAttribute("jobid") + "']"))
                {
                    XmlElement attachment = aContext.Reply.Add(attachments, "attachment", null);
                    aContext.Reply.Add(attachment, "fileid", file.GetAttribute("id"));
                    aContext.Reply.Add(attachment, "filename", file.GetAttribute("name"));
                    aContext.Reply.Add(attachment, "dt", file.GetAttribute("dt"));
                    aContext.Reply.Add(attachment, "atdescription", file.GetAttribute("description"));
                }
            }
            aContext.Reply.Add(history, "hasserverbeenqueried", "true");
        }

        private static string TextOf(XmlElement aParent, string aName, string aDefault)
        {
            XmlNode node = aParent == null ? null : aParent.SelectSingleNode(aName);
            return node == null ? aDefault : node.InnerText;
        }

        #endregion
    }
}
