using System;
using System.Globalization;
using System.Xml.Linq;

namespace JobSheetBuilder.TemplateWrapper
{
    /// <summary>
    /// Class ExtendedJobSheet.
    /// </summary>
    public class ExtendedJobSheet
    {
        #region Private Data

        /// <summary>
        /// The m_jobtitlesize
        /// </summary>
        private string m_jobtitlesize = "medium";
        /// <summary>
        /// The m_jobtitlestyle
        /// </summary>
        private string m_jobtitlestyle = "underline";
        /// <summary>
        /// The m_headingsize
        /// </summary>
        private string m_headingsize = "medium";
        /// <summary>
        /// The m_headingstyle
        /// </summary>
        private string m_headingstyle = "normal";
        /// <summary>
        /// The m_textsize
        /// </summary>
        private string m_textsize = "small";
        /// <summary>
        /// The m_textstyle
        /// </summary>
        private string m_textstyle = "normal";
        /// <summary>
        /// The m_font
        /// </summary>
        private string m_font = "Trebuchet MS";
        /// <summary>
        /// The m_title
        /// </summary>
        private string m_title = "Other Relevant Jobs";
        /// <summary>
        /// The m_items
        /// </summary>
        private string m_items = "";
        /// <summary>
        /// The m_showPreviousJobsOnSeperateTabs
        /// </summary>
        private bool m_showPreviousJobsOnSeperateTabs = false;

        /// <summary>
        /// The m_headercolour
        /// </summary>
        private string m_headercolour = "green";
        /// <summary>
        /// The m_headerstyle
        /// </summary>
        private string m_headerstyle = "normal";
        /// <summary>
        /// The m_headeralign
        /// </summary>
        private string m_headeralign = "left";
        /// <summary>
        /// The m_datacolour
        /// </summary>
        private string m_datacolour = "#FFFFFF";
        /// <summary>
        /// The m_datastyle
        /// </summary>
        private string m_datastyle = "normal";
        /// <summary>
        /// The m_databorder
        /// </summary>
        private string m_databorder = "Y";
        /// <summary>
        /// The m_headerborder
        /// </summary>
        private string m_headerborder = "Y";
        /// <summary>
        /// The m_borders
        /// </summary>
        private string m_borders = "N";
        /// <summary>
        /// The m_dataalign
        /// </summary>
        private string m_dataalign = "left";

        /// <summary>
        /// The m_displayonjobsheet
        /// </summary>
        private string m_displayonjobsheet = "fullwidth";
        /// <summary>
        /// The m_shows the company header.
        /// </summary>
        private bool m_showCompanyHeader = true;
        /// <summary>
        /// The m_months previous jobs to display
        /// </summary>
        private int m_monthsPreviousJobsToDisplay = 1;
        /// <summary>
        /// The m_include attachments with old jobs
        /// </summary>
        private bool m_includeAttachmentsWithOldJobs;

        /// <summary>
        /// The m_displaylogo
        /// </summary>
        private string m_displaylogo = "N";
        /// <summary>
        /// The m_displaycreation
        /// </summary>
        private string m_displaycreation = "N";
        /// <summary>
        /// The m_displayscheduled
        /// </summary>
        private string m_displayscheduled = "N";

        /// <summary>
        /// The m_display process by
        /// </summary>
        private string m_displayProcessBy = "N";
        /// <summary>
        /// The m_display skillsets
        /// </summary>
        private string m_displaySkillsets = "N";
        /// <summary>
        /// The m_display priority
        /// </summary>
        private string m_displayPriority = "N";
        /// <summary>
        /// The m_display assigned to
        /// </summary>
        private string m_displayAssignedTo = "N";
        /// <summary>
        /// The m_display status
        /// </summary>
        private string m_displayStatus = "N";

        /// <summary>
        /// The four order defaults leave the notes section at 255, after stock used, stock ordered
        /// and job history, which sit at 200 to 202.
        /// </summary>
        private bool m_newTable = false;

        private int m_notesJobSheetOrder = 255;
        private int m_stockUsedJobSheetOrder = 200;
        private int m_stockOrderedJobSheetOrder = 201;
        private int m_jobHistoryJobSheetOrder = 202;

