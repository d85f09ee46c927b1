/*
 * Renders one job, or a customer's custom data, as an inline-styled HTML fragment for a job sheet.
 * Template-matched data from MatchedTemplateData is either split by display position (header
 * versus body, each ordered by JobSheetOrder) or, when DisplayPageSections is set, laid out page
 * by page as a label and value table per page. Most field controls, signatures and attachments are
 * delegated to the JobSheetMaker passed in as parent, which writes into the same StringBuilder
 * through AddControls. Asset lists are drawn here, one table per asset, using the label map of the
 * asset's template. The ExtendedJobSheet supplies font sizes and the "y" switches for header
 * extras.
 */
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JobSheetBuilder.TemplateWrapper;
using System;
using System.Net;

namespace JobSheetBuilder
{
    public class BuildIndividualJob
    {
		/// <summary>
		/// When true, job history items are left out of the page-section layout, both from the
		/// controls passed on after each page and from the leftover items at the end; the
		/// job-sheet-order layout in this class does not read it.
		/// </summary>
		private bool m_suppressJobHistory;
		public BuildIndividualJob(bool suppressJobHistory)
        {
			m_suppressJobHistory = suppressJobHistory;
		}
		/// <summary>
		/// Renders the customer's customdata fields through the same BuildMain path as a job body,
		/// inside an outer div; without a customdata element the result is just an empty div pair.
		/// </summary>
		public string BuildCustomerData(XElement customerXML, TemplateWrapperItemList customerTemplate, ExtendedJobSheet extendedJobSheet, InlineCSSManager inlineCSSManager, JobSheetMaker jobSheetMaker)
        {
			string returnHtml = "<div>";
			// NewTable is saved and forced off while the customer block is built, then restored at
			// the end so the caller's later rendering sees its own setting again.
			bool newTable = extendedJobSheet.NewTable;
			extendedJobSheet.NewTable = false;
			JobSheetMakerInput customerInput = new JobSheetMakerInput(customerXML, customerTemplate, "customer", "Customer", "", 0, null, 0);
			XElement customData = customerXML.Element("customdata");
			if (customData != null)
			{
				List<MatchedTemplateData> customerMatchedData = MatchedTemplateData.MatchDataDataEL(customData, null, customerTemplate, extendedJobSheet);
				string customerHTML = BuildMain(customerMatchedData, customerInput, extendedJobSheet, inlineCSSManager, jobSheetMaker);
				if (customerHTML != null && customerHTML != "")
				{
					returnHtml += "<h2 style=\"font - family:Verdana; display: inline\">Customer Data</h2>";
					returnHtml += customerHTML;
				}
			}
			extendedJobSheet.NewTable = newTable;
			returnHtml += "</div>";

			return returnHtml;
		}

		/// <summary>
		/// Chooses the layout: page sections when DisplayPageSections is true, otherwise header and
		/// body ordered by each template item's JobSheetOrder. Both return one HTML string with an
		/// optional title block first.
		/// </summary>
		public string GetIndividualJob(JobSheetMakerInput input, ExtendedJobSheet extendedJobSheet, InlineCSSManager inlineCSSManager, JobSheetMaker parent)
        {
			if (extendedJobSheet.DisplayPageSections == true)
            {
				return GetIndividualJobPageSections(input, extendedJobSheet, inlineCSSManager, parent);
			}
            else
            {
				return GetIndividualJobJSOrder(input, extendedJobSheet, inlineCSSManager, parent);
			}
		}

