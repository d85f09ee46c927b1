using System;

namespace JobSheetBuilder
{
    /// <summary>
    /// Class NewStyleTableMaker.
    /// </summary>
    public class NewStyleTableMaker
    {
        /// <summary>
        /// The m_title
        /// </summary>
        private string m_title;
        /// <summary>
        /// The m_fields
        /// </summary>
        private NewStyleTableValueList m_fields;
        /// <summary>
        /// The m_extended job sheet
        /// </summary>
        private TemplateWrapper.ExtendedJobSheet m_extendedJobSheet;
        /// <summary>
        /// The m_inline CSS manager
        /// </summary>
        private InlineCSSManager m_inlineCSSManager;

        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get { return m_title; }
            private set { m_title = value; }
        }

        /// <summary>
        /// Gets the fields.
        /// </summary>
        /// <value>The fields.</value>
        public NewStyleTableValueList Fields
        {
            get { return m_fields; }
            private set { m_fields = value; }
        }

        /// <summary>
        /// Gets the extended job sheet.
        /// </summary>
        /// <value>The extended job sheet.</value>
        public TemplateWrapper.ExtendedJobSheet ExtendedJobSheet
        {
            get { return m_extendedJobSheet; }
            private set { m_extendedJobSheet = value; }
        }

        /// <summary>
        /// Gets the inline CSS manager.
        /// </summary>
        /// <value>The inline CSS manager.</value>
        public InlineCSSManager InlineCSSManager
        {
            get { return m_inlineCSSManager; }
            private set { m_inlineCSSManager = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NewStyleTableMaker" /> class.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="fields">The fields.</param>
        /// <param name="extendedJobSheet">The extended job sheet.</param>
        /// <param name="inlineCSSManager">The inline CSS manager.</param>
        public NewStyleTableMaker(string title, NewStyleTableValueList fields, TemplateWrapper.ExtendedJobSheet extendedJobSheet, InlineCSSManager inlineCSSManager)
        {
            Title = title;
            Fields = fields;
            ExtendedJobSheet = extendedJobSheet;
            InlineCSSManager = inlineCSSManager;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <param name="backgroundColourOverride">The background colour override.</param>
        /// <returns>System.String.</returns>
        public string GetValue(string backgroundColourOverride = "")
        {
            // Only the style string for the row class is fetched once here, before the loop, and
            // then reused for every field row instead of being looked up per row.
            string rowClass = InlineCSSManager.GetStyle("", "newtablerow", ElementLocation.None);

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // The outer div and the inner value div are both opened here and both closed together
            // at the end, so any early return added between them would leave the markup
            // unbalanced.
            sb.Append("<div " + InlineCSSManager.GetStyle("div", "", ElementLocation.NewStyleTable) + ">");

            //Add the div which will hold the values.
            sb.Append("<div " + InlineCSSManager.GetStyle("divi", "", ElementLocation.NewStyleTable, "", backgroundColourOverride) + " >");

            //Add the title
            if (Title != null && Title != "")
            {
                // Textsize is a full CSS declaration such as "font-size: 0.5em" from
                // ExtendedJobSheet.SubSize, which is why it goes straight into the style attribute
                // with no property name.
                sb.Append("<div style=\"" + ExtendedJobSheet.Textsize + "\" >");
                sb.Append("<b>");
                // The title, field titles and non-image values are HTML-encoded so that text such
                // as "<" or "&" in job data cannot break the sheet's markup.
                sb.Append(System.Net.WebUtility.HtmlEncode(Title));
                sb.Append("</b></div>");
            }

            //Add the values
            foreach (NewStyleTableValue v in Fields)
            {
                sb.Append("<div " + rowClass + ">");
                sb.Append("<h2 style=\"" + ExtendedJobSheet.Textsize + "\" >");
                sb.Append(System.Net.WebUtility.HtmlEncode(v.Title));
                sb.Append("</h2>");
                // Image fields bypass both the date check and HTML encoding; their Value is handed
                // to JobSheetMaker.GetBarcodeImage and its result is appended as markup.
                if (v.IsImage)
                {
                    sb.Append(JobSheetMaker.GetBarcodeImage(v.Value));

                }
                else
                {
                    string val = v.Value;
                    // Any value that parses as a date before 1 January 2000 is shown as "-", for
                    // example "01/01/0001 00:00:00", which is what DateTime.MinValue prints as.
                    if (IsValueInvalidDate(val))
                        val = "-";
                    sb.Append(System.Net.WebUtility.HtmlEncode(val));
                }
                sb.Append("</div>");
            }

            //Close the div which will hold the values.
            sb.Append("</div></div>");

            return sb.ToString();
        }

        /// <summary>
        /// Determines whether [is value invalid date] [the specified value].
        /// </summary>
        /// <param name="val">The value.</param>
        /// <returns><c>true</c> if [is value invalid date] [the specified value]; otherwise, <c>false</c>.</returns>
        private bool IsValueInvalidDate(string val)
        {
            bool ret = false;
            DateTime parsed;
            // TryParse uses the current culture, so whether a value such as "13/02/1999" counts as
            // a date depends on the device's regional settings.
            if (DateTime.TryParse(val, out parsed))
            {
                if (parsed < new DateTime(2000, 1, 1))
                    ret = true;
            }
            return ret;
        }

    }
}
