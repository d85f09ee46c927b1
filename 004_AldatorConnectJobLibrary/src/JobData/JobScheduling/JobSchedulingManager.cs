/*
 * Computes bookable time slots for a date range from working-day hours, scheduled jobs and
 * availability records. GetSchedulingSlots runs a fixed pipeline. First, jobs overlapping the
 * range and non-deleted availabilities become busy periods, with multi-day availabilities split
 * per day beforehand. Overlapping busy periods are then merged, the gaps within each day's bounds
 * become free time, and free time is cut along fixed part-of-day containers. The working-day start
 * and end are read from settings once, in the constructor, and only their hour and minute are used
 * afterwards. Half mode divides the day at noon, and any other mode also halves each side of noon.
 */
using System.Linq;
using Aldator.Connect.Common;

namespace Aldator.Connect.JobLibrary.JobData.JobScheduling
{ 
    /// <summary>
    /// A time window that may be linked to the part-of-day container it was clipped to;
    /// ContainingSlot is only filled by ConvertFreeTimeToSlots, so busy periods and raw free
    /// periods leave it null.
    /// </summary>
    public class JobSchedulingSlot
    {
        private System.DateTime m_startDT;
        private System.DateTime m_stopDT;

        public System.DateTime StartDT
        {
            get { return m_startDT; }
            set { m_startDT = value; }
        }

        public System.DateTime StopDT
        {
            get { return m_stopDT; }
            set { m_stopDT = value; }
        }

        public override string ToString()
        {
            // Both ends use day, abbreviated month, year and 24-hour time, so a slot within one
            // day still repeats the date.
            return StartDT.ToString("dd/MMM/yyyy HH:mm") + " to " + StopDT.ToString("dd/MMM/yyyy HH:mm");
        }

        private SlotContainer m_containingSlot;
        public SlotContainer ContainingSlot
        {
            get { return m_containingSlot; }
            set { m_containingSlot = value; }
        }
    }

    /// <summary>
    /// List type returned by GetSchedulingSlots; the second constructor fills the list from the
    /// given sequence.
    /// </summary>
    public class JobSchedulingSlotList : System.Collections.Generic.List<JobSchedulingSlot>
    {
        public JobSchedulingSlotList() : base()
        {
        }

        public JobSchedulingSlotList(System.Collections.Generic.IEnumerable<JobSchedulingSlot> slots) : base(slots)
        {
        }
    }

    /// <summary>
    /// A time-of-day window without a date; GetSlotContainers builds these and
    /// ConvertFreeTimeToSlots applies them to each free period's date.
    /// </summary>
    public class SlotContainer
    {
        public System.TimeSpan Start;
        public System.TimeSpan Stop;
    }

    public class JobSchedulingManager
    {
        /// <summary>
        /// Each holds today's date plus a configured time, but later code reads only Hour and
        /// Minute, so the date part has no effect.
        /// </summary>
        private System.DateTime m_startWorkingDay;
        private System.DateTime m_endWorkingDay;
        private JobSchedulingSlotMode m_slotMode;

        public JobSchedulingManager(JobSchedulingSlotMode slotMode)
        {
            m_slotMode = slotMode;

            int hours, minutes;
            var set1 = Common.Settings.GetSettings();
            // The setting is expected as hours, a colon, then minutes, and falls back to the given
            // default text.
            ReadHoursAndMinutesFromSettingString(set1.GetSettingValue("StartOfDay", "08:00"), out hours, out minutes);
            m_startWorkingDay = Aldator.Common.TConverting.GetCurrentDT().Date;
            m_startWorkingDay = m_startWorkingDay.AddHours(hours);
            m_startWorkingDay = m_startWorkingDay.AddMinutes(minutes);

            var set2 = Common.Settings.GetSettings();
            ReadHoursAndMinutesFromSettingString(set2.GetSettingValue("EndOfDay", "17:00"), out hours, out minutes);
            m_endWorkingDay = Aldator.Common.TConverting.GetCurrentDT().Date;
            m_endWorkingDay = m_endWorkingDay.AddHours(hours);
            m_endWorkingDay = m_endWorkingDay.AddMinutes(minutes);
        }