		/// <summary>
		/// Items whose DisplayOnJobSheet is anything other than "header", "normal", "leftcol",
		/// "rightcol" or "fullwidth" are matched but not rendered by this layout. Output order is
		/// title, header, then body, and the body carries signatures and attachments.
		/// </summary>
		private string GetIndividualJobJSOrder(JobSheetMakerInput input, ExtendedJobSheet extendedJobSheet, InlineCSSManager inlineCSSManager, JobSheetMaker parent)
		{
			//iterate over the xml matching input data with its template wrapper   
			List<MatchedTemplateData> orderedData = MatchedTemplateData.MatchData(input.JobXML, input.JobNotes, input.TemplateData, extendedJobSheet, input.IsHandheldJob);

			//Get the elements to be displayed in the header
			List<MatchedTemplateData> headerData = orderedData.Where(m => m.TemplateWrapper.DisplayOnJobSheet == "header").OrderBy(h => h.TemplateWrapper.JobSheetOrder).OrderBy(h => h.TemplateWrapper.JobSheetOrder).ToList();

			//Get the elements to be displayed in the body
			List<MatchedTemplateData> mainData = orderedData.Where(m => m.TemplateWrapper.DisplayOnJobSheet == "normal" || m.TemplateWrapper.DisplayOnJobSheet == "leftcol" || m.TemplateWrapper.DisplayOnJobSheet == "rightcol" || m.TemplateWrapper.DisplayOnJobSheet == "fullwidth").OrderBy(h => h.TemplateWrapper.JobSheetOrder).ToList();

			StringBuilder returnHTML = new StringBuilder();
            if (input.IncludeTitle == true)
            {
				returnHTML.Append(GetTitle(input, parent));
			}

			// BuildHeader returns an empty string when no item is marked "header", so the whole
			// header block, its extras included, is then absent.
			string header = BuildHeader(headerData, input, extendedJobSheet, inlineCSSManager, parent);
			returnHTML.Append(header);

			string main = BuildMain(mainData, input, extendedJobSheet, inlineCSSManager, parent);
			returnHTML.Append(main);

			return returnHTML.ToString();
		}