        /// <summary>
        /// The m_notes header colour
        /// </summary>
        private string m_notesHeaderColour = "blue";

        #endregion Private Data

        #region Properties

        /// <summary>
        /// Gets or sets the job title size.
        /// </summary>
        /// <value>The job title size.</value>
        public string JobTitleSize
        {
            // The size and style getters return CSS declarations rather than the raw setting, so
            // reading a property back does not give the value that was set; for example "large"
            // reads as "font-size: 1em".
            get { return SubSize(m_jobtitlesize); }
            set { m_jobtitlesize = value; }
        }

        /// <summary>
        /// Gets or sets the jobtitlestyle.
        /// </summary>
        /// <value>The jobtitlestyle.</value>
        public string Jobtitlestyle
        {
            // An unknown style such as "normal" reads back as an empty string, which means no
            // extra CSS.
            get {return SubStyle(m_jobtitlestyle); }
            set { m_jobtitlestyle = value; }
        }

        /// <summary>
        /// Gets or sets the headingsize.
        /// </summary>
        /// <value>The headingsize.</value>
        public string Headingsize
        {
            get { return SubSize(m_headingsize); }
            set { m_headingsize = value; }
        }

        /// <summary>
        /// Gets or sets the headingstyle.
        /// </summary>
        /// <value>The headingstyle.</value>
        public string Headingstyle
        {
            get {return SubStyle(m_headingstyle); }
            set { m_headingstyle = value; }
        }

        /// <summary>
        /// Gets or sets the textsize.
        /// </summary>
        /// <value>The textsize.</value>
        public string Textsize
        {
            get { return SubSize(m_textsize); }
            set { m_textsize = value; }
        }

        /// <summary>
        /// Gets or sets the textstyle.
        /// </summary>
        /// <value>The textstyle.</value>
        public string Textstyle
        {
            get { return SubStyle(m_textstyle); }
            set { m_textstyle = value; }
        }


        /// <summary>
        /// Gets or sets the font.
        /// </summary>
        /// <value>The font.</value>
        public string Font
        {
            get { return m_font; }
            set { m_font = value; }
        }


        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get { return m_title; }
            set { m_title = value; }
        }