        /// <summary>
        /// Splits at the first colon, so "8:30" gives 8 and 30. A string without a colon makes
        /// IndexOf return -1, and Substring(0, -1) then throws ArgumentOutOfRangeException.
        /// </summary>
        private static void ReadHoursAndMinutesFromSettingString(string settingString, out int hours, out int minutes)
        {
            hours = Aldator.Common.TConverting.ToInt(settingString.Substring(0, settingString.IndexOf(":")));
            minutes = Aldator.Common.TConverting.ToInt(settingString.Substring(settingString.IndexOf(":") + 1));
        }

        /// <summary>
        /// duration is in minutes, as the TotalMinutes comparisons show. When any step throws, an
        /// alert is raised and null is returned instead of a list.
        /// </summary>
        public JobSchedulingSlotList GetSchedulingSlots(System.DateTime startDT, System.DateTime endDT, int duration)
        {
            JobSchedulingSlotList slotList = null;

            try
            {
                // Strict overlap: a job ending exactly at startDT or beginning exactly at endDT is
                // not counted as busy.
                var jobsInTimeFrame = JobList.JobDetailPeriods.Where(j => DoTimePeriodsOverlap(j.ScheduledDT, j.ScheduledEnd, startDT, endDT)).ToList();

                var availabilities = AvailabilityManager.GetAvailabilityForDays(startDT.Date, endDT.Date);
                availabilities = availabilities.Where(a => !a.Deleted).ToList();

                // Must run before conversion so that each busy period lies within one day, because
                // GetFreeTimeForDay assigns busy periods to a day by their start date only.
                ManageAvailabilitiesOverSeveralDays(availabilities);

                var busyTime = ConvertToJobSchedulingDataStructures(jobsInTimeFrame, availabilities);

                // Relies on the start-ordered list from ConvertToJobSchedulingDataStructures.
                MergeAdjacentOverlappingPeriods(busyTime);

                var freeTime = GetFreeTime(busyTime, startDT, endDT);
                // Slicing can only shorten a period and ConvertFreeTimeToSlots checks the length
                // again, so dropping short gaps here does not change the result; it only skips
                // work.
                freeTime = freeTime.Where(t => (t.StopDT - t.StartDT).TotalMinutes >= duration).ToList();

                freeTime = OrganiseIntoSlots(freeTime, duration);

                slotList = new JobSchedulingSlotList(freeTime);
            }
            catch (System.Exception ex)
            {
                AlertHandler.SendAlert(6163, "A problem occurred getting the scheduling slots.", ex, Common.Alert.ErrorLevels.Error);
            }

            return slotList;
        }

        /// <summary>
        /// Slices every free period by the containers from GetSlotContainers, keeping the order of
        /// freeTime and, within each period, the container order.
        /// </summary>
        private System.Collections.Generic.List<JobSchedulingSlot> OrganiseIntoSlots(System.Collections.Generic.List<JobSchedulingSlot> freeTime, int duration)
        {
            var slots = new System.Collections.Generic.List<JobSchedulingSlot>();
            var containers = this.GetSlotContainers();

            foreach (var slot in freeTime)
            {
                slots.AddRange(ConvertFreeTimeToSlots(slot, containers, duration));
            }

            return slots;
        }

