/*
 * Carries one period's scheduled, target and visit times, its lengths and its assignee. The
 * nullable properties stay null until set, and ID defaults to zero.
 */
using System;
using JobSheetBuilder.TemplateWrapper;

namespace JobSheetBuilder
{
    public class PeriodTimes
    {
        public DateTime? ScheduledDT { get; set; }
        public int? Duration { get; set; }
        public DateTime? TargetDT { get; set; }

        public int? OnSiteTime { get; set; }
        public DateTime? StartTravelDT { get; set; }
        public DateTime? ArrivedDT { get; set; }
        public DateTime? DoneDT { get; set; }
        public string AssignedTo { get; set; }
        public int ID { get; set; }
    }
}