		/// <summary>
		/// Each name in TemplateData.PageNames becomes a bordered section listing the items
		/// assigned to that page, in matched order; items on no listed page fall through to the
		/// notes, job history, signature and attachment steps at the end. Matching passes false for
		/// the handheld flag here, where the other layout passes input.IsHandheldJob.
		/// </summary>
		private string GetIndividualJobPageSections(JobSheetMakerInput input, ExtendedJobSheet extendedJobSheet, InlineCSSManager inlineCSSManager, JobSheetMaker parent)
		{
			List<MatchedTemplateData> materchedData = MatchedTemplateData.MatchData(input.JobXML, input.JobNotes, input.TemplateData, extendedJobSheet, false);
			// Collects every item placed on a listed page, rendered or not, so the steps after the
			// page loop can skip them.
			List<MatchedTemplateData> processedData = new List<MatchedTemplateData>();
			StringBuilder returnHTML = new StringBuilder();
			
			if (input.IncludeTitle == true)
			{
				returnHTML.Append(GetTitle(input, parent));
			}

			//iterate over the sections and build them up
			foreach (string page in input.TemplateData.PageNames)
			{
				List<MatchedTemplateData> items = materchedData.Where(p => p.TemplateWrapper.PageName == page).ToList();
				processedData.AddRange(items);

				// A page with no matched items produces no section at all, not even its heading.
				if (items.Count > 0)
				{
					// The page name here and each label below are appended without encoding, while
					// field values are HTML-encoded.
					returnHTML.Append("<div style = \"font-family: Verdana; " + extendedJobSheet.Headingsize + "; padding: 5px; width: 100%; float:left; display:block; border-bottom: solid #aaa 1px; overflow: hidden;\" >");
					returnHTML.Append("<h2>");
					returnHTML.Append(page);
					returnHTML.Append("</h2>");

					returnHTML.Append("<table style=\"border-collapse: collapse; width: 95 % \">");
					List<MatchedTemplateData> pullAfter = new List<MatchedTemplateData>();
					// Items that pass IsItemValidForPageDisplay render inline in this page's
					// table; the rest are held in pullAfter and considered only after the table
					// closes.
					foreach (var item in items)
					{
						if (IsItemValidForPageDisplay(item))
						{
							// List-type items produce their own HTML from these helpers, placed
							// directly inside the table among the label and value rows.
							if (item.TemplateWrapper.Type == "assetlist" || item.TemplateWrapper.Type == "assetslistview")
							{
								returnHTML.Append(GetAssetHTML(item));
							}
							else if (item.TemplateWrapper.Type == "datalist" || item.TemplateWrapper.Type == "itemlist" || item.TemplateWrapper.Type == "listview")
							{
								returnHTML.Append(GetListViewHTML(item, parent));
							}
							else if (item.TemplateWrapper.Type == "advlistview")
							{
								returnHTML.Append(GetAdvListViewHTML(item, parent, extendedJobSheet));
							}
							else
							{
								//add heading
								returnHTML.Append("<tr>");
								// Any other valid item becomes one row: a bold label cell sized by
								// Headingsize and a value cell sized by Textsize.
								returnHTML.Append("<td style = \"" + extendedJobSheet.Headingsize + "; font-family: Verdana; padding: 5px; border: solid #aaa 1px; background-color: #FFFFFF; border: solid #aaa 1px\"><b>");
								returnHTML.Append(item.TemplateWrapper.LabelText);
								returnHTML.Append("</b></td>");

								//add data
								returnHTML.Append("<td style = \"" + extendedJobSheet.Textsize + "; font-family: Verdana; padding: 5px; border: solid #aaa 1px; background-color: #FFFFFF; border: solid #aaa 1px\">");
								// The value is HTML-encoded here, keeping the <br> line breaks
								// SanitiseTextBoxData put in; the label and page name are written raw.
								returnHTML.Append(WebUtility.HtmlEncode(item.JobData.Value).Replace("&lt;br&gt;", "<br>"));
								returnHTML.Append("</td ></tr>");
							}
						}
						else
						{
							pullAfter.Add(item);
						}
					}
					returnHTML.Append("</table>");
					// Only tasklist, listview, connectnotes, stock, hyperlink, the custom "survey" and
					// "recharge", and job history unless suppressed, are passed on from the held-back
					// items; others that failed the check, such as "customer" or "label", are dropped
					// for this page.
					List<MatchedTemplateData> controlsData = pullAfter.Where(item => item.TemplateWrapper.Type == "tasklist" || item.TemplateWrapper.Type == "listview" || item.TemplateWrapper.Type == "connectnotes" || (item.TemplateWrapper.Type == "custom" && item.TemplateWrapper.Name == "survey")
						|| (item.TemplateWrapper.Type.ToLower() == "custom" && item.TemplateWrapper.Name.ToLower() == "recharge")
						|| (item.TemplateWrapper.Type == "jobhistory" && !m_suppressJobHistory)
						|| item.TemplateWrapper.Type == "stockordered" || item.TemplateWrapper.Type == "stockused" || item.TemplateWrapper.Type == "hyperlink").ToList();
					// The held-back controls are added after the table closes but before the
					// section div closes, so they appear under the page's rows within the same
					// section.
					if (controlsData.Count > 0)
					{
						parent.AddControls(controlsData, ref returnHTML, ElementLocation.Main, input);
					}
					returnHTML.Append("</div>");
				}
			}

			//Remove the processed elements
			materchedData = materchedData.Where(m => processedData.Contains(m) == false).ToList();

			//add notes
			List<MatchedTemplateData> notesData = materchedData.Where(item => item.TemplateWrapper.Type == "connectnotes").ToList(); 
			// Notes items that were not assigned to any listed page are handed to AddControls
			// together, after all page sections.
			if (notesData.Count > 0)
			{
				parent.AddControls(notesData, ref returnHTML, ElementLocation.Main, input);
			}

			//Remove the processed elements
			materchedData = materchedData.Where(m => notesData.Contains(m) == false).ToList();


			//add the legacy stuff
			foreach (var item in materchedData)
			{
				// What remains sat on no listed page and was not a notes item; a job history item
				// among these is written as a row using the maker held in parent.JSMaker, unless
				// history is suppressed.
				if (item.TemplateWrapper.Type == "jobhistory" && !m_suppressJobHistory)
				{
					returnHTML.Append("<tr>");
					returnHTML.Append("<td style = \"" + extendedJobSheet.Headingsize + "; font-family: Verdana; padding: 5px; border: solid #aaa 1px; background-color: #FFFFFF; border: solid #aaa 1px\"><h2>");
					returnHTML.Append(item.TemplateWrapper.LabelText);
					returnHTML.Append("</h2></td>");

					returnHTML.Append("<td style = \"" + extendedJobSheet.Textsize + "; font-family: Verdana; padding: 5px; border: solid #aaa 1px; background-color: #FFFFFF; border: solid #aaa 1px\">");
					returnHTML.Append(parent.JSMaker.GetJobHistoryValue(item, ElementLocation.FWControl));
					returnHTML.Append("</td ></tr>");
				}
				else if (item.TemplateWrapper.Type == "connectnotes" && item.JobNotes != null && item.JobNotes.Count > 0)
				{
					returnHTML.Append("<div style = \"font-family: Verdana; " + extendedJobSheet.Headingsize + "; padding: 5px; width: 100%; float:left; display:block; border-bottom: solid #aaa 1px; overflow: hidden;\" >");
					returnHTML.Append("<tr>");
					returnHTML.Append("<td style = \"" + extendedJobSheet.Headingsize + "; font-family: Verdana; padding: 5px; border: solid #aaa 1px; background-color: #FFFFFF; border: solid #aaa 1px\"><h2>");
					returnHTML.Append(item.TemplateWrapper.LabelText);
					returnHTML.Append("</h2></td>");

					returnHTML.Append("<td style = \"" + extendedJobSheet.Textsize + "; font-family: Verdana; padding: 5px; border: solid #aaa 1px; background-color: #FFFFFF; border: solid #aaa 1px\">");
					returnHTML.Append(JobSheetMaker.GetNotesValue(item, ElementLocation.FWControl, extendedJobSheet.NotesHeaderColour, extendedJobSheet.Textsize));
					returnHTML.Append("</td ></tr>");
					returnHTML.Append("</div>");
				}
			}

			// Signatures and attachments come last, after every page and leftover item, and only
			// when the template lists any.
			if (input.TemplateData.Signatures != null && input.TemplateData.Signatures.Count > 0)
			{
				returnHTML.Append(parent.AddSignatures(input, extendedJobSheet));
			}

			if (input.TemplateData.Attachments != null && input.TemplateData.Attachments.Count > 0)
			{
				returnHTML.Append(parent.AddAttachments(input, extendedJobSheet));
			}

			return returnHTML.ToString();
		}