        /// <summary>
        /// Clips one free period to each container it overlaps by time of day. Example with
        /// containers 08:00-10:00, 10:00-12:00, 12:00-14:30, 14:30-17:00, free time 09:15-13:00 and
        /// duration 60: the first container gives 09:15-10:00, 45 minutes, which is dropped. The
        /// second gives 10:00-12:00, the third gives 12:00-13:00, exactly 60 and kept, and the
        /// fourth does not overlap.
        /// </summary>
        private System.Collections.Generic.List<JobSchedulingSlot> ConvertFreeTimeToSlots(JobSchedulingSlot slot, System.Collections.Generic.List<SlotContainer> slotContainers, int duration)
        {
            System.DateTime start;
            System.DateTime stop;
            var slots = new System.Collections.Generic.List<JobSchedulingSlot>();

            foreach (var container in slotContainers)
            {
                // Only time of day is compared, so this expects the free period to start and stop
                // on the same date, as GetFreeTime produces them.
                if (DoTimePeriodsOverlap(container.Start, container.Stop, slot.StartDT.TimeOfDay, slot.StopDT.TimeOfDay))
                {
                    if (container.Start > slot.StartDT.TimeOfDay)
                    {
                        // Seconds of the container bound are not copied; the containers are built
                        // from hours and minutes only.
                        start = slot.StartDT.Date.AddHours(container.Start.Hours).AddMinutes(container.Start.Minutes);
                    }
                    else
                    {
                        start = slot.StartDT;
                    }

                    if (container.Stop < slot.StopDT.TimeOfDay)
                    {
                        // The stop is built on the start's date, matching the single-day free
                        // periods.
                        stop = slot.StartDT.Date.AddHours(container.Stop.Hours).AddMinutes(container.Stop.Minutes);
                    }
                    else
                    {
                        stop = slot.StopDT;
                    }

                    if ((stop - start).TotalMinutes >= duration)
                    {
                        slots.Add(new JobSchedulingSlot { StartDT = start, StopDT = stop, ContainingSlot = container });
                    }
                }
            }

            return slots;
        }

        /// <summary>
        /// Half mode gives start to noon and noon to end. Otherwise each half is split at its
        /// midpoint. With start 08:00 and end 17:00, halfday1 is 240 / 2 = 120 minutes, so time1 is
        /// 10:00. halfday2 is 300 / 2 = 150 minutes, so time2 is noon plus 150 minutes, 14:30.
        /// </summary>
        private System.Collections.Generic.List<SlotContainer> GetSlotContainers()
        {
            var containers = new System.Collections.Generic.List<SlotContainer>();

            var noon = new System.TimeSpan(12, 0, 0);
            var startWork = new System.TimeSpan(m_startWorkingDay.Hour, m_startWorkingDay.Minute, 0);
            var endWork = new System.TimeSpan(m_endWorkingDay.Hour, m_endWorkingDay.Minute, 0);

            if (m_slotMode == JobSchedulingSlotMode.Half)
            {
                containers.Add(new SlotContainer { Start = startWork, Stop = noon });
                containers.Add(new SlotContainer { Start = noon, Stop = endWork });
            }
            else
            {
                System.DateTime dtStart = m_startWorkingDay;
                var halfday1 = (noon - startWork).TotalMinutes / 2;
                // The midpoint is taken from a DateTime's Hour and Minute, so an odd half length
                // loses its half minute: a start of 08:15 gives 112.5 minutes and time1 becomes
                // 10:07.
                var time1 = new System.TimeSpan((dtStart = dtStart.AddMinutes(halfday1)).Hour, dtStart.Minute, 0);

                System.DateTime dtStop = new System.DateTime();
                var halfday2 = (endWork - noon).TotalMinutes / 2;
                // Counting from DateTime's zero value turns noon plus halfday2 into a time of day
                // the same way.
                var time2 = new System.TimeSpan((dtStop = dtStop.AddMinutes(noon.TotalMinutes + halfday2)).Hour, dtStop.Minute, 0);

                containers.Add(new SlotContainer { Start = startWork, Stop = time1 });
                containers.Add(new SlotContainer { Start = time1, Stop = noon });
                containers.Add(new SlotContainer { Start = noon, Stop = time2 });
                containers.Add(new SlotContainer { Start = time2, Stop = endWork });
            }

            return containers;
        }

