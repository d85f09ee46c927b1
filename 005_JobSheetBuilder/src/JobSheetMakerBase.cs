/*
 * Shared base for job sheet makers that turns job history XML into HTML table rows, styling every
 * cell through the inline CSS manager for the given element location. Each history item's child
 * elements are read into five strings. Dates are parsed as en-GB text and re-formatted, and the
 * other values are HTML-encoded before being wrapped in td tags. Subclasses supply the stock used,
 * job history and stock ordered values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using JobSheetBuilder.TemplateWrapper;
using System.Globalization;
using System.Net;


namespace JobSheetBuilder
{
    public abstract class JobSheetMakerBase : IJobSheetMaker
    {
        protected ExtendedJobSheet m_extendedJobSheet;
        protected JobSheetBuilder.InlineCSSManager m_inlineCSSManager;

        public JobSheetMakerBase(ExtendedJobSheet extendedJobSheet, JobSheetBuilder.InlineCSSManager inlineCSSManager)
        {
            m_extendedJobSheet = extendedJobSheet;
            m_inlineCSSManager = inlineCSSManager;
        }

        public abstract string GetStockUsedValue(MatchedTemplateData data, ElementLocation elementLocation);

        public abstract string GetJobHistoryValue(MatchedTemplateData data, ElementLocation elementLocation);

        public abstract string GetStockOrderedValue(MatchedTemplateData data, ElementLocation elementLocation);

        /// <summary>
        /// Builds one tr per item, in input order, and an empty sequence yields an empty string.
        /// The style is fetched anew for every cell, so the CSS manager is called four or five
        /// times per row.
        /// </summary>
        protected string GetJobHistoryData(IEnumerable<XElement> items, ElementLocation elementLocation)
        {
            StringBuilder sb = new StringBuilder();

            string iteration, dates, assigned, outcome, jobtype;
            foreach (var item in items)
            {
                // Reset for each item so that a value missing from this item stays null and leaves
                // an empty cell, instead of carrying over from the previous item.
                iteration = null;
                dates = null;
                assigned = null;
                outcome = null;
                jobtype = null;
                GetJobHistoryValuesFromXML(item.Elements(), ref iteration, ref dates, ref assigned, ref outcome, ref jobtype);
                sb.Append("<tr>");
                {
                    sb.Append("<td " + m_inlineCSSManager.GetStyle("td", "", elementLocation) + " >");
                    sb.Append(WebUtility.HtmlEncode(iteration));
                    sb.Append("</td>");
                    sb.Append("<td " + m_inlineCSSManager.GetStyle("td", "", elementLocation) + " >");
                    // Not HTML-encoded, since the text from GetJobHistoryDates already holds br
                    // tags that must stay markup.
                    sb.Append(dates);
                    sb.Append("</td>");
                    sb.Append("<td " + m_inlineCSSManager.GetStyle("td", "", elementLocation) + " >");
                    sb.Append(WebUtility.HtmlEncode(assigned));
                    sb.Append("</td>");

                    // In lite mode each row gets a job type cell between assigned and outcome,
                    // giving five cells; otherwise a row has four.
                    if (JobSheetMaker.IsCallingSystemLite())
                    {
                        sb.Append("<td " + m_inlineCSSManager.GetStyle("td", "", elementLocation) + " >");
                        sb.Append(WebUtility.HtmlEncode(jobtype));
                        sb.Append("</td>");
                    }

                    sb.Append("<td " + m_inlineCSSManager.GetStyle("td", "", elementLocation) + " >");
                    sb.Append(WebUtility.HtmlEncode(outcome));
                    sb.Append("</td>");
                }
                sb.Append("</tr>");
            }
            return sb.ToString();
        }


        /// <summary>
        /// Matches children by lower-cased local name, so Outcome and OUTCOME both count, and
        /// unknown names are ignored. The dates and date elements both write the same variable, so
        /// whichever comes later in the item wins.
        /// </summary>
        protected void GetJobHistoryValuesFromXML(IEnumerable<XElement> childElements, ref string iteration, ref string dates, ref string assigned, ref string outcome, ref string jobtype)
        {
            foreach (var el in childElements)
            {
                switch (el.Name.LocalName.ToLower())
                {
                    case "iteration":
                        iteration = el.Value;
                        break;
                    case "dates":
                        dates = GetJobHistoryDates(el);
                        break;
                    case "date":
                        dates = FormatJobHistoryDate(el.Value);
                        break;
                    case "assigned":
                        assigned = el.Value;
                        break;
                    case "outcome":
                        outcome = el.Value;
                        break;
                    case "jobtype":
                        jobtype = el.Value;
                        break;
                }
            }
        }

        /// <summary>
        /// Writes each child date on its own line followed by a br, so two children give two
        /// formatted lines each ending in br. The MMM month name follows the current culture,
        /// because ToString is given no format provider.
        /// </summary>
        string GetJobHistoryDates(XElement datesElement)
        {
            StringBuilder sb = new StringBuilder();

            DateTime dt;
            foreach (var date in datesElement.Elements())
            {
                dt = ConvertDT(date.Value);
                sb.Append(dt.ToString("dd/MMM/yyyy HH:mm")); //GB Format
                sb.Append("<br/>");
            }
            return sb.ToString();
        }

        /// <summary>
        /// The single-date form keeps only day, month and year and drops the time.
        /// </summary>
        protected string FormatJobHistoryDate(string date)
        {
            return ConvertDT(date).ToString("dd/MM/yyyy");
        }

        /// <summary>
        /// Parses a date written in gb format
        /// </summary>
        public static DateTime ConvertDT(string temp)
        {
            // Under en-GB the first number of a slash-separated date is the day. Any parse
            // failure, including null input, is rethrown as a plain Exception whose message
            // carries the input text and the original stack trace.
            try
            {
                CultureInfo info = CultureInfo.GetCultureInfo("en-GB");
                return DateTime.Parse(temp, info);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to Parse DateTime [" + temp + "]" + ex.StackTrace);
            }
        }
    }
}