		/// <summary>
		/// Renders an advanced list view as a single row whose cell spans both the label and value
		/// columns of the page table.
		/// </summary>
		private string GetAdvListViewHTML(MatchedTemplateData item, JobSheetMaker parent,ExtendedJobSheet extendedJobSheet)
		{
			StringBuilder returnHTML = new StringBuilder();
			returnHTML.Append("<tr>");
			returnHTML.Append("<td style = \"" + extendedJobSheet.Headingsize + "; font-family: Verdana; padding: 5px; border: solid #aaa 1px; background-color: #FFFFFF; border: solid #aaa 1px\" colspan=\"2\">");
			returnHTML.Append(parent.GetAdvancedListViewValue(item, ElementLocation.FWControl));
			returnHTML.Append("</td ></tr>");
			return returnHTML.ToString();
		}
		/// <summary>
		/// Delegates old-style list views to the parent; the result is appended as returned into
		/// the page table.
		/// </summary>
		private string GetListViewHTML(MatchedTemplateData item, JobSheetMaker parent)
		{
			StringBuilder returnHTML = new StringBuilder();
			returnHTML.Append(parent.GetListViewValueOldStyle(item, ElementLocation.FWControl));
			return returnHTML.ToString();
		}

		/// <summary>
		/// Renders each asset element under the item's assets node as its own small table; without
		/// an assets node the result is empty.
		/// </summary>
		private string GetAssetHTML(MatchedTemplateData item)
        {
			StringBuilder returnHTML = new StringBuilder();
			XElement assets = item.JobData.Element("assets");
			if (assets != null)
            {
				foreach (XElement assetEL in assets.Elements("asset").ToList())
                {
					returnHTML.Append(GetAssetHTML(assetEL, item));
				}
            }
			return returnHTML.ToString();
		}