        /// <summary>
        /// Some availabilities span over several days and are split up into one for each day using the hours
        /// from the work day.
        /// </summary>
        /// <param name="availabilities"></param>
        private void ManageAvailabilitiesOverSeveralDays(System.Collections.Generic.List<Availability> availabilities)
        {
            // The scan restarts after each split because the list has been changed, and continuing
            // a foreach after Remove would throw InvalidOperationException. Every piece the split
            // appends lies on one day, so the loop ends once no multi-day entry remains.
            var done = false;
            while (!done)
            {
                done = true;
                foreach (var avail in availabilities)
                {
                    if (avail.FromDT.Date != avail.ToDT.Date)
                    {
                        availabilities.Remove(avail);
                        availabilities.AddRange(SplitMultiDayAvailability(avail));
                        done = false;
                        break;
                    }
                }
            }

            availabilities = availabilities.OrderBy(o => o.FromDT).ToList();
        }

        /// <summary>
        /// Yields one Availability per calendar day. The first day keeps FromDT and ends at the
        /// working-day end, middle days cover the full working day, and the last day starts at the
        /// working-day start and keeps ToDT. Example with an 08:00-17:00 day: Monday 14:00 to
        /// Wednesday 10:00 gives Monday 14:00-17:00, Tuesday 08:00-17:00 and Wednesday 08:00-10:00.
        /// Only FromDT and ToDT are set on the new objects.
        /// </summary>
        private System.Collections.Generic.List<Availability> SplitMultiDayAvailability(Availability availability)
        {
            var dates = new System.Collections.Generic.List<Availability>();

            var dtFrom = availability.FromDT.Date;
            while (dtFrom.Date <= availability.ToDT.Date)
            {
                System.DateTime dtStart = (dtFrom.Date == availability.FromDT.Date) ? availability.FromDT : dtFrom.Date.AddHours(m_startWorkingDay.Hour).AddMinutes(m_startWorkingDay.Minute);
                System.DateTime dtStop = (dtFrom.Date == availability.ToDT.Date) ? availability.ToDT : dtFrom.Date.AddHours(m_endWorkingDay.Hour).AddMinutes(m_endWorkingDay.Minute);

                dates.Add(new Availability { FromDT = dtStart, ToDT = dtStop });

                dtFrom = dtFrom.AddDays(1);
            }

            return dates;
        }

        /// <summary>
        /// Walks adjacent pairs from the end backwards and folds each touching or overlapping pair
        /// into the earlier entry, widening it to cover both. Only neighbours are compared, so the
        /// input must be sorted by StartDT. Example: 09:00-10:00, 10:00-11:00, 10:30-12:00. The
        /// last pair merges to 10:00-12:00, then the first pair shares a border and merges, leaving
        /// 09:00-12:00.
        /// </summary>
        private void MergeAdjacentOverlappingPeriods(System.Collections.Generic.List<JobSchedulingSlot> busyTime)
        {
            JobSchedulingSlot current;
            JobSchedulingSlot previous;
            for (var ii = busyTime.Count - 2; ii >= 0; ii--)
            {
                previous = busyTime[ii];
                current = busyTime[ii + 1];
                if (DoTimePeriodsOverlapWithSharedBorders(previous.StartDT, previous.StopDT, current.StartDT, current.StopDT))
                {
                    previous.StartDT = (previous.StartDT < current.StartDT) ? previous.StartDT : current.StartDT;
                    previous.StopDT = (previous.StopDT > current.StopDT) ? previous.StopDT : current.StopDT;

                    // Remove matches by reference here, removing the entry at ii + 1.
                    busyTime.Remove(current);
                    // Bumping ii makes the loop's decrement revisit the same index, so the widened
                    // entry is compared with the element that moved into position ii + 1.
                    if (ii + 1 < busyTime.Count) ii++;
                }
            }
        }

