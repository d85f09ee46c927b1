/*
 * Finds the job period with the earliest scheduled time among jobs that are not Done or completed.
 * It uses this for diary highlighting and for deciding whether to offer an earliest-job menu, both
 * controlled by a stored setting. It returns -1 when there is no such job.
 */
using System;
using System.Linq;
using Aldator.Connect.Common;

namespace Aldator.ConnectMobile4.Diary
{
	public static class EarliestJobManager
	{
		public static bool HighlightAsEarliestJob(int jobId)
		{
			return IsEarliestJobSettingOn() && GetEarliestJob() == jobId;
		}
		
		public static bool DisplayEarliestJobMenu()
		{
			// The menu is offered only when the setting is on, no job is current and an earliest
			// job exists.
			if (!IsEarliestJobSettingOn()) return false;

			if (Aldator.Connect.JobLibrary.JobData.CurrentJobManager.GetCurrentJobID() != -1) return false;
			if (GetEarliestJob() == -1) return false;

			return true;
		}	
		
		public static int GetEarliestJob()
		{
			var doneMessages = Aldator.Connect.JobLibrary.JobData.JobMessageManager.GetAllMessages().Where(m => m.MessageType == Aldator.Connect.JobLibrary.JobData.JobMessageType.Done)
				.Select(j => j.JobID)
				.ToList();
			var jobs = Aldator.Connect.JobLibrary.JobData.JobList.JobDetailPeriods;
			if (jobs == null) return -1;
			// Unlike the diary filter, this does not skip finished periods or restrict to one day.
			jobs = jobs.Where(p => !doneMessages.Contains(p.JobID) && !p.JobDetails.JobCompleted).ToList();

			if (jobs.Count == 0) return -1;

			DateTime minDT = jobs.Select(j => j.ScheduledDT).Min();

			// When several periods share the earliest time, the first one in list order wins.
			jobs = jobs.Where(j => j.ScheduledDT == minDT).ToList();
			if (jobs.Count > 0)
			{
				return jobs[0].JobID;
			}
			return -1;
		}	
		
		private static bool IsEarliestJobSettingOn()
		{
			Settings s = Settings.GetSettings("IsEarliestJobSettingOn");
			if (s == null) return false;
			// Defaults to off when the settings group or the LoadChronologically value is missing.
			return s.GetSettingValueBoolean("LoadChronologically", false);
		}
	}
}