		/// <summary>
		/// Each asset must have a template element; its value picks the label mapping from the
		/// item's AssetsTemplateData, and an asset whose template has no mapping renders nothing.
		/// Only data-field children whose lowercased name is a key in the mapping's Labels appear,
		/// as label and encoded value rows beneath a grey title row.
		/// </summary>
		private string GetAssetHTML(XElement assetEL, MatchedTemplateData item)
        {
			StringBuilder returnHTML = new StringBuilder();
			if (assetEL != null)
			{
				string assetType = assetEL.Element("template").Value;
				AssetsTemplateDataContainerItem currentMapping = item.TemplateWrapper.AssetsTemplateData.GetItemForTemplate(assetType);
				if (currentMapping != null)
				{
					returnHTML.Append("<div style = \"font-family: Verdana; font-size: 1em; padding: 5px; width: 100%; float:left; display:block; border-bottom: solid #aaa 1px; overflow: hidden;\">");
					returnHTML.Append("<table style = \"border-collapse: collapse; width:95%\">");
					returnHTML.Append("<tbody><tr>");
					returnHTML.Append("<td colspan = \"2\" style = \"font-size: 1em; font-family: Verdana; padding: 5px; border: solid #aaa 1px; background-color: #d9d9d9; border: solid #aaa 1px\">");
					returnHTML.Append("<b>");
					returnHTML.Append(WebUtility.HtmlEncode(BuildAssetTitle(assetEL)));
					returnHTML.Append("</b></td></tr>");

					// Rows follow the element order in the asset XML, not the order of the label
					// map.
					foreach (XElement child in assetEL.Elements().ToList())
					{
						if (IsAssetElADataField(child) == true)
                        {
							string fieldCode = child.Name.ToString().ToLower();
							if (currentMapping.Labels.ContainsKey(fieldCode) == true)
							{
								string fieldLabel = currentMapping.Labels[fieldCode];
								string fieldData = child.Value;
								returnHTML.Append("<tr>");

								returnHTML.Append("<td style = \"font-size: 1em; font-family: Verdana; padding: 5px; border: solid #aaa 1px; background-color: #FFFFFF; border: solid #aaa 1px\">");
								returnHTML.Append("<b>");
								returnHTML.Append(fieldLabel);
								returnHTML.Append("</b>");
								returnHTML.Append("</td>");

								returnHTML.Append("<td style = \"font-size: 1em; font-family: Verdana; padding: 5px; border: solid #aaa 1px; background-color: #FFFFFF; border: solid #aaa 1px\">");
								returnHTML.Append(WebUtility.HtmlEncode(fieldData));
								returnHTML.Append("</td>");

								returnHTML.Append("</tr>");
							}
						}
					}
					returnHTML.Append("</tbody></table></div>");
				}
			}
			return returnHTML.ToString();
		}