        /// <summary>
        /// Touching ends count: 09:00-10:00 and 10:00-11:00 give true here but false in
        /// DoTimePeriodsOverlap, so back-to-back busy periods merge and leave no zero-length gap.
        /// </summary>
        private bool DoTimePeriodsOverlapWithSharedBorders(System.DateTime startA, System.DateTime endA, System.DateTime startB, System.DateTime endB)
        {
            return ((startA <= endB) && (endA >= startB));
        }

        public bool DoTimePeriodsOverlap(System.DateTime startA, System.DateTime endA, System.DateTime startB, System.DateTime endB)
        {
            return ((startA < endB) && (endA > startB));
        }

        /// <summary>
        /// Places both time-of-day ranges on DateTime's zero date so the strict DateTime comparison
        /// can be reused.
        /// </summary>
        public bool DoTimePeriodsOverlap(System.TimeSpan startA, System.TimeSpan endA, System.TimeSpan startB, System.TimeSpan endB)
        {
            System.DateTime A_startDT = new System.DateTime();
            System.DateTime A_stopDT = new System.DateTime();

            System.DateTime B_startDT = new System.DateTime();
            System.DateTime B_stopDT = new System.DateTime();

            A_startDT = A_startDT.Add(startA);
            B_startDT = B_startDT.Add(startB);

            A_stopDT = A_stopDT.Add(endA);
            B_stopDT = B_stopDT.Add(endB);

            return this.DoTimePeriodsOverlap(A_startDT, A_stopDT, B_startDT, B_stopDT);
        }

        /// <summary>
        /// With no busy time at all, FillWithFreeTimeForEachDay covers every day in the range and
        /// this branch has no weekend check. Otherwise only weekdays are processed, one day at a
        /// time.
        /// </summary>
        private System.Collections.Generic.List<JobSchedulingSlot> GetFreeTime(System.Collections.Generic.List<JobSchedulingSlot> busyTime, System.DateTime startDT, System.DateTime endDT)
        {
            var freeTime = new System.Collections.Generic.List<JobSchedulingSlot>();

            if (busyTime.Count == 0)
            {
                FillWithFreeTimeForEachDay(freeTime, startDT, endDT, startDT, endDT);                
            }
            else
            {
                var dt = startDT.Date;
                while (dt <= endDT.Date)
                {
                    if (dt.DayOfWeek != System.DayOfWeek.Saturday && dt.DayOfWeek != System.DayOfWeek.Sunday)
                    {
                        freeTime.AddRange(GetFreeTimeForDay(dt, busyTime, startDT, endDT));
                    }

                    dt = dt.AddDays(1);
                }
            }

            return freeTime;
        }

        private System.Collections.Generic.List<JobSchedulingSlot> GetFreeTimeForDay(System.DateTime dt, System.Collections.Generic.List<JobSchedulingSlot> busyTime, System.DateTime startDT, System.DateTime endDT)
        {
            // Busy periods are grouped by start date and stay in start order because the input is
            // sorted.
            var busyTimesToday = busyTime.Where(t => t.StartDT.Date == dt.Date).ToList();
            var freeTime = new System.Collections.Generic.List<JobSchedulingSlot>();

            if (busyTimesToday.Count == 0)
            {
                this.FillWithFreeTimeForEachDay(freeTime, dt, dt, startDT, endDT);
            }
            else
            {
                System.DateTime dayStartDT;
                System.DateTime dayEndDT;

                // The first and last day are bounded by the requested startDT and endDT; other
                // days are bounded by the working-day hours.
                if (dt.Date == startDT.Date) dayStartDT = startDT;
                else                         dayStartDT = dt.Date.AddHours(m_startWorkingDay.Hour).AddMinutes(m_startWorkingDay.Minute);
                if (dt.Date == endDT.Date)   dayEndDT = endDT;
                else                         dayEndDT = dt.Date.AddHours(m_endWorkingDay.Hour).AddMinutes(m_endWorkingDay.Minute);

                // Add empty slot at start of the day which doesn't coincide with a busy time slot.  
                if (busyTimesToday[0].StartDT > dayStartDT)
                {
                    freeTime.Add(new JobSchedulingSlot { StartDT = dayStartDT, StopDT = busyTimesToday[0].StartDT });
                }

                // Add empty slots between the busy time slots
                for (var ii = 1; ii < busyTimesToday.Count; ii++)
                {
                    // A previous busy period that ends before the day's start is clamped to
                    // dayStartDT, and the check below skips gaps that are empty or negative.
                    var stop  = (busyTimesToday[ii - 1].StopDT > dayStartDT) ? busyTimesToday[ii - 1].StopDT : dayStartDT;
                    var start = busyTimesToday[ii].StartDT;

                    if (stop < start)
                    {
                        freeTime.Add(new JobSchedulingSlot { StartDT = stop, StopDT = start });
                    }
                }

                // Add empty slot at end of the day which doesn't coincide with a busy time slot.
                if (busyTimesToday[busyTimesToday.Count - 1].StopDT < dayEndDT)
                {
                    var lastStop = busyTimesToday[busyTimesToday.Count - 1].StopDT;
                    // The same clamp to dayStartDT applies to the final gap.
                    freeTime.Add(new JobSchedulingSlot { StartDT = (lastStop > dayStartDT) ? lastStop : dayStartDT, StopDT = dayEndDT });
                }
            }

            return freeTime;
        }