        /// <summary>
        /// Gets or sets the items.
        /// </summary>
        /// <value>The items.</value>
        public string Items
        {
            get { return m_items; }
            set { m_items = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show previous jobs on seperate tabs].
        /// </summary>
        /// <value><c>true</c> if [show previous jobs on seperate tabs]; otherwise, <c>false</c>.</value>
        public bool ShowPreviousJobsOnSeperateTabs
        {
            get { return m_showPreviousJobsOnSeperateTabs; }
            set { m_showPreviousJobsOnSeperateTabs = value; }
        }

        /// <summary>
        /// Gets or sets the headercolour.
        /// </summary>
        /// <value>The headercolour.</value>
        public string Headercolour
        {
            get { return m_headercolour; }
            set { m_headercolour = value; }
        }

        /// <summary>
        /// Gets or sets the headerstyle.
        /// </summary>
        /// <value>The headerstyle.</value>
        public string Headerstyle
        {
            get { return SubStyle(m_headerstyle); }
            set { m_headerstyle = value; }
        }

        /// <summary>
        /// Gets or sets the headeralign.
        /// </summary>
        /// <value>The headeralign.</value>
        public string Headeralign
        {
            get { return m_headeralign; }
            set { m_headeralign = value; }
        }

        /// <summary>
        /// Gets or sets the datacolour.
        /// </summary>
        /// <value>The datacolour.</value>
        public string Datacolour
        {
            get { return m_datacolour; }
            set { m_datacolour = value; }
        }

        /// <summary>
        /// Gets or sets the datastyle.
        /// </summary>
        /// <value>The datastyle.</value>
        public string Datastyle
        {
            get { return SubStyle(m_datastyle); }
            set { m_datastyle = value; }
        }

        /// <summary>
        /// Gets or sets the databorder.
        /// </summary>
        /// <value>The databorder.</value>
        public string Databorder
        {
            get { return m_databorder; }
            set { m_databorder = value; }
        }

        /// <summary>
        /// Gets the data border for use.
        /// </summary>
        /// <value>The data border for use.</value>
        public string DataBorderForUse
        {
            // The *ForUse getters turn "Y" or "y" into a 1px grey solid border declaration; any
            // other value gives an empty string.
            get { return SubBorder(Databorder); }
        }

        /// <summary>
        /// Gets or sets the headerborder.
        /// </summary>
        /// <value>The headerborder.</value>
        public string Headerborder
        {
            get { return m_headerborder; }
            set { m_headerborder = value; }
        }

        /// <summary>
        /// Gets the header border for use.
        /// </summary>
        /// <value>The header border for use.</value>
        public string HeaderborderForUse
        {
            get { return SubBorder(Headerborder); }
        }

        /// <summary>
        /// Gets or sets the borders.
        /// </summary>
        /// <value>The borders.</value>
        public string Borders
        {
            get { return m_borders; }
            set { m_borders = value; }
        }

        /// <summary>
        /// Gets the borders for use.
        /// </summary>
        /// <value>The borders for use.</value>
        public string BordersForUse
        {
            get { return SubBorder(Borders); }
        }

        /// <summary>
        /// Gets or sets the dataalign.
        /// </summary>
        /// <value>The dataalign.</value>
        public string Dataalign
        {
            get { return m_dataalign; }
            set { m_dataalign = value; }
        }

        /// <summary>
        /// Gets or sets the displayonjobsheet.
        /// </summary>
        /// <value>The displayonjobsheet.</value>
        public string Displayonjobsheet
        {
            get { return m_displayonjobsheet; }
            set { m_displayonjobsheet = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show company header].
        /// </summary>
        /// <value><c>true</c> if [show company header]; otherwise, <c>false</c>.</value>
        public bool ShowCompanyHeader
        {
            get { return m_showCompanyHeader; }
            set { m_showCompanyHeader = value; }
        }


        /// <summary>
        /// Gets or sets the months previous jobs to display.
        /// </summary>
        /// <value>The months previous jobs to display.</value>
        public int MonthsPreviousJobsToDisplay
        {
            get { return m_monthsPreviousJobsToDisplay; }
            set { m_monthsPreviousJobsToDisplay = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [include attachments with old jobs].
        /// </summary>
        /// <value><c>true</c> if [include attachments with old jobs]; otherwise, <c>false</c>.</value>
        public bool IncludeAttachmentsWithOldJobs
        {
            get { return m_includeAttachmentsWithOldJobs; }
            set { m_includeAttachmentsWithOldJobs = value; }
        }

        /// <summary>
        /// Gets or sets the displaylogo.
        /// </summary>
        /// <value>The displaylogo.</value>
        public string Displaylogo
        {
            get { return m_displaylogo; }
            set { m_displaylogo = value; }
        }

        /// <summary>
        /// Gets or sets the displaycreation.
        /// </summary>
        /// <value>The displaycreation.</value>
        public string Displaycreation
        {
            get { return m_displaycreation; }
            set { m_displaycreation = value; }
        }

        /// <summary>
        /// Gets or sets the displayscheduled.
        /// </summary>
        /// <value>The displayscheduled.</value>
        public string Displayscheduled
        {
            get { return m_displayscheduled; }
            set { m_displayscheduled = value; }
        }

        /// <summary>
        /// Gets or sets the display process by.
        /// </summary>
        /// <value>The display process by.</value>
        public string DisplayProcessBy
        {
            get { return m_displayProcessBy; }
            set { m_displayProcessBy = value; }
        }

        /// <summary>
        /// Gets or sets the display skillsets.
        /// </summary>
        /// <value>The display skillsets.</value>
        public string DisplaySkillsets
        {
            get { return m_displaySkillsets; }
            set { m_displaySkillsets = value; }
        }

        /// <summary>
        /// Gets or sets the display priority.
        /// </summary>
        /// <value>The display priority.</value>
        public string DisplayPriority
        {
            get { return m_displayPriority; }
            set { m_displayPriority = value; }
        }

        /// <summary>
        /// Gets or sets the display assigned to.
        /// </summary>
        /// <value>The display assigned to.</value>
        public string DisplayAssignedTo
        {
            get { return m_displayAssignedTo; }
            set { m_displayAssignedTo = value; }
        }

        /// <summary>
        /// Gets or sets the display status.
        /// </summary>
        /// <value>The display status.</value>
        public string DisplayStatus
        {
            get { return m_displayStatus; }
            set { m_displayStatus = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [new table].
        /// </summary>
        /// <value><c>true</c> if [new table]; otherwise, <c>false</c>.</value>
        public bool NewTable
        {
            get { return m_newTable; }
            set { m_newTable = value; }
        }

        /// <summary>
        /// Gets or sets the notes job sheet order.
        /// </summary>
        /// <value>The notes job sheet order.</value>
        public int NotesJobSheetOrder
        {
            get { return m_notesJobSheetOrder; }
            set { m_notesJobSheetOrder = value; }
        }
        /// <summary>
        /// Gets or sets the stock used job sheet order.
        /// </summary>
        /// <value>The stock used job sheet order.</value>
        public int StockUsedJobSheetOrder
        {
            get { return m_stockUsedJobSheetOrder; }
            set { m_stockUsedJobSheetOrder = value; }
        }

        /// <summary>
        /// Gets or sets the stock ordered job sheet order.
        /// </summary>
        /// <value>The stock ordered job sheet order.</value>
        public int StockOrderedJobSheetOrder
        {
            get { return m_stockOrderedJobSheetOrder; }
            set { m_stockOrderedJobSheetOrder = value; }
        }

        /// <summary>
        /// Gets or sets the job history job sheet order.
        /// </summary>
        /// <value>The job history job sheet order.</value>
        public int JobHistoryJobSheetOrder
        {
            get { return m_jobHistoryJobSheetOrder; }
            set { m_jobHistoryJobSheetOrder = value; }
        }

        /// <summary>
        /// Gets or sets the notes header colour.
        /// </summary>
        /// <value>The notes header colour.</value>
        public string NotesHeaderColour
        {
            get { return m_notesHeaderColour; }
            set { m_notesHeaderColour = value; }
        }

        private bool m_signatures = false;
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ExtendedJobSheet"/> is signatures.
        /// </summary>
        /// <value><c>true</c> if signatures; otherwise, <c>false</c>.</value>
        public bool Signatures
        {
            get { return m_signatures; }
            set { m_signatures = value; }
        }

        private bool m_attachments = false;
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ExtendedJobSheet"/> is attachments.
        /// </summary>
        /// <value><c>true</c> if attachments; otherwise, <c>false</c>.</value>
        public bool Attachments
        {
            get { return m_attachments; }
            set { m_attachments = value; }
        }

        private bool m_displayPageSections = false;

        /// <summary>
        /// Gets or sets a value indicating whether [display page sections].
        /// </summary>
        /// <value><c>true</c> if [display page sections]; otherwise, <c>false</c>.</value>
        public bool DisplayPageSections
        {
            get { return m_displayPageSections; }
            set { m_displayPageSections = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to [show on site time].
        /// </summary>
        /// <value><c>true</c> if [show on site time]; otherwise, <c>false</c>.</value>
        public bool ShowOnSiteTime { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [show done dt].
        /// </summary>
        /// <value><c>true</c> if [show done dt]; otherwise, <c>false</c>.</value>
        public bool ShowDoneDT { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [show arrived dt].
        /// </summary>
        /// <value><c>true</c> if [show arrived dt]; otherwise, <c>false</c>.</value>
        public bool ShowArrivedDT { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [show started travelling dt].
        /// </summary>
        /// <value><c>true</c> if [show started travelling dt]; otherwise, <c>false</c>.</value>
        public bool ShowStartedTravellingDT { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [show target date].
        /// </summary>
        /// <value><c>true</c> if [show target date]; otherwise, <c>false</c>.</value>
        public bool ShowTargetDate { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Loads the XML.
        /// </summary>
        /// <param name="xml">The XML.</param>
        public void LoadXML(XElement xml)
        {
            // Each setting is only overwritten when its element is present, so anything missing
            // from the XML keeps its field default.
            XElement temp;

            temp = xml.Element("jobtitlesize");
            // Element names are case-sensitive in LINQ to XML, so "TextSize" would not match and
            // the default would stay.
            if (temp != null)
                JobTitleSize = temp.Value;

            temp = xml.Element("jobtitlestyle");
            if (temp != null)
                Jobtitlestyle  = temp.Value;

            temp = xml.Element("headingsize");
            if (temp != null)
                Headingsize = temp.Value;

            temp = xml.Element("headingstyle");
            if (temp != null)
                Headingstyle = temp.Value;

            temp = xml.Element("textsize");
            if (temp != null)
                Textsize = temp.Value;

            temp = xml.Element("textstyle");
            if (temp != null)
                Textstyle = temp.Value;


            temp = xml.Element("font");
            if (temp != null)
                Font = temp.Value;

            temp = xml.Element("borders");
            if (temp != null )
                Borders  =  temp.Value;

            temp = xml.Element("title");
            if (temp != null)
                Title = temp.Value;

            temp = xml.Element("items");
            if (temp != null)
                Items = temp.Value;

            temp = xml.Element("headercolour");
            if (temp != null)
                Headercolour = temp.Value;

            temp = xml.Element("headerstyle");
            if (temp != null)
                Headerstyle = temp.Value;

            temp = xml.Element("headerborder");
            if (temp != null)
                Headerborder = temp.Value;

            temp = xml.Element("headeralign");
            if (temp != null)
                Headeralign = temp.Value;


            temp = xml.Element("datacolour");
            if (temp != null)
                Datacolour = temp.Value;

            temp = xml.Element("datastyle");
            if (temp != null)
                Datastyle = temp.Value;

            temp = xml.Element("databorder");
            if (temp != null)
                Databorder =  temp.Value ;

            temp = xml.Element("dataalign");
            if (temp != null)
                Dataalign = temp.Value;

            temp = xml.Element("displayonjobsheet");
            if (temp != null)
                Displayonjobsheet = temp.Value;

            temp = xml.Element("displaylogo");
            if (temp != null)
                Displaylogo = temp.Value;

            temp = xml.Element("displaycreation");
            if (temp != null)
                Displaycreation = temp.Value;

            temp = xml.Element("displayscheduled");

            if (temp != null)
                Displayscheduled = temp.Value;

            temp = xml.Element("displayprocessby");

            if (temp != null)
                DisplayProcessBy = temp.Value;

            temp = xml.Element("displaypriority");

            if (temp != null)
                DisplayPriority = temp.Value;

            temp = xml.Element("displayskillsets");

            if (temp != null)
                DisplaySkillsets = temp.Value;

            temp = xml.Element("displayassignedto");

            if (temp != null)
                DisplayAssignedTo = temp.Value;

            temp = xml.Element("displaystatus");

            if (temp != null)
                DisplayStatus = temp.Value;

            temp = xml.Element("showtargetdate");
            // The show* flags match exactly "Y" with case respected, so "y" or "yes" sets them to
            // false, unlike newtable and the StaticFuncs-based flags.
            if (temp != null)
                ShowTargetDate = temp.Value == "Y";

            temp = xml.Element("showstartedtravellingdt");
            if (temp != null)
                ShowStartedTravellingDT = temp.Value == "Y";

            temp = xml.Element("showarriveddt");
            if (temp != null)
                ShowArrivedDT = temp.Value == "Y";

            temp = xml.Element("showdonedt");
            if (temp != null)
                ShowDoneDT = temp.Value == "Y";

            temp = xml.Element("showonsitetime");
            if (temp != null)
                ShowOnSiteTime = temp.Value == "Y";

            temp = xml.Element("newtable");
            // newtable ignores case, but only "y" counts; "yes" or "true" turn the new table off.
            if (temp != null)
                NewTable = temp.Value.ToLower() == "y" ? true : false;

            temp = xml.Element("notesjobsheetorder");
            // Non-empty order values go through int.Parse, so text such as "abc" or a number
            // outside the int range throws out of LoadXML and the settings after it are left
            // unread.
            if (temp != null && temp.Value != "")
                NotesJobSheetOrder = int.Parse(temp.Value, CultureInfo.InvariantCulture);

            temp = xml.Element("stockusedjobsheetorder");
            if (temp != null && temp.Value != "")
                StockUsedJobSheetOrder = int.Parse(temp.Value, CultureInfo.InvariantCulture);

            temp = xml.Element("stockorderedjobsheetorder");
            if (temp != null && temp.Value != "")
                StockOrderedJobSheetOrder = int.Parse(temp.Value, CultureInfo.InvariantCulture);

            temp = xml.Element("jobhistoryjobsheetorder");
            if (temp != null && temp.Value != "")
                JobHistoryJobSheetOrder = int.Parse(temp.Value, CultureInfo.InvariantCulture);




            temp = xml.Element("notesheadercolour");
            if (temp != null)
                NotesHeaderColour = temp.Value;

            temp = xml.Element("signatures");
            // These flags go through StaticFuncs.ToBoolean, so Y/yes/true/1 and N/no/false/0 are
            // accepted in any case, and unrecognised text gives the default passed in.
            if (temp != null && temp.Value != "")
                Signatures = StaticFuncs.ToBoolean(temp.Value,false);

            temp = xml.Element("attachments");
            if (temp != null && temp.Value != "")
                Attachments = StaticFuncs.ToBoolean(temp.Value,false);

            temp = xml.Element("displaypagesections");
            if (temp != null && temp.Value != "")
                DisplayPageSections = StaticFuncs.ToBoolean(temp.Value, false);

            temp = xml.Element("showpreviousjobs");
            if (temp != null && temp.Value != "")
                ShowPreviousJobsOnSeperateTabs  = StaticFuncs.ToBoolean(temp.Value, false);

            temp = xml.Element("showcompanyheader");
            // This is the only flag whose default is true, matching the field default, so an
            // unrecognised value keeps the company header shown.
            if (temp != null && temp.Value != "")
                ShowCompanyHeader = StaticFuncs.ToBoolean(temp.Value, true);

            temp = xml.Element("monthspreviousjobstodisplay");
            // Unlike the order fields, a bad month count falls back to 1 instead of throwing;
            // negative numbers and zero are accepted as given.
            if (temp != null && temp.Value != "")
                MonthsPreviousJobsToDisplay = StaticFuncs.ToInt(temp.Value, 1);

            temp = xml.Element("includeattachmentswitholdjobs");
            if (temp != null && temp.Value != "")
                IncludeAttachmentsWithOldJobs = StaticFuncs.ToBoolean(temp.Value, false);
        }

        /// <summary>
        /// Subs the style.
        /// </summary>
        /// <param name="style">The style.</param>
        /// <returns>System.String.</returns>
        public string SubStyle(string style)
        {
            string ret = "";

            // A null style throws here; LoadXML never stores null, but a direct property
            // assignment can.
            switch (style.ToLower())
            {
                case "bold":
                    ret = "font-weight:bold";
                    break;
                case "italic":
                    ret = "font-style: italic";
                    break;
                case "underline":
                    ret = "text-decoration: underline";
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Subs the border.
        /// </summary>
        /// <param name="border">The border.</param>
        /// <returns>System.String.</returns>
        public string SubBorder(string border)
        {
            // Any value other than "y" in either case, including "yes", gives no border.
            if (border.ToLower() == "y")
                return "border: solid #aaa 1px";
            else
                return "";
        }

        /// <summary>
        /// Subs the size.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <returns>System.String.</returns>
        public string SubSize(string size)
        {
            // Anything that is not "large" or "medium" falls to the default and gives the small
            // size, "font-size: 0.5em", so a typo in the XML shrinks text instead of failing.
            switch (size.ToLower())
            {
                case "large":
                    return "font-size: 1em";

                case "medium":
                // "meduim" is matched as a second spelling and gives the same result as "medium".
                case "meduim":
                    return "font-size: 0.75em";
                default:
                case "small":
                    return "font-size: 0.5em";
            }
        }

        #endregion Methods

    }
}
