/*
 * Builds the HTML job sheet for one job iteration by collecting its inputs from the local SQLite
 * system database and handing them to JobSheetMaker. GetJobSheet drives the flow: it loads the job
 * details, picks the template, and reads the job XML and the template's extended job sheet
 * settings. It then describes every template control as a wrapper item, takes the customer element
 * from the job XML, and gathers barcode data from the loaded Job. The company logo and the
 * asset-template label lookup are cached in static fields, so later wrappers reuse them.
 * ClearCache resets only the logo.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using JobSheetBuilder;
using JobSheetBuilder.TemplateWrapper;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary;
using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.Notes;
using Aldator.Connect.JobLibrary.TemplateProcessing;
using Aldator.Common;
using Aldator.Common.DataStorage;
using JobAlert = Aldator.Connect.JobLibrary.JobData.JobAlerts.JobAlert;
using BarcodeItem = JobSheetBuilder.TemplateWrapper.BarcodeItem;

namespace Aldator.ConnectMobile4.JobActivities
{
	/// <summary>
	/// Set IsHandheldJob before calling GetJobSheet. The result, or a fallback message, is read
	/// from JobSheetHtml afterwards.
	/// </summary>
	public class JobSheetWrapper
	{
		int m_iterationId;
		string m_template;
		bool m_isHandheldJob;

		/// <summary>
		/// Shared by all instances. Set on the first successful read and cleared only by
		/// ClearCache.
		/// </summary>
		static byte[] m_logoData;
		/// <summary>
		/// Built once from every row of the assettemplates table and then reused. Nothing in this
		/// class resets it.
		/// </summary>
		static AssetsTemplateDataContainer m_assetContainer;

		public JobSheetWrapper(int iterationId)
		{
			m_iterationId = iterationId;
		}

		/// <summary>
		/// Retains the html for the job sheet
		/// </summary>
		public string JobSheetHtml
		{
			get;
			set;
		}

		/// <summary>
		/// The name of the template
		/// </summary>
		public string Template
		{
			get { return m_template; }
			set {m_template = value; }
		}

		/// <summary>
		/// If the job being printed is for handheld
		/// </summary>
		public bool IsHandheldJob
		{
			get { return m_isHandheldJob; }
			set { m_isHandheldJob = value; }
		}

		public void GetJobSheet()
		{
			try
			{
				var jobDetails = JobDetails.GetJobDetails(m_iterationId);
				// Missing job details produce a readable message instead of a sheet. An empty
				// template yields an empty string, and any exception leaves JobSheetHtml unchanged
				// and raises an alert.
				if (jobDetails == null)
				{
					Log.WriteLog("Could not generate the job sheet as the jobDetails were null", ELogType.Error);
					JobSheetHtml = "Could not generate the job sheet.";
					return;
				}

				//Get the template for the job
				var template = jobDetails == null ? Template : jobDetails.JobType;
				if (template == null || template == "")
				{
					JobSheetHtml = "";
					return;
				}

				//get the jobXML
				var xmlJob = GetJobXML(jobDetails.JobID);

				//got the extended job sheet
				var extendedJobSheet = GetExtendedJobSheet(template);

				//get the data tosend to the job sheet builder
				bool foundCustomerdata;
				var templateWrapperItemList = GetTemplateWrapper(template, extendedJobSheet, out foundCustomerdata);

				//get the customer list
				var xelementCustomer = GetCustomerXML(xmlJob);

				var job = new Job();
				job.LoadDataFromDataBase(jobDetails.JobID);
				templateWrapperItemList.BarcodeData = GetBarcodeData(job, template);

                jobDetails.JobPeriods.GetEarliestJobPeriod();

				JobSheetMaker jobSheetMaker;

				// The display name falls back to the template name when the job has no display job
				// type. For example, template "Disconnect" with an empty DisplayJobType shows
				// "Disconnect".
				string displayJobType;
				if (jobDetails.DisplayJobType != null && jobDetails.DisplayJobType != "")
					displayJobType = jobDetails.DisplayJobType;
				else
					displayJobType = template;

				// The handheld branch passes an empty job number and no notes, and sets no
				// escalation. The other branch adds the job number, the notes for the job and
				// project, and any triggered escalation.
				if (IsHandheldJob)
				{
					var jobsheetMakerInput = new JobSheetMakerInput(xmlJob, templateWrapperItemList, template, displayJobType, "", 0, null, 0);
					jobsheetMakerInput.IsHandheldJob = true;

					jobSheetMaker = new JobSheetMaker(extendedJobSheet, CompanyAddressManager.GetCompanyAddress(), xelementCustomer, new JobSheetMakerInputList { jobsheetMakerInput }, CallingSystem.EnterpriseMobile);
				}
				else
				{
					var jobsheetMakerInput = new JobSheetMakerInput(xmlJob, templateWrapperItemList, template, displayJobType, jobDetails.JobNumber, 0, NotesManager.GetJobNotesForJobSheet(jobDetails.JobID, jobDetails.ProjectID), 0);
					jobSheetMaker = new JobSheetMaker(extendedJobSheet, CompanyAddressManager.GetCompanyAddress(), xelementCustomer, new JobSheetMakerInputList { jobsheetMakerInput }, CallingSystem.EnterpriseMobile);
					jobSheetMaker.EscalationSetting = GetEscalationSetting(jobDetails);
				}

				// LoadLogo may return null when no logo file exists; the sheet is still created.
				jobSheetMaker.Logo = LoadLogo();
				JobSheetHtml = jobSheetMaker.CreateJobSheet();
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(5990, "A problem occurred generating the job sheet.", ex, AlertHandler.AlertSeverity.ExceptionHandled);
			}
		}

		EscalationSetting GetEscalationSetting(JobDetails jobDetails)
		{
			// Returns a setting only when the job has alerts and at least one of them has
			// triggered. Otherwise the result is null and no escalation is set on the sheet.
			if (EscalationSupport.AreAlertsPresent(jobDetails) == true && EscalationSupport.AreAnyAlertsTriggered(jobDetails) == true)
			{
				// The colour level is one above the insertion index from the alerts. An index of 0
				// gives level 1's colour.
				var hexColour = EscalationSupport.GetColourForAlertLevelHexString(EscalationSupport.GetInsertionIndexFromAlerts(jobDetails.Alerts) + 1);
				var jobAlert = EscalationSupport.GetJobAlert(jobDetails.Alerts);

				var escalationSetting = new EscalationSetting()
				{
					Name = jobAlert.AlertName,
					HexColour = hexColour
				};

				return escalationSetting;
			}

			return null;
		}

		/// <summary>
		/// Builds one wrapper per barcode control on the loaded job, taking its label from the
		/// matching control in the template. The template is parsed only when the job has barcode
		/// controls, so a job without them costs no template load and gets an empty list.
		/// </summary>
		List<BarcodeListViewWrapper> GetBarcodeData(Job job, string template)
		{
			var barcodeListViewWrapperList = new List<BarcodeListViewWrapper>();

			//no point building the data if job has no barcodes
			if (job.BarcodeControls.Count > 0)
			{
				//get the template xml so we can get the labels for the barcodes
				var templateXML = TemplateList.GetTemplateXMLFromDatabase(template);

				//create a template form which we will use to extract out stuff such as label text from
				var templateForm = new TemplateForm(job, true, null);

				Log.WriteLog("Loading template xml", ELogType.Debug);

				templateForm.LoadXml(templateXML, AppStorage.GetAppStorageInstance().ContextManager.CurrentContext, true, false);

				//loop through the job control as they are the actual controls that have the barcodes
				foreach (var barcodeControl in job.BarcodeControls)
				{
					var barcodeListViewWrapper = new BarcodeListViewWrapper();
					barcodeListViewWrapperList.Add(barcodeListViewWrapper);

					// Wrappers are matched to template controls by name, so the job's control
					// names must exist in the template.
					barcodeListViewWrapper.ControlName = barcodeControl.Name;

					//get the actual template control
					var templateControl = templateForm.FindTemplateControlOfGivenName(barcodeControl.Name);

					//get the templatecontrol label value
					barcodeListViewWrapper.DisplayText = templateControl.LabelTextJobSheet;

					//loop through the barcode items for this control
					foreach (var barcodeItem in barcodeControl.Items)
					{
						var barcodeItemWrapper = new BarcodeItem()
						{
							Barcode = barcodeItem.Barcode,
							Count = barcodeItem.Count,
							ID = barcodeItem.ID,
							Note = barcodeItem.Note
						};

						// An attachment is read only when a path is set and the file exists.
						// Otherwise Attachment is left unset.
						if (barcodeItem.AttachmentFullPath != null && barcodeItem.AttachmentFullPath != "" && File.Exists(barcodeItem.AttachmentFullPath))
						{
							using (var sr = new StreamReader(barcodeItem.AttachmentFullPath))
							{
								// The buffer is sized from the stream length, so the whole file is
								// read into memory in one call.
								barcodeItemWrapper.Attachment = new byte[sr.BaseStream.Length];
								sr.BaseStream.Read(barcodeItemWrapper.Attachment, 0, (int)sr.BaseStream.Length);
							}
						}

						barcodeListViewWrapper.Barcodes.Add(barcodeItemWrapper);
					}
				}
			}

			return barcodeListViewWrapperList;
		}

		/// <summary>
		/// Collects the distinct asset template names listed under the first child of the job data
		/// whose type is "assetlist". Later assetlist elements are ignored because of the break.
		/// </summary>
		List<string> GetAssetTemplates(int iterationId)
		{
			var list = new List<string>();

			var jobXML = GetJobXML(iterationId);
			if (jobXML == null)
				return list;

			// Job XML may wrap its items in either a jobdata or a data element. jobdata is tried
			// first.
			var jobData = jobXML.Element("jobdata") ?? jobXML.Element("data");

			foreach (var data in jobData.Elements())
			{
				var attr = data.Attribute("type");
				if (attr != null && attr.Value.ToLower() == "assetlist")
				{
					foreach (var asset in data.Descendants("asset").ToList())
					{
						var template = asset.Element("template");
						if (template != null)
						{
							string tname = template.Value;
							if (list.Contains(tname) == false)
								list.Add(tname);
						}
					}

					break;
				}
			}

			return list;
		}

		/// <summary>
		/// Returns the first job data child whose type attribute is "customer", compared
		/// case-insensitively. Returns null for null XML or when there is no such child.
		/// </summary>
		XElement GetCustomerXML(XElement jobXML)
		{
			if (jobXML == null)
				return null;

			var jobData = jobXML.Element("jobdata") ?? jobXML.Element("data");

			foreach (var data in jobData.Elements())
			{
				var attr = data.Attribute("type");
				if (attr != null && attr.Value.ToLower() == "customer")
				{
					return data;
				}
			}

			return null;
		}

		/// <summary>
		/// Forces the logo file to be read again on the next LoadLogo call. The asset template
		/// cache is not touched.
		/// </summary>
		public static void ClearCache()
		{
			m_logoData = null;
		}

		/// <summary>
		/// Reads the company logo file once and keeps the bytes in the shared static field.
		/// </summary>
		byte[] LoadLogo()
		{
			try
			{
				if (m_logoData == null)
				{
					//try to get the company logo
					string logoFileName = TSetupBase.Files.CompanyLogo;

					// With no logo path configured, setup is initialised before the path is
					// checked.
					if (logoFileName == null || logoFileName == "")
						TSetupBase.Init();

					Log.WriteLog("Loading logo for job sheet from location [" + logoFileName + "]", ELogType.Horrific);

					if (File.Exists(logoFileName) == false)
					{
						Log.WriteLog("Company logo file does not exist", ELogType.Warning);
						// m_logoData is still null at this point, so a missing file returns null
						// and the read is tried again on the next call.
						return m_logoData;
					}

					using (var sr = new StreamReader(logoFileName))
					{
						m_logoData = new byte[sr.BaseStream.Length];
						sr.BaseStream.Read(m_logoData, 0, (int)sr.BaseStream.Length);
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteLog("A problem occurred loading the company logo from path [" + TSetupBase.Files.CompanyLogo + "]", ELogType.Warning);
				AlertHandler.SendAlert(5991, "A problem occurred loading the company logo", ex, AlertHandler.AlertSeverity.ExceptionContinue);
			}

			// After an exception, the cached value is returned as it stands, which may be null.
			return m_logoData;
		}

		/// <summary>
		/// Gets the xml that tells us what jobsheet variables and information to display on the jobsheet
		/// </summary>
		/// <param name="jobType">The jobtype e.g. 'Disconnect'</param>
		/// <returns></returns>
		public static ExtendedJobSheet GetExtendedJobSheet(string jobType)
		{
			//get the jobsheet xml
			var extendedJobSheet = new ExtendedJobSheet();

			string sql = "SELECT extendedjs FROM templates WHERE templatename = '" + DatabaseSQLite.Sanitize(jobType) + "'";

			var extendedDS = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
			if (extendedDS.Rows.Count == 0)
				Log.WriteLog("No extended job sheet was found for template [" + jobType + "]", ELogType.Warning);
			else
			{
				string extendedXmlS = extendedDS.Rows[0][0].ToString();
				if (extendedXmlS != "")
				{
					//load the extended jobsheet xml into our wrapper object
					var xmlExtended = XElement.Parse(extendedXmlS);
					extendedJobSheet.LoadXML(xmlExtended);
				}
				else
				{
					Log.WriteLog("No extended job sheet was found for template [" + jobType + "]", ELogType.Warning);
				}
			}

			return extendedJobSheet;
		}


		/// <summary>
		/// Gets the xml that contains all the job data
		/// </summary>
		/// <param name="jobId"></param>
		/// <returns></returns>
		XElement GetJobXML(Int32 jobId)
		{
			// Throws unless exactly one jobs row matches. GetJobSheet turns that exception into an
			// alert.
			var sql = "SELECT jobxml FROM jobs WHERE id = " + DatabaseSQLite.Sanitize(jobId);
			var data = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);
			if (data.Rows.Count != 1)
				throw new Exception("A problem occurred loading the job xml for the jobsheet");

			var xml = data.Rows[0][0].ToString();

			return XElement.Parse(xml);
		}

		/// <summary>
		/// Turns every control on every page of the template into a TemplateWrapperItem describing
		/// how it appears on the job sheet. The out flag is set to false here and not changed
		/// later.
		/// </summary>
		TemplateWrapperItemList GetTemplateWrapper(string template, ExtendedJobSheet extendedJobSheet, out bool showCustomCustomerData)
		{
			var templateWrapperitemList = new TemplateWrapperItemList();
			showCustomCustomerData = false;

			//create the template xml, simulate the fields the user filled in so we can display the data on the job sheet
			var xmlTemplate = TemplateList.GetTemplateXMLFromDatabase(template);
			bool hasNotes = TemplateList.GetTemplate(template).HasNotes;

			// The form is loaded against an empty Job, so only the template's structure, labels
			// and default values are used, not the job's own data.
			var jobTemplateForm = new TemplateForm(new Job(), true, null);
			jobTemplateForm.LoadXml(xmlTemplate, AppStorage.GetAppStorageInstance().ContextManager.CurrentContext, true, false);

			// Page names keep the template's page order.
			templateWrapperitemList.PageNames = jobTemplateForm.TemplatePages.Select(p => p.Text).ToList();

			foreach (TemplatePage page in jobTemplateForm.TemplatePages)
			{
				foreach (TemplateControl control in page.ControlList)
				{
					var controlName = control.Name;
					var controlType = control.Type;

					// Edit-text controls holding hyperlinks are reported with the type "hyperlink"
					// so they render differently from plain text.
					if (control is TemplateEditText && ((TemplateEditText)control).ValueType == EValueType.hyperlink)
						controlType = "hyperlink";

					var labelText = control.LabelTextJobSheet;

					var jobsheetVisibility = control.DisplayOnJobSheet;
					// Controls with no job sheet visibility setting default to "jsNormal".
					if (jobsheetVisibility == null || jobsheetVisibility == "")
						jobsheetVisibility = "jsNormal";
	

					List<ListViewDisplayField> fields = null;
					List<ListViewDisplayField> androidDisplayFields = null;
					List<ListViewDisplayField> androidExtraFields = null;

					List<ListViewDisplayField> androidChildFields = null;
					List<ListViewDisplayField> androidChildExtraFields = null;

					AssetsTemplateDataContainer assetContainer = null;
					
					// The extra field lists depend on the control type. Standard list views get
					// display and extra fields, asset lists get the asset label lookup, and
					// advanced list views get parent and child field sets. Any other control
					// leaves these lists null.
					if (TemplateWrapperItem.ListViewTypes.Contains(controlType))
					{
						fields = TemplateWrapperItem.GetListViewDisplayFields(control.TemplateNode);
						androidDisplayFields = TemplateWrapperItem.GetAndroidDisplayFields(control.TemplateNode, "androiddisplayfields", fields);
						androidExtraFields = TemplateWrapperItem.GetAndroidDisplayFields(control.TemplateNode, "androidextrafields", fields);
					}
					else if (controlType == "assetlist" || controlType == "assetslistview")
					{
						if (assetContainer == null)
							assetContainer = GetAssetTemplateInfo();
					}
					else if (controlType == "advlistview")
					{
						fields = TemplateWrapperItem.GetListViewDisplayFields(control.TemplateNode);

						androidDisplayFields = TemplateWrapperItem.GetAndroidDisplayFields(control.TemplateNode, "androidparentdisplayfields", fields);
						androidChildFields = TemplateWrapperItem.GetAndroidDisplayFields(control.TemplateNode, "androidchilddisplayfields", fields);
						androidChildExtraFields = TemplateWrapperItem.GetAndroidDisplayFields(control.TemplateNode, "androidchildextrafields", fields);
					}

					var templateWrapperItem = new TemplateWrapperItem(controlType, controlName, page.Text, jobsheetVisibility, labelText, control.JobSheetOrder, fields, androidDisplayFields, androidExtraFields, assetContainer, androidChildFields, androidChildExtraFields);
					if (control is TemplateListView && ((TemplateListView)control).ClassicTable)
						templateWrapperItem.ClassicTable = true;

					templateWrapperItem.TemplateText = control.Value;
					// An item is read-only if the control is read-only on handhelds or is hidden.
					templateWrapperItem.ReadOnly = control.HandHeldEditMode == EHandHeldEditMode.ReadOnly || control.Visible == false;
					templateWrapperItem.TextColour = control.TextColour;
					templateWrapperitemList.Add(templateWrapperItem);
				}
			}

			// Templates with notes get a synthetic full-width "Notes" item. Its position comes
			// from the extended job sheet's NotesJobSheetOrder, not from a template control.
			if (hasNotes)
			{
				var notesWrapperItem = new TemplateWrapperItem("connectnotes", "Notes", "Notes", "fullwidth", "Notes", extendedJobSheet.NotesJobSheetOrder, null, null, null, null, null);
				notesWrapperItem.TemplateText = "";
				notesWrapperItem.ReadOnly = false;
				templateWrapperitemList.Add(notesWrapperItem);
			}

			return templateWrapperitemList;
		}

		/// <summary>
		/// Loads every asset template on the first call and records each control's job sheet label
		/// under its lower-cased control name. The same container is returned afterwards.
		/// </summary>
		AssetsTemplateDataContainer GetAssetTemplateInfo()
		{
			if (m_assetContainer == null)
			{
				m_assetContainer = new AssetsTemplateDataContainer();

				string sql = "SELECT template,xml FROM assettemplates";

				var data = DatabaseSQLite.ExecuteQuery(TSetupBase.Database.SystemDatabase.ConnectionString, sql);

				foreach (DataRow dr in data.Rows)
				{
					string templateName = dr["template"].ToString();
					string templateXML = dr["xml"].ToString();

					var templateXmlDoc = new XmlDocument();
					// Each row's XML is parsed with XmlDocument before loading into a form built
					// on an empty Job, so only labels are extracted.
					templateXmlDoc.LoadXml(templateXML);

					//load the template form
					var assetTemplateForm = new TemplateForm(new Job(), true, null);
					assetTemplateForm.LoadXml(templateXmlDoc, AppStorage.GetAppStorageInstance().ContextManager.CurrentContext, true, false);

					var container = new AssetsTemplateDataContainerItem();
					container.TemplateName = templateName;

					m_assetContainer.AddItem(container);

					foreach (var ctrl in assetTemplateForm.GetAllTemplateControls())
					{
						var controlName = ctrl.Name;
						var labelText = ctrl.LabelTextJobSheet;

						container.Labels.Add(controlName.ToLower(), labelText);
					}
				}
			}

			return m_assetContainer;
		}

		/// <summary>
		/// Builds one field list per named asset template, pairing each control's job sheet label
		/// with its name in page order.
		/// </summary>
		List<ListViewFields> GetAssetTemplateInfo(List<string> assetTemplates)
		{
			var list = new List<ListViewFields>();
			foreach (var assetTemplate in assetTemplates)
			{
				var listViewFields = new ListViewFields();
				list.Add(listViewFields);

				listViewFields.AssetTemplateName = assetTemplate;

				// Reads from the assettemplates table, using its xml column and matching on its
				// template column.
				var templateXML = TemplateList.GetTemplateXMLFromDatabase(assetTemplate, "xml", "template", "assettemplates");

				var assetTemplateForm = new TemplateForm(new Job(), true, null);
				assetTemplateForm.LoadXml(templateXML, AppStorage.GetAppStorageInstance().ContextManager.CurrentContext, true, true);

				foreach (var page in assetTemplateForm.TemplatePages)
				{
					foreach (var ctrl in page.ControlList)
					{
						listViewFields.ListViewDisplayFields.Add(new ListViewDisplayField(ctrl.LabelTextJobSheet, ctrl.Name));
					}
				}
			}

			return list;
		}
	}
}