        /// <summary>
        /// Appends one free period per day from fromDT to toDT, bounded by startDT and endDT on
        /// their own days and by the working hours elsewhere. GetFreeTime passes the whole range,
        /// while GetFreeTimeForDay passes a single day as both fromDT and toDT.
        /// </summary>
        private void FillWithFreeTimeForEachDay(System.Collections.Generic.List<JobSchedulingSlot> freeTime, System.DateTime fromDT, System.DateTime toDT, System.DateTime startDT, System.DateTime endDT)
        {
            var day = fromDT.Date;

            while (day <= toDT.Date)
            {
                System.DateTime start;
                System.DateTime stop;

                // When startDT and endDT fall on the same day the first branch wins, and that day
                // stops at endDT.
                if (day.Date == startDT.Date)
                {
                    start = startDT;
                    stop = (day.Date == endDT.Date) ? endDT : day.Date.AddHours(m_endWorkingDay.Hour).AddMinutes(m_endWorkingDay.Minute);
                }
                else if (day.Date == endDT.Date)
                {
                    start = day.Date.AddHours(m_startWorkingDay.Hour).AddMinutes(m_startWorkingDay.Minute);
                    stop = endDT;
                }
                else
                {
                    start = day.Date.AddHours(m_startWorkingDay.Hour).AddMinutes(m_startWorkingDay.Minute);
                    stop = day.Date.AddHours(m_endWorkingDay.Hour).AddMinutes(m_endWorkingDay.Minute);
                }

                freeTime.Add(new JobSchedulingSlot { StartDT = start, StopDT = stop });

                day = day.AddDays(1);
            }
        }

        /// <summary>
        /// Jobs and availabilities are treated alike as busy periods. The result is sorted by
        /// start, which MergeAdjacentOverlappingPeriods and GetFreeTimeForDay need.
        /// </summary>
        private System.Collections.Generic.List<JobSchedulingSlot> ConvertToJobSchedulingDataStructures(System.Collections.Generic.List<JobDetailPeriod> jobsInTimeFrame, System.Collections.Generic.List<Availability> availabilities)
        {
            var slots = new System.Collections.Generic.List<JobSchedulingSlot>();
            foreach (var job in jobsInTimeFrame)
            {
                slots.Add(new JobSchedulingSlot { StartDT = job.ScheduledDT, StopDT = job.ScheduledEnd });
            }

            foreach (var avail in availabilities)
            {
                if (!avail.Deleted)
                {
                    slots.Add(new JobSchedulingSlot { StartDT = avail.FromDT, StopDT = avail.ToDT });
                }
            }

            slots = slots.OrderBy(s => s.StartDT).ToList();

            return slots;
        }
    }
}
