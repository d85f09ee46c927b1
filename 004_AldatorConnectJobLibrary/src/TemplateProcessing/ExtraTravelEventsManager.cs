/*
 * Drives the break recorder, turning each start or stop entry into timesheet and archive records,
 * job history, a server message and a saved mode. The current state lives in three system
 * directory keys: SetMode writes them, and GetEventJobMode, IsInRecorderMode and GetBreakMenuText
 * read them. A button press goes through ToggleBreakClicked, which stores the job and shows a
 * confirmation dialog. The confirm handler then builds an entry, picks the job with GetRelevantJob
 * and passes both to AddAndSendNewItem. The option list and menu visibility come from a shared
 * ExtraTravelEventsInfo, created when the class is first used and rebuilt by Reset.
 */
using Android.Content;
using Android.Widget;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.JobData;
using static Aldator.Connect.JobLibrary.JobData.TravelEvent;
using Aldator.Connect.JobLibrary.Timesheets;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aldator.Connect.Common.ServerCommunication;
using Android.Content.Res;
using Aldator.Connect.JobLibrary.EventsArchive;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    public static class ExtraTravelEventsManager
    {
        private const string SYS_DIR_EXTRA_TRAVEL_EVENT_MODE_KEY = "extra.travel.event.mode";
        private const string SYS_DIR_EXTRA_TRAVEL_EVENT_DT_KEY = "extra.travel.event.dt";
        private const string SYS_DIR_EXTRA_TRAVEL_EVENT_JOB_MODE_KEY = "extra.travel.event.jobmode";
        /// <summary>
        /// Text stored under the mode key when no recording is running; IsInRecorderMode treats
        /// this text, like an empty value, as idle.
        /// </summary>
        private const string TRAVEL_EVENT_IDLE_MODE = "recorder not on";

        /// <summary>
        /// Its constructor queries the company databases, so that work happens when the class is
        /// initialised. Reset replaces it with a freshly loaded instance.
        /// </summary>
        private static ExtraTravelEventsInfo m_info = new ExtraTravelEventsInfo();

        #region Break clearance
        /// <summary>
        /// Records and sends a Stop entry with no job whenever the stored job mode is anything
        /// other than NotApplicable.
        /// </summary>
        public static void ClearBreakIfPresent()
        {
            if (GetEventJobMode() != BreakRecorderMode.NotApplicable)
            {
                AddAndSendNewItem(new ExtraTravelEventItem("Break", TConverting.GetCurrentDT(), ExtraTravelEventType.Stop), null);
            }
        }

        /// <summary>
        /// Unlike ClearBreakIfPresent, this only rewrites the stored keys to the idle state; it
        /// produces no timesheet entry, job history or server message.
        /// </summary>
        public static void ClearBreakSystemKey()
        {
            if (GetEventJobMode() != BreakRecorderMode.NotApplicable)
            {
                SetMode(ExtraTravelEventType.Stop, "Break");
            }
        }

        /// <summary>
        /// Narrower than ClearBreakIfPresent, because a break started outside a job (OutsideOfAJob)
        /// is left running.
        /// </summary>
        public static void ClearJobBreakIfPresent()
        {
            BreakRecorderMode mode = GetEventJobMode();
            if (mode == BreakRecorderMode.ArrivedAtAJob || mode == BreakRecorderMode.TravellingInAJob)
            {
                AddAndSendNewItem(new ExtraTravelEventItem("Break", TConverting.GetCurrentDT(), ExtraTravelEventType.Stop), null);
            }
        }
        #endregion

        #region Loading/saving job info
        public static void Reset()
        {
            m_info = new ExtraTravelEventsInfo();
        }

        public static ExtraTravelEventsInfo GetInfo()
        {
            return m_info;
        }

        /// <summary>
        /// Shown only when the table was found and returned at least one row; Data can be null if
        /// loading failed partway.
        /// </summary>
        public static bool DisplayMenuItem()
        {
            return
                m_info.DoesRLCTableExist
                &&
                m_info.Data != null
                &&
                m_info.Data.Count > 0;
        }

        /// <summary>
        /// Retrieve list from the appropriate database table
        /// </summary>
        /// <returns></returns>
        public static List<string> GetOptions()
        {
            return m_info.Data;
        }

        /// <summary>
        /// Ends any events which are in a "on" state to put back into a travel not recorded mode
        /// </summary>
        public static void CheckForUnfinishedEvents(Job job)
        {
            try
            {
                if (job.ExtraTravelEvents != null && job.ExtraTravelEvents.Count > 0)
                {
                    // Only the final entry is checked. A Start there means the recorder was left
                    // on, so a Stop with the same description and the current time is appended and
                    // sent.
                    ExtraTravelEventItem lastGlobalEvent = job.ExtraTravelEvents[job.ExtraTravelEvents.Count - 1];

                    if (lastGlobalEvent.Type == ExtraTravelEventType.Start)
                    {
                        AddAndSendNewItem(new ExtraTravelEventItem(lastGlobalEvent.Description, TConverting.GetCurrentDT(), ExtraTravelEventType.Stop), job);
                    }
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(AlertHandler.BASIC_WARNING_ALERT_ID + 39, "A problem occurred checking for any unfinished time recorder events", ex);
            }
        }

        /// <summary>
        /// This function is common whether the event is on a per job basis or not
        /// </summary>
        public static void AddAndSendNewItem(ExtraTravelEventItem item, Job job)
        {
            // The setting is read on each call. When it is off or cannot be read, the entry only
            // updates the mode, the job and the server.
            if (AddRecorderEventToDailyRecord)
            {
                TimesheetEvent newEvent;
                // Every type other than Start, including Stop, is logged as RecorderEnd.
                if (item.Type == ExtraTravelEventType.Start)
                {
                    newEvent = new TimesheetEvent(ETimesheetEvent.RecorderStart, item.DT, item.Description);
                }
                else
                {
                    newEvent = new TimesheetEvent(ETimesheetEvent.RecorderEnd, item.DT, item.Description);
                }
                TimesheetsManager.AppendNew(newEvent, 6899);
                EventsArchiveManager.AddItem(EventsArchiveEventType.RECORDER, item.Type.ToString(), item.Description, "", item.DT);
            }

            //This is before anything else, as we don't want to reset the mode too early whilst still checking if the user has arrived at the job.
            SetMode(item.Type, item.Description);

            if (job != null)
            {
                // The entry is added in place to the caller's Job object before it is saved, so
                // job.ExtraTravelEvents must already exist.
                job.ExtraTravelEvents.Add(item);
                //Save job to database with extra travel events saved as well
                job.SaveJobToDatabase();
            }
            //Sending to server cannot go first as there is code that relies on the mode, e.g. HasUserArrivedAtJob()
            item.SendToServer(job == null ? 0 : job.JobID);
        }
        #endregion
        #region Mode
        /// <summary>
        /// Stop always stores the idle text and NotApplicable, whatever the job state. For Start,
        /// no current job gives OutsideOfAJob, a current job without an arrival gives
        /// TravellingInAJob, and one with an arrival gives ArrivedAtAJob. The time stored is the
        /// current time, not the entry's own DT.
        /// </summary>
        private static void SetMode(ExtraTravelEventType type, string description)
        {
            if (type == ExtraTravelEventType.Stop)
            {
                description = TRAVEL_EVENT_IDLE_MODE;
            }

            bool isWithinJob = CurrentJobManager.IsACurrentJobPresent();
            bool hasArrived = false;

            if (isWithinJob)
            {
                hasArrived = HasUserArrivedAtJob();
            }

            BreakRecorderMode mode;
            if (type == ExtraTravelEventType.Start)
            {
                if (!isWithinJob)
                {
                    mode = BreakRecorderMode.OutsideOfAJob;
                }
                else if (!hasArrived)
                {
                    mode = BreakRecorderMode.TravellingInAJob;
                }
                else
                {
                    mode = BreakRecorderMode.ArrivedAtAJob;
                }
            }
            else
            {
                mode = BreakRecorderMode.NotApplicable;
            }

            SysDirManager.SaveSysdirValue(SYS_DIR_EXTRA_TRAVEL_EVENT_MODE_KEY, description);
            SysDirManager.SaveSysdirValue(SYS_DIR_EXTRA_TRAVEL_EVENT_DT_KEY, TConverting.GetCurrentDT().ToString("yyyy-MM-ddTHH:mm:ss"));
            SysDirManager.SaveSysdirValue(SYS_DIR_EXTRA_TRAVEL_EVENT_JOB_MODE_KEY, mode.ToString());
        }

        /// <summary>
        /// Returns true when the job's template has no travel events. Otherwise it reads the job's
        /// stored XML: no arrived node means false, arrivals without any resettravel node mean
        /// true, and when both exist the latest times are compared. Example: an arrival at 09:00
        /// and a reset at 09:30 give false, an arrival at 10:00 and a reset at 09:30 give true, and
        /// equal times give true. Any exception raises an alert and yields false.
        /// </summary>
        private static bool HasUserArrivedAtJob()
        {
            try
            {
                int jobId = CurrentJobManager.GetCurrentJobID();
                if (!Template.DoesTemplateIncludeTravelEvents(JobData.JobDetails.GetJobDetails(jobId).JobType))
                {
                    return true;
                }

                string xml = JobData.JobList.GetJobXMLDataFromDatabase(jobId);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);

                XmlElement job = JobData.Job.GetJobElement(doc);
                if (job == null)
                {
                    return false;
                }

                List<XmlNode> arrivals = XMLFuncs.FindNodesNonRecursive("arrived", job);
                List<XmlNode> resets = XMLFuncs.FindNodesNonRecursive("resettravel", job);
                if (resets.Count == 0 && arrivals.Count > 0)
                {
                    return true;
                }
                else if (arrivals.Count == 0)
                {
                    return false;
                }

                DateTime mostRecentReset = GetMostRecentDT(resets);
                DateTime mostRecentArrival = GetMostRecentDT(arrivals);

                if (mostRecentReset > mostRecentArrival)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                AlertHandler.SendAlert(6907, "A problem occurred in ExtraTravelEventsManager.HasUserArrivedAtJob", ex);
            }
            return false;
        }
        

        /// <summary>
        /// Starts from DateTime's default value, which is also the result when no node has a dt
        /// child; nodes without dt are skipped. Example: dt values of 08:15 and 12:40 return 12:40.
        /// </summary>
        private static DateTime GetMostRecentDT(List<XmlNode> eventNodes)
        {
            DateTime mostRecent = new DateTime();

            foreach (XmlNode eventNode in eventNodes)
            {
                XmlNode dtNode = XMLFuncs.FindNodeNonRecursive("dt", eventNode);
                if (dtNode != null)
                {
                    DateTime eventDT = TConverting.ToDateTime(dtNode.InnerText);
                    if (eventDT > mostRecent)
                    {
                        mostRecent = eventDT;
                    }
                }
            }
            return mostRecent;
        }

        public static BreakRecorderMode GetEventJobMode()
        {
            // An unset or empty key means no break is active and maps to NotApplicable; any other
            // text is parsed with OutsideOfAJob given as the default.
            string str = SysDirManager.GetSysDirValue(SYS_DIR_EXTRA_TRAVEL_EVENT_JOB_MODE_KEY, "");
            if (str == null || str == "")
            {
                return BreakRecorderMode.NotApplicable;
            }
            else
            {
                return (BreakRecorderMode)TConverting.EnumParse(str, BreakRecorderMode.OutsideOfAJob, 6906);
            }
        }

        private static DateTime? GetDTOfLastRecorderEvent()
        {
            // Returns null when the key is unset or empty, so GetBreakMenuText falls back to a
            // plain End Break.
            string dt = SysDirManager.GetSysDirValue(SYS_DIR_EXTRA_TRAVEL_EVENT_DT_KEY, "");
            if (dt == "")
            {
                return null;
            }
            else
            {
                return TConverting.ToDateTime(dt, (DateTime?)null);
            }
        }

        public static bool IsInRecorderMode()
        {
            string mode = GetRecorderMode();
            // An unset key yields the idle text through the default, so both unset and idle read
            // as not recording.
            return mode != "" && mode != TRAVEL_EVENT_IDLE_MODE;
        }

        public static string GetRecorderMode()
        {
            return SysDirManager.GetSysDirValue(SYS_DIR_EXTRA_TRAVEL_EVENT_MODE_KEY, TRAVEL_EVENT_IDLE_MODE);
        }
        #endregion

        #region Break checkbox settings
        /// <summary>
        /// Read from the AddRecorderEventToDailyRecord settings group under the UseTimesheets
        /// value; any failure is logged and treated as off.
        /// </summary>
        private static bool AddRecorderEventToDailyRecord
        {
            get
            {
                try
                {
                    return Settings.GetSettings("AddRecorderEventToDailyRecord")
                        .GetSettingValueBoolean("UseTimesheets", false);
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog(ex);
                    return false;
                }
            }
        }

        public static bool RecordBreaks
        {
            get
            {
                try
                {
                    // As with the daily record setting, any failure is logged and reported as
                    // false.
                    return Settings.GetSettings("RecordBreaks")
                        .GetSettingValueBoolean("RecordBreaks", false);
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog(ex);
                    return false;
                }
            }
        }
        #endregion

        #region Break labour rate
        public static string BreakLabourRateName
        {
            get
            {
                try
                {
                    // An unset value returns an empty string, while an exception returns N/A, so
                    // callers can tell the two cases apart.
                    return SharedSysDirManager.GetSysDirValue("company.shared.timerecorderlabourrate.1", "");
                }
                catch (Exception ex)
                {
                    Log.WriteErrorLog(ex);
                    return "N/A";
                }
            }
        }

        public static string GetBreakMenuText()
        {
            if (IsInRecorderMode())
            {
                DateTime? lastEvent = GetDTOfLastRecorderEvent();
                if (lastEvent != null)
                {
                    TimeSpan elapsed = TConverting.GetCurrentDT() - lastEvent.Value;
                    // A count is shown only after more than a full minute, truncated to whole
                    // minutes. Example: 1.5 minutes gives End Break (1 min), 12.7 minutes gives
                    // End Break (12 mins), and exactly one minute or less gives End Break.
                    if (elapsed.TotalMinutes > 1)
                    {
                        int minutes = (int)elapsed.TotalMinutes;
                        if (minutes == 1)
                        {
                            return "End Break (1 min)";
                        }
                        else
                        {
                            return "End Break (" + minutes.ToString() + " mins)";
                        }
                    }
                    return "End Break";
                }
                return "End Break";
            }
            else
            {
                return "Start Break";
            }
        }
        #endregion

        #region Break start/stop buttons
        /// <summary>
        /// Shared between ToggleBreakClicked and the dialog callbacks, because the callbacks
        /// receive no job. Every confirm or decline clears it.
        /// </summary>
        private static Job m_passedJob = null;

        public static void ToggleBreakClicked(Context context, Job job)
        {
            m_passedJob = job;
            // The stored mode decides which dialog opens, so the same button toggles between
            // starting and stopping a break.
            if (IsInRecorderMode())
            {
                StopBreakClicked(context);
            }
            else
            {
                StartBreakClicked(context);
            }
        }
        #region Start Break
        private static void StartBreakClicked(Context context)
        {
            AndroidDialogBox.ShowDialogBox(context, "Start Break?", "Please confirm you are starting your break", "Yes", "No", StartBreakConfirmed, StartBreakDeclined);
        }

        private static void StartBreakDeclined(Object sender, DialogClickEventArgs e)
        {
            m_passedJob = null;
        }

        private static void StartBreakConfirmed(Object sender, DialogClickEventArgs e)
        {
            ExtraTravelEventItem item = new ExtraTravelEventItem("Break", TConverting.GetCurrentDT(), ExtraTravelEventType.Start);
            Job job = GetRelevantJob();
            AddAndSendNewItem(item, job);
            Toast.MakeText(AppStorage.GetAppStorageInstance().ContextManager.CurrentContext, "Break started", ToastLength.Short).Show();
            m_passedJob = null;
        }
        #endregion

        #region Stop Break
        private static void StopBreakClicked(Context context)
        {
            AndroidDialogBox.ShowDialogBox(context, "Stop Break?", "Please confirm you are ending your break", "Yes", "No", StopBreakConfirmed, StopBreakDeclined);
        }

        private static void StopBreakDeclined(Object sender, DialogClickEventArgs e)
        {
            m_passedJob = null;
        }

        private static void StopBreakConfirmed(Object sender, DialogClickEventArgs e)
        {
            ExtraTravelEventItem item = new ExtraTravelEventItem("Break", TConverting.GetCurrentDT(), ExtraTravelEventType.Stop);
            Job job = GetRelevantJob();
            AddAndSendNewItem(item, job);
            Toast.MakeText(AppStorage.GetAppStorageInstance().ContextManager.CurrentContext, "Break ended", ToastLength.Short).Show();
            m_passedJob = null;
        }
        #endregion

        /// <summary>
        /// Returns null when no job is current, so the entry is not stored on any job and is sent
        /// with job ID 0. The passed job object is reused only if its ID matches the current job;
        /// otherwise a fresh Job is loaded from the database.
        /// </summary>
        private static Job GetRelevantJob()
        {
            Job job = null;
            if (CurrentJobManager.IsACurrentJobPresent())
            {
                int jobID = CurrentJobManager.GetCurrentJobID();
                if (m_passedJob != null && m_passedJob.JobID == jobID)
                {
                    job = m_passedJob;
                }
                else
                {
                    job = new Job();
                    job.LoadDataFromDataBase(jobID);
                }
            }
            return job;
        }
        #endregion
    }
}
