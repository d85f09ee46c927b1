/*
 * Keeps one job's state on the handheld and moves it between the local SQLite jobs table, the
 * in-memory template controls and server messages. LoadDataFromDataBase and LoadFromXML parse the
 * stored XML. Top-level elements are matched by name, and the jobdata element goes to
 * LoadJobDataFromXML, which routes each control by its type attribute into TemplateForm,
 * AssetList, BarcodeControls, Property or GISData. WriteToXML rebuilds the same shape, and along
 * the way it saves or deletes attachment records. SetStartTravelling, SetArrived, SetResetTravel,
 * SetJobDone and SetJobClose append TravelEvents, send messages and add timesheet and archive
 * entries. SetJobDone also sends attachments, the finished job, a job costing message derived from
 * the travel events, and then deletes the job from the database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Graphics;
using System.Xml;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.Common.GPS;
using Aldator.Connect.Common.ServerCommunication;
using Aldator.Connect.JobLibrary.EventsArchive;
using Aldator.Connect.JobLibrary.JobData.Assets;
using Aldator.Connect.JobLibrary.JobData.JobAlerts;
using Aldator.Connect.JobLibrary.JobData.Outcome;
using Aldator.Connect.JobLibrary.Notes;
using Aldator.Connect.JobLibrary.OneOfficeStock;
using Aldator.Connect.JobLibrary.ServerCommunication;
using static Aldator.Connect.JobLibrary.ServerCommunication.ServerCommunicationRequests.Job;
using Aldator.Connect.JobLibrary.Stock.OrderRequest;
using Aldator.Connect.JobLibrary.Stock.StockNotUsed;
using Aldator.Connect.JobLibrary.TemplateComponents;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.Connect.JobLibrary.Timesheets;
using AlertHandler = Aldator.Connect.Common.AlertHandler;

namespace Aldator.Connect.JobLibrary.JobData
{
	 public class Job
	 {
		  /// <summary>
		  /// Filled from the visithistory element on load and written back only when not null.
		  /// </summary>
		  private SiteHistory m_siteHistory;
		  /// <summary>
		  /// Determines whether the job in question has had any visits recorded at the site. If true, History tab is available, otherwise History tab is greyed out
		  /// </summary>
		  public SiteHistory SiteHistory
		  {
				get { return m_siteHistory; }
				set { m_siteHistory = value; }
		  }
		  
		  /// <summary>
		  /// Round-trips through the jobhistoryvisible element as Y or N.
		  /// </summary>
		  private bool m_jobHistoryVisible;
		  /// <summary>
		  /// Visible is set in the job data xml, which determines whether the history tab will be available if there is history
		  /// </summary>
		  public bool JobHistoryVisible
		  {
				get { return m_jobHistoryVisible; }
				set { m_jobHistoryVisible = value; }
		  }
				
		  /// <summary>
		  /// Set by SetStartTravelling and stored as dtstarttravelling. HasStartTravellingOccurred
		  /// treats the default DateTime value as "not started".
		  /// </summary>
		  private DateTime m_dtStartTravelling;
		  public DateTime DTStartTravelling
		  {
				get { return m_dtStartTravelling; }
				set { m_dtStartTravelling = value; }
		  }

		  /// <summary>
		  /// Only items whose Description is "break" (any case) are used by the job costing
		  /// calculation, as adjacent Start/Stop pairs whose span is deducted.
		  /// </summary>
		  public ExtraTravelEventItemList ExtraTravelEvents
		  {
				get { return m_extraTravelEvents; }
				set { m_extraTravelEvents = value; }
		  }

		  /// <summary>
		  /// Builds a COUNT(*) query on the jobs table and returns true for any non-zero count.
		  /// </summary>
		  public static bool IsJobPresentInDB(int jobId)
		  {
				return TConverting.ToInt(DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString,
					 "SELECT COUNT(*) FROM jobs WHERE id = " + DatabaseSQLite.Sanitize(jobId)).Rows[0][0].ToString()) !=
						0;
		  }

		  /// <summary>
		  /// Returns an empty string when no row matches or when the query throws; in that case an
		  /// alert is raised instead of the exception propagating.
		  /// </summary>
		  public static string GetJobTitle(int jobId)
		  {
				var title = "";

				try
				{
					 string query = "SELECT title FROM jobs WHERE id ='" + DatabaseSQLite.Sanitize(jobId) + "'";
					 var dt = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, query);
					 if (dt.Rows.Count > 0)
					 {
						  title = dt.Rows[0][0].ToString();
					 }
				}
				catch (Exception ex)
				{
					 AlertHandler.SendAlert(AlertDefinitions.ID_5741,
						  "A problem occurred getting the job title for job [" + jobId + "]", ex, 2);
				}

				return title;
		  }
		  /// <summary>
		  /// Replaced wholesale when an extratravelevents element is loaded, rather than merged.
		  /// </summary>
		  private ExtraTravelEventItemList m_extraTravelEvents = new ExtraTravelEventItemList();
		  public AssetList AssetList
		  {
				get { return m_AssetList; }
				set { m_AssetList = value; }
		  }

		  /// <summary>
		  /// Written into the job XML only when it holds at least one asset.
		  /// </summary>
		  private AssetList m_AssetList = new AssetList();
		  private BarcodeControls m_barcodeControls = new BarcodeControls();

		  public BarcodeControls BarcodeControls
		  {
				get { return m_barcodeControls; }
				set { m_barcodeControls = value; }
		  }

		  /// <summary>
		  /// Created by LoadFromXML only when the job XML has a template element and no form is
		  /// already set. WriteToXML, SendAttachments and LoadJobDataFromXML use it directly.
		  /// </summary>
		  private TemplateForm m_templateForm;

		  public TemplateForm TemplateForm
		  {
				get { return m_templateForm; }
				set { m_templateForm = value; }
		  }

		  private bool m_hasCertChildJob;

		  public bool HasCertChildJob
		  {
				get { return m_hasCertChildJob; }
				set { m_hasCertChildJob = value; }
		  }
		  /// <summary>
		  /// Parses into this existing instance. Lists such as TravelEvents are appended to, not
		  /// cleared, so loading twice into the same Job repeats those events.
		  /// </summary>
		  public void LoadDataFromDataBase(int aJobID)
		  {
				string jXmlDoc = JobList.GetJobXMLDataFromDatabase(aJobID);
				LoadFromXML(jXmlDoc);
		  }

		  /// <summary>
		  /// Does nothing when AllowSaveToDB is false. Otherwise it writes the Normal-mode XML
		  /// under JobID.
		  /// </summary>
		  public void SaveJobToDatabase()
		  {
				if (AllowSaveToDB)
					 JobList.SaveXMLToDatabase(JobID, WriteToXML());
		  }
		  
		  /// <summary>
		  /// Starts with JobID 0, which counts as neither a server job (positive) nor a
		  /// handheld-created job (negative) in the travel event send rules.
		  /// </summary>
		  public Job()
		  {
				MultiPeriod = false;
				IsJobCompleted = false;
				RequireAccept = false;

				JobID = 0;
				ProcessOrder = 0;

		  }

		  /// <summary>
		  /// The finalizer only logs, so it adds no cleanup behaviour.
		  /// </summary>
		  ~Job()
		  {
				Log.WriteLog(ELogLevel.DEBUG, "Job destructor (id=[" + JobID + "])", ELogType.JobEvent);
		  }
		  
		  // Some Jobs are created from our script and should not be saved to the database
		  // This Flag should be set to false to prevent them from being stored.	
		  private bool m_allowSaveToDB = true;

		  public bool AllowSaveToDB
		  {
				get { return m_allowSaveToDB; }
				set { m_allowSaveToDB = value; }
		  }

		  /// <summary>
		  /// Serialised through UpdateNotes.SaveToXML in WriteToXML. Incoming noteupdates elements
		  /// go to NotesManager instead of this list.
		  /// </summary>
		  private readonly TUpdateNoteList m_UpdateNotes = new TUpdateNoteList();

		  private TUpdateNoteList UpdateNotes
		  {
				get { return m_UpdateNotes; }
		  }

		  /// <summary>
		  /// Negative ids mark jobs created on the device. For example, -3 gives true, while 0 and
		  /// 17 give false.
		  /// </summary>
		  public bool IsHandHeldCreated
		  {
				get { return JobID < 0; }
		  }

		  public bool IsChildJob { get; set; }
		  public int JobID { get; set; }
		  /// <summary>
		  /// When null, WriteToXML still appends an empty processbydt element.
		  /// </summary>
		  public DateTime? ProcessByDT { get; set; }

		  private int m_projectID;

		  public int ProjectID
		  {
				get { return m_projectID; }
				set { m_projectID = value; }
		  }

		  private int m_projectParentJobID;
		  public int ProjectParentJobID
		  {
				get { return m_projectParentJobID; }
				set { m_projectParentJobID = value; }
		  }
		  private string m_outcomePromptConfirmed = "";
		  public string OutcomePromptConfirmed
		  {
				get { return m_outcomePromptConfirmed; }
				set { m_outcomePromptConfirmed = value; }
		  }

		  private bool m_haveLVsBeenChecked;
		  public bool HaveLVsBeenChecked
		  {
				get { return m_haveLVsBeenChecked; }
				set { m_haveLVsBeenChecked = value; }
		  }

		  private string m_Template = "";
		  
		  public string Template
		  {
				get { return m_Template; }
				set { m_Template = value; }
		  }

		  private string m_ForeignRef = "";

		  public string ForeignRef
		  {
				get { return m_ForeignRef; }
				set { m_ForeignRef = value; }
		  }

		  /// <summary>
		  /// Alias for ForeignRef with no separate storage.
		  /// </summary>
		  public string JobNumber
		  {
				get { return ForeignRef; }
		  }
		  /// <summary>
		  /// Defaults to true. When false, travel events and the Close message are not sent, and
		  /// SetJobClose skips its database save.
		  /// </summary>
		  private bool m_ConnectJob = true;

		  public bool ConnectJob
		  {
				get { return m_ConnectJob; }
				set { m_ConnectJob = value; }
		  }

		  /// <summary>
		  /// Only set from XML. When non-empty it replaces Template as the timesheet job type in
		  /// GetTSEventsJobType.
		  /// </summary>
		  private string m_DisplayJobType = "";

		  public string DisplayJobType
		  {
				get { return m_DisplayJobType; }
				private set { m_DisplayJobType = value; }
		  }

		  public int ProcessOrder { get; set; }
		  private string m_JobTitle = "";

		  public string JobTitle
		  {
				get { return m_JobTitle; }
				set { m_JobTitle = value; }
		  }

		  /// <summary>
		  /// Loading the contract element also passes the value to TasksSupport.Instance.
		  /// </summary>
		  private string m_Contract = "";

		  public string Contract
		  {
				get { return m_Contract; }
				private set { m_Contract = value; }
		  }

		  /// <summary>
		  /// Written as the processingflow element only in Normal write mode, never when finishing
		  /// a job.
		  /// </summary>
		  private JobProcessCollection m_ProcessingFlow = new JobProcessCollection();

		  private JobProcessCollection ProcessingFlow
		  {
				get { return m_ProcessingFlow; }
				set { m_ProcessingFlow = value; }
		  }

		  private bool m_RequireAccept;

		  public bool RequireAccept
		  {
				get { return m_RequireAccept; }
				set { m_RequireAccept = value; }
		  }

		  /// <summary>
		  /// Stays null until an adhoc element is loaded, and WriteToXML checks for that.
		  /// </summary>
		  private AdHocPaymentItemList m_adHocParts;

		  public AdHocPaymentItemList AdHocParts
		  {
				get { return m_adHocParts; }
				set { m_adHocParts = value; }
		  }

		  /// <summary>
		  /// Its used parts are added to the job XML only when the job is done or completed and the
		  /// list is non-empty.
		  /// </summary>
		  private PartInProgressList m_partsInProgress;

		  public PartInProgressList PartsInProgress
		  {
				get { return m_partsInProgress; }
				set { m_partsInProgress = value; }
		  }

		  /// <summary>
		  /// WriteToXML calls SendPartsToServerOnJobClose whenever the job is done or completed, so
		  /// each such serialisation triggers that call.
		  /// </summary>
		  private PartNotUsedList m_partsPickedUp;

		  public PartNotUsedList PartsPickedUp
		  {
				get { return m_partsPickedUp; }
				set { m_partsPickedUp = value; }
		  }
		  /// <summary>
		  /// Set by SetJobDone just before the database delete. It also makes WriteToXML emit the
		  /// finishing-only data.
		  /// </summary>
		  public bool IsJobCompleted { get; set; }

		  /// <summary>
		  /// Rebuilt on load from the alerts element, leaving out any alert named "overdue"
		  /// (case-insensitive).
		  /// </summary>
		  private JobAlertList m_Alerts = new JobAlertList();

		  public JobAlertList Alerts
		  {
				get { return m_Alerts; }
				set { m_Alerts = value; }
		  }

		  private JobAppointmentList m_Appointments = new JobAppointmentList();

		  public JobAppointmentList Appointments
		  {
				get { return m_Appointments; }
				private set { m_Appointments = value; }
		  }

		  /// <summary>
		  /// Stored as Y or N in multiperiod.
		  /// </summary>
		  private bool MultiPeriod { get; set; }

		  private List<JobPeriod> m_Periods = new List<JobPeriod>();

		  public List<JobPeriod> Periods
		  {
				get { return m_Periods; }
				set { m_Periods = value; }
		  }

		  /// <summary>
		  /// Cleared and reloaded when a customdata element is read.
		  /// </summary>
		  private TJobCustomData m_CustomData = new TJobCustomData();

		  public TJobCustomData CustomData
		  {
				get { return m_CustomData; }
				private set { m_CustomData = value; }
		  }
		  /// <summary>
		  /// Read from updateddt on load. WriteToXML does not write it back.
		  /// </summary>
		  private DateTime m_UpdatedDT;

		  public DateTime UpdatedDT
		  {
				get { return m_UpdatedDT; }
		  }



		  /// <summary>
		  /// Stays null unless a reschedulingdata element is loaded. It is only serialised when not
		  /// null.
		  /// </summary>
		  private RescheduleData m_RescheduleData;

		  public RescheduleData RescheduleData
		  {
				get { return m_RescheduleData; }
				set { m_RescheduleData = value; }
		  }
		  private string m_Description = "";

		  public string Description
		  {
				get { return m_Description; }
				set { m_Description = value; }
		  }

		  private string m_Flag = "";

		  public string Flag
		  {
				get { return m_Flag; }
				set { m_Flag = value; }
		  }

		  /// <summary>
		  /// Set either from a templategis element or from the legacy map controls at the end of
		  /// LoadJobDataFromXML.
		  /// </summary>
		  private GISData m_gisData;

		  public GISData GISData
		  {
				get { return m_gisData; }
				set { m_gisData = value; }
		  }

		  /// <summary>
		  /// Both round-trip through defaultduration and alerted, and nothing else in this class
		  /// reads them.
		  /// </summary>
		  private int DefaultDuration { get; set; }
		  private bool IsAlerted { get; set; }

		  /// <summary>
		  /// Keeps the raw backcolour text, including any '#', so it is written back exactly as
		  /// received.
		  /// </summary>
		  private string m_BackColourHex;
		  /// <summary>
		  /// Each entry is written as an element named after its EJobTimeType value, with the
		  /// integer value as its text.
		  /// </summary>
		  private List<JobTime> m_JobTimes = new List<JobTime>();

		  private List<JobTime> JobTimes
		  {
				get { return m_JobTimes; }
				set { m_JobTimes = value; }
		  }

		  private CustomerProperty m_Property = new CustomerProperty();

		  public CustomerProperty Property
		  {
				get { return m_Property; }
				set { m_Property = value; }
		  }

		  private TemplateControlTaskList m_TemplateControlTaskList = new TemplateControlTaskList();

		  public TemplateControlTaskList TemplateControlTaskList
		  {
				get { return m_TemplateControlTaskList; }
				set { m_TemplateControlTaskList = value; }
		  }

		  private TravelEvent.TravelEventList m_TravelEvents = new TravelEvent.TravelEventList();

		  public TravelEvent.TravelEventList TravelEvents
		  {
				get { return m_TravelEvents; }
				set { m_TravelEvents = value; }
		  }

		  public TravelEvent.JobDone JobDone { get; set; }
		  public OutcomeData Outcome { get; set; }

		  /// <summary>
		  /// Holds elements of type customxml exactly as loaded. WriteToXML deep-imports them into
		  /// the output document.
		  /// </summary>
		  private List<XmlElement> m_DataCustomXml = new List<XmlElement>();

		  public List<XmlElement> DataCustomXml
		  {
				get { return m_DataCustomXml; }
				set { m_DataCustomXml = value; }
		  }

		  private List<Signature> m_Signatures = new List<Signature>();

		  public List<Signature> Signatures
		  {
				get { return m_Signatures; }
				set { m_Signatures = value; }
		  }

		  private AttachmentList m_Attachments = new AttachmentList();
		  public AttachmentList Attachments
		  {
				get { return m_Attachments; }
				set { m_Attachments = value; }
		  }


		  /// <summary>
		  /// Defaults to white, but a loaded backcolour that cannot be converted falls back to
		  /// yellow instead.
		  /// </summary>
		  private Color m_BackColour = Color.White;

		  public Color BackColour
		  {
				get { return m_BackColour; }
				private set
				{
					 m_BackColour = value;
				}
		  }

		  public string BackColourHex
		  {
				get { return m_BackColourHex; }
				private set { m_BackColourHex = value; }
		  }

		  /// <summary>
		  /// Reads signatures from the attachments database rather than the in-memory Attachments
		  /// list, then sends them through the same loop as other attachments.
		  /// </summary>
		  private void SendSignatures()
		  {
				var signatures =
					 AttachmentsDBManager.GetAttachmentsForJob(JobID).Where(a => a.IsSignature).ToList();

				if (signatures.Count > 0)
				{
					 RunSendAttachmentsLoop(signatures);
				}
		  }

		  /// <summary>
		  /// Collects barcode attachments, every list view's attachments and the base attachments.
		  /// It deletes base files not marked for sending, drops signatures, removes duplicates and
		  /// sends the rest. An exception raises an alert, so attachments sent before the failure
		  /// stay sent.
		  /// </summary>
		  private void SendAttachments()
		  {
				try
				{
					 var attachmentsToSend = new List<Attachment>();
					 var listViews = TemplateForm.FindTemplateControls(typeof(TemplateListView));

					 BarcodeControls.AddAttachmentsToListToSendToServer(attachmentsToSend);

					 foreach (TemplateListView lv in listViews)
					 {
						  Log.WriteLog("Processing attachments for list view [" + lv.Name + "], there are [" + lv.Attachments.Count + "] attachments", ELogType.JobDetails);

						  // Used only for the log message, so the counter runs 0 to Count-1.
						  var i = -1;
						  foreach (var at in lv.Attachments)
						  {
								i++;
								Log.WriteLog("Adding attachment [" + i + "] of [" + lv.Attachments.Count + "] to list to send", ELogType.JobDetails);

								attachmentsToSend.Add(at);
						  }
					 }

					 // A null or empty Attachments skips both the base attachments and the
					 // deletion of unsent files.
					 if (Attachments != null && Attachments.Count > 0)
					 {
						  var attachments = Attachments.GetAttachmentsToSendToServer();
						  Log.WriteLog("Adding [" + attachments.Count + "] base attachments to list to send to server", ELogType.Attachments);
						  attachmentsToSend.AddRange(attachments);

						  //we still need to remove those to which the note has not been added
						  AttachmentsFuncs.DeleteAttachments(Attachments.GetFilesNotToSendToServer());
					 }

					 //signatures to have will be added in a separate function
					 attachmentsToSend = attachmentsToSend.Where(a => !a.IsSignature).ToList();

					 //send only unique attachments to save bandwidth
					 RemoveDuplicates(attachmentsToSend);

					 // Dedup is by file name without directory, but the send loop below groups by
					 // full FileName.
					 RunSendAttachmentsLoop(attachmentsToSend);
				}
				catch (Exception ex)
				{
					 AlertHandler.SendAlert(4391, "Error during sending attachments", ex, 2);
				}
		  }

		  /// <summary>
		  /// Walks backwards so RemoveAt does not shift entries not yet visited. An entry is
		  /// removed while another with the same name is still in the list, so the lowest index
		  /// survives. For [a, b, a]: i=2 removes the second a, then b and the first a each count 1
		  /// and stay.
		  /// </summary>
		  private void RemoveDuplicates(List<Attachment> attachmentsToSend)
		  {
				for (int i = attachmentsToSend.Count - 1; i >= 0; i--)
				{
					 if (attachmentsToSend.Count(a => a.FileNameWithoutDir == attachmentsToSend[i].FileNameWithoutDir) > 1)
					 {
						  attachmentsToSend.RemoveAt(i);
					 }
				}
		  }

		  /// <summary>
		  /// Each pass sends the first entry and then drops every entry with that FileName. This
		  /// gives at most one pass per original entry, and the pass counter guards against more.
		  /// With 3 distinct files, passes 0, 1 and 2 each send one file and the list is empty
		  /// before the counter reaches 3. An empty list sends nothing.
		  /// </summary>
		  private void RunSendAttachmentsLoop(List<Attachment> attachmentsToSend)
		  {
				// Send all the attachments
				int count = attachmentsToSend.Count;
				int loopCount = -1;
				while (attachmentsToSend.Count > 0) // loop since we want to remove any attachments we process
				{
					 loopCount++;
					 // Reached only if a pass fails to shrink the list, which stops the loop and
					 // raises an alert.
					 if (loopCount == count)
					 {
						  AlertHandler.SendAlert(6040, "The attachmentsToSend loop ran too many [" + loopCount + "] times!", 2);
						  return;
					 }

					 Attachment at = attachmentsToSend[0];
					 // Runs before the send so an entry without notes can borrow notes from a
					 // same-named entry still in the list.
					 CheckAttachmentsForNotes(at, attachmentsToSend);
					 Log.WriteLog("Sending attachment [" + at.FileName + "] to server.", ELogType.Attachments);
					 AttachmentsFuncs.SendAttachmentToServer(at.FileName, JobID, false, at.FileNotes);

					 // Rebinding the parameter to a filtered copy leaves the caller's list
					 // unchanged.
					 attachmentsToSend = (from a in attachmentsToSend where @a.FileName != at.FileName select a).ToList();
				}
		  }

		  /// <summary>
		  /// Fills in notes only for an entry that has none. It copies them from the first
		  /// later-or-same entry with the same full FileName that has notes, changing that
		  /// Attachment object in place.
		  /// </summary>
		  private void CheckAttachmentsForNotes(Attachment at, List<Attachment> attachmentsToSend)
		  {
				if (at.FileNotes != null && at.FileNotes != "")
				{
					 return;
				}

				var filteredAttachments =
					 attachmentsToSend.Where(a => a.FileName == at.FileName && a.FileNotes != null && a.FileNotes != "").ToList();

				//More than one note for the same file is not expected;
				//if it does happen, the first one found is taken.
				if (filteredAttachments.Count > 0) 
				{
					 at.FileNotes = filteredAttachments[0].FileNotes;
				}
		  }

		  public override string ToString()
		  {
				return "Job - " + JobID + ", Foreign Ref - " + ForeignRef + ", Title - " + JobTitle;
		  }
		  public string JobDetailsString
		  {
				get { return ForeignRef + ", " + JobTitle; }
		  }

		  /// <summary>
		  /// Records a pending StartedTravelling message in JobMessageManager before sending.
		  /// SendStartTravelEvent removes it after the send attempt. DTStartTravelling is set here
		  /// but not in SetArrived.
		  /// </summary>
		  public void SetStartTravelling(DateTime aDT, string aVehicle, int aMileage, bool syncAfter, ITravelEventSentRespondable responder)
		  {
				Log.WriteLog("Settings 'Start Travel' event for job " + JobID, ELogType.JobEvent);


				JobMessageManager.AddMessage(JobID, JobMessageType.StartedTravelling, aDT);

				TravelEventArgs args = new TravelEventArgs
				{
					 JobId = JobID,
					 DT = aDT,
					 Vehicle = aVehicle,
					 Mileage = aMileage,
					 ForeignRef = ForeignRef,
					 JobTitle = JobTitle,
					 SyncAfter = syncAfter,
					 ConnectJob = ConnectJob,
					 TravelEvents = TravelEvents,
					 Template = Template,
					 DisplayJobType = DisplayJobType,
					 Description = Description,
					 IsHandheldCreated = IsHandHeldCreated,
					 IsChildJob = IsChildJob,
					 Responder = responder
				};

				DTStartTravelling = aDT;
				SendStartTravelEvent(args);
		  }

		  /// <summary>
		  /// Adds the event to the job's TravelEvents first, then reads GPS once for both the
		  /// server message and the stored event. A server message goes out only for a connect job
		  /// that is not unassigned and has a positive id, or a negative id when the server
		  /// supports handheld costing. Id 0 is never sent.
		  /// </summary>
		  private static void SendStartTravelEvent(TravelEventArgs args)
		  {
				TravelEvent.StartedTravelling aStartedTravelling = new TravelEvent.StartedTravelling { DateTimeStamp = args.DT };
				aStartedTravelling.Mileage.Vehicle = args.Vehicle;
				aStartedTravelling.Mileage.MileageValue = args.Mileage;
				args.TravelEvents.Add(aStartedTravelling);

				TGPSReading aGPS = GPSManager.GetCurrentGPSLocation(300);
				// only send if this is an Connect job, and not an unassigned job
				if (args.ConnectJob && !JobList.UnassignedJobs.Contains(args.JobId))
				{
					 // Send message to server for a connect job - handheld created job Ids are unlikely to have a server ID in
					 // a multi-branch/user environment
					 if (args.JobId > 0 || (args.JobId < 0 && DoesServerSupportHHJobCostingsMessage()))
					 {
						  BaseHttpFuncs.SendConnectDocument(
							   TravelEvent.StartedTravelling.CreateMessage(args.JobId, args.DT, args.Vehicle, args.Mileage,
								aGPS), "Job Travel event start travelling: " + args.ForeignRef
								+ ", " + args.JobTitle + ", " + args.DT.ToString("dd/MMM/yyyy HH:mm") + " - Travel event start travelling");

						  if (args.SyncAfter)
							   BaseHttpFuncs.SynchronizeWithServer();
					 }
				}

				// Removed whether or not a server message was actually sent.
				JobMessageManager.RemoveMessage(args.JobId, JobMessageType.StartedTravelling);

				//needs to be at the bottom, so it does not send events twice (calculating location takes long...)
				aStartedTravelling.Gps = aGPS;

				// Child jobs get neither a timesheet entry nor an events archive entry.
				if (!args.IsChildJob)
				{
					 // An empty JobTitle falls back to DisplayJobType, or to Template when that is
					 // also empty.
					 TimesheetsManager.AppendNew(new TimesheetEvent(ETimesheetEvent.JobStartTraveling, args.DT,
						  args.JobTitle == "" ? GetTSEventsJobType(args.DisplayJobType, args.Template) : args.JobTitle, args.JobId,
						  args.ForeignRef, args.Description,
						  GetTSEventsJobType(args.DisplayJobType, args.Template)),
						  AlertDefinitions.ID_5772);
					 EventsArchiveManager.AddItem(EventsArchiveEventType.JOB, "Travel To",
					EventsArchiveManager.GetJobDescription(args), args.JobId.ToString());
				}
				// The responder is notified last, after all sends and local records are done.
				if (args.Responder != null)
				{
					 args.Responder.TravelEventSent();
				}
		  }

		  /// <summary>
		  /// Same send rules and order as SendStartTravelEvent, using an Arrived event and the
		  /// ID_5773 timesheet alert definition.
		  /// </summary>
		  private static void SendArrivedTravelEvent(TravelEventArgs args)
		  {
				TravelEvent.Arrived aArrived = new TravelEvent.Arrived();
				aArrived.Mileage.Vehicle = args.Vehicle;
				aArrived.Mileage.MileageValue = args.Mileage;
				aArrived.DateTimeStamp = args.DT;
				args.TravelEvents.Add(aArrived);

				TGPSReading aGPS = GPSManager.GetCurrentGPSLocation(300);

				// only send if this is an Connect job, and not an unassigned job
				if (args.ConnectJob && !JobList.UnassignedJobs.Contains(args.JobId))
				{
					 // Send message to server for a connect job - handheld created job Ids are unlikely to have a server ID in
					 // a multi-branch/user environment
					 if (args.JobId > 0 || (args.JobId < 0 && DoesServerSupportHHJobCostingsMessage()))
					 {
						  BaseHttpFuncs.SendConnectDocument(
							   TravelEvent.Arrived.CreateMessage(args.JobId, args.DT, args.Vehicle, args.Mileage, aGPS),
							   "Job Travel Event Arrived: " + args.ForeignRef
							   + ", " + args.JobTitle + ", " + args.DT.ToString("dd/MMM/yyyy HH:mm") + " - Travel event arrived");
						  if (args.SyncAfter)
							   BaseHttpFuncs.SynchronizeWithServer();
					 }
				}

				// Clears the pending Arrived message that SetArrived recorded.
				JobMessageManager.RemoveMessage(args.JobId, JobMessageType.Arrived);

				//needs to be at the bottom, so it does not send events twice (calculating location takes long...)
				aArrived.Gps = aGPS;


				if (!args.IsChildJob)
				{
					 TimesheetsManager.AppendNew(new TimesheetEvent(ETimesheetEvent.JobArrived, args.DT,
						  args.JobTitle == "" ? GetTSEventsJobType(args.DisplayJobType, args.Template) : args.JobTitle, args.JobId,
						  args.ForeignRef, args.Description, GetTSEventsJobType(args.DisplayJobType, args.Template)),
						  AlertDefinitions.ID_5773);
					 EventsArchiveManager.AddItem(EventsArchiveEventType.JOB, "Arrived At", EventsArchiveManager.GetJobDescription(args), args.JobId.ToString());
				}
				if (args.Responder != null)
				{
					 args.Responder.TravelEventSent();
				}
		  }
		  /// <summary>
		  /// Any exception from adding the event or sending the message is turned into an alert.
		  /// The ResetTravel event may already be in TravelEvents even if the send failed.
		  /// </summary>
		  public void SetResetTravel(OutcomeData aOutcomeData)
		  {
				try
				{
					 Log.WriteLog("Settings 'ResetTravel' event for job " + JobID, ELogType.JobEvent);

					 AddResetTravelEvent();
					 SetResetTravel_SendToServer(aOutcomeData);
				}
				catch (Exception ex)
				{
					 AlertHandler.SendAlert(4986, "Error resetting travel for job", ex);
				}
		  }
		  /// <summary>
		  /// Blocks the calling thread for 2 seconds (Thread.Sleep takes milliseconds) before
		  /// stamping the current time.
		  /// </summary>
		  public void AddResetTravelEvent()
		  {
				// make sure no events share the same times
				System.Threading.Thread.Sleep(2000);
				TravelEvent.ResetTravel aReset = new TravelEvent.ResetTravel { DateTimeStamp = TConverting.GetCurrentDT() };
				TravelEvents.Add(aReset);
		  }
		  /// <summary>
		  /// Uses the server-side job id from IDManager, not the raw JobID. The message is sent
		  /// whatever the job's ConnectJob or unassigned state.
		  /// </summary>
		  private void SetResetTravel_SendToServer(OutcomeData aOutcomeData)
		  {
				Close.ResetTravel aResetTravel = new Close.ResetTravel(aOutcomeData, IDManager.GetJobIDForServer(JobID), GPSManager.GetCurrentGPSLocation(300, false));
				aResetTravel.SendMessage("Reset travel");
		  }
		  
		  /// <summary>
		  /// Delegates with addToTimesheet set to true.
		  /// </summary>
		  public void SetArrived(DateTime aDT, string aVehicle, int aMileage, bool syncAfter, ITravelEventSentRespondable responder)
		  {
				SetArrived(aDT, aVehicle, aMileage, syncAfter, responder, true);
		  }

		  /// <summary>
		  /// Builds the same TravelEventArgs as SetStartTravelling, but leaves DTStartTravelling
		  /// unchanged.
		  /// </summary>
		  public void SetArrived(DateTime aDT, string aVehicle, int aMileage, bool syncAfter, ITravelEventSentRespondable responder, bool addToTimesheet)
		  {
				Log.WriteLog("Settings 'Arrived' event for job " + JobID, ELogType.JobEvent);


				JobMessageManager.AddMessage(JobID, JobMessageType.Arrived, aDT);

				var args = new TravelEventArgs
				{
					 JobId = JobID,
					 DT = aDT,
					 Vehicle = aVehicle,
					 Mileage = aMileage,
					 ForeignRef = ForeignRef,
					 JobTitle = JobTitle,
					 SyncAfter = syncAfter,
					 ConnectJob = ConnectJob,
					 TravelEvents = TravelEvents,
					 Template = Template,
					 Description = Description,
					 DisplayJobType = DisplayJobType,
					 IsHandheldCreated = IsHandHeldCreated,
					 IsChildJob = IsChildJob,
					 Responder = responder
				};

				SendArrivedTravelEvent(args);
		  }

		  /// <summary>
		  /// Order matters here: record JobDone with GPS, log timesheet and archive, send
		  /// attachments and signatures, serialise in finishing mode, send DONE, optionally send
		  /// costing and stock, then mark completed, delete from the database and synchronise.
		  /// </summary>
		  public void SetJobDone(DateTime doneTime)
		  {
				Log.WriteLog("Setting 'Job Done' for job " + JobID, ELogType.JobEvent);

				JobDetails details = JobDetails.GetJobDetails(JobID);

				// Replaces any earlier JobDone. Each call also appends another JobDone to
				// TravelEvents.
				JobDone = new TravelEvent.JobDone(doneTime);
				JobDone.Gps = GPSManager.GetCurrentGPSLocation(300); //get this job's gps value after we finish this call

				TravelEvents.Add(JobDone);
				if (!IsChildJob)
				{
					 TimesheetsManager.AppendNew(new TimesheetEvent(ETimesheetEvent.JobDone, doneTime,
						  JobTitle == "" ? GetTSEventsJobType(DisplayJobType, Template) : JobTitle, JobID, ForeignRef,
						  Description, GetTSEventsJobType(DisplayJobType, Template)), AlertDefinitions.ID_5774);

					 EventsArchiveManager.AddItem(EventsArchiveEventType.JOB, "Finish", EventsArchiveManager.GetJobDescription(this), JobID.ToString());
				}
				//make sure it is saved to file before sending
				SendAttachments();
				// SendSignatures reads signature records from the attachments database, and the
				// finishing WriteToXML below deletes those records when Attachments is non-empty,
				// so both sends must come first.
				SendSignatures();

				Attachments.RemoveAttachmentsNotAddedOnHH();

				//xml copy to be used when sending out to server
				XmlDocument xDoc = WriteToXML(EWriteXMLMode.FinishingJob, true);
				// The DONE message is keyed by the server-side job id from IDManager.
				ConnectMessage aConnectMessage = BaseHttpFuncs.CreateConnectMessage("JOB", "DONE", "", "", "", IDManager.GetJobIDForServer(JobID));
				XmlElement eData = xDoc.CreateElement("data");
				XmlElement nRoot = xDoc.DocumentElement;
				if (nRoot == null)
				{
					 AlertHandler.SendAlert(5010, "Document element missing in job data", 5);
					 return;
				}
			
				// RemoveAll detaches the job element. It is then re-parented under a new data
				// root, giving data/job, which GetJobElement also accepts.
				xDoc.RemoveAll();
				xDoc.AppendChild(eData);
				eData.AppendChild(nRoot);

				aConnectMessage.CData.LoadFromXML(xDoc.DocumentElement);
			
				//make sure call will not do anything for unassigned jobs
				if (!JobList.UnassignedJobs.Contains(JobID))
				{
					 //send job close to server
					 BaseHttpFuncs.SendConnectDocument(aConnectMessage, "Job: " + ForeignRef + ", " + JobTitle
						  + " - Job Closed " + JobDone.DateTimeStamp.ToString("dd/MMM/yyyy HH:mm"));
					 // Equivalent to: not handheld-created, or the server version check passes.
					 if (!IsHandHeldCreated || (IsHandHeldCreated && DoesServerSupportHHJobCostingsMessage()))
					 {
						  SendJobCostingMessage(TravelEvents, ExtraTravelEvents, JobID);
					 }

					 // The stock send needs both a TemplateOOParts control on the form and the
					 // stock feature enabled.
					 if (TemplateForm.FindTemplateControl(typeof(TemplateOOParts)) != null &&
							OOStockHelpers.IsOOStockEnabled())
					 {
						  SendDalrorioStockOnJobClose();
					 }
				}

				//completed job will be removed from the database
				IsJobCompleted = true;
				// After this the job can no longer be loaded from the database, so IsJobCompleted
				// is set first for anything that checks it.
				JobList.DeleteJobFromDatabase(JobID);

				JobMessageManager.RemoveMessage(JobID, JobMessageType.Done);
				
				//sync
				BaseHttpFuncs.SynchronizeWithServer();
		  }

		  /// <summary>
		  /// True when the connected server version is not lower than 1.1.5.13.
		  /// </summary>
		  public static bool DoesServerSupportHHJobCostingsMessage()
		  {
				return !TSetupBase.IsFirstServerVersionLessThanSecond(TSetupBase.ConnectServerVersion,
					 new Version(1, 1, 5, 13), true);
		  }

		  /// <summary>
		  /// Keeps only "break" items, sorts them by time and chooses a calculation. If any Arrived
		  /// or StartedTravelling event exists, travel and work are both derived from the events.
		  /// Otherwise only work time from JobOpened is counted. Any exception becomes an alert,
		  /// and no costing message is sent.
		  /// </summary>
		  public static void SendJobCostingMessage(List<TravelEvent> travelEvents,
				List<ExtraTravelEventItem> extraTravelEvents, int jobID)
		  {
				try
				{
					 Log.WriteLog("Calculating Job Costing Message", ELogType.JobEvent);

					 extraTravelEvents = extraTravelEvents.Where(e => e.Description.ToLower() == "break").ToList();

					 //sort to be sure it's in chronological order
					 extraTravelEvents =
						  (from e in extraTravelEvents
							orderby e.DT
							select e).ToList();

					 if (travelEvents.Count(t => t is TravelEvent.Arrived || t is TravelEvent.StartedTravelling) > 0)
					 {
						  SendJobCostingMessageWithTravelData(travelEvents, extraTravelEvents, jobID);
					 }
					 else
					 {
						  SendJobCostingMessageWithNoTravelData(travelEvents, extraTravelEvents, jobID);
					 }
				}
				catch (Exception ex)
				{
					 AlertHandler.SendAlert(6525, "A problem occurred calculating the job costing message", ex, 2);
				}
		  }

		  /// <summary>
		  /// GetDifference gives fractional minutes and is negative if Second is earlier. For
		  /// example, 09:00:00 to 09:45:30 gives 45.5.
		  /// </summary>
		  private class TravelEventPair
		  {
				public TravelEvent First { get; set; }
				public TravelEvent Second { get; set; }

				public double GetDifference()
				{
					 return (Second.DateTimeStamp - First.DateTimeStamp).TotalMinutes;
				}
		  }

		  /// <summary>
		  /// JobOpened events are dropped and the rest sorted. Each StartedTravelling pairs with
		  /// the next Arrived or ResetTravel as travel time, and each Arrived pairs with the next
		  /// JobDone or ResetTravel as work time. Example: Start 08:00, Arrived 08:30, Done 10:00
		  /// gives 30 travel and 90 work minutes, before breaks are deducted.
		  /// </summary>
		  private static void SendJobCostingMessageWithTravelData(List<TravelEvent> travelEvents,
				List<ExtraTravelEventItem> extraTravelEvents, int jobID)
		  {
				LogTravelEvents(travelEvents, jobID);

				travelEvents = travelEvents.Where(t => !(t is TravelEvent.JobOpened)).ToList();
				travelEvents.Sort(new TravelEvent.TravelEventList.SortTravelEvents());

				List<TravelEventPair> travelData = new List<TravelEventPair>();
				List<TravelEventPair> workData = new List<TravelEventPair>();

				//initialize
				for (int i = 0; i < travelEvents.Count - 1; i++)
				{
					 // The loop stops before the last event because a pair needs a later event.
					 TravelEvent e = travelEvents[i];
					 if (e is TravelEvent.StartedTravelling)
					 {
						  TravelEvent next = GetNextTravelEventOfType(i + 1, travelEvents, new List<Type>
						  {
								typeof(TravelEvent.Arrived),
								typeof(TravelEvent.ResetTravel)
						  });
						  if (next != null)
						  {
								travelData.Add(new TravelEventPair
								{
									 First = e,
									 Second = next
								});
						  }
					 }
					 else if (e is TravelEvent.Arrived)
					 {
						  TravelEvent next = GetNextTravelEventOfType(i + 1, travelEvents, new List<Type>
						  {
								typeof(TravelEvent.JobDone),
								typeof(TravelEvent.ResetTravel)
						  });
						  if (next != null)
						  {
								workData.Add(new TravelEventPair
								{
									 First = e,
									 Second = next
								});
						  }
					 }
				}

				//calculate
				List<ExtraTravelEventItem> travelBreaks, workBreaks;
				// Splits breaks by whether each break starts inside a travel span or a work span.
				PutBreaksInAppropriateContainer(travelData, workData, extraTravelEvents, out travelBreaks, out workBreaks);

				// Each total is the plain sum of its pair spans. Breaks are then deducted from the
				// total they were assigned to.
				double workDone = 0, travelDone = 0;
				foreach (TravelEventPair t in travelData)
				{
					 travelDone += t.GetDifference();
				}

				foreach (var td in workData)
				{
					 workDone += td.GetDifference();
				}


				//break time loop
				TakeAwayBreaks(ref travelDone, travelBreaks);
				TakeAwayBreaks(ref workDone, workBreaks);

				SendJobCostingMessage(jobID, workDone, travelDone);
		  }

		  /// <summary>
		  /// Looks only at adjacent Start then Stop items in the sorted list. A break starting
		  /// inside a travel span counts against travel. Otherwise one starting inside a work span
		  /// counts against work. A break starting in neither is dropped. For Start, Start, Stop,
		  /// only the second Start pairs with the Stop.
		  /// </summary>
		  private static void PutBreaksInAppropriateContainer(List<TravelEventPair> travelData, List<TravelEventPair> workData,
				List<ExtraTravelEventItem> extraTravelEvents, out List<ExtraTravelEventItem> travelBreaks,
				out List<ExtraTravelEventItem> workBreaks)
		  {
				travelBreaks = new List<ExtraTravelEventItem>();
				workBreaks = new List<ExtraTravelEventItem>();

				for (int i = 0; i < extraTravelEvents.Count - 1; i++)
				{
					 if (extraTravelEvents[i].Type == ExtraTravelEventType.Start
						  && extraTravelEvents[i + 1].Type == ExtraTravelEventType.Stop)
					 {
						  if (DoesBreakStartInEventsList(travelData, extraTravelEvents[i].DT))
						  {
								travelBreaks.Add(extraTravelEvents[i]);
								travelBreaks.Add(extraTravelEvents[i + 1]);
						  }
						  else if (DoesBreakStartInEventsList(workData, extraTravelEvents[i].DT))
						  {
								workBreaks.Add(extraTravelEvents[i]);
								workBreaks.Add(extraTravelEvents[i + 1]);
						  }
					 }
				}
		  }

		  /// <summary>
		  /// The span is half-open: a break starting exactly at First counts, one starting exactly
		  /// at Second does not.
		  /// </summary>
		  private static bool DoesBreakStartInEventsList(List<TravelEventPair> events, DateTime dT)
		  {
				foreach (TravelEventPair t in events)
				{
					 if (dT >= t.First.DateTimeStamp && dT < t.Second.DateTimeStamp)
					 {
						  return true;
					 }
				}

				return false;
		  }

		  /// <summary>
		  /// Numbers events from 1 in the log, in the order given, before any filtering or sorting.
		  /// </summary>
		  private static void LogTravelEvents(List<TravelEvent> travelEvents, int jobID)
		  {
				//logging before we start
				Log.WriteLog("Logging TravelEvents prior to calculation for jobid [" + jobID + "]", ELogType.JobDetails);
				int i = 0;
				foreach (var te in travelEvents)
				{
					 i++;
					 Log.WriteLog("Travel event [" + i + "], " + te.GetType().Name + " at " + te.DateTimeStamp.ToString("dd/MMM/yyyy HH:mm"), ELogType.JobDetails);
				}
		  }

		  /// <summary>
		  /// Used when there are no Arrived or StartedTravelling events. It pairs each JobOpened
		  /// with the next JobDone or ResetTravel and subtracts every break pair, without checking
		  /// it falls inside a work span. Travel is sent as 0.
		  /// </summary>
		  private static void SendJobCostingMessageWithNoTravelData(List<TravelEvent> travelEvents,
				List<ExtraTravelEventItem> extraTravelEvents, int jobID)
		  {
				LogTravelEvents(travelEvents, jobID);


				travelEvents =
					 travelEvents.Where(t => t is TravelEvent.JobOpened || t is TravelEvent.JobDone || t is TravelEvent.ResetTravel).ToList();

				travelEvents.Sort(new TravelEvent.TravelEventList.SortTravelEvents());
				List<TravelEventPair> workData = new List<TravelEventPair>();

				//to work out how many minutes worked for
				for (int i = 0; i < travelEvents.Count - 1; i++)
				{
					 TravelEvent t = travelEvents[i];
					 if (t is TravelEvent.JobOpened)
					 {
						  TravelEvent next = GetNextTravelEventOfType(i + 1, travelEvents, new List<Type>
						  {
								typeof(TravelEvent.JobDone),
								typeof(TravelEvent.ResetTravel)
						  });

						  if (next != null)
						  {
								workData.Add(new TravelEventPair
								{
									 First = t,
									 Second = next,
								});
						  }
					 }
				}

				double workDone = 0;
				foreach (TravelEventPair e in workData)
				{
					 workDone += e.GetDifference();
				}

				TakeAwayBreaks(ref workDone, extraTravelEvents);
				SendJobCostingMessage(jobID, workDone, 0);
		  }

		  /// <summary>
		  /// Subtracts every adjacent Start then Stop span, so the result can go below zero.
		  /// Example: 90 work minutes with a break from 10:00 to 10:15 leaves 75.
		  /// </summary>
		  private static void TakeAwayBreaks(ref double time, List<ExtraTravelEventItem> extraTravelEvents)
		  {
				//break time loop
				for (int i = 0; i < extraTravelEvents.Count - 1; i++)
				{
					 if (extraTravelEvents[i].Type == ExtraTravelEventType.Start
						  && extraTravelEvents[i + 1].Type == ExtraTravelEventType.Stop)
					 {
						  time -= (extraTravelEvents[i + 1].DT - extraTravelEvents[i].DT).TotalMinutes;
					 }
				}
		  }

		  /// <summary>
		  /// Matches on the exact runtime type, so a subclass of a listed type is not matched.
		  /// Returns the first match at or after startIndex, or null.
		  /// </summary>
		  private static TravelEvent GetNextTravelEventOfType(int startIndex, List<TravelEvent> travelEvents, List<Type> types)
		  {
				for (int i = startIndex; i < travelEvents.Count; i++)
				{
					 TravelEvent te = travelEvents[i];
					 if (types.Contains(te.GetType()))
					 {
						  return te;
					 }
				}

				return null;
		  }

		  /// <summary>
		  /// Minutes are rounded up with Math.Ceiling before sending, so 45.2 becomes 46 and -3.5
		  /// becomes -3. The message is keyed by the raw jobID passed in, with rate 1 as STD work
		  /// and rate 2 as TRA travel.
		  /// </summary>
		  private static void SendJobCostingMessage(int jobID, double minsWorked, double minsTravelled)
		  {
				ConnectMessage aJobCostingMessage = BaseHttpFuncs.CreateConnectMessage("JOBCOSTING", "DONE", "", "", "",
					 jobID.ToString());

				XmlDocument xData = new XmlDocument();

				XmlElement eData = xData.CreateElement("data");

				// A single jobcosts container holds both jobcost entries.
				XmlNode eJobCosts = XMLFuncs.WriteNode(xData, eData, "jobcosts", "");

				//WORK type
				WriteJobCostNode(xData, eJobCosts, 1, "STD", (int)Math.Ceiling(minsWorked), jobID);

				//TRAVEL type
				WriteJobCostNode(xData, eJobCosts, 2, "TRA", (int)Math.Ceiling(minsTravelled), jobID);

				aJobCostingMessage.CData.XMLData = eData;
				BaseHttpFuncs.SendConnectDocument(aJobCostingMessage, "Job Costing");
		  }

		  /// <summary>
		  /// Writes one jobcost entry. The day and entereddt fields use the current time, not the
		  /// event times. The units are minutes with multiple 60 against an hourly rate, and the
		  /// reference is the logged-in user's id.
		  /// </summary>
		  private static void WriteJobCostNode(XmlDocument doc, XmlNode aJobCosts, int aRateId, string aAnalysisa,
				int aMinutes, int jobID)
		  {
				XmlNode eJobCost = XMLFuncs.WriteNode(doc, aJobCosts, "jobcost", "");

				XMLFuncs.WriteAttribute(doc, eJobCost, "type", "R");
				XMLFuncs.WriteAttribute(doc, eJobCost, "jobid", jobID.ToString());
				XMLFuncs.WriteAttribute(doc, eJobCost, "day", TConverting.GetCurrentDT().ToString("yyyy-MM-dd"));

				XMLFuncs.WriteNode(doc, eJobCost, "entereddt",
					 TConverting.GetCurrentDT().ToString("yyyy-MM-ddTHH:mm:ss"));

				XmlNode eRate = XMLFuncs.WriteNode(doc, eJobCost, "rate", "");
				XMLFuncs.WriteAttribute(doc, eRate, "id", aRateId.ToString());

				XMLFuncs.WriteNode(doc, eRate, "type", "labour");
				XMLFuncs.WriteNode(doc, eRate, "analysisa", aAnalysisa);
				XMLFuncs.WriteNode(doc, eRate, "analysisb", "");
				XMLFuncs.WriteNode(doc, eRate, "analysisc", "");
				XMLFuncs.WriteNode(doc, eRate, "unit", "hour");

				XmlNode eUnits = XMLFuncs.WriteNode(doc, eJobCost, "units", aMinutes.ToString());
				XMLFuncs.WriteAttribute(doc, eUnits, "multiple", "60");

				XMLFuncs.WriteNode(doc, eJobCost, "reference", TSetupBase.User.UserID);
		  }


		  public void SetJobClose(DateTime aDT, bool aSaveToDatabase)
		  {
				Log.WriteLog("Settings 'Job Close' for job " + JobID, ELogType.JobEvent);

				// don't send off if closing a connect job still being processed in child jobs
				var currentJobId = CurrentJobManager.GetCurrentJobID();

				// The Close message and JobClose event are skipped while this job is the current
				// job, as well as for non-connect or unassigned jobs.
				if (ConnectJob && !JobList.UnassignedJobs.Contains(JobID) && currentJobId != JobID)
				{
					 // Handheld-created jobs still get a local JobClose travel event but no Close
					 // message.
					 if (!IsHandHeldCreated)
					 {
						  Close aClose = new Close(IDManager.GetJobIDForServer(JobID),
								GPSManager.GetCurrentGPSLocation(300, false));
						  aClose.SendMessage("Job: " + ForeignRef + ", " + JobTitle + " - Job Closed ");
					 }

					 TravelEvent.JobClose travelEvent = new TravelEvent.JobClose { DateTimeStamp = aDT, Gps = null };
					 TravelEvents.Add(travelEvent);
				}
				// Timesheet and archive entries are skipped for child jobs and for the current
				// job.
				if (!IsChildJob && currentJobId != JobID)
				{
					 TimesheetsManager.AppendNew(new TimesheetEvent(ETimesheetEvent.JobClosed, aDT, (JobTitle == ""
						 ? GetTSEventsJobType(DisplayJobType, Template)
						 : JobTitle), JobID, ForeignRef, Description,
						  GetTSEventsJobType(DisplayJobType, Template)), AlertDefinitions.ID_5775);
					 EventsArchiveManager.AddItem(EventsArchiveEventType.JOB, "Closed", EventsArchiveManager.GetJobDescription(this), JobID.ToString());
				}

				// Saves directly through JobList, so AllowSaveToDB is not consulted here.
				if (aSaveToDatabase && ConnectJob)
				{
					 XmlDocument aXmlDoc = WriteToXML();
					 JobList.SaveXMLToDatabase(JobID, aXmlDoc);
				}
		  }

		  /// <summary>
		  /// For example, ("Service", "Boiler") gives "Service", while ("", "Boiler") or (null,
		  /// "Boiler") gives "Boiler".
		  /// </summary>
		  public static string GetTSEventsJobType(string displayJobType, string template)
		  {
				if (displayJobType != null && displayJobType != "")
				{
					 return displayJobType;
				}

				return template;
		  }

		  public string WriteToXMLString()
		  {
				return WriteToXMLString(EWriteXMLMode.Normal);
		  }

		  /// <summary>
		  /// FinishingJob leaves out processingflow and writes the customer property as only its
		  /// server customer id.
		  /// </summary>
		  private enum EWriteXMLMode
		  {
				Normal,
				FinishingJob
		  }

		  private string WriteToXMLString(EWriteXMLMode aWriteMode)
		  {
				return WriteToXML(aWriteMode).OuterXml;
		  }

		  public XmlDocument WriteToXML()
		  {
				return WriteToXML(EWriteXMLMode.Normal);
		  }

		  private XmlDocument WriteToXML(EWriteXMLMode aWriteMode)
		  {
				return WriteToXML(aWriteMode, false);
		  }

		  /// <summary>
		  /// Creates every element first, fills them, then appends them to the job element in a
		  /// fixed order. Any exception raises an alert and returns the partly built document. Side
		  /// effects: attachment records are saved, or deleted when done, and picked-up parts are
		  /// sent when the job is done or completed.
		  /// </summary>
		  private XmlDocument WriteToXML(EWriteXMLMode aWriteMode, bool jobDoneClicked)
		  {
				XmlDocument result = new XmlDocument();
				try
				{
					 XmlElement eJobDetail = result.CreateElement("job");

					 XmlElement eJobID = result.CreateElement("jobid");
					 XmlElement eProcessByDT = result.CreateElement("processbydt");
					 XmlElement eIsChildJob = result.CreateElement("ischildjob");
					 XmlElement eDTStartTravelling = result.CreateElement("dtstarttravelling");
					 XmlElement eProjectID = result.CreateElement("projectid");
					 XmlElement eProjectParentJobID = result.CreateElement("projectparentjobid");
					 XmlElement eTemplate = result.CreateElement("template");
					 XmlElement eForeignRef = result.CreateElement("foreignref");
					 XmlElement eHaveLVsBeenChecked = result.CreateElement("havelvsbeenchecked");
					 XmlElement eReschedulingData = result.CreateElement("reschedulingdata");
					 XmlElement eDisplayJobType = result.CreateElement("displayjobtype");
					 XmlElement eProcessOrder = result.CreateElement("processorder");
					 XmlElement eHasCertChildJob = result.CreateElement("haschildcertjob");
					 XmlElement eJobTitle = result.CreateElement("jobtitle");
					 XmlElement eJobHistoryVisible = result.CreateElement("jobhistoryvisible");
					 XmlElement eContract = result.CreateElement("contract");
					 XmlElement eRequireAccept = result.CreateElement("requireaccept");
					 XmlElement eMultiPeriod = result.CreateElement("multiperiod");
					 XmlElement eCustomData = result.CreateElement("customdata");
					 XmlElement eDefaultDuration = result.CreateElement("defaultduration");
					 XmlElement eAlerted = result.CreateElement("alerted");
					 XmlElement eBackColour = result.CreateElement("backcolour");
					 XmlElement eJobTimes = result.CreateElement("jobtimes");
					 XmlElement eDescription = result.CreateElement("description");
					 XmlElement eAppointments = result.CreateElement("appointments");
					 XmlElement eAlertsAcknowledged = result.CreateElement("alertsacknowledged");
					 XmlElement eAlertsHidden = result.CreateElement("alertshidden");
					 XmlElement eFlag = result.CreateElement("flag");
					 XmlElement eJobData = result.CreateElement("jobdata");
					 XmlElement eSiteHistory = result.CreateElement("visithistory");
					 XmlElement eJobsheetData = result.CreateElement("jobsheetdata");
					 XmlElement eExtraTravelEvents = result.CreateElement("extratravelevents");
					 XmlElement eOutcomePromptConfirmed = result.CreateElement("outcomepromptconfirmed");

					 eJobID.InnerText = JobID.ToString();
					 // A null ProcessByDT leaves this element empty but it is still appended.
					 if (ProcessByDT != null)
					 {
						  eProcessByDT.InnerText = ProcessByDT.Value.ToString("yyyy-MM-ddTHH:mm:ss");
					 }
					 eIsChildJob.InnerText = IsChildJob ? "Y" : "N";
					 eDTStartTravelling.InnerText = DTStartTravelling.ToString("yyyy-MM-ddTHH:mm:ss");
					 eProjectID.InnerText = ProjectID.ToString();
					 eProjectParentJobID.InnerText = ProjectParentJobID.ToString();

					 eTemplate.InnerText = Template;
					 eHaveLVsBeenChecked.InnerText = HaveLVsBeenChecked ? "Y" : "N";
					 eForeignRef.InnerText = ForeignRef;
					 eDisplayJobType.InnerText = DisplayJobType;
					 eProcessOrder.InnerText = ProcessOrder.ToString();
					 eHasCertChildJob.InnerText = HasCertChildJob ? "Y" : "N";
					 eJobTitle.InnerText = JobTitle;
					 eJobHistoryVisible.InnerText = JobHistoryVisible ? "Y" : "N";
					 eContract.InnerText = Contract;
					 eFlag.InnerText = Flag;

					 if (SiteHistory != null)
						  SiteHistory.SaveToXML(eSiteHistory, result);
					 
					 // Both flags round-trip as Y or N through alertsacknowledged and
					 // alertshidden.
					 eAlertsAcknowledged.InnerText = HaveAlertsBeenViewed ? "Y" : "N";
					 eAlertsHidden.InnerText = HideAlerts ? "Y" : "N";
					 eOutcomePromptConfirmed.InnerText = OutcomePromptConfirmed;

					 // Writes back the raw jobsheet inner XML kept from load, or leaves the
					 // element empty.
					 SaveJobSheetData(eJobsheetData);

					 Appointments.SaveToXML(result, eAppointments);
					 ExtraTravelEvents.SaveToXML(result, eExtraTravelEvents);
					 // Appended here, before anything else is attached, so reschedulingdata ends
					 // up as the first child of job.
					 if (RescheduleData != null)
					 {
						  RescheduleData.SaveToXML(result, eReschedulingData);
						  eJobDetail.AppendChild(eReschedulingData);
					 }

					 eRequireAccept.InnerText = RequireAccept ? "Y" : "N";
					 eMultiPeriod.InnerText = MultiPeriod ? "Y" : "N";
					 CustomData.WriteXML(result, eCustomData);

					 eDefaultDuration.InnerText = DefaultDuration.ToString();
					 eAlerted.InnerText = IsAlerted ? "Y" : "N";
					 eBackColour.InnerText = BackColourHex != null ? BackColourHex : "";

					 // A job time whose name text is empty is skipped with an alert, because an
					 // XML element cannot have an empty name.
					 foreach (JobTime jobTime in JobTimes)
					 {
						  if (jobTime.Name.ToString() != null && jobTime.Name.ToString() != "")
						  {
								XmlElement eJobTimesValue = result.CreateElement(jobTime.Name.ToString());
								eJobTimesValue.InnerText = jobTime.Value.ToString();
								eJobTimes.AppendChild(eJobTimesValue);
						  }
						  else
						  {
								AlertHandler.SendAlert(AlertDefinitions.ID_5039,
									 "A XML element cannot be created with an empty or null string as the name", 3);
						  }
					 }
					 eDescription.InnerText = m_Description;

					 #region Property

					 // The element takes the customer control's name from the template, or
					 // "Customer" if the form has none.
					 if (Property.Active)
					 {
						  TemplateControl propertyControl =
								TemplateForm.FindTemplateControl(typeof(TemplateCustomer));
						  string propertyControlName = "Customer";
						  if (propertyControl != null)
						  {
								propertyControlName =
									 ((TemplateCustomer)propertyControl).Name;
						  }

						  XmlElement eProperty;

						  // In finishing mode only a typed element holding the customer id to send
						  // is written, instead of the full property XML.
						  if (aWriteMode != EWriteXMLMode.FinishingJob)
						  {
								eProperty = Property.SaveXML(result, propertyControlName);
						  }
						  else
						  {
								eProperty = result.CreateElement(propertyControlName);
								XmlAttribute attrType = result.CreateAttribute("type");
								attrType.Value = "customer";
								eProperty.Attributes.Append(attrType);
								eProperty.InnerText = Property.CustomerIDToSendToServer;
						  }
						  eJobData.AppendChild(eProperty);
					 }

					 #endregion

					 // Receives jobDoneClicked and this job so the form can decide what to include
					 // for a finished job.
					 TemplateForm.SaveJobXML(ref eJobData, result, jobDoneClicked, this);

					 #region GIS

					 if (GISData != null)
					 {
						  GISData.SaveJobXML(ref eJobData, result);
					 }

					 #endregion

					 #region ListView 

					 // Each list view contributes its data list collection, with finishing output
					 // when the job is done or completed. A null result is skipped.
					 List<TemplateControl> controls = TemplateForm.GetAllTemplateControls();
					 foreach (TemplateControl aTemplateControl in controls)
					 {
						  if (aTemplateControl is TemplateListView)
						  {
								XmlElement dataListCollectionElement =
									 ((TemplateListView)aTemplateControl).DataListCollection
										  .SaveXML(result, jobDoneClicked || IsJobCompleted);
								if (dataListCollectionElement != null)
								{
									 eJobData.AppendChild(dataListCollectionElement);
								}
						  }
					 }

					 #endregion

					 #region Job Finish Stuff

					 // The used parts and the picked-up parts send happen only when the job is
					 // done or already completed.
					 if (jobDoneClicked || IsJobCompleted)
					 {
						  if (PartsInProgress != null && PartsInProgress.Count > 0)
						  {
								PartsInProgress.AddUsedPartsToJobXML(eJobData, result);
						  }
						  if (PartsPickedUp != null)
						  {
								PartsPickedUp.SendPartsToServerOnJobClose();
						  }
					 }

					 if (AdHocParts != null)
					 {
						  AdHocParts.SaveToJobXML(eJobDetail, result);
					 }

					 // Recharge is written only on finishing, and only if the template has a
					 // recharge control.
					 if (jobDoneClicked || IsJobCompleted)
					 {
						  TemplateControl recharge = TemplateForm.FindTemplateControl(typeof(TemplateRecharge));

						  if (recharge != null)
						  {
								SaveRechargeToJobXML(result, eJobData);
						  }
					 }

					 if (AssetList != null && AssetList.Count > 0)
					 {
						  AssetList.WriteToXML(eJobData, result);
					 }

					 if (TemplateControlTaskList.Items.Count > 0)
					 {
						  eJobData.AppendChild(TemplateControlTaskList.SaveXML(result));
					 }

					 if (BarcodeControls.Count > 0)
					 {
						  BarcodeControls.WriteToJobXML(eJobData, result);
					 }

					 TemplateForm.SaveOutcome(ref eJobData, result);

					 // ImportNode deep-copies each element because it belongs to the document it
					 // was loaded from, not to result.
					 foreach (XmlElement element in DataCustomXml)
					 {
						  eJobData.AppendChild(result.ImportNode(element, true));
					 }
					 #endregion


					 // LoadFromXML matches by name, but jobid must still come before alerts and
					 // jobdata, because those cases read JobID while loading.
					 result.AppendChild(eJobDetail);
					 eJobDetail.AppendChild(eJobID);
					 eJobDetail.AppendChild(eIsChildJob);
					 eJobDetail.AppendChild(eDTStartTravelling);
					 eJobDetail.AppendChild(eProcessByDT);
					 eJobDetail.AppendChild(eProjectID);
					 eJobDetail.AppendChild(eProjectParentJobID);
					 eJobDetail.AppendChild(eTemplate);
					 eJobDetail.AppendChild(eHaveLVsBeenChecked);
					 eJobDetail.AppendChild(eForeignRef);
					 eJobDetail.AppendChild(eFlag);
					 eJobDetail.AppendChild(eSiteHistory);
					 eJobDetail.AppendChild(eDisplayJobType);
					 eJobDetail.AppendChild(eProcessOrder);
					 eJobDetail.AppendChild(eHasCertChildJob);
					 eJobDetail.AppendChild(eJobTitle);
					 eJobDetail.AppendChild(eJobHistoryVisible);
					 eJobDetail.AppendChild(eContract);
					 // Only Normal mode writes processingflow. The finishing document sent to the
					 // server leaves it out.
					 if (aWriteMode == EWriteXMLMode.Normal)
					 {
						  WriteToXML_ProcessingFlow(result, eJobDetail);
					 }
					 eJobDetail.AppendChild(eRequireAccept);
					 WriteToXML_Alerts(result, eJobDetail);
					 eJobDetail.AppendChild(eMultiPeriod);
					 WriteToXML_Periods(result, eJobDetail);
					 UpdateNotes.SaveToXML(result, eJobDetail);
					 eJobDetail.AppendChild(eCustomData);
					 eJobDetail.AppendChild(eDefaultDuration);
					 eJobDetail.AppendChild(eAlerted);
					 eJobDetail.AppendChild(eAlertsAcknowledged);
					 eJobDetail.AppendChild(eAlertsHidden);
					 eJobDetail.AppendChild(eOutcomePromptConfirmed);
					 eJobDetail.AppendChild(eBackColour);
					 eJobDetail.AppendChild(eJobTimes);
					 eJobDetail.AppendChild(eDescription);
					 eJobDetail.AppendChild(eJobData);
					 eJobDetail.AppendChild(eJobsheetData);
					 eJobDetail.AppendChild(eExtraTravelEvents);
					 // Handheld-created jobs write every travel event. Other jobs write only
					 // JobDone when set.
					 if (IsHandHeldCreated)
					 {
						  SaveHHTravelEvents(result, eJobDetail);
					 }
					 else
					 {
						  SaveNonHHTravelEvents(result, eJobDetail);
					 }

					 // Signature control items from the attachments database go into the XML only
					 // when the job is being finished.
					 if (jobDoneClicked)
					 {
						  AttachmentsDBManager.SaveSignatureControlItems(eJobDetail, result, JobID);
					 }

					 if (Signatures.Count > 0)
					 {
						  WriteToXML_Signatures(result, eJobDetail);
					 }

					 // On finishing with attachments present, they go into the XML and the job's
					 // attachment records are deleted. In every other case the current list is
					 // saved to the attachments database.
					 if (Attachments.Count > 0 && jobDoneClicked)
					 {
						  eJobDetail.AppendChild(Attachments.SaveXML(result, jobDoneClicked));
						  AttachmentsDBManager.DeleteAttachmentsForJob(JobID);
					 }
					 else
					 {
						  AttachmentsDBManager.SaveAttachments(Attachments, JobID);
					 }
				}
				catch (Exception ex)
				{
					 AlertHandler.SendAlert(5038, "An error occurred when writing job number " + JobID + " to XML", ex,
						  3);
				}

				return result;
		  }

		  /// <summary>
		  /// Uses an empty customer id when Property is null.
		  /// </summary>
		  private void SendDalrorioStockOnJobClose()
		  {
				string customerId;
				if (Property != null)
				{
					 customerId = Property.CustomerID;
				}
				else
				{
					 customerId = "";
				}
				OOStockHelpers.SendUsedPartsOnJobClose(JobID, ForeignRef, customerId);
		  }

		  /// <summary>
		  /// When JobDone exists it is the only event written. Otherwise every travel event is
		  /// written, for example on a normal save before the job is done.
		  /// </summary>
		  private void SaveNonHHTravelEvents(XmlDocument doc, XmlElement eJob)
		  {
				//any events are sent out immediately on handheld, so only the 'job done' one needs to be saved in the xml
				if (JobDone != null)
				{
					 JobDone.SaveToXML(doc, eJob);
				}
				else
				{
					 foreach (TravelEvent aTravelEvent in TravelEvents)
					 {
						  aTravelEvent.SaveToXML(doc, eJob);
					 }
				}
		  }

		  /// <summary>
		  /// Writes every travel event, adding JobDone separately only when no JobDone is already
		  /// in TravelEvents. SetJobDone adds it to the list, so it is not written twice.
		  /// </summary>
		  private void SaveHHTravelEvents(XmlDocument doc, XmlElement eJob)
		  {
				//any events are already sent out on handheld
				//we need to save them in the xml though, since job completed events are not.
				foreach (TravelEvent aTravelEvent in TravelEvents)
				{
					 aTravelEvent.SaveToXML(doc, eJob);
				}

				//add the job done event - the server always expects one for any job that has gone wrong on the hh
				//and jobs that have been completed.
				if (JobDone != null && TravelEvents.Count(t => t is TravelEvent.JobDone) == 0)
				{
					 JobDone.SaveToXML(doc, eJob);
				}
		  }

		  /// <summary>
		  /// Format "00.00" pads to at least two integer digits and rounds to two decimals. For
		  /// example, 5.5 gives "05.50" and 123.456 gives "123.46".
		  /// </summary>
		  private void SaveRechargeToJobXML(XmlDocument doc, XmlElement eJob)
		  {
				double rechargeData =
					 TemplateControlTaskList.GetSumOfRechargedTasks(JobID);

				XmlNode eRecharge = XMLFuncs.WriteNode(doc, eJob, "recharge", rechargeData.ToString("00.00"));
				XMLFuncs.WriteAttribute(doc, eRecharge, "type", "custom");
		  }

		  private void WriteToXML_Signatures(XmlDocument doc, XmlElement eJob)
		  {
				// This function is now obsolete. Use attachments to send back if the size attribute is not set
				XmlElement eSignatures = doc.CreateElement("signatures");
				foreach (Signature aSignature in Signatures)
				{
					 eSignatures.AppendChild(aSignature.SaveXML(doc));
				}
				eJob.AppendChild(eSignatures);
		  }
		  
		  /// <summary>
		  /// Each period is written as scheduleddt and duration children, which the periods case of
		  /// LoadFromXML reads back.
		  /// </summary>
		  private void WriteToXML_Periods(XmlDocument doc, XmlElement eJob)
		  {
				XmlElement ePeriods = doc.CreateElement("periods");
				foreach (JobPeriod aPeriod in Periods)
				{
					 XmlElement ePeriod = doc.CreateElement("period");
					 XmlElement eScheduledDT = doc.CreateElement("scheduleddt");
					 XmlElement eDuration = doc.CreateElement("duration");
					 eScheduledDT.InnerText = aPeriod.ScheduledDT.ToString("yyyy-MM-ddTHH:mm:ss");
					 eDuration.InnerText = aPeriod.Duration.ToString();
					 ePeriod.AppendChild(eScheduledDT);
					 ePeriod.AppendChild(eDuration);
					 ePeriods.AppendChild(ePeriod);
				}
				eJob.AppendChild(ePeriods);
		  }
		  
		  /// <summary>
		  /// The alert time is the element text and the name is an attribute, matching the alerts
		  /// case of LoadFromXML.
		  /// </summary>
		  private void WriteToXML_Alerts(XmlDocument doc, XmlElement eJob)
		  {
				XmlElement eAlerts = doc.CreateElement("alerts");
				foreach (JobAlert aAlert in Alerts)
				{
					 XmlElement eAlert = doc.CreateElement("alert");
					 XmlAttribute eAlertName = doc.CreateAttribute("name");
					 eAlert.InnerText = aAlert.AlertDT.ToString("yyyy-MM-ddTHH:mm:ss");
					 eAlertName.Value = aAlert.AlertName;
					 eAlert.Attributes.Append(eAlertName);
					 eAlerts.AppendChild(eAlert);
				}
				eJob.AppendChild(eAlerts);

		  }
		  
		  /// <summary>
		  /// Each process becomes an element named after its Name, with Y or N incradle and value
		  /// attributes.
		  /// </summary>
		  private void WriteToXML_ProcessingFlow(XmlDocument doc, XmlElement eJob)
		  {
				XmlElement eProcessingFlow = doc.CreateElement("processingflow");
				foreach (JobProcess aProcess in ProcessingFlow)
				{
					 XmlElement eProcess = doc.CreateElement(aProcess.Name.ToString());
					 XmlAttribute eInCradle = doc.CreateAttribute("incradle");
					 XmlAttribute eValue = doc.CreateAttribute("value");
					 eInCradle.Value = aProcess.InCradle ? "Y" : "N";
					 eValue.Value = aProcess.Value ? "Y" : "N";
					 eProcess.Attributes.Append(eInCradle);
					 eProcess.Attributes.Append(eValue);
					 eProcessingFlow.AppendChild(eProcess);
				}
				eJob.AppendChild(eProcessingFlow);
		  }
		  
		  /// <summary>
		  /// Malformed XML makes LoadXml throw, and this method does not catch it.
		  /// </summary>
		  public void LoadFromXML(string sXmlDoc)
		  {
				XmlDocument x = new XmlDocument();
				x.LoadXml(sXmlDoc);
				LoadFromXML(x);
		  }
		  
		  /// <summary>
		  /// Returns the root element itself unless it is named data. In that case the last job
		  /// child wins, and if there is no job child the data element is returned. A missing root
		  /// raises an alert and returns null.
		  /// </summary>
		  public static XmlElement GetJobElement(XmlDocument xmlDoc)
		  {
				XmlElement nJob = xmlDoc.DocumentElement;

				if (nJob == null)
				{
					 AlertHandler.SendAlert(5009, "Missing document element in job data", 5);
					 return null;
				}

				if (nJob.Name == "data")
				{
					 foreach (XmlElement nElement in nJob.ChildNodes)
					 {
						  if (nElement.Name == "job")
						  {
								nJob = nElement;
						  }
					 }
				}
				return nJob;
		  }
		  
		  /// <summary>
		  /// The template element is read before the main loop so that TemplateForm exists when
		  /// jobdata is routed to template controls. Attachments are read from the database after
		  /// the loop, once JobID is known.
		  /// </summary>
		  private void LoadFromXML(XmlDocument xmlDoc)
		  {
				XmlElement nJob = GetJobElement(xmlDoc);

				if (nJob == null)
					 return;

				//try load the template if template is loaded
				XmlNode nTemplate = XMLFuncs.FindNodeNonRecursive("template", nJob);
				if (nTemplate != null)
				{
					 Template = nTemplate.InnerText;

					 if (TemplateForm == null)
					 {
						  XmlDocument xml = TemplateList.GetTemplateXMLFromDatabase(Template);

						  TemplateForm = new TemplateForm(null, true, null);
						  TemplateForm.LoadXml(xml, AppStorage.GetAppStorageInstance().ContextManager.CurrentContext, true, false);
					 }
				}
				// Element names are matched case-insensitively. Unknown names raise an alert in
				// beta builds and are only logged otherwise.
				foreach (XmlElement nDataField in nJob.ChildNodes)
				{
					 switch (nDataField.Name.ToLower())
					 {
						  // These elements are accepted and ignored, so they do not reach the
						  // unknown-data branch.
						  case "template": //done said code above
						  case "forecolour": //old
						  case "attachments": //no longer required
						  case "assignees":
						  case "jobsheet":
						  case "stockorderlines": //obsolete name for 'parts'
						  {
								break;
						  }

						  case "jobid":
						  {
								JobID = TConverting.ToInt(nDataField.InnerText);
								break;
						  }
						  case "processbydt":
						  {
								ProcessByDT = TConverting.ToDateTime(nDataField.InnerText, null);
								break;
						  }

						  case "dtstarttravelling":
						  {
								DTStartTravelling = TConverting.ToDateTime(nDataField.InnerText);
								break;
						  }
						  case "projectid":
						  {
								ProjectID = TConverting.ToInt(nDataField.InnerText);
								break;
						  }
						  case "projectparentjobid":
						  {
								ProjectParentJobID = TConverting.ToInt(nDataField.InnerText);
								break;
						  }
						  case "foreignref":
						  {
								ForeignRef = nDataField.InnerText;
								break;
						  }
						  case "havelvsbeenchecked":
						  {
								HaveLVsBeenChecked = TConverting.ToBoolean(nDataField.InnerText);
								break;
						  }
						  case "reschedulingdata":
						  {
								RescheduleData = RescheduleData.LoadFromXML(nDataField);
								break;
						  }
						  case "ischildjob":
						  {
								IsChildJob = TConverting.ToBoolean(nDataField.InnerText);
								break;
						  }
						  case "flag":
						  {
								Flag = BaseFormats.GetInitials(nDataField.InnerText.ToUpper());
								break;
						  }
						  case "displayjobtype":
						  {
								DisplayJobType = nDataField.InnerText;
								break;
						  }
						  case "processorder":
						  {
								ProcessOrder = TConverting.ToInt(nDataField.InnerText);
								break;
						  }
						  case "haschildcertjob":
						  {
								HasCertChildJob = TConverting.ToBoolean(nDataField.InnerText);
								break;
						  }
						  case "jobtitle":
						  {
								JobTitle = nDataField.InnerText;
								break;
						  }
						  case "jobhistoryvisible":
						  {
								JobHistoryVisible = TConverting.ToBoolean(nDataField.InnerText);
								break;
						  }

						  case "contract":
						  {
								Contract = nDataField.InnerText;
								TasksSupport.Instance.SetContract(Contract);
								break;
						  }
						  case "processingflow":
						  {
								// Indexes follow child order and are assigned before each process
								// parses its own XML.
								int index = 0;
								ProcessingFlow.Clear();
								foreach (XmlNode nProcess in nDataField.ChildNodes)
								{
									 JobProcess aProcess = new JobProcess { Index = index };
									 index++;
									 ProcessingFlow.Add(aProcess);

									 aProcess.LoadXML(nProcess);
								}
								break;
						  }
						  case "requireaccept":
						  {
								RequireAccept = TConverting.ToBoolean(nDataField.InnerText);
								break;
						  }
						  case "alerts":
						  {
								// Each alert takes whatever JobID has been loaded so far, which is
								// why jobid is written ahead of alerts.
								Alerts.Clear();
								foreach (XmlNode nAlert in nDataField.ChildNodes)
								{
									 JobAlert aAlert = new JobAlert();

									 aAlert.AlertDT = TConverting.ToDateTime(nAlert.InnerText);
									 aAlert.JobID = JobID;
									 foreach (XmlAttribute nAttr in nAlert.Attributes)
									 {
										  switch (nAttr.Name)
										  {
												case "name":
												{
													 aAlert.AlertName = nAttr.Value;
													 break;
												}
										  }
									 }
									 if (aAlert.AlertName.ToLower() != "overdue")
									 {
										  Alerts.Add(aAlert);
									 }
								}
								break;
						  }

						  case "multiperiod":
						  {
								MultiPeriod = TConverting.ToBoolean(nDataField.InnerText);
								break;
						  }

						  case "noteupdates":
						  {
								// Note updates are handed to NotesManager for this JobID rather
								// than stored in UpdateNotes.
								NotesManager.ProcessJobUpdatedNotes(nDataField, JobID);
								break;
						  }

						  case "appointments":
						  {
								Appointments.ClearValues();
								Appointments.LoadFromXML(nDataField);
								break;
						  }

						  case "periods":
						  {
								Periods.Clear();

								foreach (XmlNode nPeriod in nDataField.ChildNodes)
								{
									 JobPeriod aPeriod = new JobPeriod();
									 Periods.Add(aPeriod);

									 foreach (XmlNode nNode in nPeriod.ChildNodes)
									 {
										  switch (nNode.Name)
										  {
												case "scheduleddt":
												{
													 aPeriod.ScheduledDT = TConverting.ToDateTime(nNode.InnerText);
													 break;
												}

												case "duration":
												{
													 aPeriod.Duration = TConverting.ToInt(nNode.InnerText);
													 break;
												}
										  }
									 }
								}

								break;
						  }

						  case "customdata":
						  {
								CustomData.Clear();
								CustomData.LoadFromXMLNode(nDataField);
								break;
						  }

						  case "defaultduration":
						  {
								DefaultDuration = TConverting.ToInt(nDataField.InnerText);
								break;
						  }

						  case "alerted":
						  {
								IsAlerted = TConverting.ToBoolean(nDataField.InnerText);
								break;
						  }

						  case "backcolour":
						  {
								BackColourHex = nDataField.InnerText;
								// The '#' is stripped before conversion, and yellow is used when
								// the hex cannot be converted.
								BackColour = JobColourManager.GetAndroidColourFromHex(nDataField.InnerText.Replace("#", ""), Color.Yellow);
								break;
						  }

						  case "jobtimes":
						  {
								JobTimes.Clear();

								foreach (XmlNode jobTime in nDataField.ChildNodes)
								{
									 JobTime jt = new JobTime();
									 JobTimes.Add(jt);

									 // An unrecognised job time name parses as NotSet.
									 jt.Name = (EJobTimeType)TConverting.EnumParse(jobTime.Name, EJobTimeType.NotSet, AlertDefinitions.ID_3352);
									 jt.Value = TConverting.ToInt(jobTime.InnerText);
								}

								break;
						  }

						  case "description":
						  {
								m_Description = nDataField.InnerText;
								break;
						  }
						  // Both names carry the control data and are parsed the same way.
						  case "jobdata":
						  case "data":
						  {
								LoadJobDataFromXML(nDataField);
								break;
						  }

						  case "adhoc":
						  {
								AdHocParts = AdHocPaymentItemList.LoadFromXML(nDataField);
								break;
						  }

						  // Travel event elements are appended to TravelEvents as they appear.
						  // Done is kept only in JobDone.
						  case "startedtravelling":
						  {
								TravelEvent.StartedTravelling aStartedTravelling = new TravelEvent.StartedTravelling();
								aStartedTravelling.LoadFromXML(nDataField);
								TravelEvents.Add(aStartedTravelling);
								break;
						  }

						  case "arrived":
						  {
								TravelEvent.Arrived aArrived = new TravelEvent.Arrived();
								aArrived.LoadFromXML(nDataField);
								TravelEvents.Add(aArrived);
								break;
						  }

						  case "jobopened":
						  {
								TravelEvent.JobOpened aJobOpened = new TravelEvent.JobOpened();
								aJobOpened.LoadFromXML(nDataField);
								TravelEvents.Add(aJobOpened);
								break;
						  }

						  case "resettravel":
						  {
								TravelEvent.ResetTravel aResetTravel = new TravelEvent.ResetTravel();
								aResetTravel.LoadFromXML(nDataField);
								TravelEvents.Add(aResetTravel);
								break;
						  }

						  case "close":
						  {
								TravelEvent.JobClose aJobClose = new TravelEvent.JobClose();
								aJobClose.LoadFromXML(nDataField);
								TravelEvents.Add(aJobClose);
								break;
						  }

						  // Replaces JobDone without adding it to TravelEvents.
						  case "done":
						  {
								JobDone = new TravelEvent.JobDone();
								JobDone.LoadFromXML(nDataField);
								break;
						  }

						  case "signatures":
						  {
								// A new list replaces any previous signatures before the children
								// are read.
								Signatures = new List<Signature>();
								foreach (XmlNode nSignature in nDataField.ChildNodes)
								{
									 Signature aSignature = new Signature();
									 Signatures.Add(aSignature);
									 aSignature.LoadXML(nSignature);
								}

								break;
						  }

						  case "updateddt":
						  {
								m_UpdatedDT = TConverting.ToDateTime(nDataField.InnerText);
								break;
						  }

						  case "alertsacknowledged":
						  {
								HaveAlertsBeenViewed = TConverting.ToBoolean(nDataField.InnerText, false);
								break;
						  }
						  case "extratravelevents":
						  {
								ExtraTravelEvents = ExtraTravelEventItemList.LoadFromXML(nDataField);
								break;
						  }

						  case "visithistory":
						  {
								SiteHistory = SiteHistory.LoadFromXML(nDataField);
								break;
						  }

						  case "alertshidden":
						  {
								HideAlerts = TConverting.ToBoolean(nDataField.InnerText, false);
								break;
						  }

						  case "outcomepromptconfirmed":
						  {
								OutcomePromptConfirmed = nDataField.InnerText;
								break;
						  }

						  case "jobsheetdata":
						  {
								LoadJobSheetData(nDataField);
								break;
						  }
						  default:
						  {
								string strAlert = "Unknown data in job message: [" + nDataField.Name + "]";
								if (TSetupBase.GeneralInfo.IsBetaVersion)
								{
									 AlertHandler.SendAlert(AlertDefinitions.ID_3218, strAlert, 1);
								}
								else
								{
									 Log.WriteLog(strAlert, ELogType.Error);
								}

								break;
						  }
					 }
				}
				//attachments need to be loaded last to find which ones should be in the job
				Attachments = AttachmentsDBManager.GetAttachmentsForJob(JobID);
		  }

		  /// <summary>
		  /// Holds the jobsheetdata inner XML exactly as loaded, so it can be echoed back without
		  /// being parsed.
		  /// </summary>
		  private string m_jobSheetData;

		  private void LoadJobSheetData(XmlElement nJobDetail)
		  {
				m_jobSheetData = nJobDetail.InnerXml;
		  }

		  private void SaveJobSheetData(XmlElement eJobSheetData)
		  {
				if (m_jobSheetData != null && m_jobSheetData != "")
				{
					 eJobSheetData.InnerXml = m_jobSheetData;
				}
		  }
		  
		  /// <summary>
		  /// Routes each child by its type attribute. Some types are accepted but ignored. Unknown
		  /// types raise an alert. An element named outcome is also loaded into Outcome. If no
		  /// templategis element was seen, GISData may instead be built from legacy map controls.
		  /// Alert presence is worked out last.
		  /// </summary>
		  private void LoadJobDataFromXML(XmlElement nData)
		  {
				TemplateControl gisCtrl = null;
				bool gisCtrlFound = false;

				foreach (XmlElement nDataField in nData.ChildNodes)
				{
					 if (nDataField.Name == "outcome")
					 {
						  Outcome = new OutcomeData();
						  Outcome.LoadXML(nDataField);
					 }

					 foreach (XmlAttribute nAttr in nDataField.Attributes)
					 {
						  if (nAttr.Name == "type")
						  {
								switch (nAttr.Value.ToLower())
								{

									 // These types are deliberately ignored here.
									 case "sketch":
									 {
										  break;
									 }

									 case "document":
									 {
										  break;
									 }
									 case "documents":
									 {
										  break;
									 }
									 case "jobfiles":
									 {
										  break;
									 }
									 case "parts":
									 {
										  break;
									 }
									 case "connectnotes":
									 {
										  break;
									 }

									 #region Basic Controls

									 // Simple controls load their value as text into the matching
									 // form control.
									 case "textbox":
									 case "timepicker":
									 case "datepicker":
									 case "combobox":
									 case "checkbox":
									 case "button":
									 case "outcomecombobox":
									 {
										  TemplateForm.LoadJobXML(nDataField, nAttr.Value,
												ESimpleTemplateControlDataFormat.Text);
										  break;
									 }

									 #endregion

									 #region Custom Controls

									 case "custom":
									 {
										  TemplateForm.LoadCustomControlJobXML(nDataField, nDataField.Value,
												nData);
										  break;
									 }

									 // Replaces the task list. If the element has no child,
									 // continue moves straight to the element's next attribute and
									 // leaves the list empty.
									 case "tasklist":
									 {
										  TemplateControlTaskList = new TemplateControlTaskList();

										  if (nDataField.FirstChild == null)
												continue;

										  // Tasks are read from the children of the element's
										  // first child.
										  foreach (XmlNode nTask in nDataField.FirstChild.ChildNodes)
										  {
												TemplateControlTaskListItem aTask =
													 new TemplateControlTaskListItem();

												TemplateControlTaskList.Items.Add(aTask);
												aTask.LoadXML(nTask);
										  }
										  break;
									 }
									 #endregion

									 #region Asset Controls

									 case "assetlist":
									 {
										  AssetList.LoadXml(nDataField);
										  break;
									 }

									 #endregion

									 #region List Controls

									 // All list-style control types load through the same data
									 // list collection loader.
									 case "listview":
									 case "itemlist":
									 case "datalist":
									 {
										  TemplateControlDataListCollection.LoadXML(nDataField, nAttr.Value,
												TemplateForm);
										  break;
									 }
									 case "advlistview":
									 {
										  TemplateControlDataListCollection.LoadXML(nDataField, nAttr.Value,
												TemplateForm);
										  break;
									 }
									 #endregion

									 #region Barcode Controls

									 case "barcodelist":
									 {
										  BarcodeControls.AddItemFromJobXML(nDataField);
										  break;
									 }

									 #endregion
									 #region Property

									 // A new CustomerProperty replaces the previous one for each
									 // customer element.
									 case "customer":
									 {
										  Property = new CustomerProperty();
										  Property.LoadXML(nDataField);
										  break;
									 }

									 case "customxml":
									 {
										  DataCustomXml.Add(nDataField);
										  break;
									 }

									 #endregion

									 #region Signatures

									 // Loaded into the form's signature control with the same
									 // name, if one exists.
									 case "signature":
									 case "signatures":
									 {
										  //Old style signature - historic jobs may have these
										  LoadSignatureControlJobXML(nDataField, TemplateForm);
										  break;
									 }

									 #endregion

									 #region GIS

									 // Marked as found even when the form has no GIS control or
									 // the name differs, which also stops the legacy map fallback
									 // below.
									 case "templategis":
									 {
										  gisCtrl = TemplateForm.FindTemplateControl(typeof(TemplateGIS));
										  gisCtrlFound = true;
										  if (gisCtrl == null)
												break;

										  // The element name must match the GIS control name,
										  // ignoring case.
										  if (nDataField.Name.ToLower() != gisCtrl.Name.ToLower())
												break;

										  GISData = new GISData();
										  GISData.LoadJobXML(nDataField);
										  break;
									 }

									 #endregion

									 default:
									 {
										  AlertHandler.SendAlert(AlertDefinitions.ID_4278,
												"Unknown control type: [" + nAttr.Value + "]", 1);
										  break;
									 }
								}
						  }
					 }
				}

				// The legacy route needs mapfiles, mapregion and maparea controls. maplayer and
				// gisuid are used only when both are present.
				if (!gisCtrlFound)
				{
					 var mapFilesControl = TemplateForm.FindTemplateControlOfGivenName("mapfiles");
					 var mapRegionControl = TemplateForm.FindTemplateControlOfGivenName("mapregion");
					 var mapAreaControl = TemplateForm.FindTemplateControlOfGivenName("maparea");
					 var mapLayerControl = TemplateForm.FindTemplateControlOfGivenName("maplayer");
					 var mapUidControl = TemplateForm.FindTemplateControlOfGivenName("gisuid");

					 if (mapFilesControl != null && mapRegionControl != null &&
						  mapAreaControl != null)
					 {
						  GISData = new GISData();

						  //even though layer and UID are legacy controls, we've got all the data in old jobs too
						  if (mapLayerControl != null && mapUidControl != null)
						  {
								GISData.LoadInitialData(
									 (TemplateEditText)mapFilesControl,
									 (TemplateEditText)mapRegionControl,
									 (TemplateEditText)mapAreaControl,
									 (TemplateEditText)mapLayerControl,
									 (TemplateEditText)mapUidControl);
						  }
						  else
						  {
								GISData.LoadInitialData((TemplateEditText)mapFilesControl, (TemplateEditText)mapRegionControl,
									 (TemplateEditText)mapAreaControl);
						  }
					 }
				}

				// Runs after the form controls are loaded because it reads the alerts edit text
				// value.
				AreAlertsPresent = GetAreAlertsPresent();
		  }

		  /// <summary>
		  /// Looks up the form control by the element's name. If none exists the data is skipped,
		  /// and otherwise the control is treated as a TemplateSignature.
		  /// </summary>
		  private void LoadSignatureControlJobXML(XmlNode nDataField, TemplateForm templateForm)
		  {
				TemplateControl aTC = templateForm.FindTemplateControlOfGivenName(nDataField.Name);
				if (aTC == null) return;
				((TemplateSignature)aTC).LoadJobXML(nDataField, JobID);
		  }

		  /// <summary>
		  /// The first edit text named "alerts" (case-insensitive) with a non-empty value sets
		  /// AlertText and returns true. AlertText is left unchanged when none is found.
		  /// </summary>
		  private bool GetAreAlertsPresent()
		  {
				var controls = TemplateForm.FindTemplateControls(typeof(TemplateEditText));
				foreach (TemplateEditText aEditText in controls)
				{
					 if (aEditText.Name.ToLower() == "alerts")
					 {
						  if (aEditText.Value != null && aEditText.Value != "")
						  {
								AlertText = aEditText.Value;
								return true;
						  }
					 }
				}
				return false;
		  }

		  /// <summary>
		  /// Returns the first edit text named "alerts", ignoring case, even when its value is
		  /// empty.
		  /// </summary>
		  public TemplateEditText GetAlertsEditText()
		  {
				var controls = TemplateForm.FindTemplateControls(typeof(TemplateEditText));
				foreach (TemplateEditText aEditText in controls)
				{
					 if (aEditText.Name.ToLower() == "alerts")
					 {
						  return aEditText;
					 }
				}
				return null;
		  }

		  public TemplateClearAlerts GetAlertsCustomControl()
		  {
				var control = TemplateForm.FindTemplateControl(typeof(TemplateClearAlerts));
				if (control != null)
				{
					 return ((TemplateClearAlerts)control);
				}

				return null;
		  }

		  private bool m_areAlertsPresent;

		  public bool AreAlertsPresent
		  {
				get { return m_areAlertsPresent; }
				set { m_areAlertsPresent = value; }
		  }

		  private bool m_hideAlerts;

		  public bool HideAlerts
		  {
				get { return m_hideAlerts; }
				set { m_hideAlerts = value; }
		  }

		  private string m_alertText;

		  public string AlertText
		  {
				get { return m_alertText; }
				set { m_alertText = value; }
		  }

		  private bool m_haveAlertsBeenViewed;

		  public bool HaveAlertsBeenViewed
		  {
				get { return m_haveAlertsBeenViewed; }
				set { m_haveAlertsBeenViewed = value; }
		  }

		  /// <summary>
		  /// Checks the stored XML rather than this instance. A never-started job has the default
		  /// DateTime, which is written as 0001-01-01T00:00:00 and counts as not started. Missing
		  /// data, a missing element or an exception all give false.
		  /// </summary>
		  public static bool HasStartTravellingOccurred(int jobId)
		  {
				bool has = false;

				try
				{
					 string xmlData = JobList.GetJobXMLDataFromDatabase(jobId);

					 if (xmlData != null && xmlData != "")
					 {
						  XmlDocument xml = new XmlDocument();
						  xml.LoadXml(xmlData);

						  XmlElement element = GetJobElement(xml);
						  if (element != null)
						  {
								XmlNode jobTravellingElement = XMLFuncs.FindNodeNonRecursive("dtstarttravelling", element);
								if (jobTravellingElement != null)
								{
									 return TConverting.ToDateTime(jobTravellingElement.InnerText) != default(DateTime);
								}
						  }
					 }
				}
				catch (Exception ex)
				{
					 AlertHandler.SendAlert(6238, "A problem occurred checking whether job jobid [" + jobId + "] has been opened.",
						  ex, 2);
				}

				return has;
		  }

		  /// <summary>
		  /// Deletes the database record, the in-memory entry and the file for each name found. A
		  /// name with no entry is skipped, and two entries with the same FileName make
		  /// SingleOrDefault throw. The job is saved afterwards, which also persists the shortened
		  /// list through WriteToXML.
		  /// </summary>
		  public void RemoveAttachments(List<string> attachments)
		  {
				foreach (var at in attachments)
				{
					 Attachment attachment = Attachments.SingleOrDefault(a => a.FileName == at);

					 if (attachment != null)
					 {
						  AttachmentsDBManager.DeleteAttachment(attachment.FileName);
						  Attachments.Remove(attachment);

						  try
						  {
								// A failed file delete is only logged, so the database and list
								// changes above still stand.
								File.Delete(TSetupBase.Dirs.AttachmentsFolder_ + at);
						  }
						  catch (Exception ex)
						  {
								Log.WriteLog("Could not delete attachment [" + at + "]", ELogType.Error);
								Log.WriteErrorLog(ex);
						  }

					 }
				}

				JobList.SaveXMLToDatabase(JobID, WriteToXML());
		  }

		  /// <summary>
		  /// Holds one note's text. LoadFromXML with a null node gives an empty string.
		  /// </summary>
		  public class TUpdateNote : IDataStructBase
		  {
				public const string XML_NOTE_NODE_NAME = "note";
				private string m_Value;

				public string Value
				{
					 get { return m_Value; }
					 set { m_Value = value; }
				}

				public void LoadFromXML(XmlNode aParrentNode)
				{
					 m_Value = aParrentNode == null ? "" : aParrentNode.InnerText;
				}

				public void SaveToXML(XmlDocument aXMLDoc, XmlNode aParrentNode)
				{
					 XMLFuncs.WriteNode(aXMLDoc, aParrentNode, XML_NOTE_NODE_NAME, Value);
				}

				public void ClearValues()
				{
					 m_Value = "";
				}
		  }

		  /// <summary>
		  /// Reads every direct note child of the given node. The two-argument overload first
		  /// clears existing notes when asked to.
		  /// </summary>
		  public class TUpdateNoteList : List<TUpdateNote>, IDataStructBase
		  {
				public const string XML_NOTES_LIST_NODE_NAME = "noteupdates";

				public void LoadFromXML(XmlNode aParrentNode, bool aResetOldValues)
				{
					 if (aResetOldValues)
						  ClearValues();
					 LoadFromXML(aParrentNode);
				}

				public void LoadFromXML(XmlNode aParrentNode)
				{
					 XmlNodeList nNotes = aParrentNode.SelectNodes(TUpdateNote.XML_NOTE_NODE_NAME);

					 if (nNotes != null)
					 {
						  foreach (XmlNode nNote in nNotes)
						  {
								TUpdateNote aUpdateNote = new TUpdateNote();
								aUpdateNote.LoadFromXML(nNote);
								Add(aUpdateNote);
						  }
					 }
				}

				public void SaveToXML(XmlDocument aXMLDoc, XmlNode aParrentNode)
				{
				}

				public void ClearValues()
				{
					 Clear();
				}
		  }
	 }
}
