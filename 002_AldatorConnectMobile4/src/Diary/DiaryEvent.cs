/*
 * Builds the list of coloured time blocks for a one-day diary view and provides the measurements
 * used to lay them out. LoadDataForGivenDay pulls job periods, availability records and diary
 * notes from the job library into DiaryEvent objects, each with colours, text, a start and an end.
 * It then sorts them by start time through DiaryEvent.CompareTo. DiaryEvent also holds layout
 * state (column, width proportion, left/right, neighbouring events, processed flag and its text
 * view), which is set from outside this class. DiaryEventList adds helpers to drop zero-length
 * events, test overlap, find the overall time span and count the most events overlapping at once.
 * DiaryTextView can draw a single circle marker over its text.
 */
using Android.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using Aldator.Connect.JobLibrary;
using Aldator.Common;
using Aldator.ConnectMobile4.Support;

namespace Aldator.ConnectMobile4.Diary
{
    /// <summary>
    /// One block in the day view. Ordering compares Start only, so two events starting at the same
    /// moment compare equal.
    /// </summary>
    public class DiaryEvent : IComparable
    {
        #region Fields

        /// <summary>
        /// Stays -1 unless the event was built from an availability record in
        /// GetAvailabilityForGivenDay.
        /// </summary>
        private int m_availibilityID = -1;
        private bool m_processed = false;
        private DiaryTextView m_tView;
        private DiaryEventType m_eventType;
        private DateTime m_start, m_end;
        private string m_displayText;
        private string m_boldText;
        private Color m_backColour;
        private Color m_foreColour;
        /// <summary>
        /// Links to neighbouring events, also reachable through LeftEvent and TopEvent; nothing in
        /// this class assigns them.
        /// </summary>
        public DiaryEvent m_leftEvent;
        public DiaryEvent m_topEvent;
        private float m_widthProportion;
        private int m_displayColumn;
        private int m_left;
        private int m_right;
        /// <summary>
        /// Set only for job events; notes and availability blocks keep 0.
        /// </summary>
        private int m_jobId;
        /// <summary>
        /// Null means no icon is shown; job events get the notes icon when the job has notes.
        /// </summary>
        private int? m_iconResourceID = null;

        #endregion

        #region Public Accessors

        public bool Processed
        {
            get
            {
                return m_processed;
            }
            set
            {
                m_processed = value;
            }
        }

        public DiaryTextView TView
        {
            get
            {
                return m_tView;
            }
            set
            {
                m_tView = value;
            }
        }

        public DiaryEventType EventType
        {
            get
            {
                return m_eventType;
            }
            set
            {
                m_eventType = value;
            }
        }

        public DateTime Start
        {
            get
            {
                return m_start;
            }
            set
            {
                m_start = value;
            }
        }

        public DateTime End
        {
            get
            {
                return m_end;
            }
            set
            {
                m_end = value;
            }
        }

        public string DisplayText
        {
            get
            {
                return m_displayText;
            }
            set
            {
                m_displayText = value;
            }
        }

        public string BoldText
        {
            get
            {
                return m_boldText;
            }
            set
            {
                m_boldText = value;
            }
        }

        public Color BackColour
        {
            get
            {
                return m_backColour;
            }
            set
            {
                m_backColour = value;
            }
        }

        public Color ForeColour
        {
            get
            {
                return m_foreColour;
            }
            set
            {
                m_foreColour = value;
            }
        }

        public DiaryEvent LeftEvent
        {
            get
            {
                return m_leftEvent;
            }
            set
            {
                m_leftEvent = value;
            }
        }

        public DiaryEvent TopEvent
        {
            get
            {
                return m_topEvent;
            }
            set
            {
                m_topEvent = value;
            }
        }

        public float WidthProportion
        {
            get
            {
                return m_widthProportion;
            }
            set
            {
                m_widthProportion = value;
            }
        }

        public int DisplayColumn
        {
            get
            {
                return m_displayColumn;
            }
            set
            {
                m_displayColumn = value;
            }
        }

        public int Left
        {
            get
            {
                return m_left;
            }
            set
            {
                m_left = value;
            }
        }

