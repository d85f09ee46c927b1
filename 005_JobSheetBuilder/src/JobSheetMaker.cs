/*
 * Builds a complete HTML job sheet as a single string from a list of job inputs, the job sheet
 * style settings in ExtendedJobSheet and optional customer XML. CreateJobSheet drives the page. It
 * matches the first job's template controls to that job's data and writes the company header, the
 * customer and job overview, optional custom customer data and an optional combined job history.
 * It then passes each job to BuildIndividualJob together with this instance, writes the footer
 * controls and closes the document. Controls are drawn either as full-width blocks or as inline
 * boxes. List-style controls use either an inline-CSS table or the NewStyleTableMaker layout,
 * chosen by ExtendedJobSheet.NewTable and each template's ClassicTable flag. The static
 * CallingSystem selects Lite or Enterprise behaviour, and hasRecharges, hasSurveyControl and
 * m_suppressJobHistory are set in CreateJobSheet before any job's controls are rendered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Android.Content;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Net;

using JobSheetBuilder.TemplateWrapper;

namespace JobSheetBuilder
{
    public partial class JobSheetMaker
    {
        /// <summary>
        /// Defaults to an empty string, and BuildTopHeader writes the company name heading only
        /// when this is not empty, so leaving it unset hides that heading.
        /// </summary>
        private string m_companyDisplayName = "";
        /// <summary>
        /// Lower-case extensions without a leading dot. AddAttachments compares them against each
        /// attachment's Type after lower-casing it and removing dots, so an entry of "pdf" hides
        /// attachments typed ".PDF" or "pdf".
        /// </summary>
        private List<string> m_excludedAttachmentExtenisions = new List<string>();
        /// <summary>
        /// Stores the inputs and creates the CSS manager and the Lite or Enterprise maker. The
        /// caller must supply at least one job in input, because CreateJobSheet reads the first
        /// entry unconditionally.
        /// </summary>
        public JobSheetMaker(ExtendedJobSheet extendedJobSheet, string companyDisplayAddress, XElement customerXML, JobSheetMakerInputList input, CallingSystem callingSystem, string companyDisplayName = "")
        {
            // Assigned first because IsCallingSystemLite, used a few lines below to choose the
            // maker, reads this static value.
            CallingSystem = callingSystem;
            Input = input;
            ExtendedJobSheet = extendedJobSheet;
            // Created before the Lite or Enterprise maker because both makers are given this
            // manager in their constructors.
            m_inlineCSSManager = new InlineCSSManager(extendedJobSheet);
            CompanyDisplayAddress = companyDisplayAddress;
            CustomerXML = customerXML;
            CompanyDisplayName = companyDisplayName;

            // Lite mobile and Lite server get JobSheetMakerLite and every other calling system
            // gets JobSheetMakerEnterprise. Job history and stock controls are delegated to
            // whichever one is chosen here.
            if (IsCallingSystemLite())
                m_jsMaker = new JobSheetMakerLite(ExtendedJobSheet, InlineCSSManager, "");
            else
                m_jsMaker = new JobSheetMakerEnterprise(ExtendedJobSheet, InlineCSSManager);
        }

        /// <summary>
        /// Reads the static CallingSystem, so the result reflects whatever value the most recent
        /// constructor call or setter stored, not a per-instance value.
        /// </summary>
        public static bool IsCallingSystemLite()
        {
            return CallingSystem == JobSheetBuilder.CallingSystem.LiteMobile || CallingSystem == JobSheetBuilder.CallingSystem.LiteServer;
        }

        /// <summary>
        /// Static, so it is shared by every JobSheetMaker. It holds the type's default value until
        /// a constructor or the setter assigns one.
        /// </summary>
        private static CallingSystem m_callingSystem = new CallingSystem();
        public static CallingSystem CallingSystem
        {
            get { return m_callingSystem; }
            set { m_callingSystem = value; }
        }

        /// <summary>
        /// When this is null, BuildCustomerJobOverview writes no escalation box. When it is set,
        /// AddEscalation uses its HexColour as the background and its Name as the text.
        /// </summary>
        private EscalationSetting m_escalationSetting;
        public EscalationSetting EscalationSetting
        {
            get { return m_escalationSetting; }
            set { m_escalationSetting = value; }
        }
        private ExtendedJobSheet m_extendedJobSheet;
        public ExtendedJobSheet ExtendedJobSheet
        {
            get { return m_extendedJobSheet; }
            private set { m_extendedJobSheet = value; }
        }

        /// <summary>
        /// Raw image bytes. BuildTopHeader embeds them as a base64 data URI only when Displaylogo
        /// is "y" and this is not null.
        /// </summary>
        private byte[] m_logo;
        public byte[] Logo
        {
            get { return m_logo; }
            set { m_logo = value; }
        }

        /// <summary>
        /// Only used together with CustomerXML. CreateJobSheet adds the custom customer block only
        /// when both are non-null.
        /// </summary>
        private TemplateWrapperItemList m_customerTemplate;
        public TemplateWrapperItemList CustomerTemplate
        {
            get { return m_customerTemplate; }
            set { m_customerTemplate = value; }
        }
        private int m_projectStrandID;
        public int ProjectStrandID
        {
            get { return m_projectStrandID; }
            set { m_projectStrandID = value; }
        }
        private int m_iterationID;
        public int IterationID
        {
            get { return m_iterationID; }
            set { m_iterationID = value; }
        }

        public string CompanyDisplayName
        {
            get { return m_companyDisplayName; }
            set { m_companyDisplayName = value; }
        }

        private string m_companyDisplayAddress;
        public string CompanyDisplayAddress
        {
            get { return m_companyDisplayAddress; }
            set { m_companyDisplayAddress = value; }
        }


        private XElement m_customerXML;
        public XElement CustomerXML
        {
            get { return m_customerXML; }
            set { m_customerXML = value; }
        }

        /// <summary>
        /// Filled by GetCustomerTitle from the customer control's label. CreateCustomerHeaderBox
        /// uses it as the heading and falls back to "Property" when it is null or empty.
        /// </summary>
        private string m_customerTitle;
        public string CustomerTitle
        {
            get { return m_customerTitle; }
            set { m_customerTitle = value; }
        }

        private InlineCSSManager m_inlineCSSManager;
        public InlineCSSManager InlineCSSManager
        {
            get { return m_inlineCSSManager; }
            set { m_inlineCSSManager = value; }
        }
        /// <summary>
        /// When true, BuildCustomerJobOverview leaves out status, dates of work, the first visit's
        /// times and process-by, and keeps only the customer box, escalation and contact fields.
        /// </summary>
        private bool m_isArchive;
        public bool IsArchive
        {
            get { return m_isArchive; }
            set { m_isArchive = value; }
        }

        public List<string> ExcludedAttachmentExtenisions
        {
            get { return m_excludedAttachmentExtenisions; }
            set { m_excludedAttachmentExtenisions = value; }
        }
        /// <summary>
        /// The jobs to print, in order. The first entry supplies the template match, title,
        /// overview and barcode data, and every entry is rendered by BuildIndividualJob.
        /// </summary>
        private JobSheetMakerInputList m_input;
        public JobSheetMakerInputList Input
        {
            get { return m_input; }
            private set { m_input = value; }
        }

        /// <summary>
        /// The Lite or Enterprise helper chosen in the constructor. Every jobhistory, stockordered
        /// and stockused control is rendered through it.
        /// </summary>
        private IJobSheetMaker m_jsMaker;
        public IJobSheetMaker JSMaker
        {
            get { return m_jsMaker; }
        }

        /// <summary>
        /// Set by CreateJobSheet when history has already been written once for several jobs or
        /// comes from a server calling system. Every jobhistory branch checks it, so history is not
        /// printed again inside each job.
        /// </summary>
        private bool m_suppressJobHistory;

        /// <summary>
        /// True when the first job's template has a custom control named "recharge". This adds the
        /// Recharge column or field to Lite task lists.
        /// </summary>
        private bool hasRecharges;
        /// <summary>
        /// True when the first job's template has a custom "survey" control. GetListViewData then
        /// leaves survey items out of the task list so that they show only under the survey
        /// control.
        /// </summary>
        private bool hasSurveyControl;

        /// <summary>
        /// Assembles the whole document in a fixed order: head and company banner, customer and job
        /// overview, Lite-only description, custom customer data, an optional combined history,
        /// each job's body, the footer, and the closing body and html tags. It throws if Input is
        /// empty, because the first job is read by position.
        /// </summary>
        public string CreateJobSheet()
        {

            // Runs before BuildCustomerJobOverview so that CreateCustomerHeaderBox already has
            // CustomerTitle when it picks its heading.
            GetCustomerTitle();

            // ElementAt(0) throws ArgumentOutOfRangeException when Input has no entries, so
            // callers must pass at least one job.
            var firstJob = Input.ElementAt(0);
            // Template matching is done once, for the first job only. The flags, the combined
            // history and the footer below all come from this one match even when several jobs are
            // printed.
            var matched = MatchedTemplateData.MatchData(firstJob.JobXML, firstJob.JobNotes, firstJob.TemplateData, ExtendedJobSheet, firstJob.IsHandheldJob);
            //for older handheld templates need to replace /r/n with <br>
            SanitiseTextBoxData(matched);

            // Both flags must be set before any list control is rendered, because
            // GetTaskDisplayFields, GetNewStyleValueForTasksOrLinesItem and GetListViewData read
            // them. Matching is case-insensitive on the template side, so the arguments are given
            // in lower case.
            hasRecharges = CheckForTemplateControl(matched, "custom", "recharge");
            hasSurveyControl = CheckForTemplateControl(matched, "custom", "survey");


            //make sure the header/footers are done in order and no missing out ones due to history etc..

            List<MatchedTemplateData> headerMatchedData = matched
                        .Where(m => (m.TemplateWrapper.DisplayOnJobSheet == "header"))
                            .OrderBy(h => h.TemplateWrapper.JobSheetOrder)
                                .OrderBy(h => h.TemplateWrapper.JobSheetOrder)
                                .ToList();

            // Footer controls are the matched items marked "footer", sorted by JobSheetOrder so
            // that they appear in template order at the bottom of the sheet.
            List<MatchedTemplateData> footerMatchedData = matched
                .Where(m => (m.TemplateWrapper.DisplayOnJobSheet == "footer"))
                    .OrderBy(h => h.TemplateWrapper.JobSheetOrder)
                        .OrderBy(h => h.TemplateWrapper.JobSheetOrder)
                        .ToList();

            StringBuilder sb = new StringBuilder();

            // Opens the html, head and body elements. The matching closing tags are appended at
            // the end of this method, so nothing may be appended after them.
            sb.Append(BuildTopHeader(firstJob));
            sb.Append(BuildCustomerJobOverview(firstJob));

            // The description section is written only for Lite calling systems. Enterprise sheets
            // go straight from the customer overview to the custom customer data.
            if (IsCallingSystemLite())
                sb.Append(BuildJobOverview(firstJob));

            // Skipped unless both the template and the customer XML are present, because
            // BuildCustomerData needs both.
            if (CustomerTemplate != null && CustomerXML != null)
            {
                sb.Append(AddCustomCustomerData());
            }

            // Several jobs share a single history. It is written once here, above all the jobs,
            // and m_suppressJobHistory then stops each job from repeating it.
            if (Input.Count > 1)
            {
                // SingleOrDefault gives null when the template has no jobhistory control and
                // throws InvalidOperationException if it has more than one.
                MatchedTemplateData jh = matched.Where(c => c.TemplateWrapper.Type == "jobhistory").SingleOrDefault<MatchedTemplateData>();

                // Server calling systems are excluded here, and the block further down suppresses
                // history for them anyway.
                if (jh != null && CallingSystem != JobSheetBuilder.CallingSystem.EnterpriseServer
                    && CallingSystem != JobSheetBuilder.CallingSystem.LiteServer)
                {
                    sb.Append("<div style=\" ");
                    sb.Append("font-family: Verdana; " + ExtendedJobSheet.Textsize + "; padding: 5px; width: 100%; float:left; display:block; border-bottom: solid #aaa 1px;overflow: hidden;overflow: hidden;\">");
                    sb.Append("<h2 style=\"font-family: Verdana; margin: 0 0 5px 0; " + ExtendedJobSheet.Textsize + " \">");
                    sb.Append(jh.TemplateWrapper.LabelText);
                    sb.Append("</h2>");
                    sb.Append("<div style=\"overflow: hidden; width:95%;\" >");
                    sb.Append("<div style=\"" + ExtendedJobSheet.Textsize + ";  display:block; padding: 2px; margin: 2px; background-color:#FFFFFF; overflow: hidden; width:95%;\" >");
                    sb.Append(m_jsMaker.GetJobHistoryValue(jh, ElementLocation.FWControl));
                    sb.Append("</div></div>");

                    // Set before the job loop because each BuildIndividualJob receives this value
                    // in its constructor.
                    m_suppressJobHistory = true;
                }
            }

            // Applies whether one job or several are printed, so server-built sheets never render
            // a jobhistory control.
            if (CallingSystem == JobSheetBuilder.CallingSystem.EnterpriseServer
                || CallingSystem == JobSheetBuilder.CallingSystem.LiteServer)
            {
                //history is already be in db
                m_suppressJobHistory = true;
            }


            // Each job gets a new BuildIndividualJob built with the current suppression flag and
            // is handed this maker, so jobs are appended in Input order.
            foreach (var job in Input)
            {
                // The flag is passed by value at construction, so it must be final before this
                // loop starts.
                BuildIndividualJob bj = new BuildIndividualJob(m_suppressJobHistory);
                string s = bj.GetIndividualJob(job, ExtendedJobSheet, InlineCSSManager, this);
                sb.Append(s);

            }

            // Uses the three-argument AddControls, which skips recharge controls and renders the
            // rest as full-width or inline blocks inside a footer div.
            sb.Append(BuildFooter(footerMatchedData));

            // Closes the body and html elements that BuildTopHeader opened.
            sb.Append("</body>");
            sb.Append("</html>");

            return sb.ToString();
        }

        /// <summary>
        /// Changes the matched XElements in place. Each textbox control that has job data gets its
        /// text rewritten so that later HTML encoding can turn the breaks back into real tags.
        /// </summary>
        private void SanitiseTextBoxData(List<MatchedTemplateData> matchedData)
        {
            foreach (var md in matchedData.Where(t => (t.TemplateWrapper != null && t.TemplateWrapper.Type == "textbox")).ToList())
            {
                if (md.JobData != null)
                {
                    // Matches CRLF, a lone CR or a lone LF, so "a\r\nb\nc\rd" becomes
                    // "a<br>b<br>c<br>d". Assigning Value replaces any child elements of JobData
                    // with this text.
                    md.JobData.Value = Regex.Replace(md.JobData.Value, @"\r\n?|\n", "<br>");
                }
            }
        }


        /// <summary>
        /// Builds a new BuildIndividualJob with the current suppression flag only to reuse its
        /// BuildCustomerData. CreateJobSheet calls it only when CustomerXML and CustomerTemplate
        /// are both set.
        /// </summary>
        private string AddCustomCustomerData()
        {
            BuildIndividualJob bj = new BuildIndividualJob(m_suppressJobHistory);

            return bj.BuildCustomerData(CustomerXML, CustomerTemplate, ExtendedJobSheet, this.InlineCSSManager, this);
        }

        /// <summary>
        /// Leaves CustomerTitle unchanged when Input has no customer wrapper.
        /// </summary>
        private void GetCustomerTitle()
        {
            ITemplateWrapperItem cw = Input.GetCustomerWrapper();
            if (cw != null)
            {
                CustomerTitle = cw.LabelText;
            }
        }

        /// <summary>
        /// Wraps the footer controls in a div with the class "footer" and the inline style the CSS
        /// manager gives for the footer location. Returns the div even when no control produces
        /// output.
        /// </summary>
        private string BuildFooter(List<MatchedTemplateData> footer)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<div class=\"footer\" " + m_inlineCSSManager.GetStyle("div", "footer", ElementLocation.Footer) + ">"); ;

            AddControls(footer, ref sb, ElementLocation.Footer);
            sb.Append("</div>");
            return sb.ToString();
        }

        /// <summary>
        /// Renders one tile per attachment whose extension is not excluded. Image types show as an
        /// embedded picture and other types show their name, and every tile shows entered-by, date
        /// and any note. Returns an empty string when no tile was written, so no empty Attachments
        /// heading appears.
        /// </summary>
        public string AddAttachments(JobSheetMakerInput input, ExtendedJobSheet extendedJobSheet)
        {
            StringBuilder sb = new StringBuilder();
            int attachmentCount = 0;

            sb.Append("<div style=\"border-bottom: solid #aaa 1px; overflow: hidden; width:95%;font-family: Verdana; " + ExtendedJobSheet.Textsize + ";page-break-inside:avoid;\">");
            sb.Append(" <h2 style=\"font-family: Verdana; margin: 0 0 5px 0; font-size: 1.5em \">Attachments</h2>");
            sb.Append("<div style=\"font-size: 1em;  display:block; padding: 2px; margin: 2px; background-color:#FFFFFF; overflow: hidden; width:95%;\">");
            foreach (var a in input.TemplateData.Attachments)
            {
                // Type is normalised by lower-casing and removing every dot, so ".JPG", ".jpg" and
                // "jpg" all compare as "jpg" against the exclusion list.
                if (!ExcludedAttachmentExtenisions.Contains(a.Type.ToLower().Replace(".", "")) )
                {
                    sb.Append("<div style=\"border-bottom: solid #aaa 1px; overflow: hidden; width:49%;display:inline-block;color: black;page-break-inside:avoid;\">");
                    sb.Append("<div style=\"display:block; padding: 2px; margin: 2px; background-color:#FFFFFF; overflow: hidden; width:95%;color: black;\">");
                    // Only these five type spellings count as images. Any other type, for example
                    // a gif, falls to the name-only tile.
                    if (a.Type.ToLower() == "image/jpeg" || a.Type.ToLower() == ".jpg" || a.Type.ToLower() == ".png" || a.Type.ToLower() == "jpg" || a.Type.ToLower() == "png")
                    {
                        string imgString = System.Convert.ToBase64String(a.Data);
                        sb.Append("<div style=\"width:100%;max-width:20em;\" >");
                        // Every image, PNG included, is labelled image/jpeg in the data URI, and
                        // the bytes are base64-encoded in full.
                        sb.Append("     <img style=\"width:100%;\" src=\" data:image/jpeg;base64," + imgString + "\" alt=\"Logo\" title=\"Attachment\"/>");
                        sb.Append("</div>");
                    }
                    else
                    {
                        sb.Append("<div style=\"font-size: 1em; font-family: Verdana; padding: 5px;width:100%;display:inline-block;color: black;\">");
                        sb.Append("     <h2 style=\"font-size: 1em\">Name</h2>");
                        sb.Append("     <p>" + WebUtility.HtmlEncode(a.Name) + "</p>");
                        sb.Append("</div>");
                    }
                    sb.Append("<div style=\"font-size: 1em; font-family: Verdana; padding: 5px;width:50%;display:inline-block;color: black;\">");
                    sb.Append("     <h2 style=\"font-size: 1em\">Entered by</h2>");
                    sb.Append("     <p>" + WebUtility.HtmlEncode(a.EnteredBy) + "</p>");
                    sb.Append("</div>");
                    sb.Append("<div style=\"font-size: 1em; font-family: Verdana; padding: 5px;width:50%; display:inline-block;color: black;\">");
                    sb.Append("     <h2 style=\"font-size: 1em\">Date</h2>");
                    // Attachment times use day, abbreviated month name, four-digit year and
                    // 24-hour time, the same pattern used for notes and signatures.
                    sb.Append("     <p>" + a.DT.ToString("dd/MMM/yyyy HH:mm") + "</p>");
                    sb.Append("</div>");
                    if (a.Note != null && a.Note != "")
                    {
                        sb.Append("<div style=\"font-size: 1em; font-family: Verdana; padding: 5px;width:50%; display:inline-block;color: black;\">");
                        sb.Append("     <h2 style=\"font-size: 1em\">Note</h2>");
                        sb.Append("     <p>" + WebUtility.HtmlEncode(a.Note) + "</p>");
                        sb.Append("</div>");
                    }
                    sb.Append("</div>");
                    sb.Append("</div>");
                    attachmentCount++;
                }

            }
            sb.Append("</div>");
            sb.Append("</div>");
            // attachmentCount counts only the tiles actually written. When every attachment was
            // excluded or the list was empty, the built markup is dropped.
            if (attachmentCount > 0)
                return sb.ToString();
            return "";
        }

        /// <summary>
        /// Always returns the Signatures section, even when the list is empty. Each signature tile
        /// shows either the captured image or the recorded reason, followed by the signee name and
        /// the time.
        /// </summary>
        public string AddSignatures(JobSheetMakerInput input, ExtendedJobSheet extendedJobSheet)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<div style=\" ");
            sb.Append("border-top: solid #aaa 1px;");
            sb.Append("font-family: Verdana; " + ExtendedJobSheet.Textsize + "; padding: 5px; padding-top:20px; width: 100%; float:left; display:block; border-bottom: solid #aaa 1px;overflow: hidden;page-break-inside:avoid;\">");
            sb.Append("<h2 style=\"font-family: Verdana; margin: 0 0 5px 0; font-size:1.5em; \">");
            sb.Append("Signatures");
            sb.Append("</h2>");
            foreach (var s in input.TemplateData.Signatures)
            {
                sb.Append("<div style=\"border-bottom: solid #aaa 1px; overflow: hidden; width:49%;display:inline-block;color: black;page-break-inside:avoid;\">");
                sb.Append("<div style=\"display:block; padding: 2px; margin: 2px; background-color:#FFFFFF; overflow: hidden; width:95%;color: black;\">");
                // A null Data means no image was captured, so NoSigReason is shown in its place.
                // Name and time are written in both cases.
                if (s.Data != null)
                {
                    string imgString = System.Convert.ToBase64String(s.Data);
                    sb.Append("<div style=\"width:100%;max-width:20em;\" >");
                    sb.Append("     <img style=\"width:100%;\" src=\" data:image/jpeg;base64," + imgString + "\" alt=\"Logo\" title=\"Signature\"/>");
                    sb.Append("</div>");
                }
                else
                {
                    sb.Append("<div style=\"font-size: 1em; font-family: Verdana; padding: 5px;width:100%;display:block;color: black;\">");
                    sb.Append("<h2 style=\"font-size: 1em\">No signature was taken because</h2><p>" + WebUtility.HtmlEncode(s.NoSigReason) + "<p></div>");
                }
                sb.Append("<div style=\"font-size: 1em; font-family: Verdana; padding: 5px;width:50%;display:inline-block;color: black;\">");
                sb.Append("     <h2 style=\"font-size: 1em\">Name</h2>");
                sb.Append("     <p>" + WebUtility.HtmlEncode(s.SigneeName) + "</p>");
                sb.Append("</div>");
                sb.Append("<div style=\"font-size: 1em; font-family: Verdana; padding: 5px;width:50%; display:inline-block;color: black;\">");
                sb.Append("     <h2 style=\"font-size: 1em\">Date</h2>");
                sb.Append("     <p>" + s.DT.ToString("dd/MMM/yyyy HH:mm") + "</p>");
                sb.Append("</div>");
                sb.Append("</div>");
                sb.Append("</div>"); //to give more space between each signature
            }
            sb.Append("</div>");
            return sb.ToString();
        }

        /// <summary>
        /// Renders one full-width control and reports through borderBottomAdded whether it drew a
        /// block with a bottom border. AddControls passes that back in as lastCtrlHadBorder for the
        /// next control. Recharge controls and controls without data return an empty string and
        /// report false.
        /// </summary>
        private string AddFullWidthControl(MatchedTemplateData data, ElementLocation elementLocation, bool lastCtrlHadBorder, out bool borderBottomAdded)
        {
            string ret = "";
            string innerText = null;


            // Notes are taken from data.JobNotes and not from JobData, so a connectnotes control
            // can render even when its JobData is empty.
            if (data.TemplateWrapper.Type == "connectnotes")
            {
                innerText = GetNotesValue(data, ElementLocation.FWControl, ExtendedJobSheet.NotesHeaderColour, ExtendedJobSheet.Textsize);
            }
            else
            {

                // Recharge values are shown inside task rows through hasRecharges, not as their
                // own block.
                if (data.TemplateWrapper.Type.ToLower() == "custom" && data.TemplateWrapper.Name.ToLower() == "recharge")
                {
                    //no action
                    borderBottomAdded = false;
                    return "";
                }
                else if (data.TemplateWrapper.Type == "label")
                {
                    StringBuilder sb = new StringBuilder();

                    sb.Append("<div style=\" ");

                    // A label adds a top border only when the previous control left no bottom
                    // border, so two adjacent bordered blocks never draw a double line.
                    if (!lastCtrlHadBorder)
                    {
                        sb.Append("border-top: solid #aaa 1px;");
                    }

                    sb.Append("font-family: Verdana; " + ExtendedJobSheet.Textsize + "; padding: 5px; padding-top:20px; width: 100%; float:left; display:block; border-bottom: solid #aaa 1px;overflow: hidden;overflow: hidden;\">");
                    sb.Append("<h2 style=\"font-family: Verdana; margin: 0 0 5px 0; font-size:1.5em; \">");
                    sb.Append(data.TemplateWrapper.LabelText);
                    sb.Append("</h2>");
                    sb.Append("</div>");

                    ret = sb.ToString();

                    borderBottomAdded = true;
                    return ret;

                }
                else if (data.JobData != null && data.JobData.Value != null && data.JobData.Value.Trim() != "")
                {

                    // Reached only when JobData has non-blank text. Each type below picks its own
                    // renderer, and an unmatched type falls through to the encoded text.
                    var t = data.TemplateWrapper.Type;

                    // ListViewTypes is checked first, so any type it contains takes this branch
                    // even if a later test also names it.
                    if (TemplateWrapperItem.ListViewTypes.Contains(t))
                    {
                        innerText = GetListViewValue(data, ElementLocation.FWControl);
                    }
                    else if (data.TemplateWrapper.Type.ToLower() == "custom" && data.TemplateWrapper.Name.ToLower() == "survey")
                    {
                        innerText = GetListViewValue(data, ElementLocation.FWControl);
                    }
                    else if (t == "advlistview")
                    {
                        innerText = GetAdvancedListViewValue(data, ElementLocation.FWControl);
                    }
                    else if (t == "assetlist" || t == "assetslistview")
                    {
                        innerText = GetAssetsValue(data, ElementLocation.FWControl);
                    }
                    else if (t == "jobhistory")
                    {
                        // When history is suppressed, innerText stays null and the control
                        // produces no output and no border.
                        if (!m_suppressJobHistory)
                        {
                            innerText = m_jsMaker.GetJobHistoryValue(data, ElementLocation.FWControl);
                        }
                    }
                    else if (t == "stockordered")
                    {
                        innerText = m_jsMaker.GetStockOrderedValue(data, ElementLocation.FWControl);
                    }
                    else if (t == "stockused")
                    {
                        innerText = m_jsMaker.GetStockUsedValue(data, ElementLocation.FWControl);
                    }
                    else if (t == "barcodelist" && IsCallingSystemLite())
                    {
                        // Only Lite systems read barcode items from JobData here. On other systems
                        // a barcodelist falls to the final branch and prints its encoded text.
                        innerText = GetBarcodeListValue(data, ElementLocation.FWControl);
                    }
                    else
                    {
                        // The text is HTML-encoded, and then the encoded "<br>" produced by
                        // SanitiseTextBoxData is turned back into a real line break, so "x<br>y"
                        // shows on two lines while any other markup shows as text.
                        innerText = WebUtility.HtmlEncode(data.JobData.Value).Replace("&lt;br&gt;", "<br>");
                    }
                }
                else if (data.HandheldJobData != null && data.HandheldJobData.Trim() != "")
                {
                    // Handheld data is used only when JobData is missing or blank, and it is
                    // encoded without restoring line breaks.
                    innerText = WebUtility.HtmlEncode(data.HandheldJobData);
                }
            }

            // Nothing is written for an empty result, which is how suppressed history, empty lists
            // and blank values disappear.
            if (innerText != null && innerText != "")
            {
                //old style is the inline css version (most compatible with old email clients)
                if (!ExtendedJobSheet.NewTable)
                {
                    // Uses the CSS manager's rules for fwcontrol divs and h2 headings, while the
                    // new style below writes its own inline styles with the configured text size.
                    ret = "<div class=\"fwcontrol\" " + m_inlineCSSManager.GetStyle("div", "fwcontrol", ElementLocation.FWControl) + ">";

                    ret += "<h2 " + m_inlineCSSManager.GetStyle("h2", "", ElementLocation.FWControl) + " \">" + data.TemplateWrapper.LabelText + "</h2>";

                    ret += innerText + "</div>";
                }
                else //new style more flexible for xf display and email clients that support the style tag
                {
                    StringBuilder sb = new StringBuilder();

                    sb.Append("<div style=\" ");
                    sb.Append("font-family: Verdana; " + ExtendedJobSheet.Textsize + "; padding: 5px; width: 100%; float:left; display:block; border-bottom: solid #aaa 1px;overflow: hidden;overflow: hidden;\">");
                    sb.Append("<h2 style=\"font-family: Verdana; margin: 0 0 5px 0; " + ExtendedJobSheet.Textsize + " \">"); //h2
                    sb.Append(data.TemplateWrapper.LabelText);
                    sb.Append("</h2>");

                    sb.Append("<div style=\"overflow: hidden; width:95%;\" >");
                    sb.Append("<div style=\"" + ExtendedJobSheet.Textsize + ";  display:block; padding: 2px; margin: 2px; background-color:#FFFFFF; overflow: hidden; width:95%;\" >");
                    sb.Append(innerText);
                    sb.Append("</div></div>");

                    ret = sb.ToString();

                }

            }

            // Reports true for both layouts whenever content was written, because both wrap it in
            // a bordered block.
            borderBottomAdded = innerText != null && innerText != "";

            return ret;



        }

        /// <summary>
        /// Lite barcode rendering from JobData. Each items/item becomes its own titleless
        /// NewStyleTableMaker table with Barcode and Photo fields. An item without a barcode or
        /// attachment child throws, because Element returns null.
        /// </summary>
        private string GetBarcodeListValue(MatchedTemplateData data, ElementLocation elementLocation)
        {
            StringBuilder sb = new StringBuilder();
            string title = "";

            // Reads only direct items children of JobData, so it yields nothing when the items
            // element is missing.
            var itemElements = data.JobData.Element("items").Elements("item").ToList();

            foreach (var itemEl in itemElements)
            {
                NewStyleTableValueList nstvl = new NewStyleTableValueList();

                nstvl.AddField("Barcode", itemEl.Element("barcode").Value);
                nstvl.AddField("Photo", itemEl.Element("attachment").Value);

                NewStyleTableMaker nstm = new NewStyleTableMaker(title, nstvl, ExtendedJobSheet, m_inlineCSSManager);
                sb.Append(nstm.GetValue(""));
            }

            return sb.ToString();
        }


        /// <summary>
        /// The new layout is used only when the job sheet enables NewTable and the template has not
        /// asked for a classic table. Otherwise the inline-CSS table is used.
        /// </summary>
        private string GetListViewValue(MatchedTemplateData data, ElementLocation elementLocation)
        {
            
            bool classicTable = data.TemplateWrapper.ClassicTable;
            if (ExtendedJobSheet.NewTable && !classicTable)
            {
                return GetListViewValueNewStyle(data);
            }
            else
            {
                return GetListViewValueOldStyle(data, elementLocation);
            }
        }

        
        /// <summary>
        /// Renders each parent row in bold, followed by its children, using the template's Android
        /// display field lists. Parents and children come from AdvancedListViewDataList, and the
        /// whole list sits inside one bordered div.
        /// </summary>
        public string GetAdvancedListViewValue(MatchedTemplateData data, ElementLocation elementLocation)
        {
            //advanced list view only comes from tablet so only one xml format to deal with

            AdvancedListViewDataList datalist = new AdvancedListViewDataList(data.JobData);
            StringBuilder sb = new StringBuilder();



            sb.Append("<div style=\"font-family: Verdana; font-size: 1em; padding: 5px; width: 100%; float:left; display:block; border-bottom: solid #aaa 1px; overflow: hidden;\">");

            foreach (var row in datalist)
            {
                sb.Append(row.ToHtml(data.TemplateWrapper));
            }

            sb.Append("</div>");

            return sb.ToString();
        }

        /// <summary>
        /// Assets always use the new layout, whatever NewTable or ClassicTable say.
        /// </summary>
        private string GetAssetsValue(MatchedTemplateData data, ElementLocation elementLocation)
        {
            return GetLAssetsValueNewStyle(data);
        }



        /// <summary>
        /// Builds an inline-CSS table. Task lists, the survey control and order lines go to
        /// GetListViewValueOldStyleTasks with fixed columns, and other lists use the template's
        /// ListViewDisplayFields.
        /// </summary>
        public string GetListViewValueOldStyle(MatchedTemplateData data, ElementLocation elementLocation)
        {
            //xml will include historic and isSurvey elements.

            string tasksOrSurvey = "";
            if (data.TemplateWrapper.Type.ToLower() == "tasklist")
                tasksOrSurvey = "tasks";
            else if (data.TemplateWrapper.Type.ToLower() == "custom" && data.TemplateWrapper.Name.ToLower() == "survey")
                tasksOrSurvey = "survey";

            bool isOrderLines = data.TemplateWrapper.Type.ToLower() == "orderslist";


            // The non-short-circuit | is harmless because both sides are plain booleans.
            if (!String.IsNullOrEmpty(tasksOrSurvey) | isOrderLines)
            {
                return GetListViewValueOldStyleTasks(data, elementLocation, tasksOrSurvey);
            }


            // Descendants collects item elements at any depth below JobData, unlike the new style,
            // which reads only items/item.
            List<XElement> items = data.JobData.Descendants("item").ToList();

            StringBuilder sb = new StringBuilder();

            if (items.Count > 0)
            {
                sb.Append("<table " + m_inlineCSSManager.GetStyle("table", "", elementLocation) + ">");
                // Column headings come from the first item only, so every item is expected to
                // carry the same child elements as that first item.
                sb.Append(GetListViewHeader(items[0], data.TemplateWrapper.ListViewFields.ListViewDisplayFields, elementLocation));
                sb.Append(GetListViewData(items, data.TemplateWrapper.ListViewFields.ListViewDisplayFields, elementLocation, tasksOrSurvey));
                sb.Append("</table>");
            }

            return sb.ToString();
        }

        /// <summary>
        /// A non-empty tasksOrSurvey selects the task columns, and an empty one means order lines.
        /// Returns an empty string when JobData has no item elements.
        /// </summary>
        private string GetListViewValueOldStyleTasks(MatchedTemplateData data, ElementLocation elementLocation, string tasksOrSurvey)
        {

            StringBuilder sb = new StringBuilder();

            List<XElement> items = data.JobData.Descendants("item").ToList();

            if (items.Count > 0)
            {

                List<ListViewDisplayField> fields;

                // Survey data uses the same columns as tasks. GetListViewData then uses
                // tasksOrSurvey to choose which items appear.
                if (!String.IsNullOrEmpty(tasksOrSurvey))
                {
                    fields = GetTaskDisplayFields();
                }
                else
                {
                    fields = GetOrderlinesDisplayFields();
                }

                sb.Append("<table " + m_inlineCSSManager.GetStyle("table", "", elementLocation) + ">");
                sb.Append(GetListViewHeader(items[0], fields, elementLocation));
                sb.Append(GetListViewData(items, fields, elementLocation, tasksOrSurvey));
                sb.Append("</table>");

            }

            return sb.ToString();

        }

        /// <summary>
        /// Fixed task columns in display order, each mapping a heading to a child element name.
        /// Lite adds Group and Entered by, plus Recharge when the template has a recharge control.
        /// Columns whose element an item lacks are skipped when the table is drawn.
        /// </summary>
        private List<ListViewDisplayField> GetTaskDisplayFields()
        {

            List<ListViewDisplayField> disFields = new List<ListViewDisplayField>();

            disFields.Add(new ListViewDisplayField("Seq", "seq"));
            disFields.Add(new ListViewDisplayField("Code", "code"));
            disFields.Add(new ListViewDisplayField("Description", "descr"));
            disFields.Add(new ListViewDisplayField("Req", "requiredqty"));
            disFields.Add(new ListViewDisplayField("Done", "doneqty"));
            disFields.Add(new ListViewDisplayField("UOM", "uom"));
            disFields.Add(new ListViewDisplayField("Skillset", "skillset"));
            disFields.Add(new ListViewDisplayField("Notes", "notes"));
            // These extra columns appear only in Lite, and hasRecharges must already have been set
            // by CreateJobSheet for the Recharge column to show.
            if (IsCallingSystemLite())
            {
                disFields.Add(new ListViewDisplayField("Group", "group"));
                disFields.Add(new ListViewDisplayField("Entered by", "addedby"));
                if (hasRecharges)
                {
                    disFields.Add(new ListViewDisplayField("Recharge", "recharge"));
                }
            }

            return disFields;


        }

        /// <summary>
        /// Fixed order-line columns in display order. The element names differ from tasks, for
        /// example lineno and description instead of seq and descr.
        /// </summary>
        private List<ListViewDisplayField> GetOrderlinesDisplayFields()
        {

            List<ListViewDisplayField> disFields = new List<ListViewDisplayField>();

            disFields.Add(new ListViewDisplayField("Line", "lineno"));
            disFields.Add(new ListViewDisplayField("Type", "linetype"));
            disFields.Add(new ListViewDisplayField("Code", "code"));
            disFields.Add(new ListViewDisplayField("Description", "description"));
            disFields.Add(new ListViewDisplayField("Ordered", "orderedqty"));
            disFields.Add(new ListViewDisplayField("Done", "doneqty"));
            disFields.Add(new ListViewDisplayField("Note", "note"));

            return disFields;


        }

        /// <summary>
        /// Reads direct assets/asset children of JobData and renders each asset through the
        /// template's AssetsTemplateData. Returns an empty string when there is no assets element
        /// or it has no asset children.
        /// </summary>
        private string GetLAssetsValueNewStyle(MatchedTemplateData data)
        {
            var assetsDataContainer = data.TemplateWrapper.AssetsTemplateData;

            XElement assets = data.JobData.Element("assets");

            StringBuilder sb = new StringBuilder();

            if (assets != null)
            {
                var children = assets.Elements("asset").ToList();
                if (children.Count > 0)
                {
                    foreach (XElement asset in children)
                    {
                        sb.Append(GetAssetItemHTML(asset, assetsDataContainer));
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Renders one asset as a two-column table: a bold summary row, a Lite-only row from
        /// GetHistoricalAssetText, then one label and value row per configured field, followed by a
        /// horizontal rule.
        /// </summary>
        private string GetAssetItemHTML(XElement asset, AssetsTemplateDataContainer dataContainer)
        {
            StringBuilder sb = new StringBuilder();

            // Every asset must have a template child, or this throws. Its text selects which
            // labels from the data container apply.
            string templateName = asset.Element("template").Value;

            // An asset whose template has no entry in the container is skipped entirely and
            // contributes an empty string.
            AssetsTemplateDataContainerItem dcItem = dataContainer.GetItemForTemplate(templateName);

            if (dcItem != null)
            {

                sb.Append("<table style=\"font - family: Verdana;" + ExtendedJobSheet.Textsize + "\">");
                sb.Append("<tbody>");
                sb.Append("<tr><td colspan = \"2\"><b>");

                sb.Append(GetGenericAssetText(asset));

                sb.Append("</b></td></tr>");

                // Equivalent to IsCallingSystemLite.
                if (CallingSystem == JobSheetBuilder.CallingSystem.LiteMobile || CallingSystem == JobSheetBuilder.CallingSystem.LiteServer)
                {
                    sb.Append("<tr><td colspan = \"2\"><b>");

                    sb.Append(GetHistoricalAssetText(asset));

                    sb.Append("</b></td></tr>");
                }



                // Each label key names a child element of the asset. Empty keys and elements
                // missing from this asset are skipped, and only the element value is HTML-encoded,
                // not the label.
                foreach (var item in dcItem.Labels)
                {
                    string key = item.Key;

                    if (key != "")
                    {
                        string fieldName = key;

                        XElement el = asset.Element(fieldName);

                        if (el != null)
                        {
                            var label = item.Value;
                            var value = el.Value;
                            sb.Append("<tr><td><b>");
                            sb.Append(label);
                            sb.Append("</b></td><td>");
                            sb.Append(WebUtility.HtmlEncode(value));
                            sb.Append("</td></tr>");
                        }
                    }

                }

                sb.Append("</tbody>");

                sb.Append("</table>");

                sb.Append("<hr>");

            }
            return sb.ToString();
        }

        private string GetHistoricalAssetText(XElement asset)
        {
            StringBuilder sbAHR = new StringBuilder();
            XElement hr = asset.Element("sequence");
            int seq = int.Parse(hr.Value);
            hr = asset.Element("maxsequenceno"); int maxSeq = int.Parse(hr.Value);
            hr = asset.Element("entereddt");
            string dt = "";
            if (hr != null) { dt = DateTime.Parse(hr.Value).Date.ToString("dd/MMM/yyyy"); }
            hr = asset.Element("iterationid");
            int iteration = int.Parse(hr.Value);
            hr = asset.Element("enteredbyname"); string enteredBy = "";
            if (hr != null) { enteredBy = hr.Value; }

            return sbAHR.ToString();
        }

        /// <summary>
        /// Joins the encoded values of eight fixed fields, in a fixed order, with a trailing space
        /// after each. Empty values are skipped, so type "Boiler", location "Loft" and nothing else
        /// gives "Boiler Loft ".
        /// </summary>
        private string GetGenericAssetText(XElement asset)
        {
            StringBuilder sb = new StringBuilder();

            List<string> coreFields = new List<string>();

            coreFields.Add("assettype");
            coreFields.Add("assetsubtype");
            coreFields.Add("location");
            coreFields.Add("description");
            coreFields.Add("make");
            coreFields.Add("model");
            coreFields.Add("category");
            coreFields.Add("subcategory");

            foreach (string field in coreFields)
            {
                // All eight elements must exist on the asset. A missing one makes my null and
                // throws on Value.
                XElement my = asset.Element(field);
                string val = my.Value;
                if (val != null && val != "")
                {
                    sb.Append(WebUtility.HtmlEncode(val));
                    sb.Append(" ");
                }           
                   
                
            }

            return sb.ToString();
        }


        /// <summary>
        /// Pairs parent rows with their child rows from an advanced list view's XML. Items are
        /// classed by rectype "p" or "c", case-insensitively, and each parent collects the children
        /// whose parentid text equals its id text exactly. Children whose parentid matches no
        /// parent are not kept.
        /// </summary>
        private class AdvancedListViewDataList : List<AdvancedListViewData>
        {
            public AdvancedListViewDataList(XElement xElement)
            {
                //group together rr into p and c

                List<XElement> items = xElement.Descendants("item").ToList();

                // Every item must have a rectype element, or the filter throws. Items of any other
                // rectype are ignored.
                List<XElement> parents = items.Where(c => c.Element("rectype").Value.ToLower() == "p").ToList();
                List<XElement> children = items.Where(c => c.Element("rectype").Value.ToLower() == "c").ToList();

                foreach (var p in parents)
                {
                    AdvancedListViewData algv = new AdvancedListViewData();
                    algv.Parent = p;

                    string parentID = p.Element("id").Value;

                    // Matching compares raw strings, so "7" and "07" count as different parents.
                    // Children keep their document order.
                    algv.Children = children.Where(c => c.Element("parentid").Value == parentID).ToList();

                    Add(algv);
                }
            }

        }

        /// <summary>
        /// One parent row and its children. ToHtml writes the parent as a bold header line and each
        /// child as a plain line beneath it.
        /// </summary>
        private class AdvancedListViewData
        {
            public XElement Parent { get; set; }
            public List<XElement> Children { get; set; }

            public AdvancedListViewData()
            {
                Children = new List<XElement>();
            }

            /// <summary>
            /// The parent uses AndroidDisplayFields and children use AndroidChildDisplayFields, so
            /// the two can show different columns.
            /// </summary>
            public string ToHtml(ITemplateWrapperItem templateWrapperItem)
            {

                StringBuilder sb = new StringBuilder();

                sb.Append(WriteHeader(templateWrapperItem.ListViewFields.AndroidDisplayFields));

                foreach (var child in Children)
                {
                    sb.Append(WriteChild(child, templateWrapperItem.ListViewFields.AndroidChildDisplayFields));
                }

                return sb.ToString();
            }

            /// <summary>
            /// A child line shows the encoded values of the chosen fields in the given field order,
            /// each followed by a space and without labels.
            /// </summary>
            private string WriteChild(XElement child, List<ListViewDisplayField> fieldDefs)
            {
                StringBuilder sb = new StringBuilder();

                NewStyleTableValueList nstvl = JobSheetMaker.GetFieldsWrapperFromDisplayFields(child.Elements().ToList(), fieldDefs);

                sb.Append("<div style=\"border-bottom: solid #aaa 1px; overflow: hidden; width:95%;\">");
                sb.Append("<div style=\"font-family: Verdana; font-size: 1em;\" >");

                foreach (var item in nstvl)
                {
                    sb.Append(WebUtility.HtmlEncode(item.Value));
                    sb.Append(" ");
                }

                sb.Append("</div></div>");

                return sb.ToString();
            }

            /// <summary>
            /// Same as WriteChild but for Parent and wrapped in bold. Parent must be set before
            /// this is called.
            /// </summary>
            private string WriteHeader(List<ListViewDisplayField> fieldDefs)
            {
                StringBuilder sb = new StringBuilder();
                NewStyleTableValueList nstvl = JobSheetMaker.GetFieldsWrapperFromDisplayFields(Parent.Elements().ToList(), fieldDefs);

                sb.Append("<div style=\"border-bottom: solid #aaa 1px; overflow: hidden; width:95%;\">");
                sb.Append("<div style=\"font-family: Verdana; font-size: 1em;\" >");

                sb.Append("<b>");
                foreach (var item in nstvl)
                {
                    sb.Append(WebUtility.HtmlEncode(item.Value));
                    sb.Append(" ");
                }

                sb.Append("</b></div></div>");

                return sb.ToString();

            }


        }


        /// <summary>
        /// New-layout barcode list taken from the first job's TemplateData, not from JobData.
        /// Returns an empty string when there is no barcode data, no wrapper named like the
        /// control, or the wrapper has no barcodes.
        /// </summary>
        internal string GetBarcodeListViewValueNewStyle(MatchedTemplateData data)
        {
            StringBuilder sb = new StringBuilder();

            // Always reads the first job's barcode data, even when several jobs are printed.
            var barcodeData = Input[0].TemplateData.BarcodeData;

            if (barcodeData == null) return "";

            // Wrapper and control names are compared case-insensitively. SingleOrDefault throws if
            // two wrappers share a name.
            BarcodeListViewWrapper bc = barcodeData.SingleOrDefault(s => s.ControlName.ToLower() == data.TemplateWrapper.Name.ToLower());

            if (bc == null || bc.Barcodes.Count == 0) return "";

            // The first barcode decides whether attachment and time fields are included at all. If
            // the first has neither, later barcodes that have them still leave them out.
            bool showAttachs = bc.Barcodes[0].Attachment != null;
            bool showDT = bc.Barcodes[0].DT != null;

            sb.Append("<div style=\"" + ExtendedJobSheet.Textsize + ";  display:block; padding: 2px; margin: 2px; background-color:#FFFFFF; overflow: hidden; width:95%;\" >");

            string title = bc.DisplayText;

            sb.Append("<div style=\"" + ExtendedJobSheet.Headingsize + ";\" >");
            sb.Append("<b>");
            sb.Append(title);
            sb.Append("</b></div>");

            foreach (var bar in bc.Barcodes)
            {
                NewStyleTableValueList nstvl = new NewStyleTableValueList();

                nstvl.Add(new NewStyleTableValue("Barcode", bar.Barcode));
                if (showDT && bar.DT != null)
                    nstvl.Add(new NewStyleTableValue("Time Added", bar.DT.Value.ToString("dd MMM HH:mm")));
                // The true flag marks the value as an image, whose base64 text NewStyleTableMaker
                // is given instead of plain text.
                if (showAttachs && bar.Attachment != null)
                    nstvl.Add(new NewStyleTableValue("Image", Convert.ToBase64String(bar.Attachment), true));



                NewStyleTableMaker nstm = new NewStyleTableMaker("", nstvl, ExtendedJobSheet, m_inlineCSSManager);
                sb.Append(nstm.GetValue(""));
            }

            sb.Append("</div>");


            return sb.ToString();
        }



        /// <summary>
        /// Classic-table barcode list from the first job's data. The header and rows use the same
        /// showAttachs and showDT flags, so their columns line up, and the result is wrapped in a
        /// table cell holding an fwcontrol div headed by the control label.
        /// </summary>
        internal string GetBarcodeListViewValueOldStyle(MatchedTemplateData data)
        {

            StringBuilder sb = new StringBuilder();



            var barcodeData = Input[0].TemplateData.BarcodeData;

            if (barcodeData == null) return "";



            BarcodeListViewWrapper bc = barcodeData.SingleOrDefault(s => s.ControlName.ToLower() == data.TemplateWrapper.Name.ToLower());

            if (bc == null || bc.Barcodes.Count == 0) return "";

            // Like the new style, the first barcode decides for every row whether the image and
            // time columns exist.
            bool showAttachs = bc.Barcodes[0].Attachment != null;

            bool showDT = bc.Barcodes[0].DT != null;

            sb.Append("<table " + m_inlineCSSManager.GetStyle("table", "", ElementLocation.Main) + ">");
            sb.Append(GetBarcodeListViewHeader(showAttachs, showDT));
            sb.Append(GetBarcodeListViewData(bc.Barcodes, showAttachs, showDT));
            sb.Append("</table>");
            sb.Append("</div>");

            // The control's label goes into the h2 without encoding, and the table built above
            // follows it.
            return "<table " + m_inlineCSSManager.GetStyle("table", "", ElementLocation.Main) + "><tr><td " + m_inlineCSSManager.GetStyle("td", "", ElementLocation.Main) + "><div class=\"fwcontrol\" " + m_inlineCSSManager.GetStyle("div", "fwcontrol", ElementLocation.FWControl) + "><h2 " + m_inlineCSSManager.GetStyle("h2", "", ElementLocation.FWControl) + ">" + data.TemplateWrapper.LabelText + "</h2>" + sb.ToString() + "</div></td></tr></table>";

        }

        /// <summary>
        /// One row per barcode. Optional cells are always written when their column is on and are
        /// left empty for a barcode without a value, keeping rows aligned with
        /// GetBarcodeListViewHeader.
        /// </summary>
        private string GetBarcodeListViewData(List<BarcodeItem> items, bool showAttachments, bool showDT)
        {
            StringBuilder sb = new StringBuilder();

            foreach (var item in items)
            {
                sb.Append("<tr>");

                sb.Append("<td " + m_inlineCSSManager.GetStyle("td", "", ElementLocation.FWControl) + ">");
                sb.Append(WebUtility.HtmlEncode(item.Barcode));
                sb.Append("</td>");

                // Times use day, month abbreviation and 24-hour time without a year.
                if (showDT)
                {
                    sb.Append("<td " + m_inlineCSSManager.GetStyle("td", "", ElementLocation.FWControl) + ">");
                    sb.Append(item.DT != null ? item.DT.Value.ToString("dd MMM HH:mm") : "");
                    sb.Append("</td>");
                }


                if (showAttachments)
                {
                    sb.Append("<td " + m_inlineCSSManager.GetStyle("td", "", ElementLocation.FWControl) + ">");

                    sb.Append(item.Attachment != null ? this.GetBarcodeImage(item.Attachment) : "");
                    sb.Append("</td>");
                }

                sb.Append("</tr>");
            }

            return sb.ToString();
        }



        /// <summary>
        /// Base64-encodes the bytes and passes them to the static overload, which builds the image
        /// markup.
        /// </summary>
        private string GetBarcodeImage(byte[] image)
        {
            return GetBarcodeImage(Convert.ToBase64String(image));
        }

        /// <summary>
        /// Wraps already-base64 data in a right-floated div with the image capped at 8em wide,
        /// labelled as JPEG whatever the actual format.
        /// </summary>
        public static string GetBarcodeImage(string imgString)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<div style=\"display:inline;margin-right:auto;margin-left:auto;margin-bottom:10px;float:right;padding:5px;max-width:8em\">");
            sb.Append("<img style=\"max-width:8em;\" src=\" data:image/jpeg;base64," + imgString + "\" alt=\"Logo\" title=\"Logo\"/></div>");
            return sb.ToString();
        }


        /// <summary>
        /// Header cells follow the same order as GetBarcodeListViewData: Barcode, then DT if shown,
        /// then Image if shown.
        /// </summary>
        private string GetBarcodeListViewHeader(bool showAttachments, bool showDT)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<tr>");

            sb.Append("<th " + m_inlineCSSManager.GetStyle("th", "", ElementLocation.Main) + ">");
            sb.Append("Barcode");
            sb.Append("</th>");

            if (showDT)
            {
                sb.Append("<th " + m_inlineCSSManager.GetStyle("th", "", ElementLocation.Main) + ">");
                sb.Append("DT");
                sb.Append("</th>");
            }


            if (showAttachments)
            {
                sb.Append("<th " + m_inlineCSSManager.GetStyle("th", "", ElementLocation.Main) + ">");
                sb.Append("Image");
                sb.Append("</th>");
            }
            sb.Append("</tr>");
            return sb.ToString();
        }



        /// <summary>
        /// New-layout list view: one block per direct items/item child of JobData. Tasks, the
        /// survey control and order lines get titled tables, and other lists get field tables.
        /// Returns an empty string when there is no items element.
        /// </summary>
        internal string GetListViewValueNewStyle(MatchedTemplateData data)
        {
            //xml will include historic and isSurvey elements.

            XElement items = data.JobData.Element("items");

            StringBuilder sb = new StringBuilder();

            if (items != null)
            {
                var children = items.Elements("item").ToList();
                // The survey control is treated as a task list here. Unlike the old style, items
                // are not filtered by their issurvey flag.
                var areTasks = data.TemplateWrapper.Type.ToLower() == "tasklist" || (data.TemplateWrapper.Type.ToLower() == "custom" && data.TemplateWrapper.Name.ToLower() == "survey");
                var areOrderlines = data.TemplateWrapper.Type.ToLower() == "orderslist";

                if (children.Count > 0)
                {
                    foreach (var item in children)
                    {
                        sb.Append(GetNewStyleValueForItem(item, areTasks, areOrderlines, data.TemplateWrapper));
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Sends tasks and order lines to the titled renderer and every other list item to
        /// GetNewStyleValueForItemNotTasks.
        /// </summary>
        private string GetNewStyleValueForItem(XElement item, bool isTasks, bool isOrderLines, ITemplateWrapperItem templateWrapper)
        {

            if (isTasks || isOrderLines)
            {
                return GetNewStyleValueForItemTasksOrLines(item, templateWrapper, isTasks);
            }
            else
            {
                return GetNewStyleValueForItemNotTasks(item, templateWrapper);
            }
        }

        /// <summary>
        /// Builds one titled table for a task or order line. A historic value of "y" in any case
        /// greys the table. An item with no child elements gives an empty string.
        /// </summary>
        private string GetNewStyleValueForItemTasksOrLines(XElement item, ITemplateWrapperItem templateWrapper, bool isTasks)
        {
            string ret = "";

            var childElements = item.Elements().ToList();

            if (childElements.Count > 0)
            {
                XElement histElement = item.Element("historic");
                bool historic = false;
                // A missing historic element counts as not historic.
                if (histElement != null)
                {
                    historic = histElement.Value.ToLower() == "y";
                }

                string title = GetTasksOrLinesTitle(childElements, templateWrapper, isTasks);

                var fieldsWrapper = GetNewStyleValueForTasksOrLinesItem(childElements, templateWrapper, isTasks);

                NewStyleTableMaker nstm = new NewStyleTableMaker(title, fieldsWrapper, ExtendedJobSheet, m_inlineCSSManager);

                // #C0C0C0 is passed to GetValue for historic items, and an empty string for
                // current ones.
                ret = nstm.GetValue(historic ? "#C0C0C0" : "");

            }

            return ret;
        }

        /// <summary>
        /// For assetlist items only a bold title of location, make and model is written and no
        /// field table follows. Other list items get a field table and no title. An item without
        /// children gives an empty string.
        /// </summary>
        private string GetNewStyleValueForItemNotTasks(XElement item, ITemplateWrapperItem templateWrapper)
        {
            StringBuilder sb = new StringBuilder();
            var childElements = item.Elements().ToList();

            if (childElements.Count > 0)
            {
                sb.Append("<div style=\"" + ExtendedJobSheet.Textsize + ";  display:block; padding: 2px; margin: 2px; background-color:#FFFFFF; overflow: hidden; width:95%;\" >");

                string title = "";
                // Only the exact lower-case type "assetlist" takes the title path. Any other type
                // gives an empty title, so no heading div is written.
                if (templateWrapper.Type == "assetlist")
                {
                    title = GetAssetsTitle(childElements, templateWrapper);
                }

                if (title != "")
                {
                    sb.Append("<div style=\"" + ExtendedJobSheet.Headingsize + ";\" >");
                    sb.Append("<b>");
                    sb.Append(WebUtility.HtmlEncode(title));
                    sb.Append("</b></div>");
                }

                if (templateWrapper.Type != "assetlist")
                {
                    sb.Append(GetNewStyleValueForNonTasksItem(childElements, templateWrapper));
                }

                sb.Append("</div>");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Chooses the fields for a task or order-line table. Non-empty AndroidExtraDisplayFields
        /// win. With no AndroidDisplayFields, a fixed default set is used. When
        /// AndroidDisplayFields is set but no extra fields are, fieldsWrapper stays null and is
        /// returned as it is.
        /// </summary>
        private NewStyleTableValueList GetNewStyleValueForTasksOrLinesItem(List<XElement> childElements, ITemplateWrapperItem templateWrapper, bool isTasks)
        {
            NewStyleTableValueList fieldsWrapper = null;

            // Extra fields are matched case-insensitively through
            // GetFieldsWrapperFromDisplayFields, so missing elements are skipped instead of
            // throwing.
            if (templateWrapper.ListViewFields.AndroidExtraDisplayFields != null && templateWrapper.ListViewFields.AndroidExtraDisplayFields.Count > 0)
            {
                fieldsWrapper = GetFieldsWrapperFromDisplayFields(childElements, templateWrapper.ListViewFields.AndroidExtraDisplayFields);
            }
            else if (templateWrapper.ListViewFields.AndroidDisplayFields == null || templateWrapper.ListViewFields.AndroidDisplayFields.Count == 0)
            {
                // The default sets use Single, so a required element that is missing or repeated
                // throws InvalidOperationException and stops the whole sheet.
                fieldsWrapper = new NewStyleTableValueList();
                if (isTasks)
                {
                    // Required, Done, UOM and Notes must each appear exactly once in the item.
                    // Skillset is optional.
                    fieldsWrapper.AddField("Required", childElements.Single(n => n.Name == "requiredqty").Value);
                    fieldsWrapper.AddField("Done", childElements.Single(n => n.Name == "doneqty").Value);
                    fieldsWrapper.AddField("UOM", childElements.Single(n => n.Name == "uom").Value);
                    var skillSet = childElements.SingleOrDefault(n => n.Name == "skillset");
                    if (skillSet != null)
                    {
                        fieldsWrapper.AddField("Skillset", skillSet.Value);
                    }

                    var doneDtEl = childElements.SingleOrDefault(n => n.Name == "donedt");
                    if (doneDtEl == null || doneDtEl.Value == "0001-01-01 00:00:00")
                    {
                        doneDtEl = childElements.SingleOrDefault(n => n.Name == "completeddt");
                    }

                    fieldsWrapper.AddField("Notes", childElements.Single(n => n.Name == "notes").Value);

                    if (IsCallingSystemLite())
                    {
                        // Fields are added one by one, so if group exists but addedby does not,
                        // Group is kept and Entered By and Recharged are dropped when the
                        // exception is swallowed.
                        try
                        {
                            fieldsWrapper.AddField("Group", childElements.Single(n => n.Name == "group").Value);
                            fieldsWrapper.AddField("Entered By", childElements.Single(n => n.Name == "addedby").Value);
                            if (hasRecharges)
                            {
                                fieldsWrapper.AddField("Recharged", childElements.Single(n => n.Name == "recharge").Value);
                            }
                        }
                        catch
                        {
                            //some tasks xml do not contain these elements yet so ignore if this is the case
                        }
                    }

                }
                else
                {
                    // Order lines must carry exactly one each of linetype, orderedqty, doneqty and
                    // note.
                    fieldsWrapper.AddField("Type", childElements.Single(n => n.Name == "linetype").Value);
                    fieldsWrapper.AddField("Ordered", childElements.Single(n => n.Name == "orderedqty").Value);
                    fieldsWrapper.AddField("Done", childElements.Single(n => n.Name == "doneqty").Value);

                    var doneDtEl = childElements.SingleOrDefault(n => n.Name == "donedt");
                    if (doneDtEl == null || doneDtEl.Value == "0001-01-01 00:00:00")
                    {
                        doneDtEl = childElements.SingleOrDefault(n => n.Name == "completeddt");
                    }

                    fieldsWrapper.AddField("Note", childElements.Single(n => n.Name == "note").Value);
                }

            }

            return fieldsWrapper;
        }

        /// <summary>
        /// Returns "-" for a null element or text that DateTime.TryParse rejects under the current
        /// culture, and otherwise the date alone as day, month and four-digit year.
        /// </summary>
        private string GetTaskCompletedOnDate(XElement doneDTEl)
        {
            if (doneDTEl == null)
            {
                return "-";
            }
            else
            {
                DateTime dt;
                if (DateTime.TryParse(doneDTEl.Value, out dt))
                {
                    return dt.ToString("dd/MM/yyyy");
                }
                else
                {
                    return "-";
                }
            }
        }

        /// <summary>
        /// Static so AdvancedListViewData can use it. Output follows the order of displayFields,
        /// not the XML order. Names match case-insensitively, missing elements are skipped, and two
        /// elements whose names match the same field make SingleOrDefault throw.
        /// </summary>
        public static NewStyleTableValueList GetFieldsWrapperFromDisplayFields(List<XElement> childElements, List<ListViewDisplayField> displayFields)
        {
            NewStyleTableValueList fieldsWrapper = new NewStyleTableValueList();


            foreach (var displayField in displayFields)
            {
                // Compares the whole XName string in lower case, so elements in a namespace would
                // not match a plain template name.
                var el = childElements.SingleOrDefault(n => n.Name.ToString().ToLower() == displayField.TemplateName.ToLower());

                if (el != null)
                {
                    fieldsWrapper.AddField(displayField.DisplayName, el.Value);
                }
            }

            return fieldsWrapper;
        }

        /// <summary>
        /// Android display fields are used when the template defines any, and otherwise the classic
        /// list view fields, so one template can drive both layouts.
        /// </summary>
        private string GetNewStyleValueForNonTasksItem(List<XElement> data, ITemplateWrapperItem templateWrapper)
        {
            //these are all non tasks or lines

            List<ListViewDisplayField> fields;
            if (templateWrapper.ListViewFields.AndroidDisplayFields != null && templateWrapper.ListViewFields.AndroidDisplayFields.Count > 0)
            {
                fields = templateWrapper.ListViewFields.AndroidDisplayFields;
            }
            else
            {
                fields = templateWrapper.ListViewFields.ListViewDisplayFields;
            }
            NewStyleTableValueList nstvl = GetFieldsWrapperFromDisplayFields(data, fields);
            NewStyleTableMaker nstm = new NewStyleTableMaker("", nstvl, ExtendedJobSheet, m_inlineCSSManager);

            return nstm.GetValue("");
        }


        /// <summary>
        /// Returns "location make model" with single spaces, for example "Loft Acme X1". Each of
        /// the three elements must appear exactly once, compared case-insensitively, or Single
        /// throws.
        /// </summary>
        private string GetAssetsTitle(List<XElement> data, ITemplateWrapperItem templateWrapper)
        {
            StringBuilder title = new StringBuilder();

            string location = data.Single(d => d.Name.ToString().ToLower() == "location").Value;
            string make = data.Single(d => d.Name.ToString().ToLower() == "make").Value;
            string model = data.Single(d => d.Name.ToString().ToLower() == "model").Value;

            title.Append(location + " ");
            title.Append(make + " ");
            title.Append(model);

            return title.ToString();
        }



        private string GetTitle(List<XElement> data, ITemplateWrapperItem templateWrapper)
        {
            StringBuilder title = new StringBuilder();
            if (templateWrapper.ListViewFields.AndroidDisplayFields == null || templateWrapper.ListViewFields.AndroidDisplayFields.Count == 0)
            {
                return "";
            }
            else
            {
                GetTitleFromDisplayFields(data, templateWrapper.ListViewFields.AndroidDisplayFields, title);
            }

            return title.ToString();
        }

        /// <summary>
        /// Appends the values of the listed fields to sb, separated by ", " with nothing after the
        /// last, so "3", "Fit" and "Valve" give "3, Fit, Valve". Fields missing from data are
        /// skipped.
        /// </summary>
        private static void GetTitleFromDisplayFields(List<XElement> data, List<ListViewDisplayField> fields, StringBuilder sb)
        {
            XElement el;

            List<string> stringVals = new List<string>();

            foreach (var displayField in fields)
            {
                // This match is case-sensitive on the element name, unlike
                // GetFieldsWrapperFromDisplayFields, so the template names must match the XML
                // exactly.
                el = data.SingleOrDefault(n => n.Name == displayField.TemplateName);

                if (el != null)
                {
                    stringVals.Add(el.Value);
                }
            }

            // The separator goes only between collected values, so skipped fields never leave a
            // stray comma.
            for (int i = 0; i < stringVals.Count; i++)
            {
                sb.Append(stringVals[i]);
                if (i != stringVals.Count - 1)
                {
                    sb.Append(", ");
                }
            }

        }

        /// <summary>
        /// With no Android display fields, the title is "seq: code - descr" for tasks or "lineno:
        /// code - description" for order lines, so seq 2, code PL1 and descr "Refit" give "2: PL1 -
        /// Refit". Otherwise the display fields are comma-joined.
        /// </summary>
        private string GetTasksOrLinesTitle(List<XElement> data, ITemplateWrapperItem templateWrapper, bool isTasks)
        {
            StringBuilder title = new StringBuilder();

            if (templateWrapper.ListViewFields.AndroidDisplayFields == null || templateWrapper.ListViewFields.AndroidDisplayFields.Count == 0)
            {

                // Tasks and order lines keep their sequence and description under different
                // element names, and both use code.
                string seq = isTasks ? "seq" : "lineno";
                string descr = isTasks ? "descr" : "description";
                string code = "code";

                var taskTitle = data.Single(n => n.Name == seq).Value;
                taskTitle += ": ";
                taskTitle += data.Single(n => n.Name == code).Value;
                taskTitle += " - ";
                taskTitle += data.Single(n => n.Name == descr).Value;

                return taskTitle;
            }
            else
            {
                GetTitleFromDisplayFields(data, templateWrapper.ListViewFields.AndroidDisplayFields, title);
            }

            return title.ToString();
        }

        /// <summary>
        /// Static, so other builders can reuse it. Writes one block per note: a coloured bold line
        /// with the author and time, then the encoded note text. Returns an empty string when
        /// JobNotes is null or empty.
        /// </summary>
        public static string GetNotesValue(MatchedTemplateData data, ElementLocation elementLocation, string titleColour, string textSize)
        {
            StringBuilder sb = new StringBuilder();
            // Checking for an empty list here lets callers treat an empty result as "no notes".
            if (data.JobNotes == null || data.JobNotes.Count == 0) return "";
            foreach (NotesObject n in data.JobNotes)
            {

                sb.Append("<div style=\"font-family: Verdana; " + textSize + ";  display:inline; width:100%;padding: 5px; float:left;\"><b style=\"color: " + titleColour + "\">");

                //if we have name in db use this else use login name
                if (n.EnteredByFullName != null && n.EnteredByFullName != "")
                {
                    sb.Append(WebUtility.HtmlEncode(n.EnteredByFullName));
                }
                else
                {
                    sb.Append(WebUtility.HtmlEncode(n.EnteredBy));
                }

                sb.Append(" ");
                sb.Append(n.EnteredDT.ToString("dd/MMM/yyyy HH:mm"));

                //add a visual cue that the note was entered on a differnt job to the one being displayed.
                if (n.EnteredOnOtherJob)
                {
                    // EnteredOnOtherJob adds the marker after the timestamp and inside the
                    // coloured bold header.
                    sb.Append(" (other)");
                }

                sb.Append("</b><br />");
                sb.Append(WebUtility.HtmlEncode(n.Note));
                sb.Append("</div>");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes one table row per item for the old-style list, filtered for tasks and survey.
        /// Historic rows are tinted, cells follow listViewDisplayFields order, and a field the item
        /// lacks gets no cell at all.
        /// </summary>
        private string GetListViewData(List<XElement> items, List<ListViewDisplayField> listViewDisplayFields, ElementLocation elementLocation, string taskOrSurvey)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var item in items)
            {
                var historic = item.Element("historic");
                var isSurvey = item.Element("issurvey");

                bool ishistoric;
                bool isSurveyTask;

                if (historic != null && historic.Value.ToLower() == "y")
                {
                    ishistoric = true;
                }
                else
                {
                    ishistoric = false;
                }

                if (isSurvey != null && isSurvey.Value.ToLower() == "y")
                {
                    isSurveyTask = true;
                }
                else
                {
                    isSurveyTask = false;
                }

                // With the survey control (tasksOrSurvey "survey"), only items whose issurvey is
                // "y" are shown.
                if (!(taskOrSurvey == "survey" && !isSurveyTask))
                {
                    // A task list hides survey items only when the template also has a survey
                    // control, so those items appear under the survey and are not listed twice.
                    if (!(taskOrSurvey == "tasks" && hasSurveyControl && isSurveyTask))
                    {
                        sb.Append("<tr>");

                        var children = item.Elements();
                        foreach (var field in listViewDisplayFields)
                        {
                            var child = children.SingleOrDefault(n => n.Name.LocalName.ToLower() == field.TemplateName.ToLower());
                            if (child != null)
                            {

                                // Historic items pass a tint colour to the CSS manager for each
                                // cell. Current items use the plain td style.
                                if (ishistoric)
                                {
                                    sb.Append("<td " + m_inlineCSSManager.GetStyle("td", "", elementLocation, "", "#a39c80") + ">");
                                }
                                else
                                {
                                    sb.Append("<td " + m_inlineCSSManager.GetStyle("td", "", elementLocation) + ">");
                                }
                                // A value of exactly "N" prints as an empty cell. This check runs
                                // before the donedt handling, so it applies to every column.
                                if (child.Value == "N")
                                {
                                    sb.Append("");
                                }
                                else if (field.TemplateName.ToLower() == "donedt")
                                {

                                    // A donedt holding the minimum-date text falls back to the
                                    // item's completeddt. GetTaskCompletedOnDate then prints "-"
                                    // when neither gives a usable date.
                                    if (child == null || child.Value == "0001-01-01 00:00:00")
                                    {
                                        child = children.SingleOrDefault(n => n.Name == "completeddt");
                                    }
                                    sb.Append(GetTaskCompletedOnDate(child));
                                }
                                else
                                {
                                    sb.Append(WebUtility.HtmlEncode(child.Value));
                                }

                                sb.Append("</td>");
                            }
                        }

                        sb.Append("</tr>");
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes one th per display field that exists on the given item, normally the first, with
        /// the matching done case-insensitively on the local name as in GetListViewData.
        /// </summary>
        private string GetListViewHeader(XElement item, List<ListViewDisplayField> listViewDisplayFields, ElementLocation elementLocation)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<tr>");
            var children = item.Elements();
            foreach (var field in listViewDisplayFields)
            {
                // SingleOrDefault throws if the item has two children whose names match the field
                // case-insensitively.
                var childEle = children.SingleOrDefault(n => n.Name.LocalName.ToLower() == field.TemplateName.ToLower());
                if (childEle != null)
                {
                    sb.Append("<th nowrap " + m_inlineCSSManager.GetStyle("th", "", elementLocation) + ">");
                    sb.Append(field.DisplayName);
                    sb.Append("</th>");
                }
            }
            sb.Append("</tr>");
            return sb.ToString();
        }

        /// <summary>
        /// Writes the doctype, head with title and a style rule for bold headings, opens body, and
        /// adds the banner with company name, address and optional logo. The body is closed by
        /// CreateJobSheet.
        /// </summary>
        private string BuildTopHeader(JobSheetMakerInput input)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01 Transitional//EN\">");
            sb.Append("<html>");
            sb.Append("<head>");
            sb.Append("<title>" + input.DisplayJobType + " " + input.JobNumber + "</title>");
            sb.Append("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=iso-8859-1\"/>");
            sb.Append("<style>");
            sb.Append("#jobSheetHolder h1,#jobSheetHolder h2,#jobSheetHolder h3,#jobSheetHolder h4,#jobSheetHolder h5,#jobSheetHolder h6,.h1,.h2,.h3,.h4,.h5,.h6{ font-weight:bold;}");
            sb.Append("</style>");
            sb.Append("</head>");
            sb.Append("<body>");
            // CompanyDisplayAddress is appended as given, so any markup it holds, such as line
            // breaks, is rendered.
            sb.Append("<div style=\"font-family:Verdana;width:100%;padding:5px;overflow:hidden;border-bottom:solid #aaa 1px\">");
            sb.Append("<div style=\"font-family:Verdana;" + ExtendedJobSheet.Headingsize + ";display:inline;padding:1em;float:left;color:#aaa;font-weight:bold\">");
            if (CompanyDisplayName != "")
            {
                sb.Append("<h1 style=\"margin-top:0px\">" + CompanyDisplayName + "</h1>");
            }
            sb.Append(CompanyDisplayAddress);
            sb.Append("</div>");
            // The logo needs both the "y" setting, in any case, and non-null bytes.
            if (ExtendedJobSheet.Displaylogo.ToLower() == "y" && Logo != null)
            {

                string imgString = System.Convert.ToBase64String(Logo);
                sb.Append("<div style=\"display:inline;margin-right:auto;margin-left:auto;margin-bottom:10px;float:right;padding:5px;max-width:300px\">");
                sb.Append("<img style=\"max-width:300px;\" src=\" data:image/jpeg;base64," + imgString + "\" alt=\"Logo\" title=\"Logo\"/></div>");
            }
            sb.Append("</div>");
            return sb.ToString();
        }

        private string RemoveTrailingField(string imgString)
        {
            if (imgString.Substring(imgString.Length - 4) == "2Q==")
            {
                imgString = imgString.Substring(0, imgString.Length - 4);
            }

            return imgString;
        }

        /// <summary>
        /// Writes the job type and number heading and, when customer XML exists, the address box,
        /// escalation, contact details and, unless archived, status, dates of work, visit times and
        /// process-by.
        /// </summary>
        private string BuildCustomerJobOverview(JobSheetMakerInput input)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<div id=\"CustomerJobOverviewSection\" style=\"font-family:Verdana;width:100%;padding:5px;overflow:hidden;border-bottom:solid #aaa 1px;position:relative\">");
            sb.Append("<div style=\"font-family:Verdana;display:inline;padding:1em;float:right\">");
            sb.Append("<h1 style=\"font-family:Verdana;display:inline\">" + input.DisplayJobType + " " + input.JobNumber + "</h1>");
            sb.Append("</div>");
            // Without customer XML only the job type and number heading is written.
            if (CustomerXML != null)
            {
                sb.Append(CreateCustomerHeaderBox());

                if (this.EscalationSetting != null)
                {
                    this.AddEscalation(sb);
                }

                this.AddCustomerField("telephone", "Telephone", sb);
                this.AddCustomerField("mobile", "Mobile", sb);
                AddCustomerField("email", "Email", sb, true);

                // Archive sheets leave out everything about the current state and timing of the
                // job.
                if (IsArchive == false)
                {
                    //status
                    if (input.Status != null && input.Status != "")
                    {
                        sb.Append("<div class=\"hidefromprint\" style=\"font-family:Verdana;" + ExtendedJobSheet.Textsize + ";display:inline;padding:1em;float:left\"><h2 style=\"font-family:Verdana;margin:0 0 .8em 0;" + ExtendedJobSheet.Headingsize + "\">Status</h2>");
                        sb.Append(input.Status + "<br>");
                        sb.Append("</div>");
                    }

                    // GetDatesOfWork puts the current iteration's period first when there is one,
                    // so firstPeriod below is the current visit.
                    List<PeriodTimes> allPeriods = GetDatesOfWork(input);

                    AddDateOfWorkIfPresent(sb, allPeriods);

                    if (allPeriods.Count > 0)
                    {
                        // Target, travel, arrival, done and on-site values come only from this
                        // first period, and each also needs its ExtendedJobSheet Show flag.
                        PeriodTimes firstPeriod = allPeriods[0];
                        AddTargetDateIfPresent(sb, firstPeriod);
                        AddStartTravelTimeIfPresent(sb, firstPeriod);
                        AddArrivalTimeIfPresent(sb, firstPeriod);
                        AddDoneTimeIfPresent(sb, firstPeriod);
                        AddOnsiteTimeIfPresent(sb, firstPeriod);
                    }

                    // Process-by shows only when this setting is "y" in any case and GetProcessBy
                    // finds a non-empty processbydt.
                    if (ExtendedJobSheet.DisplayProcessBy.ToLower() == "y")
                    {
                        //process by
                        string pb = GetProcessBy(input);
                        if (pb != "")
                        {
                            sb.Append("<div style=\"font-family:Verdana;" + ExtendedJobSheet.Textsize + ";display:inline;padding:1em;float:left\"><h2 style=\"font-family:Verdana;margin:0 0 .8em 0;" + ExtendedJobSheet.Headingsize + "\">Process By</h2>");
                            sb.Append(pb);
                            sb.Append("</div>");
                        }
                    }
                }
            }

            sb.Append("</div>");


            return sb.ToString();


        }

        /// <summary>
        /// Lite-only Description section. The typed description (jobinputdescription), if present,
        /// replaces title and description. A project strand adds "Project:" and "Job:" labels. The
        /// section is skipped when title, description and typed description are all empty.
        /// </summary>
        private string BuildJobOverview(JobSheetMakerInput input)
        {
            XElement test;

            string projectStrand = null;
            test = input.JobXML.Element("projectstranddescription");
            if (test != null)
            {
                projectStrand = test.Value;
            }

            string jobTitle = null;
            test = input.JobXML.Element("jobtitle");
            if (test != null)
            {
                jobTitle = test.Value;
            }

            string jobDescription = null;
            test = input.JobXML.Element("jobdescription");
            if (test != null)
            {
                jobDescription = test.Value;
            }

            string jobDescriptionRawInput = null;
            test = input.JobXML.Element("jobinputdescription");
            if (test != null)
            {
                jobDescriptionRawInput = test.Value;
            }


            // A strand that is present but empty counts as not supplied.
            bool isProjectStrandSupplied = projectStrand != null && projectStrand != "";

            List<string> strOut = new List<string>();

            // The typed text is HTML-encoded, while jobTitle, jobDescription and projectStrand
            // below are written as they are.
            if (jobDescriptionRawInput != null && jobDescriptionRawInput != "")
            {
                //use the description as inputted from the keyboard instead of using the bits back saved in db.
                if (isProjectStrandSupplied)
                {
                    strOut.Add("<b>Project:</b> " + WebUtility.HtmlEncode(jobDescriptionRawInput));
                }
                else
                {
                    strOut.Add(WebUtility.HtmlEncode(jobDescriptionRawInput));
                }                
            }
            else if (isProjectStrandSupplied)
            {             
                // For example strand "Roof", title "T" and description "D" with no typed text give
                // the lines "Project: T", "D" and "Job: Roof".
                strOut.Add("<b>Project:</b> " + jobTitle);
                strOut.Add(jobDescription);               
            }
            else
            {
                strOut.Add(jobTitle);
                strOut.Add(jobDescription);              
            }

            if (isProjectStrandSupplied)
            {
                strOut.Add("<b>Job:</b> " + projectStrand);
            }

            StringBuilder sb = new StringBuilder();

            // A project strand alone does not create the section. At least one of the three
            // description values must be non-empty.
            if ((jobTitle != null && jobTitle != "") || (jobDescription != null && jobDescription != "") || (jobDescriptionRawInput != null && jobDescriptionRawInput != ""))
            {

                sb.Append("<div id=\"JobOverviewSection\" style=\"font-family:Verdana;width:100%;padding:5px;overflow:hidden;position:relative\">");
                sb.Append("<div style=\"font-family:Verdana;font-size:1em;padding:5px;width:100%;float:left;display:block;border-bottom:solid #aaa 1px;overflow:hidden;overflow:hidden;\">");
                sb.Append("    <h2 style=\"font-family:Verdana;margin: 0 0 5px 0;font-size:1.5em;\">Description</h2>");
                foreach (string o in strOut)
                {
                    sb.Append("<div style=\"font-family:Verdana;" + ExtendedJobSheet.Textsize + ";\">");
                    sb.Append(o);
                    sb.Append("</div>");
                }
                sb.Append("</div>");
                sb.Append("</div>");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes the target date alone, as day, month and four-digit year, when the period has one
        /// and ShowTargetDate is on. The three time boxes that follow apply the same rule with
        /// their own flags and include hours and minutes.
        /// </summary>
        private void AddTargetDateIfPresent(StringBuilder sb, PeriodTimes periodTime)
        {
            if (periodTime.TargetDT != null && m_extendedJobSheet.ShowTargetDate)
            {
                sb.Append("<div style=\"font-family:Verdana;" + ExtendedJobSheet.Textsize + ";display:inline;padding:1em;float:left\"><h2 style=\"font-family:Verdana;margin:0 0 .8em 0;" + ExtendedJobSheet.Headingsize + "\">Target Date</h2>");
                sb.Append(periodTime.TargetDT.Value.ToString("dd/MM/yyyy") + "<br>");
                sb.Append("</div>");
            }
        }

        private void AddStartTravelTimeIfPresent(StringBuilder sb, PeriodTimes periodTime)
        {
            if (periodTime.StartTravelDT != null && m_extendedJobSheet.ShowStartedTravellingDT)
            {
                sb.Append("<div style=\"font-family:Verdana;" + ExtendedJobSheet.Textsize + ";display:inline;padding:1em;float:left\"><h2 style=\"font-family:Verdana;margin:0 0 .8em 0;" + ExtendedJobSheet.Headingsize + "\">Started Travelling</h2>");
                sb.Append(periodTime.StartTravelDT.Value.ToString("dd/MM/yyyy HH:mm") + "<br>");
                sb.Append("</div>");
            }
        }

        private void AddArrivalTimeIfPresent(StringBuilder sb, PeriodTimes periodTime)
        {
            if (periodTime.ArrivedDT != null && m_extendedJobSheet.ShowArrivedDT)
            {
                sb.Append("<div style=\"font-family:Verdana;" + ExtendedJobSheet.Textsize + ";display:inline;padding:1em;float:left\"><h2 style=\"font-family:Verdana;margin:0 0 .8em 0;" + ExtendedJobSheet.Headingsize + "\">Arrived</h2>");
                sb.Append(periodTime.ArrivedDT.Value.ToString("dd/MM/yyyy HH:mm") + "<br>");
                sb.Append("</div>");
            }
        }

        private void AddDoneTimeIfPresent(StringBuilder sb, PeriodTimes periodTime)
        {
            if (periodTime.DoneDT != null && m_extendedJobSheet.ShowDoneDT)
            {
                sb.Append("<div style=\"font-family:Verdana;" + ExtendedJobSheet.Textsize + ";display:inline;padding:1em;float:left\"><h2 style=\"font-family:Verdana;margin:0 0 .8em 0;" + ExtendedJobSheet.Headingsize + "\">Done</h2>");
                sb.Append(periodTime.DoneDT.Value.ToString("dd/MM/yyyy HH:mm") + "<br>");
                sb.Append("</div>");
            }
        }

        private void AddOnsiteTimeIfPresent(StringBuilder sb, PeriodTimes periodTime)
        {
            if (periodTime.OnSiteTime != null && m_extendedJobSheet.ShowOnSiteTime)
            {
                sb.Append("<div style=\"font-family:Verdana;" + ExtendedJobSheet.Textsize + ";display:inline;padding:1em;float:left\"><h2 style=\"font-family:Verdana;margin:0 0 .8em 0;" + ExtendedJobSheet.Headingsize + "\">On Site Time</h2>");
                sb.Append(ConvertToTimeString(periodTime.OnSiteTime.Value) + "<br>");
                sb.Append("</div>");
            }
        }

        /// <summary>
        /// Formats minutes as hours and two-digit minutes, so 135 becomes "2:15". The h specifier
        /// is the hours part of the span, 0 to 23, so a total of a day or more shows without its
        /// days.
        /// </summary>
        private static string ConvertToTimeString(int mins)
        {
            return TimeSpan.FromMinutes(mins).ToString("h\\:mm");
        }

        /// <summary>
        /// Writes the Date of Work box listing every period that has a scheduled date, one per
        /// line. When more than one is listed, the first, normally the current visit, is bold.
        /// Periods without a scheduled date are left out.
        /// </summary>
        private void AddDateOfWorkIfPresent(StringBuilder sb, List<PeriodTimes> periodTimes)
        {
            StringBuilder visits = new StringBuilder();
            bool addedAnyPeriods = false;

            periodTimes = periodTimes.Where(p => p.ScheduledDT != null).ToList();

            if (periodTimes.Count > 0)
            {
                visits.Append("<div style=\"font-family:Verdana;" + ExtendedJobSheet.Textsize + ";display:inline;padding:1em;float:left\"><h2 style=\"font-family:Verdana;margin:0 0 .8em 0;" + ExtendedJobSheet.Headingsize + "\">Date of Work</h2>");
                for (int pi = 0; pi < periodTimes.Count; pi++)
                {
                    addedAnyPeriods = true;
                    // With a single period nothing is bold, because there is nothing to single
                    // out.
                    if (pi == 0 && periodTimes.Count > 1)
                    {
                        visits.Append("<b>");
                        visits.Append(AddDateOfWorkItem(periodTimes[pi]));
                        visits.Append("</b><br>");
                    }
                    else
                    {
                        visits.Append(AddDateOfWorkItem(periodTimes[pi]));
                        visits.Append("<br>");
                    }
                }
                visits.Append("</div>");
            }

            if (addedAnyPeriods)
            {
                sb.Append(visits);
            }
        }

        /// <summary>
        /// Gives the scheduled date followed by "(completed by X)" when DoneDT is set, or
        /// "(assigned to X)" when only AssignedTo is set. "by X" is omitted for a completed period
        /// with no assignee, and an unassigned, unfinished period shows the date alone.
        /// </summary>
        private string AddDateOfWorkItem(PeriodTimes periodTime)
        {
            StringBuilder chunks = new StringBuilder();

            chunks.Append(periodTime.ScheduledDT.Value.ToString("dd/MM/yyyy"));

            // Completion takes precedence, so a finished period never shows its assignment
            // wording.
            if (periodTime.DoneDT != null)
            {
                chunks.Append(" (completed");
                if (periodTime.AssignedTo != null && periodTime.AssignedTo != "")
                {
                    chunks.Append(" by " + periodTime.AssignedTo);
                }
                chunks.Append(")");
            }
            else if (periodTime.AssignedTo != null && periodTime.AssignedTo != "")
            {
                chunks.Append(" (assigned");
                if (periodTime.AssignedTo != null && periodTime.AssignedTo != "")
                {
                    chunks.Append(" to " + periodTime.AssignedTo);
                }
                chunks.Append(")");
            }

            return chunks.ToString();
        }

        /// <summary>
        /// Collects periods from JobXML periods and periods/related, in document order. When
        /// CurrentIterationID is positive, the list is sorted by scheduled date and the period with
        /// that ID is moved to the front.
        /// </summary>
        private List<PeriodTimes> GetDatesOfWork(JobSheetMakerInput input)
        {
            List<PeriodTimes> ret = new List<PeriodTimes>();

            XElement periods = input.JobXML.Element("periods");
            ret.AddRange(GetDatesOfWork(input, periods));

            if (periods != null)
            {
                // Related periods sit inside the periods element, so they are looked up only when
                // periods exists.
                XElement related = periods.Element("related");
                ret.AddRange(GetDatesOfWork(input, related));
            }

            // With no positive current iteration, the document order is kept unsorted.
            if (input.CurrentIterationID > 0)
            {
                // OrderBy on a nullable date puts periods without a scheduled date before dated
                // ones. SingleOrDefault on the next line throws if two periods share the current
                // ID.
                ret = ret.OrderBy(d => d.ScheduledDT).ToList();

                //put the current iteration first
                PeriodTimes current = ret.SingleOrDefault(p => p.ID == input.CurrentIterationID);
                if (current != null)
                {
                    ret.Remove(current);
                    ret.Insert(0, current);
                }
            }

            return ret;
        }

        /// <summary>
        /// Turns each direct period child into a PeriodTimes, setting only the values present as
        /// elements. Returns an empty list for a null element, so callers may pass a missing
        /// periods or related node.
        /// </summary>
        private List<PeriodTimes> GetDatesOfWork(JobSheetMakerInput input, XElement periods)
        {
            List<PeriodTimes> ret = new List<PeriodTimes>();

            if (periods != null)
            {
                PeriodTimes period;
                XElement el;

                foreach (XElement ss in periods.Elements())
                {
                    // Other child elements, such as related, are skipped here and read by the
                    // outer overload.
                    if (ss.Name.LocalName == "period")
                    {
                        period = new PeriodTimes();
                        ret.Add(period);

                        el = ss.Element("scheduleddt");
                        if (el != null)
                        {
                            // Scheduled and target dates keep only the date part, while travel,
                            // arrival and done keep their time of day.
                            period.ScheduledDT = JobSheetMakerBase.ConvertDT(el.Value).Date;
                        }

                        el = ss.Element("duration");
                        if (el != null)
                        {
                            // Duration and on-site time are parsed with invariant culture and must
                            // be plain integers, or int.Parse throws.
                            period.Duration = int.Parse(el.Value, CultureInfo.InvariantCulture);
                        }

                        el = ss.Element("targetdt");
                        if (el != null)
                        {
                            period.TargetDT = JobSheetMakerBase.ConvertDT(el.Value).Date;
                        }

                        el = ss.Element("onsitetime");
                        if (el != null)
                        {
                            period.OnSiteTime = int.Parse(el.Value, CultureInfo.InvariantCulture);
                        }

                        el = ss.Element("starttraveldt");
                        if (el != null)
                        {
                            period.StartTravelDT = JobSheetMakerBase.ConvertDT(el.Value);
                        }

                        el = ss.Element("arriveddt");
                        if (el != null)
                        {
                            period.ArrivedDT = JobSheetMakerBase.ConvertDT(el.Value);
                        }

                        el = ss.Element("donedt");
                        if (el != null)
                        {
                            period.DoneDT = JobSheetMakerBase.ConvertDT(el.Value);
                        }

                        el = ss.Element("assignedto");
                        if (el != null)
                        {
                            period.AssignedTo = el.Value;
                        }

                        el = ss.Element("id");
                        if (el != null)
                        {
                            period.ID = int.Parse(el.Value);
                        }
                    }
                }
            }

            return ret;
        }


        /// <summary>
        /// Writes a print-hidden box titled Escalation, with the setting's name on its hex colour.
        /// Callers check EscalationSetting for null first.
        /// </summary>
        private void AddEscalation(StringBuilder sb)
        {
            sb.Append("<div class=\"hidefromprint\" style=\"font-family:Verdana;" + ExtendedJobSheet.Textsize + ";display:inline;padding:1em;float:left\"><h2 style=\"font-family:Verdana;margin:0 0 .8em 0;" + ExtendedJobSheet.Headingsize + "\">");
            sb.Append("Escalation");
            sb.Append("</h2>");
            sb.Append("<div style=\"background-color:" + this.EscalationSetting.HexColour + "\">");
            sb.Append(this.EscalationSetting.Name);
            sb.Append("</div>");
            sb.Append("</div>");
        }

        /// <summary>
        /// Writes one titled box for a non-empty customer element. Email becomes a mailto link in a
        /// new tab, and other values have all spaces removed and are then encoded.
        /// </summary>
        private void AddCustomerField(string elementName, string displayTitle, StringBuilder sb, bool isEmail = false)
        {
            XElement ele = CustomerXML.Element(elementName);
            if (ele != null && ele.Value != null && ele.Value != "")
            {
                sb.Append("<div style=\"font-family:Verdana;" + ExtendedJobSheet.Textsize + ";display:inline;padding:1em;float:left\"><h2 style=\"font-family:Verdana;margin:0 0 .8em 0;" + ExtendedJobSheet.Headingsize + "\">");
                sb.Append(displayTitle);
                sb.Append("</h2>");
                if (isEmail)
                {
                    string email = WebUtility.HtmlEncode(ele.Value);
                    sb.Append("<a href=\"mailto:" + email + "\" target=\"_blank\">" + email + "</a>");
                }
                else
                {
                    // Spaces are removed before encoding, so a phone number like "01234 567890"
                    // prints as "01234567890".
                    sb.Append(WebUtility.HtmlEncode(ele.Value.Replace(" ", "")));
                }
                sb.Append("</div>");
            }
        }

        /// <summary>
        /// A customer element name and its text, so SanitiseCustomerData can find address lines by
        /// name while keeping their order.
        /// </summary>
        class CustomerProperty
        {
            public string Name { get; set; }
            public string Value { get; set; }

            public override string ToString()
            {
                return Name + ": " + Value;

            }

        }


        /// <summary>
        /// Builds the bordered address box in a fixed order: organisation, or else the personal
        /// name, then property, street, locality, town, county and postcode. It cleans the list,
        /// encodes each line followed by &lt;br&gt;, and returns an empty string when nothing is
        /// left.
        /// </summary>
        private string CreateCustomerHeaderBox()
        {
            List<CustomerProperty> orderedCustomer = new List<CustomerProperty>();

            // The personal name is added only when there is no non-empty organisation.
            if (!GetCustomerFieldIfPresent("organisation", ref orderedCustomer))
            {
                AppendCustomerName(ref orderedCustomer);
            }
            GetCustomerFieldIfPresent("property", ref orderedCustomer);
            GetCustomerFieldIfPresent("street", ref orderedCustomer);
            GetCustomerFieldIfPresent("locality", ref orderedCustomer);
            GetCustomerFieldIfPresent("town", ref orderedCustomer);
            GetCustomerFieldIfPresent("county", ref orderedCustomer);
            GetCustomerFieldIfPresent("postcode", ref orderedCustomer);


            // Must run before formatting, because it can merge the property number into the street
            // and drop lines.
            SanitiseCustomerData(orderedCustomer);

            StringBuilder formattedCustomer = new StringBuilder();

            for (int i = 0; i < orderedCustomer.Count; i++)
            {
                formattedCustomer.Append(WebUtility.HtmlEncode(orderedCustomer[i].Value) + "<br>");
            }

            string sFormattedCustomer = formattedCustomer.ToString();

            // No non-empty fields means no box at all, not even the heading.
            if (sFormattedCustomer == "")
                return "";

            formattedCustomer = new StringBuilder();

            formattedCustomer.Append("<div style=\"font-family:Verdana;" + ExtendedJobSheet.Textsize + ";display:inline;padding:1em;float:left;border:solid #aaa 1px\">");

            string displayName;
            // The heading is the customer control's label when one was found by GetCustomerTitle,
            // and otherwise "Property".
            if (CustomerTitle != null && CustomerTitle != "")
            {
                displayName = CustomerTitle;
            }
            else
            {
                displayName = "Property";
            }

            formattedCustomer.Append("<h2 style=\"font-family:Verdana;margin:0 0 .8em 0;" + ExtendedJobSheet.Headingsize + "\">" + displayName + "</h2>");
            formattedCustomer.Append(sFormattedCustomer);
            formattedCustomer.Append("</div>");

            return formattedCustomer.ToString();

        }

        /// <summary>
        /// Removes repeated address lines in place. Organisation is dropped when it equals
        /// property. A property that parses as an integer is joined onto the street, so "12" and
        /// "High Street" become "12 High Street", the property line is removed, and organisation is
        /// dropped if it now equals that street.
        /// </summary>
        private void SanitiseCustomerData(List<CustomerProperty> properties)
        {
            //don't allow org and prop to be same
            CustomerProperty orgCP = properties.SingleOrDefault(p => p.Name == "organisation");
            CustomerProperty propCP = properties.SingleOrDefault(p => p.Name == "property");
            // Values are compared exactly, so case or spacing differences keep both lines.
            if (orgCP != null && propCP != null && orgCP.Value == propCP.Value)
            {
                properties.Remove(orgCP);

            }

            //dont allow street and prop to be the same
            CustomerProperty streetCP = properties.SingleOrDefault(p => p.Name == "street");
            int testPropertyIsNum;
            if (propCP != null && streetCP != null)
            {
                // Only a whole number moves into the street. A value such as "12A" or "Flat 2"
                // stays on its own line.
                if (Int32.TryParse(propCP.Value, out testPropertyIsNum))
                {
                    //prop is a number so add this to the street and dont supply prop
                    streetCP.Value = propCP.Value + " " + streetCP.Value;
                    properties.Remove(propCP);

                    //and drop org if its the same as street
                    orgCP = properties.SingleOrDefault(p => p.Name == "organisation");

                    if (orgCP != null && orgCP.Value == streetCP.Value)
                    {
                        properties.Remove(orgCP);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a non-empty element as a name and value entry and returns whether it did so.
        /// CreateCustomerHeaderBox uses that result to choose between organisation and personal
        /// name.
        /// </summary>
        private bool GetCustomerFieldIfPresent(string elementName, ref List<CustomerProperty> properties)
        {
            bool ret = false;
            XElement ele = CustomerXML.Element(elementName);
            if (ele != null && ele.Value != null && ele.Value != "")
            {
                properties.Add(new CustomerProperty { Name = elementName, Value = ele.Value });
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Builds the personal name from title, initials and surname, each followed by a space, and
        /// adds it as "name" only when it has non-space text.
        /// </summary>
        private void AppendCustomerName(ref List<CustomerProperty> properties)
        {
            XElement ele;
            StringBuilder name = new StringBuilder();
            ele = CustomerXML.Element("title");
            if (ele != null && ele.Value != null && ele.Value != "")
            {
                name.Append(ele.Value + " ");
            }
            ele = CustomerXML.Element("initials");
            if (ele != null && ele.Value != null && ele.Value != "")
            {
                name.Append(ele.Value + " ");
            }
            ele = CustomerXML.Element("surname");
            if (ele != null && ele.Value != null && ele.Value != "")
            {
                name.Append(ele.Value + " ");
            }

            // The trimmed check decides whether to add, but the stored value keeps its trailing
            // space.
            if (name.ToString().Trim().Length > 0)
            {
                properties.Add(new CustomerProperty { Name = "name", Value = name.ToString() });
            }
        }

        /// <summary>
        /// Joins the text of each skillsets/skillset element with ", ", so "Gas" and "Electrical"
        /// give "Gas, Electrical". Returns an empty string when the element is missing.
        /// </summary>
        public string GetSkillsets(JobSheetMakerInput input)
        {
            string ret = "";
            XElement skillsets = input.JobXML.Element("skillsets");
            if (skillsets != null)
            {
                List<XElement> sks = skillsets.Elements("skillset").ToList();
                for (int i = 0; i < sks.Count; i++)
                {
                    ret += sks[i].Value;
                    if (i < sks.Count - 1)
                    {
                        ret += ", ";
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns an empty string when the priority element is missing or has empty text.
        /// </summary>
        public string GetPriority(JobSheetMakerInput input)
        {
            string ret = "";
            XElement priority = input.JobXML.Element("priority");
            if (priority != null)
            {
                if (priority.Value != "")
                {

                    ret = priority + "<br/>";
                }
            }
            return ret;
        }

        public string GetAssignedTo(JobSheetMakerInput input)
        {
            string ret = "";
            XElement assignedTo = input.JobXML.Element("assignedto");
            if (assignedTo != null)
            {
                if (assignedTo.Value != "")
                {
                    ret = assignedTo + "<br/>";
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the status description. When it contains "Finished", the username and the dt
        /// converted by JobSheetMakerBase.ConvertDT are appended. JobXML must contain a status
        /// element with a description, or this throws.
        /// </summary>
        public string GetStatus(JobSheetMakerInput input)
        {
            string ret = "";
            XElement varList = input.JobXML.Element("status");
            XElement statusDesc = varList.Element("description");
            ret += statusDesc.Value;
            // The match is case-sensitive and anywhere in the text, so any description containing
            // "Finished" gets the by and on suffix and needs username and dt elements.
            if (ret.Contains("Finished"))
            {
                string statusBy = varList.Element("username").Value;
                string statusDT = varList.Element("dt").Value;
                ret += " by " + statusBy + " on " + JobSheetMakerBase.ConvertDT(statusDT).ToString("dd/MMM/yyyy HH:mm");
            }

            return ret;
        }

        /// <summary>
        /// Returns processbydt converted and formatted with day, month name, year and time,
        /// followed by &lt;br/&gt;, or an empty string when the element is missing or empty.
        /// </summary>
        public string GetProcessBy(JobSheetMakerInput input)
        {
            string ret = "";
            XElement varList = input.JobXML.Element("processbydt");
            if (varList != null)
            {
                string processBy = varList.Value;
                XElement st = input.JobXML.Element("status");
                if (processBy != "")
                {
                    ret += JobSheetMakerBase.ConvertDT(processBy).ToString("dd/MMM/yyyy HH:mm") + "<br/>";
                }
            }

            return ret;
        }


        /// <summary>
        /// Returns the scheduled date of the first period under the first periods element in
        /// document order, or null when there is none. That period must have a scheduleddt element.
        /// </summary>
        public DateTime? GetFirstScheduledPeriodDT(JobSheetMakerInput input)
        {
            DateTime? ret = null;

            // Descendants also finds nested periods, but only the first one in document order is
            // used.
            List<XElement> periods = input.JobXML.Descendants("periods").ToList();
            if (periods.Count > 0)
            {
                List<XElement> subItems = periods[0].Elements().ToList();
                foreach (XElement ss in subItems)
                {
                    if (ss.Name.LocalName == "period")
                    {
                        ret = JobSheetMakerBase.ConvertDT(ss.Element("scheduleddt").Value);
                        break;
                    }
                }
            }


            return ret;
        }

        /// <summary>
        /// Returns the scheduled date of every direct period child of the first periods element, in
        /// document order. Related periods are not included, and each period must have scheduleddt.
        /// </summary>
        public List<DateTime> GetScheduledPeriodDTs(JobSheetMakerInput input)
        {
            List<DateTime> ret = new List<DateTime>();

            List<XElement> periods = input.JobXML.Descendants("periods").ToList();
            if (periods.Count > 0)
            {
                List<XElement> subItems = periods[0].Elements().ToList();
                foreach (XElement ss in subItems)
                {
                    if (ss.Name.LocalName == "period")
                    {
                        DateTime vDT = JobSheetMakerBase.ConvertDT(ss.Element("scheduleddt").Value);
                        ret.Add(vDT);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Builds one line per visit, "date, start to end", with main periods bold and related
        /// periods plain. All lines are sorted together by start time, and an empty string is
        /// returned when there is no periods element.
        /// </summary>
        public string GetScheduledFor(JobSheetMakerInput input)
        {

            List<XElement> periods = input.JobXML.Descendants("periods").ToList();

            List<ScheduledStringList> sslist = new List<ScheduledStringList>();


            if (periods.Count > 0)
            {
                string hs;
                DateTime dt;
                int dur;

                List<XElement> subItems = periods[0].Elements().ToList();
                foreach (XElement ss in subItems)
                {
                    if (ss.Name.LocalName == "period")
                    {
                        dt = JobSheetMakerBase.ConvertDT(ss.Element("scheduleddt").Value);
                        dur = int.Parse(ss.Element("duration").Value, CultureInfo.InvariantCulture);
                        // The end time is start plus duration in minutes, so a 09:00 start with
                        // duration 90 reads "09:00 to 10:30". Every period needs both scheduleddt
                        // and duration.
                        hs = "<b>" + dt.ToString("dd/MM/yyyy") + ", " + dt.ToString("HH:mm") + " to " + dt.AddMinutes(dur).ToString("HH:mm") + "</b><br/>";
                        sslist.Add(new ScheduledStringList { HTMLString = hs, DT = dt });
                    }
                }

                // Looks for related children under any periods element found, but only the first
                // related element is read.
                List<XElement> rltd = periods.Elements("related").ToList();
                if (rltd.Count > 0)
                {
                    subItems = rltd[0].Elements().ToList();
                    foreach (XElement ss in subItems)
                    {
                        if (ss.Name.LocalName == "period")
                        {
                            dt = JobSheetMakerBase.ConvertDT(ss.Element("scheduleddt").Value);
                            dur = int.Parse(ss.Element("duration").Value, CultureInfo.InvariantCulture);
                            // Related visits are written without bold, so after sorting the job's
                            // own visits stand out among them.
                            hs = dt.ToString("dd/MM/yyyy") + ", " + dt.ToString("HH:mm") + " to " + dt.AddMinutes(dur).ToString("HH:mm") + "<br/>";

                            sslist.Add(new ScheduledStringList { HTMLString = hs, DT = dt });
                        }
                    }
                }


                // Sorting by the parsed start time interleaves main and related visits
                // chronologically.
                sslist = sslist.OrderBy(o => o.DT).ToList();

                StringBuilder retsb = new StringBuilder();

                foreach (ScheduledStringList o in sslist)
                {
                    retsb.Append(o.HTMLString);
                }

                return retsb.ToString();

            }

            return "";
        }

        /// <summary>
        /// Pairs a formatted visit line with its start time so GetScheduledFor can sort the lines.
        /// </summary>
        private class ScheduledStringList
        {
            public string HTMLString;
            public DateTime DT;
        }


        private string FormatCustomerString(string rawData)
        {
            return Regex.Replace(rawData, Environment.NewLine, "<br/>");
        }


        /// <summary>
        /// Formats a customer control's XML as encoded lines for organisation, street, town,
        /// county, postcode and telephone, in that order. Missing elements are skipped.
        /// </summary>
        private string FormatCustomerString(XElement customerNode)
        {
            StringBuilder customerString = new StringBuilder();

            XElement temp;
            temp = customerNode.Element("organisation"); AddField(customerString, temp);
            temp = customerNode.Element("street"); AddField(customerString, temp);
            temp = customerNode.Element("town"); AddField(customerString, temp);
            temp = customerNode.Element("county"); AddField(customerString, temp);
            temp = customerNode.Element("postcode"); AddField(customerString, temp);
            temp = customerNode.Element("telephone"); AddField(customerString, temp);

            return customerString.ToString();
        }

        /// <summary>
        /// Appends the encoded text and then &lt;br/&gt; unless the builder is still empty, so an
        /// empty first value adds no leading break.
        /// </summary>
        private static void AddField(StringBuilder sb, XElement temp)
        {
            if (temp != null)
            {
                sb.Append(WebUtility.HtmlEncode(temp.Value));
                if (sb.Length > 0)
                {
                    sb.Append("<br/>");
                }
            }
        }

        /// <summary>
        /// Renders controls in order without job-type rules. Full-width and list types go through
        /// AddFullWidthControl with the previous border state. Other controls become inline boxes
        /// when they have data, and recharge controls are always skipped.
        /// </summary>
        public void AddControls(List<MatchedTemplateData> controls, ref StringBuilder sb, ElementLocation elementLocation)
        {
            //need to make sure consecutive customs remove the border

            bool lastCtrlHasBottomBorder = false;

            foreach (var mtd in controls)
            {

                // Recharge is skipped before anything else, so it also leaves the border state
                // unchanged.
                if (mtd.TemplateWrapper.Type.ToLower() == "custom" && mtd.TemplateWrapper.Name.ToLower() == "recharge")
                {
                    //don't display this.
                    continue;
                }

                // Fewer types are routed to full width here than in the four-argument overload.
                // Types such as listview or assetlist fall to the inline branch.
                if (mtd.TemplateWrapper.DisplayOnJobSheet == "fullwidth"
                    || mtd.TemplateWrapper.Type == "tasklist"
                    || mtd.TemplateWrapper.Type == "orderslist"
                    || mtd.TemplateWrapper.Type == "datalist"
                    || mtd.TemplateWrapper.Type == "itemlist")
                {
                    bool borderBottomAdded;
                    sb.Append(AddFullWidthControl(mtd, elementLocation, lastCtrlHasBottomBorder, out borderBottomAdded));
                    lastCtrlHasBottomBorder = borderBottomAdded;
                }
                else
                {
                    // Inline boxes have no bottom border, so a full-width label after them draws
                    // its own top border.
                    lastCtrlHasBottomBorder = false;

                    if (mtd.JobData != null && mtd.JobData.Value != null && mtd.JobData.Value.Trim() != "")
                    {
                        // Customer controls are listed line by line. jobhistory, stock and notes
                        // controls use their own renderers, and any other value goes through
                        // SanitiseForDate.
                        if (mtd.TemplateWrapper.Type == "customer")
                        {
                            sb.Append("<div class=\"control\" " + m_inlineCSSManager.GetStyle("div", "control", ElementLocation.None) + "><h2 " + m_inlineCSSManager.GetStyle("h2", "", ElementLocation.None) + ">" + mtd.TemplateWrapper.LabelText + "</h2>" +
                                       FormatCustomerString(mtd.JobData)
                                       + "</div>");
                        }
                        else if (mtd.TemplateWrapper.Type == "jobhistory")
                        {
                            if (!m_suppressJobHistory)
                            {
                                sb.Append(m_jsMaker.GetJobHistoryValue(mtd, elementLocation));
                            }
                        }
                        else if (mtd.TemplateWrapper.Type == "stockordered")
                        {
                            sb.Append(m_jsMaker.GetStockOrderedValue(mtd, elementLocation));
                        }
                        else if (mtd.TemplateWrapper.Type == "stockused")
                        {
                            sb.Append(m_jsMaker.GetStockUsedValue(mtd, elementLocation));
                        }
                        else if (mtd.TemplateWrapper.Type == "connectnotes")
                        {
                            sb.Append(GetNotesValue(mtd, ElementLocation.FWControl, ExtendedJobSheet.NotesHeaderColour, ExtendedJobSheet.Textsize));
                        }
                        else
                        {
                            sb.Append("<div class=\"control\" " + m_inlineCSSManager.GetStyle("div", "control", ElementLocation.None, mtd.TemplateWrapper.TextColour, "") + "><h2 " + m_inlineCSSManager.GetStyle("h2", "", ElementLocation.None) + ">" + mtd.TemplateWrapper.LabelText + "</h2>" + SanitiseForDate(mtd.JobData.Value) + "</div>");
                        }
                    }
                    else if (mtd.HandheldJobData != null && mtd.HandheldJobData.Trim() != "")
                    {
                        sb.Append("<div class=\"control\" " + m_inlineCSSManager.GetStyle("div", "control", ElementLocation.None) + "><h2 " + m_inlineCSSManager.GetStyle("h2", "", ElementLocation.None) + ">" + mtd.TemplateWrapper.LabelText + "</h2>" + SanitiseForDate(mtd.HandheldJobData) + "</div>");
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when any control has exactly this type and name after lower-casing the
        /// template values, so mdType and mdName must be passed in lower case.
        /// </summary>
        private bool CheckForTemplateControl(List<MatchedTemplateData> controls, string mdType, string mdName)
        {
            bool ret = false;
            foreach (var mtd in controls)
            {
                // break stops at the first match, because only whether one exists matters.
                if (mtd.TemplateWrapper.Type.ToLower() == mdType && mtd.TemplateWrapper.Name.ToLower() == mdName)
                {
                    ret = true;
                    break;
                }
            }


            return ret;
        }

        /// <summary>
        /// Per-job control rendering. Like the three-argument overload it adds survey, advanced,
        /// asset, listview and barcode types to the full-width routing, handles hyperlink and label
        /// inline, and for jobs of type "Project" shows only history and customer content.
        /// </summary>
        public void AddControls(List<MatchedTemplateData> controls, ref StringBuilder sb, ElementLocation elementLocation, JobSheetMakerInput input)
        {
            bool lastCtrlHasBottomBorder = false;

            foreach (var mtd in controls)
            {
                // Recharge is included in this test so that it enters the full-width branch and is
                // skipped there.
                if (mtd.TemplateWrapper.DisplayOnJobSheet == "fullwidth"
                    || mtd.TemplateWrapper.Type == "tasklist"
                    || mtd.TemplateWrapper.Type == "orderslist"
                    || (mtd.TemplateWrapper.Type.ToLower() == "custom" && mtd.TemplateWrapper.Name.ToLower() == "survey")
                    || mtd.TemplateWrapper.Type == "datalist"
                    || mtd.TemplateWrapper.Type == "itemlist" || mtd.TemplateWrapper.Type == "advlistview"
                    || mtd.TemplateWrapper.Type == "assetlist" || mtd.TemplateWrapper.Type == "assetslistview"
                    || mtd.TemplateWrapper.Type == "listview"
                    || mtd.TemplateWrapper.Type == "barcodelist"
                    || (mtd.TemplateWrapper.Type.ToLower() == "custom" && mtd.TemplateWrapper.Name.ToLower() == "recharge"))
                {
                    // For a Project job, a full-width control renders only when its Name is
                    // "jobhistory". Non-Project jobs render every full-width control.
                    if (input.JobType != "Project" || mtd.TemplateWrapper.Name == "jobhistory")
                    {
                        if (mtd.TemplateWrapper.Type.ToLower() == "custom" && mtd.TemplateWrapper.Name.ToLower() == "recharge")
                        {
                            //don't display this.
                            continue;
                        }
                        else if (mtd.TemplateWrapper.Type == "barcodelist")
                        {
                            bool classicTable = mtd.TemplateWrapper.ClassicTable;
                            // Barcode lists take the new layout only when NewTable is on and the
                            // template does not ask for a classic table, and they bypass border
                            // tracking.
                            if (ExtendedJobSheet.NewTable && !classicTable)
                            {
                                sb.Append(GetBarcodeListViewValueNewStyle(mtd));
                            }
                            else
                            {
                                sb.Append(GetBarcodeListViewValueOldStyle(mtd));
                            }
                        }
                        else
                        {
                            bool borderBottomAdded;
                            sb.Append(AddFullWidthControl(mtd, elementLocation, lastCtrlHasBottomBorder, out borderBottomAdded));
                            lastCtrlHasBottomBorder = borderBottomAdded;
                        }
                    }
                }
                else
                {
                    // Inline controls reset the border state whether or not they produce output,
                    // so the next full-width label gets a top border.
                    lastCtrlHasBottomBorder = false;

                    if (mtd.JobData != null && mtd.JobData.Value != null && mtd.JobData.Value.Trim() != "")
                    {
                        // Non-Project jobs render every inline type. Project jobs fall to the
                        // branches below, which show only customer and unsuppressed history.
                        if (input.JobType != "Project")
                        {
                            if (mtd.TemplateWrapper.Type == "customer")
                            {
                                sb.Append("<div class=\"control\" " + m_inlineCSSManager.GetStyle("div", "control", ElementLocation.None) + "><h2 " + m_inlineCSSManager.GetStyle("h2", "", ElementLocation.None) + ">" + mtd.TemplateWrapper.LabelText + "</h2>" +
                                    FormatCustomerString(mtd.JobData)
                                    + "</div>");
                            }
                            else if (mtd.TemplateWrapper.Type == "jobhistory")
                            {
                                if (!m_suppressJobHistory)
                                {
                                    sb.Append(m_jsMaker.GetJobHistoryValue(mtd, elementLocation));
                                }
                            }
                            else if (mtd.TemplateWrapper.Type == "stockordered")
                            {
                                sb.Append(m_jsMaker.GetStockOrderedValue(mtd, elementLocation));
                            }
                            else if (mtd.TemplateWrapper.Type == "stockused")
                            {
                                sb.Append(m_jsMaker.GetStockUsedValue(mtd, elementLocation));
                            }
                            else if (mtd.TemplateWrapper.Type == "connectnotes")
                            {
                                sb.Append(GetNotesValue(mtd, ElementLocation.FWControl, ExtendedJobSheet.NotesHeaderColour, ExtendedJobSheet.Textsize));
                            }
                            else if (mtd.TemplateWrapper.Type == "hyperlink")
                            {
                                sb.Append(GetHyperlink(mtd));
                            }
                            else if (mtd.TemplateWrapper.Type == "label")
                            {
                                sb.Append(GetLabelValue(mtd));
                            }
                            else
                            {
                                sb.Append("<div class=\"control\" " + m_inlineCSSManager.GetStyle("div", "control", ElementLocation.None, mtd.TemplateWrapper.TextColour, "") + "><h2 " + m_inlineCSSManager.GetStyle("h2", "", ElementLocation.None) + ">" + mtd.TemplateWrapper.LabelText + "</h2>" + SanitiseForDate(mtd.JobData.Value) + "</div>");
                            }
                        }
                        else if (mtd.TemplateWrapper.Type == "customer")
                        {
                            // For Project jobs the customer control is still shown, because the
                            // address applies to the whole project.
                            sb.Append("<div class=\"control\" " + m_inlineCSSManager.GetStyle("div", "control", ElementLocation.None) + "><h2 " + m_inlineCSSManager.GetStyle("h2", "", ElementLocation.None) + ">" + mtd.TemplateWrapper.LabelText + "</h2>" +
                                        FormatCustomerString(mtd.JobData)
                                        + "</div>");
                        }
                        else if (mtd.TemplateWrapper.Type == "jobhistory" && !m_suppressJobHistory)
                        {
                            sb.Append(m_jsMaker.GetJobHistoryValue(mtd, elementLocation));
                        }
                    }
                    else if (mtd.HandheldJobData != null && mtd.HandheldJobData.Trim() != "" && input.JobType != "Project")
                    {
                        // Handheld fallback data is shown only for non-Project jobs and only when
                        // JobData is blank.
                        sb.Append("<div class=\"control\" " + m_inlineCSSManager.GetStyle("div", "control", ElementLocation.None) + "><h2 " + m_inlineCSSManager.GetStyle("h2", "", ElementLocation.None) + ">" + mtd.TemplateWrapper.LabelText + "</h2>" + SanitiseForDate(mtd.HandheldJobData) + "</div>");
                    }
                }
            }

        }

        /// <summary>
        /// Writes only the control label as a heading inside a control div coloured by the
        /// template. The job value is not shown.
        /// </summary>
        private string GetLabelValue(MatchedTemplateData data)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<div class=\"control\" " + m_inlineCSSManager.GetStyle("div", "control", ElementLocation.None, data.TemplateWrapper.TextColour, "") + ">");
            sb.Append(" <h2 " + m_inlineCSSManager.GetStyle("h2", "", ElementLocation.None) + ">");
            sb.Append(data.TemplateWrapper.LabelText);
            sb.Append(" </h2>");
            sb.Append("</div>");

            return sb.ToString();
        }

        /// <summary>
        /// Makes a link whose target is the encoded job value and whose text is the control label,
        /// inside a control div coloured by the template.
        /// </summary>
        private string GetHyperlink(MatchedTemplateData data)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<div class=\"control\" " + m_inlineCSSManager.GetStyle("div", "control", ElementLocation.None, data.TemplateWrapper.TextColour, "") + ">");
            sb.Append("<a href=\"");
            // Encoding lets quotes and ampersands in the value stay inside the href attribute.
            sb.Append(WebUtility.HtmlEncode(data.JobData.Value));
            sb.Append("\">");
            sb.Append(data.TemplateWrapper.LabelText);
            sb.Append("</a>");
            sb.Append("</div>");

            return sb.ToString();
        }

        /// <summary>
        /// Returns "-" for any value that DateTime.TryParse accepts under the current culture with
        /// a date before the year 2000, so a handheld empty date such as 0001-01-01 prints as a
        /// dash. Other values are shown as text.
        /// </summary>
        private string SanitiseForDate(string val)
        {//handheld results look like 0001-01-01
            bool badDate = false;
            DateTime dt;
            // Values that do not parse as dates skip the check and are always encoded.
            if (DateTime.TryParse(val, out dt))
            {
                // Any date at or after the start of 2000 counts as real and is printed as its
                // original text, not reformatted.
                if (dt < new DateTime(2000, 1, 1))
                {
                    badDate = true;
                }
            }


            if (!badDate)
            {
                // HTML-encoded, keeping the <br> line breaks SanitiseTextBoxData put in.
                return WebUtility.HtmlEncode(val).Replace("&lt;br&gt;", "<br>");
            }
            else
            {
                return "-";
            }
        }


        /// <summary>
        /// Gives title details for a job. Non-Project jobs get their type, the assigned-to text
        /// from GetAssignedTo and the scheduled visit times. Project jobs get their type plus "
        /// Overview" and empty strings for the others.
        /// </summary>
        public void GetTitleDate(JobSheetMakerInput input, out string dtVisits, out string jobType, out string doneBy)
        {
            if (input.JobType != "Project")
            {
                jobType = input.JobType;
                doneBy = GetAssignedTo(input);

                List<DateTime> vsd = GetScheduledPeriodDTs(input);
                dtVisits = "";
                // Visit times use day, month name, year and 24-hour time, with the separator only
                // between entries so none follows the last.
                for (int i = 0; i < vsd.Count; i++)
                {
                    dtVisits += vsd[i].ToString("dd/MMM/yyyy HH:mm");
                    if (i != vsd.Count - 1)
                    {
                        dtVisits += @"<br\>";
                    }
                }
            }
            else
            {
                // A Project job named "Project" yields "Project Overview".
                jobType = input.JobType + " Overview";
                doneBy = "";
                dtVisits = "";
            }
        }
    }
}
