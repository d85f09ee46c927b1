/*
 * Builds and handles the JOB-module requests exchanged with the server. Each nested class passes
 * its command words to the Job constructor, which fixes the module to "JOB". Many set JobID, and
 * some override CreateMessageData to call the base writer first and then append their own child
 * nodes. Updated and Unassigned override Process to act on the server's reply. Updated merges the
 * changed job into the database and raises a notification when periods or notes changed.
 * Unassigned removes the job, its stock lines and its attachments.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.Common.GPS;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.Notes;

namespace Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests
{
	public abstract class Job : ServerCommunicationRequest
	{
		/// <summary>
		/// The module is fixed to "JOB", so a subclass only chooses up to three command words, for
		/// example "PERIODS","ADD","".
		/// </summary>
		protected Job(string aCommand1, string aCommand2, string aCommand3) : base("JOB", aCommand1, aCommand2, aCommand3) { }
		/// <summary>
		/// Wraps the text and job id in UpdatedJobArrivedNotificationData and raises it as a
		/// JobUpdated notification; Updated.Process calls this once it has a non-empty change list.
		/// </summary>
		public static void DoDisplayUpdatedJobNotification(string description, int jobId)
		{
			NotificationReceiver.DoProcessNotification(NotificationType.JobUpdated, new UpdatedJobArrivedNotificationData(description, jobId));
		}

		//-Send|JOB|NOTEADDED|+Y< 3 >id||Arg|1|jobid|n|y|10022
		//-Send|JOB|NOTEADDED|+Y< 3 >id||Arg|2|text|n|y|< ?p >
		public class NoteAdded : Job
		{
			private NoteList m_notes;
			public NoteAdded() : base("NOTEADDED", "", "") { }
			public NoteAdded(NoteList notes) : this()
			{
				m_notes = notes;
				// JobID comes from the first note only; an empty list leaves JobID unset.
				if (m_notes.Count > 0)
				{
					JobID = m_notes[0].JobID.ToString();
				}
			}

			public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
			{
				base.CreateMessageData(aXMLDoc, aDataNode);
				CreateNotesMessage(aXMLDoc, aDataNode);
			}

			private void CreateNotesMessage(XmlDocument aXMLDoc, XmlNode aDataNode)
			{
				// Note texts are joined with no separator into a single "text" node, so notes "A"
				// and "B" are sent as "AB".
				StringBuilder notes = new StringBuilder();
				foreach (Note note in m_notes)
				{
					notes.Append(note.NoteText);
				}
				XMLFuncs.AddNode(aDataNode, aXMLDoc, "text", notes.ToString());
			}
		}
		//-Send| JOB|TAG|+Y< 3 >id||Arg|1|jobid|n|y|10022 
		public class Tag : Job
		{
			public Tag() : base("TAG", "", "") { }
		}
		//-Send|JOB|TRAVELEVENT|+Y< 3 >id||Arg|1|jobid|n|y|10022
		//-Send| JOB|TRAVELEVENT | +Y< 3 >id| |Arg|2 |eventdt | n|y |2009-11-2917:25:11
		public class Travelevent : Job
		{
			public Travelevent() : base("TRAVELEVENT", "", "") { }
		}
		//-Send|JOB|PERIODS|ADD|+Y< 3 >id||Arg|1|jobid|n|y|10636
		public class PeriodsAdd : Job
		{
			public PeriodsAdd() : base("PERIODS", "ADD", "") { }
		}

		//-Send|JOB|PERIODS|REPLACE|+Y< 3 >id||Arg|1|jobid|n|y|10777
		public class PeriodsReplace : Job
		{
			public PeriodsReplace() : base("PERIODS", "REPLACE", "") { }
		}
		//-Send|JOB|NEW|+Y< 3 >id||Arg|1|customerid|n|y|45957
		//-Send|JOB|NEW|+Y< 3 >id||Arg|2|scheduleddt|n|y|2009 - 12 - 01T15: 30:00
		//-Send|JOB|NEW|+Y< 3 >id||Arg|3|duration|n|y|45
		public class New : Job
		{
			private string m_template;
			private DateTime m_dt;
			private int m_duration;
			private CustomerProperty m_property;

			public New() : base("NEW", "", "") { }
			public New(string template, DateTime dt, int duration, CustomerProperty property) : this()
			{
				m_template = template;
				m_dt = dt;
				m_duration = duration;
				m_property = property;
			}

			public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
			{
				base.CreateMessageData(aXMLDoc, aDataNode);
				XMLFuncs.AddNode(aDataNode, aXMLDoc, "template", m_template);
				// The date is written without a time zone, for example 2009-12-01T15:30:00.
				XMLFuncs.AddNode(aDataNode, aXMLDoc, "scheduleddt", m_dt.ToString(@"yyyy-MM-ddTHH:mm:ss"));
				XMLFuncs.AddNode(aDataNode, aXMLDoc, "duration", m_duration.ToString());
				// The customer node is added only when a property was supplied, so the
				// parameterless constructor sends just template, date and duration.
				if (m_property != null)
				{
					AddProperty(aXMLDoc, aDataNode);
				}
			}

			private void AddProperty(XmlDocument aXMLDoc, XmlNode aDataNode)
			{
				// A new customer is sent in full through the property's own SaveXML under a
				// "customer" element; an existing one is sent as a customer element holding only
				// its customerid.
				if (m_property.IsNewCustomer)
				{
					XmlNode customerNode = m_property.SaveXML(aXMLDoc, @"customer");
					aDataNode.AppendChild(customerNode);
				}
				else
				{
                    XmlNode property = XMLFuncs.AddNode(aDataNode, aXMLDoc, "customer", "");
					XmlNode propNode = XMLFuncs.AddNode(property, aXMLDoc, "customerid", m_property.CustomerID);
				}
			}
		}

		public class Done : Job
		{
			public Done() : base("DONE", "", "") { }

			protected override void Process(ConnectMessage cmResponse, ConnectCommandList cclResponse, ConnectMessage sentMessage)
			{
				base.Process(cmResponse, cclResponse, sentMessage);
			}
		}

		//-Send|JOB|HISTORY|+Y< 10861 >id|
		//-Send|JOB|HISTORY|+Y< 3 >id||Arg|1|customerid|n|y|1
		//-Send|JOB|HISTORY|+Y< 3 >id||Arg|2|nomonths|n|y|12 
		//-Send|JOB|HISTORY|+Y< 3 >id||Arg|3|jobid|n|n|< ?p >
		public class History : Job
		{
            private string m_propertyID;
			private int m_noMonths;
			public History() : base("HISTORY", "", "") { }
			/// <summary>
			/// The property ID given here is sent as the "customerid" argument.
			/// </summary>
			public History(int jobID, string propertyID, int noMonths) : this()
			{
				JobID = jobID.ToString();
                m_propertyID = propertyID;
				m_noMonths = noMonths;
			}
			protected override void Process(ConnectMessage cmResponse, ConnectCommandList cclResponse, ConnectMessage sentMessage)
			{
				base.Process(cmResponse, cclResponse, sentMessage);
			}

			public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
			{
				base.CreateMessageData(aXMLDoc, aDataNode);
                XMLFuncs.WriteNode(aXMLDoc, aDataNode, "customerid", m_propertyID);
				XMLFuncs.WriteNode(aXMLDoc, aDataNode, "nomonths", m_noMonths.ToString());
			}
		}

		//-Send|JOB|USERHISTORY|+Y< 3 >id||Arg|1|userid|n|y|
		//-Send|JOB|USERHISTORY|+Y< 3 >id||Arg|2|nomonths|n|y|10
		//-Send|JOB|USERHISTORY|+Y< 3 >id||Arg|3|template|n|n|/JOBSHEET STD RECHECK/
		public class UserHistory : Job
		{
			private string m_userId;
			private int m_noMonths;
			private string m_selectedTemplate;
			public UserHistory() : base("USERHISTORY", "", "") { }
			public UserHistory(string userId, int noMonths, string selectedTemplate) : this()
			{
				m_userId = userId;
				m_noMonths = noMonths;
				m_selectedTemplate = selectedTemplate;
			}
			protected override void Process(ConnectMessage cmResponse, ConnectCommandList cclResponse, ConnectMessage sentMessage)
			{
				base.Process(cmResponse, cclResponse, sentMessage);
			}

			public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
			{
				base.CreateMessageData(aXMLDoc, aDataNode);
				XMLFuncs.WriteNode(aXMLDoc, aDataNode, "userid", m_userId);
				XMLFuncs.WriteNode(aXMLDoc, aDataNode, "nomonths", m_noMonths.ToString());
				// ToString is called on the template, so the selected template must not be null
				// when the message is built.
				XMLFuncs.WriteNode(aXMLDoc, aDataNode, "template", m_selectedTemplate.ToString());
			}
		}

		//Send|JOB|UPDATED|+Y< 3 >id|
		public class Updated : Job
		{
			public Updated() : base("UPDATED", "", "") { }
			/// <summary>
			/// JobOpened starts false; the constructor sets only the id.
			/// </summary>
			public class JobUpdatedArgs : EventArgs
			{
				public int JobID { get; private set; }
				public bool JobOpened { get; set; }
				public JobUpdatedArgs(int aJobID)
				{
					JobOpened = false;
					JobID = aJobID;
				}
			}
			/// <summary>
			/// Applies a server-side change to a job that is already stored: it merges the server
			/// XML into the job, saves the XML and the details row, refreshes the lists and then
			/// decides on a notification; jobs not on the device are ignored.
			/// </summary>
			protected override void Process(ConnectMessage cmResponse, ConnectCommandList cclResponse, ConnectMessage sentMessage)
			{
				base.Process(cmResponse, cclResponse, sentMessage);
                var jobId = 0;
                try
                {
                    jobId = TConverting.ToInt(cclResponse.JobID);
                    if (!JobList.JobExists(jobId))
                        return;

	                var job = JobList.GetJobFromDatabase(jobId);
	                // The period values are copied before LoadFromXML, so later changes to
	                // job.Periods cannot alter the baseline used to detect added, removed or moved
	                // periods.
	                var originalPeriods = CopyPeriods(job.Periods);
	                job.LoadFromXML(cmResponse.CData.SXMLData);
	                // The merged job is serialised once, and the same XML feeds both the job store
	                // and the details row below.
	                var jobData = job.WriteToXML();
	                JobList.SaveXMLToDatabase(jobId, jobData);

                    JobDetails aJobDetails = new JobDetails();
	                aJobDetails.LoadJobDetails(job);
                    // The details row is flagged as updated before it is saved.
                    aJobDetails.Updated = true;
                    aJobDetails.SaveToDatabase(jobData.OuterXml, false);

                    // The list is marked stale and rebuilt before the UI refresh, so the refresh
                    // shows the saved data.
                    JobList.UpdateJobList = true;
                    JobList.DoUpdateJobDetailsListForced();

	                JobListEventHandlers.DoRefreshJobList();

	                bool displayNotification;
	                // A notification is raised only when at least one change reason was found.
	                var message = GetNotificationMessage(job, originalPeriods, cmResponse.CData.SXMLData, out displayNotification);
	                if(displayNotification)
						DoDisplayUpdatedJobNotification(message,job.JobID);
                }
                catch (Exception exception)
                {
	                // Any failure is reported with code 2250 and shown in a message box; jobId
	                // stays 0 if the id could not be converted.
	                var alertException = Exceptions.HandleException(exception, "Exception processing job update job id: " + jobId.ToString(), "", 2250);
					MessageBox.Show(alertException.Message, "error");
                }
			}

			/// <summary>
			/// We need to know if the server message has removed, added or moved / changed a period
			/// This determines what to display in the notification to make the user aware of what 
			/// has changed - it takes the original periods that were on the device and checks if they
			/// remain on the job same job , or if they have been removed or moved
			/// </summary>
			private bool HasPeriodBeenMoved(List<JobPeriod> jobPeriods, List<JobPeriod> originalPeriods, bool periodAdded, bool periodRemoved)
			{
				// Counts original periods that have no exact match (same ScheduledDT and Duration)
				// in the new list. When the count drops by one, the removed period is itself
				// unmatched, so more than one is needed to count as a move. For example, originals
				// 10:00 and 14:00 with only 10:00 left give 1 unmatched, which is not a move.
				var periodsMoved = GetNoOfNonMatchingPeriods(originalPeriods, jobPeriods);
				//the reason the logic is different if the period has been removed is there is a chance
				//all periods has moved and a period has been removed (worst case)
				if (periodRemoved)
					return periodsMoved > 1;
				return periodsMoved > 0;
			}

			/// <summary>
			/// Builds text such as "Service 233(Added,Note)" from the title, an id and the list of
			/// change reasons, and sets displayNotification when that list is not empty.
			/// </summary>
			private string GetNotificationMessage(JobData.Job aJob, List<JobPeriod> originalPeriods, string serverXML, out bool displayNotification)
			{
				var serverData = new XmlDocument();
				// The server XML is parsed again here only to find whether it carries a
				// "noteupdates" node.
				serverData.LoadXml(serverXML);

				var message = new StringBuilder();
				// ForeignRef is shown when it is set; otherwise the numeric JobID is shown.
				message.Append(aJob.JobTitle + " " + (aJob.ForeignRef == "" ? aJob.JobID.ToString() : aJob.ForeignRef));
				// Added and removed are judged only by the period count, so a swap of one period
				// for another leaves both false and is caught as a move.
				var periodRemoved = originalPeriods.Count > aJob.Periods.Count;
				var periodAdded = originalPeriods.Count < aJob.Periods.Count;
				var periodMoved = HasPeriodBeenMoved(aJob.Periods, originalPeriods, periodAdded, periodRemoved);

				var serverNotesUpdate = XMLFuncs.FindNode(@"noteupdates", serverData.DocumentElement) != null;

				var updateReasons = new List<string>();
				if (periodRemoved)
					updateReasons.Add(@"Removed");
				if (periodAdded)
					updateReasons.Add(@"Added");
				if (periodMoved)
					updateReasons.Add(@"Moved");
				if (serverNotesUpdate)
					updateReasons.Add(@"Note");
				message.Append(@"(");
				// The reasons are joined with commas and no spaces; if there are none the text
				// ends in "()" but it is not displayed.
				for (int idx = 0; idx < updateReasons.Count; idx++)
				{
					message.Append(updateReasons[idx]);
					if(idx < (updateReasons.Count - 1))
						message.Append(@",");
				}
				message.Append(@")");

				displayNotification = updateReasons.Count > 0;
				return message.ToString();
			}

			/// <summary>
			/// Returns how many entries of listToCheck have no entry in listToCompare with equal
			/// ScheduledDT and Duration. Matching does not use up entries, so two identical periods
			/// can both match one compared period.
			/// </summary>
			private int GetNoOfNonMatchingPeriods(List<JobPeriod> listToCheck, List<JobPeriod> listToCompare)
			{
				int unmatchedPeriods = 0;
				foreach (var periodA in listToCheck)
				{
					var bFound = false;
					foreach (var periodB in listToCompare)
					{
						if (periodB.ScheduledDT == periodA.ScheduledDT && periodB.Duration == periodA.Duration)
						{
							bFound = true;
							break;
						}
					}
					if(!bFound)
						unmatchedPeriods++;
				}
				return unmatchedPeriods;
			}

			/// <summary>
			/// Only Duration and ScheduledDT are copied, which are the two fields the comparison
			/// reads.
			/// </summary>
			private List<JobPeriod> CopyPeriods(List<JobPeriod> template)
			{
				var newPeriods = new List<JobPeriod>();
				foreach (var period in template)
				{
					newPeriods.Add(new JobPeriod()
					{
						Duration = period.Duration,
						ScheduledDT = period.ScheduledDT
					});
				}
				return newPeriods;
			}
		}

		/// <summary>
		/// Immutable payload for the JobUpdated notification, carrying the display text and the job
		/// id.
		/// </summary>
		public class UpdatedJobArrivedNotificationData
		{
			public string Description { get; private set; }
			public int JobId { get; private set; }
			public UpdatedJobArrivedNotificationData(string description, int jobId)
			{
				Description = description;
				JobId = jobId;
			}
		}

		//Send|JOB|UNASSIGNED|+Y< 5 >id|
		public class Unassigned : Job
		{
			public Unassigned() : base("UNASSIGNED", "", "") { }
			/// <summary>
			/// Handles the server taking a job off this device. A non-integer id raises alert 3422.
			/// An unknown id only runs part-not-used processing and logs. Otherwise the job is
			/// deleted, related data is purged, lists are refreshed and the removal is announced.
			/// Any exception raises alert 5943.
			/// </summary>
			protected override void Process(ConnectMessage cmResponse, ConnectCommandList cclResponse, ConnectMessage sentMessage)
			{
				try
				{
					base.Process(cmResponse, cclResponse, sentMessage);
					if (TConverting.IsInteger(cclResponse.JobID))
					{
						int jobID = TConverting.ToInt(cclResponse.JobID);
						if (!JobList.JobExists(jobID))
						{
							Aldator.Connect.JobLibrary.Stock.StockNotUsed.PartNotUsedList.ProcessWhenJobUnassigned(cmResponse.CData.XMLData, jobID);
							Log.WriteLog("Job [" + jobID.ToString() + "] is not in the database, skipping JOB UNASSIGNED message");
							return;
						}

						// The details are read before the job is deleted, so the removal
						// notification can still describe the job.
						JobDetails jobDetails = GetJobDetails(jobID);

						JobList.DeleteJobFromDatabase(jobID);
						// The id is recorded in UnassignedJobs and the list is marked stale before
						// the forced rebuild.
						JobList.UnassignedJobs.Add(jobID);
						JobList.UpdateJobList = true;

						JobList.DoUpdateJobDetailsListForced();
						ProcessStockOnJobUnassigned(jobID, cmResponse.CData.XMLData);
						ProcessOneOfficeStockOnJobUnassigned(jobID);
						AttachmentsDBManager.DeleteAttachmentsAndFilesForJob(TConverting.ToInt(cclResponse.JobID));

						JobListEventHandlers.DoRefreshJobList();
						ShowJobRemovedNotification(jobDetails);
						NotificationReceiver.DoProcessJobRemovedNotification(jobID);

						// The app storage is told last, after the database, stock, attachments and
						// UI have been updated.
						AppStorage.GetAppStorageInstance().OnJobUnassigned(jobID);
					}
					else
					{
						AlertHandler.SendAlert(3422, "Incorrect JobID in server response, message JOB|UNASSIGNED, jobid: [" + cclResponse.JobID + "]");
					}
				}
				catch (Exception ex)
				{
					AlertHandler.SendAlert(5943, "A problem occurred processing a job unassigned message", ex, AlertItemType.Error);
				}
			}


			/// <summary>
			/// Builds the details list first if it has not been loaded yet, then looks the job up
			/// in it.
			/// </summary>
			private JobDetails GetJobDetails(int jobID)
			{
				if (JobList.JobDetails == null)
					JobList.DoUpdateJobDetailsListForced();
				return JobList.JobDetails.GetByJobID(jobID);
			}

			/// <summary>
			/// Does nothing when stock is unavailable; otherwise it handles parts not used and
			/// deletes the job's stock order lines. The id is an int, so the SQL text holds only a
			/// number.
			/// </summary>
			private void ProcessStockOnJobUnassigned(int jobID, XmlElement messageData)
			{
				if (!Aldator.Connect.JobLibrary.Stock.TStockManager.IsStockAvailable)
					return;

				Aldator.Connect.JobLibrary.Stock.StockNotUsed.PartNotUsedList.ProcessWhenJobUnassigned(messageData, jobID);
				string sSQL = @"DELETE FROM stockorderlines WHERE JobID = " + jobID.ToString();
				DatabaseSQLite.ExecuteNonQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sSQL);
			}

			private void ProcessOneOfficeStockOnJobUnassigned(int jobID)
			{
				Aldator.Connect.JobLibrary.OneOfficeStock.OOStockHelpers.DeletePendingChangesForJob(jobID);
			}

			private void ShowJobRemovedNotification(JobDetails jobDetails)
			{
				NotificationReceiver.DoProcessNotification(NotificationType.JobRemoved, new List<JobDetails>() { jobDetails });
			}
		}

		//-Send|JOB|CLOSE|+Y< 4 >id||Arg|1|jobid|n|y|19310
		//-Send|JOB|CLOSE|+Y< 3 >id||Arg|2|gps|n|y|0.0,0.0|1|0|2009|11|29|10|
		public class Close : Job
		{
			/// <summary>
			/// Protected so that ResetTravel can set the GPS reading in its own constructor.
			/// </summary>
			protected TGPSReading m_GPSReading = null;
			public Close() : base("CLOSE", "", "") { }
			public Close(string jobID, TGPSReading aGPSReading) : base("CLOSE", "", "")
			{
				JobID = jobID;
				m_GPSReading = aGPSReading;
			}

			/// <summary>
			/// Lets subclasses add second and third command words; ResetTravel uses this to send
			/// JOB|CLOSE|RESETTRAVEL.
			/// </summary>
			public Close(string aCommand2, string aCommand3) : base("CLOSE", aCommand2, aCommand3) { }
			public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
			{
				base.CreateMessageData(aXMLDoc, aDataNode);
				// The GPS element is appended only when a reading was supplied.
				if (m_GPSReading != null)
				{
					XmlElement xmlGPSData = m_GPSReading.SaveXML(aXMLDoc);
					aDataNode.AppendChild(xmlGPSData);
				}
			}

			public class ResetTravel : Close
			{
				private Aldator.Connect.JobLibrary.JobData.Outcome.OutcomeData Outcome { get; set; }
				public ResetTravel() : base("RESETTRAVEL", "") { }
				public ResetTravel(Aldator.Connect.JobLibrary.JobData.Outcome.OutcomeData aOutcomeData, string aJobId, TGPSReading aGPSReading) : base("RESETTRAVEL", "")
				{
					JobID = aJobId;
					Outcome = aOutcomeData;
					m_GPSReading = aGPSReading;
				}
				public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
				{
					// The base call adds any GPS element first, so the outcome XML follows it in
					// the data node.
					base.CreateMessageData(aXMLDoc, aDataNode);
					// Outcome must be set; the full constructor assigns it (the parameterless one
					// only answers replies), and a null value would throw here.
					aDataNode.AppendChild(Outcome.SaveXML(aXMLDoc));
				}
			}
		}



		//-Send|JOB|CREATE
		//--Send|JOB|CREATE|+Y< 3 >id||Arg|1|job|n|y|
		//--Send|JOB|CREATE|+Y< 3 >id||Arg|1|job|n|y|Arg|1 | jobid| n| y| TMP17
		//--Send|JOB|CREATE|+Y< 3 >id||Arg|1|job|n|y|Arg|2 | template| n| y| /Test template1/
		//--Send|JOB|CREATE|+Y< 3 >id||Arg|1|job|n|y|Arg|3 | assignee| n| y| |Arg|1 | user| n| y|
		public class Create : Job
		{
			private string m_Template = "";
			private string m_TemporaryJobID = "";
			private string m_UserID = string.Empty;
			public Create() : base("CREATE", "", "") { }
			public Create(string aTemporaryJobID, string aTemplateName, string aUserID) : base("CREATE", "", "")
			{
				TemporaryJobID = aTemporaryJobID;
				Template = aTemplateName;
                this.UserID = aUserID;
			}

			private string Template
			{
				get { return m_Template; }
				set { m_Template = value; }
			}

            private string TemporaryJobID {
				get { return m_TemporaryJobID; }
				set { m_TemporaryJobID = value; }
			}

            public string UserID {
                get { return m_UserID; }
                set { m_UserID = value; }
            }

			/// <summary>
			/// Writes a "job" element holding jobid (the temporary id), template, and an "assignee"
			/// element whose "user" attribute carries the user id.
			/// </summary>
			public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
			{
				base.CreateMessageData(aXMLDoc, aDataNode);
				XmlNode xmlJob = XMLFuncs.WriteNode(aXMLDoc, aDataNode, "job", "");
				XMLFuncs.WriteNode(aXMLDoc, xmlJob, "jobid", TemporaryJobID);
				XMLFuncs.WriteNode(aXMLDoc, xmlJob, "template", Template);
				XmlNode xmlAssignee = XMLFuncs.WriteNode(aXMLDoc, xmlJob, "assignee", "");
				XMLFuncs.WriteAttribute(aXMLDoc, xmlAssignee, "user", this.UserID);
			}
		}

		//APPOINTMENT: Custom routine for the new job appointment function
		//SEND|JOB|APPOINTMENT|ADD<$$SEP$$>Arg|1|jobid|n|y|233<$$SEP$$>Arg|2|startdt|n|y|11/06/2025
		public class Appointment : Job
		{
			public Appointment() : base("APPOINTMENT", "", "") { }
			/// <summary>
			/// Lets subclasses add command words; Add sends JOB|APPOINTMENT|ADD.
			/// </summary>
			public Appointment(string aCommand2, string aCommand3) : base("APPOINTMENT", aCommand2, aCommand3) { }
			public class Add : Appointment
			{
				/// <summary>
				/// Holds TConverting's invalid date until a start time is assigned.
				/// </summary>
				private DateTime m_startDT = TConverting.GetInvalidDateTime();
				public Add() : base("ADD", "") { }
				public Add(string jobId, DateTime startDT) : base("ADD", "")
				{
					JobID = jobId;
					StartDT = startDT;
				}
				public DateTime StartDT
				{
					get { return m_startDT; }
					set { m_startDT = value; }
				}
				public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
				{
					base.CreateMessageData(aXMLDoc, aDataNode);
					var xmlAppt = XMLFuncs.WriteNode(aXMLDoc, aDataNode, "appointment", "");
					XMLFuncs.WriteNode(aXMLDoc, xmlAppt, "startdt", StartDT.ToString(@"yyyy-MM-ddTHH:mm:ss"));
				}
			}
		}

		public class Attachments : Job
		{
			private AdvancedAttachmentOptions m_options;
			public Attachments() : base("ATTACHMENTS", "", "") { }
			public Attachments(string jobId) : base("ATTACHMENTS", "", "")
			{
				JobID = jobId;
			}
			public Attachments(string jobId, AdvancedAttachmentOptions options) : this(jobId)
			{
				m_options = options;
			}

			/// <summary>
			/// Without options only the base data is sent. With options, "global" is Y/N and
			/// "jobcount" holds the job count, and each selected kind adds "item" entries under
			/// "filetypes". Sketches add both "skt" and "png", and extra types are appended as
			/// given.
			/// </summary>
			public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
			{
				base.CreateMessageData(aXMLDoc, aDataNode);
				if (m_options == null)
					return;

				XMLFuncs.WriteNode(aXMLDoc, aDataNode, "global", m_options.Global ? "Y" : "N");
				XMLFuncs.WriteNode(aXMLDoc, aDataNode, "jobcount", m_options.NoJobs.ToString());
				var filesNode = XMLFuncs.WriteNode(aXMLDoc, aDataNode, "filetypes", "");
				if(m_options.PDF)
					XMLFuncs.WriteNode(aXMLDoc, filesNode, "item", "pdf");
				if (m_options.Sketches)
				{
					XMLFuncs.WriteNode(aXMLDoc, filesNode, "item", "skt");
					XMLFuncs.WriteNode(aXMLDoc, filesNode, "item", "png");
				}
				if(m_options.Photos)
					XMLFuncs.WriteNode(aXMLDoc, filesNode, "item", "jpg");
				if (m_options.Certificates)
					XMLFuncs.WriteNode(aXMLDoc, filesNode, "item", "crt");
				if (m_options.ExtraFileTypes != null)
				{
					foreach (var extraFileType in m_options.ExtraFileTypes)
					{
						XMLFuncs.WriteNode(aXMLDoc, filesNode, "item", extraFileType);
					}
				}
			}

			/// <summary>
			/// Turns each "file" element into an Attachment with SendToServer false. fileid and
			/// filename are read without a null check, while dt and atdescription are optional. Any
			/// exception raises alert 5885 and returns the attachments parsed up to that point.
			/// </summary>
			public static List<Attachment> ParseReply(XmlElement serverXML)
			{
				var ret = new List<Attachment>();
				try
				{
					var nodes = XMLFuncs.FindNodes("file", serverXML);
					Attachment attachment;
					XmlNode node;
					foreach (XmlNode xmlNode in nodes)
					{
						attachment = new Attachment();
						attachment.SendToServer = false;
						node = XMLFuncs.FindNode("fileid", xmlNode);
						attachment.ServerFileId = TConverting.ToInt(node.InnerText);
					    node = XMLFuncs.FindNode("filename", xmlNode);
                        attachment.FileName = node.InnerText;
					    node = XMLFuncs.FindNode("dt", xmlNode);
					    if(node!=null)
                            attachment.DT = TConverting.ToDateTime(node.InnerText);
					    node = XMLFuncs.FindNode("atdescription", xmlNode);
					    if (node != null)
					        attachment.FileNotes = node.InnerText;

						ret.Add(attachment);
					}
				}
				catch (Exception exception)
				{
					AlertHandler.SendAlert(5885, "A problem occurred parsing the server reply to JOB|ATTACHMENTS", exception, AlertItemType.Error);
				}
				return ret;
			}
		}

		public class Accept : Job
		{
			public Accept() : base("ACCEPT", "", "") { }

			public Accept(string jobId) : base("ACCEPT", "", "")
			{
				JobID = jobId;
			}
		}

		public class Reject : Job
		{
			public Reject() : base("REJECT", "", "") { }

			public Reject(string jobId) : base("REJECT", "", "")
			{
				JobID = jobId;
			}
		}

		public class Reschedule : Job
		{
			private List<ReschedulerData> m_data;

			public Reschedule() : base("RESCHEDULE", "", "") { }
			public Reschedule(string jobId, List<ReschedulerData> data) : this()
			{
				JobID = jobId;
				// Reference is "Single" for exactly one entry and "Multi" for any other count,
				// including zero.
				Reference = data.Count == 1 ? "Single" : "Multi";
				m_data = data;
			}

			public override void CreateMessageData(XmlDocument aXMLDoc, XmlNode aDataNode)
			{
				base.CreateMessageData(aXMLDoc, aDataNode);
				// Each entry becomes a "period" element with the previous and new dates in the
				// same format and the duration.
				foreach (var reschedulerData in m_data)
				{
					var period = XMLFuncs.WriteNode(aXMLDoc, aDataNode, "period", "");
					XMLFuncs.WriteNode(aXMLDoc, period, "prevscheduleddt", reschedulerData.OriginalDT.ToString(@"yyyy-MM-ddTHH:mm:ss"));
					XMLFuncs.WriteNode(aXMLDoc, period, "newscheduleddt", reschedulerData.NewDT.ToString(@"yyyy-MM-ddTHH:mm:ss"));
					XMLFuncs.WriteNode(aXMLDoc, period, "duration", reschedulerData.Duration.ToString());
				}
			}
		}

		/// <summary>
		/// Uses the four-argument Reset constructor to send JOB|REQUEST while keeping Reset's reply
		/// processing.
		/// </summary>
		public class Request : Jobs.Reset
		{
			public Request() : base("JOB", "REQUEST", "", "")
			{
			}
		}
	}

	/// <summary>
	/// Separate request base for the "JOBCOSTING" module; Done sends JOBCOSTING|DONE.
	/// </summary>
	public abstract class JobCosting : ServerCommunicationRequest
	{
		public JobCosting(string aCommand1, string aCommand2, string aCommand3) : base("JOBCOSTING", aCommand1, aCommand2, aCommand3) { }
		//SEND | JOBCOSTING | DONE | +Y < 3 > id | 
		public class Done : JobCosting
		{
			public Done() : base("DONE", "", "") { }
		}
	}
}