        public int Right
        {
            get
            {
                return m_right;
            }
            set
            {
                m_right = value;
            }
        }


        public int JobId
        {
            get
            {
                return m_jobId;
            }
            set
            {
                m_jobId = value;
            }
        }

        public int AvailibilityID
        {
            get { return m_availibilityID; }
            set { m_availibilityID = value; }
        }

        #endregion

        #region Public Constructors

        /// <summary>
        /// Only the type is set here, so times stay at DateTime.MinValue and colours at their
        /// default until the loaders fill them.
        /// </summary>
        public DiaryEvent(DiaryEventType type)
        {
            EventType = type;
        }

        #endregion

        #region Accessors

        public TimeSpan Duration
        {
            get
            {
                // This is Start minus End, so an event that ends after it starts gives a negative
                // span (09:00–10:30 gives -90 minutes); callers test it against zero or wrap it in
                // Math.Abs.
                return Start - End;
            }
        }

        public int? IconResourceID
        {
            get
            {
                return m_iconResourceID;
            }
            set
            {
                m_iconResourceID = value;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Used by List.Sort in LoadDataForGivenDay; any other object type is treated as equal
        /// rather than throwing.
        /// </summary>
        public int CompareTo(Object obj)
        {
            if (obj is DiaryEvent)
                return Start.CompareTo(((DiaryEvent)obj).Start);

            return 0;
        }

        #endregion
    }

    /// <summary>
    /// A TextView that can paint a circle over its normal text once per requested point.
    /// </summary>
    public class DiaryTextView : Android.Widget.TextView
    {
        public DiaryTextView(Android.Content.Context context) : base(context) { }

        /// <summary>
        /// -1 in either coordinate means no marker is pending.
        /// </summary>
        public float CircleX = -1;
        public float CircleY = -1;

        protected override void OnDraw(Android.Graphics.Canvas canvas)
        {
            base.OnDraw(canvas);
			
			// The marker is drawn on this pass only, because both coordinates are reset
			// afterwards; a later redraw shows no circle unless new coordinates are set first.
			if (CircleX != -1 && CircleY != -1)
			{
				if (m_radius == -1)
				{
					SizeInches screenSizeInches = ViewSupport.GetScreenSizeInches((Android.App.Activity)this.Context);
					var screenSizePixels = ViewSupport.GetScreenSizePixels((Android.App.Activity)this.Context);
					m_radius = (float)(screenSizePixels.Width /screenSizeInches.Width /2.54);
				}
				Paint paint = new Paint();
				paint.Color = Color.IndianRed;
				paint.StrokeWidth = 5;
				// The circle uses a fixed radius of 25 canvas pixels around the stored point.
				canvas.DrawCircle(CircleX, CircleY, 25, paint);	
				CircleX = -1;
				CircleY = -1;
			}
        }
		private static float m_radius = -1;
    }

    /// <summary>
    /// A List of DiaryEvent with diary-specific loading and layout helpers.
    /// </summary>
    public class DiaryEventList : List<DiaryEvent>
    {
        public DiaryEventList() : base() { }

        public DiaryEventList(IEnumerable<DiaryEvent> seedList)
            : base(seedList) { }

        public void RemoveDataWithDurationOf0()
        {
            // Walks backwards so RemoveAt does not shift the indices still to be visited.
            for (int i = this.Count - 1; i >= 0; i--)
            {
                // Zero minutes means Start equals End, for example a note saved with a duration of
                // 0.
                if (this[i].Duration.TotalMinutes == 0)
                {
                    this.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Treats events as half-open ranges, so 09:00–10:00 and 10:00–11:00 touch but do not
        /// overlap.
        /// </summary>
        public static bool DoEventsOverlap(DiaryEvent event1, DiaryEvent event2)
        {
            if (event1.Start >= event2.End)
                return false;

            if (event1.End <= event2.Start)
                return false;

            return true;
        }

        /// <summary>
        /// Jobs are added first, then availability, then notes, and the sort puts them in start
        /// order. List.Sort is not stable, so events with the same start may end up in any order.
        /// The day should be a date with no time part, because job periods are matched with
        /// ScheduledDT.Date != day.
        /// </summary>
        public static DiaryEventList LoadDataForGivenDay(DateTime day, DateTime startOfWorkingDay, DateTime endOfWorkingDay)
        {
            DiaryEventList dataList = new DiaryEventList();

            GetJobsForGivenDay(day, ref dataList);

            GetAvailabilityForGivenDay(day, ref dataList, startOfWorkingDay, endOfWorkingDay);

            GetDiaryNotesForGivenDay(day, ref dataList);

            dataList.Sort();

            return dataList;
        }

        private static void GetDiaryNotesForGivenDay(DateTime day, ref DiaryEventList dataList)
        {
            var diaryNotes = Aldator.Connect.JobLibrary.DiaryNotesManager.GetDiaryNotesForGivenDay(day);
            // Notes flagged Deleted are skipped; every other note for the day becomes one Note
            // event.
            foreach (DiaryNote dn in diaryNotes)
            {
                if (dn.Deleted == false)
                {
                    DiaryEvent dataItem = new DiaryEvent(DiaryEventType.Note);
                    // Notes whose text starts with "Pending " are shown in plum instead of the
                    // normal note colour.
                    if (IsPendingJobNote(dn.Note))
                        dataItem.BackColour = Color.Plum;
                    else
                        dataItem.BackColour = Aldator.Connect.JobLibrary.JobData.JobColourManager.DiaryNoteBackgroundColour;
                    dataItem.DisplayText = dn.Note;
                    dataItem.ForeColour = Aldator.Connect.JobLibrary.JobData.JobColourManager.JobForegroundColour;
                    dataItem.Start = dn.DiaryDT;
                    // The note's Duration is taken as minutes, so a 10:00 note with Duration 30
                    // ends at 10:30.
                    dataItem.End = dn.DiaryDT.AddMinutes(dn.Duration);
                    dataList.Add(dataItem);
                }
            }
        }

        private static bool IsPendingJobNote(string note)
        {
            // The text must be longer than eight characters, so a note of exactly "Pending " is
            // not counted; "Pending visit" is.
            if ((note.Length > 8)
                && (note.Substring(0, 8) == "Pending "))
                return true;
            return false;
        }

        /// <summary>
        /// Availability that starts before this day is shown from startOfWorkingDay, and
        /// availability that ends after it is shown up to endOfWorkingDay. For example, a record
        /// from Monday 14:00 to Wednesday 12:00, viewed on Tuesday, spans the whole working day.
        /// </summary>
        private static void GetAvailabilityForGivenDay(DateTime day, ref DiaryEventList dataList, DateTime startOfWorkingDay, DateTime endOfWorkingDay)
        {
            var allAvailability = Aldator.Connect.JobLibrary.AvailabilityManager.GetAvailabilityForGivenDay(day);

            foreach (Aldator.Connect.JobLibrary.Availability availability in allAvailability)
            {
                if (availability.Deleted == false)
                {
                    DiaryEvent dataItem = new DiaryEvent(DiaryEventType.Availability);
                    // Kept so the availability record can be found again from the diary event.
                    dataItem.AvailibilityID = availability.AvailabilityID;
                    dataItem.BackColour = Aldator.Connect.JobLibrary.AvailabilityManager.GetAvailabilityColour(availability.AvailabilityType);
                    dataItem.DisplayText = Aldator.Connect.JobLibrary.AvailabilityManager.GetAvailabilityDescription(availability.AvailabilityType);
                    dataItem.ForeColour = Aldator.Connect.JobLibrary.JobData.JobColourManager.JobForegroundColour;
                    if (availability.FromDT.Date < day.Date)
                        dataItem.Start = startOfWorkingDay;
                    else
                        dataItem.Start = availability.FromDT;

                    if (availability.ToDT.Date > day.Date)
                        dataItem.End = endOfWorkingDay;
                    else
                        dataItem.End = availability.ToDT;
                    dataList.Add(dataItem);
                }
            }
        }

        private static void GetJobsForGivenDay(DateTime day, ref DiaryEventList dataList)
        {
            // Returns an empty list when the job library has no jobs to plot.
            var jobs = Aldator.Connect.JobLibrary.JobData.JobList.GetJobsToPlot();

            if (jobs == null) return;

            // Jobs with a Done message are excluded even if their details are not yet marked
            // completed.
            var toRemove = Aldator.Connect.JobLibrary.JobData.JobMessageManager.GetAllMessages().Where(m => m.MessageType == Aldator.Connect.JobLibrary.JobData.JobMessageType.Done)
                .Select(j => j.JobID).ToList();
            foreach (var jobDetailPeriod in jobs)
            {
                // A period is dropped if it is null, has a Done message, is completed, is
                // scheduled on another date or is finished.
                if (jobDetailPeriod == null) continue;
                if (toRemove.Contains(jobDetailPeriod.JobID)) continue;
                if (jobDetailPeriod.JobDetails.JobCompleted) continue;
                if (jobDetailPeriod.ScheduledDT.Date != day) continue;
                if (jobDetailPeriod.Finished) continue;


                int jobId = jobDetailPeriod.JobID;
                DiaryEvent dataItem = new DiaryEvent(DiaryEventType.Job);
                // Colour precedence runs as follows: a period being rescheduled (a matching
                // original time in multiple-single mode, or any period of the job in as-whole
                // mode) turns white smoke. Next comes the current job, then the earliest job when
                // that setting is on, then triggered alerts, and finally the job's own or template
                // colour.
                if (Diary.Management.DataContainer.RescheduleData.IsInRescheduleMode
                    && Diary.Management.DataContainer.RescheduleData.Type == Common.DataStorage.RescheduleType.MultipleSingleJob
                    && jobId == Diary.Management.DataContainer.RescheduleData.JobID
                    && Diary.Management.DataContainer.RescheduleData.Periods.Count(c => c.OriginalScheduledDT == jobDetailPeriod.ScheduledDT) > 0)
                {
                    dataItem.BackColour = Color.WhiteSmoke;
                    dataItem.ForeColour = Aldator.Connect.JobLibrary.JobData.JobColourManager.JobForegroundColour;

                }
                else if (Diary.Management.DataContainer.RescheduleData.IsInRescheduleMode
                    && Diary.Management.DataContainer.RescheduleData.Type == Common.DataStorage.RescheduleType.AsWhole
                    && jobId == Diary.Management.DataContainer.RescheduleData.JobID)
                {
                    dataItem.BackColour = Color.WhiteSmoke;
                    dataItem.ForeColour = Aldator.Connect.JobLibrary.JobData.JobColourManager.JobForegroundColour;
                }
                else if (jobId == Aldator.Connect.JobLibrary.JobData.CurrentJobManager.GetCurrentJobID())
                {
                    dataItem.BackColour = Aldator.Connect.JobLibrary.JobData.JobColourManager.CurrentJobColour;
                    dataItem.ForeColour = Aldator.Connect.JobLibrary.JobData.JobColourManager.JobForegroundColour;
                }
                else if (EarliestJobManager.HighlightAsEarliestJob(jobId))
                {
                    dataItem.BackColour = Aldator.Connect.JobLibrary.JobData.JobColourManager.NextJobColour;
                    dataItem.ForeColour = Aldator.Connect.JobLibrary.JobData.JobColourManager.JobForegroundColour;
                }
                else if (Aldator.Connect.JobLibrary.JobData.EscalationSupport.AreAlertsPresent(jobDetailPeriod.JobDetails)
                    && Aldator.Connect.JobLibrary.JobData.EscalationSupport.AreAnyAlertsTriggered(jobDetailPeriod.JobDetails))
                {
                    // The insertion index is shifted up by one before it is turned into an
                    // alert-level colour.
                    int index = Aldator.Connect.JobLibrary.JobData.EscalationSupport.GetInsertionIndexFromAlerts(jobDetailPeriod.JobDetails.Alerts);
                    dataItem.BackColour = Aldator.Connect.JobLibrary.JobData.EscalationSupport.GetColourForAlertLevel(index + 1);
                    dataItem.ForeColour = Aldator.Connect.JobLibrary.JobData.JobColourManager.JobForegroundColour;
                }
                else
                {
                    dataItem.ForeColour = Aldator.Connect.JobLibrary.JobData.JobColourManager.JobForegroundColour;
                    // A colour stored on the job wins over the template colour; otherwise the
                    // template colour is looked up with the general job background as the
                    // fallback.
                    if (jobDetailPeriod.JobDetails.BackColourSet)
                        dataItem.BackColour = jobDetailPeriod.JobDetails.BackColour;
                    else
                        dataItem.BackColour = Aldator.Connect.JobLibrary.JobData.JobColourManager.GetBackgroundColourForTemplate(jobDetailPeriod.JobDetails.JobType, Aldator.Connect.JobLibrary.JobData.JobColourManager.JobBackgroundColour);
                }

                if (Aldator.Connect.JobLibrary.Notes.NotesManager.DoesJobHaveAnyNotes(jobDetailPeriod.JobID))
                    dataItem.IconResourceID = Resource.Drawable.map_notes_grey_icon;

                // Start and End come directly from the scheduled period, so the event's length
                // follows ScheduledEnd.
                dataItem.DisplayText = GetJobDisplayText(jobDetailPeriod);
                dataItem.BoldText = GetBoldText(jobDetailPeriod);
                dataItem.Start = jobDetailPeriod.ScheduledDT;
                dataItem.End = jobDetailPeriod.ScheduledEnd;
                dataItem.JobId = jobId;
                dataList.Add(dataItem);
            }
        }

        /// <summary>
        /// Returns null when the job has no alerts or no alert is returned, so plain jobs have no
        /// bold line. Otherwise it gives the alert name, plus the process-by target when one
        /// exists.
        /// </summary>
        private static string GetBoldText(Aldator.Connect.JobLibrary.JobData.JobDetailPeriod aJobPeriod)
        {
            if (Aldator.Connect.JobLibrary.JobData.EscalationSupport.AreAlertsPresent(aJobPeriod.JobDetails))
            {
                Connect.JobLibrary.JobData.JobAlerts.JobAlert triggeredAlert = Aldator.Connect.JobLibrary.JobData.EscalationSupport.GetJobAlert(aJobPeriod.JobDetails.Alerts);
                if (triggeredAlert != null)
                {
                    string retVal = triggeredAlert.AlertName;
                    if (aJobPeriod.JobDetails.ProcessByDT != null)
                    {
                        // A target on today's date shows only the time (", target is 14:30"); any
                        // other date adds day and month (", target is 05 Mar 14:30").
                        if (aJobPeriod.JobDetails.ProcessByDT.Value.Date == Common.TConverting.GetCurrentDT().Date)
                            retVal += ", target is " + aJobPeriod.JobDetails.ProcessByDT.Value.ToString("HH:mm");
                        else
                            retVal += ", target is " + aJobPeriod.JobDetails.ProcessByDT.Value.ToString("dd MMM HH:mm");
                    }

                    return retVal;
                }
            }
            return null;
        }

        private static string GetJobDisplayText(Aldator.Connect.JobLibrary.JobData.JobDetailPeriod aJobDetailPeriod)
        {
            return aJobDetailPeriod.JobDetails.JobDescription(Connect.JobLibrary.JobData.JobDetails.EJobDescriptionFormat.Full3_With_Period, aJobDetailPeriod);
        }


        /// <summary>
        /// On an empty list both outputs stay at default DateTime (MinValue). Otherwise they hold
        /// the smallest Start and the largest End over all events, which may come from different
        /// events.
        /// </summary>
        public void GetEarliestStartLatestEnd(out DateTime earliestStart, out DateTime latestEnd)
        {
            earliestStart = new DateTime();
            latestEnd = new DateTime();
            if (this.Count == 0)
            {
                return;
            }

            earliestStart = this[0].Start;
            latestEnd = this[0].End;

            for (int i = 1; i < this.Count; i++)
            {
                if (this[i].Start < earliestStart)
                    earliestStart = this[i].Start;

                if (this[i].End > latestEnd)
                    latestEnd = this[i].End;
            }

        }

        /// <summary>
        /// Returns maximum number of events present on any day. i.e. does not overlap a day boundary.
        /// </summary>
        public int GetMaxNoOverlappingEvents()
        {
            // Times become HHMM integers within a single day, so an event crossing midnight ends
            // numerically before it starts and counts in no gap. Example: 09:00–10:00 and
            // 09:30–11:00 give boundaries 900, 930, 1000, 1100; the gaps sample 901, 931 and 1001,
            // giving counts 1, 2 and 1, so the result is 2.
            List<IntTimeStruct> timePeriods = GetTimePeriods();
            List<int> boundaries = GetBoundaries(timePeriods);

            int retVal = 0;
            // Each consecutive pair of boundaries is a gap in which the set of covering events
            // cannot change. With fewer than two boundaries, including an empty list, the result
            // is 0.
            for (int i = 0; i < (boundaries.Count - 1); i++)
            {
                int noPeriodsContainingPoint = GetNoPeriodsContainingPoint(timePeriods, boundaries[i], boundaries[i + 1]);
                if (noPeriodsContainingPoint > retVal)
                    retVal = noPeriodsContainingPoint;
            }

            return retVal;

        }

        private int GetNoPeriodsContainingPoint(List<IntTimeStruct> periods, int startPoint, int endPoint)
        {
            int pointToConsider;
            // One unit past the gap's start is sampled so that events ending exactly on the
            // boundary are not counted. The start itself is used only when the gap is a single
            // unit wide.
            if (endPoint > startPoint + 1)
                pointToConsider = startPoint + 1;
            else
                pointToConsider = startPoint;

            int retVal = 0;
            for (int i = 0; i < periods.Count; i++)
            {
                // Half-open test, matching DoEventsOverlap: a period covers its start but not its
                // end.
                if (pointToConsider >= periods[i].StartInt && pointToConsider < periods[i].EndInt)
                    retVal++;
            }
            return retVal;
        }

        /// <summary>
        /// Collects each distinct start and end value once, then sorts ascending.
        /// </summary>
        private List<int> GetBoundaries(List<IntTimeStruct> timePeriods)
        {
            List<int> retVal = new List<int>();

            for (int i = 0; i < timePeriods.Count; i++)
            {
                int temp = timePeriods[i].StartInt;
                if (!retVal.Contains(temp))
                    retVal.Add(temp);

                temp = timePeriods[i].EndInt;
                if (!retVal.Contains(temp))
                    retVal.Add(temp);
            }

            retVal.Sort();

            return retVal;
        }

        private List<IntTimeStruct> GetTimePeriods()
        {
            List<IntTimeStruct> retVal = new List<IntTimeStruct>();
            int startInt;
            int endInt;

            foreach (DiaryEvent dataItem in this)
            {
                startInt = GetTimeAsInt(dataItem.Start);
                // The end is rebuilt as Start plus the absolute duration, because Duration is
                // negative for events that end after they start.
                endInt = GetTimeAsInt(dataItem.Start.AddMinutes(Math.Abs(dataItem.Duration.TotalMinutes)));
                retVal.Add(new IntTimeStruct { StartInt = startInt, EndInt = endInt });
            }

            return retVal;
        }

        private int GetTimeAsInt(DateTime dt)
        {
            // 14:05 becomes 1405. This keeps times in order within a day but is not a count of
            // minutes, so 1000 minus 959 is 41.
            return (dt.Hour * 100) + dt.Minute;
        }

        private struct IntTimeStruct
        {
            public int StartInt { get; set; }

            public int EndInt { get; set; }

            public static int ConvertTotalMinutesToIntTimeStructMinutes(double totalMins)
            {
                // Uses the same HHMM form: 135 minutes gives 2 hours and 15 minutes, so 215; the
                // sign of the input is ignored.
                int totalMinsAsInt = (int)Math.Abs(totalMins);
                int hours = totalMinsAsInt / 60;
                int mins = totalMinsAsInt % 60;

                return (hours * 100) + mins;
            }
        }
    }
}