		/// <summary>
		/// Excludes the elements used for the title, along with description and template, so they
		/// are not repeated as rows; every other element name counts as a data field. The local
		/// name is compared case-sensitively.
		/// </summary>
		private bool IsAssetElADataField(XElement child)
        {
			string elName = child.Name.LocalName;
			if (elName == "location" || elName == "assettype" || elName == "assetsubtype" || elName == "make" || 
				elName == "model" || elName == "category" || elName == "subcategory" || elName == "description" || elName == "template")
			{
				return false;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Joins location, assettype, assetsubtype, make, model, category and subcategory in that
		/// order, each followed by a space, skipping values rejected by IsAssetNameFieldValid; all
		/// seven elements must exist. For example, location "Plant Room", assettype "Boiler",
		/// assetsubtype "N/A", model "X1" and the rest blank give "Plant Room Boiler X1 ", trailing
		/// space included.
		/// </summary>
		private string BuildAssetTitle(XElement assetEL )
        {
			StringBuilder returnSB = new StringBuilder();
			string temp = assetEL.Element("location").Value;
			//title
			if (IsAssetNameFieldValid(temp) == true)
			{ returnSB.Append(temp + " "); }

			temp = assetEL.Element("assettype").Value;
			if (IsAssetNameFieldValid(temp) == true)
			{ returnSB.Append(temp + " "); }

			temp = assetEL.Element("assetsubtype").Value;
			if (IsAssetNameFieldValid(temp) == true)
			{ returnSB.Append(temp + " "); }

			temp = assetEL.Element("make").Value;
			if (IsAssetNameFieldValid(temp) == true)
			{ returnSB.Append(temp + " "); }

			temp = assetEL.Element("model").Value;
			if (IsAssetNameFieldValid(temp) == true)
			{ returnSB.Append(temp + " "); }

			temp = assetEL.Element("category").Value;
			if (IsAssetNameFieldValid(temp) == true)
			{ returnSB.Append(temp + " "); }

			temp = assetEL.Element("subcategory").Value;
			if (IsAssetNameFieldValid(temp) == true)
			{ returnSB.Append(temp + " "); }

			return returnSB.ToString();
		}

		/// <summary>
		/// "N/A" is rejected only on an exact match, while blanks, "ROH" and "FOH" are rejected
		/// after trimming, so " N/A " passes but " ROH " does not. The value must not be null.
		/// </summary>
		private bool IsAssetNameFieldValid(string temp)
        {
			if (temp == "N/A" || temp.Trim() == "" || temp.Trim() == "ROH" || temp.Trim() == "FOH")
			{
				return false;
			}
			else
			{
				return true;
			}
		}


		//There are now content attributes to only show date on a job sheet. We still need to filter them out of the page view
		private bool IsItemValidForPageDisplay(MatchedTemplateData item)
        {
			//recharge and survey are always shown on their own
			if(item.TemplateWrapper.Type.ToLower() == "custom" && item.TemplateWrapper.Name.ToLower() == "recharge")
            {
				return false;
            }
			if (item.TemplateWrapper.Type.ToLower() == "custom" && item.TemplateWrapper.Name.ToLower() == "survey")
			{
				return false;
			}

			// These types are compared case-sensitively; a listed type returns false and is held
			// back, while every unlisted type, the list types included, renders inline.
			switch(item.TemplateWrapper.Type)
            {
				case "connectnotes":
				case "tasklist":
				case "customer":
				case "jobhistory":
				case "stockordered":
				case "stockused":
				case "hyperlink":
				case "label":
					return false;
			}

			return true;
        }

		/// <summary>
		/// Builds a row of h1 blocks from parent.GetTitleDate. Date and duration appear only when
		/// non-empty, but the time block is always written, even when it ends up empty.
		/// </summary>
		private string GetTitle(JobSheetMakerInput input, JobSheetMaker parent)
        {
			StringBuilder returnHTML = new StringBuilder();
			returnHTML.Append("<div style=\"font-size: 1em;  display:block; padding: 2px; margin: 2px; background-color:#FFFFFF; overflow: hidden; width:95%;\">");
                string scheduledDate, scheduledTime, scheduledDuration;
				parent.GetTitleDate(input, out scheduledDate, out scheduledTime, out scheduledDuration);

                //Date
                if (scheduledDate != null && scheduledDate != "")
                {
                    returnHTML.Append("<div style=\"font-family:Verdana;display:inline;padding:1em;\"><h1 style=\"font-family:Verdana;display:inline;padding:1em\">"); //date
                    returnHTML.Append(scheduledDate);
                    returnHTML.Append("</h1></div>");
                }

                //Time
                returnHTML.Append("<div style=\"font-family:Verdana;display:inline;padding:1em;\"><h1 style=\"font-family:Verdana;display:inline;padding:1em\">");
                returnHTML.Append(scheduledTime);
                returnHTML.Append("</h1></div>");

                //Duration
                if (scheduledDuration != null && scheduledDuration != "")
                {
                    returnHTML.Append("<div style=\"font-family:Verdana;display:inline;padding:1em;\"><h1 style=\"font-family:Verdana;display:inline;padding:1em\">");
                    returnHTML.Append(scheduledDuration);
                    returnHTML.Append("</h1></div>");
                }

			returnHTML.Append("</div>");
			return returnHTML.ToString();
		}

		/// <summary>
		/// Opens the main div with its inline style and lets AddControls append into the same
		/// builder. It then adds signatures and attachments when the template has any, so the
		/// result always contains at least the empty main div.
		/// </summary>
		private string BuildMain(List<MatchedTemplateData> main, JobSheetMakerInput input, ExtendedJobSheet extendedJobSheet, InlineCSSManager inlineCSSManager,JobSheetMaker parent)
        {
			StringBuilder returnHTML = new StringBuilder();

			returnHTML.Append("<div class=\"main\" " + inlineCSSManager.GetStyle("div", "main", ElementLocation.Main) + ">");
			//page content sorted by linked sections
			parent.AddControls(main, ref returnHTML, ElementLocation.Main, input);

			if (input.TemplateData.Signatures != null && input.TemplateData.Signatures.Count > 0)
			{
				returnHTML.Append(parent.AddSignatures(input, extendedJobSheet));
			}

			if (input.TemplateData.Attachments != null && input.TemplateData.Attachments.Count > 0)
			{
				returnHTML.Append(parent.AddAttachments(input, extendedJobSheet));
			}
			returnHTML.Append("</div>");
			return returnHTML.ToString();
        }

		/// <summary>
		/// The extras below are each enabled by a case-insensitive "y" flag, which must be
		/// non-null. They appear in a fixed order: Scheduled For, Skillsets, Assigned To, Status,
		/// Priority. A getter that returns an empty string suppresses its block.
		/// </summary>
		private string BuildHeader(List<MatchedTemplateData> header, JobSheetMakerInput input, ExtendedJobSheet extendedJobSheet, InlineCSSManager inlineCSSManager, JobSheetMaker parent)
        {
			//if there are no header data fields DO NOTHING
			if (header.Count == 0)
            {
				return "";
			}

			//add status data to the header
			StringBuilder returnHTML = new StringBuilder();
			returnHTML.Append("<div class=\"header\"" + inlineCSSManager.GetStyle("div", "header", ElementLocation.Header) + ">");
			returnHTML.Append("<table " + inlineCSSManager.GetStyle("table", "", ElementLocation.Header) + "><tr>");
			returnHTML.Append("<tr><td>");
			parent.AddControls(header, ref returnHTML, ElementLocation.Header, input);

			if (extendedJobSheet.Displayscheduled.ToLower() == "y")
			{
				string checktext = parent.GetScheduledFor(input);
				if (checktext != "")
				{
					returnHTML.Append("<div class=\"control\"" + inlineCSSManager.GetStyle("div", "control", ElementLocation.None) + ">");
					returnHTML.Append("<h2 " + inlineCSSManager.GetStyle("h2", "", ElementLocation.None) + ">Scheduled For</h2>");
					returnHTML.Append(checktext);
					returnHTML.Append("</div>");
				}
			}

			if (extendedJobSheet.DisplaySkillsets.ToLower() == "y")
			{
				string checktext = parent.GetSkillsets(input);
				if (checktext != "")
				{
					returnHTML.Append("<div class=\"control\"" + inlineCSSManager.GetStyle("div", "control", ElementLocation.None) + ">");
					returnHTML.Append("<h2 " + inlineCSSManager.GetStyle("h2", "", ElementLocation.None) + ">Skillsets</h2>");
					returnHTML.Append(checktext);
					returnHTML.Append("</div>");
				}
			}

			if (extendedJobSheet.DisplayAssignedTo.ToLower() == "y")
			{
				string checktext = parent.GetAssignedTo(input);
				if (checktext != "")
				{
					returnHTML.Append("<div class=\"control\"" + inlineCSSManager.GetStyle("div", "control", ElementLocation.None) + ">");
					returnHTML.Append("<h2 " + inlineCSSManager.GetStyle("h2", "", ElementLocation.None) + ">Assigned To</h2>");
					returnHTML.Append(checktext);
					returnHTML.Append("</div>");
				}
			}

			if (extendedJobSheet.DisplayStatus.ToLower() == "y")
			{
				string checktext = parent.GetStatus(input);
				if (checktext != "")
				{
					returnHTML.Append("<div class=\"control\"" + inlineCSSManager.GetStyle("div", "control", ElementLocation.None) + ">");
					returnHTML.Append("<h2 " + inlineCSSManager.GetStyle("h2", "", ElementLocation.None) + ">Status</h2>");
					returnHTML.Append(checktext);
					returnHTML.Append("</div>");
				}
			}

			if (extendedJobSheet.DisplayPriority.ToLower() == "y")
			{
				string checktext = parent.GetPriority(input);
				if (checktext != "")
				{
					returnHTML.Append("<div class=\"control\"" + inlineCSSManager.GetStyle("div", "control", ElementLocation.None) + ">");
					returnHTML.Append("<h2 " + inlineCSSManager.GetStyle("h2", "", ElementLocation.None) + ">Priority</h2>");
					returnHTML.Append(checktext);
					returnHTML.Append("</div>");
				}
			}








			returnHTML.Append("</td></tr></table>");
			returnHTML.Append("</div>");
			return returnHTML.ToString();
		}

	}
}
