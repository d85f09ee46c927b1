/*
 * Builds a job form from template XML on Android: LoadXml reads the template's properties and
 * processing flow, creates a page for each "page" element, may add an attachments list, and then
 * runs the form-load queries. Controls live in each page's ControlList, and most lookups walk the
 * pages and then their controls in order, returning the first match. A query takes values from
 * this form, the parent form or the control that set it off, runs, and fills every control whose
 * source query has the query's name, moving that work to the UI thread when needed. Saving,
 * gathering results and validating also walk all controls, and the chosen outcome decides how
 * strictly controls are validated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Data;
using System.Text;
using System.Drawing;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Content.PM;

using Aldator.Connect.JobLibrary.JobData;
using Aldator.Connect.JobLibrary.JobData.Outcome;
using Aldator.Common;
using Aldator.Common.DataStorage;
using Aldator.Connect.Common;
using Aldator.Connect.JobLibrary.Stock;
using Aldator.Connect.JobLibrary.Stock.StockNotUsed;

namespace Aldator.Connect.JobLibrary.TemplateProcessing
{
    using Activity = Android.App.Activity;

	/// <summary>
	/// Holds the pages and controls of one template and the template-level settings read from its
	/// XML. LoadXml must run before the layout and lookup methods give anything useful, because it
	/// sets the context and fills TemplatePages.
	/// </summary>
	public class TemplateForm
	{
		/// <summary>
		/// When true, PopulateTriggeredControls runs no queries and returns false.
		/// </summary>
		bool m_ignoreValidation = false;
		/// <summary>
		/// Only the constructor assigns this in the shown code, through the private setter.
		/// </summary>
		bool m_isPortrait = true;
		/// <summary>
		/// When false, RunQuery passes resetSavedValue as false to the controls it fills, whatever
		/// the caller asked for.
		/// </summary>
		bool m_enableGUI = false;
		TemplateQueryList m_queries;
		/// <summary>
		/// Set by LoadXml. GetLinearLayout returns null while it is unset, and
		/// IsAttachmentsPageAvailable reads it for the camera check.
		/// </summary>
		Context m_context;
		TemplatePageList m_templatePages = new TemplatePageList();
        /// <summary>
        /// Read only by GetResults. While it is null, camera-enabled edit texts report their own
        /// data instead of a list of attachment file names.
        /// </summary>
        List<Attachment> m_nonJobAttachments;
        /// <summary>
        /// The form that "[name]" placeholders in query SQL are read from. It may be null, in which
        /// case only "&lt;name&gt;" placeholders are filled.
        /// </summary>
        TemplateForm m_parentForm;
        Job m_job;
        JobProcessCollection m_TemplateProcessFlow = new JobProcessCollection();
        string m_subType;
        bool m_usePages;

        string m_templateName = "";
        string m_CColour = "";
        string m_CDisplayForeignRef = "";
        string m_CCreateInPpc = "";
        string m_CDuration = "";
        string m_CTemplateType = "";
        string m_CTermsAndConditions = "";
        /// <summary>
        /// Starts true, so a template with no "active" node counts as active.
        /// </summary>
        bool m_CActive = true;
        string m_CPrinting = "";
        string m_CImages = "";

		public bool IgnoreValidation
		{
			set { m_ignoreValidation = value; }
			get { return m_ignoreValidation; }
		}

		public bool IsPortrait
		{
			private set { m_isPortrait = value; }
			get { return m_isPortrait; }
		}

		public bool EnableGUI
		{
			set { m_enableGUI = value; }
			get { return m_enableGUI; }
		}

		public TemplateQueryList Queries
		{
			set { m_queries = value; }
			get { return m_queries; }
		}

		public TemplatePageList TemplatePages
		{
			set { m_templatePages = value; }
			get { return m_templatePages; }
		}

        public List<Attachment> NonJobAttachments
		{
			set { m_nonJobAttachments = value; }
			get { return m_nonJobAttachments; }
		}

		public TemplateForm ParentForm
		{
            set 
			{ 
				m_parentForm = value; 
			}
			get { return m_parentForm; }
		}

        public Job LoadedJob
		{
			set { m_job = value; }
			get { return m_job; }
		}

		/// <summary>
		/// Starts with an empty query list. The parent form may be null for a top-level form.
		/// </summary>
		public TemplateForm(Job loadedJob,
							bool isPortrait,
							TemplateForm parentForm)
		{
			Queries = new TemplateQueryList();
			IsPortrait = isPortrait;
            LoadedJob = loadedJob;
			ParentForm = parentForm;
		}

		/// <summary>
		/// Inflates the shared template button layout with no parent view and returns the button
		/// found in it by the ID held in AppStorage.
		/// </summary>
		public Button AllocateButton(Context context)
		{
			// Any context inflates (the application's too, when jobs arrive with no activity shown).
			return context.GetSystemService(
				Context.LayoutInflaterService).JavaCast<LayoutInflater>()
				.Inflate(AppStorage.GetAppStorageInstance().TemplateButtonLayoutID,
						null).FindViewById<Button>(AppStorage.GetAppStorageInstance().TemplateButtonID);
		}
		
		/// <summary>
		/// FindTemplateControls matches on the exact type name, so this finds only controls whose
		/// runtime type is TemplateEditText. The first control with an equal GUID wins, and null
		/// means there is no match.
		/// </summary>
		public TemplateEditText FindTemplateEditTextByGUID(string guid)
		{
			foreach(TemplateControl tControl in FindTemplateControls(typeof(TemplateEditText)))
			{
				if(tControl is TemplateEditText)
				{
					TemplateEditText temp = (TemplateEditText)tControl;
					if(temp.GUID == guid)
					{
						return temp;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Because FindTemplateControls matches exact type names, advanced and barcode list views
		/// are not searched here; each has its own lookup below.
		/// </summary>
		public TemplateListView FindTemplateListViewByGUID(string guid)
		{
			foreach(TemplateControl tControl in FindTemplateControls(typeof(TemplateListView)))
			{
				if(tControl is TemplateListView)
				{
					TemplateListView temp = (TemplateListView)tControl;
					if(temp.GUID == guid)
					{
						return temp;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Searches only TemplateAdvancedListView controls and returns the match through the
		/// TemplateListView return type.
		/// </summary>
		public TemplateListView FindAdvancedTemplateListViewByGUID(string guid)
		{
			foreach(TemplateControl tControl in FindTemplateControls(typeof(TemplateAdvancedListView)))
			{
				if(tControl is TemplateAdvancedListView)
				{
					TemplateAdvancedListView temp = (TemplateAdvancedListView)tControl;
					if(temp.GUID == guid)
					{
						return temp;
					}
				}
			}
			return null;
		}

		public TemplateBarcodeListView FindTemplateBarcodeListViewByGUID(string guid)
		{
			foreach(TemplateControl tControl in FindTemplateControls(typeof(TemplateBarcodeListView)))
			{
				if(tControl is TemplateBarcodeListView)
				{
					TemplateBarcodeListView temp = (TemplateBarcodeListView)tControl;
					if(temp.GUID == guid)
					{
						return temp;
					}
				}
			}
			return null;
		}

		public TemplateButton FindTemplateButtonControlByGUID(string guid)
		{
			foreach (TemplateControl tControl in FindTemplateControls(typeof(TemplateButton)))
			{
				if (tControl is TemplateButton)
				{
					TemplateButton temp = (TemplateButton)tControl;
					if (temp.GUID == guid)
					{
						return temp;
					}
				}
			}
			return null;
		}

		public TemplateSignature FindTemplateSignatureControlByGUID(string guid)
		{
			foreach (TemplateControl tControl in FindTemplateControls(typeof(TemplateSignature)))
			{
				if (tControl is TemplateSignature)
				{
					TemplateSignature temp = (TemplateSignature)tControl;
					if (temp.GUID == guid)
					{
						return temp;
					}
				}
			}
			return null;
		}

        /// <summary>
        /// The order matters here. The context is stored first, because the attachments check and
        /// later layout calls use it. The property pass must run before LoadProcessingFlow, since
        /// it creates GlobalXMLCollectionData and stores the processing flow element in it. Pages
        /// must exist before the load queries run, because those queries fill controls found on the
        /// pages.
        /// </summary>
        public void LoadXml(XmlDocument xDoc, Context context, bool useAttachmentsTab, bool isForDisplay = false)
		{
			m_context = context;
			AssignXmlNodesToControls(xDoc.DocumentElement.ChildNodes);
            LoadProcessingFlow(GlobalXMLCollectionData.EProcessingFlow);

			//first we want to load up the template form, therefore targeting the following xml node - 
			//the first xml element should match "template"...
			XmlNode nTemplateForm = null;
			// Walks the document's own child nodes, not the root's children, and takes the first
			// one named "template" in any letter case. Without one, the properties and processing
			// flow are kept but no pages are built.
			foreach(XmlNode xNode in xDoc)
			{
				if(xNode.Name.ToLower() == "template")
				{
					nTemplateForm = xNode;
					break;
				}
			}
			if(nTemplateForm == null)
			{
				return;
			}
			
			// Only a direct child named "pages" is searched. If it is missing, the method returns
			// early, so no attachments page is added and no load queries run.
			XmlNode nPages = XMLFuncs.FindNodeNonRecursive("pages", nTemplateForm);
			if(nPages == null)
			{
				return;
			}
			
			//now we retrieve all the available pages within this template...
            for (int iPageCounter = 0; iPageCounter < nPages.ChildNodes.Count; iPageCounter++)
			{
                XmlNode nPage = nPages.ChildNodes[iPageCounter];
				// Nodes not named "page" are skipped. The page counter still counts them, so
				// IsFirstPage is true only when the very first child node is a page.
				if (nPage.Name.ToLower() == "page")
				{
					// The page is loaded before it is added, so a page that throws while loading
					// is never added to TemplatePages.
					TemplatePage page = new TemplatePage(this);
					page.LoadXml(nPage, context, isForDisplay); //we now pass a new template page line to fill up with data...						
					page.IsFirstPage = (iPageCounter == 0);

					TemplatePages.Add(page);
				}
			}

			if(useAttachmentsTab)
			{
				LoadAttachmentsPage(context, isForDisplay);
			}			

            RunLoadQueries();
		}

		/// <summary>
		/// With UsePages on and at least one page loaded, the attachments list is appended to the
		/// last page. Otherwise a new page titled "Attachments" is added at the end. The list reads
		/// its settings from the attachments element stored during the property pass.
		/// </summary>
		private void LoadAttachmentsPage(Context context, bool isForDisplay)
		{
			if(IsAttachmentsPageAvailable())//This part is to add the Attachments Tab
			{
				TemplatePage attachmentsPage = null;
				
				if(UsePages && TemplatePages.Count > 0)
				{
					attachmentsPage = TemplatePages[TemplatePages.Count - 1];
				}

				if(attachmentsPage == null)
				{
					attachmentsPage = new TemplatePage(this);
				    attachmentsPage.Text = "Attachments";
				    attachmentsPage.Context = context;
				    TemplatePages.Add(attachmentsPage);
				}
				
                TemplateAttachmentsListView tAttachmentsLv = new TemplateAttachmentsListView(attachmentsPage);
				tAttachmentsLv.HandHeldEditMode = EHandHeldEditMode.optional;
				tAttachmentsLv.LoadXML(GlobalXMLCollectionData.EAttachments, context, isForDisplay);
				attachmentsPage.ControlList.Add(tAttachmentsLv);
			}
		}

		/// <summary>
		/// Looks up the template by the name read from XML. An attachment entry named "ignore", in
		/// any letter case, turns the page off; more than one such entry makes SingleOrDefault
		/// throw. When the only entry is "jpg", the page needs a camera on the device and an
		/// activity that is not disposed. Every other case, including no entries at all, allows the
		/// page.
		/// </summary>
		private bool IsAttachmentsPageAvailable()
        {
			Template template = TemplateList.GetTemplate(CTemplateName);
			if(template == null)
			{
				return false;
			}
			else if(template.Attachments.SingleOrDefault(i => i.Name.ToLower() == "ignore") != null)
			{
				return false;
			}
			else if(template.Attachments.Count == 1 && template.Attachments[0].Name == "jpg")
			{
				if((m_context is Activity) && AndroidSystemFuncs.IsActivityDisposed((Activity)m_context))
				{
					return false;
				}
				return m_context.PackageManager.HasSystemFeature(PackageManager.FeatureCamera);
			}
			return true;
		}


		/// <summary>
		/// Returns the first outcome combo box found by FindTemplateControl, or null when the
		/// template has none.
		/// </summary>
		public TemplateOutcomeComboBox GetOutcomeComboBox()
		{
			TemplateControl tControl = FindTemplateControl(typeof(TemplateOutcomeComboBox));
			if(tControl == null)
			{
				return null;
			}
			return (TemplateOutcomeComboBox)tControl;
		}
				
		public OutcomeData GetSelectedOutcome()
		{
			TemplateOutcomeComboBox tOutcomeCB = GetOutcomeComboBox();
			if(tOutcomeCB == null)
			{
				return null;
			}
			return tOutcomeCB.GetSelectedOutcomeData();
		}

        public JobProcessCollection TemplateProcessFlow
		{
			set { m_TemplateProcessFlow = value; }
			get { return m_TemplateProcessFlow; }
		}
        

		/// <summary>
		/// Each child node of the processing flow element becomes a JobProcess whose Index is its
		/// position, starting at 0. A null element leaves the flow empty.
		/// </summary>
		private void LoadProcessingFlow(XmlElement eProcessingFlow)
		{
			try
			{
                if (eProcessingFlow != null)
                {
                    int iProcessFlowIndex = 0;
					foreach (XmlNode nProcess in eProcessingFlow.ChildNodes)
					{
                        // The item is added before its XML is read, so an item that throws stays
                        // in the collection half-loaded, and the rest are skipped once the catch
                        // below sends its alert.
                        JobProcess flowItem = new JobProcess();
                        flowItem.Index = iProcessFlowIndex;
                        iProcessFlowIndex++;
						TemplateProcessFlow.Add(flowItem);
						flowItem.LoadXML(nProcess);
					}
                }
			}
			catch (Exception e)
			{
				AlertHandler.SendAlert(5271, "An error occurred loading the processing flow", e, AlertType.High);
			}
		}

		#region "Variables"

		/// <summary>
		/// Set from the "name" node and used to look up the template for the attachments check and
		/// in the load-query alert text.
		/// </summary>
		public string CTemplateName
		{
			set { m_templateName = value; }
			get { return m_templateName; }
		}
		public string CColour
		{
			private set { m_CColour = value; }
			get { return m_CColour; }
		}
		public string CDisplayForeignRef
		{
			private set { m_CDisplayForeignRef = value; }
			get { return m_CDisplayForeignRef; }
		}
		public string CCreateInPpc
		{
			private set { m_CCreateInPpc = value; }
			get { return m_CCreateInPpc; }
		}
        public string SubType
		{
			private set { m_subType = value; }
			get { return m_subType; }
		}
		public string CDuration
		{
			private set { m_CDuration = value; }
			get { return m_CDuration; }
		}
        /// <summary>
        /// Set only from the "usepages" node; it stays false when that node is absent. It decides
        /// between one layout per page and a single stacked layout.
        /// </summary>
        public bool UsePages
		{
			private set { m_usePages = value; }
			get { return m_usePages; }
		}
		public string CTemplateType
		{
			private set { m_CTemplateType = value; }
			get { return m_CTemplateType; }
		}
		public string CTermsAndConditions
		{
			private set { m_CTermsAndConditions = value; }
			get { return m_CTermsAndConditions; }
		}
		public bool CActive
		{
			private set { m_CActive = value; }
			get { return m_CActive; }
		}
		public string CPrinting
		{
			private set { m_CPrinting = value; }
			get { return m_CPrinting; }
		}
		public string CImages
		{
			private set { m_CImages = value; }
			get { return m_CImages; }
		}

		#endregion

        /// <summary>
        /// Holds the raw XML elements that later steps read: the processing flow, outcomes, pages
        /// and attachments. AssignXmlNodesToControls replaces it on every call.
        /// </summary>
        private GlobalXmlCollection m_globalXMLCollection;
        public GlobalXmlCollection GlobalXMLCollectionData
		{
			set { m_globalXMLCollection = value; }
			get { return m_globalXMLCollection; }
		}
		
		/// <summary>
		/// Maps each child of the root element onto a property by exact, case-sensitive name. Each
		/// child is cast to XmlElement. Any exception ends the loop, leaving later nodes unread,
		/// and sends one high-priority alert.
		/// </summary>
		private void AssignXmlNodesToControls(XmlNodeList childNodes)
		{
			try
			{
                GlobalXMLCollectionData = new GlobalXmlCollection();
				foreach (XmlElement node in childNodes)
				{
					switch (node.Name)
					{
						case "name":
							CTemplateName = node.InnerText;
							break;
						case "colour":
							CColour = node.InnerText;
							break;
						case "displayforeignref":
							CDisplayForeignRef = node.InnerText;
							break;
						case "createinppc":
							CCreateInPpc = node.InnerText;
							break;
                        case "subtype":
                            SubType = node.InnerText;
							break;
						case "duration":
							CDuration = node.InnerText;
							break;
						//Pages property is only to be used when forcing a template to have pages
						case "usepages":
							// The second argument is passed as false here and as true for
							// "active", matching each field's starting value.
							UsePages = TConverting.ToBoolean(node.InnerText, false);//Stored as a template property, and will be loaded into TemplateForm.cs
							break;
                        case "processingflow":
                            GlobalXMLCollectionData.EProcessingFlow = node;
							break;
						case "outcomes":
                            GlobalXMLCollectionData.EOutcomes = node;
							break;
						case "templatetype":
							CTemplateType = node.InnerText;
							break;
						case "termsandconditions":
							CTermsAndConditions = node.InnerText;
							break;
						case "active":
							CActive = TConverting.ToBoolean(node.InnerText, true);
							break;
						case "printing":
							CPrinting = node.InnerText;
							break;
						case "images":
							CImages = node.InnerText;
							break;
                        case "pages":
                            GlobalXMLCollectionData.ELoadPage = node;
                            break;
						case "attachments":
						    GlobalXMLCollectionData.EAttachments = node;
							break;
						// These names are known but need no handling here; they are listed so they
						// do not reach the unknown-node branch below.
						case "forecolour":
							break;
						case "backcolour":
							break;
						case "allowdecline":
						    break;
						case "hasnotes":
						    break;
						case "extendedjobsheet":
						case "extendedjs":
						    break;
						// An unknown node does not stop loading. Beta builds raise a low alert,
						// and other builds only write a debug log entry.
						default:
							string message = "Unknown xml node in template: [" + node.Name + "]";
							if (TSetupBase.GeneralInfo.IsBetaVersion)
							{
								AlertHandler.SendAlert(4388, message, AlertType.Low);
							}
							else
							{
								Log.WriteLog(message, ELogType.Debug);
							}
						    break;
					}
				}
			}
			catch (Exception ex)
			{
				AlertHandler.SendAlert(5463, "An error occured when assigning template xml nodes to the controls", ex, AlertType.High);
			}
		}

		#region "Getting Linear Layout for GUI"

		/// <summary>
		/// Returns null before LoadXml has set a context, and also when building the layouts
		/// throws, after sending an alert.
		/// </summary>
		public List<LinearLayoutAndTitle> GetLinearLayout()
		{
			if(m_context == null)
			{
				return null;
			}
			
			List<LinearLayoutAndTitle> tlLayouts = null;

			try
			{
				if(UsePages)
				{
					tlLayouts = GetLinearLayoutPages();
				}
				else
				{
					tlLayouts = GetLinearLayoutOnePage();
				}
			}
			catch(Exception ex)
			{
				AlertHandler.SendAlert(5879, "A problem occurred getting the linear layout for a template form", ex, AlertType.Medium);
			}
			return tlLayouts;
		}

		/// <summary>
		/// Builds one vertical layout with a null title. Each page's layout goes into it in page
		/// order, followed by a black separator, and pages that return no layout are left out.
		/// </summary>
		private List<LinearLayoutAndTitle> GetLinearLayoutOnePage()
		{
			List<LinearLayoutAndTitle> tlLayouts = new List<LinearLayoutAndTitle>();
			LinearLayout linearLayout = new LinearLayout(m_context);

			LinearLayoutAndTitle tLayout = new LinearLayoutAndTitle();
			tLayout.LLayout = linearLayout;
			tLayout.Title = null;
			tlLayouts.Add(tLayout);

			linearLayout.Orientation = Orientation.Vertical;
			foreach(TemplatePage page in TemplatePages)
			{
				LinearLayout childLayout = page.GetLinearLayout(false);
				if(childLayout != null)
				{
					childLayout.AddView(VIEWFuncs.GetSeperator(m_context, Android.Graphics.Color.Black));
					linearLayout.AddView(childLayout);
				}
			}
			
			return tlLayouts;
		}

		/// <summary>
		/// Builds one titled entry for each page that returns a layout. The page's Text becomes the
		/// title, so the attachments page added by LoadXml appears as "Attachments".
		/// </summary>
		private List<LinearLayoutAndTitle> GetLinearLayoutPages()
		{
			List<LinearLayoutAndTitle> tlLayouts = new List<LinearLayoutAndTitle>();
			foreach(TemplatePage page in TemplatePages)
			{
				LinearLayout childLayout = page.GetLinearLayout(true);
				if(childLayout != null)
				{
					LinearLayout linearLayout = new LinearLayout(m_context);

					LinearLayoutAndTitle tLayout = new LinearLayoutAndTitle();
					tLayout.LLayout = linearLayout;
					tLayout.Title = page.Text;
					tlLayouts.Add(tLayout);					

					linearLayout.Orientation = Orientation.Vertical;
					linearLayout.AddView(childLayout);					
				}
			}
			return tlLayouts;
		}

		#endregion

		/// <summary>
		/// Runs only queries marked to run at form load that also have HandHeldRun set. Each gets
		/// an empty trigger value and a null context, so RunQuery updates the controls at once on
		/// the calling thread. An exception stops the remaining queries and sends one alert naming
		/// the template.
		/// </summary>
		private void RunLoadQueries()
		{
			try
			{
				foreach(TemplateQuery tQuery in Queries)
				{
					if(tQuery.RunTime == TemplateQueryRunTime.FormLoad && tQuery.HandHeldRun)
					{
						RunQuery(tQuery, "", false, true, false, null);
					}
				}  
			}
			catch(Exception ex)
			{
				AlertHandler.SendAlert(5498, "A problem occurred running the form load queries for template [" + CTemplateName + "]", ex, AlertType.High);
			}
		}

		/// <summary>
		/// Returns whether the query gave at least one row. It returns false without running the
		/// query when no control takes its results, and false when the query returns null.
		/// </summary>
		public bool RunQuery(TemplateQuery query,
							 string trigerringControlValue,
							 bool resetSavedValue,
							 bool wasInitialQuery,
							 bool wasQueryFromGUIClick,
							 Context context)
		{
			Dictionary<string, string> dDataToPass = GetQueryData(query, trigerringControlValue);
			List<TemplateControl> controlsToPopulate = FindTemplateControlsPopulatedByQuery(query.QueryName);
            if ((controlsToPopulate == null) || (controlsToPopulate.Count == 0))
			{
				return false;
			}

			DataTable dt = query.Run(dDataToPass, wasQueryFromGUIClick);
			if(dt == null)
			{
				return false;
			}
            bool bRecordsFound = dt.Rows.Count > 0;
			if(!EnableGUI)
			{
				resetSavedValue = false;
			}

			if(dt != null)
			{
				// Controls are updated straight away on the main thread, or when no context was
				// given. Otherwise the context is cast to Activity and the update is posted to its
				// UI thread. In that case the method returns before the controls change, and an
				// error in the posted work is only alerted.
				if(Looper.MainLooper.Thread == Java.Lang.Thread.CurrentThread() || context == null)
				{
					UpdateControlsWithResult(dt, controlsToPopulate, resetSavedValue, wasInitialQuery, query.TriggerControl);
					return bRecordsFound;
				}
				
				((Activity)context).RunOnUiThread(() => 
				{
					try
					{
						UpdateControlsWithResult(dt, controlsToPopulate, resetSavedValue, wasInitialQuery, query.TriggerControl);
					}
					catch(Exception ex)
					{
						AlertHandler.SendAlert(6951, "A problem occurred in the UI delegate in RunQuery", ex, AlertType.Medium);
					}
					return;
				});
			}
			else
			{
				Log.WriteLog("Could not populate controls from TemplateQuery [" + query.QueryName + "] as it returned null", ELogType.Error);
			}
			return bRecordsFound;
		}


        private void UpdateControlsWithResult(DataTable dt,
                                              List<TemplateControl> controlsToPopulate,
											  bool resetSavedValue,
											  bool wasInitialQuery,
											  string triggerControl)
		{
			foreach(TemplateControl controlToPopulate in controlsToPopulate)
			{
				controlToPopulate.LoadQueryData(dt, resetSavedValue, wasInitialQuery, triggerControl);
			}
		}

		/// <summary>
		/// Placeholders in "&lt;name&gt;" form are read from this form and those in "[name]" form
		/// from the parent form. When the same name appears in both, this form's value is kept. For
		/// example, SQL holding "&lt;Town&gt;" and "[Town]" passes only this form's Town value.
		/// </summary>
		private Dictionary<string, string> GetQueryData(TemplateQuery query, string trigerringControlValue)
		{
			Dictionary<string, string> dControlsAndValues = GetControlValuesForQuery(GetRequiredControlNamesForQuery(query, "<", ">"), query, trigerringControlValue, this);
			if(ParentForm != null)
			{
				foreach(KeyValuePair<string, string> kvp in GetControlValuesForQuery(GetRequiredControlNamesForQuery(query, "[", "]"), query, trigerringControlValue, ParentForm).ToList())
				{
					if(!dControlsAndValues.ContainsKey(kvp.Key))
					{
						dControlsAndValues.Add(kvp.Key, kvp.Value);
					}
				}
			}
			
			return dControlsAndValues;
		}

		/// <summary>
		/// The first value for a name wins, and later repeats are skipped. The query's trigger
		/// control takes the value passed in rather than its stored one, and "userid" in any letter
		/// case takes the current user's ID. A name with no matching control becomes an empty
		/// string and is logged at debug level.
		/// </summary>
		private static Dictionary<string, string> GetControlValuesForQuery(List<string> controlNames,
																		   TemplateQuery query,
																		   string trigerringControlValue,
																		   TemplateForm tForm)
		{
			Dictionary<string, string> dControlsAndValues = new Dictionary<string, string>();
			foreach(string controlName in controlNames)
			{
				if(dControlsAndValues.ContainsKey(controlName))
				{
					continue;
				}
				if(query.TriggerControl == controlName)
				{
					dControlsAndValues.Add(controlName, trigerringControlValue);
					continue;
				}
				else if(controlName.ToLower() == "userid")
				{
					dControlsAndValues.Add(controlName, TSetupBase.User.UserID);
					continue;
				}
				
				TemplateControl tCtrl = tForm.FindTemplateControlOfGivenName(controlName);
				if(tCtrl == null)
				{
					Log.WriteLog("Could not find control of name [" + controlName + "] when running a template query.", ELogType.Debug);
					dControlsAndValues.Add(controlName, "");
				}
				else
				{
					if(!dControlsAndValues.ContainsKey(controlName))
					{
						dControlsAndValues.Add(controlName, tCtrl.GetCurrentData(false));
					}
				}
			}
			return dControlsAndValues;
		}

		/// <summary>
		/// Pairs each start delimiter with the first end delimiter after it. For example,
		/// "a=&lt;Street&gt; and b=&lt;Town&gt;" gives "Street" and "Town". The text between each pair
		/// is taken as a control name unless it is empty or holds a space, as TemplateQuery reads the
		/// names, so a comparison such as "a &lt; 5" or "a &lt;&gt; b" gives none.
		/// </summary>
		private List<string> GetRequiredControlNamesForQuery(TemplateQuery query, string startChar, string endChar)
        {

			List<string> controlNames = new List<string>();
			string querySQL = query.QuerySQL;
            List<int> indStart = TextFuncs.GetIndicesOfStringWithinString(querySQL, startChar);
            List<int> indEnd = TextFuncs.GetIndicesOfStringWithinString(querySQL, endChar);
			for(int index = 0; index < indStart.Count; index++)
			{
				int startInd = indStart[index];
				// List.Find returns 0 when no end index is greater, and 0 is never greater than
				// startInd, so an unclosed delimiter gives an empty name. For example, "a <b"
				// gives start 2, no later end, so nothing is added.
				int endInd = indEnd.Find(e => e > startInd);
				// The substring skips one character after the start, which fits the
				// single-character delimiters that GetQueryData passes.
				string controlData = endInd > startInd ? querySQL.Substring(startInd + 1, endInd - startInd - 1) : "";
				if(controlData != "" && !controlData.Contains(" "))
				{
					controlNames.Add(controlData);
				}
			}	
			return controlNames;
		}

		public Button GetTasksButton()
		{
			TemplateControl tControl = FindTemplateControl(typeof(TemplateTasks));
			if(tControl != null)
			{
				return ((TemplateTasks)tControl).TasksButton;
			}
			return null;
		}

		/// <summary>
		/// Returns null both when there is no customer control and when that control is set not to
		/// show its button.
		/// </summary>
		public Button GetCustomersButton()
		{
			TemplateControl tControl = FindTemplateControl(typeof(TemplateCustomer));
			if(tControl != null)
			{
				TemplateCustomer tCustomer = (TemplateCustomer)tControl;
				if(tCustomer.DisplayButton)
				{
					return tCustomer.CustomerButton;
				}
				return null;
			}
			return null;
		}

		public Button GetAssetsButton()
		{
			TemplateControl tControl = FindTemplateControl(typeof(TemplateAssets));
			if(tControl != null)
			{
				return ((TemplateAssets)tControl).AssetsButton;
			}
			return null;
		}

        public LinearLayout GetAttachmentsLLayout()
        {
			TemplateControl tControl = FindTemplateControl(typeof(TemplateAttachmentsListView));
			if(tControl != null)
			{
				return ((TemplateAttachmentsListView)tControl).LLayout;
			}
			return null;
        }

		public ImageView GetAttachmentsImageView()
		{
			TemplateControl tControl = FindTemplateControl(typeof(TemplateAttachmentsListView));
			if(tControl != null)
			{
				return ((TemplateAttachmentsListView)tControl).ImageView;
			}
			return null;
		}

		public Button GetTaskSurveyButton()
		{
			TemplateControl tControl = FindTemplateControl(typeof(TemplateTaskSurvey));
			if(tControl != null)
			{
				return ((TemplateTaskSurvey)tControl).TasksSurveyButton;
			}
			return null;
		}

		public Button GetClearAlertsButton()
		{
			TemplateControl tControl = FindTemplateControl(typeof(TemplateClearAlerts));
			if(tControl != null)
			{
				return ((TemplateClearAlerts)tControl).AlertsButton;
			}
			return null;
		}

		public Button GetRunningLateButton()
		{
			TemplateControl tControl = FindTemplateControl(typeof(TemplateRunningLate));
			if(tControl != null)
			{
				return ((TemplateRunningLate)tControl).RunningLateButton;
			}
			return null;
		}

		public Button GetDynamicControlButton()
		{
			TemplateControl tControl = FindTemplateControl(typeof(TemplateDynamicData));
			if(tControl != null)
			{
				return ((TemplateDynamicData)tControl).DynamicDataButton;
			}
			return null;
		}

		public Button GetOOPartsControlButton()
		{
			TemplateControl tControl = FindTemplateControl(typeof(TemplateOOParts));
			if (tControl != null)
			{
				return ((TemplateOOParts)tControl).OOPartsButton;
			}
			return null;
		}

		public Button GetPartsButton()
		{
			TemplateControl tControl = FindTemplateControl(typeof(TemplateParts));
			if(tControl != null)
			{
				return ((TemplateParts)tControl).PartsButton;
			}
			return null;
		}

		/// <summary>
		/// Only controls whose type name is exactly TemplateListView are checked, and those
		/// allowing a single item are returned in page order.
		/// </summary>
		public List<TemplateListView> GetOneItemListViews()
		{
			List<TemplateControl> tControls = FindTemplateControls(typeof(TemplateListView));
			List<TemplateListView> tlListViews = new List<TemplateListView>();
			foreach(TemplateListView tControl in tControls)
			{
				if(tControl.OnlyAllowOneItem)
				{
					tlListViews.Add(tControl);
				}
			}
			return tlListViews;
		}

		/// <summary>
		/// Collects the button of every plain list view in page order. Advanced and barcode list
		/// views have their own collectors below.
		/// </summary>
		public List<Button> GetListViewButtons()
		{  
			List<Button> tlButtons = new List<Button>();
			foreach(TemplateControl tControl in FindTemplateControls(typeof(TemplateListView)))
			{
				if(tControl != null)
				{
					tlButtons.Add(((TemplateListView)tControl).ButtonInstance);
				}
			}
			return tlButtons;
		}
		
		public List<Button> GetAdvancedListViewButtons()
		{  
			List<Button> tlButtons = new List<Button>();
			foreach(TemplateControl tControl in FindTemplateControls(typeof(TemplateAdvancedListView)))
			{
				if(tControl != null)
				{
					tlButtons.Add(((TemplateAdvancedListView)tControl).ButtonInstance);
				}
			}
			return tlButtons;
		}

		public List<Button> GetSignatureControlButtons()
		{
			List<Button> tlButtons = new List<Button>();
			foreach (TemplateControl tControl in FindTemplateControls(typeof(TemplateSignature)))
			{
				if (tControl != null)
				{
					tlButtons.Add(((TemplateSignature)tControl).SignaturesButton);
				}
			}
			return tlButtons;
		}

		public List<Button> GetTemplateButtons()
		{
			List<Button> tlButtons = new List<Button>();
			foreach (TemplateControl tControl in FindTemplateControls(typeof(TemplateButton)))
			{
				if (tControl != null)
				{
					tlButtons.Add(((TemplateButton)tControl).Button);
				}
			}
			return tlButtons;
		}

		/// <summary>
		/// Uses the first GIS control found, or returns null when the form has none.
		/// </summary>
		public Button GetGISButton()
		{
			Button gisButton = null;
			TemplateControl tControl = FindTemplateControl(typeof(TemplateGIS));
			if (tControl != null)
			{
				gisButton = ((TemplateGIS)tControl).Button;
			}
			return gisButton;
		}

		public List<Button> GetBarcodeListViewButtons()
		{  
			List<Button> tlButtons = new List<Button>();
			foreach(TemplateControl tControl in FindTemplateControls(typeof(TemplateBarcodeListView)))
			{
				if(tControl != null)
				{
					tlButtons.Add(((TemplateBarcodeListView)tControl).ButtonInstance);
				}
			}
			return tlButtons;
		}
  	//  
		// Loading Job XML
		//  
		
		public void LoadJobXML(XmlNode nDataField, string controlType,
			ESimpleTemplateControlDataFormat dataFormat)
		{
			// Matches on the control's Type string from the template together with the node name,
			// both without regard to letter case.
			TemplateControl tControl = FindTemplateControl(controlType, nDataField.Name);
 
			if (tControl != null)
			{
				// Data in XML format is not applied here at all.
				if (dataFormat != ESimpleTemplateControlDataFormat.XML)
				{
					XmlNode nodeUserModifiedData = XMLFuncs.FindAttribute("userChangedData", nDataField);

					if (nodeUserModifiedData != null)
					{
						tControl.HasUserModifiedData = TConverting.ToBoolean(nodeUserModifiedData.InnerText);
					}

					// A saved value is applied only when the user changed it or the control has no
					// source query, so a query-fed control the user never touched keeps its query
					// result. A null source query does not equal the empty string, so such a
					// control is applied only when user-modified. Applying the value runs the
					// queries it triggers at once, with a null context.
					if(tControl.HasUserModifiedData == true || tControl.CSourceQuery == "")
					{
						tControl.Value = nDataField.InnerText;
						PopulateTriggeredControls(tControl, tControl.Value, true, false, null);
					}
				}
			}
			else
			{
				AlertHandler.SendAlert(5447, "Could not find template control of type [" + controlType + "] and of name [" + nDataField.Name + "] when loading job xml", AlertType.High);
			}
		}

        /// <summary>
        /// Runs every query triggered by the control's name and returns true if any of them found
        /// rows. All queries still run after one finds rows, each with resetSavedValue true, which
        /// RunQuery forces to false while EnableGUI is off.
        /// </summary>
        public bool PopulateTriggeredControls(TemplateControl tControl, 
                                              string value,
											  bool wasInitialQuery,
											  bool wasQueryFromGUIClick,
											  Context context)
		{
			bool bRecordsFound = false;
			if(IgnoreValidation == false)
			{
				//first we determine if this tControl has queries that this sets off when it changes...
				List<TemplateQuery> queries = Queries.GetByTriggeringControlName(tControl.Name);
				if(queries != null)
				{
					foreach(TemplateQuery tQuery in queries)
					{
						bool bFound = RunQuery(tQuery, value, true, wasInitialQuery, wasQueryFromGUIClick, context);
						if(!bRecordsFound)
						{
							bRecordsFound = bFound;
						}
					}
				}
			}
			return bRecordsFound;
		}

        /// <summary>
        /// A "hidealerts" node goes to the clear-alerts control. Separately, any node whose
        /// lowercased name matches a dynamic data control is loaded into that control, so both
        /// steps can apply to one node.
        /// </summary>
        internal void LoadCustomControlJobXML(XmlElement nDataField, string controlType, XmlElement nData)
        {
            if (nDataField.Name.ToLower() == "hidealerts")
            {
                TemplateClearAlerts tAlerts = (TemplateClearAlerts)FindTemplateControl(typeof(TemplateClearAlerts));
                tAlerts.LoadJobXML(nDataField, nData);
            }

            //below is specific dynamic templating...
            TemplateControl tControl = FindTemplateControlOfGivenName(nDataField.Name.ToLower());
            if (tControl != null)
            {
                if (tControl is TemplateDynamicData)
                {
                    ((TemplateDynamicData)tControl).LoadJobXML(nDataField);
                }
            }
        }

		/// <summary>
		/// Passes -1 as the job ID.
		/// </summary>
		public void SetControlValueFromText(string controlName, 
                                            string valueToSet,
                                            bool disableHHEditMode)
		{
            SetControlValueFromText(controlName, valueToSet, disableHHEditMode, -1);
		}

		/// <summary>
		/// A name with no control is ignored. A signature control loads the text as non-job data
		/// with the job ID. Any other control has its Value set, and is then made read-only on the
		/// handheld when asked. Exceptions are alerted with the control name and value.
		/// </summary>
		public void SetControlValueFromText(string controlName,
											string valueToSet,
											bool disableHHEditMode,
			                                int jobID)
        {
            try
            {
                TemplateControl tControl = FindTemplateControlOfGivenName(controlName);
                if (tControl != null)
                {
                    if(tControl is TemplateSignature)
					{
				    	((TemplateSignature)tControl).LoadNonJobString(valueToSet, jobID);
				    }
				    else
				    {
						tControl.Value = valueToSet;
						
				        if (disableHHEditMode)
				        {
				            tControl.HandHeldEditMode = EHandHeldEditMode.disabled;
				        }
				    }
				}
			}
			catch (Exception e) 
			{
				AlertHandler.SendAlert(5465,
									   "A problem occurred setting the value of control [" + controlName + "] to [" + valueToSet + "]",
									   e, AlertType.High);
			}
		}

		//
		// Saving Job XML...
		//

		public void SaveJobXML(ref XmlElement eJobData, XmlDocument xDoc, bool jobDone, Job job)
		{
			foreach (TemplatePage page in TemplatePages)
			{
				foreach (TemplateControl control in page.ControlList)
				{
					// List views, tasks, outcome, assets, barcode lists, customer and GIS controls
					// are not written here; the outcome has its own step in SaveOutcome.
					if (!(control is TemplateListView) &&
						!(control is TemplateTasks) &&

						(!(control is TemplateOutcomeComboBox) &&
						!(control is TemplateAssets)) &&
						!(control is TemplateBarcodeListView) &&
						!(control is TemplateCustomer) &&
						!(control is TemplateGIS))
					{
						// A camera-enabled edit text is given the job before saving.
						if(control is TemplateEditText && ((TemplateEditText)control).AllowCamera)
						{
							control.Job = job;
						}
						control.SaveJobXML(ref eJobData, xDoc, jobDone);
					}
				}
			}
		}
		
        /// <summary>
        /// Writes only the first outcome combo box found, in page order, passing false as jobDone,
        /// and then leaves both loops.
        /// </summary>
        public void SaveOutcome(ref XmlElement eJobData, XmlDocument xDoc)
		{
			bool bDone = false;
			foreach(TemplatePage page in TemplatePages)
			{
				foreach(TemplateControl tControl in page.ControlList)
				{
					if (tControl is TemplateOutcomeComboBox)
					{
						//second we save the outcome...
						tControl.SaveJobXML(ref eJobData, xDoc, false);
						bDone = true;
						break;
					}
				}
				if(bDone)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Compares type names without regard to letter case instead of testing the type itself, so
		/// derived types do not match their base. Searching for TemplateListView does not return
		/// TemplateAdvancedListView controls.
		/// </summary>
		public List<TemplateControl> FindTemplateControls(Type type)
		{
			List<TemplateControl> tlControlList = new List<TemplateControl>();
			foreach (TemplatePage page in TemplatePages)
			{
				foreach (TemplateControl tControl in page.ControlList)
				{
					if(tControl.GetType().Name.ToLower() == type.Name.ToLower())
					{
						tlControlList.Add(tControl);
					}
				}
			}
			return tlControlList;
		}

        /// <summary>
        /// Flattens all controls into one new list, page by page in control order.
        /// </summary>
        public List<TemplateControl> GetAllTemplateControls()
        {
            List<TemplateControl> tlControlList = new List<TemplateControl>();
            foreach (TemplatePage page in TemplatePages)
            {
                foreach (TemplateControl tControl in page.ControlList)
                {
                    tlControlList.Add(tControl);
                }
            }
            return tlControlList;
        }

		public void EnableControls()
		{
			//simply enables of disables controls based on whether data selected woould cascade down to be non null...
			foreach (TemplatePage page in TemplatePages)
			{
				foreach (TemplateControl tControl in page.ControlList)
				{
					tControl.EnableControl();
				}
			}
		}

		/// <summary>
		/// Returns the first page's match. Matching is left to TemplatePage.FindTemplateControl.
		/// </summary>
		public TemplateControl FindTemplateControl(Type type)
		{
			TemplateControl tControl = null;
			foreach (TemplatePage page in TemplatePages)
			{
				tControl = page.FindTemplateControl(type);
				if(tControl != null)
				{
					break;
				}
			}
			
			return tControl;
		}

		/// <summary>
		/// True when any query's target controls include one with the same name; this name
		/// comparison is case-sensitive. It rescans every control on every page once per query.
		/// </summary>
		public bool IsRunTimeQueryPresentForControl(TemplateControl ctrl)
		{
            if (Queries == null)
            {
                return false;
            }

			foreach (TemplateQuery tQuery in Queries)
			{
				if((from c in FindTemplateControlsPopulatedByQuery(tQuery.QueryName)
				    select c.Name).Contains(ctrl.Name))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Matches each control's source query name to the query name without regard to letter
		/// case; controls with a null source query are skipped.
		/// </summary>
		public List<TemplateControl> FindTemplateControlsPopulatedByQuery(string queryName)
		{
			List<TemplateControl> tTControlList = new List<TemplateControl>();
			foreach (TemplatePage page in TemplatePages)
			{
				foreach (TemplateControl tControl in page.ControlList)
				{
					if(tControl.CSourceQuery != null && tControl.CSourceQuery.ToLower() == queryName.ToLower())
					{
						tTControlList.Add(tControl);
					}
				}
			}
			return tTControlList;
		}

        /// <summary>
        /// Compares names without regard to letter case and returns the first match in page order,
        /// so a later control with the same name is never found.
        /// </summary>
        public TemplateControl FindTemplateControlOfGivenName(string name)
        {
            foreach (TemplatePage page in TemplatePages)
            {
                foreach (TemplateControl tControl in page.ControlList)
                {
                    if(tControl.Name.ToLower()== name.ToLower())
                    {
                        return tControl;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Passing an empty name makes the lookup below return the first control of the given Type
        /// string.
        /// </summary>
        public TemplateControl FindTemplateControl(string connectType)
        {
            return FindTemplateControl(connectType, "");
        }

        /// <summary>
        /// Matches on the template's Type string, not the .NET type. An empty name accepts the
        /// first control of that type.
        /// </summary>
        public TemplateControl FindTemplateControl(string connectType, string name)
		{
			foreach (TemplatePage page in TemplatePages)
			{
				foreach (TemplateControl tControl in page.ControlList)
				{
                    if (tControl.Type.ToLower() == connectType.ToLower())
                    {
                        if (name == "")
                        {
                            return tControl;
                        }
                        else if (tControl.Name.ToLower() == name.ToLower())
                        {
                            return tControl;
                        }
                    }
				}
			}
			return null;
		}

		#region "Results"

		/// <summary>
		/// Gathers results from every control in page order, and SaveConnectContext is called on
		/// each one. A camera-enabled edit text gives one result holding its attachment file names
		/// whenever NonJobAttachments is set, even when none belong to it.
		/// </summary>
		public List<TemplateResults> GetResults()
		{
			List<TemplateResults> tlResults = new List<TemplateResults>();
			bool bIsSpecialCase;
			List<TemplateResults> tlTemp = new List<TemplateResults>();
			foreach (TemplatePage page in TemplatePages)
			{
				foreach (TemplateControl templateControl in page.ControlList)
				{
					bIsSpecialCase = false;
					if(templateControl is TemplateEditText)
					{
						TemplateEditText temp = (TemplateEditText)templateControl;
						if(temp.AllowCamera && NonJobAttachments != null)
						{
							List<Attachment> list = (from a in NonJobAttachments
								where a.ParentItem == temp.Name
								select a).ToList();
							tlTemp = PutAttachmentsAsCSV(list, temp.Name, temp.Type);
							bIsSpecialCase = true;
						}
					}

					if(!bIsSpecialCase)
					{
						tlTemp = templateControl.GetSelectedDataForControls();
					}
					templateControl.SaveConnectContext();
					tlResults.AddRange(tlTemp);
				}
			}
			return tlResults;
		}

        /// <summary>
        /// Joins file names with commas and no comma after the last one. For example, files a.jpg
        /// and b.jpg give "a.jpg,b.jpg", and an empty list gives an empty string.
        /// </summary>
        private List<TemplateResults> PutAttachmentsAsCSV(List<Attachment> relevantAttachments, string controlName, string controlType)
		{
			StringBuilder sb = new StringBuilder();
			for (int xx = 0; xx < relevantAttachments.Count; xx++)
			{
				sb.Append(relevantAttachments[xx].FileName);
				if (xx != relevantAttachments.Count - 1)
				{
					sb.Append(",");
				}
			}

            List<TemplateResults> tlResults = new List<TemplateResults>();
            tlResults.Add(new TemplateResults(controlName, sb.ToString(), controlType));
            return tlResults;
		}

		#endregion

		/// <summary>
		/// False while the outcome is still "&lt;Please Select&gt;". True when there is no outcome
		/// control or no selected outcome data, and otherwise the chosen outcome's EnforceValidate
		/// flag.
		/// </summary>
		public bool CanControlsBeValidated()
		{
			TemplateOutcomeComboBox tOutcomeControl = GetOutcomeComboBox();
			OutcomeData aOutcome;
			if(VerifyFormJobData_Outcome(out aOutcome))
            {
				if(aOutcome == null)
				{
					return true;
				}
				else
				{
					return aOutcome.EnforceValidate;  
				}
			}
			return false;
		}

        /// <summary>
        /// Starts as valid, and each check can only clear that. The chosen outcome is put on the
        /// job while checks run, so code that reads job.Outcome sees it, and it is then set back to
        /// null whatever it held before. OutCome is returned even when the outcome was rejected.
        /// </summary>
        public ValidationResult ValidateForm(Job job)
		{
			ValidationResult validationResult = new ValidationResult();
			validationResult.Validated = true;

			//first we try to find the chosen outcome...
			OutcomeData aOutcome;
			TemplateOutcomeComboBox tOutcomeControl = GetOutcomeComboBox();
			if (!VerifyFormJobData_Outcome(out aOutcome))
			{
				SetOutcomeAsInvalid(validationResult, tOutcomeControl);
			}
			else
			{
				if (job != null)
				{
					job.Outcome = aOutcome;
				}
				ValidateOutcomeValid(validationResult, tOutcomeControl, aOutcome, job);
				if (job != null)
				{
					job.Outcome = null;
				}
			}
			validationResult.OutCome = aOutcome;
			return validationResult;
		}

		/// <summary>
		/// A list view needs validating only when it needs at least one item and the outcome
		/// enforces validation, or there is no outcome.
		/// </summary>
		public bool DoesLVNeedValidating(TemplateListView lv)
		{
			TemplateOutcomeComboBox tOutcomeControl = GetOutcomeComboBox();
			OutcomeData aOutcome; 
			if(VerifyFormJobData_Outcome(out aOutcome))
			{
				if((aOutcome == null || aOutcome.EnforceValidate) && lv.MinNoItems > 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The outcome's input view is marked invalid only when the form has an outcome combo box;
		/// the reason is added in every case.
		/// </summary>
		private void SetOutcomeAsInvalid(ValidationResult validationResult, TemplateOutcomeComboBox outcomeComboBox)
		{
			validationResult.Validated = false;
			validationResult.Reasons.Add("Please choose an outcome.");
			
			if(outcomeComboBox != null)
			{
				View inputView = outcomeComboBox.GetInputView();
				validationResult.InvalidViews.Add(inputView);
			}
		}

        /// <summary>
        /// The outcome's view is marked valid first. Then either every control is validated or only
        /// those that opt in. The outcome prompt check runs last and can make an otherwise valid
        /// form invalid.
        /// </summary>
        private void ValidateOutcomeValid(ValidationResult validationResult,
                                          TemplateOutcomeComboBox outcomeComboBox,
                                          OutcomeData chosenOutcome,
										  Job job)
		{
			if (outcomeComboBox != null)
			{
				validationResult.ValidViews.Add(outcomeComboBox.GetInputView());
			}

			if (chosenOutcome == null || chosenOutcome.EnforceValidate)
			{
				ValidateOutcomeValidEnforceValidation(validationResult, job);
			}
			else
			{
				ValidateOutcomeValidDoNotEnforceValidation(validationResult, job);
			}

			DisplayOutcomePromptIfRequired(chosenOutcome, job, validationResult);
		}

		/// <summary>
		/// Parts are not checked on this path. Controls that do not ask for validation are only
		/// sanitised, and for now only edit texts do anything when sanitised.
		/// </summary>
		private void ValidateOutcomeValidDoNotEnforceValidation(ValidationResult validationResult, Job job)
		{
			List<TemplateControl> allControls = (from c in TemplatePages from c2 in c.ControlList select c2).ToList();
			foreach (TemplateControl controlItem in allControls)
			{
				if(controlItem.IsValidationRequiredWithDoNotEnforceOutcome())
				{
					ValidateControl(validationResult, controlItem, job);
				}
				else
				{
					SanitiseControl(validationResult, controlItem, job);
				}
			}
		}

		/// <summary>
		/// A non-empty string from SanitiseData is a reason for failure and marks the control's
		/// view invalid.
		/// </summary>
		private void SanitiseControl(ValidationResult validationResult, TemplateControl controlItem, Job job)
		{
			if(controlItem is TemplateEditText)
			{
				string validationResults = ((TemplateEditText)controlItem).SanitiseData();
				if(validationResults != "")
				{
					validationResult.Validated = false;
					validationResult.Reasons.Add(validationResults);
					validationResult.InvalidViews.Add(controlItem.GetInputView());
				}
			}
		}

        /// <summary>
        /// Reasons collect across all controls instead of stopping at the first failure, so the
        /// result lists every invalid control.
        /// </summary>
        private void ValidateOutcomeValidEnforceValidation(ValidationResult validationResult, Job job)
        {
			//first we need to confirm we have got parts used in a job...
            ValidateParts(validationResult, job);

			//now we work through our controls to confirm they've been validated correctly...
			foreach (TemplatePage page in TemplatePages)
			{
				foreach (TemplateControl controlItem in page.ControlList)
				{
					ValidateControl(validationResult, controlItem, job);
				}
			}
		}

        /// <summary>
        /// A prompt is required when the outcome has a non-empty prompt and the job has not
        /// confirmed this outcome's value. For example, once OutcomePromptConfirmed equals
        /// "Complete", choosing "Complete" again passes, while choosing another outcome with a
        /// prompt asks again.
        /// </summary>
        private void DisplayOutcomePromptIfRequired(OutcomeData chosenOutcome, Job job, ValidationResult validationResult)
        {
            if (chosenOutcome != null && 
                chosenOutcome.Prompt != null &&
                chosenOutcome.Prompt != "" && 
                job != null && 
                job.OutcomePromptConfirmed != chosenOutcome.Value)
            {
				validationResult.OutcomePromptRequired = true;
				validationResult.Validated = false;
            }
        }
        
        /// <summary>
        /// Controls flagged for it get the job before validating. Customer controls are checked
        /// against the job's property instead of their own ValidateControl.
        /// </summary>
        private void ValidateControl(ValidationResult validationResult, TemplateControl controlItem, Job job)
		{
			if(controlItem.SetJobObjectPriorToValidation)
			{
				controlItem.Job = job;
			}
			
			View inputView = controlItem.GetInputView();

			if(controlItem is TemplateCustomer)
			{
				ValidateCustomer(validationResult, job, inputView, controlItem);
				return;
			}

			ValidateControl(validationResult, inputView, controlItem);
		}

		/// <summary>
		/// An empty string means the control passed. A passing control that is locked is left out
		/// of ValidViews.
		/// </summary>
		private void ValidateControl(ValidationResult validationResult, View inputView, TemplateControl controlItem)
		{
			string validationResults = controlItem.ValidateControl();
			if(validationResults != "")
			{
				validationResult.Validated = false;
				validationResult.Reasons.Add(validationResults);
				validationResult.InvalidViews.Add(inputView);
			}
			else if(controlItem.HandHeldEditMode != EHandHeldEditMode.locked)
			{
				validationResult.ValidViews.Add(inputView);
			}
		}

		/// <summary>
		/// Optional and locked customer controls always pass. Otherwise the job's property must
		/// carry a non-empty customer ID.
		/// </summary>
		private void ValidateCustomer(ValidationResult validationResult, Job job, View inputView, TemplateControl controlItem)
		{
			if(controlItem.HandHeldEditMode == EHandHeldEditMode.optional ||
			   controlItem.HandHeldEditMode == EHandHeldEditMode.locked)
			{
				validationResult.ValidViews.Add(inputView);
			}
			else if(job.Property.CustomerID == null || job.Property.CustomerID == "")
			{
				validationResult.Validated = false;
				validationResult.Reasons.Add("You must choose a customer");
				validationResult.InvalidViews.Add(inputView);
			}
			else
			{
				validationResult.ValidViews.Add(inputView);
			}
		}

        /// <summary>
        /// Parts are checked only when stock handling is available and the job has a picked-up
        /// parts list.
        /// </summary>
        private void ValidateParts(ValidationResult validationResult, Job job)
        {
            PartNotUsedList parts = null;
            if(job != null)
            {
                parts = job.PartsPickedUp;
            }

			if (TStockManager.IsStockAvailable && parts != null && !parts.IsDataValid())
            {
                validationResult.Validated = false;
                validationResult.Reasons.Add("Please confirm that you have used the ordered parts");
			}
		}

		/// <summary>
		/// Returns false only when more than one outcome exists and "&lt;Please Select&gt;" is
		/// selected; with a single outcome that entry is accepted. A form with no outcome combo box
		/// passes with a null outcome. On an exception the method alerts and still returns true,
		/// keeping whatever outcome was read.
		/// </summary>
		private bool VerifyFormJobData_Outcome(out OutcomeData aOutcome)
		{
			aOutcome = null;
			try
			{
				TemplateOutcomeComboBox tOutcomeCB = GetOutcomeComboBox();
				if(tOutcomeCB == null)
				{
					return true;
				}
				aOutcome = tOutcomeCB.GetSelectedOutcomeData();
				if(aOutcome != null && tOutcomeCB.Outcomes.Count > 1)
				{
					if(aOutcome.Value == "<Please Select>")
					{
						return false;
					}
					// GetSelectedOutcome finds the same combo box again and asks it for its
					// selection.
					aOutcome = GetSelectedOutcome();
				}
			}
			catch(Exception ex)
			{
				AlertHandler.SendAlert(5482, "An error occured when verifying a job outcome", ex, AlertType.High);
			}
			return true;  
		}

		/// <summary>
		/// Pages without a title view are skipped, so the list may be shorter than TemplatePages.
		/// </summary>
		public List<TextView> GetAllPageHeaders()
        {
            // get all text views that headed the template pages
            List<TextView> textViews = new List<TextView>();
            foreach (TemplatePage page in TemplatePages)
            {
                if (page.PageTitleTextView != null)
                {
                    textViews.Add(page.PageTitleTextView);
                }
            }
            
            return textViews;
        }

        /// <summary>
        /// Returns null when the form has no task survey control.
        /// </summary>
        public string GetTasksSurveyLinkedListView()
		{
			string linkedListView = null;
			object surveyControl = FindTemplateControl(typeof(TemplateTaskSurvey));
			if (surveyControl != null && surveyControl is TemplateTaskSurvey)
			{
				linkedListView = ((TemplateTaskSurvey)surveyControl).LinkedListViewName;
			}
			return linkedListView;
		}
	}
}
