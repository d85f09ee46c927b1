/*
 * Models timesheet periods, each a time span with a labour rate, job and references, plus a list
 * of them that is written to server XML. Recorded holds the raw duration and Entered the same
 * duration rounded to 15-minute blocks by CeilTimeSpan; CalculateEnteredValue sets both from the
 * start, end and amalgamation times. A period for a job-closed event gets travel, work or the
 * other rate from the job's preceding event, and MergeWith folds one period into another. A period
 * counts as completed once it has a labour rate, and writing the list to XML reads each rate's ID.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Aldator.Common;
using Aldator.Connect.JobLibrary.LabourRates;
using Aldator.Common.DataStorage;
using System.Xml;
using Aldator.Connect.JobLibrary.EventsArchive;
using Aldator.Connect.Common;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Timesheet;

namespace Aldator.Connect.JobLibrary.Timesheets
{
	public class TimesheetPeriod
	{ 
		private bool m_hasBeenAmalgamatedAbove = false;
		private bool m_hasBeenAmalgamatedBelow = false;
		/// <summary>
		/// A default DateTime marks these as unset, which CalculateEnteredValue relies on.
		/// </summary>
		private DateTime m_timeAmalgamatedAbove;
		private DateTime m_timeAmalgamatedBelow;
		private bool m_isUserAdded = false;
		private int m_startMileage = -1;
		private int m_stopMileage = -1;
		private LabourRate m_Labour = null;
		/// <summary>
		/// Stays -1 unless set; AddInternalEventsToEventsArchive archives only periods still at -1.
		/// </summary>
		private int m_availabilityId = -1;
		private bool m_isAvailability = false;
		private bool m_isCreatedWithRecorder = false;
		private TimesheetEvent m_sourceEvent = null;
		private string m_Reference = "";
		private DateTime m_dtStart;
		private string m_foreignRef = "";
		
		/// <summary>
		/// Rounds to the nearest quarter hour, going up from 8 minutes into a block, with a minimum
		/// of 15. For example 22 minutes is one block with 7 left and stays 15, 23 minutes leaves 8
		/// and becomes 30, and 0 becomes 15.
		/// </summary>
		public static TimeSpan CeilTimeSpan(TimeSpan aInput)
		{
			// Fractional minutes stay in the remainder, so 7.9 minutes past a block still rounds
			// down.
			int lblocks = (int)Math.Floor(aInput.TotalMinutes / 15);
			if (aInput.TotalMinutes - (lblocks * 15) >= 8)
			{
				lblocks = lblocks+1;
			}
			TimeSpan lNewTimeSpan = new TimeSpan(0, lblocks * 15, 0);
			if (lNewTimeSpan.TotalMinutes < 15)
				lNewTimeSpan = new TimeSpan(0, 15, 0);
			return lNewTimeSpan;
		}

		public override string ToString ()
		{
			return DtStart.ToString("HH:mm") + " : " + DtEnd.ToString("HH:mm") + "; " + (Labour == null ? "null" : Labour.AnalysisA);
		}
		
		public void CalculateEnteredValue()
		{
			DateTime lNulldateTime = new DateTime();
			if (TimeAmalgamatedAbove != lNulldateTime && TimeAmalgamatedBelow != lNulldateTime) //both were set
			{
				// Above 12:30 and below 09:00 give 3:30 before rounding.
				Entered = TimeAmalgamatedAbove - TimeAmalgamatedBelow;
			}
			else if (TimeAmalgamatedAbove == lNulldateTime && TimeAmalgamatedBelow == lNulldateTime) //neither were set
			{
				Entered = DtEnd - DtStart;
			}
			else if (TimeAmalgamatedAbove != lNulldateTime && TimeAmalgamatedBelow == lNulldateTime) //only above was set
			{
				Entered = TimeAmalgamatedAbove - DtStart;
			}
			else if (TimeAmalgamatedAbove == lNulldateTime && TimeAmalgamatedBelow != lNulldateTime) //only below was set
			{
				Entered = DtEnd - TimeAmalgamatedBelow;
			}
			// Recorded keeps the raw span and only Entered is rounded, so 1:53 recorded becomes
			// 2:00 entered.
			Recorded = Entered;
			Entered = CeilTimeSpan(Entered);
		}

		#region Properties

		public bool HasBeenAmalgamatedAbove
		{
			get { return m_hasBeenAmalgamatedAbove; }
			set { m_hasBeenAmalgamatedAbove = value; }
		}

		public bool HasBeenAmalgamatedBelow
		{
			get { return m_hasBeenAmalgamatedBelow; }
			set { m_hasBeenAmalgamatedBelow = value; }
		}

	   public DateTime TimeAmalgamatedAbove
		{
			get { return m_timeAmalgamatedAbove; }
			set { m_timeAmalgamatedAbove = value; }
		}

	   public DateTime TimeAmalgamatedBelow
		{
			get { return m_timeAmalgamatedBelow; }
			set { m_timeAmalgamatedBelow = value; }
		}

		public bool IsUserAdded
		{
			get { return m_isUserAdded; }
			set { m_isUserAdded = value; }
		}

		/// <summary>
		/// Checks in order that rates exist, that standard travel and work are found, and that at
		/// least one description exists; the first failure sets error and returns false.
		/// </summary>
		public static bool AreLabourratesValid(out string error)
		{
			error = "";
			LabourRateList l_lrList = LabourRateList.LabourRates;
			if (l_lrList == null || l_lrList.Count == 0)
			{
				error = "There are no labour rates present. Please contact support";
				return false;
			}
			bool result = l_lrList.FindStandardTravelAndWork();
			if (result == false)
			{
				error = "There are no labour rates defined for travel or work. Please contact support";
				return false;
			}

			int numDescriptions = l_lrList.Where(l=>l.StandardType == EStandardType.Description).Count();
			if (numDescriptions == 0)
			{
				error = "There are no descriptions present in the labourrates table. Please contact support";
				return false;
			}
			return true;
		}

		/// <summary>
		/// A period is always returned; a wrong event type or an exception leaves Labour null, so
		/// the period is not completed.
		/// </summary>
		public static TimesheetPeriod CreateTimesheetPeriodForJobClosedEvent(TimesheetEventList aEvents, int indexCurrentEvent)
		{
			TimesheetPeriod result = new TimesheetPeriod();
			try
			{
				TimesheetEvent evt = aEvents[indexCurrentEvent];
				if (evt.EventType != Timesheets.ETimesheetEvent.JobClosed)
				{
					AlertHandler.SendAlert(5196, "The method CreateTimesheetPeriodForJobClosedEvent can only be used with TimesheetEvent with EventType of JobClosed");
					return result;
				}

				// Templates without travel events always give standard work.
				if(!Template.DoesTemplateIncludeTravelEvents(evt.DisplayJobType)) // template is a job/work type template
				{
					SetStandardWorkToEvent(result, evt);
				}
				else
				{
					TimesheetEventList evtsForJob = aEvents.GetAllEventsForAGivenJob(evt.JobID);
					// JobLoaded events are left out, so the preceding event is the last other
					// event of the same job.
					evtsForJob = new TimesheetEventList(evtsForJob.Where(e => e.EventType != ETimesheetEvent.JobLoaded));
					int indexCurrentEventInJobEventList = evtsForJob.IndexOf(evt);
					// With no earlier event for the job, the other labour rate is used.
					if (indexCurrentEventInJobEventList == 0)
					{
						result.Labour = LabourRate.GetOtherLabourRate();
					}
					else
					{
						TimesheetEvent prevEvent = evtsForJob[indexCurrentEventInJobEventList - 1];
						// A preceding start of travel gives travel, a preceding arrival gives
						// work, and any other event gives the other rate.
						if (prevEvent.EventType == Timesheets.ETimesheetEvent.JobStartTraveling)
						{
							SetStandardTravelToEvent(result, evt);
						}
						else if (prevEvent.EventType == Timesheets.ETimesheetEvent.JobArrived)
						{
							SetStandardWorkToEvent(result, evt);
						}
						else
						{
							result.Labour = LabourRate.GetOtherLabourRate();
						}
					}
				}
			}
			catch (Exception ex)
			{
				Common.AlertHandler.SendAlert(5195, "A problem occured when creating a timesheet period for a job closed event", ex, 3);
			}
			return result;
		}

		/// <summary>
		/// Copies reference, job ID and foreign ref with the rate, so the period is tied to the
		/// closed job.
		/// </summary>
		private static void SetStandardTravelToEvent(TimesheetPeriod aEvent, TimesheetEvent sourceEvent)
		{
			aEvent.Labour = LabourRateList.LabourRates.StandardTravel;
			aEvent.Reference = sourceEvent.Reference;
			aEvent.JobID = sourceEvent.JobID;
			aEvent.ForeignRef = sourceEvent.ForeignRef;
		}

		private static void SetStandardWorkToEvent(TimesheetPeriod aEvent, TimesheetEvent sourceEvent)
		{
			aEvent.Labour = LabourRateList.LabourRates.StandardWork;
			aEvent.Reference = sourceEvent.Reference;
			aEvent.JobID = sourceEvent.JobID;
			aEvent.ForeignRef = sourceEvent.ForeignRef;
		}

		public DateTime DtEnd { get; set; }

		public LabourRate Labour
		{
			get { return m_Labour; }
			set { m_Labour = value; }
		}

		public TimeSpan Recorded { get; set; }

		public bool IsCompleted
		{
			// AllProcessed relies on this; a period is complete once any labour rate is assigned.
			get { return Labour != null; }
		}

		/// <summary>
		/// Merges into this period in place. Labour details stay unless this period has none or has
		/// the other rate, in which case they come from aPeriod. Start and end widen to the
		/// earliest start and latest end: 09:00–10:00 merged with 09:45–11:00 gives 09:00–11:00.
		/// </summary>
		public void MergeWith(TimesheetPeriod aPeriod)
		{
			TimesheetPeriod firstPeriod = this;
			if (Labour != null && Labour != LabourRate.GetOtherLabourRate())
			{
				firstPeriod.Labour = Labour;
				firstPeriod.Reference = Reference;
				firstPeriod.JobID = JobID;
				firstPeriod.ForeignRef = ForeignRef;
			}
			else
			{
				firstPeriod.Labour = aPeriod.Labour;
				firstPeriod.Reference = aPeriod.Reference;
				firstPeriod.JobID = aPeriod.JobID;
				firstPeriod.ForeignRef = aPeriod.ForeignRef;
			}

			if (aPeriod.DtStart < firstPeriod.DtStart)
			{
				firstPeriod.DtStart = aPeriod.DtStart;
			}

			if (aPeriod.DtEnd > firstPeriod.DtEnd)
			{
				firstPeriod.DtEnd = aPeriod.DtEnd;
			}
			firstPeriod.Recorded = firstPeriod.DtEnd - firstPeriod.DtStart;
			// Sets Recorded and Entered again, so the value set just above is replaced, and any
			// set amalgamation times take precedence over start and end.
			firstPeriod.CalculateEnteredValue();
		}

		public TimeSpan Entered { get; set; }

		#endregion

		public TimesheetPeriod()
		{
			Entered = new TimeSpan();
			Recorded = new TimeSpan();
		}

		public int StartMileage
		{
			get { return m_startMileage; }
			set { m_startMileage = value; }
		}
		public int StopMileage
		{
			get { return m_stopMileage; }
			set { m_stopMileage = value; }
		}


		public bool IsAvailability
		{
			get { return m_isAvailability; }
			set { m_isAvailability = value; }
		}

		public bool IsCreatedWithRecorder
		{
			get { return m_isCreatedWithRecorder; }
			set { m_isCreatedWithRecorder = value; }
		}

		public int AvailabilityId
		{
			get { return m_availabilityId; }
			set { m_availabilityId = value; }
		}

		//this is only used internally and hence has no need to serialise or deserialise with xml
		public TimesheetEvent SourceEvent
		{
			get { return m_sourceEvent; }
			set { m_sourceEvent = value; }
		}

		public DateTime DtStart
		{
			get { return m_dtStart; }
			set { m_dtStart = value; }
		}

		public int JobID { get; set; }

		public int IterationID { get; set; }

		public string ForeignRef { get { return m_foreignRef; } set { m_foreignRef = value; } }

		public string Reference { get { return m_Reference; } set { m_Reference = value; } }

		#region Debug

		internal void WriteToConsole()
		{
			System.Console.WriteLine(Reference + ", from " + DtStart.ToString("HH:mm") + " to " + DtEnd.ToString("HH:mm"));
		}
		#endregion
	}

	public class TimesheetPeriodList : List<TimesheetPeriod>
	{
		/// <summary>
		/// Builds data/timesheets with one period element per period; each period needs a Labour
		/// because its ID is read. The day comes from DtEnd, and a JobID of 0 is written as empty.
		/// </summary>
		public XmlElement SaveToXMLForServer()
		{
			XmlDocument lXmlDoc = new XmlDocument();
			XmlNode lTopNode = XMLFuncs.WriteNode(lXmlDoc, lXmlDoc, "data", "");
			XmlNode lTimesheetsNode = XMLFuncs.WriteNode(lXmlDoc, lTopNode, "timesheets", "");
			foreach (TimesheetPeriod period in this)
			{
				XmlNode lPeriodNode = XMLFuncs.WriteNode(lXmlDoc, lTimesheetsNode, "period", "");
				XMLFuncs.WriteNode(lXmlDoc, lPeriodNode, "day", period.DtEnd.ToString("yyyy-MM-dd"));
				XmlNode lLabourrateNode = XMLFuncs.WriteNode(lXmlDoc, lPeriodNode, "labourrate", "");
				XMLFuncs.WriteAttribute(lXmlDoc, lLabourrateNode, "id", period.Labour.ID.ToString());
				XMLFuncs.WriteNode(lXmlDoc, lPeriodNode, "enteredminutes", Math.Floor(period.Entered.TotalMinutes));
				// Minutes are floored, so 44.9 recorded minutes are sent as 44.
				XMLFuncs.WriteNode(lXmlDoc, lPeriodNode, "recordedminutes", Math.Floor(period.Recorded.TotalMinutes));
				XMLFuncs.WriteNode(lXmlDoc, lPeriodNode, "jobid", period.JobID != 0 ? period.JobID.ToString() : "");
			}
			return lXmlDoc.DocumentElement;
		}

		public void SetEnteredTimeToCeilRecordedTime()
		{
			foreach (TimesheetPeriod period in this)
			{
				period.Entered = TimesheetPeriod.CeilTimeSpan(period.Recorded);
			}
		}

		/// <summary>
		/// Returns the index of the first period that starts strictly later, so equal starts go
		/// after existing ones: starts 08:00, 09:00, 09:00, 10:00 and a new 09:00 give 3. An empty
		/// list gives 0.
		/// </summary>
		public int GetInsertionPoint(TimesheetPeriod period)
		{
			for (int i = 0; i < this.Count; i++)
			{
				if (DateTime.Compare(this[i].DtStart, period.DtStart) > 0)
				{
					return i;
				}
			}
			return Count;
		}

		public TimesheetPeriodList()
		{
			// DayOfTimesheet holds the default DateTime until a caller sets it.
			DayOfTimesheet = new DateTime();
		}

		public DateTime DayOfTimesheet { get; set; }

		public TimeSpan GetTotalRecorded()
		{
			TimeSpan result = new TimeSpan();
			foreach (TimesheetPeriod period in this)
			{
				result += period.Recorded;
			}
			return result;
		}

		public bool AllProcessed()
		{
			// An empty list counts as all processed.
			foreach (TimesheetPeriod period in this)
			{
				if (period.IsCompleted == false) return false;
			}
			return true;
		}

		public TimeSpan GetTotalEntered()
		{
			TimeSpan result = new TimeSpan();
			foreach (TimesheetPeriod period in this)
			{
				result += period.Entered;
			}
			return result;
		}

		#region Debug

		internal void WriteToConsole()
		{
			foreach (TimesheetPeriod period in this)
			{
				period.WriteToConsole();
			}
		}

		#endregion

		public void AddInternalEventsToEventsArchive()
		{
			try
			{
				// Periods without labour are skipped, and ToList fixes the selection before
				// archiving starts.
				IEnumerable<TimesheetPeriod> periodsWithOtherLabourrates = this.Where(j => j.Labour != null && j.Labour.StandardType == EStandardType.Other && j.AvailabilityId == -1).ToList();
				foreach (TimesheetPeriod period in periodsWithOtherLabourrates)
				{
					// Each archived item takes the period's reference and start time.
					EventsArchiveManager.AddItem(EventsArchiveEventType.INTERNAL, period.Reference, "", "", period.DtStart);
				}
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(6779, "A problem occurred in TimesheetPeriodList.AddInternalEventsToEventsArchive", ex, 2);
			}
		}
	}
}
