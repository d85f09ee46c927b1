/*
 * Reads timesheet options from the settings store and builds an in-memory, time-ordered list of
 * timesheet events. LoadFromDB fills a TimesheetEventList from the ts_events table sorted by time,
 * then can merge in availability periods. Multi-day availabilities are first cut into single-day
 * pieces using configurable start-of-day and end-of-day times, and each piece becomes a start
 * event and an end event placed by time. Availabilities on processed days or after today are left
 * out. Helper methods filter the list by job, time, event type or day, and TimesheetEvent tracks
 * edits to its type, time and reference so SaveToDB can choose between an insert and an update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aldator.Common;
using System.Data;
using Aldator.Connect.Common;
using System.Globalization;

namespace Aldator.Connect.JobLibrary.Timesheets
{
    /// <summary>
    /// Each property reads the settings store again on every access, so nothing here is cached.
    /// </summary>
    public static class TimesheetSettings
    {
        public static bool UseTimesheets { get
            {
                return Common.Settings.GetSettings("UseTimesheets").GetSettingValueBoolean("UseTimesheets", false);
            } }

        public static TimeSpan MinimumTimesheetPeriodLength { get
            {
                // The stored integer is read as minutes through TimeSpan(hours, minutes, seconds);
                // with no setting present the result is 1 minute.
                return new TimeSpan(0, Common.Settings.GetSettings("MinimumTimesheetPeriodLength").GetSettingValueInt("MinimumTimesheetSpan", 1 ), 0);
            } }
        public static TimeSpan MergeSmallOtherPeriods { get
            {
                // Also a number of minutes, 5 by default.
                return new TimeSpan(0, Common.Settings.GetSettings("MergeSmallOtherPeriods").GetSettingValueInt("MergeSmallOtherPeriods",5), 0);
            }
         }

        public static bool TimesheetsEnabled { get { return UseTimesheets; } }

        public static bool IncludeAvailability { get { return Common.Settings.GetSettings("IncludeAvailability").GetSettingValueBoolean("IncludeAvailability", true); } }
    }

    /// <summary>
    /// Maps a day key in the "d/M/yy" form produced by SplitIntoDays to that day's events.
    /// </summary>
    public class TimesheetEventsDay : Dictionary<string, TimesheetEventList>
    {

    }

    public class TimesheetEventList : List<TimesheetEvent>
    {
        public TimesheetEventList() : base() { }
        public TimesheetEventList(IEnumerable<TimesheetEvent> seed) : base(seed) {} 
        /// <summary>
        /// Compares each event's calendar day with the first event's day; an empty or one-item list
        /// returns false.
        /// </summary>
        public bool IsMoreThanOneDayPresent()
        {
            if (this.Count == 0) return false;

            DateTime initalDay = this[0].Time_Day;
            for (int i = 1; i < this.Count; i++)
            {
                if (this[i].Time_Day != initalDay) { return true; }
            }

            return false;
        }

        /// <summary>
        /// Groups events by day while keeping their order within each day; for example, an event on
        /// 5 March 2024 at 14:30 gets the key "5/3/24". The two-digit year means days exactly 100
        /// years apart share a key.
        /// </summary>
        public TimesheetEventsDay SplitIntoDays()
        {
            var seed = new TimesheetEventsDay();
            foreach (TimesheetEvent tsEvent in this)
            {
                string key = tsEvent.Time.ToString("d/M/yy", CultureInfo.InvariantCulture);

                if(seed.Keys.Contains(key))
                {
                    seed[key].Add(tsEvent);
                }else{
                    var newList = new TimesheetEventList(){tsEvent};
                    seed.Add(key, newList);
                }
            }

            return seed;
        }

        /// <summary>
        /// A default DateTime for dayToLoad means no day filter. Any other value is cut to midnight
        /// and limits rows to times strictly between that midnight and the next one. ORDER BY dt
        /// keeps the list chronological, which GetInsertionPoint depends on when availabilities are
        /// added.
        /// </summary>
        public void LoadFromDB(bool includeAvailabilities, List<DateTime> processedDays, DateTime dayToLoad)
        {
            this.Clear();
            string sql = "SELECT id,eventtype,dt,reference,jobid, foreignref, jobdescription, mileage, displayjobtype FROM ts_events";
            if (dayToLoad != new DateTime())
            {
                dayToLoad = new DateTime(dayToLoad.Year, dayToLoad.Month, dayToLoad.Day, 0, 0, 0);
                string sqlDayAddOn = " WHERE dt > '" + DatabaseSQLite.Sanitize(dayToLoad) + "' AND dt < '" + DatabaseSQLite.Sanitize(dayToLoad.AddDays(1)) + "'";
                sql = sql + sqlDayAddOn;
            }
            sql = sql + " ORDER BY dt";
            DataTable dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
            // When the query returns no table, the list stays empty, but availabilities can still
            // be added below.
            if (dt != null)
            {
                foreach (DataRow row in dt.Rows)
                {
                    TimesheetEvent newEvent = new TimesheetEvent();
                    newEvent.LoadFromRow(row);
                    this.Add(newEvent);
                }
            }
            if (includeAvailabilities)
                AddAvailabilities(processedDays, dayToLoad);
        }

        /// <summary>
        /// Adds an event pair for each non-deleted availability piece that falls on today or
        /// earlier and is not on a processed day. Any exception raises an alert, and the events
        /// already inserted stay in the list.
        /// </summary>
        private void AddAvailabilities(List<DateTime> processedDays, DateTime dayToLoad)
        {
            try
            {
                if (!TimesheetSettings.IncludeAvailability)
                    return;
                // With no list from the caller, the processed days are read from ts_processed.
                if (processedDays == null)
                    processedDays = GetProcessedDays();
                bool dayFilterEnabled = dayToLoad != new DateTime();
                List<Availability> availabilities = SplitMultiDayAvailabilities();
                // This holds tomorrow's date, so the "earlier than" test below admits today and
                // any past day.
                DateTime today = TConverting.GetCurrentDT().AddDays(1).Date;
                foreach (Availability availability in availabilities)
                {
                    if (!availability.Deleted)
                    {
                        DateTime availabilityDate = availability.FromDT.Date;
                        if ((DateTime.Compare(availabilityDate, today) < 0) && ((!IsDateInDateTimeList(processedDays, availabilityDate))))
                        {
                            // The day filter compares only day and month, not year.
                            if (!dayFilterEnabled || ((availabilityDate.Day == dayToLoad.Day) && (availabilityDate.Month == dayToLoad.Month)))
                            {
                                AddAvailability(availability);
                            }
                        }
                    }

                }
            }
            catch(Exception ex)
            {
                AlertHandler.SendAlert(5541,  "A problem occurred adding availability to the timesheet events", ex, 3);
            }
        }

        /// <summary>
        /// Rescans from the start after every split until no non-deleted entry spans more than one
        /// date. This ends because every piece SplitAvailability produces starts and ends on the
        /// same date. Deleted entries are never split.
        /// </summary>
        private List<Availability> SplitMultiDayAvailabilities()
        {
            List<Availability> list = AvailabilityManager.CloneAvailability();
            bool allSplit = false;
            while (!allSplit)
            {
                allSplit = true;
                for (int i = 0; i < list.Count; i++)
                {
                    Availability availability = list[i];
                    if (!availability.Deleted)
                    {
                        if (availability.FromDT.Date != (availability.ToDT.Date))
                        {
                            SplitAvailability(availability, list, i);
                            allSplit = false;
                            break;
                        }
                    }

                }
            }
            return list;
        }


        /// <summary>
        /// Only the hour and minute of the StartOfDay and EndOfDay settings are used, with defaults
        /// of 08:00 and 18:00. For example, Mon 14:00 to Wed 10:00 becomes Mon 14:00–18:00, Tue
        /// 08:00–18:00 and Wed 08:00–10:00.
        /// </summary>
        private void SplitAvailability(Availability availability, List<Availability> list, int index)
        {
            DateTime startOfDay = Aldator.Connect.Common.Settings.GetSettings("SplitAvailability").GetSettingValueDateTime("StartOfDay", new DateTime(2000, 1, 1, 8, 0, 0));
            DateTime endOfDay = Aldator.Connect.Common.Settings.GetSettings("SplitAvailability").GetSettingValueDateTime("EndOfDay", new DateTime(2000, 1, 1, 18, 0, 0));

            List<Availability> splitAvails = new List<Availability>();

            DateTime availDate = availability.FromDT;
            while (availDate.Date <= availability.ToDT.Date)
            {
                Availability newAvailability = new Availability();
                newAvailability.AvailabilityID = availability.AvailabilityID;
                newAvailability.AvailabilityType = availability.AvailabilityType;
                newAvailability.Deleted = availability.Deleted;
                newAvailability.Weekday = availability.Weekday;
                if (availDate.Date == availability.FromDT.Date)
                {
                    newAvailability.FromDT = availability.FromDT;
                    newAvailability.ToDT = availDate.Date.AddHours(endOfDay.Hour).AddMinutes(endOfDay.Minute);
                }
                else if (availDate.Date == availability.ToDT.Date)
                {
                    newAvailability.FromDT = availDate.Date.AddHours(startOfDay.Hour).AddMinutes(startOfDay.Minute);
                    newAvailability.ToDT = availability.ToDT;
                }
                else
                {
                    newAvailability.FromDT = availDate.Date.AddHours(startOfDay.Hour).AddMinutes(startOfDay.Minute);
                    newAvailability.ToDT = availDate.Date.AddHours(endOfDay.Hour).AddMinutes(endOfDay.Minute);
                }
                // Drops pieces with no length; for example, a start at Mon 19:00 gives Mon
                // 19:00–18:00, which is skipped.
                if (newAvailability.FromDT < newAvailability.ToDT)
                    splitAvails.Add(newAvailability);
                availDate = availDate.AddDays(1);
            }
            if (splitAvails.Count > 0)
            {
                // The first piece replaces the original in place. Each later piece is inserted at
                // index + 1, so pieces [A,B,C] end up as A,C,B. AddAvailability places events by
                // time, so this order does not carry into the event list.
                list[index] = splitAvails[0];
                for (int i = 1; i < splitAvails.Count; i++)
                    list.Insert(index + 1, splitAvails[i]);
            }
            else
                list.Remove(availability);
        }

        /// <summary>
        /// Matches on calendar date only; the time of day on either side is ignored.
        /// </summary>
        private bool IsDateInDateTimeList(List<DateTime> list, DateTime queryDate)
        {
            foreach(DateTime date in list)
            {
                if (((date.Day == queryDate.Day) && (date.Month == queryDate.Month) && ((date.Year == queryDate.Year))))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Start and end events share one new GUID and the availability id, which ties the pair
        /// together. Each event is placed by time, not appended.
        /// </summary>
        private void AddAvailability(Availability availability)
        {
            string guid = Guid.NewGuid().ToString();
            TimesheetEvent tsEvent = new TimesheetEvent();
            tsEvent.EventType = ETimesheetEvent.AvailabilityStart;
            tsEvent.Time = availability.FromDT;
            tsEvent.Reference = availability.GetTypeName();
            tsEvent.AvailabilityGuid = guid;
            tsEvent.AvailabilityId = availability.AvailabilityID;
            this.Insert(GetInsertionPoint(tsEvent),  tsEvent);
            tsEvent = new TimesheetEvent();
            tsEvent.EventType = ETimesheetEvent.AvailabilityEnd;
            tsEvent.Time = availability.ToDT;
            tsEvent.Reference = availability.GetTypeName();
            tsEvent.AvailabilityGuid = guid;
            tsEvent.AvailabilityId = availability.AvailabilityID;
            this.Insert(GetInsertionPoint(tsEvent), tsEvent);
        }

        /// <summary>
        /// Returns the index of the first event strictly later than the new one, so an event with
        /// an equal time goes after existing ones and a sorted list stays sorted.
        /// </summary>
        private int GetInsertionPoint(TimesheetEvent tsEvent)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (DateTime.Compare(this[i].Time, tsEvent.Time) > 0)
                    return i;
            }
            return this.Count;
        }

        /// <summary>
        /// Each stored day is cut to midnight so it can be compared as a calendar date.
        /// </summary>
        public static List<DateTime> GetProcessedDays()
        {
            List<DateTime> retVal = new List<DateTime>();
            const string sql = "SELECT day FROM ts_processed";
            foreach (DataRow row in DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql).Rows)
            {
                DateTime date = TConverting.ToDateTime(row[0].ToString());
                date = date.Date;
                retVal.Add(date);
            }
            return retVal;
        }

        public TimesheetEventList GetAllEventsForAGivenJob(int aJobId)
        {
            // An ignoreIndex of -1 skips nothing, because list indices start at 0.
            return GetAllEventsForAGivenJob(aJobId, -1);
        }

        /// <summary>
        /// The returned list is new but holds the same event objects, so changing an event through
        /// it changes it here too.
        /// </summary>
        public TimesheetEventList GetAllEventsForAGivenJob(int aJobId, int ignoreIndex)
        {
            TimesheetEventList matchingList = new TimesheetEventList();
            for (int i = 0; i < Count; i++)
            {
                if (this[i].JobID == aJobId && i != ignoreIndex)
                {
                    matchingList.Add(this[i]);
                }
            }

            return matchingList;
        }

        /// <summary>
        /// An event matches when comparisonDateTime.CompareTo(event.Time) equals comparisonType
        /// exactly. So 0 selects events at that instant, and the sign selects events after it
        /// (negative) or before it (positive).
        /// </summary>
        public TimesheetEventList GetAllEventsBasedOnDateTime(DateTime comparisonDateTime, int comparisonType)
        {
            TimesheetEventList matchingList = new TimesheetEventList();
            for (int i = 0; i < Count; i++)
            {
                if (comparisonDateTime.CompareTo(this[i].Time) == comparisonType)
                {
                    matchingList.Add(this[i]);
                }
            }

            return matchingList;
        }

        public bool IsAnEventWithGivenEventTypePresent(ETimesheetEvent eventType)
        {
            foreach(TimesheetEvent tsEvent in this)
            {
                if(tsEvent.EventType == eventType)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift items still to be visited. Because Time_Day
        /// is midnight, a lastProcessedDay with a time part, such as 10 March 09:00, also removes
        /// that day's own events.
        /// </summary>
        public void ClearDataBeforeGivenDay(DateTime lastProcessedDay)
        {
            for (int i = Count - 1; i >= 0; i --)
            {
                if (this[i].Time_Day < lastProcessedDay)
                {
                    RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Changed turns true only through the EventType, Time and Reference setters; the other
    /// properties do not touch it.
    /// </summary>
    public class TimesheetEvent
    {
        private string m_availabilityGuid = null;
        private ETimesheetEvent m_EventType;
        private DateTime m_Time;
        private int m_jobID;
        private string m_displayJobType = "";
        private int m_availabilityId = -1;
        private int m_mileage = -1;
        private string m_foreignRef = "";
        private string m_jobDescription = "";
        private string m_Reference = "";
        /// <summary>
        /// Stays -1 until LoadFromRow sets it from the database row.
        /// </summary>
        private int m_ID = -1;

        public override string ToString()
        {
            return EventType.ToString() + " " + Time.ToString("dd/MMM/yyyy HH:mm");
        }

        public string DisplayJobType
        {
            get { return m_displayJobType; }
            set { m_displayJobType = value; }
        }

        public int AvailabilityId
        {
            get { return m_availabilityId; }
            set { m_availabilityId = value; }
        }

        public string AvailabilityGuid
        {
            get { return m_availabilityGuid; }
            set { m_availabilityGuid = value; }
        }

        public int Mileage
        {
            get { return m_mileage; }
            set { m_mileage = value; }
        }

        public TimesheetEvent Copy()
        {
            // Changed is assigned before EventType, Time and Reference, and their setters set it
            // to true whenever a value differs from the new object's defaults. Mileage,
            // DisplayJobType, AvailabilityId and ID are not copied.
            TimesheetEvent copyEvent = new TimesheetEvent()
            {
                AvailabilityGuid = AvailabilityGuid,
                Changed = Changed,
                EventType = EventType,
                JobID = JobID,
                Reference = Reference,
                Time = Time,
                ForeignRef = ForeignRef,
                JobDescription = JobDescription
            };
            return copyEvent;
        }

        public bool Changed { get; private set; }

        public ETimesheetEvent EventType
        {
            get { return m_EventType; }
            set
            {
                if (m_EventType != value)
                {
                    m_EventType = value;
                    Changed = true;
                }
            }
        }

        public TimesheetEvent()
        {
            Changed = false;
        }

        /// <summary>
        /// Changed is cleared first, but the setters that follow set it to true whenever a passed
        /// value differs from the field's default.
        /// </summary>
        public TimesheetEvent(ETimesheetEvent aEventType, DateTime aDT, string aReference)
        {
            Changed = false;
            EventType = aEventType;
            Time = aDT;
            Reference = aReference;
        }

        public TimesheetEvent(ETimesheetEvent aEventType, DateTime aDT, string aReference, int aJobId, string foreignRef, string jobDescription, string jobType)
        {
            Changed = false;
            EventType = aEventType;
            Time = aDT;
            Reference = aReference;
            JobID = aJobId;
            ForeignRef = foreignRef;
            JobDescription = jobDescription;
            DisplayJobType = jobType;
        }

        public DateTime Time
        {
            get { return m_Time; }
            set
            {
                if (m_Time != value)
                {
                    m_Time = value;
                    Changed = true;
                }
            }
        }

        public DateTime Time_Day // Only return the date - this is commonly used for grouping. Day object!
        {
            get { return new DateTime(m_Time.Year, m_Time.Month, m_Time.Day); }
        }

        public int JobID
        {
            get { return m_jobID; }
            set { m_jobID = value; }
        }

        public string ForeignRef
        {
            get { return m_foreignRef; }
            set { m_foreignRef = value; }
        }

        public string JobDescription
        {
            get { return m_jobDescription; }
            set { m_jobDescription = value; }
        }

        public string Reference
        {
            get { return m_Reference; }
            set
            {
                if (m_Reference != value)
                {
                    m_Reference = value;
                    Changed = true;
                }
            }
        }



        public int ID { get { return m_ID; } }

        /// <summary>
        /// Writes the type, time and reference fields directly, bypassing the setters, so a freshly
        /// loaded event keeps Changed false. An unrecognised event type falls back to Unknown.
        /// </summary>
        public void LoadFromRow(DataRow aDataRow)
        {
            m_ID = TConverting.ToInt(aDataRow["id"].ToString(), 0);
            m_Time = TConverting.ToDateTime(aDataRow["dt"].ToString());
            m_EventType = (ETimesheetEvent)(TConverting.EnumParse(aDataRow["eventtype"].ToString(), ETimesheetEvent.Unknown, 0x0ed1));
            m_Reference = aDataRow["reference"].ToString();
            JobID = DatabaseSQLite.LoadIntegerFromField(aDataRow, "jobid", 0);
            ForeignRef = aDataRow["foreignref"].ToString();
            JobDescription = aDataRow["jobdescription"].ToString();
            Mileage = TConverting.ToInt(aDataRow["mileage"].ToString());
            DisplayJobType = aDataRow["displayjobtype"].ToString();
            
        }

        protected void InsertIntoDB()
        {
            // The time is written as "yyyy-MM-dd HH:mm:ss", and the new row's id is not read back
            // into this object.
            string sql = "INSERT INTO ts_events (eventtype,dt,reference,jobid,foreignref,jobdescription,mileage,displayjobtype) VALUES ('" + EventType.ToString() + "','" + Time.ToString("yyyy-MM-dd HH:mm:ss") + "','" + DatabaseSQLite.Sanitize(Reference) + "','" + DatabaseSQLite.Sanitize(JobID) + "','" + DatabaseSQLite.Sanitize(ForeignRef) + "','" + DatabaseSQLite.Sanitize(JobDescription) + "','" + DatabaseSQLite.Sanitize(Mileage) + "','" + DatabaseSQLite.Sanitize(DisplayJobType) + "')";
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
        } 

        protected void UpdateIntoDB()
        {
            string sql = "UPDATE ts_events SET eventtype='" + EventType.ToString() + "',dt='" + Time.ToString("yyyy-MM-dd HH:mm:ss") + "',reference='" + DatabaseSQLite.Sanitize(Reference) + "',jobid='" + DatabaseSQLite.Sanitize(JobID) + "',foreignref='" + DatabaseSQLite.Sanitize(ForeignRef) + "',jobdescription='" + DatabaseSQLite.Sanitize(JobDescription) + "',mileage='" + DatabaseSQLite.Sanitize(Mileage) + "',displayjobtype='" + DatabaseSQLite.Sanitize(DisplayJobType) + "' WHERE id='" + ID.ToString() + "'";
            DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
        }

        /// <summary>
        /// A null scalar result counts as zero rows.
        /// </summary>
        protected bool ExistsInDB()
        {
            string sql = "SELECT COUNT(*) FROM ts_events WHERE id='" + ID.ToString() + "'";
            object result = DatabaseSQLite.ExecuteScalar(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
            return (result == null ? 0 : TConverting.ToInt(result.ToString(), 0)) > 0;
        } 

        /// <summary>
        /// Availability start and end events are never stored. For other events, an existing row is
        /// updated only when Changed is set, and a missing row is inserted.
        /// </summary>
        public void SaveToDB()
        {
            if (EventType == ETimesheetEvent.AvailabilityStart || EventType == ETimesheetEvent.AvailabilityEnd)
                return;
            if (ExistsInDB())
            {
                if (Changed)
                    UpdateIntoDB();
            }
            else
                InsertIntoDB();
        }
    }
}
