/*
 * Each JobDetails is filled either from a parsed Job (LoadJobDetails) or from a jobs row
 * (OpenFields). Its periods and alerts come with the Job, or are attached later through AddPeriods
 * and AddAlerts, which set each item's back-reference. SaveToDatabase writes the row, then
 * replaces the job's jobperiods and jobalerts rows, and sets JobList.UpdateJobList. The static
 * look-ups read JobList.JobDetails and force one load when it is null. CompareTo orders jobs by
 * their earliest period, then by process order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml;
using Android.Graphics;
using Aldator.Common;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData.JobAlerts;

namespace Aldator.Connect.JobLibrary.JobData
{
    /// <summary>
    /// The summary of one job, as held in its row of the jobs table together with its rows in
    /// jobperiods and jobalerts. JobList keeps these in its cache for the diary and the lists; the
    /// full job is the Job read from the row's jobxml.
    /// </summary>
    public class JobDetails : IComparable
    {
        public enum EJobDescriptionFormat
        {
            Full3_With_Period
        }

        /// <summary>
        /// These text fields start as "" rather than null; GetDescription compares them with "",
        /// and GetTelephoneNumbers calls Trim on Telephone.
        /// </summary>
        private string m_JobNumber = "";
        private string m_JobType = "";
        private string m_DisplayJobType = "";
        private string m_Title = "";
        private string m_Description = "";
        private string m_Telephone = "";
        private string m_Flag = "";
        private string m_BackColourHex = "";
        /// <summary>
        /// The outer XML of a customdata element, stored as it is in the customdata column.
        /// </summary>
        private string m_CustomData = "";
        /// <summary>
        /// Left at default when the job has no update time; GetSummaryParameters then writes NULL.
        /// </summary>
        private DateTime m_UpdatedDT;
        /// <summary>
        /// LoadJobDetails and OpenFields replace these lists rather than clearing them, so a caller
        /// holding an earlier list keeps the old one.
        /// </summary>
        private JobAppointmentList m_Appointments = new JobAppointmentList();
        private JobAlertList m_Alerts = new JobAlertList();
        private JobDetailPeriodList m_JobPeriods = new JobDetailPeriodList();

        public int JobID { get; set; }
        public string JobNumber { get { return m_JobNumber; } set { m_JobNumber = value; } }
        /// <summary>
        /// The job's template name.
        /// </summary>
        public string JobType { get { return m_JobType; } set { m_JobType = value; } }
        public string DisplayJobType { get { return m_DisplayJobType; } set { m_DisplayJobType = value; } }
        public string Title { get { return m_Title; } set { m_Title = value; } }
        public string Telephone { get { return m_Telephone; } set { m_Telephone = value; } }
        public int ProcessOrder { get; set; }
        public DateTime? ProcessByDT { get; set; }
        public int ProjectID { get; set; }
        public int ProjectParentJobID { get; set; }
        /// <summary>
        /// Set when the server has changed the job since it arrived.
        /// </summary>
        public bool Updated { get; set; }
        public bool JobCompleted { get; set; }
        /// <summary>
        /// When the job was last saved on the device; default when it never was.
        /// </summary>
        public DateTime LastChanged { get; set; }
        /// <summary>
        /// Taken from the job's hex only when BackColourSet is true; otherwise BackColour keeps its
        /// earlier value, White for a new instance.
        /// </summary>
        public Color BackColour { get; set; }
        public string BackColourHex { get { return m_BackColourHex; } set { m_BackColourHex = value; } }
        public bool BackColourSet { get; set; }
        public bool SiteHistoryPresent { get; set; }
        public JobAppointmentList Appointments { get { return m_Appointments; } }
        public JobAlertList Alerts { get { return m_Alerts; } }
        public JobDetailPeriodList JobPeriods { get { return m_JobPeriods; } }

        public JobDetails()
        {
            JobID = 0;
            ProcessOrder = 0;
            ProcessByDT = null;
            BackColour = Color.White;
            BackColourSet = false;
            LastChanged = default(DateTime);
        }

        #region Loading

        /// <summary>
        /// Takes the summary from a job read from its XML.
        /// </summary>
        public void LoadJobDetails(Job aJob)
        {
            JobID = aJob.JobID;
            JobNumber = aJob.JobNumber;
            JobType = aJob.Template;
            DisplayJobType = aJob.DisplayJobType;
            Title = aJob.JobTitle;
            m_Description = aJob.Description;
            ProcessOrder = aJob.ProcessOrder;
            ProcessByDT = aJob.ProcessByDT;
            ProjectID = aJob.ProjectID;
            ProjectParentJobID = aJob.ProjectParentJobID;
            m_Flag = aJob.Flag;
            m_UpdatedDT = aJob.UpdatedDT;
            JobCompleted = aJob.IsJobCompleted;
            // A job without a telephone leaves the number already held in place.
            if (aJob.Property != null && aJob.Property.Telephone != null)
            {
                Telephone = aJob.Property.Telephone;
            }
            SetBackColour(aJob.BackColourHex);
            SiteHistoryPresent = aJob.SiteHistory != null && aJob.SiteHistory.Count > 0;

            // The custom data is written into a throwaway document's element so that its outer XML
            // has the same form as the customdata column.
            XmlDocument doc = new XmlDocument();
            XmlElement eCustomData = doc.CreateElement("customdata");
            aJob.CustomData.WriteXML(doc, eCustomData);
            m_CustomData = eCustomData.OuterXml;

            m_Appointments = aJob.Appointments;

            // Periods are rebuilt from the job, each tied back to this instance; Finished stays
            // false for all of them.
            m_JobPeriods = new JobDetailPeriodList();
            foreach (JobPeriod period in aJob.Periods)
            {
                m_JobPeriods.Add(new JobDetailPeriod { JobID = JobID, ScheduledDT = period.ScheduledDT, Duration = period.Duration, JobDetails = this });
            }

            m_Alerts = new JobAlertList();
            // AddAlerts also gives each alert this JobID, which is set above.
            AddAlerts(aJob.Alerts);
        }

        /// <summary>
        /// Reads a row of "select id, displayid, jobtype, displayjobtype, title, description, ...,
        /// jobxml from jobs". The target time and project ids are read from the job XML.
        /// </summary>
        public void OpenFields(DataRow aRow)
        {
            JobID = DatabaseSQLite.LoadIntegerFromField(aRow, "id", 0);
            JobNumber = DatabaseSQLite.GetFieldValue(aRow, "displayid", "");
            JobType = DatabaseSQLite.GetFieldValue(aRow, "jobtype", "");
            DisplayJobType = DatabaseSQLite.GetFieldValue(aRow, "displayjobtype", "");
            Title = DatabaseSQLite.GetFieldValue(aRow, "title", "");
            m_Description = DatabaseSQLite.GetFieldValue(aRow, "description", "");
            // SaveToDatabase writes complete and updated as "Y" or "N"; a missing value reads as
            // "N", so false.
            JobCompleted = TConverting.ToBoolean(DatabaseSQLite.GetFieldValue(aRow, "complete", "N"), false);
            m_Flag = DatabaseSQLite.GetFieldValue(aRow, "flag", "");
            Updated = TConverting.ToBoolean(DatabaseSQLite.GetFieldValue(aRow, "updated", "N"), false);
            Telephone = DatabaseSQLite.GetFieldValue(aRow, "telephone", "");
            ProcessOrder = TConverting.ToInt(DatabaseSQLite.GetFieldValue(aRow, "processorder", "0"), 0);
            // The column holds yyyy-MM-dd HH:mm:ss or NULL; an empty or unreadable value leaves
            // m_UpdatedDT at default.
            m_UpdatedDT = TConverting.ToDateTime(DatabaseSQLite.GetFieldValue(aRow, "updateddt", ""), default(DateTime));
            // The changed column is set elsewhere: the insert in SaveToDatabase does not write it,
            // so it is empty for a new row, and the update does not touch it.
            LastChanged = TConverting.ToDateTime(DatabaseSQLite.GetFieldValue(aRow, "changed", ""), default(DateTime));
            m_CustomData = DatabaseSQLite.GetFieldValue(aRow, "customdata", "");
            m_Appointments = new JobAppointmentList();
            // The appointments column holds the XML text that SaveToXMLString produced at save
            // time.
            m_Appointments.LoadFromXMLString(DatabaseSQLite.GetFieldValue(aRow, "appointments", ""));

            // These three values have no column of their own, so they come from the job's XML; a
            // missing element leaves the earlier value in place.
            XmlElement nJob = GetJobElement(DatabaseSQLite.GetFieldValue(aRow, "jobxml", ""));
            if (nJob != null)
            {
                XmlNode node = XMLFuncs.FindNodeNonRecursive("processbydt", nJob);
                if (node != null)
                {
                    ProcessByDT = TConverting.ToDateTime(node.InnerText, null);
                }
                node = XMLFuncs.FindNodeNonRecursive("projectid", nJob);
                if (node != null)
                {
                    ProjectID = TConverting.ToInt(node.InnerText, 0);
                }
                node = XMLFuncs.FindNodeNonRecursive("projectparentjobid", nJob);
                if (node != null)
                {
                    ProjectParentJobID = TConverting.ToInt(node.InnerText, 0);
                }
            }
        }

        /// <summary>
        /// Fills in a missing telephone number from the job XML, looking for the same element
        /// names, in the same order, as JobList.GetJobData.
        /// </summary>
        public void GetTelephoneNumbers(string aJobXML)
        {
            // A number already held is kept, even when the XML carries a different one.
            if (Telephone.Trim() != "")
                return;

            XmlElement nJob = GetJobElement(aJobXML);
            if (nJob == null)
                return;

            // Each name is searched through the whole job element, ignoring case, before the next
            // name is tried. For example, a job with <phone> near the top and <telephone> deep
            // inside gets the <telephone> value.
            XmlNode phoneNode = XMLFuncs.FindNode("phonenumber", nJob, true) ??
                                XMLFuncs.FindNode("telephone", nJob, true) ??
                                XMLFuncs.FindNode("phone", nJob, true) ??
                                XMLFuncs.FindNode("phoneno", nJob, true);
            if (phoneNode != null)
            {
                Telephone = phoneNode.InnerText.Trim();
            }
        }

        /// <summary>
        /// Reads the job's own colour (backcolour) and whether the site has visits in its history
        /// (visithistory) from the job XML.
        /// </summary>
        public void GetBackColourAndSiteHistoryIndicator(string aJobXML)
        {
            XmlElement nJob = GetJobElement(aJobXML);
            if (nJob == null)
                return;

            XmlNode nBackColour = XMLFuncs.FindNodeNonRecursive("backcolour", nJob);
            // A job without a backcolour element clears BackColourSet.
            SetBackColour(nBackColour == null ? "" : nBackColour.InnerText);

            XmlNode nVisitHistory = XMLFuncs.FindNodeNonRecursive("visithistory", nJob);
            // Only the direct children of the job element are looked at; a visithistory element
            // without visit children counts as no history.
            SiteHistoryPresent = nVisitHistory != null && XMLFuncs.FindNodesNonRecursive("visit", nVisitHistory).Count > 0;
        }

        /// <summary>
        /// Null becomes "", and a text of only spaces counts as unset. The '#' is removed first, so
        /// "#FF8800" and "FF8800" give the same colour, and White is passed as the default.
        /// </summary>
        private void SetBackColour(string aHex)
        {
            BackColourHex = aHex == null ? "" : aHex;
            BackColourSet = BackColourHex.Trim() != "";
            if (BackColourSet)
            {
                BackColour = JobColourManager.GetAndroidColourFromHex(BackColourHex.Replace("#", ""), Color.White);
            }
        }

        /// <summary>
        /// Empty text returns null without parsing. Malformed XML is logged as a warning and gives
        /// null; only XmlException is caught here.
        /// </summary>
        private static XmlElement GetJobElement(string aJobXML)
        {
            if (aJobXML == null || aJobXML.Trim() == "")
                return null;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(aJobXML);
                return Job.GetJobElement(doc);
            }
            catch (XmlException ex)
            {
                Log.WriteLog("Could not read the job xml of job [" + JobIDText(aJobXML) + "]: " + ex.Message, ELogType.Warning);
                return null;
            }
        }

        /// <summary>
        /// The first 40 characters of the XML, which is what the warning above shows.
        /// </summary>
        private static string JobIDText(string aJobXML)
        {
            return aJobXML.Length > 40 ? aJobXML.Substring(0, 40) : aJobXML;
        }

        /// <summary>
        /// Appends to the periods already held; each period's JobID is left as it is until
        /// SaveToDatabase sets it.
        /// </summary>
        public void AddPeriods(IEnumerable<JobDetailPeriod> aPeriods)
        {
            foreach (JobDetailPeriod period in aPeriods)
            {
                period.JobDetails = this;
                m_JobPeriods.Add(period);
            }
        }

        /// <summary>
        /// Sets every alert's JobID to the current JobID, so JobID must be set before this call.
        /// </summary>
        public void AddAlerts(IEnumerable<JobAlert> aAlerts)
        {
            foreach (JobAlert alert in aAlerts)
            {
                alert.JobDetails = this;
                alert.JobID = JobID;
                m_Alerts.Add(alert);
            }
        }

        /// <summary>
        /// Returns the rows of every job; each period's JobDetails stays null until AddPeriods
        /// attaches it to its job.
        /// </summary>
        public static List<JobDetailPeriod> OpenAllJobPeriods()
        {
            List<JobDetailPeriod> periods = new List<JobDetailPeriod>();
            DataTable table = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
                "select jobid, scheduleddt, duration, finished from jobperiods", true, ELogLevel.DEBUG);
            foreach (DataRow row in table.Rows)
            {
                JobDetailPeriod period = new JobDetailPeriod();
                period.OpenFields(row);
                periods.Add(period);
            }
            return periods;
        }

        /// <summary>
        /// Returns the rows of every job, each opened with null as its JobDetails.
        /// </summary>
        public static JobAlertList OpenAllAlerts()
        {
            JobAlertList alerts = new JobAlertList();
            DataTable table = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
                "select recid, jobid, alertname, alertdt from jobalerts", true, ELogLevel.DEBUG);
            foreach (DataRow row in table.Rows)
            {
                JobAlert alert = new JobAlert();
                alert.OpenFields(row, null);
                alerts.Add(alert);
            }
            return alerts;
        }

        #endregion

        #region Saving

        /// <summary>
        /// Writes the job's row, with its periods and alerts. A new job (aNewJob) replaces any row
        /// of that id, so the device's changed/complete marks start afresh; otherwise the row
        /// keeps them and only the summary and the XML are rewritten.
        /// </summary>
        public void SaveToDatabase(string aJobXML, bool aNewJob)
        {
            // The delete before the insert means a row already present under this id is replaced,
            // so the columns the insert does not write, such as changed, start empty.
            if (aNewJob || !JobList.JobExists(JobID))
            {
                Dictionary<string, object> idParameter = new Dictionary<string, object>();
                idParameter.Add("@id", JobID);
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
                    "DELETE FROM jobs WHERE id = @id", idParameter);
                Dictionary<string, object> parameters = GetSummaryParameters();
                parameters.Add("@jobxml", aJobXML);
                DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
                    "INSERT INTO jobs (id, jobxml, displayid, jobtype, displayjobtype, title, description, complete, updated, flag, telephone, processorder, updateddt, customdata, appointments) " +
                    "VALUES (@id, @jobxml, @displayid, @jobtype, @displayjobtype, @title, @description, @complete, @updated, @flag, @telephone, @processorder, @updateddt, @customdata, @appointments)",
                    parameters);
            }
            else
            {
                // This update rewrites complete and updated from this object as well; only columns
                // it does not name, such as changed, keep their stored values.
                UpdateToDatabase(true, aJobXML);
            }

            // The job's period rows are emptied and written again. JobID is set on each period
            // first, so periods built before the id was known land under this job. A failed insert
            // raises an alert inside SaveJobDetailPeriod and the loop goes on.
            JobDetailPeriod.ClearJobDetailPeriods(JobID);
            foreach (JobDetailPeriod period in JobPeriods)
            {
                period.JobID = JobID;
                period.SaveJobDetailPeriod();
            }

            // The alert rows are replaced in the same way. Each alert's old row has just been
            // deleted, so each alert is saved with AlertID reset to 0.
            Dictionary<string, object> jobParameter = new Dictionary<string, object>();
            jobParameter.Add("@jobid", JobID);
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
                "DELETE FROM jobalerts WHERE jobid = @jobid", jobParameter);
            foreach (JobAlert alert in Alerts)
            {
                alert.AlertID = 0;
                alert.SaveToDatabase();
            }

            // Runs only when every statement above has gone through; an exception from the row
            // write stops before the periods and alerts are touched.
            JobList.UpdateJobList = true;
        }

        /// <summary>
        /// Rewrites the summary columns of the job's row, and its XML too when aUpdateJobXML is
        /// set.
        /// </summary>
        public void UpdateToDatabase(bool aUpdateJobXML, string aJobXML)
        {
            Dictionary<string, object> parameters = GetSummaryParameters();
            string sql = "UPDATE jobs SET displayid = @displayid, jobtype = @jobtype, displayjobtype = @displayjobtype, title = @title, description = @description, " +
                         "complete = @complete, updated = @updated, flag = @flag, telephone = @telephone, processorder = @processorder, updateddt = @updateddt, " +
                         "customdata = @customdata, appointments = @appointments";
            // With aUpdateJobXML false, aJobXML is ignored and the stored XML stays as it is.
            if (aUpdateJobXML)
            {
                sql += ", jobxml = @jobxml";
                parameters.Add("@jobxml", aJobXML);
            }
            sql += " WHERE id = @id";
            // When no row has this id, the statement matches nothing and nothing is written.
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql, parameters);
        }

        private Dictionary<string, object> GetSummaryParameters()
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("@id", JobID);
            parameters.Add("@displayid", JobNumber);
            parameters.Add("@jobtype", JobType);
            parameters.Add("@displayjobtype", DisplayJobType);
            parameters.Add("@title", Title);
            parameters.Add("@description", m_Description);
            parameters.Add("@complete", JobCompleted ? "Y" : "N");
            parameters.Add("@updated", Updated ? "Y" : "N");
            parameters.Add("@flag", m_Flag);
            parameters.Add("@telephone", Telephone);
            parameters.Add("@processorder", ProcessOrder);
            parameters.Add("@updateddt", m_UpdatedDT == default(DateTime) ? (object)DBNull.Value : m_UpdatedDT.ToString("yyyy-MM-dd HH:mm:ss"));
            parameters.Add("@customdata", m_CustomData);
            parameters.Add("@appointments", Appointments.SaveToXMLString());
            return parameters;
        }

        #endregion

        #region Descriptions and look-ups

        /// <summary>
        /// The details of a job from the job list, or null when the job is not there.
        /// </summary>
        public static JobDetails GetJobDetails(int aJobID)
        {
            if (JobList.JobDetails == null)
            {
                // One forced load is tried; if the list is still null afterwards, the result is
                // null.
                JobList.DoUpdateJobDetailsListForced();
            }
            JobDetailsList list = JobList.JobDetails;
            return list == null ? null : list.GetByJobID(aJobID);
        }

        /// <summary>
        /// "type number, title", e.g. "Repair 1042, Boiler check", or "" when the job is unknown.
        /// </summary>
        public static string GetJobDescription(int aJobID)
        {
            JobDetails details = GetJobDetails(aJobID);
            return details == null ? "" : details.GetDescription();
        }

        /// <summary>
        /// Each job's description with its id, for choosing a job from a list. A description
        /// shared by two jobs gets the id added to tell them apart.
        /// </summary>
        public static Dictionary<string, int> GetJobDescriptionAndId()
        {
            Dictionary<string, int> descriptions = new Dictionary<string, int>();
            if (JobList.JobDetails == null)
            {
                JobList.DoUpdateJobDetailsListForced();
            }
            if (JobList.JobDetails == null)
                return descriptions;

            foreach (JobDetails details in JobList.JobDetails)
            {
                string description = details.GetDescription();
                // For example, two jobs with the description "Repair 1042, Boiler check" and ids 5
                // and 9 give "Repair 1042, Boiler check" → 5 and "Repair 1042, Boiler check (9)" →
                // 9.
                if (descriptions.ContainsKey(description))
                {
                    description += " (" + details.JobID + ")";
                }
                // Should even the description with the id already be present, that job is left
                // out.
                if (!descriptions.ContainsKey(description))
                {
                    descriptions.Add(description, details.JobID);
                }
            }
            return descriptions;
        }

        private string GetDescription()
        {
            StringBuilder sb = new StringBuilder();
            // The display type is used when it is set, and the template name when it is not:
            // JobType "REP", no number and Title "Leak" give "REP, Leak".
            sb.Append(DisplayJobType != "" ? DisplayJobType : JobType);
            if (JobNumber != "")
                sb.Append(" " + JobNumber);
            if (Title != "")
                sb.Append(", " + Title);
            return sb.ToString();
        }

        /// <summary>
        /// Full3_With_Period gives three lines: the period's times, the job type and number, and
        /// the title.
        /// </summary>
        public string JobDescription(EJobDescriptionFormat aFormat, JobDetailPeriod aPeriod)
        {
            StringBuilder sb = new StringBuilder();
            if (aPeriod != null)
            {
                // A period starting at 09:30 for 45 minutes gives "09:30 - 10:15", followed by
                // "Repair 1042" and then "Boiler check" on their own lines.
                sb.Append(aPeriod.ScheduledDT.ToString("HH:mm") + " - " + aPeriod.ScheduledEnd.ToString("HH:mm"));
                sb.Append(Environment.NewLine);
            }
            sb.Append(DisplayJobType != "" ? DisplayJobType : JobType);
            if (JobNumber != "")
                sb.Append(" " + JobNumber);
            sb.Append(Environment.NewLine);
            // The title line is always added, so a job without a title ends in a line break.
            sb.Append(Title);
            return sb.ToString();
        }

        public override string ToString()
        {
            return GetDescription();
        }

        /// <summary>
        /// Jobs sort by their earliest period; jobs with no period go last, and equal starts keep
        /// the higher process order first.
        /// </summary>
        public int CompareTo(object obj)
        {
            JobDetails other = obj as JobDetails;
            // A null or non-JobDetails argument sorts after this job.
            if (other == null)
                return -1;

            JobDetailPeriod mine = JobPeriods.GetEarliestJobPeriod();
            JobDetailPeriod theirs = other.JobPeriods.GetEarliestJobPeriod();
            if (mine == null && theirs == null)
                return other.ProcessOrder.CompareTo(ProcessOrder);
            if (mine == null)
                return 1;
            if (theirs == null)
                return -1;

            // The earliest period of each job is compared, so a job with a later second period
            // still sorts by its first one.
            int result = mine.ScheduledDT.CompareTo(theirs.ScheduledDT);
            if (result == 0)
            {
                result = other.ProcessOrder.CompareTo(ProcessOrder);
            }
            return result;
        }

        #endregion
    }
}
